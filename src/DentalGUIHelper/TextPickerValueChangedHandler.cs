/*
 * Passes the TextPicker whose value changed to the subscriber.
 */
namespace DentalGUIHelper;
public delegate void TextPickerValueChangedHandler(TextPicker tp);
