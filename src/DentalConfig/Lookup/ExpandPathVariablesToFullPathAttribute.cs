using System;

namespace DentalConfig.Lookup
{
    /// <summary>
    /// On a setting: its %VARIABLE% placeholders are replaced when the settings are read, and a
    /// relative result is made a full path under the application folder.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExpandPathVariablesToFullPathAttribute : Attribute
    {
    }
}
