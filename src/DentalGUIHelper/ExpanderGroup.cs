/*
 * Makes sibling Expanders act as an accordion, where expanding one collapses the others in its
 * group. Setting IsParent on a Panel gives each Expander child a group name built from the panel's
 * hash code once the panel is loaded, and clearing IsParent removes that name again. Each change
 * of the Name attached property moves the Expander between per-group lists of weak references in a
 * per-thread table and hooks its Expanded event. On expansion, every other live, expanded member
 * of the group under the same visual root is collapsed.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using WPF = System.Windows.Controls;

namespace DentalGUIHelper;

public class ExpanderGroup: DependencyObject
{
    /// <summary>
    /// ThreadStatic gives each thread its own table, which starts null and is created lazily.
    /// Values are ArrayLists of WeakReference, so group membership does not keep an Expander alive.
    /// </summary>
    [ThreadStatic] private static Hashtable? _groupNameToElements;
    public static readonly DependencyProperty IsParentProperty =
        DependencyProperty.RegisterAttached("IsParent", typeof(bool),
            typeof(ExpanderGroup),
            new FrameworkPropertyMetadata(false, OnIsParentChanged));


    public static bool GetIsParent(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsParentProperty);
    }

    public static void SetIsParent(DependencyObject obj, bool value)
    {
        obj.SetValue(IsParentProperty, value);
    }

    /// <summary>
    /// Only Panels react, and other elements just store the value. Before loading, a panel's
    /// Children may not be final, so grouping waits for Loaded.
    /// </summary>
    private static void OnIsParentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Panel parent)
            return;

        if (parent.IsLoaded)
            InitializeGroup(parent, (bool)e.NewValue);
        else
        {
            // Removing before adding keeps at most one handler even if the value changes several
            // times before loading.
            parent.Loaded -= GroupParentPanel_Loaded;
            parent.Loaded += GroupParentPanel_Loaded;
        }
    }

    private static void GroupParentPanel_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Panel parent)
            return;

        // Reads the current value, so the last setting made before loading wins.
        InitializeGroup(parent, GetIsParent(parent));
    }

    private static void InitializeGroup(Panel parent, bool group)
    {
        if (parent == null)
            return;

        // Detaching here makes the deferred work run once, whichever path reaches this method.
        parent.Loaded -= GroupParentPanel_Loaded;

        // Each panel gets its own name, for example hash code 42 gives ExpanderGroup_42, so
        // expanders in different panels never collapse each other. Only direct children present at
        // this moment are affected.
        var groupName = $"ExpanderGroup_{parent.GetHashCode()}";

        if (group)
            foreach (var child in parent.Children)
            {
                var expander = child as Expander;
                if (expander != null && GetName(expander) != groupName)
                    SetName(expander, groupName);
            }
        else
            foreach (var child in parent.Children)
            {
                var expander = child as Expander;
                // Only names equal to this panel's generated name are cleared, so an Expander
                // given another group by hand keeps it.
                if (expander != null && GetName(expander) == groupName)
                    SetName(expander, null);
            }
    }

    public static readonly DependencyProperty NameProperty = DependencyProperty
        .RegisterAttached("Name", typeof(string),
        typeof(ExpanderGroup),
        new FrameworkPropertyMetadata(string.Empty, OnGroupNameChanged));


    public static string GetName(DependencyObject obj)
    {
        return (string)obj.GetValue(NameProperty);
    }

    public static void SetName(DependencyObject obj, string value)
    {
        obj.SetValue(NameProperty, value);
    }

    private static void OnGroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The direct cast means Name may only be set on Expanders, because any other element
        // throws InvalidCastException.
        var expander = (Expander)d;
        var newGroupName = e.NewValue as string;
        var oldGroupName = e.OldValue as string;

        if (newGroupName == oldGroupName)
            return;

        // Null and empty both mean no group, since empty is the default and null is what the
        // clearing code writes.
        if (!string.IsNullOrEmpty(oldGroupName))
            Unregister(oldGroupName, expander);

        if (!string.IsNullOrEmpty(newGroupName))
            Register(newGroupName, expander);
    }

    private static void Register(string groupName, Expander expander)
    {
        _groupNameToElements ??= new Hashtable(1);

        lock (_groupNameToElements)
        {
            // A new group gets a fresh list. An existing list is first cleared of collected
            // expanders so it does not fill with dead entries.
            var elements = (ArrayList?)_groupNameToElements[groupName];
            if (elements == null)
            {
                elements = new ArrayList(1);
                _groupNameToElements[groupName] = elements;
            }
            else
                PurgeDead(elements, null);

            elements.Add(new WeakReference(expander));
        }

        SetName(expander, groupName);

        // Unsubscribing first keeps a single handler if the same Expander is registered again.
        expander.Expanded -= Expander_Expanded;
        expander.Expanded += Expander_Expanded;
    }

    private static void Expander_Expanded(object sender, RoutedEventArgs e)
    {
        if (sender is Expander expander)
            UpdateExpanderGroup(expander);
    }

    private static void Unregister(string groupName, Expander expander)
    {
        if (_groupNameToElements == null)
            return;

        lock (_groupNameToElements)
        {
            var elements = (ArrayList?)_groupNameToElements[groupName];
            if (elements != null)
            {
                // Drops this expander's reference along with any dead ones, and an emptied group
                // leaves the table.
                PurgeDead(elements, expander);
                if (elements.Count == 0)
                    _groupNameToElements.Remove(groupName);
            }
        }

        SetName(expander, null);

        expander.Expanded -= Expander_Expanded;
    }

    private static void PurgeDead(ArrayList elements, object? elementToRemove)
    {
        // The index advances only when nothing is removed, because RemoveAt shifts the next entry
        // into the current slot. For example, [dead, live, target] with target passed leaves
        // [live].
        for (var index = 0; index < elements.Count;)
        {
            var weak = (WeakReference)elements[index];
            var target = weak.Target;

            if (target == null || target == elementToRemove)
                elements.RemoveAt(index);
            else
                index++;
        }
    }

    private static void UpdateExpanderGroup(Expander expander)
    {
        var groupName = GetName(expander);

        if (string.IsNullOrEmpty(groupName))
            return;
        // Comparing roots keeps the same group name in separate trees or windows from interfering.
        var visualRoot = GetVisualRoot(expander);

        _groupNameToElements ??= new Hashtable(1);

        lock (_groupNameToElements)
        {
            var elements = (ArrayList)_groupNameToElements[groupName];

            for (var index = 0; index < elements.Count;)
            {
                var otherExpander = ((WeakReference)elements[index]).Target as Expander;

                if (otherExpander == null)
                {
                    //expander has been collected, remove weak reference
                    elements.RemoveAt(index);
                }
                else
                {
                    if (otherExpander != expander &&
                        otherExpander.IsExpanded &&
                        visualRoot == GetVisualRoot(otherExpander))
                    {
                        otherExpander.IsExpanded = false;
                    }
                    index++;
                }
            }
        }
    }

    private static FrameworkElement GetVisualRoot(FrameworkElement element)
    {
        var oldElement = element;
        // Climbs through the GetVisualParent helper until it yields null and returns the last
        // element reached. With nothing above, the element itself is returned.
        var newElement = DentalConfig.UI.DependencyObjectExtensions.GetVisualParent<FrameworkElement>(System.Windows.Media.VisualTreeHelper.GetParent(element));

        while (newElement != null)
        {
            element = oldElement;
            oldElement = newElement;
            newElement = DentalConfig.UI.DependencyObjectExtensions.GetVisualParent<FrameworkElement>(System.Windows.Media.VisualTreeHelper.GetParent(oldElement));
        }

        return oldElement;
    }
}
