namespace DentalConfig.Services
{
    /// <summary>
    /// Defines an interface for serializers for (de-)serialization to (from) XML
    /// </summary>
    public interface IXmlSerializerService
    {
        /// <summary>
        /// Serializes an object.
        /// </summary>
        /// <param name="serializable">The object to serialize.</param>
        /// <param name="targetFilePath">The path of file to write the serialized data to.</param>
        void Serialize(object serializable, string targetFilePath);

        /// <summary>
        /// Deserializes an existing XML serialized file.
        /// </summary>
        /// <typeparam name="T">The type of the XML serialized object</typeparam>
        /// <param name="targetFilePath">The path of the existing and valid XML file to deserialize from.</param>
        /// <returns>The serialized object.</returns>
        T Deserialize<T>(string targetFilePath)
            where T : class;
    }
}
