/*
 * Checks whether the running executable carries the FaultTolerantHeap compatibility flag under the
 * machine or user AppCompatFlags\Layers key. If it does, and the user agrees, the flag is removed
 * by writing a .reg file and opening it. The same .reg text also adds the executable's file name
 * to the FTH ExclusionList when it is not already there. After each run the registry is read
 * again, and the user may retry until the flag is gone. The result is true when the flag was
 * removed, false when the user gave up, and null when nothing was found, the user declined, or an
 * exception was reported.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Text;
using System.Diagnostics;
using DentalConfig.Extensions;
using System.Text.RegularExpressions;

namespace DentalConfig
{
    public static class FaultTolerantHeapHandler
    {
        public static bool? CheckFaultTolerantHeap(Window mainWindow, string ApplicationTitle)
        {
            try
            {
                if (ApplicationTitle == null)
                {
                    ApplicationTitle = "";
                }

                // The suffix appears in every dialog title shown below; a null title becomes just
                // the suffix.
                ApplicationTitle += " ( Fault Tolerant Heap  ) ";

                // With this switch on the command line, the .reg text is built even when no flag
                // is found, which makes the dialogs appear. Because no flag is found after the run
                // either, the first check in the retry loop succeeds.
                var debugMode = Environment.CommandLine.Contains("/DebugCheckFaultTolerantHeapSimulateHit");

                var regeditorMachine = new RegistryEditorBase(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers\", asLocalMachine: true);
                var regeditor = new RegistryEditorBase(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers\", true);

                var currentEndpoint = Environment.ProcessPath;
                var valueMachine = regeditorMachine.GetString(currentEndpoint);
                string value = regeditor.GetString(currentEndpoint);
                // The substring test ignores case, so a Layers value such as "~ FaultTolerantHeap
                // WIN7RTM" counts as a hit, while an empty or missing value does not.
                bool machineHasFTH = !string.IsNullOrEmpty(valueMachine) && valueMachine.ToLowerInvariant().Contains("faulttolerantheap");
                bool userHasFTH = !string.IsNullOrEmpty(value) && value.ToLowerInvariant().Contains("faulttolerantheap");

                var sb = new StringBuilder();

                if (machineHasFTH || userHasFTH || debugMode)
                {
                    ErrorReporting.AddMetaData("FaultTolerantHeapDetected", "1");

                    // A .reg file must begin with this header line. Since the header is written
                    // whenever this branch runs, sb is non-empty exactly when a flag was found or
                    // the debug switch is set.
                    sb.AppendLine($"Windows Registry Editor Version 5.00");
                    sb.AppendLine();

                    // Add exlcusion to [HKEY_LOCAL_MACHINE\Software\Microsoft\FTH\ExclusionList]
                    var regEditFth = new RegistryEditorBase(@"Software\Microsoft\FTH\");
                    // Anything read that is not a string array becomes null and is treated as an
                    // empty list.
                    var exclusionList = regEditFth.GetObject("ExclusionList") as string[];

                    // Only the file name is compared, using case-sensitive string equality, and a
                    // name already on the list adds no FTH section.
                    if (exclusionList == null || !exclusionList.Contains(Path.GetFileName(currentEndpoint)))
                    {
                        sb.AppendLine("[HKEY_LOCAL_MACHINE\\Software\\Microsoft\\FTH]");

                        if (exclusionList != null && exclusionList.Any())
                        {
                            var exclusionListWithCurrentProgram = exclusionList.Select(x => x.ToHex(Encoding.Unicode, ","));
                            // hex(7) is the .reg form of a multi-string value written as UTF-16
                            // bytes. The existing names come first and this file name last, each
                            // followed by a 00,00 pair, so [a.exe, b.exe] gives
                            // bytes(a.exe)00,00,bytes(b.exe)00,00,bytes(own name)00,00.
                            sb.AppendLine($"\"ExclusionList\"=hex(7):{string.Join("00,00,", exclusionListWithCurrentProgram)}00,00,{Path.GetFileName(currentEndpoint).ToHex(Encoding.Unicode, ",")}00,00");
                        }
                        else
                        {
                            sb.AppendLine($"\"ExclusionList\"=hex(7):{Path.GetFileName(currentEndpoint).ToHex(Encoding.Unicode, ",")}00,00");
                        }

                        sb.AppendLine();
                    }
                }

                // https://docs.microsoft.com/en-us/windows/win32/dxtecharts/disabling-shims-for-better-application-performance
                if (machineHasFTH)
                {
                    string fixedValueWithoutFth = "-";

                    if (!string.IsNullOrEmpty(valueMachine))
                    {
                        // The regex removes the flag only as a whole word at the start, at the end
                        // or between whitespace, and leaves one space in its place. "~
                        // FAULTTOLERANTHEAP WIN7RTM" becomes "~ WIN7RTM", which is written back,
                        // quoted, under the same value name.
                        fixedValueWithoutFth = $"\"{Regex.Replace(valueMachine, "(\\s|\\A)FAULTTOLERANTHEAP(\\s|\\Z)", " ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)}\"";
                    }

                    // Flags read through regeditorMachine are rewritten under HKEY_LOCAL_MACHINE,
                    // and those read through regeditor under HKEY_CURRENT_USER below.
                    sb.AppendLine(@"[HKEY_LOCAL_MACHINE\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers]");
                    sb.AppendLine($"\"{currentEndpoint.AddSlashes()}\"={fixedValueWithoutFth}");
                    sb.AppendLine();
                }

                if (userHasFTH)
                {
                    string fixedValueWithoutFth = "-";

                    if (!string.IsNullOrEmpty(value))
                    {
                        fixedValueWithoutFth = $"\"{Regex.Replace(value, "(\\s|\\A)FAULTTOLERANTHEAP(\\s|\\Z)", " ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)}\"";
                    }

                    sb.AppendLine($@"[HKEY_CURRENT_USER\Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers]");
                    sb.AppendLine($"\"{currentEndpoint.AddSlashes()}\"={fixedValueWithoutFth}");
                }

                // The && keeps the question from appearing when sb is empty, and answering No
                // leaves the method returning null.
                if (sb.Length > 0 && SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.FTHEntryFound"], ApplicationTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    var tempPath = Path.GetTempPath();
                    // A GUID file name in the temp folder gives each run its own .reg file.
                    var regFilePath = tempPath + Guid.NewGuid().ToString() + ".reg";

                    using (var regFile = File.CreateText(regFilePath))
                    {
                        regFile.Write(sb.ToString());
                    }

                    bool executed = false;
                    bool userBreak = false;
                    do
                    {
                        SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.ConfirmDialogs"], ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Information);

                        try
                        {
                            // Shell execution opens the .reg file with its registered handler, and
                            // WaitForExit blocks until that process ends, so the registry is read
                            // only afterwards. Any exception here is reported, and the loop still
                            // goes on to the check.
                            Process.Start(new ProcessStartInfo(regFilePath) { UseShellExecute = true }).WaitForExit();
                        }
                        catch (Exception e)
                        {
                            ErrorReporting.HandleException(new Exception("CheckFaultTolerantHeap: Unable to execute .reg file", e));
                        }

                        // Both keys are read again with the same test as above. If both flags are
                        // gone the loop ends; otherwise the user is asked whether to try again.
                        valueMachine = regeditorMachine.GetString(currentEndpoint);
                        value = regeditor.GetString(currentEndpoint);
                        machineHasFTH = !string.IsNullOrEmpty(valueMachine) && valueMachine.ToLowerInvariant().Contains("faulttolerantheap");
                        userHasFTH = !string.IsNullOrEmpty(value) && value.ToLowerInvariant().Contains("faulttolerantheap");
                        if (!machineHasFTH && !userHasFTH)
                        {
                            executed = true;
                        }
                        else
                        {
                            if (SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.RemoveFTHFailedRetry"], ApplicationTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                userBreak = true;
                            }
                        }
                    }
                    while (!executed && !userBreak);

                    try
                    {
                        // The file is deleted whether or not the import worked, and a failed
                        // delete is only reported.
                        File.Delete(regFilePath);
                    }
                    catch (Exception e)
                    {
                        ErrorReporting.HandleException(new Exception("CheckFaultTolerantHeap: Unable to delete .reg file", e));
                    }

                    // After the loop exactly one of executed and userBreak is true, so one of the
                    // two returns below is always taken.
                    if (executed)
                    {
                        SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.RemoveFTHSuccessfulRestartApp"], ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return true;
                    }

                    if (userBreak)
                    {
                        SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.RemoveFTHFailedExpectSlowdowns"], ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in the whole check is reported and turned into a null result
                // instead of propagating.
                ErrorReporting.HandleException(new Exception("CheckFaultTolerantHeap crash", e));
            }

            return null;
        }
    }
}
