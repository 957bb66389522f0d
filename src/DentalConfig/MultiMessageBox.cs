using System;
using System.Collections.Generic;
using System.Linq;
using DentalGUIHelper;
using System.Windows;

namespace DentalConfig
{
    /// <summary>
    /// A message box whose answers are buttons made from keywords or MultiMessageBoxItemData. Show
    /// returns the index of the chosen answer, -1 when the box was closed without one.
    /// </summary>
    public static class MultiMessageBox
    {
        /// <summary>
        /// Extras of a box: a "do it for all" check box (its answer comes back in
        /// DoItForAllCheckBoxResult) and expandable details.
        /// </summary>
        public class AdditionalOptions
        {
            /// <summary>Null: no check box; otherwise the check box is shown with this state.</summary>
            public bool? DoItForAllCheckBox;
            /// <summary>The check box's state when the box closed; null if it was not shown.</summary>
            public bool? DoItForAllCheckBoxResult;
            public string DoItForAllCheckBoxDisplayStringOrNulForDefault;
            public string DoItForAllCheckBoxDisplayStringOrNulForDefaultToolTip;
            /// <summary>Text or any content shown in an expander below the description.</summary>
            public object DetailsContent;
            public string DetailsTextHeader;
            public bool DetailsExpandedByDefault;
        }

        public static int Show(string description, string[] selectionKeywords)
        {
            return Show(null, description, null, selectionKeywords);
        }

        public static int Show(string title, string description, Window owner, string[] selectionKeywords)
        {
            return Show(title, description, owner, selectionKeywords, MessageBoxImage.None, null);
        }

        public static int Show(string title, string description, Window owner, string[] selectionKeywords, MessageBoxImage icon, AdditionalOptions additionalOptions)
        {
            return ShowWindow(title, description, owner, () => new MultiMessageBoxWindow(title, description, (selectionKeywords ?? new string[0]).ToList(), icon, additionalOptions));
        }

        public static int Show(string title, string description, List<MultiMessageBoxItemData> selections)
        {
            return Show(title, description, selections, MessageBoxImage.None);
        }

        public static int Show(string title, string description, List<MultiMessageBoxItemData> selections, MessageBoxImage icon)
        {
            return Show(title, description, null, selections, icon, null);
        }

        public static int Show(string title, string description, Window owner, List<MultiMessageBoxItemData> selections, MessageBoxImage icon, AdditionalOptions additionalOptions)
        {
            return ShowWindow(title, description, owner, () => new MultiMessageBoxWindow(title, description, selections ?? new List<MultiMessageBoxItemData>(), icon, additionalOptions));
        }

        private static int ShowWindow(string title, string description, Window owner, Func<MultiMessageBoxWindow> createWindow)
        {
            if (ConfigBase.ApplicationSettings.UnitTestMode)
            {
                throw new UnitTestModeMessageBoxException(title, description);
            }
            if (ConfigBase.ApplicationSettings.AutoRun || ConfigBase.ApplicationSettings.LogMessageBoxesAndNotificationsToTrace)
            {
                MessageBoxUtils.LogShowMsgBox("MultiMessageBox", true, title, description);
            }

            // the window is WPF: it is shown on the UI thread, the caller waits for the answer
            if (Application.Current != null && !Application.Current.Dispatcher.CheckAccess())
            {
                return Application.Current.Dispatcher.Invoke(() => ShowWindow(title, description, null, createWindow));
            }

            SolverenMessageBox.EnsureVisibleOwner(ref owner);
            var window = createWindow();
            window.Owner = owner;
            window.Topmost = owner == null;
            using (new HourGlassHolder.TemporaryDisabledLock())
            {
                window.ShowDialog();
            }
            ErrorReporting.AddSessionEvent("MultiMessageBox(\"" + description + "\", Result=" + window.Result + ")");
            return window.Result;
        }
    }
}
