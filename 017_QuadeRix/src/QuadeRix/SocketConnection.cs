using System;
using System.Net.Sockets;

namespace QuadeRix
{
	/// <summary>
	/// One accepted connection of a ConnectionHost. The events of the connection are handed to
	/// the host under the connection's id.
	/// </summary>
	internal class SocketConnection : ProxyClient, ICloneable
	{
		private ConnectionHost host;

		private string connectionId;
		protected internal string ConnectionId { get { return connectionId; } }

		internal SocketConnection(ConnectionHost host, Socket socket, object owner, string connectionId) : base(null, socket, owner)
		{
			this.host = host;
			this.connectionId = connectionId;
		}

		// The connection's id and local address, as the server wrapper (FtpSession) reads them.
		public new string GetState() { return connectionId; }
		public new string GetAttachments() { return GetLocalHost(); }

		/// <summary>Shares the host's SSL session cache.</summary>
		internal void Un(CacheManager cache)
		{
			SetSessionCache(cache);
		}

		public virtual void Send(StreamWrapper stream)
		{
			SendStream(stream);
		}

		public object Clone()
		{
			return MemberwiseClone();
		}

		public override void OnError(int code, string description)
		{
			host.RemoveConnection(connectionId, code, description);
		}

		public override void OnDataReceived(byte[] data, bool lineEnd)
		{
			host.SendData(connectionId, data, lineEnd);
		}

		public override void OnClosed(int code, string description)
		{
			host.DisconnectClient(connectionId, code, description);
		}

		public override void OnConnected()
		{
			host.SendMessageTo(connectionId);
		}

		public override void OnResult(int code, string message)
		{
			host.LogMessage(connectionId, code, message);
		}

		public override void OnMessage(string message)
		{
			host.NotifyCallback(connectionId, message);
		}

		public override void OnReceive(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			host.NotifyHandshake(connectionId, certificate, subject, issuer, status, accept);
		}
	}
}
