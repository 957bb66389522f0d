using System;
using System.Windows;

namespace DentalConfig {
    /// <summary>
    /// Specifies the methods used to find and close non-modal tool windows
    /// </summary>
    public interface IDentalWindow {
        /// <summary>
        /// Search depth defaults to int.MaxValue, so it is unbounded unless the caller limits it.
        /// </summary>
        Window IsToolWindowOpen(Type type, bool searchAlsoInOwnedChildWindows = true, int maxVisualTreeDepth = int.MaxValue, bool debuggingOutputSearchingTree = false);
        bool CloseToolWindow(Type t, bool traceForTypeInWholeInheritanceDeep = false);
    }
}
