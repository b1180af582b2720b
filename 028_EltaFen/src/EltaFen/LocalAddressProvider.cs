/*
 * Lists the local machine's IPv4 or IPv6 addresses with a socket IOControl query. The query result
 * is read as a count followed by entries that each point to a socket address structure.
 */
namespace EltaFen {
    using System;
    using System.Net;
    using System.Collections;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;

    internal sealed class LocalAddressProvider {
        private const uint AddressListQuery = 0x48000016;
        
        internal static ArrayList GetLocalAddresses(bool useIPv6) {
            // Both buffers are 2048 bytes, which limits how many entries the query can report.
            IntPtr nativeBuffer = Marshal.AllocHGlobal (2048);
            IList addresses = new ArrayList ();
            Socket socket = null;

            if (useIPv6)
            {
                socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.IP);
            }
            else
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            }

            var outValue = new byte [2048];
            // Pinning keeps the array from moving while the reads that follow dereference the
            // pointers the query writes into it.
            GCHandle pinned = GCHandle.Alloc(outValue, GCHandleType.Pinned);
            socket.IOControl ((int)AddressListQuery, new byte[0], outValue);
            Marshal.Copy(outValue, 0, nativeBuffer, outValue.Length);
            int numAddresses = Marshal.ReadInt32 (nativeBuffer);

            // The count sits at offset 0, and the entries begin one pointer width in. Each entry
            // is two pointer widths wide and starts with a pointer to its address structure.
            for (int i = 0, offset = IntPtr.Size; i < numAddresses; i++, offset += IntPtr.Size * 2) {
                var current = Marshal.ReadIntPtr(nativeBuffer, offset);
                if (useIPv6) {
                    var bytes = new byte [16];
                    for (int j = 0; j < bytes.Length; j++)
                        bytes[j] = Marshal.ReadByte (current, j + 8);
                    var addr6 = new IPAddress (bytes);
                    addr6.ScopeId = Marshal.ReadInt32 (current, 24);
                    addresses.Add (addr6);
                }
                else
                {
                    var bytes = new byte [4];
                    for (int j = 0; j < bytes.Length; j++)
                        bytes[j] = Marshal.ReadByte (current, j + 4);
                    var addr = new IPAddress (bytes);
                    addresses.Add (addr);
                }
            }

            // The handle is released only after the last pointer read.
            pinned.Free();
            Marshal.FreeHGlobal(nativeBuffer);
            return (ArrayList)addresses;
        }
    }
}
