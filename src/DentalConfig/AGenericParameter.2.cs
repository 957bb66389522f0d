/*
 * Defines XML-serializable configuration parameters that keep their values as text or numeric
 * attributes and elements, with typed access on top. Scalar kinds hold one Value string and
 * convert it on every TypedValue read or write, so only the string is persisted. Vector kinds keep
 * per-axis values with optional bounds marked unset by NaN, and list kinds keep repeated elements.
 * Copying goes through SetValueFrom, which each kind overrides with a cast to its own class, and
 * Clone builds a fresh instance of the runtime type before calling it.
 */
using System;
using System.Xml;
using System.Data;
using System.Linq;
using System.Xml.Serialization;

namespace DentalConfig
{
    [Serializable]
    public abstract class AGenericParameterBase : ICloneable
    {
        [XmlAttribute("Name")]
        public string ShortName { get; set; }

        /// <summary>
        /// Each override casts other to its own class, so copying between different parameter kinds
        /// throws InvalidCastException.
        /// </summary>
        public abstract void SetValueFrom(AGenericParameterBase other);

        /// <summary>
        /// The copy is created from the runtime type's full name in that type's own assembly, so
        /// each concrete kind needs a public parameterless constructor. The name is set first and
        /// SetValueFrom then copies the value, so a Vec3Parameter clone starts with NaN bounds from
        /// its constructor and then takes the source's bounds.
        /// </summary>
        public virtual object Clone()
        {
            var param = this.GetType().Assembly.CreateInstance(this.GetType().FullName) as AGenericParameterBase;
            param.ShortName = this.ShortName;
            param.SetValueFrom(this);
            return param;
        }
    }

    [Serializable]
    public abstract class AGenericParameter<T> : AGenericParameterBase
    {
        /// <summary>
        /// For scalar kinds this string is the only persisted value, and TypedValue parses or
        /// formats it on every access.
        /// </summary>
        [XmlAttribute]
        public string Value { get; set; }

        [XmlIgnore]
        public abstract T TypedValue { get; set; }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            this.SetValueFrom((AGenericParameter<T>)other);
        }

        public virtual void SetValueFrom(AGenericParameter<T> other)
        {
            // Copies through the typed view rather than the raw string, so the copy holds the
            // reformatted value. An IntParameter whose Value is "abc" reads as 0 and the copy
            // stores "0", and "1,234" becomes "1234".
            this.TypedValue = other.TypedValue;
        }
    }

    /// <summary>
    /// Stores text unchanged, so copying and cloning keep the exact string, including null.
    /// </summary>
    [Serializable]
    public class TextParameter : AGenericParameter<string>
    {
        [XmlIgnore]
        public override string TypedValue
        {
            get
            {
                return this.Value;
            }

            set
            {
                this.Value = value;
            }
        }
    }

    [Serializable]
    public class IntParameter : AGenericParameter<Int32>
    {
        [XmlIgnore]
        public override Int32 TypedValue
        {
            get
            {
                Int32 retVal = 0;
                // NumberStyles.Number accepts surrounding whitespace, a sign, thousands separators
                // and a decimal point followed only by zeros, so " -1,000.00 " gives -1000. Text
                // that TryParse rejects, such as null, "12.5" or "3000000000" (beyond Int32),
                // leaves retVal at 0.
                Int32.TryParse(this.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out retVal);
                return retVal;
            }

            set
            {
                // Invariant formatting writes plain digits with an optional '-' and no separators,
                // so the getter reads the same number back.
                this.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    [Serializable]
    public class IntParameter64 : AGenericParameter<Int64>
    {
        [XmlIgnore]
        public override Int64 TypedValue
        {
            get
            {
                Int64 retVal = 0;
                // Same rules as the Int32 version but with the Int64 range, so "3000000000" parses
                // here while it reads as 0 through IntParameter.
                Int64.TryParse(this.Value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out retVal);
                return retVal;
            }

            set
            {
                this.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    [Serializable]
    public class DoubleParameter : AGenericParameter<double>
    {
        [XmlIgnore]
        public override double TypedValue
        {
            get
            {
                // This value is returned when parsing fails, for example for null or "abc".
                double retVal = 0.0;
                // Same rules: NumberStyles.Number allows "1,234.5", and AllowExponent accepts
                // exponent forms like "1E-05", which the setter writes for small or large values.
                double.TryParse(this.Value, System.Globalization.NumberStyles.Number | System.Globalization.NumberStyles.AllowExponent, System.Globalization.CultureInfo.InvariantCulture, out retVal);
                return retVal;
            }

            set
            {
                // Invariant formatting always uses '.' as the decimal separator, which matches the
                // invariant parse above whatever the machine's culture is.
                this.Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }

    [Serializable]
    public class ColorParameter : AGenericParameter<System.Drawing.Color>
    {
        [XmlIgnore]
        public override System.Drawing.Color TypedValue
        {
            get
            {
                // Black is the result for any text that makes FromHtml throw, and the empty catch
                // keeps a bad stored colour from raising an exception out of the getter.
                var retVal = System.Drawing.Color.Black;
                try
                {
                    retVal = System.Drawing.ColorTranslator.FromHtml(this.Value);
                }
                catch
                {
                }

                return retVal;
            }

            set
            {
                this.Value = ToHtmlAlpha(value);
            }
        }

        public static string ToHtmlAlpha(System.Drawing.Color c)
        {
            // Writes alpha, red, green and blue as two uppercase hex digits each, so
            // Color.FromArgb(128, 255, 0, 16) becomes "#80FF0010". A named colour is stored only
            // by its channel values, so its name is lost.
            return "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }
    }

    /// <summary>
    /// Three-axis value in which each axis has a value plus optional lower and upper bounds, and
    /// NaN marks a bound as not set.
    /// </summary>
    [Serializable]
    public class Vec3Parameter : AGenericParameterBase
    {
        /// <summary>
        /// XmlSerializer and Clone use this constructor. Values start at 0 and every bound at NaN,
        /// so bounds absent from the XML stay unset after deserialising.
        /// </summary>
        public Vec3Parameter()
        {
            x_min = double.NaN;
            x_max = double.NaN;
            y_min = double.NaN;
            y_max = double.NaN;
            z_min = double.NaN;
            z_max = double.NaN;
        }

        /// <summary>
        /// Arguments come in value, min, max order for each axis. Passing NaN for a bound leaves it
        /// unset, and it is then not written to XML.
        /// </summary>
        public Vec3Parameter(double _x, double _xMin, double _xMax, double _y, double _yMin, double _yMax, double _z, double _zMin, double _zMax)
        {
            x = _x;
            x_min = _xMin;
            x_max = _xMax;
            y = _y;
            y_min = _yMin;
            y_max = _yMax;
            z = _z;
            z_min = _zMin;
            z_max = _zMax;
        }

        [XmlAttribute]
        public double x { get; set; }

        [XmlAttribute]
        public double x_min { get; set; }

        /// <summary>
        /// Follows the XmlSerializer NameSpecified convention: when this is false, the x_min
        /// attribute is left out of the output. Only NaN makes it false, so infinite bounds are
        /// still written. The other axes' Specified properties work the same way.
        /// </summary>
        [XmlIgnore]
        public bool x_minSpecified
        {
            get
            {
                return !double.IsNaN(this.x_min);
            }
        }

        [XmlAttribute]
        public double x_max { get; set; }

        [XmlIgnore]
        public bool x_maxSpecified
        {
            get
            {
                return !double.IsNaN(this.x_max);
            }
        }

        [XmlAttribute]
        public double y { get; set; }

        [XmlAttribute]
        public double y_min { get; set; }

        [XmlIgnore]
        public bool y_minSpecified
        {
            get
            {
                return !double.IsNaN(this.y_min);
            }
        }

        [XmlAttribute]
        public double y_max { get; set; }

        [XmlIgnore]
        public bool y_maxSpecified
        {
            get
            {
                return !double.IsNaN(this.y_max);
            }
        }

        [XmlAttribute]
        public double z { get; set; }

        [XmlAttribute]
        public double z_min { get; set; }

        [XmlIgnore]
        public bool z_minSpecified
        {
            get
            {
                return !double.IsNaN(this.z_min);
            }
        }

        [XmlAttribute]
        public double z_max { get; set; }

        [XmlIgnore]
        public bool z_maxSpecified
        {
            get
            {
                return !double.IsNaN(this.z_max);
            }
        }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            this.SetValueFrom((Vec3Parameter)other);
        }

        /// <summary>
        /// Copies all nine fields, including NaN bounds, so an unset bound stays unset in the copy.
        /// </summary>
        public virtual void SetValueFrom(Vec3Parameter other)
        {
            x = other.x;
            x_min = other.x_min;
            x_max = other.x_max;
            y = other.y;
            y_min = other.y_min;
            y_max = other.y_max;
            z = other.z;
            z_min = other.z_min;
            z_max = other.z_max;
        }
    }

    /// <summary>
    /// Four-axis counterpart of Vec3Parameter, with the same rule that NaN means unset, applied to
    /// the w bounds as well.
    /// </summary>
    [Serializable]
    public class Vec4Parameter : AGenericParameterBase
    {
        public Vec4Parameter()
        {
            x_min = double.NaN;
            x_max = double.NaN;
            y_min = double.NaN;
            y_max = double.NaN;
            z_min = double.NaN;
            z_max = double.NaN;
            w_min = double.NaN;
            w_max = double.NaN;
        }

        public Vec4Parameter(double _x, double _xMin, double _xMax, double _y, double _yMin, double _yMax, double _z, double _zMin, double _zMax, double _w, double _wMin, double _wMax)
        {
            x = _x;
            x_min = _xMin;
            x_max = _xMax;
            y = _y;
            y_min = _yMin;
            y_max = _yMax;
            z = _z;
            z_min = _zMin;
            z_max = _zMax;
            w = _w;
            w_min = _wMin;
            w_max = _wMax;
        }

        [XmlAttribute]
        public double x { get; set; }

        [XmlAttribute]
        public double x_min { get; set; }

        [XmlIgnore]
        public bool x_minSpecified
        {
            get
            {
                return !double.IsNaN(this.x_min);
            }
        }

        [XmlAttribute]
        public double x_max { get; set; }

        [XmlIgnore]
        public bool x_maxSpecified
        {
            get
            {
                return !double.IsNaN(this.x_max);
            }
        }

        [XmlAttribute]
        public double y { get; set; }

        [XmlAttribute]
        public double y_min { get; set; }

        [XmlIgnore]
        public bool y_minSpecified
        {
            get
            {
                return !double.IsNaN(this.y_min);
            }
        }

        [XmlAttribute]
        public double y_max { get; set; }

        [XmlIgnore]
        public bool y_maxSpecified
        {
            get
            {
                return !double.IsNaN(this.y_max);
            }
        }

        [XmlAttribute]
        public double z { get; set; }

        [XmlAttribute]
        public double z_min { get; set; }

        [XmlIgnore]
        public bool z_minSpecified
        {
            get
            {
                return !double.IsNaN(this.z_min);
            }
        }

        [XmlAttribute]
        public double z_max { get; set; }

        [XmlIgnore]
        public bool z_maxSpecified
        {
            get
            {
                return !double.IsNaN(this.z_max);
            }
        }

        [XmlAttribute]
        public double w { get; set; }

        [XmlAttribute]
        public double w_min { get; set; }

        [XmlIgnore]
        public bool w_minSpecified
        {
            get
            {
                return !double.IsNaN(this.w_min);
            }
        }

        [XmlAttribute]
        public double w_max { get; set; }

        [XmlIgnore]
        public bool w_maxSpecified
        {
            get
            {
                return !double.IsNaN(this.w_max);
            }
        }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            this.SetValueFrom((Vec4Parameter)other);
        }

        /// <summary>
        /// Copies all twelve fields and keeps NaN bounds as they are, like the Vec3 version.
        /// </summary>
        public virtual void SetValueFrom(Vec4Parameter other)
        {
            x = other.x;
            x_min = other.x_min;
            x_max = other.x_max;
            y = other.y;
            y_min = other.y_min;
            y_max = other.y_max;
            z = other.z;
            z_min = other.z_min;
            z_max = other.z_max;
            w = other.w;
            w_min = other.w_min;
            w_max = other.w_max;
        }
    }

    /// <summary>
    /// Persists a list of colours as repeated Color elements holding #AARRGGBB text, and colors is
    /// a converted view of that list.
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class ColorListParameter : AGenericParameterBase
    {
        [XmlElement("Color")]
        public System.Collections.Generic.List<string> htmlColors { get; set; }

        [XmlIgnore]
        public System.Collections.Generic.List<System.Drawing.Color> colors
        {
            get
            {
                // Builds a new list on every read, so changing an item of the returned list has no
                // effect on htmlColors; use SetColor or assign colors instead. htmlColors must be
                // non-null here, because Select on null throws ArgumentNullException.
                return htmlColors.Select(x => this.FromHtml(x)).ToList();
            }

            set
            {
                htmlColors = value.Select(x => ColorParameter.ToHtmlAlpha(x)).ToList();
            }
        }

        public void SetColor(int index, System.Drawing.Color c)
        {
            // Only replaces an existing entry, so the list never grows here. index must be from 0
            // to Count - 1, or the List indexer throws ArgumentOutOfRangeException.
            this.htmlColors[index] = ColorParameter.ToHtmlAlpha(c);
        }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            this.SetValueFrom((ColorListParameter)other);
        }

        public virtual void SetValueFrom(ColorListParameter other)
        {
            // A null list stays null. Otherwise a new list is made, so the two parameters do not
            // share one List instance that later edits would change in both.
            if (other.htmlColors == null)
                htmlColors = null;
            else
                htmlColors = new System.Collections.Generic.List<string>(other.htmlColors);
        }

        /// <summary>
        /// Applies the same Black fallback as ColorParameter's getter to each entry of the list.
        /// </summary>
        private System.Drawing.Color FromHtml(string htmlColor)
        {
            var retVal = System.Drawing.Color.Black;
            try
            {
                retVal = System.Drawing.ColorTranslator.FromHtml(htmlColor);
            }
            catch
            {
            }

            return retVal;
        }
    }

    /// <summary>
    /// Persists numbers as repeated Double elements, holding the doubles directly with none of the
    /// text conversion the scalar kinds use. SetValueFrom copies the list the same way
    /// ColorListParameter does.
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public class DoubleListParameter : AGenericParameterBase
    {
        [XmlElement("Double")]
        public System.Collections.Generic.List<double> values { get; set; }

        public override void SetValueFrom(AGenericParameterBase other)
        {
            this.SetValueFrom((DoubleListParameter)other);
        }

        public virtual void SetValueFrom(DoubleListParameter other)
        {
            if (other.values == null)
                values = null;
            else
                values = new System.Collections.Generic.List<double>(other.values);
        }
    }
}
