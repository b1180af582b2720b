using System.Text;

namespace QuadeRix
{
	internal static class ProfileManager
	{
		/// <summary>
		/// URL-encodes a partner name or message id so that it can stand in a file or folder name.
		/// '*' is written as "%2a" so that a name never holds a wildcard, "%20" goes back to a
		/// space, and a trailing '.' is written as "%2E".
		/// </summary>
		internal static string EncodePartnerName(string name)
		{
			string encoded = EncodingHelper.EncodeNumberText(MultiFormatCodec.FormatUrl, name);
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < encoded.Length; i++)
			{
				char c = encoded[i];
				if (c == '*')
				{
					result.Append("%2a");
				}
				else if (i < encoded.Length - 3 && c == '%' && encoded[i + 1] == '2' && encoded[i + 2] == '0')
				{
					result.Append(' ');
					i += 2;
				}
				else if (i == encoded.Length - 1 && c == '.')
				{
					result.Append("%2E");
				}
				else
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}
	}
}
