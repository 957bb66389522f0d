using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DentalConfig.ScanManager.Model {
  /// <summary>
  /// Per-pin measuring data for tactile scanning, read from XML by TactilePinInfoDatabase.
  /// </summary>
  public class TactilePinInfo {
    public TactilePinInfo() {

    }

    public string PinType { get; set; }

    /// <summary>
    /// measuring type of this pin
    /// (1: use both points, 2: use two points and cylinder, 3: use only one point, 4: use only one point with cylinder)
    /// </summary>
    public Int32 PinScanType { get; set; }

    /// <summary>
    /// nominal radius of the cylinder (measured off the last batch of pins)
    /// </summary>
    public double NominalCylinderRadius { get; set; }

    /// <summary>
    /// first displacement of plane from implant interface
    /// (since the machine measures the nominal, not the real values, we need to collect
    /// suitable displacement factors)
    /// </summary>
    public double PlaneTouchFirstDisp { get; set; }

    /// <summary>
    /// second displacement of plane from implant interface
    /// </summary>
    public double PlaneTouchSecondDisp { get; set; }

    /// <summary>
    /// clearance for the tip, if we want more than 1 pin types
    /// </summary>
    public double Clearance3D { get; set; }

    /// <summary>
    /// lenght of the pin functional part above the implant interface
    /// only used with finalizer groups and abutments for the pin probe distance, not used in the current calculation phase
    /// </summary>
    public double ImplantHeight { get; set; }
  }

  public class TactilePinInfoDatabase {
    /// <summary>
    /// Each pin is read from a repeated TactilePinInfo element directly under the root, with no
    /// wrapping list element.
    /// </summary>
    [XmlElement("TactilePinInfo")]
    public List<TactilePinInfo> PinInfos { get; set; }

    /// <summary>
    /// A missing, locked or malformed file produces an error result instead of throwing.
    /// </summary>
    public static OpResult<TactilePinInfoDatabase> LoadFromFile(string fileName) {
      return DeserializeFromXml<TactilePinInfoDatabase>(fileName);
    }

    public static OpResult<T> DeserializeFromXml<T>(string xmlFile) {
      // The serializer is created before the try block, so an exception while building it for T is
      // not turned into an error result.
      XmlSerializer serializer = new XmlSerializer(typeof(T));
      T results = default(T);

      try {
        // Read sharing lets other readers open the file while it is being loaded.
        using (FileStream stream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read)) {
          results = (T) serializer.Deserialize(stream);
        }
      }
      catch (Exception exc) {
        return OpResult.FromError<T>(exc);
      }

      return OpResult.FromSuccess(results);
    }
  }
}
