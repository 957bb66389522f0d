/*
 * Lets an object supply the string form used when it is signed.
 */
namespace DentalConfig.GenericLibrary
{
	public interface IObjectToStringForSignature : IEvaluateClassMembersByGenericInfoSignature
	{
		string ObjectToStringForSignature();
	}
}
