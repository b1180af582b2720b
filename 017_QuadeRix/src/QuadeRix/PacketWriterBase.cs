/*
 * Implements IPacketWriter with virtual handlers that all have empty bodies, so a derived writer
 * overrides only the notifications it needs and the rest are ignored.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace QuadeRix
{
	internal abstract class PacketWriterBase : IPacketWriter
	{
		/// <summary>
		/// Auto layout lets the runtime reorder these fields, so this struct cannot be marshaled to
		/// native code that expects a fixed layout.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct MulticastOptions
		{
			internal string GroupAddress;
			internal string LocalAddress;
			internal bool Loopback;
		}

		protected PacketWriterBase()
		{
		}

		public virtual void OnMessage(string host, int port, string description)
		{
		}

		public virtual void OnFileEntry(string name, string path, bool isUpload, long size, string info)
		{
		}

		public virtual void OnProgress(int status)
		{
		}

		public virtual void OnStatus(int code, string description)
		{
		}

		public virtual void OnProtocolLine(int code, string description)
		{
		}

		public virtual void OnCertificate(byte[] packet, string source, string destination, string protocol, bool[] flags)
		{
		}

		public virtual void OnSslMessage(string message)
		{
		}

		public virtual void OnAlert(int percent)
		{
		}

		/// <summary>
		/// Received data is discarded unless a subclass overrides this handler.
		/// </summary>
		public virtual void OnDataReceived(int channel, long offset, int length, byte[] data)
		{
		}
	}
}
