using System;
using System.Security.Cryptography;

using MelmeTro;

namespace QuadeRix
{
public class AddressUtil {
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


	public static string GetDomain(string email) {
		int p = email.LastIndexOf('@');
		if (p + 1 < email.Length) {
			return TextCodec.TailOfString(email, p + 1);
		}
		return null;
	}
}
}
