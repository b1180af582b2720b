/*
 * Builds shared text and byte constants once in the static constructor: empty arrays, CR, LF,
 * colon, CR+LF strings, single-byte and CRLF byte arrays, the platform newline with its encoded
 * bytes, and a runtime version tag. NewLine is always CR+LF, while NewLineText follows
 * Environment.NewLine.
 */
using System;

namespace App.Archiving
{
	internal class TextConstants
	{
		public static byte[] EmptyBytes;

		public static char[] EmptyChars;

		public static string EmptyString;

		public static string CarriageReturn;

		public static string LineFeed;

		public static string Colon;

		public static string NewLine;

		public static byte[] CarriageReturnByte;

		public static byte[] LineFeedByte;

		public static byte[] SpaceByte;

		public static byte[] TabByte;

		public static byte[] CrLfBytes;

		public static byte[] CrLfCrLfBytes;

		public static string Backslash;

		public static string NewLineText;

		public static byte[] NewLineBytes;

		public static string VersionTag;

		public static string GetNewLine()
		{
			string b = Environment.NewLine;
			return b;
		}

		public static string GetVersionTag()
		{
			// Gives "DN" followed by the runtime's major version, for example "DN4" on a 4.x
			// runtime.
			string b = string.Concat(new object[]
			{
                "DN", Environment.Version.Major
			});
			return b;
		}

		static TextConstants()
		{
			EmptyBytes = new byte[0];
			EmptyChars = new char[0];
			EmptyString = "";
			CarriageReturn = '\r'.ToString();
			LineFeed = '\n'.ToString();
			Colon = ':'.ToString();
			NewLine = CarriageReturn + LineFeed;
			byte[] array = new byte[1];
			array[0] = 13;
			CarriageReturnByte = array;
			array = new byte[1];
			array[0] = 10;
			LineFeedByte = array;
			array = new byte[1];
			array[0] = 32;
			SpaceByte = array;
			array = new byte[1];
			array[0] = 9;
			TabByte = array;
			array = new byte[2];
			array[0] = 13;
			array[1] = 10;
			CrLfBytes = array;
			CrLfCrLfBytes = new byte[]
			{
				13,
				10,
				13,
				10
			};
			Backslash = "\\";
			NewLineText = GetNewLine();
			// NewLineBytes is encoded from NewLineText, so the two assignments must stay in this
			// order.
			NewLineBytes = EncodingUtils.mR(NewLineText);
			VersionTag = GetVersionTag();
			// Exceptions from the configuration lookup are swallowed so the static constructor
			// cannot fail on them.
			try
			{
				System.Configuration.ConfigurationSettings.GetConfig("");
			}
			catch (Exception)
			{
			}
		}
	}
}
