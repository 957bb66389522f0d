/*
 * Defines an attached bool property, IsVisible, that defaults to true and can be set on any
 * DependencyObject; the static GetIsVisible and SetIsVisible accessors read and write it from XAML
 * or code.
 */
using System.Windows;

namespace DentalGUIHelper
{
    public class ExpanderChevron : DependencyObject
    {
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(ExpanderChevron), new FrameworkPropertyMetadata(true));
        public static bool GetIsVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsVisibleProperty);
        }

        public static void SetIsVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(IsVisibleProperty, value);
        }
    }
}
