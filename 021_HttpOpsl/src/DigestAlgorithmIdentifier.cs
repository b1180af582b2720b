/*
 * Reuses SignatureAlgorithmCodec's SEQUENCE encoding and its OID-driven parsing, and adds nothing
 * of its own.
 */
namespace HttpOpsl
{
	internal sealed class DigestAlgorithmIdentifier
		: SignatureAlgorithmCodec
	{
		public DigestAlgorithmIdentifier()
		{
		}
	}
}
