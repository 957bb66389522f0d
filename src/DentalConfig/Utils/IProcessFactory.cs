/*
 * Puts process creation and termination behind an interface. The three Start overloads take a
 * ProcessStartInfo, a file name, or a file name with arguments. KillProcess reports its outcome as
 * a bool and takes an optional flag that defaults to false.
 */
using dorlaNia;
using dorlaNia.Model;
using Microsoft.Win32;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DentalConfig.Win32;
using System.Runtime.ExceptionServices;
using DentalGUIHelper;

namespace DentalConfig.Utils
{
    public interface IProcessFactory
    {
        Process Start(ProcessStartInfo startInfo);
        Process Start(string fileName);
        Process Start(string fileName, string arguments);
        bool KillProcess(Process process, bool disableRaisingEvents = false);
    }

}
