namespace SmtpOpsu
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;

	// The socket state under SmtpTcpConnection: the socket, the receive buffers and the connection
	// state, with the steps that hand received data, connects and disconnects to the session
	// (an ErrorHandler) that owns the connection. The subclass connects, sends and closes.
	internal abstract class TcpConnectionBase
	{
		protected internal Socket socket;
		protected internal Socket pendingSocket;
		protected internal ExpectSession session;
		protected internal object owner;
		protected internal IPAddress remoteAddress;
		protected internal SmtpException pendingException;
		// The TLS layer once started: received bytes are fed to it and read back as plain text.
		protected internal ISecureStream decoder;
		// Whether the receive under way reads into readBuffer (for the decoder) rather than receiveBuffer.
		protected internal bool rawReceive;
		protected internal byte[] receiveBuffer;
		protected internal byte[] readBuffer;
		protected internal int receiveStart;
		protected internal int receiveEnd;
		protected internal int receiveOffset;
		// 0 closed, 1 connected.
		protected internal int connectionState;
		protected internal bool receiveReady;
		protected internal bool readyToSend;
		protected internal bool isSending;
		protected internal bool sendPending;
		protected internal bool keepReceiving;
		protected internal bool receiveDeferred;
		protected internal bool debugMode;
		protected internal bool noDelay;
		protected internal bool reuseAddress;
		protected internal bool usePrivilegedPort;
		protected internal string localHost;
		protected internal int keepAliveTime;
		protected internal int bytesSent;
		protected internal long totalBytesSent;
		protected internal long lastActivity;
		protected internal Thread sendingThread;
		protected internal WaitCallback localResolveCallback;

		internal TcpConnectionBase(ExpectSession session, Socket socket, object owner)
		{
			this.session = session;
			this.owner = owner;
			this.pendingSocket = socket;
			this.receiveBuffer = new byte[65536];
			this.readBuffer = new byte[65536];
			this.localHost = "";
		}

		internal object SyncObject
		{
			get { return this.session.SyncObject; }
		}

		public abstract void FlushSendBuffer();

		public abstract void SendBytes(byte[] buffer, int offset, int count, int mode, bool blocking);

		protected abstract void ConnectSocket();

		protected abstract void CloseConnection();

		// Starts connecting; the session waits for OnConnectionOpened or OnConnectionFailed.
		public void Connect()
		{
			lock (this.SyncObject)
			{
				this.pendingException = null;
				this.ConnectSocket();
			}
		}

		public void Disconnect()
		{
			this.Close(true, true);
		}

		public void Send(byte[] data, int offset, int count)
		{
			this.SendBytes(data, offset, count, 0, true);
		}

		// Closes the socket; raiseEvent reports the disconnect to the session.
		public void Close(bool raiseEvent, bool graceful)
		{
			lock (this.SyncObject)
			{
				bool wasOpen = this.socket != null;
				if (wasOpen)
				{
					this.CloseConnection();
				}
				if (raiseEvent && wasOpen)
				{
					this.FireDisconnected(null);
				}
			}
		}

		internal bool IsSocketValid()
		{
			return this.socket != null;
		}

		internal bool IsSocketConnected()
		{
			return this.socket != null && this.connectionState == 1 && this.socket.Connected;
		}

		internal bool IsActive()
		{
			return this.connectionState == 1;
		}

		internal bool GetReuseAddress()
		{
			return this.reuseAddress;
		}

		internal bool GetUsePrivilegedPort()
		{
			return this.usePrivilegedPort;
		}

		internal int GetFreeSpace()
		{
			return this.receiveBuffer.Length - this.receiveOffset;
		}

		internal int AdvanceOffset(int offset, int count)
		{
			return offset + count;
		}

		internal void CheckReady()
		{
			if (this.socket == null || this.connectionState != 1)
			{
				throw new SmtpException(1117, "Action impossible while not connected.");
			}
		}

		internal void ResetConnection()
		{
			if (this.socket != null)
			{
				this.CloseConnection();
			}
			this.connectionState = 0;
		}

		internal void ReportError(SmtpException error)
		{
			ErrorHandler handler = this.session as ErrorHandler;
			if (handler != null)
			{
				handler.OnTrace("Error", error.GetErrorCode(), error.Message, "");
			}
		}

		internal virtual void OnDataSent(int count, byte[] data)
		{
			this.session.RecordExchange(0, data, 0, count);
		}

		// A non-blocking send found the socket buffer full; OnReadyToSend follows when it drains.
		internal virtual void OnWouldBlock()
		{
		}

		internal virtual void OnReadyToSend()
		{
			NetHelper.Release(this.SyncObject);
		}

		internal void RaiseConnected()
		{
			ErrorHandler handler = this.session as ErrorHandler;
			if (handler != null)
			{
				handler.OnConnectionOpened();
			}
		}

		internal void FireDisconnected(SmtpException error)
		{
			this.connectionState = 0;
			ErrorHandler handler = this.session as ErrorHandler;
			if (handler != null)
			{
				handler.OnConnectionClosed(error);
			}
		}

		internal void OnConnectFailed(SmtpException error)
		{
			ErrorHandler handler = this.session as ErrorHandler;
			if (handler != null)
			{
				handler.OnConnectionFailed(error != null ? error : new SmtpException(700, "Connection failed."));
			}
		}

		// A completed receive: 0 bytes is the end of the stream (or a failure kept in pendingException).
		internal void OnReceived(int received)
		{
			if (received <= 0)
			{
				SmtpException error = this.pendingException;
				this.pendingException = null;
				if (this.socket != null)
				{
					this.CloseConnection();
					this.FireDisconnected(error);
				}
				return;
			}
			this.lastActivity = SystemUtil.GetUnixTimeMillis();
			if (this.decoder != null)
			{
				try
				{
					// A receive started before TLS began read into receiveBuffer.
					if (this.rawReceive)
					{
						this.decoder.FeedEncrypted(this.readBuffer, 0, received);
					}
					else
					{
						this.decoder.FeedEncrypted(this.receiveBuffer, this.receiveOffset, received);
					}
				}
				catch (SmtpException ex)
				{
					this.CloseConnection();
					this.FireDisconnected(ex);
					return;
				}
			}
			else
			{
				this.session.RecordExchange(1, this.receiveBuffer, this.receiveOffset, received);
				this.receiveOffset = this.AdvanceOffset(this.receiveOffset, received);
			}
			this.receiveReady = true;
			this.ProcessReceived();
		}

		// Hands what the buffer holds to the session, then starts the next receive.
		internal void ProcessReceived()
		{
			if (this.receiveOffset > this.receiveStart)
			{
				byte[] data = CertificateCodec.SafeSlice(this.receiveBuffer, this.receiveStart, this.receiveOffset - this.receiveStart);
				this.receiveStart = this.receiveEnd = this.receiveOffset = 0;
				ErrorHandler handler = this.session as ErrorHandler;
				if (handler != null)
				{
					handler.OnDataIn(data);
				}
			}
			if (this.connectionState == 1 && this.socket != null)
			{
				this.FlushSendBuffer();
			}
			NetHelper.Release(this.SyncObject);
		}
	}

	internal interface ITcpConnection
	{
		bool IsConnected();

		void SetRemoteHost(string value);

		void SetRemotePort(int value);
	}
}
