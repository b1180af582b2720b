using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

namespace QuadeRix
{
	/// <summary>
	/// SHA-3 as a HashAlgorithm, on the digests of BouncyCastle.Cryptography; this class is SHA3-512
	/// and the subclasses the shorter sizes. Version 0 (p) is the original Keccak padding, any other
	/// the FIPS 202 one.
	/// </summary>
	internal class HashAlgorithmWrapper : HashAlgorithm
	{
		private readonly int bits;
		private int version = 1;
		private IDigest digest;

		public HashAlgorithmWrapper() : this(512)
		{
		}

		protected HashAlgorithmWrapper(int bits)
		{
			this.bits = bits;
			this.HashSizeValue = bits;
			this.Initialize();
		}

		/// <summary>Sets the SHA-3 version; it takes effect from the next hash.</summary>
		internal void p(int version)
		{
			this.version = version;
			this.Initialize();
		}

		public override void Initialize()
		{
			this.digest = this.version == 0 ? (IDigest)new KeccakDigest(this.bits) : new Sha3Digest(this.bits);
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

	internal sealed class Sha3224Hash : HashAlgorithmWrapper
	{
		public Sha3224Hash() : base(224)
		{
		}

		[DllImport("crypt32.dll")]
		private static extern void CertFreeCertificateChain(IntPtr chainContext);

		/// <summary>Frees a certificate chain context; the last two arguments are not used.</summary>
		internal static void i(IntPtr chainContext, int check1, int check2)
		{
			CertFreeCertificateChain(chainContext);
		}
	}

	internal sealed class Sha3256Hash : HashAlgorithmWrapper
	{
		public Sha3256Hash() : base(256)
		{
		}
	}

	internal sealed class Sha3384Hash : HashAlgorithmWrapper
	{
		public Sha3384Hash() : base(384)
		{
		}
	}
}
