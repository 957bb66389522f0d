using System;

namespace DentalConfig.Lookup
{
    /// <summary>
    /// On a setting: its %VARIABLE% placeholders are replaced when the settings are read.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExpandPathVariablesAttribute : Attribute
    {
    }
}
