/*
 * Returns a WPF point relative to the given input element.
 */
using System.Windows;

namespace DentalGUIHelper;
internal delegate Point GetPositionDelegate(IInputElement element);
