/*
 * Base for behaviors that filter typed input. Each PreviewTextInput composition goes to the
 * subclass's IsInputAllowed, and rejected input is marked handled so the TextBox never inserts it.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace DentalConfig.Behavior
{
    public abstract class TextBoxInputRestrictionBehavior : Microsoft.Xaml.Behaviors.Behavior<System.Windows.Controls.TextBox>
    {
        /// <summary>
        /// Receives only the newly typed composition, not the whole content; for example "7", not
        /// "127".
        /// </summary>
        public abstract bool IsInputAllowed(string text);


        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewTextInput +=
                AssociatedObject_PreviewTextInput;
        }


        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if(!IsInputAllowed(e.Text))
            {
                e.Handled = true;
            }
        }
    }
}
