using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper;

/// <summary>
/// True gives the number in the parameter (1 when there is none), false gives 0.
/// ConvertBack gives true for any number other than 0.
/// </summary>
public class BoolToDoubleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not bool b)
            return DependencyProperty.UnsetValue;
        if (!b)
            return 0d;
        return ConverterValues.TryGetDouble(parameter, out double p) && !double.IsNaN(p) ? p : 1d;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!ConverterValues.TryGetDouble(value, out double v))
            return DependencyProperty.UnsetValue;
        return v != 0d;
    }
}
