/*
 * Uppercases bound string values with invariant-culture rules. When the
 * SuppressUppercaseConversion setting is on, strings pass through unchanged, just as non-string
 * values do.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DentalConfig.Converters
{
    public class ToUpperConverter : MarkupConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The setting is read on every conversion, so changing it only affects bindings that
            // are evaluated again.
            if (!(value is string str) || ConfigBase.ApplicationSettings.SuppressUppercaseConversion) {
                return value;
            }
            
            return str.ToUpperInvariant();
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
