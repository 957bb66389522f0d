/*
 * Handler signature for multiple-choice combo box events: source plus
 * MultipleChoiceComboBoxEventArgs.
 */
namespace DentalGUIHelper
{
    public delegate void MultipleChoiceComboBoxEventHandler(object source, MultipleChoiceComboBoxEventArgs e);
}
