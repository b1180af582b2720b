/*
 * Lazily builds and caches shared static tables for HttpOpsl. EnsureInitialized passes
 * timeHelpers, baseHelper and baseBytes through three uQ calls in a fixed order, with each later
 * call receiving the object handed to the call before it. EnsureHelpers derives a 448-entry chain
 * of TextHelpers from baseHelper. EnsureWriterTable builds a 64-entry PropertyWriter table from
 * baseBytes, along with the 28-word Table and the Params set by EnsureParams. EnsureInitialized,
 * EnsureWriterTable and EnsureHelpers each use double-checked locking on their own lock object.
 */
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal sealed class KeyManager
	{
		public static int Rows;

		public static int Columns;

		public static int Depth;

		public static TextHelpers[] Helpers;

		public static uint[] Table;

		/// <summary>
		/// Null until EnsureWriterTable succeeds; a null or empty array counts as not yet built.
		/// </summary>
		public static PropertyWriter[] WriterTable = null;

		public static CertRequest Params = null;

		private static TimeHelpers timeHelpers = new TimeHelpers();

		private static TextHelpers baseHelper = new TextHelpers();

		private static BytesHelpers baseBytes = new BytesHelpers();

		/// <summary>
		/// EnsureParams stores this array as Params.Table and its length, 7, as Params.Shift.
		/// </summary>
		private static uint[] paramWords = new uint[] { 1420278541u, 3699850605u, 1916432554u, 3734191501u, 1361693039u, 1001465014u, 2201345046u };

		private static bool initialized = false;

		private static object initLock = new object();

		private static object writerTableLock = new object();

		private static object helpersLock = new object();

		public static void EnsureInitialized()
		{
			if (!initialized)
			{
				lock (initLock)
				{
					// Rechecking inside the lock stops a thread that waited from repeating the
					// three calls. initialized is set only after all three finish, so an exception
					// leaves it false and a later call starts over.
					if (!initialized)
					{
						uQ.Ya(timeHelpers);
						uQ.uD(ref baseHelper, timeHelpers);
						uQ.us(ref baseBytes, baseHelper);
						initialized = true;
					}
				}
			}
		}

		public static void EnsureWriterTable()
		{
			if (WriterTable != null && WriterTable.Length != 0)
			{
				return;
			}
			lock (writerTableLock)
			{
				// Rows 8, Columns 4 and Depth 14 give a product of 448, which passes the 446
				// minimum, and 8 << 3 = 64 writers. If the build returns null, the next call tries
				// again.
				if (WriterTable == null || WriterTable.Length == 0)
				{
					Rows = 8;
					Columns = 4;
					Depth = 14;
					WriterTable = BuildWriterTable(Rows, Columns, Depth);
				}
			}
		}

		public static void EnsureHelpers()
		{
			if (Helpers != null && Helpers.Length != 0)
			{
				return;
			}
			lock (helpersLock)
			{
				if (Helpers == null || Helpers.Length == 0)
				{
					Helpers = CreateHelpers();
				}
			}
		}

		public static TextHelpers[] CreateHelpers()
		{
			// Called directly rather than through EnsureHelpers, this check runs without the lock.
			if (Helpers == null || Helpers.Length == 0)
			{
				TextHelpers current = new TextHelpers();
				uQ.uT(ref current, baseHelper);
				TextHelpers[] result = new TextHelpers[448];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = new TextHelpers();
				}
				uQ.uT(ref result[0], current);
				// Entry i is copied from current after i YY calls on it, so entry 0 holds the copy
				// that was never advanced and the loop must run forward.
				for (int i = 1; i <= result.Length - 1; i++)
				{
					uQ.YY(current);
					uQ.uT(ref result[i], current);
				}
				return result;
			}
			return Helpers;
		}

		private static PropertyWriter[] BuildWriterTable(int teeth, int width, int spacing)
		{
			// A shape whose product is below 446 returns null rather than throwing.
			if (teeth < 1 || width < 1 || spacing < 1 || teeth * width * spacing < 446)
			{
				return null;
			}
			BytesHelpers point = new BytesHelpers();
			BytesHelpers accumulator = new BytesHelpers();
			KeyBlock temp = new KeyBlock();
			WordBlock scratch = new WordBlock();
			if (Params == null)
			{
				EnsureParams();
			}
			// baseBytes is read as it stands, so the starting value reflects EnsureInitialized
			// only if that has already run.
			uQ.uw(ref point, baseBytes);
			KeyBlock[] steps = new KeyBlock[width - 1];
			for (int i = 0; i < steps.Length; i++)
			{
				steps[i] = new KeyBlock();
			}
			// Gives one writer per tooth for each combination of the width - 1 step values: 8 << 3
			// = 64.
			int count = teeth << (width - 1);
			WordBlock[] blocks = new WordBlock[count];
			WordBlock[] factors = new WordBlock[count];
			PropertyWriter[] writers = new PropertyWriter[count];
			for (int i = 0; i < writers.Length; i++)
			{
				writers[i] = new PropertyWriter();
			}
			for (int i = 0; i < blocks.Length; i++)
			{
				blocks[i] = new WordBlock();
				factors[i] = new WordBlock();
			}
			uint[] table = new uint[28];
			// For 448 bits, wordCount = 448 / 32 + 1 = 15, which passes the 14-word minimum.
			int wordCount = teeth * width * spacing / 32 + 1;
			if (wordCount < 14)
			{
				throw new CryptographicException("Should not happen.");
			}
			uint[] bits = new uint[wordCount];
			int allOnes = -1;
			for (int i = 0; i < wordCount; i++)
			{
				bits[i] = (uint)allOnes;
			}
			// Adds 1 << (448 % 32) = 1 to the top word; the sum 0xFFFFFFFF + 1 wraps to 0 in the
			// uint cast.
			bits[wordCount - 1] = (uint)((bits[wordCount - 1] & 0xFFFFFFFFUL) + ((uint)(1 << (teeth * width * spacing % 32)) & 0xFFFFFFFFUL));
			uQ.G(ref bits, wordCount, 0u, Params);
			// The low bit of bits[0] picks the half of the 28-word table that receives
			// bits[0..13]. A bit of 1 puts them at 14 and the uQ.C output at 0; a bit of 0 does
			// the reverse.
			int first = 14 * ((int)bits[0] & 1);
			int second = 14 * (~(int)bits[0] & 1);
			for (int i = 0; i <= 13; i++)
			{
				table[first + i] = bits[i];
			}
			uQ.C(ref table, second, bits, 14, Params.Table, Params.Shift, -1);
			if (Params.Seed != 0u)
			{
				// With Rank 14, index is the last word of the half starting at second; Seed 30
				// adds 1 << 30 to that word.
				int index = second + Params.Rank - 1;
				table[index] = (uint)((long)(table[index] & 0xFFFFFFFFUL) + ((1 << (int)Params.Seed) & 0xFFFFFFFFL));
			}
			Table = table;
			for (int tooth = 0; tooth <= teeth - 1; tooth++)
			{
				for (int column = 0; column <= width - 1; column++)
				{
					// Column 0 restarts accumulator from point; later columns combine it with a
					// copy of point made through temp.
					if (column > 0)
					{
						uQ.uJ(ref temp, point);
						uQ.uF(ref accumulator, temp);
					}
					else
					{
						uQ.uw(ref accumulator, point);
					}
					// The final column of the last tooth stops before advancing point, and point
					// is not read after this.
					if (column == width - 1 && tooth == teeth - 1)
					{
						break;
					}
					// point advances spacing times per column, 14 in all: once here and spacing -
					// 1 times below. steps[column] keeps the value after this first advance.
					uQ.YP(point);
					if (column < width - 1)
					{
						uQ.uJ(ref steps[column], point);
					}
					for (int k = 0; k <= spacing - 2; k++)
					{
						uQ.YP(point);
					}
				}
				for (int n = 0; ; n++)
				{
					// n runs from 0 to 7 in Gray-code order. For tooth 0, slot = 7 ^ gray visits
					// 7, 6, 4, 5, 1, 0, 2, 3, and tooth t stays within slots 8t to 8t + 7.
					int gray = n ^ (n >> 1);
					int slot = (((tooth + 1) << (width - 1)) - 1) ^ gray;
					uQ.uJ(ref temp, accumulator);
					uQ.uB(ref writers[slot], temp.Writer);
					uQ.s(ref blocks[slot], temp.Block);
					if (n >= (1 << (width - 1)) - 1)
					{
						break;
					}
					// changed is the single bit that differs between this Gray value and the next;
					// the loop turns it into an index. For example, n = 1 gives gray 1, next 3,
					// changed 2 and bit 1.
					int changed = (n + 1) ^ ((n + 1) >> 1) ^ gray;
					int bit = 0;
					for (; changed > 1; changed >>= 1)
					{
						bit++;
					}
					// Whether that bit is set in the current gray value decides whether uF or uY
					// combines steps[bit] into accumulator.
					if ((gray & (1 << bit)) > 0)
					{
						uQ.uF(ref accumulator, steps[bit]);
					}
					else
					{
						uQ.uY(ref accumulator, steps[bit]);
					}
				}
			}
			// Each writer's three word blocks then go through the same j, X, s sequence with that
			// writer's factor.
			uQ.i(ref factors, blocks, count);
			for (int i = 0; i <= count - 1; i++)
			{
				uQ.j(ref scratch, writers[i].ValuesA, factors[i]);
				uQ.X(ref scratch);
				uQ.s(ref writers[i].ValuesA, scratch);
				uQ.j(ref scratch, writers[i].ValuesB, factors[i]);
				uQ.X(ref scratch);
				uQ.s(ref writers[i].ValuesB, scratch);
				uQ.j(ref scratch, writers[i].ValuesC, factors[i]);
				uQ.X(ref scratch);
				uQ.s(ref writers[i].ValuesC, scratch);
			}
			// A nonzero uQ.Q result on factors[0] throws CryptographicException instead of
			// returning the table.
			if (uQ.Q(factors[0]) != 0)
			{
				throw new CryptographicException("Should not happen.");
			}
			return writers;
		}

		public static void EnsureParams()
		{
			if (Params == null)
			{
				// Params receives Rank 14, Seed 30 and Shift 7, which is the length of paramWords.
				int nRelevantWords = 14;
				uint fThresholdBit = 30u;
				int nAllocatedWords = paramWords.Length;
				Params = new CertRequest(nRelevantWords, fThresholdBit, nAllocatedWords, paramWords);
			}
		}

		public KeyManager()
		{
		}
	}
}
