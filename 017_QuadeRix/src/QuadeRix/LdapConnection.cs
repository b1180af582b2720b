/*
 * Presents a flat facade of settings, attribute-list edits, operations and event callbacks over
 * one inner session object kept in a shared context. The constructor creates that inner object,
 * passes this connection into it twice, and applies a fixed set of defaults. Getters read the
 * inner object directly, while setters and operations call it inside a try block that rewraps
 * ConnectionException as ErrorCodeException. Name-based setters and getters translate between
 * integer codes and fixed upper-case strings. Notify methods relay events to an optional listener.
 * The abstract handler base at the end supplies empty callbacks for subclasses to override.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace QuadeRix
{
  /// <summary>
  /// Dispose releases the inner object. Every other member reaches it through _context, so the
  /// inner object must exist and not yet be disposed when they are called.
  /// </summary>
  internal class LdapConnection : IEventDispatcher, IDisposable
  {
    /// <summary>
    /// The auth codes are the only values that GetAuthMechanismName and SetAuthMechanismName
    /// translate. Codes 3 to 5 have no name, so reading one of them back through the name getter
    /// throws.
    /// </summary>
    public const int AuthSimple = 0;
    public const int AuthDigestMd5 = 1;
    public const int AuthNegotiate = 2;
    public const int AuthKerberos = 6;

    /// <summary>
    /// The proxy codes 0 to 3 are what SetProxyTypeName writes, and they match the cases of the
    /// GetProxyTypeName switch one for one.
    /// </summary>
    public const int ProxyNone = 0;
    public const int ProxyTunnel = 1;
    public const int ProxySocks4 = 2;
    public const int ProxySocks5 = 3;

    /// <summary>
    /// The scope codes 0 to 2 are what SetSearchScope writes, and they match the cases of the
    /// GetSearchScope switch.
    /// </summary>
    public const int ScopeBaseObject = 0;
    public const int ScopeSingleLevel = 1;
    public const int ScopeWholeSubtree = 2;

    /// <summary>
    /// Shared state: H is the inner object that does all the work, and y is the listener that
    /// receives forwarded events. Dispose sets H to null.
    /// </summary>
    private EventSinkBase3.Context _context;

    public LdapConnection()
      : this(null)
    {
    }

    /// <summary>
    /// The listener may be null. In that case every Notify method returns without doing anything
    /// until SetListener supplies one.
    /// </summary>
    public LdapConnection(IFieldWriter listener)
    {
      _context = new EventSinkBase3.Context();
      _context.H = null;
      _context.y = null;
      // y is assigned null and then overwritten, so its final value is always the listener
      // argument.
      _context.y = listener;
      try
      {
        // Passes this for both constructor parameters, so the inner object gets this connection in
        // both roles.
        _context.H = new LdapConnection2(this, this);
        // Defaults are applied in this order: simple auth, empty strings, zero limits, true for
        // SetReturnValues, 2 for SetProtocolVersion and 60 for SetTimeout. Setting them here means
        // a new instance starts from known values without any caller setup.
        _context.H.SetPhase(AuthSimple);
        _context.H.SetBindDn("");
        _context.H.SetPageSize(0);
        _context.H.SetDereferenceAliases(0);
        _context.H.SetReturnValues(true);
        _context.H.SetProtocolVersion(2);
        _context.H.SetTimeLimit(0);
        _context.H.SetSizeLimit(0);
        _context.H.SetHost("");
        _context.H.SetServicePrincipal("");
        _context.H.SetTimeout(60);
      }
      catch (ConnectionException)
      {
      }
    }

    /// <summary>
    /// The null check makes a second Dispose call a no-op. After the first call H is null, so any
    /// other member that reaches H throws NullReferenceException.
    /// </summary>
    public void Dispose()
    {
      if (_context.H != null)
      {
        _context.H.Dispose();
        _context.H = null;
      }
    }

    /// <summary>
    /// Replacing or clearing the listener affects the next notification only. Nothing is queued for
    /// a listener that was absent when an event fired.
    /// </summary>
    public void SetListener(IFieldWriter listener)
    {
      _context.y = listener;
    }

    /// <summary>
    /// Like every plain getter here, this has no try block, so an exception from H reaches the
    /// caller unwrapped rather than as ErrorCodeException.
    /// </summary>
    public bool IsConnected()
    {
      bool result;
      result = _context.H.GetAcceptingData();
      return result;
    }

    /// <summary>
    /// Setter pattern used throughout: the call to H sits in a try block, and a ConnectionException
    /// is rethrown as an ErrorCodeException constructed from the original exception.
    /// </summary>
    public void SetFollowReferrals(bool value)
    {
      try
      {
        _context.H.SetSecureChannel(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Removes the entry at index from the list returned by H.GetSignatureAlgorithm(). Later
    /// entries then sit at different indexes for the getters and setters below.
    /// </summary>
    public void SetControlFlags(int index)
    {
      BusException.RemoveItemAt<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), index, '\u0086', 'À');
    }

    /// <summary>
    /// Empties the same list that the Add, Get and Set attribute methods work on, so any index held
    /// by a caller is no longer meaningful afterwards.
    /// </summary>
    public void Unbind()
    {
      ListClearer.ClearList<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), 'Ǝ', 'ǝ');
    }

    /// <summary>
    /// The four Add methods differ only in which EncodedValue constructor builds the item passed to
    /// CollectState: no arguments, a name, a name and value, or a name, value and flags.
    /// </summary>
    public void AddEmptyAttribute()
    {
      SessionHandler.CollectState<System.Collections.ArrayList, object>(_context.H.GetSignatureAlgorithm(), new EncodedValue(), 58, 95);
    }

    public void AddAttributeName(string name)
    {
      SessionHandler.CollectState<System.Collections.ArrayList, object>(_context.H.GetSignatureAlgorithm(), new EncodedValue(name), 669, 760);
    }

    public void AddAttributeValue(string name, string value)
    {
      SessionHandler.CollectState<System.Collections.ArrayList, object>(_context.H.GetSignatureAlgorithm(), new EncodedValue(name, value), 595, 566);
    }

    public void AddAttributeWithFlags(string name, string value, int flags)
    {
      SessionHandler.CollectState<System.Collections.ArrayList, object>(_context.H.GetSignatureAlgorithm(), new EncodedValue(name, value, flags), 908, 1001);
    }

    /// <summary>
    /// Returns the number of entries in the attribute list. Valid indexes for the index-based
    /// methods below come from this count.
    /// </summary>
    public int GetAttributeCount()
    {
      int result;
      result = Pop3Connection.CountItems<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), 693, '˹');
      return result;
    }

    /// <summary>
    /// Each index-based accessor fetches the entry with ListItemGetter.x and casts it to
    /// EncodedValue. The `as string` conversion yields null when the stored object is not a string.
    /// </summary>
    public string GetAttributeName(int index)
    {
      object obj;
      obj = ((EncodedValue)ListItemGetter.x<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), index, 'ą', 308)).GetOsMajorVersion();
      return obj as string;
    }

    /// <summary>
    /// Unlike the indexed getters, the lookup here happens inside the try block. A
    /// ConnectionException from the lookup itself is therefore wrapped as ErrorCodeException as
    /// well.
    /// </summary>
    public void SetAttributeName(int index, string name)
    {
      try
      {
        ((EncodedValue)ListItemGetter.x<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), index, 'Τ', 917)).SetText(name);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public int GetAttributeFlags(int index)
    {
      int result;
      result = ((EncodedValue)ListItemGetter.x<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), index, 'Ɏ', 639)).GetModOp();
      return result;
    }

    public void SetAttributeFlags(int index, int flags)
    {
      try
      {
        ((EncodedValue)ListItemGetter.x<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), index, 'ʊ', 699)).SetModOp(flags);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// `as byte[]` returns null when GetNormalized yields something other than a byte array.
    /// </summary>
    public byte[] GetAttributeBytes(int index)
    {
      object obj;
      obj = ((EncodedValue)ListItemGetter.x<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), index, 'Ϝ', 1005)).GetNormalized();
      return obj as byte[];
    }

    /// <summary>
    /// Converts the entry's GetNormalized result to text using the inner object's
    /// GetSigningCertificate value, obtained through a cast to SessionBase, as the second argument.
    /// </summary>
    public string GetAttributeString(int index)
    {
      object value;

      try
      {
        value = CodecHelper.GetString(((EncodedValue)ListItemGetter.x<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), index, 'ϩ', 984)).GetNormalized(), ((SessionBase)_context.H).GetSigningCertificate());
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }

      return value as string;
    }

    /// <summary>
    /// A null value is stored as null without calling CloneObject. Any other array goes through
    /// CloneObject, and its result is cast back to byte[].
    /// </summary>
    public void SetAttributeBytes(int index, byte[] value)
    {
      try
      {
        ((EncodedValue)ListItemGetter.x<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), index, 'ȴ', 517)).SetEncoded(value != null ? (byte[]) SinkBase.CloneObject<System.Array>(value, 67, 'N') : null);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Only the part of data selected by offset and length, taken through
    /// EncodingHelper.SliceBytes, is handed to SetEncoded.
    /// </summary>
    public void SetAttributeRange(int index, byte[] data, int offset, int length)
    {
      try
      {
        ((EncodedValue)ListItemGetter.x<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), index, 'ę', 296)).SetEncoded(EncodingHelper.SliceBytes(data, offset, length));
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// The string is turned into bytes by EncodingHelper.EncodeDefault before being stored, so
    /// reading it back goes through GetAttributeString rather than GetAttributeBytes.
    /// </summary>
    public void SetAttributeString(int index, string value)
    {
      try
      {
        ((EncodedValue)ListItemGetter.x<System.Collections.ArrayList>(_context.H.GetSignatureAlgorithm(), index, 'ƺ', 395)).SetEncoded(EncodingHelper.EncodeDefault(value));
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Reads the code by casting H to TransferConnection. The cast throws InvalidCastException if H
    /// is not that type.
    /// </summary>
    public int GetAuthMechanism()
    {
      int result;
      result = ((TransferConnection)_context.H).GetAttachments();
      return result;
    }

    /// <summary>
    /// Example: a stored code of 6 returns "KERBEROS". A code of 3 throws a ConnectionException
    /// inside the try, and the caller receives it rewrapped as an ErrorCodeException.
    /// </summary>
    public string GetAuthMechanismName()
    {
      int mechanism;

      try
      {
        mechanism = this.GetAuthMechanism();

        switch (mechanism)
        {
          case 0:
            return "SIMPLE";
          case 1:
            return "DIGEST_MD5";
          case 2:
            return "NEGOTIATE";
          case 6:
            return "KERBEROS";
          default:
            throw new ConnectionException("The Enum value '" + mechanism + "' is invalid.");
        }
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// No range check is made here: any integer is passed straight to SetPhase, whether or not it
    /// matches a constant above.
    /// </summary>
    public void SetAuthMechanism(int mechanism)
    {
      try
      {
        _context.H.SetPhase(mechanism);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// A null name is rejected by throwing ConnectionException, which the catch below turns into
    /// ErrorCodeException like every other failure here.
    /// </summary>
    public void SetAuthMechanismName(string name)
    {
      try
      {
        if (name == null)
          throw new ConnectionException("The Enum string value can't be null.");
        // The normalized text is compared with each name in turn, and the first match sets its
        // constant. If TrimText returns null, every branch fails and the invalid-name exception
        // quotes the name exactly as the caller passed it.
        string value = EnumParser.TrimText<string>(name, 262, 271) as string;
        if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "SIMPLE", 'ĝ', 'Ġ'))
          this.SetAuthMechanism(AuthSimple);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "DIGEST_MD5", 'ƃ', 'ƾ'))
          this.SetAuthMechanism(AuthDigestMd5);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "NEGOTIATE", 'ϲ', 'Ϗ'))
          this.SetAuthMechanism(AuthNegotiate);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "KERBEROS", '\u0096', '«'))
          this.SetAuthMechanism(AuthKerberos);
        else
          throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public bool IsTlsEnabled()
    {
      bool result;
      result = _context.H.IsSessionConnected();
      return result;
    }

    /// <summary>
    /// Passes the flag to ToggleConnection. Failures surface as ErrorCodeException, as with the
    /// other setters.
    /// </summary>
    public void SetTlsEnabled(bool value)
    {
      try
      {
        _context.H.ToggleConnection(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public bool IsAnonymous()
    {
      bool result;
      result = _context.H.GetDeleteOldRdn();
      return result;
    }

    public void SetAnonymous(bool value)
    {
      try
      {
        _context.H.SetDeleteOldRdn(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public string GetBindDn()
    {
      object obj;
      obj = _context.H.GetBindDn();
      return obj as string;
    }

    public void SetBindDn(string value)
    {
      try
      {
        _context.H.SetBindDn(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Each call passes a newly constructed FirewallSettings object to ChangeFirewall.
    /// </summary>
    public void Bind()
    {
      try
      {
        _context.H.ChangeFirewall(new FirewallSettings());
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Every proxy accessor fetches the settings object again through GetFirewallConfig() and reads
    /// or writes one of its members directly.
    /// </summary>
    public bool IsProxyEnabled()
    {
      bool result;
      result = _context.H.GetFirewallConfig().GetFrameworkLabel();
      return result;
    }

    public void SetProxyEnabled(bool value)
    {
      try
      {
        _context.H.GetFirewallConfig().SetAutoDetect(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public int GetProxyType()
    {
      int result;
      result = _context.H.GetFirewallConfig().GetFirewallType();
      return result;
    }

    /// <summary>
    /// Example: type 2 returns "SOCKS4". Any value outside 0 to 3 becomes an ErrorCodeException for
    /// the caller.
    /// </summary>
    public string GetProxyTypeName()
    {
      int proxyType;

      try
      {
        proxyType = this.GetProxyType();

        switch (proxyType)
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
            throw new ConnectionException("The Enum value '" + proxyType + "' is invalid.");
        }
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void SetProxyType(int proxyType)
    {
      try
      {
        _context.H.GetFirewallConfig().SetFirewallType(proxyType);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Same matching scheme as SetAuthMechanismName. For example, a name that normalizes to
    /// "TUNNEL" calls SetProxyType(1), and a name matching none of the four strings throws.
    /// </summary>
    public void SetProxyTypeName(string name)
    {
      try
      {
        if (name == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string value = EnumParser.TrimText<string>(name, 1016, 1009) as string;
        if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "NONE", 'ǽ', 'ǀ'))
          this.SetProxyType(ProxyNone);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "TUNNEL", '˃', '˾'))
          this.SetProxyType(ProxyTunnel);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "SOCKS4", 'ǭ', 'ǐ'))
          this.SetProxyType(ProxySocks4);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "SOCKS5", 'ˢ', '˟'))
          this.SetProxyType(ProxySocks5);
        else
          throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public string GetProxyHost()
    {
      object obj;
      obj = _context.H.GetFirewallConfig().GetHost();
      return obj as string;
    }

    public void SetProxyHost(string value)
    {
      try
      {
        _context.H.GetFirewallConfig().SetHost(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public string GetProxyUser()
    {
      object obj;
      obj = _context.H.GetFirewallConfig().GetPassword();
      return obj as string;
    }

    public void SetProxyUser(string value)
    {
      try
      {
        _context.H.GetFirewallConfig().SetPassword(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public int GetProxyPort()
    {
      int result;
      result = _context.H.GetFirewallConfig().GetPort();
      return result;
    }

    public void SetProxyPort(int value)
    {
      try
      {
        _context.H.GetFirewallConfig().SetPort(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public string GetProxyPassword()
    {
      object obj;
      obj = _context.H.GetFirewallConfig().GetUser();
      return obj as string;
    }

    public void SetProxyPassword(string value)
    {
      try
      {
        _context.H.GetFirewallConfig().SetUser(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Returns H.GetAttachments() directly, with no try block.
    /// </summary>
    public bool IsOpen()
    {
      bool result;
      result = _context.H.GetAttachments();
      return result;
    }

    public int GetPageSize()
    {
      int result;
      result = _context.H.GetOutputStream();
      return result;
    }

    public void SetPageSize(int value)
    {
      try
      {
        _context.H.SetVersion(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// A hard cast is used here, so a non-string value throws InvalidCastException, while the
    /// getters that use `as` return null instead.
    /// </summary>
    public string GetBaseDn()
    {
      object obj;
      obj = _context.H.GetLocalHost();
      return (string) obj;
    }

    public void SetBaseDn(string value)
    {
      try
      {
        _context.H.SetLocalHost(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public int GetSizeLimit()
    {
      int result;
      result = _context.H.GetMessageCounter();
      return result;
    }

    public void SetSizeLimit(int value)
    {
      try
      {
        _context.H.SetMessageCounter(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public int GetTimeLimit()
    {
      int result;
      result = _context.H.GetPageSize();
      return result;
    }

    public void SetTimeLimit(int value)
    {
      try
      {
        _context.H.SetPageSize(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Hard cast, as in GetBaseDn: a null value passes through, but an object of another type
    /// throws.
    /// </summary>
    public string GetFilter()
    {
      object obj;
      obj = _context.H.GetBindPassword();
      return (string) obj;
    }

    public void SetFilter(string value)
    {
      try
      {
        _context.H.SetBindPassword(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Result entries come from a separate list, H.GetResponseText(), and are read as TextValue
    /// rather than EncodedValue.
    /// </summary>
    public int GetResultCount()
    {
      int result;
      result = Pop3Connection.CountItems<System.Collections.ArrayList>(_context.H.GetResponseText(), 619, 'ȧ');
      return result;
    }

    /// <summary>
    /// The cast to TextValue throws if the entry at index is of another type. A non-string text
    /// comes back as null.
    /// </summary>
    public string GetResultName(int index)
    {
      object obj;
      obj = ((TextValue)ListItemGetter.x<System.Collections.ArrayList>(_context.H.GetResponseText(), index, '\u001E', 47)).GetText();
      return obj as string;
    }

    public int GetResultCode()
    {
      int result;
      result = _context.H.GetResultCode();
      return result;
    }

    /// <summary>
    /// Hard cast: a null value passes through, but an object of another type throws
    /// InvalidCastException.
    /// </summary>
    public string GetMatchedDn()
    {
      object obj;
      obj = _context.H.GetErrorMessage();
      return (string) obj;
    }

    public string GetErrorMessage()
    {
      object obj;
      obj = _context.H.GetMatchedDn();
      return obj as string;
    }

    public int GetDerefAliasCode()
    {
      int result;
      result = _context.H.GetDereferenceAliases();
      return result;
    }

    /// <summary>
    /// Example: code 1 returns "IN_SEARCHING". Codes above 3 or below 0 end in ErrorCodeException.
    /// </summary>
    public string GetDerefAliases()
    {
      int code;

      try
      {
        code = this.GetDerefAliasCode();

        switch (code)
        {
          case 0:
            return "NEVER";
          case 1:
            return "IN_SEARCHING";
          case 2:
            return "FINDING_BASE_OBJECT";
          case 3:
            return "ALWAYS";
          default:
            throw new ConnectionException("The Enum value '" + code + "' is invalid.");
        }
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void SetDerefAliasCode(int code)
    {
      try
      {
        _context.H.SetDereferenceAliases(code);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Writes the literal codes 0 to 3, in the same order as the GetDerefAliases switch, because no
    /// named constants exist for these values.
    /// </summary>
    public void SetDerefAliases(string name)
    {
      try
      {
        if (name == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string value = EnumParser.TrimText<string>(name, 613, 620) as string;
        if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "NEVER", '˗', '˪'))
          this.SetDerefAliasCode(0);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "IN_SEARCHING", 'ɧ', 'ɚ'))
          this.SetDerefAliasCode(1);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "FINDING_BASE_OBJECT", 'ʮ', 'ʓ'))
          this.SetDerefAliasCode(2);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "ALWAYS", 'q', 'L'))
          this.SetDerefAliasCode(3);
        else
          throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public bool IsReferralChasing()
    {
      bool result;
      result = _context.H.GetReturnValues();
      return result;
    }

    public void SetReferralChasing(bool value)
    {
      try
      {
        _context.H.SetReturnValues(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// The scope code is read through GetProtocolVersion and written through SetProtocolVersion.
    /// The constructor's default of 2 therefore reads back as "WHOLE_SUBTREE" from GetSearchScope.
    /// </summary>
    public int GetSearchScopeCode()
    {
      int result;
      result = _context.H.GetProtocolVersion();
      return result;
    }

    public string GetSearchScope()
    {
      int scope;

      try
      {
        scope = this.GetSearchScopeCode();

        switch (scope)
        {
          case 0:
            return "BASE_OBJECT";
          case 1:
            return "SINGLE_LEVEL";
          case 2:
            return "WHOLE_SUBTREE";
          default:
            throw new ConnectionException("The Enum value '" + scope + "' is invalid.");
        }
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void SetSearchScopeCode(int scope)
    {
      try
      {
        _context.H.SetProtocolVersion(scope);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Example: a name that normalizes to "SINGLE_LEVEL" calls SetSearchScopeCode(1). A null name
    /// or a value matching none of the three names ends in ErrorCodeException.
    /// </summary>
    public void SetSearchScope(string name)
    {
      try
      {
        if (name == null)
          throw new ConnectionException("The Enum string value can't be null.");
        string value = EnumParser.TrimText<string>(name, 911, 902) as string;
        if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "BASE_OBJECT", '°', '\u008D'))
          this.SetSearchScopeCode(ScopeBaseObject);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "SINGLE_LEVEL", '\u0015', '('))
          this.SetSearchScopeCode(ScopeSingleLevel);
        else if (value != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "WHOLE_SUBTREE", 'Ć', 'Ļ'))
          this.SetSearchScopeCode(ScopeWholeSubtree);
        else
          throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public int GetChaseDepth()
    {
      int result;
      result = _context.H.GetTimeLimit();
      return result;
    }

    public void SetChaseDepth(int value)
    {
      try
      {
        _context.H.SetTimeLimit(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public int GetTimeoutSeconds()
    {
      int result;
      result = _context.H.GetSizeLimit();
      return result;
    }

    public void SetTimeoutSeconds(int value)
    {
      try
      {
        _context.H.SetSizeLimit(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public string GetServerName()
    {
      object obj;
      obj = _context.H.GetHost();
      return obj as string;
    }

    public void SetServerName(string value)
    {
      try
      {
        _context.H.SetHost(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public int GetProtocolVersion()
    {
      int result;
      result = _context.H.GetPort();
      return result;
    }

    public void SetProtocolVersion(int value)
    {
      try
      {
        _context.H.SetPort(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public string GetServerHost()
    {
      object obj;
      obj = _context.H.GetServicePrincipal();
      return obj as string;
    }

    public void SetServerHost(string value)
    {
      try
      {
        _context.H.SetServicePrincipal(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Read through GetTimeoutSeconds and written through SetTimeout. The constructor's call to
    /// SetTimeout(60) is what sets its starting value.
    /// </summary>
    public int GetConnectTimeout()
    {
      int result;
      result = _context.H.GetTimeoutSeconds();
      return result;
    }

    public void SetConnectTimeout(int value)
    {
      try
      {
        _context.H.SetTimeout(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// The operations from here on share one shape: a single call on H, with ConnectionException
    /// rewrapped as ErrorCodeException.
    /// </summary>
    public void SetRetryCount(int value)
    {
      try
      {
        _context.H.Abandon(value);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void Disconnect()
    {
      try
      {
        _context.H.GetSigningCertificate();
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// The inner call's result is returned through `as string`, so a non-string result becomes
    /// null.
    /// </summary>
    public string ReadEntry(string name)
    {
      object obj;

      try
      {
        obj = _context.H.SetCulture(name);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }

      return obj as string;
    }

    public void Abandon()
    {
      try
      {
        _context.H.GetFileSize();
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void Delete()
    {
      try
      {
        _context.H.Compare();
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Returns the result of H.GetSetting(name) as a string, or null if the result is not a string.
    /// </summary>
    public string AddEntry(string name)
    {
      object obj;

      try
      {
        obj = _context.H.GetSetting(name);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }

      return obj as string;
    }

    public void Rebind()
    {
      try
      {
        _context.H.MarkComplete();
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void Reset()
    {
      try
      {
        _context.H.WaitShort();
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// The data array is passed as the same reference, so changes the caller makes to it later may
    /// be seen if the inner object keeps it.
    /// </summary>
    public void WriteEntry(string name, byte[] data)
    {
      try
      {
        _context.H.ExtendedOperation(name, data);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void Flush()
    {
      try
      {
        _context.H.Abort();
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void Start()
    {
      try
      {
        _context.H.GetDefaultHost();
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Passes the name to H.AddSignedElementId. A ConnectionException surfaces as
    /// ErrorCodeException.
    /// </summary>
    public void Open(string name)
    {
      try
      {
        _context.H.AddSignedElementId(name);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void Connect(string name)
    {
      try
      {
        _context.H.ModifyDnKeepParent(name);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void Remove(string name)
    {
      try
      {
        _context.H.Search(name);
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    public void Stop()
    {
      try
      {
        _context.H.GetTargetFilePath();
      }
      catch (ConnectionException ex)
      {
        throw new ErrorCodeException(ex);
      }
    }

    /// <summary>
    /// Notify methods are virtual. A subclass override replaces the forwarding, and the listener
    /// then sees that event only if the override calls base.
    /// </summary>
    public virtual void NotifyBindResult(int code, string description)
    {
      if (_context.y != null)
        _context.y.OnItemAdded(code, description);
    }

    public virtual void NotifySearchEntry(string name, int code, string description)
    {
      if (_context.y == null)
        return;
      _context.y.OnHeaderChanged(name, code, description);
    }

    public virtual void NotifyModify(int code, string description)
    {
      if (_context.y != null)
        _context.y.OnItemRemoved(code, description);
    }

    public virtual void NotifyAdd(int code, string description)
    {
      if (_context.y != null)
        _context.y.OnItemUpdated(code, description);
    }

    /// <summary>
    /// All six arguments, including the byte array reference, are handed to OnDataPacket without
    /// being changed.
    /// </summary>
    public virtual void NotifyControlResult(int id, string name, int code, string description, string extra, byte[] data)
    {
      if (_context.y == null)
        return;
      _context.y.OnDataPacket(id, name, code, description, extra, data);
    }

    public virtual void NotifyDelete(int id, string name, int code, string description)
    {
      if (_context.y == null)
        return;
      _context.y.OnRequestSent(id, name, code, description);
    }

    public virtual void NotifyRename(int id, string name, int code, string description)
    {
      if (_context.y == null)
        return;
      _context.y.OnResponseReceived(id, name, code, description);
    }

    /// <summary>
    /// The flags array is passed on as the same reference.
    /// </summary>
    public virtual void NotifyCompare(int id, string name, int code, string description, bool[] flags)
    {
      if (_context.y == null)
        return;
      _context.y.OnOptionsChanged(id, name, code, description, flags);
    }

    public virtual void NotifyExtended(int code, string description)
    {
      if (_context.y != null)
        _context.y.OnSessionClosed(code, description);
    }

    /// <summary>
    /// Forwards to OnSessionOpened only when a listener is set. Otherwise the event is dropped.
    /// </summary>
    public virtual void NotifyAbandon(int code, string description)
    {
      if (_context.y != null)
        _context.y.OnSessionOpened(code, description);
    }
  }

  /// <summary>
  /// Supplies empty virtual callbacks, so a subclass needs to override only the events it handles.
  /// </summary>
  internal abstract class LdapEventHandlerBase : IBlockWriter
  {
    /// <summary>
    /// LayoutKind.Auto lets the runtime arrange the struct's fields freely, so the struct must not
    /// be passed to native code that expects a fixed layout.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(LayoutKind.Auto)]
    internal struct HandleState
    {
      internal StreamAdapter handle;
    }

    /// <summary>
    /// Holds two independent list references that start as null until assigned.
    /// </summary>
    internal sealed class ServerPair
    {
      internal UntypedList primary;
      internal UntypedList secondary;
    }
    /// <summary>
    /// These defaults do nothing, so an event reaching an unoverridden handler is ignored.
    /// </summary>
    public virtual void OnStatus(int code, string description) {}
    public virtual void OnDataReceived(int code, string description, byte[] data) {}
    public virtual void OnDisconnected(int code) {}
  }
}
