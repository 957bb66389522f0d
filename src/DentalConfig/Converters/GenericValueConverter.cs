/*
 * Wraps a caller-supplied delegate as an IValueConverter, so a binding can convert with a lambda
 * and needs no dedicated class; Convert hands its four arguments to the delegate unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DentalConfig.Converters
{
	/// <summary>
	/// A value converter made of a delegate; nothing is written back.
	/// </summary>
	public class GenericValueConverter : IValueConverter
	{
		private readonly Func<object, Type, object, CultureInfo, object> _convert;

		public GenericValueConverter(Func<object, Type, object, CultureInfo, object> convert) {
			// Rejecting null here means Convert never has to check the delegate before it calls
			// it.
			_convert = convert ?? throw new ArgumentNullException(nameof(convert));
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			return _convert(value, targetType, parameter, culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			return Binding.DoNothing;
		}
	}
}
