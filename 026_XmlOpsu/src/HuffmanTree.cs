/*
 * Builds a two-level lookup table for canonical Huffman codes from per-symbol code lengths, and
 * decodes one symbol at a time from an InputBuffer. The first 512 entries are indexed by the next
 * 9 input bits, which arrive least significant first, so codes are stored bit-reversed. Codes of
 * 10 to 15 bits continue into a subtable reached through their 9-bit prefix. An entry is the
 * symbol shifted left 4 with the code length in the low 4 bits; a negative entry is instead the
 * negated subtable offset shifted left 4 with the subtable's bit width. The two factories build
 * the fixed DEFLATE literal/length and distance tables.
 */
using System;
namespace XmlOpsu {
    internal sealed class HuffmanTree {
        private short[] tree;

        internal static HuffmanTree CreateFixedLiteralTable() {
            byte[] codeLengths;
            HuffmanTree result;
            try {
                codeLengths = new byte[288];
                int i;
                for (i = 0; i < 144; i++) {
                    codeLengths[i] = 8;
                }
                for (i = 144; i < 256; i++) {
                    codeLengths[i] = 9;
                }
                for (i = 256; i < 280; i++) {
                    codeLengths[i] = 7;
                }
                for (i = 280; i < 288; i++) {
                    codeLengths[i] = 8;
                }
                result = new HuffmanTree(codeLengths);
            }
            catch (Command e) {
                // A Command whose hQ() is 101 makes the factory return null; any other Command is
                // rethrown.
                if (e.hQ() == 101) return null;
                throw e;
            }
            return result;
        }
        internal static HuffmanTree CreateFixedDistanceTable() {
            byte[] codeLengths;
            HuffmanTree result;
            try {
                codeLengths = new byte[32];
                for (int i = 0; i < 32; i++) {
                    codeLengths[i] = 5;
                }
                result = new HuffmanTree(codeLengths);
            }
            catch (Command e) {
                if (e.hQ() == 101) return null;
                throw e;
            }
            return result;
        }
        internal HuffmanTree(byte[] codeLengths) {
            this.BuildTree(codeLengths);
        }
        private void BuildTree(byte[] codeLengths) {
            // blCount holds how many symbols have each length; a zero length means the symbol has
            // no code and is not counted.
            int[] blCount = new int[16];
            int i;
            for (i = 0; i < 16; i++) {
                blCount[i] = 0;
            }
            int[] nextCode = new int[16];
            for (i = 0; i < 16; i++) {
                nextCode[i] = 0;
            }
            for (i = 0; i < codeLengths.Length; i++) {
                if (codeLengths[i] > 0) {
                    blCount[codeLengths[i]]++;
                }
            }
            // Codes are kept left-aligned in 16 bits, so a length-n code spans 2^(16-n) and a
            // complete code totals 65536. nextCode records the first code of each length, since
            // canonical codes are handed out in order within a length.
            int code = 0;
            int treeSize = 512;
            int bits;
            for (bits = 1; bits <= 15; bits++) {
                nextCode[bits] = code;
                code += blCount[bits] << 16 - bits;
                // From 10 bits on, masking with 130944 rounds a code down to its 9-bit prefix, a
                // multiple of 128. Each prefix this length adds grows the table by 2^(bits-9)
                // entries, the subtable width these codes need.
                if (bits >= 10) {
                    int start = nextCode[bits] & 130944;
                    int end = code & 130944;
                    treeSize += end - start >> 16 - bits;
                }
            }
            // A usable code sums to a multiple of 32768 no greater than 65536. Any gap or
            // oversubscription fails here, before the table is allocated.
            if ((code & 32767) != 0 || code > 65536) throw new Command(101, "Code lengths don't add up ");
            this.tree = new short[treeSize];
            // Subtables are laid out from offset 512, longest codes first. Because their sizes
            // only shrink, each offset is a multiple of its own size, which lets lookups join
            // offset and index with | rather than +.
            int treePtr = 512;
            // Going from long to short, a prefix shared with a longer length is already claimed:
            // this length's exclusive end equals the longer length's rounded start, so each
            // subtable keeps the width of its longest code.
            for (bits = 15; bits >= 10; bits--) {
                int end = code & 130944;
                code -= blCount[bits] << 16 - bits;
                int start = code & 130944;
                for (i = start; i < end; i += 128) {
                    // i has its low 7 bits clear, so its reversal fits in the 9-bit primary index.
                    this.tree[BitReverser.ReverseBits16(i)] = (short)(-treePtr << 4 | bits);
                    treePtr += 1 << bits - 9;
                }
            }
            for (i = 0; i < codeLengths.Length; i++) {
                bits = codeLengths[i];
                if (bits != 0) {
                    code = nextCode[bits];
                    int revCode = BitReverser.ReverseBits16(code);
                    // A code of n ≤ 9 bits is written to every entry whose low n bits equal it,
                    // because the remaining lookahead bits belong to later symbols; a 7-bit code
                    // fills 4 of the 512 entries.
                    if (bits <= 9) {
                        do {
                            this.tree[revCode] = (short)(i << 4 | bits);
                            revCode += 1 << bits;
                        }
                        while (revCode < 512);
                    }
                    else {
                        // A longer code finds its subtable through its low 9 reversed bits. It
                        // then fills every slot whose index matches its remaining bits, stepping
                        // by 2^bits up to the subtable's width.
                        int subTree = this.tree[revCode & 511];
                        int treeLength = 1 << (subTree & 15);
                        subTree = -(subTree >> 4);
                        do {
                            this.tree[subTree | revCode >> 9] = (short)(i << 4 | bits);
                            revCode += 1 << bits;
                        }
                        while (revCode < treeLength);
                    }
                    // Moves to the next canonical code of this length.
                    nextCode[bits] = code + (1 << 16 - bits);
                }
            }
        }
        /// <summary>
        /// Returns the symbol and consumes its bits, or returns -1 without consuming anything when
        /// the buffered input cannot yet hold a whole code.
        /// </summary>
        public int DecodeSymbol(InputBuffer input) {
            int lookahead = input.PeekBits(9);
            if (lookahead >= 0) {
                int symbol = this.tree[lookahead];
                if (symbol >= 0) {
                    input.SkipBits(symbol & 15);
                    return symbol >> 4;
                }
                int subTree = -(symbol >> 4);
                int bitLength = symbol & 15;
                lookahead = input.PeekBits(bitLength);
                if (lookahead >= 0) {
                    symbol = this.tree[subTree | lookahead >> 9];
                    input.SkipBits(symbol & 15);
                    return symbol >> 4;
                }
                // With fewer bits than the subtable width, the lookup uses the bits present, and
                // the missing high bits read as zero. This works because entries are replicated
                // across those bits, but it only counts if the found code is no longer than what
                // is buffered.
                int available = input.GetBitCount();
                lookahead = input.PeekBits(available);
                symbol = this.tree[subTree | lookahead >> 9];
                if ((symbol & 15) > available) return -1;
                input.SkipBits(symbol & 15);
                return symbol >> 4;
            }
            // Same fallback for the primary table when fewer than 9 bits are buffered; a subtable
            // pointer here also yields -1.
            int bitsAvailable = input.GetBitCount();
            lookahead = input.PeekBits(bitsAvailable);
            int value = this.tree[lookahead];
            if (value >= 0 && (value & 15) <= bitsAvailable) {
                input.SkipBits(value & 15);
                return value >> 4;
            }
            return -1;
        }
        internal static void ApplyPadding(System.Security.Cryptography.SymmetricAlgorithm algorithm, System.Security.Cryptography.PaddingMode mode, int key1, int key2) {
            algorithm.Padding = mode;
        }
        internal static System.Net.WebResponse FinishResponse(System.Net.WebRequest request, System.IAsyncResult result, int key1, int key2) {
            return request.EndGetResponse(result);
        }
    }
}
