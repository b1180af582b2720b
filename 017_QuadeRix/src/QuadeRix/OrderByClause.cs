namespace QuadeRix
{
	/// <summary>
	/// One term of a comma separated sort list, as FileUtils.SplitToList makes them: a name,
	/// optionally followed by ASC or DESC.
	/// </summary>
	internal sealed class OrderByClause
	{
		public readonly string Name;
		public readonly bool Descending;

		public OrderByClause(string text)
		{
			string[] words = text.Trim().Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
			Name = words.Length > 0 ? words[0] : "";
			Descending = words.Length > 1 && string.Equals(words[1], "desc", System.StringComparison.OrdinalIgnoreCase);
		}

		public override string ToString()
		{
			return Descending ? Name + " DESC" : Name;
		}
	}
}
