/*
 * Contract for an overlay window that checks fit and closes externally.
 */
using System.Windows;

namespace DentalConfig.Behavior
{
  public interface IModalOverlayWindow
  {
    bool DoesContentFit (Size availableSize);

    void CloseFromOutsideCodeBehind (object dialogResult);
  }
}
