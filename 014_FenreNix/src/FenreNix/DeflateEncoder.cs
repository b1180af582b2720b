/*
 * Collects literals and back-references for one DEFLATE block and writes them as a block with
 * dynamic Huffman codes in the RFC 1951 layout. AddLiteral and AddMatch store tokens in two
 * parallel buffers and count symbol frequencies in the literal/length and distance trees; each
 * returns true once the 16384-entry buffer is full. FlushBlock builds both trees, run-length
 * encodes their code lengths, builds the code-length tree from those tokens, then writes the
 * header, the code lengths and the buffered tokens. FlushBlock leaves buffers and trees as they
 * are; Reset is what clears them.
 */
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace FenreNix {
    internal sealed class DeflateEncoder
    {
        /// <summary>
        /// Capacity of both token buffers; AddLiteral and AddMatch do not check it, so the caller
        /// must flush when either returns true.
        /// </summary>
        public const int WindowSize=16384;
        internal HuffmanTree2 literalTree;
        internal HuffmanTree2 distanceTree;
        internal HuffmanTreeBase bitLengthTree;
        internal byte[] symbolBuffer;
        /// <summary>
        /// Distance of each buffered match, or 0 for a literal; FlushBlock treats 0 as marking a
        /// literal.
        /// </summary>
        internal short[] distanceBuffer;
        internal int bufferCount;
        /// <summary>
        /// Order in which RFC 1951 sends the 19 code-length code lengths, so the ones most often
        /// zero come last and can be cut off.
        /// </summary>
        internal byte[] bitLengthOrder = new byte[19];
        public DeflateEncoder()
        {
            bitLengthOrder[0]  = 16;
            bitLengthOrder[1]  = 17;
            bitLengthOrder[2]  = 18;
            bitLengthOrder[3]  = 0;
            bitLengthOrder[4]  = 8;
            bitLengthOrder[5]  = 7;
            bitLengthOrder[6]  = 9;
            bitLengthOrder[7]  = 6;
            bitLengthOrder[8]  = 10;
            bitLengthOrder[9]  = 5;
            bitLengthOrder[10] = 11;
            bitLengthOrder[11] = 4;
            bitLengthOrder[12] = 12;
            bitLengthOrder[13] = 3;
            bitLengthOrder[14] = 13;
            bitLengthOrder[15] = 2;
            bitLengthOrder[16] = 14;
            bitLengthOrder[17] = 1;
            bitLengthOrder[18] = 15;

            // 286 literal/length and 30 distance symbols with codes up to 15 bits, and 19
            // code-length symbols with codes up to 7 bits, as the DEFLATE format defines.
            literalTree=new HuffmanTree2(286,15);
            distanceTree=new HuffmanTree2(30,15);
            bitLengthTree=new HuffmanTreeBase(19,7);
            symbolBuffer=new byte[WindowSize];
            distanceBuffer=new short[WindowSize];
            bufferCount = 0;
        }
        public void Reset()
        {
            literalTree=new HuffmanTree2(286,15);
            distanceTree=new HuffmanTree2(30,15);
            bitLengthTree=new HuffmanTreeBase(19,7);
            for (int index=0; index<WindowSize; index++) {
                symbolBuffer[index] = 0;
                distanceBuffer[index] = 0;
            }
            bufferCount = 0;
        }

        /// <summary>
        /// Maps a match length minus 3 (0 to 255) to its literal/length symbol. Each halving of the
        /// value adds 4, the number of codes per extra-bit size; for example 10 gives 257+4+5 =
        /// 266, the code for lengths 13 and 14. The value 255, length 258, has its own code 285.
        /// </summary>
        private int LengthCode(int value)
        {
            if (value == 255) {
                return 285;
            }
            int code=257;
            while (value >= 8) {
                code+=4;
                value>>=1;
            }
            return code + value;
        }
        /// <summary>
        /// Maps a distance to its distance symbol by working on distance minus 1: each test narrows
        /// the range and adds to the code, two codes per extra-bit size. For example 1000 becomes
        /// 999, which is over 511, so code 16 and 999&gt;&gt;8 = 3, giving 19, the code for
        /// distances 769 to 1024.
        /// </summary>
        private int DistanceCode(int distance)
        {
            distance--;
            int code=0;
            if (distance > 511) {
                code+=16;
                distance>>=8;
            }
            if (distance > 31) {
                code+=8;
                distance>>=4;
            }
            if (distance > 7) {
                code+=4;
                distance>>=2;
            }
            if (distance > 3) {
                code+=2;
                distance>>=1;
            }
            return code + distance;
        }
        /// <summary>
        /// Stores a literal byte with distance 0 and counts it; returns true when the buffer has
        /// just filled.
        /// </summary>
        public bool AddLiteral(int symbol)
        {
            symbolBuffer[bufferCount] = (byte) symbol;
            distanceBuffer[bufferCount] = 0;
            bufferCount++;
            literalTree.Frequencies[symbol]++;
            return bufferCount == WindowSize;
        }
        public bool AddMatch(int length,int distance)
        {
            // The length is stored minus 3 so lengths 3 to 258 fit a byte; FlushBlock passes this
            // stored value straight to LengthCode.
            symbolBuffer[bufferCount] = (byte) (length - 3);
            distanceBuffer[bufferCount] = (short) distance;
            bufferCount++;
            literalTree.Frequencies[LengthCode(length - 3)]++;
            distanceTree.Frequencies[DistanceCode(distance)]++;
            return bufferCount == WindowSize;
        }

        //Flushes all the buffered data to the output.
        public void FlushBlock(BitBuffer output, bool isFinal)
        {
            //Add end reference
            literalTree.Frequencies[256]++;

            // Code lengths must exist before Tokenize can run-length encode them, and the
            // code-length tree can only be built after both trees' tokens are counted into it, so
            // these steps keep this order.
            literalTree.BuildTree();
            distanceTree.BuildTree();

            literalTree.Tokenize();
            distanceTree.Tokenize();

            literalTree.CountFrequencies(bitLengthTree);
            distanceTree.CountFrequencies(bitLengthTree);

            bitLengthTree.BuildTree();

            // At least 4 code-length entries are always sent. The scan stops at the last nonzero
            // entry in transmission order, and if none from index 4 on is nonzero it stays 4.
            int codeCount=4;
            for (int index=18; index >= codeCount; index--) {
                if (bitLengthTree.Lengths[bitLengthOrder[index]] != 0) {
                    codeCount=index + 1;
                    break;
                }
            }
            // Header: BFINAL bit, BTYPE 2 for dynamic codes, then HLIT, HDIST and HCLEN, each sent
            // as its count minus the format's minimum of 257, 1 and 4.
            output.WriteBits(isFinal ? 1 : 0,1);
            output.WriteBits(2,2);
            output.WriteBits(literalTree.GetLengthCount() - 257,5);
            output.WriteBits(distanceTree.GetLengthCount() - 1,5);
            output.WriteBits(codeCount - 4,4);

            //Output tree code scramble table
            for (int index=0; index<codeCount; index++) {
                // Each code-length code length fits 3 bits because bitLengthTree was built with a
                // 7-bit limit.
                output.WriteBits(bitLengthTree.Lengths[bitLengthOrder[index]],3);
            }

            //Output tree code table
            literalTree.WriteTokens(output,bitLengthTree);
            distanceTree.WriteTokens(output,bitLengthTree);

            //Output the compressed data
            literalTree.SetOutput(output);
            distanceTree.SetOutput(output);
            for (int index=0; index<bufferCount; index++) {
                if (distanceBuffer[index]==0) {
                    literalTree.WriteSymbol(symbolBuffer[index] & 0xff);
                } else {
                    int length=symbolBuffer[index] & 0xff;
                    int distance=distanceBuffer[index] & 0xffff;
                    int lengthCode=LengthCode(length);
                    int distanceCode=DistanceCode(distance);
                    literalTree.WriteSymbol(lengthCode);
                    // Length codes 261 to 284 carry (code-261)/4 extra bits; for stored value 10
                    // (length 13) the code is 266, so 1 extra bit holding 10 & 1 = 0. Lower codes
                    // and 285 carry none.
                    if (lengthCode >= 261 && lengthCode <= 284) {
                        int extraBits=(lengthCode-261)/4;
                        output.WriteBits(length & ((1<<extraBits)-1),extraBits);
                    }
                    distanceTree.WriteSymbol(distanceCode);
                    // Distance codes 4 and up carry (code-2)/2 extra bits taken from distance
                    // minus 1; for distance 1000, code 19 has 8 extra bits holding 999 & 255 =
                    // 231.
                    if (distanceCode >= 4) {
                        int extraBits=(distanceCode-2)/2;
                        output.WriteBits(((distance-1)) & ((1<<extraBits)-1),extraBits);
                    }
                }
            }
            // Symbol 256 ends the block, matching the frequency counted at the start of
            // FlushBlock.
            literalTree.WriteSymbol(256);
        }

        internal static void WriteHeader<T0>(T0 algorithm,int blockSize,char check1,char check2) where T0:SymmetricAlgorithm
        {
            algorithm.BlockSize=blockSize;
        }

        /// <summary>
        /// Casts text to string, so any other reference type throws InvalidCastException and a null
        /// text throws NullReferenceException.
        /// </summary>
        internal static int IndexOfChar<T0>(T0 text,char value,int startIndex,short check1,char check2) where T0:class
        {
            return ((string)((object)text)).IndexOf(value,startIndex);
        }

        internal static int GetCaptureLength<T0>(T0 capture,char check,int value) where T0:Capture
        {
            return capture.Length;
        }
    }
}
