/*
 * One-method conversion contract; contravariant input and covariant output allow assignment across
 * derived types.
 */
namespace DentalConfig.Services;
public interface IConverter<in TIn, out TOut>
{
    TOut Convert(TIn value);
}
