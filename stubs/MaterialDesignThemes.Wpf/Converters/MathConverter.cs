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
			double operand = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
			double number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			switch (Operation) {
				case MathOperation.Multiply:
					return number * operand;
				default:
					throw new NotSupportedException(Operation.ToString());
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double operand = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
			double number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			switch (Operation) {
				case MathOperation.Multiply:
					return number / operand;
				default:
					throw new NotSupportedException(Operation.ToString());
			}
		}
	}
}
