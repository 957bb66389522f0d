/*
 * Loads WPF skins and themes as ResourceDictionary objects and merges them into the application's
 * resources, either from loose XAML files under a skin directory or from compiled skin assemblies.
 * The constructor also installs process-wide class handlers for tooltips, tilt-wheel scrolling,
 * IME input hints and session-switch helpers. Skin and theme dictionaries are tracked in two
 * separate lists, so ApplySkin and ApplyTheme each remove only what they merged earlier. The
 * preload methods start XamlReader.LoadAsync for a file and cache the loader under that exact path
 * string. LoadSkin and LoadThemeResources later look up the same path, wait up to 20 seconds and
 * reuse the parsed dictionary; otherwise they parse the file synchronously. Themes are merged as
 * base theme, then theme, then color file, so later files override keys from earlier ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Reflection;
using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.Benchmarks;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using System.Windows.Markup;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.Windows.Xps.Packaging;
using System.Windows.Controls.Primitives;
using System.Drawing.Text;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Windows.Threading;
using System.Collections;

namespace DentalGUIHelper
{
    /// <summary>
    /// Holds per-directory skin state. Each construction adds another copy of the tooltip, tilt and
    /// IME class handlers. The session-switch handlers are removed before being added again, so
    /// they stay subscribed once.
    /// </summary>
    public class SkinManager
    {
        /// <summary>
        /// Root folder for loose skins. Each immediate subfolder is one skin name, and theme names
        /// that are not rooted are combined with this folder.
        /// </summary>
        private string _skinDir;
        /// <summary>
        /// When true, the "generic" skin is merged ahead of the requested one. The preload path
        /// rejects this mode.
        /// </summary>
        private bool _autoLoadGeneric;
        /// <summary>
        /// Used only when it consists solely of word characters (regex ^\w+$). It then selects
        /// Theme-{postfix}.xaml instead of Theme.xaml, both for loose skins and inside a DLL when
        /// no skin name is given.
        /// </summary>
        private string _postfix;


        /// <summary>
        /// Static, so every instance and both session-switch handlers share it. It is created on
        /// the first qualifying switch and restarted on later ones.
        /// </summary>
        private static System.Timers.Timer PreventUIFreezeTimer = null;

        public SkinManager(string skinDir, bool autoLoadGeneric) : this(skinDir, autoLoadGeneric, null) { }

        /// <summary>
        /// The automation ID handlers are registered before the skinDir check, so they are
        /// installed even when this constructor throws.
        /// </summary>
        public SkinManager(string skinDir, bool autoLoadGeneric, string postfix)
        {
            InitializeAutomationIdGenerator();

            if (string.IsNullOrEmpty(skinDir))
            {
                throw new ArgumentNullException(skinDir, "skinDir is null or empty.");
            }

            this._postfix = postfix;
            this._skinDir = skinDir;
            this._autoLoadGeneric = autoLoadGeneric;

            // These global registrations read ConfigBase.ApplicationSettings only now. Turning a
            // flag on later adds no handler, and turning it off later removes none.
            InitializeGlobalTooltipVisibility();

            InitializeGlobalTooltipShowDuration();

            InitializeGlobalHorizontalTiltScrolling();

            InitializeGlobalHideHintsWhenUsingIME();

            InitializeSessionSwitchPreventUIFreeze();
        }

        public IList<string> AvailableSkins
        {
            get
            {
                // Yields the last path segment of each immediate subdirectory, e.g.
                // "C:\Skins\Blue" gives "Blue". Any IO failure, such as a missing folder or denied
                // access, yields an empty list instead of an exception.
                var result = new List<string>();
                try
                {
                    foreach (var filePath in Directory.GetDirectories(this._skinDir))
                    {
                        var dirNames = filePath.Split(Path.DirectorySeparatorChar);
                        var name = dirNames.Last();
                        result.Add(name);
                    }

                }
                catch
                {

                }

                return result;
            }
        }

        public bool AutoLoadGeneric
        {
            get { return this._autoLoadGeneric; }
        }

        
        /// <summary>
        /// Tries a compiled skin first and returns true as soon as one loads. Otherwise it merges
        /// the loose XAML skin, with "generic" merged before it when AutoLoadGeneric is set. The
        /// result is true only when the requested skin (or a DLL) loaded; falling back to generic
        /// still returns false.
        /// </summary>
        public bool ApplySkin(string skinName )
        {
            ErrorReporting.AddSessionEvent("ApplySkin(" + skinName + ")");

            // Removing the earlier skin dictionaries first keeps repeated calls from stacking
            // skins. Theme dictionaries are left untouched.
            UnloadSkins();

            if (skinName == "random")
            {
                skinName = ApplySkinFixRandomName();
                if (string.IsNullOrWhiteSpace(skinName))
                {
                    return false;
                }
            }

            // A Skin.dll in the startup folder takes precedence. When that file exists, the
            // configured SkinDLLName is not tried here, even if loading Skin.dll fails.
            string skinDllPath = Path.Combine(ConfigBase.ApplicationSettings.AppStartupDir, "Skin.dll");
            if (System.IO.File.Exists(skinDllPath))
            {
                // The skin name becomes the component path inside the assembly, e.g. "Blue" with
                // Skin.dll gives "Skin;component/Blue".
                if (LoadSkinDll(skinDllPath, skinName))
                {
                    ErrorReporting.AddSessionEvent("ApplySkinDLLSuccess(" + skinName + ")");
                    ErrorReporting.AddMetaData("Skin", skinName);
                    return true;
                }

                ErrorReporting.AddSessionEvent("ApplySkinDLLFailed(" + skinName + ")");
            }
            else
            {
                // This fallback ignores skinName and loads the configured component SkinFileInDLL
                // from the configured DLL.
                string skinDLL = Path.Combine(ConfigBase.ApplicationSettings.AppStartupDir, ConfigBase.ApplicationSettings.SkinDLLName);
                if (System.IO.File.Exists(skinDLL))
                {
                    if (LoadSkinDll(skinDLL, ConfigBase.ApplicationSettings.SkinFileInDLL))
                    {
                        ErrorReporting.AddSessionEvent("ApplySkinDLLSuccess(" + skinName + ")");
                        ErrorReporting.AddMetaData("Skin", skinName);
                        return true;
                    }

                    ErrorReporting.AddSessionEvent("ApplySkinDLLFailed(" + skinName + ")");
                }
                else
                {
                    Trace.WriteLine(string.Format("ApplySkin tries to use .xaml skins because Skin.Dll could not be found here: {0} or here {1}", skinDllPath, skinDLL));
                }
            }

            // Generic is merged before the named skin, so the named skin's dictionary, merged
            // later, wins on duplicate keys. The Contains check is case-sensitive, so a name like
            // "Generic" does not match it.
            if (AutoLoadGeneric && !skinName.Contains("generic"))
            {
                ErrorReporting.AddSessionEvent("ApplySkinGeneric");
                if (LoadSkin("generic"))
                {
                    ErrorReporting.AddMetaData("Skin", skinName);
                }
            }
            
            // An empty name stops here with false, although the generic skin may already have been
            // merged above.
            if (string.IsNullOrEmpty(skinName))
                return false;

            ErrorReporting.AddSessionEvent("ApplySkin(" + skinName + ")");
            // If the named skin fails, generic is loaded so base styles still exist, but the
            // method still returns false so callers can tell the requested skin is absent.
            if (!LoadSkin(skinName))
            {
                if (!skinName.Contains("generic"))
                {
                    ErrorReporting.AddSessionEvent("ApplySkinGeneric");
                    if (LoadSkin("generic"))
                    {
                        ErrorReporting.AddMetaData("Skin", skinName);
                    }
                }
                return false;
            }

            ErrorReporting.AddSessionEvent("ApplySkinSuccess(" + skinName + ")");
            ErrorReporting.AddMetaData("Skin", skinName);
            return true;
        }

        private string ApplySkinFixRandomName()
        {
            // Picks uniformly from AvailableSkins with a freshly seeded Random. It returns null
            // when no skin folder exists, which every caller treats as failure.
            var availableSkins = AvailableSkins;
            if (availableSkins.Count == 0)
            {
                return null;
            }

            return availableSkins.ElementAt(new Random().Next(availableSkins.Count));
        }

        public bool ApplySkin(ApplicationSettingsProviderBase ApplicationSettings)
        {
            // An empty SkinFile means no skin is configured. Nothing is unloaded in that case,
            // because the early return comes before the ApplySkin(string) call that unloads.
            string skinName = ApplicationSettings.SkinFile;
            if (string.IsNullOrWhiteSpace(skinName))
            {
                return false;
            }

            if (skinName == "random")
            {
                skinName = ApplySkinFixRandomName();
                if (string.IsNullOrWhiteSpace(skinName))
                {
                    return false;
                }

                // Writes the concrete choice back so later reads of SkinFile see a real skin name
                // instead of "random".
                ApplicationSettings.SkinFile = skinName;
            }

            return ApplySkin(skinName);
        }

        public bool ApplySkinPreloadDataOnly(ApplicationSettingsProviderBase ApplicationSettings, XamlInBackgroundLoaderDoThisWhenFinishedOrFailedAction endAction = null)
        {
            // Only starts background parsing of the loose XAML file and merges nothing. The cached
            // path comes from SkinDetermineFilePathFromSkinName, the same method LoadSkin uses, so
            // a later ApplySkin finds the preloaded result.
            string skinName = ApplicationSettings.SkinFile;
            if (string.IsNullOrWhiteSpace(skinName))
            {
                return false;
            }

            // Only the named skin's file would be preloaded, so this mode throws instead of
            // running when the generic skin is also supposed to load.
            if (AutoLoadGeneric)
            {
                throw new Exception("ApplySkinPreloadDataOnly does not support AutoLoadGeneric");
            }

            if (skinName == "random")
            {
                skinName = ApplySkinFixRandomName();
                if (string.IsNullOrWhiteSpace(skinName))
                {
                    return false;
                }

                ApplicationSettings.SkinFile = skinName;
            }

            string skinDetermineFilePathFromSkinName = SkinDetermineFilePathFromSkinName(skinName);
            // The file's existence is not checked. A missing file makes the request inside
            // PreloadXamlInBackground throw, which the catch below turns into false.
            if (string.IsNullOrWhiteSpace(skinDetermineFilePathFromSkinName))
            {
                return false;
            }

            try
            {
                ErrorReporting.AddSessionEvent("ApplySkinPreloadDataOnly(" + skinName + ")");

                using (new BenchmarkToken("LoadSkinResourceDirectoryInBackground start"))
                {
                    // Returns true once a loader exists; completion is reported later through
                    // endAction. If a loader is already cached for the path, that loader is
                    // returned and the new endAction is not attached to it.
                    var loader = PreloadXamlInBackground(skinDetermineFilePathFromSkinName, endAction);
                    if (loader != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.AddSessionEvent("ApplySkinPreloadDataOnlyFailedWithException(" + skinName + ")");
                ErrorReporting.HandleException(new Exception("ApplySkinPreloadDataOnly failed for theme: " + skinName, ex), false);
                return false;
            }

            return false;

        }

        /// <summary>
        /// This method will set the final theme if needed by user preferences or missing defaults.
        /// </summary>
        /// <returns>The name of the current theme.</returns>
        public string ThemeDetermineAndDefineName(ApplicationSettingsProviderBase ApplicationSettings)
        {
            // The default path is ThemeDir plus ThemeFile, and the user preference counts only
            // when ThemeIsChoosable. Example: ThemeDir "C:\T" and preference "Dark" check for
            // "C:\T\Dark.xaml"; if it exists, the returned name is "C:\T\Dark" and
            // DetermineThemeFilePathFromTheme adds the extension later.
            string defaultThemeFilePath = !string.IsNullOrEmpty(ApplicationSettings.ThemeFile) ? Path.Combine(ApplicationSettings.ThemeDir, ApplicationSettings.ThemeFile) : "";
            string userPreferedThemeFilePath = !string.IsNullOrEmpty(ApplicationSettings.ThemeFile_UserPreference) && ApplicationSettings.ThemeIsChoosable ? Path.Combine(ApplicationSettings.ThemeDir, ApplicationSettings.ThemeFile_UserPreference) : "";

            string themeName = defaultThemeFilePath;
            if (!string.IsNullOrWhiteSpace(userPreferedThemeFilePath))
            {
                string userPreferedThemeFileRawPath = userPreferedThemeFilePath;
                if (!userPreferedThemeFileRawPath.ToLowerInvariant().EndsWith(".xaml"))
                {
                    userPreferedThemeFileRawPath += ".xaml";
                }
                if (File.Exists(userPreferedThemeFileRawPath))
                {
                    // Persists the preference as the active ThemeFile so later reads of the
                    // settings agree with the theme that is applied.
                    ApplicationSettings.ThemeFile = ApplicationSettings.ThemeFile_UserPreference;

                    themeName = userPreferedThemeFilePath;

                    ErrorReporting.AddSessionEvent("ApplySkinWithUserPreferenceTheme(" + userPreferedThemeFilePath + ")");
                }
                else
                {
                    ErrorReporting.AddSessionEvent("ApplySkinMissingUserPreferenceTheme(" + userPreferedThemeFilePath + ")");
                }
            }

            // Runs at most once per settings lifetime because of the flag. It picks any file in
            // ThemeDir without filtering by extension, stores the full path in ThemeFile and
            // clears the preference. It reads and writes the global
            // ConfigBase.ApplicationSettings, not the settings object passed in.
            if (ApplicationSettingsProviderBase.IsInternalBuild && ConfigBase.ApplicationSettings.RandomTheme && !ConfigBase.ApplicationSettings.ThemeFileWasAlreadyChoosenRandomlyByRandomTheme)
            {
                var themeDir = ConfigBase.ApplicationSettings.ThemeDir;
                if (themeDir != null && Directory.Exists(themeDir))
                {
                    DirectoryInfo info = new DirectoryInfo(themeDir);
                    var files = info.GetFiles().ToList();
                    string fileTheme = Path.Combine(ConfigBase.ApplicationSettings.ThemeDir, files[new Random().Next(files.Count)].Name);
                    
                    ErrorReporting.AddSessionEvent("ApplyRandomThemeSelection(" + fileTheme + ")");
                    ConfigBase.ApplicationSettings.ThemeFile = fileTheme;
                    ConfigBase.ApplicationSettings.ThemeFile_UserPreference = null;
                    ConfigBase.ApplicationSettings.ThemeFileWasAlreadyChoosenRandomlyByRandomTheme = true;

                    themeName = fileTheme;
                }
            }
            
            // May be an empty string when there is no ThemeFile and no usable preference. Every
            // caller treats blank as failure.
            return themeName;
        }

        public string DetermineThemeFilePathFromTheme(string themeName, bool showUserMessageBoxOnError)
        {
            // Resolves a theme name to an existing file path, or null. The user may be asked to
            // pick another file only when showUserMessageBoxOnError is true.
            if (string.IsNullOrEmpty(themeName))
            {
                return null;
            }

            // This check is case-sensitive, unlike the lower-cased check in
            // ThemeDetermineAndDefineName.
            if (!themeName.EndsWith(".xaml"))
            {
                themeName += ".xaml";
            }

            // A rooted themeName, such as the ThemeDir-based paths built elsewhere in this class,
            // replaces _skinDir, because Path.Combine returns the second path when it is rooted.
            string themeFilePath = Path.Combine(_skinDir, themeName);

            try
            {
                if (!File.Exists(themeFilePath))
                {
                    // Silent mode, used by the base theme and by preloading, reports nothing and
                    // returns null for a missing file.
                    if (!showUserMessageBoxOnError)
                    {
                        return null;
                    }

                    var themeDir = ConfigBase.ApplicationSettings.ThemeDir;
                    if(string.IsNullOrEmpty(themeDir) || !Directory.Exists(themeDir))
                    {
                        ShowGeneralThemeLoadingError(themeFilePath);
                        return null;
                    }

                    // Without a main window to host the choice dialog, only the general error
                    // message is shown.
                    if (System.Windows.Application.Current == null || System.Windows.Application.Current.MainWindow == null)
                    {
                        ShowGeneralThemeLoadingError(themeFilePath);
                        return null;
                    }

                    DirectoryInfo info = new DirectoryInfo(themeDir);
                    List<string> files = info.GetFiles().Select(fi => fi.Name).ToList();

                    if (files.Count <= 0)
                    {
                        ShowGeneralThemeLoadingError(themeFilePath);
                        return null;
                    }

                    // Offers the file names in ThemeDir, unfiltered, with the first one
                    // preselected.
                    var choices = new MultiMessageBoxOptionsSettings<string>(ConfigBase.Translation["ThemeFileLoadingError.Available"], null, files, new List<int>(), files.First());
                    MultiMessageBoxWithOptionsResult<string> options = null;
                    options = MultiMessageBoxWithOptions.Show(string.Format(ConfigBase.Translation["ThemeFileLoadingError"], themeFilePath), choices, new List<string>() { "ThemeFileLoadingError.OptionOk" });
                    int buttonIndex = options.Result;
                    // Any result other than 1 replaces the path with the selected file from
                    // ThemeDir, which must exist. A result of 1 skips the replacement, and the
                    // current themeFilePath is returned unchanged.
                    if (buttonIndex != 1)
                    {
                        themeFilePath = Path.Combine(ConfigBase.ApplicationSettings.ThemeDir, options.SelectedOption);
                        if (!File.Exists(themeFilePath))
                        {
                            ShowGeneralThemeLoadingError(themeFilePath);
                            return null;
                        }
                    }
                }

                return themeFilePath;
            }
            catch (Exception ex)
            {
                // IO or dialog failures are reported and shown, and the null return makes
                // ApplyTheme fail with false instead of throwing.
                ErrorReporting.HandleException(ex);
                SolverenMessageBox.Show(ex.ToString(), "Error finding theme file for: " + themeName);
                return null;
            }
        }

        public bool ApplyTheme()
        {
            // Uses the global settings, so any random or preference choice is stored there.
            return ApplyTheme(ConfigBase.ApplicationSettings);
        }

        public bool ApplyTheme(ApplicationSettingsProviderBase ApplicationSettings)
        {
            // Resolving the name may change the settings (preference or random theme) before
            // anything is loaded.
            string themeName = ThemeDetermineAndDefineName(ApplicationSettings);
            return ApplyTheme(themeName);
        }

        public bool ApplyTheme(string themeName)
        {
            // The short relative form is used only in log text and metadata.
            var themeNameShort = ConfigBase.MakePathRelativeToOrReturnOriginal(themeName, ConfigBase.ApplicationSettings.SkinDir);
            ErrorReporting.AddSessionEvent("ApplyTheme(" + themeNameShort + ")");

            // Removes only the dictionaries merged by the previous ApplyTheme call. Skin
            // dictionaries remain.
            UnloadTheme();

            string themeFilePath = DetermineThemeFilePathFromTheme(themeName, true);
            if (string.IsNullOrWhiteSpace(themeFilePath))
            {
                ErrorReporting.AddSessionEvent("ApplyThemeFailedBecausePathNotFound(" + themeNameShort + ")");
                return false;
            }
            // BaseTheme combined with ThemeDir is rooted, so _skinDir plays no part. Passing false
            // suppresses the chooser for the base theme.
            string baseThemeFilePath = DetermineThemeFilePathFromTheme(Path.Combine(ConfigBase.ApplicationSettings.ThemeDir, ConfigBase.ApplicationSettings.BaseTheme), false);
            if (string.IsNullOrWhiteSpace(baseThemeFilePath))
            {
                ErrorReporting.AddSessionEvent($"ApplyThemeFailedBecauseBaseThemePathNotFound({themeNameShort}, BaseTheme={ConfigBase.ApplicationSettings.BaseTheme})");
                return false;
            }
            var baseThemeNameShort = ConfigBase.MakePathRelativeToOrReturnOriginal(baseThemeFilePath, ConfigBase.ApplicationSettings.SkinDir);
            // The load order base, theme, color gives later files priority on duplicate keys. A
            // failure returns false, but dictionaries already merged in this call stay merged: if
            // the theme fails, the base theme remains active.
            if (!LoadThemeResources(baseThemeFilePath, baseThemeNameShort))
            {
                ErrorReporting.AddSessionEvent("ApplyThemeFailedBecauseBaseThemeLoadThemeResourcesFailed(Theme=" + baseThemeFilePath + ")");
                return false;
            }
            if (!LoadThemeResources(themeFilePath, themeNameShort))
            {
                ErrorReporting.AddSessionEvent("ApplyThemeFailedBecauseLoadThemeResources(Theme=" + themeFilePath + ")");
                return false;
            }
            var colorFileNameShort = ConfigBase.MakePathRelativeToOrReturnOriginal(ConfigBase.ApplicationSettings.SkinColorFile, ConfigBase.ApplicationSettings.SkinDir);
            // SkinColorFile is used as given, without adding an extension or checking the path.
            // When nothing is preloaded for it, a relative path makes the absolute Uri constructor
            // throw, and LoadThemeResources then shows the error and returns false.
            if (!LoadThemeResources(ConfigBase.ApplicationSettings.SkinColorFile, colorFileNameShort))
            {
                ErrorReporting.AddSessionEvent("ApplyThemeFailedBecauseSkinColorFileFailed(SkinColorFile=" + ConfigBase.ApplicationSettings.SkinColorFile + ")");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Merges one theme file into the application resources. It reuses a background-parsed
        /// dictionary cached under exactly this path string when one completed successfully;
        /// otherwise it parses synchronously.
        /// </summary>
        private bool LoadThemeResources(string themeFilePath, string themeNameShort)
        {
            try
            {
                ResourceDictionary resourceDictionary = null;
                if (_XamlInBackgroundLoaders != null &&
                    _XamlInBackgroundLoaders.TryGetValue(themeFilePath, out var preloadedLoader) &&
                    preloadedLoader != null)
                {
                    // False means LoadAsync was started and has not reported completion yet.
                    if (preloadedLoader.PreloadCompleted != true)
                    {
                        ErrorReporting.AddSessionEvent("ApplyThemeWaitingForBackroundWorker(" + themeNameShort + ")...");
                        // Processes queued dispatcher work for up to 20 seconds so that the reader
                        // can finish. False means the wait timed out.
                        var tf = preloadedLoader.DoEventsUntilCompletion(TimeSpan.FromSeconds(20));
                        if (tf == true && preloadedLoader.xamlReaderResult != null &&
                            preloadedLoader.xamlReaderResult is ResourceDictionary)
                        {
                            ErrorReporting.AddSessionEvent("ApplyThemeWaitingForBackroundWorker(" + themeNameShort + ") finished");
                        }
                        else
                        {
                            // A timed-out or non-dictionary result is dropped here, so the file is
                            // parsed again synchronously below. The cached loader itself stays in
                            // the cache.
                            preloadedLoader = null;
                            ErrorReporting.AddSessionEvent("ApplyThemeWaitingForBackroundWorker(" + themeNameShort + ") failed");
                        }
                    }

                    if (preloadedLoader != null && preloadedLoader.PreloadCompleted == true)
                    {
                        resourceDictionary = preloadedLoader.GetFinalResultOrTraceError();
                        if (resourceDictionary != null)
                        {
                            ErrorReporting.AddSessionEvent("ApplyThemeWaitingForBackroundWorker(" + themeNameShort + ") succeeded and using the result");
                        }
                        else
                        {
                            ErrorReporting.AddSessionEvent("ApplyThemeWaitingForBackroundWorker(" + themeNameShort + ") failed");
                        }

                    }
                }

                // Fallback path: setting Source with an absolute file URI loads and parses the
                // file immediately on the calling thread.
                if (resourceDictionary == null)
                {
                    using (new BenchmarkToken("LoadThemeResourceDirectory"))
                    {
                        resourceDictionary = new ResourceDictionary();
                        resourceDictionary.Source = new Uri(themeFilePath, UriKind.Absolute);
                    }
                }

                using (new BenchmarkToken("ApplyThemeResourceDirectory"))
                {
                    // The dictionary is tracked before it is merged. If merging throws,
                    // UnloadTheme's Contains check still tolerates the tracked entry.
                    _loadedThemeDictionary.Add(resourceDictionary);
                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }

                ErrorReporting.AddMetaData("Theme", themeNameShort);
                // Records usage by file name without extension, e.g. "Dark.xaml" gives
                // "Theme_Dark".
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("Theme_"+ Path.GetFileNameWithoutExtension(themeFilePath));
                return true;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex);
                SolverenMessageBox.Show(ex.ToString(), "Error loading theme file");
                return false;
            }
        }

        public bool ApplyThemePreloadDataOnly(ApplicationSettingsProviderBase ApplicationSettings, XamlInBackgroundLoaderDoThisWhenFinishedOrFailedAction endAction = null)
        {
            // Uses the same name resolution as ApplyTheme, so the random pick and its flag make a
            // later ApplyTheme resolve the same theme. Only the theme file is preloaded; the base
            // theme and the color file are still parsed synchronously when the theme is applied.
            string themeName = ThemeDetermineAndDefineName(ApplicationSettings);
            if (string.IsNullOrWhiteSpace(themeName))
            {
                return false;
            }

            return ApplyThemePreloadDataOnly(themeName, endAction);
        }

        public bool ApplyThemePreloadDataOnly(string themeName, XamlInBackgroundLoaderDoThisWhenFinishedOrFailedAction endAction = null)
        {
            if (string.IsNullOrWhiteSpace(themeName))
            {
                return false;
            }

            // Silent resolution, so preloading never opens the chooser dialog.
            string themeFilePath = DetermineThemeFilePathFromTheme(themeName, false);
            if (string.IsNullOrWhiteSpace(themeFilePath) || !File.Exists(themeFilePath))
            {
                return false;
            }

            try
            {
                ErrorReporting.AddSessionEvent("ApplyThemePreloadDataOnly(" + themeName + ")");

                using (new BenchmarkToken("LoadThemeResourceDirectoryInBackground start"))
                {
                    // True means only that background parsing started. If a loader is already
                    // cached for the path, it is returned and the new endAction is not used.
                    var loader = PreloadXamlInBackground(themeFilePath, endAction);
                    if (loader != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.AddSessionEvent("ApplyThemePreloadDataOnlyFailedWithException(" + themeName + ")");
                ErrorReporting.HandleException(new Exception("ApplyThemePreloadDataOnly failed for theme: " + themeName, ex), false);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Always returns false. Callers ignore the value and return null themselves.
        /// </summary>
        private static bool ShowGeneralThemeLoadingError(string themeFilePath)
        {
            SolverenMessageBox.Show("ThemeFileMissing:" + Environment.NewLine + themeFilePath + Environment.NewLine + ConfigBase.ApplicationSettings.VendorProductNameAndVersion, "Error loading theme file");
            return false;
        }


        private static void InitializeGlobalTooltipVisibility()
        {
            // The Loaded class handler marks every loaded FrameworkElement so its tooltip also
            // shows while the element is disabled.
            if (ConfigBase.ApplicationSettings.TooltipsVisibleOnDisabledControls)
            {
                EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.LoadedEvent, new RoutedEventHandler
                (
                    (s, e) =>
                    {
                        ToolTipService.SetShowOnDisabled((DependencyObject)e.OriginalSource, true);
                    }
                ));
            }
        }

        private static void InitializeGlobalTooltipShowDuration()
        {
            // The gate is checked once, but the duration (milliseconds, per ToolTipService) is
            // read again on each Loaded event. A later change therefore applies to elements loaded
            // afterwards.
            if (ConfigBase.ApplicationSettings.TooltipsShowDuration != null && ConfigBase.ApplicationSettings.TooltipsShowDuration.Value > 0)
            {
                EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.LoadedEvent, new RoutedEventHandler
                (
                    (s, e) =>
                    {
                        ToolTipService.SetShowDuration((DependencyObject)e.OriginalSource, ConfigBase.ApplicationSettings.TooltipsShowDuration.Value);
                    }
                ));
            }
        }

        private static void InitializeGlobalHorizontalTiltScrolling()
        {
            // Only the nonzero test of the factor happens here. Each loaded ScrollViewer is
            // switched on through the attached property.
            if (ConfigBase.ApplicationSettings.ScrollViewerCanScrollHorizontally && ConfigBase.ApplicationSettings.ScrollViewerScrollHorizontalFactor != 0)
            {
                EventManager.RegisterClassHandler(typeof(ScrollViewer), FrameworkElement.LoadedEvent, new RoutedEventHandler
                (
                    (s, e) =>
                    {
                        TiltWheelHorizontalScroller.SetEnableTiltWheelScroll((FrameworkElement)e.OriginalSource, true);
                    }
                ));
            }
        }

        private static void InitializeGlobalHideHintsWhenUsingIME()
        {
            // Registers the same focus handler for text-like input controls. It hides the input
            // hint while an IME is active and restores the hint on focus loss.
            if (ConfigBase.ApplicationSettings.HideInputFieldHintsWhenUsingIME)
            {
                EventManager.RegisterClassHandler(typeof(TextBox), UIElement.GotFocusEvent, new RoutedEventHandler(GotFocus_HideHintWhenUsingIME));
                EventManager.RegisterClassHandler(typeof(PasswordBox), UIElement.GotFocusEvent, new RoutedEventHandler(GotFocus_HideHintWhenUsingIME));
                EventManager.RegisterClassHandler(typeof(ComboBox), UIElement.GotFocusEvent, new RoutedEventHandler(GotFocus_HideHintWhenUsingIME));
                EventManager.RegisterClassHandler(typeof(DatePicker), UIElement.GotFocusEvent, new RoutedEventHandler(GotFocus_HideHintWhenUsingIME));
            }
        }

        private static void InitializeSessionSwitchPreventUIFreeze()
        {
            // Removing before adding keeps each static handler subscribed at most once, even when
            // several instances are constructed.
            if (ConfigBase.ApplicationSettings.ShowWelcomeBackToPreventUIFreeze)
            {
                Microsoft.Win32.SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch_ShowWelcomeBackToPreventUIFreeze;
                Microsoft.Win32.SystemEvents.SessionSwitch += SystemEvents_SessionSwitch_ShowWelcomeBackToPreventUIFreeze;
            }
            
            if (ConfigBase.ApplicationSettings.ShowEmptyWindowToPreventUIFreeze)
            {
                Microsoft.Win32.SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch_ShowEmptyWindowToPreventUIFreeze;
                Microsoft.Win32.SystemEvents.SessionSwitch += SystemEvents_SessionSwitch_ShowEmptyWindowToPreventUIFreeze;
            }
        }

        private static void SystemEvents_SessionSwitch_ShowWelcomeBackToPreventUIFreeze(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            // The flag is checked again when the event fires, so turning the setting off later
            // disables the behaviour without unsubscribing.
            if(!ConfigBase.ApplicationSettings.ShowWelcomeBackToPreventUIFreeze)
            {
                return;
            }

            PreventUIFreezeAfterSessionSwitch(e, 
                () =>
                {
                    ShowWelcomeBackToPreventUIFreeze();
                });
        }

        private static void ShowWelcomeBackToPreventUIFreeze()
        {
            ErrorReporting.AddSessionEvent("SystemEvents_SessionSwitch_ShowWelcomeBackToPreventUIFreeze");
            SolverenNotification.Show("SessionSwitch.WelcomeBack", true);
        }


        private static void SystemEvents_SessionSwitch_ShowEmptyWindowToPreventUIFreeze(object sender, Microsoft.Win32.SessionSwitchEventArgs e)
        {
            if (!ConfigBase.ApplicationSettings.ShowEmptyWindowToPreventUIFreeze)
            {
                return;
            }

            PreventUIFreezeAfterSessionSwitch(e,
                () =>
                {
                    ShowEmptyWindowToPreventUIFreeze();
                });
        }

        private static void ShowEmptyWindowToPreventUIFreeze()
        {
            // Window must be created in the dispatcher
            // Window.Show must be called on another time
            // Window must closed on another time
            if(System.Windows.Application.Current == null)
            {
                return;
            }
            ShowEmptyWindowToPreventUIFreeze_DispatcherStep("SystemEvents_SessionSwitch_InitEmptyWindowToPreventUIFreeze", () =>
            {
                var emptyWindow = new Window()
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    ShowInTaskbar = false,
                    // Add at least width and height = 1 to prevent a crash issue
                    Content = new Grid { Width = 32, Height = 32 },
                    Background = System.Windows.Media.Brushes.Transparent,
                    IsHitTestVisible = false
                };

                emptyWindow.ContentRendered += (o, e) =>
                {
                    ShowEmptyWindowToPreventUIFreeze_DispatcherStep("SystemEvents_SessionSwitch_HideEmptyWindowToPreventUIFreeze", () =>
                    {
                        emptyWindow.Visibility = Visibility.Hidden;
                    });
                    ShowEmptyWindowToPreventUIFreeze_DispatcherStep("SystemEvents_SessionSwitch_ReshowEmptyWindowToPreventUIFreeze", () =>
                    {
                        emptyWindow.Visibility = Visibility.Visible;
                    });
                    ShowEmptyWindowToPreventUIFreeze_DispatcherStep("SystemEvents_SessionSwitch_CloseEmptyWindowToPreventUIFreeze", () =>
                    {
                        emptyWindow.Close();
                    });
                };

                ShowEmptyWindowToPreventUIFreeze_DispatcherStep("SystemEvents_SessionSwitch_ShowEmptyWindowToPreventUIFreeze", () =>
                {
                    emptyWindow.Show();
                });
            });
        }

        private static void ShowEmptyWindowToPreventUIFreeze_DispatcherStep(string sessionEventDescription, Action step)
        {
            try
            {
                // Returns quietly when there is no application or dispatcher. The callers can run
                // on a timer thread-pool thread, so every UI step is marshalled through the
                // dispatcher.
                if(System.Windows.Application.Current == null || System.Windows.Application.Current.Dispatcher == null)
                {
                    return;
                }
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Every exception is swallowed, both when queuing and inside a step. A failing
                    // step therefore only ends its own effect, and the session event is logged
                    // before each step runs.
                    try
                    {
                        ErrorReporting.AddSessionEvent(sessionEventDescription);
                        step.Invoke();
                    }
                    catch (Exception)
                    { }
                }), DispatcherPriority.Render);  // Dispatcher priority must be less than Send (see MSDN Dispatcher.BeginInvoke)
            }
            catch (Exception)
            { }
        }

        private static void PreventUIFreezeAfterSessionSwitch(Microsoft.Win32.SessionSwitchEventArgs e, Action preventUIFreeze)
        {
            // https://learn.microsoft.com/de-de/dotnet/api/microsoft.win32.sessionswitchreason?view=net-6.0
            if (
                e.Reason != Microsoft.Win32.SessionSwitchReason.RemoteConnect
                && e.Reason != Microsoft.Win32.SessionSwitchReason.SessionLogon
                && e.Reason != Microsoft.Win32.SessionSwitchReason.SessionUnlock
                && e.Reason != Microsoft.Win32.SessionSwitchReason.ConsoleConnect
                && e.Reason != Microsoft.Win32.SessionSwitchReason.SessionRemoteControl
                )
            {
                return;
            }

            // The delay is given in seconds, e.g. 5 gives a one-shot 5000 ms timer. A delay of
            // zero or less runs the action immediately on the thread that raised the event.
            if (ConfigBase.ApplicationSettings.ShowHelperToPreventUIFreezeDelaySeconds > 0)
            {
                // The interval is taken from the setting only when the timer is first created.
                if (PreventUIFreezeTimer == null)
                {
                    PreventUIFreezeTimer = new System.Timers.Timer(ConfigBase.ApplicationSettings.ShowHelperToPreventUIFreezeDelaySeconds * 1000) { AutoReset = false };
                    PreventUIFreezeTimer.Elapsed += (o, arg) =>
                    {
                        PreventUIFreezeTimer.Stop();
                        ErrorReporting.AddSessionEvent("PreventUIFreezeAfterSessionSwitch: Timer finished");
                        preventUIFreeze.Invoke();
                    };
                }

                ErrorReporting.AddSessionEvent("PreventUIFreezeAfterSessionSwitch: Start Timer");
                // Stop followed by Start restarts the countdown, so a burst of switch events
                // produces one run after the last event.
                PreventUIFreezeTimer.Stop();
                PreventUIFreezeTimer.Start();
            }
            else
            {
                preventUIFreeze.Invoke();
            }
        }

        private static void InitializeAutomationIdGenerator()
        {
            // Runs for every construction, before the constructor validates its arguments.
            AutomationIdHelper.RegisterAllClassHandlers();
        }

        private static void GotFocus_HideHintWhenUsingIME(object obj, RoutedEventArgs e)
        {
            // With the IME off, the hint is left alone. Otherwise it is hidden for the rest of
            // this focus period.
            if (InputMethod.Current.ImeState == InputMethodState.Off)
            {
                return;
            }

            if (obj is UIElement uiElement)
            {
                TextboxHelper.SetHintIsVisible(uiElement, false);
                // The LostFocus handler removes itself, so each GotFocus with the IME on
                // subscribes it until the next LostFocus.
                uiElement.LostFocus += LostFocus_HideHintsWhenUsingIME;
            }
        }

        private static void LostFocus_HideHintsWhenUsingIME(object obj, RoutedEventArgs e)
        {
            if (obj is UIElement uiElement)
            {
                uiElement.LostFocus -= LostFocus_HideHintsWhenUsingIME;
                // ClearValue, instead of setting the property to true, restores whatever value the
                // style or default supplies.
                uiElement.ClearValue(TextboxHelper.HintIsVisibleProperty);
            }
        }

        /// <summary>
        /// Example: skin dir "C:\Skins", name "Blue" and postfix "Print" give
        /// "C:\Skins\Blue\Theme-Print.xaml". A postfix such as "a-b" fails the regex and gives
        /// Theme.xaml. A name ending in ".xaml" (case-sensitive) is taken as a file path relative
        /// to the skin dir.
        /// </summary>
        public string SkinDetermineFilePathFromSkinName(string skinName)
        {
            if (string.IsNullOrEmpty(skinName))
            {
                return null;
            }

            if (!skinName.EndsWith(".xaml"))
            {
                string themeFileName = "Theme.xaml";
                try
                {
                    if (!string.IsNullOrEmpty(this._postfix) && System.Text.RegularExpressions.Regex.IsMatch(this._postfix, @"^\w+$"))
                    {
                        themeFileName = string.Format("Theme-{0}.xaml", this._postfix);
                    }
                }
                catch
                {
                }
                skinName = Path.Combine(skinName, themeFileName);
            }
            return Path.Combine(_skinDir, skinName);
        }

        private bool LoadSkin(string skinName)
        {
            // Tries three sources in order: a Skin.dll beside the skin's XAML file, the configured
            // DLL, and then the loose XAML file. A DLL that exists but fails shows an error before
            // the next source is tried.
            string skinFilePath = SkinDetermineFilePathFromSkinName(skinName);
            if (string.IsNullOrWhiteSpace(skinFilePath))
            {
                return false;
            }

            // E.g. "C:\Skins\Blue\Theme.xaml" gives "C:\Skins\Blue\Skin.dll", loaded with
            // component path "Skin;component/Blue".
            string skinDLL = Path.Combine(Path.GetDirectoryName(skinFilePath), "Skin.dll");
            if (LoadSkinDll(skinDLL, skinName))
            {
                // Both statistics entries use the DLL's file name, not the skin name.
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SkinDll_"+ Path.GetFileNameWithoutExtension(skinDLL));
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("Skin_" + Path.GetFileNameWithoutExtension(skinDLL));
                return true;
            }

            skinDLL = Path.Combine(ConfigBase.ApplicationSettings.AppStartupDir, ConfigBase.ApplicationSettings.SkinDLLName);
            if (LoadSkinDll(skinDLL, ConfigBase.ApplicationSettings.SkinFileInDLL))
            {
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("SkinDll_" + Path.GetFileNameWithoutExtension(skinDLL));
                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("Skin_" + Path.GetFileNameWithoutExtension(skinDLL));
                return true;
            }

            try
            {
                // A missing loose file shows a message and returns false, so ApplySkin may then
                // fall back to the generic skin.
                if (!File.Exists(skinFilePath))
                {
                    SolverenMessageBox.Show("SkinFileMissing:" + Environment.NewLine + skinFilePath, "Error loading skin file");
                    return false;
                }

                ResourceDictionary resourceDictionary = null;
                // Same preload reuse as LoadThemeResources. The key is the path from
                // SkinDetermineFilePathFromSkinName, which matches the one
                // ApplySkinPreloadDataOnly caches.
                if (_XamlInBackgroundLoaders != null &&
                    _XamlInBackgroundLoaders.TryGetValue(skinFilePath, out var preloadedLoader) &&
                    preloadedLoader != null)
                {
                    if (preloadedLoader.PreloadCompleted != true)
                    {
                        ErrorReporting.AddSessionEvent("ApplySkinWaitingForBackroundWorker(" + skinFilePath + ")...");
                        var tf = preloadedLoader.DoEventsUntilCompletion(TimeSpan.FromSeconds(20));
                        if (tf == true && preloadedLoader.xamlReaderResult != null &&
                            preloadedLoader.xamlReaderResult is ResourceDictionary)
                        {
                            ErrorReporting.AddSessionEvent("ApplySkinWaitingForBackroundWorker(" + skinFilePath + ") finished");
                        }
                        else
                        {
                            preloadedLoader = null;
                            ErrorReporting.AddSessionEvent("ApplySkinWaitingForBackroundWorker(" + skinFilePath + ") failed");
                        }
                    }

                    if (preloadedLoader != null && preloadedLoader.PreloadCompleted == true)
                    {
                        resourceDictionary = preloadedLoader.GetFinalResultOrTraceError();
                        if (resourceDictionary != null)
                        {
                            ErrorReporting.AddSessionEvent("ApplySkinWaitingForBackroundWorker(" + skinFilePath + ") succeeded and using the result");
                        }
                        else
                        {
                            ErrorReporting.AddSessionEvent("ApplySkinWaitingForBackroundWorker(" + skinFilePath + ") failed");
                        }

                    }
                }

                if (resourceDictionary == null)
                {
                    using (new BenchmarkToken("LoadSkinResourceDirectory"))
                    {
                        resourceDictionary = new ResourceDictionary();
                        resourceDictionary.Source = new Uri(skinFilePath, UriKind.Absolute);
                    }
                }

                using (new BenchmarkToken("LoadSkinApplyResourceDirectory"))
                {
                    // Tracked in the skin list so that the next ApplySkin removes it.
                    _loadedDictionary.Add(resourceDictionary);
                    System.Windows.Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }

                welnodor.Maintenance.SolverenAppInfo.StatisticsLogUsage("Skin_" + Path.GetFileNameWithoutExtension(skinFilePath));
                return true;
            }
            catch (XamlParseException px)
            {
                ErrorReporting.HandleException(px);
                // The parse error text includes URI, line, position and key or name context so the
                // faulty XAML spot can be found. This catch must precede the general one.
                SolverenMessageBox.Show(px.ToString(), "Error loading skin file in URI:" + px.BaseUri?.ToString() + " on LineNumber=" + px.LineNumber + " on LinePosition=" + px.LinePosition + " KeyContent=" + px.KeyContext?.ToString() + ", NameContext=" + px.NameContext + ", UidContext=" + px.UidContext);
                return false;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex);
                SolverenMessageBox.Show(ex.ToString(), "Error loading skin file");
                return false;
            }
        }

        private void UnloadSkins()
        {
            // Removes only dictionaries this instance merged for skins. The Contains check
            // tolerates entries that were already removed or were never merged.
            foreach (ResourceDictionary dict in _loadedDictionary)
            {
                if (System.Windows.Application.Current.Resources.MergedDictionaries.Contains(dict))
                {
                    System.Windows.Application.Current.Resources.MergedDictionaries.Remove(dict);
                }
            }

            _loadedDictionary.Clear();
        }

        /// <summary>
        /// Dictionaries merged by LoadSkin and LoadSkinDll. They are removed by UnloadSkins.
        /// </summary>
        IList<ResourceDictionary> _loadedDictionary = new List<ResourceDictionary>();

        private void UnloadTheme()
        {
            foreach (ResourceDictionary dict in _loadedThemeDictionary)
            {
                if (System.Windows.Application.Current.Resources.MergedDictionaries.Contains(dict))
                {
                    System.Windows.Application.Current.Resources.MergedDictionaries.Remove(dict);
                }
            }

            _loadedThemeDictionary.Clear();
        }

        /// <summary>
        /// Base theme, theme and color dictionaries merged by LoadThemeResources. They are removed
        /// by UnloadTheme.
        /// </summary>
        IList<ResourceDictionary> _loadedThemeDictionary = new List<ResourceDictionary>();


        private bool LoadSkinDll(string skinDLL, string skinName)
        {
            // Loads the assembly into the process and merges one ResourceDictionary from it
            // through a component URI. A missing file returns false quietly, while any other
            // failure is reported and shown.
            if (!File.Exists(skinDLL))
            {
                return false;
            }

            using (new BenchmarkToken($"LoadSkinDll(skinDLL={skinDLL}, skinName={skinName})"))
            {
                ErrorReporting.AddSessionEvent("LoadSkin(" + skinDLL + ", skinName=" + skinName + ")");
                try
                {
                    Assembly.LoadFile(skinDLL);
                    // The file name serves as the assembly short name in the component URI, so the
                    // DLL file must be named after its assembly.
                    string assemblyShortName = Path.GetFileNameWithoutExtension(skinDLL);
                    string skinToLoadComponentFileName = "";
                    try
                    {
                        if (!string.IsNullOrEmpty(skinName))
                        {
                            skinToLoadComponentFileName = assemblyShortName + ";component/" + skinName;
                        }
                        else if (!string.IsNullOrEmpty(this._postfix) && System.Text.RegularExpressions.Regex.IsMatch(this._postfix, @"^\w+$"))
                        {
                            skinToLoadComponentFileName = string.Format("{0};component/Theme-{1}.xaml", assemblyShortName, this._postfix);
                        }
                        else
                        {
                            throw new Exception("skinName '" + skinName + "' / postfix '" + this._postfix + "' not valid for theme loading.");
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Theme postfix regex failed", ex);
                    }

                    ResourceDictionary resourceDictionary = null;
                    using (new BenchmarkToken($"LoadSkinDllLoadComponent(skinDLL={skinDLL}, skinName={skinName}, Component={skinToLoadComponentFileName})"))
                    {
                        resourceDictionary = System.Windows.Application.LoadComponent(new Uri(skinToLoadComponentFileName, UriKind.Relative)) as ResourceDictionary;
                    }
                    // Tracked before merging, as in LoadThemeResources.
                    _loadedDictionary.Add(resourceDictionary);
                    using (new BenchmarkToken($"LoadSkinDllApplyResourceDirectory(skinDLL={skinDLL}, skinName={skinName}, Component={skinToLoadComponentFileName})"))
                    {
                        System.Windows.Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                    }

                    // Records the DLL path. ApplySkin then overwrites this entry with the skin
                    // name on success.
                    ErrorReporting.AddMetaData("Skin", skinDLL);
                    return true;
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(ex);
                    SolverenMessageBox.Show(ex.ToString(), "Error loading BINARY skin file:" + skinDLL);
                    return false;
                }
            }
        }

        /// <summary>
        /// Success is false on error or cancellation and true on a non-null result. A completion
        /// without error but with a null result makes no call.
        /// </summary>
        public delegate void XamlInBackgroundLoaderDoThisWhenFinishedOrFailedAction(XamlInBackgroundLoader loader, bool? Success);
        /// <summary>
        /// Created lazily and keyed by the exact path string with no normalization. Entries are
        /// never removed, so each path is parsed in the background at most once per instance.
        /// </summary>
        private Dictionary<string, XamlInBackgroundLoader> _XamlInBackgroundLoaders;
        public XamlInBackgroundLoader PreloadXamlInBackground(string xamlFilePath, XamlInBackgroundLoaderDoThisWhenFinishedOrFailedAction endAction = null)
        {
            // Opens the file synchronously through a file-URI request and starts
            // XamlReader.LoadAsync on its stream. The returned root object is stored at once,
            // while completion later sets PreloadCompleted and calls endAction.
            if (string.IsNullOrWhiteSpace(xamlFilePath))
            {
                return null;
            }

            if (_XamlInBackgroundLoaders == null)
            {
                _XamlInBackgroundLoaders = new Dictionary<string, XamlInBackgroundLoader>();
            }

            if (_XamlInBackgroundLoaders.ContainsKey(xamlFilePath))
            {
                return _XamlInBackgroundLoaders[xamlFilePath];
            }
                            // Measures the time from opening the request until LoadCompleted
                            // fires.
                            Stopwatch sw = new Stopwatch();
                            sw.Start();
            
            var loader = new XamlInBackgroundLoader();
            loader.swSinceStart = sw;
            loader.xamlFilePath = xamlFilePath;
            Uri uri = new Uri(xamlFilePath, UriKind.Absolute);
            var wr = WebRequest.Create(uri);
            var response = wr.GetResponse();
            var stream = response.GetResponseStream();
            ParserContext pc = new ParserContext();
            // Setting BaseUri to the file's URI lets relative references in the XAML resolve
            // against the file's location.
            pc.BaseUri = uri;

            XamlReader reader = new XamlReader();
            reader.LoadCompleted += (sender, e) =>
            {
                try
                {
                    sw.Stop();
                    ErrorReporting.AddSessionEvent("PreloadXamlInBackgroundStopped(" + xamlFilePath + ") after " + sw.ElapsedMilliseconds + "ms");
                    
                    // Set to true for every outcome, including errors. GetFinalResultOrTraceError
                    // tells the outcomes apart.
                    loader.PreloadCompleted = true;
                    loader.xamlReaderCompletedEventArgs = e;
                    // Non-cancelled error: reported, then endAction(false). Null arguments or
                    // cancellation: endAction(false) without a report. Otherwise: endAction(true)
                    // only when a result object exists.
                    if (e != null && e.Error != null && !e.Cancelled)
                    {
                        ErrorReporting.AddSessionEvent("PreloadXamlInBackgroundCompletedWithException(" + xamlFilePath + ") " + e.Error.Message);
                        ErrorReporting.HandleException(new Exception("PreloadXamlInBackgroundCompletedWithException for theme: " + xamlFilePath, e.Error), true);

                        if (endAction != null)
                        {
                            endAction(loader, false);
                        }
                    }
                    else if (e == null || e.Cancelled)
                    {
                        if (endAction != null)
                        {
                            endAction(loader, false);
                        }
                    }
                    else
                    {
                        if (loader.xamlReaderResult != null)
                        {
                            if (endAction != null)
                            {
                                endAction(loader, true);
                            }
                        }
                    }
                }
                finally
                {
                    // The stream must stay open while the reader continues after LoadAsync
                    // returns. It is disposed here, even when endAction throws.
                    stream.Dispose();
                }
            };
            
            try
            {
                // False, not the default null, marks the loader as started.
                // DoEventsUntilCompletion waits only on that state.
                loader.PreloadCompleted = false;
                loader.xamlReaderResult = reader.LoadAsync(stream, pc);
                // Cached only after LoadAsync started without throwing.
                _XamlInBackgroundLoaders[xamlFilePath] = loader;
                return loader;
            }
            catch (Exception ex)
            {
                throw new Exception("XamlReader.LoadAsync exception", ex);
            }
        }

        /// <summary>
        /// Data holder for one background parse. The apply methods read its completion flag, result
        /// and completion arguments.
        /// </summary>
        public class XamlInBackgroundLoader
        {
            public bool? PreloadCompleted;
            public XamlReader xamlReader;
            public AsyncCompletedEventArgs xamlReaderCompletedEventArgs;
            public object xamlReaderResult;
            public string xamlFilePath;
            public Stopwatch swSinceStart;

            public bool? DoEventsUntilCompletion(TimeSpan timeoutTime)
            {
                // Null (never started) and true (finished) return immediately without waiting.
                if (PreloadCompleted.HasValue && PreloadCompleted != true)
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    ErrorReporting.AddSessionEvent("PreloadXamlInBackgroundWaitToFinish(" + xamlFilePath + ")");
                    while (PreloadCompleted != true)
                    {
                        // A no-op Invoke at Background priority returns only after pending
                        // higher-priority dispatcher work has run, or after 500 ms. Each pass
                        // therefore gives queued work, including LoadCompleted, a chance to run.
                        System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, TimeSpan.FromMilliseconds(500), new ThreadStart(() =>
                        {
                            // nop
                        }));

                        // Checked after each pass. With a 20 second timeout and 500 ms waits, the
                        // loop makes at least about 40 passes before giving up with false.
                        if(sw.ElapsedMilliseconds > timeoutTime.TotalMilliseconds)
                        {
                            ErrorReporting.HandleException(new Exception("PreloadXamlInBackgroundWaitToFinish took way too long - deadlock assumed for xaml-file: " + xamlFilePath));
                            return false;
                        }
                    }
                    ErrorReporting.AddSessionEvent("PreloadXamlInBackgroundWaitToFinish(" + xamlFilePath + ") done after " + sw.ElapsedMilliseconds + "ms");
                }

                return PreloadCompleted;
            }


            public ResourceDictionary GetFinalResultOrTraceError()
            {
                // Returns the dictionary only when parsing completed, was not cancelled, had no
                // error and produced a ResourceDictionary. Every other case logs a distinct
                // session event and returns null.
                if (PreloadCompleted != true || xamlReaderCompletedEventArgs == null)
                {
                    ErrorReporting.AddSessionEvent("PreloadXamlInBackgroundNeverFinished(" + xamlFilePath + ")");
                }
                else
                {
                    if (xamlReaderCompletedEventArgs.Cancelled)
                    {
                        ErrorReporting.AddSessionEvent("PreloadXamlInBackgroundCancled(" + xamlFilePath + ")");
                    }
                    else
                    {
                        if (xamlReaderCompletedEventArgs.Error != null)
                        {
                            ErrorReporting.AddSessionEvent("PreloadXamlInBackgroundFailedWithError(" + xamlFilePath + "), Error=" + xamlReaderCompletedEventArgs.Error.Message);
                        }
                        else
                        {
                            if (xamlReaderResult == null || !(xamlReaderResult is ResourceDictionary xamlReaderResultAsResourceDictionary))
                            {
                                ErrorReporting.AddSessionEvent("PreloadXamlInBackgroundFailedWithoutResult(" + xamlFilePath + ")");
                            }
                            else
                            {
                                return xamlReaderResultAsResourceDictionary;
                            }
                        }
                    }
                }

                return null;
            }
        }
    }
}
