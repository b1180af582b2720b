using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// The app and port operations of 017 run by name through the engine, as the console runs them:
    /// one RSBEngine a call on an app root in a temporary folder, the inputs set, the items handed
    /// to a callback. appWebStart, which the web application calls first, sets the data folders: the
    /// users and ports go in "data" beside the app root, the transaction log in its "app_data".
    /// </summary>
    public class Part017OpsTests : IClassFixture<Part017OpsTests.AppRoot>
    {
        /// <summary>
        /// The engine's host, and so its app root, is made once a process, by the first engine: the
        /// folders the operations make are those of the root the host has (the temporary one, unless
        /// another test made the host first); the ones that were not there before go when the
        /// process ends, not with the class: the host and what it keeps for the process (the app
        /// log's tables, made once in App_Data) outlive a class, and other classes share them.
        /// </summary>
        public class AppRoot
        {
            private readonly string folder = Path.Combine(Path.GetTempPath(), "part017ops-" + Guid.NewGuid().ToString("N"));
            private readonly List<string> made = new List<string>();

            public AppRoot()
            {
                Directory.CreateDirectory(Path.Combine(folder, "www"));
                new RSBEngine(Path.Combine(folder, "www"), Path.GetDirectoryName(typeof(Part017OpsTests).Assembly.Location)).Dispose();
                string root = Path.GetFullPath(RSBEngine.GetAppRoot()).TrimEnd(Path.DirectorySeparatorChar);
                made.Add(folder);
                foreach (string dir in new[] { Path.Combine(Path.GetDirectoryName(root), "data"), Path.Combine(root, "app_data") })
                    if (!Directory.Exists(dir)) made.Add(dir);
                AppDomain.CurrentDomain.DomainUnload += Delete;
                AppDomain.CurrentDomain.ProcessExit += Delete;
            }

            public string Root
            {
                get { return Path.Combine(folder, "www"); }
            }

            private void Delete(object sender, EventArgs e)
            {
                foreach (string dir in made)
                    if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        private readonly string root;
        private readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 8);

        public Part017OpsTests(AppRoot app)
        {
            root = app.Root;
            Call("appWebStart");
        }

        /// <summary>
        /// The items of a call, as the engine's callback sees them (the item is reused, so its values
        /// are copied); an error comes as its RSBException.
        /// </summary>
        private sealed class Feed : RSBCallback
        {
            public List<Dictionary<string, string>> Items = new List<Dictionary<string, string>>();
            public RSBException Error;

            public void FireItem(RSBItem item)
            {
                Items.Add(item.ListAttrs().Distinct().ToDictionary(name => name, name => item.GetAttr(name)));
            }

            public string ErrorMessage
            {
                get { return Error == null ? null : Error.GetMessage(); }
            }
        }

        private Feed Call(string operation, params string[] inputs)
        {
            Hashtable args = new Hashtable();
            for (int i = 0; i < inputs.Length; i += 2) args[inputs[i]] = inputs[i + 1];
            Feed feed = new Feed();
            RSBEngine engine = new RSBEngine(root, Path.GetDirectoryName(typeof(Part017OpsTests).Assembly.Location));
            engine.SetResponseCallBack(feed);
            engine.SetInput(args);
            try
            {
                engine.Call(operation);
            }
            catch (RSBException e)
            {
                feed.Error = e;
            }
            engine.Dispose();
            return feed;
        }

        private static Dictionary<string, string> Find(Feed feed, string name, string value)
        {
            return feed.Items.FirstOrDefault(i => i.ContainsKey(name) && i[name] == value);
        }

        [Fact]
        public void AUserIsCreatedListedAndDeleted()
        {
            string user = "u" + unique;
            Feed created = Call("appCreateUser", "user", user, "privileges", "GET");
            Assert.Null(created.ErrorMessage);
            string token = created.Items.Single()["authtoken"];
            Assert.Equal(20, token.Length);

            Dictionary<string, string> listed = Find(Call("appGetUsers"), "username", user);
            Assert.NotNull(listed);
            Assert.Equal(token, listed["authtoken"]);
            Assert.Equal("GET", listed["method"]);
            Assert.Equal("True", listed["active"]);

            Assert.Null(Call("appDeleteUser", "user", user).ErrorMessage);
            Assert.Null(Find(Call("appGetUsers"), "username", user));
        }

        [Fact]
        public void AUserNameIsTakenOnce()
        {
            string user = "v" + unique;
            Call("appCreateUser", "user", user);
            try
            {
                Feed again = Call("appCreateUser", "user", user);
                Assert.Equal("CreateUser", again.Error.GetCode());
                Assert.Contains("already exist", again.ErrorMessage);
            }
            finally
            {
                Call("appDeleteUser", "user", user);
            }
        }

        [Fact]
        public void AConnectionStringWithSpacesAfterItsEqualsSignsIsParsed()
        {
            Feed feed = Call("appParseConnectionString", "connectionstring", "Server= 'db one';User=sa;Password= ;");
            Assert.Null(feed.ErrorMessage);
            Assert.Equal("db one", feed.Items.Single()["server"]);
            Assert.Equal("sa", feed.Items.Single()["user"]);
        }

        [Fact]
        public void APortIsCreatedListedChangedAndDeleted()
        {
            string port = "p" + unique;
            Feed created = Call("portCreatePort", "portid", port, "porttype", "Script");
            Assert.Null(created.ErrorMessage);
            string folder = created.Items.Single()["sendfolder"];
            Assert.True(Directory.Exists(folder));

            Assert.NotNull(Find(Call("portGetPorts"), "portid", port));
            Assert.Null(Call("portSetPort", "portid", port, "logdebug", "true").ErrorMessage);
            Assert.Equal("true", Call("portGetPorts", "portid", port).Items.Single()["logdebug"]);

            Assert.Null(Call("portDeletePort", "portid", port).ErrorMessage);
            Assert.Null(Find(Call("portGetPorts"), "portid", port));
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void APortIdIsOneFolderName()
        {
            string port = "q" + unique;
            Assert.Contains("Illegal Port Id", Call("portCreatePort", "portid", port + " x", "porttype", "Script").ErrorMessage);
            Assert.Contains("Unknown port type", Call("portCreatePort", "portid", port, "porttype", "Nothing").ErrorMessage);
            Call("portCreatePort", "portid", port, "porttype", "Script");
            try
            {
                Assert.Contains("already exists", Call("portCreatePort", "portid", port, "porttype", "Script").ErrorMessage);
            }
            finally
            {
                Call("portDeletePort", "portid", port);
            }
        }

        /// <summary>
        /// Sending is refused by the licence check of the send operations (no licence is found on
        /// this system): the file stays in the Send folder and the log gets no entry for it. What a
        /// send records (SetTransactionLogs, as the send operations call it) the port's log lists.
        /// </summary>
        [Fact]
        public void TheTransactionLogListsWhatASendRecords()
        {
            string port = "s" + unique;
            string folder = Call("portCreatePort", "portid", port, "porttype", "Script").Items.Single()["sendfolder"];
            try
            {
                string file = Path.Combine(folder, "a.txt");
                File.WriteAllText(file, "hello");
                Feed sent = Call("scriptportSendFile", "portid", port, "file", "a.txt");
                Assert.Equal("License", sent.Error.GetCode());
                Assert.True(File.Exists(file));
                Assert.Null(Find(Call("portGetTransactionLogs"), "portid", port));

                Assert.Null(Call("portSetTransactionLogs", "portid", port, "messageid", "m" + unique, "direction", "Send", "status", "Sent",
                    "filename", "a.txt", "filepath", file, "filesize", "5", "timestamp", "2026-12-13T16:00:00").ErrorMessage);
                Dictionary<string, string> logged = Find(Call("portGetTransactionLogs"), "portid", port);
                Assert.NotNull(logged);
                Assert.Equal("m" + unique, logged["messageid"]);
                Assert.Equal("Send", logged["direction"]);
                Assert.Equal("Sent", logged["status"]);
                Assert.Equal("a.txt", logged["filename"]);
                Assert.Equal("5", logged["filesize"]);
            }
            finally
            {
                Call("portDeletePort", "portid", port);
            }
        }

        /// <summary>
        /// appSetAppLogs, which the engine's logger and the web application's error event call, writes
        /// the row appGetAppLogs lists (the app_logs table is made on first use).
        /// </summary>
        [Fact]
        public void AnAppLogEntryIsWrittenAndListed()
        {
            string message = "m" + unique;
            Assert.Null(Call("appSetAppLogs", "script", "~/x.rsb", "type", "error", "message", message, "timestamp", "2026-12-13T16:00:00.000").ErrorMessage);
            Dictionary<string, string> logged = Find(Call("appGetAppLogs"), "message", message);
            Assert.NotNull(logged);
            Assert.Equal("error", logged["type"]);
            Assert.Equal("~/x.rsb", logged["script"]);
        }

        /// <summary>
        /// appWebStart (through portWebStart) starts the automation service on a timer and the
        /// retention task on the scheduler; the service, as the timer calls it, takes the file
        /// dropped in the Send folder of a port with automation on to the port's send, which stops
        /// at the licence check: the file stays and the failure is in the app log.
        /// </summary>
        [Fact]
        public void TheAutomationServicePicksUpADroppedFile()
        {
            Assert.NotNull(Find(Call("timerList"), "timer:url", "portAutomationService"));
            Assert.NotNull(Find(Call("schedulerListTasks"), "scheduler:url", "portAutomationTask"));

            string port = "a" + unique;
            string folder = Call("portCreatePort", "portid", port, "porttype", "SFTP").Items.Single()["sendfolder"];
            try
            {
                Call("portSetPort", "portid", port, "automationupload", "True", "remotehost", "127.0.0.1");
                string file = Path.Combine(folder, "dropped.txt");
                File.WriteAllText(file, "hello");
                Assert.Null(Call("portAutomationService").ErrorMessage);
                Assert.True(File.Exists(file));
                // The engine's log goes to the app log on a thread of its own: it is there a moment later.
                Func<bool> logged = () => Call("appGetAppLogs").Items.Any(i => i["message"].StartsWith("Unable to send files to [" + port + "]: [License]"));
                for (int i = 0; i < 50 && !logged(); i++) System.Threading.Thread.Sleep(100);
                Assert.True(logged());
            }
            finally
            {
                Call("portDeletePort", "portid", port);
            }
        }

        /// <summary>
        /// The retention task, with the profile's delete action, deletes the transactions and the
        /// port's log folders and files older than the days it keeps (in the log folder and in its
        /// Sent folder) and leaves the newer ones; an AS2 port has its PendingInfo folder swept too.
        /// </summary>
        [Fact]
        public void TheRetentionTaskDeletesOldTransactions()
        {
            string port = "r" + unique, as2 = "t" + unique;
            string logs = Call("portCreatePort", "portid", port, "porttype", "SFTP").Items.Single()["logfolder"];
            string pending = Call("portCreatePort", "portid", as2, "porttype", "AS2").Items.Single()["pendinginfofolder"];
            try
            {
                string old = Path.Combine(logs, "Sent", "old"), recent = Path.Combine(logs, "Sent", "new"), info = Path.Combine(pending, "m1");
                string message = Path.Combine(logs, "m-old"), loose = Path.Combine(logs, "m-old.log");
                foreach (string dir in new[] { old, recent, info, message }) Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(message, "a.log"), "x");
                File.WriteAllText(loose, "x");
                foreach (string entry in new[] { old, info, Path.Combine(message, "a.log"), message, loose }) Directory.SetLastWriteTime(entry, DateTime.Now.AddDays(-30));
                string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                Call("portSetTransactionLogs", "portid", port, "messageid", "old" + unique, "direction", "Send", "status", "Sent", "filename", "a.txt", "filepath", "a.txt", "filesize", "1", "timestamp", DateTime.Now.AddDays(-30).ToString("yyyy-MM-ddTHH:mm:ss"));
                Call("portSetTransactionLogs", "portid", port, "messageid", "new" + unique, "direction", "Send", "status", "Sent", "filename", "a.txt", "filepath", "a.txt", "filesize", "1", "timestamp", now);

                Call("portSetProfile", "autotasktype", "Delete", "autotaskinterval", "7");
                Assert.Null(Call("portAutomationTask").ErrorMessage);
                Feed logged = Call("portGetTransactionLogs");
                Assert.Null(Find(logged, "messageid", "old" + unique));
                Assert.NotNull(Find(logged, "messageid", "new" + unique));
                Assert.False(Directory.Exists(old));
                Assert.True(Directory.Exists(recent));
                Assert.False(Directory.Exists(info));
                Assert.False(Directory.Exists(message));
                Assert.False(File.Exists(loose));
            }
            finally
            {
                Call("portSetProfile", "autotasktype", "", "autotaskinterval", "");
                Call("portDeletePort", "portid", port);
                Call("portDeletePort", "portid", as2);
            }
        }

        /// <summary>
        /// A certificate is made with the application's default profile (portWebStart applies its
        /// usemanagedsecurityapi=false) and a common name that holds "CN=": the .pfx opens with its
        /// password and holds the certificate of the .cer.
        /// </summary>
        [Fact]
        public void ACertificateIsCreatedWithTheDefaultProfileAndACnCommonName()
        {
            string file = Path.Combine(Path.GetTempPath(), "cert" + unique);
            try
            {
                Call("portWebStart");
                Assert.Null(Call("portCreateCertificate", "filename", file, "password", "secret1", "commonname", "CN=Acme Test").ErrorMessage);
                var pfx = new X509Certificate2(file + ".pfx", "secret1");
                Assert.Equal("CN=Acme Test", pfx.GetNameInfo(X509NameType.SimpleName, false));
                Assert.Equal(pfx.RawData, new X509Certificate2(file + ".cer").RawData);
            }
            finally
            {
                File.Delete(file + ".pfx");
                File.Delete(file + ".cer");
            }
        }

        /// <summary>
        /// Two certificates made with one subject: each .pfx holds its own certificate (the one of
        /// its .cer) with its private key.
        /// </summary>
        [Fact]
        public void EachCreatedCertificateIsExportedWithItsKey()
        {
            string file = Path.Combine(Path.GetTempPath(), "cert" + unique);
            try
            {
                lock (Part017CryptoTests.CertificateStores)
                foreach (string n in new[] { "1", "2" })
                {
                    Assert.Null(Call("portCreateCertificate", "filename", file + n, "password", "secret1", "commonname", "Part017 " + unique).ErrorMessage);
                    var pfx = new X509Certificate2(file + n + ".pfx", "secret1");
                    Assert.True(pfx.HasPrivateKey);
                    Assert.Equal(new X509Certificate2(file + n + ".cer").Thumbprint, pfx.Thumbprint);
                }
            }
            finally
            {
                foreach (string n in new[] { "1.pfx", "1.cer", "2.pfx", "2.cer" }) File.Delete(file + n);
            }
        }

        /// <summary>
        /// The port operations the pages and scripts call are found by the names they call them
        /// by: each answers with its own check (a missing input, the licence), not with an
        /// unknown operation.
        /// </summary>
        [Fact]
        public void ThePortOperationsThePagesCallAreFoundByTheirNames()
        {
            foreach (string name in new[] { "scriptportGetTranslationScript", "excelportListTemplate", "openpgpportImportPGPKey", "openpgpportListPGPKey",
                "openpgpportCreatePGPKey", "openpgpportExportPGPKey", "portReceive" })
                Assert.Equal("The attribute portid is required by " + name + ".", Call(name).Error.GetMessage());
            Assert.Equal("The attribute PortId is required by sellanexGetReceipt.", Call("sellanexGetReceipt").Error.GetMessage());
            Assert.Equal("License", Call("oftpportStartServer").Error.GetCode());
            Assert.Equal("License", Call("rnifportReceiveFile").Error.GetCode());
        }

        /// <summary>
        /// A Script port's translation script is saved and read back by the settings page's
        /// operations; a second save replaces the first (the reader of the first read is closed).
        /// </summary>
        [Fact]
        public void AScriptPortsTranslationScriptIsSavedAndReadBack()
        {
            string port = "w" + unique;
            Call("portCreatePort", "portid", port, "porttype", "Script");
            try
            {
                Assert.Null(Call("scriptportSaveTranslationScript", "portid", port, "data", "<rsb:set attr=\"a\" value=\"1\"/>").ErrorMessage);
                Assert.Equal("<rsb:set attr=\"a\" value=\"1\"/>", Call("scriptportGetTranslationScript", "portid", port).Items.Single()["data"]);
                Assert.Null(Call("scriptportSaveTranslationScript", "portid", port, "data", "<x/>").ErrorMessage);
                Assert.Equal("<x/>", Call("scriptportGetTranslationScript", "portid", port).Items.Single()["data"]);
            }
            finally
            {
                Call("portDeletePort", "portid", port);
            }
        }

        /// <summary>
        /// An Excel port lists the workbook and XML templates in its folder, where its send looks
        /// the template up, and nothing else there.
        /// </summary>
        [Fact]
        public void AnExcelPortListsItsTemplates()
        {
            string port = "x" + unique;
            string home = Path.GetDirectoryName(Call("portCreatePort", "portid", port, "porttype", "Excel").Items.Single()["sendfolder"]);
            try
            {
                File.WriteAllText(Path.Combine(home, "Invoice.xlsx"), "");
                File.WriteAllText(Path.Combine(home, "notes.txt"), "");
                Assert.Equal(new[] { "Invoice.xlsx" }, Call("excelportListTemplate", "portid", port).Items.Select(i => i["filename"]).ToArray());
            }
            finally
            {
                Call("portDeletePort", "portid", port);
            }
        }

        /// <summary>
        /// The API listing names a script of ~/api/ by its base name (the file without its extension).
        /// </summary>
        [Fact]
        public void TheApiListingNamesAScriptByItsBaseName()
        {
            string api = Path.Combine(RSBEngine.GetAppRoot(), "api");
            string name = "q" + unique;
            Directory.CreateDirectory(api);
            File.WriteAllText(Path.Combine(api, name + ".rsd"), "<rsb:info title='t'/>");
            try
            {
                Assert.Contains(name, Call("appGetAPI").Items.Select(i => i["name"]));
            }
            finally
            {
                File.Delete(Path.Combine(api, name + ".rsd"));
            }
        }

        /// <summary>
        /// The certificate files of the data folder (the ports' certificates) are listed with the
        /// store type their extension names, and one is described by the subject and expiry it holds.
        /// </summary>
        [Fact]
        public void ACertificateFileOfTheDataFolderIsListedAndDescribed()
        {
            string name = "c" + unique + ".cer";
            string path = Path.Combine(QuadeRix.DbHelper.ReadDataPath(null), name);
            File.WriteAllBytes(path, Convert.FromBase64String(
                "MIICHjCCAYegAwIBAgIUQrpS5O7ZS5DqUGP3rXlZ7jkBDEwwDQYJKoZIhvcNAQELBQAwIDEQMA4GA1UEAwwHcGFydDAxNzEMMAoG" +
                "A1UECgwDb3JnMCAXDTI2MTIxMzE3NTgzMloYDzIxMjYxMTE5MTc1ODMyWjAgMRAwDgYDVQQDDAdwYXJ0MDE3MQwwCgYDVQQKDANv" +
                "cmcwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBALSy68RyfXGExs3DG5tye9nbLTJLkFURJ5ikX5A5d3qVnkyznPEWpmwGVLFB" +
                "YenFpMWWIs9p05EPkdF4AT5Lol37J6qi6Z6j+1aro3P8LnJcog5AZ7Jw1H3Eydx+ToS+8AB5jNiRgfYfvWjc27KeNzVHhe+6gos/" +
                "2iv40q1UvlcVAgMBAAGjUzBRMB0GA1UdDgQWBBSNTe1R6tQ4gQHxLt/W7VO5IWXAajAfBgNVHSMEGDAWgBSNTe1R6tQ4gQHxLt/W" +
                "7VO5IWXAajAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4GBAFF6cc5qDd7nwCLoxQCvBq3fIun2CSp//9oo2iAHKi3q" +
                "rTLtbm4ZyI2BpJ1IdvK5DN366jYaAO7LV8N9MU6JUT4bAlqypTVPhmJnZV9sYp/Y/vkuPeM/e8J5M+ZfmNMZAVwWN5Ovg+nbauan" +
                "8A8MrlWCzquzCd8JN4tmDaexobrb"));
            try
            {
                Dictionary<string, string> listed = Find(Call("portGetCertificates", "category", "Public"), "name", name);
                Assert.Equal("Public", listed["storetype"]);
                Assert.Equal(File.ReadAllBytes(path), Convert.FromBase64String(listed["data"]));
                Assert.Null(Find(Call("portGetCertificates", "category", "Private"), "name", name));

                Dictionary<string, string> described = Call("portGetCertificates", "name", name).Items.Single();
                Assert.Equal("CN=part017, O=org", described["subject"]);
                Assert.Contains("-2126 ", described["expirationdate"]);
                Assert.Equal("Invalid certificate name.", Call("portGetCertificates", "name", "../" + name).ErrorMessage);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The FTP port's test connection logs on to an FTP server on 127.0.0.1 with the port's user
        /// and password and logs off; a refused password comes back as the item's error. The port's
        /// remote listing changes to the folder (CWD, not DELE) and reads the listing over a passive
        /// data connection. The server here answers as an FTP server does and records the commands.
        /// </summary>
        [Fact]
        public void AnFtpPortTestsItsConnectionAndListsARemoteFolder()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var commands = new List<string>();
            var server = new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream);
                            var writer = new StreamWriter(stream) { NewLine = "\r\n", AutoFlush = true };
                            System.Net.Sockets.TcpListener data = null;
                            writer.WriteLine("220 ready");
                            for (string line; (line = reader.ReadLine()) != null;)
                            {
                                lock (commands) commands.Add(line);
                                string verb = line.Split(' ')[0].ToUpperInvariant();
                                if (verb == "PASV")
                                {
                                    data = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                                    data.Start();
                                    int port = ((System.Net.IPEndPoint)data.LocalEndpoint).Port;
                                    writer.WriteLine("227 Entering Passive Mode (127,0,0,1," + (port >> 8) + "," + (port & 255) + ").");
                                }
                                else if (verb == "LIST" && data != null)
                                {
                                    writer.WriteLine("150 Here comes the directory listing.");
                                    using (var connection = data.AcceptTcpClient())
                                    {
                                        byte[] listing = System.Text.Encoding.ASCII.GetBytes("-rw-r--r--    1 1001     0               5 Dec 13 18:31 f1.txt\r\n");
                                        connection.GetStream().Write(listing, 0, listing.Length);
                                    }
                                    data.Stop();
                                    data = null;
                                    writer.WriteLine("226 Directory send OK.");
                                }
                                else
                                    writer.WriteLine(verb == "USER" ? "331 Password required." : verb == "PASS" ? (line == "PASS secret" ? "230 Logged in." : "530 Login incorrect.")
                                        : verb == "CWD" ? "250 Directory successfully changed." : verb == "QUIT" ? "221 Goodbye." : verb == "DELE" ? "250 Deleted." : "200 OK.");
                                if (verb == "QUIT") break;
                            }
                        }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true };
            server.Start();

            string port = "f" + unique;
            Call("portCreatePort", "portid", port, "porttype", "FTP");
            try
            {
                string remotePort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port.ToString();
                Call("portSetPort", "portid", port, "remotehost", "127.0.0.1", "remoteport", remotePort, "ssluser", "alice", "sslpassword", "secret", "timeout", "10");
                Assert.DoesNotContain(Call("ftpportTestConnection", "portid", port).Items, i => i.ContainsKey("errormessage"));
                lock (commands) Assert.Equal(new[] { "USER alice", "PASS secret", "QUIT" }, commands.ToArray());

                lock (commands) commands.Clear();
                Dictionary<string, string> listed = Call("ftpportIList", "portid", port, "remotepath", "/dl").Items.Single();
                Assert.Equal("f1.txt", listed["name"]);
                Assert.Equal("5", listed["size"]);
                Assert.Equal("False", listed["isdir"]);
                lock (commands)
                {
                    Assert.Contains("CWD /dl", commands);
                    Assert.DoesNotContain(commands, c => c.StartsWith("DELE"));
                }

                Call("portSetPort", "portid", port, "sslpassword", "wrong");
                Assert.Contains("530 Login incorrect", Call("ftpportTestConnection", "portid", port).Items.Single()["errormessage"]);
            }
            finally
            {
                listener.Stop();
                Call("portDeletePort", "portid", port);
            }
        }

        /// <summary>
        /// The Insitu poll's kill pass: a kill file whose test request is nowhere is logged, and it
        /// and the kill files after it still go to the old folder.
        /// </summary>
        [Fact]
        public void AnInsituKillFileWithoutItsRequestDoesNotStopTheKillPass()
        {
            string insitu = Path.Combine(Path.GetTempPath(), "part017insitu-" + unique);
            Directory.CreateDirectory(Path.Combine(insitu, "req"));
            File.WriteAllText(Path.Combine(insitu, "req", "a.kill"), "");
            File.WriteAllText(Path.Combine(insitu, "req", "b.kill"), "");
            try
            {
                Call("portSetProfile", "type", "AS2", "insitudirectory", insitu);
                Call("as2portInsituPoll");
                Assert.Empty(Directory.GetFiles(Path.Combine(insitu, "req"), "*.kill"));
                Assert.True(File.Exists(Path.Combine(insitu, "old", "a.kill")));
                Assert.True(File.Exists(Path.Combine(insitu, "old", "b.kill")));
            }
            finally
            {
                Call("portSetProfile", "type", "AS2", "insitudirectory", "");
                Directory.Delete(insitu, true);
            }
        }

        /// <summary>
        /// 017's XML operations: a document written through a write handle (elements, an attribute
        /// that needs escaping, a namespaced element, a comment) reads back through a read handle
        /// by DOM search and DOM get; a closed handle is refused.
        /// </summary>
        [Fact]
        public void AnXmlDocumentIsWrittenAndReadThroughHandles()
        {
            string file = Path.Combine(Path.GetTempPath(), "part017xml-" + unique + ".xml");
            try
            {
                string writer = Call("xmlOpen", "uri", file, "mode", "WRITE").Items.Single()["handle"];
                Call("xmlPut", "handle", writer, "type", "ELEMENT", "name", "root");
                Call("xmlPut", "handle", writer, "type", "ATTRIBUTE", "name", "version", "value", "2&3");
                Call("xmlPut", "handle", writer, "name", "item", "value", "alpha");
                Call("xmlPut", "handle", writer, "name", "item", "value", "beta");
                Call("xmlPut", "handle", writer, "name", "p:x", "value", "1", "namespace", "urn:x");
                Call("xmlPut", "handle", writer, "type", "COMMENT", "value", "note");
                Call("xmlPut", "handle", writer, "type", "ENDELEMENT", "name", "root");
                Assert.Null(Call("xmlClose", "handle", writer).ErrorMessage);
                var written = new System.Xml.XmlDocument();
                written.Load(file);
                Assert.Equal("urn:x", written.DocumentElement.LastChild.PreviousSibling.NamespaceURI);

                string reader = Call("xmlOpen", "uri", file).Items.Single()["handle"];
                Assert.Equal(new[] { "/root/item[1]", "/root/item[2]" }, Call("xmlDOMSearch", "handle", reader, "xpath", "/root/item").Items.Select(i => i["xpath"]).ToArray());
                Assert.Equal(new[] { "alpha", "beta" }, Call("xmlDOMGet", "handle", reader, "repeatelement", "/root/item", "map:name", ".").Items.Select(i => i["name"]).ToArray());
                Assert.Equal("2&3", Call("xmlDOMGet", "handle", reader, "map:v", "/root/@version").Items.Single()["v"]);
                Assert.Null(Call("xmlClose", "handle", reader).ErrorMessage);
                Assert.Contains("is invalid", Call("xmlDOMSearch", "handle", reader, "xpath", "/root/item").ErrorMessage);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A map path that climbs two levels from a repeated element reaches the grandparent.
        [Fact]
        public void XmlDomGetClimbsTwoParentSteps()
        {
            string file = Path.Combine(Path.GetTempPath(), "part017up-" + unique + ".xml");
            File.WriteAllText(file, "<doc id=\"7\"><group><item>a</item></group></doc>");
            try
            {
                string reader = Call("xmlOpen", "uri", file).Items.Single()["handle"];
                Assert.Equal("7", Call("xmlDOMGet", "handle", reader, "repeatelement", "/doc/group/item", "map:id", "../../@id").Items.Single()["id"]);
                Call("xmlClose", "handle", reader);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// An OpenPGP port's key page: a key created in the port's keyring (its home directory) is
        /// listed with its secret part, and exported as an armored public key whose key packet
        /// holds the public fields only (the public ring is the smaller of the two).
        /// </summary>
        [Fact]
        public void AnOpenPgpPortCreatesListsAndExportsAKey()
        {
            string port = "g" + unique;
            string home = Path.Combine(Path.GetTempPath(), "part017pgp-" + unique);
            Directory.CreateDirectory(home);
            Call("portCreatePort", "portid", port, "porttype", "OpenPGP");
            try
            {
                Call("portSetPort", "portid", port, "homedirectory", home);
                Feed created = Call("openpgpportCreatePGPKey", "portid", port, "firstname", "Ann", "lastname", "Lee", "email", "ann@example.org",
                    "passphrase", "pw1", "keyalgorithm", "RSA", "keylength", "1024", "validityperiod", "1");
                Assert.Null(created.ErrorMessage);
                Assert.Equal("Ann Lee <ann@example.org>", created.Items.Single()["userid"]);

                Dictionary<string, string> listed = Call("openpgpportListPGPKey", "portid", port).Items.Single();
                Assert.Equal("Ann Lee <ann@example.org>", listed["userid"]);
                Assert.Equal("True", listed["hassecretkey"]);

                string exported = Call("openpgpportExportPGPKey", "portid", port, "userid", "ann@example.org").Items.Single()["pubkickey"];
                Assert.StartsWith("-----BEGIN PGP PUBLIC KEY BLOCK-----", exported.Trim());
                Assert.True(new FileInfo(Path.Combine(home, "pubring.gpg")).Length < new FileInfo(Path.Combine(home, "secring.gpg")).Length);

                // The key id is the end of the SHA-1 fingerprint of the public key packet (0x99, its
                // two-byte length, its body), as any OpenPGP reader computes it from the ring.
                byte[] ring = File.ReadAllBytes(Path.Combine(home, "pubring.gpg"));
                int length = ring[1] < 192 ? ring[1] : ((ring[1] - 192) << 8) + ring[2] + 192, start = ring[1] < 192 ? 2 : 3;
                byte[] hashed = new byte[length + 3];
                hashed[0] = 0x99; hashed[1] = (byte)(length >> 8); hashed[2] = (byte)length;
                Array.Copy(ring, start, hashed, 3, length);
                string fingerprint = BitConverter.ToString(System.Security.Cryptography.SHA1.Create().ComputeHash(hashed)).Replace("-", "");
                Assert.Equal(fingerprint.Substring(32), listed["keyid"]);
            }
            finally
            {
                Call("portDeletePort", "portid", port);
                Directory.Delete(home, true);
            }
        }

        /// <summary>
        /// An OpenSSH server of this test's own on 127.0.0.1 (a free port, its host key and config in
        /// a temporary folder), letting the user the tests run as log on with the key it makes.
        /// </summary>
        private sealed class Sshd : IDisposable
        {
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "part017sshd-" + Guid.NewGuid().ToString("N"));
            public readonly int Port;
            private readonly System.Diagnostics.Process server;

            public void Run(string file, string arguments)
            {
                using (var p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, arguments) { UseShellExecute = false, WorkingDirectory = Folder }))
                    p.WaitForExit();
            }

            public Sshd()
            {
                Directory.CreateDirectory(Folder);
                Directory.CreateDirectory("/run/sshd");
                Run("ssh-keygen", "-q -t rsa -b 2048 -N \"\" -f host_key");
                Run("ssh-keygen", "-q -t rsa -b 2048 -m PEM -N keypass -f client_key");
                File.Copy(Path.Combine(Folder, "client_key.pub"), Path.Combine(Folder, "authorized_keys"));
                var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                free.Start();
                Port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                File.WriteAllText(Path.Combine(Folder, "sshd_config"), "ListenAddress 127.0.0.1\nPort " + Port + "\nHostKey " + Folder + "/host_key\nAuthorizedKeysFile "
                    + Folder + "/authorized_keys\nPidFile none\nStrictModes no\nUsePAM no\nPasswordAuthentication no\nPermitRootLogin prohibit-password\n"
                    + "HostKeyAlgorithms +ssh-rsa\nPubkeyAcceptedAlgorithms +ssh-rsa\nSubsystem sftp internal-sftp\n");
                server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/usr/sbin/sshd", "-D -f " + Folder + "/sshd_config -E " + Folder + "/log") { UseShellExecute = false });
                for (int i = 0; i < 100; i++, System.Threading.Thread.Sleep(100))
                    try { new System.Net.Sockets.TcpClient("127.0.0.1", Port).Close(); return; } catch (System.Net.Sockets.SocketException) { }
            }

            public void Dispose()
            {
                server.Kill();
                server.WaitForExit();
                Directory.Delete(Folder, true);
            }
        }

        /// <summary>
        /// The SFTP port's test connection logs on with the private key its settings name (a PEM
        /// file of the data folder, or a PFX file whose certificates are RC2-40 encrypted as
        /// OpenSSL's and Windows' exports make them, read by the managed security API that the
        /// application's profile names, and its password, as the ports page sets them). A host key the
        /// port does not name is refused and its MD5 fingerprint handed back, which the page then
        /// saves as the port's server key. A user the server refuses the key for, and a wrong key
        /// password, come back as the item's error.
        /// </summary>
        [Fact]
        public void AnSftpPortTestsItsConnectionWithAPrivateKey()
        {
            string port = "h" + unique;
            Call("portCreatePort", "portid", port, "porttype", "SFTP");
            string key = Path.Combine(QuadeRix.DbHelper.ReadDataPath(null), "k" + unique + ".pem");
            using (var sshd = new Sshd())
                try
                {
                    File.Copy(Path.Combine(sshd.Folder, "client_key"), key);
                    Call("portSetPort", "portid", port, "remotehost", "127.0.0.1", "remoteport", sshd.Port.ToString(), "sshuser", Environment.UserName, "timeout", "20",
                        "sshauthmode", "PublicKey", "sshclientcert", Path.GetFileName(key), "sshclientcertpassword", "keypass");
                    Dictionary<string, string> refused = Call("sftpportTestConnection", "portid", port).Items.Single();
                    Assert.Contains("host key has been rejected", refused["errormessage"]);
                    byte[] hostKey = Convert.FromBase64String(File.ReadAllText(Path.Combine(sshd.Folder, "host_key.pub")).Split(' ')[1]);
                    Assert.Equal(BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(hostKey)).Replace('-', ':').ToLowerInvariant(), refused["thumbprint"]);

                    Call("portSetPort", "portid", port, "sshservercert", refused["thumbprint"]);
                    Assert.Empty(Call("sftpportTestConnection", "portid", port).Items);

                    Call("portSetPort", "portid", port, "sshuser", "nobody" + unique);
                    Assert.Contains("Public key authentication failed", Call("sftpportTestConnection", "portid", port).Items.Single()["errormessage"]);
                    Call("portSetPort", "portid", port, "sshclientcertpassword", "wrong");
                    Assert.Contains("password was incorrect", Call("sftpportTestConnection", "portid", port).Items.Single()["errormessage"]);

                    sshd.Run("openssl", "req -new -x509 -key client_key -passin pass:keypass -subj /CN=k -days 1 -out client.crt");
                    sshd.Run("openssl", "pkcs12 -export -legacy -inkey client_key -passin pass:keypass -in client.crt -out client.pfx -passout pass:keypass");
                    Call("portSetPort", "portid", port, "sshuser", Environment.UserName, "sshclientcert", Path.Combine(sshd.Folder, "client.pfx"), "sshclientcertpassword", "keypass");
                    Call("portSetProfile", "usemanagedsecurityapi", "true");
                    Call("portWebStart");
                    Assert.Empty(Call("sftpportTestConnection", "portid", port).Items);
                }
                finally
                {
                    Call("portSetProfile", "usemanagedsecurityapi", "false");
                    Call("portWebStart");
                    Call("portDeletePort", "portid", port);
                    File.Delete(key);
                }
        }

        /// <summary>
        /// CreateTestFiles copies the sample documents that ship in the web root's testdata folder
        /// (MelmeTro.AppServer/www) to a port's Send folder: the X12 850 for an X12 port, in the
        /// interchange and group envelopes the port's settings make; the flat IDoc for an IDoc port.
        /// </summary>
        [Fact]
        public void CreateTestFilesCopiesTheShippedSampleDocuments()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repo, "MelmeTro.AppServer", "www", "testdata"))) repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));
            string shipped = Path.Combine(repo, "MelmeTro.AppServer", "www", "testdata"), testdata = Path.Combine(RSBEngine.GetAppRoot(), "testdata");
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(testdata + file.Substring(shipped.Length)));
                File.Copy(file, testdata + file.Substring(shipped.Length));
            }
            string x12 = "x" + unique, idoc = "d" + unique, data = QuadeRix.DbHelper.ReadDataPath(null);
            Call("portCreatePort", "portid", x12, "porttype", "X12");
            Call("portCreatePort", "portid", idoc, "porttype", "IDOC");
            try
            {
                Assert.Equal("test850.edi", Path.GetFileName(Call("x12portCreateTestFiles", "portid", x12).Items.Single()["destinationfile"]));
                string sent = File.ReadAllText(Path.Combine(data, x12, "Send", "test850.edi"));
                Assert.StartsWith("ISA*", sent);
                Assert.Contains("GS*PO*", sent);
                Assert.Contains("ST*850*0001~", sent);
                Assert.Null(Call("portCreateTestFiles", "portid", idoc).ErrorMessage);
                Assert.StartsWith("EDI_DC40", File.ReadAllText(Path.Combine(data, idoc, "Send", "ORDERS05.idoc")));
            }
            finally
            {
                Call("portDeletePort", "portid", x12);
                Call("portDeletePort", "portid", idoc);
                Directory.Delete(testdata, true);
            }
        }

        /// <summary>
        /// The SCP port's test connection logs on to the same kind of server with a private key.
        /// </summary>
        [Fact]
        public void AnScpPortTestsItsConnectionWithAPrivateKey()
        {
            string port = "i" + unique;
            Call("portCreatePort", "portid", port, "porttype", "SCP");
            using (var sshd = new Sshd())
                try
                {
                    Call("portSetPort", "portid", port, "remotehost", "127.0.0.1", "remoteport", sshd.Port.ToString(), "sshuser", Environment.UserName, "timeout", "20",
                        "sshauthmode", "PublicKey", "sshclientcert", Path.Combine(sshd.Folder, "client_key"), "sshclientcertpassword", "keypass", "sshservercert", "*");
                    Assert.Empty(Call("scpportTestConnection", "portid", port).Items);
                    Call("portSetPort", "portid", port, "sshuser", "nobody" + unique);
                    string refused = Call("scpportTestConnection", "portid", port).Items.Single()["errormessage"];
                    Assert.Contains("Error establishing connection to 127.0.0.1", refused);
                    Assert.Contains("Public key authentication failed", refused);
                }
                finally
                {
                    Call("portDeletePort", "portid", port);
                }
        }

        /// <summary>
        /// The SFTP port's RemoveDirectory removes an empty remote folder (an RMDIR request), and a
        /// missing one is the server's error, not a folder made.
        /// </summary>
        [Fact]
        public void AnSftpPortRemovesARemoteDirectory()
        {
            string port = "r" + unique;
            Call("portCreatePort", "portid", port, "porttype", "SFTP");
            using (var sshd = new Sshd())
                try
                {
                    Call("portSetPort", "portid", port, "remotehost", "127.0.0.1", "remoteport", sshd.Port.ToString(), "sshuser", Environment.UserName, "timeout", "20",
                        "sshauthmode", "PublicKey", "sshclientcert", Path.Combine(sshd.Folder, "client_key"), "sshclientcertpassword", "keypass", "sshservercert", "*");
                    string dir = Directory.CreateDirectory(Path.Combine(sshd.Folder, "empty")).FullName;
                    Assert.Null(Call("sftpportRemoveDirectory", "portid", port, "directory", dir).ErrorMessage);
                    Assert.False(Directory.Exists(dir));
                    Assert.Contains("No such file", Call("sftpportRemoveDirectory", "portid", port, "directory", dir).ErrorMessage);
                    Assert.False(Directory.Exists(dir));
                }
                finally
                {
                    Call("portDeletePort", "portid", port);
                }
        }

        /// <summary>
        /// The console, run in a folder of its own (a relative data folder), saves a database
        /// port's send template in the port's template folder.
        /// </summary>
        [Fact]
        public void TheConsoleSavesADatabaseTemplateUnderARelativeDataFolder()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "part017tpl-" + unique)).FullName;
            try
            {
                string stdout, stderr;
                Assert.Equal(0, Part028Tests.RunConsole(dir, out stdout, out stderr, "portCreatePort", "-portid", "t1", "-porttype", "MySQL"));
                Assert.Equal(0, Part028Tests.RunConsole(dir, out stdout, out stderr, "databaseSetTemplate", "-portid", "t1", "-direction", "Send", "-templatename", "orders", "-content", "<Items/>"));
                Assert.Equal("<Items/>", File.ReadAllText(Path.Combine(dir, "data", "t1", "Templates", "Input", "orders.xml")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A database port's test connection hands the port's provider, connection string, user
        /// and password to the db test operation (the port operation itself stops at the licence
        /// check): here through ODBC to the PostgreSQL server on 127.0.0.1 that the CI starts. A
        /// refused password comes back as the operation's error.
        /// </summary>
        [Fact]
        public void TheDatabaseConnectionTestLogsOnThroughOdbc()
        {
            string conn = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=melmetro";
            Feed tested = Call("dbTestConnection", "provider", "System.Data.Odbc", "conn", conn, "user", "melmetro", "password", "melmetro");
            Assert.Null(tested.ErrorMessage);
            Assert.Contains("password authentication failed", Call("dbTestConnection", "provider", "System.Data.Odbc", "conn", conn, "user", "melmetro", "password", "wrong").ErrorMessage);

            string port = "j" + unique;
            Call("portCreatePort", "portid", port, "porttype", "MySQL");
            try
            {
                Assert.Equal("License", Call("databaseTestConnection", "portid", port).Error.GetCode());
            }
            finally
            {
                Call("portDeletePort", "portid", port);
            }
        }

        // rsbListConnectors reads an info file in the application's folder, and refuses one
        // outside it.
        [Fact]
        public void ListConnectorsReadsAnInfoFileOnlyInTheAppFolder()
        {
            string info = "<rsb:connector xmlns:rsb=\"http://www.vendor.example/ns?BeldeVio/v2/\" company=\"Demo\" library=\"Demo.dll\"><rsb:operation name=\"MelmeTro.DemoOps.Ping\" shortname=\"demoPing\" modname=\"Demo.dll\"/></rsb:connector>";
            string inside = Path.Combine(RSBEngine.GetAppRoot(), unique + ".info"), outside = Path.Combine(Path.GetTempPath(), unique + ".info");
            File.WriteAllText(inside, info);
            File.WriteAllText(outside, info);
            Assert.Equal("Demo", Call("rsbListConnectors", "info_file", inside).Items.Single()["rsb:company"]);
            Feed refused = Call("rsbListConnectors", "info_file", outside);
            File.Delete(outside);
            Assert.Empty(refused.Items);
            Assert.Contains("within the application folder", refused.ErrorMessage);
        }
    }
}
