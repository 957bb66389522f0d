/*
 * Extends the signed library entry with a part info key and part info loading per tooth part type,
 * with an overload taking ignoreCache.
 */
namespace DentalConfig.GenericLibrary
{
	using System.Xml.Serialization;

	public interface ILibraryEntryWithPartInfo : ILibraryEntryWithSignature, IEvaluateClassMembersByGenericInfoSignature, ILibraryFileLoadedFromDisk
	{
		[XmlIgnore]
		bool PartInfoKeyInfoSpecified { get; }

		IPartInfoKeyValue PartInfoKeyInfo { get; set; }

		object LoadPartInfo(object forThisToothPartType);

		object LoadPartInfo(object forThisToothPartType, bool ignoreCache);
	}
}
