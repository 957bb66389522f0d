/*
 * Shows a modal message dialog and returns the user's button choice; the dialog has a
 * data-templated first content area and a text second area. The full Show overload decides how to
 * display it: unit-test and auto-test modes hand the call to static delegate hooks or throw, and
 * trace logging is optional. With no WPF application or dispatcher, or once hard shutdown has
 * begun, it falls back to the plain MessageBox. Calls from a non-UI thread are marshalled to the
 * dispatcher and re-enter Show there. On the UI thread the owner is resolved, an OK-only dialog
 * may become a notification, and otherwise a SolverenMessageGroupBoxWindow is shown modally.
 */
using DentalGUIHelper;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DentalConfig
{
    public static class SolverenMessageGroupBox
    {
        public enum SolverenMessageGroupBoxStatus
        {
            None = 0,
            Neutral,
            Negative,
            Positive,
        }

        /// <summary>
        /// Hooks receive content2 as the message text and title as the caption; the data template
        /// and its data are not passed to them.
        /// </summary>
        public delegate MessageBoxResult ShowHandler(Window owner, string messageBoxText, string caption, string iconKeyword, MessageBoxButton button, MessageBoxResult defaultResult, MessageBoxOptions options);

        /// <summary>
        /// When UnitTestMode is set, this hook answers every Show call; if it is null, Show throws
        /// UnitTestModeMessageBoxException instead of opening any window.
        /// </summary>
        public static ShowHandler CustomShowHandlerForUnitTests;
        /// <summary>
        /// Consulted only when ImplantPlanningWizardAutoTestSystemMode is set; if it is null, the
        /// normal display path continues.
        /// </summary>
        public static ShowHandler CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode;

        public static MessageBoxResult Show(string title, System.Windows.DataTemplate dataTemplateContent1, object dataForContent1, string content2, Window owner = null, SolverenMessageGroupBoxStatus status = SolverenMessageGroupBoxStatus.None, SolverenMessageBoxSetting setting = null)
        {
            // Convenience overload that fixes the button to OK and the icon keyword to empty.
            return Show(title, dataTemplateContent1, dataForContent1, content2, MessageBoxButton.OK, "", owner, status, setting);
        }

        public static MessageBoxResult Show(string title, System.Windows.DataTemplate dataTemplateContent1, object dataForContent1, string content2, MessageBoxButton button, string iconKeyword, Window owner = null, SolverenMessageGroupBoxStatus status = SolverenMessageGroupBoxStatus.None, SolverenMessageBoxSetting setting = null)
        {
            if (ConfigBase.ApplicationSettings.UnitTestMode)
            {
                if (CustomShowHandlerForUnitTests != null)
                {
                    // The hook always receives OK as the button and default result, whatever
                    // button the caller asked for.
                    return CustomShowHandlerForUnitTests(owner, content2, title, "", MessageBoxButton.OK, MessageBoxResult.OK, MessageBoxOptions.None);
                }
                throw new UnitTestModeMessageBoxException(title, content2);
            }

            if (ConfigBase.ApplicationSettings.ImplantPlanningWizardAutoTestSystemMode && CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode != null)
            {
                return CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode(owner, content2, title, "", MessageBoxButton.OK, MessageBoxResult.OK, MessageBoxOptions.None);
            }

            if (ConfigBase.ApplicationSettings.AutoRun || ConfigBase.ApplicationSettings.LogMessageBoxesAndNotificationsToTrace)
            {
                // Logging does not end the call; execution continues to the display steps below.
                MessageBoxUtils.LogShowMsgBox("SolverenMessageGroupBox", true, title, content2, MessageBoxButton.OK.ToString());
            }

            if (Application.Current == null
                || Application.Current.Dispatcher == null
                || ConfigBase.HasHardShutdownStarted
            )
            {
                if (title == null)
                {
                    title = "";
                }
                // This fallback shows only content2 in a plain MessageBox, so the templated
                // content is not displayed and the icon keyword is empty.
                return MessageBox.Show(content2, title, button, SolverenMessageBoxWindow.IconKeywordToMessageBoxImage(""), MessageBoxResult.OK, MessageBoxOptions.None);
            }

            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // While async helper tasks are running, a separate timeout setting and Normal
                // priority are used; otherwise Send priority runs the call ahead of other queued
                // dispatcher work.
                bool totalAsyncTasksRunningHigherZero = AsyncAwaitHelperBase.TotalAsyncTasksRunning > 0;

                var backgroundThreadXamlWaitTimeoutInSeconds = totalAsyncTasksRunningHigherZero ?
                    ConfigBase.ApplicationSettings.SolverenMessageBoxBackgroundThreadXamlWaitTimeoutInSecondsWithAsyncAwaitHelper :
                    ConfigBase.ApplicationSettings.SolverenMessageBoxBackgroundThreadXamlWaitTimeoutInSeconds;

                // A negative timeout skips marshalling entirely and goes straight to the error
                // report and plain MessageBox below.
                if (backgroundThreadXamlWaitTimeoutInSeconds >= 0)
                {
                    try
                    {
                        var ret = Application.Current.Dispatcher.Invoke<MessageBoxResult?>(() =>
                        {
                            try
                            {
                                // Re-entering Show on the UI thread passes a null owner and a null
                                // setting, so the owner is resolved there by EnsureVisibleOwner.
                                return Show(title, dataTemplateContent1, dataForContent1, content2, button, iconKeyword, null, status, null);
                            }
                            catch (Exception e)
                            {
                                ErrorReporting.HandleException(new InvalidOperationException("SolverenMessageGroupBoxFromNonUIThread_" + content2 + "_" + title + "_InvokeMethodCrash", e), true);
                                // A null result makes the outer code fall through to the fallback
                                // path.
                                return null;
                            }
                        }, totalAsyncTasksRunningHigherZero ? DispatcherPriority.Normal : DispatcherPriority.Send, new CancellationToken(false), TimeSpan.FromSeconds(backgroundThreadXamlWaitTimeoutInSeconds));

                        // Only a real result is returned here; a null from the lambda or an
                        // exception caught below leads to the error report and the plain
                        // MessageBox.
                        if (ret.HasValue)
                        {
                            return ret.Value;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorReporting.HandleException(new InvalidOperationException("SolverenMessageGroupBoxFromNonUIThread_" + content2 + "_" + title + "_InvokeCrash", e), true);
                    }
                }

                // Reached whenever marshalling gave no result. The failure is reported, then a
                // plain MessageBox is still shown from the calling thread, this time with the
                // requested icon.
                ErrorReporting.HandleException(new InvalidOperationException("SolverenMessageGroupBoxFromNonUIThread_" + content2 + "_" + title), true);
                if (title == null)
                {
                    title = "";
                }
                return MessageBox.Show(content2, title, button, SolverenMessageBoxWindow.IconKeywordToMessageBoxImage(iconKeyword), MessageBoxResult.OK, MessageBoxOptions.None);
            }

            EnsureVisibleOwner(ref owner);

            // Only an OK-only dialog is shown as a notification, which returns OK.
            if (ConfigBase.ApplicationSettings.ShowMessageBoxesWithOkOrYesButtonAsNotification && button == MessageBoxButton.OK)
            {
                ErrorReporting.AddSessionEvent("ShowMessageGroupBoxesWithOkOrYesButtonAsNotification: " + content2 + " [" + title + "]");
                SolverenNotification.Show(content2, title, true);
                return MessageBoxResult.OK;
            }

            // With no owner, Topmost keeps the dialog above other windows.
            bool topmost = owner == null;

            var win = new SolverenMessageGroupBoxWindow(content2, title, iconKeyword, button, MessageBoxResult.OK, MessageBoxOptions.None, dataTemplateContent1, dataForContent1, status, setting)
            {
                Owner = owner,
                                
                Topmost = topmost,
            };

            // The hourglass lock is held only while the modal dialog is open, and disposal
            // releases it even if ShowDialog throws.
            using (new HourGlassHolder.TemporaryDisabledLock())
            {
                win.ShowDialog();
            }

            // Result is read only after ShowDialog returns, once the window has closed.
            return win.Result;
        }

        public static void EnsureVisibleOwner(ref Window win)
        {
            // Passes the work to SolverenMessageBox, so both dialog kinds resolve their owner the
            // same way; through the ref parameter the caller's owner may be replaced.
            SolverenMessageBox.EnsureVisibleOwner(ref win);
        }
    }
}
