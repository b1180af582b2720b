/*
 * Splits and joins email-style addresses around '@'.
 */
using System;
using System.Security.Cryptography;

using MelmeTro;

namespace QuadeRix
{
public class AddressUtil {
	/// <summary>
	/// BuildAddress("id", "host") gives "id@host"; null parts become empty text.
	/// </summary>
	public static string BuildAddress(string sLocalPart, string sInternetDomain) {
		return sLocalPart + "@" + (sInternetDomain);
	}

	public static string GetLocalPart(string email) {
		if (!(FileUtils.IsNullOrEmpty(email))) {
			int p = email.IndexOf('@');
			if (p > -1) {
				return TextCodec.Substring(email, 0, p);
			}
		}
		return email;
	}


	/// <summary>
	/// Takes the text after the last '@'; with no '@' the whole string is returned, while a
	/// trailing '@' or empty input returns null.
	/// </summary>
	public static string GetDomain(string email) {
		int p = email.LastIndexOf('@');
		if (p + 1 < email.Length) {
			return TextCodec.TailOfString(email, p + 1);
		}
		return null;
	}

	internal static void ApplyPadding<T0>(T0 algorithm, System.Security.Cryptography.PaddingMode padding, int key1, int key2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
	{
		algorithm.Padding = padding;
	}
}
}
