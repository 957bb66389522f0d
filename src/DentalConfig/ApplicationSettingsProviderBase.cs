using DentalConfig.Lookup;
using DentalConfig.Utils;
using DentalConfig.Utils.Benchmarks;
using welnodor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;


namespace DentalConfig
{
    [Serializable()]
    public partial class ApplicationSettingsProviderBase
    {
        /// <summary>
        /// True on every runtime whose Environment.Version major is 4 or higher, which covers .NET
        /// 6.
        /// </summary>
        public readonly bool IsVisualStudio2013 = Environment.Version.Major >= 4;

        /// <summary>
        /// Used to switch between different languages
        /// Since this is not cached, the language can
        /// be changed during the running time of the
        /// application
        /// </summary>
        public string LanguageId = "english";
        public DentalApps CurrentApp;

        /// <summary>
        /// The command line is applied first and the forced release values second. Members marked
        /// ApplicationSettingForceValueInReleasedNonPrototypeBuilds therefore end up with their
        /// forced value even if the command line named them.
        /// </summary>
        public ApplicationSettingsProviderBase()
        {
            ApplyCommandLineToApplicationSettings(this);
            ApplyApplicationSettingForceValueInReleasedNonPrototypeBuildsAttribute();
        }

        public bool ImplantPlanningWizardAutoTestSystemMode;
        public bool SaveMeshsForChairSideDistanceCrownBottomToPreperationSurfaceTest;
        public bool SaveMeshsForChairSideDistanceInlayBottomToPreperationSurfaceInlayCavityTest;
        public bool SaveDataForChairSideBridgeConstraintsTest;
        public bool SaveDataForAbutmentTest;
        public bool ImplantPlanningDoAdditionalRotationTest;
        public bool ImplantPlanningCreateImplantInfoForRotationTest;
        public bool ImplantPlanningCreateIpiFile;
        public bool UseCompareMeshTool;

        /// <summary>
        /// Switches language loader debug output on and off
        /// </summary>
        public bool LanguageLoaderOutputLogInfo = false;

        /// <summary>
        /// Defines the theme file to be loaded instead of the default one, which
        /// is given in the skin dll. The name is just the filename
        /// without the 'resources/themes/' leading path and the '.xaml' following extension.
        /// The necessary path is concatenated automatically from
        /// SkinDir, SkinSubDir and root xaml dir.
        /// </summary>
        [ApplicationSettingIgnoredInUserSettingsXml]
        public string ThemeFile = "MaterialDesignTheme.welnodor.Light";
        
        /// <summary>
        /// Used to differentiate between choosable themes and hardcoded themes in Standard version
        /// </summary>
        public string ThemeFile_UserPreference_Tag = "welnodorMaterialDesign";

        /// <summary>
        /// Is used to set wether the choosable theme is Dark/Light or not
        /// </summary>
        public bool ThemeIsChoosable = true;

        /// <summary>Indicates that user preferences of ThemeFile should be saved if IsChoosableTheme</summary>
        [ApplicationSettingIgnoredInUserSettingsXml]
        public bool ThemeFileWasAlreadyChoosenRandomlyByRandomTheme = false;

        /// <summary>User preference of ThemeFile for optional tab/color choosable themes</summary>
        public string ThemeFile_UserPreference = null;

        /// <summary>
        /// Name of the xml tag which holds the user preference of the theme file
        /// </summary>
        public string ThemeFile_UserPreferenceXmlKeyword
        {
            get
            {
                // Example: with the tag "welnodorMaterialDesign" the key is
                // "ThemeFile_UserPreference_welnodorMaterialDesign". A null or blank tag gives
                // plain "ThemeFile_UserPreference".
                return "ThemeFile_UserPreference" + (!string.IsNullOrWhiteSpace(ThemeFile_UserPreference_Tag) ? "_" + ThemeFile_UserPreference_Tag : "");
            }
        }

        public bool HideInputFieldHintsWhenUsingIME = true;

        public bool LanguageDuplicateKeywordCheck = IsInternalBuild;

        public bool SolverenMessageBoxBlocksSoftwareOnly = true;
        public double SolverenMessageBoxMinTransparencyMargin = 30.0;
        public double SolverenMessageBoxMinMessageHeight = 300.0;
        public double SolverenMessageBoxMinMessageWidth = 500.0;
        public int SolverenMessageBoxBackgroundThreadXamlWaitTimeoutInSeconds = 5;
        public int SolverenMessageBoxBackgroundThreadXamlWaitTimeoutInSecondsWithAsyncAwaitHelper = 30;

        /// <summary>
        /// Language file name relative to the language directory
        /// </summary>
        protected string LanguageFileName
        {
            get
            {
                // Derived classes can change the product part of the name by overriding
                // GetProductIdentifierForLanguageLookup.
                string productIdentifier = GetProductIdentifierForLanguageLookup();

                // Example: LanguageId "english" and product "DentalApp" give
                // "english\DentalApp-english.xml", which is relative to LanguageDir.
                return LanguageId + "\\" + productIdentifier + "-" + LanguageId + ".xml";
            }
        }

        protected internal virtual string GetProductIdentifierForLanguageLookup()
        {
            // The default is the simple name of the entry assembly, or of the calling assembly
            // when there is no entry assembly.
            return AssemblyForVersion.GetName().Name;
        }

        /// <summary>
        /// Full path of the language file of the product
        /// </summary>
        public string LanguageFileFullName
        {
            get
            {
                // The directory comes from the global ConfigBase.ApplicationSettings instance, not
                // from this one. Only LanguageId and the file name come from this object.
                return String.Format("{0}\\{1}", ConfigBase.ApplicationSettings.LanguageDir, LanguageFileName);
            }
        }

        /// <summary>
        /// Full path of the implant planning language file
        /// </summary>
        public string ImplantPlanningLanguageFileFullName
        {
            // This uses a fixed "ImplantPlanning" prefix instead of the product identifier.
            // Example: "german" gives "<LanguageDir>\german\ImplantPlanning-german.xml".
            get { string filename = LanguageId + "\\ImplantPlanning-" + LanguageId + ".xml";
                return String.Format("{0}\\{1}", ConfigBase.ApplicationSettings.LanguageDir, filename);
            }
        }

        /// <summary>
        /// Full path of the surgical guide language file
        /// </summary>
        public string SurgicalGuideLanguageFileFullName
        {
            get
            {
                // Same pattern as above with the fixed prefix "SurgicalGuide".
                string filename = LanguageId + "\\SurgicalGuide-" + LanguageId + ".xml";
                return String.Format("{0}\\{1}", ConfigBase.ApplicationSettings.LanguageDir, filename);
            }
        }

        /// <summary>
        /// If set to true, missing translation files can lead 
        /// to a crash of the application!
        /// </summary>
        public bool LanguageDenyMissingFiles = false;

        /// <summary>
        /// If set to true, the errors during startup are displayed at the end
        /// of the startup procedure
        /// </summary>
        public bool ShowErrorReportingWindowAfterStartup = false;

        public bool ShowErrorReportingWindowAfterStartupInOtherThread = true;

        /// <summary>
        /// This setting allows to explicitely disable checking control disposing correctness
        /// (even in internal builds)
        /// </summary>
        public bool AllowCheckControlDisposingCorrectness = IsInternalBuild;

        /// <summary>All controls are removed from the memory and controls are checked for disposal errors</summary>
        public int CheckControlDisposingCorrectnessTimeSpan = 5;

        /// <summary>
        /// This setting allows to explicitely disable writing detailed information 
        /// in control disposing correctness in case of an error
        /// (even in internal builds)
        /// </summary>
        public bool CheckControlDisposingCorrectnessWriteDetailedInformation = false;

        /// <summary>If set as parameter, a selftest is possibled</summary>
        public bool AllowSelfTest = false;

        /// <summary>If set to 0, the selftest is immediately quitted</summary>
        public int RunSelfTestNumber = 0;

        [XmlIgnore]
        public bool IsInSelfTest
        {
            // A self test counts as running only when it is allowed and the test number is
            // positive. A value of 0 or below means no self test.
            get { return AllowSelfTest && RunSelfTestNumber > 0; }
        }

        /// <summary>Name to save log</summary>
        public string SelfTestLogFile = "";

        /// <summary>If file exist, the selftest is immediately quitted</summary>
        public string SelfTestShutDownFile = "";

        /// <summary>
        /// Path from where to read the scn files
        /// </summary>
        public string SelfTestPathToTest = "";

        /// <summary>
        /// Path to ScenePartTypes.txt
        /// </summary>
        public string SelfTestScenePartTypesFile = "ScenePartTypes.txt";

        /// <summary>
        /// Path to SceneApplicableProcessors.txt
        /// </summary>
        public string SelfTestSceneApplicableProcessorsFile = "SceneApplicableProcessors.txt";
        
        /// <summary>
        /// Memory limit of self test
        /// </summary>
        public double SelfTestMemoryLimitInMB = 8000.0;

        public bool SelfTestReadScenesFromFileIfPossible;

        /// <summary>
        /// Restart the program after each successful tested scene
        /// </summary>
        public bool SelfTestRestartAfterEachSuccessfulTestedScene;

        /// <summary>
        /// This forces a software restart after SelfTestMemoryLimitInMB is exceeded
        /// To prevent from spurious exceptions due to memory shortage
        /// </summary>
        public bool SelfTestRestartAfterMemoryLimitAchieved;

        /// <summary>
        /// If not empty, ignore all scenes before this one
        /// in list. With this way you restart from the
        /// scene which caused the crash
        /// </summary>
        public string SelfTestSceneSeekAfterThisScene = "";
        public bool SelfTestBeginWithThisSceneInsteadOfSeekingAfter;

        /// <summary>
        /// Generate automated ids for automation on common control
        /// </summary>
        public bool GenerateAutomatedAutomationIds;

        /// <summary>
        /// Generate automated ids for automataion on non-common control
        /// </summary>
        public bool GenerateAutomatedAutomationIdsForAllElements;

        /// <summary>
        /// Start Auto-Program with -1 Error mode
        /// </summary>
        public bool AutoRun;

        /// <summary>
        /// Exit Program after exit code. In Autorun mode or after self tests
        /// </summary>
        public bool AutoExit;

        /// <summary>
        /// Error code used after program end in auto modes
        /// </summary>
        public int AutoExitErrorCode = -475;

        /// <summary>
        /// Allows to search the tree in the UI for common elements
        /// </summary>
        public bool UIHelperAllowDebuggingOutputSearchingTree = Debugger.IsAttached;

        /// <summary>
        /// Value of null indicates not force decided in ApplicationSettings, any forced bool means that it is set from this as true/false into the internal state
        /// </summary>
        [NonSerialized]
        protected bool? _unitTestMode = null;

        /// <summary>
        /// Since applicationsettings can be configured by configuration .xml files, and can be also configured by command line, and this all depends very much on the case, in the UnitTestMode we always assume that no config file was loaded!
        /// This unittestmode detection should also work in IDE builds! (Because some unit tests are only testing some little classes and don't start whole "software" and don't use the inverse of control principle)
        /// </summary>
        [XmlIgnore]
        public bool UnitTestMode
        {
            // When nothing was assigned, the test-runner detection runs again on every read, so
            // the result is not cached here.
            get { return _unitTestMode ?? UnitTestDetector.IsRunningInUnitTest(true); }
            set
            {
                // Assigning any value, true or false, pins the mode and turns off detection from
                // then on.
                _unitTestMode = value;
            }
        }

        /// <summary>
        /// Timeout dealy per step for async cancel cooperation. 
        /// For and while loops that are running more than the total timeout in seconds 
        /// are trying to lookup, list and print the last throw expression, typically it is a loop in a thread that is just not checking cancel in the right way
        /// </summary>
        public int AsyncCancelWaitTimeoutPerStep = 3000; //normally be every 256 loops it will be once checked, this can take a bit, so 3 seconds is highly exceedingly sufficient

        /// <summary>
        /// Timeout delay overall for async cancel cooperation. For and while loops that are running more than the total timeout in seconds are trying to lookup, list and print the last throw expression, typically it is a loop in a thread that is just not checking cancel in the right way
        /// </summary>
        public int AsyncCancelWaitTimeoutOverall = 30000;

        /// <summary>
        /// When canceling and operation needs more time, it prints out a WriteLine("AsyncCancelWaitTimout");
        /// This setting allows to hit the lock (Monitor.Enter(methodCallerObject) at debug time and finally crash the app, so you can later find the stack trace in the mini dumps
        /// </summary>
        public bool AsyncCancelWaitTimeoutTryGetStackTrace = true;

        /// <summary>
        /// If true then it will post a break win32 interrup if deadlock is detected (and AsyncCancelWaitTimeoutTryGetStackTrace is true), it will also delay with Monitor.TryEnter
        /// </summary>
        public bool AsyncCancelWaitTimeoutPerStepEnabled = true;

        public bool AllowFilesToBeAddedToRecentlyOpenedRegistry = true;
        public bool AllowRecentSceneFolderToBeLoadedFromRecentlyOpenedRegistry = true;

        /// <summary>
        /// Checkbox
        /// </summary>
        public bool ScanManagerAdvancedShowOpenInExplorer = true;

        public bool AsyncHelperSimulateLongRunningTasks = false;
        public int AsyncHelperSimulateLongRunningTasks_SleepTime = 100000;

        public bool AsyncHelperAllowPleaseWaitWindow = true;
        public bool AsyncHelperAllowPleaseWaitWindowSpecialForLoadingOperations = true;
        public double AsyncHelperAllowPleaseWaitWindowOpacity = 0.5;
        public double AsyncHelperAllowPleaseWaitWindowOpacityForLoadingOperations = 0.7;
        public bool AsyncHelperIgnoreUncaughtUserBreakException = true;

        public bool AsyncAwaitHelperDisableTracing = false;
        /// <summary>
        /// This ignores all possible UI interaction, while fetching results from async cancellation, it will only 
        /// throw exceptions in case of a unhandled error
        /// </summary>
        public bool IgnoreUncaughtUserBreakException = true;


        /// <summary>
        /// This setting allows to force an intraoral scanner to switch it's internal wizard to the situ scan step
        /// </summary>
        public bool IntraoralScannerEnforceSituScan = false;

        /// <summary>
        /// This setting allows to force an intraoral scanner to ignore digital impression / desktop related data and only use jawline scans
        /// </summary>
        public bool IntraoralScannerEnforceRegisteredJaws = false;

        /// <summary>
        /// This setting allows to force an intraoral scanner to scan in digital impression mode or to find and use digital impression / desktop scan data
        /// </summary>
        public bool IntraoralScannerEnforceDigitalImpressionScan = false;

        private string _intraoralScannerEnforceAntagonistType = null;

        public bool IsIntraoralScannerAntagonistTypeEnforced
        {
            get
            {
                // True whenever EnforcedIntraoralScannerAntagonistType yields a non-empty value,
                // including through the two boolean switches.
                return !string.IsNullOrEmpty(EnforcedIntraoralScannerAntagonistType);
            }
        }

        /// <summary>
        /// Forces the unit test to use one kind for it's antagonist type
        /// </summary>
        public string EnforcedIntraoralScannerAntagonistType
        {
            get
            {
                // Fixed priority: RegisteredJaws beats DigitalImpressionScan, and both beat the
                // free-text value. The stored string only matters when both switches are false.
                if (IntraoralScannerEnforceRegisteredJaws)
                    return "RegisteredJaws";
                if (IntraoralScannerEnforceDigitalImpressionScan)
                    return "DigitalImpressionScan";
                // A value of only whitespace counts as unset and gives null.
                if (_intraoralScannerEnforceAntagonistType != null && _intraoralScannerEnforceAntagonistType.Trim() != "")
                    return _intraoralScannerEnforceAntagonistType;
                return null;
            }
            set
            {
                _intraoralScannerEnforceAntagonistType = value;
            }
        }

        /// <summary>
        /// Translation of the enforced antagonist type
        /// </summary>
        public string EnforcedIntraoralScannerAntagonistTypeTranslation
        {
            get
            {
                string antagonistType = EnforcedIntraoralScannerAntagonistType;
                // No enforced type means no translation, so null is returned.
                if (string.IsNullOrEmpty(antagonistType))
                {
                    return null;
                }
                // The raw type name is returned when there is no translation.
                string translation;
                // The translation key is "AntagonistType.Value." plus the type, for example
                // "AntagonistType.Value.RegisteredJaws".
                if (!ConfigBase.Translation.TryTranslate("AntagonistType.Value." + antagonistType, out translation))
                {
                    translation = antagonistType;
                }
                return translation;
            }
        }

        /// <summary>
        /// Set this number to a higher number to make the software expect a N-number of scans during the scanning procedure.
        /// This allows you to scan the tooth as preparation and also the digital impression scan in intraoral scans,
        /// so you don't have to scan the same equipment/restoration twice.
        /// </summary>
        public int ScanManagerDigitalImpressionDesktopBiteRegistrationAdditionalScans = 0;

        public bool ScannerWhenLoadingDigitalImpressionScanAntagonistTypeAutoSelectDigitalImpressionScan = true;

        /// <summary>
        /// This setting allows to explicitely disable the special bite registration with digital impressions
        /// </summary>
        public bool ScanManagerDigitalImpressionDesktopSpecialBiteRegistration = true;

        /// <summary>
        /// This setting allows that the bite impression scan can also be done as inverse, 
        /// then it is treated as if a antagonist type of "model/stl/cad file" would be used 
        /// (and not the bite scan as in default behavior of the wizard)
        /// </summary>
        public bool ScannerInvertBiteImpressionScan = false;

        public bool CryptoMeshLCSDFAAllowedAsStandardCADMeshExtension = true;

        private string _ScanManagerMeshExtension = null;
        public string ScanManagerMeshExtension
        {
            get
            {
                // A null or empty stored value falls back to ".stl", so setting "" restores the
                // default.
                if (string.IsNullOrEmpty(_ScanManagerMeshExtension))
                {
                    return ".stl";
                }
                else
                {
                    return _ScanManagerMeshExtension;
                }
            }
            set
            {
                _ScanManagerMeshExtension = value;
            }
        }

        private string _ScanManagerPointCloudExtension = null;
        public string ScanManagerPointCloudExtension
        {
            get
            {
                // A null or empty stored value falls back to ".xyznb".
                if (string.IsNullOrEmpty(_ScanManagerPointCloudExtension))
                {
                    return ".xyznb";
                }
                else
                {
                    return _ScanManagerPointCloudExtension;
                }
            }
            set
            {
                _ScanManagerPointCloudExtension = value;
            }
        }

        /// <summary>
        /// This settings adapts some file date logic for win xp
        /// </summary>
        public bool ForceWindowsXPFileAssociationMode = false;

        /// <summary>
        /// Checks if the operation system is windows XP or earlier
        /// </summary>
        public bool IsWindowsXPOrEarlier
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                // The Win9x family always counts as XP or earlier. On NT, major version 5 or lower
                // (2000, XP, Server 2003) also counts.
                if (os.Platform == PlatformID.Win32Windows)
                {
                    return true;
                }
                else
                    return os.Platform == PlatformID.Win32NT && os.Version.Major <= 5;
            }
        }

        private bool _ScanManagerNoTransparancy = false;
        /// <summary>
        /// This settings adapts the window logics to be winxp compatible
        /// </summary>
        public bool? ScanManagerWinXPWindowCompatMode = null;

        /// <summary>
        /// This settings adapts the window logics to not be transparent
        /// </summary>
        public bool ScanManagerNoTransparancy
        {
            get
            {
                // When the compat mode is unset, the detected OS decides. Either way, true here
                // forces no transparency whatever value was stored.
                if (ScanManagerWinXPWindowCompatMode ?? IsWindowsXPOrEarlier) return true;
                return _ScanManagerNoTransparancy;
            }
            set
            {
                _ScanManagerNoTransparancy = value;
            }
        }

        /// <summary>
        /// This setting initializes the behavior of the scan resolution switch on the scan page.
        /// Do not use setting for laser scanners as they support post-registration of scan units.
        /// Not provided for any CAD mode.
        /// </summary>
        public bool ScanManagerScanWaxupBothWayOptionAvail = false;

        /// <summary>
        /// This setting initializes the behavior of the scan resolution switch on the scan page.
        /// Do not use setting for laser scanners as they support post-registration of scan units.
        /// Not provided for any CAD mode.
        /// </summary>
        public bool ScanManagerScanWaxupBothWayEnabledByDefault = false;

        /// <summary>
        /// This setting initializes the behavior of the scan batch mode checkbox on the scan page. Not provided for any CAD mode.
        /// </summary>
        public bool ScanManagerScanPrepOnMultiDieOptionAvail = true;

        /// <summary>
        /// This setting initializes the behavior of the scan batch mode checkbox on the scan page. Not provided for any CAD mode.
        /// </summary>
        public bool ScanManagerScanPrepOnMultiDieEnabledByDefault = false;

        /// <summary>
        /// This setting switches the behavior of the scan batch mode checkbox on the scan page. Not provided for any CAD mode. Also check ScannerWhenLoadingDigitalImpressionScanAntagonistTypeAutoSelectDigitalImpressionScan setting.
        /// </summary>
        public bool ScanManagerScanPrepOnMultiDieScanDataDetectionEnabled = true;

        /// <summary>
        /// This setting switches the behavior of the scan batch mode checkbox on the scan page.
        /// Not provided for any CAD mode. Also check ScannerWhenLoadingDigitalImpressionScanAntagonistTypeAutoSelectDigitalImpressionScan setting.
        /// </summary>
        public bool ScanManagerScanPrepOnMultiDieMixUpperWithLowerJawPreps = false;

        /// <summary>
        /// Number of hours that scan data is allowed to be in between the timestamps when loading Jaws and
        /// Preparations. Only used when ScanManagerScanPrepOnMultiDieScanDataDetectionEnabled is set to true.
        /// Can be set to 0 to disable this setting.
        /// </summary>
        public int ScanManagerScanDataMaxAgeDifference = 2;

        /// <summary>
        /// This setting initializes the behavior of the single coloring scan mode checkbox on the scan page.
        /// Useful in combination with low-texture jaw phantoms.
        /// </summary>
        public bool ScanManagerUseSingleScanColoring = false;

        /// <summary>
        /// This setting prevents the reset of the single coloring scan mode after each scan. Useful in combination with low-texture jaw phantoms.
        /// </summary>
        public bool ScanManagerKeepUseSingleScanColoringAfterScanning = false;

        /// <summary>
        /// By customization you can enable the contact scanning step
        /// (might not work with every plugin)
        /// </summary>
        public bool ScanManagerContactPointScanningStepEnabled = false;

        /// <summary>
        /// This will remove the Maintenance Service option of activating into Single Instance Mode at all.
        /// </summary>
        public bool IsSingleInstanceModeActivated = false;

        /// <summary>
        /// This setting can be used to force the software to scan again although scan data already exists
        /// </summary>
        public bool ScanManagerEnforceScanAgainWhenScanDataExists = false;

        public bool ScanManagerIsAutoConnectEnabled = true;
        public bool ScanManagerOmitRegistrationMarkerOnPreparationForTactileScanner = true;
        public bool ScanManagerAllowScanAgainAutomatically = true;
        public bool ScanManagerWriteScanDataXmlFile = true;

        [XmlIgnore]
        public string ScanManagerCurrentlyLoadedTreatmentPath;

        public bool ScanManagerAllowArticulatorScanning;
        public bool ScanManagerUseUnfinishedFileNames;

        public string DieTextualParameterName = "DieDescription";
        public string MultiDiePluginName = "MultiDiePlugin.Demo";
        public string MultiDiePluginDLLName;

        /// <summary>
        /// Implant scanning mode
        /// </summary>
        public bool ScanManagerImplantPositionOnly = false;

        /// <summary>
        /// Scan each tooth automatically after the wizard automatically saves the current scan file
        /// In multi-scanner mode, first only the model scanner will be used, then also the jaw scanner. This might require to adapt the next scan steps
        /// </summary>
        public bool? ScanEachToothAsUnregisteredExtraJawScanFile = null;

        /// <summary>
        /// Scan each tooth automatically after the wizard automatically saves the current scan file
        /// In multi-scanner mode, first only the model scanner will be used, then also the jaw scanner. This might require to adapt the next scan steps
        /// </summary>
        public bool? LaserScanner_ScanEachToothAsUnregisteredExtraJawScanFile = null;

        public bool LaserScannerShowScannerInfo;
        public bool LaserScannerStoreScansSeparately;

        /// <summary>
        /// This sets switches the wizards behavior to use separate scans instead of one scan for multiple teeth
        /// </summary>
        public bool ScanManagerUseScanPerUnit = false;

        /// <summary>
        /// This setting overrides ScanFilesOnlyIntraOralScanning in ScanManagerActivity if it is scanning concerning a unit
        /// </summary>
        public bool ScanManagerIntraOralOnly = false;

        /// <summary>
        /// This setting affects the automatic order of scan workflows if the robot plugin is used
        /// </summary>
        public bool ScanManagerAutoRun = false;

        /// <summary>
        /// This setting adds to the multi-die scan workflow an extra jaw scan after the first preparation scan
        /// </summary>
        public bool ScanManagerPreparationsOnlyAsExtraJawScan = false;

        /// <summary>
        /// This setting splits multiple preps if they have an intersectoin in the area of the tooth contact points reduced to the preparation zero plane.
        /// </summary>
        public bool ScanManagerPreparationSortSeparateNeighboring = false;

        public double? ScanManagerBacksideColorParameter = null;

        /// <summary>
        /// Setting that disables the activation of the laser scanner overview test at the end of the first inside and outside scan pass
        /// </summary>
        public bool PrepScanImmediateAfterOverview = true;

        /// <summary>
        /// If enabled, this setting takes each SingleImageScanningJob which is marked for hdr/redo action and repeats them if it is possible (is not technically possible in all cases)
        /// </summary>
        public bool LaserScannerDoPostRegistration = true;

        /// <summary>
        /// This setting indicates multiple jobs of the same type (e.g. dualcolor inside) to be merged into one job when they are scanned.
        /// </summary>
        public bool TactileScannerMergeJobsOfSameType = true;

        /// <summary>
        /// Enable the dynamic plugin update framework
        /// </summary>
        public bool DentalScanners_AllowAutoDownload = true;

        /// <summary>
        /// The file extension which is expected in the download
        /// </summary>
        public string DentalScanners_AutoDownloadFileExtension = ".welnodorPackageSet";

        public string DynamicUpdateServerPrefix = "https://addons.vendor.example/v4";

        public bool DynamicUpdateUseOfflineDir = false;

        [XmlIgnore]
        public string _DynamicUpdateOfflineDir = null;

        public string DynamicUpdateOfflineDir
        {
            get
            {
                // A relative offline directory is resolved against AppDir, and a rooted one is
                // used as given.
                if (!string.IsNullOrEmpty(_DynamicUpdateOfflineDir))
                {
                    if (!Path.IsPathRooted(_DynamicUpdateOfflineDir))
                    {
                        return ConfigBase.ApplicationSettings.AppDir + "\\" + _DynamicUpdateOfflineDir;
                    }
                    return _DynamicUpdateOfflineDir;
                }
                // When nothing is configured, the default is "<AppDir>\packagesetups".
                return ConfigBase.ApplicationSettings.AppDir + "\\packagesetups";
            }
            set
            {
                _DynamicUpdateOfflineDir = value;
            }
        }

        public bool DAccessSynchronizerDebugMutex = false;

        protected bool? _DynamicFileRetrieverDisabled = null;

        public bool DynamicFileRetrieverDisabled
        {
            // Unset reads as false. The nullable backing field lets code tell "never set" from
            // "set to false".
            get { return _DynamicFileRetrieverDisabled ?? false; }
            set { _DynamicFileRetrieverDisabled = value; }
        }

        protected bool? _DynamicFileRetrieverPackageChecksDisabled = null;

        public bool DynamicFileRetrieverPackageChecksDisabled
        {
            get { return _DynamicFileRetrieverPackageChecksDisabled ?? false; }
            set { _DynamicFileRetrieverPackageChecksDisabled = value; }
        }

        public bool DynamicFileRetrieverAllowUseLibraryDownloadRequest = true;

        public bool DynamicFileRetrieverShowCertificateErrorInformation = false;

        public bool ShowAddonDownloadErrors = false;

        public bool ShowVendorProductVersionInWindowTitle = true;

        public string VendorProductVersionAboutBoxExtended = "";

        public string DefaultFreeformColor = "#ffc001";

        public string DefaultSelectedColor = "#b4d7fb";

        public int SupplierInfoVisibilityDuration = 5000;
        public bool AllowUserCloseSupplierInfo = true;
        public int AutoCloseWindow_FadeInDuration = 750;
        public int AutoCloseWindow_FadeOutDuration = 750;

        [NonSerialized]
        [XmlIgnore]
        private int? _EngineBuild = null;

        public int EngineBuild
        {
            get
            {
                // The build number is read once from the assembly version and cached for the life
                // of the instance.
                if (!_EngineBuild.HasValue)
                {
                    _EngineBuild = AssemblyForVersion.GetName().Version.Build;
                }
                return _EngineBuild.Value;
            }
        }

        public string OnlineHelpURLPrefix = "http://wiki.vendor.example/wiki/index.php?title=";
        public string OnlineHelpURLPostfix = "";

        /// <summary>
        /// This setting encodes putting up the online help keyword in the url (with a percentage encoding)
        /// </summary>
        public bool OnlineHelpURLEncodeKeyword = false;

        public string UserManualName = null;
        public bool UseOfflineManual = false;

        /// <summary>
        /// Hides the manual button
        /// </summary>
        public bool HideHelpButton = false;

        public bool UseOfflineManualInMainWindowHelp = false;

        /// <summary>
        /// If this setting is true, your UserManualName can refer to the offline manual of AbutmentCAD (or to a specific chapter of it).
        /// Typically you need also to set the BookmarkName. If you leave BookmarkName empty, the whole AbutmentCAD manual is loaded.
        /// </summary>
        public bool UserManualIsAbutmentCADManualOnly = false;

        public string EnableOfflineHelpButtonOnlyForTheseLanguageIDs;
        public bool HideOfflineHelpButtonIfManualMissing = false;

        public string CAMMachineInterfaceDebugSimulation = null;

        private string _CAMMachineInterfacePluginPath = null;
        public string CAMMachineInterfacePluginPath
        {
            get
            {
                // Only null falls back to "<AppDir>\plugins\CAMMachines". An empty string is
                // returned as it is.
                if (_CAMMachineInterfacePluginPath == null) return AppDir + "\\plugins\\CAMMachines";
                else return _CAMMachineInterfacePluginPath;
            }
            set
            {
                _CAMMachineInterfacePluginPath = value;
            }
        }

        public string DentalScannerPluginPath
        {
            get
            {
                return AppDir + "\\plugins\\DentalScanners";
            }
        }

        /// <summary>
        /// Setting to enable saveing intermediate registration images
        /// </summary>
        public bool Debug_ScannerRegistrationSaveTemporaryFiles;

        /// <summary>
        /// Setting to enable saveing intermediate model scanning images
        /// </summary>
        public bool Debug_ScannerCreateModelSaveTemporaryFiles;

        /// <summary>
        /// Writes a log file in scanner dll
        /// </summary>
        public bool Debug_ScannerWriteLogFile;

        public bool ErrorReportingEnabled = true;
        public string ErrorReportingURL = "https://errorreport.vendor.example/";
        public bool ErrorReportingURLCheckCertificate = true;
        public string ErrorEmail = "reports@vendor.example";
        public bool ErrorReportingIncludeLoadedOrUpdatedApplicationSettingValues = true;
        /// <summary>
        /// This includes a log file that is documenting important user commands and settings changes in user sessions for error reporting pusposes
        /// </summary>
        public bool ErrorReportingTraceStatisticEvents = true;
        /// <summary>
        /// This includes important user paths to the session event log
        /// </summary>
        public bool ErrorReportingTraceStatisticEventsAlsoToSessionEventLog = true;
        /// <summary>
        /// This will add an user idle session log event once after 30 seconds of no user interaction after the last added event / there is inner checks
        /// </summary>
        public bool ErrorReportingAddUserIdleSessionEvents = true;
        /// <summary>
        /// This will add an user idle session log event once after N seconds of no user interaction after the last added event / there is inner checks
        /// </summary>
        public int ErrorReportingAddUserIdleSessionEventAfterSeconds = 30;
        public bool ErrorReportingForceShowWMIErrorExceptionShow = true;
        public int ErrorReportingForceShowWMIErrorExceptionCount = 1;
        public bool ErrorReportingForceShowWMIErrorExceptionAsErrorReport = true;
        public int ErrorReportingForceShowWMIErrorExceptionMessageBoxDelay = 2000;
        public bool ErrorReportingForceShowWMIErrorExceptionShownOnce = false;
        public bool ErrorReportingForceShowWMIErrorExceptionReportedOnline = false;

        public bool ErrorReportingShowAllExceptions;
        public bool? ErrorReportingDebugBreak;
        public bool? ErrorReportingDebugBreakOnHandled;
        public bool ErrorReportingTestShowReportDuringStart;

        public int ApplicationIdleMonitorTimerIntervalSeconds = 10;
        public bool ApplicationIdleMonitorDisabledWithDebugger = true;

        public bool DebugMaintenanceService;
        public string MaintenanceServiceFallbackURL;
        public int MaintenanceClientHTTPSProtocolMode;
        public bool MaintenanceSoftLicenseAllowed;
        public bool MaintenanceSoftLicenseOnly;
        public string MaintenanceSoftLicenseData;
        public string MaintenanceSoftLicenseSerialNumber;

        public bool OnlineActivationSubmitsPCInfo;
        public bool OnlineActivationSubmitsStatistics2020;
        public int? OnlineActivationSubmitsStatistics2020AskUserToEnableAfterDays;
        public int? OnlineActivationSubmitsStatistics2020AskUserToEnableAfterDaysReccurring;
        public bool OnlineActivationSubmitsStatisticsAllowedAtCurrentProgramStage;
        public bool OnlineActivationSubmitsStatisticsConfigurableInSettingsMenu = true;
        public int OnlineActivationSubmitsStatisticsTotalDaysPauseAfterLastSend = 1;
        public static readonly int OnlineActivationSubmitsStatisticsTotalDaysPauseAfterLastSendMax = 90;
        public bool OnlineActivationSubmitsLicenseCheckNetInfo = true;
        public bool OnlineActivationSubmitsPluginHashes;

        private static string _CommandLine = null;

        public static string CommandLine
        {
            get
            {
                // A null or empty override means the process command line is used.
                if (string.IsNullOrEmpty(_CommandLine))
                {
                    return Environment.CommandLine;
                }
                return _CommandLine;
            }
        }

        public static string CommandLineProcessFileName
        {
            get
            {
                // Index 0 of the runtime argument array is the executable path.
                return Environment.GetCommandLineArgs()[0];
            }
        }

        public static string CommandLineWithoutProcessFileName
        {
            get
            {
                string commandLine = CommandLine;
                // A blank command line is returned unchanged.
                if (string.IsNullOrWhiteSpace(commandLine))
                {
                    return commandLine;
                }
                try
                {
                    string processFileName = CommandLineProcessFileName;
                    // The prefix match ignores case, but cutting is done on the original string so
                    // the case of the arguments is kept.
                    string commandLineLower = commandLine.ToLowerInvariant();
                    if (!string.IsNullOrEmpty(processFileName) && commandLineLower.Length >= processFileName.Length)
                    {
                        string processFileNameLower = processFileName.ToLowerInvariant();
                        if (commandLineLower.StartsWith(processFileNameLower))
                        {
                            // The unquoted executable path is cut. The leading space before the
                            // first argument stays.
                            commandLine = commandLine.Substring(processFileName.Length);
                        }
                        else if (commandLineLower.StartsWith("\"" + processFileNameLower + "\""))
                        {
                            // For a quoted path the two quote characters are cut as well. Example:
                            // "\"C:\App\x.exe\" /a" becomes " /a".
                            commandLine = commandLine.Substring(processFileName.Length + 2);
                        }
                    }
                    return commandLine;
                }
                catch (Exception ex)
                {
                    // Any failure returns the command line unchanged rather than throwing.
                    Trace.WriteLine("CommandLineWithoutProcessExeName crash for cmdLine: " + commandLine + " Exc:" + ex);
                    return commandLine;
                }
            }
        }

        public void CommandLineOverride(string overrideLine)
        {
            // Null or empty means going back to the real process command line.
            if (string.IsNullOrEmpty(overrideLine))
                overrideLine = Environment.CommandLine;
            string existingCmdLine = ErrorReporting.GetMetaData("CmdLine");

            // The first command line is saved as CmdLineOriginal only once. Later overrides do not
            // overwrite it.
            if (!string.IsNullOrEmpty(existingCmdLine) 
                && !string.Equals(overrideLine, existingCmdLine)
                && string.IsNullOrEmpty(ErrorReporting.GetMetaData("CmdLineOriginal")))
                ErrorReporting.AddMetaData("CmdLineOriginal", existingCmdLine);
            ErrorReporting.AddMetaData("CmdLine", overrideLine);

            _CommandLine = overrideLine;
            // Clearing the cache makes CommandLineFiles parse the new command line on its next
            // read.
            _CommandLineFiles = null;
            // Settings found in the new command line are applied to this instance right away.
            ApplyCommandLineToApplicationSettings(this);
        }
        public void CommandLineOverrideArgs(string[] overrideLineArgs, bool firstIsExecutable)
        {
            // A null array behaves like CommandLineOverride(null) and goes back to the process
            // command line.
            if (overrideLineArgs == null)
            {
                CommandLineOverride(null);
                return;
            }

            string fullCommandLine = Environment.CommandLine;

            int cmdLinePrevixEndIndex = 0;
            // The executable part of the real command line is kept as a prefix. A quoted path ends
            // at the next quote character, and an unquoted one at the first space.
            if (fullCommandLine.StartsWith("\""))
            {
                cmdLinePrevixEndIndex = fullCommandLine.IndexOf("\"", 1);
            }
            else
            {
                cmdLinePrevixEndIndex = fullCommandLine.IndexOf(" ");  
            }
            // The index is moved one past the closing quote or the space. With no match the whole
            // line is the prefix.
            if (cmdLinePrevixEndIndex == -1) cmdLinePrevixEndIndex = fullCommandLine.Length;
            else cmdLinePrevixEndIndex++;

            if (cmdLinePrevixEndIndex < fullCommandLine.Length)
            {
                // Example: "\"C:\a b\x.exe\" /old" is cut to "\"C:\a b\x.exe\"", and the new
                // arguments are added after it.
                fullCommandLine = fullCommandLine.Substring(0, cmdLinePrevixEndIndex);
            }
          
            foreach (string arg in overrideLineArgs)
            {
                // When firstIsExecutable is true, the first element is skipped because the
                // executable prefix already comes from the real command line.
                if (firstIsExecutable)
                {
                    firstIsExecutable = false;
                    continue;
                }
                if (!string.IsNullOrEmpty(arg))
                {
                    string quotedArg = arg;
                    // Arguments that do not start with a quote, an apostrophe or "/" are wrapped
                    // in double quotes, so paths with spaces stay one argument. Switches that
                    // start with "/" are passed through as they are.
                    if (!arg.StartsWith("\"") && !arg.StartsWith("'") && !arg.StartsWith("/"))
                        quotedArg = "\"" + arg + "\"";
                    fullCommandLine = fullCommandLine + " " + quotedArg;
                }
            }
            CommandLineOverride(fullCommandLine);
        }

        /// <summary>
        /// Allows to disable all dead time routines
        /// </summary>
        public bool DebugAssertAsyncCancelWaitTimeout = false;

        private static bool _PrefetchAppDirFolderStructureToWindowsCacheOnStartCancel = false;
        private static object _RunPrefetchAppDirFolderStructureToWindowsCacheSyncObject = new object();
        private static Thread _RunPrefetchAppDirFolderStructureToWindowsCacheTask = null;
        /// <summary>
        /// Ensures that the app dir structure is cached in the windows sys (ntfs) cache
        /// </summary>
        public bool PrefetchAppDirFolderStructureToWindowsCacheOnStart = true;
        /// <summary>
        /// If true, it assumes that MainWindow or a derived program logic will start the workaround
        /// </summary>
        public bool PrefetchAppDirFolderStructureToWindowsCacheOnStartMainWindowWillCallRun = true;
        private static bool _PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck()
        {
            // The flag is only ever set to true here, by Dispatcher_ShutdownStarted. The worker
            // thread reads it to stop early.
            if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancel) return true;
            return false;
        }
        /// <summary>
        /// This delegate is called in background thread task after it has done one list of folder content prefetching to the cache
        /// </summary>
        public static event EventHandler RunPrefetchAppDirFolderStructureToWindowsCache_RunTheseDelegateAtEndOfThread;

        private static void Dispatcher_ShutdownStarted(object sender, EventArgs e) {
            // This is raised when the WPF dispatcher begins shutting down. It asks the prefetch
            // thread to stop enumerating.
            _PrefetchAppDirFolderStructureToWindowsCacheOnStartCancel = true;
        }

        /// <summary>
        /// This will be called automatically during application start, but can also happen later on user interaction as well
        /// </summary>
        /// <returns>Whether it started anything new (or it is still ongoing)</returns>
        public static bool RunPrefetchAppDirFolderStructureToWindowsCache(List<string> AdditionalFoldersToConsider = null)
        {
            // The lock makes the check and the thread start atomic, so concurrent callers cannot
            // start two prefetch threads.
            lock (_RunPrefetchAppDirFolderStructureToWindowsCacheSyncObject)
            {
                if (_RunPrefetchAppDirFolderStructureToWindowsCacheTask != null) return false; // already running
                // Every guard returns false without starting anything. These cover missing
                // settings, a missing AppDir, no WPF application, a shutdown in progress, and a
                // debugger when preload is disabled for it.
                if (ConfigBase.ApplicationSettings == null || !Directory.Exists(ConfigBase.ApplicationSettings.AppDir))
                    return false;
                if (Application.Current == null)
                    return false;
                if (Application.Current.Dispatcher == null)
                    return false;
                if (Application.Current.Dispatcher.HasShutdownStarted || ConfigBase.HasHardShutdownStarted)
                    return false;
                if (ConfigBase.ApplicationSettings.DisablePreloadInBackgroundWhenDebuggerIsAttached && Debugger.IsAttached)
                    return false;

                // The handler is attached before the thread starts, so a shutdown during
                // enumeration is always seen.
                Application.Current.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
                Trace.WriteLine("RunPrefetchAppDirFolderStructureToWindowsCache starting ...");

                List<string> FoldersToDo = new List<string>();
                // AppDir is always the first entry. Additional folders are only added after it.
                FoldersToDo.Add(ConfigBase.ApplicationSettings.AppDir);
                if (AdditionalFoldersToConsider != null && AdditionalFoldersToConsider.Count > 0)
                {
                    FoldersToDo.AddRange(AdditionalFoldersToConsider);

                    // Any entry whose path starts with another entry's path is removed, so a tree
                    // is not enumerated twice. Example: with "C:\App" and "C:\App\plugins", only
                    // "C:\App" remains. After a removal, outer is decremented and the scan
                    // restarts at the same outer index.
                    for (int outer = 0; outer < FoldersToDo.Count; outer++)
                    {
                        for (int inner = 0; inner < FoldersToDo.Count; inner++)
                        {
                            if (outer == inner) continue;
                            if (FoldersToDo[inner].StartsWith(FoldersToDo[outer]))
                            {
                                FoldersToDo.RemoveAt(inner);
                                outer--;
                                break;
                            }
                        }
                    }
                }

                _RunPrefetchAppDirFolderStructureToWindowsCacheTask = new Thread(o =>
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    Trace.WriteLine("RunPrefetchAppDirFolderStructureToWindowsCache running ...");

                    // Each folder is read three levels deep. Levels one and two are collected
                    // first, then the subfolders and files of those are enumerated. Only the
                    // enumeration is wanted, and the lists are used just for counts.
                    foreach (string dir in FoldersToDo)
                    {
                        try
                        {
                        Trace.WriteLine("RunPrefetchAppDirFolderStructureToWindowsCache running for dir = " + dir);
                        List<string> listDirs = new List<string>();
                        foreach (string subdir1 in Directory.EnumerateDirectories(dir))
                        {
                            listDirs.Add(subdir1);
                            // A cancel check only ends the innermost loop it sits in. The loops
                            // above it continue until they reach their own check.
                            if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck()) break;
                            foreach (string subdir2 in Directory.EnumerateDirectories(subdir1))
                            {
                                listDirs.Add(subdir2);
                                if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck()) break;
                            }
                        }
                        List<string> listDirs2 = new List<string>();
                        List<string> listFiles2 = new List<string>();
                        foreach (string subdir in listDirs)
                        {
                            foreach (string subdir1 in Directory.EnumerateDirectories(subdir))
                            {
                                listDirs2.Add(subdir1);
                                if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck()) break;
                            }
                            foreach (string file in Directory.EnumerateFiles(subdir))
                            {
                                listFiles2.Add(file);
                                if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck()) break;
                            }
                            if (_PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck()) break;
                        }

                        {   //during the scatter loading operation, you can do other things like starting delegates
                            // The event is copied to a local first, so a handler removed at the
                            // same time cannot cause a null call. It is raised once per prefetched
                            // root folder, with a null sender and null args.
                            var e = RunPrefetchAppDirFolderStructureToWindowsCache_RunTheseDelegateAtEndOfThread;
                            if (e != null) e.Invoke(null, null);
                        }


                        // The elapsed time is measured from the start of the thread, so for later
                        // folders it is cumulative.
                        Trace.WriteLine("RunPrefetchAppDirFolderStructureToWindowsCache finished ... prefetched trees on " + dir + " for dirs=" + (listDirs.Count + listDirs2.Count) + " files=" + listFiles2.Count + " in " + sw.ElapsedMilliseconds + " ms in " + dir + " - cancled=" + _PrefetchAppDirFolderStructureToWindowsCacheOnStartCancelCheck());
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("RunPrefetchAppDirFolderStructureToWindowsCache skipped rest of dir = " + dir + " exc=" + ex.Message);
                        }
                    }
                    sw.Stop();
                });
                // Lowest priority and background mode keep the prefetch from competing with the UI
                // and from keeping the process alive at exit.
                _RunPrefetchAppDirFolderStructureToWindowsCacheTask.Priority = ThreadPriority.Lowest;
                _RunPrefetchAppDirFolderStructureToWindowsCacheTask.IsBackground = true;
                _RunPrefetchAppDirFolderStructureToWindowsCacheTask.Start();
            }
            // True means a new prefetch thread was started by this call.
            return true;
        }

        /// <summary>
        /// Switches the dental notation to the universal numbering system
        /// </summary>
        public bool UseUniversalNumberingSystem
        {
            get;
            set;
        }

        private DentalNotation? _dentalNotation;

        /// <summary>
        /// the dental notation is the mapping of kind of a unique identifier for each tooth. Scan work flows and other methods can forward the wish for the notation they want from the tooth value they provide
        /// </summary>
        public DentalNotation DentalNotation
        {
            get
            {
                // An explicitly set notation always wins. Otherwise UseUniversalNumberingSystem
                // picks between Universal and FDI two-digit.
                if (_dentalNotation.HasValue) return _dentalNotation.Value;
                if (UseUniversalNumberingSystem) return DentalNotation.UniversalNumberingSystem;
                return DentalNotation.FDITwoDigit;
            }
            set
            {
                _dentalNotation = value;
            }
        }

        /// <summary>
        /// Environment.GetCommandLineArgs() - or custom replaced command line
        /// </summary>
        private string[] GetCommandLineArgs()
        {
            // Without an override the runtime's argument array is used directly. An override is
            // split by CommandLineUtils, after its executable part is removed.
            if (string.IsNullOrEmpty(_CommandLine))
                return Environment.GetCommandLineArgs();
            return CommandLineUtils.GetCommandLineArgsForCustomCommandLine(CommandLineWithoutProcessFileName);
        }

        [XmlIgnore]
        private List<string> _CommandLineFiles = null;
        [XmlIgnore]
        public List<string> CommandLineFiles
        {
            get
            {
                // The list is parsed once and cached until CommandLineOverride or the setter
                // replaces it.
                if (_CommandLineFiles != null) return _CommandLineFiles;
                else
                {
                    List<string> files = new List<string>();
                    bool forceFirstToBeExecutableDefault = true;
                    {
                        foreach (string arg in GetCommandLineArgs())
                        {
                            // The first element is the executable and is skipped.
                            if (forceFirstToBeExecutableDefault) { forceFirstToBeExecutableDefault = false; continue; }
                            // Every remaining argument that does not start with "/" counts as a
                            // file. Switches are left out.
                            if (!arg.StartsWith("/")) files.Add(arg);
                        }
                    }
                    _CommandLineFiles = files;
                    return files;
                }
            }
            set
            {
                _CommandLineFiles = value;
            }
        }
        public void CommandLineFilesRemoveAll()
        {
            _CommandLineFiles = new List<string>();
        }
        public bool CommandLineFilesAdd(string file)
        {
            // A null file is rejected with false. An existing entry is not added twice and still
            // reports true.
            if (file == null)
            {
                return false;
            }
            // Reading CommandLineFiles fills the cache first, so the list is never empty because
            // it was never built.
            if (CommandLineFiles.Contains(file))
            {
                return true;
            }
            if (_CommandLineFiles == null)
            {
                _CommandLineFiles = new List<string>();
            }
            _CommandLineFiles.Add(file);
            return true;
        }
        public bool CommandLineFilesRemove(string file)
        {
            if (file == null)
            {
                return false;
            }
            // False when the file is not in the list. Otherwise the result of List.Remove, which
            // removes only the first match.
            if (!CommandLineFiles.Contains(file))
            {
                return false;
            }
            return _CommandLineFiles != null && _CommandLineFiles.Remove(file);
        }

        /// <summary>
        /// These are build output folder names. When they appear at the end of the executable's
        /// directory, AppDirStatic strips them to find the install root. Matching ignores case.
        /// </summary>
        private static readonly string[] cutFromAppdir = new string[] { "ReleaseWithDentalBase64", "DebugWithDentalBase64", "Debug", "Release", "DebugWithDentalBase", "ReleaseWithDentalBase", "Release64", "Debug64", "Release64VS2019", "ReleaseVS2019", "DebugVS2019", "Debug64VS2019", "x64", "x86", "net48", "net6.0-windows", "bin", "Debug64NET6", "Release64NET6", "DebugNET6", "ReleaseNET6", "win10-x64", "win10-x86", "publish", "net7.0-windows", "Debug64NET7", "Release64NET7", "DebugNET7", "ReleaseNET7", "net8.0-windows", "Debug64NET8", "Release64NET8", "DebugNET8", "ReleaseNET8"};
        
        protected static readonly string _productnameDefaultForAllSoftwareByWelnodor = "welnodor dental";
        protected string _productname = _productnameDefaultForAllSoftwareByWelnodor;
        public virtual string VendorProductName 
        { 
            get { return _productname; }
            set { _productname = value; }
        }

        protected string _productversion;
        public virtual string VendorProductVersion
        {
            get { return _productversion; }
            set { _productversion = value; }
        }

        /// <summary>
        /// Outside release branches the template gets "-DevelopmentVersion" added, plus
        /// "[Branch:name]" when a branch name is known. This is evaluated once, when the object is
        /// constructed.
        /// </summary>
        public string GeneratedProductVersionTemplate = "%Major.%Minor %MarketingName %EngineBuild" + (AppHelper._BuildInfo_CheckForReleaseBranch(true) ? "" : "-DevelopmentVersion" + (!string.IsNullOrWhiteSpace(AppHelper._BuildInfo_GetBranchName()) ? "[Branch:" + AppHelper._BuildInfo_GetBranchName() + "]" : ""));
        protected string GeneratedProductVersion
        {
            get
            {
                string productVersion = GeneratedProductVersionTemplate;

                // The template must be non-blank and contain at least one placeholder, otherwise
                // an exception is thrown.
                if (string.IsNullOrWhiteSpace(productVersion)) throw new Exception("Empty GeneratedProductVersionTemplate");
                if (!productVersion.Contains("%")) throw new Exception("GeneratedProductVersionTemplate requires %:" + GeneratedProductVersionTemplate);

                // Example: assembly version 3.2.8000 with marketing name "Elefsina" turns
                // "%Major.%Minor %MarketingName %EngineBuild" into "3.2 Elefsina 8000".
                Version assemblyVersion = AssemblyForVersion.GetName().Version;
                productVersion = productVersion.Replace("%Major", assemblyVersion.Major.ToString());
                productVersion = productVersion.Replace("%Minor", assemblyVersion.Minor.ToString());

                productVersion = productVersion.Replace("%EngineBuild", assemblyVersion.Build.ToString());

                if (!string.IsNullOrWhiteSpace(this.HardCodedMarketingName))
                {
                    productVersion = productVersion.Replace("%MarketingName", this.HardCodedMarketingName);
                }
                else
                {
                    // When there is no marketing name, the placeholder is removed together with
                    // its leading space, so no double space is left.
                    productVersion = productVersion.Replace(" %MarketingName", "");
                    productVersion = productVersion.Replace("%MarketingName", "");
                }

                // The build number is read as days since 2000-01-01. Example: build 8000 gives
                // %YYYY=2021, %MM=11, %DD=26.
                DateTime buildDate = new DateTime(2000,1,1);
                buildDate = buildDate.AddDays(assemblyVersion.Build);
                productVersion = productVersion.Replace("%YYYY", buildDate.Year.ToString("D4"));
                productVersion = productVersion.Replace("%MM", buildDate.Month.ToString("D2"));
                productVersion = productVersion.Replace("%DD", buildDate.Day.ToString("D2"));

                // Any "%" left after substitution means an unknown placeholder, and an exception
                // is thrown.
                if (productVersion.Contains("%")) throw new Exception("GeneratedProductVersionTemplate could not resolve all % : " + GeneratedProductVersionTemplate);

                // Internal builds always get " Internal Developer Version" added at the end.
                if (IsInternalBuild)
                {
                    productVersion = productVersion + " Internal Developer Version";
                }

                return productVersion;
            }
        }

        public virtual string HardCodedMarketingName 
        { 
            get
            {
                Version assemblyVersion = AssemblyForVersion.GetName().Version;
                // Release branches get a name only for version 3.2. Every other release version
                // gets "UndefinedMarketingName". Non-release builds always get
                // "WelnodorDevelopmentVersion".
                if(AppHelper._BuildInfo_CheckForReleaseBranch(true))
                {
                    if (assemblyVersion.Major == 3 && assemblyVersion.Minor == 2) return "Elefsina";
                    else return "UndefinedMarketingName";
                        
                }
                else
                {
                    return "WelnodorDevelopmentVersion";
                }
            }
        }
        
        public virtual string CopyrightYearTo { 
            get
            {
                // The year comes from the build number read as days since 2000-01-01. Example:
                // build 8000 gives "2021".
                Version assemblyVersion = AssemblyForVersion.GetName().Version;
                DateTime buildDate = new DateTime(2000, 1, 1);
                buildDate = buildDate.AddDays(assemblyVersion.Build);
                return buildDate.Year.ToString();
            }
        }


        public string VendorProductNameAndEngineBuild
        {
            get
            {
                // The product name is read from the global settings instance, not from this one.
                return ConfigBase.ApplicationSettings.VendorProductName + " [Engine build " + AssemblyForVersion.GetName().Version.Build + "]";
            }
        }

        public string VendorProductNameAndVersion
        {
            get
            {
                string vpv = VendorProductVersion;
                // A blank version falls back to showing the engine build number.
                if (string.IsNullOrWhiteSpace(vpv))
                {
                    return ConfigBase.ApplicationSettings.VendorProductName + " [Engine build " + AssemblyForVersion.GetName().Version.Build + "]";
                }
                else
                {
                    return ConfigBase.ApplicationSettings.VendorProductName + " " + vpv;
                }
            }
        }

        public string VendorProductNameAndVersionAndEngineBuild
        {
            get
            {
                string vpv = VendorProductVersion;
                // The engine build is added unless the version text already contains "[Engine
                // build", so it never appears twice.
                if (vpv == null) vpv = "";
                if (string.IsNullOrWhiteSpace(vpv) || !(vpv.Contains("[Engine build")))
                {
                    vpv = vpv + "  [Engine build " + AssemblyForVersion.GetName().Version.Build + "]";
                }
                string vpn = VendorProductName;
                // A blank product name falls back to the full name of the assembly.
                if (string.IsNullOrWhiteSpace(vpn)) vpn = AssemblyForVersion.FullName;
                return vpn + " " + vpv;
            }
        }



        private static string _AppDirStaticStrippedCache = null;
        private static string _AppDirStatic = null;
        public static string AppDirStatic
        {
            get
            {
                // Order of precedence: an explicitly assigned directory, then the cached computed
                // one, then a new computation from the process path.
                if (_AppDirStatic != null)
                {
                    return _AppDirStatic;
                }
                else if (!string.IsNullOrWhiteSpace(_AppDirStaticStrippedCache))
                {
                    return _AppDirStaticStrippedCache;
                }
                else
                {
                    string appDir = Path.GetDirectoryName(Environment.ProcessPath);
                    // Trailing build folder names are removed one at a time. Example:
                    // "C:\Src\App\bin\Release\net6.0-windows" becomes "C:\Src\App".
                    while (!string.IsNullOrWhiteSpace(appDir))
                    {
                        string folderName = Path.GetFileName(appDir);
                        if (string.IsNullOrWhiteSpace(folderName) || !cutFromAppdir.Any(x => string.Equals(x, folderName, StringComparison.InvariantCultureIgnoreCase))) break;
                        appDir = Path.GetDirectoryName(appDir);
                    }
                    appDir = Path.GetFullPath(appDir);
                    // The stripped result is cached. Later changes to the process path are not
                    // seen.
                    _AppDirStaticStrippedCache = appDir;
                    return appDir;
                }
            }
            set
            {
                // Assigning a blank value clears the override, and the computed directory is used
                // again.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _AppDirStatic = null;
                }
                else
                {
                    _AppDirStatic = value;
                    // The assigned value is stored as a full path, so a relative value is resolved
                    // against the current working directory at the time it is set.
                    _AppDirStatic = Path.GetFullPath(_AppDirStatic);
                }

            }
        }

        public string AppDirHashMD5
        {
            get
            {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    // ASCII encoding turns every non-ASCII character in the path into '?'. The
                    // result is always 32 uppercase hex characters.
                    byte[] data = md5.ComputeHash(Encoding.ASCII.GetBytes(AppDir));
                    return BitConverter.ToString(data).Replace("-", "").ToUpperInvariant();
                }
            }
        }

        public string AppDir
        {
            get
            {
                // AppDir is shared by all instances because it reads the static value.
                return AppDirStatic;
            }
        }

        public string AppStartupDir
        {
            get
            {
                // This is the Windows Forms startup path. Unlike AppDir, build output folders are
                // not stripped.
                return System.Windows.Forms.Application.StartupPath;
            }
        }

        private string _LanguageDir;

        public string LanguageDir
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_LanguageDir))
                {
                    return _LanguageDir;
                }
                // When nothing is configured, the default is "<AppDir>\languages".
                return AppDir + "\\languages";
            }
            set
            {
                // Assigning a blank value restores the default.
                if (string.IsNullOrWhiteSpace(value))
                {
                    _LanguageDir = null;
                }
                else
                {
                    try
                    {
                        // Values with leading or trailing spaces are rejected instead of being
                        // trimmed.
                        if (value.Trim(' ') != value) throw new Exception("LanguageDir must not start or end with spaces");
                        if (!Path.IsPathRooted(value))
                        {
                            // A relative value is combined with AppDir, not with the working
                            // directory.
                            _LanguageDir = Path.Combine(AppDir, value);
                        }
                        else
                        {
                            _LanguageDir = value;
                        }

                        // Forward slashes become backslashes, trailing separators are removed, and
                        // the result is normalised. The directory must exist.
                        _LanguageDir = _LanguageDir.Replace("/", "\\").TrimEnd('\\', ' ');
                        _LanguageDir = Path.GetFullPath(_LanguageDir);
                        if (!Directory.Exists(_LanguageDir)) throw new DirectoryNotFoundException("LanguageDir not found:" + _LanguageDir);
                    }
                    catch (Exception ex)
                    {
                        // In unit test mode the error is swallowed, and _LanguageDir keeps
                        // whatever was assigned before the failure.
                        if (!this.UnitTestMode)
                        {
                            Trace.WriteLine("ApplicationSettingsProviderBase: LanguageDir is configured incorrectly: " + value + ". " + ex);
                            throw new Exception("ApplicationSettingsProviderBase: LanguageDir is configured incorrectly: " + value + ". ", ex);
                        }
                    }
                }
                
            }
        }
        /// <summary>
        /// This is not the language .xml files folder - don't change this value unless you know what you are doing
        /// </summary>
        public string ConfigDir { get { return AppDir + "\\config"; } }

        private string _skinDirOverride = null;
        /// <summary>
        /// Any non-null override, even an empty one, replaces "&lt;AppDir&gt;\skins".
        /// </summary>
        public string SkinDir { get { return _skinDirOverride ?? (AppDir + "\\skins"); } set { _skinDirOverride = value; } }

        private string _SkinSubDir = null;
        public string SkinSubDir
        {
            get
            {
                // An explicit subfolder wins. Otherwise the folder part of SkinFile is used.
                // Example: "dark/Theme.xaml" gives "dark". With no folder part the result is
                // "generic".
                if (!string.IsNullOrEmpty(_SkinSubDir)) return _SkinSubDir;
                if (!string.IsNullOrEmpty(SkinFile))
                {
                    if (SkinFile.Contains("/") || SkinFile.Contains("\\"))
                        return SkinFile.Substring(0, SkinFile.LastIndexOfAny("/\\".ToCharArray()));
                }
                return "generic";

            }
            set { _SkinSubDir = value; }
        }
        public string SkinFile = "";

        /// <summary>
        /// Using non-persistent theme switching instead of always using the "Shared" skin
        /// </summary>
        public bool RandomTheme = true;

        public bool TooltipsVisibleOnDisabledControls = true;
        public int? TooltipsShowDuration = int.MaxValue;
        public bool ScrollViewerCanScrollHorizontally = true;
        public int ScrollViewerScrollHorizontalFactor = -10;

        public string[] ResourceImageExtensions = new string[] { ".png", ".xaml" };

        /// <summary>
        /// Example: SkinDir "C:\App\skins" with subfolder "generic" gives
        /// "C:\App\skins\generic\Common\Brushes".
        /// </summary>
        public string SkinColorDir { get { return SkinDir + "\\" + SkinSubDir + "\\Common\\Brushes"; } }
        public string SkinColorFile { get { return SkinColorDir + "\\Colors.xaml"; } }
        public string ThemeDir { get { return SkinColorDir + "\\MaterialDesign\\Theme"; } }
        public string BaseTheme { get { return "..\\MaterialDesignTheme.base.xaml"; } }

        private string _SkinSubDirInDLL = null;
        public string SkinSubDirInDLL { get { return !string.IsNullOrEmpty(_SkinSubDirInDLL) ? _SkinSubDirInDLL : "generic"; } }

        private string _SkinFileInDLL = null;
        public string SkinFileInDLL
        {
            get
            {
                // An explicit value wins. Otherwise the file name part of SkinFile is placed under
                // SkinSubDirInDLL. Example: "dark/MyTheme.xaml" gives "generic\MyTheme.xaml".
                if (!string.IsNullOrEmpty(_SkinFileInDLL)) return _SkinFileInDLL;

                if (!string.IsNullOrEmpty(SkinFile))
                {
                    string skinFileName = SkinFile;
                    if (SkinFile.Contains("/") || SkinFile.Contains("\\"))
                    {
                        skinFileName = SkinFile.Substring(SkinFile.LastIndexOfAny("/\\".ToCharArray()) + 1);
                    }
                    return Path.Combine(SkinSubDirInDLL, skinFileName);
                }
                // With no SkinFile the result is "generic\Theme.xaml", or the same file under the
                // configured subfolder.
                return Path.Combine(SkinSubDirInDLL, "Theme.xaml");
            }
            set { _SkinFileInDLL = value; }
        }
        public bool UseSquishOutputTestTool = false;
        
        private string _skinDLLName = null;
        public string SkinDLLName
        {
            get
            {
                // The default is "<entry assembly name>.Skins.dll".
                if (string.IsNullOrEmpty(_skinDLLName))
                    return AssemblyForVersion.GetName().Name + ".Skins.dll";
                return _skinDLLName;
            }
            set
            {
                _skinDLLName = value;
            }
        }
        public bool ControlRegistrationHelperAllowFunctionality;

        /// <summary>
        /// This setting disables the focus mode where the software does not hide solveren notifications after a mouse click and instead lets them fade out automatically
        /// </summary>
        public bool SolverenNotificationFocusMode = false;

        /// <summary>
        /// Sets where main notifications appear initially
        /// </summary>
        public DentalGUIHelper.CornerPosition SolverenNotificationSliderDefaultAnchorPosition;

        public int SolverenNotificationSliderTime = 8;
        public int SolverenNotificationSliderFadeOutTime = 2;
        public int SolverenNotificationSliderOffsetY = 20;
        public int SolverenNotificationSliderOffsetX = 20;

        private int _solverenNotificationHideAfterSeconds = 6;

        /// <summary>
        /// Seconds after which notifications are hidden
        /// </summary>
        public int SolverenNotificationHideAfterSeconds
        {
            get { return _solverenNotificationHideAfterSeconds; }
            set { _solverenNotificationHideAfterSeconds = value; }
        }

        /// <summary>
        /// Read time is calculated to make longer notifications stay for a longer period
        /// </summary>
        public int SolverenNotificationsWordsPerMinuteReadingTime = 180;

        /// <summary>
        /// Limits the Notifications for a current session to prevent overloading the buttons with too many containers
        /// </summary>
        public int SolverenNotificationCount = 100;

        /// <summary>
        /// Number of text lines a notification shows before its text is cut
        /// </summary>
        public int SolverenNotificationMaxDisplayLineCount = 5;

        /// <summary>
        /// Every notification without a QR code of its own gets one with the session, report and version data for the support
        /// </summary>
        public bool SolverenNotificationQRAlwaysShow = false;

        /// <summary>
        /// QR codes of notifications: on/off, the QR code version, the pixels per module and the maximal text length (the byte capacity of the version at error correction level H)
        /// </summary>
        public bool SolverenNotificationQRCodeEnabled = true;
        public int SolverenNotificationQRCodeVersion = 10;
        public int SolverenNotificationQRCodePixelPerModule = 4;
        public int SolverenNotificationQRCodeMaxLetters = 119;

        private string _solverenNotificationSoftwareVersionTitle;

        /// <summary>
        /// Software version shown in notifications, the product name and version if not set
        /// </summary>
        public string SolverenNotificationSoftwareVersionTitle
        {
            get { return string.IsNullOrWhiteSpace(_solverenNotificationSoftwareVersionTitle) ? VendorProductNameAndVersion : _solverenNotificationSoftwareVersionTitle; }
            set { _solverenNotificationSoftwareVersionTitle = value; }
        }

        /// <summary>
        /// Writes the text of every message box and notification to the trace
        /// </summary>
        public bool LogMessageBoxesAndNotificationsToTrace;

        /// <summary>
        /// The search window sizes its height to its content
        /// </summary>
        public bool AutoHeightSolverenSearchWindow = true;

        /// <summary>
        /// Separates a search item's category from the sub item in its text ("Category: Item")
        /// </summary>
        public string SolverenSearchItemAndSubItemCharacterSeparator = ":";
        public bool SolverenSearchWindowActivateTextResultHighlighter = true;

        /// <summary>
        /// Milliseconds until the search window closes after a click on a result
        /// </summary>
        public int SolverenSearchWindowClickInteractionCloseWindowDelay = 200;

        /// <summary>
        /// Milliseconds until a submenu closes after the mouse left it
        /// </summary>
        public int SolverenSearchWindowCloseSubmenuDelay = 300;

        /// <summary>
        /// Fuzzy search tolerates typos: TypoStrictness is the share of the search text that must be right (1 = no typo)
        /// </summary>
        public bool SolverenSearchWindowFuzzySearchEnabled = true;
        public bool SolverenSearchWindowFuzzySearchEnabledOnlyWhenFilterEmpty = true;
        public double SolverenSearchWindowFuzzySearchTypoStrictness = 0.75;
        public int SolverenSearchWindowRecentSearchMaxItemsCount = 5;

        /// <summary>
        /// Milliseconds after the last key stroke until the search runs
        /// </summary>
        public int SolverenSearchWindowTypingDelay = 300;

        public bool UseD3DInterop = false;
        public bool UseD3DInteropSoftwareFallback = false;
        public bool D3DInteropShowWatermark = IsInternalBuild;

        private bool useD3DInteropForMainViewer = false;
        public bool UseD3DInteropForMainViewer
        {
            get
            {
                // The main viewer flag only takes effect when UseD3DInterop is also true, but the
                // stored value is kept.
                return UseD3DInterop && useD3DInteropForMainViewer;
            }
            set
            {
                useD3DInteropForMainViewer = value;
            }
        }

        private bool useAmbientOcclusion = false;
        public bool UseAmbientOcclusion
        {
            get
            {
                return useAmbientOcclusion;
            }
            set
            {
                useAmbientOcclusion = value;
            }
        }

        public bool WinFormsViewerHostAutoScaleClientAreaForDpiChanges = true;
        public float ambientOcclusionFactorForAnatomicToothParts = 0.5f;

        public bool ShowGraphicsCardDirectXUserGpuPreferences = true;
        public int GraphicsCardDirectXUserGpuPreferences = -1;
        public bool GraphicsCardDirectXUserGpuPreferencesRegistryMismatchRequiresRestart = false;

        public bool Windows8GUIMode = true;

        /// <summary>
        /// You can enable this to debug why binding update is not working
        /// </summary>
        public bool DebugBindingErrors = false;

        /// <summary>
        /// Using target=/PresentationTraceSources.TraceLevel=High/ or target=/PresentationTraceLevels.TraceLevel=High/ or ...High
        /// For constants see System.Diagnostics.PresentationTraceLevels
        /// </summary>
        public int? WPFDataBindingTraceLevel = null;

        /// <summary>If true (default) the value changed event is fired for every setter (even if its the same value)</summary>
        public bool FireValueChangedEventIfIsInitialized = IsInternalBuild;

        /// <summary>Initial value</summary>
        public bool FireValueChangedEventIfIsInitializedInitialValue = true;

        /// <summary>Total number of stored values in a value slider (10 default). Each time the value changes it is added to the last used values if not already in list.</summary>
        public int ValueSliderStoredValueCount = 10;

        /// <summary>Scroll is not applied on mouse over a value slider within a scroll view. 
        /// Scroll within the value slider control still works. You can uncheck this to prevent scrolling.
        /// So you can no longer change the slider value while scrolling over it</summary>
        public bool ValueSliderIgnoreMouseWheelInScrollViewer = true;
        
        public bool ValueSliderDisableMinMaxErrorMessageBoxes = false;

        /// <summary>With Ctrl modifier you change the value with (max-min) steps. E.g. 100 = 1% steps per wheel when ctrl is hold</summary>
        public double ValueSliderSmallChangeMaxSteps = 100;

        /// <summary>With Shift modifier you change the value with (max-min) steps. E.g. 20 = 5% steps per wheel when shift is hold</summary>
        public double ValueSliderLargeChangeMaxSteps = 20;

        /// <summary>Multiplicates ValueSliderSmallChangeMaxSteps with that. E.g. 5 means if 100 Steps in one direction (absolute value is 20), then factor 5 gives 1% per step * 5= 5% per step and 5 % for 20 steps. Applied after ValueSliderMouseWheelHotkeyFactorFast</summary>
        public double ValueSliderLargeToSmallChangeRatio = 5;

        /// <summary>Factor 5x slower for the mouse wheel hotkey modifier 'shift'</summary>
        public double ValueSliderMouseWheelHotkeyFactorSlow = 5;
        /// <summary>Factor 5x faster for the mouse wheel hotkey modifier 'strg'</summary>
        public double ValueSliderMouseWheelHotkeyFactorFast = 5;

        public bool HotkeyDisableNumPadHandlingForWPF = true;
        public bool HotkeyTranslateModifiers = true;

        public bool SliderAllowChangingValauePerWheel = true;
        public bool SliderWheelAllowCTRLSHIFTForSpeedChanging = true;

        /// <summary>
        /// Time duration a backgrond thread is waiting for its dispatch operation that renders/load icons frontend
        /// </summary>
        public int IconProviderRenderXamlIconBackgroundThreadTimeoutSeconds = 5;
        public bool IconProviderDebugCode = false;

        public bool ShowMessageBoxesWithOkOrYesButtonAsNotification;
        public bool IconsThatAreMissingAreCollapsed;

        public bool ErrorReportingOnlyHandleExceptionsButDontShowWindow = false;

        public int IgnoreButtonClickAfterClickForMilliseconds = 300;

        private bool _grayOutIconOnDisabledButton = true;

        /// <summary>
        /// This setting adds a pseudo grey shade over the background image fit in the style of the disabled button (faded background image)
        /// </summary>
        public bool GrayOutIconOnDisabledButton
        {
            get { return _grayOutIconOnDisabledButton; }
            set { _grayOutIconOnDisabledButton = value; }
        }

        [ExpandPathVariablesToFullPath]
        public string DataStoragePath = ".\\CAD-Data";

        public string DataStoragePathDefaultWithoutUserSettingFile;

        public bool Debug_DentalShareImportDoNotIgnoreEqualFiles;
        public bool DentalShareShowDongleSerialOnRegistration;
        public bool DentalShareSkipUploadVersionCheck;
        public bool DentalShareKeepUsernameOnSignout = true;
        public bool DentalshareUploadAllowSelectiveReupload;

        private string _dataStoragePathReceived;

        [ExpandPathVariablesToFullPath]
        public string DataStoragePathReceived
        {
            get
            {
                if (string.IsNullOrEmpty(_dataStoragePathReceived))
                {
                    return DataStoragePath;
                }
                return _dataStoragePathReceived;
            }
            set
            {
                _dataStoragePathReceived = value;
            }
        }

        private string _PathTemplateReceived = "%s@%g#%p";

        public string PathTemplateReceived
        {
            get { return _PathTemplateReceived; }
            set { _PathTemplateReceived = value; }
        }

        public bool UseProcessDPIAwareness;

        /// <summary>
        /// This setting will always maximize software windows if the taskbar is hidden
        /// And the software is starting in maximized mode
        /// </summary>
        public bool HideTaskbarOnMaximize = false;
        public bool ResetWindowPositions = false;

        public bool SuppressUppercaseConversion = false;

        public bool SuppressUppercaseConversionForTabs = false;

        public bool SuppressUppercaseConversionForGroups = false;

        public bool CheckAndCorrectPositionOfPositionRememberingWindows = true;
        public bool PositionRememberingWindowsOpenOnSameScreenAsMainWindow = true;
        public bool ResizableWindowsHaveMaximizeButtons = true;
        public bool ResizableWindowsHaveMinimizeButtons = false;
        public double? MainWindowResizeBorderThickness = 12;
        /// <summary>
        /// This setting increases the fold state switching distance of dockable tools in pixels. Makes it easier to unsnap a folded window without moving the individual to deep into the window frame. Default: 20
        /// </summary>
        public int DockableToolWindowMagneticThreshold = 20;

        /// <summary>
        /// This setting increases the fold state immediate unfolding (during snapping/folding)
        /// phase of only minimal distance of mouse movement (in cross direction) in pixels after the "magnetic threshold" is surpassed, at the snap end point
        /// So, its basically also a switch. It is designed to fix some snapping vs. corner selection issues for tab reorder and window folding tasks. Default: 30
        /// </summary>
        public int DockableToolWindowUnsnapMovementDistance = 30;

        [XmlIgnore]
        private string _SharedUserSettingsDirectory;

        /// <summary>
        /// If true, authorizations are written to the shared user settings directory instead of the user only directory
        /// </summary>
        public bool AuthorizationDirToWriteToSharedUsers = false;

        public double? WinTop = null;
        public double? WinBottom = null;
        public double? WinLeft = null;
        public double? WinRight = null;

        /// <summary>
        /// Disables all DPI drawing workaround in forms (also WF UserControl)
        /// </summary>
        public bool IgnoreDPIScalingFactor { get; set;}

        public bool AllowResizingInFixedSizeMode = false;
        /// <summary>
        /// This setting changes the software to display a close button in the context menu / close button menu
        /// </summary>
        public bool AllowResizingInFixedSizeModeShowCloseSoftwareInContextMenu = true;

        /// <summary>
        /// This setting restores the window position in fixed size mode after the touch keyboard was closed
        /// </summary>
        public bool RestoreWindowPositionInFixedSizeModeOnTouchKeyboardClosed = true;

        public virtual bool ApplicationSettingIsNonPrototypeRelease
        {
            get
            {
                // A build day of 0 marks a prototype build. Any other value makes forced release
                // values apply.
                return BuildInfo.BuildNumberDay != 0;
            }
        }

        private string _UserSettingsFileName = null;
        public virtual string UserSettingsFileName
        {
            get
            {
                // This must be assigned during startup. Reading it before then throws.
                if (string.IsNullOrWhiteSpace(_UserSettingsFileName)) throw new Exception("You have to set UserSettingsFileName on start");
                return _UserSettingsFileName;
            }
            set
            {
                _UserSettingsFileName = value;
            }
        }

        public static string UserSettingsDirectoryStatic
        {
            get
            {
                // Roaming application data of the current user.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
        }

        public string UserSettingsDirectory
        {
            get
            {
                return UserSettingsDirectoryStatic; 
            }
        }

        public string SharedUserSettingsDirectory
        {
            get
            {
                // When no shared directory is configured, it falls back to the user directory.
                if (!string.IsNullOrEmpty(_SharedUserSettingsDirectory))
                {
                    return _SharedUserSettingsDirectory;
                }
                return UserSettingsDirectory;
            }
        }

        public string SharedUserSettingsStorageDir
        {
            get
            {
                return SharedUserSettingsDirectory + "\\" + UserSettingsStorageDirName;
            }
        }

        public List<string> ProgramFilesFolders
        {
            get
            {
                List<string> folders = new List<string>();
                // Order: the 64-bit folder, then the x86 folder, then the SpecialFolder value.
                // Duplicates and missing folders are skipped.
                string programFiles64 = Environment.GetEnvironmentVariable("ProgramW6432");
                if (programFiles64 != null && Directory.Exists(programFiles64))
                {
                    folders.Add(programFiles64);
                }
                string programFiles86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                if (programFiles86 != null && !folders.Contains(programFiles86) && Directory.Exists(programFiles86))
                {
                    folders.Add(programFiles86);
                }
                string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                if (programFiles != null && !folders.Contains(programFiles) && Directory.Exists(programFiles))
                {
                    folders.Add(programFiles);
                }
                return folders;
            }
        }

        /// <summary>
        /// Replaces registry and environment placeholders, tries all program files folders for %x and returns the first existing file
        /// </summary>
        public string SubstituteFileNamePlaceholdersAndCheckIfFileExists(string filenameCanHavePlaceholderForProgramFilesFolder)
        {
            if (filenameCanHavePlaceholderForProgramFilesFolder == null)
            {
                return "";
            }
            List<string> candidates = new List<string>();
            // Registry and environment placeholders are replaced first. After that, "%x" is tried
            // with each Program Files folder in ProgramFilesFolders order.
            filenameCanHavePlaceholderForProgramFilesFolder = VariableSubstitutor.RegistryOrEnvironment.Replace(filenameCanHavePlaceholderForProgramFilesFolder);
            if (filenameCanHavePlaceholderForProgramFilesFolder.Contains("%x"))
            {
                foreach (string folder in ConfigBase.ApplicationSettings.ProgramFilesFolders)
                {
                    candidates.Add(filenameCanHavePlaceholderForProgramFilesFolder.Replace("%x", folder));
                }
            }
            else
            {
                candidates.Add(filenameCanHavePlaceholderForProgramFilesFolder);
            }
            foreach (string candidate in candidates)
            {
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
            // A null input returns "", but a valid path that was not found returns null.
            return null;
        }

        public static System.Reflection.Assembly AssemblyForVersionBase { 
            get
            {
                // Under test runners there may be no entry assembly, so the calling assembly is
                // used instead.
                return System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetCallingAssembly();
            } 
        }

        public System.Reflection.Assembly AssemblyForVersion { 
            get 
            {
                return AssemblyForVersionBase;
            } 
        }

        public static bool IsIDEDevelopment
        {
            get
            {
                // The process name is checked for devenv, vstest or "testhost." to recognise IDE
                // and test-host processes.
                return System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLowerInvariant().Contains("devenv") || System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLowerInvariant().Contains("vstest") || System.Diagnostics.Process.GetCurrentProcess().ProcessName.ToLowerInvariant().Contains("testhost.");
            }
        }

        /// <summary>
        /// The static constructor takes the product name for the settings folder from
        /// AssemblyProductAttribute. Without an entry assembly outside the IDE, the problem is
        /// reported, not thrown.
        /// </summary>
        static ApplicationSettingsProviderBase()
        {
            System.Reflection.Assembly assemblyForVersion = AssemblyForVersionBase;
            if (assemblyForVersion != null)
            {
                var infoVersion = (AssemblyProductAttribute[])assemblyForVersion.GetCustomAttributes(typeof(AssemblyProductAttribute), true);
                if (infoVersion != null && infoVersion.Length > 0)
                    _UserSettingsStorageDirName = infoVersion[0].Product;
            }
            else
            {
                //we are in the UnitTest Case
                if (!IsIDEDevelopment)
                {
                    ErrorReporting.HandleException(new Exception("No entry assembly found"));
                }
            }
        }

        private static string _UserSettingsStorageDirName = null;
        public static string UserSettingsStorageDirName
        {
            get
            {
                // Reading this throws when no product attribute was found and nothing was
                // assigned.
                if (_UserSettingsStorageDirName == null) throw new ArgumentNullException("AssemblyProductAttribute not set");
                return _UserSettingsStorageDirName;
            }
            set
            {
                _UserSettingsStorageDirName = value;
            }
        }

        public string UserSettingsStorageDir
        {
            get
            {
                return UserSettingsDirectory + "\\" + UserSettingsStorageDirName;
            }
        }

        public string UserSettingsFileFullName
        {
            get
            {
                // Example: "%APPDATA%\<Product>\<UserSettingsFileName>". This throws when
                // UserSettingsFileName was never set.
                return $"{UserSettingsDirectory}\\{UserSettingsStorageDirName}\\{UserSettingsFileName}";
            }
        }

        public string AuthorizationDirToWriteOnKeyActivation
        {
            get
            {
                // The user-only folder is used unless writing to the shared folder is switched on.
                if (!AuthorizationDirToWriteToSharedUsers)
                    return AuthorizationDirUserOnly;
                return AuthorizationDirSharedUsers;
            }
        }

        public virtual bool IsDemoVersion
        {
            get
            {
                return false;
            }
        }

        public string AuthorizationDirSharedUsers
        {
            get
            {
                string result = SharedUserSettingsStorageDir + "\\authorizations";
                // Demo versions always use a "demo" subfolder, so their keys are kept apart from
                // full-version keys.
                if (IsDemoVersion) result = result + "\\demo";
                return result;
            }
        }

        [NonSerialized]
        private int _authorizationDirFileCacheInvalidationNumber;
        [NonSerialized]
        private List<FileSystemWatcher> _authorizationDirWatchers;

        /// <summary>
        /// Rises whenever a file in the authorization directories changes, so caches of evaluated feature permissions know to evaluate again
        /// </summary>
        [XmlIgnore]
        public int AuthorizationDirFileCacheInvalidationNumber
        {
            get
            {
                if (_authorizationDirWatchers == null)
                {
                    var watchers = new List<FileSystemWatcher>();
                    foreach (var dir in new[] { AuthorizationDirUserOnly, AuthorizationDirSharedUsers }.Distinct(StringComparer.OrdinalIgnoreCase))
                    {
                        try
                        {
                            if (!Directory.Exists(dir))
                            {
                                continue;
                            }
                            var watcher = new FileSystemWatcher(dir) { IncludeSubdirectories = true };
                            FileSystemEventHandler invalidate = (sender, e) => Interlocked.Increment(ref _authorizationDirFileCacheInvalidationNumber);
                            watcher.Changed += invalidate;
                            watcher.Created += invalidate;
                            watcher.Deleted += invalidate;
                            watcher.Renamed += (sender, e) => Interlocked.Increment(ref _authorizationDirFileCacheInvalidationNumber);
                            watcher.EnableRaisingEvents = true;
                            watchers.Add(watcher);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("AuthorizationDirWatcherFailed(" + dir + "): " + ex.Message);
                        }
                    }
                    _authorizationDirWatchers = watchers;
                }
                return _authorizationDirFileCacheInvalidationNumber;
            }
        }

        public string AuthorizationDirUserOnly
        {
            get
            {
                string result = UserSettingsStorageDir + "\\authorizations";
                if (IsDemoVersion) result = result + "\\demo";
                return result;
            }
        }

        public string AuthorizationDirModuleKeysReceivedFromServerFolder
        {
            get
            {
                return Path.Combine(AuthorizationDirToWriteOnKeyActivation, "ModuleKeysReceivedFromServer");
            }
        }

        public bool AuthorizationDirToWriteOnKeyActivationCreateDirectoryIfNotExist(out string targetDir)
        {
            // targetDir stays null on every failure path.
            targetDir = null;
            string dir = AuthorizationDirToWriteOnKeyActivation;
            if (string.IsNullOrWhiteSpace(dir))
            {
                return false;
            }
            bool createdDirectly = false;
            try
            {
                // Both a created folder and an existing one lead to success.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                    createdDirectly = true;
                    Trace.WriteLine("AuthorizationDirToWriteOnKeyActivation created: " + dir);
                }
                else
                {
                    Trace.WriteLine("AuthorizationDirToWriteOnKeyActivation exists: " + dir);
                }
                targetDir = dir;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("AuthorizationDir CreateDirectory failed", ex), true, "Directory="+dir);
                // When the shared folder cannot be created, the shared mode is switched off
                // permanently for this instance. The method then runs once more against the user
                // folder. The flag is now false, so there is no second retry.
                if (AuthorizationDirToWriteToSharedUsers)
                {
                    //Exception denied and not on default folder. Fallback solution:
                    AuthorizationDirToWriteToSharedUsers = false;
                    Trace.WriteLine("Warning: AuthorizationDirToWriteToSharedUsers deactivated because of inaccessible Dir=" + dir);
                    return AuthorizationDirToWriteOnKeyActivationCreateDirectoryIfNotExist(out targetDir);
                }
                return false;
            }

            if (createdDirectly && AuthorizationDirToWriteToSharedUsers && !string.Equals(AuthorizationDirUserOnly, dir) && !dir.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)))
            {
                try
                {
                    FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), System.Security.AccessControl.FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, AccessControlType.Allow);
                    throw new PlatformNotSupportedException("NET6 is not implemented at all here");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("AuthorizationDirToWriteToSharedUsers access control change failed for Dir=" + dir + ", exc=" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                }
            }
            return true;
        }

        public bool UseFixedSizeMode()
        {
            double left = 0.0, width = 0.0, top = 0.0, height = 0.0;
            return GetFixedSizeDimensions(ref left, ref top, ref width, ref height);
        }

        public bool GetFixedSizeDimensions(ref double left, ref double top, ref double width, ref double height)
        {
            // All four window edges must be set. Otherwise there is no fixed size mode.
            if (!WinTop.HasValue || !WinBottom.HasValue || !WinLeft.HasValue || !WinRight.HasValue)
            {
                return false;
            }
            top = WinTop.Value;
            left = WinLeft.Value;
            var right = WinRight.Value;
            var bot = WinBottom.Value;
            // Zero or negative width or height also means no fixed size mode.
            if (right > left && bot > top)
            {
                width = right - left;
                height = bot - top;
                return true;
            }
            return false;
        }

        //#############
        #region CommandLine Compatibility

        public string CommandLineUpperCase
        {
            get
            {
                return Environment.CommandLine.ToUpperInvariant();
            }
        }

        /// <summary>
        /// These are read once when the object is constructed. The leading space stops the
        /// executable token from matching.
        /// </summary>
        public bool ShowUnknownApplicationSettings = CommandLine.Contains(" /ShowUnknownApplicationSettings");
        public bool ShowStringsUntranslated = CommandLine.Contains(" /ShowStringsUntranslated");
        public bool ShowStringsMissing = CommandLine.Contains(" /ShowStringsMissing");
        #endregion

        public bool ForceKeepWorkstationLicenseRequestFile = false;

        /// <summary>
        /// After each successful request the maintenance service stores request file and a respective response file.
        /// </summary>
        public string WorkstationLicenseRequestFileNamePrefix = "welnodor_DentalCADApp_WorkstationLicenseRequest-";
        public string WorkstationLicenseRequestFileNamePrefixFullPath
        {
            get
            {
                string val = ConfigBase.ApplicationSettings.WorkstationLicenseRequestFileNamePrefix;
                // Null when either the prefix or the storage directory is empty. Both are read
                // from the global settings instance.
                if (string.IsNullOrEmpty(val))
                    return null;
                string path = ConfigBase.ApplicationSettings.UserSettingsStorageDir;
                if (string.IsNullOrEmpty(path)) return null;
                return Path.Combine(path, val);
            }
        }

        public bool ShowHelpNotifications = true;

        public bool ShowFullVersionNumber = true;

        public bool ShowDongleSerialInAboutWindow = true;

        public bool Benchmarks = false;

        public bool LightBenchmark = true;

        public string FileCacheDirectory {
            get
            {
                // When nothing is configured, the default is "<UserSettingsStorageDir>\Caches".
                if (!string.IsNullOrEmpty(_FileCacheDirectory)) return _FileCacheDirectory;
                return System.IO.Path.Combine(ConfigBase.ApplicationSettings.UserSettingsStorageDir, "Caches");
            }
            set
            {
                _FileCacheDirectory = value;
            }
        }
        private string _FileCacheDirectory = null;

        public int Debug_FileContentInSubdirectoriesCacheTraceLogLevel = IsInternalBuild ? 1 : 0;

        public static bool IsInternalBuild
        {
            get
            {
                // A build day of 0, or a build made without the build system, counts as internal.
                return BuildInfo.BuildNumberDay == 0 || (!AppHelper._BuildInfo_CheckIfBuildsystemWasUsed());
            }
        }

        public readonly bool IsChairsideBuildSystem;

        public readonly bool IsImplantPlanningBuildSystem;

        public string LogFileName;

        public string SoftwareLicenseCompanyId;
        public string SoftwareLicenseProjectOrderId;
        public int? ApplicationSettingCustomerID;

        /// <summary>
        /// Reading the "what's new" page: its address and what is appended to it as query parameters
        /// </summary>
        public string ViewMenuWhatsNewUrl;
        public bool ViewMenuWhatsNewUrlAppendCurrentLanguage = true;
        public bool ViewMenuWhatsNewUrlAppendProductName = true;
        public bool ViewMenuWhatsNewUrlAppendVersion = true;
        public bool ViewMenuWhatsNewUrlAppendBuildNumber = true;

        /// <summary>
        /// A wizard window taller than this share of its screen gets a warning
        /// </summary>
        public double WarnIfWizardWindowIsTooLargeOnScreenRatio = 0.95;

        /// <summary>
        /// The file content cache of subdirectories reads the files in parallel, with at most this many threads
        /// </summary>
        public bool FileContentInSubdirectoriesCache_UseMultiThreadingToCreateCache = true;
        public int FileContentInSubdirectoriesCache_MaxThreadCount = Environment.ProcessorCount;

        /// <summary>
        /// The graphics card driver profile tool: it runs (from the program folder, certificate checked unless switched off) when vendor, renderer and driver version match the patterns, or always with ForceApply
        /// </summary>
        public bool GraphicsCardNVSettingsToolEnabled = true;
        public string GraphicsCardNVSettingsToolExeName;
        public string GraphicsCardNVSettingsCreateProfileToolArgs;
        public bool? GraphicsCardNVSettingsToolExeNameCheckCertificate;
        public bool GraphicsCardNVSettingsForceApply;
        public bool GraphicsCardNVSettingsShowNonAdminWarning = true;
        public string GraphicsCardNVSettingsDriverVendorRegex = "(?i)nvidia";
        public string GraphicsCardNVSettingsDriverRendererRegex = ".*";
        public string GraphicsCardNVSettingsDriverVersionRegex = ".*";

        /// <summary>
        /// This is for unit testing purposes. If set to not false and not null, error reports will be written to a file and nowhere else - the path is given as this settings value
        /// </summary>
        public string ErrorReportingWriteToFileAndExitForUnitTests = null;

        public bool ShowNewSettingsPage = true;

        /// <summary>
        /// You might want to disable that importing is allowed in Utils.Settings
        /// </summary>
        public bool SettingsMenuAllowImportSettings = true;

        /// <summary>
        /// You might want to disable that editing manually is allowed in Utils.Settings
        /// </summary>
        public bool SettingsMenuAllowEditSettingsManually = true;

        /// <summary>
        /// You might want to disable that exporting is allowed in Utils.Settings
        /// </summary>
        public bool SettingsMenuAllowExportSettings = true;

        public string DefaultTextEditor = "notepad.exe";

        [XmlIgnore]
        public Color ToothSelectionControl_ConnectorColorCheckedState = Color.FromRgb(0, 255, 0); //green
        [XmlIgnore]
        public Color ToothSelectionControl_ConnectorColorUncheckedState = Colors.Gray; 
        [XmlIgnore]
        public Color ToothSelectionControl_ConnectorColorLockedState = Colors.Red;

        public bool AutoStyleTextBlock;
        public bool AutoStyleTabControlText;

        [XmlArrayItem("Variable")]
        public EnvironmentVariableDefault[] EnvironmentVariableDefaults = new EnvironmentVariableDefault[0];

        public bool EnvironmentVariablesShowMissing = true;
    }
}
