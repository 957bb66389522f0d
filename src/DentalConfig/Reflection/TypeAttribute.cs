using System;
using System.Reflection;
using System.Reflection.Metadata;
using System.Runtime.CompilerServices;

namespace DentalConfig.Reflection
{
	/// <summary>
	/// Extensions for the <see cref="TypeAttributes"/> enumeration.
	/// </summary>
	internal static class TypeAttribute
	{
		/// <inheritdoc cref="TypeAttributes.Public"/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static bool IsPublic(TypeDefinition type)
		{
			// NestedFamORAssem covers every visibility bit. Only top-level public types pass, so
			// nested public types count as non-public.
			return (type.Attributes & TypeAttributes.NestedFamORAssem) == TypeAttributes.Public;
		}

		/// <inheritdoc cref="TypeAttributes.NotPublic"/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static bool IsNonPublic(TypeDefinition type)
		{
			return !IsPublic(type);
		}

		/// <inheritdoc cref="TypeAttributes.NestedFamily"/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static bool IsNested(TypeDefinition type)
		{
			// A nil declaring type means a top-level type.
			return type.GetDeclaringType() != default;
		}

		/// <inheritdoc cref="TypeAttributes.Interface"/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static bool IsInterface(TypeDefinition type)
		{
			// ClassSemanticsMask has the same single bit as Interface, so this is the interface
			// test.
			return (type.Attributes & TypeAttributes.ClassSemanticsMask) == TypeAttributes.ClassSemanticsMask;
		}

		/// <inheritdoc cref="TypeAttributes.Abstract"/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static bool IsAbstract(TypeDefinition type)
		{
			return (type.Attributes & TypeAttributes.Abstract) == TypeAttributes.Abstract;
		}

		/// <summary>
		/// Checks whether or not a given <see cref="TypeDefinition"/> is a class type.
		/// </summary>
		/// <param name="type">The input <see cref="TypeDefinition"/> instance.</param>
		/// <param name="assembly">The source <see cref="AssemblyMetadata"/> instance.</param>
		/// <returns>Whether or not <paramref name="type"/> is a class type.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static bool IsClass(TypeDefinition type, AssemblyMetadata assembly) => (type.Attributes & TypeAttributes.ClassSemanticsMask) == 0 && !IsValueType(type, assembly);

		/// <inheritdoc cref="TypeAttributes.Class"/>
		internal static bool IsValueType(TypeDefinition type, AssemblyMetadata assembly)
		{
			// Interfaces and System.Object have no base type.
			if (type.BaseType.IsNil)
			{
				return false;
			}

			// Only the direct base is compared, so types deriving from System.Enum do not count as
			// value types here.
			return string.Equals(TypeMetadata.GetFullTypeName(type.BaseType, assembly), "System.ValueType", StringComparison.Ordinal);
		}
	}
}
