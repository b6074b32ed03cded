/*
 * Converts between text-box text and numbers in both binding directions using one routine. A
 * double target yields a number; any other target yields text with two decimals. Both comma and
 * period are accepted as the decimal separator and parsed with the invariant culture. Null, blank
 * and unparseable input become zero, and so does any exception raised inside the routine.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BGR.classes
{
    class TextBoxToDoubleConverter : IValueConverter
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

                // "3,5" parses as 3.5, but "1,000.5" becomes "1.000.5", fails to parse and yields
                // 0.
                s = s.Replace(',', '.');

                double dResult = 0.0;
                if (!Double.TryParse(s, NumberStyles.Float,
                                        CultureInfo.InvariantCulture, out dResult))
                {
                    dResult = 0.0;
                }

                if (bToDouble) return dResult;

                string szResult = String.Format(CultureInfo.InvariantCulture, "{0:0.00}", dResult);
                // Returns the typed text when the formatted value only extends it, so partial
                // input survives: "3," becomes "3.", parses to 3 and formats as "3.00", which
                // starts with "3.", so "3." is returned and the box is not rewritten mid-typing.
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
