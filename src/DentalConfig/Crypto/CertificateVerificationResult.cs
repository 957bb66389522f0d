/*
 * Certificate verification results, with Undefined at 0, plus one internal error code kept as a
 * negative int.
 */
namespace DentalConfig.Crypto {
    internal enum CertificateErrors {
        CRYPT_E_NO_MATCH=-2146885623
    }

    public enum CertificateVerificationResult {
        Undefined=0,
        Success=1,
        FileMissing=2,
        NoCertificate=3,
        NoCertificateMatch=4,
        CertificateRetrievalFailed=5,
        CertificateNotTrusted=6
    }
}
