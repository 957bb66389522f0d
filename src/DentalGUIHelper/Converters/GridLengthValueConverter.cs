using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper;

/// <summary>
/// Turns a number into a pixel GridLength (for bound row heights and column widths), and back.
/// </summary>
public class GridLengthValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is GridLength)
            return value;
        if (!ConverterValues.TryGetDouble(value, out double v) || double.IsNaN(v) || v < 0)
            return DependencyProperty.UnsetValue;
        return new GridLength(v, GridUnitType.Pixel);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is GridLength gl && gl.IsAbsolute)
            return gl.Value;
        return DependencyProperty.UnsetValue;
    }
}
