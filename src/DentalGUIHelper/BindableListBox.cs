/*
 * Keeps the ListBox selection and a bound IList in step both ways. A new or changed bound list is
 * copied into the selection, and each selection change is written back into the list as removals
 * and additions. The _syncing counter is shared by both directions, so a copy one way does not
 * echo back the other way.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper;

/// <summary>
/// A ListBox whose selection (also a multiple one) can be bound through BindableSelectedItems:
/// the bound list is kept equal to SelectedItems, and changes of an observable bound list are
/// taken over into the selection.
/// </summary>
public class BindableListBox : ListBox
{
    public static readonly DependencyProperty BindableSelectedItemsProperty =
        DependencyProperty.Register(nameof(BindableSelectedItems), typeof(IList), typeof(BindableListBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnBindableSelectedItemsChanged));

    // > 0 while one side is copied to the other
    private int _syncing;

    public IList BindableSelectedItems
    {
        get => (IList)GetValue(BindableSelectedItemsProperty);
        set => SetValue(BindableSelectedItemsProperty, value);
    }

    private static void OnBindableSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var listBox = (BindableListBox)d;
        // The old list is unhooked first, so its later changes no longer drive this selection.
        if (e.OldValue is INotifyCollectionChanged oldList)
            oldList.CollectionChanged -= listBox.BoundList_CollectionChanged;
        if (e.NewValue is INotifyCollectionChanged newList)
            newList.CollectionChanged += listBox.BoundList_CollectionChanged;
        listBox.SelectFromBoundList();
    }

    private void BoundList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        SelectFromBoundList();
    }

    private void SelectFromBoundList()
    {
        // Clearing and filling SelectedItems raises OnSelectionChanged; this guard keeps that from
        // removing items from the bound list while it is being read.
        if (_syncing > 0)
            return;
        _syncing++;
        try
        {
            IList bound = BindableSelectedItems;
            // Single mode takes only the first bound item, since SelectedItems cannot be changed
            // in that mode; an empty or null list clears the selection.
            if (SelectionMode == SelectionMode.Single)
            {
                SelectedItem = bound != null && bound.Count > 0 ? bound[0] : null;
                return;
            }

            SelectedItems.Clear();
            if (bound == null)
                return;
            foreach (object item in bound)
                SelectedItems.Add(item);
        }
        finally
        {
            _syncing--;
        }
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);

        IList bound = BindableSelectedItems;
        // Read-only and fixed-size lists, such as arrays, are left as they are.
        if (_syncing > 0 || bound == null || bound.IsReadOnly || bound.IsFixedSize)
            return;

        _syncing++;
        try
        {
            foreach (object item in e.RemovedItems)
                bound.Remove(item);
            foreach (object item in e.AddedItems)
            {
                // The Contains check keeps an item from being added twice.
                if (!bound.Contains(item))
                    bound.Add(item);
            }
        }
        finally
        {
            _syncing--;
        }
    }
}
