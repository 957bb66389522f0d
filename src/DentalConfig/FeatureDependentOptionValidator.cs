using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig
{
    /// <summary>
    /// Class to check whether a specific feature (given as permission string) is enabled or not.
    /// </summary>
    /// <remarks>
    /// This class has thread-safe instances.
    /// </remarks>
    public class FeatureDependentOptionValidator
    {
        private FeatureEnabledCheckDelegate _checkDelegate = null;

        /// <summary>
        /// Keyed by the (primary, alternative) pair, so one primary with different alternatives is
        /// cached separately.
        /// </summary>
        private Dictionary<Tuple<string, string>, bool> _ShowThisOptionCache = new Dictionary<Tuple<string, string>, bool>();
        /// <summary>
        /// Starts at -1 so the first lookup syncs with the current invalidation number and clears
        /// anything left over.
        /// </summary>
        private int _ShowThisOptionCache_AuthorizationDirFileCacheInvalidationNumber = -1;

        /// <summary>
        /// Creates a new instance of a <see cref="FeatureDependentOptionValidator"/>. Internal constructor.
        /// </summary>
        /// <param name="checkDelegate">The delegate required for the dependent checks.</param>
        internal // because: only for use with FeatureDependentOptionHelper
            FeatureDependentOptionValidator(FeatureEnabledCheckDelegate checkDelegate)
        {
            if(null == checkDelegate)
            {
                throw new ArgumentNullException("checkDelegate cannot be null");
            }
            _checkDelegate = checkDelegate;
        }

        /// <summary>
        /// ClearShowThisOptionCache
        /// </summary>
        public void ClearShowThisOptionCache()
        {
            if (null == _ShowThisOptionCache)
            {
                return;
            }
            lock (_ShowThisOptionCache)
            {
                _ShowThisOptionCache.Clear();
            }
        }

        /// <summary>
        /// Check whether the given permission string is fulfilled.
        /// </summary>
        /// <param name="permissionString">permissionString</param>
        /// <param name="permissionStringAlternative">permissionStringAlternative</param>
        /// <returns>Returns <c>true</c> if the given feature string is fulfilled, otherwise <c>false</c>.</returns>
        public bool ShowThisOption(string permissionString, string permissionStringAlternative = null)
        {
            // With nothing to check the option is shown, and this result is never cached.
            if (string.IsNullOrWhiteSpace(permissionString) && string.IsNullOrWhiteSpace(permissionStringAlternative))
            {
                // No permission strings were given
                return true;
            }

            bool toReturn = false;
            if (null != _ShowThisOptionCache && null != _checkDelegate)
            {
                lock (_ShowThisOptionCache)
                {
                    // A changed invalidation number in the application settings discards every
                    // cached answer before the lookup.
                    if (_ShowThisOptionCache_AuthorizationDirFileCacheInvalidationNumber != ConfigBase.ApplicationSettings.AuthorizationDirFileCacheInvalidationNumber)
                    {
                        if (_ShowThisOptionCache.Count > 0)
                        {
                            _ShowThisOptionCache.Clear();
                        }
                        _ShowThisOptionCache_AuthorizationDirFileCacheInvalidationNumber = ConfigBase.ApplicationSettings.AuthorizationDirFileCacheInvalidationNumber;
                    }

                    if (_ShowThisOptionCache.TryGetValue(new Tuple<string, string>(permissionString, permissionStringAlternative), out toReturn))
                    {
                        return toReturn;
                    }
                }
            }

            // Use direct lookup
            toReturn = _ShowThisOptionInternalWithoutCache(permissionString, permissionStringAlternative);

            if (null != _ShowThisOptionCache && null != _checkDelegate)
            {
                lock (_ShowThisOptionCache)
                {
                    _ShowThisOptionCache[new Tuple<string, string>(permissionString, permissionStringAlternative)] = toReturn;
                }
            }

            return toReturn;
        }

        bool _ShowThisOptionInternalWithoutCache(string permissionString, string permissionStringAlternative = null)
        {
            bool defaultResult = true;

            // An alternative that differs from the primary is checked first, and if it passes the
            // option is shown. If it fails, a blank primary now means hidden instead of shown. The
            // recursive call caches the alternative under (alternative, null).
            if (!String.IsNullOrWhiteSpace(permissionStringAlternative)
                && !String.Equals(permissionString, permissionStringAlternative))
            {
                // compare alternate first, since it's usually used in the more complex cases,
                // but the checking the given Feature-Expressions per static code heuristic
                // is more anticipating the main use-case
                if (ShowThisOption(permissionStringAlternative))
                {
                    // as soon as we got a hit, we know what's allowed
                    return true;
                }
                defaultResult = false;
            }

            // "normalize" unset permission (implies that everything/nothing is disable)
            if(String.IsNullOrWhiteSpace(permissionString))
            {
                return defaultResult;
            }

            // parse the FeatureExpresssion into all different variants,
            // starting from the top-level compatibility layer
            IFeaturePermission perm = FeaturePermissionParser.Parse(permissionString, _checkDelegate);
            if(null == perm)
            {
                // (empty or whitespace strings will be represented with null,
                // so we can use this case to implement default-allow // default-disallow behaviour)
                return defaultResult;
            }

            // depending on the FeatureExpression we need to
            // perform a single check or a recursive one
            return perm.Evaluate();
        }
    }
}
