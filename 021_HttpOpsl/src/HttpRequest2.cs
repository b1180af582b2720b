/*
 * Sends HTTP requests through a connection object of type NumberParser, configured from the
 * attributes of an RSBItem, and collects the status, headers, cookies and body that come back. The
 * constructor either creates a connection or takes one from a static pool keyed by connection name
 * and key, then applies settings through the Apply* helpers. Callers add form fields, files and
 * headers, then call GetText, PostForText, PutForText or UploadForText; these run Send, which
 * builds the body, dispatches, logs and turns failures into exceptions through ThrowError. The
 * nested event sink gets the connection's callbacks and writes status and cookies back into its
 * owner. When a test file is configured, Send instead replays a recorded exchange and checks the
 * request against it, and a generate-test-file setting appends each live exchange to such a file.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Collections.Generic;
using MelmeTro;
namespace HttpOpsl
{
	/// <summary>
	/// One instance describes one request, but its connection may be shared with other instances
	/// through the static pool. Many per-request values live in the state object rather than in
	/// plain fields, and the event sink, Send and the test-file replay all read and write those
	/// same values.
	/// </summary>
	public class HttpRequest2
	{
		/// <summary>
		/// Gets the connection's callbacks. Each handler first forwards the event to state.Listener
		/// when one is set, and only then updates its owner, so a listener sees the event before
		/// the owner's status or cookies change. Most handlers end by calling AfterEvent, which has
		/// an empty body.
		/// </summary>
		internal sealed class HttpEventSink : IHttpEvents, IHttpCallbacks
		{
			/// <summary>
			/// Back reference set once in the constructor; the handlers write the owner's private
			/// fields directly, which the nesting allows.
			/// </summary>
			private HttpRequest2 owner;
			public HttpEventSink(HttpRequest2 owner)
			{
				this.owner = owner;
			}
			/// <summary>
			/// Overwrites the owner's status code and text on every call, so the last status event
			/// before the response ends is what GetStatusLine and ThrowError see.
			/// </summary>
			public void OnStatusReceived(int code, string text)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnStatusReceived(code, text);
				}
				this.owner.statusCode = code;
				this.owner.state.StatusText = text;
				this.AfterEvent();
			}
			public void OnProgress(string name, int value, string text)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnProgress(name, value, text);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// IsClosed returns state.UsesPooledConnection, so ReleaseConnection runs here only for
			/// a request that is not using a pooled connection. Unlike the other handlers, this one
			/// does not call AfterEvent.
			/// </summary>
			public void OnResponseEnd(int code, string text)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnResponseEnd(code, text);
				}
				if (!this.owner.IsClosed())
				{
					this.owner.ReleaseConnection();
				}
			}
			public void OnChunk(int direction)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnChunk(direction);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// The listener is always told, but the owner's status code and text change only while
			/// OAuthValidator.IsStatusLocked returns false.
			/// </summary>
			public void OnStatusChanged(int code, string text)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnStatusChanged(code, text);
				}
				if (!OAuthValidator.IsStatusLocked())
				{
					this.owner.statusCode = code;
					this.owner.state.StatusText = text;
				}
				this.AfterEvent();
			}
			public void OnMessage(string name, string value)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnMessage(name, value);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// handled is a one-element array used as an out flag that the listener may set. When
			/// the connection reports the open state, the flag is forced to true and the response
			/// header and cookie tables are passed to DsaKeyFactory.ClearTable.
			/// </summary>
			public void OnAuthRequired(string scheme, bool[] handled)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnAuthRequired(scheme, handled);
				}
				if (this.owner.IsConnectionOpen())
				{
					handled[0] = true;
					DsaKeyFactory.ClearTable<Hashtable>(this.owner.responseHeaders, 'Ő', 360);
					DsaKeyFactory.ClearTable<Hashtable>(this.owner.cookies, 'Ř', 352);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// Builds one cookie string from the value plus its non-empty attributes, in the order
			/// expires, domain, path, secure. For example value "abc" with path "/" and secure true
			/// gives "abc; path=/; secure"; null or empty attributes add nothing.
			/// </summary>
			public void OnCookieSet(string name, string value, string expires, string domain, string path, bool secure)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnCookieSet(name, value, expires, domain, path, secure);
				}
				string cookie = value;
				if (!OAuthValidator.IsNullOrEmpty(expires))
				{
					cookie = NamespaceScopes.JoinStrings<string, string, string>(cookie, "; expires=", expires, 348, 266);
				}
				if (!OAuthValidator.IsNullOrEmpty(domain))
				{
					cookie = NamespaceScopes.JoinStrings<string, string, string>(cookie, "; domain=", domain, 283, 333);
				}
				if (!OAuthValidator.IsNullOrEmpty(path))
				{
					cookie = NamespaceScopes.JoinStrings<string, string, string>(cookie, "; path=", path, 697, 751);
				}
				if (secure)
				{
					cookie = FeedbackTransformBase.JoinParts<string, string>(cookie, "; secure", 'ϧ', 1016);
				}
				// A second cookie with a name already present turns the single string into an
				// ObjectList holding both values, and later ones are added to that list, so a
				// cookie table entry can be a string or a list.
				if (HttpOpsException.HasKey<object, Hashtable>(this.owner.cookies, name, 596, 'ɝ'))
				{
					if (this.owner.cookies.Get(name) is ObjectList)
					{
						SequencePipeline.AddUnique<object, ArrayList>((ObjectList)this.owner.cookies.Get(name), cookie, 947, 'ΐ');
					}
					else
					{
						// The old string is copied into the new list before the entry is removed,
						// so the first value is kept.
						ObjectList values = new ObjectList();
						SequencePipeline.AddUnique<object, ArrayList>(values, (string)this.owner.cookies.Get(name), 1020, 'ϟ');
						SequencePipeline.AddUnique<object, ArrayList>(values, cookie, 693, 'ʖ');
						this.owner.cookies.Remove(name);
						this.owner.cookies.Set(name, values);
					}
				}
				else
				{
					// The first cookie under a name is stored as a plain string.
					this.owner.cookies.Set(name, cookie);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// Stores the protocol version, code and text that GetStatusLine later joins into a
			/// status line.
			/// </summary>
			public void OnRequestLine(string version, int code, string text)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnRequestLine(version, code, text);
				}
				this.owner.state.HttpVersion = version;
				this.owner.statusCode = code;
				this.owner.state.StatusText = text;
				this.AfterEvent();
			}
			public void OnRetry(int attempt)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnRetry(attempt);
				}
				this.AfterEvent();
			}
			public void OnData(int direction, long length, int percent, byte[] data)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnData(direction, length, percent, data);
				}
				this.AfterEvent();
			}
			public void OnWarning(string message)
			{
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnWarning(message);
				}
				this.AfterEvent();
			}
			/// <summary>
			/// accept is a one-element array used as an in/out flag. DsaContext.VerifyCertificate
			/// gets the configured sslcert value, the log file, the presented certificate and the
			/// current flag, and its result replaces accept[0]. If it throws, the exception is
			/// swallowed and the flag keeps its incoming value. The listener runs afterwards and
			/// may change the flag again.
			/// </summary>
			public void OnSecureData(byte[] certificate, string subject, string issuer, string status, bool[] accept)
			{
				try
				{
					accept[0] = DsaContext.VerifyCertificate(this.owner.state.SslCert, this.owner.logFile, certificate, accept[0]);
				}
				catch (System.Exception)
				{
				}
				if (this.owner.state.Listener != null)
				{
					this.owner.state.Listener.OnSecureData(certificate, subject, issuer, status, accept);
				}
				// The certificate, issuer and subject are kept even when the certificate was
				// rejected; GetResponseMediaType and GetResponseId return the issuer and subject
				// captured here.
				this.owner.state.ServerCertificate = certificate;
				this.owner.serverCertIssuer = issuer;
				this.owner.serverCertSubject = subject;
				this.AfterEvent();
			}
			private void AfterEvent()
			{
			}
			public void OnEmpty(int code, string name, string value)
			{
			}
		}
		/// <summary>
		/// Pairs a connection in the static pool with the time it was last handed out. Touch runs
		/// on creation and again each time the constructor of HttpRequest2 reuses the entry.
		/// </summary>
		internal sealed class PooledConnection
		{
			public NumberParser Connection;
			private long idleLimit = 20L;
			private CryptoKeyHandle.TimeHolder lastUsed = new CryptoKeyHandle.TimeHolder();
			public PooledConnection(NumberParser connection)
			{
				this.Connection = connection;
				this.Touch();
			}
			/// <summary>
			/// Stores the current time from BlowfishTransform.GetTimestamp in lastUsed.
			/// </summary>
			public void Touch()
			{
				System.DateTime now = BlowfishTransform.GetTimestamp(869, 865);
				this.lastUsed.Time = now;
			}
		}
		/// <summary>
		/// Index of the recorded exchange the next replay will use, shared by all instances.
		/// ValidateAgainstTestFile moves it forward along the NextData chain and sets it back to
		/// zero at the end of the chain or on any failure.
		/// </summary>
		private static int testSequence;
		/// <summary>
		/// Test file path seen last by ApplyLogging; when a different file is configured the replay
		/// sequence starts over at the first record.
		/// </summary>
		private static string lastTestFile;
		/// <summary>
		/// Connections shared by all instances, keyed by "name:key". The constructor reads and
		/// fills it only while holding a lock on the table.
		/// </summary>
		private static TypedTable<string, HttpRequest2.PooledConnection> connectionPool;
		/// <summary>
		/// The connection every request goes through. When pooled, the same object is shared with
		/// other instances that use the same key, which is why Send locks it.
		/// </summary>
		private NumberParser http;
		private HttpRequest2.HttpEventSink eventSink;
		/// <summary>
		/// The pool key this instance uses, or null when it is not pooled or after
		/// ReleaseConnection.
		/// </summary>
		private string connectionId;
		private HttpRequest2.PooledConnection pooledConnection;
		private string charset;
		private string postText;
		private byte[] postBytes;
		/// <summary>
		/// Selects how Send builds a POST: "querystring" moves the form fields into the URL and
		/// sends a GET, "multipartformdata" builds a multipart body, and any other value, including
		/// the default "URL", sends the body or the URL-encoded form fields.
		/// </summary>
		private string bodyMode;
		private string responseText;
		private byte[] spareBytes;
		private PropertyTable requestHeaders;
		/// <summary>
		/// Passed to the connection's SetRange for GET requests only; an empty string by default.
		/// </summary>
		private string range;
		private string logFile;
		/// <summary>
		/// Parsed from the verbosity attribute, default 1. ToLogLevel maps it to the connection's
		/// log level, and Send writes request and response bodies to the log only when it is at
		/// least 1.
		/// </summary>
		private int verbosity;
		/// <summary>
		/// Parameter names handed to OAuthValidator.MaskSensitiveParams when URLs, headers and
		/// bodies are written to the log. ApplyLogging always leaves it non-null.
		/// </summary>
		private ListWrapper<string> sensitiveParams;
		/// <summary>
		/// When true, the request body is replaced by a notice in the log and left out of a
		/// generated test file.
		/// </summary>
		private bool hideRequest;
		private string logConnectionId;
		private string testFile;
		/// <summary>
		/// Written by the event sink during a live request and by the replay from its StatusCode
		/// setting; ThrowError chooses an exception type from it.
		/// </summary>
		private int statusCode;
		/// <summary>
		/// Maps each cookie name to a string or an ObjectList of strings; Send starts each request
		/// with a new empty table.
		/// </summary>
		private PropertyTable cookies;
		/// <summary>
		/// Filled lazily from the raw response headers by ParseResponseHeaders, or from the
		/// recorded headers during replay, with names passed through NodeContext.NormalizeCase.
		/// Send starts each request with a new empty table.
		/// </summary>
		private PropertyTable responseHeaders;
		private string serverCertIssuer;
		private string serverCertSubject;
		/// <summary>
		/// Given to RecordWrapper.Build when an error message is built; null unless
		/// errormessagepath attributes were given.
		/// </summary>
		private TypedList<string> errorMessagePaths;
		/// <summary>
		/// Retry rules built from the errorretry* attributes and handed to RecordWrapper.Build
		/// along with the error.
		/// </summary>
		private TypedList<FilterCriteria> retryCriteria;
		/// <summary>
		/// When true, ThrowError first checks for the 504, 502, 429, not-connected and timeout
		/// cases before building the general error; the constructor sets it to true.
		/// </summary>
		private bool throwKnownErrors;
		/// <summary>
		/// Message fragments that ThrowError treats as timeouts; filled by the static constructor.
		/// </summary>
		private static string[] timeoutErrors;
		/// <summary>
		/// Passed to the connection's SetTransferLimit before each live request; zero unless
		/// changed.
		/// </summary>
		private long transferLimit;
		/// <summary>
		/// Holds the listener, URL, multipart parts and boundary, response bytes, log and test-file
		/// options and error settings shared between Send, the event sink and the replay.
		/// </summary>
		private SessionException.ExceptionDetails state;
		/// <summary>
		/// No item means no configuration and no pooling, because GetConnectionId returns null for
		/// a null item.
		/// </summary>
		public HttpRequest2() : this(null)
		{
		}
		public HttpRequest2(MelmeTro.RSBItem item) : this(item, null, null)
		{
		}
		/// <summary>
		/// Resets every field to its default, then chooses between a fresh connection and a pooled
		/// one. Without an explicit connectionName, the name comes from GetConnectionId, so pooling
		/// happens only when the item asks for keep-alive and gives a connectionid.
		/// </summary>
		public HttpRequest2(MelmeTro.RSBItem item, string connectionName, string connectionKey)
		{
			this.state = new SessionException.ExceptionDetails();
			this.http = null;
			this.eventSink = null;
			this.state.Listener = null;
			this.connectionId = null;
			this.pooledConnection = null;
			this.charset = "utf-8";
			this.postText = null;
			this.postBytes = null;
			this.bodyMode = "URL";
			this.responseText = null;
			this.state.ResponseBytes = null;
			this.state.MaskRequestBody = false;
			this.state.FileParts = new byte[0];
			this.spareBytes = new byte[0];
			this.state.Boundary = null;
			this.state.BoundaryBytes = null;
			this.requestHeaders = new PropertyTable();
			this.state.FormFields = new PropertyTable();
			this.range = "";
			this.logFile = null;
			this.verbosity = 1;
			this.sensitiveParams = null;
			this.hideRequest = false;
			this.state.HideResponse = false;
			this.logConnectionId = null;
			this.testFile = null;
			this.state.GenerateTestFile = null;
			this.state.GenerateTestFileParams = null;
			this.state.SslCert = null;
			this.state.UsesPooledConnection = false;
			this.state.InterruptOnError = false;
			this.state.StatusText = "";
			this.state.HttpVersion = "1.1";
			this.statusCode = 0;
			this.cookies = new PropertyTable();
			this.responseHeaders = new PropertyTable();
			this.state.ServerCertificate = null;
			this.serverCertIssuer = "";
			this.serverCertSubject = "";
			this.errorMessagePaths = null;
			this.state.ErrorCodePaths = null;
			this.retryCriteria = null;
			this.state.ErrorMessageEncoding = null;
			this.throwKnownErrors = true;
			this.state.ErrorPatterns = new string[0];
			this.transferLimit = 0L;
			if (connectionName == null)
			{
				connectionName = HttpRequest2.GetConnectionId(item);
			}
			// The sink must exist before the connection, because the connection takes it in its
			// constructor or through SetListener.
			this.eventSink = new HttpRequest2.HttpEventSink(this);
			string poolKey = null;
			// The pool key is the name followed by a colon and the key; for example name "c1" and
			// key "k" give "c1:k", and a null key gives "c1:". An empty or null name leaves the
			// key null.
			if (!OAuthValidator.IsNullOrEmpty(connectionName))
			{
				if (connectionKey != null)
				{
					poolKey = OAuthValidator.Format("{0}:{1}", new string[] { connectionName, connectionKey });
				}
				else
				{
					poolKey = OAuthValidator.Format("{0}:", new string[] { connectionName });
				}
			}
			// Without a pool key the instance gets its own connection and fully configures it when
			// an item is present.
			if (OAuthValidator.IsNullOrEmpty(poolKey))
			{
				this.state.UsesPooledConnection = false;
				this.connectionId = null;
				this.http = new NumberParser(this.eventSink);
				if (item != null)
				{
					this.Configure(item);
				}
			}
			else
			{
				// The lock on the pool table is held for the whole lookup-or-create step, so two
				// constructors using the same key cannot both insert an entry.
				this.state.UsesPooledConnection = true;
				this.connectionId = poolKey;
				TypedTable<string, HttpRequest2.PooledConnection> pool = HttpRequest2.connectionPool;
				VersionInfoEncoder.LockObject<object>(pool, 'ʛ', 765);
				try
				{
					if (HttpOpsException.HasKey<object, Hashtable>(HttpRequest2.connectionPool, poolKey, 431, 'Ʀ'))
					{
						// A reused connection gets this instance's sink, so later callbacks update
						// this instance and no longer the one that created the connection.
						this.pooledConnection = HttpRequest2.connectionPool.Get(poolKey);
						this.pooledConnection.Touch();
						this.http = this.pooledConnection.Connection;
						this.http.SetListener(this.eventSink);
						if (item != null)
						{
							// Reconfigure applies only URL, headers, error handling and logging.
							// Authentication, cookies, proxy, firewall, timeout and internal
							// settings stay as the first instance that created the connection set
							// them.
							this.Reconfigure(item);
						}
					}
					else
					{
						// New pooled connections are created with KeepAlive turned on.
						this.http = new NumberParser(this.eventSink);
						this.http.Config("KeepAlive=True");
						this.pooledConnection = new HttpRequest2.PooledConnection(this.http);
						if (item != null)
						{
							this.Configure(item);
						}
						// The entry is stored only after Configure succeeds; if Configure throws,
						// nothing is added to the pool for this key.
						HttpRequest2.connectionPool.Put(poolKey, this.pooledConnection);
					}
				}
				finally
				{
					// Released in finally so a failing Configure cannot leave the pool locked.
					EcKeyBase.ReleaseLock<object>(pool, 'Ƈ', 421);
				}
			}
			// Applied to every connection, whether new or taken from the pool.
			this.http.Config("AllowNTLMFallback=True");
		}
		/// <summary>
		/// Sends a GET and returns the decoded body; the other *ForText methods differ only in the
		/// method name passed to Send.
		/// </summary>
		public string GetText()
		{
			this.Send("get");
			return this.ResponseText();
		}
		public string PostForText()
		{
			this.Send("post");
			return this.ResponseText();
		}
		public string PutForText()
		{
			this.Send("put");
			return this.ResponseText();
		}
		/// <summary>
		/// "upload" makes Send build a multipart POST that also carries the parts added through
		/// AddFile and AddFileContent.
		/// </summary>
		public string UploadForText()
		{
			this.Send("upload");
			return this.ResponseText();
		}
		/// <summary>
		/// Reads the whole file into memory and adds it as one multipart part. Any failure,
		/// including one raised inside AddFileContent, is replaced by a WrappedBusException with a
		/// fixed message, so the original cause is dropped. The holder is flushed in finally, and
		/// errors from that are ignored.
		/// </summary>
		public void AddFile(string name, string fileName)
		{
			ByteHolder file = null;
			try
			{
				file = new ByteHolder(fileName);
				byte[] content = OAuthValidator.ReadAllBytes(file);
				this.AddFileContent(name, fileName, content);
			}
			catch (System.Exception)
			{
				throw new WrappedBusException("Unable to open the file.");
			}
			finally
			{
				try
				{
					if (file != null)
					{
						file.Flush();
					}
				}
				catch (System.Exception)
				{
				}
			}
		}
		/// <summary>
		/// Appends one part to state.FileParts: CR LF, the part header, the raw content, CR LF, and
		/// the boundary bytes ("--" plus the boundary). With boundary B and one file, FileParts
		/// holds "\r\n&lt;header&gt;\r\n\r\n&lt;content&gt;\r\n--B". Send's upload branch places
		/// the opening "--B" before it and "--" after, so the body ends with "--B--".
		/// </summary>
		public void AddFileContent(string name, string fileName, byte[] content)
		{
			string header = InfoBuilder.Join(new string[] { "Content-Disposition: form-data; name=\"", name, "\"; filename=\"", fileName, "\"\r\nContent-Type: application/octet-stream\r\n\r\n" }, 'Ǟ', 510);
			int offset = this.state.FileParts.Length;
			// A boundary is created here if none exists yet, so BoundaryBytes is set before it is
			// copied below.
			if (OAuthValidator.IsNullOrEmpty(this.state.Boundary))
			{
				this.CreateBoundary();
			}
			byte[] headerBytes = OAuthValidator.GetBytes(header, this.charset);
			// Grows the array by the header plus two bytes for the CR (13) LF (10) that separate
			// this part from the preceding boundary.
			this.state.FileParts = HttpRequest2.Resize(this.state.FileParts, this.state.FileParts.Length + headerBytes.Length + 2);
			this.state.FileParts[offset] = 13;
			this.state.FileParts[offset + 1] = 10;
			HttpRequest2.CopyInto(headerBytes, this.state.FileParts, offset + 2);
			offset = this.state.FileParts.Length;
			this.state.FileParts = HttpRequest2.Resize(this.state.FileParts, this.state.FileParts.Length + content.Length);
			HttpRequest2.CopyInto(content, this.state.FileParts, offset);
			offset = this.state.FileParts.Length;
			this.state.FileParts = HttpRequest2.Resize(this.state.FileParts, this.state.FileParts.Length + this.state.BoundaryBytes.Length + 2);
			this.state.FileParts[offset] = 13;
			this.state.FileParts[offset + 1] = 10;
			HttpRequest2.CopyInto(this.state.BoundaryBytes, this.state.FileParts, offset + 2);
		}
		/// <summary>
		/// Setting a name that already exists replaces its value. String values are URL-encoded in
		/// query strings and written as-is in multipart bodies.
		/// </summary>
		public void AddFormField(string name, string value)
		{
			this.state.FormFields.Set(name, value);
		}
		/// <summary>
		/// Byte values are written base64-encoded both in query strings and in multipart parts,
		/// where the part also gets a Content-Transfer-Encoding: base64 header.
		/// </summary>
		public void AddFormData(string name, byte[] value)
		{
			this.state.FormFields.Set(name, value);
		}
		/// <summary>
		/// Stored headers are written as "Name: value" lines when Send runs; setting the same name
		/// again replaces the value.
		/// </summary>
		public void AddHeader(string name, string value)
		{
			this.requestHeaders.Set(name, value);
		}
		/// <summary>
		/// Decodes the response bytes once and caches the text until the next Send clears it. The
		/// charset named in the Content-Type header is tried first, and if decoding with it throws,
		/// the configured charset (utf-8 unless set) is used instead. For example "text/xml;
		/// charset=ISO-8859-1" decodes with ISO-8859-1. Returns null when there are no response
		/// bytes and no cached text.
		/// </summary>
		public string ResponseText()
		{
			if (this.responseText == null && this.state.ResponseBytes != null)
			{
				string encoding = HttpRequest2.ParseCharset(this.GetContentTypeHeader());
				if (!OAuthValidator.IsNullOrEmpty(encoding))
				{
					try
					{
						this.responseText = OAuthValidator.GetString(this.state.ResponseBytes, encoding);
					}
					catch (System.Exception)
					{
						this.responseText = OAuthValidator.GetString(this.state.ResponseBytes, this.charset);
					}
				}
				else
				{
					this.responseText = OAuthValidator.GetString(this.state.ResponseBytes, this.charset);
				}
			}
			return this.responseText;
		}
		public byte[] ResponseBytes()
		{
			return this.state.ResponseBytes;
		}
		public PropertyTable GetCookies()
		{
			return this.cookies;
		}
		/// <summary>
		/// Parses the raw headers into the table on first use; later calls return the same table
		/// until Send resets it.
		/// </summary>
		public PropertyTable GetResponseHeaders()
		{
			this.ParseResponseHeaders();
			return this.responseHeaders;
		}
		/// <summary>
		/// Returns the certificate issuer captured by OnSecureData, an empty string until a secure
		/// connection reports one.
		/// </summary>
		public string GetResponseMediaType()
		{
			return this.serverCertIssuer;
		}
		/// <summary>
		/// Returns the certificate subject captured by OnSecureData.
		/// </summary>
		public string GetResponseId()
		{
			return this.serverCertSubject;
		}
		/// <summary>
		/// Returns null when the header is absent or stored as something other than a string.
		/// </summary>
		public string GetContentTypeHeader()
		{
			this.ParseResponseHeaders();
			object value = this.responseHeaders.Get("content-type");
			if (value is string)
			{
				return (string)value;
			}
			return null;
		}
		/// <summary>
		/// Builds a line such as "HTTP/1.1 200 OK" from the version, code and text the event sink
		/// stored; before any response it gives "HTTP/1.1 0 ".
		/// </summary>
		public string GetStatusLine()
		{
			TextBuilder builder = new TextBuilder();
			builder.Append("HTTP/");
			builder.Append(this.state.HttpVersion);
			builder.Append(" ");
			builder.Append(this.statusCode);
			builder.Append(" ");
			builder.Append(this.state.StatusText);
			return LegacyKeyDecoder.ToText<object>(builder, 23, 36);
		}
		/// <summary>
		/// Treats connection state 1 as open; the event sink uses this when authentication is
		/// requested.
		/// </summary>
		public bool IsConnectionOpen()
		{
			return this.http.GetConnectionState() == 1;
		}
		public string GetRequestUrl()
		{
			return this.state.Url;
		}
		/// <summary>
		/// Returns the text body to post: the URL-encoded form fields when postText is null or
		/// empty and at least one field exists, otherwise postText itself. For example fields a=1
		/// and b=2 with no postText give "a=1&amp;b=2".
		/// </summary>
		public string GetEffectiveUrl()
		{
			if ((this.postText == null || CharsetComparer.AreEqual<string, string>(this.postText, "", '\u0019', 90)) && this.state.FormFields.GetSize() > 0)
			{
				return HttpRequest2.BuildQueryString(this.state.FormFields);
			}
			return this.postText;
		}
		public void LoadFromUrl(string value)
		{
			this.postText = value;
			if (!OAuthValidator.IsNullOrEmpty(value) && KeyFileReader.MatchesPrefix<string, string>(value, "file://", '̅', 785))
			{
				try
				{
					this.SetRequestBody(OAuthValidator.ReadAllBytes(new ByteHolder(EncodingHelper.SubstringFrom(value, FileReadStream.GetStringLength<string>("file://", 300, 'Ľ')))));
				}
				catch (System.Exception ex)
				{
					throw new WrappedBusException(ex);
				}
				finally
				{
					this.postText = "";
				}
			}
		}
		/// <summary>
		/// postBytes takes precedence over postText when Send picks the body.
		/// </summary>
		public void SetRequestBody(byte[] body)
		{
			this.postBytes = body;
		}
		/// <summary>
		/// Passes 1 for true and 0 for false to the connection's SetFollowRedirects.
		/// </summary>
		public void SetKeepAlive(bool enabled)
		{
			if (enabled)
			{
				this.http.SetFollowRedirects(1);
			}
			else
			{
				this.http.SetFollowRedirects(0);
			}
		}
		/// <summary>
		/// Null and "1.1" select 1.1; "1.0" and "1" select 1.0; any other value throws before the
		/// connection is changed.
		/// </summary>
		public void SetHttpVersion(string value)
		{
			string version = "1.1";
			if (value == null)
			{
				version = "1.1";
			}
			else if (CharsetComparer.AreEqual<string, string>(value, "1.0", 'Ι', 986) || CharsetComparer.AreEqual<string, string>(value, "1", 'À', 131))
			{
				version = "1.0";
			}
			else if (CharsetComparer.AreEqual<string, string>(value, "1.1", 'ɹ', 570))
			{
				version = "1.1";
			}
			else
			{
				throw new WrappedBusException(FeedbackTransformBase.JoinParts<string, string>("Unknown HTTP Protocol version: ", value, 'ǂ', 477));
			}
			this.http.Config("HTTPVersion=" + version);
		}
		/// <summary>
		/// Null or empty falls back to "URL", which Send handles as the plain POST body case.
		/// </summary>
		public void SetBodyMode(string mode)
		{
			this.bodyMode = mode;
			if (OAuthValidator.IsNullOrEmpty(this.bodyMode))
			{
				this.bodyMode = "URL";
			}
		}
		public void SetContentType(string contentType)
		{
			this.http.SetContentType(contentType);
		}
		/// <summary>
		/// Returns state.UsesPooledConnection; the event sink calls it when the response ends.
		/// </summary>
		public bool IsClosed()
		{
			return this.state.UsesPooledConnection;
		}
		/// <summary>
		/// Splits the Content-Type value on ";" and returns the value of the first part whose
		/// normalized form starts with "charset" and splits on "=" into exactly two pieces.
		/// "text/html; charset=utf-8" gives "utf-8"; no charset, or a part like "charset=a=b",
		/// gives an empty string.
		/// </summary>
		public static string ParseCharset(string contentType)
		{
			string result = "";
			if (contentType != null && SubjectAltName.MatchesName<string, string>(contentType, "", 187, 'Ú'))
			{
				string[] parts = (string[])EncodingHelper.SplitText(contentType, ";");
				for (int index = 0; index < parts.Length; index++)
				{
					string part = ByteBuffer.DecodeOrTrim<string>(parts[index], 160, 167);
					if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(part, '\u034F', '̡'), "charset", '̒', 774))
					{
						string[] pair = (string[])EncodingHelper.SplitText(part, "=");
						if (pair.Length == 2)
						{
							result = ByteBuffer.DecodeOrTrim<string>(pair[1], 567, 560);
							break;
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Makes the next replay start again from the first record of the test file.
		/// </summary>
		public static void ResetSequence()
		{
			HttpRequest2.testSequence = 0;
		}
		/// <summary>
		/// Pooling is opt-in: the connectionid attribute is used only when usehttpkeepalive parses
		/// as true, the default being false.
		/// </summary>
		protected internal static string GetConnectionId(MelmeTro.RSBItem item)
		{
			string id = null;
			if (item != null && OAuthValidator.ParseBool(item.GetAttr("usehttpkeepalive"), false))
			{
				id = item.GetAttr("connectionid");
			}
			return id;
		}
		private void ApplyUrl(MelmeTro.RSBItem item)
		{
			this.state.Url = item.GetAttr("url");
			bool valid = this.state.Url == null || KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(this.state.Url, '̜', 'Ͳ'), "http://", 'Ɛ', 388) || KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(this.state.Url, 'Ƕ', 'Ƙ'), "https://", '\u009D', 137);
			if (!valid)
			{
				throw UrlValidator.CreateError("HttpException", "The url must begin with http:// or https://", new object[0]);
			}
		}
		/// <summary>
		/// Maps scheme names, compared ignoring case, to codes: basic 0, digest 1, none 3, ntlm 4,
		/// negotiate 5. An unknown or empty scheme leaves the connection's scheme unchanged.
		/// Kerberos values are wrapped in double quotes before being passed to Config, and user and
		/// password are set only when non-empty.
		/// </summary>
		private void ApplyAuthentication(MelmeTro.RSBItem item)
		{
			string user = item.GetAttr("user");
			string password = item.GetAttr("password");
			string scheme = item.GetAttr("authscheme");
			string kerberosSpn = item.GetAttr("kerberosspn");
			string kerberosToken = item.GetAttr("kerberostoken");
			if (!OAuthValidator.IsNullOrEmpty(scheme))
			{
				if (EncodingHelper.EqualsIgnoreCase(scheme, "basic"))
				{
					this.http.SetAuthScheme(0);
				}
				else if (EncodingHelper.EqualsIgnoreCase(scheme, "digest"))
				{
					this.http.SetAuthScheme(1);
				}
				else if (EncodingHelper.EqualsIgnoreCase(scheme, "none"))
				{
					this.http.SetAuthScheme(3);
				}
				else if (EncodingHelper.EqualsIgnoreCase(scheme, "ntlm"))
				{
					this.http.SetAuthScheme(4);
				}
				else if (EncodingHelper.EqualsIgnoreCase(scheme, "negotiate"))
				{
					this.http.SetAuthScheme(5);
				}
			}
			if (!OAuthValidator.IsNullOrEmpty(kerberosSpn))
			{
				this.http.Config(NamespaceScopes.JoinStrings<string, string, string>("KerberosSPN=\"", kerberosSpn, "\"", 597, 515));
			}
			if (!OAuthValidator.IsNullOrEmpty(kerberosToken))
			{
				this.http.Config(NamespaceScopes.JoinStrings<string, string, string>("KerberosToken=\"", kerberosToken, "\"", 70, 16));
			}
			if (!OAuthValidator.IsNullOrEmpty(user))
			{
				this.http.SetUser(user);
			}
			if (!OAuthValidator.IsNullOrEmpty(password))
			{
				this.http.SetPassword(password);
			}
		}
		/// <summary>
		/// Every internalconfig value is passed unchanged to Config, in attribute order, so later
		/// entries can override earlier ones.
		/// </summary>
		private void ApplyInternalSettings(MelmeTro.RSBItem item)
		{
			if (item.GetAttrCount("internalconfig") > 0)
			{
				int count = item.GetAttrCount("internalconfig");
				for (int index = 0; index < count; index++)
				{
					this.http.Config(item.GetAttr("internalconfig", index));
				}
			}
			string recordFile = item.GetAttr("recordtofile");
			if (!OAuthValidator.IsNullOrEmpty(recordFile))
			{
				this.http.Config(NamespaceScopes.JoinStrings<string, string, string>("RecordToFile=\"", recordFile, "\"", 680, 766));
			}
			// The internal security API wins when both it and the managed one are requested.
			if (OAuthValidator.ParseBool(item.GetAttr("UseInternalSecurityAPI"), false))
			{
				this.http.Config("UseInternalSecurityAPI=true");
			}
			else if (OAuthValidator.ParseBool(item.GetAttr("UseManagedSecurityAPI"), false))
			{
				this.http.Config("UseManagedSecurityAPI=true");
			}
			// The platform HTTP client option also turns KeepAlive on.
			if (OAuthValidator.ParseBool(item.GetAttr("UsePlatformHTTP"), false))
			{
				this.http.Config("UsePlatformHTTPClient=true");
				this.http.Config("KeepAlive=True");
			}
			if (!OAuthValidator.IsNullOrEmpty(item.GetAttr("SSLEnabledProtocols")))
			{
				this.http.Config(FeedbackTransformBase.JoinParts<string, string>("SSLEnabledProtocols=", item.GetAttr("SSLEnabledProtocols"), 'ʃ', 668));
			}
		}
		/// <summary>
		/// Lists are rebuilt only when their attributes are present, so without them the values
		/// already on this instance stay as they were.
		/// </summary>
		private void ApplyErrorHandling(MelmeTro.RSBItem item)
		{
			if (item == null)
			{
				return;
			}
			if (item.GetAttrCount("errormessagepath") > 0)
			{
				this.errorMessagePaths = new TypedList<string>();
				for (int index = 0; index < item.GetAttrCount("errormessagepath"); index++)
				{
					SequencePipeline.AddUnique<object, ArrayList>(this.errorMessagePaths, item.GetAttr("errormessagepath", index), 727, '˴');
				}
			}
			if (item.GetAttrCount("errorcodepath") > 0)
			{
				this.state.ErrorCodePaths = new TypedList<string>();
				for (int index = 0; index < item.GetAttrCount("errorcodepath"); index++)
				{
					SequencePipeline.AddUnique<object, ArrayList>(this.state.ErrorCodePaths, item.GetAttr("errorcodepath", index), 504, 'Ǜ');
				}
			}
			// Retry rules are built only when errorretrypath and errorretryvalue are both given
			// the same non-zero number of times. Rule i takes path i and value i, plus
			// errormaxreqretries i and errorretrywaittime i when at least i+1 of those exist,
			// unparsable numbers becoming -1. All rules share one match mode, EQUALS unless
			// retrymatch is CONTAINS ignoring case.
			if (item.GetAttrCount("errorretrypath") > 0 && item.GetAttrCount("errorretryvalue") > 0 && item.GetAttrCount("errorretrypath") == item.GetAttrCount("errorretryvalue"))
			{
				string match = "EQUALS";
				if (!OAuthValidator.IsNullOrEmpty(item.GetAttr("retrymatch")) && OAuthValidator.EqualsNoCase(item.GetAttr("retrymatch"), "CONTAINS"))
				{
					match = "CONTAINS";
				}
				this.retryCriteria = new TypedList<FilterCriteria>();
				for (int index = 0; index < item.GetAttrCount("errorretrypath"); index++)
				{
					FilterCriteria criteria = new FilterCriteria("");
					criteria.SetValue(item.GetAttr("errorretrypath", index));
					criteria.SetField(item.GetAttr("errorretryvalue", index));
					if (item.GetAttrCount("errormaxreqretries") > index)
					{
						criteria.SetIndex(OAuthValidator.ParseInt(item.GetAttr("errormaxreqretries", index), -1));
					}
					if (item.GetAttrCount("errorretrywaittime") > index)
					{
						criteria.SetOrder(OAuthValidator.ParseInt(item.GetAttr("errorretrywaittime", index), -1));
					}
					criteria.SetOperator(match);
					SequencePipeline.AddUnique<object, ArrayList>(this.retryCriteria, criteria, 802, '́');
				}
			}
			if (!OAuthValidator.IsNullOrEmpty(item.GetAttr("errormessageencoding")))
			{
				this.state.ErrorMessageEncoding = item.GetAttr("errormessageencoding");
			}
		}
		/// <summary>
		/// Pairs header:name and header:value by index; different counts throw before any header is
		/// stored, and a repeated name keeps the later value.
		/// </summary>
		private void ApplyHeaders(MelmeTro.RSBItem item)
		{
			if (item.GetAttrCount("header:name") > 0)
			{
				int names = item.GetAttrCount("header:name");
				int values = item.GetAttrCount("header:value");
				if (names != values)
				{
					throw new WrappedBusException("Mismatch between header:name and header:value parameters");
				}
				for (int index = 0; index < names; index++)
				{
					string name = item.GetAttr("header:name", index);
					string value = item.GetAttr("header:value", index);
					this.requestHeaders.Set(name, value);
				}
			}
		}
		/// <summary>
		/// Configures an explicit proxy only when proxy_server is non-empty and proxy_auto is not
		/// "true"; with proxy_auto "true" the server attributes are ignored and auto-detection is
		/// used instead. The first block reads the settings and the second applies them under the
		/// same condition.
		/// </summary>
		private void ApplyProxy(MelmeTro.RSBItem item)
		{
			string server = null;
			string auto = "false";
			int port = -1;
			string user = null;
			string password = null;
			string scheme = null;
			string token = null;
			string sslType = "auto";
			string exceptions = null;
			server = item.GetAttr("proxy_server");
			auto = item.GetAttr("proxy_auto");
			if (OAuthValidator.IsNullOrEmpty(auto))
			{
				auto = "false";
			}
			else
			{
				auto = NodeContext.NormalizeCase<string>(auto, 'ƅ', 'ǫ');
			}
			if (!(OAuthValidator.IsNullOrEmpty(server) || CharsetComparer.AreEqual<string, string>(auto, "true", 'ź', 313)))
			{
				// An unparsable or missing port becomes 0.
				port = OAuthValidator.ParseInt(item.GetAttr("proxy_port"), 0);
				user = item.GetAttr("proxy_user");
				password = item.GetAttr("proxy_password");
				token = item.GetAttr("proxy_authtoken");
				scheme = item.GetAttr("proxy_authscheme");
				exceptions = item.GetAttr("proxy_exceptions");
				string ssl = item.GetAttr("proxy_ssltype");
				if (ssl != null)
				{
					sslType = ssl;
				}
			}
			if (!(OAuthValidator.IsNullOrEmpty(server) || CharsetComparer.AreEqual<string, string>(auto, "true", 'Κ', 985)))
			{
				this.http.SetProxy(server, port);
				// Same codes as ApplyAuthentication, plus proprietary 2; an unknown scheme leaves
				// the proxy scheme unchanged.
				if (!OAuthValidator.IsNullOrEmpty(scheme))
				{
					if (EncodingHelper.EqualsIgnoreCase(scheme, "basic"))
					{
						this.http.SetProxyAuthScheme(0);
					}
					else if (EncodingHelper.EqualsIgnoreCase(scheme, "digest"))
					{
						this.http.SetProxyAuthScheme(1);
					}
					else if (EncodingHelper.EqualsIgnoreCase(scheme, "proprietary"))
					{
						this.http.SetProxyAuthScheme(2);
					}
					else if (EncodingHelper.EqualsIgnoreCase(scheme, "none"))
					{
						this.http.SetProxyAuthScheme(3);
					}
					else if (EncodingHelper.EqualsIgnoreCase(scheme, "ntlm"))
					{
						this.http.SetProxyAuthScheme(4);
					}
					else if (EncodingHelper.EqualsIgnoreCase(scheme, "negotiate"))
					{
						this.http.SetProxyAuthScheme(5);
					}
				}
				if (!OAuthValidator.IsNullOrEmpty(user))
				{
					this.http.SetProxyUser(user);
				}
				if (!OAuthValidator.IsNullOrEmpty(password))
				{
					this.http.SetProxyPassword(password);
				}
				if (!OAuthValidator.IsNullOrEmpty(token))
				{
					this.http.Config(FeedbackTransformBase.JoinParts<string, string>("ProxyAuthorization=", token, '\u0006', 25));
				}
				// SSL type defaults to "auto" (0); always 1, never 2, tunnel 3; other values leave
				// the setting unchanged.
				if (EncodingHelper.EqualsIgnoreCase(sslType, "auto"))
				{
					this.http.SetProxySsl(0);
				}
				else if (EncodingHelper.EqualsIgnoreCase(sslType, "always"))
				{
					this.http.SetProxySsl(1);
				}
				else if (EncodingHelper.EqualsIgnoreCase(sslType, "never"))
				{
					this.http.SetProxySsl(2);
				}
				else if (EncodingHelper.EqualsIgnoreCase(sslType, "tunnel"))
				{
					this.http.SetProxySsl(3);
				}
				if (!OAuthValidator.IsNullOrEmpty(exceptions))
				{
					this.http.Config(FeedbackTransformBase.JoinParts<string, string>("ProxyExceptionsList=", exceptions, 'Ϲ', 998));
				}
			}
			// Auto-detection also passes RaiseProxyReadErrors=false to Config.
			if (CharsetComparer.AreEqual<string, string>(auto, "true", 'ȍ', 590))
			{
				this.http.Config("RaiseProxyReadErrors=false");
				this.http.SetProxyAutoDetect(true);
			}
		}
		/// <summary>
		/// Runs only with a non-empty firewall_server. ResetFirewall comes first so no earlier
		/// firewall settings survive. The password is set only together with a non-empty user, and
		/// the type maps none 0, tunnel 1, socks4 2, socks5 3, any other value leaving whatever
		/// ResetFirewall left.
		/// </summary>
		private void ApplyFirewall(MelmeTro.RSBItem item)
		{
			string server = item.GetAttr("firewall_server");
			if (!OAuthValidator.IsNullOrEmpty(server))
			{
				int port = OAuthValidator.ParseInt(item.GetAttr("firewall_port"), 0);
				string user = item.GetAttr("firewall_user");
				string password = item.GetAttr("firewall_password");
				string type = OAuthValidator.Coalesce(item.GetAttr("firewall_type"), "");
				this.http.ResetFirewall();
				this.http.SetFirewallHost(server);
				this.http.SetFirewallPort(port);
				if (!OAuthValidator.IsNullOrEmpty(user))
				{
					this.http.SetFirewallUser(user);
					this.http.SetFirewallPassword(password);
				}
				if (EncodingHelper.EqualsIgnoreCase(type, "none"))
				{
					this.http.SetFirewallType(0);
				}
				else if (EncodingHelper.EqualsIgnoreCase(type, "tunnel"))
				{
					this.http.SetFirewallType(1);
				}
				else if (EncodingHelper.EqualsIgnoreCase(type, "socks4"))
				{
					this.http.SetFirewallType(2);
				}
				else if (EncodingHelper.EqualsIgnoreCase(type, "socks5"))
				{
					this.http.SetFirewallType(3);
				}
			}
		}
		/// <summary>
		/// Besides logging, sets the charset, test-file options, expected server certificate, local
		/// host and client certificate. Log file, hide flags, connection id and sensitive
		/// parameters are read only when a verbosity attribute is present.
		/// </summary>
		private void ApplyLogging(MelmeTro.RSBItem item)
		{
			string requestedCharset = item.GetAttr("charset");
			if (!OAuthValidator.IsNullOrEmpty(requestedCharset))
			{
				this.charset = requestedCharset;
			}
			if (!OAuthValidator.IsNullOrEmpty(item.GetAttr("verbosity")))
			{
				this.logFile = item.GetAttr("logfile");
				this.verbosity = OAuthValidator.ParseInt(item.GetAttr("verbosity"), 1);
				this.hideRequest = OAuthValidator.ParseBool(item.GetAttr("hiderequestfromlogfile"), false);
				this.state.HideResponse = OAuthValidator.ParseBool(item.GetAttr("hideresponsefromlogfile"), false);
				this.logConnectionId = item.GetAttr("connectionid");
				try
				{
					// A Config failure while setting the log level is ignored so logging setup
					// cannot stop configuration.
					this.http.Config(Mgf1Generator.Concat<object, object>("LogLevel=", HttpRequest2.ToLogLevel(this.verbosity), 868, '̡'));
				}
				catch (System.Exception)
				{
				}
				string sensitive = item.GetAttr("sensitiveurlparams");
				if (!OAuthValidator.IsNullOrEmpty(sensitive))
				{
					this.sensitiveParams = new ListWrapper<string>();
					// The list is split with OAuthValidator.SplitList and added to a new list each
					// time the attribute is present.
					this.sensitiveParams.AddRange(OAuthValidator.SplitList(sensitive, true));
				}
			}
			if (this.sensitiveParams == null)
			{
				this.sensitiveParams = new ListWrapper<string>();
			}
			// Switching to a different test file restarts the replay sequence; configuring the
			// same file again keeps counting from where the last replay left off.
			this.testFile = item.GetAttr("__httptestfile");
			if (!OAuthValidator.IsNullOrEmpty(this.testFile))
			{
				if (!CharsetComparer.AreEqual<string, string>(this.testFile, HttpRequest2.lastTestFile, '˛', 664))
				{
					HttpRequest2.ResetSequence();
				}
				HttpRequest2.lastTestFile = this.testFile;
			}
			this.state.GenerateTestFile = item.GetAttr("__genhttptestfile");
			this.state.GenerateTestFileParams = item.GetAttr("__genhttptestfileparams");
			this.state.SslCert = item.GetAttr("sslcert");
			if (!OAuthValidator.IsNullOrEmpty(item.GetAttr("localhost")))
			{
				this.http.SetLocalHost(item.GetAttr("localhost"));
			}
			if (!OAuthValidator.IsNullOrEmpty(item.GetAttr("SSLClientCert")))
			{
				// A type that OAuthValidator.ParseCertStoreType maps to -1 throws. The password
				// defaults to an empty string and the subject to "*" when their attributes are
				// empty.
				int certType = OAuthValidator.ParseCertStoreType(item.GetAttr("SSLClientCertType"));
				string cert = item.GetAttr("SSLClientCert");
				string certPassword = OAuthValidator.IsNullOrEmpty(item.GetAttr("SSLClientCertPassword")) ? "" : item.GetAttr("SSLClientCertPassword");
				string certSubject = OAuthValidator.IsNullOrEmpty(item.GetAttr("SSLClientCertSubject")) ? "*" : item.GetAttr("SSLClientCertSubject");
				if (certType == -1)
				{
					throw new WrappedBusException(NamespaceScopes.JoinStrings<string, string, string>("The OAuthJWTCertType value '", item.GetAttr("SSLClientCertType"), "' is invalid.", 677, 755));
				}
				this.http.SetSslCert(certType, cert, certPassword, certSubject);
			}
		}
		/// <summary>
		/// Configure calls this first so that the later helpers and attributes can override these
		/// baseline values, such as the 60-second timeout.
		/// </summary>
		private void ApplyDefaults(MelmeTro.RSBItem item)
		{
			this.http.SetTransferLimit(0L);
			this.http.Config("SynchronizeEvents=false");
			this.http.Config("OutBufferSize=0x10100");
			this.http.Config("InBufferSize=0x10100");
			this.http.Config("SSLIncludeCertChain=True");
			if (OAuthValidator.IsNullOrEmpty(item.GetAttr("useragent")))
			{
				// Used only when the item has no useragent attribute.
				this.http.Config("UserAgent=EvdeFen Data Provider Engine - www.evdefen.com - Accepts: gzip");
			}
			else
			{
				this.http.Config(FeedbackTransformBase.JoinParts<string, string>("UserAgent=", item.GetAttr("useragent"), '˖', 713));
			}
			this.http.Config("HTTPVersion=1.1");
			this.http.SetAllowCompression(true);
			this.http.SetFollowRedirects(1);
			this.http.SetTimeout(60);
		}
		/// <summary>
		/// Full setup for a new connection. Order matters: defaults first, then URL,
		/// authentication, cookies, headers, timeout, proxy, firewall, internal settings, error
		/// handling and logging, so explicit attributes override the defaults.
		/// </summary>
		private void Configure(MelmeTro.RSBItem item)
		{
			this.ApplyDefaults(item);
			this.ApplyUrl(item);
			this.ApplyAuthentication(item);
			// Cookie names and values are paired by index, and the loop runs to the larger of the
			// two counts.
			int count = item.GetAttrCount("cookiename");
			count = count < item.GetAttrCount("cookievalue") ? item.GetAttrCount("cookievalue") : count;
			for (int index = 0; index < count; index++)
			{
				this.http.AddCookie(item.GetAttr("cookiename", index), item.GetAttr("cookievalue", index));
			}
			this.ApplyHeaders(item);
			// An unparsable or missing timeout attribute gives 60.
			this.http.SetTimeout(OAuthValidator.ParseInt(item.GetAttr("timeout"), 60));
			this.ApplyProxy(item);
			this.ApplyFirewall(item);
			this.ApplyInternalSettings(item);
			this.ApplyErrorHandling(item);
			this.ApplyLogging(item);
		}
		/// <summary>
		/// Setup for a connection taken from the pool: only per-request settings are applied,
		/// because the rest already lives on the shared connection.
		/// </summary>
		private void Reconfigure(MelmeTro.RSBItem item)
		{
			this.ApplyUrl(item);
			this.ApplyHeaders(item);
			this.ApplyErrorHandling(item);
			this.ApplyLogging(item);
		}
		/// <summary>
		/// With a test file configured, the request is checked against the file and a recorded
		/// response is used instead of the network. Otherwise the connection is locked for the
		/// whole request, because pooled instances share it; the response fields are reset, URL,
		/// headers, method and body are set, the request is sent, and logging runs in finally.
		/// </summary>
		private void Send(string method)
		{
			if (!OAuthValidator.IsNullOrEmpty(this.testFile))
			{
				this.ValidateAgainstTestFile(method);
				return;
			}
			// Keeps the same object for the Monitor.Exit in the outer finally, matching the
			// LockObject call on the next line.
			object lockTarget = this.http;
			VersionInfoEncoder.LockObject<object>(this.http, 'Ž', 283);
			try
			{
				// Clears the previous response so ResponseText, GetCookies and GetResponseHeaders
				// reflect only this request.
				this.responseText = null;
				this.cookies = new PropertyTable();
				this.responseHeaders = new PropertyTable();
				this.http.SetUrl(this.state.Url);
				// A POST in "querystring" mode becomes a GET with the form fields appended to the
				// URL; for fields a=1 the URL U becomes "U?a=1". Because method changes here, the
				// later branches and the dispatch treat it as a GET.
				if (EncodingHelper.EqualsIgnoreCase(method, "post"))
				{
					string mode = this.bodyMode;
					if (!OAuthValidator.IsNullOrEmpty(mode) && EncodingHelper.EqualsIgnoreCase(mode, "querystring"))
					{
						method = "get";
						this.http.SetUrl(NamespaceScopes.JoinStrings<string, string, string>(this.state.Url, "?", HttpRequest2.BuildQueryString(this.state.FormFields), 1008, 934));
					}
				}
				// Writes each stored header as "Name: value" plus CR LF, writes an empty value as
				// two double quotes, and drops the final CR LF. Headers X=1 and Y="" give "X:
				// 1\r\nY: \"\"".
				if (this.requestHeaders != null && this.requestHeaders.GetSize() > 0)
				{
					TextBuilder headers = new TextBuilder();
					ListCursor keys = (ListCursor)this.requestHeaders.GetKeys();
					while (keys.HasMore())
					{
						string name = (string)keys.Next();
						string value = (string)this.requestHeaders.Get(name);
						headers.Append(name);
						headers.Append(": ");
						if (OAuthValidator.IsNullOrEmpty(value))
						{
							headers.Append("\"\"");
						}
						else
						{
							headers.Append(value);
						}
						headers.Append("\r\n");
					}
					this.http.SetOtherHeaders(SafeContentsSet.ExtractSubstring<string>(LegacyKeyDecoder.ToText<object>(headers, 108, 95), 0, headers.GetLength() - 2, 452, 427));
				}
				else
				{
					// Setting an empty string keeps headers from an earlier request on a shared
					// connection from being sent again.
					this.http.SetOtherHeaders("");
				}
				// Raw bytes take precedence; otherwise postText is encoded in the configured
				// charset.
				byte[] body = this.postBytes;
				if (body == null)
				{
					body = OAuthValidator.GetBytes(this.postText, this.charset);
				}
				// PATCH, PUT, GET and DELETE send the chosen body unchanged; only the POST and
				// upload branches build or replace it.
				if (EncodingHelper.EqualsIgnoreCase(method, "patch"))
				{
					this.http.SetHttpMethod("PATCH");
					this.http.SetPostData(body);
				}
				else if (EncodingHelper.EqualsIgnoreCase(method, "put"))
				{
					this.http.SetHttpMethod("PUT");
					this.http.SetPostData(body);
				}
				else if (EncodingHelper.EqualsIgnoreCase(method, "post"))
				{
					string mode = this.bodyMode;
					if (EncodingHelper.EqualsIgnoreCase(mode, "querystring"))
					{
						this.http.SetUrl(NamespaceScopes.JoinStrings<string, string, string>(this.state.Url, "?", HttpRequest2.BuildQueryString(this.state.FormFields), 860, 778));
						this.http.SetHttpMethod("GET");
					}
					else if (EncodingHelper.EqualsIgnoreCase(mode, "multipartformdata"))
					{
						if (OAuthValidator.IsNullOrEmpty(this.state.Boundary))
						{
							this.CreateBoundary();
						}
						this.http.SetHttpMethod("POST");
						this.http.SetContentType(NamespaceScopes.JoinStrings<string, string, string>("multipart/form-data; boundary=\"", this.state.Boundary, "\"", 925, 971));
						body = new byte[0];
						int length = this.state.BoundaryBytes.Length;
						body = HttpRequest2.Resize(body, length);
						HttpRequest2.CopyInto(this.state.BoundaryBytes, body, 0);
						if (this.state.FormFields != null && this.state.FormFields.GetSize() > 0)
						{
							byte[] fields = OAuthValidator.GetBytes(this.BuildMultipartFields(this.state.FormFields), this.charset);
							length = body.Length;
							body = HttpRequest2.Resize(body, body.Length + fields.Length);
							HttpRequest2.CopyInto(fields, body, length);
						}
						length = body.Length;
						body = HttpRequest2.Resize(body, length + 2);
						HttpRequest2.CopyInto(new byte[] { 45, 45 }, body, length);
						this.http.SetPostData(body);
					}
					else
					{
						this.http.SetHttpMethod("POST");
						// The is-test fails only for null, so the form fields become the body when
						// the body is null or empty.
						if (!(body is byte[] && body.Length != 0))
						{
							body = OAuthValidator.GetBytes(HttpRequest2.BuildQueryString(this.state.FormFields), this.charset);
						}
						string contentType = this.http.GetContentType();
						// A content type set earlier through SetContentType is kept; otherwise the
						// URL-encoded form type is used.
						if (OAuthValidator.IsNullOrEmpty(contentType))
						{
							this.http.SetContentType("application/x-www-form-urlencoded");
						}
						this.http.SetPostData(body);
					}
				}
				else if (EncodingHelper.EqualsIgnoreCase(method, "get"))
				{
					// The range string is applied only to GET requests.
					this.http.SetRange(this.range);
					this.http.SetHttpMethod("GET");
					this.http.SetPostData(body);
				}
				else if (EncodingHelper.EqualsIgnoreCase(method, "delete"))
				{
					this.http.SetHttpMethod("DELETE");
					this.http.SetPostData(body);
				}
				else if (EncodingHelper.EqualsIgnoreCase(method, "upload"))
				{
					if (OAuthValidator.IsNullOrEmpty(this.state.Boundary))
					{
						this.CreateBoundary();
					}
					this.http.SetHttpMethod("POST");
					this.http.SetContentType(NamespaceScopes.JoinStrings<string, string, string>("multipart/form-data; boundary=\"", this.state.Boundary, "\"", 265, 351));
					byte[] upload = new byte[0];
					int length = this.state.BoundaryBytes.Length;
					upload = HttpRequest2.Resize(upload, length);
					HttpRequest2.CopyInto(this.state.BoundaryBytes, upload, 0);
					if (this.state.FormFields != null && this.state.FormFields.GetSize() > 0)
					{
						byte[] fields = OAuthValidator.GetBytes(this.BuildMultipartFields(this.state.FormFields), this.charset);
						length = upload.Length;
						upload = HttpRequest2.Resize(upload, upload.Length + fields.Length);
						HttpRequest2.CopyInto(fields, upload, length);
					}
					if (this.state.FileParts != null && this.state.FileParts.Length > 0)
					{
						length = upload.Length;
						upload = HttpRequest2.Resize(upload, upload.Length + this.state.FileParts.Length);
						HttpRequest2.CopyInto(this.state.FileParts, upload, length);
					}
					length = upload.Length;
					upload = HttpRequest2.Resize(upload, length + 2);
					HttpRequest2.CopyInto(new byte[] { 45, 45 }, upload, length);
					this.http.SetPostData(upload);
				}
				// Tells the finally block whether the request failed, so it can interrupt the
				// connection when state.InterruptOnError is set.
				bool failed = false;
				string url = this.http.GetUrl();
				try
				{
					this.http.SetTransferLimit(this.transferLimit);
					// The request URL is passed through MaskSensitive before it reaches the log.
					if (!OAuthValidator.IsNullOrEmpty(this.logFile))
					{
						url = this.http.GetUrl();
						url = this.MaskSensitive(url);
						if (!OAuthValidator.IsNullOrEmpty(this.logConnectionId))
						{
							SharedLogFile.Find(this.logFile).WriteFormat(2, "[Connection: {0}]\t[Request] {1} {2}", new string[] { this.logConnectionId, FilterCriteria.ToUpperString<string>(method, 439, 'Ɣ'), url });
						}
						else
						{
							SharedLogFile.Find(this.logFile).WriteFormat(2, "[Request] {0} {1}", new string[] { FilterCriteria.ToUpperString<string>(method, 735, '˼'), url });
						}
					}
					// GET, HEAD and PUT have their own calls; every other method, including POST,
					// PATCH, DELETE and upload, goes through Post, and the method name set earlier
					// with SetHttpMethod decides what is actually sent.
					if (EncodingHelper.EqualsIgnoreCase(method, "get"))
					{
						this.http.Get(this.http.GetUrl());
					}
					else if (EncodingHelper.EqualsIgnoreCase(method, "head"))
					{
						this.http.Head(this.http.GetUrl());
					}
					else if (EncodingHelper.EqualsIgnoreCase(method, "put"))
					{
						this.http.Put(this.http.GetUrl());
					}
					else
					{
						this.http.Post(this.http.GetUrl());
					}
					// Body first, then headers, so ResponseText can pick the charset from the
					// parsed Content-Type.
					this.state.ResponseBytes = this.http.GetResponseBody();
					this.ParseResponseHeaders();
				}
				catch (System.Exception ex)
				{
					string message = OAuthValidator.GetErrorMessage(ex);
					failed = true;
					this.ThrowError(message, true);
				}
				finally
				{
					if (!OAuthValidator.IsNullOrEmpty(this.logFile))
					{
						if (!OAuthValidator.IsNullOrEmpty(this.logConnectionId))
						{
							SharedLogFile.Find(this.logFile).WriteFormat(2, "[Connection: {0}]\t[Response] {1}, {2} Bytes Transferred", new string[] { this.logConnectionId, this.http.GetStatusLine(), this.http.Config("BytesTransferred") });
						}
						else
						{
							SharedLogFile.Find(this.logFile).WriteFormat(2, "[Response] {0}, {1} Bytes Transferred", new string[] { this.http.GetStatusLine(), this.http.Config("BytesTransferred") });
						}
						TextBuilder log = new TextBuilder();
						if (!OAuthValidator.IsNullOrEmpty(this.logConnectionId))
						{
							log.Append("[Connection: ").Append(this.logConnectionId).Append("]\t");
						}
						log.Append("[Request]\r\n[HTTP Headers]\r\n");
						log.Append("HTTP Auth Scheme: ").Append(this.http.GetAuthScheme());
						log.Append("\r\nUser: ").Append(this.http.GetUser());
						// Each character of the password is replaced by "*", so only its length
						// shows; "abc" is logged as "***".
						log.Append("\r\nPassword: ").Append(OAuthValidator.RegexReplace(this.http.GetPassword(), ".", "*")).Append("\r\n");
						// Scheme 4 is the ntlm code from ApplyAuthentication; with no user and
						// password the log notes that cached credentials were used, and adds a
						// second note when the status was 401.
						if (this.http.GetAuthScheme() == 4 && OAuthValidator.IsNullOrEmpty(this.http.GetUser()) && OAuthValidator.IsNullOrEmpty(this.http.GetPassword()))
						{
							log.Append("NTLM: User and password were not specified, using credentials from the credential cache.\r\n");
							if (this.statusCode == 401)
							{
								log.Append("NTLM: The server requested authentication but credentials were not specified and none were found in credential cache.\r\n");
							}
						}
						// Scheme 5 is the negotiate code; the connection's Kerberos log is added.
						if (this.http.GetAuthScheme() == 5)
						{
							log.Append("\r\nKerberos: ").Append(this.http.Config("KerberosLog")).Append("\r\n");
						}
						log.Append(this.MaskSensitive(this.http.Config("SentHeaders")));
						// The request body is logged only at verbosity 1 or above. hideRequest
						// replaces it with a notice, and state.MaskRequestBody masks it with the
						// body masking mode of MaskSensitive.
						if (this.verbosity >= 1)
						{
							byte[] sent = this.http.GetPostData();
							if (sent != null)
							{
								if (this.hideRequest)
								{
									log.Append("Request may contain sensitive data and has been redacted.");
								}
								else
								{
									log.Append(this.state.MaskRequestBody ? this.MaskSensitive(OAuthValidator.DecodeText(sent), true) : OAuthValidator.DecodeText(sent));
								}
							}
						}
						log.Append("\r\n");
						SharedLogFile.Find(this.logFile).Write(3, LegacyKeyDecoder.ToText<object>(log, 186, 137));
						// The same builder is emptied and reused for the response block.
						log.SetLength(0);
						if (!OAuthValidator.IsNullOrEmpty(this.logConnectionId))
						{
							log.Append(NamespaceScopes.JoinStrings<string, string, string>("[Connection: ", this.logConnectionId, "]\t", 70, 16));
						}
						log.Append("[Response]\r\n[HTTP Headers]\r\n").Append(this.http.GetStatusLine()).Append("\r\n").Append(this.http.GetResponseHeaders());
						// The response body is left out when state.HideResponse is set and
						// otherwise is always passed through MaskSensitive.
						if (this.verbosity >= 1 && !this.state.HideResponse)
						{
							byte[] received = this.http.GetResponseBody();
							if (received != null)
							{
								log.Append(this.MaskSensitive(OAuthValidator.DecodeText(received)));
							}
						}
						SharedLogFile.Find(this.logFile).Write(3, LegacyKeyDecoder.ToText<object>(log, 440, 395));
					}
					// Each live exchange, successful or not, is appended to the generated test
					// file when that option is set.
					if (!OAuthValidator.IsNullOrEmpty(this.state.GenerateTestFile))
					{
						this.WriteTestFile(this.http, method);
					}
					if (failed && this.state.InterruptOnError)
					{
						this.http.Interrupt();
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(lockTarget);
			}
		}
		/// <summary>
		/// Always ends by throwing. With throwKnownErrors set, a status of 504, 502 or 429, the
		/// not-connected case with status 32000, or a message containing a timeout fragment throws
		/// a FilterCriteria whose code is the status as text. Next, message fragments in
		/// state.ErrorPatterns, empty by default, do the same. Everything else is turned by
		/// RecordWrapper.Build into a message using the body, the error paths and retry rules, and
		/// thrown as a WrappedBusException. For example status 429 throws FilterCriteria("429",
		/// message).
		/// </summary>
		private void ThrowError(string message, bool readResponse)
		{
			if (this.throwKnownErrors)
			{
				if (this.statusCode == 504)
				{
					throw new FilterCriteria("504", "Gateway Timeout");
				}
				if (this.statusCode == 502)
				{
					throw new FilterCriteria("502", "Bad Gateway");
				}
				if (this.statusCode == 429)
				{
					throw new FilterCriteria("429", message);
				}
				if (CharsetComparer.AreEqual<string, string>(message, "Action impossible while not connected.", '\r', 78) && CharsetComparer.AreEqual<string, string>(this.state.StatusText, "Could not establish connection.", 'Ž', 318) && this.statusCode == 32000)
				{
					// The status code is turned into text by concatenating it with an empty
					// string, so 32000 becomes "32000".
					throw new FilterCriteria(Mgf1Generator.Concat<object, object>(this.statusCode, "", 628, 'ȱ'), this.state.StatusText);
				}
				string[] knownErrors = HttpRequest2.timeoutErrors;
				for (int index = 0; index < knownErrors.Length; index++)
				{
					if (PacketBuffer.ContainsText<string, string>(message, knownErrors[index], 404, 'ǈ'))
					{
						throw new FilterCriteria(Mgf1Generator.Concat<object, object>(this.statusCode, "", 574, 'ɻ'), message);
					}
				}
			}
			string[] patterns = this.state.ErrorPatterns;
			for (int index = 0; index < patterns.Length; index++)
			{
				if (PacketBuffer.ContainsText<string, string>(message, patterns[index], 26, 'F'))
				{
					throw new FilterCriteria(Mgf1Generator.Concat<object, object>(this.statusCode, "", 301, 'Ũ'), message);
				}
			}
			// Live failures read the body from the connection; the replay passes false because
			// responseText already holds the recorded body.
			if (readResponse)
			{
				this.responseText = OAuthValidator.GetString(this.http.GetResponseBody(), this.charset);
			}
			// The errormessageencoding setting, when set, is passed in place of the response
			// Content-Type, and "500" is given as the default code.
			string error = RecordWrapper.Build(this.responseText, !OAuthValidator.IsNullOrEmpty(this.state.ErrorMessageEncoding) ? this.state.ErrorMessageEncoding : this.GetContentTypeHeader(), "500", message, this.errorMessagePaths, this.state.ErrorCodePaths, this.retryCriteria);
			throw new WrappedBusException(error);
		}
		/// <summary>
		/// Does nothing when the table is already filled or there are no raw headers, so callers
		/// can invoke it freely. Lines without ": ", such as the status line, are skipped. The name
		/// is the text before the first ": " and the value the text after it. Set-Cookie lines are
		/// left out because cookies arrive through OnCookieSet, and a repeated header name keeps
		/// its last value.
		/// </summary>
		private void ParseResponseHeaders()
		{
			if (this.responseHeaders.GetSize() != 0 || OAuthValidator.IsNullOrEmpty(this.http.GetResponseHeaders()))
			{
				return;
			}
			string[] lines = (string[])OAuthValidator.SplitString(this.http.GetResponseHeaders(), "\r\n");
			for (int index = 0; index < lines.Length; index++)
			{
				string line = lines[index];
				if (GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(line, ": ", 701, 734) > -1)
				{
					string value = EncodingHelper.SubstringFrom(line, GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(line, ": ", 792, 891) + 2);
					string name = EncodingHelper.SubstringRange(line, 0, GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(line, ": ", 302, 333));
					if (!EncodingHelper.EqualsIgnoreCase(name, "Set-Cookie"))
					{
						this.responseHeaders.Set(NodeContext.NormalizeCase<string>(name, 'Ƞ', 'Ɏ'), value);
					}
				}
			}
		}
		private string MaskSensitive(string text)
		{
			return this.MaskSensitive(text, false);
		}
		/// <summary>
		/// The sensitive names are copied into a new list before the call, and the connection's
		/// current content type is passed along; maskBody is true only when a request body is
		/// masked.
		/// </summary>
		private string MaskSensitive(string text, bool maskBody)
		{
			ListWrapper<string> parameters = new ListWrapper<string>();
			parameters.AddRange(this.sensitiveParams);
			return OAuthValidator.MaskSensitiveParams(parameters, text, this.http.GetContentType(), maskBody);
		}
		/// <summary>
		/// Builds the boundary from the ticks of the current time between two fixed marker strings.
		/// BoundaryBytes is "--" plus the boundary, encoded in the configured charset, and is the
		/// delimiter line used between multipart parts.
		/// </summary>
		private void CreateBoundary()
		{
			System.DateTime now = BlowfishTransform.GetTimestamp(999, 995);
			this.state.Boundary = NamespaceScopes.JoinStrings<string, string, string>("####MelmeTro.IHttpService.", AesEncryptor.ConvertLongToString(AesCipher3.GcmDecryptor.ComputeTicks(ref now, 951, 988), 465, 415), ".MelmeTro.IHttpService####", 407, 449);
			this.state.BoundaryBytes = OAuthValidator.GetBytes("--" + this.state.Boundary, this.charset);
		}
		/// <summary>
		/// Appends this exchange as a new record. A record is a settings line of " | "-separated
		/// entries, followed by blocks, each preceded by two newlines: request body, response
		/// headers, response body. Records are chained through NextData=N, where N is the 1-based
		/// line of the next record's settings line.
		/// </summary>
		private void WriteTestFile(NumberParser connection, string method)
		{
			string existing = "";
			bool fileExists = new FileReference(this.state.GenerateTestFile).Exists();
			if (fileExists)
			{
				existing = OAuthValidator.ReadAllText(this.state.GenerateTestFile);
			}
			string newLine = "\r\n";
			// Keeps the file's own line ending: CR LF if present, else LF if present. An existing
			// file with neither is left unchanged, and a new file uses CR LF.
			if (GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(existing, "\r\n", 698, 729) <= -1)
			{
				if (GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(existing, "\n", 667, 760) > -1)
				{
					newLine = "\n";
				}
				else if (fileExists)
				{
					return;
				}
			}
			int lineNumber = 1;
			int nextDataLine = 1;
			string[] lines = new string[0];
			if (fileExists)
			{
				lines = (string[])OAuthValidator.SplitString(existing, newLine);
			}
			TextBuilder output = new TextBuilder();
			for (int index = 0; index < lines.Length; index++)
			{
				string line = lines[index];
				if (lineNumber == nextDataLine)
				{
					string[] parts = (string[])OAuthValidator.SplitString(line, "|");
					for (int part = 0; part < parts.Length; part++)
					{
						if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(parts[part], '©', 'Ç'), "nextdata=", 'ƞ', 394))
						{
							// Skips the 9 characters of "nextdata=" and parses the rest strictly.
							nextDataLine = OAuthValidator.ParseIntStrict(EncodingHelper.SubstringFrom(parts[part], 9));
						}
					}
				}
				if (lineNumber == nextDataLine)
				{
					output.Append(line).Append(" | NextData=").Append(lines.Length + 3).Append(newLine);
				}
				else
				{
					output.Append(line).Append(newLine);
				}
				lineNumber++;
			}
			// Flags from the comma-separated generate-test-file parameters, compared after case
			// normalization. With no parameters, request and response lines are recorded. Empty
			// entries, such as one left by a trailing comma, are ignored, and any other unknown
			// entry throws before the file is changed.
			bool statusCodeLine = false;
			bool responseHeadersLines = false;
			bool responseLines = false;
			bool requestLines = false;
			bool validateUrl = false;
			bool validateMethod = false;
			bool caseInsensitive = false;
			bool ignoreOrder = false;
			bool encodeRequest = false;
			bool encodeResponse = false;
			string[] options = new string[0];
			if (!OAuthValidator.IsNullOrEmpty(this.state.GenerateTestFileParams))
			{
				options = (string[])OAuthValidator.SplitString(NodeContext.NormalizeCase<string>(this.state.GenerateTestFileParams, 'Ì', '¢'), ",");
			}
			if (options.Length == 0)
			{
				requestLines = true;
				responseLines = true;
			}
			for (int index = 0; index < options.Length; index++)
			{
				string option = options[index];
				if (CharsetComparer.AreEqual<string, string>(option, "statuscode", 'ϸ', 955))
				{
					statusCodeLine = true;
				}
				else if (CharsetComparer.AreEqual<string, string>(option, "responseheaders", 'ů', 300))
				{
					responseHeadersLines = true;
				}
				else if (CharsetComparer.AreEqual<string, string>(option, "responselines", '˛', 664))
				{
					responseLines = true;
				}
				else if (CharsetComparer.AreEqual<string, string>(option, "requestlines", 'Ϲ', 954))
				{
					requestLines = true;
				}
				else if (CharsetComparer.AreEqual<string, string>(option, "validateurl", 'ŭ', 302))
				{
					validateUrl = true;
				}
				else if (CharsetComparer.AreEqual<string, string>(option, "validatehttpmethod", 'Ȝ', 607))
				{
					validateMethod = true;
				}
				else if (CharsetComparer.AreEqual<string, string>(option, "ignoreorder", 'Ǖ', 406))
				{
					ignoreOrder = true;
				}
				else if (CharsetComparer.AreEqual<string, string>(option, "caseinsensitive", 'Ȱ', 627))
				{
					caseInsensitive = true;
				}
				else if (CharsetComparer.AreEqual<string, string>(option, "encoderequest", 'Α', 978))
				{
					encodeRequest = true;
				}
				else if (CharsetComparer.AreEqual<string, string>(option, "encoderesponse", '˛', 664))
				{
					encodeResponse = true;
				}
				else if (!OAuthValidator.IsNullOrEmpty(option))
				{
					throw new WrappedBusException(FeedbackTransformBase.JoinParts<string, string>("Unknown GenerateHTTPTestFileParam: ", option, 'Ų', 365));
				}
			}
			TextBuilder settings = new TextBuilder();
			TextBuilder data = new TextBuilder();
			// After the copy loop lineNumber is one past the existing lines; adding 2 accounts for
			// the two blank lines written before the new record, so it becomes the new settings
			// line's number (1 for a new file).
			if (fileExists)
			{
				lineNumber += 2;
			}
			if (validateMethod)
			{
				if (settings.GetLength() > 0)
				{
					settings.Append(" | ");
				}
				settings.Append("ValidateHTTPMethod=").Append(FilterCriteria.ToUpperString<string>(method, 966, 'ϥ'));
			}
			if (requestLines)
			{
				string request = null;
				if (encodeRequest)
				{
					if (this.postBytes != null)
					{
						request = OAuthValidator.ToBase64(this.postBytes);
					}
					else
					{
						request = OAuthValidator.EncodeBase64Text(this.postText);
					}
				}
				else
				{
					request = OAuthValidator.GetString(this.postBytes, this.charset);
					if (OAuthValidator.IsNullOrEmpty(request))
					{
						request = this.postText;
					}
				}
				if (FileReadStream.GetStringLength<string>(ByteBuffer.DecodeOrTrim<string>(OAuthValidator.Coalesce(request, ""), 859, 860), 33, '0') > 0 && !this.hideRequest)
				{
					lineNumber += 2;
					if (settings.GetLength() > 0)
					{
						settings.Append(" | ");
					}
					int count = OAuthValidator.SplitLines(OAuthValidator.Coalesce(request, ""), false, newLine, false).Length - 1;
					settings.Append("RequestLines=").Append(lineNumber).Append(",").Append(lineNumber + count);
					data.Append(FeedbackTransformBase.JoinParts<string, string>(newLine, newLine, 'ǐ', 463)).Append(OAuthValidator.Coalesce(request, ""));
					lineNumber += count;
					// Chooses how the replay will compare the body: XML when the trimmed text
					// starts with "<", JSON when it starts with "{", otherwise TEXT.
					string kind = "TEXT";
					if (KeyFileReader.MatchesPrefix<string, string>(ByteBuffer.DecodeOrTrim<string>(OAuthValidator.Coalesce(request, ""), 124, 123), "<", 'Ȍ', 536))
					{
						kind = "XML";
					}
					else if (KeyFileReader.MatchesPrefix<string, string>(ByteBuffer.DecodeOrTrim<string>(OAuthValidator.Coalesce(request, ""), 317, 314), "{", 'ɶ', 610))
					{
						kind = "JSON";
					}
					if (settings.GetLength() > 0)
					{
						settings.Append(" | ");
					}
					settings.Append("ValidateRequest=").Append(kind);
					if (encodeRequest)
					{
						settings.Append(" | ");
						settings.Append("EncodeRequest");
					}
				}
				else
				{
					if (settings.GetLength() > 0)
					{
						settings.Append(" | ");
					}
					// An empty or hidden request is written as -1,-1, which the replay reads as
					// having no request block to check.
					settings.Append("RequestLines=-1,-1");
				}
			}
			if (statusCodeLine)
			{
				// Takes the second space-separated token of the status line, so "HTTP/1.1 404 Not
				// Found" records StatusCode=404.
				string[] statusParts = (string[])OAuthValidator.SplitNonEmpty(connection.GetStatusLine(), true, " ");
				if (statusParts.Length >= 2)
				{
					if (settings.GetLength() > 0)
					{
						settings.Append(" | ");
					}
					settings.Append("StatusCode=").Append(statusParts[1]);
				}
			}
			// Response headers are recorded trimmed and use the same two-line offset and inclusive
			// line range as the request block.
			if (responseHeadersLines && !this.state.HideResponse)
			{
				lineNumber += 2;
				if (settings.GetLength() > 0)
				{
					settings.Append(" | ");
				}
				string headers = ByteBuffer.DecodeOrTrim<string>(connection.GetResponseHeaders(), 663, 656);
				int count = OAuthValidator.SplitString(headers, newLine).Length - 1;
				settings.Append("ResponseHeaders=").Append(lineNumber).Append(",").Append(lineNumber + count);
				data.Append(FeedbackTransformBase.JoinParts<string, string>(newLine, newLine, 'ϭ', 1010)).Append(headers);
				lineNumber += count;
			}
			// The response body is recorded base64-encoded when encodeResponse is set, and is
			// skipped like the headers when state.HideResponse is set.
			if (responseLines && !this.state.HideResponse)
			{
				lineNumber += 2;
				if (settings.GetLength() > 0)
				{
					settings.Append(" | ");
				}
				string response = "";
				if (encodeResponse)
				{
					response = OAuthValidator.ToBase64(connection.GetResponseBody());
				}
				else
				{
					response = OAuthValidator.DecodeText(connection.GetResponseBody());
				}
				int count = OAuthValidator.SplitString(response, newLine).Length - 1;
				settings.Append("ResponseLines=").Append(lineNumber).Append(",").Append(lineNumber + count);
				if (encodeResponse)
				{
					settings.Append(" | ");
					settings.Append("EncodeResponse");
				}
				data.Append(FeedbackTransformBase.JoinParts<string, string>(newLine, newLine, '\u0012', 13)).Append(response);
				lineNumber += count;
			}
			if (ignoreOrder)
			{
				if (settings.GetLength() > 0)
				{
					settings.Append(" | ");
				}
				settings.Append("IgnoreOrder");
			}
			if (caseInsensitive)
			{
				if (settings.GetLength() > 0)
				{
					settings.Append(" | ");
				}
				settings.Append("CaseInsensitive");
			}
			if (validateUrl)
			{
				if (settings.GetLength() > 0)
				{
					settings.Append(" | ");
				}
				// A "|" in the URL is written as %7C because "|" separates the settings; the
				// replay turns it back.
				settings.Append("ValidateURL=").Append(OAuthValidator.ReplaceText(connection.GetUrl(), "|", "%7C"));
			}
			if (fileExists)
			{
				output.Append(newLine + newLine);
			}
			output.Append(settings.ToString()).Append(data.ToString());
			// The whole file is deleted and written again with the old lines, the new NextData
			// link and the new record.
			OAuthValidator.DeleteFile(this.state.GenerateTestFile);
			OAuthValidator.WriteAllText(output.ToString(), this.state.GenerateTestFile);
		}
		/// <summary>
		/// Stands in for the network call. It picks the record at the current sequence position,
		/// reads its settings, checks URL, method and request body against them, and then loads the
		/// recorded headers, body and status as if they had been received. Any failure resets the
		/// sequence and is rethrown as an RSBException.
		/// </summary>
		private void ValidateAgainstTestFile(string method)
		{
			string content = OAuthValidator.ReadAllText(this.testFile);
			string newLine = "\r\n";
			// Same line-ending detection as WriteTestFile, except that a file with no line break
			// sets newLine to an empty string and the settings walk is skipped.
			if (GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(content, "\r\n", 872, 779) <= -1)
			{
				if (GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(content, "\n", 945, 978) > -1)
				{
					newLine = "\n";
				}
				else
				{
					newLine = "";
				}
			}
			string requestType = "xml";
			int headersStart = -1;
			int headersEnd = -1;
			int requestStart = -1;
			int requestEnd = -1;
			int responseStart = -1;
			int responseEnd = -1;
			string expectedStatus = "";
			string expectedUrl = "";
			string expectedMethod = "";
			bool caseSensitive = true;
			bool ignoreOrder = false;
			bool encodeRequest = false;
			bool encodeResponse = false;
			string[] lines = (string[])OAuthValidator.SplitLines(content, false, newLine, false);
			try
			{
				if (FileReadStream.GetStringLength<string>(newLine, 271, 'Ğ') > 0)
				{
					int lineIndex = 0;
					int hops = 0;
					string[] parts = null;
					while (true)
					{
						if (lineIndex >= lines.Length)
						{
							throw new WrappedBusException(FileWriterStream.ConcatStrings<object, object, object>("The working line: ", lineIndex, " is greater than file lines.", 172, 163));
						}
						parts = (string[])OAuthValidator.SplitString(lines[lineIndex], "|");
						for (int index = 0; index < parts.Length; index++)
						{
							// Turns the %7C written by WriteTestFile back into "|".
							parts[index] = OAuthValidator.ReplaceText(parts[index], "%7C", "|");
						}
						if (HttpRequest2.testSequence > 0 && hops != HttpRequest2.testSequence && PacketBuffer.ContainsText<string, string>(NodeContext.NormalizeCase<string>(lines[lineIndex], 'Ϟ', 'ΰ'), "nextdata=", 205, '\u0091'))
						{
							for (int index = 0; index < parts.Length; index++)
							{
								string part = parts[index];
								if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(part, '1', '_'), "nextdata=", 'Ρ', 949))
								{
									lineIndex = OAuthValidator.ParseIntStrict(EncodingHelper.SubstringFrom(part, 9)) - 1;
									hops++;
									break;
								}
							}
						}
						else
						{
							if (hops == HttpRequest2.testSequence && PacketBuffer.ContainsText<string, string>(NodeContext.NormalizeCase<string>(lines[lineIndex], 'ō', 'ģ'), "nextdata=", 227, '¿'))
							{
								HttpRequest2.testSequence++;
							}
							else
							{
								HttpRequest2.ResetSequence();
							}
							break;
						}
					}
					// Each setting is trimmed and matched on its normalized prefix; the substring
					// offsets are the prefix lengths, for example 13 for "requestlines=". A range
					// is read only when a comma follows the first character and comes before the
					// end, so "RequestLines=9,11" gives start 9 and end 11.
					for (int index = 0; index < parts.Length; index++)
					{
						parts[index] = ByteBuffer.DecodeOrTrim<string>(parts[index], 320, 327);
						if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(parts[index], 'ʯ', 'ˁ'), "requestlines=", 'Ŕ', 320))
						{
							parts[index] = FirewallSettings.ExtractSubstring<string>(parts[index], 13, '±', '\u0092');
							if (GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 363, 264) > 0 && GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 990, 957) < FileReadStream.GetStringLength<string>(parts[index], 160, '±'))
							{
								requestStart = OAuthValidator.ParseIntStrict(SafeContentsSet.ExtractSubstring<string>(parts[index], 0, GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 873, 778), 156, 243));
								requestEnd = OAuthValidator.ParseIntStrict(FirewallSettings.ExtractSubstring<string>(parts[index], GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 1018, 921) + 1, '̺', '̙'));
							}
						}
						else if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(parts[index], 'ʣ', 'ˍ'), "responselines=", '́', 789))
						{
							parts[index] = FirewallSettings.ExtractSubstring<string>(parts[index], 14, '¦', '\u0085');
							if (GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 102, 5) > 0 && GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 269, 366) < FileReadStream.GetStringLength<string>(parts[index], 990, 'Ϗ'))
							{
								responseStart = OAuthValidator.ParseIntStrict(SafeContentsSet.ExtractSubstring<string>(parts[index], 0, GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 377, 282), 204, 163));
								responseEnd = OAuthValidator.ParseIntStrict(FirewallSettings.ExtractSubstring<string>(parts[index], GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 473, 442) + 1, 'ȳ', 'Ȑ'));
							}
						}
						else if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(parts[index], '̇', 'ͩ'), "responseheaders=", 'Þ', 202))
						{
							parts[index] = FirewallSettings.ExtractSubstring<string>(parts[index], 16, 'ϥ', 'φ');
							if (GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 512, 611) > 0 && GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 875, 776) < FileReadStream.GetStringLength<string>(parts[index], 715, '˚'))
							{
								headersStart = OAuthValidator.ParseIntStrict(SafeContentsSet.ExtractSubstring<string>(parts[index], 0, GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 162, 193), 574, 593));
								headersEnd = OAuthValidator.ParseIntStrict(FirewallSettings.ExtractSubstring<string>(parts[index], GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(parts[index], ",", 295, 324) + 1, 'ǿ', 'ǜ'));
							}
						}
						else if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(parts[index], 'ϰ', 'Ξ'), "validaterequest=", 'ƍ', 409))
						{
							requestType = FirewallSettings.ExtractSubstring<string>(parts[index], 16, '²', '\u0091');
						}
						else if (CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(parts[index], 'ʆ', '˨'), "caseinsensitive", '¬', 239))
						{
							caseSensitive = false;
						}
						else if (CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(parts[index], '˛', 'ʵ'), "ignoreorder", 'Ğ', 349))
						{
							ignoreOrder = true;
						}
						else if (CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(parts[index], 'ʹ', '̚'), "encoderequest", 'Ɏ', 525))
						{
							encodeRequest = true;
						}
						else if (CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(parts[index], '\u008C', 'â'), "encoderesponse", 'ͬ', 815))
						{
							encodeResponse = true;
						}
						else if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(parts[index], 'Ǻ', 'Ɣ'), "statuscode=", 'T', 64))
						{
							expectedStatus = FirewallSettings.ExtractSubstring<string>(parts[index], 11, 'Ø', 'û');
						}
						else if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(parts[index], 'h', '\u0006'), "validateurl=", 'Ñ', 197))
						{
							expectedUrl = FirewallSettings.ExtractSubstring<string>(parts[index], 12, 'x', '[');
						}
						else if (KeyFileReader.MatchesPrefix<string, string>(NodeContext.NormalizeCase<string>(parts[index], '¦', 'È'), "validatehttpmethod=", 'ɯ', 635))
						{
							expectedMethod = FirewallSettings.ExtractSubstring<string>(parts[index], 19, 'Á', 'â');
						}
					}
				}
				TextBuilder expectedRequest = new TextBuilder();
				TextBuilder response = new TextBuilder();
				bool hasRequest = false;
				// Compares state.Url, without any query string Send would add, with the recorded
				// URL. The parts before "?" must match after URL-decoding. Query parameters are
				// split on "&" and decoded, their counts must match, and every expected parameter
				// must be among the submitted ones, in any order, so "?a=1&b=2" accepts
				// "?b=2&a=1".
				if (!OAuthValidator.IsNullOrEmpty(expectedUrl))
				{
					TypedList<string> submittedParams = new TypedList<string>();
					TypedList<string> expectedParams = new TypedList<string>();
					string expectedBase = expectedUrl;
					string submittedBase = this.state.Url;
					if (EcKeyBase.IndexOfChar<string>(expectedUrl, '?', 877, 790) > 0 && FileReadStream.GetStringLength<string>(expectedUrl, 708, '˕') > EcKeyBase.IndexOfChar<string>(expectedUrl, '?', 1001, 914))
					{
						string query = EncodingHelper.SubstringFrom(expectedUrl, EcKeyBase.IndexOfChar<string>(expectedUrl, '?', 759, 652) + 1);
						expectedParams = (TypedList<string>)OAuthValidator.ToList(OAuthValidator.SplitString(query, "&"));
						for (int index = 0; index < expectedParams.GetCount(); index++)
						{
							expectedParams.InsertAt(OAuthValidator.UrlDecode((string)ListAccessor.GetElement<ArrayList>(expectedParams, index, 568, 571)), index);
						}
						expectedBase = EncodingHelper.SubstringRange(expectedUrl, 0, EcKeyBase.IndexOfChar<string>(expectedUrl, '?', 427, 464));
					}
					if (EcKeyBase.IndexOfChar<string>(submittedBase, '?', 276, 367) > 0 && FileReadStream.GetStringLength<string>(submittedBase, 604, 'ɍ') > EcKeyBase.IndexOfChar<string>(submittedBase, '?', 388, 511))
					{
						string query = EncodingHelper.SubstringFrom(submittedBase, EcKeyBase.IndexOfChar<string>(submittedBase, '?', 152, 227) + 1);
						submittedParams = (TypedList<string>)OAuthValidator.ToList(OAuthValidator.SplitString(query, "&"));
						for (int index = 0; index < submittedParams.GetCount(); index++)
						{
							submittedParams.InsertAt(OAuthValidator.UrlDecode((string)ListAccessor.GetElement<ArrayList>(submittedParams, index, 1008, 1011)), index);
						}
						submittedBase = EncodingHelper.SubstringRange(submittedBase, 0, EcKeyBase.IndexOfChar<string>(submittedBase, '?', 176, 203));
					}
					if (!CharsetComparer.AreEqual<string, string>(OAuthValidator.UrlDecode(submittedBase), OAuthValidator.UrlDecode(expectedBase), '͘', 795))
					{
						throw new WrappedBusException(DesEncryptor2.ConcatToString<string, string, string, string>("The submitted url does not match the expected url.\r\nSubmitted ", this.state.Url, ".\r\nExpected ", expectedUrl, 397, 409));
					}
					if (submittedParams.GetCount() != expectedParams.GetCount())
					{
						throw new WrappedBusException(DesEncryptor2.ConcatToString<string, string, string, string>("The number of submitted parameters does not match the expected parameters.\r\nSubmitted ", this.state.Url, ".\r\nExpected ", expectedUrl, 862, 842));
					}
					TextBuilder missing = new TextBuilder();
					for (int index = 0; index < expectedParams.GetCount(); index++)
					{
						if (!CipherHelper.CheckContains<object, ArrayList>(submittedParams, expectedParams.GetItem(index), 277, 'ň'))
						{
							missing.Append(FeedbackTransformBase.JoinParts<string, string>(missing.GetLength() > 0 ? "&" : "", expectedParams.GetItem(index), 'Ɏ', 593));
						}
					}
					if (missing.GetLength() > 0)
					{
						throw new WrappedBusException(NamespaceScopes.JoinStrings<string, string, string>("The submitted parameters do not match the expected parameters.\r\nMissing parameters include ", LegacyKeyDecoder.ToText<object>(missing, 556, 543), ".", 857, 783));
					}
				}
				// Checked ignoring case and only when the record names a method; the method is the
				// one passed to Send.
				if (!OAuthValidator.IsNullOrEmpty(expectedMethod) && !EncodingHelper.EqualsIgnoreCase(expectedMethod, method))
				{
					throw new WrappedBusException(InfoBuilder.Join(new string[] { "The submitted method does not match the expected method. Submitted ", method, ". Expected ", expectedMethod, "." }, 'ʳ', 659));
				}
				// Ranges are 1-based and inclusive: the start must be at least 1, the end at least
				// the start, and the end no later than the last line, or the test is reported as
				// misconfigured. Each selected line is joined with a trailing CR LF.
				if (requestEnd > -1 || requestStart > -1)
				{
					hasRequest = true;
					if (requestEnd <= requestStart - 1 || requestStart - 1 <= -1 || requestEnd > lines.Length)
					{
						throw new WrappedBusException("There is a problem with the test. Please make sure the RequestLines are set properly.");
					}
					for (int index = requestStart - 1; index < requestEnd; index++)
					{
						expectedRequest.Append(FeedbackTransformBase.JoinParts<string, string>(lines[index], "\r\n", 'ʱ', 686));
					}
				}
				// Each recorded header line is split at its first ": ", stored in the response
				// header table and set on the connection; any failure on a line is reported as a
				// malformed test.
				if (headersEnd > -1 || headersStart > -1)
				{
					if (headersEnd <= headersStart - 1 || headersStart - 1 <= -1 || headersEnd > lines.Length)
					{
						throw new WrappedBusException("There is a problem with the test. Please make sure the ResponseHeaders are set properly.");
					}
					for (int index = headersStart - 1; index < headersEnd; index++)
					{
						string header = lines[index];
						try
						{
							string name = EncodingHelper.SubstringRange(header, 0, GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(header, ": ", 453, 422));
							string value = EncodingHelper.SubstringFrom(header, GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(header, ": ", 542, 637) + 2);
							this.responseHeaders.Set(NodeContext.NormalizeCase<string>(name, 'Į', 'ŀ'), value);
							this.http.SetHeader(NodeContext.NormalizeCase<string>(name, 'ˆ', 'ʨ'), value);
						}
						catch (System.Exception)
						{
							throw new WrappedBusException("There is a problem with the test. Please make sure the ResponseHeaders are specified properly.");
						}
					}
				}
				if (responseEnd > -1 || responseStart > -1)
				{
					if (responseEnd <= responseStart - 1 || responseStart - 1 <= -1 || responseEnd > lines.Length)
					{
						throw new WrappedBusException("There is a problem with the test. Please make sure the ResponseLines are set properly.");
					}
					for (int index = responseStart - 1; index < responseEnd; index++)
					{
						response.Append(FeedbackTransformBase.JoinParts<string, string>(lines[index], "\r\n", 'č', 274));
					}
				}
				// Defaults to an empty string when no request range was given; the comparison
				// below runs only when hasRequest is set.
				string expectedText = LegacyKeyDecoder.ToText<object>(expectedRequest, 185, 138);
				if (hasRequest)
				{
					// A record that expects a request body fails when neither postText nor
					// postBytes was set.
					if (OAuthValidator.IsNullOrEmpty(this.postText) && this.postBytes == null)
					{
						throw new WrappedBusException("Component failed to submit postdata when postdata was expected.");
					}
					// URL bodies are trimmed and URL-decoded on both sides and then compared as
					// text; postText itself is replaced by its decoded form.
					if (CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(requestType, '̍', 'ͣ'), "url", 'ǻ', 440))
					{
						expectedText = OAuthValidator.UrlDecode(ByteBuffer.DecodeOrTrim<string>(expectedText, 567, 560));
						this.postText = OAuthValidator.UrlDecode(ByteBuffer.DecodeOrTrim<string>(this.postText, 610, 613));
						requestType = "text";
					}
					// Without a ValidateRequest setting the type stays "xml". Both texts are
					// loaded into CertificateStoreReader objects positioned at "/[1]", and
					// CompareXml then walks the two trees together.
					if (CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(requestType, '\u001A', 't'), "xml", 'ώ', 909))
					{
						CertificateStoreReader submitted = new CertificateStoreReader();
						CertificateStoreReader expected = new CertificateStoreReader();
						submitted.FindByOid("ResolveXPathOnSet=false");
						expected.FindByOid("ResolveXPathOnSet=false");
						submitted.RemoveExtension(this.postText);
						expected.RemoveExtension(expectedText);
						submitted.SetFilter("/[1]");
						expected.SetFilter("/[1]");
						this.CompareXml(submitted, expected, caseSensitive, ignoreOrder);
					}
					else if (CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(requestType, '\u0082', 'ì'), "json", '˨', 683))
					{
						ExtensionListReader submitted = new ExtensionListReader();
						ExtensionListReader expected = new ExtensionListReader();
						submitted.LoadEntries(this.postText);
						expected.LoadEntries(expectedText);
						submitted.SetXPath("/");
						expected.SetXPath("/");
						this.CompareJson(submitted, expected, caseSensitive, ignoreOrder);
					}
					else if (CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(requestType, 'Ě', 'Ŵ'), "ndjson", 'Ǻ', 441))
					{
						string[] submittedLines = (string[])OAuthValidator.SplitNonEmpty(this.postText, true, "\n");
						string[] expectedLines = (string[])OAuthValidator.SplitNonEmpty(expectedText, true, "\n");
						if (submittedLines.Length != expectedLines.Length)
						{
							throw new WrappedBusException("Unable to validate NDJSON request.  The number of submitted lines does not match the number of lines in the file.");
						}
						for (int index = 0; index < submittedLines.Length; index++)
						{
							ExtensionListReader submitted = new ExtensionListReader();
							ExtensionListReader expected = new ExtensionListReader();
							submitted.LoadEntries(submittedLines[index]);
							expected.LoadEntries(expectedLines[index]);
							submitted.SetXPath("/");
							expected.SetXPath("/");
							this.CompareJson(submitted, expected, caseSensitive, ignoreOrder);
						}
					}
					else if (requestType.ToLower().Equals("text"))
					{
						string submittedText = null;
						if (encodeRequest)
						{
							if (this.postBytes != null)
							{
								submittedText = OAuthValidator.ToBase64(this.postBytes);
							}
							else
							{
								submittedText = OAuthValidator.EncodeBase64Text(this.postText.Trim());
							}
						}
						else
						{
							submittedText = OAuthValidator.GetString(this.postBytes, this.charset);
							if (OAuthValidator.IsNullOrEmpty(submittedText))
							{
								submittedText = this.postText.Trim();
							}
						}
						if (!expectedText.Trim().Equals(submittedText))
						{
							throw new WrappedBusException("The submitted request text does not match the expected request text.\r\nSubmitted: " + submittedText + ".\r\nExpected: " + expectedText.Trim());
						}
					}
					else
					{
						throw new WrappedBusException("Unable to validate a request of type " + requestType + ". Only XML, JSON, NDJSON, and TEXT are currently supported.");
					}
				}
				// The recorded lines, each followed by CR LF, become responseText; the bytes are
				// base64-decoded when EncodeResponse is set and otherwise UTF-8 encoded.
				this.responseText = response.ToString();
				if (encodeResponse)
				{
					this.state.ResponseBytes = OAuthValidator.FromBase64(this.responseText);
				}
				else
				{
					this.state.ResponseBytes = OAuthValidator.GetUtf8Bytes(this.responseText);
				}
				// Feeds the recorded body to the listener in 1024-byte chunks, as a live download
				// would. A 2500-byte body gives chunks of 1024, 1024 and 452 bytes, each with
				// direction 1 and percent 10, followed by OnChunk(1); an empty body gives only
				// OnChunk.
				if (this.state.Listener != null)
				{
					int start = 0;
					int end = 0;
					while (end < this.state.ResponseBytes.Length)
					{
						start = end;
						end += end + 1024 < this.state.ResponseBytes.Length ? 1024 : this.state.ResponseBytes.Length - end;
						byte[] chunk = new byte[end - start];
						for (int index = 0; index < chunk.Length; index++)
						{
							chunk[index] = this.state.ResponseBytes[start + index];
						}
						this.state.Listener.OnData(1, end - start, 10, chunk);
					}
					this.state.Listener.OnChunk(1);
				}
				// The recorded status becomes the status code, 200 if it cannot be parsed. A
				// status not starting with "2", for example "404", goes through ThrowError with
				// "HTTP protocol error: 404" and uses the recorded body already in responseText.
				if (!OAuthValidator.IsNullOrEmpty(expectedStatus))
				{
					this.statusCode = OAuthValidator.ParseInt(expectedStatus, 200);
					if (!expectedStatus.StartsWith("2"))
					{
						string error = "HTTP protocol error: " + expectedStatus;
						this.ThrowError(error, false);
					}
				}
			}
			catch (System.Exception ex)
			{
				HttpRequest2.ResetSequence();
				throw new MelmeTro.RSBException("Validate HTTP Request", ex.Message);
			}
		}
		/// <summary>
		/// Compares the current elements of both readers, then recurses into their children. In
		/// order it checks the name and prefix (exactly, or after case normalization when
		/// caseSensitive is false), the child and attribute counts, each attribute's name, prefix
		/// and value by position, and the element value. The first difference throws with a message
		/// naming the element.
		/// </summary>
		private void CompareXml(CertificateStoreReader submitted, CertificateStoreReader expected, bool caseSensitive, bool ignoreOrder)
		{
			bool matches = (caseSensitive || CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(expected.ReadTitle(), 'Ȧ', 'Ɉ'), NodeContext.NormalizeCase<string>(submitted.ReadTitle(), 'N', ' '), '˛', 664)) && (!caseSensitive || CharsetComparer.AreEqual<string, string>(expected.ReadTitle(), submitted.ReadTitle(), 'Ŭ', 303));
			if (!matches)
			{
				throw new WrappedBusException(DesEncryptor2.ConcatToString<string, string, string, string>("Element names do not match. Expected ", expected.ReadTitle(), " but found ", submitted.ReadTitle(), 708, 720));
			}
			matches = (caseSensitive || CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(expected.ReadFilter(), 'Ŵ', 'Ě'), NodeContext.NormalizeCase<string>(submitted.ReadFilter(), 'ū', 'ą'), '\u009C', 223)) && (!caseSensitive || CharsetComparer.AreEqual<string, string>(expected.ReadFilter(), submitted.ReadFilter(), 'ʠ', 739));
			if (!matches)
			{
				throw new WrappedBusException(InfoBuilder.Join(new string[] { "Prefixes do not match. For element ", expected.ReadTitle(), " expected prefix ", expected.ReadFilter(), " but found ", submitted.ReadFilter() }, 'ʁ', 673));
			}
			if (expected.GetTotal() != submitted.GetTotal())
			{
				throw new WrappedBusException(NamespaceScopes.JoinStrings<string, string, string>("Children count does not match for element ", expected.ReadTitle(), ".", 698, 748));
			}
			if (expected.GetSize() != submitted.GetSize())
			{
				throw new WrappedBusException(NamespaceScopes.JoinStrings<string, string, string>("Attribute count does not match for element ", expected.ReadTitle(), ".", 397, 475));
			}
			for (int index = 0; index < expected.GetSize(); index++)
			{
				// Attribute names and prefixes follow caseSensitive, but attribute values below
				// are always compared exactly.
				matches = (!caseSensitive || CharsetComparer.AreEqual<string, string>(expected.GetEncoding(index), submitted.GetEncoding(index), '͒', 785)) && (caseSensitive || CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(expected.GetEncoding(index), 'ʂ', 'ˬ'), NodeContext.NormalizeCase<string>(submitted.GetEncoding(index), 'ɘ', 'ȶ'), 'ō', 270));
				if (!matches)
				{
					throw new WrappedBusException(InfoBuilder.Join(new string[] { "Attributes do not match for element ", expected.ReadTitle(), ". Expected attribute named ", expected.GetEncoding(index), " but instead found ", submitted.GetEncoding(index), "." }, 'ϼ', 988));
				}
				matches = (!caseSensitive || CharsetComparer.AreEqual<string, string>(expected.GetOid(index), submitted.GetOid(index), 'Ȑ', 595)) && (caseSensitive || CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(expected.GetOid(index), 'Ű', 'Ğ'), NodeContext.NormalizeCase<string>(submitted.GetOid(index), 'W', '9'), 'ɤ', 551));
				if (!matches)
				{
					throw new WrappedBusException(InfoBuilder.Join(new string[] { "Attribute prefixes do not match for element ", expected.ReadTitle(), " attribute ", expected.GetEncoding(index), ". Expected prefix ", expected.GetOid(index), " but instead found ", submitted.GetOid(index), "." }, 'ϥ', 965));
				}
				if (!CharsetComparer.AreEqual<string, string>(expected.GetValueText(index), submitted.GetValueText(index), 'ī', 360))
				{
					throw new WrappedBusException(InfoBuilder.Join(new string[] { "Attribute values do not match for element ", expected.ReadTitle(), " attribute ", expected.GetEncoding(index), ". Expected value ", expected.GetValueText(index), " but instead found ", submitted.GetValueText(index), "." }, 'ť', 325));
				}
			}
			// An expected value of "*" accepts any submitted value.
			if (!(CharsetComparer.AreEqual<string, string>(expected.ReadUsage(), "*", 'ɡ', 546) || CharsetComparer.AreEqual<string, string>(expected.ReadUsage(), submitted.ReadUsage(), 'R', 17)))
			{
				throw new WrappedBusException(InfoBuilder.Join(new string[] { "Element values do not match. Expected element ", expected.ReadTitle(), " to have value ", expected.ReadUsage(), ", but instead found ", submitted.ReadUsage(), "." }, 'Ϩ', 968));
			}
			for (int index = 0; index < expected.GetTotal(); index++)
			{
				string expectedPath = expected.ReadEncoding();
				string submittedPath = submitted.ReadEncoding();
				expected.SetFilter(ErrorText.Concat(new object[] { expectedPath, "/[", index + 1, "]" }, 640, 680));
				// The submitted child count is read while its filter still points at the parent,
				// because moving the filter to a child changes what GetTotal reports.
				int submittedChildren = submitted.GetTotal();
				submitted.SetFilter(ErrorText.Concat(new object[] { submittedPath, "/[", index + 1, "]" }, 981, 1021));
				// With ignoreOrder, when the child at the same position has another name, the
				// first submitted child with the expected name (ignoring case) is used instead, so
				// several children with the same name are all compared against that first match.
				// If none has the name, the comparison fails.
				if (ignoreOrder && !OAuthValidator.EqualsNoCase(submitted.ReadTitle(), expected.ReadTitle()))
				{
					bool found = false;
					for (int candidate = 0; candidate < submittedChildren; candidate++)
					{
						submitted.SetFilter(string.Concat(new object[] { submittedPath, "/[", candidate + 1, "]" }));
						if (OAuthValidator.EqualsNoCase(submitted.ReadTitle(), expected.ReadTitle()))
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						throw new WrappedBusException("Element name not found in submitted xml. Expected " + expected.ReadTitle() + " but could not find it.");
					}
				}
				this.CompareXml(submitted, expected, caseSensitive, ignoreOrder);
				// Both filters go back to their parent paths so the next iteration indexes
				// children from the right parent.
				expected.SetFilter(expectedPath);
				submitted.SetFilter(submittedPath);
			}
		}
		/// <summary>
		/// Same recursive walk as CompareXml for JSON: names follow caseSensitive, child counts
		/// must match, and node values are always compared exactly. Children are paired by position
		/// unless ignoreOrder finds a better match.
		/// </summary>
		private void CompareJson(ExtensionListReader submitted, ExtensionListReader expected, bool caseSensitive, bool ignoreOrder)
		{
			bool matches = (caseSensitive || CharsetComparer.AreEqual<string, string>(NodeContext.NormalizeCase<string>(expected.GetNodeName(), 'ü', '\u0092'), NodeContext.NormalizeCase<string>(submitted.GetNodeName(), '˖', 'ʸ'), 'ʱ', 754)) && (!caseSensitive || CharsetComparer.AreEqual<string, string>(expected.GetNodeName(), submitted.GetNodeName(), 'ȯ', 620));
			if (!matches)
			{
				throw new WrappedBusException(DesEncryptor2.ConcatToString<string, string, string, string>("Element names do not match. Expected ", expected.GetNodeName(), " but found ", submitted.GetNodeName(), 782, 794));
			}
			if (expected.GetChildCount() != submitted.GetChildCount())
			{
				throw new WrappedBusException(NamespaceScopes.JoinStrings<string, string, string>("Children count does not match for element ", expected.GetNodeName(), ".", 40, 126));
			}
			if (!CharsetComparer.AreEqual<string, string>(expected.GetNodeValue(), submitted.GetNodeValue(), 'Ǒ', 402))
			{
				throw new WrappedBusException(InfoBuilder.Join(new string[] { "Element values do not match. Expected element ", expected.GetNodeName(), " to have value ", expected.GetNodeValue(), ", but instead found ", submitted.GetNodeValue(), "." }, ']', 125));
			}
			for (int index = 0; index < expected.GetChildCount(); index++)
			{
				string path = expected.GetXPath();
				expected.SetXPath(ErrorText.Concat(new object[] { path, "/[", index + 1, "]" }, 294, 270));
				submitted.SetXPath(ErrorText.Concat(new object[] { path, "/[", index + 1, "]" }, 992, 968));
				// Children line up when their names match ignoring case; for unnamed nodes such as
				// array elements, where both names are empty, their values must also match
				// ignoring case.
				bool aligned = EncodingHelper.EqualsIgnoreCase(submitted.GetNodeName(), expected.GetNodeName()) && (!CharsetComparer.AreEqual<string, string>(submitted.GetNodeName(), "", '2', 113) || !CharsetComparer.AreEqual<string, string>(expected.GetNodeName(), "", 'Ē', 337) || OAuthValidator.EqualsNoCase(submitted.GetNodeValue(), expected.GetNodeValue()));
				// Scans the submitted children for the first with the same name and value. When
				// none matches, each failed candidate resets the path to the parent, so the
				// recursive comparison then runs against the submitted parent node.
				if (ignoreOrder && !aligned)
				{
					submitted.SetXPath(path);
					for (int candidate = 0; candidate < submitted.GetChildCount(); candidate++)
					{
						submitted.SetXPath(ErrorText.Concat(new object[] { path, "/[", candidate + 1, "]" }, 146, 186));
						if (EncodingHelper.EqualsIgnoreCase(submitted.GetNodeName(), expected.GetNodeName()) && OAuthValidator.EqualsNoCase(submitted.GetNodeValue(), expected.GetNodeValue()))
						{
							break;
						}
						submitted.SetXPath(path);
					}
				}
				this.CompareJson(submitted, expected, caseSensitive, ignoreOrder);
				expected.SetXPath(path);
				submitted.SetXPath(path);
			}
		}
		/// <summary>
		/// Writes each field as CR LF, its Content-Disposition header (plus a base64
		/// transfer-encoding line for byte values), a blank line, the value, CR LF and the boundary
		/// line "--B". The caller adds the opening boundary before this text and the closing "--"
		/// after it. A boundary is created first if none exists.
		/// </summary>
		private string BuildMultipartFields(PropertyTable fields)
		{
			TextBuilder builder = new TextBuilder();
			ListCursor keys = (ListCursor)fields.GetKeys();
			while (keys.HasMore())
			{
				string name = (string)keys.Next();
				object value = fields.Get(name);
				string header = InfoBuilder.Join(new string[] { "Content-Disposition: form-data; name=\"", name, "\"\r\n", value is byte[] ? "Content-Transfer-Encoding: base64\r\n" : "", "\r\n" }, '\u0005', 37);
				if (OAuthValidator.IsNullOrEmpty(this.state.Boundary))
				{
					this.CreateBoundary();
				}
				builder.Append("\r\n");
				builder.Append(header);
				builder.Append(value is byte[] ? OAuthValidator.ToBase64((byte[])value) : (string)value);
				builder.Append("\r\n");
				builder.Append(OAuthValidator.GetString(this.state.BoundaryBytes, this.charset));
			}
			return LegacyKeyDecoder.ToText<object>(builder, 600, 619);
		}
		/// <summary>
		/// Clears this instance's link to the pool; the shared entry stays in the static table for
		/// other instances.
		/// </summary>
		private void ReleaseConnection()
		{
			this.connectionId = null;
			this.state.UsesPooledConnection = false;
			this.pooledConnection = null;
		}
		/// <summary>
		/// Joins fields as name=value pairs separated by "&amp;", with names and string values
		/// URL-encoded and byte values base64-encoded. Fields a=1 and b=2 give "a=1&amp;b=2". If
		/// encoding a value throws a WrappedBusException, the pair is written as "name=" with no
		/// value.
		/// </summary>
		private static string BuildQueryString(PropertyTable fields)
		{
			TextBuilder builder = new TextBuilder();
			ListCursor keys = (ListCursor)fields.GetKeys();
			while (keys.HasMore())
			{
				string name = (string)keys.Next();
				object value = fields.Get(name);
				if (builder.GetLength() > 0)
				{
					builder.Append("&");
				}
				builder.Append(OAuthValidator.UrlEncode(name));
				builder.Append("=");
				try
				{
					builder.Append(value is byte[] ? OAuthValidator.ToBase64((byte[])value) : OAuthValidator.UrlEncode((string)value));
				}
				catch (WrappedBusException)
				{
				}
			}
			return LegacyKeyDecoder.ToText<object>(builder, 483, 464);
		}
		/// <summary>
		/// Returns a new zero-filled array of the requested size holding as many leading bytes of
		/// source as fit; growing pads with zeros and shrinking truncates.
		/// </summary>
		private static byte[] Resize(byte[] source, int size)
		{
			byte[] result = new byte[size];
			int count = size < source.Length ? size : source.Length;
			for (int index = 0; index < count; index++)
			{
				result[index] = source[index];
			}
			return result;
		}
		/// <summary>
		/// Copies only what fits after offset: a 4-byte source into a 5-byte target at offset 3
		/// copies 2 bytes, without an error.
		/// </summary>
		private static void CopyInto(byte[] source, byte[] target, int offset)
		{
			int count = target.Length - offset;
			count = count < source.Length ? count : source.Length;
			for (int index = 0; index < count; index++)
			{
				target[offset + index] = source[index];
			}
		}
		/// <summary>
		/// Maps verbosity to the connection's log level: 1 or less gives 0, 2 gives 1, 3 gives 2,
		/// and anything higher gives 3.
		/// </summary>
		private static int ToLogLevel(int verbosity)
		{
			if (verbosity <= 1)
			{
				return 0;
			}
			if (verbosity == 2)
			{
				return 1;
			}
			if (verbosity == 3)
			{
				return 2;
			}
			return 3;
		}
		/// <summary>
		/// Sets up the shared replay position, the empty pool and the single timeout message
		/// fragment that ThrowError looks for.
		/// </summary>
		static HttpRequest2()
		{
			HttpRequest2.testSequence = 0;
			HttpRequest2.lastTestFile = "";
			HttpRequest2.connectionPool = new TypedTable<string, HttpRequest2.PooledConnection>();
			HttpRequest2.timeoutErrors = new string[] { "System error: Connection timed out" };
		}
	}
}
