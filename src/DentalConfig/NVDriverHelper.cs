/*
 * Checks the OpenGL info string of the last renderer against configured vendor, renderer and
 * version patterns, and if it matches, offers to run an external driver-settings tool that sits
 * next to the application executable. TryApplyDriverSettingsAndRestart parses the string with
 * DriverInfoFromRendererString, checks it, validates the tool with IsToolExeUsable, reads a
 * registry value recording the last handled driver, asks the user, runs the tool elevated and
 * restarts the application on success. ApplyDriverSettingsWithoutUserInteraction skips the
 * renderer and version checks, the registry check and the question, and asks for a manual restart
 * instead. A stored "vendor | renderer | version" string marks a driver as handled, so the
 * question is not repeated for that exact driver.
 */
using QRCoder;
using System;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;

using System.Text.RegularExpressions;

namespace DentalConfig
{
    public class NVDriverHelper
    {
        /// <summary>
        /// Subkey path given to RegistryEditorBase for reading and writing the handled-driver
        /// value.
        /// </summary>
        static private readonly string registryPath = "Software\\DentalCAD";
        /// <summary>
        /// Holds the registryValue string of the last driver that was fixed or permanently ignored;
        /// it is compared by exact string equality.
        /// </summary>
        static private readonly string lastFixedDriverRegistryKey = "LastNVDrvFixInf"; // make string shorter as stored in registry
        /// <summary>
        /// Set by TryApplyDriverSettingsAndRestart once the feature-enabled check passes, so the
        /// interactive path runs at most once per process, whatever its outcome.
        /// </summary>
        static private bool applyDriverSettingsRanAlready = false;

        /// <summary>
        /// Example: "GL_VENDOR:A\nGL_RENDERER:B\nGL_VERSION:1.2" yields vendor "A", renderer "B",
        /// version "1.2" and registryValue "A | B | 1.2". Prefixes are matched case-sensitively,
        /// and all text after the colon is kept, including any leading space. If a key appears
        /// twice, the later line wins.
        /// </summary>
        public static void DriverInfoFromRendererString(string graphicsCardInfoOfLastRenderer, out string vendor, out string renderer, out string version, out string registryValue)
        {
            vendor = "";
            renderer = "";
            version = "";
            registryValue = "";
            if (string.IsNullOrEmpty(graphicsCardInfoOfLastRenderer))
            {
                return;
            }

            // Accepts CRLF, CR or LF endings; empty pieces match none of the prefixes and are
            // ignored.
            string[] lines = graphicsCardInfoOfLastRenderer.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);

            foreach (var line in lines)
            {
                if (line.StartsWith("GL_VENDOR:"))
                {
                    vendor = line.Substring("GL_VENDOR:".Length);
                }
                else if (line.StartsWith("GL_RENDERER:"))
                {
                    renderer = line.Substring("GL_RENDERER:".Length);
                }
                else if (line.StartsWith("GL_VERSION:"))
                {
                    version = line.Substring("GL_VERSION:".Length);
                }
            }
            // Empty parts are still joined, so input with only a vendor line "A" gives "A |  | ".
            registryValue = string.Join(" | ", vendor, renderer, version);
        }


        /// <summary>
        /// Returns true only if the driver matches (or force-apply is set), a tool name and
        /// arguments are configured, the file exists in the startup folder, and its certificate
        /// validates when checking is on. requiredCommanLineArgs is filled as soon as it is read,
        /// even when a later check fails; fullPathToExecutable is only set on success.
        /// </summary>
        public static bool IsToolExeUsable(string graphicsCardInfoOfLastRenderer, out string fullPathToExecutable, out string requiredCommanLineArgs)
        {
            fullPathToExecutable = "";
            requiredCommanLineArgs = "";

            bool forceApply = ConfigBase.ApplicationSettings.GraphicsCardNVSettingsForceApply;
            var rx = ConfigBase.ApplicationSettings.GraphicsCardNVSettingsDriverVendorRegex;

            // The vendor pattern is matched against the whole multi-line info string here, so a
            // hit anywhere in it is enough; Regex.IsMatch throws if the input or pattern is null.
            if (forceApply == false && System.Text.RegularExpressions.Regex.IsMatch(graphicsCardInfoOfLastRenderer, rx) == false)
            {
                return false; // not our driver
            }

            string toolExeName = ConfigBase.ApplicationSettings.GraphicsCardNVSettingsToolExeName;
            if (string.IsNullOrEmpty(toolExeName))
            {
                return false;
            }

            requiredCommanLineArgs = ConfigBase.ApplicationSettings.GraphicsCardNVSettingsCreateProfileToolArgs;
            if (string.IsNullOrEmpty(requiredCommanLineArgs))
            {
                return false;
            }

            // The tool is resolved relative to the folder of the running executable, not a fixed
            // install folder.
            string startupPath = System.Windows.Forms.Application.StartupPath; // not program files folder anymore, as this feels unsafe

            // Build the full path to the executable
            string fullPath = System.IO.Path.Combine(startupPath, toolExeName);

            if (!System.IO.File.Exists(fullPath))
            {
                return false;
            }

            // Verify the certificate if required
            if (ConfigBase.ApplicationSettings.GraphicsCardNVSettingsToolExeNameCheckCertificate ?? true)
            {
                // A null CheckCertificate setting counts as true, so validation runs unless the
                // setting is explicitly false.
                if (!AuthenticodeFileValidation.CheckTrustedExeOrDllCertificateOnFile(fullPath, showError: true, askToContinue: false))
                {
                    return false; // cert mismatch
                }
            }
            
            fullPathToExecutable = fullPath; 
            return true;
        }

        /// <summary>
        /// UseShellExecute with the "runas" verb makes Windows request elevation. Start throws if
        /// the user declines, which lands in the catch below. The calling thread is blocked until
        /// the tool exits, with no timeout. Exit code 0 means success.
        /// </summary>
        private static bool RunDriverSettingsTool(string exePath, string arguments, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                using (var process = new System.Diagnostics.Process())
                {
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.Verb = "runas";
                    process.StartInfo.FileName = exePath;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.Arguments = arguments;
                    process.Start();
                    process.WaitForExit();
                    if (process.ExitCode == 0)
                    {
                        return true;
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent("Error: NVDriverHelper.TryApplyDriverSettingsAndRestart failed with result code: " + process.ExitCode);
                        errorMessage = ConfigBase.Translation["NVSettings_Failed_Return_Code"] + process.ExitCode; 
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.AddSessionEvent("Error: NVDriverHelper.TryApplyDriverSettingsAndRestart failed: " + ex.Message);
                errorMessage = ConfigBase.Translation["NVSettings_Failed"] + "\n" + ex.Message;                 
                return false;
            }
        }

        /// <summary>
        /// Checks run in this order: enabled setting, once-per-session flag, the three patterns,
        /// tool usability, registry record, administrators membership, then the user question.
        /// Force-apply bypasses the pattern and registry checks, but the tool, administrator and
        /// question steps still apply.
        /// </summary>
        public static void TryApplyDriverSettingsAndRestart(string graphicsCardInfoOfLastRenderer)
        {
            if (ConfigBase.ApplicationSettings.GraphicsCardNVSettingsToolEnabled == false)
            {
                return; // featured disabled by setting
            }

            if (applyDriverSettingsRanAlready)
            {
                return; // only once per application session
            }
            // The flag is set before the try, so an early return or an exception still uses up the
            // session's single attempt.
            applyDriverSettingsRanAlready = true;

            try
            {
                DriverInfoFromRendererString(graphicsCardInfoOfLastRenderer, out string vendor, out string renderer, out string version, out string registryValue);
                
                bool forceApply = ConfigBase.ApplicationSettings.GraphicsCardNVSettingsForceApply;

                var vendorRx = ConfigBase.ApplicationSettings.GraphicsCardNVSettingsDriverVendorRegex;
                // A missing line leaves its part empty, and an empty part passes only a pattern
                // that matches an empty string.
                if (!forceApply && !System.Text.RegularExpressions.Regex.IsMatch(vendor, vendorRx))
                {
                    return; // wrong driver vendor
                }

                var rendererRx = ConfigBase.ApplicationSettings.GraphicsCardNVSettingsDriverRendererRegex;
                if (!forceApply && !System.Text.RegularExpressions.Regex.IsMatch(renderer, rendererRx))
                {
                    return; // wrong renderer string
                }

                var driverVersionRx = ConfigBase.ApplicationSettings.GraphicsCardNVSettingsDriverVersionRegex;
                if (!forceApply && !System.Text.RegularExpressions.Regex.IsMatch(version, driverVersionRx))
                {
                    return; // wrong driver version
                }

                if (!IsToolExeUsable(graphicsCardInfoOfLastRenderer,out string fullPathToExecutable, out string requiredCommanLineArgs))
                {
                    return; // Workaround Tool not installed or valid
                }

                RegistryEditorBase registryEditor = new RegistryEditorBase(registryPath);
                string lastDrvFix = registryEditor.GetString(lastFixedDriverRegistryKey, "");
                // Any change in the driver string brings the question back. Example: stored "A | B
                // | 1.0" against the current "A | B | 1.1" does not return here.
                if (!forceApply && registryValue == lastDrvFix)
                {
                    return; // already fixed
                }

                // A null identity makes the comparison false, so only a definite non-member is
                // stopped here. When the warning setting is off, non-administrators are skipped
                // silently in every session.
                if (DentalConfig.Utils.NTSecurity.WindowsIdentityEx.GetCurrent()?.IsUserAdministratorsMember == false)
                {
                    if (ConfigBase.ApplicationSettings.GraphicsCardNVSettingsShowNonAdminWarning)
                    {
                        ErrorReporting.AddSessionEvent("Warning: NVDriverHelper.TryApplyDriverSettingsAndRestart started by user without administrator rights");

                        // A result of 1 stores the driver string, so later sessions stop at the
                        // registry check for this driver.
                        if (MultiMessageBox.Show("NVSettings_Quadro_Workaround_Not_Admin_Warning",
                            new string[] { "Yes", "No" }) == 1)
                        {
                            registryEditor.SetString(lastFixedDriverRegistryKey, registryValue);
                        }
                    }
                    return; // Do not run tools without admin access
                }

                string question = ConfigBase.Translation.StringFormat("NVSettings_PreApplyQuestion",
                                                                      ConfigBase.ApplicationSettings.VendorProductNameAndVersionAndEngineBuild,
                                                                      $"{vendor} - {renderer} - {version}");

                // Result 0 runs the tool. Result 2 records the driver as permanently ignored and
                // then returns. Any other result returns without storing anything, so the question
                // comes back next session.
                int answer = MultiMessageBox.Show("NVSettings_PreApplyQuestion.Title", question, (System.Windows.Window?)null,
                            new string[] { "NVSettings_PreApplyQuestion.Yes","NVSettings_PreApplyQuestion.IgnoreOnce","NVSettings_PreApplyQuestion.PermanentIgnore" });

                if (answer == 2) 
                {
                    registryEditor.SetString(lastFixedDriverRegistryKey, registryValue);
                    ErrorReporting.AddSessionEvent("Info: NVDriverHelper.TryApplyDriverSettingsAndRestart user selected permanent ignore: " + registryValue);
                    
                }

                // After answer 2 has been stored, execution also leaves here.
                if (answer != 0) 
                {
                    return;
                }

                if (RunDriverSettingsTool(fullPathToExecutable, requiredCommanLineArgs, out string errorMessage))
                {
                    // The driver is recorded only after exit code 0, so a failed run leads to
                    // another offer next session.
                    registryEditor.SetString(lastFixedDriverRegistryKey, registryValue);
                    ErrorReporting.AddSessionEvent("Info: NVDriverHelper.TryApplyDriverSettingsAndRestart ran successfully for: " + registryValue);

                    SolverenMessageBox.Show(ConfigBase.Translation["NVSettings_Success"]);
                    // The new instance is started first; Environment.Exit(0) then ends this
                    // process at once, so nothing after it runs.
                    System.Windows.Forms.Application.Restart();
                    DAccessSynchronizer.ApplicationShutdownInfo();
                    System.Environment.Exit(0); // exit right now, to close current opened welnodor DentalCAD Application

                }
                else
                {
                    SolverenMessageBox.Show(errorMessage);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, pattern matching, registry access or dialogs are logged
                // and shown; the session flag stays set.
                ErrorReporting.AddSessionEvent("Error: NVDriverHelper.TryApplyDriverSettingsAndRestart failed: " + ex.Message);
                SolverenMessageBox.Show(ConfigBase.Translation["NVSettings_Failed"] + "\n" + ex.Message);
            }
        }

        /// <summary>
        /// No enabled-setting, session-flag, renderer or version, registry or administrator checks
        /// and no question; only IsToolExeUsable gates the run. The elevation prompt from "runas"
        /// still appears.
        /// </summary>
        public static void ApplyDriverSettingsWithoutUserInteraction(string graphicsCardInfoOfLastRenderer)
        {
            // This call is outside the try, so an exception from it, such as a null pattern,
            // propagates to the caller.
            if (!IsToolExeUsable(graphicsCardInfoOfLastRenderer, out string fullPathToExecutable, out string requiredCommanLineArgs))
            {
                return; // Workaround Tool not installed or valid
            }

            try
            {
                // Parsed only to build the registry value that is stored after a successful run.
                DriverInfoFromRendererString(graphicsCardInfoOfLastRenderer, out string vendor, out string renderer, out string version, out string registryValue);

                if (RunDriverSettingsTool(fullPathToExecutable, requiredCommanLineArgs, out string errorMessage))
                {
                    RegistryEditorBase registryEditor = new RegistryEditorBase(registryPath);
                    registryEditor.SetString(lastFixedDriverRegistryKey, registryValue);
                    ErrorReporting.AddSessionEvent("Info: NVDriverHelper.TryApplyDriverSettingsAndRestart ran successfully for: " + registryValue);

                    SolverenMessageBox.Show(ConfigBase.Translation["NVSettings_Success_Please_Restart"]);
                }
                else
                {
                    SolverenMessageBox.Show(errorMessage);
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.AddSessionEvent("Error: NVDriverHelper.TryApplyDriverSettingsAndRestart failed: " + ex.Message);
                SolverenMessageBox.Show(ConfigBase.Translation["NVSettings_Failed"] + "\n" + ex.Message);
            }
        }
    }
}
