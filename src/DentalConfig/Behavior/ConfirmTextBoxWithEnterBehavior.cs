/*
 * Makes Enter in a TextBox move keyboard focus to the next element. PreviewKeyDown sees the key
 * before the TextBox does, and marking it handled keeps the box from acting on it.
 */
namespace DentalConfig.Behavior
{
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;

  using Microsoft.Xaml.Behaviors;

  public class ConfirmTextBoxWithEnterBehavior : Behavior<TextBox>
  {
    protected override void OnAttached()
    {
      this.AssociatedObject.PreviewKeyDown += this.OnKeyDown;
    }

    protected override void OnDetaching()
    {
      this.AssociatedObject.PreviewKeyDown -= this.OnKeyDown;
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter)
      {
        e.Handled = true;
        AssociatedObject.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
      }
    }
  }
}
