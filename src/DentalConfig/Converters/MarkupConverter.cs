/*
 * Lets one object be both a XAML markup extension and an IValueConverter. XAML creates the
 * instance inline, ProvideValue hands that same instance to the binding, and the binding engine's
 * calls through the interface are forwarded to the protected abstract pair that subclasses
 * implement.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace DentalConfig.Converters
{
    /// <summary>
    /// Base of value converters that XAML can create inline, e.g. Converter={conv:ToUpperConverter}.
    /// </summary>
    public abstract class MarkupConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The extension is itself the converter, so the binding receives this very instance.
            return this;
        }

        protected abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        protected abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);

        /// <summary>
        /// The explicit implementation keeps Convert protected on the public surface, while the
        /// binding engine still reaches it through the interface.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBack(value, targetType, parameter, culture);
        }
    }
}
