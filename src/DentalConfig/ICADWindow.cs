/*
 * CAD window contract: it swaps and restores navigation bar content, creates buttons, checks a
 * feature with a nullable out expiry date, and returns an IDisposable context-menu lock.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace DentalConfig {
    public interface ICADWindow {
        void SetNavigationBarContent(object content);
        void RestoreNavigationBarContent();
        object CreateToolsButton();
        object CreateDefaultViewButtons();
        bool IsFeatureEnabled(string featureName, out DateTime? ExpiringDate);
        IDisposable GetContextMenuDisabledLock(bool closeExistingContextMenu = true);
    }
}
