using System;

namespace QuadeRix
{
	/// <summary>
	/// Wraps one ISoapClientEngine held in _impl.Key and passes itself to it twice, so the engine's
	/// callbacks come back through the Relay methods below. Each setter turns a ConnectionException
	/// into an ErrorCodeException. Getters and the list accessors have no such wrapping, so their
	/// exceptions reach the caller unchanged.
	/// </summary>
	internal class ConnectionProxy4: IFieldWriter3, IDisposable
	{
		/// <summary>
		/// The Auth values 0 to 6 match both the GetAuthTypeName switch and the LookupTable346
		/// entries. Change all three together.
		/// </summary>
		public const int AuthBasic = 0;
        	 
		public const int AuthDigest = 1;
        	 
		public const int AuthProprietary = 2;
        	 
		public const int AuthNone = 3;
        	 
		public const int AuthNtlm = 4;
        	 
		public const int AuthNegotiate = 5;
        	 
		public const int AuthOAuth = 6;
        	 
		/// <summary>
		/// The Redirect values 0 to 2 are the only ones GetRedirectModeName and SetRedirectModeName
		/// accept.
		/// </summary>
		public const int RedirectNever = 0;
        	 
		public const int RedirectAlways = 1;
        	 
		public const int RedirectSameScheme = 2;
        	 
		/// <summary>
		/// The Format values 0 to 2 belong to the serialization mode, not to GetFormat, which uses
		/// the Auth constants instead.
		/// </summary>
		public const int FormatText = 0;
        	 
		public const int FormatXml = 1;
        	 
		public const int FormatFullXml = 2;
        	 
		private IKeySink eventSink;
		/// <summary>
		/// Dispose sets Key to null. After that, every member except Dispose and SetHandler
		/// dereferences null and throws NullReferenceException.
		/// </summary>
		private DsaPublicKeyReader2.DsaKeyHolder _impl;



		public ConnectionProxy4():this(null)
		{ }



		/// <summary>
		/// The listener may be null. Every Relay method checks for null and then does nothing.
		/// </summary>
		public ConnectionProxy4(IKeySink eventlistener)
		{
			_impl = new DsaPublicKeyReader2.DsaKeyHolder();
			_impl.Key = null;

			// eventSink is set again on the next line, so this null only matters if that
			// assignment is removed.
			eventSink = null;

			eventSink = eventlistener;
			// If any default setter below throws a ConnectionException, it is caught here and
			// construction still succeeds. The defaults after the failing call are then never
			// applied, and Key may be set but only partly initialised.
			try {
				// The engine is created with this instance in both positions. The Relay methods
				// depend on that wiring.
				_impl.Key = (ISoapClientEngine)( new ISoapClientEngine(this, this) );
				_impl.Key.SetRequestAccept("");
				_impl.Key.y("");
				_impl.Key.SetRequestAuthorization("");
				_impl.Key.SetRequestAuthScheme(0);
				_impl.Key.SetRedirectPolicy(0);
				((TransferConnection)_impl.Key).SetTargetFilePath("");
				_impl.Key.q("");
				_impl.Key.E("");
				_impl.Key.SetRequestPassword("");
				_impl.Key.I("http://schemas.xmlsoap.org/soap/encoding/");
				// SetTimeoutValue is the call SetMaxRetries writes through, so GetMaxRetries starts at 60.
				_impl.Key.SetTimeoutSetting(60);
				// SetStartOffset is the call SetContentLength writes through, so the content length starts at
				// 0.
				_impl.Key.SetStartOffset(0);
				_impl.Key.SetTargetUrl("");
				_impl.Key.SetRequestUser("");
				_impl.Key.SetXPath("");
			}
			catch (ConnectionException ) {
			}
		}




		/// <summary>
		/// Calling Dispose twice does nothing the second time, because Key is set to null after the
		/// first call.
		/// </summary>
		public void Dispose()
		{
			if ((_impl.Key != null))
			{
				
				_impl.Key.Dispose();
				_impl.Key = null;
			}
		}



		/// <summary>
		/// Replaces the listener for all later events. Passing null turns relaying off.
		/// </summary>
		public void SetHandler(IKeySink eventlistener)
		{
			eventSink = eventlistener;
		}




		/// <summary>
		/// The engine's result is cast to String. A null result passes through as null, and a
		/// non-string value throws InvalidCastException.
		/// </summary>
		public String GetRealm()
		{
			Object propResult = _impl.Key.GetRequestAccept();
			return ((String) propResult);
		}


		public void SetRealm(String prop)
		{
			try {
				_impl.Key.SetRequestAccept(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetPassword()
		{
			System.ICloneable propResult = _impl.Key.L();
			return (String) propResult;
		}


		public void SetPassword(String prop)
		{
			try {
				_impl.Key.y(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetDomain()
		{
			System.ICloneable propResult = _impl.Key.GetRequestAuthorization();
			return (String) propResult;
		}


		public void SetDomain(String prop)
		{
			try {
				_impl.Key.SetRequestAuthorization(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetAuthType()
		{
			int propResult = _impl.Key.GetRequestAuthScheme();
			return propResult;
		}




		/// <summary>
		/// Values outside 0 to 6 throw a ConnectionException inside the try, so the caller sees an
		/// ErrorCodeException.
		/// </summary>
		public String GetAuthTypeName()
		{
			try {
				int tmpValue = GetAuthType();
				switch (tmpValue) {
					case ConnectionProxy4.AuthBasic:
						return "BASIC";
					case ConnectionProxy4.AuthDigest:
						return "DIGEST";
					case ConnectionProxy4.AuthProprietary:
						return "PROPRIETARY";
					case ConnectionProxy4.AuthNone:
						return "NONE";
					case ConnectionProxy4.AuthNtlm:
						return "NTLM";
					case ConnectionProxy4.AuthNegotiate:
						return "NEGOTIATE";
					case ConnectionProxy4.AuthOAuth:
						return "OAUTH";
					default:
						throw new ConnectionException("The Enum value '" + tmpValue + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void SetAuthType(int prop)
		{
			try {
				_impl.Key.SetRequestAuthScheme(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		/// <summary>
		/// Names are trimmed and then matched case-sensitively, so " NTLM " works and "ntlm" does
		/// not. A null argument also ends in an ErrorCodeException.
		/// </summary>
		public void SetAuthTypeName(String prop)
		{
			try {
				String tmpString = prop;
				if (tmpString == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				tmpString = tmpString.Trim();

				// The map is built once on first use and stored in the shared LookupTables, so
				// every instance uses it afterwards.
				if (LookupTables.LookupTable346 == null) {
					// The capacity of 7 matches the seven entries. If a name is added here, it
					// also needs a case in the switch below.
					System.Collections.Generic.Dictionary<String, int> tmpMap = new System.Collections.Generic.Dictionary<String, int>(7);
					tmpMap.Add("BASIC", 0);
					tmpMap.Add("DIGEST", 1);
					tmpMap.Add("PROPRIETARY", 2);
					tmpMap.Add("NONE", 3);
					tmpMap.Add("NTLM", 4);
					tmpMap.Add("NEGOTIATE", 5);
					tmpMap.Add("OAUTH", 6);
					LookupTables.LookupTable346 = tmpMap;
				}

				int tempInt;
				if (LookupTables.LookupTable346.TryGetValue(tmpString, out tempInt)) {
					switch(tempInt) {
						case 0:
							SetAuthType(ConnectionProxy4.AuthBasic);
							return;
						case 1:
							SetAuthType(ConnectionProxy4.AuthDigest);
							return;
						case 2:
							SetAuthType(ConnectionProxy4.AuthProprietary);
							return;
						case 3:
							SetAuthType(ConnectionProxy4.AuthNone);
							return;
						case 4:
							SetAuthType(ConnectionProxy4.AuthNtlm);
							return;
						case 5:
							SetAuthType(ConnectionProxy4.AuthNegotiate);
							return;
						case 6:
							SetAuthType(ConnectionProxy4.AuthOAuth);
							return;
					}
				}
				// The message quotes the argument as passed, before trimming.
				throw new ConnectionException(string.Concat("The Enum string value '", prop, "' is invalid."));
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}










		public bool IsTraceEnabled()
		{
			bool propResult = _impl.Key.IsSessionConnected();
			return propResult;
		}


		public void SetTraceEnabled(bool prop)
		{
			try {
				_impl.Key.SetRequestConnected(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetUserName()
		{
			System.IComparable propResult = _impl.Key.Uo();
			return (String) propResult;
		}


		public void SetUserName(String prop)
		{
			try {
				_impl.Key.Qd(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}





		/// <summary>
		/// An index outside the list makes ArrayList throw ArgumentOutOfRangeException, which is
		/// not wrapped. The same applies to every indexed header, attachment, param and chunk
		/// accessor.
		/// </summary>
		public void RemoveSoapHeaderAt(int arrayIndex)
		{
			((System.Collections.ArrayList)_impl.Key.GetRequestCookies()).RemoveAt(arrayIndex);
		}




		public void ClearSoapHeaders()
		{
			((System.Collections.ArrayList)_impl.Key.GetRequestCookies()).Clear();
		}


		/// <summary>
		/// Adds a Cookie built with its default constructor. Its fields stay unset until the
		/// indexed setters fill them.
		/// </summary>
		public void AddEmptySoapHeader()
		{
			((System.Collections.ArrayList)_impl.Key.GetRequestCookies()).Add(new Cookie());
		}


		/// <summary>
		/// The two strings go straight to the Cookie constructor, in this order.
		/// </summary>
		public void AddSoapHeaderValue(String pSender, String pReferer)
		{
			((System.Collections.ArrayList)_impl.Key.GetRequestCookies()).Add(new Cookie(pSender, pReferer));
		}




		public int GetSoapHeaderCount()
		{
			int tmpInt = ((System.Collections.ArrayList)_impl.Key.GetRequestCookies()).Count;
			return tmpInt;
		}


		public String GetSoapHeaderName(int arrayIndex)
		{
			// The list is cast to ArrayList and each element to Cookie. Any other element type
			// throws InvalidCastException.
			String tmpString = (String) ((Cookie) ((System.Collections.ArrayList)_impl.Key.GetRequestCookies())[arrayIndex]).GetDomain();
			return tmpString;
		}


		public String GetSoapHeaderText(int arrayIndex)
		{
			String tmpString = (String) ((Cookie) ((System.Collections.ArrayList)_impl.Key.GetRequestCookies())[arrayIndex]).GetExpires();
			return tmpString;
		}


		public String GetSoapHeaderLabel(int arrayIndex)
		{
			String tmpString = (String) ((Cookie) ((System.Collections.ArrayList)_impl.Key.GetRequestCookies())[arrayIndex]).GetName();
			return tmpString;
		}


		public void SetSoapHeaderName(int arrayIndex, String prop)
		{
			try {
				((Cookie) ((System.Collections.ArrayList)_impl.Key.GetRequestCookies())[arrayIndex]).SetName(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetSoapHeaderMustUnderstand(int arrayIndex)
		{
			String tmpString = (String) ((Cookie) ((System.Collections.ArrayList)_impl.Key.GetRequestCookies())[arrayIndex]).GetFrameworkLabel();
			return tmpString;
		}


		public bool IsSoapHeaderRequired(int arrayIndex)
		{
			bool tmpBoolean = ((Cookie) ((System.Collections.ArrayList)_impl.Key.GetRequestCookies())[arrayIndex]).GetSecure();
			return tmpBoolean;
		}


		public String GetSoapHeaderActor(int arrayIndex)
		{
			String tmpString = (String) ((Cookie) ((System.Collections.ArrayList)_impl.Key.GetRequestCookies())[arrayIndex]).GetValue();
			return tmpString;
		}


		public void SetSoapHeaderActor(int arrayIndex, String prop)
		{
			try {
				((Cookie) ((System.Collections.ArrayList)_impl.Key.GetRequestCookies())[arrayIndex]).SetValue(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetHostName()
		{
			Object propResult = _impl.Key.GetFaultActor();
			return (String) propResult;
		}




		public String GetCookieHeader()
		{
			Object propResult = _impl.Key.GetFaultCode();
			return (String) propResult;
		}




		public String GetContentType()
		{
			System.Collections.IEnumerable propResult = _impl.Key.GetFaultString();
			return (String) propResult;
		}




		/// <summary>
		/// Each call passes a new FirewallSettings to the engine through ApplyFirewallSettings. What ApplyFirewallSettings does with it
		/// is up to the engine.
		/// </summary>
		public void AddEmptyCookie()
		{
			try {
				_impl.Key.ApplyFirewallSettings(new FirewallSettings());
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}



		/// <summary>
		/// The flag is read from, and written to, the same GetFirewallConfig() object that holds the proxy host,
		/// port, user and type.
		/// </summary>
		public bool IsProxyEnabled()
		{
			bool propResult = _impl.Key.GetFirewallConfig().GetFrameworkLabel();
			return propResult;
		}



		public void SetProxyEnabled(bool prop)
		{
			try {
				_impl.Key.GetFirewallConfig().SetAutoDetect(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetProxyType()
		{
			int propResult = _impl.Key.GetFirewallConfig().GetFirewallType();
			return propResult;
		}




		/// <summary>
		/// Only the values 0 to 3 have names, and SetProxyTypeName maps them back in the same
		/// order.
		/// </summary>
		public String GetProxyTypeName()
		{
			try {
				int tmpValue = GetProxyType();
				switch (tmpValue) {
					case 0:
						return "NONE";
					case 1:
						return "TUNNEL";
					case 2:
						return "SOCKS4";
					case 3:
						return "SOCKS5";
					default:
						throw new ConnectionException("The Enum value '" + tmpValue + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void SetProxyType(int prop)
		{
			try {
				_impl.Key.GetFirewallConfig().SetFirewallType(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		/// <summary>
		/// Matching uses String.Equals after trimming, so it is ordinal and case-sensitive.
		/// </summary>
		public void SetProxyTypeName(String prop)
		{
			try {
				String tmpString = prop;
				if (tmpString == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				tmpString = tmpString.Trim();
				if (tmpString.Equals("NONE")) {
					SetProxyType(0);
					return;
				}
				if (tmpString.Equals("TUNNEL")) {
					SetProxyType(1);
					return;
				}
				if (tmpString.Equals("SOCKS4")) {
					SetProxyType(2);
					return;
				}
				if (tmpString.Equals("SOCKS5")) {
					SetProxyType(3);
					return;
				}
				throw new ConnectionException(string.Concat("The Enum string value '", prop, "' is invalid."));
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetProxyHost()
		{
			System.IEquatable<String> propResult = _impl.Key.GetFirewallConfig().GetHost();
			return (String) propResult;
		}


		public void SetProxyHost(String prop)
		{
			try {
				_impl.Key.GetFirewallConfig().SetHost(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		/// <summary>
		/// This getter reads GetFirewallConfig().GetPassword, and SetProxyUser writes GetFirewallConfig().SetPassword. The pair
		/// stays consistent as long as both are changed together.
		/// </summary>
		public String GetProxyUser()
		{
			System.Collections.Generic.IEnumerable<char> propResult = _impl.Key.GetFirewallConfig().GetPassword();
			return (String) propResult;
		}


		public void SetProxyUser(String prop)
		{
			try {
				_impl.Key.GetFirewallConfig().SetPassword(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetProxyPort()
		{
			int propResult = _impl.Key.GetFirewallConfig().GetPort();
			return propResult;
		}


		public void SetProxyPort(int prop)
		{
			try {
				_impl.Key.GetFirewallConfig().SetPort(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		/// <summary>
		/// This getter reads GetFirewallConfig().GetUser, and SetProxyPassword writes GetFirewallConfig().SetUser, so the pair
		/// matches.
		/// </summary>
		public String GetProxyPassword()
		{
			System.IComparable propResult = _impl.Key.GetFirewallConfig().GetUser();
			return (String) propResult;
		}


		public void SetProxyPassword(String prop)
		{
			try {
				_impl.Key.GetFirewallConfig().SetUser(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetRedirectMode()
		{
			int propResult = _impl.Key.GetRedirectPolicy();
			return propResult;
		}




		public String GetRedirectModeName()
		{
			try {
				int tmpValue = GetRedirectMode();
				switch (tmpValue) {
					case ConnectionProxy4.RedirectNever:
						return "NEVER";
					case ConnectionProxy4.RedirectAlways:
						return "ALWAYS";
					case ConnectionProxy4.RedirectSameScheme:
						return "SAME_SCHEME";
					default:
						throw new ConnectionException("The Enum value '" + tmpValue + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void SetRedirectMode(int prop)
		{
			try {
				_impl.Key.SetRedirectPolicy(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		/// <summary>
		/// The names are trimmed and case-sensitive, and they map to the Redirect constants 0 to 2.
		/// </summary>
		public void SetRedirectModeName(String prop)
		{
			try {
				String tmpString = prop;
				if (tmpString == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				tmpString = tmpString.Trim();
				if (tmpString.Equals("NEVER")) {
					SetRedirectMode(ConnectionProxy4.RedirectNever);
					return;
				}
				if (tmpString.Equals("ALWAYS")) {
					SetRedirectMode(ConnectionProxy4.RedirectAlways);
					return;
				}
				if (tmpString.Equals("SAME_SCHEME")) {
					SetRedirectMode(ConnectionProxy4.RedirectSameScheme);
					return;
				}
				throw new ConnectionException(string.Concat("The Enum string value '", prop, "' is invalid."));
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public bool IsKeepAlive()
		{
			bool propResult = _impl.Key.IsRequestIdle();
			return propResult;
		}




		public String GetAgent()
		{
			System.IComparable propResult = _impl.Key.GetRequestIfModifiedSince();
			return (String) propResult;
		}


		public void SetAgent(String prop)
		{
			try {
				_impl.Key.SetRequestIfModifiedSince(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetEncodingOptions()
		{
			System.IConvertible propResult = ((TransferConnection)_impl.Key).GetTargetFilePath();
			return (String) propResult;
		}


		/// <summary>
		/// This writes the same target path that GetEncodingOptions returns.
		/// </summary>
		public void SetSoapActionValue(String prop)
		{
			try {
				((TransferConnection)_impl.Key).SetTargetFilePath(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetAcceptHeader()
		{
			System.Collections.IEnumerable propResult = _impl.Key.GetRangeHeader();
			return (String) propResult;
		}


		public void SetAcceptHeader(String prop)
		{
			try {
				_impl.Key.SetRangeHeader(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetNamespaceUri()
		{
			System.IEquatable<String> propResult = _impl.Key.D();
			return (String) propResult;
		}


		public void SetNamespaceUri(String prop)
		{
			try {
				_impl.Key.q(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetCharset()
		{
			Object propResult = _impl.Key.c();
			return (String) propResult;
		}


		public void SetCharset(String prop)
		{
			try {
				_impl.Key.E(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}





		public void RemoveHeaderAt(int arrayIndex)
		{
			((System.Collections.ArrayList)_impl.Key.GetHeaders()).RemoveAt(arrayIndex);
		}




		public void ClearHeaders()
		{
			((System.Collections.ArrayList)_impl.Key.GetHeaders()).Clear();
		}


		/// <summary>
		/// Adds an XmlAttribute built with its default constructor to the engine's GetHeaders list. The
		/// indexed setters fill it in later.
		/// </summary>
		public void AddHeader()
		{
			((System.Collections.ArrayList)_impl.Key.GetHeaders()).Add(new XmlAttribute());
		}


		public void AddNamedHeader(String pCookieName, String pCookieValue)
		{
			((System.Collections.ArrayList)_impl.Key.GetHeaders()).Add(new XmlAttribute(pCookieName, pCookieValue));
		}




		public int GetHeaderCount()
		{
			int tmpInt = ((System.Collections.ArrayList)_impl.Key.GetHeaders()).Count;
			return tmpInt;
		}


		public String GetHeaderName(int arrayIndex)
		{
			String tmpString = (String) ((XmlAttribute) ((System.Collections.ArrayList)_impl.Key.GetHeaders())[arrayIndex]).GetName();
			return tmpString;
		}


		public void SetHeaderName(int arrayIndex, String prop)
		{
			try {
				((XmlAttribute) ((System.Collections.ArrayList)_impl.Key.GetHeaders())[arrayIndex]).SetName(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetHeaderValue(int arrayIndex)
		{
			String tmpString = (String) ((XmlAttribute) ((System.Collections.ArrayList)_impl.Key.GetHeaders())[arrayIndex]).GetValue();
			return tmpString;
		}


		public void SetHeaderValue(int arrayIndex, String prop)
		{
			try {
				((XmlAttribute) ((System.Collections.ArrayList)_impl.Key.GetHeaders())[arrayIndex]).SetValue(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetVersion()
		{
			Object propResult = _impl.Key.GetExtraHeaders();
			return (String) propResult;
		}


		public void SetVersion(String prop)
		{
			try {
				_impl.Key.SetExtraHeaders(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}





		public void RemoveAttachmentAt(int arrayIndex)
		{
			((System.Collections.ArrayList)_impl.Key.GetRequestAttachments()).RemoveAt(arrayIndex);
		}




		public void ClearAttachments()
		{
			((System.Collections.ArrayList)_impl.Key.GetRequestAttachments()).Clear();
		}


		/// <summary>
		/// Adds an SmsMessage built with its default constructor to the GetAttachments list.
		/// </summary>
		public void AddAttachment()
		{
			((System.Collections.ArrayList)_impl.Key.GetRequestAttachments()).Add(new SmsMessage());
		}


		public void AddNamedAttachment(String pHeader, String pValue)
		{
			((System.Collections.ArrayList)_impl.Key.GetRequestAttachments()).Add(new SmsMessage(pHeader, pValue));
		}




		public int GetAttachmentCount()
		{
			int tmpInt = ((System.Collections.ArrayList)_impl.Key.GetRequestAttachments()).Count;
			return tmpInt;
		}


		/// <summary>
		/// Each attachment getter reads a different SmsMessage member from the one its setter
		/// writes. Keep every pair together when editing.
		/// </summary>
		public String GetAttachmentName(int arrayIndex)
		{
			String tmpString = (String) ((SmsMessage) ((System.Collections.ArrayList)_impl.Key.GetRequestAttachments())[arrayIndex]).GetOsMajorVersion();
			return tmpString;
		}


		public void SetAttachmentName(int arrayIndex, String prop)
		{
			try {
				((SmsMessage) ((System.Collections.ArrayList)_impl.Key.GetRequestAttachments())[arrayIndex]).SetTag(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetAttachmentType(int arrayIndex)
		{
			String tmpString = (String) ((SmsMessage) ((System.Collections.ArrayList)_impl.Key.GetRequestAttachments())[arrayIndex]).GetLookupText();
			return tmpString;
		}


		public void SetAttachmentType(int arrayIndex, String prop)
		{
			try {
				((SmsMessage) ((System.Collections.ArrayList)_impl.Key.GetRequestAttachments())[arrayIndex]).SetName(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetAttachmentId(int arrayIndex)
		{
			String tmpString = (String) ((SmsMessage) ((System.Collections.ArrayList)_impl.Key.GetRequestAttachments())[arrayIndex]).GetDotNetLabelText();
			return tmpString;
		}


		public void SetAttachmentId(int arrayIndex, String prop)
		{
			try {
				((SmsMessage) ((System.Collections.ArrayList)_impl.Key.GetRequestAttachments())[arrayIndex]).AppendText(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetParamCount()
		{
			int tmpInt = ((System.Collections.ArrayList)_impl.Key.GetParameters()).Count;
			return tmpInt;
		}


		public String GetParamName(int arrayIndex)
		{
			String tmpString = (String) ((TextAccumulator2) ((System.Collections.ArrayList)_impl.Key.GetParameters())[arrayIndex]).GetFrameworkLabel();
			return tmpString;
		}


		public void SetParamName(int arrayIndex, String prop)
		{
			try {
				((TextAccumulator2) ((System.Collections.ArrayList)_impl.Key.GetParameters())[arrayIndex]).SetText(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetParamValue(int arrayIndex)
		{
			String tmpString = (String) ((TextAccumulator2) ((System.Collections.ArrayList)_impl.Key.GetParameters())[arrayIndex]).GetBuffer();
			return tmpString;
		}


		public void SetParamValue(int arrayIndex, String prop)
		{
			try {
				((TextAccumulator2) ((System.Collections.ArrayList)_impl.Key.GetParameters())[arrayIndex]).SetBuffer(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetBodyText()
		{
			Object propResult = _impl.Key.GetRequestPassword();
			return (String) propResult;
		}


		public void SetBodyText(String prop)
		{
			try {
				_impl.Key.SetRequestPassword(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetBodyXml()
		{
			Object propResult = _impl.Key.GetPragma();
			return (String) propResult;
		}


		public void SetBodyXml(String prop)
		{
			try {
				_impl.Key.SetPragma(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		/// <summary>
		/// Each Add method hands a new ProxySettings2 to the engine through SetRequestProxy.
		/// </summary>
		public void AddEmptyPart()
		{
			try {
				_impl.Key.SetRequestProxy(new ProxySettings2());
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void AddPart(String pSocksHostname, int pSocksPort)
		{
			try {
				_impl.Key.SetRequestProxy(new ProxySettings2(pSocksHostname, pSocksPort));
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void AddPartFull(String pSocksHostname, int pSocksPort, String pSocksUsername, String pSocksPassword)
		{
			try {
				_impl.Key.SetRequestProxy(new ProxySettings2(pSocksHostname, pSocksPort, pSocksUsername, pSocksPassword));
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetFormat()
		{
			int propResult = _impl.Key.GetRequestProxy().GetFrameworkLabel();
			return propResult;
		}




		/// <summary>
		/// This reuses the Auth constants but stops at NEGOTIATE, so a format value of 6 throws
		/// here even though it is a valid auth type.
		/// </summary>
		public String GetFormatName()
		{
			try {
				int tmpValue = GetFormat();
				switch (tmpValue) {
					case ConnectionProxy4.AuthBasic:
						return "BASIC";
					case ConnectionProxy4.AuthDigest:
						return "DIGEST";
					case ConnectionProxy4.AuthProprietary:
						return "PROPRIETARY";
					case ConnectionProxy4.AuthNone:
						return "NONE";
					case ConnectionProxy4.AuthNtlm:
						return "NTLM";
					case ConnectionProxy4.AuthNegotiate:
						return "NEGOTIATE";
					default:
						throw new ConnectionException("The Enum value '" + tmpValue + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void SetFormat(int prop)
		{
			try {
				_impl.Key.GetRequestProxy().SetStatus(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		/// <summary>
		/// The accepted names match GetFormatName: six entries in LookupTable347, with no OAUTH.
		/// </summary>
		public void SetFormatName(String prop)
		{
			try {
				String tmpString = prop;
				if (tmpString == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				tmpString = tmpString.Trim();

				// Like LookupTable346, this map is built on first use and shared through
				// LookupTables.
				if (LookupTables.LookupTable347 == null) {
					System.Collections.Generic.Dictionary<String, int> tmpMap = new System.Collections.Generic.Dictionary<String, int>(6);
					tmpMap.Add("BASIC", 0);
					tmpMap.Add("DIGEST", 1);
					tmpMap.Add("PROPRIETARY", 2);
					tmpMap.Add("NONE", 3);
					tmpMap.Add("NTLM", 4);
					tmpMap.Add("NEGOTIATE", 5);
					LookupTables.LookupTable347 = tmpMap;
				}

				int tempInt;
				if (LookupTables.LookupTable347.TryGetValue(tmpString, out tempInt)) {
					switch(tempInt) {
						case 0:
							SetFormat(ConnectionProxy4.AuthBasic);
							return;
						case 1:
							SetFormat(ConnectionProxy4.AuthDigest);
							return;
						case 2:
							SetFormat(ConnectionProxy4.AuthProprietary);
							return;
						case 3:
							SetFormat(ConnectionProxy4.AuthNone);
							return;
						case 4:
							SetFormat(ConnectionProxy4.AuthNtlm);
							return;
						case 5:
							SetFormat(ConnectionProxy4.AuthNegotiate);
							return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", prop, "' is invalid."));
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public bool IsCompressed()
		{
			bool propResult = _impl.Key.GetRequestProxy().IsEnabled();
			return propResult;
		}



		public void SetCompressed(bool prop)
		{
			try {
				_impl.Key.GetRequestProxy().SetEnabled(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetCompression()
		{
			System.Collections.Generic.IEnumerable<char> propResult = _impl.Key.GetRequestProxy().GetPassword();
			return (String) propResult;
		}


		public void SetCompression(String prop)
		{
			try {
				_impl.Key.GetRequestProxy().SetPassword(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		/// <summary>
		/// Reads and writes GetRequestProxy().GetPort and GetRequestProxy().SetPort, the same object that holds the format,
		/// compression flag and locale.
		/// </summary>
		public int GetTimeout()
		{
			int propResult = _impl.Key.GetRequestProxy().GetPort();
			return propResult;
		}


		public void SetTimeout(int prop)
		{
			try {
				_impl.Key.GetRequestProxy().SetPort(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetEncodingName()
		{
			System.IConvertible propResult = _impl.Key.GetRequestProxy().GetServerUrl();
			return (String) propResult;
		}


		public void SetEncodingName(String prop)
		{
			try {
				_impl.Key.GetRequestProxy().SetServerUrl(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetLocale()
		{
			Object propResult = _impl.Key.GetRequestProxy().GetUserName();
			return (String) propResult;
		}


		public void SetLocale(String prop)
		{
			try {
				_impl.Key.GetRequestProxy().SetUserName(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetMimeType()
		{
			System.Collections.IEnumerable propResult = _impl.Key.GetRequestReferer();
			return (String) propResult;
		}


		public void SetMimeType(String prop)
		{
			try {
				_impl.Key.SetRequestReferer(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetCulture()
		{
			System.Collections.IEnumerable propResult = _impl.Key.GetReturnValue();
			return (String) propResult;
		}




		public String GetReferer()
		{
			System.ICloneable propResult = _impl.Key.Vq();
			return (String) propResult;
		}


		public void SetReferer(String prop)
		{
			try {
				_impl.Key.I(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetOrigin()
		{
			System.ICloneable propResult = _impl.Key.VW();
			return (String) propResult;
		}


		public void SetOrigin(String prop)
		{
			try {
				_impl.Key.WG(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetUserAgentString()
		{
			Object propResult = _impl.Key.VI();
			return (String) propResult;
		}


		public void SetUserAgentString(String prop)
		{
			try {
				_impl.Key.WW(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetAcceptLanguage()
		{
			System.IConvertible propResult = _impl.Key.GetStatusLine();
			return (String) propResult;
		}




		/// <summary>
		/// This is the value the constructor sets to 60 through SetTimeoutValue.
		/// </summary>
		public int GetMaxRetries()
		{
			int propResult = _impl.Key.GetTimeoutSetting();
			return propResult;
		}


		public void SetMaxRetries(int prop)
		{
			try {
				_impl.Key.SetTimeoutSetting(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		/// <summary>
		/// The cast to byte[] lets null through, and any other type throws InvalidCastException.
		/// </summary>
		public Byte[] GetPayloadBytes()
		{
			Object propResult = _impl.Key.GetReceivedBytes();
			return (byte[]) propResult;
		}




		public long GetContentLength()
		{
			long propResult = _impl.Key.GetStartOffset();
			return propResult;
		}


		public void SetContentLength(long prop)
		{
			try {
				_impl.Key.SetStartOffset(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetEtag()
		{
			System.IComparable<String> propResult = _impl.Key.GetResponseHeaderText();
			return (String) propResult;
		}




		public String GetLastModified()
		{
			System.IComparable<String> propResult = _impl.Key.GetTargetUrl();
			return (String) propResult;
		}


		public void SetLastModified(String prop)
		{
			try {
				_impl.Key.SetTargetUrl(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetCacheControl()
		{
			System.ICloneable propResult = _impl.Key.GetRequestUser();
			return (String) propResult;
		}


		public void SetCacheControl(String prop)
		{
			try {
				_impl.Key.SetRequestUser(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetSerializationMode()
		{
			int propResult = _impl.Key.VN();
			return propResult;
		}




		public String GetSerializationModeName()
		{
			try {
				int tmpValue = GetSerializationMode();
				switch (tmpValue) {
					case ConnectionProxy4.FormatText:
						return "TEXT";
					case ConnectionProxy4.FormatXml:
						return "XML";
					case ConnectionProxy4.FormatFullXml:
						return "FULL_XML";
					default:
						throw new ConnectionException("The Enum value '" + tmpValue + "' is invalid.");
				}
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void SetSerializationMode(int prop)
		{
			try {
				_impl.Key.WJ(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		/// <summary>
		/// The names are trimmed and case-sensitive, and they map to the Format constants 0 to 2.
		/// </summary>
		public void SetSerializationModeName(String prop)
		{
			try {
				String tmpString = prop;
				if (tmpString == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				tmpString = tmpString.Trim();
				if (tmpString.Equals("TEXT")) {
					SetSerializationMode(ConnectionProxy4.FormatText);
					return;
				}
				if (tmpString.Equals("XML")) {
					SetSerializationMode(ConnectionProxy4.FormatXml);
					return;
				}
				if (tmpString.Equals("FULL_XML")) {
					SetSerializationMode(ConnectionProxy4.FormatFullXml);
					return;
				}
				throw new ConnectionException(string.Concat("The Enum string value '", prop, "' is invalid."));
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		/// <summary>
		/// The chunk list can only be read here. Nothing in this class adds to it or removes from
		/// it.
		/// </summary>
		public int GetChunkCount()
		{
			int tmpInt = ((System.Collections.ArrayList)_impl.Key.GetXPathEntries()).Count;
			return tmpInt;
		}


		public String GetChunkText(int arrayIndex)
		{
			String tmpString = (String) ((PropertyEntry) ((System.Collections.ArrayList)_impl.Key.GetXPathEntries())[arrayIndex]).GetKey();
			return tmpString;
		}


		public String GetChunkLabel(int arrayIndex)
		{
			String tmpString = (String) ((PropertyEntry) ((System.Collections.ArrayList)_impl.Key.GetXPathEntries())[arrayIndex]).GetValue();
			return tmpString;
		}


		public String GetChunkData(int arrayIndex)
		{
			String tmpString = (String) ((PropertyEntry) ((System.Collections.ArrayList)_impl.Key.GetXPathEntries())[arrayIndex]).GetPrefix();
			return tmpString;
		}


		public String GetChunkSize(int arrayIndex)
		{
			String tmpString = (String) ((PropertyEntry) ((System.Collections.ArrayList)_impl.Key.GetXPathEntries())[arrayIndex]).GetContent();
			return tmpString;
		}




		public int GetAttempts()
		{
			int propResult = _impl.Key.GetXChildCount();
			return propResult;
		}




		public String GetSessionId()
		{
			System.IConvertible propResult = _impl.Key.GetXElementName();
			return (String) propResult;
		}




		public String GetSessionKey()
		{
			System.IComparable propResult = _impl.Key.GetXNamespace();
			return (String) propResult;
		}




		public String GetSessionToken()
		{
			Object propResult = _impl.Key.GetXParentName();
			return (String) propResult;
		}




		public String GetSessionState()
		{
			System.IConvertible propResult = _impl.Key.GetXPath();
			return (String) propResult;
		}


		public void SetSessionState(String prop)
		{
			try {
				_impl.Key.SetXPath(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetSessionCookie()
		{
			System.IComparable<String> propResult = _impl.Key.GetXSubtree();
			return (String) propResult;
		}




		public String GetSessionName()
		{
			System.IComparable<String> propResult = _impl.Key.GetXText();
			return (String) propResult;
		}


		public void SetOption(String pName, String pValue)
		{
			try {
				_impl.Key.h(pName, pValue);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void SetAttribute(String pField, String pValue)
		{
			try {
				_impl.Key.b(pField, pValue);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void SetNamedFlag(String pField, String pValue)
		{
			try {
				_impl.Key.F(pField, pValue);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		/// <summary>
		/// The as cast turns any result that is not a string into null, so this never throws
		/// InvalidCastException, unlike the property getters.
		/// </summary>
		public String GetValueByKey(String pField)
		{
			try {
				return (_impl.Key.F(pField) as String);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		/// <summary>
		/// Calls the overload of E with no arguments, not the one-argument E that sets the charset.
		/// </summary>
		public void Reset()
		{
			try {
				_impl.Key.BuildPacket();
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetTextByKey(String pFile)
		{
			try {
				return (_impl.Key.b(pFile) as String);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void Flush()
		{
			try {
				_impl.Key.ProcessEvents();
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void Close()
		{
			try {
				_impl.Key.EvaluatePacket();
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public bool HasKey(String pField)
		{
			try {
				return _impl.Key.D(pField);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void Commit()
		{
			try {
				_impl.Key.q();
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void Rollback()
		{
			try {
				_impl.Key.I();
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void Begin()
		{
			try {
				_impl.Key.SendPacket();
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void Finish()
		{
			try {
				_impl.Key.ResetRequest();
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		/// <summary>
		/// The value SetOption stored under the name (the engine keeps options with the named values).
		/// </summary>
		public String GetIdByKey(String pField)
		{
			try {
				return _impl.Key.b(pField);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}










		/// <summary>
		/// Every Relay method is virtual and forwards to the listener only when one is set.
		/// Otherwise the event is dropped.
		/// </summary>
		public virtual void RelayPair(int errorCode, String message)
		{
			if ((eventSink != null))
			{
				eventSink.OnRecordReceived(errorCode, message);
			}
		}


		public virtual void RelayTriple(String pHeader, int pStatus, String pDescription)
		{
			if ((eventSink != null))
			{
				eventSink.OnHeaderReceived(pHeader, pStatus, pDescription);
			}
		}


		public virtual void RelayIdValue(int responseCode, String responseData)
		{
			if ((eventSink != null))
			{
				eventSink.OnResponseReceived(responseCode, responseData);
			}
		}


		public virtual void RelayIndex(int responseCode)
		{
			if ((eventSink != null))
			{
				eventSink.OnCountChanged(responseCode);
			}
		}


		/// <summary>
		/// The engine's transferred count arrives as the first argument of OnErrorReceived.
		/// </summary>
		public virtual void RelayIndexedValue(int pTransferred, String pData)
		{
			if ((eventSink != null))
			{
				eventSink.OnErrorReceived(pTransferred, pData);
			}
		}


		public virtual void RelayStringPair(String pHeader, String pValue)
		{
			if ((eventSink != null))
			{
				eventSink.OnNameChanged(pHeader, pValue);
			}
		}


		public virtual void RelayFlagArray(String pName, bool[] pTraversalTarget)
		{
			if ((eventSink != null))
			{
				eventSink.OnFlagsChanged(pName, pTraversalTarget);
			}
		}


		public virtual void RelayFullRequest(String resource, String type, String id, String parentType, String parentId, bool isFolder)
		{
			if ((eventSink != null))
			{
				eventSink.OnSessionChanged(resource, type, id, parentType, parentId, isFolder);
			}
		}


		public virtual void RelayCount(int status)
		{
			if ((eventSink != null))
			{
				eventSink.OnTimeoutChanged(status);
			}
		}


		public virtual void RelayOrderedTriple(String pHeader, int pStatus, String pDescription)
		{
			if ((eventSink != null))
			{
				eventSink.OnMessageReceived(pHeader, pStatus, pDescription);
			}
		}


		/// <summary>
		/// The arguments are passed through unchanged and in the same order.
		/// </summary>
		public virtual void RelayLongValue(int pTransferred, long pConnTime, int pBytesSec)
		{
			if ((eventSink != null))
			{
				eventSink.OnProgressChanged(pTransferred, pConnTime, pBytesSec);
			}
		}
	}
}
