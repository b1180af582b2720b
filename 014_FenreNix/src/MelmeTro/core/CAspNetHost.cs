using System;
using System.Web;

using FenreNix;

namespace MelmeTro.core
{
	/// <summary>
	/// The object that AspNetServerHost creates in the ASP.NET application domain with
	/// ApplicationHost.CreateApplicationHost; each request crosses into that domain through g.
	/// </summary>
	internal class CAspNetHost : MarshalByRefObject
	{
		public string VirtualDir;
		public string ApplicationPath;
		public string MachineInstallDirectory;
		public string MachineConfigPath;
		public string RootWebConfigPath;

		/// <summary>
		/// The application domain the host lives in.
		/// </summary>
		public AppDomain o {
			get { return AppDomain.CurrentDomain; }
		}

		/// <summary>
		/// Hands one request to ASP.NET.
		/// </summary>
		public void g(CHTTPContextWrapper c) {
			HttpRuntime.ProcessRequest(new AspNetWorkerRequest(this, c));
		}

		public override object InitializeLifetimeService() {
			return null;
		}
	}
}
