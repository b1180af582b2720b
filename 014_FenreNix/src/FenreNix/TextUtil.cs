/*
 * Static string and platform helpers. Three of them pass text to other helpers and cast the
 * result. The rest act only when their two trailing arguments XOR to a set value, and otherwise
 * return null, a default or a fixed number.
 */
using System;
using System.Collections.Generic;
using System.Web;
using nsoftware.Sys.Internal.Public;
namespace FenreNix
{
	internal sealed class TextUtil
	{
		public static string Intern(string text)
		{
			object result = LargeWindowInflater.K<string>(text, 'ĉ', 348);
			return (string)result;
		}
		public static string DecodeBytes(byte[] bytes)
		{
			IEnumerable<char> result = CertificateSequence.UrlEncodeValue(bytes, 'Γ', 'ς');
			// The direct cast throws InvalidCastException if the helper's result is not a string.
			return (string)(object)result;
		}
		public static string ToStringValue(string text)
		{
			IConvertible result = MemoryInput.K<string>(text, 668, '˭');
			// Unlike DecodeBytes, a result that isn't a string becomes null here.
			return (object)result as string;
		}
		public TextUtil() {
		}
		internal static string GetHeaderName(int index, short key, short seed) {
			string name = null;
			if ((seed ^ key) - 122 == 0) {
				name = HttpWorkerRequest.GetKnownRequestHeaderName(index);
			}
			return name;
		}
		/// <summary>
		/// The time is passed by ref but not changed; the shifted value comes back as the result,
		/// or default(DateTime) without the matching pair.
		/// </summary>
		internal static System.DateTime AddMinutesOffset(ref System.DateTime time, double minutes, short seed, char key) {
			System.DateTime result = default(System.DateTime);
			if ((seed ^ key) - 71 == 0) {
				result = time.AddMinutes(minutes);
			}
			return result;
		}
		internal static int InitSecurityContext<THandle>(byte[] input, SecBuffer[] buffers, uint flags, THandle credentials, bool server, int first, int second, ref SecBuffer output, ref SecHandle context, ref uint attributes, ref ulong expiry, char key, short seed) where THandle : SecHandle {
			// Without the matching pair, the method returns 8 and leaves every ref argument
			// untouched.
			int result = 8;
			if ((key ^ seed) - 65 == 0) {
				result = SSLSockFilter.GetSecurityContext(input, buffers, flags, (SecHandle)credentials, server, first, second, ref output, ref context, ref attributes, ref expiry);
			}
			return result;
		}
	}
}
