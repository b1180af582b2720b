namespace QuadeRix
{
	/// <summary>Whether a character may stand in a virtual file name besides the listed symbols: a letter or a digit.</summary>
	internal static class RecordEventSink
	{
		internal static bool MatchesToken(char c, int key1, char key2)
		{
			return char.IsLetterOrDigit(c);
		}
	}
}
