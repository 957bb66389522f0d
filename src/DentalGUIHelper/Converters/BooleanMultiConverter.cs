using System.Globalization;
using System.Windows.Data;

namespace DentalGUIHelper;

/// <summary>
/// True when any of the values is true (a nullable true counts; null, false and non-booleans
/// do not).
/// </summary>
public class BooleanMultiConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        return values != null && values.Any(v => v is true);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        return ConverterHelper.DoNothingBindingArray(targetTypes.Length);
    }
}
