/*
 * Names of three prime elliptic curves for ECDH, of 521, 384 and 256 bits.
 */
namespace DentalConfig.Crypto {
    public static class ECDHCurves {
        public const string P521R1 = "secp521r1";
        public const string P384R1 = "secp384r1";
        public const string P256R1 = "secp256r1";
    }
}
