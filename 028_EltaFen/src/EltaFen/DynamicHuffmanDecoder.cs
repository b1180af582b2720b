/*
 * Reads the header of a dynamic-tree deflate block and turns it into literal/length and distance
 * code-length arrays. ReadHeader first reads the three counts and the code-length-code lengths. It
 * then decodes the run-length-coded lengths through ReadCodeLengths. Progress is kept in state,
 * position, repeatState and lastCode, so a call that throws ArchiveException 130 for lack of input
 * can be repeated once more bits arrive. After ReadHeader completes, GetLiteralTree and
 * GetDistanceTree build EntryReference trees from the split arrays.
 */
using EltaFen;
using System;
namespace EltaFen
{
	internal sealed class DynamicHuffmanDecoder
	{
		/// <summary>
		/// Static, so all instances share it; each constructor assigns a fresh array of the same 19
		/// values, giving the order in which code-length-code lengths are read.
		/// </summary>
		private static int[] codeOrder = new int[19];
		public int[] GetCodeOrder()
		{
			return new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };
		}
		
		private const int StateLiteralCount = 0;
		private const int StateDistanceCount = 1;
		private const int StateCodeLengthCount = 2;
		private const int StateCodeLengths = 3;
		private const int StateLengths = 4;
		private const int StateDone = 5;
		private const int NeedCode = 6;
		private const int HaveCode = 7;
		private int literalCount;
		internal byte previousLength = 0;
		private byte[] literalLengths;
		private byte[] distanceLengths;
		private EntryReference codeLengthTree;
		internal int position;
		internal int lastCode;
		internal int state;
		/// <summary>
		/// NeedCode means the next symbol must be decoded; HaveCode means lastCode is decoded but
		/// its repeat bits have not yet been read.
		/// </summary>
		internal int repeatState;
		internal int codeLengthCount;
		private KeyQuadSpec.EncodedKeyData lengthData = new KeyQuadSpec.EncodedKeyData();
		public DynamicHuffmanDecoder()
		{
			codeOrder = GetCodeOrder();
			state = 0;
		}
		internal bool ReadCodeLengths(BitReader b, byte[] @out, EntryReference tree)
		{
			byte lastLen;
			int count;
			
			while (position < @out.Length)
			{
				if (repeatState == NeedCode)
				{
					lastCode = tree.n(b);
					if (lastCode == - 1)
					{
						return false;
					}
					repeatState = HaveCode;
				}
				switch (lastCode)
				{
					
					case 16: 
						
						lastLen = @out[position - 1];
						// H returns -1 when bits are missing, which makes count 3 + -1 = 2;
						// repeatState stays HaveCode, so the next call rereads only the repeat
						// bits.
						count = 3 + b.H(2);
						
						if (count == 2)
						{
							return false;
						}
						
						repeatState = NeedCode;
						
						while ((count--) > 0)
						{
							@out[position++] = lastLen;
						}
						break;
					
					case 17: 
						
						count = 3 + b.H(3);
						if (count == 2)
						{
							return false;
						}
						
						repeatState = NeedCode;
						while ((count--) > 0)
						{
							@out[position++] = 0;
						}
						break;
					
					case 18: 
						
						// Code 18 repeats zero 11 to 138 times; count 10 means H returned -1.
						count = 11 + b.H(7);
						if (count == 10)
						{
							return false;
						}
						
						repeatState = NeedCode;
						
						while ((count--) > 0)
						{
							
							@out[position++] = 0;
						}
						break;
					
					default: 
						
						@out[position++] = (byte) lastCode;
						
						repeatState = NeedCode;
						break;
					
				}
			}
			
			return true;
		}
		public void  ReadHeader(BitReader b)
		{
			int symbol;
			try
			{
				switch (state)
				{
					
					case StateLiteralCount: 
						// Example: 29 in the 5 bits gives 286 literal/length codes.
						literalCount = b.k(5) + 257;
						state = StateDistanceCount;
						goto case StateDistanceCount;
					
					case StateDistanceCount: 
						// One array holds both sets of lengths, so ReadCodeLengths fills them in a
						// single pass and a repeat can run from the literal part into the distance
						// part.
						lengthData.length = b.k(5) + 1;
						state = StateCodeLengthCount;
						
						// create the decode table.
						lengthData.data = new byte[literalCount + lengthData.length];
						goto case StateCodeLengthCount;
					
					case StateCodeLengthCount: 
						
						// 4 to 19 lengths follow; entries of the 19-slot tag array that are not
						// read stay 0.
						codeLengthCount = b.k(4) + 4;
						
						// read codelengths for codelengths code.
						lengthData.tag = new byte[19];
						position = 0;
						
						state = StateCodeLengths;
						goto case StateCodeLengths;
					
					case StateCodeLengths: 
						
						while (position < codeLengthCount)
						{
							symbol = b.H(3);
							if (symbol == - 1)
							{
								throw new ArchiveException(130, "Out of input");
							}
							
							// Lengths are placed through codeOrder, so the first value read is the
							// length of code 16.
							lengthData.tag[codeOrder[position]] = (byte) symbol;
							position++;
						}
						codeLengthTree = new EntryReference(lengthData.tag);
						position = 0;
						
						// read literal/distance code lengths
						state = StateLengths;
						
						repeatState = NeedCode;
						goto case StateLengths;
					
					case StateLengths: 
						
						// A false return leaves position and repeatState as they are, so the next
						// call continues the same array.
						if (!ReadCodeLengths(b, lengthData.data, codeLengthTree))
						{
							throw new ArchiveException(130, "Out of input");
						}
						
						literalLengths = new byte[literalCount];
						distanceLengths = new byte[lengthData.length];
						// The first literalCount entries become literal lengths and the rest
						// distance lengths.
						ArrayCopier.w(lengthData.data, 0, literalLengths, 0, literalLengths.Length);
						ArrayCopier.w(lengthData.data, literalLengths.Length, distanceLengths, 0, distanceLengths.Length);
						break;
					
				}
			}
			catch (Exception tmpException)
			{
				// Non-archive exceptions become code 101; code 130 passes through so
				// Inflater.DecodeBlocks can treat it as a need for input.
				if (!(tmpException is ArchiveException))
				{
					throw new ArchiveException(101, "Error in file header");
				}
				throw (ArchiveException) tmpException;
			}
		}
		public EntryReference GetLiteralTree()
		{
			return new EntryReference(literalLengths);
		}
		public EntryReference GetDistanceTree()
		{
			return new EntryReference(distanceLengths);
		}
	}
}
