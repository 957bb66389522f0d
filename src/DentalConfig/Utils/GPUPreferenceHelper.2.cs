/*
 * Keeps the per-user DirectX GPU preference for the running executable in step with the
 * GraphicsCardDirectXUserGpuPreferences application setting. The registry value under
 * HKEY_CURRENT_USER is named by the executable path and holds text of the form GpuPreference=<n>.
 * A negative setting counts as unset and takes the registry value. Otherwise the registry is
 * overwritten and a restart flag is raised. Each step is logged as a session event, and any
 * exception goes to ErrorReporting.HandleException.
 */
using System;
using System.IO;
using DentalConfig.MathUtils;

namespace DentalConfig.Utils
{
    public static class GPUPreferenceHelper
    {
        /// <summary>
        /// With the flag set and a negative setting, this executable's value is deleted instead of
        /// being synced; without the flag, a negative setting is filled from the registry.
        /// </summary>
        public static void UpdateGPUPreferenceRegistryKey(bool clearExistingRegistryKeyIfApplicationSettingIsNull = false)
        {
            ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: SetGPUPreferences");

            try
            {
                var keyName = @"SOFTWARE\Microsoft\DirectX\UserGpuPreferences";
                // Opened writable because later steps may set or delete the value; if the key is
                // missing it is created.
                var dstRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName, true);
                if (dstRegKey == null)
                {
                    ErrorReporting.AddSessionEvent("GraphicsCardDirectXUserGpuPreferences: GPU preference key does not exist...creating new key");
                    dstRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyName, true);

                    if (dstRegKey == null)
                    {
                        ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: Key creation failed");
                        return;
                    }
                }

                // The registry value name is the full executable path; File.Exists returns false
                // for a null ProcessPath, so that case also stops here.
                var exePath = Environment.ProcessPath;

                if (!File.Exists(exePath))
                {
                    ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: Executable not found at {exePath}");
                    dstRegKey.Close();
                    return;
                }

                // Clamping moves any setting outside -1..2 to the nearest bound, e.g. 5 becomes 2
                // and -7 becomes -1. configVal is what gets written, while the comparison below
                // uses the unclamped setting.
                int configVal = MathExtensions.Clamp(ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferences, -1, 2);

                if (clearExistingRegistryKeyIfApplicationSettingIsNull && (configVal < 0))
                {
                    dstRegKey.DeleteValue(exePath, false);
                    dstRegKey.Close();
                    ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: Existing key removed for {exePath} in HKEY_CURRENT_USER\\{keyName}");
                    return;
                }

                // GetValue gives null when no value exists, and the as-cast gives null for
                // non-string data; both leave registryVal at -1.
                var gpuPreferenceValue = dstRegKey.GetValue(exePath) as string;
                int registryVal = -1;
                //GpuPreference=0; (contains the text "GpuPreference=<int>"
                if (gpuPreferenceValue != null)
                {
                    var vals = gpuPreferenceValue.Split('=');
                    if (vals.Length > 1)
                    {
                        // Only the text after the first '=' is parsed; on failure TryParse sets
                        // registryVal to 0, not -1.
                        if (!int.TryParse(vals[1], out registryVal))
                        {
                            ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: Value stored in registry is invalid. Value was {gpuPreferenceValue} for {exePath}");
                        }
                    }
                }

                // Example: setting 1 with no registry value compares -1 with 1, so the registry
                // gets GpuPreference=1 and the restart flag is set. Setting -1 with
                // GpuPreference=2 stored copies 2 into the setting without writing.
                if (registryVal != ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferences)
                {
                    ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: Mismatch between user settings and registry value detected." +
                                                   $"Restart of the software is required for changes to take effect. Values were: " +
                                                   $"UserSettings={ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferences}, " +
                                                   $"Registry={registryVal} for {exePath}" );

                    if (ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferences < 0)
                    {
                        ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferences = MathExtensions.Clamp(registryVal, -1, 2);
                    }
                    else
                    {
                        dstRegKey.SetValue(exePath, $"GpuPreference={configVal}");
                        ConfigBase.ApplicationSettings.GraphicsCardDirectXUserGpuPreferencesRegistryMismatchRequiresRestart = true;
                        ErrorReporting.AddSessionEvent($"GraphicsCardDirectXUserGpuPreferences: Set GPU preference to: {configVal} for {exePath} by setting registry key HKEY_CURRENT_USER\\{keyName}");
                    }
                }

                dstRegKey.Close();

            }
            catch (Exception e)
            {
                ErrorReporting.HandleException(e, true, "GraphicsCardDirectXUserGpuPreferences: GPU preference key creation failed.");
            }
        }
    }
}
