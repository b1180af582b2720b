namespace QuadeRix {
	/// <summary>Tests a text against a compiled pattern; the last two arguments are not used.</summary>
	internal static class RegexMatcher {
		internal static bool q<T0, T1>(T1 regex, T0 input, int key1, char key2) where T0 : class where T1 : System.Text.RegularExpressions.Regex { return regex.IsMatch(input as string); }
	}
}
