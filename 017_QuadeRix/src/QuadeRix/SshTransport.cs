using System;
using System.Net.Sockets;

namespace QuadeRix
{
	internal abstract class SshTransport : ProxyClient
	{
		public SshTransport(object settings, Socket socket, object owner) : base(settings, socket, owner)
		{
		}
	}
}
