/*
 * Reconciles the DirectX GPU preference held in the application settings with the per-executable
 * value under HKEY_CURRENT_USER\SOFTWARE\Microsoft\DirectX\UserGpuPreferences, where the value
 * name is the executable's full path. The parameterless overload reads the current process path
 * and the setting, passes them to the worker overload, then writes the adjusted value and a
 * restart flag back into the settings. The worker opens or creates the key and checks that the
 * executable exists. It then does one of three things: deletes the value, writes the setting to
 * the registry, or adopts the registry value when the setting is negative. Failures are logged
 * through ErrorReporting rather than thrown, and the key is always closed.
 */
#pragma warning disable format
using System.IO;
using DentalConfig.MathUtils;
using Microsoft.Win32;

namespace DentalConfig.Utils;

/// <summary>
/// sets the GPU preferences per executable directory. This determines which GPU will be used for the DirectX renderer.
/// </summary>
public static class GPUPreferenceHelper
{
    /// <summary>
    /// sets the GPU preferences per executable directory. This determines which GPU will be used for the DirectX renderer.
    /// </summary>
    /// <remarks>
    /// affected setting from <see cref="ConfigBase"/>: <see cref="IApplicationSettingsWithPluginSearchPath.GraphicsCardDirectXUserGpuPreferences"/>
    /// </remarks>
    /// <param name="clearExistingRegistryKeyIfApplicationSettingIsNull">if true and the GPU preference is set to less than zero, the registry key will be removed for the current executable.</param>
    public static void UpdateGPUPreferenceRegistryKey(bool clearExistingRegistryKeyIfApplicationSettingIsNull = false)
    {
        // The full path becomes the registry value name, so it has to match the string the worker
        // checks with File.Exists and passes to GetValue and SetValue.
        string fullPath = Path.GetFullPath(Environment.ProcessPath);
        int newValueToStore = ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferences;
        // This copy is kept unchanged so that, after the worker returns, the code can tell whether
        // the worker replaced the setting.
        int initialGraphicsCardDirectXUserGpuPreferences = ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferences;
        int graphicsCardDirectXUserGpuPreferences = ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferences;
        bool restartRequired = false;

        // The out parameters overwrite both locals. The worker sets them before any early return,
        // so they are defined even when it bails out.
        UpdateGPUPreferenceRegistryKey((GPUPreference)newValueToStore, fullPath,
            clearExistingRegistryKeyIfApplicationSettingIsNull, out graphicsCardDirectXUserGpuPreferences,
            out restartRequired);

        // The setting is written back only when the worker changed it. For example, a setting of
        // -1 with "GpuPreference=1" in the registry comes back as 1, and the setting becomes 1.
        if (initialGraphicsCardDirectXUserGpuPreferences != graphicsCardDirectXUserGpuPreferences)
        {
            ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferences = graphicsCardDirectXUserGpuPreferences;
        }

        if (restartRequired)
        {
            // The flag is only ever raised here, never cleared, so a mismatch found earlier in the
            // session stays flagged.
            ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferencesRegistryMismatchRequiresRestart = true;
        }
    }

    /// <summary>
    /// sets the GPU preferences per executable directory. This determines which GPU will be used for the DirectX renderer.
    /// </summary>
    public static void UpdateGPUPreferenceRegistryKey(GPUPreference gpuPreference, string executablePath,
        bool clearExistingRegistryKeyIfApplicationSettingIsNull,
        out int truncatedValue, // takes exe restart into account
        out bool restartRequired)
    {
        ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: SetGPUPreferences called with: " +
            $"Preference={gpuPreference}, clear existing key={clearExistingRegistryKeyIfApplicationSettingIsNull} for {executablePath}");
        int gpuPreferenceInt = (int)gpuPreference;
        // Defaults are set first so that every early return or caught exception reports the
        // unchanged preference and no restart.
        restartRequired = false;
        truncatedValue = gpuPreferenceInt;

        RegistryKey regKey = null;
        try
        {
            // This throw happens inside the try, so it ends in the catch below and is reported
            // through HandleException instead of reaching the caller.
            if (!Path.IsPathRooted(executablePath))
            {
                throw new ArgumentException("GraphicsCardDirectXUserGpuPreferences: Path must be rooted", nameof(executablePath));
            }

            const string regKeyName = @"SOFTWARE\Microsoft\DirectX\UserGpuPreferences";
            // The key is opened writable because later branches may call SetValue or DeleteValue
            // on it.
            regKey = Registry.CurrentUser.OpenSubKey(regKeyName, true);
            if (regKey == null)
            {
                ErrorReporting.AddSessionEvent("GraphicsCardDirectXUserGpuPreferences: GPU preference key does not exist...creating new key");
                regKey = Registry.CurrentUser.CreateSubKey(regKeyName, true);
                if (regKey == null)
                {
                    ErrorReporting.AddSessionEvent("GraphicsCardDirectXUserGpuPreferences: Key creation failed");
                    return;
                }
            }

            // The existence check comes after the key is opened. A missing executable returns with
            // the defaults, and the finally block still closes the key.
            if (!File.Exists(executablePath))
            {
                ErrorReporting.AddSessionEvent("GraphicsCardDirectXUserGpuPreferences: Executable not found at " + executablePath);
                return;
            }

            // The value is limited to -1..2 before it is stored or logged, so 7 becomes 2 and -5
            // becomes -1.
            int gpuPreferenceTruncated = MathExtensions.Clamp((int)gpuPreference, -1, 2);
            // The value is deleted only when the caller asked for it and the preference is
            // negative. DeleteValue with false does not throw when the value is already absent,
            // and truncatedValue keeps the original integer.
            if (clearExistingRegistryKeyIfApplicationSettingIsNull && gpuPreferenceTruncated < 0)
            {
                ErrorReporting.AddSessionEvent("GraphicsCardDirectXUserGpuPreferences: Removing key for " +
                    executablePath + " in HKEY_CURRENT_USER\\" + regKeyName);
                regKey.DeleteValue(executablePath, false);
                ErrorReporting.AddSessionEvent("GraphicsCardDirectXUserGpuPreferences: Existing key removed for " +
                    executablePath + " in HKEY_CURRENT_USER\\" + regKeyName);
            }
            else
            {
                // The lookup uses the executable path as the value name. A missing value, or one
                // that is not a string, yields null through the as cast.
                string existingGpuPreferenceString = regKey.GetValue(executablePath) as string;
                // -1 stands for "nothing stored". A failed TryParse below overwrites it with 0,
                // because TryParse sets its out argument to 0 on failure.
                int existingGpuPreference = -1;

                if (existingGpuPreferenceString != null)
                {
                    // Only the text between the first and second '=' is parsed. Text with no '='
                    // leaves existingGpuPreference at -1.
                    string[] existingGpuPreferences = existingGpuPreferenceString.Split(new char[] { '=' },
                        StringSplitOptions.None);
                    if (existingGpuPreferences.Length > 1)
                    {
                        bool validParsedValue = int.TryParse(existingGpuPreferences[1], out existingGpuPreference);
                        if (!validParsedValue)
                        {
                            ErrorReporting.AddSessionEvent("GraphicsCardDirectXUserGpuPreferences: Value stored in registry is invalid. " +
                                "Value was " + existingGpuPreferenceString + " for " + executablePath);
                        }
                        else
                        {
                            ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: Value stored in registry" +
                                $" is {(GPUPreference)existingGpuPreference} for {executablePath}");
                        }
                    }
                }

                // The registry value is compared with the unclamped setting, while the written
                // value is the clamped one.
                if (existingGpuPreference != gpuPreferenceInt)
                {
                    ErrorReporting.AddSessionEvent("GraphicsCardDirectXUserGpuPreferences: Mismatch between user settings and registry value detected." +
                        "Restart of the software is required for changes to take effect. " +
                        $"Values were: UserSettings={(GPUPreference)gpuPreferenceInt}, Registry={(GPUPreference)existingGpuPreference} for {executablePath}");

                    // A negative setting never writes to the registry. The caller instead receives
                    // the stored value, clamped; for example, a registry value of 2 gives
                    // truncatedValue 2.
                    if (gpuPreferenceInt < 0)
                    {
                        truncatedValue = MathExtensions.Clamp(existingGpuPreference, -1, 2);
                    }
                    else
                    {
                        // The clamped value is written in the "GpuPreference=N" form that the
                        // parsing above reads back. restartRequired tells the caller that the
                        // change takes effect only after a restart, as the log message states.
                        regKey.SetValue(executablePath, "GpuPreference=" + gpuPreferenceTruncated);
                        restartRequired = true;
                        ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: Set GPU preference to: " +
                            $"{(GPUPreference)gpuPreferenceTruncated} for {executablePath} by setting registry" +
                            $" key HKEY_CURRENT_USER\\{regKeyName}");
                    }
                }
                else
                {
                    ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: Keeping Current GPU preference of:" +
                        $" {(GPUPreference)gpuPreferenceTruncated} for {executablePath} by setting registry key HKEY_CURRENT_USER\\{regKeyName}");
                }
            }
        }
        catch (Exception exc)
        {
            // Any exception, including the rooted-path check above, is logged here and swallowed.
            // The out values keep whatever they held when the exception was thrown.
            ErrorReporting.HandleException(exc, true, "GraphicsCardDirectXUserGpuPreferences: GPU preference key creation failed.");
        }
        finally
        {
            if (regKey != null)
            {
                // Closing happens in finally, so the handle is released on early returns and after
                // exceptions as well.
                regKey.Close();
            }
        }
    }
}
#pragma warning restore format
