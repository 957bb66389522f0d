/*
 * Exposes the UIElement that an implementer hosts.
 */
using System.Windows;

namespace DentalConfig {
    public interface IHostedContent {
        UIElement HostedContent { get; }
    }
}
