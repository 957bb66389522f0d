/*
 * Declares P/Invoke entry points into Advapi32 for the Windows credential store: read, write and
 * delete a credential by target and type, and free a returned buffer. Each sets SetLastError, so
 * Marshal.GetLastWin32Error gives the failure code after a false return.
 */
namespace DentalConfig.Crypto
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Imports of the Windows credential manager functions.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// The buffer behind CredentialPtr is allocated natively and is released with CredFree
		/// after use.
		/// </summary>
		[DllImport("Advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CredRead(string target, CRED_TYPE type, int reservedFlag, out IntPtr CredentialPtr);

		[DllImport("Advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CredWrite([In] ref NativeCredential userCredential, [In] uint flags);

		[DllImport("Advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CredDelete([In] string target, [In] CRED_TYPE type, [In] uint flags);

		[DllImport("Advapi32.dll", EntryPoint = "CredFree", SetLastError = true)]
		public static extern bool CredFree([In] IntPtr cred);
	}
}
