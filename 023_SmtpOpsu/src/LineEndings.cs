using System;
using System.Configuration;

namespace SmtpOpsu
{
	public class LineEndings
	{
		public static byte[] emptyBytes;

		public static char[] emptyChars;

		public static string emptyString;

		public static string carriageReturn;

		public static string lineFeed;

		public static string colon;

		public static string crlf;

		public static byte[] carriageReturnBytes;

		public static byte[] lineFeedBytes;

		public static byte[] spaceBytes;

		public static byte[] tabBytes;

		public static byte[] crlfBytes;

		public static byte[] crlfCrlfBytes;

		public static string backslash;

		public static string defaultLine;

		public static byte[] defaultLineBytes;

		public static string versionString;

		public static string GetDefaultLine()
		{
			return SmtpException.CreateTempToken('ʕ', 679) as string;
		}

		public static string GetVersionString()
		{
			return "DN" + ProtocolVersion.GetRuntimeVersion(62, 105);
		}

		static LineEndings()
		{
			emptyBytes = new byte[0];
			emptyChars = new char[0];
			emptyString = "";
			carriageReturn = "\r";
			lineFeed = "\n";
			colon = ":";
			crlf = ContentTypeInfo.ConcatStrings<string, string>(carriageReturn, lineFeed, 753, 715);
			carriageReturnBytes = new byte[1]
			{
				13
			};
			lineFeedBytes = new byte[1]
			{
				10
			};
			spaceBytes = new byte[1]
			{
				32
			};
			tabBytes = new byte[1]
			{
				9
			};
			crlfBytes = new byte[2]
			{
				13,
				10
			};
			crlfCrlfBytes = new byte[4]
			{
				13,
				10,
				13,
				10
			};
			backslash = "\\";
			defaultLine = GetDefaultLine();
			defaultLineBytes = Encodings.GetUtf8Bytes(defaultLine);
			versionString = GetVersionString();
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
