/*
 * Shows a stored zero-based number as one-based text with a fixed number of decimals, and turns
 * edited text back into the zero-based number. For example, 2.5 with one decimal is shown as
 * "3.5", and "3.5" is read back as 2.5.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class ValueConverterForTextBoxExtendedMode : IValueConverter
    {
        private int _Decimals;

        public ValueConverterForTextBoxExtendedMode(int decimals)
        {
            // The number of digits after the decimal point, used in the "F" format string.
            this._Decimals = decimals;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            double dVal = double.NaN;

            if (value.GetType() == typeof(double?))
            {
                double? dValTmp = (double?)value;
                if (dValTmp == null)
                {
                    return null;
                }
                dVal = dValTmp.Value;
            }
            dVal = (double)value;
            dVal = dVal + 1;
            // The format uses the current UI culture, not the culture WPF passes in. With 0
            // decimals, 2.5 + 1 = 3.5 is rounded to "4".
            return dVal.ToString("F" + this._Decimals, CultureInfo.CurrentUICulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            double dVal = double.NaN;

            // A missing culture falls back to the current UI culture for parsing.
            if (culture == null)
            {
                culture = CultureInfo.CurrentUICulture;
            }

            if (value is string)
            {
                // An empty box is read as 1, so it converts back to 0.
                if ((value as string) == "")
                {
                    dVal = 1;
                }
                else
                {
                    // The application's own parser is tried first. The culture parse allows only a
                    // decimal point, so signs and thousands separators fail there, and when both
                    // parsers fail null is returned.
                    if (DentalConfig.UserInputFloat.TryParse(value.ToString(), ref dVal) == false && double.TryParse(value.ToString(), NumberStyles.AllowDecimalPoint, culture, out dVal) == false)
                    {
                        return null;
                    }
                }
            }
            else
            {
                dVal = (double)value;
            }

            // NaN is passed through unshifted; for a nullable target it becomes null.
            if (double.IsNaN(dVal))
            {
                if (targetType == typeof(double?))
                {
                    return null;
                }
                return dVal;
            }
            else
            {
                if (targetType == typeof(double?))
                {
                    return dVal - 1;
                }
                return dVal - 1;
            }
        }
    }
}
