/*
 * Finds an open tool window by type, optionally searching owned children down to a tree depth, and
 * closes one by type.
 */
using System;
using System.Windows;

namespace DentalConfig
{
    public interface IDentalWindow
    {
        Window IsToolWindowOpen(Type type, bool searchAlsoInOwnedChildWindows = true, int maxVisualTreeDepth = int.MaxValue, bool debuggingOutputSearchingTree = false);
        bool CloseToolWindow(Type t, bool traceForTypeInWholeInheritanceDeep = false);
    }
}
