using DentalConfig;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Serialization;

namespace welnodor.Maintenance
{
    public class LicenseCheckNetInfo
    {
        public string HostName;
        public String DomainName;
        public LicenseCheckNetInfoAdapter[] Adapter = null;

        public static LicenseCheckNetInfo Create()
        {
            LicenseCheckNetInfo lcNetInfo = new LicenseCheckNetInfo();
            try
            {
                // On failure the object is returned partly filled. HostName may already be set,
                // but Adapter stays null because it is assigned only after every adapter has been
                // read.
                GetNetworkConfigurationOrThrow(lcNetInfo);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("LicenseCheckNetInfo SMM crash: " + ex);
                ErrorReporting.HandleException(new solverenWMIErrorException("LicenseCheckNetInfo.Win32_NetworkAdapterConfiguration", ex), true);
            }
            return lcNetInfo;
        }

        public static bool TryCreate(out LicenseCheckNetInfo info, out Exception exception)
        {
            try
            {
                LicenseCheckNetInfo LCNetInfo = new LicenseCheckNetInfo();
                info = GetNetworkConfigurationOrThrow(LCNetInfo);
                exception = null;
                // The helper returns the non-null object it was given, so false only comes from
                // the catch.
                if (info != null)
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                info = null;
                exception = ex;
                return false;
            }
        }

        // reports all networkInformation and throws on error
        private static LicenseCheckNetInfo GetNetworkConfigurationOrThrow(LicenseCheckNetInfo retInfo)
        {
            // This fills retInfo in place and always returns that same object.
            List<LicenseCheckNetInfoAdapter> validAdapters = new List<LicenseCheckNetInfoAdapter>();
            foreach (ManagementObject computer in new ManagementObjectSearcher("select * from Win32_NetworkAdapterConfiguration").Get())
            {
                // Adapters with no IP address are skipped, and so are adapters with an empty
                // address list.
                object ipAddress = computer["IPAddress"];
                if (ipAddress == null)
                    continue;
                string[] ipAddresses = ipAddress as String[];
                if (ipAddresses == null)
                    ipAddresses = new String[] { ipAddress.ToString() };
                if (ipAddresses.Length == 0)
                    continue;
                LicenseCheckNetInfoAdapter adapter = new LicenseCheckNetInfoAdapter();
                var mac = computer["MACAddress"] as string;
                if (!String.IsNullOrWhiteSpace(mac))
                    adapter.MAC = mac;
                var hostName = computer["DNSHostName"] as string;
                // The first adapter that reports a DNS host name sets HostName, and later adapters
                // do not overwrite it.
                if (!String.IsNullOrWhiteSpace(hostName) && String.IsNullOrWhiteSpace(retInfo.HostName))
                    retInfo.HostName = hostName;
                string[] defaultIPGateway = computer["DefaultIPGateway"] as string[];
                if (defaultIPGateway != null)
                    adapter.DGW = String.Join(";", defaultIPGateway);
                string[] dnsServerSearchOrder = computer["DNSServerSearchOrder"] as string[];
                if (dnsServerSearchOrder != null)
                    adapter.DNS = String.Join(";", dnsServerSearchOrder);
                string[] IPSubnet = computer["IPSubnet"] as string[];
                if (IPSubnet != null)
                    adapter.SN = String.Join(";", IPSubnet);
                foreach (string single in ipAddresses)
                {
                    if (String.IsNullOrWhiteSpace(single))
                        continue;
                    // A colon marks IPv6. Only the first address of each family is kept for each
                    // adapter.
                    if (!single.Contains(":"))
                    {
                        if (String.IsNullOrWhiteSpace(adapter.IPv4))
                            adapter.IPv4 = single;
                    }
                    else {
                        if (String.IsNullOrWhiteSpace(adapter.IPv6))
                            adapter.IPv6 = single;
                    }                    
                }
                adapter.DHCP = computer["DHCPServer"] as string;
                validAdapters.Add(adapter);
            }
            // With no usable adapters, Adapter stays null and XmlSerializer leaves the element
            // out.
            if (validAdapters.Count > 0)
                retInfo.Adapter = validAdapters.ToArray();
            return retInfo;
        }
    }

#if false // duplicate of SolverenAppInfo in SolverenAppInfo.cs (fuller); built from there
    [GenerateXmlSerializerInclude]
    public class SolverenAppInfo
    {
        public int CustomerId { get; set; }
        public string EngineBuildString { get; set; }
        public string MachineGuid { get; set; }
        public string MachineGuidL { get; set; }
        public string MachineGuidId { get; set; }
        public string MachineGuidHW { get; set; }
        /// <summary>
        /// XmlSerializer writes MachineGuidN only when this returns true, so a null value is left
        /// out instead of written as an empty element.
        /// </summary>
        [XmlIgnore]
        public bool MachineGuidNSpecified { get { return MachineGuidN != null; } }
        public string MachineGuidN { get; set; }
        public string PCInfo;
        public string DisplayAdapterInfo;
        public List<string> Procs = new List<string>();
        [XmlArray("InstalledPackages")]
        [XmlArrayItem("Package")]
        public List<InstalledPackageInformation> InstalledPackageInformation = new List<InstalledPackageInformation>();
        /// <summary>
        /// Without an entry assembly, this builds the path from the calling assembly's folder and
        /// the process name. That name has no file extension.
        /// </summary>
        public string Executable = 
            Assembly.GetEntryAssembly() != null ?
                Assembly.GetEntryAssembly().Location :
                Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), System.Diagnostics.Process.GetCurrentProcess().ProcessName)                
            ;

        public string ApplicationSettingsBase64;
        public string LanguageId;
        public string SystemLanguage;
        public bool? IsRunningAsAdminUACElevated;

        public string OperatingSystem;
        public uint USBStatus = 0;
        public ConfigBase.OsVersionInfoEx RtlOSVersion;
        public bool IsRtlOSVersionValid;
        public uint LastTimeOfServerResponseSecondsSinceFirstJanuaryOf2000UTC;
        public string SolverenAppInfoAssembly = 
            Assembly.GetExecutingAssembly().Location;
        public uint DFLAGS;
        public int? DongleVersion;
        public uint? RawUID;
        public bool DentalCADAllowed;
        public bool DentalCADAllowedRequired;
        public bool? DentalCADAllowedM = false;
        public bool Is64BitSystem = ConfigBase.Is64Bit;
        public bool Is64BitOperatingSystem = ConfigBase.Is64BitOperatingSystem;
        public ulong ActivatedModules64;
        public ulong ActivatedModules64M;
        public ulong ActivatedModules64Server;
        public ulong? ActivatedModulesSoftLic;
        [XmlIgnore]
        public bool IsRawUIDSpecified { get { return RawUID.HasValue; } }
        [XmlIgnore]
        public bool ActivatedModulesSoftLicSpecified { get { return ActivatedModulesSoftLic.HasValue; } }
        public string ExtendedDongleSerial;
        public int MaxEngineBuild;
        public int ContractBegin;
        public int GroupID;
        public string AppId = Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().FullName : System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        public string BuildSystemString;
        public int BuildNumberDay;
        public int BuildSystemDongleType;
        public int DongleTypeWithBranding;
        public int? MKVID { get; set; }
        public bool IsPPU;
        public bool IsDemo;
        public bool IsDemoVersion;
        public bool IsScanDongle;
        public bool HasNesting;
        public bool HasTruSmile;
        public bool HasDentalCad;
        public bool HasScanManager;
        public bool HasModelCreator;
        public bool? IsPrototypeRelease;
        public bool IsPrototypeReleaseCandidate;
        public String AppMode;
        public bool? IsVMGuest;
        public bool? IsOpenedSoftware;
        public bool IsMR;
        public bool? IsMRInf;
        public int? IsSafetyModeDays;
        public int? LastMachineKeyExpiringDays;
        public string MInfo;

        public bool? ImplantPlanningMode;
        public bool? EducationalLicenseMode;

        public string RegulatoryMarketFromBuildSystem;
        /// <summary>
        /// IsNullable writes a null value as an xsi:nil element instead of leaving it out, so
        /// readers can tell that it is absent.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string RegulatoryMarketFromLicenseSystem;
        public string RegulatoryMarketSetting;
        public string RegulatoryMarketComplianceRequired;

        public int EngineBuild;
        public string VendorProductName;
        public string VendorProductVersion;
        /// <summary>
        /// This is the current UTC offset in hours, daylight saving included, as an invariant
        /// decimal. For example, UTC+5:30 gives "5.5".
        /// </summary>
        public string TimeZone = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public string TimeZoneStandardName = TimeZoneInfo.Local.StandardName;
        public string TimeZoneDaylightName = TimeZoneInfo.Local.DaylightName;
        /// <summary>
        /// These values are captured when the object is constructed, not when ToXML runs.
        /// </summary>
        public string TimeUTC = DateTime.UtcNow.ToString("yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
        public string TimeLocal = DateTime.Now.ToString("yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
        public string TimeOfSoftwareStartUtc = (DentalConfig.ConfigBase.TimeOfDentalConfigInitializationUtc).ToString("yyyy-MM-dd-HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
        public string TimeOfSoftwareStartLocal = (DentalConfig.ConfigBase.TimeOfDentalConfigInitialization).ToString("yyyy-MM-dd-HH:mm:ss.ffff", System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// This reads the registry every time an instance is built. A failure is reported and
        /// stored here as -1.
        /// </summary>
        public int SoftwareEULAInformationMessageBoxPresented = GetSoftwareEULAInformationMessageBoxPresented();

        public string CustomerBrandingString;
        public string CustomerBrandingName;
        public string CustomerBrandingDate;
        public string Theme;
        public string Skin;

        public List<FileInfo> Modules = new List<FileInfo>();
        public List<FileInfo> ScannerPlugins = new List<FileInfo>();
        public List<FileInfo> CAMPlugins = new List<FileInfo>();
        public List<FileInfo> AuthorizationFiles = new List<FileInfo>();

        public const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";
        public string SoftLicenseSerialNumber;
        public string SoftLicenseSerialNumberGuid;
        public bool? DateTimeInvariantCulture;
        public string RequestReason;
        public bool AllowKeysFromServer;
        public String USBDInfo;
        public LicenseCheckNetInfo LicenseCheckNetInfo;
        public bool? SoftLicenseSystemAllowed { get; set; }
        [XmlIgnore]
        public bool SoftLicenseSystemAllowedSpecified { get { return SoftLicenseSystemAllowed.HasValue; } }
        [XmlIgnore]
        public bool SoftLicenseSerialNumberSpecified { get { return SoftLicenseSerialNumber != null; } }
        [XmlIgnore]
        public bool SoftLicenseSerialNumberGuidSpecified { get { return SoftLicenseSerialNumberGuid != null; } }
        public bool? SilentOrCommandLineMode;
        public bool? AboutBoxWasOpenOnce;
        public string WebPortalUserName;
        public List<string> WebPortalUserNames = new List<string>();
        public bool? WebPortalLoggedIn;
        public bool WebPortalEnabled;
        public string Input3DMouseDescriptor;
        [XmlIgnore]
        public DateTime? RequestDate { get; set; }
        /// <summary>
        /// This is written in UTC with DATE_FORMAT and has no zone suffix. On read, text that does
        /// not match is ignored and RequestDate keeps its previous value.
        /// </summary>
        [XmlElement("RequestDate")]
        public string RequestDateString { 
            get
            {
                if (RequestDate == null)
                    return null;
                return RequestDate.GetValueOrDefault().ToUniversalTime().ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
            }
            set
            {
                DateTime ret;
                if (DateTime.TryParseExact(value, DATE_FORMAT,
                    CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out ret ))
                {
                    RequestDate = ret;
                }
            }
        }
        public string AlternativeRecentDNGLS;
        public string LastShowUpdateDate;
        public int? LastShowUpdateInt;
        public string CU;
        public string OInfo;
        public string LoadedAppSettings;
        public string RInfo;

        //################################################################################
        //################################################################################
        //####                                                                        ####
        //####                                                                        ####
        //####                        STATISTICS                                      ####
        //####                                                                        ####
        //####                                                                        ####
        //################################################################################
        //################################################################################

        private static object _StatisticsLogLockObject = new object();
        /// <summary>
        /// Null or empty turns off both counting and reading of usage statistics.
        /// </summary>
        public static string _StatisticsLogUsageKey = null;
        /// <summary>
        /// A plain substring test on the full command line turns on per-call tracing.
        /// </summary>
        public static bool DebugTraceOutputStatisticsLogUsage = Environment.CommandLine.Contains("/DebugTraceOutputStatisticsLogUsage");

        public static int StatisticsLogUsage(string FeatureName)
        {
            return SolverenAppInfo.StatisticsLogUsageWithCount(FeatureName, 1);
        }

        /// @brief This will mask the string so it is inline with the key validation
        /// @param featureName raw parameter
        /// @returns masked feature Name string
        private static string _StatisticsLogMaskFeatureName(string featureName)
        {
            // Null and empty input are returned unchanged.
            if (String.IsNullOrEmpty(featureName))
                return featureName;
            // Delete bad unicode chars
            featureName = System.Text.Encoding.ASCII.GetString(
                                                 System.Text.Encoding.Convert(
                                                    System.Text.Encoding.UTF8, System.Text.Encoding.ASCII, // conversion!
                                                    System.Text.Encoding.UTF8.GetBytes(featureName)));

            StringBuilder sb = new StringBuilder();
            // Any other character, space included, becomes '_', so "Open File" is stored as
            // "Open_File". Different names can therefore share one counter, for example "a b" and
            // "a/b".
            char[] specialCharsAskedForInBackend = new char[] { '!', '#', '%', '-', '_', '.', '?', '$' };

            for (int i = 0; i < featureName.Length; i++)
            {
                char mychar = featureName[i];

                bool bCanUse = false;

                if (mychar >= 'A' && mychar <= 'Z')
                    bCanUse = true;
                else if (mychar >= 'a' && mychar <= 'z')
                    bCanUse = true;
                else if ((mychar >= '0') && (mychar <= '9'))
                    bCanUse = true;
                else if (specialCharsAskedForInBackend.Contains(mychar))
                    bCanUse = true;

                if (!bCanUse)
                    sb.Append('_');
                else
                    sb.Append(mychar);
            }
            return sb.ToString().Trim(new char[] { ' ', '"' });
        }

        [field: NonSerialized]
        public static event SolverenAppStatisticEventHandler OnStatisticsLogUsageWithCount;

        public static int StatisticsLogUsageWithCount(string FeatureName, uint count)
        {
            string debugOriginalFeatureName = FeatureName;
            bool oldAlreadyRead = false;
            try
            {
                // Early returns still run the finally block, so the trace, the statistic event and
                // the handlers fire even when nothing is stored.
                if (string.IsNullOrEmpty(SolverenAppInfo._StatisticsLogUsageKey))
                    return 0;
                if (string.IsNullOrEmpty(FeatureName))
                    return 0;
                FeatureName = _StatisticsLogMaskFeatureName(FeatureName);
                if (String.IsNullOrEmpty(FeatureName))
                    return 0;
                // count is unsigned, so this only rejects 0.
                if (count <= 0)
                    return 0;
                try
                {
                    lock (_StatisticsLogLockObject)
                    {
                        DentalConfig.RegistryEditorBase re = new DentalConfig.RegistryEditorBase(SolverenAppInfo._StatisticsLogUsageKey);
                        uint oldvalue = re.GetUInt32(FeatureName) ?? 0;
                        re.SetUInt32(FeatureName, oldvalue + count);
                        // oldAlreadyRead stops the finally block from writing a second trace line
                        // for the same call.
                        if (SolverenAppInfo.DebugTraceOutputStatisticsLogUsage && !oldAlreadyRead)
                        {
                            System.Diagnostics.Trace.WriteLine("StatisticsLogUsageWithCount(" + FeatureName + "," + count.ToString() + ", old=" + oldvalue.ToString() + ")");
                            oldAlreadyRead = true;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any registry failure turns statistics off for the whole process. From then
                    // on, logging and reading return 0 until the key is assigned again.
                    SolverenAppInfo._StatisticsLogUsageKey = null;
                }
                // The result is always 0, never the updated count.
                return 0;
            }
            finally
            {
                if (SolverenAppInfo.DebugTraceOutputStatisticsLogUsage && !oldAlreadyRead)
                {
                    System.Diagnostics.Trace.WriteLine("StatisticsLogUsageWithCount(" + debugOriginalFeatureName + "," + count.ToString() + ")");
                    oldAlreadyRead = true;
                }
                if (ConfigBase.ApplicationSettings.ErrorReportingTraceStatisticEvents)
                    ErrorReporting.RegisterStatisticEvent(debugOriginalFeatureName, count, ConfigBase.ApplicationSettings.ErrorReportingTraceStatisticEventsAlsoToSessionEventLog, false);

                // Handlers get the caller's unmasked name, not the masked registry value name.
                if (SolverenAppInfo.OnStatisticsLogUsageWithCount != null)
                {
                    SolverenAppInfo.OnStatisticsLogUsageWithCount(debugOriginalFeatureName, count);
                }
            }
        }

        /// <summary>
        /// A feature that has no stored value can return null here. A disabled key, an empty name
        /// or a failure returns 0 instead.
        /// </summary>
        public static uint? GetStatisticsLogUsage(string FeatureName)
        {
            if (string.IsNullOrEmpty(SolverenAppInfo._StatisticsLogUsageKey))
                return (uint)0;
            if (string.IsNullOrEmpty(FeatureName))
                return (uint)0;
            FeatureName = _StatisticsLogMaskFeatureName(FeatureName);
            if (String.IsNullOrEmpty(FeatureName))
                return (uint)0;
            try
            {
                lock (_StatisticsLogLockObject)
                {
                    DentalConfig.RegistryEditorBase re = new RegistryEditorBase(SolverenAppInfo._StatisticsLogUsageKey);
                    return re.GetUInt32(FeatureName);
                }
            }
            catch (Exception)
            {
                // This has the same effect as in StatisticsLogUsageWithCount: a failure clears the
                // key and turns statistics off for all later calls.
                SolverenAppInfo._StatisticsLogUsageKey = null;
            }
            return (uint)0;
        }

        private static readonly string SoftwareEULAInformationKey = @"Software\DentalCAD\Statistics";
        /// <summary>
        /// Renaming this value name restarts the count at 0, because the old registry value is no
        /// longer read.
        /// </summary>
        private static readonly string SoftwareEULAInformationKeyFeatureName = "SoftwareEULAInformationMessageBoxPresentedv3";

        public static int GetSoftwareEULAInformationMessageBoxPresented(string CustomSoftwareEULAInformationKey = null)
        {
            try
            {
                string FeatureName = SolverenAppInfo.SoftwareEULAInformationKeyFeatureName;
                if (string.IsNullOrEmpty(FeatureName))
                    return 0;
                // A null, empty or whitespace custom key falls back to the default key.
                RegistryEditorBase re = new DentalConfig.RegistryEditorBase(!string.IsNullOrWhiteSpace(CustomSoftwareEULAInformationKey) ? CustomSoftwareEULAInformationKey : SolverenAppInfo.SoftwareEULAInformationKey);
                // The stored value is returned as is and may be negative. -1 means the read
                // failed.
                return re.GetInt32(FeatureName) ?? 0;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex);
                return -1;
            }
        }

        public static int SetSoftwareEULAInformationMessageBoxPresented(string CustomSoftwareEULAInformationKey = null)
        {
            try
            {
                string FeatureName = SolverenAppInfo.SoftwareEULAInformationKeyFeatureName;
                if (string.IsNullOrEmpty(FeatureName))
                    return 0;
                RegistryEditorBase re = new DentalConfig.RegistryEditorBase(!string.IsNullOrWhiteSpace(CustomSoftwareEULAInformationKey) ? CustomSoftwareEULAInformationKey : SolverenAppInfo.SoftwareEULAInformationKey);
                // A negative stored value is clamped to 0 before adding one, so the stored count
                // is always at least 1 afterwards. For example, -5 becomes 1 and 2 becomes 3.
                var presentedNumber = Math.Max(re.GetInt32(FeatureName) ?? 0,0) + 1;
                re.SetInt32(FeatureName, presentedNumber);
                return presentedNumber;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex);
                return -1;
            }
        }

        public static DateTime DateTimeFromInt32UtcDays(int ui)
        {
            // The argument counts whole days from 2000-01-01 UTC; negative values give earlier
            // dates.
            return new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc) + new TimeSpan(ui, 0, 0, 0);
        }

        public static DateTime DateTimeFromUInt32UtcSeconds(uint ui)
        {
            // The split keeps each TimeSpan argument within int: seconds stays below 86400 and
            // days at most about 49710, while the raw uint seconds could exceed int.MaxValue. For
            // example, 90061 becomes 1 day and 3661 seconds, i.e. 01:01:01 on 2000-01-02 UTC.
            uint seconds = ui % 86400;
            uint days = (ui - seconds) / 86400;
            return new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc) + new TimeSpan((int)days, 0, 0, (int)seconds);
        }

        public static int DateTimeUtcToInt32(DateTime dateUtc)
        {
            try
            {
                // The subtraction ignores Kind, so a local or unspecified DateTime is measured as
                // if it were UTC.
                TimeSpan ts = dateUtc - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                double ustv = ts.TotalDays;                
                // Rounds to the nearest whole day, and an exact half day goes to the even number.
                // For example, 1.75 days gives 2 and 0.5 days gives 0. A result of 0 is the same
                // as the value returned on failure.
                int ret = (int)(Math.Round(ustv));
                return ret;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Branding, theme and skin come from error reporting metadata on every construction,
        /// including through the two-argument constructor.
        /// </summary>
        public SolverenAppInfo()
        {
            this.CustomerBrandingString = ErrorReporting.GetMetaData("CustomerBrandingString");
            this.CustomerBrandingName = ErrorReporting.GetMetaData("CustomerBrandingName");
            this.CustomerBrandingDate = ErrorReporting.GetMetaData("CustomerBrandingDate");
            this.Theme = ErrorReporting.GetMetaData("Theme");
            this.Skin = ErrorReporting.GetMetaData("Skin");
        }

        public SolverenAppInfo(bool queryData, String ExtendedDongleSerial)
            : this()
        {
            this.ExtendedDongleSerial = ExtendedDongleSerial;
            this.DateTimeInvariantCulture = true;
        }

        public class FileInfo
        {
            public FileInfo()
            {
            }

            public FileInfo(string fileName, string hash, bool IsLoaded, string fileVersion = null)
            {
                this.FileName = fileName;
                this.Hash = hash;
                this.IsLoaded = IsLoaded;
                this.FileVersion = fileVersion;
            }

            public string FileName;
            public bool FileNameSpecified { get { return !string.IsNullOrEmpty(this.FileName); } }
            public string Hash;
            public bool HashSpecified { get { return !string.IsNullOrEmpty(this.Hash); } }
            public bool IsLoaded;
            /// <summary>
            /// A false IsLoaded is left out, so readers must treat a missing element as false. The
            /// same applies when IsCertified is 0.
            /// </summary>
            public bool IsLoadedSpecified { get { return this.IsLoaded; } }
            public string CertificatePublicKeyString;
            public bool CertificatePublicKeyStringSpecified { get { return !string.IsNullOrEmpty(this.CertificatePublicKeyString); } }
            public int IsCertified;
            public bool IsCertifiedSpecified { get { return this.IsCertified != 0; } }
            public string CertificateInfo;
            public bool IsCertificateInfoSpecified { get { return !string.IsNullOrEmpty(this.CertificateInfo); } }
            public string FileVersion;
        }


        public string ToXML()
        {
            System.Xml.Serialization.XmlSerializer xmls = ConfigBase.GetXmlSerializer(typeof(SolverenAppInfo));

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                xmls.Serialize(ms, this);
                // Serializing leaves the stream at its end. Without rewinding, ReadToEnd would
                // return an empty string.
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                using (System.IO.StreamReader sr = new System.IO.StreamReader(ms))
                    return sr.ReadToEnd();
            }
        }
    }
#endif

    [GenerateXmlSerializerInclude]
    public class DongleInfo
    {
        public string DongleSerial;
        public bool UpdateContractInformationAvailable;
        public bool UpdateContractValid;
        public int UpdateContractMaxEngineBuild;
        public string UpdateContractUserMessage;
        public int EngineBuild;
        public string EngineBuildString { get; set; }
        public int CustomerId { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }

        public uint DongleFlags;
        public int? DongleVersion;
        public int BuildDongleType;
        public int DongleType;

        public bool? IsBasicVersionOrAdvanced;
        [XmlIgnore]
        public bool IsBasicVersionOrAdvancedSpecified { get { return IsBasicVersionOrAdvanced != null; } }
        public bool? IsOpenedSoftware;
        [XmlIgnore]
        public bool IsOpenedSoftwareSpecified { get { return IsOpenedSoftware != null; } }
        public bool IsMR;
        private string _SoftwareExpireDate;
        public bool? ServerContactSuccess;
        public int? MinBuildNumber;
        public string TimeOfLastOnlineRefreshUTC;
        public string TimeOfLastOnlineRefreshLocal;
        public string TimeOfServerResponseUTC;
        public string TimeOfServerResponseLocal;
        public string TimeOfUpdateContractRefreshedUTC;
        public string TimeOfUpdateContractRefreshedLocal;

        [XmlIgnore]
        public bool SoftwareExpireDateSpecified { get { return !String.IsNullOrEmpty(this.SoftwareExpireDate) || this.IsMR == true; } }
        public string SoftwareExpireDate
        {
            get
            {
                if (!String.IsNullOrEmpty(this._SoftwareExpireDate))
                    return this._SoftwareExpireDate;
                if (!this.IsMR)
                    return this._SoftwareExpireDate;
                // With no explicit date and IsMR set, UpdateContractMaxEngineBuild is read as a
                // day count from 2000-01-01 UTC. For example, 366 gives "2001-01-01-00-00-00".
                return ((new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)) +
                    TimeSpan.FromDays(this.UpdateContractMaxEngineBuild)).ToString("yyyy-MM-dd-HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);
            }
            set
            {
                this._SoftwareExpireDate = value;
            }
        }

        /// <summary>
        /// This needs a managed entry assembly. If GetEntryAssembly returns null, constructing
        /// DongleInfo throws.
        /// </summary>
        public string AppId = Assembly.GetEntryAssembly().FullName;

        public List<int> ActivatedModules = new List<int>();

        public List<string> AuthorizationFiles = new List<string>();
        /// <summary>
        /// These timestamps are taken when the object is built, not when it is serialized.
        /// </summary>
        public string DateTimeUTC = DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);
        public string DateTimeLocal = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture);
    }
}
