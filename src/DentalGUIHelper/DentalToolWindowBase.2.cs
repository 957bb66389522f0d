/*
 * Hosts one FrameworkElement as the Content of a borderless, non-resizable WPF window that sizes
 * to its content, and ties the window's lifetime to that control. The constructor translates the
 * title, subscribes to the control's visibility and the window's Activated, Closed and
 * SourceInitialized events, and registers the window for disposal tracking. OnApplyTemplate looks
 * up optional chrome parts and wires dragging and the close, meatball, show-more, restore,
 * maximize and minimize buttons according to application settings. The window can be closed by the
 * close button after the control confirms, by the control's RequestClosing event, or by the
 * control hiding itself; showMethodDone and closePending defer that last case until Show has run.
 * The Closed handler collapses the control, disposes it synchronously and then asynchronously, and
 * clears Owner.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DentalConfig;
using DentalConfig.Win32;
using welnodor.Maintenance;

namespace DentalGUIHelper
{
    /// <summary>
    /// Every part is optional: each is looked up with an "as" cast and skipped when absent or of
    /// another type.
    /// </summary>
    [TemplatePart(Name = PART_TitleBar, Type = typeof(UIElement))]
    [TemplatePart(Name = PART_Close, Type = typeof(Button))]
    [TemplatePart(Name = PART_Restore, Type = typeof(Button))]
    [TemplatePart(Name = PART_Maximize, Type = typeof(Button))]
    [TemplatePart(Name = PART_Minimize, Type = typeof(Button))]
    [TemplatePart(Name = PART_MeatballMenu, Type = typeof(Button))]
    [TemplatePart(Name = PART_ShowMore, Type = typeof(ToggleButton))]
    [TemplatePart(Name = PART_OnlineHelp, Type = typeof(OnlineHelpButton))]
    public class DentalToolWindowBase : DockableWindow
    {
        /// <summary>
        /// These names must match the x:Name values in the control template; a name that does not
        /// match leaves that button unwired.
        /// </summary>
        private const string PART_TitleBar = "PART_TitleBar";
        private const string PART_Close = "PART_Close";
        private const string PART_Restore = "PART_Restore";
        private const string PART_Maximize = "PART_Maximize";
        private const string PART_Minimize = "PART_Minimize";
        private const string PART_MeatballMenu = "PART_MeatballMenu";
        private const string PART_ShowMore = "PART_ShowMore";

        private const string PART_OnlineHelp = "PART_OnlineHelp";
        /// <summary>
        /// Found in OnApplyTemplate and given a help keyword built from the hosted control's type.
        /// </summary>
        private OnlineHelpButton _onlineHelpButton;

        /// <summary>
        /// Created at most once; the null check in CreateKeyPressedCommandAndInitializeKeyBindings
        /// relies on it to avoid adding the same key bindings twice.
        /// </summary>
        private ICommand _KeyPressedCommand;

        public static readonly DependencyProperty TitlebarHeightProperty;

        public static readonly DependencyProperty ShowTitleBarProperty;

        public static readonly DependencyProperty ShowCloseButtonProperty;

        public static readonly DependencyProperty ShowMeatballMenuButtonProperty;

        public static readonly DependencyProperty ShowMoreContentButtonProperty;

        static DentalToolWindowBase()
        {
            // Registered defaults: title bar height 22, title bar and close button shown, meatball
            // and show-more buttons hidden.
            TitlebarHeightProperty = DependencyProperty.Register(nameof(TitlebarHeight), typeof(int), typeof(DentalToolWindowBase), new PropertyMetadata(22));
            ShowTitleBarProperty = DependencyProperty.Register(nameof(ShowTitleBar), typeof(bool), typeof(DentalToolWindowBase), new PropertyMetadata(true));
            ShowCloseButtonProperty = DependencyProperty.Register(nameof(ShowCloseButton), typeof(bool), typeof(DentalToolWindowBase), new PropertyMetadata(true));
            ShowMeatballMenuButtonProperty = DependencyProperty.Register(nameof(ShowMeatballMenuButton), typeof(bool), typeof(DentalToolWindowBase), new PropertyMetadata(false));
            ShowMoreContentButtonProperty = DependencyProperty.Register(nameof(ShowMoreContentButton), typeof(bool), typeof(DentalToolWindowBase), new PropertyMetadata(false));
            // Set the default style this way to avoid overwriting it in derived classes
            if (Application.Current.TryFindResource(typeof(DentalToolWindowBase)) is Style _)
            {
                // The resource check runs once per process, when the type is first used, so a
                // style added to the resources later is not picked up through this override.
                FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DentalToolWindowBase), new FrameworkPropertyMetadata(typeof(DentalToolWindowBase)));
            }
        }

        /// <summary>
        /// Passes a null position keyword to the main constructor.
        /// </summary>
        public DentalToolWindowBase(Window owner, FrameworkElement ctrlToHold, string title) : this(owner, ctrlToHold, title, null)
        {
            SourceInitialized += DentalToolWindowBase_SourceInitialized;
        }

        /// <summary>
        /// Holds the title keyword as passed in, before translation;
        /// SetAutomationNameToDefault_DefaultKeyword builds the automation name from it.
        /// </summary>
        public virtual string TitleBeforeTranslation
        {
            get
            {
                return _titleBeforeTranslation;
            }
        }
        private string _titleBeforeTranslation;

        public DentalToolWindowBase(Window owner, FrameworkElement ctrlToHold, string title, string keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start) : base(owner, keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start)
        {
            _titleBeforeTranslation = title;
            // The visible title is the keyword looked up in the translation table, e.g. keyword
            // "X" shows ConfigBase.Translation["X"].
            Title = ConfigBase.Translation[title];

            // With no window style and NoResize, the template has to supply the chrome; window
            // size follows the content.
            WindowStyle = WindowStyle.None;
            WindowState = System.Windows.WindowState.Normal;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            // Saved so OnRestoreClick can bring back the content sizing after OnMaximizeClick has
            // switched it to Manual.
            SizeToContentInNormalState = SizeToContent;

            Control = ctrlToHold;
            // When the hosted control hides itself, Control_IsVisibleChanged closes this window.
            Control.IsVisibleChanged += Control_IsVisibleChanged;

            // Logging failures are swallowed so they cannot abort construction.
            try
            {
                ErrorReporting.AddSessionEvent("DentalToolWindowConstructed(TitleKeyword=" + title + ", Title=" + Title + ", ControlType=" + (ctrlToHold != null ? ctrlToHold.GetType().ToString() : " null") + ",  Keyword=" + keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start + ", Owner=" + (owner != null ? owner.Title : "null") + ")");
            }
            catch
            {
            }
            Activated += DentalToolWindow_Activated;
            Closed += DentalToolWindow_Closed;
            SourceInitialized += DentalToolWindowBase_SourceInitialized;

            // Lets the control close its own window; the call goes through CloseToolWindow, so a
            // dialog result on the control is copied first.
            if (ctrlToHold is IDentalToolWindowConfirmOrRequestClosing)
            {
                (ctrlToHold as IDentalToolWindowConfirmOrRequestClosing).RequestClosing += CloseToolWindow;
            }

            if (ConfigBase.ApplicationSettings.AutoStyleTextBlock)
            {
                // A resource reference rather than a fixed brush, so the foreground follows later
                // changes to the "BlackBrush" resource.
                SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "BlackBrush");
            }

            // Paired with UnregisterControl in Dispose(true).
            CheckControlDisposingCorrectness.RegisterControl(this);
        }

        /// <summary>
        /// The title keyword is used when present. Otherwise the position keyword is used, for
        /// example "WelnodorWindowOfType_X_Title_Y".
        /// </summary>
        protected override string SetAutomationNameToDefault_DefaultKeyword => "WelnodorWindowOfType_" + GetType().Name + "_Title_" + (string.IsNullOrWhiteSpace(TitleBeforeTranslation) ? KeywordWindowPosition : TitleBeforeTranslation);

        /// <summary>
        /// Runs once the native window handle exists: it sets the automation name, writes
        /// diagnostics and usage statistics, and installs hotkey handling for windows without a
        /// title bar.
        /// </summary>
        private void DentalToolWindowBase_SourceInitialized(object sender, EventArgs e)
        {
            string automationName = null;
            try
            {
                // A failure here leaves automationName null, and the log entry then shows an empty
                // AutomationTitle.
                automationName = SetAutomationNameToDefault(false);
            }
            catch
            {
            }

            try
            {
                var obj = Control;
                ErrorReporting.AddSessionEvent("DentalToolWindowSourceInitialized(Title=" + Title + ", ControlType=" + (obj != null ? obj.GetType().ToString() : " null") + ",  Keyword=" + KeywordWindowPosition + ", AutomationTitle=\"" + automationName + "\")");
                if (obj != null)
                {
                    // Usage is counted once under the control's full type name and once under the
                    // position keyword.
                    SolverenAppInfo.StatisticsLogUsage("ToolWindowControl_" + obj.GetType().ToString());
                }
                SolverenAppInfo.StatisticsLogUsage("ToolWindowKeyword_" + KeywordWindowPosition);
            }
            catch 
            {
            }

            if (!ShowTitleBar)
            {
                // With the title bar hidden, the native window menu is disabled and Alt+F4 and
                // Alt+Space are bound to the relay command instead.
                NativeWindowHelpers.DisableWindowMenuInTitleBar(this);
                CreateKeyPressedCommandAndInitializeKeyBindings(this);
            }
        }

        /// <summary>
        /// Does nothing for a null element, or when the title bar is shown. Because the command
        /// field is set on the first successful call, later calls add no bindings, even for a
        /// different element.
        /// </summary>
        protected void CreateKeyPressedCommandAndInitializeKeyBindings(UIElement obj)
        {
            if (obj == null)
            {
                return;
            }
            if ((ShowTitleBar == false) && (_KeyPressedCommand == null))
            {
                // One command serves both key bindings; the handler reads the keyboard state to
                // tell which key fired.
                _KeyPressedCommand = new RelayCommand(CommandBindingKeyPressedCommand_Executed);
                InputBinding closeKey = new KeyBinding(_KeyPressedCommand, Key.F4, ModifierKeys.Alt);
                obj.InputBindings.Add(closeKey);
                InputBinding spaceMenu = new KeyBinding(_KeyPressedCommand, Key.Space, ModifierKeys.Alt);
                obj.InputBindings.Add(spaceMenu);
            }
        }

        /// <summary>
        /// Forwards Alt+F4 or Alt+Space to a window implementing IHotkeyHandler. The target is
        /// Owner, or, when the PropagateMenuAndCloseHotkeyToRoot attached property is true, the
        /// topmost window in the owner chain. For example, with this window owned by A and A owned
        /// by M, the target is M when propagating and A otherwise. Without such a handler the keys
        /// do nothing, so this window does not close itself.
        /// </summary>
        protected void CommandBindingKeyPressedCommand_Executed(object o)
        {
            // find root...
            Window parent = Owner;
            bool propagate = ToolWindowBehavior.GetPropagateMenuAndCloseHotkeyToRoot(this);
            if (parent != null)
            {
                if (propagate)
                {
                    while (parent.Owner != null)
                    {
                        parent = parent.Owner;
                    }
                }
            }

            if ((parent != null) && (parent as IHotkeyHandler) != null)
            {
                // F4 is tested first, so it wins if both keys are down.
                if (Keyboard.IsKeyDown(Key.F4))
                {
                    (parent as IHotkeyHandler).HandleHotkey(this, Key.F4);
                }
                else if (Keyboard.IsKeyDown(Key.Space))
                {
                    (parent as IHotkeyHandler).HandleHotkey(this, Key.Space);
                }
            }
        }

        public int TitlebarHeight
        {
            get
            {
                return (int)GetValue(TitlebarHeightProperty);
            }
            set
            {
                SetValue(TitlebarHeightProperty, value);
            }
        }

        /// <summary>
        /// Besides the template, this also decides whether hotkey bindings are created and whether
        /// the base class checks and corrects the window position in OnSourceInitialized.
        /// </summary>
        public bool ShowTitleBar
        {
            get
            {
                return (bool)GetValue(ShowTitleBarProperty);
            }
            set
            {
                SetValue(ShowTitleBarProperty, value);
            }
        }

        public bool ShowCloseButton
        {
            get
            {
                return (bool)GetValue(ShowCloseButtonProperty);
            }
            set
            {
                SetValue(ShowCloseButtonProperty, value);
            }
        }

        public bool ShowMeatballMenuButton
        {
            get
            {
                return (bool)GetValue(ShowMeatballMenuButtonProperty);
            }
            set
            {
                SetValue(ShowMeatballMenuButtonProperty, value);
            }
        }

        /// <summary>
        /// Called with the clicked button as its argument; while null, clicks on the meatball
        /// button are ignored.
        /// </summary>
        public Action<object> OnClickMeatBallMenuButton { get; set; }

        public bool ShowMoreContentButton
        {
            get
            {
                return (bool)GetValue(ShowMoreContentButtonProperty);
            }
            set
            {
                SetValue(ShowMoreContentButtonProperty, value);
            }
        }

        /// <summary>
        /// Called with the clicked toggle button; while null, clicks are ignored.
        /// </summary>
        public Action<object> OnClickShowMoreButton { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The help keyword is the control's full type name plus ".OnlineHelp", e.g.
            // "Ns.MyControl.OnlineHelp".
            _onlineHelpButton = Template.FindName(PART_OnlineHelp, this) as OnlineHelpButton;
            if(Control != null && _onlineHelpButton != null)
                _onlineHelpButton.Keyword = Control.GetType().ToString()+ ".OnlineHelp";

            UIElement titlebar = GetTemplateChild(PART_TitleBar) as UIElement;
            if (titlebar != null)
            {
                // Dragging the title bar moves the window, replacing the native caption that
                // WindowStyle.None removes.
                titlebar.MouseDown += OnTitleBarMouseDown;
                titlebar.MouseUp += OnTitleBarMouseUp;
            }

            Button buttonClose = Template.FindName(PART_Close, this) as Button;
            if (buttonClose != null)
                buttonClose.Click += OnCloseClick;

            Button buttonMeatBallMenu = Template.FindName(PART_MeatballMenu, this) as Button;
            if (buttonMeatBallMenu != null)
                buttonMeatBallMenu.Click += OnMeatBallMenuClick;

            ToggleButton buttonShowMore = Template.FindName(PART_ShowMore, this) as ToggleButton;
            if (buttonShowMore != null)
                buttonShowMore.Click += OnShowMoreButtonClick;

            // The constructor sets NoResize, so this attaches only if ResizeMode is changed before
            // the template is applied.
            if (ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip)
                MaximizeBehavior.Attach(this);

            Button buttonRestore = Template.FindName(PART_Restore, this) as Button;
            Button buttonMaximize = Template.FindName(PART_Maximize, this) as Button;
            Button buttonMinimize = Template.FindName(PART_Minimize, this) as Button;

            bool minimizeButton = ConfigBase.ApplicationSettings.ResizableWindowsHaveMinimizeButtons;
            bool maximizeButton = ConfigBase.ApplicationSettings.ResizableWindowsHaveMaximizeButtons;

            // Restore is wired when either setting is on; a button whose own setting is off is
            // hidden and disabled. For example, minimize on and maximize off leaves restore and
            // minimize working and maximize hidden.
            if (minimizeButton || maximizeButton)
            {
                if (buttonRestore != null)
                    buttonRestore.Click += OnRestoreClick;
                if (buttonMaximize != null)
                {
                    if (maximizeButton)
                        buttonMaximize.Click += OnMaximizeClick;
                    else
                    {
                        buttonMaximize.Visibility = Visibility.Hidden;
                        buttonMaximize.IsEnabled = false;
                    }
                }
                if (buttonMinimize != null)
                {
                    if (minimizeButton)
                        buttonMinimize.Click += OnMinimizedClick;
                    else
                    {
                        buttonMinimize.Visibility = Visibility.Hidden;
                        buttonMinimize.IsEnabled = false;
                    }
                }
            }
            else
            {
                // With both settings off, all three buttons are hidden and disabled; Hidden,
                // unlike Collapsed, keeps their layout space.
                if (buttonRestore != null)
                {
                    buttonRestore.Visibility = Visibility.Hidden;
                    buttonRestore.IsEnabled = false;
                }
                if (buttonMaximize != null)
                {
                    buttonMaximize.Visibility = Visibility.Hidden;
                    buttonMaximize.IsEnabled = false;
                }
                if (buttonMinimize != null)
                {
                    buttonMinimize.Visibility = Visibility.Hidden;
                    buttonMinimize.IsEnabled = false;
                }
            }
        }

        private void OnMeatBallMenuClick(object sender, RoutedEventArgs e)
        {
            OnClickMeatBallMenuButton?.Invoke(sender);
        }

        private void OnShowMoreButtonClick(object sender, RoutedEventArgs e)
        {
            OnClickShowMoreButton?.Invoke(sender);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // Closes directly when the control does not implement the interface; otherwise it
            // closes only if ConfirmClosing returns true.
            var ctrl = Control as IDentalToolWindowConfirmOrRequestClosing;
            if (ctrl == null || (ctrl != null && ctrl.ConfirmClosing()))
            {
                // The dialog result is copied only when the control implements both interfaces.
                CloseToolWindow(ctrl as UIElement);
            }
        }

        private SizeToContent SizeToContentInNormalState { get; set; }

        private void OnRestoreClick(object sender, RoutedEventArgs e)
        {
            SizeToContent = SizeToContentInNormalState;
            WindowState = System.Windows.WindowState.Normal;
        }

        private void OnMaximizeClick(object sender, RoutedEventArgs e)
        {
            // The sizing mode is saved only from Normal, because after maximizing it is Manual and
            // would overwrite the value Restore needs.
            if (WindowState == System.Windows.WindowState.Normal)
                SizeToContentInNormalState = SizeToContent;
            SizeToContent = SizeToContent.Manual;
            WindowState = System.Windows.WindowState.Maximized;
        }

        private void OnMinimizedClick(object sender, RoutedEventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Normal)
                SizeToContentInNormalState = SizeToContent;
            WindowState = System.Windows.WindowState.Minimized;
        }

        private void CloseToolWindow(UIElement sender)
        {
            // When the window was not opened with ShowDialog, WPF rejects setting DialogResult
            // with InvalidOperationException; that is swallowed and the window still closes.
            IDentalToolWindowDialogResult m = sender as IDentalToolWindowDialogResult;
            if (m != null)
            {
                try
                {
                    DialogResult = m.DialogResult;
                }
                catch (InvalidOperationException)
                {
                }
            }
            Close();
        }

        protected void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point mousePosition = e.GetPosition(this);

            // Only a single left click starts a drag; DragMove needs the left button to be
            // pressed, and double clicks do not drag.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1)
            {
                DragMove();
            }
        }

        protected void OnTitleBarMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Disposes the control if it implements IDisposable, and swallows exceptions so
        /// base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    (Control as IDisposable)?.Dispose();
                    // Content is left in place for async-disposable controls, because
                    // DisposeAsyncCore reaches the control through Content.
                    if (Control as IAsyncDisposable == null)
                    {
                        Content = null;
                    }

                    IsDisposed = true;
                    CheckControlDisposingCorrectness.UnregisterControl(this);
                }
                catch (Exception)
                {
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Awaits the control's async disposal, if it has one, before the base class's; errors from
        /// the control are swallowed.
        /// </summary>
        protected override async ValueTask DisposeAsyncCore()
        {
            try
            {
                if (Control is IAsyncDisposable asyncDisposable)
                {
                    await asyncDisposable.DisposeAsync();
                }
            }
            catch (Exception)
            {
            }

            await base.DisposeAsyncCore();
        }

        public bool IsDisposed { get; set; }

        #region Hide starting window

        /// <summary>
        /// True once the content has asked to run hidden; from then on Show, Activate and the
        /// Activated handler do nothing.
        /// </summary>
        public bool HiddenWindowInitialized
        {
            get
            {
                return m_HiddenWindowInitialized;
            }
        }
        private bool m_HiddenWindowInitialized = false;

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Position checking and correction happen only for windows that show a title bar.
            IsCheckAndCorrectPositionIfNecessary = ShowTitleBar;

            base.OnSourceInitialized(e);

            // Content opts into a hidden run by implementing the interface and returning true from
            // DentalToolWindowHideDuringExecution.
            if (Content != null && (Content is DentalToolWindowAllowHiddenWindowExecutionInterface) && (Content as DentalToolWindowAllowHiddenWindowExecutionInterface).DentalToolWindowHideDuringExecution)
            {
                m_HiddenWindowInitialized = true;
                Visibility = Visibility.Collapsed;
                Hide();
            }
        }

        /// <summary>
        /// Hides the base method with "new", so this logic runs only when the call goes through a
        /// DentalToolWindowBase-typed reference.
        /// </summary>
        public new void Show()
        {
            if (m_HiddenWindowInitialized)
            {
                return;
            }

            base.Show();
            // If the control hid itself before Show, the close that Control_IsVisibleChanged
            // deferred runs now.
            showMethodDone = true;
            if (closePending)
            {
                Close();
            }
        }

        /// <summary>
        /// Also a "new" member, so it is skipped when the window is activated through a base-typed
        /// reference.
        /// </summary>
        public new void Activate()
        {
            if (m_HiddenWindowInitialized)
            {
                return;
            }
            base.Activate();
        }

        #endregion Hide starting window

        /// <summary>
        /// Tears down after closing, in this order: log, collapse the control, synchronous then
        /// asynchronous disposal, and finally detach from the owner. Each step's errors are caught,
        /// so a failure does not stop the later steps.
        /// </summary>
        private async void DentalToolWindow_Closed(object sender, EventArgs e)
        {
            var obj = Control;

            try
            {
                ErrorReporting.AddSessionEvent("DentalToolWindowClosed(Title=" + Title + ", ControlType=" + (obj != null ? obj.GetType().ToString() : " null") + ",  Keyword=" + KeywordWindowPosition + ")");
            }
            catch
            {
            }

            
            if (obj != null)
            {
                try
                {
                    obj.Visibility = Visibility.Collapsed;
                } catch (Exception exc)
                {
                    ErrorReporting.HandleException(exc);
                }
            }
            
            try
            {
                // Dispose runs first; it clears Content unless the control is async-disposable, so
                // only that case is still reachable by the DisposeAsync call that follows.
                Dispose();
                await DisposeAsync();
            }
            catch (Exception exc)
            {
                ErrorReporting.HandleException(exc);
            }
            try
            {
                // Runs after the await, on its continuation.
                Owner = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies the window's Visibility onto the hosted control each time the window is
        /// activated.
        /// </summary>
        private void DentalToolWindow_Activated(object sender, EventArgs e)
        {
            if (m_HiddenWindowInitialized)
            {
                return;
            }

            if (Control != null)
            {
                Control.Visibility = Visibility;
            }
        }
        /// <summary>
        /// Together these defer a close that the control asks for before Show has completed.
        /// </summary>
        bool showMethodDone = false; 
        bool closePending = false; //used to wait for the parent to show and close this window

        /// <summary>
        /// Looks at the control's own Visibility rather than the event value, so the window closes
        /// only when the control is set to Collapsed or Hidden, not when it is merely invisible
        /// because an ancestor is. Before Show, it only records that a close is pending.
        /// </summary>
        private void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement fe = Control;
            if ((fe == null) || (fe.Visibility == Visibility.Collapsed || fe.Visibility == Visibility.Hidden))
            {
                try
                {
                    if (!showMethodDone) //used to wait for the parent to show this window
                    {
                        closePending = true;
                        return;
                    }
                    // Skipped while a close is already underway.
                    if (!IsClosingEventRunning)
                        Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Setting it replaces the window Content; reading it gives null when the content is not a
        /// FrameworkElement.
        /// </summary>
        public FrameworkElement Control
        {
            get
            {
                FrameworkElement hostedContent = Content as FrameworkElement;
                return hostedContent;
            }
            set
            {
                Content = value;
            }
        }

        /// <summary>
        /// Unwraps one level: an IHostedContent control yields its HostedContent, and any other
        /// control is returned as it is.
        /// </summary>
        public UIElement ControlContent
        {
            get
            {
                if (Control is IHostedContent)
                    return (Control as IHostedContent).HostedContent;
                return Control;
            }
        }

        /// <summary>
        /// Checks if a ToolWindow of the given type is open.
        /// An owner is required to find the exact window to which the given control is attached to.
        /// </summary>
        /// <returns>The opened window. If there is no such ToolWindow, it will return null</returns>
        public static Window IsToolWindowOpen(Type type, DependencyObject owner)
        {
            return UIHelper.FindWindowForControl(type, owner);
        }

        /// <summary>
        /// Returns a window if it is open. If the returned Window is not null you can use the Window.Activate()-Method
        /// to bring the window in front of the other open windows, otherwise use this method to start a new window. 
        /// This method uses UIHelper.FindWindowForControl(Type, DependencyObject) which only checks the ToolWindow of type DentalToolWindowBase.
        /// </summary>
        public static Window BringToolWindowToForegroundIfExistsAndReturn(Type ofThisType, DependencyObject owner)
        {
            // Searches only windows of type DentalToolWindowBase, as the generic argument shows.
            return UIHelper.BringToolWindowToForegroundIfExistsAndReturn<DentalToolWindowBase>(ofThisType, owner);
        }
    }
}
