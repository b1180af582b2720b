/*
 * Looks up entries in the Winsock service database by service name or by port, copying the native
 * record into a managed servent, and can turn that record's alias list into one space-separated
 * string. Each lookup wraps its single native call in its own WSAStartup/WSACleanup pair, so no
 * Winsock state is kept between calls. A failed startup throws a CSystemException carrying
 * WSAGetLastError. A service that is not found returns default(servent) rather than throwing.
 * ReadAliases and PtrToUtf8String read native memory that the aliases pointer of a looked-up
 * servent leads to.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace SFTPConnector10U
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class ServiceLookup
    {
        [DllImport("Ws2_32.dll", EntryPoint = "WSAStartup")]
        private static extern int WSAStartup(ushort wVersionRequested, IntPtr lpWSAData);

        [DllImport("Ws2_32.dll", EntryPoint = "WSACleanup")]
        private static extern int WSACleanup();

        [DllImport("Ws2_32.dll", EntryPoint = "getservbyname")]
        private static extern IntPtr getservbyname(string name, string proto);

        [DllImport("Ws2_32.dll", EntryPoint = "getservbyport")]
        private static extern IntPtr getservbyport(short port, string proto);

        [DllImport("Ws2_32.dll", EntryPoint = "WSAGetLastError")]
        private static extern int WSAGetLastError();

        internal static servent GetServiceByName(string name, string proto)
        {
            ContextStructLayout wsaData = new ContextStructLayout();
            // getservbyname only works after a successful WSAStartup. The version word 257 is
            // passed unchanged, and the ContextStructLayout instance supplies the buffer that
            // WSAStartup fills.
            int rc = WSAStartup(257, (IntPtr)(StructBase)wsaData);
            if (rc != 0)
            {
                throw new CSystemException(WSAGetLastError());
            }
            // The default value is what callers receive when the name is unknown, so they must
            // inspect its fields instead of expecting an exception.
            servent ret = default(servent);

            try
            {
                IntPtr buf = getservbyname(name, proto);
                if (buf == IntPtr.Zero)
                {
                    // Returning from inside the try still runs the finally block, so WSACleanup
                    // balances the successful startup on this path too.
                    return ret;
                }
                ret = (servent)Marshal.PtrToStructure(buf, typeof(servent));
                // Only the by-name lookup rewrites the port through AlgorithmSizes.MixShorts.
                // GetServiceByPort returns the port field exactly as it was marshaled.
                ret.port = AlgorithmSizes.MixShorts(ret.port, 860, 808);
            }
            finally
            {
                WSACleanup();
            }
            return ret;
        }

        internal static servent GetServiceByPort(int port, string proto)
        {
            StructBase wsaData = new ContextStructLayout();
            // The startup and cleanup pattern matches GetServiceByName: a failure throws, and a
            // successful start is always paired with WSACleanup in the finally block.
            int rc = WSAStartup(257, (IntPtr)wsaData);
            if (rc != 0)
            {
                throw new CSystemException(WSAGetLastError());
            }
            servent ret = default(servent);

            try
            {
                // The int port is cast to short before encoding, so values above 32767 wrap. For
                // example, 40000 becomes -25536 before CSystemException.EncodeNetworkShort is
                // applied.
                IntPtr buf = getservbyport(CSystemException.EncodeNetworkShort((short)port, 118, 52), proto);
                if (buf == IntPtr.Zero)
                {
                    return ret;
                }
                ret = (servent)Marshal.PtrToStructure(buf, typeof(servent));
            }
            finally
            {
                WSACleanup();
            }
            return ret;
        }

        internal static string ReadAliases(servent structSource)
        {
            // A null first alias pointer means the alias list is empty, which yields an empty
            // string.
            if (Marshal.ReadIntPtr((IntPtr)structSource.aliases) == IntPtr.Zero)
            {
                return "";
            }
            IntPtr ptr = Marshal.ReadIntPtr((IntPtr)structSource.aliases);
            string ret = "";
            while (ptr != IntPtr.Zero)
            {
                if (ret.Length > 0)
                {
                    ret += " ";
                }
                ret = ret + PtrToUtf8String(ptr);
                // The array pointer moves forward by the step that AlgorithmSizes.CombineValues
                // returns, and the loop stops at the first zero entry.
                structSource.aliases = structSource.aliases + AlgorithmSizes.CombineValues(900, 1023);
                ptr = Marshal.ReadIntPtr((IntPtr)structSource.aliases);
            }
            return ret;
        }

        protected static string PtrToUtf8String(IntPtr ptr)
        {
            int len = 0;
            // Counts the bytes before the terminating zero. For example, the bytes 'f','t','p',0
            // give len 3, so the zero itself is never copied.
            while (Marshal.ReadByte(ptr, len) != 0)
            {
                len += 1;
            }
            byte[] buf = new byte[len];
            Marshal.Copy(ptr, buf, 0, len);
            // The bytes are decoded with the encoding that DsaKeyReader.GetEncoding returns for
            // the two given characters.
            string tmp = DsaKeyReader.GetEncoding('\u00C2', '\u00C9').GetString(buf, 0, buf.Length);
            return tmp;
        }
    }
}
