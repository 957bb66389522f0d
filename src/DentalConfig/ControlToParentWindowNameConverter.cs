using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DentalConfig
{
    /// <summary>
    /// Binding converter for automation ids: the bound control (RelativeSource Self) gives the
    /// name of the window it sits in, followed by the parameter, e.g. "messageWindow.Selection0".
    /// Null while the control is in no named window.
    /// </summary>
    public class ControlToParentWindowNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var window = value as Window ?? (value is DependencyObject d ? Window.GetWindow(d) : null);
            if (window == null || string.IsNullOrEmpty(window.Name))
            {
                return null;
            }
            return window.Name + (parameter as string ?? "");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
