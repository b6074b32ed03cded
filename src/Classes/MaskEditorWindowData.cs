/*
 * MaskEditorWindowData holds a transparency value and raises PropertyChanged when it is set, so
 * bound controls update. CRelativeColumnValueConverter turns a double into a pixel GridLength for
 * grid column bindings and reads it back, and XAML markup gets one shared instance through
 * ProvideValue.
 */
using System;

namespace BGR.classes
{
    internal class MaskEditorWindowData : System.ComponentModel.INotifyPropertyChanged
    {
        double m_fTransparency;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void notifyPropertyChanged(string name)
        {
            // The event is raised only when there is at least one subscriber.
            if (null != PropertyChanged)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public double Transparency
        {
            get { return m_fTransparency; }

            set
            {
                // The event fires on every set, even if the value does not change.
                m_fTransparency = value;
                notifyPropertyChanged("Transparency");
            }
        }
    } // class

    class CRelativeColumnValueConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        static CRelativeColumnValueConverter g_RelativeColumnValueConverter;

        public CRelativeColumnValueConverter()
        {
        }

        /// <summary>
        /// The static instance is created on the first call and reused on every later markup use.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == g_RelativeColumnValueConverter)
            {
                g_RelativeColumnValueConverter = new CRelativeColumnValueConverter();
            }
            return g_RelativeColumnValueConverter;
        }

        // actual ===> gui ==> converter ==> impact
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-null value must be a boxed double, so 120.0 gives a 120-pixel length. A null
            // value gives 0.5 star.
            if (value != null)
            {
                double fV = (double)value;
                return new System.Windows.GridLength(fV, System.Windows.GridUnitType.Pixel);
            }
            return new System.Windows.GridLength(0.5, System.Windows.GridUnitType.Star);
        }

        // actual <=== impact <== converter <== gui
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is read back from GridLength.ToString, which writes invariant text, so it
            // is parsed with the invariant culture. Pixel lengths parse to their size, while text
            // such as "Auto" fails to parse and gives 0.5. Null also gives 0.5.
            if (null != value)
            {
                System.Windows.GridLength gridLength = (System.Windows.GridLength)value;
                string sValue = gridLength.ToString();
                double fValue = 0.5;
                if (!double.TryParse(sValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fValue))
                {
                    fValue = 0.5;
                }
                return fValue;
            }
            return 0.5;
        }
    } // class
} // namespace
