using System;
using System.Text;

namespace SmtpOpsu
{
	public class Encodings : LineEndings
	{
		internal static string p(string a, int startIndex) { return a.Substring(startIndex); }
		internal static string F(string a, int startIndex, int length) { return a.Substring(startIndex, length); }
		internal static string SubstringFrom(string a, int startIndex) { return a.Substring(startIndex); }
		internal static bool u(string a, string b) { return string.Compare(a, b, System.StringComparison.OrdinalIgnoreCase) == 0; }

		internal static string UTF8Name = "UTF-8";

		internal static string NoCharSet = LineEndings.emptyString;

		internal static string ASCIIName = "US-ASCII";

		internal static string ISO88591Name = "ISO-8859-1";

		internal static string ISO2022JPName = "ISO-2022-JP";

		internal static string SJISName = "SJIS";

		internal static string DefaultCharSet = NoCharSet;

		internal static string DefaultAsciiName = ASCIIName;

		internal static byte[] BeginCertificateMarker = GetMarkerBytes("-----BEGIN CERTIFICATE-----");

		internal static byte[] EndCertificateMarker = GetMarkerBytes("-----END CERTIFICATE-----");

		public static string getString(string s, int begin)
		{
			return MessageBuffer.SkipChars<string>(s, begin, 798, 780);
		}

		public static string getString(string s, int begin, int end)
		{
			return MelmeTro.SmtpOps.Core.SafeSubstring<string>(s, begin, end - begin, 12, '0');
		}

		public static bool equalsIgnore(string s1, string s2)
		{
			return compareIgnore(s1, s2) == 0;
		}

		public static int compareIgnore(string s1, string s2)
		{
			return string.Compare(s1, s2, StringComparison.OrdinalIgnoreCase);
		}

		internal static Encoding GetEncoding()
		{
			return (Encoding)StringInternPool.GetEncodingByCodePage(0, 968, 'ϻ');
		}

		internal static byte[] GetBytesWithEncoding(string appchar, string enc)
		{
			return (enc == null || LimitedStream.GetStringLength<string>(enc, 953, 944) == 0) ? GetUtf8Bytes(appchar) : EcKeyFactory.GetEncodingByName<string>(enc, 'ʜ', 665).GetBytes(appchar);
		}

		internal static byte[] GetUtf8Bytes(string appchar)
		{
			return (byte[])HmacMd52.EncodeToBytes<Encoding, string>(GetEncoding(), appchar, 'ď', 295);
		}

		internal static byte[] GetMarkerBytes(string s)
		{
			return (OtherName.GetOperatingSystem(253, 129).Platform == PlatformID.WinCE) ? GetBytesWithEncoding(s, ASCIIName) : GetBytesWithEncoding(s, ISO88591Name);
		}
	}
}
