/*
 * Holds shared line-break, space, tab and colon values as chars and bytes, plus strings and byte
 * arrays that the static constructor fills in dependency order on first use; the methods supply a
 * text value, a version-based label, a fixed runtime label and an OS major version.
 */
using System;
using System.Configuration;
namespace shared30q
{
	internal class TTB
	{
		public const char G = '\r';
		public const char L = '\n';
		public const char C = ' ';
		public const char T = '\t';
		public const char u = ':';
		/// <summary>
		/// Byte forms equal the char codes above: 13 CR, 10 LF, 32 space, 9 tab, 58 colon.
		/// </summary>
		public const byte t = 13;
		public const byte der = 10;
		public const byte des = 32;
		public const byte M = 9;
		public const byte w = 58;
		public static byte[] Q;
		public static char[] y;
		public static string det;
		public static string deu;
		public static string dev;
		public static string dew;
		public static string dex;
		public static byte[] dey;
		public static byte[] dez;
		public static byte[] dfa;
		public static byte[] E;
		public static byte[] p;
		public static byte[] W;
		public static string s;
		public static string dfb;
		public static byte[] o;
		public static string dfc;
		public static string X()
		{
			return yh.i(719, 665) as string;
		}
		public static string A()
		{
			return "DN" + Cs.B<Version>(xW.j(968, 1010), 'ɠ', 562) as string;
		}
		public static string r()
		{
			return ".NET 2.0";
		}
		public static int f()
		{
			return Tqa.I<OperatingSystem>(TJ.y('Ȏ', 581), 'Ψ', 'Ͼ').Major;
		}
		static TTB()
		{
			TTB.Q = new byte[0];
			TTB.y = new char[0];
			TTB.det = "";
			TTB.deu = Cx.X<object, object>("", '\r', 360, 'ń');
			TTB.dev = Cx.X<object, object>("", '\n', 516, 'Ȩ');
			TTB.dew = Cx.X<object, object>("", ':', 35, '\u000F');
			// Runs after deu and dev are assigned, since it reads both.
			TTB.dex = Tqa.j<string, string>(TTB.deu, TTB.dev, 465, 'Ǹ');
			TTB.dey = new byte[]
			{
				13
			};
			TTB.dez = new byte[]
			{
				10
			};
			TTB.dfa = new byte[]
			{
				32
			};
			TTB.E = new byte[]
			{
				9
			};
			TTB.p = new byte[]
			{
				13,
				10
			};
			TTB.W = new byte[]
			{
				13,
				10,
				13,
				10
			};
			TTB.s = "\\";
			TTB.dfb = TTB.X();
			// Must follow the dfb assignment, as it converts that string.
			TTB.o = TTs.Xk(TTB.dfb);
			TTB.dfc = TTB.A();
			try
			{
				// Any exception is swallowed so a failure here cannot make the type initializer
				// throw and leave the class unusable.
				ConfigurationSettings.GetConfig("");
			}
			catch (Exception)
			{
			}
		}
	}
}
