/*
 * Follows the Win32 MONITORINFO layout. cbSize must hold the struct's size before a native call
 * fills it; rcWork is the monitor area minus reserved areas such as the taskbar.
 */
using DentalConfig.ViewModels;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace DentalGUIHelper
{
    public struct MONITORINFO
    {
        public uint cbSize;
        public RECT rcMonitor;
        public RECT rcWork;
        public uint dwFlags; //MonitorInfoFlags
    }
}
