/*
 * Exposes one SocketAdapter provider through a flat set of get and set calls, each forwarded to
 * cache.Provider or to an object the provider returns. The calls fall into groups: transport
 * settings and payload buffers on the provider itself, proxy settings on the object from
 * GetFirewall, and three parallel groups that read and load the records from
 * GetAcceptServerCertificate, GetCertificate and GetServerCertificate. Integer codes for proxy
 * type, key-store type and session mode have matching name getters and setters that translate
 * through fixed tables. Callbacks from the provider arrive through the Notify methods and are
 * passed to the listener when one is set. The constructor must run first; after Dispose the
 * provider is null and no other member may be called.
 */
using System;

namespace QuadeRix
{
	/// <summary>
	/// Wraps a single provider held in cache.Provider and forwards each call to it. Setters and
	/// most named-value getters wrap a ConnectionException in an MelmeTroException, so callers see
	/// one exception type. Plain getters pass provider failures through unwrapped.
	/// </summary>
	internal class SecureTransport : IConnection, IHeaderParser, IClientSession, IDisposable
	{
		//----------------------------------------------------------------------
		//
		// Constructors
		//
		//----------------------------------------------------------------------

		public SecureTransport() : this(null)
		{
		}

		/// <summary>
		/// Builds the cache, creates the provider and pushes a fixed set of starting values into
		/// it. The listener may be null, in which case every Notify method drops its event until
		/// SetListener supplies one.
		/// </summary>
		public SecureTransport(IMessageBusEvents listener)
		{
			// The cache exists before the try block, so cache is never null afterward even when
			// provider setup fails.
			cache = new ConnectionStringParser.ParserCache();
			cache.Provider = null;
			this.listener = null ;
			this.listener = listener ;
			//
			// Initialize the connector's internal components
			//
			try
			{
				// This instance is passed for both constructor arguments, so the adapter holds a
				// reference back to this object, which implements IHeaderParser and
				// IClientSession. If this constructor throws a ConnectionException, Provider stays
				// null, the catch below swallows it, and later calls dereference null.
				cache.Provider = new SocketAdapter(this, this);
				// Each default below goes through the same provider call that a public setter
				// uses: empty send data as SendBytes(new byte[0]), logging off as
				// SetLogging(false), compression on as SetCompression(true), and so on.
				cache.Provider.SetDataToSend(new byte[0]);
				cache.Provider.SetLogging(false);
				cache.Provider.SetCompression(true);
				// SetLocalPort here is the call behind SetPortNumber, not behind this class's own
				// SetLocalPort, which uses SetBindPort on the line after next.
				cache.Provider.SetLocalPort(0);
				// SetHeaderText("") is the call SetLocalAddress("") makes, so the local-address
				// setting starts empty.
				cache.Provider.SetHeaderText("");
				cache.Provider.SetBindPort(0);
				// GetRecipient(0) is the exact call SetSessionMode(0) makes, so the session starts
				// with mode code 0 applied.
				cache.Provider.GetRecipient(0);
				// SetTimeout(60) is the call behind SetSessionTimeout. A ConnectionException from
				// any default in this block skips the defaults that follow it, but Provider itself
				// stays set.
				cache.Provider.SetTimeout(60);
			}
			catch (ConnectionException)
			{
			}
		}

		//----------------------------------------------------------------------
		//
		// Public Methods
		//
		//----------------------------------------------------------------------

		public void Dispose()
		{
			// Disposes the provider and clears it. Because Provider is set to null, a second
			// Dispose does nothing, while any other member called afterward fails with a
			// NullReferenceException rather than a MelmeTroException.
			if (cache.Provider != null)
			{
				cache.Provider.Dispose();
				cache.Provider = null;
			}
		}

		//----------------------------------------------------------------------

		public void SetListener(IMessageBusEvents listener)
		{
			// Replaces the listener at any time. Passing null silences every Notify method,
			// because each one checks for null before forwarding.
			this.listener = listener ;
		}

		/// <summary>
		/// A plain getter with no try block, so any exception from the provider reaches the caller
		/// as it was thrown, without a MelmeTroException wrapper.
		/// </summary>
		public bool IsOpen()
		{
			bool result = cache.Provider.IsOpen();
			return result;
		}

		/// <summary>
		/// This setter shows the pattern that all setters in this class repeat: the provider call
		/// sits in a try block, and only a ConnectionException is caught and rewrapped. Any other
		/// exception type passes through unchanged.
		/// </summary>
		public void SetNoDelay(bool value)
		{
			try
			{
				cache.Provider.SetNoDelay(value);
			}
			catch (ConnectionException ex)
			{
				// The widening to Exception followed by the as cast back to ConnectionException
				// always succeeds here, because ex is already a ConnectionException. This form and
				// the direct form used elsewhere wrap the same object.
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads GetConnectTimeout. This value is separate from GetSessionTimeout, which reads
		/// GetTimeoutSeconds, and no setter in this class writes through GetConnectTimeout's
		/// counterpart.
		/// </summary>
		public int GetTimeout()
		{
			int result = cache.Provider.GetConnectTimeout();
			return result;
		}

		public bool IsSecure()
		{
			bool result = cache.Provider.IsSecure();
			return result;
		}

		/// <summary>
		/// Failures from SetSecure arrive as MelmeTroException, while IsSecure lets failures
		/// through unwrapped, so a caller that catches only MelmeTroException is covered on writes
		/// but not on reads.
		/// </summary>
		public void SetSecure(bool value)
		{
			try
			{
				cache.Provider.SetSecure(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Hands the caller's array straight to SetWriteBytes. Unlike the certificate byte setters,
		/// this path does not run the array through SinkBase.CloneObject first.
		/// </summary>
		public void WriteBytes(byte[] data)
		{
			try
			{
				cache.Provider.SetWriteBytes(data);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Passes data, offset and count to EncodingHelper.SliceBytes and forwards its result. A
		/// ConnectionException raised by the slicing helper is wrapped the same way as one raised
		/// by the provider, because both calls are inside the try block.
		/// </summary>
		public void WriteSegment(byte[] data, int offset, int count)
		{
			try
			{
				cache.Provider.SetWriteBytes(EncodingHelper.SliceBytes(data, offset, count));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The text is turned into bytes by EncodingHelper.EncodeDefault before SetWriteBytes, so
		/// the byte form on the wire depends on that helper and not on this class.
		/// </summary>
		public void WriteText(string text)
		{
			try
			{
				cache.Provider.SetWriteBytes(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Uses as byte[], so a provider result of any other type comes back as null instead of
		/// throwing.
		/// </summary>
		public byte[] ReadBytes()
		{
			object result = cache.Provider.GetReadBytes();
			return result as byte[];
		}

		/// <summary>
		/// Writes through SetDataToSend, the same call the constructor uses to seed an empty array.
		/// The write methods above use SetWriteBytes instead, so the two groups feed different
		/// provider entry points.
		/// </summary>
		public void SendBytes(byte[] data)
		{
			try
			{
				cache.Provider.SetDataToSend(data);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Same slicing path as WriteSegment, but the result goes to SetDataToSend.
		/// </summary>
		public void SendSegment(byte[] data, int offset, int count)
		{
			try
			{
				cache.Provider.SetDataToSend(EncodingHelper.SliceBytes(data, offset, count));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public void SendText(string text)
		{
			try
			{
				cache.Provider.SetDataToSend(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Hands the provider a newly built FirewallSettings. Afterward, every proxy getter and
		/// setter below works on whatever GetFirewall returns, because none of them caches a
		/// firewall reference.
		/// </summary>
		public void Flush()
		{
			try
			{
				cache.Provider.SetFirewall(new FirewallSettings());
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Each proxy accessor calls GetFirewall again on every use. Getters in this group do not
		/// wrap failures, while the setters that follow do.
		/// </summary>
		public bool HasProxyFlag()
		{
			bool result = cache.Provider.GetFirewall().GetFrameworkLabel();
			return result;
		}

		/// <summary>
		/// Writes through SetAutoDetect on the firewall object. The getter above reads
		/// GetFrameworkLabel, and this class does not show a link between the two.
		/// </summary>
		public void SetProxyFlag(bool value)
		{
			try
			{
				cache.Provider.GetFirewall().SetAutoDetect(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the raw integer code. GetProxyTypeName translates that same value through its
		/// four-entry table.
		/// </summary>
		public int GetProxyType()
		{
			int result = cache.Provider.GetFirewall().GetFirewallType();
			return result;
		}

		/// <summary>
		/// Maps 0 to "NONE", 1 to "TUNNEL", 2 to "SOCKS4" and 3 to "SOCKS5". For example, a
		/// firewall type of 2 returns "SOCKS4", while 7 reaches the default branch and surfaces as
		/// a MelmeTroException.
		/// </summary>
		public string GetProxyTypeName()
		{
			try
			{
				// GetProxyType does not wrap failures itself, so a ConnectionException thrown by
				// the firewall while reading the code lands in this method's catch and is wrapped
				// here.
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
						// An unknown code is raised as a ConnectionException only so the shared
						// catch below turns it into an MelmeTroException.
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Forwards any integer without checking its range. Only the name setter limits values to
		/// the four codes.
		/// </summary>
		public void SetProxyType(int value)
		{
			try
			{
				cache.Provider.GetFirewall().SetFirewallType(value);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Turns a name into a code and applies it through SetProxyType, so a successful call ends
		/// up making the same firewall call as SetProxyType with 0 through 3.
		/// </summary>
		public void SetProxyTypeName(string value)
		{
			try
			{
				// Null is rejected before TrimText is reached, and the exception is wrapped by the
				// catch at the end of this method.
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The input first goes through EnumParser.TrimText, and only that result is
				// compared. The message in the final throw still quotes the caller's original
				// value.
				string name = ((string)(EnumParser.TrimText<string>(value, 93, 84)));
				// If TrimText returns null, all four comparisons are skipped, and control falls
				// through to the invalid-value exception below.
				if (name != null)
				{
					// The comparisons are tried in order, and the first match sets its code and
					// returns at once. Whether matching ignores case depends on
					// SendFileOpBase.AreEqual, not on this method.
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", '\u01AB', '\u0196'))
					{
						SetProxyType(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", '\u021A', '\u0227'))
					{
						SetProxyType(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS4", '\u033B', '\u0306'))
					{
						SetProxyType(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS5", 'x', 'E'))
					{
						SetProxyType(3);
						return;
					}
				}
				// Reached when no comparison matched. It is thrown as a ConnectionException so
				// that the shared catch converts it into a MelmeTroException.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Uses as string, so a non-string host from the firewall becomes null rather than an
		/// exception.
		/// </summary>
		public string GetProxyHost()
		{
			object result = cache.Provider.GetFirewall().GetHost();
			return result as string;
		}

		public void SetProxyHost(string host)
		{
			try
			{
				cache.Provider.GetFirewall().SetHost(host);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the firewall object's GetPassword value with an explicit string cast, so a
		/// non-string result throws InvalidCastException, which is not wrapped.
		/// </summary>
		public string GetProxyUser()
		{
			string result = ((string)(cache.Provider.GetFirewall().GetPassword()));
			return result;
		}

		/// <summary>
		/// Writes through the firewall's SetPassword. The user and password accessors in this group
		/// each forward to the firewall member named here, as the code stands.
		/// </summary>
		public void SetProxyUser(string user)
		{
			try
			{
				cache.Provider.GetFirewall().SetPassword(user);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the firewall's port as is. No default is set for it in the constructor.
		/// </summary>
		public int GetProxyPort()
		{
			int result = cache.Provider.GetFirewall().GetPort();
			return result;
		}

		public void SetProxyPort(int port)
		{
			try
			{
				cache.Provider.GetFirewall().SetPort(port);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Reads the firewall's GetUser and converts with as string, so any other type yields null.
		/// </summary>
		public string GetProxyPassword()
		{
			object result = cache.Provider.GetFirewall().GetUser();
			return result as string;
		}

		public void SetProxyPassword(string password)
		{
			try
			{
				cache.Provider.GetFirewall().SetUser(password);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Logging starts off, because the constructor calls SetLogging(false).
		/// </summary>
		public bool IsLogging()
		{
			bool result = cache.Provider.IsLogging();
			return result;
		}

		public void SetLogging(bool value)
		{
			try
			{
				cache.Provider.SetLogging(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Compression starts on, because the constructor calls SetCompression(true).
		/// </summary>
		public bool IsCompressing()
		{
			bool result = cache.Provider.IsCompressing();
			return result;
		}

		public void SetCompression(bool value)
		{
			try
			{
				cache.Provider.SetCompression(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Reads GetLocalHost with an explicit cast. SetHostName writes through the matching
		/// SetLocalHost.
		/// </summary>
		public string GetServerBanner()
		{
			string result = ((string)(cache.Provider.GetLocalHost()));
			return result;
		}

		public void SetHostName(string value)
		{
			try
			{
				cache.Provider.SetLocalHost(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Reads the provider's GetLocalPort, which the constructor seeds with 0 through
		/// SetLocalPort.
		/// </summary>
		public int GetPortNumber()
		{
			int result = cache.Provider.GetLocalPort();
			return result;
		}

		public void SetPortNumber(int value)
		{
			try
			{
				cache.Provider.SetLocalPort(value);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Reads GetLocalAddress, while SetLocalAddress below writes through SetHeaderText. The
		/// constructor seeds the latter with an empty string.
		/// </summary>
		public string GetLocalAddress()
		{
			object result = cache.Provider.GetLocalAddress();
			return result as string;
		}

		public void SetLocalAddress(string value)
		{
			try
			{
				cache.Provider.SetHeaderText(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// This pair uses GetBindPort and SetBindPort, not the provider's local-port calls. Its
		/// starting value is 0 from the constructor.
		/// </summary>
		public int GetLocalPort()
		{
			int result = cache.Provider.GetBindPort();
			return result;
		}

		public void SetLocalPort(int value)
		{
			try
			{
				cache.Provider.SetBindPort(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the provider's GetHashAlgorithm flag. The setter below forwards to
		/// SetOverwriteFlag, and this class does not show whether the two refer to the same state.
		/// </summary>
		public bool IsTimeoutEnabled()
		{
			bool result = cache.Provider.GetHashAlgorithm();
			return result;
		}

		public void SetTimeoutEnabled(bool value)
		{
			try
			{
				cache.Provider.SetOverwriteFlag(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Each SendCommand method builds a fresh CertificateRecord and installs it with
		/// SetAcceptServerCertificate, replacing the record that the GetCommand and SetCommand
		/// accessors work on. This overload uses the record's parameterless constructor.
		/// </summary>
		public void SendCommand()
		{
			try
			{
				cache.Provider.SetAcceptServerCertificate(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The string goes unchanged to the CertificateRecord constructor. Any parsing failure
		/// comes from that constructor and is wrapped only if it is a ConnectionException.
		/// </summary>
		public void SendCommandText(string encoded)
		{
			try
			{
				cache.Provider.SetAcceptServerCertificate(new CertificateRecord(encoded));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// A non-null array is passed through SinkBase.CloneObject before it reaches the record.
		/// Null skips the helper and is handed to the constructor as null.
		/// </summary>
		public void SendCommandBytes(byte[] encoded)
		{
			try
			{
				cache.Provider.SetAcceptServerCertificate(new CertificateRecord(((byte[])(encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 517, '\u0208') : null))));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The four values go to the record constructor in this order: store type, store, password,
		/// subject. The storeType codes are the ones listed in GetKeyStoreTypeName.
		/// </summary>
		public void SendCommandFields(int storeType, string store, string password, string subject)
		{
			try
			{
				cache.Provider.SetAcceptServerCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Same as SendCommandFields, except the subject is a byte array. It goes through the same
		/// null-guarded CloneObject step as the other byte parameters.
		/// </summary>
		public void SendCommandWithData(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				cache.Provider.SetAcceptServerCertificate(new CertificateRecord(storeType, store, password, ((byte[])(subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 1018, '\u03F7') : null))));
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Here the store is the byte array. It is passed through CloneObject unless it is null,
		/// and the subject stays a string.
		/// </summary>
		public void SendCommandWithBlob(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				cache.Provider.SetAcceptServerCertificate(new CertificateRecord(storeType, ((byte[])(store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 359, '\u016A') : null)), password, subject));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Both byte arrays are guarded and passed through CloneObject on their own, so either may
		/// be null without affecting the other.
		/// </summary>
		public void SendCommandBinary(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				cache.Provider.SetAcceptServerCertificate(new CertificateRecord(storeType, ((byte[])(store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 1009, '\u03FC') : null)), password, ((byte[])(subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 825, '\u0334') : null))));
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// From here on, the Command accessors call GetAcceptServerCertificate on every use, so
		/// they act on the record most recently installed by a SendCommand method. This getter uses
		/// an explicit string cast, so a non-string value throws.
		/// </summary>
		public string GetCommandResult()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetValidFromText();
			return ((string)(result));
		}

		/// <summary>
		/// Returns the record's export data. A non-byte[] value becomes null because of the as
		/// cast.
		/// </summary>
		public byte[] GetCommandBytes()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetExportData();
			return result as byte[];
		}

		/// <summary>
		/// Loads bytes into the existing accept-server record instead of replacing it. The array is
		/// passed through CloneObject unless it is null.
		/// </summary>
		public void SetCommandBytes(byte[] data)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().LoadFromData(((byte[])(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 618, '\u0267') : null)));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Loads the slice produced by EncodingHelper.SliceBytes into the existing record without a
		/// CloneObject step.
		/// </summary>
		public void WriteCommandSegment(byte[] data, int offset, int count)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, count));
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Encodes the text with EncodingHelper.EncodeDefault and loads the bytes through the same
		/// LoadFromData call as SetCommandBytes.
		/// </summary>
		public void SetCommandText(string text)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Each Command getter forwards one record member. The method names here do not always
		/// match the record calls they use, so check the record member shown in the body when
		/// changing one.
		/// </summary>
		public string GetCommandText()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetValidToText();
			return result as string;
		}

		public string GetCommandLabel()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetEnhancedKeyUsage();
			return result as string;
		}

		public void SetCommandLabel(string usage)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().SetEnhancedKeyUsage(usage);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetCommandName()
		{
			string result = ((string)(cache.Provider.GetAcceptServerCertificate().GetSshPublicKey()));
			return result;
		}

		public string GetCommandTag()
		{
			string result = ((string)(cache.Provider.GetAcceptServerCertificate().GetSerialNumber()));
			return result;
		}

		public string GetCommandSummary()
		{
			string result = ((string)(cache.Provider.GetAcceptServerCertificate().GetTextData()));
			return result;
		}

		/// <summary>
		/// Forwards HasPrivateKey from the accept-server record. Like the other plain getters, it
		/// does not wrap failures.
		/// </summary>
		public bool IsCommandReady()
		{
			bool result = cache.Provider.GetAcceptServerCertificate().HasPrivateKey();
			return result;
		}

		public string GetCommandPath()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetKeyContainer();
			return ((string)(result));
		}

		public string GetCommandOwner()
		{
			string result = ((string)(cache.Provider.GetAcceptServerCertificate().GetCharData()));
			return result;
		}

		public string GetCommandSource()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetKeyAlgorithmName();
			return result as string;
		}

		public void SetCommandPath(string algorithm)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().SetKeyAlgorithm(algorithm);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public int GetCommandCount()
		{
			int result = cache.Provider.GetAcceptServerCertificate().GetVersion();
			return result;
		}

		public string GetCommandIdentifier()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetFriendlyName();
			return result as string;
		}

		public string GetCommandKey()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetSubjectSummary();
			return result as string;
		}

		public byte[] GetCommandPayload()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetStoreBytes();
			return result as byte[];
		}

		/// <summary>
		/// Writes store data, not certificate data. It goes through SetStoreData, which is a
		/// separate record entry point from LoadFromData used by SetCommandBytes.
		/// </summary>
		public void SetCommandPayload(byte[] data)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().SetStoreData(((byte[])(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 991, '\u03D2') : null)));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Same SetStoreData target as SetCommandPayload, fed from EncodingHelper.SliceBytes.
		/// </summary>
		public void WriteCommandRange(byte[] data, int offset, int count)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, count));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Encodes the text and stores the bytes through SetStoreData, so it shares its target with
		/// the two methods above.
		/// </summary>
		public void SetCommandKey(string text)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetCommandDetail()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetDotNetLabelText();
			return ((string)(result));
		}

		/// <summary>
		/// Writes through SetStorePath. The getter above reads GetDotNetLabelText, and this class
		/// does not show a link between them.
		/// </summary>
		public void SetCommandDetail(string value)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the raw store-type code of the accept-server record. GetKeyStoreTypeName turns
		/// it into text using a table of 18 entries, 0 through 17.
		/// </summary>
		public int GetKeyStoreType()
		{
			int result = cache.Provider.GetAcceptServerCertificate().GetStoreType();
			return result;
		}

		/// <summary>
		/// The same 18-entry table appears in the certificate-status and session key-store methods,
		/// so a change here has to be repeated there to keep names and codes in step. For example,
		/// code 13 maps to "SSHPUBLIC_KEY_FILE".
		/// </summary>
		public string GetKeyStoreTypeName()
		{
			try
			{
				// GetKeyStoreType does not wrap, so a ConnectionException thrown while reading the
				// record is wrapped by this method's catch.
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Forwards any integer to SetStoreType. The 0 to 17 limit applies only when the value
		/// comes in through SetKeyStoreTypeName.
		/// </summary>
		public void SetKeyStoreType(int value)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// The reverse of GetKeyStoreTypeName. A name that GetKeyStoreTypeName returns maps back to
		/// the same code.
		/// </summary>
		public void SetKeyStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// C# switch on strings compares exactly, so after TrimText the name must match a
				// case label character for character. For example, "PFXBLOB" sets 3, and any text
				// not in the list, or a null TrimText result, hits the default and throws.
				switch ((string)(EnumParser.TrimText<string>(value, 438, 447)))
				{
					case "USER":
						SetKeyStoreType(0);
						break;
					case "MACHINE":
						SetKeyStoreType(1);
						break;
					case "PFXFILE":
						SetKeyStoreType(2);
						break;
					case "PFXBLOB":
						SetKeyStoreType(3);
						break;
					case "JKSFILE":
						SetKeyStoreType(4);
						break;
					case "JKSBLOB":
						SetKeyStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetKeyStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetKeyStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetKeyStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetKeyStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetKeyStoreType(10);
						break;
					case "P7BFILE":
						SetKeyStoreType(11);
						break;
					case "P7BBLOB":
						SetKeyStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetKeyStoreType(13);
						break;
					case "PPKFILE":
						SetKeyStoreType(14);
						break;
					case "PPKBLOB":
						SetKeyStoreType(15);
						break;
					case "XMLFILE":
						SetKeyStoreType(16);
						break;
					case "XMLBLOB":
						SetKeyStoreType(17);
						break;
					default:
						// The message quotes the caller's original value, not the trimmed form
						// that was switched on.
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public string GetKeyStoreLocation()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetSubjectName();
			return result as string;
		}

		/// <summary>
		/// Calls LoadBySubject on the existing record. What it looks up depends on the record's
		/// current store settings, which the setters above change.
		/// </summary>
		public void SetKeyStoreLocation(string subject)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().LoadBySubject(subject);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public string GetKeyStoreSubject()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetSubjectAltNameText();
			return result as string;
		}

		/// <summary>
		/// Returns the record's thumbprint text with an explicit cast. The getters in this block
		/// each forward one field of the accept-server record.
		/// </summary>
		public string GetKeyStorePassword()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetThumbprintText();
			return ((string)(result));
		}

		public string GetKeyStoreAlias()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetIssuerText();
			return ((string)(result));
		}

		public string GetKeyStoreProfile()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetKeyUsageText();
			return ((string)(result));
		}

		public void SetKeyStoreProfile(string usage)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().SetKeyUsageText(usage);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the key-usage flags as a plain integer. SetKeyStoreIndex writes them back
		/// without checking their range.
		/// </summary>
		public int GetKeyStoreIndex()
		{
			int result = cache.Provider.GetAcceptServerCertificate().GetKeyUsageFlags();
			return result;
		}

		public void SetKeyStoreIndex(int value)
		{
			try
			{
				cache.Provider.GetAcceptServerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public string GetKeyStoreEntry()
		{
			object result = cache.Provider.GetAcceptServerCertificate().GetPrivateKeyName();
			return ((string)(result));
		}

		/// <summary>
		/// The KeyStore Send methods mirror the Command Send methods but install the record through
		/// SetCertificate. The Certificate accessors further down then read and change that record
		/// through GetCertificate.
		/// </summary>
		public void SendKeyStoreCommand()
		{
			try
			{
				cache.Provider.SetCertificate(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SendKeyStoreText(string encoded)
		{
			try
			{
				cache.Provider.SetCertificate(new CertificateRecord(encoded));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public void SendKeyStoreBytes(byte[] encoded)
		{
			try
			{
				// Same null-guarded CloneObject step as SendCommandBytes. The helper's extra
				// arguments are fixed for each call site and are not derived from the data.
				cache.Provider.SetCertificate(new CertificateRecord(((byte[])(encoded != null ? (byte[])SinkBase.CloneObject<System.Array>(encoded, 258, '\u010F') : null))));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public void SendKeyStoreFields(int storeType, string store, string password, string subject)
		{
			try
			{
				cache.Provider.SetCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public void SendKeyStoreWithData(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				// Only the byte-array subject is guarded and passed through CloneObject. The store
				// and password strings go straight to the record.
				cache.Provider.SetCertificate(new CertificateRecord(storeType, store, password, ((byte[])(subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 52, '9') : null))));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public void SendKeyStoreWithBlob(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				cache.Provider.SetCertificate(new CertificateRecord(storeType, ((byte[])(store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 927, '\u0392') : null)), password, subject));
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public void SendKeyStoreBinary(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				// Store and subject are each guarded on their own, so a null store still allows a
				// non-null subject to be passed through CloneObject, and the reverse.
				cache.Provider.SetCertificate(new CertificateRecord(storeType, ((byte[])(store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 373, '\u0178') : null)), password, ((byte[])(subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 249, '\u00F4') : null))));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The Certificate group works on GetCertificate, the record installed by the SendKeyStore
		/// methods, and follows the Command group member for member.
		/// </summary>
		public string GetCertificateName()
		{
			object result = cache.Provider.GetCertificate().GetValidFromText();
			return result as string;
		}

		public byte[] GetCertificateBytes()
		{
			object result = cache.Provider.GetCertificate().GetExportData();
			return result as byte[];
		}

		/// <summary>
		/// Loads into the record that already exists. A null array reaches LoadFromData as null
		/// because the CloneObject step is skipped.
		/// </summary>
		public void SetCertificateBytes(byte[] data)
		{
			try
			{
				cache.Provider.GetCertificate().LoadFromData(((byte[])(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 292, '\u0129') : null)));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Loads the SliceBytes result into the certificate record without a CloneObject step.
		/// </summary>
		public void WriteCertificateRange(byte[] data, int offset, int count)
		{
			try
			{
				cache.Provider.GetCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, count));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Text is encoded with EncodingHelper.EncodeDefault before LoadFromData, just as in
		/// SetCommandText.
		/// </summary>
		public void SetCertificateText(string text)
		{
			try
			{
				cache.Provider.GetCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetCertificateSubject()
		{
			object result = cache.Provider.GetCertificate().GetValidToText();
			return result as string;
		}

		public string GetCertificateIssuer()
		{
			object result = cache.Provider.GetCertificate().GetEnhancedKeyUsage();
			return result as string;
		}

		public void SetCertificateIssuer(string usage)
		{
			try
			{
				cache.Provider.GetCertificate().SetEnhancedKeyUsage(usage);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetCertificateThumbprint()
		{
			object result = cache.Provider.GetCertificate().GetSshPublicKey();
			return result as string;
		}

		public string GetCertificateSerial()
		{
			string result = ((string)(cache.Provider.GetCertificate().GetSerialNumber()));
			return result;
		}

		public string GetCertificatePath()
		{
			string result = ((string)(cache.Provider.GetCertificate().GetTextData()));
			return result;
		}

		/// <summary>
		/// Forwards HasPrivateKey from the certificate record, not a check on the certificate's
		/// validity period.
		/// </summary>
		public bool IsCertificateValid()
		{
			bool result = cache.Provider.GetCertificate().HasPrivateKey();
			return result;
		}

		public string GetCertificateKey()
		{
			string result = ((string)(cache.Provider.GetCertificate().GetKeyContainer()));
			return result;
		}

		public string GetCertificateOwner()
		{
			object result = cache.Provider.GetCertificate().GetCharData();
			return result as string;
		}

		public string GetCertificateChars()
		{
			object result = cache.Provider.GetCertificate().GetKeyAlgorithmName();
			return ((string)(result));
		}

		public void SetCertificateOwner(string algorithm)
		{
			try
			{
				cache.Provider.GetCertificate().SetKeyAlgorithm(algorithm);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public int GetCertificateCount()
		{
			int result = cache.Provider.GetCertificate().GetVersion();
			return result;
		}

		public string GetCertificateIdentifier()
		{
			string result = ((string)(cache.Provider.GetCertificate().GetFriendlyName()));
			return result;
		}

		public string GetCertificateAlias()
		{
			object result = cache.Provider.GetCertificate().GetSubjectSummary();
			return result as string;
		}

		public byte[] GetCertificateData()
		{
			object result = cache.Provider.GetCertificate().GetStoreBytes();
			return result as byte[];
		}

		/// <summary>
		/// Store-data setter for the certificate record. A non-null array passes through
		/// CloneObject before SetStoreData.
		/// </summary>
		public void SetCertificateData(byte[] data)
		{
			try
			{
				cache.Provider.GetCertificate().SetStoreData(((byte[])(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 425, '\u01A4') : null)));
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Slice form of SetCertificateData. It shares the SetStoreData target.
		/// </summary>
		public void WriteCertificateSegment(byte[] data, int offset, int count)
		{
			try
			{
				cache.Provider.GetCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, count));
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Encodes the text and sends it to SetStoreData, the same target as the two methods above.
		/// </summary>
		public void SetCertificateAlias(string text)
		{
			try
			{
				cache.Provider.GetCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetCertificateFriendlyName()
		{
			object result = cache.Provider.GetCertificate().GetDotNetLabelText();
			return ((string)(result));
		}

		public void SetCertificateFriendlyName(string value)
		{
			try
			{
				cache.Provider.GetCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the store-type code of the certificate record. The name methods below use the
		/// same 0 to 17 table as the KeyStore methods.
		/// </summary>
		public int GetCertificateStatus()
		{
			int result = cache.Provider.GetCertificate().GetStoreType();
			return result;
		}

		/// <summary>
		/// GetCertificateStatus does not wrap failures, so a ConnectionException raised while
		/// reading is wrapped by this method's catch. An out-of-table code such as 18 is raised as
		/// a ConnectionException and wrapped as well.
		/// </summary>
		public string GetCertificateStatusName()
		{
			try
			{
				int value = GetCertificateStatus();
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Forwards any integer to the certificate record's SetStoreType without a range check.
		/// </summary>
		public void SetCertificateStatus(int value)
		{
			try
			{
				cache.Provider.GetCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Same name-to-code switch as SetKeyStoreTypeName, applied to the certificate record. For
		/// example, "XMLBLOB" becomes 17.
		/// </summary>
		public void SetCertificateStatusName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// Matching happens on the TrimText result, with exact string comparison from the
				// switch.
				switch ((string)(EnumParser.TrimText<string>(value, 765, 756)))
				{
					case "USER":
						SetCertificateStatus(0);
						break;
					case "MACHINE":
						SetCertificateStatus(1);
						break;
					case "PFXFILE":
						SetCertificateStatus(2);
						break;
					case "PFXBLOB":
						SetCertificateStatus(3);
						break;
					case "JKSFILE":
						SetCertificateStatus(4);
						break;
					case "JKSBLOB":
						SetCertificateStatus(5);
						break;
					case "PEMKEY_FILE":
						SetCertificateStatus(6);
						break;
					case "PEMKEY_BLOB":
						SetCertificateStatus(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetCertificateStatus(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetCertificateStatus(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetCertificateStatus(10);
						break;
					case "P7BFILE":
						SetCertificateStatus(11);
						break;
					case "P7BBLOB":
						SetCertificateStatus(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetCertificateStatus(13);
						break;
					case "PPKFILE":
						SetCertificateStatus(14);
						break;
					case "PPKBLOB":
						SetCertificateStatus(15);
						break;
					case "XMLFILE":
						SetCertificateStatus(16);
						break;
					case "XMLBLOB":
						SetCertificateStatus(17);
						break;
					default:
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetCertificateLocation()
		{
			object result = cache.Provider.GetCertificate().GetSubjectName();
			return ((string)(result));
		}

		/// <summary>
		/// Asks the certificate record to load by subject. The result depends on the store type and
		/// path already set on that record.
		/// </summary>
		public void SetCertificateLocation(string subject)
		{
			try
			{
				cache.Provider.GetCertificate().LoadBySubject(subject);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetCertificateDomain()
		{
			string result = ((string)(cache.Provider.GetCertificate().GetSubjectAltNameText()));
			return result;
		}

		public string GetCertificateScope()
		{
			object result = cache.Provider.GetCertificate().GetThumbprintText();
			return ((string)(result));
		}

		public string GetCertificateRole()
		{
			object result = cache.Provider.GetCertificate().GetIssuerText();
			return result as string;
		}

		public string GetCertificateGroup()
		{
			object result = cache.Provider.GetCertificate().GetKeyUsageText();
			return result as string;
		}

		public void SetCertificateGroup(string usage)
		{
			try
			{
				cache.Provider.GetCertificate().SetKeyUsageText(usage);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the certificate record's key-usage flags as a plain integer. SetCertificateOrder
		/// writes them back without checking their range.
		/// </summary>
		public int GetCertificateOrder()
		{
			int result = cache.Provider.GetCertificate().GetKeyUsageFlags();
			return result;
		}

		public void SetCertificateOrder(int value)
		{
			try
			{
				cache.Provider.GetCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetCertificateNote()
		{
			string result = ((string)(cache.Provider.GetCertificate().GetPrivateKeyName()));
			return result;
		}

		/// <summary>
		/// The Session group reads and changes the record from GetServerCertificate. Unlike the
		/// other two record groups, no method in this class installs a new record here; every
		/// setter works on whatever the provider returns.
		/// </summary>
		public string GetSessionName()
		{
			object result = cache.Provider.GetServerCertificate().GetValidFromText();
			return result as string;
		}

		public byte[] GetSessionBytes()
		{
			object result = cache.Provider.GetServerCertificate().GetExportData();
			return ((byte[])(result));
		}

		/// <summary>
		/// Loads bytes into the server record. A non-null array passes through CloneObject first,
		/// and null is passed on as null.
		/// </summary>
		public void SetSessionBytes(byte[] data)
		{
			try
			{
				cache.Provider.GetServerCertificate().LoadFromData(((byte[])(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 240, '\u00FD') : null)));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Slice form of SetSessionBytes, without a CloneObject step.
		/// </summary>
		public void WriteSessionSegment(byte[] data, int offset, int count)
		{
			try
			{
				cache.Provider.GetServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, count));
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Encodes the text with EncodingHelper.EncodeDefault, then loads it through LoadFromData
		/// on the server record.
		/// </summary>
		public void SetSessionText(string text)
		{
			try
			{
				cache.Provider.GetServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetSessionId()
		{
			object result = cache.Provider.GetServerCertificate().GetValidToText();
			return ((string)(result));
		}

		public string GetSessionToken()
		{
			object result = cache.Provider.GetServerCertificate().GetEnhancedKeyUsage();
			return result as string;
		}

		public void SetSessionToken(string usage)
		{
			try
			{
				cache.Provider.GetServerCertificate().SetEnhancedKeyUsage(usage);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public string GetSessionKey()
		{
			string result = ((string)(cache.Provider.GetServerCertificate().GetSshPublicKey()));
			return result;
		}

		public string GetSessionSecret()
		{
			object result = cache.Provider.GetServerCertificate().GetSerialNumber();
			return result as string;
		}

		public string GetSessionCookie()
		{
			object result = cache.Provider.GetServerCertificate().GetTextData();
			return ((string)(result));
		}

		/// <summary>
		/// Forwards HasPrivateKey from the server record. It does not query the connection.
		/// </summary>
		public bool IsSessionAlive()
		{
			bool result = cache.Provider.GetServerCertificate().HasPrivateKey();
			return result;
		}

		public string GetSessionHost()
		{
			string result = ((string)(cache.Provider.GetServerCertificate().GetKeyContainer()));
			return result;
		}

		public string GetSessionLabel()
		{
			string result = ((string)(cache.Provider.GetServerCertificate().GetCharData()));
			return result;
		}

		public string GetSessionTag()
		{
			object result = cache.Provider.GetServerCertificate().GetKeyAlgorithmName();
			return ((string)(result));
		}

		public void SetSessionTag(string algorithm)
		{
			try
			{
				cache.Provider.GetServerCertificate().SetKeyAlgorithm(algorithm);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public int GetSessionCount()
		{
			int result = cache.Provider.GetServerCertificate().GetVersion();
			return result;
		}

		public string GetSessionDetail()
		{
			object result = cache.Provider.GetServerCertificate().GetFriendlyName();
			return result as string;
		}

		public string GetSessionPayload()
		{
			string result = ((string)(cache.Provider.GetServerCertificate().GetSubjectSummary()));
			return result;
		}

		public byte[] GetSessionRaw()
		{
			object result = cache.Provider.GetServerCertificate().GetStoreBytes();
			return ((byte[])(result));
		}

		/// <summary>
		/// Store-data setter on the server record, with the usual null-guarded CloneObject step.
		/// </summary>
		public void SetSessionRaw(byte[] data)
		{
			try
			{
				cache.Provider.GetServerCertificate().SetStoreData(((byte[])(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 181, '\u00B8') : null)));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Writes the SliceBytes result into the server record's store data.
		/// </summary>
		public void WriteSessionRange(byte[] data, int offset, int count)
		{
			try
			{
				cache.Provider.GetServerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, count));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Encodes the text and passes it to SetStoreData on the server record.
		/// </summary>
		public void SetSessionLine(string text)
		{
			try
			{
				cache.Provider.GetServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetSessionLine()
		{
			object result = cache.Provider.GetServerCertificate().GetDotNetLabelText();
			return ((string)(result));
		}

		/// <summary>
		/// Writes through SetStorePath on the server record. GetSessionLine reads
		/// GetDotNetLabelText, not this value.
		/// </summary>
		public void SetSessionName(string value)
		{
			try
			{
				cache.Provider.GetServerCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the server record's store-type code. GetSessionKeyStoreTypeName maps it through
		/// the shared 0 to 17 table.
		/// </summary>
		public int GetSessionKeyStoreType()
		{
			int result = cache.Provider.GetServerCertificate().GetStoreType();
			return result;
		}

		/// <summary>
		/// Same table and wrapping behaviour as GetKeyStoreTypeName. For example, a store type of
		/// 14 returns "PPKFILE".
		/// </summary>
		public string GetSessionKeyStoreTypeName()
		{
			try
			{
				int value = GetSessionKeyStoreType();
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Forwards any integer to the server record without a range check.
		/// </summary>
		public void SetSessionKeyStoreType(int value)
		{
			try
			{
				cache.Provider.GetServerCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The switch after the null check uses exact comparison on the TrimText result. For
		/// example, "MACHINE" sets 1, and an unlisted name throws the wrapped invalid-value error.
		/// </summary>
		public void SetSessionKeyStoreTypeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				switch ((string)(EnumParser.TrimText<string>(value, 331, 322)))
				{
					case "USER":
						SetSessionKeyStoreType(0);
						break;
					case "MACHINE":
						SetSessionKeyStoreType(1);
						break;
					case "PFXFILE":
						SetSessionKeyStoreType(2);
						break;
					case "PFXBLOB":
						SetSessionKeyStoreType(3);
						break;
					case "JKSFILE":
						SetSessionKeyStoreType(4);
						break;
					case "JKSBLOB":
						SetSessionKeyStoreType(5);
						break;
					case "PEMKEY_FILE":
						SetSessionKeyStoreType(6);
						break;
					case "PEMKEY_BLOB":
						SetSessionKeyStoreType(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetSessionKeyStoreType(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetSessionKeyStoreType(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetSessionKeyStoreType(10);
						break;
					case "P7BFILE":
						SetSessionKeyStoreType(11);
						break;
					case "P7BBLOB":
						SetSessionKeyStoreType(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetSessionKeyStoreType(13);
						break;
					case "PPKFILE":
						SetSessionKeyStoreType(14);
						break;
					case "PPKBLOB":
						SetSessionKeyStoreType(15);
						break;
					case "XMLFILE":
						SetSessionKeyStoreType(16);
						break;
					case "XMLBLOB":
						SetSessionKeyStoreType(17);
						break;
					default:
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetSessionKeyStoreLocation()
		{
			object result = cache.Provider.GetServerCertificate().GetSubjectName();
			return ((string)(result));
		}

		/// <summary>
		/// Asks the server record to load by subject, using the store settings already on that
		/// record.
		/// </summary>
		public void SetSessionKeyStoreLocation(string subject)
		{
			try
			{
				cache.Provider.GetServerCertificate().LoadBySubject(subject);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public string GetSessionKeyStoreSubject()
		{
			object result = cache.Provider.GetServerCertificate().GetSubjectAltNameText();
			return ((string)(result));
		}

		public string GetSessionKeyStorePassword()
		{
			object result = cache.Provider.GetServerCertificate().GetThumbprintText();
			return ((string)(result));
		}

		public string GetSessionKeyStoreAlias()
		{
			object result = cache.Provider.GetServerCertificate().GetIssuerText();
			return result as string;
		}

		public string GetSessionKeyStoreProfile()
		{
			string result = ((string)(cache.Provider.GetServerCertificate().GetKeyUsageText()));
			return result;
		}

		public void SetSessionKeyStoreProfile(string usage)
		{
			try
			{
				cache.Provider.GetServerCertificate().SetKeyUsageText(usage);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Returns the server record's key-usage flags as a plain integer. SetSessionKeyStoreIndex
		/// writes them back without checking their range.
		/// </summary>
		public int GetSessionKeyStoreIndex()
		{
			int result = cache.Provider.GetServerCertificate().GetKeyUsageFlags();
			return result;
		}

		public void SetSessionKeyStoreIndex(int value)
		{
			try
			{
				cache.Provider.GetServerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		public string GetSessionKeyStoreEntry()
		{
			object result = cache.Provider.GetServerCertificate().GetPrivateKeyName();
			return result as string;
		}

		/// <summary>
		/// Reads GetStartMode from the provider. The name table below covers codes 0 to 3.
		/// </summary>
		public int GetSessionMode()
		{
			int result = cache.Provider.GetStartMode();
			return result;
		}

		/// <summary>
		/// Maps 0 to "AUTOMATIC", 1 to "IMPLICIT", 2 to "EXPLICIT" and 3 to "NONE". Any other code
		/// read from the provider surfaces as a MelmeTroException.
		/// </summary>
		public string GetSessionModeName()
		{
			try
			{
				int value = GetSessionMode();
				switch (value)
				{
					case 0:
						return "AUTOMATIC";
					case 1:
						return "IMPLICIT";
					case 2:
						return "EXPLICIT";
					case 3:
						return "NONE";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Applies the mode code by passing it to the provider's GetRecipient, the same call the
		/// constructor makes with 0. No range check is done here.
		/// </summary>
		public void SetSessionMode(int value)
		{
			try
			{
				cache.Provider.GetRecipient(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Same structure as SetProxyTypeName. Null is rejected, and the TrimText result is
		/// compared against the four names in order. The first match calls SetSessionMode and
		/// returns, and no match falls through to the invalid-value exception.
		/// </summary>
		public void SetSessionModeName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = ((string)(EnumParser.TrimText<string>(value, 36, 45)));
				if (name != null)
				{
					// Matching is done by SendFileOpBase.AreEqual. The extra character arguments
					// are fixed for each comparison and are not taken from the input.
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "AUTOMATIC", '\u00F6', '\u00CB'))
					{
						SetSessionMode(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "IMPLICIT", '\u016B', '\u0156'))
					{
						SetSessionMode(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "EXPLICIT", '\u02CB', '\u02F6'))
					{
						SetSessionMode(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", 'o', 'R'))
					{
						SetSessionMode(3);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Reads GetTimeoutSeconds. The setter below writes through SetTimeout, which the
		/// constructor calls with 60.
		/// </summary>
		public int GetSessionTimeout()
		{
			int result = cache.Provider.GetTimeoutSeconds();
			return result;
		}

		public void SetSessionTimeout(int value)
		{
			try
			{
				cache.Provider.SetTimeout(value);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// The result is cast to IConvertible and then converted with as string. A null result
		/// returns null, a convertible non-string such as an int also returns null, and a value
		/// that is not IConvertible throws InvalidCastException, which is not wrapped.
		/// </summary>
		public string ReadSessionSetting(string name)
		{
			try
			{
				IConvertible setting = ((IConvertible)(cache.Provider.GetConfigValue(name)));
				return setting as string;
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Takes only an int value. The name is passed unchanged to SetConfigValue.
		/// </summary>
		public void WriteSessionSetting(string name, int value)
		{
			try
			{
				cache.Provider.SetConfigValue(name, value);
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Forwards to the provider's Reset, wrapping only ConnectionException failures.
		/// </summary>
		public void ResetSession()
		{
			try
			{
				cache.Provider.Reset();
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Calls the provider's WaitShort. Provider state after this call depends on that method.
		/// </summary>
		public void CloseSession()
		{
			try
			{
				cache.Provider.WaitShort();
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Unlike the other plain getters, this one wraps a ConnectionException. The local is
		/// assigned inside the try block, so the return after the catch only runs on success.
		/// </summary>
		public string GetSessionVersion()
		{
			string result;
			try
			{
				result = cache.Provider.GetVersionText();
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
			return result;
		}

		/// <summary>
		/// Calls the provider's Abort, wrapping only ConnectionException failures.
		/// </summary>
		public void ReopenSession()
		{
			try
			{
				cache.Provider.Abort();
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Calls the provider's own SendBytes, a separate path from SendBytes on this class, which
		/// uses SetDataToSend.
		/// </summary>
		public void SendSessionBytes(byte[] data)
		{
			try
			{
				cache.Provider.SendBytes(data);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		public void SendSessionText(string text)
		{
			try
			{
				cache.Provider.SendText(text);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// Passes the text to the provider's SetDate.
		/// </summary>
		public void SendSessionLine(string text)
		{
			try
			{
				cache.Provider.SetDate(text);
			}
			catch (ConnectionException ex)
			{
				ConnectionException e = ex ;
				throw new MelmeTroException(e);
			}
		}

		/// <summary>
		/// The explicit cast means only a StreamWrapper, or null, reaches the provider. Any other
		/// Stream type throws InvalidCastException before the try body reaches the provider, and
		/// that exception is not wrapped.
		/// </summary>
		public void ReadSessionStream(System.IO.Stream stream)
		{
			try
			{
				cache.Provider.SetReceiveStream(((StreamWrapper)(stream)));
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Same StreamWrapper cast rule as ReadSessionStream, but the stream is passed to
		/// SendStream.
		/// </summary>
		public void WriteSessionStream(System.IO.Stream stream)
		{
			try
			{
				cache.Provider.SendStream(((StreamWrapper)(stream)));
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Calls the provider's ProcessEvents. Any Notify callbacks that result from it reach the
		/// listener through the methods below.
		/// </summary>
		public void DrainSession()
		{
			try
			{
				cache.Provider.ProcessEvents();
			}
			catch (ConnectionException ex)
			{
				Exception error = ex ;
				throw new MelmeTroException(error as ConnectionException);
			}
		}

		/// <summary>
		/// Each Notify method forwards its arguments unchanged to one listener member and does
		/// nothing when no listener is set. They are virtual, so a subclass can intercept events
		/// before or instead of the listener.
		/// </summary>
		public virtual void NotifyStarted(int code, string text)
		{
			if (listener != null)
			{
				listener.NotifyIdAndText(code, text);
			}
		}

		public virtual void NotifyRecordChanged(string name, int value, string text)
		{
			if (listener != null)
			{
				listener.NotifyTextAttribute(name, value, text);
			}
		}

		/// <summary>
		/// The byte array is forwarded as the same reference, with no CloneObject step, unlike the
		/// certificate setters.
		/// </summary>
		public virtual void NotifyDataReceived(byte[] data, bool flag)
		{
			if (listener != null)
			{
				listener.NotifyBinaryFlag(data, flag);
			}
		}

		public virtual void NotifyMessage(int code, string text)
		{
			if (listener != null)
			{
				listener.NotifyIdText(code, text);
			}
		}

		public virtual void NotifyWarning(int code, string text)
		{
			if (listener != null)
			{
				listener.NotifyIdTextAlt(code, text);
			}
		}

		public virtual void NotifyFinished()
		{
			if (listener != null)
			{
				listener.NotifyCompleted();
			}
		}

		/// <summary>
		/// The accept array goes to the listener as the same reference, so the listener can set its
		/// elements and the caller that raised the event sees the change.
		/// </summary>
		public virtual void NotifyResult(byte[] data, string subject, string issuer, string status, bool[] accept)
		{
			if (listener != null)
			{
				listener.NotifyRecordFull(data, subject, issuer, status, accept);
			}
		}

		public virtual void NotifyPrompt(string text)
		{
			if (listener != null)
			{
				listener.NotifyNameOnly(text);
			}
		}

		//----------------------------------------------------------------------
		//
		// Constants
		//
		//----------------------------------------------------------------------

		public const int StateIdle = 0;

		public const int StateActive = 1;

		public const int StatePaused = 2;

		public const int StateClosing = 3;

		//----------------------------------------------------------------------
		//
		// Fields
		//
		//----------------------------------------------------------------------

		IMessageBusEvents listener;
		/// <summary>
		/// Holds the single provider. Every member reaches the provider through cache.Provider, and
		/// Dispose sets it to null.
		/// </summary>
		ConnectionStringParser.ParserCache cache;

		/// <summary>
		/// Explicit interface member, so it can only be called through an IClientSession reference,
		/// such as the one the adapter got in the constructor. It goes through the virtual
		/// NotifyResult, so subclass overrides apply.
		/// </summary>
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			NotifyResult(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// Explicit IClientSession member that forwards to the virtual NotifyPrompt, which passes
		/// the message to the listener when one is set.
		/// </summary>
		void IClientSession.uN(string message)
		{
			NotifyPrompt(message);
		}
	}
}
