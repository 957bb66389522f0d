using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace DentalConfig
{
    /// <summary>
    /// True gives the pen cursor, anything else the arrow.
    /// </summary>
    public class ConverterBooleanToCursorPen : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Cursors.Pen : Cursors.Arrow;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == Cursors.Pen;
        }
    }

    /// <summary>
    /// True gives Visible, anything else Hidden (the element keeps its space).
    /// </summary>
    public class ConverterBooleanToVisibilityHidden : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }

    /// <summary>
    /// A date (DateTime or DateTimeOffset) as its short date on the first line and its short time on
    /// the second, in the given culture; other values are passed on unchanged.
    /// </summary>
    public class ConvertDateToTwoLineCompactString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? date = value is DateTimeOffset offset ? offset.LocalDateTime : value as DateTime?;
            if (!date.HasValue)
            {
                return value;
            }
            culture = culture ?? CultureInfo.CurrentCulture;
            return date.Value.ToString("d", culture) + Environment.NewLine + date.Value.ToString("t", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text && DateTime.TryParse(text.Replace(Environment.NewLine, " "), culture ?? CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime date)
                ? date
                : DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Rounds a number to the count of decimals given as parameter (2 when none is given) and shows
    /// it without trailing zeros.
    /// </summary>
    public class ConverterRoundFloats : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IConvertible) || value is string)
            {
                return value;
            }
            int decimals = parameter != null && int.TryParse(parameter.ToString(), out int d) ? d : 2;
            double rounded = Math.Round(System.Convert.ToDouble(value, CultureInfo.InvariantCulture), decimals);
            return rounded.ToString("0." + new string('#', decimals), culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text && double.TryParse(text, NumberStyles.Float, culture ?? CultureInfo.CurrentCulture, out double number)
                ? number
                : DependencyProperty.UnsetValue;
        }
    }
}
