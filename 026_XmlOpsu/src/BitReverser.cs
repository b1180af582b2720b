/*
 * Reverses the bit order of 16-bit values using a 16-entry table of reversed nibbles, which the
 * static constructor fills once. HuffmanTree uses it to turn codes into the
 * least-significant-bit-first order that its lookup table is indexed by.
 */
namespace XmlOpsu {
    internal sealed class BitReverser {
        private static byte[] nibbleReverse;
        static BitReverser() {
            nibbleReverse = new byte[16];
            nibbleReverse[0] = 0;
            nibbleReverse[1] = 8;
            nibbleReverse[2] = 4;
            nibbleReverse[3] = 12;
            // Each nibble's reversal follows from its low two bits: setting bit 2 adds 2, bit 3
            // adds 1, and both add 3. For example, 5 (0101) becomes 8+2 = 10 (1010).
            for (int i = 0; i < 4; i++) {
                nibbleReverse[4 + i] = (byte)(nibbleReverse[i] + 2 & 15);
                nibbleReverse[8 + i] = (byte)(nibbleReverse[i] + 1 & 15);
                nibbleReverse[12 + i] = (byte)(nibbleReverse[i] + 3 & 15);
            }
        }
        public static short ReverseBits16(int value) {
            // The lowest nibble, reversed, becomes the highest, and so on up. The value must be in
            // 0..65535, because the top nibble indexes the table unmasked. Example: 0x0080 gives
            // 0x0100.
            short result = (short)(nibbleReverse[value & 15] << 12 | nibbleReverse[value >> 4 & 15] << 8 | nibbleReverse[value >> 8 & 15] << 4 | nibbleReverse[value >> 12] & 15);
            return result;
        }
    }
}
