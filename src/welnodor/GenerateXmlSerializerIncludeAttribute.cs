/*
 * An attribute for assemblies, classes and structs, with an optional string field that is null by
 * default.
 */
using System;


namespace welnodor {
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct)]
	[Serializable]
	public class GenerateXmlSerializerIncludeAttribute : Attribute {
		public string IncludeTheseKnownTypesIfMissing = null;
	}
}
