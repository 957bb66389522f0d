namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// The returned text becomes part of what is signed, so changing its format changes the
    /// signatures computed from it.
    /// </summary>
    public interface IObjectToStringForSignature : IEvaluateClassMembersByGenericInfoSignature
    {
        /// <summary>
        /// Describing the object as string.
        /// </summary>
        string ObjectToStringForSignature();
    }
}
