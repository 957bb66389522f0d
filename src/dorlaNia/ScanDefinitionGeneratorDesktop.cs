/*
 * Builds the list of scan definitions that a desktop scanner session works through for one dental
 * treatment. Each entry carries an output file name, a scan strategy, its teeth, translated
 * instructions and a data type. GetScanDefinitions calls the Create methods in a fixed order, each
 * appending to one shared list, and records the order of scan types for the final sort. It then
 * stamps the project name and antagonist on every entry, rewrites prep-scan file names and origins
 * in PostProcessScanDefinitionNaming, sorts by jaw and tags transfer-plate scans. Preparation
 * teeth are grouped per tooth, per multi-die plate of DieCount dies, or by walking tooth blocks so
 * that adjacent crowns and inlays land in different scans. All options come from one settings
 * object, and GetScanDefinitions may switch two of its flags off for single-tooth cases.
 */
using DentalConfig;
using DentalConfig.ScanManager;
using static DentalConfig.ScanManager.DentalProjectNaming;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dorlaNia.Model;

namespace dorlaNia
{
    /// <summary>
    /// Each call to GetScanDefinitions builds a fresh list, but any settings flags changed during a
    /// call stay changed on this instance.
    /// </summary>
    public class ScanDefinitionGeneratorDesktop : IScanDefinitionGenerator
    {
        /// <summary>
        /// Holds the options read by every Create method; it is the same settings object the caller
        /// handed to the constructor, and GetScanDefinitions writes two flags on it.
        /// </summary>
        private ScanDefinitionGeneratorSettingsDesktop _settings;

        /// <summary>
        /// Cache for the fixed full-jaw tooth list; it stays null until UpperJawTeeth is first read
        /// and is reused afterwards.
        /// </summary>
        private List<Tooth> _UpperJawTeeth;
        /// <summary>
        /// Cache for the fixed lower full-jaw tooth list, filled on the first read of
        /// LowerJawTeeth.
        /// </summary>
        private List<Tooth> _LowerJawTeeth;

      
        /// <summary>
        /// Static, so one list is shared by every instance. Null means every antagonist type is
        /// accepted; otherwise CreateAntagonistScanDefinitions rejects types not in the list with
        /// an error and adds no antagonist scans.
        /// </summary>
        public static List<AntagonistType> AllowedAntagonistTypes { get; set; }

        /// <summary>
        /// Wraps the arguments in a new settings object and defers to the settings constructor;
        /// every other setting keeps the settings class's own default.
        /// </summary>
        protected internal ScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported, bool separateScanForPontic) : this(new ScanDefinitionGeneratorSettingsDesktop()
        {
            Treatment = treatment, 
            OverviewScanSupported = overviewScanSupported, 
            SeparateScanForPontic = separateScanForPontic
        })
        {
        }

        /// <summary>
        /// Like the three-argument form, but also passes a converter that ends up in DieIdConverter
        /// and is used to turn die ids into display ids for multi-die labels.
        /// </summary>
        protected internal ScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported, bool separateScanForPontic, IDieIdToDieDisplayIdConverter converter) : this(new ScanDefinitionGeneratorSettingsDesktop()
        {
            Treatment = treatment,
            OverviewScanSupported = overviewScanSupported,
            SeparateScanForPontic = separateScanForPontic,
            DieIdConverter = converter
        })
        {
        }

        /// <summary>
        /// Adds the per-unit marker flag, which makes single-tooth preparation files end in
        /// "-extrajawscan" and marks them as a single die in the centre, unless GetScanDefinitions
        /// turns the flag off.
        /// </summary>
        protected internal ScanDefinitionGeneratorDesktop(Treatment treatment, bool overviewScanSupported, bool separateScanForPontic, bool useExtraJawScanMarkerForScanPerUnit, IDieIdToDieDisplayIdConverter converter) : this(new ScanDefinitionGeneratorSettingsDesktop()
        {
            Treatment = treatment,
            OverviewScanSupported = overviewScanSupported,
            SeparateScanForPontic = separateScanForPontic,
            UseExtraJawScanMarkerForScanPerUnit = useExtraJawScanMarkerForScanPerUnit,
            DieIdConverter = converter
        })
        {
        }

        private PreparationTypes[] PrepTypes2SeparateTeeth = { PreparationTypes.Crown, PreparationTypes.Inlay, PreparationTypes.Missing };

        /// <summary>
        /// Every other constructor ends here; the settings object is kept, and its converter and
        /// treatment are handed to the inherited DieIdConverter and Treatment members.
        /// </summary>
        protected internal ScanDefinitionGeneratorDesktop(ScanDefinitionGeneratorSettingsDesktop settings)
        {
            // A null settings object stops construction with a translated message, so no later
            // code has to guard _settings.
            if (settings == null)
                throw new NullReferenceException(ConfigBase.Translation["ScanManager.ScanDefinitionGeneratorDesktop.Null"]);
            _settings = settings;
            DieIdConverter = settings.DieIdConverter;
            Treatment = settings.Treatment;
        }

        /// <summary>
        /// Returns the finished list. An unsupported antagonist only appends an error, and the rest
        /// of the list is still built.
        /// </summary>
        public override IList<ExtendedScanDefinition> GetScanDefinitions()
        {
            // Cleared on every call, so warnings from an earlier run do not carry over.
            Warnings = "";

            List<ExtendedScanDefinition> scanDefList = new List<ExtendedScanDefinition>();
            // This order list is passed to the sorter at the end. A type is added even when its
            // Create method produced nothing, so the list records sequence, not presence.
            List<ScanDataType> requestedScanTypes = new List<ScanDataType>();
            // Set from the articulator-jig check before any definitions are built.
            VestibularScanIsRegistered = IsRealArticulatorScan;

            // A single tooth that needs its own prep scan is scanned as a plain unit: the marker
            // suffix and multi-die plate grouping are switched off on the settings object, and
            // this stays in effect for later calls on the same instance.
            if (WorkingCopy.Teeth != null && WorkingCopy.Teeth.Count == 1 && IsToothScanRequired(WorkingCopy.Teeth[0]))
            { // Do not generate extrajaw scan for single die!
                _settings.UseExtraJawScanMarkerForScanPerUnit = false;
                _settings.ScanPrepsOnMultiDie = false;
            }

            // Preview is listed first in the sort order even though no preview definition is built
            // in this method.
            requestedScanTypes.Add(ScanDataType.Preview);

            CreateScanAbutmentScanDefinitions(scanDefList);
            requestedScanTypes.Add(ScanDataType.ScanAbutment);

            CreateWaxupScanDefinitions(scanDefList, DisplayDieIdFromDieId);
            requestedScanTypes.Add(ScanDataType.Waxup);

            CreateSituScanDefinitions(scanDefList); 
            requestedScanTypes.Add(ScanDataType.Situ);

            // The overview is built here, before gingiva, only when PrepScanImmediateAfterOverview
            // is off; the block after the antagonist step handles the opposite setting, so only
            // one of the two can run. Example: teeth [crown 11] give Count 1 with a required scan,
            // so there is no overview; [crown 11, healthy 12] give Count 2, so an overview is
            // built.
            if (_settings.OverviewScanSupported && !WorkingCopy.IsMultiDieTreatment && !ConfigBase.ApplicationSettings.PrepScanImmediateAfterOverview && ((WorkingCopy.Teeth.Count == 1 && !IsToothScanRequired(WorkingCopy.Teeth[0])) || WorkingCopy.Teeth.Count > 1))
            {
                //overview is possible in single die cases only if we have multiple teeth also requested
                CreateOverviewModelScanDefinitions(scanDefList);
                // For this setting, Overview is recorded ahead of Gingiva in the sort order.
                requestedScanTypes.Add(ScanDataType.Overview);
            }

            CreateGingivaScanDefinitions(scanDefList);
            requestedScanTypes.Add(ScanDataType.Gingiva);

            CreateAntagonistScanDefinitions(scanDefList);
            requestedScanTypes.Add(ScanDataType.Antagonist);

            // Mirrors the earlier overview block for PrepScanImmediateAfterOverview on, so
            // Overview is recorded after Antagonist and directly before Preparation.
            if (_settings.OverviewScanSupported && !WorkingCopy.IsMultiDieTreatment && ConfigBase.ApplicationSettings.PrepScanImmediateAfterOverview && ((WorkingCopy.Teeth.Count == 1 && !IsToothScanRequired(WorkingCopy.Teeth[0])) || WorkingCopy.Teeth.Count > 1))
            {
                //overview is possible in single die cases only if we have multiple teeth also requested
                CreateOverviewModelScanDefinitions(scanDefList);

                requestedScanTypes.Add(ScanDataType.Overview);
            }

            // A multi-die treatment gets one combined preparation definition and no per-jaw prep
            // scans, no pontic scans and no Preparation entry in the order list.
            if (WorkingCopy.IsMultiDieTreatment)
            { 
                scanDefList.Add(GetScanDefinitionForMultiDieTreatment());
            }
            else
            { 
                // The prep grouping mode is chosen in this priority: dies on a multi-die plate,
                // then one scan per tooth, then the optimized grouping per jaw.
                if (_settings.ScanPrepsOnMultiDie)
                {
                    CreatePreparationScanDefinitionsForMultiDie(scanDefList);
                }
                else if (_settings.UseScanPerUnit)
                {
                    CreatePreparationScanDefinitions(scanDefList);
                }
                else
                {
                    CreatePreparationScanDefinitionsOptimized(scanDefList);
                }
                // Recorded whichever of the three prep modes ran.
                requestedScanTypes.Add(ScanDataType.Preparation);

                // Pontic definitions follow the prep definitions and exist only for non-multi-die
                // cases.
                if (_settings.SeparateScanForPontic)
                {
                    CreatePonticScanDefinitions(scanDefList);
                }
            }

            // Added for every treatment kind when the treatment asks for it, but never recorded in
            // requestedScanTypes.
            CreateAestheticPlateScanDefinitions(scanDefList);

            // CreateBothSideWaxupScanDefinitions checks this flag again itself; the guard here
            // also keeps WaxupBothWay out of the order list when the flag is off.
            if (_settings.ScanWaxupFromBothWay)
            {
                CreateBothSideWaxupScanDefinitions(scanDefList, DisplayDieIdFromDieId);
                requestedScanTypes.Add(ScanDataType.WaxupBothWay);
            }

            // Applied to every definition, including those produced by the implant-only generator,
            // so these two values are the same across the whole result.
            foreach (ExtendedScanDefinition sd in scanDefList)
            {
                //Fix projectname
                sd.ProjectName = WorkingCopy.ProjectName;
                // Uses Treatment's antagonist type, not the local override chosen in
                // CreateAntagonistScanDefinitions.
                sd.Antagonist = Treatment.AntagonistType;
            }

            // Runs after project names are set and before sorting; it selects scans by strategy
            // and jaw, not by list position.
            PostProcessScanDefinitionNaming(scanDefList);

            // Multi-die lists keep their generation order. Otherwise the sorter gets the requested
            // order, whether the antagonist is a mush bite, and a request to put multi-tooth scans
            // first.
            if (!WorkingCopy.IsMultiDieTreatment)
                UpperThenLowerThenBothScanDefinitionComparer.Sort(scanDefList, requestedScanTypes, WorkingCopy.AntagonistType == AntagonistType.MushBite, putMultiTeethInFront: true);

            // Applies when the articulator counts as registered jaws and no vestibular scan is
            // wanted. Single-jaw definitions that are not multi-die plates, not single centred
            // dies and not MultidieScan then get the transfer-frame help image and the
            // transfer-plate flag. A null IsSingleDieInCenter counts as false.
            if (UseTransferPlateForArti && !_settings.VestibularScanRequiredWhenArticulatorIsTreatedAsRegisteredJaws)
            {
                foreach (ExtendedScanDefinition sd in scanDefList)
                {
                    if (!sd.EnforceMultiDiePlate && (!sd.IsSingleDieInCenter.GetValueOrDefault()) && !sd.TeethInBothJaws && sd.Strategy != ScanType.MultidieScan)
                    {
                        // The help-image key is chosen per scanner name.
                        sd.UserScanHelpImageString = GetScannerSpecificIconKeyword("ArticulatorTransferFrame", _settings.ScannerName);
                        sd.CombineScanHelpImageWithTeeth = true;
                        sd.ScanOnTransferPlate = true;
                    }
                }
            }

            // Overview scans limited to lower teeth get the transfer-plate flag set to the current
            // transfer-plate state, which can also reset it to false.
            if (_settings.ScannerRequiresInfoOnUseTransferPlateWithLowerJawScans)
            {
                foreach (ExtendedScanDefinition sd in scanDefList)
                {
                    if (sd.Strategy == ScanType.OverviewScan && sd.OnlyLowerTeeth)
                    {
                        sd.ScanOnTransferPlate = UseTransferPlateForArti;
                    }
                }
            }

            return scanDefList;
        }

        /// <summary>
        /// Extends the base naming. Prep scans in a jaw without an overview scan switch to their
        /// registered raw file name and registered origin, and the optimized mode can further force
        /// registered or preregistered naming.
        /// </summary>
        protected override void PostProcessScanDefinitionNaming(List<ExtendedScanDefinition> scanDefList)
        {
            // The base naming runs first, so the rules below work on its results.
            base.PostProcessScanDefinitionNaming(scanDefList);

            // If there are combined preparation-overview scans e.g. for Upper jaw, the preparation scan should get the 'registered' naming for easier identification as the outputfiles from both scans are equal.

            var prepFiles = scanDefList.Where(sd => sd.Strategy == ScanType.PreparationScan);

            bool separateDieScan = !WorkingCopy.TeethInBothJaws && prepFiles.Count() == 1 && prepFiles.First().Teeth.Count == 1;

            // Splits prep scans by their upper-only flag; key false covers every prep scan not
            // flagged as upper-only.
            var groupsWithMarker = prepFiles.GroupBy(sd => sd.OnlyUpperTeeth)
                                            .Select(g => new { IsUpper = g.Key, ScanDefinitions = g.ToList() });
            // Overview scans are grouped by the same key, so a prep group matches an overview
            // group through an equal IsUpper.
            var overviewScanFiles = scanDefList.Where(sd => sd.Strategy == ScanType.OverviewScan)
                                               .GroupBy(sd => sd.OnlyUpperTeeth).Select(g => new { IsUpper = g.Key, ScanDefinitions = g.ToList() });
            foreach (var prepInJawGroup in groupsWithMarker)
            {
                // Example: an upper prep scan and only a lower overview. The upper group (key
                // true) finds no overview with key true, so its files take the registered raw
                // name.
                if (!overviewScanFiles.Any(g => g.IsUpper == prepInJawGroup.IsUpper))
                {
                    // Preps in this jaw are scanned without overview scan - use registered raw scan data
                    prepInJawGroup.ScanDefinitions
                                  .ForEach(sd =>
                                  {
                                      sd.OutputFilename = sd.OutputFilenameRegisteredRaw;
                                      sd.ForcedOrigin = Origin.Registered;
                                  });
                }
            }

            // In a multidie preps, overview, gingiva and antagonist scan are scanned in one mesh. If more than one jaw is in the scan,
            // a transfer plate is used to correlate upper and lower jaw. In this case arti and scantool registration are brocken as overview uses unregistered raw data.
            // To fix this, a 'selfmade' marker is added to the preparation scan definitions, which forces the artificial overview origin for registration, overriding the details of the scanner
            if (!WorkingCopy.IsMultiDieTreatment && !_settings.ScanPrepsOnMultiDie && !_settings.UseScanPerUnit)
            {
                // In optimized mode with forced markers, the marker text is first stripped from
                // prep scans in jaws without an overview; then every prep scan, in both jaws, gets
                // the registered raw file name and registered origin.
                if (_settings.ForceExtraJawScanMarkerForOptimizedPreparations)
                {
                    // used when preps have no own jaw-markers (optimized scans)
                    foreach (var prepInJawGroup in groupsWithMarker)
                    {
                        if (!overviewScanFiles.Any(g => g.IsUpper == prepInJawGroup.IsUpper))
                        {
                            prepInJawGroup.ScanDefinitions
                                          .ForEach(sd =>
                                          {
                                              // Removes every "-extrajawscan" occurrence from the
                                              // name, for example "case-11-13-extrajawscan"
                                              // becomes "case-11-13".
                                              sd.OutputFilename = sd.OutputFilename.Replace(string.Format("-{0}", "extrajawscan"), "");
                                          });
                        }
                    }
                    // Runs for every prep scan, whether or not its jaw has an overview.
                    foreach (var sd in prepFiles)
                    {
                        sd.OutputFilename = sd.OutputFilenameRegisteredRaw;
                        sd.ForcedOrigin = Origin.Registered;
                    }
                }
                else if (UseTransferPlateForArti && _settings.EnforcePreRegisteredRegistrationMarkerForPreparations)
                {
                    // Queries the list afresh and selects the same set as prepFiles.
                    foreach (ExtendedScanDefinition sd in scanDefList.Where(sd => sd.Strategy == ScanType.PreparationScan))
                    {
                        sd.OutputFilename = sd.OutputFilenamePreregisteredRaw;
                        sd.ForcedOrigin = Origin.Preregistered;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one extra wax-up scan per jaw whose treatment marks a separate wax-up scan as
        /// needed; multi-die treatments get none. Example: project "case" in path P gives
        /// P\case-upperjaw-extrawaxupscan plus the mesh extension for the upper jaw.
        /// </summary>
        protected void CreateBothSideWaxupScanDefinitions(List<ExtendedScanDefinition> scanDefList, Func<int, string> DisplayDieIdFromDieId)
        {
            if (!WorkingCopy.IsMultiDieTreatment && _settings.ScanWaxupFromBothWay)
            {
                ExtendedScanDefinition resScanDef;

                // The upper and lower blocks differ only in file name and tooth list. The
                // description and file label list the localized tooth numbers, separated by
                // spaces.
                if (WorkingCopy.IsSeparateWaxUpScanRequiredUpper)
                {
                    // The file name is built by plain concatenation with a backslash separator.
                    resScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-extrawaxupscan" + MESH_EXT };
                    resScanDef.Strategy = ScanType.StandardScan;
                    resScanDef.Teeth = WorkingCopy.SeparateWaxUpScanTeethUpper;
                    IList<string> teethLoc = GetTeethNumberLocalized(WorkingCopy.SeparateWaxUpScanTeethUpper);
                    resScanDef.Description = string.Format(ConfigBase.Translation["InsertWaxupHolder"], ListUtils.ListAsString(teethLoc, " "));
                    resScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.WaxupHolder"], ListUtils.ListAsString(teethLoc, " "));
                    resScanDef.ColorKeyForAll = "Scan.Waxup";
                    // WaxupBothWay matches the entry GetScanDefinitions adds to the order list, so
                    // the sorter can place these scans.
                    resScanDef.ScanDataType = ScanDataType.WaxupBothWay;
                    scanDefList.Add(resScanDef);
                }

                if (WorkingCopy.IsSeparateWaxUpScanRequiredLower)
                {
                    resScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-extrawaxupscan" + MESH_EXT };
                    resScanDef.Strategy = ScanType.StandardScan;
                    resScanDef.Teeth = WorkingCopy.SeparateWaxUpScanTeethLower;
                    IList<string> teethLoc = GetTeethNumberLocalized(WorkingCopy.SeparateWaxUpScanTeethLower);
                    resScanDef.Description = string.Format(ConfigBase.Translation["InsertWaxupHolder"], ListUtils.ListAsString(teethLoc, " "));
                    resScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.WaxupHolder"], ListUtils.ListAsString(teethLoc, " "));
                    resScanDef.ColorKeyForAll = "Scan.Waxup";
                    resScanDef.ScanDataType = ScanDataType.WaxupBothWay;
                    scanDefList.Add(resScanDef);
                }
            }
        }

        /// <summary>
        /// Builds one point-cloud preview per jaw that has teeth and is not the antagonist. The
        /// tooth list is the fixed full-jaw list, not the treatment's teeth, and no output file
        /// name is set.
        /// </summary>
        private void DoAddPreviewScanForJawWithPreparation(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition resScanDef = null;
            if (Treatment.AnyToothInUpperJaw == true && !Treatment.IsUpperAntagonist)
            {
                resScanDef = new ExtendedScanDefinition();
                resScanDef.Strategy = ScanType.PreviewScan;
                resScanDef.FileNameUserFriendly = ConfigBase.Translation["FileName.PreviewScan"];
                resScanDef.Description = ConfigBase.Translation["InserUpperModel"];
                resScanDef.Teeth = UpperJawTeeth;
                resScanDef.ColorKeyForAll = "Scan.Preview";
                resScanDef.StoreAsPointCloud = true;
                resScanDef.UserScanHelpImageString = "RegionOfInterestIcon";
                resScanDef.ScanDataType = ScanDataType.Preview;

                // With per-unit markers these previews are explicitly marked as not a single
                // centred die; otherwise the value stays unset.
                if (_settings.UseExtraJawScanMarkerForScanPerUnit)
                    resScanDef.IsSingleDieInCenter = false;

                scanDefList.Add(resScanDef);
            }
            // The same checks apply to the lower jaw; when both jaws qualify, two previews are
            // added, upper first.
            if (Treatment.AnyToothInLowerJaw == true && !Treatment.IsLowerAntagonist)
            {
                resScanDef = new ExtendedScanDefinition();
                resScanDef.Strategy = ScanType.PreviewScan;
                resScanDef.FileNameUserFriendly = ConfigBase.Translation["FileName.PreviewScan"];
                resScanDef.Description = ConfigBase.Translation["InserLowerModel"];
                resScanDef.Teeth = LowerJawTeeth;
                resScanDef.ColorKeyForAll = "Scan.Preview";
                resScanDef.ScanDataType = ScanDataType.Preview;
                resScanDef.UserScanHelpImageString = "RegionOfInterestIcon";
                resScanDef.StoreAsPointCloud = true;

                if (_settings.UseExtraJawScanMarkerForScanPerUnit)
                    resScanDef.IsSingleDieInCenter = false;

                scanDefList.Add(resScanDef);
            }
        }

        /// <summary>
        /// One preview over all working-copy teeth regardless of jaw, labelled with the upper-model
        /// instruction.
        /// </summary>
        private void DoAddPreviewScanForMultidie(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition resScanDef = null;
            resScanDef = new ExtendedScanDefinition();
            resScanDef.Strategy = ScanType.PreviewScan;
            resScanDef.FileNameUserFriendly = ConfigBase.Translation["FileName.PreviewScan"];
            resScanDef.Description = ConfigBase.Translation["InserUpperModel"];
            resScanDef.Teeth = WorkingCopy.Teeth;
            resScanDef.ColorKeyForAll = "Scan.Preview";
            resScanDef.StoreAsPointCloud = true;
            resScanDef.UserScanHelpImageString = "RegionOfInterestIcon";
            resScanDef.ScanDataType = ScanDataType.Preview;

            scanDefList.Add(resScanDef);
        }

        /// <summary>
        /// Built once as 11 to 18, then 28 down to 21, giving 16 teeth in the order 11, 12, …, 18,
        /// 28, 27, …, 21. Every caller gets the same list object.
        /// </summary>
        private List<Tooth> UpperJawTeeth
        {
            get
            {
                if (_UpperJawTeeth == null)
                {
                    _UpperJawTeeth = new List<Tooth>();
                    for (int i = 1; i < 9; i++)
                    {
                        // The first loop adds 11 to 18, since i runs from 1 to 8.
                        _UpperJawTeeth.Add(new Tooth() { Number = 10 + i });
                    }
                    for (int i = 8; i > 0; i--)
                    {
                        _UpperJawTeeth.Add(new Tooth() { Number = 20 + i });
                    }
                }

                return _UpperJawTeeth;
            }
        }

        /// <summary>
        /// Built once as 38 down to 31, then 41 to 48, mirroring the upper list: 16 teeth, shared
        /// by all callers.
        /// </summary>
        private List<Tooth> LowerJawTeeth
        {
            get
            {
                if (_LowerJawTeeth == null)
                {
                    _LowerJawTeeth = new List<Tooth>();
                    for (int i = 8; i > 0; i--)
                    {
                        _LowerJawTeeth.Add(new Tooth() { Number = 30 + i });
                    }
                    for (int i = 1; i < 9; i++)
                    {
                        _LowerJawTeeth.Add(new Tooth() { Number = 40 + i });
                    }
                }

                return _LowerJawTeeth;
            }
        }

        /// <summary>
        /// Multi-die preparation: one MultidieScan over all teeth, written to the plain project
        /// file name with no suffix, for example P\case plus the mesh extension.
        /// </summary>
        private ExtendedScanDefinition GetScanDefinitionForMultiDieTreatment()
        {
            ExtendedScanDefinition scanDef = new ExtendedScanDefinition() { Strategy = ScanType.MultidieScan, OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + MESH_EXT };
            scanDef.ScanDataType = ScanDataType.Preparation;
            scanDef.Teeth = WorkingCopy.Teeth;

            IList<string> teethLoc = new List<string>();

            // Multi-die labels use display die ids sorted as strings, so "10" comes before "9";
            // other treatments use localized tooth numbers in tooth order.
            if (Treatment.IsMultiDieTreatment)
                teethLoc = scanDef.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).OrderBy(idString => idString).ToList();
            else
                teethLoc = GetTeethNumberLocalized(WorkingCopy.Teeth);
            
            // Chooses singular or plural translation keys from the number of labels.
            bool single = teethLoc.Count == 1;
            scanDef.Description = string.Format(ConfigBase.Translation[single ? "InsertTooth" : "InsertTeeth"], ListUtils.ListAsString(teethLoc, " "));
            scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.PreparationScanSingle" : "FileName.PreparationScanPlural"], ListUtils.ListAsString(teethLoc, " "));
            return scanDef;
        }

        /// <summary>
        /// Static helper for a single tooth; multi-die treatments return null. It uses the
        /// treatment's tooth with that number when present, else a bare Tooth carrying only the
        /// number. Example: id 14 gives P\case-14 plus the mesh extension; no ScanDataType or
        /// marker suffix is set here.
        /// </summary>
        public static ExtendedScanDefinition GetScanDefinitionForSingleTooth(int toothId, Treatment treatment)
        {
            if(treatment.IsMultiDieTreatment)
                return null;
            // FirstOrDefault runs twice when a tooth matches; a null Teeth list falls through to
            // the new Tooth.
            Tooth tooth = treatment.Teeth != null && treatment.Teeth.FirstOrDefault(a => a.Number == toothId) != null ? treatment.Teeth.FirstOrDefault(a => a.Number == toothId) : new Tooth() { Number = toothId };
            string toothString = IScanDefinitionGenerator.GetTeethNumberLocalized(tooth);
            ExtendedScanDefinition scanDef = new ExtendedScanDefinition()
                {
                    OutputFilename = treatment.ProjectPath + "\\" + treatment.ProjectName + "-" + toothId.ToString() + MESH_EXT,
                    Strategy = ScanType.PreparationScan,
                    Teeth = new List<Tooth>() { tooth},
                    Description = string.Format(ConfigBase.Translation["InsertTooth"], toothString),
                    FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"], toothString)
                };
            return scanDef;
        }

        /// <summary>
        /// Per-unit mode: one definition per tooth in working-copy order, skipping teeth that need
        /// no prep scan.
        /// </summary>
        private void CreatePreparationScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            foreach (Tooth tooth in WorkingCopy.Teeth)
            {
                ExtendedScanDefinition scanDef = GetScanDefinitionFromTooth(tooth);
                if (scanDef != null)
                {
                    scanDefList.Add(scanDef);
                }
            }
        }

        /// <summary>
        /// One Pontic definition per pontic tooth, collected per jaw so that all upper pontics
        /// precede the lower ones while each jaw keeps its tooth order.
        /// </summary>
        private void CreatePonticScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {            
            List<ExtendedScanDefinition> upperJawList = new List<ExtendedScanDefinition>();
            List<ExtendedScanDefinition> lowerJawList = new List<ExtendedScanDefinition>();

            foreach (Tooth tooth in WorkingCopy.Teeth)
            {
                ExtendedScanDefinition scanDef = GetPonticScanDefinitionFromTooth(tooth);
                // Computed for every tooth, but only used when a definition was made.
                bool isUpper = ToothServices.TOOTH_NUMBER_IS_UPPER_JAW(tooth.Number);
                if (scanDef != null)
                {
                    if (isUpper)
                        upperJawList.Add(scanDef);
                    else
                        lowerJawList.Add(scanDef);
                }
            }

            scanDefList.AddRange(upperJawList);
            scanDefList.AddRange(lowerJawList);
        }

        /// <summary>
        /// Covers all teeth of the working copy and is typed as registration data.
        /// </summary>
        private void CreateAestheticPlateScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            if (Treatment.IsAestheticPlateScanRequired)
            {
                ExtendedScanDefinition resScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-aestheticplate" + MESH_EXT };
                resScanDef.Strategy = ScanType.AestheticPlateScan;
                resScanDef.Teeth = WorkingCopy.Teeth;
                resScanDef.FileNameUserFriendly = ConfigBase.Translation["FileName.AestheticPlateScan"];
                resScanDef.Description = ConfigBase.Translation["AestheticPlateScan"];
                resScanDef.UserScanHelpImageString = "AestheticPlateScan";
                resScanDef.ScanDataType = ScanDataType.Registration;
                scanDefList.Add(resScanDef);
            }
        }

        /// <summary>
        /// Returns null for teeth that need no scan of their own (missing, antagonist, healthy,
        /// pontic or scan-abutment teeth), so callers must skip nulls. Example: tooth 24 with the
        /// per-unit marker gives P\case-24-extrajawscan plus the mesh extension and
        /// IsSingleDieInCenter true.
        /// </summary>
        private ExtendedScanDefinition GetScanDefinitionFromTooth(Tooth tooth)
        {
            if (!IsToothScanRequired(tooth))
                return null;

            // The suffix appears only when per-unit markers are on; GetScanDefinitions turns them
            // off for a single-tooth treatment.
            string suffix = _settings.UseExtraJawScanMarkerForScanPerUnit ? "-extrajawscan" : "";
            string outputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + tooth.Number.ToString() + suffix + MESH_EXT;

            ExtendedScanDefinition scanDef = new ExtendedScanDefinition() { OutputFilename = outputFilename };
            scanDef.Strategy = ScanType.PreparationScan;
            // Without the marker IsSingleDieInCenter stays unset, which the transfer-plate check
            // in GetScanDefinitions treats as false.
            if (_settings.UseExtraJawScanMarkerForScanPerUnit)
                scanDef.IsSingleDieInCenter = true;
            scanDef.Teeth = new List<Tooth>() { tooth };
            // Multi-die labels show display die ids; other treatments show localized tooth
            // numbers.
            string toothString = WorkingCopy.IsMultiDieTreatment ? DisplayDieIdFromDieId(tooth.Number) : IScanDefinitionGenerator.GetTeethNumberLocalized(tooth);
            scanDef.Description = string.Format(ConfigBase.Translation["InsertTooth"], toothString);
            scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"], toothString);
            scanDef.ScanDataType = ScanDataType.Preparation;

            return scanDef;
        }

        /// <summary>
        /// Only pontic teeth yield a result. The strategy is Pontic but the data type is
        /// Preparation, and the file name has no marker suffix, for example P\case-12.
        /// </summary>
        private ExtendedScanDefinition GetPonticScanDefinitionFromTooth(Tooth tooth)
        {
            if (tooth.PreparationType != PreparationTypes.Pontic)
                return null;

            string outputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + tooth.Number.ToString() + MESH_EXT;

            ExtendedScanDefinition scanDef = new ExtendedScanDefinition() { OutputFilename = outputFilename };
            scanDef.Strategy = ScanType.Pontic;
            scanDef.Teeth = new List<Tooth>() { tooth };
            string toothString = WorkingCopy.IsMultiDieTreatment ? DisplayDieIdFromDieId(tooth.Number) : IScanDefinitionGenerator.GetTeethNumberLocalized(tooth);
            scanDef.Description = string.Format(ConfigBase.Translation["InsertTooth"], toothString);
            scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"], toothString);
            scanDef.ScanDataType = ScanDataType.Preparation;
            return scanDef;
        }

        /// <summary>
        /// Optimized mode: each tooth block yields up to two tooth groups. Per jaw, the first
        /// groups of all blocks merge into one scan and the second groups into another, so at most
        /// four prep scans result, in the order upper, upper second, lower, lower second.
        /// </summary>
        private void CreatePreparationScanDefinitionsOptimized(List<ExtendedScanDefinition> scanDefList)
        {
            List<ToothBlock> availableToothBlocks = WorkingCopy.GetToothBlocks();

            List<ExtendedScanDefinition> upperJawGroup = new List<ExtendedScanDefinition>();
            List<ExtendedScanDefinition> lowerJawGroup = new List<ExtendedScanDefinition>();
            List<ExtendedScanDefinition> upperJawGroupUntilFirstOverviewScan = new List<ExtendedScanDefinition>();
            List<ExtendedScanDefinition> lowerJawGroupUntilFirstOverviewScan = new List<ExtendedScanDefinition>();

            ExtendedScanDefinition pScanDef = null;

            foreach (ToothBlock tb in availableToothBlocks)
            {
                List<ExtendedScanDefinition> scanDefinitionsForBlock;
                // Only the tooth lists of these definitions matter here, because
                // MergeScanDefinitions builds new definitions from them.
                scanDefinitionsForBlock = GetScanDefinitionsFromToothBlock(tb).ToList<ExtendedScanDefinition>();
                if (scanDefinitionsForBlock.Count == 1)
                {
                    if (tb.IsInUpperJaw)
                        upperJawGroup.Add(scanDefinitionsForBlock[0]);
                    else
                        lowerJawGroup.Add(scanDefinitionsForBlock[0]);
                }
                else if (scanDefinitionsForBlock.Count == 2)
                {
                    // With two groups, the chain joins the jaw's main list and the leftovers join
                    // the second list. Example: a block of crowns 11, 12, 13 gives [11,13] and
                    // [12], merged into P\case-11-13 and P\case-12.
                    if (tb.IsInUpperJaw)
                    {
                        upperJawGroup.Add(scanDefinitionsForBlock[0]);
                        upperJawGroupUntilFirstOverviewScan.Add(scanDefinitionsForBlock[1]);
                    }
                    else
                    {
                        lowerJawGroup.Add(scanDefinitionsForBlock[0]);
                        lowerJawGroupUntilFirstOverviewScan.Add(scanDefinitionsForBlock[1]);
                    }
                }
                else
                {
                    // GetScanDefinitionsFromToothBlock returns at most two entries, so this branch
                    // only ever sees an empty list and adds nothing.
                    if (tb.IsInUpperJaw)
                        upperJawGroup.AddRange(scanDefinitionsForBlock);
                    else
                        lowerJawGroup.AddRange(scanDefinitionsForBlock);
                }
            }

            // pScanDef is reused for each of the up to four merges below; each merged definition
            // is typed as preparation and may get the marker suffix.
            pScanDef = null;
            if (upperJawGroup.Count > 0)
            {
                // Merging discards the block definitions' own names and builds one from the tooth
                // numbers.
                pScanDef = MergeScanDefinitions(upperJawGroup);
                pScanDef.ScanDataType = ScanDataType.Preparation;
                AppendExtraJawScanMarkerIfRequired(pScanDef);
                scanDefList.Add(pScanDef);
            }

            // The second lists hold the leftovers of split blocks; they become their own scan
            // right after the jaw's main scan.
            if(upperJawGroupUntilFirstOverviewScan.Count > 0)
            {
                pScanDef = MergeScanDefinitions(upperJawGroupUntilFirstOverviewScan);
                pScanDef.ScanDataType = ScanDataType.Preparation;
                AppendExtraJawScanMarkerIfRequired(pScanDef);
                scanDefList.Add(pScanDef);
            }

            if (lowerJawGroup.Count > 0)
            {
                pScanDef = MergeScanDefinitions(lowerJawGroup);
                pScanDef.ScanDataType = ScanDataType.Preparation;
                AppendExtraJawScanMarkerIfRequired(pScanDef);
                scanDefList.Add(pScanDef);
            }

            if (lowerJawGroupUntilFirstOverviewScan.Count > 0)
            {
                pScanDef = MergeScanDefinitions(lowerJawGroupUntilFirstOverviewScan);
                pScanDef.ScanDataType = ScanDataType.Preparation;
                AppendExtraJawScanMarkerIfRequired(pScanDef);
                scanDefList.Add(pScanDef);
            }
        }

        /// <summary>
        /// Inserts "-extrajawscan" before the extension, but only when forced markers are on.
        /// Example: P\case-11-13 plus ext becomes P\case-11-13-extrajawscan plus the same ext. A
        /// name without a directory stays without one, because Path.Combine with an empty directory
        /// returns just the name.
        /// </summary>
        private void AppendExtraJawScanMarkerIfRequired(ExtendedScanDefinition sd)
        {
            if (_settings.ForceExtraJawScanMarkerForOptimizedPreparations)
            {
                // used when preps have no own jaw-markers (optimized scans)
                string currentFileName = sd.OutputFilename;
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(currentFileName);
                string extension = Path.GetExtension(currentFileName);
                string directoryName = Path.GetDirectoryName(currentFileName);
                sd.OutputFilename = Path.Combine(directoryName, fileNameWithoutExtension + "-extrajawscan" + extension);
            }
        }

        /// <summary>
        /// Multi-die plate mode packs the teeth that need a scan into plates of DieCount, either
        /// over all teeth or lower jaw first then upper, depending on the mix setting. Example:
        /// DieCount 3 with lower crowns 31, 32, 33, 34 gives the plates 31-32-33 and 34.
        /// </summary>
        private void CreatePreparationScanDefinitionsForMultiDie(List<ExtendedScanDefinition> scanDefList)
        {
            List<ExtendedScanDefinition> newExtendedScanDefinitions = new List<ExtendedScanDefinition>();
            int currentDieCount = 0;
            List<IList<Tooth>> teethToProcessInGroups = new List<IList<Tooth>>();
            if (ConfigBase.ApplicationSettings.ScanManagerScanPrepOnMultiDieMixUpperWithLowerJawPreps)
            {
                // Mixed mode forms a single group with all teeth, so one plate can hold dies from
                // both jaws.
                teethToProcessInGroups.Add(WorkingCopy.Teeth);
            }
            else
            {
                // The lower jaw is queued before the upper, so lower plates come first in the
                // list.
                if (WorkingCopy.AnyToothInLowerJaw)
                    teethToProcessInGroups.Add(WorkingCopy.TeethInLowerJaw);
                if (WorkingCopy.AnyToothInUpperJaw)
                    teethToProcessInGroups.Add(WorkingCopy.TeethInUpperJaw);
            }

            foreach (IList<Tooth> teethToProcessInGroup in teethToProcessInGroups)
            {
                foreach (Tooth tooth in teethToProcessInGroup)
                {
                    ExtendedScanDefinition scanDef = GetScanDefinitionFromTooth(tooth);
                    if (scanDef != null)
                    {
                        newExtendedScanDefinitions.Add(scanDef);

                        currentDieCount++;

                        // A full plate is flushed at once. With a DieCount of zero or below this
                        // never matches, and each group becomes one plate at the end.
                        if (currentDieCount == _settings.DieCount)
                        {
                            scanDefList.Add(MergePrepScanDefinitionsForMultiDie(newExtendedScanDefinitions));
                            // Clearing is harmless, because the merged definition copies the teeth
                            // into its own new list.
                            newExtendedScanDefinitions.Clear();
                            currentDieCount = 0;
                        }
                    }
                }

                // Flushes a partial plate. The counter resets per group, so teeth from different
                // groups never share a plate.
                if (currentDieCount > 0)
                    scanDefList.Add(MergePrepScanDefinitionsForMultiDie(newExtendedScanDefinitions));
                newExtendedScanDefinitions.Clear();
                currentDieCount = 0;
            }
        }

        /// <summary>
        /// Merges the dies onto one plate and renames it: project name, each tooth number, then
        /// "-extramultidiescan" with the merged file's extension, for example
        /// P\case-31-32-33-extramultidiescan plus ext. EnforceMultiDiePlate and MultidieScan each
        /// exclude it from the transfer-plate tagging in GetScanDefinitions.
        /// </summary>
        private ExtendedScanDefinition MergePrepScanDefinitionsForMultiDie(List<ExtendedScanDefinition> sdList)
        {
            ExtendedScanDefinition scanDef = MergeScanDefinitions(sdList);
            string filename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName;
            // Tooth numbers are appended in the same order as in MergeScanDefinitions, so the name
            // lists the plate's teeth.
            foreach (ScanDefinition sd in sdList)
            {
                if (sd.Teeth != null)
                {
                    foreach (Tooth item in sd.Teeth)
                    {
                        filename = filename + "-" + item.Number.ToString();
                    }
                }
            }
            scanDef.OutputFilename = filename + "-extramultidiescan" + Path.GetExtension(scanDef.OutputFilename);
            scanDef.EnforceMultiDiePlate = true;
            scanDef.Strategy = ScanType.MultidieScan;
            scanDef.ScanDataType = ScanDataType.Preparation;
            return scanDef;
        }

        /// <summary>
        /// Adds one full-model definition per jaw with teeth. With a mush bite and teeth in both
        /// jaws, a jaw with no reconstructions is scanned as a bite impression, typed as antagonist
        /// data, instead.
        /// </summary>
        private void CreateOverviewModelScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            // Only a mush bite can switch a jaw to the bite-impression path.
            bool teethInBothJaws = WorkingCopy.AntagonistType == AntagonistType.MushBite && WorkingCopy.TeethInBothJaws;
            ExtendedScanDefinition jawScanDef;
            if (WorkingCopy.AnyToothInUpperJaw)
            {
                // Example: mush bite, teeth in both jaws, upper has no reconstructions, so the
                // upper becomes a BiteImpressionScan, while the lower stays an overview if it has
                // reconstructions.
                bool overviewFailed = teethInBothJaws && !WorkingCopy.UpperContainsReconstructions;

                // The overview and bite-impression variants share the same file name.
                jawScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw" + MESH_EXT };
                jawScanDef.Teeth = WorkingCopy.TeethInUpperJaw;
                if (overviewFailed)
                {
                    jawScanDef.Strategy = ScanType.BiteImpressionScan;
                    string teethLoc = ListUtils.ListAsString(IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.TeethInUpperJaw), " ");
                    jawScanDef.Description = string.Format(ConfigBase.Translation["InsertBiteImpression.Upper"], teethLoc);
                    jawScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.BiteImpressionScan.Upper"], teethLoc);
                    jawScanDef.ScanDataType = ScanDataType.Antagonist;
                }
                else
                {
                    // The strategy and file label come from helpers that adjust them for the
                    // treatment, starting from OverviewScan.
                    jawScanDef.Strategy = IScanDefinitionGenerator.GetScanTypeForUpper(Treatment, ScanType.OverviewScan);
                    if (_settings.UseExtraJawScanMarkerForScanPerUnit)
                        jawScanDef.IsSingleDieInCenter = false;
                    jawScanDef.Description = ConfigBase.Translation["InsertFullModel.Upper"];
                    jawScanDef.FileNameUserFriendly = ConfigBase.Translation[IScanDefinitionGenerator.GetScanDescriptionForUpper(Treatment, "FileName.OverviewScan.Upper")];
                    jawScanDef.ScanDataType = ScanDataType.Overview;
                }
                scanDefList.Add(jawScanDef);
            }

            if (WorkingCopy.AnyToothInLowerJaw)
            {
                bool overviewFailed = teethInBothJaws && !WorkingCopy.LowerContainsReconstructions;
                jawScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw" + MESH_EXT };
                jawScanDef.Teeth = WorkingCopy.TeethInLowerJaw;
                if (overviewFailed)
                {
                    jawScanDef.Strategy = ScanType.BiteImpressionScan;
                    string teethLoc = ListUtils.ListAsString(IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.TeethInLowerJaw), " ");
                    jawScanDef.Description = string.Format(ConfigBase.Translation["InsertBiteImpression.Lower"], teethLoc);
                    jawScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.BiteImpressionScan.Lower"], teethLoc);
                    jawScanDef.ScanDataType = ScanDataType.Antagonist;
                }
                else
                {
                    // A transfer plate applies only when the articulator is treated as registered
                    // jaws and is not scanned as a real jig; then the plate-specific label and
                    // help image are used.
                    bool transferPlate = UseTransferPlateForArti && !IsRealArticulatorScan;
                    jawScanDef.Strategy = GetScanTypeForLower(Treatment, ScanType.OverviewScan);
                    if (_settings.UseExtraJawScanMarkerForScanPerUnit)
                        jawScanDef.IsSingleDieInCenter = false;
                    jawScanDef.Description = ConfigBase.Translation[transferPlate ? "InsertFullModel.LowerWithPlate" : "InsertFullModel.Lower"];
                    jawScanDef.FileNameUserFriendly = ConfigBase.Translation[transferPlate ? "FileName.OverviewScan.LowerWithPlate" : IScanDefinitionGenerator.GetScanDescriptionForLower(Treatment, "FileName.OverviewScan.Lower")];
                    jawScanDef.ScanDataType = ScanDataType.Overview;
                    if (transferPlate)
                        jawScanDef.UserScanHelpImageString = ModelWithArtiPlateLower;
                    else if (IsRealArticulatorScan)
                    {
                        // A real articulator scan forces the lower overview to unregistered
                        // origin.
                        jawScanDef.ForcedOrigin = Origin.Unregistered;
                    }
                }
                scanDefList.Add(jawScanDef);
            }
        }

        /// <summary>
        /// Serves both as a translation key and as a help-image file key.
        /// </summary>
        private const string ModelWithArtiPlateLower = "ModelWithArtiPlate.Lower";

        /// <summary>
        /// Three paths: multi-die cases add one MultidieScan marker scan for the lower set only;
        /// implant reference or position scanners delegate to the implant-only generator; all other
        /// cases add one abutment scan per jaw that needs it.
        /// </summary>
        private void CreateScanAbutmentScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition abutmentScanDef;
            if (WorkingCopy.IsMultiDieTreatment)
            {
                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredLower)
                {
                    // This name has no jaw part, unlike the non-multi-die marker files.
                    abutmentScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-marker" + MESH_EXT };
                    abutmentScanDef.Strategy = ScanType.MultidieScan;
                    abutmentScanDef.Teeth = WorkingCopy.SeparateScanAbutmentScanTeethLower;
                    // Labels use display die ids in tooth order, unsorted, unlike the multi-die
                    // prep label.
                    IList<string> teethLoc = abutmentScanDef.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();
                    int cnt = teethLoc.Count;
                    abutmentScanDef.Description = string.Format(ConfigBase.Translation[cnt == 1 ? "InsertScanAbutmentSingle" : "InsertScanAbutmentPlural"], ListUtils.ListAsString(teethLoc, " "));
                    abutmentScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[cnt == 1 ? "FileName.ScanAbutmentSingle" : "FileName.ScanAbutmentPlural"], ListUtils.ListAsString(teethLoc, " "));
                    abutmentScanDef.ColorKeyForAll = "Scan.ScanAbutment";
                    abutmentScanDef.ScanDataType = ScanDataType.ScanAbutment;
                    scanDefList.Add(abutmentScanDef);
                }
            }
            else if (_settings.IsImplantReferenceScanner || _settings.IsImplantPositionScanner)
            {
                // The nested generator receives the same treatment; its definitions are appended
                // after any earlier ones once their strategy has been changed.
                IList<ExtendedScanDefinition> referenceScanDefinitions = new ScanDefinitionGeneratorImplantOnly(
                    Treatment, ScanType.TactileScanOnePointWithCyl, false, _settings.IsImplantPositionScanner)
                    .GetScanDefinitions();
                // A null result adds nothing.
                if (referenceScanDefinitions != null)
                {
                    foreach (ExtendedScanDefinition ed in referenceScanDefinitions)
                    { // Change from TactileOnePoint to ScanAbutmentScan leads to 
                      // a) Totally other export format for euclid
                      // b) CaptureScan ScanOnScanAbutment.PointCloud instead of ScanOnScanAbutment.ScanFlag. Need to define this scandefinitions here to avoid harmeless warning in CreateImplant + wrong identification of designfor
                        ed.Strategy = ScanType.ScanAbutmentScan;
                    }
                    scanDefList.AddRange(referenceScanDefinitions);
                }
            }
            else //Scan-Abutment included in overview scans?
            {
                // The upper and lower blocks differ only in jaw-specific file names, teeth and
                // labels; a single tooth selects the singular keys.
                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredUpper)
                {
                    abutmentScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-marker" + MESH_EXT };
                    abutmentScanDef.Strategy = ScanType.ScanAbutmentScan;
                    abutmentScanDef.Teeth = WorkingCopy.SeparateScanAbutmentScanTeethUpper;
                    IList<string> teethLoc = IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.SeparateScanAbutmentScanTeethUpper);
                    bool single = teethLoc.Count == 1;
                    abutmentScanDef.Description = string.Format(ConfigBase.Translation[single ? "InsertScanAbutmentSingle" : "InsertScanAbutmentPlural"], ListUtils.ListAsString(teethLoc, " "));
                    abutmentScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.ScanAbutmentSingle" : "FileName.ScanAbutmentPlural"], ListUtils.ListAsString(teethLoc, " "));
                    abutmentScanDef.ColorKeyForAll = "Scan.ScanAbutment";
                    abutmentScanDef.ScanDataType = ScanDataType.ScanAbutment;
                    scanDefList.Add(abutmentScanDef);
                }

                if (WorkingCopy.IsSeparateScanAbutmentScanRequiredLower)
                {
                    abutmentScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-marker" + MESH_EXT };
                    abutmentScanDef.Strategy = ScanType.ScanAbutmentScan;
                    abutmentScanDef.Teeth = WorkingCopy.SeparateScanAbutmentScanTeethLower;
                    IList<string> teethLoc = IScanDefinitionGenerator.GetTeethNumberLocalized(WorkingCopy.SeparateScanAbutmentScanTeethLower);
                    bool single = teethLoc.Count == 1;
                    abutmentScanDef.Description = string.Format(ConfigBase.Translation[single ? "InsertScanAbutmentSingle" : "InsertScanAbutmentPlural"], ListUtils.ListAsString(teethLoc, " "));
                    abutmentScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.ScanAbutmentSingle" : "FileName.ScanAbutmentPlural"], ListUtils.ListAsString(teethLoc, " "));
                    abutmentScanDef.ScanDataType = ScanDataType.ScanAbutment;
                    abutmentScanDef.ColorKeyForAll = "Scan.ScanAbutment";
                    scanDefList.Add(abutmentScanDef);
                }
            }
        }

        /// <summary>
        /// Situ scans follow the abutment pattern: multi-die cases use only the lower flag and a
        /// MultidieScan labelled with display die ids; other cases get one StandardScan per jaw
        /// that is flagged as needing one.
        /// </summary>
        private void CreateSituScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition situ;
            IList<string> teethLoc = new List<string>();
            if (WorkingCopy.IsMultiDieTreatment)
            {
                if (WorkingCopy.IsSeparateSituScanRequiredLower)
                {
                    // The multi-die situ file keeps the lower-jaw name.
                    situ = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-situ" + MESH_EXT };
                    situ.Strategy = ScanType.MultidieScan;
                    situ.Teeth = WorkingCopy.SeparateSituScanTeethLower;
                    teethLoc = situ.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();
                    situ.Description = ConfigBase.Translation["InsertSitu.MultiDie"];
                    situ.ScanDataType = ScanDataType.Situ;
                    situ.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.MultiDie"], ListUtils.ListAsString(teethLoc, " "));
                    situ.ColorKeyForAll = "Scan.Situ";
                    scanDefList.Add(situ);
                }
            }
            else
            {
                if (WorkingCopy.IsSeparateSituScanRequiredUpper)
                {
                    situ = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-situ" + MESH_EXT };
                    situ.Strategy = ScanType.StandardScan;
                    situ.Teeth = WorkingCopy.SeparateSituScanTeethUpper;
                    teethLoc = IScanDefinitionGenerator.GetTeethNumberLocalized(situ.Teeth);
                    situ.Description = ConfigBase.Translation["InsertSitu.Upper"];
                    situ.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Upper"], ListUtils.ListAsString(teethLoc, " "));
                    situ.ColorKeyForAll = "Scan.Situ";
                    situ.ScanDataType = ScanDataType.Situ;
                    scanDefList.Add(situ);
                }

                if (WorkingCopy.IsSeparateSituScanRequiredLower)
                {
                    situ = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-situ" + MESH_EXT };
                    situ.Strategy = ScanType.StandardScan;
                    situ.Teeth = WorkingCopy.SeparateSituScanTeethLower;
                    teethLoc = IScanDefinitionGenerator.GetTeethNumberLocalized(situ.Teeth);
                    situ.Description = ConfigBase.Translation["InsertSitu.Lower"];
                    situ.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Lower"], ListUtils.ListAsString(teethLoc, " "));
                    situ.ColorKeyForAll = "Scan.Situ";
                    situ.ScanDataType = ScanDataType.Situ;
                    scanDefList.Add(situ);
                }
            }
        }

        /// <summary>
        /// True only when the settings treat an articulator as registered jaws and the working
        /// copy's antagonist is an articulator type.
        /// </summary>
        private bool UseTransferPlateForArti
        {
            get
            {
                return _settings.TreatArticulatorAsRegisteredJaws && WorkingCopy.AntagonistType.IsArticulatorType();
            }
        }

        /// <summary>
        /// True only when jig articulation is configured and the antagonist is an articulator type;
        /// this also decides the vestibular file name and the lower overview's origin.
        /// </summary>
        private bool IsRealArticulatorScan
        {
            get
            {
                return _settings.ArticulationOptionForScanning == ArticulationOption.ArticulatorJig && WorkingCopy.AntagonistType.IsArticulatorType();
            }
        }

        /*
         * the DD needs to know what scans he needs to do
         * besides the restauration scandefinition there need to be all
         * unregistered scans that are necessary to get the recon data from the scans
         */
        private void CreateAntagonistScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            // A non-null allow-list rejects an unsupported antagonist with a translated error, and
            // no antagonist scans are added.
            if (AllowedAntagonistTypes != null && !AllowedAntagonistTypes.Contains(WorkingCopy.AntagonistType))
            {
                // The error message names the rejected antagonist type.
                AppendError(ConfigBase.Translation.StringFormat("AntagonistNotSupported",IScanDefinitionGenerator.TranslateAntagonist(WorkingCopy.AntagonistType)));
                return;
            }

            AntagonistType antagonist = WorkingCopy.AntagonistType;
            // With a transfer plate the articulator is handled as registered jaws: either nothing
            // more is added, or only the vestibular bite registration below.
            if (UseTransferPlateForArti)
            {
                // Scanner understands Transferplate only if antagonist type '60' is selected - needless rescan of antagonists -> choose RegisteredJaw pathway
                if (!_settings.VestibularScanRequiredWhenArticulatorIsTreatedAsRegisteredJaws)
                {
                    // Arti is scanned by its own with two platesm, so everything is done.
                    return;
                }
                // This is a local override only; the treatment's antagonist type is unchanged and
                // is still written to every definition later.
                antagonist = AntagonistType.RegisteredJaws;
            }

            // Example: ArticulatorMunich with a transfer plate and a required vestibular scan is
            // switched to RegisteredJaws, so only a vestibular scan is added, and only if both
            // jaws have teeth.
            switch (antagonist)
            {
                case AntagonistType.SoftwareRegistrationAD:
                    CreateAntagonistScanForSoftwareRegistrationAD(scanDefList);
                    break;
                case AntagonistType.SoftwareRegistration:
                case AntagonistType.RegisteredJaws:
                    // a BiteRegistration scan is initialized here because it is not part of the isThereAnotherSeparateScanNecessaryForSoftwareRegistrationorArticulator
                    if (WorkingCopy.TeethInBothJaws)
                    {
                        ExtendedScanDefinition biteRegistration = null;
                        // VESTIBULAR_EXT picks the mesh or point-cloud extension according to what
                        // the scanner delivers.
                        biteRegistration = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-biteregister" + VESTIBULAR_EXT };
                        biteRegistration.Teeth = WorkingCopy.Teeth;
                        biteRegistration.Strategy = ScanType.VestibularRegistrationScan;
                        //allow upper in vestibular scan
                        IList<string> teethLoc = IScanDefinitionGenerator.GetTeethNumberLocalized(biteRegistration.Teeth);
                        // Picks jig, plate or plain vestibular. The chosen string serves as the
                        // translation key, as the suffix of the "FileName." key and as the
                        // help-image id.
                        string scanTypeString = _settings.ArticulationOptionForScanning == ArticulationOption.ArticulatorJig ?
                            "VestibularScanUsingArticulator" : (_settings.ArticulationOptionForScanning == ArticulationOption.ArticulatorPlate ? "VestibularScanUsingArticulatorPlate" : "VestibularScan");
                        biteRegistration.FileNameUserFriendly = ConfigBase.Translation["FileName." + scanTypeString];
                        biteRegistration.Description = ConfigBase.Translation[scanTypeString];
                        biteRegistration.UserScanHelpImageString = scanTypeString;
                        biteRegistration.ScanDataType = ScanDataType.Registration;
                        biteRegistration.StoreAsPointCloud = true;
                        scanDefList.Add(biteRegistration);
                    }

                    break;
                case AntagonistType.ArticulatorPforzheim:
                case AntagonistType.ArticulatorPforzheimLegacy:
                case AntagonistType.ArticulatorKoblach:
                case AntagonistType.ArticulatorMunich:
                case AntagonistType.ArticulatorBiberach:
                case AntagonistType.ArticulatorBrazil:
                case AntagonistType.ArticulatorLouisville:
                    CreateAntagonistScanForArticulator(scanDefList);
                    break;
                // A mush bite adds no antagonist scan here; the overview step handles it.
                case AntagonistType.MushBite:
                    break;
                default:
                    // Any other antagonist type yields an error instead of scans.
                    AppendError(ConfigBase.Translation["AntagonistNotSupported"]);
                    break;
            }
        }

      

        /// <summary>
        /// Adds up to two registration scans: an articulator-plate scan when not scanning a real
        /// jig and the plate's jaw has teeth, and a vestibular scan when the vestibular scan is
        /// included and both jaws have teeth.
        /// </summary>
        private void CreateAntagonistScanForArticulator(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition register = null;

            string outputFileBase = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName;
            string outputFilename = "";
            string userScanHelpImageString = "";
            string userScanHelpImageFileNameGeneric = "";
            string userScanHelpImageFileManual = "";

            if (!IsRealArticulatorScan)
            {
                bool scanPlate = false;
                // The jaw that carries the plate decides the file name and labels; a value that
                // matches no case leaves scanPlate false.
                switch (ArticulatorPlateScanningUpperOrLower)
                {
                    case ArtiPlateForScan.Upper:
                        scanPlate = Treatment.AnyToothInUpperJaw;
                        // The plate file uses VESTIBULAR_EXT, like the vestibular scan.
                        outputFilename = outputFileBase + "-upperjaw-artiregister" + VESTIBULAR_EXT;
                        userScanHelpImageString = ConfigBase.Translation["ModelWithArtiPlate.Upper"];
                        userScanHelpImageFileManual = "ModelWithArtiPlate.Upper";
                        userScanHelpImageFileNameGeneric = ConfigBase.Translation["FileName.ModelWithArtiPlate.Upper"];
                        break;
                    case ArtiPlateForScan.Lower:
                        scanPlate = Treatment.AnyToothInLowerJaw;
                        outputFilename = outputFileBase + "-lowerjaw-artiregister" + VESTIBULAR_EXT;
                        userScanHelpImageString = ConfigBase.Translation[ModelWithArtiPlateLower];
                        userScanHelpImageFileNameGeneric = ConfigBase.Translation["FileName.ModelWithArtiPlate.Lower"];
                        userScanHelpImageFileManual = ModelWithArtiPlateLower;
                        break;
                    case ArtiPlateForScan.Both:
                        // Scanning both plates needs teeth in both jaws.
                        scanPlate = Treatment.AnyToothInLowerJaw && Treatment.AnyToothInUpperJaw;
                        outputFilename = outputFileBase + "-artiregister" + VESTIBULAR_EXT;
                        userScanHelpImageFileNameGeneric = ConfigBase.Translation["FileName.ModelWithArtiPlate.Both"];
                        userScanHelpImageString = ConfigBase.Translation["ModelWithArtiPlate.Both"];
                        userScanHelpImageFileManual = "ModelWithArtiPlate.Both";
                        break;
                }

                if (scanPlate)
                {
                    // Plate scans carry an empty tooth list.
                    register = IScanDefinitionGenerator.CreateScanDefinition(outputFilename, ScanType.ArticulatorPlate, ScanDataType.Registration, new List<Tooth>(), userScanHelpImageString, userScanHelpImageFileNameGeneric, null, userScanHelpImageFileManual);
                    register.StoreAsPointCloud = true;
                    scanDefList.Add(register);
                }
            }

            // Example: a real jig with teeth in both jaws gives P\case-biteregister; otherwise the
            // name is P\case-lowerjaw-biteregister, each plus VESTIBULAR_EXT.
            if (ArticulatorPlateScanningIncludeVestibulaer && Treatment.AnyToothInLowerJaw && Treatment.AnyToothInUpperJaw)
            {
                outputFilename = "biteregister";
                if (!IsRealArticulatorScan)
                    outputFilename = "lowerjaw-" + outputFilename;
                register = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName +"-"+ outputFilename + VESTIBULAR_EXT };
                register.Strategy = ScanType.VestibularRegistrationScan;
                register.Teeth = WorkingCopy.Teeth;
                string scanTypeString = _settings.ArticulationOptionForScanning == ArticulationOption.ArticulatorJig ? "VestibularScanUsingArticulator" : (_settings.ArticulationOptionForScanning == ArticulationOption.ArticulatorPlate ? "VestibularScanUsingArticulatorPlate" : "VestibularScan");
                register.Description = ConfigBase.Translation[scanTypeString];
                register.FileNameUserFriendly = ConfigBase.Translation["FileName." + scanTypeString];
                register.UserScanHelpImageString = scanTypeString;
                register.ScanDataType = ScanDataType.Registration;
                register.StoreAsPointCloud = true;
                scanDefList.Add(register);
            }
        }

        /// <summary>
        /// Scanners that deliver triangle patches get the mesh extension for vestibular and
        /// registration files; all others get the point-cloud extension.
        /// </summary>
        private string VESTIBULAR_EXT
        {
            get
            {
                return _settings.ScannerDeliversTrianglePatchesInsteadOfPointClouds ? MESH_EXT : DentalProjectNaming.POINT_CLOUD_EXT;
            }
        }

        /// <summary>
        /// Acts only when both jaws have teeth: it adds an upper bite plate as a mesh StandardScan
        /// and a lower vestibular scan with VESTIBULAR_EXT. Returns true on every path.
        /// </summary>
        private bool CreateAntagonistScanForSoftwareRegistrationAD(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition lastScanDef = null;
                // A null tooth list and an empty one both count as no teeth in that jaw.
                if (WorkingCopy.TeethInUpperJaw != null && WorkingCopy.TeethInUpperJaw.Count > 0 &&
                    WorkingCopy.TeethInLowerJaw != null && WorkingCopy.TeethInLowerJaw.Count > 0)
                {
                    // The upper plate always uses the mesh extension, unlike the lower vestibular
                    // file.
                    lastScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-biteregister" + MESH_EXT };
                    lastScanDef.Teeth = WorkingCopy.TeethInUpperJaw;
                    lastScanDef.Strategy = ScanType.StandardScan;
                    lastScanDef.Description = ConfigBase.Translation["BitePlate.Upper.AD"];
                    lastScanDef.FileNameUserFriendly = ConfigBase.Translation["FileName.BitePlate.Upper.AD"];
                    lastScanDef.ColorKeyForAll = "Scan.PatientRegistration";
                    lastScanDef.UserScanHelpImageString = "BitePlate.Upper.AD";
                    lastScanDef.ScanDataType = ScanDataType.Registration;
                    scanDefList.Add(lastScanDef);

                    lastScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-biteregister" + VESTIBULAR_EXT };
                    lastScanDef.Strategy = ScanType.VestibularRegistrationScan;
                    lastScanDef.Teeth = WorkingCopy.TeethInLowerJaw;
                    lastScanDef.Description = ConfigBase.Translation["VestibularScan"];
                    lastScanDef.FileNameUserFriendly = ConfigBase.Translation["FileName.VestibularScan"];
                    lastScanDef.UserScanHelpImageString = "VestibularScan";
                    lastScanDef.ScanDataType = ScanDataType.Registration;
                    lastScanDef.Strategy = ScanType.VestibularRegistrationScan;
                    lastScanDef.StoreAsPointCloud = true;
                    scanDefList.Add(lastScanDef);
                }

            return true;
        }

        /// <summary>
        /// Gingiva scans follow the situ pattern: multi-die cases use only the lower flag and one
        /// MultidieScan named "-gingiva"; other cases get one StandardScan per flagged jaw.
        /// </summary>
        private void CreateGingivaScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition gingivaScanDef;
            IList<string> teethLoc = new List<string>();
            if (WorkingCopy.IsMultiDieTreatment)
            {
                if (WorkingCopy.IsSeparateGingivaScanRequiredLower)
                {
                    gingivaScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-gingiva" + MESH_EXT };
                    gingivaScanDef.Strategy = ScanType.MultidieScan;
                    gingivaScanDef.Teeth = WorkingCopy.SeparateGingivaScanTeethLower;
                    gingivaScanDef.ColorKeyForAll = "Scan.Gingiva";
                    teethLoc = gingivaScanDef.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();
                    gingivaScanDef.Description = ConfigBase.Translation["InsertGingiva.MultiDie"];
                    gingivaScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.GingivaScan.MultiDie"], ListUtils.ListAsString(teethLoc, " "));
                    gingivaScanDef.ScanDataType = ScanDataType.Gingiva;
                    scanDefList.Add(gingivaScanDef);
                }
            }
            else
            {
                if (WorkingCopy.IsSeparateGingivaScanRequiredUpper)
                {
                    gingivaScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-gingiva" + MESH_EXT };
                    gingivaScanDef.Strategy = ScanType.StandardScan;
                    gingivaScanDef.Teeth = WorkingCopy.SeparateGingivaScanTeethUpper;
                    teethLoc = IScanDefinitionGenerator.GetTeethNumberLocalized(gingivaScanDef.Teeth);
                    gingivaScanDef.Description = ConfigBase.Translation["InsertGingiva.Upper"];
                    gingivaScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.GingivaScan.Upper"], ListUtils.ListAsString(teethLoc, " "));
                    gingivaScanDef.ColorKeyForAll = "Scan.Gingiva";
                    gingivaScanDef.ScanDataType = ScanDataType.Gingiva;
                    scanDefList.Add(gingivaScanDef);
                }

                if (WorkingCopy.IsSeparateGingivaScanRequiredLower)
                {
                    gingivaScanDef = new ExtendedScanDefinition() { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-gingiva" + MESH_EXT };
                    gingivaScanDef.Strategy = ScanType.StandardScan;
                    gingivaScanDef.Teeth = WorkingCopy.SeparateGingivaScanTeethLower;
                    gingivaScanDef.ColorKeyForAll = "Scan.Gingiva";
                    teethLoc = IScanDefinitionGenerator.GetTeethNumberLocalized(gingivaScanDef.Teeth);
                    gingivaScanDef.Description = ConfigBase.Translation["InsertGingiva.Lower"];
                    gingivaScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.GingivaScan.Lower"], ListUtils.ListAsString(teethLoc, " "));
                    gingivaScanDef.ScanDataType = ScanDataType.Gingiva;
                    scanDefList.Add(gingivaScanDef);
                }
            }
        }

        /// <summary>
        /// Concatenates all teeth of the inputs, in order, into a new PreparationScan and names it
        /// after them. For example, teeth 14, 15, 16 give P\case-14-15-16 and the plural keys; one
        /// tooth gives the singular keys. ScanDataType is left for the caller to set.
        /// </summary>
        private ExtendedScanDefinition MergeScanDefinitions(List<ExtendedScanDefinition> scanDefs)
        {
            ExtendedScanDefinition resScanDef = new ExtendedScanDefinition() { Teeth = new List<Tooth>() };
            resScanDef.Strategy = ScanType.PreparationScan;
            string filename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName;

            foreach (ScanDefinition scanDef in scanDefs)
            {
                // Inputs with a null tooth list contribute nothing; with no teeth at all, the file
                // name is just the project name.
                if (scanDef.Teeth != null)
                {
                    foreach (Tooth item in scanDef.Teeth)
                    {
                        resScanDef.Teeth.Add(item);
                        filename = filename + "-" + item.Number.ToString();
                    }
                }
            }

            List<string> teethLoc = null;
            // Uses Treatment's multi-die flag; multi-die labels show display die ids.
            if (Treatment.IsMultiDieTreatment)
                teethLoc = resScanDef.Teeth.Select(t => DisplayDieIdFromDieId(t.Number)).ToList();
            else
                teethLoc = IScanDefinitionGenerator.GetTeethNumberLocalized(resScanDef.Teeth);
            resScanDef.OutputFilename = filename + MESH_EXT; // extension should always be stl (not ply)
            // The singular check reads ToothNumber from the merged definition, while the labels
            // come from teethLoc.
            bool single = resScanDef.ToothNumber.Count == 1;
            resScanDef.Description = string.Format(ConfigBase.Translation[single ? "InsertTooth" : "InsertTeeth"], ListUtils.ListAsString(teethLoc, " "));
            resScanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.PreparationScanSingle" : "FileName.PreparationScanPlural"], ListUtils.ListAsString(teethLoc, " "));
            return resScanDef;
        }

        /// <summary>
        /// Splits a tooth block into up to two groups of teeth that need a scan: a chain of teeth
        /// that can share one scan, and the leftovers the chain jumped over. Adjacent crowns and
        /// inlays alternate, so crowns 11, 12, 13 give [11,13] and [12].
        /// </summary>
        private IList<ExtendedScanDefinition> GetScanDefinitionsFromToothBlock(ToothBlock toothBlock)
        {
            List<ExtendedScanDefinition> scanDefinitions = new List<ExtendedScanDefinition>();
            // Drops a missing tooth that opens the block, that sits between two non-missing teeth,
            // or that closes the block right after a non-missing tooth which is itself first in
            // the block. Example: missing 14, crown 15, missing 16, crown 17 keeps [15,17].
            List<Tooth> preparedTeeth = toothBlock.ToothInBlock.Where(t =>
                !(t.PreparationType == PreparationTypes.Missing && toothBlock.HasNext(t) && toothBlock.GetNext(t).PreparationType != PreparationTypes.Missing &&
                toothBlock.HasPrev(t) && toothBlock.GetPrev(t).PreparationType != PreparationTypes.Missing) &&
                (t.PreparationType != PreparationTypes.Missing || toothBlock.HasPrev(t)) &&
                (t.PreparationType != PreparationTypes.Missing || toothBlock.HasNext(t) || toothBlock.HasPrev(t) == false || toothBlock.GetPrev(t).PreparationType == PreparationTypes.Missing ||
                toothBlock.HasPrev(toothBlock.GetPrev(t)))).ToList();

            // proceededTeeth records every tooth the chain walked over; any tooth not in it that
            // still needs a scan goes into the leftover group.
            List<Tooth> proceededTeeth = new List<Tooth>();
            List<Tooth> teethToScan = new List<Tooth>();

            Tooth current = null;
            Tooth next = null;

            int i = 0;
            // Skips leading missing, antagonist, healthy and scan-abutment teeth, so the chain
            // starts at the first tooth of another kind.
            while ((i < preparedTeeth.Count) && (preparedTeeth[i].PreparationType == PreparationTypes.Antagonist || preparedTeeth[i].PreparationType == PreparationTypes.Missing || preparedTeeth[i].PreparationType == PreparationTypes.Healthy || preparedTeeth[i].ScanAbutmentScan))
            {
                proceededTeeth.Add(preparedTeeth[i]);
                i++;
            };
            if (i < preparedTeeth.Count)
            {
                // The first tooth that is not skipped starts the chain even when it needs no scan,
                // for example a pontic.
                current = preparedTeeth[i];
                if (IsToothScanRequired(current))
                    teethToScan.Add(current);
                proceededTeeth.Add(current);
            }

            // Each round looks at the next tooth: a skippable run is walked through, a compatible
            // neighbour extends the chain, and an incompatible one is jumped over to the tooth
            // after it.
            while (current != null)
            {
                next = null;
                if (i + 1 < preparedTeeth.Count)
                    next = preparedTeeth[i + 1];
                if (next == null)
                {
                    current = null;
                    continue;
                }
                bool nextIsSkippable;
                // A run of missing, antagonist or healthy teeth is consumed, and the first tooth
                // after it joins the chain without a ScanableTogether check. Example: crown 11,
                // healthy 12, crown 13 yield one group [11,13].
                if (CanSkipToothScan(next))
                {
                    nextIsSkippable = true;
                    while (nextIsSkippable)
                    {
                        if (i + 1 < preparedTeeth.Count)
                        {
                            next = preparedTeeth[i + 1];
                            proceededTeeth.Add(next);

                            nextIsSkippable = CanSkipToothScan(next);
                            // i follows next, so after the run it indexes the tooth that becomes
                            // current.
                            i++;
                        }
                        else
                        {
                            nextIsSkippable = false;
                        }
                    }

                    // If the run reaches the end of the block, next is the last skippable tooth,
                    // which is not scanned; the following round finds nothing after it and stops.
                    if (next == null)
                        current = null;
                    else
                    {
                        // next was already recorded inside the loop; adding it again does not
                        // change the Contains checks.
                        proceededTeeth.Add(next);
                        if (IsToothScanRequired(next))
                            teethToScan.Add(next);
                        current = next;
                        continue;
                    }
                }


                // Pontics and other types that are neither crown nor inlay join the chain; a
                // pontic is walked over but not scanned. Example: crown 11, pontic 12, crown 13
                // give one group [11,13].
                if (ScanableTogether(current, next))
                {
                    if (IsToothScanRequired(next))
                        teethToScan.Add(next);
                    proceededTeeth.Add(next);
                    current = next;
                    i++;
                }
                else
                {
                    // Two split types in a row: the second is left for the leftover group, and the
                    // tooth after it continues the chain.
                    next = null;
                    if (i + 2 < preparedTeeth.Count)
                        next = preparedTeeth[i + 2];
                    if (next != null)
                    {
                        // The tooth jumped to joins the chain without a ScanableTogether check
                        // against current.
                        if (IsToothScanRequired(next))
                            teethToScan.Add(next);
                        proceededTeeth.Add(next);
                        current = next;
                        i += 2;
                    }
                    else
                    {
                        current = null;
                    }
                }
            }

            // When present, the first definition holds the chain; its file name is not used,
            // because MergeScanDefinitions names the merged scan itself.
            if (teethToScan != null && teethToScan.Count > 0)
            {
                ExtendedScanDefinition prepScanDef = new ExtendedScanDefinition() { OutputFilename = "test.stl" };
                prepScanDef.Strategy = ScanType.PreparationScan;
                prepScanDef.Teeth = teethToScan;
                scanDefinitions.Add(prepScanDef);
            }

            // Leftovers are teeth never walked over that still need a scan. Example: for [crown
            // 15, crown 17] the chain is [15] and the leftovers are [17].
            List<Tooth> other = preparedTeeth.Where(t => !proceededTeeth.Contains(t) && !CanSkipToothScan(t) && IsToothScanRequired(t)).ToList();
            if (other.Count > 0)
            {
                ExtendedScanDefinition prepScanDef = new ExtendedScanDefinition() { OutputFilename = "test2.stl" };
                prepScanDef.Strategy = ScanType.PreparationScan;
                prepScanDef.Teeth = other;
                scanDefinitions.Add(prepScanDef);
            }

            return scanDefinitions;
        }

        /// <summary>
        /// These are the teeth the chain may pass over freely. Pontics and scan-abutment teeth are
        /// not among them, so they go through the ScanableTogether check instead.
        /// </summary>
        private static bool CanSkipToothScan(Tooth next)
        {
            return next.PreparationType == PreparationTypes.Missing || next.PreparationType == PreparationTypes.Antagonist || next.PreparationType == PreparationTypes.Healthy;
        }

        //Helper
        public static bool IsToothScanRequired(Tooth next)
        {
            // Pontic and scan-abutment teeth are excluded along with missing, antagonist and
            // healthy ones; they are covered, if at all, by pontic or abutment definitions.
            return next.PreparationType != PreparationTypes.Missing && next.PreparationType != PreparationTypes.Antagonist && next.PreparationType != PreparationTypes.Healthy && next.PreparationType != PreparationTypes.Pontic && !next.ScanAbutmentScan;
        }

        /// <summary>
        /// Two teeth share a scan unless both are crowns or inlays, in any mix. A crown next to an
        /// inlay gives false; a crown next to a pontic gives true.
        /// </summary>
        private bool ScanableTogether(Tooth t1, Tooth t2)
        {
            // A null on either side, or the same tooth twice, counts as compatible.
            if ((t1 == null && t2 != null) || (t1 != null && t2 == null) || (t1 == t2))
            {
                return true;
            }

            bool t1_split = t1.PreparationType == PreparationTypes.Inlay || t1.PreparationType == PreparationTypes.Crown;
            bool t2_split = t2.PreparationType == PreparationTypes.Inlay || t2.PreparationType == PreparationTypes.Crown;

            return !(t1_split && t2_split);
        }
    }
}
