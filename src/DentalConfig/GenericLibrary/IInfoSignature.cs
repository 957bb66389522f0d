/*
 * Versioned signature contract: hash, plain or cached, sign, verify, compare, and name the
 * previous version's type.
 */
namespace DentalConfig.GenericLibrary
{
	using System;

	public interface IInfoSignature
	{
		uint Version { get; }

		string CreateSignature();

		byte[] CreateHash();

		byte[] CreateHashCached();

		bool VerifySignature();

		string Signature { get; set; }

		void Sign();

		int CompareTo(object other);

		Type PreviousSignatureVersion { get; }
	}
}
