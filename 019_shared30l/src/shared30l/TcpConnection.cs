namespace shared30l
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

	/// <summary>
	/// Defines the interaction of a Tcp Connection.
	/// </summary>
	internal class TcpConnection : CryptoProviderBase, IDecoderPipe
	{
		#region Public Constants
		/// <summary>
		/// The remote port has been changed while there is an 
		/// active connection.
		/// </summary>
		public const int RemotePortLocked = 100;
		/// <summary>
		/// The remote host has been changed while there is an 
		/// active connection.
		/// </summary>
		public const int RemoteHostLocked = 101;
		/// <summary>
		/// The remote host address passed in to Connect() is invalid.
		/// </summary>
		public const int InvalidRemoteHost = 102;
		/// <summary>
		/// You have already created a connection and are trying to 
		/// open another one without having closed the original
		/// connection yet.
		/// </summary>
		public const int AlreadyConnectedError = 104;
		/// <summary>
		/// The local port has been changed while there is an 
		/// active connection.
		/// </summary>
		public const int LocalPortLocked = 106;
		/// <summary>
		/// The operation attempted would block.
		/// </summary>
		public const int OperationWouldBlock = 135;
		public const int ShutdownTimeoutError = 5001;
		public const int ResetError = 5002;
		internal const int PendingOperationLimit = 1000;
		/// <summary>
		/// A connection attempt is already in progress.
		/// </summary>
		public const int AlreadyConnectingError = 1105;
		/// <summary>
		/// The action cannot be performed while not connected.
		/// </summary>
		public const int NotConnectedError = 1117;
		/// <summary>
		/// The local host has been changed while there is an 
		/// active connection.
		/// </summary>
		public const int LocalHostLocked = 1119;
		/// <summary>
		/// The connection was dropped by the remote host while blocking.
		/// </summary>
		public const int RemoteDroppedError = 1120;
		#endregion
		#region Private Constants

		/// <summary>
		/// Direction identifier for sent data.
		/// </summary>
		private const int DirectionSent = 0;

		/// <summary>
		/// Direction identifier for received data.
		/// </summary>
		private const int DirectionReceived = 1;

		public const int MaxRetries = 15;

		private const int StateIdle = 0;
		private const int StateConnected = 1;
		private const int StateClosing = 2;

		private int connectMode;

		internal bool isListening;

		#endregion

		#region Protected members

		/// <summary>
		/// Used for socket interaction.
		/// </summary>
		protected internal Socket ActiveSocket = null;
		private Socket pendingSocket = null;

		private object remoteResolveToken	= null;
		private IPAddress remoteAddress = null;
		private string  remoteHost	= "";
		private int    remotePort	= 0;

		private object localResolveToken	= null;
		private IPAddress localAddress = null;
		private bool     useIPv6		= false;
		private string localHost	= "";
		private int    localPort		= 0;

		private bool noDelay		= false;
		private int    receiveBufferSize		= 65536;
		private int    sendBufferSize		= 65536;
		private bool     reuseAddress		= false;
		private bool flushOnWrite	= false;
		private byte[] terminator	= CryptoProviderBase.emptyBytes;
		private int    readChunkSize		= 2048;
		private int    frameLength		= 0;
		private int terminatorChar = -1;		// The character that terminated the last line read.
		private bool readEnabled = true;
		private bool lingerEnabled = true;
		private bool debugEnabled = false;
		private bool keepAlive = false;
		private bool blocking = true;
		private byte[] ringBuffer	= null;
		private int    readIndex		= 0;
		private int    parseIndex		= 0;
		private int    writeIndex = 0;
		private bool canSend = false;
		private bool sendInProgress = false;
		private int bytesSent = 0;
		internal bool hasPendingRead = false;
		private bool processingQueue = false;
		private bool connectInProgress = false;
		private int connectionState = 0;
		private bool keepConnection = true;
		internal bool useTempBuffer = false;
		private bool handlerReleased = false;

		private IChannel streamHandler = null;
		private byte[] tempBuffer = null;
		private bool flushRequested = false;
		private bool sending = false;

		private AsyncCallback receiveCallback			= null;
		private WaitCallback remoteResolveCallback	= null;
		private WaitCallback localResolveCallback	= null;
		private WaitCallback sendWaitCallback		= null;
		private WaitCallback connectCallback			= null;
		private ExpectSession session		= null;
		private ServiceException connectError		= null;

		#endregion

		#region Constructors / Destructors

		internal TcpConnection(ExpectSession owner, Socket socket, object sync) : base(sync)
		{
			session			= owner;
			pendingSocket = socket;

			// Ring buffer of 65537 bytes; one slot always stays unused so that readIndex ==
			// writeIndex means empty, which leaves 65536 usable bytes.
			ringBuffer			= new byte[0x10001];

			receiveCallback = new AsyncCallback(this.OnReceiveComplete);
			remoteResolveCallback = new WaitCallback(this.OnRemoteHostResolved);
			localResolveCallback = new WaitCallback(this.OnLocalHostResolved);
			sendWaitCallback	= new WaitCallback(this.WaitForWritable);
			connectCallback		= new WaitCallback(this.OnConnectWorker);
		}

		#endregion
		#region Method - Hooking

		/// <summary>
		/// Determines if this connection is currently not hooked up to 
		/// a socket.
		/// </summary>
		/// <value>True if there is no socket attached to this 
		/// connection instance.</value>
		internal bool HasNoActiveSocket()
		{
			return ActiveSocket == null;
		}
		
		/// <summary>
		/// Closes the current connection and stores an already
		/// existing socket to be used by the next connect.
		/// </summary>
		internal void ReplaceSocket(Socket newSock)
		{
            this.StartConnection(false, false);
            ActiveSocket = null;
            this.pendingSocket = newSock;
        }
		
		/// <summary>
		/// Hooks an already existing socket object to the internal 
		/// wrapper.
		/// </summary>
		internal void SetActiveSocket(Socket newSock)
		{
			ActiveSocket = newSock;
		}
		
		/// <summary>
		/// Returns the socket object of the internal wrapper.
		/// </summary>
		/// <returns>The socket object.</returns>
		internal Socket GetActiveSocket()
		{
			Socket tempSock = ActiveSocket;
			return tempSock;
		}

		/// <summary>
		/// Returns the attached stream handler.
		/// </summary>
		/// <returns>The stream handler.</returns>
		internal IChannel GetStreamHandler()
		{
			IChannel tempSock = streamHandler;
			return tempSock;
		}
		#endregion
		#region Property - Remote Host
		/// <summary>
		/// Gets the remote host name as a string.
		/// </summary>
		public string GetRemoteHost()
		{
			string returnVal;
			lock(syncObject)
			{
                if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null)
				{
					try
					{
						returnVal = 
							((IPEndPoint)ActiveSocket.RemoteEndPoint).Address.ToString();
					}
					catch(Exception exc)
					{
						throw new ServiceException(exc);
					}
				}
				else
				{
					returnVal = remoteHost;
				}
			}
			return returnVal;
		}
		/// <summary>
		/// Sets the remote host name as the string and
		/// resolves its address if it is not an IP address.
		/// </summary>
		internal void SetRemoteHost(string host)
		{
			lock(syncObject)
			{
                if (ActiveSocket != null)
				{
					throw new ServiceException(TcpConnection.RemoteHostLocked,
						"Cannot change the RemoteHost at this time. A connection is in progress.");
				}
				
				remoteHost = host != null ? host : "";

				remoteAddress = null;

				if(remoteHost.Length == 0) return;

				if(PatternMatcher.TryParseIpAddress(remoteHost, ref remoteAddress, 867, 813)) return;

				remoteResolveToken = new object();

				try
				{
					session.Finish();
					ThreadPool.QueueUserWorkItem(remoteResolveCallback, remoteResolveToken);
					// The lock is held while waiting; WaitRemaining is assumed to release it, or
					// OnRemoteHostResolved could never enter. Unlike the local variant, this loop
					// does not stop on session.lastError.
					while(remoteAddress == null)
						session.WaitRemaining();
				}
				finally
				{
					remoteResolveToken = null;
				}
			}
		}
		
		/// <summary>
		/// Performs the task of resolving the remote address.
		/// </summary>
		internal void OnRemoteHostResolved(object token)
		{
			lock(syncObject)
			{
				// Each SetRemoteHost call creates a new token, so a resolve finishing late for an
				// older host name is dropped.
				if(token != remoteResolveToken) return; // Do not clobber newer requests!
			
				try
				{
					IPHostEntry entry = EncryptedData.ResolveHost(remoteHost, 813, 824);
					// The first address is the fallback when no address of the preferred family
					// (IPv6 or IPv4 per useIPv6) is listed.
					remoteAddress = entry.AddressList[0];
			
					// Find the first address of the requested family.
					for(int i=0; i < entry.AddressList.Length; i++)
					{
						if(entry.AddressList[i].AddressFamily == (useIPv6 ?
							AddressFamily.InterNetworkV6 :
							AddressFamily.InterNetwork))
						{
							remoteAddress = entry.AddressList[i];
							break;
						}
					}
				}
				catch(Exception exc)
				{
					session.lastError = new ServiceException(exc);
				}
			
				NetworkHelper.DisposeObject(syncObject);
			}
		}
		
		#endregion
		#region Property - Remote Port

		/// <summary>
		/// Gets the remote port number for this connection.
		/// </summary>
		/// <value>The number of the remote port if connected,
		/// otherwise the configured remote port.</value>
		internal int GetRemotePort()
		{
			int returnVal;
			lock(syncObject)
			{
                if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null)
				{
					try
					{
						returnVal = 
							((IPEndPoint)ActiveSocket.RemoteEndPoint).Port;
					}
					catch(Exception exc)
					{
						throw new ServiceException(exc);
					}
				}
				else
				{
					returnVal = this.remotePort;
				}
			}
			return returnVal;
		}
		/// <summary>
		/// Sets the remote port number that this connection should
		/// connect to.
		/// </summary>
		/// <value>The port number as an integer.</value>
		internal void SetRemotePort(int port)
		{
			string msg;
			lock(syncObject)
			{
                if (ActiveSocket == null)
				{
					remotePort = port;
				}
				else
				{
					msg = "Cannot change the RemotePort at this time. A connection is in progress.";

					throw new ServiceException(TcpConnection.RemotePortLocked, msg);
				}
			}
		}
		#endregion
		#region Property - Local Host

		/// <summary>
		/// Gets the name of the local host as a string, the dotted
		/// decimal IP address when connected or bound to a port, or
		/// the local DNS hostname otherwise.
		/// </summary>
		internal string GetLocalHost()
		{
			string returnVal;
			lock(syncObject)
			{
				if(ActiveSocket != null && 
					ActiveSocket.LocalEndPoint != null)
				{
					try
					{
						returnVal = 
							((IPEndPoint)ActiveSocket.LocalEndPoint).Address.ToString();
					}
					catch(Exception exc)
					{
						throw new ServiceException(exc);
					}
				}
				else if (this.localHost.Length > 0)
				{
					returnVal = localHost;
				}
				else
				{
					returnVal = System.Net.Dns.GetHostName();
				}
			}
			return returnVal;
		}

		internal void SetUseIPv6(bool value)
		{
			useIPv6 = value;
		}

		internal bool GetUseIPv6()
		{
			bool returnVal = useIPv6;
			return returnVal;
		}

		internal bool GetKeepConnection()
		{
			bool returnVal = keepConnection;
			return returnVal;
		}

		internal void SetKeepConnection(bool value)
		{
			keepConnection = value;
		}

		internal bool GetReuseAddress()
		{
			bool returnVal = reuseAddress;
			return returnVal;
		}

		internal void SetReuseAddress(bool value)
		{
			reuseAddress = value;
		}

		/// <summary>
		/// Sets the name of the local host at connect-time.
		/// </summary>
		/// <value>The name of the local host as a string.</value>
		internal void SetLocalHost(string host)
		{
			string msg;
			lock(syncObject)
			{
                if (ActiveSocket != null)
				{
					msg = "Cannot change the LocalHost at this time. A connection is in progress.";

					throw new ServiceException(TcpConnection.LocalHostLocked, msg);
				}

				if(host == null) host = "";
				
				localHost = host;

				localAddress = null;

				if(localHost.Length == 0) return;

				if(PatternMatcher.TryParseIpAddress(localHost, ref localAddress, 470, 408)) return;
				
				localResolveToken = new object();

				try
				{
					session.Finish();
					ThreadPool.QueueUserWorkItem(localResolveCallback, localResolveToken);
					while(localAddress == null && session.lastError == null) session.WaitRemaining();
				}
				finally
				{
					localResolveToken = null;
				}
			}
		}
		
		/// <summary>
		/// Performs the task of resolving the local address.
		/// </summary>
		internal void OnLocalHostResolved(object token)
		{
			lock(syncObject)
			{
				if(token != localResolveToken) return; // Do not clobber newer requests!
			
				try
				{
					IPHostEntry entry = EncryptedData.ResolveHost(localHost, 343, 322);
					localAddress = entry.AddressList[0];
			
					// Find the first address of the requested family.
					for(int i=0; i < entry.AddressList.Length; i++)
					{
						if(entry.AddressList[i].AddressFamily == (useIPv6 ?
							AddressFamily.InterNetworkV6 :
							AddressFamily.InterNetwork))
						{
							localAddress = entry.AddressList[i];
							break;
						}
					}
				}
				catch(Exception exc)
				{
					session.lastError = new ServiceException(exc);
				}
			
				localResolveToken = null;
			
				NetworkHelper.DisposeObject(syncObject);
			}
		}
		#endregion
		#region Property - Local Port
		/// <summary>
		/// Gets the local port number for this connection since it was
		/// bound to a port.
		/// </summary>
		/// <value>The number of the port if the connection
		/// has been bound to a port, otherwise the configured local port.</value>
		internal int GetLocalPort()
		{
			int returnVal;
			lock(syncObject)
			{
				if(ActiveSocket != null && 
					ActiveSocket.LocalEndPoint != null)
				{
					try
					{
						returnVal = 
							((IPEndPoint)ActiveSocket.LocalEndPoint).Port;
					}
					catch(Exception exc)
					{
						throw new ServiceException(exc);
					}
				}
				else
				{
					returnVal = this.localPort;
				}
			}
			return returnVal;
		}

		internal bool GetNoDelay()
		{
			bool returnVal = noDelay;
			return returnVal;
		}

		internal void SetNoDelay(bool value)
		{
			noDelay = value;
		}

		/// <summary>
		/// Sets the local port number when binding to a port.
		/// </summary>
		/// <value>The local port number.</value>
		internal void SetLocalPort(int port)
		{
			string msg;
			lock(syncObject)
			{
                if (ActiveSocket != null)
				{
					msg = "Cannot change the LocalPort at this time. A connection is in progress.";

					throw new ServiceException(TcpConnection.LocalPortLocked, msg);
				}
				
				this.localPort = port;
			}
		}
		#endregion

		#region Property - Read Sizes

		/// <summary>
		/// Sets the maximum number of bytes delivered per read event.
		/// </summary>
		protected internal void SetReadChunkSize(int size)
		{
			lock(syncObject)
			{
				// The chunk size is capped at 65536, one below the ring length, because the ring
				// can never hold more than that and a larger chunk would never fill.
				if(size >= ringBuffer.Length) size = ringBuffer.Length - 1;
				this.readChunkSize = size;
				if(readEnabled) this.ProcessPendingData();
			}
		}

		/// <summary>
		/// Sets the fixed frame length of read events.
		/// </summary>
		protected internal void SetFrameLength(int length)
		{
			lock(syncObject)
			{
				this.frameLength = length;
				if(readEnabled) this.ProcessPendingData();
			}
		}

		protected internal int GetFrameLength()
		{
			int returnVal;
			lock(syncObject)
			{
				returnVal = this.frameLength;
			}
			return returnVal;
		}

		protected internal int GetReadChunkSize()
		{
			int returnVal;
			lock(syncObject)
			{
				returnVal = this.readChunkSize;
			}
			return returnVal;
		}
		#endregion

		#region Property - Receive Buffer Size
		/// <summary>
		/// Sets the size in bytes of the socket's receive buffer.
		/// </summary>
		/// <value>A number indicating the size in bytes of the
		/// receive buffer.</value>
		protected internal void SetReceiveBufferSize(int size)
		{
			lock(syncObject)
			{
				if(ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						// Sizes of 2048 or less are only stored, never applied. 65536 is applied
						// only when RuntimeInfo reports a major version below 6; otherwise the
						// system default is kept.
						if(size > 2048 &&
							(size != 65536 || RuntimeInfo.GetMajorVersion() < 6))
						{
							ActiveSocket.SetSocketOption(
								SocketOptionLevel.Socket,
								SocketOptionName.ReceiveBuffer,
								size);
						}
					}
					catch{}
				}
				receiveBufferSize = size;
			}
		}
		
		/// <summary>
		/// Gets the size in bytes of the socket's receive buffer.
		/// </summary>
		/// <value>A number indicating the size in bytes of the
		/// receive buffer.</value>
		protected internal int GetReceiveBufferSize()
		{
			int returnVal;
			lock(syncObject)
			{
				returnVal = receiveBufferSize;
			}
			return returnVal;
		}
		#endregion
		#region Property - Send Buffer Size
		
		/// <summary>
		/// Sets the size in bytes of the socket's send buffer.
		/// </summary>
		/// <value>A number indicating the size in bytes of the
		/// send buffer.</value>
		protected internal void SetSendBufferSize(int size)
		{
			lock(syncObject)
			{
				if(ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						if(size > 2048 &&
							(size != 65536 || RuntimeInfo.GetMajorVersion() < 6))
						{
							ActiveSocket.SetSocketOption(
								SocketOptionLevel.Socket,
								SocketOptionName.SendBuffer,
								size);
						}
					}
					catch{}
				}
				sendBufferSize = size;
			}
		}
		
		/// <summary>
		/// Gets the size in bytes of the socket's send buffer.
		/// </summary>
		/// <value>A number indicating the size in bytes of the
		/// send buffer.</value>
		protected internal int GetSendBufferSize()
		{
			int returnVal;
			lock(syncObject)
			{
				returnVal = sendBufferSize;
			}
			return returnVal;
		}
		#endregion

		#region Property - Line Mode
		/// <summary>
		/// Sets whether or not received data is delivered
		/// line by line.
		/// </summary>
		internal void SetFlushOnWrite(bool value)
		{
			lock(syncObject)
			{
				flushOnWrite = value;
				if(readEnabled) this.ProcessPendingData();
			}
		}
		
		/// <summary>
		/// Gets whether or not received data is delivered
		/// line by line.
		/// </summary>
		internal bool IsFlushOnWrite()
		{
			bool returnVal = flushOnWrite;
			return returnVal;
		}

		#endregion

		#region Property - Terminator

		/// <summary>
		/// Sets the terminator that defines when to fire a read
		/// result event.
		/// </summary>
		/// <value>An array of bytes that defines the terminator
		/// sequence.</value>
		protected internal void SetOutBuffer(byte[] value)
		{
			lock(syncObject)
			{
				terminator = value;
				if(readEnabled) this.ProcessPendingData();
			}
		}
		
		/// <summary>
		/// Gets the terminator that defines when to fire a read
		/// result event.
		/// </summary>
		/// <value>The terminator sequence.</value>
		protected internal byte[] GetOutBuffer()
		{
			byte[] returnVal;
			lock(syncObject)
			{
				returnVal = terminator;
			}
			return returnVal;
		}

		#endregion

		#region Method - Set Read State
		
		/// <summary>
		/// Sets the terminator, the read chunk size and whether
		/// reading is enabled in one call.
		/// </summary>
		internal void SetBufferState(byte[] value, int chunkSize, bool enabled)
		{
			// Unlike the single setters, this takes no lock and does not reprocess buffered data;
			// the new settings take effect on the next ProcessQueue.
			terminator = value;
			readChunkSize = chunkSize;
			readEnabled = enabled;
		}
		
		#endregion
		#region Method - TCP Settings
		/// <summary>
		/// Sets a flag indicating whether or not out-of-band data
		/// is received inline.
		/// </summary>
		/// <param name="value">True to receive out-of-band data inline.</param>
		public void SetOutOfBandInline(bool value)
		{
			lock(syncObject)
			{
                if (IsConnected())
				{
					try
					{
						ActiveSocket.SetSocketOption(
							SocketOptionLevel.Socket,
							SocketOptionName.OutOfBandInline,
							value ? 1 : 0);
					}
					catch(Exception exc)
					{
						throw new ServiceException(202, "Could not set OutOfBand: " + ResultCache.ExceptionMessage(exc, 138, 135));
					}
				}
			}
		}
		
		/// <summary>
		/// Determines whether or not out-of-band data is received inline.
		/// </summary>
		/// <returns>True if out-of-band data is received inline.</returns>
		public bool IsOutOfBandInline()
		{
			bool returnVal;
			lock(syncObject)
			{
				if(IsConnected())
				{
					returnVal = 
						(((int)ActiveSocket.GetSocketOption(
							SocketOptionLevel.Socket,
							SocketOptionName.OutOfBandInline)) != 0);
				}
				else returnVal = false;
			}
			return returnVal;
		}

		/// <summary>
		/// Sets a flag indicating whether or not the application
		/// should linger when closing (if there is pending data).
		/// </summary>
		/// <param name="value">True to linger, false otherwise.</param>
		internal void SetLinger(bool value)
		{
			lock(syncObject)
			{
                if (ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						// A linger time of 0 with linger enabled makes Close reset the connection
						// instead of running a graceful close.
						LingerOption lingOpts = 
							new LingerOption(
							value, 0);

						SocketHelper.ApplySocketOption(
							ActiveSocket,
							SocketOptionLevel.Socket,
							SocketOptionName.Linger,
							lingOpts, 1000, 1014);
					}
					catch{}
				}
				lingerEnabled = value;
			}
		}

		/// <summary>
		/// Gets a flag indicating whether or not the application
		/// should linger when closing (if there is pending data).
		/// </summary>
		/// <returns>True to linger, false otherwise.</returns>
		internal bool IsLingerEnabled()
		{
			LingerOption lingOpts;
			bool returnVal;
			lock(syncObject)
			{
                if (ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						lingOpts = 
							(LingerOption)
							ActiveSocket.GetSocketOption(
							SocketOptionLevel.Socket,
							SocketOptionName.Linger);

						lingerEnabled = lingOpts.Enabled;
					}
					catch{}
				}
				returnVal = lingerEnabled;
			}
			return returnVal;
		}

		/// <summary>
		/// Enables the socket to periodically send a keep-alive 
		/// transmission.
		/// </summary>
		/// <param name="value">True to send keep-alive transmissions.</param>
		internal void SetKeepAlive(bool value)
		{
			lock(syncObject)
			{
                if (ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						ActiveSocket.SetSocketOption(
							SocketOptionLevel.Socket,
							SocketOptionName.KeepAlive,
							value ? 1 : 0);
					}
					catch{}
				}
				keepAlive = value;
			}
		}

		/// <summary>
		/// Determines whether keep-alive transmissions are enabled.
		/// </summary>
		/// <returns>True if set, false otherwise.</returns>
		internal bool IsKeepAliveEnabled()
		{
			bool returnVal;
			lock(syncObject)
			{
				returnVal = keepAlive;
			}
			return returnVal;
		}

		/// <summary>
		/// Sets a flag indicating whether socket debugging is enabled.
		/// </summary>
		/// <param name="value">True to enable debugging.</param>
		internal void SetDebug(bool value)
		{
			lock(syncObject)
			{
                if (ActiveSocket != null && ActiveSocket.Connected)
				{
					try
					{
						ActiveSocket.SetSocketOption(
							SocketOptionLevel.Tcp,
							SocketOptionName.Debug,
							value);
					}
					catch{}
				}
				debugEnabled = value;
			}
		}

		/// <summary>
		/// Determines whether socket debugging is enabled.
		/// </summary>
		/// <returns>True if debugging is enabled.</returns>
		internal bool IsDebugEnabled()
		{
			bool returnVal;
			lock(syncObject)
			{
				returnVal = debugEnabled;
			}
			return returnVal;
		}
		#endregion

		#region Method - Connection State

		/// <summary>
		/// Gets a boolean value indicating whether or not
		/// received data is delivered to the application.
		/// </summary>
		/// <returns>True if reading is enabled.</returns>
		internal bool IsReadEnabled()
		{
			bool returnVal;
			lock(syncObject)
			{
				returnVal = readEnabled;
			}
			return returnVal;
		}

		/// <summary>
		/// Controls whether or not received data is delivered
		/// to the application.
		/// </summary>
		/// <param name="value">True to enable reading.</param>
		internal void SetReadEnabled(bool value)
		{
			lock(syncObject)
			{
				readEnabled = value;
				if(value) this.ProcessPendingData();
			}
		}

		/// <summary>
		/// Determines whether or not the connection is connected.
		/// </summary>
		/// <returns>True if the connection is connected.</returns>
		internal bool IsConnected()
		{
			bool returnVal;
			lock(syncObject)
			{
				returnVal = connectionState == StateConnected;
			}
			return returnVal;
		}

		internal bool IsDisconnected()
		{
			bool returnVal = !IsConnected();
			return returnVal;
		}

		/// <summary>
		/// Makes or closes a connection using the current 
		/// parameters.
		/// </summary>
		internal void BeginConnect(bool connect)
		{
			lock(syncObject)
			{
				if(connect && ActiveSocket != null)
				{
                    if (ActiveSocket.Connected)
					{
						throw new ServiceException(TcpConnection.AlreadyConnectedError, "Already connected. If you want to reconnect, close the current connection first.");
					}
					else
					{
						throw new ServiceException(TcpConnection.AlreadyConnectingError, "Already connecting. If you want to reconnect, close the current connection first.");
					}
				}
					
				// Blocks the caller until connected only when the session's Attempts value is
				// non-zero; otherwise the connect completes asynchronously through OnConnected or
				// OnConnectError.
				this.StartConnection(connect, session.Attempts != 0);
			}
		}
		/// <summary>
		/// Makes or closes a connection using the current 
		/// parameters.
		/// </summary>
		/// <param name="connect">True to connect, false to disconnect.</param>
		/// <param name="wait">True to block the calling thread
		/// until the connection is made.</param>
		internal void StartConnection(bool connect, bool wait)
		{
			if(connect)
			{
				this.connectMode = wait ? 0 : 1;
				this.canSend	= false;

				try
				{
					// Connect.
					this.CreateSocket();

					if(this.connectMode == 0)
					{
						// Block until connected.
						while(!IsConnected())
						{
							// Connection dropped.
							if(ActiveSocket == null)
							{
								throw new ServiceException(TcpConnection.RemoteDroppedError, "Connection dropped by remote host.");
							}
							session.WaitRemaining();
						}
					}
				}
				catch(ServiceException exc)
				{
					// A blocking connect that fails tears the socket down before rethrowing, so a
					// later BeginConnect is not rejected as already connecting.
					ReleaseConnection();
					throw exc;
				}
			}
			else
			{
                if (ActiveSocket != null)
				{
					ReleaseConnection();
					OnConnectFailed(connectError);
				}
			}
		}
		/// <summary>
		/// Creates the socket and queues the actual connect.
		/// </summary>
		internal void CreateSocket()
		{
			session.lastError = null;

			// Initialize the queue indexes and state.
			readIndex = parseIndex = writeIndex = 0;
			connectionState = StateIdle;
			
			if(this.remoteAddress == null)
			{
				throw new ServiceException(TcpConnection.InvalidRemoteHost, "The RemoteHost address is invalid.");
			}

			if(this.localAddress == null)
			{
				this.localAddress = useIPv6 ? IPAddress.IPv6Any : IPAddress.Any;
			}

			// A socket handed in through the constructor or ReplaceSocket is used once for the
			// next connect and then cleared.
			if (this.pendingSocket != null)
			{
				ActiveSocket = pendingSocket;
				pendingSocket = null;
			}
			else
			{
				ActiveSocket = new Socket(
					this.remoteAddress.AddressFamily, 
					SocketType.Stream, 
					ProtocolType.Tcp);

				if(this.localPort != 0 || this.localHost.Length > 0)
				{
					try
					{
						if(this.reuseAddress)
						{
							ActiveSocket.SetSocketOption(
								SocketOptionLevel.Socket,
								SocketOptionName.ReuseAddress,
								true);
						}
						ActiveSocket.Bind(new IPEndPoint(this.localAddress, this.localPort));
					}
					catch(Exception exc)
					{
						throw new ServiceException(exc);
					}
				}
			}

			// The socket itself is the work item state, which lets OnConnectWorker detect that a
			// disconnect or reconnect superseded it.
			ThreadPool.QueueUserWorkItem(connectCallback, ActiveSocket);
		}


		/// <summary>
		/// Switches the socket between a blocking and non-blocking
		/// connection.
		/// </summary>
		/// <param name="value">If true then the socket should be 
		/// blocking, otherwise the socket should not be blocking.</param>
		internal void SetBlocking(bool value)
		{
			lock(syncObject)
			{
                if (IsConnected())
				{
					ActiveSocket.Blocking = value;
				}
				blocking = value;
			}
		}


		/// <summary>
		/// Determines whether the socket is blocking.
		/// </summary>
		/// <returns>True if the socket is blocking.</returns>
		internal bool IsBlocking()
		{
			bool returnVal;
			lock(syncObject)
			{
                if (ActiveSocket != null)
				{
					returnVal = ActiveSocket.Blocking;
				}
				else returnVal = blocking;
			}
			return returnVal;
		}

		/// <summary>
		/// Performs the connect on a worker thread.
		/// </summary>
		/// <param name="state">The socket that was queued
		/// for connecting.</param>
		internal void OnConnectWorker(object state)
		{
			lock(syncObject)
			{
                // The connect runs outside the lock so that other calls are not blocked for the
                // whole TCP handshake. connectInProgress makes ShutdownSocket wait for it instead.
                if (state != (object)ActiveSocket)
				{
					// A disconnect or a new connect replaced this socket
					// while waiting.
					return;
				}
			
				connectInProgress = true;
			}
			try
			{
                if (!ActiveSocket.Connected)
				{
					// An error already recorded, for example one left by an earlier receive, skips
					// the connect attempt and goes straight to the failure path.
					if(connectError == null)
					{
						// Connect to the endpoint.
						try
						{
							ActiveSocket.Connect(
								new IPEndPoint(remoteAddress, this.remotePort));
						}
						catch(Exception exc)
						{
							connectError = new ServiceException(exc, 
								700, 
								"Connection failed: " + ResultCache.ExceptionMessage(exc, 215, 218));
						}
					}
				}
				this.CompleteConnect((object)ActiveSocket);
			}
			catch{}
		}

		private void CompleteConnect(object state)
		{
			// Don't surface exceptions since this can also occur
			// for valid reasons.
			try
			{
				lock(syncObject)
				{
					connectInProgress = false;
                    if (ActiveSocket != null && ActiveSocket.Connected)
					{
						// Apply the settings that are configured
						// before connecting.
						ApplySocketOptions();

						connectionState = StateConnected;
						canSend = hasPendingRead = true;
							
						this.OnConnected();

						// OnConnected can run user code that closes or replaces the socket; in
						// that case, pending data is not processed against the new state.
						if(state != (object)ActiveSocket) return; 

						this.ProcessPendingData();
					}
					else
					{
						// Notify the app that an error was
						// encountered while trying to connect.

						ReleaseConnection();

						OnConnectError(connectError);

                        connectError = null;
					}
					// Wakes threads waiting on the sync object, including a blocking
					// StartConnection loop.
					NetworkHelper.DisposeObject(syncObject);
				}
			}
			catch{}
		}
		#endregion
		#region Receive Buffer Methods
		
		/// <summary>
		/// Returns the index <paramref name="offset"/> positions after
		/// <paramref name="start"/> if at least <paramref name="needed"/>
		/// bytes follow it in the buffer, otherwise -1.
		/// </summary>
		private int NextIndexIfAvailable(int start, int offset, int needed)
		{
			// Two meanings share one return value: the advanced index is returned only if at least
			// 'needed' bytes remain between it and writeIndex. If needed is 0, any index is
			// returned, including writeIndex itself.
			int nLen = this.WrapIndex(start, offset);
			int returnVal = this.WrapIndex(writeIndex, -nLen) >= needed ? nLen : -1;
			return returnVal;
		}
		internal void ReadFromRing(byte[] target, int count)
		{
			// When the data does not wrap, count must not exceed writeIndex - readIndex; callers
			// size count from the distance between the indexes.
			if(writeIndex > readIndex)
			{
				Array.Copy(ringBuffer, readIndex, target, 0, count);
			}
			else if(readIndex + count <= ringBuffer.Length)
			{
				Array.Copy(ringBuffer, readIndex, target, 0, count);
			}
			else
			{
				Array.Copy(ringBuffer, readIndex, 
					target, 0, ringBuffer.Length - readIndex);
				// The wrapped read is copied in two parts: from readIndex to the end of the array,
				// then the remainder from the start of the array.
				int secondChunk = count - (ringBuffer.Length - readIndex);
				Array.Copy(ringBuffer, 0, target, ringBuffer.Length - readIndex, secondChunk);
			}
		}
		/// <summary>
		/// Returns the next position in our circular queue.
		/// </summary>
		internal int WrapIndex(int index, int offset)
		{
			// Handles a single wrap in either direction only; the offset must stay within one
			// buffer length. Example: with a length of 65537, WrapIndex(65530, 10) returns 3, and
			// WrapIndex(2, -5) returns 65534.
			int returnVal = index + offset;
			if(returnVal < 0)
			{
				returnVal += ringBuffer.Length;
			}
			else if(returnVal >= ringBuffer.Length)
			{
				returnVal -= ringBuffer.Length;
			}
			return returnVal;
		}

		/// <summary>
		/// Scans from parseIndex for the delimiter, but gives up early and returns a full chunk
		/// once nReadLen bytes are pending. 'found' is set only when the delimiter actually ended
		/// the data. Returns null when neither a delimiter nor a full chunk is available yet.
		/// </summary>
		private byte[] ReadUntilTerminator(byte[] delimiter, ref bool found)
		{
			int nParseStart = this.parseIndex;

			// Begin parsing thru the buffer 1 byte at a time.
			int nCharsChecked = 0;
			int nDataLen = delimiter.Length;
			byte[] returnBuf = null;
			// Max read length!
			int nReadLen = this.readChunkSize;
			if(this.frameLength > 0) 
				nReadLen = Math.Min(this.frameLength, nReadLen);
			// The first iteration checks at parseIndex itself (offset 0); later iterations step
			// one byte forward. Scanning stops when fewer than delimiter-length bytes remain.
			while((nParseStart = this.NextIndexIfAvailable(nParseStart, nCharsChecked, nDataLen))!=-1)
			{
				this.parseIndex = nParseStart;
				// The chunk limit is measured from readIndex, so a long frame without a delimiter
				// is delivered in nReadLen pieces, each reported with terminated = false.
				if(nReadLen > 0 && (this.WrapIndex(parseIndex, -readIndex) == nReadLen))
				{
					// Read a full chunk.
					returnBuf	= new byte[nReadLen];

					this.ReadFromRing(returnBuf, nReadLen);

					break;
				}
				else
				{
					int nBufIndex = this.parseIndex;
					int nTermIndex;	// Save terminator checking position.
					for(nTermIndex = 0; nTermIndex < nDataLen 
						&& ringBuffer[nBufIndex] == delimiter[nTermIndex]; 
						nTermIndex++)
					{
						// Increment 1 and move to next character.
						nBufIndex = this.WrapIndex(nBufIndex, 1);
					}
				
					if(nTermIndex == nDataLen)
					{
						// We found a match! Calculate the end of the packet.
						nDataLen = this.WrapIndex(nBufIndex, -readIndex) - nDataLen;
						returnBuf	= new byte[nDataLen];
						this.ReadFromRing(returnBuf, nDataLen);

						// Move ahead by delim size.
						this.parseIndex = nBufIndex;
							
						found = true;

						break;
					}
					else
					{
						// Store the data we were able to check.
						nCharsChecked = 1;
					}
				}
			}
			return returnBuf;
		}

		/// <summary>
		/// Returns the bytes before the first CR or LF, not including it. The terminator byte is
		/// kept in terminatorChar so that ProcessQueue can drop the second half of a CR LF pair.
		/// Returns null when no line end is buffered.
		/// </summary>
		private byte[] ReadLine()
		{
			int nParseStart = parseIndex;

			// Begin parsing thru the buffer 1 byte at a time.
			int nCharsChecked = 0;
			byte[] returnBuf = null;
			while ((nParseStart = this.NextIndexIfAvailable(nParseStart, nCharsChecked, 1))!=-1)
			{
				this.parseIndex = nParseStart;
				int nPossibleChar = ringBuffer[parseIndex];

				// A line ends at the first CR or LF.
				if(nPossibleChar == 10 || nPossibleChar == 13)
				{
					parseIndex = this.WrapIndex(parseIndex, 1);
					// parseIndex already points past the line-end byte, so subtracting 1 removes
					// it from the payload.
					int count = this.WrapIndex(parseIndex, -readIndex) - 1;
					returnBuf = new byte[count];
					this.ReadFromRing(returnBuf, count);
					terminatorChar = nPossibleChar;
					break;
				}
				else
				{
					nCharsChecked = 1;	// Store the data we were able to check.
				}
			}
			return returnBuf;
		}

		/// <summary>
		/// Delivers a full chunk when enough data is buffered. With no terminator set it delivers
		/// whatever is pending, even a partial amount. With a terminator set and less than a chunk
		/// pending, it returns null and waits for more data.
		/// </summary>
		internal byte[] ReadAvailable()
		{
			// Check to see if we can return a specified number
			// of data in a read.
			byte[] returnBuf;
			int nReadLen = this.readChunkSize;
			if(this.frameLength > 0) 
				nReadLen = Math.Min(this.frameLength, nReadLen);
			if(nReadLen > 0 && this.WrapIndex(writeIndex, -readIndex) >= nReadLen)
			{
				returnBuf	= new byte[nReadLen];

				this.ReadFromRing(returnBuf, nReadLen);

				parseIndex	= this.WrapIndex(readIndex, nReadLen);
			}
			else
			{
				if (this.terminator.Length == 0)
				{
					int len = this.WrapIndex(writeIndex, -readIndex);
					returnBuf = new byte[len];
					this.ReadFromRing(returnBuf, len);
					parseIndex = writeIndex;
				}
				else returnBuf = null;
			}
			return returnBuf;
		}

		/// <summary>
		/// Number of bytes that can be stored in the buffer.
		/// </summary>
		public int GetFreeBytesCount()
		{
			int bytes_available = this.GetFreeBytes();
			return bytes_available;
		}

		/// <summary>
		/// Stores data in the receive buffer.
		/// </summary>
		/// <param name="buffer">The data to store.</param>
		/// <param name="offset">The offset of the data in the buffer.</param>
		/// <param name="count">The number of bytes to store.</param>
		public int WriteBuffer(byte[] buffer, int offset, int count)
		{
			int lengthRead = Math.Min(count, GetFreeBytes());

			Array.Copy(buffer, offset, ringBuffer, writeIndex, lengthRead);
			
			session.RecordBytesRange(DirectionReceived, buffer, offset, lengthRead);

			writeIndex = this.WrapIndex(writeIndex, lengthRead);
			RequestSend();

			int returnVal = lengthRead;
			return returnVal;
		}

		/// <summary>
		/// Processes the buffered data.
		/// </summary>
		public void RequestSend()
		{
			this.ProcessQueue(false);
		}
		
		/// <summary>
		/// Processes the buffered data after a receive and
		/// restarts receiving.
		/// </summary>
		internal void ProcessPendingData()
		{
			this.ProcessQueue(true);
		}
		internal void ProcessQueue(bool fromReceive)
		{
			Socket current;
			byte[] returnBuf;
			bool found;
			
			// Only the receive path is skipped before a connection exists; RequestSend still
			// parses data written by WriteBuffer.
			if(fromReceive && connectionState == StateIdle) return;

			// Re-entrant calls, such as one from inside OnDataReceived, and calls from a thread
			// other than the session's master thread do not parse. They only signal the sync
			// object, so the active loop or the master thread picks up the work.
			if(this.processingQueue || (this.session.MasterThread != null && Thread.CurrentThread != this.session.MasterThread))
			{
				NetworkHelper.DisposeObject(syncObject);
			}
			else
			{
				processingQueue = true;

				try
				{
					current = this.ActiveSocket;
					// The loop ends if a handler closed or replaced the socket during a callback,
					// so stale data is never parsed against a new connection.
					while((object)current == (object)this.ActiveSocket)
					{
						if(this.terminatorChar != -1)
						{
							if(parseIndex == writeIndex)
							{
								break;
							}
							else if(this.terminatorChar + 
									ringBuffer[parseIndex] == 0x17)
							{
								// CR LF pair, skip the second character.
								readIndex = parseIndex = 
									this.NextIndexIfAvailable(parseIndex, 1, 0);
							}
							this.terminatorChar = -1;
						}

						if(!this.readEnabled)
						{
							break;
						}

						if(this.readIndex != this.writeIndex)
						{
							if(this.flushOnWrite)
							{
								returnBuf = this.ReadLine();
								if(returnBuf != null)
								{
									// readIndex advances only after the buffer has been copied
									// out, so the handler can never see data that was overwritten
									// by a receive.
									this.readIndex = this.parseIndex;
									this.session.CheckTimeout(returnBuf.Length);
									this.OnDataReceived(returnBuf, true);
									continue;
								}
							}
							if(this.terminator.Length != 0)
							{
								found = false;
								returnBuf = this.ReadUntilTerminator(this.terminator, ref found);
								if(returnBuf != null)
								{
									this.readIndex = this.parseIndex;
									this.session.CheckTimeout(returnBuf.Length);
									this.OnDataReceived(returnBuf, found);
									continue;
								}
							}
							returnBuf = this.ReadAvailable();
							if(returnBuf != null)
							{
								this.readIndex = this.parseIndex;
								this.session.CheckTimeout(returnBuf.Length);
								this.OnDataReceived(returnBuf, false);
								continue;
							}
						}
						if(fromReceive && this.connectionState == StateClosing)
						{
							// After the remote side closes, leftover bytes that can never complete
							// a frame are discarded so that the release below can run.
							this.readIndex = this.parseIndex = writeIndex;
						}
						break;
					}
				}
				finally
				{
					this.processingQueue = false;
				}

				// The remote host closed and all data has been delivered.
				if(fromReceive && this.connectionState == StateClosing && this.readIndex == this.writeIndex)
				{
					this.ReleaseConnection();
					this.OnConnectFailed(connectError);

					connectError = null;
				}

				// The next receive is posted only after parsing, so free space is measured after
				// the consumed bytes have been released.
				if(fromReceive && this.connectionState == StateConnected)
				{
					StartSend();
				}
			}
		}
		/// <summary>
		/// Gets the number of bytes that can be stored without
		/// wrapping the buffer.
		/// </summary>
		/// <returns>Number of free bytes.</returns>
		internal int GetFreeBytes()
		{
			// Returns only the contiguous free run up to the end of the array, so a single
			// Array.Copy or BeginReceive never has to wrap. Example: with writeIndex 65000 and
			// readIndex 100 it returns 537. When readIndex is 0 one byte is held back so the write
			// index never reaches the read index.
			int returnVal;
			if(writeIndex >= readIndex)
			{
				returnVal = ringBuffer.Length - writeIndex;

				if(readIndex == 0)
				{
					// Adjustment for the byte that separates a full buffer
					// from an empty buffer.
					returnVal -= 1;
				}
			}
			else
			{
				// The write index is behind the read index, so free space runs up to one byte
				// before readIndex. Example: with readIndex 10 and writeIndex 4 it returns 5.
				returnVal = ((readIndex - writeIndex) - 1);
			}
			return returnVal;
		}

		public void SetFlushRequested(bool value)
		{
			this.flushRequested = value;
		}

		public bool IsFlushRequested()
		{
			bool returnVal = this.flushRequested;
			return returnVal;
		}

		public void SetSending(bool value)
		{
			this.sending = value;
		}
		
		public bool IsSending()
		{
			bool returnVal = this.sending;
			return returnVal;
		}
		
		/// <summary>
		/// Attaches a stream handler to the connection.
		/// </summary>
		internal void AttachHandler(IChannel handler)
		{
			// Handlers read and write synchronously, so the socket is switched to blocking;
			// WaitForHandlerRelease restores the configured mode.
			ActiveSocket.Blocking = true;
			
			tempBuffer = new byte[20480];
			// If a receive is already outstanding into the ring, useTempBuffer stays false and the
			// next HandleReceived reads from tempBuffer. If none is outstanding, the flag records
			// that the posted receive used the ring.
			useTempBuffer = !hasPendingRead;
			handlerReleased = false;
			streamHandler = handler;
			streamHandler.Bind(this);
			
			if (hasPendingRead)
			{
                processingQueue = false;
                StartSend();
            }
		}

		/// <summary>
		/// Detaches the stream handler and waits until it is released.
		/// </summary>
		internal void WaitForHandlerRelease()
		{
			lock(syncObject)
			{
                if (streamHandler != null)
				{
                    // While a send is running, the handler is asked to release and clears itself
                    // via SetEnabled; otherwise it is detached at once.
                    if (sending)
					{
						streamHandler.Release();
					}
					else
					{
						streamHandler = null;
						handlerReleased = true;
						useTempBuffer = false;
					}
				}
				while(this.streamHandler != null)
				{
					session.WaitRemaining();
				}
			}
			ActiveSocket.Blocking = blocking;
		}

		/// <summary>
		/// Starts the next receive.
		/// </summary>
		internal void StartSend()
		{
			int nPendSize;
			byte[] returnArr;
			int nBuffIdx;

			// hasPendingRead acts as a single-receive guard: it is cleared before posting, and set
			// again in HandleReceived. This keeps at most one BeginReceive outstanding.
			if(!this.hasPendingRead) return;

			// Get the receive space.
			nPendSize = GetFreeBytes();

			// If the buffer is full no receive is posted; reading resumes when ProcessQueue frees
			// space and calls StartSend again.
			if(nPendSize > 0)
			{
				this.hasPendingRead = false;

				returnArr = ringBuffer;
				nBuffIdx = writeIndex;

				if(this.streamHandler != null)
				{
					if(streamHandler.IsReady())
					{
						int count = streamHandler.ReadBytes(returnArr, nBuffIdx, nPendSize);

						this.session.RecordBytesRange(DirectionReceived, returnArr, nBuffIdx, count);

						this.writeIndex = 
							this.WrapIndex(writeIndex, count);

                        hasPendingRead = true;
                        this.ProcessPendingData();
						return;
					}

					// While a handler is attached but not ready, raw socket bytes go to tempBuffer
					// rather than the ring, because they must pass through the handler first.
					returnArr = tempBuffer;
					nBuffIdx = 0;
					nPendSize = tempBuffer.Length;
				}

				try
				{
					ActiveSocket.BeginReceive(returnArr, nBuffIdx, nPendSize, SocketFlags.None, 
											 this.receiveCallback, 
											 ActiveSocket);
				}
				catch(Exception exc)
				{
					this.OnReceiveError(new ServiceException(exc));
					// Notify and shutdown the connection.
					try
					{
						this.StartConnection(false, false);
					}
					catch {}
				}
			}
		}


		/// <summary>
		/// Called by the framework when received data is available.
		/// </summary>
		/// <param name="result">The asynchronous operation results.</param>
		internal void OnReceiveComplete(IAsyncResult result)
		{
			int nRecv;
			lock(syncObject)
			{
                // The socket is passed as the async state, so a callback from a closed or replaced
                // socket is ignored.
                if (result.AsyncState != (object)ActiveSocket)
				{
					return; // Not our callback!
				}

				// Failsafe, remote host probably closed.
				nRecv = 0;

				try
				{
                    nRecv = ActiveSocket.EndReceive(result);
				}
				catch(Exception exc)
				{
                    // With keepConnection, a reset or abort while no send is running is treated as
                    // an ordinary close: nRecv stays 0 and the connection goes to Closing without
                    // an error.
                    if (keepConnection)
					{
						// Ignore the error if this was a disconnect.
						if(exc is SocketException)
						{
							switch(((SocketException)exc).ErrorCode)
							{
								case (int)SocketError.NetworkReset:
								case (int)SocketError.ConnectionAborted:
								case (int)SocketError.ConnectionReset:
                                    if (!sendInProgress)
									{
										exc = null;
									}
									break;
							}
						}
					}

                    if (exc != null)
					{
						this.connectError = new ServiceException(exc);
					}
				}

				this.HandleReceived(nRecv);
			}
		}
		/// <summary>
		/// Handles the bytes received from the remote host.
		/// </summary>
		/// <param name="count">The number of bytes received
		/// from the remote host.</param>
		private void HandleReceived(int count)
		{
			try
			{
                if (count > 0)
				{
                    if (streamHandler != null)
					{
                        if (useTempBuffer)
						{
							// The first receive after AttachHandler can land in the ring buffer,
							// because the receive was posted before the handler existed; this
							// branch forwards those bytes from the ring instead of tempBuffer.
							streamHandler.WriteBytes(ringBuffer, this.writeIndex, count);
							this.useTempBuffer = false;
						}
						else
						{
							streamHandler.WriteBytes(tempBuffer, 0, count);
						}
						// Handler bytes do not go into the ring here; the handler writes its
						// decoded output back through Read.
						count = 0;
					}

                    // The handler was released while a receive into tempBuffer was outstanding;
                    // those bytes are moved into the ring as plain data.
                    if (this.handlerReleased)
					{
                        if (tempBuffer != null)
						{
							Array.Copy(tempBuffer, 0, ringBuffer, writeIndex, count);
						}
						else count = 0;
						this.handlerReleased = false;
						this.streamHandler = null;
						this.tempBuffer = null;
					}

                    if (streamHandler == null)
					{
						this.session.RecordBytesRange(DirectionReceived, ringBuffer, writeIndex, count);
					}

					this.writeIndex = 
						this.WrapIndex(writeIndex, count);

					this.hasPendingRead = true;
				}
				else
				{
					// The remote host has closed the connection.
					connectionState = StateClosing;
				}

				this.ProcessPendingData();
			}
			catch{}
		}

		private void ReleaseConnection()
		{
			lock(syncObject)
			{
				if(streamHandler != null)
				{
					// The handler is told to release only while the connection is live; it is
					// skipped when idle or after the peer closed.
					if(!(connectionState == StateIdle || connectionState == StateClosing))
					{
						streamHandler.Release();
					}
					streamHandler = null;
					tempBuffer = null;
					handlerReleased = useTempBuffer = false;
				}
				this.ShutdownSocket();
			}
		}

		private void ShutdownSocket()
		{
			hasPendingRead = readEnabled = false;

            if (ActiveSocket != null)
			{
                while (connectInProgress) session.WaitRemaining();

				try
				{
					ActiveSocket.Shutdown(SocketShutdown.Receive);
				}
				catch(ObjectDisposedException)
				{
				}
				catch(Exception exc)
				{
					this.OnReceiveError(new ServiceException(exc));
				}
                while (sendInProgress) session.WaitRemaining();
                try 
				{
					ActiveSocket.Shutdown(SocketShutdown.Send);
				}
				catch(ObjectDisposedException)
				{
				}
				catch(Exception exc)
				{
					this.OnReceiveError(new ServiceException(exc));
				}

				try {
					ActiveSocket.Close();
				} 
				catch(ObjectDisposedException)
				{
				}
				catch(Exception exc)
				{
					this.OnReceiveError(new ServiceException(exc));
				}
				ActiveSocket = null;
			}
				
			// Resetting the indexes discards any undelivered received data.
			this.readIndex = 
				parseIndex = writeIndex = 0;
			connectionState = StateIdle;
		}
        #endregion

        /// <summary>
        /// Gets the number of bytes sent.
        /// </summary>
        internal int GetBytesSent()
		{
			int returnVal = bytesSent;
			return returnVal;
		}
		
		/// <summary>
		/// Sends urgent (out-of-band) data.
		/// </summary>
		internal void SendUrgent(byte[] data)
		{
			string errMsg;
			if(data != null && data.Length > 0 && this.IsConnected())
			{
				try
				{
					ActiveSocket.Send(
						data,		// Buffer to send
						0,		// Start within buffer
						data.Length,		// End of valid data
						SocketFlags.OutOfBand);
				}
				catch(Exception exc)
				{
					errMsg	= "Error sending TCP urgent data: ";
					errMsg += ResultCache.ExceptionMessage(exc, 200, 197);

					throw new ServiceException(0, errMsg);
				}
			}
			else return;
		}

		internal void SendAll(byte[] data)
		{
			this.SendRange(data, 0, data.Length);
		}
		internal void SendRange(byte[] data, int offset, int count)
		{
			lock(syncObject)
			{
				if(ActiveSocket == null)
				{
					throw new ServiceException(TcpConnection.NotConnectedError, "Action impossible while not connected.");
				}
			}
			this.SendOrQueue(data, offset, count, 1, blocking);
		}
		internal void SendWithCount(byte[] data, int offset, int count, int mode)
		{
			this.SendOrQueue(data, offset, count, mode, true);
		}
		internal void SendOrQueue(byte[] data, int offset, int count, int mode, bool wait)
		{
			lock(syncObject)
			{
                // canSend acts as a single-sender gate: it is claimed here and restored only when
                // SendInternal completes or WaitForWritable reports the socket writable. A second
                // concurrent send fails with OperationWouldBlock.
                if (!canSend)
				{
					throw new ServiceException(TcpConnection.OperationWouldBlock, "Operation would block.");
				}
				canSend = false;
			}

			session.RecordBytesRange(DirectionSent, data, offset, count);

            if (streamHandler != null)
			{
				streamHandler.Transform(data, offset, count, mode);
			}
			else
			{
				this.SendInternal(data, offset, count, mode, wait);
			}
		}

		/// <summary>
		/// Waits until the socket is writeable again.
		/// </summary>
		/// <param name="state">The send state to wait for.</param>
		private void WaitForWritable(object state)
		{
			TcpConnection.SendState tempInfo = (TcpConnection.SendState)state;
			object tempVal = tempInfo.Target;

			lock(syncObject)
			{
                while (!canSend)
				{
					// Polling stops once the socket is closed or replaced, so no stale OnReady
					// fires for a new connection.
					if(!(ActiveSocket != null && tempVal == (object)ActiveSocket))
					{
						return;
					}
					try
					{
						canSend = ActiveSocket.Poll(1000, SelectMode.SelectWrite);

						NetworkHelper.ProcessCount(syncObject, 10);
						if(!tempInfo.IsSynchronous) session.WaitFor(1);
					}
					catch{}
				}
                if (tempVal != (object)ActiveSocket)
				{
					// Socket was destroyed....
					return;
				}

				canSend = true;

				if(!tempInfo.IsSynchronous) this.OnReady();

				NetworkHelper.DisposeObject(syncObject);
            }
        }

		#region Method - Socket Options
		/// <summary>
		/// Applies the configured socket options to the connected
		/// socket, reading back the actual values where setting fails.
		/// </summary>
		internal void ApplySocketOptions()
		{
			ActiveSocket.Blocking = blocking;
			try
			{
				ActiveSocket.SetSocketOption(SocketOptionLevel.Tcp,
					SocketOptionName.Debug,
					debugEnabled ? 1 : 0);
			}
			catch
			{
				try
				{
					debugEnabled = 
						((int)ActiveSocket.GetSocketOption(
							SocketOptionLevel.Tcp,
							SocketOptionName.Debug)) == 1;
				}
				catch{}
			}
			try
			{
				ActiveSocket.SetSocketOption(SocketOptionLevel.Socket,
					SocketOptionName.KeepAlive,
					keepAlive ? 1 : 0);
			}
			catch
			{
				try
				{
					keepAlive = 
						((int)ActiveSocket.GetSocketOption(
							SocketOptionLevel.Socket,
							SocketOptionName.KeepAlive)) == 1;
				}
				catch{}
			}

			try
			{
				if(this.receiveBufferSize > 2048 &&
					(this.receiveBufferSize != 65536 || RuntimeInfo.GetMajorVersion() < 6))
				{
					ActiveSocket.SetSocketOption(
						SocketOptionLevel.Socket,
						SocketOptionName.ReceiveBuffer,
						this.receiveBufferSize);
				}
			}
			catch
			{
				try
				{
					this.receiveBufferSize = 
						((int)ActiveSocket.GetSocketOption(
							SocketOptionLevel.Socket,
							SocketOptionName.ReceiveBuffer));
				}
				catch{}
			}

			try
			{
				if(this.sendBufferSize > 2048 &&
					(this.sendBufferSize != 65536 || RuntimeInfo.GetMajorVersion() < 6))
				{
					ActiveSocket.SetSocketOption(
						SocketOptionLevel.Socket,
						SocketOptionName.SendBuffer,
						this.sendBufferSize);
				}
			}
			catch
			{
				try
				{
					this.sendBufferSize = 
						((int)ActiveSocket.GetSocketOption(
							SocketOptionLevel.Socket,
							SocketOptionName.SendBuffer));
				}
				catch{}
			}

			LingerOption lingOpts = null;
			try
			{
				lingOpts = new LingerOption(
					lingerEnabled, 0);

				SocketHelper.ApplySocketOption(
					ActiveSocket,
					SocketOptionLevel.Socket,
					SocketOptionName.Linger,
					lingOpts, 404, 394);
			}
			catch
			{
				try
				{
					lingOpts = 
						(LingerOption)
						ActiveSocket.GetSocketOption(
						SocketOptionLevel.Socket,
						SocketOptionName.Linger);
					
					lingerEnabled = lingOpts.Enabled;
				}
				catch{}
			}
		}
		#endregion

		#region Method - Connect Event Firers
		/// <summary>
		/// Fires the connect notifications and wakes threads
		/// that wait for the connection.
		/// </summary>
		internal void OnConnected()
		{
            if (connectMode == 0)
			{
				NetworkHelper.DisposeObject(syncObject);
			}

			session.CheckTimeout(0);

			// OnClosed(null) acts as the successful connect-complete notification; OnConnectError
			// sends the error through the same callback.
			this.OnClosed(null);
            if (ActiveSocket != null)
			{
				this.OnReady();
			}
		}

		/// <summary>
		/// Reports a failed connection attempt.
		/// </summary>
		internal void OnConnectError(ServiceException error)
		{
            if (connectMode == 0)
			{
                if (session.lastError == null)
				{
					session.lastError = error;
				}
			}

			this.OnClosed(error);
			NetworkHelper.DisposeObject(syncObject);
		}

        #endregion
		#region AsyncEventMethods
		/// <summary>
		/// Called when a connection attempt has completed.
		/// </summary>
		/// <param name="error">Exception encountered or null</param>
		public virtual void OnClosed(ServiceException error)
		{}
		
		/// <summary>
		/// Called when the connection has been closed.
		/// </summary>
		/// <param name="error">Exception encountered or null</param>
		public virtual void OnConnectFailed(ServiceException error)
		{}
		
		/// <summary>
		/// Called when data has been received.
		/// </summary>
		public virtual void OnDataReceived(byte[] data, bool terminated)
		{}

		/// <summary>
		/// Called when an error was encountered.
		/// </summary>
		/// <param name="error">Exception encountered</param>
		public virtual void OnReceiveError(ServiceException error)
		{}

		/// <summary>
		/// Called when the connection is ready to send.
		/// </summary>
		public virtual void OnReady()
		{}

		/// <summary>
		/// Called when data has been sent.
		/// </summary>
		public virtual void OnDataSent(int count, byte[] data)
		{
		}
		#endregion
		#region Method - Send
		/// <summary>
		/// Performs the actual Write operation.
		/// </summary>
		/// <param name="data">Data to Write.</param>
		/// <param name="offset">The offset of the data.</param>
		/// <param name="count">The number of bytes to write.</param>
		/// <param name="mode">The send mode.</param>
		/// <param name="wait">True to block until all data is sent.</param>
		public void SendInternal(byte[] data, int offset, int count, int mode, bool wait)
		{
			bytesSent = 0;

			try
			{
				sendInProgress = true;

				Socket current = ActiveSocket;

                while (count > 0)
				{
					int sendCount;
					byte[] sentBuffer;
					ServiceException errorReturn;
					TcpConnection.SendState sendState;

					lock(syncObject)
					{
						// Wait until the socket is writeable.
		                while(connectError == null && wait != false && 
                            ActiveSocket != null && (object)current == (object)ActiveSocket)
						{
							if(ActiveSocket.Poll(1000, SelectMode.SelectWrite))
							{
								break;
							}

							session.WaitRemaining();
						}

                        if (this.connectError != null)
						{
							throw this.connectError;
						}
                        if (!((object)current == (object)ActiveSocket && ActiveSocket != null))
						{
							throw new ServiceException(TcpConnection.NotConnectedError, "Action impossible while not connected.");
						}
					}

					try
					{
						sendCount = ActiveSocket.Send(data, offset, count, SocketFlags.None);
						this.session.CheckTimeout(sendCount);

						// Mode 1, used by SendRange, does not raise OnDataSent per write. The
						// other modes report each partial send with the exact bytes sent.
						if(mode != 1) 
						{
							if(sendCount < data.Length)
							{
								sentBuffer = ArraySlicer.m(data, offset, sendCount);
							}
							else
							{
								sentBuffer = data;
							}
							this.OnDataSent(sendCount, sentBuffer);
						}
						
						// Update with total bytes sent.
						bytesSent += sendCount;
						offset += sendCount;
						count -= sendCount;
						// In non-blocking mode only one Send is attempted; bytesSent tells the
						// caller how much was accepted.
						if(!wait) break;
					}
					catch(Exception exc)
					{
						if(!(exc is SocketException && ((SocketException)exc).SocketErrorCode == SocketError.WouldBlock))
						{
							errorReturn = new ServiceException(exc);

							lock(syncObject)
							{
								sendInProgress = false;
                                if (ActiveSocket != null && ActiveSocket.Connected)
								{
									// Close connection w/ error.
									this.ShutdownSocket();
									this.OnConnectFailed(errorReturn);
								}
							}
							throw errorReturn;
						}

						// Wait until the socket is writeable before continuing.
						lock(syncObject)
						{
							// On WouldBlock a pool thread polls for writability. A non-blocking
							// caller gets OperationWouldBlock immediately and receives OnReady
							// later, while a blocking caller waits here for canSend.
							sendState = new TcpConnection.SendState(ActiveSocket, wait);
							ThreadPool.QueueUserWorkItem(sendWaitCallback, sendState);
							if(!wait)
							{
								throw new ServiceException(TcpConnection.OperationWouldBlock, "Operation would block.");
							}
							while(canSend == false)
							{
								try
								{
									session.WaitRemaining();
								}
								catch(Exception exc2)
								{
									// If the wait is interrupted, the poller is switched to
									// asynchronous so that it still raises OnReady once the socket
									// becomes writable.
									sendState.IsSynchronous = false;
									throw exc2;
								}
							}
							canSend = false;
						}
					}
				}
				canSend = true;
			}
			finally
			{
				this.sendInProgress = false;
			}
		}
		#endregion

		/// <summary>
		/// Stores data passed on by the stream handler in the
		/// receive buffer.
		/// </summary>
		/// <param name="buffer">The data to store.</param>
		/// <param name="offset">The offset of the data in the buffer.</param>
		/// <param name="count">The number of bytes to store.</param>
		public int Read(byte[] buffer, int offset, int count)
		{
			// Entry point for data decoded by the handler; as with WriteBuffer, only the
			// contiguous free space is accepted, and the return value tells the handler how much
			// was taken.
			int lengthRead = Math.Min(count, GetFreeBytes());

			Array.Copy(buffer, offset, ringBuffer, writeIndex, lengthRead);
			session.RecordBytesRange(DirectionReceived, buffer, offset, lengthRead);

			writeIndex = this.WrapIndex(writeIndex, lengthRead);
			ProcessPendingData();

			int returnVal = lengthRead;
			return returnVal;
		}

		/// <summary>
		/// Sends data passed on by the stream handler.
		/// </summary>
		public void Read(byte[] data, int offset, int count, int mode, int total)
		{
			this.SendInternal(data, offset, count, mode, true);
			// bytesSent is overwritten with the handler's total, so OnDataSent through Write
			// reports the size before the transform, not the wire size.
			bytesSent = total;
		}

		/// <summary>
		/// Reports data sent by the stream handler.
		/// </summary>
		/// <param name="data">Bytes that were sent.</param>
		public void Write(byte[] data)
		{
			this.OnDataSent(bytesSent, data);
		}

		public void Attach(ServiceException error)
		{}

		public void Close()
		{}


        #region Method - Handler Release
        /// <summary>
		/// Releases the stream handler and, when requested,
		/// marks the connection as closing.
		/// </summary>
		public void SetEnabled(bool value)
		{
            lock(syncObject)
			{
                handlerReleased = true;
				this.useTempBuffer = false;
				this.streamHandler = null;
				NetworkHelper.DisposeObject(syncObject);
			}

            // A release after a requested flush is treated as a remote close, so ProcessQueue
            // delivers the remaining data and then tears the connection down.
            if (value && flushRequested)
            {
                connectionState = StateClosing;
            }
		}

		/// <summary>
		/// Waits for a signaling event.
		/// </summary>
		public void Reset()
		{
			session.WaitRemaining();
		}
		#endregion

        private sealed class SendState
        {
            public object Target = null;
            public bool IsSynchronous = false;

            public SendState(object target, bool synchronous)
            {
                this.Target = target;
                IsSynchronous = synchronous;
            }
        }
    }
}
