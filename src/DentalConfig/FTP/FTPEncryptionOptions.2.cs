namespace DentalConfig.FTP
{
    /// <summary>
    /// ForceEncryptAll comes first, so the implicit zero default is the strictest option.
    /// </summary>
    public enum FTPEncryptionOptions
    {
        /// <summary>The connection is aborted, if any levels is not encrypted.</summary>
        ForceEncryptAll,
        /// <summary>Connection is rejected, if a certificate couldn't be validated.</summary>
        TryEncryptAll,
        /// <summary>All commands and information will be send encrypted, only the data connections does not need to be encrypted.</summary>
        ForceEncryptControlConnection,
        /// <summary>Will continue when the server doesn't support encryption.</summary>
        NoEncryption
    }
}
