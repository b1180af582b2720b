/*
 * Wraps Windows security-package (SSPI/Schannel) calls and Win32 platform services so callers can
 * send TLS shutdown and alert tokens, query connection state, and read file times, error text and
 * OS version. Each time, clock and error wrapper calls the kernel32 import when the platform check
 * compares equal to PlatformID.Win32NT and the coredll import when it equals PlatformID.WinCE. On
 * any other platform it throws SystemException. The SSPI helpers build a one-buffer SecBufferDesc
 * whose buffer points at stack data and pin it with fixed, so the native call only sees memory
 * that stays valid for the duration of that call.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

using nsoftware.Sys.Internal.Public;

namespace zalvodor {
	internal sealed partial class SecurityBufferHelpers {
		/// <summary>
		/// Asks the security package to shut down the context by applying a control token holding
		/// the 32-bit value 1. The caller's SecBuffer is overwritten and left pointing at a local
		/// that no longer exists after return, so it must not be read afterwards. The native status
		/// code is returned unchanged.
		/// </summary>
		internal static unsafe int ApplyShutdownToken(ref SecBuffer inSecBuf, ref SecHandle inSecHandle) {
			SecBufferDesc sbd = default(SecBufferDesc);
			uint value = 1;
			int num;
			// Pinning is needed because inSecBuf is a ref and may live on the managed heap, while
			// sbd.pBuffers holds its raw address.
			fixed (SecBuffer* ptr = &inSecBuf) {
				// BufferType 2 is SECBUFFER_TOKEN, and cbBuffer 4 matches the size of the uint
				// being pointed at.
				inSecBuf.pvBuffer = (byte*)(&value);
				inSecBuf.BufferType = 2u;
				inSecBuf.cbBuffer = 4;
				sbd.cBuffers = 1u;
				sbd.pBuffers = ptr;
				sbd.ulVersion = 0u;
				// The call has to happen inside the fixed block, since both the pinned buffer and
				// the local value must stay in place while the native side reads them.
				num = WinSSL.ApplyControlToken(inSecHandle, ref sbd);
			}
			return num;
		}
		/// <summary>
		/// Builds an Schannel alert token and applies it to newCredentialHandle, then runs one more
		/// Accept or Initialize step so the package can produce the alert. The same descriptor that
		/// carried the token is passed as the output buffer. Any negative status from
		/// ApplyControlToken is returned at once and skips the second step.
		/// </summary>
		internal static unsafe int SendTlsAlert(ref SecBuffer outSecBuff, SecHandle inSecHandle, SecHandle newCredentialHandle, uint capFlags, bool isServer, bool isAlert, uint alertT) {
			SecBufferDesc secBufferDesc = default(SecBufferDesc);
			fixed (SecBuffer* ptr = &outSecBuff) {
				SCHANNEL_ALERT_TOKEN alertToken = default(SCHANNEL_ALERT_TOKEN);
				alertToken.dwTokenType = 2u;
				// The alert type is 2 when isAlert is true and 1 otherwise. alertT carries the TLS
				// alert number as given.
				alertToken.dwAlertType = (isAlert ? 2u : 1u);
				alertToken.dwAlertNumber = alertT;
				outSecBuff.pvBuffer = (byte*)(&alertToken);
				outSecBuff.BufferType = 2u;
				outSecBuff.cbBuffer = sizeof(SCHANNEL_ALERT_TOKEN);
				secBufferDesc.cBuffers = 1u;
				secBufferDesc.pBuffers = ptr;
				secBufferDesc.ulVersion = 0u;
				int num = WinSSL.ApplyControlToken(newCredentialHandle, ref secBufferDesc);
				if (num < 0) {
					return num;
				}
				uint num2 = 0u;
				ulong num3 = 0uL;
				// num2 and num3 only receive the context attributes and expiry and are discarded.
				// The 16 passed here is the data-representation argument of both SSPI calls.
				if (isServer) {
					num = SecurityBase.AcceptSecurityContext(inSecHandle, newCredentialHandle, null, capFlags, 16u, null, &secBufferDesc, ref num2, ref num3);
				} else {
					num = SecurityBase.InitializeSecurityContext(inSecHandle, newCredentialHandle, null, capFlags, 0u, 16u, null, 0u, null, &secBufferDesc, ref num2, ref num3);
				}
				return num;
			}
		}
		/// <summary>
		/// Hands the buffer's raw pvBuffer address to ContextRegistry.PointerToHandle and returns
		/// whatever handle that produces.
		/// </summary>
		internal static unsafe IntPtr GetBufferPointer(SecBuffer referenceSecBuffer) {
			return ContextRegistry.PointerToHandle(referenceSecBuffer.pvBuffer, 'Ƕ', 405);
		}
		/// <summary>
		/// Releases pvBuffer through FreeContextBuffer, so it should only be used on buffers the
		/// security package allocated. Calling it twice on the same buffer would free the same
		/// memory twice.
		/// </summary>
		internal static unsafe void FreeBuffer(SecBuffer extraSecBuffer) {
			SecurityBase.FreeContextBuffer(extraSecBuffer.pvBuffer);
		}
		/// <summary>
		/// Queries attribute 90 directly into the caller's struct. The struct is pinned so the
		/// native side writes straight into it.
		/// </summary>
		internal static unsafe int QueryConnectionInfo(SecHandle inSecHandle, ref SecPkgContext_ConnectionInfo ci) {
			int result;
			fixed (SecPkgContext_ConnectionInfo* ptr = &ci) {
				result = SecurityBase.QueryContextAttributes(inSecHandle, 90u, ptr);
			}
			return result;
		}
		/// <summary>
		/// Queries attribute 4, whose result fills SecPkgContext_StreamSizes, into the pinned
		/// caller struct and returns the status.
		/// </summary>
		internal static unsafe int QueryStreamSizes(SecHandle inSecHandle, ref SecPkgContext_StreamSizes ss) {
			int result;
			fixed (SecPkgContext_StreamSizes* ptr = &ss) {
				result = SecurityBase.QueryContextAttributes(inSecHandle, 4u, ptr);
			}
			return result;
		}
		internal static unsafe int QueryRemoteCertificate(SecHandle inSecHandle, ref IntPtr sCertContext) {
			// The incoming handle is turned into a pointer, and its address is passed so the query
			// can overwrite it with the remote certificate context.
			CERT_CONTEXT* ptr = (CERT_CONTEXT*)(KEYBLOB.r(sCertContext, 839, 'ͯ').ToPointer());
			// sCertContext is rewritten from ptr whatever num is, so on failure it holds whatever
			// pointer value remains.
			int num = SecurityBase.QueryContextAttributes(inSecHandle, 83u, &ptr);
			sCertContext = ContextRegistry.PointerToHandle(ptr, '̱', 850);
			return num;
		}
		/// <summary>
		/// Both arguments are cast to string, so passing a non-string reference type throws
		/// InvalidCastException. The key parameters are not used.
		/// </summary>
		internal static string JoinStrings<T0, T1>(T1 first, T0 second, short key1, int key2) where T0 : class where T1 : class {
			return string.Concat((string)(object)first, (string)(object)second);
		}
		/// <summary>
		/// Ignores both arguments and returns the pointer size: 8 in a 64-bit process, 4 in a
		/// 32-bit one.
		/// </summary>
		internal static int ResolveSlotIndex(char key1, int key2) {
			return IntPtr.Size;
		}
		/// <summary>
		/// Writes value at address plus offset bytes. The key parameters have no effect.
		/// </summary>
		internal static void WriteShortAt(IntPtr address, int offset, short value, short key1, int key2) {
			Marshal.WriteInt16(address, offset, value);
		}
		/// <summary>
		/// Plain conversion. For example, 1.5 becomes 00:00:01.5. The key parameters are ignored.
		/// </summary>
		internal static TimeSpan SecondsToTimeSpan(double seconds, short key1, int key2) {
			return TimeSpan.FromSeconds(seconds);
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class Win32Platform {
		/// <summary>
		/// Field order and sizes follow the extended OS version layout read by GetVersionEx.
		/// StructSize must be set before the call.
		/// </summary>
		internal struct OsVersionInfo {
			public int StructSize;

			public int MajorVersion;

			public int MinorVersion;

			public int BuildNumber;

			public int PlatformId;

			/// <summary>
			/// Marshalled inline as a fixed 128-character field, so the struct keeps a fixed size.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string ServicePackText;

			public short ServicePackMajor;

			public short ServicePackMinor;

			public short SuiteMask;

			public byte ProductType;

			public byte Reserved;
		}

		[UnmanagedFunctionPointer(CallingConvention.Winapi)]
		private delegate int RtlGetVersionDelegate(ref OsVersionInfoWide info);

		/// <summary>
		/// Receives the output of the RtlGetVersion entry point called through
		/// RtlGetVersionDelegate. Only MajorVersion and MinorVersion are read.
		/// </summary>
		internal struct OsVersionInfoWide {
			public int InfoSize;

			public int MajorVersion;

			public int MinorVersion;

			public int BuildNumber;

			public int PlatformId;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string CharTableHolder;
		}

		private const string Kernel32 = "kernel32.dll";

		private const string CoreDll = "coredll.dll";

		private const int FormatMessageAllocateBuffer = 256;

		private const int FormatMessageIgnoreInserts = 512;

		private const int FormatMessageFromString = 1024;

		private const int FormatMessageFromHModule = 2048;

		private const int FormatMessageFromSystem = 4096;

		private const int FormatMessageArgumentArray = 8192;

		private const int FormatMessageMaxWidthMask = 255;

		internal const byte ValueOne = 1;

		internal const byte ValueTwo = 2;

		internal const byte ValueThree = 3;

		/// <summary>
		/// Filled by the static constructor. Index 0 is empty so a SYSTEMTIME month (1 to 12) can
		/// index it directly.
		/// </summary>
		private static string[] MonthNames;

		[DllImport("kernel32.dll")]
		public static extern IntPtr LoadLibrary(string libraryName);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetProcAddress(IntPtr module, string procName);

		[DllImport("kernel32.dll")]
		public static extern bool FreeLibrary(IntPtr module);

		[DllImport("kernel32.dll")]
		private static extern unsafe int RtlMoveMemory(byte* destination, byte* source, int length);

		[DllImport("kernel32.dll")]
		private static extern unsafe bool FileTimeToLocalFileTime(MYFILETIME* fileTime, MYFILETIME* localFileTime);

		[DllImport("coredll.dll", EntryPoint = "FileTimeToLocalFileTime")]
		private static extern unsafe bool FileTimeToLocalFileTimeCe(MYFILETIME* fileTime, MYFILETIME* localFileTime);

		[DllImport("kernel32.dll")]
		private static extern unsafe bool FileTimeToSystemTime(MYFILETIME* fileTime, SYSTEMTIME* systemTime);

		[DllImport("coredll.dll", EntryPoint = "FileTimeToSystemTime")]
		private static extern unsafe bool FileTimeToSystemTimeCe(MYFILETIME* fileTime, SYSTEMTIME* systemTime);

		[DllImport("kernel32.dll")]
		private static extern bool GetSystemTime(ref SYSTEMTIME systemTime);

		[DllImport("coredll.dll", EntryPoint = "GetSystemTime")]
		private static extern bool GetSystemTimeCe(ref SYSTEMTIME systemTime);

		[DllImport("kernel32.dll")]
		private static extern bool SystemTimeToFileTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime);

		[DllImport("coredll.dll", EntryPoint = "SystemTimeToFileTime")]
		private static extern bool SystemTimeToFileTimeCe(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime);

		[DllImport("kernel32.dll")]
		private static extern int GetLastError();

		[DllImport("coredll.dll", EntryPoint = "GetLastError")]
		private static extern int GetLastErrorCe();

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern int FormatMessage(int flags, IntPtr source, int messageId, int languageId, ref IntPtr buffer, int size, IntPtr arguments);

		[DllImport("coredll.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
		private static extern int FormatMessageCe(int flags, IntPtr source, int messageId, int languageId, ref IntPtr buffer, int size, IntPtr arguments);

		[DllImport("kernel32.dll")]
		internal static extern bool GetVersionEx(ref OsVersionInfo versionInfo);

		[DllImport("kernel32.dll")]
		private static extern bool IsWow64Process([In] IntPtr process, out bool isWow64);

		/// <summary>
		/// Converts a UTC file time to local time, then to calendar fields, and formats them. It
		/// returns an empty string if either conversion fails.
		/// </summary>
		internal static unsafe string FormatFileTime(MYFILETIME fileTime, string format) {
			SYSTEMTIME systemTime;
			MYFILETIME localFileTime;
			if (!FileTimeToLocalTime(&fileTime, &localFileTime)) {
				return "";
			}
			if (!ConvertFileTimeToSystemTime(&localFileTime, &systemTime)) {
				return "";
			}
			// The format arguments are passed in the order day, month abbreviation, year, hour,
			// minute, second. For example, wMonth 3 selects "Mar".
			return CSystemCrypto.FormatText<string>(format, new object[] { systemTime.wDay, MonthNames[systemTime.wMonth], systemTime.wYear, systemTime.wHour, systemTime.wMinute, systemTime.wSecond }, 758, 734);
		}

		/// <summary>
		/// Copies length bytes from source to destination. It returns 0 on the WinCE path and
		/// throws on unsupported platforms.
		/// </summary>
		internal static unsafe int CopyMemory(byte* destination, byte* source, int length) {
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(389, 'Ǜ'), 'I', 43) == PlatformID.Win32NT) {
				return RtlMoveMemory(destination, source, length);
			}
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(68, '\u001A'), '\u001C', 126) == PlatformID.WinCE) {
				// Forward byte-by-byte copy. A length of zero or less copies nothing.
				for (int m = 0; m < length; m++) {
					destination[m] = source[m];
				}
				return 0;
			}
			throw new SystemException(string.Format("RtlMoveMemory not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}

		/// <summary>
		/// Same platform dispatch as CopyMemory. The Win32 result is passed through, and false
		/// means the conversion failed.
		/// </summary>
		internal static unsafe bool FileTimeToLocalTime(MYFILETIME* fileTime, MYFILETIME* localFileTime) {
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(272, 'Ŏ'), 'ΐ', 1010) == PlatformID.Win32NT) {
				return FileTimeToLocalFileTime(fileTime, localFileTime);
			}
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(636, 'Ȣ'), '˲', 656) == PlatformID.WinCE) {
				return FileTimeToLocalFileTimeCe(fileTime, localFileTime);
			}
			throw new SystemException(string.Format("FileTimeToLocalFileTime not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}

		internal static unsafe bool ConvertFileTimeToSystemTime(MYFILETIME* fileTime, SYSTEMTIME* systemTime) {
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(518, 'ɘ'), 'I', 43) == PlatformID.Win32NT) {
				return FileTimeToSystemTime(fileTime, systemTime);
			}
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(390, 'ǘ'), 'ƞ', 508) == PlatformID.WinCE) {
				return FileTimeToSystemTimeCe(fileTime, systemTime);
			}
			throw new SystemException(string.Format("FileTimeToSystemTime not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}

		/// <summary>
		/// Fills systemTime with the current UTC time from the platform-specific import.
		/// </summary>
		internal static bool GetSystemTimeSafe(ref SYSTEMTIME systemTime) {
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(74, '\u0014'), ',', 78) == PlatformID.Win32NT) {
				return GetSystemTime(ref systemTime);
			}
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(775, '͙'), 'Ŏ', 300) == PlatformID.WinCE) {
				return GetSystemTimeCe(ref systemTime);
			}
			throw new SystemException(string.Format("GetSystemTime not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}

		internal static bool ConvertSystemTimeToFileTime(ref SYSTEMTIME systemTime, ref MYFILETIME fileTime) {
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(173, 'ó'), '<', 94) == PlatformID.Win32NT) {
				return SystemTimeToFileTime(ref systemTime, ref fileTime);
			}
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(854, '̈'), '\u000F', 109) == PlatformID.WinCE) {
				return SystemTimeToFileTimeCe(ref systemTime, ref fileTime);
			}
			throw new SystemException(string.Format("SystemTimeToFileTime not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}

		internal static int GetLastErrorCode() {
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(506, 'Ƥ'), '̑', 883) == PlatformID.Win32NT) {
				return GetLastError();
			}
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(295, 'Ź'), '˲', 656) == PlatformID.WinCE) {
				return GetLastErrorCe();
			}
			throw new SystemException(string.Format("GetLastError not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}

		private static int CallFormatMessage(int flags, IntPtr source, int messageId, int languageId, ref IntPtr buffer, int size, IntPtr arguments) {
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(509, 'ƣ'), '˜', 702) == PlatformID.Win32NT) {
				return FormatMessage(flags, source, messageId, languageId, ref buffer, size, arguments);
			}
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(752, 'ʮ'), '\u0013', 113) == PlatformID.WinCE) {
				return FormatMessageCe(flags, source, messageId, languageId, ref buffer, size, arguments);
			}
			throw new SystemException(string.Format("FormatMessage not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}

		/// <summary>
		/// Turns the last Win32 error code into system message text. It returns an empty string if
		/// FormatMessage produced no buffer or no characters.
		/// </summary>
		internal static string GetLastErrorMessage() {
			// 4864 is FormatMessageFromSystem (4096) plus FormatMessageIgnoreInserts (512) plus
			// FormatMessageAllocateBuffer (256), so the system allocates the buffer and size 0 is
			// allowed.
			int num = 4864;
			string s = "";
			IntPtr buffer = IntPtr.Zero;
			int errorCode = GetLastErrorCode();
			// The returned length is a character count. It is used only when positive to read that
			// many characters from the allocated buffer.
			int length = CallFormatMessage(num, IntPtr.Zero, errorCode, 0, ref buffer, 0, IntPtr.Zero);
			if (buffer != IntPtr.Zero) {
				if (length > 0) {
					s = Marshal.PtrToStringAuto(buffer, length);
				}
				// The system-allocated buffer is handed to NativeMethods.FreeLocalMemory even when
				// length was zero.
				NativeMethods.FreeLocalMemory(ref buffer);
			}
			return s;
		}

		/// <summary>
		/// Only the Win32NT branch returns a value. Other platforms throw.
		/// </summary>
		internal static bool IsWorkstation() {
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(304, 'Ů'), 'Ů', 268) == PlatformID.Win32NT) {
				OsVersionInfo versionInfo = default(OsVersionInfo);
				versionInfo.StructSize = SecurityBase.p(typeof(OsVersionInfo), 680, 705);
				if (GetVersionEx(ref versionInfo)) {
					// The result is true when ProductType is anything other than 1, and also true
					// when GetVersionEx fails.
					return versionInfo.ProductType != 1;
				}
				return true;
			}
			throw new SystemException(string.Format("FormatMessage not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}

		/// <summary>
		/// Packs the OS version as major in the high 16 bits and minor in the low 16 bits. It first
		/// tries RtlGetVersion and falls back to GetVersionEx. Any exception from the first attempt
		/// is swallowed.
		/// </summary>
		internal static int GetWindowsVersion() {
			if (CICMPDLL.e(IpHelperNative.GetOperatingSystem(650, '˔'), '͵', 791) == PlatformID.Win32NT) {
				try {
					IntPtr moduleHandle = LoadLibrary("");
					if (SystemNTLM.CompareHandles(moduleHandle, IntPtr.Zero, 'T', 42)) {
						IntPtr procAddress = GetProcAddress(moduleHandle, "RtlGetVersion");
						if (SystemNTLM.CompareHandles(procAddress, IntPtr.Zero, 'Ŗ', 296)) {
							RtlGetVersionDelegate rtlGetVersion = (RtlGetVersionDelegate)ArrayLengthHelper.CreateDelegate(procAddress, typeof(RtlGetVersionDelegate), 'X', 11);
							OsVersionInfoWide wideInfo = default(OsVersionInfoWide);
							if (rtlGetVersion != null && rtlGetVersion(ref wideInfo) == 0) {
								// Example: version 6.1 gives (6 << 16) | 1 = 393217, and 10.0
								// gives 655360.
								return wideInfo.MajorVersion << 16 | (wideInfo.MinorVersion & 0xFFFF);
							}
						}
						FreeLibrary(moduleHandle);
					}
				} catch (Exception) {
				}
				// This fallback runs when the library, procedure or delegate path fails or
				// RtlGetVersion returns non-zero. If GetVersionEx also fails, a SystemException is
				// thrown.
				OsVersionInfo versionInfo = default(OsVersionInfo);
				versionInfo.StructSize = SecurityBase.p(typeof(OsVersionInfo), 32, 73);
				if (GetVersionEx(ref versionInfo)) {
					return versionInfo.MajorVersion << 16 | (versionInfo.MinorVersion & 0xFFFF);
				}
				throw new SystemException("Failed to get Win32NT version (" + Environment.OSVersion.ToString() + ")");
			}
			throw new SystemException(string.Format("FormatMessage not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}

		/// <summary>
		/// Returns true immediately when the pointer size is 8. Otherwise it asks IsWow64Process,
		/// but only when the version checks pass. It returns false in every remaining case.
		/// </summary>
		internal static bool IsProcessWow64() {
			if (SecurityBufferHelpers.ResolveSlotIndex('ĩ', 374) == 8) {
				return true;
			}
			// The process query runs only when the first two checks give 5 and at least 1, or the
			// first gives at least 6.
			if ((NSSystem.I(SecurityBase.s<OperatingSystem>(IpHelperNative.GetOperatingSystem(438, 'Ǩ'), 270, 'Š'), 632, 572) == 5 && CryptBlobHolder.w(SecurityBase.s<OperatingSystem>(IpHelperNative.GetOperatingSystem(389, 'Ǜ'), 197, '«'), 887, 772) >= 1) || NSSystem.I(SecurityBase.s<OperatingSystem>(IpHelperNative.GetOperatingSystem(271, 'ő'), 713, 'ʧ'), 660, 720) >= 6) {
				object obj = NSSystem.FindCurrentProcess('Ύ', 960);
				try {
					if (IsWow64Process(((Process)obj).Handle, out var isWow64))
						return isWow64;
				}
				finally {
					// The Process object is disposed even if IsWow64Process throws. If that call
					// returns false, execution falls through and the method returns false.
					if (obj != null)
						((IDisposable)(Process)obj).Dispose();
				}
			}
			return false;
		}

		/// <summary>
		/// Builds the month abbreviation table used by FormatFileTime, with entry 0 left empty to
		/// match the 1-based month numbers.
		/// </summary>
		static Win32Platform() {
			string[] array = new string[13];
			array[0] = "";
			array[1] = "Jan";
			array[2] = "Feb";
			array[3] = "Mar";
			array[4] = "Apr";
			array[5] = "May";
			array[6] = "Jun";
			array[7] = "Jul";
			array[8] = "Aug";
			array[9] = "Sep";
			array[10] = "Oct";
			array[11] = "Nov";
			array[12] = "Dec";
			MonthNames = array;
		}
	}
}
