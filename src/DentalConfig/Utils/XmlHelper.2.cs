using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace DentalConfig.Utils
{
    /// <summary>
    /// Utility class to work with xml
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// Applied in insertion order; the ampersand rule runs first so entities added by the later
        /// rules are not escaped twice, and its lookahead leaves existing &amp;amp;, &amp;lt;,
        /// &amp;gt;, &amp;quot; and &amp;apos; untouched.
        /// </summary>
        private static readonly ReadOnlyDictionary<string, string> _xmlPurify = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>
        {
            { "&(?!(amp|lt|gt|quot|apos);)", "&amp;" },
            { "<", "&lt;" },
            { ">", "&gt;" },
            { "\"", "&quot;" },
            { "'", "&apos;" },
        });

        /// <summary>
        /// Deserializes a specified XML file into an object of specified type
        /// </summary>
        /// <typeparam name="T">Resulting object type</typeparam>
        /// <param name="xmlFile">XML file name</param>
        /// <returns>Operation result</returns>
        public static OpResult<T> DeserializeFromXml<T>(string xmlFile)
        {
            try
            {
                // FileShare.Read lets other readers open the same file while it is being
                // deserialized.
                using (var stream = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    return DeserializeFromXml<T>(stream);
            }
            catch (Exception e)
            {
                // Missing files, access errors and parse errors all come back as a failed result
                // instead of an exception.
                return OpResult.FromError<T>(e);
            }
        }

        /// <summary>
        /// Deserializes data from specified stream into an object of specified type
        /// </summary>
        /// <typeparam name="T">Resulting object type</typeparam>
        /// <param name="stream">Stream</param>
        /// <returns>Operation result</returns>
        public static OpResult<T> DeserializeFromXml<T>(Stream stream)
        {
            // The serializer is built outside the try, so a type that XmlSerializer cannot handle
            // throws to the caller instead of becoming a failed result.
            var serializer = new XmlSerializer(typeof(T));
            T result = default(T);

            try
            {
                result = (T)serializer.Deserialize(stream);
            }
            catch (Exception e)
            {
                return OpResult.FromError<T>(e);
            }

            return OpResult.FromSuccess<T>(result);
        }

        /// <summary>
        /// Serializes specified data and writes the XML document to a file
        /// </summary>
        /// <param name="xmlFile">An XML file</param>
        /// <param name="o">An object to serialize</param>
        /// <returns>Operation result</returns>
        public static OpResult SerializeToXml(string xmlFile, object o)
        {
            try
            {
                // FileMode.Create truncates an existing file, so a failed serialization can leave
                // it partly written.
                using (FileStream stream = new FileStream(xmlFile, FileMode.Create, FileAccess.Write))
                    return SerializeToXml(stream, o);
            }
            catch (Exception e)
            {
                return OpResult.FromError(e);
            }
        }

        /// <summary>
        /// Serializes specified data and returns the XML document
        /// </summary>
        /// <param name="stream">A stream to write XML document into</param>
        /// <param name="o">An object to serialize</param>
        /// <returns>Operation result</returns>
        public static OpResult SerializeToXml(Stream stream, object o)
        {
            // Null is rejected because the serializer type comes from o.GetType().
            if (o == null)
                throw new ArgumentNullException();

            XmlSerializer serializer = new XmlSerializer(o.GetType());

            try
            {
                serializer.Serialize(stream, o);
            }
            catch (Exception e)
            {
                return OpResult.FromError(e);
            }

            return OpResult.FromSuccess();
        }

        /// <summary>
        /// Serializes specified data into an XML document and returns a string with XML.
        /// </summary>
        /// <param name="o">An object to serialize</param>
        /// <returns>A string that contains XML</returns>
        public static string SerializeToPlainXmlStringWithoutAnyHeader(object o)
        {
            if (o == null)
                throw new ArgumentNullException();

            try
            {
                var xmlWriterSettings = new XmlWriterSettings
                {
                    Indent = false,
                    OmitXmlDeclaration = true,
                    Encoding = new UTF8Encoding(false)
                };

                // The stream is read after the writer is disposed, which flushes all output into
                // it first.
                MemoryStream stream = new MemoryStream();

                using (var writer = XmlWriter.Create(stream, xmlWriterSettings))
                {
                    // A single empty prefix/namespace pair stops the default xsi and xsd namespace
                    // declarations from being written on the root.
                    var emptyNamepsaces = new XmlSerializerNamespaces( new [] { XmlQualifiedName.Empty});
                    var serializer = new XmlSerializer(o.GetType(), "");
                    serializer.Serialize(writer, o, emptyNamepsaces);
                }

                // ToArray copies only the written bytes; UTF-8 decoding matches the writer's
                // encoding, which writes no byte order mark.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Prepares specified string for inserting into XML
        /// </summary>
        /// <param name="s">String to be used</param>
        /// <returns>Purified string</returns>
        public static string PurifyStringForXML(string s)
        {
            // Null and empty strings are returned unchanged.
            if (string.IsNullOrEmpty(s))
                return s;

            // Each pattern is a regular expression, so a new key must escape regex metacharacters.
            foreach (var purify in _xmlPurify)
                s = Regex.Replace(s, purify.Key, purify.Value);

            return s;
        }
    }
}
