/*
 * Computes a 32-bit table-driven checksum over bytes that are fed one at a time or in slices, and
 * exposes it as a number or as four bytes. A static constructor fills a shared 256-entry lookup
 * table once, and each instance keeps its running value in a state member that starts at zero.
 * Each update call inverts the stored value with XorMask, folds in the input through table lookups
 * and right shifts, then inverts it again. The stored value is therefore always in finished form,
 * and later calls can carry on from it. GetValue and GetHashBytes only read that value, so they
 * can be called between updates.
 */
namespace SmtpOpsu
{
    /// <summary>
    /// Instances do not share a running value, but they all use the same static table and mask, so
    /// two inputs can be checksummed side by side with separate instances.
    /// </summary>
    internal sealed class Crc32Checksum : ChecksumBase
    {
        /// <summary>
        /// Set to all ones by the static constructor, so XOR with it flips every bit. A stored 0
        /// becomes 0xFFFFFFFF before the table steps and flips back after them. It is static and
        /// writable, so a change to it affects every instance and every later update.
        /// </summary>
        internal static uint XorMask;

        /// <summary>
        /// Indexed only by a value masked to 0..255, so the 256 entries cover every lookup the
        /// update methods make.
        /// </summary>
        private static uint[] crcTable;

        /// <summary>
        /// Holds the running checksum in its Value member. Both update methods leave it in
        /// finished, re-inverted form, and GetValue returns it as it stands.
        /// </summary>
        private ElGamalAlgorithm.ChecksumState state;

        /// <summary>
        /// The order matters here. XorMask and the array must exist before InitializeTable runs,
        /// because that method writes straight into crcTable.
        /// </summary>
        static Crc32Checksum()
        {
            XorMask = uint.MaxValue;
            crcTable = new uint[256];
            InitializeTable();
        }

        /// <summary>
        /// Fills all 256 slots in order. The post-increment index steps from 0 to 255, one constant
        /// per assignment, and it never reads any earlier entry.
        /// </summary>
        private static void InitializeTable()
        {
            // Each assignment below uses this index and then advances it. The table has no gaps
            // only if the line count stays exactly 256.
            int index = 0;

            crcTable[index++] = 0u;
            crcTable[index++] = 1996959894u;
            crcTable[index++] = 3993919788u;
            crcTable[index++] = 2567524794u;
            crcTable[index++] = 124634137u;
            crcTable[index++] = 1886057615u;
            crcTable[index++] = 3915621685u;
            crcTable[index++] = 2657392035u;
            crcTable[index++] = 249268274u;
            crcTable[index++] = 2044508324u;
            crcTable[index++] = 3772115230u;
            crcTable[index++] = 2547177864u;
            crcTable[index++] = 162941995u;
            crcTable[index++] = 2125561021u;
            crcTable[index++] = 3887607047u;
            crcTable[index++] = 2428444049u;
            crcTable[index++] = 498536548u;
            crcTable[index++] = 1789927666u;
            crcTable[index++] = 4089016648u;
            crcTable[index++] = 2227061214u;
            crcTable[index++] = 450548861u;
            crcTable[index++] = 1843258603u;
            crcTable[index++] = 4107580753u;
            crcTable[index++] = 2211677639u;
            crcTable[index++] = 325883990u;
            crcTable[index++] = 1684777152u;
            crcTable[index++] = 4251122042u;
            crcTable[index++] = 2321926636u;
            crcTable[index++] = 335633487u;
            crcTable[index++] = 1661365465u;
            crcTable[index++] = 4195302755u;
            crcTable[index++] = 2366115317u;
            crcTable[index++] = 997073096u;
            crcTable[index++] = 1281953886u;
            crcTable[index++] = 3579855332u;
            crcTable[index++] = 2724688242u;
            crcTable[index++] = 1006888145u;
            crcTable[index++] = 1258607687u;
            crcTable[index++] = 3524101629u;
            crcTable[index++] = 2768942443u;
            crcTable[index++] = 901097722u;
            crcTable[index++] = 1119000684u;
            crcTable[index++] = 3686517206u;
            crcTable[index++] = 2898065728u;
            crcTable[index++] = 853044451u;
            crcTable[index++] = 1172266101u;
            crcTable[index++] = 3705015759u;
            crcTable[index++] = 2882616665u;
            crcTable[index++] = 651767980u;
            crcTable[index++] = 1373503546u;
            crcTable[index++] = 3369554304u;
            crcTable[index++] = 3218104598u;
            crcTable[index++] = 565507253u;
            crcTable[index++] = 1454621731u;
            crcTable[index++] = 3485111705u;
            crcTable[index++] = 3099436303u;
            crcTable[index++] = 671266974u;
            crcTable[index++] = 1594198024u;
            crcTable[index++] = 3322730930u;
            crcTable[index++] = 2970347812u;
            crcTable[index++] = 795835527u;
            crcTable[index++] = 1483230225u;
            crcTable[index++] = 3244367275u;
            crcTable[index++] = 3060149565u;
            crcTable[index++] = 1994146192u;
            crcTable[index++] = 31158534u;
            crcTable[index++] = 2563907772u;
            crcTable[index++] = 4023717930u;
            crcTable[index++] = 1907459465u;
            crcTable[index++] = 112637215u;
            crcTable[index++] = 2680153253u;
            crcTable[index++] = 3904427059u;
            crcTable[index++] = 2013776290u;
            crcTable[index++] = 251722036u;
            crcTable[index++] = 2517215374u;
            crcTable[index++] = 3775830040u;
            crcTable[index++] = 2137656763u;
            crcTable[index++] = 141376813u;
            crcTable[index++] = 2439277719u;
            crcTable[index++] = 3865271297u;
            crcTable[index++] = 1802195444u;
            crcTable[index++] = 476864866u;
            crcTable[index++] = 2238001368u;
            crcTable[index++] = 4066508878u;
            crcTable[index++] = 1812370925u;
            crcTable[index++] = 453092731u;
            crcTable[index++] = 2181625025u;
            crcTable[index++] = 4111451223u;
            crcTable[index++] = 1706088902u;
            crcTable[index++] = 314042704u;
            crcTable[index++] = 2344532202u;
            crcTable[index++] = 4240017532u;
            crcTable[index++] = 1658658271u;
            crcTable[index++] = 366619977u;
            crcTable[index++] = 2362670323u;
            crcTable[index++] = 4224994405u;
            crcTable[index++] = 1303535960u;
            crcTable[index++] = 984961486u;
            crcTable[index++] = 2747007092u;
            crcTable[index++] = 3569037538u;
            crcTable[index++] = 1256170817u;
            crcTable[index++] = 1037604311u;
            crcTable[index++] = 2765210733u;
            crcTable[index++] = 3554079995u;
            crcTable[index++] = 1131014506u;
            crcTable[index++] = 879679996u;
            crcTable[index++] = 2909243462u;
            crcTable[index++] = 3663771856u;
            crcTable[index++] = 1141124467u;
            crcTable[index++] = 855842277u;
            crcTable[index++] = 2852801631u;
            crcTable[index++] = 3708648649u;
            crcTable[index++] = 1342533948u;
            crcTable[index++] = 654459306u;
            crcTable[index++] = 3188396048u;
            crcTable[index++] = 3373015174u;
            crcTable[index++] = 1466479909u;
            crcTable[index++] = 544179635u;
            crcTable[index++] = 3110523913u;
            crcTable[index++] = 3462522015u;
            crcTable[index++] = 1591671054u;
            crcTable[index++] = 702138776u;
            crcTable[index++] = 2966460450u;
            crcTable[index++] = 3352799412u;
            crcTable[index++] = 1504918807u;
            crcTable[index++] = 783551873u;
            crcTable[index++] = 3082640443u;
            crcTable[index++] = 3233442989u;
            crcTable[index++] = 3988292384u;
            crcTable[index++] = 2596254646u;
            crcTable[index++] = 62317068u;
            crcTable[index++] = 1957810842u;
            crcTable[index++] = 3939845945u;
            crcTable[index++] = 2647816111u;
            crcTable[index++] = 81470997u;
            crcTable[index++] = 1943803523u;
            crcTable[index++] = 3814918930u;
            crcTable[index++] = 2489596804u;
            crcTable[index++] = 225274430u;
            crcTable[index++] = 2053790376u;
            crcTable[index++] = 3826175755u;
            crcTable[index++] = 2466906013u;
            crcTable[index++] = 167816743u;
            crcTable[index++] = 2097651377u;
            crcTable[index++] = 4027552580u;
            crcTable[index++] = 2265490386u;
            crcTable[index++] = 503444072u;
            crcTable[index++] = 1762050814u;
            crcTable[index++] = 4150417245u;
            crcTable[index++] = 2154129355u;
            crcTable[index++] = 426522225u;
            crcTable[index++] = 1852507879u;
            crcTable[index++] = 4275313526u;
            crcTable[index++] = 2312317920u;
            crcTable[index++] = 282753626u;
            crcTable[index++] = 1742555852u;
            crcTable[index++] = 4189708143u;
            crcTable[index++] = 2394877945u;
            crcTable[index++] = 397917763u;
            crcTable[index++] = 1622183637u;
            crcTable[index++] = 3604390888u;
            crcTable[index++] = 2714866558u;
            crcTable[index++] = 953729732u;
            crcTable[index++] = 1340076626u;
            crcTable[index++] = 3518719985u;
            crcTable[index++] = 2797360999u;
            crcTable[index++] = 1068828381u;
            crcTable[index++] = 1219638859u;
            crcTable[index++] = 3624741850u;
            crcTable[index++] = 2936675148u;
            crcTable[index++] = 906185462u;
            crcTable[index++] = 1090812512u;
            crcTable[index++] = 3747672003u;
            crcTable[index++] = 2825379669u;
            crcTable[index++] = 829329135u;
            crcTable[index++] = 1181335161u;
            crcTable[index++] = 3412177804u;
            crcTable[index++] = 3160834842u;
            crcTable[index++] = 628085408u;
            crcTable[index++] = 1382605366u;
            crcTable[index++] = 3423369109u;
            crcTable[index++] = 3138078467u;
            crcTable[index++] = 570562233u;
            crcTable[index++] = 1426400815u;
            crcTable[index++] = 3317316542u;
            crcTable[index++] = 2998733608u;
            crcTable[index++] = 733239954u;
            crcTable[index++] = 1555261956u;
            crcTable[index++] = 3268935591u;
            crcTable[index++] = 3050360625u;
            crcTable[index++] = 752459403u;
            crcTable[index++] = 1541320221u;
            crcTable[index++] = 2607071920u;
            crcTable[index++] = 3965973030u;
            crcTable[index++] = 1969922972u;
            crcTable[index++] = 40735498u;
            crcTable[index++] = 2617837225u;
            crcTable[index++] = 3943577151u;
            crcTable[index++] = 1913087877u;
            crcTable[index++] = 83908371u;
            crcTable[index++] = 2512341634u;
            crcTable[index++] = 3803740692u;
            crcTable[index++] = 2075208622u;
            crcTable[index++] = 213261112u;
            crcTable[index++] = 2463272603u;
            crcTable[index++] = 3855990285u;
            crcTable[index++] = 2094854071u;
            crcTable[index++] = 198958881u;
            crcTable[index++] = 2262029012u;
            crcTable[index++] = 4057260610u;
            crcTable[index++] = 1759359992u;
            crcTable[index++] = 534414190u;
            crcTable[index++] = 2176718541u;
            crcTable[index++] = 4139329115u;
            crcTable[index++] = 1873836001u;
            crcTable[index++] = 414664567u;
            crcTable[index++] = 2282248934u;
            crcTable[index++] = 4279200368u;
            crcTable[index++] = 1711684554u;
            crcTable[index++] = 285281116u;
            crcTable[index++] = 2405801727u;
            crcTable[index++] = 4167216745u;
            crcTable[index++] = 1634467795u;
            crcTable[index++] = 376229701u;
            crcTable[index++] = 2685067896u;
            crcTable[index++] = 3608007406u;
            crcTable[index++] = 1308918612u;
            crcTable[index++] = 956543938u;
            crcTable[index++] = 2808555105u;
            crcTable[index++] = 3495958263u;
            crcTable[index++] = 1231636301u;
            crcTable[index++] = 1047427035u;
            crcTable[index++] = 2932959818u;
            crcTable[index++] = 3654703836u;
            crcTable[index++] = 1088359270u;
            crcTable[index++] = 936918000u;
            crcTable[index++] = 2847714899u;
            crcTable[index++] = 3736837829u;
            crcTable[index++] = 1202900863u;
            crcTable[index++] = 817233897u;
            crcTable[index++] = 3183342108u;
            crcTable[index++] = 3401237130u;
            crcTable[index++] = 1404277552u;
            crcTable[index++] = 615818150u;
            crcTable[index++] = 3134207493u;
            crcTable[index++] = 3453421203u;
            crcTable[index++] = 1423857449u;
            crcTable[index++] = 601450431u;
            crcTable[index++] = 3009837614u;
            crcTable[index++] = 3294710456u;
            crcTable[index++] = 1567103746u;
            crcTable[index++] = 711928724u;
            crcTable[index++] = 3020668471u;
            crcTable[index++] = 3272380065u;
            crcTable[index++] = 1510334235u;
            crcTable[index++] = 755167117u;
        }

        /// <summary>
        /// Starting from 0 means the first update works on an inverted register of 0xFFFFFFFF. A
        /// checksum with no bytes fed in reads back as 0.
        /// </summary>
        public Crc32Checksum()
        {
            uint initial = 0u;

            state.Value = initial;
            InitializeTable();
        }

        /// <summary>
        /// Widening the uint into a long keeps the result between 0 and 4294967295, with no sign
        /// extension.
        /// </summary>
        public long GetValue()
        {
            long value = state.Value;

            return value;
        }

        /// <summary>
        /// Only the low eight bits of value take part. For example, 0x141 and 0x41 give the same
        /// lookup, and a negative int also contributes only its lowest byte.
        /// </summary>
        public void UpdateByte(int value)
        {
            // self and this are the same object, so state.Value and self.state.Value below read
            // and write one value.
            Crc32Checksum self = this;
            // Undoes the final inversion from the last update, which restores the working register
            // that the table step needs.
            uint masked = self.state.Value ^ XorMask;

            self.state.Value = masked;
            // The index is the low byte of the register XORed with the input byte. With the
            // register at 0xFFFFFFFF and input 0x61, the index is 0xFF ^ 0x61 = 0x9E = 158. The
            // new register is table[158] XORed with 0x00FFFFFF, which is the old register shifted
            // right eight bits.
            uint updated = crcTable[(int)(((long)(ulong)state.Value ^ (long)value) & 255L)] ^ state.Value >> 8;

            self.state.Value = updated;
            // Re-inverting here means the stored value is in finished form again once the call
            // returns, just as UpdateBytes leaves it.
            uint unmasked = self.state.Value ^ XorMask;

            self.state.Value = unmasked;
        }

        /// <summary>
        /// Processes buffer[offset] through buffer[offset + count - 1] with the same table step as
        /// UpdateByte. It inverts only once at the start and once at the end rather than around
        /// each byte. Feeding a slice here gives the same result as feeding its bytes one by one to
        /// UpdateByte.
        /// </summary>
        public void UpdateBytes(byte[] buffer, int offset, int count)
        {
            Crc32Checksum self = this;
            uint masked = self.state.Value ^ XorMask;

            self.state.Value = masked;

            // count is decremented before the test, so the body runs exactly count times. With a
            // count of zero or less it never runs, and the two inversions cancel out, leaving the
            // value unchanged.
            for (; (count = count - 1) >= 0; )
            {
                // offset++ moves to the next input byte after each read. The mask with 16777215u
                // keeps the low 24 bits, which the eight-bit right shift of a uint already
                // guarantees, so it gives the same result as the shift in UpdateByte.
                uint updated = crcTable[((int)state.Value ^ (int)buffer[offset++]) & 255] ^ state.Value >> 8 & 16777215u;

                self.state.Value = updated;
            }

            // Restores the finished form after the whole slice, so GetValue and later updates see
            // a consistent value.
            uint unmasked = self.state.Value ^ XorMask;

            self.state.Value = unmasked;
        }

        /// <summary>
        /// Gives the current checksum as four bytes, most significant byte first. The value from
        /// GetValue fits in 32 bits, so nothing above bit 31 is lost.
        /// </summary>
        public byte[] GetHashBytes()
        {
            long value = GetValue();
            byte[] bytes = new byte[4];
            int index = 0;

            for (; index < 4; )
            {
                // The shift is 24 minus 8 times index. For 0x12345678, index 0 shifts by 24 and
                // gives 0x12, index 1 shifts by 16 and gives 0x34, index 2 shifts by 8 and gives
                // 0x56, and index 3 gives 0x78.
                bytes[index] = (byte)(value >> 24 - 8 * index & 255L);
                index++;
            }

            byte[] result = bytes;

            return result;
        }
    }
}
