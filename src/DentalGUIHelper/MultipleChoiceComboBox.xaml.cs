/*
 * Adds list-box behaviors through attached properties and builds a combo-box-like multiple-choice
 * control on top of a list box with a popup. ListBoxHelper keeps static dictionaries that map a
 * list's item container generator, or the list itself, to its handlers, so static callbacks can
 * find the list again when the generator or the current-item view raises an event.
 * MultipleChoiceComboBox finds two template parts in OnApplyTemplate and forwards popup open and
 * close as its own events. It rebuilds a label panel from the selection after the template is
 * applied and after each selection change. While the drop-down is open, mouse presses toggle items
 * in multi-select modes, and in single mode a mouse release picks or clears the item and closes
 * the drop-down.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DentalGUIHelper
{
    /// <summary>
    /// Holds only static attached properties and their callbacks; the dictionaries below are shared
    /// by every list box that uses them and hold strong references to each registered list box
    /// until its entry is removed.
    /// </summary>
    public class ListBoxHelper : DependencyObject
    {
        #region IsSelectableProperty
        /// <summary>
        /// Defaults to true and binds two-way by default; a change from true to false registers the
        /// list's generator, and a change back to true removes it.
        /// </summary>
        public static readonly DependencyProperty IsSelectableProperty =
          DependencyProperty.RegisterAttached("IsSelectable", typeof(bool), typeof(ListBoxHelper),
          new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsSelectableChanged));

        /// <summary>
        /// Keyed by a list's ItemContainerGenerator because that generator is the sender of
        /// StatusChanged, and the event carries no other reference back to the list box.
        /// </summary>
        private static Dictionary<object, ListBox> itemSourceToListBox = new Dictionary<object, ListBox>();

        public static bool GetIsSelectable(ListBox obj)
        {
            return (bool)obj.GetValue(IsSelectableProperty);
        }

        public static void SetIsSelectable(ListBox obj, bool value)
        {
            obj.SetValue(IsSelectableProperty, value);
        }

        /// <summary>
        /// Only ListBox targets are handled. The subscription changes only on a real edge, true to
        /// false or false to true, while the enabling and clearing step at the end runs on every
        /// call.
        /// </summary>
        private static void IsSelectableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ListBox listBox)
            {
                return;
            }

            // Writes the value again as a current value, so a binding or style setter stays in place.
            listBox.SetCurrentValue(IsSelectableProperty, (bool)e.NewValue);
            if ((bool)e.NewValue == false && (bool)e.OldValue)
            {
                itemSourceToListBox.Add(listBox.ItemContainerGenerator, listBox);
                // Removing before adding keeps at most one subscription per generator; removing a
                // handler that was never added does nothing.
                listBox.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerGenerator_StatusChanged);
                listBox.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
            }
            else if ((bool)e.NewValue && (bool)e.OldValue == false)
            {
                listBox.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerGenerator_StatusChanged);
                itemSourceToListBox.Remove(listBox.ItemContainerGenerator);
            }

            UpdateEnabledStatus(listBox);
        }

        /// <summary>
        /// Acts only once the generator reports ContainersGenerated, because ContainerFromIndex
        /// returns null for items without a container. This reapplies the enabled state to
        /// containers created after the property was set.
        /// </summary>
        private static void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            if (generator == null || generator.Status != GeneratorStatus.ContainersGenerated)
            {
                return;
            }

            ListBox? lb = null;
            itemSourceToListBox.TryGetValue(sender, out lb);

            if (lb == null)
            {
                return;
            }

            UpdateEnabledStatus(lb);
        }

        /// <summary>
        /// When the list is not selectable, the selection is cleared with index -1 first, and then
        /// each realized container is enabled or disabled to match. Items that have no container
        /// yet are skipped here and are handled when the generator next reports
        /// ContainersGenerated.
        /// </summary>
        private static void UpdateEnabledStatus(ListBox lb)
        {
            bool isSelectable = ListBoxHelper.GetIsSelectable(lb);
            if (!isSelectable)
            {
                lb.SelectedIndex = -1;
            }

            for (int i = 0; i < lb.Items.Count; i++)
            {
                ListBoxItem? lbi = lb.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (lbi != null)
                {
                    lbi.IsEnabled = isSelectable;
                }
            }
        }

        /// <summary>
        /// Looks the list up by the event sender in the generator dictionary and repeats the
        /// enabling loop, but unlike UpdateEnabledStatus it leaves the selection as it is.
        /// </summary>
        private static void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            ListBox? lb = null;
            itemSourceToListBox.TryGetValue(sender, out lb);
            if (lb == null)
            {
                return;
            }

            bool isSelectable = ListBoxHelper.GetIsSelectable(lb);
            for (int i = 0; i < lb.Items.Count; i++)
            {
                ListBoxItem? lbi = lb.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                if (lbi != null)
                {
                    lbi.IsEnabled = isSelectable;
                }
            }
        }

        #endregion IsSelectableProperty

        #region DisableUnselectLast

        /// <summary>
        /// Attached flag that, when true, keeps a list box from losing its only selected item
        /// through a left mouse press on that item.
        /// </summary>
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
        /// Attaches the preview handler on a false-to-true change and detaches it on true-to-false;
        /// an unchanged value returns early.
        /// </summary>
        private static void DisableUnselectLastChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ListBox listBox)
            {
                return;
            }

            bool oldValue = (bool)e.OldValue;
            bool newValue = (bool)e.NewValue;

            if (oldValue == newValue)
            {
                return;
            }

            if (!oldValue && newValue)
            {
                listBox.PreviewMouseLeftButtonDown += listBox_PreviewMouseLeftButtonDown;
            }
            else
            {
                listBox.PreviewMouseLeftButtonDown -= listBox_PreviewMouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Only acts when exactly one item is selected. The press position is taken relative to
        /// that item's container and hit-tested. If it lands inside, the press is marked handled in
        /// the preview phase, so the list never processes a press that could deselect it. Example:
        /// with only B selected, a press on B is swallowed and a press on C goes through.
        /// </summary>
        private static void listBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListBox listBox && listBox.SelectedItems.Count == 1)
            {
                if (listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItems[0]) is UIElement item)
                {
                    var p = e.GetPosition(item);
                    if (VisualTreeHelper.HitTest(item, p) != null)
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        #endregion DisableUnselectLast

        #region AutoScrollToCurrentItem

        public static readonly DependencyProperty AutoScrollToCurrentItemProperty =
            DependencyProperty.RegisterAttached("AutoScrollToCurrentItem", typeof(bool), typeof(ListBoxHelper),
            new UIPropertyMetadata(false, OnAutoScrollToCurrentItemChanged));

        /// <summary>
        /// Stores the exact delegate subscribed to each list's Items.CurrentChanged, because a
        /// newly built lambda would not be equal to it and could not unsubscribe it.
        /// </summary>
        private static Dictionary<ListBox, EventHandler> autoScrollHandlers = new Dictionary<ListBox, EventHandler>();

        public static bool GetAutoScrollToCurrentItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollToCurrentItemProperty);
        }

        public static void SetAutoScrollToCurrentItem(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollToCurrentItemProperty, value);
        }

        /// <summary>
        /// Builds a new lambda on each call but stores and subscribes it only when the list has no
        /// entry yet, so turning the property on twice subscribes once. Turning it off removes the
        /// stored delegate from the same Items view and drops the entry.
        /// </summary>
        public static void OnAutoScrollToCurrentItemChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var listBox = s as ListBox;
            if (listBox != null)
            {
                var view = listBox.Items;
                if (view != null)
                {
                    var newValue = (bool)e.NewValue;
                    // CurrentPosition is read when the event fires, not when the lambda is
                    // created.
                    EventHandler eventHandler = (s1, e2) => OnAutoScrollToCurrentItem(listBox, listBox.Items.CurrentPosition);
                    if (newValue)
                    {
                        if (!autoScrollHandlers.ContainsKey(listBox))
                        {
                            autoScrollHandlers[listBox] = eventHandler;
                            view.CurrentChanged += eventHandler;
                        }
                    }
                    else if (autoScrollHandlers.TryGetValue(listBox, out EventHandler? oldHandler))
                    {
                        view.CurrentChanged -= oldHandler;
                        autoScrollHandlers.Remove(listBox);
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls only when index lies within 0 to Count - 1. A current position before the first
        /// item or past the last one is ignored. With five items, index 4 scrolls to the last item,
        /// while -1 or 5 does nothing.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox != null
                && listBox.Items != null
                && listBox.Items.Count > index
                && index >= 0)
            {
                listBox.ScrollIntoView(listBox.Items[index]);
            }
        }

        #endregion AutoScrollToCurrentItem
    }

    /// <summary>
    /// Passes the drop-down state to DropDownOpened and DropDownClosed handlers: true for the
    /// opened event, false for the closed event.
    /// </summary>
    public class MultipleChoiceComboBoxEventArgs : EventArgs
    {
        private bool _isDropDownOpen;
        public MultipleChoiceComboBoxEventArgs(bool isDropDownOpen)
        {
            _isDropDownOpen = isDropDownOpen;
        }

        public bool IsDropDownOpen
        {
            get
            {
                return _isDropDownOpen;
            }
        }
    }

    /// <summary>
    /// Both parts are looked up with an as cast: without PART_popup no open or close events are
    /// raised, and without PART_labelContentPanel no selection label is built.
    /// </summary>
    [TemplatePart(Name = "PART_labelContentPanel", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_popup", Type = typeof(Popup))]
    public class MultipleChoiceComboBox : BindableListBox
    {
        private Panel? _labelPanel;
        private Popup? _popup;

        public static readonly DependencyProperty MaxDropDownHeightProperty;
        public static readonly DependencyProperty IsDropDownOpenProperty;
        public static readonly DependencyProperty CanDeselectSingleProperty;
        public static readonly DependencyProperty SmartTipProperty;
        /// <summary>
        /// MaxDropDownHeight reuses ComboBox's property through AddOwner, so it keeps that
        /// property's metadata and default. The other three are registered without metadata and
        /// default to false, false and null. Overriding the default style key makes WPF look up a
        /// style keyed by this type.
        /// </summary>
        static MultipleChoiceComboBox()
        {
            MaxDropDownHeightProperty = ComboBox.MaxDropDownHeightProperty.AddOwner(typeof(MultipleChoiceComboBox));
            IsDropDownOpenProperty = DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(MultipleChoiceComboBox));
            CanDeselectSingleProperty = DependencyProperty.Register(nameof(CanDeselectSingle), typeof(bool), typeof(MultipleChoiceComboBox));
            SmartTipProperty = DependencyProperty.Register(nameof(SmartTip), typeof(string), typeof(MultipleChoiceComboBox));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultipleChoiceComboBox), new FrameworkPropertyMetadata(typeof(MultipleChoiceComboBox)));
        }

        public event MultipleChoiceComboBoxEventHandler DropDownOpened;
        public event MultipleChoiceComboBoxEventHandler DropDownClosed;

        public double MaxDropDownHeight
        {
            get
            {
                return (double)GetValue(MaxDropDownHeightProperty);
            }
            set
            {
                SetValue(MaxDropDownHeightProperty, value);
            }
        }

        public bool IsDropDownOpen
        {
            get
            {
                return (bool)GetValue(IsDropDownOpenProperty);
            }
            set
            {
                SetValue(IsDropDownOpenProperty, value);
            }
        }

        public bool CanDeselectSingle
        {
            get
            {
                return (bool)GetValue(CanDeselectSingleProperty);
            }
            set
            {
                SetValue(CanDeselectSingleProperty, value);
            }
        }

        public string SmartTip
        {
            get
            {
                return (string)GetValue(SmartTipProperty);
            }
            set
            {
                SetValue(SmartTipProperty, value);
            }
        }

        /// <summary>
        /// Plain CLR property, not a dependency property, so it cannot be a binding target, and
        /// changing it only shows after the next selection change or template application.
        /// </summary>
        public object DisplaySeparator { get; set; }

        /// <summary>
        /// The parts are looked up again each time a template is applied. The popup handlers are
        /// removed before being added so that applying the template again does not raise the events
        /// twice for the same popup.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _labelPanel = this.Template.FindName("PART_labelContentPanel", this) as Panel;
            _popup = this.Template.FindName("PART_popup", this) as Popup;

            if (_popup != null)
            {
                _popup.Opened -= OnDropDownOpened;
                _popup.Opened += OnDropDownOpened;

                _popup.Closed -= OnDropDownClosed;
                _popup.Closed += OnDropDownClosed;
            }

            LoadLabelContents();
        }

        private void OnDropDownOpened(object? sender, EventArgs e)
        {
            if (DropDownOpened != null)
            {
                DropDownOpened(this, new MultipleChoiceComboBoxEventArgs(true));
            }
        }

        private void OnDropDownClosed(object? sender, EventArgs e)
        {
            if (DropDownClosed != null)
            {
                DropDownClosed(this, new MultipleChoiceComboBoxEventArgs(false));
            }
        }

        /// <summary>
        /// The label is rebuilt after the base call so that SelectedItem and SelectedItems already
        /// hold the new selection.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            LoadLabelContents();
        }

        /// <summary>
        /// Acts only in single selection mode with the drop-down open. The first realized item
        /// under the pointer becomes selected, or, when CanDeselectSingle is set and that item is
        /// already selected, the selection is cleared. Either way the drop-down closes. A release
        /// outside every item leaves both the selection and the drop-down unchanged.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (this.SelectionMode == SelectionMode.Single && IsDropDownOpen)
            {
                foreach (var item in this.Items)
                {
                    ListBoxItem lbi = (ListBoxItem)this.ItemContainerGenerator.ContainerFromItem(item);

                    if (lbi != null && lbi.IsMouseOver)
                    {
                        if (CanDeselectSingle && SelectedItem == item)
                        {
                            SelectedIndex = -1;
                        }
                        else
                        {
                            this.SelectedItem = item;
                        }

                        IsDropDownOpen = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// While the drop-down is closed, the press is left to the list. While it is open, the
        /// press is marked handled first, so the list's own click selection does not run. In
        /// multi-select modes, a press over an item flips its IsSelected and stops. A press
        /// elsewhere over the popup content is unhandled again so controls there still receive it.
        /// In single mode the press stays handled, and selection happens on release.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (!IsDropDownOpen)
            {
                return;
            }

            e.Handled = true;

            if (this.SelectionMode != SelectionMode.Single)
            {
                foreach (var item in this.Items)
                {
                    ListBoxItem lbi = (ListBoxItem)this.ItemContainerGenerator.ContainerFromItem(item);

                    if (lbi != null && lbi.IsMouseOver)
                    {
                        lbi.IsSelected = !lbi.IsSelected;
                        return;
                    }
                }

                if (_popup.Child.IsMouseOver)
                {
                    e.Handled = false;
                }
            }
        }

        /// <summary>
        /// Enter toggles the drop-down and is consumed; every other key goes on to the list's
        /// normal keyboard handling.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                IsDropDownOpen = !IsDropDownOpen;
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Closes an open drop-down when a reported click happens while the pointer is not over
        /// this control.
        /// </summary>
        private void MouseHook_MouseClicked(Point point)
        {
            if (!this.IsMouseOver && IsDropDownOpen)
            {
                IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Clears and refills the label panel. In multi-select modes it adds one content control
        /// per entry of SelectedItems, in that order, with a separator control between neighbors,
        /// so three selected items give five children. In single mode it adds at most one control
        /// for SelectedItem. Foregrounds use a resource reference, so they follow later changes to
        /// the BlackBrush resource.
        /// </summary>
        private void LoadLabelContents()
        {
            if (_labelPanel == null)
            {
                return;
            }

            _labelPanel.Children.Clear();

            if (this.SelectionMode != SelectionMode.Single && SelectedItems != null)
            {
                for (int i = 0; i < SelectedItems.Count; i++)
                {
                    ContentControl cc = new ContentControl();
                    cc.SetResourceReference(ContentControl.ForegroundProperty, "BlackBrush");
                    cc.IsTabStop = false;
                    cc.Content = SelectedItems[i];
                    _labelPanel.Children.Add(cc);

                    if (i < SelectedItems.Count - 1)
                    {
                        ContentControl sepcc = new ContentControl();
                        sepcc.SetResourceReference(ContentControl.ForegroundProperty, "BlackBrush");
                        sepcc.IsTabStop = false;
                        // A Visual can have only one visual parent, so a visual separator is
                        // copied for each gap instead of being placed several times. Non-visual
                        // values such as text are shared as content.
                        if (DisplaySeparator is Visual)
                        {
                            sepcc.Content = Clone<object>(DisplaySeparator) as Visual;
                        }
                        else
                        {
                            sepcc.Content = DisplaySeparator;
                        }

                        _labelPanel.Children.Add(sepcc);
                    }
                }
            }
            else
            {
                if (SelectedItem != null)
                {
                    ContentControl cc = new ContentControl();
                    cc.SetResourceReference(ContentControl.ForegroundProperty, "BlackBrush");
                    cc.IsTabStop = false;
                    cc.Content = SelectedItem;
                    _labelPanel.Children.Add(cc);
                }
            }
        }

        /// <summary>
        /// Creates a new instance of the source's runtime type through its parameterless
        /// constructor and copies every public property that has both a public getter and a public
        /// setter. DependencyObject values are cloned recursively, and other values are assigned by
        /// reference. A property named Item is treated as an indexer: its entries are read by index
        /// from 0 to Count - 1 and added to the copy through its Add method.
        /// </summary>
        private static T Clone<T>(T source)
        {
            T dest = (T)Activator.CreateInstance(source.GetType());

            PropertyInfo[] pi_arr = source.GetType().GetProperties();

            foreach (PropertyInfo pi in pi_arr)
            {
                if (pi.GetGetMethod() != null && pi.GetSetMethod() != null)
                {
                    if (pi.Name != "Item")
                    {
                        object? value = pi.GetGetMethod().Invoke(source, new object[] { });
                        if (value != null)
                        {
                            DependencyObject? dpValue = value as DependencyObject;
                            if (dpValue != null)
                            {
                                value = Clone(dpValue);
                            }
                        }
                        pi.GetSetMethod().Invoke(dest, new object[] { value });
                    }
                    else
                    {
                        int count = (int)pi.ReflectedType.GetProperty("Count").GetGetMethod().Invoke(source, new object[] { });
                        for (int x = 0; x < count; x++)
                        {
                            object? value = pi.GetGetMethod().Invoke(source, new object[] { x });
                            if (value != null)
                            {
                                DependencyObject? dpValue = value as DependencyObject;
                                if (dpValue != null)
                                {
                                    value = Clone(dpValue);
                                }
                            }
                            pi.ReflectedType.GetMethod("Add").Invoke(dest, new object[] { value });
                        }
                    }
                }
            }

            return dest;
        }
    }
}
