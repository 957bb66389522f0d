using System;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Marks a member that names no physical part (e.g. a preview or helper mesh); the viewer
    /// object search leaves it out when it is asked to ignore non-physical parts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class IsNonPhysicalPartAttribute : Attribute
    {
    }
}
