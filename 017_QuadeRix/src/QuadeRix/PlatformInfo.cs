using System;

namespace QuadeRix
{
	/// <summary>
	/// Shared text and byte constants for protocol framing, plus runtime identification strings.
	/// </summary>
	internal class PlatformInfo
	{
		public static string GetRuntimeName()
		{
			return HmacSha256.GetErrorText(759, 758) as string;
		}

		public static string GetDotNetVersion()
		{
			// The prefix is joined to the environment version text. For example, a version of
			// 4.0.30319.42000 would give "DN4.0.30319.42000".
			return "DN" + FieldInfoEncoder.N<Version>(CmsDecryptor2.GetEnvironmentVersion(654, '˖'), 317, 379);
		}

		public static string GetFrameworkName()
		{
			// This is a fixed literal and does not reflect the runtime that is actually running.
			return ".NET 2.0";
		}

		public static int GetOsMajorVersion()
		{
			return SqlFunction.y<OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(348, 353), 517, 636).Major;
		}

		static PlatformInfo()
		{
			PlatformInfo.EmptyBytes = new byte[0];
			PlatformInfo.EmptyChars = new char[0];
			PlatformInfo.Empty = "";
			PlatformInfo.CrString = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", '\r', 532, 537);
			PlatformInfo.LfString = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", '\n', 838, 843);
			PlatformInfo.ColonString = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", ':', 572, 561);
			// Built from the CR and LF strings so that it is always CR then LF and does not depend
			// on Environment.NewLine.
			PlatformInfo.NewLineString = PathAndCryptoSupport.JoinPaths<string, string>(PlatformInfo.CrString, PlatformInfo.LfString, 667, 700);
			PlatformInfo.CrBytes = new byte[]
			{
				13
			};
			PlatformInfo.LfBytes = new byte[]
			{
				10
			};
			PlatformInfo.SpaceBytes = new byte[]
			{
				32
			};
			PlatformInfo.TabBytes = new byte[]
			{
				9
			};
			PlatformInfo.CrLfBytes = new byte[]
			{
				13,
				10
			};
			// CRLF CRLF, the blank line that ends a header block in line-based protocols such as
			// HTTP.
			PlatformInfo.DoubleCrLfBytes = new byte[]
			{
				13,
				10,
				13,
				10
			};
			PlatformInfo.Backslash = "\\";
			// The runtime name is set before its bytes are encoded from it, so the order of these
			// two lines matters.
			PlatformInfo.RuntimeName = PlatformInfo.GetRuntimeName();
			PlatformInfo.RuntimeNameBytes = TextCodec.EncodeDefault(PlatformInfo.RuntimeName);
			PlatformInfo.DotNetVersionString = PlatformInfo.GetDotNetVersion();
			// Any configuration error is swallowed here so that it cannot fail this static
			// constructor and leave the type unusable.
			try
			{
				System.Configuration.ConfigurationSettings.GetConfig(PlatformInfo.Empty);
			}
			catch (Exception)
			{
			}
		}

		public const char CarriageReturn = '\r';

		public const char LineFeed = '\n';

		public const char Space = ' ';

		public const char Tab = '\t';

		public const char Colon = ':';

		public const byte CrByte = 13;

		public const byte LfByte = 10;

		public const byte SpaceByte = 32;

		public const byte TabByte = 9;

		public const byte ColonByte = 58;

		public static byte[] EmptyBytes;

		public static char[] EmptyChars;

		public static string Empty;

		public static string CrString;

		public static string LfString;

		public static string ColonString;

		public static string NewLineString;

		public static byte[] CrBytes;

		public static byte[] LfBytes;

		public static byte[] SpaceBytes;

		public static byte[] TabBytes;

		public static byte[] CrLfBytes;

		public static byte[] DoubleCrLfBytes;

		public static string Backslash;

		public static string RuntimeName;

		public static byte[] RuntimeNameBytes;

		public static string DotNetVersionString;
	}
}
