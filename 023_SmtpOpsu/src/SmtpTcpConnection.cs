/*
 * Wraps a TCP socket for the SMTP layer. While no socket exists it holds the connection settings,
 * and after connecting it applies them to the socket. Connect, send and receive run through
 * thread-pool workers and asynchronous callbacks. The host-name setters resolve names on a worker
 * and keep the caller looping in session.ComputeAndWait until an address or session.PendingError
 * appears; a token object lets each worker ignore a request that has since been replaced.
 * ConnectSocket queues ConnectWorker, which binds, connects and hands off to OnConnectFinished to
 * apply options and start receiving; SendBytes writes either to the socket or through the TLS
 * layer set by StartTls.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SmtpOpsu
{
	internal class SmtpTcpConnection : TcpConnectionBase, ITcpConnection
	{
		/// <summary>
		/// Returns the HashSize of the given algorithm instance.
		/// </summary>
		internal static int ComputeHashCode<T0>(T0 a, int c, int d) where T0 : System.Security.Cryptography.HashAlgorithm { return a.HashSize; }

		internal static bool IsWordBoundary(char a, int c, int d) { return char.IsLetterOrDigit(a); }

		/// <summary>
		/// Identity of the remote name lookup in progress. ResolveRemoteHost acts only when its
		/// state argument is this same object, and SetRemoteHost clears it once its wait ends, so a
		/// late lookup from an earlier call changes nothing.
		/// </summary>
		private object remoteResolveToken;

		private string remoteHost;

		/// <summary>
		/// Picks which address family a resolved host list prefers. It is also rewritten from the
		/// resolved remote address when settings.Flags is 2.
		/// </summary>
		private bool useIPv6;

		private int receiveBufferSize;

		private int sendBufferSize;

		private bool linger;

		private bool keepAlive;

		/// <summary>
		/// True from the moment ConnectWorker claims the socket until OnConnectFinished runs. While
		/// it is set and the socket is not yet connected, CloseConnection skips both Shutdown calls
		/// and only closes.
		/// </summary>
		private bool connecting;

		private AsyncCallback receiveCallback;

		private WaitCallback sendReadyCallback;

		private WaitCallback connectCallback;

		/// <summary>
		/// Several settings share this holder: Owner is the local lookup token, Address the local
		/// bind address, Port the remote port, Index the local port, Flags the IP version (0, 1 or
		/// 2), Timeout the linger time, ErrorCode the keep-alive interval and Callback the remote
		/// resolver.
		/// </summary>
		private NativeHelpers.SocketState settings;

		internal ErrorHandler ioState;

		internal SmtpTcpConnection(ExpectSession session, Socket acceptedSocket, object owner) : base(session, acceptedSocket, owner)
		{
			this.settings = new NativeHelpers.SocketState();
			this.remoteResolveToken = null;
			this.remoteAddress = null;
			this.settings.Owner = null;
			this.settings.Address = null;
			this.remoteHost = "";
			this.settings.Port = 0;
			this.useIPv6 = false;
			this.settings.Flags = 0;
			this.localHost = "";
			this.settings.Index = 0;
			// Sizes depend on the OS major version reported by MailConstants. Below 6, both
			// buffers are 65536; otherwise receive gets 1048576 and send 262144.
			// ApplySocketOptions pushes these to the socket after connecting.
			this.receiveBufferSize = ((MailConstants.GetOsMajorVersion() < 6) ? 65536 : 1048576);
			this.sendBufferSize = ((MailConstants.GetOsMajorVersion() < 6) ? 65536 : 262144);
			this.linger = true;
			this.settings.Timeout = 0;
			this.debugMode = false;
			this.keepAlive = false;
			this.keepAliveTime = 0;
			this.settings.ErrorCode = 0;
			this.settings.Completed = false;
			this.connecting = false;
			this.receiveCallback = null;
			this.settings.Callback = null;
			this.localResolveCallback = null;
			this.sendReadyCallback = null;
			this.connectCallback = null;
			// Each delegate is created once and reused for every queued work item and
			// BeginReceive. The workers tell current requests from stale ones by comparing their
			// state objects, not the delegates.
			this.receiveCallback = new AsyncCallback(this.OnReceiveCompleted);
			this.localResolveCallback = new WaitCallback(this.ResolveLocalHost);
			this.settings.Callback = new WaitCallback(this.ResolveRemoteHost);
			this.sendReadyCallback = new WaitCallback(this.WaitForSendReady);
			this.connectCallback = new WaitCallback(this.ConnectWorker);
		}

		public string GetRemoteHost()
		{
			lock (this.SyncObject)
			{
				// While a socket exists, the live endpoint takes priority over the stored setting.
				// A failure reading it is rethrown wrapped in SmtpException.
				if (this.socket != null && this.socket.RemoteEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)this.socket.RemoteEndPoint).Address.ToString();
					}
					catch (Exception ex)
					{
						throw new SmtpException(ex);
					}
				}
				return this.remoteHost;
			}
		}

		public void SetRemoteHost(string value)
		{
			lock (this.SyncObject)
			{
				if (this.socket != null)
				{
					throw new SmtpException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
				}
				// Null is stored as an empty string. Any earlier address is dropped first, so an
				// empty value leaves remoteAddress null, and ConnectSocket then rejects the
				// connect.
				this.remoteHost = ((value != null) ? value : "");
				this.remoteAddress = null;
				if (this.remoteHost.Length == 0)
				{
					return;
				}
				// A literal address needs no lookup. In IPVersion 2 mode the IPv6 flag follows the
				// literal's family, and a local bind address of the other family is cleared so
				// ConnectSocket can pick a matching wildcard.
				if (IPAddress.TryParse(this.remoteHost, out this.remoteAddress))
				{
					if (this.settings.Flags == 2)
					{
						this.useIPv6 = (this.remoteAddress.AddressFamily == AddressFamily.InterNetworkV6);
						if (this.settings.Address != null && this.settings.Address.AddressFamily != this.remoteAddress.AddressFamily)
						{
							this.settings.Address = null;
						}
					}
					return;
				}
				this.remoteAddress = null;
				// A fresh token per call ensures that only the worker queued here can set
				// remoteAddress. ResolveRemoteHost takes the same lock and finishes by calling
				// NetHelper.Release on it.
				this.remoteResolveToken = new object();
				try
				{
					this.session.ResetSession();
					ThreadPool.QueueUserWorkItem(this.settings.Callback, this.remoteResolveToken);
					// The loop ends when the worker has set an address or recorded an error in
					// session.PendingError. ResetSession just above is meant to start that wait
					// from a clean state.
					while (this.remoteAddress == null && this.session.PendingError == null)
					{
						this.session.ComputeAndWait();
					}
				}
				finally
				{
					this.remoteResolveToken = null;
				}
			}
		}

		public int GetRemotePort()
		{
			lock (this.SyncObject)
			{
				if (this.socket != null && this.socket.RemoteEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)this.socket.RemoteEndPoint).Port;
					}
					catch (Exception ex)
					{
						throw new SmtpException(ex);
					}
				}
				// With no socket, this returns the configured remote port held in settings.Port.
				return this.settings.Port;
			}
		}

		public string GetLocalHost()
		{
			lock (this.SyncObject)
			{
				if (this.socket != null && this.socket.LocalEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)this.socket.LocalEndPoint).Address.ToString();
					}
					catch (Exception ex)
					{
						throw new SmtpException(ex);
					}
				}
				// Falls back to the configured local host, and then to the machine's own host name
				// from Dns.GetHostName when nothing is set.
				if (this.localHost.Length > 0)
				{
					return this.localHost;
				}
				return Dns.GetHostName();
			}
		}

		public void SetLocalHost(string value)
		{
			lock (this.SyncObject)
			{
				if (this.socket != null)
				{
					throw new SmtpException(1119, "Cannot change the LocalHost at this time. A connection is in progress.");
				}
				if (value == null)
				{
					value = "";
				}
				this.localHost = value;
				this.settings.Address = null;
				if (this.localHost.Length == 0)
				{
					return;
				}
				// A literal address fills settings.Address directly. Otherwise the lookup below
				// runs with settings.Owner as its token, following the same wait pattern as
				// SetRemoteHost.
				if (IPAddress.TryParse(this.localHost, out this.settings.Address))
				{
					return;
				}
				this.settings.Owner = new object();
				try
				{
					this.session.ResetSession();
					ThreadPool.QueueUserWorkItem(this.localResolveCallback, this.settings.Owner);
					while (this.settings.Address == null && this.session.PendingError == null)
					{
						this.session.ComputeAndWait();
					}
				}
				finally
				{
					this.settings.Owner = null;
				}
			}
		}

		public int GetLocalPort()
		{
			lock (this.SyncObject)
			{
				if (this.socket != null && this.socket.LocalEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)this.socket.LocalEndPoint).Port;
					}
					catch (Exception ex)
					{
						throw new SmtpException(ex);
					}
				}
				// Returns the configured local port, where 0 means no port was chosen.
				// ConnectWorker then either picks a privileged port or binds to port 0.
				return this.settings.Index;
			}
		}

		public void SetRemotePort(int value)
		{
			lock (this.SyncObject)
			{
				if (this.socket == null)
				{
					this.settings.Port = value;
				}
				else
				{
					throw new SmtpException(100, "Cannot change the RemotePort at this time. A connection is in progress.");
				}
			}
		}

		public void SetLocalPort(int value)
		{
			lock (this.SyncObject)
			{
				if (this.socket != null)
				{
					throw new SmtpException(106, "Cannot change the LocalPort at this time. A connection is in progress.");
				}
				this.settings.Index = value;
			}
		}

		public void SetUseIPv6(bool value)
		{
			this.useIPv6 = value;
			// Maps true to IPVersion 1 and false to 0, so this call always leaves the automatic
			// mode 2.
			this.settings.Flags = (value ? 1 : 0);
		}

		public bool GetUseIPv6()
		{
			return this.useIPv6;
		}

		public void SetIPVersion(int value)
		{
			// Only 0, 1 and 2 are accepted. Both 1 and 2 start with the IPv6 preference on; in
			// mode 2 a completed remote lookup or literal address then resets it to match that
			// address.
			if (value != 0 && value != 1 && value != 2)
			{
				throw new Exception("Invalid IPVersion value.");
			}
			this.settings.Flags = value;
			this.useIPv6 = (value == 1 || value == 2);
		}

		public int GetIPVersion()
		{
			return this.settings.Flags;
		}

		public int GetReceiveBufferLength()
		{
			lock (this.SyncObject)
			{
				return this.receiveBuffer.Length;
			}
		}

		public void SetReceiveBufferSize(int value)
		{
			lock (this.SyncObject)
			{
				// Refused only on a connected socket. An unconnected socket takes the option
				// immediately, and both receive and read buffers are reallocated to the new size,
				// which drops any bytes they held.
				if (this.socket != null && this.socket.Connected)
				{
					throw new SmtpException(0, "Cannot change the RecvBufferSize at this time. A connection is in progress.");
				}
				if (this.socket != null)
				{
					this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
				}
				this.receiveBufferSize = value;
				this.receiveBuffer = new byte[value];
				this.readBuffer = new byte[value];
			}
		}

		/// <summary>
		/// Lenient variant of SetReceiveBufferSize. On a connected socket it applies values above
		/// 2048 and ignores any failure, and it stores the size without reallocating the buffers.
		/// </summary>
		public void TrySetReceiveBufferSize(int value)
		{
			lock (this.SyncObject)
			{
				if (this.socket != null && this.socket.Connected)
				{
					try
					{
						if (value > 2048)
						{
							this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
						}
					}
					catch
					{
					}
				}
				this.receiveBufferSize = value;
			}
		}

		public int GetReceiveBufferSize()
		{
			lock (this.SyncObject)
			{
				return this.receiveBufferSize;
			}
		}

		/// <summary>
		/// Values of 2048 or less are only stored; ApplySocketOptions also skips them when pushing
		/// sizes after connecting.
		/// </summary>
		public void SetSendBufferSize(int value)
		{
			lock (this.SyncObject)
			{
				if (this.socket != null && this.socket.Connected)
				{
					try
					{
						if (value > 2048)
						{
							this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
						}
					}
					catch
					{
					}
				}
				this.sendBufferSize = value;
			}
		}

		public int GetSendBufferSize()
		{
			lock (this.SyncObject)
			{
				return this.sendBufferSize;
			}
		}

		public void SetOutOfBandInline(bool value)
		{
			lock (this.SyncObject)
			{
				// Only touches a socket that IsSocketValid accepts. A failure becomes
				// SmtpException 202 with the socket's message appended.
				if (this.IsSocketValid())
				{
					try
					{
						this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, value ? 1 : 0);
					}
					catch (Exception ex)
					{
						string text = "Could not set OutOfBand: " + ex.Message;
						throw new SmtpException(202, text);
					}
				}
			}
		}

		public bool GetOutOfBandInline()
		{
			lock (this.SyncObject)
			{
				if (this.IsSocketValid())
				{
					return (int)this.socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;
				}
				return false;
			}
		}

		/// <summary>
		/// Maps the flag and linger time onto LingerOption exactly as ApplySocketOptions does. On
		/// means LingerOption(false, 0) when the time is 0 and (true, time) otherwise; off means
		/// (true, 0). Failures are ignored, and the flag is stored either way.
		/// </summary>
		public void SetLinger(bool value)
		{
			lock (this.SyncObject)
			{
				if (this.socket != null && this.socket.Connected)
				{
					try
					{
						object lingerOption = null;
						if (value)
						{
							if (this.settings.Timeout == 0)
							{
								lingerOption = new LingerOption(false, 0);
							}
							else
							{
								lingerOption = new LingerOption(true, this.settings.Timeout);
							}
						}
						else
						{
							lingerOption = new LingerOption(true, 0);
						}
						this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, (LingerOption)lingerOption);
					}
					catch
					{
					}
				}
				this.linger = value;
			}
		}

		public bool GetLingerEnabled()
		{
			lock (this.SyncObject)
			{
				return this.linger;
			}
		}

		/// <summary>
		/// Stores the time and reapplies the current linger flag, so a connected socket picks up
		/// the new time at once.
		/// </summary>
		public void SetLingerTime(int value)
		{
			this.settings.Timeout = value;
			this.SetLinger(this.linger);
		}

		public int GetLingerTime()
		{
			lock (this.SyncObject)
			{
				return this.settings.Timeout;
			}
		}

		public void SetKeepAlive(bool value)
		{
			lock (this.SyncObject)
			{
				if (this.socket != null && this.socket.Connected)
				{
					try
					{
						// A plain on/off option is used when turning keep-alive off or when
						// neither time nor interval is set. Otherwise the KeepAliveValues control
						// is used so that custom timings can be given.
						if (!value || (this.keepAliveTime <= 0 && this.settings.ErrorCode <= 0))
						{
							this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value ? 1 : 0);
						}
						else
						{
							// The control buffer holds three 4-byte values at offsets 0, 4 and 8:
							// the on flag, the idle time, and the interval. The idle time defaults
							// to 7200000 and the interval to 1000 when unset. For example, a time
							// of 30000 with no interval writes 1, 30000, 1000.
							byte[] optionValue = new byte[12];
							RoundingHolder.ToBytes((uint)(value ? 1 : 0), 886, 772).CopyTo(optionValue, 0);
							RoundingHolder.ToBytes((uint)((this.keepAliveTime > 0) ? this.keepAliveTime : 7200000), 95, 45).CopyTo(optionValue, 4);
							RoundingHolder.ToBytes((uint)((this.settings.ErrorCode > 0) ? this.settings.ErrorCode : 1000), 886, 772).CopyTo(optionValue, 8);
							this.socket.IOControl(IOControlCode.KeepAliveValues, optionValue, null);
						}
					}
					catch
					{
					}
				}
				this.keepAlive = value;
			}
		}

		public bool GetKeepAlive()
		{
			lock (this.SyncObject)
			{
				return this.keepAlive;
			}
		}

		public void SetKeepAliveTime(int value)
		{
			lock (this.SyncObject)
			{
				this.keepAliveTime = value;
				// Setting a positive time switches keep-alive on. A time of 0 leaves it on only if
				// an interval is set or keep-alive was already on.
				this.SetKeepAlive(value > 0 || this.settings.ErrorCode > 0 || this.keepAlive);
			}
		}

		public int GetKeepAliveTime()
		{
			lock (this.SyncObject)
			{
				return this.keepAliveTime;
			}
		}

		public void SetKeepAliveInterval(int value)
		{
			lock (this.SyncObject)
			{
				this.settings.ErrorCode = value;
				// Interval counterpart of SetKeepAliveTime: a positive value switches keep-alive
				// on and reapplies all three values.
				this.SetKeepAlive(this.keepAliveTime > 0 || value > 0 || this.keepAlive);
			}
		}

		public int GetKeepAliveInterval()
		{
			lock (this.SyncObject)
			{
				return this.settings.ErrorCode;
			}
		}

		public void SetDebugMode(bool value)
		{
			lock (this.SyncObject)
			{
				if (this.socket != null && this.socket.Connected)
				{
					try
					{
						this.socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, value);
					}
					catch
					{
					}
				}
				this.debugMode = value;
			}
		}

		public bool GetDebugMode()
		{
			lock (this.SyncObject)
			{
				return this.debugMode;
			}
		}

		public void SetNoDelay(bool value)
		{
			lock (this.SyncObject)
			{
				// The socket is updated through the RandomKeyEncryptor helper only when valid. The
				// cached flag is kept so ApplySocketOptions can reapply it after a reconnect.
				if (this.IsSocketValid())
				{
					RandomKeyEncryptor.SetBlocking(this.socket, value, 'ư', 'Ơ');
				}
				this.noDelay = value;
			}
		}

		public bool GetNoDelay()
		{
			lock (this.SyncObject)
			{
				// Once a socket exists, the value is read back from it through the helper rather
				// than from the cached flag.
				if (this.socket != null)
				{
					return Hash224Algorithm.CheckSocketBlocking(this.socket, 1016, 998);
				}
				return this.noDelay;
			}
		}

		public bool IsConnected()
		{
			bool result = this.IsSocketConnected();
			return result;
		}

		/// <summary>
		/// Despite its name, this starts the next asynchronous receive. It runs only when
		/// receiveReady is set and GetFreeSpace reports room, and it clears receiveReady until the
		/// receive completes.
		/// </summary>
		public override void FlushSendBuffer()
		{
			if (!this.receiveReady)
			{
				return;
			}
			int count = this.GetFreeSpace();
			if (count > 0)
			{
				this.receiveReady = false;
				byte[] buffer = this.receiveBuffer;
				int offset = this.receiveOffset;
				if (this.decoder != null)
				{
					// With TLS active, plaintext the layer has already decrypted is served first,
					// straight into receiveBuffer, and processed without touching the socket.
					if (this.decoder.HasPendingData())
					{
						int read = this.decoder.ReadPlaintext(buffer, offset, count);
						this.session.RecordExchange(1, buffer, offset, read);
						this.receiveOffset = this.AdvanceOffset(this.receiveOffset, read);
						this.receiveReady = true;
						this.ProcessReceived();
						return;
					}
					// Otherwise raw records are read into readBuffer from offset 0, and rawReceive
					// tells the completion path that the bytes still need decoding.
					buffer = this.readBuffer;
					offset = 0;
					count = this.readBuffer.Length;
				}
				try
				{
					this.rawReceive = this.decoder != null;
					this.socket.BeginReceive(buffer, offset, count, SocketFlags.None, this.receiveCallback, this.socket);
				}
				catch (Exception ex)
				{
					this.ReportError(new SmtpException(ex));
					try
					{
						// After a failed BeginReceive, the receive is only marked deferred while
						// keepReceiving is set and the socket is still connected; any other state
						// closes the connection.
						if (this.keepReceiving && this.IsConnected())
						{
							this.receiveDeferred = true;
						}
						else
						{
							base.Close(false, false);
						}
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Starts TLS with the host over the open socket: the handshake runs here (the server's
		/// records come in through the receive under way); the server certificate goes to the
		/// owner's certificate event.
		/// </summary>
		internal void StartTls(string host)
		{
			SslStreamLayer layer = new SslStreamLayer(this.socket);
			layer.SetTargetHost(host);
			layer.SetLogger(this.owner as LogWriter);
			// The layer is installed before the handshake, so records arriving during it take the
			// TLS path. On failure it is removed again and later sends and receives use the bare
			// socket.
			this.decoder = layer;
			try
			{
				layer.StartHandshake(null);
			}
			catch (Exception ex)
			{
				this.decoder = null;
				throw new SmtpException(280, "TLS handshake failed: " + (ex.InnerException != null ? ex.InnerException.Message : ex.Message));
			}
		}

		/// <summary>
		/// Null or empty data, or a socket IsSocketValid rejects, makes this a no-op. Any send
		/// failure surfaces as SmtpException 0.
		/// </summary>
		public void SendUrgentData(byte[] data)
		{
			if (data != null && data.Length > 0 && this.IsSocketValid())
			{
				try
				{
					this.socket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
				}
				catch (Exception ex)
				{
					string text = "Error sending TCP urgent data: " + ex.Message;
					throw new SmtpException(0, text);
				}
			}
		}

		public override void SendBytes(byte[] buffer, int offset, int count, int mode, bool blocking)
		{
			this.bytesSent = 0;
			try
			{
				this.isSending = true;
				this.sendingThread = NetHelper.CreateThread();
				// The socket is captured once. If it is replaced or cleared mid-send, the check
				// below fails with 1117 instead of writing to a new connection.
				object currentSocket = this.socket;
				while (count > 0)
				{
					lock (this.SyncObject)
					{
						// In blocking mode, this polls for writability in 1000-microsecond slices,
						// letting the session run between polls. It stops on a pending error, a
						// changed socket or a writable socket.
						while (this.pendingException == null && blocking && this.socket != null && currentSocket == (object)this.socket)
						{
							if (this.socket.Poll(1000, SelectMode.SelectWrite))
							{
								break;
							}
							this.session.ComputeAndWait();
						}
						if (this.pendingException != null)
						{
							throw this.pendingException;
						}
						this.CheckReady();
						if (currentSocket != (object)this.socket || this.socket == null)
						{
							throw new SmtpException(1117, "Action impossible while not connected.");
						}
					}
					try
					{
						int sent = count;
						// The TLS layer is handed the whole remaining count, so sent is taken to
						// be count. The bare socket may accept fewer bytes, and the loop then
						// resends the rest.
						if (this.decoder != null)
						{
							this.decoder.SendRecord(buffer, offset, count, 0);
						}
						else
						{
							sent = this.socket.Send(buffer, offset, count, SocketFlags.None);
						}
						this.session.RefreshTimestamps(sent);
						// Mode 1 skips the OnDataSent notification. Otherwise a partial send is
						// sliced so the listener sees only the bytes written; for example, 300 of
						// a 1000-byte buffer at offset 0 passes bytes 0 to 299.
						if (mode != 1)
						{
							byte[] data;
							if (sent < buffer.Length)
							{
								data = CertificateCodec.SafeSlice(buffer, offset, sent);
							}
							else
							{
								data = buffer;
							}
							this.OnDataSent(sent, data);
						}
						this.bytesSent += sent;
						offset += sent;
						count -= sent;
						lock (this.SyncObject)
						{
							this.lastActivity = SystemUtil.GetUnixTimeMillis();
							this.totalBytesSent += sent;
						}
						// Non-blocking callers get a single send attempt. bytesSent tells them how
						// much went out.
						if (!blocking)
						{
							break;
						}
					}
					catch (Exception ex)
					{
						// Any error other than SocketException code 10035 closes a connected
						// socket, raises the disconnect event and is rethrown. Code 10035 falls
						// through to the wait for writability below.
						if (!(ex is SocketException) || SmtpException.ErrorCodeOf(ex) != 10035)
						{
							SmtpException error = new SmtpException(ex);
							lock (this.SyncObject)
							{
								this.isSending = false;
								if (this.socket != null && this.socket.Connected)
								{
									this.CloseConnection();
									this.FireDisconnected(error);
								}
							}
							throw error;
						}
						lock (this.SyncObject)
						{
							// A worker polls for writability. Here CompletedSynchronously carries
							// the blocking flag, and while it is true the worker only sets
							// readyToSend and does not raise OnReadyToSend.
							AsyncSendState sendState = new AsyncSendState(this.socket, blocking);
							ThreadPool.QueueUserWorkItem(this.sendReadyCallback, sendState);
							if (!blocking)
							{
								this.OnWouldBlock();
								throw new SmtpException(135, "Operation would block.");
							}
							// A blocking sender waits for the worker. If the wait throws, clearing
							// the flag makes the worker raise OnReadyToSend instead, since no
							// caller is left waiting.
							while (!this.readyToSend)
							{
								try
								{
									this.session.ComputeAndWait();
								}
								catch (Exception)
								{
									sendState.CompletedSynchronously = false;
									throw;
								}
							}
							this.readyToSend = false;
						}
					}
				}
				this.readyToSend = true;
			}
			finally
			{
				this.isSending = false;
				this.sendingThread = null;
			}
		}

		protected override void ConnectSocket()
		{
			this.session.PendingError = null;
			// Receive offsets and connection state are reset before every connect, and any earlier
			// resolution error is cleared.
			this.receiveStart = (this.receiveEnd = (this.receiveOffset = 0));
			this.connectionState = 0;
			if (this.remoteAddress == null)
			{
				throw new SmtpException(102, "The RemoteHost address is invalid.");
			}
			if (this.settings.Address == null)
			{
				// Unbound connections bind to the wildcard address of the remote address's family.
				this.settings.Address = (this.remoteAddress.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any);
			}
			// A socket supplied ahead of time is used as is; otherwise a new TCP socket of the
			// remote address's family is created.
			if (this.pendingSocket != null)
			{
				this.socket = this.pendingSocket;
				this.pendingSocket = null;
			}
			else
			{
				this.socket = new Socket(this.remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				if (this.GetReuseAddress())
				{
					this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
				}
			}
			// An already connected socket, such as an accepted one, skips the worker and is
			// finished at once.
			if (!this.socket.Connected)
			{
				ThreadPool.QueueUserWorkItem(this.connectCallback, this.socket);
			}
			else
			{
				this.OnConnectFinished(this.socket);
			}
		}

		private void ConnectWorker(object state)
		{
			lock (this.SyncObject)
			{
				// The worker checks that its socket is still current, so a close or reconnect
				// before it runs turns it into a no-op.
				if (state != (object)this.socket)
				{
					return;
				}
				this.connecting = true;
			}
			try
			{
				if (!this.socket.Connected)
				{
					// With no local port set and privileged ports requested, it tries ports upward
					// from a time-based start until one binds. For example, a clock value ending
					// in 37 after % 300 starts at 549 and tries up to 999.
					if (this.settings.Index == 0 && this.GetUsePrivilegedPort())
					{
						bool bound = false;
						int port = 512 + (int)(SystemUtil.GetUnixTimeMillis() % 300L);
						while (!bound && port < 1000)
						{
							try
							{
								this.socket.Bind(new IPEndPoint(this.settings.Address, port));
								bound = true;
							}
							catch (SocketException)
							{
								this.session.RefreshTimestamps(0);
							}
							port++;
						}
						if (!bound)
						{
							// Bind failures are not thrown here. They are stored in
							// pendingException, which also skips the connect and is passed to
							// OnConnectFailed.
							this.pendingException = new SmtpException(5001, "All addresses are in use at this moment.");
						}
					}
					else
					{
						try
						{
							this.socket.Bind(new IPEndPoint(this.settings.Address, this.settings.Index));
						}
						catch (Exception ex)
						{
							// On Mono, a bind failure with local port 0 is ignored and the socket
							// is left for Connect to bind.
							if (!CodecBase.IsMonoRuntime() || this.settings.Index != 0)
							{
								if (this.settings.Index == 0)
								{
									this.pendingException = new SmtpException(ex, 5001, "Could not bind to LocalAddress.");
								}
								else
								{
									this.pendingException = new SmtpException(ex, 5001, "Could not bind to LocalAddress or LocalPort.");
								}
							}
						}
					}
					if (this.pendingException == null)
					{
						try
						{
							this.socket.Connect(new IPEndPoint(this.remoteAddress, this.settings.Port));
						}
						catch (Exception ex2)
						{
							this.pendingException = new SmtpException(ex2, 700, "Connection failed: " + ex2.Message);
						}
					}
				}
				// Runs on both success and failure; OnConnectFinished checks socket.Connected to
				// tell them apart. The outer catch means a worker exception never escapes to the
				// thread pool.
				this.OnConnectFinished(this.socket);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Pushes each cached setting to the new socket. When a set fails, the socket's actual
		/// value is read back into the field so the getters report what is in effect.
		/// </summary>
		private void ApplySocketOptions()
		{
			RandomKeyEncryptor.SetBlocking(this.socket, this.noDelay, 'Ν', '\u038D');
			try
			{
				this.socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, this.debugMode ? 1 : 0);
			}
			catch
			{
				try
				{
					this.debugMode = ((int)this.socket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug) == 1);
				}
				catch
				{
				}
			}
			try
			{
				this.SetKeepAlive(this.keepAlive);
			}
			catch
			{
				try
				{
					this.keepAlive = ((int)this.socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1);
				}
				catch
				{
				}
			}
			try
			{
				// Sizes of 2048 or less are left at the socket's default.
				if (this.receiveBufferSize > 2048)
				{
					this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, this.receiveBufferSize);
				}
			}
			catch
			{
				try
				{
					this.receiveBufferSize = (int)this.socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
				}
				catch
				{
				}
			}
			try
			{
				if (this.sendBufferSize > 2048)
				{
					this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, this.sendBufferSize);
				}
			}
			catch
			{
				try
				{
					this.sendBufferSize = (int)this.socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
				}
				catch
				{
				}
			}
			object lingerOption = null;
			try
			{
				if (this.linger)
				{
					if (this.settings.Timeout == 0)
					{
						lingerOption = new LingerOption(false, 0);
					}
					else
					{
						lingerOption = new LingerOption(true, this.settings.Timeout);
					}
				}
				else
				{
					lingerOption = new LingerOption(true, 0);
				}
				this.socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption as LingerOption);
			}
			catch
			{
			}
		}

		protected override void CloseConnection()
		{
			// Clearing these stops FlushSendBuffer and pending sends from issuing new operations
			// on the socket being closed.
			this.receiveReady = (this.sendPending = false);
			if (this.socket != null)
			{
				if (!this.connecting || this.socket.Connected)
				{
					try
					{
						this.socket.Shutdown(SocketShutdown.Receive);
					}
					catch (Exception ex)
					{
						this.ReportError(new SmtpException(ex));
					}
					// Receive is shut down first. A send running on another thread is then allowed
					// to finish before send is shut down, while connectionState is neither 0 nor
					// 2. The thread check keeps a send that closes its own connection from waiting
					// on itself.
					while (this.isSending && this.connectionState != 0 && this.connectionState != 2 && this.sendingThread != NetHelper.CreateThread())
					{
						this.session.ComputeAndWait();
					}
					try
					{
						this.socket.Shutdown(SocketShutdown.Send);
					}
					catch (Exception ex2)
					{
						this.ReportError(new SmtpException(ex2));
					}
				}
				try
				{
					this.socket.Close();
				}
				catch (Exception ex3)
				{
					this.ReportError(new SmtpException(ex3));
				}
				// Clearing the socket makes the setters usable again and causes stale callbacks to
				// return early through their socket checks.
				this.socket = null;
			}
			this.receiveStart = (this.receiveEnd = (this.receiveOffset = 0));
			this.connectionState = 0;
		}

		private void ResolveLocalHost(object state)
		{
			lock (this.SyncObject)
			{
				if (state != this.settings.Owner)
				{
					return;
				}
				try
				{
					// The first address is the fallback, and the first one matching the preferred
					// family replaces it. An empty address list throws inside the try and ends up
					// in session.PendingError.
					IPHostEntry entry = Dns.GetHostEntry(this.localHost);
					this.settings.Address = entry.AddressList[0];
					for (int i = 0; i < entry.AddressList.Length; i++)
					{
						if (entry.AddressList[i].AddressFamily == (this.useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							this.settings.Address = entry.AddressList[i];
							break;
						}
					}
				}
				catch (Exception ex)
				{
					this.session.PendingError = new SmtpException(ex);
				}
				// Clearing the token, then calling NetHelper.Release, lets SetLocalHost's wait
				// loop see the result.
				this.settings.Owner = null;
				NetHelper.Release(this.SyncObject);
			}
		}

		private void ResolveRemoteHost(object state)
		{
			lock (this.SyncObject)
			{
				if (state != this.remoteResolveToken)
				{
					return;
				}
				try
				{
					IPHostEntry entry = Dns.GetHostEntry(this.remoteHost);
					this.remoteAddress = entry.AddressList[0];
					for (int i = 0; i < entry.AddressList.Length; i++)
					{
						if (entry.AddressList[i].AddressFamily == (this.useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							this.remoteAddress = entry.AddressList[i];
							break;
						}
					}
					// Remote counterpart of the mode-2 handling in SetRemoteHost: the IPv6 flag
					// follows the resolved family, and a mismatched local bind address is cleared.
					if (this.settings.Flags == 2)
					{
						this.useIPv6 = (this.remoteAddress.AddressFamily == AddressFamily.InterNetworkV6);
						if (this.settings.Address != null && this.settings.Address.AddressFamily != this.remoteAddress.AddressFamily)
						{
							this.settings.Address = null;
						}
					}
				}
				catch (Exception ex)
				{
					this.session.PendingError = new SmtpException(ex);
				}
				NetHelper.Release(this.SyncObject);
			}
		}

		private void OnReceiveCompleted(IAsyncResult result)
		{
			lock (this.SyncObject)
			{
				try
				{
					// Before handling the data, this thread's culture and UI culture are set from
					// the session, and invalid culture names are ignored.
					if (!CertificateCodec.IsEmptyText(this.session.GetEncodingMode()))
					{
						Thread.CurrentThread.CurrentCulture = new CultureInfo(this.session.GetEncodingMode());
					}
					if (!CertificateCodec.IsEmptyText(this.session.GetThreadCulture()))
					{
						Thread.CurrentThread.CurrentUICulture = new CultureInfo(this.session.GetThreadCulture());
					}
				}
				catch
				{
				}
				// A completion for a socket that has since been closed or replaced is dropped.
				if (result.AsyncState != (object)this.socket)
				{
					return;
				}
				int received = 0;
				try
				{
					received = this.socket.EndReceive(result);
				}
				catch (Exception ex)
				{
					Exception error = ex;
					if (this.IsActive())
					{
						if (error is SocketException)
						{
							int code = SmtpException.ErrorCodeOf(error);
							// While the connection is active and no send is running, these abort
							// and reset codes are not recorded. base.OnReceived then sees a
							// zero-byte read instead of an error.
							if (code == 995 || code == 10052 || code == 10053 || code == 10054)
							{
								if (!this.isSending)
								{
									error = null;
								}
							}
						}
					}
					if (error != null)
					{
						this.pendingException = new SmtpException(error);
					}
				}
				base.OnReceived(received);
			}
		}

		private void WaitForSendReady(object state)
		{
			AsyncSendState sendState = (AsyncSendState)state;
			object target = sendState.State;
			lock (this.SyncObject)
			{
				// Polls for writability until it succeeds. It returns at once if the socket is
				// gone or replaced, and it waits one unit per round only when no blocking sender
				// is waiting.
				while (!this.readyToSend)
				{
					if (this.socket == null || target != (object)this.socket)
					{
						return;
					}
					try
					{
						this.readyToSend = this.socket.Poll(1000, SelectMode.SelectWrite);
						NetHelper.ValidateArgument(this.SyncObject, 10);
						if (!sendState.CompletedSynchronously)
						{
							this.session.WaitWithTimeout(1);
						}
					}
					catch (Exception)
					{
					}
				}
				if (target != (object)this.socket)
				{
					return;
				}
				this.readyToSend = true;
				// Only when no blocking caller is waiting is OnReadyToSend raised; a blocking
				// SendBytes sees readyToSend itself.
				if (!sendState.CompletedSynchronously)
				{
					this.OnReadyToSend();
				}
				NetHelper.Release(this.SyncObject);
			}
		}

		private void OnConnectFinished(object state)
		{
			try
			{
				lock (this.SyncObject)
				{
					this.connecting = false;
					// On success, options are applied before the connection is marked live (state
					// 1) and the Connected event is raised. The first receive is then started only
					// if the socket is still the one this connect began with.
					if (this.socket != null && this.socket.Connected)
					{
						this.ApplySocketOptions();
						this.connectionState = 1;
						this.readyToSend = (this.receiveReady = true);
						this.RaiseConnected();
						if (state != (object)this.socket)
						{
							return;
						}
						this.ProcessReceived();
					}
					else
					{
						// On failure, the stored bind or connect error is handed to
						// OnConnectFailed and cleared, so the next connect starts without it.
						this.ResetConnection();
						base.OnConnectFailed(this.pendingException);
						this.pendingException = null;
					}
					NetHelper.Release(this.SyncObject);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Passed to WaitForSendReady. State is the socket being sent on, and
		/// CompletedSynchronously is true while a blocking SendBytes caller is still waiting.
		/// </summary>
		private sealed class AsyncSendState
		{
			public AsyncSendState(object state, bool completedSynchronously)
			{
				this.State = state;
				this.CompletedSynchronously = completedSynchronously;
			}

			public object State = null;

			public bool CompletedSynchronously = false;
		}

		/// <summary>
		/// Holds running byte totals for the sent and received directions.
		/// </summary>
		internal sealed class TransferCounters
		{
			internal long SentBytes;

			internal long ReceivedBytes;
		}
	}
}
