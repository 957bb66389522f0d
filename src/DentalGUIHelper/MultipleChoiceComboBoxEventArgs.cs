/*
 * EntryAll stands for a selection meaning every entry, whose Name the combo box label shows.
 * MultipleChoiceComboBoxEventArgs carries true for DropDownOpened and false for DropDownClosed.
 */
using System;

namespace DentalGUIHelper
{
    public class EntryAll
    {
        public EntryAll(string name)
        {
            Name = name;
        }
        public string Name { get; }
    }

    public class MultipleChoiceComboBoxEventArgs : EventArgs
    {
        public MultipleChoiceComboBoxEventArgs(bool isDropDownOpen)
        {
            _isDropDownOpen = isDropDownOpen;
        }

        public bool IsDropDownOpen => _isDropDownOpen;

        private bool _isDropDownOpen;
    }
}
