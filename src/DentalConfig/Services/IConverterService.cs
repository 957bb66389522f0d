namespace DentalConfig.Services
{
    /// <summary>
    /// Provides services for string conversions between two objects
    /// </summary>
    public interface IConverterService
    {
        /// <summary>
        /// Adds a converter
        /// </summary>
        /// <typeparam name="TIn">The input data type this converter converts from</typeparam>
        /// <typeparam name="TOut">The type this converter converts to</typeparam>
        /// <typeparam name="TConverter">The converter type</typeparam>
        IConverterService AddConverter<TIn, TOut, TConverter>() where TConverter : IConverter<TIn, TOut>, new();

        /// <summary>
        /// Removes a converter
        /// </summary>
        /// <typeparam name="TIn">The input data type this converter converts from</typeparam>
        /// <typeparam name="TOut">The type this converter converts to</typeparam>
        void RemoveConverter<TIn, TOut>();

        /// <summary>
        /// Gets a converter
        /// </summary>
        /// <typeparam name="TIn">The input data type this converter converts from</typeparam>
        /// <typeparam name="TOut">The type this converter converts to</typeparam>
        /// <returns>The converter</returns>
        IConverter<TIn, TOut> GetConverter<TIn, TOut>();
    }
}
