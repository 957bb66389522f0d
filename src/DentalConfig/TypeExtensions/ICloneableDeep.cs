/*
 * Deep-clone contract. The ReflectionCache argument defaults to null, so callers may omit it.
 */
namespace DentalConfig.TypeExtensions
{
    public interface ICloneableDeep
    {
        object CloneDeep(ReflectionCache rcache = null);
    }

}
