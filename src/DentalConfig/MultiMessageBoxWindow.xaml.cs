/*
 * A modal message box window that shows a translated description, an optional title and an icon,
 * plus one entry per selection, and reports the chosen selection's index in Result. Every
 * constructor that takes content chains through the parameterless one, which wires the keyboard
 * and lifecycle handlers, and then through one of two ConfigureMultiMessageBox overloads. Those
 * overloads fill the button panel and record each clickable button with its selection index in a
 * shared mapping. A click, the Enter key or an outside call ends in FinishDialog or
 * CloseFromOutsideCodeBehind. Both copy the "do for all" checkbox state into the caller's options
 * object before closing.
 */
using DentalConfig.Behavior;
using DentalConfig.Extensions;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace DentalConfig
{
    /// <summary>
    /// Interaction logic for MultiMessageBoxWindow.xaml
    /// </summary>
    public partial class MultiMessageBoxWindow : OptionalCloseButtonWindow, IModalOverlayWindow
    {
        /// <summary>
        /// Holds only clickable buttons, never images, and maps each to its index in the original
        /// selection list. DefaultButton takes its first key, and OnButtonClicked and GetButtonById
        /// read values from it.
        /// </summary>
        private Dictionary<Button, int> _buttonMapping = new Dictionary<Button, int>();
        /// <summary>
        /// Set by ApplyAdditionalOptions. Because it is a reference type, the checkbox answer
        /// written into DoItForAllCheckBoxResult is visible to whoever passed the object in.
        /// </summary>
        private MultiMessageBox.AdditionalOptions _additionalOptions = null;

        /// <summary>
        /// Stays -1 when the window closes without a button, or when CloseFromOutsideCodeBehind
        /// receives null.
        /// </summary>
        public int Result = -1;

        #region constructors and logic

        // ctor with content passed later by SetDescription
        public MultiMessageBoxWindow()
        {
            InitializeComponent();
            // While true, the window is not meant to close through its close button. Each Close
            // call in this class first sets it back to false.
            this.DisableCloseButton = true;

            //fix serious issue with KeyBinding inside windows: https://stackoverflow.com/questions/8361658/keybinding-in-multiple-entries-not-calling-command
            KeyDown += MultiMessageBoxWindow_KeyDown;
            // ContentRendered sets the initial focus, SourceInitialized picks maximized or overlay
            // display once the window handle exists, and PreviewKeyDown catches Ctrl+C before any
            // child control does.
            ContentRendered += MultiMessageBoxWindow_ContentRendered;
            SourceInitialized += MultiMessageBoxWindow_Initialized;
            PreviewKeyDown += Window_PreviewKeyDown;
            KeyboardNavigation.SetTabNavigation(buttonPanel, KeyboardNavigationMode.Cycle); //needed so that arrow keys dont give focus to outside buttons
        }
        /// <summary>
        /// Resizes the window to availableSize and forces a synchronous layout pass, so the
        /// scroller's computed scrollbar visibility already reflects the new size. It returns false
        /// when a vertical scrollbar would appear. The window keeps the new size afterwards.
        /// </summary>
        public bool DoesContentFit(Size availableSize)
        {
            Height = availableSize.Height;
            Width = availableSize.Width;
            UpdateLayout();
            if (ContentScroller.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies only to windows that cannot be moved; a sender of another type is treated the
        /// same way. The window is maximized when the block-software-only setting is off, there is
        /// no owner, or the owner is maximized, and MaximizeBehavior is attached only when that
        /// setting is on. Example: setting on and owner in Normal state leads to the overlay
        /// behavior instead.
        /// </summary>
        private void MultiMessageBoxWindow_Initialized(object sender, EventArgs e)
        {
            if (!(sender is MultiMessageBoxWindow window) || !window.IsMoveable)
            {
                if (!ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly || Owner == null || Owner.WindowState == WindowState.Maximized)
                {
                    if (ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly)
                    {
                        MaximizeBehavior.Attach(this);
                    }
                    WindowState = System.Windows.WindowState.Maximized;
                }
                else
                {
                    ModalOverlayWindowBehavior.SetIsAttached(this, true);
                }
            }
        }

        /// <summary>
        /// The count check matters because DefaultButton throws when only images were added.
        /// </summary>
        private void MultiMessageBoxWindow_ContentRendered(object sender, EventArgs e)
        {
            if (_buttonMapping.Count > 0) DefaultButton.Focus(); //this is important, because in MultiMessageBox the OK Button is the result. But without this the selected index triggers the full dialog through "all" the OK buttons.
            ContentScroller.ScrollToTop(); //but i want to first show the beginning of the description. So i scroll the description back up.
        }

        protected Button DefaultButton
        {
            // Throws when no button was added, for example when every selection is shown as an
            // image. The Enter key reaches this getter.
            get { return _buttonMapping.Keys.ToList()[DefaultButtonPosition]; }
        }

        /// <summary>
        /// Fixed at 0, so the default is the first clickable selection, not necessarily selection
        /// 0. For selections A (picture), B and C, the default is B, whose result is 1.
        /// </summary>
        protected int DefaultButtonPosition
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Null when focus sits outside the buttons, for example on the checkbox or the details
        /// expander.
        /// </summary>
        protected Button FocusedButton
        {
            get
            {
                return _buttonMapping.Keys.FirstOrDefault(a => a.IsFocused);
            }
        }
        /// <summary>
        /// Returns the selection index of the focused button, or -1 when none has focus, which
        /// matches Result's "no choice" value.
        /// </summary>
        protected int FocusedButtonPosition
        {
            get
            {
                var result = FocusedButton;
                if (result == null)
                {
                    return -1;
                }
                else
                {
                    return _buttonMapping[result];
                }
            }
        }
        /// <summary>
        /// Enter prefers the focused button and falls back to DefaultButton. It goes through
        /// FinishDialog exactly like a click, so subclass vetoes in OnButtonClicked still apply.
        /// </summary>
        private void MultiMessageBoxWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                FinishDialog(FocusedButton == null ? DefaultButton : FocusedButton);
            }
        }

        // variante ohne Mappings
        public MultiMessageBoxWindow(string title, string description, List<string> selectionKeywords) : this(title, description, selectionKeywords, icon: MessageBoxImage.None) { }

        // variante ohne Mappings
        public MultiMessageBoxWindow(string description, List<string> selectionKeywords) : this(null, description, selectionKeywords, MessageBoxImage.None) { }

        // wrapper method for title, description & selections
        public MultiMessageBoxWindow(string title, string description, List<string> selectionKeywords, MessageBoxImage icon) : this(title, description, selectionKeywords, icon, null) { }

        // wrapper method for title, description & selections
        public MultiMessageBoxWindow(string title, string description, List<string> selectionKeywords, MessageBoxImage icon, MultiMessageBox.AdditionalOptions? additionalOptionsOrNull) : this(title, description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), selectionKeywords, additionalOptionsOrNull) { }

        //null title will force title based on description , title=string.empty will do the same
        public MultiMessageBoxWindow(string title, string description, string iconKeyword, List<string> selectionKeywords, MultiMessageBox.AdditionalOptions? additionalOptionsOrNull)
            : this()
        {
            // The parameterless constructor has already run through this(), so the XAML elements
            // exist here.
            ConfigureMultiMessageBox(title, description, iconKeyword, selectionKeywords, additionalOptionsOrNull);
        }

        /// <summary>
        /// Title rules: a non-blank title is replaced by its own translation, or else by the
        /// translation of description + ".Title", and is otherwise shown raw. A whitespace-only
        /// title is shown as given. A null or empty title shows the description's ".Title"
        /// translation only if one exists. This overload never sets the window's own Title.
        /// </summary>
        private void ConfigureMultiMessageBox(string title, string description, string iconKeyword, List<string> selectionKeywords, MultiMessageBox.AdditionalOptions? additionalOptionsOrNull = null)
        {
            messageDescription.Text = ConfigBase.Translation[description];
            if (!string.IsNullOrEmpty(title)) //if title = "" we look for a suitable one, null does so as well (string.IsNullOrWhiteSpace)
            {
                if (!string.IsNullOrWhiteSpace(title) && (ConfigBase.Translation.TryTranslate(title, out string translatedTitle) || ConfigBase.Translation.TryTranslate(description + ".Title", out translatedTitle)))
                {
                    title = translatedTitle;
                }
                messageTitle.Text = title;
            }
            else
            {
                title = "";
                if (ConfigBase.Translation.TryTranslate(description + ".Title", out title))
                {
                    messageTitle.Text = title;
                }
            }
            messageIcon.Source = ConfigBase.Icon[iconKeyword];
            int counter = 0;
            // A keyword with a ".Picture" icon becomes a plain image that cannot be clicked and is
            // not put in the button mapping. The counter advances for images as well as buttons,
            // so a result is the index into selectionKeywords. For keywords A (with picture), B
            // and C, clicking B returns 1 and C returns 2.
            foreach (string keyword in selectionKeywords)
            {
                // A picture is detected by the icon lookup returning non-null for keyword +
                // ".Picture". The same lookup runs again to get the image source.
                if (ConfigBase.Icon[keyword + ".Picture"] != null)
                {
                    Image newImage = new Image();
                    newImage.Width = 460;
                    newImage.Height = 460;
                    newImage.Source = ConfigBase.Icon[keyword + ".Picture"];
                    buttonPanel.Children.Add(newImage);
                    // The automation id suffix uses the selection index, so ids and Result values
                    // share one numbering.
                    newImage.SetBinding(AutomationProperties.AutomationIdProperty, GetSelectionAutomationIdBinding(counter));
                }
                else
                {
                    MultiMessageBoxItem newItem = new MultiMessageBoxItem(keyword);
                    _buttonMapping.Add(newItem.Button, counter);
                    buttonPanel.Children.Add(newItem);
                    // Every clickable item routes through Button_Click, so the button reaching
                    // OnButtonClicked is always a key in the mapping.
                    newItem.Button.Click += Button_Click;
                    newItem.SetBinding(AutomationProperties.AutomationIdProperty, GetSelectionAutomationIdBinding(counter));
                }
                counter += 1;
            }
            // Options are applied last, after the panel is filled.
            ApplyAdditionalOptions(additionalOptionsOrNull);
        }

        // wrapper method for title, description & selections
        public MultiMessageBoxWindow(string title, string description, List<MultiMessageBoxItemData> selections, MessageBoxImage icon) : this(title, description, selections, icon, null) { }

        // wrapper method for title, description & selections
        public MultiMessageBoxWindow(string title, string description, List<MultiMessageBoxItemData> selections, MessageBoxImage icon, MultiMessageBox.AdditionalOptions? additionalOptionsOrNull) : this(title, description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), selections, additionalOptionsOrNull) { }

        //null title will force title based on description , title=string.empty will do the same
        public MultiMessageBoxWindow(string title, string description, string iconKeyword, List<MultiMessageBoxItemData> selections, MultiMessageBox.AdditionalOptions? additionalOptionsOrNull)
            : this()
        {
            ConfigureMultiMessageBox(title, description, iconKeyword, selections, additionalOptionsOrNull);
        }

        /// <summary>
        /// Title priority is the reverse of the string-keyword overload. A description + ".Title"
        /// translation wins over the passed title. A non-blank title otherwise goes through the
        /// translation indexer. A non-empty result also becomes the window's own Title, and with no
        /// title the title text is collapsed.
        /// </summary>
        private void ConfigureMultiMessageBox(string title, string description, string iconKeyword, List<MultiMessageBoxItemData> selections, MultiMessageBox.AdditionalOptions? additionalOptionsOrNull)
        {
            messageDescription.Text = ConfigBase.Translation[description]; //description can be a whole katalog number

            if (ConfigBase.Translation.TryTranslate(description + ".Title", out string descriptionTitle))
            {
                title = descriptionTitle;
            }
            else if (!string.IsNullOrWhiteSpace(title))
            {
                //it doesnt matter if its translatable, since this is the title of the concerning window
                title = ConfigBase.Translation[title];
            }
            if (!string.IsNullOrEmpty(title))
            {
                base.Title = title;
                messageTitle.Text = title;
                messageTitle.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                messageTitle.Visibility = System.Windows.Visibility.Collapsed;
            }
            messageIcon.Source = ConfigBase.Icon[iconKeyword]; //of the whole MultiMessageBox

            int counter = 0;
            foreach (MultiMessageBoxItemData selection in selections)
            {
                // Icon-only selections become fixed 460 by 460 images that cannot be clicked. They
                // still advance the counter, so later button results keep their list index.
                if (selection.UseIconOnly) //old version: icon overwrites description from selections
                {
                    Image newImage = new Image();
                    newImage.Width = 460;
                    newImage.Height = 460;
                    newImage.Source = selection.Icon;
                    if (selection.HiddenFromUser)
                    {
                        newImage.Visibility = Visibility.Collapsed;
                        //visibility metadata within icon/tooltip not applicable at the moment since we dont have a Selection visual element
                    }
                    buttonPanel.Children.Add(newImage);
                    newImage.SetBinding(AutomationProperties.AutomationIdProperty, GetSelectionAutomationIdBinding(counter));
                }
                else
                {
                    // A hidden selection stays in the mapping even though it is collapsed. If it
                    // is the first clickable one, it becomes DefaultButton and Enter can still
                    // choose it.
                    MultiMessageBoxItem newItem = new MultiMessageBoxItem(selection);
                    _buttonMapping.Add(newItem.Button, counter);
                    buttonPanel.Children.Add(newItem);
                    newItem.Button.Click += Button_Click;
                    if (selection.HiddenFromUser)
                    {
                        newItem.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    newItem.SetBinding(AutomationProperties.AutomationIdProperty, GetSelectionAutomationIdBinding(counter));
                }
                counter += 1;
            }
            if (selections.Any(x => x.IsHighlighted)) //that would be anything highlighted, not only the primary element
            {
                buttonPanel.Margin = new Thickness(0, 0, 6, 0);
            }
            ApplyAdditionalOptions(additionalOptionsOrNull);
        }
        /// <summary>
        /// Replaces the description's inlines. The plain text of each inline is looked up, and a
        /// non-empty translation is added as new text, which drops that inline's own formatting.
        /// Otherwise the original inline object is reused. An empty list leaves the description
        /// blank.
        /// </summary>
        public void SetDescription(List<Inline> inlines)
        {
            messageDescription.Inlines.Clear();
            foreach (Inline inline in inlines)
            {
                string translatedText = string.Empty;
                string text = new TextRange(inline.ContentStart, inline.ContentEnd).Text;
                if (ConfigBase.Translation.TryTranslate(text, out translatedText) && translatedText.IsNotNullNorEmpty())
                {
                    messageDescription.Inlines.Add(translatedText);
                }
                else
                {
                    messageDescription.Inlines.Add(inline);
                }
            }
        }
        /// <summary>
        /// The binding source is the element itself. ControlToParentWindowNameConverter gets
        /// ".Selection" plus the index, for example ".Selection2" for the third selection.
        /// </summary>
        private Binding GetSelectionAutomationIdBinding(int counterSuffix)
        {
            return new Binding()
            {
                RelativeSource = RelativeSource.Self,
                Converter = new ControlToParentWindowNameConverter(),
                ConverterParameter = ".Selection" + counterSuffix.ToString()
            };
        }
        /// <summary>
        /// Shows the icon and then picks it by kind. In WPF, Hand and Stop share Error's value,
        /// Asterisk shares Information's and Exclamation shares Warning's, so those land in the
        /// matching cases. None and any undefined value hide the icon.
        /// </summary>
        public void UpdateIcon(MessageBoxImage icon)
        {
            messageIcon.Visibility = Visibility.Visible;
            switch (icon)
            {
                case MessageBoxImage.Error:
                    messageIcon.Source = ConfigBase.Icon["Error.SolverenMessageBox"];
                    break;

                case MessageBoxImage.Information: //old "Asterix"
                    messageIcon.Source = ConfigBase.Icon["Asterix.SolverenMessageBox"];
                    break;

                case MessageBoxImage.Question:
                    messageIcon.Source = ConfigBase.Icon["Question.SolverenMessageBox"];
                    break;

                case MessageBoxImage.Warning:
                    messageIcon.Source = ConfigBase.Icon["Exclamation.SolverenMessageBox"];
                    break;

                case MessageBoxImage.None:
                default:
                    messageIcon.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Safe to cast, because this handler is only attached to MultiMessageBoxItem buttons.
            FinishDialog((Button)sender);
        }

        /// <summary>
        /// this will implicitly close the window
        /// </summary>
        /// <param name="button"></param>
        protected void FinishDialog(Button button)
        {
            // A subclass can return false from OnButtonClicked to keep the window open. Only on
            // true is the checkbox state stored, the close lock released and the window closed.
            if (OnButtonClicked(button))
            {
                WriteIsCheckBoxDoForAllCheckedToResultIfRequired();
                DisableCloseButton = false;
                Close();
            }
        }

        /// <summary>
        /// A null value gives Result -1 without storing the checkbox state. Any other value first
        /// stores the checkbox state, then is cast to int. A boxed int 2 gives Result 2. A value of
        /// another type, such as the string "2", throws inside the try, so Result keeps its earlier
        /// value, yet the window still closes.
        /// </summary>
        public override void CloseFromOutsideCodeBehind(object useThisResult) //SelectedButton
        {
            if (DisableCloseButton) //then this window cant be realised at another place otherwise. So we need to unlock it for this getting desktop interface working, but i dont want the close button to fire right away
            {
                DisableCloseButton = false;
            }
            if (useThisResult == null)
            {
                Result = -1;
            }
            else //by default all that is called is ClickedOnButtonCancel from ImageControlWindow
            {
                try
                {
                    WriteIsCheckBoxDoForAllCheckedToResultIfRequired();
                    Result = (int)useThisResult; // from multimessageboxitem_close+_setresultandfinish
                }
                catch { }
            }
            Close();
        }
        /// <summary>
        /// Throws KeyNotFoundException for a button that is not in the mapping. The stored value is
        /// the selection index, not the button's position among the buttons.
        /// </summary>
        protected virtual bool OnButtonClicked(Button button)
        {
            WriteIsCheckBoxDoForAllCheckedToResultIfRequired();
            Result = _buttonMapping[button];
            return true;
        }

        /// <summary>
        /// Looks up the button by selection index. An index that belongs to an image, or lies
        /// outside the list, yields the default pair, so the result is null.
        /// </summary>
        protected Button GetButtonById(int id)
        {
            if (_buttonMapping == null)
            {
                return null;
            }
            return _buttonMapping.FirstOrDefault(kvp => kvp.Value == id).Key;
        }

        /// <summary>
        /// The panel holds both MultiMessageBoxItem entries and plain images, in selection order.
        /// </summary>
        protected internal StackPanel ItemContainer
        {
            get
            {
                return buttonPanel;
            }
        }

        /// <summary>
        /// Read in both SourceInitialized and Loaded. A subclass that returns true skips the
        /// maximize or overlay handling and the MaxHeight binding.
        /// </summary>
        public virtual bool IsMoveable
        {
            get { return false; }
        }
        /// <summary>
        /// Only Visibility.Visible counts as shown, so a checkbox set to Hidden elsewhere reads as
        /// not visible.
        /// </summary>
        public bool IsCheckBoxDoForAllVisible
        {
            get
            {
                return chbDoForAll.Visibility == Visibility.Visible;
            }
            set
            {
                chbDoForAll.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Null means the checkbox is not shown. When it is shown, an indeterminate state is
        /// reported as false. The setter writes IsChecked regardless of visibility.
        /// </summary>
        public bool? IsCheckBoxDoForAllChecked
        {
            get
            {
                if (IsCheckBoxDoForAllVisible)
                {
                    return chbDoForAll.IsChecked ?? false;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                chbDoForAll.IsChecked = value;
            }
        }
        /// <summary>
        /// Resets DoItForAllCheckBoxResult to null first, so a reused options object does not
        /// report an earlier dialog's answer. The checkbox appears only when DoItForAllCheckBox is
        /// non-null, starting checked as that value says. The expander appears for any non-null
        /// DetailsContent except a blank string. A non-string object is placed into the details
        /// control unchanged.
        /// </summary>
        public void ApplyAdditionalOptions(MultiMessageBox.AdditionalOptions? additionalOptionsOrNull)
        {
            _additionalOptions = additionalOptionsOrNull;
            if (_additionalOptions != null)
            {
                _additionalOptions.DoItForAllCheckBoxResult = null;
                if (_additionalOptions.DoItForAllCheckBox != null)
                {
                    if (!string.IsNullOrWhiteSpace(_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefault))
                    {
                        // This label is set again in messageWindow_Loaded, which also falls back
                        // to a default text when no custom one is given.
                        chbDoForAll.Content = ConfigBase.Translation[_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefault];
                    }
                    if (!string.IsNullOrWhiteSpace(_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefaultToolTip))
                    {
                        chbDoForAll.ToolTip = ConfigBase.Translation[_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefaultToolTip];
                    }
                    IsCheckBoxDoForAllVisible = true;
                    IsCheckBoxDoForAllChecked = _additionalOptions.DoItForAllCheckBox;
                }
                if (_additionalOptions.DetailsContent != null)
                {
                    if (!(_additionalOptions.DetailsContent is string) || !string.IsNullOrWhiteSpace((string)_additionalOptions.DetailsContent))
                    {
                        expDetails.Visibility = System.Windows.Visibility.Visible;
                        if (!string.IsNullOrWhiteSpace(_additionalOptions.DetailsTextHeader))
                        {
                            expDetails.Header = ConfigBase.Translation[_additionalOptions.DetailsTextHeader];
                        }
                        else
                        {
                            expDetails.Header = ConfigBase.Translation["MultiMessageBox.DetailsTextHeader"];
                        }
                        expDetails.IsExpanded = _additionalOptions.DetailsExpandedByDefault;
                        textDetails.Content = _additionalOptions.DetailsContent;
                    }
                }
            }
        }
        /// <summary>
        /// Writes only when options exist and the checkbox is visible. In that case the getter
        /// returns true or false, never null.
        /// </summary>
        public void WriteIsCheckBoxDoForAllCheckedToResultIfRequired()
        {
            if (_additionalOptions != null && IsCheckBoxDoForAllVisible)
            {
                _additionalOptions.DoItForAllCheckBoxResult = IsCheckBoxDoForAllChecked;
            }
        }

        #endregion

        #region DragMove on toprow statt contentscroller

        private void ContentScrollerBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press is raised again on the window itself instead of being left to the
            // scroller.
            this.RaiseEvent(e);
        }

        #endregion

        #region Ctrl+C copy MessageBox title and content to clipboard

        /// <summary>
        /// Marked handled at the preview stage, so no child control gets its own Ctrl+C. Title and
        /// description are always added, even when empty. Each item contributes its label and
        /// description text, each preceded by a newline, with the first newline cut off by
        /// Substring. Example: label "Yes" with empty description gives "\r\nYes", which is copied
        /// as "Yes". Images add nothing.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                e.Handled = true;
                List<string> texts = new List<string>();
                texts.Add(messageTitle.Text);
                texts.Add(messageDescription.Text);
                foreach (UIElement child in buttonPanel.Children)
                {
                    if (child is MultiMessageBoxItem item)
                    {
                        string text = "";
                        if (item.labelContent != null && !string.IsNullOrEmpty(item.labelContent.Text))
                        {
                            text += Environment.NewLine + item.labelContent.Text;
                        }
                        if (item.labelDescription != null && !string.IsNullOrEmpty(item.labelDescription.Text))
                        {
                            text += Environment.NewLine + item.labelDescription.Text;
                        }
                        if (text.Length > Environment.NewLine.Length)
                        {
                            texts.Add(text.Substring(Environment.NewLine.Length));
                        }
                    }
                }

                // The dash line is passed as the separator placed between the collected texts.
                ClipboardHelper.SetClipboardData(MessageBoxUtils.ListToMultilineSeparated(texts, $@"---------------------------"), false);
            }
        }

        #endregion

        /// <summary>
        /// Limits the height of the content to the window height minus twice the configured transparency margin
        /// (only for windows that are not moveable) and sets the text of the "do for all" checkbox.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void messageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is MultiMessageBoxWindow window && !window.IsMoveable)
            {
                //set the max height, but only if the windows doesnt behave movable
                Binding bindingMaxHeight = new Binding();
                bindingMaxHeight.Path = new PropertyPath(FrameworkElement.HeightProperty);
                // The binding finds the window by element name, so messageWindow must carry a
                // name.
                bindingMaxHeight.ElementName = messageWindow.Name;
                AdditionConverter converter = new AdditionConverter();
                // The factor -2 and the margin setting as converter parameter produce the
                // subtraction described in the summary.
                converter.ParamFactor = -2;
                bindingMaxHeight.Converter = converter;

                bindingMaxHeight.ConverterParameter = ConfigBase.ApplicationSettings.SolverenMessageBoxMinTransparencyMargin;
                ContentGrid.SetBinding(MaxHeightProperty, bindingMaxHeight);
            }
            // Loaded runs after construction, so this overrides the label set in
            // ApplyAdditionalOptions. The custom text wins when it is non-blank, and the default
            // translation key is used otherwise, even when no options were given. The tooltip is
            // not touched here.
            if (_additionalOptions != null && !string.IsNullOrWhiteSpace(_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefault))
            {
                chbDoForAll.Content = ConfigBase.Translation[_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefault];
            }
            else
            {
                chbDoForAll.Content = ConfigBase.Translation["MultiMessageBox.DoForAll"];
            }
        }
    }
}
