// Stand-in for the MaterialDesignThemes package (not served here): the MathConverter that
// DentalConfig.Behavior.ProgressBarETABehavior binds with (Operation = Multiply, a number as
// ConverterParameter).
using System;
using System.Globalization;
using System.Windows.Data;

namespace MaterialDesignThemes.Wpf.Converters
{
	public enum MathOperation
	{
		Multiply,
	}

	/// <summary>Combines the bound number with the ConverterParameter by Operation.</summary>
	public class MathConverter : IValueConverter
	{
		public MathOperation Operation { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (Operation != MathOperation.Multiply) {
				throw new NotSupportedException(Operation.ToString());
			}
			return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
		}

		// the binding is one-way
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
