/*
 * Attached properties for list controls. AutoScrollToCurrentItem hooks a ListView's
 * SelectionChanged so the selected item is scrolled into view. When
 * AutoScrollToCurrentItemTopOffset is set, the scroll position is then shifted so the item sits at
 * least that far below the top and ends inside the viewport. The other two properties let a
 * SelectionChanged handler on a Selector, or a Filter handler on a CollectionViewSource, be
 * supplied as a property value; changing the value swaps the old handler for the new one.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Data;

namespace DentalGUIHelper
{
    public class ListViewHelper : DependencyObject
    {
        #region AutoScrollToCurrentItem
        /// <summary>
        /// Distance from the top of the ListView's ScrollViewer, in the same units as
        /// TranslatePoint. The default null keeps plain ScrollIntoView behaviour.
        /// </summary>
        public static readonly DependencyProperty AutoScrollToCurrentItemTopOffsetProperty = DependencyProperty.RegisterAttached("AutoScrollToCurrentItemTopOffset", typeof(double?), typeof(ListViewHelper), new PropertyMetadata());

        public static double? GetAutoScrollToCurrentItemTopOffset(DependencyObject obj)
        {
            return (double?)obj.GetValue(AutoScrollToCurrentItemTopOffsetProperty);
        }

        public static void SetAutoScrollToCurrentItemTopOffset(DependencyObject obj, double? value)
        {
            obj.SetValue(AutoScrollToCurrentItemTopOffsetProperty, value);
        }

        public static readonly DependencyProperty AutoScrollToCurrentItemProperty = DependencyProperty.RegisterAttached("AutoScrollToCurrentItem", typeof(bool), typeof(ListViewHelper), new UIPropertyMetadata(false, OnAutoScrollToCurrentItemChanged));

        public static bool GetAutoScrollToCurrentItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollToCurrentItemProperty);
        }

        public static void SetAutoScrollToCurrentItem(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToCurrentItemProperty, value);
        }
        #endregion

        #region SelectorSelectionChangedEventHandlerProperty
        public static readonly DependencyProperty SelectorSelectionChangedEventHandlerProperty = DependencyProperty.RegisterAttached("SelectorSelectionChangedEventHandler", typeof(SelectionChangedEventHandler), typeof(ListViewHelper), new PropertyMetadata()
        {
            PropertyChangedCallback = (o, e) =>
            {
                if (!(o is Selector selector)) return;

                // The previous handler is detached so only the current value stays subscribed.
                if (e.OldValue is SelectionChangedEventHandler oldEH)
                    selector.SelectionChanged -= oldEH;

                if (e.NewValue is SelectionChangedEventHandler newEH)
                {
                    // Removing before adding ensures the handler is subscribed at most once.
                    selector.SelectionChanged -= newEH;

                    selector.SelectionChanged += newEH;
                }
            }
        });

        public static SelectionChangedEventHandler GetSelectorSelectionChangedEventHandler(DependencyObject obj)
        {
            return (SelectionChangedEventHandler)obj.GetValue(SelectorSelectionChangedEventHandlerProperty);
        }

        public static void SetSelectorSelectionChangedEventHandler(DependencyObject obj, SelectionChangedEventHandler value)
        {
            obj.SetValue(SelectorSelectionChangedEventHandlerProperty, value);
        }
        #endregion

        #region CollectionViewSourceFilterEventHandlerProperty
        public static readonly DependencyProperty CollectionViewSourceFilterEventHandlerProperty = DependencyProperty.RegisterAttached("CollectionViewSourceFilterEventHandler", typeof(FilterEventHandler), typeof(ListViewHelper), new PropertyMetadata()
        {
            PropertyChangedCallback = (o, e) =>
            {
                if (!(o is CollectionViewSource cvs)) return;

                // The same swap as for the selector: the old filter handler comes off, and the new
                // one is subscribed at most once.
                if (e.OldValue is FilterEventHandler oldEH)
                    cvs.Filter -= oldEH;

                if (e.NewValue is FilterEventHandler newEH)
                {
                    cvs.Filter -= newEH;

                    cvs.Filter += newEH;
                }
            }
        });

        public static FilterEventHandler GetCollectionViewSourceFilterEventHandler(DependencyObject obj)
        {
            return (FilterEventHandler)obj.GetValue(CollectionViewSourceFilterEventHandlerProperty);
        }

        public static void SetCollectionViewSourceFilterEventHandler(DependencyObject obj, FilterEventHandler value)
        {
            obj.SetValue(CollectionViewSourceFilterEventHandlerProperty, value);
        }
        #endregion


        public static void OnAutoScrollToCurrentItemChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            if (s is ListView lv)
            {
                var val = (bool)e.NewValue;

                // The callback runs only when the value changes, so true adds the handler once and
                // false removes it.
                if (val)
                {
                    lv.SelectionChanged += AutoScrollListView_SelectionChanged;
                }
                else
                {
                    lv.SelectionChanged -= AutoScrollListView_SelectionChanged;
                }
            }
        }

        private static void AutoScrollListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ListView lv)
                OnAutoScrollToCurrentItem(lv);
        }

        /// <summary>
        /// Scrolls the selected item into view, then applies the top offset when one is set.
        /// Nothing happens when SelectedIndex is -1 or is not below Items.Count.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListView listView)
        {
            int selectedIndex = listView.SelectedIndex;

            if (listView != null && listView.Items != null && listView.Items.Count > selectedIndex && selectedIndex >= 0)
            {
                listView.ScrollIntoView(listView.Items[selectedIndex]);
                var topOffset = GetAutoScrollToCurrentItemTopOffset(listView);

                if (!topOffset.HasValue)
                    return;

                // The ScrollViewer inside the ListView is found with UIHelper.FindChild; without
                // one, only ScrollIntoView applies.
                var lvScrollViewer = UIHelper.FindChild<ScrollViewer>(listView);

                if (lvScrollViewer != null)
                {
                    // Invoking at Input priority lets pending higher-priority dispatcher work,
                    // such as layout, run first, so the container brought into view has a
                    // position. If no ListViewItem container exists for the item, nothing more is
                    // done.
                    lvScrollViewer.Dispatcher.Invoke(() =>
                    {
                        if (!(listView.ItemContainerGenerator.ContainerFromItem(listView.Items[selectedIndex]) is ListViewItem listViewItem))
                            return;

                        var currentPos = listViewItem.TranslatePoint(new Point(0, 0), lvScrollViewer);

                        // Example: with topOffset 40 and the item top at 10, the view scrolls up
                        // by 30 to put the item at 40. With the item top at 300, height 30 and
                        // viewer height 310, it scrolls down by 20 so the item's bottom is
                        // visible.
                        if (currentPos.Y < topOffset.Value)
                            lvScrollViewer.ScrollToVerticalOffset(lvScrollViewer.VerticalOffset - (topOffset.Value - currentPos.Y));
                        else
                            if (currentPos.Y + listViewItem.ActualHeight > lvScrollViewer.ActualHeight)
                            lvScrollViewer.ScrollToVerticalOffset(lvScrollViewer.VerticalOffset + (currentPos.Y + listViewItem.ActualHeight - lvScrollViewer.ActualHeight));
                    }, DispatcherPriority.Input);
                }
            }
        }
    }
}
