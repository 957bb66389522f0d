/*
 * Builds a text from a library tree by reflection, hashes it, and signs or verifies that hash with
 * an embedded RSA key. AppendMembers and AppendValue walk the tree in member-name order and write
 * one path=value line per leaf. The same walk records the newest attribute version it needed, and
 * RequiredInfoSignatureVersion uses that record to choose a version. Version subclasses supply the
 * version number, the resource names and the Signature storage. The default sign/verify pair
 * differs from the type B pair only in how the key becomes an RSA object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Signature of one version over a library tree. The signed text is built from every member
    /// that carries an <see cref="IncludeInGenericSignatureAttribute"/> of this version or an older
    /// one (the newest such attribute of a member decides its conditions); its SHA-512 hash is
    /// signed with RSA (PKCS#1). The keys are embedded resources of this assembly: XML keys for
    /// type A (V1 to V3), CSP key blobs for type B (V4 and later). A key that is not there leaves
    /// the signature unverifiable: VerifySignature returns false and CreateSignature gives
    /// string.Empty.
    /// </summary>
    public abstract class GenericInfoSignatureBase<T> : IInfoSignature where T : class
    {
        /// <summary>
        /// The tree whose members are signed. GetSignatureByType passes in the root, and
        /// VersionOfType passes null only to read Version.
        /// </summary>
        protected readonly GenericLibraryEntry<T> _library;

        /// <summary>
        /// Filled by the first verification through CreateHashCached and cleared by Sign.
        /// </summary>
        [NonSerialized]
        private byte[] _hashCache;

        protected GenericInfoSignatureBase(GenericLibraryEntry<T> library)
        {
            _library = library;
        }

        public abstract uint Version { get; }

        public abstract string Signature { get; set; }

        protected abstract string PublicResourceName { get; }

        protected abstract string PrivateResourceName { get; }

        /// <summary>
        /// Type A keys are RSA XML strings; type B signatures override this to hand on raw bytes.
        /// </summary>
        protected virtual object ConvertFromManifestResourceStream(Stream stream)
        {
            // Reading the stream to its end as text yields the XML key string that the default
            // CreateSignature and VerifySignature cast to string.
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Newest version first.
        /// </summary>
        public static IEnumerable<Type> AllSignatureVersionsOrderedDescending
        {
            get
            {
                // The types are sorted by each one's own Version, not by their position in this
                // list, so a new version may be added anywhere in it.
                return new[]
                {
                    typeof(GenericInfoSignatureV1<T>), typeof(GenericInfoSignatureV2<T>), typeof(GenericInfoSignatureV3<T>),
                    typeof(GenericInfoSignatureV4<T>), typeof(GenericInfoSignatureV5<T>), typeof(GenericInfoSignatureV6<T>),
                    typeof(GenericInfoSignatureV7<T>)
                }.OrderByDescending(VersionOfType).ToList();
            }
        }

        /// <summary>
        /// A new list on every call, so callers may reorder it.
        /// </summary>
        public static List<uint> AllSignatureVersionNumbersOrderedDescending
        {
            get { return AllSignatureVersionsOrderedDescending.Select(VersionOfType).ToList(); }
        }

        private static uint VersionOfType(Type signatureType)
        {
            // A throwaway instance with a null library is created only to read Version, so every
            // version type needs a public constructor with one parameter that accepts null.
            return ((IInfoSignature)Activator.CreateInstance(signatureType, new object[] { null })).Version;
        }

        public static IInfoSignature GetSignatureByVersion(uint version, GenericLibraryEntry<T> GenericLibraryEntrySource)
        {
            // Null when no version type reports that number.
            Type type = AllSignatureVersionsOrderedDescending.FirstOrDefault(t => VersionOfType(t) == version);
            return type == null ? null : GetSignatureByType(type, GenericLibraryEntrySource);
        }

        /// <summary>
        /// Accepts the open generic type or a closed one of any entry type; null for other types.
        /// The signature always covers the whole tree, so it is built on the root.
        /// </summary>
        public static IInfoSignature GetSignatureByType(Type genericInfoSignatureType, GenericLibraryEntry<T> GenericLibraryEntrySource)
        {
            if (genericInfoSignatureType == null || !genericInfoSignatureType.IsGenericType)
            {
                return null;
            }
            // Whatever is passed is closed over this T, so a closed type over another entry type
            // yields the same version for T. A generic type outside this hierarchy returns null.
            Type closedType = genericInfoSignatureType.GetGenericTypeDefinition().MakeGenericType(typeof(T));
            if (!typeof(GenericInfoSignatureBase<T>).IsAssignableFrom(closedType))
            {
                return null;
            }
            // The signature is built on the root of the passed entry; a null entry gives a
            // signature without a library.
            return (IInfoSignature)Activator.CreateInstance(closedType, new object[] { GenericLibraryEntrySource?.Root });
        }

        /// <summary>
        /// The oldest version that covers everything the entry holds (members whose attribute is
        /// flagged IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck do not count); of the
        /// versions from there on, the newest one that holds a signature, else the newest one.
        /// </summary>
        public static IInfoSignature RequiredInfoSignatureVersion(GenericLibraryEntry<T> entry)
        {
            if (entry == null)
            {
                return null;
            }
            // The walk runs at the newest version so that every attribute is visible. minimum ends
            // as the highest version of any attribute that applied and is not flagged to be
            // ignored.
            uint newest = AllSignatureVersionNumbersOrderedDescending.First();
            uint minimum = 0;
            AppendMembers(new StringBuilder(), entry.Root, "", newest, ref minimum);
            List<IInfoSignature> candidates = AllSignatureVersionsOrderedDescending
                .Select(t => GetSignatureByType(t, entry))
                .Where(s => s.Version >= minimum)
                .ToList();
            // Example: if the entry uses only members with V2 attributes, the candidates are V7
            // down to V2. If V5 holds a signature and V6 and V7 hold none, V5 is returned; if none
            // of them holds a signature, V7 is returned.
            return candidates.FirstOrDefault(s => !string.IsNullOrEmpty(s.Signature)) ?? candidates.FirstOrDefault();
        }

        /// <summary>
        /// The text that the hash is built from.
        /// </summary>
        private string CreateSignedText()
        {
            uint unusedMinimum = 0;
            var sb = new StringBuilder();
            // Only attributes up to this Version count, so the same tree yields different text for
            // different versions. The required version is not needed here.
            AppendMembers(sb, _library, "", Version, ref unusedMinimum);
            return sb.ToString();
        }

        public byte[] CreateHash()
        {
            // Each call walks the whole tree again; CreateHashCached keeps the first result.
            return SHA512.HashData(Encoding.UTF8.GetBytes(CreateSignedText()));
        }

        public byte[] CreateHashCached()
        {
            if (_hashCache == null)
            {
                _hashCache = CreateHash();
            }
            return _hashCache;
        }

        public virtual string CreateSignature()
        {
            // The XML key string is imported into a new RSA object, which CreateSignatureWith
            // disposes.
            return CreateSignatureWith(key => { var rsa = RSA.Create(); rsa.FromXmlString((string)key); return rsa; });
        }

        public virtual bool VerifySignature()
        {
            return VerifySignatureWith(key => { var rsa = RSA.Create(); rsa.FromXmlString((string)key); return rsa; });
        }

        protected string CreateSignatureRSATypeB()
        {
            return CreateSignatureWith(ImportCspBlob);
        }

        protected bool VerifySignatureRSATypeB()
        {
            return VerifySignatureWith(ImportCspBlob);
        }

        private static RSA ImportCspBlob(object key)
        {
            // Type B keys are CSP key blobs, which only RSACryptoServiceProvider imports.
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportCspBlob((byte[])key);
            return rsa;
        }

        private string CreateSignatureWith(Func<object, RSA> importKey)
        {
            object key = LoadKey(PrivateResourceName);
            // A missing library gives the same empty result as a missing key, and no exception is
            // thrown.
            if (key == null || _library == null)
            {
                return string.Empty;
            }
            using (RSA rsa = importKey(key))
            {
                // Signing always hashes the tree anew instead of using the cache, so the signature
                // covers the current values.
                return Convert.ToBase64String(rsa.SignHash(CreateHash(), HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1));
            }
        }

        private bool VerifySignatureWith(Func<object, RSA> importKey)
        {
            string signature = Signature;
            object key = LoadKey(PublicResourceName);
            if (string.IsNullOrEmpty(signature) || key == null)
            {
                return false;
            }
            try
            {
                using (RSA rsa = importKey(key))
                {
                    // Verification uses the cached hash, so after the first verification the tree
                    // is checked against that hash until Sign clears the cache.
                    return rsa.VerifyHash(CreateHashCached(), Convert.FromBase64String(signature), HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException)
            {
                // A malformed Base64 signature or an unusable key reads as not verified instead of
                // throwing.
                return false;
            }
        }

        /// <summary>
        /// Null when the assembly holds no resource of that name.
        /// </summary>
        private object LoadKey(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                return null;
            }
            Assembly assembly = typeof(GenericInfoSignatureBase<T>).Assembly;
            // Resource names carry a namespace prefix, so a short name matches any resource that
            // ends in "." plus that name. The first match in the order GetManifestResourceNames
            // returns wins.
            string fullName = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == resourceName || n.EndsWith("." + resourceName, StringComparison.Ordinal));
            if (fullName == null)
            {
                return null;
            }
            using (Stream stream = assembly.GetManifestResourceStream(fullName))
            {
                return ConvertFromManifestResourceStream(stream);
            }
        }

        public void Sign()
        {
            // Clearing the cache first makes the next verification hash the tree as it is now,
            // which matches the fresh signature.
            _hashCache = null;
            Signature = CreateSignature();
        }

        public int CompareTo(object other)
        {
            // Signatures compare by version. Anything that is not a signature, null included,
            // sorts before this one.
            return other is IInfoSignature otherSignature ? Version.CompareTo(otherSignature.Version) : 1;
        }

        /// <summary>
        /// The next older version when no member of the library's types carries an attribute of
        /// exactly this version, so both build the same hash; otherwise null.
        /// </summary>
        public Type PreviousSignatureVersion
        {
            get
            {
                // The highest version below this one, or null for the oldest version.
                Type previous = AllSignatureVersionsOrderedDescending.FirstOrDefault(t => VersionOfType(t) < Version);
                // Example: for V5, if no reachable member has a V5 attribute, V4 is returned,
                // because both versions pick the same attribute for every member.
                if (previous == null || TypeUsesVersion(typeof(GenericLibraryEntry<T>), Version, new HashSet<Type>()))
                {
                    return null;
                }
                return previous;
            }
        }

        private static bool TypeUsesVersion(Type type, uint version, HashSet<Type> visited)
        {
            // visited stops cycles and repeats. A type that has already been seen counts as not
            // using the version when it is met again.
            if (type == null || !visited.Add(type))
            {
                return false;
            }
            foreach (MemberInfo member in SignedMembers(type))
            {
                if (member.GetCustomAttributes<IncludeInGenericSignatureAttribute>(true).Any(a => a.SignatureVersion == version))
                {
                    return true;
                }
                Type memberType = member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
                // Arrays are followed to their element type and generic types to their last type
                // argument, such as the value type of a Dictionary<K,V>, so collections of signed
                // objects are searched too.
                Type elementType = memberType.IsArray ? memberType.GetElementType() : memberType.IsGenericType ? memberType.GetGenericArguments().Last() : memberType;
                if (TypeUsesVersion(memberType, version, visited) || TypeUsesVersion(elementType, version, visited))
                {
                    return true;
                }
            }
            return false;
        }

        private static IEnumerable<MemberInfo> SignedMembers(Type type)
        {
            // Indexers are left out because they cannot be read without arguments. Ordinal
            // ordering by name fixes the order of the lines in the signed text, whatever order
            // reflection returns.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).Cast<MemberInfo>()
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                .Where(m => m.IsDefined(typeof(IncludeInGenericSignatureAttribute), true))
                .OrderBy(m => m.Name, StringComparer.Ordinal);
        }

        private static void AppendMembers(StringBuilder sb, object obj, string path, uint version, ref uint requiredVersion)
        {
            if (obj is IObjectToStringForSignature own)
            {
                // A type that writes its own string is signed as one line. Its members are not
                // visited and add nothing to the required version.
                sb.Append(path).Append('=').Append(own.ObjectToStringForSignature()).Append('\n');
                return;
            }
            Type type = obj.GetType();
            foreach (MemberInfo member in SignedMembers(type))
            {
                // Of a member's attributes, the newest one that is not newer than version decides,
                // and a member whose attributes are all newer is left out. For a member with V2
                // and V5 attributes, signing at V4 uses the V2 attribute.
                IncludeInGenericSignatureAttribute attribute = member.GetCustomAttributes<IncludeInGenericSignatureAttribute>(true)
                    .Where(a => a.SignatureVersion <= version)
                    .OrderByDescending(a => a.SignatureVersion)
                    .FirstOrDefault();
                if (attribute == null)
                {
                    continue;
                }
                Type memberType = member is PropertyInfo p ? p.PropertyType : ((FieldInfo)member).FieldType;
                object value = member is PropertyInfo pi ? pi.GetValue(obj) : ((FieldInfo)member).GetValue(obj);
                // For a member X, an XSpecified property that returns false drops X. A missing
                // property, or any other value, keeps X.
                if (attribute.Flags.HasFlag(IncludeInGenericSignatureAttribute.ConditionFlags.IgnoreIfSpecifiedExistsAndReturnsFalse)
                    && type.GetProperty(member.Name + "Specified")?.GetValue(obj) is false)
                {
                    continue;
                }
                if (attribute.Flags.HasFlag(IncludeInGenericSignatureAttribute.ConditionFlags.IgnoreIfIsStringNullOrEmpty)
                    && memberType == typeof(string) && string.IsNullOrEmpty((string)value))
                {
                    continue;
                }
                if (attribute.Flags.HasFlag(IncludeInGenericSignatureAttribute.ConditionFlags.IgnoreIfNullableTypeIsNull)
                    && Nullable.GetUnderlyingType(memberType) != null && value == null)
                {
                    continue;
                }
                // Members flagged this way are still signed, but they do not raise the version
                // that RequiredInfoSignatureVersion asks for.
                if (!attribute.Flags.HasFlag(IncludeInGenericSignatureAttribute.ConditionFlags.IncludeInSignatureButIgnoreInRequiredInfoSignatureCheck))
                {
                    requiredVersion = Math.Max(requiredVersion, attribute.SignatureVersion);
                }
                AppendValue(sb, value, path + "/" + member.Name, version, ref requiredVersion);
            }
        }

        private static void AppendValue(StringBuilder sb, object value, string path, uint version, ref uint requiredVersion)
        {
            if (value == null)
            {
                // A null value that is kept still writes a line, so a null member and a skipped
                // member produce different text.
                sb.Append(path).Append("=<null>\n");
            }
            else if (value is IEvaluateClassMembersByGenericInfoSignature)
            {
                // A nested signed object extends the path, for example /A/B, instead of being
                // written as one value.
                AppendMembers(sb, value, path, version, ref requiredVersion);
            }
            else if (value is IEnumerable list && !(value is string))
            {
                int index = 0;
                foreach (object item in list)
                {
                    // Each item gets its index in the path, as in /Items[0], so the order of items
                    // changes the hash. Strings are excluded above because they are enumerable
                    // too.
                    AppendValue(sb, item, path + "[" + index++ + "]", version, ref requiredVersion);
                }
            }
            else
            {
                // Leaves are written with the invariant culture, so numbers and dates give the
                // same text under every system locale.
                sb.Append(path).Append('=').Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append('\n');
            }
        }
    }
}
