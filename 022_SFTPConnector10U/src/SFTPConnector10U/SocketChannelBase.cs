namespace SFTPConnector10U {
	using System;
	using System.Net.Sockets;
	using System.Security;
	using System.Security.Cryptography;
	using System.Threading;
	using Microsoft.VisualBasic;


	internal abstract class SocketChannelBase : SftpConnectionBase, IStreamOps {
        protected ChannelSession Transport2;

		// I/O
		protected Socket ConnectedSocket; // the current active socket
		protected Socket DataSocket; // the socket given at creation

		protected bool SkipBlockCheck = false; // lets the next send pass the would-block check
		protected bool Blocking = true; // blocking send flag

		protected int PendingLength = 0; // value passed on by WriteAll

        protected bool ReadEnabled = true; // whether received data is processed
		protected byte[] ReceiveBuffer; // the input buffer
		protected int BufferStart = 0; // start of the receive stream
		protected int ScanPosition = 0; // next available position in the receive stream
		protected int BufferEnd = 0; // end of the receive stream
        protected int ConnectionState = 0; // The state of the socket (0 closed, 1 connected, 2 closing)

		protected bool DataReceived = false; // whether data has been received
		protected bool Closing = false;
		protected Thread WorkerThread = null;
		protected SftpException2 PendingError2 = null; // used to store queued exception

		protected bool ShutdownRequested = false;
		protected bool ShutdownPending = false;
        protected bool TerminateOnIdle = false;
		protected bool AutoRead = true;

		private int waitMode; // 0 when waiting for the connection to be established
		private bool splitLines = false; // Whether to split received data at line ends
		protected long ByteCount = 0; // Amount of data used to calculate current transfer rate.
		private long rateWindowStart = 0; // Time at start of the current transfer rate measurement interval.
		protected long LastSampleTime = 0; // Time at start of last transfer rate measurement interval.
		private bool inReceive = false; // receive processing in progress flag.
		private byte[] delimiter = SftpConnectionBase.EmptyBytes; // Line end delimiter.
		private bool eofOnPacket = false; // Whether SetActive(true) marks the connection as closing.

		private nsoftware.Sys.Internal.Public.CertLib.CertMetadata options = new nsoftware.Sys.Internal.Public.CertLib.CertMetadata(); // transfer settings


		// Secure channel
		protected bool PrebufferPending = false; // whether the handler reads from the receive buffer next
		protected bool Detached = false; // Whether the handler has been detached.
		protected IStreamChannel Handler = null; // The active secure channel handler
        protected byte[] SecondaryBuffer = null; // Buffer for received data on secure connections.

		internal object UserState;
		internal object UserData;
		internal int ReadTimeout;
		internal int WriteTimeout;
		internal int RetryCount2;
		internal bool IsDisposing;
		internal int Generation;
		internal AsyncCallback ReceiveCallback;

		public SocketChannelBase(ChannelSession s, Socket sock, object arg):base(arg)
		{
			IsOpened = false;
			IsClosing = false;
			Flags = 2048; // Max number of bytes to read at a time
			BufferSize = 0; // Max number of bytes to send at a time.
			// -1 means no CR or LF is waiting to be consumed. ReadLine stores the delimiter
			// character here, and ProcessReceive checks it before handling the next line.
			RetryCount = -1; // Last end of line delimiter read.
			options.Timestamp = 0;
			options.IsValid = false;
			// The size is one more than the largest read limit that SetPriority allows (65536).
			// One slot always stays unused, so BufferStart == BufferEnd can only mean the buffer
			// is empty, never that it is full.
			ReceiveBuffer = new byte[65537];
			Transport2 = s;
			DataSocket = sock;
		}

		public void SetValue(object s) {
			ApplyFlags(false, false);
			ConnectedSocket = null;
			DataSocket = (Socket) s;
		}
		public object GetValue() { 
		  object s = ConnectedSocket; 
		  return s; 
		}
		public void SetRetain(bool s) {
			lock(SyncRoot){
			ReadEnabled = s;
			if (s) Reset();
			}
		}
		public bool IsHidden() { bool s = IsOpened; return s; }
		public void SetHidden(bool s) { IsOpened = s; }
		public bool IsCompressed() { bool s = IsClosing; return s; }
		public void SetCompressed(bool s) { IsClosing = s; }
		public bool IsTemporary() { bool s = splitLines; return s; }
		public void SetTemporary(bool s) {
            lock (SyncRoot)
            {

			splitLines = s;
			if (ReadEnabled) Reset();
			}
		}

		public byte[] GetPayload() { 
		  byte[] s;
		  lock (SyncRoot)
		  {
		      s = delimiter;
		  }
		  return s; 
		}

		public void SetPayload(byte[] s) {
			lock(SyncRoot){
			delimiter = s;
			if (ReadEnabled) Reset();
			}
		}

        public int GetPriority()
        {
            int s;
            lock (SyncRoot)
            {
                s = Flags;
            }
            return s;
        }

        public void SetPriority(int s)
        {
            lock (SyncRoot)
            {
                // The read limit is clamped to ReceiveBuffer.Length - 1, the most the circular
                // buffer can hold at once. FindDelimiter and ReadAvailable could never return a
                // larger block.
                if (s >= ReceiveBuffer.Length)
                {
                    s = ReceiveBuffer.Length - 1;
                }
                Flags = s;
                if (ReadEnabled) Reset();
            }
        }

        public int GetLength()
        {
            int s;
            lock (SyncRoot)
            {
                s = BufferSize;
            }
            return s;
        }
		
		public void SetLength(int s) {
			lock(SyncRoot){
			BufferSize = s;
			if (ReadEnabled) Reset();
			}
		}

		public bool IsValid() { 
		  bool s = ShutdownRequested; 
		  return s; 
		}
		public void SetValid(bool s) {
		  ShutdownPending = false;
		  ShutdownRequested = s;
		}
		public void SetReady(bool s) {
		  TerminateOnIdle = s;
		}
		public int GetPosition() { 
		  int s = PendingLength; 
		  return s; 
		}
        public bool IsArchived()
        {
            bool s = options.HasKey;
            return s;
        }
        public void SetArchived(bool Z)
        {
            options.HasKey = Z;
        }
		public long GetSize() { 
		  long s = options.Timestamp; 
		  return s; 
		}
		public void SetSize(long j0) { 
		  options.Timestamp = j0; 
		}
		public bool IsReadOnly() { 
		  bool s = AutoRead; 
		  return s; 
		}
		public void SetReadOnly(bool s) {
		  AutoRead = s;
		}

		public void Reset()
        {
            ProcessReceive(true);
		}

        public void ApplyFlags(bool s, bool j)
        {
            if (s)
            {
                // A true j selects waitMode 0, where this call loops until ConnectionState becomes
                // 1. It fails with 1120 if ConnectedSocket is cleared while waiting.
                waitMode = j ? (0) : (1);
                SkipBlockCheck = false;
                try
                {

                    OnPrepare();
                    if (waitMode == 0)
                    {
                        while (!IsConnectedState2())
                        {
                            if (ConnectedSocket == null) throw new SftpException2(1120, "Connection dropped by remote host.");
                            Transport2.UpdateRemainingTimeout();
                        }
                    }
                }
                catch (SftpException2 e)
                {
                    // The secure channel is released before the error is rethrown, so a failed
                    // open leaves no handler attached.
                    ReleaseHandler();
                    throw e;
                }
            }
            else if (ConnectedSocket != null)
            { // ignore if no connection active
                ReleaseHandler();
                SetSource(PendingError2);
            }
        }


		public void FillBuffer(byte[] s) {
			WriteBuffer(s, 0, s.Length);
		}
		
		public void WriteBuffer(byte[] s, int i, int j)
        {
            lock (SyncRoot)
            {
                if (ConnectedSocket == null) throw new SftpException2(1117, "Action impossible while not connected.");
			}
			SendData(s, i, j, 1, Blocking);
		}

		public void WriteBufferAt(byte[] s, int i, int j, int k)
        {
			SendData(s, i, j, k, true);
		}
		
		public void SendData(byte[] s, int i, int j, int k, bool aet)
        {
            lock (SyncRoot)
            {
                // A non-blocking send is refused unless SkipBlockCheck was set. The flag lasts for
                // one send only and is cleared here.
                if (!SkipBlockCheck && !aet) throw new SftpException2(135, "Operation would block.");
                SkipBlockCheck = false;
			}
            Transport2.RecordSend(0, s, i, j);

            if (Handler != null)
            {
				Handler.SendEncrypted(s, i, j, k);
			}else{
				OnSend(s, i, j, k, aet);
			}
		}

        protected void CopyFromBuffer(byte[] s, int i)
        {
            // When the data does not wrap, or the requested length fits before the end of the
            // array, one copy is enough. Otherwise the copy is split at the array end. For
            // example, with Length 65537, BufferStart 65530 and i = 10, seven bytes come from the
            // tail and three from index 0.
            if (BufferEnd > BufferStart)
            {
                Array.Copy(ReceiveBuffer, BufferStart, s, 0, i);
            }
            else if (BufferStart + i <= ReceiveBuffer.Length)
            {
                Array.Copy(ReceiveBuffer, BufferStart, s, 0, i);
            }
            else
            {
                Array.Copy(ReceiveBuffer, BufferStart, s, 0, ReceiveBuffer.Length - BufferStart);

                int j = i - (ReceiveBuffer.Length - BufferStart);
                Array.Copy(ReceiveBuffer, 0, s, ReceiveBuffer.Length - BufferStart, j);
            }
        }

		/* Looks for the delimiter in the received data. Returns the data before it,
		   or a full block when the read limit is reached first. Sets the flag when
		   the data was terminated by the delimiter. */
        protected byte[] FindDelimiter(byte[] s, ref bool j)
        {
            // Each pass calls FindOffset with step k. It is 0 on the first pass, so the current
            // ScanPosition is tested too, and 1 afterwards. The loop stops once fewer than
            // delimiter-length bytes remain, leaving the partial data for the next receive.
            int i = ScanPosition;
            int k = 0;
            int m = s.Length;
            byte[] l = null;

            int aet = GetPriority();

            if (GetLength() > 0) aet = Math.Min(GetLength(), aet);
            while ((i = FindOffset(ScanPosition, k, m)) != -1)
            {
                ScanPosition = i;
                // Once the scan has covered exactly the read limit counted from BufferStart, a
                // full block is returned without a delimiter, and j stays false.
                if (aet > 0 && WrapIndex(ScanPosition, -BufferStart) == aet)
                {
                    l = new byte[aet];
                    CopyFromBuffer(l, aet);
                    break;
                }

                int n = ScanPosition;
                int b;
                for (b = 0; b < m && ReceiveBuffer[n] == s[b]; b++)
                    n = WrapIndex(n, 1);

                if (b == m)
                { // delimiter found
                    // sz is the distance to just past the delimiter, minus the delimiter length.
                    // With BufferStart 10, a 2-byte delimiter and n at 25, 13 bytes of data are
                    // returned. ScanPosition then moves past the delimiter so it is consumed.
                    int sz = WrapIndex(n, -BufferStart) - m;
                    l = new byte[sz];
                    CopyFromBuffer(l, sz);
                    ScanPosition = n;
                    j = true;
                    break;
                }

                k = 1;
            }

            return l;
        }

        /* Advances position s by j within ReceiveBuffer and returns the new
       position if at least k bytes remain from there, else -1. */
        protected int FindOffset(int s, int j, int k)
        {
            // FindOffset returns m only when at least k bytes lie between m and BufferEnd. With k
            // = 0 it always returns m.
            int m = WrapIndex(s, j);

            return (WrapIndex(BufferEnd, -m) >= k) ? m : -1;
        }

        protected int WrapIndex(int s, int j)
		{
			// The index wraps only once. Callers must keep |j| below ReceiveBuffer.Length, which
			// holds for all offsets used here.
			int i = s+j;
			if (i < 0) {
				i += ReceiveBuffer.Length;
			} else if (i >= ReceiveBuffer.Length) {
				i -= ReceiveBuffer.Length;
			}
            return i;
		}

        /* Reads the received data up to the next CR or LF and remembers the
		   delimiter that ended it. */
        protected byte[] ReadLine()
        {
            int i = ScanPosition;
            int j = 0;
            byte[] l = null;

            while ((i = FindOffset(ScanPosition, j, 1)) != -1)
            {
                ScanPosition = i;
                int k = ReceiveBuffer[ScanPosition];
                if (k == '\n' || k == '\r')
                {
                    ScanPosition = WrapIndex(ScanPosition, 1);
                    // The length is measured to just past the CR or LF, minus 1, so the returned
                    // line leaves out the line end. ScanPosition has already moved past it.
                    int m = WrapIndex(ScanPosition, -BufferStart) - 1;
                    l = new byte[m];
                    CopyFromBuffer(l, m);
                    // The line end is remembered so that ProcessReceive can drop the LF that
                    // follows a CR. Otherwise CRLF would produce an extra empty line.
                    RetryCount = k;
                    break;
                }
                j = 1;
            }

            return l;
        }

		// Read all available receive stream data.
        protected byte[] ReadAvailable()
        {
            byte[] i;
            int j = GetPriority();

            if (GetLength() > 0) j = Math.Min(GetLength(), j);

            // A full block is returned as soon as the read limit (narrowed by GetLength when that
            // is positive) is available.
            if (WrapIndex(BufferEnd, -BufferStart) >= j)
            {
                i = new byte[j];
                CopyFromBuffer(i, j);
                ScanPosition = WrapIndex(BufferStart, j);
                return i;
            } 
            // Without a delimiter, whatever has arrived is passed on. With a delimiter set, null
            // is returned, so partial data waits for the delimiter or for the block limit.
            if (delimiter.Length == 0)
            {
                int k = WrapIndex(BufferEnd, -BufferStart);
                i = new byte[k];
                CopyFromBuffer(i, k);
                ScanPosition = BufferEnd;
                return i;
            }

            return null;
        }

        protected int GetFreeSpace()
        {
            int i, j;

            // One byte is always held back so that the write end never catches up with
            // BufferStart. When BufferStart is 0 that byte comes off the tail, because BufferEnd
            // wrapping to 0 would otherwise look empty.
            if (BufferEnd < BufferStart)
                i = BufferStart - BufferEnd - 1;
            else
                i = ReceiveBuffer.Length - BufferEnd - ((BufferStart == 0) ? 1 : 0);

            j = i;

            return j;
        }

        protected bool GetLastError() { 
		  bool i = !(BufferStart == BufferEnd); 
		  return i; 
		}
		
        protected bool IsConnectedState2()
        {
			bool i;
            lock (SyncRoot)
			{
                i = (ConnectionState == 1);
			}
			return i;
		}

		/* Frees up resources used by an open secure connection */
        protected void ReleaseHandler()
        {
            lock (SyncRoot)
            {

                if (Handler != null)
                {
                    // CloseSafely is called only while the connection is open. In the closed (0)
                    // and closing (2) states the handler is simply dropped.
                    if (ConnectionState != 0 && ConnectionState != 2)
                    {

                        Handler.CloseSafely();
                    }
                    Handler = null;

                    SecondaryBuffer = null;
                    Detached = PrebufferPending = false;
                }
                OnRelease();
            }
		}
		
		/* Wakes waiting callers when waiting for the connection, then clears the connection state */
		protected void CloseConnection(){

			
            if (waitMode == 0)
            {
                MimeTypeTable.B(SyncRoot);
            }

            Transport2.UpdateTimestamp(0);
            SetDescriptor(null);

            if (ConnectedSocket != null)
            {
                Commit();
            }
		}

        /* Stores the error on the session when waiting for the connection and
           passes it on */
        protected void ReportFailure(SftpException2 i)
        {
            if (waitMode == 0)
            {
                if (Transport2.q == null)
                    Transport2.q = i;
            }
            SetDescriptor(i);
            MimeTypeTable.B(SyncRoot);
        }

        protected void GetEncodingFlag()
        {
            long i = GetTransferRate();
            if (i < 0) return;
            // This blocks the caller while the measured rate is above options.Timestamp, the limit
            // in bytes per second. A negative rate means no limit is set, so there is no wait.
            while (i > options.Timestamp)
            {
                Transport2.UpdateRemainingTimeout();
                i = GetTransferRate();
            }
			// While the transfer rate is above the limit control is handed to the session;
			// the rate is measured again after each pass.
		}
		
		protected void ConfirmRead(int i)
        {
            try
            {
                if (i > 0)
                {
                    if (Handler != null)
                    {
                        if (PrebufferPending)
                        {

                            Handler.ReceiveData(ReceiveBuffer, BufferStart, i);
                            PrebufferPending = false;
                        }
                        else
                        {

                            Handler.ReceiveData(SecondaryBuffer, 0, i);
                        }
                        // The handler consumes the bytes itself, so nothing is appended to
                        // ReceiveBuffer directly.
                        i = 0;
                    }
                    if (Detached)
                    {

                        if (SecondaryBuffer != null)
                        {
                            // After detaching, the bytes read into SecondaryBuffer are plain data.
                            // They are moved into the receive stream at BufferEnd, wrapping at the
                            // array end and cut to the free space in the ring.
                            i = Math.Min(i, WrapIndex(BufferStart, -BufferEnd - 1));
                            int t = Math.Min(i, ReceiveBuffer.Length - BufferEnd);
                            Array.Copy(SecondaryBuffer, 0, ReceiveBuffer, BufferEnd, t);
                            Array.Copy(SecondaryBuffer, t, ReceiveBuffer, 0, i - t);
                            Transport2.RecordSend(1, SecondaryBuffer, 0, i);
                            BufferEnd = WrapIndex(BufferEnd, i);
                            i = 0;
                        }
                        else
                        {
                            i = 0;
                        }

                        Detached = false;

                        Handler = null;
                        SecondaryBuffer = null;
                    }
                    if (Handler == null) Transport2.RecordSend(1, ReceiveBuffer, BufferEnd, i);
                    BufferEnd = WrapIndex(BufferEnd, i);

                    DataReceived = true;

                }
                else
                {
                    // A read of zero or fewer bytes means the peer closed the stream. The state
                    // moves to closing (2) so that a blocking Reset can signal end of data.
                    if (ConnectionState != 0) ConnectionState = 2;
                }
                Reset();
            }
            catch
            { }
        }

        protected virtual bool IsReady()
        {
            throw new System.NotSupportedException();
        }
    

        protected virtual void OnPrepare()
        {
            throw new System.NotSupportedException();
        }

        public virtual void CloseStream()
        {
            throw new System.NotSupportedException();
        }

        protected virtual void OnRelease()
        {
            throw new System.NotSupportedException();
        }

        public virtual void OnSend(byte[] s, int i, int j, int k, bool aet)
        {
            throw new System.NotSupportedException();
        }

        public virtual void SetDescriptor(SftpException2 s)
        {
        }

        public virtual void SetSource(SftpException2 s)
        {
        }

        public virtual void SetChunk(byte[] s, bool j)
        {
        }

        public virtual void SetTarget(SftpException2 s)
        {
        }

        public virtual void Commit() { }

        public virtual void SetHeader(int s, byte[] j) { }

        public int ReadBlock(byte[] s, int i, int j)
        {
            // Input is cut to the free space in the ring. The return value tells the caller how
            // many bytes were taken.
            int k = Math.Min(j, GetFreeSpace());
            Array.Copy(s, i, ReceiveBuffer, BufferEnd, k);
            Transport2.RecordSend(1, s, i, k);
            BufferEnd = WrapIndex(BufferEnd, k);
            Reset();
            return k;
        }

        public void WriteBlock(byte[] s, int i, int j, int k, int m)
        {
            OnSend(s, i, j, k, true);
            PendingLength = m;
        }

        public void WriteAll(byte[] s)
        {
            SetHeader(PendingLength, s);
        }

        public void SetSink(SftpException2 s) { }

        public void Start() { }

        public void SetActive(bool s)
        {
            lock (SyncRoot)
            {
                // The detach is completed later in ConfirmRead, which moves any bytes left in
                // SecondaryBuffer into ReceiveBuffer.
                Detached = true;
                PrebufferPending = false;
                Handler = null;
                MimeTypeTable.B(SyncRoot);
            }
            if (s && eofOnPacket) ConnectionState = 2;
        }

        public void Stop()
        {
            Transport2.UpdateRemainingTimeout();
        }

        public IStreamChannel GetHandle()
        {
            IStreamChannel s = Handler;
            return s;
        }

        public void SetSynced(bool s) { eofOnPacket = s; }

        public bool IsSynced() { bool s = eofOnPacket; return s; }

        public void SetConnected(bool s) { options.IsValid = s; }

        public bool IsConnectedState() { bool s = options.IsValid; return s; }

        public void SetHandle(IStreamChannel s)
        {
            ConnectedSocket.Blocking = true;
            SecondaryBuffer = new byte[20480];
            // If nothing has been received yet, the handler's first input is read straight from
            // ReceiveBuffer at BufferStart rather than from SecondaryBuffer.
            PrebufferPending = !DataReceived;
            Detached = false;
            Handler = s;
            Handler.Connect(this);
            if (DataReceived)
            {
                inReceive = false;
                CloseStream();
            }
        }

        public void Flush()
        {
            lock (SyncRoot)
            {
                if (Handler != null)
                {
                    if (options.IsValid)
                    {
                        Handler.CloseSafely();
                    }
                    else
                    {
                        Handler = null;
                        Detached = true;
                        PrebufferPending = false;
                    }
                }
                // This waits until the handler has finished closing and cleared itself, so the
                // caller's blocking mode is restored only afterwards.
                while (Handler != null)
                {
                    Transport2.UpdateRemainingTimeout();
                }
            }
            if (ConnectedSocket != null) ConnectedSocket.Blocking = Blocking;
        }

        public bool IsAuthenticated2() { bool s = DataReceived; return s; }

        public void SetAuthenticated(bool s) { DataReceived = s; }

		// Receives input
        private void ProcessReceive(bool s)
        {

            // A blocking call has nothing to do on a closed connection.
            if (s && ConnectionState == 0) return;
            if (!(TerminateOnIdle && Closing))
            {

                // Stop on re-entry, or when another thread owns the session
                if (inReceive || (Transport2.CurrentThread != null && !object.ReferenceEquals(Transport2.CurrentThread, Thread.CurrentThread)))
                {
                    MimeTypeTable.B(SyncRoot);
                    return;
                }

                inReceive = true;
                try
                {
                    object aeb_t = this.ConnectedSocket;
                    // The loop stops if ConnectedSocket is replaced during a callback, so data is
                    // never handed on for a different connection.
                    while (aeb_t == (object)this.ConnectedSocket)
                    { // Exit if connection changes

                        if (RetryCount != -1)
                        { //Last delimiter seen not yet consumed.
                          //If there is no more unconsumed data, stop.                     
                            if (!GetLastError())
                            {
                                break;
                            }
                            //Delimiter is '\r\n' handling.                  
                            if (RetryCount == '\r' && ReceiveBuffer[ScanPosition] == '\n')
                            {
                                // The LF that follows a CR is skipped, consuming CRLF as a single
                                // line end.
                                BufferStart = ScanPosition = FindOffset(ScanPosition, 1, 0);
                            }
                            RetryCount = -1;
                        }

                        if (!ReadEnabled) break;
                        if (GetLastError())
                        { // there is unconsumed data
                            // The order matters: line splitting first, then the custom delimiter,
                            // then plain blocks. Each chunk handed on restarts the loop at the new
                            // BufferStart.
                            if (IsTemporary())
                            { // check for "End Of Line" condition
                                byte[] i = ReadLine();
                                if (i != null)
                                {
                                    BufferStart = ScanPosition;
                                    Transport2.UpdateTimestamp(i.Length);

                                    SetChunk(i, true);
                                    continue;
                                }
                            }
                            if (delimiter.Length != 0)
                            {
                                // whether the data ended with the delimiter
                                bool j = false;

                                byte[] aet = FindDelimiter(delimiter, ref j);
                                if (aet != null)
                                {
                                    BufferStart = ScanPosition;
                                    Transport2.UpdateTimestamp(aet.Length);

                                    SetChunk(aet, j);
                                    continue;
                                }
                            }
                            byte[] b = ReadAvailable();
                            if (b != null)
                            {
                                BufferStart = ScanPosition;
                                Transport2.UpdateTimestamp(b.Length);

                                SetChunk(b, false);
                                continue;
                            }
                        }
                        // signal eof if connection gets disconnected
                        if (s && ConnectionState == 2)
                        { // we are blocking and the connection has just closed
                            // On a blocking call after the peer has closed, leftover partial data
                            // is discarded, so GetLastError reports the buffer as empty.
                            BufferStart = ScanPosition = BufferEnd;
                        }
                        break;
                    }
                }
                finally
                {
                    inReceive = false;
                    // A requested shutdown takes effect only once all buffered data has been
                    // handed on.
                    if (this.ShutdownRequested && this.ShutdownPending && !this.GetLastError())
                    { // buffer is empty
                        this.ShutdownPending = false;
                        this.ApplyFlags(false, false); // abort inbound stream
                    }
                }
            }

            // Check whether to throw queued exception:
            if (s && ConnectionState == 2 && !GetLastError())
            { // we are blocking and the connection has closed
                ReleaseHandler();
                SetSource(PendingError2);
                PendingError2 = null;
            }
            if (s && ConnectionState == 1)
            { // we are blocking and just connected
                CloseStream();
            }
        }
		
		/* Returns the transfer rate (bytes sent or received per second) for the last interval. */
		private long GetTransferRate()
        {
            lock (SyncRoot)
			{
				long i;

				// Measure over intervals of 60 seconds.
				i = NetworkHelpers.GetUnixTimeMilliseconds();
                // Counting restarts when more than 60 seconds have passed since the last sample.
                if (i - LastSampleTime > 60000L)
                {
                    LastSampleTime = rateWindowStart = i;

					ByteCount = 0;
				}

                if (options.Timestamp <= 0)
                {
					return -1;
				}

                // Right after a window restarts no time has elapsed yet. Returning 0 avoids
                // dividing by zero.
                if (i - rateWindowStart <= 0)
                {
					return 0;
				}

                if (ByteCount < 0)
                    ByteCount = 0;

                // The rate is bytes divided by elapsed seconds. For example, 30000 bytes over
                // 15000 ms gives 2000 bytes per second.
                return (long)(ByteCount / ((i - rateWindowStart) / 1000d));
			}
		}
		
		internal sealed class Holder
		{

            internal TextBuffer Buffer;
        }
    }
}
