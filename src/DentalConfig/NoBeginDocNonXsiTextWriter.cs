/*
 * Writes XML like XmlTextWriter but without the XML declaration and without certain namespace
 * declarations and type attributes. WriteStartAttribute decides for each attribute whether to drop
 * it and raises _skip. While _skip is set, WriteString swallows the attribute's text, and
 * WriteEndAttribute swallows the close and clears the flag. The three constructors pass straight
 * through to the base writer.
 */
using System.Text;
using System.IO;
using System.Xml;

namespace DentalConfig
{
    // Modifiaction of the XmlTextWriter to not write BeginDoc and non xsi namespaces.
    public class NoBeginDocNonXsiTextWriter : XmlTextWriter
    {
        public NoBeginDocNonXsiTextWriter(TextWriter w)
            : base(w)
        { }

        public NoBeginDocNonXsiTextWriter(Stream w, Encoding encoding)
            : base(w, encoding)
        { }

        public NoBeginDocNonXsiTextWriter(string filename, Encoding encoding)
            : base(filename, encoding)
        { }

        /// <summary>
        /// Set for one attribute at a time, from the start call to its end call, so the attribute's
        /// value must arrive through WriteString between them to be suppressed.
        /// </summary>
        private bool _skip;

        public override void WriteStartAttribute(string prefix, string localName, string ns)
        {
            // Namespace declarations for these prefixes are dropped, e.g. xmlns:xsi="...".
            if (prefix == "xmlns")
            {
                switch (localName)
                {
                    case "xsd":
                    case "xsi":
                    case "d3p1"://Sometimes the prefix is d3p1 in the case that a class has all null references and writer is constructed with the type of the specific class
                    case "d2p1":
                        _skip = true;
                        return;
                }
            }
            if ((prefix == "d3p1") || (prefix == "d2p1"))
            {
                switch (localName)
                {
                    case "type":
                        _skip = true;
                        return;
                }
            }
            // Unprefixed attributes named type, d3p1 or d2p1 are dropped as well.
            if (prefix == null)
            {
                switch (localName)
                {
                    case "type":
                    case "d3p1":
                    case "d2p1":
                        _skip = true;
                        return;
                }

            }
            base.WriteStartAttribute(prefix, localName, ns);
        }

        public override void WriteString(string text)
        {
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
                _skip = false;
                return;
            }
            base.WriteEndAttribute();
        }

        /// <summary>
        /// With these overrides left empty, no declaration is written. Because WriteEndDocument no
        /// longer closes open elements, callers must close their own elements.
        /// </summary>
        public override void WriteStartDocument()
        {
        }

        public override void WriteStartDocument(bool standalone)
        {
        }

        public override void WriteEndDocument()
        {
        }

    }
}
