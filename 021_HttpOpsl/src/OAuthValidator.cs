using System;

namespace HttpOpsl
{
	/// <summary>
	/// Small static helpers shared by the HTTP operations: text tests, conversions and error texts.
	/// </summary>
	public static class OAuthValidator
	{
		/// <summary>True when the text is null or empty.</summary>
		public static bool p(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		/// <summary>The exception's type, message and stack trace, inner exceptions included.</summary>
		public static string Gt(Exception e)
		{
			return e.ToString();
		}
	}
}
