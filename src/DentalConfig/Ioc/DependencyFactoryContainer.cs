using System;
using Microsoft.Extensions.DependencyInjection;
using DentalConfig.TypeExtensions;

namespace DentalConfig.Ioc
{
    /// <summary>
    /// Container for singleton instances of <see cref="IServiceProvider"/> and
    /// <see cref="IKeyedServiceProvider"/>. <para/>
    /// 
    /// Used to perform "service location" outside the standard framework mechanisms for
    /// dependency injection, or to retrieve dependencies that can change at runtime such
    /// as <see cref="System.Windows.Window"/> objects.
    /// </summary>
    public static class DependencyFactoryContainer
    {
        private static IServiceProvider? _serviceProvider;
        private static IKeyedServiceProvider? _keyedServiceProvider;

        /// <summary>
        /// Call exactly once at startup. A second call throws.
        /// </summary>
        public static void SetServiceProviderSingleton(IServiceProvider serviceProvider)
        {
            // Assigned first, so a repeated call throws before the keyed provider is touched.
            ServiceProvider = serviceProvider;
            KeyedServiceProvider = serviceProvider.As<IKeyedServiceProvider>();
        }

        internal static IServiceProvider ServiceProvider
        {
            // Null until SetServiceProviderSingleton has run.
            get => _serviceProvider;
            private set
            {
                // Write-once guard. A null first value leaves the field unset, so a later
                // assignment is still accepted.
                if (_serviceProvider != null)
                {
                    throw new InvalidOperationException($"Setting {nameof(ServiceProvider)} more than once is not allowed.");
                }
                _serviceProvider = value;
            }
        }

        internal static IKeyedServiceProvider KeyedServiceProvider
        {
            get => _keyedServiceProvider;
            private set
            {
                if (_keyedServiceProvider != null)
                {
                    throw new InvalidOperationException($"Setting {nameof(KeyedServiceProvider)} more than once is not allowed.");
                }
                _keyedServiceProvider = value;
            }
        }
    }
}
