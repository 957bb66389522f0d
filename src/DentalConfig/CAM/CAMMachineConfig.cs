namespace DentalConfig.CAM
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The settings a CAMMachineInterface plugin is configured with.
    /// </summary>
    [DataContract]
    public class CAMMachineConfig
    {
    }
}
