using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Xunit;

namespace MelmeTro.Server.Tests
{
    /// <summary>
    /// 023's mail operations run by name through the engine against a small SMTP server on
    /// 127.0.0.1 (a free port) that this test runs: it answers each command, refuses the recipients
    /// it is told to, and keeps what it is sent.
    /// </summary>
    public class Part023Tests : IClassFixture<Part023Tests.AppRoot>
    {
        /// <summary>
        /// The engines' app root, a temporary folder (the engine's host, made once a process, may
        /// have another): the folders the operations make beside the host's root that were not
        /// there before (its data folder, with the profiles) go when the process ends, as the host does.
        /// </summary>
        public class AppRoot
        {
            private readonly string folder = Path.Combine(Path.GetTempPath(), "part023-" + Guid.NewGuid().ToString("N"));
            private readonly List<string> made = new List<string>();

            public AppRoot()
            {
                Directory.CreateDirectory(Path.Combine(folder, "www"));
                new RSBEngine(Root, Path.GetDirectoryName(typeof(Part023Tests).Assembly.Location)).Dispose();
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

        public Part023Tests(AppRoot app)
        {
            root = app.Root;
        }

        private sealed class SmtpServer : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly Thread thread;
            public readonly List<string> Commands = new List<string>();
            public string Data;
            public string Refused = "";

            public SmtpServer()
            {
                listener.Start();
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            public int Port
            {
                get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
            }

            // With a certificate the server offers STARTTLS and goes on over TLS after it.
            public X509Certificate2 Certificate;

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        {
                            Stream stream = client.GetStream();
                            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                            StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                            writer.WriteLine("220 localhost ESMTP test");
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                lock (Commands) Commands.Add(line);
                                string verb = line.Split(' ')[0].ToUpperInvariant();
                                if (verb == "EHLO") writer.Write("250-localhost\r\n" + (Certificate != null ? "250-STARTTLS\r\n" : "") + "250 SIZE 1000000\r\n");
                                else if (verb == "STARTTLS")
                                {
                                    writer.WriteLine("220 2.0.0 Ready to start TLS");
                                    SslStream tls = new SslStream(stream);
                                    tls.AuthenticateAsServer(Certificate);
                                    stream = tls;
                                    reader = new StreamReader(stream, Encoding.ASCII);
                                    writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                                }
                                else if (verb == "VRFY") writer.WriteLine("250 Bob Lee <bob@example.com>");
                                else if (verb == "EXPN") writer.Write("250-Ann Lee <ann@example.com>\r\n250 Bob Lee <bob@example.com>\r\n");
                                else if (verb == "RCPT" && Refused.Length > 0 && line.Contains(Refused)) writer.WriteLine("550 5.1.1 <" + Refused + ">: Recipient address rejected");
                                else if (verb == "DATA")
                                {
                                    writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                                    StringBuilder data = new StringBuilder();
                                    while ((line = reader.ReadLine()) != null && line != ".") data.Append(line).Append("\r\n");
                                    Data = data.ToString();
                                    writer.WriteLine("250 2.0.0 Ok: queued as 4711");
                                }
                                else if (verb == "QUIT") { writer.WriteLine("221 Bye"); break; }
                                else writer.WriteLine("250 Ok");
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }

        // The operation's output as the engine writes it (an error as its rsb:ecode/rsb:emessage).
        private string Call(string operation, Hashtable input)
        {
            MemoryStream output = new MemoryStream();
            using (RSBEngine engine = new RSBEngine(root, Path.GetDirectoryName(typeof(Part023Tests).Assembly.Location)))
            {
                engine.SetResponseStream(output);
                engine.SetInput(input);
                engine.Call(operation);
            }
            return Encoding.UTF8.GetString(output.ToArray());
        }

        // smtpSendMessage sends a message with an attachment; the server gets the envelope and the
        // MIME message whole (subject, text, the attachment's bytes).
        [Fact]
        public void SendMessageDeliversAMessageWithAnAttachment()
        {
            string file = Path.GetTempFileName();
            byte[] content = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(file, content);
            try
            {
                using (SmtpServer server = new SmtpServer())
                {
                    Hashtable input = new Hashtable();
                    input["smtpserver"] = "127.0.0.1";
                    input["smtpport"] = "" + server.Port;
                    input["from"] = "ann@example.com";
                    input["to"] = "bob@example.com";
                    input["subject"] = "Quarterly report";
                    input["text"] = "The report is attached.";
                    input["attachment"] = file;
                    input["attachmentname"] = "report.bin";
                    string output = Call("smtpSendMessage", input);
                    Assert.DoesNotContain("rsb:ecode", output);
                    Assert.Matches("<smtp:messageid>[^<]+</smtp:messageid>", output);

                    Assert.Contains(server.Commands, c => c.StartsWith("MAIL FROM:") && c.Contains("ann@example.com"));
                    Assert.Contains(server.Commands, c => c.StartsWith("RCPT TO:") && c.Contains("bob@example.com"));
                    Assert.Contains("Subject: Quarterly report", server.Data);
                    Assert.Contains("The report is attached.", server.Data);
                    Assert.Contains("report.bin", server.Data);
                    string body = server.Data.Substring(server.Data.IndexOf("report.bin"));
                    body = body.Substring(body.IndexOf("\r\n\r\n") + 4);
                    body = body.Substring(0, body.IndexOf("--"));
                    Assert.Equal(content, Convert.FromBase64String(body.Replace("\r\n", "")));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A recipient the server refuses makes smtpSendMessage fail with the server's answer.
        [Fact]
        public void SendMessageToARefusedRecipientGivesTheServersError()
        {
            using (SmtpServer server = new SmtpServer())
            {
                server.Refused = "nobody@example.com";
                Hashtable input = new Hashtable();
                input["smtpserver"] = "127.0.0.1";
                input["smtpport"] = "" + server.Port;
                input["from"] = "ann@example.com";
                input["to"] = "nobody@example.com";
                input["subject"] = "Hello";
                input["text"] = "Hello.";
                string output = Call("smtpSendMessage", input);
                Assert.Contains("rsb:ecode", output);
                Assert.Contains("550 5.1.1 &lt;nobody@example.com&gt;: Recipient address rejected", output);
                Assert.Null(server.Data);
            }
        }

        // smtpSendMessage with an html body keeps the text around an entity written without its ';'
        // and the whole of an unquoted attribute value that holds an entity.
        [Fact]
        public void SendMessageKeepsTheHtmlAroundAnEntity()
        {
            using (SmtpServer server = new SmtpServer())
            {
                Hashtable input = new Hashtable();
                input["smtpserver"] = "127.0.0.1";
                input["smtpport"] = "" + server.Port;
                input["from"] = "ann@example.com";
                input["to"] = "bob@example.com";
                input["subject"] = "Hello";
                input["html"] = "<p>Tom &amp Jerry</p><a href=http://example.com/?a=1&amp;b=2>list</a>";
                string output = Call("smtpSendMessage", input);
                Assert.DoesNotContain("rsb:ecode", output);
                Assert.Contains("Tom & Jerry", server.Data);
                Assert.Contains("href=3D\"http://example.com/?a=3D1&amp;b=3D2\"", server.Data);
            }
        }

        // smtpVerifyAddress gives the server's answer to VRFY.
        [Fact]
        public void VerifyAddressGivesTheServersAnswer()
        {
            using (SmtpServer server = new SmtpServer())
            {
                Hashtable input = new Hashtable();
                input["server"] = "127.0.0.1";
                input["port"] = "" + server.Port;
                input["email"] = "bob@example.com";
                string output = Call("smtpVerifyAddress", input);
                Assert.DoesNotContain("rsb:ecode", output);
                Assert.Contains("<smtp:response>250 Bob Lee &lt;bob@example.com&gt;</smtp:response>", output);
                Assert.Contains("VRFY bob@example.com", server.Commands);
            }
        }

        // smtpExpand gives each address of the server's answer to EXPN.
        [Fact]
        public void ExpandGivesTheListsAddresses()
        {
            using (SmtpServer server = new SmtpServer())
            {
                Hashtable input = new Hashtable();
                input["server"] = "127.0.0.1";
                input["port"] = "" + server.Port;
                input["email"] = "staff";
                string output = Call("smtpExpand", input);
                Assert.DoesNotContain("rsb:ecode", output);
                Assert.Contains("<smtp:address>Ann Lee &lt;ann@example.com&gt;</smtp:address>", output);
                Assert.Contains("<smtp:address>Bob Lee &lt;bob@example.com&gt;</smtp:address>", output);
            }
        }

        // appSendEmail (the notification mail of the application) sends through smtpSendMessage
        // with the SMTP settings of the profile named by its type.
        [Fact]
        public void AppSendEmailSendsThroughTheProfilesServer()
        {
            using (SmtpServer server = new SmtpServer())
            {
                string type = "Part023" + Guid.NewGuid().ToString("N").Substring(0, 8);
                Hashtable profile = new Hashtable();
                profile["type"] = type;
                profile["SMTPServer"] = "127.0.0.1";
                profile["SMTPPort"] = "" + server.Port;
                profile["NotifyEmailFrom"] = "mft@example.com";
                profile["NotifyEmailTo"] = "ops@example.com";
                profile["NotifyEmailSubject"] = "Notice";
                Assert.DoesNotContain("rsb:ecode", Call("portSetProfile", profile));

                Hashtable input = new Hashtable();
                input["type"] = type;
                input["subject"] = "Port down";
                input["message"] = "The AS2 port stopped.";
                input["async"] = "false";
                string output = Call("appSendEmail", input);
                Assert.DoesNotContain("rsb:ecode", output);
                Assert.Contains(server.Commands, c => c.StartsWith("RCPT TO:") && c.Contains("ops@example.com"));
                Assert.Contains("Subject: Notice - Port down", server.Data);
                Assert.Contains("The AS2 port stopped.", server.Data);
            }
        }

        // smtpMXQuery asks the DNS server given (here one on 127.0.0.1 that answers with two MX
        // records) and gives each mail server and the one of lowest preference.
        [Fact]
        public void MXQueryGivesTheDomainsMailServers()
        {
            using (UdpClient dns = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Thread answer = new Thread(() =>
                {
                    IPEndPoint from = null;
                    byte[] query = dns.Receive(ref from);
                    List<byte> reply = new List<byte>(query);
                    reply[2] = 0x85; reply[3] = 0x80; reply[7] = 2;
                    foreach (string[] mx in new[] { new[] { "20", "backup" }, new[] { "10", "mail" } })
                    {
                        byte[] host = Encoding.ASCII.GetBytes(mx[1]);
                        reply.AddRange(new byte[] { 0xC0, 12, 0, 15, 0, 1, 0, 0, 14, 16, 0, (byte)(host.Length + 5), 0, byte.Parse(mx[0]), (byte)host.Length });
                        reply.AddRange(host);
                        reply.AddRange(new byte[] { 0xC0, 12 });
                    }
                    dns.Send(reply.ToArray(), reply.Count, from);
                }) { IsBackground = true };
                answer.Start();
                Hashtable input = new Hashtable();
                input["email"] = "ann@example.com";
                input["server"] = "127.0.0.1";
                input["port"] = "" + ((IPEndPoint)dns.Client.LocalEndPoint).Port;
                input["timeout"] = "10";
                string output = Call("smtpMXQuery", input);
                Assert.DoesNotContain("rsb:ecode", output);
                Assert.Contains("<smtp:mailserver>backup.example.com</smtp:mailserver>", output);
                Assert.Contains("<smtp:mailserver>mail.example.com</smtp:mailserver>", output);
                Assert.Contains("<smtp:bestserver>mail.example.com</smtp:bestserver>", output);
                Assert.Contains("<smtp:status>OK</smtp:status>", output);
            }
        }

        // With sslmode EXPLICIT the message goes after STARTTLS over TLS; the server's
        // self-signed certificate is taken because sslcert accepts any ("*"), and refused when
        // sslcert is left to the trusted ones.
        [Fact]
        public void SendMessageGoesOverStartTls()
        {
            using (SmtpServer server = new SmtpServer())
            {
                server.Certificate = SelfSigned("CN=localhost");
                Hashtable input = new Hashtable();
                input["smtpserver"] = "127.0.0.1";
                input["smtpport"] = "" + server.Port;
                input["sslmode"] = "EXPLICIT";
                input["from"] = "ann@example.com";
                input["to"] = "bob@example.com";
                input["subject"] = "Over TLS";
                input["text"] = "Sent after STARTTLS.";
                input["sslcert"] = "*";
                string output = Call("smtpSendMessage", input);
                Assert.DoesNotContain("rsb:ecode", output);
                Assert.Contains("STARTTLS", server.Commands);
                Assert.Contains("Sent after STARTTLS.", server.Data);

                server.Data = null;
                input.Remove("sslcert");
                output = Call("smtpSendMessage", input);
                Assert.Contains("rsb:ecode", output);
                Assert.Null(server.Data);
            }
        }

        // A self-signed certificate with its RSA key (made with BouncyCastle, as Mono has no CertificateRequest).
        private static X509Certificate2 SelfSigned(string subject)
        {
            Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator keys = new Org.BouncyCastle.Crypto.Generators.RsaKeyPairGenerator();
            keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 2048));
            Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            Org.BouncyCastle.X509.X509V3CertificateGenerator generator = new Org.BouncyCastle.X509.X509V3CertificateGenerator();
            Org.BouncyCastle.Asn1.X509.X509Name name = new Org.BouncyCastle.Asn1.X509.X509Name(subject);
            generator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(pair.Public);
            Org.BouncyCastle.X509.X509Certificate certificate = generator.Generate(new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
            Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("server", new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(pair.Private), new[] { new Org.BouncyCastle.Pkcs.X509CertificateEntry(certificate) });
            MemoryStream pfx = new MemoryStream();
            store.Save(pfx, "p".ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
            return new X509Certificate2(pfx.ToArray(), "p", X509KeyStorageFlags.Exportable);
        }
    }
}
