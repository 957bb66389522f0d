using System;
using System.Linq;

namespace DentalConfig
{
    /// <summary>
    /// Class representing a primitive feature.
    /// </summary>
    internal class FeaturePermission : IFeaturePermission
    {
        private FeatureEnabledCheckDelegate _checkDelegate;

        /// <summary>
        /// The name of the feature.
        /// </summary>
        public string FeatureName { get; private set; }
        
        /// <summary>
        /// Whether the permission shall be negated.
        /// </summary>
        public bool Negate { get; private set; }

        /// <summary>
        /// Throws <see cref="NotSupportedException"/>.
        /// </summary>
        public JunctionOperator Operator
        {
            // Only composites have an operator; asking a single feature for one throws
            // NotSupportedException.
            get { throw new NotSupportedException(); }
        }
        
        /// <summary>
        /// Creates a new instance of <see cref="FeaturePermission"/>.
        /// </summary>
        /// <param name="name">The name of the feature.</param>
        /// <param name="negate">Whether the permission shall be negated.</param>
        /// <param name="checkDelegate">The check the validates the feature permissions.</param>
        public FeaturePermission(string name, bool negate, FeatureEnabledCheckDelegate checkDelegate)
        {
            this.FeatureName = name;
            this.Negate = negate;
            _checkDelegate = checkDelegate;
        }

        /// <summary>
        /// Evaluates the permission using the input data from given check delegate.
        /// </summary>
        /// <returns>Whether the permission conditions are fulfilled or not.</returns>
        public bool Evaluate()
        {
            DateTime effectiveDate = DateTime.Now;
            DateTime? tempExpiryDate;
            tempExpiryDate = null;

            // The delegate is called on every evaluation, with no caching at this level. XOR with
            // Negate inverts the whole result, so "!A" holds exactly when the un-negated check
            // fails.
            return (_checkDelegate(FeatureName, out tempExpiryDate) && (!tempExpiryDate.HasValue || tempExpiryDate.Value > effectiveDate)) ^ Negate;
        }
    }
}
