/*
 * Opens a PDF in Adobe Reader with optional jump and zoom arguments. It first closes an open
 * Reader window showing the same file, then builds one command line, tries acroRd32.exe, then
 * Acrobat.exe, and only if both fail to start and fallback is allowed, starts the PDF path itself
 * without the extra arguments.
 */
using DentalConfig.Services.FileSystem.Model;
using DentalConfig.Services.Interface;
using DentalConfig.Services.UI;
using DentalConfig.Utils;
using System.ComponentModel;

namespace DentalConfig.Services
{
	public class PDFService : IPDFService
	{
		internal IOperatingSystemInteropService User32Service { get; }
		internal IProcessFactory ProcessFactory { get; }
		internal IUIMessagingService UIMessagingService { get; }

		public PDFService(
			IOperatingSystemInteropService windowService,
			IProcessFactory processFactory,
			IUIMessagingService uiMessageService)
		{
			User32Service = windowService;
			ProcessFactory = processFactory;
			UIMessagingService = uiMessageService;
		}

		public bool OpenPDFWithArguments(PDFOpenParameters parameters)
		{
			// The window is closed first so the new launch actually applies the requested
			// destination and zoom.
			CloseAdobeReaderInstance(parameters.PathToPDF);

			var commandLineString = BuildAcrobatCommandLineString(parameters);

			if (TryOpenAcroRd32(commandLineString))
			{
				return true;
			}

			if (TryOpenAcrobat(commandLineString))
			{
				return true;
			}

			if (!parameters.AllowFallbackToDefaultReader)
			{
				return false;
			}

			return TryOpenDefaultReader(parameters.PathToPDF);
		}

		private string BuildAcrobatCommandLineString(PDFOpenParameters parameters)
		{
			string commandLineString = string.Empty;

			if (parameters.OpenInNewWindow)
			{
				commandLineString += "/n ";
			}

			// Example: new window, label Ch3 and zoom 75 give /n /A "nameddest=Ch3&zoom=75"
			// "C:\m.pdf"; with no options the result is just a space and the quoted path.
			if (!string.IsNullOrEmpty(parameters.JumpToLabel) || parameters.ZoomLevel != null)
			{
				commandLineString += "/A \"";
				if (!string.IsNullOrEmpty(parameters.JumpToLabel))
				{
					commandLineString += $"nameddest={parameters.JumpToLabel}";
				}

				if (!string.IsNullOrEmpty(parameters.JumpToLabel) && parameters.ZoomLevel != null)
				{
					commandLineString += "&";
				}

				if (parameters.ZoomLevel != null)
				{
					commandLineString += $"zoom={parameters.ZoomLevel.Value}";
				}

				commandLineString += "\"";
			}

			// The path is always quoted so paths containing spaces stay one argument.
			commandLineString += " \"" + parameters.PathToPDF + "\"";

			return commandLineString;
		}

		private bool TryOpenAcroRd32(string arguments)
		{
			try
			{
				// A Win32Exception, for example when the executable cannot be found, makes the
				// caller try the next option; other exceptions propagate.
				ProcessFactory.Start(@"acroRd32.exe", arguments);
			}
			catch (Win32Exception)
			{
				return false;
			}

			return true;
		}

		private bool TryOpenAcrobat(string arguments)
		{
			try
			{
				ProcessFactory.Start(@"Acrobat.exe", arguments);
			}
			catch (Win32Exception)
			{
				return false;
			}

			return true;
		}

		private bool TryOpenDefaultReader(string manualPath)
		{
			try
			{
				// The file is started without any Acrobat arguments, so the jump label and zoom
				// are lost here.
				ProcessFactory.Start(manualPath);
			}
			catch (Win32Exception)
			{
				return false;
			}

			return true;
		}

		private void CloseAdobeReaderInstance(string manualPath)
		{
			// Matches a window whose title is exactly the PDF's file name; when none is found,
			// nothing else is done.
			if (!User32Service.CloseWindowByName(new FileInfoModel(manualPath).FileName))
			{
				return;
			}

			// Setting bNormalExit to 1 after the forced close keeps Reader from reporting a crash
			// on its next start; a failure only raises a trace assertion.
			if (User32Service.SetRegistryKey(
				"SOFTWARE\\Adobe\\Adobe Acrobat\\DC\\SessionManagement",
				"bNormalExit", 1))
			{
				return;
			}

			UIMessagingService.TraceAssert("registry key to avoid adobe reader showing message that it crashed could not be set");
		}
	}
}
