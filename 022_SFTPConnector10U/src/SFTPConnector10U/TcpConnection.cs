/*
 * Manages one outgoing TCP connection for the channel layer: it holds the remote and local host
 * and port settings and socket options, opens the socket, streams received bytes into the base
 * class buffers, and sends data. Host names that are not literal IP addresses are resolved on
 * thread-pool callbacks while the setter spins on Transport2 until an address or a pending
 * exception appears. OnPrepare queues ConnectCallback, which binds, connects and hands off to
 * OnConnected; OnConnected applies the stored options and begins reading. Most members take
 * SyncRoot, and socket identity checks make callbacks for a replaced socket return without effect.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SFTPConnector10U
{
	internal class TcpConnection : SocketChannelBase, IStateAccessor
	{
		private IPAddress localAddress;
		private string remoteHost;
		private string localHost;
		private int sendBufferSize;
		private int lingerTimeout;
		/// <summary>
		/// Cached delegates, created once in the constructor, for remote name resolution and for
		/// the background connect.
		/// </summary>
		private WaitCallback resolveRemoteCallback;
		private WaitCallback connectCallback;
		/// <summary>
		/// Shares the resolved remote address, address-family preference, linger, no-delay and
		/// keep-alive settings, the connecting flag and two callbacks between the setters and the
		/// socket code.
		/// </summary>
		private ArchiveSettings.ConnectionInfo connectionInfo;

		internal TcpConnection(ChannelSession session, Socket socket, object owner) : base(session, socket, owner)
		{
			connectionInfo = new ArchiveSettings.ConnectionInfo();
			UserState = null;
			connectionInfo.Address = null;
			UserData = null;
			localAddress = null;
			remoteHost = "";
			ReadTimeout = 0;
			connectionInfo.UseIPv6 = false;
			localHost = "";
			WriteTimeout = 0;
			// On OS major versions below 6 both buffer sizes start at 65536; otherwise they start
			// at 0, and ApplySocketOptions then leaves the socket defaults alone because it only
			// applies sizes above 2048.
			RetryCount2 = (ProtocolConstants.GetOsMajorVersion() < 6) ? 65536 : 0;
			sendBufferSize = (ProtocolConstants.GetOsMajorVersion() < 6) ? 65536 : 0;
			connectionInfo.LingerOnClose = true;
			lingerTimeout = 0;
			connectionInfo.NoDelay = false;
			IsDisposing = false;
			Generation = 0;
			connectionInfo.KeepAliveInterval = 0;
			connectionInfo.Connecting = false;
			ReceiveCallback = null;
			resolveRemoteCallback = null;
			connectionInfo.ResolveLocalCallback = null;
			connectionInfo.WaitWritableCallback = null;
			connectCallback = null;

			// All callbacks are bound after the fields are cleared, so every later thread-pool
			// queue reuses these delegate instances.
			ReceiveCallback = new AsyncCallback(OnReceiveCompleted);
			connectionInfo.ResolveLocalCallback = new WaitCallback(ResolveLocalCallback);
			resolveRemoteCallback = new WaitCallback(ResolveRemoteCallback);
			connectionInfo.WaitWritableCallback = new WaitCallback(WaitWritable);
			connectCallback = new WaitCallback(ConnectCallback);
		}

		/// <summary>
		/// Returns the connected peer's address when a socket is connected, otherwise the
		/// configured host string.
		/// </summary>
		public string GetTitle()
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null && ConnectedSocket.RemoteEndPoint != null)
				{
					try {
						return ((IPEndPoint)ConnectedSocket.RemoteEndPoint).Address.ToString();
					} catch (Exception exc) {
						throw new SftpException2(exc);
					}
				}
				return this.remoteHost;
			}
		}

		public void SetTitle(string value)
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null)
				{
					throw new SftpException2(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
				}
				this.remoteHost = ((value != null) ? value : "");
				connectionInfo.Address = null;
				if (this.remoteHost.Length == 0)
				{
					return;
				}
				// A literal IP address is stored directly and needs no name lookup.
				if (IPAddress.TryParse(this.remoteHost, out connectionInfo.Address))
				{
					return;
				}
				connectionInfo.Address = null;
				// A fresh token marks this lookup; ResolveRemoteCallback compares its state
				// against UserState and ignores any older request.
				UserState = new object();
				try {
					Transport2.Reset();
					ThreadPool.QueueUserWorkItem(resolveRemoteCallback, UserState);
					// Spins until the callback stores an address or records a failure in
					// Transport2.PendingException.
					while (connectionInfo.Address == null && Transport2.PendingException == null)
					{
						Transport2.UpdateRemainingTimeout();
					}
				} finally {
					UserState = null;
				}
			}
		}

		public int GetLimit()
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null && ConnectedSocket.RemoteEndPoint != null)
				{
					try {
						return ((IPEndPoint)ConnectedSocket.RemoteEndPoint).Port;
					} catch (Exception exc) {
						throw new SftpException2(exc);
					}
				}
				// With no connected socket, ReadTimeout is the remote port that ConnectCallback
				// later passes to Connect.
				return ReadTimeout;
			}
		}

		public string GetLabel()
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null && ConnectedSocket.LocalEndPoint != null)
				{
					try {
						return ((IPEndPoint)ConnectedSocket.LocalEndPoint).Address.ToString();
					} catch (Exception exc) {
						throw new SftpException2(exc);
					}
				}
				if (this.localHost.Length > 0)
				{
					return this.localHost;
				}
				// With no LocalHost set, the machine's own host name is reported.
				return Dns.GetHostName();
			}
		}

		public void SetLabel(string value)
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null)
				{
					throw new SftpException2(1119, "Cannot change the LocalHost at this time. A connection is in progress.");
				}
				if (value == null)
				{
					value = "";
				}
				this.localHost = value;
				this.localAddress = null;
				if (this.localHost.Length == 0)
				{
					return;
				}
				// Unlike SetTitle, this path uses UserData as the token checked by
				// ResolveLocalCallback.
				if (IPAddress.TryParse(this.localHost, out localAddress))
				{
					return;
				}
				UserData = new object();
				try {
					Transport2.Reset();
					ThreadPool.QueueUserWorkItem(connectionInfo.ResolveLocalCallback, UserData);
					while (this.localAddress == null && Transport2.PendingException == null)
					{
						Transport2.UpdateRemainingTimeout();
					}
				} finally {
					UserData = null;
				}
			}
		}

		public int GetCount()
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null && ConnectedSocket.LocalEndPoint != null)
				{
					try {
						return ((IPEndPoint)ConnectedSocket.LocalEndPoint).Port;
					} catch (Exception exc) {
						throw new SftpException2(exc);
					}
				}
				// WriteTimeout is the local port that ConnectCallback binds to; 0 lets it choose
				// the port.
				return WriteTimeout;
			}
		}

		public void SetLimit(int value)
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket == null)
				{
					ReadTimeout = value;
				}
				else
				{
					throw new SftpException2(100, "Cannot change the RemotePort at this time. A connection is in progress.");
				}
			}
		}

		public void SetCount(int value)
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null)
				{
					throw new SftpException2(106, "Cannot change the LocalPort at this time. A connection is in progress.");
				}
				WriteTimeout = value;
			}
		}

		public void SetSystem(bool value)
		{
			connectionInfo.UseIPv6 = value;
		}

		public bool IsSystem()
		{
			return connectionInfo.UseIPv6;
		}

		public int ReadAvailable()
		{
			lock (SyncRoot)
			{
				return ReceiveBuffer.Length;
			}
		}

		public void SetRecvBufferSize(int value)
		{
			lock (SyncRoot)
			{
				// Rejected only once the socket is connected; an unconnected socket gets the
				// option now, and the receive buffer is reallocated to the new size.
				if (ConnectedSocket != null && ConnectedSocket.Connected)
				{
					throw new SftpException2(0, "Cannot change the RecvBufferSize at this time. A connection is in progress.");
				}
				if (ConnectedSocket != null)
				{
					ConnectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
				}
				RetryCount2 = value;
				ReceiveBuffer = new byte[value];
			}
		}

		public void SetStatus(int value)
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null && ConnectedSocket.Connected)
				{
					try {
						// Sizes of 2048 or below are stored but not pushed to a live socket;
						// failures to set the option are ignored and the stored value still
						// changes.
						if (value > 2048)
						{
							ConnectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
						}
					} catch {
					}
				}
				RetryCount2 = value;
			}
		}

		public int GetStatus()
		{
			lock (SyncRoot)
			{
				return RetryCount2;
			}
		}

		public void SetCode(int value)
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null && ConnectedSocket.Connected)
				{
					try {
						// Same rule as SetStatus: a live socket is changed only for sizes above
						// 2048, and the stored send size is updated regardless.
						if (value > 2048)
						{
							ConnectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
						}
					} catch {
					}
				}
				sendBufferSize = value;
			}
		}

		public int GetCode()
		{
			lock (SyncRoot)
			{
				return sendBufferSize;
			}
		}

		public void SetDirty(bool value)
		{
			lock (SyncRoot)
			{
				if (this.IsConnectedState2())
				{
					try {
						ConnectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, value ? 1 : 0);
					} catch (Exception exc) {
						string errorMessage = "Could not set OutOfBand: " + exc.Message;
						throw new SftpException2(202, errorMessage);
					}
				}
			}
		}

		public bool IsDirty()
		{
			lock (SyncRoot)
			{
				if (this.IsConnectedState2())
				{
					// Reads the live OutOfBandInline option; a nonzero value means enabled.
					return !((int)ConnectedSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) == 0);
				}
				return false;
			}
		}

		public void SetEncrypted(bool value)
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null && ConnectedSocket.Connected)
				{
					try {
						LingerOption lingerOption = null;
						// Linger mapping: true with lingerTimeout 0 disables lingering, true with
						// a timeout lingers that long, and false sets lingering on with a zero
						// timeout.
						if (value)
						{
							if (lingerTimeout == 0)
							{
								lingerOption = new LingerOption(false, 0);
							}
							else
							{
								lingerOption = new LingerOption(true, lingerTimeout);
							}
						}
						else
						{
							lingerOption = new LingerOption(true, 0);
						}
						ConnectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
					} catch {
					}
				}
				connectionInfo.LingerOnClose = value;
			}
		}

		public bool IsEncrypted()
		{
			lock (SyncRoot)
			{
				return connectionInfo.LingerOnClose;
			}
		}

		/// <summary>
		/// Stores the linger timeout and reapplies the current linger flag so a connected socket
		/// picks up the new value at once.
		/// </summary>
		public void SetOffset(int value)
		{
			this.lingerTimeout = value;
			SetEncrypted(connectionInfo.LingerOnClose);
		}

		public int GetOffset()
		{
			lock (SyncRoot)
			{
				return lingerTimeout;
			}
		}

		public void SetOpen(bool value)
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null && ConnectedSocket.Connected)
				{
					try {
						// When a keep-alive time or interval is set, the three values go through
						// IOControl KeepAliveValues; an unset time falls back to 7200000 and an
						// unset interval to 1000.
						if (value && (Generation > 0 || connectionInfo.KeepAliveInterval > 0))
						{
							byte[] inValue = new byte[12];
							// The 12-byte block holds three four-byte values at offsets 0, 4 and
							// 8: the on flag, the time and the interval.
							BlowfishDecryptor.ConvertToBytes((uint)(value ? 1 : 0), 433, 496).CopyTo(inValue, 0);
							BlowfishDecryptor.ConvertToBytes((uint)((Generation > 0) ? Generation : 7200000), 269, 332).CopyTo(inValue, 4);
							BlowfishDecryptor.ConvertToBytes((uint)((connectionInfo.KeepAliveInterval > 0) ? connectionInfo.KeepAliveInterval : 1000), 423, 486).CopyTo(inValue, 8);
							ConnectedSocket.IOControl(IOControlCode.KeepAliveValues, inValue, null);
						}
						else
						{
							// Without custom timing only the plain KeepAlive option is toggled;
							// errors are ignored and the flag below is stored anyway.
							ConnectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value ? 1 : 0);
						}
					} catch {
					}
				}
				IsDisposing = value;
			}
		}

		public bool IsOpen()
		{
			lock (SyncRoot)
			{
				return IsDisposing;
			}
		}

		public void SetMode(int value)
		{
			lock (SyncRoot)
			{
				Generation = value;
				// Setting a keep-alive time re-enables keep-alive when the time, the interval or
				// the existing flag is nonzero, so a positive value turns it on and 0 leaves the
				// previous state.
				SetOpen(value > 0 || connectionInfo.KeepAliveInterval > 0 || IsDisposing);
			}
		}

		public int GetMode()
		{
			lock (SyncRoot)
			{
				return Generation;
			}
		}

		public void SetFlags(int value)
		{
			lock (SyncRoot)
			{
				connectionInfo.KeepAliveInterval = value;
				// Mirrors SetMode for the interval value.
				SetOpen(Generation > 0 || value > 0 || IsDisposing);
			}
		}

		public int GetFlags()
		{
			lock (SyncRoot)
			{
				return connectionInfo.KeepAliveInterval;
			}
		}

		public void SetPending(bool value)
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null && ConnectedSocket.Connected)
				{
					try {
						ConnectedSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, value);
					} catch {
					}
				}
				connectionInfo.NoDelay = value;
			}
		}

		public bool IsPending()
		{
			lock (SyncRoot)
			{
				return connectionInfo.NoDelay;
			}
		}

		public void SetLocked(bool value)
		{
			lock (SyncRoot)
			{
				if (this.IsConnectedState2())
				{
					ConnectedSocket.Blocking = value;
				}
				// Blocking is kept so ApplySocketOptions can restore the mode on a new socket.
				Blocking = value;
			}
		}

		public bool IsLocked()
		{
			lock (SyncRoot)
			{
				if (ConnectedSocket != null)
				{
					return ConnectedSocket.Blocking;
				}
				return Blocking;
			}
		}

		public bool IsEnabled()
		{
			return GetLastError();
		}

		/// <summary>
		/// Starts the next receive, keeping at most one outstanding because DataReceived is cleared
		/// before BeginReceive and set again on completion.
		/// </summary>
		public override void CloseStream()
		{
			if (!DataReceived)
			{
				return;
			}
			// Nothing is started when the receive buffer has no free space; DataReceived stays set
			// so a later call retries.
			int count = this.GetFreeSpace();
			if (count <= 0)
			{
				return;
			}
			DataReceived = false;
			byte[] buffer = ReceiveBuffer;
			int offset = BufferEnd;
			// An initialized Handler gets the free region directly through AddData instead of a
			// socket read, and BufferEnd is advanced by the count it accepted.
			if (Handler != null)
			{
				if (Handler.IsInitialized())
				{
					int added = Handler.AddData(buffer, offset, count);
					Transport2.RecordSend(1, buffer, offset, added);
					BufferEnd = this.WrapIndex(BufferEnd, added);
					DataReceived = true;
					Reset();
					return;
				}
				// A Handler that is not yet initialized makes the read land in SecondaryBuffer
				// from offset 0, not in ReceiveBuffer.
				buffer = SecondaryBuffer;
				offset = 0;
				count = SecondaryBuffer.Length;
			}
			try {
				ConnectedSocket.BeginReceive(buffer, offset, count, SocketFlags.None, ReceiveCallback, ConnectedSocket);
			} catch (Exception exc) {
				// A failed BeginReceive is recorded, then either marked as a pending shutdown or
				// closed through ApplyFlags; errors from that cleanup are ignored.
				SetTarget(new SftpException2(exc));
				try {
					if (ShutdownRequested && IsEnabled())
					{
						ShutdownPending = true;
					}
					else
					{
						ApplyFlags(false, false);
					}
				} catch {
				}
			}
		}

		/// <summary>
		/// Sends urgent data with SocketFlags.OutOfBand; null or empty data, or a connection not in
		/// the connected state, does nothing.
		/// </summary>
		public void SetBuffer(byte[] data)
		{
			if (data != null && data.Length > 0 && this.IsConnectedState2())
			{
				try {
					ConnectedSocket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
				} catch (Exception exc) {
					string errorMessage = "Error sending TCP urgent data: " + exc.Message;
					throw new SftpException2(0, errorMessage);
				}
			}
		}

		/// <summary>
		/// Sends until length reaches 0 when blocking, or makes one Send attempt when not;
		/// PendingLength accumulates the bytes sent. Closing and WorkerThread mark the send in
		/// progress so OnRelease can wait for it.
		/// </summary>
		public override void OnSend(byte[] data, int offset, int length, int timeout, bool blocking)
		{
			PendingLength = 0;
			try {
				Closing = true;
				WorkerThread = Thread.CurrentThread;
				// The socket is captured so a reconnect during the send is caught by the identity
				// checks below.
				Socket socket = ConnectedSocket;
				while (length > 0)
				{
					lock (SyncRoot)
					{
						// A blocking caller polls for writability in 1000-microsecond steps,
						// stopping early on a pending error or a replaced socket.
						while (PendingError2 == null && blocking && ConnectedSocket != null && (object)socket == (object)ConnectedSocket && !ConnectedSocket.Poll(1000, SelectMode.SelectWrite))
						{
							Transport2.UpdateRemainingTimeout();
						}
						if (PendingError2 != null)
						{
							throw PendingError2;
						}
						GetEncodingFlag();
						if ((object)socket != (object)ConnectedSocket || ConnectedSocket == null)
						{
							throw new SftpException2(1117, "Action impossible while not connected.");
						}
					}
					try {
						int sent = ConnectedSocket.Send(data, offset, length, SocketFlags.None);
						Transport2.UpdateTimestamp(sent);
						if (timeout != 1)
						{
							byte[] buffer;
							// On a partial send only the sent bytes from offset are passed to
							// SetHeader; a send covering the whole array passes it unchanged.
							// Nothing is recorded when timeout is 1.
							if (sent < data.Length)
							{
								buffer = PemCodec.Slice(data, offset, sent);
							}
							else
							{
								buffer = data;
							}
							SetHeader(sent, buffer);
						}
						PendingLength += sent;
						offset += sent;
						length -= sent;
						lock (SyncRoot)
						{
							LastSampleTime = NetworkHelpers.GetUnixTimeMilliseconds();
							ByteCount += sent;
						}
						if (!blocking)
						{
							break;
						}
					} catch (Exception exc) {
						// Any error other than socket code 10035 closes the connection, records
						// the error, and rethrows it.
						if (!(exc is SocketException && ((SocketException)exc).ErrorCode == 10035))
						{
							SftpException2 error = new SftpException2(exc);
							lock (SyncRoot)
							{
								Closing = false;
								if (ConnectedSocket != null && ConnectedSocket.Connected)
								{
									OnRelease();
									SetSource(error);
								}
							}
							throw error;
						}
						lock (SyncRoot)
						{
							// For code 10035 a WaitWritable job is queued; a non-blocking caller
							// gets error 135 right away, while a blocking caller waits for that
							// job to set SkipBlockCheck.
							AsyncWriteState writeState = new AsyncWriteState(ConnectedSocket, blocking);
							ThreadPool.QueueUserWorkItem(connectionInfo.WaitWritableCallback, writeState);
							if (!blocking)
							{
								throw new SftpException2(135, "Operation would block.");
							}
							while (!SkipBlockCheck)
							{
								try {
									Transport2.UpdateRemainingTimeout();
								} catch (Exception) {
									// If the wait is aborted, the job is told the writer is gone
									// so it calls Commit itself once writable.
									writeState.IsBlocking = false;
									throw;
								}
							}
							SkipBlockCheck = false;
						}
					}
				}
				// Set after a complete send so the next would-block wait starts from a known
				// state.
				SkipBlockCheck = true;
			} finally {
				Closing = false;
				WorkerThread = null;
			}
		}

		/// <summary>
		/// Resets buffers and state, requires a resolved remote address, and starts the connect on
		/// the thread pool unless the socket is already connected.
		/// </summary>
		protected override void OnPrepare()
		{
			Transport2.PendingException = null;
			BufferStart = ScanPosition = BufferEnd = 0;
			ConnectionState = 0;
			if (connectionInfo.Address == null)
			{
				throw new SftpException2(102, "The RemoteHost address is invalid.");
			}
			if (localAddress == null)
			{
				// Without a LocalHost the socket binds to the wildcard address of the remote
				// address's family.
				localAddress = connectionInfo.Address.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
			}
			// A socket supplied in DataSocket is taken over exactly once; otherwise a new TCP
			// socket of the remote address's family is created.
			if (DataSocket != null)
			{
				ConnectedSocket = DataSocket;
				DataSocket = null;
			}
			else
			{
				ConnectedSocket = new Socket(connectionInfo.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			}
			if (!ConnectedSocket.Connected)
			{
				ThreadPool.QueueUserWorkItem(connectCallback, ConnectedSocket);
			}
			else
			{
				OnConnected(ConnectedSocket);
			}
		}

		private void ConnectCallback(object state)
		{
			lock (SyncRoot)
			{
				// A callback queued for a socket that has since been replaced returns without
				// touching the current one.
				if (state != (object)ConnectedSocket)
				{
					return;
				}
				connectionInfo.Connecting = true;
			}
			try {
				if (!ConnectedSocket.Connected)
				{
					if (WriteTimeout == 0 && IsHidden())
					{
						bool bound = false;
						// With no LocalPort and IsHidden() true, ports are tried upward from 512
						// plus the current milliseconds modulo 300, stopping before 1000; for
						// example a remainder of 250 starts at 762 and allows up to 238 attempts.
						int port = 512 + (int)(NetworkHelpers.GetUnixTimeMilliseconds() % 300L);
						while (!bound && port < 1000)
						{
							try {
								ConnectedSocket.Bind(new IPEndPoint(this.localAddress, port));
								bound = true;
							} catch (SocketException) {
								Transport2.UpdateTimestamp(0);
							}
							port++;
						}
						if (!bound)
						{
							PendingError2 = new SftpException2(5001, "All addresses are in use at this moment.");
						}
					}
					else
					{
						try {
							ConnectedSocket.Bind(new IPEndPoint(this.localAddress, WriteTimeout));
						} catch (Exception exc) {
							PendingError2 = new SftpException2(exc, 5001, "Could not bind to LocalPort.");
						}
					}
					// Bind and connect failures are stored in PendingError2 rather than thrown,
					// and OnConnected always runs so it can report them.
					if (PendingError2 == null)
					{
						try {
							ConnectedSocket.Connect(new IPEndPoint(connectionInfo.Address, ReadTimeout));
						} catch (Exception exc) {
							PendingError2 = new SftpException2(exc, 700, "Connection failed: " + exc.Message);
						}
					}
				}
				OnConnected(ConnectedSocket);
			} catch {
			}
		}

		/// <summary>
		/// Pushes the stored settings onto a newly connected socket; when setting an option fails,
		/// the socket's actual value is read back so the getters reflect the live socket.
		/// </summary>
		private void ApplySocketOptions()
		{
			ConnectedSocket.Blocking = Blocking;
			try {
				ConnectedSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, connectionInfo.NoDelay ? 1 : 0);
			} catch {
				try {
					connectionInfo.NoDelay = (int)ConnectedSocket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay) == 1;
				} catch {
				}
			}
			try {
				SetOpen(IsDisposing);
			} catch {
				try {
					IsDisposing = (int)ConnectedSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1;
				} catch {
				}
			}
			try {
				// Buffer sizes of 2048 or below, including the 0 default, leave the socket's own
				// sizes in place.
				if (RetryCount2 > 2048)
				{
					ConnectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, RetryCount2);
				}
			} catch {
				try {
					RetryCount2 = (int)ConnectedSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
				} catch {
				}
			}
			try {
				if (sendBufferSize > 2048)
				{
					ConnectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
				}
			} catch {
				try {
					sendBufferSize = (int)ConnectedSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
				} catch {
				}
			}
			LingerOption lingerOption = null;
			try {
				if (connectionInfo.LingerOnClose)
				{
					if (lingerTimeout == 0)
					{
						lingerOption = new LingerOption(false, 0);
					}
					else
					{
						lingerOption = new LingerOption(true, lingerTimeout);
					}
				}
				else
				{
					lingerOption = new LingerOption(true, 0);
				}
				ConnectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
			} catch {
			}
		}

		protected override void OnRelease()
		{
			// Reading stops first, so CloseStream starts no new receive during shutdown.
			DataReceived = ReadEnabled = false;
			if (ConnectedSocket != null)
			{
				// A socket that is still connecting and not yet connected skips the shutdown steps
				// and is only closed.
				if (!connectionInfo.Connecting || ConnectedSocket.Connected)
				{
					try {
						ConnectedSocket.Shutdown(SocketShutdown.Receive);
					} catch (Exception exc) {
						SetTarget(new SftpException2(exc));
					}
					// Waits for an in-progress send to finish, but not when OnSend itself called
					// this, since waiting on its own thread would never end.
					while (Closing && ConnectionState != 0 && ConnectionState != 2)
					{
						if ((object)WorkerThread == (object)Thread.CurrentThread)
						{
							break;
						}
						Transport2.UpdateRemainingTimeout();
					}
					try {
						ConnectedSocket.Shutdown(SocketShutdown.Send);
					} catch (Exception exc) {
						SetTarget(new SftpException2(exc));
					}
				}
				try {
					// Errors at every shutdown step are recorded through SetTarget instead of
					// thrown, so the socket is always released and the fields reset.
					ConnectedSocket.Close();
				} catch (Exception exc) {
					SetTarget(new SftpException2(exc));
				}
				ConnectedSocket = null;
			}
			BufferStart = ScanPosition = BufferEnd = 0;
			ConnectionState = 0;
		}

		private void ResolveLocalCallback(object state)
		{
			lock (SyncRoot)
			{
				if (state != UserData)
				{
					return;
				}
				try {
					IPHostEntry hostEntry = Dns.GetHostEntry(localHost);
					// The first address is the fallback; the loop then prefers the first entry of
					// the family chosen by UseIPv6, so a list of one IPv6 and one IPv4 address
					// yields the IPv4 one when UseIPv6 is false. An empty list throws and is
					// recorded as a pending exception.
					this.localAddress = hostEntry.AddressList[0];
					for (int i = 0; i < hostEntry.AddressList.Length; i++)
					{
						if (hostEntry.AddressList[i].AddressFamily == (connectionInfo.UseIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							this.localAddress = hostEntry.AddressList[i];
							break;
						}
					}
				} catch (Exception exc) {
					Transport2.PendingException = new SftpException2(exc);
				}
				// Clearing the token and pulsing wake the setter waiting on SyncRoot.
				UserData = null;
				Monitor.PulseAll(SyncRoot);
			}
		}

		private void ResolveRemoteCallback(object state)
		{
			lock (SyncRoot)
			{
				if (state != UserState)
				{
					return;
				}
				try {
					IPHostEntry hostEntry = Dns.GetHostEntry(remoteHost);
					// Same selection rule as ResolveLocalCallback, applied to the remote host; the
					// loop in SetTitle ends once this address is set.
					connectionInfo.Address = hostEntry.AddressList[0];
					for (int i = 0; i < hostEntry.AddressList.Length; i++)
					{
						if (hostEntry.AddressList[i].AddressFamily == (connectionInfo.UseIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							connectionInfo.Address = hostEntry.AddressList[i];
							break;
						}
					}
				} catch (Exception exc) {
					Transport2.PendingException = new SftpException2(exc);
				}
				Monitor.PulseAll(SyncRoot);
			}
		}

		private void OnReceiveCompleted(IAsyncResult result)
		{
			lock (SyncRoot)
			{
				try {
					// Applies the culture settings from Transport2 to the pool thread before
					// handling the result; failures are ignored.
					if (!PemCodec.IsNullOrEmpty(Transport2.GetThreadCulture()))
					{
						Thread.CurrentThread.CurrentCulture = new CultureInfo(Transport2.GetThreadCulture());
					}
					if (!PemCodec.IsNullOrEmpty(Transport2.GetLabel()))
					{
						Thread.CurrentThread.CurrentUICulture = new CultureInfo(Transport2.GetLabel());
					}
				} catch {
				}
				if (result.AsyncState != (object)ConnectedSocket)
				{
					return;
				}
				int received = 0;
				try {
					received = ConnectedSocket.EndReceive(result);
				} catch (Exception exc) {
					Exception error = exc;
					// When IsReadOnly() holds and no send is closing, the listed socket error
					// codes are dropped, so the read completes as zero bytes with no error.
					if (IsReadOnly())
					{
						if (error is SocketException)
						{
							switch (((SocketException)error).ErrorCode)
							{
								case 995:
								case 10052:
								case 10053:
								case 10054:
									if (!Closing)
									{
										error = null;
									}
									break;
							}
						}
					}
					if (error != null)
					{
						PendingError2 = new SftpException2(error);
					}
				}
				// Runs even after a failure, with received left at 0.
				this.ConfirmRead(received);
			}
		}

		/// <summary>
		/// Runs on the thread pool after a would-block send, polling every 1000 microseconds with
		/// 10-millisecond waits until the socket is writable or replaced.
		/// </summary>
		private void WaitWritable(object stateObject)
		{
			AsyncWriteState writeState = (AsyncWriteState)stateObject;
			object socket = writeState.Socket;
			lock (SyncRoot)
			{
				while (!SkipBlockCheck)
				{
					if (ConnectedSocket == null || socket != (object)ConnectedSocket)
					{
						return;
					}
					try {
						SkipBlockCheck = ConnectedSocket.Poll(1000, SelectMode.SelectWrite);
						Monitor.Wait(SyncRoot, 10);
						if (!writeState.IsBlocking)
						{
							Transport2.WaitForTimeout(1);
						}
					} catch (Exception) {
					}
				}
				if (socket != (object)ConnectedSocket)
				{
					return;
				}
				SkipBlockCheck = true;
				// When the writer is not blocking, or has abandoned its wait, Commit is called
				// from here; PulseAll wakes a blocking OnSend.
				if (!writeState.IsBlocking)
				{
					Commit();
				}
				Monitor.PulseAll(SyncRoot);
			}
		}

		private void OnConnected(object state)
		{
			try {
				lock (SyncRoot)
				{
					// Finishes any connect attempt: success applies options, sets state 1 and
					// starts reading; failure releases the handler and reports the stored error
					// once, then clears it.
					connectionInfo.Connecting = false;
					if (ConnectedSocket != null && ConnectedSocket.Connected)
					{
						ApplySocketOptions();
						ConnectionState = 1;
						DataReceived = SkipBlockCheck = true;
						this.CloseConnection();
						// CloseConnection has already run, but Reset is skipped when the connect
						// was for a socket that has been replaced.
						if (state != (object)ConnectedSocket)
						{
							return;
						}
						Reset();
					}
					else
					{
						this.ReleaseHandler();
						this.ReportFailure(PendingError2);
						PendingError2 = null;
					}
					Monitor.PulseAll(SyncRoot);
				}
			} catch {
			}
		}

		/// <summary>
		/// Carries the socket identity and the writer's blocking flag to WaitWritable; OnSend
		/// clears IsBlocking when it stops waiting.
		/// </summary>
		private sealed class AsyncWriteState
		{
			public object Socket = null;
			public bool IsBlocking = false;
			public AsyncWriteState(object socket, bool blocking)
			{
				Socket = socket;
				this.IsBlocking = blocking;
			}
		}
	}
}
