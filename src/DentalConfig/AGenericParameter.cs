using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using welnodor;

namespace DentalConfig.RenderEffectSettings.Parameters
{
    /// <summary>
    /// AGenericParameterBase
    /// </summary>
    [Serializable]
    public abstract class AGenericParameterBase : ICloneable
    {
        /// <summary>
        /// The name of the value pair.
        /// </summary>
        [XmlAttribute("Name")]
        public string ShortName { get; set; }
		
        /// <summary>
        /// Copies only the value; ShortName is handled by Clone.
        /// </summary>
        public abstract void SetValueFrom(AGenericParameterBase other);

        public virtual object Clone()
        {
            // The concrete type needs a public parameterless constructor, which XmlSerializer also
            // requires.
            AGenericParameterBase toReturn = this.GetType().Assembly.CreateInstance(this.GetType().FullName) as AGenericParameterBase;
            toReturn.ShortName = this.ShortName;
            // The name is set here because SetValueFrom never copies it.
            toReturn.SetValueFrom(this);
            return toReturn;
        }
    }

    /// <summary>
    /// Base class for all parameters.
    /// </summary>
    /// <typeparam name="T">The type of the value of the parameter.</typeparam>
    [Serializable]
    public abstract class AGenericParameter<T> : AGenericParameterBase
    {
        /// <summary>
        /// A type safe version of the stored value.
        /// </summary>
        [XmlIgnore]
        public abstract T TypedValue { get; set; }

        /// <summary>
        /// The value as string representation.
        /// </summary>
        [XmlAttribute]
		public string Value { get; set; }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            // Throws InvalidCastException when other is a different parameter type.
            SetValueFrom((AGenericParameter<T>)other);
        }

        public virtual void SetValueFrom(AGenericParameter<T> other)
        {
            // Copies through TypedValue, so the value is re-formatted. An IntParameter holding
            // "1,234" or "abc" yields "1234" or "0" in the copy.
            TypedValue = other.TypedValue;
        }
    }

    /// <summary>
    /// A parameter containing a <see cref="string"/>.
    /// </summary>
    [Serializable]
    public class TextParameter : AGenericParameter<string>
    {
        /// <summary>
        /// A type safe version of the stored value.
        /// </summary>
        [XmlIgnore]
        public override string TypedValue
        {
            // The string is stored as-is, so null stays null.
            get { return this.Value; }
            set { this.Value = value; }
        }
    }

    /// <summary>
    /// A parameter containing a <see cref="int"/>.
    /// </summary>
    [Serializable]
    public class IntParameter : AGenericParameter<int>
    {
        /// <summary>
        /// A type safe version of the stored value.
        /// </summary>
        [XmlIgnore]
        public override int TypedValue
        {
            get
            {
                int val = 0;
                // NumberStyles.Number allows a sign, whitespace, thousands separators and a
                // decimal point with a zero fraction. So "12.0" gives 12, while "12.5",
                // out-of-range numbers, null or junk give 0.
                int.TryParse(this.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out val);
                return val;
            }
            // Invariant culture keeps the stored text the same on every locale; -5 is always "-5".
            set { this.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>
    /// A parameter containing an <see cref="long"/>.
    /// </summary>
    [Serializable]
    public class IntParameter64 : AGenericParameter<long>
    {
        /// <summary>
        /// A type safe version of the stored value.
        /// </summary>
        [XmlIgnore]
        public override long TypedValue
        {
            get
            {
                long val = 0;
                // Same parsing rules as IntParameter over the long range; anything that fails to
                // parse reads as 0.
                long.TryParse(this.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out val);
                return val;
            }
            set { this.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>
    /// A parameter containing a <see cref="double"/>.
    /// </summary>
    [Serializable]
    public class DoubleParameter : AGenericParameter<double>
    {
        /// <summary>
        /// A type safe version of the stored value.
        /// </summary>
        [XmlIgnore]
        public override double TypedValue
        {
            get
            {
                double val = 0;
                // Exponent notation is allowed on top of NumberStyles.Number, so "1E-05" reads back;
                // null and junk read as 0. "0.25" reads as 0.25 on any locale.
                double.TryParse(this.Value, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture, out val);
                return val;
            }
            set { this.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }
    }

    /// <summary>
    /// A parameter containing a <see cref="System.Drawing.Color"/>.
    /// </summary>
    [Serializable]
    public class ColorParameter : AGenericParameter<System.Drawing.Color>
    {
        /// <summary>
        /// A type safe version of the stored value.
        /// </summary>
        [XmlIgnore]
        public override System.Drawing.Color TypedValue
        {
            get
            {
                // Black is returned when Value cannot be parsed as an HTML color.
                System.Drawing.Color val = System.Drawing.Color.Black;
                try
                {
                    val = System.Drawing.ColorTranslator.FromHtml(this.Value);
                }
                catch { }         
                return val;
            }
            // Always stored with alpha, in the #AARRGGBB form.
            set { this.Value = ToHtmlAlpha(value); }
        }

        /// <summary>
        /// Alpha comes first, in upper-case hex: Color.FromArgb(128, 255, 0, 0) gives "#80FF0000".
        /// </summary>
        public static string ToHtmlAlpha(System.Drawing.Color c)
        {
            return "#"
                + c.A.ToString("X2")
                + c.R.ToString("X2")
                + c.G.ToString("X2")
                + c.B.ToString("X2");
        }
    }

    /// <summary>
    /// A parameter containing <see cref="Vec3"/>.
    /// </summary>
    [Serializable]
    public class Vec3Parameter : AGenericParameterBase
    {
        /// <summary>
        /// Creates a new instance of a <see cref="Vec3Parameter"/>.
        /// </summary>
        public Vec3Parameter()
            : base()
        {
            // NaN marks a bound as unset. XmlSerializer calls this constructor, so bounds missing
            // from the XML stay NaN. The matching *Specified properties follow the XmlSerializer
            // convention, so NaN bounds are left out of the XML. x, y and z have no such flag,
            // default to 0 and are always written.
            this.x_min = double.NaN;
            this.x_max = double.NaN;
            this.y_min = double.NaN;
            this.y_max = double.NaN;
            this.z_min = double.NaN;
            this.z_max = double.NaN;
        }

        /// <summary>
        /// Creates a new instance of a <see cref="Vec3Parameter"/>.
        /// </summary>
        /// <param name="_x">The X value.</param>
        /// <param name="_xMin">The X minimum value.</param>
        /// <param name="_xMax">The X maximum value.</param>
        /// <param name="_y">The Y value.</param>
        /// <param name="_yMin">The Y minimum value.</param>
        /// <param name="_yMax">The Y maximum value.</param>
        /// <param name="_z">The Z value.</param>
        /// <param name="_zMin">The Z minimum value.</param>
        /// <param name="_zMax">The Z maximum value.</param>
        public Vec3Parameter(double _x, double _xMin, double _xMax, double _y, double _yMin, double _yMax, double _z, double _zMin, double _zMax)
            : this()
        {
            // Runs after this(), so every field is overwritten. Pass double.NaN for a bound that
            // should stay unset.
            this.x = _x;
            this.x_min = _xMin;
            this.x_max = _xMax;
            this.y = _y;
            this.y_min = _yMin;
            this.y_max = _yMax;
            this.z = _z;
            this.z_min = _zMin;
            this.z_max = _zMax;
        }

        /// <summary>
        /// The X value.
        /// </summary>
        [XmlAttribute]
        public double x { get; set; }

        /// <summary>
        /// The X minimum value.
        /// </summary>
        [XmlAttribute]
        public double x_min { get; set; }

        /// <summary>
        /// Any value specified as X minimum.
        /// </summary>
        [XmlIgnore]
        public bool x_minSpecified { get { return !double.IsNaN(x_min); } }

        /// <summary>
        /// The X maximum value.
        /// </summary>
        [XmlAttribute]
        public double x_max { get; set; }

        /// <summary>
        /// Any value specified as X maximum.
        /// </summary>
        [XmlIgnore]
        public bool x_maxSpecified { get { return !double.IsNaN(x_max); } }

        /// <summary>
        /// The Y value.
        /// </summary>
        [XmlAttribute]
        public double y { get; set; }

        /// <summary>
        /// The Y minimum value.
        /// </summary>
        [XmlAttribute]
        public double y_min { get; set; }

        /// <summary>
        /// Any value specified as Y minimum.
        /// </summary>
        [XmlIgnore]
        public bool y_minSpecified { get { return !double.IsNaN(y_min); } }

        /// <summary>
        /// The Y maximum value.
        /// </summary>
        [XmlAttribute]
        public double y_max { get; set; }

        /// <summary>
        /// Any value specified as Y maximum.
        /// </summary>
        [XmlIgnore]
        public bool y_maxSpecified { get { return !double.IsNaN(y_max); } }

        /// <summary>
        /// The Z value.
        /// </summary>
        [XmlAttribute]
        public double z { get; set; }

        /// <summary>
        /// The Z minimum value.
        /// </summary>
        [XmlAttribute]
        public double z_min { get; set; }

        /// <summary>
        /// Any value specified as Z minimum.
        /// </summary>
        [XmlIgnore]
        public bool z_minSpecified { get { return !double.IsNaN(z_min); } }

        /// <summary>
        /// The Z maximum value.
        /// </summary>
        [XmlAttribute]
        public double z_max { get; set; }

        /// <summary>
        /// Any value specified as Z maximum.
        /// </summary>
        [XmlIgnore]
        public bool z_maxSpecified { get { return !double.IsNaN(z_max); } }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            // Throws InvalidCastException when other is not a Vec3Parameter.
            SetValueFrom((Vec3Parameter)other);
        }

        public virtual void SetValueFrom(Vec3Parameter other)
        {
            // All nine fields are copied, including NaN bounds; ShortName is not.
            this.x = other.x;
            this.x_min = other.x_min;
            this.x_max = other.x_max;
            this.y = other.y;
            this.y_min = other.y_min;
            this.y_max = other.y_max;
            this.z = other.z;
            this.z_min = other.z_min;
            this.z_max = other.z_max;
        }
    }

    /// <summary>
    /// A parameter containing a four-component vector.
    /// </summary>
    [Serializable]
    public class Vec4Parameter : AGenericParameterBase
    {
        /// <summary>
        /// Creates a new instance of a <see cref="Vec4Parameter"/>.
        /// </summary>
        public Vec4Parameter()
            : base()
        {
            // As in Vec3Parameter, NaN means unset and such bounds are left out of the XML. The w
            // bounds follow the same rule.
            this.x_min = double.NaN;
            this.x_max = double.NaN;
            this.y_min = double.NaN;
            this.y_max = double.NaN;
            this.z_min = double.NaN;
            this.z_max = double.NaN;
            this.w_min = double.NaN;
            this.w_max = double.NaN;
        }

        /// <summary>
        /// Creates a new instance of a <see cref="Vec4Parameter"/>.
        /// </summary>
        /// <param name="_x">The X value.</param>
        /// <param name="_xMin">The X minimum value.</param>
        /// <param name="_xMax">The X maximum value.</param>
        /// <param name="_y">The Y value.</param>
        /// <param name="_yMin">The Y minimum value.</param>
        /// <param name="_yMax">The Y maximum value.</param>
        /// <param name="_z">The Z value.</param>
        /// <param name="_zMin">The Z minimum value.</param>
        /// <param name="_zMax">The Z maximum value.</param>
        /// <param name="_w">The W value.</param>
        /// <param name="_wMin">The W minimum value.</param>
        /// <param name="_wMax">The W maximum value.</param>
        public Vec4Parameter(double _x, double _xMin, double _xMax, double _y, double _yMin, double _yMax, double _z, double _zMin, double _zMax, double _w, double _wMin, double _wMax)
            : this()
        {
            // Runs after this(); pass double.NaN for any bound that should stay unset.
            this.x = _x;
            this.x_min = _xMin;
            this.x_max = _xMax;
            this.y = _y;
            this.y_min = _yMin;
            this.y_max = _yMax;
            this.z = _z;
            this.z_min = _zMin;
            this.z_max = _zMax;
            this.w = _w;
            this.w_min = _wMin;
            this.w_max = _wMax;
        }

        /// <summary>
        /// The X value.
        /// </summary>
        [XmlAttribute]
        public double x { get; set; }

        /// <summary>
        /// The X minimum value.
        /// </summary>
        [XmlAttribute]
        public double x_min { get; set; }

        /// <summary>
        /// Any value specified as X minimum.
        /// </summary>
        [XmlIgnore]
        public bool x_minSpecified { get { return !double.IsNaN(x_min); } }

        /// <summary>
        /// The X maximum value.
        /// </summary>
        [XmlAttribute]
        public double x_max { get; set; }

        /// <summary>
        /// Any value specified as X maximum.
        /// </summary>
        [XmlIgnore]
        public bool x_maxSpecified { get { return !double.IsNaN(x_max); } }

        /// <summary>
        /// The Y value.
        /// </summary>
        [XmlAttribute]
        public double y { get; set; }

        /// <summary>
        /// The Y minimum value.
        /// </summary>
        [XmlAttribute]
        public double y_min { get; set; }

        /// <summary>
        /// Any value specified as Y minimum.
        /// </summary>
        [XmlIgnore]
        public bool y_minSpecified { get { return !double.IsNaN(y_min); } }

        /// <summary>
        /// The Y maximum value.
        /// </summary>
        [XmlAttribute]
        public double y_max { get; set; }

        /// <summary>
        /// Any value specified as Y maximum.
        /// </summary>
        [XmlIgnore]
        public bool y_maxSpecified { get { return !double.IsNaN(y_max); } }

        /// <summary>
        /// The Z value.
        /// </summary>
        [XmlAttribute]
        public double z { get; set; }

        /// <summary>
        /// The Z minimum value.
        /// </summary>
        [XmlAttribute]
        public double z_min { get; set; }

        /// <summary>
        /// Any value specified as Z minimum.
        /// </summary>
        [XmlIgnore]
        public bool z_minSpecified { get { return !double.IsNaN(z_min); } }

        /// <summary>
        /// The Z maximum value.
        /// </summary>
        [XmlAttribute]
        public double z_max { get; set; }

        /// <summary>
        /// Any value specified as Z maximum.
        /// </summary>
        [XmlIgnore]
        public bool z_maxSpecified { get { return !double.IsNaN(z_max); } }

        /// <summary>
        /// The W value.
        /// </summary>
        [XmlAttribute]
        public double w { get; set; }

        /// <summary>
        /// The W minimum value.
        /// </summary>
        [XmlAttribute]
        public double w_min { get; set; }

        /// <summary>
        /// Any value specified as W minimum.
        /// </summary>
        [XmlIgnore]
        public bool w_minSpecified { get { return !double.IsNaN(w_min); } }

        /// <summary>
        /// The W maximum value.
        /// </summary>
        [XmlAttribute]
        public double w_max { get; set; }

        /// <summary>
        /// Any value specified as W maximum.
        /// </summary>
        [XmlIgnore]
        public bool w_maxSpecified { get { return !double.IsNaN(w_max); } }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            // Throws InvalidCastException when other is not a Vec4Parameter.
            SetValueFrom((Vec4Parameter)other);
        }

        public virtual void SetValueFrom(Vec4Parameter other)
        {
            // All twelve fields are copied; ShortName is not.
            this.x = other.x;
            this.x_min = other.x_min;
            this.x_max = other.x_max;
            this.y = other.y;
            this.y_min = other.y_min;
            this.y_max = other.y_max;
            this.z = other.z;
            this.z_min = other.z_min;
            this.z_max = other.z_max;
            this.w = other.w;
            this.w_min = other.w_min;
            this.w_max = other.w_max;
        }
    }

    /// <summary>
    /// A parameter containing a list of colors.
    /// </summary>
    [Serializable, GenerateXmlSerializerInclude]
    public class ColorListParameter : AGenericParameterBase
    {
        /// <summary>
        /// Each entry is written as its own &lt;Color&gt; element holding an HTML color string.
        /// This list is the serialized form.
        /// </summary>
        [XmlElement("Color")]
        public List<string> htmlColors { get; set; }

        [XmlIgnore]
        public List<System.Drawing.Color> colors
        {
            get
            {
                // Builds a new list on every get, so editing the result changes nothing stored;
                // use SetColor or assign the property instead. Throws when htmlColors is null.
                return htmlColors.Select(x => FromHtml(x)).ToList();
            }
            set
            {
                // Assigning null throws ArgumentNullException from Select.
                htmlColors = value.Select(x => ColorParameter.ToHtmlAlpha(x)).ToList();
            }
        }

        public void SetColor(int index, System.Drawing.Color c)
        {
            // Replaces an existing entry only; the index must already be in range.
            htmlColors[index] = ColorParameter.ToHtmlAlpha(c);
        }

        private System.Drawing.Color FromHtml(string htmlColor)
        {
            // Unparseable entries read as black, as in ColorParameter.
            System.Drawing.Color val = System.Drawing.Color.Black;
            try
            {
                val = System.Drawing.ColorTranslator.FromHtml(htmlColor);
            }
            catch { }
            return val;
        }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            SetValueFrom((ColorListParameter)other);
        }

        public virtual void SetValueFrom(ColorListParameter other)
        {
            // Null is kept as null rather than turned into an empty list, so the two states stay
            // distinct.
            if(other.htmlColors == null)
            {
                htmlColors = null;
                return;
            }
            // A copy, so later edits on either side are not shared.
            htmlColors = new List<string>(other.htmlColors);
        }
    }

    /// <summary>
    /// A list of doubles, each written as its own &lt;Double&gt; element.
    /// </summary>
    [Serializable, GenerateXmlSerializerInclude]
    public class DoubleListParameter : AGenericParameterBase
    {
        [XmlElement("Double")]
        public List<double> values { get; set; }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            SetValueFrom((DoubleListParameter)other);
        }

        public virtual void SetValueFrom(DoubleListParameter other)
        {
            // Null is kept as null, as in ColorListParameter.
            if (other.values == null)
            {
                values = null;
                return;
            }
            // A copy, so the two parameters never share one list.
            values = new List<double>(other.values);
        }
    }
}
