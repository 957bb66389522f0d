using DentalConfig.Behavior;
using System;
using System.Windows;

namespace DentalConfig
{
    public interface ICADWindow
    {
        void SetNavigationBarContent(object content);
        void RestoreNavigationBarContent();
        object CreateToolsButton();
        object CreateDefaultViewButtons();
        /// <summary>
        /// Same signature as FeatureEnabledCheckDelegate, so it can serve as that delegate. C#
        /// requires ExpiringDate to be assigned on every return.
        /// </summary>
        bool IsFeatureEnabled(string featureName, out DateTime? ExpiringDate);
        /// <summary>
        /// While this function was called, the context menu for welnodor is disabled, to prevent opening external context menu items after app is busy enough to not handle the context menu in time.
        /// </summary>
        /// <returns>The disposable instance: Leaving scope automatically reenables the context menu</returns>
        IDisposable GetContextMenuDisabledLock();
    }
}
