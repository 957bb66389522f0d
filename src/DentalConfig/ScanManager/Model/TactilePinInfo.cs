/*
 * Settings for one tactile pin, filled by XmlSerializer from child elements named like each
 * property.
 */
using System.Xml.Serialization;

namespace DentalConfig.ScanManager.Model;

public class TactilePinInfo
{
    public string PinType { get; set; }
    public int PinScanType { get; set; }
    public double NominalCylinderRadius { get; set; }
    public double PlaneTouchFirstDisp { get; set; }
    public double PlaneTouchSecondDisp { get; set; }
    public double Clearance3D { get; set; }
    public double ImplantHeight { get; set; }
        
}
