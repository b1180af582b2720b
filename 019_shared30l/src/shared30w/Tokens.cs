/*
 * Shared delimiter tokens for line-oriented text and byte parsing (CR, LF, space, tab, colon) as
 * chars, ASCII bytes, arrays and strings, plus runtime identification strings computed once.
 * Static fields initialize in declaration order, before the static constructor body runs.
 */
using System;
using System.Configuration;

namespace shared30w
{
	internal class Tokens
	{
		public const char CarriageReturn = '\r';

		public const char LineFeed = '\n';

		public const char Space = ' ';

		public const char Tab = '\t';

		public const char Colon = ':';

		public const byte CarriageReturnByte = 13;

		public const byte LineFeedByte = 10;

		public const byte SpaceByte = 32;

		public const byte TabByte = 9;

		public const byte ColonByte = 58;

		public static byte[] EmptyBytes = new byte[0];

		public static char[] EmptyChars = new char[0];

		public static string EmptyString = "";

		public static string CarriageReturnString = WR.s<object, object>("", (object)'\r', 431, 446);

		public static string LineFeedString = WR.s<object, object>("", (object)'\n', 169, 184);

		public static string ColonString = WR.s<object, object>("", (object)':', 794, 779);

		/// <summary>
		/// Must stay below the two strings it joins, because their values are read here.
		/// </summary>
		public static string CrLf = Aq.U<string, string>(CarriageReturnString, LineFeedString, 27, '\u001d');

		public static byte[] CarriageReturnBytes = new byte[1]
		{
			13
		};

		public static byte[] LineFeedBytes = new byte[1]
		{
			10
		};

		public static byte[] SpaceBytes = new byte[1]
		{
			32
		};

		public static byte[] TabBytes = new byte[1]
		{
			9
		};

		public static byte[] CrLfBytes = new byte[2]
		{
			13,
			10
		};

		public static byte[] DoubleCrLfBytes = new byte[4]
		{
			13,
			10,
			13,
			10
		};

		public static string Backslash = "\\";

		public static string PlatformTag = Tokens.GetPlatformTag();

		/// <summary>
		/// Relies on PlatformTag above being assigned first; placed earlier it would receive null.
		/// </summary>
		public static byte[] PlatformTagBytes = DataConverter.GetDefaultBytes(Tokens.PlatformTag);

		public static string DotNetVersion = Tokens.GetDotNetVersion();

		public static string GetPlatformTag()
		{
			string result = WR.w('Ɉ', 550) as string;
			return result;
		}

		public static string GetDotNetVersion()
		{
			// The "DN" prefix is joined to the Version text, so version 2.0.50727 gives
			// "DN2.0.50727".
			string result = "DN" + Yl.S<Version>(WC.B('ɳ', 535), 972, 1019).ToString();
			return result;
		}

		public static string GetFrameworkName()
		{
			// Fixed text, not derived from DotNetVersion.
			return ".NET 2.0";
		}

		public static int GetOsMajorVersion()
		{
			// Only the major component is kept, so OS version 6.1.7601 yields 6.
			int major = YC.p<OperatingSystem>(fm.X('ϡ', 'Ϩ'), 511, 428).Version.Major;
			return major;
		}

		static Tokens()
		{
			// Any exception from this lookup is discarded, so type initialization cannot fail
			// here.
			try
			{
				ConfigurationSettings.GetConfig("");
			}
			catch (Exception)
			{
			}
		}
	}
}
