/*
 * Wraps the ICMP create, send-echo and close functions behind a platform check, importing each NT
 * and CE variant from iphlpapi. Each wrapper calls CSys.GetPlatform and forwards to the matching
 * import on Win32NT or WinCE. On any other platform it falls out of the switch and throws a
 * SystemException that names the platform. Handles from IcmpCreateFile are used by IcmpSendEcho
 * and released by IcmpCloseHandle.
 */
namespace nsoftware.Sys.Internal.Public
{
    using nsoftware.Sys;
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    [EditorBrowsable(EditorBrowsableState.Never)]
    sealed class IpHlpApiNativeMethods
    {
        const string IPHLPAPI = "iphlpapi";

        /// <summary>
        /// The NT and CE imports name the same export in the same library, so the switches below
        /// decide only whether a call is allowed, not which native code runs.
        /// </summary>
        [DllImport(IPHLPAPI, EntryPoint = "IcmpCreateFile")]
        public static extern IntPtr IcmpCreateFileNT();

        [DllImport(IPHLPAPI, EntryPoint = "IcmpCreateFile")]
        public static extern IntPtr IcmpCreateFileCE();

        [DllImport(IPHLPAPI, EntryPoint = "IcmpCloseHandle")]
        public static extern bool IcmpCloseHandleNT(IntPtr handle);

        [DllImport(IPHLPAPI, EntryPoint = "IcmpCloseHandle")]
        public static extern bool IcmpCloseHandleCE(IntPtr handle);

        [DllImport(IPHLPAPI, EntryPoint = "IcmpSendEcho")]
        public static extern int IcmpSendEchoNT(IntPtr handle, int destAddress, byte[] requestData, short requestSize, ref ip_option_information options, IntPtr replyBuffer, int replySize, int timeout);

        [DllImport(IPHLPAPI, EntryPoint = "IcmpSendEcho")]
        public static extern int IcmpSendEchoCE(IntPtr handle, int destAddress, byte[] requestData, short requestSize, ref ip_option_information options, IntPtr replyBuffer, int replySize, int timeout);

        public static IntPtr IcmpCreateFile()
        {
            // The switch has no default, so any platform other than Win32NT or WinCE drops through
            // to the throw after it.
            switch (CSys.GetPlatform())
            {
                case PlatformID.Win32NT:
                    return IcmpCreateFileNT();

                case PlatformID.WinCE:
                    return IcmpCreateFileCE();
            }
            // GetPlatform is called again for the message, so on Win32Windows the message would
            // end with "(Win32Windows).".
            string message = "IcmpCreateFile not supported on current operating system (" + CSys.GetPlatform().ToString() + ").";
            throw new SystemException(message);
        }

        public static bool IcmpCloseHandle(IntPtr handle)
        {
            switch (CSys.GetPlatform())
            {
                case PlatformID.Win32NT:
                    return IcmpCloseHandleNT(handle);

                case PlatformID.WinCE:
                    return IcmpCloseHandleCE(handle);
            }
            string message = "IcmpCloseHandle not supported on current operating system (" + CSys.GetPlatform().ToString() + ").";
            throw new SystemException(message);
        }

        /// <summary>
        /// Returns the count of echo replies written to replyBuffer, or 0 when none came back or
        /// the call failed.
        /// </summary>
        public static int IcmpSendEcho(IntPtr handle, int destAddress, byte[] requestData, short requestSize, ref ip_option_information options, IntPtr replyBuffer, int replySize, int timeout)
        {
            switch (CSys.GetPlatform())
            {
                case PlatformID.Win32NT:
                    return IcmpSendEchoNT(handle, destAddress, requestData, requestSize, ref options, replyBuffer, replySize, timeout);

                case PlatformID.WinCE:
                    return IcmpSendEchoCE(handle, destAddress, requestData, requestSize, ref options, replyBuffer, replySize, timeout);
            }
            string message = "IcmpSendEcho not supported on current operating system (" + CSys.GetPlatform().ToString() + ").";
            throw new SystemException(message);
        }
    }
}
