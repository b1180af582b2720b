/*
 * A SignatureCodec subclass that adds nothing; SignerInfoParser holds one as its algorithm.
 */
using QuadeRix;
namespace QuadeRix
{
	internal sealed class EmptyAlgorithmIdentifier : SignatureCodec
	{
		public EmptyAlgorithmIdentifier()
		{
		}
	}
}
