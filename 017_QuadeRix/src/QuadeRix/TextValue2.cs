using System.Security.Cryptography;

namespace QuadeRix
{
	internal partial class TextValue2
	{
		/// <summary>HmacBase's working state: the inner and outer hash and the outer key pad (Digest).</summary>
		internal sealed class HashState
		{
			internal HashAlgorithm InnerAlgorithm;
			internal HashAlgorithm OuterAlgorithm;
			internal byte[] Digest;
		}
	}
}
