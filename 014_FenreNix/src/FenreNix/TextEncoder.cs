namespace FenreNix
{
	/// <summary>
	/// Text in the part's default encoding: r encodes, b and P name the encoding.
	/// </summary>
	internal static class TextEncoder
	{
		public static byte[] r(string text) {
			return PemConverter.EncodeDefault(text);
		}

		public static string b() {
			return PemConverter.GetDefaultEncoding().WebName;
		}

		public static string P() {
			return b();
		}
	}
}
