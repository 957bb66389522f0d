using System.Collections.Generic;
using System.Xml.Serialization;
using DentalConfig.Model;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Contract for signed library entries. Several InfoSignatureVn properties sit side by side so
    /// entries signed under each scheme can still be read. Each has a matching XSpecified bool, the
    /// XmlSerializer pattern that decides whether X is written.
    /// </summary>
    public interface ILibraryEntryWithSignature : IEvaluateClassMembersByGenericInfoSignature, ILibraryFileLoadedFromDisk
    {
        /// <summary>
        /// This entry is signed
        /// </summary>
        [XmlIgnore]
        bool IsSigned { get; }

        /// <summary>
        /// This entry is signed and signature was verified to be of integrity
        /// </summary>
        [XmlIgnore]
        bool IsSignedAndOfIntegrity { get; }

        /// <summary>
        /// alsoCheckSignature adds the signatures to the comparison. useSignatureHashCaching
        /// defaults to false, so hashes are recomputed unless the caller knows cached ones are
        /// still current.
        /// </summary>
        bool ConfigurationEquals(ILibraryEntryWithSignature configToCompare, bool alsoCheckSignature, bool useSignatureHashCaching = false);

        /// <summary>
        /// Reports through several out values. The out flags are nullable, so callers must handle a
        /// state that is neither true nor false. Per SoftwareVersionConstraintMismatch below, this
        /// call sets that flag, so read the flag only after this has run.
        /// </summary>
        bool IsLibraryAvailableAndOfIntegrity(object tooth, bool haltOnFirstProblem, out bool? out_configNotAvailable, out bool? out_configSignatureChanged, out List<object> out_partsChanged, out List<object> out_partsWithChangedPartInfo, out List<string> out_nonPartFilesChanged, out List<System.Type> out_missingCompatibilities);

        /// <summary>
        /// checkSignature chooses whether the signature is verified as well as presence.
        /// missingCompatibilities receives the compatibility types that were not found.
        /// </summary>
        bool IsInstalled(bool checkSignature, out List<System.Type> missingCompatibilities);

        /// <summary>
        /// Same inputs as IsInstalled, but returns the matching installed entry instead of a flag.
        /// </summary>
        ILibraryEntryWithSignature FindInstalled(bool checkSignature, out List<System.Type> missingCompatibilities);

        /// <summary>
        /// Property for a feature. <see cref="IsLibraryAvailableAndOfIntegrity"/> will set it.
        /// </summary>
        bool SoftwareVersionConstraintMismatch { get; }

        bool HasRecalledSignature { get; }

        //
        // Signatures (main attributes to make it one). (Using InformationSignature to create this)
        //

        /// <summary>
        /// Is an info signature available
        /// </summary>
        [XmlIgnore]
        bool InfoSignatureSpecified { get; }

        /// <summary>
        /// General information signature
        /// </summary>
        string InfoSignature { get; set; }

        /// <summary>
        /// Is an info signature available
        /// </summary>
        [XmlIgnore]
        bool InfoSignatureV2Specified { get; }

        /// <summary>
        /// Better general information signature with a set of file signatures
        /// </summary>
        string InfoSignatureV2 { get; set; }

        /// <summary>
        /// Is an info signature available
        /// </summary>
        [XmlIgnore]
        bool InfoSignatureV3Specified { get; }

        /// <summary>
        /// Better general information signature with a set of file signatures #2
        /// </summary>
        string InfoSignatureV3 { get; set; }

        /// <summary>
        /// Is an info signature available
        /// </summary>
        [XmlIgnore]
        bool InfoSignatureV4Specified { get; }

        /// <summary>
        /// Better general information signature with a set of file signatures #3
        /// </summary>
        string InfoSignatureV4 { get; set; }

        /// <summary>
        /// Is an info signature available
        /// </summary>
        [XmlIgnore]
        bool InfoSignatureV5Specified { get; }

        /// <summary>
        /// Better general information signature with a set of file signatures #5
        /// </summary>
        string InfoSignatureV5 { get; set; }

        /// <summary>
        /// Is an info signature available
        /// </summary>
        [XmlIgnore]
        bool InfoSignatureV6Specified { get; }

        /// <summary>
        /// Better general information signature with a set of file signatures #6
        /// </summary>
        string InfoSignatureV6 { get; set; }

        //
        // FileSignatures
        //

        /// <summary>
        /// Is file signature available
        /// </summary>
        [XmlIgnore]
        bool FileSignaturesSpecified { get; }

        /// <summary>
        /// To store extra signtures beside the icon which is already done by BOM-Calculation
        /// </summary>
        [System.Xml.Serialization.XmlArray(Namespace = "welnodor://DentalConfig")]
        List<FileSignature> FileSignatures { get; set; }

        /// <summary>
        /// Filenames for all files belonging to this preset (could also been read using GetAllAssociatedFilenames() from the LibraryEntry filling this List)
        /// </summary>
        [XmlIgnore]
        List<string> FilenamesToIncludeInFileSignatures { get; }

        /// <summary>
        /// Filenames for all files which are used to calculate the SignatureV5/V6
        /// </summary>
        [XmlIgnore]
        List<string> FilenamesForViewerObjects { get; }

        /// <summary>
        /// Filenames for all objects which should not be encrypted by default <= no, they all get encrypted, but if we
        /// are using encrypted libraries (AllPluginModules_64.dll) we do not want to encrypt them again
        /// </summary>
        [XmlIgnore]
        List<string> FilenamesNotEncryptedByDefault { get; }

        /// <summary>
        /// Filenames for all objects which are aren't encrypted since they are only DummyObjects
        /// </summary>
        [XmlIgnore]
        List<string> FilenamesNotEncryptedBecauseMeshIsDummy { get; }

        /// <summary>
        /// Back reference to the library that provides info signatures and the part info key for
        /// this entry. XmlIgnore keeps it out of the stored file.
        /// </summary>
        [XmlIgnore]
        IConfigWithPartInfo GenericLibraryEntrySource { get; set; }

        /// <summary>
        /// Get this type (*NOT* complete)
        /// </summary>
        [XmlIgnore]
        List<System.Type> GenericLibraryEntryTypes { get; }

        /// <summary>
        /// Library itself probably not needed
        /// 
        /// A "base" of what kind of object we typically use
        /// </summary>
        [XmlIgnore]
        object ImplantLibraryType { get; }

        /// <summary>
        /// The same for string storage in XML-files
        /// </summary>
        [XmlIgnore]
        string ImplantLibraryTypeString { get; }

        /// <summary>
        /// Date of when signature was added
        /// </summary>
        string SignatureDate { get; set; }

        /// <summary>
        /// Gives text for SignatureDate at the current time. SignatureDate is a serialized string,
        /// so a changed format must still read back from existing files.
        /// </summary>
        string SignatureDateNow();
    }
}
