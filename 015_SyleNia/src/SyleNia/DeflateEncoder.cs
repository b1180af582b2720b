/*
 * Buffers the symbols of one deflate block and writes them as a block with dynamic Huffman codes.
 * AddLiteral and AddMatch store each symbol and count it in the literal/length and distance
 * encoders, and both return true once the buffer is full. WriteBlock builds the codes, writes the
 * header and code-length tables, then replays the stored symbols into the BitWriter. WriteBlock
 * does not clear SymbolCount or the encoders, so Reset must run before the next block is
 * collected.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
namespace  SyleNia
{
	/// <summary>
	/// Collects literals and length/distance pairs and writes them as a deflate block with dynamic Huffman codes.
	/// </summary>
	internal sealed class DeflateEncoder {
		/// <summary>
		/// Capacity of the symbol buffer; adding again after the add methods report full, without
		/// Reset, would index past the arrays.
		/// </summary>
		public const int BufferSize = 16384;
		internal TreeEncoder LiteralLengthTree;
		internal TreeEncoder DistanceTree;
		internal HuffmanEncoder BitLengthTreeField;
		/// <summary>
		/// Per symbol, either the literal byte or the match length minus 3 (0..255), paired by
		/// index with Distances.
		/// </summary>
		internal byte[] Literals;
		/// <summary>
		/// Match distance per symbol, 0 marking a literal; a distance of 32768 is stored as -32768
		/// and is recovered by the &amp; 65535 mask in WriteBlock.
		/// </summary>
		internal short[] Distances;
		internal int SymbolCount;
		/// <summary>
		/// Deflate's transmission order for code-length code lengths, which lets trailing zero
		/// entries be dropped from the header.
		/// </summary>
		internal byte[] CodeLengthOrder = new byte[19];
		public DeflateEncoder() {
			CodeLengthOrder[0] = (16);
			CodeLengthOrder[1] = (17);
			CodeLengthOrder[2] = (18);
			CodeLengthOrder[3] = (0);
			CodeLengthOrder[4] = (8);
			CodeLengthOrder[5] = (7);
			CodeLengthOrder[6] = (9);
			CodeLengthOrder[7] = (6);
			CodeLengthOrder[8] = (10);
			CodeLengthOrder[9] = (5);
			CodeLengthOrder[10] = (11);
			CodeLengthOrder[11] = (4);
			CodeLengthOrder[12] = (12);
			CodeLengthOrder[13] = (3);
			CodeLengthOrder[14] = (13);
			CodeLengthOrder[15] = (2);
			CodeLengthOrder[16] = (14);
			CodeLengthOrder[17] = (1);
			CodeLengthOrder[18] = (15);
			// 286 literal/length symbols and 30 distance symbols with codes up to 15 bits; 19
			// code-length symbols up to 7 bits.
			LiteralLengthTree = new TreeEncoder((286), (15));
			DistanceTree = new TreeEncoder((30), (15));
			BitLengthTreeField = new HuffmanEncoder((19), (7));
			Literals = new byte[BufferSize];
			Distances = new short[BufferSize];
			SymbolCount = 0;
		}
		/// <summary>
		/// New encoders restart all frequencies at zero.
		/// </summary>
		public void Reset() {
			LiteralLengthTree = new TreeEncoder((286), (15));
			DistanceTree = new TreeEncoder((30), (15));
			BitLengthTreeField = new HuffmanEncoder((19), (7));
			
			int index = 0;
			while (index < BufferSize) {
				Literals[index] = (0);
				Distances[index] = (0);
				index++;
			}
			
			SymbolCount = 0;
		}
		/// <summary>
		/// Maps a stored length (match length minus 3) to its symbol; each halving above 7 moves up
		/// a group of four codes. Example: 10 halves once to 5 with code 261, giving 266; 255
		/// (length 258) maps to 285.
		/// </summary>
		private int GetLengthCode(int length) {
			int code;
			int result;
			if (!length.Equals(255)) {
				code = (257);
				while (length >= 8)
				{
					code += 4;
					length >>= 1;
				}
				result = code + length;
			}
			else {
				result = (285);
			}
			
			return result;
		}
		/// <summary>
		/// Finds the distance symbol by a binary search on distance-1, where a shift of k bits adds
		/// 2k to the code. Example: distance 5 becomes 4, which exceeds 3, so code 2 and 4&gt;&gt;1
		/// = 2, giving 4.
		/// </summary>
		private int GetDistanceCode(int distance) {
			distance--;
			int code = 0;
			int result;
			if (!((distance <= 511)))
			{
				code += 16;
				distance >>= 8;
			}
			
			if (!((distance <= 31)))
			{
				code += 8;
				distance >>= 4;
			}
			
			if (!((distance <= 7)))
			{
				code += 4;
				distance >>= 2;
			}
			
			if (!((distance <= 3)))
			{
				code += 2;
				distance >>= 1;
			}
			
			result = code + distance;
			
			return result;
		}
		public bool AddLiteral(int literal) {
			Literals[SymbolCount] = (byte) (literal);
			Distances[SymbolCount] = (0);
			SymbolCount++;
			
			((HuffmanEncoder) (LiteralLengthTree)).Frequencies[literal]++;
			bool full = SymbolCount.Equals(BufferSize);
			
			return full;
		}
		/// <summary>
		/// length must be 3..258 so that length-3 fits in a byte.
		/// </summary>
		public bool AddMatch(int length, int distance) {
			Literals[SymbolCount] = (byte) (length - 3);
			Distances[SymbolCount] = (short) (distance);
			SymbolCount++;
			((HuffmanEncoder) (LiteralLengthTree)).Frequencies[GetLengthCode(length - 3)]++;
			((HuffmanEncoder) (DistanceTree)).Frequencies[GetDistanceCode(distance)]++;
			bool full = (SymbolCount.Equals(BufferSize));
			return full;
		}
		/// <summary>
		/// The end-of-block symbol is counted first so it gets a code. The bit-length encoder is
		/// built only after both trees have been passed to it through CountSymbols.
		/// </summary>
		public void WriteBlock(BitWriter writer, bool last) {
			
			((HuffmanEncoder) (LiteralLengthTree)).Frequencies[(256)]++;
			LiteralLengthTree.WriteBlock();
			DistanceTree.WriteBlock();
			LiteralLengthTree.EncodeLengths();
			DistanceTree.EncodeLengths();
			LiteralLengthTree.CountSymbols(BitLengthTreeField);
			DistanceTree.CountSymbols(BitLengthTreeField);
			BitLengthTreeField.WriteBlock();
			// Trims zero-length entries from the end of CodeLengthOrder, keeping at least 4; a
			// nonzero length at index i sets codeCount to i+1, which ends the loop.
			int codeCount = (4);
			int index = (18);
			
			while (index > codeCount) {
				if ((BitLengthTreeField.Lengths[CodeLengthOrder[index]]).Equals((0))) {
					index--;
					
				}else {
					codeCount = index + 1;
				}
			}
			
			// Final-block bit, block type 2 (dynamic Huffman), then HLIT, HDIST and HCLEN as
			// counts minus 257, 1 and 4.
			writer.WriteBits(((last) ? (1) : (0)), (1));
			writer.WriteBits((2), (2));
			writer.WriteBits(LiteralLengthTree.CountCodes() - 257, (5));
			writer.WriteBits(DistanceTree.CountCodes() - 1, (5));
			writer.WriteBits(codeCount - 4, (4));
			
			index = 0;
			while (index < codeCount) {
				writer.WriteBits(BitLengthTreeField.Lengths[CodeLengthOrder[index]], (3));
				index++;
			}
			
			LiteralLengthTree.Write(writer, BitLengthTreeField);
			DistanceTree.Write(writer, BitLengthTreeField);
			
			LiteralLengthTree.SetSink(writer);
			DistanceTree.SetSink(writer);
			
			index = 0;
			while (index < SymbolCount) {
				if ((Distances[index]).Equals((0))) {
					LiteralLengthTree.WriteSymbol(Literals[index] & 255);
					
				}else {
					int length = Literals[index] & 255;
					int distance = Distances[index] & 65535;
					int lengthCode = GetLengthCode(length);
					int distanceCode = GetDistanceCode(distance);
					LiteralLengthTree.WriteSymbol(lengthCode);
					// Codes 261..284 carry (code-261)/4 extra bits from the low bits of the stored
					// length; code 266 carries 1, so stored length 10 writes 0.
					if (!((lengthCode < (261)) || (lengthCode > (284))))
					{
						int extraBits = (lengthCode - 261) / 4;
						writer.WriteBits(length & ((1 << extraBits) - 1), extraBits);
					}
					
					DistanceTree.WriteSymbol(distanceCode);
					// Codes 4 and up carry (code-2)/2 extra bits from distance-1; distance 5 gives
					// code 4, with one extra bit of value 0.
					if (!((distanceCode < (4))))
					{
						int extraBits = (distanceCode - 2) / 2;
						writer.WriteBits((distance - 1) & ((1 << extraBits) - 1), extraBits);
					}
					
				}
				
				index++;
			}
			
			LiteralLengthTree.WriteSymbol(256);
		}

		/// <summary>
		/// The two trailing parameters are not read.
		/// </summary>
		internal static char TransformChar(char value, int unusedKey, char unusedSalt) {
			return char.ToUpper(value);
		}

		internal static System.Diagnostics.TraceListenerCollection GetTraceListeners(short unusedKey, char unusedSalt) {
			return System.Diagnostics.Trace.Listeners;
		}
	}
}
