/*
 * Adds nothing to SignatureAlgorithmCodec, and inherits its encoding and OID-driven parsing
 * unchanged.
 */
namespace HttpOpsl
{
	internal sealed class PublicKeyAlgorithmIdentifier
		: SignatureAlgorithmCodec
	{
		public PublicKeyAlgorithmIdentifier()
		{
		}
	}
}
