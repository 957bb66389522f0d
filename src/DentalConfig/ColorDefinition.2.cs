using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DentalConfig {
	
	[Serializable]
	public class ColorDefinition {
		
		public string Type;
		public string Color;
		public string ColorSpecular;
		public string ColorAmbient;
		public string ColorSceneAmbient;
		public string ColorEmission;
		public string SelectedColor;
		public string FreeformColor;
		[DefaultValue(1.0f)]
		public float Opacity = 1.0f;
		/// <summary>
		/// NaN rather than zero, so that zero stays a valid explicit shine value.
		/// </summary>
		public float Shine = float.NaN;

		// Color material data from FreeCAD https://www.freecad.org/wiki/Material_data#Appearance:

		/// <summary>
		/// CSS Color string to be used for lighting override.
		/// </summary>
		public string LightingOverrideColorDiffuse;
		/// <summary>
		/// CSS Color string to be used for lighting override.
		/// </summary>
		public string LightingOverrideColorSpecular;
		/// <summary>
		/// CSS Color string to be used for lighting override.
		/// </summary>
		public string LightingOverrideColorAmbient;

		/// <summary>
		/// Diffuse <![CDATA[ (linear mix ratio, [0.0, 1.0]) ]]> to be used for lighting override. 1.0 = full lighting override via LightingOverrideDiffuse, 0.0 = Default lighting, known as "Not Manual".
		/// </summary>
		[DefaultValue(1.0f)]
		public float LightingOverrideDiffuse = 1.0f;
		/// <summary>
		/// Specular <![CDATA[ (linear mix ratio, [0.0, 1.0]) ]]> to be used for lighting override. 1.0 = full lighting override via LightingOverrideSpecular, 0.0 = Default lighting, known as "Not Manual".
		/// </summary>
		[DefaultValue(1.0f)]
		public float LightingOverrideSpecular = 1.0f;
		/// <summary>
		/// Ambient <![CDATA[ (linear mix ratio, [0.0, 1.0]) ]]> to be used for lighting override. 1.0 = full lighting override via LightingOverrideambient, 0.0 = Default lighting, known as "Not Manual".
		/// </summary>
		[DefaultValue(1.0f)]
		public float LightingOverrideAmbient = 1.0f;
		/// <summary>
		/// Values smaller than 128 will make the reflection tighter and clean, and values larger than 128 (max 255) will make the reflection blurrier.
		/// </summary>
		[DefaultValue(1.0f)]
		public float LightingOverrideShine = 1.0f;

		/// <summary>
		/// Determines the source of "hydration" of the new lighting values.
		/// </summary>
		[DefaultValue(0)]
		public int LigthingOverrideMode;
		/// <summary>
		/// Origin type color for one of the "All teeth" types.
		/// </summary>
		public string TextureLightingOverrideSettingsBaseType;

		/// <summary>
		/// <para><see langword="null"/> means use of renderable texture regions specified by the texture itself.</para>
		/// 
		/// <para><see langword="true"/> or <see langword="false"/> means override use of white mode specified by the texture.
		/// <see langword="true"/> for full-bright white mode, <see langword="false"/> for non-white mode. 
		/// Renderable texture regions are not used if this override is in effect.</para>
		/// </summary>
		public bool? TextureWhiteMode;
		/// <summary>
		/// <para>
		/// <see langword="null"/> means use of the default lighting for the back side color (<see cref="DentalConfigProvider.DefaultBackSideColorScaling"/>).
		/// </para>
		/// 
		/// <para>
		/// <see langword="float"/> value means override of the default lighting for the back side color. Multiplies the back side color by the given value.
		/// </para>
		/// </summary>
		public float? BackSideColorScaling;
		
		/// <summary>
		/// Type starts as the default type and colours start as the application defaults, so fields
		/// missing from the XML keep these values after deserialization.
		/// </summary>
		public ColorDefinition() {
			Type = DefaultType;
			Color = "#FFFFFF";
			SelectedColor = ConfigBase.ApplicationSettings.DefaultSelectedColor;
			FreeformColor = ConfigBase.ApplicationSettings.DefaultFreeformColor;
		}
		
		[XmlIgnore]
		public bool TypeSpecified { get { return Type != null && Type != DefaultType; } }
		[XmlIgnore]
		public bool SelectedColorSpecified { get { return SelectedColor != null && SelectedColor != ConfigBase.ApplicationSettings.DefaultSelectedColor; } }
		[XmlIgnore]
		public bool FreeformColorSpecified { get { return FreeformColor != null && FreeformColor != ConfigBase.ApplicationSettings.DefaultFreeformColor; } }
		[XmlIgnore]
		public bool ShineSpecified { get { return !float.IsNaN(Shine); } }
		[XmlIgnore]
		public bool TextureWhiteModeSpecified => TextureWhiteMode.HasValue;
		[XmlIgnore]
		public bool BackSideColorScalingSpecified => BackSideColorScaling.HasValue;

		public static string DefaultType = "ToothPartType.Undefined";
		/// <summary>
		/// Each access parses the string again, so a malformed string fails on read, not on load.
		/// Load reads the main, selected and freeform properties for every entry.
		/// </summary>
		public System.Drawing.Color TypeColor { get { return ColorTranslator.FromHtml(Color); } }
		/// <summary>
		/// A null string gives Color.Empty from ColorTranslator, not an error.
		/// </summary>
		public System.Drawing.Color TypeColorSpecular { get { return ColorTranslator.FromHtml(ColorSpecular); } }
		public System.Drawing.Color TypeColorAmbient { get { return ColorTranslator.FromHtml(ColorAmbient); } }
		public System.Drawing.Color TypeColorEmission { get { return ColorTranslator.FromHtml(ColorEmission); } }
		public System.Drawing.Color TypeSelectedColor { get { return ColorTranslator.FromHtml(SelectedColor); } }
		public System.Drawing.Color TypeFreeformColor { get { return ColorTranslator.FromHtml(FreeformColor); } }

	}

	[Serializable]
	[welnodor.GenerateXmlSerializerInclude]
	public class ColorDefinitionList : List<ColorDefinition> {}

}
