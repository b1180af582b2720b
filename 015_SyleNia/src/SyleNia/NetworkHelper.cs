/*
 * Static wrappers that each forward one socket, certificate, security-buffer or list-view call and
 * return its result. Two nested types, ReceiveState and TraceRecord, hold fields only and carry no
 * behavior. As in the other helper types, the static constructor calls
 * AsnResolverElement.RegisterResolver before first use.
 */
#pragma warning disable 1591

namespace SyleNia {
	using System;
	using System.Windows.Forms;
	using System.IO;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;
	using System.Security.Principal;
	using System.Security.Cryptography;
	using System.ServiceProcess;


	internal sealed class NetworkHelper {
		public bool IsActive = false;
		static NetworkHelper() {
			AsnResolverElement.RegisterResolver();
		}
		internal static int EndReceiveSocket<T0,T1>(T0 socket, T1 result, char keyA, short keyB) where T0 : Socket where T1 : IAsyncResult {
            // The result must come from a BeginReceive on this same socket; the call blocks until
            // that receive completes and returns the byte count, where 0 on a connected stream
            // socket means the peer has shut down sending.
            int received = socket.EndReceive(result);
            return received;
        }
        internal static bool GetCertProperty(nint certContext, int propertyId, nint data, ref int dataLength, char keyA, short keyB) {
            // dataLength is passed by reference so the callee can write back a size; data is the
            // buffer the property is copied into.
            bool success = nsoftware.Sys.Internal.Public.WinSSL.CertGetCertificateContextProperty(certContext, propertyId, data, ref dataLength);
            return success;
        }
        internal static byte[] GetSecBufferBytes(nsoftware.Sys.Internal.Public.SecBuffer buffer, int keyA, int keyB)
		{
            System.Array array = nsoftware.Sys.Internal.Public.SSLSockFilter.GetBuffer(buffer);
            // The as cast yields null when the returned array is not a byte array.
            return (object)array as byte[];
        }
		internal static void ConfigureListView<T0>(T0 listView, bool fullRowSelect, short keyA, short keyB) where T0:System.Windows.Forms.ListView {
			listView.FullRowSelect = fullRowSelect;
        }
		internal sealed class ReceiveState {
			internal byte[] data;
			internal int position;
			internal int length;
			internal int offset;
			internal bool isEndOfData;
		}
		/// <summary>
		/// Auto layout lets the runtime reorder the fields, so this struct cannot be marshaled to
		/// unmanaged code.
		/// </summary>
		[StructLayout( LayoutKind.Auto )]
		internal struct TraceRecord {
			internal int Code;
			internal int Index;
			internal string Message;
			internal StringWriter Writer;
		}
    }
}
