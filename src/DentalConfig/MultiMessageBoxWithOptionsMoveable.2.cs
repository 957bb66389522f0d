/*
 * Static entry point that shows a movable multi-choice message box with options and returns the
 * outcome together with the selected option or options. Most overloads only fill in defaults (no
 * title, no owner, no icon, no start location). They funnel into the overload taking an icon
 * keyword and a selection list, some by way of the params-array overload that cleans the array.
 * That final overload answers from a test hook in unit-test mode and logs the text in auto-run
 * mode. From a non-UI thread it re-queues itself on the application dispatcher; otherwise it shows
 * a modal window and builds the result from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;

namespace DentalConfig
{
	public class MultiMessageBoxWithOptionsMoveable
	{
		/// <summary>
		/// Test hook signature. The int it returns goes into the result's first constructor
		/// argument, where the window's Result is used otherwise.
		/// </summary>
		public delegate int ShowHandler(string description, Window owner, object optionsSettings, List<string> selections, Point? StartupLocationOrNullForDefault);
		public static ShowHandler CustomShowHandlerForUnitTests;

		public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections)
		{
			return Show(description, null, optionsSettings, MessageBoxImage.None, selections, null);
		}
		public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, params string[] selections)
		{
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
		public static MultiMessageBoxWithOptionsResult<T> Show<T>(String title, string description, string iconKeyword, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, params string[] selections)
		{
			// A null params array is treated as an empty selection list.
			List<string> selectionList = new List<string>(selections ?? new string[0]);
			// Only one trailing null is removed, with a warning box when a debugger is attached.
			// Example: {"Yes","No",null} becomes {"Yes","No"}, while {"Yes",null,"No"} is kept
			// unchanged.
			if ((selectionList.Count > 0) && (selectionList[selectionList.Count - 1] == null))
			{
				if (System.Diagnostics.Debugger.IsAttached)
				{
					SolverenMessageBox.Show("Developer, please fix your code (dont add null as last string)");
				}
				selectionList.RemoveAt(selectionList.Count - 1);
			}
			return Show(title, description, iconKeyword, owner, optionsSettings, selectionList, null);
		}
		public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, MessageBoxImage icon, params string[] selections)
		{
			return Show((string)null, description, owner, optionsSettings, icon, selections);
		}
		public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, MessageBoxImage icon)
		{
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
		public static MultiMessageBoxWithOptionsResult<T> Show<T>(String title, string description, string iconKeyword, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections, Point? StartupLocationOrNullForDefault)
		{
			// No window is shown here. The hook's int is paired with the settings'
			// UseAsDefaultValue and Options, standing in for what the user would have selected.
			if (ConfigBase.ApplicationSettings.UnitTestMode && (CustomShowHandlerForUnitTests != null))
			{
				return new MultiMessageBoxWithOptionsResult<T>(CustomShowHandlerForUnitTests(description, owner, optionsSettings, selections, StartupLocationOrNullForDefault), optionsSettings.UseAsDefaultValue, optionsSettings.Options);
			}

			// Auto-run mode only logs the description and one line per selection. Execution
			// carries on, so the dialog is still shown afterwards.
			if (ConfigBase.ApplicationSettings.AutoRun)
			{
				StringBuilder sb = new StringBuilder();
				selections.ForEach(s => { sb.AppendLine(s); });
				MessageBoxUtils.LogShowMsgBox("MultiMessageBoxWithOptionsMoveable", true, description, sb.ToString());
			}

			// The window must be created on the application's UI thread. This thread queues the
			// call there and blocks on Wait until it finishes. The icon keyword is converted back
			// to a MessageBoxImage because the queued delegate targets the overload taking one.
			if (System.Windows.Threading.Dispatcher.CurrentDispatcher != Application.Current.Dispatcher)
			{
				var rp = Application.Current.Dispatcher.BeginInvoke(new Func<string, Window, MultiMessageBoxOptionsSettings<T>, MessageBoxImage, List<string>, Point?, MultiMessageBoxWithOptionsResult<T>>(Show), description, owner, optionsSettings, SolverenMessageBoxWindow.IconKeywordToMessageBoxImage(iconKeyword), selections, StartupLocationOrNullForDefault);
				rp.Wait();
				return (MultiMessageBoxWithOptionsResult<T>)rp.Result;
			}
			// Passed by reference, so the owner actually assigned to the window can differ from
			// the one passed in.
			SolverenMessageBox.EnsureVisibleOwner(ref owner);
			MultiMessageBoxWithOptionsMoveableWindow<T> window = new MultiMessageBoxWithOptionsMoveableWindow<T>(title, description, iconKeyword, selections, optionsSettings);
			window.StartupLocationOrNullForDefault = StartupLocationOrNullForDefault;
			window.Owner = owner;
			// Blocks until the window closes; only then are Result, SelectedOption and
			// SelectedOptions read from it.
			window.ShowDialog();

			return new MultiMessageBoxWithOptionsResult<T>(window.Result, window.SelectedOption, window.SelectedOptions);
		}
		public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, MessageBoxImage icon, List<string> selections, Point? StartupLocationOrNullForDefault)
		{
			return Show((string)null, description, owner, optionsSettings, icon, selections, StartupLocationOrNullForDefault);
		}
	}
}
