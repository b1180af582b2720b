/*
 * Holds shared character, byte and string constants for carriage return, line feed, space, tab and
 * colon, plus empty arrays and platform line-ending values. Static field initializers run in
 * textual order, so EOLS is filled before EOLB is built from it.
 */
using System;

namespace MelmeTro.core.j2cs
{
	internal class Constant
	{
		public const char CRC = '\r';
		public const char LFC = '\n';
		public const char SPACEC = ' ';
		public const char TABC = '\t';
		public const char COLC = ':';
		public const byte CR = 13;
		public const byte LF = 10;
		public const byte SPACE = 32;
		public const byte TAB = 9;
		public const byte COLB = (byte)':';

		public static byte[] BYTE0 = new byte[0];
		public static char[] CHAR0 = new char[0];
		public static string STRING0 = "";

		public static string CRS = "" + CRC;
		public static string LFS = "" + LFC;
		public static string COLS = "" + COLC;
		public static string CRLFS = CRS + LFS;

		public static byte[] CRB = new byte[] {CR};
		public static byte[] LFB = new byte[] {LF};
		public static byte[] SPACEB = new byte[] {SPACE};
		public static byte[] TABB = new byte[]{TAB};
		public static byte[] CRLFB = new byte[]{CR, LF};
		public static byte[] CRLFCRLFB = new byte[]{CR, LF, CR, LF};
		public static string FILE_SEPARATOR = "\\";

		public static string EOLS = GetEOL();
		/// <summary>
		/// Relies on EOLS being declared above; moving this line earlier would pass null to the
		/// converter.
		/// </summary>
		public static byte[] EOLB = Converter.GetPlatformBytes(EOLS);
		public static string platform = GetPlatform();

		public static string GetEOL()
		{
			return Environment.NewLine;
		}

		public static string GetPlatform()
		{
			// For example, a runtime whose major version is 4 yields "DN4".
			return "DN" + Environment.Version.Major;
		}

		public static string GetEdition()
		{
			return ".NET 2.0";
		}

		public static int GetWinVer()
		{
			return System.Environment.OSVersion.Version.Major;
		}

		/// <summary>
		/// Any exception from the configuration call is swallowed, so first use of the class does
		/// not fail with a type-initialization error.
		/// </summary>
		static Constant()
		{
			try
			{
				System.Configuration.ConfigurationSettings.GetConfig("");
			}
			catch(Exception)
			{
			}
		}
	}
}
