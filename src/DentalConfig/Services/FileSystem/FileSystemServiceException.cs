using System;

namespace DentalConfig.Services.FileSystem;

/// <summary>
/// Is thrown if an issue on the file system occurs.
/// </summary>
/// <seealso cref="System.Exception" />
[Serializable]
public class FileSystemServiceException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FileSystemServiceException"/> class.
    /// </summary>
    /// <param name="message">The message.</param>
    public FileSystemServiceException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FileSystemServiceException"/> class.
    /// </summary>
    /// <param name="innerException">The inner exception.</param>
    /// <param name="message">The message.</param>
    public FileSystemServiceException(Exception innerException, string? message = null) : base(message ?? "File system operation failed", innerException)
    {
    }
}
