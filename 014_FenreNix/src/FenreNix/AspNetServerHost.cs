/*
 * Runs an ASP.NET application in its own AppDomain and serves it through an HttpListener. The
 * setters fill fields and listenerState, and StartServer reads them to register prefixes and start
 * the listener. StartServer then posts requestBacklog pending accepts and calls
 * InitializeApplication to build the application host. Each accepted context is re-armed in
 * OnContextReceived and handed to ProcessRequest on the thread pool, which wraps it and passes it
 * to aspNetHost.g. While the application host is being rebuilt, the listenerState.Ready flag holds
 * requests back; running stops callbacks and domain reloads once StopServer has been called.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Microsoft.Win32;
using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace FenreNix {
  /// <summary>
  /// The settings are split between the fields here and listenerState. The IHeaderWriter members at
  /// the end ignore headers.
  /// </summary>
  internal class AspNetServerHost : IHeaderWriter {
    public const int FlagNone = 0;

    public const int FlagEight = 8;

    public const int FlagOne = 1;

    public const int FlagFour = 4;

    public const int FlagTwo = 2;

    public const int FlagSix = 6;

    public const int FlagHighBit = 32768;

    /// <summary>
    /// Host part of every listener prefix. The warm-up URL replaces "+" or "*" with localhost.
    /// </summary>
    private string hostName;

    private int port;

    private bool allowPlainText;

    /// <summary>
    /// Number of BeginGetContext calls StartServer issues, which is how many accepts can be pending
    /// at once.
    /// </summary>
    private int requestBacklog;

    private string frameworkPath;

    private int authSchemes;

    /// <summary>
    /// Guards StartServer and InitializeApplication. StopServer does not take it.
    /// </summary>
    private object syncRoot;

    /// <summary>
    /// Host object created in the new AppDomain. Its o member is the domain that StopServer unloads
    /// and whose DomainUnload event is subscribed.
    /// </summary>
    private MelmeTro.core.CAspNetHost aspNetHost;

    private MelmeTro.core.CHTTPServerRef serverRef;

    private bool restartPending;

    /// <summary>
    /// Set by StartServer and cleared by StopServer. Accept callbacks and domain reloads do nothing
    /// while it is false.
    /// </summary>
    private bool running;

    /// <summary>
    /// Holds the listener and most settings: Port is the bind port, Host the base path, Prefix the
    /// virtual path, Path the application name, and Ready blocks requests during initialization.
    /// </summary>
    private PathNode.ListenerState listenerState;

    internal sealed class ListenerConfig {
      internal int Port;

      internal string Host;

      internal string VirtualPath;

      internal string PhysicalPath;

      internal string AppName;

      internal TrackedArrayList Options;

      internal ListenerConfig() {
      }
    }

    internal sealed class PathSettings {
      internal BigIntegerWrapper PrimaryFilter;

      internal BigIntegerWrapper SecondaryFilter;

      internal BigIntegerWrapper TertiaryFilter;

      internal BigIntegerWrapper QuaternaryFilter;

      internal BigIntegerWrapper QuinaryFilter;

      internal PathSettings() {
      }
    }

    /// <summary>
    /// Both ports come from ServiceSettings. The base path starts as "/", the application name as
    /// "MelmeTro", and 100 accepts are posted per start. Neither prefix kind is enabled, so
    /// StartServer throws until Secure or allowPlainText is set.
    /// </summary>
    public AspNetServerHost() {
      this.listenerState = new PathNode.ListenerState();
      this.listenerState.listener = new HttpListener();
      this.hostName = "+";
      int defaultPort = ServiceSettings.GetDefaultPort();
      this.listenerState.Port = defaultPort;
      this.port = ServiceSettings.GetAlternatePort();
      this.listenerState.Host = "/";
      this.listenerState.Prefix = "";
      this.listenerState.Path = "MelmeTro";
      this.listenerState.Secure = false;
      this.allowPlainText = false;
      this.requestBacklog = 100;
      this.frameworkPath = "";
      this.authSchemes = 0;
      this.listenerState.Active = false;
      this.syncRoot = new object();
      this.aspNetHost = null;
      this.serverRef = null;
      this.restartPending = false;
      this.listenerState.Ready = false;
      this.running = false;
      this.serverRef = new MelmeTro.core.CHTTPServerRef(this);
    }

    public string GetHostName() {
      return this.hostName;
    }

    public void SetHostName(string value) {
      this.hostName = value;
    }

    public int GetBindPort() {
      int bindPort = this.listenerState.Port;
      return bindPort;
    }

    public void SetBindPort(int value) {
      this.listenerState.Port = value;
    }

    public int GetPort() {
      return this.port;
    }

    public void SetPort(int value) {
      this.port = value;
    }

    public string GetBasePath() {
      return this.listenerState.Host;
    }

    /// <summary>
    /// Forces a leading and trailing slash, so "app" becomes "/app/". HttpListener needs prefixes
    /// that end in "/". A null path throws NullReferenceException.
    /// </summary>
    public void SetBasePath(string path) {
      this.listenerState.Host = path;
      bool flag = path.StartsWith("/");
      if (!flag) {
        this.listenerState.Host = new StringBuilder().Append("/").Append(path).ToString();
      }
      flag = this.listenerState.Host.EndsWith("/");
      if (!flag) {
        this.listenerState.Host = new StringBuilder().Append(this.listenerState.Host).Append("/").ToString();
      }
    }

    public string GetVirtualPath() {
      return this.listenerState.Prefix;
    }

    /// <summary>
    /// StartServer replaces this value with its resolved form, and InitializeApplication passes it
    /// as the physical directory.
    /// </summary>
    public void SetVirtualPath(string value) {
      this.listenerState.Prefix = value;
    }

    public string GetAppName() {
      return this.listenerState.Path;
    }

    /// <summary>
    /// Becomes the listener's Realm when StartServer runs, if it is not empty.
    /// </summary>
    public void SetAppName(string value) {
      this.listenerState.Path = value;
    }

    public bool GetUseHttp() {
      bool useHttp = this.listenerState.Secure;
      return useHttp;
    }

    public void SetUseHttp(bool value) {
      this.listenerState.Secure = value;
    }

    public bool GetAllowPlainText() {
      bool plainText = this.allowPlainText;
      return plainText;
    }

    public void SetAllowPlainText(bool value) {
      this.allowPlainText = value;
    }

    public int GetRequestBacklog() {
      int backlog = this.requestBacklog;
      return backlog;
    }

    public void SetRequestBacklog(int value) {
      this.requestBacklog = value;
    }

    public int GetAuthSchemes() {
      return this.authSchemes;
    }

    public void SetAuthSchemes(int value) {
      this.authSchemes = value;
    }

    public bool GetSslEnabled() {
      bool sslEnabled = this.listenerState.Active;
      return sslEnabled;
    }

    public void SetSslEnabled(bool value) {
      this.listenerState.Active = value;
    }

    public bool IsRestartPending() {
      bool pending = this.restartPending;
      return pending;
    }

    public void SetRestartPending(bool value) {
      this.restartPending = value;
    }

    /// <summary>
    /// Settings are applied only when the listener is not already listening. The accept loop and
    /// InitializeApplication run on every call, so each call adds another requestBacklog pending
    /// accepts and rebuilds the application host.
    /// </summary>
    public void StartServer() {
      lock (this.syncRoot) {
        this.running = true;
        bool d = this.listenerState.listener.IsListening;
        if (!d) {
          Debugger.TR("#(Re)Starting server.");
          this.listenerState.Prefix = IntStack.ResolveFullPath(this.listenerState.Prefix, 293, 'Ů');
          d = string.IsNullOrEmpty(this.listenerState.Path);
          if (!d) {
            this.listenerState.listener.Realm = this.listenerState.Path;
          }
          // Writes to a client that has disconnected then fail quietly instead of throwing into
          // request handling.
          this.listenerState.listener.IgnoreWriteExceptions = true;
          this.listenerState.listener.AuthenticationSchemes = (AuthenticationSchemes)this.authSchemes;
          // When Negotiate or Ntlm is among the schemes, later requests on an authenticated
          // connection skip re-authentication.
          d = (this.authSchemes & (int)(AuthenticationSchemes.Negotiate | AuthenticationSchemes.Ntlm)) == 0;
          if (!d) {
            this.listenerState.listener.UnsafeConnectionNtlmAuthentication = true;
          }
          // Clearing first keeps a restart from registering the same prefix twice.
          this.listenerState.listener.Prefixes.Clear();
          d = this.listenerState.Secure || this.allowPlainText;
          if (!d) {
            throw new Exception("Server was not started. You must select to enable SSL or Plain Text.");
          }
          d = !this.listenerState.Secure;
          if (!d) {
            this.listenerState.listener.Prefixes.Add(this.BuildPrefix(false, this.listenerState.Port));
          }
          d = !this.allowPlainText;
          if (!d) {
            this.listenerState.listener.Prefixes.Add(this.BuildPrefix(true, this.port));
          }
          try {
            this.listenerState.listener.Start();
          } catch (Exception) {
            d = this.listenerState.listener == null;
            if (!d) {
              this.listenerState.listener.Close();
            }
            this.listenerState.listener = new HttpListener();
            throw;
          }
        }
        int i = 0;
        while (i < this.requestBacklog) {
          this.listenerState.listener.BeginGetContext(new AsyncCallback(this.OnContextReceived), this.listenerState.listener);
          i = i + 1;
        }

        // This runs while the lock is held. InitializeApplication locks syncRoot again, which
        // Monitor allows on the same thread.
        this.InitializeApplication();
        Debugger.TR("#(Re)Start successful.");
      }
    }

    /// <summary>
    /// running is cleared first, so the DomainUnload handler does not rebuild the domain that is
    /// unloaded below.
    /// </summary>
    public void StopServer() {
      Debugger.TR("#Stopping server.");
      this.running = false;
      this.listenerState.listener.Stop();
      this.listenerState.listener.Close();
      // A fresh listener lets StartServer register prefixes again, because a closed HttpListener
      // cannot be restarted.
      this.listenerState.listener = new HttpListener();
      bool d = this.aspNetHost == null;
      if (!d) {
        AppDomain.Unload(this.aspNetHost.o);
      }
    }

    /// <summary>
    /// Any failure while reading the context or formatting the line is caught and logged with D, so
    /// logging never throws into the caller.
    /// </summary>
    public static void LogRequest(MelmeTro.core.CHTTPContextWrapper c, int d, string f) {
      try {
        Debugger.TR("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{7} {8}", new object[] {
          TripleDesCrypto.GetTimestamp('R', 69),
          c.GetRemoteAddress(),
          c.GetRemotePort(),
          c.GetHttpVerbName(),
          c.GetRawUrl(),
          c.GetHttpVersion(),
          c.GetLocalAddress(),
          d,
          f
        });
      } catch (Exception ex) {
        Debugger.D(new StringBuilder().Append("Error logging request: ").Append(NativeHelpers.GetExceptionMessage(ex, 'ˆ', 'ʅ')).ToString());
      }
    }

    /// <summary>
    /// Creating the domain happens under the lock with Ready set. The warm-up request afterwards
    /// runs outside the lock, and its failures are only logged.
    /// </summary>
    private void InitializeApplication() {
      lock (this.syncRoot) {
        try {
          this.listenerState.Ready = true;
          this.frameworkPath = this.GetFrameworkPath();
          // Using the known CreateApplicationHost signature, Host is the virtual directory and
          // Prefix is the physical directory.
          this.aspNetHost = (MelmeTro.core.CAspNetHost)ApplicationHost.CreateApplicationHost(typeof(MelmeTro.core.CAspNetHost), this.listenerState.Host, this.listenerState.Prefix);
          this.aspNetHost.VirtualDir = this.listenerState.Host;
          this.aspNetHost.ApplicationPath = IntStack.ResolveFullPath(this.listenerState.Prefix, 381, 'Ķ');
          this.aspNetHost.MachineInstallDirectory = this.frameworkPath;
          // frameworkPath ends with a backslash, so this yields
          // "<framework>\CONFIG\machine.config". If GetFrameworkPath returned "", the path becomes
          // relative.
          this.aspNetHost.MachineConfigPath = new StringBuilder().Append(this.frameworkPath).Append("CONFIG\\machine.config").ToString();
          this.aspNetHost.RootWebConfigPath = new StringBuilder().Append(this.frameworkPath).Append("CONFIG\\web.config").ToString();
          // Every new domain gets its own subscription to serverRef.I.
          this.aspNetHost.o.DomainUnload += new EventHandler(this.serverRef.I);
        } finally {
          // Ready is reset even when host creation throws. That exception then propagates to
          // StartServer, OnAppDomainUnloaded or the retry in ProcessRequest.
          this.listenerState.Ready = false;
        }
      }
      try {
        StringBuilder url = new StringBuilder();
        url.Append(this.listenerState.Secure ? "http://" : "https://").Append(this.hostName == "+" || this.hostName == "*" ? "localhost" : this.hostName).Append(":").Append(this.listenerState.Secure ? this.listenerState.Port : this.port);
        bool flag = ConfigurationRecord.GetHeaderIndex(this.listenerState.Host, 625, 635) != 0 && this.listenerState.Host.StartsWith("/");
        if (!flag) {
          url.Append("/");
        }
        url.Append(this.listenerState.Host);
        flag = this.listenerState.Host.EndsWith("/");
        if (!flag) {
          url.Append("/");
        }
        url.Append("default.rst");
        // The RsaKeyHelper fetch uses a timeout of 1. Errors go to the catch below and do not undo
        // the domain setup.
        RsaKeyHelper warmUpRequest = new RsaKeyHelper(this, new object());
        warmUpRequest.SetTimeout(1);
        warmUpRequest.Fetch(url.ToString());
        Debugger.TR("Application initialization was successful.");
      } catch (Exception ex) {
        Debugger.W("Application initialization failed {0}", new object[] { ex.Message });
      }
    }

    public void OnAppDomainUnloaded(object c, EventArgs d) {
      // StopServer unloads the domain itself: a stopped server is not rebuilt.
      if (!this.running) return;
      Debugger.TR("ASP.NET AppDomain unloaded. Reloading...");
      this.InitializeApplication();
    }

    /// <summary>
    /// When the server is stopped or the listener is not listening, the callback returns without
    /// calling EndGetContext or posting a new accept.
    /// </summary>
    private void OnContextReceived(IAsyncResult c) {
      bool g = this.running;
      if (!g) {
      } else {
        g = this.listenerState.listener.IsListening;
        if (g) {
          object obj = null;
          try {
            obj = this.listenerState.listener.EndGetContext(c);
            Debugger.W("Connection request accepted from {0}", new object[] { ((HttpListenerContext)obj).Request.UserAgent });
            // Work goes to the thread pool so this callback returns quickly and can re-arm the
            // accept.
            ThreadPool.QueueUserWorkItem(new WaitCallback(this.ProcessRequest), (HttpListenerContext)obj);
          } catch (Exception ex) {
            Debugger.D("EndGetContext() failed {0}", new object[] {
              NativeHelpers.GetExceptionMessage(ex, '¿', 'ü')
            });
          } finally {
            // Re-arming in finally keeps the pending-accept count steady even when EndGetContext
            // fails. An HttpListenerException from a listener that stopped in between is ignored.
            g = this.listenerState.listener.IsListening;
            if (g) {
              try {
                this.listenerState.listener.BeginGetContext(new AsyncCallback(this.OnContextReceived), this.listenerState.listener);
              } catch (HttpListenerException) {
              }
            }
          }
        }
      }
    }

    private void ProcessRequest(object c) {
      HttpListenerContext httpListenerContext = (HttpListenerContext)c;
      MelmeTro.core.CHTTPContextWrapper cHTTPContextWrapper = null;
      try {
        // Polls every 100 ms while InitializeApplication is replacing the host, so requests are
        // not passed to a half-built domain.
        while (this.listenerState.Ready) {
          Thread.Sleep(100);
        }
        // The auth schemes, application name and restart flag are read for each request, so
        // changes take effect on the next request.
        cHTTPContextWrapper = new MelmeTro.core.CHTTPContextWrapper(httpListenerContext, this.GetAuthSchemes(), this.GetAppName(), this.IsRestartPending());
        this.aspNetHost.g(cHTTPContextWrapper);
      } catch (Exception ex) {
        Debugger.D("ProcessRequest() failed {0}", new object[] {
          NativeHelpers.GetExceptionMessage(ex, '\u008D', 'Î')
        });
        // After a domain unload, the domain is rebuilt and the same wrapper is retried once. A
        // second failure sends 500 and closes the wrapper.
        bool flag = ex is AppDomainUnloadedException;
        if (flag) {
          try {
            this.InitializeApplication();
            this.aspNetHost.g(cHTTPContextWrapper);
          } catch (Exception ex2) {
            Debugger.D("ProcessRequest() failed {0}", new object[] {
              NativeHelpers.GetExceptionMessage(ex2, 'Μ', 'ϟ')
            });
            flag = cHTTPContextWrapper != null;
            if (flag) {
              cHTTPContextWrapper.SendStatus(500, "Internal Server Error.");
              cHTTPContextWrapper.Close();
            }
          }
        } else {
          // When the wrapper was never built, no response is sent from here.
          flag = cHTTPContextWrapper != null;
          if (flag) {
            cHTTPContextWrapper.SendStatus(500, "Internal Server Error.");
            cHTTPContextWrapper.Close();
          }
        }
      }
    }

    private string BuildPrefix(bool flag, int port) {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append(flag ? "https://" : "http://");
      stringBuilder.Append(this.hostName).Append(':').Append(port).Append(this.listenerState.Host);
      string result = stringBuilder.ToString();
      return result;
    }

    /// <summary>
    /// Locates the ASP.NET install directory through HKLM. Missing entries are created and written,
    /// and any failure is swallowed, leaving text as it was at that point, possibly "".
    /// </summary>
    private string GetFrameworkPath() {
      string text = "";
      RegistryKey registryKey = null;
      RegistryKey registryKey2 = null;
      RegistryKey registryKey3 = null;
      bool flag;
      try {
        // The version is read from the file that holds System.Web's HttpRuntime.
        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(typeof(HttpRuntime).Module.FullyQualifiedName);
        string version = string.Format("{0}.{1}.{2}.{3}", new object[] {
          aP.D(versionInfo, 219, '\u008A'),
          aP.D(versionInfo, 145, 'Ã'),
          DsaPrivateKeySpec.D(versionInfo, 860, 852),
          CodecException.m(versionInfo, 'ȵ', 575)
        });
        string keyName = "Software\\Microsoft\\ASP.NET\\" + version;
        flag = version.StartsWith("1.0.");
        if (!flag) {
          keyName = keyName.Substring(0, keyName.LastIndexOf('.') + 1) + "0";
        }
        registryKey = Registry.LocalMachine.OpenSubKey(keyName);
        flag = registryKey == null || registryKey.GetValue("Path") == null;
        if (!flag) {
          text = (string)registryKey.GetValue("Path");
        } else {
          // Reached when the key or its Path value is missing. The root key is created with
          // RootVer only when it does not exist.
          registryKey2 = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\ASP.NET");
          flag = registryKey2 != null;
          if (!flag) {
            registryKey2 = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\ASP.NET");
            registryKey2.SetValue("RootVer", version);
          }
          string versionFolder = "v" + version.Substring(0, version.LastIndexOf('.'));
          registryKey3 = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\.NETFramework");
          // If the .NETFramework key is missing, registryKey3 is null and this throws, which the
          // empty catch absorbs.
          string installRoot = (string)registryKey3.GetValue("InstallRoot");
          flag = installRoot.EndsWith("\\");
          if (flag) {
            installRoot = installRoot.Substring(0, installRoot.Length - 1);
          }
          // Stores the derived Path and DllFullPath, so later calls read them from the first
          // branch.
          registryKey = Registry.LocalMachine.CreateSubKey(keyName);
          text = installRoot + "\\" + versionFolder;
          registryKey.SetValue("Path", text);
          registryKey.SetValue("DllFullPath", text + "\\aspnet_isapi.dll");
        }
        // The stored Path has no trailing separator, so one is added for the config paths.
        flag = text.EndsWith("\\");
        if (!flag) {
          text = text + "\\";
        }
      } catch {
      }
      flag = registryKey != null;
      if (flag) {
        registryKey.Close();
      }
      flag = registryKey2 != null;
      if (flag) {
        registryKey2.Close();
      }
      flag = registryKey3 != null;
      if (flag) {
        registryKey3.Close();
      }
      return text;
    }

    public void AddHeader(string header) {
    }

    /// <summary>
    /// Only the first element of the bool array is set to true, and the other arguments are
    /// ignored. An empty array throws IndexOutOfRangeException.
    /// </summary>
    public void WriteHeader(byte[] c, string d, string f, string n, bool[] q) {
      q[0] = true;
    }

    /// <summary>
    /// Returns FriendlyName only when key2 XOR key1 equals 49; for example, key1 16 and key2 33
    /// give 49. Any other pair returns null.
    /// </summary>
    internal static string GetCertificateFriendlyName<T0>(T0 certificate, short key1, short key2) where T0 : X509Certificate2 {
      if ((key2 ^ key1) - 49 != 0) {
        return null;
      }
      return certificate.FriendlyName;
    }

    /// <summary>
    /// Delegates to SSLSockFilter.LocateData, which may update offset and count, only when key2 XOR
    /// key1 is 16. Otherwise nothing changes.
    /// </summary>
    internal static void ProcessSecBuffers(byte[] buffer, SecBuffer[] buffers, ref int offset, ref int count, int key1, short key2) {
      if ((key2 ^ key1) - 16 == 0) {
        SSLSockFilter.LocateData(buffer, buffers, ref offset, ref count);
      }
    }
  }
}
