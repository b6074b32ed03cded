/*
 * WPF value converter that divides a bound double by the factor given as ConverterParameter and
 * multiplies by it on the way back, so a round trip restores the value. For example, with
 * parameter "2.5", 300 converts to 120 and 120 converts back to 300. The factor is read from the
 * parameter's string form, and a missing, unparsable or near-zero factor falls back to 1.0.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace BGR.Classes.Valueconverter
{
  public class DoubleDivisionConverter : IValueConverter
  {
    //---------------------------------------------------------------------------
    protected double m_fDefaultFactor = 1.0;

    //=========================================================================
    public DoubleDivisionConverter()
    //--------------------------
    {
    }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The type test is exact, so int, float or boxed nullable values are rejected too. The
      // result in that case is a boxed int 0, not a double.
      if (value == null || value.GetType() != typeof(double))
        return (0);

      double fFactor = this.getParameterAsDouble(parameter);

      double fValue = (double)(value) / fFactor;

      return (fValue);
    }
    //---------------------------------------------------------------------------
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null || value.GetType() != typeof(double))
        return (0);

      double fFactor = this.getParameterAsDouble(parameter);

      double fValue = (double)(value) * fFactor;

      return (fValue);
    }
    //---------------------------------------------------------------------------
    private double getParameterAsDouble(object parameter)
      {
      double fFactor = m_fDefaultFactor;
      if (parameter != null)
        {
          bool bParsed = false;
          try
            {
              // The invariant culture is tried before the current culture, so "0.5" reads as one
              // half regardless of the user's locale.
              if (double.TryParse(parameter.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out fFactor))
                bParsed = true;
              else if (double.TryParse(parameter.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out fFactor))
                bParsed = true;
              else
                fFactor = (m_fDefaultFactor);
            }
          catch (Exception ex)
            {
              System.Console.WriteLine("-> Exception on DoubleDivisionConverter.getParameterAsDouble: " + ex.ToString());
              fFactor = m_fDefaultFactor;
            }

          // A factor of zero or almost zero is replaced by 1.0, so a parameter of "0" leaves the
          // value unchanged instead of dividing by zero.
          if (bParsed && Math.Abs(fFactor) < 0.0000000000001)
            fFactor = m_fDefaultFactor;
        }

      return (fFactor);
    } // getParameterAsDouble()

    #endregion
  }
}
