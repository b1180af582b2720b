/*
 * Keeps a name in a TextBuffer and a position in a ParseState, together with an index and public
 * Items, mode, delimiter and limit fields that derived classes set.
 */
namespace AS2Connector34y
{
	internal class Session : EdiNodeBase
	{
		private MaxLengthCodec.ParseState state;

		internal SegmentArrayList Items;

		private int index;

		internal int mode;

		internal char delimiter;

		internal int limit;

		public Session()
		{
			state = new MaxLengthCodec.ParseState();
			state.Next = new TextBuffer();
			state.Position = 0;
			index = 0;
		}

		/// <summary>
		/// Changing the index restarts the position at 0.
		/// </summary>
		public void SetIndex(int value)
		{
			state.Position = 0;
			index = value;
		}

		public string GetName()
		{
			return state.Next.b() as string;
		}

		public void SetName(string value)
		{
			state.Next.L(value);
		}

		public int GetPosition()
		{
			return state.Position;
		}

		public void SetPosition(int value)
		{
			state.Position = value;
		}

		internal static System.Globalization.DateTimeFormatInfo GetDateFormat(short seed, int key)
		{
			// Invariant formats do not vary with the current culture.
			return System.Globalization.DateTimeFormatInfo.InvariantInfo;
		}

		internal static long ToLong(ref System.IntPtr pointer, int seed, short key)
		{
			return pointer.ToInt64();
		}
	}
}
