/*
 * Describes a type read through System.Reflection.Metadata. It records the type's kind, visibility
 * and defining assembly. Static helpers check whether a type definition extends or implements a
 * given runtime Type. IsExtending and IsImplementing pass each handle to IsEqualType. That method
 * resolves the handle's name through GetFullTypeName, then may also compare assembly names.
 * Resolved names are stored in the assembly's optional per-handle cache, so repeat lookups skip
 * the metadata reader.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Metadata;

namespace DentalConfig.Reflection;

/// <summary>
/// Represents a type found in an assembly using the Metadata Reader.
/// </summary>
public sealed class TypeMetadata
{
    internal TypeMetadata(TypeDefinition typeDefinition, string fullName, AssemblyMetadata assembly)
    {
        FullName = fullName;
        // The name comes from the reader's own assembly definition, so every type read from one
        // reader gets the same assembly name.
        AssemblyName = assembly.MetadataReader.GetAssemblyDefinition().GetAssemblyName();
        IsValueType = TypeAttribute.IsValueType(typeDefinition, assembly);
        IsInterface = TypeAttribute.IsInterface(typeDefinition);
        // Any type that is neither an interface nor a value type counts as a class, so delegates
        // are classes here.
        IsClass = !IsInterface && !IsValueType;
        IsPublic = TypeAttribute.IsPublic(typeDefinition);
        IsAbstract = TypeAttribute.IsAbstract(typeDefinition);
        IsNested = TypeAttribute.IsNested(typeDefinition);
    }

    public string FullName { get; }
    public bool IsPublic { get; }
    public bool IsNested { get; }
    public bool IsClass { get; }
    public bool IsValueType { get; }
    public bool IsInterface { get; }
    public bool IsAbstract { get; }
    public AssemblyName AssemblyName { get; }

    /// <summary>
    /// Gets the full name of a type from a given handle.
    /// Full Name means including the namespaces and the containing type for nested types.
    /// This method uses a cache for already found type names.
    /// </summary>
    internal static string GetFullTypeName(EntityHandle handle, AssemblyMetadata assembly)
    {
        // The cache may be null; then the comparison to true fails, and each lookup reads the
        // metadata again without storing anything.
        if (assembly.FullTypeNameCache?.TryGetValue(handle, out var fullTypeName) == true)
        {
            return fullTypeName;
        }

        var reader = assembly.MetadataReader;
        switch (handle.Kind)
        {
            // A type reference is named only from its namespace and name, for example
            // "System.Object".
            case HandleKind.TypeReference:
                {
                    var typeDefinition = reader.GetTypeReference((TypeReferenceHandle)handle);
                    return CacheTypeNameAndReturn(ToFullTypeName(typeDefinition.Namespace, typeDefinition.Name, reader), handle, assembly);
                }

            case HandleKind.TypeDefinition:
                {
                    var typeDefinition = reader.GetTypeDefinition((TypeDefinitionHandle)handle);
                    var typeName = string.Empty;
                    // Nested types recurse through their declaring type and add a "+" after it.
                    // Nested definitions usually carry an empty namespace, so Inner inside
                    // Ns.Outer becomes "Ns.Outer+" + "Inner" = "Ns.Outer+Inner", which matches
                    // Type.FullName.
                    if (typeDefinition.IsNested)
                    {
                        var declaringTypeName = GetFullTypeName(typeDefinition.GetDeclaringType(), assembly) + "+";
                        typeName += declaringTypeName;
                    }

                    return CacheTypeNameAndReturn(typeName + ToFullTypeName(typeDefinition.Namespace, typeDefinition.Name, reader), handle, assembly);
                }
        }

        // Any other handle kind, such as a type specification, yields an empty string. It is not
        // cached and never equals a non-empty FullName.
        return string.Empty;
    }

    internal static bool IsExtending(Type lookupType, TypeDefinition typeDefinition, AssemblyMetadata assembly, LookupOptions options)
    {
        // Interfaces and System.Object have no base type, so they never extend anything.
        if (typeDefinition.BaseType.IsNil)
        {
            return false;
        }

        // Only the direct base type is compared; types further up the chain are not looked at.
        return IsEqualType(lookupType, typeDefinition.BaseType, assembly, options);
    }

    internal static bool IsImplementing(Type lookupType, TypeDefinition typeDefinition, AssemblyMetadata assembly, LookupOptions options)
    {
        var reader = assembly.MetadataReader;
        // Only interfaces listed on this definition are checked; interfaces declared on base types
        // are not searched.
        foreach (var item in typeDefinition.GetInterfaceImplementations())
        {
            var typeHandle = reader.GetInterfaceImplementation(item).Interface;
            if (IsEqualType(lookupType, typeHandle, assembly, options))
            {
                return true;
            }
        }

        return false;
    }

    internal static bool IsEqualType(Type lookupType, EntityHandle handle, AssemblyMetadata assembly, LookupOptions options)
    {
        // The name check runs first and uses the caller's string comparison, so a wrong name
        // returns false before any assembly is looked up.
        if (!string.Equals(GetFullTypeName(handle, assembly), lookupType.FullName, options.StringComparison))
        {
            return false;
        }

        if (options.AssemblyNameComparison != AssemblyNameComparison.None)
        {
            var firstAssemblyName = assembly.GetAssemblyNameForTypeHandle(handle);
            var secondAssemblyName = lookupType.Assembly?.GetName();
            // If either assembly name cannot be found, the types are treated as different.
            if (firstAssemblyName == null || secondAssemblyName == null)
            {
                return false;
            }

            // Name compares simple names only. FullName also includes version, culture and public
            // key token. Any other option value counts as a mismatch.
            var hasEqualName = options.AssemblyNameComparison switch
            {
                AssemblyNameComparison.Name =>
                    string.Equals(firstAssemblyName.Name, secondAssemblyName.Name, options.StringComparison),
                AssemblyNameComparison.FullName =>
                    string.Equals(firstAssemblyName.FullName, secondAssemblyName.FullName, options.StringComparison),
                _ => false,
            };

            if (!hasEqualName)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Caches the method names by handles.
    /// </summary>
    /// <returns>Returns the type name as string.</returns>
    private static string CacheTypeNameAndReturn(string fullTypeName, EntityHandle handle, AssemblyMetadata assembly)
    {
        var cache = assembly.FullTypeNameCache;
        // TryAdd keeps an entry that is already there, so a concurrent or repeated lookup does not
        // overwrite it.
        _ = cache?.TryAdd(handle, fullTypeName);
        return fullTypeName;
    }

    /// <summary>
    /// Helper method to create a string of a namespace and the type name.
    /// </summary>
    private static string ToFullTypeName(StringHandle namespaceNameHandle, StringHandle typeNameHandle, MetadataReader reader)
    {
        // A null string from the reader becomes empty, so the concatenation below never sees null.
        var nameSpace = reader.GetString(namespaceNameHandle) ?? string.Empty;
        var typeName = reader.GetString(typeNameHandle) ?? string.Empty;

        // A type in the global namespace returns its bare name, for example "Program" instead of
        // ".Program".
        if (!string.IsNullOrWhiteSpace(nameSpace))
        {
            return nameSpace + "." + typeName;
        }

        return typeName;
    }
}
