/*
 * Builds splash screens, either from a resource name alone or from a resource in a given assembly,
 * passing the educational-license flag through; each call returns a new instance.
 */
using System.Reflection;

namespace DentalConfig.Services.UI
{
    internal class SplashScreenFactoryService : ISplashScreenFactoryService
    {
        public ISolverenSplashScreen Create(string resourceName, bool isEducationalLicense = false)
        {
            return new SolverenSplashScreen(resourceName, isEducationalLicense);
        }

        public ISolverenSplashScreen Create(Assembly resourceAssembly, string resourceName, bool isEducationalLicense = false)
        {
            return new SolverenSplashScreen(resourceAssembly, resourceName, isEducationalLicense);
        }
    }
}
