/*
 * Exposes the settings that control the What's New link, such as the base URL, the flags choosing
 * which query parameters are appended and their values, read from ApplicationSettings on every
 * access.
 */
using System.Reflection;
using static DentalConfig.ConfigBase;

namespace DentalConfig.Services
{
	public class WhatsNewURLConfigService : IWhatsNewURLConfigService
	{
		public string ViewMenuWhatsNewUrl => ApplicationSettings.ViewMenuWhatsNewUrl;

		public bool ViewMenuWhatsNewUrlAppendCurrentLanguage => ApplicationSettings.ViewMenuWhatsNewUrlAppendCurrentLanguage;

		public bool ViewMenuWhatsNewUrlAppendProductName => ApplicationSettings.ViewMenuWhatsNewUrlAppendProductName;

		public bool ViewMenuWhatsNewUrlAppendVersion => ApplicationSettings.ViewMenuWhatsNewUrlAppendVersion;

		public bool ViewMenuWhatsNewUrlAppendBuildNumber => ApplicationSettings.ViewMenuWhatsNewUrlAppendBuildNumber;

		public string VersionString => $"{Assembly.GetEntryAssembly().GetName().Version.Major}.{Assembly.GetEntryAssembly().GetName().Version.Minor}";

		public string LanguageId => ApplicationSettings.LanguageId;

		public string VendorProductName => ApplicationSettings.VendorProductName;

		public int EngineBuild => ApplicationSettings.EngineBuild;
	}
}
