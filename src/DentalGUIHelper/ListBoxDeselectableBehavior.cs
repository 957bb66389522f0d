using System.Linq;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
namespace DentalGUIHelper
{


    public class ListBoxDeselectableBehavior : Behavior<ListBox>
    {
        private SelectionMode _originalSelectionMode;

        protected override void OnAttached()
        {
            // save the original SelectionMode to restore it after detaching the behavior
            _originalSelectionMode = AssociatedObject.SelectionMode;

            // make it possible to deselect items by setting the SelectionMode to "Multiple"
            AssociatedObject.SelectionMode = SelectionMode.Multiple;

            // track the selection and unselect all but the newly added selection
            AssociatedObject.SelectionChanged += UnselectNewlyAddedSelections;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SelectionChanged -= UnselectNewlyAddedSelections;

            // restore the original selection mode after the behavior is detached
            AssociatedObject.SelectionMode = _originalSelectionMode;
        }

        /// <summary>
        /// Unselects every item except the one added by the last selection change
        /// </summary>
        private void UnselectNewlyAddedSelections(object sender, SelectionChangedEventArgs e)
        {
            // Clicking the selected item only removes it, so nothing was added. Each removal below
            // re-raises this event with no added items, which this check stops from recursing.
            if (e.AddedItems.Count > 0)
            {
                var listBox = sender as ListBox;
                // If several items arrive at once, only the first stays selected.
                var added = e.AddedItems[0];

                // The snapshot is needed because removing from SelectedItems while enumerating it
                // would modify the collection mid-loop.
                foreach (var item in listBox.SelectedItems.Cast<object>()
                .Where(item => item != added).ToList())
                {
                    listBox.SelectedItems.Remove(item);
                }
            }
        }
    }
}
