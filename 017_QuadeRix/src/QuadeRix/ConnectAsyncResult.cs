/*
 * Connects a socket to a stored remote endpoint and reports the outcome through a callback. Any
 * exception is caught into the shared TransferHandler instead of being thrown. Two static helpers
 * data-bind a web control or set a command timeout, but only when their two key characters XOR to
 * 56; otherwise they do nothing.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Web.UI;
using System.Data.Common;

namespace QuadeRix
{
	internal sealed class ConnectAsyncResult : SocketAsyncOperation
	{
		private TransferHandler state;
		private PgpArmorCodec.EndPointHolder endPointHolder = new PgpArmorCodec.EndPointHolder();

		internal ConnectAsyncResult(System.Net.Sockets.Socket socket, System.Net.EndPoint endPoint, System.AsyncCallback callback, TransferHandler state) : base(socket, callback)
		{
			this.state = state;
			this.endPointHolder.RemoteEndPoint = endPoint;
		}

		internal void Connect()
		{
			try
			{
				MelmeTro.help.mft.pg_x12port_rst.ConnectSocket<System.Net.EndPoint, System.Net.Sockets.Socket>(this.TargetSocket, this.endPointHolder.RemoteEndPoint, 462, 385);
			}
			catch (System.Exception ex)
			{
				this.state.Error = ex;
			}
			// This runs after the try/catch, so the callback sees a finished handler even when the
			// connect failed. On success, Error is left untouched.
			this.state.FinishedFlag = true;
			base.Callback(this.state);
			return;
		}

		internal static void DataBindControl<T0>(T0 control, char keyA, char keyB) where T0 : System.Web.UI.Control
		{
			if ((keyA ^ keyB) == 56)
			{
				control.DataBind();
			}
		}

		internal static void SetCommandTimeout<T0>(T0 command, int timeout, char keyA, char keyB) where T0 : System.Data.Common.DbCommand
		{
			if ((keyA ^ keyB) == 56)
			{
				command.CommandTimeout = timeout;
			}
		}

		internal sealed class ConnectionDetails
		{
			internal string host;
			internal string name;
			internal int port;
			internal int timeout;

			internal ConnectionDetails()
			{
			}
		}
	}
}
