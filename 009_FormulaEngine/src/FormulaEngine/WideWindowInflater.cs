/*
 * Runs the inherited Deflate decoding with a 65536-byte window and widened tables. Length symbol
 * 285 becomes base 3 with 16 extra bits, and distance codes 30 and 31 are added so matches can
 * reach back across the whole larger window. All block parsing, Huffman decoding and the resumable
 * state handling stay those of Inflater. Only the tables and the window differ.
 */
namespace FormulaEngine
{
	internal sealed class WideWindowInflater : Inflater
	{
		/// <summary>
		/// The base constructor has already run the InitTables override through the virtual call
		/// and cloned these wide tables. This constructor fills the statics again and replaces the
		/// BitReader and the 32768-byte window with new objects, so nothing created by the base
		/// constructor is kept for decoding.
		/// </summary>
		public WideWindowInflater()
		{
			this.InitTables();
			this.TotalIn = 0;
			this.TotalOut = 0;
			this.Input = new BitReader();
			this.Window = new SlidingWindow(65536);
			this.State = 0;
		}
		/// <summary>
		/// Writes into the shared static arrays. Existing instances keep their clones, but a later
		/// construction of another Inflater rewrites the statics it fills.
		/// </summary>
		protected internal override void InitTables()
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
			// Symbol 285 now means 3 plus a 16-bit extra value, so a match can far exceed 258.
			// DecodeHuffman therefore compares matchLength against free before copying.
			Inflater.LengthBase[num++] = 3;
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
			// The 16 extra bits for symbol 285.
			Inflater.LengthExtraBits[num++] = 16;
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
			// Codes 30 and 31 use all 32 slots. With 14 extra bits each, code 30 covers 32769 to
			// 49152 and code 31 covers 49153 to 65536, which equals the window size.
			Inflater.DistanceBase[num++] = 32769;
			Inflater.DistanceBase[num++] = 49153;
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
			// The 14 extra bits for each of the two added distance codes.
			Inflater.DistanceExtraBits[num++] = 14;
			Inflater.DistanceExtraBits[num++] = 14;
		}
	}
}
