/*
 * Hosts one FrameworkElement as the content of a borderless, non-resizable, content-sized dockable
 * window whose chrome (title bar, close, minimize, maximize, restore, help, meatball, show-more
 * and hotkeys buttons) comes from named template parts that OnApplyTemplate wires up. The
 * constructor stores the untranslated title, translates it, hooks the hosted control's visibility
 * and closing requests, and subscribes to Activated, Closed and SourceInitialized. Once the window
 * handle exists, SourceInitialized logs usage and creates a per-window idle statistics monitor
 * keyed by the hosted control's type. Hiding the hosted control closes the window, and if that
 * happens before Show has returned, the close waits until Show finishes. Closing disposes the
 * monitor, then the hosted control (synchronously and asynchronously), then the window, and
 * finally detaches the owner.
 */
using DentalConfig;
using DentalConfig.ApplicationMonitoring;
using DentalConfig.Utils;
using DentalConfig.Win32;
using EnumerableExtensions;
using System;
using System.ComponentModel;
using System.Security.RightsManagement;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace DentalGUIHelper
{
    /// <summary>
    /// Declares the named parts a template for this window may supply; every lookup in
    /// OnApplyTemplate and the hotkeys handlers checks for null, so a template may leave any of
    /// them out.
    /// </summary>
    [TemplatePart(Name = PART_TitleBar, Type = typeof(UIElement))]
    [TemplatePart(Name = PART_Close, Type = typeof(Button))]
    [TemplatePart(Name = PART_Restore, Type = typeof(Button))]
    [TemplatePart(Name = PART_Maximize, Type = typeof(Button))]
    [TemplatePart(Name = PART_Minimize, Type = typeof(Button))]
    [TemplatePart(Name = PART_MeatballMenu, Type = typeof(Button))]
    [TemplatePart(Name = PART_ShowMore, Type = typeof(ToggleButton))]
    [TemplatePart(Name = PART_OnlineHelp, Type = typeof(OnlineHelpButton))]
    [TemplatePart(Name = PART_HotKeysButton, Type = typeof(ToggleButton))]
    public class DentalToolWindowBase : DockableWindow
    {
        /// <summary>
        /// Part names shared by the TemplatePart attributes and the FindName/GetTemplateChild
        /// lookups, so both sides always use the same string.
        /// </summary>
        private const string PART_TitleBar = "PART_TitleBar";
        private const string PART_Close = "PART_Close";
        private const string PART_Restore = "PART_Restore";
        private const string PART_Maximize = "PART_Maximize";
        private const string PART_Minimize = "PART_Minimize";
        private const string PART_MeatballMenu = "PART_MeatballMenu";
        private const string PART_ShowMore = "PART_ShowMore";
        private const string PART_OnlineHelp = "PART_OnlineHelp";
        private const string PART_HotKeysButton = "PART_HotKeysButton";

        /// <summary>
        /// Cached in OnApplyTemplate only to give it a help keyword built from the hosted control's
        /// type.
        /// </summary>
        private OnlineHelpButton _onlineHelpButton;
        /// <summary>
        /// Created at most once, by CreateKeyPressedCommandAndInitializeKeyBindings; its non-null
        /// value is what stops Alt+F4 and Alt+Space from being bound a second time.
        /// </summary>
        private ICommand _KeyPressedCommand;
        /// <summary>
        /// Defaults: a 22-unit title bar, title bar and close button shown, meatball, show-more and
        /// hotkeys buttons hidden.
        /// </summary>
        public static readonly DependencyProperty TitlebarHeightProperty = DependencyProperty.Register("TitlebarHeight", typeof(int), typeof(DentalToolWindowBase), new PropertyMetadata(22));
        public static readonly DependencyProperty ShowTitleBarProperty = DependencyProperty.Register("ShowTitleBar", typeof(bool), typeof(DentalToolWindowBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register("ShowCloseButton", typeof(bool), typeof(DentalToolWindowBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowMeatballMenuButtonProperty = DependencyProperty.Register("ShowMeatballMenuButton", typeof(bool), typeof(DentalToolWindowBase), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowMoreContentButtonProperty = DependencyProperty.Register("ShowMoreContentButton", typeof(bool), typeof(DentalToolWindowBase), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowHotKeysButtonProperty = DependencyProperty.Register("ShowHotKeysButton", typeof(bool), typeof(DentalToolWindowBase), new PropertyMetadata(false));

        /// <summary>
        /// Ctrl+K binding created in OnApplyTemplate; the same instance is also added to the
        /// hotkeys popup, so the shortcut toggles the popup from either window, and it is removed
        /// from the popup again when the popup closes.
        /// </summary>
        protected KeyBinding hotKeysKeyBinding;
        /// <summary>
        /// The hotkeys popup while it is open; HotKeysListToolWindow_OnClosed sets it back to null,
        /// and several handlers use null to mean that no popup is open.
        /// </summary>
        protected DentalToolWindowBase hotKeysListToolWindow;
        protected ToggleButton _hotKeysButton;

        static DentalToolWindowBase()
        {
            // The default style key is only redirected to this type when the application resources
            // already hold a Style keyed by it, so this reads Application.Current the first time
            // the type is used.
            if (Application.Current.TryFindResource(typeof(DentalToolWindowBase)) is Style)
            {
                DefaultStyleKeyProperty.OverrideMetadata(typeof(DentalToolWindowBase), new FrameworkPropertyMetadata(typeof(DentalToolWindowBase)));
            }
        }

        /// <param name="title">This title represents the translation keyword, if translation is required</param>
        public DentalToolWindowBase(Window owner, FrameworkElement ctrlToHold, string title)
            : this(owner, ctrlToHold, title, null)
        {
            // The four-argument constructor has already subscribed this handler; removing before
            // adding leaves exactly one subscription, so the handler never runs twice.
            this.SourceInitialized -= DentalToolWindowBase_SourceInitialized;
            this.SourceInitialized += DentalToolWindowBase_SourceInitialized;
        }

        /// <summary>
        /// Translation keyword as passed in, kept apart from the translated Title so that
        /// automation names stay the same whatever the language.
        /// </summary>
        string _titleBeforeTranslation;
        public virtual string TitleBeforeTranslation
        {
            get { return _titleBeforeTranslation; }
        }

        /// <param name="title">This title represents the translation keyword, if translation is required</param>
        public DentalToolWindowBase(Window owner, FrameworkElement ctrlToHold, string title, string keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start)
            : base(owner, keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start)
        {
            // Stored before translation so TitleBeforeTranslation and the automation keyword see
            // the raw keyword.
            _titleBeforeTranslation = title;
            Title = ConfigBase.Translation[title];

            // Starts as a chrome-less, non-resizable window sized to its content; with NoResize,
            // OnApplyTemplate attaches MaximizeBehavior only if ResizeMode is changed before the
            // template is applied.
            WindowStyle = WindowStyle.None;
            WindowState = WindowState.Normal;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;

            // Baseline restored by OnRestoreClick; maximize and minimize only overwrite it while
            // the window is still Normal.
            SizeToContentInNormalState = SizeToContent;

            // Setting Control sets Content, which runs OnContentChanged; at this point no idle
            // monitor exists yet, so that update returns at once.
            Control = ctrlToHold;
            // Hiding the hosted control is how it asks this window to close; see
            // Control_IsVisibleChanged.
            Control.IsVisibleChanged += Control_IsVisibleChanged;
            try
            {
                // Session diagnostics only; any failure while building or recording the message is
                // swallowed so construction always continues.
                ErrorReporting.AddSessionEvent("DentalToolWindowConstructed(TitleKeyword=" + (title + (", Title=" + Title + ", ControlType=" + (ctrlToHold != null ? ctrlToHold.GetType().ToString() : " null") + ",  Keyword=" + keywordWindowPositionFile_if_ends_with_exclamation_mark_the_file_is_reacreated_on_program_start + ", Owner=" + (owner != null ? owner.Title : "null")) + ")"));
            }
            catch
            {

            }
            // Each handler is removed before it is added, so a subscription made elsewhere in the
            // constructor chain is not doubled.
            Activated -= DentalToolWindow_Activated;
            Activated += DentalToolWindow_Activated;
            Closed -= DentalToolWindow_Closed;
            Closed += DentalToolWindow_Closed;

            this.SourceInitialized -= DentalToolWindowBase_SourceInitialized;
            this.SourceInitialized += DentalToolWindowBase_SourceInitialized;

            // A control that raises RequestClosing closes the window straight through
            // CloseToolWindow, without the ConfirmClosing step that the close button uses.
            if ((ctrlToHold is IDentalToolWindowConfirmOrRequestClosing) == true)
            {
                ((IDentalToolWindowConfirmOrRequestClosing)ctrlToHold).RequestClosing += CloseToolWindow;
            }

            if (ConfigBase.ApplicationSettings.AutoStyleTextBlock)
            {
                // A resource reference, not a fixed brush, so the foreground follows later changes
                // to the "BlackBrush" resource.
                this.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "BlackBrush");
            }
        }

        protected override string SetAutomationNameToDefault_DefaultKeyword
        {
            get
            {
                // A blank keyword, such as the empty title given to the hotkeys popup, falls back
                // to KeywordWindowPosition so the automation name still tells windows apart.
                string typestr = string.IsNullOrWhiteSpace(TitleBeforeTranslation) ? KeywordWindowPosition : TitleBeforeTranslation;

                // For example, a DentalToolWindowBase titled "Tools" gives
                // "WelnodorWindowOfType_DentalToolWindowBase_Title_Tools".
                return $"WelnodorWindowOfType_{ GetType().Name}" + $"_Title_" + $"{typestr}";
            }
        }

        /// <summary>
        /// The idle monitor for statistics of this tool window.
        /// </summary>
        public ApplicationIdleMonitorForStatistics IdleMonitorForStatistics => _idleMonitorForStatistics;

        /// <summary>
        /// Creates the idle monitor for statistics. We need to do it at at late point
        /// in time when we still have a working window handle and via <see cref="DentalToolWindowBase.SourceInitialized"/> event
        /// or we do it from within Show() functions.
        /// </summary>
        private void CreateIdleMonitorForStatistics()
        {
            // Monitor under the "ToolWindow" category with the seconds-underscore-key-dot keyword
            // style; durations under one second are not emitted. Its suffix is set right after
            // from the hosted control.
            _idleMonitorForStatistics = new ApplicationIdleMonitorForStatistics(
                "ToolWindow", null, true, null, null
                )
            {
                KeywordStyle = StatisticsKeywordStyle.SecondsUnderscoreKeyDotToken,
                MinimumEmittedDuration = TimeSpan.FromSeconds(1),
            };
            // Gives the new monitor its suffix. After a re-creation the cached type still names
            // the old control, so the comparison there fails and the suffix is set for the new
            // one.
            UpdateIdleMonitorForStatisticsKey();
        }

        /// <summary>
        /// Updates the idle monitor for statistics key.
        /// </summary>
        /// <param name="oldContent">The old content.</param>
        /// <param name="newContent">The new content.</param>
        private void UpdateIdleMonitorForStatisticsKey(object oldContent, object newContent)
        {
            // Runs from OnContentChanged, which can fire before SourceInitialized has created a
            // monitor; content set that early is picked up later by the parameterless overload.
            if (_idleMonitorForStatistics == null)
                return;
            var frameworkElement = newContent as FrameworkElement;
            // Content that is not a FrameworkElement leaves the monitor and its cached type
            // unchanged.
            if (frameworkElement == null)
                return;
            var controlType = frameworkElement.GetType();
            // Same control type as already recorded: the key would not change, so the monitor is
            // kept.
            if (_idleMonitorForStatisticsControlType == controlType)
                return;
            // A type was already recorded, so the suffix is not changed in place; the monitor is
            // disposed and rebuilt. For example, swapping content of type A for type B disposes
            // the A monitor and creates a new one with suffix B.
            if (_idleMonitorForStatisticsControlType != null)
            {
                try
                {
                    // re-create the monitor since we cannot change the key
                    _idleMonitorForStatistics.Dispose();
                }
                catch
                {
                }
                // Recreation also sets the new suffix through the parameterless overload, so
                // nothing is left to do here.
                CreateIdleMonitorForStatistics();
                return;
            }
            // No type recorded yet, so the current monitor is keyed in place.
            UpdateIdleMonitorForStatisticsKey();
        }

        /// <summary>
        /// Updates the idle monitor for statistics key. We need to do it at at late point
        /// in time when we still have a working window handle and via <see cref="DentalToolWindowBase.SourceInitialized"/> event
        /// or we do it from within Show() functions.
        /// </summary>
        private void UpdateIdleMonitorForStatisticsKey()
        {
            // Read into a local once, so later checks and assignments use the same monitor
            // instance even if the field changes.
            var mon = _idleMonitorForStatistics;
            if (mon == null)
                return;
            try
            {
                var controlType = Control?.GetType();
                // When no control is hosted and no type is recorded, both are null and this
                // returns, so the KeywordWindowPosition suffix below is only applied when a
                // recorded control has gone away.
                if (controlType == _idleMonitorForStatisticsControlType)
                    return;
                if (controlType != null)
                {
                    // The suffix is the full type name of the hosted control, so each control type
                    // gets its own statistics key.
                    mon.StatisticsKeywordSuffix = controlType.ToString();
                    _idleMonitorForStatisticsControlType = controlType;
                }
                else
                {
                    mon.StatisticsKeywordSuffix = KeywordWindowPosition;
                    _idleMonitorForStatisticsControlType = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Type the current monitor is keyed for; null means not yet keyed by a control, and
        /// UpdateIdleMonitorForStatisticsKey(object, object) reads that as permission to re-key in
        /// place instead of recreating.
        /// </summary>
        private Type _idleMonitorForStatisticsControlType = null;
        private ApplicationIdleMonitorForStatistics _idleMonitorForStatistics;
        /// <summary>
        /// Sources the initialized event callback.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The E.</param>
        private void DentalToolWindowBase_SourceInitialized(object sender, EventArgs e)
        {
            // Stays null if setting the automation name fails, and is logged as such.
            string automationId = null;
            try
            {
                // The false argument is noted as skipping a further update; the returned id is
                // only used for the session log below.
                automationId = SetAutomationNameToDefault(false); // no need for another update
            }
            catch { }
            try
            {
                // Session event plus two usage counters, one per hosted control type and one per
                // position keyword; the monitor is created in the same try, so a logging failure
                // also leaves the window without one.
                var ctrlToHold = Control;
                ErrorReporting.AddSessionEvent("DentalToolWindowSourceInitialized(Title=" + Title + ", ControlType=" + (ctrlToHold != null ? ctrlToHold.GetType().ToString() : " null") + ",  Keyword=" + this.KeywordWindowPosition + ", AutomationTitle=\"" + automationId + "\")");
                if (ctrlToHold != null) { welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ToolWindowControl_" + (ctrlToHold != null ? ctrlToHold.GetType().ToString() : " null")); }
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("ToolWindowKeyword_" + this.KeywordWindowPosition);

                // Create an idle monitor for statistics per this tool-window instance.
                CreateIdleMonitorForStatistics();
            }
            catch { }

            // Without a title bar the window menu is turned off and Alt+F4 and Alt+Space are bound
            // and passed on to an owner window instead, so ShowTitleBar has to be set before the
            // source is initialized for this to take effect.
            if (ShowTitleBar == false)
            {

                NativeWindowHelpers.DisableWindowMenuInTitleBar(this);
                CreateKeyPressedCommandAndInitializeKeyBindings(this);
            }
        }

        /// <summary>
        /// Both bindings share one command; the handler works out which key was pressed from the
        /// keyboard state.
        /// </summary>
        protected void CreateKeyPressedCommandAndInitializeKeyBindings(UIElement obj)
        {
            if (obj == null) return;

            // The non-short-circuit & evaluates both sides, and the bindings are created only for
            // title-bar-less windows that do not have the command yet.
            if ((ShowTitleBar == false) & (_KeyPressedCommand == null))
            {
                _KeyPressedCommand = new RelayCommand(CommandBindingKeyPressedCommand_Executed);
                KeyBinding keyBinding1 = new KeyBinding(_KeyPressedCommand, Key.F4, ModifierKeys.Alt);
                obj.InputBindings.Add(keyBinding1);

                KeyBinding keyBinding2 = new KeyBinding(_KeyPressedCommand, Key.Space, ModifierKeys.Alt);
                obj.InputBindings.Add(keyBinding2);
            }
        }

        /// <summary>
        /// Passes Alt+F4 or Alt+Space on to the owner, or to the topmost owner when the
        /// PropagateMenuAndCloseHotkeyToRoot attached property is set. For example, with owner
        /// chain popup → A → B and the flag set, B receives the key; without it, A does.
        /// </summary>
        protected void CommandBindingKeyPressedCommand_Executed(object o)
        {
            Window windowToNotify = Owner;

            // Attached property read from this window.
            bool propagateToRoot = ToolWindowBehavior.GetPropagateMenuAndCloseHotkeyToRoot(this);


            if (windowToNotify != null && propagateToRoot == true)
            {
                while (windowToNotify.Owner != null)
                    windowToNotify = windowToNotify.Owner;
            }

            /* No window to notify? - Nothing to do */
            if (windowToNotify == null || !(windowToNotify is IHotkeyHandler)) return;

            // F4 is tested before Space, so if both are held only F4 is passed on.
            if (Keyboard.IsKeyDown(Key.F4))
            {
                (windowToNotify as IHotkeyHandler).HandleHotkey(this, Key.F4);
            }
            else if (Keyboard.IsKeyDown(Key.Space))
            {
                (windowToNotify as IHotkeyHandler).HandleHotkey(this, Key.Space);
            }

        }

        /// <summary>
        /// Only stores the value; nothing in this class reads it, so it is there for the template
        /// to bind to.
        /// </summary>
        public int TitlebarHeight
        {
            get { return (int)GetValue(TitlebarHeightProperty); }
            set { SetValue(TitlebarHeightProperty, value); }
        }

        /// <summary>
        /// Read in SourceInitialized and OnSourceInitialized, so changing it after the window
        /// handle exists does not add or remove the hotkey routing or the position check.
        /// </summary>
        public bool ShowTitleBar
        {
            get { return (bool)GetValue(ShowTitleBarProperty); }
            set { SetValue(ShowTitleBarProperty, value); }
        }

        /// <summary>
        /// Only stores the value for the template; this class does not read it.
        /// </summary>
        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        /// <summary>
        /// Only stores the value; nothing in this class reads it, so the template decides what it
        /// does.
        /// </summary>
        public bool ShowMeatballMenuButton
        {
            get { return (bool)GetValue(ShowMeatballMenuButtonProperty); }
            set { SetValue(ShowMeatballMenuButtonProperty, value); }
        }

        /// <summary>
        /// Optional action to be called when the meatball menu button is clicked.
        /// </summary>
        public Action<object> OnClickMeatBallMenuButton { get; set; }

        /// <summary>
        /// Only stores the value; nothing in this class reads it, so the template decides what it
        /// does.
        /// </summary>
        public bool ShowMoreContentButton
        {
            get { return (bool)GetValue(ShowMoreContentButtonProperty); }
            set { SetValue(ShowMoreContentButtonProperty, value); }
        }
        /// <summary>
        /// Optional action to be called when the tool-window is asked to show more content.
        /// </summary>
        public Action<object> OnClickShowMoreButton { get; set; }

        /// <summary>
        /// Looks up each optional template part and wires it. A missing part is skipped, so
        /// templates may leave any of them out.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName on the template looks the part up by name in this window's applied template
            // and returns null if it is not there.
            _onlineHelpButton = Template.FindName(PART_OnlineHelp, this) as OnlineHelpButton;

            if (Control != null
                && _onlineHelpButton != null)
            {
                // Help keyword is the hosted control's full type name plus ".OnlineHelp", for
                // example "MyApp.Views.ChartView.OnlineHelp".
                _onlineHelpButton.Keyword = Control.GetType().ToString() + ".OnlineHelp";
            }


            // The hotkeys button is only wired when the hosted control is a
            // UserControlWithIHotKeysButtonHost with at least one hotkey; otherwise it keeps
            // whatever state the template gives it.
            var HotKeysButton = GetTemplateChild(PART_HotKeysButton) as System.Windows.Controls.Primitives.ToggleButton;

            if (HotKeysButton != null)
            {
                UserControlWithIHotKeysButtonHost userControlWithIHotKeysButtonHost = Control as UserControlWithIHotKeysButtonHost;

                if (userControlWithIHotKeysButtonHost != null
                    && !userControlWithIHotKeysButtonHost.HotKeys.IsNullOrEmpty())
                {
                    // Shows the button while the control's HotKeysButtonEnabled is true and
                    // collapses it otherwise, through BooleanToVisibilityConverter.
                    var binding = new System.Windows.Data.Binding()
                    {
                        Path = new PropertyPath(nameof(userControlWithIHotKeysButtonHost.HotKeysButtonEnabled)),
                        Converter = new BooleanToVisibilityConverter(),
                        Source = userControlWithIHotKeysButtonHost,
                    };
                    HotKeysButton.SetBinding(VisibilityProperty, binding);

                    // Each handler is removed first so a second template application does not
                    // double it.
                    HotKeysButton.IsVisibleChanged -= HotKeysButton_IsVisibleChanged;
                    HotKeysButton.IsVisibleChanged += HotKeysButton_IsVisibleChanged;


                    HotKeysButton.Checked -= HotKeysButton_Checked;
                    HotKeysButton.Checked += HotKeysButton_Checked;

                    HotKeysButton.Unchecked -= HotKeysButton_Unchecked;
                    HotKeysButton.Unchecked += HotKeysButton_Unchecked;

                    // Ctrl+K toggles the button, and so the popup; the same binding object is
                    // later shared with the popup window.
                    hotKeysKeyBinding = new KeyBinding(new RelayCommand(ToggleHotkeysCommandBindingKeyPressedCommand_Executed), Key.K, ModifierKeys.Control);
                    InputBindings.Add(hotKeysKeyBinding);
                }
            }

            UIElement titleBar = GetTemplateChild(PART_TitleBar) as UIElement;
            if (titleBar != null)
            {
                // Mouse-down on the title bar drags the window; the mouse-up handler does nothing.
                titleBar.MouseDown += OnTitleBarMouseDown;
                titleBar.MouseUp += OnTitleBarMouseUp;
            }

            Button closeButton = Template.FindName(PART_Close, this) as Button;
            if (closeButton != null)
            {
                // Closing through the button goes through the control's confirmation step, if it
                // has one.
                closeButton.Click += OnCloseClick;
            }

            Button meatBallMenuButton = Template.FindName(PART_MeatballMenu, this) as Button;
            if (meatBallMenuButton != null)
            {
                meatBallMenuButton.Click += OnMeatBallMenuClick;
            }

            ToggleButton showMoreContentButton = Template.FindName(PART_ShowMore, this) as ToggleButton;
            if (showMoreContentButton != null)
            {
                showMoreContentButton.Click += OnShowMoreButtonClick;
            }

            // MaximizeBehavior is attached only to resizable windows; the constructor's NoResize
            // means this applies only if ResizeMode is changed before the template is applied.
            if (this.ResizeMode == ResizeMode.CanResize || this.ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                MaximizeBehavior.Attach(this);
            }

            Button restoreButton = Template.FindName(PART_Restore, this) as Button;
            Button maximizeButton = Template.FindName(PART_Maximize, this) as Button;
            Button minimizeButton = Template.FindName(PART_Minimize, this) as Button;


            // Two application settings decide which window-state buttons are shown. With neither
            // set, restore, maximize and minimize are all collapsed and disabled. With either set,
            // restore is wired, and each of maximize and minimize is wired or hidden by its own
            // setting.
            bool resizeWindowHasMinimizedButton = ConfigBase.ApplicationSettings.ResizableWindowsHaveMinimizeButtons;
            bool resizeWindowHasMaximizedButton = ConfigBase.ApplicationSettings.ResizableWindowsHaveMaximizeButtons;

            if (resizeWindowHasMinimizedButton == true || resizeWindowHasMaximizedButton == true)
            {
                if (restoreButton != null)
                {
                    restoreButton.Click += OnRestoreClick;
                }
                if (maximizeButton != null)
                {
                    if (resizeWindowHasMaximizedButton == true)
                    {
                        maximizeButton.Click += OnMaximizeClick;
                    }
                    else
                    {
                        // Collapsed and disabled together, so the button neither shows nor reacts
                        // to input.
                        maximizeButton.Visibility = Visibility.Collapsed;
                        maximizeButton.IsEnabled = false;
                    }
                }
                if (minimizeButton != null)
                {
                    if (resizeWindowHasMinimizedButton == true)
                    {
                        minimizeButton.Click += OnMinimizedClick;
                    }
                    else
                    {
                        minimizeButton.Visibility = Visibility.Collapsed;
                        minimizeButton.IsEnabled = false;
                    }
                }
            }
            else
            {
                // Neither setting is on, so none of the three window-state buttons is offered.
                if (restoreButton != null)
                {
                    restoreButton.Visibility = Visibility.Collapsed;
                    restoreButton.IsEnabled = false;
                }
                if (maximizeButton != null)
                {
                    maximizeButton.Visibility = Visibility.Collapsed;
                    maximizeButton.IsEnabled = false;
                }
                if (minimizeButton != null)
                {
                    minimizeButton.Visibility = Visibility.Collapsed;
                    minimizeButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Any visibility change of the button, for example when HotKeysButtonEnabled turns false,
        /// closes an open popup so it is not left open after its button is gone.
        /// </summary>
        protected void HotKeysButton_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (hotKeysListToolWindow != null &&
                hotKeysListToolWindow.IsVisible == true)
                hotKeysListToolWindow.Close();
        }

        /// <summary>
        /// Opens the hotkeys popup as another DentalToolWindowBase that holds a HotkeysGroupBox.
        /// The hosted control must implement IHotKeysButtonHost; otherwise checking the button does
        /// nothing.
        /// </summary>
        protected void HotKeysButton_Checked(object sender, RoutedEventArgs e)
        {
            IHotKeysButtonHost control = Control as IHotKeysButtonHost;

            
            if (control == null) return;

            var hotkeysGroupBox = new HotkeysGroupBox(control.HotKeys);
            hotkeysGroupBox.IsMovable = control.HotKeysPopupMovable;

            if (control.HotKeysButtonCustomContent != null)
            {
                // Optional extra content from the host is added with its own title; content that
                // is not a FrameworkElement reaches AddCustomContent as null.
                hotkeysGroupBox.AddCustomContent(control.HotKeysButtonCustomContent as FrameworkElement, control.HotKeysButtonCustomContentTitle);
            }

            // Empty title keyword, no title bar and a transparent window: the popup has no chrome
            // of its own and is placed outside the owner's top-right corner, shifted 8 units left.
            hotKeysListToolWindow = new DentalToolWindowBase(Window.GetWindow(this), hotkeysGroupBox, "");
            hotKeysListToolWindow.ShowTitleBar = false;
            hotKeysListToolWindow.AllowsTransparency = true;
            hotKeysListToolWindow.AnchorPositon = AnchorPositon.Right | AnchorPositon.Top | AnchorPositon.Outside;

            // Closing disposes the group box and Closed tears down the popup and unchecks the
            // button; see those handlers.
            hotKeysListToolWindow.Closing -= HotKeysListToolWindow_Closing;
            hotKeysListToolWindow.Closing += HotKeysListToolWindow_Closing;

            hotKeysListToolWindow.Closed -= HotKeysListToolWindow_OnClosed;
            hotKeysListToolWindow.Closed += HotKeysListToolWindow_OnClosed;


            var owner = Window.GetWindow(this);

            if (owner != null)
            {
                // The popup is moved along whenever the owning window moves; Closed removes this
                // subscription again.
                owner.LocationChanged -= HotKeysListToolWindow_OnLocationChanged;
                owner.LocationChanged += HotKeysListToolWindow_OnLocationChanged;
            }

            hotKeysListToolWindow.XOffset = -8;
            hotKeysListToolWindow.ResizeMode = ResizeMode.NoResize;
            hotKeysListToolWindow.SizeToContent = SizeToContent.WidthAndHeight;

            hotKeysListToolWindow.DockingAllowed = true;


            // Repositions once the popup has rendered and its content size is known.
            hotKeysListToolWindow.ContentRendered -= HotKeysListToolWindow_OnContentRendered;
            hotKeysListToolWindow.ContentRendered += HotKeysListToolWindow_OnContentRendered;
            
            hotKeysListToolWindow.UpdateAnchorFromWindowPosition(false);

            // Shares the Ctrl+K binding so the shortcut also closes the popup while it has focus.
            if (hotKeysKeyBinding != null)
                hotKeysListToolWindow.InputBindings.Add(hotKeysKeyBinding);

            hotKeysListToolWindow.Show();

            // Positions the popup right after showing it, before ContentRendered gives the final
            // size.
            HotKeysListToolWindow_OnLocationChanged(null, null);

        }

        protected void HotKeysButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Nothing to close when no popup is open, for example when OnClosed unchecks the
            // button after it has already cleared the field.
            if (hotKeysListToolWindow == null) return;
            // The popup is already in its Closing handlers, so calling Close again is skipped.
            if (hotKeysListToolWindow.IsClosingEventRunning) return;

            hotKeysListToolWindow.Close();
        }

        protected void HotKeysListToolWindow_Closing(object sender, CancelEventArgs e)
        {
            if (hotKeysListToolWindow != null)
            {
                // Unsubscribes itself, then disposes the HotkeysGroupBox the popup holds.
                hotKeysListToolWindow.Closing -= HotKeysListToolWindow_Closing;
                var content = (hotKeysListToolWindow.Content as HotkeysGroupBox);
                content?.Dispose();
            }
        }

        protected void HotKeysListToolWindow_OnClosed(object sender, EventArgs e)
        {
            if (hotKeysListToolWindow != null)
            {
                // Detaches every handler and the shared key binding from the closed popup and
                // clears its content.
                hotKeysListToolWindow.Closed -= HotKeysListToolWindow_OnClosed;
                hotKeysListToolWindow.ContentRendered -= HotKeysListToolWindow_OnContentRendered;

                if (hotKeysKeyBinding != null)
                    hotKeysListToolWindow.InputBindings.Remove(hotKeysKeyBinding);

                hotKeysListToolWindow.Content = null;
                // Cleared before the button is unchecked, so the Unchecked handler that follows
                // finds no popup and returns without calling Close on a closed window.
                hotKeysListToolWindow = null;

                var HotKeysButton = Template.FindName(PART_HotKeysButton, this) as ToggleButton;

                if (HotKeysButton != null)
                    HotKeysButton.IsChecked = false;

                var owner = Window.GetWindow(this);

                if (owner != null)
                {
                    // Stops following the owner's moves now that there is no popup to place.
                    owner.LocationChanged -= HotKeysListToolWindow_OnLocationChanged;
                }
            }
        }

        protected void HotKeysListToolWindow_OnContentRendered(object o, EventArgs sizeChangedEventArgs)
        {
            // Same placement as for an owner move, now that the rendered size is known.
            HotKeysListToolWindow_OnLocationChanged(this, null);
        }

        /// <summary>
        /// Recomputes the popup's anchor from where it is, then places it as a sticky child next to
        /// this window; does nothing when no popup is open.
        /// </summary>
        protected void HotKeysListToolWindow_OnLocationChanged(object sender, EventArgs e)
        {
            if (hotKeysListToolWindow != null)
            {


                hotKeysListToolWindow.UpdateAnchorFromWindowPosition(false);
                hotKeysListToolWindow.CalculateAndPositionAsStickyChildWindow();
            }
        }

        protected void ToggleHotkeysCommandBindingKeyPressedCommand_Executed(object o)
        {
            ToggleHotKeysButton();
        }

        /// <summary>
        /// Flips the hotkeys button when it is visible; an invisible button ignores Ctrl+K. An
        /// indeterminate (null) state stays null, true becomes false and false becomes true, which
        /// raises Checked or Unchecked and so opens or closes the popup.
        /// </summary>
        protected void ToggleHotKeysButton()
        {
            ToggleButton HotKeysButton = Template.FindName(PART_HotKeysButton, this) as ToggleButton;

            if (HotKeysButton != null)
            {
                if (HotKeysButton == null
                    || HotKeysButton.IsVisible == false)
                    return;

                HotKeysButton.IsChecked = HotKeysButton.IsChecked == null ? null : (bool?)!HotKeysButton.IsChecked;
            }
        }


        private void OnMeatBallMenuClick(object sender, RoutedEventArgs e)
        {
            // Raised only when a handler was assigned; otherwise the click does nothing.
            OnClickMeatBallMenuButton?.Invoke(sender);
        }

        private void OnShowMoreButtonClick(object sender, RoutedEventArgs e)
        {
            // Passes the clicked toggle button as the argument, and does nothing when no handler
            // was assigned.
            OnClickShowMoreButton?.Invoke(sender);
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // A control without the closing interface closes at once; one that has it may veto by
            // returning false from ConfirmClosing.
            IDentalToolWindowConfirmOrRequestClosing cctrl = Control as IDentalToolWindowConfirmOrRequestClosing;
            if ((cctrl == null) || ((cctrl != null) && (cctrl.ConfirmClosing())))
            {
                // When the control lacks the interface this passes null, so CloseToolWindow sets
                // no DialogResult.
                CloseToolWindow(cctrl as UIElement);
            }
        }

        private SizeToContent SizeToContentInNormalState { get; set; }
        private void OnRestoreClick(object sender, RoutedEventArgs e)
        {
            // Puts back the sizing saved before maximizing or minimizing, for example
            // WidthAndHeight, then returns to Normal.
            SizeToContent = SizeToContentInNormalState;
            WindowState = WindowState.Normal;
        }

        private void OnMaximizeClick(object sender, RoutedEventArgs e)
        {
            // Sizing is saved only when leaving Normal, so Maximized then Minimized still keeps
            // the original value and not Manual.
            if (WindowState == WindowState.Normal)
            {
                SizeToContentInNormalState = SizeToContent;
            }

            // A maximized window must not size to its content, so sizing is switched to Manual.
            SizeToContent = SizeToContent.Manual;
            WindowState = WindowState.Maximized;
        }

        private void OnMinimizedClick(object sender, RoutedEventArgs e)
        {
            // Same rule as maximize: only the Normal-state sizing is remembered.
            if (WindowState == WindowState.Normal)
            {
                SizeToContentInNormalState = SizeToContent;
            }
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Shows the tool window modally and returns the DialogResult that its control set on
        /// closing; OptionalCloseButtonWindow.ShowDialog itself returns nothing.
        /// </summary>
        public new bool? ShowDialog()
        {
            // Blocks until the window closes; DialogResult then holds whatever CloseToolWindow
            // set, or null.
            base.ShowDialog();
            return DialogResult;
        }

        /// <summary>
        /// Copies the control's DialogResult to the window when the sender provides one, then
        /// closes. WPF throws InvalidOperationException when DialogResult is set on a window not
        /// shown as a dialog, so for modeless windows the value is dropped and the close goes on.
        /// </summary>
        private void CloseToolWindow(UIElement sender)
        {
            IDentalToolWindowDialogResult result = sender as IDentalToolWindowDialogResult;
            if (result != null)
            {
                try
                {
                    DialogResult = result.DialogResult;
                }
                catch (InvalidOperationException)
                {
                }
            }
            this.Close();
        }

        // Mouse drag
        protected void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single left click drags; a double click, or any other button, does not start
            // DragMove.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 1)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Deliberately empty; attached in OnApplyTemplate alongside the mouse-down handler.
        /// </summary>
        protected void OnTitleBarMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Disposes the idle monitor and the hosted control, then marks the window disposed. Any
        /// failure is traced, and rethrown only under an attached debugger when it is not a
        /// cancellation-like exception; base.Dispose runs either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            if (disposing)
            {

                try
                {
                    if (_idleMonitorForStatistics != null)
                    {
                        try
                        {
                            _idleMonitorForStatistics.Dispose();
                        }
                        catch { }
                        _idleMonitorForStatistics = null;
                        _idleMonitorForStatisticsControlType = null;
                    }

                    (Control as IDisposable)?.Dispose();

                    // Content is kept for controls that are IAsyncDisposable, because
                    // DisposeAsyncCore still reaches them through Control, which reads Content.
                    if (Control is IAsyncDisposable == false)
                        Content = null;

                    // Reached only when nothing above threw, so IsDisposed stays false after a
                    // failed dispose.
                    IsDisposed = true;
                }
                catch (Exception ex)
                {
                    try
                    {
                        System.Diagnostics.Trace.WriteLine("DentalToolWindowBase Exception during Dispose: " + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                    }
                    catch { }

                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        if (!DentalConfig.Utils.ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex))
                            throw;
                    }
                }
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Awaits the hosted control's DisposeAsync when it has one, with the same
        /// trace-and-rethrow-under-debugger handling as Dispose, then always awaits the base.
        /// </summary>
        protected override async System.Threading.Tasks.ValueTask DisposeAsyncCore()
        {
            try
            {
                if (Control is IAsyncDisposable asyncDisposable)
                    await asyncDisposable.DisposeAsync();
            }
            catch (Exception ex)
            {
                try
                {
                    System.Diagnostics.Trace.WriteLine("DentalToolWindowBase Exception during Dispose: " + DentalConfig.Utils.ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                }
                catch { }

                if (System.Diagnostics.Debugger.IsAttached)
                {
                    if (!DentalConfig.Utils.ExceptionHelper.IsOperationCancelledExceptionOrSimilarCause(ex))
                        throw;
                }
            }
            await base.DisposeAsyncCore();

        }

        /// <summary>
        /// Settable from outside; inside this class it is only set by Dispose.
        /// </summary>
        public bool IsDisposed { get; set; }

        /// <summary>
        /// Set once in OnSourceInitialized when the content asks to run hidden; it then blocks
        /// Show, Activate and the Activated handler.
        /// </summary>
        private bool m_HiddenWindowInitialized;
        public bool HiddenWindowInitialized
        {
            get
            {
                return m_HiddenWindowInitialized;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Windows without a title bar, such as the hotkeys popup, turn off the position check;
            // set before the base call so the flag is already in place while the base handles
            // source initialization.
            IsCheckAndCorrectPositionIfNecessary = ShowTitleBar;

            base.OnSourceInitialized(e);

            // Content that implements DentalToolWindowAllowHiddenWindowExecutionInterface with
            // DentalToolWindowHideDuringExecution set keeps the window hidden from here on.
            if ((Content != null) && (Content is DentalToolWindowAllowHiddenWindowExecutionInterface) && ((Content as DentalToolWindowAllowHiddenWindowExecutionInterface).DentalToolWindowHideDuringExecution))
            {
                m_HiddenWindowInitialized = true;
                this.Visibility = Visibility.Hidden;
                this.Hide();
            }
        }

        /// <summary>
        /// Hides Window.Show through new, so the hidden-window rule applies only when called
        /// through a DentalToolWindowBase reference; a call through a Window reference goes to
        /// Window.Show directly.
        /// </summary>
        new public void Show()
        {
            if (m_HiddenWindowInitialized) return;
            base.Show();


            // From here on, hiding the control closes the window at once instead of marking a
            // pending close.
            this.showMethodDone = true;
            UpdateIdleMonitorForStatisticsKey();
            // The control was hidden while the window was still being shown; the close that was
            // held back then is carried out now.
            if (this.closePending == true)
                this.Close();
        }

        /// <summary>
        /// Like Show, hides Window.Activate only for calls through this type, and does nothing for
        /// a window kept hidden.
        /// </summary>
        new public void Activate()
        {
            if (m_HiddenWindowInitialized) return;
            base.Activate();
        }

        /// <summary>
        /// Async void handler that tears the window down after close: logs, disposes the statistics
        /// monitor, hides the control, runs Dispose then DisposeAsync, and finally clears Owner.
        /// </summary>
        private async void DentalToolWindow_Closed(object sender, System.EventArgs e)
        {
            // Captured before disposal, since Dispose may set Content to null.
            FrameworkElement control = Control;

            try
            {
                ErrorReporting.AddSessionEvent("DentalToolWindowClosed(Title=" + Title + ", ControlType=" + (control != null ? control.GetType().ToString() : " null") + ",  Keyword=" + this.KeywordWindowPosition + ")");
                try
                {
                    // Disposes still running statistics effort for the current window, so that memory is freed
                    UpdateIdleMonitorForStatisticsKey();
                    _idleMonitorForStatistics?.Dispose();
                    _idleMonitorForStatistics = null;
                }
                catch { }
            }
            catch { }


            if (control != null)
                try
                {
                    // Hiding the control after the window has closed; a failure here is reported
                    // but does not stop the disposal below.
                    control.Visibility = Visibility.Hidden;
                }
                catch (Exception ex)
                {
                    DentalConfig.ErrorReporting.HandleException(ex);
                }

            try
            {
                // Synchronous dispose first, so Content is cleared for ordinary controls, then the
                // async path for IAsyncDisposable controls, whose Content was kept.
                Dispose();
                await DisposeAsync();
            }
            catch (Exception ex)
            {
                DentalConfig.ErrorReporting.HandleException(ex);
            }


            try
            {
                // Owner is cleared only after the asynchronous disposal has finished; any failure
                // is ignored.
                Owner = null;
            }
            catch (Exception ex)
            {
            }
        }

        private void DentalToolWindow_Activated(object sender, System.EventArgs e)
        {
            // A window kept hidden leaves its control alone.
            if (m_HiddenWindowInitialized) return;
            // Copies the window's visibility onto the hosted control when the window is activated.
            if (Control != null)
                Control.Visibility = this.Visibility;

            UpdateIdleMonitorForStatisticsKey();
        }

        private bool showMethodDone = false;
        private bool closePending = false;

        /// <summary>
        /// Hiding or collapsing the hosted control, or having none at all, closes the window.
        /// Before Show has returned this only sets closePending, and Show performs the close. A
        /// close is not started while a Closing event is running.
        /// </summary>
        private void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = this.Control;

            if (element == null ||
                element.Visibility == Visibility.Hidden ||
                element.Visibility == Visibility.Collapsed)
            {
                try
                {
                    if (this.showMethodDone == false)
                    {
                        // Closing now would happen in the middle of Show, so the close is left for
                        // Show to carry out.
                        this.closePending = true;
                        return;
                    }

                    if (this.IsClosingEventRunning==false)
                        this.Close();
                }
                catch (Exception ex)
                {
                }
            }
            else
            {
                // The control became visible, so the statistics key follows it.
                UpdateIdleMonitorForStatisticsKey();
            }
        }

        /// <summary>
        /// Typed view of Content: content that is not a FrameworkElement reads as null, and setting
        /// it replaces Content.
        /// </summary>
        public FrameworkElement Control
        {
            get
            {
                return this.Content as FrameworkElement;
            }

            set
            {
                this.Content = value;
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // Base first, so Content already holds newContent when the statistics key is updated.
            base.OnContentChanged(oldContent, newContent);
            UpdateIdleMonitorForStatisticsKey(oldContent, newContent);
        }

        /// <summary>
        /// Unwraps a control that implements IHostedContent to the element it hosts; any other
        /// control is returned as it is, and null when nothing is hosted.
        /// </summary>
        public UIElement ControlContent
        {
            get
            {
                var hostedContentControl = Control as IHostedContent;

                if (hostedContentControl != null)
                {
                    return hostedContentControl.HostedContent;
                }
                return Control;
            }
        }

        /// <summary>
        /// Returns the open window found for the given control type and owner, or whatever UIHelper
        /// returns when none is found, not a bool as the name suggests.
        /// </summary>
        public static Window IsToolWindowOpen(Type type, DependencyObject owner)
        {
            return UIHelper.FindWindowForControl(type, owner);
        }

        /// <summary>
        /// Delegates to UIHelper with DentalToolWindowBase as the window type, so only tool windows
        /// of this class are considered.
        /// </summary>
        public static Window BringToolWindowToForegroundIfExistsAndReturn(Type ofThisType, DependencyObject owner)
        {
            return UIHelper.BringToolWindowToForegroundIfExistsAndReturn<DentalToolWindowBase>(ofThisType, owner);
        }

    }
}
