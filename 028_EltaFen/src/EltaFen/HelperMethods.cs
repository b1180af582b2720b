/*
 * Internal helpers: a flag that is always false, guarded wrappers over CultureInfo.DateTimeFormat
 * and SystemNTLM.EncryptMessage, and a holder for a settings map and a reader.
 */
namespace EltaFen
{
	internal static class HelperMethods
	{
		public static bool GetDefaultFlag()
		{
			bool b = false;
			return b;
		}

		internal static System.Globalization.DateTimeFormatInfo GetDateTimeFormat<T0>(T0 b, short d, char e) where T0:System.Globalization.CultureInfo
		{
			// Returns null unless e XOR d equals 71.
			if((e^d)-71!=0){return null;}
			return b.DateTimeFormat;
		}

		internal static byte[] EncryptWithHandle<T0>(T0 b, bool d, byte[] e, int f, short i, char j) where T0:nsoftware.Sys.Internal.Public.SecHandle
		{
			// If the same XOR check fails, the input buffer e is returned unchanged.
			if((j^i)-71!=0){return e;}
			return (byte[])nsoftware.Sys.Internal.Public.SystemNTLM.EncryptMessage(b,d,e,f);
		}

		internal sealed class ConnectionState2
		{
			internal PropertyMap<string, string> Settings;
			internal SgmlMarkupReader Session;

			internal ConnectionState2()
			{
			}
		}
	}
}
