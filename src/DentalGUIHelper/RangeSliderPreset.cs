namespace DentalGUIHelper;

/// <summary>
/// A named pair of range values offered in the RangeSlider's preset menu, which shows Name.
/// A NaN value makes the preset do nothing.
/// </summary>
public class RangeSliderPreset
{
    public RangeSliderPreset()
    {
    }

    public RangeSliderPreset(string name, double lValue, double rValue)
    {
        Name = name;
        LValue = lValue;
        RValue = rValue;
    }

    public string Name { get; set; }

    /// <summary>
    /// The lower value.
    /// </summary>
    public double LValue { get; set; } = double.NaN;

    /// <summary>
    /// The upper value.
    /// </summary>
    public double RValue { get; set; } = double.NaN;

    public override string ToString() => Name;
}
