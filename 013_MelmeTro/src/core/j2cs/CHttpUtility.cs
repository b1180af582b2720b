/*
 * Forwards URL encoding of strings and byte arrays, and URL decoding of strings, straight to
 * System.Web's HttpUtility.
 */
using System.Security.Cryptography;
using System.Web;

namespace MelmeTro.core.j2cs
{
	internal class CHttpUtility
	{
		public static string UrlEncode(string str)
		{
			return HttpUtility.UrlEncode(str);
		}

		public static string UrlEncode(byte[] bytes)
		{
			return HttpUtility.UrlEncode(bytes);
		}

		public static string UrlDecode(string str)
		{
			return HttpUtility.UrlDecode(str);
		}
	}
}
