/*
 * Opens a URL and reports any exception message to the user instead of letting it propagate.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace DentalConfig.Utils
{
    public class WebBrowserHelper
    {
        public static void OpenURL(string url)
        {
            // Null or empty URLs are ignored.
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    ProcessFactory.Start(url);
                }
                catch (Win32Exception noBrowser)
                {
                    // A Win32Exception shows its message only for this one error code; others are
                    // dropped silently.
                    if (noBrowser.ErrorCode == -2147467259)
                        SolverenMessageBox.Show(noBrowser.Message);
                }
                catch (Exception other)
                {
                    SolverenMessageBox.Show(other.Message);
                }
            }
        }
    }
}
