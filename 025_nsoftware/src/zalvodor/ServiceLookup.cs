/*
 * ServiceLookup queries the Winsock services database, by name or by port, through getservbyname
 * and getservbyport. Each lookup runs inside its own WSAStartup and WSACleanup pair, and the
 * cleanup sits in a finally block so it still runs if marshalling throws. A found entry is copied
 * into a managed servent, and GetServiceAliases uses ReadCString to turn its alias list into text.
 */
namespace zalvodor
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;
    using nsoftware.Sys.Internal.Public;

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class ServiceLookup
    {
        [DllImport("Ws2_32.dll", EntryPoint = "WSAStartup")]
        private static extern int WSAStartup(ushort versionRequested, IntPtr wsaData);

        [DllImport("Ws2_32.dll", EntryPoint = "WSACleanup")]
        private static extern int WSACleanup();

        [DllImport("Ws2_32.dll", EntryPoint = "getservbyname")]
        private static extern IntPtr getservbyname(string name, string proto);

        [DllImport("Ws2_32.dll", EntryPoint = "getservbyport")]
        private static extern IntPtr getservbyport(short port, string proto);

        [DllImport("Ws2_32.dll", EntryPoint = "WSAGetLastError")]
        private static extern int WSAGetLastError();

        internal static servent FindServiceByName(string name, string protocol)
        {
            StructBase wsaData = new WsaData();
            // 257 is 0x0101, which asks for Winsock version 1.1, with the major version in the low
            // byte and the minor version in the high byte.
            ushort version = 257;
            if (WSAStartup(version, (IntPtr)wsaData) != 0)
            {
                throw new CSystemException(WSAGetLastError());
            }
            servent entry = default(servent);
            try
            {
                IntPtr ptr = getservbyname(name, protocol);
                // A failed lookup is not treated as an error here; the caller gets
                // default(servent).
                if (ptr == IntPtr.Zero)
                {
                    return entry;
                }
                entry = (servent)Marshal.PtrToStructure(ptr, typeof(servent));
                // Winsock stores the port in network byte order, so on a little-endian host port
                // 80 arrives as 0x5000 and is swapped back to 80.
                entry.port = IPAddress.NetworkToHostOrder(entry.port);
            }
            finally
            {
                WSACleanup();
            }
            return entry;
        }

        internal static servent FindServiceByPort(int port, string protocol)
        {
            StructBase wsaData = new WsaData();
            ushort version = 257;
            if (WSAStartup(version, (IntPtr)wsaData) != 0)
            {
                throw new CSystemException(WSAGetLastError());
            }
            servent entry = default(servent);
            try
            {
                // The port is narrowed to short and put into network order with its bits kept, so
                // on a little-endian host 443 (0x01BB) is passed as 0xBB01, even though that short
                // is negative.
                IntPtr ptr = getservbyport(IPAddress.HostToNetworkOrder((short)port), protocol);
                if (ptr == IntPtr.Zero)
                {
                    return entry;
                }
                entry = (servent)Marshal.PtrToStructure(ptr, typeof(servent));
            }
            finally
            {
                WSACleanup();
            }
            return entry;
        }

        internal static string GetServiceAliases(servent entry)
        {
            // aliases points to an array of string pointers ended by a null entry. Each pass reads
            // one pointer, advances by IntPtr.Size and joins the names with single spaces, so
            // aliases "a" and "b" give "a b". A null or empty array gives "".
            if (new IntPtr(entry.aliases) == IntPtr.Zero)
            {
                return "";
            }
            IntPtr alias = Marshal.ReadIntPtr(new IntPtr(entry.aliases));
            string result = "";
            while (alias != IntPtr.Zero)
            {
                result = result + (result.Length > 0 ? " " : "");
                result = result + ReadCString(alias);
                entry.aliases = entry.aliases + IntPtr.Size;
                alias = Marshal.ReadIntPtr(new IntPtr(entry.aliases));
            }
            return result;
        }

        protected static string ReadCString(IntPtr ptr)
        {
            int length = 0;
            // Counts the bytes up to the first zero, then decodes them with Encoding.Default,
            // whose code page depends on the runtime and the machine.
            while (Marshal.ReadByte(ptr, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.Default.GetString(bytes, 0, bytes.Length);
        }
    }
}
