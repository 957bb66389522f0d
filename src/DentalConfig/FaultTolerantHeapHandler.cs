/*
 * Detects whether the Windows Fault Tolerant Heap compatibility layer is set for the running
 * executable under the machine or user AppCompatFlags Layers key, and offers to remove it. It
 * builds a .reg script that adds the executable's file name to the FTH ExclusionList and rewrites
 * each flagged Layers value without the FAULTTOLERANTHEAP token. It then runs the script through
 * the shell and rereads the registry until the entries are gone or the user gives up. The result
 * is true after removal and false if the user gave up. It is null when nothing was found, the user
 * declined, or an exception was caught.
 */
using DentalConfig.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace DentalConfig;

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
			ApplicationTitle += " ( Fault Tolerant Heap  ) ";
			// The /DebugCheckFaultTolerantHeapSimulateHit command-line switch forces the
			// ExclusionList block into the script even when the registry has no hit.
			bool isTestRun = System.Environment.CommandLine.Contains("/DebugCheckFaultTolerantHeapSimulateHit");
			var registryLM = new RegistryEditorBase(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers\", asLocalMachine: true);
			var registryHKCU = new RegistryEditorBase(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers\", asCurrentUser: true);
			var appPath = Path.GetFullPath(System.Environment.ProcessPath);
			string regEntryLM = registryLM.GetString(appPath);
			string regEntryHKCU = registryHKCU.GetString(appPath);

			// Matching is a case-insensitive substring search, so any Layers value containing the
			// token, such as "~ FaultTolerantHeap", counts as a hit.
			var hasLMFaultTolerantEntry = !regEntryLM.IsNullOrEmpty() && regEntryLM.ToLowerInvariant().Contains("faulttolerantheap");
			var hasCUFaultTolerantEntry = !regEntryHKCU.IsNullOrEmpty() && regEntryHKCU.ToLowerInvariant().Contains("faulttolerantheap");
			StringBuilder stringBuilder = new StringBuilder();
			if (hasLMFaultTolerantEntry || hasCUFaultTolerantEntry || isTestRun)
			{
				ErrorReporting.AddMetaData("FaultTolerantHeapDetected", "1");
				stringBuilder.AppendLine("Windows Registry Editor Version 5.00");
				stringBuilder.AppendLine();
				var registryLMTotal = new RegistryEditorBase(@"Software\Microsoft\FTH\");
				string[] appsSpecificAppsDisableArray = registryLMTotal.GetObject("ExclusionList") as string[];
				// The exclusion block is written only when the file name (not the full path) is
				// missing from the list. An existing list is written out again in full, because
				// one .reg line sets the whole multi-string value.
				if (appsSpecificAppsDisableArray == null || !appsSpecificAppsDisableArray.Contains(Path.GetFileName(appPath)))
				{
					stringBuilder.AppendLine(@"[HKEY_LOCAL_MACHINE\Software\Microsoft\FTH]");
					if (appsSpecificAppsDisableArray != null && appsSpecificAppsDisableArray.Any())
					{
						IEnumerable<string> parts = appsSpecificAppsDisableArray.Select((string x) => x.ToHex(Encoding.Unicode, ","));
						// hex(7) is the .reg form of a multi-string value: the existing names come
						// first, each followed by a UTF-16 null (00,00), then this file name and
						// its closing null.
						stringBuilder.AppendLine($"\"ExclusionList\"=hex(7):{string.Join("00,00,", parts)}00,00,{Path.GetFileName(appPath).ToHex(Encoding.Unicode, ",")}00,00");
					}
					else
					{
						stringBuilder.AppendLine($"\"ExclusionList\"=hex(7):{Path.GetFileName(appPath).ToHex(Encoding.Unicode, ",")}00,00");
					}
					stringBuilder.AppendLine();
				}
			}
			if (hasLMFaultTolerantEntry)
			{
				string newRegEntryLM = "-";
				if (!regEntryLM.IsNullOrEmpty())
				{
					// The token and one whitespace character on each side become a single space,
					// so "~ FAULTTOLERANTHEAP HIGHDPIAWARE" becomes "~ HIGHDPIAWARE". In .reg
					// syntax a value of - deletes the entry.
					newRegEntryLM = $"\"{Regex.Replace(regEntryLM, "(\\s|\\A)FAULTTOLERANTHEAP(\\s|\\Z)", " ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)}\"";
				}
				stringBuilder.AppendLine("[HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers]");
				stringBuilder.AppendLine($"\"{appPath.AddSlashes()}\"={newRegEntryLM}");
				stringBuilder.AppendLine();
			}
			if (hasCUFaultTolerantEntry)
			{
				string newRegEntryHKCU = "-";
				if (!regEntryHKCU.IsNullOrEmpty())
				{
					newRegEntryHKCU = $"\"{Regex.Replace(regEntryHKCU, "(\\s|\\A)FAULTTOLERANTHEAP(\\s|\\Z)", " ", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)}\"";
				}
				stringBuilder.AppendLine("[HKEY_CURRENT_USER\\Software\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\Layers]");
				stringBuilder.AppendLine($"\"{appPath.AddSlashes()}\"={newRegEntryHKCU}");
			}
			// The user is asked only when the script has content. Declining falls through to
			// return null.
			if (stringBuilder.Length > 0 && SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.FTHEntryFound"], ApplicationTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
			{
				string fileName = Path.GetTempPath() + Guid.NewGuid().ToString() + ".reg";
				using (StreamWriter streamWriter = File.CreateText(fileName))
				{
					streamWriter.Write(stringBuilder.ToString());
				}
				bool removed = false;
				bool gaveUp = false;
				do
				{
					SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.ConfirmDialogs"], ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					try
					{
						// Shell execution opens the .reg file through its file association.
						// WaitForExit makes the registry reread below happen only after that
						// process ends.
						Process.Start(new ProcessStartInfo(fileName)
						{
							UseShellExecute = true
						}).WaitForExit();
					}
					catch (Exception ex)
					{
						ErrorReporting.HandleException(new Exception("CheckFaultTolerantHeap: Unable to execute .reg file", ex));
					}
					// Success is decided by rereading the registry rather than by the process
					// result, so a cancelled import leads to the retry question.
					regEntryLM = registryLM.GetString(appPath);
					regEntryHKCU = registryHKCU.GetString(appPath);
					hasLMFaultTolerantEntry = (!regEntryLM.IsNullOrEmpty() && regEntryLM.ToLowerInvariant().Contains("faulttolerantheap"));
					hasCUFaultTolerantEntry = (!regEntryHKCU.IsNullOrEmpty() && regEntryHKCU.ToLowerInvariant().Contains("faulttolerantheap"));
					if (!hasLMFaultTolerantEntry && !hasCUFaultTolerantEntry)
					{
						removed = true;
					}
					else if (SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.RemoveFTHFailedRetry"], ApplicationTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
					{
						gaveUp = true;
					}
				}
				while (!removed && !gaveUp);
				try
				{
					// The temporary file is removed on both outcomes, and a failure here is only
					// reported.
					File.Delete(fileName);
				}
				catch (Exception ex2)
				{
					ErrorReporting.HandleException(new Exception("CheckFaultTolerantHeap: Unable to delete .reg file", ex2));
				}
				if (removed)
				{
					SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.RemoveFTHSuccessfulRestartApp"], ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return true;
				}
				if (gaveUp)
				{
					SolverenMessageBox.Show(mainWindow, ConfigBase.Translation["FTHCheck.RemoveFTHFailedExpectSlowdowns"], ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return false;
				}
			}
		}
		catch (Exception ex3)
		{
			// Any failure, including registry access, is reported and yields null, the same as the
			// no-entry case.
			ErrorReporting.HandleException(new Exception("CheckFaultTolerantHeap crash", ex3));
		}
		return null;
	}
}
