/*
 * Holds the settings for one outbound HTTP request and offers verb-style entry points, while
 * subclasses do the actual transfer. Settings come either from a MelmeTro.RSBContext, whose named
 * inputs ApplyContext copies into the protected fields, or from the individual getters and
 * setters. Each verb method stores a method name and, optionally, a new URL, then calls the
 * abstract PrepareRequest and ReadResponse in that order. That order lets a subclass read the
 * shared fields while preparing the request and return the body afterwards. ResetState drops
 * per-request headers, cookies and body but keeps connection, proxy and credential settings.
 */
using System;
using System.IO;
using MelmeTro;

namespace QuadeRix
{
	
	internal abstract class HttpConnectorBase : IFileItem
	{

		protected internal MelmeTro.RSBContext Context;
		internal byte[] CachedBytes;
		internal string Tag;
		/// <summary>
		/// Every verb method below calls PrepareRequest and then ReadResponse, so any state
		/// PrepareRequest sets up is in place when ReadResponse runs.
		/// </summary>
		protected internal abstract void PrepareRequest();
		public abstract void SetRequestHeader(string name, string value);
		public abstract string GetStatusLine();
		public abstract string GetContentType();
		public abstract int GetStatusCode();
		public abstract string GetErrorText();
		public abstract string ReadResponse();
		public abstract byte[] GetResponseBytes();
		public abstract Stream GetResponseStream();
		protected internal string Url = null;
		/// <summary>
		/// Headers holds name/value pairs. HeaderNames and HeaderValues are parallel arrays filled
		/// only from context inputs, and they keep every pair in input order.
		/// </summary>
		protected internal ObjectTable Headers = new QuadeRix.ObjectTable();
		protected internal string[] HeaderNames = null;
		protected internal string[] HeaderValues = null;
		protected internal string[] InternalConfig = null;
		protected internal string UserName = null;
		protected internal string Password = null;
		protected internal string AuthScheme = "";
		protected internal string KerberosSpn = "";
		protected internal string KerberosRealm = "";
		protected internal string KerberosKdc = "";
		protected internal string ProxyServer = null;
		protected internal string ProxyAuto = "false";
		/// <summary>
		/// Stays -1 unless ApplyContext reads a proxy port or SetProxyPort is called. FirewallPort
		/// below follows the same rule.
		/// </summary>
		protected internal int ProxyPort = -1;
		protected internal string ProxyUser = null;
		protected internal string ProxyPassword = null;
		protected internal string ProxyAuthScheme = null;
		protected internal string ProxyAuthToken = null;
		/// <summary>
		/// Changes from "auto" only when the context gives a non-null proxy_ssltype or
		/// SetProxySslType is called.
		/// </summary>
		protected internal string ProxySslType = "auto";
		protected internal string FirewallServer = null;
		protected internal int FirewallPort = -1;
		protected internal string FirewallUser = null;
		protected internal string FirewallPassword = null;
		protected internal string FirewallType = null;
		protected internal ObjectTable Cookies = new QuadeRix.ObjectTable();
		/// <summary>
		/// Default used when the context has no non-empty "timeout" input.
		/// </summary>
		protected internal int Timeout = 60 * 1;
		protected internal string ContentType = null;
		protected internal string Data = null;
		protected internal string IfModifiedSince = null;
		protected internal string Method = null;
		protected internal string RawBody = null;
		protected internal byte[] BinaryBody = null;
		protected internal bool FollowRedirects = true;
		protected internal ObjectTable QueryParams = new QuadeRix.ObjectTable();
		protected internal ObjectTable FormFields = new QuadeRix.ObjectTable();
		protected internal byte[] ResponseBuffer = new byte[0];
		protected internal byte[] RequestBuffer = new byte[0];
		protected internal ObjectTable FormData = new QuadeRix.ObjectTable();
		protected internal string Boundary = null;
		protected internal byte[] Digest = null;
		protected internal string HttpVersion = "1.1";
		/// <summary>
		/// "URL" is the fallback whenever the enctype input is missing or empty.
		/// </summary>
		protected internal string EncType = "URL";
		protected internal string RecordToFile = null;
		protected internal bool UseCache = true;
		protected internal string Charset = "utf-8";
		protected internal string Referer = null;
		protected internal string Accept = "";
		protected internal string AcceptLanguage = "";
		protected internal string Authorization = null;
		protected internal IMessageWriter Handler = null;
		protected internal string LogFile = null;
		protected internal int Verbosity = 1;
		protected internal string ConnectionId = null;
		protected internal string ConnectionName = null;
		protected internal bool UseManagedSecurity = false;
		

		public HttpConnectorBase()
		{
		}

		public HttpConnectorBase(MelmeTro.RSBContext context)
		{
			this.Context = context;
			ApplyContext(context);
		}

		/// <summary>
		/// ApplyContext runs first and sets Url from the context input, then this argument
		/// overwrites it. The explicit URL therefore wins, and it skips the http/https prefix
		/// check.
		/// </summary>
		public HttpConnectorBase(String url, MelmeTro.RSBContext context)
		{
			this.Context = context;
			ApplyContext(context);
			this.Url = url;
		}
		/// <summary>
		/// Joins every key of the table as name=value pairs. An "&amp;" goes in front of each pair
		/// except the first, because the builder is empty only before the first pair. Names and
		/// values both pass through FileUtils.EscapeSingleQuote. For example, {a:"1", b:"2"} yields
		/// "a=1&amp;b=2" when escaping leaves those strings unchanged. An empty table yields "".
		/// </summary>
		protected internal string BuildQueryString(ObjectTable formParams){
			var form = new TextBuilder();
				var iter1 = (ListCursor) formParams.KeyList();
				while (iter1.HasNext()) {
					var name = (String) iter1.Next();
					if (form.Length > 0){
	                   form.Append("&");
					}
					form.Append(FileUtils.EscapeSingleQuote(name));
					form.Append("=");
					form.Append(FileUtils.EscapeSingleQuote((String)formParams.Get(name)));
				}

				return form.ToString();
		}
		/// <summary>
		/// Copies every recognised input from the context into the fields, overwriting defaults set
		/// by field initialisers. An input that is missing can still overwrite a field with
		/// whatever GetInput returns. Validation errors are thrown partway through, which leaves
		/// the fields set before that point already changed.
		/// </summary>
		protected internal void ApplyContext(MelmeTro.RSBContext context)
		{
			this.Context = context;
			Url = context.GetInput("url");
			if (Url != null && Url.ToLower().IndexOf("http://") != 0 && Url.ToLower().IndexOf("https://") != 0)
			{
				throw LocalizedErrors.CreateException("HttpException", "The url must begin with http:// or https://", new object[0]);
			}
			UserName = context.GetInput("user");
			Password = context.GetInput("password");
			AuthScheme = context.GetInput("authscheme");
			KerberosSpn = context.GetInput("kerberosspn");
			KerberosRealm = context.GetInput("kerberosrealm");
			KerberosKdc = context.GetInput("kerberoskdc");

			// Attributes named like "cookie:sid" become cookies. Substring(7) removes the
			// 7-character "cookie:" prefix, so the stored name is "sid".
			var cookieNames = (string[]) context.GetInputItem().ListAttrs("cookie:*");
			if (cookieNames != null){
				for(int i = 0; i < cookieNames.Length; i++){
					var name = cookieNames[i];
					Cookies.Set(name.Substring(7), context.GetInput(name));
				}
			}
			if (context.GetInputCount("internalconfig") > 0){
				var count = context.GetInputItem().GetAttrCount("internalconfig");
				InternalConfig = new String[count];
				for (int i = 0; i < count; i++){
					InternalConfig[i] = context.GetInput("internalconfig", i);
				}
			}
			RecordToFile = context.GetInput("recordtofile");
			// Header names and values are given as repeated inputs matched by index. If the counts
			// differ, a BusException is thrown before any header is stored.
			if (context.GetInputCount("header:name") > 0)
			{
				var iCount = context.GetInputItem().GetAttrCount("header:name");
				var jCount = context.GetInputCount("header:value");
				if (iCount != jCount)
				{
					throw new BusException("Mismatch between header:name and header:value parameters");
				}
				HeaderNames = new String[iCount];
				HeaderValues = new String[jCount];
				for (int i = 0; i < iCount; i++)
				{
					var name = context.GetInput("header:name", i);
					var value = context.GetInput("header:value", i);
					HeaderNames[i] = (String) name;
					HeaderValues[i] = value;
					Headers.Set((String) name, value);
				}
			}
			var timeoutStr = context.GetInput("timeout");
			if (!FileUtils.IsNullOrEmpty(timeoutStr))
			{
				Timeout = FileUtils.GetIntInput(context, "timeout", "http");
			}

			ProxyServer = context.GetInput("proxy_server");
			ProxyAuto = context.GetInput("proxy_auto");
			if (FileUtils.IsNullOrEmpty(ProxyAuto))
			{
				ProxyAuto = "false";
			}
			else
			{
				ProxyAuto = ProxyAuto.ToLower();
			}
			// ProxyAuto was lower-cased above, so "TRUE" also turns off the manual proxy settings.
			// In that case the port, user, password, token, scheme and SSL type are not read.
			if (!FileUtils.IsNullOrEmpty(ProxyServer) && !ProxyAuto.Equals("true"))
			{
				ProxyPort = FileUtils.GetIntInput(context, "proxy_port", "http");
				ProxyUser = context.GetInput("proxy_user");
				ProxyPassword = context.GetInput("proxy_password");
				ProxyAuthToken = context.GetInput("proxy_authtoken");
				ProxyAuthScheme = context.GetInput("proxy_authscheme");
				
				var sslType = context.GetInput("proxy_ssltype");
				if (sslType != null)
				{
					ProxySslType = sslType;
				}
			}
			var firewallServer = context.GetInput("firewall_server");
			FirewallServer = firewallServer;
			// Firewall port, user, password and type are read only when a firewall server is
			// named. Otherwise they keep their previous values.
			if (!FileUtils.IsNullOrEmpty(firewallServer))
			{
				FirewallPort = FileUtils.GetIntInput(context, "firewall_port", "http");
				FirewallUser = context.GetInput("firewall_user");
				FirewallPassword = context.GetInput("firewall_password");
				FirewallType = context.GetInput("firewall_type");
			}
			
			Method = context.GetInput("method");
			var followRedirectsParam = context.GetInput("followredirects");
			if (FileUtils.IsNullOrEmpty(followRedirectsParam))
			{
				FollowRedirects = true;
			}
			else
			{
				// Convert.ToBoolean accepts "true" or "false" in any letter case and throws
				// FormatException for any other non-empty text.
				FollowRedirects = Convert.ToBoolean(context.GetInput("followredirects"));
			}
			IfModifiedSince = context.GetInput("ifmodifiedsince");
			ContentType = context.GetInput("contenttype");
			SetDataSource (context.GetInput ("data"));
			// A null input gives "1.1". An unsupported version string throws here and stops the
			// rest of ApplyContext.
			SetHttpVersion(context.GetInput("httpversion"));
			
			EncType = context.GetInput("enctype");
			if(FileUtils.IsNullOrEmpty(EncType)){
				EncType = "URL";
			}
			
			var referer = context.GetInput("referer");
			if (!FileUtils.IsNullOrEmpty(referer)) {
				this.Referer = (String) referer;
			}
			
			var charset = context.GetInput("charset");
			if (!FileUtils.IsNullOrEmpty(charset)) {
				this.Charset = charset;
			}
			
			// The log file and connection id are read only when a verbosity input is present.
			// Without it, Verbosity keeps its current value.
			if (!FileUtils.IsNullOrEmpty(context.GetInput("verbosity")))
			{				
				LogFile = context.GetInput("logfile");
				Verbosity = FileUtils.ParseIntOrDefault(context.GetInput("verbosity"), 1);
				ConnectionId = context.GetInput("connectionid");
			}
			UseManagedSecurity = FileUtils.ParseBool(context.GetInput("UseManagedSecurityAPI"), false);
		}

		public void SetKeepAlive (bool sent)
		{
			this.UseCache = sent;
		}

		public void SetRecordFile (String recordFile)
		{
			this.RecordToFile = recordFile;
		}

		public void SetLogFile (string logFile)
		{
			this.LogFile = logFile;
		}

		public void SetVerbosity (int verbosity)
		{
			this.Verbosity = verbosity;
		}

		public void AddFormField (String name, String value)
		{
			FormData.Set(name, value);
		}

		public void SetResponseHandler (IMessageWriter handler)
		{
			this.Handler = handler;
		}

		public void AddHeader (String name, String value)
		{
			Headers.Set(name, value);
		}

		/// <summary>
		/// The verb methods all follow this pattern. Method is overwritten and stays set after the
		/// call, so a later ExecuteRequest reuses it.
		/// </summary>
		public String GetText ()
		{
			Method = "get";
			PrepareRequest ();
			return ReadResponse();
		}

		/// <summary>
		/// Url is assigned before PrepareRequest so that the preparation step sees the new address.
		/// It is stored without the prefix check done in ApplyContext.
		/// </summary>
		public String GetTextFrom (string url)
		{
			this.Url = url;
			Method = "get";
			PrepareRequest();
			return ReadResponse();
		}
		public String PostText (){
			Method = "post";
			PrepareRequest ();
			return ReadResponse();
		}
		public String PostTextTo (String url){
			this.Url = url;
			Method = "post";
			PrepareRequest ();
			return ReadResponse();
		}
		public String PutText(){
			Method = "put";
			PrepareRequest();
			return ReadResponse();
		}
		public String PutTextTo(String url){
			this.Url = url;
			Method = "put";
			PrepareRequest();
			return ReadResponse();
		}
		public String PatchText(){
			Method = "patch";
			PrepareRequest();
			return ReadResponse();
		}
		
		public String PatchTextTo(String url)
		{
			this.Url = url;
			this.Method = "patch";
			PrepareRequest();
			return ReadResponse();
		}
		
		public String DeleteText (){
			Method = "delete";
			PrepareRequest();
			return ReadResponse();
		}
		public String DeleteTextFrom(String url){
			this.Url = url;
			Method = "delete";
			PrepareRequest();
			return ReadResponse();
		}
		public String HeadText (){
			Method = "head";
			PrepareRequest();
			return ReadResponse();
		}
		public String HeadTextFrom (String url){
			this.Url = url;
			Method = "head";
			PrepareRequest();
			return ReadResponse();
		}
		public String UploadText()
		{
			// "upload" is stored as the method name in the same way as the standard verbs.
			// PrepareRequest decides how it is sent.
			Method = "upload";
			PrepareRequest();
			return ReadResponse();
		}
		public String UploadTextFrom (String url)
		{
			this.Url = url;
			Method = "upload";
			PrepareRequest();
			return ReadResponse();
		}
		/// <summary>
		/// Sends with whatever Method and Url are current, whether they came from the context's
		/// "method" input or from an earlier verb call.
		/// </summary>
		public string ExecuteRequest(){
			PrepareRequest();
			return ReadResponse();
		}

		/// <summary>
		/// Fresh tables replace the old ones instead of being emptied. Tables handed out by
		/// GetHeaders or GetCookies, or passed in through SetHeaders or SetCookies, keep their
		/// entries. Url, credentials, proxy settings, QueryParams and FormFields stay as they are.
		/// </summary>
		public void ResetState()
		{
			
			Headers = new QuadeRix.ObjectTable();
			HeaderNames = null;
			HeaderValues = null;
			Cookies = new QuadeRix.ObjectTable();
			Data = null;
			FormData = new QuadeRix.ObjectTable();
		}	

		public ObjectTable GetQueryParams ()
		{
			return QueryParams;
		}

		public void SetQueryParams (ObjectTable queryParams)
		{
			this.QueryParams = queryParams;
		}

		public void SetFormFields (ObjectTable formFields)
		{
			this.FormFields = formFields;
		}

		public ObjectTable GetFormFields ()
		{
			return FormFields;
		}

		public string GetAccept ()
		{
			return Accept;
		}

		public void SetAccept (string accept)
		{
			this.Accept = accept;
		}

		public string GetAcceptLanguage ()
		{
			return AcceptLanguage;
		}

		public void SetAcceptLanguage (string acceptLanguage)
		{
			this.AcceptLanguage = acceptLanguage;
		}
		
		public string GetHttpVersion(){
			return HttpVersion;
		}

		/// <summary>
		/// "1" and "1.0" both map to "1.0". Null maps to "1.1". Any other string throws a
		/// BusException and leaves HttpVersion unchanged.
		/// </summary>
		public void SetHttpVersion (string version)
		{
			if (version == null)
			{
				HttpVersion = "1.1";
			}
			else if (version.Equals("1.0") || version.Equals("1"))
			{
				HttpVersion = "1.0";
			}
			else if (version.Equals("1.1"))
			{
				HttpVersion = "1.1";
			}
			else
			{
				throw new BusException("Unknown HTTP Protocol version: " + version);
			}
		}
		
		public string GetUrl ()
		{
			return Url;
		}

		public void SetUrl (String url)
		{
			this.Url = url;
		}
		
		/// <summary>
		/// Stores the caller's table itself, so later AddHeader calls add to that same table.
		/// </summary>
		public void SetHeaders(ObjectTable headers){
			this.Headers = headers;
		}
		public ObjectTable GetHeaders ()
		{
			return Headers;
		}

		public string GetUserName ()
		{
			return UserName;
		}

		public void SetUserName (string userName)
		{
			this.UserName = userName;
		}

		public string GetPassword ()
		{
			return Password;
		}

		public void SetPassword (string password)
		{
			this.Password = password;
		}

		public string GetAuthScheme ()
		{
			return AuthScheme;
		}

		public void SetAuthScheme (string authScheme)
		{
			this.AuthScheme = authScheme;
		}

		public string GetKerberosSpn ()
		{
			return KerberosSpn;
		}

		public void SetKerberosSpn (string kerberosSpn)
		{
			this.KerberosSpn = kerberosSpn;
		}

		public string GetProxyServer ()
		{
			return ProxyServer;
		}

		public void SetProxyServer (string proxyServer)
		{
			this.ProxyServer = proxyServer;
		}

		public string GetProxyAuto ()
		{
			return ProxyAuto;
		}

		public void SetProxyAuto (string proxyAuto)
		{
			this.ProxyAuto = proxyAuto;
		}

		public void SetProxyPort (int proxyPort)
		{
			this.ProxyPort = proxyPort;
		}

		public int GetProxyPort ()
		{
			return ProxyPort;
		}
		
		public void SetProxyUser (string proxyUser)
		{
			this.ProxyUser = proxyUser;
		}
		
		public string GetProxyUser ()
		{
			return ProxyUser;
		}
		
		public void SetProxyPassword (string proxyPassword)
		{
			this.ProxyPassword = proxyPassword;
		}
		
		public string GetProxyPassword ()
		{
			return ProxyPassword;
		}
		
		public void SetProxyAuthScheme (string proxyAuthScheme)
		{
			this.ProxyAuthScheme = proxyAuthScheme;
		}
		
		public string GetProxyAuthScheme ()
		{
			return ProxyAuthScheme;
		}
		
		public void SetProxyAuthToken (string proxyAuthToken)
		{
			this.ProxyAuthToken = proxyAuthToken;
		}
		
		public string GetProxyAuthToken ()
		{
			return ProxyAuthToken;
		}
		
		public void SetProxySslType (string proxySslType)
		{
			this.ProxySslType = proxySslType;
		}
		
		public string GetProxySslType ()
		{
			return ProxySslType;
		}

		public void SetFirewallServer (string firewallServer)
		{
			this.FirewallServer = firewallServer;
		}

		public string GetFirewallServer ()
		{
			return FirewallServer;
		}
		
		public void SetFirewallPort (int firewallPort)
		{
			this.FirewallPort = firewallPort;
		}
		
		public int GetFirewallPort ()
		{
			return FirewallPort;
		}
		
		public void SetFirewallUser (string firewallUser)
		{
			this.FirewallUser = firewallUser;
		}
		
		public string GetFirewallUser ()
		{
			return FirewallUser;
		}
		
		public void SetFirewallPassword (string firewallPassword)
		{
			this.FirewallPassword = firewallPassword;
		}
		
		public string GetFirewallPassword ()
		{
			return FirewallPassword;
		}
		
		public string GetFirewallType ()
		{
			return FirewallType;
		}
		
		public void SetFirewallType (string firewallType)
		{
			this.FirewallType = firewallType;
		}

		public string GetAuthorization ()
		{
			return Authorization;
		}

		public void SetAuthorization (string authorization)
		{
			this.Authorization = authorization;
		}
		
		public ObjectTable GetCookies ()
		{
			return Cookies;
		}
		
		/// <summary>
		/// Stores the caller's table itself, so AddCookie adds to that same table.
		/// </summary>
		public void SetCookies (ObjectTable cookies) 
		{
			this.Cookies = cookies;
		}
		public void AddCookie (string name, string value)
		{
			Cookies.Set(name, value);
		}
		
		public int GetTimeout ()
		{
			return Timeout;
		}
		
		public void SetTimeout (int timeout)
		{
			this.Timeout = timeout;
		}
		
		public String GetContentType2 ()
		{
			return ContentType;
		}
		
		public void SetContentType (String contentType)
		{
			this.ContentType = contentType;
		}
		
		public String GetData ()
		{
			return this.Data;
		}
		public void SetData (String data)
		{
			SetDataSource (data);
		}
		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, Data is returned when it is non-empty or when
		/// FormData has no entries. In the second case the result can be null or "". Only an empty
		/// Data together with at least one form field builds a query string from FormData.
		/// </summary>
		public String GetPostBody ()
		{
			if (this.Data != null && !this.Data.Equals("") || FormData.CountEntries() <= 0) {
				return this.Data;
			} else {
				return BuildQueryString (FormData);
			}
		}
		public void SetDataSource (String data){
			if (!FileUtils.IsNullOrEmpty (data)) {
				if (data.IndexOf ("file://") == 0) {
					this.Data = FileUtils.ReadAllText (data.Substring ("file://".IndexOf ("://") + "://".Length));
				} else {
					this.Data = data;
				}
			}
		}
		
		public void SetIfModifiedSince (string ifModifiedSince)
		{
			this.IfModifiedSince = ifModifiedSince;
		}

		public string GetIfModifiedSince ()
		{
			return IfModifiedSince;
		}
		
		public bool GetFollowRedirects ()
		{
			return FollowRedirects;
		}
		
		public void SetFollowRedirects (bool followRedirects)
		{
			this.FollowRedirects = followRedirects;
		}
		
		public string GetReferer ()
		{
			return Referer;
		}
		
		public void SetReferer (string referer)
		{
			this.Referer = referer;
		}
		
		public string GetCharset ()
		{
			return Charset;
		}
		
		public void SetCharset (string charset)
		{
			this.Charset = charset;
		}
		
		public void SetConnectionName (string name)
		{
			this.ConnectionName = name;
		}
	    


		/// <summary>
		/// Casts the response to System.Web.HttpResponse with "as" and returns its
		/// IsClientConnected flag.
		/// </summary>
		internal static bool N<T0>(T0 response, int key1, int key2) where T0 : class
		{
			return (response as System.Web.HttpResponse).IsClientConnected;
		}
	}

}
