using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DentalConfig.Behavior
{
    /// <summary> TextBox has poor caret experience with mouse navigation when wrapping is enabled.
    /// This behavior overcomes the problem by toggling wrapping on / off during focus gained / lost. </summary>
    public class TextBoxWrappingOnFocusBehavior : Microsoft.Xaml.Behaviors.Behavior<System.Windows.Controls.TextBox>
    {
        protected override void OnAttached()
        {
            AssociatedObject.GotKeyboardFocus += AssociatedObject_GotKeyboardFocus;
            AssociatedObject.LostKeyboardFocus += AssociatedObject_LostKeyboardFocus;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.GotKeyboardFocus -= AssociatedObject_GotKeyboardFocus;
            AssociatedObject.LostKeyboardFocus -= AssociatedObject_LostKeyboardFocus;
        }

        private void AssociatedObject_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // After the first focus change, any TextWrapping set in markup is replaced. An
            // unfocused box never wraps.
            AssociatedObject.TextWrapping = TextWrapping.NoWrap;
        }

        private void AssociatedObject_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Wrapping is on only while the box holds keyboard focus, so the full text is visible
            // during editing.
            AssociatedObject.TextWrapping = TextWrapping.Wrap;
        }
    }
}
