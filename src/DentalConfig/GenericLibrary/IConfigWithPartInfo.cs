/*
 * Contract for a configuration that exposes its info signatures, looked up by version or by type,
 * the public key for part info, and flags for signing state and validity.
 */
namespace DentalConfig.GenericLibrary
{
	using System;
	using System.Collections.Generic;

	public interface IConfigWithPartInfo
	{
		IInfoSignature RequiredInfoSignature { get; }

		IInfoSignature RequiredInfoSignatureCached { get; }

		IInfoSignature InfoSignatureByVersion(uint version);

		IInfoSignature InfoSignatureByType(Type genericInfoSignatureType);

		IEnumerable<IInfoSignature> InfoSignatures { get; }

		IPartInfoKeyValue SelectedPartInfoPublicKey { get; }

		bool IsSignedConfig { get; }

		bool IsSignedConfigWhenIgnoringSoftwareVersionConstraint { get; }

		bool IsValid { get; }
	}
}
