using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace DentalConfig.Reflection
{
	/// <summary>
	/// Provides access to <see cref="Assembly"/> metadata without the need to load the underlying type information in order to inspect it.
	/// </summary>
	public sealed class AssemblyMetadata : IDisposable
	{
		private readonly PEReader _peReader;
		private bool _disposed;

		/// <summary>
		/// Creates a new <see cref="AssemblyMetadata"/> instance by loading the file from the provided <paramref
		/// name="assemblyPath"/> and inspecting its contents.
		/// </summary>
		/// <param name="assemblyPath">The path to the assembly to inspect.</param>
		/// <returns>A new instance with the metadata from the assembly.</returns>
		/// <exception cref="ArgumentNullException">The <paramref name="assemblyPath"/> is <see langword="null"/>.</exception>
		public static AssemblyMetadata Load(string assemblyPath)
		{
			ArgumentNullException.ThrowIfNull(assemblyPath);

			// The file opens with FileShare.Read so other readers can still open it. Passing
			// leaveOpen as false makes the PEReader own the stream, so it is closed when this
			// instance is disposed.
			return Load(File.Open(assemblyPath, FileMode.Open, FileAccess.Read, FileShare.Read), leaveOpen: false);
		}

		/// <summary>
		/// Creates a new <see cref="AssemblyMetadata"/> instance by inspecting the contents of the provided <paramref
		/// name="stream"/>.
		/// </summary>
		/// <param name="stream">The <see cref="Stream"/> to inspect.</param>
		/// <param name="leaveOpen">If left in <see langword="false"/>, the input stream would be disposed as soon as the metadata is
		/// loaded.</param>
		/// <returns>A new instance with the metadata from the assembly in <paramref name="stream"/>.</returns>
		/// <exception cref="ArgumentNullException">The <paramref name="stream"/> is <see langword="null"/>.</exception>
		public static AssemblyMetadata Load(Stream stream, bool leaveOpen)
		{
			ArgumentNullException.ThrowIfNull(stream);

			// With the default options the PEReader owns the stream and closes it when the reader
			// is disposed. LeaveOpen leaves the stream to the caller.
			var options = leaveOpen ? PEStreamOptions.LeaveOpen : default;
			var reader = new PEReader(stream, options);
			try
			{
				return new AssemblyMetadata(reader);
			}
			catch
			{
				reader.Dispose();
				throw;
			}
		}

		private AssemblyMetadata(PEReader reader)
		{
			_peReader = reader;
			// The metadata and assembly definition are read here, so an image without them fails
			// inside Load rather than on a later query.
			MetadataReader = reader.GetMetadataReader();
			AssemblyName = MetadataReader.GetAssemblyDefinition().GetAssemblyName();
			// Handles only have meaning for this MetadataReader, so each instance keeps its own
			// name cache.
			FullTypeNameCache = new Dictionary<EntityHandle, string>();
			// The reader and cache are assigned first because the provider is handed this instance
			// while it is still being built.
			AttributeTypeProvider = new(this);
		}

		/// <summary>
		/// Gets the full <see cref="AssemblyName"/> for the current assembly.
		/// </summary>
		public AssemblyName AssemblyName { get; }

		/// <summary>
		/// Gets the sequence of attributes defined on the current assembly.
		/// </summary>
		/// <returns>The sequence of <see cref="AttributeMetadata"/> instances on the current assembly.</returns>
		public IReadOnlyList<AttributeMetadata> GetAssemblyAttributes()
		{
			EnsureNotDisposed();

			var definition = MetadataReader.GetAssemblyDefinition();
			var attributes = definition.GetCustomAttributes();
			var offset = 0;
			var definitions = new AttributeMetadata[attributes.Count];
			foreach (var attributeHandle in attributes)
			{
				var attribute = MetadataReader.GetCustomAttribute(attributeHandle);
				var attributeTypeHandle = AttributeMetadata.GetAttributeTypeHandle(attribute, MetadataReader);
				var fullTypeName = TypeMetadata.GetFullTypeName(attributeTypeHandle, this);
				definitions[offset] = new(attribute, fullTypeName, this);
				offset++;
			}

			// The segment covers exactly the filled slots. An assembly with no attributes gives an
			// empty list.
			return new ArraySegment<AttributeMetadata>(definitions, 0, offset);
		}

		/// <summary>
		/// Gets the sequence of types all the types which are either implementing <typeparamref name="TLookupType"/> (if
		/// it's an interface type) or extending <typeparamref name="TLookupType"/> (if it's a class type).
		/// </summary>
		/// <typeparam name="TLookupType">The type to look for.</typeparam>
		/// <param name="options">The <see cref="LookupOptions"/> instance to use.</param>
		/// <returns>The sequence of <see cref="TypeMetadata"/> instances for all the applicable types.</returns>
		/// <exception cref="ArgumentNullException">The <paramref name="options"/> is <see langword="null"/>.</exception>
		public IReadOnlyList<TypeMetadata> GetTypesImplementingOrExtending<TLookupType>(LookupOptions options)
		{
			return GetTypesImplementingOrExtending(typeof(TLookupType), options);
		}

		/// <summary>
		/// Gets the sequence of types all the types which are either implementing <paramref name="lookupType"/> (if it's
		/// an interface type) or extending <paramref name="lookupType"/> (if it's a class type).
		/// </summary>
		/// <param name="lookupType">The <see cref="Type"/> to look for.</param>
		/// <param name="options">The <see cref="LookupOptions"/> instance to use.</param>
		/// <returns>The sequence of <see cref="TypeMetadata"/> instances for all the applicable types.</returns>
		/// <exception cref="ArgumentNullException">The <paramref name="options"/> is <see langword="null"/>.</exception>
		public IReadOnlyList<TypeMetadata> GetTypesImplementingOrExtending(Type lookupType, LookupOptions options)
		{
			ArgumentNullException.ThrowIfNull(lookupType);

			EnsureNotDisposed();

			// A null options value falls back to the shared Default instance.
			options ??= LookupOptions.Default;
			var list = new List<TypeMetadata>();

			foreach (var typeDefinitionHandle in MetadataReader.TypeDefinitions)
			{
				if (IsImplementingOrExtending(lookupType, typeDefinitionHandle, options, out var typeMetadata))
				{
					list.Add(typeMetadata);
				}
			}

			// The result is copied to an array, a fixed-size snapshot separate from the working
			// list.
			return list.ToArray();
		}

		/// <inheritdoc/>
		public void Dispose()
		{
			// Repeated calls are no-ops, so the reader is disposed only once.
			if (_disposed)
			{
				return;
			}

			_disposed = true;
			_peReader.Dispose();
		}

		internal MetadataReader MetadataReader { get; }

		internal AttributeTypeProvider AttributeTypeProvider { get; }

		internal IDictionary<EntityHandle, string> FullTypeNameCache { get; }

		internal AssemblyName? GetAssemblyNameForTypeHandle(EntityHandle handle)
		{
			// Handles that are neither references nor definitions, such as type specifications,
			// yield null.
			return handle.Kind switch
			{
				HandleKind.TypeReference => GetReferenceAssemblyName((TypeReferenceHandle)handle),
				HandleKind.TypeDefinition => MetadataReader.GetAssemblyDefinition().GetAssemblyName(),
				_ => null
			};
		}

		private void EnsureNotDisposed()
		{
			ObjectDisposedException.ThrowIf(_disposed, this);
		}

		private AssemblyName? GetReferenceAssemblyName(TypeReferenceHandle handle)
		{
			if (handle.IsNil)
			{
				return null;
			}

			var reference = MetadataReader.GetTypeReference(handle);
			var resolutionScope = reference.ResolutionScope;

			// An assembly reference names another assembly. A definition or module scope means
			// this assembly. A nested reference recurses to its enclosing type's scope. Anything
			// else yields null.
			return resolutionScope.Kind switch
			{
				HandleKind.AssemblyReference => MetadataReader.GetAssemblyReference((AssemblyReferenceHandle)resolutionScope).GetAssemblyName(),
				HandleKind.AssemblyDefinition or HandleKind.ModuleDefinition => MetadataReader.GetAssemblyDefinition().GetAssemblyName(),
				HandleKind.TypeReference => GetReferenceAssemblyName((TypeReferenceHandle)resolutionScope),
				_ => null
			};
		}

		private bool IsImplementingOrExtending(Type lookupType, TypeDefinitionHandle typeDefinitionHandle, LookupOptions options, out TypeMetadata? typeMetadata)
		{
			var definition = MetadataReader.GetTypeDefinition(typeDefinitionHandle);
			var full = TypeMetadata.GetFullTypeName(typeDefinitionHandle, this);
			// Name, visibility and kind filters apply only to the starting type. Base types
			// visited in the loop are not filtered.
			if (!options.CanInspectType(definition, full))
			{
				typeMetadata = null;
				return false;
			}

			// The walk ends once the handle becomes nil.
			while (!typeDefinitionHandle.IsNil)
			{
				var typeDefinition = MetadataReader.GetTypeDefinition(typeDefinitionHandle);
				if (lookupType.IsInterface && TypeMetadata.IsImplementing(lookupType, typeDefinition, this, options) ||
					lookupType.IsClass && TypeMetadata.IsExtending(lookupType, typeDefinition, this, options))
				{
					// The result always describes the starting type, even when a base type
					// produced the match.
					typeMetadata = new(definition, full, this);
					return true;
				}

				// Only base types defined in this assembly are followed. A base from another
				// assembly, or a generic instantiation, ends the walk. With InspectBaseTypes off,
				// only the starting type is tested.
				typeDefinitionHandle = options.InspectBaseTypes ? typeDefinition.BaseType.Kind switch
				{
					HandleKind.TypeDefinition => (TypeDefinitionHandle)typeDefinition.BaseType,
					HandleKind.TypeReference => default,
					HandleKind.TypeSpecification => default,
					_ => default,
				} : default;
			}

			typeMetadata = null;
			return false;
		}
	}
}
