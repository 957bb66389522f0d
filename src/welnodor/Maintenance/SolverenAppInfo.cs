using DentalConfig;
using DentalConfig.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Globalization;

namespace welnodor.Maintenance
{
    /// <summary>
    /// In class SolverenAppInfo an Serializable class to put some additional information of the application:
    /// </summary>
    [GenerateXmlSerializerInclude]
    public class SolverenAppInfo
    {
        #region StatisticsLogUsage
        /// <summary>
        /// Lock object to handle all C# statistics function in a thread safe way.
        /// </summary>
        private static object _StatisticsLogLockObject = new object();

        /// <summary>
        /// Key into the registry tree for statistics fields.
        /// </summary>
        /// <remarks>Set to null if there are problems with the registry.</remarks>
        public static string _StatisticsLogUsageKey = null;

        /// <summary>
        /// True if each logged statistic usage should also be written to the trace output (command line switch '/DebugTraceOutputStatisticsLogUsage').
        /// </summary>
        public static bool DebugTraceOutputStatisticsLogUsage = Environment.CommandLine.Contains("/DebugTraceOutputStatisticsLogUsage");

        /// <summary>
        /// Key in the welnodor registry tree for 'Statistics'.
        /// </summary>
        private static readonly string SoftwareEULAInformationKey = "Software\\DentalCAD\\Statistics";

        /// <summary>
        /// Key in the welnodor 'Statistics' registry tree for the number of times that the EULA information message was presented.
        /// </summary>
        private static readonly string SoftwareEULAInformationKeyFeatureName = "SoftwareEULAInformationMessageBoxPresentedv5";

        /// <summary>
        /// Adds some additional basic fields to the 'statistics' log usage that should be submitted once per stratup.
        /// </summary>
        /// <remarks>Should be called once per startup from some of the main welnodor application to submit additional statistic fields.</remarks>
        /// <param name="appProviderOfTheSoftwareOrDefault">The application settings provider for the current main application. It is used to obtain the correct EngineBuild value and product name and marketing name.</param>
        /// <param name="timeOfStartupForFirstUsageDateAndLastUsageDate">Time and date for the first usage date (will be set only once per machine) and last usage date which will be updated to this value.</param>
        /// <param name="softwareTypeForStatistics">The name of the type of software to submit for statistics e.g. 'B2C', 'B2B', ... This is only an extended indication of the marketing name. All B2C software should have the siftware type 'B2C'</param>
        /// <param name="softwareTypeForStatisticsShortPrefix">The short prefix of the software type to store for statistics.</param>
        /// <param name="licenseSerialStringForStatistics">The license serial number string to store for statistics.</param>
        /// <param name="muidStringStatistics">(Anon)Machine identifier string to use. Set to null to omit.</param>
        public static void StatisticsLogStartupOfSoftware(DentalConfig.ApplicationSettingsProviderBase appProviderOfTheSoftwareOrDefault, DateTime timeOfStartupForFirstUsageDateAndLastUsageDate, String softwareTypeForStatistics, String softwareTypeForStatisticsShortPrefix, string licenseSerialStringForStatistics, string muidStringStatistics)
        {
            // This runs before the provider fallback, so nothing is read or written while logging
            // is disabled.
            if (String.IsNullOrWhiteSpace(_StatisticsLogUsageKey))
                return;

            if (appProviderOfTheSoftwareOrDefault == null)
                appProviderOfTheSoftwareOrDefault = ConfigBase.ApplicationSettings;

            try
            {
                // The lock is held for the whole block. The nested StatisticsLogUsage calls take
                // the same lock again on this thread, which C# allows. It only orders callers
                // within this process.
                lock (_StatisticsLogLockObject)
                {
                    var registryEditor = new DentalConfig.RegistryEditorBase(_StatisticsLogUsageKey);

                    {
                        // The GUID is created only once per statistics key and reused on every
                        // later startup. The session event tells apart a new GUID from a recovered
                        // one.
                        string firstUsageGuidString = registryEditor.GetString("StatisticsStartup_FirstUsageGuid", "");
                        if (String.IsNullOrWhiteSpace(firstUsageGuidString))
                        {
                            firstUsageGuidString = Guid.NewGuid().ToString();
                            registryEditor.SetString("StatisticsStartup_FirstUsageGuid", firstUsageGuidString);
                            ErrorReporting.AddSessionEvent("StatisticsStartup_FirstUsageGuidCreated(Guid=\"" + firstUsageGuidString + "\")");
                        }
                        else
                        {
                            ErrorReporting.AddSessionEvent("StatisticsStartup_FirstUsageGuidRecovered(Guid=\"" + firstUsageGuidString + "\")");
                        }

                        ErrorReporting.AddMetaData("StatisticsStartup_FirstUsageGuid", firstUsageGuidString);
                    }


                    var firstUsageDateUtcInt = registryEditor.GetInt32("FIRST_USAGE_DATEINT");
                    // A missing value, 0 (what DateTimeUtcToInt32 returns on failure) and any day
                    // count up to 3000 after the 2000 epoch are all treated as unset. The
                    // first-usage date is rewritten in those cases. Any larger value is kept for
                    // good.
                    if (firstUsageDateUtcInt.GetValueOrDefault(3000) <= 3000)
                    {
                        // The day number and the readable string are written together, so the two
                        // stay in step. Only the day number decides whether they are rewritten.
                        registryEditor.SetInt32("FIRST_USAGE_DATEINT", DateTimeUtcToInt32(timeOfStartupForFirstUsageDateAndLastUsageDate.ToUniversalTime()));
                        registryEditor.SetString("FIRST_USAGE_DATEUTC", timeOfStartupForFirstUsageDateAndLastUsageDate.ToUniversalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture));
                    }
                    // This reads the stored first-usage string back, so the metadata shows the
                    // original date, not this startup's time.
                    ErrorReporting.AddMetaData("StatisticsStartup_FirstUsageDateUtc", registryEditor.GetString("FIRST_USAGE_DATEUTC", ""));

                    // The last-usage values are overwritten on every startup.
                    registryEditor.SetInt32("LAST_USAGE_DATEINT", DateTimeUtcToInt32(timeOfStartupForFirstUsageDateAndLastUsageDate.ToUniversalTime()));
                    registryEditor.SetString("LAST_USAGE_DATEUTC", timeOfStartupForFirstUsageDateAndLastUsageDate.ToUniversalTime().ToString("yyyy-MM-dd-HH-mm-ss", CultureInfo.InvariantCulture));


                    string AppDirHashMD5 = appProviderOfTheSoftwareOrDefault.AppDirHashMD5;

                    registryEditor.SetString("StatisticsStartup_AppDir", appProviderOfTheSoftwareOrDefault.AppDir);
                    registryEditor.SetString("StatisticsStartup_AppDirHash", AppDirHashMD5);

                    registryEditor.SetString("StatisticsStartup_Muid", muidStringStatistics);
                    registryEditor.SetString("StatisticsStartup_LicenseSerialString", licenseSerialStringForStatistics);
                    registryEditor.SetString("StatisticsStartup_SoftwareTypePrefix", softwareTypeForStatisticsShortPrefix);
                    registryEditor.SetString("StatisticsStartup_SoftwareType", softwareTypeForStatistics);

                    // A missing customer ID is stored as "".
                    registryEditor.SetString("StatisticsStartup_ApplicationSettingCustomerID", appProviderOfTheSoftwareOrDefault.ApplicationSettingCustomerID.HasValue ? appProviderOfTheSoftwareOrDefault.ApplicationSettingCustomerID.Value.ToString() : "");
                    registryEditor.SetString("StatisticsStartup_VendorProductName", appProviderOfTheSoftwareOrDefault.VendorProductName);
                    registryEditor.SetString("StatisticsStartup_VendorProductVersion", appProviderOfTheSoftwareOrDefault.VendorProductVersion);
                    registryEditor.SetString("StatisticsStartup_VendorProductNameAndVersionAndEngineBuild", appProviderOfTheSoftwareOrDefault.VendorProductNameAndVersionAndEngineBuild);
                    registryEditor.SetString("StatisticsStartup_MarketingName", appProviderOfTheSoftwareOrDefault.HardCodedMarketingName);
                    registryEditor.SetString("StatisticsStartup_CopyrightYearTo", appProviderOfTheSoftwareOrDefault.CopyrightYearTo);

                    // If this assembly is null, the exception is caught below. Values already
                    // written above stay in the registry.
                    System.Reflection.Assembly assemblForVersion = appProviderOfTheSoftwareOrDefault.AssemblyForVersion;

                    registryEditor.SetString("StatisticsStartup_AssemblyForVersionName", assemblForVersion.GetName().Name);
                    registryEditor.SetString("StatisticsStartup_AssemblyForVersionFullName", assemblForVersion.GetName().FullName);
                    Version assemblyForVersionVersion = assemblForVersion.GetName().Version;
                    // Only the major and minor parts of the assembly version are stored. The build
                    // number comes from EngineBuild.
                    registryEditor.SetInt32("StatisticsStartup_MajorVersion", assemblyForVersionVersion.Major);
                    registryEditor.SetInt32("StatisticsStartup_MinorVersion", assemblyForVersionVersion.Minor);

                    registryEditor.SetInt32("StatisticsStartup_EngineBuild", appProviderOfTheSoftwareOrDefault.EngineBuild);

                    ErrorReporting.AddMetaData("StatisticsStartup_AppDirHash", AppDirHashMD5);
                    ErrorReporting.AddMetaData("StatisticsStartup_Muid", muidStringStatistics);
                    ErrorReporting.AddMetaData("StatisticsStartup_SoftwareType", softwareTypeForStatistics);
                    ErrorReporting.AddMetaData("StatisticsStartup_SoftwareTypePrefix", softwareTypeForStatisticsShortPrefix);


                    // All counter names below go through the same masking, so spaces and other
                    // characters in product values become '_'.
                    StatisticsLogUsage("StatisticsStartup");

                    // Nullable ToString gives "" when no ID is set, so this counter is then named
                    // "StatisticsStartup_ApplicationSettingCustomerID_".
                    StatisticsLogUsage("StatisticsStartup_ApplicationSettingCustomerID_" + appProviderOfTheSoftwareOrDefault.ApplicationSettingCustomerID.ToString());
                    StatisticsLogUsage("StatisticsStartup_VendorProductName_" + appProviderOfTheSoftwareOrDefault.VendorProductName);
                    StatisticsLogUsage("StatisticsStartup_VendorProductNameAndVersionAndEngineBuild_" + appProviderOfTheSoftwareOrDefault.VendorProductName + "_" + appProviderOfTheSoftwareOrDefault.VendorProductVersion + "_" + appProviderOfTheSoftwareOrDefault.EngineBuild.ToString());
                    StatisticsLogUsage("StatisticsStartup_MarketingName_" + appProviderOfTheSoftwareOrDefault.HardCodedMarketingName);
                    StatisticsLogUsage("StatisticsStartup_CopyrightYearTo_" + appProviderOfTheSoftwareOrDefault.CopyrightYearTo);
                }
            }
            catch (Exception ex2)
            {
                // Any failure is only recorded as a session event. Unlike the counter methods, it
                // does not clear _StatisticsLogUsageKey.
                DentalConfig.ErrorReporting.AddSessionEvent("StatisticsLogStartupOfSoftwareError(Exception=" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex2));
            }
        }

        /// <summary>
        /// Logs a single statistic usage count for a certain feature name to the registry.
        /// Does nothing in case usage keys could not be accessed before and will do nothing in case that no account to some users statistics usage tree is availibable so it silently ignores any errors and has no severe consequences if access is denied or not possible
        /// </summary>
        /// <see cref="_StatisticsLogUsageKey"/>
        /// <param name="FeatureName">The name of the feature that should be counted.</param>
        /// <returns>Returns a value != 0 when some kind of error happend.</returns>
        public static int StatisticsLogUsage(string FeatureName)
        {
            // Same as counting with 1. All masking, locking and event rules of
            // StatisticsLogUsageWithCount apply.
            return SolverenAppInfo.StatisticsLogUsageWithCount(FeatureName, 1);
        }

        /// <summary>
        /// Keeps all characters 'A'-'Z','a'-'z','0'-'9' and '!', '#', '%', '-', '_', '.', '?', '$' and replaces all other characters with '_'.
        /// </summary>
        /// <param name="FeatureName"></param>
        /// <returns></returns>
        private static string _StatisticsLogMaskFeatureName(string FeatureName)
        {
            if (String.IsNullOrEmpty(FeatureName))
                return FeatureName;

            // Passing the name through ASCII replaces each non-ASCII character with '?'. '?' is in
            // the allowed list, so "Zähler" becomes "Z?hler" rather than "Z_hler".
            FeatureName = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.ASCII, System.Text.Encoding.UTF8.GetBytes(FeatureName)));

            System.Text.StringBuilder sb = new StringBuilder();

            // Masking is lossy, so different feature names can share one counter. For example, "a
            // b", "a/b" and "a_b" all count under "a_b".
            char[] allowedChars = new char[] { '!', '#', '%', '-', '_', '.', '?', '$' };

            for (int i = 0; i < FeatureName.Length; i++)

            {
                char c = FeatureName[i];
                bool allowChar = false;

                if ((c >= 'A') && (c <= 'Z'))
                    allowChar = true;
                else if ((c >= 'a') && (c <= 'z'))
                    allowChar = true;
                else if ((c >= '0') && (c <= '9'))
                    allowChar = true;
                else if (allowedChars.Contains(c))
                    allowChar = true;


                if (!allowChar)
                {
                    sb.Append('_');
                }
                else
                {
                    sb.Append(c);
                }
            }

            return sb.ToString().Trim(new char[] { ' ', '"' });
        }

        [field: NonSerialized]
        static public event SolverenAppStatisticEventHandler OnStatisticsLogUsageWithCount;

        /// <summary>
        /// Logs a statistic usage count for a certain feature name to the registry and adds 'count'. 'count' must be a value greater than 0.
        /// Does nothing in case usage keys could not be accessed before and will do nothing in case that no account to some users statistics usage tree is availibable so it silently ignores any errors and has no severe consequences if access is denied or not possible
        /// </summary>
        /// <see cref="_StatisticsLogUsageKey"/>
        /// <param name="FeatureName">The name of the feature that should be counted.</param>
        /// <param name="count">The value to add to the usage statistic.</param>
        /// <returns>Returns a value != 0 when some kind of error happend.</returns>
        public static int StatisticsLogUsageWithCount(string FeatureName, uint count)
        {
            string orgFeatureName = FeatureName;

            bool dirty = false;
            try
            {
                if (String.IsNullOrEmpty(_StatisticsLogUsageKey))
                    return 0;

                if (String.IsNullOrEmpty(FeatureName))
                    return 0;

                FeatureName = _StatisticsLogMaskFeatureName(FeatureName);

                if (String.IsNullOrEmpty(FeatureName))
                    return 0;


                // 'count' is unsigned, so this only rejects 0.
                if (count <= 0)
                    return 0;

                try
                {
                    lock (_StatisticsLogLockObject)
                    {
                        DentalConfig.RegistryEditorBase registryEditor = new DentalConfig.RegistryEditorBase(_StatisticsLogUsageKey);

                        uint currentValue = registryEditor.GetUInt32(FeatureName).GetValueOrDefault(0);

                        uint newValue = currentValue + count;
                        if (newValue < currentValue)
                        {
                            // The sum is unsigned and wraps modulo 2^32, so a result smaller than
                            // the old value means it overflowed. For example, 4294967290 + 10
                            // gives 4. Each wrap adds one to a companion counter "<name>_H64Bit".
                            // The recursive call runs on the same thread that already holds the
                            // lock, and C# locks allow re-entry, so it does not block. Its own
                            // finally block also raises the event and trace for the suffixed name.
                            StatisticsLogUsageWithCount(FeatureName + "_H64Bit", 1);
                        }

                        // The wrapped value is stored as it is. The true total is the stored value
                        // plus 2^32 times the "_H64Bit" count.
                        registryEditor.SetUInt32(FeatureName, newValue);
                        // 'dirty' makes sure only one trace line is written per call. This line
                        // shows the masked name and the old value, and the finally block writes
                        // its plain line only if this one did not run.
                        if (DebugTraceOutputStatisticsLogUsage && (!dirty))
                        {
                            Trace.WriteLine("StatisticsLogUsageWithCount(" + FeatureName + "," + count.ToString() + ", old=" + currentValue.ToString() + ")");
                            dirty = true;

                        }
                    }
                }
                catch (Exception)
                {
                    // One failed registry access clears the key for the whole process, so every
                    // later count and read returns at once. The method still returns 0.
                    _StatisticsLogUsageKey = null;
                }
                return 0;  // no error
            }
            finally
            {
                // This finally block runs on every exit, including the early returns for a
                // disabled key, an empty name or a zero count. Listeners and the error-reporting
                // statistics therefore see every call, with the unmasked original name, even when
                // nothing was written.
                if (DebugTraceOutputStatisticsLogUsage && !dirty)
                {
                    Trace.WriteLine("StatisticsLogUsageWithCount(" + orgFeatureName + "," + count.ToString() + ")");
                    dirty = true;
                }

                if (DentalConfig.ConfigBase.ApplicationSettings.ErrorReportingTraceStatisticEvents)
                    DentalConfig.ErrorReporting.RegisterStatisticEvent(orgFeatureName, count, DentalConfig.ConfigBase.ApplicationSettings.ErrorReportingTraceStatisticEventsAlsoToSessionEventLog, false);

                // The event is raised with the original, unmasked name and the requested count,
                // even when nothing was stored.
                if (OnStatisticsLogUsageWithCount != null)
                {
                    OnStatisticsLogUsageWithCount(orgFeatureName, count);
                }
            }
        }

        /// <summary>
        /// Reads the value for the feature name from the registry (the number of times the feature name usage has been logged).
        /// Silently does nothing in any cases like access problems or missing keys or values an results in 0 as return value.
        /// </summary>
        /// <param name="FeatureName">The name of the feature that has been counted (StatisticsLogUsage(FeatureName))).</param>
        /// <returns>Returns null in case of any failures (e.g. access rights or registry key not avaliable).
        /// Returns 0 in case no access problems are detected and feature name know because no one called StatisticsLogUsage(FeatureName) before,
        /// Returns non 0 value for the number of times StatisticsLogUsage(FeatureName) has been called.
        /// </returns>
        public static uint? GetStatisticsLogUsage(string FeatureName)
        {
            if (String.IsNullOrEmpty(_StatisticsLogUsageKey))
                return 0;

            if (String.IsNullOrEmpty(FeatureName))
                return 0;

            FeatureName = _StatisticsLogMaskFeatureName(FeatureName);

            if (String.IsNullOrEmpty(FeatureName))
                return 0;

            try
            {
                lock (_StatisticsLogLockObject)
                {
                    DentalConfig.RegistryEditorBase registryEditor = new DentalConfig.RegistryEditorBase(_StatisticsLogUsageKey);

                    // A missing value gives whatever GetUInt32 returns. The early returns above
                    // give 0, not null.
                    return registryEditor.GetUInt32(FeatureName);
                }
            }
            catch (Exception)
            {
                // As with writing, a failed read disables all further statistics logging in this
                // process.
                _StatisticsLogUsageKey = null;
            }
            return 0;
        }

        /// <summary>
        /// Returns the number of times how often a message box about the software EULA or similar has been presented in this way to the user with the current welnodor installer
        /// </summary>
        /// <param name="CustomSoftwareEULAInformationTreeKey">The custom key to search for e.g. not the main welnodor software definition tree. Set to null to use the default tree.</param>
        /// <param name="CustomSoftwareEULAInformationFeatureName">The custom feature name to search e.g. not the default welnodor software definition value. Set to null to use the default name.</param>
        /// <returns>Returns 0 in case it has never been presented, returns -1 in case of any errors. Resulst is >= 1 when showed.</returns>
        public static int GetSoftwareEULAInformationMessageBoxPresented(string CustomSoftwareEULAInformationTreeKey = null, string CustomSoftwareEULAInformationFeatureName = null)
        {
            try
            {
                string useSoftwareEULAInformationKeyFeatureName = SoftwareEULAInformationKeyFeatureName;
                if (!String.IsNullOrWhiteSpace(CustomSoftwareEULAInformationFeatureName))
                { useSoftwareEULAInformationKeyFeatureName = CustomSoftwareEULAInformationFeatureName; }
                if (String.IsNullOrEmpty(useSoftwareEULAInformationKeyFeatureName))
                    return 0;

                // A null or whitespace key or name falls back to the defaults. These keys are
                // separate from _StatisticsLogUsageKey, so they still work while usage logging is
                // disabled.
                DentalConfig.RegistryEditorBase registryEditor = new DentalConfig.RegistryEditorBase(!String.IsNullOrWhiteSpace(CustomSoftwareEULAInformationTreeKey) ? CustomSoftwareEULAInformationTreeKey : SoftwareEULAInformationKey);
                return registryEditor.GetInt32(useSoftwareEULAInformationKeyFeatureName).GetValueOrDefault(0);
            }
            catch (Exception ex)
            {
                // -1 separates a failure from 0, which means the box was never shown.
                ErrorReporting.HandleException(ex);
            }
            return -1;

        }


        /// <summary>
        /// Sets the number of times how often a message box about the software EULA or similar has been presented in this way to the user with the current welnodor installer to value - or increments to current existing value expect of 'value' == NULL.
        /// </summary>
        /// <param name="CustomSoftwareEULAInformationTreeKey"></param>
        /// <param name="value">NULL to get the existing value for the registry and add +1, otherwise the value to set.</param>
        /// <param name="CustomSoftwareEULAInformationFeatureName"></param>
        /// <returns>Returns -1 in case of no write access or in case of any errors, otherwise returns the newly stored value.</returns>
        public static int SetSoftwareEULAInformationMessageBoxPresented(string CustomSoftwareEULAInformationTreeKey = null, int? value = default(int?), string CustomSoftwareEULAInformationFeatureName = null)
        {
            try
            {
                string useSoftwareEULAInformationKeyFeatureName = SoftwareEULAInformationKeyFeatureName;
                if (!String.IsNullOrWhiteSpace(CustomSoftwareEULAInformationFeatureName))
                { useSoftwareEULAInformationKeyFeatureName = CustomSoftwareEULAInformationFeatureName; }
                if (String.IsNullOrEmpty(useSoftwareEULAInformationKeyFeatureName))
                    return 0;

                DentalConfig.RegistryEditorBase registryEditor = new DentalConfig.RegistryEditorBase(!String.IsNullOrWhiteSpace(CustomSoftwareEULAInformationTreeKey) ? CustomSoftwareEULAInformationTreeKey : SoftwareEULAInformationKey);

                if (!value.HasValue)
                {
                    int old = registryEditor.GetInt32(useSoftwareEULAInformationKeyFeatureName).GetValueOrDefault(0);
                    // A negative stored value is treated as 0, so -5 becomes 1. An explicit
                    // 'value' is written as it is, negative values included.
                    value = Math.Max(old, 0) + 1;
                }
                registryEditor.SetInt32(useSoftwareEULAInformationKeyFeatureName, value.Value);

                return value.Value;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(ex);
            }
            return -1;
        }


        /// <summary>
        /// Returns a DateTime object in UTC from the amount of days since 01.01.2000.
        /// </summary>
        /// <param name="ui"></param>
        /// <returns></returns>
        public static DateTime DateTimeFromInt32UtcDays(int ui)
        {
            // Negative values give dates before 2000. More than about 2.92 million days goes past
            // DateTime.MaxValue and throws.
            return new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc) + new TimeSpan(ui, 0, 0, 0);
        }

        /// <summary>
        /// Returns a DateTime object in UTC from the amount of seconds since 01.01.2000.
        /// </summary>
        /// <param name="ui"></param>
        /// <returns></returns>
        public static DateTime DateTimeFromUInt32UtcSeconds(uint ui)
        {
            // The seconds are split into days and remaining seconds because the TimeSpan
            // constructor takes int arguments. A uint over int.MaxValue would not fit as seconds.
            // For example, 90061 becomes 1 day and 3661 s, which is 1 day 01:01:01 after the
            // epoch. The largest uint gives 49710 days and 23295 s.
            var d = ui / 86400u;
            var m = ui % 86400u;
            var ts = new TimeSpan((int)d, 0, 0, (int)m);
            return new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc) + ts;
        }

        /// <summary>
        /// Converts UTC datetime to an int by passing the days since 01.01.2000.
        /// </summary>
        /// <returns></returns>
        public static int DateTimeUtcToInt32(DateTime dateUtc)
        {
            try
            {
                TimeSpan ts = dateUtc - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                // DateTime subtraction ignores Kind, so callers must pass a UTC value. Math.Round
                // rounds halves to even: 36 hours gives 1.5, which becomes 2, and 60 hours gives
                // 2.5, which also becomes 2. Any time after midday counts as the next day.
                return (int)Math.Round(ts.TotalDays);
            }
            catch (Exception)
            {
                // 0 on failure is treated as "unset" by the first-usage check above.
                return 0;
            }
        }
        #endregion // StatisticsLogUsage

        #region Internal serial number information
        /// <summary>
        /// These fields are captured when the object is built, not when it is serialized. They use
        /// a different format from DATE_FORMAT.
        /// </summary>
        public string ErrorReportingStartGuid = DentalConfig.ErrorReporting.StartGuid;
        public string ErrorReportingStartTimeUtc = DentalConfig.ErrorReporting.StartTime.ToString("yyyy-MM-dd-HH:mm:ss.ffff", CultureInfo.InvariantCulture);

        /// <summary>
        /// Null of there occured no errors while constructing the current SolverenAppInfo object.
        /// The guids of the error reports generated while constructing the current SolverenAppInfo object.
        /// These are specific GUIDs that also appear in the welnodor.Issue files to allow linking the errorreports to specific reported linked to the generation of this SolverenAppInfo.
        /// </summary>
        public List<string> ErrorReportGuids;

        #endregion

        /// <summary>
        /// The date format string to serialize the request time stamp to file.
        /// </summary>
        public const string DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";

        public List<String> Procs = new List<string>();

        [XmlArray("InstalledPackages")]
        [XmlArrayItem("Package")]
        public List<InstalledPackageInformation> InstalledPackageInformation = new List<InstalledPackageInformation>();

        public string PCInfo;
        public string DisplayAdapterInfo;

        public string ApplicationSettingsBase64;

        public List<FileInfo> ScanFiles;
        public string ScanFilesHash;


        /// <summary>
        /// True of the application is allowed to emit usage of dongles based on the definitions of KVSHelpersSettingsLab.DentalSoftwareTypeFromLicenseDongle. False if dongles may not be used.
        /// </summary>
        public bool AllowKeysFromServer;

        public string LanguageId;
        public string SystemLanguage;
        public string USBDInfo;

        /// <summary>
        /// True if the software is running as admin (elevated).
        /// </summary>
        public bool? IsRunningAsAdminUACElevated;

        /// <summary>
        /// The internal USB status.
        /// </summary>
        public UInt32 USBStatus;

        /// <summary>
        /// The license check result from the welnodor license system.
        /// </summary>
        public LicenseCheckNetInfo LicenseCheckNetInfo;

        /// <summary>
        /// The current user name to use for webportal and online texture searches.
        /// </summary>
        public string WebPortalUserName;

        /// <summary>
        /// True if the user is logged in to the webportal (link to server connection exists), null if it is unknown or otherwise false.
        /// </summary>
        public bool? WebPortalLoggedIn;

        /// <summary>
        /// True if the webportal capabilities are both locally licensed/allowed and locally enabled by the user.
        /// </summary>
        public bool WebPortalEnabled;

        /// <summary>
        /// The webportal backend environment ('DevStage', 'Staging', 'Production')
        /// </summary>
        public string WebPortalEnvironment;

        public string Input3DMouseDescriptor;
        public string AlternativeRecentDNGLS;
        public string CU;
        public string OInfo;
        public string LoadedAppSettings;
        public string SInfo;
        public string RInfo;

        public string OperatingSystem;

        /// <summary>
        /// The windows operatig version.
        /// </summary>
        public ConfigBase.OsVersionInfoEx RtlOSVersion;
        public bool IsRtlOSVersionValid;

        /// <summary>
        /// Seconds since the 2000 epoch. DateTimeFromUInt32UtcSeconds turns it back into a date.
        /// </summary>
        public UInt32 LastTimeOfServerResponseSecondsSinceFirstJanuaryOf2000UTC;


        public UInt32 DFLAGS;
        public int? DongleVersion;
        [XmlIgnore]
        public bool IsRawUIDSpecified { get { return RawUID.HasValue; } }
        public UInt32? RawUID;



        #region Binaries and plugins information
        public List<FileInfo> Modules = new List<FileInfo>();
        public List<FileInfo> ScannerPlugins = new List<FileInfo>();
        public List<FileInfo> CAMPlugins = new List<FileInfo>();

        /// <summary>
        /// List of the authorization module filenames that are loaded.
        /// </summary>
        public List<FileInfo> AuthorizationFiles = new List<FileInfo>();

        /// <summary>
        /// Inside SolverenAppInfo, "FileInfo" means this nested type, not System.IO.FileInfo. The nested
        /// type is found before the imported namespace.
        /// </summary>
        public class FileInfo
        {
            /// <summary>
            /// XmlSerializer needs a public parameterless constructor.
            /// </summary>
            public FileInfo()
            { }

            public FileInfo(string fileName, string hash, bool IsLoaded, string fileVersion = null)
            {
                this.FileName = fileName;
                this.Hash = hash;
                this.IsLoaded = IsLoaded;
                this.FileVersion = fileVersion;
            }

            /// <summary>
            /// XmlSerializer leaves out a member whose matching "&lt;name&gt;Specified" property
            /// returns false. Empty names and hashes are therefore not written.
            /// </summary>
            public bool FileNameSpecified { get { return !String.IsNullOrEmpty(FileName); } }
            public bool HashSpecified { get { return !String.IsNullOrEmpty(Hash); } }

            public string FileName;
            public string Hash;
            public bool IsLoaded;
            /// <summary>
            /// Only a loaded file writes IsLoaded. A reader that finds no element gets false, so
            /// nothing is lost.
            /// </summary>
            public bool IsLoadedSpecified { get { return IsLoaded; } }


            public string CertificatePublicKeyString;
            public bool CertificatePublicKeyStringSpecified { get { return !String.IsNullOrEmpty(CertificatePublicKeyString); } }

            public int IsCertified;
            /// <summary>
            /// An IsCertified value of 0 is left out.
            /// </summary>
            public bool IsCertifiedSpecified { get { return IsCertified != 0; } }

            public string CertificateInfo;
            public bool IsCertificateInfoSpecified { get { return !String.IsNullOrEmpty(CertificateInfo); } }

            public string FileVersion;
        }
        #endregion // Binaries and plugins information

        #region Serial numbers and buildsystem information
        /// <summary>
        /// When there is no entry assembly, the process name without extension is joined to the
        /// calling assembly's folder.
        /// </summary>
        public string Executable = System.Reflection.Assembly.GetEntryAssembly() != null ? System.Reflection.Assembly.GetEntryAssembly().Location : Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetCallingAssembly().Location), System.Diagnostics.Process.GetCurrentProcess().ProcessName);
        public string SolverenAppInfoAssembly = System.Reflection.Assembly.GetExecutingAssembly().Location;

        public bool Is64BitSystem = ConfigBase.Is64Bit;
        public bool Is64BitOperatingSystem = ConfigBase.Is64BitOperatingSystem;
        public string AppId = System.Reflection.Assembly.GetEntryAssembly() != null ? System.Reflection.Assembly.GetEntryAssembly().FullName : System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        /// <summary>
        /// The local UTC offset in hours at construction, as an invariant string, for example "1",
        /// "5.5" or "-3".
        /// </summary>
        public string TimeZone = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours.ToString(CultureInfo.InvariantCulture);
        public string TimeZoneStandardName = TimeZoneInfo.Local.StandardName;
        public string TimeZoneDaylightName = TimeZoneInfo.Local.DaylightName;
        /// <summary>
        /// Minute precision, 12 digits.
        /// </summary>
        public string TimeUTC = DateTime.UtcNow.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
        public string TimeLocal = DateTime.Now.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
        public string TimeOfSoftwareStartUtc = ConfigBase.TimeOfDentalConfigInitializationUtc.ToString("yyyy-MM-dd-HH:mm:ss.ffff", CultureInfo.InvariantCulture);
        public string TimeOfSoftwareStartLocal = ConfigBase.TimeOfDentalConfigInitialization.ToString("yyyy-MM-dd-HH:mm:ss.ffff", CultureInfo.InvariantCulture);

        /// <summary>
        /// The number of times the software EULA information message box has been presented.
        /// </summary>
        public int SoftwareEULAInformationMessageBoxPresented = GetSoftwareEULAInformationMessageBoxPresented(null, null);

        public bool DentalCADAllowed;
        public bool DentalCADAllowedRequired;

        public ulong ActivatedModules64;

        public ulong ActivatedModules64M;

        public ulong ActivatedModules64Server;

        public ulong? ActivatedModulesSoftLic;
        [XmlIgnore]
        public bool ActivatedModulesSoftLicSpecified { get { return ActivatedModulesSoftLic.HasValue; } }

        /// <summary>
        /// The extended dongle serial number of the dongle e.g. '1-12345678'.
        /// </summary>
        public string ExtendedDongleSerial;

        /// <summary>
        /// The empty string for regular versions and a string such as "(64-Bit)" for 64-Bit versions.
        /// </summary>
        public string EngineBuildString { get; set; }

        /// <summary>
        /// The maximum build from the instal times of the installed binaries.
        /// </summary>
        public int MaxEngineBuild;


        public int ContractBegin;
        public int GroupID;
        public string BuildSystemString;
        public int BuildNumberDay;

        /// <summary>
        /// The DONGLE_TYPE_ from the dongle embedded in the build setup.
        /// </summary>
        public int BuildSystemDongleType;
        /// <summary>
        /// The DONGLE_TYPE_ from the softlic with branding.
        /// </summary>
        public int DongleTypeWithBranding;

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
        public string AppMode;
        public bool? IsVMGuest;
        public bool? IsOpenedSoftware;
        public bool IsMR;
        public bool? IsMRInf;
        public bool? DentalCADAllowedM = false;
        public int? IsSafetyModeDays;
        public int? LastMachineKeyExpiringDays;
        public string MInfo;

        /// <summary>
        /// True if the implant planning mode is activated.
        /// </summary>
        /// <remarks>
        /// welnodor.Model.modelFeatures.ImplantPlanningMode
        /// </remarks>
        public bool? ImplantPlanningMode;

        /// <summary>
        /// True if the educational mode is active.
        /// Allow exdxml and print+patient watermark. But still finally requires a shipping allowance waiver signed for 3D printing educational designs which cannot print the watermark.
        /// </summary>
        /// <remarks>
        /// Previously it was known as WelnodorFreeTrialModel.MODEL_FEATURE_EDUCATION_PRINTPLANS_AND_EXDXML (enum WelnodorFreeTrialModel) that is located in the welnodor DentalCAD source code.
        /// </remarks>
        public bool? EducationalLicenseMode;

        /// <summary>
        /// The market setting from the software definition tree for regulations
        /// </summary>
        public string RegulatoryMarketFromBuildSystem;

        /// <summary>
        /// An updated market setting from the software definition tree for e.g. a valid service contract
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string RegulatoryMarketFromLicenseSystem;

        /// <summary>
        /// The current user updateable market setting which overrides all other options.
        /// </summary>
        public string RegulatoryMarketSetting;

        /// <summary>
        /// The current computed state for mandatory compliance
        /// </summary>
        public string RegulatoryMarketComplianceRequired;

        /// <summary>
        /// The engine build of the software.
        /// </summary>
        public int EngineBuild;
        #endregion // Serial numbers and buildsystem information

        #region Native translated information
        /// <summary>
        /// VendorProductName as defined by the compiled application settings. This is always the native string that is never translated - usually defined by <see cref="ApplicationSettingsProviderBase.VendorProductNameNative">ApplicationSettingsProviderBase.VendorProductNameNative</see>.
        /// </summary>
        public string VendorProductName;
        /// <summary>
        /// VendorProductVersion as defined by the compiled application settings. This is always the native string that is never translated - usually defined by <see cref="ApplicationSettingsProviderBase.VendorProductVersionNative">ApplicationSettingsProviderBase.VendorProductVersionNative</see>.
        /// </summary>
        public string VendorProductVersion;
        #endregion

        #region Customer branding and user interface settings
        /// <summary>
        /// May typically be null.
        /// </summary>
        public string CustomerBrandingString;
        public string CustomerBrandingName;
        public string CustomerBrandingDate;
        public string Theme;
        public string Skin;
        #endregion

        #region SoftLicense XML
        /// <summary>
        /// The soft license serial number. (<see cref="SoftLicense.SoftLicenseSerialNumber)/>
        /// </summary>
        public string SoftLicenseSerialNumber;

        /// <summary>
        /// An empty serial number is still written. Only null leaves out the element.
        /// </summary>
        [XmlIgnore]
        public bool SoftLicenseSerialNumberSpecified { get { return SoftLicenseSerialNumber != null; } }

        /// <summary>
        /// Project type-independent unique identifier of the soft license. (<see cref="SoftLicense.SoftLicenseSerialNumberGuid)/>
        /// </summary>
        public string SoftLicenseSerialNumberGuid;

        /// <summary>
        /// True if the license contains a allowance that we are allows to use a soft lic at all.
        /// </summary>
        public bool? SoftLicenseSystemAllowed { get; set; }

        /// <summary>
        /// True if Specified should return true. Otherwise ignore SoftLicenseSystemAllowed.
        /// </summary>
        [XmlIgnore]
        public bool SoftLicenseSystemAllowedSpecified { get { return SoftLicenseSystemAllowed.HasValue; } }

        /// <summary>
        /// True if SoftLicenseSerialNumberGuid is specified.
        /// </summary>
        [XmlIgnore]
        public bool SoftLicenseSerialNumberGuidSpecified { get { return SoftLicenseSerialNumberGuid != null; } }

        public string SoftwareLicenseCompanyId;
        public string SoftwareLicenseProjectOrderId;
        public string SoftwareLicenseProjectOrderIdImported;

        public string SoftwareLicenseProjectName;

        public bool? SoftwareLicenseProjectFeaturesForbidden;

        public string SoftwareLicenseProjectGuid;

        public string SoftwareLicenseDesignGuid;

        #endregion

        #region Machine identification

        public string MachineGuid { get; set; }
        public string MachineGuidHW { get; set; }

        /// <summary>
        /// True if MachineGuidN is specified. False if otheriwse.
        /// </summary>
        [XmlIgnore]
        public bool MachineGuidNSpecified { get { return MachineGuidN != null; } }
        /// <summary>
        /// This element is written only when MachineGuidN is not null.
        /// </summary>
        public string MachineGuidN { get; set; }
        #endregion MachineIdentification

        public int? MKVID { get; set; }


        #region Request(ed) information
        /// <summary>
        /// The time of the request this file was created for or has been last sent to the server or the current time if not set by calling or program code.
        /// </summary>
        /// <remarks>
        /// The serialized value format is "yyyy-MM-ddTHH:mm:ss.fff" e.g. "2001-12-17T09:30:47.000". The value is
        /// converted to UTC when it is serialized.
        /// </remarks>
        [XmlIgnore]
        public DateTime? RequestDate { get; set; }

        /// <summary>
        /// This string is what gets serialized for RequestDate. The getter converts to UTC first: a
        /// local 10:30:47.1234 at UTC+1 becomes "09:30:47.123". Ticks below a millisecond are cut
        /// off.
        /// </summary>
        [XmlElement("RequestDate")]
        public string RequestDateString
        {
            get
            {
                if (this.RequestDate == null)
                { // -> not set
                    return null;
                }

                DateTime localOrUtc_value = (DateTime)this.RequestDate;
                // -> convert to UTC for storage
                localOrUtc_value = localOrUtc_value.ToUniversalTime();

                return localOrUtc_value.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
            }

            set
            {
                // Only the exact DATE_FORMAT is accepted. Null or anything else leaves RequestDate
                // unchanged.
                if (DateTime.TryParseExact(value, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                { // -> success
                    this.RequestDate = date;
                }
            }
        }

        /// <summary>
        /// The reason for the license file request.
        /// </summary>
        public string RequestReason;
        #endregion

        #region Flags
        /// <summary>
        /// True if there is a new culture invariant file version. False in case of an older file version.
        /// </summary>
        public bool? DateTimeInvariantCulture;
        public bool? SilentOrCommandLineMode;
        public bool? AboutBoxWasOpenOnce;
        public string LastShowUpdateDate;
        public int? LastShowUpdateInt;
        #endregion

        #region WebPortal information
        /// <summary>
        /// A list of all web portal usernames of all users that ever logged in with this system user account until now. The correct user is actually stored in the WebPortalUserName field.
        /// </summary>
        public List<string> WebPortalUserNames = new List<string>();
        #endregion

        #region Constructors
        /// <summary>
        /// XmlSerializer also uses this constructor when reading. All field initializers (times,
        /// paths, the EULA count) therefore capture the reading process's values, and they remain
        /// wherever the XML has no element.
        /// </summary>
        public SolverenAppInfo()
        {
            this.CustomerBrandingString = DentalConfig.ErrorReporting.GetMetaData("CustomerBrandingString");
            this.CustomerBrandingName = DentalConfig.ErrorReporting.GetMetaData("CustomerBrandingName");
            this.CustomerBrandingDate = DentalConfig.ErrorReporting.GetMetaData("CustomerBrandingDate");
            this.Theme = DentalConfig.ErrorReporting.GetMetaData("Theme");
            this.Skin = DentalConfig.ErrorReporting.GetMetaData("Skin");
            // This is null when there is no report list and empty when no report carries metadata.
            // Duplicate GUIDs are removed.
            this.ErrorReportGuids = DentalConfig.ErrorReporting.ErrorReports?.Where(x => x != null && x.ErrorReportTraceabilityMetaData != null)?.Select(x => x.ErrorReportTraceabilityMetaData.ErrorReportGuid)?.Distinct()?.ToList();
        }

        public SolverenAppInfo(bool queryData, string ExtendedDongleSerial) : this()
        {
            this.ExtendedDongleSerial = ExtendedDongleSerial;

            // Only objects built through this constructor are marked with the invariant date
            // format. The parameterless path leaves the flag null.
            this.DateTimeInvariantCulture = true;

            this.SoftwareLicenseCompanyId = ConfigBase.ApplicationSettings.SoftwareLicenseCompanyId;
            this.SoftwareLicenseProjectOrderId = ConfigBase.ApplicationSettings.SoftwareLicenseProjectOrderId;
        }
        #endregion //Constructors


        #region Member methods
        /// <summary>
        /// The hardware based machine key.
        /// This ID is hardware based, does not change and is always the same even if users log into a virtual session. It will always be the same for the same machine.
        /// </summary>
        public string MachineGuidId { get; set; }

        /// <summary>
        /// The global signed local identifier.
        /// This ID is user based and is different if the user logs into a different virtual windows session rather than the same user on the same hardware after loggin in and out. Different users on the same hardware have also different IDs.
        /// </summary>
        public string MachineGuidL { get; set; }

        /// <summary>
        /// The customer ID the current software is licensed to use (only the main customer ID without country setting).
        /// </summary>
        public int CustomerId { get; set; }

        public string ToXML()
        {
            XmlSerializer xs = DentalConfig.ConfigBase.GetXmlSerializer(typeof(SolverenAppInfo));

            using (MemoryStream sw = new MemoryStream())
            {
                xs.Serialize(sw, this);
                // Serializing leaves the stream at its end, so without rewinding ReadToEnd would
                // return an empty string.
                sw.Seek(0, System.IO.SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(sw))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        #endregion
    }
}
