/*
 * Lacking a JsonConverter attribute, values serialize as numbers unless options add one.
 */
namespace DentalConfig.RxForm.JsonSerialization.Model
{
    public enum Gender
    {
        NotSpecified,

        Male,

        Female,

        Other,

        Declined
    }
}
