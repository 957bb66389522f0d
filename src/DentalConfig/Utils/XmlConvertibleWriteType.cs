/*
 * Tells whether an IXmlConvertible writes as a String (0) or a Node (1).
 */
namespace DentalConfig.Utils
{
    public enum XmlConvertibleWriteType
    {
        String = 0,
        Node = 1
    }
}
