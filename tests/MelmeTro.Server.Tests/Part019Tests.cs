using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenreNix;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part019Tests
    {
        private static string Hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "");
        }

        private static byte[] Bytes(string hex)
        {
            byte[] result = new byte[hex.Length / 2];
            for (int index = 0; index < result.Length; index++)
            {
                result[index] = Convert.ToByte(hex.Substring(index * 2, 2), 16);
            }
            return result;
        }

        private static byte[] Field(byte[] message, int offset)
        {
            byte[] result = new byte[BitConverter.ToUInt16(message, offset)];
            Array.Copy(message, BitConverter.ToInt32(message, offset + 4), result, 0, result.Length);
            return result;
        }

        // DESL of the NTLM spec: the 16-byte key, cut into 7 + 7 + 2 bytes, spread to DES keys, each
        // encrypting the 8-byte challenge.
        private static byte[] Desl(byte[] key, byte[] challenge)
        {
            byte[] padded = new byte[21];
            Array.Copy(key, padded, 16);
            byte[] result = new byte[24];
            for (int part = 0; part < 3; part++)
            {
                ulong bits = 0;
                for (int index = 0; index < 7; index++)
                {
                    bits = bits << 8 | padded[part * 7 + index];
                }
                byte[] desKey = new byte[8];
                for (int index = 0; index < 8; index++)
                {
                    desKey[index] = (byte)((bits >> (49 - 7 * index) & 0x7F) << 1);
                }
                using (DES des = DES.Create())
                {
                    des.Mode = CipherMode.ECB;
                    des.Padding = PaddingMode.None;
                    des.Key = desKey;
                    des.CreateEncryptor().TransformBlock(challenge, 0, 8, result, part * 8);
                }
            }
            return result;
        }

        // A type-2 challenge as a proxy sends it: Unicode, NTLM with extended session security,
        // target "Server" and a target-info list (domain, computer, end).
        private static byte[] Challenge(byte[] serverChallenge)
        {
            byte[] target = Encoding.Unicode.GetBytes("Server");
            byte[] info = Bytes("02000C00" + Hex(Encoding.Unicode.GetBytes("Domain")) + "01000C00" + Hex(target) + "00000000");
            byte[] message = new byte[56 + target.Length + info.Length];
            Encoding.ASCII.GetBytes("NTLMSSP").CopyTo(message, 0);
            BitConverter.GetBytes(2).CopyTo(message, 8);
            BitConverter.GetBytes((short)target.Length).CopyTo(message, 12);
            BitConverter.GetBytes((short)target.Length).CopyTo(message, 14);
            BitConverter.GetBytes(56).CopyTo(message, 16);
            BitConverter.GetBytes(unchecked((int)0xE28A8235)).CopyTo(message, 20);
            serverChallenge.CopyTo(message, 24);
            BitConverter.GetBytes((short)info.Length).CopyTo(message, 40);
            BitConverter.GetBytes((short)info.Length).CopyTo(message, 42);
            BitConverter.GetBytes(56 + target.Length).CopyTo(message, 44);
            target.CopyTo(message, 56);
            info.CopyTo(message, 56 + target.Length);
            return message;
        }

        // The proxy's NTLM exchange without SSPI (Mono has none), through ProxiedTcpClient as the
        // firewall tunnel calls it: the type-1 message, then the type-3 answer to a type-2
        // challenge, whose NTLMv1-with-client-challenge response matches the spec's test vectors
        // for user "User", domain "Domain", password "Password".
        [Fact]
        public void ProxyNtlmBuildsNegotiateAndSpecAuthenticateMessages()
        {
            // The spec's NTOWFv1("Password") and its NTLMv1 response with client challenge
            // AAAAAAAAAAAAAAAA to server challenge 0123456789ABCDEF anchor the check below.
            byte[] ntHash = Bytes("A4F49C406510BDCAB6824EE7C30FD852");
            byte[] serverChallenge = Bytes("0123456789ABCDEF");
            Func<byte[], byte[]> sessionChallenge = client =>
            {
                byte[] combined = new byte[16];
                serverChallenge.CopyTo(combined, 0);
                client.CopyTo(combined, 8);
                byte[] digest = MD5.Create().ComputeHash(combined);
                Array.Resize(ref digest, 8);
                return digest;
            };
            Assert.Equal("7537F803AE367128CA458204BDE7CAF81E97ED2683267232", Hex(Desl(ntHash, sessionChallenge(Bytes("AAAAAAAAAAAAAAAA")))));

            ProxiedTcpClient client = new ProxiedTcpClient(new object(), new object());
            byte[] negotiate = Convert.FromBase64String(client.ComputeAuthResponse("NTLM", "Domain\\User", "Password", "proxy.test", ""));
            Assert.Equal("NTLMSSP\0", Encoding.ASCII.GetString(negotiate, 0, 8));
            Assert.Equal(1, BitConverter.ToInt32(negotiate, 8));
            int flags = BitConverter.ToInt32(negotiate, 12);
            // Unicode, OEM, request target, NTLM, always sign, extended session security, version,
            // 128, 56, and the domain given beside the user (the workstation follows the host name).
            Assert.Equal(unchecked((int)0xA2089207), flags & ~0x2000);
            Assert.Equal("Domain", Encoding.ASCII.GetString(Field(negotiate, 16)));
            Assert.Equal(15, negotiate[39]);

            byte[] authenticate = Convert.FromBase64String(client.ComputeAuthResponse("NTLM", "Domain\\User", "Password", "proxy.test", Convert.ToBase64String(Challenge(serverChallenge))));
            Assert.Equal("NTLMSSP\0", Encoding.ASCII.GetString(authenticate, 0, 8));
            Assert.Equal(3, BitConverter.ToInt32(authenticate, 8));
            Assert.Equal("Domain", Encoding.Unicode.GetString(Field(authenticate, 28)));
            Assert.Equal("User", Encoding.Unicode.GetString(Field(authenticate, 36)));
            byte[] lmResponse = Field(authenticate, 12);
            byte[] clientChallenge = new byte[8];
            Array.Copy(lmResponse, clientChallenge, 8);
            Assert.Equal(Hex(clientChallenge) + new string('0', 32), Hex(lmResponse));
            Assert.Equal(Hex(Desl(ntHash, sessionChallenge(clientChallenge))), Hex(Field(authenticate, 20)));
        }

        // A challenge that is not an NTLM type-2 message fails the exchange instead of being
        // answered.
        [Fact]
        public void ProxyNtlmRejectsATokenWithoutTheSignature()
        {
            ProxiedTcpClient client = new ProxiedTcpClient(new object(), new object());
            client.ComputeAuthResponse("NTLM", "User", "Password", "proxy.test", "");
            byte[] challenge = Challenge(Bytes("0123456789ABCDEF"));
            challenge[0] = (byte)'X';
            Exception error = Assert.ThrowsAny<Exception>(() => client.ComputeAuthResponse("NTLM", "User", "Password", "proxy.test", Convert.ToBase64String(challenge)));
            Assert.Contains("invalid signature", error.Message);
        }

        // A proxy on 127.0.0.1 that answers the client's requests, each ended by a blank line,
        // with the given replies in turn, and then keeps the connection open.
        private static TcpListener FakeProxy(List<string> requests, params string[] replies)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient accepted = listener.AcceptTcpClient())
                {
                    StreamReader reader = new StreamReader(accepted.GetStream(), Encoding.ASCII);
                    foreach (string reply in replies)
                    {
                        string request = "";
                        for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        {
                            request += line + "\n";
                        }
                        lock (requests)
                        {
                            requests.Add(request);
                        }
                        byte[] bytes = Encoding.ASCII.GetBytes(reply);
                        accepted.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    Thread.Sleep(30000);
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static ProxiedTcpClient ClientThrough(TcpListener proxy, int type)
        {
            ProxiedTcpClient client = new ProxiedTcpClient(new object(), new object());
            client.SetPollCount(10);
            FirewallSettings firewall = new FirewallSettings();
            firewall.SetFirewallType(type);
            firewall.SetHost("127.0.0.1");
            firewall.SetPort(((IPEndPoint)proxy.LocalEndpoint).Port);
            firewall.SetUser("Domain\\User");
            firewall.SetPassword("Password");
            client.SetFirewallSettings(firewall);
            return client;
        }

        // A tunnel proxy that refuses CONNECT with a 5xx status fails the connect with a firewall
        // error instead of leaving it waiting.
        [Fact]
        public void ProxyTunnelRefusedWithBadGatewayFailsTheConnect()
        {
            TcpListener proxy = FakeProxy(new List<string>(), "HTTP/1.0 502 Bad Gateway\r\n\r\n");
            ProxiedTcpClient client = ClientThrough(proxy, 1);
            CodecException error = Assert.Throws<CodecException>(() => client.Connect("127.0.0.1", 80));
            proxy.Stop();
            Assert.Contains("502 Bad Gateway", error.Message);
        }

        // An NTLM proxy whose 407 challenge has an empty body (Content-Length: 0) gets the second
        // CONNECT with the type-3 answer, and its 200 completes the connect.
        [Fact]
        public void ProxyNtlmChallengeWithAnEmptyBodyGetsTheSecondConnect()
        {
            List<string> requests = new List<string>();
            string challenge = Convert.ToBase64String(Challenge(Bytes("0123456789ABCDEF")));
            TcpListener proxy = FakeProxy(requests,
                "HTTP/1.0 407 Proxy Authentication Required\r\nProxy-Authenticate: NTLM " + challenge + "\r\nContent-Length: 0\r\n\r\n",
                "HTTP/1.0 200 Connection established\r\n\r\n");
            ProxiedTcpClient client = ClientThrough(proxy, 4);
            client.Connect("127.0.0.1", 80);
            Assert.True(client.IsConnected());
            client.Disconnect();
            proxy.Stop();
            Assert.Equal(2, requests.Count);
            Assert.StartsWith("CONNECT 127.0.0.1:80 HTTP/1.0\nProxy-Authorization: NTLM ", requests[1]);
        }
    }

    /// <summary>
    /// The jobs: a URL timer (timerStart) and a cron task (schedulerStart) started through the engine
    /// as appWebStart starts them, each requesting a page of an HttpListener on 127.0.0.1.
    /// </summary>
    public class Part019JobTests
    {
        private static string Call(string operation, params string[] inputs)
        {
            System.Collections.Hashtable args = new System.Collections.Hashtable();
            for (int i = 0; i < inputs.Length; i += 2) args[inputs[i]] = inputs[i + 1];
            string bin = System.IO.Path.GetDirectoryName(typeof(Part019JobTests).Assembly.Location);
            RSBEngine engine = new RSBEngine(bin, bin);
            Result result = new Result();
            engine.SetResponseCallBack(result);
            engine.SetInput(args);
            engine.Call(operation);
            engine.Dispose();
            return result.Value;
        }

        // The output "result" under the prefix of the operations' namespace (timer:, scheduler:).
        private sealed class Result : RSBCallback
        {
            public string Value;

            public void FireItem(RSBItem item)
            {
                foreach (string name in item.ListAttrs())
                    if (name.EndsWith(":result")) Value = item.GetAttr(name);
            }
        }

        /// <summary>
        /// A listener on a free port of 127.0.0.1 that notes the time of each request.
        /// </summary>
        private sealed class Page : IDisposable
        {
            private readonly System.Net.HttpListener listener = new System.Net.HttpListener();
            public readonly System.Collections.Concurrent.BlockingCollection<DateTime> Hits = new System.Collections.Concurrent.BlockingCollection<DateTime>();
            public readonly string Url;

            public Page()
            {
                System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start();
                int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/job/";
                listener.Prefixes.Add(Url);
                listener.Start();
                listener.BeginGetContext(OnRequest, null);
            }

            private void OnRequest(IAsyncResult ar)
            {
                try
                {
                    System.Net.HttpListenerContext ctx = listener.EndGetContext(ar);
                    Hits.Add(DateTime.Now);
                    byte[] body = Encoding.UTF8.GetBytes("<rss version='2.0'><channel><title>job</title></channel></rss>");
                    ctx.Response.ContentType = "application/rss+xml";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                    listener.BeginGetContext(OnRequest, null);
                }
                catch (Exception)
                {
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        [Fact]
        public void UrlTimerRequestsThePageEachInterval()
        {
            using (Page page = new Page())
            {
                DateTime start = DateTime.Now;
                Assert.Equal("True", Call("timerStart", "url", page.Url, "interval", "0.02", "runcount", "2"));
                try
                {
                    DateTime first, second;
                    Assert.True(page.Hits.TryTake(out first, 20000), "no request");
                    Assert.True(page.Hits.TryTake(out second, 20000), "no second request");
                    Assert.InRange((first - start).TotalSeconds, 0.5, 10);
                    Assert.InRange((second - first).TotalSeconds, 0.5, 10);
                }
                finally
                {
                    Call("timerStop", "url", page.Url);
                }
            }
        }

        [Fact]
        public void CronTaskRequestsThePageInItsMinute()
        {
            using (Page page = new Page())
            {
                // The task checks its cron a minute after it starts: that minute is the one set. The
                // check and the request come a little later on a loaded machine, so the task starts
                // early enough in its minute that both fall in the next.
                if (DateTime.Now.Second >= 50) System.Threading.Thread.Sleep((61 - DateTime.Now.Second) * 1000);
                string minute = DateTime.Now.AddMinutes(1).Minute.ToString();
                Assert.Equal("True", Call("schedulerStart", "url", page.Url, "minutes", minute, "runcount", "1"));
                try
                {
                    DateTime hit;
                    Assert.True(page.Hits.TryTake(out hit, 90000), "no request");
                    Assert.Equal(minute, hit.Minute.ToString());
                }
                finally
                {
                    Call("schedulerStop", "url", page.Url);
                }
            }
        }
    }

    /// <summary>
    /// The AppOps settings operations through the engine, on a new SQLite file (its name keeps its
    /// case) in which appSetSettings makes the cdata_* tables they read and write.
    /// </summary>
    public class Part019SettingsTests : IDisposable
    {
        private readonly string database = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Part019-" + Guid.NewGuid().ToString("N") + ".db");

        private System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> Call(string operation, params string[] inputs)
        {
            return Engine.Call(operation, new[] { "provider", "System.Data.SQLite", "conn", "Data Source=" + database }.Concat(inputs).ToArray());
        }

        public void Dispose()
        {
            foreach (string file in System.IO.Directory.GetFiles(System.IO.Path.GetTempPath(), System.IO.Path.GetFileName(database) + "*"))
                System.IO.File.Delete(file);
        }

        [Fact]
        public void SettingsAreSetReadAndDeleted()
        {
            Assert.Equal("Settings save success.", Call("appSetSettings", "app", "demo", "group", "default", "rec:color", "blue", "rec:size", "10").Single()["app:setsettings"]);
            Call("appSetSettings", "app", "demo", "group", "default", "rec:color", "red");
            var read = Call("appGetSettings", "app", "demo", "group", "default").Single();
            // The settings are copied into the output item under their own names.
            Assert.Equal("red", read["color"]);
            Assert.Equal("10", read["size"]);
            Assert.Equal("true", Call("appDeleteSettings", "app", "demo", "group", "default").Single()["app:success"]);
            Assert.False(Call("appGetSettings", "app", "demo", "group", "default").Single().ContainsKey("color"));
        }
    }

    /// <summary>
    /// The event service an operation gets from its context (GetService("event.service"), as the
    /// upload and download operations fire their events): it runs the event script under the app
    /// root with the item as input.
    /// </summary>
    public class Part019EventTests
    {
        [Fact]
        public void EventServiceRunsTheEventScriptWithTheItem()
        {
            string bin = System.IO.Path.GetDirectoryName(typeof(Part019EventTests).Assembly.Location);
            RSBEngine engine = new RSBEngine(bin, bin);
            string folder = "part019-events-" + Guid.NewGuid().ToString("N");
            string dir = System.IO.Path.Combine(System.IO.Path.GetFullPath(RSBEngine.GetAppRoot()), folder);
            System.IO.Directory.CreateDirectory(dir);
            try
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "AfterUpload.rsb"),
                    "<rsb:set attr=\"seen\" value=\"[Filename]\"/><rsb:push/>");
                RSBContext context = engine.GetContext();
                RSBEventService events = (RSBEventService)context.GetService("event.service");
                RSBItem item = context.CreateItem();
                item.SetAttr("Filename", "a.txt");
                // ".rsb" is added to the event name when missing.
                RSBItem[] results = events.FireEventSync("~/" + folder + "/AfterUpload", item);
                Assert.Equal("a.txt", Assert.Single(results).GetAttr("seen"));
                Assert.Null(events.FireEventSync("~/" + folder + "/BeforeUpload.rsb", item));
            }
            finally
            {
                System.IO.Directory.Delete(dir, true);
                engine.Dispose();
            }
        }
    }
    /// <summary>
    /// rsbProfile (MelmeTro.BeldeVio.Profile) through the engine: its actions on the stored profile
    /// (MelmeTro.config in the app root), each answered with the profile as it then stands.
    /// </summary>
    public class Part019ProfileTests : IClassFixture<Part017OpsTests.AppRoot>
    {
        private readonly string root;
        private readonly string key = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public Part019ProfileTests(Part017OpsTests.AppRoot app)
        {
            root = app.Root;
        }

        private sealed class Feed : RSBCallback
        {
            public List<Dictionary<string, string>> Items = new List<Dictionary<string, string>>();

            public void FireItem(RSBItem item)
            {
                Items.Add(item.ListAttrs().Distinct().ToDictionary(name => name, name => item.GetAttr(name)));
            }
        }

        private Dictionary<string, string> Profile(params string[] inputs)
        {
            Hashtable args = new Hashtable();
            for (int i = 0; i < inputs.Length; i += 2) args[inputs[i]] = inputs[i + 1];
            Feed feed = new Feed();
            RSBEngine engine = new RSBEngine(root, Path.GetDirectoryName(typeof(Part019Tests).Assembly.Location));
            try
            {
                engine.SetResponseCallBack(feed);
                engine.SetInput(args);
                engine.Call("rsbProfile");
            }
            finally
            {
                engine.Dispose();
            }
            return feed.Items.Single();
        }

        /// <summary>
        /// An updated value (markup characters kept) comes back from a later get; delete removes it;
        /// an action the Info does not name is refused by the engine's Info check and changes nothing.
        /// </summary>
        [Fact]
        public void AnUpdatedValueIsReadBackAndDeleted()
        {
            // The engine's app root is the first engine's of the process (an earlier fixture's, maybe
            // gone); the config file is written there.
            string home = Path.GetFullPath(RSBEngine.GetAppRoot());
            string made = home;
            while (!Directory.Exists(Path.GetDirectoryName(made))) made = Path.GetDirectoryName(made);
            if (Directory.Exists(home)) made = null;
            string config = Path.Combine(home, "MelmeTro.config");
            bool had = File.Exists(config);
            Directory.CreateDirectory(home);
            try
            {
                Profile("action", "update", "profile:" + key, "a<b & c>");
                Assert.Equal("a<b & c>", Profile("action", "get")["profile:" + key]);
                RSBException error = Assert.Throws<RSBException>(() => Profile("action", "set", "profile:" + key, "x"));
                Assert.Equal("rsb:info_check", error.GetCode());
                Assert.Equal("a<b & c>", Profile("action", "get")["profile:" + key]);
            }
            finally
            {
                Profile("action", "delete", "profile:" + key, "");
                Assert.False(Profile("action", "get").ContainsKey("profile:" + key));
                if (made != null) Directory.Delete(made, true);
                else if (!had) File.Delete(config);
            }
        }

        /// <summary>
        /// An update does not write over a profile file that cannot be read, so its keys stay.
        /// </summary>
        [Fact]
        public void AnUpdateKeepsAProfileFileThatCannotBeRead()
        {
            string home = Path.GetFullPath(RSBEngine.GetAppRoot());
            string config = Path.Combine(home, "MelmeTro.config");
            string saved = File.Exists(config) ? File.ReadAllText(config) : null;
            string broken = "<MelmeTroGlobalProfile>\n<" + key + ">1</" + key + ">\n<b>2";
            Directory.CreateDirectory(home);
            File.WriteAllText(config, broken);
            try
            {
                Assert.Equal("rsb:profile", Assert.Throws<RSBException>(() => Profile("action", "update", "profile:x" + key, "2")).GetCode());
                Assert.Equal(broken, File.ReadAllText(config));
            }
            finally
            {
                if (saved != null) File.WriteAllText(config, saved);
                else File.Delete(config);
            }
        }
    }
}
