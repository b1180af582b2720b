using System;

namespace QuadeRix
{
	/// <summary>
	/// The HTTP client component that the HTTP-based components build on (AS2, AS4, GISB, S3 and
	/// the other signed-query clients, REST/OData, WebDAV, OAuth, feeds, form posts) and that
	/// ConnectionProxy4, ConnectionWrapper6, TrustList and As2Receiver create directly. It runs on a
	/// TransferConnection, so the certificate, proxy and firewall settings are the session's.
	/// </summary>
	internal class ISoapClientEngine : TransferConnection
	{
		public ISoapClientEngine(object owner, object context) : base(owner, context)
		{
		}
	}
}
