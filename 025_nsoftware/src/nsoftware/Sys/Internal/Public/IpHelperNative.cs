/*
 * Declares platform-invoke bindings to the ICMP echo functions in iphlpapi. Each function is
 * wrapped in a static method that picks a binding by Environment.OSVersion.Platform: Win32NT and
 * WinCE are supported, and every other platform raises SystemException. Both bindings of each
 * function name the same library and entry point, so the choice only decides which extern
 * declaration is called. The handle from IcmpCreateFile is what IcmpSendEcho and IcmpCloseHandle
 * take, so a caller opens it first and closes it last. The remaining methods pass straight through
 * to Environment, Marshal.Copy, string.Format, Dns.Resolve and DateTime.AddSeconds.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// Hidden from editor completion; holds only static members.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class IpHelperNative
	{
        /// <summary>
        /// Library name without extension; the platform loader resolves it to the system iphlpapi
        /// library.
        /// </summary>
        private const string IPHLPAPI = "iphlpapi";

        [DllImport(IPHLPAPI, EntryPoint = "IcmpCreateFile")]
        public static extern IntPtr IcmpCreateFileNT();

        [DllImport(IPHLPAPI, EntryPoint = "IcmpCreateFile")]
        public static extern IntPtr IcmpCreateFileCE();

        [DllImport(IPHLPAPI, EntryPoint = "IcmpCloseHandle")]
        public static extern bool IcmpCloseHandleNT(IntPtr handle);

        [DllImport(IPHLPAPI, EntryPoint = "IcmpCloseHandle")]
        public static extern bool IcmpCloseHandleCE(IntPtr handle);

        /// <summary>
        /// requestSize is a short, so a payload longer than 32767 bytes cannot be described.
        /// Replies land in the caller-supplied replyBuffer of replySize bytes, and timeout is in
        /// milliseconds.
        /// </summary>
        [DllImport(IPHLPAPI, EntryPoint = "IcmpSendEcho")]
        public static extern int IcmpSendEchoNT([In] IntPtr handle, int destAddress, Byte[] requestData,	short requestSize, 
                                                ref ip_option_information options,	IntPtr replyBuffer,	int replySize, 
                                                int timeout);

        [DllImport(IPHLPAPI, EntryPoint = "IcmpSendEcho")]
        public static extern int IcmpSendEchoCE([In] IntPtr handle, int destAddress, Byte[] requestData,	short requestSize, 
                                                ref ip_option_information options,	IntPtr replyBuffer,	int replySize, 
                                                int timeout);

        public static IntPtr IcmpCreateFile()
        {
            // Read on each call rather than cached, so every wrapper checks the platform afresh.
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                    return IcmpCreateFileNT();
                case PlatformID.WinCE:
                    return IcmpCreateFileCE();
                // Win32Windows, Unix, MacOSX and any other platform value fall here; the message
                // carries the full OSVersion text.
                default:
                    string message = string.Format("IcmpCreateFile not supported on current operating system ({0}).", Environment.OSVersion.ToString());
                    throw new SystemException(message);
            }
        }

        public static bool IcmpCloseHandle(IntPtr handle)
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                    return IcmpCloseHandleNT(handle);
                case PlatformID.WinCE:
                    return IcmpCloseHandleCE(handle);
                default:
                    string message = string.Format("IcmpCloseHandle not supported on current operating system ({0}).", Environment.OSVersion.ToString());
                    throw new SystemException(message);
            }
        }

        /// <summary>
        /// Arguments pass through unchanged; options goes by reference so the native side works on
        /// the caller's structure.
        /// </summary>
        public static int IcmpSendEcho([In] IntPtr handle, int destAddress, Byte[] requestData,short requestSize,
                                       ref ip_option_information options, IntPtr replyBuffer, int replySize, int timeout)
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                    return IcmpSendEchoNT(handle, destAddress, requestData, requestSize, ref options, replyBuffer, replySize, timeout);
                case PlatformID.WinCE:
                    return IcmpSendEchoCE(handle, destAddress, requestData, requestSize, ref options, replyBuffer, replySize, timeout);
                default:
                    string message = string.Format("IcmpSendEcho not supported on current operating system ({0}).", Environment.OSVersion.ToString());
                    throw new SystemException(message);
            }
        }

        /// <summary>
        /// Returns Environment.OSVersion, the same value the three wrappers switch on.
        /// </summary>
        internal static OperatingSystem GetOperatingSystem(int tag1, char tag2)
        {
            return Environment.OSVersion;
        }

        /// <summary>
        /// Marshal.Copy throws if startIndex plus length runs past destination; source must point
        /// at length readable bytes.
        /// </summary>
        internal static void CopyBytesFromPointer(IntPtr source, byte[] destination, int startIndex, int length, char tag1, short tag2)
        {
            Marshal.Copy(source, destination, startIndex, length);
        }

        /// <summary>
        /// format must be a string at runtime, or the cast through object throws
        /// InvalidCastException. Arguments fill {0}, {1} and {2} in parameter order, so {0} takes
        /// the T2 value and {1} the T1 value.
        /// </summary>
        internal static string FormatString<T0, T1, T2, T3>(T0 format, T2 arg0, T1 arg1, T3 arg2, char tag1, char tag2) where T0 : class
        {
            return string.Format((string)(object)format, arg0, arg1, arg2);
        }

        /// <summary>
        /// host must be a string at runtime for the cast to succeed; the lookup blocks until it
        /// completes.
        /// </summary>
        internal static IPHostEntry ResolveHost<T0>(T0 host, short tag1, char tag2) where T0 : class
        {
            return Dns.Resolve((string)(object)host);
        }

        /// <summary>
        /// date is taken by reference but left unchanged; the shifted value is returned, so
        /// 10:00:00 plus 90 seconds gives 10:01:30.
        /// </summary>
        internal static DateTime AddSecondsToDate(ref DateTime date, double seconds, char tag1, char tag2)
        {
            return date.AddSeconds(seconds);
        }
    }
}
