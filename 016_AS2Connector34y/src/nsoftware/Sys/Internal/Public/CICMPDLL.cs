/*
 * Routes ICMP echo calls to the native library that matches the running Windows platform. Each
 * public method asks CSys.GetPlatform for the platform and calls the import bound to icmp on
 * Win32NT or to iphlpapi on WinCE. On any other platform it throws a SystemException that names
 * the platform. A caller creates a handle with IcmpCreateFile, sends echoes through IcmpSendEcho
 * with that handle, and releases it with IcmpCloseHandle.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    sealed class CICMPDLL
    {
        /// <summary>
        /// The library names carry no extension; the Windows loader appends .dll, so these resolve
        /// to icmp.dll and iphlpapi.dll.
        /// </summary>
        const string ICMPDLL_NT = "icmp";
        const string IPHLPAPI_CE = "iphlpapi";
        
        [DllImport(ICMPDLL_NT, EntryPoint = "IcmpCreateFile")]
        public static extern IntPtr IcmpCreateFileNT();
        
        [DllImport(IPHLPAPI_CE, EntryPoint = "IcmpCreateFile")]
        public static extern IntPtr IcmpCreateFileCE();
        
        [DllImport(ICMPDLL_NT, EntryPoint = "IcmpCloseHandle")]
        public static extern bool IcmpCloseHandleNT(IntPtr handle);
        
        [DllImport(IPHLPAPI_CE, EntryPoint = "IcmpCloseHandle")]
        public static extern bool IcmpCloseHandleCE(IntPtr handle);
        
        /// <summary>
        /// destAddress is an IPv4 address packed into an int, and replyBuffer must hold the replies
        /// plus the request data. The result is the number of replies stored, with 0 meaning none
        /// arrived or the call failed.
        /// </summary>
        [DllImport(ICMPDLL_NT, EntryPoint = "IcmpSendEcho")]
        public static extern int IcmpSendEchoNT(IntPtr handle,
            int destAddress,
            byte[] requestData,
            short requestSize,
            ref ip_option_information options,
            IntPtr replyBuffer,
            int replySize,
            int timeout);

        [DllImport(IPHLPAPI_CE, EntryPoint = "IcmpSendEcho")]
        public static extern int IcmpSendEchoCE(IntPtr handle,
            int destAddress,
            byte[] requestData,
            short requestSize,
            ref ip_option_information options,
            IntPtr replyBuffer,
            int replySize,
            int timeout);

        public static IntPtr IcmpCreateFile()
        {
            // The platform is read on every call, so no library choice is cached between calls.
            switch (nsoftware.Sys.Internal.Public.CSys.GetPlatform())
            {
                case PlatformID.Win32NT:
                    return nsoftware.Sys.Internal.Public.CICMPDLL.IcmpCreateFileNT();
                case PlatformID.WinCE:
                    return nsoftware.Sys.Internal.Public.CICMPDLL.IcmpCreateFileCE();
                default:
                    // On Unix, for example, the message ends with "(Unix).".
                    string s = "IcmpCreateFile not supported on current operating system (" + nsoftware.Sys.Internal.Public.CSys.GetPlatform().ToString() + ").";
                    throw new SystemException(s);
            }
        }

        public static bool IcmpCloseHandle(IntPtr handle)
        {
            // A handle has to be closed through the same branch that created it, because the NT
            // and CE imports come from different libraries.
            switch (nsoftware.Sys.Internal.Public.CSys.GetPlatform())
            {
                case PlatformID.Win32NT:
                    return nsoftware.Sys.Internal.Public.CICMPDLL.IcmpCloseHandleNT(handle);
                case PlatformID.WinCE:
                    return nsoftware.Sys.Internal.Public.CICMPDLL.IcmpCloseHandleCE(handle);
                default:
                    string s = "IcmpCloseHandle not supported on current operating system (" + nsoftware.Sys.Internal.Public.CSys.GetPlatform().ToString() + ").";
                    throw new SystemException(s);
            }
        }

        public static int IcmpSendEcho(IntPtr handle, int destAddress, byte[] requestData,
            short requestSize, ref ip_option_information options, IntPtr replyBuffer, int replySize, int timeout)
        {
            // requestSize is a short, so at most 32767 bytes of request data can be described.
            switch (nsoftware.Sys.Internal.Public.CSys.GetPlatform())
            {
                case PlatformID.Win32NT:
                    return nsoftware.Sys.Internal.Public.CICMPDLL.IcmpSendEchoNT(handle, destAddress, requestData,
                                       requestSize, ref options, replyBuffer, replySize, timeout);
                case PlatformID.WinCE:
                    return nsoftware.Sys.Internal.Public.CICMPDLL.IcmpSendEchoCE(handle, destAddress, requestData,
                     requestSize, ref options, replyBuffer, replySize, timeout);
                default:
                    string s = "IcmpSendEcho not supported on current operating system (" + nsoftware.Sys.Internal.Public.CSys.GetPlatform().ToString() + ").";
                    throw new SystemException(s);
            }
        }
    }
}
