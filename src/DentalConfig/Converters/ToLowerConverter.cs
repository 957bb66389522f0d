/*
 * Lowercases bound string values with invariant-culture rules and passes any other value,
 * including null, through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DentalConfig.Converters
{
    public class ToLowerConverter : MarkupConverter
    {
        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string str)) {
                return value;
            }

            return str.ToLowerInvariant();
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back returns Binding.DoNothing, so edits never update the source.
            return Binding.DoNothing;
        }
    }
}
