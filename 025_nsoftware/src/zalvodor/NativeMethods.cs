/*
 * Wraps native Windows calls for local memory, timing, last-error codes, system error text and
 * qWAVE socket QoS flows behind static helpers. Most helpers switch on
 * Environment.OSVersion.Platform to call either the desktop Kernel32 import or the matching
 * coredll import, and throw SystemException on any other platform. The QoS wrappers first check
 * for Win32NT with major version 6 or later. ConfigureSocketQos chains them: it creates a QoS
 * handle if needed, removes an earlier flow, adds the connected socket to a new flow and may set a
 * DSCP value. The caller keeps the handle and flow ID through ref parameters across calls.
 */
using nsoftware.Sys.Internal.Public;

using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;

namespace zalvodor {
#pragma warning disable 1591

  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class NativeMethods {

      private const string Kernel32           = "Kernel32.dll";
      private const string coreDLL            = "coredll.dll";
      private const string User32DLL          = "user32.dll";
      private const string qwaveDLL           = "qwave.dll";

      /// <summary>
      /// Flags for LocalAlloc; LPTR combines fixed memory with zero-initialisation, so every block
      /// from AllocateLocalMemory starts zeroed.
      /// </summary>
      private const int LMEM_FIXED = 0x0000;
      private const int LMEM_MOVEABLE = 0x0002;
      private const int LMEM_ZEROINIT = 0x0040;
      private const int LPTR = (LMEM_FIXED | LMEM_ZEROINIT);

      /// <summary>
      /// Flags for FormatMessage; FormatErrorMessage combines only FROM_SYSTEM, ALLOCATE_BUFFER and
      /// IGNORE_INSERTS.
      /// </summary>
      private const int FORMAT_MESSAGE_ALLOCATE_BUFFER  = 0x0100;
      private const int FORMAT_MESSAGE_ARGUMENT_ARRAY   = 0x2000;
      private const int FORMAT_MESSAGE_FROM_HMODULE     = 0x0800;
      private const int FORMAT_MESSAGE_FROM_STRING      = 0x0400;
      private const int FORMAT_MESSAGE_FROM_SYSTEM      = 0x1000;
      private const int FORMAT_MESSAGE_IGNORE_INSERTS   = 0x0200;
      private const int FORMAT_MESSAGE_MAX_WIDTH_MASK   = 0x00FF;

      internal static byte[] SharedBuffer;

  //********************************************************  QWAVE PORTION

      [StructLayout(LayoutKind.Sequential)]
      internal struct QosVersion {
          /// <summary>
          /// Sequential layout keeps these two fields in declared order for marshalling to
          /// QOSCreateHandle; ConfigureSocketQos fills in 1.0.
          /// </summary>
          public ushort MajorVersion;
          public ushort MinorVersion;
      }

      /// <summary>
      /// The qwave imports are private and are reached only through the wrappers further down,
      /// which check the OS version first.
      /// </summary>
      [DllImport(qwaveDLL, CharSet=CharSet.Auto)]
      extern static private bool QOSCreateHandle(ref QosVersion Version, ref IntPtr QOSHandle);

      [DllImport(qwaveDLL, CharSet=CharSet.Auto)]
      extern static private bool QOSCloseHandle(IntPtr QOSHandle);

      [DllImport(qwaveDLL, CharSet=CharSet.Auto)]
      extern static private bool QOSAddSocketToFlow(IntPtr         QOSHandle,
                                                     IntPtr         SocketHandle,
                                                     byte[]         DestAddr,
                                                     short          TrafficType,
                                                     int            Flags,
                                                     ref int       FlowID);
      [DllImport(qwaveDLL, CharSet=CharSet.Auto)]
      extern static private bool QOSRemoveSocketFromFlow(IntPtr QOSHandle,
                                                         IntPtr SocketHandle,
                                                         int    FlowID,
                                                         int    _Reserved);

      [DllImport(qwaveDLL, CharSet=CharSet.Auto)]
      extern static private bool QOSSetFlow(IntPtr          QOSHandle,
                                            int              FlowID,
                                            int              OperationId,
                                            int              Size,
                                            byte[]           Buffer,
                                            int              IOFlags,
                                            IntPtr           Overlapped);

  //********************************************************  WinForm PORTION

    [DllImport(User32DLL, CharSet=CharSet.Auto, EntryPoint="RegisterWindowMessage")]
    extern static internal int RegisterWindowMessage(string lpString);

    /// <summary>
    /// These two user32 imports are internal and are called directly, with no platform switch.
    /// </summary>
    [DllImport(User32DLL, CharSet=CharSet.Auto, EntryPoint="PostMessage")]
    extern static internal bool PostMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

    //********************************************************  GENERAL PORTION

      [DllImport(Kernel32, EntryPoint="LocalAlloc")]
      extern static private IntPtr LocalAlloc(int uFlags, int uBytes);

      /// <summary>
      /// Each Kernel32 import has a coredll twin with the same entry point, and the wrappers below
      /// choose between them by platform.
      /// </summary>
      [DllImport(coreDLL, EntryPoint="LocalAlloc")]
      extern static private IntPtr LocalAlloc_ce(int uFlags, int uBytes);

      [DllImport(Kernel32, EntryPoint="LocalFree")]
      extern static private IntPtr LocalFree(IntPtr buff);

      [DllImport(coreDLL, EntryPoint="LocalFree")]
      extern static private IntPtr LocalFree_ce(IntPtr buff);

      [DllImport(Kernel32, EntryPoint="QueryPerformanceCounter")]
      extern static private bool QueryPerformanceCounter(ref long x);

      [DllImport(coreDLL, EntryPoint="QueryPerformanceCounter")]
      extern static private bool QueryPerformanceCounter_ce(ref long x);

      [DllImport(Kernel32, EntryPoint="QueryPerformanceFrequency")]
      extern static private bool QueryPerformanceFrequency(ref long x);

      [DllImport(coreDLL, EntryPoint="QueryPerformanceFrequency")]
      extern static private bool QueryPerformanceFrequency_ce(ref long x);

      [DllImport(Kernel32, EntryPoint="GetLastError")]
      extern static private int GetLastError();

      [DllImport(coreDLL, EntryPoint="GetLastError")]
      extern static private int GetLastError_ce();

      [DllImport(Kernel32, EntryPoint="SetLastError")]
      extern static private void SetLastError(int error);

      [DllImport(coreDLL, EntryPoint="SetLastError")]
      extern static private void SetLastError_ce(int error);

      [DllImport(Kernel32, CharSet=CharSet.Auto, EntryPoint="FormatMessage")]
      extern static private int FormatMessage(int flags, IntPtr source, int msgid,
                                                int langid, ref IntPtr buffer, int size,
                                                IntPtr args);

      [DllImport(coreDLL, CharSet=CharSet.Auto, EntryPoint="FormatMessage")]
      extern static private int FormatMessage_ce(int flags, IntPtr source, int msgid,
                                                int langid, ref IntPtr buffer, int size,
                                                IntPtr args);

      /// <summary>
      /// Returns a zero-filled block of cb bytes; the caller must release it with FreeLocalMemory.
      /// A null result from LocalAlloc is turned into a CSystemException built from the last error
      /// code.
      /// </summary>
      static internal IntPtr AllocateLocalMemory(int cb) {
          IntPtr result = IntPtr.Zero;
          switch (Environment.OSVersion.Platform) {
            case PlatformID.Win32NT: result = LocalAlloc(LPTR, cb); break;
            case PlatformID.WinCE: result = LocalAlloc_ce(LPTR, cb); break;
            default: throw new SystemException("AllocHLocal not supported on current operating system (" + Environment.OSVersion.ToString() + ").");
          }

          if (result == IntPtr.Zero) {
              throw new CSystemException(GetLastErrorCode());
          }
          return result;
      }

      /// <summary>
      /// On success the pointer is set to IntPtr.Zero, because LocalFree returns null when it
      /// succeeds and the result is written back through ref. A zero pointer on entry is skipped
      /// and accepted without error.
      /// </summary>
      static internal void FreeLocalMemory(ref IntPtr buffer) {
          if (buffer != IntPtr.Zero)
          {
              // free the buffer
              switch (Environment.OSVersion.Platform)
              {
                case PlatformID.Win32NT: buffer = LocalFree(buffer); break;
                case PlatformID.WinCE: buffer = LocalFree_ce(buffer); break;
                default: throw new SystemException("FreeHLocal not supported on current operating system (" + Environment.OSVersion.ToString() + ").");
              }
          }

          // A non-zero pointer here means LocalFree returned the handle, i.e. the free failed.
          if (buffer != IntPtr.Zero)
          {
              throw new CSystemException(GetLastErrorCode());
          }
      }
      /// <summary>
      /// Returns false instead of throwing on platforms other than Win32NT and WinCE, so callers
      /// can fall back.
      /// </summary>
      static internal bool TryReadPerformanceCounter(ref long x) {
          switch (Environment.OSVersion.Platform)
          {
            case PlatformID.Win32NT: return QueryPerformanceCounter(ref x);
            case PlatformID.WinCE: return QueryPerformanceCounter_ce(ref x);
            default: return false;
          }
      }
      static internal bool TryReadPerformanceFrequency(ref long x) {
          switch (Environment.OSVersion.Platform) {
            case PlatformID.Win32NT: return QueryPerformanceFrequency(ref x);
            case PlatformID.WinCE: return QueryPerformanceFrequency_ce(ref x);
            default: return false;
          }
      }
      /// <summary>
      /// Builds a millisecond count from the performance counter on Win32NT and falls back to
      /// DateTime.Now on other platforms or when either query fails. Example: frequency 10,000,000
      /// and counter 25,000,000,000 give 25,000,000,000 / (10,000,000 / 1000) = 2,500,000 ms.
      /// </summary>
      static internal long GetMonotonicMilliseconds() {
          if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
              return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
          }
          long myFreq = 0, myCounter = 0;
          if (TryReadPerformanceFrequency(ref myFreq) &&
              TryReadPerformanceCounter(ref myCounter)) {
              // Dividing the frequency by 1000 first gives counter ticks per millisecond.
              return myCounter / (myFreq / 1000);
          } else {
              return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
          }
      }
      /// <summary>
      /// Reads the thread's last Win32 error, so it must run right after the failing native call,
      /// before other native calls overwrite the value.
      /// </summary>
      static internal int GetLastErrorCode() {
          switch (Environment.OSVersion.Platform)
          {
            case PlatformID.Win32NT: return GetLastError();
            case PlatformID.WinCE: return GetLastError_ce();
            default: throw new SystemException("GetLastError not supported on current operating system (" + Environment.OSVersion.ToString() + ").");
          }
      }

      static internal void SetLastErrorCode(int error) {
          switch (Environment.OSVersion.Platform)
          {
            case PlatformID.Win32NT: SetLastError(error); break;
            case PlatformID.WinCE: SetLastError_ce(error); break;
            default: throw new SystemException("SetLastError not supported on current operating system (" + Environment.OSVersion.ToString() + ").");
          }
      }
      /// <summary>
      /// Writes zero only when a non-zero error is present.
      /// </summary>
      static internal void ClearLastError() {
          if (GetLastErrorCode() != 0) {
              SetLastErrorCode(0);
          }
      }
      /// <summary>
      /// Forwards all arguments unchanged to the platform's FormatMessage. With ALLOCATE_BUFFER,
      /// the buffer is set to memory that the callee allocated.
      /// </summary>
      static internal int FormatSystemMessage(int flags, IntPtr source, int msgid,
                                             int langid, ref IntPtr buffer, int size,
                                             IntPtr args) {
        switch (Environment.OSVersion.Platform) {
          case PlatformID.Win32NT: return FormatMessage(flags, source, msgid, langid, ref buffer, size, args);
          case PlatformID.WinCE: return FormatMessage_ce(flags, source, msgid, langid, ref buffer, size, args);
          default: throw new SystemException("FormatMessage not supported on current operating system (" + Environment.OSVersion.ToString() + ").");
        }
      }
      /// <summary>
      /// Throws before the native call when the platform is not Win32NT or the major version is
      /// below 6; otherwise returns the qwave result and fills QOSHandle.
      /// </summary>
      static internal bool CreateQosHandle(ref QosVersion Version, ref IntPtr QOSHandle) {
          if ((Environment.OSVersion.Version.Major < 6) || (Environment.OSVersion.Platform != PlatformID.Win32NT))
            throw new SystemException("QOSCreateHandle not supported on current operating system (" + Environment.OSVersion.ToString() + ").");
          return QOSCreateHandle(ref Version, ref QOSHandle);
      }
      static internal bool CloseQosHandle(IntPtr QOSHandle) {
          if ((Environment.OSVersion.Version.Major < 6) || (Environment.OSVersion.Platform != PlatformID.Win32NT))
            throw new SystemException("QOSCloseHandle not supported on current operating system (" + Environment.OSVersion.ToString() + ").");
          return QOSCloseHandle(QOSHandle);
      }

      /// <summary>
      /// Copies the SocketAddress into a plain byte array of addr.Size bytes, since the native call
      /// takes the address as a byte buffer, and passes the socket's native handle.
      /// </summary>
      static internal bool AddSocketToQosFlow(
          IntPtr QOSHandle,
          Socket SocketHandle,
          SocketAddress addr,
          short TrafficType,
          int Flags,
          ref int FlowID)
      {
          if ((Environment.OSVersion.Version.Major < 6) || (Environment.OSVersion.Platform != PlatformID.Win32NT))
            throw new SystemException("QOSAddSocketToFlow not supported on current operating system (" + Environment.OSVersion.ToString() + ").");
          byte[] serial = new byte[addr.Size];
          for (int i = 0; i < serial.Length; i++) {
              serial[i] = addr[i];
          }
          return QOSAddSocketToFlow(QOSHandle, SocketHandle.Handle, serial, TrafficType, Flags, ref FlowID);
      }

      static internal bool RemoveSocketFromQosFlow(
          IntPtr QOSHandle,
          Socket SocketHandle,
          int FlowID,
          int _Reserved)
      {
          if ((Environment.OSVersion.Version.Major < 6) || (Environment.OSVersion.Platform != PlatformID.Win32NT))
            throw new SystemException("QOSRemoveSocketFromFlow not supported on current operating system (" + Environment.OSVersion.ToString() + ").");
          return QOSRemoveSocketFromFlow(QOSHandle, SocketHandle.Handle, FlowID, _Reserved);
      }

      /// <summary>
      /// Passes Buffer.Length as the size, with no I/O flags and no overlapped structure, so the
      /// call runs synchronously.
      /// </summary>
      static internal bool SetQosFlow(
          IntPtr QOSHandle,
          int FlowID,
          int OperationID,
          byte[] Buffer)
      {
          if ((Environment.OSVersion.Version.Major < 6) || (Environment.OSVersion.Platform != PlatformID.Win32NT))
            throw new SystemException("QOSSetFlow not supported on current operating system (" + Environment.OSVersion.ToString() + ").");
          return QOSSetFlow(QOSHandle, FlowID, OperationID, Buffer.Length, Buffer, 0, IntPtr.Zero);
      }


      // Set up QOS Flow on specific endpoint, controlling the traffic type and optional DSCP value.
      static internal void AddSocketToFlow(Socket QOSSocket, Socket conn, ref IntPtr QOSHandle, short trafficType, ref int QOSFlowID) {
          // Passing a null endpoint makes ConfigureSocketQos use conn.RemoteEndPoint as the
          // destination.
          AddSocketToFlowToEndPoint(QOSSocket, conn, (EndPoint)null, ref QOSHandle, trafficType, ref QOSFlowID);
      }

      static internal void AddSocketToFlowToEndPoint(Socket QOSSocket, Socket conn, EndPoint endp, ref IntPtr QOSHandle, short trafficType, ref int QOSFlowID) {
          // Calls with a DSCP value of 0, so only the traffic type is applied.
          ConfigureSocketQos(QOSSocket, conn, endp, ref QOSHandle, trafficType, ref QOSFlowID, 0);
      }

    // endp is optional and when null is referred to by the conn port and host.
      static internal void ConfigureSocketQos(Socket QOSSocket, Socket conn, EndPoint endp, ref IntPtr QOSHandle, short trafficType, ref int QOSFlowID, int dscpValue) {
          // With traffic type 0 and no DSCP value, the method returns before touching the handle
          // or the flow ID.
          if (trafficType==0 && dscpValue==0) {
              // best effort is default, no need to set up
              return;
          }

          // The handle is created once and returned to the caller through ref; later calls reuse
          // it as long as it stays non-zero.
          if (QOSHandle == IntPtr.Zero) {
              // Create a QOS Handle
              QosVersion ver = new QosVersion();

              ver.MajorVersion = 1;
              ver.MinorVersion = 0;

              // A false result throws an exception that includes the last error code; QOSHandle is
              // left as the native call set it.
              if(!NativeMethods.CreateQosHandle(ref ver, ref QOSHandle)) {
                    throw new System.Exception("Could not initialize the QOS/QWave subsystem (error " + GetLastErrorCode() + ").");
              }
          }

          // In case flow is already set... remove it.
          if (QOSSocket != null && QOSFlowID != 0) {
              // Any existing flow on QOSSocket is removed and the ID reset to 0 before a new one
              // is added, so the caller holds at most one flow ID at a time.
              NativeMethods.RemoveSocketFromQosFlow(QOSHandle, QOSSocket, QOSFlowID, 0);
              QOSFlowID=0;
          }

          // With conn null, the method stops after creating the handle and removing any old flow.
          if (conn!=null) {
              // Add flow.
              if (!NativeMethods.AddSocketToQosFlow(QOSHandle, conn, endp != null ? endp.Serialize() : conn.RemoteEndPoint.Serialize(), (short)trafficType, 2, ref QOSFlowID)) {
                    // The flow ID is reset to 0 before throwing, so a later call does not try to
                    // remove a flow that was never added.
                    QOSFlowID = 0;
                    throw new System.Exception("Could not set QOS parameters on socket (error " + GetLastErrorCode() + ").");
              }

              // Set DSCP
              if (dscpValue > 0) {
                  // setting dscp value in flow
                  if (!NativeMethods.SetQosFlow(QOSHandle, QOSFlowID, 2, BitConverter.GetBytes(dscpValue))) {
                      // BitConverter.GetBytes on the int yields 4 bytes in machine byte order, so
                      // SetQosFlow passes a size of 4. The flow added above stays in place when
                      // this call fails.
                      throw new System.Exception("Could not set QOS DSCP Value on socket (error " + GetLastErrorCode() + ").");
                  }
              }
          }
      }

      /// <summary>
      /// Must be called before any other native call, for the same reason as GetLastErrorCode.
      /// </summary>
      static internal string GetLastErrorMessage() {
          return FormatErrorMessage(GetLastErrorCode());
      }

      /// <summary>
      /// Get an error message for an operating system error code.
      /// </summary>
      /// <param name="result">An operating system error code</param>
      /// <returns>A message describing the error</returns>
      static internal string FormatErrorMessage(int result)
      {
          // FormatMessage allocates the text buffer itself because of ALLOCATE_BUFFER, so the
          // buffer is freed here with FreeLocalMemory.
          string resultMsg;
          int flags = FORMAT_MESSAGE_FROM_SYSTEM |
                      FORMAT_MESSAGE_ALLOCATE_BUFFER |
                      FORMAT_MESSAGE_IGNORE_INSERTS;
          resultMsg = null;
          IntPtr buffer = IntPtr.Zero;
          int len = FormatSystemMessage(flags, IntPtr.Zero, result, 0, ref buffer, 0, IntPtr.Zero);
          if (buffer != IntPtr.Zero)
          {
              // len is the character count FormatMessage returned, and it excludes the terminating
              // null.
              if (len > 0) resultMsg = Marshal.PtrToStringAuto(buffer, len);
              FreeLocalMemory(ref buffer);
          }
          // Trailing carriage returns and line feeds are stripped. Example: "text\r\n" with len 6
          // becomes "text" with len 4. When no text is produced, "Unknown error." is used instead.
          if (resultMsg != null && len > 0)
          {
              while( resultMsg[len-1] == '\r' || resultMsg[len-1] == '\n' )
              {
                  len--;
              }
              resultMsg = resultMsg.Substring(0, len);
          }
          else
              resultMsg = "Unknown error.";

          // The code is appended in hexadecimal, so error 5 gives "... (0x5)" and a negative
          // HRESULT-style int shows as its eight-digit two's-complement form.
          return String.Format("{0} (0x{1:X})", resultMsg, result);
      }

      /// <summary>
      /// Returns null for a zero pointer; otherwise copies exactly size bytes, which the caller
      /// must ensure are readable. The source memory is neither freed nor changed.
      /// </summary>
      static internal byte[] ReadLocalBytes(IntPtr srcPtr, int size)
      {
        if (srcPtr == IntPtr.Zero) return null;

        byte[] destArray = new byte[size];
        Marshal.Copy(srcPtr, destArray, 0, size);
        return destArray;
      }

      static internal IntPtr CopyBytesToLocal(byte[] srcArray)
      {
        // srcArray must be non-null here, since its Length is read before the range method's null
        // check.
        return CopyBytesToLocalRange(srcArray, 0, srcArray.Length);
      }

      /// <summary>
      /// Returns IntPtr.Zero for a null array; otherwise the caller owns a new zero-initialised
      /// block of size bytes and must free it with FreeLocalMemory. offset plus size must lie
      /// within srcArray, or Marshal.Copy throws after the block has been allocated.
      /// </summary>
      static internal IntPtr CopyBytesToLocalRange(byte[] srcArray, int offset, int size)
      {
        if (srcArray == null) return IntPtr.Zero;

        IntPtr destPtr = AllocateLocalMemory(size);
        Marshal.Copy(srcArray, offset, destPtr, size);
        return destPtr;
      }

  }
#pragma warning restore 1591

}
