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
            string shipped = Path.Combine(repo, "MelmeTro.AppServer", "www");
            foreach (string file in Directory.GetFiles(shipped))
            {
                File.Copy(file, Path.Combine(www, Path.GetFileName(file)));
            }
            // the pages' scripts, styles and images (ui: the build copies the libraries there)
            foreach (string file in Directory.GetFiles(Path.Combine(shipped, "ui"), "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(www + file.Substring(shipped.Length)));
                File.Copy(file, www + file.Substring(shipped.Length));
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
            // No user exists at first start: the admin user is made with appCreateUser (its auth
            // token is its password), and one transaction is recorded, by the application's own
            // operations in a domain set up as melmetro.exe run from the web root is (web.config
            // its configuration; appWebStart finds App_Data).
            AppDomain setup = AppDomain.CreateDomain("setup017", null, new AppDomainSetup { ApplicationBase = Path.Combine(www, "bin"), ConfigurationFile = Path.Combine(www, "web.config") });
            setup.SetData("www", www);
            setup.DoCallBack(CreateAdmin);
            AdminToken = (string)setup.GetData("token");
            AppDomain.Unload(setup);
            Assert.Equal(20, AdminToken.Length);
            domain = AppDomain.CreateDomain("appserver017", null, new AppDomainSetup { ApplicationBase = Path.Combine(www, "bin") });
            domain.DoCallBack(Start);
            Assert.True((bool)domain.GetData("started"));
            // Application_Start runs appWebStart without waiting for it; until it has read the
            // application's settings no user is found.
            using (WebClient client = new WebClient())
            {
                client.DownloadString(BaseUrl + "login.rst");
            }
            for (int i = 0; i < 100 && !SignsIn(); i++) Thread.Sleep(100);
        }

        private bool SignsIn()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseUrl + "api.torratia");
            request.Headers["x-melmetro-authtoken"] = AdminToken;
            try
            {
                request.GetResponse().Close();
                return true;
            }
            catch (WebException e)
            {
                if (e.Response != null) e.Response.Close();
                return false;
            }
        }

        public readonly string AdminToken;

        private sealed class Items : MarshalByRefObject, RSBCallback
        {
            public string Token;

            public void FireItem(RSBItem item)
            {
                Token = item.GetAttr("authtoken") ?? Token;
            }
        }

        private static void CreateAdmin()
        {
            string www = (string)AppDomain.CurrentDomain.GetData("www");
            Items items = new Items();
            foreach (string[] call in new[] {
                new[] { "appWebStart" },
                new[] { "appCreateUser", "user", "admin", "privileges", "*" },
                new[] { "portSetTransactionLogs", "portid", "p017web", "messageid", "m017web", "direction", "Send", "status", "Sent", "filename", "a.txt", "filesize", "5", "timestamp", "2026-12-13T16:00:00" } })
            {
                RSBEngine engine = new RSBEngine(www, Path.Combine(www, "bin"));
                engine.SetResponseCallBack(items);
                System.Collections.Hashtable args = new System.Collections.Hashtable();
                for (int i = 1; i < call.Length; i += 2) args[call[i]] = call[i + 1];
                engine.SetInput(args);
                engine.Call(call[0]);
            }
            AppDomain.CurrentDomain.SetData("token", items.Token);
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

        // The pages' own script and a library that the build fetched (npm) and copied to www/ui are
        // served, before a sign-in too (the sign-in page loads them).
        [Fact]
        public void TheConsolesScriptsAreServedBeforeSignIn()
        {
            foreach (string path in new[] { "ui/common/js/main.js", "ui/common/js/jquery-1.8.3.min.js" })
                Assert.NotEmpty(Text(Send("GET", path, null, null)));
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

        // A page that needs a sign-in, and the API, refuse an anonymous request, or one with a
        // token no user has, with 401.
        [Fact]
        public void AnonymousRequestsToPagesAndTheApiAreRefused()
        {
            foreach (string path in new[] { "status.rst", "api.torratia", "api.torratia/ports", "api/ports.rsd" })
                Assert.Equal(HttpStatusCode.Unauthorized, Status(Send("GET", path, null, null)));
            Assert.Equal(HttpStatusCode.Unauthorized, Status(Send("GET", "api.torratia/ports", null, null, "x" + server.AdminToken)));
        }

        // The sign-in form posts to Login.aspx: a wrong password goes back to login.rst with its
        // error; the admin user with its auth token as password gets the forms cookie and goes on
        // (303: Global answers a redirect without a sign-in as 401) to default.rst, which sends
        // him on (to about.rst, as no licence is installed); Logout.aspx ends the sign-in.
        [Fact]
        public void TheAdminUserSignsInWithItsTokenAndOut()
        {
            CookieContainer cookies = new CookieContainer();
            HttpWebResponse wrong = Send("POST", "Login.aspx", "j_username=admin&j_password=wrong", cookies);
            Assert.Equal("login.rst?action=error", wrong.Headers["Location"]);
            Assert.Equal(HttpStatusCode.SeeOther, Status(wrong));
            Assert.Contains("Authentication failed.", Text(Send("GET", "login.rst?action=error", null, cookies)));
            Assert.Equal(HttpStatusCode.Unauthorized, Status(Send("GET", "status.rst", null, cookies)));

            cookies = SignIn();
            HttpWebResponse dashboard = Send("GET", "default.rst", null, cookies);
            Assert.Equal("/about.rst", dashboard.Headers["Location"]);
            Assert.Equal(HttpStatusCode.Found, Status(dashboard));

            HttpWebResponse signOut = Send("GET", "Logout.aspx", null, cookies);
            Assert.Equal("login.rst", signOut.Headers["Location"]);
            Assert.Equal(HttpStatusCode.SeeOther, Status(signOut));
            Assert.Equal(HttpStatusCode.Unauthorized, Status(Send("GET", "status.rst", null, cookies)));
        }

        // Signed in, the dashboard, status, ports, profile, about and help pages render whole
        // (an error of a page shows as a danger panel, of the handler as a code line).
        [Fact]
        public void TheSignedInPagesRender()
        {
            CookieContainer cookies = SignIn();
            foreach (string[] page in new[] {
                new[] { "status.rst", "Transactions Today" }, new[] { "ports.rst", "Add Port (Partner)" },
                new[] { "profile.rst", "RNIF Profile" }, new[] { "about.rst", "Licensing Information" },
                new[] { "help/mft/default.rst", "<h1>Introduction</h1>" } })
            {
                string text = Text(Send("GET", page[0], null, cookies));
                Assert.Contains(page[1], text);
                Assert.DoesNotContain("panel-danger", text);
                Assert.DoesNotContain("Code</b>", System.Net.WebUtility.HtmlDecode(text));
            }
        }

        // A script page's torelativepath cuts the web root's folder from a file path under it.
        [Fact]
        public void ToRelativePathMakesAFilePathRelativeToTheWebRoot()
        {
            string path = Path.Combine(server.Www, "sub", "f.txt");
            File.WriteAllText(Path.Combine(server.Www, "relpath.rsb"), "<rsb:set attr=\"out.p\" value=\"" + path +
                "\"/><rsb:set attr=\"out.r\" value=\"[out.p | torelativepath]\"/><rsb:push item=\"out\"/>");
            Assert.Contains("\"r\":\"sub/f.txt\"", Text(Send("GET", "relpath.rsb?@json", null, SignIn())));
        }

        // The ports page's forms: Add Port posts to api/ports.rsd, the settings form puts to it,
        // Delete Port posts with @x-http-method DELETE; the page shows the new port.
        [Fact]
        public void APortIsCreatedEditedAndDeletedFromThePortsPage()
        {
            CookieContainer cookies = SignIn();
            Assert.Contains("\"portid\":\"pw017\"", Text(Send("POST", "api/ports.rsd?@json", "portType=Script&portId=pw017", cookies)));
            string page = Text(Send("GET", "ports.rst?portid=pw017", null, cookies));
            Assert.Contains(Path.Combine("data", "pw017", "Send"), page);
            Assert.DoesNotContain("panel-danger", page);

            Assert.Contains("\"logdebug\":\"true\"", Text(Send("PUT", "api/ports.rsd?@json", "portid=pw017&logdebug=true", cookies)));
            Assert.Contains("\"logdebug\":\"true\"", Text(Send("GET", "api/ports.rsd?portid=pw017&@json", null, cookies)));

            Text(Send("POST", "api/ports.rsd?@json", "PortId=pw017&%40x-http-method=DELETE", cookies));
            Assert.DoesNotContain("pw017", Text(Send("GET", "api/ports.rsd?@json", null, cookies)));
        }

        // The ports page of each port type Add Port offers renders its forms with the new port's
        // settings (the forms read settings a new port has empty; FTP, SFTP, SCP, X12, AS4 and
        // IDoc have the settings form that lists the port's settings).
        [Fact]
        public void ThePortsPageRendersEachPortTypesForms()
        {
            CookieContainer cookies = SignIn();
            foreach (string type in new[] { "AS2", "AS4", "EDIFACT", "Excel", "FTP", "IDoc", "OFTP", "OpenPGP", "SCP", "SFTP", "SOAP", "X12" })
            {
                string port = "pt" + type.ToLower();
                Text(Send("POST", "api/ports.rsd?@json", "portType=" + type + "&portId=" + port, cookies));
                try
                {
                    string page = Text(Send("GET", "ports.rst?portid=" + port, null, cookies));
                    Assert.Contains("[" + type + "]", page);
                    Assert.DoesNotContain("panel-danger", page);
                }
                finally
                {
                    Text(Send("POST", "api/ports.rsd?@json", "PortId=" + port + "&%40x-http-method=DELETE", cookies));
                }
            }
        }

        // A database port's ports page renders its settings form: databaseSettingsFormBegin.rst,
        // the connection settings, databaseSettingsFormEnd.rst with its template editor.
        [Fact]
        public void ThePortsPageRendersADatabasePortsSettingsForm()
        {
            CookieContainer cookies = SignIn();
            Text(Send("POST", "api/ports.rsd?@json", "portType=MySQL&portId=ptdb017", cookies));
            try
            {
                string page = Text(Send("GET", "ports.rst?portid=ptdb017", null, cookies));
                Assert.Contains("id=\"databaseSettingsForm\"", page);
                Assert.Contains("name=\"servername\"", page);
                Assert.Contains("id=\"templateEditorModal\"", page);
                Assert.DoesNotContain("panel-danger", page);
            }
            finally
            {
                Text(Send("POST", "api/ports.rsd?@json", "PortId=ptdb017&%40x-http-method=DELETE", cookies));
            }
        }

        // The REST API with the admin user's token (x-melmetro-authtoken): ports are listed,
        // created and changed (JSON bodies) and deleted; the transactions list what was recorded, the logs what
        // went wrong (the read of the deleted port).
        [Fact]
        public void TheApiManagesPortsAndReadsTransactionsAndLogsWithAToken()
        {
            string token = server.AdminToken;
            Assert.Contains("\"portid\":\"pa017\"", Text(Send("POST", "api.torratia/ports?@json", "{\"PortId\":\"pa017\",\"PortType\":\"Script\"}", null, token)));
            Assert.Contains("\"portid\":\"pa017\"", Text(Send("GET", "api.torratia/ports?@json", null, null, token)));
            Assert.Contains("\"logdebug\":\"true\"", Text(Send("PUT", "api.torratia/ports('pa017')?@json", "{\"LogDebug\":\"true\"}", null, token)));
            Assert.Contains("\"logdebug\":\"true\"", Text(Send("GET", "api.torratia/ports('pa017')?@json", null, null, token)));
            Text(Send("DELETE", "api.torratia/ports('pa017')?@json", null, null, token));
            Assert.Contains("Port [pa017] doesn't exists.", Text(Send("GET", "api.torratia/ports('pa017')?@json", null, null, token)));

            Assert.Contains("\"messageid\":\"m017web\"", Text(Send("GET", "api.torratia/transactions?@json", null, null, token)));
            Assert.Contains("Port [pa017] doesn't exists.", Text(Send("GET", "api.torratia/logs?@json", null, null, token)));
        }

        // Ports created through the API (201, as its help page says) are listed by its JSON
        // answer, whose body ends where the JSON ends (the chunk framing is the listener's only),
        // and the files in their folders by a $filter and $top.
        [Fact]
        public void TheApiListsCreatedPortsAsJson()
        {
            foreach (string port in new[] { "pj017a", "pj017b" })
                Assert.Equal(HttpStatusCode.Created, Status(Send("POST", "api.torratia/ports", "{\"PortId\":\"" + port + "\",\"PortType\":\"Script\"}", null, server.AdminToken)));
            string json = Text(Send("GET", "api.torratia/ports?@json", null, null, server.AdminToken));
            Assert.StartsWith("{\"items\":[", json);
            Assert.EndsWith("}]}", json);
            Assert.Contains("\"portid\":\"pj017a\"", json);
            Assert.Contains("\"portid\":\"pj017b\"", json);
            // A GET with a JSON content type and no body, as API clients send it, answers the same.
            Assert.Equal(json, Text(Send("GET", "api.torratia/ports?@json", "", null, server.AdminToken)));
            // $top and a $filter leave one port; a port that does not exist answers 404.
            Assert.Equal(2, Text(Send("GET", "api.torratia/ports?@json&$top=1", null, null, server.AdminToken)).Split(new[] { "\"portid\":" }, StringSplitOptions.None).Length);
            string filtered = Text(Send("GET", "api.torratia/ports?@json&$filter=PortId%20eq%20'pj017b'", null, null, server.AdminToken));
            Assert.Contains("\"portid\":\"pj017b\"", filtered);
            Assert.DoesNotContain("pj017a", filtered);
            Assert.Equal(HttpStatusCode.NotFound, Status(Send("GET", "api.torratia/ports('nosuch')", null, null, server.AdminToken)));
            // The files resource's $filter on PortId and Folder lists that folder's files only.
            string data = Path.Combine(Path.GetDirectoryName(server.Www), "data");
            File.WriteAllText(Path.Combine(data, "pj017a", "Send", "s.txt"), "s");
            File.WriteAllText(Path.Combine(data, "pj017a", "Receive", "r.txt"), "r");
            File.WriteAllText(Path.Combine(data, "pj017b", "Send", "r.txt"), "r");
            string files = Text(Send("GET", "api.torratia/files?@json&$filter=PortId%20eq%20'pj017a'%20and%20Folder%20eq%20'Send'", null, null, server.AdminToken));
            Assert.Contains("\"filename\":\"s.txt\",", files);
            Assert.DoesNotContain("r.txt", files);
            // $top caps the files of all folders together.
            Assert.Equal(2, Text(Send("GET", "api.torratia/files?@json&$top=1", null, null, server.AdminToken)).Split(new[] { "\"filename\":" }, StringSplitOptions.None).Length);
        }

        // An OData $filter reaches the transactions' query: the recorded one matches, another
        // message id none.
        [Fact]
        public void TheApiFiltersTransactions()
        {
            Assert.Contains("\"messageid\":\"m017web\"", Text(Send("GET", "api.torratia/transactions?@json&$filter=MessageId%20eq%20'm017web'", null, null, server.AdminToken)));
            Assert.Equal("{\"items\":[]}", Text(Send("GET", "api.torratia/transactions?@json&$filter=MessageId%20eq%20'none'", null, null, server.AdminToken)));
        }

        // A bare contains() joined by "and" to a comparison is a valid $filter.
        [Fact]
        public void TheApiFiltersTransactionsByContainsAndAComparison()
        {
            Assert.Contains("\"messageid\":\"m017web\"", Text(Send("GET", "api.torratia/transactions?@json&$filter=contains(MessageId,'017w')%20and%20Status%20eq%20'Sent'", null, null, server.AdminToken)));
        }

        // A partner's MDN to pub/ReceiveMDN.rsb (AS2-From an AS2 port) reaches the MDN handling of
        // as2portReceiveMDN: it reads the original message id and refuses it, as no message of
        // that id waits for an MDN (901).
        [Fact]
        public void APartnersMdnReachesTheMdnHandling()
        {
            Text(Send("POST", "api.torratia/ports?@json", "{\"PortId\":\"pm017\",\"PortType\":\"AS2\"}", null, server.AdminToken));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server.BaseUrl + "pub/ReceiveMDN.rsb");
            request.Method = "POST";
            request.ContentType = "multipart/report; report-type=disposition-notification; boundary=b";
            request.Headers["AS2-From"] = "pm017";
            request.Headers["AS2-To"] = "ME";
            byte[] body = System.Text.Encoding.ASCII.GetBytes("--b\r\nContent-Type: message/disposition-notification\r\n\r\nOriginal-Message-ID: <m017@me>\r\nDisposition: automatic-action/MDN-sent-automatically; processed\r\n\r\n--b--\r\n");
            using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                Assert.Contains("The MDN received for the message Id m017@me was not expected", reader.ReadToEnd());
        }

        // The profile page's Create Certificate posts to api/createCert.rsb from the site (its
        // Referer, which the page's check wants): the certificate is made.
        [Fact]
        public void TheProfilePageCreatesACertificate()
        {
            CookieContainer cookies = SignIn();
            string form = "Filename=pc017&CommonName=Page017&Serialnumber=1&Password=secret1";
            Assert.Contains("\"pubname\":\"pc017.cer\"", Text(Send("POST", "api/createCert.rsb?@json", form, cookies)));
        }

        // The profile page's Add User form posted as a browser posts it (its privileges list's name
        // once for each chosen method) adds a user with every chosen method.
        [Fact]
        public void TheProfilePageAddsAnApiUserWithEachChosenPrivilege()
        {
            CookieContainer cookies = SignIn();
            string page = Text(Send("GET", "profile.rst", null, cookies));
            string list = Uri.EscapeDataString(System.Text.RegularExpressions.Regex.Match(page, "<select class=\"form-control\" name=\"([^\"]+)\" multiple>").Groups[1].Value);
            Text(Send("POST", "src/users.rsd?@json", "Active=True&User=api017&" + list + "=GET&" + list + "=POST", cookies));
            Assert.Matches("<td>api017</td><td>[^<]+</td><td>GET,POST</td>", Text(Send("GET", "profile.rst", null, cookies)));
        }

        // A request from another site whose address holds this site's address is refused by the
        // pages' Referer checks, as one from no page is.
        [Fact]
        public void ARequestFromAnotherSiteIsRefused()
        {
            CookieContainer cookies = SignIn();
            string other = "http://other.example/?from=" + server.BaseUrl;
            Assert.Equal(HttpStatusCode.OK, Status(Send("GET", "src/users.rsd?@json", null, cookies)));
            Assert.Equal(HttpStatusCode.Forbidden, Status(Send("GET", "src/users.rsd?@json", null, cookies, null, other)));
            Assert.DoesNotContain("Please visit resource from app site.", Text(Send("GET", "includes/preventCSRF.rsb", null, cookies)));
            Assert.Contains("Please visit resource from app site.", Text(Send("GET", "includes/preventCSRF.rsb", null, cookies, null, other)));
        }

        // view.rst sends a file of the profile's data folder under the given name, quoted in
        // Content-Disposition, less its line breaks and quotes.
        [Fact]
        public void ViewSendsAFileUnderItsNameQuoted()
        {
            string file = Path.Combine(Path.GetDirectoryName(server.Www), "data", "view017.txt");
            File.WriteAllText(file, "v");
            HttpWebResponse response = Send("GET", "src/view.rst?file=" + Uri.EscapeDataString(file) + "&fileName=my%20%22report%22%0D%0A.txt", null, SignIn());
            Assert.Equal("inline; filename=\"my report.txt\"", response.Headers["Content-Disposition"]);
            Assert.Equal("v", Text(response));
        }

        private CookieContainer SignIn()
        {
            CookieContainer cookies = new CookieContainer();
            HttpWebResponse signIn = Send("POST", "Login.aspx", "j_username=admin&j_password=" + server.AdminToken, cookies);
            Assert.Equal("default.rst", signIn.Headers["Location"]);
            Assert.Equal(HttpStatusCode.SeeOther, Status(signIn));
            return cookies;
        }

        // A request as the pages' scripts send it (from a page of the site, so with its Referer;
        // a form or a JSON body, "" a JSON content type and no body), redirects not followed; an
        // answer with an error status is returned like any other.
        private HttpWebResponse Send(string method, string path, string form, CookieContainer cookies, string token = null, string referer = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server.BaseUrl + path);
            request.Method = method;
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies ?? new CookieContainer();
            request.Referer = referer ?? server.BaseUrl + "ports.rst";
            if (token != null) request.Headers["x-melmetro-authtoken"] = token;
            if (form != null)
            {
                request.ContentType = form.StartsWith("{") || form == "" ? "application/json" : "application/x-www-form-urlencoded";
                byte[] body = System.Text.Encoding.UTF8.GetBytes(form);
                if (body.Length > 0) using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        private static HttpStatusCode Status(HttpWebResponse response)
        {
            using (response) return response.StatusCode;
        }

        private static string Text(HttpWebResponse response)
        {
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return reader.ReadToEnd();
            }
        }

        // A partner posts an AS2 message to the partner endpoints (AS2-From/AS2-To headers) and an
        // AS4 message (none) to pub/Receive.rsb: the pages hand the request to as2portReceiveFile
        // and as4portReceive, which stop at the receive base's licence check (no licence ships).
        [Fact]
        public void PartnerMessagesReachTheReceiveOperations()
        {
            foreach (string[] post in new[] {
                new[] { "pub/Receive.rsb", "PARTNER", "application/pkcs7-mime; smime-type=enveloped-data" },
                new[] { "as2connector/pub/ReceiveFile.rsb", "PARTNER", "application/pkcs7-mime; smime-type=enveloped-data" },
                new[] { "pub/Receive.rsb", null, "multipart/related; type=\"application/soap+xml\"; boundary=b" } })
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(server.BaseUrl + post[0]);
                request.Method = "POST";
                request.ContentType = post[2];
                if (post[1] != null)
                {
                    request.Headers["AS2-From"] = "\"" + post[1] + "\"";
                    request.Headers["AS2-To"] = "ME";
                    request.Headers["AS2-Version"] = "1.2";
                    request.Headers["Message-ID"] = "<m017@partner>";
                }
                byte[] body = System.Text.Encoding.ASCII.GetBytes("MIAGCSqGSIb3DQEHA6CAMIACAQAxggE=");
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                HttpWebResponse response;
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e) when (e.Response != null)
                {
                    response = (HttpWebResponse)e.Response;
                }
                string text;
                using (response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream())) text = reader.ReadToEnd();
                Assert.Contains("Could not find a valid license", text);
                Assert.DoesNotContain("could not be found", text);
            }
        }

        // A script's fileReceive call without data refuses it and leaves the file named as it was.
        [Fact]
        public void AReceiveWithoutDataKeepsTheExistingFile()
        {
            string file = Path.Combine(server.Www, "kept.txt");
            File.WriteAllText(file, "kept");
            File.WriteAllText(Path.Combine(server.Www, "receive.rsb"), "<rsb:call op=\"fileReceive\" xmlns:rsb=\"http://www.rssbus.com/ns/rsbscript/2\"><rsb:push/></rsb:call>");
            Assert.Contains("File contents must be specified.", Text(Send("GET", "receive.rsb?File=" + Uri.EscapeDataString(file) + "&@json", null, SignIn())));
            Assert.Equal("kept", File.ReadAllText(file));
        }

        // A connection to an IPv6 address with no local host set binds to the IPv6 wildcard and
        // is made.
        [Fact]
        public void ConnectingToAnIPv6AddressIsMade()
        {
            TcpListener listener = new TcpListener(IPAddress.IPv6Loopback, 0);
            listener.Start();
            try
            {
                System.Threading.Tasks.Task<TcpClient> accept = listener.AcceptTcpClientAsync();
                QuadeRix.ProxyClient client = new QuadeRix.ProxyClient(null, new object());
                client.Connect("::1", ((IPEndPoint)listener.LocalEndpoint).Port);
                Assert.True(accept.Wait(10000));
                accept.Result.Close();
                client.Disconnect();
            }
            finally
            {
                listener.Stop();
            }
        }

        // An S3 connection with HTTPS on keeps it when a region is set, for a listed region and
        // for one the list lacks (its endpoint is s3.<region>.amazonaws.com).
        [Fact]
        public void AnS3RegionKeepsHttps()
        {
            QuadeRix.CloudConnection s3 = new QuadeRix.CloudConnection();
            s3.SetFlagKs(true);
            s3.ResolveHost("Region=us-west-2");
            Assert.Equal("https://s3-us-west-2.amazonaws.com", s3.ResolveHost("Url"));
            s3.ResolveHost("Region=us-east-2");
            Assert.Equal("https://s3.us-east-2.amazonaws.com", s3.ResolveHost("Url"));
        }

        // A folder that the file service makes on S3 or Azure storage, its keys first on the URL's
        // query, is a private bucket or container: the request asks for no public access.
        [Fact]
        public void FoldersMadeOnS3AndAzureStorageArePrivate()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new System.Collections.Generic.List<string>();
            Thread service = new Thread(() =>
            {
                for (int i = 0; i < 2; i++)
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        StreamReader reader = new StreamReader(client.GetStream());
                        string head = "";
                        for (string line; !string.IsNullOrEmpty(line = reader.ReadLine());) head += line + "\n";
                        requests.Add(head);
                        byte[] ok = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        client.GetStream().Write(ok, 0, ok.Length);
                    }
            }) { IsBackground = true };
            service.Start();
            string host = "://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            QuadeRix.RoutingFileService files = new QuadeRix.RoutingFileService(null);
            try
            {
                files.CreateDir("s3" + host + "/box/?AccessKey=a&SecretKey=b");
                files.CreateDir("mscs" + host + "/acct/box?SharedKey=c2VjcmV0");
            }
            finally
            {
                listener.Stop();
            }
            Assert.Contains("x-amz-acl: private\n", requests[0]);
            Assert.Contains("x-ms-prop-publicaccess: false\n", requests[1]);
        }

        // An EDI segment definition, read as MessageParser reads a .segment include, keeps an
        // unnamed composite with its data elements under its segment.
        [Fact]
        public void AnUnnamedCompositeStaysUnderItsSegment()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<segments><segment name=\"N1\"><composite><data ref=\"a\"/><data ref=\"b\"/></composite></segment></segments>");
            QuadeRix.SegmentBuilder builder = new QuadeRix.SegmentBuilder();
            new QuadeRix.SchemaHandler(builder).SetDefaultNamespace(file);
            File.Delete(file);
            QuadeRix.MessageNode composite = (QuadeRix.MessageNode)builder.FindGroup("N1").GetChildren().GetItem(0);
            Assert.Equal(2, composite.GetChildren().GetCount());
        }

        // EDATE and EOMONTH shift by months: 2024-01-31 plus one month is 2024-02-29, and the
        // end of the month after 2024-01-15 is 2024-02-29.
        [Fact]
        public void EdateAndEomonthShiftByMonths()
        {
            object[] args = { new DateTime(2024, 1, 31), 1 };
            Assert.Equal(new DateTime(2024, 2, 29), new QuadeRix.EdateFunction().Evaluate(args, false));
            args = new object[] { new DateTime(2024, 1, 15), 1 };
            Assert.Equal(new DateTime(2024, 2, 29), new QuadeRix.EomonthFunction().Evaluate(args, false));
        }

        // CEILING rounds a number up to the next multiple of the significance.
        [Fact]
        public void CeilingRoundsUpToTheSignificance()
        {
            Assert.Equal(3.0, new QuadeRix.CeilingFunction().Evaluate(new object[] { 2.5, 1.0 }, false));
        }

        // ROUND, as FIXED calls it, takes 2.3 to 2 and -2.3 to -2.
        [Fact]
        public void RoundGoesToTheNearestInteger()
        {
            Assert.Equal(2.0, QuadeRix.FunctionRegistry.RoundFunction.Evaluate(new object[] { 2.3, 0 }, false));
            Assert.Equal(-2.0, QuadeRix.FunctionRegistry.RoundFunction.Evaluate(new object[] { -2.3, 0 }, false));
        }

        // An FTP port or OFTP profile without enabled protocols offers TLS 1.1 and 1.2; a list the
        // user set is kept.
        [Fact]
        public void WithoutEnabledProtocolsTls11And12AreOffered()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tls017-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "f"));
            File.WriteAllText(Path.Combine(dir, "f", "port.cfg"), "PortType = FTP\n");
            QuadeRix.FtpPort ftp = (QuadeRix.FtpPort)QuadeRix.Port2.GetPort(dir, "f");
            Assert.Equal("TLSv1.1,TLSv1.2", ftp.GetValue("sslenabledprotocols"));
            ftp.SetValue("sslenabledprotocols", "");
            Assert.Equal("TLSv1.1,TLSv1.2", ftp.SslEnabledProtocols());
            ftp.SetValue("sslenabledprotocols", "TLSv1.0");
            Assert.Equal("TLSv1.0", ftp.SslEnabledProtocols());
            QuadeRix.OftpSettings oftp = new QuadeRix.OftpSettings(dir);
            Assert.Equal("TLSv1.1,TLSv1.2", oftp.GetValue("sslenabledprotocols"));
            oftp.SetValue("sslenabledprotocols", "");
            Assert.Equal("TLSv1.1,TLSv1.2", oftp.SslProtocols());
        }

        // The "*" cipher suite list neither offers nor takes RC4, DES or MD5 suites; one named
        // outright still is.
        [Fact]
        public void TheWildcardSuiteListLeavesOutRc4DesAndMd5()
        {
            int[] offered = QuadeRix.CipherSuite.ResolveSuiteList("*", 771, false);
            Assert.Contains(47, offered);
            Assert.DoesNotContain(4, offered);
            Assert.DoesNotContain(5, offered);
            Assert.DoesNotContain(9, offered);
            Assert.Null(QuadeRix.CipherSuite.SelectSuite(new[] { 24, 26 }, null, "*", false, false));
            Assert.Equal(new[] { 5 }, QuadeRix.CipherSuite.ResolveSuiteList("TLS_RSA_WITH_RC4_128_SHA", 771, false));
            Assert.Equal("TLS_DH_anon_WITH_RC4_128_MD5", QuadeRix.CipherSuite.SelectSuite(new[] { 24 }, null, "TLS_DH_anon_WITH_RC4_128_MD5", false, false).ToString());
            Assert.Null(QuadeRix.CipherSuite2.SelectSuites(new[] { 26 }, null, "*", false));
            Assert.Equal("TLS_DH_ANON_WITH_DES_CBC_SHA", QuadeRix.CipherSuite2.SelectSuites(new[] { 26 }, null, "TLS_DH_ANON_WITH_DES_CBC_SHA", false).ToString());
        }

        // An empty SSH cipher or MAC list takes the default list, not "none".
        [Fact]
        public void AnEmptySshCipherOrMacListTakesTheDefaults()
        {
            Assert.Equal("aes256-ctr", QuadeRix.SshAlgorithmNames.FilterCipherAlgorithms(new string[0])[0]);
            Assert.Equal("hmac-sha1", QuadeRix.SshAlgorithmNames.FilterMacAlgorithms(null)[0]);
        }
    }
}
