namespace QuadeRix {

	using System;
	using System.IO;
	using System.Collections;
	using System.Diagnostics;
	using System.Globalization;

	internal sealed class OAuthConnection : ISoapClientEngine {
		public const int AccessTokenMissingError = 801;
		public const int ServerAuthUrlRequiredError = 802;
		public const int ClientIdRequiredError = 803;
		public const int ClientSecretRequiredError = 804;
		public const int InvalidProfileError = 805;
		public const int UnsupportedTokenTypeError = 806;
		public const int ServiceUnavailableError = 807;
		public const int TokenInfoError = 808;
		public const int AuthorizationCodeRequiredError = 809;
		public const int ServerTokenUrlRequiredError = 810;
		public const int UnexpectedResponseError = 811;
		public const int ServiceNotFoundError = 812;
		public const int InvalidSignatureAlgorithmError = 814;
		public const int SignatureFailedError = 815;
		const int ProfileApplication = 0;
		const int ProfileWebServer = 1;
		const int ProfileDevice = 2;
		const int ProfileMobile = 3;
		const int ProfileBrowser = 4;
		const int ProfileJwt = 5;
		const int TokenTypeBearer = 0;
		const int TokenTypeMac = 1;
		const string RS256 = "RS256";
		const string RsaSha256 = "RSA-SHA256";
		const string Office365DiscoveryServicesUrl = "https://api.office.com/discovery/v2.0/me/services";
		const string Office365DiscoveryResource = "https://api.office.com/discovery/";

		string m_sAuthorizationCode;

		bool m_bBuildAuthUrl;
		string m_sRedirectUri;
		string m_sServerAuthURL;
		string m_sWebServerHost;

		JsonParser2 m_oJsonParser;
		string m_sWebServerResponse;
		string m_sWebServerFailedResponse;

		ElementList m_oTokenInfoFieldNames;
		bool m_bWebServerUseSSL;
		string m_sSSLCertSubject;
		string m_sJWTToken;
		string m_sJWTCertStorePassword;
		string m_sJWTCertSubject;

		string m_sJWTSignatureAlgorithm;
		string m_sServiceAccountKey;
		string m_sOffice365ServiceEndpoint;

		ICommandSink2 m_oEvents;
		int m_iClientProfile;
		HttpRequestHandler m_oWebServer;
		ResponseBuffer m_oResponseBuffer;
		bool m_bReuseWebServer;
		int m_iWebServerPort;
		int m_iAuthorizationTokenType;
		int m_iPollingInterval;
		int m_iExpiresIn;
		bool m_bCancelled;
		string m_sTokenInfoURL;
		ElementList m_oTokenInfoFieldValues;
		string m_sSSLCertStore;
		int m_iJWTCertStoreType;
		string m_sJWTSubject;
		string m_sClientEmail;
		string m_sAudience;
		int m_iValidityTime;
		StringList m_oFormVars;
		StringList m_oFormVarValues;
		string m_sOffice365ServiceCapability;
		string m_sOffice365ServiceApiVersion;
		string m_sAccessToken;
		string m_sAuthScope;
		string m_sClientId;
		string m_sClientSecret;
		string m_sTokenURL;
		string m_sAuthorizationURL;
		// The form entries, the refresh token, the web server's SSL store type and password, and
		// the browser response timeout with the time it ends, under the names the code uses.
		ElementList bgi;
		string bgj;
		int PQ;
		string bgk;
		int PP;
		long S;

		public OAuthConnection(object aa, object ac) : base(aa, ac) {
			m_bBuildAuthUrl = true;

			this.m_iClientProfile = ProfileApplication;

			bgi = new ElementList();

			this.m_bReuseWebServer = true;

			this.m_iWebServerPort = 0;

			m_sWebServerHost = "";

			this.m_iAuthorizationTokenType = TokenTypeBearer;

			this.m_iPollingInterval = 5;

			this.m_iExpiresIn = 1000;

			this.PP = 0;

			this.S = 0L;

			this.m_bCancelled = false;

			this.m_sTokenInfoURL = "";

			m_oTokenInfoFieldNames = new ElementList();

			this.m_oTokenInfoFieldValues = new ElementList();

			m_bWebServerUseSSL = false;

			PQ = 0;

			this.m_sSSLCertStore = "";

			bgk = "";

			m_sSSLCertSubject = "*";

			this.m_iJWTCertStoreType = 0;

			base.v = "";

			this.m_sJWTCertStorePassword = "";

			m_sJWTCertSubject = "*";

			this.m_sJWTSubject = "";

			m_sClientEmail = "";

			this.m_sAudience = "";

			m_sJWTSignatureAlgorithm = "";

			this.m_iValidityTime = 3600;

			m_sServiceAccountKey = "";

			this.m_oFormVars = new StringList();

			this.m_oFormVarValues = new StringList();

			this.m_sOffice365ServiceCapability = "";

			this.m_sOffice365ServiceApiVersion = "";

			this.m_sOffice365ServiceEndpoint = "";

			if (aa is ICommandSink2) {
				m_oEvents = (ICommandSink2) aa;
			}

			this.m_oWebServer = new HttpRequestHandler(this, ac);

			this.m_oResponseBuffer = new ResponseBuffer(this, ac);

			m_oJsonParser = new JsonParser2(this, ac);

			m_sWebServerResponse = "<html><body><h3 style='color:green;margin:30px'>OAuth Get Authorization Successful!</h3></body></html>";

			m_sWebServerFailedResponse = "<html><body><h3 style='color:red;margin:30px'>OAuth Get Authorization Failed!</h3></body></html>";

			SetRedirectPolicy(1);

			ResetState();
		}

		public String GetAccessToken() {
			return m_sAccessToken;
		}

		public void SetAccessToken(String value) {
			m_sAccessToken = value;
		}

		public String GetDeviceCode() {
			return m_sAuthorizationCode;
		}

		public void SetDeviceCode(String value) {
			m_sAuthorizationCode = value;
		}

		public String GetScope() {
			return m_sAuthScope;
		}

		public void SetScope(String value) {
			m_sAuthScope = value;
		}

		public String GetClientId() {
			return m_sClientId;
		}

		public void SetClientId(String value) {
			m_sClientId = value;
		}

		public int GetClientProfile() {
			return m_iClientProfile;
		}

		public void SetClientProfile(int value) {
			m_iClientProfile = value;
		}

		public String GetClientSecret() {
			return m_sClientSecret;
		}

		public void SetClientSecret(String value) {
			m_sClientSecret = value;
		}

		public ElementList GetFormEntries() {
			return bgi;
		}

		public String GetRefreshToken() {
			return bgj;
		}

		public void SetRefreshToken(String value) {
			bgj = value;
		}

		public String GetRedirectUri() {
			return m_sRedirectUri;
		}

		public void SetRedirectUri(String value) {
			m_sRedirectUri = value;
		}

		public String GetServerAuthUrl() {
			return m_sServerAuthURL;
		}

		public void SetServerAuthUrl(String value) {
			m_sServerAuthURL = value;
		}

		public String GetServerTokenUrl() {
			return m_sTokenURL;
		}

		public void SetServerTokenUrl(String value) {
			m_sTokenURL = value;
		}

		public void SetAuthorizationTokenType(String value) {
			value = TransferEventsBase.EncodeValue<string>(value, 'ǰ', 491);

			if (TextHelper2.Matches<string, string>(value, "bearer", 162, 149)) {
				m_iAuthorizationTokenType = TokenTypeBearer;
			} else if (TextHelper2.Matches<string, string>(value, "mac", 714, 765)) {
				m_iAuthorizationTokenType = TokenTypeMac;
			}
		}

		public String GetAuthorizationTokenType() {
			switch (m_iAuthorizationTokenType) {
			case TokenTypeBearer:
				return "Bearer";
			case TokenTypeMac:
				return "MAC";
			default:
				return "Unknown";
			}
		}

		public String GetServiceAccountKey() {
			return m_sServiceAccountKey;
		}

		public void LoadServiceAccountKey(string value) {
			m_sServiceAccountKey = value;

			string keyData = value;

			FileReadStream keyStream = null;

			try {
				try {
					FileWrapper keyFile = new FileWrapper(keyData);

					if (keyFile.Exists()) {
						keyStream = new FileReadStream(keyFile);
						byte[] keyBytes = new byte[keyStream.GetAvailable()];
						keyStream.ReadBlock(keyBytes, 0, keyBytes.Length);

						keyData = EncodingHelper.DecodeAsciiText(keyBytes);
					}

					JsonParser2 keyParser = new JsonParser2(null, new Object());
					keyParser.SetBuildDom(true);
					keyParser.SetRawMode(true);

					keyParser.WriteString(keyData);

					string result = ReadJsonValue(keyParser, "/json/private_key");
					if (EncodeStream.GetStringLength<string>(result, 411, 428) > 0) {
						base.v = result;
						this.m_iJWTCertStoreType = 7;
						this.m_sJWTCertStorePassword = "";
						this.m_sJWTCertSubject = "*";
					}
					result = ReadJsonValue(keyParser, "/json/client_email");
					if (EncodeStream.GetStringLength<string>(result, 17, 38) > 0) {
						this.m_sClientEmail = result;
					}
				} catch (Exception) {
				}
			} finally {
				if (keyStream != null) {
					try {
						keyStream.Flush();
					} catch (Exception) {
					}
					keyStream = null;
				}
			}
		}

		void ResetState() {
			m_sAccessToken = "";

			m_sAuthorizationCode = "";

			m_sAuthScope = "";

			m_sAuthorizationURL = "";

			m_bBuildAuthUrl = true;

			ListClearer.ClearList<ArrayList>(bgi, 'ĵ', 'Ŧ');

			bgj = "";

			m_sRedirectUri = "";

			this.m_bCancelled = false;

			this.PP = 0;

			this.S = 0L;

			ListClearer.ClearList<ArrayList>(m_oTokenInfoFieldNames, 'ό', 'Ο');

			ListClearer.ClearList<ArrayList>(m_oTokenInfoFieldValues, '͋', '̘');

			m_sTokenInfoURL = "https://www.googleapis.com/oauth2/v1/tokeninfo";

			base.v = "";

			this.m_iJWTCertStoreType = 0;

			this.m_sJWTCertStorePassword = "";

			m_sJWTCertSubject = "*";

			this.m_sJWTSubject = "";

			m_sClientEmail = "";

			m_sAudience = "";

			this.m_iValidityTime = 3600;

			m_sJWTSignatureAlgorithm = RS256;

			m_sJWTToken = "";

			this.m_oFormVars.w();

			this.m_oFormVarValues.w();

			m_sOffice365ServiceCapability = "";

			m_sOffice365ServiceApiVersion = "";

			m_sOffice365ServiceEndpoint = "";
		}

		static bool IsEmpty(String string1) {
			return (string1 == null || !(EncodeStream.GetStringLength<string>(string1, 885, 834) > 0));
		}

		static bool EqualsIgnoreCase(String string1, string string2) {
			if (IsEmpty(string1) || IsEmpty(string2)) {
				return false;
			}

			return ChartPart.ToLowerCulture<CultureInfo, string>(string1, MelmeTro.ExcelOps.Open.GetInvariantCulture('˼', '˄'), 930, 925)
				.Equals(string2.ToLower(MelmeTro.ExcelOps.Open.GetInvariantCulture('̣', '̛')));
		}

		string GetParamValue(String name) {
			int index = FindParam(name, false);

			if (index < 0) {
				return "";
			}

			KeyValueItem2 pParam = (KeyValueItem2) bgi.GetItem(index);
			return pParam.GetValue();
		}

		int FindParam(String name, bool enabled) {
			name = TransferEventsBase.EncodeValue<string>(name, 'ϼ', 999);

			for (int i = 0; i < bgi.GetCount(); i++) {
				KeyValueItem2 pParam = (KeyValueItem2) bgi.GetItem(i);
				if (pParam.GetEnabled() == enabled && TextHelper2.Matches<string, string>(pParam.GetName(), name, 739, 724)) {
					return i;
				}
			}

			return -1;
		}

		void AddParam(String name, String value) {
			if (FindParam(name, true) < 0 && !IsEmpty(value)) {
				SessionHandler.CollectState<ArrayList, object>(bgi, new KeyValueItem2(name, value), 911, 1002);
			}
		}

		static String GetBrowserCommand() {
			string os = "win";
			if (ConnectionHandlerBase2.FindTextIndex<string, string>(os, "win", 819, 859) >= 0) {
				return "cmd.exe /C start";
			}
			if (ConnectionHandlerBase2.FindTextIndex<string, string>(os, "mac", 443, 467) >= 0) {
				return "open";
			}
			return "xdg-open";
		}

		static void LaunchBrowser(String s1, String s2) {
			string os = "win";
			try {
				if (ConnectionHandlerBase2.FindTextIndex<string, string>(os, "win", 451, 427) >= 0) {
					s2 = TransferPump.ReplaceText<string, string, string>(s2, "&", "^&", '|', 'p');
				}

				s1 = TransferPump.ReplaceText<string, string, string>(s1, " ", s2, 'į', 'Ĥ');

				s2 = OpmlReader.SliceFrom<string>(s1,
					SocketSupport.IndexOfChar<string>(s1, ' ', 503, 433),
					364,
					354);

				s1 = s1.Substring(0, SocketSupport.IndexOfChar<string>(s1, ' ', 538, 604));

				System.Diagnostics.Process.Start(s1, s2);
			} catch (System.IO.IOException e) {
				throw new ConnectionException(e);
			}
		}

		void SplitInto(string s1, string s2, StringList n) {
			QueryTokenizer pTokenizer = new QueryTokenizer(s1, s2, false);
			while (pTokenizer.v()) {
				n.q(pTokenizer.D());
			}
		}

		void WaitSeconds(int seconds) {
			DateTimeHelper pTimer = new DateTimeHelper().AddSeconds(seconds);
			while (!m_bCancelled && pTimer.CompareTo2(DateTimeHelper.Create()) > 0) {
				WaitRemaining();
			}
		}

		void RequestDeviceCode() {
			if (IsEmpty(m_sClientId)) {
				throw new ConnectionException(ClientIdRequiredError, "The ClientId property must be set before calling this method.");
			}

			if (IsEmpty(m_sServerAuthURL)) {
				throw new ConnectionException(ServerAuthUrlRequiredError, "The ServerAuthURL property must be set before calling this method.");
			}

			TextBuffer2 query = new TextBuffer2();

			query.Append("client_id=");
			query.bs(m_sClientId);

			if (!IsEmpty(m_sAuthScope)) {
				query.Append("&scope=");
				query.bs(m_sAuthScope);
			}

			PostForm(m_sServerAuthURL, query.GetText(), true);

			m_sAuthorizationCode = GetParamValue("device_code");

			string s = GetParamValue("expires_in");
			if (!IsEmpty(s)) {
				m_iExpiresIn = ParseInt(s);
			}

			s = GetParamValue("interval");
			if (!IsEmpty(s)) {
				m_iPollingInterval = ParseInt(s);
			}
		}

		void PollDeviceToken() {
			if (IsEmpty(m_sClientId)) {
				throw new ConnectionException(ClientIdRequiredError, "The ClientId property must be set before calling this method.");
			}

			if (IsEmpty(m_sClientSecret)) {
				throw new ConnectionException(ClientSecretRequiredError, "The ClientSecret property must be set before calling this method.");
			}

			if (IsEmpty(m_sTokenURL)) {
				throw new ConnectionException(ServerTokenUrlRequiredError, "The ServerTokenURL property must be set before calling this method.");
			}

			if (IsEmpty(m_sAuthorizationCode)) {
				throw new ConnectionException(AuthorizationCodeRequiredError, "No AuthorizationCode specified. Call GetAuthorizationURL first to populate AuthorizationCode automatically.");
			}

			TextBuffer2 respBody = new TextBuffer2();
			respBody.Append("code=");
			respBody.bs(m_sAuthorizationCode);
			respBody.Append("&client_id=");
			respBody.bs(m_sClientId);
			respBody.Append("&client_secret=");
			respBody.bs(m_sClientSecret);
			respBody.Append("&grant_type=http://oauth.net/grant_type/device/1.0");

			string errorMessage = "authorization_pending";
			while (!m_bCancelled && m_iExpiresIn > 0 && IsEmpty(m_sAccessToken) && EqualsIgnoreCase(errorMessage, "authorization_pending")) {
				WaitSeconds(m_iPollingInterval);
				m_iExpiresIn -= m_iPollingInterval;

				PostForm(m_sTokenURL, respBody.GetText(), false);

				errorMessage = GetParamValue("error");
			}

			if (!IsEmpty(errorMessage)) {
				throw new ConnectionException(UnexpectedResponseError, PathAndCryptoSupport.JoinPaths<string, string>("Error: ", errorMessage, 688, 663));
			}
		}

		void RequestToken(bool refresh) {
			if (m_iClientProfile != ProfileJwt) {
				if (IsEmpty(m_sClientId)) {
					throw new ConnectionException(ClientIdRequiredError, "The ClientId property must be set before calling this method.");
				}

				if (IsEmpty(m_sClientSecret)) {
					throw new ConnectionException(ClientSecretRequiredError, "The ClientSecret property must be set before calling this method.");
				}

				if (!refresh && IsEmpty(m_sAuthorizationCode)) {
					throw new ConnectionException(AuthorizationCodeRequiredError, "No AuthorizationCode specified.");
				}
			}

			if (IsEmpty(m_sTokenURL)) {
				throw new ConnectionException(ServerTokenUrlRequiredError, "The ServerTokenURL property must be set before calling this method.");
			}

			TextBuffer2 respBody = new TextBuffer2();

			if (m_iClientProfile == ProfileJwt) {
				respBody.Append("grant_type=");
				respBody.bs("urn:ietf:params:oauth:grant-type:jwt-bearer");
				respBody.Append("&assertion=");
				respBody.bs(m_sJWTToken);
			} else {
				if (refresh) {
					respBody.Append("refresh_token=");
					respBody.bs(bgj);
				} else {
					respBody.Append("code=");
					respBody.bs(m_sAuthorizationCode);
					respBody.Append("&redirect_uri=");
					respBody.bs(m_sRedirectUri);
				}

				respBody.Append("&client_id=");
				respBody.bs(m_sClientId);
				respBody.Append("&client_secret=");
				respBody.bs(m_sClientSecret);
				respBody.Append(PathAndCryptoSupport.JoinPaths<string, string>("&grant_type=", refresh ? "refresh_token" : "authorization_code", 748, 715));
			}

			if (!IsEmpty(m_sOffice365ServiceCapability) && !IsEmpty(m_sOffice365ServiceApiVersion) && IsEmpty(GetResource())) {
				SetResource(Office365DiscoveryResource);
			}

			for (int i = 0; i < m_oFormVars.S(); i++) {
				respBody.Append("&");
				respBody.Append(m_oFormVars.G(i));
				respBody.Append("=");
				respBody.bs(m_oFormVarValues.G(i));
			}

			PostForm(m_sTokenURL, respBody.GetText(), true);

			if (!refresh && !IsEmpty(m_sAccessToken) && !IsEmpty(m_sOffice365ServiceCapability) && !IsEmpty(m_sOffice365ServiceApiVersion)) {
				DiscoverOffice365Service();
			}
		}

		void DiscoverOffice365Service() {
			ConnectionException pException = null;

			string accessToken = GetRequestAuthorization();
			string resourceId = null;
			try {
				try {
					ResetRequest();

					SetRequestAuthorization(PathAndCryptoSupport.JoinPaths<string, string>("Bearer ", EncodingHelper.DecodeNumberText(3, m_sAccessToken), 669, 698));

					SetTargetUrl(Office365DiscoveryServicesUrl);

					RunRequestAction(1);
				} catch (ConnectionException ex) {
					pException = ex;
				}
			} finally {
				SetRequestAuthorization(accessToken);
			}

			string deviceResources = timeoutWaiter.DecodeBytes(GetReceivedBytes());

			if (pException != null && IsEmpty(deviceResources)) {
				throw pException;
			}

			deviceResources = EnumParser.TrimText<string>(deviceResources, 593, 603);
			if (TextHelper2.Matches<string, string>(deviceResources, "{", 892, 836)) {
				m_oJsonParser.Reset();
				m_oJsonParser.SetBuildDom(true);
				m_oJsonParser.SetRawMode(true);

				m_oJsonParser.WriteString(deviceResources);

				string dsName = "/json/value";
				if (m_oJsonParser.AddSignedElementId(dsName)) {
					m_oJsonParser.ValidatePath(dsName);

					int i = m_oJsonParser.GetSelectedCount();
					for (int j = 1; j <= i; j++) {
						string tempKey = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(
							new object[] { dsName, "/[", j, "]" },
							18,
							'Q');

						m_oJsonParser.ValidatePath(tempKey);
						string tempCapability = GetJsonChildValue("capability");
						string tempApiVersion = GetJsonChildValue("serviceApiVersion");
						if (EncodingHelper.EqualsIgnoreCaseText(tempCapability, m_sOffice365ServiceCapability) &&
							EncodingHelper.EqualsIgnoreCaseText(tempApiVersion, m_sOffice365ServiceApiVersion)) {
							m_sOffice365ServiceEndpoint = GetJsonChildValue("serviceEndpointUri");
							resourceId = GetJsonChildValue("serviceResourceId");
							break;
						}
					}
				}
			} else {
				throw new ConnectionException(UnexpectedResponseError, PathAndCryptoSupport.JoinPaths<string, string>("Unexpected response: ", deviceResources, 75, 108));
			}

			if (pException != null) {
				throw pException;
			}

			if (!IsEmpty(resourceId)) {
				SetResource(resourceId);

				RequestToken(true);
			} else {
				throw new ConnectionException(ServiceNotFoundError, "An Office 365 service matching the specified capability and API version could not be found.");
			}
		}

		string GetJsonChildValue(string name) {
			string pRetVal = "";
			if (m_oJsonParser.AddSignedElementId(name)) {
				m_oJsonParser.ValidatePath(name);
				pRetVal = m_oJsonParser.GetSelectedTypeName();
				m_oJsonParser.ValidatePath("..");
			}

			return pRetVal;
		}

		void PostForm(string url, string respBody, bool checkForError) {
			ConnectionException pHttpEx = null;
			try {
				SetRequestPostData(EncodingHelper.EncodeAsciiText(respBody));

				Qd("application/x-www-form-urlencoded");

				SetTargetUrl(url);

				RunRequestAction(2);
			} catch (ConnectionException ex) {
				pHttpEx = ex;
			}

			String respData = timeoutWaiter.DecodeBytes(GetReceivedBytes());

			if (pHttpEx != null && IsEmpty(respData)) {
				throw pHttpEx;
			}

			ListClearer.ClearList<ArrayList>(bgi, 'λ', 'Ϩ');

			respData = EnumParser.TrimText<string>(respData, 319, 309);
			if (TextHelper2.Matches<string, string>(respData, "{", 553, 529)) {
				m_oJsonParser.Reset();
				m_oJsonParser.SetBuildDom(true);
				m_oJsonParser.SetRawMode(true);

				m_oJsonParser.WriteString(respData);
				m_oJsonParser.ValidatePath("/");
				TreeNode pNode = m_oJsonParser.currentNode.GetFirstChild() as TreeNode;
				while (pNode != null) {
					SessionHandler.CollectState<ArrayList, object>(bgi, new KeyValueItem2(pNode.GetName(), pNode.GetContent(), false), 368, 277);
					pNode = pNode.GetOsMajorVersion() as TreeNode;
				}
			} else {
				throw new ConnectionException(UnexpectedResponseError, PathAndCryptoSupport.JoinPaths<string, string>("Unexpected response: ", respData, 682, 653));
			}

			for (int i = 0; i < bgi.GetCount(); i++) {
				KeyValueItem2 pParam = (KeyValueItem2) bgi.GetItem(i);

				if (!pParam.GetEnabled()) {
					string paramName = TransferEventsBase.EncodeValue<string>(pParam.GetName(), 'Ƞ', 571);

					if (TextHelper2.Matches<string, string>(paramName, "access_token", 227, 212)) {
						SetAccessToken(pParam.GetValue());
					} else if (TextHelper2.Matches<string, string>(paramName, "refresh_token", 1002, 989)) {
						SetRefreshToken(pParam.GetValue());
					} else if (TextHelper2.Matches<string, string>(paramName, "token_type", 302, 281)) {
						SetAuthorizationTokenType(pParam.GetValue());
					}
				}
			}

			if (pHttpEx != null) {
				throw pHttpEx;
			}

			if (checkForError) {
				string tempError = GetParamValue("error");

				if (!IsEmpty(tempError)) {
					throw new ConnectionException(UnexpectedResponseError, string.Concat("Error: ", tempError));
				}
			}
		}

		void AuthorizeApplication() {
			if (!IsEmpty(m_sAccessToken)) {
				return;
			}

			if (IsEmpty(m_sAuthorizationCode)) {
				if (IsEmpty(m_sRedirectUri)) {
					if (!m_oWebServer.GetSigningCertificate2()) {
						StartWebServer();
					}

					String host = EncodingHelper.IsNullOrEmpty(localHost) ? "localhost" : localHost;
					if (!EncodingHelper.IsNullOrEmpty(m_sWebServerHost)) {
						host = m_sWebServerHost;
					}

					m_sRedirectUri = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(
						new object[] { m_bWebServerUseSSL ? "https" : "http", "://", host, ":", m_oWebServer.GetLocalPort() },
						767,
						'ʼ');
				}

				if (m_bBuildAuthUrl) {
					m_sAuthorizationURL = BuildAuthorizationUrl();
				}
				m_bBuildAuthUrl = true;

				string[] tempLocalBrowserCmd = new string[1];
				tempLocalBrowserCmd[0] = GetBrowserCommand();

				if (this.m_iClientProfile == ProfileMobile) {
					tempLocalBrowserCmd[0] = "";
				}

				NotifyMessage(m_sAuthorizationURL, tempLocalBrowserCmd);
				if (!IsEmpty(tempLocalBrowserCmd[0])) {
					LaunchBrowser(tempLocalBrowserCmd[0], m_sAuthorizationURL);
				}

				if (m_oWebServer.GetSigningCertificate2()) {
					m_oWebServer.SetReady(true);

					if (this.PP > 0) {
						this.S = UtilityHelpers.CurrentUnixMillis() + this.PP * ((ExpectSession) this).timeoutMilliseconds;
					}
					while (m_oWebServer.GetSigningCertificate() && !m_bCancelled) {
						WaitRemaining();
						m_oWebServer.WaitRemaining();

						if (m_bCancelled) {
							m_oWebServer.SetReady(false);
						}

						if (this.PP > 0 && UtilityHelpers.CurrentUnixMillis() > this.S) {
							m_oWebServer.SetReady(false);

							StopWebServer();

							throw new ConnectionException(201, "Timeout.");
						}
					}

					if (!this.m_bReuseWebServer) {
						StopWebServer();
					}
				} else {
					throw new ConnectionException(AuthorizationCodeRequiredError, "The AuthorizationCode property must be set before calling this method.");
				}
			}

			RequestToken(false);
		}

		void AuthorizeWebServer() {
			if (!IsEmpty(m_sAccessToken)) {
				return;
			}

			if (IsEmpty(m_sAuthorizationCode)) {
				if (m_bBuildAuthUrl) {
					m_sAuthorizationURL = BuildAuthorizationUrl();
				}
				m_bBuildAuthUrl = true;

				throw new ConnectionException(AuthorizationCodeRequiredError, "The AuthorizationCode property must be set before calling this method.");
			}

			RequestToken(false);
		}

		void AuthorizeJwt() {
			if (!IsEmpty(m_sAccessToken)) {
				return;
			}

			m_sJWTToken = "";

			TextBuffer3 typ = new TextBuffer3();

			BeginJson(typ);

			AppendJsonField("typ", "JWT", typ);
			AppendJsonField("alg", m_sJWTSignatureAlgorithm, typ);

			EndJson(typ);

			m_sJWTToken = EncodingHelper.DecodeNumberText(14, typ.ToText());

			long lTime = DateTimeHelper.Create().GetUnixMilliseconds() / 1000L;

			typ = new TextBuffer3();

			BeginJson(typ);
			AppendJsonField("iss", m_sClientEmail, typ);
			AppendJsonField("scope", m_sAuthScope, typ);
			AppendJsonField("aud", m_sAudience, typ);
			AppendJsonField("iat", lTime, typ);
			AppendJsonField("exp", lTime + this.m_iValidityTime, typ);
			AppendJsonField("sub", this.m_sJWTSubject, typ);

			EndJson(typ);

			m_sJWTToken = TransferPump.ReplaceText<string, string, string>(m_sJWTToken, ".", EncodingHelper.DecodeNumberText(14, typ.ToText()), 'S', 'X');
			if (!IsEmpty(m_sJWTSignatureAlgorithm) && EncodingHelper.EqualsIgnoreCaseText(m_sJWTSignatureAlgorithm, RS256)) {
				m_sJWTToken = TransferPump.ReplaceText<string, string, string>(m_sJWTToken, ".",
					EncodingHelper.DecodeAsciiText(EncodingHelper.ProcessWithMode(14, SignJwt(m_sJWTToken, this.m_iJWTCertStoreType, base.v, this.m_sJWTCertStorePassword, m_sJWTCertSubject))),
					'\u0087', '\u008C');
			} else {
				throw new ConnectionException(InvalidSignatureAlgorithmError, "Invalid JWT signature algorithm.");
			}

			RequestToken(false);
		}

		static byte[] SignJwt(String data, int privateKeySource, string privateKeyPath, string privateKeyPassword,
			String privateKeySubject) {
			byte[] result;

			try {
				CertificateRecord certificate = new CertificateRecord(privateKeySource,
					privateKeyPath,
					privateKeyPassword,
					privateKeySubject);
				result = CryptoHelper.SignData(
					CryptoKeyCodec.ExportRsaPrivateKey(certificate),
					EncodingHelper.EncodeAsciiText(data),
					"sha256");
			} catch (Exception ex) {
				throw new ConnectionException(ex, SignatureFailedError, PathAndCryptoSupport.JoinPaths<string, string>("The JWT signature operation failed: ", ConnectionException.GetExceptionText(ex), 650, 685));
			}

			return result;
		}

		static void AppendJsonField(string name, object value, TextBuffer3 json) {
			if (value == null || ((value is string) && ConnectionFacade5.ValuesEqual<object, object>(value, "", 719, 662))) {
				return;
			}

			json.AppendString("\"").AppendString(name).AppendString("\":");

			if (value is string) {
				json.AppendString("\"");
			}

			json.AppendString(EscapeJson(value == null ? "" : EdiHelpers.FormatAsString<object>(value, 'ɍ', 523)));

			if (value is string) {
				json.AppendString("\"");
			}

			json.AppendString(",");
		}

		static void BeginJson(TextBuffer3 json) {
			json.AppendString("{");
		}

		static void EndJson(TextBuffer3 json) {
			if (json.Capacity > 0 && json[json.Capacity - 1] == ',') {
				json.SetCapacity(json.Capacity - 1);
			}
			json.AppendString("}");
		}

		static string EscapeJson(string text) {
			string result = "";

			for (int i = 0; i < text.Length; i++) {
				char rune = DotStuffedReader.CharAt<string>(text, i, 'Ƈ', 407);
				if (rune == '"') {
					result = PathAndCryptoSupport.JoinPaths<string, string>(result, "\\\"", 738, 709);
				} else if (rune == '\n') {
					result = PathAndCryptoSupport.JoinPaths<string, string>(result, "\\n", 695, 656);
				} else if (rune == '\r') {
					result = PathAndCryptoSupport.JoinPaths<string, string>(result, "\\r", 129, 166);
				} else if (rune == '\t') {
					result = PathAndCryptoSupport.JoinPaths<string, string>(result, "\\t", 562, 533);
				} else if (rune == 8) {
					result = PathAndCryptoSupport.JoinPaths<string, string>(result, "\\b", 484, 451);
				} else if (rune == 12) {
					result = PathAndCryptoSupport.JoinPaths<string, string>(result, "\\f", 340, 371);
				} else if (rune == '/') {
					result = PathAndCryptoSupport.JoinPaths<string, string>(result, "\\/", 761, 734);
				} else if (rune == '\\') {
					result = PathAndCryptoSupport.JoinPaths<string, string>(result, "\\\\", 405, 434);
				} else {
					result = string.Concat(result, rune);
				}
			}

			return result;
		}

		static String ReadJsonValue(JsonParser2 parser, string path) {
			try {
				if (parser.AddSignedElementId(path)) {
					parser.ValidatePath(path);

					return parser.GetSelectedTypeName();
				}
			} catch (Exception) {
			}

			return "";
		}

		string GetJwtSignatureAlgorithm() {
			if (EqualsIgnoreCase(m_sJWTSignatureAlgorithm, RS256)) {
				return RsaSha256;
			}
			return m_sJWTSignatureAlgorithm;
		}

		void SetJwtSignatureAlgorithm(String value) {
			if (EqualsIgnoreCase(value, RsaSha256)) {
				m_sJWTSignatureAlgorithm = RS256;
			} else {
				m_sJWTSignatureAlgorithm = value;
			}
		}

		void AuthorizeDevice() {
			if (!IsEmpty(m_sAccessToken)) {
				return;
			}

			if (IsEmpty(m_sAuthorizationCode)) {
				m_sAuthorizationURL = BuildAuthorizationUrl();

				throw new ConnectionException(AuthorizationCodeRequiredError, "DeviceUserCode must be set before calling this method.");
			}

			PollDeviceToken();
		}

		void AuthorizeBrowser() {
			if (!IsEmpty(m_sAccessToken)) {
				return;
			}

			if (IsEmpty(m_sAuthorizationCode)) {
				if (m_bBuildAuthUrl) {
					m_sAuthorizationURL = BuildAuthorizationUrl();
				}
				m_bBuildAuthUrl = true;
			}

			throw new ConnectionException(AuthorizationCodeRequiredError, "GetAuthorization is not supported when ClientProfile is set to cfBrowser.");
		}

		void SetResource(string value) {
			int idx = m_oFormVars.b("resource");
			if (idx > -1) {
				m_oFormVarValues.H(idx, value);
			} else {
				m_oFormVars.q("resource");
				m_oFormVarValues.q(value);
			}
		}

		string GetResource() {
			int idx = m_oFormVars.b("resource");
			if (idx > -1) {
				return m_oFormVarValues.G(idx);
			}

			return "";
		}

		public void SetFormValue(string name, string value) {
			name = TransferEventsBase.EncodeValue<string>(name, 'ĺ', 289);
			int index = FindParam(name, true);
			if (index >= 0) {
				((KeyValueItem2) bgi.GetItem(index)).SetValue(value);
			} else {
				bgi.Add(new KeyValueItem2(TransferEventsBase.EncodeValue<string>(name, '̄', 799), value));
			}
		}

		public string GetAuthorizationHeader() {
			m_bCancelled = false;
			if (IsEmpty(bgj)) {
				switch (m_iClientProfile) {
					case ProfileApplication:
					case ProfileMobile: {
						AuthorizeApplication();
						break;
					}
					case ProfileWebServer: {
						AuthorizeWebServer();
						break;
					}
					case ProfileDevice: {
						AuthorizeDevice();
						break;
					}
					case ProfileBrowser: {
						AuthorizeBrowser();
						break;
					}
					case ProfileJwt: {
						AuthorizeJwt();
						break;
					}
				}
			} else {
				RequestToken(true);
			}

			if (IsEmpty(m_sAccessToken)) {
				throw new ConnectionException(AccessTokenMissingError, "The server did not return an access token.");
			}

			if (this.m_iAuthorizationTokenType != TokenTypeBearer) {
				throw new ConnectionException(UnsupportedTokenTypeError, "Unsupported token type. Only the Bearer token type is allowed.");
			}

			return PathAndCryptoSupport.JoinPaths<string, string>("Bearer ", EncodingHelper.DecodeNumberText(3, m_sAccessToken), 993, 966);
		}

		public String BuildAuthorizationUrl() {
			if (IsEmpty(m_sServerAuthURL)) {
				throw new ConnectionException(ServerAuthUrlRequiredError, "The ServerAuthURL property must be set before calling this method.");
			}

			if (IsEmpty(m_sClientId)) {
				throw new ConnectionException(ClientIdRequiredError, "The ClientId property must be set before calling this method.");
			}

			if (m_iClientProfile == ProfileDevice) {
				RequestDeviceCode();

				return GetParamValue("verification_url");
			}

			TextBuffer2 url = new TextBuffer2();

			url.Set(m_sServerAuthURL);
			url.Append(ConnectionHandlerBase2.FindTextIndex<string, string>(m_sServerAuthURL, "?", 817, 857) < 0 ? '?' : '&');

			AddParam("client_id", m_sClientId);
			AddParam("response_type", m_iClientProfile == ProfileBrowser ? "token" : "code");
			AddParam("redirect_uri", m_sRedirectUri);
			AddParam("scope", m_sAuthScope);

			for (int i = 0; i < bgi.GetCount(); i++) {
				KeyValueItem2 pParam = (KeyValueItem2) bgi.GetItem(i);
				if (pParam.GetEnabled()) {
					url.bs(pParam.GetName());
					url.Append('=');
					url.bs(pParam.GetValue());
					url.Append('&');
				}
			}

			url.bt(url.GetLength() - 1);

			return (url.GetText());
		}

		public void StartWebServer() {
			this.m_oWebServer.SendRequest(this.localHost, this.m_iWebServerPort);
		}

		public void StopWebServer() {
			m_oWebServer.CloseAllConnections();
		}

		public void ReInitialize() {
			ResetState();

			SetRequestPostData(SessionBase.emptyBytes);
			RunRequestAction(4);
		}

		public override void Cancel() {
			m_bCancelled = true;

			base.Cancel();
		}

		public void ValidateToken() {
			ListClearer.ClearList<ArrayList>(m_oTokenInfoFieldValues, 'ʲ', 'ˡ');
			ListClearer.ClearList<ArrayList>(m_oTokenInfoFieldNames, 'Ʊ', 'Ǣ');

			ConnectionException pHttpEx = null;
			try {
				SetRequestPostData(SessionBase.emptyBytes);
				SetTargetUrl(TransferPump.ReplaceText<string, string, string>(m_sTokenInfoURL, "?access_token=", GetAccessToken(), '̙', '̒'));
				RunRequestAction(1);
			} catch (ConnectionException ex) {
				pHttpEx = ex;
			}

			string respData = timeoutWaiter.DecodeBytes(GetReceivedBytes());
			if (pHttpEx != null && IsEmpty(respData)) {
				throw pHttpEx;
			}

			string errorMessage = "";

			respData = EnumParser.TrimText<string>(respData, 159, 149);
			if (TextHelper2.Matches<string, string>(respData, "{", 440, 384)) {
				m_oJsonParser.Reset();
				m_oJsonParser.SetBuildDom(true);
				m_oJsonParser.SetRawMode(true);

				m_oJsonParser.WriteString(respData);
				m_oJsonParser.ValidatePath("/");
				TreeNode pNode = m_oJsonParser.currentNode.GetFirstChild() as TreeNode;
				while (pNode != null) {
					string fieldName = TransferEventsBase.EncodeValue<string>(pNode.GetName(), 'Ģ', 313);
					string fieldValue = pNode.GetContent();

					if (TextHelper2.Matches<string, string>(fieldName, "error", 375, 320)) {
						errorMessage = fieldValue;
					}

					SessionHandler.CollectState<ArrayList, object>(m_oTokenInfoFieldNames, fieldName, 615, 514);
					SessionHandler.CollectState<ArrayList, object>(m_oTokenInfoFieldValues, fieldValue, 241, 148);

					pNode = pNode.GetOsMajorVersion() as TreeNode;
				}
			} else {
				throw new ConnectionException(UnexpectedResponseError, string.Concat("Unexpected response: ", respData));
			}

			if (pHttpEx != null) {
				throw new ConnectionException(pHttpEx.ReadErrorCode(), errorMessage);
			}
		}

		public bool UsesSsl() {
			return m_bWebServerUseSSL;
		}

		public int GetSslCertStoreType() {
			return PQ;
		}

		public String GetSslCertStore() {
			return m_sSSLCertStore;
		}

		public String GetSslCertStorePassword() {
			return bgk;
		}

		public String GetSslCertSubject() {
			return m_sSSLCertSubject;
		}

		// The HTTP settings of the engine under the names ConnectionWrapper calls them (in the
		// order of ConnectionWrapper6's calls to the same engine): Accept, AllowHTTPCompression,
		// Connected, ContentType, the cookies, the firewall, FollowRedirects, From, HTTPMethod,
		// Idle, IfModifiedSince, LocalHost, OtherHeaders, the parsed headers, Pragma, the proxy,
		// Range, Referer, the accepted server and SSL client certificates, Timeout, the
		// transferred data, its limit and headers; SetOption adds a cookie, GetOption reads a setting.
		public string GetUserName() { return GetRequestAccept(); }
		public void SetUserName(string value) { SetRequestAccept(value); }
		public bool GetUseSsl() { return GetSslEnabled(); }
		public void SetUseSsl(bool value) { SetSslEnabled(value); }
		public bool GetUseTimeout() { return IsSessionConnected(); }
		public void SetUseTimeout(bool value) { SetRequestConnected(value); }
		public string GetTimeoutText() { return Uo(); }
		public void SetTimeoutText(string value) { Qd(value); }
		public ArrayList GetCookies() { return GetRequestCookies(); }
		public FirewallSettings GetFirewallSettings() { return GetFirewallConfig(); }
		public void SetFirewallSettings(FirewallSettings value) { ApplyFirewallSettings(value); }
		public int GetProxyAutoAuthMode() { return GetRedirectPolicy(); }
		public void SetProxyAutoAuthMode(int value) { SetRedirectPolicy(value); }
		public string GetProxySslType() { return GetFrom(); }
		public void SetProxySslType(string value) { SetFrom(value); }
		public string GetFirewallHost() { return GetHttpMethod(); }
		public void SetFirewallHost(string value) { SetHttpVerb(value); }
		public bool GetUseFirewall() { return IsRequestIdle(); }
		public string GetFirewallUser() { return GetRequestIfModifiedSince(); }
		public void SetFirewallUser(string value) { SetRequestIfModifiedSince(value); }
		public string GetFirewallPassword() { return GetLocalHost(); }
		public void SetFirewallPassword(string value) { SetLocalHost(value); }
		public string GetFirewallType() { return GetExtraHeaders(); }
		public void SetFirewallType(string value) { SetExtraHeaders(value); }
		public ArrayList GetTextItems() { return GetParameters(); }
		public string GetCustomText() { return GetPragma(); }
		public void SetCustomText(string value) { SetPragma(value); }
		public ProxySettings2 GetProxySettings() { return GetRequestProxy(); }
		public void SetProxySettings(ProxySettings2 value) { SetRequestProxy(value); }
		public string GetFileName() { return U(); }
		public void SetFileName(string value) { y(value); }
		public string GetFileDirectory() { return GetRequestReferer(); }
		public void SetFileDirectory(string value) { SetRequestReferer(value); }
		public CertificateRecord GetCertificate() { return GetTrustedServerCertificate(); }
		public void SetCertificate(CertificateRecord value) { SetTrustedServerCertificate(value); }
		public CertificateRecord GetSshKey() { return GetSslClientCertificate(); }
		public void SetTimeoutSeconds(int value) { SetTimeoutSetting(value); }
		public byte[] GetPayloadBytes() { return GetReceivedBytes(); }
		public long GetPayloadLength() { return GetStartOffset(); }
		public void SetPayloadLength(long value) { SetStartOffset(value); }
		public string GetPayloadName() { return GetResponseHeaderText(); }
		public void SetOption(string name, string value) { GetRequestCookies().Add(new Cookie(name, value)); }
		public string GetOption(string name) { return GetConfigValue(name); }

		protected internal override string ApplyConfigProperty(OptionSet settingName) {
			int tempCount;

			if (settingName.Is("AuthorizationURL")) {
				if (settingName.IsValueRequest()) {
					return m_sAuthorizationURL;
				}

				m_sAuthorizationURL = settingName.AsString();
				m_bBuildAuthUrl = IsEmpty(m_sAuthorizationURL);
			} else if (settingName.Is("WebServerPort")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.m_iWebServerPort, 634, 631);
				}

				this.m_iWebServerPort = settingName.AsInt();
			} else if (settingName.Is("WebServerHost")) {
				if (settingName.IsValueRequest()) {
					return m_sWebServerHost;
				}

				m_sWebServerHost = settingName.AsString();
			} else if (settingName.Is("ReUseWebServer")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.m_bReuseWebServer, 52, 57);
				}

				this.m_bReuseWebServer = settingName.AsBool();
			} else if (settingName.Is("AuthorizationTokenType")) {
				if (settingName.IsValueRequest()) {
					return this.GetAuthorizationTokenType();
				}

				SetAuthorizationTokenType(settingName.AsString());
			} else if (settingName.Is("WebServerResponse")) {
				if (settingName.IsValueRequest()) {
					return m_sWebServerResponse;
				}

				m_sWebServerResponse = settingName.AsString();
			} else if (settingName.Is("WebServerFailedResponse")) {
				if (settingName.IsValueRequest()) {
					return m_sWebServerFailedResponse;
				}

				m_sWebServerFailedResponse = settingName.AsString();
			} else if (settingName.Is("PollingInterval")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.m_iPollingInterval, 345, 340);
				}

				this.m_iPollingInterval = settingName.AsInt();
			} else if (settingName.Is("BrowserResponseTimeout")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.PP, 605, 592);
				}

				this.PP = settingName.AsInt();
			} else if (settingName.Is("DeviceUserCode") && settingName.IsValueRequest()) {
				return GetParamValue("user_code");
			} else if (settingName.Is("TokenInfoURL")) {
				if (settingName.IsValueRequest()) {
					return PathAndCryptoSupport.JoinPaths<string, string>("", m_sTokenInfoURL, 464, 503);
				}

				m_sTokenInfoURL = settingName.AsRawText();
			} else if (settingName.Is("ValidateToken")) {
				ValidateToken();
			} else if (settingName.Is("TokenInfoFieldCount")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", m_oTokenInfoFieldNames.GetCount(), 152, 149);
				}
			} else if (settingName.Is("TokenInfoFieldName")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", m_oTokenInfoFieldNames.GetItem(settingName.AsIndex()), 461, 448);
				}
			} else if (settingName.Is("TokenInfoFieldValue")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", m_oTokenInfoFieldValues.GetItem(settingName.AsIndex()), 209, 220);
				}
			} else if (settingName.Is("WebServerUseSSL")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", m_bWebServerUseSSL, 354, 367);
				}

				m_bWebServerUseSSL = settingName.AsBool();
			} else if (settingName.Is("WebServerSSLCertStoreType")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", PQ, 730, 727);
				}

				this.PQ = settingName.AsInt();
			} else if (settingName.Is("WebServerSSLCertStore")) {
				if (settingName.IsValueRequest()) {
					return m_sSSLCertStore;
				}

				m_sSSLCertStore = settingName.AsString();
			} else if (settingName.Is("WebServerSSLCertStorePassword")) {
				if (settingName.IsValueRequest()) {
					return bgk;
				}

				bgk = settingName.AsString();
			} else if (settingName.Is("WebServerSSLCertSubject")) {
				if (settingName.IsValueRequest()) {
					return m_sSSLCertSubject;
				}

				m_sSSLCertSubject = settingName.AsString();
			} else if (settingName.Is("JWTCertStoreType")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.m_iJWTCertStoreType, 905, 900);
				}

				this.m_iJWTCertStoreType = settingName.AsInt();
			} else if (settingName.Is("JWTCertStore")) {
				if (settingName.IsValueRequest()) {
					return base.v;
				}

				base.v = settingName.AsString();
			} else if (settingName.Is("JWTCertStorePassword")) {
				if (settingName.IsValueRequest()) {
					return this.m_sJWTCertStorePassword;
				}

				this.m_sJWTCertStorePassword = settingName.AsString();
			} else if (settingName.Is("JWTCertSubject")) {
				if (settingName.IsValueRequest()) {
					return m_sJWTCertSubject;
				}

				m_sJWTCertSubject = settingName.AsString();
			} else if (settingName.Is("JWTIssuer")) {
				if (settingName.IsValueRequest()) {
					return m_sClientEmail;
				}

				m_sClientEmail = settingName.AsString();
			} else if (settingName.Is("JWTAudience")) {
				if (settingName.IsValueRequest()) {
					return m_sAudience;
				}

				m_sAudience = settingName.AsString();
			} else if (settingName.Is("JWTSubject")) {
				if (settingName.IsValueRequest()) {
					return this.m_sJWTSubject;
				}

				this.m_sJWTSubject = settingName.AsString();
			} else if (settingName.Is("JWTSignatureAlgorithm")) {
				if (settingName.IsValueRequest()) {
					return this.GetJwtSignatureAlgorithm();
				}

				SetJwtSignatureAlgorithm(settingName.AsString());
			} else if (settingName.Is("JWTValidityTime")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.m_iValidityTime, 111, 98);
				}

				this.m_iValidityTime = settingName.AsInt();
			} else if (settingName.Is("")) {
				if (settingName.IsValueRequest()) {
					return GetServiceAccountKey();
				}

				LoadServiceAccountKey(settingName.AsString());
			} else if (settingName.Is("FormVarCount")) {
				if (settingName.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", m_oFormVars.S(), 361, 356);
				}

				tempCount = settingName.AsInt();
				m_oFormVars.c(tempCount);
				m_oFormVarValues.c(tempCount);
			} else if (settingName.Is("FormVarValue")) {
				int formVarIndex = settingName.AsIndex();
				if (formVarIndex >= m_oFormVarValues.S()) {
					return "";
				}

				if (settingName.IsValueRequest()) {
					return m_oFormVarValues.G(formVarIndex);
				}

				m_oFormVarValues.H(formVarIndex, settingName.AsString());
			} else if (settingName.Is("FormVarName")) {
				int tempIndex = settingName.AsIndex();
				if (tempIndex >= m_oFormVars.S()) {
					return "";
				}

				if (settingName.IsValueRequest()) {
					return m_oFormVars.G(tempIndex);
				}

				m_oFormVars.H(tempIndex, settingName.AsString());
			} else if (settingName.Is("Office365Resource")) {
				if (settingName.IsValueRequest()) {
					return this.GetResource();
				}

				SetResource(settingName.AsString());
			} else if (settingName.Is("Office365ServiceCapability")) {
				if (settingName.IsValueRequest()) {
					return m_sOffice365ServiceCapability;
				}

				m_sOffice365ServiceCapability = settingName.AsString();
			} else if (settingName.Is("Office365ServiceAPIVersion")) {
				if (settingName.IsValueRequest()) {
					return m_sOffice365ServiceApiVersion;
				}

				m_sOffice365ServiceApiVersion = settingName.AsString();
			} else if (settingName.Is("Office365ServiceEndpoint")) {
				if (settingName.IsValueRequest()) {
					return m_sOffice365ServiceEndpoint;
				}
			} else {
				return base.ApplyConfigProperty(settingName);
			}

			return "";
		}

		internal override void WaitForMilliseconds(int value) {
			try {
				base.WaitForMilliseconds(value);
			} finally {
				if ((object) NetworkHelper.CreateWorkerThread() == (object) masterThread && !m_oResponseBuffer.IsIdle()) {
					m_oResponseBuffer.Flush();
				}
			}
		}

		void WaitForResponse() {
			object lockObject;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObject = ((SessionBase) this).syncObject, 'κ', 915);
			try {
				NetworkHelper.ReleaseObject(((SessionBase) this).syncObject);
				while (!m_oResponseBuffer.IsIdle()) {
					NetworkHelper.ReleaseObjectTimed(((SessionBase) this).syncObject, 20);
				}
				NetworkHelper.ReleaseObject(((SessionBase) this).syncObject);
			} finally {
				ResponseWrapper.ReleaseLock<object>(lockObject, 'Σ', 932);
			}
		}

		internal void HandleRedirect(string connectionId, string url) {
			if (masterThread != null && (object) NetworkHelper.CreateWorkerThread() != (object) masterThread) {
				m_oResponseBuffer.Append(connectionId, url);
				WaitForResponse();
			} else {
				string path = url;
				string query = "";
				int queryIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(url, "?", 762, 658);
				if (queryIndex > 0) {
					path = EncodingHelper.Substring(url, 0, queryIndex);
					query = EncodingHelper.SubstringFrom(url, queryIndex + 1);
				}

				bool codeFound = false;
				StringList pairs = new StringList();
				SplitInto(EncodingHelper.EncodeIntWithCharset(3, query), "&", pairs);
				StringList pair = new StringList();
				for (int i = 0; i < pairs.S(); i++) {
					pair.w();
					SplitInto(pairs.G(i), "=", pair);
					if (pair.S() == 2 && EqualsIgnoreCase(pair.G(0), "code")) {
						m_sAuthorizationCode = pair.G(1);
						codeFound = true;
						break;
					}
				}

				bool notFound = false;
				if (path != null && !TextHelper2.Matches<string, string>(path, "/", 542, 553)) {
					notFound = true;
				}
				String[] respHdrs = new String[1];
				respHdrs[0] = "Content-Type: text/html\r\n";
				String[] respBody = new String[1];
				respBody[0] = codeFound ? m_sWebServerResponse : m_sWebServerFailedResponse;
				if (notFound) {
					respHdrs[0] = "HTTP/1.1 404 Not Found\r\nConnection: Close\r\n";
					respBody[0] = "Not Found";
				}

				SendResponse(path, query, respHdrs, respBody);
				string response = respHdrs[0];
				if (!TextHelper2.Matches<string, string>(response, "HTTP/", 614, 606)) {
					response = PathAndCryptoSupport.JoinPaths<string, string>("HTTP/1.1 200 OK\r\n", response, 660, 691);
				}

				if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(response, SessionBase.NewLine, 545, 'ȼ')) {
					response = PathAndCryptoSupport.JoinPaths<string, string>(response, SessionBase.NewLine, 148, 179);
				}

				if (ConnectionHandlerBase2.FindTextIndex<string, string>(response, "Content-Length", 78, 38) < 0) {
					response = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(
						new object[] {
							response,
							"Content-Length: ",
							EncodeStream.GetStringLength<string>(respBody[0], 907, 956),
							SessionBase.NewLine },
						538, 'ə');
				}

				response = TransferPump.ReplaceText<string, string, string>(response, SessionBase.NewLine, respBody[0], 'Ʊ', 'ƺ');
				m_oWebServer.SendBytes(connectionId, EncodingHelper.EncodeAsciiText(response));

				m_oWebServer.CloseConnection(connectionId);

				if (!notFound) {
					m_oWebServer.SetReady(false);
					((SocketServer) m_oWebServer).Stop();
				}
			}
		}

		public void SendResponse(string path, string query, string[] headers, string[] body) {
			if (m_oEvents != null) {
				m_oEvents.OnPairsReceived(path, query, headers, body);
			}
		}

		public void NotifyMessage(string url, string[] command) {
			if (m_oEvents != null) {
				m_oEvents.OnListReceived(url, command);
			}
		}

		public override void OnMessage(int code, string text) {
			if (m_oEvents != null) {
				m_oEvents.OnStatusChanged(code, text);
			}
		}

		public override void OnMessageReceived(string text, int code, string description, string extra) {
			if (m_oEvents != null) {
				m_oEvents.OnDataReceived(text, code, description);
			}
		}

		public override void OnRedirect(string text, bool[] flags) {
			if (m_oEvents != null) {
				m_oEvents.OnFlagsReceived(text, flags);
			}
		}

		public override void OnClosed(int code, string text) {
			base.OnClosed(code, text);
			if (m_oEvents != null) {
				m_oEvents.OnErrorReceived(code, text);
			}
		}

		public override void OnHeader(string name, string value) {
			if (m_oEvents != null) {
				m_oEvents.OnMessageReceived(name, value);
			}
		}

		public override void OnSetCookie(string s1, string s2, string s3, string s4, string s5, bool flag) {
			if (m_oEvents != null) {
				m_oEvents.OnFullDataReceived(s1, s2, s3, s4, s5, flag);
			}
		}

		public override void OnTransferStart(int value) {
			if (value == 1) {
				if (m_oEvents != null) {
					m_oEvents.OnCountReceived(value);
				}
			}
		}

		public override void OnTransfer(int code, long position, int length, byte[] data) {
			if (code == 1) {
				if (m_oEvents != null) {
					m_oEvents.OnBlockReceived(code, position, length, data);
				}
			}
		}

		public override void OnFinished(int value) {
			if (value == 1) {
				if (m_oEvents != null) {
					m_oEvents.OnCodeReceived(value);
				}
			}
		}

		public override void OnResult(int code, string text) {
			if (m_oEvents != null) {
				m_oEvents.OnHeaderReceived(code, text);
			}
		}

		public override void OnStatus(string name, int code, string text) {
			if (m_oEvents != null) {
				m_oEvents.OnRecordReceived(name, code, text);
			}
		}
	}
}
