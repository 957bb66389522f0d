/*
 * Base WPF window that can block and grey out the system close command, keep itself hidden when
 * its parent is shown again, hide and restore itself with the main window's minimize state, track
 * whether it was shown modally, assign default UI Automation names, forward DPI changes and report
 * input and activation to the idle monitor. A single Win32 message hook, HwndSourceHook, serves
 * both the close-blocking and the keep-hidden features. AddHookIfRequired attaches it once a
 * window handle exists, first in OnSourceInitialized or later from a property setter. Static
 * events let other code watch each window of this type being initialized or shown. OnClosed
 * detaches the handlers subscribed in the constructor, and ClosedEventDone lets
 * CancelCloseOrReEmitClosingEventWhenDoWPFRedrawEventsActive ignore windows whose close is already
 * under way.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using ExtensionMethods;
using Microsoft.Win32;

namespace DentalConfig
{
    public class OptionalCloseButtonWindow : Window, System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Visibility saved just before the window is hidden because the main window was minimized.
        /// </summary>
        Visibility m_previousVisibility = Visibility.Collapsed;

        /// <summary>
        /// Guards the restore, so a main-window restore without an earlier saved minimize leaves
        /// Visibility alone.
        /// </summary>
        bool m_previousVisibilitySaved = false;
        
        /// <summary>
        /// null until OnClosed starts, false while it runs, true once it has finished, even if
        /// base.OnClosed threw.
        /// </summary>
        protected bool? m_ClosedEventDone = null;

        /// <summary>
        /// Raised from OnSourceInitialized after the automation name and hook are set up.
        /// </summary>
        public static event EventHandler? OnNewWindowInitialized;

        /// <summary>
        /// Raised by Show and ShowDialog just before the base call opens the window.
        /// </summary>
        public static event EventHandler? OnNewWindowShow;

       

        /// <summary>
        /// true after ShowDialog, false after Show; otherwise filled in OnSourceInitialized from
        /// IsModalCheckByReflection, which may also yield null.
        /// </summary>
        bool? _IsModal = null;

        /// <summary>
        /// When set, Show and ShowDialog use manual placement with Left and Top taken from this
        /// point, in WPF device-independent units.
        /// </summary>
        public Point? StartupLocationOrNullForDefault = null;

        /// <summary>
        /// While true, the hook swallows a show message sent because the parent is opening,
        /// provided this window is not visible.
        /// </summary>
        bool _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = false;

        /// <summary>
        /// Subscribes to the MainWindow that exists at construction; if there is none yet, minimize
        /// tracking never starts for this window. The static DisplaySettingsChanged subscription
        /// holds a reference to the window until OnClosed removes it.
        /// </summary>
        public OptionalCloseButtonWindow()
        {
            this.DpiChanged += OptionalCloseButtonWindow_DpiChanged;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            var main = Application.Current.MainWindow;
            if (main != null)
            {
                main.StateChanged += MainWindow_StateChanged;
            }

            if (ConfigBase.ApplicationSettings.AutoStyleTextBlock)
            {

                this.SetResourceReference(ForegroundProperty, "BlackBrush");  // overwritten by style if required
            }
        }

        /// <summary>
        /// Acts only on windows whose owner is set and is not the main window; unowned windows and
        /// those owned directly by the main window are left alone.
        /// </summary>
        private void MainWindow_StateChanged(object? sender, EventArgs e)
        {
            var main = Application.Current?.MainWindow;
            if (Owner != null && main != null && Owner != main)
            {
                if (main.WindowState == WindowState.Minimized)
                {
                    DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserIdleNow();
                    // Hidden goes through this type's Visibility setter and leaves the keep-hidden
                    // flag unchanged; restoring Visible below clears it.
                    m_previousVisibility = this.Visibility;
                    m_previousVisibilitySaved = true;
                    this.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (m_previousVisibilitySaved)
                    {
                        this.Visibility = m_previousVisibility;
                        m_previousVisibilitySaved = false;
                    }
                    DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
                }
            }
        }

        public bool? ClosedEventDone { get { return m_ClosedEventDone; } }

        /// <summary>
        /// Removes the static and main-window subscriptions so that the closed window is no longer
        /// referenced by them.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            m_ClosedEventDone = false;
            try
            {
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
                var main = Application.Current.MainWindow;
                if (main != null)
                {
                    main.StateChanged -= MainWindow_StateChanged;
                }

                base.OnClosed(e);

            }
            finally
            {
                m_ClosedEventDone = true;
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object? sender, EventArgs e)
        {
            Trace.WriteLine("SystemEvents_DisplaySettingsChanged");
        }


        /// <summary>
        /// Handler for the DpiChanged event, subscribed in the constructor; the OnDpiChanged
        /// override below calls the same helper.
        /// </summary>
        private void OptionalCloseButtonWindow_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            SolverenSystemHelper.OnDpiChanged(this, e.NewDpi);
        }

        /// <summary>
        /// The helper runs before the base implementation.
        /// </summary>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            SolverenSystemHelper.OnDpiChanged(this, newDpi);
            base.OnDpiChanged(oldDpi, newDpi);
            
        }

        /// <summary>
        /// False both for a window shown with Show and for one whose modal state could not be
        /// determined (null).
        /// </summary>
        public bool IsModal
        {
            get
            {
                return _IsModal == true;
            }
        }

        /// <summary>
        /// Hides the base ShowDialog and returns no DialogResult. Calls made through a plain Window
        /// reference reach the base method and skip this placement, the event and the modal flag. A
        /// fixed startup point takes priority over centring on the owner.
        /// </summary>
        public void ShowDialog()
        {
            _IsModal = true;

            if (StartupLocationOrNullForDefault != null)
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = StartupLocationOrNullForDefault.Value.X;
                this.Top = StartupLocationOrNullForDefault.Value.Y;
            }
            else if (this.Owner != null)
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // After loading, the centred position is clamped to the owner's top-left corner.
                this.Loaded += DialogCenterOwnerOptionalCloseButtonWindow_Loaded;
            }

            if (OnNewWindowShow != null)
            {
                OnNewWindowShow(this, new EventArgs());
            }

            DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
            base.ShowDialog();
        }

        /// <summary>
        /// Turning DisableCloseButton off lets Close go through, and it re-enables the system-menu
        /// close entry if that entry was greyed. DialogResult is only assigned when the window was
        /// shown modally. A value that is not a bool or null makes the cast throw, and the error is
        /// ignored, leaving DialogResult as it was.
        /// </summary>
        public virtual void CloseFromOutsideCodeBehind(object ? useThisResult)
        {
            if (DisableCloseButton)
            {
                // closing is blocked while the close button is disabled
                DisableCloseButton = false;
            }
            if (_IsModal == true)
            {
                if (useThisResult == null)
                {
                    this.DialogResult = null;
                }
                else
                {
                    try
                    {
                        this.DialogResult = (bool?)useThisResult;
                    }
                    catch
                    {
                        // not a nullable bool !
                    }
                }
            }
            Close();
        }

        /// <summary>
        /// Each axis is clamped independently. Example: with the owner at (100,50), a dialog
        /// centred to (80,60) moves to (100,60). A minimized dialog is not moved. A maximized one
        /// is only moved to the owner's screen.
        /// </summary>
        private void DialogCenterOwnerOptionalCloseButtonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Window? ownerWindow = this.Owner;
            if (ownerWindow != null)
            {
                if (WindowState == WindowState.Minimized)
                {
                    DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
                    return;
                }

                if (WindowState == WindowState.Maximized)
                {
                    DentalConfig.Utils.WPFScreen.SetWindowScreen(this, ownerWindow);
                    DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
                    return;
                }

                var ownerWindowActualPos = ownerWindow.ActualLeftTop();

                // keep the dialog from starting above or left of its owner
                Point dialogPosition = this.ActualLeftTop();
                bool changed = false;
                if (dialogPosition.Y < ownerWindowActualPos.Y)
                {
                    System.Diagnostics.Trace.WriteLine("DialogCenterOwnerOptionalCloseButtonWindow_Loaded fixing top");
                    dialogPosition.Y = ownerWindowActualPos.Y;
                    changed = true;
                }

                if (dialogPosition.X < ownerWindowActualPos.X)
                {
                    System.Diagnostics.Trace.WriteLine("DialogCenterOwnerOptionalCloseButtonWindow_Loaded fixing left");
                    dialogPosition.X = ownerWindowActualPos.X;
                    changed = true;
                }

                if (changed)
                {
                    this.SetActualLeftTop(dialogPosition.X, dialogPosition.Y, true, ownerWindow);
                }

                DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
            }
        }

        /// <summary>
        /// Setting true attaches the hook if a window handle already exists. Setting false leaves
        /// an attached hook in place; the hook then simply checks the flag.
        /// </summary>
        public bool KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored
        {
            get
            {
                return _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored;
            }
            set
            {
                _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = value;
                if (_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored)
                {
                    AddHookIfRequired();
                }
            }
        }

        /// <summary>
        /// Shortcut for Hide(false).
        /// </summary>
        public void Hide()
        {
            // Because false is passed, a plain Hide() clears the keep-hidden flag.
            Hide(false);
        }

        /// <summary>
        /// Stores the flag, then hides the window. The parameter shadows the property, so the
        /// assignment goes to the field.
        /// </summary>
        public void Hide(bool KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored)
        {
            _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored;
            base.Hide();
        }

        /// <summary>
        /// Hides the base property, so only assignments through this type clear the flag. Making
        /// the window Visible clears keep-hidden, so a later parent-opening message is no longer
        /// swallowed.
        /// </summary>
        new public Visibility Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                if (value == Visibility.Visible)
                {
                    _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = false;
                }
                base.Visibility = value;
            }
        }
        /// <summary>
        /// Same placement as ShowDialog but without clamping to the owner; it also marks the window
        /// non-modal. Calls through a Window reference bypass this method.
        /// </summary>
        public new void Show()
        {
            if (StartupLocationOrNullForDefault != null)
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = StartupLocationOrNullForDefault.Value.X;
                this.Top = StartupLocationOrNullForDefault.Value.Y;
            }

            _IsModal = false;
            if (OnNewWindowShow != null)
            {
                OnNewWindowShow(this, new EventArgs());
            }

            base.Show();
        }

        #region close the close button
        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        /// <summary>
        /// MF_BYCOMMAND makes EnableMenuItem treat the item argument as a command ID. MF_GRAYED
        /// disables and greys the entry, and MF_ENABLED restores it.
        /// </summary>
        const uint MF_BYCOMMAND = 0x00000000;
        const uint MF_ENABLED = 0x00000000;
        const uint MF_GRAYED = 0x00000001;

        /// <summary>
        /// System-menu command ID of the Close entry.
        /// </summary>
        const uint SC_CLOSE = 0xF060;


        /// <summary>
        /// Sent when a window is about to be shown or hidden.
        /// </summary>
        const int WM_SHOWWINDOW = 0x00000018;
        /// <summary>
        /// Sent to ask a window to close; it can be swallowed in the hook.
        /// </summary>
        const int WM_CLOSE = 0x0010; // 16

        bool m_DisableCloseButton = false;
        /// <summary>
        /// Once true, every WM_SHOWWINDOW reapplies the greyed or enabled state of the close entry.
        /// </summary>
        bool m_DisableCloseButtonUsedOnce = false;
        /// <summary>
        /// Set on activation or on the first show message. Until then, DisableCloseButton changes
        /// are only stored.
        /// </summary>
        bool m_ShowWindowCalled = false;
        bool m_HookAdded = false;

        /// <summary>
        /// After the window has been activated or shown, turning the flag on attaches the hook and
        /// greys the close entry; turning it off re-enables the entry if the hook is attached. Set
        /// before that point, the flag only takes effect through the hook attached in
        /// OnSourceInitialized, which then swallows WM_CLOSE.
        /// </summary>
        public bool DisableCloseButton
        {
            get
            {
                return m_DisableCloseButton;
            }
            set
            {
                if (m_DisableCloseButton != value)
                {
                    m_DisableCloseButton = value;
                    if (m_ShowWindowCalled)  // only applicable after main window has tobe showed
                    {
                        if (m_DisableCloseButton)
                        {
                            m_DisableCloseButtonUsedOnce = true;
                            AddHookIfRequired();
                        }
                        if (m_HookAdded && m_DisableCloseButtonUsedOnce)
                        {
                            var source = PresentationSource.FromVisual(this) as HwndSource;
                            if (source != null)
                            {
                                var sysMenuMain = GetSystemMenu(source.Handle, false); // close option for process main window
                                if (sysMenuMain != IntPtr.Zero)
                                {
                                    EnableMenuItem(sysMenuMain, SC_CLOSE, MF_BYCOMMAND | (m_DisableCloseButton ? MF_GRAYED : MF_ENABLED));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches at most once, only when one of the two features needs it, and only once an
        /// HwndSource exists. Before that, the call does nothing, and OnSourceInitialized or a
        /// later setter tries again.
        /// </summary>
        void AddHookIfRequired()
        {
            if (!m_HookAdded)
            {
                if (_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored || m_DisableCloseButton)
                {
                    try
                    {
                        var source = PresentationSource.FromVisual(this) as HwndSource;
                        if (source != null)
                        {
                            source.AddHook(new HwndSourceHook(HwndSourceHook));
                            m_HookAdded = true;
                        }
                    }
                    catch (Exception)
                    {
                        // mode maybe no show
                    }
                }
            }
        }

        /// <summary>
        /// A new delegate for the same method and instance compares equal to the one added, so
        /// RemoveHook finds it. The flag is cleared before removal.
        /// </summary>
        void RemoveHookIfNotRequiredAnyMore()
        {
            if (m_HookAdded && !_KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored && !m_DisableCloseButton)
            {
                try
                {
                    var source = PresentationSource.FromVisual(this) as HwndSource;
                    if (source != null)
                    {
                        m_HookAdded = false;
                        source.RemoveHook(new HwndSourceHook(HwndSourceHook));
                    }
                }
                catch (Exception)
                {
                    // mode maybe no show
                }
            }
        }

        /// <summary>
        /// Reads a private field of WPF's Window through reflection. It returns null if the field
        /// is missing or not a bool, or if reflection throws, and breaks into an attached debugger
        /// in that last case.
        /// </summary>
        public static bool? IsModalCheckByReflection(System.Windows.Window window)
        {
            // Fallback for windows that act modal without having been opened by ShowDialog()
            try
            {
                var ret = typeof(System.Windows.Window).GetField("_showingAsDialog", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(window) as bool?;
                if (ret == null)
                {
                    return null;
                }
                return ret;
            }
            catch
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
            return null;
        }


        /// <summary>
        /// Default automation name of the window, built from its type name and title.
        /// </summary>
        protected virtual string SetAutomationNameToDefault_DefaultKeyword
        {
            get
            {
                // Example: for a type FooWindow titled "My Title", this gives the fixed prefix
                // followed by "FooWindow_Title_My Title", which SetAutomationNameToDefault turns
                // into "..._My_Title".
                return "WelnodorWindowOfType_" + this.GetType().Name + "_Title_" + this.Title;
            }
        }
        /// <summary>
        /// An automation name that already exists is kept and returned unless
        /// forceOverwriteExisting is set. Otherwise the window's Name is used unchanged; if there
        /// is none, the default keyword is used with dots, plus signs, spaces, quotes and backticks
        /// replaced by underscores. Returns null after a caught exception.
        /// </summary>
        public virtual string ? SetAutomationNameToDefault(bool forceOverwriteExisting = false)
        {
            try
            {
                // this might be set in resources even before this event can be evaluated, so we might not overwrite this pre value
                var name_may_be_preset = AutomationProperties.GetName(this);
                if (string.IsNullOrWhiteSpace(name_may_be_preset) || (forceOverwriteExisting))
                {
                    // try if preset exists
                    if (!string.IsNullOrWhiteSpace(this.Name))
                    {
                        // use this
                        name_may_be_preset = this.Name;
                    }
                    else
                    {
                        name_may_be_preset = SetAutomationNameToDefault_DefaultKeyword;
                        if (string.IsNullOrWhiteSpace(name_may_be_preset))
                        {
                            // Reachable only if an override returns an empty keyword; the
                            // exception is caught below.
                            throw new ArgumentException("SetAutomationNameToDefault_DefaultKeyword=null");
                        }
                        // replace separators and quotes in the name
                        name_may_be_preset = name_may_be_preset.Replace(".", "_").Replace("+", "_").Replace(" ", "_").Replace("'", "_").Replace("´", "_").Replace("`", "_").Replace("\"", "_");
                    }
                    AutomationProperties.SetName(this, name_may_be_preset);
                }
                return name_may_be_preset;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"Warning: System.Windows.Automation.AutomationProperties.GetName crashed for WindowType={this.GetType().ToString()} with Title={this.Title} Exception: {ex.ToString()}");
                // The exception is rethrown only when BuildNumberDay is 0; otherwise it is only
                // traced, and null is returned.
                if (DentalConfig.BuildInfo.BuildNumberDay == 0)
                {
                    throw;
                }
            }
            return null;
        }

        /// <summary>
        /// From here on an HwndSource exists, so this is the first point where the hook can be
        /// attached. Reflection decides modality only if neither Show nor ShowDialog set it.
        /// Subscribers to OnNewWindowInitialized see the name and hook already in place.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            SetAutomationNameToDefault();

            if (_IsModal == null)
            {
                _IsModal = IsModalCheckByReflection(this);  // windows that act modal without the ShowDialog call
            }
            
            AddHookIfRequired();
            if (OnNewWindowInitialized != null)
            {
                OnNewWindowInitialized(this, new EventArgs());
            }           
        }
        #endregion close the close button

        /// <summary>
        /// Preview events tunnel from the window down before children handle them, so any press,
        /// move or key anywhere in it marks the user as active.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserUnidleNow();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserUnidleNow();
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserUnidleNow();
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// From now on, DisableCloseButton changes take effect on the system menu immediately.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            m_ShowWindowCalled = true;
            DentalConfig.ApplicationMonitoring.ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
            base.OnActivated(e);
        }


        /// <summary>
        /// Always returns zero. Setting handled stops WPF's default processing of that message.
        /// </summary>
        IntPtr HwndSourceHook (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_CLOSE: The WParam and LParam parameters are not used and must be null .
            if ((msg == WM_CLOSE) && m_DisableCloseButton)
            {
                // A swallowed WM_CLOSE never reaches default processing, so the close box and
                // Alt+F4 do not close the window.
                handled = true;
            }
            else if (msg == WM_SHOWWINDOW)
            {
                // https://learn.microsoft.com/en-us/windows/win32/winmsg/wm-showwindow
                // The WPARAM parameter specifies whether the window is being shown. If wParam is TRUE, the window is being shown. If wParam is FALSE, the window is being hidden. 
                // The LPARAM parameter specifies the status of the window being shown. If lParam is zero, the message was sent because of a call to the ShowWindow function; 
                // otherwise, lParam is one of the following values:
                // SW_PARENTCLOSING:            1      Parent window is closing.    
                // SW_PARENTOPENING:            3      Parent window is opening. 
                // SW_OTHERUNZOOM:              4      Window is being uncovered because a maximize window was restored or minimized. 
                // SW_OTHERZOOM:                2      Window is being covered by another window that has been maximized.    

                if ((KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored) && (lParam.ToInt64() == 3) &&
                    (wParam.ToInt64() != 0) && (Visibility != Visibility.Visible))
                {
                    // Requires keep-hidden set, a show (wParam nonzero) caused by the parent
                    // opening (lParam 3), and the window not currently visible.
                    handled = true;
                    return IntPtr.Zero; // keep the window hidden while the parent window is opening
                }

                // The system menu state is reapplied on every show or hide once the disable
                // feature has been used.
                if (m_DisableCloseButtonUsedOnce)
                {
                    var sysMenuMain2 = GetSystemMenu(hwnd, false); // close option for process main window
                    if (sysMenuMain2 != IntPtr.Zero)
                    {
                        EnableMenuItem(sysMenuMain2, SC_CLOSE, MF_BYCOMMAND | (m_DisableCloseButton ? MF_GRAYED : MF_ENABLED));
                    }
                }

                if (wParam.ToInt64() != 0) // window is being shown
                {
                    // A show for any other reason, such as a direct ShowWindow call with lParam 0,
                    // clears keep-hidden once the window has been shown before. Parent closing (1)
                    // or opening (3) keeps it.
                    if ((KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored) && (lParam.ToInt64() != 1) && (lParam.ToInt64() != 3) && (m_ShowWindowCalled))
                    {
                        _KeepHiddenIfWasHiddenWhenMainWindowVisibilityIsRestored = false;
                    }
                    m_ShowWindowCalled = true;
                }
            }
            return IntPtr.Zero;
        }

        /// <param name="e">Use ReEmitCloseWhichIsDangerousDueToPossibleDuplicateCloseCallsButMightSometimesFixWorkflows if you want to see it close still')</param>
        /// <param name="OnlyIfDoWPFRedrawEventsCountThatShallCancelWindowClosingEvents"></param>
        /// <param name="ReEmitCloseWhichIsDangerousDueToPossibleDuplicateCloseCallsButMightSometimesFixWorkflows"></param>
        /// <returns>return true, when e.Cancel = true , auto reemit close was done</returns>
        public bool CancelCloseOrReEmitClosingEventWhenDoWPFRedrawEventsActive(CancelEventArgs e, bool OnlyIfDoWPFRedrawEventsCountThatShallCancelWindowClosingEvents=true, bool ReEmitCloseWhichIsDangerousDueToPossibleDuplicateCloseCallsButMightSometimesFixWorkflows=false)
        {
            // Meant to be called from a Closing handler. It cancels the close while
            // VisualTreeConfigurator reports redraw events active and, by default, only when its
            // cancel flag is also set. It returns false and changes nothing if OnClosed has begun,
            // the close is already cancelled, a hard shutdown has started or an exception occurs.
            if (this.ClosedEventDone != null)
            {
                return false;
            }
            if (e.Cancel)
            {
                return false;
            }
            try
            {
                if (ConfigBase.HasHardShutdownStarted)
                {
                    return false;
                }
                if (VisualTreeConfigurator.DoWPFRedrawEventsActive)
                {
                    if ((!OnlyIfDoWPFRedrawEventsCountThatShallCancelWindowClosingEvents) || VisualTreeConfigurator.DoWPFRedrawEventsCountThatShallCancelWindowClosingEvents)
                    {
                        e.Cancel = true;
                        if (ReEmitCloseWhichIsDangerousDueToPossibleDuplicateCloseCallsButMightSometimesFixWorkflows)
                        {
                            // may cause duplicate close calls
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Close raises Closing again. If the same handler cancels and
                                // queues again while redraw is still active, closing keeps being
                                // retried at Input priority until it succeeds.
                                if (this.ClosedEventDone != null)
                                {
                                    return; // suppress duplicates
                                }
                                try
                                {
                                    if (ConfigBase.HasHardShutdownStarted)
                                    {
                                        return;
                                    }
                                    if (!this.IsLoaded)
                                    {
                                        return; // not visible anyway
                                    }
                                    this.Close();
                                }
                                catch (Exception)
                                {

                                }
                            
                            }), System.Windows.Threading.DispatcherPriority.Input);
                        }
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Creates a WindowInteropHelper on each read and is IntPtr.Zero before the native window
        /// exists; assignments are ignored. It satisfies IWin32Window, so WinForms APIs can take
        /// this window as owner.
        /// </summary>
        public IntPtr Handle { get => new System.Windows.Interop.WindowInteropHelper(this).Handle; private set { } }



    }
}
