/*
 * Command-line values are read into the public settings fields and properties of an
 * ApplicationSettingsProviderBase. Each key is matched case-insensitively against the members
 * returned by the reflection-based XML member lookup and converted to the member's type. Each
 * accepted value is recorded under the source "CommandLine" in the static, lock-guarded map of
 * loaded values. ApplyCommandLineToApplicationSettings wraps that step and then pushes the
 * resulting settings into ErrorReporting and the hourglass helper. It also re-applies the values
 * forced for release builds, so those win over anything given on the command line. The rest of the
 * file copies settings between instances and expands environment placeholders in path settings;
 * string members marked with the expand attributes use this when they are set.
 */
using DentalConfig.Lookup;
using DentalConfig.Utils;
using DentalConfig.Utils.Benchmarks;
using welnodor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace DentalConfig
{
    public partial class ApplicationSettingsProviderBase
    {
        /// <summary>
        /// Returns the converted values keyed by the uppercased member name, so callers can see
        /// what the command line changed. Members that are unknown, ignored, forced, not writable
        /// or fail conversion are left out of that result and keep their current value.
        /// </summary>
        public static Dictionary<string, object> ApplyCommandLineToApplicationSettings_InternalReadAndApply(ApplicationSettingsProviderBase ap, string CustomCommandLineWithoutProcessFileName,
            Dictionary<string, KeyValuePair<string, object>> _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue)
        {
            Dictionary<string, object> appliedValues = new Dictionary<string, object>();
            // Maps each member name to its FieldInfo or PropertyInfo; it is the same lookup the
            // XML loader uses, so the command line can set the same members a config file can.
            var propNamesReflecion = XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.GetMemberInfosByNameForXmlDeserializationPurposes(ap.GetType(), true);
            Dictionary<string, string> queries = new Dictionary<string, string>();
            // A key given twice keeps its last value, because later pairs overwrite earlier ones
            // in the dictionary.
            foreach (var kv in CommandLineUtils.GetCommandLineKeyValueForCustomCommandLine(CustomCommandLineWithoutProcessFileName))
            {
                queries[kv.Key.ToUpperInvariant()] = kv.Value;
            }

            // Forced members are protected in non-prototype release builds, and in any build when
            // ForceApplyApplicationSettingForceValueInReleasedNonPrototypeBuildsAttribute is set.
            bool ApplicationSettingIsNonPrototypeRelease = ap.ApplicationSettingIsNonPrototypeRelease || ap.ForceApplyApplicationSettingForceValueInReleasedNonPrototypeBuildsAttribute;

            // The shared map is written below, and the readers in the Deserialization part lock
            // the same object, so this section does not race with them.
            lock (_LoadedOrUpdatedApplicationSettingValuesToSourceAndValue)
            {
                if (propNamesReflecion != null)
                {
                    foreach (string prop in propNamesReflecion.Keys)
                    {
                        var mi = propNamesReflecion[prop];

                        // For example, member "LogFileName" becomes "LOGFILENAME" and matches a
                        // command-line key "logfilename".
                        string pt = prop.ToUpperInvariant().Trim();
                        // Members marked as ignored, either in general or for the command line
                        // only, are never set from here.
                        if (queries.ContainsKey(pt)
                            && mi.GetCustomAttribute(typeof(ApplicationSettingIgnoredInCommandLine), false) == null
                            && mi.GetCustomAttribute(typeof(ApplicationSettingIgnored), false) == null
                            )
                        {
                            if (ApplicationSettingIsNonPrototypeRelease
                                && mi.GetCustomAttribute(typeof(ApplicationSettingForceValueInReleasedNonPrototypeBuilds), false) != null)
                            {
                                //ignore command line, because it is forced.
                                continue;
                            }
                            string valueText = queries[pt];
                            object value = null;
                            Type memberType = null;
                            // Only public, non-readonly fields and properties with a public setter
                            // are accepted; any other member kind is skipped.
                            if (mi is FieldInfo)
                            {
                                FieldInfo fi = mi as FieldInfo;
                                memberType = fi.FieldType;
                                if (fi.IsPrivate) continue;
                                if (fi.IsInitOnly) continue;
                            }
                            else if (mi is PropertyInfo)
                            {
                                PropertyInfo pi = mi as PropertyInfo;
                                memberType = pi.PropertyType;
                                if (!pi.CanWrite || pi.GetSetMethod() == null || !pi.GetSetMethod().IsPublic) continue;
                            }
                            else continue;

                            try
                            {
                                // For Nullable<T> members the text "null" (any case, surrounding
                                // spaces allowed) clears the value. A string member is not
                                // Nullable<T>, so for it "null" stays literal text.
                                if (Nullable.GetUnderlyingType(memberType) != null
                                    && valueText != null
                                    && valueText.ToLowerInvariant().Trim() == "null")
                                {
                                    value = null;
                                }
                                else if (memberType == (true).GetType() || memberType == typeof(bool?))
                                {
                                    valueText = valueText.ToUpperInvariant();
                                    bool v = false;
                                    if (valueText == "TRUE" || valueText == "YES" || valueText == "1") v = true;

                                    if (memberType == typeof(bool?))
                                    {
                                        bool? b = v;
                                        if (valueText == "NULL") b = null;
                                        value = b;
                                    }
                                    else
                                    {
                                        value = v;
                                    }

                                }
                                else if (memberType == "".GetType())
                                {
                                    bool mustExpandFullPath;
                                    bool mustExpandPath;
                                    // Reads which of the two expand attributes the member carries;
                                    // the full-path variant also roots a relative result at
                                    // AppDir.
                                    ExtractExpandVariableInfos(memberInfo: mi, expandPathVariablesToFullPathAttributeDefined: out mustExpandFullPath, expandPathVariablesAttributeDefined: out mustExpandPath);
                                    if (mustExpandFullPath || mustExpandPath)
                                    {
                                        try
                                        {
                                            // Example: with the full-path attribute, "data"
                                            // becomes the full path of "data" under AppDir, after
                                            // environment placeholders are substituted.
                                            value = ReplacePlaceHoldersAndGetFullPathStatic(VariableSubstitutor.Environment, valueText, mustExpandFullPath);
                                        }
                                        catch (EnvironmentVariablePathExpansionException ex)
                                        {
                                            throw new ApplicationSettingsPropertyExpandException(ap.GetType(), mi.Name, ex);
                                        }
                                    }
                                    else
                                    {
                                        value = valueText;
                                    }
                                }
                                else if (memberType == (1).GetType() || memberType == typeof(int?))
                                {
                                    value = int.Parse(valueText);
                                }
                                else if (memberType == 1.0.GetType() || memberType == typeof(double?))
                                {
                                    // Invariant culture with NumberStyles.Number, so "1,234.5"
                                    // parses as 1234.5 whatever the machine's locale is, and a
                                    // comma is never taken as a decimal separator.
                                    value = double.Parse(valueText, NumberStyles.Number, NumberFormatInfo.InvariantInfo);
                                }
                                else if (memberType == 1.0F.GetType() || memberType == typeof(float?))
                                {
                                    value = float.Parse(valueText, NumberStyles.Number, NumberFormatInfo.InvariantInfo);
                                }
                                else
                                {
                                    // All other types, for example enums given by name, go through
                                    // the type's TypeDescriptor converter. A member type without a
                                    // usable converter throws here and is skipped by the catch
                                    // below.
                                    value = TypeDescriptor.GetConverter(memberType).ConvertFrom(valueText);
                                }

                            }
                            catch (ApplicationSettingsPropertyExpandException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                // A bad value is only traced. The member keeps its previous value
                                // and the remaining keys are still applied.
                                Trace.WriteLine("Error of Type in ApplicationSetting from CommandLine:" + mi.Name + " exc=" + ex);
                                continue;
                            }
                            try
                            {
                                if (mi is FieldInfo)
                                    (mi as FieldInfo).SetValue(ap, value);
                                if (mi is PropertyInfo)
                                    (mi as PropertyInfo).SetValue(ap, value, null);

                                appliedValues[pt] = value;
                                // Member names containing "passw" or "usern" (case-insensitive)
                                // are applied but kept out of the shared source/value map, so they
                                // do not appear where that map is reported.
                                if (!pt.ToLowerInvariant().Contains("passw") && !pt.ToLowerInvariant().Contains("usern"))
                                    _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue[mi.Name] = new KeyValuePair<string, object>("CommandLine", value);
                            }
                            catch (Exception ex)
                            {
                                // A failing setter is written to the console and the loop goes on
                                // with the next member.
                                Console.WriteLine(ex?.ToString() ?? "");
                                continue;
                            }

                        }
                    }
                }
            }
            return appliedValues;
        }


        /// <summary>
        /// Runs from the constructor, from CommandLineOverride and after each config file load, so
        /// command-line values end up overriding file values. Passing null uses the process command
        /// line without the executable name.
        /// </summary>
        public static Dictionary<string, object> ApplyCommandLineToApplicationSettings(ApplicationSettingsProviderBase ap, string CustomCommandLineWithoutProcessFileName = null)
        {
            Dictionary<string, object> appliedValues = new Dictionary<string, object>();

            if(CustomCommandLineWithoutProcessFileName == null)
            {
                CustomCommandLineWithoutProcessFileName = CommandLineWithoutProcessFileName;
            }
            
            using (BenchmarkToken bt1 = new BenchmarkToken(ap.GetType().ToString() + ".ApplyCommandLineToApplicationSettings"))
            {
                try
                {
                    using (BenchmarkToken bt2 = new BenchmarkToken(ap.GetType().ToString() + ".ApplyCommandLineToApplicationSettings_InternalReadAndApply"))
                    {
                        // The static shared map is passed in, so every instance records into the
                        // same map.
                        appliedValues = ApplyCommandLineToApplicationSettings_InternalReadAndApply(ap, CustomCommandLineWithoutProcessFileName, _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue);
                    }

                    {
                        // Error reporting is configured only after the command line is applied, so
                        // values such as ErrorReportingURL given on the command line take effect
                        // here.
                        ErrorReporting.IsEnabled = ap.ErrorReportingEnabled;
                        ErrorReporting.ReportURL = ap.ErrorReportingURL;
                        ErrorReporting.ReportURLCheckCertificate = ap.ErrorReportingURLCheckCertificate;
                        ErrorReporting.ErrorEmail = ap.ErrorEmail;
                        ErrorReporting.OnlyHandleExceptionsButDontShowWindow = ap.ErrorReportingOnlyHandleExceptionsButDontShowWindow;
                        ErrorReporting.IncludeLoadedOrUpdatedApplicationSettingValues = ap.ErrorReportingIncludeLoadedOrUpdatedApplicationSettingValues;

                        ErrorReporting.AddMetaData("VendorProductVersionAboutBoxExtended", ap.VendorProductVersionAboutBoxExtended);
                        ErrorReporting.AddMetaData("GeneratedProductVersion", ap.GeneratedProductVersion);
                        // Blank marketing names are not added, so the metadata then has no
                        // MarketingName entry.
                        if(!string.IsNullOrWhiteSpace(ap.HardCodedMarketingName))
                        {
                            ErrorReporting.AddMetaData("MarketingName", ap.HardCodedMarketingName);
                        }
                        ErrorReporting.AddMetaData("BuildsystemBranchName", AppHelper._BuildInfo_GetBranchName());
                        ErrorReporting.AddMetaData("BuildsystemWasUsed", AppHelper._BuildInfo_CheckIfBuildsystemWasUsed() ? "true" : "false");


                        if (!string.IsNullOrWhiteSpace(ap.LogFileName))
                        {
                            // The log file is only switched when a non-blank name differs from the
                            // current one, ignoring case.
                            if (!string.Equals(ErrorReporting.LogFileName, ap.LogFileName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                ErrorReporting.LogFileName = ap.LogFileName;
                            }
                        }
                    }
                }
                catch (ApplicationSettingsPropertyExpandException)
                {
                    // Path expansion errors reach the caller; any other failure in the block above
                    // is swallowed so the steps below still run.
                    throw;
                }
                catch (Exception)
                {
                }

                // Runs after the command line so forced release values override anything set from
                // it. The method itself returns early outside release builds unless forcing is
                // enabled.
                ap.ApplyApplicationSettingForceValueInReleasedNonPrototypeBuildsAttribute();

                // set filename if set and != 0
                if (ap.ErrorReportingWriteToFileAndExitForUnitTests != null)
                {
                    // "false" or "0" in any case mean the unit-test report file is switched off.
                    if (ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() == "false" || ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() == "0")
                    {
                        ap.ErrorReportingWriteToFileAndExitForUnitTests = null;
                    }
                }

                // Every remaining value except "true", "1", "stderr" and "stdout" is treated as a
                // file path.
                if (ap.ErrorReportingWriteToFileAndExitForUnitTests != null && ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "true"
                    && ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "1"
                    && ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "stderr" && ap.ErrorReportingWriteToFileAndExitForUnitTests.ToLowerInvariant() != "stdout" //it is a log file after all
                    )
                {
                    try
                    {
                        // A relative path is made absolute against the current directory, and an
                        // existing file is deleted so each run starts with an empty report.
                        if (!Path.IsPathRooted(ap.ErrorReportingWriteToFileAndExitForUnitTests))
                        {
                            ap.ErrorReportingWriteToFileAndExitForUnitTests = Path.GetFullPath(ap.ErrorReportingWriteToFileAndExitForUnitTests);
                        }
                        // Trunk the file if exists
                        if (File.Exists(ap.ErrorReportingWriteToFileAndExitForUnitTests))
                        {
                            File.Delete(ap.ErrorReportingWriteToFileAndExitForUnitTests);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An unusable path is reported in a message box and the setting is
                        // cleared, so report writing is not attempted with it.
                        SolverenMessageBox.Show("ApplicationSettings.ErrorReportingWriteToFileAndExitForUnitTests is invalid " + ex);
                        ap.ErrorReportingWriteToFileAndExitForUnitTests = null;
                    }
                }
                // Prefetching starts here only when the main window is not expected to start it;
                // RunPrefetch also returns early when a prefetch is already running.
                if (ap.PrefetchAppDirFolderStructureToWindowsCacheOnStart && !ap.PrefetchAppDirFolderStructureToWindowsCacheOnStartMainWindowWillCallRun)
                {
                    RunPrefetchAppDirFolderStructureToWindowsCache();
                }

                // Nullable ToString yields an empty string when the value is null.
                ErrorReporting.AddMetaData("IsDPIAwarePerMonitor", ap.IsDPIAwarePerMonitor.ToString() ?? "");
                DentalGUIHelper.HourGlassHolder.HandleIsCursorSupressedDueToTouchScreenOrPen = ap.TouchScreenHourglassHandling;
                DentalGUIHelper.HourGlassHolder.HandleIsCursorSupressedDueToTouchScreenOrPenAlsoForBackground = ap.TouchScreenHourglassHandlingAlsoForBackground;
                DentalGUIHelper.HourGlassHolder.TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseX = ap.TouchScreenHourglassHandlingOffsetX;
                DentalGUIHelper.HourGlassHolder.TouchScreenHourGlassMousePositionOffsetToAvoidCollisionUnderMouseY = ap.TouchScreenHourglassHandlingOffsetY;
                {
                    if (ap.WPFDataBindingTraceLevel.HasValue)
                    {
                        // The integer setting is cast directly to SourceLevels, so it must hold a
                        // SourceLevels value. The trace switch is only changed and logged when the
                        // level differs.
                        var level = (SourceLevels)ap.WPFDataBindingTraceLevel.Value;
                        if(level != PresentationTraceSources.DataBindingSource.Switch.Level)
                        {
                            Trace.WriteLine("Config WPFDataBindingTraceLevel changes System.Diagnostics.PresentationTraceSources.DataBindingSource.Switch.Level=" + level.ToString());
                            PresentationTraceSources.DataBindingSource.Switch.Level = level;
                        }
                    }
                }
            }
            

            return appliedValues;
        }

        /// <summary>
        /// Sets all members marked with ApplicationSettingForceValueInReleasedNonPrototypeBuilds to their forced value
        /// </summary>
        public void ApplyApplicationSettingForceValueInReleasedNonPrototypeBuildsAttribute(bool? forceEvenThoughApplicationSettingIsNonPrototypeReleaseIsFalse = null)
        {
            // Returns without changes unless this is a non-prototype release or forcing is
            // requested. A non-null argument overrides the ForceApply... field; null falls back to
            // it.
            if (!ApplicationSettingIsNonPrototypeRelease && !(forceEvenThoughApplicationSettingIsNonPrototypeReleaseIsFalse ?? ForceApplyApplicationSettingForceValueInReleasedNonPrototypeBuildsAttribute))
            {
                return;
            }
            ApplicationSettingsProviderBase ap = this;
            var memberInfos = XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.GetMemberInfosByNameForXmlDeserializationPurposes(ap.GetType(), true);
            foreach (string memberName in memberInfos.Keys)
            {
                MemberInfo mi = memberInfos[memberName];
                // Only members carrying the attribute are touched; its Value is assigned as is,
                // with no conversion.
                ApplicationSettingForceValueInReleasedNonPrototypeBuilds forceAttribute = mi.GetCustomAttribute(typeof(ApplicationSettingForceValueInReleasedNonPrototypeBuilds), false) as ApplicationSettingForceValueInReleasedNonPrototypeBuilds;
                if (forceAttribute == null) continue;
                try
                {
                    object forcedValue = forceAttribute.Value;
                    if (mi is FieldInfo)
                        (mi as FieldInfo).SetValue(ap, forcedValue);
                    if (mi is PropertyInfo)
                        (mi as PropertyInfo).SetValue(ap, forcedValue, null);
                }
                catch (Exception ex)
                {
                    // A failing member is reported, and the loop goes on with the remaining forced
                    // members.
                    ErrorReporting.HandleException(new Exception("ApplicationSettingForceValueInReleasedNonPrototypeBuildsCrashedForMember" + memberName, ex));
                }
            }
        }

        /// <summary>
        /// Copies values by name from apSource into this instance, taking a source field or a
        /// source property with a getter whose type exactly matches. A field source is preferred
        /// for target fields and a property source for target properties. Returns target member
        /// mapped to source member, or null when the source is null or is this instance.
        /// </summary>
        public Dictionary<MemberInfo, MemberInfo> CopyApplicationSettingPropertiesAndFieldsFrom(
        ApplicationSettingsProviderBase apSource,
        List<string> includeNamesOrNull,
        List<string> excludeNamesOrNull, bool publicOnly = true)
        {
            ApplicationSettingsProviderBase ap = this;
            if (apSource == null || ap == apSource)
            {
                return null;
            }
            Dictionary<MemberInfo, MemberInfo> copiedMembers = new Dictionary<MemberInfo, MemberInfo>();
            // Locks the shared map like the other writers, although the map itself is not changed
            // here.
            lock (_LoadedOrUpdatedApplicationSettingValuesToSourceAndValue)
            {
                try
                {
                    FieldInfo[] Fields_ap = ap.GetType().GetFields();
                    PropertyInfo[] Properties_ap = ap.GetType().GetProperties();
                    FieldInfo[] Fields_apSource = apSource.GetType().GetFields();
                    PropertyInfo[] Properties_apSource = apSource.GetType().GetProperties();

                    foreach (FieldInfo fi in Fields_ap)
                    {
                        string name = fi.Name;
                        // includeNamesOrNull null means all names; excludeNamesOrNull is checked
                        // after it, so a name in both lists is excluded.
                        if (includeNamesOrNull != null && !includeNamesOrNull.Contains(name)) continue;
                        if (excludeNamesOrNull != null && excludeNamesOrNull.Contains(name)) continue;
                        if (publicOnly && !fi.IsPublic) continue;
                        // Readonly fields cannot be set through reflection, so they are skipped.
                        if (fi.IsInitOnly) continue;

                        FieldInfo matchingSourceFieldInfo = Fields_apSource.FirstOrDefault(f => f.Name == fi.Name && f.FieldType == fi.FieldType);
                        if (matchingSourceFieldInfo != null)
                        {
                            try
                            {
                                fi.SetValue(ap, matchingSourceFieldInfo.GetValue(apSource));
                                copiedMembers[fi] = matchingSourceFieldInfo;
                                continue;
                            }
                            catch (Exception ex)
                            {
                                // Any read or write failure aborts the whole copy. The outer catch
                                // reports it, and the members copied so far are still returned.
                                throw new Exception("Error Reading or Writing Field:" + name, ex);
                            }
                        }

                        PropertyInfo matchingSourcePropertyInfo = Properties_apSource.FirstOrDefault(f => f.Name == fi.Name && f.PropertyType == fi.FieldType && f.GetGetMethod() != null);
                        if (matchingSourcePropertyInfo != null)
                        {
                            try
                            {
                                fi.SetValue(ap, matchingSourcePropertyInfo.GetValue(apSource));
                                copiedMembers[fi] = matchingSourcePropertyInfo;
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Error Reading or Writing Field<-Property:" + name, ex);
                            }
                        }
                    }
                    foreach (PropertyInfo pi in Properties_ap)
                    {
                        string name = pi.Name;
                        if (includeNamesOrNull != null && !includeNamesOrNull.Contains(name)) continue;
                        if (excludeNamesOrNull != null && excludeNamesOrNull.Contains(name)) continue;
                        if (pi.GetSetMethod() == null) continue;
                        if (pi.GetGetMethod() == null) continue;
                        MethodInfo getMethod = pi.GetGetMethod();
                        MethodInfo setMethod = pi.GetSetMethod();
                        // With publicOnly, both accessors must be public; properties lacking
                        // either accessor were already skipped above.
                        if (publicOnly && (getMethod.IsPublic == false || setMethod.IsPublic == false)) continue;

                        {
                            //readable property
                            if (pi.CanWrite == false)
                            {
                                continue; //not writeable, so no processing. Valid
                            }

                            PropertyInfo matchingSourcePropertyInfo = Properties_apSource.FirstOrDefault(f => f.Name == pi.Name && f.PropertyType == pi.PropertyType && f.GetGetMethod() != null);
                            if (matchingSourcePropertyInfo != null)
                            {
                                try
                                {
                                    pi.SetValue(ap, matchingSourcePropertyInfo.GetValue(apSource));
                                    copiedMembers[pi] = matchingSourcePropertyInfo;
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Error Reading or Writing Field->Property:" + name, ex);
                                }
                            }

                            FieldInfo matchingSourceFieldInfo = Fields_apSource.FirstOrDefault(f => f.Name == pi.Name && f.FieldType == pi.PropertyType);
                            if (matchingSourceFieldInfo != null)
                            {
                                try
                                {
                                    pi.SetValue(ap, matchingSourceFieldInfo.GetValue(apSource));
                                    copiedMembers[pi] = matchingSourceFieldInfo;
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception("Error Reading or Writing Field:" + name, ex);
                                }
                            }

                        }


                    }

                }
                catch (Exception ex)
                {
                    // The exception is handled and not rethrown, so callers only see a shorter
                    // result dictionary.
                    ErrorReporting.HandleException(new Exception("ApplicationSettingsProvider.CopyApplicationSettingPropertiesAndFields crashed while copying from " + apSource.GetType()?.ToString() + " to " + ap.GetType()?.ToString(), ex), false);
                }
            }
            return copiedMembers;
        }

        /// <summary>
        /// Read-only, so the command line and copy routines both skip it.
        /// </summary>
        public bool? IsDPIAwarePerMonitor
        {
            get
            {
                return ConfigBase.Windows7OrLaterInterface.IsDPIAwarePerMonitor;
            }
        }

        public string CAMMachine_CMAG_ConnectStringDefault;
        public int CAMMachine_CMAG_ConnectTimeout;
        public int CAMMachine_CMAG_SendTimeout;
        public int CAMMachine_CMAG_ReceiveTimeout;
        public string CAMMachine_CMAG_LocalProcessName;

        public bool DentalScanner_DisableContextMenusWhenScanning = false;

        public bool DentalScanner_StoreImplantReferenceMarkerPreciseSTL;
        public bool DentalScanner_StoreImplantPositionMarkerPreciseSTL;
        public bool DentalScanner_RNI_AllowOpticalAbutmentMeasure;

        public int DentalScanner_CameraUpdateMilliseconds = 100;
        public int DentalScanner_CamerasRenderReferenceWidth = 300;
        public int DentalScanner_DesktopDefault_CamerasOverexposeThresholdMax = 255;
        public int DentalScanner_DesktopDefault_CamerasOverexposeThresholdMin = 10;

        /// <summary>
        /// This setting allows you to switch on/off the distance indicator at the MHT scanner
        /// </summary>
        public bool DentalScanner_MHT_ShowDistanceIndicator = false;

        /// <summary>
        /// This setting allows to switch between different mht scanner call list types
        /// </summary>
        public bool DentalScanner_MHT_UseOpenGLListForRendering = false;

        /// <summary>
        /// Calls are only implemented in the MHT dll, this might not be a final solution.
        /// </summary>
        public bool DentalScanner_MHT_OpenCLEnabled = true;

        /// <summary>
        /// Use for test purposes to toggle the back button while scanning option of the mht scanner (when false, use indeed back button while scanning)
        /// </summary>
        public bool DentalScanner_MHT_UseBackButtonWhileScanningForBacktrackStitching = true;

        /// <summary>
        /// Ignore openCL checkbox in MHT scanner
        /// </summary>
        public bool DentalScanner_MHT_OpenCLEnabledIgnored = false;

        public bool DentalScannerForceTextureScan = false;

        public bool DentalScanner_ShowAPIDebugMessages = false;

        /// <summary>
        /// This setting allows to hide dev  
        /// </summary>
        public bool ScannerPluginHideDevelopmentState = false;

        public int DentalScanner_S3D_PointCloudNormalFileringIterations = 3;
        public double DentalScanner_S3D_PointCloudNormalFileringDistance = 0.5;

        /// <summary>
        /// Local configuration directory of the scanners, relative or absolute directory
        /// </summary>
        public string DentalScanner_SOLVEREN_LocalConfigurationDirectory = Path.Combine(@"DentalScannerSOLVEREN");

        public string DentalScanner_TestScanner_DataDirectory = null;

        /// <summary>
        /// TestScanner configuration file path
        /// </summary>
        public string DentalScanner_TestScanner_ConfigFile = AppDirStatic + "\\config\\TestScanner.cfg";

        /// <summary>
        /// Writes the debug output of the dental scanner plugins over the dentalbase API to the solverenDentalScanner.txt file
        /// </summary>
        public string DentalScanner_WriteDebugOutputDirectory = null;
        /// <summary>
        /// Writes the debug output of the dental scanner plugins solverenDentalScanner.txt
        /// </summary>
        public bool? DentalScanner_WriteDebugOutput = null;

        /// <summary>
        /// A public string field, so it can be set from the command line and from config files like
        /// the other settings.
        /// </summary>
        public string ApplicationSettingsStoreCurrentToFile;

        public bool ForceApplyApplicationSettingForceValueInReleasedNonPrototypeBuildsAttribute;

        /// <summary>
        /// Shared by every instance: maps a member name to the name of its last source (a config
        /// file name or "CommandLine") and the value taken from it. Lock on this object whenever it
        /// is read or written.
        /// </summary>
        protected static Dictionary<string, KeyValuePair<string, object>> _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue = new Dictionary<string, KeyValuePair<string, object>>();

        /// <summary>
        /// The platform's invalid path characters plus the wildcards ? and *, so an expanded path
        /// containing a wildcard is rejected.
        /// </summary>
        private static readonly char[] InvalidPathCharactersWithQuestionMarkAndAsterisk = new List<char>(Path.GetInvalidPathChars()) { '?', '*' }.ToArray();

        /// <summary>
        /// Null or empty paths are returned unchanged. On failure it rethrows when no message is
        /// given; otherwise it shows the message with the error and returns null.
        /// </summary>
        public string ReplaceEnvironmentPlaceHoldersInPath(string path, bool rootPathIfNotRooted, string showThisErrorMessageInsteadOfThrowingExceptions = null)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            try
            {
                return ReplacePlaceHoldersAndGetFullPathStatic(VariableSubstitutor.Environment, path, rootPathIfNotRooted);
            }
            catch (Exception ex)
            {
                if (showThisErrorMessageInsteadOfThrowingExceptions == null)
                {
                    throw;
                }
                System.Windows.Forms.MessageBox.Show("Environment Path Configuration Error " + showThisErrorMessageInsteadOfThrowingExceptions + Environment.NewLine + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Substitutes placeholders, rejects results containing invalid or wildcard characters, and
        /// optionally roots relative results at AppDir. Null returns null, and whitespace-only text
        /// is returned unchanged.
        /// </summary>
        private static string ReplacePlaceHoldersAndGetFullPathStatic(VariableSubstitutor varSubstitutor, string pathToResolve, bool rootPathIfNotRooted)
        {
            if (pathToResolve == null)
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(pathToResolve))
            {
                return pathToResolve;
            }
            string expandedPath = varSubstitutor.Replace(pathToResolve);
            if (expandedPath.IndexOfAny(InvalidPathCharactersWithQuestionMarkAndAsterisk) > -1)
            {
                // Both the original and the expanded text are put into the exception so the
                // failing substitution can be traced.
                throw new EnvironmentVariablePathExpansionException("expanded path contains invalid characters", pathToResolve, expandedPath);
            }
            if (rootPathIfNotRooted && !Path.IsPathRooted(expandedPath))
            {
                try
                {
                    // Example: with AppDir "C:\App", the expanded path "..\Data" becomes "C:\Data"
                    // after GetFullPath normalises the combined path.
                    expandedPath = Path.GetFullPath(Path.Combine(ConfigBase.ApplicationSettings.AppDir, expandedPath));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("An error occurred resolving full path " + pathToResolve + " # " + expandedPath + " # " + ex.Message);
                    if (!string.IsNullOrEmpty(pathToResolve))
                    {
                        // pathToResolve is known to be non-blank at this point, so a failure to
                        // resolve the full path is rethrown as an expansion error.
                        throw new EnvironmentVariablePathExpansionException("resolving full path for expanded path failed", pathToResolve, expandedPath, ex);
                    }
                }
            }
            return expandedPath;
        }

        /// <summary>
        /// Both out values are false for a null member. A member carrying both attributes is
        /// reported in a message box only in internal builds; it is otherwise treated as full-path
        /// because callers pass the full-path flag on.
        /// </summary>
        private static void ExtractExpandVariableInfos(MemberInfo memberInfo, out bool expandPathVariablesToFullPathAttributeDefined, out bool expandPathVariablesAttributeDefined)
        {
            expandPathVariablesAttributeDefined = false;
            expandPathVariablesToFullPathAttributeDefined = false;
            if (memberInfo == null)
            {
                return;
            }
            expandPathVariablesToFullPathAttributeDefined = memberInfo.IsDefined(typeof(ExpandPathVariablesToFullPathAttribute), false);
            expandPathVariablesAttributeDefined = memberInfo.IsDefined(typeof(ExpandPathVariablesAttribute), false);
            if (expandPathVariablesToFullPathAttributeDefined && expandPathVariablesAttributeDefined && IsInternalBuild)
            {
                System.Windows.MessageBox.Show("Only one expand path variables attribute for field/property is allowed " + memberInfo.Name + " " + memberInfo.DeclaringType?.ToString());
            }
        }
    }
}
