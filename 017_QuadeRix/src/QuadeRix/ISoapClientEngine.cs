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
		// The state the components keep on their base (set and read through base.X).
		protected internal EventSourceBase Logger;
		protected internal bS Handler;
		protected internal int Port;
		protected internal long LastActivityTicks;
		protected internal bool AutoReconnect;
		protected internal string UserName = "";
		protected internal string Password = "";
		protected internal string EndpointUrl = "";
		protected internal string Host = "";
		protected internal FileWrapper Credentials;
		protected internal CertificateRecord PendingQueue;
		protected internal CertificateRecord Queue;
		protected internal JsonParser2 Transport;
		protected internal StringList Requests;
		protected internal ElementList ServerInfo;
		protected internal ElementList Config;
		protected internal ElementList Metadata;
		protected internal TextBuffer2 Formatter;
		protected internal TextBuffer2 PrimaryChannel;
		protected internal TextBuffer2 SecondaryChannel;
		protected internal TextBuffer2 MessageChannel;
		protected internal TextBuffer2 ReplyChannel;
		protected internal TextBuffer2 CloseChannel;

		/// <summary>The HTTP proxy the requests go through: UX reads it, QH replaces it.</summary>
		private ProxySettings2 proxy = new ProxySettings2();

		/// <summary>The cookies sent with the requests (fX), a list of Cookie.</summary>
		private System.Collections.ArrayList cookies = new System.Collections.ArrayList();

		/// <summary>The other request headers (Vk), a list of name and value pairs.</summary>
		private System.Collections.ArrayList headers = new System.Collections.ArrayList();

		/// <summary>The named values (TextAccumulator2) the wrappers list as parameters (fo).</summary>
		private System.Collections.ArrayList parameters = new System.Collections.ArrayList();

		/// <summary>The key and value pairs (PropertyEntry) the wrappers read back (Vu).</summary>
		private System.Collections.ArrayList entries = new System.Collections.ArrayList();

		/// <summary>The attachments sent with the request (VE).</summary>
		private System.Collections.ArrayList attachments = new System.Collections.ArrayList();

		public ISoapClientEngine(object owner, object context) : base(owner, context)
		{
		}

		// The SSL client certificate and the proxy, under the names the components' wrappers call.
		public CertificateRecord GetClientCertificate() { return ug(); }
		public void SetClientCertificate(CertificateRecord certificate) { uC(certificate); }
		public ProxySettings2 GetProxy() { return UX(); }
		public void SetProxy(ProxySettings2 value) { QH(value); }

		public ProxySettings2 UX()
		{
			return proxy;
		}

		public void QH(ProxySettings2 value)
		{
			proxy = value;
		}

		public System.Collections.ArrayList fX()
		{
			return cookies;
		}

		public System.Collections.ArrayList Vk()
		{
			return headers;
		}

		public System.Collections.ArrayList fo()
		{
			return parameters;
		}

		public System.Collections.ArrayList Vu()
		{
			return entries;
		}

		public System.Collections.ArrayList VE()
		{
			return attachments;
		}
	}
}
