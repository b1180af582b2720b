/*
 * Provides block-cipher algorithm classes and their encrypt and decrypt transforms, along with
 * small helper methods that act only when two key arguments XOR to a set value. Each algorithm
 * class sets its legal sizes and defaults in its constructor. Its Create methods then build a
 * transform from the key, the IV, the current mode and the padding. Each transform prepares key
 * material once in its constructor and reuses it in ProcessBlock for every block.
 * LegacyCipherAlgorithm's transforms pass each block to ApplyRandomMask with a PseudoRandomStream
 * keyed once. The stream's permutation and two indices live as long as the transform.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	/// <summary>
	/// Encryption-only transform that expands the key into round keys once in the constructor and
	/// reuses them for every block in ProcessBlock.
	/// </summary>
	internal sealed class WordKeyTransform : EncryptTransformBase
	{
		private int[] roundKeys;

		internal static int[] SharedWords;

		internal WordKeyTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding)
		{
			this.roundKeys = QuadeRix.Rc2Managed.ExpandKey(key);
			Reusable = true;
			MultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			QuadeRix.Rc2Managed.EncryptBlock(InputBuffer, this.roundKeys);
		}
	}
	internal sealed class StateTransform : DecryptTransformBase
	{
		/// <summary>
		/// The expanded round keys are kept in state.Items so that ProcessBlock can read them for
		/// every block.
		/// </summary>
		private CertificateSequence.ExtensionList state = new CertificateSequence.ExtensionList();

		internal StateTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding)
		{
			switch (this.Mode)
			{
			default:
				this.state.Items = (object)QuadeRix.Rc2Managed.ExpandKey(key) as int[];
				break;
			case CipherMode.CFB:
			case CipherMode.OFB:
				this.state.Items = QuadeRix.Rc2Managed.ExpandKey(key) as int[];
				break;
			}
			Reusable = true;
			MultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			// CFB and OFB run the block cipher forward even when decrypting, because in those
			// modes the cipher output only forms the stream that is XORed with the data; other
			// modes use the inverse cipher.
			switch (this.Mode)
			{
			default:
				QuadeRix.Rc2Managed.DecryptBlock(InputBuffer, state.Items);
				break;
			case CipherMode.CFB:
			case CipherMode.OFB:
				QuadeRix.Rc2Managed.EncryptBlock(InputBuffer, state.Items);
				break;
			}
		}
	}
	/// <summary>
	/// Defaults to 64-bit blocks, 128-bit keys, CBC and no padding; legal key sizes run from 8 to
	/// 2048 bits in 8-bit steps. Its Create methods return the keystream XOR transforms rather than
	/// the round-key transforms above.
	/// </summary>
	internal class LegacyCipherAlgorithm : SymmetricCipherBase
	{
		public LegacyCipherAlgorithm()
		{
			KeySizes[] array = new KeySizes[1];
			array[0] = new KeySizes(8, 2048, 8);
			LegalKeySizesValue = array;
			KeySizes[] array2 = new KeySizes[1];
			array2[0] = new KeySizes(8, 2048, 8);
			LegalBlockSizesValue = array2 as KeySizes[];
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			// KeySizeValue / 8 turns bits into bytes, so the default 128 bits gives a 16-byte key.
			SetKey(ArrayZeroer.GetRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// The IV length follows the block size, so 64 bits give 8 bytes here and 128 bits
			// give 16 bytes in the wide algorithm.
			int size = base.BlockSizeValue / 8;
			this.SetIV(ArrayZeroer.GetRandomBytes(size));
		}

		/// <summary>
		/// Both transforms end up in ApplyRandomMask with a PseudoRandomStream keyed the same way,
		/// so the decryptor and the encryptor perform the same XOR operation.
		/// </summary>
		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			object result = new RandomKeyDecryptor(key, iv, ModeValue, PaddingValue);
			return (ICryptoTransform)result;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			IDisposable result = new RandomKeyEncryptor(key, iv, ModeValue, PaddingValue);
			return result as ICryptoTransform;
		}
	}
	/// <summary>
	/// Keys a PseudoRandomStream once in the constructor and hands that same object to
	/// ApplyRandomMask for every block, so its state is carried from one block to the next.
	/// </summary>
	internal sealed class RandomKeyEncryptor : EncryptTransformBase
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct KeyBuffer
		{
			internal uint[] Words;

			internal int Offset;
		}

		internal RandomKeyEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding)
		{
			ChainBlock = new PseudoRandomStream();
			ChainBlock.SetKey(key);
			Started = true;
			Reusable = true;
			MultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			CipherUtilities.ApplyRandomMask(InputBuffer, ChainBlock);
		}

		/// <summary>
		/// Returns time.Ticks only when key1 XOR key2 is 69, for example with key1 = 64 and key2 =
		/// 5; any other pair yields 15.
		/// </summary>
		internal static long GetTicksSeed(ref DateTime time, int key1, int key2)
		{
			if ((key1 ^ key2) - 69 == 0)
			{
				return time.Ticks;
			}
			return 15L;
		}

		/// <summary>
		/// Casts both arguments to string and searches from startIndex only when key2 XOR key1 is
		/// 106; otherwise it returns key2 itself.
		/// </summary>
		internal static int IndexOfText<T0, T1>(T1 text, T0 value, int startIndex, short key1, int key2)
			where T0 : class
			where T1 : class
		{
			if ((key2 ^ key1) - 106 == 0)
			{
				return ((string)(object)text).IndexOf((string)(object)value, startIndex);
			}
			return key2;
		}

		/// <summary>
		/// Sets Blocking only when the two chars XOR to 16; any other pair leaves the socket
		/// unchanged.
		/// </summary>
		internal static void SetBlocking<T0>(T0 socket, bool blocking, char key1, char key2) where T0 : Socket
		{
			if ((key2 ^ key1) - 16 == 0)
			{
				socket.Blocking = blocking;
			}
		}
	}
	internal sealed class RandomKeyDecryptor : DecryptTransformBase
	{
		/// <summary>
		/// Both methods append value to the StringBuilder passed as a; c and d are ignored.
		/// </summary>
		internal static void AppendString<T0, T1>(T1 a, T0 value, int c, int d) where T0 : class where T1 : class { ((System.Text.StringBuilder)(object)a).Append((string)(object)value); }
		internal static void AppendText<T0, T1>(T1 a, T0 value, int c, int d) where T0 : class where T1 : class { ((System.Text.StringBuilder)(object)a).Append((string)(object)value); }

		internal RandomKeyDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding)
		{
			CipherBuffer = new PseudoRandomStream();
			CipherBuffer.SetKey(key);
			Started = true;
			Reusable = true;
			MultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			byte[] array = InputBuffer;
			PseudoRandomStream obj = CipherBuffer;
			// Goes through ApplyRandomMaskCopy, which only forwards to ApplyRandomMask, so
			// decryption is the same in-place XOR as encryption.
			CipherUtilities.ApplyRandomMaskCopy(array, obj);
		}

		/// <summary>
		/// Yields the current UTC time only for a key pair that XORs to 90; otherwise it returns
		/// default(DateTime), which is DateTime.MinValue.
		/// </summary>
		internal static DateTime GetUtcTimestamp(char key1, short key2)
		{
			if ((key2 ^ key1) - 90 == 0)
			{
				return DateTime.UtcNow;
			}
			return default(DateTime);
		}

		/// <summary>
		/// Forwards handle to CertMgrLib.GetCertContext only when key1 XOR key2 is 77; otherwise it
		/// returns a zero handle.
		/// </summary>
		internal static nint GetCertificateContext(nint handle, int key1, int key2)
		{
			if ((key1 ^ key2) - 77 == 0)
			{
				return nsoftware.Sys.Internal.Public.CertMgrLib.GetCertContext(handle);
			}
			return default(nint);
		}
	}
	internal sealed class CipherUtilities : LegacyCipherAlgorithm
	{
		internal static void ApplyRandomMask(byte[] data, PseudoRandomStream random)
		{
			// The mask is sized to data, so every byte is covered and indexes line up; an empty
			// data array is left untouched.
			byte[] mask = new byte[data.Length];
			BufferedWriteStream.K<RandomNumberGenerator>(random, mask, '\u01a6', '\u0199');
			for (int i = 0; i < data.Length; i++)
			{
				// The XOR writes into the caller's array, so InputBuffer itself holds the result.
				data[i] ^= mask[i];
			}
		}

		internal static void ApplyRandomMaskCopy(byte[] data, PseudoRandomStream random)
		{
			ApplyRandomMask(data, random);
		}

		/// <summary>
		/// Concatenates the four arguments as strings when the chars XOR to 125; otherwise it
		/// returns null.
		/// </summary>
		internal static string ConcatToString<T0, T1, T2, T3>(T1 first, T0 second, T3 third, T2 fourth, char key1, char key2)
			where T0 : class
			where T1 : class
			where T2 : class
			where T3 : class
		{
			if ((key2 ^ key1) - 125 == 0)
			{
				return string.Concat((string)(object)first, (string)(object)second, (string)(object)third, (string)(object)fourth);
			}
			return null;
		}
	}
	/// <summary>
	/// Keystream generator built on a 256-entry permutation and two indices, following the RC4 key
	/// schedule and output steps. GetNonZeroBytes saves the indices between calls, so successive
	/// requests continue the stream.
	/// </summary>
	internal sealed class PseudoRandomStream : RandomNumberGenerator
	{
		private int[] permutation = new int[256];

		private int[] indices = new int[2];

		public PseudoRandomStream()
		{
			indices[0] = (indices[1] = 0);
		}

		public void SetKey(byte[] key)
		{
			// Resetting both indices restarts the output. A null or empty key returns right after
			// this, leaving the permutation as it was, which is all zeros on a new instance.
			indices[0] = (indices[1] = 0);
			if (key == null || key.Length == 0)
			{
				return;
			}
			int i;
			for (i = 0; i < 256; i++)
			{
				permutation[i] = i;
			}
			int j = 0;
			int temp = 0;
			for (i = 0; i < 256; i++)
			{
				// j mixes in key bytes cyclically: with a 16-byte key, position i uses key[i %
				// 16], so i = 20 reads key[4]. Because & binds looser than +, the whole sum is
				// masked into the range 0..255.
				j = j + permutation[i] + key[i % key.Length] & 0xFF;
				temp = permutation[i];
				permutation[i] = permutation[j];
				permutation[j] = temp;
			}
		}

		public override void GetBytes(byte[] data)
		{
			ServiceLocator.D<RandomNumberGenerator>(this, data, '\u016d', 294);
		}

		public override void GetNonZeroBytes(byte[] data)
		{
			// Null or empty buffers return without touching the saved indices.
			if (data == null || data.Length <= 0)
			{
				return;
			}
			int i = this.indices[0];
			int j = this.indices[1];
			for (int n = 0; n < data.Length; n++)
			{
				// For each byte, i steps by one and j adds the entry at i. The two entries are
				// swapped, and the output is the entry at their sum mod 256.
				i = i + 1 & 0xFF;
				j = j + permutation[i] & 0xFF;
				int temp = permutation[i];
				permutation[i] = permutation[j];
				permutation[j] = temp;
				data[n] = (byte)(permutation[permutation[i] + permutation[j] & 0xFF] & 0xFF);
			}
			// Saving i and j lets the next call resume the stream where this one stopped.
			this.indices[0] = i;
			this.indices[1] = j;
		}

		internal static int GetErrorCode<T0>(T0 exception, int key1, short key2) where T0 : ExternalException
		{
			// Returns exception.ErrorCode when key2 XOR key1 is 78; otherwise it returns key1.
			if ((key2 ^ key1) - 78 == 0)
			{
				return exception.ErrorCode;
			}
			return key1;
		}
	}
	/// <summary>
	/// Defaults to 128-bit blocks, 256-bit keys, CBC and no padding; allowed key and block sizes
	/// are 128, 192 and 256 bits. Its transforms receive BlockSizeValue / 8 as the block size,
	/// which is 16 bytes by default.
	/// </summary>
	internal class WideKeyAlgorithm : SymmetricCipherBase
	{
		public WideKeyAlgorithm()
		{
			KeySizes[] array = new KeySizes[1];
			array[0] = new KeySizes(128, 256, 64);
			LegalKeySizesValue = (KeySizes[])(object)array;
			KeySizes[] array2 = new KeySizes[1];
			array2[0] = new KeySizes(128, 256, 64);
			LegalBlockSizesValue = (object)array2 as KeySizes[];
			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			KeySizeValue = 256;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			SetKey(ArrayZeroer.GetRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			int size = base.BlockSizeValue / 8;
			SetIV(ArrayZeroer.GetRandomBytes(size));
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			object result = new FixedKeyDecryptor(key, iv, ModeValue, PaddingValue, BlockSizeValue / 8);
			return (ICryptoTransform)result;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			object result = new FixedKeyEncryptor(key, iv, ModeValue, PaddingValue, BlockSizeValue / 8);
			return (ICryptoTransform)result;
		}

		internal static double NextRandomDouble<T0>(T0 random, int key1, short key2)
			where T0 : Random
		{
			// Returns random.NextDouble() only when key2 XOR key1 is 34; otherwise it returns a
			// fixed constant.
			if ((key2 ^ key1) - 34 == 0)
			{
				return random.NextDouble();
			}
			return 0.6142840499553884;
		}
	}
	internal sealed class FixedKeyEncryptor : EncryptTransformBase
	{
		private uint[] roundKeys;

		internal FixedKeyEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int blockSize)
			: base(iv, blockSize, blockSize, mode, padding)
		{
			roundKeys = new uint[120];
			InputBlock = 16;
			Rounds = 10;
			InputBlock = blockSize;
			// Rounds takes ExpandKey's return value, replacing the 10 set above. The second
			// 120-word array that ExpandKey fills is not kept.
			Rounds = QuadeRix.RijndaelCore.ExpandKey(key, roundKeys, new uint[120]);
			Reusable = true;
			MultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			QuadeRix.RijndaelCore.EncryptBlock(InputBuffer, roundKeys, Rounds);
		}
	}
	internal sealed class FixedKeyDecryptor : DecryptTransformBase
	{
		private SetOfAttributeValues.KeyMaterial keyMaterial;

		internal FixedKeyDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, int blockSize)
			: base(iv, blockSize, blockSize, mode, padding)
		{
			keyMaterial = new SetOfAttributeValues.KeyMaterial();
			keyMaterial.Words = new uint[120] as uint[];
			InputBlock = 16;
			keyMaterial.Count = 10;
			InputBlock = blockSize;
			// CFB and OFB keep the first array ExpandKey fills, the same slot FixedKeyEncryptor
			// keeps, because those modes use the forward cipher to decrypt. Other modes keep the
			// second array, which DecryptBlock then reads.
			switch (Mode)
			{
			default:
				keyMaterial.Count = QuadeRix.RijndaelCore.ExpandKey(key, new uint[120], keyMaterial.Words);
				break;
			case CipherMode.CFB:
			case CipherMode.OFB:
				keyMaterial.Count = QuadeRix.RijndaelCore.ExpandKey(key, keyMaterial.Words, new uint[120]);
				break;
			}
			Reusable = true;
			MultipleBlocks = true;
		}

		protected override void ProcessBlock()
		{
			// Follows the constructor's choice: the forward cipher for CFB and OFB and the inverse
			// otherwise, each with the round count that ExpandKey returned.
			switch (Mode)
			{
			default:
				QuadeRix.RijndaelCore.DecryptBlock(InputBuffer, keyMaterial.Words, keyMaterial.Count);
				break;
			case CipherMode.CFB:
			case CipherMode.OFB:
				QuadeRix.RijndaelCore.EncryptBlock(InputBuffer, keyMaterial.Words, keyMaterial.Count);
				break;
			}
		}
	}
}
