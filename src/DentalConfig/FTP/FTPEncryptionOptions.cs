namespace DentalConfig.FTP
{
	/// <summary>
	/// Encryption modes for FTP transfer
	/// </summary>
	public enum FTPEncryptionOptions
	{
		/// <summary>
		/// Encrypt both the control and data connection, fail if either of them can't be secured.
		/// </summary>
		ForceEncryptAll,

		/// <summary>
		/// Encrypt both the control and data connection. Downgrade to unsecured connection if that fails.
		/// </summary>
		TryEncryptAll,

		/// <summary>
		/// Encrypt the control connection only.
		/// </summary>
		ForceEncryptControlConnection,

		/// <summary>
		/// No encryption
		/// </summary>
		NoEncryption
	}
}
