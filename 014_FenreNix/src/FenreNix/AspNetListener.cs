/*
 * Starts and stops an HTTP server host using settings read from XmlConfig. Each Start call builds
 * a fresh config, turns its string settings into ports, backlog, host name, paths and an
 * authentication scheme, and passes them to the host before calling StartServer. Started becomes
 * true only after StartServer returns. Any exception along the way stops the host, is logged and
 * makes Start return false. Stop clears the flag even when stopping fails.
 */
using System;
using System.IO;
using System.Web;
using System.Reflection;
using System.Windows.Forms;

using MelmeTro.core;

using ZalroRex;

namespace FenreNix 
{
	public class AspNetListener : IListener {
		private AspNetServerHost _aspNetHost = null;
		private bool _started = false;

		#pragma warning disable

		public AspNetListener() {
			_aspNetHost = new AspNetServerHost();
		}

		public bool Enable {
			get { return true; }
		}

		public bool Started {
			get { return _started; }
		}

		public bool Start(bool showMessage) {
			try {
				XmlConfig config = new XmlConfig();

				// Keys that are absent fall back to defaults: the service's default and alternate
				// ports, and a backlog of 25. Each value stays a string until ACast converts it
				// further down.
				object plainport = config.GetValue("plainport") == null ? "" + ServiceSettings.GetDefaultPort() : config.GetValue("plainport");
				object sslport = config.GetValue("sslport") == null ? "" + ServiceSettings.GetAlternatePort() : config.GetValue("sslport");
				object maxconnections = config.GetValue("maxconnections") == null ? "25" : config.GetValue("maxconnections");
				object logfile = config.GetValue("log") == null ? "" : config.GetValue("log");

				// UsePlain is on unless the file gives some value other than true. UseSSL and
				// RunAsService are off unless set to true, and the comparison ignores case.
				bool useplain = (config.GetValue("useplain") == null || ((string) config.GetValue("useplain")).ToLower() == "true");
				bool usessl = config.GetValue("usessl") != null && ((string) config.GetValue("usessl")).ToLower() == "true";
				bool runasservice = config.GetValue("runasservice") != null && ((string) config.GetValue("runasservice")).ToLower() == "true";
				
				object authtype = config.GetValue("authtype");
				object sslcertstore = config.GetValue("sslcertstore");
				object sslcertsubject = config.GetValue("sslcertsubject");
				object sslcertpassword = config.GetValue("sslcertpassword");

				object asecurecert = null;

				// The certificate is built only when store, subject and password are all present,
				// and any failure to build it is ignored so the server still starts.
				if (sslcertstore != null && sslcertsubject is string && sslcertpassword as string != null) {
					try {
						asecurecert = new Certificate(1, (string)sslcertstore, (string)sslcertpassword, (string)sslcertsubject);
					} catch (Exception) { }
				}

				_aspNetHost.SetRestartPending(
					(config.GetValue("requestclientcert") != null && ((string) config.GetValue("requestclientcert")).ToLower() == "true"));
					
				if (config.GetValue("hostname") != null)
					_aspNetHost.SetHostName(config.GetValue("hostname"));
				_aspNetHost.SetBindPort(ACast.getInt32((string) plainport));
				_aspNetHost.SetPort(ACast.getInt32((string) sslport));
				// The application root is the parent of the folder that holds this assembly: for
				// an assembly in C:\srv\app\bin the root is C:\srv\app.
				string applicationPath = Directory.GetParent(typeof(AspNetListener).Assembly.Location).Parent.FullName;
				if (!EFile.exists(applicationPath)) {
					throw(new Exception("Fatal Error: Invalid application directory" + applicationPath + ".  Server cannot be started."));
				}

				string virtualDir = "";
				if ((string) config.GetValue("virtualpath") != null) {
					virtualDir = config.GetValue("virtualpath");
				}

				_aspNetHost.SetVirtualPath(applicationPath);
				_aspNetHost.SetBasePath(virtualDir);
				_aspNetHost.SetRequestBacklog(ACast.getInt32((string) maxconnections));
				
				// Only an authtype of windows, in any case, selects integrated Windows
				// authentication; a missing, empty or other value gives anonymous access.
				if (string.IsNullOrEmpty((string) authtype) || ((string) authtype).ToLower() != "windows") {
					_aspNetHost.SetAuthSchemes((int) System.Net.AuthenticationSchemes.Anonymous);
				} else {
					_aspNetHost.SetAuthSchemes((int) System.Net.AuthenticationSchemes.IntegratedWindowsAuthentication);
				}

				_aspNetHost.SetAllowPlainText(usessl);
				_aspNetHost.SetUseHttp(useplain);

				_aspNetHost.StartServer();

				Debugger.TR("HTTP listener started.");
				this._started = true;

			} catch (Exception any) {
				// Stop runs first, so a partly started host is shut down and the flag is reset
				// before the error is reported.
				Stop();

				try {
					Debugger.E("HTTP listener - Error starting listener.", any);

					if (!showMessage)
						MessageBox.Show(any.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				} catch (Exception) { }

				return false; 
			}

			return true;
		}

		public void Stop() {
			try {
				if (_aspNetHost != null)
					_aspNetHost.StopServer();
			}
			catch {
				Debugger.TR("Error stopping listener.");
			}

			// The flag is reset even when StopServer throws, so Started reports false after any
			// Stop call.
			this._started = false;

			Debugger.TR("HTTP listener stopped.");
		}
	}
}
