using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace DentalConfig.ApplicationMonitoring
{
    /// <summary>
    /// The ApplicationIdleMonitor will detect when a user is idle for a certain amount of time in the application.
    /// It puts in the SessionEvents of the crash error report log the events, when the user becomes idle and when the
    /// user becomes active again.
    /// 
    /// Additionally it can detect Logoff and Lock screens and add their events to the SessionEvents.
    /// </summary>
    public static class ApplicationIdleMonitor
    {
        /// <summary>
        /// Gets the activated state of the App. Returns null is unknown or not set.
        /// </summary>
        public static bool? AppActivated { get { return _AppActivated; } }
        /// <summary>
        /// Null until the first Activated or Deactivated event.
        /// </summary>
        private static bool? _AppActivated = null;

        /// <summary>
        /// The timer for the idle detection
        /// </summary>
        private static DispatcherTimer _IdleCheckTimer = null;

        /// <summary>
        /// The main window of the application
        /// </summary>
        private static Window _MainWindow = null;

        /// <summary>
        /// The current error reporting idle state
        /// </summary>
        private static bool? _ErrorReportingUserInputIdleActive = null;

        /// <summary>
        /// The error reporting idle state starttime.
        /// </summary>
        private static DateTime _ErrorReportingUserInputIdleActiveStartTime = DateTime.MinValue;

        /// <summary>
        /// The error reporting no idle state (unidle) starttime.
        /// </summary>
        private static DateTime _ErrorReportingUserInputUnidleActiveStartTime = DateTime.MinValue;

        /// <summary>
        /// Sums of the finished idle and unidle periods; the running period is added on reading.
        /// </summary>
        private static TimeSpan _IdleTimeOverall = TimeSpan.Zero;
        private static TimeSpan _UnidleTimeOverall = TimeSpan.Zero;

        /// <summary>
        /// Time the user has been idle since Initialize, including a running idle period.
        /// </summary>
        public static TimeSpan IdleTimeOverall
        {
            get
            {
                DateTime start = _ErrorReportingUserInputIdleActiveStartTime;
                return _IdleTimeOverall + (_ErrorReportingUserInputIdleActive == true && start > DateTime.MinValue ? DateTime.UtcNow - start : TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Time the user has been active since Initialize, including a running active period.
        /// </summary>
        public static TimeSpan UnidleTimeOverall
        {
            get
            {
                DateTime start = _ErrorReportingUserInputUnidleActiveStartTime;
                return _UnidleTimeOverall + (_ErrorReportingUserInputIdleActive != true && start > DateTime.MinValue ? DateTime.UtcNow - start : TimeSpan.Zero);
            }
        }

        /// <summary>
        /// The current active timer intervall in milliseconds used for idle time check.
        /// </summary>
        private static int? _IdleMonitorTimerIntervalMilliseconds = null;

        /// <summary>
        /// This prevents further queuing of an idle check while one is pending.
        /// </summary>
        private static bool _ForceUserTriggerIdleCheckSoonPending = false;

        /// <summary>
        /// Structure for GetLastInputInfo Call.
        /// </summary>
        private struct LASTINPUTINFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 cbSize;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwTime;

            public static readonly int SizeOf = Marshal.SizeOf(typeof(LASTINPUTINFO));
        }

        /// <summary>
        /// Caches the last input idle time to detect unset.
        /// </summary>
        private static uint? _LastUserInputIdleTimeInMilliseconds = null;

        /// <summary>
        /// DLL Import for GetLastInputInfo
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        /// <summary>
        /// Initializes the Idle monitor. You can trigger initialize only for certain applications (eg. Server Client, client-only applications). The initialize must be
        /// triggered from UI thread because it needs to there for idle detection. 
        /// </summary>
        public static void Initialize(Window MainWindow)
        {
            // A non-null _MainWindow is what the check methods treat as initialized.
            if (MainWindow == null || ConfigBase.HasHardShutdownStarted) return;

            _MainWindow = MainWindow;

            // The timer is created once; later calls only replace _MainWindow, while the timer
            // stays on the first window's dispatcher.
            if (_IdleCheckTimer == null && ConfigBase.ApplicationSettings.ErrorReportingAddUserIdleSessionEvents)
            {
                // While debugging 
                if (ConfigBase.ApplicationSettings.ApplicationIdleMonitorDisabledWithDebugger && System.Diagnostics.Debugger.IsAttached) return;

                // Interval is a tenth of the idle threshold, at least 1 s and at most the
                // configured timer interval. Example: threshold 300 s, timer setting 5 s gives
                // min(max(30, 1), 5) = 5 s.
                int IntervalSeconds = Math.Min(Math.Max(ConfigBase.ApplicationSettings.ErrorReportingAddUserIdleSessionEventAfterSeconds / 10, 1), ConfigBase.ApplicationSettings.ApplicationIdleMonitorTimerIntervalSeconds);
                // This return, like the debugger return above, also skips all system and app event
                // subscriptions below.
                if (IntervalSeconds <= 0) return;

                // Setup idle detection
                _IdleMonitorTimerIntervalMilliseconds = (IntervalSeconds) * 1000;
                // This constructor starts the timer at once. ApplicationIdle priority means ticks
                // run only when the dispatcher has nothing more urgent.
                _IdleCheckTimer = new DispatcherTimer(TimeSpan.FromSeconds(IntervalSeconds), DispatcherPriority.ApplicationIdle, new EventHandler(UserIdleCheckTimer), MainWindow.Dispatcher);

                // Set the start time for unidle session events
                _ErrorReportingUserInputUnidleActiveStartTime = DateTime.UtcNow;

            }

            // Uninitialize before initialize to avoid multiple adding of event handlers after multiple initialization 
            SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
            // Removing before adding keeps exactly one subscription per handler across repeated
            // Initialize calls.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);

            // Try to detect shutdown, windows lock screen, etc. 
            SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            SystemEvents.SessionEnded -= new SessionEndedEventHandler(SystemEvents_SessionEnded);
            SystemEvents.SessionEnded += new SessionEndedEventHandler(SystemEvents_SessionEnded);
            SystemEvents.SessionEnding -= new SessionEndingEventHandler(SystemEvents_SessionEnding);
            SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);

            // Detekt screen res settings changes
            SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            SystemEvents.DisplaySettingsChanging -= new EventHandler(SystemEvents_DisplaySettingsChanging);
            SystemEvents.DisplaySettingsChanging += new EventHandler(SystemEvents_DisplaySettingsChanging);


            // Track when the application goes to background or foreground.
            Application _App = Application.Current;
            // Without a WPF Application no focus tracking happens and AppActivated stays null.
            if (_App != null)
            {
                _App.Activated -= new EventHandler(App_Activated);
                _App.Activated += new EventHandler(App_Activated);
                _App.Deactivated -= new EventHandler(App_Deactivated);
                _App.Deactivated += new EventHandler(App_Deactivated);
            }
        }

        private static void SystemEvents_DisplaySettingsChanging(object sender, EventArgs e)
        {
            ErrorReporting.AddSessionEvent("SystemDisplaySettingsChanging");
        }

        private static void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            ErrorReporting.AddSessionEvent("SystemDisplaySettingsChanged");
        }

        /// <summary>
        /// Session ending only queues a detection and forces no state.
        /// </summary>
        private static void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            if (e != null)
            {
                ErrorReporting.AddSessionEvent($"SystemEventSessionEnding(Reason={e.Reason})");

                if (ConfigBase.ApplicationSettings.ErrorReportingAddUserIdleSessionEvents)
                {
                    ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
                }
            }
        }

        private static void SystemEvents_SessionEnded(object sender, SessionEndedEventArgs e)
        {
            if (e != null)
            {
                ErrorReporting.AddSessionEvent($"SystemEventSessionEnded(Reason={e.Reason})");

                if (ConfigBase.ApplicationSettings.ErrorReportingAddUserIdleSessionEvents)
                {
                    ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
                }
            }
        }

        private static void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e != null)
            {
                ErrorReporting.AddSessionEvent($"SystemEventSessionSwith(Reason={e.Reason})");

                if (ConfigBase.ApplicationSettings.ErrorReportingAddUserIdleSessionEvents)
                {
                    // Connect, remote control, unlock and lock queue a normal detection; every
                    // other reason forces idle.
                    if (e.Reason == SessionSwitchReason.ConsoleConnect ||
                        e.Reason == SessionSwitchReason.RemoteConnect ||
                        e.Reason == SessionSwitchReason.SessionRemoteControl ||
                        e.Reason == SessionSwitchReason.SessionUnlock ||
                        e.Reason == SessionSwitchReason.SessionLock)
                    {
                        ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
                    }
                    else
                    {
                        ApplicationIdleMonitor.ForceUserTriggerIdleCheckNow(null, true);
                    }
                }
            }
        }

        private static void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e != null)
            {
                ErrorReporting.AddSessionEvent($"SystemEventPowerModeChanged(Mode={e.Mode})");

                if (ConfigBase.ApplicationSettings.ErrorReportingAddUserIdleSessionEvents)
                {
                    ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
                }
            }
        }

        private static void App_Deactivated(object sender, EventArgs e)
        {
            try
            {
                if (ConfigBase.HasHardShutdownStarted) return;

                // Store the activation state for incident details.
                ApplicationIdleMonitor._AppActivated = false;

                ErrorReporting.AddSessionEvent("AppInBackground");

                // Forced idle is logged before the timer stops, so the background period is
                // recorded as idle.
                ApplicationIdleMonitor.ForceUserIdleNow();

                // Stop idle detection
                if (_IdleCheckTimer != null && _IdleCheckTimer.IsEnabled)
                    _IdleCheckTimer.Stop();
            }
            catch
            {
            }
        }

        private static void App_Activated(object sender, EventArgs e)
        {
            try
            {
                if (ConfigBase.HasHardShutdownStarted) return;

                // Start idle detection
                if (_IdleCheckTimer != null && !_IdleCheckTimer.IsEnabled) _IdleCheckTimer.Start();

                // Store the activation state for incident details.
                ApplicationIdleMonitor._AppActivated = true;

                ErrorReporting.AddSessionEvent("AppInForeground");

                // Only a detection is queued, not forced unidle, so returning to the foreground
                // without input keeps the idle state until input is seen.
                ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Calls the ForceUserTriggerIdleCheckNow in UI thread async.
        /// </summary>
        public static void ForceUserTriggerIdleCheckSoon()
        {
            // Initialized?
            if (_MainWindow == null || ConfigBase.HasHardShutdownStarted) return;

            // already pending? (not reset by timer)
            if (_ForceUserTriggerIdleCheckSoonPending) return;

            try
            {
                // Cleared only inside the queued action, so a burst of calls from system events
                // collapses into one check.
                _ForceUserTriggerIdleCheckSoonPending = true;
                // Normal priority runs ahead of the timer's ApplicationIdle ticks.
                _MainWindow.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // No custom settings here and no forced idle or unidle
                    ApplicationIdleMonitor.ForceUserTriggerIdleCheckNow();
                        
                    _ForceUserTriggerIdleCheckSoonPending = false;
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Timer tick method
        /// </summary>
        private static void UserIdleCheckTimer(object sender, EventArgs e)
        {

            // No custom settings here and no forced idle or unidle
            ApplicationIdleMonitor.ForceUserTriggerIdleCheckNow();

        }

        /// <summary>
        /// Forces triggering as user unidle. Works only in UI Thread.
        /// </summary>
        public static void ForceUserUnidleNow()
        {
            // An idle time of 0 goes with forced unidle and also starts a stopped timer.
            ApplicationIdleMonitor.ForceUserTriggerIdleCheckNow(0, false);
        }

        /// <summary>
        /// Forces triggering as user idle. Works only in UI Thread.
        /// </summary>
        public static void ForceUserIdleNow()
        {
            // Idle time is read from the API; if that fails the forced idle still applies and the
            // idle start is back-dated by 0.
            ApplicationIdleMonitor.ForceUserTriggerIdleCheckNow(null, true);
        }

        /// <summary>
        /// Triggers the check of idle or unidle.
        /// If unidle is forced, the timer gets started.
        /// </summary>
        public static void ForceUserTriggerIdleCheckNow()
        {
            ApplicationIdleMonitor.ForceUserTriggerIdleCheckNow(null, null);
        }

        /// <summary>
        /// Triggers the check of idle or unidle.
        /// If unidle is forced, the timer gets started.
        /// </summary>
        /// <param name="customUserInputIdleTimeInMillisecondsOrNullToUseAPI">Sets a custom user input idle time or use null to read from API.</param>
        /// <param name="forceIdleOrUnidle">True forces idle, false forces unidle, null detects the state.</param>
        public static void ForceUserTriggerIdleCheckNow(uint? customUserInputIdleTimeInMillisecondsOrNullToUseAPI, bool? forceIdleOrUnidle)
        {
            Window _MainWindow = ApplicationIdleMonitor._MainWindow;
            if (_MainWindow == null || ConfigBase.HasHardShutdownStarted) return;

            // Not on the UI thread: queue the check there
            if (_MainWindow.Dispatcher.CheckAccess() == false)
            {
                // The queued check runs with no custom idle time and no forced state; the
                // arguments of this call are not carried over.
                ApplicationIdleMonitor.ForceUserTriggerIdleCheckSoon();
                return;
            }

            // Get the idle time in all cases, even if it is unidling
            uint? LastIdleTime = _LastUserInputIdleTimeInMilliseconds;
            uint? CurrIdleTime = customUserInputIdleTimeInMillisecondsOrNullToUseAPI;
            // Stays null when the caller passes an idle time, on the first API read, or when the
            // API fails.
            bool? InputSinceLastCheck = null;
            if (CurrIdleTime == null)
            {
                // The cache is only updated from the API, never from a custom idle time.
                CurrIdleTime = ApplicationIdleMonitor.CurrentUserInputIdleTimeInMilliseconds;
                if (CurrIdleTime != null)
                {
                    if (LastIdleTime != null)
                    {
                        // An idle time that is equal or larger means no input since the last read.
                        // A drop means new input, but only if it is under 1073741823 ms; a larger
                        // drop leaves InputSinceLastCheck null, and the threshold checks below
                        // decide.
                        if (LastIdleTime.Value <= CurrIdleTime.Value)
                        {
                            // Idle time keeps growing -> still idling
                            InputSinceLastCheck = false;
                        }
                        else if ((LastIdleTime.Value - CurrIdleTime.Value) < 1073741823u)
                        {
                            // Curr is smaller than last idle time -> User action
                            InputSinceLastCheck = true;
                        }
                    }

                    // Store the last idle state
                    _LastUserInputIdleTimeInMilliseconds = CurrIdleTime;
                }
            }

            // No idle time and no forced state: nothing to check
            if (CurrIdleTime == null && forceIdleOrUnidle == null) return;

            // A minimized main window counts as idle
            if (forceIdleOrUnidle == null)
            {
                try
                {
                    // A minimized window counts as idle only when no state is forced, so forced
                    // unidle wins.
                    if (_MainWindow != null && _MainWindow.WindowState == WindowState.Minimized)
                    {
                        forceIdleOrUnidle = true;
                    }
                }
                catch { }
            }

            // Start if stopped and forced unidle
            if (forceIdleOrUnidle != null && forceIdleOrUnidle == false && _IdleCheckTimer != null && !(_IdleCheckTimer.IsEnabled)) _IdleCheckTimer.Start();

            // If unknown, detect from last cycle since ticks rarely reaches 0
            if (forceIdleOrUnidle == null && InputSinceLastCheck == true)
            {
                // Idle time dropped since last check => unidle
                forceIdleOrUnidle = false;
            }

            // Check for settings and apply force if not set by custom settings
            if (ConfigBase.ApplicationSettings.ErrorReportingAddUserIdleSessionEvents)
            {
                // Detect idle (if no custom state set, then set by current performance counter value)
                if ((forceIdleOrUnidle != null && forceIdleOrUnidle == true) || (long)CurrIdleTime.Value > (ConfigBase.ApplicationSettings.ErrorReportingAddUserIdleSessionEventAfterSeconds * 1000))
                {
                    // User idle detection
                    if (_ErrorReportingUserInputIdleActiveStartTime == DateTime.MinValue) _ErrorReportingUserInputIdleActiveStartTime = DateTime.UtcNow - TimeSpan.FromMilliseconds(CurrIdleTime ?? 0);
                    
                    // No idle currently set?
                    if (_ErrorReportingUserInputIdleActive != true)
                    {
                        // Unidle times was 
                        if (_ErrorReportingUserInputUnidleActiveStartTime > DateTime.MinValue)
                        {
                            // Only active periods of 1 s up to under 36000 s go into statistics;
                            // the session event is written either way.
                            double UnidleTotalSeconds = (DateTime.UtcNow - _ErrorReportingUserInputUnidleActiveStartTime).TotalSeconds;
                            // The active period ends where the idle period, back-dated to the last input, begins.
                            if (_ErrorReportingUserInputIdleActiveStartTime > _ErrorReportingUserInputUnidleActiveStartTime)
                                _UnidleTimeOverall += _ErrorReportingUserInputIdleActiveStartTime - _ErrorReportingUserInputUnidleActiveStartTime;
                            if (UnidleTotalSeconds >= 1.0 && UnidleTotalSeconds < 60.0 * 60.0 * 10)
                            {
                                ErrorReporting.RegisterStatisticEvent("AppTimeUnidle", (UInt32)Math.Round(UnidleTotalSeconds), false, false);
                            }

                            // Unlike the statistic above, this subtracts the current idle time, so
                            // the logged active time ends at the last input. Example: active start
                            // 600 s ago and idle for 300 s gives statistic 600 and
                            // "UnidleTime=300.00s".
                            ErrorReporting.AddSessionEvent($"UserInputIdleStarted(UnidleTime={(DateTime.UtcNow - _ErrorReportingUserInputUnidleActiveStartTime - TimeSpan.FromMilliseconds(ApplicationIdleMonitor.CurrentUserInputIdleTimeInMilliseconds ?? 0)).TotalSeconds.ToString("##0.00", System.Globalization.CultureInfo.InvariantCulture)}s)");
                        }
                        else
                            ErrorReporting.AddSessionEvent("UserInputIdleStarted");

                        // Apply new states
                        _ErrorReportingUserInputIdleActive = true;
                        // Idle time between the unidle limit, max(interval * 2, 1000) ms, and the
                        // idle threshold changes nothing. Example: interval 5 s, threshold 300 s:
                        // below 10000 ms becomes active, above 300000 ms becomes idle.
                        _ErrorReportingUserInputUnidleActiveStartTime = DateTime.MinValue;
                    }
                }

                // Detect unidle (if no custom state set, then set by current performance counter value)
                else if ((forceIdleOrUnidle != null && forceIdleOrUnidle == false) || (long)CurrIdleTime.Value < Math.Max((_IdleMonitorTimerIntervalMilliseconds ?? 10000) * 2, 1000))
                {
                    // User unidle detection
                    if (_ErrorReportingUserInputUnidleActiveStartTime == DateTime.MinValue) _ErrorReportingUserInputUnidleActiveStartTime = DateTime.UtcNow;

                    // No unidle currently set?
                    if (_ErrorReportingUserInputIdleActive == true)
                    {
                        // Idle times was 
                        if (_ErrorReportingUserInputIdleActiveStartTime > DateTime.MinValue)
                        {
                            double IdleTotalSeconds = (DateTime.UtcNow - _ErrorReportingUserInputIdleActiveStartTime).TotalSeconds;
                            _IdleTimeOverall += DateTime.UtcNow - _ErrorReportingUserInputIdleActiveStartTime;
                            // Only idle periods of 1 s up to under 1728000 s go into statistics.
                            // The idle start was back-dated by the idle time when idle was first
                            // seen. Example: threshold 300 s, first seen at 305 s idle, so the
                            // period includes those 305 s.
                            if (IdleTotalSeconds >= 1.0 && IdleTotalSeconds < 60.0 * 60.0 * 24 * 20)
                            {
                                ErrorReporting.RegisterStatisticEvent("AppTimeIdle", (UInt32)Math.Round(IdleTotalSeconds), false, false);
                            }
                            ErrorReporting.AddSessionEvent("UserInputIdleStopped(IdleTime=" + IdleTotalSeconds.ToString("##0.00", System.Globalization.CultureInfo.InvariantCulture) + "s)");
                        }
                        else
                            ErrorReporting.AddSessionEvent("UserInputIdleStopped");

                        // Apply new state
                        _ErrorReportingUserInputIdleActive = false;
                    }

                    // Reset on every unidle pass, so the next idle period back-dates from its own
                    // idle time.
                    _ErrorReportingUserInputIdleActiveStartTime = DateTime.MinValue;

                }


            }

        }


        /// <summary>
        /// Gets the current user input idle time.
        /// </summary>
        public static uint? CurrentUserInputIdleTimeInMilliseconds
        {
            get
            {
                return _GetTimeSinceLastInputInMillisecond();
            }
        }


        /// <summary>
        /// Gets the current timespan in milliseconds since last user input.
        /// </summary>
        /// <returns>Returns null if not detectable or no normalized value retrieved. 0 if a currently ongoing input is detected</returns>
        private static uint? _GetTimeSinceLastInputInMillisecond()
        {
            LASTINPUTINFO input = new LASTINPUTINFO();
            // GetLastInputInfo requires cbSize to hold the structure size before the call.
            input.cbSize = (UInt32)Marshal.SizeOf(input);
            input.dwTime = 0;

            // Cast to uint so the current tick is on the same wrapping 32-bit millisecond scale as
            // dwTime.
            uint lastInputRaw = (uint)Environment.TickCount;
            if (GetLastInputInfo(ref input))
            {
                uint lastInputTick = input.dwTime;
                // The tick is read before GetLastInputInfo, so input arriving in between can give
                // a dwTime at or past it; that counts as ongoing input and returns 0.
                if (lastInputTick >= lastInputRaw) return 0;
                return (lastInputRaw - lastInputTick);
            }
               
            // Couldn't determinate
            return null;
        }
    }
}
