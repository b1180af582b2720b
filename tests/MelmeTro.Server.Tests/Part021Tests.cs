using System;
using System.IO;
using HttpOpsl;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part021Tests
    {
        [Fact]
        public void ErrorFactoryFormatsTheMessageAndAddsTheInnerTraceToTheDetails()
        {
            Exception inner;
            try { throw new IOException("disk gone"); } catch (IOException e) { inner = e; }
            RSBException ex = ErrorFactory.CreateExceptionWithInner(null, "http:get", "Could not read {0}.", inner, new object[] { "a.txt" });
            Assert.Equal("http:get", ex.GetCode());
            Assert.Equal("Could not read a.txt.", ex.Message);
            Assert.Same(inner, ex.InnerException);
            Assert.StartsWith("http:get -- Could not read a.txt.\n", ex.GetDetails());
            Assert.Contains("disk gone", ex.GetDetails());
        }

        [Fact]
        public void ErrorFactoryLeavesAKeyWithoutArgumentsUnformatted()
        {
            Assert.Equal("Value {0} kept", ErrorFactory.GetLocalizedMessage(null, "Value {0} kept", new object[0]));
            Assert.Equal("http:put -- x", ErrorFactory.CreateException(null, "http:put", "x", new object[0]).GetDetails());
        }

        [Fact]
        public void CertificateInfoLoadsItsDataFromTheFileOnlyWhenTheFileStands()
        {
            string dir = Path.Combine(Path.GetTempPath(), "part021-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string path = Path.Combine(dir, "cert.cer");
                File.WriteAllBytes(path, new byte[] { 48, 130, 1, 2 });
                CertificateInfo info = new CertificateInfo();
                info.SetFilePath(path);
                Assert.Equal(new byte[] { 48, 130, 1, 2 }, info.GetData());
                File.Delete(path);

                CertificateInfo missing = new CertificateInfo();
                missing.SetFilePath(path);
                Assert.Null(missing.GetData());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // A self-signed certificate (CN=127.0.0.1), as a server hands it in the TLS handshake.
        private static readonly byte[] ServerCert = Convert.FromBase64String("MIICBDCCAW2gAwIBAgIUYMH+WwXZfNHBm6zQvMl42ndsvpQwDQYJKoZIhvcNAQELBQAwFDESMBAGA1UEAwwJMTI3LjAuMC4xMB4XDTI2MTIxMzE2NDQ0NVoXDTM2MTIxMDE2NDQ0NVowFDESMBAGA1UEAwwJMTI3LjAuMC4xMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQCcGG4w6FYfaJz+R6AR2CPoT69jI2DJV+LvwJQL0BKRjkfsy+MbSuMzHdUIIwXRn8Ko2VbqIhJp/AjoLPc1n5XBxXdrF+caVuX3hGPRDT5AIHidmWhmkIdtN/f+QUDyi8slreSbcXUG3hSCwSQHN5aQr1lD4Jxz8EotURRLEnYbLQIDAQABo1MwUTAdBgNVHQ4EFgQUFi1SLK9PDBsUSJ1KXTFQTfSIJDAwHwYDVR0jBBgwFoAUFi1SLK9PDBsUSJ1KXTFQTfSIJDAwDwYDVR0TAQH/BAUwAwEB/zANBgkqhkiG9w0BAQsFAAOBgQB9auemE96+N/QC6nfgXAGbNIN3eS8FVoBjLMFtqWkWr3egWtFT2+OZzdM60dxdGn6WGfB7ukTW58VCQTtSmky1fDxc0klWD5XpqybN4waxCYagU96WiUvRIvItUCBCHJ5ghNM/ZYEq8NR6wWITQ0SwKqUqeWutATL1EMC1HisTqw==");

        [Fact]
        public void TheOperationBaseChecksTheServerCertificateAgainstTheSslcertInput()
        {
            string sha1 = BitConverter.ToString(System.Security.Cryptography.SHA1.Create().ComputeHash(ServerCert)).Replace("-", ":");
            // "*" takes any certificate; none or "TRUSTED" keeps the verdict of the chain check.
            Assert.True(DsaContext.ValidateServerCertificate("*", null, ServerCert, false));
            Assert.False(DsaContext.ValidateServerCertificate("TRUSTED", null, ServerCert, false));
            Assert.True(DsaContext.ValidateServerCertificate("", null, ServerCert, true));
            // A thumbprint as a browser shows it (colons or spaces, any case) names the certificate.
            Assert.True(DsaContext.ValidateServerCertificate(sha1.ToLower(), null, ServerCert, false));
            Assert.True(DsaContext.ValidateServerCertificate(sha1.Replace(":", " "), null, ServerCert, false));
            Assert.False(DsaContext.ValidateServerCertificate(sha1.Replace(sha1.Substring(0, 2), "00"), null, ServerCert, true));
            // A PEM certificate pasted on one line matches the same certificate, and no other.
            string pem = "-----BEGIN CERTIFICATE----- " + Convert.ToBase64String(ServerCert) + " -----END CERTIFICATE-----";
            Assert.True(DsaContext.ValidateServerCertificate(pem, null, ServerCert, false));
            byte[] other = (byte[])ServerCert.Clone();
            other[other.Length - 1] ^= 1;
            Assert.False(DsaContext.ValidateServerCertificate(pem, null, other, true));
        }

        /// <summary>
        /// A server on 127.0.0.1 that answers each request with its method, path and body, sets a
        /// header and a cookie, and gives 404 for /missing; the requests it saw are kept (method,
        /// content type, X-Asked and Authorization headers, body).
        /// </summary>
        private sealed class EchoServer : IDisposable
        {
            private readonly System.Net.HttpListener listener = new System.Net.HttpListener();
            public readonly System.Collections.Generic.List<string> Seen = new System.Collections.Generic.List<string>();
            public readonly string Url;

            public EchoServer()
            {
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start();
                int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                new System.Threading.Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        var c = listener.GetContext();
                        string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                        lock (Seen) Seen.Add(c.Request.HttpMethod + " " + c.Request.ContentType + " | " + c.Request.Headers["X-Asked"] + " | " + c.Request.Headers["Authorization"] + " | " + body);
                        c.Response.StatusCode = c.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
                        c.Response.Headers.Add("X-Served", "yes");
                        c.Response.SetCookie(new System.Net.Cookie("s-id", "42"));
                        byte[] answer = System.Text.Encoding.UTF8.GetBytes(c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath + " " + body);
                        c.Response.OutputStream.Write(answer, 0, answer.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            }

            public void Dispose() { listener.Close(); }
        }

        [Fact]
        public void HttpGetFetchesTheDocumentWithTheStatusHeadersAndCookiesAndSendsTheCustomHeader()
        {
            using (var server = new EchoServer())
            {
                var item = Engine.Call("httpGet", "url", server.Url + "doc", "header:name", "X-Asked", "header:value", "please")[0];
                Assert.Equal("GET /doc ", item["http:content"]);
                Assert.Equal("HTTP/1.1 200 OK", item["http:statuscode"]);
                // Output names keep only letters, digits and '@'; allcookies keeps the names as the server sent them.
                Assert.Equal("yes", item["header:xserved"]);
                Assert.StartsWith("42", item["cookie:sid"]);
                Assert.StartsWith("s-id=42", item["http:allcookies"]);
                Assert.Equal("GET  | please |  | ", server.Seen[0]);
            }
        }

        [Fact]
        public void HttpPostSendsThePostdataUnderItsContentTypeOrTheParamsFormEncodedOrAsFormDataWithFiles()
        {
            using (var server = new EchoServer())
            {
                Assert.Equal("POST /in <a x='1'/>", Engine.Call("httpPost", "url", server.Url + "in", "postdata", "<a x='1'/>", "contenttype", "text/xml")[0]["http:content"]);
                Assert.Equal("POST /in a=b+c", Engine.Call("httpPost", "url", server.Url + "in", "paramname", "a", "paramvalue", "b c")[0]["http:content"]);
                Assert.Equal("POST text/xml |  |  | <a x='1'/>", server.Seen[0]);
                Assert.Equal("POST application/x-www-form-urlencoded |  |  | a=b+c", server.Seen[1]);
                // A form-data post sends a file:/// value as a file part.
                string file = Path.GetTempFileName();
                try
                {
                    File.WriteAllText(file, "file body");
                    Engine.Call("httpPost", "url", server.Url + "in", "paramname", "doc", "paramvalue", "file:///" + file, "formencoding", "FORMDATA");
                    Assert.StartsWith("POST multipart/form-data; boundary=", server.Seen[2]);
                    Assert.Contains("name=\"doc\"; filename=\"" + file + "\"\r\nContent-Type: application/octet-stream\r\n\r\nfile body\r\n", server.Seen[2]);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void HttpPutSendsThePutdata()
        {
            using (var server = new EchoServer())
            {
                Assert.Equal("PUT /doc <doc/>", Engine.Call("httpPut", "url", server.Url + "doc", "putdata", "<doc/>", "contenttype", "text/xml")[0]["http:content"]);
                Assert.Equal("PUT text/xml |  |  | <doc/>", server.Seen[0]);
            }
        }

        [Fact]
        public void HttpFormPostsTheFormFieldsUrlEncodedOrAsMultipartFormData()
        {
            using (var server = new EchoServer())
            {
                Assert.Equal("POST /form name=Ann+Lee", Engine.Call("httpForm", "url", server.Url + "form", "form:name", "Ann Lee")[0]["http:content"]);
                Engine.Call("httpForm", "url", server.Url + "form", "form:name", "Ann", "enctype", "MULTIPARTFORMDATA");
                Assert.StartsWith("POST multipart/form-data; boundary=", server.Seen[1]);
                Assert.Contains("Content-Disposition: form-data; name=\"name\"\r\n\r\nAnn\r\n", server.Seen[1]);
            }
        }

        [Fact]
        public void AnHttpErrorStatusAndARefusedConnectionGiveTheirErrors()
        {
            using (var server = new EchoServer())
            {
                Assert.Contains("404", Assert.ThrowsAny<RSBException>(() => Engine.Call("httpGet", "url", server.Url + "missing")).Message);
            }
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int closed = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Assert.Contains("refused", Assert.ThrowsAny<RSBException>(() => Engine.Call("httpPost", "url", "http://127.0.0.1:" + closed + "/", "postdata", "x")).Message);
        }

        [Fact]
        public void OAuthSignsTheRequestWithHmacSha1OrPlaintextOrSendsTheBearerToken()
        {
            using (var server = new EchoServer())
            {
                Engine.Call("httpGet", "url", server.Url + "doc?x=1", "version", "1.0", "client_id", "ck", "client_secret", "cs", "token", "tk", "token_secret", "ts");
                string header = server.Seen[0].Split('|')[2].Trim();
                Assert.StartsWith("OAuth oauth_token=\"tk\",oauth_version=\"1.0\",oauth_signature_method=\"HMAC-SHA1\",oauth_consumer_key=\"ck\",", header);
                var p = new System.Collections.Generic.SortedDictionary<string, string>(StringComparer.Ordinal);
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(header, "(\\w+)=\"([^\"]*)\"")) p[m.Groups[1].Value] = Uri.UnescapeDataString(m.Groups[2].Value);
                string signature = p["oauth_signature"];
                p.Remove("oauth_signature");
                p["x"] = "1";
                string parameters = string.Join("&", System.Linq.Enumerable.Select(p, kv => kv.Key + "=" + Uri.EscapeDataString(kv.Value)));
                string text = "GET&" + Uri.EscapeDataString(server.Url + "doc") + "&" + Uri.EscapeDataString(parameters);
                byte[] mac = new System.Security.Cryptography.HMACSHA1(System.Text.Encoding.ASCII.GetBytes("cs&ts")).ComputeHash(System.Text.Encoding.ASCII.GetBytes(text));
                Assert.Equal(Convert.ToBase64String(mac), signature);

                Engine.Call("httpPost", "url", server.Url + "in", "postdata", "a", "version", "1.0", "client_id", "ck", "client_secret", "cs", "token", "tk", "token_secret", "ts", "sign_method", "PLAINTEXT");
                Assert.Contains("oauth_signature=\"cs%26ts\"", server.Seen[1]);
                Engine.Call("httpGet", "url", server.Url + "doc", "version", "2.0", "token", "tk2");
                Assert.Equal("GET  |  | Bearer tk2 | ", server.Seen[2]);
                Assert.Contains("'NOSUCH' is invalid", Assert.ThrowsAny<RSBException>(() => Engine.Call("httpGet", "url", server.Url + "doc", "version", "2.0", "token", "tk2", "jwt_cert_store_type", "NOSUCH")).Message);
            }
        }

        [Fact]
        public void HttpGetOverTlsTakesTheServerCertificateTheSslcertInputNamesAndRefusesAnUntrustedOne()
        {
            var certificate = Part014Tests.SelfSignedCertificate();
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var tls = new System.Net.Security.SslStream(client.GetStream()))
                        {
                            try
                            {
                                tls.AuthenticateAsServer(certificate);
                                var reader = new StreamReader(tls);
                                while (reader.ReadLine() != "") { }
                                byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 12\r\nConnection: close\r\n\r\nsecure hello");
                                tls.Write(answer, 0, answer.Length);
                            }
                            catch (Exception) { }
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            try
            {
                string url = "https://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/doc";
                var item = Engine.Call("httpGet", "url", url, "sslcert", certificate.Thumbprint)[0];
                Assert.Equal("secure hello", item["http:content"]);
                Assert.Equal("CN=127.0.0.1", item["ssl:subject"]);
                Assert.Contains("TrustFailure", Assert.ThrowsAny<RSBException>(() => Engine.Call("httpGet", "url", url)).Message);
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// httpReceive in a script the web application serves (014's hosting chain on a free 127.0.0.1
        /// port, a web root with the .rsb handler): it gives an uploaded file's data (base64), saves it
        /// to the path, and refuses a file of a blocked extension.
        /// </summary>
        [Fact]
        public void HttpReceiveGivesOrSavesTheUploadedFileAndRefusesABlockedOne()
        {
            string root = Path.Combine(Path.GetTempPath(), "part021web-" + Guid.NewGuid().ToString("N"));
            string www = Path.Combine(root, "www"), saved = Path.Combine(root, "saved");
            Directory.CreateDirectory(Path.Combine(www, "bin"));
            Directory.CreateDirectory(saved);
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                // The native SQLite library is linked, not copied (Mono crashes when two domains load it from two files).
                if (Path.GetFileName(file) == "SQLite.Interop.dll")
                    Assert.Equal(0, symlink(file, Path.Combine(www, "bin", Path.GetFileName(file))));
                else
                    File.Copy(file, Path.Combine(www, "bin", Path.GetFileName(file)));
            }
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            File.WriteAllText(Path.Combine(root, "SolviTia.xml"), "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n<SolviTia>\n<HostName>127.0.0.1</HostName>\n<PlainPort>" + port + "</PlainPort>\n<UsePlain>true</UsePlain>\n</SolviTia>\n");
            File.WriteAllText(Path.Combine(www, "web.config"), "<configuration><system.web><httpHandlers><add verb=\"*\" path=\"*.rsb\" type=\"MelmeTro.RSBData, MelmeTro.Server\" /></httpHandlers></system.web></configuration>");
            File.WriteAllText(Path.Combine(www, "receive.rsb"), "<rsb:set attr=\"in.inputname\" value=\"doc\"/><rsb:set attr=\"in.path\" value=\"[_input.dest | def('')]\"/>" +
                "<rsb:set attr=\"in.blockedextensions\" value=\".exe\"/><rsb:call op=\"httpReceive\" in=\"in\"><rsb:push/></rsb:call>");
            AppDomain domain = AppDomain.CreateDomain("appserver021", null, new AppDomainSetup { ApplicationBase = Path.Combine(www, "bin") });
            try
            {
                domain.DoCallBack(StartListener);
                Assert.True((bool)domain.GetData("started"));
                string url = "http://127.0.0.1:" + port + "/receive.rsb";
                string given = Upload(url, "a.txt", "hello");
                Assert.Contains("<http:filedata>aGVsbG8=</http:filedata>", given);
                Assert.Contains("<http:filename>a.txt</http:filename>", given);
                Assert.Contains("<http:filename>b.txt</http:filename>", Upload(url + "?dest=" + Uri.EscapeDataString(saved), "b.txt", "kept"));
                Assert.Equal("kept", File.ReadAllText(Path.Combine(saved, "b.txt")));
                Assert.Contains("The file &quot;c.exe&quot; is not accepted.", Upload(url + "?dest=" + Uri.EscapeDataString(saved), "c.exe", "MZ"));
                Assert.False(File.Exists(Path.Combine(saved, "c.exe")));
            }
            finally
            {
                domain.DoCallBack(StopListener);
                AppDomain.Unload(domain);
                Directory.Delete(root, true);
            }
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int symlink(string target, string link);

        private static void StartListener()
        {
            var listener = new FenreNix.AspNetListener();
            AppDomain.CurrentDomain.SetData("listener", listener);
            AppDomain.CurrentDomain.SetData("started", listener.Start(true));
        }

        private static void StopListener()
        {
            ((FenreNix.AspNetListener)AppDomain.CurrentDomain.GetData("listener")).Stop();
        }

        /// <summary>Posts one file as the form field "doc" (multipart/form-data) and gives the answer, an error status's too.</summary>
        private static string Upload(string url, string fileName, string text)
        {
            string body = "--part021\r\nContent-Disposition: form-data; name=\"doc\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n" + text + "\r\n--part021--\r\n";
            using (var client = new System.Net.WebClient())
            {
                client.Headers[System.Net.HttpRequestHeader.ContentType] = "multipart/form-data; boundary=part021";
                try
                {
                    return System.Text.Encoding.UTF8.GetString(client.UploadData(url, System.Text.Encoding.UTF8.GetBytes(body)));
                }
                catch (System.Net.WebException e)
                {
                    Assert.NotNull(e.Response);
                    return new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                }
            }
        }
    }
}
