/*
 * Describes a milling machine for data contract transfer and turns its state into change
 * notifications for a bound UI. IsOnline, IsCoverOpen, IsWarmUp, QueueJob and IconFile raise
 * PropertyChanged from their setters. Update copies a fresh snapshot onto an existing instance so
 * bindings keep pointing at the same object. GetMissingMachines compares two machine lists by Name
 * to find machines that have gone. CAMMessage carries a typed, coded message with its source.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Runtime.Serialization;
using System.IO;
using System.ComponentModel;

namespace DentalConfig.CAM
{
	[Serializable]
	[DataContract]
	public class CAMMachine : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Checks for null first because the event has no handlers until a view subscribes.
		/// </summary>
		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string UniqueAddress { get; set; }

		private bool _IsOnline;
		public DateTime LastQueryTimeOnline { get; set; }
		[DataMember]
		public bool IsOnline { get { return _IsOnline; } set { _IsOnline = value; NotifyPropertyChanged("IsOnline"); } }

		private bool _IsCoverOpen;
		[DataMember]
		public bool IsCoverOpen { get { return _IsCoverOpen; } set { _IsCoverOpen = value; NotifyPropertyChanged("IsCoverOpen"); } }

		private bool _IsWarmUp;
		[DataMember]
		public bool IsWarmUp { get { return _IsWarmUp; } set { _IsWarmUp = value; NotifyPropertyChanged("IsWarmUp"); } }

		/// <summary>
		/// Carries no DataMember, so data contract serialization skips it, and NonSerialized and
		/// XmlIgnore keep it out of binary and XML output too.
		/// </summary>
		[NonSerialized]
		[XmlIgnore]
		public object InterfaceData;

		[NonSerialized]
		[XmlIgnore]
		public CAMMachineInterface CAMMachineInterface;

		[DataMember]
		public string CAMMachineInterfaceName { get; set; }

		[DataMember]
		public string CAMMachineInterfaceVersionString { get; set; }

		[DataMember]
		public string Vendor { get; set; }

		[DataMember]
		public string Type { get; set; }

		[DataMember]
		public CoolingType CoolingType { get; set; }

		[DataMember]
		public int AxisCount { get; set; }

		[DataMember]
		public int? MachineTypeId { get; set; }

		[DataMember]
		public CAMStatus Status { get; set; } 

		[DataMember]
		public CAMJob Job { get; set; }

		[DataMember]
		public CAMMaintenance Maintenance { get; set; }

		private CAMQueueJob _QueueJob;
		/// <summary>
		/// Not a DataMember, so it only lives in memory and still notifies the UI.
		/// </summary>
		public CAMQueueJob QueueJob { get { return _QueueJob; } set { _QueueJob = value; NotifyPropertyChanged("QueueJob"); } }

		private string _IconFile = "";
		[DataMember]
		public string IconFile { get { return _IconFile; } set { _IconFile = value; NotifyPropertyChanged("IconFile"); } }

		private ImageSource _Icon;

		private StatusMessage _StatusMessage;

		/// <summary>
		/// Status, Maintenance and Job are created here so that Update can call their own Update
		/// methods without a null check when the instance was built with this constructor.
		/// </summary>
		public CAMMachine()
		{
			Status = new CAMStatus();
			Maintenance = new CAMMaintenance();
			Job = new CAMJob();
		}

		/// <summary>
		/// Copies only name, vendor, type, state flags, axis count and cooling, and merges the
		/// nested status, job and maintenance objects. UniqueAddress, IconFile, MachineTypeId, the
		/// interface fields and QueueJob keep their current values.
		/// </summary>
		public void Update(CAMMachine m)
		{
			Name = m.Name;
			Vendor = m.Vendor;
			Type = m.Type;
			IsOnline = m.IsOnline;
			IsCoverOpen = m.IsCoverOpen;
			IsWarmUp = m.IsWarmUp;
			AxisCount = m.AxisCount;
			CoolingType = m.CoolingType;

			Status.Update(m.Status);
			Job.Update(m.Job);
			Maintenance.Update(m.Maintenance);
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Loads the image lazily and caches it in _Icon, so a later change to IconFile does not
		/// reload it.
		/// </summary>
		public ImageSource Icon
		{
			get
			{
				if (_Icon == null)
				{
					// The key is the file name without folder or extension, for example
					// "icons/Mill.png" gives "Mill".
					_Icon = ConfigBase.Icon[Path.GetFileNameWithoutExtension(IconFile)];
				}
				if (_Icon == null)
				{
					// Falls back to the built-in machine image when the named lookup gives null.
					_Icon = ConfigBase.Icon["Machine_100x100"];
				}
				return _Icon;
			}
		}

		public StatusMessage StatusMessage
		{
			get
			{
				if (_StatusMessage == null)
				{
					_StatusMessage = new StatusMessage();
				}
				return _StatusMessage;
			}
		}

		/// <summary>
		/// Matches by exact, case-sensitive Name, so a renamed machine counts as missing. For
		/// example, an original list {A, B} and a new list {B, C} return {A}.
		/// </summary>
		public static List<CAMMachine> GetMissingMachines(List<CAMMachine> orgMachines, List<CAMMachine> newMachines)
		{
			var deleteMachines = new List<CAMMachine>();
			foreach (CAMMachine m in orgMachines)
			{
				if (!newMachines.Exists(x => x.Name == m.Name))
				{
					deleteMachines.Add(m);
				}
			}
			return deleteMachines;
		}

	}

	[DataContract]
	public class CAMMessage
	{
		public enum Types { Error, Warning, Information, Stop, Undefined }

		[DataMember]
		public Types Type { get; set; }

		[DataMember]
		public string Code { get; set; }

		[DataMember]
		public string Source { get; set; }

		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public bool IsFinishedMessage { get; set; }

		[DataMember]
		public bool IsHideNotification { get; set; }

		/// <summary>
		/// Defaults to Undefined with empty strings, so ToString never joins null parts.
		/// </summary>
		public CAMMessage()
		{
			Type = Types.Undefined;
			Code = "";
			Source = "";
			Message = "";
			IsFinishedMessage = false;
			IsHideNotification = false;
		}

		/// <summary>
		/// Messages built without a type count as Information.
		/// </summary>
		public CAMMessage(string code, string source, string message)
		{
			Type = Types.Information;
			Code = code;
			Source = source;
			Message = message;
			IsFinishedMessage = false;
			IsHideNotification = false;
		}

		public CAMMessage(Types type, string code, string source, string message)
		{
			Type = type;
			Code = code;
			Source = source;
			Message = message;
			IsFinishedMessage = false;
			IsHideNotification = false;
		}

		public override string ToString()
		{
			// Joins the parts with colons, for example "Error:E12:Spindle:Overheat".
			return Type.ToString() + ":" + Code + ":" + Source + ":" + Message;
		}
	}
}
