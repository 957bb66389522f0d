/*
 * Settings files are read into an ApplicationSettingsProviderBase. The default XmlSerializer is
 * tried first, then one serializer per root alias, or a reflection-based reader instead.
 * LoadOrUpdateApplicationSettings deserializes the file into a separate instance and scans the raw
 * XML for the top-level element names actually present. It then copies only those members onto the
 * live settings object, so settings missing from the file keep their current values. Each copied
 * value is recorded with the file name in the shared source/value map under its lock. Afterwards
 * the command line is applied again, so it overrides file values. QueryValue gives name-based
 * get/set access to the same members.
 */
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
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DentalConfig
{
    public partial class ApplicationSettingsProviderBase
    {
        /// <summary>
        /// Tries the default serializer only, because no aliases are given.
        /// </summary>
        public ApplicationSettingsProviderBase Deserialize(FileStream f)
        {
            return Deserialize(f, null, true, null);
        }

        public ApplicationSettingsProviderBase Deserialize(FileStream f, System.Collections.Generic.ISet<string> aliases, bool? tryDeserializeDefault = null, bool? loadApplicationSettingsProviderWithoutXmlSerializer = null)
        {
            return DeserializeCore(this.GetType(), f, aliases, tryDeserializeDefault, loadApplicationSettingsProviderWithoutXmlSerializer);
        }

        /// <summary>
        /// With the reflection-based mode the result comes straight from that reader, and its
        /// errors propagate. Otherwise each attempt's errors are collected, and an
        /// AggregateException with all of them is thrown when no attempt succeeds.
        /// </summary>
        protected static ApplicationSettingsProviderBase DeserializeCore(Type settingsType, FileStream stream, ISet<string> aliases, bool? tryDeserializeDefault = null, bool? loadApplicationSettingsProviderWithoutXmlSerializer = null)
        {
            if (loadApplicationSettingsProviderWithoutXmlSerializer ?? false)
            {
                return XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(settingsType, stream, aliases, tryDeserializeDefault, null) as ApplicationSettingsProviderBase;
            }

            var errors = new List<Exception>();

            {
                // The default serializer is tried when tryDeserializeDefault is true, or when it
                // is null and there are no aliases.
                var result = (tryDeserializeDefault ?? (aliases == null || aliases.Count == 0)) ? TryDeserializeDefault(settingsType, stream) : new OpResult<ApplicationSettingsProviderBase>();
                if (result.Success)
                {
                    return result.Result;
                }
                if (result.Errors != null)
                {
                    errors.AddRange(result.Errors);
                }
            }

            if (aliases != null)
            {
                foreach (var alias in aliases)
                {
                    // Rewinds before each alias attempt, because the default attempt or a previous
                    // alias may have consumed the stream.
                    stream.Seek(0, SeekOrigin.Begin);
                    var result = TryDeserializeWithAlias(settingsType, stream, alias);
                    if (result.Success)
                    {
                        return result.Result;
                    }
                    Exception exception = null;
                    if (result.Errors != null)
                    {
                        // Each failing alias adds one exception named after the alias, wrapping
                        // that attempt's errors when there are any.
                        exception = new AggregateException(alias + " failed", result.Errors);
                    }
                    else
                    {
                        exception = new Exception(alias + " failed");
                    }
                    errors.Add(exception);
                }
            }

            throw new AggregateException("failed to deserialize", errors);
        }

        /// <summary>
        /// Never throws: success or the caught exception is returned in the OpResult.
        /// </summary>
        private static OpResult<ApplicationSettingsProviderBase> TryDeserializeDefault(Type settingsType, FileStream stream)
        {
            var result = new OpResult<ApplicationSettingsProviderBase>();
            try
            {
                var serializer = ConfigBase.GetXmlSerializer(settingsType);
                result.Result = (ApplicationSettingsProviderBase)serializer.Deserialize(stream);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Errors = new List<Exception> { ex };
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Same as TryDeserializeDefault but with a serializer built for the given root alias.
        /// </summary>
        private static OpResult<ApplicationSettingsProviderBase> TryDeserializeWithAlias(Type settingsType, FileStream stream, string alias)
        {
            var result = new OpResult<ApplicationSettingsProviderBase>();
            try
            {
                var serializer = ConfigBase.GetXmlSerializer(settingsType, null, alias);
                result.Result = (ApplicationSettingsProviderBase)serializer.Deserialize(stream);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Errors = new List<Exception> { ex };
                result.Success = false;
            }
            return result;
        }

        /// <summary>
        /// Builds the serializer and runs it once on an empty document so its setup cost is paid
        /// early. Example: alias "Cfg" deserializes "&lt;Cfg&gt;&lt;/Cfg&gt;"; without an alias the
        /// type name is used as the root. Failures are reported, never thrown.
        /// </summary>
        public static void PreloadAssemblyAndPrefetchXMLDeserializationDependencies(Type settingsType, string aliasOrNull)
        {
            try
            {
                var serializer = ConfigBase.GetXmlSerializer(settingsType, null, aliasOrNull);

                string rootNodeNameIfAliasGiven = (!string.IsNullOrWhiteSpace(aliasOrNull))
                    ? aliasOrNull :
                    settingsType.Name;
                using (StringReader stringReader = new StringReader("<" + rootNodeNameIfAliasGiven + "></" + rootNodeNameIfAliasGiven + ">"))
                {
                    serializer.Deserialize(stringReader);
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("PreloadAssemblyAndPrefetchXMLDeserializationDependencies crash for type: " + settingsType?.ToString() + " with alias " + aliasOrNull, ex));
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it without holding the
        /// lock or seeing later changes.
        /// </summary>
        public static Dictionary<string, KeyValuePair<string, object>> GetLoadedOrUpdatedApplicationSettingValuesToSourceAndValue()
        {
            lock (_LoadedOrUpdatedApplicationSettingValuesToSourceAndValue)
            {
                return new Dictionary<string, KeyValuePair<string, object>>(_LoadedOrUpdatedApplicationSettingValuesToSourceAndValue);
            }
        }
        /// <summary>
        /// Same snapshot as above, keeping only the values and dropping the source names.
        /// </summary>
        public static Dictionary<string, object> GetLoadedOrUpdatedApplicationSettingValues()
        {
            lock (_LoadedOrUpdatedApplicationSettingValuesToSourceAndValue)
            {
                var result = new Dictionary<string, object>();
                foreach (var name in _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue.Keys)
                {
                    result[name] = _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue[name].Value;
                }
                return result;
            }
        }

        /// <summary>
        /// Loads the given xml settings file and copies every setting found in it onto MyApplicationSettings,
        /// afterwards the command line is applied again
        /// </summary>
        public static void LoadOrUpdateApplicationSettings(string xmlFile, ApplicationSettingsProviderBase MyApplicationSettings, string defaultNameSpace = null, HashSet<string> ignoreSettings = null, ISet<string> rootAliases = null, bool tryDeserializeDefault = true, bool? loadApplicationSettingsProviderWithoutXmlSerializer = null)
        {
            // A missing or blank file name is silently ignored, so optional config files need no
            // existence check by the caller.
            if (string.IsNullOrWhiteSpace(xmlFile)) return;
            if (!File.Exists(xmlFile)) return;

            // UserSettingsFileName throws when unset, so the private field is checked first. Only
            // the user settings file gets the ThemeFile remapping and the user-settings ignore
            // attribute below.
            bool isUserSettingsFile = !string.IsNullOrWhiteSpace(MyApplicationSettings._UserSettingsFileName)
                && string.Equals(xmlFile, ConfigBase.ApplicationSettings.UserSettingsFileFullName, StringComparison.InvariantCultureIgnoreCase);
            string themeXmlKeyword = ConfigBase.ApplicationSettings.ThemeFile_UserPreferenceXmlKeyword;
            if (rootAliases == null)
            {
                rootAliases = new HashSet<string>();
            }
            string sourceName = Path.GetFileName(xmlFile);

            using (BenchmarkToken bt1 = new BenchmarkToken("LoadOrUpdateApplicationSettings(File:" + xmlFile + ", LoadApplicationSettingsProviderWithoutXmlSerializer:" + (loadApplicationSettingsProviderWithoutXmlSerializer ?? false).ToString() + ")"))
            {
                // FileShare.ReadWrite allows reading while another process still has the file open
                // for writing.
                using (FileStream fs = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        ApplicationSettingsProviderBase loadedSettings = null;
                        if (!(loadApplicationSettingsProviderWithoutXmlSerializer ?? false))
                        {
                            loadedSettings = MyApplicationSettings.Deserialize(fs, rootAliases, tryDeserializeDefault, false);
                        }
                        else
                        {
                            try
                            {
                                loadedSettings = MyApplicationSettings.Deserialize(fs, rootAliases, tryDeserializeDefault, loadApplicationSettingsProviderWithoutXmlSerializer);
                            }
                            catch (Exception ex)
                            {
                                ErrorReporting.HandleException(new Exception("LoadOrUpdateApplicationSettings crashed in mode LoadApplicationSettingsProviderWithoutXmlSerializer for Type=" + MyApplicationSettings.GetType().ToString(), ex), true);
                                Trace.WriteLine("LoadOrUpdateApplicationSettings crashed in mode LoadApplicationSettingsProviderWithoutXmlSerializer, so trying again without LoadApplicationSettingsProviderWithoutXmlSerializer on the same file:" + xmlFile);
                                // In reflection mode a failure is reported, and the same file is
                                // read again with the XmlSerializer after rewinding.
                                loadApplicationSettingsProviderWithoutXmlSerializer = false;
                                fs.Seek(0, SeekOrigin.Begin);
                                loadedSettings = MyApplicationSettings.Deserialize(fs, rootAliases, tryDeserializeDefault, false);
                            }
                        }
                        fs.Seek(0, SeekOrigin.Begin);

                        // The lock covers the whole scan and copy so the shared map gets a
                        // consistent set of entries from this file.
                        lock (_LoadedOrUpdatedApplicationSettingValuesToSourceAndValue)
                        {
                            using (XmlTextReader reader = new XmlTextReader(fs))
                            {
                                // A null XmlResolver stops the reader from fetching external
                                // entities or DTDs.
                                reader.XmlResolver = null;
                                Type settingsType = MyApplicationSettings.GetType();
                                string rootName = settingsType.Name;
                                rootAliases.Add(rootName);
                                List<string> settingNames = new List<string>();
                                bool rootFound = false;
                                int depth = -1;

                                while (reader.Read())
                                {
                                    switch (reader.NodeType)
                                    {
                                        case XmlNodeType.Element:
                                            if (depth < 0)
                                            {
                                                if (rootAliases.Contains(reader.Name))
                                                {
                                                    depth = 0;
                                                    rootFound = true;
                                                }
                                            }
                                            else
                                            {
                                                depth++;
                                                if (depth == 1)
                                                {
                                                    string elementName = reader.Name;
                                                    // In the user settings file a plain ThemeFile
                                                    // element is read as the theme preference, so it
                                                    // sets ThemeFile only through the existence check
                                                    // below.
                                                    if (isUserSettingsFile && elementName == "ThemeFile")
                                                    {
                                                        elementName = themeXmlKeyword;
                                                    }
                                                    if ("EnvironmentVariableDefaults" == elementName)
                                                    {
                                                        settingNames.Insert(0, elementName);
                                                    }
                                                    else if (themeXmlKeyword == elementName)
                                                    {
                                                        if (reader.IsEmptyElement)
                                                        {
                                                            depth--;
                                                            break;
                                                        }
                                                        if (!ConfigBase.ApplicationSettings.ThemeIsChoosable || !reader.Read() || reader.NodeType != XmlNodeType.Text)
                                                        {
                                                            if (reader.NodeType == XmlNodeType.EndElement)
                                                            {
                                                                depth--;
                                                            }
                                                            break;
                                                        }
                                                        string themeValue = reader.Value;
                                                        if (string.IsNullOrWhiteSpace(themeValue))
                                                        {
                                                            break;
                                                        }
                                                        // The preference is stored and recorded even when
                                                        // the theme file turns out to be missing; only
                                                        // ThemeFile itself depends on the file existing.
                                                        MyApplicationSettings.ThemeFile_UserPreference = themeValue;
                                                        _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue["ThemeFile_UserPreference"] = new KeyValuePair<string, object>(sourceName, themeValue);
                                                        Trace.WriteLine("User-Settings loaded ThemeFile_UserPreference(" + themeValue + ") could not be found and is ignored in " + xmlFile + " from XMLTag=" + themeXmlKeyword);
                                                        bool themeFileExists = false;
                                                        try
                                                        {
                                                            string themePath = Path.Combine(ConfigBase.ApplicationSettings.ThemeDir, themeValue);
                                                            // Example: preference "Dark" with ThemeDir
                                                            // "...\Theme" is looked up as "...\Theme\Dark.xaml";
                                                            // a value that already ends in ".xaml" is used as
                                                            // given.
                                                            if (!themePath.ToLowerInvariant().EndsWith(".xaml"))
                                                            {
                                                                themePath = themePath + ".xaml";
                                                            }
                                                            themeFileExists = File.Exists(themePath);
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                        // A path error counts as a missing file, so
                                                        // ThemeFile is left unchanged.
                                                        if (themeFileExists)
                                                        {
                                                            if (MyApplicationSettings.ThemeFile != themeValue)
                                                            {
                                                                Trace.WriteLine("User-Settings accepts ThemeFile setting because file exists (" + themeValue + ") from " + xmlFile + " from XMLTag=" + themeXmlKeyword);
                                                                MyApplicationSettings.ThemeFile = themeValue;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Trace.WriteLine("User-Settings ignores ThemeFile setting because file is missing (" + themeValue + ") from " + xmlFile + " from XMLTag=" + themeXmlKeyword);
                                                        }
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        settingNames.Add(elementName);
                                                    }
                                                }
                                                if (reader.IsEmptyElement)
                                                {
                                                    depth--;
                                                }
                                            }
                                            break;
                                        case XmlNodeType.EndElement:
                                            if (depth >= 0)
                                            {
                                                depth--;
                                            }
                                            break;
                                    }
                                }

                                // A file without a matching root element is rejected, and the
                                // outer catch wraps this as an invalid-format error.
                                if (!rootFound)
                                {
                                    throw new Exception("Xml-ApplicationSettingsTag <" + rootName + "> not found!");
                                }

                                var memberInfos = XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.GetMemberInfosByNameForXmlDeserializationPurposes(loadedSettings.GetType(), true);
                                string errors = "";
                                foreach (string settingName in settingNames)
                                {
                                    // Names in ignoreSettings are skipped without being reported
                                    // as unknown.
                                    if (ignoreSettings != null && ignoreSettings.Contains(settingName)) continue;

                                    bool isKnown = false;
                                    MemberInfo mi;
                                    if (memberInfos != null && memberInfos.TryGetValue(settingName, out mi))
                                    {
                                        // Ignored members are skipped without an error. In the
                                        // user settings file, members marked for the user-settings
                                        // exclusion are skipped as well.
                                        if (mi.GetCustomAttribute(typeof(ApplicationSettingIgnoredInXml), false) != null
                                            || mi.GetCustomAttribute(typeof(ApplicationSettingIgnored), false) != null
                                            || (isUserSettingsFile && mi.GetCustomAttribute(typeof(ApplicationSettingIgnoredInUserSettingsXml), false) != null))
                                        {
                                            continue;
                                        }
                                        isKnown = true;
                                        try
                                        {
                                            bool mustExpandFullPath;
                                            bool mustExpandPath;
                                            ExtractExpandVariableInfos(mi, out mustExpandFullPath, out mustExpandPath);
                                            if (mi is PropertyInfo)
                                            {
                                                // The value is taken from the freshly deserialized
                                                // instance and set on the live one by name; both are
                                                // of the same type.
                                                PropertyInfo loadedProperty = loadedSettings.GetType().GetProperty(mi.Name);
                                                object loadedValue = loadedProperty.GetValue(loadedSettings, null);
                                                // Only string members are expanded; other types are
                                                // copied as deserialized.
                                                if ((mustExpandFullPath || mustExpandPath) && loadedProperty.PropertyType == typeof(string))
                                                {
                                                    try
                                                    {
                                                        loadedValue = ReplacePlaceHoldersAndGetFullPathStatic(VariableSubstitutor.Environment, (string)loadedValue, mustExpandFullPath);
                                                    }
                                                    catch (EnvironmentVariablePathExpansionException ex)
                                                    {
                                                        throw new ApplicationSettingsPropertyExpandException(settingsType, mi.Name, ex);
                                                    }
                                                }
                                                PropertyInfo targetProperty = MyApplicationSettings.GetType().GetProperty(mi.Name);
                                                // A read-only property is still counted as known, so
                                                // it is skipped silently instead of being listed as
                                                // an error.
                                                if (targetProperty.CanWrite)
                                                {
                                                    targetProperty.SetValue(MyApplicationSettings, loadedValue, null);
                                                    // As with the command line, names containing "passw"
                                                    // or "usern" are applied but not recorded in the
                                                    // shared map.
                                                    if (!settingName.ToLowerInvariant().Contains("passw") && !settingName.ToLowerInvariant().Contains("usern"))
                                                        _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue[mi.Name] = new KeyValuePair<string, object>(sourceName, loadedValue);
                                                }
                                            }
                                            else if (mi is FieldInfo)
                                            {
                                                FieldInfo loadedField = loadedSettings.GetType().GetField(mi.Name);
                                                object loadedValue = loadedField.GetValue(loadedSettings);
                                                if ((mustExpandFullPath || mustExpandPath) && loadedField.FieldType == typeof(string))
                                                {
                                                    try
                                                    {
                                                        loadedValue = ReplacePlaceHoldersAndGetFullPathStatic(VariableSubstitutor.Environment, (string)loadedValue, mustExpandFullPath);
                                                    }
                                                    catch (EnvironmentVariablePathExpansionException ex)
                                                    {
                                                        throw new ApplicationSettingsPropertyExpandException(settingsType, mi.Name, ex);
                                                    }
                                                }
                                                MyApplicationSettings.GetType().GetField(mi.Name).SetValue(MyApplicationSettings, loadedValue);
                                                if (!settingName.ToLowerInvariant().Contains("passw") && !settingName.ToLowerInvariant().Contains("usern"))
                                                    _LoadedOrUpdatedApplicationSettingValuesToSourceAndValue[mi.Name] = new KeyValuePair<string, object>(sourceName, loadedValue);
                                            }
                                        }
                                        catch (ApplicationSettingsPropertyExpandException)
                                        {
                                            throw;
                                        }
                                        catch (Exception ex)
                                        {
                                            // Errors are collected so one bad setting does not
                                            // stop the others; expansion errors above abort the
                                            // whole load instead.
                                            errors = errors + "Invalid parameter \"" + mi.Name + "\" Error:" + ex.ToString() + Environment.NewLine;
                                        }
                                    }

                                    if (!isKnown)
                                    {
                                        errors = errors + "Unknown parameter \"" + settingName + "\"" + Environment.NewLine;
                                    }
                                    else if ("EnvironmentVariableDefaults" == settingName && MyApplicationSettings.EnvironmentVariableDefaults != null && MyApplicationSettings.EnvironmentVariableDefaults.Length != 0)
                                    {
                                        foreach (EnvironmentVariableDefault variableDefault in MyApplicationSettings.EnvironmentVariableDefaults)
                                        {
                                            try
                                            {
                                                // Only variables that are not already set get the
                                                // default, so real environment values take priority.
                                                if (Environment.GetEnvironmentVariable(variableDefault.Key) == null)
                                                {
                                                    Environment.SetEnvironmentVariable(variableDefault.Key, variableDefault.Value);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                System.Windows.MessageBox.Show("Error setting environment variable:" + variableDefault.Value + " to " + variableDefault.Key);
                                            }
                                        }
                                    }
                                }

                                // The collected problems are shown only when
                                // ShowUnknownApplicationSettings is on (set by the
                                // /ShowUnknownApplicationSettings switch); otherwise they are
                                // dropped.
                                if (errors != null && errors.Length > 0 && MyApplicationSettings.ShowUnknownApplicationSettings)
                                {
                                    SolverenMessageBox.Show("The following errors occurred during loading a configuration file:\"" + xmlFile + "\"" + Environment.NewLine + Environment.NewLine + errors);
                                }
                            }
                        }

                        // Applying the command line again makes its values win over the file just
                        // loaded; it also re-applies forced release values.
                        ApplyCommandLineToApplicationSettings(MyApplicationSettings);
                    }
                    catch (Exception ex)
                    {
                        // Every failure during loading, including expansion errors, reaches the
                        // caller wrapped in this exception with the file name.
                        throw new Exception("Config file " + xmlFile + " has invalid format: " + ex, ex);
                    }
                }
            }

            // These error-reporting values are re-read after the load, outside the try, so
            // settings from the file take effect here.
            ErrorReporting.IsEnabled = MyApplicationSettings.ErrorReportingEnabled;
            ErrorReporting.ReportURL = MyApplicationSettings.ErrorReportingURL;
            ErrorReporting.ErrorEmail = MyApplicationSettings.ErrorEmail;
            ErrorReporting.OnlyHandleExceptionsButDontShowWindow = MyApplicationSettings.ErrorReportingOnlyHandleExceptionsButDontShowWindow;
            if (!string.IsNullOrWhiteSpace(MyApplicationSettings.LogFileName)
                && !string.Equals(ErrorReporting.LogFileName, MyApplicationSettings.LogFileName, StringComparison.InvariantCultureIgnoreCase))
            {
                ErrorReporting.LogFileName = MyApplicationSettings.LogFileName;
            }
        }

        /// <summary>
        /// Returns null when no member of that name exists or reading it fails.
        /// </summary>
        public Type GetValueType(string memberName)
        {
            Type valueType;
            QueryValue(memberName, out valueType, false, null);
            return valueType;
        }

        public object GetValue(string memberName, Type preferredObjectType = null)
        {
            Type valueType;
            return QueryValue(memberName, out valueType, false, null, preferredObjectType);
        }

        /// <summary>
        /// Sets the value and returns the previous one
        /// </summary>
        public object SetValue(string memberName, object newValue)
        {
            Type valueType;
            return QueryValue(memberName, out valueType, true, newValue);
        }

        public static object ConvertChangeTypeAllowNullable(object originalValue, Type TargetType)
        {
            return DentalConfig.Utils.Utils.ConvertChangeTypeAllowNullable(originalValue, TargetType);
        }

        /// <summary>
        /// Looks the name up in both member maps that the reflection lookup returns (for the
        /// arguments true and false). The member from the second map is preferred unless
        /// preferredObjectType, or the new value's type when setting, matches only the first map's
        /// member type. Returns the value before any write. Lookup and write failures are swallowed
        /// and give null.
        /// </summary>
        private object QueryValue(string memberName, out Type TypeIfExists, bool overwrite, object newValue, Type preferredObjectType = null)
        {
            TypeIfExists = null;
            if (memberName == null || memberName == "")
            {
                return null;
            }
            ApplicationSettingsProviderBase ap = this;
            var memberInfosXml = XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.GetMemberInfosByNameForXmlDeserializationPurposes(ap.GetType(), true);
            var memberInfosAll = XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.GetMemberInfosByNameForXmlDeserializationPurposes(ap.GetType(), false);
            if (memberInfosXml != null)
            {
                MemberInfo mi;
                bool foundInXml = memberInfosXml.TryGetValue(memberName, out mi) && mi != null;
                MemberInfo miAll;
                bool foundInAll = memberInfosAll.TryGetValue(memberName, out miAll) && miAll != null;
                // A name found only in the second map still resolves.
                if (mi == null && miAll != null)
                {
                    mi = miAll;
                }
                if (foundInXml && foundInAll && mi != miAll)
                {
                    if (preferredObjectType == null && overwrite && newValue != null)
                    {
                        preferredObjectType = newValue.GetType();
                    }
                    Type typeAll = ReflectionHelper.GetMemberInfoTypeOfPropertyOrField(miAll);
                    Type typeXml = ReflectionHelper.GetMemberInfoTypeOfPropertyOrField(mi);
                    // Example: if the first map's member is a string and the second's an int,
                    // setting the string "5" keeps the string member, while reading with no
                    // preferred type uses the int member.
                    if (preferredObjectType == null || (preferredObjectType == typeAll && preferredObjectType != typeXml))
                    {
                        mi = miAll;
                    }
                }
                if (mi != null)
                {
                    try
                    {
                        if (mi is PropertyInfo)
                        {
                            // The member is looked up again on the runtime type by name, so a
                            // property found in the maps must also be a public property of this
                            // type.
                            PropertyInfo pi = ap.GetType().GetProperty(mi.Name);
                            TypeIfExists = pi.PropertyType;
                            object oldValue = pi.GetValue(ap, null);
                            if (overwrite)
                            {
                                if (newValue != null && TypeIfExists != newValue.GetType())
                                {
                                    // Conversion goes through
                                    // Utils.ConvertChangeTypeAllowNullable, so for example an int
                                    // can be stored into a double? member.
                                    newValue = ConvertChangeTypeAllowNullable(newValue, TypeIfExists);
                                }
                                pi.SetValue(ap, newValue, null);
                            }
                            return oldValue;
                        }
                        if (mi is FieldInfo)
                        {
                            FieldInfo fi = ap.GetType().GetField(mi.Name);
                            TypeIfExists = fi.FieldType;
                            object oldValue = fi.GetValue(ap);
                            if (overwrite)
                            {
                                if (newValue != null && TypeIfExists != newValue.GetType())
                                {
                                    newValue = ConvertChangeTypeAllowNullable(newValue, TypeIfExists);
                                }
                                fi.SetValue(ap, newValue);
                            }
                            return oldValue;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Used for compatibility reasons with settings control
        /// </summary>
        public bool ShowEmptyWindowToPreventUIFreeze = false;

        public double ShowHelperToPreventUIFreezeDelaySeconds = 2.0;

        public bool ShowWelcomeBackToPreventUIFreeze = true;

        public bool PreloadIconsOnStart = false;

        public bool PreloadIconsInBackground = true;

        public bool IconLoadBenchmark = false;

        public bool TouchScreenAutoShowKeyboard = false;

        public bool TouchScreenAutoShowKeyboardUseITipInvocation = true;

        public bool TouchScreenAutoShowKeyboardDebugAlways = false;

        /// <summary>
        /// Copied to HourGlassHolder each time ApplyCommandLineToApplicationSettings runs, together
        /// with the two offsets below.
        /// </summary>
        public bool TouchScreenHourglassHandling = true;

        public bool TouchScreenHourglassHandlingAlsoForBackground = true;

        public int TouchScreenHourglassHandlingOffsetX = 5;
        public int TouchScreenHourglassHandlingOffsetY = 5;

        public bool GroupSelectorLightMode = false;

        public bool LoadMeshDialogShowEOFFByDefault = true;
        public bool ShowSetColor = true;

        public bool ShowToothLibraryVerticalClassicMode = false;

        public bool FavoritesHelperOutputDebugInfo = false;

        /// <summary>
        /// When true, RunPrefetchAppDirFolderStructureToWindowsCache returns early while a debugger
        /// is attached.
        /// </summary>
        public bool DisablePreloadInBackgroundWhenDebuggerIsAttached = true;
    }
}
