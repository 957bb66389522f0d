/*
 * Opens the same options message box as MultiMessageBoxWithOptions but always in the draggable
 * window, with an optional start position. The overloads fill in a null title, a None icon or an
 * empty choice list and lead into one core method that takes an icon keyword, a choice list and a
 * start point. That method answers through the unit test hook if test mode is on, logs if asked,
 * re-runs itself on the application dispatcher when called from another thread, then shows the
 * window modally and wraps its result. It has its own static unit test hook, has no auto-test hook
 * and no checkbox texts, so SelectedBooleans is always null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace DentalConfig
{
    public class MultiMessageBoxWithOptionsMoveable
    {
        /// <summary>
        /// Test hook signature; it receives the start point instead of checkbox texts, and its int
        /// return becomes Result.
        /// </summary>
        public delegate int ShowHandler(string description, Window owner, object optionsSettings, List<string> selections, Point? StartupLocationOrNullForDefault);

        /// <summary>
        /// Read only in UnitTestMode; when null there, the call throws
        /// UnitTestModeMessageBoxException.
        /// </summary>
        public static ShowHandler CustomShowHandlerForUnitTests;

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections)
        {
            // Goes through the overload taking owner, icon, list and point, with no owner and no
            // start point.
            return Show(description, null, optionsSettings, MessageBoxImage.None, selections, null);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, params string[] selections)
        {
            // Goes through the params chain, which is where a trailing null is stripped.
            return Show(description, null, optionsSettings, MessageBoxImage.None, selections);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, MessageBoxImage icon, params string[] selections)
        {
            return Show(description, null, optionsSettings, icon, selections);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string title, string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, MessageBoxImage icon, params string[] selections)
        {
            return Show(title, description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), owner, optionsSettings, selections);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string title, string description, string iconKeyword, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, params string[] selections)
        {
            // Null is turned into an empty array, so the overloads that pass (string[])null
            // produce a box with no choices instead of failing.
            List<string> workingSelections = new List<string>(selections ?? new string[0]);
            // check for debugging errors due to wrong parameter selections ending with null (params)
            if (workingSelections.Count > 0 && workingSelections[workingSelections.Count - 1] == null)
            {
                // Drops one trailing null only, e.g. "OK", null becomes just "OK"; the hint is
                // shown only with a debugger attached.
                if (Debugger.IsAttached)
                    SolverenMessageBox.Show("Developer, please fix your code (dont add null as last string)");

                workingSelections.RemoveAt(workingSelections.Count - 1);
            }

            return Show(title, description, iconKeyword, owner, optionsSettings, workingSelections, null);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, MessageBoxImage icon, params string[] selections)
        {
            return Show(null, description, owner, optionsSettings, icon, selections);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, MessageBoxImage icon)
        {
            // The cast picks the params overload and hands it null, which is later turned into an
            // empty choice list.
            return Show(description, null, optionsSettings, icon, (string[])null);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings)
        {
            return Show(description, null, optionsSettings, MessageBoxImage.None, (string[])null);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string title, string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, MessageBoxImage icon, List<string> selections, Point? StartupLocationOrNullForDefault)
        {
            return Show(title, description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), owner, optionsSettings, selections, StartupLocationOrNullForDefault);
        }

        /// <summary>
        /// verwendet den MultiMessageBoxMoveable.
        /// </summary>
        /// <param name="StartupLocationOrNullForDefault">Starposition nachdem der Owner bestimmt wurde.</param>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string title, string description, string iconKeyword, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections, Point? StartupLocationOrNullForDefault)
        {
            // As with the other options box, the test hook wins before any logging or window work.
            if (ConfigBase.ApplicationSettings.UnitTestMode)
            {
                if (CustomShowHandlerForUnitTests != null)
                {
                    var tmpValue = CustomShowHandlerForUnitTests(description, owner, optionsSettings, selections, StartupLocationOrNullForDefault);
                    // Result comes from the hook, while SelectedOption and SelectedOptions are
                    // taken from the settings' UseAsDefaultValue and Options.
                    return new MultiMessageBoxWithOptionsResult<T>(tmpValue, optionsSettings.UseAsDefaultValue, optionsSettings.Options, null);
                }
                else
                {
                    throw new UnitTestModeMessageBoxException(title, description);
                }
            }

            if (ConfigBase.ApplicationSettings.AutoRun || ConfigBase.ApplicationSettings.LogMessageBoxesAndNotificationsToTrace)
            {
                var sb = new StringBuilder();
                // One log line per choice.
                selections.ForEach(s => sb.AppendLine(s));
                MessageBoxUtils.LogShowMsgBox("MultiMessageBoxWithOptionsMoveable", true, description, sb.ToString());
            }

            // Off the UI thread the call is queued on the application dispatcher through the
            // overload taking a MessageBoxImage, which converts the keyword back, and the caller
            // blocks on Wait until that call has returned.
            if (!Dispatcher.CurrentDispatcher.Equals(Application.Current.Dispatcher))
            {
                var operation = Application.Current.Dispatcher.BeginInvoke(new Func<string, Window, MultiMessageBoxOptionsSettings<T>, MessageBoxImage, List<string>, Point?, MultiMessageBoxWithOptionsResult<T>>(Show), description, owner, optionsSettings, SolverenMessageBoxWindow.IconKeywordToMessageBoxImage(iconKeyword), selections, StartupLocationOrNullForDefault);
                operation.Wait();
                return (MultiMessageBoxWithOptionsResult<T>)operation.Result;
            }

            SolverenMessageBox.EnsureVisibleOwner(ref owner);

            // Always the moveable window, whether or not EnsureVisibleOwner found an owner; five
            // arguments select the constructor without checkbox texts.
            MultiMessageBoxWithOptionsMoveableWindow<T> window = new MultiMessageBoxWithOptionsMoveableWindow<T>(title, description, iconKeyword, selections, optionsSettings);
            // Set before ShowDialog so the window has it when it first positions itself after the
            // owner is known.
            window.StartupLocationOrNullForDefault = StartupLocationOrNullForDefault;

            window.Owner = owner;
            window.ShowDialog();
            return new MultiMessageBoxWithOptionsResult<T>(window.Result, window.SelectedOption, window.SelectedOptions, null);
        }

        /// <summary>
        /// Adds a null title and forwards to the overload taking title and MessageBoxImage.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, MessageBoxImage icon, List<string> selections, Point? StartupLocationOrNullForDefault)
        {
            return Show(null, description, owner, optionsSettings, icon, selections, StartupLocationOrNullForDefault);
        }
    }
}
