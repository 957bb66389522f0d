/*
 * Selects which part of an assembly name a comparison uses, if any.
 */
namespace DentalConfig.Reflection
{
    public enum AssemblyNameComparison { 
		None,
		Name,
		FullName
	}
}
