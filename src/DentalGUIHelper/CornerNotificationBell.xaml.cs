/*
 * Lifetime choices for a notification bell: the whole application, or a temporary view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DentalGUIHelper
{
    public enum NotificationBellLifetime
    {
        ApplicationLifetime,
        TemporaryView
    }
}
