/*
 * Holds six values set once by the constructor and exposed by getters: a letter, a start and an
 * end kept in a ScanState, and a separator, a length and a count kept in fields. The default
 * constructor zeroes all six. Two static helpers wrap framework calls.
 */
namespace AS2Connector34y
{
	internal sealed class SegmentFormat : EdiNodeBase
	{
		private SettingsMatcher.ScanState scanState = new SettingsMatcher.ScanState();

		private char separator;

		private int length;

		private int count;

		public SegmentFormat()
		{
			scanState.Letter = '\0';
			separator = '\0';
			scanState.Start = 0;
			length = 0;
			scanState.End = 0;
			count = 0;
		}

		public SegmentFormat(char letter, char separatorChar, int start, int lengthValue, int end, int countValue)
		{
			scanState.Letter = letter;
			separator = separatorChar;
			scanState.Start = start;
			length = lengthValue;
			scanState.End = end;
			count = countValue;
		}

		public char GetCharsetName()
		{
			return scanState.Letter;
		}

		public char GetSeparator()
		{
			return separator;
		}

		public int GetOffset()
		{
			return scanState.Start;
		}

		public int GetLength()
		{
			return length;
		}

		public int GetLimit()
		{
			return scanState.End;
		}

		public int GetCount()
		{
			return count;
		}

		internal static int ComputeSize<T0>(T0 value, int seed, short key)
		{
			// The value is boxed before Marshal.SizeOf, which throws for types it cannot marshal.
			return System.Runtime.InteropServices.Marshal.SizeOf((object)value);
		}

		internal static bool HasFileExtension<T0>(T0 path, short seed, int key) where T0 : class
		{
			// A non-string argument becomes null, for which Path.HasExtension returns false.
			return System.IO.Path.HasExtension(path as string);
		}
	}
}
