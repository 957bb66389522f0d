/*
 * Implements a combo-box-like control on top of a list box: the template's popup holds the list,
 * and a label panel shows the current selection. LoadLabelContents rebuilds that panel when the
 * template is applied, when the separator or postfix changes, when the popup closes, and on
 * selection changes that qualify. The keyboard and mouse overrides drive IsDropDownOpen and the
 * popup's StaysOpen flag, so that holding Ctrl or Shift in a non-single selection mode keeps the
 * popup open while several items are picked. The popup's Opened and Closed events are re-raised as
 * DropDownOpened and DropDownClosed. Without the named template parts, the label and popup logic
 * do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Point=System.Windows.Point;

namespace DentalGUIHelper
{
    [TemplatePart(Name = "PART_labelContentPanel", Type = typeof(Panel))]
    [TemplatePart(Name = "PART_popup", Type = typeof(Popup))]
    public class MultipleChoiceComboBox : BindableListBox
    {
        /// <summary>
        /// Both are found by name in OnApplyTemplate and stay null if the template lacks them.
        /// Every method that uses them checks for null first.
        /// </summary>
        private Panel? _labelPanel;
        private Popup? _popup;

        /// <summary>
        /// Shares ComboBox's MaxDropDownHeight property, so existing combo box styles and default
        /// values carry over.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownHeightProperty =
            ComboBox.MaxDropDownHeightProperty.AddOwner(typeof(MultipleChoiceComboBox));

        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(MultipleChoiceComboBox));

        /// <summary>
        /// When true, clicking the already selected item in Single mode clears the selection. When
        /// false, that click is swallowed.
        /// </summary>
        public static readonly DependencyProperty CanDeselectSingleProperty =
            DependencyProperty.Register("CanDeselectSingle", typeof(bool), typeof(MultipleChoiceComboBox));

        public static readonly DependencyProperty SmartTipProperty =
            DependencyProperty.Register("SmartTip", typeof(string), typeof(MultipleChoiceComboBox));

        /// <summary>
        /// May be any object. A Visual separator is cloned once per gap because a single Visual can
        /// have only one parent.
        /// </summary>
        public static readonly DependencyProperty DisplaySeparatorProperty =
            DependencyProperty.Register("DisplaySeparator", typeof(Object), typeof(MultipleChoiceComboBox),
                new PropertyMetadata(null, OnDisplaySeparatorChanged));

        /// <summary>
        /// When set and more than one item is selected, the label shows this text formatted with
        /// the count instead of listing the items.
        /// </summary>
        public static readonly DependencyProperty MultipleSelectionPostfixProperty =
            DependencyProperty.Register("MultipleSelectionPostfix", typeof(string), typeof(MultipleChoiceComboBox),
                new PropertyMetadata(null, OnMultipleSelectionPostfixChanged));

        public event MultipleChoiceComboBoxEventHandler? DropDownOpened;
        public event MultipleChoiceComboBoxEventHandler? DropDownClosed;

        /// <summary>
        /// Makes the control look up a default style keyed by its own type.
        /// </summary>
        static MultipleChoiceComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultipleChoiceComboBox), new FrameworkPropertyMetadata(typeof(MultipleChoiceComboBox)));
        }

        public double MaxDropDownHeight
        {
            get { return (double)GetValue(MaxDropDownHeightProperty); }
            set { SetValue(MaxDropDownHeightProperty, value); }
        }
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }
        public bool CanDeselectSingle
        {
            get { return (bool)GetValue(CanDeselectSingleProperty); }
            set { SetValue(CanDeselectSingleProperty, value); }
        }
        public string SmartTip
        {
            get { return (string)GetValue(SmartTipProperty); }
            set { SetValue(SmartTipProperty, value); }
        }
        public object DisplaySeparator
        {
            get { return GetValue(DisplaySeparatorProperty); }
            set { SetValue(DisplaySeparatorProperty, value); }
        }
        private static void OnDisplaySeparatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultipleChoiceComboBox? multipleChoiceComboBox = d as MultipleChoiceComboBox;
            if (multipleChoiceComboBox == null)
                return;
            multipleChoiceComboBox.LoadLabelContents();
        }
        public string MultipleSelectionPostfix
        {
            get { return (string)GetValue(MultipleSelectionPostfixProperty); }
            set { SetValue(MultipleSelectionPostfixProperty, value); }
        }

        private static void OnMultipleSelectionPostfixChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultipleChoiceComboBox? multipleChoiceComboBox = d as MultipleChoiceComboBox;
            if (multipleChoiceComboBox == null)
                return;
            multipleChoiceComboBox.LoadLabelContents();
        }

        /// <summary>
        /// Template parts are resolved again on each template application. The -= before += keeps
        /// the handlers from being attached twice if the same popup instance comes back.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _labelPanel = (Template.FindName("PART_labelContentPanel", this) as Panel);

            _popup = (Template.FindName("PART_popup", this) as Popup);
            if (_popup != null)
            {
                _popup.Opened -= OnDropDownOpened;
                _popup.Opened += OnDropDownOpened;
                _popup.Closed -= OnDropDownClosed;
                _popup.Closed += OnDropDownClosed;
            }
            LoadLabelContents();
        }

        /// <summary>
        /// In a non-single mode, pressing Ctrl or Shift sets StaysOpen to true, so an outside click
        /// will not close the popup while the modifier is held. Handling the preview event also
        /// keeps these keys from reaching OnKeyDown. Every other key is explicitly left unhandled,
        /// and base is not called.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if ((SelectionMode != SelectionMode.Single) && (_popup != null))
            {
                if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftShift || e.Key == Key.RightShift)
                {
                    _popup.StaysOpen = true;
                    e.Handled = true;
                    return;
                }
            }
            e.Handled = false;
        }

        private void OnDropDownOpened(Object? sender, EventArgs e)
        {
            if (DropDownOpened != null)
                DropDownOpened(this, new MultipleChoiceComboBoxEventArgs(true));
        }

        /// <summary>
        /// Refreshes the label after closing because OnSelectionChanged postpones the refresh while
        /// the popup is open in Single and Extended modes.
        /// </summary>
        private void OnDropDownClosed(Object? sender, EventArgs e)
        {
            if (DropDownClosed != null)
                DropDownClosed(this, new MultipleChoiceComboBoxEventArgs(false));
            LoadLabelContents();
        }

        /// <summary>
        /// In a non-single mode with a modifier held, the label is refreshed at once. Otherwise it
        /// is refreshed only when the popup is closed or in Multiple mode. Changes made in Single
        /// or Extended mode while the popup is open wait for OnDropDownClosed.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if ((SelectionMode != SelectionMode.Single) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
            {
                LoadLabelContents();
                return;
            }
            if (!IsDropDownOpen || SelectionMode == SelectionMode.Multiple)
            {
                LoadLabelContents();
            }
        }

        /// <summary>
        /// Enter toggles the popup and then still reaches base.OnKeyDown. Escape closes it, resets
        /// StaysOpen, and skips base so that the ListBox does not react to the key.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                IsDropDownOpen = !IsDropDownOpen;
                e.Handled = true;
            }
            if (e.Key == Key.Escape)
            {
                IsDropDownOpen = false;
                SetPopupStaysOpen(false);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Releasing a modifier in a non-single mode sets StaysOpen back to false, so the next
        /// outside click can close the popup again.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if ((SelectionMode != SelectionMode.Single) && (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl || e.Key == Key.LeftShift || e.Key == Key.RightShift))
            {
                SetPopupStaysOpen(false);
                e.Handled = true;
                return;
            }
            base.OnKeyUp(e);
        }

        /// <summary>
        /// StaysOpen is reset only when the mouse is not over the control. Focus moving within the
        /// control, for example into the popup, leaves it alone.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (!IsMouseOver && IsDropDownOpen)
            {
                SetPopupStaysOpen(false);
            }
            base.OnLostKeyboardFocus(e);
        }

        /// <summary>
        /// Does nothing while the popup is closed and never calls base, so list box selection still
        /// happens through the non-preview mouse handling. In Single mode, only a click on the
        /// already selected item is intercepted. A click on any other item falls through to normal
        /// selection.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!IsDropDownOpen)
                return;

            // Finds the container under the mouse by checking IsMouseOver on each item's
            // container. Items without a generated container are skipped.
            if (SelectionMode == SelectionMode.Single && IsDropDownOpen)
            {
                foreach (Object item in Items)
                {
                    ListBoxItem? container = (ListBoxItem)ItemContainerGenerator.ContainerFromItem(item);
                    if (container != null && container.IsMouseOver && SelectedItem == item)
                    {
                        // With CanDeselectSingle, the selection is cleared and the popup closes
                        // through the code after this block. Without it, the click is swallowed
                        // and the popup stays open.
                        if (CanDeselectSingle)
                        {
                            SelectedIndex = -1;
                            e.Handled = true;
                        }
                        else
                        {
                            e.Handled = true;
                            return;
                        }
                        IsDropDownOpen = false;
                        break;
                    }
                }
            }

            // Applies to Multiple and Extended modes. A click on an item returns early. A click
            // elsewhere, with no modifier held, closes the popup.
            if ((SelectionMode != SelectionMode.Single) && IsDropDownOpen)
            {
                // while shift or control key is pressed, the popup should stay open
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    SetPopupStaysOpen();
                }

                foreach (Object item in Items)
                {
                    ListBoxItem? container = (ListBoxItem)ItemContainerGenerator.ContainerFromItem(item);

                    if (container != null && container.IsMouseOver)
                    {
                        // Swallowing a click on the only selected item keeps the selection from
                        // becoming empty. If it is also the only item, nothing else could be
                        // picked, so the popup closes.
                        if (container.IsSelected && SelectedItems.Count == 1)
                        {
                            e.Handled = true;

                            if (Items.Count == 1)
                            {
                                SetPopupStaysOpen(false);
                                IsDropDownOpen = false;
                            }
                        }
                        // keep the popup open in multi select mode
                        if (SelectionMode == SelectionMode.Multiple)
                        {
                            SetPopupStaysOpen();
                        }
                        return;
                    }
                }

                // don't close the popup while shift or control key is pressed
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                {
                    SetPopupStaysOpen(false);
                    IsDropDownOpen = false;
                    e.Handled = true;
                }
            }
        }

        private void SetPopupStaysOpen(bool val = true)
        {
            if (_popup != null)
            {
                _popup.StaysOpen = val;
            }
        }

        private void MouseHook_MouseClicked(Point point)
        {
            if (!IsMouseOver && IsDropDownOpen)
            {
                IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// Always clears the panel first, so with no selection it stays empty. For non-single modes
        /// there are two layouts: one summary label when a postfix is set and more than one item is
        /// selected, or one label per selected item, in Items order, separated by DisplaySeparator.
        /// Single mode shows one label for SelectedItem.
        /// </summary>
        private void LoadLabelContents()
        {
            if (_labelPanel == null) return;
            _labelPanel.Children.Clear();
#pragma warning disable 168, 219
            if (SelectionMode != SelectionMode.Single && SelectedItems != null)
            {
                if (DentalConfig.Extensions.StringExtension.IsNotNullNorEmpty(MultipleSelectionPostfix) && (SelectedItems.Count > 1))
                {
                    ContentControl labelItem = CreateContentControl();
                    bool overwriteContent = false;
                    string customOWContent = string.Empty;
                    // Any EntryAll among the selected items replaces the counted summary with its
                    // Name. The first EntryAll found wins.
                    foreach (object item in SelectedItems)
                    {
                        if (item is EntryAll itemAsEntryAll)
                        {
                            overwriteContent = true;
                            customOWContent = itemAsEntryAll.Name;
                            break;
                        }
                    }
                    // Otherwise the postfix is formatted through Translation.StringFormat with the
                    // number of selected items.
                    labelItem.Content = CreateLabelContentFromObject(overwriteContent ? customOWContent : DentalConfig.ConfigBase.Translation.StringFormat(MultipleSelectionPostfix, SelectedItems.Count));
                    _labelPanel.Children.Add(labelItem);
                    return;
                }

                // Sorting by position in Items keeps the label order stable whatever order the
                // user selected in. Selecting [C, A] from [A, B, C] gives A, separator, C.
                var orderedList = SortSelectedItemsBasedOnItemsSource(SelectedItems.Cast<object>().ToList(),
                                                                         Items.Cast<object>().ToList());
                for (int i = 0; i < SelectedItems.Count; i++)
                {
                    // orderedList holds the same elements as SelectedItems, only reordered, so
                    // indexing it up to SelectedItems.Count stays in range.
                    var item = orderedList[i];
                    ContentControl labelItem = CreateContentControl();
                    labelItem.Content = CreateLabelContentFromObject(item);
                    _labelPanel.Children.Add(labelItem);

                    // A separator goes only between items, never after the last. Three selections
                    // give label, separator, label, separator, label.
                    if (i < orderedList.Count - 1)
                    {
                        ContentControl separator = CreateContentControl();
                        if (DisplaySeparator is Visual)
                        {
                            separator.Content = Clone(DisplaySeparator) as Visual;
                        }
                        else
                        {
                            separator.Content = DisplaySeparator;
                        }
                        _labelPanel.Children.Add(separator);
                    }
                }
            }
            else if (SelectedItem != null)
            {
                ContentControl labelItem = new ContentControl();
                labelItem.SetResourceReference(Control.ForegroundProperty, "BlackBrush");
                labelItem.IsTabStop = false;
                labelItem.Content = CreateLabelContentFromObject(SelectedItem);
                _labelPanel.Children.Add(labelItem);
            }
        }

        private ContentControl CreateContentControl()
        {
            ContentControl labelItem = new ContentControl();
            labelItem.SetResourceReference(Control.ForegroundProperty, "BlackBrush");
            labelItem.IsTabStop = false;
            return labelItem;
        }

#pragma warning restore 168, 219
        /// <summary>
        /// With an ItemTemplate, wraps the item in a ContentPresenter using that template so the
        /// label renders like the list rows. Otherwise the raw object is returned, and the
        /// ContentControl displays it by its own rules.
        /// </summary>
        private object CreateLabelContentFromObject(object content)
        {
            if (ItemTemplate != null)
            {
                ContentPresenter contentPresenter = new ContentPresenter();
                contentPresenter.Content = content;
                contentPresenter.ContentTemplate = ItemTemplate;
                return contentPresenter;
            }
            return content;
        }
        // clone an object as new object but with the same values
        private static T Clone<T>(T source)
        {
            // Uses the runtime type's parameterless constructor, because the call site passes the
            // value typed as object and T alone would not give the concrete type.
            T? dest = (T?)Activator.CreateInstance(source.GetType());
            System.Reflection.PropertyInfo[] properties = source.GetType().GetProperties();
            foreach (System.Reflection.PropertyInfo property in properties)
            {
                // Copies only properties that have both a getter and a setter. Values that are
                // DependencyObjects are cloned recursively, so nested visuals get their own
                // instances.
                if (property.GetGetMethod() != null && property.GetSetMethod() != null)
                {
                    if (property.Name != "Item")
                    {
                        object? sourceObject = property.GetGetMethod().Invoke(source, null);
                        if (sourceObject is DependencyObject && sourceObject != null)
                        {
                            sourceObject = Clone((DependencyObject)sourceObject);
                        }
                        property.GetSetMethod().Invoke(dest, new[] { sourceObject });
                    }
                    else
                    {
                        // An indexer property, named Item, is copied by reading Count, fetching
                        // each element by index, and calling Add on the new instance.
                        int counter = (int)property.ReflectedType.GetProperty("Count").GetGetMethod().Invoke(source, null);
                        for (int i = 0; i < counter; ++i)
                        {
                            object? sourceObject = property.GetGetMethod()?.Invoke(source, new object[] { i });
                            if (sourceObject is DependencyObject && sourceObject != null)
                            {
                                sourceObject = Clone((DependencyObject)sourceObject);
                            }
#pragma warning disable IDE1006 // Naming Styles
                            property.ReflectedType?.GetMethod("Add").Invoke(dest, new[] { sourceObject });
#pragma warning restore IDE1006 // Naming Styles
                        }
                    }
                }
            }
            return (T)dest;
        }

        /// <summary>
        /// Sorts selectedItems by each element's position in items. With Items [A,B,C] and selection [C,A],
        /// the result is [A,C]. OrderBy is stable, so ties keep selection order.
        /// </summary>
        private List<object> SortSelectedItemsBasedOnItemsSource(List<object> selectedItems, List<object> items)
        {
            // Create a dictionary to map each element to its index in items
            Dictionary<object, int> indexMap = items.Select((value, index) => new { value, index })
                                                    .Where(item => item.value != null)
                                                    .GroupBy(item => item.value)
                                                    .ToDictionary(group => group.Key, group => group.First().index);

            // Sort selectedItems based on the index of its elements in items
            return selectedItems.OrderBy(item =>
            {
                // Nulls sort first. Elements missing from items take the last index and land at
                // the end, or among the last item's ties.
                if (item == null) return -1;
                // Lookup uses the items' Equals and GetHashCode. If items contains an entry more
                // than once, it maps to its first position, because the group keeps First().
                if (indexMap.TryGetValue(item, out int index)) return index;
                // Assign a default value to handle selected items missing from items
                return items.Count - 1;
            })
            .ToList();
        }
    }
}
