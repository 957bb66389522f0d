/*
 * Pushes a TextBox's text to its bound source when Enter is pressed, and puts back the last
 * accepted text when keyboard focus leaves. Gaining focus snapshots the text into _text. Enter
 * updates the source only if the binding reports no validation error, and refreshes the snapshot.
 * Each text change revalidates without updating the source, so HasError matches the current text.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using System.Windows.Data;

namespace DentalConfig.Behavior
{
    public class TextBoxAcceptOnEnterRejectOnLostFocusBehavior : Microsoft.Xaml.Behaviors.Behavior<System.Windows.Controls.TextBox>
    {
        /// <summary>
        /// Last accepted text, restored on focus loss.
        /// </summary>
        private string _text;


        protected override void OnAttached()
        {
            AssociatedObject.GotKeyboardFocus += AssociatedObject_GotKeyboardFocus;
            AssociatedObject.LostKeyboardFocus += AssociatedObject_LostKeyboardFocus;
            AssociatedObject.KeyDown += AssociatedObject_KeyDown;
            AssociatedObject.TextChanged += AssociatedObject_TextChanged;
        }


        protected override void OnDetaching()
        {
            AssociatedObject.GotKeyboardFocus -= AssociatedObject_GotKeyboardFocus;
            AssociatedObject.LostKeyboardFocus -= AssociatedObject_LostKeyboardFocus;
            AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
            AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
        }


        private void AssociatedObject_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Example: focus with "5", type "7", click away: the text returns to "5". After an
            // accepted Enter, the snapshot equals the text, so nothing visibly changes.
            AssociatedObject.Text = _text;
        }

        private void AssociatedObject_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _text = AssociatedObject.Text;
        }

        private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                BindingExpression bindingExpression = AssociatedObject.GetBindingExpression(TextBox.TextProperty);
                if ((bindingExpression != null) && !bindingExpression.HasError)
                {
                    // The snapshot is taken before UpdateSource, so the accepted text survives the
                    // later focus loss instead of being reverted.
                    _text = AssociatedObject.Text;
                    bindingExpression.UpdateSource();
                }
            }
        }

        private void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            BindingExpression bindingExpression = AssociatedObject.GetBindingExpression(TextBox.TextProperty);
            // This runs the binding's validation rules on the current text, so the HasError check
            // in the Enter handler is up to date.
            if (bindingExpression != null) bindingExpression.ValidateWithoutUpdate();
        }
    }
}
