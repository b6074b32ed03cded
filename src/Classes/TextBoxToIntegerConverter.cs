/*
 * Converts between text-box text and whole numbers in both binding directions using one routine.
 * It parses like the double converter, with comma or period and the invariant culture, and then
 * truncates the value to an int. A double target gets the truncated value as a double; any other
 * target gets it as text without decimals. Null, blank, unparseable input and exceptions all give
 * zero.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BGR.classes
{
    class TextBoxToIntegerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                object parameter, CultureInfo culture)
        {
            return ConvertToType(value, targetType);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return ConvertToType(value, targetType);
        }

        static object ConvertToType(object value, Type targetType)
        {
            try
            {
                bool bToDouble = (targetType == typeof(double));

                if (value == null)
                {
                    if (bToDouble) return 0;
                    return "0";
                }

                string s = value.ToString();

                if (string.IsNullOrWhiteSpace(s))
                {
                    if (bToDouble) return 0;
                    return "0";
                }

                s = s.Replace(',', '.');

                double dResult = 0.0;
                if (!Double.TryParse(s, NumberStyles.Float,
                                        CultureInfo.InvariantCulture, out dResult))
                {
                    dResult = 0.0;
                }

                // The cast truncates toward zero: "7.9" becomes 7 and "-2.5" becomes -2.
                dResult = (int)dResult;

                if (bToDouble) return dResult;

                // A whole double formats without a decimal point, so 7 gives "7"; typed "7.9" is
                // therefore rewritten to "7".
                string szResult = String.Format(CultureInfo.InvariantCulture, "{0}", dResult);
                // The typed text is kept only when the formatted value is longer and starts with
                // it.
                if (szResult.Length > s.Length)
                    if (szResult.StartsWith(s)) return s;

                return szResult;
            }
            catch
            {

            }

            // Reached only when the body above throws.
            return "0";
        }
    }
}
