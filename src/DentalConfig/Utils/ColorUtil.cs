using System;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using System.Drawing;

namespace DentalConfig.Utils
{
	/// <summary>
	/// Converts between GDI colors (System.Drawing) and WPF colors (System.Windows.Media), adjusts
	/// colors toward a WCAG 2.0 contrast ratio, and converts to and from HSV and HSL.
	/// </summary>
	public static class ColorUtil
	{
		private const int HUE_GRADIENT_STEPS_COUNT = 6;
		private const int GRADIENT_STEPS_COUNT = 16;

		#region extension methods

		public static String ToHtml (this System.Drawing.Color color)
		{
			return System.Drawing.ColorTranslator.ToHtml (color);
		}

		public static String ToHtml (this System.Windows.Media.Color color)
		{
			return System.Drawing.ColorTranslator.ToHtml (color.ToWinformsColor ());
		}

		public static System.Drawing.Color FromHtml (this string html)
		{
			return System.Drawing.ColorTranslator.FromHtml (html);
		}

		public static System.Windows.Media.Color ToWPFColor (this System.Drawing.Color color)
		{
			// Copies each channel one by one, so alpha is kept as it is.
			return new System.Windows.Media.Color { A = color.A, R = color.R, B = color.B, G = color.G };
		}

		public static System.Windows.Media.Color ColorWithAppliedOpacity (this SolidColorBrush brush)
		{
			var opacity = brush.Opacity;
			var color = brush.Color;
			int alpha = color.A;
			// Opacity is expected in [0,1] and scales the alpha. Example: A=200 with Opacity 0.5
			// gives 100. The cast truncates.
			alpha = (int)(alpha * opacity);
			color.A = (byte)alpha;
			return color;
		}

		public static System.Windows.Media.Brush ToBrush (this System.Drawing.Color color)
		{
			return new SolidColorBrush (color.ToWPFColor ());
		}

		public static System.Drawing.Color ToWinformsColor (this System.Windows.Media.Color color)
		{
			return System.Drawing.Color.FromArgb (color.A, color.R, color.G, color.B);
		}

		public static System.Drawing.Color GetRandomWinformsColor ()
		{
			// The seed is only the current millisecond (0–999), so calls made within the same
			// millisecond return the same color.
			var random = new Random (DateTime.Now.Millisecond);
			return System.Drawing.Color.FromArgb (random.Next (256), random.Next (256), random.Next (256));
		}

		/// <summary>
		/// GetLuminanceAdjustedColorForBackground, aber auf dem Farbraum des GDI Colors.
		/// Hält sich zum Boden (Nahezu 0) dran.
		/// </summary>
		public static System.Drawing.Color GetLuminanceAdjustedColorForBackground (System.Drawing.Color backgroundColor, System.Drawing.Color colorToAdjust, double targetContrast)
		{
			// A contrast ratio is never below 1, so a target of 1 or less returns the color
			// unchanged.
			if (targetContrast > 1.0) {
				var bgIsLightColor = IsHighLuminanceColor(backgroundColor.ToWPFColor());
				double actualContrast = contrastRatio (backgroundColor, colorToAdjust);
				// Only a dark background (by the NTSC check) triggers an adjustment. On a light
				// background the color is always returned as is.
				if (!bgIsLightColor && actualContrast < targetContrast) {
					// if color is naturaly greyscale, invert it
					if (colorToAdjust.R == colorToAdjust.G && 
						colorToAdjust.G == colorToAdjust.B) {
						// Example: grey 40 becomes 215. FromArgb with three values yields an
						// opaque color, so any alpha of the input is lost.
						int value = 255 - colorToAdjust.R;
						colorToAdjust = System.Drawing.Color.FromArgb(value, value, value);
					} else {
						// Because actualContrast < targetContrast here, the result is in (0,1) and
						// grows with the gap. Example: target 4.5, actual 2.0 gives 1 - 1/3.5 ≈
						// 0.71.
						var aggressivity = 1.0f - (float)(1.0f / (1 + targetContrast - actualContrast));
						colorToAdjust = System.Windows.Forms.ControlPaint.Light (colorToAdjust, aggressivity);
					}
				}
			}
			return colorToAdjust;
		}

		/// <summary>
		/// Ist angelehnt an den Kontrast-Aglorithmus der WCAG 2.0.
		/// Erhöht bei dunklem Hintergrund (backgroundColor) die Helligkeit der colorToAdjust, wenn der Kontrastwert (WCAG 2.0-Algorithmus) unter targetContrast liegt.
		/// Für den "target-Contrast" wird der WCAG-2.0 Kontrastalgo als Berechnungsquelle herangezeogen.
		/// </summary>
		/// <returns>The luminance adjusted color for background.</returns>
		/// <param name="backgroundColor">Color of opposing color.</param>
		/// <param name="colorToAdjust">Color of this color.</param>
		/// <param name="targetContrast">Wert [1,23;21]</param>
		public static System.Windows.Media.Color GetLuminanceAdjustedColorForBackground (System.Windows.Media.Color backgroundColor, System.Windows.Media.Color colorToAdjust, double targetContrast)
		{
			var result = GetLuminanceAdjustedColorForBackground (backgroundColor.ToWinformsColor (), colorToAdjust.ToWinformsColor (), targetContrast);

			return result.ToWPFColor();
		}

		/// <summary>
		/// Berechnet die Kontrastfarbe für colorToAdjust relativ zu oppossingColor.
		/// Die Farbe auf die der Kontrastalgorithmus angewendet wird, wird in ihrem RGB-Farbraum belassen und lediglich im Grau-Wert verschoben. Die Kontrastfarbe wird verursacht.
		/// Der Kontrastalgorithmus liefert einen möglichst wenig intrussiven Kontrast (laut W3C WCAG 2.0). 
		/// </summary>
		/// <param name="targetContrast">1,23 minimal. Laut WCAG 2.0 ist 21 max (weiß auf schwarz).</param>
		/// <returns>The contrasting color.</returns>
		public static System.Drawing.Color CalculateContrastingColor (System.Drawing.Color colorToAdjust, System.Drawing.Color opposingColor, double targetContrast)
		{
			if (targetContrast > 1) {
				double actualContrast = contrastRatio (opposingColor, colorToAdjust);
				if (actualContrast < targetContrast) {
					var aggressivity = 1.0f - (float)(1.0f / (1 + targetContrast - actualContrast));
					// The direction follows the NTSC brightness of the opposing color: a dark one
					// lightens colorToAdjust, a light one darkens it.
					if (!IsHighLuminanceColor (opposingColor.ToWPFColor ())) {
						return System.Windows.Forms.ControlPaint.Light (colorToAdjust, aggressivity);
					} else {
						return System.Windows.Forms.ControlPaint.Dark (colorToAdjust, aggressivity);
					}
				}
			}
			return colorToAdjust;
		}


		/// <summary>
		/// Berechnet die Kontrastfarbe für colorToAdjust relativ zu oppossingColor.
		/// Die Farbe auf die der Kontrastalgorithmus angewendet wird, wird in ihrem RGB-Farbraum belassen und lediglich im Grau-Wert verschoben. Die Kontrastfarbe wird verursacht.
		/// Der Kontrastalgorithmus liefert einen möglichst wenig intrussiven Kontrast (laut W3C WCAG 2.0). 
		/// </summary>
		/// <param name="targetContrast">1,23 minimal. Laut WCAG 2.0 ist 21 max (weiß auf schwarz).</param>
		/// <returns>The contrasting color.</returns>
		public static System.Windows.Media.Color CalculateContrastingColor (System.Windows.Media.Color colorToAdjust, System.Windows.Media.Color opposingColor, double targetContrast)
		{
			var result = CalculateContrastingColor (colorToAdjust.ToWinformsColor (), opposingColor.ToWinformsColor (), targetContrast);
			return result.ToWPFColor();
		}


		public static byte ConvertOpacityToAlpha (float opacity_0_to_1)
		{
			// Scales by 256, floors, then clamps. Example: 0.5 gives 128, and 1.0 gives 256, which
			// is clamped to 255.
			return ((byte)Math.Max(0, Math.Min(255, (int)Math.Floor(opacity_0_to_1 * 256.0))));
		}

		public static float ConvertAlphaToOpacity (byte alpha_0_to_255)
		{
			// Rounded to two decimals. Example: 128/255 ≈ 0.502 gives 0.5.
			return (float)Math.Max(0, Math.Min(1f, (float)Math.Round(alpha_0_to_255 / 255.0, 2)));
		}

		#endregion

		#region color calculation algos

		/// <summary>
		/// Skaliert die Farbe mit scaleFactor; liegt der Durchschnitt der Farbkanäle über threshold, wird stärker abgedunkelt.
		/// </summary>
		/// <returns>The adjusted color.</returns>
		/// <param name="color">Color.</param>
		/// <param name="scaleFactor">Scale factor.</param>
		/// <param name="threshold">Threshold.</param>
		public static System.Drawing.Color GroupSelectorAdjustContrast (this System.Drawing.Color color, float scaleFactor, float threshold)
		{
			return color.ToWPFColor().GroupSelectorAdjustContrast(scaleFactor, threshold).ToWinformsColor();
		}

		/// <summary>
		/// Skaliert die Farbe mit scaleFactor; liegt der Durchschnitt der Farbkanäle über threshold, wird stärker abgedunkelt.
		/// </summary>
		/// <returns>The adjusted color.</returns>
		/// <param name="color">Color.</param>
		/// <param name="scaleFactor">Scale factor.</param>
		/// <param name="threshold">Threshold.</param>
		public static System.Windows.Media.Color GroupSelectorAdjustContrast (this System.Windows.Media.Color color, float scaleFactor, float threshold)
		{
			var newCol = color;
			float averageOfColChannels = (newCol.B + newCol.G + newCol.R) / 3f;
			// Bright colors are scaled down further. Example: an average of 200 with a threshold
			// of 150 multiplies scaleFactor by 0.75.
			if (averageOfColChannels > threshold) {
				scaleFactor *= threshold / averageOfColChannels;
			}

			newCol = System.Windows.Media.Color.Multiply (newCol, scaleFactor);
			// Color.Multiply scales alpha as well, so alpha is reset to fully opaque.
			newCol.A = 255;
			return newCol;
		}

		/// <summary>
		/// Begrenzt die Sättigung (HSV) der Farbe auf [minSaturation; maxSaturation]. Grau bleibt Grau.
		/// </summary>
		public static System.Windows.Media.Color ClampSaturation (System.Windows.Media.Color color, float minSaturation, float maxSaturation)
		{
			double hue;
			double saturation;
			double value;
			ColorToHSV (color, out hue, out saturation, out value);
			// Saturation 0 means grey. Its hue is meaningless, so grey is returned untouched even
			// when minSaturation is above 0.
			if (saturation > 0.0) {
				if (saturation < minSaturation || saturation > maxSaturation)
				{
					saturation = Math.Min (Math.Max (saturation, minSaturation), maxSaturation);
					return ColorFromHSV (hue, saturation, value);
				}
			}
			return color;
		}

		/// <summary>
		/// Erhöht die Sättigung der Farbe um den Faktor scaleFactor. Verändert die Hue- und die Value-Komponente im HSV-Farbraum nicht.
		/// Kurzzeitmethode. Verhalten ausgewählter Farben:
		/// - Auf 0 (Grau) kann nicht zusätzlich erhöht werden (Grau bleibt Grau)
		/// </summary>
		/// <returns>The saturatued color.</returns>
		/// <param name="color">Color to adjust..</param>
		/// <param name="scaleFactor">Scale factor erhöht im HSV-Raum den Faktor der Sättigung dieser Frabe multiplikativ. 0 <= 1 reduziert den Sättigungsfaktor. 1 <= lässt den Sättigungsfaktor steigen.</param>
		public static System.Windows.Media.Color AdjustSaturation (System.Windows.Media.Color color, float scaleFactor)
		{
			double hue;
			double saturation;
			double value;
			ColorToHSV (color, out hue, out saturation, out value);
			// Clamped to [0,1]. Example: 0.6 scaled by 2 gives 1.
			saturation = Math.Max(0, Math.Min(saturation * scaleFactor, 1));
			return ColorFromHSV (hue, saturation, value);
		}


		/// <summary>
		/// Converts a Color into its HSV (also called HSB) values.
		/// </summary>
		/// <param name="color">The Color to convert</param>
		/// <param name="hue">The Color's hue value [0, 360[</param>
		/// <param name="saturation">The Color's saturation value [0, 1]</param>
		/// <param name="value">The Color's brightness value [0, 1]</param>
		public static void ColorToHSV (System.Windows.Media.Color color, out double hue, out double saturation, out double value)
		{
			int max = Math.Max (color.R, Math.Max (color.G, color.B));
			int min = Math.Min (color.R, Math.Min (color.G, color.B));

			// Takes the hue from the angle in the chroma plane. 1.732050808 is √3, and
			// 57.295779513 converts radians to degrees. Example: pure green gives atan2(441.7,
			// -255) = 120°.
			hue = Math.Atan2 (1.732050808 * (color.G - color.B), 2 * color.R - color.G - color.B) * 57.295779513;
			// Atan2 returns (-180,180], so this shifts the result into [0,360).
			hue = hue < 0 ? hue + 360 : hue;
			// Black (max 0) gets saturation 0, which avoids a division by zero.
			saturation = max == 0 ? 0 : 1d - 1d * min / max;
			value = max / 255d;
		}

		public static System.Windows.Media.Color ColorFromHSV (double hue, double saturation, double value)
		{
			// Hue is in degrees here. Hue 360 gives sector 6 % 6 = 0, the same as 0.
			int hi = Convert.ToInt32 (Math.Floor (hue / 60)) % 6;
			float f = (float)hue / 60 - (float)Math.Floor (hue / 60);

			// Truncates rather than rounds. Example: value 0.5 gives 127.
			byte v = (byte)((float)value * 255);
			byte p = (byte)(v * (1 - (float)saturation));
			byte q = (byte)(v * (1 - f * (float)saturation));
			byte t = (byte)(v * (1 - (1 - f) * (float)saturation));

			if (hi == 0)
				return System.Windows.Media.Color.FromRgb (v, t, p);
			else if (hi == 1)
				return System.Windows.Media.Color.FromRgb (q, v, p);
			else if (hi == 2)
				return System.Windows.Media.Color.FromRgb (p, v, t);
			else if (hi == 3)
				return System.Windows.Media.Color.FromRgb (p, q, v);
			else if (hi == 4)
				return System.Windows.Media.Color.FromRgb (t, p, v);
			else
				return System.Windows.Media.Color.FromRgb (v, p, q);
		}

		public static System.Drawing.Color Mix (this System.Drawing.Color colorA, System.Drawing.Color colorB, double t)
		{
			// t weights colorA: t=1 gives colorA and t=0 gives colorB. Example: mixing 200 with
			// 100 at t=0.25 gives 125. A t outside [0,1] can push a channel out of 0..255, and
			// FromArgb then throws.
			int LerpInt(int a, int b) => (int) ((a * t) + (b * (1-t)));
			return System.Drawing.Color.FromArgb(LerpInt(colorA.A, colorB.A), LerpInt(colorA.R, colorB.R), LerpInt(colorA.G, colorB.G), LerpInt(colorA.B, colorB.B));
		}

		public static GradientStopCollection CalculateHueGradient (double saturation, double lightness)
		{
			var result = new GradientStopCollection ();
			// Gives 7 stops, one at each 60° of hue. Hue 0 and 1 are both red, so the two ends
			// match.
			for (var i = 0; i <= HUE_GRADIENT_STEPS_COUNT; i++) {
				var val = (float)i / (float)HUE_GRADIENT_STEPS_COUNT;
				result.Add (new GradientStop (ColorFromHSL (val, saturation, lightness), val));
			}

			return result;
		}

		public static GradientStopCollection CalculateSaturationGradient (double hue, double lightness)
		{
			var result = new GradientStopCollection ();
			// Gives 17 stops spaced 1/16 apart, including both 0 and 1.
			for (var i = 0; i <= GRADIENT_STEPS_COUNT; i++) {
				var val = (float)i / (float)GRADIENT_STEPS_COUNT;
				result.Add (new GradientStop (ColorFromHSL (hue, val, lightness), val));
			}

			return result;
		}

		public static GradientStopCollection CalculateLightnessGradient (double hue, double saturation)
		{
			var result = new GradientStopCollection ();
			for (var i = 0; i <= GRADIENT_STEPS_COUNT; i++) {
				var val = (float)i / (float)GRADIENT_STEPS_COUNT;
				result.Add (new GradientStop (ColorFromHSL (hue, saturation, val), val));
			}

			return result;
		}

		/// <summary>
		/// Converts HSL (also called HLS) values into a Color.
		/// </summary>
		/// <param name="hue">The color's hue - the value will be rolled over if it is outside of [0; 1]</param>
		/// <param name="saturation">The color's saturation value [0; 1]</param>
		/// <param name="lightness">The color's lightness value [0; 1]</param>
		/// <returns></returns>
		public static System.Windows.Media.Color ColorFromHSL (double hue, double saturation, double lightness, double alpha = 1)
		{
			// Hue here is a fraction in [0,1], not degrees as in ColorFromHSV.
			var r = 0.0;
			var g = 0.0;
			var b = 0.0;

			if (lightness != 0)
			{
				if (saturation == 0)
					g = b = r = lightness;
				else
				{
					double temp2;

					// Example: lightness 0.25 and saturation 0.5 give temp2 = 0.375 and temp1 =
					// 0.125.
					if (lightness < 0.5)
						temp2 = lightness * (1.0 + saturation);
					else
						temp2 = lightness + saturation - (lightness * saturation);

					var temp1 = 2.0 * lightness - temp2;

					r = GetRGBColorChannel (temp1, temp2, hue + (1.0 / 3.0));
					g = GetRGBColorChannel (temp1, temp2, hue);
					b = GetRGBColorChannel (temp1, temp2, hue - (1.0 / 3.0));
				}
			}

			return System.Windows.Media.Color.FromArgb ((byte)Math.Round (alpha * 255.0), (byte)Math.Round (r * 255.0), (byte)Math.Round (g * 255.0), (byte)Math.Round (b * 255.0));
		}

		private static double GetRGBColorChannel (double min, double max, double hue)
		{
			// Wraps by one unit only. This is enough for hue ±1/3 when the hue is in [0,1].
			if (hue < 0.0)
				++hue;
			else if (hue > 1.0)
				--hue;

			if (hue < 1.0 / 6.0)
				return min + (max - min) * 6.0 * hue;
			else if (hue < 1.0 / 2.0)
				return max;
			else if (hue < 2.0 / 3.0)
				return min + (max - min) * (2.0 / 3.0 - hue) * 6.0;
			else
				return min;
		}

		/// <summary>
		/// Writes uppercase hex, e.g. "#FF8000", or "#80FF8000" with alpha first.
		/// </summary>
		public static string ColorToHexCode (System.Windows.Media.Color color, bool includeAlpha = false)
		{
			var result = "#";
			if (includeAlpha) {
				result += color.A.ToString ("X2");
			}
			result += color.R.ToString ("X2");
			result += color.G.ToString ("X2");
			result += color.B.ToString ("X2");
			return result;
		}
		#endregion

		#region luminance; Weber's Law, NTSC formula

		/// <summary>
		/// Color luminance is defined in the W3C's Web Content Accessibility Guidelines 2.0 as:
		/// <para></para> 
		/// L = 0.2126 * R + 0.7152 * G + 0.0722 * B where 
		/// <para></para> 
		/// R, G and B are defined as:<para></para> 
		/// - if RsRGB &lt;= 0.03928 then R = RsRGB/12.92 else R = ((RsRGB+0.055)/1.055) ^ 2.4<para></para>
		/// - if GsRGB &lt;= 0.03928 then G = GsRGB/12.92 else G = ((GsRGB+0.055)/1.055) ^ 2.4<para></para>
		/// - if BsRGB &lt;= 0.03928 then B = BsRGB/12.92 else B = ((BsRGB+0.055)/1.055) ^ 2.4<para></para>
		/// and RsRGB, GsRGB, and BsRGB are defined as:<para></para>
		/// 
		/// - RsRGB = R8bit/255<para></para> 
		/// - GsRGB = G8bit/255<para></para> 
		/// - BsRGB = B8bit/255<para></para> 
		/// <para></para> 
		/// The "^" character is the exponentiation operator.  (Formula taken from http://www.w3.org/TR/2008/REC-WCAG20-20081211/#relativeluminancedef in December 2008.)<para></para> 
		/// </summary>
		/// <param name="c">Col to calculate luminance for.</param>
		/// <returns></returns>
		private static double relativeLuminance (System.Drawing.Color c)
		{
			double rSRGB = calculateLuminanceComponent (c.R);
			double gSRGB = calculateLuminanceComponent (c.G);
			double bSRGB = calculateLuminanceComponent (c.B);
			// The weights sum to 1, so the result lies in [0,1]: 0 for black, 1 for white.
			return 0.2126 * rSRGB + 0.7152 * gSRGB + 0.0722 * bSRGB;
		}

		/// <summary>
		/// Calculates the luminance component.
		/// </summary>
		/// <returns>The luminance component.</returns>
		/// <param name="c">C.</param>
		private static double calculateLuminanceComponent (byte c)
		{
			var cF = ((double)c) / 255.0;
			// Converts the sRGB value to linear light. Example: 128 gives about 0.216.
			return cF > 0.03928 ? Math.Pow ((cF + 0.055) / 1.055, 2.4) : cF / 12.92;
		}
		#endregion


		#region luminance

		/// <summary>
		/// Helligkeit der Farbe - sehr einfache Berechnung nach der NTSC-Gewichtung.
		/// </summary>
		public static bool IsHighLuminanceColor (System.Windows.Media.Color color)
		{
			// Uses NTSC weights normalized to [0,1]. Example: pure green (0.587) counts as light
			// and pure red (0.299) as dark.
			return (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255.0 > 0.5;
		}


		/// <summary>
		/// Based on W3C's Web Content Accessibility Guidelines.
		/// <para></para>
		/// Returns a value between 1 and 21 - regardless of input sequence. <code>contrastRatio(a, b) == contrastRatio(b, a)</code>.
		/// <para></para>
		/// Formula as stated in the 
		/// <a href="http://www.w3.org/TR/WCAG20/#contrastratiodef">Web Content Accessibility Guidelines 2.0</a>.
		/// </summary>
		public static double contrastRatio (System.Drawing.Color a, System.Drawing.Color b)
		{
			var colAl = relativeLuminance (a);
			var colBl = relativeLuminance (b);
			var aLighter = colAl > colBl;
			var colLighterLum = colAl > colBl ? colAl : colBl;
			var colDarkerLum = aLighter ? colBl : colAl;
			// The 0.05 offset prevents a division by zero. Example: white on black is 1.05/0.05 =
			// 21, and equal colors give 1.
			return (colLighterLum + 0.05) / (colDarkerLum + 0.05);
		}
		#endregion
	}
}
