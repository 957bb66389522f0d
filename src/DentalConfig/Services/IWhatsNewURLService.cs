/*
 * Checks and returns the what's-new URL; internal to this assembly.
 */
namespace DentalConfig.Services
{
	internal interface IWhatsNewURLService
	{
		bool IsWhatsNewURLValid();
        string GetWhatsNewURL();
	}
}
