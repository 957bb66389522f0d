/*
 * Builds the list of scan definitions that a tactile scanner works through for one treatment.
 * GetScanDefinitions either produces only merged preparation scans, or runs a fixed chain of
 * generators: scan abutments through a ScanDefinitionGeneratorImplantOnly, wax-up, situ, gingiva,
 * antagonist, then preparation and overview scans. Every generator in that chain is handed the
 * same list, and a parallel scanOrder list records each step's ScanDataType in call order.
 * Afterwards every definition gets the working copy's project name, naming is post-processed, and
 * outside multi-die treatments the list is sorted by jaw with scanOrder as input. Tooth grouping
 * rests on GetBlocksInJawWithPredicate, which cuts a jaw into runs of neighbouring teeth matching
 * a condition, and on GetPrepScanDefinitionsFromToothBlock, which splits a block's preparation
 * teeth into at most two scans, pushing a crown or inlay that directly follows another into the
 * second.
 */
using DentalConfig.ScanManager;
using dorlaNia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using System.Diagnostics;

namespace dorlaNia
{
    /// <summary>
    /// Overrides GetScanDefinitions of IScanDefinitionGenerator. Treatment, WorkingCopy, Warnings,
    /// DisplayDieIdFromDieId and the translation and naming helpers used throughout are not
    /// declared in this class.
    /// </summary>
    public class ScanDefinitionGeneratorTactile : IScanDefinitionGenerator
    {
        /// <summary>
        /// Built once in the constructor for ScanType.TactileScanOnePointWithCyl.
        /// CreateScanAbutmentScanDefinitions passes it the shared list, so its scan-abutment
        /// definitions go through the same project-name, naming and sort steps as this class's own
        /// definitions.
        /// </summary>
        private ScanDefinitionGeneratorImplantOnly sdgImplantOnly;

        /// <summary>
        /// Options that pick the branch in GetScanDefinitions and several file-name suffixes. The
        /// preparations-only branch writes UseScanPerUnit = false into this object, so that change
        /// stays visible after the call to anything holding the same settings instance.
        /// </summary>
        private ScanDefinitionGeneratorSettingsTactile _settings;

        /// <summary>
        /// Static, so one list is shared by every instance and may be replaced by any caller; it
        /// has no initializer and stays null until assigned.
        /// </summary>
        public static List<AntagonistType> AllowedAntagonistTypes { get; set; }


        /// <summary>
        /// Backing field for UpperJawTeeth; null until the first read.
        /// </summary>
        private List<Tooth> _UpperJawTeeth;

        /// <summary>
        /// Built on first read and cached: 16 new Tooth objects numbered 11 to 18 and then 28 down
        /// to 21. Later reads return the same list instance, so changes a caller makes to it
        /// persist.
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
        private List<Tooth> _LowerJawTeeth;

        /// <summary>
        /// Same lazy pattern for the lower jaw: 38 down to 31, then 41 to 48, 16 entries in all,
        /// cached after the first read.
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

        private PreparationTypes[] PrepTypes2SeparateTeeth = new PreparationTypes[] { PreparationTypes.Crown, PreparationTypes.Inlay, PreparationTypes.Missing };


        /// <summary>
        /// protected internal, so only code in the same assembly or a derived type can create an
        /// instance. A null settings object or a null settings.Treatment throws
        /// ArgumentNullException before any field is set.
        /// </summary>
        protected internal ScanDefinitionGeneratorTactile(ScanDefinitionGeneratorSettingsTactile settings)
        {
            if (settings == null) throw new ArgumentNullException("settings==null");
            if (settings.Treatment == null) throw new ArgumentNullException("settings.Treatment==null");

            this._settings = settings;
            // CreateAntagonistScanDefinitions and MergePreparationScanDefinitions read Treatment,
            // while most other generators in this class read WorkingCopy.
            this.Treatment = settings.Treatment;

            // wir benötigen einen sdg für das scanabutment-zeug
            sdgImplantOnly = new ScanDefinitionGeneratorImplantOnly(Treatment, ScanType.TactileScanOnePointWithCyl, false, false);
        }

        /// <summary>
        /// Entry point. Resets Warnings and fills a fresh list through one of two branches. It then
        /// stamps every definition with WorkingCopy.ProjectName, runs
        /// PostProcessScanDefinitionNaming and, for non-multi-die treatments, sorts the list. Each
        /// call builds new definition objects.
        /// </summary>
        public override IList<ExtendedScanDefinition> GetScanDefinitions()
        {
            // Cleared first so that warnings from an earlier call do not carry over into this one.
            this.Warnings = "";
            var scanDefList = new List<ExtendedScanDefinition>();
            // In the full branch, one ScanDataType is added per generator step, in call order, and
            // the list is handed to the sort below. The preparations-only branch never adds to it.
            var scanOrder = new List<ScanDataType>();

            // ForcePreparationsAsExtraJawScanOnly replaces the whole generator chain with merged
            // preparation scans only.
            if (_settings.ForcePreparationsAsExtraJawScanOnly)
            {
                GeneratePreparationsOnlyScanDefinitionList(scanDefList, scanOrder);
            }
            else
            {
                GenerateFullScanDefinitionList(scanDefList, scanOrder);
            }

            //// Jetzt müssen wir noch Projectname auf allen scnadefs gleich setzen (für das project.xml später notwendig):
            foreach (var scanDef in scanDefList)
            {
                scanDef.ProjectName = WorkingCopy.ProjectName;
            }

            // Runs after ProjectName is set on every definition and before sorting, so the naming
            // step sees the complete set, including the scan-abutment definitions from
            // sdgImplantOnly.
            PostProcessScanDefinitionNaming(scanDefList);

            // Multi-die treatments keep generation order. Otherwise the sort receives scanOrder,
            // whether the antagonist type is MushBite, and true. On the preparations-only path,
            // scanOrder is still empty at this point.
            if (!WorkingCopy.IsMultiDieTreatment)
            {
                //// Scans sortieren so dass oben - unten - beide am Ende (wird vom Scanner so gebraucht)
                UpperThenLowerThenBothScanDefinitionComparer.Sort(scanDefList, scanOrder, WorkingCopy.AntagonistType == AntagonistType.MushBite, true);
            }

            return scanDefList;
        }

        /// <summary>
        /// Preparations-only branch. It leaves scanOrder empty and, for multi-die treatments,
        /// leaves the list empty too, so GetScanDefinitions then returns no definitions.
        /// </summary>
        private void GeneratePreparationsOnlyScanDefinitionList(List<ExtendedScanDefinition> scanDefList, List<ScanDataType> scanOrder)
        {
            // Written into the shared settings object before the merge and not restored
            // afterwards.
            _settings.UseScanPerUnit = false;

            if (!WorkingCopy.IsMultiDieTreatment)
            {
                // true makes the optimized builder re-merge everything into at most one upper and
                // one lower preparation scan.
                CreatePreparationScanDefinitionsOptimized(scanDefList, true);
            }
        }

        /// <summary>
        /// Full branch. Calls each generator in a fixed order on the same list and records a
        /// matching ScanDataType after each call. scanOrder therefore lists the scan kinds in
        /// generation order, whether or not a generator added anything.
        /// </summary>
        private void GenerateFullScanDefinitionList(List<ExtendedScanDefinition> scanDefList, List<ScanDataType> scanOrder)
        {
            CreateScanAbutmentScanDefinitions(scanDefList);
            scanOrder.Add(ScanDataType.ScanAbutment);

            CreateWaxupScanDefinitions(scanDefList, DisplayDieIdFromDieId, false);
            scanOrder.Add(ScanDataType.Waxup);

            CreateSituScanDefinitions(scanDefList);
            scanOrder.Add(ScanDataType.Situ);

            CreateGingivaScanDefinitions(scanDefList, false);
            scanOrder.Add(ScanDataType.Gingiva);

            // Both gingiva steps record Gingiva, so that type appears twice in scanOrder. In
            // multi-die treatments with a lower separate-gingiva scan, the two calls build the
            // same single-tooth definitions, and the second call drops those whose file name is
            // already in the list.
            CreateGingivaScanAbutmentScanDefinitions(scanDefList);
            scanOrder.Add(ScanDataType.Gingiva);

            CreateAntagonistScanDefinitions(scanDefList);
            scanOrder.Add(ScanDataType.Antagonist);

            // bis hierher ist die Reihenfolge bei multidie - treatments prinzipiell egal:
            if (WorkingCopy.IsMultiDieTreatment)
            {
                // Multi-die treatments get one preparation scan over all teeth instead of the
                // per-jaw preparation and overview scans, and no Preparation or Overview entry is
                // recorded in scanOrder.
                scanDefList.Add(GetScanDefinitionForMultiDieTreatment());
            }
            else
            {
                // With the extra-jaw marker, overview-model scans come first. They are typed
                // Preparation although an Overview entry is recorded for them, and the per-unit
                // preparation scans below then carry the -extrajawscan suffix.
                if (_settings.UseExtraJawScanMarkerForScanPerUnit)
                {
                    CreateOverviewModelScanDefinitions(scanDefList);
                    scanOrder.Add(ScanDataType.Overview);
                }

                // Either setting gives one scan per tooth that needs a preparation scan; otherwise
                // teeth are grouped per block and merged per jaw.
                if (_settings.UseScanPerUnit || _settings.UseExtraJawScanMarkerForScanPerUnit)
                {
                    CreatePreparationScanDefinitions(scanDefList);
                }
                else
                {
                    // false keeps the per-jaw split into a first and a second scan that the
                    // optimized builder makes for blocks with directly successive crown or inlay
                    // teeth.
                    CreatePreparationScanDefinitionsOptimized(scanDefList, false);
                }
                scanOrder.Add(ScanDataType.Preparation);

                CreateOverviewScanDefinitions(scanDefList);
                scanOrder.Add(ScanDataType.Overview);
            }

            // Moves Preparation to the last place in scanOrder: List.Remove deletes its first
            // occurrence and Add appends it. For example, [..., Overview, Preparation, Overview]
            // becomes [..., Overview, Overview, Preparation]. In multi-die treatments no
            // Preparation was recorded, so Remove does nothing and Preparation is simply appended.
            if (_settings.UseExtraJawScanMarkerForScanPerUnit)
            {
                scanOrder.Remove(ScanDataType.Preparation);
                scanOrder.Add(ScanDataType.Preparation);
            }

        }

        /// <summary>
        /// Builds at most one overview scan per jaw. It holds that jaw's healthy teeth plus the
        /// teeth of pontic, scan-abutment or missing blocks that contain no healthy or inlay
        /// scan-abutment tooth. A jaw gets no definition when it has no teeth or none of these
        /// teeth.
        /// </summary>
        private void CreateOverviewScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            var ContraAndPonticTeeth = new List<Tooth>();
            // Selects block teeth for GetBlocksInJawWithPredicate: pontic or missing teeth, and
            // any tooth flagged for a scan abutment whatever its preparation type.
            Func<Tooth, bool> isToothContraOrPonticOrMissing = t => (t.PreparationType == PreparationTypes.Pontic || t.ScanAbutmentScan || t.PreparationType == PreparationTypes.Missing);

            // Anlegen Upperjaw startet hier
            if (WorkingCopy.TeethInUpperJaw != null && WorkingCopy.AnyToothInUpperJaw)
            {
                var IList2DetectContraAndPontic = new List<IList<Tooth>> { WorkingCopy.TeethInUpperJaw };

                
                // The list holds a single jaw, so this loop runs once and its result replaces the
                // empty list created above.
                foreach (var IList2SearchIn in IList2DetectContraAndPontic)
                {
                    // A block is kept only when none of its teeth is a healthy or inlay tooth with
                    // a scan abutment; kept blocks are flattened in sorted block order. A healthy
                    // tooth can match the predicate only through ScanAbutmentScan, which drops its
                    // block, so kept blocks hold no healthy teeth and the AddRange below adds no
                    // duplicates. Example: pontic 14 and scan-abutment crown 15, if neighbours,
                    // form one kept block; adding healthy 16 gives teeth 14, 15, 16.
                    ContraAndPonticTeeth = (GetBlocksInJawWithPredicate(IList2SearchIn, isToothContraOrPonticOrMissing)
                                                            .Where(block =>
                                                                        block.ToothInBlock.Count(
                                                                            a =>
                                                                                ((a.PreparationType == PreparationTypes.Healthy ||
                                                                                a.PreparationType == PreparationTypes.Inlay) && a.ScanAbutmentScan))
                                                                        == 0)
                                                            .SelectMany(
                                                                toothBlock => toothBlock.ToothInBlock,
                                                                (toothBlock, tooth) => tooth)
                                                            .ToList());
                }
                // Healthy teeth follow the block teeth in the jaw's own order; they are not merged
                // in by position.
                ContraAndPonticTeeth.AddRange(WorkingCopy.TeethInUpperJaw.Where(a => a.PreparationType == PreparationTypes.Healthy).ToList());
                
                if (ContraAndPonticTeeth.Count > 0)
                {
                    // One definition for the whole jaw, e.g. project P gives P-upperjaw plus
                    // MESH_EXT. The strategy and the file-name key come from helpers that receive
                    // Treatment.
                    var singleScan = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw" + DentalProjectNaming.MESH_EXT,
                        Strategy = GetScanTypeForUpper(Treatment, ScanType.OverviewScan),
                        Teeth = ContraAndPonticTeeth,
                        Description = ConfigBase.Translation["InsertFullModel.Upper"],
                        FileNameUserFriendly = ConfigBase.Translation[GetScanDescriptionForUpper(Treatment, "FileName.OverviewScan.Upper")],
                        ScanDataType = ScanDataType.Overview
                    };
                    scanDefList.Add(singleScan);
                }
            }



            // Anlegen Lowerjaw startet hier
            ContraAndPonticTeeth = new List<Tooth>();
            // Lower jaw, with the same selection rules as the upper jaw, written to a -lowerjaw
            // file.
            if (WorkingCopy.TeethInLowerJaw != null && WorkingCopy.AnyToothInLowerJaw)
            {
                var IList2DetectContraAndPontic = new List<IList<Tooth>> { WorkingCopy.TeethInLowerJaw };

                
                foreach (var IList2SearchIn in IList2DetectContraAndPontic)
                {
                    ContraAndPonticTeeth = (GetBlocksInJawWithPredicate(IList2SearchIn, isToothContraOrPonticOrMissing)
                                                            .Where(block =>
                                                                        block.ToothInBlock.Count(
                                                                            a =>
                                                                                ((a.PreparationType == PreparationTypes.Healthy ||
                                                                                a.PreparationType == PreparationTypes.Inlay) && a.ScanAbutmentScan))
                                                                        == 0)
                                                            .SelectMany(
                                                                toothBlock => toothBlock.ToothInBlock,
                                                                (toothBlock, tooth) => tooth)
                                                            .ToList());
                }
                ContraAndPonticTeeth.AddRange(WorkingCopy.TeethInLowerJaw.Where(a => a.PreparationType == PreparationTypes.Healthy).ToList());

                if (ContraAndPonticTeeth.Count > 0)
                {
                    var singleScan = new ExtendedScanDefinition
                    {
                        OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw" + DentalProjectNaming.MESH_EXT,
                        Strategy = GetScanTypeForLower(Treatment, ScanType.OverviewScan),
                        Teeth = ContraAndPonticTeeth,
                        Description = ConfigBase.Translation["InsertFullModel.Lower"],
                        FileNameUserFriendly = ConfigBase.Translation[GetScanDescriptionForLower(Treatment, "FileName.OverviewScan.Lower")],
                        ScanDataType = ScanDataType.Overview
                    };
                    scanDefList.Add(singleScan);
                }
            }
        }

        /// <summary>
        /// Used only with the extra-jaw marker. For each jaw, builds one overview-strategy scan
        /// typed Preparation over the teeth matched below, in the jaw's own order; a jaw with no
        /// match adds nothing.
        /// </summary>
        private void CreateOverviewModelScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition singleScan;

            // && binds tighter than ||, so this accepts healthy teeth without a scan abutment and
            // every inlay tooth, whether or not it has a scan abutment.
            Func<Tooth, bool> isToothHealthyWithoutScanAbutmentOrInlay = t => !t.ScanAbutmentScan && t.PreparationType == PreparationTypes.Healthy || t.PreparationType == PreparationTypes.Inlay;

            // A deferred query: Any, Select and ToList below each re-run the filter over the jaw's
            // teeth.
            var teethUpper = WorkingCopy.TeethInUpperJaw.Where(isToothHealthyWithoutScanAbutmentOrInlay);
            if (teethUpper.Any())
            {
                var toothNums = teethUpper.Select(tooth => tooth.Number.ToString() ?? "").ToArray();

                // Example: matched upper teeth 11 and 21 give file P-11-21 plus MESH_EXT, and the
                // tooth text "11 21" for the user-facing name.
                var toothNumsConcat = string.Join("-", toothNums);
                singleScan = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + toothNumsConcat + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.OverviewScan,
                    Teeth = teethUpper.ToList(),
                    Description = ConfigBase.Translation["InsertPreparations.Upper"],
                    FileNameUserFriendly = ConfigBase.Translation.StringFormat("FileName.OverviewPreparationsScan", new object[] { string.Join(" ", toothNums) }),
                    ScanDataType = ScanDataType.Preparation
                };
                scanDefList.Add(singleScan);
            }

            var teethLower = WorkingCopy.TeethInLowerJaw.Where(isToothHealthyWithoutScanAbutmentOrInlay);
            if (teethLower.Any())
            {
                var toothNums = teethLower.Select(tooth => tooth.Number.ToString() ?? "").ToArray();
                var toothNumsConcat = string.Join("-", toothNums);


                singleScan = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + toothNumsConcat + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.OverviewScan,
                    Teeth = teethLower.ToList(),
                    Description = ConfigBase.Translation["InsertPreparations.Lower"],
                    FileNameUserFriendly = ConfigBase.Translation.StringFormat("FileName.OverviewPreparationsScan", new object[] { string.Join(" ", toothNums) }),
                    ScanDataType = ScanDataType.Preparation
                };
                scanDefList.Add(singleScan);
            }
        }

        /// <summary>
        /// Multi-die treatments only. Builds one preparation scan over every tooth of the working
        /// copy, saved as the project name plus MESH_EXT with no tooth list and labelled by die
        /// ids. ScanDataType is not set.
        /// </summary>
        private ExtendedScanDefinition GetScanDefinitionForMultiDieTreatment()
        {
            var scanDef = new ExtendedScanDefinition { Strategy = ScanType.PreparationScan, OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + DentalProjectNaming.MESH_EXT };

            scanDef.Teeth = WorkingCopy.Teeth;

            var teethString = IScanDefinitionGenerator.GetTeethNumberLocalized(scanDef.Teeth);

            // aber unser Titeltext für den Scan soll uns noch die DieIds anzeigen
            if (this.WorkingCopy.IsMultiDieTreatment)
            {
                // The caller runs this method only for multi-die treatments, so this replacement
                // always happens and the localized numbers from above are discarded.
                teethString = scanDef.ToothNumber.Select(id => DisplayDieIdFromDieId(id)).ToList();
            }
            // The label count picks the singular or plural translation key; the same labels,
            // joined with spaces, fill both texts.
            bool single = teethString.Count == 1;
            scanDef.Description = string.Format(ConfigBase.Translation[single ? "InsertTooth" : "InsertTeeth"],
                                                                            ListUtils.ListAsString(teethString, " "));
            scanDef.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.PreparationScanSingle" : "FileName.PreparationScanPlural"],
                                                                            ListUtils.ListAsString(teethString, " "));
            return scanDef;
        }

        /// <summary>
        /// separater Prep tactile scan für uns dann nur noch im Prinzip für den ausdruck
        /// </summary>
        /// <param name="treatment"></param>
        /// <param name="toothId"></param>
        /// <returns></returns>
        public static ExtendedScanDefinition GetScanDefinitionForSingleTooth(int toothId, Treatment treatment)
        {
            // Static helper that works from the passed treatment rather than from instance state.
            // Multi-die treatments return null, which callers must handle.
            if (treatment.IsMultiDieTreatment)
                return null;

            // Uses the treatment's tooth with this number when there is one. Otherwise it creates
            // a new Tooth carrying only the number, which is not added to the treatment. A null
            // Teeth list also takes this fallback.
            var tooth = treatment.Teeth != null && treatment.Teeth.FirstOrDefault(a => a.Number == toothId) != null ?
                            treatment.Teeth.FirstOrDefault(a => a.Number == toothId)
                            : new Tooth() { Number = toothId };

            String toothNumber;
            // Example: project P and tooth 36 give P-36 plus MESH_EXT; ScanDataType is left unset.
            var singleScan = new ExtendedScanDefinition
            {
                OutputFilename = treatment.ProjectPath + "\\" + treatment.ProjectName + "-" + toothId + DentalProjectNaming.MESH_EXT,
                Strategy = ScanType.PreparationScan,
                Teeth = new List<Tooth>() { tooth }
            };
            toothNumber = IScanDefinitionGenerator.GetTeethNumberLocalized(tooth);
            singleScan.Description = string.Format(ConfigBase.Translation["InsertTooth"],
                                                            toothNumber);
            singleScan.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"],
                                                                    toothNumber);
            return singleScan;
        }

        /// <summary>
        /// Per-unit variant: one definition per tooth of the working copy, in that list's order,
        /// skipping teeth for which GetScanDefinitionFromTooth returns null.
        /// </summary>
        private void CreatePreparationScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            foreach (var tooth in WorkingCopy.Teeth)
            {
                var scandef = GetScanDefinitionFromTooth(tooth);
                if (scandef != null)
                {
                    scanDefList.Add(scandef);
                }
            }
        }

        /// <summary>
        /// Cuts one jaw into blocks. A block is a run of consecutive teeth, after sorting by
        /// extended tooth number, that all match the predicate, where each tooth is a neighbour of
        /// the one before according to ToothServices. Teeth failing the predicate end a block and
        /// belong to none. A null jaw gives an empty list.
        /// </summary>
        private List<ToothBlock> GetBlocksInJawWithPredicate(IList<Tooth> teethInJaw1, Func<Tooth, bool> predicate)
        {
            List<ToothBlock> ToothBlocks = new List<ToothBlock>();
            if (teethInJaw1 == null) { return ToothBlocks; };

            int n = 0;
            int lenlist = teethInJaw1.Count;
            // Sorting a copy leaves the caller's list order unchanged; the copy holds the same
            // Tooth objects, so blocks refer to the caller's teeth.
            var teethInJaw = new List<Tooth>(teethInJaw1);

            // sortieren nach zahnreihenfolge
            teethInJaw.Sort(new Comparison<Tooth>((t1, t2) => ToothServices.TOOTH_NUMBER_TO_EXTENDED(t1.Number).CompareTo(ToothServices.TOOTH_NUMBER_TO_EXTENDED(t2.Number))));

            // Each pass either runs out of teeth while skipping or adds a block of at least one
            // tooth. The tooth where a block starts matches the predicate and n == last lets it
            // in, so n always advances and the loop ends.
            while (n < lenlist)
            {
                // erster Zahn soll contra oder pontic sein:
                while (n < lenlist && !predicate.Invoke(teethInJaw[n]))
                    n++;

                if (n < lenlist)
                {
                    // A break in neighbourhood ends the block without consuming the tooth, so the
                    // next pass starts a new block there. Example: matching teeth 14, 15 and 17
                    // give blocks [14, 15] and [17] when 15 and 17 are not neighbours.
                    var nStart = n;
                    var last = n;
                    //solange n < list, current contra oder pontic und current = last oder current nachbar von last
                    //ist current nachbar bedeutet abs(current.number - last.number) == 1 oder == 7
                    while (n < lenlist && predicate.Invoke(teethInJaw[n]) && (n == last || ToothServices.TOOTH_NUMBERS_ARE_NEIGHBORS(teethInJaw[last].Number, teethInJaw[n].Number)))
                    {
                        last = n;
                        n++;
                    }
                    //zahne von n1 bis n-1 sind contra oder pontic und nachbarn
                    var n2 = Math.Min(n, lenlist);
                    // The inner loops never move n past lenlist, so n2 equals n and the block
                    // holds teeth nStart to n-1.
                    var toothBlock = new ToothBlock();
                    for (int i = nStart; i < n2; i++)
                    {
                        toothBlock.AddTooth(teethInJaw[i]);
                    }
                    ToothBlocks.Add(toothBlock);
                }
            }
            return ToothBlocks;
        }

        /// <summary>
        /// Builds one standard pontic scan per jaw from the same block selection as the overview
        /// scans: pontic, scan-abutment or missing blocks without a healthy or inlay scan-abutment
        /// tooth. The definition is always built but is added only when the extra-jaw marker
        /// setting is off.
        /// </summary>
        private void CreatePonticScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            Func<Tooth, bool> isToothContraOrPonticOrMissing = t => (t.PreparationType == PreparationTypes.Pontic || t.ScanAbutmentScan || t.PreparationType == PreparationTypes.Missing);

            List<IList<Tooth>> IList2DetectContraAndPontic = new List<IList<Tooth>>();
            if (WorkingCopy.TeethInUpperJaw != null)
                IList2DetectContraAndPontic.Add(WorkingCopy.TeethInUpperJaw);

            if (WorkingCopy.TeethInLowerJaw != null)
                IList2DetectContraAndPontic.Add(WorkingCopy.TeethInLowerJaw);


            foreach (var IList2SearchIn in IList2DetectContraAndPontic)
            {
                var ContraAndPonticTeeth =   GetBlocksInJawWithPredicate(IList2SearchIn, isToothContraOrPonticOrMissing)
                                                            .Where
                                                                    (block =>
                                                                        (block
                                                                            .ToothInBlock
                                                                            .Count(a =>
                                                                                        ((a.PreparationType == PreparationTypes.Healthy || 
                                                                                          a.PreparationType == PreparationTypes.Inlay
                                                                                          ) && a.ScanAbutmentScan))
                                                                        ) == 0)
                                                            .SelectMany
                                                                    (
                                                                        toothBlock => toothBlock.ToothInBlock,
                                                                        (toothBlock, tooth) => tooth
                                                                    )
                                                            .ToList();

                if (ContraAndPonticTeeth.Count > 0)
                {
                    var singleScan = new ExtendedScanDefinition
                       {
                           Teeth = ContraAndPonticTeeth,
                           Strategy = ScanType.StandardScan,
                           ScanDataType = ScanDataType.Pontic
                       };
                    // Example: block teeth 14 and 15 give P-14-15 plus MESH_EXT, in sorted block
                    // order.
                    singleScan.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(
                                                                                                            @singleScan.Teeth.Select(
                                                                                                                t => t.Number).ToList(), "-") +
                                            DentalProjectNaming.MESH_EXT;

                    String toothNumber;
                    toothNumber = ListUtils.ListAsString(ScanDefinitionGeneratorTactile.GetTeethNumberLocalized(singleScan.Teeth), " ");
                    singleScan.Description = string.Format(ConfigBase.Translation["InsertTooth"],
                                                                                    toothNumber);
                    singleScan.FileNameUserFriendly = ConfigBase.Translation.StringFormat("FileName.PonticScan",
                                                                                new object[] { toothNumber });
                    if (!_settings.UseExtraJawScanMarkerForScanPerUnit)
                    {
                        scanDefList.Add(singleScan);
                    }
                }
            }
        }

        /// <summary>
        /// Builds overview scans of healthy teeth per jaw. With UseScanPerUnit there is one scan
        /// per block of neighbouring healthy teeth; otherwise one scan per jaw combines all its
        /// healthy blocks. Singular or plural keys follow each definition's tooth count.
        /// </summary>
        private void CreateHealthyScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            Func<Tooth, bool> isToothHealthy = t => (t.PreparationType == PreparationTypes.Healthy);

            List<IList<Tooth>> IList2DetectContraAndPontic = new List<IList<Tooth>>();
            if (WorkingCopy.TeethInUpperJaw != null)
                IList2DetectContraAndPontic.Add(WorkingCopy.TeethInUpperJaw);

            if (WorkingCopy.TeethInLowerJaw != null)
                IList2DetectContraAndPontic.Add(WorkingCopy.TeethInLowerJaw);


            foreach (var IList2SearchIn in IList2DetectContraAndPontic)
            {
                var bloecke = GetBlocksInJawWithPredicate(IList2SearchIn, isToothHealthy);
                if (_settings.UseScanPerUnit)
                {
                    foreach (var toothBlock in bloecke)
                    {
                        var singleScan = new ExtendedScanDefinition
                        {
                            Teeth = toothBlock.ToothInBlock,
                            Strategy = ScanType.OverviewScan,
                            ScanDataType = ScanDataType.Healthy
                        };
                        singleScan.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(@singleScan.Teeth.Select(t => t.Number).ToList(), "-") + DentalProjectNaming.MESH_EXT;

                        string toothNumber = ListUtils.ListAsString(ScanDefinitionGeneratorTactile.GetTeethNumberLocalized(singleScan.Teeth), " ");
                        bool single = singleScan.Teeth.Count == 1;
                        singleScan.Description = string.Format(ConfigBase.Translation[single ? "InsertHealthyTooth" : "InsertHealthyTeeth"], toothNumber);
                        singleScan.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.HealthyScan.Single" : "FileName.HealthyScan"], 
                                                                        new object[] { toothNumber });
                        scanDefList.Add(singleScan);
                    }
                }
                else
                {
                    // All healthy blocks of the jaw, flattened in sorted order; a jaw without
                    // healthy teeth adds nothing.
                    var ContraAndPonticTeeth =  bloecke
                                                       .SelectMany
                                                               (
                                                                   toothBlock => toothBlock.ToothInBlock,
                                                                   (toothBlock, tooth) => tooth
                                                               )
                                                       .ToList();

                    if (ContraAndPonticTeeth.Any())
                    {
                        var singleScan = new ExtendedScanDefinition
                        {
                            Teeth = ContraAndPonticTeeth,
                            Strategy = ScanType.OverviewScan,
                            ScanDataType = ScanDataType.Healthy
                        };
                        singleScan.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(@singleScan.Teeth.Select(
                                                                                                                                                                                        t => t.Number).ToList(),
                                                                                                                                                                                        "-") +
                                                                                                                        DentalProjectNaming.MESH_EXT;

                        String toothNumber;
                        toothNumber = ListUtils.ListAsString(ScanDefinitionGeneratorTactile.GetTeethNumberLocalized(singleScan.Teeth)," ");
                        bool single = singleScan.Teeth.Count == 1;
                        singleScan.Description = string.Format(ConfigBase.Translation[single ? "InsertHealthyTooth" : "InsertHealthyTeeth"],
                                                                                        toothNumber);
                        singleScan.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.HealthyScan.Single" : "FileName.HealthyScan"],
                                                                                    new object[] { toothNumber });
                        scanDefList.Add(singleScan);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for teeth that need no preparation scan (see IsToothScanRequiredForPrep),
        /// so callers skip them.
        /// </summary>
        private ExtendedScanDefinition GetScanDefinitionFromTooth(Tooth tooth)
        {
            if (!IsToothScanRequiredForPrep(tooth)) return null;

            String toothNumber;
            // Example: project P, tooth 14 and the marker setting on give P-14-extrajawscan plus
            // MESH_EXT; with the setting off the name is P-14 plus MESH_EXT.
            String ExtraJawScanMarker = _settings.UseExtraJawScanMarkerForScanPerUnit ? "-extrajawscan" : "";
            var singleScan = new ExtendedScanDefinition
            {
                OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + tooth.Number + ExtraJawScanMarker + DentalProjectNaming.MESH_EXT,
                Strategy = ScanType.PreparationScan,
                ScanDataType = ScanDataType.Preparation,
                Teeth = new List<Tooth>() { tooth }
            };
            // Multi-die treatments show the die id text instead of the localized tooth number.
            toothNumber = WorkingCopy.IsMultiDieTreatment ? DisplayDieIdFromDieId(tooth.Number) : IScanDefinitionGenerator.GetTeethNumberLocalized(tooth);
            singleScan.Description = string.Format(ConfigBase.Translation["InsertTooth"], toothNumber);
            singleScan.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"], toothNumber);

            return singleScan;
        }

        /// <summary>
        /// Returns null for anything but a pontic. Otherwise builds one standard scan of that
        /// tooth, saved as the project name, a dash and the tooth number, and labelled with the
        /// preparation-scan translation keys.
        /// </summary>
        private ExtendedScanDefinition GetPonticScanDefinitionFromTooth(Tooth tooth)
        {
            if (tooth.PreparationType != PreparationTypes.Pontic)
                return null;

            String toothNumber;
            var singleScan = new ExtendedScanDefinition
            {
                OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + tooth.Number + DentalProjectNaming.MESH_EXT,
                Strategy = ScanType.StandardScan,
                ScanDataType = ScanDataType.Pontic,
                Teeth = new List<Tooth>() { tooth }
            };
            toothNumber =  WorkingCopy.IsMultiDieTreatment ? DisplayDieIdFromDieId(tooth.Number) : IScanDefinitionGenerator.GetTeethNumberLocalized(tooth);
            singleScan.Description = string.Format(ConfigBase.Translation["InsertTooth"],
                                                            toothNumber);
            singleScan.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PreparationScanSingle"],
                                                                    toothNumber);
            return singleScan;
        }

        /// <summary>
        /// Delegates to the implant-only generator, which receives the same list.
        /// </summary>
        private void CreateScanAbutmentScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            sdgImplantOnly.CreateScanAbutmentScanDefinitions(scanDefList);
            return;
        }

        /// <summary>
        /// Adds situ scans. Multi-die treatments that need a lower situ scan get only that one and
        /// nothing for the upper jaw. Otherwise there is an upper and a lower situ scan, each added
        /// when its separate-situ flag is set, holding the teeth the working copy lists for it.
        /// </summary>
        private void CreateSituScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            ExtendedScanDefinition singleScan;
            IList<string> toothNumber = new List<string>();
            if (WorkingCopy.IsMultiDieTreatment && WorkingCopy.IsSeparateSituScanRequiredLower)
            {
                singleScan = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-situ" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.StandardScan,
                    ScanDataType = ScanDataType.Situ,
                    Teeth = WorkingCopy.SeparateSituScanTeethLower
                };

                toothNumber = GetTeethNumberLocalized(singleScan.Teeth);
                // Always true inside this branch, so these labels always use die ids.
                if (WorkingCopy.IsMultiDieTreatment)
                {
                    toothNumber = singleScan.ToothNumber.Select((id) => DisplayDieIdFromDieId(id)).ToList();
                }

                singleScan.Description = ConfigBase.Translation["InsertSitu.MultiDie"];
                singleScan.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.MultiDie"], ListUtils.ListAsString(toothNumber, " "));
                singleScan.ColorKeyForAll = "Scan.Situ";
                scanDefList.Add(singleScan);
                return;
            }
            // Reached for non-multi-die treatments and for multi-die ones without a lower situ
            // scan; the multi-die check inside still switches the labels to die ids.
            if (WorkingCopy.IsSeparateSituScanRequiredUpper)
            {
                singleScan = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-situ" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.StandardScan,
                    Teeth = WorkingCopy.SeparateSituScanTeethUpper
                };

                toothNumber = GetTeethNumberLocalized(singleScan.Teeth);
                if (WorkingCopy.IsMultiDieTreatment)
                {
                    toothNumber = singleScan.ToothNumber.Select((id) => DisplayDieIdFromDieId(id)).ToList();
                }

                singleScan.Description = ConfigBase.Translation["InsertSitu.Upper"];
                singleScan.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Upper"], ListUtils.ListAsString(toothNumber, " "));
                singleScan.ColorKeyForAll = "Scan.Situ";
                singleScan.ScanDataType = ScanDataType.Situ;
                scanDefList.Add(singleScan);
            }
            if (WorkingCopy.IsSeparateSituScanRequiredLower)
            {
                singleScan = new ExtendedScanDefinition
                {
                    OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-situ" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.StandardScan,
                    Teeth = WorkingCopy.SeparateSituScanTeethLower
                };

                toothNumber = GetTeethNumberLocalized(singleScan.Teeth);
                if (WorkingCopy.IsMultiDieTreatment)
                {
                    toothNumber = singleScan.ToothNumber.Select((id) => DisplayDieIdFromDieId(id)).ToList();
                }

                singleScan.Description = ConfigBase.Translation["InsertSitu.Lower"];
                singleScan.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.SituScan.Lower"], ListUtils.ListAsString(toothNumber, " "));
                singleScan.ColorKeyForAll = "Scan.Situ";
                singleScan.ScanDataType = ScanDataType.Situ;
                scanDefList.Add(singleScan);
            }
        }

        /// <summary>
        /// Only the MushBite antagonist type is supported; any other type records a translated
        /// error through AppendError and adds no scan. Reads Treatment rather than WorkingCopy.
        /// </summary>
        private void CreateAntagonistScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            if (Treatment.AntagonistType != AntagonistType.MushBite)
            {
                AppendError(ConfigBase.Translation.StringFormat("AntagonistNotSupported", TranslateAntagonist(Treatment.AntagonistType)));
                return;
            }
            ExtendedScanDefinition singleScan = null;
            List<string> toothNumber = new List<string>();
            // An upper antagonist scan is made only when the lower jaw has teeth, and a lower one
            // only when the upper jaw has teeth.
            if (Treatment.IsUpperAntagonist && Treatment.AnyToothInLowerJaw)
            {
                singleScan = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-upperjaw" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.BiteImpressionScan,
                    ScanDataType = ScanDataType.Antagonist,
                    Teeth = Treatment.TeethInUpperJaw
                };

                toothNumber = GetTeethNumberLocalized(singleScan.Teeth);

                singleScan.Description = ConfigBase.Translation["PatientAntagonist.Upper"];
                singleScan.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PatientAntagonistScan.Upper"], ListUtils.ListAsString(@toothNumber, " "));
                singleScan.ColorKeyForAll = "Scan.Antagonist";

            }
            // Runs after the upper check and reuses singleScan, so when both conditions hold the
            // lower definition replaces the upper one.
            if (Treatment.IsLowerAntagonist && Treatment.AnyToothInUpperJaw)
            {
                singleScan = new ExtendedScanDefinition
                {
                    OutputFilename = Treatment.ProjectPath + "\\" + Treatment.ProjectName + "-lowerjaw" + DentalProjectNaming.MESH_EXT,
                    Strategy = ScanType.BiteImpressionScan,
                    ScanDataType = ScanDataType.Antagonist,
                    Teeth = Treatment.TeethInLowerJaw
                };

                toothNumber = GetTeethNumberLocalized(singleScan.Teeth);

                singleScan.Description = ConfigBase.Translation["PatientAntagonist.Lower"];
                singleScan.FileNameUserFriendly = string.Format(ConfigBase.Translation["FileName.PatientAntagonistScan.Lower"], ListUtils.ListAsString(@toothNumber, " "));
                singleScan.ColorKeyForAll = "Scan.Antagonist";
            }
            // At most one antagonist definition is appended per call.
            if (singleScan != null)

                scanDefList.Add(singleScan);
            return;
        }

        /// <summary>
        /// Gingiva scans for blocks. Multi-die treatments with a lower separate-gingiva scan get
        /// one single-tooth definition per listed tooth and return. Otherwise each jaw is cut into
        /// blocks of pontic, scan-abutment, separate-gingiva or missing teeth, and each jaw gets
        /// one definition covering its qualifying blocks.
        /// </summary>
        private void CreateGingivaScanDefinitions(List<ExtendedScanDefinition> scanDefList, bool DisplayToothNumber)
        {
            if (WorkingCopy.IsMultiDieTreatment && WorkingCopy.IsSeparateGingivaScanRequiredLower)
            {
                                                
                foreach (var ToothGingivaScanTac in WorkingCopy.SeparateGingivaScanTeethLower)
                {
                    scanDefList.Add(CreateSingleGingivaScanDefinition(ToothGingivaScanTac));
                }
                return;
            }

            Func<Tooth, bool> isToothContraOrPonticOrMissingOrMustGingivaSeparately = t => (t.PreparationType == PreparationTypes.Pontic || t.ScanAbutmentScan || t.SeparateGingivaScan || t.PreparationType == PreparationTypes.Missing);
            List<IList<Tooth>> IList2DetectContraAndPontic = new List<IList<Tooth>>();

            if (WorkingCopy.TeethInUpperJaw != null)
                IList2DetectContraAndPontic.Add(WorkingCopy.TeethInUpperJaw);

            foreach (var IList2SearchIn in IList2DetectContraAndPontic)
            {
                // A block qualifies when it is not a single tooth that is both separate-gingiva
                // and scan-abutment, and it contains at least one separate-gingiva tooth or a
                // healthy or inlay tooth with a scan abutment. Teeth that are both
                // separate-gingiva and scan-abutment are collected by
                // CreateGingivaScanAbutmentScanDefinitions when the jaw's separate-gingiva flag is
                // set.
                var ContraAndPonticTeeth = GetBlocksInJawWithPredicate(IList2SearchIn, isToothContraOrPonticOrMissingOrMustGingivaSeparately)
                                                            .Where
                                                                    (block => (block
                                                                                    .ToothInBlock.Count != 1 || !(block.ToothInBlock[0].SeparateGingivaScan && block.ToothInBlock[0].ScanAbutmentScan)
                                                                    ) && (block
                                                                        .ToothInBlock
                                                                        .Count(a =>
                                                                                    ((a.PreparationType == PreparationTypes.Healthy ||
                                                                                      a.PreparationType == PreparationTypes.Inlay
                                                                                      ) && a.ScanAbutmentScan) || a.SeparateGingivaScan)) > 0
                                                                    )
                                                            .SelectMany
                                                            (
                                                                toothBlock => toothBlock.ToothInBlock,
                                                                (toothBlock, tooth) => tooth
                                                            )
                                                            .ToList();

                if (ContraAndPonticTeeth.Count > 0)
                {
                    var singleScan = new ExtendedScanDefinition
                    {
                        Teeth = ContraAndPonticTeeth,
                        Strategy = ScanType.StandardScan,
                        ScanDataType = ScanDataType.Gingiva
                    };
                    // No -gingiva suffix here, e.g. P-14-15 plus MESH_EXT, unlike the single-tooth
                    // and scan-abutment gingiva files.
                    singleScan.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(
                                                                                                            @singleScan.Teeth.Select(
                                                                                                                t => t.Number).ToList(), "-") +
                                         DentalProjectNaming.MESH_EXT;

                    String toothNumber1;
                    toothNumber1 = ListUtils.ListAsString(ScanDefinitionGeneratorTactile.GetTeethNumberLocalized(singleScan.Teeth), " ");
                    singleScan.Description = string.Format(ConfigBase.Translation["InsertTooth"],
                                                                                    toothNumber1);
                    // The upper user-facing name is the plain translation; the lower one below
                    // formats the tooth numbers into its key.
                    singleScan.FileNameUserFriendly = ConfigBase.Translation["FileName.GingivaScanTactile.Upper"];
                    scanDefList.Add(singleScan);
                }
            }

            List<IList<Tooth>> IList2DetectContraAndPontic2 = new List<IList<Tooth>>();
            if (WorkingCopy.TeethInLowerJaw != null)
                IList2DetectContraAndPontic2.Add(WorkingCopy.TeethInLowerJaw);

            foreach (var IList2SearchIn in IList2DetectContraAndPontic2)
            {
                var ContraAndPonticTeeth = GetBlocksInJawWithPredicate(IList2SearchIn, isToothContraOrPonticOrMissingOrMustGingivaSeparately)
                                                            .Where
                                                                    (block => (block
                                                                                    .ToothInBlock.Count != 1 || !(block.ToothInBlock[0].SeparateGingivaScan && block.ToothInBlock[0].ScanAbutmentScan)
                                                                    ) && (block
                                                                        .ToothInBlock
                                                                        .Count(a =>
                                                                                    ((a.PreparationType == PreparationTypes.Healthy ||
                                                                                      a.PreparationType == PreparationTypes.Inlay
                                                                                      ) && a.ScanAbutmentScan) || a.SeparateGingivaScan)) > 0
                                                                    )
                                                            .SelectMany
                                                            (
                                                                toothBlock => toothBlock.ToothInBlock,
                                                                (toothBlock, tooth) => tooth
                                                            )
                                                            .ToList();
                if (ContraAndPonticTeeth.Count > 0)
                {
                    var singleScan = new ExtendedScanDefinition
                    {
                        Teeth = ContraAndPonticTeeth,
                        Strategy = ScanType.StandardScan,
                        ScanDataType = ScanDataType.Gingiva
                    };
                    singleScan.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(
                                                                                                            @singleScan.Teeth.Select(
                                                                                                                t => t.Number).ToList(), "-") +
                                         DentalProjectNaming.MESH_EXT;

                    var toothNumber1 = ListUtils.ListAsString(ScanDefinitionGeneratorTactile.GetTeethNumberLocalized(singleScan.Teeth), " ");
                    singleScan.Description = string.Format(ConfigBase.Translation["InsertTooth"],
                                                                                    toothNumber1);
                    singleScan.FileNameUserFriendly = ConfigBase.Translation.StringFormat("FileName.GingivaScanTactile.Lower", new object[] { toothNumber1 });
                    scanDefList.Add(singleScan);
                }
            }
        }

        /// <summary>
        /// Gingiva scans for scan-abutment teeth. Multi-die treatments with a lower
        /// separate-gingiva scan get single-tooth definitions not yet in the list. Otherwise each
        /// jaw whose flag is set gets one definition, lower jaw first, holding that jaw's teeth
        /// with both ScanAbutmentScan and SeparateGingivaScan set.
        /// </summary>
        private void CreateGingivaScanAbutmentScanDefinitions(List<ExtendedScanDefinition> scanDefList)
        {
            // es wird immer nur ein Zahn auf einmal gescannt. Wieviele Dies überhaupt vorhanden sind,
            // steht im Treatmentobjekt
            if (WorkingCopy.IsMultiDieTreatment && WorkingCopy.IsSeparateGingivaScanRequiredLower)
            {
                // da es nur sein kann, dass lower dies vorhanden sind, ist nur dann zu handeln, wenn lower dann auch wirklich vorhanden ist.
                foreach (var ToothGingivaScanTac in WorkingCopy.SeparateGingivaScanTeethLower)
                {
                    var gingivaScan = CreateSingleGingivaScanDefinition(ToothGingivaScanTac);
                    // CreateGingivaScanDefinitions has already added the same single-tooth
                    // definitions in this case; matching on OutputFilename keeps each file once,
                    // so a second P-3-gingiva is skipped.
                    if (!scanDefList.Any(s => s.OutputFilename == gingivaScan.OutputFilename))
                    {
                        scanDefList.Add(gingivaScan);
                    }
                }
            }
            else
            {
                // hier begins das "normale" Gingiva - Scannen ohne speziellen Multidie Treatment Fall
                if (WorkingCopy.IsSeparateGingivaScanRequiredLower)
                {
                    var lowerTeeth = new List<Tooth>();
                    // Only teeth with both flags set, in the jaw's order; an empty result adds
                    // nothing even though the jaw flag is set.
                    lowerTeeth = WorkingCopy.TeethInLowerJaw.Where(a => a.ScanAbutmentScan && a.SeparateGingivaScan).ToList();
                    if (lowerTeeth.Count > 0)
                    {
                        var singleScan = new ExtendedScanDefinition
                        {
                            Strategy = ScanType.StandardScan,
                            ScanDataType = ScanDataType.Gingiva,
                            Teeth = lowerTeeth
                        };
                        // Example: teeth 44 and 45 give P-44-45-gingiva plus MESH_EXT.
                        singleScan.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(
                                                                                                        @singleScan.Teeth.Select(
                                                                                                            t => t.Number).ToList(), "-") +
                                                                                                        "-gingiva" + DentalProjectNaming.MESH_EXT;
                        singleScan.ColorKeyForAll = "Scan.Gingiva";

                        var toothString = WorkingCopy.IsMultiDieTreatment ? ListUtils.ListAsString(@singleScan.Teeth.Select(t => DisplayDieIdFromDieId(t.Number)).ToList(), " ")
                                                                            : ListUtils.ListAsString(ScanDefinitionGeneratorTactile.GetTeethNumberLocalized(singleScan.Teeth), " ");
                        // One tooth picks the .Single keys, more than one picks the .Multiple
                        // keys.
                        singleScan.Description = ConfigBase.Translation.StringFormat(singleScan.Teeth.Count == 1 ? "FineGingivaScan.Single" : "FineGingivaScan.Multiple",
                                                                                                        new object[] { toothString });
                        singleScan.FileNameUserFriendly = ConfigBase.Translation.StringFormat(singleScan.Teeth.Count == 1 ? "FileName.FineGingivaScan.Single" : "FileName.FineGingivaScan.Multiple",
                                                                                                        new object[] { toothString });
                        scanDefList.Add(singleScan);
                    }
                }
                // Upper jaw, with the same rules; here lower definitions come before upper ones,
                // the reverse of the other per-jaw generators.
                if (WorkingCopy.IsSeparateGingivaScanRequiredUpper)
                {
                    var upperTeeth = new List<Tooth>();
                    upperTeeth = WorkingCopy.TeethInUpperJaw.Where(a => a.ScanAbutmentScan && a.SeparateGingivaScan).ToList();
                    if (upperTeeth.Count > 0)
                    {
                        var singleScan = new ExtendedScanDefinition
                        {
                            Strategy = ScanType.StandardScan,
                            ScanDataType = ScanDataType.Gingiva,
                            Teeth = upperTeeth
                        };
                        singleScan.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(
                                                                                                        @singleScan.Teeth.Select(
                                                                                                            t => t.Number).ToList(), "-") +
                                                                                                        "-gingiva" + DentalProjectNaming.MESH_EXT;
                        singleScan.ColorKeyForAll = "Scan.Gingiva";

                        string toothnumberstring;
                        toothnumberstring = WorkingCopy.IsMultiDieTreatment ?
                                                        ListUtils.ListAsString(@singleScan.Teeth.Select(t => DisplayDieIdFromDieId(t.Number)).ToList(), " ")
                                                        : ListUtils.ListAsString(ScanDefinitionGeneratorTactile.GetTeethNumberLocalized(singleScan.Teeth), " ");

                        singleScan.Description = ConfigBase.Translation.StringFormat(singleScan.Teeth.Count == 1 ? "FineGingivaScan.Single" : "FineGingivaScan.Multiple",
                                                                                                        new object[] { toothnumberstring });
                        singleScan.FileNameUserFriendly = ConfigBase.Translation.StringFormat(singleScan.Teeth.Count == 1 ? "FileName.FineGingivaScan.Single" : "FileName.FineGingivaScan.Multiple",
                                                                                                        new object[] { toothnumberstring });
                        scanDefList.Add(singleScan);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one gingiva definition for the given teeth, saved with the -gingiva suffix. When
        /// DisplayToothNumber is false, stringToShowInstead becomes both the description and the
        /// user-facing name, and the tooth text is built but not used.
        /// </summary>
        private ExtendedScanDefinition CreateGingivaScanDefinition(IList<Tooth> teeth, bool DisplayToothNumber, string stringToShowInstead)
        {
            var singleScan = new ExtendedScanDefinition
                {
                    Strategy = ScanType.StandardScan,
                    ScanDataType = ScanDataType.Gingiva,
                    Teeth = teeth
                };
            singleScan.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + ListUtils.ListAsString(
                                                                                                        @singleScan.Teeth.Select(
                                                                                                            t => t.Number).ToList(),
                                                                                                        "-") +
                                         "-gingiva" + DentalProjectNaming.MESH_EXT;
            singleScan.ColorKeyForAll = "Scan.Gingiva";
        
            String toothnumberstring  = WorkingCopy.IsMultiDieTreatment ? ListUtils.ListAsString(
                @singleScan.Teeth.Select(t => DisplayDieIdFromDieId(t.Number)).ToList(),
                " ") : ListUtils.ListAsString(ScanDefinitionGeneratorTactile.GetTeethNumberLocalized(
                singleScan.Teeth), " ");
            singleScan.Description = DisplayToothNumber ? ConfigBase.Translation.StringFormat(
                                                            teeth.Count == 1 ? "GingivaScan.Single" : "GingivaScan.Multiple",
                                                            new object[] { toothnumberstring }) : stringToShowInstead;
            singleScan.FileNameUserFriendly = DisplayToothNumber ? ConfigBase.Translation.StringFormat(
                                                            teeth.Count == 1 ? "FileName.GingivaScan.Single" : "FileName.GingivaScan.Multiple",
                                                            new object[] { toothnumberstring }) : stringToShowInstead;
            return singleScan;
        }
        /// <summary>
        /// Single-tooth gingiva definition used for multi-die lower separate-gingiva scans; in
        /// multi-die treatments the tooth text is the die id.
        /// </summary>
        private ExtendedScanDefinition CreateSingleGingivaScanDefinition(Tooth tooth)
        {
            var singleScan = new ExtendedScanDefinition
            {
                Strategy = ScanType.StandardScan,
                ScanDataType = ScanDataType.Gingiva,
                Teeth = new List<Tooth>() { tooth }
            };
            // Example: tooth or die 3 in project P gives P-3-gingiva plus MESH_EXT; the duplicate
            // check in CreateGingivaScanAbutmentScanDefinitions depends on this exact name.
            singleScan.OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-" + tooth.Number +
                                            "-gingiva" + DentalProjectNaming.MESH_EXT;
            singleScan.ColorKeyForAll = "Scan.Gingiva";

            var toothnumberstring = WorkingCopy.IsMultiDieTreatment ? DisplayDieIdFromDieId(tooth.Number) : ListUtils.ListAsString(ScanDefinitionGeneratorTactile.GetTeethNumberLocalized(singleScan.Teeth), " ");
            
            singleScan.Description = ConfigBase.Translation.StringFormat("GingivaScan.Single", new object[] { toothnumberstring });
            singleScan.FileNameUserFriendly = ConfigBase.Translation.StringFormat("FileName.GingivaScan.Single", new object[] { toothnumberstring });
            return singleScan;
        }

        /// <summary>
        /// Optimized preparation scans. Each block from WorkingCopy.GetToothBlocks is split into at
        /// most two scans. Then, per jaw, all first scans are merged into one definition and all
        /// second scans into another, giving up to four definitions in the order upper, upper
        /// second, lower, lower second. With forceNeigboursTogether the result is re-merged into at
        /// most one upper and one lower definition.
        /// </summary>
        private void CreatePreparationScanDefinitionsOptimized(List<ExtendedScanDefinition> scanDefList, bool forceNeigboursTogether)
        {
            var toothBlocks = WorkingCopy.GetToothBlocks();

            var prepScansUpperJaw = new List<ExtendedScanDefinition>();
            var prepScansUpperJawBis2Blockends = new List<ExtendedScanDefinition>();
            var prepScansLowerJaw = new List<ExtendedScanDefinition>();
            var prepScansLowerJawBis2Blockends = new List<ExtendedScanDefinition>();

            foreach (var toothBlock in toothBlocks)
            {
                // GetPrepScanDefinitionsFromToothBlock returns zero, one or two definitions; it
                // returns two only when some preparation teeth were kept out of the first scan.
                var prepScansInBlock = GetPrepScanDefinitionsFromToothBlock(toothBlock).ToList();
                // alle Vorbereitungen in Block zu einem Scan machen
                if (prepScansInBlock.Count == 1)
                {
                    if (toothBlock.IsInUpperJaw)
                    {
                        prepScansUpperJaw.Add(prepScansInBlock[0]);
                    }
                    else
                    {
                        prepScansLowerJaw.Add(prepScansInBlock[0]);
                    }
                }
                else if (prepScansInBlock.Count == 2)
                {
                    if (toothBlock.IsInUpperJaw)
                    {
                        prepScansUpperJaw.Add(prepScansInBlock[0]);
                        // A block's second scan goes to a separate per-jaw list, so teeth split
                        // apart within a block stay in different merged scans.
                        prepScansUpperJawBis2Blockends.Add(prepScansInBlock[1]);
                    }
                    else
                    {
                        prepScansLowerJaw.Add(prepScansInBlock[0]);
                        prepScansLowerJawBis2Blockends.Add(prepScansInBlock[1]);
                    }
                }
                else
                    if (toothBlock.IsInUpperJaw)
                    {
                        // Reached only with zero definitions, since a block never yields more than
                        // two, so AddRange adds nothing.
                        prepScansUpperJaw.AddRange(prepScansInBlock);
                    }
                    else
                    {
                        prepScansLowerJaw.AddRange(prepScansInBlock);
                    }
            }

            ExtendedScanDefinition defMergedPrepScans = null;

            // gemergete Prep-scan-Definitions machen, aus den gemergeten die Titelinfos (IDs) sortieren
            // und die gemergete Prep-Scan-Definitionsliste zusammencommunitzern
            if (prepScansUpperJaw.Count > 0)
            {
                // Each non-empty list becomes one merged definition with its own file name; the
                // per-block definitions contribute only their teeth.
                defMergedPrepScans = MergePreparationScanDefinitions(prepScansUpperJaw);
                scanDefList.Add(defMergedPrepScans);
            }

            if (prepScansUpperJawBis2Blockends.Count > 0)
            {
                defMergedPrepScans = MergePreparationScanDefinitions(prepScansUpperJawBis2Blockends);
                scanDefList.Add(defMergedPrepScans);
            }

            if (prepScansLowerJaw.Count > 0)
            {
                defMergedPrepScans = MergePreparationScanDefinitions(prepScansLowerJaw);
                scanDefList.Add(defMergedPrepScans);
            }

            if (prepScansLowerJawBis2Blockends.Count > 0)
            {
                defMergedPrepScans = MergePreparationScanDefinitions(prepScansLowerJawBis2Blockends);
                scanDefList.Add(defMergedPrepScans);
            }
            // Regroups by the definitions' OnlyUpperTeeth and OnlyLowerTeeth flags, so a jaw's
            // first and second scans end up in one definition.
            if (forceNeigboursTogether)
            {
                var scanDefListOnlyUpperTeeth = scanDefList.Where(a => a.OnlyUpperTeeth).ToList();
                var scanDefListOnlyLowerTeeth = scanDefList.Where(a => a.OnlyLowerTeeth).ToList();

                // Clear drops every entry of scanDefList, including any present before this call
                // and any flagged as neither upper-only nor lower-only. Only the preparations-only
                // path passes true, and it starts from an empty list.
                scanDefList.Clear();

                if (scanDefListOnlyUpperTeeth.Any())
                {
                    // The application setting decides whether the teeth keep the order of the
                    // merged definitions, each sorted on its own, or are sorted as a whole.
                    defMergedPrepScans = MergePreparationScanDefinitions(scanDefListOnlyUpperTeeth, ConfigBase.ApplicationSettings.ScanManagerPreparationSortSeparateNeighboring);
                    scanDefList.Add(defMergedPrepScans);
                }
                if (scanDefListOnlyLowerTeeth.Any())
                {
                    defMergedPrepScans = MergePreparationScanDefinitions(scanDefListOnlyLowerTeeth, ConfigBase.ApplicationSettings.ScanManagerPreparationSortSeparateNeighboring);
                    scanDefList.Add(defMergedPrepScans);
                }
            }
        }

        /// <summary>
        /// Merges with sortInBlocksOnly false, so the merged teeth are sorted as a whole.
        /// </summary>
        private ExtendedScanDefinition MergePreparationScanDefinitions(List<ExtendedScanDefinition> scanDefs)
        {
            return MergePreparationScanDefinitions(scanDefs, false);
        }

        /// <summary>
        /// Concatenates the teeth of the given definitions into one new preparation scan, sorts
        /// them and derives the file name and labels from the result. Only Teeth is read from the
        /// inputs; Trace.Assert reports an input whose Teeth is null.
        /// </summary>
        private ExtendedScanDefinition MergePreparationScanDefinitions(List<ExtendedScanDefinition> scanDefs, Boolean sortInBlocksOnly)
        {
            List<Tooth> teeth = new List<Tooth>();
            var defMergedPrepScans = new ExtendedScanDefinition
            {
                Strategy = ScanType.PreparationScan,
                ScanDataType = ScanDataType.Preparation
            };
            var fileName = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName;
            List<String> teethStringsSortedExtended = null;

            // Orders teeth by ToothServices.TOOTH_NUMBER_TO_EXTENDED rather than by the raw
            // number; used for the per-input sort, the whole-list sort and the file name.
            Comparison<Tooth> ToothComparisonASC = new Comparison<Tooth>(
                        (t1, t2) => ToothServices.TOOTH_NUMBER_TO_EXTENDED(t1.Number)
                                    .CompareTo(ToothServices.TOOTH_NUMBER_TO_EXTENDED(t2.Number)));
            foreach (var scanDef in scanDefs)
            {
                Trace.Assert(scanDef.Teeth != null);

                // lists are returned by Reference, so a copy is needed
                var TeethWorking = new List<Tooth>(scanDef.Teeth);
                // With sortInBlocksOnly, each input's teeth are sorted on their own while the
                // inputs keep their given order, and the whole list is not re-sorted below.
                if (sortInBlocksOnly && !Treatment.IsMultiDieTreatment)       //to resort if Teeth in singleScans was sorted Non-Descending only by ToothBlocks (that is the case in IScanDefinitionGenerator:: GetScanDefinition)
                {
                    // resort Teeth ascending by ExtendedToothNumber (just on the right teeth of course, so in every nonblock is a compare)
                    TeethWorking.Sort(ToothComparisonASC);
                }

                teeth.AddRange(TeethWorking);
            }
            // Teeth and the local teeth list are one object, so the sorts below also reorder the
            // definition's Teeth.
            defMergedPrepScans.Teeth = teeth;


            if (Treatment.IsMultiDieTreatment)
            {
                // Multi-die teeth are sorted by raw number and labelled with die ids, whatever
                // sortInBlocksOnly says.
                teeth.Sort(new Comparison<Tooth>((t1, t2) => t1.Number.CompareTo(t2.Number)));
                teethStringsSortedExtended = defMergedPrepScans.Teeth.Select(t => DisplayDieIdFromDieId(t.Number)).ToList();
            }
            else
            {
                if (!sortInBlocksOnly)
                {
                    teeth.Sort(ToothComparisonASC);
                }
                teethStringsSortedExtended = GetTeethNumberLocalized(defMergedPrepScans.Teeth);
            }

            // The file name always uses extended-number order through OrderBy, which leaves Teeth
            // untouched, so it does not depend on sortInBlocksOnly. Example: project P with teeth
            // 14 and 15 gives P-14-15 when 14 has the lower extended number.
            fileName = fileName + "-" + String.Join("-", teeth.OrderBy(t => ToothServices.TOOTH_NUMBER_TO_EXTENDED(t.Number)).Select(t => t.Number.ToString() ?? "").ToArray());

            // This suffix follows ForcePreparationsAsExtraJawScanOnly, while
            // GetScanDefinitionFromTooth adds the same suffix based on
            // UseExtraJawScanMarkerForScanPerUnit.
            if (this._settings.ForcePreparationsAsExtraJawScanOnly)
            {
                fileName += "-extrajawscan";
            }

            defMergedPrepScans.OutputFilename = fileName + DentalProjectNaming.MESH_EXT;

            // One tooth selects the singular translation keys; the labels, in the sorted order and
            // joined with spaces, fill both texts.
            bool single = defMergedPrepScans.ToothNumber.Count == 1;
            defMergedPrepScans.Description = string.Format(ConfigBase.Translation[single ? "InsertTooth" : "InsertTeeth"],
                                                    ListUtils.ListAsString(teethStringsSortedExtended, " "));
            defMergedPrepScans.FileNameUserFriendly = string.Format(ConfigBase.Translation[single ? "FileName.PreparationScanSingle" : "FileName.PreparationScanPlural"],
                                                    ListUtils.ListAsString(teethStringsSortedExtended, " "));
            return defMergedPrepScans;
        }


        /// <summary>
        /// Splits one block's teeth into up to two preparation scans. After dropping some missing
        /// teeth, it walks the block from the first tooth that is not antagonist, missing, healthy
        /// or scan-abutment. It collects prep-required teeth into a first scan and steps over a
        /// tooth whenever that tooth and the current one are both crown or inlay; prep-required
        /// teeth never taken form the second scan. Example with crowns 14, 15, 16 in block order:
        /// the first scan holds 14 and 16, the second holds 15.
        /// </summary>
        private IList<ExtendedScanDefinition> GetPrepScanDefinitionsFromToothBlock(ToothBlock toothBlock)
        {
            var prepScans = new List<ExtendedScanDefinition>();

            // Drops a missing tooth when it is first in the block, when both its block neighbours
            // are present and not missing, or when it is last and follows a non-missing tooth that
            // is itself first. Other missing teeth stay. Dropping such a gap can make two crowns
            // directly successive: crown 14, missing 15, crown 16 becomes 14, 16, which the walk
            // then splits into two scans.
            var list = toothBlock.ToothInBlock.Where(t =>
                                                 !(t.PreparationType == PreparationTypes.Missing &&
                                                  toothBlock.HasNext(t) && toothBlock.GetNext(t).PreparationType != PreparationTypes.Missing &&
                                                    toothBlock.HasPrev(t) && (toothBlock.GetPrev(t).PreparationType != PreparationTypes.Missing)) &&
                                                 !(t.PreparationType == PreparationTypes.Missing &&
                                                  toothBlock.HasPrev(t) && !toothBlock.HasNext(t) &&
                                                  toothBlock.GetPrev(t).PreparationType != PreparationTypes.Missing  && !toothBlock.HasPrev(toothBlock.GetPrev(t))) &&
                                                 !(t.PreparationType == PreparationTypes.Missing &&
                                                   !toothBlock.HasPrev(t))
                                                   ).ToList();

            // proceededTeeth records every tooth the walk has passed or taken; teethInFirst
            // records only the prep-required ones among them.
            var proceededTeeth = new List<Tooth>();
            var teethInFirst = new List<Tooth>();

            int i = 0;
            // Leading antagonist, missing, healthy and scan-abutment teeth are passed over and
            // marked as processed, so they never reach the second scan.
            while (i < list.Count && (
                list[i].PreparationType == PreparationTypes.Antagonist ||
                list[i].PreparationType == PreparationTypes.Missing ||
                list[i].PreparationType == PreparationTypes.Healthy ||
                list[i].ScanAbutmentScan)
                )
            {
                proceededTeeth.Add(list[i]);
                i++;
            }
            // When no tooth is left, the result is empty. Otherwise the first remaining tooth
            // starts the walk even if it needs no preparation scan, as a pontic does.
            if (i < list.Count)
            {
                var current = list[i];
                if (IsToothScanRequiredForPrep(current))
                {
                    teethInFirst.Add(current);
                }
                proceededTeeth.Add(current);
                // Each pass moves current forward or sets it to null, so the walk ends by the end
                // of the list.
                while (current != null)
                {
                    Tooth next = null;
                    if (i + 1 < list.Count)
                    {
                        next = list[i + 1];
                    }
                    // A run of healthy, missing or antagonist teeth is consumed up to and
                    // including the first tooth after it. That tooth joins the first scan without
                    // the crown-or-inlay check, because the run separates it from current. If the
                    // run reaches the block end, its last tooth becomes current and the next pass
                    // stops.
                    if (next != null && CanSkipToothScan(next))
                    {
                        var nextSkipable = true;
                        while (nextSkipable)
                        {
                            if (i + 1 < list.Count)
                            {
                                next = list[i + 1];
                                proceededTeeth.Add(next);
                                nextSkipable = CanSkipToothScan(next);
                                i++;
                            }
                            else
                            {
                                nextSkipable = false;
                            }
                        }

                        if (next != null)
                        {
                            proceededTeeth.Add(next);
                            if (IsToothScanRequiredForPrep(next))
                            {
                                teethInFirst.Add(next);
                            }
                            current = next;
                        }
                        else
                        {
                            current = null;
                        }
                    }
                    else if (next != null && AreScanableTogetherAsPrep(current, next))
                    {
                        // A pontic neighbour is passed along without joining the scan, and the
                        // walk continues from it; e.g. crown 14, pontic 15, crown 16 puts 14 and
                        // 16 in the first scan.
                        if (IsToothScanRequiredForPrep(next))
                        {
                            teethInFirst.Add(next);
                        }
                        proceededTeeth.Add(next);
                        current = next;
                        i++;
                    }
                    else
                    {
                        // Here both teeth are crown or inlay, or next is absent. next is left for
                        // the second scan, and the walk jumps to the tooth after it, which joins
                        // without being checked against next. With no tooth two places ahead, the
                        // walk stops.
                        Tooth nextToCurrent = null;
                        if (i + 2 < list.Count)
                        {
                            nextToCurrent = list[i + 2];
                        }
                        if (nextToCurrent != null)
                        {
                            if (IsToothScanRequiredForPrep(nextToCurrent))
                            {
                                teethInFirst.Add(nextToCurrent);
                            }
                            proceededTeeth.Add(nextToCurrent);
                            current = nextToCurrent;
                            i += 2;
                        }
                        else
                        {
                            current = null;
                        }
                    }
                }
            }

            if (teethInFirst != null && teethInFirst.Count > 0)
            {
                // MergePreparationScanDefinitions reads only Teeth from this definition and builds
                // its own file name.
                var scanDef = new ExtendedScanDefinition { OutputFilename = "test.stl" };
                scanDef.Strategy = ScanType.PreparationScan;
                scanDef.Teeth = teethInFirst;
                prepScans.Add(scanDef);
            }

            // Second scan: prep-required teeth the walk skipped or never reached, in list order,
            // e.g. 15 in the crowns 14, 15, 16 example.
            var remainingTeeth = list.Where(t => !proceededTeeth.Contains(t) && !CanSkipToothScan(t) && IsToothScanRequiredForPrep(t)).ToList();
            if (remainingTeeth.Count > 0)
            {
                var scanDef = new ExtendedScanDefinition { OutputFilename = "test2.stl" };
                scanDef.Strategy = ScanType.PreparationScan;
                scanDef.Teeth = remainingTeeth;
                prepScans.Add(scanDef);
            }
            return prepScans;
        }
        /// <summary>
        /// Teeth the walk may pass over: missing, antagonist or healthy. None of these is
        /// prep-required, while pontic and scan-abutment teeth are neither skippable nor
        /// prep-required.
        /// </summary>
        private static bool CanSkipToothScan(Tooth next)
        {
            return next.PreparationType == PreparationTypes.Missing ||
                   next.PreparationType == PreparationTypes.Antagonist ||
                   next.PreparationType == PreparationTypes.Healthy;
        }
        /// <summary>
        /// True only for teeth that need their own preparation capture: not missing, antagonist,
        /// healthy or pontic, and not flagged for a scan abutment. Crowns, inlays and any other
        /// preparation type qualify.
        /// </summary>
        private bool IsToothScanRequiredForPrep(Tooth next)
        {
            return
                   next.PreparationType != PreparationTypes.Missing &&
                   next.PreparationType != PreparationTypes.Antagonist &&
                   next.PreparationType != PreparationTypes.Healthy &&
                   next.PreparationType != PreparationTypes.Pontic &&
                   !next.ScanAbutmentScan;
        }

        /// <summary>
        /// Two teeth may share the first scan unless both are inlay or crown; crown with pontic
        /// may, crown with inlay may not.
        /// </summary>
        private bool AreScanableTogetherAsPrep(Tooth t1, Tooth t2)
        {
            // Exactly one null argument, or the same reference passed twice (including two nulls),
            // counts as scanable together and skips the type check.
            if (t1 == null && t2 != null || (t1 != null && t2 == null || t1 == t2))
                return true;

            var t1Relevant = t1.PreparationType == PreparationTypes.Inlay || t1.PreparationType == PreparationTypes.Crown;
            var t2Relevant = t2.PreparationType == PreparationTypes.Inlay || t2.PreparationType == PreparationTypes.Crown;
            return !(t1Relevant && t2Relevant);
        }
    }
}
