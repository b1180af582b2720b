/*
 * Holds shared text and byte constants for line endings, spaces, tabs and colons, plus a few
 * helpers that describe the runtime. The static constructor first registers the resolver and then
 * builds the fixed byte arrays. After that it fills NewLineText, NewLineBytes and FrameworkName
 * from the helper methods, so those statics are ready before any member is used.
 */
namespace SyleNia
{
	internal class PlatformInfo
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
		public const string CrLfText = "\r\n";
		public const string BackslashText = "\\";
		/// <summary>
		/// These arrays are filled once by the static constructor and shared, so writing into one
		/// changes it for every user.
		/// </summary>
		public static byte[] EmptyBytes;
		public static char[] EmptyChars;
		public static byte[] CrBytes;
		public static byte[] LfBytes;
		public static byte[] SpaceBytes;
		public static byte[] TabBytes;
		public static byte[] CrLfBytes;
		public static byte[] DoubleCrLfBytes;
		public static string NewLineText;
		public static byte[] NewLineBytes;
		public static string FrameworkName;
		internal int Flags;
		internal string Label;
		public static string GetQuoteText()
		{
			System.IComparable a = SystemInfo.GetHostInfo('"', 1);
			return (a as string);
		}
		public static string GetFrameworkName()
		{
			// Prefixes "DN" to the part that Transcoder.GetMajor returns for the version from
			// DeflateStreamBase.GetRuntimeVersion.
			System.IComparable a = string.Concat((object)"DN", (object)Transcoder.GetMajor<System.Version>(DeflateStreamBase.GetRuntimeVersion(305, 327), 233, '½'));
			return (a as string);
		}
		public static string GetRuntimeName()
		{
			object a = ".NET 2.0";
			return (string)a;
		}
		public static int GetMajorVersion()
		{
			int a = SocketHelper.GetVersion<System.OperatingSystem>(MessageProcessor.GetOperatingSystem(909, 992), 1, 111).Major;
			return a;
		}
		static PlatformInfo()
		{
			AsnResolverElement.RegisterResolver();
			EmptyBytes = new byte[0];
			EmptyChars = new char[0];
			var r1 = new byte[] {13};
			CrBytes = r1;
			byte[] r2 = new byte[] {10};
			LfBytes = r2;
			byte[] r3 = new byte[] {32};
			SpaceBytes = r3;
			byte[] r4 = new byte[] {9};
			TabBytes = r4;
			byte[] r5 = new byte[] {13, 10};
			CrLfBytes = r5;
			byte[] r6 = new byte[] {13, 10, 13, 10};
			DoubleCrLfBytes = r6;
			// NewLineText takes the string from GetQuoteText, and NewLineBytes is its byte form,
			// so the two must be set in this order.
			NewLineText = GetQuoteText();
			NewLineBytes = ByteArrayHelper.ToBytes(NewLineText);
			FrameworkName = GetFrameworkName();
			// Any exception from this call is swallowed, so type initialization does not fail at
			// this point.
			try
			{
				AesDecryptStream2.GetConfigSection<string>("", 'î', 'Ï');
			}
			catch (System.Exception)
			{
			}
		}
	}
}
