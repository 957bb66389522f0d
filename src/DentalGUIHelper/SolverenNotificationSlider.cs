using System.Windows;
using DentalConfig;
using System;

namespace DentalGUIHelper
{
    /// <summary>
    /// Static class to open slider
    /// </summary>
    public static class SolverenNotificationSlider
    {
        /// <summary>
        /// Holds the one slider window; null while none is open. A Show while a window is open
        /// reuses it through UpdateWindow instead of opening a second one. The Closed handler
        /// resets this field to null.
        /// </summary>
        private static SolverenNotificationSliderWindow win;

        #region Show - overloads

        /// <summary>
        /// Shows a SliderWindow to manipulate a double value 
        /// </summary>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        public static void Show(double Value, double MaxValue, double MinValue)
        {
            Show(string.Empty, Value, MaxValue, MinValue);
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a integer value 
        /// </summary>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        public static void Show(int Value, int MaxValue, int MinValue)
        {
            Show(string.Empty, Value, MaxValue, MinValue);
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a double value with a specific name 
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        public static void Show(string ValueName, double Value, double MaxValue, double MinValue)
        {
            Show(ValueName, Value, MaxValue, MinValue, null);
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a integer value with a specific name 
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        public static void Show(string ValueName, int Value, int MaxValue, int MinValue)
        {
            Show(ValueName, Value, MaxValue, MinValue, null);
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a double value with a specific name and with 
        /// a ValueChanged handler that is executed every time the value is changed
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        public static void Show(string ValueName, double Value, double MaxValue, double MinValue, Action<string, double> ValueChangedHandler)
        {
            // Double values default to the format "{0:F2}", so 3.14159 shows as "3.14".
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, "{0:F2}");
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a integer value with a specific name and with 
        /// a ValueChanged handler that is executed every time the value is changed
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        public static void Show(string ValueName, int Value, int MaxValue, int MinValue, Action<string, int> ValueChangedHandler)
        {
            // Integer values default to "{0:F0}", so 7 shows as "7".
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, "{0:F0}");
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a double value with a specific name and with 
        /// a ValueChanged handler that is executed every time the value is changed,
        /// and an additional number formatting
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        /// <param name="StringFormat">An additional number formatting string f.e. "{0:F2}", as f (which the double and integer are based on) is impossible to format yourself</param>
        public static void Show(string ValueName, double Value, double MaxValue, double MinValue, Action<string, double> ValueChangedHandler, string StringFormat)
        {
            // Default steps are SmallChange 0.1 and LargeChange 1.0; the integer overloads pass
            // the same values.
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, StringFormat, 0.1, 1.0);
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a integer value with a specific name and with 
        /// a ValueChanged handler that is executed every time the value is changed,
        /// and an additional number formatting
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        /// <param name="StringFormat">An additional number formatting string f.e. "{0:F2}", as f (which the double and integer are based on) is impossible to format yourself</param>
        public static void Show(string ValueName, int Value, int MaxValue, int MinValue, Action<string, int> ValueChangedHandler, string StringFormat)
        {
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, StringFormat, 0.1, 1.0);
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a double value with a specific name and with 
        /// a ValueChanged handler that is executed every time the value is changed,
        /// and an additional number formatting.
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        /// <param name="StringFormat">An additional number formatting string f.e. "{0:F2}", as f (which the double and integer are based on) is impossible to format yourself</param>
        /// <param name="SmallChange">Define the small number added (mouse wheel) or subtracted (mouse wheel) if the slider is used</param>
        /// <param name="LargeChange">Define the large number added (control left + left mouse press) or subtracted (control left + right mouse press) if the slider is used</param>
        public static void Show(string ValueName, double Value, double MaxValue, double MinValue, Action<string, double> ValueChangedHandler, string StringFormat, double SmallChange, double LargeChange)
        {
            // No owner is set here. The corner comes from the
            // SolverenNotificationSliderDefaultAnchorPosition setting.
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, StringFormat, SmallChange, LargeChange, null, ConfigBase.ApplicationSettings.SolverenNotificationSliderDefaultAnchorPosition);
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a integer value with a specific name and with 
        /// a ValueChanged handler that is executed every time the value is changed,
        /// and an additional number formatting.
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        /// <param name="StringFormat">An additional number formatting string f.e. "{0:F2}", as f (which the double and integer are based on) is impossible to format yourself</param>
        /// <param name="SmallChange">Define the small number added (mouse wheel) or subtracted (mouse wheel) if the slider is used</param>
        /// <param name="LargeChange">Define the large number added (control left + left mouse press) or subtracted (control left + right mouse press) if the slider is used</param>
        public static void Show(string ValueName, int Value, int MaxValue, int MinValue, Action<string, int> ValueChangedHandler, string StringFormat, double SmallChange, double LargeChange)
        {
            Show(ValueName, Value, MaxValue, MinValue, ValueChangedHandler, StringFormat, SmallChange, LargeChange, null, ConfigBase.ApplicationSettings.SolverenNotificationSliderDefaultAnchorPosition);
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a double value with a specific name and with 
        /// a ValueChanged handler that is executed every time the value is changed,
        /// and an additional number formatting.
        /// It can be used, to bind to a specific window.
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        /// <param name="StringFormat">An additional number formatting string f.e. "{0:F2}", as f (which the double and integer are based on) is impossible to format yourself</param>
        /// <param name="SmallChange">Define the small number added (mouse wheel) or subtracted (mouse wheel) if the slider is used</param>
        /// <param name="LargeChange">Define the large number added (control left + left mouse press) or subtracted (control left + right mouse press) if the slider is used</param>
        /// <param name="Owner">The owner of the SliderWindow</param>
        public static void Show(string ValueName, double Value, double MaxValue, double MinValue, Action<string, double> ValueChangedHandler, string StringFormat, double SmallChange, double LargeChange, Window Owner, CornerPosition Position)
        {
            Show(ValueName, Value, MaxValue, MinValue, false, ValueChangedHandler, StringFormat, SmallChange, LargeChange, Owner, Position);
        }

        /// <summary>
        /// Shows a SliderWindow to manipulate a integer value with a specific name and with 
        /// a ValueChanged handler that is executed every time the value is changed,
        /// and an additional number formatting.
        /// It can be used, to bind to a specific window.
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="Value">The value</param>
        /// <param name="MaxValue">The maximum of the value</param>
        /// <param name="MinValue">The minimum of the value</param>
        /// <param name="StringFormat">An additional number formatting string f.e. "{0:F2}", as f (which the double and integer are based on) is impossible to format yourself</param>
        /// <param name="SmallChange">Define the small number added (mouse wheel) or subtracted (mouse wheel) if the slider is used</param>
        /// <param name="LargeChange">Define the large number added (control left + left mouse press) or subtracted (control left + right mouse press) if the slider is used</param>
        /// <param name="Owner">The owner of the SliderWindow</param>
        public static void Show(string ValueName, int Value, int MaxValue, int MinValue, Action<string, int> ValueChangedHandler, string StringFormat, double SmallChange, double LargeChange, Window Owner, CornerPosition Position)
        {
            // Int arguments widen to double without loss, since every int is exact in a double.
            // The true flag marks the value as an integer for the window.
            Show(ValueName, Value, MaxValue, MinValue, true, ValueChangedHandler, StringFormat, SmallChange, LargeChange, Owner, Position);
        }
        #endregion

        /// <summary>
        /// Both value types share this path. The handler is taken as Delegate so
        /// Action&lt;string,int&gt; and Action&lt;string,double&gt; both fit, and isIntegerValue
        /// says which one was passed. The window's constructor and UpdateWindow take SmallChange
        /// and LargeChange before StringFormat, unlike the public overloads, so keep that order
        /// when adding arguments.
        /// </summary>
        private static void Show(string ValueName, double Value, double MaxValue, double MinValue, bool isIntegerValue, Delegate ValueChangedHandler, string StringFormat, double SmallChange, double LargeChange, Window Owner, CornerPosition Position)
        {
            if (win != null)
            {
                // An open window is reused, and it receives every argument of the new call,
                // including owner and position.
                win.UpdateWindow(ValueName, Value, MaxValue, MinValue, isIntegerValue, ValueChangedHandler, SmallChange, LargeChange, StringFormat, Owner, Position);
            }
            else
            {
                win = new SolverenNotificationSliderWindow(ValueName, Value, MaxValue, MinValue, isIntegerValue, ValueChangedHandler, SmallChange, LargeChange, StringFormat, Owner, Position);
                win.Show();
                // Closed is hooked only when a window is created, so a reused window never gathers
                // extra handlers.
                win.Closed += win_Closed;
            }
        }

        /// <summary>
        /// Unhooks itself and clears win, so the next Show builds a new window rather than updating
        /// a closed one.
        /// </summary>
        private static void win_Closed(object sender, EventArgs e)
        {
            ((SolverenNotificationSliderWindow)sender).Closed -= win_Closed;
            win = null;
        }

        /// <summary>
        /// Updates the value (and thereby the slider) of a SolverenNotificationSliderWindow, which name fits with the given string ValueName,
        /// that is currently shown. Does not affect other windows, which names do not fit.
        /// </summary>
        /// <param name="ValueName">The name of the value</param>
        /// <param name="value">The new value</param>
        public static void UpdateValue(string ValueName, double value)
        {
            // Without an open window the call does nothing.
            if (win == null)
                return;

            win.UpdateValue(ValueName, value);
        }
    }
}
