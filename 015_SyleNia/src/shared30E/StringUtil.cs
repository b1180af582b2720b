/*
 * Static text helpers. IsBlank counts null as blank and otherwise tests the result of
 * ConnectionStrings.A against "", and AsText maps null to "" and formats any other value through
 * ObjectFormatter. The remaining members wrap parsing a long, releasing a certificate chain and
 * reading a tab control's selected page.
 */
using System;

namespace shared30E
{
	internal sealed class StringUtil
	{
		public StringUtil()
		{
		}

		public static bool IsBlank(string text)
		{
			return text == null || ValueMatcher.y<string, string>(ConnectionStrings.A<string>(text, 'ʎ', 750), "", 406, 'ǖ');
		}

		public static string AsText(object value)
		{
			IConvertible convertible = value == null ? "" : ObjectFormatter.y<object>(value, 600, 'ȿ');
			return convertible as string;
		}

		internal static long ParseLongValue<T0>(T0 text, System.Globalization.NumberStyles styles, short key1, int key2) where T0 : class
		{
			// The cast through object throws InvalidCastException when T0 is not a string.
			return long.Parse((string)(object)text, styles);
		}

		internal static void FreeCertificateChain(nint chain, int key1, char key2)
		{
			nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateChain(chain);
		}

		internal static System.Windows.Forms.TabPage GetSelectedTab<T0>(T0 tabs, char key1, char key2) where T0 : System.Windows.Forms.TabControl
		{
			return tabs.SelectedTab;
		}
	}
}
