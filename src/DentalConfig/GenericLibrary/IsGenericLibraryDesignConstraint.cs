using System;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Marks a library entry property as a design constraint. When the entry is written to XML its
    /// elements get the attribute IsDesignConstraint="true", so the mark survives a reimport.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class IsGenericLibraryDesignConstraint : Attribute
    {
    }
}
