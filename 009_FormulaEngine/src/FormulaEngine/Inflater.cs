/*
 * Decodes a Deflate bit stream incrementally. CopyOutput pushes compressed bytes into the
 * BitReader, and Inflate drains decoded bytes from a sliding window. Whenever more bytes are
 * wanted, Inflate calls DecodeBlock, a resumable state machine that reads block headers, stored
 * blocks, dynamic table definitions and Huffman-coded data. A step that runs out of bits returns
 * false and leaves State and SubState where they are, so the next call resumes at the same field.
 * Subclasses change the window size, the tables or the whole DecodeBlock.
 */
using System;
namespace FormulaEngine
{
	internal class Inflater
	{
		/// <summary>
		/// These static tables are shared by all instances and rewritten by InitTables in each
		/// constructor. Decoding reads only the per-instance clones.
		/// </summary>
		protected internal static int[] LengthBase = new int[29];
		protected internal static int[] LengthExtraBits = new int[29];
		protected internal static int[] DistanceBase = new int[32];
		protected internal static int[] DistanceExtraBits = new int[32];
		/// <summary>
		/// 0 reads a block header, 1 to 3 handle a stored block, 6 reads dynamic tables, 8 decodes
		/// Huffman data and 7 means done. SubState 10 to 13 tracks the steps of one
		/// literal-or-match.
		/// </summary>
		protected internal int State;
		internal int SubState;
		internal int extraBits = 0;
		internal int matchLength = 0;
		internal int matchDistance = 0;
		/// <summary>
		/// Bytes of the current stored block still to be copied into the window.
		/// </summary>
		internal int StoredRemaining = 0;
		/// <summary>
		/// Taken from the final-block bit of the header and checked only when the next header would
		/// be read.
		/// </summary>
		private bool isLastBlock = false;
		protected internal BitReader Input;
		protected internal SlidingWindow Window;
		protected internal int TotalIn;
		protected internal int TotalOut;
		private DynamicHuffmanBuilder dynamicBuilder;
		/// <summary>
		/// Clones taken in the constructor, so a later rewrite of the statics by another instance
		/// leaves this instance's tables unchanged.
		/// </summary>
		private int[] lengthBase;
		private int[] lengthExtraBits;
		private int[] distanceBase;
		private int[] distanceExtraBits;
		private HuffmanTable literalTable;
		private HuffmanTable distanceTable;
		/// <summary>
		/// Fills the Deflate length and distance tables. Example: length symbol 266 is index 9,
		/// with base 13 and 1 extra bit, giving lengths 13 or 14. Symbol 285 at index 28 always
		/// means 258. Distance code 4 gives 5 or 6, and code 29 (24577 with 13 extra bits) reaches
		/// 32768.
		/// </summary>
		protected internal virtual void InitTables()
		{
			int num = 0;
			Inflater.LengthBase[num++] = 3;
			Inflater.LengthBase[num++] = 4;
			Inflater.LengthBase[num++] = 5;
			Inflater.LengthBase[num++] = 6;
			Inflater.LengthBase[num++] = 7;
			Inflater.LengthBase[num++] = 8;
			Inflater.LengthBase[num++] = 9;
			Inflater.LengthBase[num++] = 10;
			Inflater.LengthBase[num++] = 11;
			Inflater.LengthBase[num++] = 13;
			Inflater.LengthBase[num++] = 15;
			Inflater.LengthBase[num++] = 17;
			Inflater.LengthBase[num++] = 19;
			Inflater.LengthBase[num++] = 23;
			Inflater.LengthBase[num++] = 27;
			Inflater.LengthBase[num++] = 31;
			Inflater.LengthBase[num++] = 35;
			Inflater.LengthBase[num++] = 43;
			Inflater.LengthBase[num++] = 51;
			Inflater.LengthBase[num++] = 59;
			Inflater.LengthBase[num++] = 67;
			Inflater.LengthBase[num++] = 83;
			Inflater.LengthBase[num++] = 99;
			Inflater.LengthBase[num++] = 115;
			Inflater.LengthBase[num++] = 131;
			Inflater.LengthBase[num++] = 163;
			Inflater.LengthBase[num++] = 195;
			Inflater.LengthBase[num++] = 227;
			Inflater.LengthBase[num++] = 258;
			num = 0;
			Inflater.LengthExtraBits[num++] = 0;
			Inflater.LengthExtraBits[num++] = 0;
			Inflater.LengthExtraBits[num++] = 0;
			Inflater.LengthExtraBits[num++] = 0;
			Inflater.LengthExtraBits[num++] = 0;
			Inflater.LengthExtraBits[num++] = 0;
			Inflater.LengthExtraBits[num++] = 0;
			Inflater.LengthExtraBits[num++] = 0;
			Inflater.LengthExtraBits[num++] = 1;
			Inflater.LengthExtraBits[num++] = 1;
			Inflater.LengthExtraBits[num++] = 1;
			Inflater.LengthExtraBits[num++] = 1;
			Inflater.LengthExtraBits[num++] = 2;
			Inflater.LengthExtraBits[num++] = 2;
			Inflater.LengthExtraBits[num++] = 2;
			Inflater.LengthExtraBits[num++] = 2;
			Inflater.LengthExtraBits[num++] = 3;
			Inflater.LengthExtraBits[num++] = 3;
			Inflater.LengthExtraBits[num++] = 3;
			Inflater.LengthExtraBits[num++] = 3;
			Inflater.LengthExtraBits[num++] = 4;
			Inflater.LengthExtraBits[num++] = 4;
			Inflater.LengthExtraBits[num++] = 4;
			Inflater.LengthExtraBits[num++] = 4;
			Inflater.LengthExtraBits[num++] = 5;
			Inflater.LengthExtraBits[num++] = 5;
			Inflater.LengthExtraBits[num++] = 5;
			Inflater.LengthExtraBits[num++] = 5;
			Inflater.LengthExtraBits[num++] = 0;
			num = 0;
			Inflater.DistanceBase[num++] = 1;
			Inflater.DistanceBase[num++] = 2;
			Inflater.DistanceBase[num++] = 3;
			Inflater.DistanceBase[num++] = 4;
			Inflater.DistanceBase[num++] = 5;
			Inflater.DistanceBase[num++] = 7;
			Inflater.DistanceBase[num++] = 9;
			Inflater.DistanceBase[num++] = 13;
			Inflater.DistanceBase[num++] = 17;
			Inflater.DistanceBase[num++] = 25;
			Inflater.DistanceBase[num++] = 33;
			Inflater.DistanceBase[num++] = 49;
			Inflater.DistanceBase[num++] = 65;
			Inflater.DistanceBase[num++] = 97;
			Inflater.DistanceBase[num++] = 129;
			Inflater.DistanceBase[num++] = 193;
			Inflater.DistanceBase[num++] = 257;
			Inflater.DistanceBase[num++] = 385;
			Inflater.DistanceBase[num++] = 513;
			Inflater.DistanceBase[num++] = 769;
			Inflater.DistanceBase[num++] = 1025;
			Inflater.DistanceBase[num++] = 1537;
			Inflater.DistanceBase[num++] = 2049;
			Inflater.DistanceBase[num++] = 3073;
			Inflater.DistanceBase[num++] = 4097;
			Inflater.DistanceBase[num++] = 6145;
			Inflater.DistanceBase[num++] = 8193;
			Inflater.DistanceBase[num++] = 12289;
			Inflater.DistanceBase[num++] = 16385;
			Inflater.DistanceBase[num++] = 24577;
			num = 0;
			Inflater.DistanceExtraBits[num++] = 0;
			Inflater.DistanceExtraBits[num++] = 0;
			Inflater.DistanceExtraBits[num++] = 0;
			Inflater.DistanceExtraBits[num++] = 0;
			Inflater.DistanceExtraBits[num++] = 1;
			Inflater.DistanceExtraBits[num++] = 1;
			Inflater.DistanceExtraBits[num++] = 2;
			Inflater.DistanceExtraBits[num++] = 2;
			Inflater.DistanceExtraBits[num++] = 3;
			Inflater.DistanceExtraBits[num++] = 3;
			Inflater.DistanceExtraBits[num++] = 4;
			Inflater.DistanceExtraBits[num++] = 4;
			Inflater.DistanceExtraBits[num++] = 5;
			Inflater.DistanceExtraBits[num++] = 5;
			Inflater.DistanceExtraBits[num++] = 6;
			Inflater.DistanceExtraBits[num++] = 6;
			Inflater.DistanceExtraBits[num++] = 7;
			Inflater.DistanceExtraBits[num++] = 7;
			Inflater.DistanceExtraBits[num++] = 8;
			Inflater.DistanceExtraBits[num++] = 8;
			Inflater.DistanceExtraBits[num++] = 9;
			Inflater.DistanceExtraBits[num++] = 9;
			Inflater.DistanceExtraBits[num++] = 10;
			Inflater.DistanceExtraBits[num++] = 10;
			Inflater.DistanceExtraBits[num++] = 11;
			Inflater.DistanceExtraBits[num++] = 11;
			Inflater.DistanceExtraBits[num++] = 12;
			Inflater.DistanceExtraBits[num++] = 12;
			Inflater.DistanceExtraBits[num++] = 13;
			Inflater.DistanceExtraBits[num++] = 13;
		}
		/// <summary>
		/// InitTables is virtual, so a subclass override runs here, and the clones taken right
		/// after it freeze that set of tables for this instance.
		/// </summary>
		public Inflater()
		{
			this.InitTables();
			this.lengthBase = (int[])Inflater.LengthBase.Clone();
			this.lengthExtraBits = (int[])Inflater.LengthExtraBits.Clone();
			this.distanceBase = (int[])Inflater.DistanceBase.Clone();
			this.distanceExtraBits = (int[])Inflater.DistanceExtraBits.Clone();
			this.TotalIn = 0;
			this.TotalOut = 0;
			this.Input = new BitReader();
			// 32768 is the farthest distance the base tables can express.
			this.Window = new SlidingWindow(32768);
			this.State = 0;
		}
		/// <summary>
		/// Decoded bytes still held in the window keep the stream unfinished even after state 7.
		/// </summary>
		public bool IsFinished()
		{
			return this.State == 7 && this.Window.wO() == 0;
		}
		public bool NeedsInput()
		{
			return this.Input.wS();
		}
		/// <summary>
		/// Decodes literals and matches into the window while free, taken from Window.wc, is at
		/// least 258. Returns false only when bits run out mid-symbol. It returns true after an end
		/// of block or when room runs short, and SubState keeps the part of a match already read.
		/// </summary>
		private bool DecodeHuffman()
		{
			int free = this.Window.wc();
			while (free >= 258)
			{
				int num;
				if (this.SubState == 10)
				{
					// Masking with -256 leaves zero only for symbols 0 to 255, which are literals.
					// A result of -1 or 256 and above leaves the loop.
					while (((num = this.literalTable.wI(this.Input)) & -256) == 0)
					{
						this.Window.ww(num);
						if (--free < 258)
						{
							return true;
						}
					}
					if (num == -1)
					{
						return false;
					}
					// Symbol 256 ends the block, so the next call reads a new header.
					if (num == 256)
					{
						this.State = 0;
						return true;
					}
					// Length symbols start at 257, so symbol 266 selects index 9.
					this.matchLength = this.lengthBase[num - 257];
					this.extraBits = this.lengthExtraBits[num - 257];
					this.SubState = 11;
				}
				if (this.SubState == 11)
				{
					if (this.extraBits > 0)
					{
						// A negative result returns false with SubState still 11, so the same
						// extra bits are requested again on the next call.
						num = this.Input.ww(this.extraBits);
						if (num < 0)
						{
							return false;
						}
						this.matchLength += num;
						this.Input.wI(this.extraBits);
					}
					this.SubState = 12;
				}
				if (this.SubState == 12)
				{
					num = this.distanceTable.wI(this.Input);
					if (num == -1)
					{
						return false;
					}
					this.matchDistance = this.distanceBase[num];
					this.extraBits = this.distanceExtraBits[num];
					this.SubState = 13;
				}
				if (this.SubState == 13)
				{
					// A match longer than the remaining room waits with SubState 13, its distance
					// extra bits not yet read, until Inflate has drained the window.
					if (this.matchLength > free)
					{
						return true;
					}
					if (this.extraBits > 0)
					{
						num = this.Input.ww(this.extraBits);
						if (num < 0)
						{
							return false;
						}
						this.matchDistance += num;
						this.Input.wI(this.extraBits);
					}
					// free shrinks by the match length, so the outer loop stops once fewer than
					// 258 bytes of room remain.
					this.Window.fQ(this.matchLength, this.matchDistance);
					free -= this.matchLength;
					this.SubState = 10;
				}
			}
			return true;
		}
		/// <summary>
		/// True means call again. False means more input is needed or the stream is done.
		/// </summary>
		protected internal virtual bool DecodeBlock()
		{
			bool result;
			try
			{
				switch (this.State)
				{
				case 0:
				{
					// After the final block has ended, no further header is read.
					if (this.isLastBlock)
					{
						this.State = 7;
						result = false;
						return result;
					}
					// Three header bits: bit 0 is the final-block flag and the upper two bits give
					// the block type. The call returns -1 when there are too few bits.
					int num = this.Input.wH(3);
					if (num == -1)
					{
						result = false;
						return result;
					}
					this.isLastBlock = ((num & 1) == 1);
					switch (num >> 1)
					{
					// Type 0 is a stored block, and its LEN and NLEN fields are read in states 1
					// and 2.
					case 0:
						this.Input.wn();
						this.State = 1;
						break;
					// Type 1 uses the fixed tables and goes straight to Huffman decoding.
					case 1:
						this.literalTable = HuffmanTable.wc();
						this.distanceTable = HuffmanTable.wO();
						this.SubState = 10;
						this.State = 8;
						break;
					// Type 2 reads its own table definitions in state 6 before decoding.
					case 2:
						this.State = 6;
						this.dynamicBuilder = new DynamicHuffmanBuilder();
						break;
					// Type 3 is invalid. The catch below rewraps this error as the generic code
					// 101.
					default:
						throw new ProcessingException(101, "Unknown block type.");
					}
					result = true;
					return result;
				}
				case 1:
				{
					// State moves to 2 only after LEN is read, so a short input resumes at the
					// right field.
					this.StoredRemaining = this.Input.wH(16);
					if (this.StoredRemaining == -1)
					{
						result = false;
						return result;
					}
					this.State = 2;
					int num = this.Input.wH(16);
					if (num == -1)
					{
						result = false;
						return result;
					}
					// NLEN must be the bitwise complement of LEN: for example, LEN 5 requires
					// 65530.
					if (num != (this.StoredRemaining ^ 65535))
					{
						throw new ProcessingException(101, "Bad length.");
					}
					this.State = 3;
					// fk returns how many bytes it copied, which can be fewer than requested. The
					// rest stays in state 3 for later calls.
					int num2 = this.Window.fk(this.Input, this.StoredRemaining);
					this.StoredRemaining -= num2;
					if (this.StoredRemaining == 0)
					{
						this.State = 0;
						result = true;
						return result;
					}
					// Returns the opposite of NeedsInput, so Inflate keeps calling while unread
					// input remains.
					result = !this.Input.wS();
					return result;
				}
				case 2:
				{
					int num = this.Input.wH(16);
					if (num == -1)
					{
						result = false;
						return result;
					}
					if (num != (this.StoredRemaining ^ 65535))
					{
						throw new ProcessingException(101, "Bad length.");
					}
					this.State = 3;
					int num2 = this.Window.fk(this.Input, this.StoredRemaining);
					this.StoredRemaining -= num2;
					if (this.StoredRemaining == 0)
					{
						this.State = 0;
						result = true;
						return result;
					}
					result = !this.Input.wS();
					return result;
				}
				case 3:
				{
					int num2 = this.Window.fk(this.Input, this.StoredRemaining);
					this.StoredRemaining -= num2;
					if (this.StoredRemaining == 0)
					{
						this.State = 0;
						result = true;
						return result;
					}
					result = !this.Input.wS();
					return result;
				}
				case 6:
				{
					// Stays in state 6 until the builder reports complete table definitions.
					if (!this.dynamicBuilder.ww(this.Input))
					{
						result = false;
						return result;
					}
					this.literalTable = this.dynamicBuilder.wO();
					this.distanceTable = this.dynamicBuilder.wn();
					this.State = 8;
					this.SubState = 10;
					// Falls through to DecodeHuffman in the same call.
					break;
				}
				case 7:
					result = false;
					return result;
				case 8:
					break;
				default:
					throw new ProcessingException(199, "End of case statement!");
				}
				result = this.DecodeHuffman();
			}
			catch (Exception)
			{
				// Every exception thrown inside the method, including the ProcessingExceptions
				// raised here, leaves as code 101 with this message.
				throw new ProcessingException(101, "Error decoding compressed data.");
			}
			return result;
		}
		/// <summary>
		/// Appends compressed input to the BitReader and counts it in TotalIn.
		/// </summary>
		public void CopyOutput(byte[] data, int offset, int length)
		{
			this.Input.y(data, offset, length);
			this.TotalIn += length;
		}
		/// <summary>
		/// Copies bytes already in the window first, then decodes more while DecodeBlock reports
		/// progress or the window still reports bytes. The returned count can be 0, which callers
		/// use to decide between refilling and finishing.
		/// </summary>
		public int Inflate(byte[] output, int offset, int length)
		{
			// Callers must request at least one byte.
			if (length <= 0)
			{
				throw new ProcessingException(199, "Can't inflate <= 0 bytes of input!");
			}
			int num = 0;
			do
			{
				int num2 = this.Window.y(output, offset, length);
				offset += num2;
				num += num2;
				this.TotalOut += num2;
				length -= num2;
				if (length == 0)
				{
					int result = num;
					return result;
				}
			}
			while (this.DecodeBlock() || this.Window.wO() > 0);
			return num;
		}
		public int AvailableInputBytes()
		{
			return this.Input.wO();
		}
		/// <summary>
		/// Clamps the request to the bytes the BitReader still holds. ReadFooter relies on this to
		/// learn how many footer bytes it must fetch itself.
		/// </summary>
		public byte[] ReadInputBytes(int count)
		{
			if (count > this.AvailableInputBytes())
			{
				count = this.AvailableInputBytes();
			}
			byte[] array = new byte[count];
			this.Input.wn();
			this.Input.L(array, 0, array.Length);
			byte[] result = array;
			return result;
		}
		/// <summary>
		/// Base behaviour makes an early end of input an error with code 150.
		/// </summary>
		public virtual void OnUnexpectedEnd()
		{
			throw new ProcessingException(150, "Deflated stream ends early.");
		}
	}
}
