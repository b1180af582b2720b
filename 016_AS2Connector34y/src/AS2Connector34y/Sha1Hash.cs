/*
 * Computes a SHA-1 digest. HashCore stages input into a 64-byte buffer and keeps the message
 * length in bits across two 32-bit words. Transform compresses each full block into five chaining
 * words. HashFinal pads once through Finish and writes those words out big-endian as 20 bytes. The
 * constructor shown sets no starting chaining words; Initialize loads them, so results are only
 * correct once it has run. Clone produces an independent copy that can keep hashing from the same
 * point.
 */
using System;
using System.Security.Cryptography;
using MelmeTro.As2connectorOps;

namespace AS2Connector34y
{
    internal sealed class Sha1Hash : HashAlgorithm
    {
        public Sha1Hash()
        {
            // Only entries 0 to 4 are used by Initialize, Transform and HashFinal; HashFinal reads
            // index i >> 2 for i below 20, so never above 4. Clone copies all 20.
            this.hashState = new uint[20];
            this.context.Rounds = 0;
            // Staging block filled from offset Rounds, which stays below 64 between calls because
            // reaching 64 triggers Transform, and Transform resets it.
            this.context.Buffer = new byte[64];
            // StateB holds the low and StateA the high 32 bits of the message length in bits,
            // which Finish writes into the last block.
            this.context.StateA = 0u;
            this.context.StateB = 0u;
            this.done = false;
            // Scratch message schedule, rewritten by every Transform.
            this.context.Words = new uint[80];
            this.HashSizeValue = 160;
            try
            {
                CryptoContext.ResetHash<HashAlgorithm>(this, 274, 301);
            }
            catch (Exception)
            {
            }
        }

        public object Clone()
        {
            // The fresh instance has its own arrays, which the loops below fill element by
            // element, so the two hashers share no buffers afterwards.
            Sha1Hash copy = new Sha1Hash();
            for (int i = 0; i < 20; i++)
            {
                copy.hashState[i] = this.hashState[i];
            }
            copy.context.Rounds = this.context.Rounds;
            for (int i = 0; i < this.context.Buffer.Length; i++)
            {
                copy.context.Buffer[i] = this.context.Buffer[i];
            }
            copy.context.StateA = this.context.StateA;
            copy.context.StateB = this.context.StateB;
            copy.done = this.done;
            for (int i = 0; i < this.context.Words.Length; i++)
            {
                copy.context.Words[i] = this.context.Words[i];
            }
            return copy;
        }

        public override void Initialize()
        {
            // Only the fill level and bit count are reset. Stale buffer bytes never reach a
            // Transform, because HashCore and Finish overwrite every position before a block is
            // compressed.
            this.context.StateB = 0u;
            this.context.StateA = 0u;
            this.context.Rounds = 0;
            this.hashState[0] = 1732584193u;
            this.hashState[1] = 4023233417u;
            this.hashState[2] = 2562383102u;
            this.hashState[3] = 271733878u;
            this.hashState[4] = 3285377520u;
            // Clearing done makes the next HashFinal pad again instead of reusing the previous
            // digest.
            this.done = false;
        }

        protected override byte[] HashFinal()
        {
            // Padding runs once. A second HashFinal without Initialize goes straight to reading
            // the unchanged chaining words and returns the same digest.
            if (!this.done)
            {
                Finish();
                // The buffer and length counters are wiped after the last block, but hashState is
                // kept because the digest is read from it below.
                for (int i = 0; i < 64; i++)
                {
                    this.context.Buffer[i] = 0;
                }
                this.context.StateB = 0u;
                this.context.StateA = 0u;
                this.done = true;
            }
            this.HashValue = new byte[20];
            for (int i = 0; i < 20; i++)
            {
                // Byte i comes from word i >> 2 shifted right by 8 * (3 - (i & 3)). For i = 5 that
                // is word 1 shifted by 16, its second-highest byte.
                this.HashValue[i] = (byte)(this.hashState[i >> 2] >> 8 * (3 - (i & 3)));
            }
            return this.HashValue;
        }

        protected override void HashCore(byte[] data, int ibStart, int cbSize)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            while (cbSize > 0)
            {
                // Each pass copies a chunk of the input into the buffer at offset Rounds, using
                // the length MinOf returns, then advances ibStart, cbSize and Rounds by that same
                // length.
                int length = CheckLicense.MinOf(cbSize, 64 - this.context.Rounds, '\u016E', 346);
                NetworkHelper.CopyBytes(data, ibStart, this.context.Buffer, this.context.Rounds, length);
                ibStart += length;
                cbSize -= length;
                this.context.Rounds += length;
                // A sum below the old StateB means the low word wrapped, so StateA takes the
                // carry. Example: StateB = 0xFFFFFFF8 plus one byte (8 bits) gives 0, so StateA
                // rises by 1.
                uint total = this.context.StateB + (uint)(length * 8);
                if (total < this.context.StateB)
                {
                    this.context.StateA += 1u;
                    // If the high word wraps as well, the method returns at once, leaving the rest
                    // of this call's input unhashed and StateB not updated for this chunk.
                    if (this.context.StateA == 0u)
                    {
                        return;
                    }
                }
                this.context.StateB = total;
                // A full block is compressed immediately, and Transform sets Rounds back to 0.
                if (this.context.Rounds == 64)
                {
                    Transform();
                }
            }
        }

        private void Transform()
        {
            // Loads 16 big-endian words. The first shift is done in int, so a byte of 0x80 or more
            // turns negative; the long mask clears the sign-extended bits before the cast.
            for (int i = 0; i < 16; i++)
            {
                this.context.Words[i] = (uint)(this.context.Buffer[i * 4] << 24 & 4278190080L);
                this.context.Words[i] |= (uint)this.context.Buffer[i * 4 + 1] << 16 & 16711680u;
                this.context.Words[i] |= (uint)this.context.Buffer[i * 4 + 2] << 8 & 65280u;
                this.context.Words[i] |= (uint)this.context.Buffer[i * 4 + 3] & 255u;
            }
            // Each further word is the XOR of the words 3, 8, 14 and 16 places back, rotated left
            // by one bit.
            for (int i = 16; i < 80; i++)
            {
                uint mixed = this.context.Words[i - 3] ^ this.context.Words[i - 8] ^ this.context.Words[i - 14] ^ this.context.Words[i - 16];
                this.context.Words[i] = mixed << 1 | mixed >> 31;
            }
            uint workA = this.hashState[0];
            uint workB = this.hashState[1];
            uint workC = this.hashState[2];
            uint workD = this.hashState[3];
            uint workE = this.hashState[4];
            uint temp;
            // Rounds 0-19 use the choose function, where bits of workB pick between workC and
            // workD. Every round rotates workA left 5 and adds the function, workE, the schedule
            // word and the stage constant. It then shifts the variables down, putting workB
            // rotated left 30 into workC.
            for (int i = 0; i < 20; i++)
            {
                temp = (workA << 5 | workA >> 27) + (workB & workC | ~workB & workD) + workE + this.context.Words[i] + RoundConstants[0];
                workE = workD;
                workD = workC;
                workC = workB << 30 | workB >> 2;
                workB = workA;
                workA = temp;
            }
            // Rounds 20-39, like rounds 60-79, use the XOR of workB, workC and workD.
            for (int i = 20; i < 40; i++)
            {
                temp = (workA << 5 | workA >> 27) + (workB ^ workC ^ workD) + workE + this.context.Words[i] + RoundConstants[1];
                workE = workD;
                workD = workC;
                workC = workB << 30 | workB >> 2;
                workB = workA;
                workA = temp;
            }
            // Majority: a bit is set where at least two of workB, workC and workD have it set.
            for (int i = 40; i < 60; i++)
            {
                temp = (workA << 5 | workA >> 27) + (workB & workC | workB & workD | workC & workD) + workE + this.context.Words[i] + RoundConstants[2];
                workE = workD;
                workD = workC;
                workC = workB << 30 | workB >> 2;
                workB = workA;
                workA = temp;
            }
            for (int i = 60; i < 80; i++)
            {
                temp = (workA << 5 | workA >> 27) + (workB ^ workC ^ workD) + workE + this.context.Words[i] + RoundConstants[3];
                workE = workD;
                workD = workC;
                workC = workB << 30 | workB >> 2;
                workB = workA;
                workA = temp;
            }
            // Adding back with uint wrap-around carries the state from one block into the next.
            this.hashState[0] += workA;
            this.hashState[1] += workB;
            this.hashState[2] += workC;
            this.hashState[3] += workD;
            this.hashState[4] += workE;
            this.context.Rounds = 0;
        }

        private void Finish()
        {
            // Padding is 0x80, then zeros, then the 8-byte bit length at offsets 56-63. Past 55
            // buffered bytes those don't fit, so this block is zero-filled and compressed and the
            // length goes in a second block. Example: 60 bytes put 0x80 at 60 and zeros at 61-63,
            // run Transform, then zero bytes 0-55.
            if (this.context.Rounds > 55)
            {
                this.context.Buffer[this.context.Rounds++] = 128;
                while (this.context.Rounds < 64)
                {
                    this.context.Buffer[this.context.Rounds++] = 0;
                }
                Transform();
                while (this.context.Rounds < 56)
                {
                    this.context.Buffer[this.context.Rounds++] = 0;
                }
            }
            else
            {
                // Example: the 3-byte input "abc" puts 0x80 at offset 3 and zeros through 55, and
                // the length 24 lands in byte 63.
                this.context.Buffer[this.context.Rounds++] = 128;
                while (this.context.Rounds < 56)
                {
                    this.context.Buffer[this.context.Rounds++] = 0;
                }
            }
            // The bit length goes in big-endian, high word StateA first.
            this.context.Buffer[56] = (byte)(this.context.StateA >> 24);
            this.context.Buffer[57] = (byte)(this.context.StateA >> 16);
            this.context.Buffer[58] = (byte)(this.context.StateA >> 8);
            this.context.Buffer[59] = (byte)this.context.StateA;
            this.context.Buffer[60] = (byte)(this.context.StateB >> 24);
            this.context.Buffer[61] = (byte)(this.context.StateB >> 16);
            this.context.Buffer[62] = (byte)(this.context.StateB >> 8);
            this.context.Buffer[63] = (byte)this.context.StateB;
            Transform();
        }

        /// <summary>
        /// One constant per 20-round stage, indexed 0 to 3 in Transform.
        /// </summary>
        private static uint[] RoundConstants = new uint[]
        {
            1518500249u,
            1859775393u,
            2400959708u,
            3395469782u
        };

        private uint[] hashState;

        /// <summary>
        /// Set once HashFinal has padded; cleared by Initialize.
        /// </summary>
        private bool done;

        private HmacBase.HashState context;
    }
}
