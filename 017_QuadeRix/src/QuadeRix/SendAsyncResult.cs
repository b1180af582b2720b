/*
 * Sends a byte range on a socket and reports the result through the callback. It stores either the
 * byte count or the caught exception on the TransferHandler, which is wrapped in a new holder.
 */
using System;
using System.Net.Sockets;

namespace QuadeRix
{
	internal sealed class SendAsyncResult : SocketAsyncOperation
	{
		private FileTransfer.StateHolder state;
		private byte[] buffer;
		private int count;

		internal SendAsyncResult(System.Net.Sockets.Socket socket, byte[] buffer, int offset, int count, System.Net.Sockets.SocketFlags flags, System.AsyncCallback callback, QuadeRix.TransferHandler handler) : base(socket, callback)
		{
			this.state = new QuadeRix.FileTransfer.StateHolder();
			this.state.Handler = handler;
			this.buffer = buffer;
			this.Offset = offset;
			this.count = count;
			this.Flags = flags;
		}

		internal void Send()
		{
			try
			{
				this.state.Handler.BytesTransferred = QuadeRix.ConnectionWrapper6.TransferSocket<System.Net.Sockets.Socket>(this.TargetSocket, this.buffer, this.Offset, this.count, this.Flags, 741, '˫');
			}
			catch (System.Exception ex)
			{
				this.state.Handler.Error = ex;
			}
			// The handler is marked finished after either success or failure and before the
			// callback, so the callback always receives a completed handler.
			this.state.Handler.FinishedFlag = true;
			base.Callback(this.state.Handler);
			return;
		}
	}
}
