/*
 * Key-gated wrappers that import RSA parameters or read a regex match's groups, acting only when
 * the key XOR matches; otherwise they do nothing or return null.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace FenreNix
{
	internal sealed class RsaKeyHelper : HttpGetClient
	{
		public RsaKeyHelper(object first, object second)
			: base(first, second)
		{
		}

		internal static void ImportRsaParameters<_E0>(_E0 rsa, RSAParameters parameters, short keyA, short keyB) where _E0 : RSA
		{
			if ((keyB ^ keyA) - 72 != 0)
			{
				return;
			}
			rsa.ImportParameters(parameters);
		}

		internal static GroupCollection GetGroups<_E0>(_E0 match, int keyA, int keyB) where _E0 : Match
		{
			if ((keyA ^ keyB) - 113 != 0)
			{
				return null;
			}
			return match.Groups;
		}
	}
}
