/*
 * Computes where the user manual PDFs lie: a language-specific manual under manuals plus the
 * language id, and an English manual under manuals\english. Settings are read from
 * ApplicationSettings on every access, so a changed language is picked up on the next read.
 */
using DentalConfig.Services.FileSystem;
using DentalConfig.Services.FileSystem.Model;
using DentalConfig.Services.Interface;
using static DentalConfig.ConfigBase;
using static DentalConfig.Services.Interface.IUserManualService;

namespace DentalConfig.Services
{
	public class UserManualConfigService : IUserManualConfigService
	{
		internal IFileSystemService FileSystemService { get; }

		internal ITranslationProvider Translation { get; }


		public UserManualConfigService(
			IFileSystemService fileSystemService,
			ITranslationProvider translation)
		{
			FileSystemService = fileSystemService;
			Translation = translation;
		}

		public string PathOfEnglishManual =>
			FileSystemService.JoinPaths(AppDir, "manuals\\english\\" + EnglishUserManualName);

		public string UserManualPath
		{
			get
			{
				// Example: UserManualName Manual, LanguageId de and culture de-DE give
				// manuals\de\Manual_de-DE.pdf; an unmapped LanguageId makes the dictionary lookup
				// throw.
				var userManualName = $"{UserManualName}_{Translation.CultureNameForLanguageSetting[LanguageId]}.pdf";

				var manualPath = FileSystemService.JoinPaths("manuals", LanguageId, userManualName);

				// A path that already equals its absolute form is returned without prefixing the
				// application directory.
				if (manualPath == new PathInfoModel(manualPath).AbsolutePath)
				{
					return manualPath;
				}

				// A leading backslash would make the join below ignore AppDir, so it is removed
				// first.
				if (FileSystemService.IsPathRooted(new PathInfoModel(manualPath)))
				{
					manualPath = manualPath.TrimStart('\\');
				}

				return FileSystemService.JoinPaths(AppDir, manualPath);
			}
		}

		private string AppDir => ApplicationSettings.AppDir;
		private string UserManualName => ApplicationSettings.UserManualName;
		private string EnglishUserManualName => $"{UserManualName}_en.pdf";
		private string LanguageId => ApplicationSettings.LanguageId;
	}
}
