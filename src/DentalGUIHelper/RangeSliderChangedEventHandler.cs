/*
 * Reports the range slider's lower and upper values after a change.
 */
namespace DentalGUIHelper;
public delegate void RangeSliderChangedEventHandler(object sender, double rmin, double rmax);
