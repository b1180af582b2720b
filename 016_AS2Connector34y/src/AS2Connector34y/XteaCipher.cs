using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
	internal class XteaCipher : AesAlgorithmBase
	{
		private int rounds;

		/// <summary>
		/// Zero selects the first round-function form in XteaCore; it is passed unchanged to both
		/// transforms.
		/// </summary>
		private CSystemTime.IntHolder variant;

		public XteaCipher()
		{
			variant = new CSystemTime.IntHolder();
			rounds = 0;
			CSystemTime.IntHolder obj = variant;
			int p = 0;
			obj.Value = p;
			LegalKeySizesValue = new KeySizes[1]
			{
				new KeySizes(128, 128, 0)
			};
			LegalBlockSizesValue = new KeySizes[1]
			{
				new KeySizes(64, 64, 0)
			};
			// Overrides the zero set above; 64 is passed to both transforms as the round count.
			rounds = 64;
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			WriteKeyBytes(BitMath.c(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			WriteIVBytes(BitMath.c(BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			System.IDisposable disposable = new XteaDecryptTransform(key, iv, ModeValue, PaddingValue, rounds, variant.Value);
			return (ICryptoTransform)(object)disposable;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			System.IDisposable disposable = new XteaEncryptTransform(key, iv, ModeValue, PaddingValue, rounds, variant.Value);
			return (ICryptoTransform)(object)disposable;
		}
	}
}
namespace AS2Connector34y
{
	internal sealed class XteaEncryptTransform : BlockCipherEngine
	{
		private uint[] key;

		private int rounds;

		private CSystemTime.IntHolder variant;

		internal XteaEncryptTransform(byte[] keyBytes, byte[] iv, CipherMode mode, PaddingMode padding, int roundCount, int variantValue)
			: base(iv, 8, 8, mode, padding)
		{
			variant = new CSystemTime.IntHolder();
			key = new uint[4];
			rounds = 32;
			CSystemTime.IntHolder obj = variant;
			int p = 0;
			obj.Value = p;
			XteaCore.LoadKey(keyBytes, key);
			rounds = roundCount;
			CSystemTime.IntHolder p2 = variant;
			int p3 = variantValue;
			p2.Value = p3;
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}

		protected override void ProcessRound()
		{
			XteaCore.EncryptBlock(Register, key, rounds, variant.Value);
		}

		internal sealed class KeyState
		{
			internal SchemaNode KeySchedule;

			internal KeyState()
			{
			}
		}
	}
}
namespace AS2Connector34y
{
	internal sealed class XteaDecryptTransform : BlockCipherTransform
	{
		private CryptoProvider.DigestBuffer state;

		internal XteaDecryptTransform(byte[] keyBytes, byte[] iv, CipherMode mode, PaddingMode padding, int roundCount, int variantValue)
			: base(iv, 8, 8, mode, padding)
		{
			state = new CryptoProvider.DigestBuffer();
			uint[] array = new uint[4];
			state.Words = array;
			// Placeholder round count; replaced by roundCount once the key is loaded.
			int num = 32;
			state.HighWord = num;
			int num2 = 0;
			state.LowWord = num2;
			XteaCore.LoadKey(keyBytes, state.Words);
			int num3 = roundCount;
			state.HighWord = num3;
			int p = variantValue;
			state.LowWord = p;
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}

		protected override void ProcessBlock()
		{
			// CFB and OFB only ever run the forward cipher over the feedback register, so
			// decryption in those modes must use the encrypt direction.
			bool decrypting = CipherModeValue != CipherMode.CFB && CipherModeValue != CipherMode.OFB;
			if (!decrypting)
			{
				XteaCore.EncryptBlock(Register, state.Words, state.HighWord, state.LowWord);
			}
			else
			{
				XteaCore.DecryptBlock(Register, state.Words, state.HighWord, state.LowWord);
			}
		}
	}
}
namespace AS2Connector34y
{
	internal sealed class XteaCore : XteaCipher
	{
		private static uint ReadUInt32(byte[] data, int offset)
		{
			// Reads four bytes big-endian; offset + 3 must be inside the array.
			uint value = (uint)data[offset] << 24 & 4278190080u | (uint)data[offset + 1] << 16 & 16711680u | (uint)data[offset + 2] << 8 & 65280u | data[offset + 3] & 255u;
			return value;
		}

		private static void WriteUInt32(uint value, byte[] data, int offset)
		{
			data[offset] = (byte)(value >> 24);
			data[offset + 1] = (byte)(value >> 16);
			data[offset + 2] = (byte)(value >> 8);
			data[offset + 3] = (byte)value;
		}

		internal static void LoadKey(byte[] keyBytes, uint[] key)
		{
			// Needs at least 16 key bytes; only the first 128 bits are used.
			for (int i = 0; i < 4; i++)
			{
				key[i] = ReadUInt32(keyBytes, i * 4);
			}
		}

		internal static void EncryptBlock(byte[] block, uint[] key, int rounds, int variant)
		{
			uint delta = 2654435769u;
			uint sum = 0u;
			uint v0 = ReadUInt32(block, 0);
			uint v1 = ReadUInt32(block, 4);
			// Variant 0 groups the shift terms differently from the other branch; because + binds
			// tighter than ^, the two produce different ciphertext, and decryption must be given
			// the same variant.
			if (variant == 0)
			{
				for (int i = 0; i < rounds; i++)
				{
					v0 += v1 << 4 ^ (v1 >> 5) + v1 ^ sum + key[sum & 3u];
					sum += delta;
					v1 += v0 << 4 ^ (v0 >> 5) + v0 ^ sum + key[sum >> 11 & 3u];
				}
			}
			else
			{
				for (int i = 0; i < rounds; i++)
				{
					v0 += (v1 << 4 ^ v1 >> 5) + v1 ^ sum + key[sum & 3u];
					sum += delta;
					v1 += (v0 << 4 ^ v0 >> 5) + v0 ^ sum + key[sum >> 11 & 3u];
				}
			}
			WriteUInt32(v0, block, 0);
			WriteUInt32(v1, block, 4);
		}

		internal static void DecryptBlock(byte[] block, uint[] key, int rounds, int variant)
		{
			uint delta = 2654435769u;
			// For 32 rounds this is delta * 32 wrapped to 32 bits; any other count takes the same
			// product computed at run time, so the start value always equals the sum reached at
			// the end of encryption.
			uint sum = rounds == 32 ? 3337565984u : delta * (uint)rounds;
			uint v0 = ReadUInt32(block, 0);
			uint v1 = ReadUInt32(block, 4);
			// Must match the variant used to encrypt; the two branches mirror those in
			// EncryptBlock in reverse step order.
			if (variant == 0)
			{
				for (int i = 0; i < rounds; i++)
				{
					v1 -= v0 << 4 ^ (v0 >> 5) + v0 ^ sum + key[sum >> 11 & 3u];
					sum -= delta;
					v0 -= v1 << 4 ^ (v1 >> 5) + v1 ^ sum + key[sum & 3u];
				}
			}
			else
			{
				for (int i = 0; i < rounds; i++)
				{
					v1 -= (v0 << 4 ^ v0 >> 5) + v0 ^ sum + key[sum >> 11 & 3u];
					sum -= delta;
					v0 -= (v1 << 4 ^ v1 >> 5) + v1 ^ sum + key[sum & 3u];
				}
			}
			WriteUInt32(v0, block, 0);
			WriteUInt32(v1, block, 4);
		}

		public XteaCore()
		{
		}

		internal sealed class BlockState
		{
			internal IntegerEncoder Context;

			internal BlockBuffer Buffer;

			internal BlockState()
			{
			}
		}
	}
}
namespace AS2Connector34y
{
	internal class XxteaCipher : AesAlgorithmBase
	{
		public XxteaCipher()
		{
			LegalKeySizesValue = new KeySizes[1]
			{
				new KeySizes(128, 128, 0)
			};
			LegalBlockSizesValue = new KeySizes[1]
			{
				new KeySizes(64, 2147483615, 32)
			};
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			WriteKeyBytes(BitMath.c(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			WriteIVBytes(BitMath.c(BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			System.IDisposable disposable = new XxteaDecryptTransform(key, iv, ModeValue, PaddingValue);
			return disposable as ICryptoTransform;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			System.IDisposable disposable = new XxteaEncryptTransform(key, iv, ModeValue, PaddingValue);
			return (object)disposable as ICryptoTransform;
		}

		internal sealed class KeyHolder
		{
			internal byte[] KeyBytes;

			internal KeyHolder()
			{
			}
		}
	}
}
namespace AS2Connector34y
{
	internal sealed class XxteaEncryptTransform : BlockCipherEngine
	{
		private As2MessageStore.UIntBuffer key;

		internal XxteaEncryptTransform(byte[] keyBytes, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, iv.Length, iv.Length, mode, padding)
		{
			key = new As2MessageStore.UIntBuffer();
			key.words = new uint[4];
			XxteaCore.LoadKey(keyBytes, key.words);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}

		/// <summary>
		/// This calls DecryptBlocks on the forward path; XxteaDecryptTransform calls EncryptBlocks
		/// on its inverse path, so the two transforms stay paired only while both keep this swapped
		/// naming.
		/// </summary>
		protected override void ProcessRound()
		{
			XxteaCore.DecryptBlocks(Register, key.words);
		}

		internal sealed class StatusInfo
		{
			internal bool Succeeded;

			internal string Message;

			internal StatusInfo()
			{
			}
		}
	}
}
namespace AS2Connector34y
{
	internal sealed class XxteaDecryptTransform : BlockCipherTransform
	{
		internal XxteaDecryptTransform(byte[] keyBytes, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, iv.Length, iv.Length, mode, padding)
		{
			Scratch = new uint[4];
			XxteaCore.LoadKey(keyBytes, Scratch);
			ReuseAllowed = true;
			MultiBlockAllowed = true;
		}

		protected override void ProcessBlock()
		{
			// CFB and OFB only ever run the forward cipher over the feedback register, so
			// decryption in those modes must use the encrypt direction.
			bool decrypting = CipherModeValue != CipherMode.CFB && CipherModeValue != CipherMode.OFB;
			if (!decrypting)
			{
				XxteaCore.DecryptBlocks(Register, Scratch);
			}
			else
			{
				XxteaCore.EncryptBlocks(Register, Scratch);
			}
		}
	}
}
namespace AS2Connector34y
{
	internal sealed class XxteaCore : XxteaCipher
	{
		private static uint ReadUInt32(byte[] data, int offset)
		{
			uint value = (uint)data[offset] << 24 & 4278190080u | (uint)data[offset + 1] << 16 & 16711680u | (uint)data[offset + 2] << 8 & 65280u | data[offset + 3] & 255u;
			return value;
		}

		private static void WriteUInt32(uint value, byte[] data, int offset)
		{
			data[offset] = (byte)(value >> 24);
			data[offset + 1] = (byte)(value >> 16);
			data[offset + 2] = (byte)(value >> 8);
			data[offset + 3] = (byte)value;
		}

		internal static void LoadKey(byte[] keyBytes, uint[] key)
		{
			for (int i = 0; i < 4; i++)
			{
				key[i] = ReadUInt32(keyBytes, i * 4);
			}
		}

		internal static void DecryptBlocks(byte[] data, uint[] key)
		{
			// The block length must be a multiple of 4 bytes and at least 8 (two words), matching
			// the 64-bit minimum and 32-bit step of the legal block sizes.
			int n = data.Length >> 2;
			// Round count shrinks as the block grows: 2 words gives 52/2+6 = 32 rounds, 4 words
			// gives 19, and blocks past 52 words settle at 6.
			int rounds = 52 / n + 6;
			uint delta = 2654435769u;
			uint sum = 0u;
			uint[] v = new uint[n];
			int p;
			for (p = 0; p < v.Length; p++)
			{
				v[p] = ReadUInt32(data, p * 4);
			}
			uint y = 0u;
			uint z = v[n - 1];
			while (rounds > 0)
			{
				sum += delta;
				uint e = sum >> 2 & 3u;
				for (p = 0; p < n - 1; p++)
				{
					y = v[p + 1];
					v[p] += (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (key[p & 3 ^ e] ^ z);
					z = v[p];
				}
				y = v[0];
				// After the inner loop p equals n - 1, so the last word is keyed with index (n -
				// 1) & 3 ^ e.
				v[n - 1] += (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (key[p & 3 ^ e] ^ z);
				z = v[n - 1];
				rounds--;
			}
			for (p = 0; p < n; p++)
			{
				WriteUInt32(v[p], data, p * 4);
			}
		}

		internal static void EncryptBlocks(byte[] data, uint[] key)
		{
			int n = data.Length >> 2;
			int rounds = 52 / n + 6;
			uint delta = 2654435769u;
			// Starts at the sum the other direction ends with, so the rounds undo each other in
			// reverse order.
			uint sum = delta * (uint)rounds;
			uint[] v = new uint[n];
			int p;
			for (p = 0; p < v.Length; p++)
			{
				v[p] = ReadUInt32(data, p * 4);
			}
			uint y = v[0];
			uint z;
			// Stops when sum returns to zero, which happens after exactly the rounds counted above
			// because sum started at delta times that count.
			while (sum != 0u)
			{
				uint e = sum >> 2 & 3u;
				for (p = n - 1; p > 0; p--)
				{
					z = v[p - 1];
					v[p] -= (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (key[p & 3 ^ e] ^ z);
					y = v[p];
				}
				z = v[n - 1];
				// After the inner loop p is zero, so the first word uses key index e.
				v[0] -= (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (key[p & 3 ^ e] ^ z);
				y = v[0];
				sum -= delta;
			}
			for (p = 0; p < n; p++)
			{
				WriteUInt32(v[p], data, p * 4);
			}
		}

		public XxteaCore()
		{
		}
	}
}
