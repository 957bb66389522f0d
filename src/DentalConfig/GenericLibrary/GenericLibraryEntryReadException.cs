using System;


namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Exception class describing an read exception within the generic library entry
    /// </summary>
    public class GenericLibraryEntryReadException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public GenericLibraryEntryReadException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the GenericLibraryEntryReadException class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public GenericLibraryEntryReadException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the GenericLibraryEntryReadException class with a specified
        /// error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public GenericLibraryEntryReadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
