/*
 * Declares value-slider event signatures. Change events carry the old and new nullable value as
 * RoutedPropertyChangedEventArgs<double?>. The ticks query passes customImplementationWasUsed by
 * ref, so a handler can set it for the raiser to see. The min/max error handler gets display
 * strings, an int naming which bound failed, and a doNotCallBeginInvoke flag.
 */
using DentalConfig;
using DentalConfig.ExpressionParser;
using DentalConfig.Services.Logging;
using DentalConfig.Utils;
using DentalConfig.UtilsMapping;
using DentalConfig.UtilsOpposing;
using solverenUtils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    public delegate void ValueSliderChangeStartedEventHandler(object sender, RoutedEventArgs e);
    public delegate void ValueSliderChangeCompletedEventHandler(object sender, RoutedEventArgs e);
    public delegate void ValueSliderChangedEventHandler(object sender, RoutedPropertyChangedEventArgs<double?> e);
    public delegate void ValueSliderOnUserChangedExpansionHandler(object sender);
    public delegate void ValueSliderOnUpdateTicksQueryHandler(object sender, ref bool customImplementationWasUsed);
    public delegate void ValueSliderShowMinMaxErrorMessageBoxHandler(object sender, string senderName, string Description, string Unit, string oldValueForDisplay, string newValueForDisplay, int minOrMaxError, bool doNotCallBeginInvoke);
    public delegate void SynchronizeMinMaxSliderDelegateHandler(object sender);
    public delegate void UpdateVisualRepresentationHandler(object sender);

}
