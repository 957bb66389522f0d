/*
 * Turns an ItemsControl into a type-to-filter list. When ItemsSource is set, a predicate goes on
 * its default collection view, and each text change in the template's PART_TextBox refreshes that
 * view so PART_ResultsList shows only items whose display text matches Text. Keyboard focus on the
 * text box opens the list, and Up, Down and Enter move through it. A mouse release or Enter raises
 * SelectionChanged, copies the item's text into the box, moves focus off it and closes the list.
 * Template parts are wired only in OnApplyTemplate, and TextChanged subscriptions made before that
 * call decide which text handler it installs; SizeOnlyIncreasingPanel and
 * SliderValueToSnappedValueConverter are independent helpers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using DentalConfig;

namespace DentalGUIHelper
{
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_ResultsList", Type = typeof(ListBox))]
    public class SearchBox : ItemsControl
    {
        /// <summary>
        /// Opened on text box keyboard focus when ItemsSource is set, and closed on selection or
        /// focus loss; this class changes it with SetCurrentValue, which leaves any binding on it
        /// in place.
        /// </summary>
        public static readonly DependencyProperty IsResultsListOpenProperty = DependencyProperty.Register("IsResultsListOpen",
            typeof(bool), typeof(SearchBox), new PropertyMetadata(false));
        /// <summary>
        /// Set by RefreshView when the filtered view has no items, and reset to false on each text
        /// change by TextBox_TextChanged.
        /// </summary>
        public static readonly DependencyProperty IsNoResultFoundProperty = DependencyProperty.Register("IsNoResultFound",
            typeof(bool), typeof(SearchBox), new PropertyMetadata(false));
        /// <summary>
        /// The string FilterItem compares items against; an empty Text lets every item through.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(SearchBox), new PropertyMetadata(string.Empty));
        /// <summary>
        /// The default is read from ConfigBase.Translation once, when SearchBox's static fields are
        /// initialized, so a later change to that lookup does not reach this default.
        /// </summary>
        public static readonly DependencyProperty NoResultTextProperty = DependencyProperty.Register("NoResultText", typeof(string), typeof(SearchBox), new PropertyMetadata(ConfigBase.Translation[$"SearchBox.NoResult.Text"]));
        public static readonly DependencyProperty MaxResultsListHeightProperty = DependencyProperty.Register("MaxResultsListHeight", typeof(double), typeof(SearchBox), new PropertyMetadata(0.0));
        /// <summary>
        /// Raised by RaiseSelectionChanged before the selection may be cleared, so handlers can
        /// still read SelectedItem.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchBox));
        /// <summary>
        /// Raised only through RaiseCustomTextChanged, which OnApplyTemplate wires only if
        /// TextChanged had a subscriber when the template was applied.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchBox));
        /// <summary>
        /// When true, FilterItem splits Text and the item text into words and requires each filter
        /// word, in order, to be contained in a later item word; when false it is a single
        /// substring test.
        /// </summary>
        public static readonly DependencyProperty IsMatchingAnyKeywordProperty = DependencyProperty.Register("IsMatchingAnyKeyword",
            typeof(bool), typeof(SearchBox), new FrameworkPropertyMetadata(false) { BindsTwoWayByDefault = true });
        /// <summary>
        /// When true, RaiseSelectionChanged clears the list's selection after raising
        /// SelectionChanged, so SelectedItem reads null once handlers have run.
        /// </summary>
        public static readonly DependencyProperty ClearSelectedItemAfterSelectionProperty = DependencyProperty.Register("ClearSelectedItemAfterSelection",
            typeof(bool), typeof(SearchBox), new FrameworkPropertyMetadata(true) { BindsTwoWayByDefault = true });
        /// <summary>
        /// Switches the non-keyword match in FilterItem to a case-insensitive, culture-invariant
        /// regex on the escaped filter, which also rejects items with empty display text.
        /// </summary>
        public static readonly DependencyProperty IsRestoringSelectedItemProperty = DependencyProperty.Register("IsRestoringSelectedItem",
            typeof(bool), typeof(SearchBox), new FrameworkPropertyMetadata(false) { BindsTwoWayByDefault = true });

        /// <summary>
        /// Created in OnApplyTemplate and handed to TextboxHelper as the text box's button command;
        /// null until then.
        /// </summary>
        private RelayCommand _clearTextCommand;

        /// <summary>
        /// Template parts found in OnApplyTemplate; each stays null if the template lacks it.
        /// </summary>
        protected TextBox TextBox;
        protected ListBox SuggestionsList;
        /// <summary>
        /// Counts the handlers added through TextChanged. OnApplyTemplate reads it to choose
        /// which TextChanged handler to wire, so only handlers added before the template is applied
        /// count.
        /// </summary>
        private int _textChangedEventCount;
        /// <summary>
        /// Keeps TextBox_GotKeyboardFocus from refreshing the view more than once per focus
        /// session; TextBox_LostKeyboardFocus resets it.
        /// </summary>
        private bool _isRefreshedOnKeyboardFocus = false;
        /// <summary>
        /// Default view of ItemsSource carrying FilterItem as its filter; null until an enumerable
        /// ItemsSource is set.
        /// </summary>
        private ICollectionView _itemsView;

        public bool IsResultsListOpen
        {
            get { return (bool)GetValue(IsResultsListOpenProperty); }
            set { SetValue(IsResultsListOpenProperty, value); }
        }

        public bool IsNoResultFound
        {
            get { return (bool)GetValue(IsNoResultFoundProperty); }
            set { SetValue(IsNoResultFoundProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string NoResultText
        {
            get { return (string)GetValue(NoResultTextProperty); }
            set { SetValue(NoResultTextProperty, value); }
        }

        public double MaxResultsListHeight
        {
            get { return (double)GetValue(MaxResultsListHeightProperty); }
            set { SetValue(MaxResultsListHeightProperty, value); }
        }

        public event RoutedEventHandler SelectionChanged
        {
            add
            {
                AddHandler(SelectionChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectionChangedEvent, value);
            }
        }

        public event RoutedEventHandler TextChanged
        {
            add
            {
                _textChangedEventCount += 1;
                AddHandler(TextChangedEvent, value);
            }
            remove
            {
                _textChangedEventCount -= 1;
                RemoveHandler(TextChangedEvent, value);
            }
        }

        public bool IsMatchingAnyKeyword
        {
            get { return (bool)GetValue(IsMatchingAnyKeywordProperty); }
            set { SetValue(IsMatchingAnyKeywordProperty, value); }
        }

        public bool ClearSelectedItemAfterSelection
        {
            get { return (bool)GetValue(ClearSelectedItemAfterSelectionProperty); }
            set { SetValue(ClearSelectedItemAfterSelectionProperty, value); }
        }

        public bool IsRestoringSelectedItem
        {
            get { return (bool)GetValue(IsRestoringSelectedItemProperty); }
            set { SetValue(IsRestoringSelectedItemProperty, value); }
        }

        static SearchBox()
        {
            // Overriding the metadata adds OnItemsSourcePropertyChanged for this type, so the
            // filter is attached whenever ItemsSource changes.
            ItemsSourceProperty.OverrideMetadata(
                typeof(SearchBox),
                new FrameworkPropertyMetadata(
                    OnItemsSourcePropertyChanged
                )
            );
        }

        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as SearchBox;

            // A null or non-enumerable new value returns early, so _itemsView and its filter stay
            // on the previous source.
            if (view is null || e.NewValue is not IEnumerable)
            {
                return;
            }

            view.OnItemsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
        }

        protected virtual void OnItemsSourceChanged(object oldValue, object newValue)
        {
            // The default view is shared by every binding to the same collection, so the filter
            // set below applies to them as well.
            _itemsView = CollectionViewSource.GetDefaultView(newValue);

            if (_itemsView is null)
            {
                return;
            }

            _itemsView.Filter = new Predicate<object>(FilterItem);
        }

        private void RaiseSelectionChanged()
        {
            // The event goes out first, while SelectedItem still holds the picked item; the steps
            // below may clear it.
            RaiseEvent(new RoutedEventArgs(SelectionChangedEvent));

            // Set the TextBox.Text manually because bindings may be broken after filtering the ItemSources
            if(TextBox != null && SelectedItem != null)
            {
                // Writing the text fires the text box's TextChanged handler, which refreshes the
                // view.
                TextBox.Text = GetTextToFilter(SelectedItem);
            }

            if (ClearSelectedItemAfterSelection)
            {
                SuggestionsList.SelectedItem = null;
            }

            // Focus moves to an ancestor before the list is closed; the resulting
            // LostKeyboardFocus also closes it and clears the per-focus refresh flag.
            RemoveFocusFromTextBox();
            SetCurrentValue(IsResultsListOpenProperty, false);
        }

        /// <summary>
        /// Used instead of TextBox_TextChanged when TextChanged has subscribers: it raises the
        /// routed event, then refreshes the view, and shows the clear button while Text is
        /// non-empty.
        /// </summary>
        private void RaiseCustomTextChanged(object sender, TextChangedEventArgs args)
        {
            RaiseEvent(new RoutedEventArgs(TextChangedEvent));

            RefreshView();

            if(TextBox != null)
            {
                TextboxHelper.SetClearTextButton(TextBox, this.Text.Length > 0);
            }

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            TextBox = GetTemplateChild("PART_TextBox") as TextBox;
            SuggestionsList = GetTemplateChild("PART_ResultsList") as ListBox;

            if (TextBox != null)
            {
                // The text box stays unfocusable until SearchBox_Loaded, so it cannot take
                // keyboard focus and open the list before the control is loaded.
                TextBox.Focusable = false;

                // Each handler is removed before being added, so a repeated OnApplyTemplate on the
                // same parts does not subscribe twice.
                TextBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
                TextBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;

                TextBox.GotKeyboardFocus -= TextBox_GotKeyboardFocus;
                TextBox.GotKeyboardFocus += TextBox_GotKeyboardFocus;

                // Key handling sits on the SearchBox itself as a preview handler, so it sees keys
                // before the text box does; it is wired only when a text box part exists.
                this.PreviewKeyDown -= SearchBox_PreviewKeyDown;
                this.PreviewKeyDown += SearchBox_PreviewKeyDown;

                // With no TextChanged subscribers yet, TextBox_TextChanged is used and the routed
                // TextChanged event is never raised; subscribers added later are reached only
                // after the template is applied again.
                if (_textChangedEventCount <= 0)
                {
                    TextBox.TextChanged -= RaiseCustomTextChanged;
                    TextBox.TextChanged -= TextBox_TextChanged;
                    TextBox.TextChanged += TextBox_TextChanged;
                }
                else
                {
                    TextBox.TextChanged -= RaiseCustomTextChanged;
                    TextBox.TextChanged -= TextBox_TextChanged;
                    TextBox.TextChanged += RaiseCustomTextChanged;
                }

                _clearTextCommand = new RelayCommand(ClearText);
                TextboxHelper.SetButtonCommand(TextBox, ClearTextCommand);
            }

            if (SuggestionsList is null)
                return;

            // Keeps the list's SelectedItem in step with the CurrentItem of its items' collection
            // view.
            SuggestionsList.IsSynchronizedWithCurrentItem = true;

            // A left-button release inside the list commits whatever item is selected at that
            // moment.
            SuggestionsList.PreviewMouseLeftButtonUp -= SuggestionsList_PreviewMouseLeftButtonUp;
            SuggestionsList.PreviewMouseLeftButtonUp += SuggestionsList_PreviewMouseLeftButtonUp;

            // Reached only when the results list part exists; without it the text box keeps
            // Focusable false.
            Loaded -= SearchBox_Loaded;
            Loaded += SearchBox_Loaded;
        }

        private void SearchBox_Loaded(object sender, RoutedEventArgs e)
        {
            if(this.TextBox != null)
                this.TextBox.Focusable = true;
        }

        /// <summary>
        /// Runs from the text box's helper button; clearing fires TextChanged, which refreshes the
        /// filter and hides the button.
        /// </summary>
        private void ClearText(object o)
        {
            TextBox.Clear();
        }

        private void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter with a non-empty list commits the selection, choosing the first item if
            // nothing is selected; the mouse-up path then runs with null arguments, which it
            // ignores.
            if (e.Key == Key.Enter && this.ItemsSource != null && SuggestionsList.Items.Count > 0)
            {
                if (SuggestionsList.SelectedItem == null)
                    SuggestionsList.SelectedItem = SuggestionsList.Items[0];

                SuggestionsList_PreviewMouseLeftButtonUp(null, null);
                return;
            }

            switch (e.Key)
            {
                case Key.Up:
                    // Up wraps: from the first item or from no selection (index -1) it jumps to
                    // the last, so with 3 items index 0 goes to 2.
                    if (SuggestionsList.SelectedIndex <= 0)
                    {
                        SuggestionsList.SelectedIndex = SuggestionsList.Items.Count - 1;
                    }
                    else
                    {
                        SuggestionsList.SelectedIndex--;
                    }
                    break;
                case Key.Escape:
                    this.RemoveFocusFromTextBox();
                    break;
                case Key.Down:
                    // Down wraps from the last index to 0; with no selection, -1 becomes 0.
                    if (SuggestionsList.SelectedIndex != SuggestionsList.Items.Count - 1)
                    {
                        SuggestionsList.SelectedIndex++;
                    }
                    else
                    {
                        SuggestionsList.SelectedIndex = 0;
                    }
                    break;
                default:
                    // Other keys are left unhandled so the text box receives them for typing.
                    e.Handled = false;
                    return;
            }

            // Only Up, Down and Escape reach here; the selection is scrolled into view and the key
            // is marked handled so the text box does not process it too.
            this.SuggestionsList.ScrollIntoView(SuggestionsList.SelectedItem);
            e.Handled = true;
        }

        private void SuggestionsList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RaiseSelectionChanged();
        }

        /// <summary>
        /// Default text handler: it clears the no-result flag, refreshes the filter, and shows the
        /// clear button while the text box has text.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs args)
        {
            IsNoResultFound = false;
            RefreshView();

            if (sender is TextBox tb)
            {
                TextboxHelper.SetClearTextButton(tb, tb.Text.Length > 0);
            }
        }

        /// <summary>
        /// Exposes the filtered default view as a CollectionView; null until an enumerable
        /// ItemsSource is set.
        /// </summary>
        public System.Windows.Data.CollectionView CollectionView
        {
            get => (System.Windows.Data.CollectionView)_itemsView;
        }

        private void RefreshView()
        {
            if (_itemsView == null)
                return;
            // Refresh re-runs FilterItem on every item, and counting then enumerates the filtered
            // view, so an empty result sets IsNoResultFound.
            _itemsView.Refresh();

            if (_itemsView.Cast<object>().Count() == 0)
            {
                IsNoResultFound = true;
            }
            else
            {
                IsNoResultFound = false;
            }
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!_isRefreshedOnKeyboardFocus)
            {
                RefreshView();
            }
            _isRefreshedOnKeyboardFocus = true;

            // Opens the list only when there is an ItemsSource to show.
            SetCurrentValue(IsResultsListOpenProperty, this.ItemsSource != null);
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The next focus gain refreshes the view again.
            _isRefreshedOnKeyboardFocus = false;

            if (e.NewFocus is ListBoxItem lbi)
            {
                // Because the ListBoxItems are inside a ListBox, then LostKeyboardEvent is raised
                // but we don't need to remove the focus from the TextBox
                var parentListBox = UIHelper.FindParent<ListBox>(lbi);
                if (parentListBox != null)
                {
                    if (parentListBox == this.SuggestionsList)
                        return;
                }
            }

            // Focus that went to a combo box or to an item of another list closes the results
            // without pulling focus elsewhere, so that control keeps it.
            if (e.NewFocus is ComboBox || e.NewFocus is ListBoxItem)
            {
                this.SetCurrentValue(IsResultsListOpenProperty, false);
                return;
            }

            // For any other destination, focus moves to the nearest focusable ancestor and the
            // list closes.
            this.RemoveFocusFromTextBox();
            SetCurrentValue(IsResultsListOpenProperty, false);
        }
        
        private void RemoveFocusFromTextBox()
        {
            // Starts from the text box's logical parent, then climbs the visual tree and focuses
            // the first focusable UIElement; if none is found, focus is left as it is.
            var parent = TextBox.Parent;
            while (parent != null)
            {
                if (parent is UIElement uie && uie.Focusable)
                {
                    uie.Focus();
                    break;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
        }

        private string GetTextToFilter(object value)
        {
            if (value is null)
            {
                return null;
            }

            // Without DisplayMemberPath, the item's ToString is its display text.
            if (string.IsNullOrEmpty(this.DisplayMemberPath))
            {
                return value.ToString();
            }

            // DisplayMemberPath is looked up as a single property name on the item's runtime type;
            // if no property matches, property is null and null is returned, which FilterItem
            // treats as empty text.
            var properties = TypeDescriptor.GetProperties(value.GetType());

            try
            {
                var property = properties[this.DisplayMemberPath];
                
                var propertyValue = property?.GetValue(value);
                
                return propertyValue?.ToString();
            }
            catch
            {
                // A throwing property getter falls back to ToString.
                return value.ToString();
            }
        }

        private bool FilterItem(object value)
        {
            // Null items are always hidden, and so are all items while the template has no text
            // box.
            if (value is null || TextBox is null)
            {
                return false;
            }

            string filterText;
            filterText = TextBox.Text;

            // An empty Text or an empty text box shows every item.
            if (string.IsNullOrEmpty(this.Text))
            {
                return true;

            }

            if (string.IsNullOrEmpty(filterText))
            {
                return true;
            }

            var inputString = GetTextToFilter(value) ?? string.Empty;
            var filter = this.Text.ToLowerInvariant();

            if (this.IsMatchingAnyKeyword)
            {
                var inputStringSplit = inputString.ToLower().Trim().Split();
                var filterSplit = filter.ToLower().Trim().Split();

                int inputStringSplitIndex = 0, matchingCount = 0;

                // Both word lists are walked forward: each filter word is searched from the item
                // word after the previous match, so order counts. E.g. filter "ab cd" on "xab ycd
                // z": "ab" hits "xab" and "cd" hits "ycd", 2 of 2, so the item is kept; "cd ab"
                // hits "ycd" and then finds nothing after it, 1 of 2, so it is hidden.
                for (int i = 0; i < filterSplit.Length; i++)
                {
                    for (; inputStringSplitIndex < inputStringSplit.Length; inputStringSplitIndex++)
                    {
                        if (inputStringSplit[inputStringSplitIndex].Contains(filterSplit[i]))
                        {
                            matchingCount++;
                            // The break skips the loop increment, so the index is advanced here to
                            // start the next filter word after the matched item word.
                            inputStringSplitIndex++;
                            break;
                        }
                    }
                }

                return matchingCount == filterSplit.Length;
            }
            else
            {
                // Regex.Escape makes the filter a literal, so this is a case-insensitive,
                // culture-invariant substring test that also fails for empty display text.
                if (this.IsRestoringSelectedItem)
                    return !string.IsNullOrEmpty(inputString) && System.Text.RegularExpressions.Regex.IsMatch(inputString, System.Text.RegularExpressions.Regex.Escape(filter), System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
                else
                    return inputString.ToLower().Contains(filter);
            }
        }

        /// <summary>
        /// Reads straight from the results list; null before the template is applied or after the
        /// selection was cleared following a pick.
        /// </summary>
        public object SelectedItem
        {
            get
            {
                if (SuggestionsList is not null)
                {
                    return SuggestionsList.SelectedItem;
                }

                return null;
            }
        }

        #region Commands

        public System.Windows.Input.ICommand ClearTextCommand => _clearTextCommand;

        #endregion Commands
    }

    /// <summary>
    /// Panel whose measured size never shrinks on its own: it keeps the largest child size seen,
    /// plus SizeBuffer, and centers each child in that area.
    /// </summary>
    public class SizeOnlyIncreasingPanel : Panel
    {
        private Size _desiredSize;

        // 1) Using a DependencyProperty as the backing store for SizeBuffer.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SizeBufferProperty =
            DependencyProperty.Register("SizeBuffer", typeof(Thickness), typeof(SizeOnlyIncreasingPanel),
                new FrameworkPropertyMetadata(default(Thickness), FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Thickness SizeBuffer
        {
            get { return (Thickness)GetValue(SizeBufferProperty); }
            set { SetValue(SizeBufferProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
            {
                // _desiredSize persists across measure passes, so a smaller child or a smaller
                // availableSize never lowers it; only ResetSize does.
                child.Measure(availableSize);

                Size childSize = child.DesiredSize;

                // 2) If our next size is bigger, recrod it as the Current Size
                if (childSize.Width > _desiredSize.Width)
                    _desiredSize.Width = childSize.Width + SizeBuffer.Left + SizeBuffer.Right;

                if (childSize.Height > _desiredSize.Height)
                    _desiredSize.Height = childSize.Height + SizeBuffer.Top + SizeBuffer.Bottom;
            }

            // E.g. with SizeBuffer Left and Right of 5, a child 100 wide gives 110; a later child
            // 105 wide is not wider than 110, so the width stays, and a 120-wide child makes it
            // 130.
            return _desiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Children are centered in the recorded size, not in finalSize: a 100-wide child in a
            // recorded 130 is placed at x = 65 - 50 = 15.
            foreach (UIElement child in InternalChildren)
                child.Arrange(new Rect(new Point((_desiredSize.Width / 2) - (child.DesiredSize.Width / 2), (_desiredSize.Height / 2) - (child.DesiredSize.Height / 2)), child.DesiredSize));

            return finalSize;
        }

        // 3) Regain our ability to shrink the size of our children objects at any point in time
        public void ResetSize()
        {
            _desiredSize = new Size();
            InvalidateMeasure();
        }
    }

    /// <summary>
    /// Multi-binding converter that expects the slider's value first and the Slider second, and
    /// returns the snap value of the active snap point.
    /// </summary>
    public class SliderValueToSnappedValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object value = values[0];

            double originalSliderValue = 0;
            Slider slider = null;

            // Any other first value, or a missing Slider, yields UnsetValue, which makes the
            // binding use its fallback value.
            if (value is double)
            {
                originalSliderValue = (double)value;
                slider = values[1] as Slider;
                if (slider is null)
                {
                    return DependencyProperty.UnsetValue;
                }
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }

            SliderSnapPointsCollection collection = SliderService.GetSnapPoints(slider);

            if (collection != null)
            {
                // Normalizes the value to 0..1 over the slider's range; e.g. Minimum 0, Maximum
                // 200 and value 50 give 0.25, which is compared against each point's bounds.
                double normalSliderValue = (originalSliderValue - slider.Minimum) / (slider.Maximum - slider.Minimum);

                foreach (SliderSnapPoint snapPoint in collection)
                {
                    // A point is used only if its bounds contain the normalized value and it is
                    // the slider's current snap target according to SliderService.
                    if (snapPoint.LowerBound <= normalSliderValue && snapPoint.UpperBound >= normalSliderValue && snapPoint == SliderService.GetCurrentSnapTargetValue(slider))
                    {
                        value = snapPoint.SnapValue;

                        return value;
                    }
                }
            }

            // With no snap points, or none matching, the slider's live Value is returned rather
            // than the bound value.
            return slider.Value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way: ConvertBack returns ConverterHelper.DoNothingBindingArray for the number of
            // target types.
            return ConverterHelper.DoNothingBindingArray(targetTypes.Length);
        }
    }
}
