/*
 * Shared constants for carriage return, line feed, space, tab and colon in char, byte, string and
 * byte-array form, plus runtime labels computed once when the class is first used. PathNode2
 * inherits from it through NodeBase, so every tree node also carries the four instance fields
 * declared here.
 */
using System;

namespace FenreNix
{

	internal class EnvironmentInfo
	{
		public const string EmptyString = "";
		public const char CarriageReturnChar = '\r';
		public const char LineFeedChar = '\n';
		public const char SpaceChar = ' ';
		public const char TabChar = '\t';
		public const char ColonChar = ':';
		public const byte CarriageReturnByte = 13;
		public const byte LineFeedByte = 10;
		public const byte SpaceByte = 32;
		public const byte TabByte = 9;
		public const byte ColonByte = 58;
		public const string CarriageReturnText = "\r";
		public const string LineFeedText = "\n";
		public const string ColonText = ":";
		public const string NewLineText = "\r\n";
		public const string BackslashText = "\\";
		/// <summary>
		/// These arrays are shared by every user of the class, so writing into one changes it for
		/// all of them.
		/// </summary>
		public static byte[] EmptyBytes = new byte[0];
		public static char[] EmptyChars = new char[0];

		public static byte[] CarriageReturnBytes = new byte[]
		{
			13
		};

		public static byte[] LineFeedBytes = new byte[]
		{
			10
		};

		public static byte[] SpaceBytes = new byte[]
		{
			32
		};

		public static byte[] TabBytes = new byte[]
		{
			9
		};

		public static byte[] CrLfBytes = new byte[]
		{
			13,
			10
		};

		public static byte[] BlankLineBytes = new byte[]
		{
			13,
			10,
			13,
			10
		};

		/// <summary>
		/// Static initializers run in textual order, so FrameworkName must stay above
		/// FrameworkNameBytes, which encodes it; in the other order the encoder would receive null.
		/// </summary>
		public static string FrameworkName = EnvironmentInfo.GetFrameworkName();

		public static byte[] FrameworkNameBytes = PemConverter.EncodeDefault(EnvironmentInfo.FrameworkName);

		public static string ClrVersionText = EnvironmentInfo.GetDotNetVersion();

		internal int currentOffset;

		internal bool isOpen;

		internal string sourceName;

		internal string displayText;

		public static string GetFrameworkName()
		{
			return FileHandle.GetLineSeparator(177, 230);
		}

		public static string GetDotNetVersion()
		{
			return "DN" + DsaPublicKeySpec.j<Version>(SessionCookie.GetRuntimeVersion(299, 278), 10, 75);
		}

		public static string GetClrLabel()
		{
			return ".NET 2.0";
		}

		public static int GetOsMajorVersion()
		{
			return HmacComputer.I<OperatingSystem>(StreamAdapter.t('̖', '͗'), 464, 438).Major;
		}
	}
}
