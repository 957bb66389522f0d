/*
 * Shows one shared slider window for adjusting a numeric value, and reuses it while it stays open.
 * Every public overload fills in defaults and passes the call on, ending in the private Show: an
 * empty name, no handler, the format "{0:F2}" for doubles or "{0:F0}" for ints, steps of 0.1 and
 * 1.0, no owner, and the anchor position from the application settings. The private Show updates
 * the open window, or creates, shows and tracks a new one. The Closed handler clears the field, so
 * the next call builds a fresh window. UpdateValue forwards a value to the open window.
 */
using DentalConfig;
using System;
using System.Windows;

namespace DentalGUIHelper
{
    public static class SolverenNotificationSlider
    {
        /// <summary>
        /// The single open slider window, or null when none has been shown yet or the last one was
        /// closed. Because it is shared by all callers, a later Show call changes the same window
        /// instead of opening a second one.
        /// </summary>
        private static SolverenNotificationSliderWindow win = null;

        public static void Show(double Value, double MaxValue, double MinValue)
        {
            Show(string.Empty, Value, MaxValue, MinValue);
        }

        public static void Show(int Value, int MaxValue, int MinValue)
        {
            Show(string.Empty, Value, MaxValue, MinValue);
        }

        public static void Show(string ValueName, double Value, double MaxValue, double MinValue)
        {
            Show(ValueName, Value, MaxValue, MinValue, null);
            return;
        }

        public static void Show(string ValueName, int Value, int MaxValue, int MinValue)
        {
            Show(ValueName, Value, MaxValue, MinValue, null);
            return;
        }

        public static void Show(string ValueName, double Value, double MaxValue, double MinValue, Action<string, double> ValueChangedHandler)
        {
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, "{0:F2}");
            return;
        }

        public static void Show(string ValueName, int Value, int MaxValue, int MinValue, Action<string, int> ValueChangedHandler)
        {
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, "{0:F0}");
            return;
        }

        public static void Show(string ValueName, double Value, double MaxValue, double MinValue, Action<string, double> ValueChangedHandler, string StringFormat)
        {
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, StringFormat, 0.1, 1.0);
            return;
        }

        public static void Show(string ValueName, int Value, int MaxValue, int MinValue, Action<string, int> ValueChangedHandler, string StringFormat)
        {
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, StringFormat, 0.1, 1.0);
            return;
        }

        public static void Show(string ValueName, double Value, double MaxValue, double MinValue, Action<string, double> ValueChangedHandler, string StringFormat, double SmallChange, double LargeChange)
        {
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, StringFormat, SmallChange, LargeChange, null, ConfigBase.ApplicationSettings.SolverenNotificationSliderDefaultAnchorPosition);
            return;
        }

        public static void Show(string ValueName, int Value, int MaxValue, int MinValue, Action<string, int> ValueChangedHandler, string StringFormat, double SmallChange, double LargeChange)
        {
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, StringFormat, SmallChange, LargeChange, null, ConfigBase.ApplicationSettings.SolverenNotificationSliderDefaultAnchorPosition);
            return;
        }

        public static void Show(string ValueName, double Value, double MaxValue, double MinValue, Action<string, double> ValueChangedHandler, string StringFormat, double SmallChange, double LargeChange, Window Owner, CornerPosition Position)
        {
            Show(ValueName, Value, MaxValue, MinValue, false, ValueChangedHandler, StringFormat, SmallChange, LargeChange, Owner, Position);
            return;
        }

        /// <summary>
        /// Integer values are widened to double and flagged with isIntegerValue set to true, so one
        /// window type serves both kinds. For example, 5, 10 and 0 become 5.0, 10.0 and 0.0. The
        /// handler keeps its Action&lt;string, int&gt; type and is passed on as a Delegate.
        /// </summary>
        public static void Show(string ValueName, int Value, int MaxValue, int MinValue, Action<string, int> ValueChangedHandler, string StringFormat, double SmallChange, double LargeChange, Window Owner, CornerPosition Position)
        {
            Show(ValueName, (double)Value, (double)MaxValue, (double)MinValue, true, ValueChangedHandler, StringFormat, SmallChange, LargeChange, Owner, Position);
            return;
        }

        /// <summary>
        /// ValueChangedHandler is typed as Delegate so that both the double and the int handler fit
        /// here. It may be null when no overload supplied one.
        /// </summary>
        private static void Show(string ValueName, double Value, double MaxValue, double MinValue, bool isIntegerValue, Delegate ValueChangedHandler, string StringFormat, double SmallChange, double LargeChange, Window Owner, CornerPosition Position)
        {
            if (win != null)
            {
                win.UpdateWindow(ValueName, Value, MaxValue, MinValue, isIntegerValue, ValueChangedHandler, SmallChange, LargeChange, StringFormat, Owner, Position);
                return;
            }

            win = new SolverenNotificationSliderWindow(ValueName, Value, MaxValue, MinValue, isIntegerValue, ValueChangedHandler, SmallChange, LargeChange, StringFormat, Owner, Position);
            win.Show();
            // Without this subscription the field would never be reset, and later calls would keep
            // updating a window that has already closed.
            win.Closed += win_Closed;

            return;
        }

        private static void win_Closed(object sender, EventArgs e)
        {
            ((SolverenNotificationSliderWindow)sender).Closed -= win_Closed;
            win = null;
        }

        public static void UpdateValue(string ValueName, double value)
        {
            // Calls made before any Show, or after the window has closed, are ignored and do not
            // open a window.
            if (win == null)
                return;
            win.UpdateValue(ValueName, value);
        }
    }
}
