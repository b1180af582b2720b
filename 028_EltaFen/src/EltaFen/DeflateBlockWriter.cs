/*
 * Buffers the literals and matches of one DEFLATE block and writes them out as a dynamic-Huffman
 * block. TallyLiteral and TallyMatch record each item and count its symbol in the literal/length
 * and distance trees. When a tally reports the buffer full, or the caller ends the block,
 * WriteBlock builds the trees, sends the header and the code lengths, and then replays the buffer.
 * Reset must follow each WriteBlock, because frequencies and run-length state would otherwise
 * carry into the next block.
 */
namespace EltaFen
{
	internal sealed class DeflateBlockWriter
	{
		public const int BufferSize = 16384;

		internal SymbolTree literalTree;

		internal SymbolTree distanceTree;

		internal HuffmanTree codeLengthTree;

		internal byte[] literalBuffer;

		internal short[] distances;

		internal int bufferCount;

		/// <summary>
		/// The order in which DEFLATE sends the 3-bit code-length-code lengths, so that trailing
		/// zero entries can be left out (see the lengthCodes loop in WriteBlock).
		/// </summary>
		internal byte[] CodeLengthOrder = new byte[19];

		public DeflateBlockWriter()
		{
			this.CodeLengthOrder[0] = 16;
			this.CodeLengthOrder[1] = 17;
			this.CodeLengthOrder[2] = 18;
			this.CodeLengthOrder[3] = 0;
			this.CodeLengthOrder[4] = 8;
			this.CodeLengthOrder[5] = 7;
			this.CodeLengthOrder[6] = 9;
			this.CodeLengthOrder[7] = 6;
			this.CodeLengthOrder[8] = 10;
			this.CodeLengthOrder[9] = 5;
			this.CodeLengthOrder[10] = 11;
			this.CodeLengthOrder[11] = 4;
			this.CodeLengthOrder[12] = 12;
			this.CodeLengthOrder[13] = 3;
			this.CodeLengthOrder[14] = 13;
			this.CodeLengthOrder[15] = 2;
			this.CodeLengthOrder[16] = 14;
			this.CodeLengthOrder[17] = 1;
			this.CodeLengthOrder[18] = 15;
			this.literalTree = new SymbolTree(286, 15);
			this.distanceTree = new SymbolTree(30, 15);
			this.codeLengthTree = new HuffmanTree(19, 7);
			this.literalBuffer = new byte[BufferSize];
			this.distances = new short[BufferSize];
			this.bufferCount = 0;
		}

		/// <summary>
		/// Replaces all three trees with fresh ones, so frequencies, lengths and
		/// SymbolTree.symbolCount start from zero again; it must run after each WriteBlock.
		/// </summary>
		public void Reset()
		{
			this.literalTree = new SymbolTree(286, 15);
			this.distanceTree = new SymbolTree(30, 15);
			this.codeLengthTree = new HuffmanTree(19, 7);
			for (int i = 0; i < BufferSize; i++)
			{
				this.literalBuffer[i] = 0;
				this.distances[i] = 0;
			}
			this.bufferCount = 0;
		}

		/// <summary>
		/// Maps a match length already reduced by 3 (0..255) to a literal/length symbol; each
		/// halving at 8 or more moves the base up four codes. Example: length 13 is stored as 10,
		/// one halving gives 5 and base 261, so the code is 266. The value 255 (length 258) has its
		/// own code, 285.
		/// </summary>
		private int GetLengthCode(int length)
		{
			int code;
			bool flag = length == 255;
			if (flag)
			{
				code = 285;
			}
			else
			{
				int baseCode = 257;
				while (length >= 8)
				{
					baseCode += 4;
					length >>= 1;
				}
				code = baseCode + length;
			}
			return code;
		}

		/// <summary>
		/// Maps a distance of 1..32768 to a distance symbol 0..29 by shifting distance-1 down in
		/// stages and adding two codes per shifted bit. Example: distance 1000 gives 999, which is
		/// over 511, so base 16 and 999&gt;&gt;8 = 3; no later test fires, so the code is 19.
		/// </summary>
		private int GetDistanceCode(int distance)
		{
			distance--;
			int baseCode = 0;
			bool flag = distance > 511;
			if (flag)
			{
				baseCode += 16;
				distance >>= 8;
			}
			flag = distance > 31;
			if (flag)
			{
				baseCode += 8;
				distance >>= 4;
			}
			flag = distance > 7;
			if (flag)
			{
				baseCode += 4;
				distance >>= 2;
			}
			flag = distance > 3;
			if (flag)
			{
				baseCode += 2;
				distance >>= 1;
			}
			return baseCode + distance;
		}

		/// <summary>
		/// A distance of 0 marks a literal. Returns true once the buffer holds BufferSize entries;
		/// the caller must then write the block before tallying again, because the next call would
		/// index past the arrays.
		/// </summary>
		public bool TallyLiteral(int literal)
		{
			this.literalBuffer[this.bufferCount] = (byte)literal;
			this.distances[this.bufferCount] = 0;
			this.bufferCount++;
			this.literalTree.Frequencies[literal]++;
			return this.bufferCount == BufferSize;
		}

		/// <summary>
		/// Stores length-3, which fits a byte for lengths 3..258, with the distance beside it. A
		/// distance of 32768 wraps to a negative short, and WriteBlock masks it back with 65535.
		/// </summary>
		public bool TallyMatch(int length, int distance)
		{
			this.literalBuffer[this.bufferCount] = (byte)(length - 3);
			this.distances[this.bufferCount] = (short)distance;
			this.bufferCount++;
			this.literalTree.Frequencies[this.GetLengthCode(length - 3)]++;
			this.distanceTree.Frequencies[this.GetDistanceCode(distance)]++;
			return this.bufferCount == BufferSize;
		}

		public void WriteBlock(OutputBitBuffer output, bool isFinal)
		{
			// Counts one end-of-block symbol, so symbol 256 always receives a code.
			this.literalTree.Frequencies[256]++;
			this.literalTree.BuildTree();
			this.distanceTree.BuildTree();
			this.literalTree.EncodeLengths();
			this.distanceTree.EncodeLengths();
			// The run-length symbols of both trees feed one code-length tree, which must be built
			// before its lengths are sent.
			this.literalTree.CountCodeFrequencies(this.codeLengthTree);
			this.distanceTree.CountCodeFrequencies(this.codeLengthTree);
			this.codeLengthTree.BuildTree();
			// Sends the code-length-code lengths up to the last nonzero one in CodeLengthOrder,
			// never fewer than 4. The loop stops at the first hit because lengthCodes then exceeds
			// i.
			int lengthCodes = 4;
			for (int i = 18; i >= lengthCodes; i--)
			{
				bool flag = this.codeLengthTree.CodeLengths[(int)this.CodeLengthOrder[i]] != 0;
				if (flag)
				{
					lengthCodes = i + 1;
				}
			}
			// Block header: the final flag, block type 2 (dynamic Huffman), then the symbol counts
			// minus their minimums as DEFLATE's HLIT, HDIST and HCLEN fields.
			output.PutBits(isFinal ? 1 : 0, 1);
			output.PutBits(2, 2);
			output.PutBits(this.literalTree.CountCodeLengths() - 257, 5);
			output.PutBits(this.distanceTree.CountCodeLengths() - 1, 5);
			output.PutBits(lengthCodes - 4, 4);
			for (int j = 0; j < lengthCodes; j++)
			{
				output.PutBits((int)this.codeLengthTree.CodeLengths[(int)this.CodeLengthOrder[j]], 3);
			}
			this.literalTree.WriteEncodedLengths(output, this.codeLengthTree);
			this.distanceTree.WriteEncodedLengths(output, this.codeLengthTree);
			this.literalTree.SetBitWriter(output);
			this.distanceTree.SetBitWriter(output);
			// Replays the buffer. Distance 0 means a literal; otherwise the byte holds length-3,
			// and both codes are derived again from the stored values.
			for (int k = 0; k < this.bufferCount; k++)
			{
				bool flag2 = this.distances[k] == 0;
				if (flag2)
				{
					this.literalTree.WriteSymbol((int)this.literalBuffer[k] & 255);
				}
				else
				{
					int length = (int)this.literalBuffer[k] & 255;
					int distance = (int)this.distances[k] & 65535;
					int lengthCode = this.GetLengthCode(length);
					int distanceCode = this.GetDistanceCode(distance);
					this.literalTree.WriteSymbol(lengthCode);
					bool flag3 = lengthCode >= 261 && lengthCode <= 284;
					if (flag3)
					{
						// Codes 261..284 carry (code-261)/4 extra bits, which are the low bits of
						// length-3; for example, code 266 sends one bit.
						int extra = (lengthCode - 261) / 4;
						output.PutBits(length & (1 << extra) - 1, extra);
					}
					this.distanceTree.WriteSymbol(distanceCode);
					bool flag4 = distanceCode >= 4;
					if (flag4)
					{
						// Distance codes 4 and above carry (code-2)/2 extra bits taken from
						// distance-1; for example, code 19 sends 8 bits.
						int extra2 = (distanceCode - 2) / 2;
						output.PutBits(distance - 1 & (1 << extra2) - 1, extra2);
					}
				}
			}
			// End-of-block symbol.
			this.literalTree.WriteSymbol(256);
		}
	}
}
