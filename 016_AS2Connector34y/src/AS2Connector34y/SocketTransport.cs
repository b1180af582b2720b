/*
 * Wraps a TCP socket for a connector session, keeping host, port and socket options while
 * unconnected and applying them once a connection exists. Host names are resolved on thread-pool
 * work items matched by token objects, while the setter waits under SyncRoot. OnPrepareDisconnect
 * then creates or adopts a socket and queues ConnectWorker, which binds, connects and hands off to
 * OnConnectCompleted to apply the stored options and start receiving. Reads flow through OnResume
 * and OnReceiveCompleted; writes go through WriteRaw, which falls back to WaitForWritable when a
 * send would block. Most state is guarded by SyncRoot, and a replaced Socket makes stale callbacks
 * return early.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.VisualBasic;

namespace AS2Connector34y
{
	
	internal class SocketTransport : SocketConnectionBase, ISocketStream
	{
		/// <summary>
		/// A fresh object is made for each pending remote lookup. ResolveRemoteHost acts only when
		/// its work-item argument is this same reference, and SetRemoteHost clears it in a finally
		/// block so late items return without effect.
		/// </summary>
		private object remoteResolveToken;
		private System.Net.IPAddress remoteAddress;
		/// <summary>
		/// Matched by reference in ResolveLocalHost, in the same way as the remote token.
		/// </summary>
		private object localResolveToken;
		private System.Net.IPAddress localAddress;
		private int remotePort;
		private string localHost;
		private int localPort;
		/// <summary>
		/// Requested OS receive buffer size. Only values above 2048 are pushed to the socket, so 0
		/// leaves the OS default in place.
		/// </summary>
		private int recvBufferHint;
		private int sendBufferHint;
		private bool keepAlive;
		private int keepAliveTime;
		private int keepAliveInterval;
		/// <summary>
		/// Set when ConnectWorker claims the socket and cleared in OnConnectCompleted. While it is
		/// set and the socket is unconnected, OnDisconnected skips both shutdown calls.
		/// </summary>
		private bool connectStarted;
		private System.AsyncCallback receiveCallback;
		private System.Threading.WaitCallback connectWorker;
		/// <summary>
		/// Shared slots: Name holds the remote host, IsReady the IPv6 preference set through
		/// SetNoDelay, IsRunning and Index the linger flag and seconds, IsCanceled the TCP debug
		/// flag, and Callback the remote-resolve work item.
		/// </summary>
		private SafeContentsCodec.WorkerState state;
		internal ErrorNotifier Context;
		
		internal SocketTransport(ExpectSession o, System.Net.Sockets.Socket p, object z) : base(o, p, z)
		{
			state = new SafeContentsCodec.WorkerState();
			this.remoteResolveToken = null;
			remoteAddress = null;
			localResolveToken = null;
			localAddress = null;
			state.Name = "";
			remotePort = 0;
			state.IsReady = false;
			localHost = "";
			this.localPort = 0;
			// Hints start at 65536 when the OS major version is below 6 and at 0 otherwise.
			// ApplySocketOptions only sets sizes above 2048, so 0 keeps the OS default.
			this.recvBufferHint = (ParserBase.GetOsMajorVersion() >= 6)?0:65536;
			sendBufferHint = ((ParserBase.GetOsMajorVersion() < 6)?65536:0);
			state.IsRunning = true;
			state.Index = 0;
			state.IsCanceled = false;
			keepAlive = false;
			keepAliveTime = 0;
			keepAliveInterval = 0;
			connectStarted = false;
			this.receiveCallback = null;
			state.Callback = null;
			base.ReadCallback = null;
			base.WriteCallback = null;
			connectWorker = null;
			// Each delegate is created once, so every queued or async call reuses the same
			// instance. The base ReadCallback and WriteCallback slots carry local-host resolution
			// and the writability wait.
			this.receiveCallback = new System.AsyncCallback(this.OnReceiveCompleted);
			base.ReadCallback = new WaitCallback(this.ResolveLocalHost);
			state.Callback = new WaitCallback(this.ResolveRemoteHost);
			base.WriteCallback = new WaitCallback(this.WaitForWritable);
			connectWorker = new WaitCallback(this.ConnectWorker);
		}
		
		/// <summary>
		/// Once connected, this reports the peer's actual IP. Before that it returns the configured
		/// host text, which may be a name rather than an address.
		/// </summary>
		public string GetRemoteHost()
		{
			string host;
			lock (SyncRoot)
			{
				if (Socket != null && Socket.RemoteEndPoint != null)
				{
					try
					{
						host = ((IPEndPoint) Socket.RemoteEndPoint).Address.ToString();
					}
					catch (Exception ex)
					{
						throw new ConnectorException2(ex);
					}
				}
				else
				{
					host = state.Name;
				}
			}
			return host;
		}
		
		public void SetRemoteHost(string RemoteHost)
		{
			lock (SyncRoot)
			{
				if (Socket != null)
				{
					throw new ConnectorException2(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
				}
				state.Name = RemoteHost != null ? RemoteHost : "";
				remoteAddress = null;
				if (Strings.Len(state.Name) == 0)
				{
					return;
				}
				if (IPAddress.TryParse(state.Name, out remoteAddress))
				{
					return;
				}
				remoteAddress = null;
				this.remoteResolveToken = new object();
				try
				{
					Host3.ReleaseAll();
					ThreadPool.QueueUserWorkItem(state.Callback, this.remoteResolveToken);
					while (remoteAddress == null)
					{
						Host3.WaitRemaining();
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
			int port;
			lock (SyncRoot)
			{
				if (Socket != null && Socket.RemoteEndPoint != null)
				{
					try
					{
						port = ((IPEndPoint) Socket.RemoteEndPoint).Port;
					}
					catch (Exception ex)
					{
						throw new ConnectorException2(ex);
					}
				}
				else
				{
					port = remotePort;
				}
			}
			return port;
		}
		
		public string GetLocalHost()
		{
			string result;
			lock (SyncRoot)
			{
				if (Socket != null && Socket.LocalEndPoint != null)
				{
					try
					{
						result = ((IPEndPoint) Socket.LocalEndPoint).Address.ToString();
					}
					catch (Exception ex)
					{
						throw new ConnectorException2(ex);
					}
				}
				else if (Strings.Len(localHost) > 0)
				{
					result = localHost;
				}
				else
				{
					// With no socket and no configured host, this falls back to the machine's DNS
					// host name.
					result = System.Net.Dns.GetHostName();
				}
			}
			return result;
		}
		
		public void SetLocalHost(string LocalHost)
		{
			lock (SyncRoot)
			{
				if (Socket != null)
				{
					throw new ConnectorException2(1119, "Cannot change the LocalHost at this time. A connection is in progress.");
				}
				if (LocalHost == null)
				{
					LocalHost = "";
				}
				localHost = LocalHost;
				localAddress = null;
				if (Strings.Len(localHost) == 0)
				{
					return;
				}
				if (IPAddress.TryParse(localHost, out localAddress))
				{
					return;
				}
				localResolveToken = new object();
				try
				{
					Host3.ReleaseAll();
					ThreadPool.QueueUserWorkItem(base.ReadCallback, localResolveToken);
					// This wait also stops when the resolver records an error on Host3. In that
					// case localAddress stays null, and OnPrepareDisconnect falls back to a
					// wildcard address.
					while (localAddress == null && ((ComponentBase)Host3).Error == null)
					{
						Host3.WaitRemaining();
					}
				}
				finally
				{
					localResolveToken = null;
				}
			}
		}
		
		public int GetLocalPort()
		{
			int port;
			lock (SyncRoot)
			{
				if (Socket != null && Socket.LocalEndPoint != null)
				{
					try
					{
						port = ((IPEndPoint) Socket.LocalEndPoint).Port;
					}
					catch (Exception ex)
					{
						throw new ConnectorException2(ex);
					}
				}
				else
				{
					port = localPort;
				}
			}
			return port;
		}
		
		public void SetRemotePort(int RemotePort)
		{
			lock (SyncRoot)
			{
				if (Socket == null)
				{
					remotePort = RemotePort;
					return;
				}
				throw new ConnectorException2(100, "Cannot change the RemotePort at this time. A connection is in progress.");
			}
		}
		
		public void SetLocalPort(int LocalPort)
		{
			lock (SyncRoot)
			{
				if (Socket != null)
				{
					throw new ConnectorException2(106, "Cannot change the LocalPort at this time. A connection is in progress.");
				}
				localPort = LocalPort;
			}
		}

		/// <summary>
		/// Stored in state.IsReady, which both resolvers read to prefer IPv6 addresses over IPv4.
		/// No socket option is set here.
		/// </summary>
		public void SetNoDelay(bool value)
		{
			this.state.IsReady = value;
		}
		
		public bool GetNoDelay()
		{
			return this.state.IsReady;
		}
		
		/// <summary>
		/// Returns the current receive buffer length in bytes.
		/// </summary>
		public int GetDoubleByteFlag()
		{
			int length;
			lock (SyncRoot)
			{
				length = ReceiveBuffer.Length;
			}
			return length;
		}
		
		/// <summary>
		/// Refused once connected. On an unconnected socket it also sets the OS option. In every
		/// allowed case it replaces ReceiveBuffer with a new array of exactly this size, so earlier
		/// contents are not carried over.
		/// </summary>
		public void SetRecvBufferSize(int value)
		{
			lock (SyncRoot)
			{
				if (Socket != null && Socket.Connected)
				{
					throw new ConnectorException2(0, "Cannot change the RecvBufferSize at this time. A connection is in progress.");
				}
				if (Socket != null)
				{
					Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
				}
				recvBufferHint = value;
				ReceiveBuffer = new byte[value];
			}
		}
		
		/// <summary>
		/// Applied live only above 2048 bytes on a connected socket, with OS refusals ignored. The
		/// hint is stored either way and reapplied by ApplySocketOptions on the next connect.
		/// </summary>
		public void SetRecvBufferHint(int value)
		{
			lock (SyncRoot)
			{
				if (Socket != null && Socket.Connected)
				{
					try
					{
						if (value > 2048)
						{
							Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
						}
					}
					catch
					{
					}
				}
				recvBufferHint = value;
			}
		}
		
		public int GetRecvBufferHint()
		{
			int result;
			lock (SyncRoot)
			{
				result = recvBufferHint;
			}
			return result;
		}
		
		public void SetSendBufferHint(int value)
		{
			lock (SyncRoot)
			{
				if (Socket != null && Socket.Connected)
				{
					try
					{
						if (value > 2048)
						{
							Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
						}
					}
					catch
					{
					}
				}
				sendBufferHint = value;
			}
		}
		
		public int GetSendBufferHint()
		{
			int result;
			lock (SyncRoot)
			{
				result = sendBufferHint;
			}
			return result;
		}
		
		/// <summary>
		/// Does nothing unless IsReady3 holds. Nothing is stored, so the value is not kept for a
		/// later connection.
		/// </summary>
		public void SetOutOfBandInline(bool value)
		{
			lock (SyncRoot)
			{
				if (IsReady3())
				{
					try
					{
						Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, value?1:0);
					}
					catch (Exception ex)
					{
						string text = "Could not set OutOfBand: " + ex.Message;
						throw new ConnectorException2(202, text);
					}
				}
			}
		}
		
		public bool GetOutOfBandInline()
		{
			bool result;
			lock (SyncRoot)
			{
				if (IsReady3())
				{
					result = (int) Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;
				}
				else
				{
					result = false;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Mapping: disabled gives LingerOption(true, 0), enabled with time 0 gives
		/// LingerOption(false, 0), and enabled with time 5 gives LingerOption(true, 5). The flag is
		/// stored in state.IsRunning and reapplied on connect.
		/// </summary>
		public void SetLinger(bool value)
		{
			lock (SyncRoot)
			{
				if (Socket != null && Socket.Connected)
				{
					try
					{
						System.Net.Sockets.LingerOption lingerOption = null;
						if (value)
						{
							if (state.Index == 0)
							{
								lingerOption = new System.Net.Sockets.LingerOption(false, 0);
							}
							else
							{
								lingerOption = new System.Net.Sockets.LingerOption(true, state.Index);
							}
						}
						else
						{
							lingerOption = new System.Net.Sockets.LingerOption(true, 0);
						}
						Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
					}
					catch
					{
					}
				}
				state.IsRunning = value;
			}
		}
		
		public bool GetLingerEnabled()
		{
			bool enabled;
			lock (SyncRoot)
			{
				enabled = state.IsRunning;
			}
			return enabled;
		}
		
		/// <summary>
		/// Stores the time first, then reuses SetLinger with the current flag so a connected socket
		/// picks up the new value.
		/// </summary>
		public void SetLingerTime(int value)
		{
			state.Index = value;
			SetLinger(state.IsRunning);
		}
		
		public int GetLingerTime()
		{
			int time;
			lock (SyncRoot)
			{
				time = state.Index;
			}
			return time;
		}
		
		public void ApplyKeepAlive(bool value)
		{
			lock (SyncRoot)
			{
				if (Socket != null && Socket.Connected)
				{
					try
					{
						// With a custom time or interval, this builds the 12-byte tcp_keepalive
						// structure (on flag, idle time, interval, each 32 bits) and passes it
						// through IOControl. A non-positive field takes 7200000 or 1000; for
						// example, time 0 with interval 5000 yields 7200000 and 5000.
						if (value && (keepAliveTime > 0 || keepAliveInterval > 0))
						{
							byte[] array = new byte[12];
							System.Buffer.BlockCopy(BitConverter.GetBytes(value?1U:0U), 0, array, 0, 4);
							System.Buffer.BlockCopy(BitConverter.GetBytes((uint) ((keepAliveTime <= 0)?7200000:(keepAliveTime))), 0, array, 4, 4);
							System.Buffer.BlockCopy(BitConverter.GetBytes((uint) ((keepAliveInterval <= 0)?1000:keepAliveInterval)), 0, array, 8, 4);
							Socket.IOControl(System.Net.Sockets.IOControlCode.KeepAliveValues, array, null);
						}
						else
						{
							// Without custom timings, only the plain SO_KEEPALIVE flag is toggled.
							Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value?1:0);
						}
					}
					catch
					{
					}
				}
				keepAlive = value;
			}
		}
		
		public bool GetKeepAlive()
		{
			bool enabled;
			lock (SyncRoot)
			{
				enabled = keepAlive;
			}
			return enabled;
		}
		
		public void SetKeepAliveTime(int value)
		{
			lock (SyncRoot)
			{
				keepAliveTime = value;
				// A positive time turns keep-alive on implicitly. Setting 0 keeps it on only if
				// the interval or the stored flag still asks for it.
				ApplyKeepAlive(value > 0 || keepAliveInterval > 0 || keepAlive);
			}
		}
		
		public int GetKeepAliveTime()
		{
			int result;
			lock (SyncRoot)
			{
				result = keepAliveTime;
			}
			return result;
		}
		
		public void SetKeepAliveInterval(int value)
		{
			lock (SyncRoot)
			{
				keepAliveInterval = value;
				ApplyKeepAlive(keepAliveTime > 0 || value > 0 || keepAlive);
			}
		}
		
		public int GetKeepAliveInterval()
		{
			int result;
			lock (SyncRoot)
			{
				result = keepAliveInterval;
			}
			return result;
		}
		
		/// <summary>
		/// Stored in state.IsCanceled and reapplied by ApplySocketOptions at connect.
		/// </summary>
		public void SetDebug(bool value)
		{
			lock (SyncRoot)
			{
				if (Socket != null && Socket.Connected)
				{
					try
					{
						Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, value);
					}
					catch
					{
					}
				}
				state.IsCanceled = value;
			}
		}
		
		public bool GetDebug()
		{
			bool enabled;
			lock (SyncRoot)
			{
				enabled = state.IsCanceled;
			}
			return enabled;
		}
		
		/// <summary>
		/// This controls Socket.Blocking. BlockingMode is stored so sockets created later start
		/// with the same mode.
		/// </summary>
		public void SetDontRoute(bool value)
		{
			lock (SyncRoot)
			{
				if (IsReady3())
				{
					Socket.Blocking = value;
				}
				BlockingMode = value;
			}
		}
		
		public bool GetDontRoute()
		{
			bool blocking;
			lock (SyncRoot)
			{
				if (Socket != null)
				{
					blocking = Socket.Blocking;
				}
				else
				{
					blocking = BlockingMode;
				}
			}
			return blocking;
		}
		
		public bool IsWriteQueued()
		{
			return GetException();
		}

		/// <summary>
		/// Starts the next read only when DataReady is set and the buffer has free space. If
		/// Handler2.la() returns true, bytes come synchronously from Handler2.oo into ReceiveBuffer
		/// at ReceiveEnd and are processed at once. Otherwise, with Handler2 present, the socket
		/// reads into OverflowBuffer from offset 0; without it, directly into ReceiveBuffer.
		/// </summary>
		public override void OnResume()
		{
			if (!DataReady)
			{
				return;
			}
			int num = GetFreeSpace();
			if (num <= 0)
			{
				return;
			}
			// Cleared before the read is issued, so a repeated OnResume returns early until
			// DataReady is set again.
			DataReady = false;
			byte[] array = ReceiveBuffer;
			int num2 = ReceiveEnd;
			
			if (this.Handler2 != null)
			{
				if (this.Handler2.la())
				{
					int num3 = this.Handler2.oo(array, num2, num);
					Host3.RecordBytes(1, array, num2, num3);
					ReceiveEnd = WrapIndex(ReceiveEnd, num3);
					DataReady = true;
					ProcessReceive();
					return;
				}
				array = OverflowBuffer;
				num2 = 0;
				num = OverflowBuffer.Length;
			}
			try
			{
				// Socket is passed as the async state so OnReceiveCompleted can ignore completions
				// from a socket that has since been replaced.
				Socket.BeginReceive(array, num2, num, System.Net.Sockets.SocketFlags.None, this.receiveCallback, Socket);
			}
			catch (Exception ex)
			{
				OnCloseError(new ConnectorException2(ex));
				// After the error is reported, a pending close with IsWriteQueued true is deferred
				// through CloseRequested. Otherwise the connection is dropped, and any error from
				// Disconnect is swallowed.
				try
				{
					if (ClosePending && IsWriteQueued())
					{
						CloseRequested = true;
					}
					else
					{
						Disconnect(false, false);
					}
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Sends synchronously with the OutOfBand flag. A null or empty buffer, or a socket for
		/// which IsReady3 is false, is skipped silently.
		/// </summary>
		public void SendUrgentData(byte[] buffer)
		{
			if (buffer != null && buffer.Length > 0 && IsReady3())
			{
				try
				{
					Socket.Send(buffer, 0, buffer.Length, System.Net.Sockets.SocketFlags.OutOfBand);
				}
				catch (Exception ex)
				{
					string message = "Error sending TCP urgent data: " + ex.Message;
					throw new ConnectorException2(0, message);
				}
			}
		}

		/// <summary>
		/// Loops until count reaches zero, or stops after one send when block is false. Each pass
		/// waits under SyncRoot for the socket to become writable, polling 1 ms at a time.
		/// LastResult accumulates bytes sent; for example, sending 300 of 1000 bytes advances
		/// offset by 300 and leaves count at 700.
		/// </summary>
		public override void WriteRaw(byte[] buffer, int offset, int count, int mode, bool block)
		{
			LastResult = 0;
			try
			{
				Enabled = true;
				WorkerThread = NetworkHelper.GetCurrentThread();
				// Captured so that a reconnect during the write shows up as a socket mismatch and
				// is reported as error 1117.
				object socket = Socket;
				while (count > 0)
				{
					lock (SyncRoot)
					{
						while (PendingError2 == null && block && Socket != null && socket == (object) Socket)
						{
							if (Socket.Poll(1000, SelectMode.SelectWrite))
							{
								break;
							}
							Host3.WaitRemaining();
						}
						if (PendingError2 != null)
						{
							throw PendingError2;
						}
						WaitForIdle();
						if (socket != (object) Socket || Socket == null)
						{
							throw new ConnectorException2(1117, "Action impossible while not connected.");
						}
					}
					try
					{
						int num2 = Socket.Send(buffer, offset, count, System.Net.Sockets.SocketFlags.None);
						Host3.CheckTimeout(num2);
						// For any mode other than 1, the sent bytes go to ProcessData. It receives
						// the whole buffer when the send covered at least its length, otherwise a
						// slice of the sent count starting at offset.
						if (mode != 1)
						{
							byte[] data;
							if (num2 >= buffer.Length)
							{
								data = buffer;
							}
							else
							{
								data = CertificateCodec.SliceBytes(buffer, offset, num2);
							}
							ProcessData(num2, data);
						}
						LastResult += num2;
						offset += num2;
						count -= num2;
						lock (SyncRoot)
						{
							WindowStart = TimeUtilities.UnixTimeMilliseconds();
							BytesReceived += num2;
						}
						if (!block)
						{
							break;
						}
					}
					catch (Exception ex)
					{
						// Only WSAEWOULDBLOCK (10035) is retried. Any other failure marks a
						// still-connected socket disconnected, reports the error through OnFailure
						// and rethrows it.
						if (!(ex is System.Net.Sockets.SocketException && ((System.Net.Sockets.SocketException) ex).ErrorCode == 10035))
						{
							ConnectorException2 error = new ConnectorException2(ex);
							lock (SyncRoot)
							{
								Enabled = false;
								if (Socket != null && Socket.Connected)
								{
									OnDisconnected();
									OnFailure(error);
								}
							}
							throw error;
						}
						lock (SyncRoot)
						{
							// A pool thread runs WaitForWritable. A non-blocking caller gets error
							// 135 at once. A blocking caller waits until that thread sets
							// WouldBlock, then clears it for the next round.
							AsyncSendState sendState = new AsyncSendState(Socket, block);
							ThreadPool.QueueUserWorkItem(base.WriteCallback, sendState);
							if (!block)
							{
								throw new ConnectorException2(135, "Operation would block.");
							}
							while (!WouldBlock)
							{
								try
								{
									Host3.WaitRemaining();
								}
								catch (Exception waitError)
								{
									// Clearing Signaled tells WaitForWritable that this caller has
									// stopped waiting.
									sendState.Signaled = false;
									throw waitError;
								}
							}
							WouldBlock = false;
						}
					}
				}
				WouldBlock = true;
			}
			finally
			{
				Enabled = false;
				WorkerThread = null;
			}
		}
		
		/// <summary>
		/// Sets up a new connection: it clears the Host3 error and buffer indices, requires a
		/// resolved remote address, and defaults the local address. It then adopts NewSocket or
		/// creates a TCP socket of the remote address's family.
		/// </summary>
		protected override void OnPrepareDisconnect()
		{
			((ComponentBase)Host3).Error = null;
			ReceiveStart = (ReceivePosition = (ReceiveEnd = 0));
			ConnectionState = 0;
			if (remoteAddress == null)
			{
				throw new ConnectorException2(102, "The RemoteHost address is invalid.");
			}
			if (localAddress == null)
			{
				// With no local host resolved, binds to the wildcard of the remote address's
				// family: IPv6Any for IPv6, otherwise Any.
				localAddress = ((remoteAddress.AddressFamily == AddressFamily.InterNetworkV6)?System.Net.IPAddress.IPv6Any:System.Net.IPAddress.Any);
			}
			if (NewSocket != null)
			{
				Socket = NewSocket;
				NewSocket = null;
			}
			else
			{
				Socket = new System.Net.Sockets.Socket(remoteAddress.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
			}
			// An already-connected adopted socket is completed inline. Otherwise, binding and
			// connecting happen on a pool thread.
			if (!Socket.Connected)
			{
				ThreadPool.QueueUserWorkItem(connectWorker, Socket);
			}
			else
			{
				OnConnectCompleted(Socket);
			}
		}
		
		/// <summary>
		/// Exits if the socket was replaced while queued. Bind and connect failures are parked in
		/// PendingError2 rather than thrown, and OnConnectCompleted runs either way to report the
		/// result.
		/// </summary>
		private void ConnectWorker(object s)
		{
			lock (SyncRoot)
			{
				if (s != (object) Socket)
				{
					return;
				}
				connectStarted = true;
			}
			try
			{
				if (!Socket.Connected)
				{
					// With LocalPort 0 and IsDisconnecting true, this tries ports from 512 plus
					// the current milliseconds modulo 300, up to 999. For example, a remainder of
					// 120 tries ports 632 through 999, calling Host3.CheckTimeout(0) after each
					// failed bind.
					if (localPort == 0 && IsDisconnecting())
					{
						bool flag = false;
						int i = 512 + (int) (TimeUtilities.UnixTimeMilliseconds() % 300L);
						while (!flag && i < 1000)
						{
							try
							{
								Socket.Bind(new System.Net.IPEndPoint(localAddress, i));
								flag = true;
							}
							catch (System.Net.Sockets.SocketException)
							{
								Host3.CheckTimeout(0);
							}
							i++;
						}
						if (!flag)
						{
							PendingError2 = new ConnectorException2(5001, "All addresses are in use at this moment.");
						}
					}
					else
					{
						try
						{
							Socket.Bind(new System.Net.IPEndPoint(localAddress, localPort));
						}
						catch (Exception ex)
						{
							PendingError2 = new ConnectorException2(ex, 5001, "Could not bind to LocalPort.");
						}
					}
					if (PendingError2 == null)
					{
						try
						{
							Socket.Connect(new System.Net.IPEndPoint(remoteAddress, remotePort));
						}
						catch (Exception ex2)
						{
							string message = "Connection failed: " + ex2.Message;
							PendingError2 = new ConnectorException2(ex2, 700, message);
						}
					}
				}
				OnConnectCompleted(Socket);
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Pushes the stored settings onto a newly connected socket. When the OS refuses a setting,
		/// the field is refreshed from the socket's actual value so getters report what is in
		/// effect. Linger failures are ignored.
		/// </summary>
		private void ApplySocketOptions()
		{
			Socket.Blocking = BlockingMode;
			try
			{
				Socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, state.IsCanceled?1:0);
			}
			catch
			{
				try
				{
					bool flag = (int) Socket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug) == 1;
					state.IsCanceled = flag;
				}
				catch
				{
				}
			}
			try
			{
				ApplyKeepAlive(keepAlive);
			}
			catch
			{
				try
				{
					keepAlive = (int) Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1;
				}
				catch
				{
				}
			}
			try
			{
				if (recvBufferHint > 2048)
				{
					Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, recvBufferHint);
				}
			}
			catch
			{
				try
				{
					recvBufferHint = (int) Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
				}
				catch
				{
				}
			}
			try
			{
				if (sendBufferHint > 2048)
				{
					Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferHint);
				}
			}
			catch
			{
				try
				{
					sendBufferHint = (int) Socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
				}
				catch
				{
				}
			}
			System.Net.Sockets.LingerOption lingerOption = null;
			try
			{
				if (state.IsRunning)
				{
					if (state.Index == 0)
					{
						lingerOption = new System.Net.Sockets.LingerOption(false, 0);
					}
					else
					{
						lingerOption = new System.Net.Sockets.LingerOption(true, state.Index);
					}
				}
				else
				{
					lingerOption = new System.Net.Sockets.LingerOption(true, 0);
				}
				Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Shuts down receive first, then waits for a WriteRaw running on another thread to end
		/// unless ConnectionState is 0 or 2, then shuts down send and closes. The WorkerThread
		/// check stops the writer thread from waiting on itself.
		/// </summary>
		protected override void OnDisconnected()
		{
			DataReady = (ReceiveEnabled = false);
			if (Socket != null)
			{
				if (!connectStarted || Socket.Connected)
				{
					try
					{
						Socket.Shutdown(System.Net.Sockets.SocketShutdown.Receive);
					}
					catch (Exception ex)
					{
						OnCloseError(new ConnectorException2(ex));
					}
					while (Enabled && ConnectionState != 0 && ConnectionState != 2)
					{
						if (WorkerThread == NetworkHelper.GetCurrentThread())
						{
							break;
						}
						Host3.WaitRemaining();
					}
					try
					{
						Socket.Shutdown(System.Net.Sockets.SocketShutdown.Send);
					}
					catch (Exception ex2)
					{
						OnCloseError(new ConnectorException2(ex2));
					}
				}
				try
				{
					Socket.Close();
				}
				catch (Exception ex3)
				{
					OnCloseError(new ConnectorException2(ex3));
				}
				Socket = null;
			}
			ReceiveStart = (ReceivePosition = (ReceiveEnd = 0));
			ConnectionState = 0;
		}
		
		/// <summary>
		/// Runs on a pool thread and ignores items whose token no longer matches. It takes the
		/// first DNS address, then switches to the first one of the preferred family: IPv6 when
		/// state.IsReady is set, else IPv4. For example, for [v6, v4] without the preference, the
		/// v4 entry wins.
		/// </summary>
		private void ResolveLocalHost(object o)
		{
			lock (SyncRoot)
			{
				if (o != localResolveToken)
				{
					return;
				}
				try
				{
					System.Net.IPHostEntry entry = System.Net.Dns.GetHostEntry(localHost);
					localAddress = entry.AddressList[0];
					for (int i = 0; i < entry.AddressList.Length; i++)
					{
						if (entry.AddressList[i].AddressFamily == ((state.IsReady)?AddressFamily.InterNetworkV6:AddressFamily.InterNetwork))
						{
							localAddress = entry.AddressList[i];
							break;
						}
					}
				}
				catch (Exception ex)
				{
					((ComponentBase)Host3).Error = new ConnectorException2(ex);
				}
				localResolveToken = null;
				NetworkHelper.CloseObject(SyncRoot);
			}
		}
		
		/// <summary>
		/// Works like ResolveLocalHost, but for state.Name. A lookup failure leaves remoteAddress
		/// null and records the error on Host3.
		/// </summary>
		private void ResolveRemoteHost(object o)
		{
			lock (SyncRoot)
			{
				if (o != remoteResolveToken)
				{
					return;
				}
				try
				{
					System.Net.IPHostEntry entry = System.Net.Dns.GetHostEntry(state.Name);
					remoteAddress = entry.AddressList[0];
					for (int i = 0; i < entry.AddressList.Length; i++)
					{
						if (entry.AddressList[i].AddressFamily == ((state.IsReady)?AddressFamily.InterNetworkV6:AddressFamily.InterNetwork))
						{
							remoteAddress = entry.AddressList[i];
							break;
						}
					}
				}
				catch (Exception ex)
				{
					((ComponentBase)Host3).Error = new ConnectorException2(ex);
				}
				NetworkHelper.CloseObject(SyncRoot);
			}
		}
		
		/// <summary>
		/// Applies Host3's UI culture and culture to the callback thread before anything else.
		/// Invalid culture names are ignored.
		/// </summary>
		private void OnReceiveCompleted(System.IAsyncResult result)
		{
			lock (SyncRoot)
			{
				try
				{
					if (!CertificateCodec.IsNullOrEmpty(Host3.GetUICulture()))
					{
						Thread.CurrentThread.CurrentUICulture = new CultureInfo(Host3.GetUICulture());
					}
					if (!CertificateCodec.IsNullOrEmpty(Host3.GetCulture()))
					{
						Thread.CurrentThread.CurrentCulture = new CultureInfo(Host3.GetCulture());
					}
				}
				catch
				{
				}

				// Completions for a replaced socket are dropped.
				if (result.AsyncState != (object) Socket)
				{
					return;
				}
				int num = 0;
				try
				{
					num = Socket.EndReceive(result);
				}
				catch (Exception ex)
				{
					Exception error = ex;
					// Aborted or reset errors (995, 10052, 10053, 10054) are not recorded when
					// reading is enabled and no WriteRaw is active. In that case num stays 0 and
					// PendingError2 is not set.
					if (IsReadEnabled() && ex is SocketException)
					{
						int code = ((SocketException) ex).ErrorCode;
						if ((code == 995 || code == 10052 || code == 10053 || code == 10054) && !Enabled)
						{
							error = null;
						}
					}
					if (error != null)
					{
						PendingError2 = new ConnectorException2(error);
					}
				}
				Q(num);
			}
		}
		
		/// <summary>
		/// Polls under SyncRoot in 1 ms steps until the socket is writable, returning early if the
		/// socket was replaced. Signaled is false for non-blocking writes and after a blocked
		/// writer's wait threw; in that case this thread calls OnClosed itself.
		/// </summary>
		private void WaitForWritable(object o)
		{
			AsyncSendState sendState = (AsyncSendState) o;
			object socket = sendState.Socket;
			lock (SyncRoot)
			{
				while (!WouldBlock)
				{
					if (!(Socket != null && socket == (object) Socket))
					{
						return;
					}
					try
					{
						WouldBlock = Socket.Poll(1000, SelectMode.SelectWrite);
						NetworkHelper.ApplyOptions(SyncRoot, 10);
						if (!sendState.Signaled)
						{
							Host3.WaitWithTimeout(1);
						}
					}
					catch (Exception)
					{
					}
				}
				if (socket != (object) Socket)
				{
					return;
				}
				WouldBlock = true;
				if (!sendState.Signaled)
				{
					OnClosed();
				}
				NetworkHelper.CloseObject(SyncRoot);
			}
		}
		
		/// <summary>
		/// On success, applies stored options, sets ConnectionState to 1 and sets WouldBlock and
		/// DataReady, then starts receiving only if the completed socket is still current. On
		/// failure, ThrowPending and HandleError report PendingError2, which is then cleared for
		/// the next attempt. Exceptions are swallowed.
		/// </summary>
		private void OnConnectCompleted(object o)
		{
			try
			{
				lock (SyncRoot)
				{
					connectStarted = false;
					if (Socket != null && Socket.Connected)
					{
						ApplySocketOptions();
						ConnectionState = 1;
						WouldBlock = (DataReady = true);
						Shutdown();
						if (o != (object) Socket)
						{
							return;
						}
						ProcessReceive();
					}
					else
					{
						ThrowPending();
						base.HandleError(PendingError2);
						PendingError2 = null;
					}
					NetworkHelper.CloseObject(SyncRoot);
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Passed to WaitForWritable. Socket identifies the connection the write began on, and
		/// Signaled starts as the write's block flag.
		/// </summary>
		private sealed class AsyncSendState
		{
			public object Socket = null;
			public bool Signaled = false;
			
			public AsyncSendState(object socket, bool signaled)
			{
				Socket = socket;
				Signaled = signaled;
			}
		}
		
		/// <summary>
		/// LayoutKind.Auto lets the runtime order these fields freely, so the struct has no fixed
		/// memory layout.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct SocketParams
		{
			internal string Alias;
			internal string Value;
			internal string Path;
			internal bool IsCached;
			internal string Label;
			internal bool IsEnabled;
		}
	}
	
}
