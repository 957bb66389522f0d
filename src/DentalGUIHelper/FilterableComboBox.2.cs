/*
 * Provides an editable combo box that filters its items as the user types, plus an attached
 * property that bolds matching text in a TextBlock. Once the template is applied, edits in the
 * template's text box set a case-insensitive substring filter on the item view, open or close the
 * drop-down, and pass the change on through the TextChanged event. The fields start, length and
 * ignoreNextSelectionChange carry the caret and selection across a programmatic drop-down opening,
 * so typing is not disturbed. Opening or closing the drop-down by any other means clears the
 * filter and the MyFilter value.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace DentalGUIHelper
{
    public class FilterableComboBox : VirtualizingComboBox
    {
        #region AttachedProperty FilteredInlines

        /// <summary>
        /// attached property used to mark a string or part og a string which the user wants to highlight
        /// </summary>
        public static DependencyProperty FilteredInlinesProperty = DependencyProperty.RegisterAttached("FilteredInlines", typeof(string), typeof(FilterableComboBox), new PropertyMetadata(null, OnFilteredInlinesChanged));

        /// <summary>
        /// setter for the SearchedInlines attached property
        /// set it to a textblock to use this custom search style
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetFilteredInlines(TextBlock element, string value)
        {
            element.SetValue(FilteredInlinesProperty, value);
        }

        /// <summary>
        /// Getter for the SearchedInlines attached property
        /// use it to highlight the searched inlines in the text
        /// </summary>
        /// <param name="element"></param>
        public static string GetFilteredInlines(TextBlock element)
        {
            return (string)element.GetValue(FilteredInlinesProperty);
        }

        /// <summary>
        /// dependency property also used to highlight search results
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnFilteredInlinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TextBlock element)) return;

            var text = element.Text;
            var newValue = e.NewValue as string;
            // Null or blank values leave the TextBlock as it is, including any bold runs from an
            // earlier value.
            if (string.IsNullOrWhiteSpace(newValue)) return;

            // The capture group makes Split keep the matched pieces. For example, text "Molar"
            // with the value "OL" splits into "M", "ol" and "ar", and only "ol" becomes a bold
            // Run.
            var search = new Regex("(" + Regex.Escape(newValue) + ")", RegexOptions.IgnoreCase);

            // Text is cleared before the Inlines are rebuilt because both describe the same
            // content; the original text was already read above.
            element.Text = null;
            element.Inlines.Clear();
            foreach (var str in search.Split(text))
            {
                if (search.Match(str).Success)
                {
                    var run = new Run(str)
                    {
                        FontWeight = System.Windows.FontWeights.Bold,
                    };
                    element.Inlines.Add(run);
                }
                else
                {
                    element.Inlines.Add(str);
                }
            }
        }


        /// <summary>
        /// some easy gettet setter which should be present in every combobox
        /// </summary>

        public TextBox EditableTextBox
        {
            get
            {
                // Returns null until a template containing PART_EditableTextBox has been applied.
                return (TextBox)GetTemplateChild("PART_EditableTextBox");
            }
        }

        /// <summary>
        /// Raised at the end of each filtering pass with the original event arguments, so outside
        /// code sees the text change after the filter has been applied.
        /// </summary>
        public event TextChangedEventHandler TextChanged;
        #endregion


        /// <summary>
        /// Holds the current filter text. It is set to the typed text while filtering and to an
        /// empty string when the drop-down opens or closes.
        /// </summary>
        public static readonly DependencyProperty MyFilterProperty =
            DependencyProperty.Register("MyFilter", typeof(string),
            typeof(FilterableComboBox));


        /// <summary>
        /// When true, the next SelectionChanged of the text box restores start and length instead
        /// of recording them. It is set just before the drop-down is opened from code.
        /// </summary>
        bool ignoreNextSelectionChange = false;
        int start, length;


        #region overrides

        static FilterableComboBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(FilterableComboBox), new FrameworkPropertyMetadata(typeof(FilterableComboBox)));
        }

        /// <summary>
        /// so the events can be addd if the template is applied
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Handlers are wired only for an editable box whose template has the text box;
            // otherwise no filtering happens.
            if (!IsEditable) return;
            if (EditableTextBox == null) return;

            EditableTextBox.SelectionChanged += EditableTextBox_SelectionChanged;
            EditableTextBox.TextChanged += EditableTextBox_TextChanged;
            DropDownOpened += FilterableComboBox_DropDownChanged;
            DropDownClosed += FilterableComboBox_DropDownChanged;
        }
        #endregion

        /// <summary>
        /// Runs on both opening and closing. It removes the item filter so the full list shows
        /// again and clears MyFilter.
        /// </summary>
        private void FilterableComboBox_DropDownChanged(object sender, EventArgs e)
        {
            Items.Filter = null;
            SetValue(MyFilterProperty, "");
        }




        #region Eventhandler
        /// <summary>
        /// Entry point for the search filter, filters itself and calls the external eventhandler if the user added an eventhandler cause combobox can't have more than one event

        /// </summary>
        private void EditableTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {

                // The handler detaches itself so that writing EditableTextBox.Text below does not
                // re-enter it. The finally block attaches it again on every path, including the
                // early return.
                EditableTextBox.TextChanged -= EditableTextBox_TextChanged;
                var length = EditableTextBox.SelectionLength;
                var start = EditableTextBox.SelectionStart;

                // No filtering happens while any text is selected, or while the caret is at
                // position 0 and the text is not blank.
                if (EditableTextBox.SelectionLength > 0 || (EditableTextBox.SelectionStart == 0 && !string.IsNullOrWhiteSpace(EditableTextBox.Text)))
                    return;

                var filter = EditableTextBox.Text;
                SetValue(MyFilterProperty, filter);

                // The TextSearch.TextPath set on this combo box names the item property to compare
                // against; it is null when none is set.
                string textpath = GetValue(TextSearch.TextPathProperty)!=null ? (string)GetValue(TextSearch.TextPathProperty) : null;

                SelectedItem = null;

                // Keeps an item when its text contains the filter, ignoring case, or when the
                // filter is blank. A string item is compared directly. Other items use the value
                // of the TextPath property, or ToString() when that property does not exist. Items
                // that yield no text are always kept, such as non-string items when no TextPath is
                // set and items whose property value is null. For example, filter "mol" keeps
                // "Molar" and drops "Incisor".
                Items.Filter = (o) =>
                {
                    string itemText = null;

                    if (o is string)
                    {
                        itemText = o as string;
                    }
                    else if (textpath != null)
                    {
                        PropertyInfo itemProp = o.GetType().GetProperty(textpath);
                        if (itemProp != null)
                        {
                            var val = itemProp.GetValue(o);
                            if(val != null)
                            { 
                            if(val is string)
                            {
                                    itemText = val as string;
                            }
                            else
                            {
                                itemText = val.ToString();
                            }
                            }
                        }
                        else
                        {
                            itemText = o.ToString();
                        }
                    }

                    if (itemText != null)
                    {
                        if (!string.IsNullOrWhiteSpace(filter) && !itemText.ToLowerInvariant().Contains(filter.ToLowerInvariant()))
                        {
                            return false;
                        }
                    }

                    return true;
                };
                // Assigning Text can move the caret, so the selection read before filtering is put
                // back afterwards.
                EditableTextBox.Text = filter;

                EditableTextBox.SelectionStart = start;
                EditableTextBox.SelectionLength = length;

                // A null e marks a direct call rather than a real text change; in that case the
                // drop-down state is left alone.
                if (e != null)
                {
                    // Items.Count now counts only the items that pass the filter. The drop-down
                    // therefore opens only when something matches a non-blank filter, and closes
                    // otherwise.
                    if (Items.Count >= 1 && !string.IsNullOrWhiteSpace(filter))
                    {
                        OpenDropDownWithoutChangingSelection();
                    }
                    else if (Items.Count == 0 || string.IsNullOrWhiteSpace(filter))
                    {
                        IsDropDownOpen = false;
                    }
                }

                SelectedValue = filter;

                if (TextChanged != null)
                {
                    TextChanged(this, e);
                }
            }
            finally
            {
                EditableTextBox.TextChanged += EditableTextBox_TextChanged;
            }
        }

        private void EditableTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Normally this records the caret and selection. Once after a programmatic drop-down
            // opening, it puts the saved values back and clears the flag.
            if (!ignoreNextSelectionChange)
            {
                start = EditableTextBox.SelectionStart;
                length = EditableTextBox.SelectionLength;
            }
            else
            {
                ignoreNextSelectionChange = false;
                EditableTextBox.SelectionStart = start;
                EditableTextBox.SelectionLength = length;
            }
        }

        #endregion

        #region privateMethods
        /// <summary>
        /// Opens the drop-down while keeping the caret where the user is typing. The current
        /// selection is saved and the flag is set, so the next SelectionChanged, which opening may
        /// raise, is undone. The DropDownOpened handler is detached during the opening so the
        /// filter just applied is not cleared.
        /// </summary>
        private void OpenDropDownWithoutChangingSelection()
        {
            if (!IsDropDownOpen)
            {
                start = EditableTextBox.SelectionStart;
                length = EditableTextBox.SelectionLength;
                ignoreNextSelectionChange = true;

                DropDownOpened -= FilterableComboBox_DropDownChanged;
                IsDropDownOpen = true;
                DropDownOpened += FilterableComboBox_DropDownChanged;
            }
        }

        #endregion
    }
}
