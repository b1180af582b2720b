using System;

namespace QuadeRix
{
	/// <summary>
	/// The SMPP client component that GatewayConnection and ProfileAdapter create: a TCP
	/// connection (TransferConnection) to the message center, with its certificate, proxy and
	/// firewall settings.
	/// </summary>
	internal class SmppClient : TransferConnection
	{
		public SmppClient(object owner, object context) : base(owner, context)
		{
		}
	}
}
