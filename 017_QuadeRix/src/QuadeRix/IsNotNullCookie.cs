namespace QuadeRix
{
	/// <summary>
	/// Tests that a request cookie is there before CookieStore reads its values.
	/// </summary>
	internal static class IsNotNullCookie
	{
		internal static bool l<T0>(T0 cookie, int key1, char key2) where T0 : class
		{
			return cookie != null;
		}
	}
}
