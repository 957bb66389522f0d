/*
 * Selects the whole text of a TextBox when it gains keyboard focus or mouse capture, and turns a
 * mouse click on an unfocused box into a plain focus request.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DentalConfig.Behavior;

public class SelectAllTextWhenFocussedBehavior : Behavior<TextBox>
{
    protected override void OnAttached()
    {
        this.AssociatedObject.GotKeyboardFocus += this.AssociatedObjectGotKeyboardFocus;
        this.AssociatedObject.GotMouseCapture += this.AssociatedObjectGotMouseCapture;
        this.AssociatedObject.PreviewMouseLeftButtonDown += this.AssociatedObjectPreviewMouseLeftButtonDown;
    }

    protected override void OnDetaching()
    {
        this.AssociatedObject.GotKeyboardFocus -= this.AssociatedObjectGotKeyboardFocus;
        this.AssociatedObject.GotMouseCapture -= this.AssociatedObjectGotMouseCapture;
        this.AssociatedObject.PreviewMouseLeftButtonDown -= this.AssociatedObjectPreviewMouseLeftButtonDown;
    }

    private void AssociatedObjectGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        this.AssociatedObject.SelectAll();
    }

    private void AssociatedObjectGotMouseCapture(object sender, MouseEventArgs e)
    {
        this.AssociatedObject.SelectAll();
    }

    private void AssociatedObjectPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (this.AssociatedObject.IsKeyboardFocusWithin)
        {
            return;
        }

        // Marking the press handled keeps the TextBox from placing the caret at the click point
        // and dropping the selection made on focus; clicks while already focused pass through.
        this.AssociatedObject.Focus();
        e.Handled = true;
    }
}
