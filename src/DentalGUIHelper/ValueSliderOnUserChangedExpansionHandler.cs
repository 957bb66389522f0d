/*
 * Sender-only callback for user changes to slider expansion.
 */
namespace DentalGUIHelper;
public delegate void ValueSliderOnUserChangedExpansionHandler(object sender);
