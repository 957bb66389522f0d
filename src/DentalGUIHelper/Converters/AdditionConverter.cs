using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper;

/// <summary>
/// Adds ParamFactor times the converter parameter to the value: with ParamFactor -1 it
/// subtracts the parameter. A missing parameter adds nothing.
/// </summary>
public class AdditionConverter : IValueConverter
{
    public double ParamFactor { get; set; } = 1d;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!ConverterValues.TryGetDouble(value, out double v))
            return DependencyProperty.UnsetValue;
        ConverterValues.TryGetDouble(parameter, out double p);
        return double.IsNaN(p) ? v : v + ParamFactor * p;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!ConverterValues.TryGetDouble(value, out double v))
            return DependencyProperty.UnsetValue;
        ConverterValues.TryGetDouble(parameter, out double p);
        return double.IsNaN(p) ? v : v - ParamFactor * p;
    }
}
