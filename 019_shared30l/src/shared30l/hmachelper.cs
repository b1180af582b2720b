/*
 * Implements the HMAC construction with a 64-byte block: PrepareKey turns a key into exactly 64
 * bytes, and ComputeHmac hashes the inner-padded key together with the data, then hashes the
 * outer-padded key together with that inner digest. ComputeHmac must be given a prepared key,
 * because a key shorter than 64 bytes throws IndexOutOfRangeException in the padding loops.
 */
namespace shared30l {
	using System.Security.Cryptography;

	internal class HmacHelper {
		private const int BlockSize = 64;
		private const int InnerPad = 0x36;
		private const int OuterPad = 0x5c;

		internal static byte[] ComputeHmac(HashAlgorithm hasher, byte[] key, byte[] data) {
			byte[] innerKey = new byte[BlockSize];
			for (int i = 0; i < BlockSize; i++) {
				innerKey[i] = (byte)(key[i] ^ InnerPad);
			}

			byte[] outerKey = new byte[BlockSize];
			for (int i = 0; i < BlockSize; i++) {
				outerKey[i] = (byte)(key[i] ^ OuterPad);
			}

			// Sized for the 64 padded key bytes followed by the whole message.
			byte[] inner = new byte[BlockSize + data.Length];
			BufferCopier.c(innerKey, 0, inner, 0, BlockSize);
			BufferCopier.c(data, 0, inner, BlockSize, data.Length);
			byte[] innerHash = DotStuffedFileReader.ComputeHash(hasher, inner, 944, 958);

			byte[] outer = new byte[BlockSize + innerHash.Length];
			BufferCopier.c(outerKey, 0, outer, 0, BlockSize);
			BufferCopier.c(innerHash, 0, outer, BlockSize, innerHash.Length);
			return DotStuffedFileReader.ComputeHash(hasher, outer, 960, 974);
		}

		internal static byte[] PrepareKey(HashAlgorithm hasher, byte[] key) {
			byte[] prepared = new byte[BlockSize];
			// Keys over 64 bytes are first reduced by hashing, and the digest must fit in 64
			// bytes. A new byte array starts as all zeros, so any positions not filled from the
			// key or its digest stay zero; for example, a 20-byte key leaves bytes 20 to 63 zero.
			if (key.Length > BlockSize) {
				byte[] hashed = DotStuffedFileReader.ComputeHash(hasher, key, 72, 70);
				BufferCopier.c(hashed, 0, prepared, 0, hashed.Length);
			} else {
				BufferCopier.c(key, 0, prepared, 0, key.Length);
			}
			return prepared;
		}
	}

}
