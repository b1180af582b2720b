/*
 * Exposes a single OAuthConnection through flat get and set methods, grouped by area: OAuth
 * fields, cookies, firewall and proxy settings, form entries, post data, three certificate records
 * and an SSH key, options and lifecycle calls. The constructor creates the connection and seeds
 * defaults. Every other member goes through holder.Connection, so members that read it fail once
 * Dispose has set it to null. Integer codes become names through switch statements, and names
 * become codes through if chains or dictionaries that are built on first use and cached in static
 * LookupTables fields. Callbacks reach the On... methods and the two explicit IClientSession
 * members, which forward them to an optional IMessageDispatchSink that can be replaced at any
 * time.
 */
using System.Collections.Generic;


namespace QuadeRix
{
	/// <summary>
	/// Wraps one OAuthConnection held in a ConnectionHolder. Setters rethrow ConnectionException as
	/// MelmeTroException, while getters let exceptions pass unchanged.
	/// </summary>
	internal class ConnectionWrapper : ICommandSink2, IClientSession, System.IDisposable
	{
		/// <summary>
		/// GetAuthMode uses these six values as case labels, so each must keep its number from 0 to
		/// 5 for the names to line up. For example, ModeTunnel (3) yields "MOBILE" and ModeBrowser
		/// (5) yields "JWT".
		/// </summary>
		public const System.Int32 ModeAutomatic = 0;
		public const System.Int32 ModeAlways = 1;
		public const System.Int32 ModeNever = 2;
		public const System.Int32 ModeTunnel = 3;
		public const System.Int32 ModeSameScheme = 4;
		public const System.Int32 ModeBrowser = 5;
		/// <summary>
		/// GetProxyTypeName treats the proxy codes 0, 1 and 2 as NONE, TUNNEL and SOCKS4. The same
		/// switch also names 3 as SOCKS5, which has no constant here.
		/// </summary>
		public const System.Int32 ProxyNone = 0;
		public const System.Int32 ProxyTunnel = 1;
		public const System.Int32 ProxySocks4 = 2;
		/// <summary>
		/// Target for forwarded callbacks. It may be null, and then every On... method returns
		/// without doing anything.
		/// </summary>
		private IMessageDispatchSink eventSink;
		/// <summary>
		/// Holds the single connection that every member reads through. Dispose sets its Connection
		/// to null.
		/// </summary>
		private DetailCodec.ConnectionHolder holder;
		/// <summary>
		/// Chains to the sink constructor with null, so callbacks are dropped until SetEventSink
		/// supplies a sink.
		/// </summary>
		public ConnectionWrapper() : this(null)
		{
		}
		public ConnectionWrapper(IMessageDispatchSink sink)
		{
			holder = new DetailCodec.ConnectionHolder();
			// Connection is cleared before the connection is built. If the OAuthConnection
			// constructor throws a ConnectionException, the empty catch leaves Connection null,
			// and members called later dereference null.
			holder.Connection = null;
			eventSink = sink;
			try
			{
				// Passes this wrapper for both constructor arguments. The wrapper implements both
				// ICommandSink2 and IClientSession.
				holder.Connection = new OAuthConnection(this, this);
				// Seeds the defaults: empty strings, SSL off, client profile 0 (so GetAuthMode
				// reports "APPLICATION"), proxy auto auth mode 0 (so GetProxyAutoAuthName reports
				// "NEVER"), a 60-second timeout and payload length 0. If one setter throws a
				// ConnectionException, the setters after it are skipped without any error being
				// reported.
				holder.Connection.SetUserName("");
				holder.Connection.SetAccessToken("");
				holder.Connection.SetUseSsl(false);
				holder.Connection.SetScope("");
				holder.Connection.SetClientId("");
				holder.Connection.SetClientProfile(0);
				holder.Connection.SetClientSecret("");
				holder.Connection.SetProxyAutoAuthMode(0);
				holder.Connection.SetFileName("");
				holder.Connection.SetRefreshToken("");
				holder.Connection.SetRedirectUri("");
				holder.Connection.SetServerAuthUrl("");
				holder.Connection.SetServerTokenUrl("");
				holder.Connection.SetTimeoutSeconds(60);
				holder.Connection.SetPayloadLength(0);
			}
			catch (ConnectionException)
			{
			}
		}
		/// <summary>
		/// Disposes the connection only while the reference is non-null, then clears it, so a
		/// second Dispose call does nothing. Any other member called afterwards dereferences a null
		/// connection.
		/// </summary>
		public void Dispose()
		{
			bool isNull = holder.Connection == null;
			if (isNull == false)
			{
				holder.Connection.Dispose();
				holder.Connection = null;
			}

		}

		/// <summary>
		/// A new sink takes effect from the next forwarded callback. Passing null stops all
		/// forwarding.
		/// </summary>
		public void SetEventSink(IMessageDispatchSink sink)
		{
			eventSink = sink;
		}
		/// <summary>
		/// Uses a direct cast, so a non-string value throws InvalidCastException, while getters
		/// that use as string return null instead. Like the other getters here, it does not wrap
		/// exceptions.
		/// </summary>
		public System.String GetUserName()
		{
			System.String result;
			result = (System.String)holder.Connection.GetUserName();
			return result;
		}
		/// <summary>
		/// Setter pattern used throughout: the caught ConnectionException is handed to the
		/// MelmeTroException constructor. Exception types other than ConnectionException are not
		/// caught and reach the caller unchanged.
		/// </summary>
		public void SetUserName(System.String value)
		{
			try
			{
				holder.Connection.SetUserName(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the connection's access token, which the constructor sets to an empty string. If
		/// the stored value is not a string, as string gives null.
		/// </summary>
		public System.String GetPassword()
		{
			System.Object result;
			result = holder.Connection.GetAccessToken();
			return result as string;
		}
		/// <summary>
		/// Writes the access token that GetPassword reads back.
		/// </summary>
		public void SetPassword(System.String value)
		{
			try
			{
				holder.Connection.SetAccessToken(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the SSL flag, which the constructor seeds to false.
		/// </summary>
		public System.Boolean GetUseSsl()
		{
			System.Boolean result;
			result = holder.Connection.GetUseSsl();
			return result;
		}
		/// <summary>
		/// A ConnectionException from SetUseSsl is rethrown as MelmeTroException.
		/// </summary>
		public void SetUseSsl(System.Boolean value)
		{
			try
			{
				holder.Connection.SetUseSsl(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the connection's device code. SetHost writes the same field.
		/// </summary>
		public System.String GetHost()
		{
			System.Object result;
			result = holder.Connection.GetDeviceCode();
			return result as string;
		}
		/// <summary>
		/// Stores value as the connection's device code.
		/// </summary>
		public void SetHost(System.String value)
		{
			try
			{
				holder.Connection.SetDeviceCode(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the connection's scope, which the constructor initialises to an empty string.
		/// </summary>
		public System.String GetDatabase()
		{
			System.Object result;
			result = holder.Connection.GetScope();
			return result as string;
		}
		/// <summary>
		/// Stores value as the connection's scope.
		/// </summary>
		public void SetDatabase(System.String value)
		{
			try
			{
				holder.Connection.SetScope(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the client id with a direct string cast. SetPort writes it.
		/// </summary>
		public System.String GetPort()
		{
			System.String result;
			result = (System.String)holder.Connection.GetClientId();
			return result;
		}
		/// <summary>
		/// Stores value as the client id, which the constructor seeds to an empty string.
		/// </summary>
		public void SetPort(System.String value)
		{
			try
			{
				holder.Connection.SetClientId(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Returns the raw client profile code with no range check. GetAuthMode turns it into a
		/// name.
		/// </summary>
		public System.Int32 GetAuthModeValue()
		{
			System.Int32 result;
			result = holder.Connection.GetClientProfile();
			return result;
		}
		/// <summary>
		/// Maps the client profile code to its name: 0 APPLICATION, 1 WEB_SERVER, 2 DEVICE, 3
		/// MOBILE, 4 BROWSER, 5 JWT. Any other code throws, wrapped as MelmeTroException.
		/// </summary>
		public System.String GetAuthMode()
		{
			System.Int32 code;
			System.Exception error;
			System.String name;
			try
			{
				code = GetAuthModeValue();
				switch (code)
				{
					case ModeAutomatic:
					name = "APPLICATION";
					break;
					case ModeAlways:
					name = "WEB_SERVER";
					break;
					case ModeNever:
					name = "DEVICE";
					break;
					case ModeTunnel:
					name = "MOBILE";
					break;
					case ModeSameScheme:
					name = "BROWSER";
					break;
					case ModeBrowser:
					name = "JWT";
					break;
					default:
					// The handler just below catches the ConnectionException thrown here and
					// rethrows it as MelmeTroException. For example, code 9 produces the inner
					// message "The Enum value '9' is invalid." A ConnectionException from
					// GetAuthModeValue is wrapped the same way.
					throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return name;
		}
		/// <summary>
		/// Accepts any integer. SetClientProfile decides whether a code is rejected, and a
		/// ConnectionException from it is rethrown as MelmeTroException.
		/// </summary>
		public void SetAuthModeValue(System.Int32 value)
		{
			try
			{
				holder.Connection.SetClientProfile(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Rejects null, trims surrounding whitespace and looks the result up in a shared
		/// dictionary, which by default compares keys case-sensitively. For example, "  DEVICE "
		/// trims to "DEVICE", maps to 2 and calls SetAuthModeValue(2), while "device" is not found
		/// and throws.
		/// </summary>
		public void SetAuthMode(System.String value)
		{
			System.Exception error;
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				System.String trimmed = value.Trim();
				if (trimmed != null)
				{
					// Built on the first call and cached in the static LookupTables field, so
					// every wrapper instance reuses it. Each value the table holds must have a
					// case in the switch below, or a found name would fall through to the
					// invalid-value throw.
					if (LookupTables.LookupTable263 == null)
					{
						Dictionary<System.String, System.Int32> table = new Dictionary
						<System.String, System.Int32>(6);
						table.Add("APPLICATION", 0);
						table.Add("WEB_SERVER", 1);
						table.Add("DEVICE", 2);
						table.Add("MOBILE", 3);
						table.Add("BROWSER", 4);
						table.Add("JWT", 5);
						LookupTables.LookupTable263 = table;
					}

					System.Int32 index;
					// A name that is found returns from inside the switch. Any path that leaves
					// the switch, or a failed lookup, reaches the throw after the if.
					if (LookupTables.LookupTable263.TryGetValue(trimmed, out index))
					{
						switch (index)
						{
							case 0:
							SetAuthModeValue(0);
							return;
							case 1:
							SetAuthModeValue(1);
							return;
							case 2:
							SetAuthModeValue(2);
							return;
							case 3:
							SetAuthModeValue(3);
							return;
							case 4:
							SetAuthModeValue(4);
							return;
							case 5:
							SetAuthModeValue(5);
							return;
							default:
							break;
						}
					}
				}

				// The message quotes the untrimmed input, so " jwt " is reported with its spaces.
				// It is rejected because the lookup is case-sensitive.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the client secret, which the constructor seeds to an empty string. If the value is
		/// not a string, the result is null.
		/// </summary>
		public System.String GetSchema()
		{
			System.Object result;
			result = holder.Connection.GetClientSecret();
			return result as string;
		}
		/// <summary>
		/// Stores value as the client secret.
		/// </summary>
		public void SetSchema(System.String value)
		{
			try
			{
				holder.Connection.SetClientSecret(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the use-timeout flag from the connection, with no wrapping.
		/// </summary>
		public System.Boolean GetUseTimeout()
		{
			System.Boolean result;
			result = holder.Connection.GetUseTimeout();
			return result;
		}
		public void SetUseTimeout(System.Boolean value)
		{
			try
			{
				holder.Connection.SetUseTimeout(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the timeout text with a direct cast. SetTimeoutText writes it.
		/// </summary>
		public System.String GetTimeoutText()
		{
			System.String result;
			result = (System.String)holder.Connection.GetTimeoutText();
			return result;
		}
		public void SetTimeoutText(System.String value)
		{
			try
			{
				holder.Connection.SetTimeoutText(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Not wrapped: an invalid index raises the collection's own exception, not
		/// MelmeTroException.
		/// </summary>
		public void RemoveCookie(System.Int32 index)
		{
			holder.Connection.GetCookies().RemoveAt(index);
		}
		/// <summary>
		/// Empties the connection's cookie collection. As with the other cookie members, exceptions
		/// from the collection are not wrapped.
		/// </summary>
		public void ClearCookies()
		{
			holder.Connection.GetCookies().Clear();
		}
		/// <summary>
		/// Appends a default Cookie. Its name and value can then be set at index GetCookieCount() -
		/// 1.
		/// </summary>
		public void AddCookie()
		{
			holder.Connection.GetCookies().Add(new Cookie());
		}

		/// <summary>
		/// Appends a Cookie built from name and value at the end of the collection.
		/// </summary>
		public void AddCookie(System.String name, System.String value)
		{
			holder.Connection.GetCookies().Add(new Cookie(name, value));
		}
		/// <summary>
		/// Returns the current number of cookies. Valid indexes for the other cookie members run
		/// from 0 to this count minus 1.
		/// </summary>
		public System.Int32 GetCookieCount()
		{
			System.Int32 result;
			result = holder.Connection.GetCookies().Count;
			return result;
		}
		/// <summary>
		/// Each element is cast to Cookie, so an element of another type throws
		/// InvalidCastException. An index outside 0 to Count - 1 raises the collection's own
		/// exception, unwrapped.
		/// </summary>
		public System.String GetCookieDomain(System.Int32 index)
		{
			System.String result;
			// as string turns a non-string domain into null instead of throwing.
			result = ((Cookie)holder.Connection.GetCookies()[index]).GetDomain() as string;
			return result;
		}
		public System.String GetCookieExpires(System.Int32 index)
		{
			System.String result;
			result = ((Cookie)holder.Connection.GetCookies()[index]).GetExpires() as string;
			return result;
		}
		public System.String GetCookieName(System.Int32 index)
		{
			System.String result;
			result = (System.String)((Cookie)holder.Connection.GetCookies()[index]).GetName();
			return result;
		}
		/// <summary>
		/// The indexer and the cast run inside the try, but only a ConnectionException is caught. A
		/// bad index or a wrong element type still escapes unwrapped.
		/// </summary>
		public void SetCookieName(System.Int32 index, System.String value)
		{
			try
			{
				((Cookie)holder.Connection.GetCookies()[index]).SetName(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the cookie's path through its GetFrameworkLabel accessor, with a direct cast.
		/// </summary>
		public System.String GetCookiePath(System.Int32 index)
		{
			System.String result;
			result = (System.String)((Cookie)holder.Connection.GetCookies()[index]).GetFrameworkLabel();
			return result;
		}
		/// <summary>
		/// Reads the secure flag of the cookie at index.
		/// </summary>
		public System.Boolean GetCookieSecure(System.Int32 index)
		{
			System.Boolean result;
			result = ((Cookie)holder.Connection.GetCookies()[index]).GetSecure();
			return result;
		}
		public System.String GetCookieValue(System.Int32 index)
		{
			System.String result;
			result = (System.String)((Cookie)holder.Connection.GetCookies()[index]).GetValue();
			return result;
		}
		/// <summary>
		/// Only a ConnectionException from SetValue is wrapped. Index and cast failures pass
		/// through.
		/// </summary>
		public void SetCookieValue(System.Int32 index, System.String value)
		{
			try
			{
				((Cookie)holder.Connection.GetCookies()[index]).SetValue(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}
		/// <summary>
		/// Installs a newly constructed FirewallSettings, replacing the object whose host, port,
		/// type and credentials the members below read and write.
		/// </summary>
		public void ResetFirewall()
		{
			try
			{
				holder.Connection.SetFirewallSettings(new FirewallSettings());
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the auto-detect flag through the firewall settings' GetFrameworkLabel.
		/// SetFirewallAutoDetect writes it through SetAutoDetect.
		/// </summary>
		public System.Boolean GetFirewallAutoDetect()
		{
			System.Boolean result;
			result = holder.Connection.GetFirewallSettings().GetFrameworkLabel();
			return result;
		}
		public void SetFirewallAutoDetect(System.Boolean value)
		{
			try
			{
				holder.Connection.GetFirewallSettings().SetAutoDetect(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Returns the raw firewall type code. GetProxyTypeName turns it into a name.
		/// </summary>
		public System.Int32 GetProxyType()
		{
			System.Int32 result;
			result = holder.Connection.GetFirewallSettings().GetFirewallType();
			return result;
		}
		/// <summary>
		/// Names firewall codes 0 NONE, 1 TUNNEL, 2 SOCKS4 and 3 SOCKS5. Any other code, for
		/// example 4, throws "The Enum value '4' is invalid." and is rethrown as MelmeTroException.
		/// </summary>
		public System.String GetProxyTypeName()
		{
			System.Int32 code;
			System.Exception error;
			System.String name;
			try
			{
				code = GetProxyType();
				switch (code)
				{
					case 0:
					name = "NONE";
					break;
					case 1:
					name = "TUNNEL";
					break;
					case 2:
					name = "SOCKS4";
					break;
					case 3:
					name = "SOCKS5";
					break;
					default:
					throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return name;
		}
		/// <summary>
		/// Passes the code to the firewall settings without checking it first.
		/// </summary>
		public void SetProxyType(System.Int32 value)
		{
			try
			{
				holder.Connection.GetFirewallSettings().SetFirewallType(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Trims the input and compares it with == against the four names, which is ordinal and
		/// case-sensitive. For example, "SOCKS5" becomes 3 through SetProxyType(3). Unknown text
		/// throws with the untrimmed value in the message.
		/// </summary>
		public void SetProxyTypeName(System.String value)
		{
			System.Exception error;
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				System.String trimmed = value.Trim();
				if (trimmed != null)
				{
					if (trimmed == "NONE")
					{
						SetProxyType(0);
					}
					else if (trimmed == "TUNNEL")
					{
						SetProxyType(1);
					}
					else if (trimmed == "SOCKS4")
					{
						SetProxyType(2);
					}
					else if (trimmed == "SOCKS5")
					{
						SetProxyType(3);
					}
					else
					{
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the host from the settings object that GetFirewallSettings returns at the time of
		/// the call.
		/// </summary>
		public System.String GetProxyServer()
		{
			System.String result;
			result = (System.String)holder.Connection.GetFirewallSettings().GetHost();
			return result;
		}
		public void SetProxyServer(System.String value)
		{
			try
			{
				holder.Connection.GetFirewallSettings().SetHost(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads GetFirewallSettings().GetPassword(). SetProxyUser writes through SetPassword, so
		/// the two methods stay paired.
		/// </summary>
		public System.String GetProxyUser()
		{
			System.String result;
			result = (System.String)holder.Connection.GetFirewallSettings().GetPassword();
			return result;
		}
		public void SetProxyUser(System.String value)
		{
			try
			{
				holder.Connection.GetFirewallSettings().SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the firewall settings' port as an integer.
		/// </summary>
		public System.Int32 GetProxyPort()
		{
			System.Int32 result;
			result = holder.Connection.GetFirewallSettings().GetPort();
			return result;
		}
		/// <summary>
		/// Passes the port to the firewall settings without checking its range.
		/// </summary>
		public void SetProxyPort(System.Int32 value)
		{
			try
			{
				holder.Connection.GetFirewallSettings().SetPort(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads GetFirewallSettings().GetUser() and returns null if the value is not a string.
		/// SetProxyPassword writes through SetUser.
		/// </summary>
		public System.String GetProxyPassword()
		{
			System.String result;
			result = holder.Connection.GetFirewallSettings().GetUser() as string;
			return result;
		}
		public void SetProxyPassword(System.String value)
		{
			try
			{
				holder.Connection.GetFirewallSettings().SetUser(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Returns the raw proxy auto auth code, which the constructor seeds to 0.
		/// </summary>
		public System.Int32 GetProxyAutoAuthMode()
		{
			System.Int32 result;
			result = holder.Connection.GetProxyAutoAuthMode();
			return result;
		}
		/// <summary>
		/// Names 0 NEVER, 1 ALWAYS and 2 SAME_SCHEME. A code of 3 or more, or a negative code,
		/// throws and is rethrown as MelmeTroException.
		/// </summary>
		public System.String GetProxyAutoAuthName()
		{
			System.Int32 code;
			System.Exception error;
			System.String name;
			try
			{
				code = GetProxyAutoAuthMode();
				switch (code)
				{
					case 0:
					name = "NEVER";
					break;
					case 1:
					name = "ALWAYS";
					break;
					case 2:
					name = "SAME_SCHEME";
					break;
					default:
					throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return name;
		}
		/// <summary>
		/// Stores the code unchanged. SetProxyAutoAuthName calls this method after matching a name.
		/// </summary>
		public void SetProxyAutoAuthMode(System.Int32 value)
		{
			try
			{
				holder.Connection.SetProxyAutoAuthMode(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Trims the input, then matches one of the three names exactly. For example, "SAME_SCHEME"
		/// becomes 2. Any other text, including lowercase spellings, throws.
		/// </summary>
		public void SetProxyAutoAuthName(System.String value)
		{
			System.Exception error;
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				System.String trimmed = value.Trim();
				if (trimmed != null)
				{
					if (trimmed == "NEVER")
					{
						SetProxyAutoAuthMode(0);
					}
					else if (trimmed == "ALWAYS")
					{
						SetProxyAutoAuthMode(1);
					}
					else if (trimmed == "SAME_SCHEME")
					{
						SetProxyAutoAuthMode(2);
					}
					else
					{
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the proxy SSL type as a string. If the value is not a string, the result is null.
		/// </summary>
		public System.String GetProxySslType()
		{
			System.String result;
			result = holder.Connection.GetProxySslType() as string;
			return result;
		}
		public void SetProxySslType(System.String value)
		{
			try
			{
				holder.Connection.SetProxySslType(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the firewall host straight from the connection. It is separate from the
		/// FirewallSettings host that GetProxyServer uses.
		/// </summary>
		public System.String GetFirewallHost()
		{
			System.String result;
			result = holder.Connection.GetFirewallHost() as string;
			return result;
		}
		public void SetFirewallHost(System.String value)
		{
			try
			{
				holder.Connection.SetFirewallHost(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Read-only here, because the wrapper has no matching setter for this flag.
		/// </summary>
		public System.Boolean GetUseFirewall()
		{
			System.Boolean result;
			result = holder.Connection.GetUseFirewall();
			return result;
		}
		/// <summary>
		/// Reads the firewall user from the connection with a direct cast.
		/// </summary>
		public System.String GetFirewallUser()
		{
			System.String result;
			result = (System.String)holder.Connection.GetFirewallUser();
			return result;
		}
		public void SetFirewallUser(System.String value)
		{
			try
			{
				holder.Connection.SetFirewallUser(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the firewall password with a direct cast. SetFirewallPassword writes it.
		/// </summary>
		public System.String GetFirewallPassword()
		{
			System.String result;
			result = (System.String)holder.Connection.GetFirewallPassword();
			return result;
		}
		public void SetFirewallPassword(System.String value)
		{
			try
			{
				holder.Connection.SetFirewallPassword(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the firewall type as a string. It is distinct from the integer code behind
		/// GetProxyType.
		/// </summary>
		public System.String GetFirewallType()
		{
			System.String result;
			result = (System.String)holder.Connection.GetFirewallType();
			return result;
		}
		public void SetFirewallType(System.String value)
		{
			try
			{
				holder.Connection.SetFirewallType(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Form entries work like cookies: indexed access, collection errors that are not wrapped,
		/// and casts to KeyValueItem2 on read.
		/// </summary>
		public void RemoveFormEntry(System.Int32 index)
		{
			holder.Connection.GetFormEntries().RemoveAt(index);
		}
		public void ClearFormEntries()
		{
			holder.Connection.GetFormEntries().Clear();
		}
		/// <summary>
		/// Appends an empty KeyValueItem2. Its name and value can then be set at index
		/// GetFormEntryCount() - 1.
		/// </summary>
		public void AddFormEntry()
		{
			holder.Connection.GetFormEntries().Add(new KeyValueItem2());
		}

		/// <summary>
		/// Appends a KeyValueItem2 built from name and value at the end of the collection.
		/// </summary>
		public void AddFormEntry(System.String name, System.String value)
		{
			holder.Connection.GetFormEntries().Add(new KeyValueItem2(name, value));
		}
		public System.Int32 GetFormEntryCount()
		{
			System.Int32 result;
			result = holder.Connection.GetFormEntries().Count;
			return result;
		}
		/// <summary>
		/// The element is cast to KeyValueItem2, and the name goes through as string, so a
		/// non-string name reads as null.
		/// </summary>
		public System.String GetFormEntryName(System.Int32 index)
		{
			System.String result;
			result = ((KeyValueItem2)holder.Connection.GetFormEntries()[index]).GetName() as string;
			return result;
		}
		/// <summary>
		/// Only a ConnectionException from SetName is wrapped. An out-of-range index raises the
		/// collection's exception unchanged.
		/// </summary>
		public void SetFormEntryName(System.Int32 index, System.String value)
		{
			try
			{
				((KeyValueItem2)holder.Connection.GetFormEntries()[index]).SetName(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the entry's value with a direct cast, so a non-string value throws
		/// InvalidCastException.
		/// </summary>
		public System.String GetFormEntryValue(System.Int32 index)
		{
			System.String result;
			result = (System.String)((KeyValueItem2)holder.Connection.GetFormEntries()[index]).GetValue();
			return result;
		}
		public void SetFormEntryValue(System.Int32 index, System.String value)
		{
			try
			{
				((KeyValueItem2)holder.Connection.GetFormEntries()[index]).SetValue(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Text items can be counted and edited by index, but this wrapper does not add or remove
		/// them.
		/// </summary>
		public System.Int32 GetTextItemCount()
		{
			System.Int32 result;
			result = holder.Connection.GetTextItems().Count;
			return result;
		}
		/// <summary>
		/// Casts the element to TextAccumulator2 and reads its label through GetFrameworkLabel.
		/// </summary>
		public System.String GetTextItemLabel(System.Int32 index)
		{
			System.String result;
			result = (System.String)((TextAccumulator2)holder.Connection.GetTextItems()[index]).GetFrameworkLabel();
			return result;
		}
		/// <summary>
		/// Only a ConnectionException from SetText is wrapped. Index and cast errors pass through.
		/// </summary>
		public void SetTextItemText(System.Int32 index, System.String value)
		{
			try
			{
				((TextAccumulator2)holder.Connection.GetTextItems()[index]).SetText(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the item's buffer with a direct cast. SetTextItemBuffer writes it through
		/// SetBuffer.
		/// </summary>
		public System.String GetTextItemBuffer(System.Int32 index)
		{
			System.String result;
			result = (System.String)((TextAccumulator2)holder.Connection.GetTextItems()[index]).GetBuffer();
			return result;
		}
		public void SetTextItemBuffer(System.Int32 index, System.String value)
		{
			try
			{
				((TextAccumulator2)holder.Connection.GetTextItems()[index]).SetBuffer(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Returns the connection's post data through as, so a value that is not a byte array reads
		/// as null.
		/// </summary>
		public System.Byte[] GetPostData()
		{
			System.Byte[] result;
			result = holder.Connection.GetPostData() as System.Byte[];
			return result;
		}
		/// <summary>
		/// Hands the caller's array to the connection directly. Unlike the certificate setters, it
		/// does not clone the array first.
		/// </summary>
		public void SetPostData(System.Byte[] value)
		{
			try
			{
				holder.Connection.SetPostData(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Sends only the window of value that EncodingHelper.SliceBytes cuts out with offset and
		/// length. For example, offset 2 and length 3 on a 10-byte array target bytes 2 to 4.
		/// </summary>
		public void SetPostData(System.Byte[] value, System.Int32 offset, System.Int32 length)
		{
			try
			{
				holder.Connection.SetPostData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Turns the text into bytes with EncodingHelper.EncodeDefault before storing it as post
		/// data.
		/// </summary>
		public void SetPostDataText(System.String value)
		{
			try
			{
				holder.Connection.SetPostData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the connection's custom text with a direct cast.
		/// </summary>
		public System.String GetCustomText()
		{
			System.String result;
			result = (System.String)holder.Connection.GetCustomText();
			return result;
		}
		public void SetCustomText(System.String value)
		{
			try
			{
				holder.Connection.SetCustomText(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Replaces the proxy settings with a new ProxySettings2. The Auth and File members below
		/// read and write whichever settings object GetProxySettings returns at the time of the
		/// call.
		/// </summary>
		public void ResetProxy()
		{
			try
			{
				holder.Connection.SetProxySettings(new ProxySettings2());
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Builds a new ProxySettings2 from server and port only, replacing the previous settings
		/// object instead of editing it.
		/// </summary>
		public void SetProxy(System.String server, System.Int32 port)
		{
			try
			{
				holder.Connection.SetProxySettings(new ProxySettings2(server, port));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Does the same as the two-argument overload, adding user and password to the new settings
		/// object.
		/// </summary>
		public void SetProxy(System.String server, System.Int32 port, System.String user, System.String password)
		{
			try
			{
				holder.Connection.SetProxySettings(new ProxySettings2(server, port, user, password));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the code from GetProxySettings().GetFrameworkLabel(). GetAuthSchemeName turns it
		/// into a name.
		/// </summary>
		public System.Int32 GetAuthScheme()
		{
			System.Int32 result;
			result = holder.Connection.GetProxySettings().GetFrameworkLabel();
			return result;
		}
		/// <summary>
		/// Names 0 BASIC, 1 DIGEST, 2 PROPRIETARY, 3 NONE, 4 NTLM and 5 NEGOTIATE. For example, 4
		/// gives "NTLM". Codes outside 0 to 5 throw and are rethrown as MelmeTroException.
		/// </summary>
		public System.String GetAuthSchemeName()
		{
			System.Int32 code;
			System.Exception error;
			System.String name;
			try
			{
				code = GetAuthScheme();
				switch (code)
				{
					case 0:
					name = "BASIC";
					break;
					case 1:
					name = "DIGEST";
					break;
					case 2:
					name = "PROPRIETARY";
					break;
					case 3:
					name = "NONE";
					break;
					case 4:
					name = "NTLM";
					break;
					case 5:
					name = "NEGOTIATE";
					break;
					default:
					throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return name;
		}
		/// <summary>
		/// Writes the code through the proxy settings' SetStatus, with no range check.
		/// </summary>
		public void SetAuthScheme(System.Int32 value)
		{
			try
			{
				holder.Connection.GetProxySettings().SetStatus(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Rejects null, then looks up the trimmed name in LookupTables.LookupTable264, which is
		/// built on the first call. For example, " NEGOTIATE " maps to 5 and calls
		/// SetAuthScheme(5). An unknown name falls through to the throw at the end.
		/// </summary>
		public void SetAuthSchemeName(System.String value)
		{
			System.Exception error;
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				System.Object trimmed = value.Trim();
				if (trimmed is System.String)
				{
					if (LookupTables.LookupTable264 == null)
					{
						// The capacity of 6 matches the six entries. The keys must stay equal to
						// the names GetAuthSchemeName returns so that a name read from the getter
						// can be passed back to this setter.
						Dictionary<System.String, System.Int32> table = new Dictionary
						<System.String, System.Int32>(6);
						table.Add("BASIC", 0);
						table.Add("DIGEST", 1);
						table.Add("PROPRIETARY", 2);
						table.Add("NONE", 3);
						table.Add("NTLM", 4);
						table.Add("NEGOTIATE", 5);
						LookupTables.LookupTable264 = table;
					}

					System.Int32 index;
					if (LookupTables.LookupTable264.TryGetValue((System.String) trimmed, out index))
					{
						switch (index)
						{
							case 0:
							SetAuthScheme(0);
							return;
							case 1:
							SetAuthScheme(1);
							return;
							case 2:
							SetAuthScheme(2);
							return;
							case 3:
							SetAuthScheme(3);
							return;
							case 4:
							SetAuthScheme(4);
							return;
							case 5:
							SetAuthScheme(5);
							return;
							default:
							break;
						}
					}
				}

				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the flag from GetProxySettings().IsEnabled().
		/// </summary>
		public System.Boolean GetUseAuthentication()
		{
			System.Boolean result;
			result = holder.Connection.GetProxySettings().IsEnabled();
			return result;
		}
		public void SetUseAuthentication(System.Boolean value)
		{
			try
			{
				holder.Connection.GetProxySettings().SetEnabled(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads GetProxySettings().GetPassword(). SetAuthUser writes through SetPassword.
		/// </summary>
		public System.String GetAuthUser()
		{
			System.String result;
			result = holder.Connection.GetProxySettings().GetPassword() as string;
			return result;
		}
		public void SetAuthUser(System.String value)
		{
			try
			{
				holder.Connection.GetProxySettings().SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the proxy settings' port as an integer.
		/// </summary>
		public System.Int32 GetAuthPort()
		{
			System.Int32 result;
			result = holder.Connection.GetProxySettings().GetPort();
			return result;
		}
		public void SetAuthPort(System.Int32 value)
		{
			try
			{
				holder.Connection.GetProxySettings().SetPort(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the proxy settings' server URL. SetAuthPassword writes through SetServerUrl.
		/// </summary>
		public System.String GetAuthPassword()
		{
			System.String result;
			result = holder.Connection.GetProxySettings().GetServerUrl() as string;
			return result;
		}
		public void SetAuthPassword(System.String value)
		{
			try
			{
				holder.Connection.GetProxySettings().SetServerUrl(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the mode code from the proxy settings. GetFileFormatName turns it into a name.
		/// </summary>
		public System.Int32 GetFileFormat()
		{
			System.Int32 result;
			result = holder.Connection.GetProxySettings().GetMode();
			return result;
		}
		/// <summary>
		/// Names 0 AUTOMATIC, 1 ALWAYS, 2 NEVER and 3 TUNNEL. Any other code throws and is rethrown
		/// as MelmeTroException.
		/// </summary>
		public System.String GetFileFormatName()
		{
			System.Int32 code;
			System.Exception error;
			System.String name;
			try
			{
				code = GetFileFormat();
				switch (code)
				{
					case 0:
					name = "AUTOMATIC";
					break;
					case 1:
					name = "ALWAYS";
					break;
					case 2:
					name = "NEVER";
					break;
					case 3:
					name = "TUNNEL";
					break;
					default:
					throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return name;
		}
		/// <summary>
		/// Passes the code to the proxy settings' SetMode without checking it.
		/// </summary>
		public void SetFileFormat(System.Int32 value)
		{
			try
			{
				holder.Connection.GetProxySettings().SetMode(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Requires an exact match after trimming. For example, "TUNNEL" becomes 3 through
		/// SetFileFormat(3), while "Tunnel" throws.
		/// </summary>
		public void SetFileFormatName(System.String value)
		{
			System.Exception error;
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				System.String trimmed = value.Trim();
				if (trimmed != null)
				{
					if (trimmed == "AUTOMATIC")
					{
						SetFileFormat(0);
					}
					else if (trimmed == "ALWAYS")
					{
						SetFileFormat(1);
					}
					else if (trimmed == "NEVER")
					{
						SetFileFormat(2);
					}
					else if (trimmed == "TUNNEL")
					{
						SetFileFormat(3);
					}
					else
					{
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads GetProxySettings().GetUserName(). SetFileLocation writes through SetUserName.
		/// </summary>
		public System.String GetFileLocation()
		{
			System.String result;
			result = holder.Connection.GetProxySettings().GetUserName() as string;
			return result;
		}
		public void SetFileLocation(System.String value)
		{
			try
			{
				holder.Connection.GetProxySettings().SetUserName(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the file name held on the connection itself, which the constructor seeds to an
		/// empty string.
		/// </summary>
		public System.String GetFileName()
		{
			System.String result;
			result = holder.Connection.GetFileName() as string;
			return result;
		}
		public void SetFileName(System.String value)
		{
			try
			{
				holder.Connection.SetFileName(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the file directory with a direct cast.
		/// </summary>
		public System.String GetFileDirectory()
		{
			System.String result;
			result = (System.String)holder.Connection.GetFileDirectory();
			return result;
		}
		public void SetFileDirectory(System.String value)
		{
			try
			{
				holder.Connection.SetFileDirectory(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the refresh token. SetFileContentText writes it.
		/// </summary>
		public System.String GetFileContent()
		{
			System.String result;
			result = holder.Connection.GetRefreshToken() as string;
			return result;
		}
		public void SetFileContentText(System.String value)
		{
			try
			{
				holder.Connection.SetRefreshToken(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the redirect URI, which the constructor seeds to an empty string.
		/// </summary>
		public System.String GetFileSubject()
		{
			System.String result;
			result = holder.Connection.GetRedirectUri() as string;
			return result;
		}
		public void SetFileSubject(System.String value)
		{
			try
			{
				holder.Connection.SetRedirectUri(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the server auth URL. SetFileKey writes it.
		/// </summary>
		public System.String GetFileKey()
		{
			System.String result;
			result = holder.Connection.GetServerAuthUrl() as string;
			return result;
		}
		public void SetFileKey(System.String value)
		{
			try
			{
				holder.Connection.SetServerAuthUrl(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the server token URL with a direct cast.
		/// </summary>
		public System.String GetFileHeader()
		{
			System.String result;
			result = (System.String)holder.Connection.GetServerTokenUrl();
			return result;
		}
		public void SetFileHeader(System.String value)
		{
			try
			{
				holder.Connection.SetServerTokenUrl(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Passes an empty CertificateRecord to SetCertificate. The Blob and Certificate members
		/// below read and write whatever GetCertificate() returns.
		/// </summary>
		public void ClearFileAttachments()
		{
			try
			{
				holder.Connection.SetCertificate(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Builds a new CertificateRecord from value on each call and passes it to SetCertificate,
		/// rather than adding to a collection.
		/// </summary>
		public void AddFileAttachment(System.String value)
		{
			try
			{
				holder.Connection.SetCertificate(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Clones the array first, so later changes to value by the caller do not reach the record.
		/// A null array passes through as null.
		/// </summary>
		public void AddFileAttachmentBytes(System.Byte[] value)
		{
			try
			{
				holder.Connection.SetCertificate(new CertificateRecord(value == null ? null : (System.Byte[])
				(value.Clone())));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// The four overloads differ only in whether store and data arrive as strings or byte
		/// arrays. Every byte array argument is cloned, and null stays null.
		/// </summary>
		public void LoadCertificate(System.Int32 storeType, System.String store, System.String password, System.String subject)
		{
			try
			{
				holder.Connection.SetCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void LoadCertificate(System.Int32 storeType, System.String store, System.String password, System.Byte[] data)
		{
			try
			{
				holder.Connection.SetCertificate(new CertificateRecord(storeType, store, password, data == null ? null : (System.Byte[])
				(data.Clone())));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void LoadCertificate(System.Int32 storeType, System.Byte[] store, System.String password, System.String subject)
		{
			try
			{
				holder.Connection.SetCertificate(new CertificateRecord(storeType, store == null ? null : (System.Byte[])
				(store.Clone()), password, subject));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void LoadCertificate(System.Int32 storeType, System.Byte[] store, System.String password, System.Byte[] data)
		{
			try
			{
				holder.Connection.SetCertificate(new CertificateRecord(storeType, store == null ? null : (System.Byte[])
				(store.Clone()), password, data == null ? null : (System.Byte[])
				(data.Clone())));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads GetValidFromText from the record that GetCertificate() returns. The result is null
		/// if it is not a string.
		/// </summary>
		public System.String GetBlobText()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetValidFromText() as string;
			return result;
		}
		/// <summary>
		/// Reads the record's export data with a direct cast to byte[].
		/// </summary>
		public System.Byte[] GetBlobBytes()
		{
			System.Byte[] result;
			result = (System.Byte[])holder.Connection.GetCertificate().GetExportData();
			return result;
		}
		/// <summary>
		/// Loads the record from a cloned copy of the bytes through LoadFromData.
		/// </summary>
		public void SetBlobBytes(System.Byte[] value)
		{
			try
			{
				holder.Connection.GetCertificate().LoadFromData(value == null ? null : (System.Byte[])
				(value.Clone()));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Loads only the slice that EncodingHelper.SliceBytes produces from value, offset and
		/// length.
		/// </summary>
		public void SetBlobBytes(System.Byte[] value, System.Int32 offset, System.Int32 length)
		{
			try
			{
				holder.Connection.GetCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Loads from the bytes that EncodingHelper.EncodeDefault produces from the text.
		/// </summary>
		public void SetBlobText(System.String value)
		{
			try
			{
				holder.Connection.GetCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetBlobName()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetValidToText() as string;
			return result;
		}
		public System.String GetBlobType()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetEnhancedKeyUsage() as string;
			return result;
		}
		/// <summary>
		/// Writes through SetEnhancedKeyUsage. GetBlobType reads the same property through
		/// GetEnhancedKeyUsage.
		/// </summary>
		public void SetBlobPath(System.String value)
		{
			try
			{
				holder.Connection.GetCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetBlobTag()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetSshPublicKey() as string;
			return result;
		}
		public System.String GetBlobData()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetSerialNumber() as string;
			return result;
		}
		public System.String GetBlobSubject()
		{
			System.String result;
			result = (System.String)holder.Connection.GetCertificate().GetTextData();
			return result;
		}
		/// <summary>
		/// Returns the record's HasPrivateKey result.
		/// </summary>
		public System.Boolean GetBlobEncoded()
		{
			System.Boolean result;
			result = holder.Connection.GetCertificate().HasPrivateKey();
			return result;
		}
		public System.String GetBlobLabel()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetKeyContainer() as string;
			return result;
		}
		public System.String GetBlobMode()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetCharData() as string;
			return result;
		}
		public System.String GetBlobEncoding()
		{
			System.String result;
			result = (System.String)holder.Connection.GetCertificate().GetKeyAlgorithmName();
			return result;
		}
		/// <summary>
		/// Passes value to the record's SetKeyAlgorithm. GetBlobEncoding reads it back through
		/// GetKeyAlgorithmName.
		/// </summary>
		public void SetBlobEncoding(System.String value)
		{
			try
			{
				holder.Connection.GetCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Returns the record's GetVersion value.
		/// </summary>
		public System.Int32 GetBlobSize()
		{
			System.Int32 result;
			result = holder.Connection.GetCertificate().GetVersion();
			return result;
		}
		public System.String GetCertificateHandle()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetFriendlyName() as string;
			return result;
		}
		public System.String GetCertificateSubject()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetSubjectSummary() as string;
			return result;
		}

		/// <summary>
		/// Reads the store bytes with a direct cast. SetCertificateBytes loads them through
		/// SetStoreData.
		/// </summary>
		public System.Byte[] GetCertificateBytes()
		{
			System.Byte[] result;
			result = (System.Byte[])holder.Connection.GetCertificate().GetStoreBytes();
			return result;
		}
		/// <summary>
		/// Clones the array before SetStoreData, and null stays null.
		/// </summary>
		public void SetCertificateBytes(System.Byte[] value)
		{
			try
			{
				holder.Connection.GetCertificate().SetStoreData(value == null ? null : (System.Byte[])
				(value.Clone()));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SetCertificateBytes(System.Byte[] value, System.Int32 offset, System.Int32 length)
		{
			try
			{
				holder.Connection.GetCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SetCertificateText(System.String value)
		{
			try
			{
				holder.Connection.GetCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads GetDotNetLabelText. SetCertificatePath writes through SetStorePath.
		/// </summary>
		public System.String GetCertificatePath()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetDotNetLabelText() as string;
			return result;
		}
		public void SetCertificatePath(System.String value)
		{
			try
			{
				holder.Connection.GetCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.Int32 GetCertificateStoreType()
		{
			System.Int32 result;
			result = holder.Connection.GetCertificate().GetStoreType();
			return result;
		}
		/// <summary>
		/// Names store type codes 0 to 17 in the same order as the table in
		/// SetCertificateStoreTypeName. For example, 13 is "SSHPUBLIC_KEY_FILE". Any other code
		/// throws and is rethrown as MelmeTroException.
		/// </summary>
		public System.String GetCertificateStoreTypeName()
		{
			System.Int32 code;
			System.Exception error;
			System.String name;
			try
			{
				code = GetCertificateStoreType();
				switch (code)
				{
					case 0:
					name = "USER";
					break;
					case 1:
					name = "MACHINE";
					break;
					case 2:
					name = "PFXFILE";
					break;
					case 3:
					name = "PFXBLOB";
					break;
					case 4:
					name = "JKSFILE";
					break;
					case 5:
					name = "JKSBLOB";
					break;
					case 6:
					name = "PEMKEY_FILE";
					break;
					case 7:
					name = "PEMKEY_BLOB";
					break;
					case 8:
					name = "PUBLIC_KEY_FILE";
					break;
					case 9:
					name = "PUBLIC_KEY_BLOB";
					break;
					case 10:
					name = "SSHPUBLIC_KEY_BLOB";
					break;
					case 11:
					name = "P7BFILE";
					break;
					case 12:
					name = "P7BBLOB";
					break;
					case 13:
					name = "SSHPUBLIC_KEY_FILE";
					break;
					case 14:
					name = "PPKFILE";
					break;
					case 15:
					name = "PPKBLOB";
					break;
					case 16:
					name = "XMLFILE";
					break;
					case 17:
					name = "XMLBLOB";
					break;
					default:
					throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return name;
		}
		public void SetCertificateStoreType(System.Int32 value)
		{
			try
			{
				holder.Connection.GetCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Parses the 18 store type names through LookupTables.LookupTable265, which is built on
		/// the first call. For example, " PPKBLOB" maps to 15, and the switch passes that code to
		/// SetCertificateStoreType.
		/// </summary>
		public void SetCertificateStoreTypeName(System.String value)
		{
			System.Exception error;
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				System.Object trimmed = value.Trim();
				if (trimmed is System.String)
				{
					if (LookupTables.LookupTable265 == null)
					{
						// The capacity of 18 matches the 18 entries. Keeping these keys equal to
						// the names in GetCertificateStoreTypeName lets a name read from the
						// getter be fed back to this setter.
						Dictionary<System.String, System.Int32> table = new Dictionary
						<System.String, System.Int32>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable265 = table;
					}

					System.Int32 index;
					if (LookupTables.LookupTable265.TryGetValue((System.String) trimmed, out index))
					{
						switch (index)
						{
							case 0:
							SetCertificateStoreType(0);
							return;
							case 1:
							SetCertificateStoreType(1);
							return;
							case 2:
							SetCertificateStoreType(2);
							return;
							case 3:
							SetCertificateStoreType(3);
							return;
							case 4:
							SetCertificateStoreType(4);
							return;
							case 5:
							SetCertificateStoreType(5);
							return;
							case 6:
							SetCertificateStoreType(6);
							return;
							case 7:
							SetCertificateStoreType(7);
							return;
							case 8:
							SetCertificateStoreType(8);
							return;
							case 9:
							SetCertificateStoreType(9);
							return;
							case 10:
							SetCertificateStoreType(10);
							return;
							case 11:
							SetCertificateStoreType(11);
							return;
							case 12:
							SetCertificateStoreType(12);
							return;
							case 13:
							SetCertificateStoreType(13);
							return;
							case 14:
							SetCertificateStoreType(14);
							return;
							case 15:
							SetCertificateStoreType(15);
							return;
							case 16:
							SetCertificateStoreType(16);
							return;
							case 17:
							SetCertificateStoreType(17);
							return;
							default:
							break;
						}
					}
				}

				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the record's subject name. SetCertificateStore instead loads by subject through
		/// LoadBySubject.
		/// </summary>
		public System.String GetCertificateStore()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetSubjectName() as string;
			return result;
		}
		public void SetCertificateStore(System.String value)
		{
			try
			{
				holder.Connection.GetCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the record's subject alternative name text. The result is null if it is not a
		/// string.
		/// </summary>
		public System.String GetCertificateStorePassword()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetSubjectAltNameText() as string;
			return result;
		}
		/// <summary>
		/// Reads the thumbprint text with a direct cast.
		/// </summary>
		public System.String GetCertificateAlias()
		{
			System.String result;
			result = (System.String)holder.Connection.GetCertificate().GetThumbprintText();
			return result;
		}
		public System.String GetCertificateIssuer()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetIssuerText() as string;
			return result;
		}
		/// <summary>
		/// Reads the key usage text. SetCertificateSerial writes it through SetKeyUsageText.
		/// </summary>
		public System.String GetCertificateSerial()
		{
			System.String result;
			result = (System.String)holder.Connection.GetCertificate().GetKeyUsageText();
			return result;
		}
		public void SetCertificateSerial(System.String value)
		{
			try
			{
				holder.Connection.GetCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the key usage flags as an integer, paired with SetKeyUsageFlags.
		/// </summary>
		public System.Int32 GetCertificateKeyType()
		{
			System.Int32 result;
			result = holder.Connection.GetCertificate().GetKeyUsageFlags();
			return result;
		}
		public void SetCertificateKeyType(System.Int32 value)
		{
			try
			{
				holder.Connection.GetCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetCertificateFingerprint()
		{
			System.String result;
			result = holder.Connection.GetCertificate().GetPrivateKeyName() as string;
			return result;
		}
		/// <summary>
		/// Passes an empty CertificateRecord to SetSslClientCertificate, which is a separate slot
		/// from the one GetCertificate() returns. The wrapper has no getter for this slot.
		/// </summary>
		public void ClearCertificates()
		{
			try
			{
				holder.Connection.SetSslClientCertificate(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void AddCertificatePath(System.String value)
		{
			try
			{
				holder.Connection.SetSslClientCertificate(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void AddCertificateBytes(System.Byte[] value)
		{
			try
			{
				holder.Connection.SetSslClientCertificate(new CertificateRecord(value == null ? null : (System.Byte[])
				(value.Clone())));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// These overloads mirror LoadCertificate but target SetSslClientCertificate. Each byte
		/// array argument is cloned first.
		/// </summary>
		public void AddCertificate(System.Int32 storeType, System.String store, System.String password, System.String subject)
		{
			try
			{
				holder.Connection.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void AddCertificate(System.Int32 storeType, System.String store, System.String password, System.Byte[] data)
		{
			try
			{
				holder.Connection.SetSslClientCertificate(new CertificateRecord(storeType, store, password, data == null ? null : (System.Byte[])
				(data.Clone())));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void AddCertificate(System.Int32 storeType, System.Byte[] store, System.String password, System.String subject)
		{
			try
			{
				holder.Connection.SetSslClientCertificate(new CertificateRecord(storeType, store == null ? null : (System.Byte[])
				(store.Clone()), password, subject));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void AddCertificate(System.Int32 storeType, System.Byte[] store, System.String password, System.Byte[] data)
		{
			try
			{
				holder.Connection.SetSslClientCertificate(new CertificateRecord(storeType, store == null ? null : (System.Byte[])
				(store.Clone()), password, data == null ? null : (System.Byte[])
				(data.Clone())));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		
		/// <summary>
		/// The SSH key members mirror the Blob members but act on GetSshKey(). Most getters here
		/// use direct casts, so a non-string value throws instead of giving null.
		/// </summary>
		public System.String GetSshKeyText()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetValidFromText();
			return result;
		}
		public System.Byte[] GetSshKeyBytes()
		{
			System.Byte[] result;
			result = (System.Byte[])holder.Connection.GetSshKey().GetExportData();
			return result;
		}
		/// <summary>
		/// Clones the array before LoadFromData, and null passes through as null.
		/// </summary>
		public void SetSshKeyBytes(System.Byte[] value)
		{
			try
			{
				holder.Connection.GetSshKey().LoadFromData(value == null ? null : (System.Byte[])
				(value.Clone()));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Loads only the window that EncodingHelper.SliceBytes selects.
		/// </summary>
		public void SetSshKeyBytes(System.Byte[] value, System.Int32 offset, System.Int32 length)
		{
			try
			{
				holder.Connection.GetSshKey().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SetSshKeyText(System.String value)
		{
			try
			{
				holder.Connection.GetSshKey().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSshKeyName()
		{
			System.String result;
			result = holder.Connection.GetSshKey().GetValidToText() as string;
			return result;
		}
		public System.String GetSshKeyType()
		{
			System.String result;
			result = holder.Connection.GetSshKey().GetEnhancedKeyUsage() as string;
			return result;
		}
		public void SetSshKeyPath(System.String value)
		{
			try
			{
				holder.Connection.GetSshKey().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSshKeyPassphrase()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetSshPublicKey();
			return result;
		}
		public System.String GetSshKeyFile()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetSerialNumber();
			return result;
		}
		public System.String GetSshKeyLabel()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetTextData();
			return result;
		}
		/// <summary>
		/// Returns the key record's HasPrivateKey result.
		/// </summary>
		public System.Boolean GetSshKeyEncrypted()
		{
			System.Boolean result;
			result = holder.Connection.GetSshKey().HasPrivateKey();
			return result;
		}
		public System.String GetSshKeyComment()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetKeyContainer();
			return result;
		}
		public System.String GetSshKeyFormat()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetCharData();
			return result;
		}
		public System.String GetSshKeyAlgorithm()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetKeyAlgorithmName();
			return result;
		}
		public void SetSshKeyAlgorithm(System.String value)
		{
			try
			{
				holder.Connection.GetSshKey().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Returns the key record's GetVersion value as an integer.
		/// </summary>
		public System.Int32 GetSshKeyBits()
		{
			System.Int32 result;
			result = holder.Connection.GetSshKey().GetVersion();
			return result;
		}
		public System.String GetSshKeyFingerprint()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetFriendlyName();
			return result;
		}
		public System.String GetSshKeyPublic()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetSubjectSummary();
			return result;
		}

		public System.Byte[] GetSshKeyPrivateBytes()
		{
			System.Byte[] result;
			result = (System.Byte[])holder.Connection.GetSshKey().GetStoreBytes();
			return result;
		}
		/// <summary>
		/// Clones the array before SetStoreData on the SSH key record.
		/// </summary>
		public void SetSshKeyPrivateBytes(System.Byte[] value)
		{
			try
			{
				holder.Connection.GetSshKey().SetStoreData(value == null ? null : (System.Byte[])
				(value.Clone()));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SetSshKeyPrivateBytes(System.Byte[] value, System.Int32 offset, System.Int32 length)
		{
			try
			{
				holder.Connection.GetSshKey().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SetSshKeyPrivateText(System.String value)
		{
			try
			{
				holder.Connection.GetSshKey().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSshKeyPrivateName()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetDotNetLabelText();
			return result;
		}
		public void SetSshKeyPrivatePath(System.String value)
		{
			try
			{
				holder.Connection.GetSshKey().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.Int32 GetSshKeyStoreType()
		{
			System.Int32 result;
			result = holder.Connection.GetSshKey().GetStoreType();
			return result;
		}
		/// <summary>
		/// Uses the same 18 code-to-name pairs as GetCertificateStoreTypeName, applied to the SSH
		/// key record's store type.
		/// </summary>
		public System.String GetSshKeyStoreTypeName()
		{
			System.Int32 code;
			System.Exception error;
			System.String name;
			try
			{
				code = GetSshKeyStoreType();
				switch (code)
				{
					case 0:
					name = "USER";
					break;
					case 1:
					name = "MACHINE";
					break;
					case 2:
					name = "PFXFILE";
					break;
					case 3:
					name = "PFXBLOB";
					break;
					case 4:
					name = "JKSFILE";
					break;
					case 5:
					name = "JKSBLOB";
					break;
					case 6:
					name = "PEMKEY_FILE";
					break;
					case 7:
					name = "PEMKEY_BLOB";
					break;
					case 8:
					name = "PUBLIC_KEY_FILE";
					break;
					case 9:
					name = "PUBLIC_KEY_BLOB";
					break;
					case 10:
					name = "SSHPUBLIC_KEY_BLOB";
					break;
					case 11:
					name = "P7BFILE";
					break;
					case 12:
					name = "P7BBLOB";
					break;
					case 13:
					name = "SSHPUBLIC_KEY_FILE";
					break;
					case 14:
					name = "PPKFILE";
					break;
					case 15:
					name = "PPKBLOB";
					break;
					case 16:
					name = "XMLFILE";
					break;
					case 17:
					name = "XMLBLOB";
					break;
					default:
					throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return name;
		}
		public void SetSshKeyStoreType(System.Int32 value)
		{
			try
			{
				holder.Connection.GetSshKey().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Uses its own cached table, LookupTables.LookupTable266, with the same 18 keys as the
		/// certificate version. For example, "JKSFILE" maps to 4 through SetSshKeyStoreType(4).
		/// </summary>
		public void SetSshKeyStoreTypeName(System.String value)
		{
			System.Exception error;
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				System.Object trimmed = value.Trim();
				if (trimmed is System.String)
				{
					if (LookupTables.LookupTable266 == null)
					{
						Dictionary<System.String, System.Int32> table = new Dictionary
						<System.String, System.Int32>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable266 = table;
					}

					System.Int32 index;
					if (LookupTables.LookupTable266.TryGetValue((System.String) trimmed, out index))
					{
						switch (index)
						{
							case 0:
							SetSshKeyStoreType(0);
							return;
							case 1:
							SetSshKeyStoreType(1);
							return;
							case 2:
							SetSshKeyStoreType(2);
							return;
							case 3:
							SetSshKeyStoreType(3);
							return;
							case 4:
							SetSshKeyStoreType(4);
							return;
							case 5:
							SetSshKeyStoreType(5);
							return;
							case 6:
							SetSshKeyStoreType(6);
							return;
							case 7:
							SetSshKeyStoreType(7);
							return;
							case 8:
							SetSshKeyStoreType(8);
							return;
							case 9:
							SetSshKeyStoreType(9);
							return;
							case 10:
							SetSshKeyStoreType(10);
							return;
							case 11:
							SetSshKeyStoreType(11);
							return;
							case 12:
							SetSshKeyStoreType(12);
							return;
							case 13:
							SetSshKeyStoreType(13);
							return;
							case 14:
							SetSshKeyStoreType(14);
							return;
							case 15:
							SetSshKeyStoreType(15);
							return;
							case 16:
							SetSshKeyStoreType(16);
							return;
							case 17:
							SetSshKeyStoreType(17);
							return;
							default:
							break;
						}
					}
				}

				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSshKeyStoreName()
		{
			System.String result;
			result = holder.Connection.GetSshKey().GetSubjectName() as string;
			return result;
		}
		/// <summary>
		/// Loads the SSH key record by subject through LoadBySubject.
		/// </summary>
		public void SetSshKeyStoreName(System.String value)
		{
			try
			{
				holder.Connection.GetSshKey().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSshKeyStorePassword()
		{
			System.String result;
			result = holder.Connection.GetSshKey().GetSubjectAltNameText() as string;
			return result;
		}
		public System.String GetSshKeyStoreAlias()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetThumbprintText();
			return result;
		}
		public System.String GetSshKeyStoreIssuer()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetIssuerText();
			return result;
		}
		public System.String GetSshKeyStoreSerial()
		{
			System.String result;
			result = holder.Connection.GetSshKey().GetKeyUsageText() as string;
			return result;
		}
		public void SetSshKeyStoreSerial(System.String value)
		{
			try
			{
				holder.Connection.GetSshKey().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.Int32 GetSshKeyStoreKeyType()
		{
			System.Int32 result;
			result = holder.Connection.GetSshKey().GetKeyUsageFlags();
			return result;
		}
		/// <summary>
		/// Writes the integer flags through SetKeyUsageFlags on the SSH key record.
		/// </summary>
		public void SetSshKeyStoreKeyType(System.Int32 value)
		{
			try
			{
				holder.Connection.GetSshKey().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSshKeyStoreFingerprint()
		{
			System.String result;
			result = (System.String)holder.Connection.GetSshKey().GetPrivateKeyName();
			return result;
		}
		/// <summary>
		/// The SslCertificate members apply the same accessors to GetPeerCertificate(). Most
		/// getters here cast directly, so a non-string value throws InvalidCastException.
		/// </summary>
		public System.String GetSslCertificateText()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetValidFromText();
			return result;
		}
		public System.Byte[] GetSslCertificateBytes()
		{
			System.Byte[] result;
			result = (System.Byte[])holder.Connection.GetPeerCertificate().GetExportData();
			return result;
		}
		/// <summary>
		/// Clones before LoadFromData on the peer certificate record.
		/// </summary>
		public void SetSslCertificateBytes(System.Byte[] value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().LoadFromData(value == null ? null : (System.Byte[])
				(value.Clone()));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SetSslCertificateBytes(System.Byte[] value, System.Int32 offset, System.Int32 length)
		{
			try
			{
				holder.Connection.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SetSslCertificateText(System.String value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSslCertificateName()
		{
			System.String result;
			result = holder.Connection.GetPeerCertificate().GetValidToText() as string;
			return result;
		}
		public System.String GetSslCertificateType()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetEnhancedKeyUsage();
			return result;
		}
		public void SetSslCertificatePath(System.String value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSslCertificateSubject()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetSshPublicKey();
			return result;
		}
		public System.String GetSslCertificateAlias()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetSerialNumber();
			return result;
		}
		public System.String GetSslCertificateLabel()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetTextData();
			return result;
		}
		public System.Boolean GetSslCertificateEncrypted()
		{
			System.Boolean result;
			result = holder.Connection.GetPeerCertificate().HasPrivateKey();
			return result;
		}
		public System.String GetSslCertificateIssuer()
		{
			System.String result;
			result = holder.Connection.GetPeerCertificate().GetKeyContainer() as string;
			return result;
		}
		public System.String GetSslCertificateSerial()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetCharData();
			return result;
		}
		public System.String GetSslCertificateKey()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetKeyAlgorithmName();
			return result;
		}
		public void SetSslCertificateKey(System.String value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.Int32 GetSslCertificateKeyBits()
		{
			System.Int32 result;
			result = holder.Connection.GetPeerCertificate().GetVersion();
			return result;
		}
		public System.String GetSslCertificateStore()
		{
			System.String result;
			result = holder.Connection.GetPeerCertificate().GetFriendlyName() as string;
			return result;
		}
		public System.String GetSslCertificateStorePassword()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetSubjectSummary();
			return result;
		}

		public System.Byte[] GetSslCertificateStoreBytes()
		{
			System.Byte[] result;
			result = (System.Byte[])holder.Connection.GetPeerCertificate().GetStoreBytes();
			return result;
		}
		/// <summary>
		/// Clones before SetStoreData on the peer certificate record.
		/// </summary>
		public void SetSslCertificateStoreBytes(System.Byte[] value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().SetStoreData(value == null ? null : (System.Byte[])
				(value.Clone()));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SetSslCertificateStoreBytes(System.Byte[] value, System.Int32 offset, System.Int32 length)
		{
			try
			{
				holder.Connection.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SetSslCertificateStoreText(System.String value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSslCertificateStoreName()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetDotNetLabelText();
			return result;
		}
		public void SetSslCertificateStoreName(System.String value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.Int32 GetSslCertificateStoreType()
		{
			System.Int32 result;
			result = holder.Connection.GetPeerCertificate().GetStoreType();
			return result;
		}
		/// <summary>
		/// Uses the same 0 to 17 names as the other store type getters, applied to the peer
		/// certificate.
		/// </summary>
		public System.String GetSslCertificateStoreTypeName()
		{
			System.Int32 code;
			System.Exception error;
			System.String name;
			try
			{
				code = GetSslCertificateStoreType();
				switch (code)
				{
					case 0:
					name = "USER";
					break;
					case 1:
					name = "MACHINE";
					break;
					case 2:
					name = "PFXFILE";
					break;
					case 3:
					name = "PFXBLOB";
					break;
					case 4:
					name = "JKSFILE";
					break;
					case 5:
					name = "JKSBLOB";
					break;
					case 6:
					name = "PEMKEY_FILE";
					break;
					case 7:
					name = "PEMKEY_BLOB";
					break;
					case 8:
					name = "PUBLIC_KEY_FILE";
					break;
					case 9:
					name = "PUBLIC_KEY_BLOB";
					break;
					case 10:
					name = "SSHPUBLIC_KEY_BLOB";
					break;
					case 11:
					name = "P7BFILE";
					break;
					case 12:
					name = "P7BBLOB";
					break;
					case 13:
					name = "SSHPUBLIC_KEY_FILE";
					break;
					case 14:
					name = "PPKFILE";
					break;
					case 15:
					name = "PPKBLOB";
					break;
					case 16:
					name = "XMLFILE";
					break;
					case 17:
					name = "XMLBLOB";
					break;
					default:
					throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return name;
		}
		public void SetSslCertificateStoreType(System.Int32 value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Uses LookupTables.LookupTable267, which is also built on the first call. For example,
		/// "XMLBLOB" maps to 17 through SetSslCertificateStoreType(17).
		/// </summary>
		public void SetSslCertificateStoreTypeName(System.String value)
		{
			System.Exception error;
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				System.Object trimmed = value.Trim();
				if (trimmed is System.String)
				{
					if (LookupTables.LookupTable267 == null)
					{
						Dictionary<System.String, System.Int32> table = new Dictionary
						<System.String, System.Int32>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable267 = table;
					}

					System.Int32 index;
					if (LookupTables.LookupTable267.TryGetValue((System.String) trimmed, out index))
					{
						switch (index)
						{
							case 0:
							SetSslCertificateStoreType(0);
							return;
							case 1:
							SetSslCertificateStoreType(1);
							return;
							case 2:
							SetSslCertificateStoreType(2);
							return;
							case 3:
							SetSslCertificateStoreType(3);
							return;
							case 4:
							SetSslCertificateStoreType(4);
							return;
							case 5:
							SetSslCertificateStoreType(5);
							return;
							case 6:
							SetSslCertificateStoreType(6);
							return;
							case 7:
							SetSslCertificateStoreType(7);
							return;
							case 8:
							SetSslCertificateStoreType(8);
							return;
							case 9:
							SetSslCertificateStoreType(9);
							return;
							case 10:
							SetSslCertificateStoreType(10);
							return;
							case 11:
							SetSslCertificateStoreType(11);
							return;
							case 12:
							SetSslCertificateStoreType(12);
							return;
							case 13:
							SetSslCertificateStoreType(13);
							return;
							case 14:
							SetSslCertificateStoreType(14);
							return;
							case 15:
							SetSslCertificateStoreType(15);
							return;
							case 16:
							SetSslCertificateStoreType(16);
							return;
							case 17:
							SetSslCertificateStoreType(17);
							return;
							default:
							break;
						}
					}
				}

				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSslCertificateStoreSubject()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetSubjectName();
			return result;
		}
		/// <summary>
		/// Loads the peer certificate record by subject through LoadBySubject.
		/// </summary>
		public void SetSslCertificateStoreSubject(System.String value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSslCertificateStoreAlias()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetSubjectAltNameText();
			return result;
		}
		public System.String GetSslCertificateStoreIssuer()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetThumbprintText();
			return result;
		}
		public System.String GetSslCertificateStoreSerial()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetIssuerText();
			return result;
		}
		public System.String GetSslCertificateStoreKeyType()
		{
			System.String result;
			result = (System.String)holder.Connection.GetPeerCertificate().GetKeyUsageText();
			return result;
		}
		public void SetSslCertificateStoreKeyType(System.String value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.Int32 GetSslCertificateStoreKeyBits()
		{
			System.Int32 result;
			result = holder.Connection.GetPeerCertificate().GetKeyUsageFlags();
			return result;
		}
		public void SetSslCertificateStoreKeyBits(System.Int32 value)
		{
			try
			{
				holder.Connection.GetPeerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public System.String GetSslCertificateStoreFingerprint()
		{
			System.String result;
			result = holder.Connection.GetPeerCertificate().GetPrivateKeyName() as string;
			return result;
		}
		/// <summary>
		/// Returns the connection's status line. The result is null if the value is not a string.
		/// </summary>
		public System.String GetTimeout()
		{
			System.String result;
			result = holder.Connection.GetStatusLine() as string;
			return result;
		}
		/// <summary>
		/// Reads the timeout in seconds, which the constructor seeds to 60.
		/// </summary>
		public System.Int32 GetTimeoutSeconds()
		{
			System.Int32 result;
			result = holder.Connection.GetTimeoutSeconds();
			return result;
		}
		public void SetTimeoutSeconds(System.Int32 value)
		{
			try
			{
				holder.Connection.SetTimeoutSeconds(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the payload bytes with a direct cast, with no copy made.
		/// </summary>
		public System.Byte[] GetPayloadBytes()
		{
			System.Byte[] result;
			result = (System.Byte[])holder.Connection.GetPayloadBytes();
			return result;
		}
		/// <summary>
		/// Reads the 64-bit payload length, which the constructor seeds to 0.
		/// </summary>
		public System.Int64 GetPayloadLength()
		{
			System.Int64 result;
			result = holder.Connection.GetPayloadLength();
			return result;
		}
		public void SetPayloadLength(System.Int64 value)
		{
			try
			{
				holder.Connection.SetPayloadLength(value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads the payload name. The result is null if the value is not a string.
		/// </summary>
		public System.String GetPayloadName()
		{
			System.String result;
			result = holder.Connection.GetPayloadName() as string;
			return result;
		}
		/// <summary>
		/// Passes a named option straight to the connection. Rejected names come back as
		/// MelmeTroException.
		/// </summary>
		public void SetOption(System.String name, System.String value)
		{
			try
			{
				holder.Connection.SetOption(name, value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Calls the connection's SetFormValue with name and value. A ConnectionException from it
		/// is rethrown as MelmeTroException.
		/// </summary>
		public void SetOptionValue(System.String name, System.String value)
		{
			try
			{
				holder.Connection.SetFormValue(name, value);
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Unlike most getters, this one wraps a ConnectionException from GetOption, so a rejected
		/// name surfaces as MelmeTroException. A non-string result still throws
		/// InvalidCastException unwrapped.
		/// </summary>
		public System.String GetOption(System.String name)
		{
			System.Exception error;
			System.String result;
			try
			{
				result = (System.String)holder.Connection.GetOption(name);
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return result;
		}
		/// <summary>
		/// Calls Reset on the connection. A ConnectionException from it is rethrown as
		/// MelmeTroException.
		/// </summary>
		public void ResetConnection()
		{
			try
			{
				holder.Connection.Reset();
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Returns the connection's authorization header string. Like a setter, it rethrows a
		/// ConnectionException as MelmeTroException.
		/// </summary>
		public System.String GetConnectionState()
		{
			System.String result;
			System.Exception error;
			try
			{
				result = (System.String)holder.Connection.GetAuthorizationHeader();
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return result;
		}
		/// <summary>
		/// Returns the URL that BuildAuthorizationUrl builds, with the same wrapping.
		/// </summary>
		public System.String GetConnectionStatus()
		{
			System.String result;
			System.Exception error;
			try
			{
				result = (System.String)holder.Connection.BuildAuthorizationUrl();
			}
			catch (ConnectionException ex)
			{
				error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
			return result;
		}
		/// <summary>
		/// Calls Cancel on the connection.
		/// </summary>
		public void OpenConnection()
		{
			try
			{
				holder.Connection.Cancel();
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Calls ReInitialize on the connection.
		/// </summary>
		public void CloseConnection()
		{
			try
			{
				holder.Connection.ReInitialize();
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Calls StartWebServer. CommitTransaction calls StopWebServer, so the two methods form a
		/// start and stop pair.
		/// </summary>
		public void BeginTransaction()
		{
			try
			{
				holder.Connection.StartWebServer();
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void CommitTransaction()
		{
			try
			{
				holder.Connection.StopWebServer();
			}
			catch (ConnectionException ex)
			{
				System.Exception error = ex;
				throw new MelmeTroException(error as ConnectionException);
			}
		}


		/// <summary>
		/// Each callback passes its arguments unchanged to the sink method it calls, or returns
		/// when eventSink is null. Because the methods are virtual, a subclass can act on an event
		/// before forwarding it or instead of forwarding it.
		/// </summary>
		public virtual void OnStatusChanged(System.Int32 Message, System.String Message2)
		{
			if (eventSink != null)
			{
				eventSink.OnMessage(Message, Message2);
			}
		}
		/// <summary>
		/// Forwards to the sink's OnError, keeping the argument order.
		/// </summary>
		public virtual void OnDataReceived(System.String PreparedQuery, System.Int32 Affected, System.String Error)
		{
			if (eventSink != null)
			{
				eventSink.OnError(PreparedQuery, Affected, Error);
			}
		}
		/// <summary>
		/// Forwards to the sink's OnWarning.
		/// </summary>
		public virtual void OnErrorReceived(System.Int32 File, System.String Message)
		{
			if (eventSink != null)
			{
				eventSink.OnWarning(File, Message);
			}
		}
		/// <summary>
		/// Forwards the integer to the sink's OnStateChanged.
		/// </summary>
		public virtual void OnCodeReceived(System.Int32 Progress)
		{
			if (eventSink != null)
			{
				eventSink.OnStateChanged(Progress);
			}
		}
		/// <summary>
		/// Forwards to the sink's OnRowRead.
		/// </summary>
		public virtual void OnHeaderReceived(System.Int32 DstPort, System.String SrcHost)
		{
			if (eventSink != null)
			{
				eventSink.OnRowRead(DstPort, SrcHost);
			}
		}
		/// <summary>
		/// Forwards both strings to the sink's OnHeaderReceived.
		/// </summary>
		public virtual void OnMessageReceived(System.String DstConn, System.String SrcConn)
		{
			if (eventSink != null)
			{
				eventSink.OnHeaderReceived(DstConn, SrcConn);
			}
		}
		/// <summary>
		/// Arrays are references, so the sink receives the same array object the caller passed, not
		/// a copy.
		/// </summary>
		public virtual void OnListReceived(System.String Message, System.String[] Message2)
		{
			if (eventSink != null)
			{
				eventSink.OnListValueReceived(Message, Message2);
			}
		}
		/// <summary>
		/// The Boolean array is passed by reference, so values the sink writes into it are visible
		/// to the caller after the call.
		/// </summary>
		public virtual void OnFlagsReceived(System.String Message, System.Boolean[] Message2)
		{
			if (eventSink != null)
			{
				eventSink.OnFlagsReceived(Message, Message2);
			}
		}
		/// <summary>
		/// Forwards all four arguments to the sink's OnRecordReceived.
		/// </summary>
		public virtual void OnPairsReceived(System.String ObjectType, System.String Operation, System.String[] Path, System.String[] ListingType)
		{
			if (eventSink != null)
			{
				eventSink.OnRecordReceived(ObjectType, Operation, Path, ListingType);
			}
		}
		/// <summary>
		/// Forwards the six arguments to the sink's OnDocumentReceived in the same order.
		/// </summary>
		public virtual void OnFullDataReceived(System.String ObjectType, System.String Operation, System.String Path, System.String ServerPath, System.String Version, System.Boolean IncludeAllRevisions)
		{
			if (eventSink != null)
			{
				eventSink.OnDocumentReceived(ObjectType, Operation, Path, ServerPath, 
				Version, IncludeAllRevisions);
			}
		}
		/// <summary>
		/// Forwards to OnBinaryDataReceived. Contents and HasData are passed by reference, so
		/// writes made by the sink are visible to the caller.
		/// </summary>
		public virtual void OnBytesReceived(System.Byte[] Contents, System.String ObjectType, System.String Operation, System.String Path, System.Boolean[] HasData)
		{
			if (eventSink != null)
			{
				eventSink.OnBinaryDataReceived(Contents, ObjectType, Operation, Path, 
				HasData);
			}
		}
		/// <summary>
		/// Forwards the text to the sink's OnInfo.
		/// </summary>
		public virtual void OnTextReceived(System.String Result)
		{
			if (eventSink != null)
			{
				eventSink.OnInfo(Result);
			}
		}
		/// <summary>
		/// Forwards the integer to the sink's OnCodeReceived.
		/// </summary>
		public virtual void OnCountReceived(System.Int32 Affected)
		{
			if (eventSink != null)
			{
				eventSink.OnCodeReceived(Affected);
			}
		}
		/// <summary>
		/// Forwards to the sink's OnNotificationReceived.
		/// </summary>
		public virtual void OnRecordReceived(System.String Query, System.Int32 Affected, System.String Error)
		{
			if (eventSink != null)
			{
				eventSink.OnNotificationReceived(Query, Affected, Error);
			}
		}
		/// <summary>
		/// Forwards to the sink's OnChunkReceived, keeping the 64-bit second argument.
		/// </summary>
		public virtual void OnBlockReceived(System.Int32 NotificationId, System.Int64 NotificationType, System.Int32 NotificationCount, System.Byte[] NotificationData)
		{
			if (eventSink != null)
			{
				eventSink.OnChunkReceived(NotificationId, NotificationType, 
				NotificationCount, NotificationData);
			}
		}

		/// <summary>
		/// Holds fields only. The constructor assigns nothing, so numbers start at 0, flags at
		/// false and references at null.
		/// </summary>
		internal sealed class ConnectionOptions
		{
			internal System.Int32 Code;
			internal System.Int32 Kind;
			internal System.Boolean IsOpen;
			internal System.Boolean IsSecure;
			internal System.Int32 Port;
			internal System.String Host;
			internal System.String User;
			internal System.String Password;
			internal System.String Scope;
			internal System.String Token;
			internal System.String Url;
			internal System.String Path;
			internal System.Int32 Timeout;
			internal System.String FileName;
			internal System.Int64 Length;
			internal FenreNix.Inflater Inflater;
			internal System.Boolean IsStarted;
			internal System.Boolean IsFinished;
			internal System.String Text;
			internal ConnectionOptions()
			{
			}
		}
		/// <summary>
		/// Forwards its five arguments in order to OnBytesReceived, so a subclass that overrides
		/// OnBytesReceived also sees calls made through this interface member.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept) { OnBytesReceived(certificate, subject, issuer, status, accept); }
		/// <summary>
		/// Forwards the text to OnTextReceived, which passes it on to the sink's OnInfo.
		/// </summary>
		void IClientSession.uN(string message) { OnTextReceived(message); }
	}

}
