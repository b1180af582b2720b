using System;
using System.Collections;
using System.Collections.Generic;

namespace QuadeRix {
  internal class ConnectionWrapper6 : IFileWriteSink, IDisposable {
    public const int AuthBasic = 0;
    public const int AuthDigest = 1;
    public const int AuthProprietary = 2;
    public const int AuthNone = 3;
    public const int AuthNtlm = 4;
    public const int AuthNegotiate = 5;
    public const int AuthOAuth = 6;
    public const int RedirectNever = 0;
    public const int RedirectAlways = 1;
    public const int RedirectSameScheme = 2;
    private SecureConnection.ConnectionState2 state;
    public ConnectionWrapper6() : this(null) { }
    public ConnectionWrapper6(IRangeSink listener) {
      state = new SecureConnection.ConnectionState2();
      state.Session = null;
      state.Config = null;
      state.Config = listener;
      try {
        state.Session = new ISoapClientEngine(this, this);
        state.Session.SetRequestAccept("");
        state.Session.SetSslEnabled(false);
        state.Session.SetRequestAuthorization("");
        state.Session.SetRequestAuthScheme(0);
        state.Session.SetRedirectPolicy(0);
        ((TransferConnection) state.Session).SetTargetFilePath("");
        state.Session.SetRequestPassword("");
        state.Session.y("");
        state.Session.SetTimeoutSetting(60);
        state.Session.SetStartOffset(0L);
        state.Session.SetTargetUrl("");
        state.Session.SetRequestUser("");
      }
      catch (ConnectionException) { }
    }
    public void Dispose() {
      if (state.Session != null) {
        state.Session.Dispose();
        state.Session = null;
      }
    }
    public void SetEventListener(IRangeSink listener) {
      state.Config = listener;
    }
    public string GetLastResponse() {
      return (string) state.Session.GetRequestAccept();
    }
    public void SetUsername(string value) {
      try {
        state.Session.SetRequestAccept(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public bool IsConnected() {
      return state.Session.GetSslEnabled();
    }
    public void SetSecure(bool value) {
      try {
        state.Session.SetSslEnabled(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetServerName() {
      return (string) ((TransferConnection) state.Session).GetLocalFilePath();
    }
    public void SetLocalPath(string value) {
      try {
        state.Session.D(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetContent() {
      return (string) state.Session.GetRequestAuthorization();
    }
    public void SetHost(string value) {
      try {
        state.Session.SetRequestAuthorization(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public int GetAuthType() {
      return state.Session.GetRequestAuthScheme();
    }
    public string GetAuthTypeName() {
      int authType;
      try {
        authType = GetAuthType();
        switch (authType) {
          case 0: return "BASIC";
          case 1: return "DIGEST";
          case 2: return "PROPRIETARY";
          case 3: return "NONE";
          case 4: return "NTLM";
          case 5: return "NEGOTIATE";
          case 6: return "OAUTH";
          default:
            throw new ConnectionException("The Enum value '" + authType + "' is invalid.");
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetAuthType(int value) {
      try {
        state.Session.SetRequestAuthScheme(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetAuthTypeName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        object name = EnumParser.TrimText<string>(value, 154, 147);
        if (name is string) {
          if (LookupTables.LookupTable331 == null) {
            var names = new Dictionary<string, int>(7);
            names.Add("BASIC", 0);
            names.Add("DIGEST", 1);
            names.Add("PROPRIETARY", 2);
            names.Add("NONE", 3);
            names.Add("NTLM", 4);
            names.Add("NEGOTIATE", 5);
            names.Add("OAUTH", 6);
            LookupTables.LookupTable331 = names;
          }
          int index;
          if (LookupTables.LookupTable331.TryGetValue((string) name, out index)) {
            switch (index) {
              case 0: {
                  SetAuthType(0);
                  return;
                }
              case 1: {
                  SetAuthType(1);
                  return;
                }
              case 2: {
                  SetAuthType(2);
                  return;
                }
              case 3: {
                  SetAuthType(3);
                  return;
                }
              case 4: {
                  SetAuthType(4);
                  return;
                }
              case 5: {
                  SetAuthType(5);
                  return;
                }
              case 6: {
                  SetAuthType(6);
                  return;
                }
            }
          }
        }
        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public bool IsAuthenticated() {
      return state.Session.IsSessionConnected();
    }
    public void SetKeepAlive(bool value) {
      try {
        state.Session.SetRequestConnected(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetDirectory() {
      return state.Session.Uo() as string;
    }
    public void SetDirectory(string value) {
      try {
        state.Session.Qd(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void RemoveHeader(int index) {
      BusException.RemoveItemAt<ArrayList>(state.Session.GetRequestCookies(), index, '̇', '́');
    }
    public void ClearHeaders() {
      ListClearer.ClearList<ArrayList>(state.Session.GetRequestCookies(), ' ', 's');
    }
    public void AppendEmptyHeader() {
      SessionHandler.CollectState<ArrayList, object>(state.Session.GetRequestCookies(), new Cookie(), 720, 693);
    }
    public void AddHeader(string name, string value) {
      SessionHandler.CollectState<ArrayList, object>(state.Session.GetRequestCookies(), new Cookie(name, value), 369, 276);
    }
    public int GetHeaderCount() {
      return Pop3Connection.CountItems<ArrayList>(state.Session.GetRequestCookies(), 644, 'ˈ');
    }
    public string GetHeaderName(int index) {
      return (string) ((Cookie) ListItemGetter.x<ArrayList>(state.Session.GetRequestCookies(), index, 'ȟ', 558)).GetDomain();
    }
    public string GetHeaderValue(int index) {
      return ((Cookie) ListItemGetter.x<ArrayList>(state.Session.GetRequestCookies(), index, 'V', 103)).GetExpires() as string;
    }
    public string GetHeaderText(int index) {
      return (string) ((Cookie) ListItemGetter.x<ArrayList>(state.Session.GetRequestCookies(), index, 'ɿ', 590)).GetName();
    }
    public void SetHeaderValue(int index, string value) {
      try {
        ((Cookie) ListItemGetter.x<ArrayList>(state.Session.GetRequestCookies(), index, 'ź', 331)).SetName(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetHeaderRaw(int index) {
      return ((Cookie) ListItemGetter.x<ArrayList>(state.Session.GetRequestCookies(), index, '̄', 821)).GetFrameworkLabel() as string;
    }
    public bool IsHeaderSet(int index) {
      return ((Cookie) ListItemGetter.x<ArrayList>(state.Session.GetRequestCookies(), index, 'ǡ', 464)).GetSecure();
    }
    public string GetHeaderTag(int index) {
      return (string) ((Cookie) ListItemGetter.x<ArrayList>(state.Session.GetRequestCookies(), index, '̵', 772)).GetValue();
    }
    public void SetHeaderName(int index, string value) {
      try {
        ((Cookie) ListItemGetter.x<ArrayList>(state.Session.GetRequestCookies(), index, 'æ', 215)).SetValue(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void ResetSession() {
      try {
        state.Session.ApplyFirewallSettings(new FirewallSettings());
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public bool IsProxyEnabled() {
      return state.Session.GetFirewallConfig().GetFrameworkLabel();
    }
    public void SetProxyEnabled(bool value) {
      try {
        state.Session.GetFirewallConfig().SetAutoDetect(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public int GetProxyType() {
      return state.Session.GetFirewallConfig().GetFirewallType();
    }
    public string GetProxyTypeName() {
      int proxyType;
      try {
        proxyType = GetProxyType();
        switch (proxyType) {
          case 0: return "NONE";
          case 1: return "TUNNEL";
          case 2: return "SOCKS4";
          case 3: return "SOCKS5";
          default:
            throw new ConnectionException("The Enum value '" + proxyType + "' is invalid.");
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetProxyType(int value) {
      try {
        state.Session.GetFirewallConfig().SetFirewallType(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetProxyTypeName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        object name = EnumParser.TrimText<string>(value, 61, 52);
        if (name is string) {
          if (((string) name).Equals("NONE")) {
            SetProxyType(0);
            return;
          }
          if (((string) name).Equals("TUNNEL")) {
            SetProxyType(1);
            return;
          }
          if (((string) name).Equals("SOCKS4")) {
            SetProxyType(2);
            return;
          }
          if (((string) name).Equals("SOCKS5")) {
            SetProxyType(3);
            return;
          }
        }
        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetProxyServer() {
      return state.Session.GetFirewallConfig().GetHost() as string;
    }
    public void SetProxyServer(string value) {
      try {
        state.Session.GetFirewallConfig().SetHost(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetProxyUser() {
      return state.Session.GetFirewallConfig().GetPassword() as string;
    }
    public void SetProxyUser(string value) {
      try {
        state.Session.GetFirewallConfig().SetPassword(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public int GetProxyPort() {
      return state.Session.GetFirewallConfig().GetPort();
    }
    public void SetProxyPort(int value) {
      try {
        state.Session.GetFirewallConfig().SetPort(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetProxyPassword() {
      return state.Session.GetFirewallConfig().GetUser() as string;
    }
    public void SetProxyPassword(string value) {
      try {
        state.Session.GetFirewallConfig().SetUser(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public int GetRedirectPolicy() {
      return state.Session.GetRedirectPolicy();
    }
    public string GetRedirectPolicyName() {
      int policy;
      try {
        policy = GetRedirectPolicy();
        switch (policy) {
          case 0: return "NEVER";
          case 1: return "ALWAYS";
          case 2: return "SAME_SCHEME";
          default:
            throw new ConnectionException("The Enum value '" + policy + "' is invalid.");
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetRedirectPolicy(int value) {
      try {
        state.Session.SetRedirectPolicy(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetRedirectPolicyName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        object name = EnumParser.TrimText<string>(value, 782, 775);
        if (name is string) {
          if (((string) name).Equals("NEVER")) {
            SetRedirectPolicy(0);
            return;
          }
          if (((string) name).Equals("ALWAYS")) {
            SetRedirectPolicy(1);
            return;
          }
          if (((string) name).Equals("SAME_SCHEME")) {
            SetRedirectPolicy(2);
            return;
          }
        }
        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetProxyBypass() {
      return state.Session.GetFrom() as string;
    }
    public void SetProxyBypass(string value) {
      try {
        state.Session.SetFrom(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetCertificate() {
      return state.Session.GetHttpMethod() as string;
    }
    public void SetCertificate(string value) {
      try {
        state.Session.SetHttpVerb(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public bool IsCompressed() {
      return state.Session.IsRequestIdle();
    }
    public string GetCharset() {
      return state.Session.GetRequestIfModifiedSince() as string;
    }
    public void SetCharset(string value) {
      try {
        state.Session.SetRequestIfModifiedSince(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetUserAgent() {
      return (string) ((TransferConnection) state.Session).GetTargetFilePath();
    }
    public void SetUserAgent(string value) {
      try {
        ((TransferConnection) state.Session).SetTargetFilePath(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetReferer() {
      return (string) state.Session.GetRangeHeader();
    }
    public void SetReferer(string value) {
      try {
        state.Session.SetRangeHeader(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetAcceptLanguage() {
      return (string) state.Session.GetExtraHeaders();
    }
    public void SetAcceptLanguage(string value) {
      try {
        state.Session.SetExtraHeaders(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public int GetCookieCount() {
      return Pop3Connection.CountItems<ArrayList>(state.Session.GetParameters(), 252, '°');
    }
    public string GetCookieValue(int index) {
      return (string) ((TextAccumulator2) ListItemGetter.x<ArrayList>(state.Session.GetParameters(), index, '̷', 774)).GetFrameworkLabel();
    }
    public void SetCookieValue(int index, string value) {
      try {
        ((TextAccumulator2) ListItemGetter.x<ArrayList>(state.Session.GetParameters(), index, 'Â', 243)).SetText(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetCookieName(int index) {
      return ((TextAccumulator2) ListItemGetter.x<ArrayList>(state.Session.GetParameters(), index, '˹', 712)).GetBuffer() as string;
    }
    public void SetCookieName(int index, string value) {
      try {
        ((TextAccumulator2) ListItemGetter.x<ArrayList>(state.Session.GetParameters(), index, 'Ɔ', 439)).SetBuffer(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetOrigin() {
      return state.Session.GetRequestPassword() as string;
    }
    public void SetOrigin(string value) {
      try {
        state.Session.SetRequestPassword(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public byte[] GetBodyBytes() {
      return state.Session.GetRequestPostData() as byte[];
    }
    public void SetBodyBytes(byte[] value) {
      try {
        state.Session.SetRequestPostData(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetBodyBytesRange(byte[] value, int offset, int length) {
      try {
        state.Session.SetRequestPostData(EncodingHelper.SliceBytes(value, offset, length));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetBodyText(string value) {
      try {
        state.Session.SetRequestPostData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetFormData() {
      return state.Session.GetPragma() as string;
    }
    public void SetFormData(string value) {
      try {
        state.Session.SetPragma(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void ClearFormFields() {
      try {
        state.Session.SetRequestProxy(new ProxySettings2());
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void AddFormField(string name, int port) {
      try {
        state.Session.SetRequestProxy(new ProxySettings2(name, port));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void AddFormFieldDetailed(string name, int port, string user, string password) {
      try {
        state.Session.SetRequestProxy(new ProxySettings2(name, port, user, password));
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public int GetSslVersion() {
      return state.Session.GetRequestProxy().GetFrameworkLabel();
    }
    public string GetSslVersionName() {
      int version;
      try {
        version = GetSslVersion();
        switch (version) {
          case 0: return "BASIC";
          case 1: return "DIGEST";
          case 2: return "PROPRIETARY";
          case 3: return "NONE";
          case 4: return "NTLM";
          case 5: return "NEGOTIATE";
          default:
            throw new ConnectionException("The Enum value '" + version + "' is invalid.");
        }
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetSslVersion(int value) {
      try {
        state.Session.GetRequestProxy().SetStatus(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetSslVersionName(string value) {
      try {
        if (value == null)
          throw new ConnectionException("The Enum string value can't be null.");
        object name = EnumParser.TrimText<string>(value, 651, 642);
        if (name is string) {
          if (LookupTables.LookupTable332 == null) {
            var names = new Dictionary<string, int>(6);
            names.Add("BASIC", 0);
            names.Add("DIGEST", 1);
            names.Add("PROPRIETARY", 2);
            names.Add("NONE", 3);
            names.Add("NTLM", 4);
            names.Add("NEGOTIATE", 5);
            LookupTables.LookupTable332 = names;
          }
          int index;
          if (LookupTables.LookupTable332.TryGetValue((string) name, out index)) {
            switch (index) {
              case 0: {
                  SetSslVersion(0);
                  return;
                }
              case 1: {
                  SetSslVersion(1);
                  return;
                }
              case 2: {
                  SetSslVersion(2);
                  return;
                }
              case 3: {
                  SetSslVersion(3);
                  return;
                }
              case 4: {
                  SetSslVersion(4);
                  return;
                }
              case 5: {
                  SetSslVersion(5);
                  return;
                }
            }
          }
        }
        throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public bool IsSslVerify() {
      return state.Session.GetRequestProxy().IsEnabled();
    }
    public void SetSslVerify(bool value) {
      try {
        state.Session.GetRequestProxy().SetEnabled(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetSslCertPath() {
      return state.Session.GetRequestProxy().GetPassword() as string;
    }
    public void SetSslCertPath(string value) {
      try {
        state.Session.GetRequestProxy().SetPassword(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public int GetSslPort() {
      return state.Session.GetRequestProxy().GetPort();
    }
    public void SetSslPort(int value) {
      try {
        state.Session.GetRequestProxy().SetPort(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetSslKeyPath() {
      return (string) state.Session.GetRequestProxy().GetServerUrl();
    }
    public void SetSslKeyPath(string value) {
      try {
        state.Session.GetRequestProxy().SetServerUrl(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetSslKeyPassword() {
      return (string) state.Session.GetRequestProxy().GetUserName();
    }
    public void SetSslKeyPassword(string value) {
      try {
        state.Session.GetRequestProxy().SetUserName(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetSslCipher() {
      return state.Session.U() as string;
    }
    public void SetSslCipher(string value) {
      try {
        state.Session.y(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetSslCiphers() {
      return state.Session.GetRequestReferer() as string;
    }
    public void SetSslCiphers(string value) {
      try {
        state.Session.SetRequestReferer(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetSslCaPath() {
      return state.Session.GetStatusLine() as string;
    }
    public int GetTimeout() {
      return state.Session.GetTimeoutSetting();
    }
    public void SetTimeout(int value) {
      try {
        state.Session.SetTimeoutSetting(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public byte[] GetSslCaBytes() {
      return state.Session.GetReceivedBytes() as byte[];
    }
    public long GetMaxSize() {
      return state.Session.GetStartOffset();
    }
    public void SetMaxSize(long value) {
      try {
        state.Session.SetStartOffset(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetBlockSize() {
      return state.Session.GetResponseHeaderText() as string;
    }
    public string GetIdentity() {
      return state.Session.GetTargetUrl() as string;
    }
    public void SetIdentity(string value) {
      try {
        state.Session.SetTargetUrl(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetStatus() {
      return state.Session.Ua() as string;
    }
    public void SetStatusHint(string value) {
      try {
        state.Session.yz(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public int GetBufferSize() {
      return state.Session.GetRequestBufferSize();
    }
    public void SetBufferSize(int value) {
      try {
        state.Session.SetRequestBufferSize(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetLocalAddress() {
      return state.Session.GetLocalAddress() as string;
    }
    public void SetLocalAddress(string value) {
      try {
        state.Session.SetLocalAddress(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetRemoteAddress() {
      return state.Session.GetPeerAddress() as string;
    }
    public void SetRemoteAddress(string value) {
      try {
        state.Session.SetRemoteAddress(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetDescription() {
      return (string) state.Session.GetRequestUser();
    }
    public void SetDescription(string value) {
      try {
        state.Session.SetRequestUser(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetParameter(string name, string value) {
      try {
        state.Session.h(name, value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public string GetParameter(string name) {
      try {
        return (string) state.Session.b(name);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetExtra(string value) {
      try {
        state.Session.DoDelete(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void Connect() {
      try {
        state.Session.ProcessEvents();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetProtocol(string value) {
      try {
        state.Session.DoGet(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetPath(string value) {
      try {
        state.Session.DoHead(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void Disconnect() {
      try {
        state.Session.Interrupt();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetStreamName(string value) {
      try {
        state.Session.DoPost(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void SetUrl(string value) {
      try {
        state.Session.DoPut(value);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void Close() {
      try {
        state.Session.ResetRequest();
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void UploadStream(System.IO.Stream stream) {
      try {
        state.Session.SetUploadStream((StreamWrapper) stream);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public void DownloadStream(System.IO.Stream stream) {
      try {
        state.Session.SetDownloadStream((StreamWrapper) stream);
      }
      catch (ConnectionException ex) {
        throw new ErrorCodeException(ex);
      }
    }
    public virtual void OnMessage(int code, string text) {
      if (state.Config != null)
        state.Config.OnNoteReceived(code, text);
    }
    public virtual void WriteRecord(string name, int code, string text) {
      if (state.Config != null)
        state.Config.OnTagUpdated(name, code, text);
    }
    public virtual void OnData(int code, string text) {
      if (state.Config != null)
        state.Config.OnNameChanged(code, text);
    }
    public virtual void ClearRow(int code) {
      if (state.Config != null)
        state.Config.OnCodeReceived(code);
    }
    public virtual void OnResult(int code, string text) {
      if (state.Config != null)
        state.Config.OnLabelChanged(code, text);
    }
    public virtual void WriteText(string name, string text) {
      if (state.Config != null)
        state.Config.OnPairReceived(name, text);
    }
    public virtual void OnFlags(string name, bool[] flags) {
      if (state.Config != null)
        state.Config.OnFlagsReceived(name, flags);
    }
    public virtual void OnDetails(string first, string second, string third, string fourth, string fifth, bool flag) {
      if (state.Config != null)
        state.Config.OnRecordReceived(first, second, third, fourth, fifth, flag);
    }
    public virtual void RemoveColumn(int code) {
      if (state.Config != null)
        state.Config.OnCountReceived(code);
    }
    public virtual void OnFile(string name, int code, string text) {
      if (state.Config != null)
        state.Config.OnValueReceived(name, code, text);
    }
    public virtual void WriteBlock(int code, long position, int length, byte[] data) {
      if (state.Config != null)
        state.Config.OnBlockReceived(code, position, length, data);
    }
    internal static bool PollSocket<T0>(T0 socket, int microSeconds, System.Net.Sockets.SelectMode mode, int key, char salt) where T0 : System.Net.Sockets.Socket {
      bool result = default;
      int round = 0;
      byte[] jumps = EdiConnectorSession.sharedBuffer;
      int[] columns = UpsertStatement.ColumnIndexes;
      int[] states = ConnectionInfo2.Table;
      for (int step = 0;;) {
        switch (step) {
          case 2:
          case 7:
            if (((key ^ salt) - 14 ^ round) == 0) {
              int next = columns[162];
              ByteTables.Lookup[287] = (byte) ((uint) ByteTables.Lookup[287] & (uint) DefaultBagAttributes.Defaults[113] & 105u);
              step = next - 5322;
            }
            else
              step = jumps[118];
            continue;
          case 3:
            round++;
            step = 5;
            continue;
          case 4:
          case 10:
            result = false;
            step = states[211] - 54133;
            continue;
          case 5:
          case 9:
            return result;
          case 6:
            step = 2;
            continue;
          case 8:
            result = socket.Poll(microSeconds, mode);
            step = 3;
            continue;
          default:
            round = 0;
            step = 2;
            continue;
        }
      }
    }
    internal static int TransferSocket<T0>(T0 socket, byte[] buffer, int offset, int size, System.Net.Sockets.SocketFlags flags, int key, char salt) where T0 : System.Net.Sockets.Socket {
      int result = default;
      int round = 0;
      char[] separators = ElementEnumerator.Separators;
      byte[] lookup = ByteTables.Lookup;
      char[] scratch = MelmeTro.ExcelportOps.WebStart.ScratchChars;
      for (int step = 0;;) {
        switch (step) {
          case 1:
          case 10:
            result = socket.Send(buffer, offset, size, flags);
            step = 7;
            continue;
          case 2:
            result = socket.Receive(buffer, offset, size, flags);
            step = 7;
            continue;
          case 3:
            return result;
          case 4:
            switch ((key ^ salt) - 14 ^ round) {
              case 0:
                step = lookup[327] - 68;
                break;
              case 1:
                step = 2;
                break;
              default:
                step = 8;
                break;
            }
            continue;
          case 5:
            step = scratch[24] - 48028;
            continue;
          case 7:
            round++;
            step = 3;
            continue;
          case 8:
            result = key;
            step = 7;
            continue;
          case 9:
            step = 7;
            continue;
          default:
            round = 0;
            step = separators[122] - 33142;
            continue;
        }
      }
    }
    internal static void SetEntryOptions<T0>(T0 entry, int options, char key, char salt) where T0 : nsoftware.Sys.Internal.Public.RASENTRY {
      int round = 0;
      int[] states = ConnectionInfo2.Table;
      char[] chars = CharHolder.Chars;
      byte[] resource = MelmeTro.src.switchPort_rst.ResourceBytes;
      for (int step = 9;;) {
        switch (step) {
          case 0:
            step = 1;
            continue;
          case 1:
          case 5:
          case 8:
            return;
          case 2:
          case 4:
          case 6:
            entry.dwfOptions = options;
            return;
          case 3:
            switch ((salt ^ key) - 14 ^ round) {
              case 0:
                step = chars[62] - 51511;
                break;
              default:
                step = 0;
                break;
            }
            continue;
          case 7:
            step = resource[446] - 183;
            continue;
          default:
            round = 0;
            step = states[338] - 6903;
            continue;
        }
      }
    }
    internal sealed class ConnectionState2 {
      internal string HostName;
      internal string UserName;
      internal int Port;
      internal int Timeout;
      internal ElementList LogWriter;
      internal string Password;
      internal byte[] Payload;
      internal FrameBuffer Socket;
      internal int RetryCount;
      internal int MaxRetries;
      internal int BufferSize;
      internal bool IsSecure;
      internal string CertificatePath;
      internal int LoadFlags;
      internal string ProxyHost;
      internal byte ProxyFlagA;
      internal byte ProxyFlagB;
      internal byte ProxyFlagC;
      internal string ServiceName;
      internal string DisplayName;
      internal byte OptionFlags;
      internal int StatusCode;
      internal bool IsEnabled;
      internal byte[] Token;
      internal ByteBuffer5 Options;
      internal ElementList Tracer;
      internal string ExtraData;
      internal ConnectionState2() {
      }
    }
  }
}
