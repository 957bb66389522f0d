/*
 * Reports the range slider's lower and upper values when a drag starts.
 */
namespace DentalGUIHelper;
public delegate void RangeSliderDragStartedEventHandler(object sender, double rmin, double rmax);
