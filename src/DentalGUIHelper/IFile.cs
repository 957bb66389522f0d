/*
 * A named file entry with a checkable selection flag.
 */
namespace DentalGUIHelper;
public interface IFile
{
    string Name { get; }
    bool IsChecked { get; set; }
}
