/*
 * Encrypts 8-byte blocks with BouncyCastle's Blowfish engine. The base class is given 8 as both
 * block sizes, fills Block, and calls ProcessBlock, which overwrites Block in place.
 */
using System.IO;
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class BlowfishEcbTransform : BlockCipherEncryptorBase
	{
		private readonly Org.BouncyCastle.Crypto.Engines.BlowfishEngine engine = new Org.BouncyCastle.Crypto.Engines.BlowfishEngine();

		/// <summary>
		/// The engine is always set to encrypt, whatever mode is passed in.
		/// </summary>
		internal BlowfishEcbTransform(byte[] key, byte[] garble, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(garble, 8, 8, mode, padding)
		{
			// BouncyCastle's Blowfish engine holds the 18 subkeys and the four tables built from the key.
			engine.Init(true, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key));
			this.Reusable = true;
			this.MultiBlock = true;
		}

		protected override void ProcessBlock()
		{
			engine.ProcessBlock(this.Block, 0, this.Block, 0);
		}

		/// <summary>
		/// Returns only the stream's CanSeek flag.
		/// </summary>
		internal static bool IsStreamSeekable<T0>(T0 stream, short selector, short check) where T0 : Stream
		{
			return stream.CanSeek;
		}
	}
}
