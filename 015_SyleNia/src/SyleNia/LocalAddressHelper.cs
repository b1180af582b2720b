/*
 * Lists the machine's local IPv4 or IPv6 addresses by sending the SioAddressListQuery control code
 * on a new socket and parsing the returned address list. The other two static members forward to
 * Math.Min and SystemNTLM.FreeHandles.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace SyleNia
{
	internal sealed class LocalAddressHelper
	{
		private const uint SioAddressListQuery = 1207959574u;
		static LocalAddressHelper()
		{
			AsnResolverElement.RegisterResolver();
		}
		internal static ArrayList GetLocalAddresses(bool ipv6)
		{
			IntPtr buffer = Marshal.AllocHGlobal(2048);
			ArrayList addresses = new ArrayList();
			Socket socket;
			if (ipv6)
			{
				socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.IP);
			}
			else
			{
				socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
			}
			byte[] output = new byte[2048];
			// Pinned so that the socket-address pointers returned inside this buffer stay valid
			// while they are followed.
			GCHandle pin = GCHandle.Alloc(output, GCHandleType.Pinned);
			socket.IOControl((int)SioAddressListQuery, new byte[0], output);
			Marshal.Copy(output, 0, buffer, output.Length);
			// The buffer starts with the entry count; entries follow from offset IntPtr.Size, each
			// two pointer-sized slots wide, with the first slot pointing at a socket address. On
			// 64-bit, entries therefore sit at offsets 8, 24, 40 and so on.
			int count = Marshal.ReadInt32(buffer, 0);
			int index = 0;
			for (int offset = IntPtr.Size; index < count; offset += IntPtr.Size * 2)
			{
				IntPtr sockaddr = Marshal.ReadIntPtr(new IntPtr(buffer.ToInt64() + offset));
				IPAddress address;
				if (ipv6)
				{
					byte[] bytes = new byte[16];
					for (int i = 0; i < bytes.Length; i++)
					{
						// IPv6 address bytes start at offset 8 of the socket address structure,
						// and the scope id is at offset 24.
						bytes[i] = Marshal.ReadByte(sockaddr, 8 + i);
					}
					address = new IPAddress(bytes);
					address.ScopeId = Marshal.ReadInt32(sockaddr, 24);
				}
				else
				{
					byte[] bytes = new byte[4];
					for (int i = 0; i < bytes.Length; i++)
					{
						// IPv4 address bytes start at offset 4 of the socket address structure.
						bytes[i] = Marshal.ReadByte(sockaddr, 4 + i);
					}
					address = new IPAddress(bytes);
				}
				addresses.Add(address);
				index++;
			}
			// The pin and the unmanaged copy are released only after every listed address has been
			// read.
			pin.Free();
			Marshal.FreeHGlobal(buffer);
			return addresses;
		}
		internal static int MinOf(int first, int second, int check1, int check2)
		{
			return Math.Min(first, second);
		}
		internal static void FreeSecurityHandles(ref SecHandle credentials, ref SecHandle context, char check1, short check2)
		{
			SystemNTLM.FreeHandles(ref credentials, ref context);
		}
	}
}
