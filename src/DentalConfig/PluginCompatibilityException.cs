/*
 * An exception whose message names a plugin; the second constructor appends the inner exception's
 * message, so exc must not be null.
 */
using System;


namespace DentalConfig
{
    public class PluginCompatibilityException : Exception
    {
        public PluginCompatibilityException(string name) : base($"PluginCompatibilityException for {name}")
        {
        }

        public PluginCompatibilityException(string name, Exception exc) : base($"PluginCompatibilityException for {name} {exc.Message}", exc)
        {
        }
    }
}
