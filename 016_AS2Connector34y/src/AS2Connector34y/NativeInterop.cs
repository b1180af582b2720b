/*
 * Wraps Win32 and Windows CE native calls behind static helpers that pick the kernel32 or coredll
 * entry point from Environment.OSVersion.Platform, throwing SystemException on any other platform;
 * the performance-counter helpers are the exception and return false instead. Local-memory
 * allocation and freeing are paired so that FormatErrorMessage can let FormatMessage allocate its
 * text and then release it. The qwave.dll QoS helpers require NT with major version 6 or later.
 * ConfigureQosFull runs their sequence: create the handle lazily, detach an old flow, attach the
 * socket, then optionally apply a DSCP value. The caller keeps the QoS handle and flow id between
 * calls through ref parameters.
 */
using System;
using System.Threading;
using System.Xml.Xsl;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using nsoftware.Sys.Internal.Public;
using AS2Connector34y;

#pragma warning disable 1591

namespace AS2Connector34y {
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class NativeInterop {
		[DllImport("Kernel32.dll", EntryPoint="LocalAlloc")]
		static extern IntPtr LocalAllocNT(int uFlags, int uBytes);
		[DllImport("coredll.dll", EntryPoint="LocalAlloc")]
		static extern IntPtr LocalAllocCE(int uFlags, int uBytes);
		[DllImport("Kernel32.dll", EntryPoint="LocalFree")]
		static extern IntPtr LocalFreeNT(IntPtr hMem);
		[DllImport("coredll.dll", EntryPoint="LocalFree")]
		static extern IntPtr LocalFreeCE(IntPtr hMem);
		[DllImport("Kernel32.dll", EntryPoint="QueryPerformanceCounter")]
		static extern bool QueryPerformanceCounterNT(ref long lpPerformanceCounter);
		[DllImport("coredll.dll", EntryPoint="QueryPerformanceCounter")]
		static extern bool QueryPerformanceCounterCE(ref long lpPerformanceCounter);
		[DllImport("Kernel32.dll", EntryPoint="QueryPerformanceFrequency")]
		static extern bool QueryPerformanceFrequencyNT(ref long lpFrequency);
		[DllImport("coredll.dll", EntryPoint="QueryPerformanceFrequency")]
		static extern bool QueryPerformanceFrequencyCE(ref long lpFrequency);
		[DllImport("Kernel32.dll", EntryPoint="GetLastError")]
		static extern int GetLastErrorNT();
		[DllImport("coredll.dll", EntryPoint="GetLastError")]
		static extern int GetLastErrorCE();
		[DllImport("Kernel32.dll", EntryPoint="SetLastError")]
		static extern void SetLastErrorNT(int dwErrCode);
		[DllImport("coredll.dll", EntryPoint="SetLastError")]
		static extern void SetLastErrorCE(int dwErrCode);
		[DllImport("Kernel32.dll", CharSet=CharSet.Auto, EntryPoint="FormatMessage")]
		static extern int FormatMessageNT(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, ref IntPtr lpBuffer, int nSize, IntPtr ArgumentsPtr);
		[DllImport("coredll.dll", CharSet=CharSet.Auto, EntryPoint="FormatMessage")]
		static extern int FormatMessageCE(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, ref IntPtr lpBuffer, int nSize, IntPtr ArgumentsPtr);

		/// <summary>
		/// Passed by ref to QOSCreateHandle; ConfigureQosFull sets Version to 1 and leaves Flags at
		/// 0.
		/// </summary>
		internal struct QosVersionInfo {
			public ushort Version;
			public ushort Flags; }
		[DllImport("qwave.dll", CharSet=CharSet.Auto, EntryPoint="QOSCreateHandle")]
		static extern bool QOSCreateHandle(ref QosVersionInfo Version, ref IntPtr QOSHandle);
		[DllImport("qwave.dll", CharSet=CharSet.Auto, EntryPoint="QOSCloseHandle")]
		static extern bool QOSCloseHandle(IntPtr QOSHandle);
		[DllImport("qwave.dll", CharSet=CharSet.Auto, EntryPoint="QOSAddSocketToFlow")]
		static extern bool QOSAddSocketToFlow(IntPtr QOSHandle, IntPtr Socket, [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)] byte[] Addr, short TrafficType, int Flags, ref int FlowId);
		[DllImport("qwave.dll", CharSet=CharSet.Auto, EntryPoint="QOSRemoveSocketFromFlow")]
		static extern bool QOSRemoveSocketFromFlow(IntPtr QOSHandle, IntPtr Socket, int FlowId, int Reserved);

		/// <summary>
		/// Flag 0x40 asks LocalAlloc for fixed, zero-filled memory. A zero return becomes a
		/// CSystemException carrying the last error code. Unsupported platforms throw before any
		/// allocation is attempted.
		/// </summary>
		static internal IntPtr AllocHLocal(int size) {
			IntPtr returnValue = IntPtr.Zero;
			switch (Environment.OSVersion.Platform) {
			case PlatformID.Win32NT:
				returnValue = LocalAllocNT(0x40, size); // LPTR
				break;
			case PlatformID.WinCE:
				returnValue = LocalAllocCE(0x40, size);
				break;
			default:
				throw new SystemException(String.Format("AllocHLocal not supported on current operating system ({0}).", Environment.OSVersion.ToString())); }
			if (returnValue == IntPtr.Zero)
				throw new CSystemException(GetLastErrorCode());
			return returnValue; }
		/// <summary>
		/// LocalFree returns zero on success and the original handle on failure. Writing that
		/// result back into hMem clears the caller's variable on success, so a repeated call does
		/// nothing. A leftover non-zero value means the free failed and raises CSystemException. A
		/// zero handle is skipped without error.
		/// </summary>
		static internal void FreeHLocal(ref IntPtr hMem) { 
			if (hMem != IntPtr.Zero) {
				switch (Environment.OSVersion.Platform) {
				case PlatformID.Win32NT:
					hMem = LocalFreeNT(hMem);
					break;
				case PlatformID.WinCE:
					hMem = LocalFreeCE(hMem);
					break;
				default:
					throw new SystemException(String.Format("FreeHLocal not supported on current operating system ({0}).", Environment.OSVersion.ToString())); } }
			if (hMem != IntPtr.Zero)
				throw new CSystemException(GetLastErrorCode()); }
		/// <summary>
		/// Returns false rather than throwing on unsupported platforms, so callers must check the
		/// result before trusting lpPerformanceCounter.
		/// </summary>
		static internal bool GetPerformanceCounter(ref long lpPerformanceCounter) {
			switch (Environment.OSVersion.Platform) {
			case PlatformID.Win32NT:
				return QueryPerformanceCounterNT(ref lpPerformanceCounter);
			case PlatformID.WinCE:
				return QueryPerformanceCounterCE(ref lpPerformanceCounter);
			default: 
				return false; } }

		/// <summary>
		/// Gives counts per second. Elapsed seconds are the difference of two GetPerformanceCounter
		/// readings divided by this value, for example 30000 counts at 10000000 per second is 3
		/// milliseconds.
		/// </summary>
		static internal bool GetPerformanceFrequency(ref long lpFrequency) {
			switch (Environment.OSVersion.Platform) {
			case PlatformID.Win32NT:
				return QueryPerformanceFrequencyNT(ref lpFrequency);
			case PlatformID.WinCE:
				return QueryPerformanceFrequencyCE(ref lpFrequency);
			default: 
				return false; } }

		static internal int GetLastErrorCode() {
			switch (Environment.OSVersion.Platform) {
			case PlatformID.Win32NT:
				return GetLastErrorNT();
			case PlatformID.WinCE:
				return GetLastErrorCE();
			default: 
				throw new SystemException(String.Format("GetLastError not supported on current operating system ({0}).", Environment.OSVersion.VersionString)); } }
		static internal void SetLastErrorValue(int dwErrCode) {
			switch (Environment.OSVersion.Platform) {
			case PlatformID.Win32NT:
				SetLastErrorNT(dwErrCode);
				break;
			case PlatformID.WinCE:
				SetLastErrorCE(dwErrCode);
				break;
			default: 
				throw new SystemException(String.Format("SetLastError not supported on current operating system ({0}).", Environment.OSVersion.VersionString)); } }
		/// <summary>
		/// Reads first and writes zero only when an error is pending.
		/// </summary>
		static internal void ClearLastError() { if (GetLastErrorCode() != 0) SetLastErrorValue(0); }
		static internal int FormatMessageDispatch(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, ref IntPtr lpBuffer, int nSize, IntPtr ArgumentsPtr) {
			switch (Environment.OSVersion.Platform) {
			case PlatformID.Win32NT:
				return FormatMessageNT(dwFlags, lpSource, dwMessageId, dwLanguageId, ref lpBuffer, nSize, ArgumentsPtr);
			
			case PlatformID.WinCE:
				return FormatMessageCE(dwFlags, lpSource, dwMessageId, dwLanguageId, ref lpBuffer, nSize, ArgumentsPtr);
			default: 
				throw new SystemException(String.Format("FormatMessage not supported on current operating system ({0}).", Environment.OSVersion.VersionString)); } }
		/// <summary>
		/// Each QoS wrapper throws unless the OS is NT with major version 6 or later, before
		/// qwave.dll is touched.
		/// </summary>
		static internal bool CreateQosHandle(ref QosVersionInfo Version, ref IntPtr QOSHandle) { 
			if (Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT)
				throw new SystemException(String.Format("QOSCreateHandle not supported on current operating system ({0}).", Environment.OSVersion.ToString()));

			return QOSCreateHandle(ref Version, ref QOSHandle); }
		static internal bool CloseQosHandle(IntPtr QOSHandle) { 
			if (Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT)
				throw new SystemException(String.Format("QOSCloseHandle not supported on current operating system ({0}).", Environment.OSVersion.ToString()));

			return QOSCloseHandle(QOSHandle); }
		static internal bool AddSocketToFlow(IntPtr QOSHandle, Socket Socket, SocketAddress Addr, short TrafficType, int Flags, ref int FlowId) {
			if (Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT)
				throw new SystemException(String.Format("QOSAddSocketToFlow not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
			
			// QOSAddSocketToFlow takes the address as a raw byte array, so the SocketAddress bytes
			// are copied one by one into an array of exactly Addr.Size bytes.
			byte[] sockBytes = new byte[Addr.Size];
			for (int i = 0; i < sockBytes.Length; i++) sockBytes[i] = Addr[i];
				return QOSAddSocketToFlow(QOSHandle, Socket.Handle, sockBytes, TrafficType, Flags, ref FlowId); }
		static internal bool RemoveSocketFromFlow(IntPtr QOSHandle, Socket Socket, int FlowId, int Reserved) { 
			if (Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT)
				throw new SystemException(String.Format("QOSRemoveSocketFromFlow not supported on current operating system ({0}).", Environment.OSVersion.ToString()));

			return QOSRemoveSocketFromFlow(QOSHandle, Socket.Handle, FlowId, Reserved); }
		[DllImport("qwave.dll", CharSet=CharSet.Auto, EntryPoint="QOSSetFlow")]
		static extern bool QOSSetFlow(IntPtr handle, int FlowId, int Operation, int Size, [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)] byte[] data, int Flags, IntPtr Overlapped);

		static internal bool SetQosFlow(IntPtr handle, int FlowId, int Operation, byte[] data) {
			if (Environment.OSVersion.Version.Major < 6 || Environment.OSVersion.Platform != PlatformID.Win32NT)
				throw new SystemException(String.Format("QOSSetFlow not supported on current operating system ({0}).", Environment.OSVersion.ToString()));
			
			return QOSSetFlow(handle, FlowId, Operation, data.Length, data, 0, IntPtr.Zero);
		}

		/// <summary>
		/// Shorthand with no explicit endpoint and a DSCP value of 0, so the address comes from
		/// tcpSock's remote endpoint.
		/// </summary>
		static internal void ConfigureQos(Socket protoSock, Socket tcpSock, ref IntPtr hQos, short TrafficType, ref int FlowId) {
			ConfigureQosWithEndPoint(protoSock, tcpSock, null, ref hQos, TrafficType, ref FlowId);
		}
		static internal void ConfigureQosWithEndPoint(Socket protoSock, Socket tcpSock, EndPoint remoteEP, ref IntPtr hQos, short TrafficType, ref int FlowId) {
			ConfigureQosFull(protoSock, tcpSock, remoteEP, ref hQos, TrafficType, ref FlowId, 0);
		}
		/// <summary>
		/// Either a non-zero TrafficType or a non-zero DSCPValue is enough to proceed. Otherwise
		/// nothing changes, including the existing handle and flow id.
		/// </summary>
		static internal void ConfigureQosFull(Socket protoSock, Socket tcpSock, EndPoint remoteEP, ref IntPtr hQos, short TrafficType, ref int FlowId, int DSCPValue) {
			if (TrafficType == 0 && DSCPValue == 0)
				return;
			// The handle is created once and then reused through the ref parameter; a creation
			// failure throws and reports the last error code.
			if (hQos == IntPtr.Zero) {
				QosVersionInfo ver = new QosVersionInfo();
				ver.Version = 1;
				if (!CreateQosHandle(ref ver, ref hQos))
					throw new System.Exception(String.Format("Could not initialize the QOS/QWave subsystem (error {0}).", GetLastErrorCode())); }
			// The earlier flow is detached from protoSock, and the result of that call is ignored.
			// FlowId is reset to 0 in either case, so a stale id is never reused.
			if (protoSock != null) {
				if (FlowId != 0)
					RemoveSocketFromFlow(hQos, protoSock, FlowId, 0);
				FlowId = 0;
				}
			// With no tcpSock the method stops here, possibly after creating the handle and
			// clearing the old flow.
			if (tcpSock == null)
				return;
			// The address comes from remoteEP when given, otherwise from tcpSock's remote
			// endpoint, and the flags value 2 is passed through. On failure FlowId is zeroed
			// before throwing, so the caller never keeps a half-made flow.
			if (!AddSocketToFlow(hQos, tcpSock, remoteEP != null ? remoteEP.Serialize() : tcpSock.RemoteEndPoint.Serialize(), TrafficType, 2, ref FlowId)) {
				FlowId = 0;
				throw new System.Exception(String.Format("Could not set QOS parameters on socket (error {0}).", GetLastErrorCode())); }
			// The DSCP value goes to QOSSetFlow as operation 2 with the int's four bytes in
			// machine order; on a little-endian machine 46 becomes 46, 0, 0, 0.
			if (DSCPValue > 0)
				if (!SetQosFlow(hQos, FlowId, 2, BitConverter.GetBytes(DSCPValue)))
					throw new System.Exception(String.Format("Could not set QOS DSCP Value on socket (error {0}).", GetLastErrorCode()));
		}
		static internal string GetLastErrorText() { 
			return FormatErrorMessage(GetLastErrorCode()); }
		/// <summary>
		/// Flags 0x1300 make FormatMessage allocate the text itself, so pBuffer must be released
		/// with FreeHLocal once the string has been copied out.
		/// </summary>
		static internal string FormatErrorMessage(int nErrorCode) {
			int dwFlags = 0x1300; // FROM_SYSTEM | IGNORE_INSERTS | ALLOCATE_BUFFER
			string buffer = null;
			IntPtr pBuffer = IntPtr.Zero;
			int retFormat = FormatMessageDispatch(dwFlags, IntPtr.Zero, nErrorCode, 0, ref pBuffer, 0, IntPtr.Zero);
			if (pBuffer != IntPtr.Zero) {
				// The return value is the character count, which is used directly as the string
				// length.
				if (retFormat > 0) buffer = Marshal.PtrToStringAuto(pBuffer, retFormat);
				FreeHLocal(ref pBuffer); }
			// Trailing carriage returns and line feeds are trimmed. System text "Access is
			// denied.\r\n" has length 19 and trims to 17, giving "Access is denied. (0x5)" for
			// code 5. A failed or empty lookup yields "Unknown error." followed by the hex code.
			if (buffer != null && retFormat > 0) {
				for (; retFormat > 0 && (buffer[(retFormat - 1)] == '\r' || buffer[(retFormat - 1)] == '\n');  retFormat--);
				buffer = buffer.Substring(0, retFormat);
			} else buffer = "Unknown error.";
			return String.Format("{0} (0x{1:X})", buffer, nErrorCode);
		}
		/// <summary>
		/// A zero pointer yields null. Otherwise exactly size bytes are copied, and the caller must
		/// ensure the block holds at least that many.
		/// </summary>
		static internal byte[] ReadMemory(IntPtr hMem, int size) { 
			if (hMem == IntPtr.Zero)
				return null;
			byte[] retBuffer = new byte[size];
			Marshal.Copy(hMem, retBuffer, 0, size);
			return retBuffer; }
	}
}
#pragma warning restore 1591
