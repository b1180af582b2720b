using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace QuadeRix
{
	/// <summary>
	/// Client TCP socket connection with configurable socket options.
	/// </summary>
	internal class SocketConnection2 : SocketConnectionBase, IDataReaderWriter
	{
		// Private Variables
		private object remoteResolveToken;
		private string remoteHost;
		private int remotePort;
		private string localHost;
		private int localPort;
		private bool lingerEnabled;
		private int lingerTime;
		private int keepAliveInterval;
		private AsyncCallback sendCallback;
		private WaitCallback remoteResolveCallback;
		private WaitCallback localResolveCallback;

		// SyncLock: the lock that the protocol session waits on (the sync object both share).
		private object SyncLock { get { return syncObject; } }
		private CollectionFactory.ConnectionOptions options;

		///<summary>Initializes a new connection for the given session.</summary>
		internal SocketConnection2(ExpectSession session, Socket acceptedSocket, object state) : base(session, acceptedSocket, state)
		{
			options = new CollectionFactory.ConnectionOptions();
			remoteResolveToken = null;
			options.i = null;
			options.u = null;
			options.Q = null;
			remoteHost = "";
			remotePort = 0;
			options.O = false;
			localHost = "";
			localPort = 0;
			// Below OS major version 6 both buffer sizes start at SessionBase.MaxBufferSize;
			// otherwise 0, which ApplySocketOptions treats as "leave the system default" because
			// it only applies values above 2048.
			clientId = (EdiConstants2.GetOsMajorVersion() < 6) ? SessionBase.MaxBufferSize : 0;
			lastStatus = (EdiConstants2.GetOsMajorVersion() < 6) ? SessionBase.MaxBufferSize : 0;
			lingerEnabled = true;
			lingerTime = 0;
			options.Y = false;
			debugEnabled = false;
			options.B = 0;
			keepAliveInterval = 0;
			options.d = false;
			sendCallback = null;
			remoteResolveCallback = null;
			localResolveCallback = null;
			options.J = null;
			options.s = null;
			sendCallback = new AsyncCallback(OnSendCompleted);
			localResolveCallback = new WaitCallback(ResolveLocalHost);
			remoteResolveCallback = new WaitCallback(ResolveRemoteHost);
			options.J = new WaitCallback(PollSocketState);
			options.s = new WaitCallback(StartConnect);
		}

		/// <summary>
		/// Address of remote host.
		/// </summary>
		public string GetRemoteHost()
		{
			lock (SyncLock)
			{
				if (socket != null && socket.RemoteEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
					}
					catch (Exception ex)
					{
						throw new ConnectionException(ex);
					}
				}
				return remoteHost;
			}
		}

		/// <summary>
		/// Address of remote host.
		/// </summary>
		public void SetRemoteHost(string host)
		{
			lock (SyncLock)
			{
				if (socket != null)
				{
					throw new ConnectionException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
				}
				if (host != null)
				{
					remoteHost = host;
				}
				else
				{
					remoteHost = "";
				}
				options.i = null;
				if (remoteHost.Length == 0)
				{
					return;
				}
				// A literal IP address is used directly and no DNS lookup is queued.
				if (IPAddress.TryParse(remoteHost, out options.i))
				{
					return;
				}
				options.i = null;
				// A fresh token per lookup lets ResolveRemoteHost ignore a result from an earlier,
				// abandoned lookup; the token is cleared in finally so late callbacks are dropped.
				remoteResolveToken = new object();
				try
				{
					protocol.CloseSession();
					ThreadPool.QueueUserWorkItem(remoteResolveCallback, remoteResolveToken);
					// This loop ends only when an address is set; a failed lookup records
					// lastError but leaves the address null, so the loop keeps waiting.
					while (options.i == null)
					{
						protocol.WaitRemaining();
					}
				}
				finally
				{
					remoteResolveToken = null;
				}
			}
		}

		/// <summary>
		/// Port of Remote Host to connect to.
		/// </summary>
		public int GetRemotePort()
		{
			lock (SyncLock)
			{
				if (socket != null && socket.RemoteEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)socket.RemoteEndPoint).Port;
					}
					catch (Exception ex)
					{
						throw new ConnectionException(ex);
					}
				}
				return remotePort;
			}
		}

		/// <summary>
		/// Gets the hostname or the IP address of the local host.
		/// </summary>
		public string GetLocalHost()
		{
			lock (SyncLock)
			{
				if (socket != null && socket.LocalEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
					}
					catch (Exception ex)
					{
						throw new ConnectionException(ex);
					}
				}
				if (localHost.Length > 0)
				{
					return localHost;
				}
				return Dns.GetHostName();
			}
		}

		/// <summary>
		/// Local Host name or IP address to bind the connection on.
		/// </summary>
		public void SetLocalHost(string host)
		{
			lock (SyncLock)
			{
				if (socket != null)
				{
					throw new ConnectionException(1119, "Cannot change the LocalHost at this time. A connection is in progress.");
				}
				if (host == null) host = "";
				localHost = host;
				options.Q = null;
				if (localHost.Length == 0)
				{
					return;
				}
				if (IPAddress.TryParse(localHost, out options.Q))
				{
					return;
				}
				options.u = new object();
				try
				{
					protocol.CloseSession();
					ThreadPool.QueueUserWorkItem(localResolveCallback, options.u);
					// Unlike the remote lookup, this loop also stops on a resolver error, so a
					// failed local lookup returns with no bind address.
					while (options.Q == null && ((SessionBase)protocol).lastError == null)
					{
						protocol.WaitRemaining();
					}
				}
				finally
				{
					options.u = null;
				}
			}
		}

		/// <summary>
		/// Local port number.
		/// </summary>
		public int GetLocalPort()
		{
			lock (SyncLock)
			{
				if (socket != null && socket.LocalEndPoint != null)
				{
					try
					{
						return ((IPEndPoint)socket.LocalEndPoint).Port;
					}
					catch (Exception ex)
					{
						throw new ConnectionException(ex);
					}
				}
				return localPort;
			}
		}

		/// <summary>
		/// Sets the port of the remote host to connect to.</summary>
		public void SetRemotePort(int port)
		{
			lock (SyncLock)
			{
				if (socket == null)
				{
					remotePort = port;
				}
				else
				{
					throw new ConnectionException(100, "Cannot change the RemotePort at this time. A connection is in progress.");
				}
			}
		}

		/// <summary>
		/// Gets/Sets the local port to bind on.</summary>
		public void SetLocalPort(int port)
		{
			lock (SyncLock)
			{
				if (socket != null)
				{
					throw new ConnectionException(106, "Cannot change the LocalPort at this time. A connection is in progress.");
				}
				localPort = port;
			}
		}

		/// <summary>
		/// Gets/Sets whether to use IPv6. Must be set before connecting on an IPv6 socket.
		/// This property has no effect on a server component.</summary>
		public void SetUseIPv6(bool value)
		{
			options.O = value;
		}

		/// <summary>
		/// Gets/Sets whether to use IPv6. Must be set before connecting on an IPv6 socket.
		/// This property has no effect on a server component.</summary>
		public bool GetUseIPv6()
		{
			bool value = options.O;
			return value;
		}

		/// <summary>
		/// Number of items in Buffer.</summary>
		public int GetReceiveBufferLength()
		{
			lock (SyncLock)
			{
				return buffer.Length;
			}
		}

		/// <summary>
		/// The maximum size (in bytes) of the receive buffer.</summary>
		public void SetReceiveBufferSize(int size)
		{
			lock (SyncLock)
			{
				// The receive buffer may be changed on a created but unconnected socket; the
				// managed buffer is replaced too, so any unread data in it is discarded.
				if (socket != null && socket.Connected)
				{
					throw new ConnectionException(0, "Cannot change the RecvBufferSize at this time. A connection is in progress.");
				}
				if (socket != null)
				{
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, size);
				}
				clientId = size;
				buffer = new byte[size];
			}
		}

		/// <summary>
		/// The maximum size (in bytes) of the receive buffer.</summary>
		public void TrySetReceiveBufferSize(int size)
		{
			lock (SyncLock)
			{
				if (socket != null && socket.Connected)
				{
					try
					{
						// Values of 2048 or less are stored but never applied to the socket, so
						// the system default stays in force.
						if (size > 2048) // don't set it smaller
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, size);
					}
					catch
					{
					}
				}
				clientId = size;
			}
		}

		/// <summary>
		/// The maximum size (in bytes) of the receive buffer.</summary>
		public int GetReceiveBufferSize()
		{
			lock (SyncLock)
			{
				return clientId;
			}
		}

		/// <summary>
		/// The maximum size (in bytes) of the send buffer.</summary>
		public void TrySetSendBufferSize(int size)
		{
			lock (SyncLock)
			{
				if (socket != null && socket.Connected)
				{
					try
					{
						if (size > 2048) // don't set it smaller
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, size);
					}
					catch
					{
					}
				}
				lastStatus = size;
			}
		}

		/// <summary>
		/// The maximum size (in bytes) of the send buffer.</summary>
		public int GetSendBufferSize()
		{
			lock (SyncLock)
			{
				return lastStatus;
			}
		}

		/// <summary>
		/// Enable/disable the exchange of out-of-bound data.</summary>
		public void SetOutOfBandInline(bool value)
		{
			lock (SyncLock)
			{
				if (GetSignatureAlgorithm())
				{
					try
					{
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, value ? 1 : 0);
					}
					catch (Exception ex)
					{
						string message = "Could not set OutOfBand: " + ex.Message;
						throw new ConnectionException(202, message);
					}
				}
			}
		}

		/// <summary>
		/// Enable/disable the exchange of out-of-bound data.</summary>
		public bool GetOutOfBandInline()
		{
			lock (SyncLock)
			{
				if (GetSignatureAlgorithm())
				{
					return (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Controls socket lingering. If false, the socket is reset on close.</summary>
		public void SetLingerEnabled(bool value)
		{
			lock (SyncLock)
			{
				if (socket != null && socket.Connected)
				{
					try
					{
						LingerOption linger = null;
						if (value)
						{
							// A linger time of 0 means "close normally without lingering";
							// disabling linger instead sets a zero timeout, which resets the
							// connection on close.
							if (lingerTime == 0)
							{
								linger = new LingerOption(false, 0);
							}
							else
							{
								linger = new LingerOption(true, lingerTime);
							}
						}
						else
						{
							linger = new LingerOption(true, 0);
						}
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, linger);
					}
					catch
					{
					}
				}
				lingerEnabled = value;
			}
		}

		/// <summary>
		/// Controls socket lingering. If false, the socket is reset on close.</summary>
		public bool GetLingerEnabled()
		{
			lock (SyncLock)
			{
				return lingerEnabled;
			}
		}

		/// <summary>
		/// Controls socket lingering. Enabled specifies whether to linger or close immediately.
		/// LingerTimeout specifies how long to linger for, if it is enabled,.</summary>
		public void SetLingerTime(int seconds)
		{
			// Reapplies the current enabled flag so a new time takes effect on a connected socket.
			lingerTime = seconds;
			SetLingerEnabled(lingerEnabled);
		}

		/// <summary>
		/// Controls socket lingering. Enabled specifies whether to linger or close immediately.
		/// LingerTimeout specifies how long to linger for, if it is enabled,.</summary>
		public int GetLingerTime()
		{
			lock (SyncLock)
			{
				return lingerTime;
			}
		}

		/// <summary>
		/// Send TCP Keep-Alive packets for the connection if no traffic is
		/// exchanged for KeepAliveTime milliseconds.</summary>
		public void SetKeepAlive2(bool value)
		{
			lock (SyncLock)
			{
				if (socket != null && socket.Connected)
				{
					try
					{
						// Custom timing is applied through IOControl only when a time or interval
						// is set; otherwise the plain KeepAlive option is toggled.
						if (value && (options.B > 0 || keepAliveInterval > 0))
						{
							// The 12-byte block is three little-endian uint32 values: on/off, idle
							// time, interval. Example: time 0 and interval 500 give 1, 7200000,
							// 500.
							byte[] values = new byte[12];
							Array.Copy(BitConverter.GetBytes((uint)(value ? 1 : 0)), 0, values, 0, 4);
							Array.Copy(BitConverter.GetBytes((uint)(options.B > 0 ? options.B : 7200000)), 0, values, 4, 4);
							Array.Copy(BitConverter.GetBytes((uint)(keepAliveInterval > 0 ? keepAliveInterval : 1000)), 0, values, 8, 4);
							socket.IOControl(IOControlCode.KeepAliveValues, values, null);
						}
						else
						{
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value ? 1 : 0);
						}
					}
					catch
					{
					}
				}
				debugEnabled = value;
			}
		}

		/// <summary>
		/// Send TCP Keep-Alive packets for the connection if no traffic is
		/// exchanged for KeepAliveTime milliseconds.</summary>
		public bool GetKeepAlive()
		{
			lock (SyncLock)
			{
				return debugEnabled;
			}
		}

		/// <summary>
		/// Send TCP Keep-Alive packets for the connection if no traffic is
		/// exchanged for KeepAliveTime milliseconds.</summary>
		public void SetKeepAliveTime(int milliseconds)
		{
			lock (SyncLock)
			{
				options.B = milliseconds;
				// Setting a positive time turns keep-alive on; setting 0 leaves it on only if an
				// interval is set or it was already enabled.
				SetKeepAlive2(((milliseconds > 0) || (keepAliveInterval > 0) || debugEnabled));
			}
		}

		/// <summary>
		/// Send TCP Keep-Alive packets for the connection if no traffic is
		/// exchanged for KeepAliveTime milliseconds.</summary>
		public int GetKeepAliveTime()
		{
			lock (SyncLock)
			{
				return options.B;
			}
		}

		/// <summary>
		/// Interval in milliseconds between TCP Keep-Alive packets.</summary>
		public void SetKeepAliveInterval(int milliseconds)
		{
			lock (SyncLock)
			{
				keepAliveInterval = milliseconds;
				SetKeepAlive2(((options.B > 0) || (milliseconds > 0) || debugEnabled));
			}
		}

		/// <summary>
		/// Interval in milliseconds between TCP Keep-Alive packets.</summary>
		public int GetKeepAliveInterval()
		{
			lock (SyncLock)
			{
				return keepAliveInterval;
			}
		}

		/// <summary>
		/// If true, disables the Nagle algorithm on the socket.</summary>
		public void SetNoDelay(bool value)
		{
			lock (SyncLock)
			{
				if (socket != null && socket.Connected)
				{
					try
					{
						socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, value);
					}
					catch
					{
					}
				}
				options.Y = value;
			}
		}

		/// <summary>
		/// If true, disables the Nagle algorithm on the socket.</summary>
		public bool GetNoDelay()
		{
			lock (SyncLock)
			{
				return options.Y;
			}
		}

		/// <summary>
		/// Whether the socket operates in blocking mode.</summary>
		public void SetBlocking(bool value)
		{
			lock (SyncLock)
			{
				if (GetSignatureAlgorithm())
				{
					socket.Blocking = value;
				}
				isBlocking = value;
			}
		}

		/// <summary>
		/// Whether the socket operates in blocking mode.</summary>
		public bool GetBlocking()
		{
			lock (SyncLock)
			{
				if (socket != null)
				{
					return socket.Blocking;
				}
				else
				{
					return isBlocking;
				}
			}
		}

		/// <summary>
		/// Whether the socket is connected.</summary>
		public bool IsSocketConnected()
		{
			bool connected = GetSyncObject();
			return connected;
		}

		/// <summary>
		/// Starts receiving into the free space of the buffer (ConfirmRead takes what came).</summary>
		public override void OnStart()
		{
			if (!hasConnected) return;
			int pending = GetFreeSpace();
			// Nothing is received unless receiving is on (hasConnected) and the buffer has room;
			// hasConnected is cleared so only one BeginReceive is outstanding until OnSendCompleted
			// confirms it.
			if (pending <= 0) return; // no room.
			hasConnected = false;
			object data = buffer;
			int offset = writeIndex;
			// Check if we need to send to the next handler in stack.
			if (currentHandler != null)
			{
				// If the handler consumes the data itself, it is passed to the protocol, the write
				// index advances past the handled bytes, and sending is re-enabled without
				// touching the socket.
				if (currentHandler.HasBufferedData())
				{
					int handled = currentHandler.ConsumeBufferedData(data as byte[], offset, pending);
					protocol.RecordData(1, data as byte[], offset, handled);
					writeIndex = WrapIndex(writeIndex, handled);
					hasConnected = true;
					this.ProcessAll();
					return;
				}
				data = handlerBuffer;
				offset = 0;
				pending = handlerBuffer.Length;
			}
			// Do Receive.
			try
			{
				socket.BeginReceive((byte[])data, offset, pending, SocketFlags.None, sendCallback, socket);
			}
			catch (Exception ex)
			{
				OnError(new ConnectionException(ex));
				try
				{
					// After a failed send, a pending reconnect is flagged if requested while
					// connected; otherwise the connection is torn down.
					if (reconnectRequested && IsSocketConnected())
					{
						reconnectPending = true;
					}
					else
					{
						ConnectCore(false, false);
					}
				}
				catch
				{
					// Ignore: No behaviour.
				}
			}
		}

		/// <summary>
		/// Sends out-of-band data.</summary>
		public bool HasPendingData()
		{
			return socket != null && socket.Available > 0;
		}

		public void SendUrgentData(byte[] data)
		{
			if (data != null && data.Length > 0 && GetSignatureAlgorithm())
			{
				try
				{
					socket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
				}
				catch (Exception ex)
				{
					string message = "Error sending TCP urgent data: " + ex.Message;
					throw new ConnectionException(0, message);
				}
			}
		}

		/// <summary>
		/// Sends data on the underlying socket.</summary>
		public override void OnSend(byte[] data, int offset, int count, int mode, bool blocking)
		{
			savedArgument = 0;
			try
			{
				canSend = true;
				workerThread = Thread.CurrentThread;
				Socket current = socket;
				while (count > 0)
				{
					lock (SyncLock)
					{
						// In blocking mode, waits until the socket is writable, an error is
						// recorded, or the socket is replaced or closed.
						while (lastError3 == null && blocking && socket != null && current == socket)
						{
							if (socket.Poll(1000, SelectMode.SelectWrite))
							{
								break;
							}
							protocol.WaitRemaining();
						}
						if (lastError3 != null)
						{
							throw lastError3;
						}
						DrainIdle();
						// Capturing the socket at entry means a reconnect during the send fails it
						// rather than writing to a new connection.
						if (current != socket || socket == null)
						{
							throw new ConnectionException(SocketConnectionBase.ErrorNotConnected, "Action impossible while not connected.");
						}
					}

					try
					{
						int sent = socket.Send(data, offset, count, SocketFlags.None);
						protocol.CheckTimeout(sent);
						if (mode != 1)
						{
							// The packet event gets only the bytes actually sent; note the
							// comparison is with the whole array length, not the requested count.
							if (sent < data.Length)
							{
								object slice = EncodingHelper.SliceBytes(data, offset, sent);
								OnPacket(sent, slice as byte[]);
							}
							else
							{
								OnPacket(sent, data);
							}
						}
						savedArgument = savedArgument + sent;
						offset = offset + sent;
						count = count - sent;
						lock (SyncLock)
						{
							sampleStart = UtilityHelpers.CurrentUnixMillis();
							idleStart = idleStart + sent;
						}
						if (!blocking)
							break;
					}
					catch (Exception ex)
					{
						// 10035 is the Winsock "would block" code; every other error resets and
						// disconnects the connection.
						if (!(ex is SocketException && ((SocketException)ex).ErrorCode == 10035))
						{
							ConnectionException error = new ConnectionException(ex);
							lock (SyncLock)
							{
								canSend = false;
								if (socket != null && socket.Connected)
								{
									OnReset();
									OnDisconnected(error);
								}
							}
							throw error;
						}
						lock (SyncLock)
						{
							AsyncSendState state = new AsyncSendState(socket, blocking);
							// A pool thread polls for writability and sets operationAllowed;
							// non-blocking callers get error 135 at once, blocking callers wait
							// for it.
							ThreadPool.QueueUserWorkItem(options.J, state);
							if (!blocking)
							{
								throw new ConnectionException(135, "Operation would block.");
							}
							while (!operationAllowed)
							{
								try
								{
									protocol.WaitRemaining();
								}
								catch (Exception)
								{
									// Marks the state non-blocking so the poller closes the
									// connection instead of waiting for a caller that has gone.
									state.blocking = false;
									throw;
								}
							}
							operationAllowed = false;
						}
					}
				}
				// Leaves the flag set so a following send or poller does not wait.
				operationAllowed = true; // notify the waiting thread.
			}
			finally
			{
				canSend = false;
				workerThread = null;
			}
		}

		/// <summary>
		/// Creates the socket and starts connecting.</summary>
		protected override void OnBeginConnect()
		{
			((SessionBase)protocol).lastError = null;
			// Buffer indexes and stage are reset before each connect so data from a previous
			// connection is not resent.
			markerStart = scanIndex = writeIndex = 0;
			stage = 0;
			{
				if (options.i == null)
				{
					throw new ConnectionException(102, "The RemoteHost address is invalid.");
				}
				if (options.Q == null)
				{
					// Without a local address the socket binds to any address of the remote
					// address's family.
					options.Q = options.i.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
				}
				// A socket handed in earlier is reused once and then forgotten.
				if (pendingSocket != null)
				{
					socket = pendingSocket;
					pendingSocket = null;
				}
				else
				{
					socket = new Socket(options.i.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				}
				// An already connected socket skips bind and connect and is finished on this
				// thread.
				if (!socket.Connected)
				{
					// The socket is not connected yet, so binding and connecting run in a different thread
					ThreadPool.QueueUserWorkItem(options.s, socket);
					return;
				}

				OnSocketCreated(socket);
			}
		}

		/// <summary>
		/// Binds and connects the socket, then finishes the connect process.</summary>
		private void StartConnect(object target)
		{
			lock (SyncLock)
			{
				// A stale work item for a replaced socket does nothing.
				if (!ReferenceEquals(target, socket))
				{
					return;
				}
				// Marks a connect in progress; OnReset uses it to decide whether to shut the
				// socket down gracefully.
				options.d = true;
			}
			try
			{
				if (!socket.Connected)
				{
					// An explicit local port, or when GetCloseOnError is false, binds once;
					// otherwise the code scans for a free port.
					if (localPort != 0 || !GetCloseOnError())
					{
						try
						{
							socket.Bind(new IPEndPoint(options.Q, localPort));
						}
						catch (Exception ex)
						{
							lastError3 = new ConnectionException(ex, 5001, "Could not bind to LocalPort.");
						}
					}
					else
					{
						bool bound = false;
						// The scan starts at 512 plus the current milliseconds modulo 300, so 512
						// to 811, and tries upward until below 1000. Example: millis ending 1250
						// gives a start of 562.
						int port = 512 + (int)(UtilityHelpers.CurrentUnixMillis() % 300L);
						while (!bound && port < 1000)
						{
							try
							{
								socket.Bind(new IPEndPoint(options.Q, port));
								bound = true;
							}
							catch (SocketException)
							{
								protocol.CheckTimeout(0);
							}
							port++;
						}
						if (!bound)
						{
							lastError3 = new ConnectionException(5001, "All addresses are in use at this moment.");
						}
					}
					// Connect is skipped when binding failed; the recorded error is reported by
					// OnSocketCreated.
					if (lastError3 == null)
					{
						try
						{
							socket.Connect(new IPEndPoint(options.i, remotePort));
						}
						catch (Exception ex)
						{
							lastError3 = new ConnectionException(ex, SessionBase.CodeProtocol, "Connection failed: " + ex.Message);
						}
					}
				}
				// Called on success and failure alike; it checks Connected to tell the two apart.
				OnSocketCreated(socket);
			}
			catch
			{
				// Ignore: No behaviour.
			}
		}

		private void ApplySocketOptions()
		{
			// Options stored while disconnected are pushed to the new socket here; when one cannot
			// be set, the stored value is replaced with what the socket reports.
			socket.Blocking = isBlocking;
			try
			{
				socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, options.Y ? 1 : 0);
			}
			catch
			{
				try
				{
					options.Y = ((int)socket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay) == 1);
				}
				catch
				{
					// Ignore: No behaviour.
				}
			}
			try
			{
				SetKeepAlive2(debugEnabled);
			}
			catch
			{
				try
				{
					debugEnabled = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1;
				}
				catch
				{
					// Ignore: No behaviour.
				}
			}
			try
			{
				if (clientId > 2048) // don't set it smaller
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, clientId);
			}
			catch
			{
				try
				{
					clientId = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
				}
				catch
				{
					// Ignore: No behaviour.
				}
			}
			try
			{
				if (lastStatus > 2048) // don't set it smaller
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, lastStatus);
			}
			catch
			{
				try
				{
					lastStatus = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
				}
				catch
				{
					// Ignore: No behaviour.
				}
			}
			LingerOption linger = null;
			try
			{
				if (lingerEnabled)
				{
					if (lingerTime == 0)
					{
						linger = new LingerOption(false, 0);
					}
					else
					{
						linger = new LingerOption(true, lingerTime);
					}
				}
				else
				{
					linger = new LingerOption(true, 0);
				}
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, linger);
			}
			catch
			{
				// Ignore: No behaviour.
			}
		}

		/// <summary>
		/// Dispose of Socket.</summary>
		protected override void OnReset()
		{
			hasConnected = receiveEnabled = false;
			{
				if (socket != null)
				{
					// Receive is shut first, then this waits for an in-progress send on another
					// thread before shutting send; the sending thread itself skips the wait to
					// avoid waiting on itself.
					if (options.d && socket.Connected)
					{
						try
						{
							socket.Shutdown(SocketShutdown.Receive);
						}
						catch (Exception ex)
						{
							OnError(new ConnectionException(ex));
						}
						while (canSend && stage != 0 && stage != 2)
						{
							if ((Thread)workerThread == Thread.CurrentThread)
							{
								break;
							}
							protocol.WaitRemaining();
						}
						try
						{
							socket.Shutdown(SocketShutdown.Send);
						}
						catch (Exception ex)
						{
							OnError(new ConnectionException(ex));
						}
					}
					try
					{
						socket.Close();
					}
					catch (Exception ex)
					{
						OnError(new ConnectionException(ex));
					}
					socket = null;
				}
				markerStart = scanIndex = writeIndex = 0;
				stage = 0;
			}
		}

		/// <summary>
		/// Finished resolving host name for local socket bind.</summary>
		private void ResolveLocalHost(object token)
		{
			lock (SyncLock)
			{
				if (!ReferenceEquals(token, options.u))
				{
					return;
				}
				try
				{
					IPHostEntry entry = Dns.GetHostEntry(localHost);
					// The first address is the fallback; the first one matching the UseIPv6 family
					// wins.
					options.Q = entry.AddressList[0];
					for (int index = 0; index < entry.AddressList.Length; index++)
					{
						if (entry.AddressList[index].AddressFamily == (options.O ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							options.Q = entry.AddressList[index];
							break;
						}
					}
				}
				catch (Exception ex)
				{
					((SessionBase)protocol).lastError = new ConnectionException(ex);
				}
				options.u = null;
				// Wakes the thread waiting in SetLocalHost.
				NetworkHelper.ReleaseObject(SyncLock);
			}
		}

		/// <summary>
		/// Finished resolving host name for remote host.</summary>
		private void ResolveRemoteHost(object token)
		{
			lock (SyncLock)
			{
				if (!ReferenceEquals(token, remoteResolveToken))
				{
					return;
				}
				try
				{
					IPHostEntry entry = Dns.GetHostEntry(remoteHost);
					options.i = entry.AddressList[0];
					for (int index = 0; index < entry.AddressList.Length; index++)
					{
						if (entry.AddressList[index].AddressFamily == (options.O ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							options.i = entry.AddressList[index];
							break;
						}
					}
				}
				catch (Exception ex)
				{
					((SessionBase)protocol).lastError = new ConnectionException(ex);
				}
				NetworkHelper.ReleaseObject(SyncLock);
			}
		}

		/// <summary>
		/// Callback when an asynchronous receive finishes.</summary>
		private void OnSendCompleted(IAsyncResult result)
		{
			lock (SyncLock)
			{
				try
				{
					if (!EncodingHelper.IsNullOrEmpty(protocol.GetEncryptionType()))
					{
						Thread.CurrentThread.CurrentCulture = new CultureInfo(protocol.GetEncryptionType());
					}
					if (!EncodingHelper.IsNullOrEmpty(protocol.GetTimeoutValue()))
					{
						Thread.CurrentThread.CurrentUICulture = new CultureInfo(protocol.GetTimeoutValue());
					}
				}
				catch
				{
					// Ignore: No behaviour.
				}
				// A completion for a socket that has since been replaced is ignored.
				if (!ReferenceEquals(result.AsyncState, socket))
				{
					return;
				}
				int sent = 0;
				try
				{
					sent = socket.EndReceive(result);
				}
				catch (Exception ex)
				{
					Exception error = ex;
					if (IsActive())
					{
						if (error is SocketException)
						{
							switch (((SocketException)error).ErrorCode)
							{
								// Abort, network-reset and connection-reset codes are not recorded
								// as errors when no send is in progress, since they come from the
								// connection being closed.
								case 995:
								case 10052:
								case 10053:
								case 10054:
									if (!canSend)
									{
										error = null;
									}
									break;
							}
						}
					}
					if (error != null)
					{
						lastError3 = new ConnectionException(error);
					}
				}
				// Called even after a failure, with 0 sent bytes.
				base.ConfirmRead(sent);
			}
		}

		/// <summary>
		/// Called by the thread pool when a send would block. It polls the socket
		/// until it becomes writable again.</summary>
		private void PollSocketState(object value)
		{
			AsyncSendState state = (AsyncSendState)value;
			object target = state.Socket;
			lock (SyncLock)
			{
				// Polls in 1 ms steps and briefly releases the lock so the sender can run; stops
				// if the socket is replaced or closed.
				while (!operationAllowed)
				{
					if (socket == null || target != socket)
					{
						return;
					}
					try
					{
						operationAllowed = socket.Poll(1000, SelectMode.SelectWrite);
						NetworkHelper.ReleaseObjectTimed(SyncLock, 10);
						if (!state.blocking)
							protocol.WaitForMilliseconds(1);
					}
					catch (Exception)
					{
					}
				}
				if (target != socket)
				{
					return;
				}
				operationAllowed = true;
				// When the blocking caller has gone, the connection is closed.
				if (!state.blocking)
					OnClose();
				NetworkHelper.ReleaseObject(SyncLock);
			}
		}

		/// <summary>
		/// Called when the socket has been created and the connect attempt has finished.</summary>
		private void OnSocketCreated(object target)
		{
			try
			{
				lock (SyncLock)
				{
					options.d = false;
					if (socket != null && socket.Connected)
					{
						ApplySocketOptions();
						stage = 1;
						// Sending and blocked writes are enabled before queued data is processed.
						hasConnected = operationAllowed = true;
						Disconnect();
						// Disconnect may replace the socket; processing continues only for the
						// socket this call was made for.
						if (!ReferenceEquals(target, socket))
						{
							return;
						}
						this.ProcessAll();
					}
					else
					{
						// A failed connect resets state and reports the recorded error, then
						// clears it for the next attempt.
						base.ResetState();
						HandleError(lastError3);
						lastError3 = null;
					}
					NetworkHelper.ReleaseObject(SyncLock);
				}
			}
			catch
			{
				// Ignore: No behaviour.
			}
		}

		/// <summary>
		/// State passed to the poll callback when a send would block.
		/// </summary>
		private sealed class AsyncSendState
		{
			public object Socket = null;
			public bool blocking = false;

			public AsyncSendState(object socket, bool blocking)
			{
				Socket = socket;
				this.blocking = blocking;
			}
		}
	}
}
