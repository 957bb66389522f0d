using System.Diagnostics;
using System.Windows;

namespace DentalConfig {
  /// <summary>
  /// Debugging helpers whose output goes only to Trace listeners.
  /// </summary>
  internal static class UITreeAnalysisUtils {
    /// <summary>
    /// Writes one line describing the given element to the trace output.
    /// </summary>
    /// <param name="elem">The element.</param>
    /// <param name="isInitialElement">True if the element is the entry element.</param>
    /// <param name="indentLevel">The indentation level.</param>
    /// <param name="printElementName">True to append the element name.</param>
    public static void DumpElement(object elem, bool isInitialElement, int indentLevel, bool printElementName) {
      // Indentation is one space per level, and the level is printed too, e.g. level 2 gives "  2)
      // Button (bClose)".
      string indent = new string(' ', indentLevel);
      string typeName = elem == null ? "(null)" : elem.GetType().Name;
      var frameworkElement = elem as FrameworkElement;
      // Only FrameworkElements with a non-empty Name get a name part; all others leave a trailing
      // space.
      string elementName = frameworkElement != null && printElementName && !string.IsNullOrEmpty(frameworkElement.Name)
        ? "(" + frameworkElement.Name + ")"
        : string.Empty;

      string line = string.Format("{0}{1}) {2} {3}", indent, indentLevel, typeName, elementName);
      if (isInitialElement)
        line += " [ENTRY ELEMENT]";

      Trace.WriteLine(line);
    }

    /// <summary>
    /// Gets the templated parent of a framework element or framework content element.
    /// </summary>
    /// <param name="depObj">The dependency object.</param>
    /// <returns>The templated parent, or null.</returns>
    public static DependencyObject GetTemplatedParent(DependencyObject depObj) {
      // TemplatedParent is declared separately on both element kinds, so each needs its own cast;
      // other DependencyObjects give null.
      var frameworkElement = depObj as FrameworkElement;
      if (frameworkElement != null)
        return frameworkElement.TemplatedParent;

      var frameworkContentElement = depObj as FrameworkContentElement;
      if (frameworkContentElement != null)
        return frameworkContentElement.TemplatedParent;

      return null;
    }
  }
}
