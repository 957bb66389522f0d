/*
 * Starts processes from start info, a file name, or a name plus arguments.
 */
using System.Diagnostics;

namespace DentalConfig.Utils;
public interface IProcessFactory
{
    Process Start(ProcessStartInfo startInfo);
    Process Start(string fileName);
    Process Start(string fileName, string arguments);
}
