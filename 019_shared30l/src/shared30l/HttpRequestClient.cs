using System;
using System.Collections;
using System.IO;


namespace shared30l
{
	internal class HttpRequestClient
	: SocketClient
	{


		public const int ERR_HTTP_PROTOCOL_ERROR = 151; // Cannot retrieve HTTP response.
		public const int ERR_HTTP_INVALID_URL = 152; // No server specified in URL.
		public const int ERR_HTTP_INVALID_SCHEME = 153; // Specified URLScheme is invalid.
		public const int ERR_BUSY = 143; // Busy performing other action.
		public const int ERR_RANGE_NOT_SUPPORTED = 155; // Range operation is not supported by server.
		public const int ERR_HTTP_INVALID_RESPONSE = 156; // Http protocol error. Cannot parse/find Cookie.
		public const int ERR_AUTHENTICATION_REQUIRED = 160; // Server requires authentication and AuthScheme was set to authNone.

		protected internal const int DEFAULT_PORT = 80;
		protected internal const int DEFAULT_SSL_PORT = 443;
		protected internal const int HTTP_COOKIE_EXPIRATION = 0;
		protected internal const int HTTP_COOKIE_DOMAIN = 1;
		protected internal const int HTTP_COOKIE_PATH = 2;
		protected internal const int HTTP_COOKIE_SECURE = 3;
		protected internal const int HTTP_COOKIEFIELD_ALL = 0;
		protected internal const int HTTP_COOKIEFIELD_NAME = 1;
		protected internal const int HTTP_COOKIEFIELD_VALUE = 2;
		protected internal const int HTTP_COOKIEFIELD_PATH = 3;
		protected internal const int HTTP_COOKIEFIELD_DOMAIN = 4;

		public const int ACCEPTPOLICY_DEFAULT = 0;
		public const int ACCEPTPOLICY_IGNOREERRORS = 1; 
		public const int ACCEPTPOLICY_MANUAL = 2;
		
		internal const int ACTIONRESULT_HTTP_SUCCESS = 0;
		internal const int ACTIONRESULT_MUST_AUTHENTICATE = 1;
		internal const int ACTIONRESULT_INTERMEDIATE = 2;
		internal const int ACTIONRESULT_NOT_FOUND = 3;
		internal const int ACTIONRESULT_NOT_ALTERED = 4;
		internal const int ACTIONRESULT_REDIRECT = 5;
		internal const int ACTIONRESULT_ERROR = 6;

		internal const int ACTION_IDLE = 0;
		internal const int ACTION_GET = 1;
		internal const int ACTION_POST = 2;
		internal const int ACTION_HEAD = 3;
		internal const int ACTION_RESET = 4;
		internal const int ACTION_PUT = 5;
		internal const int ACTION_DELETE = 6;

		public const int AUTH_BASIC = 0;
		public const int AUTH_DIGEST = 1;
		public const int AUTH_PROPRIETARY = 2;
		public const int AUTH_NONE = 3;
		public const int AUTH_NTLM = 4;
		public const int AUTH_NEGOTIATE = 5;
		public const int AUTH_ANY = 6;

		internal const int TRANSFER_NONE = 0;
		internal const int TRANSFER_BUFFER = 1;
		internal const int TRANSFER_FILE = 2;

		internal const int RESPONSE_STATUSLINE = 0;
		internal const int RESPONSE_HEADERS = 1;
		internal const int RESPONSE_CONTENT = 2;
		internal const int RESPONSE_DONE = 3;


		private int mactAction = 0;
		protected internal int mactResponseState = 0;
		private int mactContentTransfer = 0;
		protected internal int mlngTransferMode = 0;
		private long mlngContentLength = 0L;
		private long mlngTotalContent = 0L;
		private bool mblnKeepAlive = false;
		private bool mblnAuthenticating = false;
		private bool mblnAllowCompression = true;
		private bool mblnChunked = false;
		private String mstrUrl = "";
		private String mstrUrlScheme = "";
		private String mstrUrlServer = "";
		private String mstrUrlPath = "";
		private ContentCodec mobjUrlEncoder = null;
		private bool mblnEncodeUrl = false;
		private bool mblnEncodeQueryString = true;
		private bool mblnEncodeRedirectLocation = false;
		private bool mblnGetOn302Redirect = false;
		private int mlngFollowRedirects = 0;
		private String mstrLocation = "";
		private String mstrUser = "";
		private String mstrPassword = "";
		private String mstrAuthorization = "";
		private String mstrAccept = "";
		private String mstrAcceptEncoding = "gzip, deflate";
		private String mstrFrom = "";
		private String mstrIfModifiedSince = "";
		private String mstrReferer = "";
		private String mstrPragma = "";
		private String mstrOtherHeaders = "";
		private String mstrStatusLine = "";
		private String mstrHttpVersion = HTTP_VERSION_11;
		private String mstrUserAgent = "BribeNex HTTP/S Component - www.vendor.example";
		private bool mblnUsePlatformClient = false;
		private int mlngAuthAttempts = 0;
		private String mstrWWWChallenge = CryptoProviderBase.emptyString;
		private String mstrProxyChallenge = CryptoProviderBase.emptyString;
		private String mstrChallengeScheme = "NTLM";
		private String mstrChallenge = CryptoProviderBase.emptyString;
		private bool mblnAuthenticateAfterHeader = true;
		private bool mblnPostDataAfterNtlm = true;
		private bool mblnDontClearCookies = false;
		private String mstrRealm = "";
		private String mstrQop = "";
		private String mstrNonce = "";
		private String mstrOpaque = "";
		private String mstrAlgorithm = "";
		private String mstrClientNonce = "";
		private int mlngNonceCount = 0;
		private int mlngServerPort = 80;
		private int mlngDefaultPort = 80;
		private String mstrDefaultScheme = "http";
		private byte[] mbytePostData = CryptoProviderBase.emptyBytes;
		private String mstrRange = "";
		private String mstrContentType = "";
		private String mstrReturnedContentType = "";
		private String mstrProxyUrl = "";
		private String mstrHttpMethod = "";
		private String mstrVerb = "";
		private long mlngMaxTransferredData = 65536L;
		protected internal byte[] sentHeaders = null;
		protected internal ByteBuffer mbytesTransferredRequest = null;
		private StringList mcolCookies = new StringList();
		private ByteBuffer mbytesReceivedHeaders = new ByteBuffer();
		private ByteBuffer mbytesReceivedData = new ByteBuffer();
		protected internal ProxySettings proxy = new ProxySettings();
		private ICommandSink mobjHTTPEvents = null;
		private int mlngMaxHTTPCookies = -1;
		private int mlngMaxHeaders = -1;
		protected internal StringList mcolHeaders = new StringList();
		private Inflater mobjDecompressor = null;
		private int mlngDecompressMethod = -1;
		private MemoryBuffer mobjTempBuf = null;
		private byte[] mbytDecompressedRead = CryptoProviderBase.emptyBytes;
		private bool mblnGzipHeaderRead = false;
		private bool mblnAbsoluteUri = false;

		public HttpRequestClient(object objEvents, object objOwner)
		: base(objEvents, objOwner)
		{

			if ( objEvents is ICommandSink )
			{
				mobjHTTPEvents = (ICommandSink)objEvents;
			}
			mobjUrlEncoder = new ContentCodec(null, objOwner);

			mobjUrlEncoder.SetFormat(3);
			mobjUrlEncoder.SetSpecialChar('&', true);
			this.SetUseBlocking(false);
			EmptyState = 80;
			this.resetVariables();
		}

		public void SetKeepAlive(bool blnKeepAlive)
		{
			mblnKeepAlive = blnKeepAlive;
			if (!blnKeepAlive && this.IsConnected())
			{
				((ExpectSession)this).RaiseInterrupt();
			}
		}

		public bool GetKeepAlive()
		{
			bool blnResult = mblnKeepAlive;
			return blnResult;
		}

		public void SetFilePath(String stRange)
		{
			mstrRange = stRange != null ? stRange : CryptoProviderBase.emptyString;
		}

		public string GetRange()
		{
			string strResult = mstrRange;
			return strResult;
		}

		public void SetBlockingMode(bool blnAuthenticateAfterHeader)
		{
			mblnAuthenticateAfterHeader = blnAuthenticateAfterHeader;
		}

		public bool GetAuthenticateAfterHeader()
		{
			bool blnResult = mblnAuthenticateAfterHeader;
			return blnResult;
		}

		public void SetTransportOption(bool blnPostDataAfterNtlm)
		{
			this.mblnPostDataAfterNtlm = blnPostDataAfterNtlm;
		}

		public bool GetPostDataAfterNtlm()
		{
			bool blnResult = this.mblnPostDataAfterNtlm;
			return blnResult;
		}

		public virtual void doDelete(String stPath)
		{
			this.SetUrl(stPath);
			this.SetLocalPort(6);
		}

		public virtual void doGet(String stPath)
		{
			this.SetUrl(stPath);
			this.SetLocalPort(1);
		}

		public void SendLineText(String stPath)
		{
			this.SetUrl(stPath);
			this.SetLocalPort(3);
		}

		public void PassThrough(String stPath)
		{
			this.SetUrl(stPath);
			this.SetLocalPort(2);
		}

		public void ExtractHeaders(String stPath)
		{
			this.SetUrl(stPath);
			this.SetLocalPort(5);
		}

		public void CancelRequest()
		{
			this.SetLocalPort(4);
		}

		public int cookieLocateMatch(Cookie xb)
		{
			for (int lngRetVal = 0; lngRetVal < mcolCookies.GetCount(); lngRetVal++)
			{
				if ( TimerEntry.ObjectsEqual(xb, mcolCookies.ItemAt(lngRetVal), 120, 32) )
				{
					return lngRetVal;
				}
			}
			return -1;
		}

		public void RemoveExpiredCookies()
		{
			StringList mcolPreservedCookies;
			if (!mblnDontClearCookies && mcolCookies.GetCount() != 0)
			{
				mcolPreservedCookies = new StringList();
				for (int lngIndex = 0; lngIndex < mcolCookies.GetCount(); lngIndex++)
				{
					Cookie xb = (Cookie)mcolCookies.GetAt(lngIndex);
					if (xb.IsEnabled())
					{
						mcolPreservedCookies.AddItem((object)xb);
					}
				}
				mcolCookies = mcolPreservedCookies;
			}
		}

		public void EncodeText(String stName, String stValue)
		{
			Cookie objCookie = new Cookie(stName, stValue, "", "", "", false, true);
			int lngExistingCookieIndex = this.cookieLocateMatch(objCookie);
			if (lngExistingCookieIndex == -1)
			{
				mcolCookies.AddItem((object)objCookie);
			}
			else
			{
				mcolCookies.SetItem((object)objCookie, lngExistingCookieIndex);
			}
		}

		public void selectUploadStream(ByteStream stStream)
		{
			this.SetInput(stStream);
			if (stStream != null)
			{
				Host = CryptoProviderBase.emptyString;
			}
		}

		public void selectOutputStream(ByteStream stStream)
		{
			this.SetOutput(stStream);
			if (stStream != null)
			{
				FilePath = CryptoProviderBase.emptyString;
			}
		}

		private void setProxyUrl(String stURL)
		{
			String stExistingHost;
			int lngPort;
			if ( StringChecks.GetLength(mstrProxyUrl, 34, 65) != 0 && StringChecks.GetLength(stURL, 757, 662) == 0 )
			{
				this.resetHTTPCore();
			}
			mstrProxyUrl = stURL;
			firewall.SetHost(this.GetProxyHost(stURL));
			firewall.SetPort(this.GetProxyPort(stURL));
			stExistingHost = firewall.GetHost();
			lngPort = firewall.GetPort();
			if ( !(StringChecks.GetLength(stExistingHost, 198, 165) != 0 && lngPort != 0) )
			{
				firewall.SetFirewallType(0);
			}
			else if ( StringChecks.AreEqual(stURL, "http", 597, 566) )
			{
				firewall.SetFirewallType(7);
			}
			else if ( StringChecks.AreEqual(stURL, "https", 126, 29) )
			{
				firewall.SetFirewallType(1);
			}
			else if ( StringChecks.AreEqual(stURL, "socks", 935, 964) )
			{
				firewall.SetFirewallType(3);
			}
			else
			{
				firewall.SetFirewallType(0);
			}
		}

		private String GetProxyHost(String stURL)
		{
			if (!ProxySettings.IsSystemProxyEnabled())
			{
				return CryptoProviderBase.emptyString;
			}

			StringTokenizer objNext = new StringTokenizer(ProxySettings.GetSystemProxyServer(), ";");
			while ( objNext.HasMoreTokens() )
			{
				string stNext = objNext.NextToken();
				int lngValueIndex = IndexFinder.IndexOf(stNext, "=", 593, 512);
				int lngSchemeIndex = IndexFinder.IndexOf(stNext, ":", 575, 622);
				if ( !(lngValueIndex >= 0 || lngSchemeIndex <= -1 || StringChecks.AreEqual(stURL, "socks", 404, 503)) )
				{
					return ArraySlicer.Substring(stNext, 0, lngSchemeIndex);
				}
				if ( lngSchemeIndex > -1 && HmacHelper.StartsWithPrefix(stNext, CryptoParameters.ConcatStrings(stURL, "=", 466, 461), 948, 953) )
				{
					return ArraySlicer.Substring(stNext, lngValueIndex + 1, lngSchemeIndex);
				}
			}
			return CryptoProviderBase.emptyString;
		}

		private int GetProxyPort(String stURL)
		{
			if (!ProxySettings.IsSystemProxyEnabled())
			{
				return 0;
			}

			StringTokenizer objNext = new StringTokenizer(ProxySettings.GetSystemProxyServer(), ";");
			int lngDefault = 0;
			while ( objNext.HasMoreTokens() )
			{
				string stNext = objNext.NextToken();
				int lngValueIndex = IndexFinder.IndexOf(stNext, "=", 311, 358);
				int lngSchemeIndex = IndexFinder.IndexOf(stNext, ":", 72, 25);
				if ( !(lngSchemeIndex <= -1 || (lngValueIndex >= 0 || StringChecks.AreEqual(stURL, "socks", 649, 746)) && !HmacHelper.StartsWithPrefix(stNext, CryptoParameters.ConcatStrings(stURL, "=", 808, 823), 181, 184)) )
				{
					return int.Parse(ArraySlicer.SubstringFrom(stNext, lngSchemeIndex + 1));
				}
			}
			return lngDefault;
		}

		public void selectUrl(String stURL)
		{
			this.setProxyUrl(stURL);
			if ( firewall.GetFirewallType() == 0 )
			{
				this.setProxyUrl("socks");
			}
			else if ( StringChecks.AreEqual(stURL, "http", 888, 795) )
			{
				proxy.SetServer(firewall.GetHost());
				proxy.SetPort(firewall.GetPort());
				firewall.SetFirewallType(0);
			}
		}

		private void firewallConnect()
		{
			if ( StringChecks.GetLength(this.mstrUrlServer, 772, 871) == 0 ) 
			{
				throw new ServiceException(ERR_HTTP_INVALID_URL, "No server specified in URL.");
			}
			if ( AttributeNameMatcher.EqualsIgnoreCase(this.mstrUrlScheme, "http") == false ) 
			{
				if ( AttributeNameMatcher.EqualsIgnoreCase(this.mstrUrlScheme, "https") == false ) 
				{
					throw new ServiceException(ERR_HTTP_INVALID_SCHEME, RandomSource.JoinParts("Specified URLScheme (", this.mstrUrlScheme, ") is invalid.", 48, 69));
				} 
				if ( hasEventSink == false ) 
				{
					throw new ServiceException(ERR_HTTP_INVALID_SCHEME, RandomSource.JoinParts("Specified URLScheme (", this.mstrUrlScheme, ") is invalid: this edition does not support SSL URLs.", 942, 987));
				}
			}

			if ( proxy.GetUseSystemProxy() ) 
			{
				this.selectUrl( mstrUrlScheme );
			}

			if (StringChecks.GetLength(proxy.GetServer(), 730, 697) > 0 && proxy.GetTimeout() != 3) 
			{
				this.SetRemoteHost( proxy.GetServer() );
				this.SetRemotePort( proxy.GetPort() );
			} 
			else 
			{
				this.SetRemoteHost( this.mstrUrlServer );
				this.SetRemotePort( mlngServerPort );
			}

			if (AttributeNameMatcher.EqualsIgnoreCase(this.mstrUrlScheme, "http") )
			{
				((SocketControl)this).SetSslRestartMode(3);
			}
			else if (hasEventSink && AttributeNameMatcher.EqualsIgnoreCase(this.mstrUrlScheme, "https") )
			{
				((SocketControl)this).SetSslRestartMode(1);
			}
			else 
			{
				throw new ServiceException(ERR_HTTP_INVALID_SCHEME, "Specified URLScheme is invalid.");
			}   

			if ( StringChecks.GetLength(proxy.GetServer(), 150, 245) > 0 )
			{
				switch ( proxy.GetTimeout() ) 
				{
					case 1:
						((SocketControl)this).SetSslRestartMode(1);
						break;
					case 2:
						((SocketControl)this).SetSslRestartMode(3);
						break;
					case 3:
						switch ( proxy.GetAuthType() ) 
						{
							case 0:
								firewall.SetFirewallType(1);
								break;
							case 4:
								firewall.SetFirewallType(4);
								break;
							case 5:
								firewall.SetFirewallType(5);
								break;
						}

						firewall.SetHost(proxy.GetServer());
						firewall.SetPort(proxy.GetPort());
						firewall.SetUser(proxy.GetPassword());
						firewall.SetPassword(proxy.GetUserName());
						break;
				}
			}
		}
		
		public String SetSslCipherSuites(String stContent)
		{
			String strResult = this.BuildRequestHeaders(stContent, true);
			return strResult;
		}	
		
		public String BuildRequestHeaders(String stContent, bool blnChangeCase)
		{
			mstrVerb = stContent;
			bool blnDefaultServerHttpPort = mlngServerPort == 80;
			if ( ((SocketControl)this).WaitRemaining() != 3 ) 
			{
				blnDefaultServerHttpPort = mlngServerPort == 443;
			}
			OutputBuffer objDataBuffer = new OutputBuffer();
			if ( blnChangeCase )
			{
				objDataBuffer.Append(CryptoParameters.ConcatStrings(stContent, " ", 41, 54));
				if ( StringChecks.GetLength(proxy.GetServer(), 780, 879) > 0 ) 
				{
					objDataBuffer.Append(RandomSource.JoinParts(mstrUrlScheme, "://", mstrUrlServer, 781, 888));
					if ( !blnDefaultServerHttpPort )
					{
						objDataBuffer.Append(ODataQueryWriter.ConcatValues(":", (object)mlngServerPort, 837, 861));
					}
				}

				if ( mblnAbsoluteUri == true )
				{
					objDataBuffer.Append(mstrUrl);
				}    
				else
				{
					objDataBuffer.Append(mstrUrlPath);
				}
				objDataBuffer.Append(RandomSource.JoinParts(" HTTP/", mstrHttpVersion, CryptoProviderBase.newLine, 552, 605));
			}

			String strFirstHeader;
			if ( StringChecks.GetLength(mstrOtherHeaders, 841, 810) > 4 )
			{
				strFirstHeader = AttributeNameMatcher.Substring(mstrOtherHeaders, 0, 5);
			}
			else
			{
				strFirstHeader = "";
			}

			bool blnHostHeaderGiven = AttributeNameMatcher.EqualsIgnoreCase(strFirstHeader, "host:");

			if ( blnHostHeaderGiven == false && mblnAbsoluteUri == false )
			{
				objDataBuffer.Append(CryptoParameters.ConcatStrings("Host: ", mstrUrlServer, 600, 583));
				if ( !blnDefaultServerHttpPort )
				{
					objDataBuffer.Append(ODataQueryWriter.ConcatValues(":", (object)mlngServerPort, 760, 736));
				}
				objDataBuffer.Append(CryptoProviderBase.newLine);
			}

			if ( StringChecks.GetLength(mstrAuthorization, 659, 752) > 0 ) 
				objDataBuffer.Append(RandomSource.JoinParts("Authorization: ", mstrAuthorization, CryptoProviderBase.newLine, 34, 87));

			if ( StringChecks.GetLength(proxy.GetAuthorizationHeader(), 378, 281) > 0 ) {
				objDataBuffer.Append(RandomSource.JoinParts("Proxy-Authorization: ", proxy.GetAuthorizationHeader(), CryptoProviderBase.newLine, 947, 966));
			}
			if ( StringChecks.GetLength(mstrAccept, 709, 678) > 0 ) 
				objDataBuffer.Append(RandomSource.JoinParts("Accept: ", mstrAccept, CryptoProviderBase.newLine, 701, 712));

			if ( mblnAllowCompression == true && StringChecks.GetLength(mstrAcceptEncoding, 846, 813) > 0 ) {
				objDataBuffer.Append(RandomSource.JoinParts("Accept-Encoding: ", mstrAcceptEncoding, CryptoProviderBase.newLine, 46, 91));
			}

			if ( StringChecks.GetLength(mstrFrom, 547, 576) > 0 ) 
				objDataBuffer.Append(RandomSource.JoinParts("From: ", mstrFrom, CryptoProviderBase.newLine, 344, CryptoProviderBase.ErrorBadHandle));
			if ( StringChecks.GetLength(mstrUserAgent, 491, 392) > 0 ) 
				objDataBuffer.Append(RandomSource.JoinParts("User-Agent: ", mstrUserAgent, CryptoProviderBase.newLine, 12, 121));

			if ( StringChecks.GetLength(mstrIfModifiedSince, 227, 128) > 0 ) 
				objDataBuffer.Append(RandomSource.JoinParts("If-Modified-Since: ", mstrIfModifiedSince, CryptoProviderBase.newLine, 151, 226));

			if ( StringChecks.GetLength(mstrReferer, 430, 461) > 0 ) 
				objDataBuffer.Append(RandomSource.JoinParts("Referer: ", mstrReferer, CryptoProviderBase.newLine, 38, 83));

			if ( StringChecks.GetLength(mstrPragma, 678, 709) > 0 ) 
				objDataBuffer.Append(RandomSource.JoinParts("Pragma: ", mstrPragma, CryptoProviderBase.newLine, 311, 322));

			if ( StringChecks.AreEqual(mstrHttpVersion, HTTP_VERSION_11, 181, 214) )
			{
				if ( StringChecks.GetLength(mstrRange, 800, 835) > 0 ) 
					objDataBuffer.Append(RandomSource.JoinParts("Range: bytes=", mstrRange, CryptoProviderBase.newLine, 964, 945));
                if ( mblnKeepAlive == false && mblnAuthenticating == false && StringChecks.GetLength(proxy.GetServer(), 353, 258) == 0 )
                    objDataBuffer.Append(CryptoParameters.ConcatStrings("Connection: close", CryptoProviderBase.newLine, 349, 322));
			}

			// Send cookies
			if ( mcolCookies.GetCount() > 0 ) {
				objDataBuffer.Append("Cookie: ").Append(KeyedDigestContent.ToText(this.GetCookie(0), 192, 135));
				int lngCookieCount = mcolCookies.GetCount();
				for (int lngNextCookie = 1; lngNextCookie < lngCookieCount; lngNextCookie++)
				{
					objDataBuffer.Append("; ").Append(KeyedDigestContent.ToText(this.GetCookie(lngNextCookie), 413, 474));
				}
				objDataBuffer.Append(CryptoProviderBase.newLine);
			}
			this.onBeforeWrite(objDataBuffer);
			bool blnNoContent;
			if ( (mbytePostData == null || mbytePostData.Length <= 0) && InputStream == null && (Host == null || StringChecks.GetLength(Host, 908, 1007) <= 0) )
			{
				blnNoContent = mactAction != 2 && !(mactAction == 5);
			}
			else
			{
				blnNoContent = false;
			}
			
			if ( blnNoContent == false ) 
			{
				if ( mblnPostDataAfterNtlm && ( base.Progress == 4 || base.Progress == 5 ) && mlngAuthAttempts == 0 ) 
				{
					objDataBuffer.Append("Content-Length: 0" + CryptoProviderBase.newLine);
				} 
				else
				{
					if ( mstrContentType.Length > 0 ) 
					{
						objDataBuffer.Append("Content-Type: " + mstrContentType + CryptoProviderBase.newLine);
					}

					if ( mblnChunked ) 
					{
						objDataBuffer.Append("Transfer-Encoding: chunked" + CryptoProviderBase.newLine);
					} 
					else 
					{
						long lngContentLength = mbytePostData.Length + this.GetReuseSslSession();
						objDataBuffer.Append("Content-Length: " + lngContentLength + CryptoProviderBase.newLine);
					}
				}
			}   

			if ( mstrOtherHeaders.Length > 0 ) 
			{
				objDataBuffer.Append(mstrOtherHeaders);
			}
			objDataBuffer.Append(CryptoProviderBase.newLine);
			String strData = objDataBuffer.GetText();
			return strData;
		}

		private byte[] getUEncodedContentAsBytes(String stContent)
		{
			byte[] bytHeaders = AsciiEncoding.GetBytes(this.SetSslCipherSuites(stContent));
			return bytHeaders;
		}

		protected internal virtual void onBeforeWrite(OutputBuffer stHeaders)
		{
		}

		private void ExecutePlatformRequest(String stVerb, bool blnStreamFiles)
		{
			object[] arrUrlParts = new object[6];
			arrUrlParts[0] = mstrUrlScheme;
			arrUrlParts[1] = "://";
			arrUrlParts[2] = mstrUrlServer;
			arrUrlParts[3] = ":";
			arrUrlParts[4] = (object)mlngServerPort;
			arrUrlParts[5] = mstrUrlPath;
			String strUrl = ObjectConcatenator.ConcatObjects(arrUrlParts, 715, 701);
			System.Net.HttpWebRequest objRequest = (System.Net.HttpWebRequest)MelmeTro.RSBItemEventArgs.CreateRequest(new System.Uri(strUrl), 383, 344);
			RequestUtils.SetMethod(objRequest, stVerb, 830, 877);
			if ( base.Progress == 2 )
			{
				ConfigurationSection2.SetValue(AddressListHelper.GetHeaders(objRequest, 963, 977), "Authorization", mstrAuthorization, 224, 137);
			}
			if ( (mstrUser == null || StringChecks.GetLength(mstrUser, 727, 692) == 0) && (base.Progress == 4 || base.Progress == 5) )
			{
				EventRequest.SetCredentials(objRequest, FeedOutputHandler.GetDefaultCredentials(913, 999), 240, 227);
			}
			else if ( mstrUser != null && StringChecks.GetLength(mstrUser, 660, 759) != 0 )
			{
				EventRequest.SetCredentials(objRequest, new System.Net.NetworkCredential(mstrUser, mstrPassword, proxyAddress), 823, 804);
			}
			SafeBag.SetAllowAutoRedirect(objRequest, mlngFollowRedirects != 0, 185, 225);
			MelmeTro.RSBControlBuilder.SetSendChunked(objRequest, mblnChunked, 404, 490);
			RandomAccessFile.SetKeepAlive(objRequest, mblnKeepAlive, 739, 664);
			ServiceHelpers.SetPreAuthenticate(objRequest, !mblnAuthenticateAfterHeader, 541, 566);
			if ( mstrContentType != null && StringChecks.GetLength(mstrContentType, 105, 10) > 0 )
			{
				ContentTypeSetter.SetContentType(objRequest, mstrContentType, 441, 432);
			}
			StringList colRequestHeaders = new StringList();
			MailHeaderParser.ParseHeaders(colRequestHeaders, this.BuildRequestHeaders(stVerb, false));
			IEnumerator enumHeaders = Asn1BigInteger.GetListEnumerator(colRequestHeaders, 765, 685);
			try
			{
				while ( enumHeaders.MoveNext() )
				{
					NameValuePair3 objHeader = (NameValuePair3)enumHeaders.Current;
					switch ( objHeader.GetName() )
					{
						case "Authorization":
						case "Connection":
						case "Content-Length":
						case "Host":
						case "Proxy-Authorization":
						case "Transfer-Encoding":
							break;
						case "Accept":
							FeedList.SetAccept(objRequest, objHeader.GetValue(), 93, 58);
							break;
						case "Content-Type":
							ContentTypeSetter.SetContentType(objRequest, objHeader.GetValue(), 96, 105);
							break;
						case "If-Modified-Since":
							RequestDateHelper.SetIfModifiedSince(objRequest, Asn1Raw.ParseDateTime(objHeader.GetValue(), 175, 161), 770, 795);
							break;
						case "Referer":
							Asn1OctetString.SetReferer(objRequest, objHeader.GetValue(), 978, 989);
							break;
						case "User-Agent":
							ByteArrayStream.SetUserAgent(objRequest, objHeader.GetValue(), 735, 640);
							break;
						default:
							ConfigurationSection2.SetValue(AddressListHelper.GetHeaders(objRequest, 681, 699), objHeader.GetName(), objHeader.GetValue(), 362, 259);
							break;
					}
				}
			}
			finally
			{
				IDisposable objDisposable = (object)enumHeaders as IDisposable;
				if ( objDisposable != null )
				{
					objDisposable.Dispose();
				}
			}
			if ( firewall.GetAutoDetect() )
			{
				BreakDirective.SetProxy(objRequest, FormatterLoader.GetDefaultProxy(654, 705), 699, 660);
			}
			else
			{
				switch ( firewall.GetFirewallType() )
				{
					case 1:
					case 4:
					case 5:
						BreakDirective.SetProxy(objRequest, new System.Net.WebProxy(firewall.GetHost(), firewall.GetPort()), 177, 158);
						if ( firewall.GetUser() != null && StringChecks.GetLength(firewall.GetUser(), 62, 93) > 0 )
						{
							MelmeTro.RSBTemplatePanel.ArgConverter.GetRequestProxy(objRequest, 184, 211).Credentials = (System.Net.ICredentials)new System.Net.NetworkCredential(firewall.GetUser(), firewall.GetPassword());
						}
						else
						{
							MelmeTro.RSBTemplatePanel.ArgConverter.GetRequestProxy(objRequest, 310, 349).Credentials = FeedOutputHandler.GetDefaultCredentials(133, 243);
						}
						break;
					case 0:
						break;
					default:
						throw new ServiceException(118, "Only HTTP/NTLM/NEGOTIATE firewall tunnels are support with platform client.");
				}
			}
			IAsyncResult objAsyncResult = null;
			AssemblyLocator objState = new AssemblyLocator();
			if ( blnStreamFiles )
			{
				Stream objRequestStream = null;
				try
				{
					objAsyncResult = MelmeTro.RSBDataItem.BeginRequestStream(objRequest, new AsyncCallback(this.MyAsyncCallback), objState, 885, 827);
					while ( !objState.IsActive )
					{
						((ExpectSession)this).WaitRemaining();
						MelmeTro.RSBDataItem.WaitForHandle(objAsyncResult.AsyncWaitHandle, 358, 332);
					}
					objRequestStream = RandomAccessFile.EndGetRequestStream(objRequest, objAsyncResult, 487, 413);
				}
				catch (System.Net.WebException e)
				{
					throw new ServiceException((Exception)e, 151, CryptoParameters.ConcatStrings("Cannot get HTTP request stream: ", ServiceException.DescribeException(e), 533, 522));
				}
				Stream objDisposeStream = objRequestStream;
				try
				{
					if ( mbytePostData != null )
					{
						try
						{
							DsaAlgorithm.WriteToStream(objRequestStream, mbytePostData, 0, mbytePostData.Length, 138, 208);
						}
						catch (IOException e)
						{
							throw new ServiceException((Exception)e, 151, CryptoParameters.ConcatStrings("Cannot upload data: ", ServiceException.DescribeException(e), 904, 919));
						}
					}
					Stream objUpload = (Stream)InputStream;
					bool blnCloseUpload = closeStreamAfterTransfer;
					String strUploadName = "UploadStream";
					if ( objUpload == null && Host != null && StringChecks.GetLength(Host, 30, 125) > 0 )
					{
						try
						{
							objUpload = new FileStream(Host, FileMode.Open, FileAccess.Read);
							strUploadName = "AttachedFile";
							blnCloseUpload = true;
						}
						catch (IOException e)
						{
							throw new ServiceException((Exception)e, 151, CryptoParameters.ConcatStrings("Cannot open AttachedFile: ", ServiceException.DescribeException(e), 37, 58));
						}
					}
					if ( objUpload != null )
					{
						try
						{
							try
							{
								int lngBytesRead = 0;
								byte[] bytesChunk = new byte[4096];
								while ( (lngBytesRead = StreamHelpers.ReadStream(objUpload, bytesChunk, 0, bytesChunk.Length, 257, 256)) > 0 )
								{
									DsaAlgorithm.WriteToStream(objRequestStream, bytesChunk, 0, lngBytesRead, 622, 564);
								}
							}
							catch (IOException e)
							{
								throw new ServiceException((Exception)e, 151, MelmeTro.FileOps.Read.Concat4("Cannot upload ", strUploadName, ": ", ServiceException.DescribeException(e), 285, 280));
							}
						}
						finally
						{
							if ( blnCloseUpload )
							{
								SocketForwarder.FlushOrClose(objUpload, 483, CryptoProviderBase.ErrorBadFormat);
							}
						}
					}
				}
				finally
				{
					if ( objDisposeStream != null )
					{
						((IDisposable)objDisposeStream).Dispose();
					}
				}
			}
			int lngStatusCode = 0;
			String strStatusDescription = "";
			objState.IsActive = false;
			System.Net.HttpWebResponse objResponse = null;
			try
			{
				objAsyncResult = PlainReader.BeginGetResponse(objRequest, new AsyncCallback(this.MyAsyncCallback), objState, 817, 884);
				while ( !objState.IsActive )
				{
					((ExpectSession)this).WaitRemaining();
					MelmeTro.RSBDataItem.WaitForHandle(objAsyncResult.AsyncWaitHandle, 171, 129);
				}
				objResponse = (System.Net.HttpWebResponse)Asn1Raw.GetResponseEnd(objRequest, objAsyncResult, 822, 798);
			}
			catch (System.Net.WebException e)
			{
				if ( BufferCopier.GetResponse(e, 478, 397) != null )
				{
					objResponse = (System.Net.HttpWebResponse)BufferCopier.GetResponse(e, 932, 1015);
				}
				else
				{
					throw new ServiceException((Exception)e, 151, CryptoParameters.ConcatStrings("Cannot retrieve HTTP response: ", ServiceException.DescribeException(e), 946, 941));
				}
			}
			catch (Exception e)
			{
				throw new ServiceException(e, 151, CryptoParameters.ConcatStrings("Cannot retrieve HTTP response: ", ServiceException.DescribeException(e), 110, 113));
			}
			System.Net.HttpWebResponse objDisposeResponse = objResponse;
			try
			{
				lngStatusCode = (int)ConditionalElement.GetStatusCode(objResponse, 496, 429);
				strStatusDescription = MelmeTro.BeldeVio.ListOperations.GetStatusDescription(objResponse, 632, 554);
				this.onStatusCode(this.GetHttpVersion(), lngStatusCode, strStatusDescription);
				arrUrlParts = new object[6];
				arrUrlParts[0] = "HTTP/";
				arrUrlParts[1] = this.GetHttpVersion();
				arrUrlParts[2] = " ";
				arrUrlParts[3] = (object)lngStatusCode;
				arrUrlParts[4] = " ";
				arrUrlParts[5] = strStatusDescription;
				this.mstrStatusLine = ObjectConcatenator.ConcatObjects(arrUrlParts, 918, 992);
				FolderFilter.ClearList(colRequestHeaders, 165, 202);
				enumHeaders = MelmeTro.TimerOps.Start.GetKeys(Packet.GetHeaders(objResponse, 802, 785), 674, 673).GetEnumerator();
				try
				{
					while ( enumHeaders.MoveNext() )
					{
						String strHeaderName = (string)enumHeaders.Current;
						string[] arrValues = SessionHelpers.GetValues(Packet.GetHeaders(objResponse, 583, 628), strHeaderName, 566, 574);
						for (int lngValueIndex = 0; lngValueIndex < arrValues.Length; lngValueIndex++)
						{
							this.ProcessHeader(strHeaderName, arrValues[lngValueIndex]);
						}
					}
				}
				finally
				{
					IDisposable objDisposable = (object)enumHeaders as IDisposable;
					if ( objDisposable != null )
					{
						objDisposable.Dispose();
					}
				}
				try
				{
					try
					{
						Stream objResponseStream = TarEntry.OpenResponseStream(objResponse, 92, 88);
						try
						{
							WaitRemaining();
							mbytesReceivedData.Reset();
							if ( this.RaiseInterrupt() )
							{
								mlngTransferMode = 2;
								if ( FilePath != null && StringChecks.GetLength(FilePath, 959, 988) > 0 )
								{
									this.OpenLocalFile(0L);
								}
							}
							else
							{
								mlngTransferMode = 1;
							}
							int lngBytesRead = 0;
							byte[] bytesChunk = new byte[4096];
							while ( (lngBytesRead = objResponseStream.Read(bytesChunk, 0, bytesChunk.Length)) > 0 )
							{
								mlngTotalContent += lngBytesRead;
								if ( mlngTransferMode == 1 )
								{
									if ( mlngMaxTransferredData > 0L )
									{
										lngBytesRead = Math.Max(0, Math.Min(lngBytesRead, (int)(mlngMaxTransferredData - (mlngTotalContent - lngBytesRead))));
									}
									if ( lngBytesRead > 0 )
									{
										mbytesReceivedData.Place(bytesChunk, 0, lngBytesRead);
									}
									OnChunk(1, mlngTotalContent, ArraySlicer.CopyRange(bytesChunk, 0, lngBytesRead));
								}
								else if ( mlngTransferMode == 2 )
								{
									try
									{
										WriteToOutput(bytesChunk, 0, lngBytesRead, CryptoProviderBase.emptyBytes);
										OnChunk(1, mlngTotalContent, CryptoProviderBase.emptyBytes);
									}
									catch
									{
										mlngTransferMode = 0;
										throw;
									}
								}
							}
						}
						finally
						{
							if ( objResponseStream != null )
							{
								((IDisposable)objResponseStream).Dispose();
							}
						}
					}
					catch (Exception e)
					{
						throw new ServiceException(e, 151, string.Concat("HTTP protocol error. Cannot read reply: ", ServiceException.DescribeException(e)));
					}
				}
				finally
				{
					this.CheckResponseStatus();
				}
			}
			finally
			{
				if ( objDisposeResponse != null )
				{
					((IDisposable)objDisposeResponse).Dispose();
				}
			}
		}

		private void MyAsyncCallback(System.IAsyncResult ar)
		{
			AssemblyLocator state = ar.AsyncState as AssemblyLocator;
			state.IsActive = true;
		}

		protected internal void ExecuteRequest(String stVerb, bool blnStreamFiles)
		{
			// Remove any previous transfers.
			Chunks[1].TotalBytes = 0L;
			mstrStatusLine = "";
			mstrWWWChallenge = "";
			mstrProxyChallenge = "";
			FolderFilter.ClearList(mcolHeaders, 17, 126);
			mbytesReceivedHeaders.Reset();
			if ( this.IsConnected() == false ) 
				this.firewallConnect();
            if (StringChecks.GetLength(mstrHttpMethod, 843, 808) > 0)
                stVerb = mstrHttpMethod;
            if ( mblnUsePlatformClient == true )
            {
				this.ExecutePlatformRequest(stVerb, blnStreamFiles);
            } 
			else
			{
				if ( this.IsConnected() == false )
					GetUseCustomEventQueue();
				sentHeaders = this.getUEncodedContentAsBytes(stVerb);
				try 
				{
					this.ReceiveBuffered( sentHeaders, 1 );
					long lngUploadTotal = 0L;
					if ( blnStreamFiles == true && !(mblnPostDataAfterNtlm && (base.Progress == 4 || base.Progress == 5) && !(mlngAuthAttempts > 0)) )
					{
						lngUploadTotal = this.GetReuseSslSession() + mbytePostData.Length;
					}
					if ( lngUploadTotal > 0L ) 
					{
                        Chunks[0].TotalBytes = lngUploadTotal;
						BytesReceived = 0L;
						if ( StringChecks.GetLength(mstrLocation, 54, 85) == 0 ) 
						{
							this.OnPhase(0);
						}
						if ( mbytePostData.Length != 0 )
						{
							this.UploadStream(new ByteArrayStream(mbytePostData), "PostData", true);
						}

						if ( InputStream != null )
						{  
							this.UploadStream(InputStream, "UploadStream", closeStreamAfterTransfer);   
							if ( closeStreamAfterTransfer ) 
								InputStream = null;
						}
						else if ( Host != null && StringChecks.GetLength(Host, 230, 133) > 0 ) 
						{
							try 
							{
								this.UploadStream(new FileDataSource(Host), "AttachedFile", true);
							} 
							catch (IOException e) 
							{
								throw new ServiceException((Exception)e, ERR_HTTP_PROTOCOL_ERROR, CryptoParameters.ConcatStrings("Cannot open AttachedFile: ", ServiceException.DescribeException(e), 981, 970));
							}
						}

						// End input stream.
						if ( mblnChunked ) 
						{
							base.SendString(RandomSource.JoinParts("0", CryptoProviderBase.newLine, CryptoProviderBase.newLine, 943, 986), 1);
						}

						if ( StringChecks.GetLength(mstrLocation, 242, 145) == 0 ) 
							this.OnFinish(0);
					}   
				}
				finally
				{
					this.HTTPResponse();
				}
			} 
		}

		private void UploadStream(ByteStream dj, String acu, bool blnAttachedFile)
		{
			try
			{
				try
				{
					int lngBytesRead = 0;
					byte[] bytesChunk = new byte[ 8192 ];
					while ((lngBytesRead = dj.ReadRange(bytesChunk, 0, bytesChunk.Length)) > 0)
					{
						if ( mblnChunked ) 
						{
							base.SendString(CryptoParameters.ConcatStrings(ArraySlicer.ToHexString(lngBytesRead), CryptoProviderBase.newLine, 997, 1018), 1);
						}
						((SocketControl)this).ReceiveWithTimeout( bytesChunk, 0, lngBytesRead, 2 );
						if ( mblnChunked ) 
						{
							this.ReceiveBuffered( CryptoProviderBase.crLfBytes, 1 );
						}
					}
				}
				catch ( Exception e )
				{
					String mg = MelmeTro.FileOps.Read.Concat4("Cannot upload ", acu, ": ", ServiceException.DescribeException(e), 533, 528);
					throw new ServiceException(e, ERR_HTTP_PROTOCOL_ERROR, mg);
				}
			}
			finally
			{
				if ( blnAttachedFile )
				{
					try
					{
						dj.Close();
					}
					catch ( IOException )
					{
					}
				}
			}
		}

		protected internal String SendString(String stResponse)
		{
			StringTokenizer objTokenizer;
			String lngRetVal;
			try
			{
				objTokenizer = new StringTokenizer(stResponse);
				objTokenizer.NextToken(); // HTTP-Version
				return objTokenizer.NextToken(); // Status-Code
			}
			catch (Exception)
			{
				lngRetVal = "Http protocol error. Cannot parse status line";
				if (stResponse != null)
				{
					lngRetVal = MelmeTro.FileOps.Read.Concat4(lngRetVal, " \"", stResponse, "\"", 813, 808);
				}
				lngRetVal = CryptoParameters.ConcatStrings(lngRetVal, ".", 204, 211);
				throw new ServiceException(ERR_HTTP_PROTOCOL_ERROR, lngRetVal);
			}
		}

		protected internal String getReasonPhrase(String stResponse)
		{
			try
			{
				StringTokenizer objTokenizer = new StringTokenizer(stResponse);
				objTokenizer.NextToken(); // HTTP-Version
				String lngStatusCode = objTokenizer.NextToken(); // Status-Code
				return AttributeNameMatcher.SubstringFrom(stResponse, IndexFinder.IndexOf(stResponse, lngStatusCode, 783, 862) + StringChecks.GetLength(lngStatusCode, 640, 739) + 1);
			}
			catch (Exception)
			{
				return CryptoProviderBase.emptyString;
			}
		}

		protected internal bool isReturnOK()
		{
			try
			{
				return HmacHelper.StartsWithPrefix(this.SendString(mstrStatusLine), "2", 944, 957);
			}
			catch (ServiceException)
			{
				return false;
			}
		}

		protected internal bool isContentComplete()
		{
			bool lngRetVal = mlngContentLength == 0L;
			return lngRetVal;
		}

		private void HTTPResponse()
		{
			string stStatusCode;
			string stReasonPhrase;

			try
			{
				mactResponseState = 0;
				this.setRecvNotify(true, 0L);
				while ( this.IsConnected() && mactResponseState == RESPONSE_STATUSLINE )
				{
					mstrStatusLine = this.ReceiveLine();
					try
					{
						stStatusCode = this.SendString(mstrStatusLine);
						stReasonPhrase = this.getReasonPhrase(mstrStatusLine);
						this.onStatusCode(this.GetHttpVersion(), ODataQueryWriter.ParseInt(stStatusCode, 922, 960), stReasonPhrase);
					}
					catch (FormatException)
					{
						String mg = RandomSource.JoinParts("Http protocol error. Cannot parse response code in \"", 
															responseText, "\".", 5, 112);
						throw new ServiceException(ERR_HTTP_PROTOCOL_ERROR, mg);
					}

					mstrStatusLine = responseText;
					mbytesReceivedHeaders.Reset();
					FolderFilter.ClearList(mcolHeaders, 308, 347);
					mactResponseState = 1;
					this.SetUseBlocking(true);
					while ( mactResponseState == RESPONSE_HEADERS )
					{
						((ExpectSession)this).WaitRemaining();
					}
				}
				while ( this.IsConnected() )
				{
					if ( !(mactResponseState != RESPONSE_DONE && (mactAction != 3 || mactResponseState != RESPONSE_CONTENT)) )
					{
						break;
					}
					((ExpectSession)this).WaitRemaining();
				}
				this.CheckResponseStatus();
			}
			finally
			{
				this.SetUseBlocking(false);
			}
			if ( StringChecks.GetLength(mstrLocation, 983, 948) == 0 )
			{
				this.OnFinish(1);
			}
		}

		private void CheckResponseStatus()
		{
			String strStatusCode = this.SendString(mstrStatusLine);
			String mg;
			if ( StringChecks.GetLength(mstrWWWChallenge, 935, 964) > 0 && base.Progress == 3 )
			{
				throw new ServiceException(ERR_AUTHENTICATION_REQUIRED, "Server requires authentication and AuthScheme was set to authNone.");
			}
			if ( StringChecks.GetLength(mstrProxyChallenge, 20, 119) > 0 && proxy.GetAuthType() == 3 )
			{
				throw new ServiceException(ERR_AUTHENTICATION_REQUIRED, "Server requires proxy authentication and proxy AuthScheme was set to authNone.");
			}
			if ( StringChecks.GetLength(mstrRange, 57, 90) > 0 && !StringChecks.AreEqual(strStatusCode, "206", 9, 106) )
			{
				mg = "Range operation is not supported by server. Set range to empty to retrieve the entire page.";
				throw new ServiceException(ERR_RANGE_NOT_SUPPORTED, mg);
			}
			if ( !HmacHelper.StartsWithPrefix(strStatusCode, "2", 642, 655) )
			{
				if ( (mactAction == 1 || mactAction == 3) && (StringChecks.AreEqual(strStatusCode, "304", 828, 863) || StringChecks.AreEqual(strStatusCode, "305", 348, 319)) )
				{
					mstrLocation = "";
				}
				if ( StringChecks.AreEqual(strStatusCode, "303", 378, 281) || (StringChecks.AreEqual(strStatusCode, "302", 38, 69) && mblnGetOn302Redirect) )
				{
					mactAction = 1;
					mbytePostData = CryptoProviderBase.emptyBytes;
					if ( closeStreamAfterTransfer && InputStream != null )
					{
						try
						{
							InputStream.Close();
						}
						catch (IOException)
						{
						}
					}
					InputStream = null;
				}
				mg = "HTTP protocol error. " + AttributeNameMatcher.SubstringFrom(mstrStatusLine, mstrStatusLine.IndexOf(' ') + 1) + ".";
				throw new ServiceException(ERR_HTTP_PROTOCOL_ERROR, mg);
			}
		}

		private long ParseNumber(String stValue, int lngRadix)
		{
			long lngRetVal;
			try
			{
				lngRetVal = lngRadix != 10 ? PemCertificateStore.ParseInt64(stValue, lngRadix, 246, 211) : DsaAlgorithm.ParseAsLong(stValue, 751, 693);
				if ( lngRetVal >= 0L )
				{
					return lngRetVal;
				}
			}
			catch (Exception)
			{
			}
			String mg = RandomSource.JoinParts("HTTP protocol error. Value ", stValue, " not valid.", 671, 746);
			throw new ServiceException(ERR_HTTP_PROTOCOL_ERROR, mg);
		}

		internal static string GetHeaderParameter(string stHeader, string stName)
		{
			int lngStart = 0;
			int lngEnd = -1;
			int lngQuotes = 0;
			lngStart = IndexFinder.IndexOf(stHeader, CryptoParameters.ConcatStrings(stName, "=", 722, 717), 614, 567);
			if ( lngStart == -1 )
			{
				return CryptoProviderBase.emptyString;
			}
			lngStart += StringChecks.GetLength(stName, 75, 40) + 1;
			if ( Asn1Object.GetCharAt(stHeader, lngStart, 111, 99) == '"' )
			{
				lngStart += lngQuotes = lngQuotes + 1;
			}
			for (int lngIndex = lngStart; lngEnd == -1 && lngIndex < StringChecks.GetLength(stHeader, 494, 397); lngIndex++)
			{
				switch ( Asn1Object.GetCharAt(stHeader, lngIndex, 832, 844) )
				{
					case ',':
						if ( lngQuotes == 0 )
						{
							lngEnd = lngIndex;
						}
						if ( lngEnd > 0 && Asn1Object.GetCharAt(stHeader, lngEnd - 1, 225, 237) == '"' )
						{
							lngEnd--;
						}
						break;
					case '"':
						lngQuotes--;
						break;
				}
			}
			if ( lngEnd == -1 )
			{
				lngEnd = stHeader.Length;
				if ( Asn1Object.GetCharAt(stHeader, lngEnd - 1, 225, 237) == '"' )
				{
					lngEnd--;
				}
			}
			return AttributeNameMatcher.Substring(stHeader, lngStart, lngEnd);
		}

		private void ParseChallenge(string stChallenge)
		{
			string strLowerChallenge;
			StringTokenizer objTokenizer;
			string[] arrQop;
			if ( StringChecks.GetLength(stChallenge, 560, 595) == 0 )
			{
				return;
			}
			mblnAuthenticating = true;
			strLowerChallenge = EncodedSettingsSequence.TransformText(stChallenge, 267, 383);
			if ( HmacHelper.StartsWithPrefix(strLowerChallenge, "ntlm", 417, 428) || HmacHelper.StartsWithPrefix(strLowerChallenge, "negotiate", 236, 225) )
			{
				objTokenizer = new StringTokenizer(stChallenge);
				mstrChallengeScheme = objTokenizer.NextToken();
				if ( objTokenizer.HasMoreTokens() )
				{
					mstrChallenge = objTokenizer.NextToken();
				}
				else
				{
					mstrChallenge = CryptoProviderBase.emptyString;
				}
			}
			else
			{
				mstrQop = GetHeaderParameter(stChallenge, "qop");
				mstrAlgorithm = GetHeaderParameter(stChallenge, "algorithm");
				if ( StringChecks.GetLength(mstrAlgorithm, 470, 437) == 0 )
				{
					mstrAlgorithm = "MD5";
				}
				mstrRealm = GetHeaderParameter(stChallenge, "realm");
				mstrNonce = GetHeaderParameter(stChallenge, "nonce");
				mstrOpaque = GetHeaderParameter(stChallenge, "opaque");
				if ( StringChecks.GetLength(mstrQop, 823, 852) > 0 )
				{
					arrQop = ArraySlicer.Split(mstrQop, ",", true);
					mstrQop = "";
					for (int lngIndex = 0; lngIndex < arrQop.Length; lngIndex++)
					{
						if ( StringChecks.AreEqual(arrQop[lngIndex], "auth", 952, 987) || StringChecks.AreEqual(arrQop[lngIndex], "auth-int", 151, 244) )
						{
							mstrQop = arrQop[lngIndex];
							break;
						}
					}
				}
				if ( StringChecks.GetLength(mstrQop, 169, 202) > 0 && !HmacHelper.StartsWithPrefix(mstrClientNonce, "*", 561, 572) )
				{
					object[] arrNonceParts = new object[6];
					arrNonceParts[0] = mstrQop;
					arrNonceParts[1] = mstrAlgorithm;
					arrNonceParts[2] = mstrRealm;
					arrNonceParts[3] = mstrNonce;
					arrNonceParts[4] = mstrOpaque;
					arrNonceParts[5] = BufferCopier.NextRandom();
					mstrClientNonce = string.Concat(arrNonceParts);
					mstrClientNonce = HashToHex(6, mstrClientNonce);
					mlngNonceCount = 0;
				}
			}
		}

		private void ProcessHeader(string stName, string stValue)
		{
			ServiceException objException;
			string strLowerValue;
			int lngProxyAuthType, lngSeparator;
			Cookie objCookie;
			if ( StringChecks.GetLength(mstrLocation, 188, 223) == 0 )
			{
				this.AddHeader(stName, stValue);
			}
			stName = EncodedSettingsSequence.TransformText(stName, 235, 159);
			if ( HmacHelper.StartsWithPrefix(stName, "location", 120, 117) && mlngFollowRedirects != 0 )
			{
				try
				{
					if ( HmacHelper.StartsWithPrefix(this.SendString(mstrStatusLine), "3", 72, 69) )
					{
						mstrLocation = stValue;
					}
				}
				catch (ServiceException)
				{
				}
			}
			else if ( HmacHelper.StartsWithPrefix(stName, "www-authenticate", 901, 904) )
			{
				strLowerValue = EncodedSettingsSequence.TransformText(stValue, 7, 115);
				if ( (base.Progress == 6 || base.Progress == 0) && IndexFinder.IndexOf(strLowerValue, "basic", 200, 153) > -1 )
				{
					mstrWWWChallenge = stValue;
					this.ParseChallenge(mstrWWWChallenge);
				}
				else if ( (base.Progress == 6 || base.Progress == 1) && IndexFinder.IndexOf(strLowerValue, "digest", 249, 168) > -1 )
				{
					mstrWWWChallenge = stValue;
					this.ParseChallenge(mstrWWWChallenge);
				}
				else if ( (base.Progress == 6 || base.Progress == 4) && IndexFinder.IndexOf(strLowerValue, "ntlm", 905, 984) > -1 )
				{
					mstrWWWChallenge = stValue;
					this.ParseChallenge(mstrWWWChallenge);
				}
				else if ( (base.Progress == 6 || base.Progress == 5) && IndexFinder.IndexOf(strLowerValue, "negotiate", 602, 523) > -1 )
				{
					mstrWWWChallenge = stValue;
					this.ParseChallenge(mstrWWWChallenge);
				}
			}
			else if ( HmacHelper.StartsWithPrefix(stName, "proxy-authenticate", 904, 901) )
			{
				lngProxyAuthType = proxy.GetAuthType();
				strLowerValue = EncodedSettingsSequence.TransformText(stValue, 514, 630);
				if ( (lngProxyAuthType == 6 || lngProxyAuthType == 0) && IndexFinder.IndexOf(strLowerValue, "basic", 915, 962) > -1 )
				{
					mstrProxyChallenge = stValue;
					this.ParseChallenge(mstrProxyChallenge);
				}
				else if ( (lngProxyAuthType == 6 || lngProxyAuthType == 1) && IndexFinder.IndexOf(strLowerValue, "digest", 281, 328) > -1 )
				{
					mstrProxyChallenge = stValue;
					this.ParseChallenge(mstrProxyChallenge);
				}
				else if ( (lngProxyAuthType == 6 || lngProxyAuthType == 4) && (IndexFinder.IndexOf(strLowerValue, "ntlm", 511, 430) > -1 || IndexFinder.IndexOf(strLowerValue, "negotiate", 981, 900) > -1) )
				{
					mstrProxyChallenge = stValue;
					this.ParseChallenge(mstrProxyChallenge);
				}
			}
			else if ( mblnAllowCompression && HmacHelper.StartsWithPrefix(stName, "content-encoding", 112, 125) )
			{
				if ( IndexFinder.IndexOf(stValue, "gzip", 941, 1020) > -1 )
				{
					mlngDecompressMethod = CompressionCodec.Encrypted;
				}
				else if ( IndexFinder.IndexOf(stValue, "deflate", 330, 283) > -1 )
				{
					mlngDecompressMethod = CompressionCodec.Plain;
				}
				if ( mlngDecompressMethod != -1 )
				{
					mobjDecompressor = new Inflater();
					mobjTempBuf = new MemoryBuffer();
					mbytDecompressedRead = new byte[65536];
					mblnGzipHeaderRead = false;
				}
			}
			else if ( HmacHelper.StartsWithPrefix(stName, "content-length", 847, 834) && mactContentTransfer == 0 )
			{
				try
				{
					mlngContentLength = this.ParseNumber(HttpFileService.NormalizePath(stValue, 917, 951), 10);
					Chunks[1].TotalBytes = mlngContentLength;
					mactContentTransfer = 1;
				}
				catch (ServiceException e)
				{
					objException = e;
					this.ReportError(objException);
					try
					{
						this.SetConnectionActive(false);
					}
					catch (ServiceException)
					{
					}
					this.SetLastError(objException);
				}
			}
			else if ( HmacHelper.StartsWithPrefix(stName, "transfer-encoding", 499, 510) )
			{
				mactContentTransfer = 2;
			}
			else if ( stName.StartsWith("content-type") )
			{
				lngSeparator = stValue.IndexOf(";");
				if ( lngSeparator == -1 )
				{
					lngSeparator = stValue.Length;
				}
				mstrReturnedContentType = AttributeNameMatcher.Substring(stValue, 0, lngSeparator);
			}
			else if ( stName.StartsWith("set-cookie") )
			{
				objCookie = Cookie.Parse(stValue);
				if ( objCookie != null )
				{
					this.setCookie(objCookie);
				}
			}
		}

		public override void FireData(byte[] buffer, bool blnEndOfLine)
		{
			string strLine, strHeader, strContent;
			ServiceException objException;
			int lngBytesRead, lngBytesConsumed, lngACount, lngGZipFlagByte, lngXLenLow, lngXLenHigh, lngZippedBytes;
			byte[] byteGZipExtraBytes;
			switch ( mactResponseState ) 
			{
				case 1:
					if ( buffer.Length > 0 ) 
					{
						mbytesReceivedHeaders.Store(buffer).AppendBytes(CryptoProviderBase.crLfBytes);
						strLine = ArraySlicer.ToAsciiString(buffer);
						strHeader = MailHeaderParser.GetHost(strLine);
						strContent = MailHeaderParser.GetFieldValue(strLine);
						this.ProcessHeader(strHeader, strContent);
					}					
					else 
					{
						try
						{
							if ( StringChecks.GetLength(mstrStatusLine, 757, 662) == 0 || HmacHelper.StartsWithPrefix(this.SendString(mstrStatusLine), "1", 440, 437) )
							{
								mactContentTransfer = 0;
								mactResponseState = 0;
								this.SetUseBlocking(false);
								break;
							}
						}
						catch ( ServiceException e )
						{
							objException = e;
							this.ReportError(objException);
						}

						if ( mactContentTransfer == 1 && mlngContentLength == 0L )
						{
							mactResponseState = 3;
							this.setRecvNotify(true, 0L);
							break;
						}

						mactResponseState = 2; // Response headers read.
						if ( StringChecks.GetLength(mstrLocation, 484, 391) == 0 ) 
						{
							bool blnToFile = this.RaiseInterrupt();
							bool blnAccepted;
							switch ( ODataQueryWriter.ParseInt(this.SendString(mstrStatusLine), 814, 884) )
							{
								case 200:
								case 206:
									blnAccepted = true;
									break;
								default:
									blnAccepted = StringChecks.GetLength(mstrRange, 616, 523) != 0;
									break;
							}
							if ( !blnAccepted )
							{
								blnToFile = false;
							}
							if ( blnToFile )
							{
								mlngTransferMode = 2;
								if ( StringChecks.GetLength(FilePath, 405, 502) != 0 )
								{
									try 
									{
										this.OpenLocalFile(0L);   
									}                  
									catch ( ServiceException e )
									{
										objException = e;
										this.SetLastError(objException);
										this.ReportError(objException);
									}
								}
							}
							else
							{
								mlngTransferMode = 1;
							}
							this.OnPhase(1);
						}
						
						if ( mactContentTransfer != 2 ) 
						{
							if ( mactContentTransfer == 1 && mlngContentLength < this.GetMaxLineLength() )
							{
								this.setRecvNotify(false, mlngContentLength);    
							}
							else
							{
								this.setRecvNotify(false, this.GetMaxLineLength());
							}
						}              
					}
					break;
				case 2:
					if ( mactContentTransfer == 2 && blnEndOfLine )
					{
						if ( buffer.Length > 0 ) 
						{
							try 
							{
								mlngContentLength = this.ParseNumber(HttpFileService.NormalizePath(ArraySlicer.ToAsciiString(buffer), 358, 324), 16);
								if ( mlngContentLength == 0L ) 
								{
									mactContentTransfer = 4;
								}
								else 
								{
									mactContentTransfer = 3;
									this.setRecvNotify(false, mlngContentLength);
								}
							}
							catch ( ServiceException e ) 
							{
								objException = e;
								try 
								{
									this.ChangeState(false, false);
								}
								catch ( ServiceException )
								{
								}
								this.SetLastError(objException);
							}
						}
					} 
					else if ( mactContentTransfer == 4 )
					{
						if ( buffer.Length > 0 ) 
						{
							mbytesReceivedHeaders.Store(buffer).AppendBytes(CryptoProviderBase.crLfBytes);
							strLine = ArraySlicer.ToAsciiString(buffer);
							strHeader = MailHeaderParser.GetHost(strLine);
							strContent = MailHeaderParser.GetFieldValue(strLine);
							if ( StringChecks.GetLength(mstrLocation, 548, 583) == 0 )
							{
								this.AddHeader(strHeader, strContent);
							}
						} 
						else 
						{
							mactResponseState = 3;
						}
					} 
					else
					{
						if ( StringChecks.GetLength(mstrLocation, 450, 417) == 0 ) 
						{
							lngBytesRead = buffer.Length;
							if ( mactContentTransfer == 3 || mactContentTransfer == 1 )
							{
								lngBytesRead = (int)CryptoSection.MinValue(lngBytesRead, mlngContentLength, 910, 999);
								mlngContentLength -= lngBytesRead;
							}
							lngBytesConsumed = lngBytesRead;
                            if ( mobjDecompressor != null )
							{
								lngACount = 0;
								if ( mlngDecompressMethod == CompressionCodec.Encrypted && !mblnGzipHeaderRead )
								{
                                    bool blnValidHeader;
                                    if ( lngBytesRead >= 10 && buffer[lngACount++] == 31 && buffer[lngACount++] == 139 )
									{
                                        blnValidHeader = buffer[lngACount++] == 8;
									}
									else
									{
                                        blnValidHeader = false;
									}
                                    if ( !blnValidHeader )
									{
									  throw new ServiceException(102, "The GZIP header is invalid.");
									}                    
									lngGZipFlagByte = buffer[lngACount++];
									if ( (lngGZipFlagByte & 208) != 0 )
									{
									  throw new ServiceException(102, "The GZIP header is invalid.");
									}
									lngACount += 4;
									lngACount++;
									lngACount++;
									if ( (lngGZipFlagByte & 4) != 0 ) 
									{ 
									  if ( lngACount + 2 > lngBytesRead )
									  {
									    throw new ServiceException(102, "The GZIP header is invalid.");
									  }
									  lngXLenLow = buffer[lngACount++] & 255; 
									  lngXLenHigh = buffer[lngACount++] & 255; 
									  byteGZipExtraBytes = new byte[lngXLenLow + (lngXLenHigh << 8)];  
									  for (int lngExtraIndex = 0; lngExtraIndex < byteGZipExtraBytes.Length; lngExtraIndex++) 
									  {
										  lngACount++; 
                                      }
									}
									if ( (lngGZipFlagByte & 8) != 0 ) 
									{
										lngACount = SkipGzipString(buffer, lngACount, lngBytesRead);
									}
									if ( (lngGZipFlagByte & 16) != 0 ) 
									{
										lngACount = SkipGzipString(buffer, lngACount, lngBytesRead);
                                    }
									if ( (lngGZipFlagByte & 2) != 0 ) 
									{
                                        lngACount++;
                                        lngACount++;
                                    }
									if ( lngACount > lngBytesRead )
									{
									  throw new ServiceException(102, "The GZIP header is invalid.");
									}
									mblnGzipHeaderRead = true;
								}            
								mobjDecompressor.SetInput(buffer, lngACount, lngBytesRead - lngACount);
								lngZippedBytes = 0;
								long lngRemainingBefore;
								do
								{
									lngRemainingBefore = mobjDecompressor.GetRemaining();
									lngZippedBytes = mobjDecompressor.Inflate(mbytDecompressedRead, 0, mbytDecompressedRead.Length);
									mobjTempBuf.WriteBytes(mbytDecompressedRead, 0, lngZippedBytes);
								} while (mobjDecompressor.GetRemaining() > 0 && (lngZippedBytes > 0 || mobjDecompressor.GetRemaining() < lngRemainingBefore));
								buffer = mobjTempBuf.TakeBytes();
								lngBytesRead = buffer.Length;
								mobjTempBuf.ClearBuffer();
							}

							if ( mlngTransferMode == 1 && mlngMaxTransferredData > 0L )
							{
								lngBytesRead = CryptoParameters.GetMinimum(lngBytesRead, (int)(mlngMaxTransferredData - mlngTotalContent), 582, 601);
							}
								
							mlngTotalContent += lngBytesConsumed;

							if ( mlngTransferMode == 1 )
							{
								if ( lngBytesRead > 0 )
								{
									mbytesReceivedData.Place(buffer, 0, lngBytesRead);
								}
								OnChunk(1, mlngTotalContent, buffer);
							}
							else if ( mlngTransferMode == 2 )
							{
								try 
								{          
									WriteToOutput(buffer, 0, lngBytesRead, CryptoProviderBase.emptyBytes);
									OnChunk(1, mlngTotalContent, CryptoProviderBase.emptyBytes);
								}
								catch ( ServiceException e )
								{
                                    objException = e;
									mlngTransferMode = 0;
									this.SetLastError(objException);
									this.ReportError(objException);
								}
							}
						}
						switch ( mactContentTransfer )
						{
							case 3:
								if ( mlngContentLength == 0L )
								{
									mactContentTransfer = 2;
									this.setRecvNotify(true, 0L);    
								}
								else if ( mlngContentLength < this.GetMaxLineLength() )
								{
									this.setRecvNotify(false, mlngContentLength);    
								}
								break;
							case 1:
								if ( mlngContentLength == 0L )
								{
									mactResponseState = 3;
									this.setRecvNotify(true, 0L);    
								}
								else if ( mlngContentLength < this.GetMaxLineLength() )
								{
									this.setRecvNotify(false, mlngContentLength);    
								}   

								if ( mstrLocation.Length > 0 && mlngTotalContent + buffer.Length >= mlngContentLength )
								{
									mactResponseState = 3;
								}
								break;
						}
					}
					break;
			}
		}

		private static int SkipGzipString(byte[] buffer, int lngIndex, int lngLength)
		{
			while ( lngIndex < lngLength )
			{
				if ( buffer[lngIndex++] == 0 )
				{
					return lngIndex;
				}
			}
			throw new ServiceException(102, "The GZIP header is invalid.");
		}

		private void setRecvNotify(bool blnStatus, long lngTimeout)
		{
			bool blnBlocking = this.GetUseBlocking();
			this.SetUseBlocking(false);
			((SocketControl)this).SetSingleLineMode(blnStatus);
			transport.SetFrameLength((int)lngTimeout);
			this.SetUseBlocking(blnBlocking);
		}

		protected internal virtual void resetHTTPCore()
		{
			this.resetVariables();
		}

		internal void resetAuthenticationVariables()
		{
			mstrRealm = "";
			mstrQop = "";
			mstrAlgorithm = "md5";
			mstrNonce = "";
			mstrClientNonce = "";
			mlngNonceCount = 0;
			mstrOpaque = "";
		}

		private void resetVariables()
		{
			mlngServerPort = mlngDefaultPort;
			mstrUrlScheme = mstrDefaultScheme;
			mbytePostData = CryptoProviderBase.emptyBytes;
			mstrUrl = mstrUrlServer = mstrUrlPath = mstrContentType = mstrReturnedContentType = mstrAccept = mstrFrom = mstrIfModifiedSince = mstrReferer = mstrPragma = mstrOtherHeaders = mstrStatusLine = Host = FilePath = mstrHttpMethod = mstrLocation = mstrRange = mstrVerb = "";
			this.resetAuthenticationVariables();
			mblnAuthenticating = base.Progress == 4 || base.Progress == 5;
			mstrChallenge = mstrWWWChallenge = mstrProxyChallenge = "";
			mlngAuthAttempts = 0;
			proxy.SetPassword("");
			proxy.SetUserName("");
			proxy.AuthorizationHeader = "";
			mstrUser = mstrPassword = mstrAuthorization = CryptoProviderBase.emptyString;
			FolderFilter.ClearList(mcolCookies, 545, 590);
			FolderFilter.ClearList(mcolHeaders, 62, 81);
			this.resetDecompressor();
		}

		private void resetDecompressor()
		{
			mobjDecompressor = null;
			mlngDecompressMethod = -1;
			mobjTempBuf = null;
			mbytDecompressedRead = CryptoProviderBase.emptyBytes;
			mblnGzipHeaderRead = false;
		}

		public int getAction()
		{
			int lngRetVal = mactAction;
			return lngRetVal;
		}

		internal void resetRequestActions()
		{
			GetRecordFile();
			mlngContentLength = 0L;
			mlngTotalContent = 0L;
			mactContentTransfer = 0;
			mlngTransferMode = 0;
			if ( mbytesTransferredRequest != null )
			{
				mbytesTransferredRequest.Reset();
			}
		}
			
		internal void resetAction()
		{
			mactAction = 0;
		}

		public bool isIdle()
		{
			bool lngRetVal = mactAction == 0;
			return lngRetVal;
		}

		private bool handleRedirect()
		{
			bool lngRetVal;
			if ( StringChecks.GetLength(mstrLocation, 66, 33) == 0 ) 
			{
				return false;
			}
			switch ( mlngFollowRedirects ) 
			{
				case 1:
					lngRetVal = true;
					break;
				case 2:
					String[] arrScheme = new string[]{mstrUrlScheme};
					String[] arrServer = new string[]{mstrUrlServer};
					int[] arrPort = new int[]{mlngServerPort};
					String[] arrPath = new string[]{mstrUrlPath};
					String[] arrUser = new string[]{mstrUser};
					String[] arrPassword = new string[]{mstrPassword};
					ParseUrl(mstrLocation, arrScheme, arrServer, arrPath, arrUser, arrPassword, arrPort, true);
					lngRetVal = AttributeNameMatcher.EqualsIgnoreCase(mstrUrlScheme, arrScheme[0]);
					break;
				default:
					lngRetVal = false;
					break;
			}

			if ( lngRetVal ) 
			{
				bool[] arrFollow = new bool[]{true};
				this.onRedirect(mstrLocation, arrFollow);
				if ( arrFollow[0] ) 
				{
					this.SetLastError(null);
					this.SetUrlCore(mstrLocation, true);
				}
				return arrFollow[0];
			}
			return false;
		}

		private bool checkAuthenticate(bool[] dataArray)
		{
			bool blnProxyAuth;
			string strChallenge;
			int lngAuthScheme;
			NameValuePair3 objHeader;
			if ( !(StringChecks.GetLength(mstrWWWChallenge, 126, 29) == 0 && StringChecks.GetLength(mstrProxyChallenge, 598, 565) == 0) )
			{
				blnProxyAuth = StringChecks.GetLength(mstrWWWChallenge, 845, 814) == 0;
				strChallenge = blnProxyAuth ? EncodedSettingsSequence.TransformText(mstrProxyChallenge, 898, 1014) : EncodedSettingsSequence.TransformText(mstrWWWChallenge, 606, 554);
				lngAuthScheme = blnProxyAuth ? proxy.GetAuthType() : base.Progress;

				switch ( lngAuthScheme )
				{
					case 1: // Digest.
						if ( HmacHelper.StartsWithPrefix(strChallenge, "digest", 885, 888) && mlngAuthAttempts == 0 )
						{
							this.SetLastError(null);
						}
						break;
					case 4:
					case 5:
						if ( HmacHelper.StartsWithPrefix(strChallenge, "ntlm", 951, 954) || HmacHelper.StartsWithPrefix(strChallenge, "negotiate", 646, 651) )
						{
							if ( blnProxyAuth )
							{
								if ( !(StringChecks.GetLength(proxy.AuthorizationHeader, 613, 518) != 0 && StringChecks.GetLength(mstrChallenge, 45, 78) == 0) )
								{
									this.SetLastError(null);
								}
								objHeader = MailHeaderParser.FindHeader(mcolHeaders, "Proxy-Connection");
								dataArray[0] = objHeader != null && ArraySlicer.EqualsIgnoreCase(objHeader.GetValue(), "close");
							}
							else
							{
								if ( !(StringChecks.GetLength(mstrAuthorization, 376, 283) != 0 && mstrChallenge.Length == 0) )
								{
									this.SetLastError(null);
									dataArray[0] = false;
								}
							}
						}
						break;
				}
			}
			return lastError == null;
		}

		public void SetLocalPort(int lngActions)
		{
			try
			{
				this.performAction(lngActions);
			}
			finally
			{
				mlngAuthAttempts = 0;
			}
		}

		public void performAction(int lngActions)
		{
			String mg;
			bool[] arrCloseConnection;
			bool blnRetry, blnAuthRetry, blnWaitForClose;
			if ( lngActions == 0 )
			{
				((ExpectSession)this).RaiseInterrupt();
				return;
			}
			if ( mactAction != 0 )
			{
				throw new ServiceException(ERR_BUSY, "Busy performing other action.");
			}
			mactAction = lngActions;
			try
			{
				do
				{
					this.resetRequestActions();
					FolderFilter.ClearList(mcolHeaders, 135, 232);
					this.resetDecompressor();
					mstrStatusLine = "";
					mstrLocation = "";
					mstrReturnedContentType = "";
					mactResponseState = 0;
					mbytesReceivedHeaders.Reset();
					mbytesReceivedData.Reset();
					try
					{
						this.ComputeAuthorization();
						this.ComputeProxyAuthorization();
						if ( StringChecks.GetLength(mstrWWWChallenge, 749, 654) > 0 && StringChecks.GetLength(mstrAuthorization, 512, 611) == 0 )
						{
							mg = "Server requires authentication but valid authorization credentials could not be found.";
							this.SetLastError(new ServiceException(ERR_AUTHENTICATION_REQUIRED, mg));
						}
						else if ( StringChecks.GetLength(mstrProxyChallenge, 711, 676) > 0 && StringChecks.GetLength(proxy.AuthorizationHeader, 10, 105) == 0 )
						{
							mg = "Server requires proxy authentication but valid proxy authorization credentials could not be found.";
							this.SetLastError(new ServiceException(ERR_AUTHENTICATION_REQUIRED, mg));
						}
						else
						{
							switch ( mactAction )
							{
								case 1:						
									this.ExecuteRequest("GET", false);
									break;
								case 2:
									this.ExecuteRequest("POST", true);
									break;
								case 3:	
									this.ExecuteRequest("HEAD", false);
									break;
								case 4:
									this.resetHTTPCore();
									return;
								case 5:
									this.ExecuteRequest("PUT", true);
									break;
								case 6:
									this.ExecuteRequest("DELETE", false);
									break;
							} 
						}
					}
					catch (ServiceException e)
					{
						this.SetLastError(new ServiceException((Exception)e));
					}
					arrCloseConnection = new bool[]{ !mblnKeepAlive };
					blnRetry = false;
					blnAuthRetry = false;
					if ( lastError != null )
					{
						switch ( lastError.GetErrorCode() )
						{
							case 151:
							case 32000:
								if ( this.handleRedirect() )
								{
									mlngAuthAttempts = 0;
									blnRetry = true;
								}
								else if ( this.checkAuthenticate(arrCloseConnection) )
								{
									mlngAuthAttempts = mlngAuthAttempts + 1;
									blnRetry = true;
									blnAuthRetry = true;
								}
								break;
							case 201:
								arrCloseConnection[0] = true;
								break;
						}
					}
					if ( !mblnKeepAlive && !arrCloseConnection[0] )
					{
						blnWaitForClose = !blnAuthRetry;
					}
					else
					{
						blnWaitForClose = false;
					}
					if ( arrCloseConnection[0] )
					{
						this.ChangeState(false, false);
						blnWaitForClose = true;
					}
					if ( blnWaitForClose )
					{
						while ( this.IsConnected() || (firewall != null && firewall.IsBusy()) )
						{
							((ExpectSession)this).WaitRemaining();
						}
					}
				} while ( blnRetry );
			}
			finally
			{
				mactAction = 0;
				((SocketControl)this).GetAbsoluteTimeout();
				mstrLocation = CryptoProviderBase.emptyString;
				mstrWWWChallenge = CryptoProviderBase.emptyString;
				mstrProxyChallenge = CryptoProviderBase.emptyString;
				this.resetDecompressor();
				WaitRemaining();
			}
			((CryptoProviderBase)this).ThrowPendingErrors();
		}

		public string GetUrl()
		{
			string strResult = mstrUrl;
			return strResult;
		}

		public void SetUrl(string stUrl)
		{
			this.SetUrlCore(stUrl, false);
		}

		private void SetUrlCore(string stUrl, bool blnRedirect)
		{
			int[] arrPort = new int[1];
			string[] arrScheme = new string[]{""};
			string[] arrServer = new string[]{""};
			string[] arrPath = new string[]{""};
			string[] arrUser = new string[]{""};
			string[] arrPassword = new string[]{""};
			string strOldServer = mstrUrlServer;
			int lngOldPort = mlngServerPort;
			string mg, strUpperUrl;
			if ( StringChecks.GetLength(stUrl, 845, 814) == 0 )
			{
				mstrUrl = "";
				mstrUrlScheme = mstrDefaultScheme;
				mstrUrlServer = "";
				mlngServerPort = mlngDefaultPort;
				mstrUrlPath = "";
				mstrUser = "";
				mstrPassword = "";
				return;
			}
			if ( blnRedirect )
			{
				if ( AttributeNameMatcher.EqualsIgnoreCase(stUrl, mstrUrl) )
				{
					this.ChangeState(false, false);
					mg = "Attempting to redirect to identical URL.  Aborting connection.";
					throw new ServiceException(ERR_HTTP_PROTOCOL_ERROR, mg);
				}
				arrScheme[0] = mstrUrlScheme;
				arrServer[0] = mstrUrlServer;
				arrPort[0] = mlngServerPort;
				arrPath[0] = mstrUrlPath;
			}
			else
			{
				strUpperUrl = PrefixedEntry.ToUpperKey(stUrl, 345, 381);
				if ( HmacHelper.StartsWithPrefix(strUpperUrl, "HTTP:", 667, 662) )
				{
					mlngDefaultPort = 80;
				}
				else if ( HmacHelper.StartsWithPrefix(strUpperUrl, "HTTPS:", 713, 708) )
				{
					mlngDefaultPort = 443;
				}
				arrPort[0] = mlngDefaultPort;
				arrScheme[0] = mstrDefaultScheme;
			}
			mstrUrl = stUrl;
			ParseUrl(stUrl, arrScheme, arrServer, arrPath, arrUser, arrPassword, arrPort, blnRedirect);
			mstrUrlPath = arrPath[0];
			if ( !(AttributeNameMatcher.EqualsIgnoreCase(mstrUrlScheme, arrScheme[0]) && AttributeNameMatcher.EqualsIgnoreCase(mstrUrlServer, arrServer[0]) && mlngServerPort == arrPort[0]) )
			{
				this.ChangeState(false, false);
			}
			if ( StringChecks.GetLength(arrScheme[0], 501, 406) > 0 )
			{
				mstrUrlScheme = arrScheme[0];
			}
			if ( StringChecks.GetLength(arrServer[0], 703, 732) > 0 )
			{
				mstrUrlServer = arrServer[0];
			}
			if ( arrPort[0] != 0 )
			{
				mlngServerPort = arrPort[0];
			}
			this.resetAuthenticationVariables();
			mstrUrlScheme = arrScheme[0];
			mstrUrlServer = arrServer[0];
			mlngServerPort = arrPort[0];
			if ( !((!blnRedirect || mlngFollowRedirects == 1) && StringChecks.GetLength(arrUser[0], 612, 519) <= 0 && !(StringChecks.GetLength(arrPassword[0], 87, 52) > 0)) )
			{
				mstrUser = arrUser[0];
				mstrPassword = arrPassword[0];
			}
			if ( !blnRedirect )
			{
				if ( !(mlngServerPort == lngOldPort && AttributeNameMatcher.EqualsIgnoreCase(mstrUrlServer, strOldServer)) )
				{
					this.RemoveExpiredCookies();
				}
			}
			this.ComputeAuthorization();
			mlngAuthAttempts = 0;
		}

		private void ParseUrl(string stUrl, string[] arrScheme, string[] arrServer, string[] arrPath, string[] arrUser, string[] arrPassword, int[] arrPort, bool blnRedirect)
		{
			string strQuery = "";
			string strBracketHost = null;
			int lngIndex = IndexFinder.IndexOf(stUrl, "[", 415, 462);
			int lngBracketEnd;
			string strScheme;
			int lngPathEnd;
			bool blnEncode;
			if ( lngIndex > -1 )
			{
				lngBracketEnd = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(stUrl, "]", lngIndex, 819, 851);
				strBracketHost = AttributeNameMatcher.Substring(stUrl, lngIndex, lngBracketEnd + 1);
				stUrl = CryptoParameters.ConcatStrings(AttributeNameMatcher.Substring(stUrl, 0, lngIndex), AttributeNameMatcher.SubstringFrom(stUrl, lngBracketEnd + 1), 914, 909);
			}
			lngIndex = IndexFinder.IndexOf(stUrl, "?", 356, 309);
			if ( lngIndex > -1 )
			{
				strQuery = AttributeNameMatcher.SubstringFrom(stUrl, lngIndex + 1);
				stUrl = AttributeNameMatcher.Substring(stUrl, 0, lngIndex);
			}
			lngIndex = IndexFinder.IndexOf(stUrl, "://", 152, 201);
			if ( lngIndex > -1 )
			{
				strScheme = arrScheme[0] = AttributeNameMatcher.Substring(stUrl, 0, lngIndex);
				if ( AttributeNameMatcher.EqualsIgnoreCase(strScheme, "http") )
				{
					arrPort[0] = 80;
				}
				else if ( AttributeNameMatcher.EqualsIgnoreCase(strScheme, "https") )
				{
					arrPort[0] = 443;
				}
				stUrl = AttributeNameMatcher.SubstringFrom(stUrl, lngIndex + 3);
			}
			if ( lngIndex < 0 && blnRedirect )
			{
				if ( Asn1Object.GetCharAt(stUrl, 0, 1018, 1014) == '/' )
				{
					arrPath[0] = stUrl;
				}
				else
				{
					if ( Asn1Object.GetCharAt(stUrl, 0, 956, 944) == '.' && Asn1Object.GetCharAt(stUrl, 1, 369, 381) == '/' )
					{
						stUrl = AttributeNameMatcher.SubstringFrom(stUrl, 2);
					}
					lngPathEnd = StringChecks.GetLength(arrPath[0], 218, 185);
					while ( lngPathEnd > 0 && Asn1Object.GetCharAt(arrPath[0], lngPathEnd - 1, 445, 433) != '/' )
					{
						lngPathEnd--;
					}
					if ( lngPathEnd == 0 )
					{
						arrPath[0] = CryptoParameters.ConcatStrings("/", stUrl, 855, 840);
					}
					else
					{
						arrPath[0] = CryptoParameters.ConcatStrings(ImportElement.SubstringOf(arrPath[0], 0, lngPathEnd, 537, 602), stUrl, 96, 127);
					}
				}
			}
			else
			{
				lngIndex = IndexFinder.IndexOf(stUrl, "/", 747, 698);
				if ( lngIndex > -1 )
				{
					arrPath[0] = AttributeNameMatcher.SubstringFrom(stUrl, lngIndex);
					stUrl = AttributeNameMatcher.Substring(stUrl, 0, lngIndex);
				}
				lngIndex = IndexFinder.IndexOf(stUrl, ":", 972, 925);
				if ( lngIndex > -1 )
				{
					if ( MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(stUrl, "@", lngIndex, 32, 64) > -1 )
					{
						lngIndex = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(stUrl, ":", lngIndex + 1, 572, 604);
					}
				}
				if ( lngIndex > -1 )
				{
					arrPort[0] = ODataQueryWriter.ParseInt(AttributeNameMatcher.SubstringFrom(stUrl, lngIndex + 1), 110, 52);
					stUrl = AttributeNameMatcher.Substring(stUrl, 0, lngIndex);
				}
				arrServer[0] = stUrl;
				lngIndex = IndexFinder.IndexOf(stUrl, "@", 851, 770);
				if ( lngIndex > -1 )
				{
					arrServer[0] = AttributeNameMatcher.SubstringFrom(stUrl, lngIndex + 1);
					stUrl = AttributeNameMatcher.Substring(stUrl, 0, lngIndex);
					lngIndex = IndexFinder.IndexOf(stUrl, ":", 438, 487);
					if ( lngIndex > -1 )
					{
						arrPassword[0] = AttributeNameMatcher.SubstringFrom(stUrl, lngIndex + 1);
						stUrl = AttributeNameMatcher.Substring(stUrl, 0, lngIndex);
					}
					arrUser[0] = stUrl;
				}
			}
			if ( strBracketHost != null )
			{
				arrServer[0] = strBracketHost;
			}
			blnEncode = blnRedirect ? mblnEncodeRedirectLocation : mblnEncodeUrl;
			if ( StringChecks.GetLength(arrPath[0], 438, 469) == 0 )
			{
				arrPath[0] = "/";
			}
			if ( blnEncode )
			{
				if ( StringChecks.GetLength(arrPath[0], 480, 387) > 0 )
				{
					arrPath[0] = this.EncodeUrlPath(arrPath[0], false);
				}
				if ( strQuery.Length > 0 && mblnEncodeQueryString )
				{
					strQuery = this.EncodeUrlPath(strQuery, true);
				}
			}
			if ( strQuery.Length > 0 )
			{
				arrPath[0] = arrPath[0] + "?" + strQuery;
			}
		}

		protected internal string EncodeUrlPath(string stValue, bool blnQuery)
		{
			mobjUrlEncoder.SetSpecialChar('/', !blnQuery);
			mobjUrlEncoder.SetSpecialChar('=', blnQuery);
			mobjUrlEncoder.SetHmacKeyBytes(ArraySlicer.ToBytes(stValue));
			mobjUrlEncoder.EncodeInput();
			string strResult = ArraySlicer.ToText(mobjUrlEncoder.GetOutputBytes());
			return strResult;
		}

		public string GetUrlScheme()
		{
			string strResult = mstrUrlScheme;
			return strResult;
		}

		public void SetUrlScheme(string stScheme)
		{
			mstrUrlScheme = ArraySlicer.NotNull(stScheme);
		}

		public string GetUrlServer()
		{
			string strResult = mstrUrlServer;
			return strResult;
		}

		public void SetUrlServer(string stServer)
		{
			string strOldServer = mstrUrlServer;
			mstrUrlServer = stServer != null ? stServer : CryptoProviderBase.emptyString;
			if ( !AttributeNameMatcher.EqualsIgnoreCase(strOldServer, mstrUrlServer) )
			{
				this.RemoveExpiredCookies();
			}
		}

		public int GetUrlPort()
		{
			int lngResult = mlngServerPort;
			return lngResult;
		}

		public void SetUrlPort(int lngPort)
		{
			if ( mlngServerPort != lngPort )
			{
				mlngServerPort = lngPort;
				this.RemoveExpiredCookies();
			}
		}

		public string GetUrlPath()
		{
			string strResult = mstrUrlPath;
			return strResult;
		}

		public void SendFile(string stPath)
		{
			mstrUrlPath = ArraySlicer.NotNull(stPath);
		}

		public ProxySettings GetProxy()
		{
			ProxySettings objResult = proxy;
			return objResult;
		}

		public void SetProxy(ProxySettings objProxy)
		{
			proxy = objProxy;
		}

		public byte[] GetPostData()
		{
			byte[] bytResult = mbytePostData;
			return bytResult;
		}

		public void SetPostData(byte[] bytPostData)
		{
			mbytePostData = ArraySlicer.CopyArray(bytPostData);
		}

		public void SetPostDataRange(byte[] bytPostData, int lngOffset, int lngLength)
		{
			mbytePostData = ArraySlicer.CopyRange(bytPostData, lngOffset, lngLength);
		}

		public string GetContentType()
		{
			string strResult = mstrContentType;
			return strResult;
		}

		public void SetContentType(string stContentType)
		{
			mstrContentType = stContentType != null ? stContentType : CryptoProviderBase.emptyString;
		}

		public string GetReturnedContentType()
		{
			string strResult = mstrReturnedContentType;
			return strResult;
		}

		public bool GetTransferredRequestEnabled()
		{
			bool blnResult = mbytesTransferredRequest != null;
			return blnResult;
		}

		public void SetTransferredRequestEnabled(bool blnEnabled)
		{
			if ( blnEnabled )
			{
				mbytesTransferredRequest = new ByteBuffer();
			}
			else
			{
				mbytesTransferredRequest = null;
			}
		}

		public string GetTransferredRequest()
		{
			string strResult;
			if ( mbytesTransferredRequest == null )
			{
				strResult = "";
			}
			else
			{
				strResult = ArraySlicer.ToText(mbytesTransferredRequest.ToArray());
			}
			return strResult;
		}

		public bool GetAllowHttpCompression()
		{
			bool blnResult = mblnAllowCompression;
			return blnResult;
		}

		public void SetAllowHttpCompression(bool blnAllow)
		{
			mblnAllowCompression = blnAllow;
		}

		public bool GetUseChunkedEncoding()
		{
			bool blnResult = mblnChunked;
			return blnResult;
		}

		public void SetSocketOptionA(bool blnChunked)
		{
			mblnChunked = blnChunked;
		}

		public string GetAuthorization()
		{
			this.ComputeAuthorization();
			string strResult = mstrAuthorization;
			return strResult;
		}

		internal void SetClientNonce(string stNonce)
		{
			mstrClientNonce = CryptoParameters.ConcatStrings("*", stNonce, 870, 889);
		}

		private void ComputeProxyAuthorization()
		{
			switch ( proxy.GetAuthType() )
			{
				case 0:
					proxy.AuthorizationHeader = CryptoProviderBase.emptyString;
					if ( !(StringChecks.GetLength(proxy.GetPassword(), 861, 830) == 0 && StringChecks.GetLength(proxy.GetUserName(), 440, 475) == 0) )
					{
						proxy.AuthorizationHeader = CryptoParameters.ConcatStrings("Basic ", ArraySlicer.EncodeString(1, RandomSource.JoinParts(proxy.GetPassword(), CryptoProviderBase.colonSeparator, proxy.GetUserName(), 65, 52)), 236, 243);
					}
					break;
				case 1:
					proxy.AuthorizationHeader = CryptoProviderBase.emptyString;
					if ( !(StringChecks.GetLength(proxy.GetPassword(), 901, 998) == 0 && StringChecks.GetLength(proxy.GetUserName(), 373, 278) == 0 || !(StringChecks.GetLength(mstrNonce, 588, 559) > 0)) )
					{
						proxy.AuthorizationHeader = this.BuildDigestAuthorization(proxy.GetPassword(), proxy.GetUserName(), mstrProxyChallenge);
					}
					break;
				case 4:
					proxy.AuthorizationHeader = CryptoProviderBase.emptyString;
					if ( StringChecks.GetLength(mstrProxyChallenge, 446, 477) != 0 )
					{
						proxy.AuthorizationHeader = mstrChallengeScheme + " " + ComputeNtlmToken(mstrChallengeScheme, proxy.GetPassword(), proxy.GetUserName(), mstrUrlServer, mstrChallenge);
					}
					break;
			}
		}

		private void ComputeAuthorization()
		{
			string strTarget;
			switch ( base.Progress )
			{
				case 0:
					mstrAuthorization = CryptoProviderBase.emptyString;
					if ( !(StringChecks.GetLength(mstrUser, 1010, 913) == 0 && StringChecks.GetLength(mstrPassword, 757, 662) == 0) )
					{
						mstrAuthorization = CryptoParameters.ConcatStrings("Basic ", ArraySlicer.EncodeString(1, RandomSource.JoinParts(mstrUser, CryptoProviderBase.colonSeparator, mstrPassword, 191, 202)), 79, 80);
					}
					break;
				case 1:
					mstrAuthorization = CryptoProviderBase.emptyString;
					if ( !(StringChecks.GetLength(mstrUser, 994, 897) == 0 && StringChecks.GetLength(mstrPassword, 594, 561) == 0 || StringChecks.GetLength(mstrWWWChallenge, 494, 397) <= 0 || !(StringChecks.GetLength(mstrNonce, 619, 520) > 0)) )
					{
						mstrAuthorization = this.BuildDigestAuthorization(mstrUser, mstrPassword, mstrWWWChallenge);
					}
					break;
				case 4:
					mstrAuthorization = CryptoProviderBase.emptyString;
					if ( !(mblnAuthenticateAfterHeader && !(StringChecks.GetLength(mstrWWWChallenge, 112, 19) > 0)) )
					{
						mstrAuthorization = RandomSource.JoinParts(mstrChallengeScheme, " ", ComputeNtlmToken(mstrChallengeScheme, mstrUser, mstrPassword, mstrUrlServer, mstrChallenge), 6, 115);
					}
					break;
				case 5:
					mstrAuthorization = CryptoProviderBase.emptyString;
					if ( !(mblnAuthenticateAfterHeader && !(StringChecks.GetLength(mstrWWWChallenge, 941, 974) > 0)) )
					{
						strTarget = ((SocketControl)this).RaiseInterrupt();
						if ( strTarget == null || strTarget.Length == 0 )
						{
							strTarget = "HTTP/" + mstrUrlServer;
						}
						mstrAuthorization = "Negotiate " + ComputeNtlmToken("Negotiate", mstrUser, mstrPassword, strTarget, mstrChallenge);
					}
					break;
			}
		}

		private string BuildDigestAuthorization(string stUser, string stPassword, string stChallenge)
		{
			OutputBuffer objDataBuffer;
			byte[] bytNonceCount;
			string strClientNonce;
			if ( StringChecks.GetLength(stChallenge, CryptoProviderBase.ErrorBadPadding, 332) == 0 )
			{
				return CryptoProviderBase.emptyString;
			}
			objDataBuffer = new OutputBuffer(RandomSource.JoinParts("Digest username=\"", stUser, "\"", 681, 732));
			objDataBuffer.Append(RandomSource.JoinParts(", realm=\"", mstrRealm, "\"", 174, 219));
			if ( StringChecks.GetLength(mstrQop, 937, 970) > 0 )
			{
				objDataBuffer.Append(RandomSource.JoinParts(", qop=\"", mstrQop, "\"", 98, 23));
			}
			objDataBuffer.Append(RandomSource.JoinParts(", algorithm=\"", mstrAlgorithm, "\"", 396, 505));
			objDataBuffer.Append(RandomSource.JoinParts(", uri=\"", this.GetUrlPath(), "\"", 635, 526));
			objDataBuffer.Append(RandomSource.JoinParts(", nonce=\"", mstrNonce, "\"", 141, 248));
			bytNonceCount = ArraySlicer.Transform(8, ArraySlicer.IntToBytes(mlngNonceCount = mlngNonceCount + 1, 4));
			objDataBuffer.Append(CryptoParameters.ConcatStrings(", nc=", ArraySlicer.ToText(bytNonceCount), 390, 409));
			strClientNonce = mstrClientNonce;
			if ( HmacHelper.StartsWithPrefix(strClientNonce, "*", 876, 865) )
			{
				strClientNonce = AttributeNameMatcher.SubstringFrom(strClientNonce, 1);
			}
			objDataBuffer.Append(RandomSource.JoinParts(", cnonce=\"", strClientNonce, "\"", 173, 216));
			objDataBuffer.Append(", response=\"" + this.ComputeDigestResponse(stUser, stPassword, strClientNonce) + "\"");
			if ( mstrOpaque.Length > 0 )
			{
				objDataBuffer.Append(", opaque=\"" + mstrOpaque + "\"");
			}
			return objDataBuffer.GetText();
		}

		private string ComputeDigestResponse(string stUser, string stPassword, string stClientNonce)
		{
			int lngHashType = -1;
			string strHA1 = CryptoProviderBase.emptyString;
			string strHA2, strResponse, strNonceCount;
			string[] arrParts;
			if ( HmacHelper.StartsWithPrefix(mstrAlgorithm, "MD5", 672, 685) )
			{
				lngHashType = 6;
				arrParts = new string[5];
				arrParts[0] = stUser;
				arrParts[1] = CryptoProviderBase.colonSeparator;
				arrParts[2] = mstrRealm;
				arrParts[3] = CryptoProviderBase.colonSeparator;
				arrParts[4] = stPassword;
				strHA1 = MetadataSection.ConcatStrings(arrParts, 958, 979);
				if ( StringChecks.AreEqual(mstrAlgorithm, "MD5-sess", 138, 233) )
				{
					arrParts = new string[5];
					arrParts[0] = HashToHex(lngHashType, strHA1);
					arrParts[1] = CryptoProviderBase.colonSeparator;
					arrParts[2] = mstrNonce;
					arrParts[3] = CryptoProviderBase.colonSeparator;
					arrParts[4] = stClientNonce;
					strHA1 = MetadataSection.ConcatStrings(arrParts, 44, 65);
				}
			}
			strHA2 = RandomSource.JoinParts(mstrVerb, CryptoProviderBase.colonSeparator, this.GetUrlPath(), 519, 626);
			if ( AttributeNameMatcher.EqualsIgnoreCase(mstrQop, "auth-int") )
			{
				strHA2 = RandomSource.JoinParts(strHA2, CryptoProviderBase.colonSeparator, HashToHex(lngHashType, ArraySlicer.ToText(this.GetPostData())), 735, 682);
			}
			strResponse = CryptoParameters.ConcatStrings(mstrNonce, CryptoProviderBase.colonSeparator, 953, 934);
			if ( StringChecks.GetLength(mstrQop, 720, 691) > 0 )
			{
				strNonceCount = ArraySlicer.ToText(ArraySlicer.Transform(8, ArraySlicer.IntToBytes(mlngNonceCount, 4)));
				arrParts = new string[7];
				arrParts[0] = strResponse;
				arrParts[1] = strNonceCount;
				arrParts[2] = CryptoProviderBase.colonSeparator;
				arrParts[3] = stClientNonce;
				arrParts[4] = CryptoProviderBase.colonSeparator;
				arrParts[5] = mstrQop;
				arrParts[6] = CryptoProviderBase.colonSeparator;
				strResponse = string.Concat(arrParts);
			}
			strResponse += HashToHex(lngHashType, strHA2);
			strResponse = HashPair(lngHashType, HashToHex(lngHashType, strHA1), strResponse);
			return strResponse;
		}

		private static string HashToHex(int lngHashType, string stValue)
		{
			byte[] bytValue = ArraySlicer.ToBytes(stValue);
			bytValue = ArraySlicer.Transform(lngHashType, bytValue);
			bytValue = ArraySlicer.Transform(8, bytValue);
			string strResult = ArraySlicer.ToText(bytValue);
			return strResult;
		}

		private static string HashPair(int lngHashType, string stFirst, string stSecond)
		{
			string strResult = HashToHex(lngHashType, RandomSource.JoinParts(stFirst, CryptoProviderBase.colonSeparator, stSecond, 492, 409));
			return strResult;
		}

		public string GetUser()
		{
			string strResult = mstrUser;
			return strResult;
		}

		public void SetUser(string stUser)
		{
			mstrUser = ArraySlicer.NotNull(stUser);
		}

		public string GetPassword()
		{
			string strResult = mstrPassword;
			return strResult;
		}

		public void SetPassword(string stPassword)
		{
			mstrPassword = ArraySlicer.NotNull(stPassword);
		}

		public void SetAuthorization(string stAuthorization)
		{
			mstrAuthorization = ArraySlicer.NotNull(stAuthorization);
			base.Progress = 2;
		}

		public int GetAuthScheme()
		{
			int lngResult = base.Progress;
			return lngResult;
		}

		public void SetInBufferSize(int lngAuthScheme)
		{
			if ( base.Progress != lngAuthScheme )
			{
				base.Progress = lngAuthScheme;
				mstrUser = mstrPassword = mstrAuthorization = "";
			}
			mblnAuthenticating = base.Progress == 4 || base.Progress == 5;
		}

		public string GetAccept()
		{
			string strResult = mstrAccept;
			return strResult;
		}

		public void SetAccept(string stAccept)
		{
			mstrAccept = stAccept != null ? stAccept : CryptoProviderBase.emptyString;
		}

		public string GetFrom()
		{
			string strResult = mstrFrom;
			return strResult;
		}

		public void SetFrom(string stFrom)
		{
			mstrFrom = stFrom != null ? stFrom : CryptoProviderBase.emptyString;
		}

		public string GetUserAgent()
		{
			string strResult = mstrUserAgent;
			return strResult;
		}

		public void SetUserAgent(string stUserAgent)
		{
			mstrUserAgent = stUserAgent != null ? stUserAgent : CryptoProviderBase.emptyString;
		}

		public string GetIfModifiedSince()
		{
			string strResult = mstrIfModifiedSince;
			return strResult;
		}

		public void SetIfModifiedSince(string stIfModifiedSince)
		{
			mstrIfModifiedSince = stIfModifiedSince != null ? stIfModifiedSince : CryptoProviderBase.emptyString;
		}

		public string GetReferer()
		{
			string strResult = mstrReferer;
			return strResult;
		}

		public void SetReferer(string stReferer)
		{
			mstrReferer = stReferer != null ? stReferer : CryptoProviderBase.emptyString;
		}

		public string GetPragma()
		{
			string strResult = mstrPragma;
			return strResult;
		}

		public void SetPragma(string stPragma)
		{
			mstrPragma = stPragma != null ? stPragma : CryptoProviderBase.emptyString;
		}

		public string GetOtherHeaders()
		{
			string strResult = mstrOtherHeaders;
			return strResult;
		}

		public void SetOtherHeaders(string stHeaders)
		{
			mstrOtherHeaders = SocketClient.ExtractHeaders(stHeaders);
		}

		public string GetStatusLine()
		{
			string strResult = mstrStatusLine;
			return strResult;
		}

		public bool GetUsePlatformClient()
		{
			bool blnResult = mblnUsePlatformClient;
			return blnResult;
		}

		public void SetUsePlatformClient(bool blnUsePlatformClient)
		{
			mblnUsePlatformClient = blnUsePlatformClient;
		}

		public string GetHttpVersion()
		{
			string strResult = mstrHttpVersion;
			return strResult;
		}

		public void SetHttpVersion(string stHttpVersion)
		{
			mstrHttpVersion = stHttpVersion != null ? stHttpVersion : CryptoProviderBase.emptyString;
		}

		public int GetFollowRedirects()
		{
			int lngResult = mlngFollowRedirects;
			return lngResult;
		}

		public void SetFollowRedirects(int lngFollowRedirects)
		{
			mlngFollowRedirects = lngFollowRedirects;
		}

		public long GetTransferredDataLimit()
		{
			long lngResult = mlngMaxTransferredData;
			return lngResult;
		}

		public void SetTransferredDataLimit(long lngLimit)
		{
			mlngMaxTransferredData = lngLimit >= 0L ? lngLimit : 0L;
		}

		public StringList GetCookies()
		{
			StringList colResult = mcolCookies;
			return colResult;
		}

		public int GetCookieCount()
		{
			int lngResult = mcolCookies.GetCount();
			return lngResult;
		}

		public Cookie GetCookie(int lngIndex)
		{
			this.EnsureCookie(lngIndex);
			Cookie objCookie = (Cookie)mcolCookies.ItemAt(lngIndex);
			return objCookie;
		}

		internal void EnsureCookie(int lngIndex)
		{
			if ( !(lngIndex >= 0 && lngIndex < mcolCookies.GetCount()) )
			{
				throw new ServiceException(ERR_HTTP_INVALID_RESPONSE, "Invalid cookie index.");
			}
			if ( mcolCookies.ItemAt(lngIndex) == null )
			{
				mcolCookies.SetItem((object)new Cookie(), lngIndex);
			}
		}

		public void AddCookieObject(Cookie objCookie)
		{
			Asn1Object.AddOrIndexOf(mcolCookies, objCookie, 869, 873);
		}

		public void RemoveCookie(int lngIndex)
		{
			mcolCookies.RemoveItem(lngIndex);
		}

		public StringList GetHeaders()
		{
			StringList colResult = mcolHeaders;
			return colResult;
		}

		public int GetHeaderCount()
		{
			int lngResult = mcolHeaders.GetCount();
			return lngResult;
		}

		public string GetHttpMethod()
		{
			string strResult = mstrHttpMethod;
			return strResult;
		}

		public void SetSendBuffer(string stHttpMethod)
		{
			mstrHttpMethod = ArraySlicer.NotNull(stHttpMethod);
		}

		public byte[] GetTransferredData()
		{
			byte[] bytResult = mbytesReceivedData.ToArray();
			return bytResult;
		}

		public void SetTransferredData(byte[] bytData)
		{
			mbytesReceivedData.Assign(bytData);
		}

		public string GetReceivedHeaders()
		{
			string strResult = mbytesReceivedHeaders.ToText();
			return strResult;
		}

		protected internal void ClearTransferredData()
		{
			mbytesReceivedData.Reset();
		}

		protected internal override string ConfigureFromQuery(KeyValueSetting objSetting)
		{
			if ( objSetting.MatchesKey("UsePlatformHTTPClient") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues("", (object)this.GetUsePlatformClient(), 880, 872);
				}
				this.SetUsePlatformClient(objSetting.ParseBool());
			}
			else if ( objSetting.MatchesKey("HttpVersion") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return this.GetHttpVersion();
				}
				this.SetHttpVersion(objSetting.GetRawValue());
			}
			else if ( objSetting.MatchesKey("UseChunkedEncoding") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues("", (object)this.GetUseChunkedEncoding(), 408, 384);
				}
				this.SetSocketOptionA(objSetting.ParseBool());
			}
			else if ( objSetting.MatchesKey("IgnoreInvalidChunkHeaders") )
			{
			}
			else if ( objSetting.MatchesKey("AllowHTTPCompression") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues("", (object)this.GetAllowHttpCompression(), 550, 574);
				}
				this.SetAllowHttpCompression(objSetting.ParseBool());
			}
			else if ( objSetting.MatchesKey("UserAgent") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return this.GetUserAgent();
				}
				this.SetUserAgent(objSetting.GetRawValue());
			}
			else if ( objSetting.MatchesKey("Authorization") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return this.GetAuthorization();
				}
				this.SetAuthorization(objSetting.GetRawValue());
			}
			else if ( objSetting.MatchesKey("TransferredDataLimit") || objSetting.MatchesKey("MaxTransferredData") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)mlngMaxTransferredData, 362, 370);
				}
				mlngMaxTransferredData = objSetting.ParseLong();
			}
			else if ( objSetting.MatchesKey("TransferredData") && objSetting.IsKeyOnly() )
			{
				return ArraySlicer.ToText(this.GetTransferredData());
			}
			else if ( objSetting.MatchesKey("TransferredRequest") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return CryptoParameters.ConcatStrings("", this.GetTransferredRequest(), 556, 563);
				}
				this.SetTransferredRequestEnabled(ArraySlicer.EqualsIgnoreCase(objSetting.GetValue(), "On"));
			}
			else if ( objSetting.MatchesKey("SentHeaders") && objSetting.IsKeyOnly() )
			{
				return ArraySlicer.ToText(sentHeaders);
			}
			else if ( objSetting.MatchesKey("ReturnedContentType") && objSetting.IsKeyOnly() )
			{
				return this.GetReturnedContentType();
			}
			else if ( objSetting.MatchesKey("KeepAlive") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)this.GetKeepAlive(), 893, 869);
				}
				this.SetKeepAlive(objSetting.ParseBool());
			}
			else if ( objSetting.MatchesKey("ProxyAuthScheme") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)proxy.GetAuthType(), 61, 37);
				}
				proxy.SetAuthType(objSetting.ParseInt());
			}
			else if ( objSetting.MatchesKey("ProxyAuthorization") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return proxy.GetAuthorizationHeader();
				}
				proxy.SetAuthorizationHeader(objSetting.GetRawValue());
			}
			else if ( objSetting.MatchesKey("ProxyPassword") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return proxy.GetUserName();
				}
				proxy.SetUserName(objSetting.GetRawValue());
			}
			else if ( objSetting.MatchesKey("ProxyUser") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return proxy.GetPassword();
				}
				proxy.SetPassword(objSetting.GetRawValue());
			}
			else if ( objSetting.MatchesKey("ProxyServer") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return proxy.GetServer();
				}
				proxy.SetServer(objSetting.GetRawValue());
			}
			else if ( objSetting.MatchesKey("ProxyPort") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)proxy.GetPort(), 1002, 1010);
				}
				proxy.SetPort(objSetting.ParseInt());
			}
			else if ( objSetting.MatchesKey("ProxySSL") && hasEventSink )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)proxy.GetTimeout(), 640, 664);
				}
				proxy.SetTimeout(objSetting.ParseInt());
			}
			else if ( objSetting.MatchesKey("IfModifiedSince") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return this.GetIfModifiedSince();
				}
				this.SetIfModifiedSince(objSetting.GetValue());
			}
			else if ( objSetting.MatchesKey("LocalFile") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return AttachCurrentThread();
				}
				base.SetFilePath(objSetting.GetValue());
			}
			else if ( objSetting.MatchesKey("MaxHTTPCookies") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)mlngMaxHTTPCookies, 231, 255);
				}
				mlngMaxHTTPCookies = objSetting.ParseInt();
			}
			else if ( objSetting.MatchesKey("MaxHeaders") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)mlngMaxHeaders, 326, 350);
				}
				mlngMaxHeaders = objSetting.ParseInt();
			}
			else if ( objSetting.MatchesKey("AcceptEncoding") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return CryptoParameters.ConcatStrings(CryptoProviderBase.emptyString, mstrAcceptEncoding, 431, 432);
				}
				mstrAcceptEncoding = objSetting.GetRawValue();
			}
			else if ( objSetting.MatchesKey("EncodeURL") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)mblnEncodeUrl, 563, 555);
				}
				mblnEncodeUrl = objSetting.ParseBool();
			}
			else if ( objSetting.MatchesKey("EncodeQueryString") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)mblnEncodeQueryString, 376, 352);
				}
				mblnEncodeQueryString = objSetting.ParseBool();
			}
			else if ( objSetting.MatchesKey("EncodeRedirectLocation") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)mblnEncodeRedirectLocation, 188, 164);
				}
				mblnEncodeRedirectLocation = objSetting.ParseBool();
			}
			else if ( objSetting.MatchesKey("GetOn302Redirect") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)mblnGetOn302Redirect, 686, 694);
				}
				mblnGetOn302Redirect = objSetting.ParseBool();
			}
			else if ( objSetting.MatchesKey("AbsoluteURI") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)mblnAbsoluteUri, 527, 535);
				}
				mblnAbsoluteUri = objSetting.ParseBool();
			}
			else if ( objSetting.MatchesKey("AuthenticateAfterHeader") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)mblnAuthenticateAfterHeader, 990, 966);
				}
				mblnAuthenticateAfterHeader = objSetting.ParseBool();
			}
			else if ( objSetting.MatchesKey("PostDataAfterNTLM") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)mblnPostDataAfterNtlm, 863, 839);
				}
				mblnPostDataAfterNtlm = objSetting.ParseBool();
			}
			else if ( objSetting.MatchesKey("DontClearCookiesOnUrlChange") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return string.Concat((object)CryptoProviderBase.emptyString, (object)mblnDontClearCookies);
				}
				mblnDontClearCookies = objSetting.ParseBool();
			}
			else if ( objSetting.MatchesKey("FollowRedirects") )
			{
				if ( objSetting.IsKeyOnly() )
				{
					return string.Concat((object)CryptoProviderBase.emptyString, (object)this.GetFollowRedirects());
				}
				this.SetFollowRedirects(objSetting.ParseInt());
			}
			else
			{
				return base.ConfigureFromQuery(objSetting);
			}
			return CryptoProviderBase.emptyString;
		}

		public override void FireError(int lngCode, String sDescription)
		{
			if ( mobjHTTPEvents != null ) 
			{
				mobjHTTPEvents.WriteTag(lngCode, sDescription);
			}
		}

		public override void FireMessage(String stHost, int lngPort, String stDescription, String stExtra)
		{
			if ( mobjHTTPEvents != null ) 
			{
				mobjHTTPEvents.WriteAttribute(stHost, lngPort, stDescription);
			}
		}

		public override void FireClosed(int lngCode, String sDescription)
		{
			if ( mobjHTTPEvents != null ) 
			{
				mobjHTTPEvents.WriteByte(lngCode, sDescription);
			}
		}

		public override void OnPhase(int lngDirection)
		{
			if ( mobjHTTPEvents != null ) 
			{
				mobjHTTPEvents.WriteClose(lngDirection);
			}
		}

		public override void OnChunk(int lStatusCode, long lngBytesTransferred, byte[] bytChunk)
		{
			this.onBytesLogged(lStatusCode, lngBytesTransferred, Chunks[lStatusCode].GetBytesPerSecond(lngBytesTransferred), bytChunk);
		}

		public virtual void onBytesLogged(int direction, long lngBytesTransferred, int lngBytesPerSecond, byte[] bytChunk)
		{
			if ( mobjHTTPEvents != null ) 
			{
				mobjHTTPEvents.WriteBlock(direction, lngBytesTransferred, lngBytesPerSecond, bytChunk);
			}
		}

		public override void FireBinary(int inBuffer, byte[] arrayBuf)
		{
			if ( mbytesTransferredRequest != null )
			{
				mbytesTransferredRequest.Place(arrayBuf, 0, inBuffer);
			}
			base.FireBinary(inBuffer, arrayBuf);
		}

		public override void OnFinish(int lngDirection)
		{
			if ( mobjHTTPEvents != null )
			{
				mobjHTTPEvents.WriteEnd(lngDirection);
			}
		}

		public override void OnError(int lngStatusCode, String stDescription) 
		{
			if ( mobjHTTPEvents != null ) 
			{
				mobjHTTPEvents.WriteValue(lngStatusCode, stDescription);
			}
		}

		public void AddHeader(String stName, String stValue)
		{
			if ( StringChecks.GetLength(stName, 266, 361) == 0 && mcolHeaders.GetCount() > 0 && !(mlngMaxHeaders != -1 && mcolHeaders.GetCount() > mlngMaxHeaders) )
			{
				((NameValuePair3)mcolHeaders.LastItem()).AppendValue(stValue);
			}
			else if ( mlngMaxHeaders == -1 || mcolHeaders.GetCount() < mlngMaxHeaders )
			{
				mcolHeaders.AddItem((object)new NameValuePair3(stName, stValue));
			}
			this.onHeader(stName, stValue);
		}

		public virtual void onHeader(String stName, String stValue)
		{
			if ( mobjHTTPEvents != null && lastError == null )
			{
				mobjHTTPEvents.WriteName(stName, stValue);
			}
		}

		public virtual void onStatusCode(String stHttpVersion, int lngStatusCode, String stDescription) 
		{
			if ( mobjHTTPEvents != null ) 
			{
				mobjHTTPEvents.WriteHeader(stHttpVersion, lngStatusCode, stDescription);
			}
		}

		public void setCookie(Cookie xb)
		{
			int lngExistingCookieIndex = this.cookieLocateMatch(xb);
			if ( lngExistingCookieIndex != -1 ) 
			{
				mcolCookies.SetItem((object)xb, lngExistingCookieIndex);
			}
			else if ( mlngMaxHTTPCookies == -1 || mcolCookies.GetCount() < mlngMaxHTTPCookies ) 
			{
				mcolCookies.AddItem((object)xb);
			}
			this.onCookie(xb.Name(), xb.Value(), xb.Expires(), xb.Domain(), xb.Path(), xb.Secure());
		}

		public virtual void onCookie(String stCookieName, String stCookieValue, String stCookieExpiration, String stCookieDomain, String stCookiePath, bool blnCookieSecure) 
		{
			if ( mobjHTTPEvents != null && lastError == null ) 
			{
				mobjHTTPEvents.WriteRecord(stCookieName, stCookieValue, stCookieExpiration, stCookieDomain, stCookiePath, blnCookieSecure);
			}
		}

		public virtual void onRedirect(String stLocation, bool[] arrayFollow)
		{
			if ( mobjHTTPEvents != null )
			{
				mobjHTTPEvents.WriteFlags(stLocation, arrayFollow);
			}
		}

		internal static String HTTP_VERSION_10 = "1.0";
		internal static String HTTP_VERSION_11 = "1.1";
        internal static String PROXY_HEADER_PREFIX = "x-nsproxy-";
    }
}
