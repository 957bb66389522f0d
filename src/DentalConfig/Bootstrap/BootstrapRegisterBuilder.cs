/*
 * Collects bootstrap modules, keyed by their runtime type, and on `Build` has each module register
 * services into one shared service collection. It then builds a provider from that collection and
 * returns it together with the modules. Call `WithModules` before `Build`, because registrations
 * added after the provider is built are not in it.
 */
using EnumerableExtensions;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;

namespace DentalConfig.Bootstrap
{
    public class BootstrapRegisterBuilder : IBootstrapRegisterBuilder
    {
        private readonly IServiceCollection _serviceCollection;

        private readonly Dictionary<Type, IBootstrapModule> _modules =
            new Dictionary<Type, IBootstrapModule>();

        public BootstrapRegisterBuilder(IServiceCollection serviceCollection)
        {
            ArgumentNullException.ThrowIfNull(serviceCollection);
            _serviceCollection = serviceCollection;
        }


        public IBootstrapRegisterBuilder WithModules(params IBootstrapModule[] modules)
        {
            ArgumentNullException.ThrowIfNull(modules);

            modules.ForEach(module =>
            {
                ArgumentNullException.ThrowIfNull(module);
                // Keyed by concrete type, so a second module of the same type is silently dropped
                // and the first instance passed in is kept.
                _modules.TryAdd(module.GetType(), module);
            });

            return this;
        }

        public IBootstrapRegister Build()
        {
            // Every module must register before `BuildServiceProvider`, otherwise its services
            // would be missing from the returned provider.
            _modules.Values.ForEach(module => module.Bootstrap(_serviceCollection));

            return new BootstrapRegister(_serviceCollection.BuildServiceProvider(), _modules.Values);
        }


        private record BootstrapRegister(IServiceProvider Services, IEnumerable<IBootstrapModule> Modules) : IBootstrapRegister;
    }

    public class BootstrapRegisterException : Exception
    {
        public BootstrapRegisterException(string message) : base(message)
        {
        }

        public BootstrapRegisterException(Exception e) : base(e.Message, e)
        {
        }
    }
}
