/*
 * WPF value converter that shows a bound double in a text box as its distance from one end of a
 * range slider, and maps typed text back to an absolute value. Convert subtracts MinSlider from
 * the value, or the value from MaxSlider, then formats the result with the configured number of
 * decimals. ConvertBack parses the text and applies the inverse offset. The slider and the end
 * used are fixed at construction, and with no slider both directions pass the number through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DentalConfig;

namespace DentalGUIHelper
{
    public class ValueConverterForTextBoxDifferenceMode : IValueConverter
    {
        /// <summary>
        /// Number of decimals passed to UserInputFloat.ToString when formatting.
        /// </summary>
        private int _Decimals;

        private RangeSlider _RangeSlider;
        /// <summary>
        /// True measures from MinSlider and false from MaxSlider; both directions read this flag,
        /// so they stay inverses of each other.
        /// </summary>
        private bool _ConsiderLowerElseUpperSlider;

        public ValueConverterForTextBoxDifferenceMode(int decimals, RangeSlider rangeSlider, bool considerLowerElseUpperSlider)
        {
            _Decimals = decimals;
            _RangeSlider = rangeSlider;
            _ConsiderLowerElseUpperSlider = considerLowerElseUpperSlider;
        }


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            double valueConverted = double.NaN;

            if (value.GetType() == typeof(Double?))
            {
                Double? possibleValue = value as Double?;

                if (possibleValue == null)
                    return null;
                else
                {
                    valueConverted = possibleValue.Value;
                }
            }
            
            valueConverted = (double)value;

            if (_RangeSlider != null)
            {
                if (_ConsiderLowerElseUpperSlider)
                {
                    // Example: with MinSlider 2 and a value of 5.5, the box shows 3.5, and
                    // ConvertBack turns 3.5 back into 2 + 3.5 = 5.5.
                    valueConverted = valueConverted - _RangeSlider.MinSlider;
                }
                else
                {
                    // Example: with MaxSlider 10 and a value of 7, the box shows 3, and
                    // ConvertBack computes 10 - 3 = 7.
                    valueConverted = _RangeSlider.MaxSlider - valueConverted;
                }
            }


            return (DentalConfig.UserInputFloat.ToString(valueConverted, _Decimals, false, false));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            double valueParsed = double.NaN;

            // This culture is used only by the double.TryParse fallback, which runs when
            // UserInputFloat.TryParse rejects the text.
            if (culture == null)
                culture = System.Globalization.CultureInfo.CurrentUICulture;

            if (value is String)
            {
                if ((value as string) == "")
                {
                    // An empty box is read as 1, and then gets the same slider offset as typed
                    // input.
                    valueParsed = 1;
                }
                else if (!DentalConfig.UserInputFloat.TryParse(value.ToString(), ref valueParsed) && !double.TryParse(value.ToString(), NumberStyles.AllowDecimalPoint, culture, out valueParsed))
                    return null;
            }
            else
            {
                valueParsed = (double)value;
            }

            // NaN skips the slider offset; a Double? target gets null instead of NaN.
            if (Double.IsNaN(valueParsed))
            {
                if (targetType == typeof(Double?))
                    return null;
                else
                    return valueParsed;
            }


            if (_RangeSlider != null)
            {
                if (_ConsiderLowerElseUpperSlider)
                {
                    valueParsed = _RangeSlider.MinSlider + valueParsed;
                }
                else
                {
                    valueParsed = _RangeSlider.MaxSlider - valueParsed;
                }
            }

            return valueParsed;
        }
    }
}
