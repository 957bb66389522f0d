/*
 * Exception type for CAM machine interface failures, with the three standard Exception
 * constructors that pass everything to the base class.
 */
using System;

namespace DentalConfig.CAM
{
    /// <summary>
    /// Generic CAM Machine Interface exception.
    /// </summary>
    public class CAMMachineInterfaceException : Exception
    {
        public CAMMachineInterfaceException() { }
        public CAMMachineInterfaceException(string message) : base(message) { }
        /// <summary>
        /// Wraps the causing exception as InnerException, so its details stay available after
        /// rethrowing as this type.
        /// </summary>
        public CAMMachineInterfaceException(string message, Exception innerException) : base(message, innerException) { }
    }
}
