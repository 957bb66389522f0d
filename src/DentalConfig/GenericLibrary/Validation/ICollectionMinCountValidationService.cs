/*
 * Validates one property, given by reflection, of a library entry into a ValidateResult.
 */
namespace DentalConfig.GenericLibrary.Validation
{
    using System.Reflection;

    public interface ICollectionMinCountValidationService
    {
        ValidateResult Validate(PropertyInfo propertyInfo, object libraryEntry);
    }
}
