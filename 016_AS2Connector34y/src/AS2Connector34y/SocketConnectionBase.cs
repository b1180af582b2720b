/*
 * Keeps one socket connection's received bytes in a circular buffer and splits them into lines,
 * delimiter-ended messages or fixed-size chunks, which it passes to the ProcessPayload override.
 * Receive paths such as HandleReceived and ReadBytes append at ReceiveEnd and then call
 * ProcessReceive. That runs DrainReceiveBuffer, which consumes from ReceiveStart while the Socket
 * field stays the same object. Outgoing data goes through QueueWrite, either to an attached
 * IStreamHandler or to the WriteRaw override. Subclasses must override the virtual members that
 * throw NotSupportedException, and they receive closing and failure through the empty hooks.
 */
using System;
using System.Threading;
using System.Net.Sockets;

namespace AS2Connector34y
{
	/// <summary>
	/// Base for connections whose transport is a Socket. The buffering, framing and close
	/// sequencing live here, and the concrete I/O comes from overrides.
	/// </summary>
	internal abstract class SocketConnectionBase : ComponentBase, IBufferStream
	{
		// Fields
		protected ExpectSession Host3;
		protected Socket Socket;
		protected Socket NewSocket;
		protected bool WouldBlock;
		protected bool BlockingMode;
		protected int LastResult;
		protected bool ReceiveEnabled;
		/// <summary>
		/// Circular buffer; ReceiveStart == ReceiveEnd means empty, so one slot always stays
		/// unused.
		/// </summary>
		protected byte[] ReceiveBuffer;
		/// <summary>
		/// First unconsumed byte; each payload handed to ProcessPayload advances it to
		/// ReceivePosition.
		/// </summary>
		protected int ReceiveStart;
		/// <summary>
		/// Scan cursor of ReadLine and ReadUntilMatch; it stays where a scan stopped, so the next
		/// scan resumes there instead of rescanning.
		/// </summary>
		protected int ReceivePosition;
		/// <summary>
		/// Index one past the last received byte; new data is written here.
		/// </summary>
		protected int ReceiveEnd;
		/// <summary>
		/// 1 is what IsReady3 treats as ready, 2 is set when a receive of zero bytes arrives on a
		/// non-zero state, and draining returns at once while it is 0.
		/// </summary>
		protected int ConnectionState;
		protected bool DataReady;
		protected bool Enabled;
		protected Thread WorkerThread;
		protected ConnectorException2 PendingError2;
		protected bool ClosePending;
		protected bool CloseRequested;
		protected bool KeepAlive;
		protected bool ReadEnabled;
		/// <summary>
		/// 0 when Disconnect was told to wait and 1 otherwise; Shutdown and HandleError act
		/// differently on 0.
		/// </summary>
		private int disconnectMode;
		private bool disconnecting;
		private bool flushPending;
		private int idleTimeout;
		protected long BytesReceived;
		/// <summary>
		/// Compared as a bytes-per-second ceiling by WaitForIdle; zero or below turns the check
		/// off.
		/// </summary>
		private long readDeadline;
		/// <summary>
		/// Start of the current 60-second window used by GetReceiveRate.
		/// </summary>
		protected long WindowStart;
		/// <summary>
		/// True when handler data should be read from ReceiveBuffer at ReceiveStart rather than
		/// from OverflowBuffer.
		/// </summary>
		protected bool HasPendingBuffer;
		protected bool UseDefaultBuffer;
		protected IStreamHandler Handler2;
		/// <summary>
		/// 20480-byte buffer allocated by AttachHandler; HandleReceived reads from it while a
		/// handler is attached or default buffering is on.
		/// </summary>
		protected byte[] OverflowBuffer;
		/// <summary>
		/// Holds several settings: IsSet is the option flag, Position the packet size, Index the
		/// last line terminator, Buffer the message delimiter, IsFinal the accept flag, IsValid the
		/// half-closed flag and IsPending the drain flag.
		/// </summary>
		private DsaPublicKeySpec.WorkState workState;

		// Delegates
		internal WaitCallback ReadCallback;
		internal WaitCallback WriteCallback;

		/// <summary>
		/// The socket is stored in NewSocket; Socket stays null here, so SendData refuses to send
		/// until Socket is assigned elsewhere.
		/// </summary>
		public SocketConnectionBase(ExpectSession session, Socket socket, object owner) : base(owner)
		{
			// Initialization
			workState = new DsaPublicKeySpec.WorkState();

			// Code
			this.Host3 = null;
			this.Socket = null;
			this.NewSocket = null;
			this.WouldBlock = false;
			this.BlockingMode = true;
			this.LastResult = 0;
			this.ReceiveEnabled = true;
			this.ReceiveBuffer = null;
			this.ReceiveStart = 0;
			this.ReceivePosition = 0;
			this.ReceiveEnd = 0;
			this.ConnectionState = 0;
			this.DataReady = false;
			this.Enabled = false;
			this.WorkerThread = null;
			this.PendingError2 = null;
			this.ClosePending = false;
			this.CloseRequested = false;
			this.KeepAlive = false;
			this.ReadEnabled = true;
			this.disconnecting = false;
			this.workState.IsSet = false;
			this.flushPending = false;
			// Default packet size of 2048 bytes caps fixed-size and delimiter reads.
			this.workState.Position = 2048;
			this.idleTimeout = 0;
			// -1 means no line terminator is waiting for its CR/LF pair check.
			this.workState.Index = -1;
			this.BytesReceived = 0;
			this.readDeadline = 0;
			base.Position = 0;
			this.WindowStart = 0;
			base.IsClosed = false;
			// An empty delimiter turns off delimiter mode, so ReadAvailable may return everything
			// buffered.
			this.workState.Buffer = ComponentBase.EmptyBytes;
			this.workState.IsFinal = false;
			this.workState.IsValid = false;
			this.HasPendingBuffer = false;
			this.UseDefaultBuffer = false;
			this.Handler2 = null;
			this.OverflowBuffer = null;
			this.Host3 = session;
			this.NewSocket = socket;
			// 65537 bytes gives 65536 usable bytes, since one slot is kept free; SetPacketSize
			// clamps to that same 65536.
			this.ReceiveBuffer = new byte[65537];
		} //SocketConnectionBase

		// Methods
		public void ReplaceSocket(object socket)
		{
			// With initiate false, this reports a failure through OnFailure if a socket is still
			// set, before the socket fields are swapped.
			Disconnect(false, false);
			this.Socket = null;
			this.NewSocket = (Socket)socket;
		} //ReplaceSocket

		public object GetSocket()
		{
			return this.Socket;
		} //GetSocket

		/// <summary>
		/// Turning receiving back on drains data that piled up while it was off.
		/// </summary>
		public void SetReceiveEnabled(bool value)
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 488, 432);

			try
			{
				this.ReceiveEnabled = value;

				if (value)
				{
					this.ProcessReceive();
				}
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u008B', 240);
			}
		} //SetReceiveEnabled

		public bool IsDisconnecting()
		{
			return this.disconnecting;
		} //IsDisconnecting

		public void SetDisconnecting(bool value)
		{
			this.disconnecting = value;
		} //SetDisconnecting

		public bool GetOptionFlag()
		{
			return this.workState.IsSet;
		} //GetOptionFlag

		public void SetOptionFlag(bool value)
		{
			this.workState.IsSet = value;
		} //SetOptionFlag

		public bool IsFlushPending()
		{
			return this.flushPending;
		} //IsFlushPending

		/// <summary>
		/// Sets line mode; DrainReceiveBuffer tries ReadLine first when it is set.
		/// </summary>
		public void SetReceiveFlag(bool value)
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 403, 459);

			try
			{
				this.flushPending = value;

				if (this.ReceiveEnabled)
				{
					this.ProcessReceive();
				}
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u01A2', 473);
			}
		} //SetReceiveFlag

		public byte[] GetDefaultBuffer()
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 940, 1012);

			byte[] buffer;
			try
			{
				buffer = this.workState.Buffer;
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, 'u', 14);
			}
			return buffer;
		} //GetDefaultBuffer

		/// <summary>
		/// Sets the message delimiter; an empty array turns off delimiter matching.
		/// </summary>
		public void SetDefaultBuffer(byte[] buffer)
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 121, 33);

			try
			{
				this.workState.Buffer = buffer;

				if (this.ReceiveEnabled)
				{
					this.ProcessReceive();
				}
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u0297', 748);
			}
		} //SetDefaultBuffer

		public int GetPacketSize()
		{
			int size;

			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 648, 720);

			try
			{
				size = this.workState.Position;
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u00DB', 160);
			}
			return size;
		} //GetPacketSize

		public void SetPacketSize(int size)
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 305, 361);

			try
			{
				// A packet can never exceed the buffer's usable 65536 bytes. For example, 70000
				// becomes 65536.
				if (size >= this.ReceiveBuffer.Length)
				{
					size = this.ReceiveBuffer.Length - 1;
				}
				this.workState.Position = size;

				if (this.ReceiveEnabled)
				{
					this.ProcessReceive();
				}
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u01CE', 437);
			}
		} //SetPacketSize

		public int GetIdleTimeout()
		{
			int timeout;

			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 778, 850);

			try
			{
				timeout = this.idleTimeout;
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u01E6', 413);
			}
			return timeout;
		} //GetIdleTimeout

		public void SetIdleTimeout(int timeout)
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 1004, 948);

			try
			{
				this.idleTimeout = timeout;

				if (this.ReceiveEnabled)
				{
					this.ProcessReceive();
				}
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u03EC', 919);
			}
		} //SetIdleTimeout

		public bool IsClosePending()
		{
			return this.ClosePending;
		} //IsClosePending

		/// <summary>
		/// Also clears CloseRequested, so any close deferred earlier must be requested again.
		/// </summary>
		public void SetClosePending(bool value)
		{
			this.CloseRequested = false;
			this.ClosePending = value;
		} //SetClosePending

		public void SetKeepAlive(bool value)
		{
			this.KeepAlive = value;
		} //SetKeepAlive

		public int GetLastResult()
		{
			return this.LastResult;
		} //GetLastResult

		public bool IsDrainPending()
		{
			return this.workState.IsPending;
		} //IsDrainPending

		public void SetDrainPending(bool value)
		{
			this.workState.IsPending = value;
		} //SetDrainPending

		public long GetReadDeadline()
		{
			return this.readDeadline;
		} //GetReadDeadline

		public void SetReadDeadline(long value)
		{
			this.readDeadline = value;
		} //SetReadDeadline

		public bool IsReadEnabled()
		{
			return this.ReadEnabled;
		} //IsReadEnabled

		public void SetReadEnabled(bool value)
		{
			this.ReadEnabled = value;
		} //SetReadEnabled

		/// <summary>
		/// Drains with final set, so after the loop the state-2 failure and state-1 resume steps
		/// also run.
		/// </summary>
		public void ProcessReceive()
		{
			DrainReceiveBuffer(true);
		} //ProcessReceive

		/// <summary>
		/// With initiate set, calls OnPrepareDisconnect and, when wait is true, blocks on
		/// Host3.WaitRemaining until IsReady3 holds. It throws 1120 if Socket turns null meanwhile.
		/// Without initiate, it detaches the handler and reports PendingError2 when a socket
		/// exists.
		/// </summary>
		public void Disconnect(bool initiate, bool wait)
		{
			if (initiate)
			{
				this.disconnectMode = wait ? 0 : 1;
				this.WouldBlock = false;
				try
				{
					this.OnPrepareDisconnect();
					if (this.disconnectMode == 0)
					{
						while (!this.IsReady3())
						{
							if (this.Socket == null)
							{
								throw new ConnectorException2(1120, "Connection dropped by remote host.");
							}
							this.Host3.WaitRemaining();
						}
					}
				} //try
				catch (ConnectorException2 ex)
				{
					// Detaches any handler and runs OnDisconnected before the error leaves the
					// method.
					this.ThrowPending();
					throw ex;
				} //catch
			}
			else
			{
				if (this.Socket != null)
				{
					this.ThrowPending();
					this.OnFailure(this.PendingError2);
				}
			}
		} //Disconnect

		public void SendBytes(byte[] data)
		{
			this.SendData(data, 0, data.Length);
		} //SendBytes

		/// <summary>
		/// Checks for a connected socket first, then writes using the connection's BlockingMode.
		/// </summary>
		public void SendData(byte[] data, int offset, int count)
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 30, 70);

			try
			{
				if (this.Socket == null)
				{
					throw new ConnectorException2(1117, "Action impossible while not connected.");
				}
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u02A7', 732);
			}

			this.QueueWrite(data, offset, count, 1, this.BlockingMode);
		} //SendData

		public void SendSegment(byte[] data, int offset, int count, int flags)
		{
			this.QueueWrite(data, offset, count, flags, true);
		} //SendSegment

		/// <summary>
		/// A non-blocking write is refused with error 135 unless WouldBlock was set. Each accepted
		/// write clears WouldBlock, so every flag lets through only one non-blocking write. Bytes
		/// are logged with direction 0 here, while receive paths use 1.
		/// </summary>
		public void QueueWrite(byte[] data, int offset, int count, int flags, bool blocking)
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 156, 196);

			try
			{
				if (!(this.WouldBlock || blocking))
				{
					throw new ConnectorException2(135, "Operation would block.");
				}
				this.WouldBlock = false;
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u029A', 737);
			}
			this.Host3.RecordBytes(0, data, offset, count);
			if (this.Handler2 != null)
			{
				this.Handler2.WriteFramedChunk(data, offset, count, flags);
			}
			else
			{
				this.WriteRaw(data, offset, count, flags, blocking);
			}
		} //QueueWrite

		/// <summary>
		/// Copies count bytes starting at ReceiveStart into target. When the span crosses the
		/// buffer end it copies in two parts. For example, with length 65537, ReceiveStart 65530
		/// and count 10, seven bytes come from the tail and three from index 0.
		/// </summary>
		protected void CopyFromBuffer(byte[] target, int count)
		{
			if (this.ReceiveEnd > this.ReceiveStart)
			{
				GetTaskCommand.I<Array, Array>(this.ReceiveBuffer, this.ReceiveStart, target, 0, count, '\u02ED', '\u02D4');
			}
			else if (this.ReceiveStart + count <= this.ReceiveBuffer.Length)
			{
				GetTaskCommand.I<Array, Array>(this.ReceiveBuffer, this.ReceiveStart, target, 0, count, '\0', '9');
			}
			else
			{
				GetTaskCommand.I<Array, Array>(this.ReceiveBuffer, this.ReceiveStart, target, 0, this.ReceiveBuffer.Length - this.ReceiveStart, '\u001C', '%');
				int rest = count - (this.ReceiveBuffer.Length - this.ReceiveStart);
				Array.Copy(this.ReceiveBuffer, 0, target, this.ReceiveBuffer.Length - this.ReceiveStart, rest);
			}
		} //CopyFromBuffer

		/// <summary>
		/// Returns the bytes before the delimiter and sets matched, leaving ReceivePosition just
		/// after the delimiter so the caller consumes it too. It returns the first packetSize bytes
		/// unmatched once that many are scanned, or null if neither happens.
		/// </summary>
		protected byte[] ReadUntilMatch(byte[] delimiter, ref bool matched)
		{
			int next;
			int step = 0;
			int length = delimiter.Length;
			byte[] result = null;
			int packetSize = this.GetPacketSize();

			if (this.GetIdleTimeout() > 0)
			{
				packetSize = MelmeTro.As2connectorOps.CheckLicense.MinOf(this.GetIdleTimeout(), packetSize, 'Y', 109);
			}

			// The first pass uses step 0, so the stored cursor position itself is tested before
			// moving on.
			while ((next = this.FindDelimiter(this.ReceivePosition, step, length)) != -1)
			{
				this.ReceivePosition = next;
				// Offset from ReceiveStart reaching the packet size ends the scan without a
				// delimiter.
				if (packetSize > 0 && this.WrapIndex(this.ReceivePosition, -this.ReceiveStart) == packetSize)
				{
					result = new byte[packetSize];
					this.CopyFromBuffer(result, packetSize);
					break;
				}

				int index = this.ReceivePosition;
				int compared = 0;
				while (compared < length && this.ReceiveBuffer[index] == delimiter[compared])
				{
					index = this.WrapIndex(index, 1);
					compared++;
				}
				if (compared == length)
				{
					// For "AB\r\n" at ReceiveStart 0 with delimiter "\r\n", index ends at 4 and
					// count is 4 - 2 = 2, giving "AB".
					int count = this.WrapIndex(index, -this.ReceiveStart) - length;
					result = new byte[count];
					this.CopyFromBuffer(result, count);
					this.ReceivePosition = index;
					matched = true;
					break;
				}
				step = 1;
			}
			return result;
		} //ReadUntilMatch

		/// <summary>
		/// Moves position by step with wrap-around, and returns it only if at least length bytes
		/// lie between it and ReceiveEnd, or -1 otherwise.
		/// </summary>
		protected int FindDelimiter(int position, int step, int length)
		{
			int index = this.WrapIndex(position, step);
			return (this.WrapIndex(this.ReceiveEnd, -index) >= length) ? index : -1;
		} //FindDelimiter

		/// <summary>
		/// Handles offsets within one buffer length either way. For example, position 65535 plus 3
		/// gives 1, and 2 minus 5 gives 65534.
		/// </summary>
		protected int WrapIndex(int position, int offset)
		{
			int index = position + offset;

			if (index < 0)
			{
				index += this.ReceiveBuffer.Length;
			}
			else if (index >= this.ReceiveBuffer.Length)
			{
				index -= this.ReceiveBuffer.Length;
			}
			return index;
		} //WrapIndex

		/// <summary>
		/// Returns the bytes before the first CR or LF, moves ReceivePosition past it and records
		/// the terminator in workState.Index. DrainReceiveBuffer then skips an LF that follows a
		/// CR. It returns null until a terminator arrives.
		/// </summary>
		protected byte[] ReadLine()
		{
			int next;
			int step = 0;
			byte[] line = null;
			while ((next = this.FindDelimiter(this.ReceivePosition, step, 1)) != -1)
			{
				this.ReceivePosition = next;
				int current = this.ReceiveBuffer[this.ReceivePosition];
				if (current == 10 || current == 13)
				{
					this.ReceivePosition = this.WrapIndex(this.ReceivePosition, 1);
					// Subtracting 1 leaves the terminator out. For "hi\r", ReceivePosition becomes
					// 3 and count is 2.
					int count = this.WrapIndex(this.ReceivePosition, -this.ReceiveStart) - 1;
					line = new byte[count];
					this.CopyFromBuffer(line, count);
					this.workState.Index = current;
					break;
				}
				step = 1;
			}
			return line;
		} //ReadLine

		/// <summary>
		/// Returns a full packet when enough is buffered. With no delimiter configured it returns
		/// whatever is buffered; otherwise it returns null and waits for more data.
		/// </summary>
		protected byte[] ReadAvailable()
		{
			byte[] data;
			int packetSize = this.GetPacketSize();

			if (this.GetIdleTimeout() > 0)
			{
				packetSize = MelmeTro.As2connectorOps.CheckLicense.MinOf(this.GetIdleTimeout(), packetSize, '\u001C', 40);
			}
			if (this.WrapIndex(this.ReceiveEnd, -this.ReceiveStart) >= packetSize)
			{
				data = new byte[packetSize];
				this.CopyFromBuffer(data, packetSize);
				this.ReceivePosition = this.WrapIndex(this.ReceiveStart, packetSize);
			}
			else if (this.workState.Buffer.Length == 0)
			{
				int count = this.WrapIndex(this.ReceiveEnd, -this.ReceiveStart);
				data = new byte[count];
				this.CopyFromBuffer(data, count);
				this.ReceivePosition = this.ReceiveEnd;
			}
			else
			{
				data = null;
			}
			return data;
		} //ReadAvailable

		/// <summary>
		/// Counts contiguous free bytes from ReceiveEnd only, not the wrapped part. For example,
		/// ReceiveStart 10 and ReceiveEnd 5 leave 4, and ReceiveStart 0 and ReceiveEnd 100 leave
		/// 65436.
		/// </summary>
		protected int GetFreeSpace()
		{
			int free;

			if (this.ReceiveEnd < this.ReceiveStart)
			{
				free = this.ReceiveStart - this.ReceiveEnd - 1;
			}
			else
			{
				free = this.ReceiveBuffer.Length - this.ReceiveEnd;
				if (this.ReceiveStart == 0)
				{
					free--;
				}
			}
			return free;
		} //GetFreeSpace

		/// <summary>
		/// True whenever unconsumed bytes remain in the ring.
		/// </summary>
		protected bool GetException()
		{
			return this.ReceiveStart != this.ReceiveEnd;
		} //GetException

		protected bool IsReady3()
		{
			bool ready;

			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 707, 667);

			try
			{
				ready = this.ConnectionState == 1;
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u0214', 623);
			}
			return ready;
		} //IsReady3

		/// <summary>
		/// The handler is reset only when ConnectionState is neither 0 nor 2. It is always
		/// detached, and OnDisconnected always runs.
		/// </summary>
		protected void ThrowPending()
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 148, 204);

			try
			{
				if (this.Handler2 != null)
				{
					if (!(this.ConnectionState == 0 || this.ConnectionState == 2))
					{
						this.Handler2.Reset();
					}
					this.Handler2 = null;
					this.OverflowBuffer = null;
					this.UseDefaultBuffer = this.HasPendingBuffer = false;
				}
				this.OnDisconnected();
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u0339', 834);
			}
		} //ThrowPending

		protected void Shutdown()
		{
			if (this.disconnectMode == 0)
			{
				NetworkHelper.CloseObject(SyncRoot);
			}
			this.Host3.CheckTimeout(0);
			this.OnDisconnectError(null);
			if (this.Socket != null)
			{
				this.OnClosed();
			}
		} //Shutdown

		protected void HandleError(ConnectorException2 error)
		{
			// Only the first error is recorded on the session, and only when the disconnect was of
			// the waiting kind.
			if (this.disconnectMode == 0 && this.Host3.Error == null)
			{
				this.Host3.Error = error;
			}
			this.OnDisconnectError(error);
			NetworkHelper.CloseObject(SyncRoot);
		} //HandleError

		/// <summary>
		/// Keeps waiting on the session while the measured receive rate is above readDeadline; a
		/// rate of -1 means no ceiling and skips the wait.
		/// </summary>
		protected void WaitForIdle()
		{
			long rate = this.GetReceiveRate();
			if (rate >= 0)
			{
				while (rate > this.readDeadline)
				{
					this.Host3.WaitRemaining();
					rate = this.GetReceiveRate();
				}
			}
		} //WaitForIdle

		/// <summary>
		/// Adds count newly received bytes to the ring, or routes them to the attached handler. A
		/// count of zero or less marks a started connection as state 2. Any exception on this path
		/// is caught and discarded.
		/// </summary>
		protected void HandleReceived(int count)
		{
			try
			{
				if (count > 0)
				{
					if (this.Handler2 != null)
					{
						if (this.HasPendingBuffer)
						{
							this.Handler2.WriteChunk(this.ReceiveBuffer, this.ReceiveStart, count);
							this.HasPendingBuffer = false;
						}
						else
						{
							this.Handler2.WriteChunk(this.OverflowBuffer, 0, count);
						}
						// Bytes given to the handler are not also added to the ring.
						count = 0;
					}
					if (this.UseDefaultBuffer)
					{
						if (this.OverflowBuffer != null)
						{
							// Default-buffer mode copies the overflow bytes into the ring at
							// ReceiveEnd; with no overflow buffer they are dropped.
							GetTaskCommand.I<Array, Array>(this.OverflowBuffer, 0, this.ReceiveBuffer, this.ReceiveEnd, count, '\u00BA', '\u0083');
						}
						else
						{
							count = 0;
						}
						this.UseDefaultBuffer = false;
						this.Handler2 = null;
						this.OverflowBuffer = null;
					}
					if (this.Handler2 == null)
					{
						this.Host3.RecordBytes(1, this.ReceiveBuffer, this.ReceiveEnd, count);
					}
					this.ReceiveEnd = this.WrapIndex(this.ReceiveEnd, count);
					this.DataReady = true;
				}
				else
				{
					if (this.ConnectionState != 0)
					{
						this.ConnectionState = 2;
					}
				}
				this.ProcessReceive();
			}
			catch
			{
			} //catch
		} //HandleReceived

		/// <summary>
		/// IsClosed serves as a busy flag here. A nested call, or a call off the session's
		/// MasterThread, calls CloseObject on SyncRoot and returns. Framing order is line mode,
		/// then delimiter mode, then raw chunks, and each consumed chunk restarts the loop.
		/// </summary>
		private void DrainReceiveBuffer(bool final)
		{
			if (final && this.ConnectionState == 0)
			{
				return;
			}

			if (!(this.KeepAlive && this.Enabled))
			{
				bool canDrain = !base.IsClosed && (this.Host3.MasterThread == null || FlaggedEnvelope.CurrentWorkerThread(687, 751) == this.Host3.MasterThread);
				if (!canDrain)
				{
					NetworkHelper.CloseObject(SyncRoot);
					return;
				}

				base.IsClosed = true;
				try
				{
					object socket = this.Socket;
					// Swapping or clearing Socket during ProcessPayload ends the loop at once.
					while (socket == this.Socket)
					{
						if (this.workState.Index != -1)
						{
							if (!this.GetException())
							{
								break;
							}
							// Completes a CRLF pair: a stored CR followed by LF skips the LF. If
							// the buffer is empty the terminator is kept so a later LF is still
							// skipped.
							if (this.workState.Index == 13 && this.ReceiveBuffer[this.ReceivePosition] == 10)
							{
								this.ReceiveStart = this.ReceivePosition = this.FindDelimiter(this.ReceivePosition, 1, 0);
							}
							this.workState.Index = -1;
						}
						if (!this.ReceiveEnabled)
						{
							break;
						}
						if (this.GetException())
						{
							if (this.IsFlushPending())
							{
								byte[] line = this.ReadLine();
								if (line != null)
								{
									this.ReceiveStart = this.ReceivePosition;
									this.Host3.CheckTimeout(line.Length);
									this.ProcessPayload(line, true);
									continue;
								}
							}
							if (this.workState.Buffer.Length != 0)
							{
								bool matched = false;
								byte[] message = this.ReadUntilMatch(this.workState.Buffer, ref matched);
								if (message != null)
								{
									this.ReceiveStart = this.ReceivePosition;
									this.Host3.CheckTimeout(message.Length);
									this.ProcessPayload(message, matched);
									continue;
								}
							}
							byte[] data = this.ReadAvailable();
							if (data != null)
							{
								this.ReceiveStart = this.ReceivePosition;
								this.Host3.CheckTimeout(data.Length);
								this.ProcessPayload(data, false);
								continue;
							}
						}
						// Once the peer has ended the stream, leftover bytes that form no complete
						// frame are discarded.
						if (final && this.ConnectionState == 2)
						{
							this.ReceiveStart = this.ReceivePosition = this.ReceiveEnd;
						}
						break;
					}
				}
				finally
				{
					base.IsClosed = false;
					// A close waiting on unread data runs only once the ring is empty.
					if (this.ClosePending && this.CloseRequested && !this.GetException())
					{
						this.CloseRequested = false;
						this.Disconnect(false, false);
					}
				}
			}
			// A stream ended by the peer is reported only after every buffered byte has been
			// delivered.
			if (final && this.ConnectionState == 2 && !this.GetException())
			{
				this.ThrowPending();
				this.OnFailure(this.PendingError2);
				this.PendingError2 = null;
			}
			if (final && this.ConnectionState == 1)
			{
				this.OnResume();
			}
		} //DrainReceiveBuffer

		/// <summary>
		/// Returns bytes per second in the current 60-second window. For example, 30000 bytes over
		/// 1500 ms gives 20000. It returns -1 when no ceiling is set and 0 when no time has passed.
		/// </summary>
		private long GetReceiveRate()
		{
			long rate;
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 385, 473);

			try
			{
				long now = TimeUtilities.UnixTimeMilliseconds();
				if (now - this.WindowStart > 60000)
				{
					this.WindowStart = base.Position = now;
					this.BytesReceived = 0;
				}
				if (this.readDeadline <= 0)
				{
					rate = -1;
				}
				else if (now - base.Position <= 0)
				{
					rate = 0;
				}
				else
				{
					if (this.BytesReceived < 0)
					{
						this.BytesReceived = 0;
					}
					rate = (long)(this.BytesReceived / ((now - base.Position) / 1000d));
				}
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u03CB', 944);
			}
			return rate;
		} //GetReceiveRate

		/// <summary>
		/// Subclasses must override every virtual member that throws NotSupportedException; the
		/// empty ones are optional hooks.
		/// </summary>
		protected virtual bool CanReceive()
		{
			throw new NotSupportedException();
		} //CanReceive

		protected virtual void OnPrepareDisconnect()
		{
			throw new NotSupportedException();
		} //OnPrepareDisconnect

		protected virtual void OnDisconnected()
		{
			throw new NotSupportedException();
		} //OnDisconnected

		public virtual void OnResume()
		{
			throw new NotSupportedException();
		} //OnResume

		public virtual void WriteRaw(byte[] data, int offset, int count, int flags, bool blocking)
		{
			throw new NotSupportedException();
		} //WriteRaw

		public virtual void OnDisconnectError(ConnectorException2 error)
		{
		} //OnDisconnectError

		public virtual void OnFailure(ConnectorException2 error)
		{
		} //OnFailure

		public virtual void ProcessPayload(byte[] data, bool complete)
		{
		} //ProcessPayload

		public virtual void OnCloseError(ConnectorException2 error)
		{
		} //OnCloseError

		public virtual void OnClosed()
		{
		} //OnClosed

		public virtual void ProcessData(int result, byte[] data)
		{
		} //ProcessData

		/// <summary>
		/// Takes external bytes into the ring, limited through MinOf with the contiguous free
		/// space, and returns how many were stored so the caller can resend the rest.
		/// </summary>
		public int ReadBytes(byte[] data, int offset, int count)
		{
			int copied = MelmeTro.As2connectorOps.CheckLicense.MinOf(count, this.GetFreeSpace(), '\u03ED', 985);
			GetTaskCommand.I<Array, Array>(data, offset, this.ReceiveBuffer, this.ReceiveEnd, copied, ']', 'd');
			this.Host3.RecordBytes(1, data, offset, copied);
			this.ReceiveEnd = this.WrapIndex(this.ReceiveEnd, copied);
			this.ProcessReceive();
			return copied;
		} //ReadBytes

		/// <summary>
		/// Always writes in blocking mode, then stores result for WriteAll to pass to ProcessData.
		/// </summary>
		public void WriteRegion(byte[] data, int offset, int count, int flags, int result)
		{
			this.WriteRaw(data, offset, count, flags, true);
			this.LastResult = result;
		} //WriteRegion

		public void WriteAll(byte[] data)
		{
			this.ProcessData(this.LastResult, data);
		} //WriteAll

		public void SetRecord(ConnectorException2 error)
		{
		} //SetRecord

		public void Finish()
		{
		} //Finish

		/// <summary>
		/// Switches received data back to the ring and drops the handler. When value and the accept
		/// flag are both set, it marks the connection ended (state 2).
		/// </summary>
		public void SetBool(bool value)
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 15, 87);

			try
			{
				this.UseDefaultBuffer = true;
				this.HasPendingBuffer = false;
				this.Handler2 = null;
				NetworkHelper.CloseObject(SyncRoot);
			}
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u01EF', 404);
			}

			if (value && this.workState.IsFinal)
			{
				this.ConnectionState = 2;
			}
		} //SetBool

		public void Close()
		{
			this.Host3.WaitRemaining();
		} //Close

		public IStreamHandler GetHandler()
		{
			return this.Handler2;
		} //GetHandler

		public void SetAcceptFlag(bool value)
		{
			this.workState.IsFinal = value;
		} //SetAcceptFlag

		public bool IsAcceptFlag()
		{
			return this.workState.IsFinal;
		} //IsAcceptFlag

		public void SetHalfClosed(bool value)
		{
			this.workState.IsValid = value;
		} //SetHalfClosed

		public bool IsHalfClosed()
		{
			return this.workState.IsValid;
		} //IsHalfClosed

		/// <summary>
		/// Received data goes to the handler from now on. If data was already ready, draining
		/// resumes at once; otherwise the first chunk is read from ReceiveBuffer.
		/// </summary>
		public void AttachHandler(IStreamHandler handler)
		{
			PendingBuffer.SetBlocking<Socket>(this.Socket, true, '\u01A3', 423);
			this.OverflowBuffer = new byte[20480];
			this.HasPendingBuffer = !this.DataReady;
			this.UseDefaultBuffer = false;
			this.Handler2 = handler;
			this.Handler2.SetBufferStream(this);
			if (this.DataReady)
			{
				base.IsClosed = false;
				this.OnResume();
			}
		} //AttachHandler

		/// <summary>
		/// When half-closed, resets the handler and waits on the session until the handler is
		/// cleared elsewhere; otherwise it detaches at once. Afterwards it restores the socket's
		/// blocking mode.
		/// </summary>
		public void FinishHandlerShutdown()
		{
			object syncRoot = SyncRoot;
			DsaReaderKey.DisposeLocked(syncRoot, 668, 708);

			try
			{
				if (this.Handler2 != null)
				{
					if (this.workState.IsValid)
					{
						this.Handler2.Reset();
					}
					else
					{
						this.Handler2 = null;
						this.UseDefaultBuffer = true;
						this.HasPendingBuffer = false;
					}
				}
				while (this.Handler2 != null)
				{
					this.Host3.WaitRemaining();
				}
			} //try
			finally
			{
				CipherUtilities.ReleaseMonitor(syncRoot, '\u01D5', 430);
			}
			if (this.Socket != null)
			{
				this.Socket.Blocking = this.BlockingMode;
			}
		} //FinishHandlerShutdown

		public bool IsDataReady()
		{
			return this.DataReady;
		} //IsDataReady

		public void SetDataReady(bool value)
		{
			this.DataReady = value;
		} //SetDataReady

		internal sealed class ReceiveState
		{
			// Fields
			internal int Offset;
			internal int Length;
			internal byte[] Data;
			internal int Mark;
			internal string Label;
			internal string Tag;
			internal byte[] Payload;
			internal int Flags;
			internal StateRunner Buffer;
			internal bool Done;
			internal bool Failed;
			internal Certificate Source;
			internal bool Ready;
			internal Certificate Target;
			internal bool Active;
			internal bool Locked;
			internal string Text;
			internal int Count;
			internal ByteBuffer Callback;

			internal ReceiveState()
			{
			}

		} //ReceiveState

	} //SocketConnectionBase

} //AS2Connector34y
