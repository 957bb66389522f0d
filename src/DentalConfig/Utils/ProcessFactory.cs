using System;
using System.Diagnostics;

namespace DentalConfig.Utils
{
    /// <summary>
    /// Starts processes the way Process.Start did on the .NET Framework: a file name alone (a
    /// document, a URL or a program) goes through the shell, so its associated program opens it.
    /// </summary>
    public class ProcessFactory : IProcessFactory
    {
        public static Process Start(string fileName)
        {
            return Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
        }

        Process IProcessFactory.Start(string fileName)
        {
            return Start(fileName);
        }

        public Process Start(string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
        }

        public Process Start(ProcessStartInfo startInfo)
        {
            return Process.Start(startInfo);
        }

        /// <summary>
        /// Kills the process. With disableRaisingEvents its Exited event is not raised. False when
        /// it had already ended or could not be killed.
        /// </summary>
        public bool KillProcess(Process process, bool disableRaisingEvents = false)
        {
            if (process == null)
            {
                return false;
            }
            try
            {
                if (disableRaisingEvents)
                {
                    process.EnableRaisingEvents = false;
                }
                if (process.HasExited)
                {
                    return false;
                }
                process.Kill();
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("ProcessFactory.KillProcess failed: " + ex.Message);
                return false;
            }
        }
    }
}
