using System;

namespace DentalConfig
{
    /// <summary>
    /// Factory for validators; it is the public entry point because the validator constructor is
    /// internal.
    /// </summary>
    public static class FeatureDependentOptionHelper
    {
        public static FeatureDependentOptionValidator Create(FeatureEnabledCheckDelegate checkDelegate)
        {
            return new FeatureDependentOptionValidator(checkDelegate);
        }
    }

    public class FeatureDependentOptionValidator
    {
        private FeatureEnabledCheckDelegate _checkDelegate;

        /// <summary>
        /// Throws ArgumentNullException when checkDelegate is null.
        /// </summary>
        internal FeatureDependentOptionValidator(FeatureEnabledCheckDelegate checkDelegate)
        {
            if (checkDelegate == null)
                throw new ArgumentNullException("checkDelegate cannot be null");
            this._checkDelegate = checkDelegate;
        }

        /// <summary>
        /// Returns true if an option guarded by the given permissionString can be shown.
        /// If a different permissionStringAlternative is set and grants the option, true is returned;
        /// otherwise an empty or unresolvable permissionString hides the option.
        /// </summary>
        public bool ShowThisOption(string permissionString, string permissionStringAlternative = null)
        {
            bool defaultBehaviour = true;

            // if a permissionStringAlternative is provided, it is evaluated first and otherwise changes the default behaviour
            if (!string.IsNullOrWhiteSpace(permissionStringAlternative) &&
                !string.Equals(permissionString, permissionStringAlternative))
            {
                // if the alternative grants the option
                if (ShowThisOption(permissionStringAlternative) == true)
                {
                    return true;
                }
                else
                {
                    // Once an alternative was given and failed, an empty or unparsable primary
                    // string hides the option instead of showing it.
                    defaultBehaviour = false;
                }
            }

            if (string.IsNullOrWhiteSpace(permissionString))
                return defaultBehaviour;

            // If the parser yields no permission at all, the default behaviour applies.
            IFeaturePermission perm = FeaturePermissionParser.Parse(permissionString, _checkDelegate);
            if (perm == null)
                return defaultBehaviour;

            return perm.Evaluate();
        }
    }
}
