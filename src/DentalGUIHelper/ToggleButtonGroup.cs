/*
 * Makes ToggleButtons that share a group name behave like radio buttons: checking one unchecks the
 * other checked members. Setting the attached Name registers a button under that name in a
 * per-thread table of weak references and subscribes to its Checked event. UpdateGroup then walks
 * the group's list, dropping collected buttons and unchecking the rest. Setting IsParent on a
 * Panel instead gives its direct ToggleButton children a generated name, deferred until the panel
 * has loaded. Only buttons under the same visual root affect each other.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper;

/// <summary>
/// Provides attached properties to act as ToggleButtonGroup, that allows only one ToggleButton to be the IsChecked state 
/// of the group. Elements can be added to a group by adding the ToggleButton as a child of an element that has th IsParent
/// property to true or by setting explicitly the ToggleGroup.Name property.
/// It is not allowed to uncheck all elements of the group, so each group has one ToggleButton checked all the time.
/// </summary>
public class ToggleButtonGroup : DependencyObject
{
    #region GroupNameProperty

    public static readonly DependencyProperty NameProperty =
        DependencyProperty.RegisterAttached("Name", typeof(string), typeof(ToggleButtonGroup),
                                            new FrameworkPropertyMetadata(string.Empty,
                                                OnGroupNameChanged));

    public static string GetName(DependencyObject obj)
    {
        return (string)obj.GetValue(NameProperty);
    }

    public static void SetName(DependencyObject obj, string? value)
    {
        obj.SetValue(NameProperty, value);
    }

    private static void OnGroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The cast means Name may only be attached to ToggleButtons; on any other object it throws
        // InvalidCastException.
        var elem = (ToggleButton)d;

        var oldValue = e.OldValue as string;
        var newValue = e.NewValue as string;
        if (oldValue != newValue)
        {
            // Moving from one name to another first leaves the old list and then joins the new
            // one; a null or empty name means no group.
            if (!string.IsNullOrEmpty(oldValue))
                Unregister(oldValue, elem);

            if (!string.IsNullOrEmpty(newValue))
                Register(newValue, elem);
        }
    }

    #endregion

    #region IsParentProperty

    public static readonly DependencyProperty IsParentProperty =
        DependencyProperty.RegisterAttached("IsParent", typeof(bool), typeof(ToggleButtonGroup),
                                            new FrameworkPropertyMetadata(false,
                                                OnIsParentChanged));

    public static bool GetIsParent(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsParentProperty);
    }

    public static void SetIsParent(DependencyObject obj, bool value)
    {
        obj.SetValue(IsParentProperty, value);
    }

    private static void OnIsParentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // IsParent has no effect on anything that is not a Panel.
        var parent = d as Panel;
        if (parent is null)
            return;

        if (parent.IsLoaded)
            InitializeGroup(parent, (bool)e.NewValue);
        else
        {
            // Initialize later
            parent.Loaded -= GroupParentPanel_Loaded;
            // Removing first keeps the deferred initialisation subscribed only once, even if
            // IsParent changes several times before loading.
            parent.Loaded += GroupParentPanel_Loaded;
        }
    }

    private static void GroupParentPanel_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Panel parent)
            return;

        InitializeGroup(parent, GetIsParent(parent));
    }

    private static void InitializeGroup(Panel parent, bool group)
    {
        if (parent is null)
            return;

        // Ensures a deferred initialisation runs only once.
        parent.Loaded -= GroupParentPanel_Loaded;

        // Every child of one panel gets the same name, built from the panel's hash code, so it can
        // be recognised again when IsParent is cleared. Only direct children present at this
        // moment are grouped; buttons added later are not.
        var groupName = "ToggleButtonGroup_" + parent.GetHashCode();

        // The ToggleButtons are automatically placed into a group, without explicitly having to set the Name.

        if (group)
        {
            foreach (object obj in parent.Children)
            {
                if (obj is ToggleButton button && GetName(button) != groupName)
                    SetName(button, groupName);
            }
        }
        else
        {
            foreach (object obj in parent.Children)
            {
                // Only buttons carrying the generated name are cleared, so children given an
                // explicit name keep their group.
                if (obj is ToggleButton button && GetName(button) == groupName)
                    SetName(button, null);
            }
        }
    }

    #endregion

    #region Name Groups

    private static void Register(string groupName, ToggleButton toggleButton)
    {
        // The table is thread-static, so each thread creates its own, and groups registered on one
        // thread are not seen from another.
        if (_groupNameToElements == null) _groupNameToElements = new Hashtable(1);

        lock (_groupNameToElements)
        {
            var items = (ArrayList)_groupNameToElements[groupName];
            if (items == null)
            {
                items = new ArrayList(1);
                _groupNameToElements[groupName] = items;
            }
            else
            {
                // An existing list is first cleared of entries whose buttons have been collected.
                PurgeDead(items, null);
            }

            // A WeakReference does not keep the button alive, so a discarded button drops out at a
            // later purge.
            items.Add(new WeakReference(toggleButton));
        }

        toggleButton.SetValue(NameProperty, groupName);
        toggleButton.Checked -= ToggleButton_Checked;
        toggleButton.Checked += ToggleButton_Checked;
    }

    private static void Unregister(string groupName, ToggleButton toggleButton)
    {
        if (_groupNameToElements == null) return;

        lock (_groupNameToElements)
        {
            var items = (ArrayList)_groupNameToElements[groupName];
            if (items != null)
            {
                PurgeDead(items, toggleButton);
                // Removes the group key once its last live member is gone.
                if (items.Count == 0) _groupNameToElements.Remove(groupName);
            }
        }

        toggleButton.SetValue(NameProperty, null);
        toggleButton.Checked -= ToggleButton_Checked;
    }

    private static void ToggleButton_Checked(object sender, RoutedEventArgs e)
    {
        if (sender is ToggleButton tb)
            UpdateGroup(tb);
    }

    private static void UpdateGroup(ToggleButton toggleButton)
    {
        var groupName = GetName(toggleButton);

        if (!string.IsNullOrEmpty(groupName))
        {
            var root = GetVisualRoot(toggleButton);

            if (_groupNameToElements == null) _groupNameToElements = new Hashtable(1);

            lock (_groupNameToElements)
            {
                var items = (ArrayList)_groupNameToElements[groupName];
                // The index advances only when an entry is kept, since RemoveAt shifts the next
                // entry into the current slot.
                for (int idx = 0; idx < items.Count;)
                {
                    var item = (ToggleButton)((WeakReference)items[idx]).Target;
                    if (item == null)
                        items.RemoveAt(idx);
                    else
                    {
                        // Setting a member to false raises Unchecked rather than Checked, so
                        // unchecking the others does not re-enter this handler.
                        if (item != toggleButton)
                            if (item.IsChecked == true && root == GetVisualRoot(item))
                                item.IsChecked = false;

                        ++idx;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Climbs parent by parent while a FrameworkElement parent is found, and returns the topmost
    /// one, such as the window hosting the button.
    /// </summary>
    private static FrameworkElement GetVisualRoot(FrameworkElement element)
    {
        var cur = element;
        var p = DentalConfig.UI.DependencyObjectExtensions.GetVisualParent<FrameworkElement>(System.Windows.Media.VisualTreeHelper.GetParent(element));
        while (p != null)
        {
            element = cur;
            cur = p;
            p = DentalConfig.UI.DependencyObjectExtensions.GetVisualParent<FrameworkElement>(System.Windows.Media.VisualTreeHelper.GetParent(cur));
        }

        return cur;
    }

    private static void PurgeDead(ArrayList elements, object? elementToRemove)
    {
        // Example: with entries [A, collected, B] and A to remove, index 0 drops A, index 0 again
        // drops the collected entry, then B is kept, leaving [B].
        for (var i = 0; i < elements.Count;)
        {
            var item = ((WeakReference)elements[i]).Target;
            if (item == null || item == elementToRemove)
                elements.RemoveAt(i);
            else
                i++;
        }
    }

    [ThreadStatic] private static Hashtable? _groupNameToElements;

    #endregion
}
