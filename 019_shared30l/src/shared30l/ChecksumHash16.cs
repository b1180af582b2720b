/*
 * Implements a HashAlgorithm with 16-byte blocks and a 16-byte digest. HashCore buffers input and
 * hands each complete block to ProcessBlock. ProcessBlock mixes the block into state through a
 * 48-byte working array and updates a running checksum using SubstitutionTable. HashFinal pads to
 * a block boundary from the Padding table, hashes the checksum as a last block and returns a copy
 * of state. Initialize resets state, checksum and buffer between messages.
 */
using System.Security.Cryptography;

namespace shared30l {
	// Computes a 16-byte digest from a 48-byte working state and a running checksum.
	internal sealed class ChecksumHash16 : HashAlgorithm {
		private static int[] SubstitutionTable;

		private byte[] state = new byte[16];
		private byte[] checksum = new byte[16];
		private ushort bufferCount = 0;
		private byte[] buffer = new byte[16];
		private static byte[][] Padding;

		// Empty Constructor
		public ChecksumHash16() {}

		public override void Initialize() {
			for (int index = 0; index < 16; index++) {
				state[index] = 0x00;
				checksum[index] = 0x00;
				buffer[index] = 0x00;
			}

			bufferCount = 0x00;
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize) {
			int i;

			ushort iPadIndex = bufferCount; // Stores the current index of input data buffered in buffer
			// The count left after this call is the total modulo 16; with 10 bytes buffered and 20
			// new ones it becomes 14.
			bufferCount = (ushort)((iPadIndex + cbSize) & 0xF);

			// In that example 20 >= 6, so 6 bytes complete the buffer, no further full block fits
			// (i = 6, 21 < 20 fails), and the last 14 bytes go to the start of buffer.
			if (cbSize >= 16 - iPadIndex) {
				BufferCopier.c(array, ibStart, buffer, iPadIndex, 16 - iPadIndex);
				ProcessBlock(buffer, 0);

				for (i = 16 - iPadIndex; i + 15 < cbSize; i += 16)
					ProcessBlock(array, ibStart + i);

				iPadIndex = 0x00;
			} else {
				i = 0;
			}

			BufferCopier.c(array, ibStart + i, buffer, iPadIndex, cbSize - i);
		}

		protected override byte[] HashFinal() {
			// bufferCount is 0 to 15, so 1 to 16 padding bytes are added, a full 16 when the input
			// already ends on a block boundary.
			int paddingLength = 16 - bufferCount;
			HashCore(Padding[paddingLength], 0x00, paddingLength);
			// After padding bufferCount is 0, so all 16 checksum bytes are copied into buffer
			// before ProcessBlock changes checksum.
			HashCore(checksum, 0x00, 0x10);
			HashValue = new byte[0x10];
			BufferCopier.c(state, 0x00, HashValue, 0x00, 0x10);
			FeedAuthOperation.InitializeHash(this, 57, 54);
			return HashValue;
		}

		// Mixes one 16-byte block into the state and updates the checksum
		private void ProcessBlock(byte[] block, int offset) {
			byte[] m = new byte[48];
			BufferCopier.c(state, 0x00, m, 0x00, 0x10);
			BufferCopier.c(block, offset, m, 0x10, 0x10);

			for (int i = 0; i < 16; i++)
				m[i + 32] = (byte)(state[i] ^ block[offset + i]);

			ushort j = 0;
			// 18 passes run over all 48 bytes, each byte XORed with the table entry for the
			// previous result; between passes the running value is offset by the pass number,
			// modulo 256.
			for (int i = 0; i < 18; i++) {
				for (int k = 0; k < 48; k++) {
					j = m[k] ^= (byte)SubstitutionTable[j];
				}

				j = (ushort)((j + i) & 0xFF);
			}

			BufferCopier.c(m, 0x00, state, 0x00, 0x10);

			// Each checksum byte is chained to the one before it, starting from the last byte of
			// the previous checksum.
			j = checksum[15];
			for (int i = 0; i < 16; i++) {
				checksum[i] ^= (byte)SubstitutionTable[block[offset + i] ^ j];
				j = checksum[i];
			}

			// Wipes the working copy before it is discarded.
			for (int i = 0; i < 48; i++)
				m[i] = 0x00;
		}
	}
}
