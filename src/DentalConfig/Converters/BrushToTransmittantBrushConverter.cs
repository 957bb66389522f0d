using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DentalGUIHelper;

namespace DentalConfig.Converters
{
	/// <summary>
	/// Gives a copy of the brush whose Opacity is the parameter (a number or an invariant string,
	/// e.g. 0.5). Without a parameter the copy keeps the brush's own opacity.
	/// </summary>
	public class BrushToTransmittantBrushConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if(!(value is Brush brush)) {
				return DependencyProperty.UnsetValue;
			}

			Brush copy = brush.CloneCurrentValue();
			if(ConverterValues.TryGetDouble(parameter, out double opacity) && !double.IsNaN(opacity)) {
				copy.Opacity = Math.Clamp(opacity, 0d, 1d);
			}
			copy.Freeze();
			return copy;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			return Binding.DoNothing;
		}
	}
}
