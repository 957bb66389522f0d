/*
 * Adds attached properties that change how a WPF ListBox behaves. IsSelectable set to false clears
 * the selection and disables every realized item container, and applies that again each time the
 * item generator finishes creating containers. DisableUnselectLast swallows a left click on the
 * one selected item so that the click cannot deselect it. AutoScrollToCurrentItem scrolls the
 * collection's current item into view whenever it changes. Static dictionaries keyed by generator
 * and by list box hold state shared by all list boxes. BringCurrentPreviousAndNextIntoView scrolls
 * so that the selected item and its two neighbours are visible, after a deferred layout pass.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace DentalGUIHelper
{
    public class ListBoxHelper : DependencyObject
    {
        /// <summary>
        /// Defaults to true and binds two-way by default, so a list box that never sets it keeps
        /// normal selection.
        /// </summary>
        public static readonly DependencyProperty IsSelectableProperty =
            DependencyProperty.RegisterAttached("IsSelectable", typeof(bool), typeof(ListBoxHelper),
                    new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                        IsSelectableChanged));

        public static bool GetIsSelectable(ListBox obj)
        {
            return (bool)obj.GetValue(IsSelectableProperty);
        }
        public static void SetIsSelectable(ListBox obj, bool value)
        {
            obj.SetValue(IsSelectableProperty, value);
        }

        /// <summary>
        /// Maps each list box's ItemContainerGenerator back to its list box, because StatusChanged
        /// only reports the generator as sender. Entries are added on a true-to-false change and
        /// removed on a false-to-true change.
        /// </summary>
        static Dictionary<object, ListBox> generatorToListBox = new Dictionary<object, ListBox>();
        /// <summary>
        /// Acts only on real transitions between true and false. Dictionary.Add throws
        /// ArgumentException if the same generator is already a key. Unsubscribing before
        /// subscribing keeps one handler per generator. UpdateEnabledStatus then applies the state
        /// to the containers that already exist.
        /// </summary>
        private static void IsSelectableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ListBox lb = d as ListBox;
            if (lb == null) return;
            lb.SetCurrentValue(IsSelectableProperty, (bool)e.NewValue);
            if (!((bool)e.NewValue) && (bool)e.OldValue)
            {
                generatorToListBox.Add(lb.ItemContainerGenerator, lb);
                lb.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                lb.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
            }
            else if ((bool)e.NewValue && !(bool)e.OldValue)
            {
                lb.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
                generatorToListBox.Remove(lb.ItemContainerGenerator);
            }
            UpdateEnabledStatus(lb);
        }

        /// <summary>
        /// Containers are created lazily, for example under virtualization or after items are
        /// added, so the enabled state has to be applied again once generation completes. Every
        /// other generator status is ignored.
        /// </summary>
        private static void ItemContainerGenerator_StatusChanged(object? sender, EventArgs e)
        {
            ItemContainerGenerator? icg = sender as ItemContainerGenerator;
            if (icg == null || icg.Status != GeneratorStatus.ContainersGenerated)
                return;
            ListBox? lb = null;
            generatorToListBox.TryGetValue(sender, out lb);
            if (lb == null) return;
            UpdateEnabledStatus(lb);
        }

        /// <summary>
        /// Clearing SelectedIndex to -1 drops the whole selection. ContainerFromIndex returns null
        /// for items whose container has not been generated yet. Those items are skipped here and
        /// are covered by the next ContainersGenerated status.
        /// </summary>
        private static void UpdateEnabledStatus(ListBox lb)
        {
            bool isEnabled = GetIsSelectable(lb);
            if (!isEnabled)
            {
                lb.SelectedIndex = -1;
            }
            for (int i = 0; i < lb.Items.Count; i++)
            {
                var li = lb.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (li != null)
                    li.IsEnabled = isEnabled;
            }
        }

        private static void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ListBox? lb = null;
            generatorToListBox.TryGetValue(sender, out lb);
            if (lb == null) return;
            var isEnabled = GetIsSelectable(lb);
            for (int i = 0; i < lb.Items.Count; i++)
            {
                var li = lb.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (li != null)
                    li.IsEnabled = isEnabled;
            }
        }

        // Using a DependencyProperty as the backing store for DisableUnselectLast.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DisableUnselectLast =
            DependencyProperty.RegisterAttached("DisableUnselectLast", typeof(bool), typeof(ListBoxHelper),
                new PropertyMetadata(false, DisableUnselectLastChangedCallback));

        public static bool GetDisableUnselectLast(DependencyObject d)
        {
            return (bool)d.GetValue(DisableUnselectLast);
        }

        public static void SetDisableUnselectLast(DependencyObject d, bool value)
        {
            d.SetValue(DisableUnselectLast, value);
        }

        /// <summary>
        /// Subscribes or unsubscribes the preview mouse handler depending on the change. Equal old
        /// and new values return early, so the handler is never attached twice.
        /// </summary>
        private static void DisableUnselectLastChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ListBox)) return;
            ListBox? listBox = d as ListBox;
            bool oldValue = (bool)e.OldValue;
            bool newValue = (bool)e.NewValue;
            if (oldValue == newValue) return;
            if (!oldValue)
            {
                listBox.PreviewMouseLeftButtonDown += listBox_PreviewMouseLeftButtonDown;
            }
            else
            {
                listBox.PreviewMouseLeftButtonDown -= listBox_PreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Runs only when exactly one item is selected. Hit-testing that item's container at the
        /// mouse position decides whether the press landed on it. If it did, marking the event
        /// handled stops the ListBox from processing the click, so the selection cannot become
        /// empty. Clicks on other items proceed normally.
        /// </summary>
        private static void listBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox? listBox = sender as ListBox;
            if (listBox != null &&
                listBox.SelectedItems.Count == 1)
            {
                UIElement? item = listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItems[0]) as UIElement;
                if (item != null)
                {
                    Point localMousePositionInItem = e.GetPosition(item);
                    if (VisualTreeHelper.HitTest(item, localMousePositionInItem) != null)
                    {
                        e.Handled = true;
                    }
                }
            }
        }
        public static bool GetAutoScrollToCurrentItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollToCurrentItemProperty);
        }

        public static void SetAutoScrollToCurrentItem(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToCurrentItemProperty, value);
        }

        public static readonly DependencyProperty AutoScrollToCurrentItemProperty =
            DependencyProperty.RegisterAttached("AutoScrollToCurrentItem", typeof(bool),
            typeof(ListBoxHelper), new UIPropertyMetadata(false, OnAutoScrollToCurrentItemChanged));

        /// <summary>
        /// Keeps each list box's CurrentChanged delegate so that turning the property off can
        /// detach that exact lambda instance.
        /// </summary>
        static Dictionary<ListBox, EventHandler> autoScrollHandlers = new Dictionary<ListBox, EventHandler>();

        /// <summary>
        /// The loop body runs at most once because of the unconditional break. On true, it builds a
        /// lambda that reads Items.CurrentPosition when it fires, stores it, and attaches it. On
        /// false, it detaches and forgets the stored delegate, if there is one.
        /// </summary>
        public static void OnAutoScrollToCurrentItemChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            ListBox? listBox = s as ListBox;
            while (listBox != null)
            {
                ItemCollection? itemCollection = listBox.Items;
                if (itemCollection != null)
                {
                    bool newVal = (bool)e.NewValue;
                    if (newVal)
                    {
                        EventHandler? handler = new EventHandler(
                            (s, e) => OnAutoScrollToCurrentItem(listBox, listBox.Items.CurrentPosition));
                        autoScrollHandlers[listBox] = handler;
                        itemCollection.CurrentChanged += handler;
                    }
                    else if (autoScrollHandlers.TryGetValue(listBox, out EventHandler? existing))
                    {
                        itemCollection.CurrentChanged -= existing;
                        autoScrollHandlers.Remove(listBox);
                    }
                }
                break;
            }
        }
        /// <summary>
        /// The range check skips a CurrentPosition of -1 (before the first item) and any position
        /// at or past Count. Only a valid index is scrolled into view.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox? listBox, int index)
        {
            if (listBox != null && listBox.Items != null && listBox.Items.Count > index && index >= 0)
            {
                listBox.ScrollIntoView(listBox.Items[index]);
            }
        }


        /// <summary>
        /// Returns early when nothing is selected or the template has no ScrollViewer or
        /// ItemsPresenter. The scroll work is queued at Background priority so that containers and
        /// layout are current when bounds are measured. Bounds are in ItemsPresenter coordinates,
        /// which the vertical offset is compared against.
        /// </summary>
        public static void BringCurrentPreviousAndNextIntoView(ListBox? listBox)
        {
            if (listBox == null || listBox.SelectedIndex == -1 || listBox.ItemContainerGenerator == null)
                return;

            ScrollViewer? scrollViewer = UIHelper.FindChild<ScrollViewer>(listBox);
            if (scrollViewer == null)
                return;
            ItemsPresenter? contentPresenter = UIHelper.FindChild<ItemsPresenter>(scrollViewer);
            if (contentPresenter == null)
                return;

            listBox.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    try
                    {
                        // Rect is a struct, but the lambda captures this variable itself, so each
                        // Union call grows the same rectangle. Union with Rect.Empty yields the
                        // other rectangle unchanged.
                        Rect itemBounds = Rect.Empty;
						Action<int> addBoundsOfIndex = (index) =>
						                               {
						                                   Rect? bounds = GetBoundsFromItemIndex(contentPresenter, listBox, index);

						                                   if (bounds.HasValue)
						                                   {
						                                       Rect rect = bounds.GetValueOrDefault();
						                                       itemBounds.Union(rect);
						                                   }
						                               };

						// Neighbours outside the range, such as index -1 when the first item is
						// selected, or without a generated container, add nothing.
						addBoundsOfIndex(listBox.SelectedIndex);
						addBoundsOfIndex(listBox.SelectedIndex - 1);
						addBoundsOfIndex(listBox.SelectedIndex + 1);

                        // Still empty only when none of the three items had a measurable
                        // container.
                        if (itemBounds == Rect.Empty)
                            return;

                        // Example: 20-pixel items with index 5 selected give a union from Top 80
                        // to Bottom 140. With a viewport of 100 and an offset of 120, the view
                        // scrolls up to 80. With an offset of 10, 10 < 140 - 100, so it scrolls
                        // down to 40. An offset between 40 and 80 already shows all three items.
                        if (scrollViewer.VerticalOffset > itemBounds.Top)
                        {
                            scrollViewer.ScrollToVerticalOffset(itemBounds.Top);
                        }
                        else if (scrollViewer.VerticalOffset < (itemBounds.Bottom - scrollViewer.ViewportHeight))
                        {
                            scrollViewer.ScrollToVerticalOffset(itemBounds.Bottom - scrollViewer.ViewportHeight);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are written to the trace, with inner exceptions included,
                        // rather than thrown into the dispatcher.
                        Trace.WriteLine("ListBoxHelper.BringCurrentPreviousAndNextIntoViewFailed(" + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex) + ")");
                    }
                }
                    ), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Returns null for a negative or out-of-range index or a container that has not been
        /// generated. Otherwise it returns the container's top-left corner, translated into
        /// relativeToElement's coordinates, with its actual size.
        /// </summary>
        private static Rect? GetBoundsFromItemIndex(UIElement? relativeToElement, ListBox listBox, int index)
        {
            if (listBox == null || index < 0 || listBox.Items.Count <= index || listBox.ItemContainerGenerator == null)
                return null;

            var container = listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;

            if (container == null)
                return null;

            return new Rect(container.TranslatePoint(new Point(0, 0), relativeToElement), new Size(container.ActualWidth, container.ActualHeight));
        }
    }
}
