/*
 * An overlay window contract that checks whether content fits a size and can be closed with a
 * result.
 */
using System.Windows;

namespace DentalConfig.Behavior {
    public interface IModalOverlayWindow {
        bool DoesContentFit(Size availableSize);
        void CloseFromOutsideCodeBehind(object dialogResult);
    }
}
