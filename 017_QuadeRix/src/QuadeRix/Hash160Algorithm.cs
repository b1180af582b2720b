/*
 * Computes a SHA-1 digest incrementally under the framework's HashAlgorithm. HashCore feeds input
 * through NetworkHelper.CopyBuffer into a 64-byte buffer and runs ProcessBlock each time the
 * buffer fills. ProcessBlock folds that block into the five chaining words in context.Words.
 * HashFinal then calls Pad once, which ends with one or two last blocks, and emits the words
 * big-endian. The length in bits is kept as two 32-bit halves: bitCount holds the low half and
 * context.Position the high half. Pad writes both into the final block, and the finalized flag
 * keeps HashFinal from padding twice.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix {
        /// <summary>
        /// Computes the 160-bit (20-byte) SHA1 (Secure Hash Algorithm) for a input byte array.
        /// </summary>
    internal sealed class Hash160Algorithm : System.Security.Cryptography.HashAlgorithm {
                /// <summary>
                /// Serves both as the digest length in bytes and, in ProcessBlock, as the 20-round
                /// length of each of the four stages. context.Words is also sized from it, though
                /// the hashing steps use only Words[0] to Words[4].
                /// </summary>
                private const int HashSize = 20;
                private int bufferLength;
                private byte[] buffer;
                /// <summary>
                /// Low 32 bits of the message length in bits. When it wraps, HashCore carries into
                /// context.Position, and Pad writes both halves as the last 8 bytes of the final
                /// block.
                /// </summary>
                private uint bitCount;
                private bool finalized;
                private LineReader3.BlockState context;
        
                public Hash160Algorithm() {
                        this.context = new LineReader3.BlockState();
                        this.context.Words = new uint[HashSize];
                        this.bufferLength = 0;
                        buffer = new byte[64];
            this.context.Position = 0;
                        this.bitCount = 0;
                        finalized = false;
                        this.context.Buffer = new uint[80];
                        HashSizeValue = 160;
                        // A new instance starts from the SHA-1 initial chaining values.
                        Initialize();
                }
        
                /// <summary>
                /// Builds a fresh instance and copies each piece of running state element by
                /// element into its own arrays. The copy can then continue hashing the same prefix
                /// without sharing buffers with this one.
                /// </summary>
                public object Clone() {
                        HashAlgorithm clone = new Hash160Algorithm();
                        for (int i = 0; i < HashSize; i++) ((Hash160Algorithm)clone).context.Words[i] = this.context.Words[i];
                        ((Hash160Algorithm)clone).bufferLength = this.bufferLength;
                        for (int i = 0; i < buffer.Length; i++) ((Hash160Algorithm)clone).buffer[i] = buffer[i];
                        ((Hash160Algorithm)clone).context.Position = this.context.Position;
                        ((Hash160Algorithm)clone).bitCount = this.bitCount;
                        ((Hash160Algorithm)clone).finalized = finalized;
                        for (int i = 0; i < this.context.Buffer.Length; i++) ((Hash160Algorithm)clone).context.Buffer[i] = this.context.Buffer[i];
                        return clone as Hash160Algorithm;
                }
                  

                /// <summary>
                /// Initializes this instance.
                /// </summary>
                public override void Initialize() {
                                // Resetting both length halves and the fill count before loading
                                // the starting words lets a reused instance begin a new message
                                // instead of extending the old one.
                                this.bitCount = 0;
                                this.context.Position = 0;
                                this.bufferLength = 0;
                                // The first starting word is written in decimal and the other four
                                // in hex. ProcessBlock adds each block's result onto these five.
                                this.context.Words[0] = 1732584193;
                                this.context.Words[1] = 0xefcdab89;
                                this.context.Words[2] = 0x98badcfe;
                                this.context.Words[3] = 0x10325476;
                                this.context.Words[4] = 0xc3d2e1f0;
                                finalized = false;
                }
        
                /// <summary>
                /// Finalizes the SHA1 hash computation of the data that the <see cref="M:System.Security.Cryptography.HashAlgorithm.TransformBlock(System.Byte[],System.Int32,System.Int32,System.Byte[],System.Int32)"></see> or <see cref="M:System.Security.Cryptography.HashAlgorithm.TransformFinalBlock(System.Byte[],System.Int32,System.Int32)"></see> method writes to its second byte array parameter.
                /// </summary>
                /// <returns>
                /// An array of bytes containing the SHA1 hash value computed by the <see cref="M:System.Security.Cryptography.HashAlgorithm.TransformBlock(System.Byte[],System.Int32,System.Int32,System.Byte[],System.Int32)"></see> or <see cref="M:System.Security.Cryptography.HashAlgorithm.TransformFinalBlock(System.Byte[],System.Int32,System.Int32)"></see> method.
                /// </returns>
                protected override byte[] HashFinal() {
                  // Padding runs once per message. A second HashFinal without Initialize skips it
                  // and returns the same bytes from the unchanged words.
                  if (finalized == false) {
                    Pad();
                    /* 清除所有缓冲区 */
                    for (int i = 0; i < 64; i++) buffer[i] = 0;
                    // The counters are zeroed only after Pad has written them into the last block.
                    // The chaining words stay, because the digest is read from them below.
                    this.bitCount = 0; this.context.Position = 0;
                        finalized = true;
                  }        
                        HashValue = new byte[HashSize];
                        // Splits the five words big-endian: byte i comes from Words[i >> 2]
                        // shifted right by 8 * (3 - i % 4). For i = 5 that is Words[1] >> 16, its
                        // second byte from the top.
                        for (int i = 0; i < HashValue.Length; i++) HashValue[i] = (byte) (this.context.Words[i >> 2] >> (8 * (3 - (i & 3))));
                        return (byte[])HashValue;
                }
        
                /// <summary>
                /// Routes data written to the object into the hash algorithm for computing the hash.
                /// </summary>
                /// <param name="data">The data.</param>
                /// <param name="start">The start.</param>
                /// <param name="length">The length.</param>
                protected override void HashCore(byte[] data, int start, int length) {
                        if (data == null) {
                                throw new ArgumentNullException("data");
                        }
                        // Input is taken in chunks that top up the buffer. One call can therefore
                        // process several full blocks and leave a partial block for the next call
                        // or for Pad.
                        while (length > 0) {
                                // The chunk size comes from MathHelper.ComputeMinimum, given the
                                // remaining length and the free space 64 - bufferLength.
                                // ProcessBlock below runs only when bufferLength lands exactly on
                                // 64.
                                int count = MathHelper.ComputeMinimum(length, 64 - this.bufferLength, 848, 854);
                                NetworkHelper.CopyBuffer(data, start, buffer, this.bufferLength, count);
                                start += count;
                                length -= count;
                                this.bufferLength += count;
                
                                // Adds the chunk's bits in 32-bit unsigned arithmetic, so a result
                                // below the old count means it wrapped. For example, bitCount
                                // 0xFFFFFFF8 plus one byte gives 0, and context.Position is
                                // incremented.
                                uint total = this.bitCount + Convert.ToUInt32(count * 8);
                                if (total < this.bitCount) {
                                        this.context.Position++;
                                        // If the high half also wraps to 0, the loop stops,
                                        // leaving bitCount unchanged and the remaining input
                                        // unhashed.
                                        if (this.context.Position == 0) break;
                                }
                
                                this.bitCount = total;
                                if (this.bufferLength == 64) ProcessBlock();
                        }
                }
        
                /// <summary>
                /// 开始更新变换数据块
                /// </summary>
                private void ProcessBlock() {
                        for (int i = 0; i < 16; i++) {
                                this.context.Buffer[i] = ((uint) this.buffer[i * 4] << 24) & 0xFF000000;
                                this.context.Buffer[i] |= ((uint) this.buffer[i * 4 + 1] << 16) & 0xFF0000;
                                this.context.Buffer[i] |= ((uint) this.buffer[i * 4 + 2] << 8) & 0xFF00;
                                this.context.Buffer[i] |= (uint)(this.buffer[i * 4 + 3] & 0xFF);
                        }
                        // Expands the 16 big-endian words to 80. Each new word is the XOR of the
                        // words 3, 8, 14 and 16 places back, rotated left by one bit.
                        for (int i = 16; i < 80; i++) {
          var mixed = this.context.Buffer[i-3] ^ this.context.Buffer[i-8] ^ this.context.Buffer[i-14] ^ this.context.Buffer[i-16];
          this.context.Buffer[i] = (mixed << 1) | (mixed >> (32-1));
                        }
                        uint stateA = this.context.Words[0];
                        uint stateB = this.context.Words[1];
                        uint stateC = this.context.Words[2];
                        uint stateD = this.context.Words[3];
                        uint stateE = this.context.Words[4];
                        // Rounds 0 to 19 use the choose function: bits of C where B is set and
                        // bits of D where it is clear, with the first constant.
                        for (int i = 0; i < HashSize; i++) {
                                uint temp = ((stateA << 5) | (stateA >> 27)) + ((stateB & stateC) | (~stateB & stateD)) + stateE
                                        + this.context.Buffer[i] + RoundConstants[0];
                                stateE = stateD;
                                stateD = stateC;
                                stateC = (stateB << 30) | (stateB >> 2);
                                stateB = stateA;
                                stateA = temp;
                        }
                        // Rounds 20 to 39 and 60 to 79 both use the XOR parity of B, C and D, and
                        // differ only in their constant.
                        for (int i = HashSize; i < 40; i++) {
          uint temp = ((stateA << 5) | (stateA >> 27)) + (stateB ^ stateC ^ stateD) + stateE
                                        + this.context.Buffer[i] + RoundConstants[1];
                                stateE = stateD;
                                stateD = stateC;
                                stateC = (stateB << 30) | (stateB >> 2);
                                stateB = stateA;
                                stateA = temp;
                        }
                        // Rounds 40 to 59 take, bit by bit, the value shared by at least two of B,
                        // C and D.
                        for (int i = 40; i < 60; i++) {
                                uint temp = ((stateA << 5) | (stateA >> 27)) + ((stateB & stateC) | (stateB & stateD) | (stateC & stateD)) + stateE + this.context.Buffer[i]
                                        + RoundConstants[2];
                                stateE = stateD;
                                stateD = stateC;
                                stateC = (stateB << 30) | (stateB >> 2);
                                stateB = stateA;
                                stateA = temp;
                        }
                        for (int i = 60; i < 80; i++) {
          uint temp = ((stateA << 5) | (stateA >> 27)) + (stateB ^ stateC ^ stateD) + stateE
                                        + this.context.Buffer[i] + RoundConstants[3];
                                stateE = stateD;
                                stateD = stateC;
                                stateC = (stateB << 30) | (stateB >> 2);
                                stateB = stateA;
                                stateA = temp;
                        }
                
                        // Adding onto the previous chaining words modulo 2^32 links this block to
                        // every earlier one.
                        this.context.Words[0] += stateA;
                        this.context.Words[1] += stateB;
                        this.context.Words[2] += stateC;
                        this.context.Words[3] += stateD;
                        this.context.Words[4] += stateE;
                
                        this.bufferLength = 0;
                }
        
                /// <summary>
                /// 进行最终运算.
                /// 结尾部分最后8字节为以bit计数的消息长度
                /// </summary>
                private void Pad() {
                        // The last 8 bytes hold the length, and the 0x80 marker needs one byte
                        // before them, so a tail over 55 bytes cannot fit both. With 60 bytes, the
                        // marker goes at 60, bytes 61 to 63 are zeroed and that block is
                        // processed. A second block of 56 zeros plus the length then follows.
                        if (this.bufferLength > 55) {
                                this.buffer[this.bufferLength++] = 0x80;
                                while (this.bufferLength < 64) { this.buffer[this.bufferLength++] = 0; }
                                ProcessBlock();
                                while (this.bufferLength < 56) { this.buffer[this.bufferLength++] = 0; }
              } else {
                                // At 55 bytes or fewer, everything fits in one block. At exactly
                                // 55, the marker lands on index 55 and no zeros are added.
                                this.buffer[this.bufferLength++] = 0x80;
                                while (this.bufferLength < 56) { this.buffer[this.bufferLength++] = 0; }
                        }
            // The length goes in big-endian: the high half from context.Position in bytes 56 to
            // 59, then bitCount in 60 to 63.
            this.buffer[56] = (byte) (this.context.Position >> 24);
            this.buffer[57] = (byte) (this.context.Position >> 16);
            this.buffer[58] = (byte) (this.context.Position >> 8);
            this.buffer[59] = (byte) this.context.Position;
            this.buffer[60] = (byte) (this.bitCount >> 24);
            this.buffer[61] = (byte) (this.bitCount >> 16);
            this.buffer[62] = (byte) (this.bitCount >> 8);
            this.buffer[63] = (byte) this.bitCount;
                        ProcessBlock();
                }

                private static uint[] RoundConstants = new uint[] {0x5A827999, 0x6ED9EBA1, 0x8F1BBCDC, 0xCA62C1D6};
  }
}
