/*
 * Application modes with explicit values 0 to 20, so stored or passed numbers stay fixed if
 * members are reordered; Default is 0.
 */
namespace DentalConfig
{
    public enum DentalApps
    {
        Default=0,
        CAD=1,
        DB=2,
        Nesting=3,
        SolverenViewer3D=4,
        ScanManager=5,
        ModelCreator=6,
        PrepInspect=7,
        ImplantPlanning=8,
        Ortho=9,
        OrthoArchive=10,
        NOCAD=11,
        ScanFinalizationMode=12,
        ChairsideCAD=13,
        ChairsideDB=14,
        ImplantPlanningDB=15,
        SurgicalGuide=16,
        DicomViewerMode=17,
        StudyModelMode=18,
        SolverenOrthoMode=19,
        PreoperativeRestorativeTreatmentPlanningMode=20
    }
}
