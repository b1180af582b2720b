using System;

namespace QuadeRix
{
	/// <summary>
	/// The base of the socket operations run for a Begin call (connect, send): it holds the socket,
	/// the buffer offset and flags of a send, and hands the finished state to the caller's callback.
	/// </summary>
	internal abstract class SocketAsyncOperation
	{
		protected internal System.Net.Sockets.Socket TargetSocket;
		protected internal int Offset;
		protected internal System.Net.Sockets.SocketFlags Flags;
		private AsyncCallback callback;

		protected SocketAsyncOperation(System.Net.Sockets.Socket socket, AsyncCallback callback)
		{
			this.TargetSocket = socket;
			this.callback = callback;
		}

		protected void Callback(IAsyncResult result)
		{
			if (this.callback != null)
			{
				this.callback(result);
			}
		}
	}
}
