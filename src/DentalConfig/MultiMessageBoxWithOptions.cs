/*
 * Shows a modal message box that pairs a text with a list of choices and an options list of type
 * T, and returns what the user picked. The many Show overloads only fill in defaults and convert
 * icon forms, and they all lead into two core methods: one for plain string choices with optional
 * checkbox texts, one for MultiMessageBoxItemData items with a title. Each core method first
 * honours the static test hooks, then logs if settings ask for it. It then re-runs itself on the
 * application dispatcher when called from another thread, and finally opens a blocking window. The
 * window's Result, selected options and, for the string form, checkbox states are copied into a
 * MultiMessageBoxWithOptionsResult. MultiMessageBoxOptionsSettings carries the list configuration
 * into the window, while SelectionOption and SelectionOptionWithTag are plain selectable data
 * holders.
 */
using DentalGUIHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DentalConfig
{
    /// <summary>
    /// Holds no state apart from the two static handler fields, which the core overloads read on
    /// each call and which tests set before a dialog would appear.
    /// </summary>
    public class MultiMessageBoxWithOptions
    {
        /// <summary>
        /// Signature a test hook must match; its int return becomes the Result of the returned
        /// object, while the selected option and options come from the settings, not from the hook.
        /// </summary>
        public delegate int ShowHandler(string description, Window owner, object optionsSettings, List<string> selections, List<string> booleanSelection);

        /// <summary>
        /// Consulted only when ApplicationSettings.UnitTestMode is on; if it is null in that mode
        /// the call throws UnitTestModeMessageBoxException instead of opening a window.
        /// </summary>
        public static ShowHandler CustomShowHandlerForUnitTests;
        /// <summary>
        /// Consulted only when ImplantPlanningWizardAutoTestSystemMode is on and the field is
        /// non-null; otherwise the call falls through to the normal logging and window path.
        /// </summary>
        public static ShowHandler CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode;

        /// <summary>
        /// Uses the list as the choices, with no checkbox texts and no icon, and hands them to the
        /// overload taking a MessageBoxImage.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections)
        {
            return Show(description, null, optionsSettings, selections, new List<string>(), MessageBoxImage.None);
        }

        /// <summary>
        /// Passes the params choices on with an empty checkbox list and no owner; the trailing-null
        /// cleanup happens further down the chain.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, params string[] selections)
        {
            return Show(description, null, optionsSettings, new List<string>(), selections);
        }

        /// <summary>
        /// Like the params form without checkbox texts, but forwards the caller's checkbox texts;
        /// no owner is passed.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> booleanSelections, params string[] selections)
        {
            return Show(description, null, optionsSettings, booleanSelections, selections);
        }

        /// <summary>
        /// Supplies string.Empty as the icon keyword before the params cleanup runs.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> booleanSelections, params string[] selections)
        {
            return Show(description, string.Empty, owner, optionsSettings, booleanSelections, selections);
        }

        /// <summary>
        /// Copies the params array into a list so a trailing null can be dropped without touching
        /// the caller's array.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, string iconKeyword, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> booleanSelections, params string[] selections)
        {
            List<string> workingSelections = new List<string>(selections);
            // check for debugging errors due to wrong parameter selections ending with null (params)
            if (workingSelections.Count > 0 && workingSelections[workingSelections.Count - 1] == null)
            {
                // Only the last element is checked and removed: Show(d, s, "Yes", "No", null)
                // yields the choices Yes and No, while a null in the middle stays. The hint box
                // appears only under an attached debugger; the removal happens in every case.
                if (Debugger.IsAttached)
                    SolverenMessageBox.Show("Developer, please fix your code (dont add null as last string)");

                workingSelections.RemoveAt(workingSelections.Count - 1);
            }

            // The argument order flips here: choices first, then checkbox texts, matching the core
            // overload's parameters.
            return Show(description, iconKeyword, owner, optionsSettings, workingSelections, booleanSelections);
        }

        /// <summary>
        /// Converts the icon enum to the keyword form used by the window; the core overload also
        /// routes back through here when it marshals to the UI thread.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections, List<string> booleanSelection, MessageBoxImage icon = MessageBoxImage.None)
        {
            return Show(description, SolverenMessageBoxWindow.MessageBoxImageToIconKeyword(icon), owner, optionsSettings, selections, booleanSelection);
        }

        /// <summary>
        /// Core path for string choices. Order matters: test hooks short-circuit before any logging
        /// or UI, logging runs on the caller's thread, and only then is the call moved to the UI
        /// thread if needed.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string description, string iconKeyword, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<string> selections, List<string> booleanSelection)
        {
            // In unit test mode no window is ever created: either the hook answers or an exception
            // reports the unexpected message box.
            if (ConfigBase.ApplicationSettings.UnitTestMode)
            {
                if (CustomShowHandlerForUnitTests != null)
                {
                    var tmpValue = CustomShowHandlerForUnitTests(description, owner, optionsSettings, selections, booleanSelection);
                    // The hook supplies only the button result; SelectedOption is the settings'
                    // UseAsDefaultValue, SelectedOptions is the whole Options list, and checkbox
                    // states are null.
                    return new MultiMessageBoxWithOptionsResult<T>(tmpValue, optionsSettings.UseAsDefaultValue, optionsSettings.Options, null);
                }
                else
                {
                    throw new UnitTestModeMessageBoxException(null, description);
                }
            }

            if (ConfigBase.ApplicationSettings.ImplantPlanningWizardAutoTestSystemMode && CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode != null)
            {
                return new MultiMessageBoxWithOptionsResult<T>(CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode(description, owner, optionsSettings, selections, booleanSelection), optionsSettings.UseAsDefaultValue, optionsSettings.Options, null);
            }

            // Each choice is written on its own line so the log shows the full list, e.g. choices
            // Yes and No give "Yes" and "No" each followed by Environment.NewLine.
            if (ConfigBase.ApplicationSettings.AutoRun || ConfigBase.ApplicationSettings.LogMessageBoxesAndNotificationsToTrace)
            {
                var sb = new StringBuilder();
                selections.ForEach(s => sb.AppendLine(s));
                MessageBoxUtils.LogShowMsgBox("MultiMessageBoxWithOptions", true, description, sb.ToString());
            }

            // Dispatcher.CurrentDispatcher belongs to the calling thread; when it is not the
            // application's dispatcher, the window has to be created on the UI thread instead.
            if (!Dispatcher.CurrentDispatcher.Equals(Application.Current.Dispatcher))
            {
                // BeginInvoke queues a call to the MessageBoxImage overload, which turns the icon
                // back into a keyword and runs this method again on the UI thread; Wait blocks the
                // caller until that call returns, and Result carries the returned object.
                var operation = Application.Current.Dispatcher.BeginInvoke(new Func<string, Window, MultiMessageBoxOptionsSettings<T>, List<string>, List<string>, MessageBoxImage, MultiMessageBoxWithOptionsResult<T>>(Show), description, owner, optionsSettings, selections, booleanSelection, SolverenMessageBoxWindow.IconKeywordToMessageBoxImage(iconKeyword));
                operation.Wait();
                return (MultiMessageBoxWithOptionsResult<T>)operation.Result;
            }

            // Runs only on the UI thread; it takes the owner by ref and may replace it, which is
            // why the window type is chosen after it.
            SolverenMessageBox.EnsureVisibleOwner(ref owner);

            MultiMessageBoxWithOptionsWindow<T> msgWindow = null;


            if (owner == null) // regular gui windows always must have an owner, so we do a workaround here
            {
                // Both window types get a null title in this overload; the moveable one restyles
                // itself in its constructor.
                msgWindow = new MultiMessageBoxWithOptionsMoveableWindow<T>(null, description, iconKeyword, selections, optionsSettings, booleanSelection);
            }
            else
            {
                msgWindow = new MultiMessageBoxWithOptionsWindow<T>(null, description, iconKeyword, selections, optionsSettings, booleanSelection);
            }

            // Assigned after construction so the owner settled by EnsureVisibleOwner, possibly
            // null, is the one used.
            msgWindow.Owner = owner;
            // The using block disposes the lock when ShowDialog returns or throws, so it covers
            // exactly the modal lifetime.
            using (new HourGlassHolder.TemporaryDisabledLock())
            {
                msgWindow.ShowDialog();
            }
            // Read after ShowDialog returns, when the window holds the user's final choice;
            // checkbox states come straight from the window's _selectedBooleans field.
            return new MultiMessageBoxWithOptionsResult<T>(msgWindow.Result, msgWindow.SelectedOption, msgWindow.SelectedOptions, msgWindow._selectedBooleans);
        }

        /// <summary>
        /// Core path for item data with a title; it follows the same order of steps as the string
        /// form but passes no checkbox texts.
        /// </summary>
        public static MultiMessageBoxWithOptionsResult<T> Show<T>(string title, string description, string iconKeyword, Window owner, MultiMessageBoxOptionsSettings<T> optionsSettings, List<MultiMessageBoxItemData> selections, Point? StartupLocationOrNullForDefault)
        {
            if (ConfigBase.ApplicationSettings.UnitTestMode)
            {
                if (CustomShowHandlerForUnitTests != null)
                {
                    var tmpSb = new StringBuilder();
                    // The hook takes strings, so each item is turned into text built from Caption
                    // and Description through one shared StringBuilder, and no checkbox list is
                    // passed.
                    var tmpValue = CustomShowHandlerForUnitTests(description, owner, optionsSettings, selections.Select(item => tmpSb.AppendFormat("{0} | {1}\n", item.Caption, item.Description).ToString()).ToList(), null);
                    return new MultiMessageBoxWithOptionsResult<T>(tmpValue, optionsSettings.UseAsDefaultValue, optionsSettings.Options, null);
                }
                else
                {
                    throw new UnitTestModeMessageBoxException(title, description);
                }
            }

            if (ConfigBase.ApplicationSettings.ImplantPlanningWizardAutoTestSystemMode && CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode != null)
            {
                var tmpSb = new StringBuilder();
                return new MultiMessageBoxWithOptionsResult<T>(CustomShowHandlerForImplantPlanningWizardAutoTestSystemMode(description, owner, optionsSettings, selections.Select(item => tmpSb.AppendFormat("{0} | {1}\n", item.Caption, item.Description).ToString()).ToList(), null), optionsSettings.UseAsDefaultValue, optionsSettings.Options, null);
            }

            if (ConfigBase.ApplicationSettings.AutoRun || ConfigBase.ApplicationSettings.LogMessageBoxesAndNotificationsToTrace)
            {
                var sb = new StringBuilder();
                // Items marked UseIconOnly are left out of the log; each remaining item adds one
                // "Caption | Description" line.
                selections.Where(item => !item.UseIconOnly).ToList().ForEach(item => sb.AppendFormat("{0} | {1}\n", item.Caption, item.Description));
                MessageBoxUtils.LogShowMsgBox("MultiMessageBoxWithOptions", true, title, description, sb.ToString());
            }

            if (!Dispatcher.CurrentDispatcher.Equals(Application.Current.Dispatcher))
            {
                // This re-enters the very same overload, so title, icon keyword and start location
                // reach the UI thread as given.
                var operation = Application.Current.Dispatcher.BeginInvoke(new Func<string, string, string, Window, MultiMessageBoxOptionsSettings<T>, List<MultiMessageBoxItemData>, Point?, MultiMessageBoxWithOptionsResult<T>>(Show), title, description, iconKeyword, owner, optionsSettings, selections, StartupLocationOrNullForDefault);
                operation.Wait();
                return (MultiMessageBoxWithOptionsResult<T>)operation.Result;
            }

            SolverenMessageBox.EnsureVisibleOwner(ref owner);

            MultiMessageBoxWithOptionsWindow<T> msgWindow = null;


            if (owner == null) // regular gui windows always must have an owner, so we do a workaround here
            {
                msgWindow = new MultiMessageBoxWithOptionsMoveableWindow<T>(title, description, iconKeyword, selections, optionsSettings, null);
            }
            else
            {
                msgWindow = new MultiMessageBoxWithOptionsWindow<T>(title, description, iconKeyword, selections, optionsSettings, null);
            }

            msgWindow.Owner = owner;
            using (new HourGlassHolder.TemporaryDisabledLock())
            {
                msgWindow.ShowDialog();
            }
            // Checkbox states are null for item-based boxes because the window was given no
            // checkbox texts.
            return new MultiMessageBoxWithOptionsResult<T>(msgWindow.Result, msgWindow.SelectedOption, msgWindow.SelectedOptions, null);
        }
    }

    /// <summary>
    /// Returned by every Show overload; SelectedOption and SelectedOptions hold values of the
    /// settings' option type.
    /// </summary>
    public class MultiMessageBoxWithOptionsResult<T>
    {
        /// <summary>
        /// Taken from the window's Result, or in test modes straight from the hook's return value.
        /// </summary>
        public int Result
        {
            get;
            set;
        }

        public T SelectedOption
        {
            get;
            set;
        }

        public List<T> SelectedOptions
        {
            get;
            set;
        }

        /// <summary>
        /// Set only on the string-choice path with a real window; every other path passes null.
        /// </summary>
        public List<bool> SelectedBooleans
        {
            get;
            set;
        }

        public MultiMessageBoxWithOptionsResult(int result, T selectedOption, List<T> selectedOptions, List<bool> selectedBooleans = null)
        {
            Result = result;
            SelectedOption = selectedOption;
            SelectedOptions = selectedOptions;
            SelectedBooleans = selectedBooleans;
        }
    }

    /// <summary>
    /// Carries the options list and its presentation rules into the window; in test modes only
    /// Options and UseAsDefaultValue are read, to build the faked result.
    /// </summary>
    public class MultiMessageBoxOptionsSettings<T>
    {
        public string OptionHeader
        {
            get;
            set;
        }

        public List<T> Options
        {
            get;
            set;
        }

        public List<int> MessageBoxButtonIdsRequiringUserSelection
        {
            get;
            set;
        }

        public DataTemplate ItemPresentationTemplate
        {
            get;
            set;
        }

        public bool PresentationOnly
        {
            get;
            set;
        }

        public ItemsPanelTemplate ItemsPanelTemplate
        {
            get;
            set;
        }

        public Style ItemContainerStyle
        {
            get;
            set;
        }

        /// <summary>
        /// Returned as SelectedOption whenever a test hook answers instead of the user.
        /// </summary>
        public T UseAsDefaultValue
        {
            get;
            set;
        }

        public bool DisableButtonRequiringUserSelectionWhenNoSelection
        {
            get;
            set;
        }

        public bool AllowMultipleSelection
        {
            get;
            set;
        }

        public bool AllowDeselectLastSelectedItemByClick
        {
            get;
            set;
        }

        public bool? AllowPixelUnitScrolling
        {
            get;
            set;
        }

        public bool LockSelection
        {
            get;
            set;
        }

        public Style ListViewStyle
        {
            get;
            set;
        }

        public bool DefaultSelectAll
        {
            get;
            set;
        }

        public IEnumerable<int> PreselectedItemIds
        {
            get;
            set;
        }

        public ScrollBarVisibility? HorizontalScrollBarVisibilityOfParentScrollViewer
        {
            get;
            set;
        }

        public ScrollBarVisibility? VerticalScrollBarVisibilityOfParentScrollViewer
        {
            get;
            set;
        }

        /// <summary>
        /// Leaves every property at its default, so Options and the button id list start out null.
        /// </summary>
        public MultiMessageBoxOptionsSettings()
        {
        }

        /// <summary>
        /// Chains with default(T) as the default value, then on to the full constructor with single
        /// selection and no list style.
        /// </summary>
        public MultiMessageBoxOptionsSettings(string optionHeader, DataTemplate itemPresentationTemplate, List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection)
            : this(optionHeader, itemPresentationTemplate, options, messageBoxButtonIdsRequiringUserSelection, default(T))
        {
        }

        public MultiMessageBoxOptionsSettings(string optionHeader, DataTemplate itemPresentationTemplate, List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection, T valueUseAsDefault)
            : this(optionHeader, itemPresentationTemplate, options, messageBoxButtonIdsRequiringUserSelection, valueUseAsDefault, false, null)
        {
        }

        /// <summary>
        /// Header becomes string.Empty and no item template is set; the list style is the only
        /// presentation input.
        /// </summary>
        public MultiMessageBoxOptionsSettings(List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection, Style listViewStyle)
            : this(string.Empty, null, options, messageBoxButtonIdsRequiringUserSelection, default(T), false, listViewStyle)
        {
        }

        /// <summary>
        /// Erstellt eine neue Instanz der <see cref="MultiMessageBoxOptionsSettings{T}"/>-Klasse.
        /// </summary>
        /// <param name="optionHeader">Anzeigetext über der Optionsliste. Kann leer übergeben werden (string.Empty).</param>
        public MultiMessageBoxOptionsSettings(string optionHeader, DataTemplate itemPresentationTemplate, List<T> options, List<int> messageBoxButtonIdsRequiringUserSelection, T valueUseAsDefault, bool allowMultipleSelection, Style listViewStyle = null)
        {
            // Only these seven properties are set; the scroll, preselection, select-all and lock
            // settings keep their defaults and have to be assigned afterwards.
            OptionHeader = optionHeader;
            ItemPresentationTemplate = itemPresentationTemplate;
            Options = options;
            MessageBoxButtonIdsRequiringUserSelection = messageBoxButtonIdsRequiringUserSelection;
            UseAsDefaultValue = valueUseAsDefault;
            AllowMultipleSelection = allowMultipleSelection;
            ListViewStyle = listViewStyle;
        }

        public GridView UseThisGridViewInsteadOfPlainView { get; set; }
    }

    /// <summary>
    /// Plain data holder pairing a text with a selection flag.
    /// </summary>
    public class SelectionOption
    {
        public bool IsSelected
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Adds a value of type T alongside the text and flag.
    /// </summary>
    public class SelectionOptionWithTag<T> : SelectionOption
    {
        public T Tag
        {
            get;
            set;
        }
    }
}
