using System;
using System.Runtime.InteropServices;

namespace DentalConfig.SolverenDentalApplicationRegisterer.Win7
{
    /// <summary>
    /// Represent a wrapper for a COM object, implementing IDisposable.
    /// </summary>
    /// <typeparam name="T">The type of the COM object</typeparam>
    internal class ComObject<T> : IDisposable where T: class, new()
    {
        // The COM object
        private T _object;

        /// <summary>
        /// Constructor.
        /// Constructor for a new ComObject. The type of the wrapped COM object is
        /// specified by the type parameter.
        /// </summary>
        public ComObject()
        {
        }

        /// <summary>
        /// The wrapped com object.
        /// </summary>
        public T Object
        {
            get
            {
                if (_object == null)
                {
                    // Created lazily on first access, so an unused wrapper never creates the COM
                    // object.
                    _object = new T();
                }
                return _object;
            }
        }
       

        /// <summary>
        /// Frees any resources used.
        /// </summary>
        public void Dispose()
        {
            if (_object != null)
            {
                // Releases the runtime callable wrapper right away instead of waiting for garbage
                // collection.
                Marshal.ReleaseComObject(_object);
                _object = default(T);
            }
            // The class has no finalizer, so this call does not change when the object is
            // collected.
            GC.SuppressFinalize(this);
        }
    }
}
