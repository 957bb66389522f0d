/*
 * Declares a factory for splash screens. Each Create call takes a resource name, optionally the
 * assembly that holds it, and an educational-license flag that defaults to false.
 */
using DentalConfig.Utils;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalConfig.Services.UI
{
    public interface ISplashScreenFactoryService
    {
        ISolverenSplashScreen Create(
            string resourceName,
            bool isEducationalLicense = false);
        ISolverenSplashScreen Create(
            Assembly resourceAssembly,
            string resourceName,
            bool isEducationalLicense = false);
    }
}
