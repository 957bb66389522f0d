/*
 * Extends XmlSerializer so that elements and attributes the base serializer does not recognize are
 * still read into members found by SynonymsAttribute.GetMember. Both constructors subscribe the
 * two handlers. Attribute text is converted with Convert.ChangeType. An element's outer XML is
 * deserialized by a nested XmlSynonymSerializer for the member's type, so synonyms also apply at
 * deeper levels. Any failure while converting or setting is swallowed, and the member keeps its
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace DentalConfig.Utils
{
	public class XmlSynonymSerializer : XmlSerializer
	{
		private static bool IsAnnotatedWithXmlIgnore(MemberInfo mi)
		{
			return mi != null
				&& mi.GetCustomAttribute<XmlIgnoreAttribute>() != null;
		}

		public XmlSynonymSerializer(Type type) : base(type)
		{
			UnknownElement += new XmlElementEventHandler(SynonymHandlerElement);
			UnknownAttribute += new XmlAttributeEventHandler(SynonymHandlerAttribute);
		}

		public XmlSynonymSerializer(Type type, XmlRootAttribute root) : base(type, root)
		{
			UnknownElement += new XmlElementEventHandler(SynonymHandlerElement);
			UnknownAttribute += new XmlAttributeEventHandler(SynonymHandlerAttribute);
		}

		private void SynonymHandlerAttribute(object sender, XmlAttributeEventArgs e)
		{
			if (e.ObjectBeingDeserialized == null)
			{
				return;
			}

			// With no match, or a match marked XmlIgnore, the result is null and the attribute is
			// dropped. Conversion uses the member's declared type, so "42" sets an int member to
			// 42.
			MemberInfo mi = SynonymsAttribute.GetMember(e.ObjectBeingDeserialized, e.Attr.Name);
			Type type;
			if (mi is FieldInfo fieldInfo)
			{
				type = fieldInfo.FieldType;
			}
			else if (mi is PropertyInfo propInfo)
			{
				type = propInfo.PropertyType;
			}
			else
			{
				return;
			}

			if (mi != null)
			{
				try
				{
					object val = e.Attr.InnerText;
					if (mi is FieldInfo fieldInfo2)
					{
						fieldInfo2.SetValue(e.ObjectBeingDeserialized, Convert.ChangeType(val, fieldInfo2.FieldType));
					}
					else if (mi is PropertyInfo propInfo2)
					{
						propInfo2.SetValue(e.ObjectBeingDeserialized, Convert.ChangeType(val, propInfo2.PropertyType));
					}
				}
				catch
				{
				}
			}
		}

		protected void SynonymHandlerElement(object sender, XmlElementEventArgs e)
		{
			if (e.ObjectBeingDeserialized == null)
			{
				return;
			}

			MemberInfo mi = SynonymsAttribute.GetMember(e.ObjectBeingDeserialized, e.Element.Name);

			Type type;
			if (mi is FieldInfo fieldInfo)
			{
				type = fieldInfo.FieldType;
			}
			else if (mi is PropertyInfo propInfo)
			{
				type = propInfo.PropertyType;
			}
			else
			{
				return;
			}

			if (mi != null)
			{
				try
				{
					object val;

					// Rooting the nested serializer at the element's own name lets it accept the
					// element under its synonym instead of the type's default root name.
					XmlSynonymSerializer deserializer = new XmlSynonymSerializer(type, new XmlRootAttribute(e.Element.Name));
					using (StringReader sr = new StringReader(e.Element.OuterXml))
					{
						val = deserializer.Deserialize(sr);
					}

					if (mi is FieldInfo fieldInfo2)
					{
						fieldInfo2.SetValue(e.ObjectBeingDeserialized, val);
					}
					else if (mi is PropertyInfo propInfo2)
					{
						propInfo2.SetValue(e.ObjectBeingDeserialized, val);
					}
				}
				catch
				{
				}
			}
		}


		//~ Field or property with alternative names for Xml serialization
		[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
		public class SynonymsAttribute : Attribute
		{
			public readonly ISet<string> Names;

			public SynonymsAttribute(params string[] names)
			{
				Names = new HashSet<string>(names);
			}

			//~ When found, extra checks are made to see if the member is annotated with XmlIgnore
			public static MemberInfo GetMember(object obj, string name)
			{
				Type objType = obj.GetType();
				// Exact public instance property names are tried before fields, and synonyms are
				// searched only when neither exists.
				MemberInfo mi = objType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public); //~ Any member named exactly like the XML element
				if (mi == null)
				{
					mi = objType.GetField(name, BindingFlags.Instance | BindingFlags.Public);
				}

				if (mi == null) //~ Find the member that has the Synonyms attribute
				{
					// The scan uses the default public binding, and if several members list the
					// name, the first one found wins.
					IEnumerable<MemberInfo> members = objType.GetProperties().Cast<MemberInfo>()
						.Union(objType.GetFields().Cast<MemberInfo>());

					foreach (var m in members)
					{
						if (m.GetCustomAttributes<SynonymsAttribute>(true)
							.Any(attr => attr.Names.Contains(name)))
						{
							mi = m;
							break;
						}
					}
				}

				// The XmlIgnore check runs after lookup, so an ignored member with the exact name
				// yields null without falling back to the synonym search.
				return IsAnnotatedWithXmlIgnore(mi) ? null : mi;
			}
		}

	}
}
