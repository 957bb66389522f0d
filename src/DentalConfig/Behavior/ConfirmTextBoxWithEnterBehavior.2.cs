/*
 * Handles Enter in the tunnelling PreviewKeyDown phase of a TextBox and moves keyboard focus to
 * the next element.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace DentalConfig.Behavior
{
  public class ConfirmTextBoxWithEnterBehavior : Behavior<TextBox>
  {
    protected override void OnAttached()
    {
      AssociatedObject.PreviewKeyDown += OnKeyDown;
    }

    protected override void OnDetaching()
    {
      AssociatedObject.PreviewKeyDown -= OnKeyDown;
    }

    void OnKeyDown(object sender, KeyEventArgs e)
    {
      if(e.Key == Key.Enter)
      {
        // Marking the key handled keeps Enter from reaching the TextBox's own key handling.
        e.Handled = true;
        AssociatedObject.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
      }
    }
  }
}
