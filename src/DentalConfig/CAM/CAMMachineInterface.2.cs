using System;
using System.Collections.Generic;

namespace DentalConfig.CAM
{
    public interface CAMMachineInterface : IDisposable
    {
        #region Connection

        bool Connect(string address);
        void Disconnect();
        bool IsConnected { get; }
        string Address { get; }
        string VersionString { get; }
        string InterfaceName { get; }

        #endregion

        #region Machines

        bool SearchMachines();
        List<CAMMachine> QueryMachines();
        bool LoadMachine(string machineID, List<string> files);
        bool LoadAboard(string machineID);
        bool IsRunning(string machineID);

        bool ToggleRun(string machineID);
        bool ResetJob(string machineID);

        bool DeleteJob(string machineID);
        /// <summary>
        /// param defaults to an empty string, while SendCommand's arg defaults to null, so
        /// implementations must handle both.
        /// </summary>
        bool PerformMaintenance(string machineID, string maintenanceID, string param="");
        bool SendCommand(string machineID, string command, string arg = null);
        bool SupportsQueuing { get; }
        CAMMachineConfig Config { get; set; }

        /// <summary>
        /// This function is called to start/show the CAM machines software before loading jobs.
        /// This is for example necessary for interfaces where the configuration is only really
        /// loaded onto the machine in this order.
        /// </summary>
        bool MachineSoftwareStart();
        /// <summary>
        /// Counterparts of MachineSoftwareStart. MachineSoftwareIsRunning lets callers check state
        /// before Show, Hide or Close.
        /// </summary>
        bool MachineSoftwareClose();
        bool MachineSoftwareIsRunning();
        bool MachineSoftwareShow();
        bool MachineSoftwareHide();

        #endregion
    }
}
