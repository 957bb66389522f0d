/*
 * Interop types for the Windows Credential Manager: a sequential Unicode struct matching the
 * native credential record, its type and persistence enums, and P/Invoke entry points that read,
 * write and delete credentials by target name. CredRead hands back a pointer to native memory that
 * must be released with CredFree. Alongside sit ECDH curve names, a certificate error code, a
 * certificate verification result enum and ECDH key blob magic numbers.
 */
using System;
using System.Runtime.InteropServices;
using welnodor;

#pragma warning disable 0169
#pragma warning disable 1591
#pragma warning disable 0612

namespace DentalConfig.Crypto
{
    #region Native Methods
    /// <summary>
    /// Field order and types must match the native layout exactly, because CredWrite marshals this
    /// struct by reference; the string fields are raw pointers that the caller fills or reads.
    /// </summary>
    [StructLayout (LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct NativeCredential
    {
        public uint Flags;
        public CRED_TYPE Type;
        public IntPtr TargetName;
        public IntPtr Comment;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
        public uint CredentialBlobSize;
        /// <summary>
        /// Points to CredentialBlobSize bytes of secret data; the size counts bytes, not
        /// characters.
        /// </summary>
        public IntPtr CredentialBlob;
        public CRED_PERSIST Persist;
        public uint AttributeCount;
        public IntPtr Attributes;
        public IntPtr TargetAlias;
        public IntPtr UserName;
    }
    #endregion
    #region Enums
    internal enum CRED_TYPE : uint
    {
        GENERIC = 0x00000001,
        DOMAIN_PASSWORD = 0x00000002,
        DOMAIN_CERTIFICATE = 0x00000003,
        DOMAIN_VISIBLE_PASSWORD = 0x00000004,
        GENERIC_CERTIFICATE = 0x00000005,
        DOMAIN_EXTENDED = 0x00000006,
        MAXIMUM = 0x00000007, // Maximum supported cred type
        MAXIMUM_EX = (MAXIMUM + 1000), // Allow new applications to run on old OSes
    }
    public static class ECDHCurves
    {
        public const string P521R1 = "secp521r1";
        public const string P384R1 = "secp384r1";
        public const string P256R1 = "secp256r1";
    }
    internal enum CRED_PERSIST : uint
    {
        SESSION = 1,
        LOCAL_MACHINE = 2,
        ENTERPRISE = 3,
    }
    #endregion

    #region Certificate errors
    internal enum CertificateErrors : int
    {
        /// <summary>
        /// unchecked is required because this HRESULT constant exceeds int.MaxValue and would not
        /// compile as an int otherwise.
        /// </summary>
        CRYPT_E_NO_MATCH = unchecked((int)0x80092009)
    }
    #endregion
    public enum CertificateVerificationResult
    {
      Undefined,
      Success,
      FileMissing,
      NoCertificate,
      NoCertificateMatch,
      CertificateRetrievalFailed,
      CertificateNotTrusted
    }
    #region Key Blob Magic Number
    internal enum KeyBlobMagicNumber
    {
      BCRYPT_ECDH_PUBLIC_P256_MAGIC = 0x314B4345, // ECK1 (ECDH_P256 public)
      BCRYPT_ECDH_PRIVATE_P256_MAGIC = 0x324B4345, // ECK2 (ECDH_P256 private)
      BCRYPT_ECDH_PUBLIC_P384_MAGIC = 0x334B4345, // ECK3 (ECDH_P384 public)
      BCRYPT_ECDH_PRIVATE_P384_MAGIC = 0x344B4345, // ECK4 (ECDH_P384 private)
      BCRYPT_ECDH_PUBLIC_P521_MAGIC = 0x354B4345, // ECK5 (ECDH_P521 public)
      BCRYPT_ECDH_PRIVATE_P521_MAGIC = 0x364B4345 // ECK6 (ECDH_P521 private)
    }
    #endregion


    internal static class NativeMethods
    {
        /// <summary>
        /// On success CredentialPtr points to a native credential that must be freed with CredFree;
        /// on failure, SetLastError lets Marshal.GetLastWin32Error report the cause.
        /// </summary>
        [DllImport ("Advapi32.dll", EntryPoint = "CredReadW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CredRead (string target, CRED_TYPE type, int reservedFlag, out IntPtr CredentialPtr);

        [DllImport ("Advapi32.dll", EntryPoint = "CredWriteW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CredWrite ([In] ref NativeCredential userCredential, [In] UInt32 flags);

        [DllImport ("Advapi32.dll", EntryPoint = "CredDeleteW", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CredDelete ([In] string target, [In] CRED_TYPE type, [In] UInt32 flags);

        [DllImport ("Advapi32.dll", EntryPoint = "CredFree", SetLastError = true)]
        public static extern bool CredFree ([In] IntPtr cred);
    }
}
