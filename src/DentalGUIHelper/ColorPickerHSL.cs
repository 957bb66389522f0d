/*
 * Converts between the preview colour and three sliders using the HSL formulas. ColorToSliders
 * splits a colour with ToHsl, and SlidersToColor rebuilds it with FromHsl, keeping the alpha it is
 * handed.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace DentalGUIHelper;

/// <summary>
/// Picks a colour by hue (0 to 360 degrees), saturation and lightness (0 to 1) beside a preview.
/// </summary>
public class ColorPickerHSL : ColorPickerSliderBase
{
    public ColorPickerHSL()
    {
        // No snapping, so hue, saturation and lightness can take fractional values.
        H = CreateSlider(360, 1, 15, false);
        S = CreateSlider(1, 0.01, 0.1, false);
        L = CreateSlider(1, 0.01, 0.1, false);
        BuildLayout(("H", H), ("S", S), ("L", L));
    }

    /// <summary>
    /// Hue in degrees, 0 to 360.
    /// </summary>
    public Slider H { get; }

    /// <summary>
    /// Saturation, 0 to 1.
    /// </summary>
    public Slider S { get; }

    /// <summary>
    /// Lightness, 0 to 1.
    /// </summary>
    public Slider L { get; }

    protected override void ColorToSliders(Color color)
    {
        ToHsl(color, out double h, out double s, out double l);
        H.Value = h;
        S.Value = s;
        L.Value = l;
    }

    protected override Color SlidersToColor(byte alpha)
    {
        return FromHsl(alpha, H.Value, S.Value, L.Value);
    }

    private static void ToHsl(Color c, out double h, out double s, out double l)
    {
        double r = c.R / 255d, g = c.G / 255d, b = c.B / 255d;
        double max = Math.Max(r, Math.Max(g, b));
        double min = Math.Min(r, Math.Min(g, b));
        double d = max - min;
        l = (max + min) / 2;
        // Greys have no hue; both hue and saturation are set to 0.
        if (d == 0)
        {
            h = 0;
            s = 0;
            return;
        }
        s = d / (1 - Math.Abs(2 * l - 1));
        if (max == r)
            h = 60 * (((g - b) / d) % 6);
        else if (max == g)
            h = 60 * ((b - r) / d + 2);
        else
            h = 60 * ((r - g) / d + 4);
        // C#'s % keeps the sign, e.g. (255, 0, 128) gives about -30 degrees, wrapped here to about
        // 330.
        if (h < 0)
            h += 360;
    }

    private static Color FromHsl(byte a, double h, double s, double l)
    {
        double c = (1 - Math.Abs(2 * l - 1)) * s;
        // Hue 360 wraps to 0, the red sector; e.g. h 120, s 1, l 0.5 gives c 1, x 0 and pure
        // green.
        double hp = (h % 360) / 60;
        double x = c * (1 - Math.Abs(hp % 2 - 1));
        double r = 0, g = 0, b = 0;
        if (hp < 1) { r = c; g = x; }
        else if (hp < 2) { r = x; g = c; }
        else if (hp < 3) { g = c; b = x; }
        else if (hp < 4) { g = x; b = c; }
        else if (hp < 5) { r = x; b = c; }
        else { r = c; b = x; }
        double m = l - c / 2;
        return Color.FromArgb(a, ToByte(r + m), ToByte(g + m), ToByte(b + m));
    }

    /// <summary>
    /// Clamped to 0..1 before scaling so rounding errors cannot wrap the byte.
    /// </summary>
    private static byte ToByte(double v) => (byte)Math.Round(Math.Clamp(v, 0, 1) * 255);
}
