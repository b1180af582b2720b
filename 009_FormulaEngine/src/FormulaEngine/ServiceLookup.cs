/*
 * Looks up network service entries by name or by port through Winsock getservbyname and
 * getservbyport, and turns a result's alias list into one string. Each lookup starts Winsock with
 * WsaStartup and copies the native entry into a managed servent. WsaCleanup runs in a finally
 * block, so it happens on both the found and not-found paths. A lookup that finds nothing returns
 * a default servent.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Net;
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine {
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class ServiceLookup {
		[DllImport("Ws2_32.dll", EntryPoint="WSAStartup")]
		private static extern int WsaStartup(ushort version, IntPtr data);
		[DllImport("Ws2_32.dll", EntryPoint="WSACleanup")]
		private static extern int WsaCleanup();
		[DllImport("Ws2_32.dll", EntryPoint="getservbyname")]
		private static extern IntPtr GetServByName(string name, string protocol);
		[DllImport("Ws2_32.dll", EntryPoint="getservbyport")]
		private static extern IntPtr GetServByPort(short port, string protocol);
		[DllImport("Ws2_32.dll", EntryPoint="WSAGetLastError")]
		private static extern int WsaGetLastError();
		internal static servent GetServiceByName(string name, string protocol) {
			WinsockDataLayout data = new WinsockDataLayout();
			ushort version = 257;
			// A nonzero status throws before the try, so WsaCleanup is never called for a start
			// that failed.
			int status = WsaStartup(version, (IntPtr)(StructBase)data);
			if (status != 0) {
				throw new CSystemException(WsaGetLastError());
			}
			servent entry = default(servent);
			try {
				IntPtr pointer = GetServByName(name, protocol);
				if (pointer == IntPtr.Zero) {
					return entry;
				}
				entry = (servent)Marshal.PtrToStructure(pointer, typeof(servent));
				// The native port is in network byte order. On a little-endian host port 80
				// arrives as 0x5000 and is swapped back to 80 here.
				entry.port = IPAddress.NetworkToHostOrder(entry.port);
			} finally {
				WsaCleanup();
			}
			return entry;
		}
		internal static servent GetServiceByPort(int port, string protocol) {
			WinsockDataLayout data = new WinsockDataLayout();
			ushort version = 257;
			int status = WsaStartup(version, (IntPtr)(StructBase)data);
			if (status != 0) {
				throw new CSystemException(WsaGetLastError());
			}
			servent entry = default(servent);
			try {
				// The port is cast to short before the swap, so values above 32767 keep their low
				// 16 bits as a negative short. On a little-endian host 80 is passed as 0x5000.
				IntPtr pointer = GetServByPort(IPAddress.HostToNetworkOrder((short)port), protocol);
				if (pointer == IntPtr.Zero) {
					return entry;
				}
				entry = (servent)Marshal.PtrToStructure(pointer, typeof(servent));
			} finally {
				WsaCleanup();
			}
			return entry;
		}
		/// <summary>
		/// Walks the null-terminated pointer array at entry.aliases and joins each ASCII alias with
		/// single spaces, so aliases a and b give a b. A null array or an empty list gives an empty
		/// string.
		/// </summary>
		internal static string ReadAliases(servent entry) {
			bool empty = entry.aliases == IntPtr.Zero;
			string result;
			if (empty) {
				result = "";
			} else {
				IntPtr slot = (IntPtr)entry.aliases;
				IntPtr alias = Marshal.ReadIntPtr(slot);
				string aliases = "";
				while (alias != IntPtr.Zero) {
					aliases += aliases.Length > 0 ? " " : "";
					aliases += ReadAsciiString(alias);
					// Steps to the next pointer slot, IntPtr.Size bytes further on. Only the local
					// slot pointer changes.
					slot = slot + IntPtr.Size;
					alias = Marshal.ReadIntPtr(slot);
				}
				result = aliases;
			}
			return result;
		}
		/// <summary>
		/// Counts bytes up to the first zero, copies that many, and decodes them as ASCII, where
		/// any byte above 127 becomes a question mark.
		/// </summary>
		protected static string ReadAsciiString(IntPtr pointer) {
			int length = 0;
			while (Marshal.ReadByte(pointer, length) != 0) {
				length++;
			}
			byte[] bytes = new byte[length];
			Marshal.Copy(pointer, bytes, 0, length);
			string result = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
			return result;
		}
		public ServiceLookup() {
		}
	}
}
