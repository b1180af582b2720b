using System;
using System.Security.Cryptography;

using FenreNix;

namespace MelmeTro.core
{
	/// <summary>
	/// Reference to the server that the ASP.NET application domain may call back across the domain
	/// boundary: its unload event reaches AspNetServerHost.OnAppDomainUnloaded through I.
	/// </summary>
	internal class CHTTPServerRef : MarshalByRefObject
	{
		private AspNetServerHost server;

		public CHTTPServerRef(AspNetServerHost server) {
			this.server = server;
		}

		public void I(object sender, EventArgs e) {
			server.OnAppDomainUnloaded(sender, e);
		}

		internal static byte[] m<T0>(T0 hash, byte[] buffer, int offset, int count, int key1, int key2) where T0 : HashAlgorithm {
			return hash.ComputeHash(buffer, offset, count);
		}

		public override object InitializeLifetimeService() {
			return null;
		}
	}
}
