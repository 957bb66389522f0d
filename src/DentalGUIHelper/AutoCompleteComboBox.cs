/*
 * Filters a combo box's items by the text typed into its editable box. FilterPredicate is attached
 * to the source's default collection view. OnKeyUp copies changed text into currentFilter,
 * refreshes the view and opens the drop-down, comparing against the oldFilter snapshot that
 * OnPreviewKeyDown takes. ClearFilter empties the filter again when the drop-down closes, on Tab
 * or Enter key-up and on focus loss. _LastIndexBeforeChange keeps the last real selection so
 * ClearFilter can restore it when IsRestoringSelectedItem is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DentalGUIHelper
{
    /// <summary>
    /// Subclassed combobox to enable autocompletion as a user enters text.
    /// </summary>
    public class AutoCompleteComboBox : ComboBox
    {
        /// <summary>
        /// When true, items match the filter anywhere instead of only at the start, ClearFilter
        /// restores the remembered selection, and focus loss leaves the filter and text alone.
        /// </summary>
        public bool IsRestoringSelectedItem
        {
            get => (bool)GetValue(IsRestoringSelectedItemProperty);
            set => SetValue(IsRestoringSelectedItemProperty, value);
        }

        public bool AutoScrollToContentStart
        {
            get => (bool)GetValue(AutoScrollToContentStartProperty);
            set => SetValue(AutoScrollToContentStartProperty, value);
        }

        /// <summary>
        /// When true, Tab or Enter with nothing selected picks the first listed item, and Up/Down
        /// set the selection themselves after the base handler runs.
        /// </summary>
        public bool KeyboardNavigationInFilteredList
        {
            get => _keyboardNavigationInFilteredList;
            set => _keyboardNavigationInFilteredList = value;
        }

        /// <summary>
        /// While true, ClearFilter does nothing, whichever path calls it.
        /// </summary>
        public bool BlockClearFilter
        {
            get => _blockClearFilter;
            set => _blockClearFilter = value;
        }
        
        public static readonly DependencyProperty IsRestoringSelectedItemProperty = DependencyProperty.Register("IsRestoringSelectedItem", typeof(bool), typeof(AutoCompleteComboBox), new FrameworkPropertyMetadata(false){ BindsTwoWayByDefault = true });
        public static readonly DependencyProperty AutoScrollToContentStartProperty = DependencyProperty.Register("AutoScrollToContentStart", typeof(bool), typeof(AutoCompleteComboBox), new FrameworkPropertyMetadata(false));
        
        private bool _keyboardNavigationInFilteredList;
        private bool _blockClearFilter;
        /// <summary>
        /// Text as it stood at the end of the last key-down, compared in OnKeyUp to detect a
        /// change.
        /// </summary>
        private string oldFilter = string.Empty;
        private string currentFilter = string.Empty;
        /// <summary>
        /// Last selected index other than -1; it survives deselection so ClearFilter can restore
        /// it.
        /// </summary>
        protected int _LastIndexBeforeChange = -1;

        /// <summary>
        /// The constructor to create the class.
        /// </summary>
        public AutoCompleteComboBox()
            :base()
        {
            // Closing the drop-down restores the full list for the next opening.
            DropDownClosed += (a,b)=>{
                ClearFilter();
            };
        }

        /// <summary>
        /// Shortcut to Editable TextBox
        /// </summary>
        protected TextBox EditableTextBox
        {
            get { return GetTemplateChild("PART_EditableTextBox") as TextBox; }
        }
        
        public void ScrollToContentStart()
        {
            if (EditableTextBox == null)
                return;

            ScrollViewer scrollViewer = EditableTextBox.Template.FindName("PART_ContentHost", EditableTextBox) as ScrollViewer;
            if (scrollViewer == null)
                return;
            
            scrollViewer.ScrollToLeftEnd();
        }

        /// <summary>
        /// Setups the filtering predicate on the items source.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // The default view is shared with any other control showing the same collection
            // through it, so the filter applies there too. Detaching from the old source leaves a
            // replaced collection unfiltered by this control.
            if (newValue != null)
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(newValue);
                view.Filter += FilterPredicate;
            }

            if (oldValue != null)
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(oldValue);
                view.Filter -= FilterPredicate;
            }

            base.OnItemsSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// Determines whether we handle the KeyDown preview event.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With nothing selected, the first item of the filtered list is taken before the
            // drop-down closes.
            if (e.Key == Key.Tab || e.Key == Key.Enter)
            {
                if (KeyboardNavigationInFilteredList && SelectedItem == null)
                    SelectedIndex = 0;

                IsDropDownOpen = false;
            }
            else if (e.Key==Key.Escape)
            {
                IsDropDownOpen = false;
                SelectedIndex = -1;
                Text = currentFilter;
            }
            else
            {
                bool isDown = e.Key == Key.Down;
                if (isDown)
                    IsDropDownOpen = true;

                // Position before the base handler moves the selection; the step below counts from
                // here.
                int index = SelectedIndex;

                base.OnPreviewKeyDown(e);

                // Reads as enabled && (Up | Down), since == and | bind tighter than &&. Down steps
                // forward one, and Up steps back one but not below 0. While a filter is active, if
                // the item left selected fails the filter or is null, the first item is chosen
                // instead.
                if(KeyboardNavigationInFilteredList && e.Key==Key.Up | isDown)
                {
                    if (currentFilter != "")
                    {
                        if (!FilterPredicate(SelectedItem))
                            SelectedIndex = 0;
                        else
                            SelectedIndex = isDown ? index + 1 : (index > 0 ? index - 1 : 0);
                    }
                    else
                        SelectedIndex = isDown ? index + 1 : (index > 0 ? index - 1 : 0);
                }
            }

            // Snapshot for OnKeyUp, taken after any selection change above has updated Text.
            oldFilter = Text ?? String.Empty;
        }
        
        /// <summary>
        /// Changes the filterstring, keeps caret index
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.Key != Key.Down && e.Key != Key.Up)
            {
                if (e.Key == Key.Tab || e.Key == Key.Enter)
                {
                    ClearFilter();
                    return;
                }

                string workingString = Text ?? String.Empty;
                // Refilters when the text changed, and also on Backspace or Delete in an already
                // empty box, so the full list reopens.
                if(workingString != oldFilter || ( oldFilter.Length == 0 && (e.Key == Key.Back || e.Key == Key.Delete)))
                {
                    currentFilter = workingString ?? String.Empty;

                    // The caret is recorded before the refresh and put back after the drop-down
                    // opens, with no text selected, so typing continues in place.
                    int caretIndex = EditableTextBox.CaretIndex;

                    RefreshFilter();

                    if(workingString!=currentFilter)
                        Text = currentFilter;

                    IsDropDownOpen = true;
                    EditableTextBox.SelectionLength = 0;
                    EditableTextBox.SelectionStart = 1;
                    EditableTextBox.CaretIndex = caretIndex;
                }

                base.OnKeyUp(e);
            }
        }

        /// <summary>
        /// Remind where we were on the drop down.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // -1 is ignored, so a deselection keeps the remembered index.
            _LastIndexBeforeChange = SelectedIndex == -1 ? _LastIndexBeforeChange : SelectedIndex;
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// Capturing combobox index when entering the control with keyboard.
        /// </summary>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // Only fills an empty slot; an index already held is kept.
            _LastIndexBeforeChange = _LastIndexBeforeChange == -1 ? SelectedIndex : _LastIndexBeforeChange;
            base.OnPreviewGotKeyboardFocus(e);
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            _LastIndexBeforeChange = _LastIndexBeforeChange == -1 ? SelectedIndex : _LastIndexBeforeChange;
            base.OnDropDownOpened(e);
        }

        /// <summary>
        /// When focus is lost, clear the filter.
        /// </summary>
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (!IsRestoringSelectedItem && !IsDropDownOpen)
            {
                ClearFilter();

                // Deselecting, blanking Text and reselecting the same index makes the box show the
                // selected item's own text instead of the partial filter.
                int index = SelectedIndex;
                if (index != -1)
                {
                    SelectedIndex = -1;
                    Text = String.Empty;
                    SelectedIndex = index;
                }
            }
            base.OnPreviewLostKeyboardFocus(e);
        }

        /// <summary>
        /// Forces a refresh
        /// </summary>
        private void RefreshFilter()
        {
            if (ItemsSource != null)
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(ItemsSource);
                view.Refresh();
            }
        }

        /// <summary>
        /// Clears the filter
        /// </summary>
        public void ClearFilter()
        {
            if (_blockClearFilter)
                return;

            currentFilter = String.Empty;
            RefreshFilter();

            // The view is unfiltered now, so the index is checked against the full Items.Count.
            if (SelectedItem == null && IsRestoringSelectedItem && _LastIndexBeforeChange != -1 && _LastIndexBeforeChange < Items.Count)
            {
                SelectedItem = Items.GetItemAt(_LastIndexBeforeChange);
            }

            if (AutoScrollToContentStart)
                ScrollToContentStart();
        }

        /// <summary>
        /// Either starts with or contains the filter string.
        /// </summary>
        private bool FilterPredicate(object value)
        {
            // Null items never pass, even with no filter.
            if (value == null)
                return false;

            string workingFilter = currentFilter;
            if (string.IsNullOrEmpty(workingFilter))
                return true;

            string compareString = value.ToString();

            // Example with filter "ar": "Arch" passes in both modes, since case is ignored, while
            // "Mark" passes only in the match-anywhere mode. Regex.Escape makes characters such as
            // "." match literally.
            if (IsRestoringSelectedItem)
                return !string.IsNullOrEmpty(compareString) && Regex.IsMatch(compareString, Regex.Escape(workingFilter), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            else
                return !string.IsNullOrEmpty(compareString) && compareString.StartsWith(workingFilter, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
