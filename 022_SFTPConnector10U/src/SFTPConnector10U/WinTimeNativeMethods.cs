/*
 * Wraps Win32 and Windows CE time, memory-copy and error-text calls, choosing the kernel32 or
 * coredll entry point from Environment.OSVersion.Platform and throwing SystemException elsewhere.
 * FormatFileTime chains ConvertFileTimeToLocal and ConvertFileTimeToSystemTime. It then passes the
 * resulting fields, plus a month abbreviation from the monthNames table, into a format string
 * supplied by the caller. GetLastErrorMessage fetches the system text for the current last error
 * and frees the system-allocated buffer through WinNativeMethods.FreeHLocal, so it depends on that
 * class.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace SFTPConnector10U
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class WinTimeNativeMethods
	{
		// Native method(s)
		[DllImport("kernel32.dll")]
		unsafe private static extern int RtlMoveMemory(byte* p1, byte* p2, int p3);
		/// <summary>
		/// RtlMoveMemory has no coredll declaration; CopyMemory copies by hand on Windows CE
		/// instead.
		/// </summary>
		[DllImport("kernel32.dll")]
		unsafe private static extern bool FileTimeToLocalFileTime(nsoftware.Sys.Internal.Public.MYFILETIME* p1, nsoftware.Sys.Internal.Public.MYFILETIME* p2);
		[DllImport("coredll.dll", EntryPoint = "FileTimeToLocalFileTime")]
		unsafe private static extern bool FileTimeToLocalFileTimeCE(nsoftware.Sys.Internal.Public.MYFILETIME* p1, nsoftware.Sys.Internal.Public.MYFILETIME* p2);
		[DllImport("kernel32.dll")]
		unsafe private static extern bool FileTimeToSystemTime(nsoftware.Sys.Internal.Public.MYFILETIME* p1, nsoftware.Sys.Internal.Public.SYSTEMTIME* p2);
		[DllImport("coredll.dll", EntryPoint = "FileTimeToSystemTime")]
		unsafe private static extern bool FileTimeToSystemTimeCE(nsoftware.Sys.Internal.Public.MYFILETIME* p1, nsoftware.Sys.Internal.Public.SYSTEMTIME* p2);
		[DllImport("kernel32.dll")]
		private static extern bool GetSystemTime(ref nsoftware.Sys.Internal.Public.SYSTEMTIME p1);
		[DllImport("coredll.dll", EntryPoint = "GetSystemTime")]
		private static extern bool GetSystemTimeCE(ref nsoftware.Sys.Internal.Public.SYSTEMTIME p1);
		[DllImport("kernel32.dll")]
		private static extern bool SystemTimeToFileTime(ref nsoftware.Sys.Internal.Public.SYSTEMTIME p1, ref nsoftware.Sys.Internal.Public.MYFILETIME p2);
		[DllImport("coredll.dll", EntryPoint = "SystemTimeToFileTime")]
		private static extern bool SystemTimeToFileTimeCE(ref nsoftware.Sys.Internal.Public.SYSTEMTIME p1, ref nsoftware.Sys.Internal.Public.MYFILETIME p2);
		[DllImport("kernel32.dll")]
		private static extern int GetLastError();
		[DllImport("coredll.dll", EntryPoint = "GetLastError")]
		private static extern int GetLastErrorCE();
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern int FormatMessage(int p1, IntPtr p2, int p3, int p4, ref IntPtr p5, int p6, IntPtr p7);
		[DllImport("coredll.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
		private static extern int FormatMessageCE(int p1, IntPtr p2, int p3, int p4, ref IntPtr p5, int p6, IntPtr p7);

		// END Native method(s)

		private static string[] monthNames;

		// Static constructor
		static WinTimeNativeMethods()
		{
			// Index 0 is empty so that SYSTEMTIME.wMonth values 1 to 12 select their abbreviation
			// directly; for example, wMonth 3 gives "Mar".
			monthNames = new string[] {"", "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"};
		}
		// END Static constructor

		internal static unsafe string FormatFileTime(nsoftware.Sys.Internal.Public.MYFILETIME fileTime, string formatString)
		{
			// formatString receives {0} day, {1} month abbreviation, {2} year, {3} hour, {4}
			// minute and {5} second. The time is converted to local time before being split into
			// fields, so the fields show local time.
			nsoftware.Sys.Internal.Public.SYSTEMTIME st;
			nsoftware.Sys.Internal.Public.MYFILETIME lft;
			// A failure in either native conversion returns an empty string instead of throwing.
			if (WinTimeNativeMethods.ConvertFileTimeToLocal(&fileTime, &lft) == false)
				return "";
			if (WinTimeNativeMethods.ConvertFileTimeToSystemTime(&lft, &st) == false)
				return "";
			return String.Format(formatString, st.wDay, WinTimeNativeMethods.monthNames[st.wMonth], st.wYear, st.wHour, st.wMinute, st.wSecond);
		}

		/// <summary>
		/// On Win32NT this returns RtlMoveMemory's result. On Windows CE it copies iCount bytes
		/// forward one at a time and returns 0, so an iCount of zero or less copies nothing there.
		/// </summary>
		internal static unsafe int CopyMemory(byte* pDest, byte* pSrc, int iCount)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return WinTimeNativeMethods.RtlMoveMemory(pDest, pSrc, iCount);
			}
			else if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				for (int i = 0; i < iCount; i++)
					pDest[i] = pSrc[i];
				return 0;
			}
			else
			{
				string mess = String.Format("RtlMoveMemory not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		/// <summary>
		/// Takes raw pointers; FormatFileTime passes the addresses of its stack locals, which is
		/// why both methods are unsafe.
		/// </summary>
		internal static unsafe bool ConvertFileTimeToLocal(nsoftware.Sys.Internal.Public.MYFILETIME *lpFileTime, nsoftware.Sys.Internal.Public.MYFILETIME *lpLocalFileTime)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return WinTimeNativeMethods.FileTimeToLocalFileTime(lpFileTime, lpLocalFileTime);
			}
			else if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return WinTimeNativeMethods.FileTimeToLocalFileTimeCE(lpFileTime, lpLocalFileTime);
			}
			else
			{
				string mess = String.Format("FileTimeToLocalFileTime not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		internal static unsafe bool ConvertFileTimeToSystemTime(nsoftware.Sys.Internal.Public.MYFILETIME *lpFileTime, nsoftware.Sys.Internal.Public.SYSTEMTIME *lpSystemTime)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return WinTimeNativeMethods.FileTimeToSystemTime(lpFileTime, lpSystemTime);
			}
			else if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return WinTimeNativeMethods.FileTimeToSystemTimeCE(lpFileTime, lpSystemTime);
			}
			else
			{
				string mess = String.Format("FileTimeToSystemTime not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		/// <summary>
		/// Fills lpSystemTime with the current time as reported by GetSystemTime; it throws rather
		/// than returning false on unsupported platforms.
		/// </summary>
		internal static bool GetSystemTimeUtc(ref nsoftware.Sys.Internal.Public.SYSTEMTIME lpSystemTime)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return WinTimeNativeMethods.GetSystemTime(ref lpSystemTime);
			}
			else if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return WinTimeNativeMethods.GetSystemTimeCE(ref lpSystemTime);
			}
			else
			{
				string mess = String.Format("GetSystemTime not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		/// <summary>
		/// Both structures are passed by ref, so the caller's MYFILETIME receives the result
		/// directly.
		/// </summary>
		internal static bool ConvertSystemTimeToFileTime(ref nsoftware.Sys.Internal.Public.SYSTEMTIME lpSystemTime, ref nsoftware.Sys.Internal.Public.MYFILETIME lpFileTime)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return WinTimeNativeMethods.SystemTimeToFileTime(ref lpSystemTime, ref lpFileTime);
			}
			else if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return WinTimeNativeMethods.SystemTimeToFileTimeCE(ref lpSystemTime, ref lpFileTime);
			}
			else
			{
				string mess = String.Format("SystemTimeToFileTime not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		/// <summary>
		/// Uses this class's own GetLastError imports, with the same platform check as the other
		/// wrappers.
		/// </summary>
		internal static int GetLastErrorCode()
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return WinTimeNativeMethods.GetLastError();
			}
			else if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return WinTimeNativeMethods.GetLastErrorCE();
			}
			else
			{
				string mess = String.Format("GetLastError not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		/// <summary>
		/// Private; only GetLastErrorMessage calls it.
		/// </summary>
		private static int FormatSystemMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, ref IntPtr lpBuffer, int nSize, IntPtr ptr)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return WinTimeNativeMethods.FormatMessage(dwFlags, lpSource, dwMessageId, dwLanguageId, ref lpBuffer, nSize, ptr);
			}
			else if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				return WinTimeNativeMethods.FormatMessageCE(dwFlags, lpSource, dwMessageId, dwLanguageId, ref lpBuffer, nSize, ptr);
			}
			else
			{
				string mess = String.Format("FormatMessage not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		/// <summary>
		/// Returns an empty string when the system supplies no buffer or reports zero characters.
		/// Otherwise the returned text is the number of characters FormatMessage reported.
		/// </summary>
		internal static string GetLastErrorMessage()
		{
			const int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
			const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
			const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
			string str = "";
			IntPtr buffer = System.IntPtr.Zero;
			// Language 0 lets the system choose the language; trailing line breaks stay in the
			// text.
			int num = FormatSystemMessage(FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_IGNORE_INSERTS | FORMAT_MESSAGE_FROM_SYSTEM, System.IntPtr.Zero, WinTimeNativeMethods.GetLastErrorCode(), 0, ref buffer, 0, System.IntPtr.Zero);
			// The buffer is freed through WinNativeMethods.FreeHLocal, which throws
			// CSystemException if the release fails.
			if (buffer != System.IntPtr.Zero)
			{
				if (num > 0)
					str = Marshal.PtrToStringAuto(buffer, num);
				WinNativeMethods.FreeHLocal(ref buffer);
			}
			return str;
		}
	}
}
