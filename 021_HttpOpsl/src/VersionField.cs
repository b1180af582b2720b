/*
 * A SignatureAlgorithmCodec subtype that adds no members of its own.
 */
namespace HttpOpsl
{
	internal sealed class VersionField : SignatureAlgorithmCodec
	{
		public VersionField()
		{
		}
	}
}
