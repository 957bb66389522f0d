/*
 * Static entry points that show the option-list message box and gather what the user picked. Each
 * Show overload fills in missing arguments and forwards until it reaches the overload that takes
 * an icon keyword followed by the selections and booleanSelection lists. That overload returns a
 * test handler's answer when one applies, re-runs itself on the application dispatcher when called
 * from another thread, or else builds the window and shows it modally.
 * MultiMessageBoxWithOptionsResult bundles the clicked button number, the single and multiple
 * selections, and the checkbox states.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using DentalConfig.Xml.Resource;

namespace DentalConfig
{
    public class MultiMessageBoxWithOptions
    {
        /// <summary>
        /// Signature of a replacement for the real dialog in test modes. The int it returns becomes
        /// the result's button number.
        /// </summary>
        public delegate int ShowHandler(string description, Window owner, object optionsSettings, List<string> selections, List<string> booleanSelection);
        public static ShowHandler CustomShowHandlerForUnitTests;
        public static ShowHandler CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode;
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections)
        {
            return Show<T>(description, null, optionsSettings, selections, new List<string>(), MessageBoxImage.None);
        }
        /// <summary>
        /// Passes an empty checkbox caption list, so the window creates no checkboxes and shows the
        /// option group box.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, params string[] selections)
        {
            return Show<T>(description, null, optionsSettings, new List<string>(), selections);
        }
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> booleanSelections, params string[] selections)
        {
            return Show<T>(description, null, optionsSettings, booleanSelections, selections);
        }
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> booleanSelections, params string[] selections)
        {
            return Show<T>(description, string.Empty, owner, optionsSettings, booleanSelections, selections);
        }
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, string iconKeyword, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> booleanSelections, params string[] selections)
        {
            List<string> selectionList = new List<string>(selections);
            // A trailing null in the button captions is dropped before showing. For example,
            // ["Ok", "Cancel", null] yields two buttons. The notice is shown only while a debugger
            // is attached.
            if (selectionList.Count > 0 && selectionList[selectionList.Count - 1] == null)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    SolverenMessageBox.Show("Developer, please fix your code (dont add null as last string)");
                }
                selectionList.RemoveAt(selectionList.Count - 1);  //fix legacy: remove item, because it was added as a fake item should be skipped before
            }
            return Show<T>(description, iconKeyword, owner, optionsSettings, selectionList, booleanSelections);
        }

        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings,
            List<string> selections, List<string> booleanSelection, MessageBoxImage icon = MessageBoxImage.None)
        {
            // Converts the MessageBoxImage into the keyword form the window uses to load its icon.
            return Show<T>(description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), owner, optionsSettings, selections, booleanSelection);
        }
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, string iconKeyword, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings,
            List<string> selections, List<string> booleanSelection)
        {
            // In unit-test mode, a registered handler answers instead of the window.
            // SelectedOption is then the settings' default value, SelectedOptions is the full
            // Options list and SelectedBooleans is null. With no handler registered, execution
            // falls through to the later checks.
            if (ConfigBase.ApplicationSettings.UnitTestMode)
            {
                if (CustomShowHandlerForUnitTests != null)
                {
                    return new MultiMessageBoxWithOptionsResult<T>(
                        CustomShowHandlerForUnitTests.Invoke(description, owner, optionsSettings, selections, booleanSelection),
                        optionsSettings.UseAsDefaultValue, optionsSettings.Options);
                }
            }
            if (ConfigBase.ApplicationSettings.ImplantPlanningWizardAutoTestSystemMode)
            {
                if (CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode != null)
                {
                    return new MultiMessageBoxWithOptionsResult<T>(

                        CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode.Invoke(description, owner, optionsSettings, selections, booleanSelection),
                        optionsSettings.UseAsDefaultValue, optionsSettings.Options);
                }
            }
            // AutoRun only logs the description and the button captions, one per line, and then
            // still goes on to show the dialog.
            if (ConfigBase.ApplicationSettings.AutoRun)
            {
                var sb = new System.Text.StringBuilder();
                selections.ForEach(s => sb.AppendLine(s));
                MessageBoxUtils.LogShowMsgBox("MultiMessageBoxWithOptions", true, description, sb.ToString());
            }
            // Called from a thread other than the application's, the method queues itself on the
            // application dispatcher and blocks until it returns, so the window is always created
            // on that dispatcher's thread. Test handlers above still run on the calling thread.
            if (System.Windows.Threading.Dispatcher.CurrentDispatcher != System.Windows.Application.Current.Dispatcher)
            {
                var operation = System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Func<string, string, Window, MultiMessageBoxOptionsSettings<T>, List<string>, List<string>, MultiMessageBoxWithOptionsResult<T>>(Show<T>), description, iconKeyword, owner, optionsSettings, selections, booleanSelection);
                operation.Wait();
                return (MultiMessageBoxWithOptionsResult<T>)operation.Result;
            }
            else
            {
                // EnsureVisibleOwner may replace owner through ref. If no owner is left, the
                // moveable window variant is used instead.
                SolverenMessageBox.EnsureVisibleOwner(ref owner);

                MultiMessageBoxWithOptionsWindow<T> win = null;
                if (owner == null)
                {
                    win = new MultiMessageBoxWithOptionsMoveableWindow<T>(null, description, iconKeyword, selections, optionsSettings, booleanSelection);
                }
                else
                {
                    win = new MultiMessageBoxWithOptionsWindow<T>(null, description, iconKeyword, selections, optionsSettings, booleanSelection);
                }
                win.Owner = owner;

                // ShowDialog blocks until the window closes. It runs inside a
                // TemporaryDisabledLock scope that is disposed right afterwards.
                using (new DentalGUIHelper.HourGlassHolder.TemporaryDisabledLock())
                {
                    win.ShowDialog();
                }

                // The window's public fields are read here after OnButtonClicked has filled them.
                // _selectedBooleans stays null when no checkbox captions were given.
                return new MultiMessageBoxWithOptionsResult<T>(win.Result, win.SelectedOption, win.SelectedOptions, win._selectedBooleans);
            }
        }
    }


    /// <summary>
    /// Outcome of one dialog. Result is the button number the window recorded. SelectedBooleans
    /// follows the order of the checkbox captions.
    /// </summary>
    public class MultiMessageBoxWithOptionsResult<T>
    {
        public int Result { get; set; }
        public T SelectedOption { get; set; }
        public List<T> SelectedOptions { get; set; }
        public List<bool> SelectedBooleans { get; set; }

        public MultiMessageBoxWithOptionsResult(int result, T selectedOption, List<T> selectedOptions, List<bool> selectedBooleans = null)
        {
            Result = result;
            SelectedOption = selectedOption;
            SelectedOptions = selectedOptions;
            SelectedBooleans = selectedBooleans;
        }
    }
}
