/*
 * Wraps Win32 and Windows CE native calls in static methods that pick the kernel32 or coredll
 * entry point from Environment.OSVersion.Platform and throw SystemException on any other platform.
 * The calls cover local memory allocation and release, the performance counter, the last-error
 * code, system message text and qWAVE QoS flows. ApplySocketQos drives the QoS calls in order: it
 * creates the handle lazily, drops any earlier flow, adds the socket to a new flow and optionally
 * sets a DSCP value. The caller owns the QoS handle and flow ID and passes them in by ref on every
 * call. GetErrorMessage lets the system allocate the message buffer and then releases it through
 * FreeHLocal.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace SFTPConnector10U
{
	/// <summary>
	/// Hidden from IntelliSense; every member is static and internal, so the class is used only as
	/// a set of helpers.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class WinNativeMethods
	{
		#region Native method(s)
		/// <summary>
		/// Most routines are declared twice: once from Kernel32.dll for Win32NT and once from
		/// coredll.dll, through EntryPoint, for Windows CE. The wrappers below choose one of the
		/// two at run time.
		/// </summary>
		[DllImport("Kernel32.dll")]
		private static extern System.IntPtr LocalAlloc(int uFlags, int uBytes);
		[DllImport("coredll.dll", EntryPoint = "LocalAlloc")]
		private static extern System.IntPtr LocalAllocCE(int uFlags, int uBytes);
		[DllImport("Kernel32.dll")]
		private static extern System.IntPtr LocalFree(System.IntPtr hMem);
		[DllImport("coredll.dll", EntryPoint = "LocalFree")]
		private static extern System.IntPtr LocalFreeCE(System.IntPtr hMem);
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(ref long count);
		[DllImport("coredll.dll", EntryPoint = "QueryPerformanceCounter")]
		private static extern bool QueryPerformanceCounterCE(ref long count);
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(ref long count);
		[DllImport("coredll.dll", EntryPoint = "QueryPerformanceFrequency")]
		private static extern bool QueryPerformanceFrequencyCE(ref long count);
		[DllImport("Kernel32.dll")]
		private static extern int GetLastError();
		[DllImport("coredll.dll", EntryPoint = "GetLastError")]
		private static extern int GetLastErrorCE();
		[DllImport("Kernel32.dll")]
		private static extern void SetLastError(int error);
		[DllImport("coredll.dll", EntryPoint = "SetLastError")]
		private static extern void SetLastErrorCE(int error);
		[DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
		private static extern int FormatMessage(int p1, IntPtr p2, int p3, int p4, ref IntPtr p5, int p6, IntPtr p7);
		[DllImport("coredll.dll", EntryPoint = "FormatMessage", CharSet = CharSet.Auto)]
		private static extern int FormatMessageCE(int p1, IntPtr p2, int p3, int p4, ref IntPtr p5, int p6, IntPtr p7);
		/// <summary>
		/// The qWAVE functions have only desktop declarations, so each QoS wrapper accepts only
		/// Win32NT with an OS major version of 6 or higher.
		/// </summary>
		[DllImport("qwave.dll", CharSet = CharSet.Auto)]
		private static extern bool QOSCreateHandle(ref QosVersion version, ref System.IntPtr p2);
		[DllImport("qwave.dll", CharSet = CharSet.Auto)]
		private static extern bool QOSCloseHandle(System.IntPtr p1);
		[DllImport("qwave.dll", CharSet = CharSet.Auto)]
		private static extern bool QOSAddSocketToFlow(System.IntPtr p1, System.IntPtr p2, byte[] destAddr, short trafficType, int flags, ref int flowID);
		[DllImport("qwave.dll", CharSet = CharSet.Auto)]
		private static extern bool QOSRemoveSocketFromFlow(System.IntPtr p1, System.IntPtr p2, int flowID, int flags);
		[DllImport("qwave.dll", CharSet = CharSet.Auto)]
		private static extern bool QOSSetFlow(System.IntPtr p1, int flowID, int operation, int dataLength, byte[] data, int flags, System.IntPtr overlapped);
		#endregion

		/// <summary>
		/// Passed as the flags argument of QOSAddSocketToFlow in ApplySocketQos.
		/// </summary>
		private const int QOS_NON_ADAPTIVE_FLOW = 0x00000002;
		/// <summary>
		/// Operation code that ApplySocketQos passes to QOSSetFlow when it applies a DSCP value.
		/// </summary>
		private const int QOS_SET_DSCP_VALUE = 2;

		/// <summary>
		/// Passed by ref to QOSCreateHandle as two 16-bit fields; ApplySocketQos fills in version
		/// 1.0.
		/// </summary>
		internal struct QosVersion
		{
			public ushort MajorVersion;
			public ushort MinorVersion;
		}

		/// <summary>
		/// Uses the same flag value, 0x40, on both platforms. A zero pointer from the native call
		/// becomes a CSystemException carrying the last error code, so any pointer that is returned
		/// is non-zero. The caller must release it with FreeHLocal.
		/// </summary>
		internal static System.IntPtr AllocHLocal(int bytes)
		{
			IntPtr ptr = System.IntPtr.Zero;
			switch (Environment.OSVersion.Platform)
			{
			case PlatformID.Win32NT:
				ptr = WinNativeMethods.LocalAlloc(0x40, bytes);
				break;
			case PlatformID.WinCE:
				ptr = WinNativeMethods.LocalAllocCE(0x40, bytes);
				break;
			default:
				string mess = String.Format("AllocHLocal not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
			if (ptr == System.IntPtr.Zero)
				throw new CSystemException(WinNativeMethods.GetLastErrorCode());
			return ptr;
		}

		/// <summary>
		/// LocalFree returns zero on success, so ptr is overwritten with that result and the
		/// caller's variable ends up zero. A non-zero result means the free failed and raises
		/// CSystemException. A zero ptr skips the native call, so freeing the same variable twice
		/// does nothing.
		/// </summary>
		internal static void FreeHLocal(ref IntPtr ptr)
		{
			if (ptr != System.IntPtr.Zero)
			{
				switch (Environment.OSVersion.Platform)
				{
				case PlatformID.Win32NT:
					ptr = WinNativeMethods.LocalFree(ptr);
					break;
				case PlatformID.WinCE:
					ptr = WinNativeMethods.LocalFreeCE(ptr);
					break;
				default:
					string mess = String.Format("FreeHLocal not supported on current operating system ({0}).", Environment.OSVersion.ToString());
					throw new SystemException(mess);
				}
			}
			if (ptr != System.IntPtr.Zero)
				throw new CSystemException(WinNativeMethods.GetLastErrorCode());
		}

		/// <summary>
		/// Returns false rather than throwing on unsupported platforms, so callers can fall back to
		/// another clock. In that case count keeps the value it had on entry.
		/// </summary>
		internal static bool TryQueryPerformanceCounter(ref long count)
		{
			switch (Environment.OSVersion.Platform)
			{
			case PlatformID.Win32NT:
				return QueryPerformanceCounter(ref count);
			case PlatformID.WinCE:
				return QueryPerformanceCounterCE(ref count);
			default:
				return false;
			}
		}

		/// <summary>
		/// Same platform handling as TryQueryPerformanceCounter; frequency is untouched when false
		/// is returned for an unsupported platform.
		/// </summary>
		internal static bool TryQueryPerformanceFrequency(ref long frequency)
		{
			switch (Environment.OSVersion.Platform)
			{
			case PlatformID.Win32NT:
				return QueryPerformanceFrequency(ref frequency);
			case PlatformID.WinCE:
				return QueryPerformanceFrequencyCE(ref frequency);
			default:
				return false;
			}
		}

		/// <summary>
		/// Unlike the Try methods, this throws on an unsupported platform.
		/// </summary>
		internal static int GetLastErrorCode()
		{
			switch (Environment.OSVersion.Platform)
			{
			case PlatformID.Win32NT:
				return WinNativeMethods.GetLastError();
			case PlatformID.WinCE:
				return WinNativeMethods.GetLastErrorCE();
			default:
				string mess = String.Format("GetLastError not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		internal static void SetLastErrorCode(int error)
		{
			switch (Environment.OSVersion.Platform)
			{
			case PlatformID.Win32NT:
				WinNativeMethods.SetLastError(error);
				break;
			case PlatformID.WinCE:
				WinNativeMethods.SetLastErrorCE(error);
				break;
			default:
				string mess = String.Format("SetLastError not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		/// <summary>
		/// Reads the code first and writes zero only when it is non-zero.
		/// </summary>
		internal static void ClearLastError()
		{
			if (WinNativeMethods.GetLastErrorCode() != 0)
				WinNativeMethods.SetLastErrorCode(0);
		}

		/// <summary>
		/// Passes every argument through unchanged; GetErrorMessage supplies the flags, and the
		/// buffer comes back through lpBuffer.
		/// </summary>
		internal static int FormatSystemMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, ref IntPtr lpBuffer, int nSize, IntPtr ptr)
		{
			switch (Environment.OSVersion.Platform)
			{
			case PlatformID.Win32NT:
				return WinNativeMethods.FormatMessage(dwFlags, lpSource, dwMessageId, dwLanguageId, ref lpBuffer, nSize, ptr);
			case PlatformID.WinCE:
				return WinNativeMethods.FormatMessageCE(dwFlags, lpSource, dwMessageId, dwLanguageId, ref lpBuffer, nSize, ptr);
			default:
				string mess = String.Format("FormatMessage not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		/// <summary>
		/// Each QoS wrapper checks for Win32NT with a major version of at least 6 before calling
		/// qWAVE.
		/// </summary>
		internal static bool CreateQosHandle(ref QosVersion version, ref System.IntPtr quosHandle)
		{
			if ((Environment.OSVersion.Version.Major >= 6) && (Environment.OSVersion.Platform == PlatformID.Win32NT))
			{
				return WinNativeMethods.QOSCreateHandle(ref version, ref quosHandle);
			}
			else
			{
				string mess = String.Format("QOSCreateHandle not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		internal static bool CloseQosHandle(IntPtr quosHandle)
		{
			if ((Environment.OSVersion.Version.Major >= 6) && (Environment.OSVersion.Platform == PlatformID.Win32NT))
			{
				return WinNativeMethods.QOSCloseHandle(quosHandle);
			}
			else
			{
				string mess = String.Format("QOSCloseHandle not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		/// <summary>
		/// SocketAddress exposes its bytes only through an indexer, so they are copied one by one
		/// into an array of Size bytes. The native call receives that array as the destination
		/// address and the socket's native Handle rather than the Socket object.
		/// </summary>
		internal static bool AddSocketToQosFlow (IntPtr quosHandle, Socket socket, SocketAddress remoteSockAddr, short trafficType, int flags, ref int flowID)
		{
			if ((Environment.OSVersion.Version.Major >= 6) && (Environment.OSVersion.Platform == PlatformID.Win32NT))
			{
				byte[] remoteSockValue = new byte[remoteSockAddr.Size];
				for(int i = 0; i < remoteSockValue.Length; i++)
				{
					remoteSockValue[i] = remoteSockAddr[i];
				}
				return QOSAddSocketToFlow(quosHandle, socket.Handle, remoteSockValue, trafficType, flags, ref flowID);
			}
			else
			{
				string mess = String.Format("QOSAddSocketToFlow not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		internal static bool RemoveSocketFromQosFlow(System.IntPtr quosHandle, Socket socket, int flowID, int flags)
		{
			if ((Environment.OSVersion.Version.Major >= 6) && (Environment.OSVersion.Platform == PlatformID.Win32NT))
			{
				return WinNativeMethods.QOSRemoveSocketFromFlow(quosHandle, socket.Handle, flowID, flags);
			}
			else
			{
				string mess = String.Format("QOSRemoveSocketFromFlow not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		internal static bool SetQosFlow(System.IntPtr quosHandle, int flowID, int operation, byte[] data)
		{
			if ((Environment.OSVersion.Version.Major >= 6) && (Environment.OSVersion.Platform == PlatformID.Win32NT))
			{
				// data.Length is passed as the 32-bit native dataLength parameter.
				return QOSSetFlow(quosHandle, flowID, operation, data.Length, data, 0, System.IntPtr.Zero);
			}
			else
			{
				string mess = String.Format("QOSSetFlow not supported on current operating system ({0}).", Environment.OSVersion.ToString());
				throw new SystemException(mess);
			}
		}

		/// <summary>
		/// Applies only a traffic type: the endpoint is null and the DSCP value is 0, so a
		/// trafficType of 0 does nothing.
		/// </summary>
		internal static void SetQosParameters(Socket socket, Socket group, ref IntPtr quosHandle, short trafficType, ref int flowID)
		{
			SetQosParametersWithEndPoint(socket, group, null, ref quosHandle, trafficType, ref flowID);
		}

		internal static void SetQosParametersWithEndPoint(Socket socket, Socket group, EndPoint remoteEndpoint, ref IntPtr quosHandle, short trafficType, ref int flowID)
		{
			ApplySocketQos(socket, group, remoteEndpoint, ref quosHandle, trafficType, ref flowID, 0);
		}

		/// <summary>
		/// Sets up QoS on a socket. The group socket is the one added to the flow, while a non-null
		/// socket only triggers removal of the flow held in flowID. quosHandle and flowID are
		/// written back through ref, so the caller must keep them for later calls. Failures while
		/// creating the handle, adding the flow or setting DSCP throw an Exception that includes
		/// the last error code.
		/// </summary>
		internal static void ApplySocketQos(Socket socket, Socket group, EndPoint remoteEndpoint, ref IntPtr quosHandle, short trafficType, ref int flowID, int dscpValue)
		{
			// With no traffic type and no DSCP value there is nothing to apply, and no handle is
			// created.
			if ((trafficType == 0) && (dscpValue == 0))
				return;
			// The handle is created only on the first call and stored through ref, so later calls
			// reuse it.
			if (quosHandle == System.IntPtr.Zero)
			{
				QosVersion version;
				version.MajorVersion = 1;
				version.MinorVersion = 0;
				if (WinNativeMethods.CreateQosHandle(ref version, ref quosHandle) == false)
					throw new Exception("Could not initialize the QOS/QWave subsystem (error " + WinNativeMethods.GetLastErrorCode().ToString() + ").");
			}
			if (socket != null)
			{
				// Any earlier flow is removed and flowID reset to zero before a new one is added.
				if (flowID != 0)
				{
					WinNativeMethods.RemoveSocketFromQosFlow(quosHandle, socket, flowID, 0);
					flowID = 0;
				}
			}
			// With no group socket the method stops here; the handle is still created and any old
			// flow removed.
			if (group == null)
				return;
			// The destination is remoteEndpoint when given, otherwise the group socket's connected
			// RemoteEndPoint. The native call writes the new flow ID into flowID.
			if (WinNativeMethods.AddSocketToQosFlow(quosHandle, group, (remoteEndpoint != null ? remoteEndpoint : group.RemoteEndPoint).Serialize(), trafficType, QOS_NON_ADAPTIVE_FLOW, ref flowID) == false)
			{
				flowID = 0;
				throw new Exception("Could not set QOS parameters on socket (error " + WinNativeMethods.GetLastErrorCode().ToString() + ").");
			}
			// DSCP is set only for positive values; BitConverter.GetBytes sends the int as 4 bytes
			// in machine byte order.
			if (dscpValue > 0)
			{
				if (WinNativeMethods.SetQosFlow(quosHandle, flowID, QOS_SET_DSCP_VALUE, System.BitConverter.GetBytes(dscpValue)) == false)
					throw new Exception("Could not set QOS DSCP Value on socket (error " + WinNativeMethods.GetLastErrorCode().ToString() + ").");
			}
		}

		internal static string GetSystemErrorMessage()
		{
			// Reads the thread's last error code and formats it through GetErrorMessage.
			string outString = GetErrorMessage(GetLastErrorCode());
			return outString;
		}

		/// <summary>
		/// Returns the system text with trailing line breaks removed, followed by the code in hex.
		/// For errorNumber 255 and system text "Text.\r\n" (ret 7), ret drops to 5 and the result
		/// is "Text. (0xFF)". When no text is found the result is "Unknown error. (0xFF)".
		/// </summary>
		internal static string GetErrorMessage(int errorNumber)
		{
			const int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
			const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
			const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
			string createstring = null;
			IntPtr buffer = System.IntPtr.Zero;
			int ret = FormatSystemMessage(FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_IGNORE_INSERTS | FORMAT_MESSAGE_FROM_SYSTEM, System.IntPtr.Zero, errorNumber, 0, ref buffer, 0, System.IntPtr.Zero);
			// Because of the allocate-buffer flag the system owns the buffer, so it is freed
			// whether or not any text was read.
			if (buffer != System.IntPtr.Zero)
			{
				if (ret > 0)
					createstring = Marshal.PtrToStringAuto(buffer, ret);
				FreeHLocal(ref buffer);
			}
			if ((createstring != null) && (ret > 0))
			{
				// Strips trailing carriage returns (13) and line feeds (10) by shortening ret
				// before taking the substring.
				while ((createstring[ret - 1] == 13) || (createstring[ret - 1] == 10))
				{
					ret--;
				}
				createstring = createstring.Substring(0, ret);
			}
			else
				createstring = "Unknown error.";
			return String.Format("{0} (0x{1:X})", createstring, errorNumber);
		}

		/// <summary>
		/// Returns null for a zero pointer; otherwise copies exactly nativeSize bytes, so a
		/// nativeSize of 0 gives an empty array.
		/// </summary>
		internal static byte[] CopyBytesFromPointer(IntPtr nativeData, int nativeSize)
		{
			if (nativeData == System.IntPtr.Zero)
				return null;
			else
			{
				byte[] buffer = new byte[nativeSize];
				Marshal.Copy(nativeData, buffer, 0, nativeSize);
				return buffer;
			}
		}

	}
}
