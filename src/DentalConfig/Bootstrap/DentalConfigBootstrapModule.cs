/*
 * Registers the application's services as singletons in the given collection. Most are
 * interface-to-class mappings that the container constructs on first resolve. The color, icon and
 * translation providers are factory registrations that hand out the static instances held by
 * `ConfigBase`. Two keyed concurrent dictionaries serve as the caches of the resized image
 * service, and the provider itself is exposed as `IKeyedServiceProvider` so that consumers can do
 * keyed lookups.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using DentalConfig.GenericLibrary.Validation;
using DentalConfig.Services;
using DentalConfig.Services.ApplicationMonitoring;
using DentalConfig.Services.FileSystem;
using DentalConfig.Services.Interface;
using DentalConfig.Services.Timers;
using DentalConfig.Services.UI;
using DentalConfig.Utils;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace DentalConfig.Bootstrap
{
    public class DentalConfigBootstrapModule : IBootstrapModule
    {
        /// <summary>
        /// Returns nothing; the chained calls mutate `serviceRegistry` directly, so the order of
        /// the chain does not matter except that a later registration of the same service type wins
        /// for single resolves.
        /// </summary>
        public void Bootstrap(IServiceCollection serviceRegistry)
        {
            // The `ConfigBase` factories run on first resolve, so the singleton is whatever
            // `ConfigBase` holds at that moment, not at registration time.
            serviceRegistry
                .AddSingleton<IApplicationStatisticsService, ApplicationStatisticsService>()
                .AddSingleton<IApplicationIdleMonitorService, ApplicationIdleMonitorService>()
                .AddSingleton<IPopupFocusHandlerFactoryService, PopupFocusHandlerFactoryService>()
                .AddSingleton<IWhatsNewURLService, WhatsNewURLService>()
                .AddSingleton<IWhatsNewURLConfigService, WhatsNewURLConfigService>()
                .AddSingleton<ITimerFactoryService, TimerFactoryService>()
                .AddSingleton<ISplashScreenFactoryService, SplashScreenFactoryService>()
                .AddSingleton<IColorProvider>(_ => ConfigBase.ColorParams)
                .AddSingleton<ICollectionMinCountValidationService, CollectionMinCountValidationService>()
                .AddSingleton<IUserManualService, UserManualService>()
                .AddSingleton<IUserManualConfigService, UserManualConfigService>()
                .AddSingleton<IPDFService, PDFService>()
                .AddSingleton<IOperatingSystemInteropService, Win32Service>()
                .AddSingleton<IProcessFactory, ProcessFactory>()
                .AddSingleton<IErrorReportingService, ErrorReportingService>()
                .AddSingleton<IKeyboardService, KeyboardService>()
                .AddSingleton<IIconProvider>(_ => ConfigBase.Icon)
                .AddSingleton<ITranslationProvider>(_ => ConfigBase.Translation)
                .AddSingleton<IConverterService, ConverterService>()
                .AddSingleton<IXmlSerializerService, XmlSerializerService>()
                .AddSingleton<IObjectFactoryService, ObjectFactoryService>()
                .AddSingleton<IFileSystemService, FileSystemService>()
                .AddSingleton<IUIMessagingService, UIWindowsMessagingService>()
                .AddSingleton<IResizedImageCacheService, ResizedImageCacheService>()
                .AddKeyedSingleton<IDictionary<string, string>, ConcurrentDictionary<string, string>>("IResizedImageCacheService.FileHashCache")
                .AddKeyedSingleton<IDictionary<string, byte[]>, ConcurrentDictionary<string, byte[]>>("IResizedImageCacheService.FileContentCache")
                .AddSingleton<IBitmapFactory, BitmapFactory>()
                .AddSingleton(serviceProvider => serviceProvider as IKeyedServiceProvider);
        }
    }
}
