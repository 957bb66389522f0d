using System.Windows;
using System.Windows.Input;

namespace DentalGUIHelper;
public interface IValueSlider
{
    /// <summary>
    /// currentValue is nullable like Value. CustomStepSize and CustomDecimals are optional and stay
    /// unset when null.
    /// </summary>
    void ConfigureSlider(double minValue, double maxValue, double? currentValue, bool raiseEventChanged, double? CustomStepSize = null, int? CustomDecimals = null);

    /// <summary>
    /// Nullable, so the slider can hold no value at all.
    /// </summary>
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

    /// <summary>
    /// <para>Set if mouse scroll with non focused button should be possible =
    /// the normal wanted behaviour.</para>
    /// </summary>
    bool AllowMouseWheelWithoutFocus { get; set; }

    /// <summary>
    /// null if not implemented, otherwise bool of IsFocused === ActualSliderElementInternal.IsFocused.
    /// </summary>
    bool? IsActualySliderElementFocused { get; }

    /// <returns>true if method is supported and executed succesfull,
    /// false if focus is rejected. null if not supported.</returns>
    bool? FocusActualSliderElement();

    /// <returns>true if method is supported and executed succesfull, false if focus is rejected.</returns>
    bool Focus();

    Visibility Visibility { get; set; }

    bool IsSliderVisibleForMouseWheelScrolling { get; }

    void ValueSlider_MouseWheel(object sender, MouseWheelEventArgs e);
    /// <summary>
    /// Applies a wheel step without needing a MouseWheelEventArgs. The modifier-key speed-up is on
    /// unless false is passed.
    /// </summary>
    void DoMouseWheelEvent(int delta, bool allowCTRLSHIFTHotkeysForSpeed = true);

    void CommitState(ValueSliderState state);
}
