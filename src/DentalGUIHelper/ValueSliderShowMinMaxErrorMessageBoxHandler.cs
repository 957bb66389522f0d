namespace DentalGUIHelper;
/// <summary>
/// Requests to raise messgebox to announce that boundaries where exceeded.
/// </summary>
/// <param name="minOrMaxError">1 for minerror, 0 for maxerror and -1 for unknown</param>
/// <param name="doNotCallBeginInvoke">
/// if possible the Dispatcher.BeginInvoke should be called before raising.
/// Due to "event based async" there are cases when the messagebox should
/// be raised without dispatcher.
/// </param>
public delegate void ValueSliderShowMinMaxErrorMessageBoxHandler(object sender, string senderName, string Description, string Unit, string oldValueForDisplay, string newValueForDisplay, int minOrMaxError, bool doNotCallBeginInvoke);
