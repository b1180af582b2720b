/*
 * Computes a SHA-512 digest incrementally under the framework's HashAlgorithm. HashCore copies
 * input byte by byte into the 128-byte context.Payload, with bufferLength as the fill position,
 * and calls ProcessBlock when it fills. ProcessBlock builds 80 schedule words and adds 80 rounds
 * onto the eight 64-bit words in state. HashFinal pads once through Pad and then emits
 * HashSizeValue / 8 bytes of state. This is how Hash384Algorithm reuses the class with its own
 * starting words and a 384-bit size. The bit length is kept in lowBitCount, with context.Size
 * counting its wraps, and overflowed stops input when that count wraps too.
 */
using System;

namespace QuadeRix {
        /// <summary>
        /// Computes the 512-bit SHA-512 hash for the input data.
        /// </summary>
    internal class Hash512Algorithm : System.Security.Cryptography.HashAlgorithm {
                /// <summary>
                /// Block size in bytes. Unlike in the SHA-256 class, the schedule and round loops
                /// here run to 80 instead.
                /// </summary>
                private const int BlockSize = 128;
                /// <summary>
                /// Eight 64-bit chaining words, protected so Hash384Algorithm's Initialize can
                /// overwrite them.
                /// </summary>
                protected ulong[] state;
                /// <summary>
                /// Number of bytes waiting in context.Payload. ProcessBlock resets it, so between
                /// calls it stays in 0 to 127.
                /// </summary>
                private int bufferLength;
                /// <summary>
                /// Low 64 bits of the message length in bits, which Pad writes to bytes 120 to 127
                /// of the last block.
                /// </summary>
                private ulong lowBitCount;
                /// <summary>
                /// Set when context.Size wraps; HashCore then ignores further input.
                /// </summary>
                private bool overflowed;
                private MelmeTro.DatabaseOps.TestConnection.ConnectionState2 context;
                /// <summary>
                /// Initializes a new instance of the <see cref="T:QuadeRix.Hash512Algorithm"/> class.
                /// </summary>
                public Hash512Algorithm() {
                        // state is allocated before Initialize is called below, since
                        // Hash384Algorithm's override writes into it from this constructor.
                        this.state = new ulong[8];
                        this.bufferLength = 0;
                        this.context.Payload = new byte[BlockSize];
                        this.context.Size = 0;
                        this.lowBitCount = 0;
                        this.context.IsValid = false;
                        overflowed = false;
                        HashSizeValue = 512;
                        // The framework initializes only after a hash is done: the first one starts
                        // from the initial hash values set here.
                        Initialize();
                }
        
                /// <summary>
                /// Copies into the target's existing arrays element by element, so the target must
                /// be freshly constructed. Hash384Algorithm.Clone uses it on its own instances.
                /// </summary>
                protected void CopyStateTo(Hash512Algorithm target) {
                        for (int i = 0; i < this.state.Length; i++) target.state[i] = this.state[i];
                        target.bufferLength = this.bufferLength;
                        for (int i = 0; i < this.context.Payload.Length; i++) target.context.Payload[i] = this.context.Payload[i];
                        target.context.Size = this.context.Size;
                        target.lowBitCount = lowBitCount;
                        target.context.IsValid = this.context.IsValid;
                        target.overflowed = overflowed;
                }

                /// <summary>
                /// Creates a copy of this instance with the same state.
                /// </summary>
                /// <returns>The <see cref="T:System.Object"/>.</returns>
                public virtual Object Clone() {
                        Object copy = new Hash512Algorithm();
                        this.CopyStateTo(copy as Hash512Algorithm);
                        return copy as Hash512Algorithm;
                }
        
                /// <summary>
                /// Initializes the instance of the <see cref="T:QuadeRix.Hash512Algorithm"/> class.
                /// </summary>
                public override void Initialize() {
                        // Zeroing the fill count and both length parts lets a reused instance
                        // start a new message. Clearing context.IsValid makes the next HashFinal
                        // pad again.
                        this.lowBitCount = 0;
                        this.context.Size = 0;
                        this.bufferLength = 0;
                        this.state[0] = 0x6a09e667f3bcc908;
                        this.state[1] = 0xbb67ae8584caa73b;
                        this.state[2] = 0x3c6ef372fe94f82b;
                        this.state[3] = 0xa54ff53a5f1d36f1;
                        this.state[4] = 0x510e527fade682d1;
                        this.state[5] = 0x9b05688c2b3e6c1f;
                        this.state[6] = 0x1f83d9abfb41bd6b;
                        this.state[7] = 0x5be0cd19137e2179;
                        this.context.IsValid = false;
                        overflowed = false;
                }


                /// <summary>
                /// 64位循环右移
                /// </summary>
                /// <param name="value"></param>
                /// <param name="bits"></param>
                /// <returns></returns>
                private ulong RotateRight(ulong value, int bits) {
                        // Rotation amounts here range from 1 to 61; the bits shifted off the
                        // bottom return at the top.
                        return value >> bits | value << (64 - bits);
                }

                /// <summary>
                /// HA最终计算.
                /// </summary>
                /// <returns></returns>
                protected override byte[]  HashFinal() {
                        // context.IsValid serves as the finalized flag: padding runs once, and
                        // later calls re-read state until Initialize.
                        if (this.context.IsValid == false) {
                                this.Pad();
                                // The block and both length counts are zeroed only after Pad has
                                // written the length into the last block.
                                for (int i = 0; i < this.context.Payload.Length; i++) this.context.Payload[i] = 0;
                                this.lowBitCount = 0;
                                this.context.Size = 0;
                                this.context.IsValid = true;
                        }
                        // This is 64 bytes here and 48 for Hash384Algorithm, which therefore emits
                        // only the first six words.
                        HashValue = new byte[HashSizeValue / 8];
                        // Big-endian: byte i is state[i >> 3] shifted right by 8 * (7 - i % 8).
                        // For example, i = 9 gives state[1] >> 48, that word's second byte from
                        // the top.
                        for(int i=0; i<HashValue.Length;i++) HashValue[i] = (byte)(state[i >> 3] >> ((7 - (i & 7)) << 3));
                        return HashValue as byte[];
                }
                
                /// <summary>
                /// Routes data written to the object into the hash algorithm for computing the hash.
                /// </summary>
                /// <param name="data">The data.</param>
                /// <param name="offset">The offset.</param>
                /// <param name="count">The count.</param>
                protected override void HashCore(byte[] data, int offset, int count) {
                        if (data == null) {
                                throw new ArgumentNullException("data");
                        }
                        // Works one byte at a time, so any offset and count are handled alike; the
                        // loop ends early once overflowed is set.
                        while (count > 0 && !overflowed) {
                                count--;
                                this.context.Payload[this.bufferLength++] = data[offset++];
                                // Adds 8 bits per byte. lowBitCount wraps to 0 only after 2^64
                                // bits, which increments context.Size; a wrap of that sets
                                // overflowed.
                                this.lowBitCount += 8;
                                if (this.lowBitCount == 0) {
                                        if (++this.context.Size == 0) overflowed = true;
                                }
                                // Processing at exactly BlockSize, with ProcessBlock resetting
                                // bufferLength, keeps the write index above inside 0 to 127.
                                if (this.bufferLength == BlockSize) ProcessBlock();
                        }
                }

                /// <summary>
                /// 开始更新变换数据块
                /// </summary>
                private void ProcessBlock() {
                        ulong[] schedule = new ulong[80];
                        // The first 16 words are the block read big-endian, eight bytes each; the
                        // masks keep each shifted byte in its own lane.
                        for (int i = 0; i < 16; i++) {
                                schedule[i] = ((ulong) this.context.Payload[i * 8] << 56) & 0xFF00000000000000;
                                schedule[i] |= ((ulong) this.context.Payload[i * 8 + 1] << 48) & 0x00FF000000000000;
                                schedule[i] |= ((ulong) this.context.Payload[i * 8 + 2] << 40) & 0x0000FF0000000000;
                                schedule[i] |= ((ulong) this.context.Payload[i * 8 + 3] << 32) & 0x000000FF00000000;
                                schedule[i] |= ((ulong) this.context.Payload[i * 8 + 4] << 24) & 0x00000000FF000000;
                                schedule[i] |= ((ulong) this.context.Payload[i * 8 + 5] << 16) & 0x0000000000FF0000;
                                schedule[i] |= ((ulong) this.context.Payload[i * 8 + 6] << 8) & 0x000000000000FF00;
                                schedule[i] |= (ulong)(this.context.Payload[i * 8 + 7] & 0xFF);
                        }
                        // Each remaining word mixes the words 16, 15, 7 and 2 places back. s0 uses
                        // rotations 1 and 8 with shift 7, and s1 uses rotations 19 and 61 with
                        // shift 6. Because >> binds tighter than ^, each shift is applied before
                        // the XOR.
                        for (int i = 16; i < 80; i++) {
                                ulong word15=schedule[i-15];
                                ulong word2=schedule[i-2];
                                ulong s0 = this.RotateRight(word15, 1) ^ this.RotateRight(word15, 8) ^ schedule[i-15] >> 7;
                                ulong s1 = this.RotateRight(word2, 19) ^ this.RotateRight(word2, 61) ^ schedule[i-2] >> 6;
                                schedule[i] = schedule[i-16] + s0 + schedule[i-7] + s1;
                        }
                
                        ulong stateA = this.state[0];
                        ulong stateB = this.state[1];
                        ulong stateC = this.state[2];
                        ulong stateD = this.state[3];
                        ulong stateE = this.state[4];
                        ulong stateF = this.state[5];
                        ulong stateG = this.state[6];
                        ulong stateH = this.state[7];
                
                        for (int i = 0; i < 80; i++) {
                                // sum0 rotates A by 28, 34 and 39, and sum1 rotates E by 14, 18
                                // and 41. Since & binds above ^, majority gives the bit shared by
                                // two of A, B and C. choice takes F's bits where E is set and G's
                                // where it is clear.
                                ulong sum0 = this.RotateRight(stateA, 28) ^ this.RotateRight(stateA, 34) ^ this.RotateRight(stateA, 39);
                                ulong majority = stateA & stateB ^ stateA & stateC ^ stateB & stateC;
                                ulong temp2 = sum0 + majority;
                                ulong sum1 = this.RotateRight(stateE, 14) ^ this.RotateRight(stateE, 18) ^ this.RotateRight(stateE, 41);
                                ulong choice = stateE & stateF ^ ~stateE & stateG;
                                // Round i uses constant i and schedule word i, so RoundConstants
                                // must hold at least 80 entries.
                                ulong temp1 = stateH + sum1 + choice + RoundConstants[i] + schedule[i];
                                stateH = stateG;
                                stateG = stateF;
                                stateF = stateE;
                                stateE = stateD + temp1;
                                stateD = stateC;
                                stateC = stateB;
                                stateB = stateA;
                                stateA = temp1 + temp2;
                        }
                
                        // The block result is added onto the chaining words modulo 2^64.
                        this.state[0] += stateA;
                        this.state[1] += stateB;
                        this.state[2] += stateC;
                        this.state[3] += stateD;
                        this.state[4] += stateE;
                        this.state[5] += stateF;
                        this.state[6] += stateG;
                        this.state[7] += stateH;
                        // Resetting this means the next byte from HashCore or Pad lands at index
                        // 0.
                        this.bufferLength = 0;
                }
        
                /// <summary>
                /// 进行最终运算.
                ///  结尾部分最后16字节为以bit计数的消息长度
                /// </summary>
                private void Pad() {
                        // The 16-byte length fills 112 to 127, and the 0x80 marker needs a byte
                        // before it, so more than 111 buffered bytes need an extra block. At 120
                        // bytes, the marker goes at 120, bytes 121 to 127 are zeroed and that
                        // block is processed. A second block of 112 zeros plus the length follows.
                        // At exactly 111, the marker lands on 111 and everything fits.
                        if (this.bufferLength > 111) {
                                this.context.Payload[this.bufferLength++] = 0x80;
                                while (this.bufferLength < BlockSize) this.context.Payload[this.bufferLength++] = 0;
                                ProcessBlock();
                                while (this.bufferLength < 112) this.context.Payload[this.bufferLength++] = 0;
                        } else {
                                this.context.Payload[this.bufferLength++] = 0x80;
                                while (this.bufferLength < 112) this.context.Payload[this.bufferLength++] = 0;
                        }
                        // The length in bits goes in big-endian: context.Size as the high eight
                        // bytes 112 to 119, and lowBitCount as the low eight, 120 to 127.
                        this.context.Payload[112] = (byte) (this.context.Size >> 56);
                        this.context.Payload[113] = (byte) (this.context.Size >> 48);
                        this.context.Payload[114] = (byte) (this.context.Size >> 40);
                        this.context.Payload[115] = (byte) (this.context.Size >> 32);
                        this.context.Payload[116] = (byte) (this.context.Size >> 24);
                        this.context.Payload[117] = (byte) (this.context.Size >> 16);
                        this.context.Payload[118] = (byte) (this.context.Size >> 8);
                        this.context.Payload[119] = (byte) this.context.Size;
                        this.context.Payload[120] = (byte) (this.lowBitCount >> 56);
                        this.context.Payload[121] = (byte) (this.lowBitCount >> 48);
                        this.context.Payload[122] = (byte) (this.lowBitCount >> 40);
                        this.context.Payload[123] = (byte) (this.lowBitCount >> 32);
                        this.context.Payload[124] = (byte) (this.lowBitCount >> 24);
                        this.context.Payload[125] = (byte) (this.lowBitCount >> 16);
                        this.context.Payload[126] = (byte) (this.lowBitCount >> 8);
            this.context.Payload[127] = (byte) this.lowBitCount;
                        ProcessBlock();
                }

                /// SHA512运算常量
                public static ulong[] RoundConstants = new ulong[] {0x428a2f98d728ae22, 0x7137449123ef65cd, 0xb5c0fbcfec4d3b2f,
                        0xe9b5dba58189dbbc, 0x3956c25bf348b538, 0x59f111f1b605d019, 0x923f82a4af194f9b,
                        0xab1c5ed5da6d8118, 0xd807aa98a3030242, 0x12835b0145706fbe, 0x243185be4ee4b28c,
                        0x550c7dc3d5ffb4e2, 0x72be5d74f27b896f, 0x80deb1fe3b1696b1, 0x9bdc06a725c71235,
                        0xc19bf174cf692694, 0xe49b69c19ef14ad2, 0xefbe4786384f25e3, 0x0fc19dc68b8cd5b5,
                        0x240ca1cc77ac9c65, 0x2de92c6f592b0275, 0x4a7484aa6ea6e483, 0x5cb0a9dcbd41fbd4,
                        0x76f988da831153b5, 0x983e5152ee66dfab, 0xa831c66d2db43210, 0xb00327c898fb213f,
                        0xbf597fc7beef0ee4, 0xc6e00bf33da88fc2, 0xd5a79147930aa725, 0x06ca6351e003826f,
                        0x142929670a0e6e70, 0x27b70a8546d22ffc, 0x2e1b21385c26c926, 0x4d2c6dfc5ac42aed,
                        0x53380d139d95b3df, 0x650a73548baf63de, 0x766a0abb3c77b2a8, 0x81c2c92e47edaee6,
                        0x92722c851482353b, 0xa2bfe8a14cf10364, 0xa81a664bbc423001, 0xc24b8b70d0f89791,
                        0xc76c51a30654be30, 0xd192e819d6ef5218, 0xd69906245565a910, 0xf40e35855771202a,
                        0x106aa07032bbd1b8, 0x19a4c116b8d2d0c8, 0x1e376c085141ab53, 0x2748774cdf8eeb99,
                        0x34b0bcb5e19b48a8, 0x391c0cb3c5c95a63, 0x4ed8aa4ae3418acb, 0x5b9cca4f7763e373,
                        0x682e6ff3d6b2b8a3, 0x748f82ee5defb2fc, 0x78a5636f43172f60, 0x84c87814a1f0ab72,
                        0x8cc702081a6439ec, 0x90befffa23631e28, 0xa4506cebde82bde9, 0xbef9a3f7b2c67915,
                        0xc67178f2e372532b, 0xca273eceea26619c, 0xd186b8c721c0c207, 0xeada7dd6cde0eb1e,
                        0xf57d4f7fee6ed178, 0x06f067aa72176fba, 0x0a637dc5a2c898a6, 0x113f9804bef90dae,
                        0x1b710b35131c471b, 0x28db77f523047d84, 0x32caab7b40c72493, 0x3c9ebe0a15c9bebc,
                        0x431d67c49c100d4c, 0x4cc5d4becb3e42b6, 0x597f299cfc657e2a, 0x5fcb6fab3ad6faec,
                        0x6c44198c4a475817};
        }
}
