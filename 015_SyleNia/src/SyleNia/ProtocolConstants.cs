using System;
using System.Configuration;

namespace SyleNia
{
	internal class ProtocolConstants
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

		/// <summary>
		/// These arrays are shared static instances, so a caller that writes into one changes it
		/// for every other user.
		/// </summary>
		public static byte[] EmptyBytes;

		public static char[] EmptyChars;

		public static string EmptyString;

		public static string CarriageReturnString;

		public static string LineFeedString;

		public static string ColonString;

		public static string NewLine;

		public static byte[] CarriageReturnBytes;

		public static byte[] LineFeedBytes;

		public static byte[] SpaceBytes;

		public static byte[] TabBytes;

		public static byte[] CrLfBytes;

		public static byte[] DoubleCrLfBytes;

		public static string Backslash;

		public static string SettingsKey;

		public static byte[] SettingsKeyBytes;

		public static string DotNetVersionLabel;

		public static string GetSettingsKey()
		{
			return SystemInfo.GetHostInfo('o', 76);
		}

		public static string GetDotNetVersionLabel()
		{
			return string.Concat("DN", Transcoder.FormatValue<Version>(DeflateStreamBase.GetRuntimeVersion(18, 100), 883, '̧'));
		}

		public static string GetFrameworkName()
		{
			return ".NET 2.0";
		}

		public static int GetOsMajorVersion()
		{
			return SocketHelper.GetVersion<OperatingSystem>(MessageProcessor.GetOperatingSystem(428, 449), 682, 708).Major;
		}

		static ProtocolConstants()
		{
			AsnResolverElement.RegisterResolver();
			// Registering the resolver runs first so that every later initializer in this
			// constructor runs with it in place.
			ProtocolConstants.EmptyBytes = new byte[0];
			ProtocolConstants.EmptyChars = new char[0];
			string text = "";
			ProtocolConstants.EmptyString = text;
			// The string fields are built by appending one character to the empty string, so
			// CarriageReturnString is one character long.
			ProtocolConstants.CarriageReturnString = Deflate64Inflater.AppendChar<object, object>(text, '\r', 655, 661);
			ProtocolConstants.LineFeedString = Deflate64Inflater.AppendChar<object, object>(ProtocolConstants.EmptyString, '\n', 176, 170);
			ProtocolConstants.ColonString = Deflate64Inflater.AppendChar<object, object>(ProtocolConstants.EmptyString, ':', 386, 408);
			// NewLine is built from the two fields above and must stay after them, or it would
			// join null values.
			string text2 = DsaKeyBase.JoinStrings<string, string>(ProtocolConstants.CarriageReturnString, ProtocolConstants.LineFeedString, 762, 'ˎ');
			ProtocolConstants.NewLine = text2;
			ProtocolConstants.CarriageReturnBytes = new byte[]
			{
				13
			};
			ProtocolConstants.LineFeedBytes = new byte[]
			{
				10
			};
			ProtocolConstants.SpaceBytes = new byte[]
			{
				32
			};
			ProtocolConstants.TabBytes = new byte[]
			{
				9
			};
			ProtocolConstants.CrLfBytes = new byte[]
			{
				13,
				10
			};
			// DoubleCrLfBytes holds two CR LF pairs, four bytes in all.
			ProtocolConstants.DoubleCrLfBytes = new byte[]
			{
				13,
				10,
				13,
				10
			};
			ProtocolConstants.Backslash = "\\";
			ProtocolConstants.SettingsKey = ProtocolConstants.GetSettingsKey();
			// SettingsKeyBytes encodes SettingsKey, so SettingsKey must be assigned on the line
			// before.
			ProtocolConstants.SettingsKeyBytes = TextCodec.EncodeDefault(ProtocolConstants.SettingsKey);
			ProtocolConstants.DotNetVersionLabel = ProtocolConstants.GetDotNetVersionLabel();
			// Any exception from reading configuration is swallowed, so a missing or malformed
			// config section never stops this type from initializing.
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
