/*
 * Colour lookup contract over config keys and XAML resources, returning System.Drawing or WPF
 * colours. Lookups can name fallback keys, and Try methods report success as a bool. Collection
 * methods choose from a colour set using a hashable key part and a count, and providers can merge
 * with or without overwriting.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Drawing;

namespace DentalConfig {
    public interface IColorProvider {
        void Load(string xmlFile);
        void Load(string xmlFile, string keywordPostfix);
        System.Drawing.Color GetColor(string typeStringInConfigFile);
        /// <summary>
        /// GetColor(key) and GetColor(key, color) bind here; a string second argument binds to the
        /// params fallback-key overload instead.
        /// </summary>
        System.Drawing.Color GetColor(string typeStringInConfigFile, System.Drawing.Color defaultColor);
        System.Drawing.Color GetColorFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback);
        System.Drawing.Color GetColorFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback, System.Drawing.Color defaultColor);
        System.Drawing.Color GetColorFromXamlOrConfig(string key);
        System.Drawing.Color GetColorFromXamlOrConfig(string key, System.Drawing.Color defaultColor);
        System.Windows.Media.Brush GetBrushFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback);
        System.Windows.Media.Brush GetBrushFromXamlOrConfig(string key);
        System.Windows.Media.Color GetColorWPFFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback);
        System.Windows.Media.Color GetColorWPFFromXamlOrConfig(string key);
        System.Drawing.Color GetColorFreeformFromXamlOrConfig(string key);
        System.Drawing.Color GetColorFreeformFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback);
        System.Windows.Media.Color GetColorWPFFreeformFromXamlOrConfig(string key);
        System.Windows.Media.Color GetColorWPFFreeformFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback);
        System.Drawing.Color GetColorFreeform(string typeStringInConfigFile);
        System.Drawing.Color GetColorFreeform(string typeStringInConfigFile, System.Drawing.Color defaultColor);
        System.Windows.Media.Color GetColorWPF(string typeStringInConfigFile);
        System.Windows.Media.Color GetColorFreeformWPF(string typeStringInConfigFile);
        uint GetStringHashForColorIndices(string s);
        /// <summary>
        /// The result is nullable, so callers must handle a missing icon colour.
        /// </summary>
        System.Drawing.Color? GetIconColor(string cname, int menuIconFrameColorCount, double menuColorsDarkThemeTargetContrast, System.Drawing.Color toolStripDropDownBackground);
        /// <summary>
        /// The ref colour must be initialized by the caller, and the method may overwrite it.
        /// </summary>
        bool TryGetColorFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback, ref System.Windows.Media.Color c);
        bool TryGetColorFromXamlOrConfig(string key, ref System.Windows.Media.Color c);
        /// <summary>
        /// Brush variants use out, so b is always assigned, even when the result is false.
        /// </summary>
        bool TryGetBrushFromXamlOrConfig(string resourceKey, string typeStringInConfigFileFallback, out System.Windows.Media.Brush b);
        bool TryGetBrushFromXamlOrConfig(string key, out System.Windows.Media.Brush b);
        /// <summary>
        /// These overloads differ only by the ref colour type, so the variable passed selects WPF
        /// or System.Drawing.
        /// </summary>
        bool TryGetColor(string typeStringInConfigFile, ref System.Windows.Media.Color c);
        bool TryGetColor(string typeStringInConfigFile, ref System.Drawing.Color c);
        bool ColorAvailable(string typeStringInConfigFile);
        bool ColorAvailableInXamlOrConfig(string key);
        System.Windows.Media.Color GetWindowsMediaColor(string typeStringInConfigFile);
        System.Windows.Media.Color GetWindowsMediaColorFreeform(string typeStringInConfigFile);
        void SetWindowsMediaColor(string key, System.Windows.Media.Color color);
        void SetColor(string key, System.Drawing.Color color);
        ColorDefinition GetColorDefinition(string key);
        List<ColorDefinition> GetAllColorDefinitionsWithPrefix(string prefix);
        /// <summary>
        /// overwriteExisting decides whether keys already present are replaced.
        /// </summary>
        void MergeWithOtherColorProvider(IColorProvider otherColorProvider, bool overwriteExisting);
        System.Drawing.Color GetColor(string key, params string[] fallbackKeys);
        /// <summary>
        /// FindColor returns a nullable colour, while TryGetColor adds a bool result and passes the
        /// colour out.
        /// </summary>
        System.Drawing.Color? FindColor(string key, params string[] fallbackKeys);
        bool TryGetColor(string key, out System.Drawing.Color? color, params string[] fallbackKeys);
        bool TryGetColorFromXamlOrConfigCollection(string collectionKey, string hashablePartOfKeyForSelectionFromColorCollection, int appSettingColorCount, ref System.Windows.Media.Color c);
        bool TryGetColorFromXamlOrConfigCollectionOrDefault(string collectionKey, string hashablePartOfKeyForSelectionFromColorCollection, string defaultColorKey, int appSettingColorCount, ref System.Windows.Media.Color c);
        /// <summary>
        /// The caller's collection is passed by ref and may be replaced.
        /// </summary>
        bool TryGetColorsFromConfigAsCollection(string typeStringInConfigFile, ref DentalGUIHelper.ColorCollection refColorCollection);
    }


}
