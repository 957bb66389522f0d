using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalGUIHelper;

/// <summary>
/// Runs its converters one after the other, each on the result of the one before, all with the
/// same parameter. ConvertBack runs them in reverse order. An unset result stops the chain.
/// </summary>
public class SequentialValueConverter : IValueConverter, IEnumerable<IValueConverter>
{
    private readonly List<IValueConverter> _converters = new List<IValueConverter>();

    public void Add(IValueConverter converter)
    {
        _converters.Add(converter);
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        object result = value;
        foreach (IValueConverter converter in _converters)
        {
            if (result == DependencyProperty.UnsetValue || result == Binding.DoNothing)
                break;
            result = converter.Convert(result, targetType, parameter, culture);
        }
        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        object result = value;
        for (int i = _converters.Count - 1; i >= 0; i--)
        {
            if (result == DependencyProperty.UnsetValue || result == Binding.DoNothing)
                break;
            result = _converters[i].ConvertBack(result, targetType, parameter, culture);
        }
        return result;
    }

    public IEnumerator<IValueConverter> GetEnumerator() => _converters.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
