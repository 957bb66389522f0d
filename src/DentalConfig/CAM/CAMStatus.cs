namespace DentalConfig.CAM
{
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The messages a machine currently reports (errors, warnings, information).
    /// </summary>
    [DataContract]
    public class CAMStatus
    {
        [DataMember]
        public ObservableCollection<CAMMessage> Messages { get; set; } = new ObservableCollection<CAMMessage>();

        /// <summary>
        /// Takes over the messages of s, keeping this collection for existing bindings.
        /// </summary>
        public void Update(CAMStatus s)
        {
            Messages.Clear();
            foreach (var message in s.Messages)
            {
                Messages.Add(message);
            }
        }
    }
}
