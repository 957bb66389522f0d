using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace DentalGUIHelper;
public interface IRangeSlider
{
    /// <summary>
    /// Sets both limits and both values in one call. raiseEventChanged decides whether change
    /// events fire, and CustomStepSize is optional.
    /// </summary>
    void ConfigureSlider(double lowerValueLimit, double upperValueLimit, double currentLowerValue, double currentUpperValue, bool raiseEventChanged, double? CustomStepSize = null);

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
    /// <summary>
    /// Nullable, so either thumb can have no default value.
    /// </summary>
    double? DefaultLowerValue { get; set; }
    double? DefaultUpperValue { get; set; }

    bool IsFocused { get; }

    /// <summary>
    /// <para>Set if mouse scroll with non focused button should be possible =
    /// the normal wanted behaviour.</para>
    /// </summary>
    bool AllowMouseWheelWithoutFocus { get; set; }

    /// <summary>
    /// null if not implemented, otherwise bool of IsFocused === ActualSliderElementInternal.IsFocused
    /// </summary>
    bool? IsActualySliderElementFocused { get; }

    /// <returns>true if method is supported and executed succesfull, false if focus is rejected. null if not supported.</returns>
    bool? FocusActualSliderElement();

    /// <returns>true if method is supported and executed succesfull, false if focus is rejected.</returns>
    bool Focus();

    Visibility Visibility { get; set; }

    bool IsSliderVisibleForMouseWheelScrolling { get; }

    /// <summary>
    /// Public with the wheel event signature, so a host can forward wheel events from elsewhere,
    /// which matters when AllowMouseWheelWithoutFocus is set.
    /// </summary>
    void RangeSlider_MouseWheel(object sender, MouseWheelEventArgs e);
    void Update();

    void CommitState(RangeSliderState state);
    ObservableCollection<RangeSliderPreset> Presets { get; set; }
}
