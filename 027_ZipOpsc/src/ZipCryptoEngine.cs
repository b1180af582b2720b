/*
 * Holds a three-word key state for a byte-wise stream cipher. InitializeKeys resets the keys to
 * fixed seeds and feeds the password through UpdateKeys. DecryptByte then derives a keystream byte
 * from key2 alone, so callers have to update the keys after each byte to advance the stream.
 */
using System.Collections;

namespace ZipOpsc
{
	internal sealed class ZipCryptoEngine
	{
		private uint key0;

		private uint key1;

		private ZipEncryptTransform.KeyState key2;

		public ZipCryptoEngine()
		{
			key2 = new ZipEncryptTransform.KeyState();
			key0 = 0u;
			key1 = 0u;
			key2.word = 0u;
		}

		public ZipCryptoEngine(byte[] password)
		{
			key2 = new ZipEncryptTransform.KeyState();
			key0 = 0u;
			key1 = 0u;
			key2.word = 0u;
			InitializeKeys(password);
		}

		public void InitializeKeys(byte[] password)
		{
			key0 = 305419896u;
			key1 = 591751049u;
			key2.word = 878082192u;
			UpdateKeysFromBuffer(password);
		}

		public byte DecryptByte()
		{
			// Only the low 16 bits of key2 are used, with bit 1 forced on. For example, if those
			// bits are 0, temp is 2, 2 * 3 = 6, and 6 >> 8 gives 0.
			uint temp = key2.word & 65535u | 2u;
			return (byte)(temp * (temp ^ 1u) >> 8);
		}

		public void UpdateKeys(byte value)
		{
			// key0 is mixed with the byte, its low byte is added into key1, key1 goes through a
			// linear step, and the top byte of key1 is then mixed into key2, so each key depends
			// on the one before.
			key0 = ChecksumState.f(key0, value);
			key1 += key0 & 255u;
			key1 = key1 * 134775813u + 1u;
			key2.word = ChecksumState.f(key2.word, (byte)(key1 >> 24));
		}

		public void UpdateKeysFromBuffer(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
			{
				UpdateKeys(data[i]);
			}
		}

		internal static IDictionaryEnumerator EnumerateHashtable<T>(T table, int first, int second) where T : Hashtable
		{
			return table.GetEnumerator() as IDictionaryEnumerator;
		}

		internal sealed class KeyPair
		{
			internal ulong FirstKey;

			internal ulong SecondKey;

			internal KeyPair()
			{
			}
		}
	}
}
