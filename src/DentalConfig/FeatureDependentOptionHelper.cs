namespace DentalConfig
{
    /// <summary>
	/// Helper class which does all the steps to create an instance of <see cref="DentalConfig.FeatureDependentOptionValidator"/>.
	/// </summary>
	public static class FeatureDependentOptionHelper
    {
        /// <summary>
        /// Creates a new instance of <see cref="DentalConfig.FeatureDependentOptionValidator"/>.
        /// </summary>
        /// <param name="checkDelegate">The check delegate that determines whether a certain feature is enabled or not.</param>
        /// <returns>A new instance of <see cref="DentalConfig.FeatureDependentOptionValidator"/></returns>
        public static FeatureDependentOptionValidator Create(FeatureEnabledCheckDelegate checkDelegate)
        {
            // The validator constructor is internal, so outside the assembly this is the way to
            // get one. A null delegate throws ArgumentNullException.
            return new FeatureDependentOptionValidator(checkDelegate);
        }
    }
}
