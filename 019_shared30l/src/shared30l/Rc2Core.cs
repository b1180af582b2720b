/*
 * Provides the RC2 block steps as static helpers. ExpandKey turns a key into 64 16-bit words, and
 * EncryptBlock and DecryptBlock transform one 8-byte block in place with them. A block is read as
 * four little-endian words, then passed through five mix sets, a mash round, six mix sets, a mash
 * round and five mix sets before being written back. Decryption runs the inverse steps in reverse
 * order, walking the key words from 63 down to 0.
 */
using System;

namespace shared30l {
	internal sealed class Rc2Core : Rc2Algorithm { // an RC2 block implementation.

		// substitution table used by the key expansion
		private static readonly byte[] SubstitutionTable = { 0xd9, 0x78, 0xf9, 0xc4, 0x19, 0xdd, 0xb5, 0xed, 0x28, 0xe9, 0xfd, 0x79, 0x4a,
			0xa0, 0xd8, 0x9d, 0xc6, 0x7e, 0x37, 0x83, 0x2b, 0x76, 0x53, 0x8e, 0x62, 0x4c, 0x64, 0x88, 0x44,
			0x8b, 0xfb, 0xa2, 0x17, 0x9a, 0x59, 0xf5, 0x87, 0xb3, 0x4f, 0x13, 0x61, 0x45, 0x6d, 0x8d, 0x09,
			0x81, 0x7d, 0x32, 0xbd, 0x8f, 0x40, 0xeb, 0x86, 0xb7, 0x7b, 0x0b, 0xf0, 0x95, 0x21, 0x22, 0x5c,
			0x6b, 0x4e, 0x82, 0x54, 0xd6, 0x65, 0x93, 0xce, 0x60, 0xb2, 0x1c, 0x73, 0x56, 0xc0, 0x14, 0xa7,
			0x8c, 0xf1, 0xdc, 0x12, 0x75, 0xca, 0x1f, 0x3b, 0xbe, 0xe4, 0xd1, 0x42, 0x3d, 0xd4, 0x30, 0xa3,
			0x3c, 0xb6, 0x26, 0x6f, 0xbf, 0x0e, 0xda, 0x46, 0x69, 0x07, 0x57, 0x27, 0xf2, 0x1d, 0x9b, 0xbc,
			0x94, 0x43, 0x03, 0xf8, 0x11, 0xc7, 0xf6, 0x90, 0xef, 0x3e, 0xe7, 0x06, 0xc3, 0xd5, 0x2f, 0xc8,
			0x66, 0x1e, 0xd7, 0x08, 0xe8, 0xea, 0xde, 0x80, 0x52, 0xee, 0xf7, 0x84, 0xaa, 0x72, 0xac, 0x35,
			0x4d, 0x6a, 0x2a, 0x96, 0x1a, 0xd2, 0x71, 0x5a, 0x15, 0x49, 0x74, 0x4b, 0x9f, 0xd0, 0x5e, 0x04,
			0x18, 0xa4, 0xec, 0xc2, 0xe0, 0x41, 0x6e, 0x0f, 0x51, 0xcb, 0xcc, 0x24, 0x91, 0xaf, 0x50, 0xa1,
			0xf4, 0x70, 0x39, 0x99, 0x7c, 0x3a, 0x85, 0x23, 0xb8, 0xb4, 0x7a, 0xfc, 0x02, 0x36, 0x5b, 0x25,
			0x55, 0x97, 0x31, 0x2d, 0x5d, 0xfa, 0x98, 0xe3, 0x8a, 0x92, 0xae, 0x05, 0xdf, 0x29, 0x10, 0x67,
			0x6c, 0xba, 0xc9, 0xd3, 0x00, 0xe6, 0xcf, 0xe1, 0x9e, 0xa8, 0x2c, 0x63, 0x16, 0x01, 0x3f, 0x58,
			0xe2, 0x89, 0xa9, 0x0d, 0x38, 0x34, 0x1b, 0xab, 0x33, 0xff, 0xb0, 0xbb, 0x48, 0x0c, 0x5f, 0xb9,
			0xb1, 0xcd, 0x2e, 0xc5, 0xf3, 0xdb, 0x47, 0xe5, 0xa5, 0x9c, 0x77, 0x0a, 0xa6, 0x20, 0x68, 0xfe,
			0x7f, 0xc1, 0xad };
		private static readonly byte[] Rotations = {
             0,  1,  6, 12, 11, 15, 20, 28,
             9, 18,  5,  7, 14, 24, 30,  8,
            31,  2,  3, 17, 29, 26, 22, 21,
            27, 13,  4, 10, 25, 16, 19, 23};

		// expands the key bytes into an array of 16-bit words
		internal static int[] ExpandKey( byte[] key ) {
			// The key fills the front of a 128-byte buffer. Each later byte comes from the table
			// at the sum, mod 256, of the previous byte and the byte keyLength back.
			int[] expanded = new int[128];
			int keyLength = key.Length;
			int keyBits = keyLength*8;
			for ( int i=0; i<keyLength&&i<expanded.Length; ++i ) expanded[i] = (int)key[i] & 0xff;

			int effectiveLength = (keyBits+7) / 8;
			// keyBits is always keyLength*8, so effectiveLength equals keyLength and the exponent
			// is 8. mask is therefore 0xff % 256 = 255 for every key.
			int mask = 0xff % (int)Math.Pow(2.0, (double)(8+keyBits-8*effectiveLength));

			// An empty key makes this loop read expanded[-1], which throws
			// IndexOutOfRangeException.
			for ( int i=keyLength; i<expanded.Length; ++i ) expanded[i] = (int)(SubstitutionTable[(expanded[i-1]+expanded[i-keyLength]) % 256]&0xff);
			// The byte at 128-effectiveLength is remapped, then each earlier byte is rebuilt
			// backward from its successor and the byte effectiveLength ahead. A key over 128 bytes
			// gives a negative index here and throws.
			expanded[128-effectiveLength] = (int)(SubstitutionTable[expanded[128-effectiveLength]&mask]&0xff);
			for ( int i=127-effectiveLength; i>=0; --i ) expanded[i] = (int)(SubstitutionTable[expanded[i+1]^expanded[i+effectiveLength]]&0xff);
			int[] words = new int[expanded.Length/2];
			// Bytes are paired little-endian: 0x34 at 2i and 0x12 at 2i+1 give word 0x1234.
			for ( int i=0; i<words.Length; ++i ) words[i] = ((int)expanded[i*2+1] << 8 & 0xff00)|((int)expanded[i*2] & 0xff);
			return words;
		}

		// left cyclic rotation
		internal static int RotateLeft16( int value, byte count ) {
			// The count is reduced to 0..15, and zero returns the value unchanged. Example: 0x8001
			// rotated left by 1 gives 0x0003 once the mask drops bit 16.
			if ( (count = (byte)((int)count & 0xf))==0 ) return value;
			return (int)(((uint)((value << (int)count) | (value >> 16 - (int)count))) & 0xffff);
		}

		// right cyclic rotation
		internal static int RotateRight16( int value, byte count ) {
			if ( (count = (byte)((int)count & 0xf))==0 ) return value;
			return (int)(((uint)((value >> (int)count) | (value << 16 - (int)count))) & 0xffff);
		}
		internal static int WrapIndex( int index ) {
			// Maps -1, -2 and -3 to 3, 2 and 1, so the neighbours of word 0 wrap to the end of the
			// four-word block.
			if ( index<0 ) return 4 + index;
			return index;
		}
		internal static int MixRound( int[] words, int index, int[] keys, int keyIndex ) {
			// The word gains its key word plus bits of w[i-2] where w[i-1] is set and bits of
			// w[i-3] where it is clear. The sum is kept to 16 bits, then rotated by the entry for
			// its index.
			words[index] = ((words[index] + keys[keyIndex] + (words[WrapIndex(index - 1)] & words[WrapIndex(index - 2)]) + (~words[WrapIndex(index - 1)] & words[WrapIndex(index - 3)])) & 0xffff);
			words[index] = RotateLeft16(words[index], Rotations[index]); // the left cyclic rotation
			// Returning keyIndex+1 makes each call consume the next key word. Words 0 to 3 are
			// updated in order, so each step sees the words already changed before it.
			return keyIndex+1;
		}
		internal static int MixRoundSet( int[] words, int[] keys, int keyIndex ) {
			keyIndex = MixRound(words, 0, keys, keyIndex);
			keyIndex = MixRound(words, 1, keys, keyIndex);
			keyIndex = MixRound(words, 2, keys, keyIndex);
			keyIndex = MixRound(words, 3, keys, keyIndex);
			return keyIndex;
		}

		// mashing
		internal static void MashWord( int[] words, int index, int[] keys ) {
			// The previous word's low 6 bits pick one of the 64 key words. The sum is not masked
			// here, but the following mix rounds mask to 16 bits and WriteWord keeps only the low
			// 16, so extra bits never reach the output.
			words[index] = words[index] + keys[words[WrapIndex(index - 1)] & 0x3f];
		}
		internal static void MashRound( int[] words, int[] keys ) {
			MashWord(words, 0, keys);
			MashWord(words, 1, keys);
			MashWord(words, 2, keys);
			MashWord(words, 3, keys);
		}

		// encrypts one 8-byte block in place
		internal static void EncryptBlock( byte[] block, int[] keys ) {
			int keyIndex = 0;
			int[] words = new int[4];
			for ( int i=0; i<words.Length; ++i ) words[i] = ReadWord(block, i*2);

			// Five, six and five mix sets use four key words each, 64 in all, so keyIndex runs
			// through 0..63 exactly once.
			for ( int i=0; i<5; ++i ) keyIndex = MixRoundSet(words, keys, keyIndex);
			MashRound(words, keys);
			for ( int i=0; i<6; ++i ) keyIndex = MixRoundSet(words, keys, keyIndex);
			MashRound(words, keys);
			for ( int i=0; i<5; ++i ) keyIndex = MixRoundSet(words, keys, keyIndex);
			for ( int i=0; i<words.Length; ++i ) WriteWord(words[i], block, i*2);
		}

		// reverse mixing
		internal static int ReverseMixRound( int[] words, int index, int[] keys, int keyIndex ) {
			// The rotation is undone before subtracting, the reverse of MixRound's order, and
			// keyIndex counts down.
			words[index] = RotateRight16(words[index], Rotations[index]);
			words[index] = (int)((words[index] - keys[keyIndex] - (words[WrapIndex(index - 1)] & words[WrapIndex(index - 2)]) - (~words[WrapIndex(index - 1)] & words[WrapIndex(index - 3)])) & 0xffff);
			return keyIndex-1;
		}
		internal static int ReverseMixRoundSet( int[] words, int[] keys, int keyIndex ) {
			// Words go from 3 down to 0, so each word is restored while its neighbours still hold
			// the values MixRound saw.
			keyIndex = ReverseMixRound(words, 3, keys, keyIndex);
			keyIndex = ReverseMixRound(words, 2, keys, keyIndex);
			keyIndex = ReverseMixRound(words, 1, keys, keyIndex);
			keyIndex = ReverseMixRound(words, 0, keys, keyIndex);
			return keyIndex;
		}
		internal static void ReverseMashWord( int[] words, int index, int[] keys ) {
			// Subtracts the key chosen by the same low 6 bits MashWord used. The 3-to-0 order
			// keeps each selecting word as it was during mashing.
			words[index] = (int)(((words[index] - keys[words[WrapIndex(index - 1)] & 0x3f]) & 0xffff));
		}
		internal static void ReverseMashRound( int[] words, int[] keys ) {
			ReverseMashWord(words, 3, keys);
			ReverseMashWord(words, 2, keys);
			ReverseMashWord(words, 1, keys);
			ReverseMashWord(words, 0, keys);
		}

		// decrypts one 8-byte block in place
		internal static void DecryptBlock( byte[] block, int[] keys ) {
			// Starts at 0x3f, the last key word EncryptBlock used, and walks down to 0.
			int keyIndex = 0x3f;
			int[] words = new int[4];
			for ( int i=0; i<words.Length; ++i ) words[i] = ReadWord(block, i*2);

			for ( int i=0; i<5; ++i ) keyIndex = ReverseMixRoundSet(words, keys, keyIndex);
			ReverseMashRound(words, keys);
			for ( int i=0; i<6; ++i ) keyIndex = ReverseMixRoundSet(words, keys, keyIndex);
			ReverseMashRound(words, keys);
			for ( int i=0; i<5; ++i ) keyIndex = (int)((ReverseMixRoundSet(words, keys, keyIndex) & 0xff));
			for ( int i=0; i<words.Length; ++i ) WriteWord(words[i], block, i*2);
		}
		private static int ReadWord( byte[] buffer, int offset ) {
			// The byte at offset is the low half and the next byte is the high half.
			return ((int)buffer[offset+1] << 8 & 0xff00)|((int)buffer[offset] & 0xff);
		}
		private static void WriteWord( int value, byte[] buffer, int offset ) {
			// Only the low 16 bits are written, so any higher bits left by MashWord are dropped.
			buffer[offset] = (byte)value;
			buffer[offset+1] = (byte)(value >> 8);
		}
	}
}
