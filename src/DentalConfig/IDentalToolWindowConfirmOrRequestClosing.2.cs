/*
 * Tool window content that can veto its closing or request it.
 */
using System.Windows;

namespace DentalConfig
{
    public interface IDentalToolWindowConfirmOrRequestClosing
    {
        bool ConfirmClosing();
        event RequestClosingEvent RequestClosing;
    }
}
