using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace QuadeRix
{
	/// <summary>RC2; the key size is the effective key length in bits.</summary>
	internal sealed class Rc2Algorithm : BlockEngineAlgorithm
	{
		public Rc2Algorithm() : base(64, 128, new KeySizes(8, 1024, 8))
		{
		}

		protected override IBlockCipher CreateEngine()
		{
			return new RC2Engine();
		}

		protected override ICipherParameters CreateKeyParameter(byte[] key)
		{
			return new RC2Parameters(key, KeySizeValue);
		}
	}

	/// <summary>CAST5 (CAST-128), keys of 40 to 128 bits.</summary>
	internal sealed class Cast5Algorithm : BlockEngineAlgorithm
	{
		public Cast5Algorithm() : base(64, 128, new KeySizes(40, 128, 8))
		{
		}

		protected override IBlockCipher CreateEngine()
		{
			return new Cast5Engine();
		}
	}

	/// <summary>Blowfish, keys of 32 to 448 bits.</summary>
	internal sealed class BlowfishAlgorithm : BlockEngineAlgorithm
	{
		public BlowfishAlgorithm() : base(64, 128, new KeySizes(32, 448, 8))
		{
		}

		protected override IBlockCipher CreateEngine()
		{
			return new BlowfishEngine();
		}
	}

	/// <summary>Twofish (128-bit block), keys of 128, 192 or 256 bits.</summary>
	internal sealed class TwofishAlgorithm : BlockEngineAlgorithm
	{
		public TwofishAlgorithm() : base(128, 256, new KeySizes(128, 256, 64))
		{
		}

		protected override IBlockCipher CreateEngine()
		{
			return new TwofishEngine();
		}
	}

	/// <summary>TEA (64-bit block, 128-bit key).</summary>
	internal sealed class TeaAlgorithm : BlockEngineAlgorithm
	{
		public TeaAlgorithm() : base(64, 128, new KeySizes(128, 128, 0))
		{
		}

		protected override IBlockCipher CreateEngine()
		{
			return new TeaEngine();
		}
	}

	/// <summary>XTEA (64-bit block, 128-bit key).</summary>
	internal sealed class XteaAlgorithm : BlockEngineAlgorithm
	{
		public XteaAlgorithm() : base(64, 128, new KeySizes(128, 128, 0))
		{
		}

		protected override IBlockCipher CreateEngine()
		{
			return new XteaEngine();
		}
	}
}
