/*
 * Relays each TcpConnection event to one method of the SocketControl owner. The owner thereby
 * receives connect, receive, send and close notifications through its own methods.
 */
using System.Net.Sockets;

namespace shared30l
{
	internal sealed class SocketForwarder : TcpConnection
	{
		private SocketControl owner;
		
		public SocketForwarder(SocketControl owner, Socket socket, object state) : base(owner, socket, state)
		{
			this.owner = owner;
		}
		
		/// <summary>
		/// A close is reported to the owner through OnConnectComplete, carrying the closing error.
		/// </summary>
		public override void OnClosed(ServiceException error)
		{
			this.owner.OnConnectComplete(error);
		}
		
		public override void OnConnectFailed(ServiceException error)
		{
			this.owner.OnConnectFailed(error);
		}
		
		public override void OnDataReceived(byte[] data, bool last)
		{
			this.owner.ProcessIncoming(data, last);
		}
		
		public override void OnReceiveError(ServiceException error)
		{
			this.owner.OnConnectError(error);
		}
		
		public override void OnReady()
		{
			this.owner.CheckPendingOperations();
		}
	
		public override void OnDataSent(int count, byte[] data)
		{
			this.owner.FireBinary(count, data);
		}
	}
}
