using System.Net.Sockets;

namespace QuadeRix
{
	internal sealed class SocketAdapter : ProxyClient
	{
	    public SocketAdapter(object owner, object config) : this(owner, (Socket) null, config)
		{
		}
	
	    public SocketAdapter(object owner, Socket socket, object config) : base(owner, socket, config)
		{
		}
	}
}
