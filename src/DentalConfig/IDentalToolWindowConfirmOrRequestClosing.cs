using System.Windows;

namespace DentalConfig {
    /// <summary>
    /// Sender is a UIElement, not necessarily a Window.
    /// </summary>
    public delegate void RequestClosingEvent(UIElement sender);
    /// <summary>
    /// ConfirmClosing must block until answered, since its bool decides closing immediately.
    /// </summary>
    public interface IDentalToolWindowConfirmOrRequestClosing {
        /// <summary>
        /// Calling a confirm window, which must be modal and thus returns a result unabling to close this window or not - Example "MessageBox.Show", "DialogServiceProvider.DisplayMessageBox"
        /// </summary>
        /// <returns>returns true when it can proceed in closing</returns>        
        bool ConfirmClosing();
        /// <summary>
        /// Calling means events are raised processing event handler stays in current window although it is schedulded to be closed. This requires a explicit Close() call by the receiver
        /// </summary>
            event RequestClosingEvent RequestClosing;
    }
}
