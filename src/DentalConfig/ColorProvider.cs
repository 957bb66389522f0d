/*
 * Holds per-key colors, selected and freeform colors, opacities, shine values and their
 * ColorDefinition entries, loaded from XML files. It answers lookups by first consulting WPF
 * application resources and then the loaded config. Load stores each definition under its Type
 * plus an optional postfix in the shared dictionaries, and the many Get and TryGet overloads
 * funnel into the XAML probes on one side and GetColor or GetColorFreeform on the other. Values
 * are converted between System.Drawing and System.Windows.Media colors as needed. Collection
 * lookups pick one member of a numbered key family by a CRC-32 hash of a string, so the same
 * string always maps to the same color. Instances can be merged, and SetColor overrides colors at
 * runtime.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;
using DentalGUIHelper;
using EnumerableExtensions;

namespace DentalConfig;

[Serializable]

public class ColorProvider : IColorProvider
{
	/// <summary>
	/// GetColor(key, fallbacks) tries this key last, after the key and all fallbacks fail. If it is
	/// missing too, the result is white.
	/// </summary>
	private const string DefaultFallbackKey = "MaterialDesignColorPaper";
	
	public void Load(string xmlFile)
	{
		this.Load(xmlFile, "");
	}
	/// <summary>
	/// A file that cannot be opened is skipped with no error. A file that opens but fails to
	/// deserialize throws, as does a Type repeated within the same file. The duplicate check covers
	/// only this file, so an entry with the same stored key from an earlier Load is overwritten.
	/// With postfix ".Dark", Type "Enamel" is stored as "Enamel.Dark".
	/// </summary>
	public void Load(string xmlFile, string keywordPostfix)
	{
		XmlSerializer xmlSerializer = ConfigBase.GetXmlSerializer(typeof(ColorDefinitionList));
		List<ColorDefinition> list;
		FileStream fileStream;
		try
		{
			// FileShare.ReadWrite lets the file open even while another process has it open for
			// writing.
			fileStream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}
		catch
		{
			return;
		}
		using (fileStream)
		{
			try
			{
				list = (List<ColorDefinition>)xmlSerializer.Deserialize(fileStream);
			}
			catch
			{
				// Every deserialization failure, whatever its cause, surfaces as this one message.
				throw new Exception("Config file " + xmlFile + " has invalid format.");
			}
			HashSet<string> seenTypes = new HashSet<string>();
			foreach (ColorDefinition colorDefinition in list)
			{
				if (!seenTypes.Add(colorDefinition.Type))
				{
					throw new Exception("Config file " + xmlFile + " has duplicate entry: " + colorDefinition.Type);
				}
				// The definition is stored under the postfixed key, so GetColorDefinition and
				// GetAllColorDefinitionsWithPrefix must be queried with the postfix included.
				this.m_ColorDefinitions[colorDefinition.Type + keywordPostfix] = colorDefinition;
				this.SetPartTypeColorAndOpacityAndShine(colorDefinition.Type + keywordPostfix, colorDefinition.TypeColor, colorDefinition.TypeSelectedColor,
					colorDefinition.TypeFreeformColor, colorDefinition.Opacity, colorDefinition.Shine);
			}
		}
	}

	/// <summary>
	/// The three colors are written unconditionally. Opacity is clamped to 0..1, so 1.5 becomes 1
	/// and -0.2 becomes 0, while a NaN opacity fails both comparisons and is stored as NaN. Shine
	/// is clamped the same way but is stored only when not NaN, so an unset shine leaves any
	/// earlier entry for the key untouched.
	/// </summary>
	private void SetPartTypeColorAndOpacityAndShine(string type, Color color, Color selectedColor, Color freeformColor, float opacity, float shine)
	{
		this.m_TypeColors[type] = color;
		this.m_SelectedColors[type] = selectedColor;
		this.m_FreeformColors[type] = freeformColor;
		if (!float.IsNaN(shine))
		{
			if (shine > 1f)
			{
				shine = 1f;
			}
			if (shine < 0f)
			{
				shine = 0f;
			}
			this.m_TypeShine[type] = shine;
		}
		if (opacity > 1f)
		{
			opacity = 1f;
		}
		if (opacity < 0f)
		{
			opacity = 0f;
		}
		this.m_TypeOpacities[type] = opacity;
	}
	public System.Drawing.Color GetColor(string typeStringInConfigFile)
	{
		return this.GetColor(typeStringInConfigFile, System.Drawing.Color.White);
	}
	/// <summary>
	/// Reads only m_TypeColors, which is filled by Load, SetColor and merges, and never looks at
	/// XAML resources. A missing key yields defaultColor.
	/// </summary>
	public System.Drawing.Color GetColor(string typeStringInConfigFile, System.Drawing.Color defaultColor)
	{
		System.Drawing.Color result;
		if (this.m_TypeColors.TryGetValue(typeStringInConfigFile, out result))
		{
			return result;
		}
		return defaultColor;
	}

	/// <summary>
	/// Succeeds only when a WPF Application exists and the resource is a Media.Color value; a brush
	/// under the same key does not count. On failure outColor is the default color, with all
	/// channels zero.
	/// </summary>
	private bool TryGetColorFromXaml(string resourceKey, out System.Windows.Media.Color outColor)
	{
		if (System.Windows.Application.Current != null)
		{
			object obj = System.Windows.Application.Current.TryFindResource(resourceKey);
			if (obj is System.Windows.Media.Color)
			{
				outColor = (System.Windows.Media.Color)obj;
				return true;
			}
		}
		outColor = default(System.Windows.Media.Color);
		return false;
	}
	/// <summary>
	/// Any Brush subclass is accepted, not just solid brushes.
	/// </summary>
	private bool TryGetBrushFromXaml(string resourceKey, out System.Windows.Media.Brush outBrush)
	{
		if (System.Windows.Application.Current != null)
		{
			System.Windows.Media.Brush brush = System.Windows.Application.Current.TryFindResource(resourceKey) as System.Windows.Media.Brush;
			if (brush != null)
			{
				outBrush = brush;
				return true;
			}
		}
		outBrush = null;
		return false;
	}
	public System.Drawing.Color GetColorFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback)
	{
		return this.GetColorFromXamlOrConfig(resourceKey, typeStringInConfigFileFallback, System.Drawing.Color.White);
	}
	/// <summary>
	/// XAML wins over config: if the resource exists, the config entry is never read. Otherwise the
	/// config key is used, and defaultColor applies when that is missing too.
	/// </summary>
	public System.Drawing.Color GetColorFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback, System.Drawing.Color defaultColor)
	{
		System.Windows.Media.Color color;
		if (this.TryGetColorFromXaml(resourceKey, out color))
		{
			return ColorProvider.GetColorSystemDrawing(color);
		}
		return this.GetColor(typeStringInConfigFileFallback, defaultColor);
	}
	/// <summary>
	/// The single-key overloads use the same string as both the resource key and the config key.
	/// </summary>
	public System.Drawing.Color GetColorFromXamlOrConfig(string key)
	{
		return this.GetColorFromXamlOrConfig(key, key);
	}
	public System.Drawing.Color GetColorFromXamlOrConfig(string key, System.Drawing.Color defaultColor)
	{
		return this.GetColorFromXamlOrConfig(key, key, defaultColor);
	}
	public System.Windows.Media.Brush GetBrushFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback)
	{
		System.Windows.Media.Brush result;
		if (this.TryGetBrushFromXaml(resourceKey, out result))
		{
			return result;
		}
		// When the config also lacks the key, GetColor yields white, so a new white
		// SolidColorBrush is returned rather than null.
		return new System.Windows.Media.SolidColorBrush(ColorProvider.GetColorWPF(this.GetColor(typeStringInConfigFileFallback)));
	}
	public System.Windows.Media.Brush GetBrushFromXamlOrConfig(string key)
	{
		return this.GetBrushFromXamlOrConfig(key, key);
	}
	public System.Windows.Media.Color GetColorWPFFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback)
	{
		System.Windows.Media.Color result;
		if (this.TryGetColorFromXaml(resourceKey, out result))
		{
			return result;
		}
		return this.GetColorWPF(typeStringInConfigFileFallback);
	}
	public System.Windows.Media.Color GetColorWPFFromXamlOrConfig(string key)
	{
		return this.GetColorWPFFromXamlOrConfig(key, key);
	}
	public System.Drawing.Color GetColorFreeformFromXamlOrConfig(string key)
	{
		return this.GetColorFreeformFromXamlOrConfig(key, key);
	}
	/// <summary>
	/// The resource side is the same Media.Color probe as the ordinary lookup. Only the config side
	/// differs, reading m_FreeformColors with the application's default freeform color as its
	/// fallback.
	/// </summary>
	public System.Drawing.Color GetColorFreeformFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback)
	{
		System.Windows.Media.Color color;
		if (this.TryGetColorFromXaml(resourceKey, out color))
		{
			return ColorProvider.GetColorSystemDrawing(color);
		}
		return this.GetColorFreeform(typeStringInConfigFileFallback, System.Drawing.ColorTranslator.FromHtml(ConfigBase.ApplicationSettings.DefaultFreeformColor));
	}
	public System.Windows.Media.Color GetColorWPFFreeformFromXamlOrConfig(string key)
	{
		return this.GetColorWPFFreeformFromXamlOrConfig(key, key);
	}
	public System.Windows.Media.Color GetColorWPFFreeformFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback)
	{
		System.Windows.Media.Color result;
		if (this.TryGetColorFromXaml(resourceKey, out result))
		{
			return result;
		}
		return this.GetColorFreeformWPF(typeStringInConfigFileFallback);
	}
	public System.Drawing.Color GetColorFreeform(string typeStringInConfigFile)
	{
		return this.GetColorFreeform(typeStringInConfigFile, System.Drawing.ColorTranslator.FromHtml(ConfigBase.ApplicationSettings.DefaultFreeformColor));
	}
	public System.Drawing.Color GetColorFreeform(string typeStringInConfigFile, System.Drawing.Color defaultColor)
	{
		if (this.m_FreeformColors != null && this.m_FreeformColors.ContainsKey(typeStringInConfigFile))
		{
			return this.m_FreeformColors[typeStringInConfigFile];
		}
		return defaultColor;
	}
	public System.Windows.Media.Color GetColorWPF(string typeStringInConfigFile)
	{
		return this.GetWindowsMediaColor(typeStringInConfigFile);
	}
	public static System.Windows.Media.Color GetColorWPF(System.Drawing.Color col)
	{
		return ColorProvider.GetWindowsMediaColor(col);
	}
	/// <summary>
	/// The conversion helpers copy all four ARGB channels unchanged in either direction.
	/// </summary>
	public static System.Drawing.Color GetColorSystemDrawing(System.Windows.Media.Color col)
	{
		return System.Drawing.Color.FromArgb(col.A, col.R, col.G, col.B);
	}
	public static string GetColorHTML(System.Drawing.Color col)
	{
		return ColorTranslator.ToHtml(col);
	}
	public static string GetColorHTML(System.Windows.Media.Color col)
	{
		return ColorTranslator.ToHtml(ColorProvider.GetColorSystemDrawing(col));
	}
	public System.Windows.Media.Color GetColorFreeformWPF(string typeStringInConfigFile)
	{
		return this.GetWindowsMediaColorFreeform(typeStringInConfigFile);
	}

	/// <summary>
	/// Computes CRC-32 over the UTF-8 bytes and reads the four hash bytes as a uint in machine byte
	/// order. This gives the same index for the same string on every run. Null or empty input
	/// returns 0, which selects the first color of a family.
	/// </summary>
	public uint GetStringHashForColorIndices(string s)
	{
		if (s == null || s.Length == 0)
		{
			return 0;
		}
		byte[] hash = System.IO.Hashing.Crc32.Hash(System.Text.Encoding.UTF8.GetBytes(s));
		try
		{
			return BitConverter.ToUInt32(hash, 0);
		}
		catch 
		{
			return 0;
		}
	}

	/// <summary>
	/// A count of zero or less yields null. A count of 1 always uses "IconBackgroundMultiColor.0".
	/// Otherwise the hash picks the family member: a hash of 10 with 4 colors gives
	/// "IconBackgroundMultiColor.2". A color configured under cname itself overrides that pick. All
	/// lookups go through ConfigBase.ColorParams rather than this instance.
	/// </summary>
	public Color? GetIconColor(string cname, int menuIconFrameColorCount,
		double menuColorsDarkThemeTargetContrast, Color toolStripDropDownBackground)
	{
		if (menuIconFrameColorCount <= 0)
		{
			return null;
		}
		
		Color color;

		if (menuIconFrameColorCount == 1)
		{
			// no need to calculate which color to pick, as we will pick the base color
			color = ConfigBase.ColorParams.GetColorFromXamlOrConfig("IconBackgroundMultiColor.0");
		}
		else
		{
			string colorName =
				"IconBackgroundMultiColor." + ConfigBase.ColorParams.GetStringHashForColorIndices(cname)
				% menuIconFrameColorCount;
			Color defaultColor = ConfigBase.ColorParams.GetColorFromXamlOrConfig(colorName);
			
			// get menu entry specific color or fall back on the default based on the calculation above
			color = ConfigBase.ColorParams.GetColorFromXamlOrConfig(cname, defaultColor);
		}
		
		// Only a target contrast above 1 adjusts luminance against the drop-down background; 1 or
		// less returns the color as found.
		if (menuColorsDarkThemeTargetContrast > 1)
		{
			color = Utils.ColorUtil.GetLuminanceAdjustedColorForBackground(toolStripDropDownBackground, color,
				menuColorsDarkThemeTargetContrast);
		}
		
		return color;
	}
	
	/// <summary>
	/// c is left untouched when neither XAML nor config has the key, so the caller's initial value
	/// serves as the default.
	/// </summary>
	public bool TryGetColorFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback, ref System.Windows.Media.Color c)
	{
		object obj = ((System.Windows.Application.Current != null) ? System.Windows.Application.Current.TryFindResource(resourceKey) : null);
		if (obj != null && (obj is System.Windows.Media.Color col))
		{
			c = col;
			return true;
		}
		return this.TryGetColor(typeStringInConfigFileFallback, ref c);
	}
	public bool TryGetColorFromXamlOrConfig(string key, ref System.Windows.Media.Color c)
	{
		return this.TryGetColorFromXamlOrConfig(key, key, ref c);
	}
	/// <summary>
	/// b is always assigned. When both sources miss, it is a white SolidColorBrush and the method
	/// returns false.
	/// </summary>
	public bool TryGetBrushFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback, out System.Windows.Media.Brush b)
	{
		System.Windows.Media.Brush brush = ((System.Windows.Application.Current != null) ? (System.Windows.Application.Current.TryFindResource(resourceKey) as System.Windows.Media.Brush) : null);
		if (brush != null)
		{
			b = brush;
			return true;
		}
		this.GetColor(typeStringInConfigFileFallback);
		System.Drawing.Color c = System.Drawing.Color.White;
		bool result = this.TryGetColor(typeStringInConfigFileFallback, ref c);
		b = new System.Windows.Media.SolidColorBrush(ColorProvider.GetColorWPF(c));
		return result;
	}
	public bool TryGetBrushFromXamlOrConfig(string key, out System.Windows.Media.Brush b)
	{
		return this.TryGetBrushFromXamlOrConfig(key, key, out b);
	}
	/// <summary>
	/// Checks m_TypeColors only, and assigns c only when the key exists there.
	/// </summary>
	public bool TryGetColor(string typeStringInConfigFile, ref System.Windows.Media.Color c)
	{
		if (!this.ColorAvailable(typeStringInConfigFile))
		{
			return false;
		}
		c = this.GetColorWPF(typeStringInConfigFile);
		return true;
	}
	public bool TryGetColor(string typeStringInConfigFile, ref System.Drawing.Color c)
	{
		if (!this.ColorAvailable(typeStringInConfigFile))
		{
			return false;
		}
		c = this.GetColor(typeStringInConfigFile);
		return true;
	}
	public bool ColorAvailable(string typeStringInConfigFile)
	{
		if (this.m_TypeColors.ContainsKey(typeStringInConfigFile))
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// A resource counts only if it is a Media.Color. Without a running Application the
	/// null-conditional makes the check false, and only the config is consulted.
	/// </summary>
	public bool ColorAvailableInXamlOrConfig(string key)
	{
		if (System.Windows.Application.Current?.TryFindResource(key) is System.Windows.Media.Color)
		{
			return true;
		}
		return this.ColorAvailable(key);
	}
	/// <summary>
	/// The collection is tried first; defaultColorKey is a plain config lookup that skips XAML.
	/// </summary>
	public bool TryGetColorFromXamlOrConfigCollectionOrDefault(string collectionKey, string hashablePartOfKeyForSelectionFromColorCollection, string defaultColorKey, int appSettingColorCount, ref System.Windows.Media.Color c)
	{
		return this.TryGetColorFromXamlOrConfigCollection(collectionKey, hashablePartOfKeyForSelectionFromColorCollection, appSettingColorCount, ref c) || this.TryGetColor(defaultColorKey, ref c);
	}
	/// <summary>
	/// A ColorCollection resource under collectionKey is used first. If it is missing or empty, a
	/// collection is built from config keys "collectionKey.N". A single color is returned
	/// regardless of the hash. Otherwise index = hash % min(Count, appSettingColorCount): 5 colors,
	/// a limit of 3 and hash 7 give 7 % 3 = 1, the second color. Entries beyond the limit are never
	/// picked.
	/// </summary>
	public bool TryGetColorFromXamlOrConfigCollection(string collectionKey, string hashablePartOfKeyForSelectionFromColorCollection, int appSettingColorCount, ref System.Windows.Media.Color c)
	{
		if (appSettingColorCount == 0)
		{
			return false;
		}
		DentalGUIHelper.ColorCollection colorCollection = System.Windows.Application.Current?.TryFindResource(collectionKey) as DentalGUIHelper.ColorCollection;
		if (colorCollection == null || colorCollection.Count == 0)
		{
			if (!this.TryGetColorsFromConfigAsCollection(collectionKey, ref colorCollection) || colorCollection.Count == 0)
			{
				return false;
			}
		}
		if (colorCollection.Count == 1)
		{
			c = colorCollection[0];
			return true;
		}
		int index = System.Convert.ToInt32((this.GetStringHashForColorIndices(hashablePartOfKeyForSelectionFromColorCollection) % System.Math.Min(colorCollection.Count, appSettingColorCount)));
		c = colorCollection[index];
		return true;
	}

	/// <summary>
	/// The pattern matches keys that are exactly the type, a dot and digits, so "Menu.0" and
	/// "Menu.12" match but "Menu.0.Dark" does not. Colors are added in the dictionary's enumeration
	/// order, not sorted by the numeric suffix. The ref collection is always replaced, even by an
	/// empty one.
	/// </summary>
	public bool TryGetColorsFromConfigAsCollection(string typeStringInConfigFile, ref DentalGUIHelper.ColorCollection refColorCollection)
	{
		// check if this type res is available in configs
		string pattern = "^" + Regex.Escape(typeStringInConfigFile + ".") + "\\d+$";
		DentalGUIHelper.ColorCollection colorCollection = new DentalGUIHelper.ColorCollection();

		IEnumerable<KeyValuePair<string, System.Drawing.Color>> myConfigTypeColors = from c in this.m_TypeColors where Regex.IsMatch(c.Key, pattern) select c;
		foreach (KeyValuePair<string, System.Drawing.Color> keyValuePair in myConfigTypeColors.ToList<KeyValuePair<string, System.Drawing.Color>>())
		{
			System.Windows.Media.Color windowsMediaColor = ColorProvider.GetWindowsMediaColor(keyValuePair.Value);
			colorCollection.Add(windowsMediaColor);
		}
		refColorCollection = colorCollection;
		return refColorCollection.Count > 0;
	}
	public System.Windows.Media.Color GetWindowsMediaColor(string typeStringInConfigFile)
	{
		return ColorProvider.GetWindowsMediaColor(this.GetColor(typeStringInConfigFile));
	}
	public static System.Windows.Media.Color GetWindowsMediaColor(System.Drawing.Color c)
	{
		return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
	}
	public System.Windows.Media.Color GetWindowsMediaColorFreeform(string typeStringInConfigFile)
	{
		System.Drawing.Color colorFreeform = this.GetColorFreeform(typeStringInConfigFile);
		return System.Windows.Media.Color.FromArgb(colorFreeform.A, colorFreeform.R, colorFreeform.G, colorFreeform.B);
	}
	public void SetWindowsMediaColor(string key, System.Windows.Media.Color color)
	{
		this.SetColor(key, System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
	}
	/// <summary>
	/// Writes only the main color map. Selected and freeform colors, opacity, shine and the stored
	/// ColorDefinition stay as they were, and a later Load of the same key overwrites this value.
	/// </summary>
	public void SetColor(string key, System.Drawing.Color color)
	{
		this.m_TypeColors[key] = color;
	}
	/// <summary>
	/// Returns the stored instance itself, or null when the key is absent. Changing its fields does
	/// not update the color dictionaries.
	/// </summary>
	public ColorDefinition GetColorDefinition(string key)
	{
		if (!this.m_ColorDefinitions.ContainsKey(key))
		{
			return null;
		}
		return this.m_ColorDefinitions[key];
	}
	public List<ColorDefinition> GetAllColorDefinitionsWithPrefix(string prefix)
	{
		return (from x in this.m_ColorDefinitions
			where x.Key.StartsWith(prefix)
			select x.Value).ToList<ColorDefinition>();
	}
	/// <summary>
	/// Only another ColorProvider can be merged; any other IColorProvider returns with nothing
	/// changed. All six dictionaries are merged with the same overwrite flag.
	/// </summary>
	public void MergeWithOtherColorProvider(IColorProvider otherColorProvider, bool overwriteExisting)
	{
		ColorProvider colorProvider = otherColorProvider as ColorProvider;
		if (colorProvider == null)
		{
			return;
		}
		Utils.Utils.MergeDirectory<string, Color>(this.m_TypeColors, colorProvider.m_TypeColors, overwriteExisting);
		Utils.Utils.MergeDirectory<string, Color>(this.m_SelectedColors, colorProvider.m_SelectedColors, overwriteExisting);
		Utils.Utils.MergeDirectory<string, Color>(this.m_FreeformColors, colorProvider.m_FreeformColors, overwriteExisting);
		Utils.Utils.MergeDirectory<string, float>(this.m_TypeOpacities, colorProvider.m_TypeOpacities, overwriteExisting);
		Utils.Utils.MergeDirectory<string, float>(this.m_TypeShine, colorProvider.m_TypeShine, overwriteExisting);
		Utils.Utils.MergeDirectory<string, ColorDefinition>(this.m_ColorDefinitions, colorProvider.m_ColorDefinitions, overwriteExisting);
	}
	/// <summary>
	/// Resolution order is the key, then each fallback in turn, then DefaultFallbackKey, then
	/// white, and each probe checks XAML before config. A call with just one string binds to
	/// GetColor(string) instead, which skips XAML and DefaultFallbackKey.
	/// </summary>
	public Color GetColor(string key, params string[] fallbackKeys)
	{
		Color? color = this.FindColor(key, fallbackKeys);
		if (!color.HasValue)
		{
			Color? fallbackColor = this.FindColor(DefaultFallbackKey);
			if (!fallbackColor.HasValue)
			{
				return Color.White;
			}
			return fallbackColor.GetValueOrDefault();
		}
		else
		{
			return color.GetValueOrDefault();
		}
	}
	public Color? FindColor(string key, params string[] fallbackKeys)
	{
		Color? color = this.FindColor(key);
		if (!color.HasValue)
		{
			return this.FindColor(fallbackKeys);
		}
		return color;
	}
	public bool TryGetColor(string key, out Color? color, params string[] fallbackKeys)
	{
		color = this.FindColor(key, fallbackKeys);
		return color.HasValue;
	}
	/// <summary>
	/// Availability is tested first, so GetColorFromXamlOrConfig never falls back to its white
	/// default here.
	/// </summary>
	private Color? FindColor(string key)
	{
		if (!this.ColorAvailableInXamlOrConfig(key))
		{
			return null;
		}
		return new Color?(this.GetColorFromXamlOrConfig(key));
	}
	/// <summary>
	/// The first fallback key that resolves wins, so array order is the priority.
	/// </summary>
	private Color? FindColor(string[] fallbackKeys)
	{
		foreach (string key in fallbackKeys.GetOrDefault<string>())
		{
			Color? color = this.FindColor(key);
			if (color.HasValue)
			{
				return color;
			}
		}
		return null;
	}
	public ColorProvider() {
	}

	/// <summary>
	/// Main key-to-color map. Every config-side lookup, collection scan and availability check
	/// reads it, and SetColor writes it.
	/// </summary>
	protected Dictionary<string, System.Drawing.Color> m_TypeColors = new Dictionary<string, System.Drawing.Color>();

	protected Dictionary<string, System.Drawing.Color> m_SelectedColors = new Dictionary<string, System.Drawing.Color>();

	protected Dictionary<string, System.Drawing.Color> m_FreeformColors = new Dictionary<string, System.Drawing.Color>();

	/// <summary>
	/// Opacities are stored clamped to 0..1 by SetPartTypeColorAndOpacityAndShine.
	/// </summary>
	protected Dictionary<string, float> m_TypeOpacities = new Dictionary<string, float>();

	/// <summary>
	/// Holds only keys whose loaded shine was not NaN.
	/// </summary>
	protected Dictionary<string, float> m_TypeShine = new Dictionary<string, float>();

	protected Dictionary<string, ColorDefinition> m_ColorDefinitions = new Dictionary<string, ColorDefinition>();
}
