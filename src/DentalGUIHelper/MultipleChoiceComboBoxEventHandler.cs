/*
 * Handler that receives the source and MultipleChoiceComboBoxEventArgs from that combo box.
 */
using System.Windows;

namespace DentalGUIHelper;
public delegate void MultipleChoiceComboBoxEventHandler(object source, MultipleChoiceComboBoxEventArgs e);
