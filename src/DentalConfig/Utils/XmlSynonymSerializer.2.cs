/*
 * Lets renamed XML elements and attributes still fill members during deserialization. Both
 * constructors hook the serializer's UnknownElement and UnknownAttribute events. When input has no
 * mapped member, the handler resolves one through SynonymsAttribute.GetMember, either by exact
 * public name or by a listed synonym, and skips XmlIgnore members. Attribute text is converted
 * with Convert.ChangeType and written by reflection. An element is deserialized again by a new
 * XmlSynonymSerializer for the member's type, so nested synonyms resolve too. Any failure inside a
 * handler is swallowed, so deserialization continues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace DentalConfig.Utils
{
    /// <summary>
    /// Custom xml serializer that supports elements renaming
    /// </summary>
    public class XmlSynonymSerializer : XmlSerializer
    {
        public XmlSynonymSerializer(Type type)
             : base(type)
        {
            // The handlers are attached per instance, so they fire on every Deserialize call made
            // through this serializer.
            UnknownElement += new XmlElementEventHandler(SynonymHandlerElement);
            UnknownAttribute += new XmlAttributeEventHandler(SynonymHandlerAttribute);
        }

        public XmlSynonymSerializer(Type type, XmlRootAttribute root)
            : base(type, root)
        {
            UnknownElement += new XmlElementEventHandler(SynonymHandlerElement);
            UnknownAttribute += new XmlAttributeEventHandler(SynonymHandlerAttribute);
        }

        /// <summary>
        /// Synonym attribute that is used to mark synonymous fields and properties
        /// </summary>
        [System.AttributeUsage(System.AttributeTargets.Property |
                               System.AttributeTargets.Field)]
        public class SynonymsAttribute : System.Attribute
        {
            /// <summary>
            /// Synonyms are matched with the set's default string comparer, so matching is
            /// case-sensitive and duplicate names collapse.
            /// </summary>
            public readonly ISet<string> Names;

            /// <summary>
            /// Initializes attribute with field/property synonyms
            /// </summary>
            /// <param name="names">Property/field synonyms</param>
            public SynonymsAttribute(params string[] names)
            {
                Names = new HashSet<string>(names);
            }

            /// <summary>
            /// Gets member with the corresponding name
            /// </summary>
            /// <param name="obj">object type to search in</param>
            /// <param name="name">matching name</param>
            /// <returns></returns>
            public static MemberInfo GetMember(object obj, string name)
            {
                Type type = obj.GetType();
                // An exact property name wins over a field of the same name. The synonym scan runs
                // only if neither exists.
                MemberInfo member = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);

                if (member == null)
                    member = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);

                if (member == null)
                {
                    // If several members list the same synonym, the first one in this enumeration
                    // is used. Inherited Synonyms attributes count, because of
                    // GetCustomAttributes(true).
                    foreach (var f in type.GetProperties().Cast<MemberInfo>().Union(type.GetFields().Cast<MemberInfo>()))
                    {
                        if (f.GetCustomAttributes(true).OfType<SynonymsAttribute>().Any(attr => attr.Names.Contains(name)))
                        {
                            member = f;
                            break;
                        }
                    }
                }

                // Members annotated with XmlIgnore are not returned, so that they
                // are never filled from synonymous elements or attributes.

                return (IsAnnotatedWithXmlIgnore(member) ? null : member);
            }
        }

        private static bool IsAnnotatedWithXmlIgnore(MemberInfo mi)
        {
            // A null member yields false, so GetMember passes null through unchanged.
            return mi?.GetCustomAttribute<XmlIgnoreAttribute>() != null;
        }

        /// <summary>
        /// UnknownAttribute handler that supports attributes renaming
        /// </summary>
        private void SynonymHandlerAttribute(object sender, XmlAttributeEventArgs e)
        {
            if (e.ObjectBeingDeserialized == null)
                return;

            // For example, input count="5" with a property Total marked [Synonyms("count")]
            // resolves to Total.
            MemberInfo member = XmlSynonymSerializer.SynonymsAttribute.GetMember(e.ObjectBeingDeserialized, e.Attr.Name);

            Type memberType;
            // Anything other than a field or property returns here, as does an unresolved name.
            if(null != member && member is FieldInfo fi)
                memberType = fi.FieldType;
            else if (null != member && member is PropertyInfo pi)
                memberType = pi.PropertyType;
            else 
                return;

            if (member != null)
            {
                try {
                    // Continuing the example, Convert.ChangeType("5", typeof(int)) gives 5.
                    // Targets it cannot convert to, such as enums, throw; the catch below then
                    // leaves the member unchanged.
                    object val = e.Attr.InnerText;
                    if (member is FieldInfo fieldInfo) {
                        fieldInfo.SetValue(e.ObjectBeingDeserialized, Convert.ChangeType(val, fieldInfo.FieldType));
                    } else if (member is PropertyInfo propertyInfo) {
                        propertyInfo.SetValue(e.ObjectBeingDeserialized, Convert.ChangeType(val, propertyInfo.PropertyType));
                    }
                }
                catch {
                    /* Eat up all so the serialization can continue. */
                }
            }
        }

        /// <summary>
        /// UnknownElement handler that supports elements renaming
        /// </summary>
        protected void SynonymHandlerElement(object sender, XmlElementEventArgs e)
        {
            if (e.ObjectBeingDeserialized == null)
                return;

            MemberInfo member = XmlSynonymSerializer.SynonymsAttribute.GetMember(e.ObjectBeingDeserialized, e.Element.Name);

            Type memberType;

            if (null != member && member is FieldInfo fi)
                memberType = fi.FieldType;
            else if (null != member && member is PropertyInfo pi)
                memberType = pi.PropertyType;
            else
                return;

            if (member != null)
            {
                try
                {
                    object val;
                    // Parse XML again but with serializer
                    XmlSynonymSerializer serializer = new XmlSynonymSerializer(memberType, new XmlRootAttribute(e.Element.Name));
                    using (StringReader reader = new StringReader(e.Element.OuterXml))
                        val = serializer.Deserialize(reader);

                    if (member is FieldInfo fieldInfo)
                    {
                        // The whole member value is replaced, so a repeated element overwrites
                        // earlier occurrences and the last one wins.
                        fieldInfo.SetValue(e.ObjectBeingDeserialized, val);
                    }
                    else if (member is PropertyInfo propertyInfo)
                    {
                        propertyInfo.SetValue(e.ObjectBeingDeserialized, val);
                    }
                }
                catch
                {
                    /* Eat up all so the serialization can continue. */
                }
            }
        }
    } //  XmlSynonymSerializer
}
