using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DentalGUIHelper;

/// <summary>
/// Gives the colour of a SolidColorBrush. With ApplyOpacityToAlpha the brush opacity is
/// multiplied into the alpha channel, so a brush with opacity 0.5 and alpha 255 gives alpha 128.
/// ConvertBack makes a SolidColorBrush of a colour.
/// </summary>
public class BrushToColorConverter : IValueConverter
{
    public bool ApplyOpacityToAlpha { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not SolidColorBrush brush)
            return DependencyProperty.UnsetValue;

        Color color = brush.Color;
        if (ApplyOpacityToAlpha)
            color.A = (byte)Math.Round(Math.Clamp(brush.Opacity, 0d, 1d) * color.A);
        return color;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is Color color)
            return new SolidColorBrush(color);
        return DependencyProperty.UnsetValue;
    }
}
