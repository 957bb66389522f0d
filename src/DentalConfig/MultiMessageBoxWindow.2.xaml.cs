using DentalConfig.Behavior;
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace DentalConfig
{
    /// <summary>
    /// Interaction logic for MultiMessageBoxWindow.xaml
    /// </summary>
    public partial class MultiMessageBoxWindow : OptionalCloseButtonWindow, IModalOverlayWindow
    {
        private MultiMessageBox.AdditionalOptions _additionalOptions = null;

        private Dictionary<Button, int> _buttonMapping = new Dictionary<Button, int>();

        /// <summary>
        /// -1 until a button or an outside close sets a result.
        /// </summary>
        public int Result = -1;

        #region ConstructorDestructor

        public MultiMessageBoxWindow()
        {
            InitializeComponent();

            DisableCloseButton = true;

            this.KeyDown += MultiMessageBoxWindow_KeyDown;
            this.ContentRendered += MultiMessageBoxWindow_ContentRendered;
            this.SourceInitialized += MultiMessageBoxWindow_Initialized; //Note: OnSourceInitialized doesn't work
            this.PreviewKeyDown += Window_PreviewKeyDown;

            // Cycle makes Tab wrap around within the button panel instead of leaving it.
            KeyboardNavigation.SetTabNavigation(this.buttonPanel, KeyboardNavigationMode.Cycle);
        }

        #endregion

        #region Size Check

        public bool DoesContentFit(Size availableSize)
        {
            Height = availableSize.Height;
            Width = availableSize.Width;
            UpdateLayout();

            // The check relies on layout having run for the new size; the scroll bar shows only
            // when the content overflows the height.
            if(ContentScroller.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Initialize and preselect default button

        void MultiMessageBoxWindow_Initialized(object sender, EventArgs e)
        {
            // Moveable windows keep their normal size and skip both the maximized and overlay
            // modes.
            if ((sender is MultiMessageBoxWindow && ((MultiMessageBoxWindow)sender).IsMoveable))
            {
                return;
            }

            // Maximized display is used when the setting is off, when there is no owner, or when
            // the owner is maximized; otherwise the overlay behavior is attached.
            if (!ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly || // Fullscree message boxes configured
                (this.Owner == null) || // Shown without owner
                (this.Owner.WindowState == WindowState.Maximized) || // Owner is maximized
                false
               )
            {
                // Fullscreen configured, but any other software is somehow ontop
                // If owner was set to have a maximized appearance, maximize will do the same
                // At best it will bring the top window to the front, but should never "hide" 
                if (ConfigBase.ApplicationSettings.SolverenMessageBoxBlocksSoftwareOnly)
                {
                    // MaximizeBehavior is attached only when the setting is on, even though the
                    // window maximizes in all three cases.
                    MaximizeBehavior.Attach(this);
                }

                WindowState = WindowState.Maximized;
            }
            else
            {
                // Fullscreen NOT configured, and some owner window is set
                // Show with modal overlay behavior
                ModalOverlayWindowBehavior.SetIsAttached(this, true);
            }
        }

        void MultiMessageBoxWindow_ContentRendered(object sender, EventArgs e)
        {
            // Focusing the default button here means Enter right after showing picks index 0
            // unless the user moved focus.
            if (_buttonMapping.Count > 0) DefaultButton.Focus();
            ContentScroller.ScrollToTop();
        }

        protected Button DefaultButton
        {
            get
            {
                // The position indexes the dictionary's key order, which is the order text buttons
                // were added; it throws when no text button exists, which happens when every
                // selection is a picture.
                return _buttonMapping.Keys.ToList()[DefaultButtonPosition];
            }
        }

        protected int DefaultButtonPosition
        {
            get
            {
                // Always 0, so the default is the first text button that was added.
                return 0; // Default = Hightes Config index item
            }
        }

        protected Button FocusedButton
        {
            get
            {
                return _buttonMapping.Keys.FirstOrDefault<Button>((a) => { return a.IsFocused; });
            }
        }

        protected int FocusedButtonPosition
        {
            get
            {
                Button result = FocusedButton;

                // -1 means no mapped button has focus.
                if (result == null) return -1;

                return _buttonMapping[result];
            }
        }

        #endregion

        #region Keydown Handling

        void MultiMessageBoxWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape does nothing, as it was configured by the managing program to always return either true or false, and can't be shut down by user 

            if (e.Key == Key.Enter)
            {
                // With no focused text button, Enter falls back to the default button, so Enter
                // always finishes the dialog with some mapped result.
                FinishDialog(FocusedButton ?? DefaultButton);
            }
        }

        #endregion

        public MultiMessageBoxWindow(string title, string description, List<string> selectionKeywords) : this(title, description, selectionKeywords, MessageBoxImage.None) { }
        public MultiMessageBoxWindow(string description, List<string> selectionKeywords) : this(null, description, selectionKeywords, MessageBoxImage.None) { }
        public MultiMessageBoxWindow(string title, string description, List<string> selectionKeywords, MessageBoxImage icon) : this(title, description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), selectionKeywords, null) { }
        public MultiMessageBoxWindow(string title, string description, List<string> selectionKeywords, MessageBoxImage icon, MultiMessageBox.AdditionalOptions additionalOptionsOrNull) : this(title, description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), selectionKeywords, additionalOptionsOrNull) { }

        public MultiMessageBoxWindow(string title, string description, string iconKeyword, List<string> selectionKeywords, MultiMessageBox.AdditionalOptions additionalOptionsOrNull) : this() { ConfigureMultiMessageBox(title, description, iconKeyword, selectionKeywords, additionalOptionsOrNull); }

        private void ConfigureMultiMessageBox(string title, string description, string iconKeyword, List<string> selectionKeywords, MultiMessageBox.AdditionalOptions additionalOptionsOrNull = null)
        {
            messageDescription.Text = ConfigBase.Translation[description];

            if (!String.IsNullOrEmpty(title))
            {
                // A whitespace-only title skips all lookups and is shown as given.
                if (!String.IsNullOrWhiteSpace(title)) // If title EMPTY, then NOT even ever look for translations and do NOT display anything
                {
                    // We have to check both ways, as we have old code that directly calls the Base Constructor with a title
                    // So we fist assume the title is the key, but if this doesnt't match, we asume the Title is the description (descriptive text) and not the key
                    if (!ConfigBase.Translation.TryTranslate(title, out title)) // If Title WAS a key, then translate it
                    {
                        ConfigBase.Translation.TryTranslate(description + ".Title", out title); // If title WASNT a key, then it is descriptive, and look for key with fallback, which never fails 
                    }
                }

                this.messageTitle.Text = title;
            }
            else // If title == NULL, then look for key description + ".Title", and display any valid translations found
            {
                // The empty string means the title block stays unset unless the ".Title" key
                // translates.
                title = "";
                if (ConfigBase.Translation.TryTranslate(description + ".Title", out title)) // If translation found, then display it
                {
                    this.messageTitle.Text = title;
                }
            }

            this.messageIcon.Source = ConfigBase.Icon[iconKeyword];

            var c = 0;
            foreach (String item in selectionKeywords) // without displaystring
            {

                // A keyword with a ".Picture" icon becomes a non-clickable image instead of a text
                // button.
                if (ConfigBase.Icon[item + ".Picture"] != null) // if item is a Keyworkd that has a Picture also set up, then instead of the "default textbutton" use the icons as buttons, with a guaraneted fallback to a textbutton if image is not resolvable
                {
                    //Image no skin version
                    Image buttonImageInCaseOfBrokenSkin = new Image();
                    buttonImageInCaseOfBrokenSkin.Width = 460;
                    buttonImageInCaseOfBrokenSkin.Height = 460;
                    buttonImageInCaseOfBrokenSkin.Source = ConfigBase.Icon[item + ".Picture"];
                    buttonPanel.Children.Add(buttonImageInCaseOfBrokenSkin);
                    buttonImageInCaseOfBrokenSkin.SetBinding(AutomationProperties.AutomationIdProperty, GetSelectionAutomationIdBinding(c));
                }
                else // basic textbutton, or fallback if Image button is not resolvable
                {
                    MultiMessageBoxItem item2 = new MultiMessageBoxItem(item);
                    _buttonMapping.Add(item2.Button, c);
                    buttonPanel.Children.Add(item2);
                    item2.Button.Click += Button_Click;

                    item2.SetBinding(AutomationProperties.AutomationIdProperty, GetSelectionAutomationIdBinding(c));
                }

                // The counter advances for picture items too, so result indices and automation
                // ids match positions in the selectionKeywords list.
                c++;
            }
            ApplyAdditionalOptions(additionalOptionsOrNull);
        }

        public MultiMessageBoxWindow(string title, string description, List<MultiMessageBoxItemData> selections, MessageBoxImage icon) : this(title, description, selections, icon, null) { }
        public MultiMessageBoxWindow(string title, string description, List<MultiMessageBoxItemData> selections, MessageBoxImage icon, MultiMessageBox.AdditionalOptions additionalOptionsOrNull) : this(title, description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), selections, additionalOptionsOrNull) { }

        public MultiMessageBoxWindow(string title, string description, string iconKeyword, List<MultiMessageBoxItemData> selections, MultiMessageBox.AdditionalOptions additionalOptionsOrNull) : this() { ConfigureMultiMessageBox(title, description, iconKeyword, selections, additionalOptionsOrNull); }

        private void ConfigureMultiMessageBox(string title, string description, string iconKeyword, List<MultiMessageBoxItemData> selections, MultiMessageBox.AdditionalOptions additionalOptionsOrNull)
        {
            messageDescription.Text = ConfigBase.Translation[description];
            // A translation of description + ".Title" wins over the passed title; only when none
            // exists is the passed title tried as a key, keeping the untranslated text if that
            // fails too.
            if (!ConfigBase.Translation.TryTranslate(description + ".Title", out title)) //Try translating the "parent" Title
                if (!String.IsNullOrWhiteSpace(title))  //if translating the parent title isn't possible, and no other valid Title is provided then assume the Title is missing the "Title" Appendix. So try to translate a title without doing a "oparent first" translation. If it is a valid non whitespace string, and it can be translated, display it
                    ConfigBase.Translation.TryTranslate(title, out title);

            if (!String.IsNullOrEmpty(title))
            {
                this.Title = title;
                this.messageTitle.Text = title;

                this.messageTitle.Visibility = Visibility.Visible;
            }
            else
            {
                this.messageTitle.Visibility = Visibility.Collapsed; //if the title became empty (""), thando not display it
            }

            this.messageIcon.Source = ConfigBase.Icon[iconKeyword];

            int c = 0;
            foreach (MultiMessageBoxItemData item in selections)
            {
                // Icon-only items are added as plain images with no mapping entry and no click
                // handler, so they can never be returned as a result.
                if (item.UseIconOnly)
                {
                    Image buttonImageInCaseOfBrokenSkin = new Image();
                    buttonImageInCaseOfBrokenSkin.Width = 460;
                    buttonImageInCaseOfBrokenSkin.Height = 460;
                    buttonImageInCaseOfBrokenSkin.Source = item.Icon;
                    if (item.HiddenFromUser)
                    {
                        buttonImageInCaseOfBrokenSkin.Visibility = Visibility.Collapsed;
                    }

                    buttonPanel.Children.Add(buttonImageInCaseOfBrokenSkin);
                    buttonImageInCaseOfBrokenSkin.SetBinding(AutomationProperties.AutomationIdProperty, GetSelectionAutomationIdBinding(c));
                }
                else // basic textbutton
                {
                    MultiMessageBoxItem item2 = new MultiMessageBoxItem(item);
                    _buttonMapping.Add(item2.Button, c);

                    buttonPanel.Children.Add(item2);
                    item2.Button.Click += Button_Click;

                    if (item.HiddenFromUser)
                    {
                        item2.Visibility = Visibility.Collapsed;
                    }

                    item2.SetBinding(AutomationProperties.AutomationIdProperty, GetSelectionAutomationIdBinding(c));
                }

                // Here the counter advances for every item, including icon-only and hidden ones,
                // so result indices match positions in the selections list.
                c++;
            }
            ApplyAdditionalOptions(additionalOptionsOrNull);
        }

        private Binding GetSelectionAutomationIdBinding(int counterSuffix)
        {
            return new Binding()
            {
                RelativeSource = System.Windows.Data.RelativeSource.Self,
                Converter = new ControlToParentWindowNameConverter(),
                ConverterParameter = ".Selection" + counterSuffix
            };
        }

        public void UpdateIcon(MessageBoxImage icon)
        {
            //In case we come back from an initial NoKeyboard state, make sure the icon is visible again
            messageIcon.Visibility = Visibility.Visible;

            switch (icon)
            {
                case MessageBoxImage.Error:
                    messageIcon.Source = ConfigBase.Icon["Error.SolverenMessageBox"];
                    break;
                case MessageBoxImage.Information:
                    messageIcon.Source = ConfigBase.Icon["Asterix.SolverenMessageBox"];
                    break;
                case MessageBoxImage.Question:
                    messageIcon.Source = ConfigBase.Icon["Question.SolverenMessageBox"];
                    break;
                case MessageBoxImage.Warning:
                    messageIcon.Source = ConfigBase.Icon["Exclamation.SolverenMessageBox"];
                    break;
                // None falls through to default, so any value not listed also hides the icon.
                case MessageBoxImage.None: // If we go into a button press only "NO KEYBORAD NO MOUSE" state, make sure the icon is not shown and is only displayed after the next keypress down
                default:
                    messageIcon.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        #region Button Handling

        void Button_Click(object sender, RoutedEventArgs e)
        {
            FinishDialog((Button)sender);
        }

        protected void FinishDialog(Button button)
        {
            if (OnButtonClicked(button))
            {
                // OnButtonClicked already wrote the checkbox state; writing it again picks up
                // changes an override may have made.
                WriteIsCheckBoxDoForAllCheckedToResultIfRequired();
                DisableCloseButton = false;
                Close();
            }
        }

        public override void CloseFromOutsideCodeBehind(Object useThisResult)
        {
            // The close button is enabled first so that Close is not blocked.
            if (DisableCloseButton) DisableCloseButton = false;
            if (useThisResult == null)
            {
                // A null result means no option was chosen, reported as -1, and the checkbox state
                // is not written back.
                Result = -1;
            }
            else
            {
                // A non-int result makes the cast throw; the exception is swallowed, Result keeps
                // its earlier value and the window still closes.
                try
                {
                    WriteIsCheckBoxDoForAllCheckedToResultIfRequired();
                    Result = (int)useThisResult;
                }
                catch { }
            }
            this.Close();
        }

        protected virtual bool OnButtonClicked(Button button)
        {
            // This behaviour returns always "true": return "false" in derived classes to prevent
            // finishing when appropriate.
            WriteIsCheckBoxDoForAllCheckedToResultIfRequired();
            // Throws if the button is not in the mapping, for example a button added by a derived
            // class to ItemContainer.
            Result = _buttonMapping[button];
            return true;
        }

        protected Button GetButtonById(int id)
        {
            if (this._buttonMapping == null) return null;
            // When no entry has the id, FirstOrDefault yields a default pair whose Key is null.
            return this._buttonMapping.FirstOrDefault(kvp => kvp.Value == id).Key;
        }

        /// <summary>
        /// Accessor to container that houses the mesaage box buttons. Child classes
        /// extending this window, but not using the standard mesaage box buttons,
        /// can use this container to position their content.
        /// </summary>
        protected internal StackPanel ItemContainer
        {
            get { return this.buttonPanel; }
        }

        #endregion

        public virtual bool IsMoveable
        {
            get
            {
                return false;
            }
        }

        #region Optional AdditionalOptions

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
        public bool? IsCheckBoxDoForAllChecked
        {
            get
            {
                // A hidden checkbox reports null, so callers can tell "not offered" apart from
                // "unchecked"; an indeterminate state reads as false.
                return !IsCheckBoxDoForAllVisible ? (bool?)null : chbDoForAll.IsChecked ?? false;
            }
            set
            {
                chbDoForAll.IsChecked = value;
            }
        }

        public void ApplyAdditionalOptions(MultiMessageBox.AdditionalOptions additionalOptionsOrNull)
        {
            _additionalOptions = additionalOptionsOrNull;

            if (_additionalOptions != null)
            {
                // The result is reset so a reused options object cannot carry a previous dialog's
                // answer.
                _additionalOptions.DoItForAllCheckBoxResult = null;

                if (_additionalOptions.DoItForAllCheckBox != null)
                {
                    if (!String.IsNullOrWhiteSpace(_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefault))
                    {
                        chbDoForAll.Content = ConfigBase.Translation[_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefault];
                    }

                    if (!String.IsNullOrWhiteSpace(_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefaultToolTip))
                    {
                        chbDoForAll.ToolTip = ConfigBase.Translation[_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefaultToolTip];
                    }

                    IsCheckBoxDoForAllVisible = true;
                    IsCheckBoxDoForAllChecked = _additionalOptions.DoItForAllCheckBox;
                }

                if (_additionalOptions.DetailsContent != null)
                {
                    // Non-string content is always shown; string content is shown only when it
                    // holds non-whitespace text.
                    if (!(_additionalOptions.DetailsContent is String && String.IsNullOrWhiteSpace((_additionalOptions.DetailsContent as String)))) // Do this only of content is non-empty
                    {
                        expDetails.Visibility = Visibility.Visible;

                        if (!String.IsNullOrWhiteSpace(_additionalOptions.DetailsTextHeader))
                        {
                            expDetails.Header = ConfigBase.Translation[_additionalOptions.DetailsTextHeader];
                        }
                        else
                        {
                            expDetails.Header = ConfigBase.Translation["MultiMessageBox.DetailsTextHeader"];
                        }

                        textDetails.Content = _additionalOptions.DetailsContent;
                    }
                }
            }
        }

        public void WriteIsCheckBoxDoForAllCheckedToResultIfRequired()
        {
            if (_additionalOptions != null)
            {
                if (IsCheckBoxDoForAllVisible)
                {
                    // The result is written only while the checkbox is visible, so it stays null
                    // when the checkbox was never offered.
                    _additionalOptions.DoItForAllCheckBoxResult = IsCheckBoxDoForAllChecked;
                }
            }
        }

        #endregion

        // Trigger interactable Window Dragging on the Content Grid Background
        private void ContentScrollerBackground_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Propagate the "MouseDown" Event upwards again instead of recalling DragMove
            // This is cleaner as it handles the case where the user also holds mouse still for a longer duration before moving
            RaiseEvent(e);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Check for Copy as CTRL + C
            if ((e.Key == Key.C) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                // Marked handled during preview so child controls do not process Ctrl+C
                // themselves.
                e.Handled = true;

                List<string> retArray = new List<string>();

                // The title is added even when empty, so the copied text always begins with a
                // title entry and a separator.
                retArray.Add(messageTitle.Text);
                retArray.Add(messageDescription.Text);

                foreach (UIElement childElement in buttonPanel.Children)
                {
                    if (childElement is MultiMessageBoxItem childButtonVariant) // Non-skinned (textbased) Buttons
                    {
                        string textBlockButtonString = "";
                        if (childButtonVariant.labelContent != null && !String.IsNullOrEmpty(childButtonVariant.labelContent.Text))
                        {
                            textBlockButtonString += Environment.NewLine + childButtonVariant.labelContent.Text;
                        }
                        if (childButtonVariant.labelDescription != null && !String.IsNullOrEmpty(childButtonVariant.labelDescription.Text))
                        {
                            textBlockButtonString += Environment.NewLine + childButtonVariant.labelDescription.Text;
                        }
                        // Each part was prefixed with a newline, so the first newline is stripped;
                        // a button with neither label nor description adds no entry.
                        if (textBlockButtonString.Length > Environment.NewLine.Length) retArray.Add(textBlockButtonString.Substring(Environment.NewLine.Length));
                    }
                }

                ClipboardHelper.SetClipboardData(MessageBoxUtils.ListToMultilineSeparated(
                                                    retArray,
                                                    "---------------------------" //Cooler/legible Seperator for emails/text aka "copy to clipboard functionality" than a generic blank line
                                                ), false);
            }
        }


        // set the caption of the "do for all" checkbox
        private void messageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on load and sets the caption again, using the default text when no custom
            // caption is given.
            if (_additionalOptions != null && !string.IsNullOrWhiteSpace(_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefault))
                chbDoForAll.Content = ConfigBase.Translation[_additionalOptions.DoItForAllCheckBoxDisplayStringOrNulForDefault];
            else
                chbDoForAll.Content = ConfigBase.Translation["MultiMessageBox.DoForAll"];
        }
    }
}
