/*
 * Contract for driving CAM machines through one connection. It connects to an address, searches
 * and queries machines, and then acts on a machine by ID: loading files, running, resetting,
 * deleting, maintenance and raw commands. It can also start, close, show or hide the machine
 * software. Most operations report a bool result, and because it is IDisposable, its owner
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DentalConfig.CAM;

namespace DentalConfig.CAM {
    public interface CAMMachineInterface : IDisposable {
        bool Connect(string address);        
        void Disconnect();
        bool IsConnected { get; }
        string Address { get; }
        string VersionString { get; }
        string InterfaceName { get; }
        bool SearchMachines();
        List<CAMMachine> QueryMachines();
        bool LoadMachine(string machineID, List<string> files);
        bool LoadAboard(string machineID);
        bool IsRunning(string machineID);
        bool ToggleRun(string machineID);
        bool ResetJob(string machineID);
        bool DeleteJob(string machineID);
        bool PerformMaintenance(string machineID, string maintenanceID, string param = "");
        bool SendCommand(string machineID, string command, string arg = null);
        bool SupportsQueuing { get; }
        CAMMachineConfig Config { get; set; }

        bool MachineSoftwareStart();
        bool MachineSoftwareClose();
        bool MachineSoftwareIsRunning();
        bool MachineSoftwareShow();
        bool MachineSoftwareHide();
    }

}
