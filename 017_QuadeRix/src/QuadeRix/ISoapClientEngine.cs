using System;
using System.IO;
using System.Net;

namespace QuadeRix
{
	/// <summary>
	/// The HTTP client component that the HTTP-based components build on (AS2, AS4, GISB, S3 and
	/// the other signed-query clients, REST/OData, WebDAV, OAuth, feeds, form posts) and that
	/// ConnectionProxy4, ConnectionWrapper6, TrustList and As2Receiver create directly. It runs on a
	/// TransferConnection, so the certificate, proxy and firewall settings are the session's.
	/// </summary>
	internal class ISoapClientEngine : TransferConnection
	{
		// The state the components keep on their base (set and read through base.X).
		protected internal EventSourceBase Logger;
		protected internal IHttpEventSink Handler;
		protected internal int Port;
		protected internal long LastActivityTicks;
		protected internal bool AutoReconnect;
		protected internal string UserName = "";
		protected internal string Password = "";
		protected internal string EndpointUrl = "";
		protected internal string Host = "";
		protected internal FileWrapper Credentials;
		protected internal CertificateRecord PendingQueue;
		protected internal CertificateRecord Queue;
		protected internal JsonParser2 Transport;
		protected internal StringList Requests;
		protected internal ElementList ServerInfo;
		protected internal ElementList Config;
		protected internal ElementList Metadata;
		protected internal TextBuffer2 Formatter;
		protected internal TextBuffer2 PrimaryChannel;
		protected internal TextBuffer2 SecondaryChannel;
		protected internal TextBuffer2 MessageChannel;
		protected internal TextBuffer2 ReplyChannel;
		protected internal TextBuffer2 CloseChannel;

		/// <summary>The HTTP proxy the requests go through: GetRequestProxy reads it, SetRequestProxy replaces it.</summary>
		private ProxySettings2 proxy = new ProxySettings2();

		/// <summary>The cookies sent with the requests (GetRequestCookies), a list of Cookie.</summary>
		private System.Collections.ArrayList cookies = new System.Collections.ArrayList();

		/// <summary>The other request headers (GetHeaders), a list of XmlAttribute name and value pairs.</summary>
		private System.Collections.ArrayList headers = new System.Collections.ArrayList();

		/// <summary>The named values (TextAccumulator2) the wrappers list as parameters (GetParameters).</summary>
		private System.Collections.ArrayList parameters = new System.Collections.ArrayList();

		/// <summary>The key and value pairs (PropertyEntry) the wrappers read back (GetXPathEntries).</summary>
		private System.Collections.ArrayList entries = new System.Collections.ArrayList();

		/// <summary>The attachments sent with the request (GetAttachments).</summary>
		private System.Collections.ArrayList attachments = new System.Collections.ArrayList();

		public ISoapClientEngine(object owner, object context) : base(owner, context)
		{
			// The owner (HttpClientComponent and the like) takes the events of its requests.
			StateMachine = owner as IFileWriteSink;
		}

		// The SSL client certificate and the proxy, under the names the components' wrappers call.
		public CertificateRecord GetClientCertificate() { return GetSslClientCertificate(); }
		public void SetClientCertificate(CertificateRecord certificate) { SetSslClientCertificate(certificate); }
		public ProxySettings2 GetProxy() { return GetRequestProxy(); }
		public void SetProxy(ProxySettings2 value) { SetRequestProxy(value); }

		public ProxySettings2 GetRequestProxy()
		{
			return proxy;
		}

		public void SetRequestProxy(ProxySettings2 value)
		{
			proxy = value;
		}

		public System.Collections.ArrayList GetRequestCookies()
		{
			return cookies;
		}

		public System.Collections.ArrayList GetHeaders()
		{
			return headers;
		}

		public System.Collections.ArrayList GetParameters()
		{
			return parameters;
		}

		public System.Collections.ArrayList GetXPathEntries()
		{
			return entries;
		}

		public System.Collections.ArrayList GetRequestAttachments()
		{
			return attachments;
		}

		// The request properties, each read and set under the names the components call.
		private string accept = "";
		private string authorization = "";
		private int authScheme = 0;
		private string contentType = "";
		private int followRedirects = 0;
		private string from = "";
		private string httpMethod = "";
		private string otherHeaders = "";
		private string password = "";
		private string user = "";
		private byte[] postData = SessionBase.emptyBytes;
		private string pragma = "";
		private string referer = "";
		private string url = "";
		private long startByte = 0L;
		private string userAgent = "";
		private string httpVersion = "1.1";
		private string ifModifiedSince = "";
		private string range = "";
		private int transferredDataLimit = 65536;
		private bool transferredRequest = false;
		private StreamWrapper uploadStream;

		// What the last request sent and received.
		private string statusLine = "";
		private string transferredHeaders = "";
		private byte[] transferredData = SessionBase.emptyBytes;
		private string returnedContentType = "";
		private HttpWebRequest activeRequest;

		/// <summary>The headers of the last response, one TextAccumulator2 (name, value) each.</summary>
		protected internal ElementList ResponseHeaderList = new ElementList();

		/// <summary>The request header bytes the last request sent (the SentHeaders setting).</summary>
		protected internal byte[] SentHeaders = SessionBase.emptyBytes;

		/// <summary>The request body the last request sent (with SentHeaders, the FullRequest setting).</summary>
		protected internal byte[] SentBody = SessionBase.emptyBytes;

		/// <summary>The actions of RunRequestAction: 1 GET, 2 POST, 3 HEAD, 4 reset, 5 PUT, 6 DELETE.</summary>
		protected internal const int ActionGet = 1;
		protected internal const int ActionPost = 2;
		protected internal const int ActionHead = 3;
		protected internal const int ActionReset = 4;
		protected internal const int ActionPut = 5;
		protected internal const int ActionDelete = 6;

		/// <summary>The error a request raises when the server answers with an error status.</summary>
		protected internal const int ProtocolErrorCode = 151;

		public string GetRequestAccept() { return accept; }
		public void SetRequestAccept(string value) { accept = EncodingHelper.NullToEmptyString(value); }
		public string GetRequestAuthorization() { return authorization; }
		public void SetRequestAuthorization(string value) { authorization = EncodingHelper.NullToEmptyString(value); }
		public int GetRequestAuthScheme() { return authScheme; }
		public void SetRequestAuthScheme(int value) { authScheme = value; }
		public string Uo() { return contentType; }
		public void Qd(string value) { contentType = EncodingHelper.NullToEmptyString(value); }
		public int GetRedirectPolicy() { return followRedirects; }
		public void SetRedirectPolicy(int value) { followRedirects = value; }
		public string GetFrom() { return from; }
		public void SetFrom(string value) { from = EncodingHelper.NullToEmptyString(value); }
		public string GetHttpMethod() { return httpMethod; }
		public void SetHttpVerb(string value) { httpMethod = EncodingHelper.NullToEmptyString(value); }
		public string GetExtraHeaders() { return otherHeaders; }
		public void SetExtraHeaders(string value) { otherHeaders = EncodingHelper.NullToEmptyString(value); }
		public string GetRequestPassword() { return password; }
		public void SetRequestPassword(string value) { password = EncodingHelper.NullToEmptyString(value); }
		public string GetRequestUser() { return user; }
		public void SetRequestUser(string value) { user = EncodingHelper.NullToEmptyString(value); }
		public byte[] GetRequestPostData() { return postData; }
		public void SetRequestPostData(byte[] value) { postData = value ?? SessionBase.emptyBytes; }
		public string GetPragma() { return pragma; }
		public void SetPragma(string value) { pragma = EncodingHelper.NullToEmptyString(value); }
		public string GetRequestReferer() { return referer; }
		public void SetRequestReferer(string value) { referer = EncodingHelper.NullToEmptyString(value); }
		public string GetTargetUrl() { return url; }
		public void SetTargetUrl(string value) { url = EncodingHelper.NullToEmptyString(value); }
		public long GetStartOffset() { return startByte; }
		public void SetStartOffset(long value) { startByte = value; }

		/// <summary>Whether the response body goes on the end of the target file (a resumed download) rather than replacing it.</summary>
		private bool appendToTarget;
		public void SetAppendToTarget(bool value) { appendToTarget = value; }
		public int GetTimeoutSetting() { return GetTimeoutSeconds(); }
		public void SetTimeoutSetting(int value) { SetTimeout(value); }
		public string GetUserAgent() { return userAgent; }
		public void SetUserAgent(string value) { userAgent = EncodingHelper.NullToEmptyString(value); }
		public void SetHttpVersion(string value) { httpVersion = EncodingHelper.NullToEmptyString(value); }
		public string GetRequestIfModifiedSince() { return ifModifiedSince; }
		public void SetRequestIfModifiedSince(string value) { ifModifiedSince = EncodingHelper.NullToEmptyString(value); }
		public string GetRangeHeader() { return range; }
		public void SetRangeHeader(string value) { range = EncodingHelper.NullToEmptyString(value); }
		public void SetResponseKeepLimit(int value) { transferredDataLimit = value; }
		public bool GetTransferredRequest() { return transferredRequest; }
		public void ApplyFirewallSettings(FirewallSettings value) { SetFirewall(value); }

		/// <summary>The status line, the response headers and the body of the last response.</summary>
		public string GetStatusLine() { return statusLine; }
		public string GetResponseHeaderText() { return transferredHeaders; }
		public byte[] GetReceivedBytes() { return transferredData; }
		public string GetReturnedContentType() { return returnedContentType; }

		/// <summary>
		/// URL-encodes a value as UTF-8: letters, digits and "-_.~" stay, so does "/" in a path
		/// (query false) and "=" in a query (query true); every other byte becomes %XX.
		/// </summary>
		protected internal string UrlEncode(string value, bool query)
		{
			System.Text.StringBuilder encoded = new System.Text.StringBuilder();
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(EncodingHelper.NullToEmptyString(value)))
			{
				char c = (char)b;
				if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~'
					|| (c == '/' && !query) || (c == '=' && query))
				{
					encoded.Append(c);
				}
				else
				{
					encoded.Append('%').Append(((int)b).ToString("X2"));
				}
			}
			return encoded.ToString();
		}

		/// <summary>The status code of a status line ("HTTP/1.1 207 Multi-Status" gives "207").</summary>
		public string GetStatusCode(string line)
		{
			string[] parts = EncodingHelper.NullToEmptyString(line).Split(new char[] { ' ' }, 3);
			return parts.Length > 1 ? parts[1] : "";
		}

		// The streams a request sends from (SetUploadStream, SetRequestStream) and receives into (SetDownloadStream).
		public void SetUploadStream(StreamWrapper stream) { uploadStream = stream; }
		public void SetRequestStream(StreamWrapper stream) { uploadStream = stream; }
		public void SetDownloadStream(StreamWrapper stream) { SetOutputStream(stream); }

		// The requests, by verb.
		public virtual void DoGet(string value) { SetTargetUrl(value); RunRequestAction(ActionGet); }
		public virtual void DoPost(string value) { SetTargetUrl(value); RunRequestAction(ActionPost); }
		public virtual void DoPut(string value) { SetTargetUrl(value); RunRequestAction(ActionPut); }
		public void DoDelete(string value) { SetTargetUrl(value); RunRequestAction(ActionDelete); }
		public void DoHead(string value) { SetTargetUrl(value); RunRequestAction(ActionHead); }

		/// <summary>Resets every request property (the proxy, cookies and lists too) and clears the last response.</summary>
		public void ResetAll()
		{
			RunRequestAction(ActionReset);
			user = "";
			password = "";
			authorization = "";
			authScheme = 0;
			followRedirects = 0;
			startByte = 0L;
			fieldD = "";
			proxy = new ProxySettings2();
			cookies.Clear();
			headers.Clear();
			parameters.Clear();
			entries.Clear();
			attachments.Clear();
		}

		/// <summary>Clears the request headers and the body, and the last response.</summary>
		public void ResetRequest()
		{
			accept = "";
			contentType = "";
			from = "";
			httpMethod = "";
			otherHeaders = "";
			pragma = "";
			referer = "";
			ifModifiedSince = "";
			range = "";
			postData = SessionBase.emptyBytes;
			uploadStream = null;
			statusLine = "";
			transferredHeaders = "";
			transferredData = SessionBase.emptyBytes;
			returnedContentType = "";
		}

		/// <summary>Interrupts the request in progress, if any.</summary>
		public void Interrupt()
		{
			HttpWebRequest request = activeRequest;
			if (request != null)
			{
				request.Abort();
			}
		}

		/// <summary>Called as a transfer starts (direction 0 the request, 1 the response).</summary>
		public virtual void OnTransferStart(int direction)
		{
		}


		/// <summary>
		/// Runs one action: a request with the verb of the action (or the HTTPMethod set by SetHttpVerb),
		/// the headers and body set on this component. The response's status line, headers and
		/// body are kept (GetStatusLine, GetResponseHeaderText, GetReceivedBytes); the body goes to the output stream or the target file when
		/// one is set. An error status raises ProtocolErrorCode once the response is kept.
		/// </summary>
		public void RunRequestAction(int action)
		{
			if (action == 0)
			{
				Interrupt();
				return;
			}
			if (action == ActionReset)
			{
				ResetRequest();
				return;
			}
			string verb = httpMethod.Length > 0 ? httpMethod
				: action == ActionPost ? "POST" : action == ActionHead ? "HEAD" : action == ActionPut ? "PUT" : action == ActionDelete ? "DELETE" : "GET";
			if (url.Length == 0)
			{
				throw new ConnectionException(152, "No server specified in URL.");
			}
			byte[] body = ReadRequestBody(action);
			string requestUrl = url;
			// Redirects: 0 never followed, 1 always, 2 only to the same scheme; OnRedirect may
			// accept or refuse each one. A 303 (and a 301 or 302 of a POST) goes on as a GET.
			for (int redirects = 0; ; redirects++)
			{
				int status = SendRequest(verb, requestUrl, body, action);
				string location = GetResponseHeader("Location");
				if (status < 300 || status >= 400 || status == 304 || location.Length == 0 || redirects >= 20)
				{
					if (status >= 400 || (status >= 300 && status != 304))
					{
						throw new ConnectionException(ProtocolErrorCode, statusLine);
					}
					return;
				}
				Uri next = new Uri(new Uri(requestUrl), location);
				bool[] accept = new bool[] { followRedirects == 1 || (followRedirects == 2 && next.Scheme == new Uri(requestUrl).Scheme) };
				OnRedirect(next.ToString(), accept);
				if (!accept[0])
				{
					throw new ConnectionException(ProtocolErrorCode, statusLine);
				}
				requestUrl = next.ToString();
				if (status == 303 || ((status == 301 || status == 302) && verb == "POST"))
				{
					verb = "GET";
					body = null;
				}
			}
		}

		/// <summary>Sends one request and keeps its response; returns the status code.</summary>
		private int SendRequest(string verb, string requestUrl, byte[] body, int action)
		{
			HttpWebRequest request;
			try
			{
				request = (HttpWebRequest)WebRequest.Create(requestUrl);
			}
			catch (Exception ex)
			{
				throw new ConnectionException(152, "Invalid URL: " + ex.Message);
			}
			request.Method = verb;
			request.AllowAutoRedirect = false;
			request.KeepAlive = false;
			request.ProtocolVersion = httpVersion == "1.0" ? HttpVersion.Version10 : HttpVersion.Version11;
			if (GetTimeoutSeconds() > 0)
			{
				request.Timeout = GetTimeoutSeconds() * 1000;
				request.ReadWriteTimeout = request.Timeout;
			}
			ProxySettings2 proxySettings = GetRequestProxy();
			if (proxySettings != null && EncodingHelper.NullToEmptyString(proxySettings.GetServerUrl()).Length > 0)
			{
				WebProxy webProxy = new WebProxy(proxySettings.GetServerUrl(), proxySettings.GetPort());
				if (EncodingHelper.NullToEmptyString(proxySettings.GetUserName()).Length > 0)
				{
					webProxy.Credentials = new NetworkCredential(proxySettings.GetUserName(), proxySettings.GetPassword());
				}
				request.Proxy = webProxy;
			}
			else
			{
				request.Proxy = null;
			}
			if (acceptAnyServerCertificate)
			{
				request.ServerCertificateValidationCallback = delegate { return true; };
			}
			else
			{
				// The server's certificate goes to the session's check and its owner's (the sslcert
				// input), with the verdict of the chain check as the starting answer.
				request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
				{
					bool[] accept = { errors == System.Net.Security.SslPolicyErrors.None };
					OnReceive(certificate.GetRawCertData(), certificate.Subject, certificate.Issuer, errors.ToString(), accept);
					return accept[0];
				};
			}
			ApplyRequestHeaders(request);
			statusLine = "";
			transferredHeaders = "";
			transferredData = SessionBase.emptyBytes;
			returnedContentType = "";
			HttpWebResponse response = null;
			activeRequest = request;
			try
			{
				bool sendsBody = body != null && (body.Length > 0 || action == ActionPost || action == ActionPut) && verb != "GET" && verb != "HEAD";
				if (sendsBody)
				{
					request.ContentLength = body.Length;
				}
				SentHeaders = EncodingHelper.EncodeDefault(verb + " " + request.RequestUri.PathAndQuery + " HTTP/" + httpVersion + "\r\n" + request.Headers.ToString());
				SentBody = sendsBody ? body : SessionBase.emptyBytes;
				OnTransferStart(0);
				try
				{
					if (sendsBody)
					{
						using (Stream requestStream = request.GetRequestStream())
						{
							requestStream.Write(body, 0, body.Length);
						}
					}
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException ex)
				{
					response = ex.Response as HttpWebResponse;
					if (response == null)
					{
						throw new ConnectionException(ProtocolErrorCode, ex.Message);
					}
				}
				catch (Exception ex) when (!(ex is ConnectionException))
				{
					throw new ConnectionException(ProtocolErrorCode, ex.Message);
				}
				OnFinished(0);
				OnTransferStart(1);
				OnStatus("HTTP/" + response.ProtocolVersion, (int)response.StatusCode, response.StatusDescription);
				ReadResponse(response, verb);
				OnFinished(1);
				return (int)response.StatusCode;
			}
			finally
			{
				activeRequest = null;
				if (response != null)
				{
					response.Close();
				}
			}
		}

		/// <summary>The value of a header of the last response, or "".</summary>
		public string GetResponseHeader(string name)
		{
			foreach (string line in transferredHeaders.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = line.IndexOf(':');
				if (colon > 0 && string.Equals(line.Substring(0, colon), name, StringComparison.OrdinalIgnoreCase))
				{
					return line.Substring(colon + 1).Trim();
				}
			}
			return "";
		}

		// The events a request raises: each response header, each cookie the server sets, each
		// block of the response body, each redirect (which the handler may refuse) and each status line.
		public virtual void OnHeader(string field, string value)
		{
		}

		public virtual void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure)
		{
			if (StateMachine != null) StateMachine.OnDetails(name, value, expires, domain, path, secure);
		}

		public virtual void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (StateMachine != null) StateMachine.WriteBlock(direction, bytesTransferred, percentDone, text);
		}

		public virtual void OnRedirect(string location, bool[] accept)
		{
			if (StateMachine != null) StateMachine.OnFlags(location, accept);
		}

		/// <summary>Raised as the status line of a response comes in.</summary>
		public virtual void OnStatus(string httpVersion, int statusCode, string description)
		{
			// The owner takes the version without its "HTTP/" (its status line adds it).
			if (StateMachine != null) StateMachine.OnFile(httpVersion.StartsWith("HTTP/") ? httpVersion.Substring(5) : httpVersion, statusCode, description);
		}

		/// <summary>
		/// The head of a request with the verb to the URL as it would be sent (request line, Host,
		/// the Content-Length set among the other headers, then the headers), for a request written
		/// to a file rather than sent: BuildRequestHead as text, BuildRequestHeadBytes as bytes.
		/// </summary>
		public string BuildRequestHead(string verb)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = verb;
			ApplyRequestHeaders(request);
			string length = "";
			foreach (string line in otherHeaders.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = line.Trim() + "\r\n";
			}
			return verb + " " + request.RequestUri.PathAndQuery + " HTTP/" + httpVersion + "\r\nHost: " + request.RequestUri.Authority + "\r\n" + length + request.Headers.ToString();
		}

		public byte[] BuildRequestHeadBytes(string verb)
		{
			return EncodingHelper.EncodeDefault(BuildRequestHead(verb));
		}

		private void ApplyRequestHeaders(HttpWebRequest request)
		{
			if (accept.Length > 0) request.Accept = accept;
			if (contentType.Length > 0) request.ContentType = contentType;
			if (referer.Length > 0) request.Referer = referer;
			if (userAgent.Length > 0) request.UserAgent = userAgent;
			if (from.Length > 0) request.Headers["From"] = from;
			if (pragma.Length > 0) request.Headers["Pragma"] = pragma;
			if (ifModifiedSince.Length > 0) request.IfModifiedSince = DateTime.Parse(ifModifiedSince, System.Globalization.CultureInfo.InvariantCulture);
			if (range.Length > 0) request.Headers["Range"] = range;
			else if (startByte > 0) request.AddRange(startByte);
			if (authorization.Length > 0)
			{
				request.Headers["Authorization"] = authorization;
			}
			else if (user.Length > 0)
			{
				// 0 basic; the other schemes the framework answers from the credentials.
				if (authScheme == 0)
				{
					request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(user + ":" + password));
				}
				else if (authScheme != 3)
				{
					request.Credentials = new NetworkCredential(user, password);
				}
			}
			if (cookies.Count > 0)
			{
				System.Text.StringBuilder cookieHeader = new System.Text.StringBuilder();
				foreach (object item in cookies)
				{
					Cookie cookie = item as Cookie;
					if (cookie == null) continue;
					if (cookieHeader.Length > 0) cookieHeader.Append("; ");
					cookieHeader.Append(cookie.GetName()).Append('=').Append(cookie.GetValue());
				}
				request.Headers["Cookie"] = cookieHeader.ToString();
			}
			TextBuffer3 authHeaders = new TextBuffer3();
			WriteAuthHeaders(authHeaders);
			System.Text.StringBuilder extraHeaders = new System.Text.StringBuilder(otherHeaders).Append("\r\n").Append(authHeaders.ToText());
			foreach (object item in headers)
			{
				XmlAttribute header = item as XmlAttribute;
				if (header != null && EncodingHelper.NullToEmptyString(header.GetName()).Length > 0)
				{
					extraHeaders.Append("\r\n").Append(header.GetName()).Append(": ").Append(header.GetValue());
				}
			}
			foreach (string line in extraHeaders.ToString().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = line.IndexOf(':');
				if (colon <= 0) continue;
				string name = line.Substring(0, colon).Trim();
				string value = line.Substring(colon + 1).Trim();
				if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = value;
				else if (string.Equals(name, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
				else if (string.Equals(name, "Accept", StringComparison.OrdinalIgnoreCase)) request.Accept = value;
				else if (string.Equals(name, "User-Agent", StringComparison.OrdinalIgnoreCase)) request.UserAgent = value;
				else if (string.Equals(name, "Referer", StringComparison.OrdinalIgnoreCase)) request.Referer = value;
				else if (string.Equals(name, "Host", StringComparison.OrdinalIgnoreCase)) request.Host = value;
				else if (string.Equals(name, "Connection", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Expect", StringComparison.OrdinalIgnoreCase)) continue;
				else if (string.Equals(name, "Date", StringComparison.OrdinalIgnoreCase)) request.Date = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
				else request.Headers[name] = value;
			}
		}

		/// <summary>Writes the signed or computed header lines ("Name: value" and a line break each) that a component adds to each request.</summary>
		protected internal virtual void WriteAuthHeaders(TextBuffer3 output)
		{
		}

		/// <summary>The body: the post data, else the upload stream, else the local file.</summary>
		private byte[] ReadRequestBody(int action)
		{
			if (action != ActionPost && action != ActionPut && httpMethod.Length == 0)
			{
				return null;
			}
			if (postData.Length > 0)
			{
				return postData;
			}
			if (uploadStream != null)
			{
				MemoryStream buffer = new MemoryStream();
				((Stream)uploadStream).CopyTo(buffer);
				return buffer.ToArray();
			}
			if (LocalStream != null)
			{
				MemoryStream buffer = new MemoryStream();
				((Stream)LocalStream).CopyTo(buffer);
				return buffer.ToArray();
			}
			if (LocalFilePath.Length > 0)
			{
				return File.ReadAllBytes(LocalFilePath);
			}
			return postData;
		}

		private void ReadResponse(HttpWebResponse response, string verb)
		{
			statusLine = "HTTP/" + response.ProtocolVersion + " " + (int)response.StatusCode + " " + response.StatusDescription;
			System.Text.StringBuilder headerText = new System.Text.StringBuilder();
			ResponseHeaderList.Clear();
			foreach (string name in response.Headers.AllKeys)
			{
				headerText.Append(name).Append(": ").Append(response.Headers[name]).Append("\r\n");
				ResponseHeaderList.Add(new TextAccumulator2(name, response.Headers[name]));
				OnHeader(name, response.Headers[name]);
			}
			foreach (System.Net.Cookie cookie in ReadCookies(response))
			{
				OnSetCookie(cookie.Name, cookie.Value, cookie.Expires == DateTime.MinValue ? "" : cookie.Expires.ToUniversalTime().ToString("R"), cookie.Domain, cookie.Path, cookie.Secure);
			}
			transferredHeaders = headerText.ToString();
			returnedContentType = EncodingHelper.NullToEmptyString(response.ContentType);
			if (verb == "HEAD")
			{
				return;
			}
			Stream output = null;
			bool closeOutput = false;
			int status = (int)response.StatusCode;
			if (status < 300)
			{
				if (OutputStream != null)
				{
					output = OutputStream;
				}
				else if (TargetFilePath.Length > 0)
				{
					output = new FileStream(TargetFilePath, startByte > 0 || appendToTarget ? FileMode.Append : FileMode.Create, FileAccess.Write);
					closeOutput = true;
				}
			}
			MemoryStream kept = new MemoryStream();
			long transferred = 0;
			try
			{
				using (Stream responseStream = response.GetResponseStream())
				{
					byte[] block = new byte[8192];
					int count;
					while ((count = responseStream.Read(block, 0, block.Length)) > 0)
					{
						if (output != null)
						{
							output.Write(block, 0, count);
						}
						if (output == null || transferredDataLimit < 0 || kept.Length < transferredDataLimit)
						{
							kept.Write(block, 0, count);
						}
						BytesReceived += count;
						byte[] received = new byte[count];
						Array.Copy(block, received, count);
						OnDataBlock(1, BytesReceived, received);
						transferred += count;
						OnTransfer(1, transferred, response.ContentLength > 0 ? (int)(transferred * 100 / response.ContentLength) : -1, received);
					}
				}
			}
			finally
			{
				if (closeOutput)
				{
					output.Close();
				}
			}
			transferredData = kept.ToArray();
		}

		// The other settings the components' wrappers read and set; the engine keeps them for them.
		private bool acceptAnyServerCertificate;
		private bool useSsl;
		private int bufferSize = 16384;
		private string localAddress = "";
		private string remoteAddress = "";
		private string sslCipher = "";
		private string statusHint = "";
		private string fieldD = "";
		private string encoding = "";
		private string charset = "";
		private string origin = "";
		private string userAgentName = "";
		private int valueFormat;
		private string sessionState = "";
		private System.Collections.Hashtable namedValues = new System.Collections.Hashtable();
		private System.Collections.Hashtable flags = new System.Collections.Hashtable();

		/// <summary>The certificate store a component signs its tokens with (OAuth's JWTCertStore).</summary>
		protected internal string v = "";

		/// <summary>
		/// Connected: each request opens and closes its own connection (IsSessionConnected, the socket's state, is
		/// ProxyClient's), so setting it false interrupts the request in progress and true does
		/// nothing until the next request.
		/// </summary>
		public void SetRequestConnected(bool value)
		{
			if (!value)
			{
				Interrupt();
			}
		}
		public bool GetSslEnabled() { return useSsl; }
		public void SetSslEnabled(bool value) { useSsl = value; }
		/// <summary>Idle: no request is in progress.</summary>
		public bool IsRequestIdle() { return activeRequest == null; }

		/// <summary>Accepts any server certificate on an SSL request (else the platform's checks apply).</summary>
		public void SetAcceptAnyServerCertificate(bool value) { acceptAnyServerCertificate = value; }
		public int GetRequestBufferSize() { return bufferSize; }
		public void SetRequestBufferSize(int value) { bufferSize = value; }
		public string GetLocalAddress() { return localAddress; }
		public void SetLocalAddress(string value) { localAddress = EncodingHelper.NullToEmptyString(value); }
		public string GetPeerAddress() { return remoteAddress; }
		public void SetRemoteAddress(string value) { remoteAddress = EncodingHelper.NullToEmptyString(value); }
		public string Ua() { return statusHint; }
		public void yz(string value) { statusHint = EncodingHelper.NullToEmptyString(value); }
		public string L() { return sslCipher; }
		public string U() { return sslCipher; }
		public void y(string value) { sslCipher = EncodingHelper.NullToEmptyString(value); }
		public string D() { return fieldD; }
		public void n(string value) { fieldD = EncodingHelper.NullToEmptyString(value); }
		public bool D(string name) { return namedValues.ContainsKey(name); }
		public void q(string value) { fieldD = EncodingHelper.NullToEmptyString(value); }
		public string Vq() { return encoding; }
		public void I(string value) { encoding = EncodingHelper.NullToEmptyString(value); }
		public string c() { return charset; }
		public void E(string value) { charset = EncodingHelper.NullToEmptyString(value); }
		public string VW() { return origin; }
		public void WG(string value) { origin = EncodingHelper.NullToEmptyString(value); }
		public string VI() { return userAgentName; }
		public void WW(string value) { userAgentName = EncodingHelper.NullToEmptyString(value); }
		public int VN() { return valueFormat; }
		public void WJ(int value) { valueFormat = value; }
		/// <summary>The UserAgent setting (the User-Agent header the requests send), then those of the session.</summary>
		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			if (option.Is("UserAgent"))
			{
				if (option.IsValueRequest())
				{
					return userAgent;
				}
				SetUserAgent(option.AsString());
				return "";
			}
			return base.ApplyConfigProperty(option);
		}

		public string GetXPath() { return sessionState; }

		/// <summary>Sets the XPath; with a response at hand, GetXPathEntries then lists the children of its element.</summary>
		public void SetXPath(string value)
		{
			sessionState = EncodingHelper.NullToEmptyString(value);
			entries.Clear();
			if (transferredData.Length > 0)
			{
				foreach (System.Xml.XmlNode child in XNode().ChildNodes)
				{
					if (child.NodeType == System.Xml.XmlNodeType.Element)
					{
						entries.Add(new PropertyEntry(child.LocalName, child.NamespaceURI, child.Prefix, child.InnerText));
					}
				}
			}
		}

		// The response read as a SOAP response: the fault's actor (GetFaultActor), code (GetFaultCode) and string (GetFaultString),
		// the return value (GetReturnValue), and the element at the XPath set by SetXPath ("/" the root element, steps
		// by name or local name, "name[2]" the second of them, "*" any, ".." the parent): its count
		// of child elements (GetXChildCount), name (GetXElementName), namespace (GetXNamespace), parent's name (GetXParentName), subtree (GetXSubtree) and
		// text (GetXText).
		public string GetFaultActor() { return FaultPart("faultactor"); }
		public string GetFaultCode() { return FaultPart("faultcode"); }
		public string GetFaultString() { return FaultPart("faultstring"); }
		public int GetXChildCount() { return XNode().SelectNodes("*").Count; }
		public string GetXElementName() { return XNode().Name; }
		public string GetXNamespace() { return XNode().NamespaceURI; }
		public string GetXParentName() { System.Xml.XmlNode parent = XNode().ParentNode; return parent is System.Xml.XmlElement ? parent.Name : ""; }
		public string GetXSubtree() { return XNode().OuterXml; }
		public string GetXText() { return XNode().InnerText; }

		public string GetReturnValue()
		{
			System.Xml.XmlNode result = ResponseElement();
			result = result == null ? null : result.SelectSingleNode("*");
			return result == null ? "" : result.InnerText;
		}

		/// <summary>The method's response element, the first in the response's Body.</summary>
		private System.Xml.XmlNode ResponseElement()
		{
			foreach (System.Xml.XmlNode body in ResponseDocument().GetElementsByTagName("*"))
			{
				if (body.LocalName == "Body")
				{
					return body.SelectSingleNode("*");
				}
			}
			return null;
		}

		// The SOAP request, as the SOAP components' wrappers (ConnectionProxy4) and RfcConnection2
		// call it: BuildPacket builds the packet (the method D in the namespace c, with the parameters GetParameters,
		// name and value each), SendPacket sends it (with SOAPAction L, to the URL GetTargetUrl), EvaluatePacket evaluates the
		// response, where a fault raises error 173 with its code and string (GetFaultCode, GetFaultString).
		private byte[] soapPacket = SessionBase.emptyBytes;

		public void BuildPacket()
		{
			System.Text.StringBuilder packet = new System.Text.StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><m:");
			packet.Append(D()).Append(" xmlns:m=\"").Append(System.Security.SecurityElement.Escape(c())).Append("\">");
			foreach (TextAccumulator2 parameter in parameters)
			{
				packet.Append('<').Append(parameter.GetFrameworkLabel()).Append('>').Append(System.Security.SecurityElement.Escape(parameter.GetBuffer()));
				packet.Append("</").Append(parameter.GetFrameworkLabel()).Append('>');
			}
			packet.Append("</m:").Append(D()).Append("></soap:Body></soap:Envelope>");
			soapPacket = System.Text.Encoding.UTF8.GetBytes(packet.ToString());
		}

		public void SendPacket()
		{
			string headers = GetExtraHeaders();
			string action = "SOAPAction: \"" + L() + "\"";
			SetRequestPostData(soapPacket);
			Qd("text/xml; charset=\"utf-8\"");
			SetExtraHeaders(headers.Length > 0 ? headers + "\r\n" + action : action);
			try
			{
				RunRequestAction(ActionPost);
			}
			catch (ConnectionException)
			{
				// A fault comes with an error status; EvaluatePacket reports it.
				if (!HasFault())
				{
					throw;
				}
			}
			finally
			{
				SetExtraHeaders(headers);
			}
		}

		public void EvaluatePacket()
		{
			if (HasFault())
			{
				throw new ConnectionException(173, GetFaultCode() + ": " + GetFaultString());
			}
		}

		private bool HasFault()
		{
			try
			{
				return GetFaultCode().Length > 0;
			}
			catch (ConnectionException)
			{
				return false;
			}
		}

		private string FaultPart(string name)
		{
			foreach (System.Xml.XmlNode fault in ResponseDocument().GetElementsByTagName("*"))
			{
				if (fault.LocalName == "Fault")
				{
					foreach (System.Xml.XmlNode part in fault.ChildNodes)
					{
						if (string.Equals(part.LocalName, name, StringComparison.OrdinalIgnoreCase))
						{
							return part.InnerText;
						}
					}
				}
			}
			return "";
		}

		private System.Xml.XmlDocument ResponseDocument()
		{
			System.Xml.XmlDocument document = new System.Xml.XmlDocument();
			try
			{
				document.Load(new MemoryStream(transferredData));
			}
			catch (System.Xml.XmlException ex)
			{
				throw new ConnectionException(ProtocolErrorCode, "The response is not XML: " + ex.Message);
			}
			return document;
		}

		private System.Xml.XmlNode XNode()
		{
			System.Xml.XmlNode document = ResponseDocument();
			System.Xml.XmlNode node = document;
			foreach (string step in sessionState.Split('/'))
			{
				if (step.Length == 0 || step == ".")
				{
					continue;
				}
				if (step == "..")
				{
					node = node.ParentNode ?? node;
					continue;
				}
				string name = step;
				int index = 1;
				int open = step.IndexOf('[');
				if (open >= 0 && step.EndsWith("]"))
				{
					name = step.Substring(0, open);
					index = int.Parse(step.Substring(open + 1, step.Length - open - 2));
				}
				System.Xml.XmlNode found = null;
				foreach (System.Xml.XmlNode child in node.ChildNodes)
				{
					if (child.NodeType == System.Xml.XmlNodeType.Element && (name.Length == 0 || name == "*" || child.Name == name || child.LocalName == name) && --index == 0)
					{
						found = child;
						break;
					}
				}
				if (found == null)
				{
					throw new ConnectionException(ProtocolErrorCode, "XPath not found: " + sessionState);
				}
				node = found;
			}
			return node == document ? ((System.Xml.XmlDocument)document).DocumentElement : node;
		}

		/// <summary>The named values (b, h) and flags (F) the wrappers set and read back by name.</summary>
		public string b(string name) { return (string)namedValues[name]; }
		public void b(string name, string value) { namedValues[name] = value; }
		public void h(string name, string value) { namedValues[name] = value; }
		public object F(string name) { return flags[name]; }
		public void F(string name, string value) { flags[name] = value; }

		/// <summary>The cookies of the response's Set-Cookie headers.</summary>
		private static System.Net.CookieCollection ReadCookies(HttpWebResponse response)
		{
			System.Net.CookieContainer container = new System.Net.CookieContainer();
			string header = response.Headers["Set-Cookie"];
			if (!string.IsNullOrEmpty(header))
			{
				try
				{
					container.SetCookies(response.ResponseUri, header);
				}
				catch (CookieException)
				{
				}
			}
			return container.GetCookies(response.ResponseUri);
		}

		// The names some components call these members by.
		public void SetPostData(byte[] value) { SetRequestPostData(value); }
		public byte[] GetPostData() { return GetRequestPostData(); }
		public void SetContentType(string value) { Qd(value); }
		public string GetContentType() { return Uo(); }
		public void SetOtherHeaders(string value) { SetExtraHeaders(value); }
		public void SetAuthorization(string value) { SetRequestAuthorization(value); }
		public void SetStartByte(long value) { SetStartOffset(value); }
		public void SetFollowRedirects(int value) { SetRedirectPolicy(value); }
		public int GetFollowRedirects() { return GetRedirectPolicy(); }
		public void SetUrl(string value) { SetTargetUrl(value); }
		public void Post(string value) { DoPost(value); }
		public void PostUrl(string value) { DoPost(value); }
		public void GetUrl(string value) { DoGet(value); }
		public string GetUrl() { return GetTargetUrl(); }
		public byte[] GetReceivedData() { return GetReceivedBytes(); }
		public string GetResponseContentType() { return GetReturnedContentType(); }
		public string GetResponseStatus() { return GetStatusLine(); }
		public string GetResponseHeaders() { return GetResponseHeaderText(); }
		public void Reset() { ResetAll(); }
		// I resets and q interrupts, as RfcConnection2 and ConnectionProxy4 call them.
		public void I() { ResetAll(); }
		public void q() { Interrupt(); }
		public int GetRedirectMode() { return GetRedirectPolicy(); }
		public void SetRedirectMode(int value) { SetRedirectPolicy(value); }
		public bool GetFlag() { return IsSessionConnected(); }
		public void SetFlag(bool value) { SetRequestConnected(value); }
		public bool IsIdle() { return IsRequestIdle(); }
		public string GetStatusText() { return GetStatusLine(); }
		public int GetTimeout() { return GetTimeoutSetting(); }
		public void DoEvents() { ProcessEvents(); }
		public void ResetHeaders() { ResetRequest(); }
		public string GetRange() { return GetRangeHeader(); }
		public void SetRange(string value) { SetRangeHeader(value); }
		public System.Collections.ArrayList GetEntries() { return GetParameters(); }
		public byte[] GetResponseBody() { return GetReceivedBytes(); }
		public bool IsTransferredRequest() { return GetTransferredRequest(); }
		public void DoRequest(int action) { RunRequestAction(action); }
		protected internal byte[] sentHeaderBytes { get { return SentHeaders; } }

		/// <summary>The host of the URL (SetTargetUrl), or "" when it is not a valid absolute URL.</summary>
		public string GetHost()
		{
			Uri parsed;
			return Uri.TryCreate(url, UriKind.Absolute, out parsed) ? parsed.Host : "";
		}

		/// <summary>The path and query of the URL (SetTargetUrl), or "" when it is not a valid absolute URL.</summary>
		public string GetPath()
		{
			Uri parsed;
			return Uri.TryCreate(url, UriKind.Absolute, out parsed) ? parsed.PathAndQuery : "";
		}

		/// <summary>
		/// Processes the events that wait (DoEvents): a request raises its events as it runs, so
		/// none are left waiting when it returns.
		/// </summary>
		public void ProcessEvents()
		{
		}
		public virtual void Cancel() { Interrupt(); }
	}
}
