/*
 * Abstract base for generators that turn a Treatment into a list of ExtendedScanDefinition.
 * Setting Treatment keeps the assigned object for the getter and stores its Clone result as
 * WorkingCopy, which the helpers here read. Treatment must therefore be set before
 * CreateWaxupScanDefinitions or the Z-axis path of PostProcessScanDefinitionNaming runs. After a
 * subclass builds its list, PostProcessScanDefinitionNaming switches each OutputFilename to its
 * unregistered, preregistered or registered raw variant, based on the DentalProjectNaming scanner
 * flags and application settings. The other helpers supply localized tooth numbers, die display
 * ids, icon keywords and description keys, and AppendError gathers messages in Warnings.
 */
using dorlaNia;
using dorlaNia.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig.ScanManager {
  /// <summary>
  ///   uses the Treatment object to create scan definitions
  /// </summary>
  public abstract class IScanDefinitionGenerator {
    /// <summary>
    ///   every scan definition creator knows some scanners
    /// </summary>
    /// <returns></returns>
    public abstract IList<ExtendedScanDefinition> GetScanDefinitions();

    /// <summary>
    /// Initializes a new instance of the <see cref="IScanDefinitionGenerator" /> class.
    /// </summary>
    protected internal IScanDefinitionGenerator() {
      // Starts false, so vestibular registration scans get the unregistered name until a caller
      // sets this.
      VestibularScanIsRegistered = false;
    }

    /// <summary>
    /// Gets or sets the die id converter.
    /// </summary>
    /// <value>
    /// The die identifier converter.
    /// </value>
    public IDieIdToDieDisplayIdConverter DieIdConverter { get; set; }

    /// <summary>
    /// Holds the Clone of the assigned treatment; helpers read it through WorkingCopy, while the
    /// Treatment getter returns the assigned object itself.
    /// </summary>
    Treatment _Treatment;
    /// <summary>
    /// Gets or sets the treatment.
    /// </summary>
    /// <value>
    /// The treatment.
    /// </value>
    public Treatment Treatment {
      get => originalTreatment;
      set {
        originalTreatment = value;
        // Assigning null clears both fields rather than calling Clone on null.
        _Treatment = value == null ? null : (Treatment)value.Clone();
      }
    }

    protected Treatment WorkingCopy => _Treatment;

    /// <summary>
    /// Gets or sets the warnings.
    /// </summary>
    /// <value>
    /// The warnings.
    /// </value>
    public string Warnings { get; set; }

    /// <summary>
    /// Gets or sets the article plate scanning upper or lower.
    /// </summary>
    /// <value>
    /// The article plate scanning upper or lower.
    /// </value>
    public ArtiPlateForScan ArticulatorPlateScanningUpperOrLower { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [article plate scanning include vestibulaer].
    /// </summary>
    /// <value>
    /// <c>true</c> if [article plate scanning include vestibulaer]; otherwise, <c>false</c>.
    /// </value>
    public bool ArticulatorPlateScanningIncludeVestibulaer { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [vestibular scan is registered].
    /// </summary>
    /// <value>
    /// <c>true</c> if [vestibular scan is registered]; otherwise, <c>false</c>.
    /// </value>
    public bool VestibularScanIsRegistered {
      get;
      set;
    }

    Treatment originalTreatment;

    /// <summary>
    /// Gets or sets a value indicating whether the RegistrationMarker will be omitted for Preparations.
    /// </summary>
    protected internal bool OmitRegistrationMarkerForPreparations { get; set; }

    /// <summary>
    ///   during the ui revision i was forced to remove the extension marker of those scans which
    ///   would smooth and/or fill with the naked eye
    /// </summary>
    /// <param name="scanDefList"></param>
    protected virtual void PostProcessScanDefinitionNaming(List<ExtendedScanDefinition> scanDefList) {
      // A null or empty list is left as is.
      if (scanDefList == null || scanDefList.Count <= 0) {
        return;
      }

      // Z-axis scanners use the rule chain below; all other scanners take the simple pass at the
      // end.
      if (DentalProjectNaming.ScannerHasZAxisOrientation) {
        // With exactly one scan, and outside preparations-only mode, only names marked
        // unregistered are switched back to their registered raw form, and the method stops there.
        if (scanDefList.Count <= 1 && !ConfigBase.ApplicationSettings.ScanManagerPreparationsOnlyAsExtraJawScan) {
          foreach (ExtendedScanDefinition scanDef in scanDefList) {
            if (scanDef.OutputFilenameIsUnregistered.GetValueOrDefault(false)) {
              scanDef.OutputFilename = scanDef.OutputFilenameRegisteredRaw;
            }
          }

          return;
        }

        // True if any scan in the list is a Registration scan; it is used only by the Overview
        // branch.
        bool registrationIsAvailable = scanDefList.FirstOrDefault(scan => scan.ScanDataType == ScanDataType.Registration) != null;
        // Dereferences WorkingCopy, so a null Treatment throws here.
        bool lowerIsAntagonist = WorkingCopy.IsLowerAntagonist;

        Action<ExtendedScanDefinition> additionalScanFilenameModiferAction = null;
        // Picks the rename applied to additional scans: Unregistered selects the unregistered raw
        // name, Preregistered selects the preregistered raw name, and Registered leaves the action
        // null so names stay. Implant position scans are excluded in both actions.
        switch (DentalProjectNaming.ScannerAdditionalScanRegistrationType) {
          case AdditionalScanRegistrationType.Unregistered:
            additionalScanFilenameModiferAction = sd => {
              if (sd.IsImplantPositionScan == false) {
                sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
              }
            };
            break;
          case AdditionalScanRegistrationType.Preregistered:
            additionalScanFilenameModiferAction = sd => {
              if (sd.IsImplantPositionScan == false) {
                sd.OutputFilename = sd.OutputFilenamePreregisteredRaw;
              }
            };
            break;
          case AdditionalScanRegistrationType.Registered:
            break;
        }

        var dataDisplacedFunc = DentalProjectNaming.DataMaybyDisplacedWhenModelAdjustmentIsUsedDelegate;
        // Each scan is renamed by at most one rule: the first matching branch, in the order
        // written.
        foreach (ExtendedScanDefinition sd in scanDefList) {
          // Scans without an output name are skipped by every rule.
          if (string.IsNullOrEmpty(sd.OutputFilename))
            continue;

          if (ConfigBase.ApplicationSettings.ScanManagerImplantPositionOnly)
          {
            // In implant-position-only mode, every scan except the implant reference object scan
            // is given its unregistered name, unless it is already marked unregistered.
            if (sd.OutputFilenameIsUnregistered.GetValueOrDefault(false)==false
              && sd.Strategy  != ScanType.ImplantReferenceObjectForRegistration){
              sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
            }
          }
          else if (ConfigBase.ApplicationSettings.ScanManagerPreparationsOnlyAsExtraJawScan) {
            // In preparations-only mode, every named scan gets the unregistered name, with no
            // check of its current marking.
            sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
          }
          else if (sd.Strategy != ScanType.TactileScanOnePointWithCyl && sd.Strategy != ScanType.TactileScanOnePoint && sd.Strategy != ScanType.ImplantReferenceObjectForRegistration) {
            if (sd.ScanDataType == ScanDataType.Preparation) {
              // When markers are omitted for preparations, a preparation keeps its name unless the
              // name contains the extra jaw scan marker. Such names then fall through to the
              // unregistered check.
              if (OmitRegistrationMarkerForPreparations && sd.OutputFilename.Contains(DentalProjectNaming.MARKER_EXTRAJAWSCAN) == false)
              {
                //do nothing
              }
              else if (sd.OutputFilenameIsUnregistered.GetValueOrDefault(false) == false)
              {
                sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
              }
            }
            else if (DentalProjectNaming.ScannerSupportsModelAdjustmentOverCamera && dataDisplacedFunc != null && dataDisplacedFunc(sd)) {
              // A scan that the delegate reports as possibly displaced always gets the
              // unregistered name.
              sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
            }
            else if (sd.ScanDataType == ScanDataType.Registration) {
              // The vestibular registration scan gets the registered name only when
              // VestibularScanIsRegistered is set; otherwise it is handled like the other
              // registration scans.
              if (sd.Strategy == ScanType.VestibularRegistrationScan && VestibularScanIsRegistered) {
                sd.OutputFilename = sd.OutputFilenameRegisteredRaw;
              }
              else if (sd.OutputFilenameIsUnregistered.GetValueOrDefault(false) == false) {
                sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
              }
            }
            else if (sd.ScanDataType == ScanDataType.WaxupBothWay || sd.Strategy == ScanType.AestheticPlateScan) {
              // Both-way waxup scans and aesthetic plate scans become unregistered, unless they
              // are already marked so.
              if (sd.OutputFilenameIsUnregistered.GetValueOrDefault(false) == false) {
                sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
              }
            }
            else if (registrationIsAvailable && sd.ScanDataType == ScanDataType.Overview) {
              // Overview scans change only when a registration scan exists and the overview covers
              // only upper teeth or the vestibular scan is registered; otherwise they keep their
              // name.
              if (sd.OnlyUpperTeeth || VestibularScanIsRegistered) {
                // if the vestibular scan is registered so the overview scan can be handled as registered as well
                if (sd.OutputFilenameIsUnregistered.GetValueOrDefault(false) == false) {
                  sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
                }
              }
            }
            else if (additionalScanFilenameModiferAction != null) {
              // Only these scan kinds receive the additional-scan rename; any other scan reaching
              // this point keeps its name.
              if (sd.Strategy == ScanType.ScanAbutmentScan
                || sd.Strategy == ScanType.Pontic
                || sd.ScanDataType == ScanDataType.Waxup
                || sd.ScanDataType == ScanDataType.Situ
                || sd.ScanDataType == ScanDataType.Gingiva
                ) {
                additionalScanFilenameModiferAction(sd);
              }
            }
          }
        }
      }
      else {
        // Non-Z-axis scanners: every named scan not already marked unregistered gets its
        // unregistered raw name.
        foreach (ExtendedScanDefinition sd in scanDefList) {
          if (!string.IsNullOrEmpty(sd.OutputFilename)) {
            if (sd.OutputFilenameIsUnregistered.GetValueOrDefault(false) == false) {
              sd.OutputFilename = sd.OutputFilenameUnregisteredRaw;
            }
          }
        }
      }
    }

    /// <summary>
    /// The separator is prepended even to the first message, so adding "a" then "b" yields NewLine
    /// + "a" + NewLine + "b".
    /// </summary>
    protected void AppendError(string p) {
      if (Warnings == null)
        Warnings = "";

      Warnings = Warnings + Environment.NewLine + p;
    }

    protected void CreateWaxupScanDefinitions(List<ExtendedScanDefinition> scanDefList, Func<int, string> DisplayDieIdFromDieId) {
      // Tooth numbers are shown by default.
      CreateWaxupScanDefinitions(scanDefList, DisplayDieIdFromDieId, true);
    }

    protected void CreateWaxupScanDefinitions(List<ExtendedScanDefinition> scanDefList, Func<int, string> DisplayDieIdFromDieId, bool DisplayToothNumber) {
      // Multi-die treatments only get a lower waxup scan, named
      // "<ProjectPath>\<ProjectName>-waxup<mesh ext>" with the MultidieScan strategy.
      if (WorkingCopy.IsMultiDieTreatment) {
        // only lower is possible
        if (WorkingCopy.IsSeparateWaxUpScanRequiredLower) {
          ExtendedScanDefinition scan = new ExtendedScanDefinition { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-waxup" + DentalProjectNaming.MESH_EXT };
          scan.Strategy = ScanType.MultidieScan;

          scan.Teeth = WorkingCopy.SeparateWaxUpScanTeethLower;

          // dont use twice but maybe in future
          IList<string> teethToInsert = scan
              .ToothNumber
              .Select(id => DisplayDieIdFromDieId(id))
              .OrderBy(idString => idString)
              .ToList();

          // Labels come from the die ids through the passed delegate and are sorted as strings, so
          // dies 3 and 12 appear as "12 3". A single label selects the singular translation key;
          // any other count selects the plural key.
          bool singleToInsert = teethToInsert.Count == 1;
          // With DisplayToothNumber false, the description and the user-friendly name both use the
          // fixed lower-jaw waxup key instead of the formatted tooth list.
          scan.Description = DisplayToothNumber ? string.Format(ConfigBase.Translation[singleToInsert ? "InsertWaxupSingle" : "InsertWaxupPlural"], ListUtils.ListAsString(teethToInsert, " ")) : ConfigBase.Translation["FileName.WaxupScan.Lower"];
          scan.FileNameUserFriendly = DisplayToothNumber ? string.Format(ConfigBase.Translation[singleToInsert ? "FileName.WaxupSingle" : "FileName.WaxupPlural"], ListUtils.ListAsString(teethToInsert, " ")) : ConfigBase.Translation["FileName.WaxupScan.Lower"];

          scan.ColorKeyForAll = "Scan.Waxup";
          scan.ScanDataType = ScanDataType.Waxup;

          scanDefList.Add(scan);
        }
      }
      else {
        // Upper and lower are checked independently, so zero, one or two scans are appended. Their
        // names contain the jaw markers, which ReplaceJawMarkerInFileNameByToothId can later swap
        // for a tooth id.
        if (WorkingCopy.IsSeparateWaxUpScanRequiredUpper) {
          ExtendedScanDefinition scan = new ExtendedScanDefinition { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-upperjaw-waxup" + DentalProjectNaming.MESH_EXT };
          scan.Strategy = ScanType.StandardScan;

          scan.Teeth = WorkingCopy.SeparateWaxUpScanTeethUpper;

          // dont use twice but maybe in future
          IList<string> teethToInsert = GetTeethNumberLocalized(WorkingCopy.SeparateWaxUpScanTeethUpper);

          bool singleToInsert = teethToInsert.Count == 1;
          scan.Description = DisplayToothNumber ? string.Format(ConfigBase.Translation[singleToInsert ? "InsertWaxupSingle" : "InsertWaxupPlural"], ListUtils.ListAsString(teethToInsert, " ")) : ConfigBase.Translation["FileName.WaxupScan.Upper"];
          scan.FileNameUserFriendly = DisplayToothNumber ? string.Format(ConfigBase.Translation[singleToInsert ? "FileName.WaxupSingle" : "FileName.WaxupPlural"], ListUtils.ListAsString(teethToInsert, " ")) : ConfigBase.Translation["FileName.WaxupScan.Upper"];

          scan.ColorKeyForAll = "Scan.Waxup";
          scan.ScanDataType = ScanDataType.Waxup;

          scanDefList.Add(scan);
        }

        if (WorkingCopy.IsSeparateWaxUpScanRequiredLower) {
          ExtendedScanDefinition scan = new ExtendedScanDefinition { OutputFilename = WorkingCopy.ProjectPath + "\\" + WorkingCopy.ProjectName + "-lowerjaw-waxup" + DentalProjectNaming.MESH_EXT };
          scan.Strategy = ScanType.StandardScan;

          scan.Teeth = WorkingCopy.SeparateWaxUpScanTeethLower;

          // dont use twice but maybe in future
          IList<string> teethToInsert = GetTeethNumberLocalized(WorkingCopy.SeparateWaxUpScanTeethLower);

          bool singleToInsert = teethToInsert.Count == 1;
          scan.Description = DisplayToothNumber ? string.Format(ConfigBase.Translation[singleToInsert ? "InsertWaxupSingle" : "InsertWaxupPlural"], ListUtils.ListAsString(teethToInsert, " ")) : ConfigBase.Translation["FileName.WaxupScan.Lower"];
          scan.FileNameUserFriendly = DisplayToothNumber ? string.Format(ConfigBase.Translation[singleToInsert ? "FileName.WaxupSingle" : "FileName.WaxupPlural"], ListUtils.ListAsString(teethToInsert, " ")) : ConfigBase.Translation["FileName.WaxupScan.Lower"];

          scan.ColorKeyForAll = "Scan.Waxup";
          scan.ScanDataType = ScanDataType.Waxup;

          scanDefList.Add(scan);
        }
      }
    }

    protected static ExtendedScanDefinition CreateScanDefinition(string outputFileName, ScanType scanStrategy, ScanDataType scanDataType,
      IList<Tooth> toothList, string descr, string fileNameUserFriendly, string colorKeyForAll, string userScanHelpImageString) {
      return new ExtendedScanDefinition() {
        Teeth = toothList,
        OutputFilename = outputFileName,
        Strategy = scanStrategy,
        Description = descr,
        FileNameUserFriendly = fileNameUserFriendly,
        ColorKeyForAll = colorKeyForAll,
        UserScanHelpImageString = userScanHelpImageString,
        ScanDataType = scanDataType,
      };
    }

    /// <summary>
    /// A null list yields an empty list, whose count of 0 makes the waxup code choose the plural
    /// key.
    /// </summary>
    protected static List<string> GetTeethNumberLocalized(IList<Tooth> teeth) {
      if (teeth == null) {
        return new List<string>();
      }

      return teeth.Select(t => I18nProvider.GetToothNumberForDisplay(t.Number)).ToList();
    }

    protected static string GetTeethNumberLocalized(Tooth tooth) {
      if (tooth == null) {
        return "";
      }

      // Wraps the single tooth in a list to reuse the list overload and takes its only entry.
      return GetTeethNumberLocalized(new List<Tooth> { tooth })[0];
    }

    /// <summary>
    /// Without a converter, the die id is shown as its plain decimal string.
    /// </summary>
    protected string DisplayDieIdFromDieId(int id) {
      if (DieIdConverter == null) {
        return id.ToString();
      }

      return DieIdConverter.GetDisplayIdFromDieId(id);
    }

    /// <summary>
    /// Tries the scanner-prefixed key first. For example, prefix "A" and keyword "Scan" give
    /// "AScan", which is used only if ConfigBase.Icon has an icon for it; otherwise the plain
    /// keyword is returned.
    /// </summary>
    protected string GetScannerSpecificIconKeyword(string keyword, string scannerKeyword) {
      if (string.IsNullOrEmpty(scannerKeyword)) {
        return keyword;
      }

      string preparedKeyword = string.Format("{0}{1}", scannerKeyword, keyword);

      if (ConfigBase.Icon.ContainsIconForIndex(preparedKeyword) == false) {
        return keyword;
      }

      return preparedKeyword;
    }

    /// <summary>
    /// Starts from the enum name, which TryTranslate may replace with the text found under
    /// "AntagonistType.Value." plus that name.
    /// </summary>
    public static string TranslateAntagonist(AntagonistType antagonistType) {
      string keyword = antagonistType.ToString();
      ConfigBase.Translation.TryTranslate("AntagonistType.Value." + keyword, ref keyword);

      return keyword;
    }

    /// <summary>
    /// A required substructure scan takes priority over an edentulous jaw scan; if neither is
    /// required, the caller's default is returned.
    /// </summary>
    protected static ScanType GetScanTypeForUpper(Treatment t, ScanType defaultType) {
      if (t.IsSubstructureScanRequiredUpper)
        return ScanType.SubstructureScan;
      if (t.IsEdentulousJawScanRequiredUpper)
        return ScanType.EdentulousJawScan;
      return defaultType;
    }

    /// <summary>
    /// Returns translation keys, not translated text, with the same priority order as the scan
    /// type.
    /// </summary>
    protected static string GetScanDescriptionForUpper(Treatment t, string defaultDescr) {
      if (t.IsSubstructureScanRequiredUpper)
        return "FileName.StructureOnModel.Upper";
      if (t.IsEdentulousJawScanRequiredUpper)
        return "FileName.EdentulousModel.Upper";
      return defaultDescr;
    }

    protected static string GetScanDescriptionForLower(Treatment t, string defaultDescr) {
      if (t.IsSubstructureScanRequiredLower)
        return "FileName.StructureOnModel.Lower";
      if (t.IsEdentulousJawScanRequiredLower)
        return "FileName.EdentulousModel.Lower";
      return defaultDescr;
    }

    /// <summary>
    /// Lower-jaw counterpart of GetScanTypeForUpper, with the same priority order, but declared as
    /// an instance method.
    /// </summary>
    protected ScanType GetScanTypeForLower(Treatment t, ScanType defaultType) {
      if (t.IsSubstructureScanRequiredLower)
        return ScanType.SubstructureScan;
      if (t.IsEdentulousJawScanRequiredLower)
        return ScanType.EdentulousJawScan;
      return defaultType;
    }
  }
}
