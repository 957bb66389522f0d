using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalConfig.Converters
{
    /// <summary>
    /// Turns four bound numbers, in the order left, top, right, bottom, into a Thickness.
    /// </summary>
    public class DoublesToThicknessMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length != 4) {
                return new Thickness(0);
            }
            double[] sides = new double[4];
            for (int i = 0; i < 4; i++) {
                // An unset or non-numeric binding (e.g. DependencyProperty.UnsetValue) counts as 0.
                sides[i] = values[i] is IConvertible convertible && !(values[i] is string) ? convertible.ToDouble(CultureInfo.InvariantCulture) : 0;
            }
            return new Thickness(sides[0], sides[1], sides[2], sides[3]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
