/*
 * No JsonConverter attribute, so System.Text.Json writes these as numbers by default.
 */
namespace DentalConfig.RxForm.JsonSerialization.Model
{
    public enum RxToothAlignmentEngine
    {
        Unspecified,

        GoStd,

        Comprehensive,

        GoPlus
    }
}
