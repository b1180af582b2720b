/*
 * Computes a running 32-bit cyclic checksum over bytes, using a 256-entry lookup table that every
 * instance shares. The static constructor sets the bit mask and fills the table. Each instance
 * keeps only its own running value, which starts at zero. UpdateByte folds in one byte and Update
 * folds in a slice of an array; each inverts the value with the mask on entry and again on exit,
 * so a byte sequence gives the same result however it is split across calls. GetValue returns the
 * running value, and GetCrcBytes lays it out as four bytes, most significant first.
 */
namespace FormulaEngine
{
    sealed class Crc32 : ChecksumBase
    {
        /// <summary>
        /// Running value between calls, always stored with the mask already reapplied. It is zero
        /// for a new instance and stays zero if only empty input is fed.
        /// </summary>
        private uint crc = 0;
        /// <summary>
        /// Runs once before the type is first used. The array must be allocated before InitTable
        /// writes into it, or the first assignment would throw a null reference.
        /// </summary>
        static Crc32()
        {
            XorMask = 0xffffffff;
            crcTable = new uint[256];
            InitTable();
        }

        /// <summary>
        /// XORing with this inverts all 32 bits. It is a mutable static shared by every instance,
        /// so changing it alters every checksum computed afterwards, including ones already
        /// part-way through.
        /// </summary>
        static internal uint XorMask;
        /// <summary>
        /// Indexed by the low eight bits of the running value XORed with the next input byte. The
        /// chosen entry is XORed with the running value shifted right by eight.
        /// </summary>
        private static uint[] crcTable;
        /// <summary>
        /// Writes exactly 256 entries, so the table covers indexes 0 through 255. The index
        /// advances by one per assignment, so an entry's position in the sequence is the byte index
        /// it serves, and adding or removing a line would shift every later entry.
        /// </summary>
        static private void InitTable()
        {
            int index = 0;
            crcTable[index++] = 0x0;
            crcTable[index++] = 0x77073096;
            crcTable[index++] = 0xee0e612c;
            crcTable[index++] = 0x990951ba;
            crcTable[index++] = 0x76dc419;
            crcTable[index++] = 0x706af48f;
            crcTable[index++] = 0xe963a535;
            crcTable[index++] = 0x9e6495a3;
            crcTable[index++] = 0xedb8832;
            crcTable[index++] = 0x79dcb8a4;
            crcTable[index++] = 0xe0d5e91e;
            crcTable[index++] = 0x97d2d988;
            crcTable[index++] = 0x9b64c2b;
            crcTable[index++] = 0x7eb17cbd;
            crcTable[index++] = 0xe7b82d07;
            crcTable[index++] = 0x90bf1d91;
            crcTable[index++] = 0x1db71064;
            crcTable[index++] = 0x6ab020f2;
            crcTable[index++] = 0xf3b97148;
            crcTable[index++] = 0x84be41de;
            crcTable[index++] = 0x1adad47d;
            crcTable[index++] = 0x6ddde4eb;
            crcTable[index++] = 0xf4d4b551;
            crcTable[index++] = 0x83d385c7;
            crcTable[index++] = 0x136c9856;
            crcTable[index++] = 0x646ba8c0;
            crcTable[index++] = 0xfd62f97a;
            crcTable[index++] = 0x8a65c9ec;
            crcTable[index++] = 0x14015c4f;
            crcTable[index++] = 0x63066cd9;
            crcTable[index++] = 0xfa0f3d63;
            crcTable[index++] = 0x8d080df5;
            crcTable[index++] = 0x3b6e20c8;
            crcTable[index++] = 0x4c69105e;
            crcTable[index++] = 0xd56041e4;
            crcTable[index++] = 0xa2677172;
            crcTable[index++] = 0x3c03e4d1;
            crcTable[index++] = 0x4b04d447;
            crcTable[index++] = 0xd20d85fd;
            crcTable[index++] = 0xa50ab56b;
            crcTable[index++] = 0x35b5a8fa;
            crcTable[index++] = 0x42b2986c;
            crcTable[index++] = 0xdbbbc9d6;
            crcTable[index++] = 0xacbcf940;
            crcTable[index++] = 0x32d86ce3;
            crcTable[index++] = 0x45df5c75;
            crcTable[index++] = 0xdcd60dcf;
            crcTable[index++] = 0xabd13d59;
            crcTable[index++] = 0x26d930ac;
            crcTable[index++] = 0x51de003a;
            crcTable[index++] = 0xc8d75180;
            crcTable[index++] = 0xbfd06116;
            crcTable[index++] = 0x21b4f4b5;
            crcTable[index++] = 0x56b3c423;
            crcTable[index++] = 0xcfba9599;
            crcTable[index++] = 0xb8bda50f;
            crcTable[index++] = 0x2802b89e;
            crcTable[index++] = 0x5f058808;
            crcTable[index++] = 0xc60cd9b2;
            crcTable[index++] = 0xb10be924;
            crcTable[index++] = 0x2f6f7c87;
            crcTable[index++] = 0x58684c11;
            crcTable[index++] = 0xc1611dab;
            crcTable[index++] = 0xb6662d3d;
            crcTable[index++] = 0x76dc4190;
            crcTable[index++] = 0x1db7106;
            crcTable[index++] = 0x98d220bc;
            crcTable[index++] = 0xefd5102a;
            crcTable[index++] = 0x71b18589;
            crcTable[index++] = 0x6b6b51f;
            crcTable[index++] = 0x9fbfe4a5;
            crcTable[index++] = 0xe8b8d433;
            crcTable[index++] = 0x7807c9a2;
            crcTable[index++] = 0xf00f934;
            crcTable[index++] = 0x9609a88e;
            crcTable[index++] = 0xe10e9818;
            crcTable[index++] = 0x7f6a0dbb;
            crcTable[index++] = 0x86d3d2d;
            crcTable[index++] = 0x91646c97;
            crcTable[index++] = 0xe6635c01;
            crcTable[index++] = 0x6b6b51f4;
            crcTable[index++] = 0x1c6c6162;
            crcTable[index++] = 0x856530d8;
            crcTable[index++] = 0xf262004e;
            crcTable[index++] = 0x6c0695ed;
            crcTable[index++] = 0x1b01a57b;
            crcTable[index++] = 0x8208f4c1;
            crcTable[index++] = 0xf50fc457;
            crcTable[index++] = 0x65b0d9c6;
            crcTable[index++] = 0x12b7e950;
            crcTable[index++] = 0x8bbeb8ea;
            crcTable[index++] = 0xfcb9887c;
            crcTable[index++] = 0x62dd1ddf;
            crcTable[index++] = 0x15da2d49;
            crcTable[index++] = 0x8cd37cf3;
            crcTable[index++] = 0xfbd44c65;
            crcTable[index++] = 0x4db26158;
            crcTable[index++] = 0x3ab551ce;
            crcTable[index++] = 0xa3bc0074;
            crcTable[index++] = 0xd4bb30e2;
            crcTable[index++] = 0x4adfa541;
            crcTable[index++] = 0x3dd895d7;
            crcTable[index++] = 0xa4d1c46d;
            crcTable[index++] = 0xd3d6f4fb;
            crcTable[index++] = 0x4369e96a;
            crcTable[index++] = 0x346ed9fc;
            crcTable[index++] = 0xad678846;
            crcTable[index++] = 0xda60b8d0;
            crcTable[index++] = 0x44042d73;
            crcTable[index++] = 0x33031de5;
            crcTable[index++] = 0xaa0a4c5f;
            crcTable[index++] = 0xdd0d7cc9;
            crcTable[index++] = 0x5005713c;
            crcTable[index++] = 0x270241aa;
            crcTable[index++] = 0xbe0b1010;
            crcTable[index++] = 0xc90c2086;
            crcTable[index++] = 0x5768b525;
            crcTable[index++] = 0x206f85b3;
            crcTable[index++] = 0xb966d409;
            crcTable[index++] = 0xce61e49f;
            crcTable[index++] = 0x5edef90e;
            crcTable[index++] = 0x29d9c998;
            crcTable[index++] = 0xb0d09822;
            crcTable[index++] = 0xc7d7a8b4;
            crcTable[index++] = 0x59b33d17;
            crcTable[index++] = 0x2eb40d81;
            crcTable[index++] = 0xb7bd5c3b;
            crcTable[index++] = 0xc0ba6cad;
            crcTable[index++] = 0xedb88320;
            crcTable[index++] = 0x9abfb3b6;
            crcTable[index++] = 0x3b6e20c;
            crcTable[index++] = 0x74b1d29a;
            crcTable[index++] = 0xead54739;
            crcTable[index++] = 0x9dd277af;
            crcTable[index++] = 0x4db2615;
            crcTable[index++] = 0x73dc1683;
            crcTable[index++] = 0xe3630b12;
            crcTable[index++] = 0x94643b84;
            crcTable[index++] = 0xd6d6a3e;
            crcTable[index++] = 0x7a6a5aa8;
            crcTable[index++] = 0xe40ecf0b;
            crcTable[index++] = 0x9309ff9d;
            crcTable[index++] = 0xa00ae27;
            crcTable[index++] = 0x7d079eb1;
            crcTable[index++] = 0xf00f9344;
            crcTable[index++] = 0x8708a3d2;
            crcTable[index++] = 0x1e01f268;
            crcTable[index++] = 0x6906c2fe;
            crcTable[index++] = 0xf762575d;
            crcTable[index++] = 0x806567cb;
            crcTable[index++] = 0x196c3671;
            crcTable[index++] = 0x6e6b06e7;
            crcTable[index++] = 0xfed41b76;
            crcTable[index++] = 0x89d32be0;
            crcTable[index++] = 0x10da7a5a;
            crcTable[index++] = 0x67dd4acc;
            crcTable[index++] = 0xf9b9df6f;
            crcTable[index++] = 0x8ebeeff9;
            crcTable[index++] = 0x17b7be43;
            crcTable[index++] = 0x60b08ed5;
            crcTable[index++] = 0xd6d6a3e8;
            crcTable[index++] = 0xa1d1937e;
            crcTable[index++] = 0x38d8c2c4;
            crcTable[index++] = 0x4fdff252;
            crcTable[index++] = 0xd1bb67f1;
            crcTable[index++] = 0xa6bc5767;
            crcTable[index++] = 0x3fb506dd;
            crcTable[index++] = 0x48b2364b;
            crcTable[index++] = 0xd80d2bda;
            crcTable[index++] = 0xaf0a1b4c;
            crcTable[index++] = 0x36034af6;
            crcTable[index++] = 0x41047a60;
            crcTable[index++] = 0xdf60efc3;
            crcTable[index++] = 0xa867df55;
            crcTable[index++] = 0x316e8eef;
            crcTable[index++] = 0x4669be79;
            crcTable[index++] = 0xcb61b38c;
            crcTable[index++] = 0xbc66831a;
            crcTable[index++] = 0x256fd2a0;
            crcTable[index++] = 0x5268e236;
            crcTable[index++] = 0xcc0c7795;
            crcTable[index++] = 0xbb0b4703;
            crcTable[index++] = 0x220216b9;
            crcTable[index++] = 0x5505262f;
            crcTable[index++] = 0xc5ba3bbe;
            crcTable[index++] = 0xb2bd0b28;
            crcTable[index++] = 0x2bb45a92;
            crcTable[index++] = 0x5cb36a04;
            crcTable[index++] = 0xc2d7ffa7;
            crcTable[index++] = 0xb5d0cf31;
            crcTable[index++] = 0x2cd99e8b;
            crcTable[index++] = 0x5bdeae1d;
            crcTable[index++] = 0x9b64c2b0;
            crcTable[index++] = 0xec63f226;
            crcTable[index++] = 0x756aa39c;
            crcTable[index++] = 0x26d930a;
            crcTable[index++] = 0x9c0906a9;
            crcTable[index++] = 0xeb0e363f;
            crcTable[index++] = 0x72076785;
            crcTable[index++] = 0x5005713;
            crcTable[index++] = 0x95bf4a82;
            crcTable[index++] = 0xe2b87a14;
            crcTable[index++] = 0x7bb12bae;
            crcTable[index++] = 0xcb61b38;
            crcTable[index++] = 0x92d28e9b;
            crcTable[index++] = 0xe5d5be0d;
            crcTable[index++] = 0x7cdcefb7;
            crcTable[index++] = 0xbdbdf21;
            crcTable[index++] = 0x86d3d2d4;
            crcTable[index++] = 0xf1d4e242;
            crcTable[index++] = 0x68ddb3f8;
            crcTable[index++] = 0x1fda836e;
            crcTable[index++] = 0x81be16cd;
            crcTable[index++] = 0xf6b9265b;
            crcTable[index++] = 0x6fb077e1;
            crcTable[index++] = 0x18b74777;
            crcTable[index++] = 0x88085ae6;
            crcTable[index++] = 0xff0f6a70;
            crcTable[index++] = 0x66063bca;
            crcTable[index++] = 0x11010b5c;
            crcTable[index++] = 0x8f659eff;
            crcTable[index++] = 0xf862ae69;
            crcTable[index++] = 0x616bffd3;
            crcTable[index++] = 0x166ccf45;
            crcTable[index++] = 0xa00ae278;
            crcTable[index++] = 0xd70dd2ee;
            crcTable[index++] = 0x4e048354;
            crcTable[index++] = 0x3903b3c2;
            crcTable[index++] = 0xa7672661;
            crcTable[index++] = 0xd06016f7;
            crcTable[index++] = 0x4969474d;
            crcTable[index++] = 0x3e6e77db;
            crcTable[index++] = 0xaed16a4a;
            crcTable[index++] = 0xd9d65adc;
            crcTable[index++] = 0x40df0b66;
            crcTable[index++] = 0x37d83bf0;
            crcTable[index++] = 0xa9bcae53;
            crcTable[index++] = 0xdebb9ec5;
            crcTable[index++] = 0x47b2cf7f;
            crcTable[index++] = 0x30b5ffe9;
            crcTable[index++] = 0xbdbdf21c;
            crcTable[index++] = 0xcabac28a;
            crcTable[index++] = 0x53b39330;
            crcTable[index++] = 0x24b4a3a6;
            crcTable[index++] = 0xbad03605;
            crcTable[index++] = 0xcdd70693;
            crcTable[index++] = 0x54de5729;
            crcTable[index++] = 0x23d967bf;
            crcTable[index++] = 0xb3667a2e;
            crcTable[index++] = 0xc4614ab8;
            crcTable[index++] = 0x5d681b02;
            crcTable[index++] = 0x2a6f2b94;
            crcTable[index++] = 0xb40bbe37;
            crcTable[index++] = 0xc30c8ea1;
            crcTable[index++] = 0x5a05df1b;
            crcTable[index++] = 0x2d02ef8d;
        }

        /// <summary>
        /// Repeats the fill on the shared array, writing the same values the static constructor
        /// already wrote. The running value starts at zero from its field initializer.
        /// </summary>
        public Crc32()
        {
            InitTable();
        }


        /// <summary>
        /// Widens the unsigned value to long, so the result is never negative and stays within 0 to
        /// 4294967295.
        /// </summary>
        public long GetValue()
        {
            long value = crc;
            return value;
        }

        /// <summary>
        /// The &amp; 0xff leaves only the low eight bits of value in the table index, so 256 steps
        /// the same as 0, and a negative int is reduced the same way after sign extension. Example:
        /// a new instance (crc 0) is inverted to 0xFFFFFFFF; with value 0 the index is 0xFF, and
        /// that entry is XORed with 0x00FFFFFF before the final inversion.
        /// </summary>
        public void UpdateByte(int value)
        {
            crc ^= Crc32.XorMask;
            crc = Crc32.crcTable[((crc ^ value) & 0xff)] ^ (crc >> 8);
            // Reapplying the mask keeps the stored value in the form GetValue reports, which is
            // why the next call must invert it again first.
            crc ^= Crc32.XorMask;
        }

        /// <summary>
        /// Processes count bytes starting at offset, in ascending order. A count of zero or less
        /// skips the loop, and the two inversions cancel, leaving the value unchanged. An offset or
        /// count that runs past the end of the buffer throws from the array access.
        /// </summary>
        public void Update(byte[] buffer, int offset, int count)
        {
            // Undoes the inversion stored by the previous call, so the loop works on the raw
            // running value.
            this.crc ^= Crc32.XorMask;
            // The pre-decrement makes the loop run exactly count times: with count 3 the test sees
            // 2, 1 and 0, then stops at -1. In the body, & 0xffffff keeps the top byte of the
            // shifted value clear, which a right shift of the unsigned value already does, so each
            // step matches UpdateByte for the same byte.
            while (--count >= 0)
                this.crc = Crc32.crcTable[((int)this.crc ^ buffer[offset++]) & 0xff] ^ ((this.crc >> 8) & 0xffffff);
            // Restores the stored form so that UpdateByte, Update or GetValue can follow in any
            // order.
            this.crc ^= Crc32.XorMask;
        }

        /// <summary>
        /// Big-endian layout: the shift is 24, 16, 8 and 0 for indexes 0 to 3, and each result is
        /// masked to one byte. Example: value 0x12345678 gives bytes 0x12, 0x34, 0x56, 0x78, and a
        /// new instance gives four zero bytes.
        /// </summary>
        public byte[] GetCrcBytes()
        {
            long value = GetValue();
            byte[] bytes = new byte[4];
            int index = 0;
            for (; index < 4; index++)
                bytes[index] = (byte)((value >> (24 - 8 * index)) & 0xFF);
            return bytes;
        }
    }
}
