/*
 * Provides static arithmetic on LargeInteger values whose Digits hold 32-bit words, least
 * significant first, over two kinds of field. For an odd modulus it adds, subtracts, halves and
 * inverts word by word, and reduces products either with one of five fixed word-folding routines
 * chosen by an integer code or with LargeInteger.Modulo. For a binary polynomial modulus it uses
 * XOR, carry-less products, XOR folding of high words and a shift-and-XOR inversion loop. On these
 * rest point routines for each field: addition and doubling in two and three coordinates, a
 * bit-by-bit scalar loop, conversion back to two coordinates, and a check of a cubic relation
 * between x and y. An x whose WordCount is zero marks the neutral point: adding it returns the
 * other operand, and results with no finite coordinates are given that mark.
 */
namespace HttpOpsl
{
	using System;

	/// <summary>
	/// Holds no instance state; every method is static and works on LargeInteger objects supplied
	/// by the caller, several of which serve as scratch space and are overwritten.
	/// </summary>
	internal sealed class BinaryFieldMath
	{
		/// <summary>
		/// Reduces a value of up to 12 words by adding three terms built from words 6 to 11 onto
		/// words 0 to 5, then subtracting modulus while the sum is greater. The word placements
		/// give a residue only for a modulus of the shape they assume, which callers pick by
		/// passing code 0x6101 to DispatchByCode. sum and term are caller scratch, and the result
		/// goes to LargeInteger.CopyFrom with value as its target.
		/// </summary>
		public static void MultiplyTwelveWords(LargeInteger value, LargeInteger modulus, LargeInteger sum, LargeInteger term)
		{
			// Clears words from the current WordCount up to word 11 so the fixed indexes below
			// read zeros instead of words left from an earlier, longer value; Digits must
			// therefore have room for 12 words.
			for (int i = value.WordCount; i < 12; i++)
			{
				value.Digits[i] = 0u;
			}
			sum.Digits[0] = value.Digits[0];
			sum.Digits[1] = value.Digits[1];
			sum.Digits[2] = value.Digits[2];
			sum.Digits[3] = value.Digits[3];
			sum.Digits[4] = value.Digits[4];
			sum.Digits[5] = value.Digits[5];
			sum.WordCount = 6;
			// First added term: words 6 and 7 at positions 0-1 and again at 2-3; only four words
			// are filled, so WordCount is 4.
			term.Digits[0] = value.Digits[6];
			term.Digits[1] = value.Digits[7];
			term.Digits[2] = value.Digits[6];
			term.Digits[3] = value.Digits[7];
			term.WordCount = 4;
			LargeInteger.Add(sum, term, sum);
			// Second added term: words 8 and 9 at positions 2-3 and 4-5, with positions 0-1 zero.
			term.Digits[0] = 0u;
			term.Digits[1] = 0u;
			term.Digits[2] = value.Digits[8];
			term.Digits[3] = value.Digits[9];
			term.Digits[4] = value.Digits[8];
			term.Digits[5] = value.Digits[9];
			term.WordCount = 6;
			LargeInteger.Add(sum, term, sum);
			// Third added term repeats words 10 and 11 at all three positions, filling all six
			// words.
			term.Digits[0] = value.Digits[10];
			term.Digits[1] = value.Digits[11];
			term.Digits[2] = value.Digits[10];
			term.Digits[3] = value.Digits[11];
			term.Digits[4] = value.Digits[10];
			term.Digits[5] = value.Digits[11];
			term.WordCount = 6;
			LargeInteger.Add(sum, term, sum);
			int top;
			// Walks down from the top word to drop leading zero words, stopping at word 0 so a
			// zero sum keeps WordCount 1; IsGreater then receives the trimmed length.
			for (top = sum.WordCount - 1; (top > 0) && (sum.Digits[top] == 0u); top--)
			{
			}
			sum.WordCount = top + 1;
			// The three additions can leave the sum more than one modulus above the residue, so
			// subtraction repeats until the sum is no longer greater.
			while (LargeInteger.IsGreater(sum, modulus))
			{
				LargeInteger.Subtract(sum, modulus, sum);
			}
			LargeInteger.CopyFrom(ref value, sum);
		}

		/// <summary>
		/// Reduces up to 14 words into seven for code 0x6102: two terms built from words 7 to 13
		/// are added onto words 0 to 6 and two more are subtracted. Before each subtraction the
		/// term is compared with the running sum, and when it is larger modulus is added once so
		/// the unsigned word subtraction cannot go below zero; this holds while the term is smaller
		/// than sum plus modulus.
		/// </summary>
		public static void MultiplyFourteenWords(LargeInteger value, LargeInteger modulus, LargeInteger sum, LargeInteger term)
		{
			// Zero-fills up to word 13 so the fixed indexes read zeros for a shorter input.
			for (int i = value.WordCount; i < 14; i++)
			{
				value.Digits[i] = 0u;
			}
			sum.WordCount = 7;
			term.WordCount = 7;
			sum.Digits[0] = value.Digits[0];
			sum.Digits[1] = value.Digits[1];
			sum.Digits[2] = value.Digits[2];
			sum.Digits[3] = value.Digits[3];
			sum.Digits[4] = value.Digits[4];
			sum.Digits[5] = value.Digits[5];
			sum.Digits[6] = value.Digits[6];
			// Words 0 to 2 of term are zeroed here and the next term does not rewrite them, so
			// both added terms start three words up.
			term.Digits[0] = 0u;
			term.Digits[1] = 0u;
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[7];
			term.Digits[4] = value.Digits[8];
			term.Digits[5] = value.Digits[9];
			term.Digits[6] = value.Digits[10];
			LargeInteger.Add(sum, term, sum);
			// Only words 3 to 6 change: this term is words 11 to 13 placed three words up, with
			// word 6 zero.
			term.Digits[3] = value.Digits[11];
			term.Digits[4] = value.Digits[12];
			term.Digits[5] = value.Digits[13];
			term.Digits[6] = 0u;
			LargeInteger.Add(sum, term, sum);
			// First subtracted term: words 7 to 13 in their own order at positions 0 to 6.
			term.Digits[0] = value.Digits[7];
			term.Digits[1] = value.Digits[8];
			term.Digits[2] = value.Digits[9];
			term.Digits[3] = value.Digits[10];
			term.Digits[4] = value.Digits[11];
			term.Digits[5] = value.Digits[12];
			term.Digits[6] = value.Digits[13];
			int top;
			// Trims the term so its WordCount matches its value before IsGreater compares it with
			// sum.
			for (top = term.WordCount - 1; (top > 0) && (term.Digits[top] == 0u); top--)
			{
			}
			term.WordCount = top + 1;
			if (LargeInteger.IsGreater(term, sum))
			{
				LargeInteger.Add(sum, modulus, sum);
			}
			LargeInteger.Subtract(sum, term, sum);
			// Second subtracted term holds only words 11 to 13; the trim can start at index 2
			// because words 3 to 6 are set to zero.
			term.Digits[0] = value.Digits[11];
			term.Digits[1] = value.Digits[12];
			term.Digits[2] = value.Digits[13];
			term.Digits[3] = 0u;
			term.Digits[4] = 0u;
			term.Digits[5] = 0u;
			term.Digits[6] = 0u;
			for (top = 2; (top > 0) && (term.Digits[top] == 0u); top--)
			{
			}
			term.WordCount = top + 1;
			if (LargeInteger.IsGreater(term, sum))
			{
				LargeInteger.Add(sum, modulus, sum);
			}
			LargeInteger.Subtract(sum, term, sum);
			// Final trim of sum, then the same repeated subtraction of modulus as in
			// MultiplyTwelveWords.
			for (top = sum.WordCount - 1; (top > 0) && (sum.Digits[top] == 0u); top--)
			{
			}
			sum.WordCount = top + 1;
			while (LargeInteger.IsGreater(sum, modulus))
			{
				LargeInteger.Subtract(sum, modulus, sum);
			}
			LargeInteger.CopyFrom(ref value, sum);
		}

		/// <summary>
		/// Reduces up to 16 words into eight for code 0x6103: four terms built from words 8 to 15
		/// are added, the first two each added twice so they count double, and four more are
		/// subtracted, each subtraction guarded by one conditional addition of modulus as in
		/// MultiplyFourteenWords.
		/// </summary>
		public static void MultiplySixteenWords(LargeInteger value, LargeInteger modulus, LargeInteger sum, LargeInteger term)
		{
			for (int i = value.WordCount; i < 0x10; i++)
			{
				value.Digits[i] = 0u;
			}
			sum.WordCount = 8;
			term.WordCount = 8;
			sum.Digits[0] = value.Digits[0];
			sum.Digits[1] = value.Digits[1];
			sum.Digits[2] = value.Digits[2];
			sum.Digits[3] = value.Digits[3];
			sum.Digits[4] = value.Digits[4];
			sum.Digits[5] = value.Digits[5];
			sum.Digits[6] = value.Digits[6];
			sum.Digits[7] = value.Digits[7];
			term.Digits[0] = 0u;
			term.Digits[1] = 0u;
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[11];
			term.Digits[4] = value.Digits[12];
			term.Digits[5] = value.Digits[13];
			term.Digits[6] = value.Digits[14];
			term.Digits[7] = value.Digits[15];
			// The same term is added a second time, giving it weight two.
			LargeInteger.Add(sum, term, sum);
			LargeInteger.Add(sum, term, sum);
			term.Digits[0] = 0u;
			term.Digits[1] = 0u;
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[12];
			term.Digits[4] = value.Digits[13];
			term.Digits[5] = value.Digits[14];
			term.Digits[6] = value.Digits[15];
			term.Digits[7] = 0u;
			// This term too is added twice; its word 7 is zero.
			LargeInteger.Add(sum, term, sum);
			LargeInteger.Add(sum, term, sum);
			// term keeps WordCount 8 from the start for every addition; only the subtraction steps
			// below trim it.
			term.Digits[0] = value.Digits[8];
			term.Digits[1] = value.Digits[9];
			term.Digits[2] = value.Digits[10];
			term.Digits[3] = 0u;
			term.Digits[4] = 0u;
			term.Digits[5] = 0u;
			term.Digits[6] = value.Digits[14];
			term.Digits[7] = value.Digits[15];
			LargeInteger.Add(sum, term, sum);
			term.Digits[0] = value.Digits[9];
			term.Digits[1] = value.Digits[10];
			term.Digits[2] = value.Digits[11];
			term.Digits[3] = value.Digits[13];
			term.Digits[4] = value.Digits[14];
			term.Digits[5] = value.Digits[15];
			term.Digits[6] = value.Digits[13];
			term.Digits[7] = value.Digits[8];
			LargeInteger.Add(sum, term, sum);
			term.Digits[0] = value.Digits[11];
			term.Digits[1] = value.Digits[12];
			term.Digits[2] = value.Digits[13];
			term.Digits[3] = 0u;
			term.Digits[4] = 0u;
			term.Digits[5] = 0u;
			term.Digits[6] = value.Digits[8];
			term.Digits[7] = value.Digits[10];
			int top;
			// Trims from word 7 down before comparing, as word 7 of this term can be zero.
			for (top = 7; (top > 0) && (term.Digits[top] == 0u); top--)
			{
			}
			term.WordCount = top + 1;
			if (LargeInteger.IsGreater(term, sum))
			{
				LargeInteger.Add(sum, modulus, sum);
			}
			LargeInteger.Subtract(sum, term, sum);
			// Second subtracted term; the steps are the same as for the first.
			term.Digits[0] = value.Digits[12];
			term.Digits[1] = value.Digits[13];
			term.Digits[2] = value.Digits[14];
			term.Digits[3] = value.Digits[15];
			term.Digits[4] = 0u;
			term.Digits[5] = 0u;
			term.Digits[6] = value.Digits[9];
			term.Digits[7] = value.Digits[11];
			for (top = 7; (top > 0) && (term.Digits[top] == 0u); top--)
			{
			}
			term.WordCount = top + 1;
			if (LargeInteger.IsGreater(term, sum))
			{
				LargeInteger.Add(sum, modulus, sum);
			}
			LargeInteger.Subtract(sum, term, sum);
			// Third subtracted term; word 6 is zero.
			term.Digits[0] = value.Digits[13];
			term.Digits[1] = value.Digits[14];
			term.Digits[2] = value.Digits[15];
			term.Digits[3] = value.Digits[8];
			term.Digits[4] = value.Digits[9];
			term.Digits[5] = value.Digits[10];
			term.Digits[6] = 0u;
			term.Digits[7] = value.Digits[12];
			for (top = 7; (top > 0) && (term.Digits[top] == 0u); top--)
			{
			}
			term.WordCount = top + 1;
			if (LargeInteger.IsGreater(term, sum))
			{
				LargeInteger.Add(sum, modulus, sum);
			}
			LargeInteger.Subtract(sum, term, sum);
			// Fourth subtracted term; words 2 and 6 are zero.
			term.Digits[0] = value.Digits[14];
			term.Digits[1] = value.Digits[15];
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[9];
			term.Digits[4] = value.Digits[10];
			term.Digits[5] = value.Digits[11];
			term.Digits[6] = 0u;
			term.Digits[7] = value.Digits[13];
			for (top = 7; (top > 0) && (term.Digits[top] == 0u); top--)
			{
			}
			term.WordCount = top + 1;
			if (LargeInteger.IsGreater(term, sum))
			{
				LargeInteger.Add(sum, modulus, sum);
			}
			LargeInteger.Subtract(sum, term, sum);
			// Final trim and repeated subtraction of modulus, as in the shorter reducers.
			for (top = sum.WordCount - 1; (top > 0) && (sum.Digits[top] == 0u); top--)
			{
			}
			sum.WordCount = top + 1;
			while (LargeInteger.IsGreater(sum, modulus))
			{
				LargeInteger.Subtract(sum, modulus, sum);
			}
			LargeInteger.CopyFrom(ref value, sum);
		}

		/// <summary>
		/// Reduces up to 24 words into twelve for code 0x6104: seven added terms built from words
		/// 12 to 23, the first added twice, and three subtracted terms, each guarded by one
		/// conditional addition of modulus.
		/// </summary>
		public static void MultiplyTwentyFourWords(LargeInteger value, LargeInteger modulus, LargeInteger sum, LargeInteger term)
		{
			// Zero-fills up to word 23 so the fixed indexes read zeros for a shorter input.
			for (int i = value.WordCount; i < 0x18; i++)
			{
				value.Digits[i] = 0u;
			}
			sum.WordCount = 12;
			term.WordCount = 12;
			sum.Digits[0] = value.Digits[0];
			sum.Digits[1] = value.Digits[1];
			sum.Digits[2] = value.Digits[2];
			sum.Digits[3] = value.Digits[3];
			sum.Digits[4] = value.Digits[4];
			sum.Digits[5] = value.Digits[5];
			sum.Digits[6] = value.Digits[6];
			sum.Digits[7] = value.Digits[7];
			sum.Digits[8] = value.Digits[8];
			sum.Digits[9] = value.Digits[9];
			sum.Digits[10] = value.Digits[10];
			sum.Digits[11] = value.Digits[11];
			// First term: words 21 to 23 at positions 4 to 6, everything else zero; it is added
			// twice.
			term.Digits[0] = 0u;
			term.Digits[1] = 0u;
			term.Digits[2] = 0u;
			term.Digits[3] = 0u;
			term.Digits[4] = value.Digits[0x15];
			term.Digits[5] = value.Digits[0x16];
			term.Digits[6] = value.Digits[0x17];
			term.Digits[7] = 0u;
			term.Digits[8] = 0u;
			term.Digits[9] = 0u;
			term.Digits[10] = 0u;
			term.Digits[11] = 0u;
			LargeInteger.Add(sum, term, sum);
			LargeInteger.Add(sum, term, sum);
			// Second term: words 12 to 23 in order.
			term.Digits[0] = value.Digits[12];
			term.Digits[1] = value.Digits[13];
			term.Digits[2] = value.Digits[14];
			term.Digits[3] = value.Digits[15];
			term.Digits[4] = value.Digits[0x10];
			term.Digits[5] = value.Digits[0x11];
			term.Digits[6] = value.Digits[0x12];
			term.Digits[7] = value.Digits[0x13];
			term.Digits[8] = value.Digits[20];
			term.Digits[9] = value.Digits[0x15];
			term.Digits[10] = value.Digits[0x16];
			term.Digits[11] = value.Digits[0x17];
			LargeInteger.Add(sum, term, sum);
			// Third term: words 21 to 23 followed by words 12 to 20, i.e. the upper half rotated
			// by three words.
			term.Digits[0] = value.Digits[0x15];
			term.Digits[1] = value.Digits[0x16];
			term.Digits[2] = value.Digits[0x17];
			term.Digits[3] = value.Digits[12];
			term.Digits[4] = value.Digits[13];
			term.Digits[5] = value.Digits[14];
			term.Digits[6] = value.Digits[15];
			term.Digits[7] = value.Digits[0x10];
			term.Digits[8] = value.Digits[0x11];
			term.Digits[9] = value.Digits[0x12];
			term.Digits[10] = value.Digits[0x13];
			term.Digits[11] = value.Digits[20];
			LargeInteger.Add(sum, term, sum);
			// Fourth term: word 23 at position 1, word 20 at position 3 and words 12 to 19 from
			// position 4.
			term.Digits[0] = 0u;
			term.Digits[1] = value.Digits[0x17];
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[20];
			term.Digits[4] = value.Digits[12];
			term.Digits[5] = value.Digits[13];
			term.Digits[6] = value.Digits[14];
			term.Digits[7] = value.Digits[15];
			term.Digits[8] = value.Digits[0x10];
			term.Digits[9] = value.Digits[0x11];
			term.Digits[10] = value.Digits[0x12];
			term.Digits[11] = value.Digits[0x13];
			LargeInteger.Add(sum, term, sum);
			// Only the changed words are written; words 0 and 2 are still zero from the previous
			// term, so this term is words 20 to 23 at positions 4 to 7.
			term.Digits[1] = 0u;
			term.Digits[3] = 0u;
			term.Digits[4] = value.Digits[20];
			term.Digits[5] = value.Digits[0x15];
			term.Digits[6] = value.Digits[0x16];
			term.Digits[7] = value.Digits[0x17];
			term.Digits[8] = 0u;
			term.Digits[9] = 0u;
			term.Digits[10] = 0u;
			term.Digits[11] = 0u;
			LargeInteger.Add(sum, term, sum);
			// Words 1 and 2 stay zero from the previous term, giving word 20 at position 0 and
			// words 21 to 23 at positions 3 to 5.
			term.Digits[0] = value.Digits[20];
			term.Digits[3] = value.Digits[0x15];
			term.Digits[4] = value.Digits[0x16];
			term.Digits[5] = value.Digits[0x17];
			term.Digits[6] = 0u;
			term.Digits[7] = 0u;
			term.Digits[8] = 0u;
			term.Digits[9] = 0u;
			term.Digits[10] = 0u;
			term.Digits[11] = 0u;
			LargeInteger.Add(sum, term, sum);
			// First subtracted term: word 23 followed by words 12 to 22.
			term.Digits[0] = value.Digits[0x17];
			term.Digits[1] = value.Digits[12];
			term.Digits[2] = value.Digits[13];
			term.Digits[3] = value.Digits[14];
			term.Digits[4] = value.Digits[15];
			term.Digits[5] = value.Digits[0x10];
			term.Digits[6] = value.Digits[0x11];
			term.Digits[7] = value.Digits[0x12];
			term.Digits[8] = value.Digits[0x13];
			term.Digits[9] = value.Digits[20];
			term.Digits[10] = value.Digits[0x15];
			term.Digits[11] = value.Digits[0x16];
			int top;
			for (top = 11; (top > 0) && (term.Digits[top] == 0u); top--)
			{
			}
			term.WordCount = top + 1;
			if (LargeInteger.IsGreater(term, sum))
			{
				LargeInteger.Add(sum, modulus, sum);
			}
			LargeInteger.Subtract(sum, term, sum);
			// Second subtracted term: words 20 to 23 at positions 1 to 4.
			term.Digits[0] = 0u;
			term.Digits[1] = value.Digits[20];
			term.Digits[2] = value.Digits[0x15];
			term.Digits[3] = value.Digits[0x16];
			term.Digits[4] = value.Digits[0x17];
			term.Digits[5] = 0u;
			term.Digits[6] = 0u;
			term.Digits[7] = 0u;
			term.Digits[8] = 0u;
			term.Digits[9] = 0u;
			term.Digits[10] = 0u;
			term.Digits[11] = 0u;
			for (top = 11; (top > 0) && (term.Digits[top] == 0u); top--)
			{
			}
			term.WordCount = top + 1;
			if (LargeInteger.IsGreater(term, sum))
			{
				LargeInteger.Add(sum, modulus, sum);
			}
			LargeInteger.Subtract(sum, term, sum);
			// Word 0 is still zero from the previous term, so this subtracted term is word 23 at
			// both positions 3 and 4.
			term.Digits[1] = 0u;
			term.Digits[2] = 0u;
			term.Digits[3] = value.Digits[0x17];
			term.Digits[4] = value.Digits[0x17];
			term.Digits[5] = 0u;
			term.Digits[6] = 0u;
			term.Digits[7] = 0u;
			term.Digits[8] = 0u;
			term.Digits[9] = 0u;
			term.Digits[10] = 0u;
			term.Digits[11] = 0u;
			for (top = 11; (top > 0) && (term.Digits[top] == 0u); top--)
			{
			}
			term.WordCount = top + 1;
			if (LargeInteger.IsGreater(term, sum))
			{
				LargeInteger.Add(sum, modulus, sum);
			}
			LargeInteger.Subtract(sum, term, sum);
			// Final trim and repeated subtraction of modulus.
			for (top = sum.WordCount - 1; (top > 0) && (sum.Digits[top] == 0u); top--)
			{
			}
			sum.WordCount = top + 1;
			while (LargeInteger.IsGreater(sum, modulus))
			{
				LargeInteger.Subtract(sum, modulus, sum);
			}
			LargeInteger.CopyFrom(ref value, sum);
		}

		/// <summary>
		/// For code 0x6105: splits value at bit 521 (16 whole words plus nine bits), adds the part
		/// above that bit back onto the part below and subtracts modulus while the sum is greater.
		/// Unlike the other fixed reducers it works in value directly; high is caller scratch.
		/// </summary>
		public static void ReduceThirtyFiveWords(LargeInteger value, LargeInteger modulus, LargeInteger high)
		{
			int i;
			// Zero-fills up to word 34, because the high part reads one word beyond the last one
			// it stores.
			for (i = value.WordCount; i < 0x23; i++)
			{
				value.Digits[i] = 0u;
			}
			high.WordCount = 0x11;
			// Each high word takes bits 9 to 31 of one word and bits 0 to 8 of the next, which is
			// value shifted right by 16 × 32 + 9 = 521 bits.
			for (i = 0; i < 0x11; i++)
			{
				high.Digits[i] = (value.Digits[i + 0x10] >> 9) | (value.Digits[i + 0x11] << 0x17);
			}
			// The mask keeps the low nine bits of word 16 and the loop below clears the words
			// above it, leaving only the low 521 bits in value.
			value.Digits[0x10] &= 0x1ff;
			for (i = 0x11; i < 0x22; i++)
			{
				value.Digits[i] = 0u;
			}
			value.WordCount = 0x11;
			LargeInteger.Add(value, high, value);
			// Trims leading zero words from the sum before IsGreater compares it with modulus.
			for (i = value.WordCount - 1; (i > 0) && (value.Digits[i] == 0u); i--)
			{
			}
			value.WordCount = i + 1;
			while (LargeInteger.IsGreater(value, modulus))
			{
				LargeInteger.Subtract(value, modulus, value);
			}
		}

		/// <summary>
		/// Binary-field reducer for code 0x6106: clears words 6 to 10 of a carry-less product by
		/// XORing each into the words six, five and four below it with fixed shifts, then keeps
		/// five whole words and the low three bits of word 5.
		/// </summary>
		public static void ReduceToSixWords(LargeInteger value)
		{
			int i;
			// Going from word 10 down matters: folding word 10 writes into word 6, which the loop
			// reaches afterwards; an ascending loop would leave those bits above the result.
			for (i = 10; i >= 6; i--)
			{
				uint word = value.Digits[i];
				value.Digits[i - 6] ^= word << 0x1d;
				value.Digits[i - 5] ^= ((((word << 4) ^ (word << 3)) ^ word) ^ (word >> 3));
				value.Digits[i - 4] ^= (word >> 0x1c) ^ (word >> 0x1d);
			}
			// Bits of word 5 from bit 3 upward lie above the kept length; they are folded into
			// words 0 and 1 with their own shifts and then masked off.
			uint top = value.Digits[5] >> 3;
			value.Digits[0] ^= ((((top << 7) ^ (top << 6)) ^ (top << 3)) ^ top);
			value.Digits[1] ^= (top >> 0x19) ^ (top >> 0x1a);
			value.Digits[5] &= 7;
			// Words from 6 up to the old WordCount are cleared so later fixed-index reads see
			// zeros.
			for (i = 6; i < value.WordCount; i++)
			{
				value.Digits[i] = 0u;
			}
			value.WordCount = 6;
		}

		/// <summary>
		/// Binary-field reducer for code 0x6107: folds words 15 down to 8 into the words eight,
		/// seven, five and four below each, then keeps seven whole words and the low nine bits of
		/// word 7.
		/// </summary>
		public static void ReduceToEightWords(LargeInteger value)
		{
			int i;
			// Descending order is needed because word 15 feeds word 11, which is folded later in
			// the same loop.
			for (i = 15; i >= 8; i--)
			{
				uint word = value.Digits[i];
				value.Digits[i - 8] ^= word << 0x17;
				value.Digits[i - 7] ^= word >> 9;
				value.Digits[i - 5] ^= word << 1;
				value.Digits[i - 4] ^= word >> 0x1f;
			}
			// The bits of word 7 above bit 8 are folded into words 0, 2 and 3 and then masked off.
			uint top = value.Digits[7] >> 9;
			value.Digits[0] ^= top;
			value.Digits[2] ^= top << 10;
			value.Digits[3] ^= top >> 0x16;
			value.Digits[7] &= 0x1ff;
			for (i = 8; i < value.WordCount; i++)
			{
				value.Digits[i] = 0u;
			}
			value.WordCount = 8;
		}

		/// <summary>
		/// Binary-field reducer for code 0x6108: folds words 17 down to 9 into the two words nine
		/// and eight below each, then keeps eight whole words and the low 27 bits of word 8.
		/// </summary>
		public static void ReduceToNineWords(LargeInteger value)
		{
			int i;
			// Word 17 feeds word 9, which the descending loop folds last.
			for (i = 0x11; i >= 9; i--)
			{
				uint word = value.Digits[i];
				value.Digits[i - 9] ^= ((((word << 5) ^ (word << 10)) ^ (word << 12)) ^ (word << 0x11));
				value.Digits[i - 8] ^= ((((word >> 0x1b) ^ (word >> 0x16)) ^ (word >> 20)) ^ (word >> 15));
			}
			// The five bits of word 8 above bit 26 are folded into word 0 and then masked off.
			uint top = value.Digits[8] >> 0x1b;
			value.Digits[0] ^= ((top ^ (top << 5)) ^ (top << 7)) ^ (top << 12);
			value.Digits[8] &= 0x7ffffff;
			for (i = 9; i < value.WordCount; i++)
			{
				value.Digits[i] = 0u;
			}
			value.WordCount = 9;
		}

		/// <summary>
		/// Binary-field reducer for code 0x6109: folds words 25 down to 13 into the words thirteen
		/// to ten below each, then keeps twelve whole words and the low 25 bits of word 12.
		/// </summary>
		public static void ReduceToThirteenWords(LargeInteger value)
		{
			int i;
			// Word 25 feeds word 15, which the descending loop folds later.
			for (i = 0x19; i >= 13; i--)
			{
				uint word = value.Digits[i];
				value.Digits[i - 13] ^= word << 7;
				value.Digits[i - 12] ^= word >> 0x19;
				value.Digits[i - 11] ^= word << 30;
				value.Digits[i - 10] ^= word >> 2;
			}
			// The bits of word 12 above bit 24 are folded into words 0 and 2 and then masked off.
			uint top = value.Digits[12] >> 0x19;
			value.Digits[0] ^= top;
			value.Digits[2] ^= top << 0x17;
			value.Digits[12] &= 0x1ffffff;
			for (i = 13; i < value.WordCount; i++)
			{
				value.Digits[i] = 0u;
			}
			value.WordCount = 13;
		}

		/// <summary>
		/// Binary-field reducer for code 0x610a: folds words 35 down to 18 into the two words
		/// eighteen and seventeen below each, then keeps seventeen whole words and the low 27 bits
		/// of word 17.
		/// </summary>
		public static void ReduceToEighteenWords(LargeInteger value)
		{
			int i;
			// Word 35 feeds word 18, which the descending loop folds last.
			for (i = 0x23; i >= 0x12; i--)
			{
				uint word = value.Digits[i];
				value.Digits[i - 0x12] ^= ((((word << 5) ^ (word << 7)) ^ (word << 10)) ^ (word << 15));
				value.Digits[i - 0x11] ^= ((((word >> 0x1b) ^ (word >> 0x19)) ^ (word >> 0x16)) ^ (word >> 0x11));
			}
			// The bits of word 17 above bit 26 are folded into word 0 and then masked off.
			uint top = value.Digits[0x11] >> 0x1b;
			value.Digits[0] ^= ((top ^ (top << 2)) ^ (top << 5)) ^ (top << 10);
			value.Digits[0x11] &= 0x7ffffff;
			for (i = 0x12; i < value.WordCount; i++)
			{
				value.Digits[i] = 0u;
			}
			value.WordCount = 0x12;
		}

		/// <summary>
		/// Makes target zero with size's WordCount; only the words below that count are cleared.
		/// </summary>
		public static void SetZero(ref LargeInteger target, LargeInteger size)
		{
			target.WordCount = size.WordCount;
			for (int i = 0; i < target.WordCount; i++)
			{
				target.Digits[i] = 0u;
			}
		}

		/// <summary>
		/// Makes target one with size's WordCount; word 0 is written even when that count is zero.
		/// </summary>
		public static void SetOne(ref LargeInteger target, LargeInteger size)
		{
			target.WordCount = size.WordCount;
			target.Digits[0] = 1u;
			for (int i = 1; i < target.WordCount; i++)
			{
				target.Digits[i] = 0u;
			}
		}

		/// <summary>
		/// Makes target equal to a single word with size's WordCount; the higher words are cleared
		/// before word 0 is set.
		/// </summary>
		public static void SetSmallValue(ref LargeInteger target, LargeInteger size, uint word)
		{
			target.WordCount = size.WordCount;
			for (int i = 1; i < target.WordCount; i++)
			{
				target.Digits[i] = 0u;
			}
			target.Digits[0] = word;
		}

		/// <summary>
		/// Tests only the first size.WordCount words and ignores value.WordCount, so it relies on
		/// value being padded with zero words up to that count.
		/// </summary>
		public static bool IsOne(LargeInteger value, LargeInteger size)
		{
			if (value.Digits[0] != 1)
			{
				return false;
			}
			for (int i = 1; i < size.WordCount; i++)
			{
				if (value.Digits[i] != 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Checks only the first size.WordCount words; a size with WordCount zero gives true.
		/// </summary>
		public static bool IsZeroUpTo(LargeInteger value, LargeInteger size)
		{
			for (int i = 0; i < size.WordCount; i++)
			{
				if (value.Digits[i] != 0)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Passes value as both operands of DispatchMultiplyWith.
		/// </summary>
		public static void DispatchMultiply(LargeInteger value, LargeInteger modulus, LargeInteger scratch1, LargeInteger scratch2, int code, ref LargeInteger result)
		{
			DispatchMultiplyWith(value, value, modulus, scratch1, scratch2, code, ref result);
		}

		/// <summary>
		/// Hands left and right to LargeInteger.ModInverse, writing into result, and then reduces
		/// result by code; the point routines' comments below write a × b for this step.
		/// </summary>
		public static void DispatchMultiplyWith(LargeInteger left, LargeInteger right, LargeInteger modulus, LargeInteger scratch1, LargeInteger scratch2, int code, ref LargeInteger result)
		{
			LargeInteger.ModInverse(left, right, ref result);
			DispatchByCode(ref result, modulus, scratch1, scratch2, code);
		}

		/// <summary>
		/// Codes 0x6101 to 0x6105 choose a fixed folding reducer with scratch1 and scratch2 as its
		/// sum and term; any other code falls back to LargeInteger.Modulo into scratch1 and a copy
		/// back into value. For example code 0x6102 runs MultiplyFourteenWords.
		/// </summary>
		public static void DispatchByCode(ref LargeInteger value, LargeInteger modulus, LargeInteger scratch1, LargeInteger scratch2, int code)
		{
			switch (code)
			{
				case 0x6101:
					MultiplyTwelveWords(value, modulus, scratch1, scratch2);
					break;

				case 0x6102:
					MultiplyFourteenWords(value, modulus, scratch1, scratch2);
					break;

				case 0x6103:
					MultiplySixteenWords(value, modulus, scratch1, scratch2);
					break;

				case 0x6104:
					MultiplyTwentyFourWords(value, modulus, scratch1, scratch2);
					break;

				case 0x6105:
					ReduceThirtyFiveWords(value, modulus, scratch1);
					break;

				default:
					LargeInteger.Modulo(value, modulus, ref scratch1);
					LargeInteger.CopyFrom(ref value, scratch1);
					break;
			}
			// Pads with zero words up to the modulus's length, because AddWords, SubtractWords,
			// CompareWords and the zero and one checks walk modulus.WordCount words regardless of
			// value.WordCount.
			for (int i = value.WordCount; i < modulus.WordCount; i++)
			{
				value.Digits[i] = 0u;
			}
			value.WordCount = modulus.WordCount;
		}

		/// <summary>
		/// Compares the low size.WordCount words from the most significant down and returns 1 or -1
		/// at the first difference, 0 when all match; the WordCounts of left and right play no
		/// part.
		/// </summary>
		public static int CompareWords(LargeInteger left, LargeInteger right, LargeInteger size)
		{
			for (int i = size.WordCount - 1; i >= 0; i--)
			{
				if (left.Digits[i] != right.Digits[i])
				{
					if (left.Digits[i] > right.Digits[i])
					{
						return 1;
					}
					return -1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Gives left + right reduced by one subtraction of modulus, for inputs already below
		/// modulus: a word-wise add with carry, then modulus is subtracted when the add carried out
		/// of the top word or the sum is at least modulus. result may be left or right, since each
		/// word is read before it is written.
		/// </summary>
		public static void AddWords(LargeInteger left, LargeInteger right, LargeInteger modulus, ref LargeInteger result)
		{
			uint carry = 0;
			for (int i = 0; i < modulus.WordCount; i++)
			{
				// The carry is found without a wider type: the low 31 bits of both words plus the
				// carry fit in 32 bits, and the two top bits plus bit 31 of that partial sum count
				// 0 to 3. The low bit of the count becomes bit 31 of the result word and the rest
				// is the next carry. Example: 0xFFFFFFFF + 1 with carry 0 gives partial
				// 0x80000000, count 1 + 0 + 1 = 2, result word 0 and carry 1.
				uint sum = ((left.Digits[i] & 0x7fffffff) + (right.Digits[i] & 0x7fffffff)) + carry;
				carry = ((left.Digits[i] >> 0x1f) + (right.Digits[i] >> 0x1f)) + (sum >> 0x1f);
				result.Digits[i] = (sum & 0x7fffffff) | (carry << 0x1f);
				carry = carry >> 1;
			}
			if ((carry != 0) || (CompareWords(result, modulus, modulus) >= 0))
			{
				carry = 0;
				for (int i = 0; i < modulus.WordCount; i++)
				{
					uint limb = modulus.Digits[i];
					// Here carry means a pending borrow. With a borrow, result − limb − 1 borrows
					// again unless result exceeds limb; without one it borrows only when result is
					// below limb, and ~0 sets the flag.
					if (carry != 0)
					{
						if (result.Digits[i] > limb)
						{
							carry = 0;
						}
						result.Digits[i] = (result.Digits[i] - limb) - 1;
					}
					else
					{
						if (result.Digits[i] < limb)
						{
							carry = unchecked(~carry);
						}
						result.Digits[i] -= limb;
					}
				}
			}
			// The result always gets the modulus's word length.
			result.WordCount = modulus.WordCount;
		}

		/// <summary>
		/// Gives left − right modulo modulus for inputs below modulus. When left is below right,
		/// each word adds modulus to left with the 31-bit carry method of AddWords and subtracts
		/// right with a borrow in the same pass, producing left + modulus − right without a
		/// separate buffer; otherwise it is a plain borrow subtraction. Example with modulus 7:
		/// left 2, right 5 gives 2 + 7 − 5 = 4.
		/// </summary>
		public static void SubtractWords(LargeInteger left, LargeInteger right, LargeInteger modulus, ref LargeInteger result)
		{
			uint carry;
			if (CompareWords(left, right, modulus) < 0)
			{
				carry = 0;
				uint borrow = 0;
				for (int i = 0; i < modulus.WordCount; i++)
				{
					// The last carry of left + modulus and the last borrow of subtracting right
					// are both dropped; left + modulus − right lies between zero and modulus, so
					// the two cancel.
					uint sum = (left.Digits[i] & 0x7fffffff) + (modulus.Digits[i] & 0x7fffffff) + carry;
					carry = (left.Digits[i] >> 0x1f) + (modulus.Digits[i] >> 0x1f) + (sum >> 0x1f);
					sum = (sum & 0x7fffffff) | (carry << 0x1f);
					carry = carry >> 1;
					uint limb = right.Digits[i];
					if (borrow != 0)
					{
						if (sum > limb)
						{
							borrow = 0;
						}
						result.Digits[i] = (sum - limb) - 1;
					}
					else
					{
						if (sum < limb)
						{
							borrow = unchecked(~borrow);
						}
						result.Digits[i] = sum - limb;
					}
				}
			}
			else
			{
				carry = 0;
				for (int i = 0; i < modulus.WordCount; i++)
				{
					// Same borrow rule as in AddWords: with a pending borrow, subtracting one more
					// clears it only when left exceeds limb.
					uint limb = right.Digits[i];
					if (carry != 0)
					{
						if (left.Digits[i] > limb)
						{
							carry = 0;
						}
						result.Digits[i] = (left.Digits[i] - limb) - 1;
					}
					else
					{
						if (left.Digits[i] < limb)
						{
							carry = unchecked(~carry);
						}
						result.Digits[i] = left.Digits[i] - limb;
					}
				}
			}
			result.WordCount = modulus.WordCount;
		}

		/// <summary>
		/// Gives value / 2 modulo an odd modulus: an odd value first has modulus added, which makes
		/// the sum even, and the sum is shifted right one bit; an even value is just shifted.
		/// Example with modulus 7: value 3 gives (3 + 7) / 2 = 5, and 5 + 5 = 10, which is 3 modulo
		/// 7.
		/// </summary>
		public static void HalveModulo(LargeInteger value, LargeInteger modulus, ref LargeInteger result)
		{
			if ((value.Digits[0] & 1) != 0)
			{
				uint carry = 0;
				for (int i = 0; i < modulus.WordCount; i++)
				{
					uint sum = ((value.Digits[i] & 0x7fffffff) + (modulus.Digits[i] & 0x7fffffff)) + carry;
					carry = ((value.Digits[i] >> 0x1f) + (modulus.Digits[i] >> 0x1f)) + (sum >> 0x1f);
					result.Digits[i] = (sum & 0x7fffffff) | (carry << 0x1f);
					carry = carry >> 1;
				}
				// The carry out of the addition goes into the word just above the modulus's
				// length, so result.Digits needs one spare word; the shift then brings it down
				// into bit 31 of the top word.
				result.Digits[modulus.WordCount] = carry;
				for (int i = 0; i < modulus.WordCount; i++)
				{
					result.Digits[i] = (result.Digits[i] >> 1) | (result.Digits[i + 1] << 0x1f);
				}
			}
			else
			{
				// Word i + 1 is read before it is overwritten, so result may be the same object as
				// value, as the inversion loops use it.
				for (int i = 0; i < modulus.WordCount - 1; i++)
				{
					result.Digits[i] = (value.Digits[i] >> 1) | (value.Digits[i + 1] << 0x1f);
				}
				result.Digits[modulus.WordCount - 1] = value.Digits[modulus.WordCount - 1] >> 1;
			}
			result.WordCount = modulus.WordCount;
		}

		/// <summary>
		/// Computes numerator · denominator⁻¹ modulo an odd modulus with a binary extended
		/// Euclidean loop. It keeps firstFactor · denominator ≡ numerator · first and secondFactor
		/// · denominator ≡ numerator · second; halving both sides and subtracting pairs preserve
		/// these, so when first or second reaches one its factor is the quotient. Its callers here
		/// pass a nonzero denominator: ProcessPairA rejects a zero y before dividing by y + y, and
		/// ProcessPairB handles a zero x difference before dividing.
		/// </summary>
		public static void InvertModulo(LargeInteger numerator, LargeInteger denominator, LargeInteger modulus, ref LargeInteger result)
		{
			LargeInteger first = new LargeInteger();
			LargeInteger second = new LargeInteger();
			LargeInteger firstFactor = new LargeInteger();
			LargeInteger secondFactor = new LargeInteger();
			LargeInteger.CopyFrom(ref first, denominator);
			LargeInteger.CopyFrom(ref second, modulus);
			LargeInteger.CopyFrom(ref firstFactor, numerator);
			SetZero(ref secondFactor, modulus);
			// Each pass strips factors of two from both values, halving their factors alongside,
			// then subtracts the smaller from the larger, so the pair shrinks until one of them is
			// one.
			while (!IsOne(first, modulus) && !IsOne(second, modulus))
			{
				while ((first.Digits[0] & 1) == 0)
				{
					HalveModulo(first, modulus, ref first);
					HalveModulo(firstFactor, modulus, ref firstFactor);
				}
				while ((second.Digits[0] & 1) == 0)
				{
					HalveModulo(second, modulus, ref second);
					HalveModulo(secondFactor, modulus, ref secondFactor);
				}
				if (CompareWords(first, second, modulus) >= 0)
				{
					SubtractWords(first, second, modulus, ref first);
					SubtractWords(firstFactor, secondFactor, modulus, ref firstFactor);
				}
				else
				{
					SubtractWords(second, first, modulus, ref second);
					SubtractWords(secondFactor, firstFactor, modulus, ref secondFactor);
				}
			}
			// Whichever value reached one decides which factor is the answer.
			if (IsOne(first, modulus))
			{
				LargeInteger.CopyFrom(ref result, firstFactor);
			}
			else
			{
				LargeInteger.CopyFrom(ref result, secondFactor);
			}
			result.WordCount = modulus.WordCount;
		}

		/// <summary>
		/// Same loop with firstFactor started at one instead of a numerator, so it yields value⁻¹;
		/// ProcessTriple uses it on a z that ProcessQuad has checked is nonzero.
		/// </summary>
		public static void InvertModuloAlt(LargeInteger value, LargeInteger modulus, ref LargeInteger result)
		{
			LargeInteger first = new LargeInteger();
			LargeInteger second = new LargeInteger();
			LargeInteger firstFactor = new LargeInteger();
			LargeInteger secondFactor = new LargeInteger();
			LargeInteger.CopyFrom(ref first, value);
			LargeInteger.CopyFrom(ref second, modulus);
			SetOne(ref firstFactor, modulus);
			SetZero(ref secondFactor, modulus);
			while (!(IsOne(first, modulus) || IsOne(second, modulus)))
			{
				while ((first.Digits[0] & 1u) == 0u)
				{
					HalveModulo(first, modulus, ref first);
					HalveModulo(firstFactor, modulus, ref firstFactor);
				}
				while ((second.Digits[0] & 1u) == 0u)
				{
					HalveModulo(second, modulus, ref second);
					HalveModulo(secondFactor, modulus, ref secondFactor);
				}
				if (CompareWords(first, second, modulus) >= 0)
				{
					SubtractWords(first, second, modulus, ref first);
					SubtractWords(firstFactor, secondFactor, modulus, ref firstFactor);
				}
				else
				{
					SubtractWords(second, first, modulus, ref second);
					SubtractWords(secondFactor, firstFactor, modulus, ref secondFactor);
				}
			}
			if (IsOne(first, modulus))
			{
				LargeInteger.CopyFrom(ref result, firstFactor);
			}
			else
			{
				LargeInteger.CopyFrom(ref result, secondFactor);
			}
			result.WordCount = modulus.WordCount;
		}

		/// <summary>
		/// Doubles the three-coordinate point (x, y, z) that ProcessTriple converts as x·z⁻²,
		/// y·z⁻³. With M = 3·x×x + curveA×(z×z)×(z×z) and S = (y+y)×(y+y)×x it gives outZ =
		/// (y+y)×z, outX = M×M − 2·S and outY = M×(S − outX) − 8y⁴. An empty x stays the neutral
		/// marker.
		/// </summary>
		public static void LadderStepOne(LargeInteger x, LargeInteger y, LargeInteger z, LargeInteger modulus, LargeInteger curveA, int code, ref LargeInteger outX, ref LargeInteger outY, ref LargeInteger outZ)
		{
			if (x.WordCount == 0)
			{
				outX.WordCount = 0;
			}
			else
			{
				LargeInteger temp1 = new LargeInteger();
				LargeInteger temp2 = new LargeInteger();
				LargeInteger temp3 = new LargeInteger();
				LargeInteger temp4 = new LargeInteger();
				LargeInteger scratch1 = new LargeInteger();
				LargeInteger scratch2 = new LargeInteger();
				// A zero curveA makes its term zero, which saves three products.
				if (!IsZeroUpTo(curveA, modulus))
				{
					DispatchMultiply(z, modulus, scratch1, scratch2, code, ref temp1);
					DispatchMultiply(temp1, modulus, scratch1, scratch2, code, ref temp2);
					DispatchMultiplyWith(curveA, temp2, modulus, scratch1, scratch2, code, ref temp1);
				}
				else
				{
					SetZero(ref temp1, modulus);
				}
				// temp3 then becomes 3·x×x by two AddWords steps, and temp2 becomes M.
				DispatchMultiply(x, modulus, scratch1, scratch2, code, ref temp3);
				AddWords(temp3, temp3, modulus, ref temp2);
				AddWords(temp2, temp3, modulus, ref temp3);
				AddWords(temp1, temp3, modulus, ref temp2);
				AddWords(y, y, modulus, ref temp1);
				DispatchMultiplyWith(temp1, z, modulus, scratch1, scratch2, code, ref outZ);
				DispatchMultiply(temp1, modulus, scratch1, scratch2, code, ref outY);
				DispatchMultiplyWith(outY, x, modulus, scratch1, scratch2, code, ref temp4);
				// Squaring 4y² gives 16y⁴, and HalveModulo turns it into the 8y⁴ subtracted at the
				// end; outY holds it until then.
				DispatchMultiply(outY, modulus, scratch1, scratch2, code, ref temp1);
				HalveModulo(temp1, modulus, ref outY);
				DispatchMultiply(temp2, modulus, scratch1, scratch2, code, ref temp1);
				AddWords(temp4, temp4, modulus, ref temp3);
				SubtractWords(temp1, temp3, modulus, ref outX);
				SubtractWords(temp4, outX, modulus, ref temp1);
				DispatchMultiplyWith(temp1, temp2, modulus, scratch1, scratch2, code, ref temp3);
				SubtractWords(temp3, outY, modulus, ref temp1);
				// The final y was built in temp1 because outY still held 8y⁴ as an input to the
				// last subtraction.
				LargeInteger.CopyFrom(ref outY, temp1);
			}
		}

		/// <summary>
		/// Doubling for curveA ≡ −3, which ProcessQuad detects: M is formed as 3·(x − z×z)×(x +
		/// z×z) instead of 3·x×x + curveA×z⁴, and the remaining steps match LadderStepOne.
		/// </summary>
		public static void LadderStepTwo(LargeInteger x, LargeInteger y, LargeInteger z, LargeInteger modulus, int code, ref LargeInteger outX, ref LargeInteger outY, ref LargeInteger outZ)
		{
			if (x.WordCount == 0)
			{
				outX.WordCount = 0;
			}
			else
			{
				LargeInteger temp1 = new LargeInteger();
				LargeInteger temp2 = new LargeInteger();
				LargeInteger temp3 = new LargeInteger();
				LargeInteger temp4 = new LargeInteger();
				LargeInteger scratch1 = new LargeInteger();
				LargeInteger scratch2 = new LargeInteger();
				DispatchMultiply(z, modulus, scratch1, scratch2, code, ref temp1);
				SubtractWords(x, temp1, modulus, ref temp3);
				AddWords(x, temp1, modulus, ref temp2);
				DispatchMultiplyWith(temp2, temp3, modulus, scratch1, scratch2, code, ref temp1);
				// scratch1 briefly holds the doubled product; the next line reads it before
				// DispatchMultiplyWith reuses it as scratch.
				AddWords(temp1, temp1, modulus, ref scratch1);
				AddWords(scratch1, temp1, modulus, ref temp3);
				AddWords(y, y, modulus, ref temp1);
				DispatchMultiplyWith(temp1, z, modulus, scratch1, scratch2, code, ref outZ);
				DispatchMultiply(temp1, modulus, scratch1, scratch2, code, ref outY);
				DispatchMultiplyWith(outY, x, modulus, scratch1, scratch2, code, ref temp4);
				DispatchMultiply(outY, modulus, scratch1, scratch2, code, ref temp1);
				HalveModulo(temp1, modulus, ref outY);
				DispatchMultiply(temp3, modulus, scratch1, scratch2, code, ref temp1);
				AddWords(temp4, temp4, modulus, ref temp2);
				SubtractWords(temp1, temp2, modulus, ref outX);
				SubtractWords(temp4, outX, modulus, ref temp1);
				DispatchMultiplyWith(temp1, temp3, modulus, scratch1, scratch2, code, ref temp2);
				SubtractWords(temp2, outY, modulus, ref temp1);
				LargeInteger.CopyFrom(ref outY, temp1);
			}
		}

		/// <summary>
		/// Adds the two-coordinate point (x2, y2) to the three-coordinate point (x1, y1, z1). With
		/// U = z1×z1, H = U×x2 − x1 and r = U×z1×y2 − y1, it gives outZ = z1×H, outX = r×r − H³ −
		/// 2·x1×H² and outY = r×(x1×H² − outX) − y1×H³. A zero H with zero r is passed to
		/// LadderStepTwo with z set to one; a zero H with nonzero r gives the neutral marker.
		/// </summary>
		public static void UpdateFourWay(LargeInteger x1, LargeInteger y1, LargeInteger z1, LargeInteger x2, LargeInteger y2, LargeInteger modulus, int code, ref LargeInteger outX, ref LargeInteger outY, ref LargeInteger outZ)
		{
			// An empty second point returns the first unchanged; an empty first point returns (x2,
			// y2) with z one, which is how ProcessQuad's first addition leaves its neutral start.
			if (x2.WordCount == 0)
			{
				LargeInteger.CopyFrom(ref outX, x1);
				LargeInteger.CopyFrom(ref outY, y1);
				LargeInteger.CopyFrom(ref outZ, z1);
			}
			else if (x1.WordCount == 0)
			{
				LargeInteger.CopyFrom(ref outX, x2);
				LargeInteger.CopyFrom(ref outY, y2);
				SetOne(ref outZ, modulus);
			}
			else
			{
				LargeInteger temp1 = new LargeInteger();
				LargeInteger temp2 = new LargeInteger();
				LargeInteger temp3 = new LargeInteger();
				LargeInteger temp4 = new LargeInteger();
				LargeInteger temp5 = new LargeInteger();
				LargeInteger scratch1 = new LargeInteger();
				LargeInteger scratch2 = new LargeInteger();
				DispatchMultiply(z1, modulus, scratch1, scratch2, code, ref temp2);
				DispatchMultiplyWith(temp2, z1, modulus, scratch1, scratch2, code, ref temp3);
				DispatchMultiplyWith(temp2, x2, modulus, scratch1, scratch2, code, ref temp1);
				SubtractWords(temp1, x1, modulus, ref temp2);
				DispatchMultiplyWith(temp3, y2, modulus, scratch1, scratch2, code, ref temp1);
				SubtractWords(temp1, y1, modulus, ref temp3);
				if (IsZeroUpTo(temp2, modulus))
				{
					if (IsZeroUpTo(temp3, modulus))
					{
						SetOne(ref temp1, modulus);
						LadderStepTwo(x2, y2, temp1, modulus, code, ref outX, ref outY, ref outZ);
					}
					else
					{
						outX.WordCount = 0;
					}
				}
				else
				{
					// Past the equal-x case: H is nonzero, so outZ is nonzero.
					DispatchMultiplyWith(z1, temp2, modulus, scratch1, scratch2, code, ref outZ);
					DispatchMultiply(temp2, modulus, scratch1, scratch2, code, ref temp4);
					DispatchMultiplyWith(temp4, temp2, modulus, scratch1, scratch2, code, ref temp5);
					DispatchMultiplyWith(temp4, x1, modulus, scratch1, scratch2, code, ref temp1);
					// temp4 now holds x1×H²; the copy frees temp1 for the next products.
					LargeInteger.CopyFrom(ref temp4, temp1);
					AddWords(temp4, temp4, modulus, ref temp2);
					DispatchMultiply(temp3, modulus, scratch1, scratch2, code, ref outX);
					SubtractWords(outX, temp2, modulus, ref temp1);
					SubtractWords(temp1, temp5, modulus, ref outX);
					SubtractWords(temp4, outX, modulus, ref temp1);
					DispatchMultiplyWith(temp1, temp3, modulus, scratch1, scratch2, code, ref temp4);
					DispatchMultiplyWith(temp5, y1, modulus, scratch1, scratch2, code, ref temp1);
					SubtractWords(temp4, temp1, modulus, ref outY);
				}
			}
		}

		/// <summary>
		/// Doubles an affine point: λ = (3·x×x + curveA) / (y + y) from InvertModulo, then outX =
		/// λ×λ − 2·x and outY = λ×(x − outX) − y. An empty x or a zero y yields the neutral marker,
		/// which also keeps InvertModulo from a zero denominator.
		/// </summary>
		public static void ProcessPairA(LargeInteger x, LargeInteger y, LargeInteger modulus, LargeInteger curveA, int code, ref LargeInteger outX, ref LargeInteger outY)
		{
			if (x.WordCount == 0 || IsZeroUpTo(y, modulus))
			{
				outX.WordCount = 0;
			}
			else
			{
				LargeInteger temp1 = new LargeInteger();
				LargeInteger temp2 = new LargeInteger();
				LargeInteger temp3 = new LargeInteger();
				LargeInteger scratch1 = new LargeInteger();
				LargeInteger scratch2 = new LargeInteger();
				DispatchMultiply(x, modulus, scratch1, scratch2, code, ref temp1);
				AddWords(temp1, temp1, modulus, ref temp2);
				AddWords(temp2, temp1, modulus, ref temp3);
				AddWords(temp3, curveA, modulus, ref temp2);
				AddWords(y, y, modulus, ref temp1);
				InvertModulo(temp2, temp1, modulus, ref temp3);
				DispatchMultiply(temp3, modulus, scratch1, scratch2, code, ref temp1);
				AddWords(x, x, modulus, ref temp2);
				SubtractWords(temp1, temp2, modulus, ref outX);
				SubtractWords(x, outX, modulus, ref temp1);
				DispatchMultiplyWith(temp3, temp1, modulus, scratch1, scratch2, code, ref temp2);
				SubtractWords(temp2, y, modulus, ref outY);
			}
		}

		/// <summary>
		/// Adds two affine points: λ = (y2 − y1) / (x2 − x1), outX = λ×λ − x1 − x2, outY = λ×(x1 −
		/// outX) − y1. Either point empty returns the other; equal x goes to ProcessPairA when the
		/// y values also match and to the neutral marker otherwise.
		/// </summary>
		public static void ProcessPairB(LargeInteger x1, LargeInteger y1, LargeInteger x2, LargeInteger y2, LargeInteger modulus, LargeInteger curveA, int code, ref LargeInteger outX, ref LargeInteger outY)
		{
			if (x1.WordCount == 0)
			{
				LargeInteger.CopyFrom(ref outX, x2);
				LargeInteger.CopyFrom(ref outY, y2);
			}
			else if (x2.WordCount == 0)
			{
				LargeInteger.CopyFrom(ref outX, x1);
				LargeInteger.CopyFrom(ref outY, y1);
			}
			else
			{
				LargeInteger temp1 = new LargeInteger();
				LargeInteger temp2 = new LargeInteger();
				LargeInteger temp3 = new LargeInteger();
				LargeInteger temp4 = new LargeInteger();
				LargeInteger scratch1 = new LargeInteger();
				LargeInteger scratch2 = new LargeInteger();
				SubtractWords(x2, x1, modulus, ref temp2);
				SubtractWords(y2, y1, modulus, ref temp3);
				if (IsZeroUpTo(temp2, modulus))
				{
					if (IsZeroUpTo(temp3, modulus))
					{
						ProcessPairA(x1, y1, modulus, curveA, code, ref outX, ref outY);
					}
					else
					{
						outX.WordCount = 0;
					}
				}
				else
				{
					InvertModulo(temp3, temp2, modulus, ref temp4);
					DispatchMultiply(temp4, modulus, scratch1, scratch2, code, ref temp2);
					SubtractWords(temp2, x1, modulus, ref temp1);
					SubtractWords(temp1, x2, modulus, ref outX);
					SubtractWords(x1, outX, modulus, ref temp2);
					DispatchMultiplyWith(temp4, temp2, modulus, scratch1, scratch2, code, ref temp1);
					SubtractWords(temp1, y1, modulus, ref outY);
				}
			}
		}

		/// <summary>
		/// Converts (x, y, z) back to two coordinates: outX = x×z⁻² and outY = y×z⁻³, with z⁻¹ from
		/// InvertModuloAlt.
		/// </summary>
		public static void ProcessTriple(LargeInteger x, LargeInteger y, LargeInteger z, LargeInteger modulus, int code, ref LargeInteger outX, ref LargeInteger outY)
		{
			LargeInteger inverse = new LargeInteger();
			LargeInteger inverseSquared = new LargeInteger();
			LargeInteger scratch1 = new LargeInteger();
			LargeInteger scratch2 = new LargeInteger();
			InvertModuloAlt(z, modulus, ref inverse);
			DispatchMultiply(inverse, modulus, scratch1, scratch2, code, ref inverseSquared);
			// outX holds z⁻³ only until outY is formed from it; the last line then overwrites outX
			// with the final x, so this order must stay.
			DispatchMultiplyWith(inverse, inverseSquared, modulus, scratch1, scratch2, code, ref outX);
			DispatchMultiplyWith(y, outX, modulus, scratch1, scratch2, code, ref outY);
			DispatchMultiplyWith(x, inverseSquared, modulus, scratch1, scratch2, code, ref outX);
		}

		/// <summary>
		/// Multiplies the point (pointX, pointY) by scalar with a left-to-right loop: for each bit
		/// from the top down to bit 1 it adds the point when the bit is set and then doubles; bit 0
		/// only adds. Example: scalar 6, binary 110, goes neutral → P → 2P at bit 2, then 3P → 6P
		/// at bit 1, and bit 0 adds nothing.
		/// </summary>
		public static void ProcessQuad(LargeInteger pointX, LargeInteger pointY, LargeInteger modulus, LargeInteger curveA, LargeInteger scalar, int code, ref LargeInteger outX, ref LargeInteger outY)
		{
			LargeInteger resultX = new LargeInteger();
			LargeInteger resultZ = new LargeInteger();
			LargeInteger resultY = new LargeInteger();
			LargeInteger nextX = new LargeInteger();
			LargeInteger nextY = new LargeInteger();
			LargeInteger nextZ = new LargeInteger();
			// resultX is borrowed to test whether curveA + 3 is zero modulo modulus before it
			// becomes the neutral marker; the outcome selects LadderStepTwo.
			SetSmallValue(ref resultX, modulus, 3u);
			AddWords(curveA, resultX, modulus, ref resultX);
			bool isMinusThree = IsZeroUpTo(resultX, modulus);
			// resultY and resultZ start unset; while resultX is empty, UpdateFourWay reads only
			// pointX and pointY and sets z to one, and the top bit of a nonzero scalar is always
			// set.
			resultX.WordCount = 0;
			for (int bit = LargeInteger.BitLength(scalar) - 1; bit >= 1; bit--)
			{
				if (LargeInteger.TestBit(scalar, bit))
				{
					UpdateFourWay(resultX, resultY, resultZ, pointX, pointY, modulus, code, ref nextX, ref nextY, ref nextZ);
				}
				else
				{
					LargeInteger.CopyFrom(ref nextX, resultX);
					LargeInteger.CopyFrom(ref nextY, resultY);
					LargeInteger.CopyFrom(ref nextZ, resultZ);
				}
				if (isMinusThree)
				{
					LadderStepTwo(nextX, nextY, nextZ, modulus, code, ref resultX, ref resultY, ref resultZ);
				}
				else
				{
					LadderStepOne(nextX, nextY, nextZ, modulus, curveA, code, ref resultX, ref resultY, ref resultZ);
				}
			}
			if (LargeInteger.TestBit(scalar, 0))
			{
				UpdateFourWay(resultX, resultY, resultZ, pointX, pointY, modulus, code, ref nextX, ref nextY, ref nextZ);
				LargeInteger.CopyFrom(ref resultX, nextX);
				LargeInteger.CopyFrom(ref resultY, nextY);
				LargeInteger.CopyFrom(ref resultZ, nextZ);
			}
			// A neutral result or a zero z yields an empty outX and a zero outY, so ProcessTriple
			// never inverts zero.
			if (resultX.WordCount == 0 || IsZeroUpTo(resultZ, modulus))
			{
				outX.WordCount = 0;
				SetZero(ref outY, modulus);
			}
			else
			{
				ProcessTriple(resultX, resultY, resultZ, modulus, code, ref outX, ref outY);
			}
		}

		/// <summary>
		/// Returns whether x×x×x + x×curveA + curveB equals y×y across the modulus's words,
		/// combining with AddWords.
		/// </summary>
		public static bool IsEqualAfterOps(LargeInteger x, LargeInteger y, LargeInteger curveA, LargeInteger curveB, LargeInteger modulus, int code)
		{
			LargeInteger left = new LargeInteger();
			LargeInteger scratch1 = new LargeInteger();
			LargeInteger scratch2 = new LargeInteger();
			LargeInteger right = new LargeInteger();
			DispatchMultiply(x, modulus, scratch1, scratch2, code, ref left);
			DispatchMultiplyWith(left, x, modulus, scratch1, scratch2, code, ref right);
			DispatchMultiplyWith(x, curveA, modulus, scratch1, scratch2, code, ref left);
			AddWords(left, right, modulus, ref left);
			AddWords(left, curveB, modulus, ref left);
			DispatchMultiply(y, modulus, scratch1, scratch2, code, ref right);
			return CompareWords(left, right, modulus) == 0;
		}

		/// <summary>
		/// Clears target to the word length of size.
		/// </summary>
		public static void SetZeroFrom(ref LargeInteger target, LargeInteger size)
		{
			// Only forwards to SetZero; the following wrappers likewise forward to SetOne,
			// IsZeroUpTo, IsOne and CompareWords.
			SetZero(ref target, size);
		}

		public static void SetOneFrom(ref LargeInteger target, LargeInteger size)
		{
			SetOne(ref target, size);
		}

		public static bool IsZeroElement(LargeInteger value, LargeInteger size)
		{
			return IsZeroUpTo(value, size);
		}

		public static bool IsUnitElement(LargeInteger value, LargeInteger size)
		{
			return IsOne(value, size);
		}

		public static int CompareElements(LargeInteger left, LargeInteger right, LargeInteger size)
		{
			return CompareWords(left, right, size);
		}

		/// <summary>
		/// Addition and subtraction in the binary field are word-wise XOR; result may be left or
		/// right because each word is read before its index is written.
		/// </summary>
		public static void XorInto(LargeInteger left, LargeInteger right, LargeInteger size, ref LargeInteger result)
		{
			result.WordCount = size.WordCount;
			for (int i = 0; i < result.WordCount; i++)
			{
				result.Digits[i] = left.Digits[i] ^ right.Digits[i];
			}
		}

		/// <summary>
		/// Binary counterpart of DispatchByCode: codes 0x6106 to 0x610a pick the fixed XOR folders,
		/// which read fixed word indexes; any other code uses ReduceByShift with the modulus
		/// itself.
		/// </summary>
		public static void DispatchReduceByCode(ref LargeInteger value, LargeInteger modulus, int code)
		{
			switch (code)
			{
				case 0x6106:
					ReduceToSixWords(value);
					break;

				case 0x6107:
					ReduceToEightWords(value);
					break;

				case 0x6108:
					ReduceToNineWords(value);
					break;

				case 0x6109:
					ReduceToThirteenWords(value);
					break;

				case 0x610a:
					ReduceToEighteenWords(value);
					break;

				default:
					ReduceByShift(value, modulus);
					break;
			}
		}

		/// <summary>
		/// Reduces a binary polynomial by modulus from the top down, XORing in shifted, a value
		/// LargeInteger.ShiftAddInto prepares from modulus and shift, whenever the tested bit is
		/// set, and moving shifted down one bit after each pass.
		/// </summary>
		public static void ReduceByShift(LargeInteger value, LargeInteger modulus)
		{
			LargeInteger shifted = new LargeInteger();
			int modulusBits = LargeInteger.BitLength(modulus);
			// shift is how far value's bit length exceeds modulus's; lengths 199 and 100 give
			// shift 99, so 99 passes in the loop and one final test.
			int shift = LargeInteger.BitLength(value) - modulusBits;
			// A value shorter than modulus needs no folding; only WordCount is set to the
			// modulus's.
			if (shift < 0)
			{
				value.WordCount = modulus.WordCount;
				return;
			}
			LargeInteger.ShiftAddInto(modulus, shift, shifted);
			for (int bit = shift; bit >= 1; bit--)
			{
				// bit + modulusBits − 1 is where the top bit of modulus lands when raised by bit
				// places.
				if (LargeInteger.TestBit(value, (bit + modulusBits) - 1))
				{
					for (int i = 0; i < shifted.WordCount; i++)
					{
						value.Digits[i] ^= shifted.Digits[i];
					}
				}
				LargeInteger.ShiftRightBits(shifted, 1);
			}
			// The final test at modulusBits − 1 covers the unraised position.
			if (LargeInteger.TestBit(value, modulusBits - 1))
			{
				for (int i = 0; i < shifted.WordCount; i++)
				{
					value.Digits[i] ^= shifted.Digits[i];
				}
			}
			value.WordCount = modulus.WordCount;
		}

		/// <summary>
		/// Forms the carry-less product of left and right and reduces it by code; other comments
		/// write a·b for this result and + for XorInto. For each bit position 0 to 31 and each word
		/// of right with that bit set, shifted, a copy of left moved up by that many bits, is XORed
		/// into result from that word. Example: left 0b11 and right 0b11 give 0b11 XOR 0b110 =
		/// 0b101, with no carry between bits.
		/// </summary>
		public static void ProcessSquareStep(LargeInteger left, LargeInteger right, LargeInteger modulus, int code, ref LargeInteger shifted, ref LargeInteger result)
		{
			SetZeroFrom(ref result, modulus);
			// result is cleared before left and right are read, so it must not be the same object
			// as either; shifted is caller scratch.
			result.WordCount = (left.WordCount << 1) + 1;
			for (int i = 0; i < result.WordCount; i++)
			{
				result.Digits[i] = 0u;
			}
			LargeInteger.CopyFrom(ref shifted, left);
			uint mask = 1u;
			for (int i = 0; i < 32; i++)
			{
				for (int word = 0; word < right.WordCount; word++)
				{
					if ((right.Digits[word] & mask) != 0)
					{
						for (int j = 0; j < shifted.WordCount; j++)
						{
							result.Digits[j + word] ^= shifted.Digits[j];
						}
					}
				}
				// After each bit position the copy of left moves up one bit, so at position i it
				// is left raised by i bits.
				LargeInteger.ShiftLeftOne(shifted);
				mask <<= 1;
			}
			DispatchReduceByCode(ref result, modulus, code);
		}

		/// <summary>
		/// Each input word becomes two output words: its four bytes each index BitSpreadTable, the
		/// lookups for bytes 0 and 1 form the low and high halves of the first word and those for
		/// bytes 2 and 3 of the second. result has twice the word count before
		/// DispatchReduceByCode; other comments write S(v) for the outcome.
		/// </summary>
		public static void SquareSpread(LargeInteger value, LargeInteger modulus, int code, ref LargeInteger result)
		{
			// result must be a different object from value, since writing words 2i and 2i + 1
			// would overwrite input words not yet read.
			result.WordCount = value.WordCount << 1;
			for (int i = 0; i < value.WordCount; i++)
			{
				result.Digits[i << 1] = BitSpreadTable[value.Digits[i] & 0xff] | (BitSpreadTable[(value.Digits[i] >> 8) & 0xff] << 0x10);
				result.Digits[(i << 1) + 1] = BitSpreadTable[(value.Digits[i] >> 0x10) & 0xff] | (BitSpreadTable[value.Digits[i] >> 0x18] << 0x10);
			}
			DispatchReduceByCode(ref result, modulus, code);
		}

		/// <summary>
		/// Divides by x modulo the binary polynomial modulus: an even value is shifted right one
		/// bit; an odd one is XORed with modulus, whose bit 0 SetBitsPolynomial always sets, making
		/// it even, and then shifted. Word i + 1 is read before it is written, so result may be
		/// value.
		/// </summary>
		public static void ShiftRightXorInto(LargeInteger value, LargeInteger modulus, ref LargeInteger result)
		{
			if ((value.Digits[0] & 1) == 0)
			{
				for (int i = 0; i < modulus.WordCount - 1; i++)
				{
					result.Digits[i] = (value.Digits[i] >> 1) | (value.Digits[i + 1] << 0x1f);
				}
				result.Digits[modulus.WordCount - 1] = value.Digits[modulus.WordCount - 1] >> 1;
				return;
			}
			for (int i = 0; i < modulus.WordCount - 1; i++)
			{
				result.Digits[i] = ((value.Digits[i] ^ modulus.Digits[i]) >> 1) | ((value.Digits[i + 1] ^ modulus.Digits[i + 1]) << 0x1f);
			}
			result.Digits[modulus.WordCount - 1] = (value.Digits[modulus.WordCount - 1] ^ modulus.Digits[modulus.WordCount - 1]) >> 1;
		}

		/// <summary>
		/// Computes numerator / denominator in the binary field with the loop of InvertModulo,
		/// using XorInto for subtraction and ShiftRightXorInto for halving; which value is reduced
		/// is chosen by comparing whole words. Callers reach it with a nonzero denominator:
		/// MultiplyPairA divides only after handling equal x, and SquareReduce only after rejecting
		/// a zero x.
		/// </summary>
		public static void InvertBinary(LargeInteger numerator, LargeInteger denominator, LargeInteger modulus, ref LargeInteger result)
		{
			LargeInteger first = new LargeInteger();
			LargeInteger second = new LargeInteger();
			LargeInteger firstFactor = new LargeInteger();
			LargeInteger secondFactor = new LargeInteger();
			LargeInteger.CopyFrom(ref first, denominator);
			LargeInteger.CopyFrom(ref second, modulus);
			LargeInteger.CopyFrom(ref firstFactor, numerator);
			// firstFactor takes the modulus's WordCount so the XOR and shift steps walk the same
			// words as the other values.
			firstFactor.WordCount = modulus.WordCount;
			SetZeroFrom(ref secondFactor, modulus);
			while (!IsUnitElement(first, modulus) && !IsUnitElement(second, modulus))
			{
				while ((first.Digits[0] & 1) == 0)
				{
					ShiftRightXorInto(first, modulus, ref first);
					ShiftRightXorInto(firstFactor, modulus, ref firstFactor);
				}
				while ((second.Digits[0] & 1) == 0)
				{
					ShiftRightXorInto(second, modulus, ref second);
					ShiftRightXorInto(secondFactor, modulus, ref secondFactor);
				}
				if (CompareElements(first, second, modulus) == 1)
				{
					XorInto(first, second, modulus, ref first);
					XorInto(firstFactor, secondFactor, modulus, ref firstFactor);
				}
				else
				{
					XorInto(second, first, modulus, ref second);
					XorInto(secondFactor, firstFactor, modulus, ref secondFactor);
				}
			}
			if (IsUnitElement(first, modulus))
			{
				LargeInteger.CopyFrom(ref result, firstFactor);
			}
			else
			{
				LargeInteger.CopyFrom(ref result, secondFactor);
			}
		}

		/// <summary>
		/// Same loop with firstFactor started at one, yielding value⁻¹; ProcessInversionPair uses
		/// it on a z that ProcessInversionStep has checked is nonzero.
		/// </summary>
		public static void InvertBinaryAlt(LargeInteger value, LargeInteger modulus, ref LargeInteger result)
		{
			LargeInteger first = new LargeInteger();
			LargeInteger second = new LargeInteger();
			LargeInteger firstFactor = new LargeInteger();
			LargeInteger secondFactor = new LargeInteger();
			LargeInteger.CopyFrom(ref first, value);
			LargeInteger.CopyFrom(ref second, modulus);
			SetOneFrom(ref firstFactor, modulus);
			SetZeroFrom(ref secondFactor, modulus);
			while (!IsUnitElement(first, modulus) && !IsUnitElement(second, modulus))
			{
				while ((first.Digits[0] & 1) == 0)
				{
					ShiftRightXorInto(first, modulus, ref first);
					ShiftRightXorInto(firstFactor, modulus, ref firstFactor);
				}
				while ((second.Digits[0] & 1) == 0)
				{
					ShiftRightXorInto(second, modulus, ref second);
					ShiftRightXorInto(secondFactor, modulus, ref secondFactor);
				}
				if (CompareElements(first, second, modulus) == 1)
				{
					XorInto(first, second, modulus, ref first);
					XorInto(firstFactor, secondFactor, modulus, ref firstFactor);
				}
				else
				{
					XorInto(second, first, modulus, ref second);
					XorInto(secondFactor, firstFactor, modulus, ref secondFactor);
				}
			}
			if (IsUnitElement(first, modulus))
			{
				LargeInteger.CopyFrom(ref result, firstFactor);
			}
			else
			{
				LargeInteger.CopyFrom(ref result, secondFactor);
			}
		}

		/// <summary>
		/// Adds two affine points in the binary field: λ = (y1 + y2) / (x1 + x2), outX = S(λ) + λ +
		/// x1 + x2 + curveA, outY = λ·(x1 + outX) + outX + y1. Either point empty returns the
		/// other; equal x goes to SquareReduce when y also matches and to the neutral marker
		/// otherwise.
		/// </summary>
		public static void MultiplyPairA(LargeInteger x1, LargeInteger y1, LargeInteger x2, LargeInteger y2, LargeInteger curveA, LargeInteger modulus, int code, ref LargeInteger outX, ref LargeInteger outY)
		{
			if (x2.WordCount == 0)
			{
				LargeInteger.CopyFrom(ref outX, x1);
				LargeInteger.CopyFrom(ref outY, y1);
				return;
			}
			if (x1.WordCount == 0)
			{
				LargeInteger.CopyFrom(ref outX, x2);
				LargeInteger.CopyFrom(ref outY, y2);
				return;
			}
			LargeInteger temp1 = new LargeInteger();
			LargeInteger temp2 = new LargeInteger();
			LargeInteger temp3 = new LargeInteger();
			LargeInteger temp4 = new LargeInteger();
			if (CompareElements(x1, x2, modulus) == 0)
			{
				if (CompareElements(y1, y2, modulus) == 0)
				{
					SquareReduce(x1, y1, curveA, modulus, code, ref outX, ref outY);
					return;
				}
				outX.WordCount = 0;
				return;
			}
			XorInto(x1, x2, modulus, ref temp1);
			XorInto(y1, y2, modulus, ref temp2);
			InvertBinary(temp2, temp1, modulus, ref temp3);
			SquareSpread(temp3, modulus, code, ref outX);
			XorInto(outX, temp3, modulus, ref outX);
			XorInto(outX, temp1, modulus, ref outX);
			XorInto(outX, curveA, modulus, ref outX);
			XorInto(x1, outX, modulus, ref temp1);
			ProcessSquareStep(temp3, temp1, modulus, code, ref temp4, ref outY);
			XorInto(outY, outX, modulus, ref outY);
			XorInto(outY, y1, modulus, ref outY);
		}

		/// <summary>
		/// Doubles an affine point in the binary field: λ = x + y / x, outX = S(λ) + λ + curveA,
		/// outY = S(x) + λ·outX + outX. An empty or zero x gives the neutral marker, which also
		/// keeps InvertBinary from dividing by zero.
		/// </summary>
		public static void SquareReduce(LargeInteger x, LargeInteger y, LargeInteger curveA, LargeInteger modulus, int code, ref LargeInteger outX, ref LargeInteger outY)
		{
			if (x.WordCount == 0 || IsZeroElement(x, modulus))
			{
				outX.WordCount = 0;
				return;
			}
			LargeInteger temp1 = new LargeInteger();
			LargeInteger temp2 = new LargeInteger();
			LargeInteger temp3 = new LargeInteger();
			InvertBinary(y, x, modulus, ref temp1);
			XorInto(x, temp1, modulus, ref temp1);
			SquareSpread(temp1, modulus, code, ref temp2);
			XorInto(temp1, temp2, modulus, ref outX);
			XorInto(outX, curveA, modulus, ref outX);
			SquareSpread(x, modulus, code, ref outY);
			ProcessSquareStep(temp1, outX, modulus, code, ref temp3, ref temp2);
			XorInto(outY, temp2, modulus, ref outY);
			XorInto(outY, outX, modulus, ref outY);
		}

		/// <summary>
		/// Returns whether S(y) + y·x equals S(x)·curveA + S(x)·x + curveB across the modulus's
		/// words.
		/// </summary>
		public static bool IsEqualAfterSquare(LargeInteger x, LargeInteger y, LargeInteger curveA, LargeInteger curveB, LargeInteger modulus, int code)
		{
			LargeInteger left = new LargeInteger();
			LargeInteger scratch = new LargeInteger();
			LargeInteger product = new LargeInteger();
			LargeInteger right = new LargeInteger();
			SquareSpread(x, modulus, code, ref left);
			ProcessSquareStep(left, curveA, modulus, code, ref scratch, ref product);
			ProcessSquareStep(left, x, modulus, code, ref scratch, ref right);
			XorInto(product, right, modulus, ref left);
			XorInto(left, curveB, modulus, ref left);
			SquareSpread(y, modulus, code, ref right);
			ProcessSquareStep(y, x, modulus, code, ref scratch, ref product);
			XorInto(product, right, modulus, ref right);
			return CompareElements(left, right, modulus) == 0;
		}

		/// <summary>
		/// Doubles the three-coordinate point (x, y, z) that ProcessInversionPair converts as
		/// x·z⁻¹, y·S(z⁻¹): outZ = S(z)·S(x), outX = S(S(x)) + curveB·S(S(z)), outY = outX·(S(y) +
		/// curveA·outZ + curveB·S(S(z))) + curveB·S(S(z))·outZ. An empty x stays the neutral
		/// marker.
		/// </summary>
		public static void ProcessSquareStepTwo(LargeInteger x, LargeInteger y, LargeInteger z, LargeInteger curveA, LargeInteger curveB, LargeInteger modulus, int code, ref LargeInteger outX, ref LargeInteger outY, ref LargeInteger outZ)
		{
			if (x.WordCount == 0)
			{
				outX.WordCount = 0;
				return;
			}
			LargeInteger temp1 = new LargeInteger();
			LargeInteger temp2 = new LargeInteger();
			LargeInteger temp3 = new LargeInteger();
			LargeInteger scratch = new LargeInteger();
			SquareSpread(z, modulus, code, ref temp2);
			SquareSpread(x, modulus, code, ref temp3);
			ProcessSquareStep(temp2, temp3, modulus, code, ref scratch, ref outZ);
			SquareSpread(temp3, modulus, code, ref outX);
			SquareSpread(temp2, modulus, code, ref temp1);
			ProcessSquareStep(curveB, temp1, modulus, code, ref scratch, ref temp3);
			XorInto(outX, temp3, modulus, ref outX);
			SquareSpread(y, modulus, code, ref temp2);
			// A curveA of one adds outZ directly and a zero curveA adds nothing, each saving a
			// product.
			if (IsUnitElement(curveA, modulus))
			{
				XorInto(temp2, outZ, modulus, ref temp2);
			}
			else if (!IsZeroElement(curveA, modulus))
			{
				ProcessSquareStep(curveA, outZ, modulus, code, ref scratch, ref temp1);
				XorInto(temp2, temp1, modulus, ref temp2);
			}
			XorInto(temp2, temp3, modulus, ref temp2);
			ProcessSquareStep(outX, temp2, modulus, code, ref scratch, ref outY);
			ProcessSquareStep(temp3, outZ, modulus, code, ref scratch, ref temp2);
			XorInto(outY, temp2, modulus, ref outY);
		}

		/// <summary>
		/// Adds the affine point (x2, y2) to (x1, y1, z1) in the binary field: B = x2·z1 + x1, A =
		/// S(z1)·y2 + y1, C = z1·B, outZ = S(C), E = C·A, outX = (C + curveA·S(z1))·S(B) + S(A) + E
		/// and outY = (x2·outZ + outX)·(E + outZ) + S(outZ)·(x2 + y2). Either point empty returns
		/// the other, the affine one with z one.
		/// </summary>
		public static void ProcessSquareStepThree(LargeInteger x1, LargeInteger y1, LargeInteger z1, LargeInteger x2, LargeInteger y2, LargeInteger curveA, LargeInteger curveB, LargeInteger modulus, int code, ref LargeInteger outX, ref LargeInteger outY, ref LargeInteger outZ)
		{
			if (x2.WordCount == 0)
			{
				LargeInteger.CopyFrom(ref outX, x1);
				LargeInteger.CopyFrom(ref outY, y1);
				LargeInteger.CopyFrom(ref outZ, z1);
				return;
			}
			if (x1.WordCount == 0)
			{
				LargeInteger.CopyFrom(ref outX, x2);
				LargeInteger.CopyFrom(ref outY, y2);
				SetOneFrom(ref outZ, modulus);
				return;
			}
			LargeInteger temp1 = new LargeInteger();
			LargeInteger temp2 = new LargeInteger();
			LargeInteger temp3 = new LargeInteger();
			LargeInteger temp4 = new LargeInteger();
			LargeInteger scratch = new LargeInteger();
			ProcessSquareStep(x2, z1, modulus, code, ref scratch, ref temp1);
			SquareSpread(z1, modulus, code, ref temp2);
			XorInto(temp1, x1, modulus, ref outX);
			ProcessSquareStep(z1, outX, modulus, code, ref scratch, ref temp1);
			ProcessSquareStep(temp2, y2, modulus, code, ref scratch, ref temp3);
			XorInto(y1, temp3, modulus, ref outY);
			// A zero B means equal x: a zero A then sends (x2, y2, 1) to ProcessSquareStepTwo,
			// otherwise the result is the neutral marker.
			if (IsZeroElement(outX, modulus))
			{
				if (IsZeroElement(outY, modulus))
				{
					SetOneFrom(ref temp1, modulus);
					ProcessSquareStepTwo(x2, y2, temp1, curveA, curveB, modulus, code, ref outX, ref outY, ref outZ);
				}
				else
				{
					outX.WordCount = 0;
				}
				return;
			}
			SquareSpread(temp1, modulus, code, ref outZ);
			// E = C·A is taken before temp1 is changed by the curveA step below.
			ProcessSquareStep(temp1, outY, modulus, code, ref scratch, ref temp3);
			if (IsUnitElement(curveA, modulus))
			{
				XorInto(temp1, temp2, modulus, ref temp1);
			}
			else if (!IsZeroElement(curveA, modulus))
			{
				ProcessSquareStep(temp2, curveA, modulus, code, ref scratch, ref temp4);
				XorInto(temp1, temp4, modulus, ref temp1);
			}
			SquareSpread(outX, modulus, code, ref temp2);
			ProcessSquareStep(temp1, temp2, modulus, code, ref scratch, ref outX);
			SquareSpread(outY, modulus, code, ref temp2);
			XorInto(outX, temp2, modulus, ref outX);
			XorInto(outX, temp3, modulus, ref outX);
			ProcessSquareStep(x2, outZ, modulus, code, ref scratch, ref temp2);
			XorInto(temp2, outX, modulus, ref temp2);
			SquareSpread(outZ, modulus, code, ref temp1);
			XorInto(temp3, outZ, modulus, ref temp3);
			ProcessSquareStep(temp2, temp3, modulus, code, ref scratch, ref outY);
			XorInto(x2, y2, modulus, ref temp2);
			ProcessSquareStep(temp1, temp2, modulus, code, ref scratch, ref temp3);
			XorInto(outY, temp3, modulus, ref outY);
		}

		public static void ProcessInversionPair(LargeInteger x, LargeInteger y, LargeInteger z, LargeInteger modulus, int code, ref LargeInteger outX, ref LargeInteger outY)
		{
			LargeInteger inverse = new LargeInteger();
			LargeInteger inverseSquared = new LargeInteger();
			LargeInteger scratch = new LargeInteger();
			InvertBinaryAlt(z, modulus, ref inverse);
			SquareSpread(inverse, modulus, code, ref inverseSquared);
			ProcessSquareStep(x, inverse, modulus, code, ref scratch, ref outX);
			ProcessSquareStep(y, inverseSquared, modulus, code, ref scratch, ref outY);
		}

		/// <summary>
		/// Binary-field version of ProcessQuad's loop, with ProcessSquareStepThree as the addition
		/// and ProcessSquareStepTwo as the doubling; resultY and resultZ are not read while resultX
		/// is empty. A neutral result or a zero z gives an empty outX and a zero outY; otherwise
		/// ProcessInversionPair converts the result.
		/// </summary>
		public static void ProcessInversionStep(LargeInteger pointX, LargeInteger pointY, LargeInteger curveA, LargeInteger curveB, LargeInteger modulus, LargeInteger scalar, int code, ref LargeInteger outX, ref LargeInteger outY)
		{
			LargeInteger resultX = new LargeInteger();
			LargeInteger resultY = new LargeInteger();
			LargeInteger resultZ = new LargeInteger();
			LargeInteger nextX = new LargeInteger();
			LargeInteger nextY = new LargeInteger();
			LargeInteger nextZ = new LargeInteger();
			resultX.WordCount = 0;
			for (int bit = LargeInteger.BitLength(scalar) - 1; bit > 0; bit--)
			{
				if (LargeInteger.TestBit(scalar, bit))
				{
					ProcessSquareStepThree(resultX, resultY, resultZ, pointX, pointY, curveA, curveB, modulus, code, ref nextX, ref nextY, ref nextZ);
				}
				else
				{
					LargeInteger.CopyFrom(ref nextX, resultX);
					LargeInteger.CopyFrom(ref nextY, resultY);
					LargeInteger.CopyFrom(ref nextZ, resultZ);
				}
				ProcessSquareStepTwo(nextX, nextY, nextZ, curveA, curveB, modulus, code, ref resultX, ref resultY, ref resultZ);
			}
			if (LargeInteger.TestBit(scalar, 0))
			{
				ProcessSquareStepThree(resultX, resultY, resultZ, pointX, pointY, curveA, curveB, modulus, code, ref nextX, ref nextY, ref nextZ);
				LargeInteger.CopyFrom(ref resultX, nextX);
				LargeInteger.CopyFrom(ref resultY, nextY);
				LargeInteger.CopyFrom(ref resultZ, nextZ);
			}
			if (resultX.WordCount == 0 || IsZeroUpTo(resultZ, modulus))
			{
				outX.WordCount = 0;
				SetZeroFrom(ref outY, modulus);
			}
			else
			{
				ProcessInversionPair(resultX, resultY, resultZ, modulus, code, ref outX, ref outY);
			}
		}

		/// <summary>
		/// Writes every word, most significant first, as four big-endian bytes, so the array has
		/// 4·WordCount bytes including leading zeros. Example: words 5 and 1, least significant
		/// first, give 00 00 00 01 00 00 00 05.
		/// </summary>
		public static byte[] ToBigEndianBytes(LargeInteger value)
		{
			byte[] bytes = new byte[value.WordCount << 2];
			int offset = 0;
			for (int word = value.WordCount - 1; word >= 0; word--)
			{
				bytes[offset] = (byte)((value.Digits[word] >> 0x18) & 0xff);
				bytes[offset + 1] = (byte)((value.Digits[word] >> 0x10) & 0xff);
				bytes[offset + 2] = (byte)((value.Digits[word] >> 8) & 0xff);
				bytes[offset + 3] = (byte)(value.Digits[word] & 0xff);
				offset += 4;
			}
			return bytes;
		}

		/// <summary>
		/// Drops leading zero bytes and left-pads with zeros to exactly size bytes; too few bytes
		/// throws CryptographicException, and a zero value returns an empty array rather than size
		/// zeros. Example: bytes 00 00 01 02 with size 3 give 00 01 02, and size 1 throws.
		/// </summary>
		public static byte[] ToBytesTrimmed(LargeInteger value, int size)
		{
			byte[] bytes = ToBigEndianBytes(value);
			int length = bytes.Length;
			int start = 0;
			while ((start < length) && (bytes[start] == 0))
			{
				start++;
			}

			byte[] result;
			if (start < length)
			{
				int count = length - start;
				if (size < count)
				{
					throw new System.Security.Cryptography.CryptographicException("Size too small");
				}
				result = new byte[size];
				Array.Copy(bytes, start, result, size - count, count);
			}
			else
			{
				result = new byte[0];
			}

			return result;
		}

		/// <summary>
		/// Sets target to the polynomial with bits degree, 0 and any of first, second and third
		/// that are positive, using (degree + 32) &gt;&gt; 5 words. Example: degree 100 and first
		/// 15 give four words with bits 100, 15 and 0 set.
		/// </summary>
		public static void SetBitsPolynomial(LargeInteger target, int degree, int first, int second, int third)
		{
			target.WordCount = (degree + 0x20) >> 5;
			for (int i = 0; i < target.WordCount; i++)
			{
				target.Digits[i] = 0u;
			}
			LargeInteger.SetBit(target, degree, true);
			LargeInteger.SetBit(target, 0, true);
			if (first > 0)
			{
				LargeInteger.SetBit(target, first, true);
			}
			if (second > 0)
			{
				LargeInteger.SetBit(target, second, true);
			}
			if (third > 0)
			{
				LargeInteger.SetBit(target, third, true);
			}
		}

		/// <summary>
		/// Reads back what SetBitsPolynomial builds: the top degree and the three lowest set bits
		/// strictly between 0 and it, each returned in element 0 of its array, with 0 for a missing
		/// term. Example: bits 7, 2 and 0 give 7, 2, 0, 0; with more than three middle bits only
		/// the lowest three are reported.
		/// </summary>
		public static void FindTermDegrees(LargeInteger polynomial, int[] degree, int[] first, int[] second, int[] third)
		{
			int firstTerm = 0;
			int secondTerm = 0;
			int thirdTerm = 0;
			int topDegree = LargeInteger.BitLength(polynomial) - 1;
			int i = 0;
			for (int j = 1; j < topDegree; j++)
			{
				if (LargeInteger.TestBit(polynomial, j))
				{
					firstTerm = j;
					for (i = j + 1; i < topDegree; i++)
					{
						if (LargeInteger.TestBit(polynomial, i))
						{
							secondTerm = i;
							for (i = i + 1; i < topDegree; i++)
							{
								if (LargeInteger.TestBit(polynomial, i))
								{
									thirdTerm = i;
									break;
								}
							}
							break;
						}
					}
					break;
				}
			}
			degree[0] = topDegree;
			first[0] = firstTerm;
			second[0] = secondTerm;
			third[0] = thirdTerm;
		}

		/// <summary>
		/// Instance constructor with no work; every member is static.
		/// </summary>
		public BinaryFieldMath()
		{
		}

		/// <summary>
		/// 256 entries, one per byte value, matching the byte indexes SquareSpread builds; this
		/// class only reads the table.
		/// </summary>
		private static uint[] BitSpreadTable = new uint[] {
			0u, 1u, 4u, 5u, 16u, 17u, 20u, 21u, 0x40u, 0x41u, 0x44u, 0x45u, 0x50u, 0x51u, 0x54u, 0x55u,
			0x100u, 0x101u, 0x104u, 0x105u, 0x110u, 0x111u, 0x114u, 0x115u, 0x140u, 0x141u, 0x144u, 0x145u, 0x150u, 0x151u, 0x154u, 0x155u,
			0x400u, 0x401u, 0x404u, 0x405u, 0x410u, 0x411u, 0x414u, 0x415u, 0x440u, 0x441u, 0x444u, 0x445u, 0x450u, 0x451u, 0x454u, 0x455u,
			0x500u, 0x501u, 0x504u, 0x505u, 0x510u, 0x511u, 0x514u, 0x515u, 0x540u, 0x541u, 0x544u, 0x545u, 0x550u, 0x551u, 0x554u, 0x555u,
			0x1000u, 0x1001u, 0x1004u, 0x1005u, 0x1010u, 0x1011u, 0x1014u, 0x1015u, 0x1040u, 0x1041u, 0x1044u, 0x1045u, 0x1050u, 0x1051u, 0x1054u, 0x1055u,
			0x1100u, 0x1101u, 0x1104u, 0x1105u, 0x1110u, 0x1111u, 0x1114u, 0x1115u, 0x1140u, 0x1141u, 0x1144u, 0x1145u, 0x1150u, 0x1151u, 0x1154u, 0x1155u,
			0x1400u, 0x1401u, 0x1404u, 0x1405u, 0x1410u, 0x1411u, 0x1414u, 0x1415u, 0x1440u, 0x1441u, 0x1444u, 0x1445u, 0x1450u, 0x1451u, 0x1454u, 0x1455u,
			0x1500u, 0x1501u, 0x1504u, 0x1505u, 0x1510u, 0x1511u, 0x1514u, 0x1515u, 0x1540u, 0x1541u, 0x1544u, 0x1545u, 0x1550u, 0x1551u, 0x1554u, 0x1555u,
			0x4000u, 0x4001u, 0x4004u, 0x4005u, 0x4010u, 0x4011u, 0x4014u, 0x4015u, 0x4040u, 0x4041u, 0x4044u, 0x4045u, 0x4050u, 0x4051u, 0x4054u, 0x4055u,
			0x4100u, 0x4101u, 0x4104u, 0x4105u, 0x4110u, 0x4111u, 0x4114u, 0x4115u, 0x4140u, 0x4141u, 0x4144u, 0x4145u, 0x4150u, 0x4151u, 0x4154u, 0x4155u,
			0x4400u, 0x4401u, 0x4404u, 0x4405u, 0x4410u, 0x4411u, 0x4414u, 0x4415u, 0x4440u, 0x4441u, 0x4444u, 0x4445u, 0x4450u, 0x4451u, 0x4454u, 0x4455u,
			0x4500u, 0x4501u, 0x4504u, 0x4505u, 0x4510u, 0x4511u, 0x4514u, 0x4515u, 0x4540u, 0x4541u, 0x4544u, 0x4545u, 0x4550u, 0x4551u, 0x4554u, 0x4555u,
			0x5000u, 0x5001u, 0x5004u, 0x5005u, 0x5010u, 0x5011u, 0x5014u, 0x5015u, 0x5040u, 0x5041u, 0x5044u, 0x5045u, 0x5050u, 0x5051u, 0x5054u, 0x5055u,
			0x5100u, 0x5101u, 0x5104u, 0x5105u, 0x5110u, 0x5111u, 0x5114u, 0x5115u, 0x5140u, 0x5141u, 0x5144u, 0x5145u, 0x5150u, 0x5151u, 0x5154u, 0x5155u,
			0x5400u, 0x5401u, 0x5404u, 0x5405u, 0x5410u, 0x5411u, 0x5414u, 0x5415u, 0x5440u, 0x5441u, 0x5444u, 0x5445u, 0x5450u, 0x5451u, 0x5454u, 0x5455u,
			0x5500u, 0x5501u, 0x5504u, 0x5505u, 0x5510u, 0x5511u, 0x5514u, 0x5515u, 0x5540u, 0x5541u, 0x5544u, 0x5545u, 0x5550u, 0x5551u, 0x5554u, 0x5555u
		};
	}
}
