using System;
using System.Text;

namespace DbOperations
{
	/// <summary>
	/// Names compared without regard to case, pieces of names, and the text encoding of buffers.
	/// </summary>
	internal static class NameMatcher
	{

		internal static bool IsEqualNoCase(string first, string second)
		{
			return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
		}

		internal static bool Matches(string first, string second)
		{
			return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
		}

		internal static string[] Split(string text, string separator)
		{
			return text.Split(new string[] { separator }, StringSplitOptions.None);
		}

		internal static string u(string text, int startIndex, int endIndex)
		{
			return text.Substring(startIndex, endIndex - startIndex);
		}

		internal static string A(string text, int startIndex)
		{
			return text.Substring(startIndex);
		}

		internal static Encoding C()
		{
			return Encoding.UTF8;
		}

		internal static byte[] H(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}
	}
}
