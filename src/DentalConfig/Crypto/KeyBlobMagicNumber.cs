namespace DentalConfig.Crypto
{
	/// <summary>
	/// Magic numbers identifying ECDH key blobs.
	/// </summary>
	internal enum KeyBlobMagicNumber : int
	{
		/// <summary>
		/// Must equal the native BCrypt key blob header values; do not change them.
		/// </summary>
		BCRYPT_ECDH_PUBLIC_P256_MAGIC = 0x314B4345,
		BCRYPT_ECDH_PRIVATE_P256_MAGIC = 0x324B4345,
		BCRYPT_ECDH_PUBLIC_P384_MAGIC = 0x334B4345,
		BCRYPT_ECDH_PRIVATE_P384_MAGIC = 0x344B4345,
		BCRYPT_ECDH_PUBLIC_P521_MAGIC = 0x354B4345,
		BCRYPT_ECDH_PRIVATE_P521_MAGIC = 0x364B4345
	}
}
