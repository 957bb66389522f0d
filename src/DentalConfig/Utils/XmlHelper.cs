/*
 * Wraps XmlSerializer to read and write objects through files, streams and strings, and cleans
 * string data so it can be written into XML. The file and stream methods that read and write
 * report failures as OpResult values, and each file overload opens the file and passes the stream
 * to its stream overload. PurifyObjectForXML walks an object's public instance properties and
 * fields through PurifyMemberForXML. That method rewrites strings with PurifyStringForXML and
 * recurses into members whose type name matches a caller's filter, changing the object in place.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace DentalConfig.Utils {
	public class XmlHelper {
		/// <summary>
		/// Escapes the five XML special characters and deletes characters outside tab, LF, CR,
		/// U+0020–U+D7FF and U+E000–U+FFFD. The ampersand pattern skips the five named entities, so
		/// entities added by the other patterns are never escaped twice in any order; "a &amp; b
		/// &lt; c" becomes "a &amp;amp; b &amp;lt; c". Surrogate chars fall outside the kept
		/// ranges, so characters above U+FFFF are removed.
		/// </summary>
		private static readonly ReadOnlyDictionary<Regex, string> _xmlPurify = new ReadOnlyDictionary<Regex, string>(
			new Dictionary<Regex, string>(){
				{ new Regex("&(?!(amp|lt|gt|quot|apos);)", RegexOptions.Compiled), "&amp;" },
				{ new Regex("<", RegexOptions.Compiled), "&lt;" },
				{ new Regex(">", RegexOptions.Compiled), "&gt;" },
				{ new Regex("\"", RegexOptions.Compiled), "&quot;" },
				{ new Regex("'", RegexOptions.Compiled), "&apos;" },
                { new Regex(@"[^\u0009\u000a\u000d\u0020-\ud7ff\ue000-\ufffd]", RegexOptions.Compiled), "" }
			});
		public static OpResult<T> DeserializeFromXml<T>(string xmlFile)
		{
			try
			{
				// A missing or locked file lands in the catch and is returned as an error.
				using (System.IO.FileStream xmlStream = new System.IO.FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					return DeserializeFromXml<T>(xmlStream);
				}
			}
			catch (Exception e)
			{
				return OpResult.FromError<T>(e);
			}
		}

		//~ This is "Serializing", not "Parsing".
		public static OpResult<T> DeserializeFromXml<T>(Stream stream)
		{
			// The serializer is built outside the try, so an exception from its constructor
			// reaches the caller of this overload; the file overload catches it.
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			T deserialized = default(T);
			
			try
			{
				deserialized = (T)serializer.Deserialize(stream);
			}
			catch (Exception e)
			{
				return OpResult.FromError<T>(e);
			}
			
			return OpResult.FromSuccess<T>(deserialized);
		}

		public static OpResult SerializeToXml(string xmlFile, object o)
		{
			try
			{
				// FileMode.Create truncates the file before anything is written, so a null object
				// still leaves an empty file; its ArgumentNullException is caught here and
				// returned as an error.
				using (System.IO.FileStream xmlStream = new System.IO.FileStream(xmlFile, FileMode.Create, FileAccess.Write))
				{
					return SerializeToXml(xmlStream, o);
				}
			}
			catch (Exception e)
			{
				return OpResult.FromError(e);
			}

			return OpResult.FromSuccess();
		}

		public static OpResult SerializeToXml(Stream stream, object o)
		{
			if (o == null) { throw new ArgumentNullException(); }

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
		/// Similar to SerializeToXml(), but don't add the XML Version tag on the beginning.
		/// </summary>
		/// <seealso cref="https://stackoverflow.com/a/1879859"/>
		public static string SerializeToPlainXmlStringWithoutAnyHeader(object o)
		{
			if (o == null) { throw new ArgumentNullException(); }

			try
			{
				// No declaration, no indentation and UTF-8 without a byte order mark, so the
				// string starts directly with the root element.
				XmlWriterSettings settings = new XmlWriterSettings { Indent = false, OmitXmlDeclaration = true, Encoding = new UTF8Encoding(false) };
				System.IO.MemoryStream memStream = new System.IO.MemoryStream();

				using (XmlWriter xmlWriter = XmlWriter.Create(memStream, settings))
				{
					// A single empty namespace mapping stops the serializer from adding xmlns:xsi
					// and xmlns:xsd to the root.
					XmlSerializerNamespaces ns = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });

					XmlSerializer serializer = new XmlSerializer(o.GetType(), "");

					serializer.Serialize(xmlWriter, o, ns);
				}
				
				// Read only after the using block disposes the writer, which flushes its output
				// into the stream.
				byte[] data = memStream.ToArray();
				
				return System.Text.Encoding.UTF8.GetString(data);
			}
			catch
			{
				throw;
			}
		}

		public static string SerializeEnumerableToXml<T>(IEnumerable<T> enumerable, Func<T, bool> checkToSkip = null)
		{
			StringBuilder sb = new StringBuilder();

			// One serializer is reused for every item, and each item's text is appended with no
			// separator or enclosing root. The result is a run of sibling elements, and it is
			// empty for an empty sequence; only a true checkToSkip result skips an item.
			XmlSerializer serializer = ConfigBase.GetXmlSerializer(typeof(T));

			foreach (T item in enumerable)
			{
				if (checkToSkip?.Invoke(item) == true) { continue; }

				using (StringWriter str = new StringWriter())
				{
					using (NoBeginDocNonXsiTextWriter wr = new NoBeginDocNonXsiTextWriter(str))
					{
						serializer.Serialize(wr, item);
						sb.Append(str.ToString());
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// We need to purify objects before saving to XML.<br></br>
		/// String properties aren't XML friendly.<br></br>
		/// Error message we got: There is an error in XML document (1, 1350020).
		/// </summary>
		public static string PurifyStringForXML(string s)
		{
			if (string.IsNullOrEmpty(s)) { return s; }

			foreach (KeyValuePair<Regex, string> kvp in _xmlPurify)
			{
				s = kvp.Key.Replace(s, kvp.Value);
			}

			return s;
		}

		public static void PurifyObjectForXML(object obj, List<string> assemblyQualifiedNameFilters = null)
		{
			// A string can only be replaced through a member setter, so a bare string argument is
			// left unchanged.
			if (obj == null || obj is string) { return; }

			Type objType = obj.GetType();

			PropertyInfo[] props = objType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
			foreach (PropertyInfo prop in props)
			{
				// Read-only properties are still visited so the objects they hold get cleaned, but
				// a purified string is dropped when there is no setter.
				PurifyMemberForXML(prop, prop.GetValue(obj), prop.PropertyType, (newString) => { if (prop.CanWrite) { prop.SetValue(obj, newString); } }, assemblyQualifiedNameFilters);
			}

			FieldInfo[] fields = objType.GetFields(BindingFlags.Public | BindingFlags.Instance);
			foreach (FieldInfo field in fields)
			{
				PurifyMemberForXML(field, field.GetValue(obj), field.FieldType, (newString) => field.SetValue(obj, newString), assemblyQualifiedNameFilters);
			}
		}

		private static void PurifyMemberForXML(MemberInfo member, object memberValue, Type memberType, Action<string> setValue, List<string> assemblyQualifiedNameFilters = null)
		{
			if (memberValue == null) { return; }
			if (member.CustomAttributes.FirstOrDefault(a => a.AttributeType == typeof(XmlIgnoreAttribute)) != null) { return; }

			// Lists and arrays are cleaned item by item in place: string items are replaced, class
			// items whose runtime type name matches a filter are recursed into, and other items
			// stay as they are.
			if (memberValue is IList list)
			{
				for (int i = 0; i < list.Count; ++i)
				{
					if (list[i] == null) { continue; }

					Type itemType = list[i].GetType();
					if (list[i] is string itemStr)
					{
						list[i] = PurifyStringForXML(itemStr);
					}
					else if (assemblyQualifiedNameFilters != null
						&& itemType.IsClass
						&& assemblyQualifiedNameFilters.Any(filter => itemType.AssemblyQualifiedName.Contains(filter)))
					{
						PurifyObjectForXML(list[i], assemblyQualifiedNameFilters);
					}
				}

				return;
			}

			// This matches the declared member type, not the runtime type; with no filters nothing
			// is recursed into.
			if (assemblyQualifiedNameFilters != null
				&& memberType.IsClass
				&& assemblyQualifiedNameFilters.Any(filter => memberType.AssemblyQualifiedName.Contains(filter)))
			{
				PurifyObjectForXML(memberValue, assemblyQualifiedNameFilters);
				return;
			}

			if (memberValue is string memberStrValue)
			{
				setValue(PurifyStringForXML(memberStrValue));
				return;
			}
		}

	}

}
