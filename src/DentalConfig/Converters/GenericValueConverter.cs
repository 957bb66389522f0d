using System;
using System.Globalization;
using System.Windows.Data;

namespace DentalConfig.Converters
{
	/// <summary>
	/// A value converter made of delegates. Without a back delegate nothing is written back.
	/// </summary>
	public class GenericValueConverter : IValueConverter
	{
		private readonly Func<object, Type, object, CultureInfo, object> _convert;
		private readonly Func<object, Type, object, CultureInfo, object> _convertBack;

		public GenericValueConverter(Func<object, Type, object, CultureInfo, object> convert, Func<object, Type, object, CultureInfo, object> convertBack = null) {
			_convert = convert ?? throw new ArgumentNullException(nameof(convert));
			_convertBack = convertBack;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			return _convert(value, targetType, parameter, culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			return _convertBack == null ? Binding.DoNothing : _convertBack(value, targetType, parameter, culture);
		}
	}
}
