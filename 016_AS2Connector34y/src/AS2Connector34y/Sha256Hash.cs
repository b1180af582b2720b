/*
 * Computes SHA-256, and shorter digests for subclasses through HashSizeValue, over data fed in
 * pieces. HashCore copies bytes one at a time into a 64-byte block and counts the message length
 * in bits across two 32-bit words. Transform compresses each full block into eight chaining words,
 * and HashFinal pads once through Finish and reads the words out big-endian. The constructor shown
 * sets no starting words; Initialize loads them. CopyStateTo moves all hashing state so clones
 * continue from the same point.
 */
using System;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal class Sha256Hash : HashAlgorithm
    {
        public Sha256Hash()
        {
            // block.Data is the staging block; block.Left holds the high and block.Right the low
            // 32 bits of the message length in bits.
            this.block = new BlockDecryptor.KeyContext();
            this.hashState = new uint[8];
            // Bytes buffered in block.Data, from 0 to 63 between calls.
            this.count = 0;
            this.block.Data = new byte[64];
            this.block.Left = 0u;
            this.block.Right = 0u;
            this.done = false;
            // Set when the 64-bit bit count wraps; from then on HashCore takes no more input until
            // Initialize.
            this.overflow = false;
            this.HashSizeValue = 256;
            try
            {
                CryptoContext.ResetHash<HashAlgorithm>(this, 236, 211);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes element by element into dest's own arrays, so dest must already have arrays of
        /// the same sizes, as any instance built by this constructor does.
        /// </summary>
        protected void CopyStateTo(Sha256Hash dest)
        {
            for (int i = 0; i < this.hashState.Length; i++)
            {
                dest.hashState[i] = this.hashState[i];
            }
            dest.count = this.count;
            for (int i = 0; i < this.block.Data.Length; i++)
            {
                dest.block.Data[i] = this.block.Data[i];
            }
            dest.block.Left = this.block.Left;
            dest.block.Right = this.block.Right;
            dest.done = this.done;
            dest.overflow = this.overflow;
        }

        /// <summary>
        /// Virtual so Sha224Hash can return a clone of its own type.
        /// </summary>
        public virtual object Clone()
        {
            object obj = new Sha256Hash();
            CopyStateTo((Sha256Hash)obj);
            return obj;
        }

        public override void Initialize()
        {
            // Stale block bytes need no clearing, because HashCore and Finish overwrite every
            // position before Transform reads it.
            this.block.Right = 0u;
            this.block.Left = 0u;
            this.count = 0;
            this.hashState[0] = 1779033703u;
            this.hashState[1] = 3144134277u;
            this.hashState[2] = 1013904242u;
            this.hashState[3] = 2773480762u;
            this.hashState[4] = 1359893119u;
            this.hashState[5] = 2600822924u;
            this.hashState[6] = 528734635u;
            this.hashState[7] = 1541459225u;
            this.done = false;
            this.overflow = false;
        }

        private uint ROTR(uint x, int n)
        {
            // Call sites pass n from 2 to 25, so both shift counts stay within 1 to 31.
            return checked(x >> n | x << 32 - n);
        }

        protected override byte[] HashFinal()
        {
            // Padding runs once. Repeated HashFinal calls without Initialize return the same
            // digest from the unchanged chaining words.
            if (!this.done)
            {
                Finish();
                for (int i = 0; i < this.block.Data.Length; i++)
                {
                    this.block.Data[i] = 0;
                }
                this.block.Right = 0u;
                this.block.Left = 0u;
                this.done = true;
            }
            // A size of 256 gives 32 bytes from all eight words. Byte i is word i >> 2 shifted
            // right by (3 - (i & 3)) * 8, so i = 6 takes word 1 shifted by 8.
            this.HashValue = new byte[this.HashSizeValue / 8];
            for (int i = 0; i < this.HashValue.Length; i++)
            {
                this.HashValue[i] = (byte)(this.hashState[i >> 2] >> ((3 - (i & 3)) << 3));
            }
            return this.HashValue;
        }

        protected override void HashCore(byte[] data, int ibStart, int cbSize)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Input is consumed one byte at a time and stops entirely once overflow is set.
            while (cbSize > 0 && !this.overflow)
            {
                cbSize--;
                this.block.Data[this.count++] = data[ibStart++];
                // Each byte adds 8 bits. When block.Right wraps to 0 the carry goes into
                // block.Left, and if that wraps too the count is exhausted.
                this.block.Right += 8u;
                if (this.block.Right == 0u)
                {
                    this.block.Left += 1u;
                    if (this.block.Left == 0u)
                    {
                        this.overflow = true;
                    }
                }
                // Transform resets count to 0, so a full block is never left waiting for the next
                // call.
                if (this.count == 64)
                {
                    Transform();
                }
            }
        }

        private void Transform()
        {
            // A new schedule array is allocated for every block.
            uint[] words = new uint[64];
            for (int i = 0; i < 16; i++)
            {
                // Big-endian load of 16 words; the masks keep each byte in its lane, clearing
                // sign-extended bits from the int shift of the first byte.
                words[i] = (uint)(this.block.Data[i * 4] << 24 & 4278190080L);
                words[i] |= (uint)this.block.Data[i * 4 + 1] << 16 & 16711680u;
                words[i] |= (uint)this.block.Data[i * 4 + 2] << 8 & 65280u;
                words[i] |= (uint)this.block.Data[i * 4 + 3] & 255u;
            }
            for (int i = 16; i < 64; i++)
            {
                // Each new word adds the words 16 and 7 back to sigma0 of the word 15 back
                // (rotations 7 and 18, shift 3) and sigma1 of the word 2 back (rotations 17 and
                // 19, shift 10).
                uint sigma0 = this.ROTR(words[i - 15], 7) ^ this.ROTR(words[i - 15], 18) ^ words[i - 15] >> 3;
                uint sigma1 = this.ROTR(words[i - 2], 17) ^ this.ROTR(words[i - 2], 19) ^ words[i - 2] >> 10;
                words[i] = words[i - 16] + sigma0 + words[i - 7] + sigma1;
            }
            uint workA = this.hashState[0];
            uint workB = this.hashState[1];
            uint workC = this.hashState[2];
            uint workD = this.hashState[3];
            uint workE = this.hashState[4];
            uint workF = this.hashState[5];
            uint workG = this.hashState[6];
            uint workH = this.hashState[7];
            // Per round, temp1 adds workH, a rotation mix of workE, the choose of workE over workF
            // and workG, the round constant and the schedule word. temp2 adds a rotation mix of
            // workA to the majority of workA, workB and workC. workD + temp1 becomes workE and
            // temp1 + temp2 becomes workA, while the rest shift down one place.
            for (int i = 0; i < 64; i++)
            {
                uint sum0 = this.ROTR(workA, 2) ^ this.ROTR(workA, 13) ^ this.ROTR(workA, 22);
                uint majority = workA & workB ^ workA & workC ^ workB & workC;
                uint temp2 = sum0 + majority;
                uint sum1 = this.ROTR(workE, 6) ^ this.ROTR(workE, 11) ^ this.ROTR(workE, 25);
                uint choice = workE & workF ^ ~workE & workG;
                uint temp1 = workH + sum1 + choice + Sha256Hash.RoundConstants[i] + words[i];
                workH = workG;
                workG = workF;
                workF = workE;
                workE = workD + temp1;
                workD = workC;
                workC = workB;
                workB = workA;
                workA = temp1 + temp2;
            }
            // Adding back with wrap-around links this block to the next.
            this.hashState[0] += workA;
            this.hashState[1] += workB;
            this.hashState[2] += workC;
            this.hashState[3] += workD;
            this.hashState[4] += workE;
            this.hashState[5] += workF;
            this.hashState[6] += workG;
            this.hashState[7] += workH;
            this.count = 0;
        }

        private void Finish()
        {
            // Past 55 buffered bytes there is no room for 0x80 plus the 8-byte length, so the
            // block is zero-filled and compressed and the length goes into a second block.
            // Example: 58 bytes put 0x80 at 58, zeros at 59-63, then zeros at 0-55.
            if (this.count > 55)
            {
                this.block.Data[this.count++] = 128;
                while (this.count < 64)
                {
                    this.block.Data[this.count++] = 0;
                }
                Transform();
                while (this.count < 56)
                {
                    this.block.Data[this.count++] = 0;
                }
            }
            else
            {
                this.block.Data[this.count++] = 128;
                while (this.count < 56)
                {
                    this.block.Data[this.count++] = 0;
                }
            }
            // The bit length is written big-endian, block.Left first, at offsets 56-63.
            this.block.Data[56] = (byte)(this.block.Left >> 24);
            this.block.Data[57] = (byte)(this.block.Left >> 16);
            this.block.Data[58] = (byte)(this.block.Left >> 8);
            this.block.Data[59] = (byte)this.block.Left;
            this.block.Data[60] = (byte)(this.block.Right >> 24);
            this.block.Data[61] = (byte)(this.block.Right >> 16);
            this.block.Data[62] = (byte)(this.block.Right >> 8);
            this.block.Data[63] = (byte)this.block.Right;
            Transform();
        }

        /// <summary>
        /// Indexed by round number 0-63 in Transform, so it must keep 64 entries; the array is
        /// static and shared by every instance.
        /// </summary>
        public static uint[] RoundConstants = new uint[]
        {
            1116352408u,
            1899447441u,
            3049323471u,
            3921009573u,
            961987163u,
            1508970993u,
            2453635748u,
            2870763221u,
            3624381080u,
            310598401u,
            607225278u,
            1426881987u,
            1925078388u,
            2162078206u,
            2614888103u,
            3248222580u,
            3835390401u,
            4022224774u,
            264347078u,
            604807628u,
            770255983u,
            1249150122u,
            1555081692u,
            1996064986u,
            2554220882u,
            2821834349u,
            2952996808u,
            3210313671u,
            3336571891u,
            3584528711u,
            113926993u,
            338241895u,
            666307205u,
            773529912u,
            1294757372u,
            1396182291u,
            1695183700u,
            1986661051u,
            2177026350u,
            2456956037u,
            2730485921u,
            2820302411u,
            3259730800u,
            3345764771u,
            3516065817u,
            3600352804u,
            4094571909u,
            275423344u,
            430227734u,
            506948616u,
            659060556u,
            883997877u,
            958139571u,
            1322822218u,
            1537002063u,
            1747873779u,
            1955562222u,
            2024104815u,
            2227730452u,
            2361852424u,
            2428436474u,
            2756734187u,
            3204031479u,
            3329325298u
        };

        /// <summary>
        /// Protected so Sha224Hash can load its own starting words after the base Initialize.
        /// </summary>
        protected uint[] hashState;

        private int count;

        private bool done;

        private bool overflow;

        private BlockDecryptor.KeyContext block;
    }
}
