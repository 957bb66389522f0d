/*
 * Loads tactile pin settings from an XML file. Each TactilePinInfo element directly under the root
 * becomes one list entry. The generic reader returns exceptions from opening or parsing the file
 * as an error result instead of throwing them.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DentalConfig.ScanManager.Model;

public class TactilePinInfoDatabase
{
    /// <summary>
    /// Entries sit directly under the root, with no wrapping list element.
    /// </summary>
    [XmlElement("TactilePinInfo")] public List<TactilePinInfo> PinInfos { get; set; }

    public static OpResult<TactilePinInfoDatabase> LoadFromFile(string fileName)
    {
        return DeserializeFromXml<TactilePinInfoDatabase>(fileName);
    }

    public static OpResult<T> DeserializeFromXml<T>(string xmlFile)
    {
        // Created outside the try, so a failure building the serializer propagates instead of
        // becoming an error result.
        var serializer = new XmlSerializer(typeof(T));
        var result = default(T);
        try
        {
            // FileShare.Read lets other readers keep the file open at the same time.
            using (var stream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                result = (T)serializer.Deserialize(stream);
            }
        }
        catch (System.Exception e)
        {
            return OpResult.FromError<T>(e);
        }
        return OpResult.FromSuccess(result);
    }
}
