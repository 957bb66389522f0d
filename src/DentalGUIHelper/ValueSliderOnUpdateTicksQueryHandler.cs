namespace DentalGUIHelper;
/// <summary>
/// Query if the object has an implementation to update the ticks.
/// </summary>
/// <param name="customImplementationWasUsed">Was the ticks update method implemented and call by subscriber.</param>
public delegate void ValueSliderOnUpdateTicksQueryHandler(object sender, ref bool customImplementationWasUsed);
