/*
 * Static read-only slots for a public key, file names, signature-check exceptions and a required
 * branding value.
 */
using System.Collections.Generic;

namespace DentalConfig
{
	public class OEMSignature
	{
		public static readonly string PublicKey;
		public static readonly List<string> FileNames;

		public static readonly Dictionary<string, string> IgnoreSignatureCheckWhenMatchOccures;
		public static readonly string RequiredCustomerBranding;
	}
}
