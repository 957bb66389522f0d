/*
 * Reports the range slider's lower and upper values when a drag completes.
 */
namespace DentalGUIHelper;
public delegate void RangeSliderDragCompletedEventHandler(object sender, double rmin, double rmax);
