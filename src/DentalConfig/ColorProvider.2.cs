/*
 * Keeps per-key color tables filled from XML color definition files and answers color and brush
 * lookups from them. Load deserializes a ColorDefinitionList, rejects a repeated Type within one
 * file, and stores each entry under its Type plus an optional postfix in the definition, color,
 * selected, freeform, opacity and shine tables. Most lookups first try a WPF application resource
 * with the given key, when Application.Current exists, then the loaded type-color table, then a
 * default such as White. Conversions between System.Drawing.Color and System.Windows.Media.Color
 * copy the four ARGB channels unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using EnumerableExtensions;

namespace DentalConfig {
	[Serializable]
	public class ColorProvider : IColorProvider {
		
		/// <summary>
		/// All tables share one key space: the definition's Type plus the postfix passed to Load.
		/// SetColor writes only this table.
		/// </summary>
		protected Dictionary<string, Color> m_TypeColors = new Dictionary<string, Color>();
		protected Dictionary<string, Color> m_SelectedColors = new Dictionary<string, Color>();
		protected Dictionary<string, Color> m_FreeformColors = new Dictionary<string, Color>();
		protected Dictionary<string, float> m_TypeOpacities = new Dictionary<string, float>();
		protected Dictionary<string, float> m_TypeShine = new Dictionary<string, float>();
		/// <summary>
		/// Keeps whole definitions for GetColorDefinition and prefix queries, beside the split-out
		/// values in the tables above.
		/// </summary>
		protected Dictionary<string, ColorDefinition> m_ColorDefinitions = new Dictionary<string, ColorDefinition>();
		/// <summary>
		/// Tried after the caller's key and all fallback keys in GetColor(string, params string[]),
		/// and before White.
		/// </summary>
		private const string DefaultFallbackKey = "MaterialDesignColorPaper";
		
		public void Load(string xmlFile) {
			// An empty postfix stores every Type exactly as written in the file.
			Load(xmlFile, "");
		}
		
		/// <summary>
		/// The postfix lets one set of Type names be stored under separate keys, e.g. Type "A" with
		/// postfix "_x" is stored as "A_x".
		/// </summary>
		public void Load(string xmlFile, string keywordPostfix) {
			XmlSerializer deserializer = ConfigBase.GetXmlSerializer(typeof(ColorDefinitionList));
			List<ColorDefinition> colorDefinitions;
			FileStream configFileStream;
			try {
				// FileShare.ReadWrite allows opening a file that another process still holds open
				// for writing.
				configFileStream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}
			// In case a color file could not be read (e.g. when creating a silent installer), we just ignore it.
			catch {
				// A file that cannot be opened leaves every table unchanged and raises no error.
				return;
			}
			using (configFileStream) {
				try {
					// Any deserialization error reaches the caller as a plain Exception that names
					// the file.
					colorDefinitions = (List<ColorDefinition>)deserializer.Deserialize(configFileStream);
				} catch {
					// This should only happen in case a config version update was forgotten
					throw new Exception("Config file " + xmlFile + " has invalid format.");
				}
				HashSet<string> ignoreKeySet = new HashSet<string>();
				foreach (ColorDefinition colorDefinition in colorDefinitions) {
					// The duplicate check uses the raw Type without the postfix and only within
					// this file; entries stored before the repeat stay in the tables when the
					// exception is thrown.
					if (ignoreKeySet.Add(colorDefinition.Type) == false) {
						throw new Exception("Config file " + xmlFile + " has duplicate entry: " + colorDefinition.Type);
					}
					else {
						// The indexer overwrites, so a later Load that reuses a key replaces the
						// earlier entry without error.
						m_ColorDefinitions[ colorDefinition.Type + keywordPostfix ] = colorDefinition;
						// The TypeColor, TypeSelectedColor and TypeFreeformColor getters parse
						// HTML strings with ColorTranslator.FromHtml, so a malformed color string
						// throws here.
						SetPartTypeColorAndOpacityAndShine(colorDefinition.Type + keywordPostfix, colorDefinition.TypeColor, colorDefinition.TypeSelectedColor, colorDefinition.TypeFreeformColor, colorDefinition.Opacity, colorDefinition.Shine);
					}
				}
			}
		}
		
		private void SetPartTypeColorAndOpacityAndShine(string type, Color color, Color selectedColor, Color freeformColor, float opacity, float shine) {
			m_TypeColors[type] = color;
			m_SelectedColors[type] = selectedColor;
			m_FreeformColors[type] = freeformColor;
			// NaN means shine was not set: no entry is written and any earlier value for the key
			// stays. Set values are clamped, e.g. 1.7 becomes 1.0 and -0.2 becomes 0.0.
			if (!float.IsNaN(shine)) {
				if (shine > 1.0f) shine = 1.0f;
				if (shine < 0.0f) shine = 0.0f;
				m_TypeShine[type] = shine;
			}
			// Opacity is always written; a NaN opacity passes both comparisons and is stored as
			// NaN.
			if (opacity > 1.0f) opacity = 1.0f;
			if (opacity < 0.0f) opacity = 0.0f;
			m_TypeOpacities[type] = opacity;
		}
		
		public Color GetColor(string typeStringInConfigFile) {
			return GetColor(typeStringInConfigFile, Color.White);
		}
		
		/// <summary>
		/// Reads only the type-color table and never looks at XAML resources.
		/// </summary>
		public Color GetColor(string typeStringInConfigFile, Color defaultColor) {
			if (m_TypeColors.TryGetValue(typeStringInConfigFile, out Color color))
				return color;
			else
				return defaultColor;
		}
		private bool TryGetColorFromXaml(string resourceKey, out System.Windows.Media.Color outColor) {
			if (System.Windows.Application.Current != null) {
				var resource = System.Windows.Application.Current.TryFindResource(resourceKey);
				// Only a Color resource counts; a brush stored under the same key yields false
				// here.
				if (resource is System.Windows.Media.Color) {
					var color = (System.Windows.Media.Color)resource;
					outColor = color;
					return true;
				}
			}
			outColor = default;
			return false;
		}

		private bool TryGetBrushFromXaml(string resourceKey, out System.Windows.Media.Brush outBrush) {
			if (System.Windows.Application.Current != null) {
				var resource = System.Windows.Application.Current.TryFindResource(resourceKey);
				System.Windows.Media.Brush brush = resource as System.Windows.Media.Brush;
				if (brush != null) {
					outBrush = brush;
					return true;
				}
			}
			outBrush = null;
			return false;
		}

		public Color GetColorFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback) {
			return GetColorFromXamlOrConfig(resourceKey, typeStringInConfigFileFallback, Color.White);
		}

		/// <summary>
		/// Order is XAML Color resource, then config table, then defaultColor.
		/// </summary>
		public Color GetColorFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback, Color defaultColor) {
			if (TryGetColorFromXaml(resourceKey, out var mediaColor))
				return GetColorSystemDrawing(mediaColor);

			return GetColor(typeStringInConfigFileFallback, defaultColor);
		}
		
		public Color GetColorFromXamlOrConfig(string key) {
			return GetColorFromXamlOrConfig(key, key);
		}

		public Color GetColorFromXamlOrConfig(string key, Color defaultColor) {
			return GetColorFromXamlOrConfig(key, key, defaultColor);
		}

		public System.Windows.Media.Brush GetBrushFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback) {
			if (TryGetBrushFromXaml(resourceKey, out var brush))
				return brush;
			else
				return new System.Windows.Media.SolidColorBrush(GetColorWPF(GetColor(typeStringInConfigFileFallback)));
		}
		
		public System.Windows.Media.Brush GetBrushFromXamlOrConfig(string key) {
			return GetBrushFromXamlOrConfig(key, key);
		}

		public System.Windows.Media.Color GetColorWPFFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback) {
			if (TryGetColorFromXaml(resourceKey, out var mediaColor))
				return mediaColor;

			return GetColorWPF(typeStringInConfigFileFallback);
		}

		public System.Windows.Media.Color GetColorWPFFromXamlOrConfig(string key) {
			return GetColorWPFFromXamlOrConfig(key, key);
		}

		public Color GetColorFreeformFromXamlOrConfig(string key) {
			return GetColorFreeformFromXamlOrConfig(key, key);
		}

		public Color GetColorFreeformFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback) {
			if (TryGetColorFromXaml(resourceKey, out var mediaColor))
				return GetColorSystemDrawing(mediaColor);

			// The fallback default is the application's configured freeform color, not White.
			return GetColorFreeform(typeStringInConfigFileFallback, ColorTranslator.FromHtml(ConfigBase.ApplicationSettings.DefaultFreeformColor));
		}

		public System.Windows.Media.Color GetColorWPFFreeformFromXamlOrConfig(string key) {
			return GetColorWPFFreeformFromXamlOrConfig(key, key);
		}

		public System.Windows.Media.Color GetColorWPFFreeformFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback) {
			if (TryGetColorFromXaml(resourceKey, out var mediaColor))
				return mediaColor;

			return GetColorFreeformWPF(typeStringInConfigFileFallback);
		}
		
		public Color GetColorFreeform(string typeStringInConfigFile) {
			return GetColorFreeform(typeStringInConfigFile, ColorTranslator.FromHtml(ConfigBase.ApplicationSettings.DefaultFreeformColor));
		}

		public Color GetColorFreeform(string typeStringInConfigFile, Color defaultColor) {
			if (m_FreeformColors != null && m_FreeformColors.ContainsKey(typeStringInConfigFile)) {
				return m_FreeformColors[typeStringInConfigFile];
			}
			else {
				return defaultColor;
			}
		}
		
		public System.Windows.Media.Color GetColorWPF(string typeStringInConfigFile) {
			return GetWindowsMediaColor(typeStringInConfigFile);
		}

		/// <summary>
		/// Static counterpart of the instance GetColorWPF(string), which looks the key up first.
		/// </summary>
		public static System.Windows.Media.Color GetColorWPF(Color col) {
			return GetWindowsMediaColor(col);
		}

		public static Color GetColorSystemDrawing(System.Windows.Media.Color col) {
			return Color.FromArgb( col.A, col.R, col.G, col.B );
		}

		public static string GetColorHTML(Color col) {
			return ColorTranslator.ToHtml(col);
		}

		public static string GetColorHTML(System.Windows.Media.Color col) {
			return ColorTranslator.ToHtml(GetColorSystemDrawing(col));
		}

		public System.Windows.Media.Color GetColorFreeformWPF(string typeStringInConfigFile) {
			return GetWindowsMediaColorFreeform(typeStringInConfigFile);
		}

		public bool TryGetColorFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback, ref System.Windows.Media.Color c) {
			var resource = System.Windows.Application.Current != null ? System.Windows.Application.Current.TryFindResource(resourceKey) : null;
			if(resource != null && resource is System.Windows.Media.Color) {
				c = (System.Windows.Media.Color)resource;
				return true;
			}
			// When neither source has the key, c keeps the value the caller passed in.
			return TryGetColor(typeStringInConfigFileFallback, ref c);
		}

		public bool TryGetColorFromXamlOrConfig(string key, ref System.Windows.Media.Color c) {
			return TryGetColorFromXamlOrConfig(key, key, ref c);
		}
		
		public bool TryGetBrushFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback, out System.Windows.Media.Brush b) {
			var application = System.Windows.Application.Current;
			var resource = application != null ? application.TryFindResource(resourceKey) : null;
			System.Windows.Media.Brush brush = resource as System.Windows.Media.Brush;
			
			if (brush != null) {
				b = brush;
				return true;
			}
			else {
				GetColor(typeStringInConfigFileFallback);
				// c starts as White, so when config lacks the key the returned brush is white
				// while the method returns false.
				Color c = Color.White;
				bool success = TryGetColor(typeStringInConfigFileFallback, ref c);
				b = new System.Windows.Media.SolidColorBrush(GetColorWPF(c));
				return success;
			}
		}
		
		public bool TryGetBrushFromXamlOrConfig(string key, out System.Windows.Media.Brush b) {
			return TryGetBrushFromXamlOrConfig(key, key, out b);
		}
		
		public bool TryGetColor(string typeStringInConfigFile, ref System.Windows.Media.Color c) {
			if (!ColorAvailable(typeStringInConfigFile)) return false;
			c = GetColorWPF(typeStringInConfigFile);
			return true;
		}
		
		public bool TryGetColor(string typeStringInConfigFile, ref System.Drawing.Color c) {
			if (!ColorAvailable(typeStringInConfigFile)) return false;
			c = GetColor(typeStringInConfigFile);
			return true;
		}
		
		public bool ColorAvailable(string typeStringInConfigFile) {
			if (m_TypeColors.ContainsKey(typeStringInConfigFile)) return true;
			return false;
		}
		
		public bool ColorAvailableInXamlOrConfig(string key) {
			// The as-cast to Color? is null when there is no application, no resource or a
			// resource of another type, such as a brush.
			if ((System.Windows.Application.Current?.TryFindResource(key) as System.Windows.Media.Color?) != null) return true;
			return ColorAvailable(key);
		}
		
		public System.Windows.Media.Color GetWindowsMediaColor(string typeStringInConfigFile) {
			return GetWindowsMediaColor(GetColor(typeStringInConfigFile));
		}

		public static System.Windows.Media.Color GetWindowsMediaColor(Color c) {
			return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
		}

		public System.Windows.Media.Color GetWindowsMediaColorFreeform(string typeStringInConfigFile) {
			Color c = GetColorFreeform(typeStringInConfigFile);
			return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
		}

		public void SetWindowsMediaColor(string key, System.Windows.Media.Color color) {
			// Writes only the type-color table; selected, freeform and definition entries for the
			// key are untouched.
			SetColor(key, System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
		}

		public void SetColor(string key, Color color) {
			m_TypeColors[key] = color;
		}

		public ColorDefinition GetColorDefinition(string key) {
			if (!m_ColorDefinitions.ContainsKey(key)) {
				return null;
			}
			return m_ColorDefinitions[key];
		}
		
		/// <summary>
		/// StartsWith(string) compares with the current culture; an empty prefix returns every
		/// definition.
		/// </summary>
		public List<ColorDefinition> GetAllColorDefinitionsWithPrefix(string prefix) {
			return
				m_ColorDefinitions
				.Where(x => x.Key.StartsWith(prefix))
				.Select(x => x.Value)
				.ToList();
		}
		
		/// <summary>
		/// Each table is merged with its matching table from the other provider using the same
		/// overwriteExisting flag.
		/// </summary>
		public void MergeWithOtherColorProvider(ColorProvider otherColorProvider, bool overwriteExisting) {
			Utils.Utils.MergeDirectory(m_TypeColors, otherColorProvider.m_TypeColors, overwriteExisting);
			Utils.Utils.MergeDirectory(m_SelectedColors, otherColorProvider.m_SelectedColors, overwriteExisting);
			Utils.Utils.MergeDirectory(m_FreeformColors, otherColorProvider.m_FreeformColors, overwriteExisting);
			Utils.Utils.MergeDirectory(m_TypeOpacities, otherColorProvider.m_TypeOpacities, overwriteExisting);
			Utils.Utils.MergeDirectory(m_TypeShine, otherColorProvider.m_TypeShine, overwriteExisting);
			Utils.Utils.MergeDirectory(m_ColorDefinitions, otherColorProvider.m_ColorDefinitions, overwriteExisting);
		}

		/// <summary>
		/// Gets an existing color, or returns "MaterialDesignColorPaper" or White if not found.
		/// </summary>
		/// <param name="key">Color to get.</param>
		/// <param name="fallbackKeys">Fallback keys to use when color not found.</param>
		public Color GetColor(string key, params string[] fallbackKeys) {
			// Example: key "A" missing, fallbacks "B" and "C" where only "C" exists, gives the
			// color of "C"; if none exist, DefaultFallbackKey is tried, then White.
			return FindColor(key, fallbackKeys) ?? FindColor(DefaultFallbackKey) ?? Color.White;
		}
		public Color? FindColor(string key, params string[] fallbackKeys) {
			// The main key wins over all fallbacks; fallbacks are tried in array order.
			return FindColor(key) ?? FindColor(fallbackKeys);
		}
		public bool TryGetColor(string key, out Color? color, params string[] fallbackKeys) {
			color = FindColor(key, fallbackKeys);
			
			return color.HasValue;
		}
		private Color? FindColor(string key) {
			// The availability check comes first because GetColorFromXamlOrConfig returns White
			// for a missing key, which cannot be told apart from a real white entry.
			if (!ColorAvailableInXamlOrConfig(key)) {
				return null;
			}

			return GetColorFromXamlOrConfig(key);
		}
		private Color? FindColor(string[] fallbackKeys) {
			foreach (var fallbackKey in fallbackKeys.GetOrDefault()) {
				// The empty property pattern matches a non-null Color? and binds its value, so the
				// first fallback found ends the loop.
				if (FindColor(fallbackKey) is {} color) {
					return color;
				}
			}

			return null;
		}
	}


}
