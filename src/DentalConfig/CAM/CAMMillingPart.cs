/*
 * Carries a milling part's name, customer, patient name and first name, and indication as
 * observable strings. Each setter stores the value and raises PropertyChanged under a literal
 * property name.
 */
namespace DentalConfig.CAM
{
    using System.Runtime.Serialization;
    using System.ComponentModel;
    using System;

    [DataContract]
    public class CAMMillingPart : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// The fields have no initializers or constructor, so every property reads null until set,
        /// and setters notify even when the value is unchanged. Unlike CAMJob and
        /// CAMMaintenanceValue there is no Update method, so refreshing an instance means setting
        /// each property in turn.
        /// </summary>
        private string _name;
        [DataMember]
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private string _customer;
        [DataMember]
        public string Customer
        {
            get => _customer;
            set
            {
                _customer = value;
                NotifyPropertyChanged("Customer");
            }
        }

        private string _patientName;
        [DataMember]
        public string PatientName
        {
            get => _patientName;
            set
            {
                _patientName = value;
                NotifyPropertyChanged("PatientName");
            }
        }

        private string _patientFirstName;
        [DataMember]
        public string PatientFirstName
        {
            get => _patientFirstName;
            set
            {
                _patientFirstName = value;
                NotifyPropertyChanged("PatientFirstName");
            }
        }

        private string _indication;
        [DataMember]
        public string Indication
        {
            get => _indication;
            set
            {
                _indication = value;
                NotifyPropertyChanged("Indication");
            }
        }
    }
}
