using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DentalConfig.Exception;

namespace DentalGUIHelper
{
    public enum NotificationBellLifetime
    {
        ApplicationLifetime,
        TemporaryView
    }
}
