namespace DentalConfig.GenericLibrary
{
    /// <summary>
    /// Marks a class whose members are walked when signatures, file signatures, viewer objects and
    /// unencrypted file names are gathered: members of such a type are evaluated through their
    /// attributes (e.g. <see cref="IncludeInGenericSignatureAttribute"/>) instead of being treated
    /// as one opaque value.
    /// </summary>
    public interface IEvaluateClassMembersByGenericInfoSignature
    {
    }
}
