/*
 * Holds one render effect's named parameters, grouped by value type, and loads and saves them as
 * XML. It also merges one set into another by parameter short name. Load deserializes a file and,
 * when the file names an include file, loads that file first through Load itself and then layers
 * the outer file's values over it with OverrideSettingsFrom. The merge needs every parameter list
 * to be non-null, which is why both constructors run Initialize. RemoveInternalParameters strips a
 * fixed set of parameter names by replacing the lists rather than editing them in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using DentalConfig.RenderEffectSettings.Parameters;
using welnodor;

namespace DentalConfig.RenderEffectSettings
{
    [Serializable]
    [GenerateXmlSerializerInclude]
    public class RenderEffectSettings
    {
        /// <summary>
        /// OverrideSettingsFrom copies this name only when asked to or, by default, when the source
        /// name is non-empty.
        /// </summary>
        [XmlAttribute]
        public string RenderEffectName { get; set; }

        [XmlElement("ColorParameter")]
        public List<ColorParameter> ColorParameters { get; set; }

        [XmlElement("DoubleParameter")]
        public List<DoubleParameter> DoubleParameters { get; set; }

        [XmlElement("IntParameter")]
        public List<IntParameter> IntParameters { get; set; }

        [XmlElement("TextParameter")]
        public List<TextParameter> TextParameters { get; set; }

        [XmlElement("Vec3Parameter")]
        public List<Vec3Parameter> Vec3Parameters { get; set; }

        [XmlElement("Vec4Parameter")]
        public List<Vec4Parameter> Vec4Parameters { get; set; }

        [XmlElement("ColorListParameter")]
        public List<ColorListParameter> ColorListParameters { get; set; }

        [XmlElement("DoubleListParameter")]
        public List<DoubleListParameter> DoubleListParameters { get; set; }

        /// <summary>
        /// Path of another settings file, relative to the directory of the file that names it; Load
        /// merges it underneath this file's own parameters.
        /// </summary>
        [XmlAttribute]
        public string IncludeFile { get; set; }

        /// <summary>
        /// Not written to XML; Load sets it to the path it was called with, and it stays the outer
        /// file's path even when an include was merged in.
        /// </summary>
        [XmlIgnore]
        public string InternalFileName;

        public RenderEffectSettings()
        {
            // Every list starts non-null, so the merge helper, which throws on a null list, can be
            // called on any new instance.
            Initialize();
        }

        public RenderEffectSettings(string renderEffectName)
            : this()
        {
            RenderEffectName = renderEffectName;
        }

        /// <summary>
        /// Only fills lists that are still null, so calling it again keeps existing parameters.
        /// </summary>
        public void Initialize()
        {
            if (ColorParameters == null)
                ColorParameters = new List<ColorParameter>();

            if (DoubleParameters == null)
                DoubleParameters = new List<DoubleParameter>();

            if (IntParameters == null)
                IntParameters = new List<IntParameter>();

            if (TextParameters == null)
                TextParameters = new List<TextParameter>();

            if (Vec3Parameters == null)
                Vec3Parameters = new List<Vec3Parameter>();

            if (Vec4Parameters == null)
                Vec4Parameters = new List<Vec4Parameter>();

            if (ColorListParameters == null)
                ColorListParameters = new List<ColorListParameter>();

            if(DoubleListParameters == null)
                DoubleListParameters = new List<DoubleListParameter>();
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            Initialize();
        }

        /// <summary>
        /// Returns null when the name is null or empty, the file does not exist or it cannot be
        /// deserialized; a missing or unloadable include throws instead, because those checks lie
        /// outside the try blocks.
        /// </summary>
        public static RenderEffectSettings Load(String fileName)
        {
            RenderEffectSettings re = null;
            try
            {
                if (fileName == null || fileName == "" || !System.IO.File.Exists(fileName))
                    return null;

                var xmlSerializer = ConfigBase.GetXmlSerializer(typeof(DentalConfig.RenderEffectSettings.RenderEffectSettings));
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    try
                    {
                        re = (DentalConfig.RenderEffectSettings.RenderEffectSettings)xmlSerializer.Deserialize(stream);
                        re.InternalFileName = fileName;
                    }
                    catch (Exception)
                    {
                        ;
                    }
                }
            }
            catch(Exception)
            {
                ;
            }
            
            // Example: loading "effects/a.xml" with IncludeFile "base.xml" resolves base.xml in
            // the full directory of a.xml and loads it recursively, so chained includes resolve
            // too. It then copies a.xml's parameters onto it and adds any it lacks, because
            // onlyExistingSettings is false.
            if (re != null && !string.IsNullOrEmpty(re.IncludeFile))
            {
                var fullIncludePath = System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName)), re.IncludeFile);

                if (!System.IO.File.Exists(fullIncludePath))
                    throw new Exception($"Missing render effect include file: {fullIncludePath}");
                
                var included = Load(fullIncludePath);
                if(included == null)
                    throw new Exception($"Failed to load included rendereffect file: {fullIncludePath}");

                // Passing null for the name flag lets the outer file's effect name replace the
                // included one only when the outer name is non-empty.
                included.OverrideSettingsFrom(re, null, false);
                re = included;
                re.InternalFileName = fileName;
            }

            return re;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file; the object is written as it stands, so after
        /// a Load that merged an include the output holds the merged parameter lists.
        /// </summary>
        public static void Save(RenderEffectSettings settings, String fileName)
        {
            XmlSerializer xmlSerializer = ConfigBase.GetXmlSerializer(typeof(DentalConfig.RenderEffectSettings.RenderEffectSettings));
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
            {
                xmlSerializer.Serialize(stream, settings);
            }
        }

        /// <summary>
        /// For each source parameter, the first target with the same ShortName (ordinal string
        /// comparison) takes its value through SetValueFrom; an unmatched source is cloned and
        /// appended unless onlyExistingSettings is set. Example: target {gloss=0.5}, source
        /// {gloss=0.8, alpha=1} gives gloss 0.8 plus a clone of alpha; with onlyExistingSettings
        /// true, alpha is skipped; with the filter {"alpha"}, gloss stays 0.5.
        /// </summary>
        private static void OverrideSettingsFromOnList<T>(List<T> parameterListTarget,
            List<T> parameterListSource,
            bool onlyExistingSettings, 
            HashSet<string> onlyOverwriteTheseSettingsOrNull = null)
            where T : Parameters.AGenericParameterBase
        {
            if (parameterListSource == null)
                throw new NullReferenceException("parameterListSource");
            
            if (parameterListTarget == null)
                throw new NullReferenceException("parameterListTarget");

            foreach (var paramSource in parameterListSource)
            {
                // A non-null filter restricts the merge to the listed short names; null lets every
                // source parameter through.
                if (onlyOverwriteTheseSettingsOrNull != null &&
                        !onlyOverwriteTheseSettingsOrNull.Contains(paramSource.ShortName))
                    continue;

                        bool sourceHasBeenCloned = false;
                foreach (var paramTarget in parameterListTarget)
                {
                    if (paramTarget.ShortName == paramSource.ShortName)
                    {
                        paramTarget.SetValueFrom(paramSource);
                        sourceHasBeenCloned = true;
                        break;
                    }
                }
                if(!sourceHasBeenCloned && !onlyExistingSettings)
                    parameterListTarget.Add(paramSource.Clone() as T);
            }
        }

        public void OverrideSettingsFrom(RenderEffectSettings se, bool? overwriteRenderEffectName, bool onlyExistingSettings, HashSet<string> onlyOverwriteTheseSettingsOrNull = null)
        {
            // Casting to object forces a reference comparison, so merging an instance into itself
            // returns at once.
            if (se == null || (object)this == (object)se)
                return;

            // A null flag falls back to whether the source has a non-empty name; true or false
            // forces copying or keeping the name.
            if (overwriteRenderEffectName.GetValueOrDefault(!string.IsNullOrEmpty(se.RenderEffectName)))
                this.RenderEffectName = se.RenderEffectName;

            // Each parameter kind is merged on its own, so a ShortName only matches within its own
            // list.
            OverrideSettingsFromOnList<DentalConfig.RenderEffectSettings.Parameters.ColorParameter>(ColorParameters, se.ColorParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList<DentalConfig.RenderEffectSettings.Parameters.DoubleParameter>(DoubleParameters, se.DoubleParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList<DentalConfig.RenderEffectSettings.Parameters.IntParameter>(IntParameters, se.IntParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList<DentalConfig.RenderEffectSettings.Parameters.TextParameter>(TextParameters, se.TextParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList<DentalConfig.RenderEffectSettings.Parameters.Vec3Parameter>(Vec3Parameters, se.Vec3Parameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList<DentalConfig.RenderEffectSettings.Parameters.Vec4Parameter>(Vec4Parameters, se.Vec4Parameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList<DentalConfig.RenderEffectSettings.Parameters.ColorListParameter>(ColorListParameters, se.ColorListParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
            OverrideSettingsFromOnList<DentalConfig.RenderEffectSettings.Parameters.DoubleListParameter>(DoubleListParameters,se.DoubleListParameters, onlyExistingSettings, onlyOverwriteTheseSettingsOrNull);
        }

        public void RemoveInternalParameters()
        {
            // Builds new filtered lists, so any reference still held to the old lists keeps the
            // removed entries.
            IntParameters = IntParameters.Where(x => x.ShortName != "forceRefresh" && x.ShortName != "highlight").ToList();
            ColorParameters = ColorParameters.Where(x => x.ShortName != "ViewerSelectedColor").ToList();
        }
    }
}
