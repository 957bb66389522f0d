namespace DentalConfig.CAM
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A job waiting in a machine's queue, with the files queued for it.
    /// </summary>
    [DataContract]
    public class CAMQueueJob
    {
        [DataMember]
        public List<CAMQueueFile> Files { get; set; } = new List<CAMQueueFile>();
    }
}
