/*
 * Deep-clone contract; the ReflectionCache argument is optional and defaults to null.
 */
namespace DentalConfig.TypeExtensions
{
	public interface ICloneableDeep
	{
		object CloneDeep(ReflectionCache rcache = null);
	}
}
