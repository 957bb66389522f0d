/*
 * Resolves the type signatures met while decoding custom attribute values into runtime Type
 * objects for one AssemblyMetadata. Primitive codes map straight to built-in types, and
 * single-dimension arrays are built from their element type. Type definitions and references are
 * turned into full names with TypeMetadata.GetFullTypeName and then looked up with Type.GetType. A
 * serialized name that Type.GetType cannot find falls back to object. Enum underlying types are
 * reported as primitive codes, which tells the decoder how to read each enum value.
 */
using System;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;

namespace DentalConfig.Reflection
{
	/// <summary>
	/// Provides a way to fetch <see cref="Type"/> info while loading <see cref="CustomAttribute"/> instances, without
	/// actually loading the underlying type (or relying on static assemblies).
	/// </summary>
	internal sealed class AttributeTypeProvider : ICustomAttributeTypeProvider<Type>, ISimpleTypeProvider<Type>, ISZArrayTypeProvider<Type>
	{
		/// <summary>
		/// Passed to TypeMetadata.GetFullTypeName so that handles are named from this assembly's
		/// metadata.
		/// </summary>
		private AssemblyMetadata Assembly { get; }

		public AttributeTypeProvider(AssemblyMetadata assembly)
		{
			Assembly = assembly;
		}

		/// <inheritdoc/>
		public Type GetSystemType() => typeof(Type);

		/// <inheritdoc/>
		public Type GetTypeFromSerializedName(string name) => Type.GetType(name) ?? typeof(object);

		/// <inheritdoc/>
		public PrimitiveTypeCode GetUnderlyingEnumType(Type type)
		{
			// Anything that is not an enum, null included, is treated as Int32-backed. Type codes
			// with no primitive counterpart, such as DateTime and Decimal, become Object, and
			// Empty and DBNull become Void. For example, an enum backed by byte gives
			// TypeCode.Byte and therefore PrimitiveTypeCode.Byte.
			return (type is { IsEnum: true } ? Type.GetTypeCode(Enum.GetUnderlyingType(type)) : TypeCode.Int32) switch
			{
				TypeCode.Boolean => PrimitiveTypeCode.Boolean,
				TypeCode.Byte => PrimitiveTypeCode.Byte,
				TypeCode.Char => PrimitiveTypeCode.Char,
				TypeCode.DateTime => PrimitiveTypeCode.Object,
				TypeCode.DBNull => PrimitiveTypeCode.Void,
				TypeCode.Decimal => PrimitiveTypeCode.Object,
				TypeCode.Double => PrimitiveTypeCode.Double,
				TypeCode.Empty => PrimitiveTypeCode.Void,
				TypeCode.Int16 => PrimitiveTypeCode.Int16,
				TypeCode.Int32 => PrimitiveTypeCode.Int32,
				TypeCode.Int64 => PrimitiveTypeCode.Int64,
				TypeCode.Object => PrimitiveTypeCode.Object,
				TypeCode.SByte => PrimitiveTypeCode.SByte,
				TypeCode.Single => PrimitiveTypeCode.Single,
				TypeCode.String => PrimitiveTypeCode.String,
				TypeCode.UInt16 => PrimitiveTypeCode.UInt16,
				TypeCode.UInt32 => PrimitiveTypeCode.UInt32,
				TypeCode.UInt64 => PrimitiveTypeCode.UInt64,
				_ => PrimitiveTypeCode.Object
			};
		}

		/// <summary>
		/// Only System.Type itself counts, matching what GetSystemType returns.
		/// </summary>
		public bool IsSystemType(Type type) => type == typeof(Type);

		/// <inheritdoc/>
		public Type GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind) => Type.GetType(TypeMetadata.GetFullTypeName(handle, Assembly))!;

		/// <inheritdoc/>
		public Type GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind)
		{
			var definition = reader.GetTypeReference(handle);
			// A resolution scope that is itself a type reference marks a nested type. The outer
			// type is resolved recursively, and the nested type is then found by its simple name,
			// whether public or not.
			if (definition.ResolutionScope.Kind == HandleKind.TypeReference)
			{
				return GetTypeFromReference(reader, (TypeReferenceHandle)definition.ResolutionScope, rawTypeKind)?.GetNestedType(reader.GetString(definition.Name), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)!;
			}

			// Top-level references are resolved by their full name through Type.GetType.
			return Type.GetType(TypeMetadata.GetFullTypeName(handle, Assembly))!;
		}

		/// <inheritdoc/>
		public Type GetSZArrayType(Type elementType) => elementType.MakeArrayType();

		/// <inheritdoc/>
		public Type GetPrimitiveType(PrimitiveTypeCode typeCode) => typeCode switch
		{
			PrimitiveTypeCode.Boolean => typeof(bool),
			PrimitiveTypeCode.Byte => typeof(byte),
			PrimitiveTypeCode.Char => typeof(char),
			PrimitiveTypeCode.Double => typeof(double),
			PrimitiveTypeCode.Int16 => typeof(short),
			PrimitiveTypeCode.Int32 => typeof(int),
			PrimitiveTypeCode.Int64 => typeof(long),
			PrimitiveTypeCode.IntPtr => typeof(IntPtr),
			PrimitiveTypeCode.SByte => typeof(sbyte),
			PrimitiveTypeCode.Single => typeof(float),
			PrimitiveTypeCode.String => typeof(string),
			PrimitiveTypeCode.TypedReference => typeof(TypedReference),
			PrimitiveTypeCode.UInt16 => typeof(ushort),
			PrimitiveTypeCode.UInt32 => typeof(uint),
			PrimitiveTypeCode.UInt64 => typeof(ulong),
			PrimitiveTypeCode.UIntPtr => typeof(UIntPtr),
			PrimitiveTypeCode.Void => typeof(void),
			_ => typeof(object)
		};
	}
}
