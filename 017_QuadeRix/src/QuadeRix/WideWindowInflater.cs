using System;

namespace QuadeRix
{
	/// <summary>
	/// Inflater for Deflate64 (zip method 9): a 64 KiB window, length code 285 as base 3 with 16
	/// extra bits (lengths 3 to 65538), and two more distance codes with 14 extra bits each.
	/// </summary>
	internal sealed class WideWindowInflater : DecoderBase
	{
		public WideWindowInflater()
		{
			OutputWindow = new OutputWindow(65536);
		}

		protected internal override void InitTables()
		{
			Array.Copy(new int[] { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31, 35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 3 }, LengthBase, 29);
			Array.Copy(new int[] { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 16 }, LengthExtraBits, 29);
			Array.Copy(new int[] { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193, 257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577, 32769, 49153 }, DistanceBase, 32);
			for (int i = 0; i < 32; i++)
			{
				DistanceExtraBits[i] = i < 4 ? 0 : i / 2 - 1;
			}
		}
	}
}
