/*
 * Supplies the base what's-new URL, four flags choosing whether language, product name, version
 * and build number are appended, and the values to append.
 */
namespace DentalConfig.Services
{
	public interface IWhatsNewURLConfigService
	{

		string ViewMenuWhatsNewUrl { get; }
		bool ViewMenuWhatsNewUrlAppendCurrentLanguage { get; }
		bool ViewMenuWhatsNewUrlAppendProductName { get; }
		bool ViewMenuWhatsNewUrlAppendVersion { get; }
		bool ViewMenuWhatsNewUrlAppendBuildNumber { get; }
		string LanguageId { get; }
		string VendorProductName { get; }
		string VersionString { get; }
		int EngineBuild { get; }

	}
}
