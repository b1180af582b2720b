/*
 * Decompresses deflate data as a resumable state machine. Callers feed compressed bytes through
 * SetInput or AddInput into a BitReader, then call Inflate, which alternates between draining
 * decoded bytes from an OutputWindow and calling DecodeBlocks to refill it. DecodeBlocks reads
 * each block header and then handles the block in one of three ways: it copies a stored block,
 * loads the fixed trees, or hands a dynamic header to a DynamicHuffmanDecoder. For the two
 * tree-coded kinds, DecodeHuffman then expands literal and length/distance symbols into the
 * window. Progress lives in State, Step, CopyLength, CopyDistance, ExtraBits and StoredLength, so
 * a call that runs short of input returns false and the next call resumes at the same stage.
 * Deflate64Inflater reuses the whole machine with wider length and distance tables and a
 * 65536-byte window.
 */
using EltaFen;
using System;
namespace EltaFen
{
	using Exception = System.Exception;
	using ISerializable = System.Runtime.Serialization.ISerializable;
	internal class Inflater
	{
		/// <summary>
		/// Base match length for each length symbol 257..285, indexed by symbol minus 257. The
		/// tables belong to each instance, so every inflater keeps the contents it set itself.
		/// </summary>
		protected internal int[] LengthBase = new int[29];
		/// <summary>
		/// Number of extra bits read after each length symbol; the value read is added to the
		/// matching LengthBase entry.
		/// </summary>
		protected internal int[] LengthExtraBits = new int[29];
		/// <summary>
		/// Base distance per distance symbol; 32 slots so the two extra Deflate64 codes fit, while
		/// the standard tables fill only 30.
		/// </summary>
		protected internal int[] DistanceBase = new int[32];
		protected internal int[] DistanceExtraBits = new int[32];
		/// <summary>
		/// Values for State; StepTableInit, StepCodeLengths and StepDynamicTrees are used as the
		/// three stages of a stored block: read the length, check its complement, copy the bytes.
		/// </summary>
		protected internal const int StepHeader = 0;
		protected internal const int StepTableInit = 1;
		protected internal const int StepCodeLengths = 2;
		protected internal const int StepDynamicTrees = 3;
		private const int StepDynamicHeader = 6;
		protected internal const int StepFinished = 7;
		private const int StepHuffman = 8;
		/// <summary>
		/// Values for Step, kept between calls so that a match whose bits have only partly arrived
		/// resumes at the right stage.
		/// </summary>
		private const int DecodeLiteral = 10;
		private const int DecodeLengthBits = 11;
		private const int DecodeDistance = 12;
		private const int DecodeDistanceBits = 13;
		protected internal int State;
		internal int Step;
		protected internal BitReader input;
		protected internal OutputWindow window;
		protected internal int TotalIn;
		protected internal int TotalOut;
		private DynamicHuffmanDecoder dynamicDecoder;
		/// <summary>
		/// Private copies taken in the constructor; DecodeHuffman reads only these, so later writes
		/// to the protected arrays do not change decoding.
		/// </summary>
		private int[] lengthBase;
		private int[] lengthExtraBits;
		private int[] distanceBase;
		private int[] distanceExtraBits;
		/// <summary>
		/// D holds the literal/length tree and o the distance tree of the current block, as
		/// DecodeBlocks sets them.
		/// </summary>
		private HttpHeadersProvider.HeaderPair trees;
		internal long ReadOffset;
		internal ValueHolder Output;
		/// <summary>
		/// ExtraBits, CopyLength, CopyDistance and StoredLength carry a partly read match or stored
		/// block across calls.
		/// </summary>
		internal int ExtraBits = 0;
		internal int CopyLength = 0;
		internal int CopyDistance = 0;
		internal int StoredLength = 0;
		/// <summary>
		/// Final-block flag from the last header; once set, the next header stage ends the stream
		/// instead of reading more bits.
		/// </summary>
		private bool lastBlock = false;
		/// <summary>
		/// Fills the tables with standard deflate values. Codes with more extra bits cover
		/// wider ranges, e.g. length symbol 265 has base 11 and 1 extra bit, giving lengths 11 or
		/// 12.
		/// </summary>
		protected internal virtual void  InitTables()
		{
			int i = 0;
			LengthBase[i++] = 3;
			LengthBase[i++] = 4;
			LengthBase[i++] = 5;
			LengthBase[i++] = 6;
			LengthBase[i++] = 7;
			LengthBase[i++] = 8;
			LengthBase[i++] = 9;
			LengthBase[i++] = 10;
			LengthBase[i++] = 11;
			LengthBase[i++] = 13;
			LengthBase[i++] = 15;
			LengthBase[i++] = 17;
			LengthBase[i++] = 19;
			LengthBase[i++] = 23;
			LengthBase[i++] = 27;
			LengthBase[i++] = 31;
			LengthBase[i++] = 35;
			LengthBase[i++] = 43;
			LengthBase[i++] = 51;
			LengthBase[i++] = 59;
			LengthBase[i++] = 67;
			LengthBase[i++] = 83;
			LengthBase[i++] = 99;
			LengthBase[i++] = 115;
			LengthBase[i++] = 131;
			LengthBase[i++] = 163;
			LengthBase[i++] = 195;
			LengthBase[i++] = 227;
			LengthBase[i++] = 258;
			i = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 1;
			LengthExtraBits[i++] = 1;
			LengthExtraBits[i++] = 1;
			LengthExtraBits[i++] = 1;
			LengthExtraBits[i++] = 2;
			LengthExtraBits[i++] = 2;
			LengthExtraBits[i++] = 2;
			LengthExtraBits[i++] = 2;
			LengthExtraBits[i++] = 3;
			LengthExtraBits[i++] = 3;
			LengthExtraBits[i++] = 3;
			LengthExtraBits[i++] = 3;
			LengthExtraBits[i++] = 4;
			LengthExtraBits[i++] = 4;
			LengthExtraBits[i++] = 4;
			LengthExtraBits[i++] = 4;
			LengthExtraBits[i++] = 5;
			LengthExtraBits[i++] = 5;
			LengthExtraBits[i++] = 5;
			LengthExtraBits[i++] = 5;
			LengthExtraBits[i++] = 0;
			i = 0;
			DistanceBase[i++] = 1;
			DistanceBase[i++] = 2;
			DistanceBase[i++] = 3;
			DistanceBase[i++] = 4;
			DistanceBase[i++] = 5;
			DistanceBase[i++] = 7;
			DistanceBase[i++] = 9;
			DistanceBase[i++] = 13;
			DistanceBase[i++] = 17;
			DistanceBase[i++] = 25;
			DistanceBase[i++] = 33;
			DistanceBase[i++] = 49;
			DistanceBase[i++] = 65;
			DistanceBase[i++] = 97;
			DistanceBase[i++] = 129;
			DistanceBase[i++] = 193;
			DistanceBase[i++] = 257;
			DistanceBase[i++] = 385;
			DistanceBase[i++] = 513;
			DistanceBase[i++] = 769;
			DistanceBase[i++] = 1025;
			DistanceBase[i++] = 1537;
			DistanceBase[i++] = 2049;
			DistanceBase[i++] = 3073;
			DistanceBase[i++] = 4097;
			DistanceBase[i++] = 6145;
			DistanceBase[i++] = 8193;
			DistanceBase[i++] = 12289;
			DistanceBase[i++] = 16385;
			DistanceBase[i++] = 24577;
			i = 0;
			DistanceExtraBits[i++] = 0;
			DistanceExtraBits[i++] = 0;
			DistanceExtraBits[i++] = 0;
			DistanceExtraBits[i++] = 0;
			DistanceExtraBits[i++] = 1;
			DistanceExtraBits[i++] = 1;
			DistanceExtraBits[i++] = 2;
			DistanceExtraBits[i++] = 2;
			DistanceExtraBits[i++] = 3;
			DistanceExtraBits[i++] = 3;
			DistanceExtraBits[i++] = 4;
			DistanceExtraBits[i++] = 4;
			DistanceExtraBits[i++] = 5;
			DistanceExtraBits[i++] = 5;
			DistanceExtraBits[i++] = 6;
			DistanceExtraBits[i++] = 6;
			DistanceExtraBits[i++] = 7;
			DistanceExtraBits[i++] = 7;
			DistanceExtraBits[i++] = 8;
			DistanceExtraBits[i++] = 8;
			DistanceExtraBits[i++] = 9;
			DistanceExtraBits[i++] = 9;
			DistanceExtraBits[i++] = 10;
			DistanceExtraBits[i++] = 10;
			DistanceExtraBits[i++] = 11;
			DistanceExtraBits[i++] = 11;
			DistanceExtraBits[i++] = 12;
			DistanceExtraBits[i++] = 12;
			DistanceExtraBits[i++] = 13;
			DistanceExtraBits[i++] = 13;
		}
		public Inflater()
		{
			// InitTables is virtual, so for a Deflate64Inflater this call already runs the
			// override and the clones below take the Deflate64 values.
			InitTables();
			lengthBase = (int[])LengthBase.Clone();
			lengthExtraBits = (int[])LengthExtraBits.Clone();
			distanceBase = (int[])DistanceBase.Clone();
			distanceExtraBits = (int[])DistanceExtraBits.Clone();
			TotalIn = 0;
			TotalOut = 0;
			input = new BitReader();
			// 32768 is the largest standard distance: code 29 has base 24577 plus up to 2^13-1 =
			// 8191 extra.
			window = new OutputWindow(32768);
			State = 0;
		}
		public bool IsFinished()
		{
			// The final state alone is not enough; decoded bytes may still sit in the window
			// (window.Q(), the count AvailableOutput reports).
			bool result_Renamed = State == 7 && window.Q() == 0;
			return result_Renamed;
		}
		public int AvailableOutput()
		{
			int result = window.Q();
			return result;
		}
		public bool NeedsInput()
		{
			bool result_Renamed = input.J();
			return result_Renamed;
		}
		private bool DecodeHuffman()
		{
			int symbol;
			// Decoding continues only while at least 258 bytes, the longest standard match, are
			// free, so a literal or standard match always fits.
			int free = window.k();
			while (free >= 258)
			{
				int i;
				switch (Step)
				{
					
					// Symbols 0..255 have no bits above 0xff and are written out as literals; -1,
					// 256 and length symbols leave the inner loop.
					case DecodeLiteral: 
						// decode an inflate length and offset pair
						while (((symbol = trees.D.n(input)) & (~ 0xff)) == 0)
						{
							window.L(symbol);
							// Return early so Inflate drains the window before more is decoded.
							if (--free < 258)
							{
								return true;
							}
						}
						
						// -1 means no symbol could be decoded from the buffered bits; Step stays
						// DecodeLiteral so the next call retries.
						if (symbol == - 1)
						{
							return false;
						}
						
						// Symbol 256 ends the block; the next DecodeBlocks call reads a new
						// header.
						if (symbol == 256)
						{
							State = StepHeader;
							return true;
						}
						// get length of block:
						CopyLength = lengthBase[symbol - 257];
						// Example: symbol 266 gives index 9, base 13 and 1 extra bit, so lengths
						// 13 or 14.
						ExtraBits = lengthExtraBits[symbol - 257];
						// Step is saved before each fall-through so a false return from a later
						// stage resumes there instead of redecoding the symbol.
						Step = DecodeLengthBits;
						goto case DecodeLengthBits;
						
					
					case DecodeLengthBits:  // get extra bits for length (if any):
						if (ExtraBits > 0)
						{
							// A negative result means too few bits are buffered; CopyLength and
							// Step are left unchanged, so the read is retried next call.
							i = input.E(ExtraBits);
							if (i < 0)
							{
								return false;
							}
							// add extra bits to length;
							CopyLength += i;
							input.v(ExtraBits);
						}
						// get distance code:
						Step = DecodeDistance;
						goto case DecodeDistance;
						
					
					case DecodeDistance: 
						// Example: distance symbol 6 gives base 9 and 2 extra bits, so distances 9
						// to 12.
						symbol = trees.o.n(input);
						if (symbol == - 1)
						{
							return false;
						}
						// get extra bits for distance (if any):
						CopyDistance = distanceBase[symbol];
						ExtraBits = distanceExtraBits[symbol];
						Step = DecodeDistanceBits;
						goto case DecodeDistanceBits;
						
					
					case DecodeDistanceBits: 
						// Needed because a Deflate64 length can reach 3 + 65535 = 65538, beyond
						// the 258 the loop guarantees; Step stays DecodeDistanceBits and Inflate
						// drains the window first.
						if (CopyLength > free)
						{
							return true;
						}
						if (ExtraBits > 0)
						{
							i = input.E(ExtraBits);
							if (i < 0)
							{
								return false;
							}
							// add extra bits to distance
							CopyDistance += i;
							input.v(ExtraBits);
						}
						
						// Writes the match described by CopyLength and CopyDistance, then the loop
						// goes back to literals.
						window.L(CopyLength, CopyDistance);
						free -= CopyLength;
						Step = DecodeLiteral;
						break;
					
				}
			}
			
			// Reached once free space drops under 258; true tells Inflate to drain output and call
			// again.
			return true;
		}
		/// <summary>
		/// Advances the block state machine; true means call again, false means more input is
		/// needed or the stream has finished.
		/// </summary>
		protected internal virtual bool DecodeBlocks()
		{
			int header;
			int type;
			int u;
			int f;
			bool retVal;
			
			try
			{
				switch (State)
				{
					
					case StepFinished: 
						retVal = false;
						break;
					
					case StepHeader: 
						if (lastBlock)
						{
							State = StepFinished;
							retVal = false;
							break;
						}
						
						// Bit 0 is the final-block flag and bits 1-2 the type; e.g. 5 (binary 101)
						// is a final dynamic block.
						header = input.k(3);
						
						lastBlock = ((header & 1) == 1);
						type = header >> 1;
						switch (type)
						{
							
							case 0: 
								input.k(); // get out any remaining bits from byte boundary
								State = StepTableInit;
								break;
							
							case 1: 
								// Type 1 uses the fixed trees from EntryReference.L and W, so
								// symbol decoding starts at once.
								trees.D = EntryReference.L();
								trees.o = EntryReference.W();
								Step = DecodeLiteral;
								State = StepHuffman;
								break;
							
							case 2: 
								State = StepDynamicHeader;
								// A fresh decoder per dynamic block, since it keeps its own
								// progress through the header.
								dynamicDecoder = new DynamicHuffmanDecoder();
								break;
							
							default: 
								// Type 3 is rejected.
								throw new ArchiveException(101, "Unknown block type.");
							
						}
						retVal = true;
						break;
					
					
					case StepTableInit:
						// State moves on only after the 16-bit read succeeds, so a read that runs
						// short repeats this stage.
						StoredLength = input.k(16);
						State = StepCodeLengths;
						goto case StepCodeLengths;
					
					
					case StepCodeLengths: 
						
						u = input.k(16);
						// Example: length 5 must be followed by 65530, since 5 ^ 65535 = 65530.
						if (u != (StoredLength ^ 65535))
						{
							// should be ones complement of length
							throw new ArchiveException(101, "Bad length.");
						}
						
						State = StepDynamicTrees;
						goto case StepDynamicTrees;
					
					
					case StepDynamicTrees: 
						
						// window.W returns how many bytes it copied; subtracting it lets a stored
						// block spread over several inputs finish over several calls.
						f = window.W(input, StoredLength);
						StoredLength -= f;
						
						if (StoredLength == 0)
						{
							State = StepHeader;
							retVal = true;
							break;
						}
						
						// Continue only while input.J(), the check NeedsInput reports, is false.
						retVal = !input.J();
						break;
					
					
					case StepDynamicHeader: 
						
						// If ReadHeader threw code 130 earlier, it resumes from its own state;
						// State stays StepDynamicHeader until it completes.
						dynamicDecoder.ReadHeader(input);
						trees.D = dynamicDecoder.GetLiteralTree();
						trees.o = dynamicDecoder.GetDistanceTree();
						State = StepHuffman;
						Step = DecodeLiteral;
						goto case StepHuffman;
					
					
					case StepHuffman: 
						
						retVal = DecodeHuffman();
						break;
					
					
					default: 
						throw new ArchiveException(199, "End of case statement!");
					
				}
			}
			catch (ArchiveException ex)
			{
				// Code 130 is DynamicHuffmanDecoder's "Out of input"; it becomes a false return
				// with the current state kept, so adding input and calling again continues.
				if (ex.E() == 130)
				{
					retVal = false;
				}
				else
				{
					// Throw the original exception again.
					throw ex;
				}
			}
			catch (Exception)
			{
				// Other exceptions become ArchiveException 101; an ArchiveException rethrown by
				// the catch above does not reach here, because sibling catch clauses do not catch
				// each other's throws.
				throw new ArchiveException(101, "Error decoding compressed data.");
			}
			
			return retVal;
		}
		public void  SetInput(byte[] data)
		{
			AddInput(data, 0, data.Length);
		}
		public void  AddInput(byte[] data, int offset, int length)
		{
			input.n(data, offset, length);
			// TotalIn counts bytes added, not bytes consumed by decoding.
			TotalIn += length;
		}
		/// <summary>
		/// Writes up to len decoded bytes into b from off and returns the count, which is less than
		/// len when input runs out or the stream ends.
		/// </summary>
		public int Inflate(byte[] b, int off, int len)
		{
			int count;
			int n;
			
			if (len <= 0)
				throw new ArchiveException(199, "Can't inflate <= 0 bytes of input!");
			
			count = 0;
			
			do 
			{
				// Draining comes first, so output left from an earlier call is returned before any
				// new decoding.
				n = window.t(b, off, len);
				off += n;
				count += n;
				TotalOut += n;
				len -= n;
				
				if (len == 0)
				{
					return count;
				}
			}
			while (DecodeBlocks() || window.Q() > 0);
			
			// Reached when DecodeBlocks returns false and the window is empty; count may then be
			// 0.
			return count;
		}
		public int AvailableInput()
		{
			int result = input.f();
			return result;
		}
		public byte[] TakeRemainingInput()
		{
			// Sized from input.f(); input.k() then drops bits up to the byte boundary before H
			// copies the bytes out.
			byte[] result = new byte[input.f()];
			input.k();
			input.H(result, 0, result.Length);
			return result;
		}
		public byte[] TakeInput(int limit)
		{
			// Asking for more than is buffered returns only what is available.
			if (limit > AvailableInput())
			{
				limit = AvailableInput();
			}
			
			byte[] result = new byte[limit];
			input.k();
			input.H(result, 0, result.Length);
			return result;
		}
		public virtual void  OnStreamEnd()
		{
			// Thrown for a stream that ends before its final block; StoredInflater overrides this
			// to finish normally.
			throw new ArchiveException(150, "Deflated stream ends early.");
		}
	}
	/// <summary>
	/// Same state machine with wider length and distance ranges and a larger window.
	/// </summary>
	internal sealed class Deflate64Inflater:Inflater
	{
		public Deflate64Inflater()
		{
			// The base constructor already ran this override and cloned the results; this call
			// refills the same values, and the lines below replace the base's BitReader and
			// 32768-byte window.
			InitTables();
			TotalIn = 0;
			TotalOut = 0;
			input = new BitReader();
			// 65536 covers the largest Deflate64 distance: code 31 has base 49153 plus up to
			// 2^14-1 = 16383.
			window = new OutputWindow(65536);
			State = 0;
		}
		protected internal override void  InitTables()
		{
			int i = 0;
			LengthBase[i++] = 3;
			LengthBase[i++] = 4;
			LengthBase[i++] = 5;
			LengthBase[i++] = 6;
			LengthBase[i++] = 7;
			LengthBase[i++] = 8;
			LengthBase[i++] = 9;
			LengthBase[i++] = 10;
			LengthBase[i++] = 11;
			LengthBase[i++] = 13;
			LengthBase[i++] = 15;
			LengthBase[i++] = 17;
			LengthBase[i++] = 19;
			LengthBase[i++] = 23;
			LengthBase[i++] = 27;
			LengthBase[i++] = 31;
			LengthBase[i++] = 35;
			LengthBase[i++] = 43;
			LengthBase[i++] = 51;
			LengthBase[i++] = 59;
			LengthBase[i++] = 67;
			LengthBase[i++] = 83;
			LengthBase[i++] = 99;
			LengthBase[i++] = 115;
			LengthBase[i++] = 131;
			LengthBase[i++] = 163;
			LengthBase[i++] = 195;
			LengthBase[i++] = 227;
			// Symbol 285 here has base 3 and 16 extra bits, so lengths run 3 to 65538 instead of
			// the fixed 258.
			LengthBase[i++] = 3;
			i = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 0;
			LengthExtraBits[i++] = 1;
			LengthExtraBits[i++] = 1;
			LengthExtraBits[i++] = 1;
			LengthExtraBits[i++] = 1;
			LengthExtraBits[i++] = 2;
			LengthExtraBits[i++] = 2;
			LengthExtraBits[i++] = 2;
			LengthExtraBits[i++] = 2;
			LengthExtraBits[i++] = 3;
			LengthExtraBits[i++] = 3;
			LengthExtraBits[i++] = 3;
			LengthExtraBits[i++] = 3;
			LengthExtraBits[i++] = 4;
			LengthExtraBits[i++] = 4;
			LengthExtraBits[i++] = 4;
			LengthExtraBits[i++] = 4;
			LengthExtraBits[i++] = 5;
			LengthExtraBits[i++] = 5;
			LengthExtraBits[i++] = 5;
			LengthExtraBits[i++] = 5;
			LengthExtraBits[i++] = 16;
			i = 0;
			DistanceBase[i++] = 1;
			DistanceBase[i++] = 2;
			DistanceBase[i++] = 3;
			DistanceBase[i++] = 4;
			DistanceBase[i++] = 5;
			DistanceBase[i++] = 7;
			DistanceBase[i++] = 9;
			DistanceBase[i++] = 13;
			DistanceBase[i++] = 17;
			DistanceBase[i++] = 25;
			DistanceBase[i++] = 33;
			DistanceBase[i++] = 49;
			DistanceBase[i++] = 65;
			DistanceBase[i++] = 97;
			DistanceBase[i++] = 129;
			DistanceBase[i++] = 193;
			DistanceBase[i++] = 257;
			DistanceBase[i++] = 385;
			DistanceBase[i++] = 513;
			DistanceBase[i++] = 769;
			DistanceBase[i++] = 1025;
			DistanceBase[i++] = 1537;
			DistanceBase[i++] = 2049;
			DistanceBase[i++] = 3073;
			DistanceBase[i++] = 4097;
			DistanceBase[i++] = 6145;
			DistanceBase[i++] = 8193;
			DistanceBase[i++] = 12289;
			DistanceBase[i++] = 16385;
			DistanceBase[i++] = 24577;
			// Codes 30 and 31 extend distances with 14 extra bits each.
			DistanceBase[i++] = 32769;
			DistanceBase[i++] = 49153;
			i = 0;
			DistanceExtraBits[i++] = 0;
			DistanceExtraBits[i++] = 0;
			DistanceExtraBits[i++] = 0;
			DistanceExtraBits[i++] = 0;
			DistanceExtraBits[i++] = 1;
			DistanceExtraBits[i++] = 1;
			DistanceExtraBits[i++] = 2;
			DistanceExtraBits[i++] = 2;
			DistanceExtraBits[i++] = 3;
			DistanceExtraBits[i++] = 3;
			DistanceExtraBits[i++] = 4;
			DistanceExtraBits[i++] = 4;
			DistanceExtraBits[i++] = 5;
			DistanceExtraBits[i++] = 5;
			DistanceExtraBits[i++] = 6;
			DistanceExtraBits[i++] = 6;
			DistanceExtraBits[i++] = 7;
			DistanceExtraBits[i++] = 7;
			DistanceExtraBits[i++] = 8;
			DistanceExtraBits[i++] = 8;
			DistanceExtraBits[i++] = 9;
			DistanceExtraBits[i++] = 9;
			DistanceExtraBits[i++] = 10;
			DistanceExtraBits[i++] = 10;
			DistanceExtraBits[i++] = 11;
			DistanceExtraBits[i++] = 11;
			DistanceExtraBits[i++] = 12;
			DistanceExtraBits[i++] = 12;
			DistanceExtraBits[i++] = 13;
			DistanceExtraBits[i++] = 13;
			DistanceExtraBits[i++] = 14;
			DistanceExtraBits[i++] = 14;
		}
	}
}
