/*
 * Setting AutoBringIntoView to true on a TabItem calls BringIntoView on it from the property's
 * change callback; other objects, and the value false, are ignored.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper;

/// <summary>
///     Brings a tab item into view when the attached property is set.
/// </summary>
public class TabService : DependencyObject
{
    public static readonly DependencyProperty AutoBringIntoViewProperty = DependencyProperty.RegisterAttached(
        "AutoBringIntoView", typeof(bool), typeof(TabService), new PropertyMetadata(false, OnSelectScroll));

    public static bool GetAutoBringIntoView(DependencyObject obj)
    {
        return (bool)obj.GetValue(AutoBringIntoViewProperty);
    }

    public static void SetAutoBringIntoView(DependencyObject obj, bool value)
    {
        obj.SetValue(AutoBringIntoViewProperty, value);
    }

    private static void OnSelectScroll(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The callback runs only when the value actually changes, so setting true again on a tab
        // that already holds true does not scroll it into view again.
        if (d is TabItem tab && (bool)e.NewValue)
            tab.BringIntoView(); // set default view
    }
}
