/*
 * Computes SHA-512, and shorter digests for Sha384Hash through HashSizeValue, using 64-bit words
 * and 128-byte blocks. HashCore copies input one byte at a time into buffer.p and counts the
 * length as a 128-bit number of bits: the low half in total, the high half in buffer.q. Transform
 * compresses each full block into eight chaining words, and HashFinal pads once through Finish and
 * reads the words out big-endian. The constructor shown sets no starting words; Initialize loads
 * them. CopyStateTo carries all state to another instance so clones continue from the same point.
 */
using System;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    internal class Sha512Hash : HashAlgorithm
    {
        public Sha512Hash()
        {
            this.hashState = new ulong[8];
            // Bytes buffered in buffer.p, from 0 to 127 between calls.
            this.count = 0;
            // buffer.p is the staging block and buffer.q the high 64 bits of the bit count.
            this.buffer.p = new byte[128];
            this.buffer.q = 0uL;
            this.total = 0uL;
            this.done = false;
            // Set when the whole 128-bit bit count wraps; HashCore then takes no more input until
            // Initialize clears it.
            this.overflow = false;
            this.HashSizeValue = 512;
            try
            {
                CryptoContext.ResetHash<HashAlgorithm>(this, 297, 278);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies element by element into dest's existing arrays, which must match in size, as they
        /// do for any instance built by this constructor.
        /// </summary>
        protected void CopyStateTo(Sha512Hash dest)
        {
            for (int i = 0; i < this.hashState.Length; i++)
            {
                dest.hashState[i] = this.hashState[i];
            }
            dest.count = this.count;
            for (int i = 0; i < this.buffer.p.Length; i++)
            {
                dest.buffer.p[i] = this.buffer.p[i];
            }
            dest.buffer.q = this.buffer.q;
            dest.total = this.total;
            dest.done = this.done;
            dest.overflow = this.overflow;
        }

        /// <summary>
        /// Virtual so Sha384Hash can return a clone of its own type.
        /// </summary>
        public virtual object Clone()
        {
            object obj = new Sha512Hash();
            CopyStateTo((Sha512Hash)obj);
            return obj;
        }

        public override void Initialize()
        {
            // Stale buffer bytes are not cleared because HashCore and Finish overwrite every
            // position before Transform reads it.
            this.total = 0uL;
            this.buffer.q = 0uL;
            this.count = 0;
            this.hashState[0] = 7640891576956012808uL;
            this.hashState[1] = 13503953896175478587uL;
            this.hashState[2] = 4354685564936845355uL;
            this.hashState[3] = 11912009170470909681uL;
            this.hashState[4] = 5840696475078001361uL;
            this.hashState[5] = 11170449401992604703uL;
            this.hashState[6] = 2270897969802886507uL;
            this.hashState[7] = 6620516959819538809uL;
            this.done = false;
            this.overflow = false;
        }

        private ulong ROTR(ulong x, int n)
        {
            // Call sites pass n from 1 to 61, so both shift counts stay within 1 to 63.
            return checked(x >> n | x << 64 - n);
        }

        protected override byte[] HashFinal()
        {
            // Padding runs once. Later HashFinal calls before Initialize return the same digest
            // from the unchanged chaining words.
            if (!this.done)
            {
                Finish();
                // Buffer and counters are wiped after the last block; hashState is kept because
                // the digest is read from it.
                for (int i = 0; i < this.buffer.p.Length; i++)
                {
                    this.buffer.p[i] = 0;
                }
                this.total = 0uL;
                this.buffer.q = 0uL;
                this.done = true;
            }
            // A size of 512 gives 64 bytes from all eight words. Byte i is word i >> 3 shifted
            // right by (7 - (i & 7)) * 8, so i = 9 takes word 1 shifted by 48, its second-highest
            // byte.
            this.HashValue = new byte[this.HashSizeValue / 8];
            for (int i = 0; i < this.HashValue.Length; i++)
            {
                this.HashValue[i] = (byte)(this.hashState[i >> 3] >> ((7 - (i & 7)) << 3));
            }
            return this.HashValue;
        }

        protected override void HashCore(byte[] data, int ibStart, int cbSize)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Stops taking bytes once overflow is set, in this and any later call.
            while (cbSize > 0 && !this.overflow)
            {
                cbSize--;
                this.buffer.p[this.count++] = data[ibStart++];
                // Each byte adds 8 bits to total. total wraps to 0 after 2^61 bytes, and buffer.q
                // takes the carry; if buffer.q wraps too, overflow is set.
                this.total += 8uL;
                if (this.total == 0uL)
                {
                    this.buffer.q += 1uL;
                    if (this.buffer.q == 0uL)
                    {
                        this.overflow = true;
                    }
                }
                // Transform resets count to 0, so a full block is compressed at once.
                if (this.count == 128)
                {
                    Transform();
                }
            }
        }

        private void Transform()
        {
            // A new 80-word schedule array is allocated for every block.
            ulong[] words = new ulong[80];
            for (int i = 0; i < 16; i++)
            {
                // Loads 16 big-endian 64-bit words, eight bytes each, highest-order byte first.
                words[i] = (ulong)this.buffer.p[i * 8] << 56 & 18374686479671623680uL;
                words[i] |= (ulong)this.buffer.p[i * 8 + 1] << 48 & 71776119061217280uL;
                words[i] |= (ulong)this.buffer.p[i * 8 + 2] << 40 & 280375465082880uL;
                words[i] |= (ulong)this.buffer.p[i * 8 + 3] << 32 & 1095216660480uL;
                // For bytes 4 to 7 the shift happens in int before widening. A byte of 0x80 or
                // more shifted by 24 is negative, and the mask clears the sign-extended upper 32
                // bits.
                words[i] |= (ulong)(this.buffer.p[i * 8 + 4] << 24) & 4278190080uL;
                words[i] |= (ulong)(this.buffer.p[i * 8 + 5] << 16) & 16711680uL;
                words[i] |= (ulong)(this.buffer.p[i * 8 + 6] << 8) & 65280uL;
                words[i] |= (ulong)this.buffer.p[i * 8 + 7] & 255uL;
            }
            for (int i = 16; i < 80; i++)
            {
                // Each new word adds the words 16 and 7 back to sigma0 of the word 15 back
                // (rotations 1 and 8, shift 7) and sigma1 of the word 2 back (rotations 19 and 61,
                // shift 6).
                ulong sigma0 = this.ROTR(words[i - 15], 1) ^ this.ROTR(words[i - 15], 8) ^ words[i - 15] >> 7;
                ulong sigma1 = this.ROTR(words[i - 2], 19) ^ this.ROTR(words[i - 2], 61) ^ words[i - 2] >> 6;
                words[i] = words[i - 16] + sigma0 + words[i - 7] + sigma1;
            }
            ulong workA = this.hashState[0];
            ulong workB = this.hashState[1];
            ulong workC = this.hashState[2];
            ulong workD = this.hashState[3];
            ulong workE = this.hashState[4];
            ulong workF = this.hashState[5];
            ulong workG = this.hashState[6];
            ulong workH = this.hashState[7];
            // Same round structure as Sha256Hash, but with 64-bit words, 80 rounds, and rotations
            // 28, 34, 39 for workA and 14, 18, 41 for workE.
            for (int i = 0; i < 80; i++)
            {
                ulong sum0 = this.ROTR(workA, 28) ^ this.ROTR(workA, 34) ^ this.ROTR(workA, 39);
                ulong majority = workA & workB ^ workA & workC ^ workB & workC;
                ulong temp2 = sum0 + majority;
                ulong sum1 = this.ROTR(workE, 14) ^ this.ROTR(workE, 18) ^ this.ROTR(workE, 41);
                ulong choice = workE & workF ^ ~workE & workG;
                ulong temp1 = workH + sum1 + choice + Sha512Hash.RoundConstants[i] + words[i];
                workH = workG;
                workG = workF;
                workF = workE;
                workE = workD + temp1;
                workD = workC;
                workC = workB;
                workB = workA;
                workA = temp1 + temp2;
            }
            // Adding back with ulong wrap-around carries the state into the next block.
            this.hashState[0] += workA;
            this.hashState[1] += workB;
            this.hashState[2] += workC;
            this.hashState[3] += workD;
            this.hashState[4] += workE;
            this.hashState[5] += workF;
            this.hashState[6] += workG;
            this.hashState[7] += workH;
            // Marks the buffer empty for HashCore and Finish.
            this.count = 0;
        }

        private void Finish()
        {
            // Padding is 0x80, then zeros, then the 16-byte bit length at offsets 112-127. Past
            // 111 buffered bytes those don't fit, so the block is zero-filled and compressed and
            // the length goes in a second block. Example: 120 bytes put 0x80 at 120 and zeros at
            // 121-127, run Transform, then zero bytes 0-111.
            if (this.count > 111)
            {
                this.buffer.p[this.count++] = 128;
                while (this.count < 128)
                {
                    this.buffer.p[this.count++] = 0;
                }
                Transform();
                while (this.count < 112)
                {
                    this.buffer.p[this.count++] = 0;
                }
            }
            else
            {
                // Example: 10 buffered bytes put 0x80 at offset 10 and zeros through 111, and the
                // length 80 lands in byte 127.
                this.buffer.p[this.count++] = 128;
                while (this.count < 112)
                {
                    this.buffer.p[this.count++] = 0;
                }
            }
            // The high half buffer.q fills bytes 112-119 and the low half total fills 120-127,
            // each highest byte first.
            this.buffer.p[112] = (byte)(this.buffer.q >> 56);
            this.buffer.p[113] = (byte)(this.buffer.q >> 48);
            this.buffer.p[114] = (byte)(this.buffer.q >> 40);
            this.buffer.p[115] = (byte)(this.buffer.q >> 32);
            this.buffer.p[116] = (byte)(this.buffer.q >> 24);
            this.buffer.p[117] = (byte)(this.buffer.q >> 16);
            this.buffer.p[118] = (byte)(this.buffer.q >> 8);
            this.buffer.p[119] = (byte)this.buffer.q;
            this.buffer.p[120] = (byte)(this.total >> 56);
            this.buffer.p[121] = (byte)(this.total >> 48);
            this.buffer.p[122] = (byte)(this.total >> 40);
            this.buffer.p[123] = (byte)(this.total >> 32);
            this.buffer.p[124] = (byte)(this.total >> 24);
            this.buffer.p[125] = (byte)(this.total >> 16);
            this.buffer.p[126] = (byte)(this.total >> 8);
            this.buffer.p[127] = (byte)this.total;
            Transform();
        }

        /// <summary>
        /// Indexed by round number 0-79 in Transform, so it must keep 80 entries; the array is
        /// static and shared by every instance.
        /// </summary>
        public static ulong[] RoundConstants = new ulong[]
        {
            4794697086780616226uL,
            8158064640168781261uL,
            13096744586834688815uL,
            16840607885511220156uL,
            4131703408338449720uL,
            6480981068601479193uL,
            10538285296894168987uL,
            12329834152419229976uL,
            15566598209576043074uL,
            1334009975649890238uL,
            2608012711638119052uL,
            6128411473006802146uL,
            8268148722764581231uL,
            9286055187155687089uL,
            11230858885718282805uL,
            13951009754708518548uL,
            16472876342353939154uL,
            17275323862435702243uL,
            1135362057144423861uL,
            2597628984639134821uL,
            3308224258029322869uL,
            5365058923640841347uL,
            6679025012923562964uL,
            8573033837759648693uL,
            10970295158949994411uL,
            12119686244451234320uL,
            12683024718118986047uL,
            13788192230050041572uL,
            14330467153632333762uL,
            15395433587784984357uL,
            489312712824947311uL,
            1452737877330783856uL,
            2861767655752347644uL,
            3322285676063803686uL,
            5560940570517711597uL,
            5996557281743188959uL,
            7280758554555802590uL,
            8532644243296465576uL,
            9350256976987008742uL,
            10552545826968843579uL,
            11727347734174303076uL,
            12113106623233404929uL,
            14000437183269869457uL,
            14369950271660146224uL,
            15101387698204529176uL,
            15463397548674623760uL,
            17586052441742319658uL,
            1182934255886127544uL,
            1847814050463011016uL,
            2177327727835720531uL,
            2830643537854262169uL,
            3796741975233480872uL,
            4115178125766777443uL,
            5681478168544905931uL,
            6601373596472566643uL,
            7507060721942968483uL,
            8399075790359081724uL,
            8693463985226723168uL,
            9568029438360202098uL,
            10144078919501101548uL,
            10430055236837252648uL,
            11840083180663258601uL,
            13761210420658862357uL,
            14299343276471374635uL,
            14566680578165727644uL,
            15097957966210449927uL,
            16922976911328602910uL,
            17689382322260857208uL,
            500013540394364858uL,
            748580250866718886uL,
            1242879168328830382uL,
            1977374033974150939uL,
            2944078676154940804uL,
            3659926193048069267uL,
            4368137639120453308uL,
            4836135668995329356uL,
            5532061633213252278uL,
            6448918945643986474uL,
            6902733635092675308uL,
            7801388544844847127uL
        };

        /// <summary>
        /// Protected so Sha384Hash can load its own starting words after the base Initialize.
        /// </summary>
        protected ulong[] hashState;

        private int count;

        /// <summary>
        /// Low 64 bits of the message length in bits; buffer.q holds the high 64.
        /// </summary>
        private ulong total;

        /// <summary>
        /// Set once HashFinal has padded; cleared by Initialize.
        /// </summary>
        private bool done;

        private bool overflow;

        private HeaderParameter.BufferState buffer;
    }
}
