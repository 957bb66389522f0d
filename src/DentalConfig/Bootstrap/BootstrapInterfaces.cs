/*
 * Bootstrap contracts. A module adds its services to an IServiceCollection. A builder gathers
 * modules through chained WithModules calls, and Build returns a register that exposes the
 * resulting IServiceProvider and its modules.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace DentalConfig.Bootstrap {
    public interface IBootstrapModule {
        void Bootstrap(IServiceCollection serviceRegistry);
    }

    public interface IBootstrapRegister {
        IServiceProvider Services { get; }
        IEnumerable<IBootstrapModule> Modules { get; }
    }

    public interface IBootstrapRegisterBuilder {
        IBootstrapRegisterBuilder WithModules(params IBootstrapModule[] modules);
        IBootstrapRegister Build();
    }
}
