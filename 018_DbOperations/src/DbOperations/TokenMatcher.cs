namespace DbOperations
{
	/// <summary>
	/// Compares a token with a keyword or another token.
	/// </summary>
	internal static class TokenMatcher
	{
		internal static bool SameAs<T0, T1>(T0 first, T1 second, int reserved1, int reserved2)
		{
			return object.Equals(first, second);
		}

		internal static bool q<T0, T1>(T0 first, T1 second, int reserved1, int reserved2)
		{
			return object.Equals(first, second);
		}
	}
}
