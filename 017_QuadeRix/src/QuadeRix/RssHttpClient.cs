/*
 * Wraps an HttpClientComponent so callers can configure a request from an RSBItem, send it, and
 * read back the text, bytes, headers, cookies and status. A nested event forwarder relays each
 * connection event to an optional listener and copies status, cookie and certificate data into
 * this client's fields. When a cache name is given, connections live in a static table keyed by
 * name and qualifier, so later clients reuse them until they sit idle for 20 seconds or are
 * released. Send builds the method-specific payload, runs the request and parses the result. When
 * a test file is configured, Send skips the network and answers from the file, optionally checking
 * the posted XML, JSON or text against expected lines.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using MelmeTro;
using MelmeTro.ScpportOps;
namespace QuadeRix {
    /// <summary>
    /// Holds the request settings, the last response and an optional pooled connection. Settings
    /// made through the setters stay in effect for later Send calls on the same instance.
    /// </summary>
    internal class RssHttpClient {

        /// <summary>
        /// Receives every event from the connection. Each handler first passes the event on to the
        /// owner's listener (when one is set) and then updates the owner. Every handler except
        /// SendStatus then marks the pooled connection as recently used.
        /// </summary>
        internal sealed class HttpEventForwarder : IMessageWriter {
            private RssHttpClient owner;
            public HttpEventForwarder(RssHttpClient parent) {
                owner = parent;
            }
            public void SendCode(int mngLevel, String mngLine) {
                if (owner.listener != null) {
                    owner.listener.SendCode(mngLevel, mngLine);
                }
                // The status code and reason from this event become what GetStatusCode,
                // GetStatusLine and GetStatusText report.
                owner.statusCode = mngLevel;
                owner.state.StatusLine = mngLine;
                TouchCachedConnection();
            }

            public void SendFrame(String mngFrom, int mngCode, String mngLine) {
                if (owner.listener != null) {
                    owner.listener.SendFrame(mngFrom, mngCode, mngLine);
                }
                TouchCachedConnection();
            }

            public void SendStatus(int mngLevel, String mngText) {
                if (owner.listener != null) {
                    owner.listener.SendStatus(mngLevel, mngText);
                }
                // This event takes the owner out of the connection cache instead of touching it,
                // so the connection is not handed to later clients.
                owner.ReleaseCachedConnection();
            }

            public void Acknowledge(int mngLevel) {
                if (owner.listener != null) {
                    owner.listener.Acknowledge(mngLevel);
                }
                TouchCachedConnection();
            }

            public void SendNotice(int mngLevel, String mngReason) {
                if (owner.listener != null) {
                    owner.listener.SendNotice(mngLevel, mngReason);
                }
                if (!FileUtils.IsFalse()) {
                    owner.statusCode = mngLevel;
                    owner.state.StatusLine = mngReason;
                }
                TouchCachedConnection();
            }

            public void SendPair(String mngLogType, String mngLogString) {
                if (owner.listener != null) {
                    owner.listener.SendPair(mngLogType, mngLogString);
                }
                TouchCachedConnection();
            }

            public void SendFlags(String mngURL, bool[] mngIsDone) {
                if (owner.listener != null) {
                    owner.listener.SendFlags(mngURL, mngIsDone);
                }
                // When the redirect policy is 1 (see IsConnected), this marks the flag as handled
                // and drops the headers and cookies gathered so far, so that only those from the
                // next response remain.
                if (owner.IsConnected()) {
                    mngIsDone[0] = true;
                    owner.state.ResponseHeaders.Clear();
                    owner.state.Cookies.Clear();
                }
                TouchCachedConnection();
            }

            public void SendRecord(String mngName, String mngValue, String mngCookieExpire, String mngCookieDomain, String mngCookiePath, bool mngCookieSecure) {
                if (owner.listener != null) {
                    owner.listener.SendRecord(mngName, mngValue, mngCookieExpire, mngCookieDomain, mngCookiePath, mngCookieSecure);
                }

                // Builds a Set-Cookie style token from the value and any non-empty attributes. For
                // example, value "abc" with path "/" and secure set gives "abc; path=/; secure".
                string mngToken = mngValue;
                if (!FileUtils.IsNullOrEmpty(mngCookieExpire)) {
                    mngToken = mngToken + "; expires=" + mngCookieExpire;
                }

                if (!FileUtils.IsNullOrEmpty(mngCookieDomain)) {
                    mngToken = mngToken + "; domain=" + mngCookieDomain;
                }

                if (!FileUtils.IsNullOrEmpty(mngCookiePath)) {
                    mngToken = mngToken + "; path=" + mngCookiePath;
                }

                if (mngCookieSecure) {
                    mngToken = mngToken + "; secure";
                }
                // The first cookie with a given name is stored as a plain string. A second cookie
                // with that name replaces the entry with a list holding both tokens, and later
                // ones are appended to that list, so callers of GetCookies must accept either a
                // string or a list.
                if (owner.state.Cookies.Contains(mngName)) {
                    if (owner.state.Cookies[mngName] is UntypedList) {
                        ((ArrayList)owner.state.Cookies[mngName]).Add(mngToken);
                    } else {
                        object values = new UntypedList();
                        ((ArrayList)values).Add((string)owner.state.Cookies[mngName]);
                        ((ArrayList)values).Add(mngToken);
                        // The old string entry is removed before the list is added under the same
                        // name.
                        owner.state.Cookies.RemoveKey((string)mngName);
                        owner.state.Cookies.Add(mngName, (ArrayList)values);
                    }
                } else {
                    owner.state.Cookies.Add(mngName, mngToken);
                }
                TouchCachedConnection();
            }

            public void SendEvent(String mngURL, int mngCode, String mngCodeString) {
                if (owner.listener != null) {
                    owner.listener.SendEvent(mngURL, mngCode, mngCodeString);
                }
                // Stores the protocol version reported by the event; GetStatusLine puts it after
                // "HTTP/".
                owner.httpVersion = mngURL;
                owner.statusCode = mngCode;
                owner.state.StatusLine = mngCodeString;
                TouchCachedConnection();
            }

            public void Reset(int mngLevel) {
                if (owner.listener != null) {
                    owner.listener.Reset(mngLevel);
                }
                TouchCachedConnection();
            }

            public void SendBlock(int mngLevel, long mngLength, int mngRead, byte[] data) {
                if (owner.listener != null) {
                    owner.listener.SendBlock(mngLevel, mngLength, mngRead, data);
                }
                TouchCachedConnection();
            }

            public void SendCommand(String url) {
                if (owner.listener != null) {
                    owner.listener.SendCommand(url);
                }
                TouchCachedConnection();
            }

            public void SendBinary(byte[] cert, String subject, String hash, string methodused, bool[] approvedCert) {
				try {
                    // Checks the presented certificate against the configured sslcert value. Any
                    // exception rejects the certificate. The result is written into the shared
                    // array before the listener runs, so the listener sees it and may overwrite
                    // it.
                    approvedCert[0] = SslCertificateCommand.MatchCertificate(owner.state.SslCert, owner.logFile, cert, approvedCert[0]);
				} catch (System.Exception) {
					approvedCert[0] = false;
				}

                if (owner.listener != null) {
                    owner.listener.SendBinary(cert, subject, hash, methodused, approvedCert);
                }
                // Keeps the certificate, hash and subject. GetResponseMimeType returns the hash
                // and GetResponseFileName returns the subject.
                owner.serverCertificate = cert;
                owner.certificateHash = hash;
                owner.state.CertSubject = subject;
                TouchCachedConnection();
            }

            /// <summary>
            /// Does nothing for an unpooled client, since its cachedConnection stays null.
            /// </summary>
            private void TouchCachedConnection() {
                if (owner.cachedConnection != null) {
                    owner.cachedConnection.Touch();
                }
            }
        }

        /// <summary>
        /// Pairs a pooled connection with the time it was last used, so ReleaseConnectionsByPrefix
        /// can find connections that have sat idle.
        /// </summary>
        internal sealed class CachedConnection {
            private DateTime lastUsed;
            public HttpClientComponent connection;
            private OperationArgs.CounterState expiry = new OperationArgs.CounterState();
            public CachedConnection(HttpClientComponent client) {
                // The idle limit is fixed at 20 seconds for every cached connection.
                long timeoutSeconds = 20;
                expiry.i = timeoutSeconds;
                connection = client;
                // The connection counts as freshly used from the moment it is wrapped.
                Touch();
            }

            public bool IsExpired() {
                bool result;
                // The test is strictly greater than. A connection touched 20 seconds ago is still
                // live, while one touched 21 seconds ago is expired.
                if((DateTime.Now - lastUsed).TotalSeconds > expiry.i) {
                    result = true;
                } else {
                    result = false;
                }
                return result;
            }

            public void Touch() {
                lastUsed = DateTime.Now;
            }
        }

        /// <summary>
        /// Values handed to SetAuthScheme for the server and to SetTimeout for the proxy scheme.
        /// The proprietary value is used only by the proxy mapping.
        /// </summary>
        private const int AuthSchemeBasic = 0;
        private const int AuthSchemeDigest = 1;
        private const int AuthSchemeProprietary = 2;
        private const int AuthSchemeNone = 3;
        private const int AuthSchemeNtlm = 4;
        private const int AuthSchemeNegotiate = 5;
        /// <summary>
        /// Redirect policies used by SetBlocking and ApplyDefaults; IsConnected tests for
        /// RedirectAlways.
        /// </summary>
        private const int RedirectNever = 0;
        private const int RedirectAlways = 1;
        private const int RedirectSameScheme = 2;
        /// <summary>
        /// Sent as the UserAgent setting in ApplyDefaults.
        /// </summary>
        private const string DefaultUserAgent = "EvdeFen Data Provider Engine - www.evdefen.com - Accepts: gzip";

        /// <summary>
        /// Shared by all instances. RunTestFile uses it to choose how far along a nextdata chain
        /// the current call stops, and ResetSequence sets it back to 0.
        /// </summary>
        private static int testSequence = 0;
        /// <summary>
        /// Created in the constructor before any connection, because every HttpClientComponent
        /// built here takes it as its event handler.
        /// </summary>
        private RssHttpClient.HttpEventForwarder forwarder;
        private HttpClientComponent connection;
        /// <summary>
        /// Optional outside receiver of connection events. RunTestFile also feeds it the simulated
        /// response body.
        /// </summary>
        private IMessageWriter listener;
        /// <summary>
        /// Key of this client's entry in connectionCache; it is null when the client is not pooled
        /// or has released its entry.
        /// </summary>
        private string cacheKey;
        private RssHttpClient.CachedConnection cachedConnection;
        /// <summary>
        /// Encoding for outgoing text bodies and multipart parts, and the fallback for decoding
        /// responses.
        /// </summary>
        private string charset;
        /// <summary>
        /// Text body. GetPostData falls back to form fields when it is empty, and RunTestFile
        /// validates against it.
        /// </summary>
        private string postData;
        /// <summary>
        /// Raw body that, when set, takes precedence over postData in Send.
        /// </summary>
        private byte[] requestBody;
        private string responseText;
        /// <summary>
        /// Accumulated file parts from AddFormFile. Each part begins with CRLF and ends with CRLF
        /// plus the boundary bytes.
        /// </summary>
        private byte[] uploadData;
        /// <summary>
        /// Passed to the connection's SetCharset for GET requests.
        /// </summary>
        private string requestTarget;
        /// <summary>
        /// When set, Send and Close write request and response entries to this log session.
        /// </summary>
        private string logFile;
        private bool hideRequestFromLog;
        private string connectionId;
        private string httpVersion;
        /// <summary>
        /// Filled in by SendCode, SendNotice and SendEvent during a request; 0 until then.
        /// </summary>
        private int statusCode;
        private byte[] serverCertificate;
        private string certificateHash;
        private LineInfo.RequestState state;
        /// <summary>
        /// Process-wide pool of connections keyed by "cacheName:cacheQualifier". All reads and
        /// writes of the key set take a lock on the table itself.
        /// </summary>
        private static TypedTable<string, RssHttpClient.CachedConnection> connectionCache = new TypedTable<string, RssHttpClient.CachedConnection>();
        
        /// <summary>
        /// Builds an unpooled client with no item, so nothing is configured until the setters are
        /// called.
        /// </summary>
        public RssHttpClient() : this((RSBItem)null) {}

        public RssHttpClient(RSBItem item) : this(item, (string)null, (string)null) {}

        /// <summary>
        /// Passes "" as the qualifier, which is not null, so a non-empty cacheName makes this
        /// client pooled.
        /// </summary>
        public RssHttpClient(RSBItem item, string cacheName) : this(item, cacheName, "") {}

        /// <summary>
        /// Resets every field to its default. It then either creates a private connection or takes
        /// one from, or adds one to, the shared cache, depending on whether a cache key can be
        /// built.
        /// </summary>
        public RssHttpClient(RSBItem item, string cacheName, string cacheQualifier) {
            this.state = new LineInfo.RequestState();
            this.connection = null;
            this.listener = null;
            this.cacheKey = null;
            this.cachedConnection = null;
            this.charset = "utf-8";
            this.postData = null;
            this.requestBody = null;
            this.state.RequestType = "URL";
            this.responseText = null;
            this.state.ResponseBody = null;
            // Starts empty, so the first AddFormFile writes at offset 0.
            this.uploadData = new byte[0];
            this.state.j = new byte[0];
            this.state.Boundary = null;
            this.state.BoundaryBytes = null;
            this.state.RequestHeaders = new ObjectTable();
            this.state.FormFields = new ObjectTable();
            this.requestTarget = "";
            this.logFile = null;
            this.state.Verbosity = 1;
            this.hideRequestFromLog = false;
            this.connectionId = null;
            this.state.TestFile = null;
            this.state.SslCert = null;
            this.state.Pooled = false;
            this.state.StatusLine = "";
            this.httpVersion = "1.1";
            this.statusCode = 0;
            this.state.Cookies = new ObjectTable();
            this.state.ResponseHeaders = new ObjectTable();
            this.serverCertificate = null;
            this.certificateHash = "";
            this.state.CertSubject = "";
            this.forwarder = new RssHttpClient.HttpEventForwarder(this);
            string key = null;
            // A null or empty cache name, or a null qualifier, leaves key null.
            bool noCache = FileUtils.IsNullOrEmpty(cacheName) || cacheQualifier == null;
            if (!noCache) {
                key = FileUtils.TrimJoin("{0}:{1}", new string[]{cacheName, cacheQualifier});
            }
            // The flag is reassigned here and is now true exactly when a key exists. With a key,
            // the else branch below is the pooled path; without one, a private connection is made.
            noCache = !FileUtils.IsNullOrEmpty(key);
            if (!noCache) {
                this.state.Pooled = false;
                this.cacheKey = null;
                // Without a key, each client gets its own connection, configured in full from the
                // item.
                this.connection = new HttpClientComponent(this.forwarder);
                if (item != null) {
                    this.Configure(item);
                }
            } else {
                this.state.Pooled = true;
                this.cacheKey = key;
                // Lookup, creation and insertion all happen under one lock, so two clients with
                // the same key cannot both create a connection for it.
                lock (RssHttpClient.connectionCache) {
                    if (SumXMinusY2Function.HashtableContainsKey<Hashtable,object>(RssHttpClient.connectionCache, key, 1006, 'ε')) {
                        this.cachedConnection = RssHttpClient.connectionCache.Get(key);
                        this.cachedConnection.Touch();
                        // A reused connection keeps the auth, proxy, firewall and internal
                        // settings from its first configuration. Only the URL, headers and log/SSL
                        // settings are reapplied, and events are rerouted to this client's
                        // forwarder.
                        this.connection = this.cachedConnection.connection;
                        this.connection.SetEventHandler(this.forwarder);
                        if (item != null) {
                            this.Reconfigure(item);
                        }
                    } else {
                        this.connection = new HttpClientComponent(this.forwarder);
                        // New pooled connections get keep-alive switched on before the item is
                        // applied.
                        this.connection.LookupHeader("KeepAlive=True");
                        this.cachedConnection = new RssHttpClient.CachedConnection(this.connection);
                        if (item != null) {
                            this.Configure(item);
                        }
                        RssHttpClient.connectionCache.Put(key, this.cachedConnection);
                    }
                }
            }
        }

        /// <summary>
        /// Every verb method follows the same pattern: Send runs the request and the method returns
        /// the decoded response text. The variants that take a string store it as the URL first.
        /// </summary>
        public string Get() {
            this.Send("get");
            return (string)this.GetResponseText();
        }

        public string GetWithBody(string url) {
            this.state.Url = url;
            this.Send("get");
            return (string)this.GetResponseText();
        }

        public string Post() {
            this.Send("post");
            return this.GetResponseText() as string;
        }

        public string PostWithBody(string url) {
            this.state.Url = (string)url;
            this.Send("post");
            return this.GetResponseText() as string;
        }

        public string Put() {
            this.Send("put");
            return this.GetResponseText() as string;
        }

        public string PutWithBody(string url) {
            this.state.Url = url;
            this.Send("put");
            return this.GetResponseText() as string;
        }

        public string Patch() {
            this.Send("patch");
            return (string)this.GetResponseText();
        }

        public string PatchWithBody(string url) {
            this.state.Url = (string)url;
            this.Send("patch");
            return this.GetResponseText() as string;
        }

        public string Delete() {
            this.Send("delete");
            return this.GetResponseText() as string;
        }

        public string DeleteWithBody(string url) {
            this.state.Url = url;
            this.Send("delete");
            return (string)this.GetResponseText();
        }

        public string Head() {
            this.Send("head");
            return (string)this.GetResponseText();
        }

        public string HeadWithBody(string url) {
            this.state.Url = (string)url;
            this.Send("head");
            return (string)this.GetResponseText();
        }

        public string Upload() {
            this.Send("upload");
            return this.GetResponseText() as string;
        }

        /// <summary>
        /// Accepts any verb. Send gives a payload only to the verbs it knows and sends every verb
        /// other than get, head and put through SetSessionName.
        /// </summary>
        public string Request(string method) {
            this.Send((string)method);
            return (string)this.GetResponseText();
        }

        public string UploadWithBody(string url) {
            this.state.Url = url;
            this.Send("upload");
            return this.GetResponseText() as string;
        }

        /// <summary>
        /// Reads the whole file into memory and adds it as a multipart file part. Any failure,
        /// including one inside AddFormFile, surfaces as "Unable to open the file.". The reader is
        /// closed in every case, and errors while closing are ignored.
        /// </summary>
        public void UploadFile(string fieldName, string fileName) {
            InputStream input = (InputStream)null;
            try {
				input = new FileReader(fileName);
				byte[] data = (byte[])FileUtils.ReadStreamBytes(input);
				this.AddFormFile(fieldName, fileName, data);
			} catch (Exception) {
				throw new BusException("Unable to open the file.");
			} finally {
				try {
					if (input as FileReader != null) {
						((FileReader)input).CloseStream();
					}
				} catch (Exception) {}
			}
        }

        /// <summary>
        /// Appends one part to uploadData: CRLF, the part header, the raw data, then CRLF and the
        /// boundary bytes. Send later puts the opening boundary first and the closing "--" last,
        /// giving "--B\r\nheader\r\n\r\ndata\r\n--B--" for a single file with boundary B.
        /// </summary>
        public void AddFormFile(string fieldName, string fileName, byte[] data) {
            string header = (string)DownloadFile.JoinStrings(new string[]{
				"Content-Disposition: form-data; name=\"", 
				fieldName as string, 
				"\"; filename=\"", 
				fileName, 
				"\"\r\nContent-Type: application/octet-stream\r\n\r\n"}, 850, 877);
            int offset = this.uploadData.Length;
            // The boundary is created on first use, so every part in this request shares it.
            if (FileUtils.IsNullOrEmpty(this.state.Boundary)) {
                this.CreateBoundary();
            }

            byte[] headerBytes = (byte[])FileUtils.GetEncodedBytes((string)header, this.charset);
            // The array grows by the header length plus two bytes for the CRLF placed in front of
            // the header.
            this.uploadData = ResizeArray(this.uploadData, this.uploadData.Length + headerBytes.Length + 2);
            this.uploadData[offset] = 13;
            this.uploadData[offset + 1] = 10;
            CopyArray(headerBytes, this.uploadData, offset + 2);
            byte[] content = data;
            offset = this.uploadData.Length;
            this.uploadData = ResizeArray(this.uploadData, this.uploadData.Length + content.Length);
            CopyArray(content, this.uploadData, offset);
            offset = this.uploadData.Length;
            // Two extra bytes for the CRLF ahead of the boundary that closes this part.
            this.uploadData = ResizeArray(this.uploadData, this.uploadData.Length + this.state.BoundaryBytes.Length + 2);
            this.uploadData[offset] = 13;
            this.uploadData[offset + 1] = 10;
            CopyArray(this.state.BoundaryBytes, this.uploadData, offset + 2);
        }

        public void AddFormField(string name, string value) {
            this.state.FormFields.Set(name, value);
        }

        public void AddHeader(string name, string value) {
            this.state.RequestHeaders.Set(name, value);
        }

        public void SetOption(string name, string value) {
            // Passes the pair to the same AddEntry call that Configure uses for cookie:*
            // attributes.
            this.connection.AddEntry(name, value);
        }

        public string GetOption(string name) {
            object variable = this.connection.LookupHeader(name);
            return variable as string;
        }

        /// <summary>
        /// Only leaves the connection cache. Request settings, form fields and the last response
        /// stay as they are.
        /// </summary>
        public void Reset() {
            this.ReleaseCachedConnection();
        }

        /// <summary>
        /// A failure while releasing the cache entry is only logged, when a log file is set, so the
        /// connection is still disposed. After this call the connection field is null.
        /// </summary>
        public void Close() {
            try {
                this.Reset();
            } catch (Exception e) {
                if (!FileUtils.IsNullOrEmpty(this.logFile)) {
                    SinkEventSession log = SinkEventSession.Find(this.logFile);
                    log.WriteEntryWithFields(2, "Dispose Error: {0}", new string[]{FileUtils.ExceptionMessage((Exception)e)});
                }
            }
            this.connection.Dispose();
            this.connection = null;
        }

        /// <summary>
        /// Null after a Send has cleared it. After a failed network request it holds whatever body
        /// the connection returned.
        /// </summary>
        public string GetResponseText() {
            return (string)this.responseText;
        }

        public byte[] GetResponseBytes() {
            return this.state.ResponseBody as byte[];
        }

        public ObjectTable GetCookies() {
            return (ObjectTable)this.state.Cookies;
        }

        public ObjectTable GetResponseHeaders() {
            return (ObjectTable)this.state.ResponseHeaders;
        }

        public string GetResponseMimeType() {
            return (string)this.certificateHash;
        }

        public string GetResponseFileName() {
            return this.state.CertSubject as string;
        }

        /// <summary>
        /// Builds "HTTP/" + version + code + reason. For example, version "1.1", code 200 and
        /// reason "OK" give "HTTP/1.1 200 OK". The 999 is always overwritten before use.
        /// </summary>
        public string GetStatusLine() {
            int result = 999;
            StringBuilder data = new StringBuilder();
            data.Append("HTTP/");
            data.Append(this.httpVersion);
            data.Append(" ");
            result = this.statusCode;
            data.Append(result);
            data.Append(" ");
            data.Append(this.state.StatusLine);
            return data.ToString();
        }

        public string GetContentType() {
            // Only a string value is returned; any other value stored under "content-type" gives
            // null.
            object variable = this.state.ResponseHeaders.Get("content-type");
            string result_;
            if (variable is string) {
                result_ = (string)variable;
            } else {
                result_ = null;
            }
            return result_;
        }

        /// <summary>
        /// Produces the same text as GetStatusLine.
        /// </summary>
        public string GetStatusText() {
            int result = 999;
            StringBuilder data = new StringBuilder();
            data.Append("HTTP/");
            data.Append(this.httpVersion);
            data.Append(" ");
            result = this.statusCode;
            data.Append(result);
            data.Append(" ");
            data.Append(this.state.StatusLine);
            return data.ToString();
        }

        public int GetStatusCode() {
            int result = this.statusCode;
            return result;
        }

        public bool IsConnected() {
            // True when the redirect policy is 1, the value that ApplyDefaults and
            // SetBlocking(true) set.
            bool result = this.connection.GetRedirectPolicy() == 1;
            return result;
        }

        public ObjectTable GetRequestHeaders() {
            return this.state.RequestHeaders as ObjectTable;
        }

        public string GetUrl() {
            return (string)this.state.Url;
        }

        public string GetPostData() {
            string result;
            // Returns postData when it is non-null and does not match "", or when there are no
            // form fields. Otherwise it builds a query string from the fields. With no fields and
            // null postData the result is null.
            if (this.postData != null && !TextHelper2.Matches<string,string>(this.postData, "", 784, 807) || !(this.state.FormFields.CountEntries() > 0)) {
                result = (string)this.postData;
            } else {
                result = (string)RssHttpClient.BuildQueryString((ObjectTable)this.state.FormFields);
            }
            return result;
        }

        public bool GetKeepAlive() {
            try {
            // An unset or unparsable KeepAlive setting gives false, as does an RSBException from
            // the lookup.
            return FileUtils.ParseBool(this.connection.LookupHeader("KeepAlive"), false);
            } catch (RSBException) {
                return false;
            }
        }

        public string GetRequestTarget() {
            string result = (string)this.requestTarget;
            return result;
        }

        public void SetBodyFromFile(string path) {
            try {
				// The opened file stream is handed to the connection as its output stream; any
				// error becomes "Unable to open the file.".
				this.SetBodyStream((Stream)(InputStream)new FileReader(path));
			} catch (Exception) {
				throw new BusException("Unable to open the file.");
			}
        }

        public void SetBodyStream(Stream body) {
            // A null stream leaves the connection's current output stream unchanged.
            if (body != null) {
                this.connection.SetOutputStream(body);
            }
        }

        public void SetCharset(string value) {
            this.charset = value;
        }

        public void SetUrl(string url) {
            this.state.Url = url;
            // The URL also goes to the connection's SetUserAgent, the same call Send uses to set
            // the request URL.
            this.connection.SetUserAgent(url);
        }

        public void SetPostData(string value) {
            this.postData = value;
            if (!FileUtils.IsNullOrEmpty(value) && TextHelper2.Matches<string,string>(value, "file://", 205, 245)) {
                this.postData = FileUtils.ReadAllText(TextCodec.TailOfString(value, (int)EncodeStream.GetStringLength<string>("file://", 356, 339)));
            }
        }

        public void SetRequestBody(byte[] body) {
            this.requestBody = body;
        }

        public void SetBlocking(bool blocking) {
            // Chooses between following every redirect and following none, which also decides what
            // IsConnected reports.
            if (blocking) {
                this.connection.SetRedirectPolicy(RedirectAlways);
            } else {
                this.connection.SetRedirectPolicy(RedirectNever);
            }
        }

        public void SetEventListener(IMessageWriter eventListener) {
            this.listener = eventListener;
        }

        public void SetAuthorization(string value) {
            // An empty value sends "Authorization=" with nothing after it, which clears the
            // setting; a non-empty value is wrapped in quotes.
            if (!FileUtils.IsNullOrEmpty(value)) {
                this.connection.LookupHeader(TransferPump.ReplaceText<string,string,string>("Authorization=\"", value, "\"", 'ĺ', 'ı'));
            } else {
                this.connection.LookupHeader("Authorization=");
            }
        }

        public void SetHttpVersion(string version) {
            object variable = (object)"1.1";
            // A null version gives "1.1"; "1.0" or "1" give "1.0"; "1.1" gives "1.1"; any other
            // value throws before the connection is changed.
            if (version == null) {
                variable = (object)"1.1";
            } else if (TextHelper2.Matches<string,string>(version, "1.0", 760, 719) || TextHelper2.Matches<string,string>(version, "1", 375, 320)) {
                variable = (object)"1.0";
            } else if (TextHelper2.Matches<string,string>(version, "1.1", 559, 536)) {
                variable = (object)"1.1";
            } else {
                throw new BusException(PathAndCryptoSupport.JoinPaths<string,string>((string)"Unknown HTTP Protocol version: ", version, 102, 65));
            }
            this.connection.LookupHeader((string)("HTTPVersion=" + (string)variable));
        }

        public void SetUserAgent(string value) {
            this.connection.SetStorePassword(value);
        }

        public void SetKeepAlive(bool keepAlive) {
            if (keepAlive) {
                this.connection.LookupHeader("KeepAlive=true");
            } else {
                this.connection.LookupHeader("KeepAlive=false");
            }
        }

        public void SetRequestTargetName(string value) {
            this.requestTarget = value;
        }

        public void SetRequestType(string value) {
            // An empty request type falls back to "URL". Send treats "querystring" and
            // "multipartformdata" specially for posts and treats every other value as a plain form
            // post.
            this.state.RequestType = value;
            if (FileUtils.IsNullOrEmpty(this.state.RequestType)) {
                this.state.RequestType = "URL";
            }
        }

        public void SetProxyOption(string value) {
            // These two setters pass their value straight to SetLocale and SetUser on the
            // connection.
            this.connection.SetLocale((string)value);
        }

        public void SetFirewallOption(string value) {
            this.connection.SetUser((string)value);
        }

        /// <summary>The request's content type (SetLogOption) under the name the HTTP operations call.</summary>
        public void SetContentType(string value) { SetLogOption(value); }

        public void SetLogOption(string value) {
            // Sets the request content type. Send reads it back with GetRealm and supplies a
            // form-urlencoded default only when it is empty.
            this.connection.SetRealm((string)value);
        }

        public void SetVerbosity(int verbosity) {
            this.state.Verbosity = verbosity;
        }

        public void SetHideRequestFromLog(bool hide) {
            this.hideRequestFromLog = hide;
        }

        /// <summary>
        /// True only between pooled construction and the first release of the cache entry.
        /// </summary>
        public bool IsCachedConnection() {
            bool result = this.state.Pooled;
            return result;
        }

        /// <summary>
        /// Returns the value after "charset=" in a content type, or "" when none is found. For
        /// example, "text/html; charset=UTF-8" gives "UTF-8". A part is used only when splitting on
        /// "=" gives exactly two pieces.
        /// </summary>
        public static string ParseCharset(string contentType) {
            string data = (string)"";
            if (contentType != null && Extensions.MatchesValue<string,string>(contentType, "", 1021, 1003)) {
                string[] parts = (string[])TextCodec.SplitSimple((string)contentType, ";");
                int index;
                for (index = 0; index < parts.Length; index++) {
                    string part = EnumParser.TrimText<string>(parts[index], 559, 549);
                    if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(part, '\u00b7', 924), "charset", 409, 417)) {
                        string[] pair = (string[])TextCodec.SplitSimple(part, "=");
                        if (pair.Length == 2) {
                            data = EnumParser.TrimText<string>(pair[1], 541, 535);
                            break;
                        }
                    }
                }
            }
            return (string)data;
        }

        /// <summary>
        /// Releases every cached connection whose key matches the prefix plus ":" and every expired
        /// one, whatever its prefix. Keys are collected under the lock and released afterwards,
        /// because ReleaseConnection takes the same lock and removing entries while enumerating the
        /// key list would disturb it.
        /// </summary>
        public static void ReleaseConnectionsByPrefix(string prefix) {
            ArrayList data = new ArrayList();

            lock (RssHttpClient.connectionCache) {
                ListCursor keys = (ListCursor)RssHttpClient.connectionCache.KeyList();
                string keyPrefix = prefix + ":";
                while (keys.HasNext()) {
                    string key = (string)keys.Next();
                    RssHttpClient.CachedConnection cached = RssHttpClient.connectionCache.Get(key);
                    if (TextHelper2.Matches<string,string>(key, keyPrefix, 705, 761) || cached.IsExpired()) {
                        data.Add(key);
                    }
                }
            }

            IEnumerator keysToRelease = data.GetEnumerator();
            while (keysToRelease.MoveNext()) {
                object current = keysToRelease.Current;
                ReleaseConnection((string)current);
            }
        }

        public static void ResetSequence() {
            RssHttpClient.testSequence = 0;
        }

        private void ApplyUrl(RSBItem item) {
            this.state.Url = (string)item.GetAttr("url");
            if (this.state.Url != null && !TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(this.state.Url, 'Z', 65), "http://", 194, 250) && !TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(this.state.Url, '\u0287', 668), "https://", 376, 320)) {
                throw LocalizedErrors.CreateException("HttpException", "The url must begin with http:// or https://", new object[0]);
            }
        }

        /// <summary>
        /// Reads the credential and scheme attributes and applies only those that are non-empty. An
        /// unrecognized authscheme leaves the connection's scheme unchanged.
        /// </summary>
        private void ApplyAuthentication(RSBItem item) {
            object user = item.GetAttr("user");
            object password = item.GetAttr("password");
            object authscheme = item.GetAttr("authscheme");
            object kerberosspn = item.GetAttr("kerberosspn");
            object kerberostoken = item.GetAttr("kerberostoken");
            if (!FileUtils.IsNullOrEmpty(authscheme as string)) {
                if (TextCodec.EqualsIgnoreCase(authscheme as string, "basic")) {
                    this.connection.SetAuthScheme(AuthSchemeBasic);
                } else if (TextCodec.EqualsIgnoreCase(authscheme as string, "digest")) {
                    this.connection.SetAuthScheme(AuthSchemeDigest);
                } else if (TextCodec.EqualsIgnoreCase(authscheme as string, "none")) {
                    this.connection.SetAuthScheme(AuthSchemeNone);
                } else if (TextCodec.EqualsIgnoreCase(authscheme as string, "ntlm")) {
                    this.connection.SetAuthScheme(AuthSchemeNtlm);
                } else if (TextCodec.EqualsIgnoreCase(authscheme as string, "negotiate")) {
                    this.connection.SetAuthScheme(AuthSchemeNegotiate);
                }
            }
            if (!FileUtils.IsNullOrEmpty(kerberosspn as string)) {
                // The Kerberos SPN and token are passed as quoted Name="value" settings.
                this.connection.LookupHeader(TransferPump.ReplaceText<string,string,string>("KerberosSPN=\"", (string)kerberosspn, "\"", '-', '&'));
            }
            if (!FileUtils.IsNullOrEmpty(kerberostoken as string)) {
                this.connection.LookupHeader(TransferPump.ReplaceText<string,string,string>("KerberosToken=\"", kerberostoken as string, "\"", 'ɠ', 'ɫ'));
            }
            if (!FileUtils.IsNullOrEmpty(user as string)) {
                // The user name goes to SetAcceptLanguage and the password to SetTarget; Send's
                // log reads both back through the matching getters.
                this.connection.SetAcceptLanguage(user as string);
            }
            if (!FileUtils.IsNullOrEmpty(password as string)) {
                this.connection.SetTarget((string)password);
            }
        }

        private void ApplyInternalConfig(RSBItem item) {
            // Each internalconfig value is passed unchanged as a Name=Value setting, in attribute
            // order, so a later entry can override an earlier one.
            if (item.GetAttrCount("internalconfig") > 0) {
                int count = item.GetAttrCount("internalconfig");

                int index;
                for (index = 0; index < count; index++) {
                    this.connection.LookupHeader(item.GetAttr("internalconfig", index));
                }
            }
            object recordToFile = item.GetAttr("recordtofile");
            if (!FileUtils.IsNullOrEmpty(recordToFile as string)) {
                this.connection.LookupHeader(TransferPump.ReplaceText<string,string,string>("RecordToFile=\"", recordToFile as string, "\"", '\u00a5', '\u00ae'));
            }

            if (FileUtils.ParseBool(item.GetAttr("UseManagedSecurityAPI"), false)) {
                this.connection.LookupHeader("UseManagedSecurityAPI=true");
            }

            // Choosing the platform HTTP client also switches keep-alive on.
            if (FileUtils.ParseBool(item.GetAttr("UsePlatformHTTP"), false)) {
                this.connection.LookupHeader("UsePlatformHTTPClient=true");
                this.connection.LookupHeader("KeepAlive=True");
            }
            if (!FileUtils.IsNullOrEmpty(item.GetAttr("SSLEnabledProtocols"))) {
                this.connection.LookupHeader((string)("SSLEnabledProtocols=" + item.GetAttr("SSLEnabledProtocols")));
            }
        }

        private void ApplyHeaders(RSBItem item) {
            // header:name and header:value are paired by index, so their counts must be equal. For
            // example, two names and one value throw before any header is stored.
            if (item.GetAttrCount("header:name") > 0) {
                int nameCount = item.GetAttrCount("header:name");
                int valueCount = item.GetAttrCount("header:value");
                if (nameCount != valueCount) {
                    throw new BusException("Mismatch between header:name and header:value parameters");
                }
                int index;
                for (index = 0; index < nameCount; index++) {
                    object fieldName = item.GetAttr("header:name", index);
                    object val = item.GetAttr("header:value", index);
                    this.state.RequestHeaders.Set((string)fieldName, (string)val);
                }
            }
        }

        /// <summary>
        /// Reads the proxy attributes only when a proxy server is given and proxy_auto does not
        /// match "true". It then applies them under the same condition, or switches to automatic
        /// proxy handling when proxy_auto matches "true".
        /// </summary>
        private void ApplyProxy(RSBItem item) {
            object proxyServer = null;
            object proxyAuto = "false";
            int proxyPort = -1;
            object proxyUser = null;
            object proxyPassword = null;
            object proxyAuthScheme = null;
            object proxyAuthToken = null;
            object proxySslType = "auto";
            proxyServer = item.GetAttr("proxy_server");
            proxyAuto = item.GetAttr("proxy_auto");
            // A missing proxy_auto counts as "false"; a present one is normalized through
            // EncodeValue before the "true" comparisons below.
            proxyAuto = (!FileUtils.IsNullOrEmpty(proxyAuto as string)) ? ((object)TransferEventsBase.EncodeValue<string>(proxyAuto as string, 'Ǥ', 511)) : ((object)"false");
            if (!FileUtils.IsNullOrEmpty(proxyServer as string) && !TextHelper2.Matches<string,string>(proxyAuto as string, "true", 137, 190)) {
                // A missing or unparsable port becomes 0.
                proxyPort = FileUtils.ParseIntOrDefault(item.GetAttr("proxy_port"), 0);
                proxyUser = item.GetAttr("proxy_user");
                proxyPassword = item.GetAttr("proxy_password");
                proxyAuthToken = item.GetAttr("proxy_authtoken");
                proxyAuthScheme = item.GetAttr("proxy_authscheme");
                object sslType = item.GetAttr("proxy_ssltype");
                // A missing proxy_ssltype keeps the default "auto".
                if (sslType as string != null) {
                    proxySslType = sslType as string;
                }
            }
            if (!FileUtils.IsNullOrEmpty(proxyServer as string) && !TextHelper2.Matches<string,string>(proxyAuto as string, "true", 444, 395)) {
                // Server and port are set together. The scheme mapping below uses SetTimeout with
                // the same numbers as the server auth schemes.
                this.connection.AddQueryParam((string)proxyServer, proxyPort);
                if (!FileUtils.IsNullOrEmpty(proxyAuthScheme as string)) {
                    if (TextCodec.EqualsIgnoreCase(proxyAuthScheme as string, "basic")) {
                        this.connection.SetTimeout(AuthSchemeBasic);
                    } else if (TextCodec.EqualsIgnoreCase(proxyAuthScheme as string, "digest")) {
                        this.connection.SetTimeout(AuthSchemeDigest);
                    } else if (TextCodec.EqualsIgnoreCase(proxyAuthScheme as string, "proprietary")) {
                        this.connection.SetTimeout(AuthSchemeProprietary);
                    } else if (TextCodec.EqualsIgnoreCase(proxyAuthScheme as string, "none")) {
                        this.connection.SetTimeout(AuthSchemeNone);
                    } else if (TextCodec.EqualsIgnoreCase(proxyAuthScheme as string, "ntlm")) {
                        this.connection.SetTimeout(AuthSchemeNtlm);
                    } else if (TextCodec.EqualsIgnoreCase(proxyAuthScheme as string, "negotiate")) {
                        this.connection.SetTimeout(AuthSchemeNegotiate);
                    }
                }
                if (!FileUtils.IsNullOrEmpty(proxyUser as string)) {
                    this.connection.SetKeyStore(proxyUser as string);
                }
                if (!FileUtils.IsNullOrEmpty(proxyPassword as string)) {
                    this.connection.SetVersion(proxyPassword as string);
                }
                if (!FileUtils.IsNullOrEmpty(proxyAuthToken as string)) {
                    this.connection.LookupHeader(PathAndCryptoSupport.JoinPaths<string,string>("ProxyAuthorization=", proxyAuthToken as string, 865, 838));
                }
                // Maps the SSL type to 0 for auto, 1 for always, 2 for never and 3 for tunnel;
                // other values leave the mode as it was.
                if (TextCodec.EqualsIgnoreCase(proxySslType as string, "auto")) {
                    this.connection.SetMode(0);
                } else if (TextCodec.EqualsIgnoreCase(proxySslType as string, "always")) {
                    this.connection.SetMode(1);
                } else if (TextCodec.EqualsIgnoreCase(proxySslType as string, "never")) {
                    this.connection.SetMode(2);
                } else if (TextCodec.EqualsIgnoreCase(proxySslType as string, "tunnel")) {
                    this.connection.SetMode(3);
                }
            }
            // In automatic mode proxy read errors are not raised, and the connection is marked
            // verified.
            if (TextHelper2.Matches<string,string>(proxyAuto as string, "true", 745, 734)) {
                this.connection.LookupHeader("RaiseProxyReadErrors=false");
                this.connection.SetVerified(true);
            }
        }

        /// <summary>
        /// Applies firewall settings only when firewall_server is set, starting with ResetHeaders
        /// so earlier firewall values are dropped. The port defaults to 0, and credentials are
        /// passed only when a user is given. The type maps to 0 for none, 1 for tunnel, 2 for
        /// socks4 and 3 for socks5; an empty or unknown type sets nothing.
        /// </summary>
        private void ApplyFirewall(RSBItem item) {
            object firewallServer = item.GetAttr("firewall_server");
            if (!FileUtils.IsNullOrEmpty(firewallServer as string)) {
                int firewallPort = FileUtils.ParseIntOrDefault(item.GetAttr("firewall_port"), 0);
                object firewallUser = item.GetAttr("firewall_user");
                object firewallPassword = item.GetAttr("firewall_password");
                object firewallType = FileUtils.DefaultIfEmpty(item.GetAttr("firewall_type"), "");
                this.connection.ResetHeaders();
                this.connection.SetProxyHost(firewallServer as string);
                this.connection.SetProxyPort(firewallPort);
                if (!FileUtils.IsNullOrEmpty(firewallUser as string)) {
                    this.connection.SetProxyPassword(firewallUser as string);
                    this.connection.SetProxyUser((string)firewallPassword);
                }
                if (TextCodec.EqualsIgnoreCase(firewallType as string, "none")) {
                    this.connection.SetProxyType(0);
                } else if (TextCodec.EqualsIgnoreCase(firewallType as string, "tunnel")) {
                    this.connection.SetProxyType(1);
                } else if (TextCodec.EqualsIgnoreCase(firewallType as string, "socks4")) {
                    this.connection.SetProxyType(2);
                } else if (TextCodec.EqualsIgnoreCase(firewallType as string, "socks5")) {
                    this.connection.SetProxyType(3);
                }
            }
        }

        /// <summary>
        /// Applies encoding, logging, test-file and SSL settings. The log file, verbosity,
        /// redaction flag and connection id are read only when a verbosity attribute is present, so
        /// a logfile attribute on its own is ignored.
        /// </summary>
        private void ApplyLogAndSsl(RSBItem item) {
            object itemCharset = item.GetAttr("charset");
            if (!FileUtils.IsNullOrEmpty(itemCharset as string)) {
                this.charset = itemCharset as string;
            }
            if (!FileUtils.IsNullOrEmpty(item.GetAttr("verbosity"))) {
                this.logFile = item.GetAttr("logfile");
                int verbosity = FileUtils.ParseIntOrDefault(item.GetAttr("verbosity"), 1);
                this.state.Verbosity = verbosity;
                this.hideRequestFromLog = FileUtils.ParseBool(item.GetAttr("hiderequestfromlogfile"), false);
                this.connectionId = item.GetAttr("connectionid");
            }
            // Always overwritten, so an item without __httptestfile turns the test mode off for
            // this client.
            object testFile = item.GetAttr("__httptestfile");
            this.state.TestFile = (string)testFile;
            object sslCert = item.GetAttr("sslcert");
            this.state.SslCert = (string)sslCert;
            if (!FileUtils.IsNullOrEmpty(item.GetAttr("localhost"))) {
                this.connection.SetBody(item.GetAttr("localhost"));
            }
            if (!FileUtils.IsNullOrEmpty(item.GetAttr("SSLClientCert"))) {
                // A client certificate store type that maps to -1 is rejected with an error naming
                // the given value. An empty password becomes "" and an empty subject becomes "*".
                int certType = FileUtils.GetCertificateStoreType(item.GetAttr("SSLClientCertType"));
                object cert = item.GetAttr("SSLClientCert");
                object certPassword = FileUtils.IsNullOrEmpty(item.GetAttr("SSLClientCertPassword")) ? "" : item.GetAttr("SSLClientCertPassword");
                object certSubject = FileUtils.IsNullOrEmpty(item.GetAttr("SSLClientCertSubject")) ? "*" : item.GetAttr("SSLClientCertSubject");
                if (certType == -1) {
                    throw new BusException("The SSLClientCertType value '" + item.GetAttr("SSLClientCertType") + "' is invalid.");
                }
                this.connection.AddKeyFile(certType, (string)cert, (string)certPassword, certSubject as string);
            }
        }

        /// <summary>
        /// Baseline connection settings: asynchronous events off, fixed buffer sizes, the
        /// certificate chain included, the default user agent, HTTP/1.1, SSL on, redirects always
        /// followed and a timeout of 60. Configure runs these first so item attributes can override
        /// them.
        /// </summary>
        private void ApplyDefaults() {
            this.connection.LookupHeader("SynchronizeEvents=false");
            this.connection.LookupHeader("OutBufferSize=0x10100");
            this.connection.LookupHeader("InBufferSize=0x10100");
            this.connection.LookupHeader("SSLIncludeCertChain=True");
            this.connection.LookupHeader("UserAgent=" + DefaultUserAgent);
            this.connection.LookupHeader("HTTPVersion=1.1");
            this.connection.SetSslEnabled(true);
            this.connection.SetRedirectPolicy(RedirectAlways);
            this.connection.SetResponseCode(60);
        }

        private void Configure(RSBItem item) {
            this.ApplyDefaults();
            this.ApplyUrl(item);
            this.ApplyAuthentication(item);
            // Each cookie:NAME attribute becomes an entry named by the text after its first seven
            // characters, so "cookie:sid" adds "sid" with that attribute's value.
            object cookies = item.ListAttrs("cookie:*");
            if (cookies as string[] != null) {
                int index;
                for (index = 0; index < ((string[])cookies).Length; index++) {
                    object cookieAttr = ((string[])cookies)[index];
                    this.connection.AddEntry(TextCodec.TailOfString(cookieAttr as string, 7), item.GetAttr(cookieAttr as string));
                }
            }
            this.ApplyHeaders(item);
            // A missing or unparsable timeout attribute gives 60, the same value ApplyDefaults
            // set.
            this.connection.SetResponseCode(FileUtils.ParseIntOrDefault(item.GetAttr("timeout"), 60));
            this.ApplyProxy(item);
            this.ApplyFirewall(item);
            this.ApplyInternalConfig(item);
            this.ApplyLogAndSsl(item);
        }

        /// <summary>
        /// Used for a reused pooled connection and refreshes only the per-request settings.
        /// </summary>
        private void Reconfigure(RSBItem item) {
            this.ApplyUrl(item);
            this.ApplyHeaders(item);
            this.ApplyLogAndSsl(item);
        }

        /// <summary>
        /// With a test file set, the answer comes from RunTestFile and no network call is made.
        /// Otherwise this clears the previous response, builds the headers and payload for the
        /// verb, runs the request and parses the response. It always writes the log entries when a
        /// log file is set, whether or not the request fails.
        /// </summary>
        private void Send(string method) {
            if (!FileUtils.IsNullOrEmpty(this.state.TestFile)) {
                this.RunTestFile(method);
            } else {
                this.responseText = null;
                // New tables are created rather than clearing the old ones, so tables returned
                // earlier by GetCookies or GetResponseHeaders keep the previous response's data.
                this.state.Cookies = new ObjectTable();
                this.state.ResponseHeaders = new ObjectTable();
                this.connection.SetUserAgent(this.state.Url);
                if (TextCodec.EqualsIgnoreCase(method, "post")) {
                    string requestType = this.state.RequestType;
                    if (!FileUtils.IsNullOrEmpty(requestType) && TextCodec.EqualsIgnoreCase(requestType, "querystring")) {
                        method = "get";
                        this.connection.SetUserAgent(TransferPump.ReplaceText<string,string,string>(this.state.Url, "?", RssHttpClient.BuildQueryString(this.state.FormFields), 'ˬ', '˧'));
                    }
                }

                // Joins the headers as "Name: value" lines separated by CRLF, and the final CRLF
                // is cut off. An empty value is written as two quote characters, so A=1 and B=""
                // give "A: 1\r\nB: \"\"".
                if (this.state.RequestHeaders != null && this.state.RequestHeaders.CountEntries() > 0) {
                    StringBuilder headers = new StringBuilder();
                    ListCursor names = (ListCursor)this.state.RequestHeaders.KeyList();

                    while (names.HasNext()) {
                        string name = (string)names.Next();
                        string value = (string)this.state.RequestHeaders.Get(name);
                        headers.Append(name);
                        headers.Append(": ");
                        if (FileUtils.IsNullOrEmpty(value)) {
                            headers.Append("\"\"");
                        } else {
                            headers.Append(value);
                        }
                        headers.Append("\r\n");
                    }
                    this.connection.SetHeader(headers.ToString().Substring(0, headers.Length - 2));
                }
                // A raw body set through SetRequestBody takes precedence over postData encoded in
                // the current charset.
                byte[] body = this.requestBody;
                if (body == null) {
                    body = (byte[])FileUtils.GetEncodedBytes(this.postData, this.charset);
                }

                if (TextCodec.EqualsIgnoreCase(method, "patch")) {
                    this.connection.SetContentType("PATCH");
                    this.connection.SetPayload(body);
                } else if (TextCodec.EqualsIgnoreCase(method, "put")) {
                    this.connection.SetContentType("PUT");
                    this.connection.SetPayload(body);
                } else if (TextCodec.EqualsIgnoreCase(method, "post")) {
                    string requestType = this.state.RequestType;
                    if (requestType != null && TextCodec.EqualsIgnoreCase(requestType, "querystring")) {
                        this.connection.SetUserAgent(TransferPump.ReplaceText<string,string,string>(this.state.Url, "?", RssHttpClient.BuildQueryString(this.state.FormFields), '\u0355', '\u035e'));
                        this.connection.SetContentType("GET");
                    } else if (requestType != null && TextCodec.EqualsIgnoreCase(requestType, "multipartformdata")) {
                        if (FileUtils.IsNullOrEmpty(this.state.Boundary)) {
                            this.CreateBoundary();
                        }
                        this.connection.SetContentType("POST");
                        // The content type names the boundary in quotes. The payload is the
                        // opening boundary, then the encoded form fields, then the file parts from
                        // uploadData, and finally "--" to close the last boundary.
                        this.connection.SetRealm(TransferPump.ReplaceText<string,string,string>("multipart/form-data; boundary=\"", this.state.Boundary, "\"", 'Ζ', 'Ν'));
                        byte[] multipart = new byte[0];
                        // The opening boundary fills the start of the payload, so the parts that
                        // follow begin right after it.
                        int offset = this.state.BoundaryBytes.Length;
                        multipart = ResizeArray(multipart, offset);
                        CopyArray(this.state.BoundaryBytes, multipart, 0);
                        if (this.state.FormFields != null && this.state.FormFields.CountEntries() > 0) {
                            byte[] fields = (byte[])FileUtils.GetEncodedBytes(this.BuildMultipartFields(this.state.FormFields), this.charset);
                            offset = multipart.Length;
                            multipart = ResizeArray(multipart, multipart.Length + fields.Length);
                            CopyArray(fields, multipart, offset);
                        }
                        // The file parts UploadFile added (a form-data post's file:/// values) follow the fields.
                        if (this.uploadData != null && this.uploadData.Length > 0) {
                            offset = multipart.Length;
                            multipart = ResizeArray(multipart, multipart.Length + this.uploadData.Length);
                            CopyArray(this.uploadData, multipart, offset);
                        }
                        offset = multipart.Length;
                        multipart = ResizeArray(multipart, offset + 2);
                        // These two bytes are the characters "--"; written after the last part's
                        // boundary, they mark the end of the multipart body.
                        byte[] terminator = new byte[] {45, 45};
                        CopyArray(terminator, multipart, offset);
                        this.connection.SetPayload(multipart);
                    } else {
                        this.connection.SetContentType("POST");
                        // An empty body falls back to the form fields as a query string.
                        // Application/x-www-form-urlencoded is set only when no content type has
                        // been chosen.
                        if (body == null || body.Length == 0) {
                            body = (byte[])FileUtils.GetEncodedBytes(RssHttpClient.BuildQueryString(this.state.FormFields), this.charset);
                        }
                        object contentType = this.connection.GetRealm();
                        if (FileUtils.IsNullOrEmpty(contentType as string)) {
                            this.connection.SetRealm("application/x-www-form-urlencoded");
                        }
                        this.connection.SetPayload(body);
                    }
                } else if (TextCodec.EqualsIgnoreCase(method, "get")) {
                    this.connection.SetCharset(this.requestTarget);
                    this.connection.SetContentType("GET");
                    this.connection.SetPayload(body);
                } else if (TextCodec.EqualsIgnoreCase(method, "delete")) {
                    // Delete sends no payload.
                    this.connection.SetContentType("DELETE");
                } else if (TextCodec.EqualsIgnoreCase(method, "upload")) {
                    // Upload builds the same multipart body as a multipartformdata post.
                    if (FileUtils.IsNullOrEmpty(this.state.Boundary)) {
                        this.CreateBoundary();
                    }
                    this.connection.SetContentType("POST");
                    this.connection.SetRealm(TransferPump.ReplaceText<string,string,string>("multipart/form-data; boundary=\"", this.state.Boundary, "\"", 'ǌ', 'Ǉ'));
                    byte[] multipart = new byte[0];
                    int offset = this.state.BoundaryBytes.Length;
                    multipart = ResizeArray(multipart, offset);
                    CopyArray(this.state.BoundaryBytes, multipart, 0);
                    if (this.state.FormFields != null && this.state.FormFields.CountEntries() > 0) {
                        byte[] fields = (byte[])FileUtils.GetEncodedBytes(this.BuildMultipartFields(this.state.FormFields), this.charset);
                        offset = multipart.Length;
                        multipart = ResizeArray(multipart, multipart.Length + fields.Length);
                        CopyArray(fields, multipart, offset);
                    }
                    if (this.uploadData != null && this.uploadData.Length > 0) {
                        offset = multipart.Length;
                        multipart = ResizeArray(multipart, multipart.Length + this.uploadData.Length);
                        CopyArray(this.uploadData, multipart, offset);
                    }
                    offset = multipart.Length;
                    multipart = ResizeArray(multipart, offset + 2);
                    byte[] terminator = new byte[] {45, 45};
                    CopyArray(terminator, multipart, offset);
                    this.connection.SetPayload(multipart);
                }
                try {
                    this.connection.SetContentLength(0L);
                    if (!FileUtils.IsNullOrEmpty(this.logFile)) {
                        SinkEventSession log = SinkEventSession.Find(this.logFile);
                        log.WriteEntryWithFields(2, "[Request] {0} {1}", new string[]{EnumParser.TrimText<string>(method, 646, 655), this.connection.GetUserAgent()});
                    }

                    // The request runs through one of four calls, each given the URL set earlier:
                    // get, head and put each have their own call, and every other verb (post,
                    // patch, delete, upload and custom verbs) goes through SetSessionName.
                    if (TextCodec.EqualsIgnoreCase(method, "get")) {
                        this.connection.SetSessionKey(this.connection.GetUserAgent());
                    } else if (TextCodec.EqualsIgnoreCase(method, "head")) {
                        this.connection.SetSessionToken(this.connection.GetUserAgent());
                    } else if (TextCodec.EqualsIgnoreCase(method, "put")) {
                        this.connection.SetSessionValue(this.connection.GetUserAgent());
                    } else {
                        this.connection.SetSessionName(this.connection.GetUserAgent());
                    }
                    this.state.ResponseBody = (byte[])this.connection.GetResponseBody();
                    // Only lines containing ": " become headers, split at the first occurrence.
                    // "Content-Type: text/xml; charset=utf-8" gives the name Content-Type and the
                    // value "text/xml; charset=utf-8". Set-Cookie lines are skipped because
                    // cookies arrive through SendRecord events.
                    string[] headerLines = (string[])FileUtils.SplitByString(this.connection.GetContentEncoding(), "\r\n");
                    int index;
                    for (index = 0; index < headerLines.Length; index++) {
                        string headerLine = headerLines[index];
                        if (ConnectionHandlerBase2.FindTextIndex<string,string>(headerLine, ": ", 325, 301) > -1) {
                            string headerValue = TextCodec.TailOfString(headerLine, ConnectionHandlerBase2.FindTextIndex<string,string>(headerLine, ": ", 648, 736) + 2);
                            headerLine = TextCodec.Substring(headerLine, 0, ConnectionHandlerBase2.FindTextIndex<string,string>(headerLine, ": ", 368, 280));
                            if (!TextCodec.EqualsIgnoreCase(headerLine, "Set-Cookie")) {
                                this.state.ResponseHeaders.Set(TransferEventsBase.EncodeValue<string>(headerLine, 'Ȉ', 531), headerValue);
                            }
                        }
                    }
                    // The response is decoded with the charset named in its content type. If that
                    // charset fails, or none is named, the configured charset is used instead.
                    string responseCharset = RssHttpClient.ParseCharset(this.GetContentType());
                    if (!FileUtils.IsNullOrEmpty(responseCharset)) {
                        try {
                            this.responseText = FileUtils.DecodeBytes(this.state.ResponseBody, responseCharset);
                        } catch (Exception) {
                            this.responseText = FileUtils.DecodeBytes(this.state.ResponseBody, this.charset);
                        }
                    } else {
                        this.responseText = FileUtils.DecodeBytes(this.state.ResponseBody, this.charset);
                    }
                } catch (Exception e) {
                    // The body is decoded before the exception is wrapped, so callers can still
                    // read the response text after a failed request.
                    this.responseText = FileUtils.DecodeBytes((byte[])this.connection.GetResponseBody(), this.charset);
                    throw new BusException((Exception)e);
                } finally {
                    if (!FileUtils.IsNullOrEmpty(this.logFile)) {
                        SinkEventSession log = SinkEventSession.Find(this.logFile);
                        log.WriteEntryWithFields(2, "[Response] {0}", new string[]{this.connection.GetSignatureComment()});
                        StringBuilder entry = new StringBuilder();
                        if (!FileUtils.IsNullOrEmpty(this.connectionId)) {
                            entry.Append("[Connection: " + this.connectionId + "]\t");
                        }

                        entry.Append("[Request]\r\n[HTTP Headers]\r\n");
                        // The request log records the auth scheme, the user and the password after
                        // it passes through ReplaceIfNotEmpty with "." and "*". It also records
                        // the sent headers and, at verbosity 1 or above, the body, unless
                        // hideRequestFromLog replaces the body with a notice.
                        entry.Append("HTTP Auth Scheme: " + this.connection.GetAuthScheme());
                        entry.Append("\r\nUser: " + this.connection.GetAcceptLanguage());
                        entry.Append("\r\nPassword: " + FileUtils.ReplaceIfNotEmpty(this.connection.GetTarget(), ".", "*") + "\r\n");
                        // For NTLM with no user and no password, the log notes that cached
                        // credentials were used, and adds a second line when the server answered
                        // 401.
                        if (this.connection.GetAuthScheme() == AuthSchemeNtlm && FileUtils.IsNullOrEmpty(this.connection.GetAcceptLanguage()) && FileUtils.IsNullOrEmpty(this.connection.GetTarget())) {
                            entry.Append("NTLM: User and password were not specified, using credentials from the credential cache.\r\n");
                            if (this.statusCode == 401) {
                                entry.Append("NTLM: The server requested authentication but credentials were not specified and none were found in credential cache.\r\n");
                            }
                        }
                        entry.Append(this.connection.LookupHeader("SentHeaders"));
                        if (this.state.Verbosity >= 1) {
                            byte[] sent = this.connection.GetPayload() as byte[];
                            if (sent != null) {
                                if (this.hideRequestFromLog) {
                                    entry.Append("Request may contain sensitive data and has been redacted.");
                                } else {
                                    entry.Append(FileUtils.BytesToUtf8(sent));
                                }
                            }
                        }
                        entry.Append("\r\n");
                        SinkEventSession.Find(this.logFile).WriteEntryNoFields(3, entry.ToString());
                        entry.Clear();
                        if (!FileUtils.IsNullOrEmpty(this.connectionId)) {
                            entry.Append("[Connection: " + this.connectionId + "]\t");
                        }
                        // The response log entry holds the response line, the raw header block
                        // and, at verbosity 1 or above, the body as UTF-8.
                        entry.Append("[Response]\r\n[HTTP Headers]\r\n").Append(this.connection.GetSignatureComment()).Append("\r\n").Append(this.connection.GetContentEncoding());
                        if (this.state.Verbosity >= 1) {
                            byte[] received = this.connection.GetResponseBody() as byte[];
                            if (received != null) {
                                entry.Append(FileUtils.BytesToUtf8(received));
                            }
                        }
                        SinkEventSession.Find(this.logFile).WriteEntryNoFields(3, entry.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The boundary text embeds the current timestamp's ticks. The stored bytes are "--" plus
        /// the boundary, encoded in the charset in effect at creation, and are used both to open
        /// the body and to close every part.
        /// </summary>
        private void CreateBoundary() {
            DateTime now = OpmlReader.GetTimestamp(894, 888);
            this.state.Boundary = "####MelmeTro.IHttpService." + DsaPrivateKeyReader2.LongToText(MimeEnvelope.GetTicks(ref now, 674, 699), 616, 563) + ".MelmeTro.IHttpService####";
            this.state.BoundaryBytes = (byte[])FileUtils.GetEncodedBytes("--" + this.state.Boundary, this.charset);
        }

        /// <summary>
        /// Simulates a request from a test file. A chain of directive lines chooses which line
        /// ranges hold the expected request, the response headers and the response body. The posted
        /// data is checked against the expected request, and the response fields and listener are
        /// filled from the chosen lines.
        /// </summary>
        private void RunTestFile(string method) {
            string content = FileUtils.ReadAllText(this.state.TestFile);
            string separator = "\r\n";
            // The separator is CRLF when present, otherwise LF, otherwise empty. With an empty
            // separator the directive loop is skipped, every range stays -1, and the response is
            // empty.
            if (ConnectionHandlerBase2.FindTextIndex<string,string>(content, "\r\n", 614, 526) > -1) {
                separator = "\r\n";
            } else if (ConnectionHandlerBase2.FindTextIndex<string,string>(content, "\n", 163, 203) > -1) {
                separator = "\n";
            } else {
                separator = "";
            }
            string validateType = "xml";
            int headersStart = -1;
            int headersEnd = -1;
            int requestStart = -1;
            int requestEnd = -1;
            int responseStart = -1;
            int responseEnd = -1;
            bool caseSensitive = true;
            bool ignoreOrder = false;
            string[] lines = (string[])FileUtils.SplitByString(content, separator);
            if (EncodeStream.GetStringLength<string>(separator, 790, 801) > 0) {
                int lineIndex = 0;
                int jumpCount = 0;
                int nextData = -1;
                // Starts at the first line and parses its "|"-separated directives. A nextdata=N
                // directive continues at line N (1-based). The shared testSequence decides how
                // many jumps this call takes, so successive calls step one line further along the
                // chain. Directives from every line visited accumulate, and a later line replaces
                // only the values it sets.
                while (true) {
                    if (lineIndex >= lines.Length) {
                        throw new BusException("The working line: " + lineIndex + " is greater than file lines.");
                    }
                    string[] options = (string[])FileUtils.SplitByString(lines[lineIndex], "|");

                    int index;
                    for (index = 0; index < options.Length; index++) {
                        options[index] = EnumParser.TrimText<string>(options[index], 122, 112);
                        // A range directive is used only when its comma sits after the first
                        // character. For example, "requestlines=3,5" gives start 3 and end 5. Each
                        // slice length equals the length of its keyword, including the "=".
                        if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(options[index], 'o', 116), "requestlines=", 852, 876)) {
                            options[index] = OpmlReader.SliceFrom<string>(options[index], 13, 312, 310);
                            if (ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 729, 689) > 0 && ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 595, 571) < EncodeStream.GetStringLength<string>(options[index], 300, 283)) {
                                requestStart = FileUtils.ParseIntOrThrow(MonthNameProvider.SubstringOf<string>(options[index], 0, ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 48, 88), 988, 906));
                                requestEnd = FileUtils.ParseIntOrThrow(OpmlReader.SliceFrom<string>(options[index], ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 558, 582) + 1, 717, 707));
                            }
                        } else if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(options[index], '¨', 179), "responselines=", 308, 268)) {
                            options[index] = OpmlReader.SliceFrom<string>(options[index], 14, 804, 810);
                            if (ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 604, 564) > 0 && ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 390, 494) < EncodeStream.GetStringLength<string>(options[index], 876, 859)) {
                                responseStart = FileUtils.ParseIntOrThrow(MonthNameProvider.SubstringOf<string>(options[index], 0, ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 498, 410), 971, 925));
                                responseEnd = FileUtils.ParseIntOrThrow(OpmlReader.SliceFrom<string>(options[index], ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 455, 431) + 1, 754, 764));
                            }
                        } else if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(options[index], 'Ȣ', 569), "responseheaders=", 299, 275)) {
                            options[index] = OpmlReader.SliceFrom<string>(options[index], 16, 874, 868);
                            if (ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 2, 106) > 0 && ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 261, 365) < EncodeStream.GetStringLength<string>(options[index], 301, 282)) {
                                headersStart = FileUtils.ParseIntOrThrow(MonthNameProvider.SubstringOf<string>(options[index], 0, ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 425, 449), 971, 925));
                                headersEnd = FileUtils.ParseIntOrThrow(OpmlReader.SliceFrom<string>(options[index], ConnectionHandlerBase2.FindTextIndex<string,string>(options[index], ",", 795, 883) + 1, 856, 854));
                            }
                        } else if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(options[index], '\u02a5', 702), "validaterequest=", 979, 1003)) {
                            validateType = OpmlReader.SliceFrom<string>(options[index], 16, 672, 686);
                        } else if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(options[index], '\u0267', 636), "caseinsensitive", 755, 708)) {
                            caseSensitive = false;
                        } else if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(options[index], '\u03d4', 975), "ignoreorder", 542, 553)) {
                            ignoreOrder = true;
                        } else if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(options[index], '\u00a7', 188), "nextdata=", 889, 833)) {
                            // Records a jump target, which the checks after this loop use.
                            nextData = FileUtils.ParseIntOrThrow(OpmlReader.SliceFrom<string>(options[index], 9, 365, 355));
                        } else if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(options[index], '\u010e', 277), "validateurl=", 684, 660)) {
                            string expectedUrl = OpmlReader.SliceFrom<string>(options[index], 12, 844, 834);
                            // URL and method checks run as soon as their directive is read, so a
                            // mismatch throws before any later directive is processed.
                            if (!TextHelper2.Matches<string,string>(expectedUrl, this.state.Url, 848, 871)) {
                                throw new BusException(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string,string,string,string>("The submitted url does not match the expected url.\r\nSubmitted ", this.state.Url, ".\r\nExpected ", expectedUrl, '\u035c', 888));
                            }
                        } else if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(options[index], '>', 37), "validatehttpmethod=", 77, 117)) {
                            string expectedMethod = OpmlReader.SliceFrom<string>(options[index], 19, 75, 69);
                            if (!TextCodec.EqualsIgnoreCase(expectedMethod, method)) {
                                throw new BusException(DownloadFile.JoinStrings(new string[]{
									"The submitted method does not match the expected method. Submitted ", 
									method, 
									". Expected ", 
									expectedMethod, 
									"."}, 146, 173));
                            }
                        }
                    }
                    // A line without nextdata ends the chain here.
                    if (nextData == -1) {
                        break;
                    }
                    if (jumpCount == testSequence) {
                        testSequence++;
                        break;
                    }
                    jumpCount++;
                    lineIndex = nextData - 1;
                    nextData = -1;
                }
                // Reaching the end of the chain sets the sequence back to 0, so the next call
                // starts again from the first line.
                if (nextData == -1) {
                    RssHttpClient.ResetSequence();
                }
            }
            string requestLines = "";
            string responseLines = "";
            bool validateRequest = false;
            if (requestEnd > -1 || requestStart > -1) {
                validateRequest = true;
                // Ranges are 1-based and inclusive, and must satisfy 1 <= start <= end <= line
                // count. For example, requestlines=3,5 joins lines[2] through lines[4], each
                // followed by CRLF.
                if (requestEnd > requestStart - 1 && requestStart - 1 > -1 && requestEnd <= lines.Length) {
                    int index;
                    for (index = requestStart - 1; index < requestEnd; index++) {
                        requestLines = TransferPump.ReplaceText<string,string,string>(requestLines, lines[index], "\r\n", 'ȁ', 'Ȋ');
                    }
                } else {
                    throw new BusException("There is a problem with the test. Please make sure the RequestLines are set properly.");
                }
            }
            if (headersEnd > -1 || headersStart > -1) {
                if (headersEnd > headersStart - 1 && headersStart - 1 > -1 && headersEnd <= lines.Length) {
                    int index;
                    for (index = headersStart - 1; index < headersEnd; index++) {
                        string headerLine = lines[index];
                        // Each line in the header range must contain ": "; any failure while
                        // splitting a line is reported as a header-format error.
                        try {
                            string headerName = TextCodec.Substring(headerLine, 0, ConnectionHandlerBase2.FindTextIndex<string,string>(headerLine, ": ", 115, 27));
                            string headerValue = TextCodec.TailOfString(headerLine, ConnectionHandlerBase2.FindTextIndex<string,string>(headerLine, ": ", 215, 191) + 2);
                            this.state.ResponseHeaders.Set(TransferEventsBase.EncodeValue<string>(headerName, 'ŕ', 334), headerValue);
                        } catch (Exception) {
                            throw new BusException("There is a problem with the test. Please make sure the ResponseHeaders are specified properly.");
                        }
                    }
                } else {
                    throw new BusException("There is a problem with the test. Please make sure the ResponseHeaders are set properly.");
                }
            }
            if (responseEnd > -1 || responseStart > -1) {
                if (responseEnd > responseStart - 1 && responseStart - 1 > -1 && responseEnd <= lines.Length) {
                    int index;
                    for (index = responseStart - 1; index < responseEnd; index++) {
                        responseLines = TransferPump.ReplaceText<string,string,string>(responseLines, lines[index], "\r\n", 'ʹ', 'ʲ');
                    }
                } else {
                    throw new BusException("There is a problem with the test. Please make sure the ResponseLines are set properly.");
                }
            }
            if (validateRequest) {
                // When an expected request range exists, an empty postData fails before any
                // comparison.
                if (FileUtils.IsNullOrEmpty(this.postData)) {
                    throw new BusException("Component failed to submit postdata when postdata was expected.");
                }
                if (TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(validateType, 'ȭ', 566), "xml", 840, 895)) {
                    // Both documents are loaded with XPath resolution turned off and positioned on
                    // the root element ("/[1]") before the recursive comparison.
                    ClientWrapper submitted = new ClientWrapper();
                    ClientWrapper expected = new ClientWrapper();
                    submitted.ResolveItem("ResolveXPathOnSet=false");
                    expected.ResolveItem("ResolveXPathOnSet=false");
                    submitted.SetItemName(this.postData);
                    expected.SetItemName(requestLines);
                    submitted.AddItem("/[1]");
                    expected.AddItem("/[1]");
                    this.CompareXml(submitted, expected, caseSensitive, ignoreOrder);
                } else if (validateType.ToLower().Equals("json")) {
                    ConnectionFacade4 submitted = new ConnectionFacade4();
                    ConnectionFacade4 expected = new ConnectionFacade4();
                    submitted.ExcludeFile(this.postData);
                    expected.ExcludeFile(requestLines);
                    submitted.SetFileLock("/");
                    expected.SetFileLock("/");
                    this.CompareJson(submitted, expected, caseSensitive, ignoreOrder);
                } else if (validateType.ToLower().Equals("text")) {
                    // The text check ignores only whitespace at the ends of the two strings.
                    if (!requestLines.Trim().Equals(this.postData.Trim())) {
                        throw new BusException("The submitted request text does not match the expected request text.");
                    }
                } else {
                    throw new BusException("Unable to validate a request of type " + validateType + ". Only XML, JSON, and TEXT are currently supported.");
                }
            }
            // The simulated body is the joined response lines, kept as text and as UTF-8 bytes.
            this.responseText = responseLines;
            object responseBytes = FileUtils.GetUtf8Bytes(responseLines);
            this.state.ResponseBody = responseBytes as byte[];
            if (this.listener != null) {
                int start;
                int end;
                byte[] chunk;

                int offset;
                // Feeds the listener in blocks of up to 1024 bytes. For example, a 2500-byte body
                // gives blocks of 1024, 1024 and 452. An empty body sends nothing, and these calls
                // go straight to the listener, not through the forwarder.
                for (end = 0; end < this.state.ResponseBody.Length;) {
                    start = end;
                    end += end + 1024 < this.state.ResponseBody.Length ? 1024 : this.state.ResponseBody.Length - end;
                    chunk = new byte[end - start];
                    for (offset = 0; offset < chunk.Length; offset++) {
                        chunk[offset] = this.state.ResponseBody[start + offset];
                    }
                    this.listener.SendBlock(1, (long)(end - start), 10, chunk);
                }
            }
        }

        /// <summary>
        /// Compares the two wrappers at their current positions: element name, prefix, child count,
        /// attribute count, and each attribute's name, prefix and value. It then recurses into each
        /// child, throwing on the first difference. Names and prefixes follow caseSensitive, while
        /// attribute values are always compared exactly.
        /// </summary>
        private void CompareXml(ClientWrapper actual, ClientWrapper expected, bool caseSensitive, bool ignoreOrder) {
            // Throws when, in case-insensitive mode, the EncodeValue forms of the names differ, or
            // when, in case-sensitive mode, the raw names differ.
            if (!(caseSensitive || TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(expected.GetDefaultTitle(), 'ϫ', 1008), TransferEventsBase.EncodeValue<string>(actual.GetDefaultTitle(), 'į', 308), 468, 483)) || caseSensitive && !TextHelper2.Matches<string,string>(expected.GetDefaultTitle(), actual.GetDefaultTitle(), 293, 274)) {
                throw new BusException(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string,string,string,string>("Element names do not match. Expected ", expected.GetDefaultTitle(), " but found ", actual.GetDefaultTitle(), 'Φ', 898));
            }
            if (!(caseSensitive || TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(expected.GetDefaultName(), '\u007f', 100), TransferEventsBase.EncodeValue<string>(actual.GetDefaultName(), 'Ú', 193), 727, 736)) || caseSensitive && !TextHelper2.Matches<string,string>(expected.GetDefaultName(), actual.GetDefaultName(), 4, 51)) {
                throw new BusException(DownloadFile.JoinStrings(new string[]{
					"Prefixes do not match. For element ", 
					expected.GetDefaultTitle(), 
					" expected prefix ", 
					expected.GetDefaultName(), 
					" but found ", 
					actual.GetDefaultName()}, 224, 223));
            }
            if (expected.GetEntryTotal() != actual.GetEntryTotal()) {
                throw new BusException("Children count does not match for element " + expected.GetDefaultTitle() + ".");
            }
            if (expected.GetCount() != actual.GetCount()) {
                throw new BusException("Attribute count does not match for element " + expected.GetDefaultTitle() + ".");
            }
            int attribute;
            for (attribute = 0; attribute < expected.GetCount(); attribute++) {
                if (caseSensitive && !TextHelper2.Matches<string,string>(expected.GetEntryId(attribute), actual.GetEntryId(attribute), 873, 862) || !caseSensitive && !TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(expected.GetEntryId(attribute), 'ƭ', 438), TransferEventsBase.EncodeValue<string>(actual.GetEntryId(attribute), 'Ŗ', 333), 310, 257)) {
                    throw new BusException(DownloadFile.JoinStrings(new string[]{
						"Attributes do not match for element ", 
						expected.GetDefaultTitle(), 
						". Expected attribute named ", 
						expected.GetEntryId(attribute), 
						" but instead found ", 
						actual.GetEntryId(attribute), 
						"."}, 109, 82));
                }
                if (caseSensitive && !TextHelper2.Matches<string,string>(expected.GetEntryBody(attribute), actual.GetEntryBody(attribute), 99, 84) || !caseSensitive && !TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(expected.GetEntryBody(attribute), 'ǽ', 486), TransferEventsBase.EncodeValue<string>(actual.GetEntryBody(attribute), 'Ζ', 909), 489, 478)) {
                    throw new BusException(DownloadFile.JoinStrings(new string[]{
						"Attribute prefixes do not match for element ", 
						expected.GetDefaultTitle(), 
						" attribute ", 
						expected.GetEntryId(attribute), 
						". Expected prefix ", 
						expected.GetEntryBody(attribute), 
						" but instead found ", 
						actual.GetEntryBody(attribute), 
						"."}, 43, 20));
                }
                if (!TextHelper2.Matches<string,string>(expected.GetEntryTag(attribute), actual.GetEntryTag(attribute), 137, 190)) {
                    throw new BusException(DownloadFile.JoinStrings(new string[]{
						"Attribute values do not match for element ", 
						expected.GetDefaultTitle(), 
						" attribute ", 
						expected.GetEntryId(attribute), 
						". Expected value ", 
						expected.GetEntryTag(attribute), 
						" but instead found ", 
						actual.GetEntryTag(attribute), 
						"."}, 223, 224));
                }
            }
            // The element-value check runs only when the expected value passes a MatchesValue test
            // against "*".
            if (Extensions.MatchesValue<string,string>(expected.GetDefaultNote(), "*", 201, 223) && !TextHelper2.Matches<string,string>(expected.GetDefaultNote(), actual.GetDefaultNote(), 355, 340)) {
                throw new BusException(DownloadFile.JoinStrings(new string[]{
					"Element values do not match. Expected element ", 
					expected.GetDefaultTitle(), 
					" to have value ", 
					expected.GetDefaultNote(), 
					", but instead found ", 
					actual.GetDefaultNote(), 
					"."}, 801, 798));
            }
            int child;
            for (child = 0; child < expected.GetEntryTotal(); child++) {
                // Both wrappers move to the 1-based child path/[child+1] and are moved back to
                // path after the recursive call, because the recursion leaves them positioned
                // deeper in the tree.
                string path = (string)expected.GetDefaultId();
                expected.AddItem(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]{
					path, 
					"/[", 
					child + 1, 
					"]"}, 345, 'Ě'));
                actual.AddItem(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]{
					path, 
					"/[", 
					child + 1, 
					"]"}, 672, 'ˣ'));
                // With ignoreOrder, when names differ, actual's children are scanned from the
                // first for one whose name matches ignoring case. If none matches, the loop ends
                // with actual back on the parent, and the recursive call compares the parent
                // against the expected child.
                if (ignoreOrder && !DataCodec.EqualsIgnoreCase(actual.GetDefaultTitle(), expected.GetDefaultTitle())) {
                    actual.AddItem(path);
                    int candidate;
                    for (candidate = 0; candidate < actual.GetEntryTotal(); candidate++) {
                        actual.AddItem(string.Concat(new object[]{
							path, 
							"/[", 
							candidate + 1, 
							"]"}));
                        if (DataCodec.EqualsIgnoreCase(actual.GetDefaultTitle(), expected.GetDefaultTitle())) {
                            break;
                        }
                        actual.AddItem(path);
                    }
                }
                this.CompareXml(actual, expected, caseSensitive, ignoreOrder);
                expected.AddItem(path);
                actual.AddItem(path);
            }
        }

        /// <summary>
        /// Same walk as CompareXml over JSON nodes: the name follows caseSensitive, the child count
        /// must match, and the value is always compared exactly. Positions are set and restored
        /// through SetFileLock.
        /// </summary>
        private void CompareJson(ConnectionFacade4 actual, ConnectionFacade4 expected, bool caseSensitive, bool ignoreOrder) {
            if (!(caseSensitive || TextHelper2.Matches<string,string>(TransferEventsBase.EncodeValue<string>(expected.GetFileType(), 'Ǽ', 487), TransferEventsBase.EncodeValue<string>(actual.GetFileType(), 'ʟ', 644), 1012, 963)) || caseSensitive && !TextHelper2.Matches<string,string>(expected.GetFileType(), actual.GetFileType(), 70, 113)) {
                throw new BusException(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string,string,string,string>("Element names do not match. Expected ", expected.GetFileType(), " but found ", actual.GetFileType(), 'Ύ', 938));
            }
            if (expected.GetFileCount() != actual.GetFileCount()) {
                throw new BusException("Children count does not match for element " + expected.GetFileType() + ".");
            }
            if (!TextHelper2.Matches<string,string>(expected.GetFileChecksum(), actual.GetFileChecksum(), 234, 221)) {
                throw new BusException(DownloadFile.JoinStrings(new string[]{
					"Element values do not match. Expected element ", 
					expected.GetFileType(), 
					" to have value ", 
					expected.GetFileChecksum(), 
					", but instead found ", 
					actual.GetFileChecksum(), 
					"."}, 727, 744));
            }
            int child;
            for (child = 0; child < expected.GetFileCount(); child++) {
                string path = (string)expected.GetFileLock();
                expected.SetFileLock(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]{
					path, 
					"/[", 
					child + 1, 
					"]"}, 528, 'ɓ'));
                actual.SetFileLock(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]{
					path, 
					"/[", 
					child + 1, 
					"]"}, 419, 'Ǡ'));
                if (ignoreOrder && !DataCodec.EqualsIgnoreCase(actual.GetFileType(), expected.GetFileType())) {
                    actual.SetFileLock(path);
                    int candidate;
                    for (candidate = 0; candidate < actual.GetFileCount(); candidate++) {
                        actual.SetFileLock(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]{
							path, 
							"/[", 
							candidate + 1, 
							"]"}, 242, '±'));
                        if (DataCodec.EqualsIgnoreCase(actual.GetFileType(), expected.GetFileType())) {
                            break;
                        }
                        actual.SetFileLock(path);
                    }
                }
                this.CompareJson(actual, expected, caseSensitive, ignoreOrder);
                expected.SetFileLock(path);
                actual.SetFileLock(path);
            }
        }

        /// <summary>
        /// Each field becomes CRLF, a Content-Disposition header, the escaped value, CRLF and then
        /// the boundary text. For example, field a=1 with boundary B gives
        /// "\r\nContent-Disposition: form-data; name=\"a\"\r\n\r\n1\r\n--B". No fields give "".
        /// </summary>
        private string BuildMultipartFields(ObjectTable fields) {
            StringBuilder result = new StringBuilder();
            ListCursor names = (ListCursor)fields.KeyList();
            while (names.HasNext()) {
                string fieldName = (string)names.Next();

                string header = TransferPump.ReplaceText<string,string,string>("Content-Disposition: form-data; name=\"", fieldName, "\"\r\n\r\n", 'Ǫ', 'ǡ');

                if (FileUtils.IsNullOrEmpty(this.state.Boundary)) {
                    this.CreateBoundary();
                }
                result.Append("\r\n");
                result.Append(header);
                result.Append(FileUtils.EscapeSingleQuote((string)fields.Get(fieldName)));
                result.Append("\r\n");

                // The boundary is decoded from the stored bytes so it matches the one written at
                // the start of the payload.
                result.Append(FileUtils.DecodeBytes(this.state.BoundaryBytes, this.charset));
            }
            return result.ToString();
        }

        /// <summary>
        /// A null key, or one no longer in the cache, does nothing. The entry is fetched and
        /// removed under the lock, and then logging is turned off on its connection, with any error
        /// ignored.
        /// </summary>
        private static void ReleaseConnection(string key) {
            if (key != null && SumXMinusY2Function.HashtableContainsKey<Hashtable,object>(RssHttpClient.connectionCache, key, 844, '\u0317')) {
                object cached = null;
                lock (RssHttpClient.connectionCache) {
                    cached = RssHttpClient.connectionCache.Get(key);
                    RssHttpClient.connectionCache.RemoveAndGet(key);
                }
                if (cached != null && (cached as RssHttpClient.CachedConnection).connection != null) {
                    try {
                        (cached as RssHttpClient.CachedConnection).connection.SetLogEnabled(false);
                    } catch (Exception) {
                    }
                }
            }
        }

        /// <summary>
        /// Clears this client's pooling fields after releasing the entry, so later events no longer
        /// touch the old entry and a second call finds nothing to release.
        /// </summary>
        private void ReleaseCachedConnection() {
            RssHttpClient.ReleaseConnection(this.cacheKey);
            this.cacheKey = null;
            this.state.Pooled = false;
            this.cachedConnection = null;
        }

        /// <summary>
        /// Joins fields as name=value pairs with "&amp;". Names and values pass through
        /// EscapeSingleQuote. No fields give "".
        /// </summary>
        private static string BuildQueryString(ObjectTable fields) {
            StringBuilder result = new StringBuilder();
            ListCursor names = (ListCursor)fields.KeyList();
            while (names.HasNext()) {
                string name = (string)names.Next();
                // The separator goes before every pair except the first, so fields a=1 and b=2
                // give "a=1&b=2".
                if (result.Length > 0) {
                    result.Append("&");
                }

                result.Append(FileUtils.EscapeSingleQuote(name));
                result.Append("=");
                result.Append(FileUtils.EscapeSingleQuote((string)fields.Get(name)));
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns a new array of the requested length holding as many leading bytes as fit, with
        /// the rest zero. For example, resizing 3 bytes to 5 keeps the 3 bytes and adds two zeros.
        /// </summary>
        private static byte[] ResizeArray(byte[] source, int length) {
            byte[] data = new byte[length];
            int count = length < source.Length ? length : source.Length;
            int index;
            for (index = 0; index < count; index++) {
                data[index] = source[index];
            }
            return data;
        }

        private static void CopyArray(byte[] source, byte[] target, int offset) {
            // Copies only as many bytes as fit after the offset. For example, 4 source bytes into
            // a 5-byte target at offset 3 copies just the first 2.
            int count = target.Length - offset;
            count = count < source.Length ? count : source.Length;
            int index;
            for (index = 0; index < count; index++) {
                target[offset + index] = source[index];
            }
        }
    }
}
