namespace DentalGUIHelper;

/// <summary>
/// What a ValueSlider shows: its value and the limits of the slider range. Taken with
/// ValueSlider.ValueSliderState and put back with ValueSlider.CommitState.
/// </summary>
public class ValueSliderState
{
    public ValueSliderState()
    {
    }

    public ValueSliderState(ValueSlider slider)
    {
        Value = slider.Value;
        MinSlider = slider.MinSlider;
        MaxSlider = slider.MaxSlider;
    }

    public double? Value { get; set; }

    public double MinSlider { get; set; }

    public double MaxSlider { get; set; }
}
