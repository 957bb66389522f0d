using System;

namespace DentalConfig
{
  /// <summary>
  /// This enum defines the different apps, which are used to create images.
  /// </summary>
  public enum DentalApps 
    : Int32
  {
    /// <summary>Defines the default application</summary>
    Default = 0,
    /// <summary>Defines the CAD application</summary>
    CAD = 1,
    /// <summary>Defines the DB application</summary>
    DB = 2,
    /// <summary>Defines the Nesting application</summary>
    Nesting = 3,
    /// <summary>Defines the SolverenViewer3D application</summary>
    SolverenViewer3D = 4,
    /// <summary>Defines the ScanManager application</summary>
    ScanManager = 5,
    /// <summary>Defines the ModelCreator application</summary>
    ModelCreator = 6,
    /// <summary>Defines the PrepInspect application</summary>
    PrepInspect = 7,
    /// <summary>Defines the ImplantPlanning application</summary>
    ImplantPlanning = 8,
    /// <summary>Defines the Ortho application</summary>
    Ortho = 9,
    /// <summary>Defines the OrthoArchive application</summary>
    OrthoArchive = 10,
    /// <summary>Defines the NOCAD (eXOplan base level) application</summary>
    NOCAD = 11,
    /// <summary>Defines the ScanFinalizationMode application</summary>
    ScanFinalizationMode = 12,
    /// <summary>Defines the ChairsideCAD application</summary>
    ChairsideCAD = 13,
    /// <summary>Defines the ChairsideDB application</summary>
    ChairsideDB = 14,
    /// <summary>Defines the ImplantPlanningDB application</summary>
    ImplantPlanningDB = 15,
    /// <summary>Defines the SurgicalGuide application</summary>
    SurgicalGuide = 16,
    /// <summary>Defines the DicomViewerMode application</summary>
    DicomViewerMode = 17,
    /// <summary>Defines the StudyModelMode application</summary>
    StudyModelMode = 18,
    /// <summary>Defines the SolverenOrthoMode application</summary>
    SolverenOrthoMode = 19,
    /// <summary>Defines the PreoperativeRestorativeTreatmentPlanningMode application</summary>
    PreoperativeRestorativeTreatmentPlanningMode = 20
  }
}
