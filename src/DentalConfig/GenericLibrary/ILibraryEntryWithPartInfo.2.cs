using System.Xml.Serialization;

namespace DentalConfig.GenericLibrary
{
    public interface ILibraryEntryWithPartInfo : ILibraryEntryWithSignature, IEvaluateClassMembersByGenericInfoSignature, ILibraryFileLoadedFromDisk
    {
        /// <summary>
        /// Is a part Info Key available
        /// </summary>
        [XmlIgnore]
        bool PartInfoKeyInfoSpecified { get; }

        /// <summary>
        /// The information about a used Part-Info-Key
        /// </summary>
        IPartInfoKeyValue PartInfoKeyInfo { get; set; }

        /// <summary>
        /// PartInfo BLOB Handling for Plugin Parts
        /// </summary>
        object LoadPartInfo(object forThisToothPartType);

        /// <summary>
        /// Same as the overload above. ignoreCache true asks for a fresh load instead of a cached
        /// result.
        /// </summary>
        object LoadPartInfo(object forThisToothPartType, bool ignoreCache);
    }
}
