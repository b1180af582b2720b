/*
 * Computes a SHA-256 digest incrementally under the framework's HashAlgorithm. HashCore copies
 * input one byte at a time into context.y at index context.H and calls ProcessBlock when 64 bytes
 * are there. ProcessBlock expands the block to 64 schedule words and adds 64 rounds onto the eight
 * words in state. HashFinal pads once through Pad and emits the first HashSizeValue / 8 bytes of
 * state. This lets Hash224Algorithm reuse all of it with its own starting words and a 224-bit
 * size. The bit length is counted in context.d, with context.Q counting its wraps, and context.B
 * stops input once that count wraps too.
 */
using System;

namespace QuadeRix {
        /// <summary>
        /// Computes the 256-bit SHA-256 hash for the input data.
        /// </summary>
        internal class Hash256Algorithm : System.Security.Cryptography.HashAlgorithm {

                /// <summary>
                /// Block length in bytes, also reused as the schedule length and round count in
                /// ProcessBlock, since SHA-256 has 64 of each.
                /// </summary>
                private const int BlockSize = 64;
                /// <summary>
                /// Eight 32-bit chaining words, protected so Hash224Algorithm's Initialize can load
                /// its own starting values.
                /// </summary>
                protected uint[] state;
                private bool finalized;
                private MelmeTro.help.mft.pg_serverwinservice_rst.HashContext context;
        
                public Hash256Algorithm() {
                        this.context = new MelmeTro.help.mft.pg_serverwinservice_rst.HashContext();
                        // state must exist before the Initialize call below, because a derived
                        // override such as Hash224Algorithm's writes into it from this
                        // constructor.
                        this.state = new uint[8];
                        this.context.H = 0;
                        this.context.y = new byte[BlockSize];
                        this.context.Q = 0;
                        this.context.d = 0;
                        finalized = false;
                        this.context.B = false;
                        HashSizeValue = 256;
                        // The framework initializes only after a hash is done: the first one starts
                        // from the initial hash values set here.
                        Initialize();
                }
        
                /// <summary>
                /// Copies element by element into the target's existing arrays, so the target must
                /// already be constructed. It is protected so Hash224Algorithm.Clone can fill an
                /// instance of its own type.
                /// </summary>
                protected void CopyStateTo(Hash256Algorithm target) {
                        for (int i = 0; i < this.state.Length; i++) target.state[i] = this.state[i];
                        target.context.H = this.context.H;
                        for (int i = 0; i < this.context.y.Length; i++) target.context.y[i] = this.context.y[i];
                        target.context.Q = this.context.Q;
                        target.context.d = this.context.d;
                        target.finalized = finalized;
                        target.context.B = this.context.B;
                }
        
                /// <summary>
                /// Creates a copy of this instance with the same state.
                /// </summary>
                /// <returns>The <see cref="T:System.Object"/>.</returns>
                public virtual Object Clone() {
                        Object copy = new Hash256Algorithm();
                        CopyStateTo(copy as Hash256Algorithm);
                        return copy as Hash256Algorithm;
                }
                                
                /// <summary>
                /// Initializes the instance of the <see cref="T:System.Security.Cryptography.SHA256"/> class.
                /// </summary>
                public override void Initialize() {
                        // Zeroing the fill position and both length counts lets a reused instance
                        // start a new message. Clearing finalized lets the next HashFinal pad
                        // again.
                        this.context.d = 0;
                        this.context.Q = 0;
                        this.context.H = 0;
                        this.state[0] = 0x6a09e667;
                        this.state[1] = 0xbb67ae85;
                        this.state[2] = 0x3c6ef372;
                        this.state[3] = 0xa54ff53a;
                        this.state[4] = 0x510e527f;
                        this.state[5] = 0x9b05688c;
                        this.state[6] = 0x1f83d9ab;
                        this.state[7] = 0x5be0cd19;
                        finalized = false;
                        this.context.B = false;
                }



                /// <summary>
                /// 32位循环右移
                /// </summary>
                /// <param name="value"></param>
                /// <param name="bits"></param>
                /// <returns></returns>
                private uint RotateRight(uint value, int bits) {
                        // Called with bit counts from 2 to 25. The left shift by 32 - bits moves
                        // the bits shifted off the bottom back to the top.
                        return value >> bits | value << (32 - bits);
                }
        
                /// <summary>
                /// HA最终计算.
                /// </summary>
                /// <returns></returns>
                protected override byte[]  HashFinal() {
                        // Padding happens once; until Initialize, further calls re-read the
                        // unchanged state.
                        if (finalized == false) {
                                Pad();
                                for (int i = 0; i < this.context.y.Length; i++) this.context.y[i] = 0;
                                this.context.d = 0;
                                this.context.Q = 0;
                                finalized = true;
                        }
                        // This is 32 bytes here and 28 for Hash224Algorithm, which therefore emits
                        // only the first seven words.
                        HashValue = new byte[HashSizeValue / 8];
                        // Big-endian: byte i is state[i >> 2] shifted right by 8 * (3 - i % 4).
                        // For example, i = 6 gives state[1] >> 8.
                        for(int i=0; i<HashValue.Length;i++) HashValue[i] = (byte)(this.state[i >> 2] >> ((3 - (i & 3)) << 3));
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
                        while (count > 0 && !this.context.B) {
                                count--;
                                this.context.y[this.context.H++] = data[offset++];
                                // Adds 8 bits per byte. After 2^32 bits context.d wraps to 0 and
                                // context.Q is incremented; if that also wraps, context.B is set
                                // and the loop ends.
                                this.context.d += 8;
                                if (this.context.d == 0) {
                                        if (++this.context.Q == 0) {
                                                this.context.B = true;
                                        }
                                }
                                // Processing the block as soon as it fills, with ProcessBlock
                                // resetting context.H to 0, keeps the write index above within 0
                                // to 63.
                                if (this.context.H == BlockSize) ProcessBlock();
                        }
                }
        
                private void ProcessBlock() {
                        uint[] schedule = new uint[BlockSize];
                        // The first 16 schedule words are the block read big-endian, four bytes
                        // each.
                        for (int i = 0; i < 16; i++) {
                                schedule[i] = ((uint) this.context.y[i * 4] << 24) & 0xFF000000;
                                schedule[i] |= ((uint) this.context.y[i * 4 + 1] << 16) & 0xFF0000;
                                schedule[i] |= ((uint) this.context.y[i * 4 + 2] << 8) & 0xFF00;
                                schedule[i] |= (uint)this.context.y[i * 4 + 3] & 0xFF;
                        }
            // Each later word mixes the words 16, 15, 7 and 2 places back. s0 uses rotations 7 and
            // 18 with shift 3, and s1 uses rotations 17 and 19 with shift 10.
            for (int i = 16, end=BlockSize; i < end; i++) {
                uint word15=schedule[i-15];
                uint word2=schedule[i-2];
                                uint s0 = RotateRight(word15, 7) ^ RotateRight(word15, 18) ^ (word15 >> 3);
                                uint s1 = RotateRight(word2, 17) ^ RotateRight(word2, 19) ^ (word2 >> 10);
                                schedule[i] = schedule[i-16] + s0 + schedule[i-7] + s1;
                        }
                
                        uint stateA = this.state[0];
                        uint stateB = this.state[1];
                        uint stateC = this.state[2];
                        uint stateD = this.state[3];
                        uint stateE = this.state[4];
                        uint stateF = this.state[5];
                        uint stateG = this.state[6];
                        uint stateH = this.state[7];
                
                        for (int i = 0; i < BlockSize; i++) {
                                uint sum0 = RotateRight(stateA, 2) ^ RotateRight(stateA, 13) ^ RotateRight(stateA, 22);
                                // & binds tighter than ^ in C#, so this is the bitwise majority of
                                // A, B and C. choice below takes F's bits where E is set and G's
                                // where it is clear.
                                uint majority = stateA & stateB ^ ((stateA & stateC) ^ (stateB & stateC));
                                uint temp2 = sum0 + majority;
                                uint sum1 = RotateRight(stateE, 6) ^ RotateRight(stateE, 11) ^ RotateRight(stateE, 25);
                                uint choice = (stateE & stateF) ^ (~stateE & stateG);
                                // Round i uses constant i and schedule word i, with BlockSize as
                                // the round count.
                                uint temp1 = stateH + sum1 + choice + RoundConstants[i] + schedule[i];
                                stateH = stateG;
                                stateG = stateF;
                                stateF = stateE;
                                stateE = stateD + temp1;
                                stateD = stateC;
                                stateC = stateB;
                                stateB = stateA;
                                stateA = temp1 + temp2;
                        }
                
                        // The block result is added onto the chaining words modulo 2^32.
                        this.state[0] += stateA;
                        this.state[1] += stateB;
                        this.state[2] += stateC;
                        this.state[3] += stateD;
                        this.state[4] += stateE;
                        this.state[5] += stateF;
                        this.state[6] += stateG;
                        this.state[7] += stateH;
                        this.context.H = 0;
                }
        
                /// <summary>
                /// 进行最终运算.
                /// 结尾部分最后8字节为以bit计数的消息长度
                /// </summary>
                private void Pad() {
                        // The 8-byte length sits at 56 to 63, and the 0x80 marker needs a byte
                        // before it, so more than 55 buffered bytes spill into an extra block. At
                        // 58 bytes, the marker goes at 58, bytes 59 to 63 are zeroed and the block
                        // is processed. A block of 56 zeros plus the length then follows.
                        if (this.context.H > 55) {
                                this.context.y[this.context.H++] = 0x80;
                                while (this.context.H < BlockSize) { this.context.y[this.context.H++] = 0; }
                                ProcessBlock();
                                while (this.context.H < 56) { this.context.y[this.context.H++] = 0; }
                        } else {
                                this.context.y[this.context.H++] = 0x80;
                                while (this.context.H < 56) { this.context.y[this.context.H++] = 0; }
                        }
            // The length in bits goes in big-endian: context.Q in bytes 56 to 59 and context.d in
            // 60 to 63.
            this.context.y[56] = (byte) (this.context.Q >> 24);
            this.context.y[57] = (byte) (this.context.Q >> 16);
            this.context.y[58] = (byte) (this.context.Q >> 8);
            this.context.y[59] = (byte) (this.context.Q);
            this.context.y[60] = (byte) (this.context.d >> 24);
            this.context.y[61] = (byte) (this.context.d >> 16);
            this.context.y[62] = (byte) (this.context.d >> 8);
            this.context.y[63] = (byte) (this.context.d);
            ProcessBlock();
                }
        
                /// 哈希运算常量
                public static uint[] RoundConstants = new uint[]{0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b,
                        0x59f111f1, 0x923f82a4, 0xab1c5ed5, 0xd807aa98, 0x12835b01, 0x243185be,
                        0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174, 0xe49b69c1,
                        0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc,
                        0x76f988da, 0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3,
                        0xd5a79147, 0x06ca6351, 0x14292967, 0x27b70a85, 0x2e1b2138, 0x4d2c6dfc,
                        0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85, 0xa2bfe8a1,
                        0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585,
                        0x106aa070, 0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3,
                        0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3, 0x748f82ee, 0x78a5636f, 0x84c87814,
                        0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2};

    }
}
