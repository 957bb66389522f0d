/*
 * Writes objects to XML files as UTF-8 and reads them back, using the serializer that
 * GetXmlSerializer supplies for the type.
 */
using System.IO;
using System.Text;
using System.Xml;
using static DentalConfig.ConfigBase;

namespace DentalConfig.Services
{
	public class XmlSerializerService : IXmlSerializerService
    {
        public XmlSerializerService()
        {
        }

        public void Serialize(object serializable, string targetFilePath)
        {
            using (var writer = new XmlTextWriter(targetFilePath, Encoding.UTF8))
            {
                // The runtime type of the object picks the serializer, not the declared type.
                GetXmlSerializer(serializable.GetType()).Serialize(writer,serializable);
            }
        }

        public T Deserialize<T>(string targetFilePath) where T :class
        {
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using (var fileStream = new FileStream(targetFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var result = GetXmlSerializer(typeof(T)).Deserialize(fileStream);

                // A result of another type comes back as null rather than throwing.
                return result as T;
            }
        }
    }
}
