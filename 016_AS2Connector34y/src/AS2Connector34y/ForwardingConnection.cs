/*
 * Adapts a SocketTransport to an ErrorNotifier: each overridden callback hands its arguments to
 * one member of the Context given at construction, so the notifier receives disconnect, failure,
 * payload, close and data events.
 */
namespace AS2Connector34y;

using System.Net.Sockets;

internal sealed class ForwardingConnection : SocketTransport
{
	public ForwardingConnection(ErrorNotifier context, Socket socket, object state) : base(context, socket, state)
	{
		this.Context = context;
	}

	public override void OnDisconnectError(ConnectorException2 error)
	{
		this.Context.wy(error);
	}

	public override void OnFailure(ConnectorException2 error)
	{
		this.Context.ww(error);
	}

	public override void ProcessPayload(byte[] data, bool last)
	{
		this.Context.D(data, last);
	}

	public override void OnCloseError(ConnectorException2 error)
	{
		this.Context.wF(error);
	}

	public override void OnClosed()
	{
		this.Context.BP();
	}

	public override void ProcessData(int code, byte[] data)
	{
		this.Context.u(code, data);
	}
}
