/*
 * Passes the VectorPicker whose value changed to the subscriber.
 */
namespace DentalGUIHelper;
public delegate void VectorPickerValueChangedHandler(VectorPicker sender);
