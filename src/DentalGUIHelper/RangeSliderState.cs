namespace DentalGUIHelper;

/// <summary>
/// The states of both sliders of a RangeSlider. Taken with RangeSlider.RangeSliderState and put
/// back with RangeSlider.CommitState.
/// </summary>
public class RangeSliderState
{
    public RangeSliderState()
    {
    }

    public RangeSliderState(RangeSlider rangeSlider)
    {
        LowerSliderState = rangeSlider.LowerSlider.ValueSliderState;
        UpperSliderState = rangeSlider.UpperSlider.ValueSliderState;
    }

    public ValueSliderState LowerSliderState { get; set; }

    public ValueSliderState UpperSliderState { get; set; }
}
