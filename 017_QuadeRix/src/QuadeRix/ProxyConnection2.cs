/*
 * Wraps a SnppPagerClient, created in the constructor and kept in a SoapParseState, and exposes it
 * through get/set and action methods. Each of these forwards to one call on the client or on the
 * firewall object it returns. Setters and actions catch ConnectionException and rethrow it wrapped
 * in ErrorCodeException; getters call straight through and let exceptions pass unwrapped. The
 * three virtual On... methods pass callbacks on to an optional listener. Dispose releases the
 * client and clears the reference.
 */
using System;

namespace QuadeRix  {
internal class ProxyConnection2 : INodeWriter, IDisposable
{
/// <summary>
/// Optional receiver for the On... callbacks; while it is null, callbacks are dropped, and
/// SetListener can replace it at any time.
/// </summary>
private IValueSink listener;


/// <summary>
/// Its Payload holds the client, which every member except the constructors, SetListener and the
/// callbacks dereferences, so Payload must be non-null when they are called.
/// </summary>
private SoapInputHandler.SoapParseState state;

/// <summary>
/// Chains with no listener, so callbacks are ignored until SetListener supplies one.
/// </summary>
public ProxyConnection2() : this(null)
{
}

public ProxyConnection2(IValueSink a)
{
state = new SoapInputHandler.SoapParseState();
state.Payload = null;
    {
this.listener = null;


this.listener = a;
// Passes this instance as both client constructor arguments, then sets empty strings and a timeout
// of 60 through the same calls the public setters use. A ConnectionException from any step is
// swallowed, leaving Payload null if construction threw, or only partly initialised if a later
// call threw.
try
{
state.Payload = new SnppPagerClient(this, this);
state.Payload.SetResponseText("");
state.Payload.SetMessageText("");
state.Payload.SetPagerId("");
state.Payload.SendRaw("");
state.Payload.SetTimeout(60);
}
catch (ConnectionException ) {}
}
}

public void Dispose()
{
// The null check makes a second Dispose call a no-op.
if (state.Payload != null)
{
state.Payload.Dispose();
state.Payload = null;
}
}

public void SetListener(IValueSink a)
{
this.listener = a;
}

public string GetHost()
{
return state.Payload.GetSenderAddress();
}

public void SetHost(string a)
{
try
{
state.Payload.SetResponseText(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public void SetPassword(string a)
{
try
{
state.Payload.SendMessage(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public bool IsEnabled()
{
return state.Payload.IsEnabled;
}

public void SetEnabled(bool a)
{
try
{
state.Payload.IsEnabled = a;
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public void ResetOptions()
{
try
{
state.Payload.SetFirewall(new FirewallSettings());
}
catch (ConnectionException d)
{
throw new ErrorCodeException(d);
}
}

public bool IsAuthEnabled()
{
return state.Payload.GetFirewall().GetFrameworkLabel();
}

public void SetAuthEnabled(bool a)
{
try
{
state.Payload.GetFirewall().SetAutoDetect(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public int GetProxyType()
{
return state.Payload.GetFirewall().GetFirewallType();
}

public string GetProxyTypeName()
{
try
{
// Maps the stored number to a name: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5. Any other value, such as
// 7, throws a ConnectionException inside the try, so the catch below rewraps it like any client
// failure.
int a = this.GetProxyType();
switch (a)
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
throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", a, "' is invalid.", 87, 55));
}
}
catch (ConnectionException i)
{
throw new ErrorCodeException(i);
}
}

public void SetProxyType(int a)
{
try
{
state.Payload.GetFirewall().SetFirewallType(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public void SetProxyTypeName(string a)
{
try
{
// Null is rejected here, so it reaches the caller as ErrorCodeException, the same as an
// unrecognised name.
if (a == null)
{
throw new ConnectionException("The Enum string value can't be null.");
}
// The text is passed through EnumParser.TrimText and compared against each name in turn. A match
// calls SetProxyType with the inverse of the GetProxyTypeName mapping. A null result or no match
// throws, and the message quotes the original, unprocessed argument.
string h = EnumParser.TrimText<string>(a, 954, 947) as string;
if (h != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(h, "NONE", 'ħ', 'Ě'))
{
SetProxyType(0);
}
else if (h != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(h, "TUNNEL", 'ǐ', 'ǭ'))
{
SetProxyType(1);
}
else if (h != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(h, "SOCKS4", 'Ȯ', 'ȓ'))
{
SetProxyType(2);
}
else if (h != null && MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(h, "SOCKS5", '˺', 'ˇ'))
{
SetProxyType(3);
}
else
{
throw new ConnectionException(string.Concat("The Enum string value '", a, "' is invalid."));
}
}
catch (ConnectionException i)
{
throw new ErrorCodeException(i);
}
}

public string GetPort()
{
return state.Payload.GetFirewall().GetHost();
}

public void SetServerName(string a)
{
try
{
state.Payload.GetFirewall().SetHost(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public string GetBypassList()
{
return state.Payload.GetFirewall().GetPassword();
}

public void SetBypassList(string a)
{
try
{
state.Payload.GetFirewall().SetPassword(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public int GetRetryCount()
{
return state.Payload.GetFirewall().GetPort();
}

public void SetRetryCount(int a)
{
try
{
state.Payload.GetFirewall().SetPort(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public string GetCustomHeader()
{
return state.Payload.GetFirewall().GetUser();
}

public void SetCustomHeader(string a)
{
try
{
state.Payload.GetFirewall().SetUser(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public bool IsConnected()
{
return state.Payload.HasValidHeader();
}

public string GetLocalAddress()
{
return state.Payload.GetResponseText();
}

public string GetProxyChain()
{
return state.Payload.GetLocalHost();
}

public void SetProxyChain(string a)
{
try
{
state.Payload.SetLocalHost(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public string GetStatus()
{
return state.Payload.GetHashAlgorithm();
}

public void SetMessage(string a)
{
try
{
state.Payload.SetMessageText(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public string GetLastError()
{
return state.Payload.CloseStreams();
}

public void SetLastError(string a)
{
try
{
state.Payload.SetPagerId(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public string GetVersion()
{
return state.Payload.GetLocalFilePath();
}

public void SetVersion(string a)
{
try
{
state.Payload.SendRaw(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public int GetCounter()
{
return state.Payload.GetTargetFilePath();
}

public void SetCounter(int a)
{
try
{
state.Payload.ConnectWithTimeout(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public int GetLimit()
{
return state.Payload.GetTimeoutSeconds();
}

public void SetLimit(int a)
{
try
{
state.Payload.SetTimeout(a);
}
catch (ConnectionException f)
{
throw new ErrorCodeException(f);
}
}

public string ReadValue(string a)
{
try
{
return state.Payload.GetConfigValue(a);
}
catch (ConnectionException h)
{
throw new ErrorCodeException(h);
}
}

/// <summary>
/// Action methods make one client call and discard any result; only ConnectionException is
/// converted.
/// </summary>
public void Open()
{
try
{
state.Payload.GenerateKeyParameters();
}
catch (ConnectionException d)
{
throw new ErrorCodeException(d);
}
}

public void Close()
{
try
{
state.Payload.HasPendingWrite();
}
catch (ConnectionException d)
{
throw new ErrorCodeException(d);
}
}

public void Start()
{
try
{
state.Payload.WaitShort();
}
catch (ConnectionException d)
{
throw new ErrorCodeException(d);
}
}

public void Stop()
{
try
{
state.Payload.Abort();
}
catch (ConnectionException d)
{
throw new ErrorCodeException(d);
}
}

public void Connect()
{
try
{
state.Payload.GetTimeoutValue();
}
catch (ConnectionException d)
{
throw new ErrorCodeException(d);
}
}

public void Disconnect()
{
try
{
state.Payload.GetSigningCertificate();
}
catch (ConnectionException d)
{
throw new ErrorCodeException(d);
}
}

/// <summary>
/// Forwards its arguments unchanged to OnAuthPrompt when a listener is set. Being virtual, it can
/// be overridden to bypass the listener.
/// </summary>
public virtual void OnClientError(string a, int d, string f)
{
if (this.listener != null)
{
this.listener.OnAuthPrompt(a, d, f);
}
}

/// <summary>
/// Forwards to the listener's OnRequest.
/// </summary>
public virtual void OnStatusChanged(int a, string d)
{
if (this.listener != null)
{
this.listener.OnRequest(a, d);
}
}

/// <summary>
/// Forwards to the listener's OnResponseReceived.
/// </summary>
public virtual void OnDataReceived(int a, string d)
{
if (this.listener != null)
{
this.listener.OnResponseReceived(a, d);
}
}

}
}
