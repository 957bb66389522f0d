/*
 * Resolves services by type, optionally with a key, from the providers held in
 * DependencyFactoryContainer; the generic overloads delegate to the Type-based ones.
 */
using System;

namespace DentalConfig.Ioc
{
    public class DependencyLocator
    {
        public static object? GetDependency(Type requestedDependency)
        {
            // The null-conditional call returns null instead of throwing when
            // SetServiceProviderSingleton has not yet been called.
            return DependencyFactoryContainer.ServiceProvider?.GetService(requestedDependency);
        }

        public static object? GetDependency(Type requestedDependency, object dependencyKey)
        {
            return DependencyFactoryContainer.KeyedServiceProvider?.GetKeyedService(requestedDependency, dependencyKey);
        }

        public static TDependency? GetDependency<TDependency>() where TDependency : class
        {
            // The as cast turns a resolved object of another type into null rather than an
            // exception.
            return GetDependency(typeof(TDependency)) as TDependency;
        }

        public static TDependency? GetDependency<TDependency>(object dependencyKey) where TDependency : class
        {
            return GetDependency(typeof(TDependency), dependencyKey) as TDependency;
        }
    }
}
