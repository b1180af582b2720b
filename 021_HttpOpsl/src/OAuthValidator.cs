using System;
using System.IO;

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

		/// <summary>True when a file stands at the path.</summary>
		public static bool c(string path)
		{
			return File.Exists(path);
		}

		/// <summary>Reads the stream to its end, closes it and returns its bytes.</summary>
		public static byte[] G(Stream stream)
		{
			using (stream)
			{
				MemoryStream buffer = new MemoryStream();
				stream.CopyTo(buffer);
				return buffer.ToArray();
			}
		}

		/// <summary>The exception's type, message and stack trace, inner exceptions included.</summary>
		public static string Gt(Exception e)
		{
			return e.ToString();
		}
	}
}
