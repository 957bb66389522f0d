using System;


namespace welnodor {
	/// <summary>
	/// Older marker, accepted like GenerateXmlSerializerIncludeAttribute on classes that are XML
	/// serialized; GenerateXmlSerializerInclude is preferred.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct)]
	[Serializable]
	public class GenerateXmlSerializerIgnoreAttribute : Attribute {
	}
}
