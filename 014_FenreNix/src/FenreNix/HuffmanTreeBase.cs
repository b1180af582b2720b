using System;

namespace FenreNix {
    /// <summary>
    /// A Huffman code of the deflate encoder: Frequencies counts each symbol, BuildTree builds the code lengths Lengths
    /// (no longer than the maximum) and their canonical codes, SetOutput names the output and WriteSymbol writes a
    /// symbol's code to it.
    /// </summary>
    internal class HuffmanTreeBase
    {
        internal int[] Frequencies;
        internal byte[] Lengths;
        internal short[] codes;
        internal int maxLength;
        internal BitBuffer output;

        public HuffmanTreeBase(int size, int maxLength)
        {
            Frequencies = new int[size];
            Lengths = new byte[size];
            codes = new short[size];
            this.maxLength = maxLength;
        }

        /// <summary>
        /// Builds the code lengths from the counts, halving the counts until no code is longer
        /// than the maximum; at least two symbols get a code, as decoders want a complete code.
        /// </summary>
        public void BuildTree()
        {
            int[] counts = (int[])Frequencies.Clone();
            int used = 0;
            for (int index = 0; index < counts.Length; index++) {
                if (counts[index] > 0) {
                    used++;
                }
            }
            for (int index = 0; used < 2 && index < counts.Length; index++) {
                if (counts[index] == 0) {
                    counts[index] = 1;
                    used++;
                }
            }
            while (!BuildLengths(counts)) {
                for (int index = 0; index < counts.Length; index++) {
                    if (counts[index] > 0) {
                        counts[index] = (counts[index] + 1) / 2;
                    }
                }
            }
            BuildCodes();
        }

        private bool BuildLengths(int[] counts)
        {
            int size = counts.Length;
            long[] weight = new long[2 * size];
            int[] parent = new int[2 * size];
            int[] heap = new int[2 * size];
            int heapCount = 0;
            for (int index = 0; index < size; index++) {
                if (counts[index] > 0) {
                    weight[index] = counts[index];
                    heap[heapCount++] = index;
                }
            }
            int next = size;
            while (heapCount > 1) {
                int first = TakeLightest(heap, ref heapCount, weight);
                int second = TakeLightest(heap, ref heapCount, weight);
                weight[next] = weight[first] + weight[second];
                parent[first] = next;
                parent[second] = next;
                heap[heapCount++] = next;
                next++;
            }
            int root = next - 1;
            bool fits = true;
            for (int index = 0; index < size; index++) {
                int length = 0;
                if (counts[index] > 0) {
                    for (int node = index; node != root; node = parent[node]) {
                        length++;
                    }
                }
                if (length > maxLength) {
                    fits = false;
                }
                Lengths[index] = (byte)length;
            }
            return fits;
        }

        private static int TakeLightest(int[] heap, ref int heapCount, long[] weight)
        {
            int best = 0;
            for (int index = 1; index < heapCount; index++) {
                if (weight[heap[index]] < weight[heap[best]]) {
                    best = index;
                }
            }
            int node = heap[best];
            heap[best] = heap[--heapCount];
            return node;
        }

        /// <summary>
        /// Gives the canonical codes of RFC 1951, bit-reversed, as BitBuffer writes from the lowest bit up.
        /// </summary>
        private void BuildCodes()
        {
            int[] lengthCount = new int[maxLength + 1];
            for (int index = 0; index < Lengths.Length; index++) {
                lengthCount[Lengths[index]]++;
            }
            lengthCount[0] = 0;
            int[] nextCode = new int[maxLength + 1];
            int code = 0;
            for (int length = 1; length <= maxLength; length++) {
                code = (code + lengthCount[length - 1]) << 1;
                nextCode[length] = code;
            }
            for (int index = 0; index < Lengths.Length; index++) {
                int length = Lengths[index];
                if (length == 0) {
                    continue;
                }
                int value = nextCode[length]++;
                int reversed = 0;
                for (int bit = 0; bit < length; bit++) {
                    reversed = (reversed << 1) | ((value >> bit) & 1);
                }
                codes[index] = (short)reversed;
            }
        }

        /// <summary>
        /// The number of code lengths to send: up to the last symbol that has a code.
        /// </summary>
        public int GetLengthCount()
        {
            int count = Lengths.Length;
            while (count > 1 && Lengths[count - 1] == 0) {
                count--;
            }
            return count;
        }

        public void SetOutput(BitBuffer output)
        {
            this.output = output;
        }

        public void WriteSymbol(int symbol)
        {
            output.WriteBits(codes[symbol] & 0xffff, Lengths[symbol]);
        }
    }
}
