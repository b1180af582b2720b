/*
 * Runs each 16-byte Block through a BouncyCastle Twofish engine that is keyed once at construction
 * and reused for every block. The generic helpers and nested holder types are not on that path.
 */
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class Tea256Decryptor : ModeTransformBase
	{
		/// <summary>
		/// Casts builder to StringBuilder and returns its Capacity; any other class type throws
		/// InvalidCastException, and key1 and key2 are ignored.
		/// </summary>
		internal static int GetCapacity<T0>(T0 builder, int key1, int key2) where T0 : class
		{
			return ((System.Text.StringBuilder)(object)builder).Capacity;
		}

		internal static string GetExceptionMessage<T0>(T0 error, int key1, int key2) where T0 : System.Exception
		{
			return error.Message;
		}

		private readonly Org.BouncyCastle.Crypto.Engines.TwofishEngine engine = new Org.BouncyCastle.Crypto.Engines.TwofishEngine();

		internal Tea256Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding)
		{
			// The Twofish key schedule and rounds are BouncyCastle's; CFB and OFB decrypt by encrypting.
			engine.Init(mode == CipherMode.CFB || mode == CipherMode.OFB, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key));
			Reusable = true;
			MultiBlock = true;
		}

		protected override void ProcessRounds()
		{
			// Input and output are both Block at offset 0, so the block is replaced in place.
			engine.ProcessBlock(Block, 0, Block, 0);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ArrayListHolder
		{
			internal System.Collections.ArrayList Items;
		}

		internal sealed class UShortBuffer
		{
			internal ushort[] Values;

			internal UShortBuffer()
			{
			}
		}
	}
}
