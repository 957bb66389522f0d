namespace DentalConfig.CAM
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings a CAMMachineInterface plugin is configured with, as name/value pairs.
    /// </summary>
    [DataContract]
    public class CAMMachineConfig
    {
        [DataMember]
        public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
    }
}
