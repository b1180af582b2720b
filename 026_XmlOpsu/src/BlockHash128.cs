/*
 * Computes a 128-bit digest over 16-byte blocks. HashCore buffers partial input and passes whole
 * blocks to TransformBlock, which mixes each block into a 16-byte state and a running 16-byte
 * checksum. HashFinal pads the tail from a static table, hashes the checksum as a final block, and
 * returns a copy of the state.
 */
using System;
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlOpsu {
    internal sealed class BlockHash128 : System.Security.Cryptography.HashAlgorithm {
        /// <summary>
        /// TransformBlock indexes this table with byte values, so it must hold at least 256
        /// entries.
        /// </summary>
        private static int[] substitution;
        private byte[] state = new byte[16];
        private byte[] checksum = new byte[16];
        private ushort bufferCount = 0;
        private byte[] buffer = new byte[16];
        /// <summary>
        /// Indexed by pad length from 1 to 16; entry n must hold at least n bytes.
        /// </summary>
        private static byte[][] paddings;

        public BlockHash128() {
            this.HashSizeValue = 128;
            DigestHelper.InitializeHash(this, 726, 646);
        }

        public override void Initialize() {
            for (int index = 0; index < 16; ++index) {
                this.state[index] = (byte)0;
                this.checksum[index] = (byte)0;
                this.buffer[index] = (byte)0;
            }
            this.bufferCount = (ushort)0;
        }

        protected override void HashCore(byte[] array, int offset, int count) {
            int offset1 = 0;
            ushort num1 = this.bufferCount;
            // Bytes left after this call, taken mod 16. Example: 10 buffered plus 30 new gives 40
            // & 15 = 8.
            this.bufferCount = (ushort)((uint)num1 + (uint)count & 15U);
            // Bytes still needed to fill the buffer. With 10 buffered, 6 are needed.
            int num2 = 16 - (int)num1;
            if (count >= num2) {
                CryptoProvider.CopyArray(array, offset, this.buffer, (int)num1, num2, 644, 743);
                this.TransformBlock(this.buffer, 0);
                offset1 = num2;
                // Whole 16-byte blocks are hashed straight from the input without going through
                // the buffer. In the 10 + 30 example, input bytes 6 to 21 form one block and 8
                // bytes remain.
                for (; offset1 + 15 < count; offset1 += 16)
                    this.TransformBlock(array, offset + offset1);
                num1 = (ushort)0;
            }
            // The tail goes to the buffer start if a block was just emptied, otherwise after the
            // bytes already buffered.
            Array.Copy(array, offset + offset1, this.buffer, (int)num1, count - offset1);
        }

        protected override byte[] HashFinal() {
            int index = (int)this.bufferCount;
            int padLength = 16 - index;
            // An empty tail gives a pad length of 16, so at least one padding byte is always
            // added.
            this.HashCore(BlockHash128.paddings[padLength], 0, padLength);
            // Padding leaves bufferCount at 0, so the 16-byte checksum goes through as exactly one
            // block.
            this.HashCore(this.checksum, 0, 16);
            this.HashValue = new byte[16];
            CryptoProvider.CopyArray(this.state, 0, this.HashValue, 0, 16, 749, 654);
            DigestHelper.InitializeHash(this, 697, 745);
            return this.HashValue;
        }

        private void TransformBlock(byte[] block, int offset) {
            // The 48-byte work area holds the state, then the block, then state XOR block.
            byte[] o = new byte[48];
            CryptoProvider.CopyArray(this.state, 0, o, 0, 16, 14, 109);
            CryptoProvider.CopyArray(block, offset, o, 16, 16, 169, 202);
            for (int index = 0; index < 16; ++index)
                o[index + 32] = (byte)((uint)this.state[index] ^ (uint)block[offset + index]);
            ushort num1 = 0;
            // Makes 18 passes over all 48 bytes. Each byte is XORed with the table entry chosen by
            // the previous result, and after each pass the chain value is increased by the pass
            // number mod 256.
            for (ushort index1 = 0; index1 < (ushort)18; ++index1) {
                for (ushort index2 = 0; index2 < (ushort)48; ++index2) {
                    o[index2] ^= (byte)BlockHash128.substitution[num1];
                    num1 = (ushort)(o[index2] & byte.MaxValue);
                }
                num1 = (ushort)((uint)num1 + (uint)index1 & (uint)byte.MaxValue);
            }
            CryptoProvider.CopyArray(o, 0, this.state, 0, 16, 898, 993);
            // The checksum chain starts from its last byte and feeds each updated byte into the
            // next lookup.
            num1 = (ushort)this.checksum[15];
            for (int index2 = 0; index2 < 16; ++index2) {
                this.checksum[index2] = (byte)((uint)this.checksum[index2] ^ (uint)(byte)BlockHash128.substitution[((int)block[offset + index2] ^ (int)num1) & (int)byte.MaxValue] & (uint)byte.MaxValue);
                num1 = (ushort)this.checksum[index2];
            }
            // Zeroes the scratch area so state and block bytes don't stay in it.
            for (int index2 = 0; index2 < 48; ++index2)
                o[index2] = (byte)0;
        }
    }
}
