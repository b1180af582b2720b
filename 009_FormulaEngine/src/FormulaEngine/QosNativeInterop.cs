/*
 * Routes Win32 memory, timing, last-error, message-formatting and QoS (qWAVE) calls to the right
 * native library for the platform it runs on. On Win32NT the calls go to Kernel32.dll, and on
 * WinCE they go to coredll.dll. On any other platform most wrappers throw SystemException, while
 * the performance-counter readers return false instead. The QoS wrappers need Win32NT with a major
 * OS version of 6 or higher. ApplySocketQosWithDscp ties them together: it lazily opens a QoS
 * handle, moves a flow from the old socket to a new one, and can apply a DSCP value.
 * FormatWin32Error turns a last-error code into message text using the allocation and free
 * wrappers.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;


namespace FormulaEngine{
	/// <summary>
	/// Holds only static members; callers own any handles, buffers and flow ids it hands back, and
	/// must pass them back for release.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class QosNativeInterop {

#region Native methods

	#region Memory management

	/// <summary>
	/// Each native entry point is declared twice, once per library; the wrappers below choose
	/// between them from Environment.OSVersion.Platform.
	/// </summary>
	[DllImport("Kernel32.dll",EntryPoint="LocalAlloc")]
	static extern IntPtr Alloc(int flags, int length);

	[DllImport("coredll.dll",EntryPoint="LocalAlloc")]
	static extern IntPtr AllocCE(int flags, int length);

	[DllImport("Kernel32.dll",EntryPoint="LocalFree")]
	static extern IntPtr Free(IntPtr p);

	[DllImport("coredll.dll",EntryPoint="LocalFree")]
	static extern IntPtr FreeCE(IntPtr p);

	#endregion

	#region Timing/profiling

	[DllImport("Kernel32.dll",EntryPoint="QueryPerformanceCounter")]
	static extern bool QueryPerformanceCounter(ref long ticks);

	[DllImport("coredll.dll",EntryPoint="QueryPerformanceCounter")]
	static extern bool QueryPerformanceCounterCE(ref long ticks);


	[DllImport("Kernel32.dll", EntryPoint="QueryPerformanceFrequency")]
	static extern bool QueryPerformanceFrequency(ref long ticksPerSecond);

	[DllImport("coredll.dll", EntryPoint="QueryPerformanceFrequency")]
	static extern bool QueryPerformanceFrequencyCE(ref long ticksPerSecond);

	#endregion

	#region Error handling

	[DllImport("Kernel32.dll",EntryPoint="GetLastError")]
	static extern int GetLastError();

	[DllImport("coredll.dll",EntryPoint="GetLastError")]
	static extern int GetLastErrorCE();


	[DllImport("Kernel32.dll",EntryPoint="SetLastError")]
	static extern void SetLastError(int errorCode);

	[DllImport("coredll.dll",EntryPoint="SetLastError")]
	static extern void SetLastErrorCE(int errorCode);


	[DllImport("Kernel32.dll",EntryPoint="FormatMessage",CharSet=CharSet.Auto)]
	static extern int FormatMessage(int flags, IntPtr pArgs, int msgId, int langId,
		ref IntPtr buf, int nSize, IntPtr vaList);

	[DllImport("coredll.dll",EntryPoint="FormatMessage",CharSet=CharSet.Auto)]
	static extern int FormatMessageCE(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId,
		ref IntPtr lpBuffer, int nSize, IntPtr arguments);

	#endregion

	#region QoS

	/// <summary>
	/// The qwave.dll imports are reached only through wrappers that check the OS first, so
	/// qwave.dll is never called on an unsupported system.
	/// </summary>
	[DllImport("qwave.dll", EntryPoint="QOSCreateHandle", CharSet=CharSet.Auto)]
	static extern bool QOSCreateHandle(
		ref QosVersion pVersion,
		ref IntPtr hQOS);

	[DllImport("qwave.dll", EntryPoint="QOSCloseHandle", CharSet=CharSet.Auto)]
	static extern bool QOSCloseHandle(
		IntPtr hQOS);

	/// <summary>
	/// destAddr is passed as the raw socket-address bytes that AddSocketToQosFlow copies out of a
	/// SocketAddress.
	/// </summary>
	[DllImport("qwave.dll", EntryPoint="QOSAddSocketToFlow", CharSet=CharSet.Auto)]
	static extern bool QOSAddSocketToFlow(
		IntPtr hQOS,
		IntPtr s,
		byte[] destAddr,
		short trafficType,
		int qosFlags,
		ref int flowId);

	[DllImport("qwave.dll", EntryPoint="QOSRemoveSocketFromFlow", CharSet=CharSet.Auto)]
	static extern bool QOSRemoveSocketFromFlow(
		IntPtr hQOS,
		IntPtr s,
		int flowId,
		int reserved);

	[DllImport("qwave.dll", EntryPoint="QOSSetFlow", CharSet=CharSet.Auto)]
	static extern bool QOSSetFlow(
		IntPtr hQOS,
		int flowId,
		int operation,
		int size,
		byte[] buffer,
		int iOptions,
		IntPtr peOverlapped);

	#endregion

#endregion // Native methods

#region Public wrappers

	/// <summary>
	/// Returns a non-zero local memory handle or throws; the caller must release it with
	/// FreeHLocal.
	/// </summary>
	internal static IntPtr AllocateHLocal(int length) {
		IntPtr hmem = IntPtr.Zero;
		switch(Environment.OSVersion.Platform) {
		case PlatformID.Win32NT:
			hmem = Alloc(0x40, length);
			break;
		case PlatformID.WinCE:
			hmem = AllocCE(0x40, length);
			break;
		default:
			throw new SystemException(string.Format("AllocHLocal not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}

		// A zero handle means the allocation failed, so the thread's last error is raised as a
		// CSystemException.
		if(hmem == IntPtr.Zero)
			throw new CSystemException(GetLastErrorCode());

		return hmem;
	}

	/// <summary>
	/// On success the native free returns zero, which is written back so the caller's pointer is
	/// cleared. A zero pointer on entry is skipped and does not throw.
	/// </summary>
	internal static void FreeHLocal(ref IntPtr hlocal) {
		if(hlocal != IntPtr.Zero) {
			switch(Environment.OSVersion.Platform) {
			case PlatformID.Win32NT:
				hlocal = Free(hlocal);
				break;
			case PlatformID.WinCE:
				hlocal = FreeCE(hlocal);
				break;
			default:
				throw new SystemException(string.Format("FreeHLocal not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
			}
		}
		// A non-zero value still here means the native free returned the handle, which signals
		// failure.
		if(hlocal != IntPtr.Zero)
			throw new CSystemException(GetLastErrorCode());
	}


	/// <summary>
	/// Unlike the other wrappers, this one returns false on an unsupported platform instead of
	/// throwing, and ticks is left unchanged.
	/// </summary>
	internal static bool ReadPerformanceCounter(ref long ticks) {
		bool ok;
		switch(Environment.OSVersion.Platform) {
		case PlatformID.Win32NT:
			ok = QueryPerformanceCounter(ref ticks);
			break;
		case PlatformID.WinCE:
			ok = QueryPerformanceCounterCE(ref ticks);
			break;
		default:
			ok = false;
			break;
		}
		return ok;
	}

	/// <summary>
	/// Pair with ReadPerformanceCounter: elapsed seconds are the tick difference divided by this
	/// rate, so 3,000,000 ticks at 10,000,000 per second is 0.3 s.
	/// </summary>
	internal static bool ReadPerformanceFrequency(ref long ticksPerSecond) {
		bool ok;
		switch(Environment.OSVersion.Platform) {
		case PlatformID.Win32NT:
			ok = QueryPerformanceFrequency(ref ticksPerSecond);
			break;
		case PlatformID.WinCE:
			ok = QueryPerformanceFrequencyCE(ref ticksPerSecond);
			break;
		default:
			ok = false;
			break;
		}
		return ok;
	}

	internal static int GetLastErrorCode() {
		int lastError;
		switch(Environment.OSVersion.Platform) {
		case PlatformID.Win32NT:
			lastError = GetLastError();
			break;
		case PlatformID.WinCE:
			lastError = GetLastErrorCE();
			break;
		default:
			throw new SystemException(string.Format("GetLastError not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}
		return lastError;
	}

	internal static void SetLastErrorCode(int errorCode) {
		switch(Environment.OSVersion.Platform) {
		case PlatformID.Win32NT:
			SetLastError(errorCode);
			break;
		case PlatformID.WinCE:
			SetLastErrorCE(errorCode);
			break;
		default:
			throw new SystemException(string.Format("SetLastError not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}
	}

	/// <summary>
	/// Reads first and writes only when the code is non-zero, so an already clear error code needs
	/// one native call.
	/// </summary>
	internal static void ClearLastError() {
		if(GetLastErrorCode() != 0)
			SetLastErrorCode(0);
	}

	/// <summary>
	/// Forwards every argument unchanged; buf is passed by reference so the native call can return
	/// a buffer it allocated itself.
	/// </summary>
	internal static int FormatMessageText(int flags, IntPtr pArgs, int msgId, int langId,
		ref IntPtr buf, int nSize, IntPtr vaList) {
		int ret;
		switch(Environment.OSVersion.Platform) {
		case PlatformID.Win32NT:
			ret = FormatMessage(flags, pArgs, msgId, langId, ref buf, nSize, vaList);
			break;
		case PlatformID.WinCE:
			ret = FormatMessageCE(flags, pArgs, msgId, langId, ref buf, nSize, vaList);
			break;
		default:
			throw new SystemException(string.Format("FormatMessage not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		}
		return ret;
	}

	internal static bool CreateQosHandle(
		ref QosVersion pVersion,
		ref IntPtr hQOS) {
		// The same guard opens each QoS wrapper: it throws unless the platform is Win32NT and the
		// major version is at least 6.
		if(Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT)
			throw new SystemException(string.Format("QOSCreateHandle not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		return QOSCreateHandle(ref pVersion, ref hQOS);
	}


	internal static bool CloseQosHandle(
		IntPtr hQOS) {
		if(Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT)
			throw new SystemException(string.Format("QOSCloseHandle not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		return QOSCloseHandle(hQOS);
	}


	internal static bool AddSocketToQosFlow(
		IntPtr hQos,
		Socket s,
		SocketAddress destAddr,
		short trafficType,
		int qosFlags,
		ref int flowId) {
		if(Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT)
			throw new SystemException(string.Format("QOSAddSocketToFlow not supported on current operating system ({0}).", Environment.OSVersion.ToString()));

		// SocketAddress has no byte-array view, so its Size bytes are copied one at a time into
		// the array the native call expects.
		byte[] daddr = new byte[destAddr.Size];
		for(int i = 0; i < daddr.Length; i++)
			daddr[i] = destAddr[i];

		return QOSAddSocketToFlow(hQos, s.Handle, daddr, trafficType, qosFlags, ref flowId);
	}


	internal static bool RemoveSocketFromQosFlow(
		IntPtr hQos,
		Socket s,
		int flowId,
		int reserved) {
		if(Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT)
			throw new SystemException(string.Format("QOSRemoveSocketFromFlow not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		return QOSRemoveSocketFromFlow(hQos, s.Handle, flowId, reserved);
	}


	internal static bool SetQosFlow(
		IntPtr hQos,
		int flowId,
		int operation,
		byte[] buffer) {
		if(Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT)
			throw new SystemException(string.Format("QOSSetFlow not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
		// The size comes from buffer.Length, options are 0, and no OVERLAPPED is passed, so the
		// call completes synchronously.
		return QOSSetFlow(hQos, flowId, operation, buffer.Length, buffer, 0, IntPtr.Zero);
	}

	/// <summary>
	/// Same as ApplySocketQos with no explicit target, so the server socket's RemoteEndPoint is
	/// used as the flow destination.
	/// </summary>
	internal static void ApplySocketQosDefault(Socket clientSocket, Socket serverSocket, ref IntPtr hqos, short trafficType, ref int qosFlowId) {
		ApplySocketQos(clientSocket, serverSocket, null, ref hqos, trafficType, ref qosFlowId);
	}

	internal static void ApplySocketQos(Socket clientSocket, Socket serverSocket, EndPoint targetEndpoint, ref IntPtr hqos, short trafficType, ref int qosFlowId) {
		ApplySocketQosWithDscp(clientSocket, serverSocket, targetEndpoint, ref hqos, trafficType, ref qosFlowId, 0);
	}

	/// <summary>
	/// hqos and qosFlowId are caller-held state reused across calls: the handle is created once,
	/// and the flow id tracks whichever socket is currently in a flow.
	/// </summary>
	internal static void ApplySocketQosWithDscp(Socket clientSocket, Socket serverSocket, EndPoint targetEndpoint, ref IntPtr hqos, short trafficType, ref int qosFlowId, int dscpValue) {
		// With neither a traffic type nor a DSCP value, nothing is requested, and the handle and
		// any existing flow are left as they are.
		if(trafficType == 0 && dscpValue == 0)
			return;

		// The QoS handle is created on first use with version 1.0 and kept in hqos for later
		// calls.
		if(hqos == IntPtr.Zero) {
			QosVersion qosVersion = new QosVersion();
			qosVersion.MajorVersion = 1;
			qosVersion.MinorVersion = 0;
			if(!CreateQosHandle(ref qosVersion, ref hqos))
				throw new Exception("Could not initialize the QOS/QWave subsystem (error " + GetLastErrorCode() + ").");
		}

		// The earlier flow is detached from the client socket and its id reset, so the next add
		// starts from a zero id.
		if(clientSocket != null && qosFlowId != 0) {
			RemoveSocketFromQosFlow(hqos, clientSocket, qosFlowId, 0);
			qosFlowId = 0;
		}

		// With no server socket the call ends here, after any old flow has been removed.
		if(serverSocket == null)
			return;

		// A non-null targetEndpoint overrides the server socket's RemoteEndPoint, which must
		// otherwise be set. On failure the flow id is reset to 0 before the exception is thrown.
		if(!AddSocketToQosFlow(hqos, serverSocket, ((targetEndpoint != null) ? targetEndpoint.Serialize() : serverSocket.RemoteEndPoint.Serialize()), trafficType, 0x02, ref qosFlowId)) {
			qosFlowId = 0;
			throw new Exception("Could not set QOS parameters on socket (error " + GetLastErrorCode() + ").");
		}

		// The DSCP value goes to the native call as 4 bytes in machine byte order; a value of 10
		// becomes 0A 00 00 00 on a little-endian system.
		if(dscpValue > 0) {
			if(!SetQosFlow(hqos, qosFlowId, 0x02, BitConverter.GetBytes(dscpValue)))
				throw new Exception("Could not set QOS DSCP Value on socket (error " + GetLastErrorCode() + ").");
		}
	}

	internal static string GetLastErrorMessage() {
		return FormatWin32Error(GetLastErrorCode());
	}

	/// <summary>
	/// Output looks like "&lt;system text&gt; (0x5)" for code 5, or "Unknown error. (0x5)" when the
	/// system gives no text.
	/// </summary>
	internal static string FormatWin32Error(int errorCode) {
		const int FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
		const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
		const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
		string buf = null;
		IntPtr pbuf = IntPtr.Zero;

		// The flags ask the system to allocate the buffer and to leave insert markers unexpanded.
		// n receives the number of characters written.
		int n = FormatMessageText(
			FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM | FORMAT_MESSAGE_IGNORE_INSERTS,
			IntPtr.Zero, errorCode, 0,
			ref pbuf, 0, IntPtr.Zero);
		// The system-allocated buffer is released through FreeHLocal whenever one came back, even
		// if no characters were returned.
		if(pbuf != IntPtr.Zero) {
			if(n > 0)
				buf = Marshal.PtrToStringAuto(pbuf, n);
			FreeHLocal(ref pbuf);
		}

		if(buf != null && n > 0) {
			// Remove CRLF appended by FormatMessage
			while(buf[n-1] == '\r' || buf[n-1] == '\n')
				--n;
			buf = buf.Substring(0, n);
		}
		else
			buf = "Unknown error.";

		return string.Format("{0} (0x{1:X})", buf, errorCode);
	}

	/// <summary>
	/// Copies length bytes out of native memory without freeing it; a zero pointer gives null
	/// instead of an array.
	/// </summary>
	internal static byte[] CopyHLocalBytes(IntPtr ptr, int length) {
		if(ptr != IntPtr.Zero) {
			byte[] data = new byte[length];
			Marshal.Copy(ptr, data, 0, length);
			return data;
		}
		else
			return null;
	}
#endregion // Public wrappers

	/// <summary>
	/// Filled in by ApplySocketQosWithDscp as major 1, minor 0 before it is passed by reference to
	/// QOSCreateHandle.
	/// </summary>
	internal struct QosVersion {
		public ushort MajorVersion;
		public ushort MinorVersion;
	}

}

}
