/*
 * Wraps Encoding.WebName and long.TryParse.
 */
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class StringUtilities : QuadeRix.BitStringDecoder
	{
		public StringUtilities()
		{
		}

		internal static string ReadWebName<T0>(T0 encoding, char key1, int key2) where T0 : System.Text.Encoding
		{
			return encoding.WebName;
		}

		internal static bool TryParseLong<T0>(T0 text, ref long value, short key1, short key2) where T0 : class
		{
			// text is cast to string. For a null or unparsable string, long.TryParse returns false
			// and sets value to 0.
			return long.TryParse((string)(object)text, out value);
		}
	}
}
