using System.Runtime.Serialization;

namespace DentalConfig.CAM
{
    /// <summary>
    /// Queued file information - file name, size, checksum
    /// </summary>
    [DataContract]
    public class CAMQueueFile
    {
        /// <summary>
        /// File name without path
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// File length in bytes
        /// </summary>
        [DataMember]
        public long Size { get; set; }

        /// <summary>
        /// File SHA256 checksum
        /// </summary>
        [DataMember]
        public string SHA256 { get; set; }

        /// <summary>
        /// File name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Lists show only the name, not size or checksum. The result is null while Name is
            // unset.
            return Name;
        }
    }
}
