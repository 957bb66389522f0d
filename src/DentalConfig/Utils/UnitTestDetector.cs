using System;
using System.Linq;

namespace DentalConfig.Utils
{
    /// <summary>
    /// Tells whether the process runs under a unit test framework, by the test framework
    /// assemblies loaded into it.
    /// </summary>
    public static class UnitTestDetector
    {
        private static readonly string[] TestAssemblyNamePrefixes =
        {
            "xunit.",
            "nunit.framework",
            "Microsoft.VisualStudio.TestPlatform.",
            "Microsoft.VisualStudio.QualityTools.UnitTestFramework",
            "Microsoft.TestPlatform.",
            "testhost",
        };

        private static bool? _isRunningInUnitTest;

        /// <summary>
        /// With useCachedResult the first answer is kept; without it the loaded assemblies are
        /// looked at again.
        /// </summary>
        public static bool IsRunningInUnitTest(bool useCachedResult)
        {
            if (useCachedResult && _isRunningInUnitTest.HasValue)
            {
                return _isRunningInUnitTest.Value;
            }
            bool result = AppDomain.CurrentDomain.GetAssemblies().Any(a =>
            {
                string name = a.GetName().Name ?? "";
                return TestAssemblyNamePrefixes.Any(p => name.StartsWith(p, StringComparison.OrdinalIgnoreCase));
            });
            _isRunningInUnitTest = result;
            return result;
        }
    }
}
