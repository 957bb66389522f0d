namespace DentalConfig.Services
{
    using System;

    /// <summary>
    /// Converter that converts a string into the requested Type
    /// </summary>
    /// <typeparam name="TIn">The input data type this converter converts from</typeparam>
    /// <typeparam name="TOut">The type this converter converts to</typeparam>
    public interface IConverter<in TIn, out TOut>
    {
        /// <summary>
        /// Converts a string
        /// </summary>
        /// <param name="value">The string</param>
        /// <returns>The converted value</returns>
        TOut Convert(TIn value);
    }
}
