/*
 * Runs the accepting side of a socket server. HandleConnection decides whether to take an incoming
 * socket, builds a connection object for it, copies the host's settings onto it, stores it in
 * Connections under a string ID and hands it to RunConnectionThread. The public send, close and
 * restart methods find a connection by that ID through GetConnection, which reads the table under
 * the shared syncObject lock. Connections report back through RemoveConnection, DisconnectClient
 * and the other callbacks, which drop entries and forward events to the listener or Notifier taken
 * from the constructor's first argument. CloseAllConnections drains the table on shutdown or
 * disposal, and SecureServerAdapter adds an optional IStoreSession.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
	internal class ConnectionHost : SocketServer
	{
		/// <summary>
		/// GetConnection throws a ConnectionException with this code when an ID is not in
		/// Connections.
		/// </summary>
		public const int ErrorInvalidConnection = 126;
		public const int ErrorNotConnected = 105;
		public const int ErrorShutdown = 108;

		/// <summary>
		/// Upper bound on entries in Connections, checked by HasFreeSlot and HandleConnection; it
		/// defaults to 100000 and is read and written under syncObject through GetMaxConnections
		/// and SetMaxConnections.
		/// </summary>
		protected internal int MaxConnectionCount;
		protected internal bool IsActive;
		protected internal IStoreClient Notifier;
		protected CacheManager BufferPool;
		/// <summary>
		/// Live table of connection ID to connection object. It is filled by HandleConnection and
		/// emptied by RemoveConnection and DisconnectClient, and CloseAllConnections waits for it
		/// to reach zero.
		/// </summary>
		public System.Collections.Hashtable Connections;
		public ElementList PendingQueue;
		private bool closing;
		private IParameterWriter listener;
		/// <summary>
		/// state.IsEnabled marks a CloseAllConnections run in progress, state.Retries is copied to
		/// each new connection's sslSessionSize, and state.Buffer is passed to each connection
		/// through SetLineEnd.
		/// </summary>
		private PgpClient.PgpState state;
		internal bool IsReady;

		/// <summary>
		/// The first argument can act as both event sinks: as listener if it implements
		/// IParameterWriter and as Notifier if it implements IStoreClient. The second case also
		/// forces server mode and sets hasListener.
		/// </summary>
		public ConnectionHost(object aa, object ac) : base(aa, ac)
		{
			state = new PgpClient.PgpState();
			MaxConnectionCount = 100000;
			state.IsEnabled = false;
			IsActive = false;
			Notifier = null;
			BufferPool = new CacheManager();
			state.Retries = 1024;
			Connections = new System.Collections.Hashtable();
			PendingQueue = new ElementList();
			state.Buffer = SessionBase.emptyBytes as byte[];
			closing = false;
			MaxConnections = 0;
			this.RetryLimit = 2048;
			listener = null;
			if (aa is IParameterWriter)
			{
				listener = (IParameterWriter)aa;
			}

			SetTimeout(0);
			// On an OS major version of 6 or above, both buffer sizes start at 16384. Older
			// systems keep the base class sizes.
			if (EdiConstants2.GetOsMajorVersion() >= 6)
			{
				SetBufferSize(16384);
				SetReceiveBufferSize(16384);
			}
			base.UseDefaultHost = false;
			this.FallbackEnabled = true;

			if (aa is IStoreClient)
			{
				Notifier = (IStoreClient)aa;
				SetClientMode(false);
				base.hasListener = true;
			}
		}

		public override void DisposeManaged(bool aa)
		{
			// Open connections are closed only on an explicit dispose of an object not yet
			// disposed. The base cleanup runs in every case.
			if (aa && !((SessionBase)this).isDisposed)
				this.CloseAllConnections();

			base.DisposeManaged(aa);
		}

		public void SendMessage(object conid, string aa)
		{
			GetConnection(conid).SendText(aa);
		}

		public void SendPacket(object conid, StreamWrapper aa)
		{
			GetConnection(conid).SendFromStream(aa);
		}

		public void SendBytes(object conid, byte[] aa)
		{
			GetConnection(conid).SendData(aa);
		}

		public void SendRequest(object conid, StreamWrapper aa)
		{
			GetConnection(conid).ReceiveIntoStream(aa);
		}

		public void SendText(object conid, string aa)
		{
			// The text is joined with SessionBase.NewLine and encoded by timeoutWaiter before the
			// bytes are sent, so the caller passes the line without its terminator.
			GetConnection(conid).SendData(timeoutWaiter.EncodeString(PathAndCryptoSupport.JoinPaths<string, string>(aa, SessionBase.NewLine, 801, 774)));
		}

		public void CloseConnection(object conid)
		{
			GetConnection(conid).ToggleConnection(false);
		}

		public void SetResponseText(string aa)
		{
			// The argument is used as a connection ID, and that connection is aborted rather than
			// closed gracefully.
			GetConnection(aa).AbortInternal();
		}

		public void GetSigningCertificate()
		{
			this.CloseAllConnections();
		}

		/// <summary>
		/// Only the first caller runs the shutdown. A second call while state.IsEnabled is set
		/// returns at once, and the lock is released in the finally. Start(false) runs inside the
		/// lock, and a ConnectionException from it is ignored so that shutdown continues.
		/// </summary>
		public virtual void CloseAllConnections()
		{
			object syncLock;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncLock = ((SessionBase)this).syncObject, '\u0382', 939);
			try
			{
				if (state.IsEnabled) return;
				state.IsEnabled = true;

				try {
					this.Start(false);
				} catch (ConnectionException) {}
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(syncLock, 'Ǻ', 509);
			}

			try
			{
				// WaitRemaining is called until PendingQueue holds at least as many entries as
				// Connections. With 3 connections and 1 queued ID, the loop keeps waiting until
				// two more are queued.
				while (PendingQueue.GetCount() < NetworkHelper.GetDictionaryCount(Connections))
					this.WaitRemaining();

				// The keys are read from the table that CloneTable returns rather than from
				// Connections itself. Each key is then checked against the live table, so
				// connections removed by callbacks during the loop are skipped instead of being
				// looked up and throwing error 126.
				System.Collections.Hashtable aa = (System.Collections.Hashtable)SettingsBag.CloneTable<System.Collections.Hashtable>(Connections, 175, '\u008B');
				System.Collections.IEnumerator keys = (System.Collections.IEnumerator)NetworkHelper.GetDictionaryKeysEnumerator(aa);
				while (keys.MoveNext())
				{
					object ac = keys.Current;
					if (SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable, object>(Connections, ac, 220, '\u0087'))
						GetConnection(ac).SwitchConnection(false, false);
				}

				// Each SwitchConnection(false, false) is expected to lead to a removal from
				// Connections. The host waits until the table is empty before clearing
				// PendingQueue.
				while (NetworkHelper.GetDictionaryCount(Connections) > 0)
					this.WaitRemaining();

				ListClearer.ClearList<System.Collections.ArrayList>(PendingQueue, 'Ί', 'ϙ');
			}
			finally
			{
				// The flag is reset even if waiting or switching throws, so a later call can run
				// the shutdown again.
				state.IsEnabled = false;
			}
		}

		public void RestartConnection(object conid)
		{
			// The connection restarts its SSL negotiation using its own timeout, not the host's.
			ChannelLoggerBase ac = GetConnection(conid);
			((ProxyClient)(object)ac).BeginSslWithTimeout(((ProxyClient)(object)ac).GetTimeoutSeconds());
		}

		public void CompleteConnection(object conid)
		{
			GetConnection(conid).StopNegotiation();
		}

		public override void SetActive(bool aa)
		{
			IsActive = aa;
		}

		public override bool GetActive()
		{
			bool aa = IsActive;
			return aa;
		}

		/// <summary>
		/// Each recognised name either answers a query with the current value as a string or sets
		/// the value from the option and then returns an empty string. Unrecognised names go to the
		/// base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet func)
		{
			if (func.Is("MaxConnections"))
			{
				if (func.IsValueRequest())
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetMaxConnections(), 177, 188);
				SetMaxConnections(func.AsInt());
			}
			else if (func.Is("MaxLineLength") || func.Is("DefaultMaxLineLength"))
			{
				if (func.IsValueRequest())
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetMaxLineLength(), 497, 508);
				SetBacklog(func.AsInt());
			}
			else if (func.Is("PreferredDHGroupBits"))
			{
				if (func.IsValueRequest())
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)state.Retries, 28, 17);
				state.Retries = func.AsInt();
			}
			else if (func.Is("SSLProvider"))
			{
				if (func.IsValueRequest())
					return (string)PathAndCryptoSupport.JoinPaths<string, string>("", GetSslProviderName(), 821, 786);
				SetSslProviderName(func.AsString());
			}
			else if (func.Is("SSLCipherStrength"))
			{
				if (func.IsValueRequest())
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetCipherStrength(), 727, 730);
				SetCipherStrength(func.AsInt());
			}
			else if (func.Is("SSLEnabledProtocols"))
			{
				if (func.IsValueRequest())
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetEnabledProtocols(), 391, 394);
				SetEnabledProtocols(func.AsInt());
			}
			else if (func.Is("SSLSecurityFlags"))
			{
				if (func.IsValueRequest())
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetSecurityFlags(), 628, 633);
				SetSecurityFlags(func.AsInt());
			}
			else if (func.Is("SSLClientMode"))
			{
				if (func.IsValueRequest())
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetClientMode(), 8, 5);
				SetClientMode(func.AsBool());
			}
			else if (func.Is("KeepAlive"))
			{
				if (func.IsValueRequest())
					return (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)this.GetKeepAlive(), 360, 357);
				SetKeepAlive(func.AsBool());
			}
			else if (func.Is("Linger"))
			{
				if (func.IsValueRequest())
					return string.Concat((object)"", (object)GetLingerOn());
				SetLingerOn(func.AsBool());
			}
			else
				return base.ApplyConfigProperty(func);

			return "";
		}

		/// <summary>
		/// The same array is handed to every new connection through SetLineEnd.
		/// </summary>
		public byte[] GetBuffer()
		{
			System.Object aa = state.Buffer;
			return (byte[])aa;
		}

		public void SetBuffer(byte[] aa)
		{
			ConnectionHost ac = this;
			System.Object ad = aa;
			ac.state.Buffer = ad as byte[];
		}

		/// <summary>
		/// Returns the closing flag, which HandleConnection passes to each new connection through
		/// SetOverwriteFlag.
		/// </summary>
		public bool Stop()
		{
			bool aa = closing;
			return aa;
		}

		public void SetClosing(bool aa)
		{
			closing = aa;
		}

		/// <summary>
		/// Returns the value stored by SetTimeout2, which each new connection receives through
		/// SetTimeout. The constructor starts it at 0.
		/// </summary>
		public int GetDefaultHost()
		{
			int aa = MaxConnections;
			return aa;
		}

		public virtual void SetTimeout2(int aa)
		{
			// The stored value is also what GetDefaultHost returns, so it becomes the timeout of
			// later connections.
			MaxConnections = aa;
			// A positive timeout switches the listening socket to blocking mode, 0 or less to non-blocking.
			socketWrapper.SetBlocking(aa>0);
		}

		public int GetMaxLineLength()
		{
			int aa = this.RetryLimit;
			return aa;
		}

		public void SetBacklog(int aa)
		{
			this.RetryLimit = aa;
		}

		protected internal override bool HasFreeSlot()
		{
			// With MaxConnectionCount at 2 and two entries counted, this returns false.
			bool aa = PortOperationBase.CountEntries<System.Collections.Hashtable>(Connections, 949, 982) < MaxConnectionCount;
			return aa;
		}

		protected internal override bool HandleConnection(Socket aa)
		{
			// A one-element array is used so the listener can overturn the decision. It starts as
			// true while the table is below MaxConnectionCount, NotifyPending may change it, and
			// the final value decides both whether a connection is built and what is returned.
			bool[] ac = new bool[1];
			ac[0] = PortOperationBase.CountEntries<System.Collections.Hashtable>(Connections, 334, 301) < MaxConnectionCount;

			this.NotifyPending(NetworkHelper.GetRemoteAddressText(aa), NetworkHelper.GetRemotePort(aa), ac);

			if (ac[0])
			{
				// The connection ID is the hash of the socket, turned into a string. It becomes
				// the key in Connections and the ID the listener sees in later events.
				string conID = (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)MelmeTro.help.mft.pg_RSBbreak_rst.ComputeHash<object>(aa, 'Ƹ', 427), 8, 5);
				ProxyClient ftpconobj = CreateConnection(aa, conID);

				// All settings are pushed onto the connection before it is stored and handed to
				// RunConnectionThread. SSL client mode is always forced off, whatever the host's
				// own mode.
				ftpconobj.SetReady(false);
				ftpconobj.SetTimeout(GetDefaultHost());
				ftpconobj.SetLineEnd(GetBuffer());
				ftpconobj.SetOverwriteFlag(Stop());
				ftpconobj.SetImportance(GetMaxLineLength());
				ftpconobj.SetLingerOn(GetLingerOn());
				ftpconobj.SetNoDelay(GetNoDelay());
				ftpconobj.SetKeepAliveSeconds(GetKeepAliveSeconds());
				ftpconobj.SetKeepAlivePeriod(this.GetKeepAlivePeriod());
				ftpconobj.SetKeepAlive(this.GetKeepAlive());
				ftpconobj.SetReceiveBufferSize(this.GetOutBufferLength());
				ftpconobj.SetBufferSize(GetInBufferLength());
				ftpconobj.SetCloseAfterTransfer(HasValidHeader());
				ftpconobj.SetTransferRateLimit(this.GetTransferRateLimit());
				ftpconobj.SetTimeoutValue(((SessionBase)this).GetTimeoutValue());
				((SessionBase)ftpconobj).SetCulture(((SessionBase)this).GetSigningCertificate());
				ftpconobj.WriteString(((ExpectSession)this).GetTimeoutValue());
				ftpconobj.EnsureParentDirectory(((ExpectSession)this).GetEncryptionType());
				ftpconobj.SetUseTempFile(GetState());
				ftpconobj.SetSslProviderName(GetSslProviderName());
				ftpconobj.SetCipherStrength(GetCipherStrength());
				ftpconobj.SetToAddress(this.GetSuites());
				ftpconobj.SetEnabledProtocols(GetEnabledProtocols());
				ftpconobj.SetSecurityFlags(GetSecurityFlags());
				ftpconobj.SetCloseStream(GetReuseSsl());
				ftpconobj.GetRecipient(this.GetStartMode());
				ftpconobj.SetSslProviderName(GetSslProviderName());
				ftpconobj.SetClientMode(false);
				ftpconobj.SetSslClientCertificate(GetSslClientCertificate());
				ftpconobj.SetActive(GetActive());
				ftpconobj.SetIntermediateNotification(this.GetIncludeChain());
				ftpconobj.SetRenegotiation(GetRenegotiation());
				ftpconobj.sslSessionSize = state.Retries;

				// The entry is added before RunConnectionThread is scheduled, so lookups by ID
				// made from the connection's own processing can find it.
				NetworkHelper.SetDictionaryValue(Connections, (object)conID, (ProxyClient)ftpconobj);

				StylesReader.G<System.Threading.WaitCallback, object>(new System.Threading.WaitCallback(RunConnectionThread), ftpconobj, 493, 502);
			}

			bool _aa = ac[0];
			return _aa;
		}

		protected internal virtual void RunConnectionThread(object aa)
		{
			try
			{
				// Culture names come from GetEncryptionType and GetTimeoutValue and are applied
				// only when non-empty. Any exception, such as an unknown culture name rejected by
				// CultureInfo, is swallowed so the connection still starts.
				if (!EncodingHelper.IsNullOrEmpty(((ExpectSession)this).GetEncryptionType()))
					FalseFunction.H<System.Globalization.CultureInfo, System.Threading.Thread>(EdiWriter2.a(207, 208), new System.Globalization.CultureInfo(((ExpectSession)this).GetEncryptionType()), 'ʓ', '˔');
				if (!EncodingHelper.IsNullOrEmpty(((ExpectSession)this).GetTimeoutValue()))
					MelmeTro.help.mft.pg_op_sysexecute_rst.q<System.Threading.Thread, System.Globalization.CultureInfo>(EdiWriter2.a(341, 330), new System.Globalization.CultureInfo(((ExpectSession)this).GetTimeoutValue()), 502, 456);
			}
			catch
			{
			}

			System.ICloneable ac = (SocketConnection)aa;
			System.Object ad = ((SocketConnection)ac).GetSyncObject();
			object _l_object_aa;
			// The connection is switched on while holding its own sync object, and the lock is
			// released even if the switch throws.
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(_l_object_aa = ad, '\u001C', 53);
			try {
				((SocketConnection)ac).SwitchConnection(true, false);
			} finally {
				System.Threading.Monitor.Exit(_l_object_aa);
			}
		}

		protected internal virtual ProxyClient CreateConnection(Socket aa, string ac)
		{
			// Every connection shares the host's syncObject and the same BufferPool instance.
			// Subclasses can override this to build a different connection type.
			System.Object ad = new SocketConnection(this, aa, ((SessionBase)this).syncObject, ac);
			((SocketConnection)ad).Un(BufferPool);

			var _aa = ad as SocketConnection;
			return (ProxyClient)_aa;
		}

		public void SetMaxConnections(int aa)
		{
			object ac;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ac = ((SessionBase)this).syncObject, '\u0086', 175);
			try {
				MaxConnectionCount = aa;
			} finally {
				ResponseWrapper.ReleaseLock<object>(ac, 'ϳ', 1012);
			}
		}

		public int GetMaxConnections()
		{
			int _aa;
			object ac;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(ac = ((SessionBase)this).syncObject, 'Ä', 237);
			try {
				_aa = MaxConnectionCount;
			} finally {
				ResponseWrapper.ReleaseLock<object>(ac, 'a', 102);
			}
			return _aa;
		}

		public System.Collections.Hashtable GetAttachments()
		{
			System.Runtime.Serialization.IDeserializationCallback aa = Connections;
			return (System.Collections.Hashtable)(object)aa;
		}

		/// <summary>
		/// The lookup runs under syncObject, but the missing-ID check and the throw happen after
		/// the lock is released.
		/// </summary>
		protected internal ProxyClient GetConnection(object aa)
		{
			object ac = null;
			IClientSession ad;
			object _l_object_ae;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(_l_object_ae = ((SessionBase)this).syncObject, 'Č', 293);
			try {
				ac = NetworkHelper.GetDictionaryValue(Connections, aa);
			} finally {
				ResponseWrapper.ReleaseLock<object>(_l_object_ae, '÷', 240);
			}

			if (ac == null)
				throw new ConnectionException(ConnectionHost.ErrorInvalidConnection, "Invalid connectionID.");

			ad = (ProxyClient)ac;
			return (ProxyClient)(object)ad;
		}

		/// <summary>
		/// The bool array is passed through to the listener, which can write a new accept decision
		/// into its only element.
		/// </summary>
		protected internal virtual void NotifyPending(string aa, int ac, bool[] ad)
		{
			if (listener != null)
				listener.NotifyFlagsChanged(aa, ac, ad);
		}

		/// <summary>
		/// With a zero code, the ID and PendingQueue are passed to SessionHandler.CollectState, and
		/// the entry stays in Connections. With any other code, the entry is removed after the
		/// listener is told. Unknown IDs are ignored.
		/// </summary>
		public void RemoveConnection(object aa, int ac, string ad)
		{
			if (SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable, object>(Connections, aa, 604, 'ȇ'))
			{
				if (ac == 0)
					SessionHandler.CollectState<System.Collections.ArrayList, object>(PendingQueue, aa, 452, 417);

				NotifyClosed((string)aa, ac, ad);

				if (ac != 0 && SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable, object>(Connections, aa, 939, 'ϰ'))
					Connections.Remove(aa);
			}
		}

		protected internal virtual void NotifyClosed(string aa, int ac, string ad)
		{
			if (listener != null)
				listener.NotifyItemSet(aa, ac, ad);
		}

		public void SendData(object aa, byte[] ac, bool ad)
		{
			NotifyData((string)aa, ac, ad);
		}

		protected internal virtual void NotifyData(string aa, byte[] ac, bool ad)
		{
			if (listener != null)
				listener.NotifyBlobStored(aa, ac, ad);
		}

		/// <summary>
		/// The listener is notified before the lock is taken. The ID is then dropped from
		/// PendingQueue if present and passed with Connections to XmppItemStore.u under syncObject.
		/// Unknown IDs are ignored.
		/// </summary>
		public void DisconnectClient(object aa, int ac, string ad)
		{
			if (SumXMinusY2Function.HashtableContainsKey<System.Collections.Hashtable, object>(Connections, aa, 72, '\u0013'))
			{
				NotifyDisconnecting((string)aa, ac, ad);

				object _l_object_ae;
				MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(_l_object_ae = ((SessionBase)this).syncObject, '̟', 822);
				try {
					if (NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(PendingQueue, aa, 'Ș', 539))
						PendingQueue.RemoveItem(aa);

					XmppItemStore.u<System.Collections.Hashtable, object>(Connections, aa, 'Ɇ', 'ɋ');
				} finally {
					System.Threading.Monitor.Exit(_l_object_ae);
				}
			}
		}

		protected internal virtual void NotifyDisconnecting(string aa, int ac, string ad)
		{
			if (listener != null)
				listener.NotifyValueChanged(aa, ac, ad);
		}

		public void SendMessageTo(object aa)
		{
			this.NotifyMessage((string)aa);
		}

		public virtual void NotifyMessage(string aa)
		{
			if (listener != null)
				listener.NotifyClosed(aa);
		}

		public void LogMessage(object aa, int ac, string ad)
		{
			NotifyLog((string)aa, ac, ad);
		}

		protected internal virtual void NotifyLog(string aa, int ac, string ad)
		{
			// The text given to the listener is built by ReplaceText from the ID, ": " and the
			// message.
			if (listener != null)
				listener.NotifyNameChanged(aa, ac, TransferPump.ReplaceText<string, string, string>(aa, ": ", ad, 'Θ', 'Γ'));
		}

		public override void OnResult(int aa, string ac)
		{
			// Results not tied to a connection are logged under the ID "0".
			NotifyLog("0", aa, ac);
		}

		/// <summary>
		/// Unlike the Notify methods above, this one and NotifyHandshake go to Notifier, which is
		/// set only when the constructor argument implements IStoreClient.
		/// </summary>
		public virtual void NotifyCallback(object aa, string ac)
		{
			if (Notifier!=null)
				Notifier.NotifyAliasSet((string)aa, ac);
		}

		public virtual void NotifyHandshake(object aa, byte[] ac, string ad, string bl, string bash, bool[] bb)
		{
			if (Notifier!=null)
				Notifier.NotifyPermissionsSet((string)aa, ac, ad, bl, bash, bb);
		}

		/// <summary>
		/// A plain holder whose fields are assigned directly by whoever creates it. The empty
		/// constructor sets nothing.
		/// </summary>
		internal sealed class ConnectionSettings
		{
			internal string Host;

			internal FormatParser PrimaryKey;

			internal FormatParser BackupKey;

			internal string Realm;

			internal string Label;

			internal XPathNode Policy;

			internal bool IsDefault;

			internal ConnectionSettings()
			{
			}
		}
	}

	internal class SecureServerAdapter : ConnectionHost, ISecureServer
	{
		/// <summary>
		/// Set only when the constructor argument implements IStoreSession, and otherwise left
		/// null.
		/// </summary>
		private IStoreSession session;

		internal ProtocolListener Authenticator;
		internal string HostName;
		internal string UserName;
		internal bool IsSecure;
		internal bool IsTrusted;
		internal bool AllowReconnect;
		internal bool IsLogging;
		internal bool IsStarted;
		internal bool IsPaused;
		internal string ServerBanner;
		internal string LocalAddress;
		internal int RetryCount;
		internal int PortNumber;
		internal int BufferSize;
		internal CertificateRecord Scheduler;
		internal ElementList RequestQueue;

		/// <summary>
		/// When the argument implements IStoreSession, it is stored and GetRecipient(0) is called.
		/// A ConnectionException from that call is caught so construction completes.
		/// </summary>
		public SecureServerAdapter(object aa, object ac) : base(aa, ac)
		{
			object ad;
			bool ae = !(aa is IStoreSession);
			if (!ae)
			{
				session = (IStoreSession)aa;
				try
				{
					((ProxyClient)this).GetRecipient(0);
				}
				catch (ConnectionException af)
				{
					ad = af;
				}
			}
		}
	}
}
