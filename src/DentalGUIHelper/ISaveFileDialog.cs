/*
 * Puts a save-file dialog behind an interface: file name, filter, extension, title and directory
 * settings, plus custom places added one at a time or as a sequence. ShowDialog returns a plain
 * bool, not the nullable bool of the WPF dialogs.
 */
using System.Collections.Generic;

namespace DentalGUIHelper
{
    public interface ISaveFileDialog
    {
        bool RestoreDirectory { get; set; }
        string FileName { get; set; }
        string Filter { get; set; }
        bool OverwritePrompt { get; set; }
        bool AddExtension { get; set; }
        string Title { get; set; }
        bool SupportMultiDottedExtensions { get; set; }
        int FilterIndex { get; set; }
        string InitialDirectory { get; set; }
        string DefaultExt { get; set; }
        void AddCustomPlace(string projectDir);
        void AddCustomPlaces(IEnumerable<string> places);
        bool ShowDialog();
    }
}
