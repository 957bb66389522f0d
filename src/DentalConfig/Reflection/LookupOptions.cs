using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Runtime.CompilerServices;

namespace DentalConfig.Reflection
{
	/// <summary>
	/// A model containing specific options for <see cref="AssemblyMetadata.GetTypesImplementingOrExtending{TLookupType}(LookupOptions)"/>.
	/// </summary>
	public sealed record LookupOptions
	{
		internal bool CanInspectType(TypeDefinition typeDefinition, string fullTypeName)
		{
			// An empty include list lets every name through. Names are compared in full
			// according to StringComparison.
			if (IncludeTypeNames.Count > 0 &&
				!IncludeTypeNames.Contains(fullTypeName, StringComparer.FromComparison(StringComparison)))
			{
				return false;
			}

			// Exclusion runs after inclusion, so a name in both lists is rejected.
			if (ExcludeTypeNames.Count > 0 &&
				ExcludeTypeNames.Contains(fullTypeName, StringComparer.FromComparison(StringComparison)))
			{
				return false;
			}

			// && binds tighter than ||, so each kind test pairs with its own flag. Abstract,
			// non-public and interface types are rejected unless their flag is set. Interfaces
			// carry the abstract flag too, so they also need IncludeAbstractTypes.
			if (TypeAttribute.IsAbstract(typeDefinition) && !IncludeAbstractTypes ||
				TypeAttribute.IsNonPublic(typeDefinition) && !IncludeNonPublicTypes ||
				TypeAttribute.IsInterface(typeDefinition) && !IncludeInterfaceTypes)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the default instance provided to all <see cref="AssemblyMetadata"/> members.
		/// </summary>
		public static LookupOptions Default { get; } = new();

		/// <summary>
		/// Gets or sets a value indicating whether type hierarchies will also be inspected (eg. all base types).
		/// </summary>
		public bool InspectBaseTypes { get; init; } = true;

		/// <summary>
		/// Gets or sets a value indicating whether all type names regardless of accessibility will be inspected.
		/// </summary>
		public bool IncludeNonPublicTypes { get; init; }

		/// <summary>
		/// Gets or sets a value indicating whether all type names will also inspected when they're abstract in nature.
		/// </summary>
		public bool IncludeAbstractTypes { get; init; }

		/// <summary>
		/// Gets or sets a value indicating whether all type names will also inspected when they're interface definitions in
		/// nature.
		/// </summary>
		public bool IncludeInterfaceTypes { get; init; }

		/// <summary>
		/// Gets or sets a value indicating how assembly names are considered when doing a comparison.
		/// </summary>
		public AssemblyNameComparison AssemblyNameComparison { get; init; } = AssemblyNameComparison.Name;

		/// <summary>
		/// Gets or sets the sequence of full type names that should not be included in the results, regardless of the value of
		/// <see cref="IncludeTypeNames"/>. This is a full match (with assembly names). To match a different behavior, see
		/// the <see cref="StringComparison"/> property.
		/// </summary>
		public IReadOnlyList<string> ExcludeTypeNames { get; init; } = Array.Empty<string>();

		/// <summary>
		/// Gets or sets the sequence of full type names that can be included in the results, if possible. This is a full
		/// match (with assembly names). To match a different behavior, see the <see cref="StringComparison"/> property.
		/// </summary>
		public IReadOnlyList<string> IncludeTypeNames { get; init; } = Array.Empty<string>();

		/// <summary>
		/// Gets or sets a value indicating how selector strings are handled when comparing names.
		/// </summary>
		public StringComparison StringComparison { get; init; } = StringComparison.Ordinal;
	}
}
