/*
 * Writes an object to an XML file and reads one back, using the serializer that ConfigBase
 * supplies for the runtime or requested type.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace DentalConfig.Services;

public class XmlSerializerService : IXmlSerializerService
{
	public void Serialize(object serializable, string targetFilePath)
	{
		using var myXmlTextWriter = new XmlTextWriter(targetFilePath, Encoding.UTF8);
		ConfigBase.GetXmlSerializer(serializable.GetType()).Serialize(myXmlTextWriter, serializable);
	}

	public T Deserialize<T>(string targetFilePath) where T : class
	{
		using var myFileStream = new FileStream(targetFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		// The as cast gives null instead of throwing when the file holds a different type.
		return ConfigBase.GetXmlSerializer(typeof(T)).Deserialize(myFileStream) as T;
	}
}
