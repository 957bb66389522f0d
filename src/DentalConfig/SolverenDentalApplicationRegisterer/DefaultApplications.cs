using System;
using System.Runtime.InteropServices;
using DentalConfig.SolverenDentalApplicationRegisterer.Win7;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    /// <summary>
    /// Opens the Windows dialog in which the user picks the file types a registered application
    /// opens by default.
    /// </summary>
    public static class DefaultApplications
    {
        /// <summary>
        /// Shows the file associations window for an application registered under progName.
        /// </summary>
        /// <exception cref="NotSupportedException">Windows older than Vista has no such window.</exception>
        public static void ShowAssociationsWindow(string progName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major < 6)
            {
                throw new NotSupportedException("The file associations window needs Windows Vista or later.");
            }
            using (var registrationUI = new ComObject<ApplicationAssociationRegistrationUI>())
            {
                var result = ((IApplicationAssociationRegistrationUI)registrationUI.Object).LaunchAdvancedAssociationUI(progName);
                if (result != HResult.S_OK)
                {
                    Marshal.ThrowExceptionForHR(unchecked((int)result));
                }
            }
        }
    }
}
