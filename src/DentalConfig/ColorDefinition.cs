/*
 * Describes one configured color entry, keyed by Type, with base, lighting and texture settings
 * held as HTML color strings, floats and flags, and gathers entries in ColorDefinitionList for XML
 * serialization. The constructor seeds defaults from application settings. The ...Specified
 * properties and the DefaultValue attributes keep values that equal those defaults out of the
 * written XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;

namespace DentalConfig
{
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class ColorDefinitionList : List<ColorDefinition>
    {
    }

    [Serializable]
    public class ColorDefinition
    {
        public static string DefaultType = "ToothPartType.Undefined";

        [DefaultValue(1f)]
        public float Opacity = 1f;

        /// <summary>
        /// NaN marks shine as unset. ShineSpecified then omits it from the XML, and the provider
        /// stores no shine for the entry.
        /// </summary>
        public float Shine = float.NaN;

        /// <summary>
        /// SelectedColor and FreeformColor defaults are read from ConfigBase.ApplicationSettings
        /// when the object is built. A deserialized entry that lacks those elements keeps whatever
        /// the settings held at that moment.
        /// </summary>
        public ColorDefinition()
        {
            Type = DefaultType;
            Color = "#FFFFFF";
            SelectedColor = ConfigBase.ApplicationSettings.DefaultSelectedColor;
            FreeformColor = ConfigBase.ApplicationSettings.DefaultFreeformColor;
        }

        /// <summary>
        /// XmlSerializer writes Type, SelectedColor and FreeformColor only when the matching
        /// ...Specified property is true, that is, when the value is non-null and differs from its
        /// default.
        /// </summary>
        [XmlIgnore]
        public bool TypeSpecified => Type != null && Type != DefaultType;

        [XmlIgnore]
        public bool SelectedColorSpecified => SelectedColor != null && SelectedColor != ConfigBase.ApplicationSettings.DefaultSelectedColor;

        [XmlIgnore]
        public bool FreeformColorSpecified => FreeformColor != null && FreeformColor != ConfigBase.ApplicationSettings.DefaultFreeformColor;

        [XmlIgnore]
        public bool ShineSpecified => !float.IsNaN(Shine);

        /// <summary>
        /// Each access parses the HTML string again. These properties are read-only, so
        /// XmlSerializer does not write them.
        /// </summary>
        public System.Drawing.Color TypeColor => ColorTranslator.FromHtml(Color);
        
        public System.Drawing.Color TypeColorSpecular => ColorTranslator.FromHtml(ColorSpecular);
        
        public System.Drawing.Color TypeColorAmbient => ColorTranslator.FromHtml(ColorAmbient);
        
        public System.Drawing.Color TypeColorEmission => ColorTranslator.FromHtml(ColorEmission);

        public System.Drawing.Color TypeSelectedColor => ColorTranslator.FromHtml(SelectedColor);

        public System.Drawing.Color TypeFreeformColor => ColorTranslator.FromHtml(FreeformColor);

        public string Type;
        public string Color;
        public string ColorSpecular;
        public string ColorAmbient;
        public string ColorSceneAmbient;
        public string ColorEmission;
        public string SelectedColor;
        public string FreeformColor;
        [DefaultValue(1f)]
        public float LightingOverrideDiffuse = 1f;
        [DefaultValue(1f)]
        public float LightingOverrideSpecular = 1f;
        [DefaultValue(1f)]
        public float LightingOverrideAmbient = 1f;
        [DefaultValue(1f)]
        public float LightingOverrideShine = 1f;
        public string LightingOverrideColorDiffuse;
        public string LightingOverrideColorSpecular;
        public string LightingOverrideColorAmbient;
        [DefaultValue(0)]
        public int LigthingOverrideMode;
        public string TextureLightingOverrideSettingsBaseType;

        /// <summary>
        /// For these nullable fields, null means absent, and their Specified properties leave them
        /// out of the XML.
        /// </summary>
        public bool? TextureWhiteMode;

        [XmlIgnore] 
        public bool TextureWhiteModeSpecified => TextureWhiteMode != null;

        public float? BackSideColorScaling;

        [XmlIgnore] 
        public bool BackSideColorScalingSpecified => BackSideColorScaling != null;
    }
}
