/*
 * Checks that a builder given two modules of the same type bootstraps only the first, keeps one
 * module, and that the built provider resolves the singleton that first module registered.
 */
using DentalConfig.Bootstrap;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DentalConfig.Tests;

public class BootstrapTests
{
    private class CountingModule : IBootstrapModule
    {
        public int Calls;
        public void Bootstrap(IServiceCollection serviceRegistry)
        {
            Calls++;
            // Registering itself lets the test tell, through the provider, which instance ran
            // Bootstrap.
            serviceRegistry.AddSingleton<CountingModule>(this);
        }
    }

    [Fact]
    public void TwoModulesOfOneTypeAreRegisteredOnceAndTheProviderResolvesWhatTheFirstRegistered()
    {
        var first = new CountingModule();
        var second = new CountingModule();

        var register = new BootstrapRegisterBuilder(new ServiceCollection()).WithModules(first, second).Build();

        Assert.Equal(1, first.Calls);
        Assert.Equal(0, second.Calls);
        Assert.Single(register.Modules);
        Assert.Same(first, register.Services.GetRequiredService<CountingModule>());
    }
}
