/*
 * Contract for a signed library entry loaded from disk. It holds InfoSignature and InfoSignatureV2
 * to V7, each next to a bool that follows the XmlSerializer Specified naming pattern, plus
 * per-file signatures and several file name lists for signing, viewer objects and encryption
 * exemptions. Integrity checks either compare two configurations, test installation, or walk a
 * tooth's parts and report each kind of change through out parameters.
 */
namespace DentalConfig.GenericLibrary
{
	using System;
	using System.Collections.Generic;
	using System.Security.Cryptography;
	using System.Xml.Serialization;

	using DentalConfig.Crypto;

	public interface ILibraryEntryWithSignature : IEvaluateClassMembersByGenericInfoSignature, ILibraryFileLoadedFromDisk
	{
		[XmlIgnore]
		bool IsSigned { get; }

		[XmlIgnore]
		bool IsSignedAndOfIntegrity { get; }

		bool ConfigurationEquals(ILibraryEntryWithSignature configToCompare, bool alsoCheckSignature, bool useSignatureHashCaching = false);

		/// <summary>
		/// Both bool? outs are nullable, so callers must treat null apart from true and false; the
		/// four lists split the changes by kind.
		/// </summary>
		bool IsLibraryAvailableAndOfIntegrity(
			object tooth,
			bool haltOnFirstProblem,
			out bool? out_configNotAvailable,
			out bool? out_configSignatureChanged,
			out List<object> out_partsChanged,
			out List<object> out_partsWithChangedPartInfo,
			out List<string> out_nonPartFilesChanged,
			out List<Type> out_missingCompatibilities);

		/// <summary>
		/// missingCompatibilities returns the compatibility types found missing; FindInstalled
		/// gives back the installed entry itself rather than a flag.
		/// </summary>
		bool IsInstalled(bool checkSignature, out List<Type> missingCompatibilities);

		ILibraryEntryWithSignature FindInstalled(bool checkSignature, out List<Type> missingCompatibilities);

		bool SoftwareVersionConstraintMismatch { get; }

		bool HasRecalledSignature { get; }

		[XmlIgnore]
		bool InfoSignatureSpecified { get; }

		string InfoSignature { get; set; }

		[XmlIgnore]
		bool InfoSignatureV2Specified { get; }

		string InfoSignatureV2 { get; set; }

		[XmlIgnore]
		bool InfoSignatureV3Specified { get; }

		string InfoSignatureV3 { get; set; }

		[XmlIgnore]
		bool InfoSignatureV4Specified { get; }

		string InfoSignatureV4 { get; set; }

		[XmlIgnore]
		bool InfoSignatureV5Specified { get; }

		string InfoSignatureV5 { get; set; }

		[XmlIgnore]
		bool InfoSignatureV6Specified { get; }

		string InfoSignatureV6 { get; set; }

		[XmlIgnore]
		bool InfoSignatureV7Specified { get; }

		string InfoSignatureV7 { get; set; }

		[XmlIgnore]
		bool FileSignaturesSpecified { get; }

		[XmlArray(Namespace = "welnodor://DentalConfig")]
		List<FileSignature> FileSignatures { get; set; }

		/// <summary>
		/// All Filenames including Full Signature File.
		/// </summary>
		[XmlIgnore]
		List<string> FilenamesToIncludeInFileSignatures { get; }

		/// <summary>
		/// Filenames selected for serialization to ViewerObject(ROi).
		/// </summary>
		[XmlIgnore]
		List<string> FilenamesForViewerObjects { get; }

		[XmlIgnore]
		List<string> FilenamesNotEncryptedByDefault { get; }

		[XmlIgnore]
		List<string> FilenamesNotEncryptedBecauseMeshIsDummy { get; }

		[XmlIgnore]
		IConfigWithPartInfo GenericLibraryEntrySource { get; set; }

		[XmlIgnore]
		List<Type> GenericLibraryEntryTypes { get; }

		[XmlIgnore]
		object ImplantLibraryType { get; }

		[XmlIgnore]
		string ImplantLibraryTypeString { get; }

		/// <summary>
		/// The date is a string and SignatureDateNow returns a string too, so the date format is
		/// left to implementers.
		/// </summary>
		string SignatureDate { get; set; }

		string SignatureDateNow();
	}
}
