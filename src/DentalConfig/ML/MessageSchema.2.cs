/*
 * Byte-sized message format codes, with Undefined as the zero default.
 */
namespace DentalConfig.ML
{
    public enum MessageSchema : byte
    {
        Undefined = 0,
        Json = 1,
        JsonWithHeader = 2,
    }
}
