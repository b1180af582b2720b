using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FenreNix;
using Xunit;

namespace MelmeTro.Server.Tests
{
    // The shipped web root (web.config, Global.asax) in a temporary folder with the built
    // assemblies in its bin, served by 014's hosting chain on a free 127.0.0.1 port, as the app
    // server runs it.
    public sealed class ShippedWebRoot : IDisposable
    {
        private readonly string root;
        private readonly AppDomain domain;
        public readonly string BaseUrl;

        public ShippedWebRoot()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "MelmeTro.AppServer", "www", "web.config")))
            {
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            }
            root = Path.Combine(Path.GetTempPath(), "part017-" + Guid.NewGuid().ToString("N"));
            string www = Path.Combine(root, "www");
            Directory.CreateDirectory(Path.Combine(www, "bin"));
            foreach (string file in Directory.GetFiles(Path.Combine(repo, "MelmeTro.AppServer", "www")))
            {
                File.Copy(file, Path.Combine(www, Path.GetFileName(file)));
            }
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(www, "bin", Path.GetFileName(file)));
            }
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            File.WriteAllText(Path.Combine(root, "SolviTia.xml"), File.ReadAllText(Path.Combine(repo, "MelmeTro.AppServer", "SolviTia.xml")).Replace("8181", port.ToString()));
            BaseUrl = "http://127.0.0.1:" + port + "/";
            domain = AppDomain.CreateDomain("appserver017", null, new AppDomainSetup { ApplicationBase = Path.Combine(www, "bin") });
            domain.DoCallBack(Start);
            Assert.True((bool)domain.GetData("started"));
        }

        private static void Start()
        {
            AspNetListener listener = new AspNetListener();
            AppDomain.CurrentDomain.SetData("listener", listener);
            AppDomain.CurrentDomain.SetData("started", listener.Start(true));
        }

        private static void Stop()
        {
            ((AspNetListener)AppDomain.CurrentDomain.GetData("listener")).Stop();
        }

        public void Dispose()
        {
            domain.DoCallBack(Stop);
            AppDomain.Unload(domain);
            Directory.Delete(root, true);
        }
    }

    public class Part017Tests : IClassFixture<ShippedWebRoot>
    {
        private readonly ShippedWebRoot server;

        public Part017Tests(ShippedWebRoot server)
        {
            this.server = server;
        }

        // login.rst is answered by the compiled page (with its config and layout includes): the
        // sign-in form, user prefilled with admin; no licence is installed, so the page shows no
        // licence error but runs (the licence lookup is silent).
        [Fact]
        public void LoginPageRendersTheSignInForm()
        {
            using (WebClient client = new WebClient())
            {
                string page = client.DownloadString(server.BaseUrl + "login.rst");
                Assert.Contains("<title>MelmeTro | Connect</title>", page);
                Assert.Contains("name=\"j_username\" id=\"j_username\" placeholder=\"User\" required=\"true\" type=\"user\" value='admin'", page);
                Assert.Contains("Sign in", page);
                Assert.DoesNotContain("Error", page.Substring(page.IndexOf("<body")));
            }
        }

        // A page that needs a sign-in, and the API, refuse an anonymous request with 401.
        [Fact]
        public void AnonymousRequestsToPagesAndTheApiAreRefused()
        {
            using (WebClient client = new WebClient())
            {
                foreach (string path in new[] { "status.rst", "api.torratia" })
                {
                    WebException refused = Assert.Throws<WebException>(() => client.DownloadString(server.BaseUrl + path));
                    Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
                }
            }
        }
    }
}
