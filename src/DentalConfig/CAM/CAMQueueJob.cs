namespace DentalConfig.CAM
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A job waiting in a machine's queue.
    /// </summary>
    [DataContract]
    public class CAMQueueJob
    {
    }
}
