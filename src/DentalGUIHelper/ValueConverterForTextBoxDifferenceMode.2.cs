using System;
using System.Globalization;
using System.Windows.Data;
using DentalConfig;

namespace DentalGUIHelper {
    /// <summary>
    /// Shows a number as text, optionally as its distance from an end of the range slider;
    /// ConvertBack undoes the same offset.
    /// </summary>
    public class ValueConverterForTextBoxDifferenceMode : IValueConverter {
        private int _Decimals;
        private RangeSlider _RangeSlider;
        private bool _ConsiderLowerElseUpperSlider;

        /// <param name="considerLowerElseUpperSlider">If 'false' then the value relates to TopSlider/Range, else the lower/Slider/Range</param>
        public ValueConverterForTextBoxDifferenceMode(int decimals, RangeSlider rangeSlider, bool considerLowerElseUpperSlider) {
            this._Decimals = decimals;
            this._RangeSlider = rangeSlider;
            this._ConsiderLowerElseUpperSlider = considerLowerElseUpperSlider;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) return null;

            double d = Double.NaN; // NaN ('Not a Number') can be used as 'Not set'

            // With @"{(NaN), (NaN)}" we get 'value = 'System.Nullable`1[System.Double]''
            if (value.GetType() == typeof(Double?)) {
                double? d0 = (double?) value;
                if (d0.HasValue == false) return null;
                d = d0.Value;
            }

            d = (double) value;

            if (_RangeSlider != null) {
                // Lower mode shows the distance above MinSlider, e.g. MinSlider 10 and value 12.5
                // give "2.50" with two decimals.
                if (_ConsiderLowerElseUpperSlider == true)
                    d -= _RangeSlider.MinSlider;
                else d = _RangeSlider.MaxSlider - d;
            }

            // The format string is "F" plus the decimal count, so 2 decimals gives "F2".
            return d.ToString("F" + _Decimals.ToString(), CultureInfo.CurrentUICulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) return null;

            double d = Double.NaN;

            // The fallback culture matters only to the Double.TryParse step below.
            if (culture == null) culture = CultureInfo.CurrentUICulture;

            // 'Value == null' or 'empty string' should not happen. Use 'DataBindingError'-Event (as in 'LiveTreatmentPreView01.xaml.cs') to analyse
            if (value is string) {
                 // Empty input counts as 1.0 before the slider offset, so in lower mode it becomes
                 // MinSlider + 1. Otherwise UserInputFloat is tried first, then the culture's
                 // parse; if both fail, the input is dropped.
                 if((string)value == "") d = 1.0;
                 else {if (!UserInputFloat.TryParse(value.ToString(), ref d) && !Double.TryParse(value.ToString(), NumberStyles.AllowDecimalPoint, culture, out d)) return null;} 
            } else d = (double) value; // An exception-catch is not really faster than a Double.TryParse(), because of JIT'ing of the code under 'try'. Additionally exception will arise during 'Debugging'

            // Check this for a possible reasons ... is 'DataBindingError'-Event in 'PreviewHost' (or elsewhere) active?
            if (Double.IsNaN(d)) {
                           // NaN skips the slider offset and reaches a nullable target as null.
                           if (targetType == typeof(Double?)) return null;
                           return d;
            }

            // Upper mode is its own inverse: with MaxSlider 20, 7.5 maps back to 12.5.
            if (_RangeSlider != null) {
                if (_ConsiderLowerElseUpperSlider == true)
                    d = _RangeSlider.MinSlider + d;
                else d = _RangeSlider.MaxSlider - d;
            }

            return d;
        }
    }
}
