namespace DentalConfig.ML
{
    /// <summary>
    /// Schema of a message payload.
    /// </summary>
    public enum MessageSchema : byte
    {
        /// <summary>
        /// Zero value: an unset byte reads as Undefined.
        /// </summary>
        Undefined,

        Json,

        JsonWithHeader
    }
}
