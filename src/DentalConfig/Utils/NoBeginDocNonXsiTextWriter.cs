/*
 * An XmlTextWriter that writes a fragment: it emits no XML declaration and suppresses selected
 * namespace declarations and type attributes. WriteStartAttribute sets a skip flag for the
 * attributes it drops. While the flag is set, WriteString discards the attribute value, and
 * WriteEndAttribute clears the flag instead of closing an attribute. The rest of the output passes
 * straight through to the base writer.
 */
#pragma warning disable format warning disable format
#pragma warning disable CA1062 // Externally visible method must validate parameters of a reference type before using them 
#pragma warning disable IDE0058 // Expression value is never used
#pragma warning disable CA1034
#pragma warning disable IDE0052
#pragma warning disable CS8601
#pragma warning disable CS8632
#pragma warning disable IDE0060
#pragma warning disable IDE0130
#pragma warning disable CA1062
#pragma warning disable CA1305
#pragma warning disable CA1859
using System.IO;
using System.Text;
using System.Xml;

namespace DentalConfig.Utils
{
    public class NoBeginDocNonXsiTextWriter : XmlTextWriter
    {
        /// <summary>
        /// This flag is true only between a suppressed attribute's start and its end call.
        /// </summary>
        bool _skip = false;
        public NoBeginDocNonXsiTextWriter(TextWriter w) : base(w)
        {
        }
        public NoBeginDocNonXsiTextWriter(Stream w, Encoding encoding) : base(w, encoding)
        {
        }
        public NoBeginDocNonXsiTextWriter(string filename, Encoding encoding) : base(filename, encoding)
        {
        }


        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            if (prefix == "xmlns")
            {
                // This drops the xmlns:xsd, xmlns:xsi, xmlns:d3p1 and xmlns:d2p1 declarations.
                if (localName == "xsd" || localName == "xsi" || localName == "d3p1" || localName == "d2p1")
                {
                    _skip = true;
                    return;
                }
            }
            // This drops d3p1:type and d2p1:type attributes.
            if (prefix == "d3p1" || prefix == "d2p1") 
            {
                if (localName == "type")
                {
                    _skip = true;
                    return;
                }
            }
            if (prefix == null)
            {
                // Unprefixed attributes named type, d3p1 or d2p1 are dropped as well.
                if (localName == "type" || localName == "d3p1" || localName == "d2p1")
                {
                    _skip = true;
                    return;
                }
            }
            base.WriteStartAttribute(prefix, localName, ns);
        }

        public override void WriteString(string text)
        {
            // The value is suppressed only while a dropped attribute is open. Element text and
            // other attribute values are still written.
            if (_skip)
            {
                return;
            }
            base.WriteString(text);
        }
               
        public override void WriteEndAttribute()
        {
            if (_skip)
            {
                // The flag is reset here so that the next attribute or text is written normally.
                _skip = false;
                return;
            }
            base.WriteEndAttribute();
        }

        /// <summary>
        /// No declaration is emitted, so the output can be embedded in other XML.
        /// </summary>
        public override void WriteStartDocument()
        {
        }
        public override void WriteStartDocument(bool standalone)
        {
        }
        /// <summary>
        /// The base WriteEndDocument would close any open elements, so with this empty override
        /// callers must close their elements themselves.
        /// </summary>
        public override void WriteEndDocument()
        {
        }
    }
}
#pragma warning restore format warning disable format
#pragma warning restore CA1062 // Externally visible method must validate parameters of a reference type before using them 
#pragma warning restore IDE0058 // Expression value is never used
#pragma warning restore CA1034
#pragma warning restore IDE0052
#pragma warning restore CS8601
#pragma warning restore CS8632
#pragma warning restore IDE0060
#pragma warning restore IDE0130
#pragma warning restore CA1062
#pragma warning restore CA1305
#pragma warning restore CA1859
