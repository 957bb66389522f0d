/*
 * Contract for a single-value slider whose Value is nullable. The value lies within a shown range
 * and absolute limits, with unit, description, decimals, step sizes, a default and an
 * auto-complete context. Mouse-wheel input arrives either as an event-handler call or as a raw
 * delta through DoMouseWheelEvent. CommitState applies a ValueSliderState.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace DentalGUIHelper
{
    public interface IValueSlider
    {
        /// <summary>
        /// Unlike the IRangeSlider version, this ConfigureSlider accepts a null current value and
        /// an optional decimal count. Both optional arguments default to null.
        /// </summary>
        void ConfigureSlider(double minValue, double maxValue, double? currentValue, Boolean raiseEventChanged, double? CustomStepSize = null, int? CustomDecimals = null);
        double? Value { get; set; }

        double MinSlider { get; set; }
        double MaxSlider { get; set; }
        double AbsoluteMin { get; set; }
        double AbsoluteMax { get; set; }
        bool MinMaxChangeableByUser { get; set; }
        string Unit { get; set; }
        string Description { get; set; }
        int Decimals { get; set; }
        double SmallChange { get; set; }
        double LargeChange { get; set; }
        bool IsEnabled { get; set; }
        bool AutoCompleteContextIsMaterialDependent { get; set; }
        string AutoCompleteContext { get; set; }
        double? DefaultValue { get; set; }

        bool IsFocused { get; }
        bool AllowMouseWheelWithoutFocus { get; set; }
        Boolean? IsActualySliderElementFocused { get; }
        Boolean? FocusActualSliderElement();
        bool Focus();
        Visibility Visibility { get; set; }

        bool IsSliderVisibleForMouseWheelScrolling { get; }

        void ValueSlider_MouseWheel(object sender, MouseWheelEventArgs e);
        /// <summary>
        /// The delta is a plain int, so callers can scroll without a MouseWheelEventArgs. The
        /// hotkey flag defaults to true.
        /// </summary>
        void DoMouseWheelEvent(int delta, bool allowCTRLSHIFTHotkeysForSpeed = true);

        void CommitState(ValueSliderState state);

    }
}
