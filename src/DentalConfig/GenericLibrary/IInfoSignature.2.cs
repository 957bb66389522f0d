namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Base interface describing a "general" Signature created by e.g. a custom library
    /// </summary>
    public interface IInfoSignature
    {
        // Version (for signature: This will currently be the version value of "ConfigurationLibrary" and NOT
        //                         the version of the config library unless ConfigurationLibrary/ScanConfigLibrary
        //                         independent InfoSignatureVxx are added (but then also a guarantee that all
        //                         IInfoSignature have different Version numbers would be needed))
        uint Version { get; }

        /// <summary>
        /// Get the string representation of the signature
        /// </summary>
        /// <returns>String Signature or string.Empty if there is no initialized signature</returns>
        string CreateSignature();

        /// <summary>
        /// Create Hash from current Signature in bytes[]
        /// </summary>
        /// <returns>bytes[] of Hash</returns>
        byte[] CreateHash();

        /// <summary>
        /// Cached variant of <see cref="CreateHash"/>.
        /// </summary>
        byte[] CreateHashCached();

        /// <summary>
        /// If we want to sign we first need to calculate the signature.This is best done
        /// through <see cref="Sign()"/>, but if we already have a signature and want to sign another S/N
        /// we can use it.
        /// </summary>
        string Signature { get; set; }

        /// <summary>
        /// Encrypt string signature using the private key stored in the assembly
        /// </summary>
        void Sign();

        /// <summary>
        /// Get if a signature is verified
        /// </summary>
        /// <returns>true of success</returns>
        /// <remarks>
        /// For compatibility reasons this will (currently) never fail if we are using a release version
        /// </remarks>
        bool VerifySignature();

        /// <summary>
        /// Required by IComparable interface, to order InfoSignatureXX via LINQ 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        int CompareTo(object other);

        /// <summary>
        /// What was the last version of a signature where the hash calculation was still compatible
        /// with this version of the signature. This indirectly (and not directly, as it cannot make such a statement)
        /// tells you that you can use a version of the InfoSignature to VerifySignature() which verifies against
        /// this version of Hash-Calculation
        /// </summary>
        /// <returns>I is for Version, so if InfoV2 would return InfoV1 than you can use InfoV1 to verify a Signature for InfoV2</returns>
        System.Type PreviousSignatureVersion { get; }
    }
}
