using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Digests;

namespace QuadeRix
{
	/// <summary>
	/// MD5 as a HashAlgorithm, on the digest of BouncyCastle.Cryptography, so it runs where the
	/// framework's MD5 is refused (FIPS mode). H gives a copy that goes on from the same state.
	/// </summary>
	internal sealed class Md5Hash : HashAlgorithm
	{
		private MD5Digest digest = new MD5Digest();

		public Md5Hash()
		{
			this.HashSizeValue = 128;
		}

		/// <summary>A new Md5Hash holding the data hashed so far.</summary>
		internal Md5Hash H()
		{
			Md5Hash copy = new Md5Hash();
			copy.digest = new MD5Digest(this.digest);
			return copy;
		}

		/// <summary>The keys select the value: 94 (their exclusive or) the largest size; else the smallest.</summary>
		internal static int w<T0>(T0 sizes, int key1, char key2)
		{
			KeySizes range = (KeySizes)(object)sizes;
			return (key1 ^ key2) == 94 ? range.MaxSize : range.MinSize;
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
			byte[] result = new byte[16];
			this.digest.DoFinal(result, 0);
			return result;
		}
	}
}
