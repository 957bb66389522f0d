/*
 * Change callback that passes the VectorPicker that changed, not its value.
 */
using System.Windows;
using System.Windows.Controls;
using DentalConfig;
using System.Windows.Threading;
using DentalConfig.Utils;
using DentalConfig.ExpressionParser;
using DentalConfig.SmartEnumeration;

namespace DentalGUIHelper
{
    public delegate void VectorPickerValueChangedHandler(VectorPicker sender);

}
