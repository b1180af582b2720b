using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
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
        public readonly string Www;

        public ShippedWebRoot()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "MelmeTro.AppServer", "www", "web.config")))
            {
                repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            }
            root = Path.Combine(Path.GetTempPath(), "part017-" + Guid.NewGuid().ToString("N"));
            string www = Www = Path.Combine(root, "www");
            Directory.CreateDirectory(Path.Combine(www, "bin"));
            foreach (string file in Directory.GetFiles(Path.Combine(repo, "MelmeTro.AppServer", "www")))
            {
                File.Copy(file, Path.Combine(www, Path.GetFileName(file)));
            }
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                // The native SQLite library is linked, not copied: Mono crashes when two
                // application domains of a process load it from two different files.
                if (Path.GetFileName(file) == "SQLite.Interop.dll")
                    Assert.Equal(0, symlink(file, Path.Combine(www, "bin", Path.GetFileName(file))));
                else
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

        [DllImport("libc")]
        private static extern int symlink(string target, string link);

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

        // The first request starts the application: Application_Start runs appWebStart, which
        // creates its tables in the database web.config names (App_Data/app.db).
        [Fact]
        public void ApplicationStartCreatesTheAppTables()
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadString(server.BaseUrl + "login.rst");
            }
            // The schema is read from the file's text: SQLite is already loaded in the server's
            // application domain, and a second domain must not open the native library again.
            string db = Path.Combine(server.Www, "App_Data", "app.db");
            string schema = "";
            for (int i = 0; i < 100 && !schema.Contains("CREATE TABLE [app_settings]"); i++)
            {
                Thread.Sleep(100);
                if (!File.Exists(db)) continue;
                using (FileStream file = new FileStream(db, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (StreamReader reader = new StreamReader(file, System.Text.Encoding.GetEncoding("iso-8859-1")))
                {
                    schema = reader.ReadToEnd();
                }
            }
            Assert.Contains("CREATE TABLE [app_users] ([username] nvarchar(250) NOT NULL,", schema);
            Assert.Contains("CREATE TABLE [app_scripts] ([name] nvarchar(255),", schema);
            Assert.Contains("CREATE TABLE [app_settings] ([section] nvarchar(200),", schema);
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
