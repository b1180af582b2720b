using System;

namespace DbOperations
{
	/// <summary>
	/// Pieces of qualified names.
	/// </summary>
	internal static class ListSplitter
	{
		internal static string Substring(string text, int startIndex)
		{
			return text.Substring(startIndex);
		}

		internal static bool SameName(string first, string second)
		{
			return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
		}
	}
}
