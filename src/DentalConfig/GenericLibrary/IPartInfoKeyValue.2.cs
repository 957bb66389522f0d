using System.Security.Cryptography;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Interface for PartInfo InformationKey
    ///
    /// Could be used by module drm.dll in future
    /// Needed e.g. for the Main Planer to load PartInfo
    /// and extract the DisableEncryptedLogical value to 
    /// not encrypt signed Parts again
    /// </summary>
    public interface IPartInfoKeyValue
    {
        /// <summary>
        /// The Key used as public PartInfo Key
        /// Needed for the following chain methods:
        /// - GetResultOfInformationObject
        /// - DecryptSoftwareKeyInternational
        /// - Decrypt
        /// </summary>
        RSA RSA { get; }
    }
}
