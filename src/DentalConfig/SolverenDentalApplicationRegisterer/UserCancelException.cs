using System;

namespace DentalConfig.SolverenDentalApplicationRegisterer
{
    /// <summary>
    /// Thrown when the user cancels an operation, e.g. declines the elevation prompt.
    /// </summary>
    public class UserCancelException : Exception
    {
        public UserCancelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
