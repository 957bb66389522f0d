/*
 * Builds the list of scan definitions for an implant-only case: one scan-abutment scan per jaw
 * that needs one and, when requested, an implant reference scan for each such jaw.
 * GetScanDefinitions is the entry point. It fills a shared list through
 * CreateScanAbutmentScanDefinitions and CreateReferenceScanDefinitions, stamps the project name on
 * every entry, runs the base renaming step and, outside multi-die treatments, sorts the result.
 * Output file names are assembled from three small helpers. Their results depend only on the scan
 * type and the implant-position flag fixed in the constructor.
 */
using DentalConfig;
using DentalConfig.ScanManager;
using dorlaNia.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace dorlaNia
{
    /// <summary>
    /// Implant-only scan definition generator whose settings are fixed once at construction and
    /// read by every method below.
    /// </summary>
    public class ScanDefinitionGeneratorImplantOnly : IScanDefinitionGenerator
    {
        bool _makeImplantReferenceScan = false;
        bool _useImplantPositionInsteadOfImplantReference = false;

        /// <summary>
        /// Static, so a value set here is shared by every instance of this generator.
        /// </summary>
        public static List<AntagonistType> AllowedAntagonistTypes { get; set; }

        private ScanType _scanType = ScanType.ScanAbutmentScan;

        /// <summary>
        /// The field initialisers above are always overwritten here, so the constructor arguments
        /// alone decide file naming and whether reference scans are produced.
        /// </summary>
        protected internal ScanDefinitionGeneratorImplantOnly(Treatment treatment, ScanType scanType, bool makeImplantReferenceScan, bool useImplantPositionInsteadOfImplantReference)
        {
            Treatment = treatment;
            _scanType = scanType;
            _makeImplantReferenceScan = makeImplantReferenceScan;
            _useImplantPositionInsteadOfImplantReference = useImplantPositionInsteadOfImplantReference;
        }

        /// <summary>
        /// Rebuilds the whole list on each call and clears Warnings first. The scanDataTypes list
        /// records which kinds of data were requested, not how many definitions were created.
        /// ScanAbutment is added even when neither jaw produced a definition.
        /// </summary>
        public override IList<ExtendedScanDefinition> GetScanDefinitions()
        {
            Warnings = "";

            List<ExtendedScanDefinition> scanDefinitions = new List<ExtendedScanDefinition>();
            List<ScanDataType> scanDataTypes = new List<ScanDataType>();

            // create scan abutment scan according to layout
            CreateScanAbutmentScanDefinitions(scanDefinitions);
            scanDataTypes.Add(ScanDataType.ScanAbutment);

            // check if implant reference model scan is also needed
            if (_makeImplantReferenceScan)
            {
                CreateReferenceScanDefinitions(scanDefinitions);
                scanDataTypes.Add(ScanDataType.Registration);
            }

            // set as much of the scandef as possible that is needed later on
            foreach (var def in scanDefinitions)
                def.ProjectName = WorkingCopy.ProjectName;

            // 3.0: Rename based on generator
            PostProcessScanDefinitionNaming(scanDefinitions);

            // sort implant scans to the end
            // generalized function is useful across multiple different scenarios
            if (!WorkingCopy.IsMultiDieTreatment)
            {
                // The MushBite test is passed as a flag to the shared comparer together with the
                // collected data types. Multi-die treatments keep their creation order.
                UpperThenLowerThenBothScanDefinitionComparer.Sort(scanDefinitions, scanDataTypes, WorkingCopy.AntagonistType == AntagonistType.MushBite, false);
            }

            return scanDefinitions;
        }

        /// <summary>
        /// Adds at most two Registration definitions, upper first, then lower. Each is gated by the
        /// same per-jaw flag as the scan-abutment scan. The multi-die check reads Treatment, not
        /// WorkingCopy, and returns before adding anything.
        /// </summary>
        private void CreateReferenceScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            if (Treatment.IsMultiDieTreatment)
                return;

            bool makeScan = WorkingCopy.IsSeparateScanAbutmentScanRequiredUpper;
            if (makeScan)
            {
                string outputFilenameUpper = null;
                // For example, project "P" gives ProjectPath\P-upperjaw-implantreference followed
                // by the mesh extension, whatever the scan type.
                outputFilenameUpper = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-implantreference" + DentalProjectNaming.MESH_EXT;

                // The localized numbers for the description come from all teeth in the upper jaw.
                // The definition itself receives the separate scan-abutment teeth.
                string toothNumber = ListUtils.ListAsString(IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.TeethInUpperJaw), " ");
                scanDefList.Add(IScanDefinitionGenerator.CreateScanDefinition(outputFilenameUpper, ScanType.ImplantReferenceObjectForRegistration, ScanDataType.Registration, WorkingCopy.SeparateScanAbutmentScanTeethUpper,
                    string.Format(ConfigBase.Translation["InsertModelForImplantReferenceObject"], toothNumber),
                    string.Format(ConfigBase.Translation["FileName.ImplantReferenceObject"], toothNumber), "Scan.ImplantReferenceObject", "ImplantReferenceScan"));
            }

            // The lower jaw is checked independently, so a case may yield only the upper scan,
            // only the lower scan, both or neither.
            makeScan = WorkingCopy.IsSeparateScanAbutmentScanRequiredLower;
            if (makeScan)
            {

                string outputFilenameLower = null;
                outputFilenameLower = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-implantreference" + DentalProjectNaming.MESH_EXT;

                string toothNumber = ListUtils.ListAsString(IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.TeethInLowerJaw), " ");
                scanDefList.Add(IScanDefinitionGenerator.CreateScanDefinition(outputFilenameLower, ScanType.ImplantReferenceObjectForRegistration, ScanDataType.Registration, WorkingCopy.SeparateScanAbutmentScanTeethLower,
                    string.Format(ConfigBase.Translation["InsertModelForImplantReferenceObject"], toothNumber),
                    string.Format(ConfigBase.Translation["FileName.ImplantReferenceObject"], toothNumber), "Scan.ImplantReferenceObject", "ImplantReferenceScan"));

            }
        }

        /// <summary>
        /// Tactile one-point scans, with or without the cylinder variant, store a reference or
        /// position file rather than a mesh. The implant-position flag picks which one. Every other
        /// scan type uses the mesh extension.
        /// </summary>
        private string GetExtension()
        {
            if (_scanType == ScanType.TactileScanOnePoint || _scanType == ScanType.TactileScanOnePointWithCyl)
            {
                if (_useImplantPositionInsteadOfImplantReference == false)
                {
                    return DentalProjectNaming.IMPLANT_REFERENCE_EXT;
                }
                else
                {
                    return DentalProjectNaming.IMPLANT_POSITION_EXT;
                }
            }
            else
            {
                return DentalProjectNaming.MESH_EXT;
            }
        }

        /// <summary>
        /// Returns an empty suffix for the tactile one-point variants or when implant position is
        /// used. Every other case gets "-unregistered".
        /// </summary>
        private string GetUnregisteredOrEmpty()
        {
            return _scanType == ScanType.TactileScanOnePoint || _scanType == ScanType.TactileScanOnePointWithCyl || _useImplantPositionInsteadOfImplantReference ? "" : "-unregistered";
        }

        /// <summary>
        /// Implant-position scans drop the "-markerprecise" tag. Every other scan keeps it.
        /// </summary>
        private string GetScanAbutmentMarkerOrEmpty()
        {
            return _useImplantPositionInsteadOfImplantReference ? "" : "-markerprecise";
        }

        /// <summary>
        /// Suffix order is jaw, marker, unregistered, extension. For example, a non-tactile scan
        /// without implant position gives P-upperjaw-markerprecise-unregistered plus the mesh
        /// extension. A tactile one-point scan gives P-upperjaw-markerprecise plus the implant
        /// reference extension. With implant position enabled, a tactile scan gives P-upperjaw plus
        /// the implant position extension.
        /// </summary>
        protected internal void CreateScanAbutmentScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition scanDef;

            // The multi-die branch looks only at the lower-jaw flag and lower teeth, and its file
            // name carries no jaw tag.
            if (WorkingCopy.IsMultiDieTreatment)
            {
                // Multi-die treatments
                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredLower)
                {
                    scanDef = new ExtendedScanDefinition();
                    scanDef.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + GetScanAbutmentMarkerOrEmpty() + GetUnregisteredOrEmpty() + GetExtension();
                    scanDef.Strategy = _scanType;
                    scanDef.Teeth = WorkingCopy.SeparateScanAbutmentScanTeethLower;
                    // Tooth labels are read from the new definition only after Teeth has been
                    // assigned. Each one is converted to its display die id.
                    List<String> teeth = scanDef.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();
                    var single = teeth.Count == 1;
                    scanDef.Description = string.Format(ConfigBase.Translation[single ? "InsertModelForImplantReference" : "InsertModelForImplantReference"], ListUtils.ListAsString(teeth, " "));
                    scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.ImplantReference" : "FileName.ImplantReference"], ListUtils.ListAsString(teeth, " "));
                    // The multi-die scan uses the "Scan.ScanAbutment" colour key, while
                    // restoration scans below use "Scan.ImplantPosition".
                    scanDef.ColorKeyForAll = "Scan.ScanAbutment";
                    scanDef.IsImplantPositionScan = _useImplantPositionInsteadOfImplantReference;
                    scanDef.ScanDataType = ScanDataType.ScanAbutment;
                    scanDefList.Add(scanDef);
                }
            }
            else
            {
                // Restorations
                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredUpper)
                {
                    var outputFilenameUpper = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw" + GetScanAbutmentMarkerOrEmpty() + GetUnregisteredOrEmpty() + GetExtension();
                    string toothNumber = ListUtils.ListAsString(IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.SeparateScanAbutmentScanTeethUpper), " ");
                    scanDef = IScanDefinitionGenerator.CreateScanDefinition(outputFilenameUpper, _scanType, ScanDataType.ScanAbutment, WorkingCopy.SeparateScanAbutmentScanTeethUpper,
                        string.Format(ConfigBase.Translation["InsertModelForImplantReference"], toothNumber),
                        string.Format(ConfigBase.Translation["FileName.ImplantReference"], toothNumber), "Scan.ImplantPosition", null);
                    // The factory call takes no implant-position flag, so it is set afterwards on
                    // each definition.
                    scanDef.IsImplantPositionScan = _useImplantPositionInsteadOfImplantReference;
                    scanDefList.Add(scanDef);
                }

                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredLower)
                {
                    var outputFilenameLower = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw" + GetScanAbutmentMarkerOrEmpty() + GetUnregisteredOrEmpty() + GetExtension();
                    string toothNumber = ListUtils.ListAsString(IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.SeparateScanAbutmentScanTeethLower), " ");
                    scanDef = IScanDefinitionGenerator.CreateScanDefinition(outputFilenameLower, _scanType, ScanDataType.ScanAbutment, WorkingCopy.SeparateScanAbutmentScanTeethLower,
                        string.Format(ConfigBase.Translation["InsertModelForImplantReference"], toothNumber),
                        string.Format(ConfigBase.Translation["FileName.ImplantReference"], toothNumber), "Scan.ImplantPosition", null);
                    scanDef.IsImplantPositionScan = _useImplantPositionInsteadOfImplantReference;
                    scanDefList.Add(scanDef);
                }
            }
        }
    }
}
