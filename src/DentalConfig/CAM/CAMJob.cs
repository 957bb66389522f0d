/*
 * Holds the observable status of one CAM job: name, patient, state text, progress, elapsed and
 * remaining time, and a set of boolean status flags, so that listeners are told of each change.
 * Every stored property is a DataMember backed by a private field. Its setter assigns the value
 * and then raises PropertyChanged with the property's name, without comparing it to the old value.
 * Update copies all stored values from another instance through those setters, so one call raises
 * one event per copied property, 19 in all. DateTimeReady is not stored; it is recomputed from the
 * current clock and Remaining on each read.
 */
namespace DentalConfig.CAM
{
    using System.Runtime.Serialization;
    using System.ComponentModel;
    using System;

    [DataContract]
    public class CAMJob : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged synchronously on the calling thread. The null-conditional invoke
        /// makes it a no-op when nothing is subscribed, as on a freshly created or deserialized
        /// instance.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(
                    this,
                    new PropertyChangedEventArgs(info)
                );
        }

        private string _Name;
        [DataMember]
        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        private string _Patient;
        [DataMember]
        public string Patient
        {
            get => _Patient;
            set
            {
                _Patient = value;
                NotifyPropertyChanged(nameof(Patient));
            }
        }

        /// <summary>
        /// State is free text, and nothing here ties it to the boolean flags below; no setter in
        /// this class adjusts any other property.
        /// </summary>
        private string _State;
        [DataMember]
        public string State
        {
            get => _State;
            set
            {
                _State = value;
                NotifyPropertyChanged(nameof(State));
            }
        }

        /// <summary>
        /// Any int, including a negative one, is accepted and stored as given.
        /// </summary>
        private int _Progress;
        [DataMember]
        public int Progress
        {
            get => _Progress;
            set
            {
                _Progress = value;
                NotifyPropertyChanged(nameof(Progress));
            }
        }

        private TimeSpan _Executed;
        [DataMember]
        public TimeSpan Executed
        {
            get => _Executed;
            set
            {
                _Executed = value;
                NotifyPropertyChanged(nameof(Executed));
            }
        }

        private TimeSpan _Remaining;
        [DataMember]
        public TimeSpan Remaining
        {
            get => _Remaining;
            set
            {
                _Remaining = value;
                NotifyPropertyChanged(nameof(Remaining));
            }
        }
        /// <summary>
        /// Computed on each read as the current UTC time plus Remaining. For example, a Remaining
        /// of 90 s read at 12:00:00 UTC yields 12:01:30 UTC, so the result moves with the clock
        /// while Remaining stays fixed. The empty setter discards any assignment, and with no
        /// DataMember attribute the DataContract serializer leaves this property out. A Remaining
        /// large enough to pass DateTime.MaxValue makes the addition throw.
        /// </summary>
        public DateTime DateTimeReady { get { return (DateTime.UtcNow + TimeSpan.FromSeconds(Remaining.TotalSeconds)); } set { } }

        /// <summary>
        /// The Is* flags are independent booleans, and none of their setters sets or clears
        /// another, so several can be true at once.
        /// </summary>
        private bool _IsInitializing;
        [DataMember]
        public bool IsInitializing
        {
            get => _IsInitializing;
            set
            {
                _IsInitializing = value;
                NotifyPropertyChanged(nameof(IsInitializing));
            }
        }

        private bool _IsReadyToLoad;
        [DataMember]
        public bool IsReadyToLoad
        {
            get => _IsReadyToLoad;
            set
            {
                _IsReadyToLoad = value;
                NotifyPropertyChanged(nameof(IsReadyToLoad));
            }
        }

        private bool _IsLoading;
        [DataMember]
        public bool IsLoading
        {
            get => _IsLoading;
            set
            {
                _IsLoading = value;
                NotifyPropertyChanged(nameof(IsLoading));
            }
        }

        private bool _IsLoaded;
        [DataMember]
        public bool IsLoaded
        {
            get => _IsLoaded;
            set
            {
                _IsLoaded = value;
                NotifyPropertyChanged(nameof(IsLoaded));
            }
        }

        private bool _IsRunning;
        [DataMember]
        public bool IsRunning
        {
            get => _IsRunning;
            set
            {
                _IsRunning = value;
                NotifyPropertyChanged(nameof(IsRunning));
            }
        }

        private bool _IsCanceling;
        [DataMember]
        public bool IsCanceling
        {
            get => _IsCanceling;
            set
            {
                _IsCanceling = value;
                NotifyPropertyChanged(nameof(IsCanceling));
            }
        }

        private bool _IsIdle;
        [DataMember]
        public bool IsIdle
        {
            get => _IsIdle;
            set
            {
                _IsIdle = value;
                NotifyPropertyChanged(nameof(IsIdle));
            }
        }

        private bool _IsNoResponseTimeoutShort;
        [DataMember]
        public bool IsNoResponseTimeoutShort
        {
            get => _IsNoResponseTimeoutShort;
            set
            {
                _IsNoResponseTimeoutShort = value;
                NotifyPropertyChanged(nameof(IsNoResponseTimeoutShort));
            }
        }

        private bool _IsNoResponseTimeoutLong;
        [DataMember]
        public bool IsNoResponseTimeoutLong
        {
            get => _IsNoResponseTimeoutLong;
            set
            {
                _IsNoResponseTimeoutLong = value;
                NotifyPropertyChanged(nameof(IsNoResponseTimeoutLong));
            }
        }

        private bool _IsFinished;
        [DataMember]
        public bool IsFinished
        {
            get => _IsFinished;
            set
            {
                _IsFinished = value;
                NotifyPropertyChanged(nameof(IsFinished));
            }
        }

        private bool _IsSpindleRunIn;
        [DataMember]
        public bool IsSpindleRunIn
        {
            get => _IsSpindleRunIn;
            set
            {
                _IsSpindleRunIn = value;
                NotifyPropertyChanged(nameof(IsSpindleRunIn));
            }
        }

        private bool _IsResetSupported;
        [DataMember]
        public bool IsResetSupported
        {
            get => _IsResetSupported;
            set
            {
                _IsResetSupported = value;
                NotifyPropertyChanged(nameof(IsResetSupported));
            }
        }

        private bool _IsResetEnabled;
        [DataMember]
        public bool IsResetEnabled
        {
            get => _IsResetEnabled;
            set
            {
                _IsResetEnabled = value;
                NotifyPropertyChanged(nameof(IsResetEnabled));
            }
        }

        /// <summary>
        /// Overwrites this instance with j's stored values in declaration order, each through its
        /// setter. Subscribers therefore get a notification for every property even where the value
        /// is unchanged, and a handler fired early can see a mix of old and new values. A null j
        /// throws NullReferenceException on the first read. DateTimeReady needs no copy because it
        /// derives from Remaining.
        /// </summary>
        public void Update(CAMJob j)
        {
            this.Name = j.Name;
            this.Patient = j.Patient;
            this.State = j.State;
            this.Progress = j.Progress;
            this.Executed = j.Executed;
            this.Remaining = j.Remaining;
            this.IsInitializing = j.IsInitializing;
            this.IsReadyToLoad = j.IsReadyToLoad;
            this.IsLoading = j.IsLoading;
            this.IsLoaded = j.IsLoaded;
            this.IsRunning = j.IsRunning;
            this.IsCanceling = j.IsCanceling;
            this.IsIdle = j.IsIdle;
            this.IsNoResponseTimeoutShort = j.IsNoResponseTimeoutShort;
            this.IsNoResponseTimeoutLong = j.IsNoResponseTimeoutLong;
            this.IsFinished = j.IsFinished;
            this.IsSpindleRunIn = j.IsSpindleRunIn;
            this.IsResetSupported = j.IsResetSupported;
            this.IsResetEnabled = j.IsResetEnabled;
        }
    }
}
