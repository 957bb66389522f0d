/*
 * Reads XML from a stream or an XmlReader into a new or supplied object by reflection, using the
 * XmlRoot, XmlElement, XmlAttribute, XmlText, XmlIgnore and XmlArrayItem attributes of
 * System.Xml.Serialization. The public root overloads find the first element, check its name
 * against the type name, its XmlRoot name or caller-given aliases, and then pass control to a
 * recursive overload that picks a branch by type: primitive or string, enum, array, or complex
 * element with members and optional IList items. Each recursive call starts on the node it must
 * read and leaves the reader after what it read, which is why callers set a skipread flag instead
 * of reading again. Name-to-member maps are built once per type and kept in two static caches
 * under locks. A static flag taken from the command line switches on tracing of every step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace DentalConfig.Utils
{
    /// <summary>
    /// Holds only static members: the tracing flag, the node types to skip, the per-type member
    /// caches, and the deserializing methods that share them.
    /// </summary>
    public class XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer
    {

#pragma warning disable IDE1006 // static read only fields should have UpperCamelCase Name
        /// <summary>
        /// Set once when the type is initialized; any command line that contains this switch text
        /// anywhere, even inside a longer argument, turns on the Trace output used all through the
        /// class.
        /// </summary>
        public static bool DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer = Environment.CommandLine.Contains("/DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer");
#pragma warning restore IDE1006 // static read only fields should have UpperCamelCase Name
        
        /// <returns>type object that is deserialized from xml element with name "rootElement"</returns>
        public static object DeserializeXmlObjectDirect(Type objectType, Stream stream, ISet<string>? rootaliases = null, bool? tryDeserializeDefaultRootAlias = null, object? doNotCreateANewInstanceOfTheObjectButUseThisOneAsBase = null)
        {
#pragma warning disable CA2007XmlNotDispose
            // The XmlReader made here is disposed when the method returns, so the result must be
            // built fully before then.
            Stream? stream_ = stream;
            XmlReaderSettings xmlReaderSettings = new();
            // With CloseInput false, disposing the reader leaves the caller's stream open, so the
            // caller can still use or dispose it.
            xmlReaderSettings.CloseInput = false;
            using XmlReader reader = XmlReader.Create(stream_, xmlReaderSettings);
            // The null-forgiving operator only silences the nullable warning; a null result from
            // the reader overload is still passed on as null.
            return DeserializeXmlObjectDirect(objectType, reader, rootaliases, tryDeserializeDefaultRootAlias, doNotCreateANewInstanceOfTheObjectButUseThisOneAsBase)!;
#pragma warning restore CA2007XmlNotDispose
        }

        /// <summary>
        /// Root entry point on a reader: moves to the first element, accepts or rejects its name,
        /// then deserializes it with the recursive overload and traces the result. Any exception is
        /// traced when tracing is on and then rethrown unchanged.
        /// </summary>
        public static object? DeserializeXmlObjectDirect(Type objectType, XmlReader reader, ISet<string>? rootaliases = null, bool? tryDeserializeDefaultRootAlias = null, object? doNotCreateANewInstanceOfTheObjectButUseThisOneAsBase = null)
        {
            try
            {
                if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                {
                    System.Diagnostics.Trace.WriteLine("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer looks for root element for type " + objectType);
                }

                // Reads past the XML declaration, whitespace, comments and any other leading nodes
                // until an element is reached; if the reader already stands on an element nothing
                // is read. Input with no element at all raises EndOfStreamException.
                while (reader.NodeType != XmlNodeType.Element)
                {
                    if (!reader.Read())
                    {
                        throw new EndOfStreamException();
                    }
                }

                // Name is the qualified name as written, so a prefixed root such as "p:Config" has
                // to match with its prefix.
                string rootElementName = reader.Name;
                if (string.IsNullOrWhiteSpace(rootElementName))
                {
                    throw new XmlException("Root element has empty name");
                }

                bool isRootElementAccepted = false;

                // A null tryDeserializeDefaultRootAlias counts as true. The type name and XmlRoot
                // name are checked unless the caller passes false and also gives at least one
                // alias; with false and no aliases they are still checked, so some name is always
                // accepted.
                if (tryDeserializeDefaultRootAlias.GetValueOrDefault(true) || rootaliases == null || rootaliases.Count == 0)
                {
                    // string.Equals with no comparison argument is ordinal and case-sensitive: for
                    // a type named Settings, "Settings" is accepted and "settings" is not.
                    if (string.Equals(rootElementName, objectType.Name))
                    {
                        isRootElementAccepted = true;
                    }
                    else
                    {
                        // Only an XmlRoot attribute with a non-blank ElementName takes part; a
                        // namespace set on it is not compared.
                        XmlRootAttribute? xmlRootAttribute = objectType.GetCustomAttribute(typeof(XmlRootAttribute)) as XmlRootAttribute;
                        if (xmlRootAttribute != null && !string.IsNullOrWhiteSpace(xmlRootAttribute.ElementName) && string.Equals(rootElementName, xmlRootAttribute.ElementName))
                        {
                            isRootElementAccepted = true;
                        }
                    }
                }

                // Aliases are checked after the default names and also case-sensitively; a match
                // with any one alias accepts the root.
                if (!isRootElementAccepted && rootaliases != null && rootaliases.Count > 0 && rootaliases.Any(rootalias => string.Equals(rootElementName, rootalias)))
                {
                    isRootElementAccepted = true;
                }

                if (!isRootElementAccepted)
                {
                    throw new XmlException("Unexpected root element name:" + rootElementName + " for type " + objectType);
                }

                // Six arguments select the recursive overload; a null member info means no
                // XmlArrayItem names apply at the root, and depth starts at 0.
                object? result = DeserializeXmlObjectDirect(objectType, reader, null, doNotCreateANewInstanceOfTheObjectButUseThisOneAsBase, null, 0);

                if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                {
                    System.Diagnostics.Trace.WriteLine("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer returns: " + result);
                }
                return result;
            }
            catch (Exception ex)
            {
                if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                {
                    System.Diagnostics.Trace.WriteLine("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer failed with Exception: " + ex);
                }
                // A bare throw keeps the original stack trace and exception type for the caller.
                throw;
            }
        }

        /// <summary>
        /// Node kinds that XmlReaderSkipIgnoreableNodes steps over; all other node kinds stop it.
        /// </summary>
        static XmlNodeType[] ignoreNodeTypes =
        {
            XmlNodeType.Whitespace,
            XmlNodeType.SignificantWhitespace,
            XmlNodeType.Comment
        };

        /// <summary>
        /// Recursive worker. The reader must stand on the element for the value, or on a text node
        /// when a primitive or enum is read in place. miSubMemberInfoOrNull is the member whose
        /// XmlArrayItem attribute names array and collection items. The base object, when given, is
        /// filled in place of a new instance. Depth is used only in trace messages. Returns null
        /// for empty nullable values.
        /// </summary>
        public static object? DeserializeXmlObjectDirect(Type infoType, XmlReader reader, MemberInfo? miSubMemberInfoOrNull, object? doNotCreateANewInstanceOfTheObjectButUseThisOneAsBase = null, XmlTypeMapping? typeMappingOrNull_unused_variable = null, int Depth = 0)

        {
            // Any type mapping other than null is rejected at once, so callers must pass null
            // here.
            if (typeMappingOrNull_unused_variable != null) throw new NotImplementedException("typeMapping");

            // Moves over leading whitespace and comments, and reads the first node when the reader
            // has not yet started.
            XmlReaderSkipIgnoreableNodes(reader);
            object? retval = null;

            bool previousNodeTypeWasXmlElement = false;

            // Three states: true or false when an xsi:nil attribute holds those words in any case,
            // null when it is missing or holds anything else.
            bool? isNil = null;

            if (reader.HasAttributes)
            {
                // GetAttribute with one string matches the qualified name as written, so only an
                // attribute literally spelled with the prefix "xsi" is seen.
                var strisNil = reader.GetAttribute("xsi:nil");
                if (!string.IsNullOrWhiteSpace(strisNil))
                {
                    if (strisNil.ToLowerInvariant() == "true")
                    {
                        isNil = true;
                    }
                    else if (strisNil.ToLowerInvariant() == "false")
                    {
                        isNil = false;
                    }
                }
            }

            // For int? the underlying type is int; for non-Nullable types it is null and the type
            // itself is used below.
            var nullableUnderlyingType = Nullable.GetUnderlyingType(infoType);
            var infoTypeWithoutNullable = nullableUnderlyingType ?? infoType;

            // IsPrimitive covers bool, char, the integer types, float and double, but not decimal
            // or DateTime, which go on to the later branches.
            if (infoTypeWithoutNullable.IsPrimitive || infoTypeWithoutNullable == typeof(string))
            {
                // An empty element such as <Count/> gives null for int? or when xsi:nil is true,
                // "" for string, and an XmlException for plain int.
                if (reader.IsEmptyElement)
                {
                    if (nullableUnderlyingType != null || (isNil ?? false))
                    {
                        retval = null;
                    }
                    else if (infoTypeWithoutNullable == typeof(string))
                    {
                        retval = "";
                    }
                    else
                    {
                        throw new XmlException("DeserializeXmlObjectDirect - Type could not load empty value into non-nullable type " + infoType + " for name:" + reader.Name);
                    }
                    // Skip on an empty element moves to the next node after it.
                    reader.Skip();

                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    // On a text node the content is converted as it stands, with no surrounding
                    // element to consume.
                    retval = reader.ReadContentAs(infoTypeWithoutNullable, new XmlNamespaceResolverThatDoesNotImplementAnything());
                }
                else
                {
                    // ReadElementContentAs converts the element text by XML schema rules (for bool
                    // "true", "false", "1" or "0") and leaves the reader after the end tag.
                    retval = reader.ReadElementContentAs(infoTypeWithoutNullable, new XmlNamespaceResolverThatDoesNotImplementAnything());
                    previousNodeTypeWasXmlElement = false;
                }
            }
            else if (infoTypeWithoutNullable.IsEnum)
            {
                // Stays empty for an empty element, so it falls into the empty-string check below.
                string strenum = "";

                try
                {
                    // An element is read with its end tag; any other node, such as text, is read
                    // in place as its content.
                    if (!reader.IsEmptyElement)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            strenum = reader.ReadElementContentAsString();
                        }
                        else
                        {
                            strenum = reader.ReadContentAsString();
                        }
                    }
                    else reader.Skip();



                    // Blank enum text returns null at once for a nullable enum; for a plain enum
                    // the exception is wrapped by the catch below into an XmlException.
                    if (string.IsNullOrWhiteSpace(strenum))
                    {
                        if (nullableUnderlyingType != null) return null;
                        else throw new Exception("Empty string");
                    }
                    // For a Flags enum, bars and spaces become commas so Enum.Parse sees a list:
                    // "Read Write" becomes "Read,Write".
                    if (infoTypeWithoutNullable.GetCustomAttribute(typeof(FlagsAttribute)) != null)
                    {
                        strenum = strenum.Replace("|", ",");
                        strenum = strenum.Replace(" ", ",");
                        strenum = strenum.Trim();
                    }
                    // Enum.Parse here is case-sensitive and also accepts a number such as "3".
                    retval = Enum.Parse(infoTypeWithoutNullable, strenum);
                }
                catch (Exception ex)
                {
                    // Wraps every failure in this branch, including a bad name and the
                    // empty-string case, and keeps the text that was read in the message.
                    throw new XmlException("DeserializeXmlObjectDirect - Type could not load enum: " + infoType + " string:" + strenum, ex);
                }
            }
            else if (infoType.IsArray)
            {
                // Recorded so the end tag of the array can be checked after its items are read.
                var elementName = reader.Name;
                var itemType = infoType.GetElementType()!;
                var itemTypeWithoutNullable = Nullable.GetUnderlyingType(itemType) ?? itemType;
                // Items are gathered untyped first because their count is known only after the end
                // tag is reached.
                ArrayList arrayList = new ArrayList();

                // The XmlArrayItem attribute is read from the member that declares the array, not
                // from the item type.
                XmlArrayItemAttribute? xmlArrayItemAttribute = miSubMemberInfoOrNull != null ? miSubMemberInfoOrNull.GetCustomAttribute(typeof(XmlArrayItemAttribute)) as XmlArrayItemAttribute : null;
                // The CLR type name, for example "Int32" or "String"; item elements with this name
                // are always accepted as well as the mapped name.
                string itemTypeNameOverwrite = itemType.Name.ToString();
                string itemTypeName = itemTypeNameOverwrite;


                {

                    // An XmlArrayItem ElementName, when set, replaces the mapped name; items then
                    // match it or the CLR type name.
                    if (xmlArrayItemAttribute != null && !string.IsNullOrWhiteSpace(xmlArrayItemAttribute.ElementName))
                    {
                        itemTypeName = xmlArrayItemAttribute.ElementName;
                    }
                    else if (itemTypeWithoutNullable.IsPrimitive)
                    {
                        // Primitives whose type name starts with "Int" take XmlSerializer's item
                        // names: "long" for Int64, "short" for Int16 and "int" for the rest.
                        if (itemTypeWithoutNullable.Name.StartsWith("Int") || itemTypeWithoutNullable.Name.StartsWith("int"))
                        {
                            itemTypeName = itemTypeWithoutNullable == typeof(long) ? "long" : itemTypeWithoutNullable == typeof(short) ? "short" : "int";
                        }
                        else
                        {
                            // float and double take their XmlSerializer names; other primitives
                            // such as Boolean keep the CLR type name.
                            if (itemTypeWithoutNullable == typeof(float))
                            {
                                itemTypeName = "float";
                            }
                            else if (itemTypeWithoutNullable == typeof(double))
                            {
                                itemTypeName = "double";
                            }
                        }
                    }
                }

                // An empty array element such as <Values/> is skipped and yields an array of
                // length 0.
                if (!reader.IsEmptyElement)
                {
                    bool skipread = false;
                    // skipread is set after each item because the recursive call has already moved
                    // to the next node; reading again there would skip a following item. The loop
                    // stops at the first end tag or at the end of the input.
                    while ((skipread || reader.Read()) && reader.NodeType != XmlNodeType.EndElement)
                    {
                        skipread = false;
                        // Whitespace, and every other node that is neither element nor end tag, is
                        // passed over without effect.
                        if (reader.NodeType == XmlNodeType.Whitespace)
                        {

                        }

                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            string elementTypeName = reader.Name;
                            if (!string.IsNullOrWhiteSpace(elementTypeName))
                            {
                                // Item names compare case-insensitively with either name: for
                                // int[] both <int> and <Int32> are accepted, and any other element
                                // raises "Unexpected array header".
                                if (!string.Equals(elementTypeName, itemTypeNameOverwrite, StringComparison.InvariantCultureIgnoreCase) &&
                                    !string.Equals(elementTypeName, itemTypeName, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    throw new XmlException("Unexpected array header:" + elementTypeName);
                                }
                                // The array's own member info is passed on, so a nested array or
                                // collection item sees the same XmlArrayItem attribute.
                                object? arrayItem = XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer.DeserializeXmlObjectDirect(itemType, reader, miSubMemberInfoOrNull, null, typeMappingOrNull_unused_variable, Depth + 1);
                                arrayList.Add(arrayItem);

                                skipread = true;
                            }
                        }
                    }

                    // The end tag name is compared case-sensitively with the opening name before
                    // Read moves past it.
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        if (!string.Equals(reader.Name, elementName))
                        {
                            throw new XmlException("Unexpected array footer:" + reader.Name + " expected:" + elementName);
                        }
                        reader.Read();
                    }
                }
                else reader.Skip();

                // Copies the gathered items into an array of the real item type, so int[] is
                // returned and not object[].
                Array infos = Array.CreateInstance(itemType, arrayList.Count);
                for (int i = 0; i < arrayList.Count; i++)
                {
                    infos.SetValue(arrayList[i], i);
                }

                if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                {
                    // Joins the items' ToString texts with semicolons for the trace line only.
                    string l = string.Join(";", arrayList.ToArray());
                    System.Diagnostics.Trace.WriteLine("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer on Depth=" + Depth.ToString() + " deserialized array of type " + infoType + " with length:" + arrayList.Count.ToString() + " with content:" + l);
                }

                // Returns here directly, so the trailing skip at the end of the method does not
                // run for arrays.
                return infos;

            }

            else if (reader.NodeType == XmlNodeType.Element)
            {
                // Kept for the end-tag check and for error and trace messages.
                var elementName = reader.Name;
                if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                {
                    System.Diagnostics.Trace.WriteLine("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer on Depth=" + Depth.ToString() + " is starting to deserialize complex Element of type " + (infoType) + " with name " + elementName);
                }
                try
                {
                    // Becomes true only when the end tag or an empty element is consumed; it is
                    // checked after the member loop.
                    bool hasReadEndNode = false;

                    object? listItem = null;

                    try
                    {
                        // A supplied base object is filled in place; otherwise a public
                        // parameterless constructor is needed. For a Nullable type Activator gives
                        // null, which is handled next.
                        listItem = doNotCreateANewInstanceOfTheObjectButUseThisOneAsBase ?? Activator.CreateInstance(infoType);
                        // For a non-empty element of a Nullable struct type, the underlying struct
                        // is created so its members can be set.
                        if (listItem == null && nullableUnderlyingType != null && !reader.IsEmptyElement)
                        {
                            listItem = Activator.CreateInstance(nullableUnderlyingType);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new XmlException("DeserializeXmlObjectDirect - Type could not be created or loaded for complex ElementType: " + infoType + " for Element-Name: " + elementName, ex);
                    }
                    // null is allowed only for an empty element of a Nullable type, where null is
                    // returned as the value.
                    if (listItem == null)
                    {
                        if (nullableUnderlyingType == null || !reader.IsEmptyElement)
                        {
                            throw new XmlException("DeserializeXmlObjectDirect - Type could not be created: " + infoType + " Activator.CreateInstance returned null");
                        }
                    }


                    // Members are looked up on the underlying type for Nullable types, and the
                    // attribute-aware cached map is used.
                    IReadOnlyDictionary<string, MemberInfo> memberInfosByNameForXmlDeserializationPurposes = GetMemberInfosByNameForXmlDeserializationPurposes(nullableUnderlyingType ?? infoType);

                    // Attributes are applied before child elements, so a child element with the
                    // same member name set later overwrites the attribute value.
                    if (reader.HasAttributes)
                    {
                        // Walks every mapped member and uses those with XmlAttribute; the
                        // attribute name is its AttributeName, else the map key, which may be an
                        // XmlElement name.
                        foreach (var memberInfoName in memberInfosByNameForXmlDeserializationPurposes.Keys)
                        {

                            var memberInfo = memberInfosByNameForXmlDeserializationPurposes[memberInfoName];

                            PropertyInfo? pi = memberInfo as PropertyInfo;
                            FieldInfo? fi = memberInfo as FieldInfo;

                            if (!(pi == null && fi == null))
                            {
                                var memberType = pi != null ? pi.PropertyType : fi!.FieldType;

                                XmlAttributeAttribute? xmlAttribute = memberInfo.GetCustomAttribute(typeof(XmlAttributeAttribute)) as XmlAttributeAttribute;

                                if (xmlAttribute != null)
                                {
                                    var strval = reader.GetAttribute(!string.IsNullOrWhiteSpace(xmlAttribute.AttributeName) ? xmlAttribute.AttributeName : memberInfoName);
                                    // A missing attribute leaves the member at the value the
                                    // constructor or base object gave it.
                                    if (strval != null)
                                    {
                                        try
                                        {
                                            object? obj = null;
                                            var memberTypeWithoutNullable = Nullable.GetUnderlyingType(memberType) ?? memberType;
                                            // Booleans accept true or false in any case, then any
                                            // integer: "1" and "-5" give true, "0" gives false.
                                            // Other text gives false for bool and null for bool?.
                                            if (memberType == typeof(bool) || memberType == typeof(bool?))
                                            {
                                                strval = strval.ToLowerInvariant().Trim();
                                                if (bool.TryParse(strval, out bool parsed))
                                                {
                                                    obj = parsed;
                                                }
                                                else
                                                {
                                                    // NumberStyles.Any with a null format provider
                                                    // parses by the current culture's number rules.
                                                    if (long.TryParse(strval, System.Globalization.NumberStyles.Any, null, out long l))
                                                    {
                                                        obj = (l != 0);
                                                    }
                                                    else
                                                    {
                                                        if (memberType == typeof(bool?))
                                                        {
                                                            obj = null;
                                                        }
                                                        else
                                                        {
                                                            obj = false;
                                                        }
                                                    }
                                                }
                                                // The parsed value is already a bool, so this
                                                // conversion keeps it as it is; a null for bool?
                                                // stays null.
                                                obj = obj == null ? null : Convert.ChangeType(obj, memberTypeWithoutNullable);
                                            }
                                            else
                                            {
                                                // Every other type, including enums and strings,
                                                // goes through the shared converter with invariant
                                                // culture.
                                                obj = ConvertAttributeOrTextValue(strval, memberTypeWithoutNullable);
                                            }


                                            if (memberInfo is PropertyInfo)
                                            {
                                                (memberInfo as PropertyInfo)!.SetValue(listItem, obj);
                                            }
                                            else
                                            {
                                                (memberInfo as FieldInfo)!.SetValue(listItem, obj);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                                            {
                                                System.Diagnostics.Trace.WriteLine("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer failed apply Xml-Attribute " + xmlAttribute.AttributeName + " with value " + strval + " to property of type " + infoType + " with name " + memberInfoName + ", Exception:" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                                            }
                                            // Both failures, in conversion and in setting the
                                            // member, are wrapped with the member name, its type
                                            // and the raw value.
                                            throw new XmlException("DeserializeXmlObjectDirect - Type could not be created or loaded: " + infoType + " becaue member deserialization failed for member:" + memberInfoName + " of type:" + memberType + " failed apply Xml-Attribute " + xmlAttribute.AttributeName + " with value " + strval, ex);
                                        }
                                    }

                                }
                            }
                        }
                    }

                    // An empty element carries only attributes, so the object is returned as it
                    // now stands and Skip moves past the element.
                    if (reader.IsEmptyElement)
                    {
                        hasReadEndNode = true;
                        reader.Skip();

                        return listItem;
                    }
                    else
                    {
                        //Load Element Properties for non empty element
                        HashSet<string> readmemberinfosByName = new();

                        bool skipread = false;
                        // skipread stops a second Read when the last step already moved the
                        // reader, which happens after every Skip or recursive call below.
                        while (skipread || reader.Read())
                        {
                            // Whitespace and comments between children are stepped over before the
                            // node kind is checked.
                            XmlReaderSkipIgnoreableNodes(reader);
                            skipread = false;

                            if (reader.NodeType != XmlNodeType.None)
                            {

                                // The end tag must match the opening name case-sensitively; Skip
                                // then moves past it and the loop ends.
                                if (reader.NodeType == XmlNodeType.EndElement)
                                {
                                    previousNodeTypeWasXmlElement = false;

                                    if (!string.Equals(reader.Name, elementName))
                                    {
                                        throw new XmlException("Unexpected Element footer:" + reader.Name + " expected:" + elementName);
                                    }
                                    reader.Skip();
                                    hasReadEndNode = true;
                                    break;
                                }
                                else if (reader.NodeType == XmlNodeType.Text)
                                {
                                    // Text inside a complex element goes to the single member
                                    // marked XmlText; a second XmlText member raises an exception
                                    // when text is present.
                                    bool hasSetTextPropertyValue = false;
                                    foreach (var memberInfoName in memberInfosByNameForXmlDeserializationPurposes.Keys)
                                    {

                                        var memberInfo = memberInfosByNameForXmlDeserializationPurposes[memberInfoName];

                                        PropertyInfo? pi = memberInfo as PropertyInfo;
                                        FieldInfo? fi = memberInfo as FieldInfo;

                                        if (!(pi == null && fi == null))
                                        {
                                            var memberType = pi != null ? pi.PropertyType : fi!.FieldType;

                                            XmlTextAttribute? xmlTextAttribute = memberInfo.GetCustomAttribute(typeof(XmlTextAttribute)) as XmlTextAttribute;

                                            if (xmlTextAttribute != null)
                                            {
                                                // ReadInnerXml in this message reads the node while
                                                // the exception is built.
                                                if (hasSetTextPropertyValue) throw new Exception("Unexpected Text-XmlNodeType for complex Type that has more than one XmlText-Attribute (it should be unique):" + reader.ReadInnerXml());
                                                try
                                                {
                                                    // The raw text is converted as an attribute value is.
                                                    object? val = ConvertAttributeOrTextValue(reader.Value, Nullable.GetUnderlyingType(memberType) ?? memberType);
                                                    if (memberInfo is PropertyInfo)
                                                    {
                                                        (memberInfo as PropertyInfo)!.SetValue(listItem, val);
                                                    }
                                                    else
                                                    {
                                                        (memberInfo as FieldInfo)!.SetValue(listItem, val);
                                                    }
                                                    // After the text is set, skipread stays false, so
                                                    // the loop reads on to the next node.
                                                    hasSetTextPropertyValue = true;
                                                }
                                                catch (Exception ex)
                                                {
                                                    if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                                                    {
                                                        System.Diagnostics.Trace.WriteLine("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer failed to load Xml-Text into XmlText-Attribute to property of type " + infoType + " with name " + memberInfoName + ", Exception:" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                                                    }
                                                    throw new XmlException("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer failed to load Xml-Text into XmlText-Attribute to property of type " + infoType + " with name " + memberInfoName, ex);
                                                }

                                            }
                                        }

                                    }

                                    // Text with no XmlText member to take it is an error, not
                                    // silently dropped.
                                    if (!hasSetTextPropertyValue)
                                        throw new Exception("Unexpected Text-XmlNodeType:" + reader.ReadInnerXml());


                                }
                                else if (reader.NodeType == XmlNodeType.Element)
                                {


                                    // When the object itself is an IList, such as a List<T>, child
                                    // elements that are not members can be added as items.
                                    bool listItemIsList = listItem != null && listItem is System.Collections.IList;
                                    System.Collections.IList? listItemList = listItem as System.Collections.IList;

                                    // The item type comes from ReflectionHelper, and by default
                                    // its type name is the element name expected for items.
                                    var collectionMemberType = listItemIsList ? ReflectionHelper.GetElementTypeOfArrayOrListOrCollection(listItem!.GetType()!) : null;
                                    var namehintForCollectionMemberBasedOnCollectionMemberInfo = collectionMemberType != null ? collectionMemberType.Name : null;

                                    if (collectionMemberType != null)
                                    {
                                        // An XmlArrayItem ElementName on the member that holds
                                        // this collection overrides the default item name.
                                        XmlArrayItemAttribute? xmlArrayItemAttribute = miSubMemberInfoOrNull != null ? miSubMemberInfoOrNull.GetCustomAttribute(typeof(XmlArrayItemAttribute)) as XmlArrayItemAttribute : null;

                                        if (xmlArrayItemAttribute != null && !string.IsNullOrWhiteSpace(xmlArrayItemAttribute.ElementName))
                                        {
                                            namehintForCollectionMemberBasedOnCollectionMemberInfo = xmlArrayItemAttribute.ElementName;
                                        }
                                    }

                                    // Names are looked up case-sensitively, because the cached
                                    // dictionaries use the default string comparer.
                                    var memberName = reader.Name;

                                    if (memberInfosByNameForXmlDeserializationPurposes.TryGetValue(memberName, out var memberInfo))
                                    {
                                        PropertyInfo? pi = memberInfo as PropertyInfo;
                                        FieldInfo? fi = memberInfo as FieldInfo;

                                        if (!(pi == null && fi == null))
                                        {
                                            // XmlIgnore members are skipped with the whole
                                            // element; this trace line is written even when
                                            // tracing is switched off.
                                            if (memberInfo.GetCustomAttribute(typeof(XmlIgnoreAttribute)) != null)
                                            {
                                                reader.Skip();
                                                skipread = true;
                                                System.Diagnostics.Trace.WriteLine("DeserializeXmlObjectDirect discarding XmlIgnore member:" + (memberName) + " on type:" + (infoType));
                                            }
                                            else
                                            {
                                                if (fi != null)
                                                {
                                                    // Static, non-public and readonly fields are skipped
                                                    // with their whole element, and continue starts the
                                                    // next loop pass without reading again.
                                                    if (fi.IsStatic || !fi.IsPublic || fi.IsInitOnly)
                                                    {
                                                        reader.Skip();
                                                        skipread = true;
                                                        System.Diagnostics.Trace.WriteLine("DeserializeXmlObjectDirect discarding Static or Non-Public Field member:" + (memberName) + " on type:" + (infoType));
                                                        continue;

                                                    }
                                                }
                                                else if (pi != null)
                                                {
                                                    // Properties without a public setter are skipped the
                                                    // same way, so get-only collections are not filled
                                                    // from XML here.
                                                    if (!pi.CanWrite || pi.GetSetMethod() == null || !pi.GetSetMethod()!.IsPublic)
                                                    {
                                                        reader.Skip();
                                                        skipread = true;
                                                        System.Diagnostics.Trace.WriteLine("DeserializeXmlObjectDirect discarding Unwritable or Non-Public property member:" + (memberName) + " on type:" + (infoType));
                                                        continue;
                                                    }
                                                }

                                                {
                                                    //Property or Field load
                                                    var memberType = pi != null ? pi.PropertyType : fi!.FieldType;

                                                    if (memberType != null)
                                                    {
                                                        var memberName2 = memberInfo.Name;

                                                        //ignore doubletouched member with exact same name
                                                        if (!readmemberinfosByName.Add(memberName))
                                                        {
                                                            if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                                                            {
                                                                System.Diagnostics.Trace.WriteLine("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer on Depth=" + Depth.ToString() + " sets property of Element " + elementName + " of type '" + infoType + "' with name '" + memberName2 + "' of MemberType " + memberType + " ignores duplicate entry value in the xml'");

                                                            }
                                                            reader.Skip();
                                                            skipread = true;
                                                        }
                                                        else
                                                        {
                                                            try
                                                            {

                                                                // The member info is passed on so XmlArrayItem on
                                                                // this member names the items of an array or
                                                                // collection value.
                                                                object memberValue = DeserializeXmlObjectDirect(memberType, reader, memberInfo, null, typeMappingOrNull_unused_variable, Depth + 1)!;

                                                                // The recursive call has already moved past the
                                                                // child, so the next pass must not read again.
                                                                skipread = true;

                                                                if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                                                                {
                                                                    System.Diagnostics.Trace.WriteLine("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer on Depth=" + Depth.ToString() + " sets property of Element " + elementName + " of type '" + infoType + "' with name '" + memberName2 + "' of MemberType " + memberType + " to value '" + memberValue + "'");
                                                                }

                                                                // PropertyInfo and FieldInfo set values in different
                                                                // ways, so the member kind is checked again here.
                                                                if (memberInfo is PropertyInfo)
                                                                {
                                                                    (memberInfo as PropertyInfo)!.SetValue(listItem, memberValue);
                                                                }
                                                                else
                                                                {
                                                                    (memberInfo as FieldInfo)!.SetValue(listItem, memberValue);
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                                                                {
                                                                    System.Diagnostics.Trace.WriteLine("XmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer failed to create property of type " + infoType + " with name " + memberName2 + ", Exception:" + ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex));
                                                                }

                                                                // Each level wraps the inner failure, so a deep
                                                                // failure gives a chain of XmlExceptions naming each
                                                                // type on the way down.
                                                                throw new XmlException("DeserializeXmlObjectDirect - Type could not be created or loaded: " + infoType + " becaue member deserialization failed for member:" + memberName2 + " of type:" + memberType, ex);
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (namehintForCollectionMemberBasedOnCollectionMemberInfo != null && string.Equals(memberName, namehintForCollectionMemberBasedOnCollectionMemberInfo, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // The item is read as the collection's item type and added
                                        // to the list itself, not to a member.
                                        object? collectionItem = DeserializeXmlObjectDirect(collectionMemberType!, reader, miSubMemberInfoOrNull, null, typeMappingOrNull_unused_variable, Depth + 1);
                                        skipread = true;

                                        // A null item, such as one from an empty element of a
                                        // Nullable type, is left out of the list and only traced.
                                        if (collectionItem == null)
                                        {
                                            if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                                            {
                                                System.Diagnostics.Trace.WriteLine("DeserializeXmlObjectDirect failed to deserialize collection member:" + memberName + " on type:" + (infoType) + " collection member type:" + collectionMemberType);
                                            }
                                        }
                                        else
                                        {
                                            listItemList!.Add(collectionItem);
                                        }

                                    }
                                    else
                                    {
                                        // Elements with no matching member and no matching item
                                        // name are skipped with all their content, so unknown XML
                                        // does not fail.
                                        reader.Skip();
                                        skipread = true;

                                        if (DebugTraceXmlDeserializerBasedOnReflectionWithoutMicrosoftXmlSerializer)
                                        {
                                            System.Diagnostics.Trace.WriteLine("DeserializeXmlObjectDirect discarding unknown member:" + (memberName) + " on type:" + (infoType));
                                        }

                                    }
                                }
                                else
                                {
                                    // Node kinds not handled above, such as CDATA sections or
                                    // processing instructions, stop the read with their content in
                                    // the message.
                                    throw new Exception("Unexpected XmlNodeType:" + reader.NodeType.ToString() + " content:" + reader.ReadInnerXml());
                                }
                            }
                        }

                        // The loop also ends when Read fails at the end of the input; without a
                        // matched end tag that is an error.
                        if (!hasReadEndNode)
                        {
                            throw new XmlException("DeserializeXmlObjectDirect - End of node was not found for complex Element " + elementName);
                        }

                        return listItem;
                    }
                }
                catch (Exception ex)
                {
                    // Every failure in the complex branch is wrapped once more with the type being
                    // built, on top of any inner wrapping.
                    throw new XmlException("DeserializeXmlObjectDirect - Type could not be created or loaded: " + infoType, ex);
                }
            }
            else
            {
                // Reached when the type is not primitive, enum or array and the reader is not on
                // an element, for example a complex type met on a text node.
                throw new XmlException("DeserializeXmlObjectDirect - Type could not be created or loaded: " + infoType + " from XmlNodeType:" + reader.NodeType.ToString());
            }

            // Reached only after the primitive and enum branches; trailing whitespace and comments
            // are stepped over so the caller sees the next real node.
            XmlReaderSkipIgnoreableNodes(reader);

            if (previousNodeTypeWasXmlElement)
            {
                XmlReaderSkipIgnoreableNodes(reader);
                if (reader.NodeType != XmlNodeType.EndElement)
                {
                    throw new XmlException("Expected end of XmlElement");
                }
                reader.Read();
                XmlReaderSkipIgnoreableNodes(reader);
            }
            // The value from the primitive or enum branch; the other branches have already
            // returned or thrown.
            return retval;
        }


        /// <summary>
        /// memberinfos by member name
        /// caching was introduced because reflection performance is expensive, and this method is called often
        /// </summary>
        static Dictionary<Type, Dictionary<string, MemberInfo>> g_MemberInfosByNameForXmlDeserializationPurposes_consider_XmlSerializationAttributes = new();

        /// <summary>
        /// memberinfos by member raw name
        /// caching was introduced because reflection performance is expensive, and this method is called often
        /// </summary>
        static Dictionary<Type, Dictionary<string, MemberInfo>> g_MemberInfosByNameForXmlDeserializationPurposes_raw_names_ignoring_XmlSerializationAttributes = new();

        /// <summary>
        /// Gathers all properties and fields and their naming correctly according to the Xml Attributes
        /// </summary>
        public static IReadOnlyDictionary<string, MemberInfo> GetMemberInfosByNameForXmlDeserializationPurposes(Type infoType,bool considerXmlAttributesForTheNames=true)
        {
            // Both caches are always locked in the same order, the attribute-aware one first, so
            // two threads cannot each hold one lock and wait for the other.
            lock(g_MemberInfosByNameForXmlDeserializationPurposes_consider_XmlSerializationAttributes)
            {
                lock (g_MemberInfosByNameForXmlDeserializationPurposes_raw_names_ignoring_XmlSerializationAttributes)
                {



                    // A hit returns the stored dictionary itself; callers receive it as
                    // IReadOnlyDictionary.
                    if ((considerXmlAttributesForTheNames ? g_MemberInfosByNameForXmlDeserializationPurposes_consider_XmlSerializationAttributes : g_MemberInfosByNameForXmlDeserializationPurposes_raw_names_ignoring_XmlSerializationAttributes).TryGetValue(infoType, out var cachedObject))
                    {
                        return cachedObject;
                    }

                    // The building of the maps runs inside a BenchmarkToken scope named after the
                    // type, which is disposed when the maps are done.
                    using (new DentalConfig.Utils.Benchmarks.BenchmarkToken("GetMemberInfosByNameForXmlDeserializationPurposes(" + infoType.Name + ")"))
                    {
                        var nullableUnderlyingType = Nullable.GetUnderlyingType(infoType);

                        // GetProperties and GetFields with no arguments return public instance and
                        // static members, including inherited ones.
                        List<PropertyInfo> propertyInfos = (nullableUnderlyingType ?? infoType).GetProperties().ToList();
                        List<FieldInfo> fieldInfos = (nullableUnderlyingType ?? infoType).GetFields().ToList();

                        // retval maps XML names, with XmlElement names applied; the raw map uses
                        // CLR member names only. Both are built in one pass and cached together.
                        var retval = new Dictionary<string, MemberInfo>();
                        var retvalRawNamesIgnoringXmlAttributes = new Dictionary<string, MemberInfo>();
                        foreach (PropertyInfo p in propertyInfos)
                        {
                            // Raw names map each name to the last member seen with it.
                            retvalRawNamesIgnoringXmlAttributes[p.Name] = p;
                            
                            bool hasXmlElementAttribute = false;



                            // Each XmlElement with a non-blank ElementName adds that name as a
                            // key, so one member can be reached by several names.
                            foreach (var x in p.GetCustomAttributes(typeof(XmlElementAttribute)))
                            {
                                var xmlElementAttribute = x as XmlElementAttribute;
                                if (xmlElementAttribute != null && !string.IsNullOrWhiteSpace(xmlElementAttribute.ElementName))
                                {
                                    var collectionType = ReflectionHelper.GetElementTypeOfArrayOrListOrCollection(p.PropertyType);
                                    // The attribute covers the member when it has no Type, names
                                    // the member type, or names the collection item type or a
                                    // subclass of it. Then the CLR name is not added:
                                    // [XmlElement("Nm")] on Name gives key "Nm" only.
                                    if (xmlElementAttribute.Type == null || xmlElementAttribute.Type == p.PropertyType ||
                                        ((collectionType != null) && (xmlElementAttribute.Type == collectionType || xmlElementAttribute.Type.IsSubclassOf(collectionType))))
                                    {
                                        hasXmlElementAttribute = true;
                                    }

                                    // A name already taken is kept only when the new member is
                                    // XmlIgnore; otherwise the later member replaces it, so a
                                    // non-ignored member wins over an ignored one.
                                    if (!retval.ContainsKey(xmlElementAttribute.ElementName) || (p.GetCustomAttributes(typeof(XmlIgnoreAttribute)).Count() == 0))
                                        retval[xmlElementAttribute.ElementName] = p;
                                }
                            }
                            // Members with no covering XmlElement are reachable by their CLR name.
                            if (!hasXmlElementAttribute)
                            {

                                if (!retval.ContainsKey(p.Name) || (p.GetCustomAttributes(typeof(XmlIgnoreAttribute)).Count() == 0))
                                    retval[p.Name] = p;
                            }
                        }


                        // Fields are handled after properties with the same rules, so a
                        // non-ignored field replaces a property that has the same key.
                        foreach (FieldInfo f in fieldInfos)
                        {
                            retvalRawNamesIgnoringXmlAttributes[f.Name] = f;
                            bool hasXmlElementAttribute = false;
                            foreach (var x in f.GetCustomAttributes(typeof(XmlElementAttribute)))
                            {
                                var xmlElementAttribute = x as XmlElementAttribute;
                                if (xmlElementAttribute != null && !string.IsNullOrWhiteSpace(xmlElementAttribute.ElementName))
                                {
                                    var collectionType = ReflectionHelper.GetElementTypeOfArrayOrListOrCollection(f.FieldType);
                                    if (xmlElementAttribute.Type == null || xmlElementAttribute.Type == f.FieldType ||

                                        ((collectionType != null) && (xmlElementAttribute.Type == collectionType || xmlElementAttribute.Type.IsSubclassOf(collectionType))))
                                    {
                                        hasXmlElementAttribute = true;
                                    }

                                    if (!retval.ContainsKey(xmlElementAttribute.ElementName) || (f.GetCustomAttributes(typeof(XmlIgnoreAttribute)).Count() == 0))
                                        retval[xmlElementAttribute.ElementName] = f;
                                }
                            }
                            if (!hasXmlElementAttribute)
                            {
                                if (!retval.ContainsKey(f.Name) || (f.GetCustomAttributes(typeof(XmlIgnoreAttribute)).Count() == 0))
                                    retval[f.Name] = f;
                            }
                        }

                        // Both maps are stored for the type whatever
                        // considerXmlAttributesForTheNames is, so the next call for the same type
                        // is a hit in either cache.
                        g_MemberInfosByNameForXmlDeserializationPurposes_consider_XmlSerializationAttributes[infoType] = retval;
                        g_MemberInfosByNameForXmlDeserializationPurposes_raw_names_ignoring_XmlSerializationAttributes[infoType] = retvalRawNamesIgnoringXmlAttributes;

                        return considerXmlAttributesForTheNames ? retval : retvalRawNamesIgnoringXmlAttributes;
                    }
                }
            }
        }
        /// <summary>
        /// Converts an attribute or XmlText value to a type without Nullable: enums are parsed by
        /// name, flags written with spaces between names as XmlSerializer does; every other type
        /// is converted with Convert.ChangeType, culture-invariantly as XML writes numbers.
        /// </summary>
        static object ConvertAttributeOrTextValue(string value, Type typeWithoutNullable)
        {
            // Convert.ChangeType to string returns the text as it is, and numbers use the
            // invariant culture, so "1.5" becomes 1.5 for double whatever the machine culture is.
            return typeWithoutNullable.IsEnum ? Enum.Parse(typeWithoutNullable, value.Replace(' ', ',')) : Convert.ChangeType(value, typeWithoutNullable, System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Moves the reader to the next node that is not whitespace, significant whitespace or a
        /// comment, and reads the first node when the reader has not yet started.
        /// </summary>
        static void XmlReaderSkipIgnoreableNodes(XmlReader reader)
        {
            while (true)
            {
                // NodeType None means the reader has not started or has reached the end; a failed
                // Read then raises EndOfStreamException, which also happens when skipping reaches
                // the end of the input.
                if (reader.NodeType == XmlNodeType.None)
                {
                    if (!reader.Read())
                    {
                        throw new EndOfStreamException();
                    }
                }
                if (ignoreNodeTypes.Contains(reader.NodeType))
                {
                    // Skip on a whitespace or comment node moves to the following node; the loop
                    // then checks that node again.
                    reader.Skip();
                }
                else
                {
                    break;
                }
            }
        }

    }
}
