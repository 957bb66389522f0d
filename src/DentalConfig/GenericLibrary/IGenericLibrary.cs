namespace DentalConfig.GenericLibrary
{
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Interface for generic libraries like <see cref="GenericTypeLibrary{T}"/>
    /// </summary>
    /// <typeparam name="T">A generic library entry type.</typeparam>
    public interface IGenericLibrary<T> : INotifyPropertyChanged, IGenericLibraryBase
        where T : class
    {
        IEnumerable<T> Entries { get; }

        /// <summary>
        /// Adds to Entries; implementers are INotifyPropertyChanged so bound views can be notified.
        /// </summary>
        void AddEntries(IEnumerable<T> entriesToAdd);
    }
}
