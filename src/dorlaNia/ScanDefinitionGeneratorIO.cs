/*
 * Builds the ordered list of scan definitions for an intraoral-scanner treatment.
 * GetScanDefinitions calls one creator per scan kind in a fixed order, and each creator appends
 * ExtendedScanDefinitions to one shared list, reading only the Treatment and application settings.
 * After that it stamps the project name on every entry, post-processes the names and, for
 * single-die treatments, sorts the list using the scan-type sequence gathered along the way.
 * Unsupported antagonist types do not throw: the antagonist creator appends an error message and
 * adds nothing for that step. Whether a scan is added and which teeth it covers come from the
 * Treatment's jaw, antagonist and separate-scan flags.
 */
using dorlaNia.Model;
using DentalConfig;
using DentalConfig.ScanManager;
using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig.ScanManager;
using DentalConfig.ScanManager;
using DentalConfig.ScanManager;
using DentalConfig.ScanManager;
using dorlaNia;
using dorlaNia.Model;
namespace dorlaNia {
    public class ScanDefinitionGeneratorIO : IScanDefinitionGenerator {
        /// <summary>
        /// Read only when choosing the desktop bite-registration path for digital-impression
        /// antagonists; every other scan is built the same whatever its value.
        /// </summary>
        private bool IsDesktopScanner;

        /// <summary>
        /// Stores the treatment that every creator method reads; nothing here checks it for null,
        /// so a null treatment fails on first use in GetScanDefinitions.
        /// </summary>
        protected internal ScanDefinitionGeneratorIO(Treatment treatment, bool IsDesktopScanner) {
            Treatment = treatment;
            this.IsDesktopScanner = IsDesktopScanner;
        }

        /// <summary>
        /// Each call builds a new list from the current Treatment, so repeated calls reflect any
        /// change made to the treatment in between.
        /// </summary>
        public override IList<ExtendedScanDefinition> GetScanDefinitions() {
            // Cleared first so that messages, such as the unsupported-antagonist error, describe
            // only this run.
            Warnings = "";
            List<ExtendedScanDefinition> allDefinedScans = new List<ExtendedScanDefinition>();

            // Records the scan-type order for the sorter, one entry per creator plus Preview at
            // the front and both Overview and Preparation for the jaw scans; the sorter receives
            // it whether or not any definition of that type was created.
            List<ScanDataType> scanTypeSequence = new List<ScanDataType>();
            scanTypeSequence.Add(ScanDataType.Preview);

            // Creators run in this order, so the unsorted list holds scan-abutment, waxup, situ,
            // gingiva, preparation, antagonist and then registration definitions.
            CreateScanAbutmentScanDefinitions(allDefinedScans);
            scanTypeSequence.Add(ScanDataType.ScanAbutment);

            CreateWaxupScanDefinitions(allDefinedScans, DisplayDieIdFromDieId);
            scanTypeSequence.Add(ScanDataType.Waxup);

            CreateSituScanDefinitions(allDefinedScans);
            scanTypeSequence.Add(ScanDataType.Situ);

            CreateGingivaScanDefinitions(allDefinedScans);
            scanTypeSequence.Add(ScanDataType.Gingiva);

            CreateIOScannerScanDefinitions(allDefinedScans);
            scanTypeSequence.Add(ScanDataType.Overview);
            scanTypeSequence.Add(ScanDataType.Preparation);

            CreateIOScannerAntagonistScanDefinitions(allDefinedScans);
            scanTypeSequence.Add(ScanDataType.Antagonist);

            // Set after all creators have run so every definition, including the registration
            // ones, carries the same project name before the names are post-processed.
            foreach (var item in allDefinedScans) {
                item.ProjectName = Treatment.ProjectName;
            }

            // Runs before sorting, so the sort sees the final names.
            PostProcessScanDefinitionNaming(allDefinedScans);

            // Multi-die treatments keep the creation order; otherwise the sorter orders by jaw and
            // scan type, and it is told whether the antagonist is a mush bite.
            if (!Treatment.IsMultiDieTreatment)
                UpperThenLowerThenBothScanDefinitionComparer.Sort(allDefinedScans, scanTypeSequence,Treatment.AntagonistType == AntagonistType.MushBite, false);

            return allDefinedScans;
        }

        /// <summary>
        /// Adds at most one preparation scan per jaw, upper first. A jaw is skipped when it has no
        /// teeth or when it is the antagonist jaw; the antagonist creator then handles it instead.
        /// </summary>
        private void CreateIOScannerScanDefinitions(List<ExtendedScanDefinition> scanDefList) {
            ExtendedScanDefinition scanDef;
            // Because this needs !IsUpperAntagonist and the antagonist upper scan needs
            // IsUpperAntagonist, the two "-upperjaw" filenames can never both be produced in one
            // run; the same holds for the lower jaw.
            if (Treatment.AnyToothInUpperJaw && !Treatment.IsUpperAntagonist) {
                scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = GetScanTypeForUpper(Treatment, ScanType.PreparationScan);

                scanDef.Teeth = Treatment.TeethInUpperJaw;
                scanDef.Description = ConfigBase.Translation["PatientScan.Upper"];
                scanDef.FileNameUserFriendly = ConfigBase.Translation["FileName.PatientScan.Upper"];
                scanDef.ScanDataType = ScanDataType.Preparation;
                scanDefList.Add(scanDef);
            }

            // Same as the upper case, but the definition is added to the list before its
            // description and type are set; it is the same object, so the list sees those values.
            if (Treatment.AnyToothInLowerJaw && !Treatment.IsLowerAntagonist) {
                scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = GetScanTypeForLower(Treatment, ScanType.PreparationScan);
                scanDef.Teeth = Treatment.TeethInLowerJaw;
                scanDefList.Add(scanDef);
                scanDef.Description = ConfigBase.Translation["PatientScan.Lower"];
                scanDef.FileNameUserFriendly = ConfigBase.Translation["FileName.PatientScan.Lower"];
                scanDef.ScanDataType = ScanDataType.Preparation;
            }
        }

        /// <summary>
        /// Adds a "-marker" mesh scan per jaw whose treatment flag asks for a separate
        /// scan-abutment scan, covering only the teeth the treatment lists for that jaw.
        /// </summary>
        private void CreateScanAbutmentScanDefinitions(List<ExtendedScanDefinition> scanDefList) {
            ExtendedScanDefinition scanDef;

            if (Treatment.IsSeparateScanAbutmentScanRequiredUpper) {
                scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw-marker" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.ScanAbutmentScan;
                scanDef.Teeth = Treatment.SeparateScanAbutmentScanTeethUpper;
                var teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                // Picks singular or plural wording; with teeth 11 and 21 the localized names are
                // joined with a space and placed in the plural template.
                bool single = teethNames.Count == 1;
                scanDef.Description = string.Format(ConfigBase.Translation[single ? "Patient.ScanAbutmentSingle" : "Patient.ScanAbutmentPlural"], ListUtils.ListAsString(teethNames, " "));
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.ScanAbutmentSingle" : "FileName.ScanAbutmentPlural"], ListUtils.ListAsString(teethNames, " "));
                scanDef.ColorKeyForAll = "PatientScan.ScanAbutment";
                scanDef.ScanDataType = ScanDataType.ScanAbutment;
                scanDefList.Add(scanDef);
            }

            if (Treatment.IsSeparateScanAbutmentScanRequiredLower) {
                scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw-marker" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.ScanAbutmentScan;
                scanDef.Teeth = Treatment.SeparateScanAbutmentScanTeethLower;
                var teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                bool single = teethNames.Count == 1;
                scanDef.Description = string.Format(ConfigBase.Translation[single ? "Patient.ScanAbutmentSingle" : "Patient.ScanAbutmentPlural"], ListUtils.ListAsString(teethNames, " "));
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.ScanAbutmentSingle" : "FileName.ScanAbutmentPlural"], ListUtils.ListAsString(teethNames, " "));
                scanDef.ColorKeyForAll = "PatientScan.ScanAbutment";
                scanDef.ScanDataType = ScanDataType.ScanAbutment;
                scanDefList.Add(scanDef);
            }
        }

        /// <summary>
        /// Adds a standard "-gingiva" scan per jaw when the treatment asks for a separate gingiva
        /// scan; the description is fixed per jaw and only the file name includes the tooth names.
        /// </summary>
        private void CreateGingivaScanDefinitions(List<ExtendedScanDefinition> scanDefList) {
            ExtendedScanDefinition scanDef;

            IList<string> teethNames = new List<string>();
            if (Treatment.IsSeparateGingivaScanRequiredUpper) {
                scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw-gingiva" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.StandardScan;
                scanDef.Teeth = Treatment.SeparateGingivaScanTeethUpper;
                teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                bool single = teethNames.Count == 1;
                scanDef.Description = ConfigBase.Translation["PatientGingiva.Upper"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.GingivaScan.Upper"], ListUtils.ListAsString(teethNames, " "));
                scanDef.ColorKeyForAll = "PatientScan.Gingiva";
                scanDef.ScanDataType = ScanDataType.Gingiva;
                scanDefList.Add(scanDef);
            }

            if (Treatment.IsSeparateGingivaScanRequiredLower) {
                scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw-gingiva" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.StandardScan;
                scanDef.Teeth = Treatment.SeparateGingivaScanTeethLower;
                scanDef.ColorKeyForAll = "PatientScan.Gingiva";
                teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                bool single = teethNames.Count == 1;
                scanDef.Description = ConfigBase.Translation["PatientGingiva.Lower"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.GingivaScan.Lower"], ListUtils.ListAsString(teethNames, " "));
                scanDef.ScanDataType = ScanDataType.Gingiva;
                scanDefList.Add(scanDef);
            }
        }

        /// <summary>
        /// Adds the antagonist jaw scans and, when teeth are in both jaws, the bite-registration
        /// scans. Only RegisteredJaws, MushBite and DigitalImpressionScan are accepted.
        /// </summary>
        private void CreateIOScannerAntagonistScanDefinitions(List<ExtendedScanDefinition> scanDefList) {
            // Any other antagonist type adds an error through AppendError and returns, so the run
            // yields no antagonist or registration definitions and no exception.
            if (Treatment.AntagonistType != AntagonistType.RegisteredJaws && Treatment.AntagonistType != AntagonistType.MushBite && Treatment.AntagonistType != AntagonistType.DigitalImpressionScan) {
                AppendError(ConfigBase.Translation.StringFormat("AntagonistNotSupported", IScanDefinitionGenerator.TranslateAntagonist(Treatment.AntagonistType)));
                return;
            }

            // Both flags are checked on their own, so one, both or neither antagonist jaw scan can
            // be added.
            bool isUpper = Treatment.IsUpperAntagonist;
            bool isLower = Treatment.IsLowerAntagonist;


            ExtendedScanDefinition scanDef = null;
            IList<string> teethNames = new List<string>();
            // The antagonist jaw scan covers all teeth of that jaw and uses the plain "-upperjaw"
            // mesh name.
            if (isUpper) {
                scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.StandardScan;
                scanDef.Teeth = Treatment.TeethInUpperJaw;
                teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                bool single = teethNames.Count == 1;
                scanDef.Description = ConfigBase.Translation["PatientAntagonist.Upper"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PatientAntagonistScan.Upper"], ListUtils.ListAsString(teethNames, " "));
                scanDef.ScanDataType = ScanDataType.Antagonist;
                scanDefList.Add(scanDef);
            }

            if (isLower) {
                scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.StandardScan;
                scanDef.Teeth = Treatment.TeethInLowerJaw;
                teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                bool single = teethNames.Count == 1;
                scanDef.Description = ConfigBase.Translation["PatientAntagonist.Lower"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PatientAntagonistScan.Lower"], ListUtils.ListAsString(teethNames, " "));
                scanDef.ScanDataType = ScanDataType.Antagonist;
                scanDefList.Add(scanDef);
            }

            // MushBite gets only the antagonist jaw scans; registration scans are added for the
            // other two types, and only when teeth lie in both jaws.
            if (Treatment.AntagonistType == AntagonistType.RegisteredJaws || Treatment.AntagonistType == AntagonistType.DigitalImpressionScan) {
                if (Treatment.TeethInBothJaws) {

                    // The desktop path needs all three: a digital-impression antagonist, a desktop
                    // scanner and the special bite-registration setting; in every other case the
                    // vestibular scan in the else branch is used.
                    if (Treatment.AntagonistType == AntagonistType.DigitalImpressionScan && IsDesktopScanner && ConfigBase.ApplicationSettings.ScanManagerDigitalImpressionDesktopSpecialBiteRegistration) {
                        scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-biteregister-unregistered" + DentalProjectNaming.POINT_CLOUD_EXT };
                        scanDef.Strategy = ScanType.DesktopDigitalImpressionBiteRegistrationScan;
                        // Union joins lower and upper teeth into one list and drops duplicates by
                        // the Tooth type's equality.
                        scanDef.Teeth = Treatment.TeethInLowerJaw.Union(Treatment.TeethInUpperJaw).ToList();
                        teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                        bool single = teethNames.Count == 1;
                        scanDef.Description = ConfigBase.Translation["DesktopDigitalImpressionBiteRegistrationScan.ScanDescription"];
                        scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.DesktopDigitalImpressionBiteRegistrationScan"], ListUtils.ListAsString(teethNames, " "));
                        scanDef.ColorKeyForAll = "Scan.DesktopDigitalImpressionBiteRegistrationScan";
                        scanDef.UserScanHelpImageString = "DesktopDigitalImpressionBiteRegistrationScan";
                        scanDef.StoreAsPointCloud = true;
                        scanDef.IsImpressionScan = true;
                        scanDef.ScanDataType = ScanDataType.Registration;
                        scanDefList.Add(scanDef);
                        // Extra bite-registration scans are added only when the setting asks for
                        // more than zero of them.
                        if (Treatment.AntagonistType == AntagonistType.DigitalImpressionScan && IsDesktopScanner && ConfigBase.ApplicationSettings.ScanManagerDigitalImpressionDesktopBiteRegistrationAdditionalScans > 0) {
                            // The count is capped at two. Setting 1 gives one scan over both jaws;
                            // setting 2 or more gives two, lower jaw on the first pass (j = 0) and
                            // upper jaw on the second.
                            for (int i = Math.Min(ConfigBase.ApplicationSettings.ScanManagerDigitalImpressionDesktopBiteRegistrationAdditionalScans, 2), j=0; j<i; j++) {
                                // With i equal to 1 the loop runs only for j = 0, so this branch
                                // builds the single combined extra scan.
                                if (i == 1) {
                                    scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-extrabiteregister-unregistered" + DentalProjectNaming.POINT_CLOUD_EXT };
                                    if (j!=0)continue;
                                    scanDef.Teeth = Treatment.TeethInLowerJaw.Union(Treatment.TeethInUpperJaw).ToList();
                                } else {
                                    // With two extra scans, the pass number picks the jaw and its
                                    // filename suffix.
                                    if (j==0) {
                                    scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw-extrabiteregister-unregistered" + DentalProjectNaming.POINT_CLOUD_EXT };                                    
                                    scanDef.Teeth = Treatment.TeethInLowerJaw;
                                    } else {
                                    scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw-extrabiteregister-unregistered" + DentalProjectNaming.POINT_CLOUD_EXT };
                                    scanDef.Teeth = Treatment.TeethInUpperJaw;
                                    }

                                }
                                // Settings shared by every extra scan are applied after the
                                // jaw-specific filename and teeth, and each is stored as a
                                // point-cloud impression registration scan.
                                scanDef.Strategy = ScanType.ExtraBiteRegistrationScan;
                                teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                                scanDef.Description = ConfigBase.Translation["DesktopDigitalImpressionExtraBiteRegistration.ScanDescription"];
                                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.DesktopDigitalImpressionExtraBiteRegistrationScan"], ListUtils.ListAsString(teethNames, " "));
                                scanDef.ColorKeyForAll = "Scan.ExtraBiteRegistration";
                                scanDef.UserScanHelpImageString = "DesktopDigitalImpressionExtraBiteRegistrationScan";
                                scanDef.StoreAsPointCloud = true;
                                scanDef.IsImpressionScan = true;
                                scanDef.ScanDataType = ScanDataType.Registration;
                                scanDefList.Add(scanDef);
                            }
                        }
                    } else {
                        // Default registration for these antagonist types: one vestibular
                        // point-cloud scan covering the teeth of both jaws.
                        scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-biteregister" + DentalProjectNaming.POINT_CLOUD_EXT };
                        scanDef.Strategy = ScanType.VestibularRegistrationScan;
                        scanDef.Teeth = Treatment.TeethInLowerJaw.Union(Treatment.TeethInUpperJaw).ToList();
                        teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                        bool single = teethNames.Count == 1;
                        scanDef.Description = ConfigBase.Translation["VestibularScan"];
                        scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.VestibularScan"], ListUtils.ListAsString(teethNames, " "));
                        scanDef.ColorKeyForAll = "Scan.VestibularScan";
                        scanDef.UserScanHelpImageString = "VestibularScan";
                        scanDef.StoreAsPointCloud = true;
                        scanDef.ScanDataType = ScanDataType.Registration;
                        scanDefList.Add(scanDef);
                    }

                }
            }
        }

        /// <summary>
        /// Adds a standard "-situ" scan per jaw when IsSituScanRequired says so, with the teeth
        /// chosen by GetTeethForSitu under the same setting.
        /// </summary>
        private void CreateSituScanDefinitions(List<ExtendedScanDefinition> scanDefList) {
            ExtendedScanDefinition scanDef;

            IList<string> teethNames = new List<string>();
            if (IsSituScanRequired(Treatment, true)) {
                scanDef = new ExtendedScanDefinition { OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw-situ" + DentalProjectNaming.MESH_EXT };
                scanDef.Strategy = ScanType.StandardScan;
                scanDef.Teeth = GetTeethForSitu(Treatment, true);
                teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                bool single = teethNames.Count == 1;
                scanDef.Description = ConfigBase.Translation["PatientSitu.Upper"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Upper"], ListUtils.ListAsString(teethNames, " "));
                scanDef.ColorKeyForAll = "Scan.Situ";
                scanDef.ScanDataType = ScanDataType.Situ;
                scanDefList.Add(scanDef);
            }

            if (IsSituScanRequired(Treatment, false)) {
                // Strategy is set in the initializer here rather than on its own line; the result
                // matches the upper case.
                scanDef = new ExtendedScanDefinition { Strategy = ScanType.StandardScan, OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw-situ" + DentalProjectNaming.MESH_EXT };
                scanDef.Teeth = GetTeethForSitu(Treatment, false);
                teethNames = GetTeethNumberLocalized(scanDef.Teeth);
                bool single = teethNames.Count == 1;
                scanDef.Description = ConfigBase.Translation["PatientSitu.Lower"];
                scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Upper"], ListUtils.ListAsString(teethNames, " "));//lower is made on purpose  without lower
                scanDef.ScanDataType = ScanDataType.Situ;
                scanDef.ColorKeyForAll = "Scan.Situ";
                scanDefList.Add(scanDef);
            }
        }

        /// <summary>
        /// Holds the two preparation types, Healthy and Antagonist, that do not call for a situ
        /// scan by themselves; situPredicate names the same two types directly.
        /// </summary>
        private readonly static List<PreparationTypes> prepsNotRequiringSitu = new List<PreparationTypes> { PreparationTypes.Healthy, PreparationTypes.Antagonist };
        /// <summary>
        /// A tooth needs a situ scan when it is actually prepared, or when it is flagged for one.
        /// For example, a Healthy tooth with SituScan set passes, and an Antagonist tooth without
        /// the flag does not.
        /// </summary>
        private static readonly Func<Tooth, bool> situPredicate = t => (t.PreparationType != PreparationTypes.Antagonist && t.PreparationType != PreparationTypes.Healthy) || t.SituScan;

        /// <summary>
        /// The bool picks the jaw: true for upper, false for lower.
        /// </summary>
        private static bool IsSituScanRequired(Treatment treatment, bool true_if_upper_false_if_lower) {

            // When situ scans are enforced, the decision comes from the jaw's teeth and not from
            // the treatment's separate-situ flags.
            if (ConfigBase.ApplicationSettings.IntraoralScannerEnforceSituScan) {
                var teethInJaw = true_if_upper_false_if_lower ? treatment.TeethInUpperJaw : treatment.TeethInLowerJaw;
                // A null or empty jaw never requires a situ scan.
                if (teethInJaw == null || teethInJaw.Count == 0) return false;
                return teethInJaw.Any(situPredicate);
            } else {
                // Without enforcement, the treatment's own per-jaw flag decides.
                return true_if_upper_false_if_lower ? treatment.IsSeparateSituScanRequiredUpper : treatment.IsSeparateSituScanRequiredLower;
            }

        }

        /// <summary>
        /// Uses the same setting and predicate as IsSituScanRequired, so in enforced mode a jaw
        /// that needs a situ scan always yields at least one tooth here.
        /// </summary>
        private static IList<Tooth> GetTeethForSitu(Treatment treatment, bool true_if_upper_false_if_lower) {
            if (ConfigBase.ApplicationSettings.IntraoralScannerEnforceSituScan) {
                var teethInJaw = true_if_upper_false_if_lower ? treatment.TeethInUpperJaw : treatment.TeethInLowerJaw;
                // Returns an empty list rather than null for a jaw without teeth.
                if (teethInJaw == null || teethInJaw.Count == 0) return new List<Tooth>();
                return teethInJaw.Where(situPredicate).ToList();
            } else {
                return true_if_upper_false_if_lower ? treatment.SeparateSituScanTeethUpper : treatment.SeparateSituScanTeethLower;
            }
        }

    }

}
