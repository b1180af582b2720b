/*
 * Reaches the ICMP echo functions through the library that fits the running platform: icmp on
 * Win32NT and iphlpapi on WinCE. Each public wrapper reads Environment.OSVersion.Platform on every
 * call and forwards its arguments unchanged to the matching import. On any other platform it
 * throws SystemException naming the operating system. A handle from IcmpCreateFile is released
 * with IcmpCloseHandle through the same dispatch.
 */
using System;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public {
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class CICMPDLL {
		/// <summary>
		/// Casts system to OperatingSystem through object, so any other argument type throws
		/// InvalidCastException. The two trailing parameters are not read.
		/// </summary>
		internal static PlatformID e<T0>(T0 system, char unused1, int unused2) {
			return ((OperatingSystem) (object) system).Platform;
		}
		/// <summary>
		/// Appends value at the end of builder whatever position is, and ignores both char
		/// parameters.
		/// </summary>
		internal static void M(System.Text.StringBuilder builder, int position, string value, char unused1, char unused2) {
			builder.Append(value);
		}
		private const string ICMPDLL_NT = "icmp";
		private const string IPHLPAPI_CE = "iphlpapi";

		/// <summary>
		/// Each function is declared once per library under an NT or CE suffix. A library is loaded
		/// only on the first call through its declaration, so the CE imports are never resolved on
		/// NT.
		/// </summary>
		[DllImport("icmp", EntryPoint="IcmpCreateFile")]
		public static extern IntPtr IcmpCreateFileNT();
		[DllImport("iphlpapi", EntryPoint="IcmpCreateFile")]
		public static extern IntPtr IcmpCreateFileCE();
		[DllImport("icmp", EntryPoint="IcmpCloseHandle")]
		public static extern bool IcmpCloseHandleNT(IntPtr handle);
		[DllImport("iphlpapi", EntryPoint="IcmpCloseHandle")]
		public static extern bool IcmpCloseHandleCE(IntPtr handle);
		[DllImport("icmp", EntryPoint="IcmpSendEcho")]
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

		/// <summary>
		/// options is passed by ref, so any change the native call makes to it is visible to the
		/// caller afterwards. The native return value is passed back unchanged.
		/// </summary>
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
