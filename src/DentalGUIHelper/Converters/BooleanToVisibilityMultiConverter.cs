using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper;

/// <summary>
/// Visible when all values are true. Otherwise Collapsed if the parameter starts with "c",
/// else Hidden.
/// </summary>
public class BooleanToVisibilityMultiConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values != null && values.Length > 0 && values.All(v => v is true))
            return Visibility.Visible;

        return parameter is string s && s.StartsWith("c", StringComparison.OrdinalIgnoreCase)
            ? Visibility.Collapsed
            : Visibility.Hidden;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        return ConverterHelper.DoNothingBindingArray(targetTypes.Length);
    }
}
