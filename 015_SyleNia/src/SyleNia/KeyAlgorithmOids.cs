/*
 * Holds the dotted object identifiers for RSA encryption and DSA keys as string constants.
 */
namespace SyleNia
{
	internal sealed class KeyAlgorithmOids
	{
		internal const string RsaEncryption = "1.2.840.113549.1.1.1";
		internal const string Dsa = "1.2.840.10040.4.1";

		public KeyAlgorithmOids()
		{
		}

		static KeyAlgorithmOids()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
