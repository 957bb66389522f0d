/*
 * Declares range-slider event signatures and a thumb direction. The change handler and the drag
 * start and completion handlers pass the lower and upper values as two doubles, rmin and rmax. The
 * plain slider drag handlers pass routed event args instead. ThumbDirection is either Forward or
 * Backward.
 */
using DentalConfig;
using DentalConfig.Parameters;
using DentalConfig.PresetsManager.Models;
using DentalConfig.Utils;
using DentalConfig.UtilsMapping;
using DentalConfig.UtilsOpposing;
using solverenLocalization;
using solverenUtils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DentalGUIHelper
{
    public delegate void RangeSliderChangedEventHandler(object sender, double rmin, double rmax);
    public delegate void RangeSliderDragStartedEventHandler(object sender, double rmin, double rmax);
    public delegate void RangeSliderDragCompletedEventHandler(object sender, double rmin, double rmax);
    public delegate void SliderDragStartedEventHandler(object sender, RoutedEventArgs e);
    public delegate void SliderDragCompletedEventHandler(object sender, RoutedEventArgs e);

    public enum ThumbDirection
    {
        Forward,
        Backward
    }
}
