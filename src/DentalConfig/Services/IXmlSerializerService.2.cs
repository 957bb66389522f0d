/*
 * Writes objects to XML files and reads reference types back from them.
 */
namespace DentalConfig.Services;
public interface IXmlSerializerService
{
    void Serialize(object serializable, string targetFilePath);

    T Deserialize<T>(string targetFilePath)
        where T : class;
}
