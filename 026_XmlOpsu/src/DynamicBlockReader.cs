using System;

namespace XmlOpsu {
	// Reads the code length tables at the start of a dynamic Huffman block.
	internal sealed class DynamicBlockReader {
		// order in which the code length alphabet lengths are stored
		public int[] GetCodeLengthOrder() {
			// The code length alphabet lengths arrive in this fixed order, with the lengths most
			// likely to be used first.
			int[] order = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };
			return order;
		}

		// number of literal/length codes
		private int literalCount;
		// number of distance codes
		private int distanceCount;
		// the literal/length tree lengths
		private byte[] literalLengths;
		// distance tree lengths
		private byte[] distanceLengths;
		// literal/length and distance code lengths on stream
		private byte[] codeLengths;
		// lengths of the code length alphabet
		private byte[] codeLengthLengths;
		// decodes the code lengths
		private HuffmanTree codeLengthTree;
		// current index in the stream
		internal int CodeIndex;
		internal int Symbol;
		// default mode for reading header
		internal int State;
		internal int RepeatState;
		// number of code length codes
		internal int CodeLengthCount;
		internal byte PendingByte = 0;
		public DynamicBlockReader() {
			// The shared static order table is refilled by each new reader.
			codeLengthOrder = this.GetCodeLengthOrder();
			this.State = 0;
		}

		// reads in the lengths for each code;
		// returns false if more input is needed
		internal bool ReadCodeLengths(InputBuffer input, byte[] lengths, HuffmanTree tree) {
			while (CodeIndex < lengths.Length) {
			
				// get next decoded code
				if (RepeatState == 6) {
					Symbol = tree.MV(input);
					bool test = (Symbol != -1);
					if (!test) {
						return false;
					}
					RepeatState = 7;
				}
				
				int count;
				switch (Symbol) {
				
					// copy the previous length
					case 16:
					// Repeating the previous length needs at least one length already stored; at
					// index 0 this read fails.
					byte previous = lengths[CodeIndex - 1];
					// Two extra bits give 3 to 6 repeats; a result of 2 means the read returned -1
					// for missing input.
					count = 3 + input.MA(2);
					// The symbol is kept because RepeatState stays 7, so the repeat is retried
					// with the same symbol once more input arrives.
					if (count == 2) {
						return false;
					}
					RepeatState = 6;
					for (int i = 0; i < count; i++) {
						lengths[CodeIndex++] = previous;
					}
					break;
				
					// repeat zero
					case 17:
					// Three extra bits give 3 to 10 zero lengths.
					count = 3 + input.MA(3);
					if (count == 2) {
						return false;
					}
					RepeatState = 6;
					for (int i = 0; i < count; i++) {
						lengths[CodeIndex++] = 0;
					}
					break;
				
					// repeat a lot of zeros
					case 18:
					// Seven extra bits give 11 to 138 zero lengths.
					count = 11 + input.MA(7);
					if (count == 10) {
						return false;
					}
					RepeatState = 6;
					// A repeat running past the end of the array throws, which ReadHeader reports
					// as a header error.
					for (int i = 0; i < count; i++) {
						lengths[CodeIndex++] = 0;
					}
					break;
				
					// add new code
					default:
					lengths[CodeIndex++] = (byte)Symbol;
					RepeatState = 6;
					break;
				}
			}
			
			return true;
		}
		// Decodes the Huffman tables used to decode the next block.
		// Returns true if the tables were decoded; false if more input is required.
		public bool ReadHeader(InputBuffer input) {
			try {
				int value;
				bool test;
				if (this.State == 0) {
					// Supports up to 286 symbols ("alphabets") in the literal/length tree.
					value = input.Mc(5);
					test = (value != -1);
					if (!test) {
						return false;
					}
					// Five bits give 257 to 288 literal/length codes.
					literalCount = value + 257;
					this.State = 1;
				}
				if (this.State == 1) {
					value = input.Mc(5);
					test = (value != -1);
					if (!test) {
						return false;
					}
					// Five bits give 1 to 32 distance codes; both sets of lengths share one array
					// because repeats may cross between them.
					this.distanceCount = value + 1;
					this.State = 2;
					codeLengths = new byte[literalCount + this.distanceCount];
				}
				if (this.State == 2) {
					value = input.Mc(4);
					test = (value != -1);
					if (!test) {
						return false;
					}
					// Four bits give 4 to 19 code length codes; unlisted entries stay zero.
					this.CodeLengthCount = value + 4;
					codeLengthLengths = new byte[19];
					CodeIndex = 0;
					this.State = 3;
				}
				if (this.State == 3) {
					// get code lengths
					while (CodeIndex < CodeLengthCount) {
						value = input.MA(3);
						if (value == -1) {
							return false;
						}
						codeLengthLengths[codeLengthOrder[CodeIndex]] = (byte)value;
						CodeIndex++;
					}
					codeLengthTree = new HuffmanTree(codeLengthLengths);
					CodeIndex = 0;
					this.State = 4;
					// Starting at 6 makes ReadCodeLengths decode a fresh symbol first.
					this.RepeatState = 6;
				}
				if (this.State == 4) {
					bool done = this.ReadCodeLengths(input, codeLengths, codeLengthTree);
					test = (!done);
					if (test) {
						return false;
					}
					// literal/length tree
					literalLengths = new byte[literalCount];
					// distance tree
					distanceLengths = new byte[this.distanceCount];
					// set litlen table
					SystemHelpers2.CopyArray(codeLengths, 0, literalLengths, 0, literalLengths.Length);
					// and dist
					SystemHelpers2.CopyArray(codeLengths, literalLengths.Length, distanceLengths, 0, distanceLengths.Length);
				}
			} catch (Exception error) {
				bool test = error is Command;
				if (test) {
					// A Command already thrown is passed on unchanged; other exceptions become a
					// header error.
					throw (Command)error;
				}
				throw new Command(101, "Error in file header");
			}
			
			return true;
		}

		// Returns a Huffman tree used to decode the literal part of the compressed data.
		public HuffmanTree CreateLiteralTree() {
			HuffmanTree tree = new HuffmanTree(literalLengths);
			return tree;
		}

		// Returns a Huffman tree used to decode the distance part of the compressed data.
		public HuffmanTree CreateDistanceTree() {
			HuffmanTree tree = new HuffmanTree(distanceLengths);
			return tree;
		}

		// array of code_length_alphabet order;
		private static int[] codeLengthOrder = new int[19];
	}
}
