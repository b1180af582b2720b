using System.IO; 
using System.Net; 
using System.Security.Cryptography; 
using MelmeTro;

namespace XmlOpsu
{
	/// <summary>
	/// This class implements a HTTP client that you can use to send HTTP requests.  
	/// This should be used as a base class for any commands based off of HTTP.  This allows you to 
	/// set headers, use cookies and access different URIs.
	/// </summary>
	public abstract class HttpRequestBase : IHttpRequestBuilder
	{
        ///<summary>
        /// This is an easier way to access the command's environmental setting so 
        /// you can specify input.
        ///</summary>
        protected internal RSBContext Context;
		#region Send
        /// <summary>
        /// This method is called every time an HTTP Request is sent.  Implementing classes 
        /// carry out the request here.
        /// </summary>
        protected internal abstract void Send();
		#endregion
		#region PUBLIC ABSTRACT METHODS
        /// <summary>
        /// Sets a header that is sent with the request.
        /// </summary>
        /// <param name="name">The header name.</param>
        /// <param name="value">The header value.</param>
        public abstract void SetHeader(string name, string value);
        /// <summary>
        /// This returns the content type of the response.
        /// </summary>
        /// <returns>The response content type.</returns>
        public abstract string GetResponseContentType();
        /// <summary>
        /// This returns the charset of the response.
        /// </summary>
        /// <returns>The response charset.</returns>
        public abstract string GetCharset();
        /// <summary>
        /// This method gives you the ability to get the HTTP status code of the response you 
        /// receive from the HTTP server.
        /// </summary>
        /// <returns>HTTP status code.</returns>
        public abstract int GetStatusCode();
        /// <summary>
        /// This method gives you access the Status Description when a success or failure occurred
        /// from your last request.
        /// </summary>
        /// <returns>The HTTP status description.</returns>
        public abstract string GetStatusText();
        /// <summary>
        /// This method returns the text of the last request so it can be 
        /// processed differently.
        /// </summary>
        /// <returns>Response Text</returns>
        public abstract string ReadResponseText();
        /// <summary>
        /// This method returns the raw bytes of the last response.
        /// </summary>
        /// <returns>Response bytes</returns>
        public abstract byte[] ReadResponseBytes();
        /// <summary>
        /// Retrieves the actual stream of a response.
        /// </summary>
        /// <returns>The response stream.</returns>
        public abstract System.IO.Stream ReadResponseStream();
		#endregion

        /// <summary>
        /// This is the URL value the HTTP client uses to send the request.
        /// </summary>
        protected internal string Url = null;
        /// <summary>
        /// This table contains all the headers set.
        /// </summary>
        protected internal PropertyTable Headers = new PropertyTable();
        /// <summary>
        /// This small array stores header names.
        /// </summary>
        protected internal string[] HeaderNames = null;
        /// <summary>
        /// This small array stores header values which can be accessed by index with a
        /// header name in HeaderNames.
        /// </summary>
        protected internal string[] HeaderValues = null;
        protected internal string[] Parameters = null;
        /// <summary>
        /// This is the username that the HTTP client should expect to send for HTTP
        /// Basic Authenciation.
        /// </summary>
        protected internal string User = null;
        /// <summary>
        /// This is the password that the HTTP client should user to send for HTTP
        /// Basic Authenciation.
        /// </summary>
        protected internal string Password = null;
        /// <summary>
        /// This is the AuthScheme that determines how to read the WWW-Authenticate header 
        /// in responses ("Negotiate" or "Basic")
        /// </summary>
        protected internal string AuthScheme = "";
        /// <summary>
        /// This is the Kerberos SPN to use during authentication
        /// </summary>
        protected internal string KerberosSpn = "";
        protected internal string RequestBody = null;
        protected internal string AllowInsecure = "false";
        /// <summary>
        /// This stores the port number for the proxy server.
        /// </summary>
        protected internal int ProxyPort = -1;
        /// <summary>
        /// This stores the proxy user for proxy authentication.
        /// </summary>
        protected internal string ProxyUser = null;
        /// <summary>
        /// This stores the proxy password for proxy authentication.
        /// </summary>
        protected internal string ProxyPassword = null;
        protected internal string ProxyDomain = null;
        protected internal string ProxyAuthScheme = null;
        protected internal string ProxyAuthType = "auto";
        protected internal string ServerHost = null;
        /// <summary>
        /// -1 marks a firewall port that was never read from input.
        /// </summary>
        protected internal int ServerPort = -1;
        protected internal string ServerUser = null;
        protected internal string ServerPassword = null;
        protected internal string ServerDomain = null;
        protected internal PropertyTable Cookies = new PropertyTable();
        protected internal int Timeout = 60;
        protected internal string ContentType = null;
        protected internal string Payload = null;
        protected internal string IfModifiedSince = null;
        protected internal string Method = null;
        protected internal string Query = null;
        protected internal byte[] RawData = null;
        protected internal bool FollowRedirects = true;
        protected internal PropertyTable ExtraHeaders = new PropertyTable();
        protected internal PropertyTable ExtraFields = new PropertyTable();
        /// <summary>
        /// Starts as an empty array, so no request data or response data is an empty array rather
        /// than null.
        /// </summary>
        protected internal byte[] ResponseBytes = new byte[0];
        protected internal byte[] RequestBytes = new byte[0];
        protected internal PropertyTable FormFields = new PropertyTable();
        protected internal string AuthToken = null;
        protected internal byte[] Key = null;
        protected internal string HttpVersion = "1.1";
        protected internal string EncType = "URL";
        protected internal string RecordFile = null;
        /// <summary>
        /// Replaced in LoadInputs only by a non-blank charset input.
        /// </summary>
        protected internal string Charset = ConnectorHelpers.DefaultCharset;
        /// <summary>
        /// This stores the referer for the request which is an element in the HTTP header
        /// so you can track where the referring page came from.
        /// </summary>
        protected internal string Referer = null;
        protected internal string ContentEncoding = "";
        protected internal string Accept = "";
        protected internal string CertFile = null;
        protected internal IResultWriter Sink = null;
        protected internal string LogFile = null;
        protected internal string TraceFile = null;
        protected internal string ClientCertificate = null;
        protected internal string ClientKey = null;
        
        /// <summary>
        /// This is a Constructor that takes no parameters.
        /// </summary>
        public HttpRequestBase()
        {
        }

		/// <summary>
		/// This constructor takes an RSBContext and feeds into the LoadInputs
		/// method.
		/// </summary>
		/// <param name="context">RSBContext object that has the environmental settings set.</param>
		public HttpRequestBase(RSBContext context)
		{
			this.Context = context;
			LoadInputs(context);
		}

        /// <summary>
        /// Joins every entry of the table as name=value pairs separated by "&amp;", both
        /// URL-encoded. An empty table gives an empty string.
        /// For example, a=1 and b="x y" give "a=1&amp;b=" followed by the encoded "x y".
        /// </summary>
        protected internal string BuildQueryString(PropertyTable parms)
        {
            TextBuilder buff = new TextBuilder();
            for (ItemCursor i = parms.GetKeyCursor(); i.HasMoreItems(); )
            {
                string name = (string)i.NextItem();
                // The buffer is empty only before the first pair, because every pair adds at least
                // "name=". So "&" goes between pairs only, never at the start or the end.
                if (buff.GetLength() > 0)
                    buff.AppendText("&");
                buff.AppendText(ConnectorHelpers.EncodeForUrl(name));
                buff.AppendText("=");
                buff.AppendText(ConnectorHelpers.EncodeForUrl((string)parms.GetValue(name)));
            }

            return buff.ToText();
        }

		/// <summary>
		/// This method configures the HTTP client using an RSBContext object that 
		/// contains all the configuration that the user entered.
		/// </summary>
		/// <param name="context">The RSBContext that contains the config/input from the user</param>
		protected internal void LoadInputs(RSBContext context)
		{
			// Set again here so that LoadInputs also works when called on an instance built with
			// the parameterless constructor. The cookie loop below reads this.Context.
			this.Context = context;

			// Grab our HTTP Parameters
			Url = context.GetInput("url");

			// make sure they haven't passed a relative uri 
			if ( Url != null && 
                 !StreamWrapper.StartsWithText(WideKeyCipher.NormalizeName(Url, 537, 626), "http://", 48, 101)
                 && !StreamWrapper.StartsWithText(WideKeyCipher.NormalizeName(Url, 579, 552), "https://", 366, 315) )
			{
				throw new RsbConnectorException("The url must begin with http:// or https://");
			}

			User = context.GetInput("user");
			Password = context.GetInput("password");

            AuthScheme = context.GetInput("authscheme");
            KerberosSpn = context.GetInput("kerberosspn");
			
			// Save Cookie Headers
			string[] inputNames = this.Context.GetInputItem().ListAttrs("cookie:*");
			if ( inputNames != null )
			{
				for ( int i=0; i<inputNames.Length; i++ )
				{
					// Input names look like "cookie:sid". Skipping 7 characters drops the
					// "cookie:" prefix, so the cookie is stored under "sid".
					Cookies.SetValue(
						StringSplitter.SubstringFrom(inputNames[i], 7), Context.GetInput(inputNames[i]));
				}
			}

			// Parameters is only allocated when at least one such input exists; otherwise it stays
			// null.
			if ( context.GetInputCount(ConnectorMetadata.InternalConfigName) > 0 )
			{
				int paramCount = context.GetInputItem().GetAttrCount(ConnectorMetadata.InternalConfigName);
				Parameters = new string[paramCount];
								
				for ( int i = 0; i < paramCount; i++ )
				{
					Parameters[i] = context.GetInput(ConnectorMetadata.InternalConfigName,i);
				}
			}

			RecordFile = context.GetInput("recordtofile");

			// Get Our Header 
			if ( context.GetInputCount("header:name")  > 0 )
			{
                // The name and value counts must match before any arrays are built. Otherwise
                // index i in HeaderNames would not line up with index i in HeaderValues.
                int nameCount = context.GetInputItem().GetAttrCount("header:name");
                int valueCount = context.GetInputCount("header:value");
                bool countEqual = (nameCount == valueCount);

                if (!countEqual)
                    throw new RsbConnectorException("Mismatch between header:name and header:value parameters");

				HeaderNames = new string[nameCount];
				HeaderValues = new string[valueCount];

				for ( int i=0; i<nameCount; i++ )
				{
					// Get the header name
					string header = context.GetInput("header:name",i);
					// Get the header value
					string value = context.GetInput("header:value",i);
					// The parallel arrays keep every pair in input order, including repeated
					// names. The same pairs also go into Headers through SetValue.
					HeaderNames[i] = header;
					HeaderValues[i] = value;
                    Headers.SetValue(header, value);
				}
			}

            // A blank timeout keeps the default of 60. A non-blank value is parsed and replaces
            // it.
            string timeout = context.GetInput(ConnectorMetadata.TimeoutName);
            if (!ConnectorHelpers.IsBlank(timeout))
                Timeout = ConnectorHelpers.GetIntInput(context, ConnectorMetadata.TimeoutName, "http");

			// Proxy context
			RequestBody = context.GetInput(ConnectorMetadata.ProxyServerName);
			AllowInsecure = context.GetInput(ConnectorMetadata.ProxyAutoName);
			// A blank input is treated as "false"; any other value is normalized before the
			// comparison below.
			if (ConnectorHelpers.IsBlank(AllowInsecure))
				AllowInsecure = "false";
			else
				AllowInsecure = WideKeyCipher.NormalizeName(AllowInsecure, 782, 869);

			// The proxy port, credentials and types are read only when this input is non-blank and
			// the flag is not "true". Otherwise they keep their defaults, such as port -1.
			if (!ConnectorHelpers.IsBlank(RequestBody) && !HmacSha1.StringsEqual(AllowInsecure, "true", 760, 690)) 
			{ 
				ProxyPort = ConnectorHelpers.GetIntInput(context, ConnectorMetadata.ProxyPortName, "http"); 
				ProxyUser = context.GetInput(ConnectorMetadata.ProxyUserName); 
				ProxyPassword = context.GetInput(ConnectorMetadata.ProxyPasswordName); 
				ProxyAuthScheme = context.GetInput(ConnectorMetadata.ProxyAuthTokenName); 
				ProxyDomain = context.GetInput(ConnectorMetadata.ProxyAuthSchemeName); 

				string value  = context.GetInput(ConnectorMetadata.ProxySslTypeName); 
				// ProxyAuthType keeps "auto" unless a value is supplied.
				if ( value != null)
				{
					ProxyAuthType = value;
				}
			} 

			// Firewall context
			string firewallServer = context.GetInput(ConnectorMetadata.FirewallServerName);
			// The server host is always overwritten, even with a blank or null value. The port,
			// user, password and domain are read only when a host was given.
			this.SetServerHost(firewallServer);
			if (!ConnectorHelpers.IsBlank(firewallServer))
			{
				this.SetServerPort(ConnectorHelpers.GetIntInput(context, ConnectorMetadata.FirewallPortName, "http"));
				this.SetServerUser(context.GetInput(ConnectorMetadata.FirewallUserName));
				this.SetServerPassword(context.GetInput(ConnectorMetadata.FirewallPasswordName));
				this.SetServerDomain(context.GetInput(ConnectorMetadata.FirewallTypeName));
			}             

			Method = context.GetInput("method");

            string followRedirects = context.GetInput("followredirects");
            // A blank or missing followredirects keeps redirects on.
            if (ConnectorHelpers.IsBlank(followRedirects))
                this.FollowRedirects = true;
            else
                this.FollowRedirects = StreamAdapter2.HasFileExtension(context.GetInput("followredirects"), 1005, 969);

			IfModifiedSince = context.GetInput("ifmodifiedsince");

            ContentType = context.GetInput("contenttype");

			this.SetPayload(context.GetInput("data"));

            // An unrecognised httpversion input makes the whole input load throw. A missing one
            // means 1.1.
            this.SetHttpVersion(context.GetInput("httpversion"));

            EncType = context.GetInput("enctype");
            // A blank enctype falls back to "URL".
            if (ConnectorHelpers.IsBlank(EncType))
                EncType = "URL";

            string ref_ = context.GetInput("referer");
            // Referer and charset keep their defaults unless a non-blank value is given.
            if (!ConnectorHelpers.IsBlank(ref_))
                this.Referer = ref_;
            
            string cs = context.GetInput("charset");
            if (!ConnectorHelpers.IsBlank(cs))
                Charset = cs;

            // Verbosity of exactly 2 sets LogFile. Anything above 2 sets TraceFile instead. A
            // missing or non-numeric value counts as 0, so neither file is set.
            if (ConnectorHelpers.ParseIntOrDefault(context.GetInput("verbosity"), 0) == 2)
            {
                this.LogFile = context.GetInput("logfile");
            }
            else if (ConnectorHelpers.ParseIntOrDefault(context.GetInput("verbosity"), 0) >= 2)
            {
                this.TraceFile = context.GetInput("logfile");
            }
		}

        public void AddFormField(string name, string value)
        {
            FormFields.SetValue(name, value);
        }

        public void SetSink(IResultWriter sink)
        {
            Sink = sink;
        }

        public void AddHeader(string header, string value)
        {
            Headers.SetValue(header, value);
        }

		/// <summary>
		/// This executes a request using the HTTP method GET.  The URL set originally is the one 
		/// that is sent.
		/// </summary>
		/// <returns>The response contents in text format.</returns>
		public string Get()
		{
			// Method must be set before Send, since Send performs whatever method is currently
			// set.
			Method = "get";
			Send();
			// Carry out the request
			string text = ReadResponseText();
			return text;
		}

		/// <summary>
		/// This executes a request using the HTTP method GET but overrides the URL supplied with 
		/// the URI supplied.
		/// </summary>
		/// <param name="uri">The URI to send the command to.</param>
		/// <returns>The response contents in text format.</returns>
		public string GetFromUrl(string uri)
		{
			// The new URL is stored in the field, not just used once. Later calls without a URI go
			// to this address.
			Url = uri;
			Method = "get";
			Send();
			// Carry out the request
			string text = ReadResponseText();
			return text;
		}

		/// <summary>
		/// This executes a request using the HTTP method POST.  The URL set originally is the one 
		/// that is sent.
		/// </summary>
		/// <returns>The response contents in text format.</returns>
		public string Post()
		{
			Method = "post";
			Send();
			// Carry out the request
			string text = ReadResponseText();
			return text;
		}

        /// <summary>
        /// This executes a request using the HTTP method POST but overrides the URL supplied with 
        /// the URI supplied.
        /// </summary>
        /// <returns>The response contents in text format.</returns>
        public string PostUrl(string uri)
        {
            Url = uri;
            Method = "post";
            Send();
            // Carry out the request
            string text = ReadResponseText();
            return text;
        }

		/// <summary>
		/// This executes a request using the HTTP method PUT.  The URL set originally is the one 
		/// that is sent.
		/// </summary>
		/// <returns>The response contents in text format.</returns>
		public string Put()
		{
			Method = "put";
			Send();
			// Carry out the request
			string text = ReadResponseText();
			return text;
		}

        /// <summary>
        /// This executes a request using the HTTP method PUT but overrides the URL supplied with 
        /// the URI supplied.
        /// </summary>
        /// <returns>The response contents in text format.</returns>
        public string PutUrl(string uri)
        {
            Url = uri;
            Method = "put";
            Send();
            // Carry out the request
            string text = ReadResponseText();
            return text;
        }

		/// <summary>
		/// This executes a request using the HTTP method DELETE.  The URL set originally is the one 
		/// that is sent.
		/// </summary>
		/// <returns>The response contents in text format.</returns>
		public string Delete()
		{
			Method = "delete";
			Send();
			// Carry out the request
			string text = ReadResponseText();
			return text;
		}

        /// <summary>
        /// This executes a request using the HTTP method DELETE but overrides the URL supplied with 
        /// the URI supplied.
        /// </summary>
        /// <returns>The response contents in text format.</returns>
        public string DeleteUrl(string uri)
        {
            Url = uri;
            Method = "delete";
            Send();
            // Carry out the request
            string text = ReadResponseText();
            return text;
        }

		/// <summary>
		/// This executes a request using the HTTP method HEAD.  The URL set originally is the one 
		/// that is sent.
		/// </summary>
		/// <returns>The response contents in text format.</returns>
		public string Head()
		{
			Method = "head";
			Send();
			// Carry out the request
			string text = ReadResponseText();
			return text;
		}

        /// <summary>
        /// This executes a request using the HTTP method HEAD but overrides the URL supplied with 
        /// the URI supplied.
        /// </summary>
        /// <returns>The response contents in text format.</returns>
        public string HeadUrl(string uri)
        {
            Url = uri;
            Method = "head";
            Send();
            // Carry out the request
            string text = ReadResponseText();
            return text;
        }

		/// <summary>
		/// This executes a request using whatever HTTP method is currently set.  
		/// The URL set originally is the one that is sent.
		/// </summary>
		/// <returns>The response contents in text format.</returns>
		public string Invoke()
		{
			// Uses the Method left by LoadInputs or by an earlier call. It may be null if no
			// method input was given.
			Send();
			// Carry out the request
			string text = ReadResponseText();
			return text;
		}

		/// <summary>
		/// This executes an upload request to the URI supplied.  NOTE:  This method is described at
        /// http://www.ietf.org/rfc/rfc1867.txt.
		/// </summary>
		/// <returns>The response contents in text format.</returns>
        public string Upload(string uri)
        {
            // "upload" is not an HTTP verb. It is only a marker in Method for Send to act on, and
            // Url is replaced as in the other *Url calls.
            Url = uri;
            this.Method = "upload";
            Send();
            // Carry out the request
            string text = ReadResponseText();
            return text;
        }

        /// <summary>
        /// Clears only per-request content: headers, cookies, payload and form fields. URL,
        /// credentials, method, proxy, firewall and timeout settings are kept.
        /// </summary>
        public void Reset()
        {
            Headers = new PropertyTable();
            HeaderNames = null;
            HeaderValues = null;
            Cookies = new PropertyTable();
            Payload = null;
            FormFields = new PropertyTable();
        }

        public PropertyTable GetExtraHeaders()
        {
            // Returns the live table rather than a copy, so changes made by the caller affect
            // later requests.
            PropertyTable retVal = ExtraHeaders;
            return retVal;
        }

        public PropertyTable GetExtraFields()
        {
            PropertyTable retVal = ExtraFields;
            return retVal;
        }

        public string GetContentEncoding()
        {
            string retVal = ContentEncoding;
            return retVal;
        }

        public string GetAccept()
        {
            string retVal = Accept;
            return retVal;
        }

        public string GetHttpVersion()
        {
            string retVal = this.HttpVersion;
            return retVal;
        }

        public void SetHttpVersion(string httpVersion)
        {
            // A null value means 1.1. "1" is accepted as a synonym for "1.0". Any other value
            // throws rather than being stored.
            if (httpVersion == null)
            {
                this.HttpVersion = "1.1";
            }
            else if (HmacSha1.StringsEqual(httpVersion, "1.0", 868, 814) || HmacSha1.StringsEqual(httpVersion, "1", 851, 793))
            {
                this.HttpVersion = "1.0";
            }
            else if (HmacSha1.StringsEqual(httpVersion, "1.1", 745, 675))
            {
                this.HttpVersion = "1.1";
            }
            else
            {
                throw new RsbConnectorException("Unknown HTTP Protocol version: " + httpVersion);
            }
        }

        public string GetUrl()
        {
            string retVal = Url;
            return retVal;
        }

        public void SetUrl(string uri)
        {
            this.Url = uri;
        }

        public void SetHeaders(PropertyTable headers)
        {
            // Stores the caller's table itself. AddHeader later writes into that same table.
            this.Headers = headers;
        }

        public PropertyTable GetHeaders()
        {
            PropertyTable retVal = Headers;
            return retVal;
        }

        public string GetUser()
        {
            string retVal = User;
            return retVal;
        }

        public void SetUser(string username)
        {
            this.User = username;
        }

        public string GetPassword()
        {
            string retVal = Password;
            return retVal;
        }

        public void SetPassword(string password)
        {
            this.Password = password;
        }

        public string GetAuthScheme()
        {
            string retVal = AuthScheme;
            return retVal;
        }

        public void SetAuthScheme(string authScheme)
        {
            this.AuthScheme = authScheme;
        }

        public string GetBody()
        {
            string retVal = RequestBody;
            return retVal;
        }

        public void SetBody(string body)
        {
            this.RequestBody = body;
        }

        public void SetProxyPort(int proxyPort)
        {
            this.ProxyPort = proxyPort;
        }

        public int GetProxyPort()
        {
            int retVal = ProxyPort;
            return retVal;
        }

        public void SetProxyUser(string proxyUser)
        {
            this.ProxyUser = proxyUser;
        }

        public string GetProxyUser()
        {
            string retVal = ProxyUser;
            return retVal;
        }

        public void SetProxyPassword(string proxyPassword)
        {
            this.ProxyPassword = proxyPassword;
        }

        public string GetProxyPassword()
        {
            string retVal = ProxyPassword;
            return retVal;
        }

        public void SetProxyDomain(string proxyDomain)
        {
            this.ProxyDomain = proxyDomain;
        }

        public string GetProxyDomain()
        {
            string retVal = ProxyDomain;
            return retVal;
        }

        public void SetProxyAuthScheme(string proxyAuthScheme)
        {
            this.ProxyAuthScheme = proxyAuthScheme;
        }

        public string GetProxyAuthScheme()
        {
            string retVal = ProxyAuthScheme;
            return retVal;
        }

        public void SetProxyAuthType(string proxyAuthType)
        {
            this.ProxyAuthType = proxyAuthType;
        }

        public string GetProxyAuthType()
        {
            string retVal = ProxyAuthType;
            return retVal;
        }

        public void SetServerHost(string serverHost)
        {
            this.ServerHost = serverHost;
        }

        public string GetServerHost()
        {
            string retVal = ServerHost;
            return retVal;
        }

        public void SetServerPort(int serverPort)
        {
            this.ServerPort = serverPort;
        }

        public int GetServerPort()
        {
            int retVal = ServerPort;
            return retVal;
        }

        public void SetServerUser(string serverUser)
        {
            this.ServerUser = serverUser;
        }

        public string GetServerUser()
        {
            string retVal = ServerUser;
            return retVal;
        }

        public void SetServerPassword(string serverPassword)
        {
            this.ServerPassword = serverPassword;
        }

        public string GetServerPassword()
        {
            string retVal = ServerPassword;
            return retVal;
        }

        public string GetServerDomain()
        {
            string retVal = ServerDomain;
            return retVal;
        }

        public void SetServerDomain(string serverDomain)
        {
            this.ServerDomain = serverDomain;
        }

        public PropertyTable GetCookies()
        {
            PropertyTable retVal = Cookies;
            return retVal;
        }

        public void SetCookies(PropertyTable theCookies)
        {
            // Stores the caller's table itself. AddCookie later writes into that same table.
            Cookies = theCookies;
        }

        public void AddCookie(string name, string value)
        {
            Cookies.SetValue(name, value);
        }

        public int GetTimeout()
        {
            int retVal = Timeout;
            return retVal;
        }

        public void SetTimeout(int timeout)
        {
            Timeout = timeout;
        }

        public string GetContentType()
        {
            string retVal = ContentType;
            return retVal;
        }

        public void SetContentType(string contentType)
        {
            this.ContentType = contentType;
        }

        public string GetPayload()
        {
            string retVal = Payload;
            return retVal;
        }

        public void SetData(string body)
        {
            this.SetPayload(body);
        }

        public string BuildRequestBody()
        {
            string retVal;
            // The raw payload wins whenever it is non-null and non-empty. When there are no form
            // fields, Payload is returned as it is, even if it is null or empty. The form fields
            // are encoded only when Payload is null or empty and at least one field was added.
            if ((Payload != null && !HmacSha1.StringsEqual(Payload, "", 393, 451)) || !(FormFields.CountEntries() > 0)) {
                retVal = Payload;
            } else {
                retVal = BuildQueryString(FormFields);
            }

            return retVal;
        }

        public void SetPayload(string body)
        {
            if ((!ConnectorHelpers.IsBlank(body)))
            {
                if (StreamWrapper.StartsWithText(body, "file://", 34, 119))
                {
                    Payload = ConnectorHelpers.ReadFileText(StringSplitter.SubstringFrom(body, CryptoProvider.GetStringLength("file://", 823, 852)));
                }
                else
                {
                    Payload = body;
                }
            }
        }

        public void SetIfModifiedSince(string date)
        {
            this.IfModifiedSince = date;
        }

        public string GetIfModifiedSince()
        {
            string retVal = IfModifiedSince;
            return retVal;
        } 

        public bool GetFollowRedirects()
        {
            bool retVal = FollowRedirects;
            return retVal;
        }

        public void SetFollowRedirects(bool yesOrNo)
        {
            FollowRedirects = yesOrNo;
        }

        public string GetRereferer()
        {
            string retVal = Referer;
            return retVal;
        }

        public void SetReferer(string referrer)
        {
            this.Referer = referrer;
        }

		internal static byte[] DecryptWithRsa(RSACryptoServiceProvider provider, byte[] data, bool useOaep, int check1, int check2)
		{
			return provider.Decrypt(data, useOaep);
		}

		internal static byte[] ComputeHash(HashAlgorithm algorithm, byte[] data, int check1, int check2)
		{
			return algorithm.ComputeHash(data);
		}
    }
}
