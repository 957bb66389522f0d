/*
 * Indents tree items by a fixed Length for each nesting level. The converter takes a TreeViewItem,
 * counts its TreeViewItem ancestors in the visual tree through the extension methods, and returns
 * a left margin of Length times that count.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DentalConfig.Converters
{
    // https://stackoverflow.com/questions/5406667/depth-indenting-of-treeviewitems

    public static class TreeViewItemExtensions
    {
        public static int GetDepth(this TreeViewItem item)
        {
            TreeViewItem? parent;
            // The loop body returns on its first pass, so the loop acts as an if. Depth is built
            // by recursion, one call per ancestor, so an item under two nested items gets 2.
            while ((parent = GetParent(item)) != null) {
                return GetDepth(parent) + 1;
            }
            return 0;
        }

        private static TreeViewItem? GetParent(TreeViewItem? item)
        {
            DependencyObject? parent = item != null ? VisualTreeHelper.GetParent(item) : null;

            // Skips the elements between items, such as panels and presenters. It stops at a
            // TreeView, which the cast below turns into null, so a top-level item has depth 0.
            while (parent != null && !(parent is TreeViewItem) && !(parent is TreeView)) {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as TreeViewItem;
        }
    }

    public class TreeViewMarginConverter : IValueConverter
    {
        /// <summary>
        /// Indent per level; the default of 0 gives no indentation.
        /// </summary>
        public double Length { get; set; } = 0;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is TreeViewItem tvi)) {
                // Input that is not a TreeViewItem, including null, gets a zero margin.
                return new Thickness(0);
            }
            return new Thickness(Length * tvi.GetDepth(), 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
