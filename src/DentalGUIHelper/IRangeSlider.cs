/*
 * Contract for a two-thumb slider that selects a lower and an upper value. MinSlider/MaxSlider
 * give the shown range and AbsoluteMin/AbsoluteMax the outer bounds. Other settings cover unit,
 * description, decimals, step sizes, defaults, one auto-complete context per thumb, and presets.
 * Focus, visibility and mouse-wheel members let a host pass wheel input to the slider.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;

namespace DentalGUIHelper
{
    public interface IRangeSlider
    {
        /// <summary>
        /// Sets both limits and both current values in one call. CustomStepSize is optional and
        /// defaults to null.
        /// </summary>
        void ConfigureSlider(double lowerValueLimit, double upperValueLimit, double currentLowerValue, double currentUpperValue, Boolean raiseEventChanged, double? CustomStepSize = null);
        double LowerValue { get; set; }
        double UpperValue { get; set; }

        double MinSlider { get; set; }
        double MaxSlider { get; set; }
        double AbsoluteMin { get; set; }
        double AbsoluteMax { get; set; }
        string Unit { get; set; }
        string Description { get; set; }
        int Decimals { get; set; }
        bool MinMaxChangeableByUser { get; set; }
        double SmallChange { get; set; }
        double LargeChange { get; set; }
        bool IsEnabled { get; set; }
        bool AutoCompleteContextIsMaterialDependentLower { get; set; }
        bool AutoCompleteContextIsMaterialDependentUpper { get; set; }
        string AutoCompleteContextLower { get; set; }
        string AutoCompleteContextUpper { get; set; }
        double? DefaultLowerValue { get; set; }
        double? DefaultUpperValue { get; set; }
        bool IsFocused { get; }
        bool AllowMouseWheelWithoutFocus { get; set; }
        /// <summary>
        /// These two members return bool?, so an implementation can answer null besides true and
        /// false, unlike IsFocused and Focus.
        /// </summary>
        bool? IsActualySliderElementFocused { get; }
        bool? FocusActualSliderElement();
        bool Focus();
        Visibility Visibility { get; set; }
        bool IsSliderVisibleForMouseWheelScrolling { get; }
        void RangeSlider_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e);
        void Update();
        void CommitState(RangeSliderState state);
        ObservableCollection<RangeSliderPreset> Presets { get; set; }
    }

}
