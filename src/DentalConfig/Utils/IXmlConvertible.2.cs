/*
 * Objects written to XML either as a string or into an element, as WriteType says.
 */
using System.Xml;

namespace DentalConfig.Utils;
public interface IXmlConvertible
{
    bool IsConvertible { get; }

    XmlConvertibleWriteType WriteType { get; }

    string GetObjectAsXML();

    void WriteObjectInNode(XmlElement xmlElement);
}
