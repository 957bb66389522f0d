/*
 * Declares an exception whose constructors pass an optional message and cause directly to
 * Exception.
 */
using System;

namespace DentalConfig
{
    public class DAccessSynchronizerSyncException : Exception
    {
        public DAccessSynchronizerSyncException() { }
        public DAccessSynchronizerSyncException(string str) : base (str) { }
        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        public DAccessSynchronizerSyncException(string str, Exception exc) : base(str, exc) { }
    }
}
