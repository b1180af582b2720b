namespace QuadeRix
{
	/// <summary>
	/// A whole number: held as a value (GetValue), or read from text (style ids, counts, flags)
	/// as the style sheet reader (k) and the archive extractor (Parse) call it.
	/// </summary>
	internal sealed class IntParser
	{
		private int value;

		public IntParser(int value)
		{
			this.value = value;
		}

		public int GetValue()
		{
			return this.value;
		}

		internal static int k(string text)
		{
			return int.Parse(text);
		}

		internal static int Parse(string text)
		{
			return int.Parse(text);
		}
	}
}
