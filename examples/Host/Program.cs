// The host's part of starting the library, written down once: what the library's code asks of the
// application that hosts it, in that order, and nothing more. The CAD application itself is not
// part of this project.
using System;
using System.IO;
using System.Windows;
using DentalConfig;
using DentalConfig.Bootstrap;
using DentalConfig.Ioc;
using Microsoft.Extensions.DependencyInjection;
using welnodor.Maintenance;

namespace Host;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // Shut down only through ConfigBase.HardShutdownAndExit below.
        var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        // The MaterialDesign theme, merged as a host merges the package's: windows look up its styles.
        application.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/MaterialDesignThemes.Wpf;component/Themes/MaterialDesignTheme.Defaults.xaml") });

        // The services first: DependencyLocator answers from this provider.
        var register = new BootstrapRegisterBuilder(new ServiceCollection())
            .WithModules(new DentalConfigBootstrapModule())
            .Build();
        DependencyFactoryContainer.SetServiceProviderSingleton(register.Services);

        // The settings (the readers below look in its ConfigDir and LanguageDir, under AppDir), then
        // the command line over them.
        var settings = ConfigBase.ApplicationSettings;
        ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(Path.Combine(settings.ConfigDir, "ApplicationSettings.xml"), settings);
        ApplicationSettingsProviderBase.ApplyCommandLineToApplicationSettings(settings);

        ExtensionManager.Init(new ExtensionManagerConfig());
        ConfigBase.ColorParams.Load(Path.Combine(settings.ConfigDir, "Colors.xml"));
        ConfigBase.Icon.Load(Path.Combine(settings.AppDir, "icons"));
        ConfigBase.CultureProvider.Load(Path.Combine(settings.ConfigDir, "Cultures.xml"));
        ConfigBase.Translation.Load(settings.LanguageFileFullName);

        // Writes to the registry only once the host has named its statistics key
        // (SolverenAppInfo._StatisticsLogUsageKey); this example names none.
        SolverenAppInfo.StatisticsLogStartupOfSoftware(settings, ConfigBase.TimeOfDentalConfigInitialization, null, null, null, null);

        // The first year of the copyright is the host's own; the last comes from the build.
        const string copyrightYearFrom = "2026";
        AboutWindow.Show(null, settings, ConfigBase.Translation, copyrightYearFrom);

        ConfigBase.HardShutdownAndExit(0, true);
    }
}
