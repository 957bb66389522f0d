/*
 * Represents one maintenance reading as observable text fields (ID, description, value, action),
 * an action-enabled flag and a three-level State. Each setter raises PropertyChanged under a
 * string-literal name. Update merges another instance in by assigning only the properties that
 * differ, so listeners hear only real changes.
 */
namespace DentalConfig.CAM
{
    using System.Runtime.Serialization;
    using System.ComponentModel;
    using System;

    [DataContract]
    public class CAMMaintenanceValue : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// The literal names passed to NotifyPropertyChanged must match the property names;
        /// renaming a property without its literal would send listeners the old name.
        /// </summary>
        private string _ID = "";
        [DataMember]
        public string ID
        {
            get => _ID;
            set
            {
                _ID = value;
                NotifyPropertyChanged("ID");
            }
        }

        private string _Description = "";
        [DataMember]
        public string Description
        {
            get => _Description;
            set
            {
                _Description = value;
                NotifyPropertyChanged("Description");
            }
        }

        private string _Value = "";
        [DataMember]
        public string Value
        {
            get => _Value;
            set
            {
                _Value = value;
                NotifyPropertyChanged("Value");
            }
        }

        private string _Action = "";
        [DataMember]
        public string Action
        {
            get => _Action;
            set
            {
                _Action = value;
                NotifyPropertyChanged("Action");
            }
        }

        private bool _IsActionEnabled;
        [DataMember]
        public bool IsActionEnabled
        {
            get => _IsActionEnabled;
            set
            {
                _IsActionEnabled = value;
                NotifyPropertyChanged("IsActionEnabled");
            }
        }

        /// <summary>
        /// States has no explicit values, so Good is 0, the default of an unset field, and the
        /// constructor also sets it.
        /// </summary>
        public enum States
        {
            Good,
            Attention,
            Bad
        }
        private States _State;
        [DataMember]
        public States State
        {
            get => _State;
            set
            {
                _State = value;
                NotifyPropertyChanged("State");
            }
        }

        /// <summary>
        /// Sets every field to the same values as the initializers. A DataContractSerializer skips
        /// both the constructor and the initializers, so members absent from the data stay null or
        /// default.
        /// </summary>
        public CAMMaintenanceValue()
        {
            _ID = "";
            _Description = "";
            _Value = "";
            _Action = "";
            _IsActionEnabled = false;
            _State = States.Good;
        }

        /// <summary>
        /// Compares each property with v's before assigning. Strings compare by ordinal value, so
        /// equal text raises nothing, and only differing values go through a setter and notify. A
        /// null v throws NullReferenceException.
        /// </summary>
        public void Update(CAMMaintenanceValue v)
        {
            if (ID != v.ID)
                ID = v.ID;
            if (Description != v.Description)
                Description = v.Description;
            if (Value != v.Value)
                Value = v.Value;
            if (Action != v.Action)
                Action = v.Action;
            if (IsActionEnabled != v.IsActionEnabled)
                IsActionEnabled = v.IsActionEnabled;
            if (State != v.State)
                State = v.State;
        }
    }
}
