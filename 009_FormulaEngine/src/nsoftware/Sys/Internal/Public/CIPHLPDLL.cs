/*
 * Wraps the ICMP echo functions behind the same platform check as CICMPDLL. Here the NT and CE
 * imports both bind to iphlpapi, so the two supported branches make the same native call and the
 * check only decides whether to throw SystemException. Two small helpers sit beside them: one adds
 * seconds to a date, and one formats three arguments into a string.
 */
using System;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class CIPHLPDLL {
		/// <summary>
		/// DateTime is immutable, so date is only read even though it is passed by ref. The result
		/// is a new value; 90 seconds gives a time one minute thirty seconds later. The char
		/// parameters are not read.
		/// </summary>
		internal static DateTime AddSecondsToDate(ref DateTime date, double seconds, char unused1, char unused2) {
			return date.AddSeconds(seconds);
		}
		/// <summary>
		/// format is converted with as, so a non-string argument becomes null and string.Format
		/// throws ArgumentNullException. Otherwise placeholders {0} to {2} take arg0 to arg2.
		/// </summary>
		internal static string FormatString<T0, T1, T2, T3>(T0 format, T1 arg0, T2 arg1, T3 arg2, char unused1, char unused2) where T0 : class {
			return string.Format(format as string, arg0, arg1, arg2);
		}
		private const string IPHLPAPI = "iphlpapi";

		/// <summary>
		/// Both suffixes resolve to the same iphlpapi export, so IcmpCreateFileNT and
		/// IcmpCreateFileCE behave the same.
		/// </summary>
		[DllImport("iphlpapi", EntryPoint="IcmpCreateFile")]
		public static extern IntPtr IcmpCreateFileNT();
		[DllImport("iphlpapi", EntryPoint="IcmpCreateFile")]
		public static extern IntPtr IcmpCreateFileCE();
		[DllImport("iphlpapi", EntryPoint="IcmpCloseHandle")]
		public static extern bool IcmpCloseHandleNT(IntPtr handle);
		[DllImport("iphlpapi", EntryPoint="IcmpCloseHandle")]
		public static extern bool IcmpCloseHandleCE(IntPtr handle);
		[DllImport("iphlpapi", EntryPoint="IcmpSendEcho")]
		public static extern int IcmpSendEchoNT(IntPtr handle, int destAddress, byte[] requestData, short requestSize, ref ip_option_information options, IntPtr replyBuffer, int replySize, int timeout);
		[DllImport("iphlpapi", EntryPoint="IcmpSendEcho")]
		public static extern int IcmpSendEchoCE(IntPtr handle, int destAddress, byte[] requestData, short requestSize, ref ip_option_information options, IntPtr replyBuffer, int replySize, int timeout);

		public static IntPtr IcmpCreateFile() {
			string message;
			IntPtr result;
			switch (Environment.OSVersion.Platform) {
			case PlatformID.Win32NT:
				result = IcmpCreateFileNT();
				break;
			case PlatformID.WinCE:
				result = IcmpCreateFileCE();
				break;
			default:
				message = string.Format("IcmpCreateFile not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(message);
			}
			return result;
		}

		/// <summary>
		/// Closing goes through the same platform check, so it also throws on an unsupported
		/// platform instead of releasing the handle.
		/// </summary>
		public static bool IcmpCloseHandle(IntPtr handle) {
			string message;
			bool result;
			switch (Environment.OSVersion.Platform) {
			case PlatformID.Win32NT:
				result = IcmpCloseHandleNT(handle);
				break;
			case PlatformID.WinCE:
				result = IcmpCloseHandleCE(handle);
				break;
			default:
				message = string.Format("IcmpCloseHandle not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(message);
			}
			return result;
		}

		public static int IcmpSendEcho(IntPtr handle, int destAddress, byte[] requestData, short requestSize, ref ip_option_information options, IntPtr replyBuffer, int replySize, int timeout) {
			string message;
			int result;
			switch (Environment.OSVersion.Platform) {
			case PlatformID.Win32NT:
				result = IcmpSendEchoNT(handle, destAddress, requestData, requestSize, ref options, replyBuffer, replySize, timeout);
				break;
			case PlatformID.WinCE:
				result = IcmpSendEchoCE(handle, destAddress, requestData, requestSize, ref options, replyBuffer, replySize, timeout);
				break;
			default:
				message = string.Format("IcmpSendEcho not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(message);
			}
			return result;
		}
	}
}
