/*
 * Diagnostic helpers for WPF element trees. DumpElement writes one indented trace line describing
 * an element, and GetTemplatedParent returns the element whose template created the given element
 * or content element.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DentalConfig
{
	internal static class UITreeAnalysisUtils
	{
		public static void DumpElement(object elem, bool isInitialElement, int indentLevel, bool printElementName)
		{
			string indent = new string(' ', indentLevel);
			string typeName = elem == null ? "(null)" : elem.GetType().Name;
			// With indentLevel 2 and a Button named bClose, the line is "  2) Button (bClose)";
			// the name is omitted when it is empty or printElementName is false.
			string line = string.Format("{0}{1}) {2} {3}", indent, indentLevel, typeName,
				(elem is FrameworkElement && printElementName && !string.IsNullOrEmpty((elem as FrameworkElement).Name))
					? "(" + (elem as FrameworkElement).Name + ")"
					: string.Empty);
			if (isInitialElement)
				line += " [ENTRY ELEMENT]";
			Trace.WriteLine(line);
		}

		public static DependencyObject GetTemplatedParent(DependencyObject depObj)
		{
			System.Diagnostics.Debug.Assert(
				depObj is Visual || depObj is Visual3D ||
					depObj is FrameworkElement || depObj is FrameworkContentElement);

			// TemplatedParent exists only on the framework classes, so a plain Visual or Visual3D
			// passes the assert but yields null.
			FrameworkElement scopingElem = depObj as FrameworkElement;
			FrameworkContentElement scopingElemCont = depObj as FrameworkContentElement;

			if (scopingElem != null)
				return scopingElem.TemplatedParent;
			else if (scopingElemCont != null)
				return scopingElemCont.TemplatedParent;
			else
				return null;
		}
	}
}
