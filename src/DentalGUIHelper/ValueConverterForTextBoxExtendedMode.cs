/*
 * WPF value converter that shows a double shifted up by one in a text box, and shifts typed input
 * down by one when writing it back. Convert adds 1 and formats with the configured decimals.
 * ConvertBack parses the text, first with UserInputFloat.TryParse and then with double.TryParse in
 * the given or current UI culture, and subtracts 1.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DentalConfig;

namespace DentalGUIHelper
{
    public class ValueConverterForTextBoxExtendedMode : IValueConverter
    {
        private int _Decimals;

        public ValueConverterForTextBoxExtendedMode(int decimals)
        {
            _Decimals = decimals;
        }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            if (value.GetType() == typeof(Double?))
            {
                Double? possibleValue = value as Double?;

                if (possibleValue == null)
                    return null;
            }
            
            // Example: a stored 0 is displayed as 1, and ConvertBack maps a typed 1 back to 0.
            double valueWithCorrection = (double)value + 1;

            return (DentalConfig.UserInputFloat.ToString(valueWithCorrection, _Decimals, false, false));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            double valueParsed = double.NaN;

            if (culture == null)
                culture = System.Globalization.CultureInfo.CurrentUICulture;

            if (value is String)
            {
                if ((value as string) == "")
                {
                    // An empty box counts as 1, so it is stored as 0 after the -1 correction
                    // below.
                    valueParsed = 1;
                }
                else if (!DentalConfig.UserInputFloat.TryParse(value.ToString(), ref valueParsed) && !double.TryParse(value.ToString(), NumberStyles.AllowDecimalPoint, culture, out valueParsed))
                    return null;
            }
            else
            {
                valueParsed = (double)value;
            }

            // NaN is returned without the correction, or as null when the target is Double?.
            if (Double.IsNaN(valueParsed))
            {
                if (targetType == typeof(Double?))
                    return null;
                else
                    return valueParsed; 
            }

            double valueWithCorrection = -1 + valueParsed;

            return valueWithCorrection;
        }
    }
}
