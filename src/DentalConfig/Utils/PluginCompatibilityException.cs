#pragma warning disable format
using System;

namespace DentalConfig.Utils;

/// <summary>
/// Indicates troubles with plugins that inherit from <see cref="IApplicationSettingsBase"/>.
/// </summary>
public class PluginCompatibilityException: Exception
{
    public PluginCompatibilityException(string name): base("PluginCompatibilityException for " + name)
    {
    }

    /// <summary>
    /// A null exc throws NullReferenceException here. Its message is appended to the text, and exc
    /// becomes the inner exception.
    /// </summary>
    public PluginCompatibilityException(string name, Exception exc):
        base("PluginCompatibilityException for " + name + " " + exc.Message, exc)
    {
    }
}
#pragma warning restore format
