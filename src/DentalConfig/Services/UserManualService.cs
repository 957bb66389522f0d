/*
 * Opens the user manual for the current language, falling back to the English manual, and shows a
 * message box when neither file exists or no PDF reader could be started. Paths come from the
 * manual configuration and opening is delegated to the PDF service.
 */
using DentalConfig.Services.FileSystem;
using DentalConfig.Services.Interface;
using DentalConfig.Services.UI;
using static DentalConfig.Services.Interface.IUserManualService;

namespace DentalConfig.Services
{
	public class UserManualService : IUserManualService
	{
		internal IUserManualConfigService Config { get; }
		internal ITranslationProvider Translation { get; }
		internal IUIMessagingService PromptService { get; }
		internal IFileSystemService FileSystemService { get; }
		internal IPDFService PDFService { get; }

		public UserManualService(
			IUserManualConfigService config,
			ITranslationProvider translation,
			IUIMessagingService promptService,
			IFileSystemService fileSystemService,
			IPDFService service)
		{
			Config = config;
			Translation = translation;
			PromptService = promptService;
			FileSystemService = fileSystemService;
			PDFService = service;
		}

		public bool IsLocalUserManualAvailable =>
			FileSystemService.Exists(Config.UserManualPath);

		public bool IsEnglishUserManualAvailable =>
			FileSystemService.Exists(Config.PathOfEnglishManual);

		/// <summary>
		/// The chapter is passed as the jump target, zoom is 75, the local manual is preferred over
		/// the English one, and the last flag is true only when no chapter was requested.
		/// </summary>
		public void OpenUserManual(string targetChapter = null)
		{
			// Both existence checks hit the file system on each evaluation; either manual is
			// enough to continue.
			if (!IsLocalUserManualAvailable && !IsEnglishUserManualAvailable)
			{
				PromptService.ShowMessageBox(Translation["NoManualFound.Message"], Translation["NoManualFound.Caption"], PromptOption.OK, PromptImage.Exclamation);
			}
			else if (
				!PDFService.OpenPDFWithArguments(
					new PDFOpenParameters(
						true,
						targetChapter,
						75,
						IsLocalUserManualAvailable ? Config.UserManualPath : Config.PathOfEnglishManual,
						string.IsNullOrEmpty(targetChapter))))
			{
				// Reached when the PDF service returns false, meaning no reader could be started.
				PromptService.ShowMessageBox(Translation["AdobeReaderNotInstalled.Description"], Translation["AdobeReaderNotInstalled.Caption"], PromptOption.OK, PromptImage.Error);
			}
		}
	}
}
