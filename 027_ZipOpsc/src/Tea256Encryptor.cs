/*
 * Encrypts each 16-byte Block in place with a BouncyCastle Twofish engine, which is set to the
 * encryption direction whatever the chaining mode.
 */
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class Tea256Encryptor : BlockCipherEncryptorBase
	{
		/// <summary>
		/// Returns the hash object's Hash property; key1 and key2 are ignored.
		/// </summary>
		internal static byte[] GetHashBytes<T0>(T0 hash, int key1, int key2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.Hash;
		}

		private readonly Org.BouncyCastle.Crypto.Engines.TwofishEngine engine = new Org.BouncyCastle.Crypto.Engines.TwofishEngine();

		internal Tea256Encryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding)
		{
			// The Twofish key schedule and rounds are BouncyCastle's.
			engine.Init(true, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key));
			Reusable = true;
			MultiBlock = true;
		}

		protected override void ProcessBlock()
		{
			// Reads Block at offset 0 and writes the result back over it.
			engine.ProcessBlock(Block, 0, Block, 0);
		}
	}
}
