/*
 * XML-serializable record naming a patient and the upper and lower jaw prostheses, read and
 * written as one file through XmlHelper.
 */
using System.Xml.Serialization;

namespace DentalConfig.ImplantPlanning
{
    [XmlRoot("DicomHint")]
    public class DicomHint
    {
        public const string DicomHintFileExtension = ".dicomHint";

        [XmlElement("Patient")]
        public string Patient { get; set; }

        [XmlElement("ProsthesisUpperJaw")]
        public string ProsthesisUpperJaw { get; set; }

        [XmlElement("ProsthesisLowerJaw")]
        public string ProsthesisLowerJaw { get; set; }

        /// <summary>
        /// Returns the deserialized hint wrapped in an OpResult rather than a bare DicomHint.
        /// </summary>
        public static OpResult<DicomHint> Load(string file)
        {
            return DentalConfig.Utils.XmlHelper.DeserializeFromXml<DicomHint>(file);
        }

        public void Save(string file)
        {
            DentalConfig.Utils.XmlHelper.SerializeToXml(file, this);
        }
    }
}
