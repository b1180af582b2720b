using System;
using System.Collections;
using System.Collections.Generic;

namespace QuadeRix
{
  /// <summary>
  /// Wraps one client and exposes its settings as flat get/set pairs. Setters and actions turn
  /// ConnectionException into ClientException. Most plain getters are not wrapped, so whatever they
  /// throw reaches the caller unchanged. It also implements IDocumentWriter by forwarding each
  /// client event to the attached owner.
  /// </summary>
  internal class ConnectionWrapper8 : IDocumentWriter, IDisposable
  {
    public const int Initial = 0;
    public const int Active = 1;
    public const int Closed = 2;

    /// <summary>
    /// Holds both the client (Context) and the event target (Connection). Every member reads
    /// through this one field, so replacing Context or Connection takes effect for all later calls.
    /// </summary>
    private LoadMemoryQuery.SessionContext session;

    public ConnectionWrapper8()
      : this(null)
    {
    }

    /// <summary>
    /// owner may be null. In that case events raised by the client are dropped by the forwarding
    /// methods at the bottom of the class until SetProxy attaches a handler.
    /// </summary>
    public ConnectionWrapper8(IEnvelopeWriter owner)
    {
      // The session is created before anything that can throw, so Dispose always has a session to
      // inspect.
      session = new LoadMemoryQuery.SessionContext();
      // Context stays null until the client is built. If that constructor throws, Context remains
      // null and Dispose skips it.
      session.Context = null;
      session.Connection = owner;
      // The initial values are applied in sequence. If any setter throws ConnectionException, the
      // rest are skipped and the exception is swallowed, so the wrapper is still returned with
      // whatever settings were applied so far.
      try
      {
        // This instance is passed twice, so the client reports back into this wrapper through both
        // of those parameters. The wrapper then relays the reports to session.Connection.
        session.Context = new SignedServiceClient(this, this);
        session.Context.SetAccessKeyId("");
        session.Context.SetApiVersion("");
        session.Context.SetCaching(true);
        // Same call as SetSslModeValue(0), so the SSL mode starts as "NEVER" in the mapping used
        // by GetSslModeName.
        session.Context.SetRedirectPolicy(0);
        ((TransferConnection)session.Context).SetTargetFilePath("");
        session.Context.SetSecretKey("");
        // Starts at 60. GetTimeoutSeconds and SetTimeoutSeconds read and change the same setting
        // later.
        session.Context.SetTimeout(60);
        // Same call SetBytesTransferred uses, so the counter starts at 0.
        session.Context.SetStartOffset(0L);
        session.Context.SetTargetUrl("");
        session.Context.SetFlag(true);
        ((MelmeTroSession)session.Context).SetStateValue("");
        session.Context.Store("");
      }
      catch (ConnectionException)
      {
      }
    }

    /// <summary>
    /// Releases the client and clears the reference, so a second Dispose call does nothing. The
    /// owner in session.Connection is left attached.
    /// </summary>
    public void Dispose()
    {
      if (session.Context != null)
      {
        session.Context.Dispose();
        session.Context = null;
      }
    }

    /// <summary>
    /// Only swaps the event target; the client keeps all its settings. Passing null stops event
    /// forwarding without raising an error.
    /// </summary>
    public void SetProxy(IEnvelopeWriter owner)
    {
      session.Connection = owner;
    }

    /// <summary>
    /// Reads the same setting that SetHost writes. Like the other plain getters, it is not wrapped
    /// in ClientException.
    /// </summary>
    public string GetHost()
    {
      return session.Context.AccessKeyId();
    }

    public void SetHost(string value)
    {
      try
      {
        session.Context.SetAccessKeyId(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetUserName()
    {
      return session.Context.ApiVersion();
    }

    public void SetUserName(string value)
    {
      try
      {
        session.Context.SetApiVersion(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetLocalFilePath()
    {
      return ((TransferConnection)session.Context).GetLocalFilePath();
    }

    public void SetLocalFilePath(string value)
    {
      try
      {
        ((TransferConnection)session.Context).SetLocalFilePath(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public bool GetUseSsl()
    {
      return session.Context.IsActive();
    }

    public void SetUseSsl(bool value)
    {
      try
      {
        session.Context.SetCaching(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public bool IsPassive()
    {
      return session.Context.IsSessionConnected();
    }

    public void SetPassive(bool value)
    {
      try
      {
        session.Context.SetRequestConnected(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetPassword()
    {
      return session.Context.Uo();
    }

    public void SetPassword(string value)
    {
      try
      {
        session.Context.Qd(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetTimeout(int index)
    {
      // Removes the cookie at index from the same list that AddCookie appends to. Later cookies
      // shift down one position, so indexes held by the caller move too.
      BusException.RemoveItemAt<ArrayList>(session.Context.GetRequestCookies(), index, '\u0303', '\u0345');
    }

    public void ClearCookies()
    {
      ListClearer.j<ArrayList>(session.Context.GetRequestCookies(), '\u038D', 'Ϟ');
    }

    /// <summary>
    /// Appends a cookie built with the parameterless constructor. Its index is GetCookieCount() - 1
    /// after the call.
    /// </summary>
    public void AddCookie()
    {
      SessionHandler.CollectState<ArrayList, object>(session.Context.GetRequestCookies(), new Cookie(), 760, 669);
    }

    public void AddCookie(string name, string value)
    {
      SessionHandler.CollectState<ArrayList, object>(session.Context.GetRequestCookies(), new Cookie(name, value), 409, 508);
    }

    public int GetCookieCount()
    {
      return Pop3Connection.CountItems<ArrayList>(session.Context.GetRequestCookies(), 170, 'æ');
    }

    /// <summary>
    /// The index addresses the list shared by all cookie accessors. Cookies are read back in the
    /// order they were added.
    /// </summary>
    public string GetCookieDomain(int index)
    {
      return ((Cookie)ListItemGetter.x<ArrayList>(session.Context.GetRequestCookies(), index, 'Ǟ', 495)).GetDomain();
    }

    public string GetCookieExpiration(int index)
    {
      return ((Cookie)ListItemGetter.x<ArrayList>(session.Context.GetRequestCookies(), index, 'Ȱ', 513)).GetExpires();
    }

    public string GetCookieName(int index)
    {
      return ((Cookie)ListItemGetter.x<ArrayList>(session.Context.GetRequestCookies(), index, 'ů', 350)).GetName();
    }

    public void SetCookieName(int index, string value)
    {
      try
      {
        ((Cookie)ListItemGetter.x<ArrayList>(session.Context.GetRequestCookies(), index, 'Ť', 341)).SetName(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetCookiePath(int index)
    {
      return ((Cookie)ListItemGetter.x<ArrayList>(session.Context.GetRequestCookies(), index, 'Ž', 332)).GetFrameworkLabel();
    }

    public bool GetCookieSecure(int index)
    {
      return ((Cookie)ListItemGetter.x<ArrayList>(session.Context.GetRequestCookies(), index, 'ʌ', 701)).GetSecure();
    }

    public string GetCookieValue(int index)
    {
      return ((Cookie)ListItemGetter.x<ArrayList>(session.Context.GetRequestCookies(), index, 'ɪ', 603)).GetValue();
    }

    public void SetCookieValue(int index, string value)
    {
      try
      {
        ((Cookie)ListItemGetter.x<ArrayList>(session.Context.GetRequestCookies(), index, '´', 133)).SetValue(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void ResetFirewall()
    {
      try
      {
        session.Context.ApplyFirewallSettings(new FirewallSettings());
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public bool GetFirewallAutoDetect()
    {
      return session.Context.GetFirewallConfig().GetFrameworkLabel();
    }

    public void SetFirewallAutoDetect(bool value)
    {
      try
      {
        session.Context.GetFirewallConfig().SetAutoDetect(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetProxyType()
    {
      return session.Context.GetFirewallConfig().GetFirewallType();
    }

    /// <summary>
    /// Maps the stored number to its name: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5. Any other stored
    /// value throws ClientException instead of returning a name.
    /// </summary>
    public string GetProxyTypeName()
    {
      try
      {
        int value = GetProxyType();
        switch (value)
        {
          case 0:
            return "NONE";
          case 1:
            return "TUNNEL";
          case 2:
            return "SOCKS4";
          case 3:
            return "SOCKS5";
          default:
            // Thrown inside the try so that the catch below converts it, and callers only ever see
            // ClientException.
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 583, 551));
        }
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetProxyTypeValue(int value)
    {
      try
      {
        session.Context.GetFirewallConfig().SetFirewallType(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Accepts only the four names that GetProxyTypeName returns, and stores the matching number
    /// through SetProxyTypeValue. The result round-trips: setting "SOCKS5" stores 3, which reads
    /// back as "SOCKS5".
    /// </summary>
    public void SetProxyTypeName(string value)
    {
      try
      {
        // Null is rejected before parsing, with its own message, so it is never confused with an
        // unknown name.
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        // The comparisons below run on this parsed item, not on the raw input. The error message,
        // however, quotes the raw value.
        string item = EnumParser.I<string>(value, 875, 866);
        // A null item skips every comparison and falls through to the invalid-value error.
        if (item != null)
        {
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "NONE", 'Β', 'ί'))
          {
            SetProxyTypeValue(0);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "TUNNEL", 'Ě', 'ħ'))
          {
            SetProxyTypeValue(1);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "SOCKS4", '¦', '\u009B'))
          {
            SetProxyTypeValue(2);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "SOCKS5", 'Ė', 'ī'))
          {
            SetProxyTypeValue(3);
            return;
          }
        }
        // Reached whenever no name matched. It is raised inside the try, so it is wrapped like any
        // other client error.
        throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetFirewallHost()
    {
      return session.Context.GetFirewallConfig().GetHost();
    }

    public void SetFirewallHost(string value)
    {
      try
      {
        session.Context.GetFirewallConfig().SetHost(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetFirewallPassword()
    {
      return session.Context.GetFirewallConfig().GetPassword();
    }

    public void SetFirewallPassword(string value)
    {
      try
      {
        session.Context.GetFirewallConfig().SetPassword(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetFirewallPort()
    {
      return session.Context.GetFirewallConfig().GetPort();
    }

    public void SetFirewallPort(int value)
    {
      try
      {
        session.Context.GetFirewallConfig().SetPort(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetFirewallUser()
    {
      return session.Context.GetFirewallConfig().GetUser();
    }

    public void SetFirewallUser(string value)
    {
      try
      {
        session.Context.GetFirewallConfig().SetUser(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetSslModeValue()
    {
      return session.Context.GetRedirectPolicy();
    }

    /// <summary>
    /// 0 NEVER, 1 ALWAYS, 2 SAME_SCHEME. The constructor stores 0, so a fresh wrapper reports
    /// "NEVER" unless an earlier initial setter threw.
    /// </summary>
    public string GetSslModeName()
    {
      try
      {
        int value = GetSslModeValue();
        switch (value)
        {
          case 0:
            return "NEVER";
          case 1:
            return "ALWAYS";
          case 2:
            return "SAME_SCHEME";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 724, 692));
        }
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetSslModeValue(int value)
    {
      try
      {
        session.Context.SetRedirectPolicy(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Names map to the same numbers GetSslModeName uses. Keep both lists in step when adding a
    /// mode.
    /// </summary>
    public void SetSslModeName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        string item = EnumParser.I<string>(value, 578, 587);
        if (item != null)
        {
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "NEVER", '\u0013', '.'))
          {
            SetSslModeValue(0);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "ALWAYS", 'ɐ', 'ɭ'))
          {
            SetSslModeValue(1);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "SAME_SCHEME", '´', '\u0089'))
          {
            SetSslModeValue(2);
            return;
          }
        }
        throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public bool IsIdle()
    {
      return session.Context.IsRequestIdle();
    }

    public string GetTargetFilePath()
    {
      return ((TransferConnection)session.Context).GetTargetFilePath();
    }

    public void SetTargetFilePath(string value)
    {
      try
      {
        ((TransferConnection)session.Context).SetTargetFilePath(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetLocalHost()
    {
      return session.Context.GetLocalHost();
    }

    public void SetLocalHost(string value)
    {
      try
      {
        session.Context.SetLocalHost(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetAttributeCount()
    {
      return Pop3Connection.CountItems<ArrayList>(session.Context.GetItems(), 1002, 'Φ');
    }

    public string GetAttributeName(int index)
    {
      return ((XmlAttribute)ListItemGetter.x<ArrayList>(session.Context.GetItems(), index, 'Â', 243)).GetName();
    }

    public void SetAttributeName(int index, string value)
    {
      try
      {
        ((XmlAttribute)ListItemGetter.x<ArrayList>(session.Context.GetItems(), index, 'Ŗ', 359)).SetName(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetAttributeValue(int index)
    {
      return ((XmlAttribute)ListItemGetter.x<ArrayList>(session.Context.GetItems(), index, '͵', 836)).GetValue();
    }

    public void SetAttributeValue(int index, string value)
    {
      try
      {
        ((XmlAttribute)ListItemGetter.x<ArrayList>(session.Context.GetItems(), index, 'ņ', 375)).SetValue(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetSystemType()
    {
      return session.Context.Payload();
    }

    public void SetSystemType(string value)
    {
      try
      {
        session.Context.SetPayload(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Removal shifts later parameters down one index. GetParameterName and GetParameterValue then
    /// see the new positions.
    /// </summary>
    public void RemoveParameter(int index)
    {
      BusException.RemoveItemAt<ArrayList>(session.Context.CommitMemory(), index, 'ǣ', 'ƥ');
    }

    public void ClearReadOnlyFlag()
    {
      ListClearer.j<ArrayList>(session.Context.CommitMemory(), '\u0357', '\u0304');
    }

    public void AddEmptyParameter()
    {
      SessionHandler.CollectState<ArrayList, object>(session.Context.CommitMemory(), new NameValuePair(), 467, 438);
    }

    /// <summary>
    /// Counts the entries in the same list that AddEmptyParameter appends to and RemoveParameter
    /// removes from. An empty list returns 0.
    /// </summary>
    public int GetResponseCode()
    {
      return Pop3Connection.CountItems<ArrayList>(session.Context.CommitMemory(), 900, 'ψ');
    }

    public string GetParameterName(int index)
    {
      return ((NameValuePair)ListItemGetter.x<ArrayList>(session.Context.CommitMemory(), index, 'Ϟ', 1007)).GetKey();
    }

    public string GetParameterValue(int index)
    {
      return ((NameValuePair)ListItemGetter.x<ArrayList>(session.Context.CommitMemory(), index, 'ͺ', 843)).GetValue();
    }

    public int GetResponseCount()
    {
      return Pop3Connection.CountItems<ArrayList>(session.Context.GetParameters(), 330, 'Ć');
    }

    public string GetPartName(int index)
    {
      return ((TextAccumulator2)ListItemGetter.x<ArrayList>(session.Context.GetParameters(), index, '?', 14)).GetFrameworkLabel();
    }

    public void SetPartName(int index, string value)
    {
      try
      {
        ((TextAccumulator2)ListItemGetter.x<ArrayList>(session.Context.GetParameters(), index, 'þ', 207)).SetText(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetPartValue(int index)
    {
      return ((TextAccumulator2)ListItemGetter.x<ArrayList>(session.Context.GetParameters(), index, 'Ǩ', 473)).GetBuffer();
    }

    public void SetPartValue(int index, string value)
    {
      try
      {
        ((TextAccumulator2)ListItemGetter.x<ArrayList>(session.Context.GetParameters(), index, 'ȥ', 532)).SetBuffer(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public byte[] GetRawCertificate()
    {
      return session.Context.GetRequestPostData();
    }

    public void SetRawCertificate(byte[] value)
    {
      try
      {
        session.Context.SetRequestPostData(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Passes only count bytes starting at offset. For example, offset 4 and count 10 of a 32-byte
    /// array stores bytes 4 through 13.
    /// </summary>
    public void SetRawCertificate(byte[] value, int offset, int count)
    {
      try
      {
        session.Context.SetRequestPostData(EncodingHelper.SliceBytes(value, offset, count));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Converts the text to bytes first and then stores it, exactly as the byte[] overload does.
    /// </summary>
    public void SetRawCertificateText(string value)
    {
      try
      {
        session.Context.SetRequestPostData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void ClearClientCertificate()
    {
      try
      {
        session.Context.SetRequestProxy(new ProxySettings2());
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void ConfigureProxy(string server, int port)
    {
      try
      {
        session.Context.SetRequestProxy(new ProxySettings2(server, port));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void ConfigureProxy(string server, int port, string user, string password)
    {
      try
      {
        session.Context.SetRequestProxy(new ProxySettings2(server, port, user, password));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetAuthMethod()
    {
      return session.Context.GetRequestProxy().GetFrameworkLabel();
    }

    /// <summary>
    /// 0 BASIC, 1 DIGEST, 2 PROPRIETARY, 3 NONE, 4 NTLM, 5 NEGOTIATE. "NONE" is 3, not 0, so it
    /// differs from the proxy and data-connection mappings.
    /// </summary>
    public string GetAuthTypeName()
    {
      try
      {
        int value = GetAuthMethod();
        switch (value)
        {
          case 0:
            return "BASIC";
          case 1:
            return "DIGEST";
          case 2:
            return "PROPRIETARY";
          case 3:
            return "NONE";
          case 4:
            return "NTLM";
          case 5:
            return "NEGOTIATE";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 992, 896));
        }
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetAuthTypeValue(int value)
    {
      try
      {
        session.Context.GetRequestProxy().SetStatus(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Uses a name-to-number dictionary instead of a chain of comparisons. The numbers must match
    /// the switch in GetAuthTypeName for names to round-trip.
    /// </summary>
    public void SetAuthTypeName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        string item = EnumParser.I<string>(value, 186, 179);
        if (item != null)
        {
          // The table is built the first time a non-null item reaches this point and is then
          // reused from a shared static field. Editing the names here only takes effect when the
          // table has not yet been built in the process.
          if (LookupTables.LookupTable004 == null)
          {
            Dictionary<string, int> names = new Dictionary<string, int>(6);
            names.Add("BASIC", 0);
            names.Add("DIGEST", 1);
            names.Add("PROPRIETARY", 2);
            names.Add("NONE", 3);
            names.Add("NTLM", 4);
            names.Add("NEGOTIATE", 5);
            LookupTables.LookupTable004 = names;
          }
          // Dictionary lookup is exact and case-sensitive by default, so only the spelling
          // produced by the parse above will match.
          int index;
          if (LookupTables.LookupTable004.TryGetValue(item, out index))
          {
            // Each case passes the same number it matched. Any value outside 0..5 falls out of the
            // switch to the invalid-value error.
            switch (index)
            {
              case 0: SetAuthTypeValue(0); return;
              case 1: SetAuthTypeValue(1); return;
              case 2: SetAuthTypeValue(2); return;
              case 3: SetAuthTypeValue(3); return;
              case 4: SetAuthTypeValue(4); return;
              case 5: SetAuthTypeValue(5); return;
            }
          }
        }
        // Reached for a null parse result, an unknown name, or an unmapped index.
        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0326', '\u032D'));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public bool GetIsAnonymous()
    {
      return session.Context.GetRequestProxy().IsEnabled();
    }

    public void SetIsAnonymous(bool value)
    {
      try
      {
        session.Context.GetRequestProxy().SetEnabled(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetCertificateSubject()
    {
      return session.Context.GetRequestProxy().GetPassword();
    }

    public void SetCertificateSubject(string value)
    {
      try
      {
        session.Context.GetRequestProxy().SetPassword(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetProtocolVersion()
    {
      return session.Context.GetRequestProxy().GetPort();
    }

    public void SetProtocolVersion(int value)
    {
      try
      {
        session.Context.GetRequestProxy().SetPort(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetSshKeyName()
    {
      return session.Context.GetRequestProxy().GetServerUrl();
    }

    public void SetSshKeyName(string value)
    {
      try
      {
        session.Context.GetRequestProxy().SetServerUrl(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Returns the number that GetDataConnectionModeName converts to text.
    /// </summary>
    public int GetKeepAliveInterval()
    {
      return session.Context.GetRequestProxy().GetMode();
    }

    /// <summary>
    /// 0 AUTOMATIC, 1 ALWAYS, 2 NEVER, 3 TUNNEL. This numbering differs from the SSL mode, where
    /// ALWAYS is 1 but NEVER is 0.
    /// </summary>
    public string GetDataConnectionModeName()
    {
      try
      {
        int value = this.GetKeepAliveInterval();
        switch (value)
        {
          case 0:
            return "AUTOMATIC";
          case 1:
            return "ALWAYS";
          case 2:
            return "NEVER";
          case 3:
            return "TUNNEL";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 250, 154));
        }
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetDataConnectionMode(int value)
    {
      try
      {
        session.Context.GetRequestProxy().SetMode(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Accepts the four names from GetDataConnectionModeName, follows the same null and parse rules
    /// as the other name setters, and writes through SetDataConnectionMode.
    /// </summary>
    public void SetDataConnectionModeName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        string item = EnumParser.I<string>(value, 634, 627);
        if (item != null)
        {
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "AUTOMATIC", '6', '\u000B'))
          {
            this.SetDataConnectionMode(0);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "ALWAYS", 'ʯ', 'ʒ'))
          {
            this.SetDataConnectionMode(1);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "NEVER", ')', '\u0014'))
          {
            this.SetDataConnectionMode(2);
            return;
          }
          if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(item, "TUNNEL", 'ɱ', 'Ɍ'))
          {
            this.SetDataConnectionMode(3);
            return;
          }
        }
        throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetSshPassphrase()
    {
      return session.Context.GetRequestProxy().GetUserName();
    }

    public void SetSshPassphrase(string value)
    {
      try
      {
        session.Context.GetRequestProxy().SetUserName(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetRemoteDirectory()
    {
      return session.Context.SecretKey();
    }

    public void SetRemoteDirectory(string value)
    {
      try
      {
        session.Context.SetSecretKey(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void ClearCertificate()
    {
      try
      {
        session.Context.SetTrustedServerCertificate(new CertificateRecord());
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetCertificateFile(string value)
    {
      try
      {
        session.Context.SetTrustedServerCertificate(new CertificateRecord(value));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// The array is copied before it is handed over, so later changes to the caller's array do not
    /// reach the stored certificate. Null is passed through as null.
    /// </summary>
    public void SetCertificateBytes(byte[] value)
    {
      try
      {
        session.Context.SetTrustedServerCertificate(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 411, 'Ɩ') : null));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Replaces the whole certificate record rather than changing individual fields. The storeType
    /// numbers are the ones named in GetKeyStoreTypeName.
    /// </summary>
    public void LoadCertificate(int storeType, string store, string password, string subject)
    {
      try
      {
        session.Context.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void LoadCertificate(int storeType, string store, string password, byte[] encoded)
    {
      try
      {
        session.Context.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 216, 'Õ') : null));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void LoadCertificate(int storeType, byte[] store, string password, string subject)
    {
      try
      {
        session.Context.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 32, '-') : null, password, subject));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Both byte arrays are copied independently. Either one may be null, and the other is still
    /// copied.
    /// </summary>
    public void LoadCertificate(int storeType, byte[] store, string password, byte[] encoded)
    {
      try
      {
        session.Context.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 815, '\u0322') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 249, 'ô') : null));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetCertificateAlias()
    {
      return session.Context.GetTrustedServerCertificate().GetValidFromText();
    }

    public byte[] GetCertificateData()
    {
      return session.Context.GetTrustedServerCertificate().GetExportData();
    }

    /// <summary>
    /// Loads into the existing certificate object instead of replacing the record. The input is
    /// copied first, as in the record setters.
    /// </summary>
    public void SetCertificateData(byte[] value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 286, 'ē') : null);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetCertificateData(byte[] value, int offset, int count)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetCertificateDataText(string value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetCertificateValidTo()
    {
      return session.Context.GetTrustedServerCertificate().GetValidToText();
    }

    public string GetCertificateUsage()
    {
      return session.Context.GetTrustedServerCertificate().GetEnhancedKeyUsage();
    }

    public void SetCertificateUsage(string value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetCertificateFingerprint()
    {
      return session.Context.GetTrustedServerCertificate().GetSshPublicKey();
    }

    public string GetCertificateSerialNumber()
    {
      return session.Context.GetTrustedServerCertificate().GetSerialNumber();
    }

    public string GetCertificateText()
    {
      return session.Context.GetTrustedServerCertificate().GetTextData();
    }

    public bool GetCertificateHasPrivateKey()
    {
      return session.Context.GetTrustedServerCertificate().HasPrivateKey();
    }

    public string GetCertificateKeyContainer()
    {
      return session.Context.GetTrustedServerCertificate().GetKeyContainer();
    }

    public string GetCertificateCharData()
    {
      return session.Context.GetTrustedServerCertificate().GetCharData();
    }

    public string GetCertificateKeyAlgorithm()
    {
      return session.Context.GetTrustedServerCertificate().GetKeyAlgorithmName();
    }

    public void SetCertificateKeyAlgorithm(string value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().SetKeyAlgorithm(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetCertificateVersion()
    {
      return session.Context.GetTrustedServerCertificate().GetVersion();
    }

    public string GetCertificateFriendlyName()
    {
      return session.Context.GetTrustedServerCertificate().GetFriendlyName();
    }

    public string GetCertificateSubjectSummary()
    {
      return session.Context.GetTrustedServerCertificate().GetSubjectSummary();
    }

    public byte[] GetCertificateStoreBytes()
    {
      return session.Context.GetTrustedServerCertificate().GetStoreBytes();
    }

    public void SetCertificateStoreBytes(byte[] value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 790, '\u031B') : null);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetCertificateStoreBytes(byte[] value, int offset, int count)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetCertificateStoreBytesText(string value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetCertificateStorePath()
    {
      return session.Context.GetTrustedServerCertificate().GetDotNetLabelText();
    }

    public void SetCertificateStorePath(string value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().SetStorePath(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetKeyStoreType()
    {
      return session.Context.GetTrustedServerCertificate().GetStoreType();
    }

    /// <summary>
    /// 0 through 17, from USER to XMLBLOB. The signing and server certificate store types use the
    /// same table. Values outside 0..17 throw ClientException.
    /// </summary>
    public string GetKeyStoreTypeName()
    {
      try
      {
        int value = this.GetKeyStoreType();
        switch (value)
        {
          case 0:
            return "USER";
          case 1:
            return "MACHINE";
          case 2:
            return "PFXFILE";
          case 3:
            return "PFXBLOB";
          case 4:
            return "JKSFILE";
          case 5:
            return "JKSBLOB";
          case 6:
            return "PEMKEY_FILE";
          case 7:
            return "PEMKEY_BLOB";
          case 8:
            return "PUBLIC_KEY_FILE";
          case 9:
            return "PUBLIC_KEY_BLOB";
          case 10:
            return "SSHPUBLIC_KEY_BLOB";
          case 11:
            return "P7BFILE";
          case 12:
            return "P7BBLOB";
          case 13:
            return "SSHPUBLIC_KEY_FILE";
          case 14:
            return "PPKFILE";
          case 15:
            return "PPKBLOB";
          case 16:
            return "XMLFILE";
          case 17:
            return "XMLBLOB";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 369, 273));
        }
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetKeyStoreType(int value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().SetStoreType(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetKeyStoreTypeName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        string item = EnumParser.I<string>(value, 615, 622);
        if (item != null)
        {
          // Lazily built shared table, like the auth-type table. It must list the names in the
          // same numeric order as the switch in GetKeyStoreTypeName.
          if (LookupTables.LookupTable005 == null)
          {
            Dictionary<string, int> names = new Dictionary<string, int>(18);
            names.Add("USER", 0);
            names.Add("MACHINE", 1);
            names.Add("PFXFILE", 2);
            names.Add("PFXBLOB", 3);
            names.Add("JKSFILE", 4);
            names.Add("JKSBLOB", 5);
            names.Add("PEMKEY_FILE", 6);
            names.Add("PEMKEY_BLOB", 7);
            names.Add("PUBLIC_KEY_FILE", 8);
            names.Add("PUBLIC_KEY_BLOB", 9);
            names.Add("SSHPUBLIC_KEY_BLOB", 10);
            names.Add("P7BFILE", 11);
            names.Add("P7BBLOB", 12);
            names.Add("SSHPUBLIC_KEY_FILE", 13);
            names.Add("PPKFILE", 14);
            names.Add("PPKBLOB", 15);
            names.Add("XMLFILE", 16);
            names.Add("XMLBLOB", 17);
            LookupTables.LookupTable005 = names;
          }
          int index;
          if (LookupTables.LookupTable005.TryGetValue(item, out index))
          {
            switch (index)
            {
              case 0: SetKeyStoreType(0); return;
              case 1: SetKeyStoreType(1); return;
              case 2: SetKeyStoreType(2); return;
              case 3: SetKeyStoreType(3); return;
              case 4: SetKeyStoreType(4); return;
              case 5: SetKeyStoreType(5); return;
              case 6: SetKeyStoreType(6); return;
              case 7: SetKeyStoreType(7); return;
              case 8: SetKeyStoreType(8); return;
              case 9: SetKeyStoreType(9); return;
              case 10: SetKeyStoreType(10); return;
              case 11: SetKeyStoreType(11); return;
              case 12: SetKeyStoreType(12); return;
              case 13: SetKeyStoreType(13); return;
              case 14: SetKeyStoreType(14); return;
              case 15: SetKeyStoreType(15); return;
              case 16: SetKeyStoreType(16); return;
              case 17: SetKeyStoreType(17); return;
            }
          }
        }
        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ʈ', 'ƥ'));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetCertificateSubjectName()
    {
      return session.Context.GetTrustedServerCertificate().GetSubjectName();
    }

    public void SetCertificateSubjectName(string value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().LoadBySubject(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetCertificateAltName()
    {
      return session.Context.GetTrustedServerCertificate().GetSubjectAltNameText();
    }

    public string GetCertificateThumbprint()
    {
      return session.Context.GetTrustedServerCertificate().GetThumbprintText();
    }

    public string GetCertificateIssuer()
    {
      return session.Context.GetTrustedServerCertificate().GetIssuerText();
    }

    public string GetCertificateKeyUsage()
    {
      return session.Context.GetTrustedServerCertificate().GetKeyUsageText();
    }

    public void SetCertificateKeyUsage(string value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().SetKeyUsageText(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetCertificateKeyUsageFlags()
    {
      return session.Context.GetTrustedServerCertificate().GetKeyUsageFlags();
    }

    public void SetCertificateKeyUsageFlags(int value)
    {
      try
      {
        session.Context.GetTrustedServerCertificate().SetKeyUsageFlags(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetCertificatePrivateKeyName()
    {
      return session.Context.GetTrustedServerCertificate().GetPrivateKeyName();
    }

    public void ClearSigningCertificate()
    {
      try
      {
        session.Context.SetSslClientCertificate(new CertificateRecord());
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetSigningCertificateFile(string value)
    {
      try
      {
        session.Context.SetSslClientCertificate(new CertificateRecord(value));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetSigningCertificateBytes(byte[] value)
    {
      try
      {
        session.Context.SetSslClientCertificate(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 1000, 'ϥ') : null));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void LoadSigningCertificate(int storeType, string store, string password, string subject)
    {
      try
      {
        session.Context.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void LoadSigningCertificate(int storeType, string store, string password, byte[] encoded)
    {
      try
      {
        session.Context.SetSslClientCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 136, '\u0085') : null));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void LoadSigningCertificate(int storeType, byte[] store, string password, string subject)
    {
      try
      {
        session.Context.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 698, 'ʷ') : null, password, subject));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void LoadSigningCertificate(int storeType, byte[] store, string password, byte[] encoded)
    {
      try
      {
        session.Context.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 40, '%') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 958, 'γ') : null));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetSigningCertificateValidFrom()
    {
      return session.Context.GetSslClientCertificate().GetValidFromText();
    }

    public byte[] GetSigningCertificateData()
    {
      return session.Context.GetSslClientCertificate().GetExportData();
    }

    public void SetSigningCertificateData(byte[] value)
    {
      try
      {
        session.Context.GetSslClientCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 632, 'ɵ') : null);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetSigningCertificateData(byte[] value, int offset, int count)
    {
      try
      {
        session.Context.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetSigningCertificateDataText(string value)
    {
      try
      {
        session.Context.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetSigningCertificateValidTo()
    {
      return session.Context.GetSslClientCertificate().GetValidToText();
    }

    public string GetSigningCertificateUsage()
    {
      return session.Context.GetSslClientCertificate().GetEnhancedKeyUsage();
    }

    public void SetSigningCertificateUsage(string value)
    {
      try
      {
        session.Context.GetSslClientCertificate().SetEnhancedKeyUsage(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetSigningCertificateFingerprint()
    {
      return session.Context.GetSslClientCertificate().GetSshPublicKey();
    }

    public string GetSigningCertificateSerialNumber()
    {
      return session.Context.GetSslClientCertificate().GetSerialNumber();
    }

    public string GetSigningCertificateText()
    {
      return session.Context.GetSslClientCertificate().GetTextData();
    }

    public bool GetSigningCertificateHasPrivateKey()
    {
      return session.Context.GetSslClientCertificate().HasPrivateKey();
    }

    public string GetSigningCertificateKeyContainer()
    {
      return session.Context.GetSslClientCertificate().GetKeyContainer();
    }

    public string GetSigningCertificateCharData()
    {
      return session.Context.GetSslClientCertificate().GetCharData();
    }

    public string GetSigningCertificateKeyAlgorithm()
    {
      return session.Context.GetSslClientCertificate().GetKeyAlgorithmName();
    }

    public void SetSigningCertificateKeyAlgorithm(string value)
    {
      try
      {
        session.Context.GetSslClientCertificate().SetKeyAlgorithm(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetSigningCertificateVersion()
    {
      return session.Context.GetSslClientCertificate().GetVersion();
    }

    public string GetSigningCertificateFriendlyName()
    {
      return session.Context.GetSslClientCertificate().GetFriendlyName();
    }

    public string GetSigningCertificateSubjectSummary()
    {
      return session.Context.GetSslClientCertificate().GetSubjectSummary();
    }

    public byte[] GetSigningCertificateStoreBytes()
    {
      return session.Context.GetSslClientCertificate().GetStoreBytes();
    }

    public void SetSigningCertificateStoreBytes(byte[] value)
    {
      try
      {
        session.Context.GetSslClientCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 185, '´') : null);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetSigningCertificateStoreBytes(byte[] value, int offset, int count)
    {
      try
      {
        session.Context.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetSigningCertificateStoreBytesText(string value)
    {
      try
      {
        session.Context.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetSigningCertificateStorePath()
    {
      return session.Context.GetSslClientCertificate().GetDotNetLabelText();
    }

    public void SetSigningCertificateStorePath(string value)
    {
      try
      {
        session.Context.GetSslClientCertificate().SetStorePath(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetKeyStoreFormat()
    {
      return session.Context.GetSslClientCertificate().GetStoreType();
    }

    public string GetKeyStoreFormatName()
    {
      try
      {
        int value = GetKeyStoreFormat();
        switch (value)
        {
          case 0:
            return "USER";
          case 1:
            return "MACHINE";
          case 2:
            return "PFXFILE";
          case 3:
            return "PFXBLOB";
          case 4:
            return "JKSFILE";
          case 5:
            return "JKSBLOB";
          case 6:
            return "PEMKEY_FILE";
          case 7:
            return "PEMKEY_BLOB";
          case 8:
            return "PUBLIC_KEY_FILE";
          case 9:
            return "PUBLIC_KEY_BLOB";
          case 10:
            return "SSHPUBLIC_KEY_BLOB";
          case 11:
            return "P7BFILE";
          case 12:
            return "P7BBLOB";
          case 13:
            return "SSHPUBLIC_KEY_FILE";
          case 14:
            return "PPKFILE";
          case 15:
            return "PPKBLOB";
          case 16:
            return "XMLFILE";
          case 17:
            return "XMLBLOB";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 742, 646));
        }
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetKeyStoreFormat(int value)
    {
      try
      {
        session.Context.GetSslClientCertificate().SetStoreType(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetKeyStoreFormatName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        string item = EnumParser.I<string>(value, 220, 213);
        if (item != null)
        {
          // A separate shared table with the same 18 entries as the client certificate table.
          // Changing one does not change the other.
          if (LookupTables.LookupTable006 == null)
          {
            Dictionary<string, int> names = new Dictionary<string, int>(18);
            names.Add("USER", 0);
            names.Add("MACHINE", 1);
            names.Add("PFXFILE", 2);
            names.Add("PFXBLOB", 3);
            names.Add("JKSFILE", 4);
            names.Add("JKSBLOB", 5);
            names.Add("PEMKEY_FILE", 6);
            names.Add("PEMKEY_BLOB", 7);
            names.Add("PUBLIC_KEY_FILE", 8);
            names.Add("PUBLIC_KEY_BLOB", 9);
            names.Add("SSHPUBLIC_KEY_BLOB", 10);
            names.Add("P7BFILE", 11);
            names.Add("P7BBLOB", 12);
            names.Add("SSHPUBLIC_KEY_FILE", 13);
            names.Add("PPKFILE", 14);
            names.Add("PPKBLOB", 15);
            names.Add("XMLFILE", 16);
            names.Add("XMLBLOB", 17);
            LookupTables.LookupTable006 = names;
          }
          int index;
          if (LookupTables.LookupTable006.TryGetValue(item, out index))
          {
            switch (index)
            {
              case 0: SetKeyStoreFormat(0); return;
              case 1: SetKeyStoreFormat(1); return;
              case 2: SetKeyStoreFormat(2); return;
              case 3: SetKeyStoreFormat(3); return;
              case 4: SetKeyStoreFormat(4); return;
              case 5: SetKeyStoreFormat(5); return;
              case 6: SetKeyStoreFormat(6); return;
              case 7: SetKeyStoreFormat(7); return;
              case 8: SetKeyStoreFormat(8); return;
              case 9: SetKeyStoreFormat(9); return;
              case 10: SetKeyStoreFormat(10); return;
              case 11: SetKeyStoreFormat(11); return;
              case 12: SetKeyStoreFormat(12); return;
              case 13: SetKeyStoreFormat(13); return;
              case 14: SetKeyStoreFormat(14); return;
              case 15: SetKeyStoreFormat(15); return;
              case 16: SetKeyStoreFormat(16); return;
              case 17: SetKeyStoreFormat(17); return;
            }
          }
        }
        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ˍ', 'ˆ'));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetSigningCertificateSubjectName()
    {
      return session.Context.GetSslClientCertificate().GetSubjectName();
    }

    public void SetSigningCertificateSubjectName(string value)
    {
      try
      {
        session.Context.GetSslClientCertificate().LoadBySubject(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetSigningCertificateAltName()
    {
      return session.Context.GetSslClientCertificate().GetSubjectAltNameText();
    }

    public string GetSigningCertificateThumbprint()
    {
      return session.Context.GetSslClientCertificate().GetThumbprintText();
    }

    public string GetSigningCertificateIssuer()
    {
      return session.Context.GetSslClientCertificate().GetIssuerText();
    }

    public string GetSigningCertificateKeyUsage()
    {
      return session.Context.GetSslClientCertificate().GetKeyUsageText();
    }

    public void SetSigningCertificateKeyUsage(string value)
    {
      try
      {
        session.Context.GetSslClientCertificate().SetKeyUsageText(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetSigningCertificateKeyUsageFlags()
    {
      return session.Context.GetSslClientCertificate().GetKeyUsageFlags();
    }

    public void SetSigningCertificateKeyUsageFlags(int value)
    {
      try
      {
        session.Context.GetSslClientCertificate().SetKeyUsageFlags(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetSigningCertificatePrivateKeyName()
    {
      return session.Context.GetSslClientCertificate().GetPrivateKeyName();
    }

    public string GetServerCertificateValidFrom()
    {
      return session.Context.GetPeerCertificate().GetValidFromText();
    }

    public byte[] GetServerCertificateData()
    {
      return session.Context.GetPeerCertificate().GetExportData();
    }

    public void SetServerCertificateData(byte[] value)
    {
      try
      {
        session.Context.GetPeerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 535, 'Ț') : null);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetServerCertificateData(byte[] value, int offset, int count)
    {
      try
      {
        session.Context.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, count));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetServerCertificateDataText(string value)
    {
      try
      {
        session.Context.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetServerCertificateValidTo()
    {
      return session.Context.GetPeerCertificate().GetValidToText();
    }

    public string GetServerCertificateUsage()
    {
      return session.Context.GetPeerCertificate().GetEnhancedKeyUsage();
    }

    public void SetServerCertificateUsage(string value)
    {
      try
      {
        session.Context.GetPeerCertificate().SetEnhancedKeyUsage(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetServerCertificateFingerprint()
    {
      return session.Context.GetPeerCertificate().GetSshPublicKey();
    }

    public string GetServerCertificateSerialNumber()
    {
      return session.Context.GetPeerCertificate().GetSerialNumber();
    }

    public string GetServerCertificateText()
    {
      return session.Context.GetPeerCertificate().GetTextData();
    }

    public bool GetServerCertificateHasPrivateKey()
    {
      return session.Context.GetPeerCertificate().HasPrivateKey();
    }

    public string GetServerCertificateKeyContainer()
    {
      return session.Context.GetPeerCertificate().GetKeyContainer();
    }

    public string GetServerCertificateCharData()
    {
      return session.Context.GetPeerCertificate().GetCharData();
    }

    public string GetServerCertificateKeyAlgorithm()
    {
      return session.Context.GetPeerCertificate().GetKeyAlgorithmName();
    }

    public void SetServerCertificateKeyAlgorithm(string value)
    {
      try
      {
        session.Context.GetPeerCertificate().SetKeyAlgorithm(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetServerCertificateVersion()
    {
      return session.Context.GetPeerCertificate().GetVersion();
    }

    public string GetServerCertificateFriendlyName()
    {
      return session.Context.GetPeerCertificate().GetFriendlyName();
    }

    public string GetServerCertificateSubjectSummary()
    {
      return session.Context.GetPeerCertificate().GetSubjectSummary();
    }

    public byte[] GetServerCertificateStoreBytes()
    {
      return session.Context.GetPeerCertificate().GetStoreBytes();
    }

    public void SetServerCertificateStoreBytes(byte[] value)
    {
      try
      {
        session.Context.GetPeerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 880, 'ͽ') : null);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetServerCertificateStoreBytes(byte[] value, int offset, int count)
    {
      try
      {
        session.Context.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, count));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetServerCertificateStoreBytesText(string value)
    {
      try
      {
        session.Context.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetServerCertificateStorePath()
    {
      return session.Context.GetPeerCertificate().GetDotNetLabelText();
    }

    public void SetServerCertificateStorePath(string value)
    {
      try
      {
        session.Context.GetPeerCertificate().SetStorePath(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetCertStoreType()
    {
      return session.Context.GetPeerCertificate().GetStoreType();
    }

    /// <summary>
    /// Same 0..17 mapping as GetKeyStoreTypeName, applied to the server certificate's store type.
    /// </summary>
    public string GetCertificateStoreName()
    {
      try
      {
        int value = this.GetCertStoreType();
        switch (value)
        {
          case 0:
            return "USER";
          case 1:
            return "MACHINE";
          case 2:
            return "PFXFILE";
          case 3:
            return "PFXBLOB";
          case 4:
            return "JKSFILE";
          case 5:
            return "JKSBLOB";
          case 6:
            return "PEMKEY_FILE";
          case 7:
            return "PEMKEY_BLOB";
          case 8:
            return "PUBLIC_KEY_FILE";
          case 9:
            return "PUBLIC_KEY_BLOB";
          case 10:
            return "SSHPUBLIC_KEY_BLOB";
          case 11:
            return "P7BFILE";
          case 12:
            return "P7BBLOB";
          case 13:
            return "SSHPUBLIC_KEY_FILE";
          case 14:
            return "PPKFILE";
          case 15:
            return "PPKBLOB";
          case 16:
            return "XMLFILE";
          case 17:
            return "XMLBLOB";
          default:
            throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 40, 72));
        }
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetCertificateStoreType(int value)
    {
      try
      {
        session.Context.GetPeerCertificate().SetStoreType(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void SetCertificateStoreName(string value)
    {
      try
      {
        if (value == null)
        {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        string item = EnumParser.I<string>(value, 699, 690);
        if (item != null)
        {
          // A third copy of the store-type names, used for the server certificate. Keep it equal
          // to the other two and to GetCertificateStoreName.
          if (LookupTables.LookupTable007 == null)
          {
            Dictionary<string, int> names = new Dictionary<string, int>(18);
            names.Add("USER", 0);
            names.Add("MACHINE", 1);
            names.Add("PFXFILE", 2);
            names.Add("PFXBLOB", 3);
            names.Add("JKSFILE", 4);
            names.Add("JKSBLOB", 5);
            names.Add("PEMKEY_FILE", 6);
            names.Add("PEMKEY_BLOB", 7);
            names.Add("PUBLIC_KEY_FILE", 8);
            names.Add("PUBLIC_KEY_BLOB", 9);
            names.Add("SSHPUBLIC_KEY_BLOB", 10);
            names.Add("P7BFILE", 11);
            names.Add("P7BBLOB", 12);
            names.Add("SSHPUBLIC_KEY_FILE", 13);
            names.Add("PPKFILE", 14);
            names.Add("PPKBLOB", 15);
            names.Add("XMLFILE", 16);
            names.Add("XMLBLOB", 17);
            LookupTables.LookupTable007 = names;
          }
          int index;
          if (LookupTables.LookupTable007.TryGetValue(item, out index))
          {
            switch (index)
            {
              case 0: SetCertificateStoreType(0); return;
              case 1: SetCertificateStoreType(1); return;
              case 2: SetCertificateStoreType(2); return;
              case 3: SetCertificateStoreType(3); return;
              case 4: SetCertificateStoreType(4); return;
              case 5: SetCertificateStoreType(5); return;
              case 6: SetCertificateStoreType(6); return;
              case 7: SetCertificateStoreType(7); return;
              case 8: SetCertificateStoreType(8); return;
              case 9: SetCertificateStoreType(9); return;
              case 10: SetCertificateStoreType(10); return;
              case 11: SetCertificateStoreType(11); return;
              case 12: SetCertificateStoreType(12); return;
              case 13: SetCertificateStoreType(13); return;
              case 14: SetCertificateStoreType(14); return;
              case 15: SetCertificateStoreType(15); return;
              case 16: SetCertificateStoreType(16); return;
              case 17: SetCertificateStoreType(17); return;
            }
          }
        }
        throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u0305', '\u030E'));
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetServerCertificateSubjectName()
    {
      return session.Context.GetPeerCertificate().GetSubjectName();
    }

    public void SetServerCertificateSubjectName(string value)
    {
      try
      {
        session.Context.GetPeerCertificate().LoadBySubject(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetServerCertificateAltName()
    {
      return session.Context.GetPeerCertificate().GetSubjectAltNameText();
    }

    public string GetServerCertificateThumbprint()
    {
      return session.Context.GetPeerCertificate().GetThumbprintText();
    }

    public string GetServerCertificateIssuer()
    {
      return session.Context.GetPeerCertificate().GetIssuerText();
    }

    public string GetServerCertificateKeyUsage()
    {
      return session.Context.GetPeerCertificate().GetKeyUsageText();
    }

    public void SetServerCertificateKeyUsage(string value)
    {
      try
      {
        session.Context.GetPeerCertificate().SetKeyUsageText(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetServerCertificateKeyUsageFlags()
    {
      return session.Context.GetPeerCertificate().GetKeyUsageFlags();
    }

    public void SetServerCertificateKeyUsageFlags(int value)
    {
      try
      {
        session.Context.GetPeerCertificate().SetKeyUsageFlags(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetServerCertificatePrivateKeyName()
    {
      return session.Context.GetPeerCertificate().GetPrivateKeyName();
    }

    public string GetResponseStatus()
    {
      return session.Context.GetStatusLine();
    }

    public int GetTimeoutSeconds()
    {
      return session.Context.GetTimeoutSeconds();
    }

    public void SetTimeoutSeconds(int value)
    {
      try
      {
        session.Context.SetTimeout(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public byte[] GetTransferredData()
    {
      return session.Context.GetReceivedBytes();
    }

    public long GetBytesTransferred()
    {
      return session.Context.GetStartOffset();
    }

    /// <summary>
    /// Same setting the constructor initialises to 0.
    /// </summary>
    public void SetBytesTransferred(long value)
    {
      try
      {
        session.Context.SetStartOffset(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetCurrentDirectory()
    {
      return session.Context.GetResponseHeaderText();
    }

    public string GetUserAgent()
    {
      return session.Context.GetTargetUrl();
    }

    public void SetUserAgent(string value)
    {
      try
      {
        session.Context.SetTargetUrl(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public bool GetIsConnected()
    {
      return session.Context.HasPendingData();
    }

    /// <summary>
    /// Same flag the constructor sets to true.
    /// </summary>
    public void SetIsConnected(bool value)
    {
      try
      {
        session.Context.SetFlag(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public int GetCommandCount()
    {
      return Pop3Connection.CountItems<ArrayList>(session.Context.GetAttachments(), 755, 'ʿ');
    }

    public string GetCommandName(int index)
    {
      return ((PropertyEntry)ListItemGetter.x<ArrayList>(session.Context.GetAttachments(), index, 'Ƙ', 425)).GetKey();
    }

    public string GetCommandValue(int index)
    {
      return ((PropertyEntry)ListItemGetter.x<ArrayList>(session.Context.GetAttachments(), index, 'Ĉ', 313)).GetValue();
    }

    public string GetCommandPrefix(int index)
    {
      return ((PropertyEntry)ListItemGetter.x<ArrayList>(session.Context.GetAttachments(), index, 'ų', 322)).GetPrefix();
    }

    public string GetCommandContent(int index)
    {
      return ((PropertyEntry)ListItemGetter.x<ArrayList>(session.Context.GetAttachments(), index, 'Ȗ', 551)).GetContent();
    }

    public int GetLineCount()
    {
      return Pop3Connection.CountItems<ArrayList>(session.Context.GetEntries(), 990, 'Β');
    }

    public string GetLinePrefix(int index)
    {
      return ((XmlNode)ListItemGetter.x<ArrayList>(session.Context.GetEntries(), index, 'ȯ', 542)).GetPrefix();
    }

    public string GetLineNamespace(int index)
    {
      return ((XmlNode)ListItemGetter.x<ArrayList>(session.Context.GetEntries(), index, 'Ł', 368)).GetNamespace();
    }

    public string GetLineText(int index)
    {
      return ((XmlNode)ListItemGetter.x<ArrayList>(session.Context.GetEntries(), index, 'ĩ', 280)).GetLookupText();
    }

    public string GetLineContent(int index)
    {
      return ((XmlNode)ListItemGetter.x<ArrayList>(session.Context.GetEntries(), index, 'Ϋ', 922)).GetTextContent();
    }

    public string GetServerBanner()
    {
      return session.Context.GetName();
    }

    public string GetState()
    {
      return session.Context.GetStateValue();
    }

    /// <summary>
    /// The cast means this call only works when the client is an MelmeTroSession, which the
    /// constructor relies on as well.
    /// </summary>
    public void SetState(string value)
    {
      try
      {
        ((MelmeTroSession)session.Context).SetStateValue(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetDescription()
    {
      return session.Context.GetDescription();
    }

    public string GetLink()
    {
      return session.Context.GetLink();
    }

    public string GetDate()
    {
      return session.Context.GetDate();
    }

    public void SetDate(string value)
    {
      try
      {
        session.Context.Store(value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetTitle()
    {
      return session.Context.GetTitle();
    }

    public string GetContent()
    {
      return session.Context.GetContent();
    }

    public string GetRawText()
    {
      return session.Context.GetRawText();
    }

    public void AddParameter(string name, string value)
    {
      try
      {
        session.Context.AddParameter(name, value);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string ReadValue(string name)
    {
      try
      {
        return session.Context.ReadValue(name);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public string GetConfigValue(string setting)
    {
      try
      {
        return session.Context.GetConfigValue(setting);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void Reconnect()
    {
      try
      {
        session.Context.WaitShort();
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void Navigate(string url)
    {
      try
      {
        session.Context.DoGet(url);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void Interrupt()
    {
      try
      {
        session.Context.Abort();
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void Reset()
    {
      try
      {
        session.Context.Initialize();
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    public void Disconnect()
    {
      try
      {
        session.Context.ResetRequest();
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Writes the same value as SetState, but through Context directly, without the cast.
    /// </summary>
    public void Submit(string url)
    {
      try
      {
        session.Context.SetStateValue(url);
      }
      catch (ConnectionException e)
      {
        throw new ClientException(e);
      }
    }

    /// <summary>
    /// Each forwarding method below does nothing when no owner is attached, so client events raised
    /// before SetProxy, or with a null owner, are lost rather than queued.
    /// </summary>
    public virtual void WriteBytes(byte[] data)
    {
      // Reads the owner at the time of each call, so SetProxy takes effect for the very next
      // event.
      if (session.Connection != null)
      {
        session.Connection.OnData(data);
      }
    }

    public virtual void WriteComment(string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnText(text);
      }
    }

    public virtual void SetHeader(int index, string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnStatus(index, text);
      }
    }

    public virtual void WriteField(string name, int index, string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnMessage(name, index, text);
      }
    }

    public virtual void SetPrefix(int index, string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnWarning(index, text);
      }
    }

    public virtual void WriteOptionalField(string name, string value, string extra, bool flag)
    {
      if (session.Connection != null)
      {
        session.Connection.OnTransferStart(name, value, extra, flag);
      }
    }

    public virtual void WriteText(string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnNotice(text);
      }
    }

    public virtual void SetRowText(int index, string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnError(index, text);
      }
    }

    public virtual void WriteList(string name, string[] values)
    {
      if (session.Connection != null)
      {
        session.Connection.OnLines(name, values);
      }
    }

    public virtual void WriteAttribute(string name, string value)
    {
      if (session.Connection != null)
      {
        session.Connection.OnHeader(name, value);
      }
    }

    public virtual void WriteTitle(string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnInfo(text);
      }
    }

    public virtual void WriteLabel(string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnDebug(text);
      }
    }

    public virtual void WriteKey(string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnLabel(text);
      }
    }

    public virtual void WriteFlags(string name, bool[] flags)
    {
      if (session.Connection != null)
      {
        session.Connection.OnFlags(name, flags);
      }
    }

    public virtual void WriteElement(string first, string second, string third, string fourth, string fifth, bool flag)
    {
      if (session.Connection != null)
      {
        session.Connection.OnRecord(first, second, third, fourth, fifth, flag);
      }
    }

    public virtual void WritePair(string name, string value)
    {
      if (session.Connection != null)
      {
        session.Connection.OnPair(name, value);
      }
    }

    public virtual void WriteFlaggedBlock(byte[] data, string first, string second, string third, bool[] flags)
    {
      if (session.Connection != null)
      {
        session.Connection.OnPayload(data, first, second, third, flags);
      }
    }

    public virtual void WriteValue(string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnClose(text);
      }
    }

    public virtual void WriteFlaggedPair(string first, string second, string third, bool flag)
    {
      if (session.Connection != null)
      {
        session.Connection.OnTransferEnd(first, second, third, flag);
      }
    }

    public virtual void WriteRange(string start, string end)
    {
      if (session.Connection != null)
      {
        session.Connection.OnNamedValue(start, end);
      }
    }

    public virtual void WriteIndexedField(string name, int index, string text)
    {
      if (session.Connection != null)
      {
        session.Connection.OnEntry(name, index, text);
      }
    }
  }
}
