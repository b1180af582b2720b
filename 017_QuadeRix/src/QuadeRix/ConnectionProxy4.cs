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
				_impl.Key.QR("");
				_impl.Key.y("");
				_impl.Key.QL("");
				_impl.Key.Qc(0);
				_impl.Key.QK(0);
				((TransferConnection)_impl.Key).SetTargetFilePath("");
				_impl.Key.q("");
				_impl.Key.E("");
				_impl.Key.Qp("");
				_impl.Key.I("http://schemas.xmlsoap.org/soap/encoding/");
				// uu is the call SetMaxRetries writes through, so GetMaxRetries starts at 60.
				_impl.Key.uu(60);
				// Qs is the call SetContentLength writes through, so the content length starts at
				// 0.
				_impl.Key.Qs(0);
				_impl.Key.yf("");
				_impl.Key.Qa("");
				_impl.Key.Wq("");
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
			Object propResult = _impl.Key.UT();
			return ((String) propResult);
		}


		public void SetRealm(String prop)
		{
			try {
				_impl.Key.QR(prop);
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
			System.ICloneable propResult = _impl.Key.Uk();
			return (String) propResult;
		}


		public void SetDomain(String prop)
		{
			try {
				_impl.Key.QL(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetAuthType()
		{
			int propResult = _impl.Key.Ul();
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
				_impl.Key.Qc(prop);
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
			bool propResult = _impl.Key.TH();
			return propResult;
		}


		public void SetTraceEnabled(bool prop)
		{
			try {
				_impl.Key.Uj(prop);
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
			((System.Collections.ArrayList)_impl.Key.fX()).RemoveAt(arrayIndex);
		}




		public void ClearSoapHeaders()
		{
			((System.Collections.ArrayList)_impl.Key.fX()).Clear();
		}


		/// <summary>
		/// Adds a Cookie built with its default constructor. Its fields stay unset until the
		/// indexed setters fill them.
		/// </summary>
		public void AddEmptySoapHeader()
		{
			((System.Collections.ArrayList)_impl.Key.fX()).Add(new Cookie());
		}


		/// <summary>
		/// The two strings go straight to the Cookie constructor, in this order.
		/// </summary>
		public void AddSoapHeaderValue(String pSender, String pReferer)
		{
			((System.Collections.ArrayList)_impl.Key.fX()).Add(new Cookie(pSender, pReferer));
		}




		public int GetSoapHeaderCount()
		{
			int tmpInt = ((System.Collections.ArrayList)_impl.Key.fX()).Count;
			return tmpInt;
		}


		public String GetSoapHeaderName(int arrayIndex)
		{
			// The list is cast to ArrayList and each element to Cookie. Any other element type
			// throws InvalidCastException.
			String tmpString = (String) ((Cookie) ((System.Collections.ArrayList)_impl.Key.fX())[arrayIndex]).GetDomain();
			return tmpString;
		}


		public String GetSoapHeaderText(int arrayIndex)
		{
			String tmpString = (String) ((Cookie) ((System.Collections.ArrayList)_impl.Key.fX())[arrayIndex]).GetExpires();
			return tmpString;
		}


		public String GetSoapHeaderLabel(int arrayIndex)
		{
			String tmpString = (String) ((Cookie) ((System.Collections.ArrayList)_impl.Key.fX())[arrayIndex]).GetName();
			return tmpString;
		}


		public void SetSoapHeaderName(int arrayIndex, String prop)
		{
			try {
				((Cookie) ((System.Collections.ArrayList)_impl.Key.fX())[arrayIndex]).SetName(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetSoapHeaderMustUnderstand(int arrayIndex)
		{
			String tmpString = (String) ((Cookie) ((System.Collections.ArrayList)_impl.Key.fX())[arrayIndex]).GetFrameworkLabel();
			return tmpString;
		}


		public bool IsSoapHeaderRequired(int arrayIndex)
		{
			bool tmpBoolean = ((Cookie) ((System.Collections.ArrayList)_impl.Key.fX())[arrayIndex]).GetSecure();
			return tmpBoolean;
		}


		public String GetSoapHeaderActor(int arrayIndex)
		{
			String tmpString = (String) ((Cookie) ((System.Collections.ArrayList)_impl.Key.fX())[arrayIndex]).GetValue();
			return tmpString;
		}


		public void SetSoapHeaderActor(int arrayIndex, String prop)
		{
			try {
				((Cookie) ((System.Collections.ArrayList)_impl.Key.fX())[arrayIndex]).SetValue(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetHostName()
		{
			Object propResult = _impl.Key.EE();
			return (String) propResult;
		}




		public String GetCookieHeader()
		{
			Object propResult = _impl.Key.Ek();
			return (String) propResult;
		}




		public String GetContentType()
		{
			System.Collections.IEnumerable propResult = _impl.Key.EV();
			return (String) propResult;
		}




		/// <summary>
		/// Each call passes a new FirewallSettings to the engine through Us. What Us does with it
		/// is up to the engine.
		/// </summary>
		public void AddEmptyCookie()
		{
			try {
				_impl.Key.Us(new FirewallSettings());
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}



		/// <summary>
		/// The flag is read from, and written to, the same HK() object that holds the proxy host,
		/// port, user and type.
		/// </summary>
		public bool IsProxyEnabled()
		{
			bool propResult = _impl.Key.HK().GetFrameworkLabel();
			return propResult;
		}



		public void SetProxyEnabled(bool prop)
		{
			try {
				_impl.Key.HK().SetAutoDetect(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetProxyType()
		{
			int propResult = _impl.Key.HK().GetFirewallType();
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
				_impl.Key.HK().SetFirewallType(prop);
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
			System.IEquatable<String> propResult = _impl.Key.HK().GetHost();
			return (String) propResult;
		}


		public void SetProxyHost(String prop)
		{
			try {
				_impl.Key.HK().SetHost(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		/// <summary>
		/// This getter reads HK().GetPassword, and SetProxyUser writes HK().SetPassword. The pair
		/// stays consistent as long as both are changed together.
		/// </summary>
		public String GetProxyUser()
		{
			System.Collections.Generic.IEnumerable<char> propResult = _impl.Key.HK().GetPassword();
			return (String) propResult;
		}


		public void SetProxyUser(String prop)
		{
			try {
				_impl.Key.HK().SetPassword(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetProxyPort()
		{
			int propResult = _impl.Key.HK().GetPort();
			return propResult;
		}


		public void SetProxyPort(int prop)
		{
			try {
				_impl.Key.HK().SetPort(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		/// <summary>
		/// This getter reads HK().GetUser, and SetProxyPassword writes HK().SetUser, so the pair
		/// matches.
		/// </summary>
		public String GetProxyPassword()
		{
			System.IComparable propResult = _impl.Key.HK().GetUser();
			return (String) propResult;
		}


		public void SetProxyPassword(String prop)
		{
			try {
				_impl.Key.HK().SetUser(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetRedirectMode()
		{
			int propResult = _impl.Key.fw();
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
				_impl.Key.QK(prop);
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
			bool propResult = _impl.Key.UD();
			return propResult;
		}




		public String GetAgent()
		{
			System.IComparable propResult = _impl.Key.fq();
			return (String) propResult;
		}


		public void SetAgent(String prop)
		{
			try {
				_impl.Key.Qe(prop);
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
			System.Collections.IEnumerable propResult = _impl.Key.uK();
			return (String) propResult;
		}


		public void SetAcceptHeader(String prop)
		{
			try {
				_impl.Key.uM(prop);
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
			((System.Collections.ArrayList)_impl.Key.Vk()).RemoveAt(arrayIndex);
		}




		public void ClearHeaders()
		{
			((System.Collections.ArrayList)_impl.Key.Vk()).Clear();
		}


		/// <summary>
		/// Adds an XmlAttribute built with its default constructor to the engine's Vk list. The
		/// indexed setters fill it in later.
		/// </summary>
		public void AddHeader()
		{
			((System.Collections.ArrayList)_impl.Key.Vk()).Add(new XmlAttribute());
		}


		public void AddNamedHeader(String pCookieName, String pCookieValue)
		{
			((System.Collections.ArrayList)_impl.Key.Vk()).Add(new XmlAttribute(pCookieName, pCookieValue));
		}




		public int GetHeaderCount()
		{
			int tmpInt = ((System.Collections.ArrayList)_impl.Key.Vk()).Count;
			return tmpInt;
		}


		public String GetHeaderName(int arrayIndex)
		{
			String tmpString = (String) ((XmlAttribute) ((System.Collections.ArrayList)_impl.Key.Vk())[arrayIndex]).GetName();
			return tmpString;
		}


		public void SetHeaderName(int arrayIndex, String prop)
		{
			try {
				((XmlAttribute) ((System.Collections.ArrayList)_impl.Key.Vk())[arrayIndex]).SetName(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetHeaderValue(int arrayIndex)
		{
			String tmpString = (String) ((XmlAttribute) ((System.Collections.ArrayList)_impl.Key.Vk())[arrayIndex]).GetValue();
			return tmpString;
		}


		public void SetHeaderValue(int arrayIndex, String prop)
		{
			try {
				((XmlAttribute) ((System.Collections.ArrayList)_impl.Key.Vk())[arrayIndex]).SetValue(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetVersion()
		{
			Object propResult = _impl.Key.fD();
			return (String) propResult;
		}


		public void SetVersion(String prop)
		{
			try {
				_impl.Key.Qj(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}





		public void RemoveAttachmentAt(int arrayIndex)
		{
			((System.Collections.ArrayList)_impl.Key.VE()).RemoveAt(arrayIndex);
		}




		public void ClearAttachments()
		{
			((System.Collections.ArrayList)_impl.Key.VE()).Clear();
		}


		/// <summary>
		/// Adds an SmsMessage built with its default constructor to the VE list.
		/// </summary>
		public void AddAttachment()
		{
			((System.Collections.ArrayList)_impl.Key.VE()).Add(new SmsMessage());
		}


		public void AddNamedAttachment(String pHeader, String pValue)
		{
			((System.Collections.ArrayList)_impl.Key.VE()).Add(new SmsMessage(pHeader, pValue));
		}




		public int GetAttachmentCount()
		{
			int tmpInt = ((System.Collections.ArrayList)_impl.Key.VE()).Count;
			return tmpInt;
		}


		/// <summary>
		/// Each attachment getter reads a different SmsMessage member from the one its setter
		/// writes. Keep every pair together when editing.
		/// </summary>
		public String GetAttachmentName(int arrayIndex)
		{
			String tmpString = (String) ((SmsMessage) ((System.Collections.ArrayList)_impl.Key.VE())[arrayIndex]).GetOsMajorVersion();
			return tmpString;
		}


		public void SetAttachmentName(int arrayIndex, String prop)
		{
			try {
				((SmsMessage) ((System.Collections.ArrayList)_impl.Key.VE())[arrayIndex]).SetTag(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetAttachmentType(int arrayIndex)
		{
			String tmpString = (String) ((SmsMessage) ((System.Collections.ArrayList)_impl.Key.VE())[arrayIndex]).GetLookupText();
			return tmpString;
		}


		public void SetAttachmentType(int arrayIndex, String prop)
		{
			try {
				((SmsMessage) ((System.Collections.ArrayList)_impl.Key.VE())[arrayIndex]).SetName(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetAttachmentId(int arrayIndex)
		{
			String tmpString = (String) ((SmsMessage) ((System.Collections.ArrayList)_impl.Key.VE())[arrayIndex]).GetDotNetLabelText();
			return tmpString;
		}


		public void SetAttachmentId(int arrayIndex, String prop)
		{
			try {
				((SmsMessage) ((System.Collections.ArrayList)_impl.Key.VE())[arrayIndex]).AppendText(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetParamCount()
		{
			int tmpInt = ((System.Collections.ArrayList)_impl.Key.fo()).Count;
			return tmpInt;
		}


		public String GetParamName(int arrayIndex)
		{
			String tmpString = (String) ((TextAccumulator2) ((System.Collections.ArrayList)_impl.Key.fo())[arrayIndex]).GetFrameworkLabel();
			return tmpString;
		}


		public void SetParamName(int arrayIndex, String prop)
		{
			try {
				((TextAccumulator2) ((System.Collections.ArrayList)_impl.Key.fo())[arrayIndex]).SetText(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public String GetParamValue(int arrayIndex)
		{
			String tmpString = (String) ((TextAccumulator2) ((System.Collections.ArrayList)_impl.Key.fo())[arrayIndex]).GetBuffer();
			return tmpString;
		}


		public void SetParamValue(int arrayIndex, String prop)
		{
			try {
				((TextAccumulator2) ((System.Collections.ArrayList)_impl.Key.fo())[arrayIndex]).SetBuffer(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetBodyText()
		{
			Object propResult = _impl.Key.Ur();
			return (String) propResult;
		}


		public void SetBodyText(String prop)
		{
			try {
				_impl.Key.Qp(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetBodyXml()
		{
			Object propResult = _impl.Key.ff();
			return (String) propResult;
		}


		public void SetBodyXml(String prop)
		{
			try {
				_impl.Key.QV(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		/// <summary>
		/// Each Add method hands a new ProxySettings2 to the engine through QH.
		/// </summary>
		public void AddEmptyPart()
		{
			try {
				_impl.Key.QH(new ProxySettings2());
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void AddPart(String pSocksHostname, int pSocksPort)
		{
			try {
				_impl.Key.QH(new ProxySettings2(pSocksHostname, pSocksPort));
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void AddPartFull(String pSocksHostname, int pSocksPort, String pSocksUsername, String pSocksPassword)
		{
			try {
				_impl.Key.QH(new ProxySettings2(pSocksHostname, pSocksPort, pSocksUsername, pSocksPassword));
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public int GetFormat()
		{
			int propResult = _impl.Key.UX().GetFrameworkLabel();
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
				_impl.Key.UX().SetStatus(prop);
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
			bool propResult = _impl.Key.UX().IsEnabled();
			return propResult;
		}



		public void SetCompressed(bool prop)
		{
			try {
				_impl.Key.UX().SetEnabled(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetCompression()
		{
			System.Collections.Generic.IEnumerable<char> propResult = _impl.Key.UX().GetPassword();
			return (String) propResult;
		}


		public void SetCompression(String prop)
		{
			try {
				_impl.Key.UX().SetPassword(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		/// <summary>
		/// Reads and writes UX().GetPort and UX().SetPort, the same object that holds the format,
		/// compression flag and locale.
		/// </summary>
		public int GetTimeout()
		{
			int propResult = _impl.Key.UX().GetPort();
			return propResult;
		}


		public void SetTimeout(int prop)
		{
			try {
				_impl.Key.UX().SetPort(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetEncodingName()
		{
			System.IConvertible propResult = _impl.Key.UX().GetServerUrl();
			return (String) propResult;
		}


		public void SetEncodingName(String prop)
		{
			try {
				_impl.Key.UX().SetServerUrl(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetLocale()
		{
			Object propResult = _impl.Key.UX().GetUserName();
			return (String) propResult;
		}


		public void SetLocale(String prop)
		{
			try {
				_impl.Key.UX().SetUserName(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetMimeType()
		{
			System.Collections.IEnumerable propResult = _impl.Key.fU();
			return (String) propResult;
		}


		public void SetMimeType(String prop)
		{
			try {
				_impl.Key.Qw(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetCulture()
		{
			System.Collections.IEnumerable propResult = _impl.Key.Vj();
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
			System.IConvertible propResult = _impl.Key.fp();
			return (String) propResult;
		}




		/// <summary>
		/// This is the value the constructor sets to 60 through uu.
		/// </summary>
		public int GetMaxRetries()
		{
			int propResult = _impl.Key.Is();
			return propResult;
		}


		public void SetMaxRetries(int prop)
		{
			try {
				_impl.Key.uu(prop);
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
			Object propResult = _impl.Key.fj();
			return (byte[]) propResult;
		}




		public long GetContentLength()
		{
			long propResult = _impl.Key.fa();
			return propResult;
		}


		public void SetContentLength(long prop)
		{
			try {
				_impl.Key.Qs(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetEtag()
		{
			System.IComparable<String> propResult = _impl.Key.fg();
			return (String) propResult;
		}




		public String GetLastModified()
		{
			System.IComparable<String> propResult = _impl.Key.Up();
			return (String) propResult;
		}


		public void SetLastModified(String prop)
		{
			try {
				_impl.Key.yf(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetCacheControl()
		{
			System.ICloneable propResult = _impl.Key.Ue();
			return (String) propResult;
		}


		public void SetCacheControl(String prop)
		{
			try {
				_impl.Key.Qa(prop);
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
			int tmpInt = ((System.Collections.ArrayList)_impl.Key.Vu()).Count;
			return tmpInt;
		}


		public String GetChunkText(int arrayIndex)
		{
			String tmpString = (String) ((PropertyEntry) ((System.Collections.ArrayList)_impl.Key.Vu())[arrayIndex]).GetKey();
			return tmpString;
		}


		public String GetChunkLabel(int arrayIndex)
		{
			String tmpString = (String) ((PropertyEntry) ((System.Collections.ArrayList)_impl.Key.Vu())[arrayIndex]).GetValue();
			return tmpString;
		}


		public String GetChunkData(int arrayIndex)
		{
			String tmpString = (String) ((PropertyEntry) ((System.Collections.ArrayList)_impl.Key.Vu())[arrayIndex]).GetPrefix();
			return tmpString;
		}


		public String GetChunkSize(int arrayIndex)
		{
			String tmpString = (String) ((PropertyEntry) ((System.Collections.ArrayList)_impl.Key.Vu())[arrayIndex]).GetContent();
			return tmpString;
		}




		public int GetAttempts()
		{
			int propResult = _impl.Key.Vo();
			return propResult;
		}




		public String GetSessionId()
		{
			System.IConvertible propResult = _impl.Key.Vf();
			return (String) propResult;
		}




		public String GetSessionKey()
		{
			System.IComparable propResult = _impl.Key.Vg();
			return (String) propResult;
		}




		public String GetSessionToken()
		{
			Object propResult = _impl.Key.VH();
			return (String) propResult;
		}




		public String GetSessionState()
		{
			System.IConvertible propResult = _impl.Key.VL();
			return (String) propResult;
		}


		public void SetSessionState(String prop)
		{
			try {
				_impl.Key.Wq(prop);
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}




		public String GetSessionCookie()
		{
			System.IComparable<String> propResult = _impl.Key.VD();
			return (String) propResult;
		}




		public String GetSessionName()
		{
			System.IComparable<String> propResult = _impl.Key.Vc();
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
				_impl.Key.E();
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
				_impl.Key.Ih();
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void Close()
		{
			try {
				_impl.Key.j();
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
				_impl.Key.b();
			}
			catch (ConnectionException e) {
				throw new ErrorCodeException(e);
			}
		}


		public void Finish()
		{
			try {
				_impl.Key.o();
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
