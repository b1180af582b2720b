/*
 * Maps integer flag bits to regex options, stores a pattern for building matchers over text,
 * offers a one-call replace, and assigns a certificate private key under a numeric condition.
 */
using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Web;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;



namespace XmlOpsu
{
	internal sealed class RegexReplacer2
	{
		public RegexReplacer2(string origPattern) : this(origPattern, 0)
		{
		}

		private RegexOptions options = RegexOptions.None;
		private string origPattern = "";
		public RegexReplacer2(string origPattern, int options)
		{
			this.options = RegexOptions.None;
			// Bit 1 wins over bit 2, so options 3 gives Singleline without Multiline.
			if ((options & 1) == 1)
			{
				this.options |= RegexOptions.Singleline;
			}
			else if ((options & 2) == 2)
			{
				this.options |= RegexOptions.Multiline;
			}
			// Bit 4 adds IgnoreCase regardless of the first two bits.
			if ((options & 4) == 4)
			{
				this.options |= RegexOptions.IgnoreCase;
			}
			this.options |= RegexOptions.CultureInvariant;
			this.origPattern = origPattern;
		}

		public RegexReplacer CreateMatcher(string text)
		{
			RegexReplacer res = new RegexReplacer(text, WebPacketBuffer.MatchPattern(text, this.origPattern, this.options, 694, 686));
			return res;
		}

		public static string Replace(string text, string pattern, string with_)
		{
			RegexReplacer2 regObj = new RegexReplacer2(pattern, 0);
			RegexReplacer x = regObj.CreateMatcher(text);
			// With no match the input string is returned as is.
			if (!x.HasMatch())
			{
				return text;
			}
			return x.Replace(with_);
		}

		internal static void AttachPrivateKey(X509Certificate2 a, AsymmetricAlgorithm privKeyNoLeak, int n, int u)
		{
			// The key is set only when u XOR n is 15, for example n 5 and u 10; other pairs change
			// nothing.
			switch (u ^ n)
			{
				case 15:
				a.PrivateKey = privKeyNoLeak;
				break;
			}
		}
	}
}
