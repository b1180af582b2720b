using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Digests;

namespace QuadeRix
{
	/// <summary>
	/// MD2 (RFC 1319) as a HashAlgorithm, on the MD2 digest of BouncyCastle.Cryptography.
	/// </summary>
	internal sealed class Md2Hash : HashAlgorithm
	{
		private readonly MD2Digest digest = new MD2Digest();

		public Md2Hash()
		{
			this.HashSizeValue = 128;
		}

		public override void Initialize()
		{
			this.digest.Reset();
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			this.digest.BlockUpdate(array, ibStart, cbSize);
		}

		protected override byte[] HashFinal()
		{
			byte[] result = new byte[this.digest.GetDigestSize()];
			this.digest.DoFinal(result, 0);
			return result;
		}
	}
}
