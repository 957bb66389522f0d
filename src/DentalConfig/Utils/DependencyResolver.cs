/*
 * Supplies assemblies to an AssemblyLoadContext when its own probing fails, by hooking the
 * Resolving event and loading "<Name>.dll" from a single base directory. Mode decides per request
 * whether to resolve, to resolve and record the loaded assembly's references, to resolve only
 * names recorded earlier, or to return null. Loaded assemblies are cached by full name, and
 * recorded references are shared state guarded by a lock; Reset clears both. Dispose unhooks the
 * event before clearing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Loader;
using System.Collections.Concurrent;

namespace DentalConfig.Utils
{
    public sealed class DependencyResolver : IDisposable
    {
        #region FIELDS

        private readonly AssemblyLoadContext _context;
        private readonly string              _baseDir;
        /// <summary>
        /// Keyed by full name, so the same simple name with another version, culture or public key
        /// token is a separate entry. Only successful loads are cached.
        /// </summary>
        private readonly IDictionary<AssemblyName, Assembly> _assemblies = new ConcurrentDictionary<AssemblyName, Assembly>(AssemblyNameEqualityComparer.Default);
        /// <summary>
        /// Holds the names gathered by CollectReferences; it is read and written only under _sync.
        /// </summary>
        private readonly HashSet<AssemblyName> _references               = new HashSet<AssemblyName>(AssemblyNameEqualityComparer.Default);
        private readonly object _sync                                    = new object();

        #endregion

        #region PROPERTIES

        public OperationMode Mode { get; set; } = OperationMode.Resolve;

        #endregion

        #region CONSTRUCTION

        /// <summary>
        /// Uses the application startup directory as the base directory.
        /// </summary>
        public DependencyResolver(AssemblyLoadContext context) : this(context, ConfigBase.ApplicationSettings.AppStartupDir) {}
        public DependencyResolver(AssemblyLoadContext context, string baseDir)
        {
            _baseDir = baseDir ?? throw new ArgumentNullException(nameof(baseDir));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            // Resolving is raised only after the context's own probing fails, so this handler only
            // sees names the context could not load itself.
            _context.Resolving += OnResolvingManagedAssembly;
        }
        public void Dispose()
        {
            _context.Resolving -= OnResolvingManagedAssembly;
            Reset();
        }
        public void Reset()
        {
            _assemblies.Clear();
            // The concurrent dictionary needs no lock, but the set does.
            lock(_sync)
                _references.Clear();
        }
        #endregion

        #region HANDLERS

        /// <summary>
        /// Suspended, or any other value, returns null, so the load fails or falls through to other
        /// handlers.
        /// </summary>
        private Assembly OnResolvingManagedAssembly(AssemblyLoadContext context, AssemblyName assemblyName) =>
            Mode switch
            {
                OperationMode.Resolve                        => LoadAssembly(context, assemblyName, false),
                OperationMode.ResolveAndCollectReferences    => LoadAssembly(context, assemblyName, true),
                OperationMode.ResolveCollectedReferencesOnly => LoadReferenceAssemblyOnly(context, assemblyName),
                _                                            => null
            };

        #endregion
        #region IMPLEMENTATION

        private Assembly LoadReferenceAssemblyOnly(AssemblyLoadContext context, AssemblyName assemblyName)
        {
            lock (_sync)
            {
                // The comparer matches full names, so a request for a version other than the
                // recorded one returns null here.
                if (!_references.Contains(assemblyName))
                    return null;
            }
            // Passes true, so loading a recorded reference also records that assembly's own
            // references, letting later requests follow the reference chain.
            return LoadAssembly(context, assemblyName, true);
        }
        private Assembly LoadAssembly(AssemblyLoadContext context, AssemblyName assemblyName, bool collectReferences)
        {
            if (assemblyName == null || string.IsNullOrEmpty(assemblyName.Name))
                return null;

            if (_assemblies.TryGetValue(assemblyName, out var assembly))
                return assembly;

            var name = assemblyName.Name + ".dll";
            var path = Path.Join(_baseDir, name);
            // The file must be a readable assembly whose simple name matches the request, ignoring
            // case; version and the other name parts are not compared here.
            if (TryGetAssemblyNameFromFile(path, out var rightName) && string.Equals(assemblyName.Name, rightName.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Any load failure falls through to null and nothing is cached, so a later
                    // request for the same name reads the file again.
                    assembly = Assembly.LoadFile(path);
                    _assemblies[assemblyName] = assembly;
                    if (collectReferences)
                        CollectReferences(assembly);
                    return assembly;
                }
                catch {}
            }

            return null;
        }

        private void CollectReferences(Assembly assembly)
        {
            try
            {
                var refs = assembly.GetReferencedAssemblies();
                // UnionWith skips names already present under the full-name comparer.
                lock(_sync)
                    _references.UnionWith(refs);
            }
            catch {}
        }
        private bool TryGetAssemblyNameFromFile(string path, out AssemblyName assemblyName)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                assemblyName = null;
                return false;
            }

            try
            {
                assemblyName = AssemblyName.GetAssemblyName(path);
                return assemblyName != null;
            }
            catch
            {
                assemblyName = null;
                return false;
            }
        }

        #endregion
        public enum OperationMode { Suspended, Resolve, ResolveAndCollectReferences, ResolveCollectedReferencesOnly }
        private sealed class AssemblyNameEqualityComparer : IEqualityComparer<AssemblyName>
        {
            public static IEqualityComparer<AssemblyName> Default { get; } = new AssemblyNameEqualityComparer();
            public bool Equals(AssemblyName x, AssemblyName y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;
                // Equality and hashing both use FullName, which keeps them consistent, and null
                // equals only null.
                return x.FullName == y.FullName;
            }
            public int GetHashCode(AssemblyName obj) => obj.FullName.GetHashCode();
        }
    }
}
