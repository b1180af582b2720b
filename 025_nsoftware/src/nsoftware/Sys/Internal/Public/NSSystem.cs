/*
 * Groups static pass-through helpers for native memory, last-error reporting, timing counters, QOS
 * flow updates and system time, most forwarding to NativeMethods or Win32Platform, along with
 * small helpers over Marshal, strings, ArrayList and sockets. CAPIBlob wraps one CryptBlobHolder
 * created in its constructor and forwards allocation, name encoding and blob retrieval to it.
 * CSystemException takes its message either from a given error code or, with no argument, from the
 * last error message. Apart from that holder, no state is kept here, so the order of calls such as
 * allocating, reading and freeing is left to callers and the native wrappers.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.ComponentModel;
using zalvodor;
using System.Collections;
using System.Diagnostics;

namespace nsoftware.Sys.Internal.Public {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class NSSystem {
        /// <summary>
        /// Yields only the major component, so a version of 6.1 returns 6.
        /// </summary>
        internal static int I(Version version, int reserved1, int reserved2) {
            return version.Major;
        }

        public static IntPtr AllocHLocal(int size) {
            return NativeMethods.AllocateLocalMemory(size);
        }
        
        public static void ClearLastError() {
            NativeMethods.ClearLastError();
        }
        
        public static string FormatLastError() {
            return NativeMethods.GetLastErrorMessage();
        }

        public static string FormatMessage(int messageId) {
            return NativeMethods.FormatErrorMessage(messageId);
        }
        
        /// <summary>
        /// hMem is passed by ref so the wrapper can update the caller's own handle variable.
        /// </summary>
        public static void FreeHLocal(ref IntPtr hMem) {
            NativeMethods.FreeLocalMemory(ref hMem);
        }

        public static int GetLastError() {
            return NativeMethods.GetLastErrorCode();
        }
        
        public static byte [] PtrToByteArray(IntPtr ptr, int size) {
            return NativeMethods.ReadLocalBytes(ptr, size);
        }
        
        public static bool QueryPerformanceCounter(ref long lpPerformanceCount) {
            return NativeMethods.TryReadPerformanceCounter(ref lpPerformanceCount);
        }
        
        public static bool QueryPerformanceFrequency(ref long lpFrequency) {
            return NativeMethods.TryReadPerformanceFrequency(ref lpFrequency);
        }
        
        public static bool QOSCloseHandle(IntPtr hQOSHandle) {
            return NativeMethods.CloseQosHandle(hQOSHandle);
        }
        
        /// <summary>
        /// The three overloads pass on progressively more: this one no endpoint, the next an
        /// endpoint, the last also a DSCP value; hQOSHandle and QOSLastFlowId are by ref so the
        /// caller's handle and last flow id can change across calls.
        /// </summary>
        public static void UpdateQOS(Socket oldSocket, Socket newSocket, ref IntPtr hQOSHandle, short QOSTrafficType, ref int QOSLastFlowId) {
            NativeMethods.AddSocketToFlow(oldSocket, newSocket, ref hQOSHandle, QOSTrafficType, ref QOSLastFlowId);
        }
        
        public static void UpdateQOS(Socket oldSocket, Socket newSocket, EndPoint ep, ref IntPtr hQOSHandle, short QOSTrafficType, ref int QOSLastFlowId) {
            NativeMethods.AddSocketToFlowToEndPoint(oldSocket, newSocket, ep, ref hQOSHandle, QOSTrafficType, ref QOSLastFlowId);
        }
		public static void UpdateQOS(Socket oldSocket, Socket newSocket, EndPoint ep, ref IntPtr hQOSHandle, short QOSTrafficType, ref int QOSLastFlowId, int QOSDSCPValue) {
			NativeMethods.ConfigureSocketQos(oldSocket, newSocket, ep, ref hQOSHandle, QOSTrafficType, ref QOSLastFlowId, QOSDSCPValue);
		}

        /// <summary>
        /// Marshal.Copy writes length chars from source starting at startIndex; it throws if
        /// startIndex plus length runs past the array, and destination must have room for length
        /// chars of two bytes each.
        /// </summary>
        internal static void CopyCharsToUnmanaged(char[] source, int startIndex, IntPtr destination, int length, char reserved1, int reserved2) {
            Marshal.Copy(source, startIndex, destination, length);
        }

        /// <summary>
        /// Reads four bytes at ptr itself, with no offset, as a 32-bit integer.
        /// </summary>
        internal static int ReadIntFromPointer(IntPtr ptr, short reserved1, int reserved2) {
            return Marshal.ReadInt32(ptr);
        }

        /// <summary>
        /// Same copy as the char version but one byte per element, so exactly length bytes land at
        /// destination.
        /// </summary>
        internal static void CopyBytesToUnmanaged(byte[] source, int startIndex, IntPtr destination, int length, int reserved1, char reserved2) {
            Marshal.Copy(source, startIndex, destination, length);
        }

        internal static Process FindCurrentProcess(char reserved1, int reserved2) {
            return Process.GetCurrentProcess();
        }

        /// <summary>
        /// The as cast turns a non-string argument into null, so such a call throws
        /// NullReferenceException; Split keeps empty entries, so "a,,b" split on ',' gives "a", ""
        /// and "b".
        /// </summary>
        internal static string[] SplitString<T0>(T0 text, char[] separators, int reserved1, char reserved2) where T0 : class {
            return (text as string).Split(separators);
        }

        /// <summary>
        /// ArrayList.ToArray builds an array of the given element type and throws
        /// InvalidCastException if any element can't be stored in it.
        /// </summary>
        internal static Array ToArrayOfType<T0, T1>(T0 list, T1 type, short reserved1, int reserved2) where T0 : ArrayList where T1 : Type {
            return list.ToArray(type);
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class RtlLib {
        public static string FormatLastError() {
            return Win32Platform.GetLastErrorMessage();
        }
        
        public static int GetLastError() {
            return Win32Platform.GetLastErrorCode();
        }
        
        public static bool GetSystemTime(ref SYSTEMTIME lpSystemTime) {
            return Win32Platform.GetSystemTimeSafe(ref lpSystemTime);
        }
        
        public static bool SystemTimeToFileTime(ref SYSTEMTIME lpSystemTime, ref MYFILETIME lpFileTime) {
            return Win32Platform.ConvertSystemTimeToFileTime(ref lpSystemTime, ref lpFileTime);
        }
        
        public static int GetWin32NTVersion() {
            return Win32Platform.GetWindowsVersion();
        }
        
        public static bool IsServerOS() {
            return Win32Platform.IsWorkstation();
        }

        /// <summary>
        /// A non-string format becomes null through the as cast and string.Format then throws; arg0
        /// fills {0} and arg1 fills {1}, so "{0}-{1}" with 3 and 4 gives "3-4".
        /// </summary>
        internal static string FormatString<T0, T1, T2>(T1 format, T0 arg0, T2 arg1, int reserved1, int reserved2) where T1 : class {
            return string.Format(format as string, arg0, arg1);
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class CAPIBlob {
        /// <summary>
        /// Set in the constructor, so the forwarding methods below never reach a null holder.
        /// </summary>
        private CryptBlobHolder blob = null;

        public CAPIBlob() {
            blob = new CryptBlobHolder();
        }
        
        public void Allocate(int size) {
            blob.Allocate(size);
        }

        public CRYPT_BLOB GetBlob() {
            return blob.GetBlob();
        }
        
        public void EncodeName(string name) {
            blob.EncodeName(name);
        }

        /// <summary>
        /// offset counts bytes from ptr, so offset 2 reads the second 16-bit value.
        /// </summary>
        internal static short ReadShortFromPointer(IntPtr ptr, int offset, char reserved1, short reserved2) {
            return Marshal.ReadInt16(ptr, offset);
        }

        /// <summary>
        /// ToLower applies the current culture's casing rules; a non-string argument becomes null
        /// and throws.
        /// </summary>
        internal static string ToLowerString<T0>(T0 text, char reserved1, char reserved2) where T0 : class {
            return (text as string).ToLower();
        }

        /// <summary>
        /// DateTime.Now gives local time, not UTC.
        /// </summary>
        internal static DateTime GetCurrentTime(char reserved1, char reserved2) {
            return DateTime.Now;
        }

        /// <summary>
        /// Size is the number of bytes in the serialized socket address.
        /// </summary>
        internal static int GetSocketAddressSize<T0>(T0 address, char reserved1, short reserved2) where T0 : SocketAddress {
            return address.Size;
        }
    }
    

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class CSystemException : Exception {
        /// <summary>
        /// Stays 0 when the parameterless constructor is used, so GetCode returns 0 there even
        /// though the message describes the last error.
        /// </summary>
        private int errorCode = 0;
        public CSystemException(int errorCode) : base(NativeMethods.FormatErrorMessage(errorCode)) {
            this.errorCode = errorCode;
        }

        public CSystemException() : base(NativeMethods.GetLastErrorMessage()) {}
        
        public int GetCode() {
            return errorCode;
        }

        /// <summary>
        /// index must lie inside the string or the indexer throws IndexOutOfRangeException; a
        /// non-string argument becomes null and throws.
        /// </summary>
        internal static char GetCharAt<T0>(T0 text, int index, short reserved1, char reserved2) where T0 : class {
            return (text as string)[index];
        }

        internal static IPAddress[] GetAddressList<T0>(T0 hostEntry, short reserved1, int reserved2) where T0 : IPHostEntry {
            return hostEntry.AddressList;
        }

        /// <summary>
        /// ArrayList.Add returns the index the new item received, so adding to a list of two items
        /// returns 2.
        /// </summary>
        internal static int AddAndGetIndex<T0, T1>(T0 list, T1 item, int reserved1, int reserved2) where T0 : ArrayList {
            return list.Add(item);
        }

        /// <summary>
        /// The returned pointer is only usable while the memory that ptr refers to stays allocated.
        /// </summary>
        internal static unsafe void* ToVoidPointer(ref IntPtr ptr, short reserved1, int reserved2) {
            return ptr.ToPointer();
        }
    }
}
