using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper;

/// <summary>
/// Subtracts every further value from the first one. With ClampToPositive a negative result
/// becomes 0. Values that are no numbers (unset bindings) count as 0.
/// </summary>
public class SubtractionMultiConverter : IMultiValueConverter
{
    public bool ClampToPositive { get; set; }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length == 0 || !ConverterValues.TryGetDouble(values[0], out double result))
            return DependencyProperty.UnsetValue;

        for (int i = 1; i < values.Length; i++)
        {
            if (ConverterValues.TryGetDouble(values[i], out double v) && !double.IsNaN(v))
                result -= v;
        }

        return ClampToPositive ? Math.Max(0d, result) : result;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        return ConverterHelper.DoNothingBindingArray(targetTypes.Length);
    }
}
