/*
 * Converters looked up by input and output type; the new() constraint lets the service create
 * them, and AddConverter returns the service.
 */
namespace DentalConfig.Services
{
    public interface IConverterService
    {
        IConverterService AddConverter<TIn, TOut, TConverter>() where TConverter : IConverter<TIn, TOut>, new();
        void RemoveConverter<TIn, TOut>();
        IConverter<TIn, TOut> GetConverter<TIn, TOut>();
    }
}
