/*
 * Exposes the WPF element that an object hosts for display.
 */
using System.Windows;

namespace DentalConfig
{
  public interface IHostedContent 
  {
    UIElement HostedContent { get; }
  }
}
