/*
 * Encodes buffered literals and length/distance pairs as a dynamic-Huffman DEFLATE block, and
 * decrypts an AES-CBC payload read from another stream. DeflateEncoder collects symbols while
 * counting their frequencies in two CodeLengthTable instances. WriteBlock then builds code lengths
 * through HuffmanHeap and HuffmanNode, run-length encodes those lengths, builds a third table over
 * the run-length symbols, and writes the header, the tables and the buffered symbols through one
 * BitWriter. EncryptedInputStream parses its header and derives keys in the constructor, then
 * decrypts 64 KiB chunks on demand from ReadByte.
 */
using FenreNix;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace ZipOpsc
{
	/// <summary>
	/// Tree node for code-length construction: leaves carry a symbol index, and merged nodes carry
	/// Symbol -1 with the sum of both child frequencies.
	/// </summary>
	internal sealed class HuffmanNode
	{
		public int Frequency;
		public int Symbol;
		public HuffmanNode Left;
		public HuffmanNode Right;

		public HuffmanNode(int f, int g)
		{
			Frequency = f;
			Symbol = g;
			Left = null;
			Right = null;
		}

		public HuffmanNode(HuffmanNode x, HuffmanNode y)
		{
			Left = x;
			Right = y;
			Frequency = x.Frequency + y.Frequency;
			Symbol = -1;
		}

		/// <summary>
		/// Writes each leaf's depth as its code length, telling leaves apart by a null Left. A leaf
		/// three merges below the root gets 3. Depths here may exceed MaxBits, and countLengths
		/// clamps them later.
		/// </summary>
		public void FillLengths(byte[] arr, int num)
		{
			if (Left == null)
			{
				arr[Symbol] = (byte)num;
			}
			else
			{
				Left.FillLengths(arr, num + 1);
				Right.FillLengths(arr, num + 1);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct PackedEntry
		{
			internal long Value;
			internal bool IsSet;
		}
	}

	/// <summary>
	/// Array-backed min-heap ordered by Frequency, with the children of slot i at 2i+1 and 2i+2.
	/// </summary>
	internal sealed class HuffmanHeap
	{
		internal HuffmanNode[] Nodes;

		/// <summary>
		/// Used as the frequency of a missing child in Adjust so it never wins a comparison. Counts
		/// are shorts, so real frequencies stay far below it.
		/// </summary>
		public static int MaxWeight = 50000000;

		public int Count = 0;

		/// <summary>
		/// Adds one leaf per nonzero count, using the index as the symbol, then heapifies bottom-up
		/// from the last parent. Fewer than two leaves raises code 132, which callers treat as a
		/// single-symbol alphabet.
		/// </summary>
		public HuffmanHeap(short[] d, int iSize)
		{
			Nodes = new HuffmanNode[iSize];
			Count = 0;
			int i;
			for (i = 0; i < d.Length; ++i)
			{
				if (d[i] != 0)
				{
					Nodes[Count++] = new HuffmanNode(d[i], i);
				}
			}

			if (Count < 2)
			{
				throw new ZipException(132, "Trivial heap exception.");
			}

			for (i = Count / 2 - 1; i >= 0; --i)
			{
				Adjust(i);
			}
		}

		/// <summary>
		/// Sift-down: swaps slot i with its smaller child and recurses until neither child is
		/// smaller.
		/// </summary>
		void Adjust(int i)
		{
			int left = 2 * i + 1 < Count ? Nodes[2 * i + 1].Frequency : MaxWeight;
			int right = 2 * i + 2 < Count ? Nodes[2 * i + 2].Frequency : MaxWeight;
			int s = i;

			if (left < Nodes[i].Frequency)
			{
				s = 2 * i + 1;
			}

			if (right < Nodes[s].Frequency)
			{
				s = 2 * i + 2;
			}

			if (s != i)
			{
				HuffmanNode temp = Nodes[i];
				Nodes[i] = Nodes[s];
				Nodes[s] = temp;
				Adjust(s);
			}
		}

		/// <summary>
		/// Moves the last node to the root, shrinks Count, and sifts down to restore heap order.
		/// </summary>
		public HuffmanNode ExtractMin()
		{
			if (Count < 1)
			{
				throw new ZipException(199, "extract attempted of empty heap");
			}

			HuffmanNode min = Nodes[0];
			Nodes[0] = Nodes[Count - 1];
			Count--;
			Adjust(0);
			return min;
		}

		/// <summary>
		/// Sift-up: shifts parents down one slot while they are heavier than the new node, then
		/// places it in the hole.
		/// </summary>
		public void Insert(HuffmanNode l)
		{
			if (Count == Nodes.Length)
			{
				throw new ZipException(199, "heap too large");
			}

			Count++;
			var i = Count - 1;

			while (i > 0 && Nodes[(i - 1) / 2].Frequency > l.Frequency)
			{
				Nodes[i] = Nodes[(i - 1) / 2];
				i = (i - 1) / 2;
			}

			Nodes[i] = l;
		}
	}

	internal class HuffmanTable
	{
		/// <summary>
		/// Maps each 4-bit value to its bit-reversed value. Entries 4–7, 8–11 and 12–15 add the
		/// reversed high bits (2, 1, 3) to entries 0–3, so 6 gets 4 + 2 = 6.
		/// </summary>
		static byte[] reverseNibbles;

		static HuffmanTable()
		{
			reverseNibbles = null;
			reverseNibbles = new byte
				[0x10];
			reverseNibbles[0] = 0;
			reverseNibbles[1] = 0x8;
			reverseNibbles[2] = 0x4;
			reverseNibbles[3] = 0xc;
			int i;
			for (i = 0; i < 4; ++i)
			{
				reverseNibbles[4 + i] = (byte)((reverseNibbles[i] + 2) & 15);
			}
			for (i = 0; i < 4; ++i)
			{
				reverseNibbles[0x8 + i] = (byte)((reverseNibbles[i] + 0x1) & 15);
			}
			for (i = 0; i < 4; ++i)
			{
				reverseNibbles[0xc + i] = (byte)((reverseNibbles[i] + 0x3) & 15);
			}
		}

		public byte MaxBits;
		/// <summary>
		/// Counts holds per-symbol frequencies filled by callers, Lengths holds code lengths, and
		/// Codes holds bit-reversed codes.
		/// </summary>
		public short[] Counts;
		public short[] Codes;
		public byte[] Lengths;
		private Utilities.ModelHolder holder;

		/// <summary>
		/// Reverses the low 16 bits by reversing each nibble and swapping the nibble positions. For
		/// example, 0x8000 becomes 1 and 0xC000 becomes 3.
		/// </summary>
		public static short ReverseBits(int g)
		{
			short h =
				(short)
					((reverseNibbles[g & 15] << 0xc) | (reverseNibbles[(g >> 4) & 15] << 0x8) | (reverseNibbles[(g >> 0x8) & 15] << 0x4) |
					 (reverseNibbles[(g >> 0xc) & 15] & 15));
			return h;
		}

		/// <summary>
		/// e is the alphabet size and f is the longest allowed code length, which replaces the
		/// default of 15.
		/// </summary>
		public HuffmanTable(int e, int f)
		{
			holder = new Utilities.ModelHolder();
			MaxBits = 15;
			this.holder.Model = null as BitWriter;
			MaxBits = (byte)f;
			Counts = new short
				[e];
			this.Codes = new short
				[e];
			this.Lengths = new byte
				[e];
			int loopvar1;
			for (loopvar1 = 0; loopvar1 < e; ++loopvar1)
			{
				Counts[loopvar1] = 0;
				this.Codes[loopvar1] = 0;
				Lengths[loopvar1] = 0;
			}
		}

		/// <summary>
		/// Lengths come from the tree and are then limited and counted per length; canonical codes
		/// are assigned last because they depend on those per-length counts. With one or no used
		/// symbol, checkForType gives a single length of 1 and leaves its code at 0.
		/// </summary>
		public void BuildCodes()
		{
			try
			{
				HuffmanNode root = buildTree(Counts);
				root.FillLengths(Lengths, 0);
				short[] temp = countLengths(Lengths);
				assignCodes(Lengths, temp);
			}
			catch (ZipException e)
			{
				if (e.ErrorCode() == 132)
				{
					checkForType();
				}
				else
				{
					throw e;
				}
			}
		}

		public void SetBitWriter(BitWriter s)
		{
			holder.Model = s;
		}

		/// <summary>
		/// Needs SetBitWriter first. The reversed code is passed with its length so the writer
		/// emits it least-significant bit first.
		/// </summary>
		public void WriteSymbol(int pos)
		{
			holder.Model.A((int) Codes[pos], (int) Lengths[pos]);
		}

		/// <summary>
		/// Returns one past the last symbol with a nonzero length, and at least 1. If the last used
		/// literal is 259, it returns 260, which the header stores as 260 - 257 = 3.
		/// </summary>
		public int FindLastUsed()
		{
			int i = Lengths.Length - 1;
			while (Lengths[i] == 0 && i > 0)
			{
				i--;
			}
			return i + 1;
		}

		/// <summary>
		/// Repeatedly merges the two lightest nodes until a single root remains.
		/// </summary>
		private HuffmanNode buildTree(short[] l)
		{
			HuffmanHeap pq = new HuffmanHeap(l, l.Length);
			while (pq.Count > 1)
			{
				HuffmanNode left = pq.ExtractMin();
				HuffmanNode right = pq.ExtractMin();
				pq.Insert(new HuffmanNode(left, right));
			}
			HuffmanNode min = pq.ExtractMin();
			return min;
		}

		/// <summary>
		/// Starting below MaxBits, finds a level with codes and moves codes one level deeper, each
		/// move reducing overflow by 2^(MaxBits - depth), until the excess from findJ is absorbed.
		/// Any negative remainder is split between the two deepest levels.
		/// </summary>
		private void verifyDepth(byte[] arr, short[] bl, int overflow)
		{
			int depth = MaxBits;
			while (true)
			{
				if (bl[--depth] != 0)
				{
					do
					{
						--bl[depth];
						++bl[depth + 1];
						overflow -= (1 << (MaxBits - depth));
						++depth;
					}
					while (overflow > 0 && depth < MaxBits);

					if (overflow <= 0)
					{
						break;
					}
				}
			}

			if (overflow < 0)
			{
				bl[MaxBits] += (short) (overflow/2);
				bl[MaxBits - 1] -= (short) (overflow/2);
			}

			// Rebuilds a heap from the original frequencies and hands the longest remaining
			// lengths to the least frequent symbols first. A trivial heap is unexpected here
			// because a tree of at least two leaves already existed.
			try
			{
				HuffmanHeap pq = new HuffmanHeap(Counts, Counts.Length);
				int len;
				for (len = MaxBits; len >= 1; --len)
				{
					for (int ct = 0; ct < bl[len]; ++ct)
					{
						arr[pq.ExtractMin().Symbol] = (byte) len;
					}
				}
			}
			catch (ZipException e)
			{
				if (e.ErrorCode() == 132)
				{
					throw new ZipException(199, "Unexpected trivial heap.");
				}
				throw e;
			}
		}

		/// <summary>
		/// Walks the levels beyond MaxBits from deepest to shallowest. At each level it adds the
		/// leaves there plus half the nodes counted one level deeper, so two leaves at MaxBits+2
		/// and one at MaxBits+1 give 2 + (1 + 1) = 4. An odd carry means unpaired nodes and throws.
		/// </summary>
		private int findJ(byte[] arr)
		{
			int sum = 0;
			int k = 0;
			int i = MaxBits + (100) - 1;
			while (i >= MaxBits + 1)
			{
				if (k%2 != 0)
				{
					throw new ZipException(199, "Uneven overflow.");
				}
				k /= 2;
				sum += arr[i] + k;
				k += arr[i];
				--i;
			}
			int temp = sum;
			return temp;
		}

		/// <summary>
		/// Returns bl, where bl[n] is the number of symbols with length n. Lengths above MaxBits
		/// are tallied in levCts by their original depth and clamped to MaxBits before counting; if
		/// any were clamped, verifyDepth then reshapes the counts and reassigns the lengths.
		/// </summary>
		private short[] countLengths(byte[] arr)
		{
			byte[] levCts = new byte[MaxBits + (100)];
			int k;
			for (k = 0;
				 k < MaxBits + (100);
				 ++k)
			{
				levCts[k] = 0;
			}
			var 
				overflow = false;
			short[] bl = new short
				[MaxBits + 1];

			for (k = 0;
				 k <= MaxBits;
				 ++k)
			{
				bl[k] = 0;
			}

			for (k = 0;
				 k < arr.Length;
				 ++k)
			{
				if (arr[k] > MaxBits)
				{
					++levCts[arr[k]];
					arr[k] = MaxBits;
					overflow = true;
				}
				++bl[arr[k]];
			}

			if (overflow)
			{
				verifyDepth(arr, bl, findJ(levCts));
			}
			return bl;
		}

		/// <summary>
		/// Assigns canonical codes. bl__[z] is the first code of length z, left-aligned in 16 bits,
		/// and the running total must reach exactly 0x10000 for a complete code. Lengths {1,2,2}
		/// give starts 0 and 0x8000, so the symbols get codes 0, 1 and 3 after reversal.
		/// </summary>
		private void assignCodes(byte[] arr, short[] bl)
		{
			int i = 0;
			const int j = 0;
			// bl[0] counts unused symbols, so it is cleared to keep them out of the code space.
			bl[j] = 0;
			int z = 1;
			var bl__ = new int[MaxBits + 1];
			while (z <= MaxBits)
			{
				bl__[z] = i;
				i = i + (bl[z] << (16 - z));
				z++;
			}
			if (i != 0x10000)
			{
				throw new ZipException(199, "Codes do not add up");
			}
			for (int hu = 0; hu < arr.Length; ++hu)
			{
				if (arr[hu] != 0)
				{
					Codes[hu] = ReverseBits(bl__[arr[hu]]);
					bl__[arr[hu]] += 1 << (16 - arr[hu]);
				}
			}
		}

		/// <summary>
		/// Gives length 1 to the first counted symbol, or to symbol 0 if none is counted, so the
		/// table still has one entry.
		/// </summary>
		private void checkForType()
		{
			int w = 0;
			while (w < Counts.Length && Counts[w] == 0)
			{
				w++;
			}
			if (w != Counts.Length)
			{
				Lengths[w] = 1;
			}
			else
			{
				Lengths[0] = 1;
			}
		}
	}

	/// <summary>
	/// Adds run-length encoding of Lengths into symbols 0–18 with extra bits, in the form the block
	/// header uses for its literal and distance tables.
	/// </summary>
	internal sealed class CodeLengthTable : HuffmanTable
	{
		internal byte[] EncodedLengths;
		internal int[] ExtraBits;
		internal int[] ExtraBitCounts;
		internal static byte[] SharedBuffer;
		internal int EntryCount = 0;

		public CodeLengthTable(int e, int f) : base(e, f)
		{
			EntryCount = 0;
		}

		/// <summary>
		/// Counts up to max consecutive entries equal to value, starting at index start.
		/// </summary>
		private int countRun(int value, int start, int max)
		{
			int run = 0;
			while (start < Lengths.Length && run < max && Lengths[start++] == value)
			{
				run++;
			}
			return run;
		}

		/// <summary>
		/// A zero run of 12 becomes symbol 18 with extra 1, and a zero run of 5 becomes 17 with
		/// extra 2. Five equal nonzero lengths are written once and then as 16 with extra 1, which
		/// repeats them four more times.
		/// </summary>
		public void BuildRunLengths()
		{
			int i = 0;
			EncodedLengths = new byte[Lengths.Length];
			ExtraBits = new int[Lengths.Length];
			ExtraBitCounts = new int[Lengths.Length];
			while (i < Lengths.Length)
			{
				int run;
				if (Lengths[i] == 0)
				{
					run = 1 + countRun(0, i + 1, 137);
					// Trailing zeros are dropped because FindLastUsed excludes them from the
					// header count. A single 0 is still emitted if nothing else was.
					if (i + run == Lengths.Length)
					{
						if (EntryCount == 0)
						{
							EncodedLengths[EntryCount++] = 0;
						}
						return;
					}
					if (run >= 11)
					{
						ExtraBitCounts[EntryCount] = 7;
						ExtraBits[EntryCount] = run - 11;
						EncodedLengths[EntryCount++] = 18;
						i += run;
					}
					else if (run >= 3)
					{
						ExtraBitCounts[EntryCount] = 3;
						ExtraBits[EntryCount] = run - 3;
						EncodedLengths[EntryCount++] = 17;
						i += run;
					}
					else
					{
						EncodedLengths[EntryCount++] = 0;
						i++;
					}
				}
				else
				{
					// Runs of 2 or 3 fall through and are emitted one entry per pass.
					run = 1 + countRun(Lengths[i], i + 1, 6);
					EncodedLengths[EntryCount++] = Lengths[i];
					i++;
					if (run >= 4)
					{
						ExtraBits[EntryCount] = (byte)(run - 4);
						ExtraBitCounts[EntryCount] = 2;
						EncodedLengths[EntryCount++] = 16;
						i += run - 1;
					}
				}
			}
		}

		/// <summary>
		/// Symbols above 15 are the repeat codes, so each one is followed by its extra bits.
		/// </summary>
		public void WriteEncoded(BitWriter wind, HuffmanTable table)
		{
			table.SetBitWriter(wind);
			for (int i = 0; i < EntryCount; ++i)
			{
				table.WriteSymbol(EncodedLengths[i]);
				if (EncodedLengths[i] > 15)
				{
					wind.A(ExtraBits[i], ExtraBitCounts[i]);
				}
			}
		}

		/// <summary>
		/// Tallies run-length symbols into table.Counts. BuildRunLengths must run first to fill
		/// EncodedLengths.
		/// </summary>
		public void CountFrequencies(HuffmanTable table)
		{
			for (int i = 0; i < EntryCount; ++i)
			{
				table.Counts[EncodedLengths[i]]++;
			}
		}
	}

	internal sealed class DeflateEncoder
	{
		internal CodeLengthTable LiteralTree;
		internal CodeLengthTable DistanceTree;
		internal HuffmanTable LengthTree;
		internal byte[] SymbolBuffer;
		internal short[] DistanceBuffer;
		internal int BufferCount;

		internal static char[] CharTable;

		/// <summary>
		/// Order in which code-length-code lengths are stored in the block header.
		/// </summary>
		internal byte[] BitLengthOrder = new byte[19];

		public DeflateEncoder()
		{
			BitLengthOrder[0] = 16;
			BitLengthOrder[1] = 17;
			BitLengthOrder[2] = 18;
			BitLengthOrder[3] = 0;
			BitLengthOrder[4] = 8;
			BitLengthOrder[5] = 7;
			BitLengthOrder[6] = 9;
			BitLengthOrder[7] = 6;
			BitLengthOrder[8] = 10;
			BitLengthOrder[9] = 5;
			BitLengthOrder[10] = 11;
			BitLengthOrder[11] = 4;
			BitLengthOrder[12] = 12;
			BitLengthOrder[13] = 3;
			BitLengthOrder[14] = 13;
			BitLengthOrder[15] = 2;
			BitLengthOrder[16] = 14;
			BitLengthOrder[17] = 1;
			BitLengthOrder[18] = 15;
			// Tables for 286 literal/length symbols, 30 distance codes, and 19 code-length symbols
			// limited to 7 bits.
			LiteralTree = new CodeLengthTable(286, 15);
			DistanceTree = new CodeLengthTable(30, 15);
			LengthTree = new HuffmanTable(19, 7);
			// Entries pair the buffers: a DistanceBuffer value of 0 marks a literal byte, and any
			// other value marks a match distance with length - 3 stored in SymbolBuffer.
			SymbolBuffer = new byte[16384];
			DistanceBuffer = new short[16384];
			BufferCount = 0;
		}

		/// <summary>
		/// Must run after each WriteBlock, because WriteBlock does not clear BufferCount or the
		/// counts.
		/// </summary>
		public void Reset()
		{
			LiteralTree = new CodeLengthTable(286, 15);
			DistanceTree = new CodeLengthTable(30, 15);
			LengthTree = new HuffmanTable(19, 7);
			for (int i = 0; i < 16384; ++i)
			{
				SymbolBuffer[i] = 0;
				DistanceBuffer[i] = 0;
			}
			BufferCount = 0;
		}

		/// <summary>
		/// Maps length - 3 (0–255) to a length symbol. Length 20 gives 17, then 8 with l = 261,
		/// then 4 with l = 265, so the result is 269. The value 255, for length 258, maps directly
		/// to 285.
		/// </summary>
		private int posGObits(int dist)
		{
			if (dist == 0xff)
			{
				return 285;
			}

			int l = 257;
			while (dist >= 8)
			{
				l += 4;
				dist >>= 1;
			}
			return l + dist;
		}

		/// <summary>
		/// Maps a distance to its code through binary narrowing of distance - 1. Distance 100 gives
		/// 99, which shifts to 6 and then 3 with k = 10, so the result is code 13.
		/// </summary>
		private int distGO(int dist)
		{
			dist--;
			int k = 0;
			if (dist > 0x1ff)
			{
				k += 0x10;
				dist >>= 8;
			}

			if (dist > 0x1f)
			{
				k += 0x8;
				dist >>= 4;
			}

			if (dist > 0x7)
			{
				k += 0x4;
				dist >>= 2;
			}

			if (dist > 0x3)
			{
				k += 0x2;
				dist >>= 1;
			}

			return k + dist;
		}

		/// <summary>
		/// Returns true once 16384 entries are buffered, at which point the caller has to write the
		/// block before adding more.
		/// </summary>
		public bool AddLiteral(int literal)
		{
			SymbolBuffer[BufferCount] = (byte) literal;
			DistanceBuffer[BufferCount] = 0;
			++BufferCount;
			++(LiteralTree.Counts[literal]);
			bool lp = (BufferCount == 16384);
			return lp;
		}

		public bool AddMatch(int length, int dist)
		{
			SymbolBuffer[BufferCount] = (byte) (length - 3);
			DistanceBuffer[BufferCount] = (short) dist;
			++BufferCount;
			++(LiteralTree.Counts[posGObits(length - 3)]);
			++(DistanceTree.Counts[distGO(dist)]);
			bool lp = (BufferCount == 16384);
			return lp;
		}

		public void WriteBlock(BitWriter wind, bool eof)
		{
			// Counts the end-of-block symbol 256 so it receives a code.
			++(LiteralTree.Counts[256]);
			LiteralTree.BuildCodes();
			DistanceTree.BuildCodes();
			LiteralTree.BuildRunLengths();
			DistanceTree.BuildRunLengths();
			LiteralTree.CountFrequencies(LengthTree);
			DistanceTree.CountFrequencies(LengthTree);
			LengthTree.BuildCodes();
			// Leaves hclength at one past the last header position whose code-length symbol is
			// used, and never below 4.
			int hclength = 4;
			for (int l = 18; l >= hclength; l--)
			{
				if (LengthTree.Lengths[BitLengthOrder[l]] != 0)
				{
					hclength = l + 1;
				}
			}

			wind.A((eof ? 1 : 0), 1);
			wind.A(2, 2); // block in dynamic form
			wind.A(LiteralTree.FindLastUsed() - 257, 5);
			wind.A(DistanceTree.FindLastUsed() - 1, 5);
			wind.A(hclength - 4, 4);
			for (int i = 0; i < hclength; ++i)
			{
				wind.A(LengthTree.Lengths[BitLengthOrder[i]], 3);
			}

			LiteralTree.WriteEncoded(wind, LengthTree);
			DistanceTree.WriteEncoded(wind, LengthTree);

			LiteralTree.SetBitWriter(wind);                            // assign outputs
			DistanceTree.SetBitWriter(wind);

			for (int j = 0; j < BufferCount; ++j)
			{
				if (DistanceBuffer[j] == 0)
				{
					LiteralTree.WriteSymbol((int) (SymbolBuffer[j]&0xff));
				}
				else
				{
					int lit = (int) (SymbolBuffer[j]&0xff);
					int dis = (int) (DistanceBuffer[j]&0xffff);

					int temp = posGObits(lit);
					int temp2 = distGO(dis);

					LiteralTree.WriteSymbol(temp);
					// Length symbols 265–284 carry (symbol - 261) / 4 extra bits. Length 20 is
					// symbol 269 with 2 bits holding 17 & 3 = 1, above its base length of 19.
					if (temp >= 0x105 && temp <= 284)
					{
						int temp3 = (temp - 261)/4;
						wind.A(lit & ((1 << temp3) - 1), temp3);
					}
					DistanceTree.WriteSymbol(temp2);
					// Distance codes from 4 carry (code - 2) / 2 extra bits. Distance 100 is code
					// 13 with 5 bits holding 99 & 31 = 3, above base 97.
					if (temp2 >= 4)
					{
						int temp4 = (temp2 - 2)/2;
						wind.A((dis - 1) & ((1 << temp4) - 1), temp4);
					}
				}
			}
			LiteralTree.WriteSymbol(256);
		}
	}

	internal sealed class EncryptedInputStream : ReadStream
	{
		private SymmetricAlgorithm sys;
		private ICryptoTransform cTr;

		private int count;
		private CryptoState.DecryptState state;

		/// <summary>
		/// Reads a header of little-endian length-prefixed fields from baseStream and requires bit
		/// 0 of the type field. A first key derived from the password decrypts key1; a second key
		/// is then derived using that result and the salt, and the salt serves as the IV. The IV
		/// field is passed once through the final decryptor before any data is read. Any failure is
		/// reported as code 199.
		/// </summary>
		public EncryptedInputStream(ReadStream baseStream, byte[] password, long length)
		{
			state = new CryptoState.DecryptState();

			sys = null;
			cTr = null;

			state.H = 0;
			state.k = 0;
			count = 0;
			v = 0;
			state.p = null;

			try
			{
				this.state.me = baseStream;
				this.state.H = length;
				int headSalt = readVer();
				byte[] salt = new byte[headSalt];
				baseStream.Read(salt, 0, salt.Length);
				int verLength = readNum();
				// length counts the whole entry, so the header bytes are subtracted to leave the
				// ciphertext length that setRead compares against.
				long datalen = state.H - (6 + headSalt + verLength);
				this.state.H = datalen;
				int headerField1 = readVer();
				int headerField2 = readVer();
				int keyLength = readVer();
				int fileType = readVer();
				bool wasUsingExtraKey = (fileType & 1) == 1;
				if (!wasUsingExtraKey)
				{
					throw new ZipException(702, "Not implemented.");
				}
				int keyLength2 = readVer();
				byte[] key1 = new byte[keyLength2];
				baseStream.Read(key1, 0, key1.Length);
				byte[] key2 = new byte[4];
				baseStream.Read(key2, 0, key2.Length);
				int ivLength = readVer();
				byte[] IV = new byte[ivLength];
				baseStream.Read(IV, 0, IV.Length);
				sys = FenreNix.CryptoHelper.CreateAlgorithm("aes");
				FenreNix.CryptoHelper.SetMode(sys, CipherMode.CBC);
				Sha1Digest digest = new Sha1Digest();
				FileEntry.ResetHash<HashAlgorithm>(digest, 'ˣ', 748);
				ZipOutputStream.H<HashAlgorithm>(digest, password, 0, password.Length, 860, 839);
				byte[] keygen1 = Tea256Encryptor.GetHashBytes<HashAlgorithm>(digest, 891, 836);
				byte[] firstKey = PemEncoding.Slice(xorCode(keygen1), 0, keyLength / 8);
				cTr = HmacSha256.CreateDecryptorFor<SymmetricAlgorithm>(sys, firstKey, salt, 535, 624);
				byte[] verifier = cTr.TransformFinalBlock(key1, 0, key1.Length);
				FileEntry.ResetHash<HashAlgorithm>(digest, 'ʀ', 655);
				CryptoTransformHelper.s<HashAlgorithm>(digest, salt, 0, salt.Length, salt, 0, 732, 760);
				ZipOutputStream.H<HashAlgorithm>(digest, verifier, 0, verifier.Length - 16, 45, 54);
				keygen1 = Tea256Encryptor.GetHashBytes<HashAlgorithm>(digest, 939, 916);
				byte[] finalKeyReal = PemEncoding.Slice(xorCode(keygen1), 0, keyLength / 8);
				cTr = sys.CreateDecryptor(finalKeyReal, salt);
				cTr.TransformBlock(IV, 0, IV.Length, IV, 0);
			}
			catch (Exception)
			{
				throw new ZipException(199, "Error creating keys.");
			}
		}

		/// <summary>
		/// XORs rem into 64-byte blocks of 0x36 and 0x5C, hashes each block through a helper with a
		/// SHA-1 instance, and concatenates the two results into a buffer twice rem's length.
		/// </summary>
		private byte[] xorCode(byte[] rem)
		{
			byte[] L_3 = new byte[rem.Length*2];
			try
			{
				var labl = new byte[64];
				int i;
				for (i = 0;
					 i < labl.Length;
					 ++i)
				{
					labl[i] = 0x36;
					if (i < rem.Length)
					{
						labl[i] ^= rem[i];
					}
				}
				HashAlgorithm ha = new Sha1Digest();
				byte[] inner = Deflate64Decoder.F<HashAlgorithm>(ha, labl, 'ν', 'ν');
				ZipUtilities.CopyBlock(inner, 0, L_3, 0, inner.Length);
				labl = new byte[64];

				for (i = 0;
					 i < labl.Length;
					 ++i)
				{
					labl[i] = 0x5C;
					if (i < rem.Length)
					{
						labl[i] ^= rem[i];
					}
				}
				byte[] outer = Deflate64Decoder.F<HashAlgorithm>(ha, labl, 'Æ', 'Æ');
				ZipUtilities.CopyBlock(outer, 0, L_3, inner.Length, outer.Length);
			}
			catch (Exception)
			{
				throw new ZipException(199, "Error creating keys.");
			}
			return L_3;
		}

		private int readVer()
		{
			int l = readPFC(2);
			return l;
		}

		private int readNum()
		{
			int l = readPFC(4);
			return l;
		}

		/// <summary>
		/// Reads exactly length bytes and throws if the stream ends early.
		/// </summary>
		private int readPFC(int length)
		{
			byte[] rl = new byte[length];
			for (int i = 0;
				 i < length;
				 ++i)
			{
				int k = state.me.ReadByte();
				if (k == -1)
				{
					throw new IOException("Could not read from underlying input stream.");
				}
				rl[i] = (byte) k;
			}
			return bToI(rl, 0, length);
		}

		/// <summary>
		/// Little-endian: bytes 0x10, 0x00 give 16.
		/// </summary>
		private int bToI(byte[] bi, int start, int cnt)
		{
			int l = 0;
			for (int i = cnt - 1;
				 i >= 0;
				 --i)
			{
				l = (l << 8) + (bi[start + i]&0xff);
			}
			return l;
		}

		/// <summary>
		/// Stops early only when ReadByte reports the end, so a short count marks the end of the
		/// data.
		/// </summary>
		public override int Read(byte[] buff, int start, int length)
		{
			int count = 0;
			while (count < length)
			{
				int k = ReadByte();
				if (k == -1)
				{
					break;
				}
				buff[start + count] = (byte) k;
				++count;
			}
			return count;
		}

		/// <summary>
		/// Refills the decrypted buffer once it has been consumed.
		/// </summary>
		public override int ReadByte()
		{
			if (count >= state.k)
			{
				count = 0;
				if (!setRead())
				{
					return -1;
				}
			}
			return state.p[count++]&0xff;
		}

		/// <summary>
		/// v tracks the ciphertext consumed so far. When it reaches the ciphertext length, the
		/// chunk goes through TransformFinalBlock to finish the final block; otherwise
		/// TransformBlock writes into a buffer with 16 bytes of slack beyond the chunk size.
		/// </summary>
		private bool setRead()
		{
			byte[] buff = new byte[1024*64];
			int len = state.me.Read(buff, 0, buff.Length);
			if (len < 0)
			{
				return false;
			}
			v += len;
			if (v == state.H)
			{
				try
				{
					state.p = cTr.TransformFinalBlock(buff, 0, len);
				}
				catch (Exception)
				{
					throw new ZipException(199, "Error decrypting data.");
				}
				state.k = state.p.Length;
			}
			else
			{
				state.p = new byte[1024*64 + 16];
				try
				{
					state.k = cTr.TransformBlock(buff, 0, len, state.p, 0);
				}
				catch (Exception)
				{
					throw new ZipException(199, "Error decrypting data.");
				}
			}
			return true;
		}
	}
}
