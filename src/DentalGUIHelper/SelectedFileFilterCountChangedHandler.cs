/*
 * Receives the new number of selected file filters as an int.
 */
namespace DentalGUIHelper;
public delegate void SelectedFileFilterCountChangedHandler(int newCount);
