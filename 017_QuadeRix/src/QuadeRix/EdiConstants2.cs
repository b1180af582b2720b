/*
 * Holds shared character, string and byte constants for carriage return, line feed, space, tab and
 * colon, along with platform label text built once when the type is first used. The static
 * constructor fills every static field in a fixed order, because some values are built from fields
 * assigned earlier in it. The instance fields are inherited as plain state by derived node types
 * such as EdiNodeBase.
 */
using System;

namespace QuadeRix
{
	internal class EdiConstants2
	{
		public const string EmptyString = "";

		public const char CarriageReturn = '\r';

		public const char LineFeed = '\n';

		public const char Space = ' ';

		public const char Tab = '\t';

		public const char Colon = ':';

		/// <summary>
		/// Each byte constant is the ASCII code of the matching char constant above (13 for '\r',
		/// 10 for '\n', 32 for ' ', 9 for '\t', 58 for ':'), so byte-level and char-level scans
		/// match the same delimiters.
		/// </summary>
		public const byte CarriageReturnByte = 13;

		public const byte LineFeedByte = 10;

		public const byte SpaceByte = 32;

		public const byte TabByte = 9;

		public const byte ColonByte = 58;

		public const string Backslash = "\\";

		public static byte[] EmptyBytes;

		public static char[] EmptyChars;

		public static string CarriageReturnString;

		public static string LineFeedString;

		public static string ColonString;

		public static string NewLine;

		public static byte[] CarriageReturnBytes;

		public static byte[] LineFeedBytes;

		public static byte[] SpaceBytes;

		public static byte[] TabBytes;

		public static byte[] CrLfBytes;

		public static byte[] DoubleNewLineBytes;

		public static string PlatformLabel;

		public static byte[] PlatformBytes;

		public static string DotNetLabel;

		internal int Offset;

		internal byte[] Buffer;

		internal string Text;

		internal bool IsComplete;

		internal int Length;

		internal bool HasValue;

		internal bool IsDirty;

		internal CertificateRecord Reader;

		/// <summary>
		/// The result of HmacSha256.GetErrorText is cast back to string, and that cast throws
		/// InvalidCastException if the helper returns anything that is not a string.
		/// </summary>
		public static string GetLookupText()
		{
			System.IConvertible label = HmacSha256.GetErrorText(55, 54);
			return (string)(object)label;
		}

		public static string GetDotNetLabelText()
		{
			// Prefixes "DN" to the result of FieldInfoEncoder.N applied to the environment version
			// object; the ICloneable typing is only an intermediate, cast straight back to string.
			System.ICloneable label = string.Concat((object)"DN", (object)FieldInfoEncoder.N<System.Version>(CmsDecryptor2.GetEnvironmentVersion(318, 'Ŧ'), 297, 367));
			return (string)(object)label;
		}

		public static string GetFrameworkLabel()
		{
			return ".NET 2.0";
		}

		public static int GetOsMajorVersion()
		{
			// Returns only the Major part of the OperatingSystem version, so minor and build
			// numbers never affect the result.
			int major = SqlFunction.y<System.OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(862, 867), 215, 174).Major;
			return major;
		}

		/// <summary>
		/// Assignment order matters here: NewLine needs the carriage return and line feed strings,
		/// and PlatformBytes needs PlatformLabel, so each is set only after the fields it reads.
		/// </summary>
		static EdiConstants2()
		{
			EmptyBytes = new byte[0];
			EmptyChars = new char[0];
			CarriageReturnString = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)'\r', 348, 337);
			LineFeedString = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)'\n', 210, 223);
			ColonString = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)':', 968, 965);
			NewLine = PathAndCryptoSupport.JoinPaths<string, string>(CarriageReturnString, LineFeedString, 66, 101);
			CarriageReturnBytes = new byte[] { 13 };
			LineFeedBytes = new byte[] { 10 };
			SpaceBytes = new byte[] { 32 };
			TabBytes = new byte[] { 9 };
			CrLfBytes = new byte[] { 13, 10 };
			// Two CR LF pairs back to back, kept as one array so callers can write or match them
			// in a single step.
			DoubleNewLineBytes = new byte[]
			{
				13,
				10,
				13,
				10
			};
			PlatformLabel = GetLookupText();
			// PlatformLabel must already hold text at this point, since its encoded bytes are
			// taken from it here.
			PlatformBytes = EncodingHelper.EncodeDefault(PlatformLabel);
			DotNetLabel = GetDotNetLabelText();
			// Any exception from the configuration read is swallowed so that the static
			// constructor finishes; a throwing static constructor would leave the whole type
			// unusable with TypeInitializationException.
			try
			{
				System.Configuration.ConfigurationSettings.GetConfig("");
			}
			catch (System.Exception)
			{
			}
		}
	}
}
