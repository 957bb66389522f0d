/*
 * Contract for objects that write themselves as XML. WriteType has two values, String and Node,
 * which match the two write methods: GetObjectAsXML returns text, and WriteObjectInNode writes
 * into a given element.
 */
using System.Xml;

namespace DentalConfig.Utils
{
    public enum XmlConvertibleWriteType
    {
        String,
        Node
    }

    public interface IXmlConvertible
    {
        bool IsConvertible { get; }
        XmlConvertibleWriteType WriteType { get; }
        string GetObjectAsXML();
        void WriteObjectInNode(XmlElement xmlElement);
    }
}
