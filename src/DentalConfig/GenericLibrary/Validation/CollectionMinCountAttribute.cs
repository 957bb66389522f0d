using System;

namespace DentalConfig.GenericLibrary.Validation
{
    /// <summary>
    /// Requires a collection property of a library entry to hold at least <see cref="Min"/> items;
    /// <see cref="CollectionMinCountValidationService"/> checks it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class CollectionMinCountAttribute : Attribute
    {
        public CollectionMinCountAttribute(int min)
        {
            Min = min;
        }

        public int Min { get; }
    }
}
