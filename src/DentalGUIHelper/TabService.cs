/*
 * Supplies attached properties for styling tabs. AutoBringIntoView scrolls a TabItem into view
 * whenever the property changes to true. HeaderPadding only stores a Thickness for templates or
 * styles to read through its getter.
 */
using System.Windows;
using System.Windows.Controls;

namespace DentalGUIHelper
{
    /// <summary>
    /// This class bundles various helper functions
    /// to allow for more control over the style of
    /// the tabs.
    /// </summary>
    public class TabService :
        DependencyObject
    {
        /// <summary>
        /// The callback runs on value changes only, so setting true while it is already true does
        /// nothing; it fires again each time a bound value goes from false to true.
        /// </summary>
        public static readonly DependencyProperty AutoBringIntoViewProperty =
            DependencyProperty.RegisterAttached(
                "AutoBringIntoView",
                typeof(bool),
                typeof(TabService),
                new PropertyMetadata(false, OnSelectScroll));
        /// <summary>
        /// With no default given, the default is a Thickness of 0 on every side, and no callback
        /// runs on change.
        /// </summary>
        public static readonly DependencyProperty HeaderPaddingProperty =
            DependencyProperty.RegisterAttached(
                "HeaderPadding",
                typeof(Thickness),
                typeof(TabService),
                new PropertyMetadata());

        public static bool GetAutoBringIntoView(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoBringIntoViewProperty);
        }

        public static void SetAutoBringIntoView(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoBringIntoViewProperty, value);
        }

        /// <summary>
        /// Brings the tab item into view when it gets selected
        /// </summary>
        private static void OnSelectScroll(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a TabItem, and changes to false, are ignored.
            if (d is TabItem item && (bool)e.NewValue)
                item.BringIntoView();
        }

        public static Thickness GetHeaderPadding(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(HeaderPaddingProperty);
        }

        public static void SetHeaderPadding(DependencyObject obj, Thickness value)
        {
            obj.SetValue(HeaderPaddingProperty, value);
        }
    }
}
