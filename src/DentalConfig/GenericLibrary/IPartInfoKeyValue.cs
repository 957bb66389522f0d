/*
 * Exposes an RSA key object from System.Security.Cryptography for part info.
 */
namespace DentalConfig.GenericLibrary
{
	using System.Security.Cryptography;

	public interface IPartInfoKeyValue
	{
		RSA RSA { get; }
	}
}
