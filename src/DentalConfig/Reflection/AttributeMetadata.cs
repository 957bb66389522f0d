using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;

namespace DentalConfig.Reflection
{
	/// <summary>
	/// Represents a <see cref="CustomAttribute"/> defined on an <see cref="Assembly"/> or a specific <see cref="Type"/>.
	/// </summary>
	[DebuggerDisplay("AttributeMetadata(FullTypeName = {FullTypeName})")]
	public sealed class AttributeMetadata
	{
		internal AttributeMetadata(CustomAttribute attribute, string fullTypeName, AssemblyMetadata assembly)
		{
			// The provider turns type arguments into Type objects through Type.GetType, so the
			// types must be resolvable from this code.
			var value = attribute.DecodeValue(assembly.AttributeTypeProvider);

			FullTypeName = fullTypeName;
			// Order follows the constructor parameters. Array arguments decode as an
			// ImmutableArray of typed arguments and are converted to plain arrays.
			FixedArguments = value.FixedArguments.Select(arg => GetArgumentValue(arg)).ToArray();
			// Named arguments that share a name make ToDictionary throw.
			NamedArguments = value.NamedArguments.ToDictionary(arg => arg.Name, arg => arg.Value);
		}

		/// <summary>
		/// Gets the full (namespace-qualified) name for the Attribute type.
		/// </summary>
		public string FullTypeName { get; }

		/// <summary>
		/// Gets the sequence of fixed arguments for the current attribute instance.
		/// </summary>
		public IReadOnlyList<object?> FixedArguments { get; }

		/// <summary>
		/// Gets a dictionary of property name/value arguments for the current attribute instance.
		/// </summary>
		public IReadOnlyDictionary<string, object?> NamedArguments { get; }

		/// <summary>
		/// Attempts to fetch the <see cref="Type"/> object for the attribute defined in the current instance. If the type
		/// is not loaded, it can still be used at a later time.
		/// </summary>
		/// <returns>The <see cref="Type"/> instance for the attribute.</returns>
		public Type? GetAttributeType()
		{
			// A namespace-qualified name without an assembly part resolves only against the
			// calling assembly and the core library. Otherwise this returns null.
			return Type.GetType(FullTypeName);
		}

		/// <summary>
		/// Returns <see cref="CreateAttributeInstance(Type, bool)"/>, with <see langword="false"/> as the second
		/// argument.
		/// </summary>
		/// <typeparam name="TAttributeType">The type of attribute to build.</typeparam>
		/// <returns>An attribute instance, or <see langword="null"/> if the current type isn't compatible with the
		/// specified attribute.</returns>
		public TAttributeType? CreateAttributeInstance<TAttributeType>()
			where TAttributeType : Attribute
		{
			return CreateAttributeInstance(typeof(TAttributeType)) as TAttributeType;
		}

		/// <summary>
		/// Creates an instance of a specific attribute.
		/// </summary>
		/// <param name="attributeType">The <see cref="Type"/> to create.</param>
		/// <param name="throwOnError">If set to <see langword="true"/>, any errors will throw an exception.</param>
		/// <returns>An attribute instance, or <see langword="null"/> if <paramref name="throwOnError"/> is <see
		/// langword="false"/> and the current type isn't compatible with <paramref name="attributeType"/>.</returns>
		/// <exception cref="ArgumentNullException">The <paramref name="attributeType"/> is <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">No suitable constructor or property could be found on <paramref
		/// name="attributeType"/> while <paramref name="throwOnError"/> is <see langword="true"/>.</exception>
		public Attribute? CreateAttributeInstance(Type attributeType, bool throwOnError = false)
		{
			ArgumentNullException.ThrowIfNull(attributeType);

			var fixedTypes = FixedArguments.Select(value => value?.GetType()).ToArray();
			// The exact signature is tried first. After that, any constructor with the same arity
			// and element-wise compatible parameters is accepted.
			var ctor = GetConstructorOrDefault(attributeType, fixedTypes);
			if (ctor == null)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException($"No suitable constructor for type {attributeType.FullName} was found.");
				}
				else
				{
					return null;
				}
			}

			// Exceptions thrown by the constructor itself propagate whatever throwOnError is set
			// to.
			var instance = ctor.Invoke(FixedArguments.ToArray());
			foreach (var (name, value) in NamedArguments)
			{
				var property = attributeType.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				// When throwOnError is false, a missing property is skipped through the
				// null-conditional call below.
				if (property == null & throwOnError)
				{
					throw new InvalidOperationException($"The type {attributeType.FullName} does not have a property named {name}.");
				}

				try
				{
					property?.SetValue(instance, value);
				}
				catch (Exception e)
				{
					// Setter failures are swallowed unless throwOnError is set.
					if (throwOnError)
					{
						throw new InvalidOperationException($"The property {name} of type {attributeType.FullName} could not be updated.", e);
					}
				}
			}

			// Yields null when the constructed object is not an Attribute.
			return instance as Attribute;
		}

		internal static EntityHandle GetAttributeTypeHandle(CustomAttribute attribute, MetadataReader reader)
		{
			// A MethodDefinition constructor means the attribute type is defined in this assembly.
			// A MemberReference's parent is the referenced type. Other kinds give a nil handle.
			return attribute.Constructor.Kind switch
			{
				HandleKind.MethodDefinition => reader.GetMethodDefinition((MethodDefinitionHandle)attribute.Constructor).GetDeclaringType(),
				HandleKind.MemberReference => reader.GetMemberReference((MemberReferenceHandle)attribute.Constructor).Parent,
				_ => default
			};
		}

		private static ConstructorInfo? GetConstructorOrDefault(Type type, Type[] args)
		{
			var match = Array.IndexOf(args, null) < 0 ? type.GetConstructor(args) : null;
			if (match is not null)
			{
				return match;
			}

			foreach (var ctor in type.GetConstructors())
			{
				if (IsCompatibleConstructor(ctor, args))
				{
					return ctor;
				}
			}

			return null;
		}

		private static object? GetArgumentValue<TType>(CustomAttributeTypedArgument<TType> arg)
		{
			if (arg.Value is ImmutableArray<CustomAttributeTypedArgument<TType>> items)
			{
				var elementType = (arg.Type as Type)?.GetElementType() ?? typeof(object);
				var array = Array.CreateInstance(elementType, items.Length);
				for (var i = 0; i < items.Length; i++)
				{
					var item = GetArgumentValue(items[i]);
					array.SetValue(elementType.IsEnum && item is not null ? Enum.ToObject(elementType, item) : item, i);
				}

				return array;
			}

			return arg.Value;
		}

		private static bool IsCompatibleConstructor(ConstructorInfo ctor, Type[] args)
		{
			var parameters = ctor.GetParameters();
			// Arity must match exactly, so optional parameters are never filled in.
			if (parameters is null || parameters.Length != args.Length)
			{
				return false;
			}

			for (var i = 0; i < parameters.Length; i++)
			{
				var expected = parameters[i].ParameterType;
				var provided = args[i];
				if (expected.IsEquivalentTo(provided))
				{
					continue;
				}

				// Enum arguments are stored as their underlying integral value. For example, a
				// boxed Int32 matches an enum parameter whose underlying type is int.
				if (expected is { IsEnum: true } && expected.GetEnumUnderlyingType().IsEquivalentTo(provided))
				{
					continue;
				}

				if (provided is null && !expected.IsValueType)
				{
					continue;
				}

				return false;
			}

			return true;
		}
	}
}
