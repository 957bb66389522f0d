/*
 * Splash screen contract: it shows with auto-close and optional topmost and DPI scaling, closes at
 * once or with a fade-out, stores a position file and keyword, and returns a temporary hide lock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;


namespace DentalConfig {
    /// <summary>
    /// Interface for <c>SolverenSplashScreen</c>
    /// </summary>
    public interface ISolverenSplashScreen {
        string WindowPositionFileFullPath { get; set; }
        string WindowPositionFileKeyword { get; set; }
        void Close();
        void Close(TimeSpan fadeoutDuration);
        SolverenSplashScreen.TemporaryHideSplashScreenLock GetTemporaryHideSplashScreenLock();
        void Show(bool autoClose);
        void Show(bool autoClose, bool topMost, bool? dpiScaleToScreen = null);
    }
}
