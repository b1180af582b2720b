using System;
using System.Security.Cryptography;

namespace XmlOpsu {
	// Inflates DEFLATE-compressed data block by block.
	internal sealed class Inflater {
		// decoding state of the current block
		protected internal int BlockState;
		// decoding phase inside a Huffman block
		internal int BlockPhase;
		// compressed input bits
		protected internal InputBuffer Input;
		// window holding uncompressed data
		protected internal OutputWindow Output;
		// number of compressed bytes supplied
		protected internal int TotalIn;
		// number of uncompressed bytes returned
		protected internal int TotalOut;
		// reader for the header of a dynamic Huffman block
		private DynamicBlockReader dynamicReader;
		// literal/length and distance trees of the current block
		private HuffmanTree literalTree;
		private HuffmanTree distanceTree;

		// fills the length and distance lookup tables
		protected internal void InitializeTables() {
			// Base 258 for the last length symbol has no extra bits, so 285 always means exactly
			// 258.
			int[] lengthBase = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
				35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258 };
			int[] lengthExtraBits = { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2,
				3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0 };
			int[] distanceBase = { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
				257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577 };
			int[] distanceExtraBits = { 0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6,
				7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13 };
			lengthBase.CopyTo(Inflater.LengthBase, 0);
			lengthExtraBits.CopyTo(Inflater.LengthExtraBits, 0);
			distanceBase.CopyTo(Inflater.DistanceBase, 0);
			distanceExtraBits.CopyTo(Inflater.DistanceExtraBits, 0);
		}

		internal int DistanceCode = 0;
		internal int CopyLength = 0;
		internal int Distance = 0;
		internal int StoredLength = 0;
		// true if the current block is the last block
		private bool isLastBlock = false;
		public Inflater() {
			// load tables
			this.InitializeTables();
			TotalIn = 0;
			TotalOut = 0;
			Input = new InputBuffer();
			// 32768 bytes is the largest back-reference distance DEFLATE allows, so every copy can
			// reach into this window.
			Output = new OutputWindow(32768);
			BlockState = 0;
		}

		// returns the number of inflated bytes available in the window
		public int GetAvailableOutput() {
			
			// is there any inflated data available?
			int available = Output.Mw();
			return available;
		}

		// decodes literals and copies of a Huffman block while the window has room;
		// returns false if more input is needed
		private bool DecodeHuffman() {
			int symbol;
			int bits;
			int free = Output.Mx();
			// A single length copy can produce up to 258 bytes, so decoding only continues while
			// the window has room for one full copy.
			while (free >= 258) {
				if (BlockPhase == 10) {
					// copy literal bytes into the output
					while (((symbol = literalTree.MV(Input)) & ~255) == 0) {
						Output.MQ(symbol);
						if (--free < 258) {
							return true;
						}
					}
					// The phase stays at 10, so the next call resumes by decoding a fresh symbol.
					if (symbol == -1) {
						return false;
					}
					// end of block
					if (symbol == 256) {
						BlockState = 0;
						return true;
					}
					// Length symbols start at 257, so 257 maps to table index 0; DistanceCode
					// briefly holds the number of length extra bits.
					CopyLength = LengthBase[symbol - 257];
					DistanceCode = LengthExtraBits[symbol - 257];
					BlockPhase = 11;
				}
				if (BlockPhase == 11) {
					// extra bits of the length
					if (DistanceCode > 0) {
						// Bits are peeked first and only consumed once all of them are present, so
						// a short input leaves the state resumable.
						bits = Input.MQ(DistanceCode);
						if (bits < 0) {
							return false;
						}
						CopyLength += bits;
						Input.MV(DistanceCode);
					}
					BlockPhase = 12;
				}
				if (BlockPhase == 12) {
					symbol = distanceTree.MV(Input);
					if (symbol == -1) {
						return false;
					}
					this.Distance = DistanceBase[symbol];
					DistanceCode = DistanceExtraBits[symbol];
					BlockPhase = 13;
				}
				if (BlockPhase == 13) {
					// The copy waits until the window has room for the whole length; the distance
					// extra bits are still unread, so resuming is safe.
					if (CopyLength > free) {
						return true;
					}
					// extra bits of the distance
					if (DistanceCode > 0) {
						bits = Input.MQ(DistanceCode);
						if (bits < 0) {
							return false;
						}
						this.Distance += bits;
						Input.MV(DistanceCode);
					}
					// The copied length is deducted from the free space counted at entry rather
					// than re-read from the window.
					Output.wU(CopyLength, this.Distance);
					free -= CopyLength;
					BlockPhase = 10;
				}
			}
			return true;
		}

		// reads the next block header or continues the current block;
		// returns false if more input is needed
		protected internal bool DecodeBlockHeader() {
			try {
				switch (BlockState) {
				
					// all blocks have been read
					case 7:
					return false;
					
					// Read block header:
					// first bit is true when this block is the last block;
					// next 2 bits tell the type of block.
					case 0:
					
					// no more blocks
					if (isLastBlock) {
						// State 7 is terminal: every later call returns false without reading
						// input.
						BlockState = 7;
						return false;
					}
					// The three header bits are read together: bit 0 is the last-block flag and
					// bits 1 and 2 the block type.
					int header = Input.Mc(3);
					if (header == -1) {
						return false;
					}
					isLastBlock = (header & 1) == 1;
					switch (header >> 1) {
					
						// block is not compressed
						case 0:
						// A stored block begins on a byte boundary, so the remaining bits of the
						// current byte are discarded before the lengths.
						Input.MP();
						BlockState = 1;
						break;
						
						// block uses the static Huffman tables
						case 1:
						literalTree = HuffmanTree.Mx();
						distanceTree = HuffmanTree.Mw();
						BlockPhase = 10;
						BlockState = 8;
						break;
						
						// block uses dynamic Huffman tables
						case 2:
						BlockState = 6;
						dynamicReader = new DynamicBlockReader();
						break;
						
						default:
						// Type 3 is reserved and is rejected.
						throw new Command(101, "Unknown block type.");
					}
					return true;
					
					// stored block: length, its complement, then the bytes
					case 1:
					case 2:
					case 3:
					if (BlockState == 1) {
						this.StoredLength = Input.Mc(16);
						if (this.StoredLength == -1) {
							return false;
						}
						BlockState = 2;
					}
					if (BlockState == 2) {
						int complement = Input.Mc(16);
						if (complement == -1) {
							return false;
						}
						// The second 16-bit field must be the one's complement of the length, for
						// example length 5 requires 65530.
						if (complement != (this.StoredLength ^ 65535)) {
							throw new Command(101, "Bad length.");
						}
						BlockState = 3;
					}
					// Only as many bytes as input and window allow are copied; the rest remain in
					// StoredLength for later calls.
					int copied = Output.wb(Input, this.StoredLength);
					this.StoredLength -= copied;
					if (this.StoredLength == 0) {
						BlockState = 0;
						return true;
					}
					// Returns false only when the input is exhausted, signalling that more data is
					// needed.
					return !Input.Mh();
					
					// read the dynamic tables, then decode with them
					case 6:
					case 8:
					if (BlockState == 6) {
						if (!dynamicReader.ReadHeader(Input)) {
							return false;
						}
						literalTree = dynamicReader.CreateLiteralTree();
						distanceTree = dynamicReader.CreateDistanceTree();
						BlockState = 8;
						BlockPhase = 10;
					}
					return this.DecodeHuffman();
					
					default:
					throw new Command(199, "End of case statement!");
				}
			} catch (Exception) {
				throw new Command(101, "Error decoding compressed data.");
			}
		}

		// Sets the compressed input to inflate.
		public void SetInput(byte[] buffer, int offset, int count) {

			Input.T(buffer, offset, count);
			// TotalIn counts bytes handed over, not bytes already decoded.
			TotalIn += count;
		}
		// Reads up to count inflated bytes into buffer at offset.
		// Returns the number of bytes read.
		public int Inflate(byte[] buffer, int offset, int count) {

			// A count of zero or less is rejected rather than returning 0.
			bool test = count > 0;
			if (!test) {
				throw new Command(199, "Can't inflate <= 0 bytes of input!");
			} else {
				int total = 0;
				// decompress until we've decompressed count bytes
				do {
					int copied = Output.T(buffer, offset, count);
					offset += copied;
					total += copied;
					TotalOut += copied;
					count -= copied;
					test = (count == 0);
					if (test) {
						return total;
					}
					// Stops once no block step can proceed and the window is empty; otherwise the
					// loop first drains output, then decodes more.
					test = (!DecodeBlockHeader() && Output.Mw() <= 0);
				} while (!test) ;
				return total;
			}
		}

		// Reports that the compressed stream ended too early.
		public void ThrowEndedEarly() {
			throw new Command(150, "Deflated stream ends early.");
		}
		
		// Base lengths of the length symbols 257 to 285.
		protected internal static int[] LengthBase = new int[29];
		// Number of extra bits following each length symbol.
		protected internal static int[] LengthExtraBits = new int[29];
		// Base distances of the distance symbols.
		protected internal static int[] DistanceBase = new int[32];
		// Number of extra bits following each distance symbol.
		protected internal static int[] DistanceExtraBits = new int[32];
	}
}
