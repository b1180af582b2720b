/*
 * Follows the same send-and-report flow, but keeps the handler inside a page state object. The
 * socket flags go in a private field instead of the base Flags property.
 */
using System;
using System.Net.Sockets;

namespace QuadeRix
{
	internal sealed class SendWithFlagsAsyncResult : SocketAsyncOperation
	{
		private MelmeTro.includes.statusSummary_rst.PageState pageState;
		private byte[] buffer;
		private int count;
		private System.Net.Sockets.SocketFlags socketFlags;

		internal SendWithFlagsAsyncResult(System.Net.Sockets.Socket socket, byte[] buffer, int offset, int count, System.Net.Sockets.SocketFlags flags, System.AsyncCallback callback, QuadeRix.TransferHandler store) : base(socket, callback)
		{
			this.pageState = new MelmeTro.includes.statusSummary_rst.PageState();
			this.pageState.Store = store;
			this.buffer = buffer;
			this.Offset = offset;
			this.count = count;
			this.socketFlags = flags;
		}

		internal void Send()
		{
			try
			{
				// If the send throws, BytesTransferred is not assigned. The exception is stored on
				// the handler instead, and nothing is rethrown to the caller.
				this.pageState.Store.BytesTransferred = QuadeRix.ConnectionWrapper6.TransferSocket<System.Net.Sockets.Socket>(this.TargetSocket, this.buffer, this.Offset, this.count, this.socketFlags, 88, 'W');
			}
			catch (System.Exception ex)
			{
				this.pageState.Store.Error = ex;
			}
			// The finished flag is set before the callback runs.
			this.pageState.Store.FinishedFlag = true;
			base.Callback(this.pageState.Store);
			return;
		}
	}
}
