using System.Collections.Specialized;
using System.Web.SessionState;

namespace QuadeRix
{
	/// <summary>
	/// The names of the values a session holds, and the ranges of EDI code lists.
	/// </summary>
	internal static class gI
	{
		internal static NameObjectCollectionBase.KeysCollection d<T0>(T0 session, int key1, int key2) where T0 : class
		{
			return (session as System.Web.SessionState.HttpSessionState).Keys;
		}

		/// <summary>
		/// Whether a code list entry is a range "low:high" (the SEF parser joins the two ends with ':').
		/// </summary>
		internal static bool IsCodeRange(string value)
		{
			int colon = value == null ? -1 : value.IndexOf(':');
			return colon > 0 && colon < value.Length - 1;
		}

		/// <summary>
		/// Adds every code of the range "low:high" to target: numeric ends count up (zero-padded when
		/// both ends have the same width); other ends of one length count up per character, digits,
		/// upper and lower case letters each in their own run; else only the two ends are added.
		/// </summary>
		internal static void AddCodeRange(string value, StringList target)
		{
			int colon = value.IndexOf(':');
			string low = value.Substring(0, colon).Trim();
			string high = value.Substring(colon + 1).Trim();
			long first, last;
			if (long.TryParse(low, out first) && long.TryParse(high, out last))
			{
				string format = low.Length == high.Length ? new string('0', low.Length) : "0";
				for (long n = first; n <= last; n++)
				{
					target.q(n.ToString(format));
				}
				return;
			}
			if (low.Length != high.Length || string.CompareOrdinal(low, high) > 0)
			{
				target.q(low);
				target.q(high);
				return;
			}
			char[] code = low.ToCharArray();
			while (true)
			{
				string text = new string(code);
				target.q(text);
				if (text == high)
				{
					return;
				}
				int i = code.Length - 1;
				for (; i >= 0; i--)
				{
					char c = code[i];
					char start = char.IsDigit(c) ? '0' : char.IsUpper(c) ? 'A' : char.IsLower(c) ? 'a' : c;
					char end = char.IsDigit(c) ? '9' : char.IsUpper(c) ? 'Z' : char.IsLower(c) ? 'z' : c;
					if (c < end)
					{
						code[i]++;
						break;
					}
					code[i] = start;
				}
				if (i < 0 || string.CompareOrdinal(new string(code), high) > 0)
				{
					return;
				}
			}
		}
	}
}
