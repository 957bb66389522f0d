using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper;

/// <summary>
/// Turns negative numbers into 0; other numbers pass unchanged.
/// </summary>
public class ClampToPositiveConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!ConverterValues.TryGetDouble(value, out double v))
            return DependencyProperty.UnsetValue;
        // NaN passes through as NaN, because Math.Max returns NaN when either argument is NaN.
        return Math.Max(0d, v);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The clamp cannot be undone, so nothing is written back.
        return Binding.DoNothing;
    }
}
