/*
 * Routes every message box of the application through one Show method, which the shorter overloads
 * call with no owner. In unit test mode it throws instead of showing anything. Otherwise it logs
 * the call and records a session event, then falls back to the system MessageBox when WPF cannot
 * show a window. A call from another thread is re-run on the UI thread with a timeout. On the UI
 * thread it finds a visible owner through EnsureVisibleOwner, then either shows an OK-only box as
 * a notification or shows a modal SolverenMessageBoxWindow and returns its Result.
 */
using DentalGUIHelper;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DentalConfig
{
    /// <summary>
    /// The application's message box: shown in a SolverenMessageBoxWindow on the UI thread, as a
    /// system message box where there is none, as a notification where the settings ask for it,
    /// never in unit test mode.
    /// </summary>
    public static class SolverenMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            // Defaults: no owner, empty caption, an OK button and no icon.
            return Show(null, messageBoxText, "", MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return Show(null, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(null, messageBoxText, caption, button, icon);
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            if (ConfigBase.ApplicationSettings.UnitTestMode)
            {
                // This check comes before any logging or UI, so a test sees the caption and text
                // of the box as an exception.
                throw new UnitTestModeMessageBoxException(caption, messageBoxText);
            }

            if (ConfigBase.ApplicationSettings.AutoRun || ConfigBase.ApplicationSettings.LogMessageBoxesAndNotificationsToTrace)
            {
                MessageBoxUtils.LogShowMsgBox("SolverenMessageBox", true, caption, messageBoxText, button.ToString());
            }
            // Recorded for every box that gets past the test-mode check, including the ones that
            // end up as system boxes.
            ErrorReporting.AddSessionEvent("SolverenMessageBox.Show(\"" + messageBoxText + "\" [" + caption + "])");

            // Without an Application or a dispatcher, or once hard shutdown has started, no WPF
            // window is shown; null text and caption become "".
            if (Application.Current == null || Application.Current.Dispatcher == null || ConfigBase.HasHardShutdownStarted)
            {
                return MessageBox.Show(messageBoxText ?? "", caption ?? "", button, icon);
            }

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // The timeout depends on whether AsyncAwaitHelperBase tasks are running. A
                // negative value skips the UI thread and goes straight to the system box.
                var timeoutInSeconds = AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0
                    ? ConfigBase.ApplicationSettings.SolverenMessageBoxBackgroundThreadXamlWaitTimeoutInSecondsWithAsyncAwaitHelper
                    : ConfigBase.ApplicationSettings.SolverenMessageBoxBackgroundThreadXamlWaitTimeoutInSeconds;
                if (timeoutInSeconds >= 0)
                {
                    try
                    {
                        // Re-enters Show on the UI thread, where CheckAccess now passes. The token
                        // is never cancelled. ret is null when no answer came back within the
                        // timeout, and the nullable type tells that apart from a real answer.
                        var ret = Application.Current.Dispatcher.Invoke<MessageBoxResult?>(() => Show(null, messageBoxText, caption, button, icon),
                            DispatcherPriority.Send, new CancellationToken(false), TimeSpan.FromSeconds(timeoutInSeconds));
                        if (ret.HasValue)
                        {
                            return ret.Value;
                        }
                    }
                    catch (Exception e)
                    {
                        // The failure is reported, and then the system box below is shown instead.
                        ErrorReporting.HandleException(new InvalidOperationException("SolverenMessageBoxFromNonUIThread_" + messageBoxText + "_" + caption + "_InvokeCrash", e), true);
                    }
                }
                // the UI thread did not answer in time: the system box is shown from this thread
                return MessageBox.Show(messageBoxText ?? "", caption ?? "", button, icon);
            }

            // After this, owner is either a visible window or null.
            EnsureVisibleOwner(ref owner);

            // Only OK-only boxes become notifications; they return OK at once without waiting for
            // the user.
            if (ConfigBase.ApplicationSettings.ShowMessageBoxesWithOkOrYesButtonAsNotification && button == MessageBoxButton.OK)
            {
                ErrorReporting.AddSessionEvent("ShowMessageBoxesWithOkOrYesButtonAsNotification: " + messageBoxText + " [" + caption + "]");
                SolverenNotification.Show(messageBoxText, caption, icon, true);
                return MessageBoxResult.OK;
            }

            // With MessageBoxResult.None as the default answer, the first button becomes the
            // default. No extra content is given, and the status is None.
            var win = new SolverenMessageBoxWindow(messageBoxText, caption, button, icon, MessageBoxResult.None, MessageBoxOptions.None, null, null, SolverenMessageGroupBox.SolverenMessageGroupBoxStatus.None)
            {
                Owner = owner,
                // an ownerless box must not end up behind other windows
                Topmost = owner == null,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            };
            // The lock object lives exactly as long as the modal ShowDialog call and is disposed
            // when it returns, even if it throws.
            using (new HourGlassHolder.TemporaryDisabledLock())
            {
                win.ShowDialog();
            }
            // This is the cancelling answer preset by the window's constructor, unless a button
            // click replaced it.
            return win.Result;
        }

        /// <summary>
        /// A dialog's owner must be a shown window: an invisible or missing owner is replaced by
        /// the active window of the application, else its visible main window, else none.
        /// </summary>
        public static void EnsureVisibleOwner(ref Window win)
        {
            // A visible owner is kept as given.
            if (win != null && win.IsVisible)
            {
                return;
            }
            // Reset here so that an invisible owner is never returned.
            win = null;
            var application = Application.Current;
            // The window list is only read on the dispatcher's thread; anywhere else the result
            // stays null.
            if (application == null || !application.Dispatcher.CheckAccess())
            {
                return;
            }
            // An active, visible window is preferred over the main window.
            win = application.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w.IsVisible);
            if (win == null && application.MainWindow != null && application.MainWindow.IsVisible)
            {
                win = application.MainWindow;
            }
        }
    }
}
