/*
 * Converts colors between the WPF (System.Windows.Media) and WinForms (System.Drawing) color
 * types, hex and HTML strings, HSV and HSL, and measures brightness and contrast. Most WPF-typed
 * overloads convert their input with ToWinformsColor, call the System.Drawing version, and convert
 * the result back with ToWPFColor. The contrast helpers use two measures. IsHighLuminanceColor
 * picks the direction of an adjustment, and contrastRatio, built on relativeLuminance and
 * calculateLuminanceComponent, decides whether to adjust and by how much. HSV hue is in degrees,
 * while HSL values and gradient offsets are fractions in 0..1.
 */
using Color = System.Windows.Media.Color;

namespace DentalConfig.Utils
{
    using System;

    using Drawing = System.Drawing;

    public static class ColorUtil
    {
        #region Constants

        /// <summary>
        /// The loop runs from 0 to this count inclusive, so the hue gradient gets 7 stops at 1/6
        /// intervals.
        /// </summary>
        private const int HUE_GRADIENT_STEPS_COUNT = 6;
        /// <summary>
        /// Saturation and lightness gradients get 17 stops, at offsets 0, 1/16, ..., 1.
        /// </summary>
        private const int GRADIENT_STEPS_COUNT = 16;

        #endregion Constants

        #region Extension Methods

        /// <summary>
        /// ColorTranslator.ToHtml returns a name rather than a hex code for named and system
        /// colors, and its hex form drops alpha.
        /// </summary>
        public static string ToHtml(this Drawing.Color color)
        {
            return Drawing.ColorTranslator.ToHtml(color);
        }

        public static string ToHtml(this Color color)
        {
            // The color built by ToWinformsColor is not a named color, so this yields "#RRGGBB"
            // and the alpha channel is lost.
            return Drawing.ColorTranslator.ToHtml(color.ToWinformsColor());
        }

        public static Drawing.Color FromHtml(this string html)
        {
            return Drawing.ColorTranslator.FromHtml(html);
        }

        public static Color ToWPFColor(this Drawing.Color color)
        {
            Color wpfColor = new Color
            {
                A = color.A,
                R = color.R,
                B = color.B,
                G = color.G
            };
            return wpfColor;
        }

        /// <summary>
        /// Folds the brush's Opacity into the color's alpha. For example, alpha 200 with Opacity
        /// 0.5 gives alpha 100. The cast truncates, and the brush is not changed because Color is a
        /// struct copied out of it.
        /// </summary>
        public static Color ColorWithAppliedOpacity(this System.Windows.Media.SolidColorBrush brush)
        {
            var opacity = brush.Opacity;
            var origColor = brush.Color;
            int alpha = origColor.A;

            alpha = (int)(alpha * opacity);

            origColor.A = (byte)alpha;
            return origColor;
        }

        public static System.Windows.Media.Brush ToBrush(this Drawing.Color color)
        {
            var wpfColor = color.ToWPFColor();
            return new System.Windows.Media.SolidColorBrush(wpfColor);
        }

        public static Drawing.Color ToWinformsColor(this Color color)
        {
            return Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static Drawing.Color GetRandomWinformsColor()
        {
            var rnd = new Random(DateTime.Now.Millisecond);

            // The three-argument FromArgb makes the color fully opaque (alpha 255).
            return Drawing.Color.FromArgb(
                rnd.Next(256),
                rnd.Next(256),
                rnd.Next(256));
        }

        /// <summary>
        /// Brightness is scaled to 0..1: white gives 255×1000/255000 = 1.0 and black gives 0.0, and
        /// anything above 0.5 counts as light. Green weighs most, so pure green (0.587) is light
        /// while pure red (0.299) and pure blue (0.114) are not.
        /// </summary>
        public static bool IsHighLuminanceColor(Color color)
        {
            // http://www.w3.org/TR/AERT#color-contrast
            var brightness = ((int)color.R * 299 + (int)color.G * 587 + (int)color.B * 114) / 255000.0;
            return (brightness > 0.5);
        }

        // Returns the contrast ratio of two colors.
        // http://www.w3.org/TR/2008/REC-WCAG20-20081211/#contrast-ratiodef
        // Uses the relative luminance method.
        public static double contrastRatio(Drawing.Color a, Drawing.Color b)
        {
            // Each luminance lies in 0..1, so the ratio ranges from 1 for equal luminance to 21
            // for white against black (1.05 / 0.05).
            var la = relativeLuminance(a);
            var lb = relativeLuminance(b);

            // lighter color is numerator, darker is denominator
            var lighterIsA = la > lb;
            var lighter = lighterIsA ? la : lb;
            var darker = lighterIsA ? lb : la;

            // The 0.05 offsets keep the ratio finite when the darker color is pure black.
            return (lighter + 0.05) / (darker + 0.05);
        }

        /// <summary>
        /// This is a weighted sum of the linearized channels with green dominant, so pure green has
        /// luminance about 0.72 and pure blue about 0.07.
        /// </summary>
        private static double relativeLuminance(Drawing.Color c)
        {
            var r = calculateLuminanceComponent(c.R);
            var g = calculateLuminanceComponent(c.G);
            var b = calculateLuminanceComponent(c.B);
            return 0.2126 * r + 0.7152 * g + 0.0722 * b;
        }

        private static double calculateLuminanceComponent(byte c)
        {
            // Converts an sRGB byte to linear light. Small values are scaled linearly and larger
            // ones go through the power curve; for example, 128 becomes 0.502 and then about 0.21.
            var sRgb = c / 255.0;
            return sRgb <= 0.03928 ? sRgb / 12.92 : Math.Pow((sRgb + 0.055) / 1.055, 2.4);
        }

        /// <summary>
        /// Only ever lightens, and only when the background is dark by IsHighLuminanceColor and the
        /// current contrast is below target. A target of 1 or less, a light background, or enough
        /// contrast returns the color unchanged.
        /// </summary>
        public static Drawing.Color GetLuminanceAdjustedColorForBackground(Drawing.Color backgroundColor, Drawing.Color colorToAdjust, double targetContrast)
        {
            if (targetContrast > 1)
            {
                var isHighLuminanceColor = IsHighLuminanceColor(backgroundColor.ToWPFColor());
                var contrast = contrastRatio(backgroundColor, colorToAdjust);
                if (!isHighLuminanceColor && contrast < targetContrast)
                {
                    // Amount to lighten image colors by so that contrast is appropriate. This was derived empirically.
                    var lightenPercent = (float)(1f - 1.0f / (1 + targetContrast - contrast));
                    colorToAdjust = System.Windows.Forms.ControlPaint.Light(colorToAdjust, lightenPercent);
                }
            }

            return colorToAdjust;
        }

        public static Color GetLuminanceAdjustedColorForBackground(Color backgroundColor, Color colorToAdjust, double targetContrast)
        {
            // The background comes first here, whereas CalculateContrastingColor takes the color
            // to adjust first.
            return GetLuminanceAdjustedColorForBackground(backgroundColor.ToWinformsColor(), colorToAdjust.ToWinformsColor(), targetContrast).ToWPFColor();
        }

        /// <summary>
        /// Adjusts in either direction: darkens against a light opposing color and lightens against
        /// a dark one, and only when the contrast is below a target above 1.
        /// </summary>
        public static Drawing.Color CalculateContrastingColor(Drawing.Color colorToAdjust, Drawing.Color opposingColor, double targetContrast)
        {
            if (targetContrast > 1)
            {
                var originalContrast = contrastRatio(opposingColor, colorToAdjust);
                if (originalContrast < targetContrast)
                {
                    // Amount to lighten image colors by so that contrast is appropriate. This was derived empirically.
                    var amountAdjust = (float)(1f - 1.0f / (1 + targetContrast - originalContrast));
                    return IsHighLuminanceColor(opposingColor.ToWPFColor()) ?
                        System.Windows.Forms.ControlPaint.Dark(colorToAdjust, amountAdjust) :
                        System.Windows.Forms.ControlPaint.Light(colorToAdjust, amountAdjust);
                }
            }

            return colorToAdjust;
        }

        public static Color CalculateContrastingColor(Color colorToAdjust, Color opposingColor, double targetContrast)
        {
            return CalculateContrastingColor(colorToAdjust.ToWinformsColor(), opposingColor.ToWinformsColor(), targetContrast).ToWPFColor();
        }

        /// <summary>
        /// Multiplies by 256 and clamps, so 0.5 becomes 128, 1.0 becomes 256 and is clamped to 255,
        /// and negative values become 0.
        /// </summary>
        public static byte ConvertOpacityToAlpha(float opacity_0_to_1)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Floor(opacity_0_to_1 * 256)));
        }

        public static float ConvertAlphaToOpacity(byte alpha_0_to_255)
        {
            // Divides by 255 and rounds to two decimals, so 128 becomes 0.50 and 255 becomes 1.
            // Together with ConvertOpacityToAlpha, an opacity of 0.5 survives a round trip.
            return (float)Math.Max(0, Math.Min(1, Math.Round((float)alpha_0_to_255 / byte.MaxValue, 2)));
        }

        public static Drawing.Color GroupSelectorAdjustContrast(this Drawing.Color color, float scaleFactor, float threshold)
        {
            // Delegates to the WPF overload, so the result is always fully opaque.
            return color.ToWPFColor().GroupSelectorAdjustContrast(scaleFactor, threshold).ToWinformsColor();
        }

        /// <summary>
        /// Adjusts contrast of the selected color if it's average color value is above selected threshold
        /// </summary>
        /// <param name="color"></param>
        /// <param name="scaleFactor">Multiplier of each RGB component</param>
        /// <param name="threshold">Average of RGB component required to apply the scaling</param>
        /// <returns></returns>
        public static Color GroupSelectorAdjustContrast(this Color color, float scaleFactor, float threshold)
        {
            var groupColor = color;
            var avgColorValue = (groupColor.B + groupColor.G + groupColor.R) / 3.0f;
            if (avgColorValue > threshold)
            {
                // Shrinks the factor so colors brighter than the threshold are pulled down in
                // proportion. For example, average 240 with threshold 120 and factor 1.0 gives a
                // factor of 0.5. Colors at or below the threshold use the factor as given.
                scaleFactor *= (threshold / avgColorValue);
            }

            // Color.Multiply scales all four channels, alpha included, which is why alpha is set
            // back to 255 on the next line.
            groupColor = Color.Multiply(groupColor, scaleFactor);
            groupColor.A = Byte.MaxValue;
            return groupColor;
        }

        /// <summary>
        /// Increases or decreases the colors saturation to fit between a minimum and maximum if it doesn't already
        /// </summary>
        /// <param name="color">The color to clamp</param>
        /// <param name="minSaturation">Minimum saturation bounds</param>
        /// <param name="maxSaturation">Maximum saturation bounds</param>
        /// <returns></returns>
        public static Color ClampSaturation(Color color, float minSaturation, float maxSaturation)
        {
            // Greys have saturation 0 and are skipped, so they are not tinted with the hue 0 that
            // ColorToHSV returns for them.
            ColorToHSV(color, out var h, out var s, out var v);

            if (s > 0 &&
                (s < minSaturation || s > maxSaturation))
            {
                // With bounds 0.2..0.8, saturation 0.9 becomes 0.8 and 0.1 becomes 0.2. Only
                // clamped colors are rebuilt through ColorFromHSV, which makes them opaque;
                // in-range colors keep their exact value.
                s = Math.Min(Math.Max(s, minSaturation), maxSaturation);
                color = ColorFromHSV(h, s, v);
            }

            return color;
        }

        /// <summary>
        /// Adjusts color vividness, the higher the factor, the more vivid/saturated it will be and the opposite
        /// </summary>
        /// <param name="color">The color to adjust</param>
        /// <param name="scaleFactor">The factor to adjust it by</param>
        /// <returns></returns>
        public static Color AdjustSaturation(Color color, float scaleFactor)
        {
            ColorToHSV(color, out var h, out var s, out var v);

            // Unlike ClampSaturation, every color is rebuilt through ColorFromHSV, so the result
            // is opaque and may differ by rounding even with a factor of 1.
            s = Math.Max(0.0, Math.Min((s * scaleFactor), 1.0));

            return ColorFromHSV(h, s, v);
        }

        #endregion Extension Methods

        #region Class Helpers

        public static void ColorToHSV(Color color, out double hue, out double saturation, out double value)
        {
            var max = Math.Max(color.R, Math.Max(color.G, color.B));
            var min = Math.Min(color.R, Math.Min(color.G, color.B));

            // Hue comes from an atan2 of channel differences, converted to degrees and shifted
            // into 0..360. Red (255,0,0) gives 0 and green (0,255,0) gives about 120.
            hue = Math.Atan2(1.732050808 * (color.G - color.B), 2 * color.R - color.G - color.B) * 360.0 / (2 * Math.PI);
            hue = hue < 0 ? hue + 360.0 : hue;

            // Black yields 0 instead of dividing by zero. Otherwise (200,100,50) gives 1 − 50/200
            // = 0.75, with value 200/255 ≈ 0.78.
            saturation = max == 0 ? 0 : 1d - 1d * min / max;

            value = max / 255.0;
        }

        public static Color ColorFromHSV(double hue, double saturation, double value)
        {
            // Expects hue in degrees and saturation and value in 0..1. hi picks one of six 60°
            // sectors, with 360 wrapping to 0, and f is the position inside that sector. For
            // example, hue 90 at full saturation and value gives hi 1, f 0.5, v 255, q 127 and p
            // 0, so the result is (127, 255, 0).
            var hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            var f = (float)hue / 60 - (float)Math.Floor(hue / 60);

            // The byte casts truncate rather than round, and FromRgb makes every result opaque.
            var v = (byte)((float)value * 255);
            var p = (byte)(v * (1 - (float)saturation));
            var q = (byte)(v * (1 - f * (float)saturation));
            var t = (byte)(v * (1 - (1 - f) * (float)saturation));

            if (hi == 0)
                return Color.FromRgb(v, t, p);
            else if (hi == 1)
                return Color.FromRgb(q, v, p);
            else if (hi == 2)
                return Color.FromRgb(p, v, t);
            else if (hi == 3)
                return Color.FromRgb(p, q, v);
            else if (hi == 4)
                return Color.FromRgb(t, p, v);
            else
                return Color.FromRgb(v, p, q);
        }

        /// <summary>
        /// Does linear interpolation between two colors and returns a new result.
        /// The parameter 't' determines how much to favor <see cref="colorA"/> over <see cref="colorB"/>. Usually between 0 and 1.
        /// </summary>
        /// <param name="colorA"></param>
        /// <param name="colorB"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static Drawing.Color Mix(this Drawing.Color colorA, Drawing.Color colorB, double t)
        {
            // t weights colorA: t 1 returns colorA and t 0 returns colorB. With t 0.25 and red
            // channels 200 and 100, red is 50 + 75 = 125. The cast truncates, and FromArgb
            // requires each result to stay within 0..255.
            int LerpInt(int a, int b) => (int)(a * t + b * (1 - t));
            return Drawing.Color.FromArgb(
                LerpInt(colorA.A, colorB.A),
                LerpInt(colorA.R, colorB.R),
                LerpInt(colorA.G, colorB.G),
                LerpInt(colorA.B, colorB.B)
            );
        }

        public static System.Windows.Media.GradientStopCollection CalculateHueGradient(double saturation, double lightness)
        {
            var hueGradientStops = new System.Windows.Media.GradientStopCollection();
            for (var i = 0; i <= HUE_GRADIENT_STEPS_COUNT; ++i)
            {
                // The same fraction serves as hue and stop offset; offsets 0 and 1 both produce
                // red, closing the spectrum.
                var h = i / (float)HUE_GRADIENT_STEPS_COUNT;
                hueGradientStops.Add(new System.Windows.Media.GradientStop(
                    ColorFromHSL(h, saturation, lightness),
                    h));
            }

            return hueGradientStops;
        }

        public static System.Windows.Media.GradientStopCollection CalculateSaturationGradient(double hue, double lightness)
        {
            var saturationGradientStops = new System.Windows.Media.GradientStopCollection();
            for (var i = 0; i <= GRADIENT_STEPS_COUNT; ++i)
            {
                // The saturation equals the offset, so the first stop is the grey of the given
                // lightness.
                var s = i / (float)GRADIENT_STEPS_COUNT;
                saturationGradientStops.Add(new System.Windows.Media.GradientStop(
                    ColorFromHSL(hue, s, lightness),
                    s));
            }
            return saturationGradientStops;
        }

        public static System.Windows.Media.GradientStopCollection CalculateLightnessGradient(double hue, double saturation)
        {
            var lightnessGradientStops = new System.Windows.Media.GradientStopCollection();
            for (var i = 0; i <= GRADIENT_STEPS_COUNT; ++i)
            {
                // The end stops are black at lightness 0 and white at lightness 1, whatever the
                // hue and saturation.
                var l = i / (float)GRADIENT_STEPS_COUNT;
                lightnessGradientStops.Add(new System.Windows.Media.GradientStop(
                    ColorFromHSL(hue, saturation, l),
                    l));
            }

            return lightnessGradientStops;
        }

        /// <summary>
        /// Hue, saturation, lightness and alpha are all fractions in 0..1.
        /// </summary>
        public static Color ColorFromHSL(double hue, double saturation, double lightness, double alpha = 1)
        {
            double r = 0;
            double g = 0;
            double b = 0;

            // Lightness 0 skips everything and leaves black. Saturation 0 gives a grey whose
            // channels all equal the lightness.
            if (lightness != 0)
            {
                if (saturation == 0)
                {
                    r = g = b = lightness;
                }
                else
                {
                    double temp2;

                    // temp2 is the strongest channel level and temp1 = 2 × lightness − temp2 the
                    // weakest. For example, hue 0, saturation 1 and lightness 0.5 give temp2 1 and
                    // temp1 0, which comes out as pure red (255, 0, 0).
                    if (lightness < 0.5)
                    {
                        temp2 = lightness * (1.0 + saturation);
                    }
                    else
                    {
                        temp2 = (lightness + saturation) - (lightness * saturation);
                    }

                    var temp1 = 2.0 * lightness - temp2;

                    // Red and blue sample the channel curve a third of a turn ahead of and behind
                    // green.
                    r = GetRGBColorChannel(temp1, temp2, hue + (1.0 / 3.0));
                    g = GetRGBColorChannel(temp1, temp2, hue);
                    b = GetRGBColorChannel(temp1, temp2, hue - (1.0 / 3.0));
                }
            }

            // Each fraction is rounded to a byte, unlike the truncating casts in ColorFromHSV.
            return Color.FromArgb(
                (byte)Math.Round(alpha * 255d),
                (byte)Math.Round(r * 255d),
                (byte)Math.Round(g * 255d),
                (byte)Math.Round(b * 255d));
        }

        private static double GetRGBColorChannel(double min, double max, double hue)
        {
            // Wraps by at most one turn, which covers hue ± 1/3 for a hue in 0..1.
            if (hue < 0)
            {
                hue += 1.0;
            }
            else if (hue > 1)
            {
                hue -= 1.0;
            }
            // The channel follows a trapezoid over the turn. It rises from min to max over the
            // first sixth, holds max until one half, falls back to min by two thirds, and stays at
            // min after that.
            if ((6.0 * hue) < 1.0)
            {
                return (min + (max - min) * 6.0 * hue);
            }
            if ((2.0 * hue) < 1.0)
            {
                return max;
            }

            return hue < 2.0 / 3.0 ? (min + (max - min) * ((2.0 / 3.0) - hue) * 6.0) : min;
        }

        public static string ColorToHexCode(Color color, bool includeAlpha = false)
        {
            // Produces uppercase two-digit hex with alpha first when requested. For example, A
            // 128, R 255, G 0, B 16 gives "#80FF0010", or "#FF0010" without alpha.
            return "#" + (includeAlpha ? color.A.ToString("X2") : string.Empty) +
                color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
        }

        #endregion Class Helpers
    }
}
