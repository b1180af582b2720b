/*
 * Turns Windows FILETIME values into formatted local date strings and wraps the related time,
 * memory-copy and last-error calls. Each helper calls kernel32 on NT or coredll on CE and throws
 * SystemException elsewhere. FormatFileTime chains ToLocalFileTime and ToSystemTime, then fills
 * the caller's format string. GetLastErrorMessage reads the current error code and returns its
 * system text.
 */
using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

#pragma warning disable 1591

namespace AS2Connector34y {
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class TimeInterop {
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, EntryPoint = "RtlMoveMemory")]
		static extern unsafe int RtlMoveMemoryNT(byte* dest, byte* source, int size);
		[DllImport("kernel32.dll", EntryPoint = "FileTimeToLocalFileTime")]
		static extern unsafe bool FileTimeToLocalFileTimeNT(MYFILETIME* src, MYFILETIME* dest);
		[DllImport("coredll.dll", EntryPoint = "FileTimeToLocalFileTime")]
		static extern unsafe bool FileTimeToLocalFileTimeCE(MYFILETIME* src, MYFILETIME* dest);
		[DllImport("kernel32.dll", EntryPoint = "FileTimeToSystemTime")]
		static extern unsafe bool FileTimeToSystemTimeNT(MYFILETIME* src, SYSTEMTIME* dest);
		[DllImport("coredll.dll", EntryPoint = "FileTimeToSystemTime")]
		static extern unsafe bool FileTimeToSystemTimeCE(MYFILETIME* src, SYSTEMTIME* dest);
		[DllImport("kernel32.dll", EntryPoint = "GetSystemTime")]
		static extern bool GetSystemTimeNT(ref SYSTEMTIME st);
		[DllImport("coredll.dll", EntryPoint = "GetSystemTime")]
		static extern bool GetSystemTimeCE(ref SYSTEMTIME st);
		[DllImport("kernel32.dll", EntryPoint = "SystemTimeToFileTime")]
		static extern bool SystemTimeToFileTimeNT(ref SYSTEMTIME src, ref MYFILETIME dest);
		[DllImport("coredll.dll", EntryPoint = "SystemTimeToFileTime")]
		static extern bool SystemTimeToFileTimeCE(ref SYSTEMTIME src, ref MYFILETIME dest);
		[DllImport("kernel32.dll", EntryPoint = "GetLastError")]
		static extern int GetLastErrorNT();
		[DllImport("coredll.dll", EntryPoint = "GetLastError")]
		static extern int GetLastErrorCE();
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, EntryPoint = "FormatMessage")]
		static extern int FormatMessageNT(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, ref IntPtr lpBuffer, int nSize, IntPtr ArgumentsPtr);
		[DllImport("coredll.dll", CharSet = CharSet.Auto, EntryPoint = "FormatMessage")]
		static extern int FormatMessageCE(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, ref IntPtr lpBuffer, int nSize, IntPtr ArgumentsPtr);
		/// <summary>
		/// Index 0 is empty so that SYSTEMTIME's one-based wMonth indexes it directly; wMonth 3
		/// gives "Mar".
		/// </summary>
		static private string[] _months = new string[] {"", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};

		/// <summary>
		/// The struct arrives by value, so its address points at a local copy. Format placeholders
		/// are {0} day, {1} month abbreviation, {2} year, {3} hour, {4} minute and {5} second. An
		/// empty string is returned if either conversion fails.
		/// </summary>
		internal static unsafe string FormatFileTime(MYFILETIME higger, string format) {
			SYSTEMTIME st;

			MYFILETIME lower;
			if (!ToLocalFileTime(&higger, &lower))
				return "";
			if (!ToSystemTime(&lower, &st))
				return "";

			return string.Format(format, st.wDay, _months[st.wMonth], st.wYear, st.wHour, st.wMinute, st.wSecond); }
		/// <summary>
		/// On NT the copy goes to RtlMoveMemory and its return value is passed back. On CE the
		/// bytes are copied one at a time from front to back and 0 is returned. Any other platform
		/// throws.
		/// </summary>
		internal static unsafe int CopyMemory(byte* dest, byte* source, int size) {
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return RtlMoveMemoryNT(dest, source, size);

			if (Environment.OSVersion.Platform == PlatformID.WinCE) {
				for (int i = 0; i < size; i++)
					dest[i] = source[i];
				return 0; }

			throw new SystemException(String.Format("RtlMoveMemory not supported on current operating system ({0}).", Environment.OSVersion.ToString())); }
		internal static unsafe bool ToLocalFileTime(MYFILETIME* src, MYFILETIME* dest) {
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return FileTimeToLocalFileTimeNT(src, dest);

			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return FileTimeToLocalFileTimeCE(src, dest);

			throw new SystemException(String.Format("FileTimeToLocalFileTime not supported on current operating system ({0}).", Environment.OSVersion.ToString())); }

		internal static unsafe bool ToSystemTime(MYFILETIME* src, SYSTEMTIME* dest) {
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return FileTimeToSystemTimeNT(src, dest);

			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return FileTimeToSystemTimeCE(src, dest);

			throw new SystemException(String.Format("FileTimeToSystemTime not supported on current operating system ({0}).", Environment.OSVersion.ToString())); }
		/// <summary>
		/// GetSystemTime fills st with the current time in UTC.
		/// </summary>
		internal static bool ReadSystemTime(ref SYSTEMTIME st) {
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return GetSystemTimeNT(ref st);

			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return GetSystemTimeCE(ref st);

			throw new SystemException(String.Format("GetSystemTime not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}
		/// <summary>
		/// Converts a SYSTEMTIME into a MYFILETIME; false means the native conversion rejected the
		/// input.
		/// </summary>
		internal static bool ConvertSystemTimeToFileTime(ref SYSTEMTIME src, ref MYFILETIME dest) {
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return SystemTimeToFileTimeNT(ref src, ref dest);

			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return SystemTimeToFileTimeCE(ref src, ref dest);
		
			throw new SystemException(String.Format("SystemTimeToFileTime not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}
		internal static int GetLastErrorCode() {
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return GetLastErrorNT();
		
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return GetLastErrorCE();
		
			throw new SystemException(String.Format("GetLastError not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}
		/// <summary>
		/// Kept private; only GetLastErrorMessage uses it.
		/// </summary>
		static int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, ref IntPtr lpBuffer, int nSize, IntPtr ArgumentsPtr) {
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return FormatMessageNT(dwFlags, lpSource, dwMessageId, dwLanguageId, ref lpBuffer, nSize, ArgumentsPtr);

			if (Environment.OSVersion.Platform == PlatformID.WinCE) 
				return FormatMessageCE(dwFlags, lpSource, dwMessageId, dwLanguageId, ref lpBuffer, nSize, ArgumentsPtr);
		
			throw new SystemException(String.Format("FormatMessage not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}
		/// <summary>
		/// Trailing line breaks from the system text remain in the result.
		/// </summary>
		static internal string GetLastErrorMessage() { 

			int dwFlags = 0x1300; // FROM_SYSTEM | IGNORE_INSERTS | ALLOCATE_BUFFER
			string buffer = "";
			IntPtr pBuffer = IntPtr.Zero;
			// Looks up the pending error code. If FormatMessage fails, pBuffer stays zero and the
			// method returns an empty string.
			int length = FormatMessage(dwFlags, IntPtr.Zero, GetLastErrorCode(), 0, ref pBuffer, 0, IntPtr.Zero);
			if (pBuffer != IntPtr.Zero) {
				if (length > 0)
					buffer = Marshal.PtrToStringAuto(pBuffer, length);
				// Freed only after PtrToStringAuto has copied the text into a managed string.
				NSSystem.FreeHLocal(ref pBuffer);
			}
			return buffer;
		}
	}
}
#pragma warning restore 1591
