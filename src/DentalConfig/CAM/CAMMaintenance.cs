namespace DentalConfig.CAM
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The maintenance values a machine reports, one per maintenance ID.
    /// </summary>
    [DataContract]
    public class CAMMaintenance
    {
        [DataMember]
        public ObservableCollection<CAMMaintenanceValue> Values { get; set; } = new ObservableCollection<CAMMaintenanceValue>();

        /// <summary>
        /// Updates the values of the same ID in place, adds new ones and drops those m no longer has.
        /// </summary>
        public void Update(CAMMaintenance m)
        {
            foreach (var gone in Values.Where(v => !m.Values.Any(n => n.ID == v.ID)).ToList())
            {
                Values.Remove(gone);
            }
            foreach (var value in m.Values)
            {
                var existing = Values.FirstOrDefault(v => v.ID == value.ID);
                if (existing != null)
                {
                    existing.Update(value);
                }
                else
                {
                    Values.Add(value);
                }
            }
        }
    }
}
