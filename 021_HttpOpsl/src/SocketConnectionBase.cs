using System;
using System.Net.Sockets;

namespace HttpOpsl {

    /// <summary>
    /// Received bytes sit in receiveBuffer between readPosition and writePosition, wrapping at the
    /// end of the array. scanPosition marks how far the current record has been examined.
    /// readPosition == writePosition means the buffer is empty, so the write side always leaves one
    /// slot unused.
    /// </summary>
    internal abstract class SocketConnectionBase : ConfigurableBase, IConnection {

        public SocketConnectionBase(TimedSession host, Socket socket, object context) : base(context) {
            rateInfo = new DateTimeUtility.TimestampBuffer();
            Host = null;
            connectedSocket = null;
            baseSocket = null;
            wouldBlock = false;
            blockingMode = true;
            chunkSize = 0;
            processingEnabled = true;
            receiveBuffer = null;
            readPosition = 0;
            scanPosition = 0;
            writePosition = 0;
            connectionState = 0;
            hasPendingWrite = false;
            isShutdown = false;
            workerThread = null;
            lastError2 = null;
            isPersistent = false;
            pendingClose = false;
            isSuspended = false;
            isEnabled = true;
            isPaused = false;
            isDrained = false;
            isLocked = false;
            pendingCount = 2048;
            rateInfo.Count = 0;
            lastLineTerminator = -1;
            bytesPerSecond = 0;
            startTicks = 0;
            rateInfo.Timestamp = 0;
            rateWindowStart = 0;
            isProcessing = false;
            rateInfo.Data = ConfigurableBase.EmptyBytes as byte[];
            isClosing = false;
            isBlocked = false;
            useDirectBuffer = false;
            overflowPending = false;
            activeHandler = null;
            overflowBuffer = null;
            Host = host;
            baseSocket = socket;
            // 65537 bytes: one slot stays free to tell full from empty, which leaves 65536 usable
            // bytes. SetMaxBufferSize clamps to that figure.
            receiveBuffer = new byte[65537];
        }

        public void ReplaceSocket(object socket) {
            Disconnect(false, false);
            connectedSocket = null;
            baseSocket = (Socket) socket;
        }
        public object GetConnectedSocket() {
            return connectedSocket;
        }
        public void SetProcessingEnabled(bool value) {
            lock (syncRoot) {
                processingEnabled = value;
                if (value) {
                    RequestProcessing();
                }
            }
        }
        public bool GetIsPaused() {
            return isPaused;
        }
        public void SetIsPaused(bool value) {
            isPaused = value;
        }
        public bool GetIsDrained() {
            return isDrained;
        }
        public void SetIsDrained(bool value) {
            isDrained = value;
        }
        public bool GetKeepAlive() {
            return isLocked;
        }
        public void SetKeepAlive(bool value) {
            lock (syncRoot) {
                isLocked = value;
                if (processingEnabled) {
                    RequestProcessing();
                }
            }
        }
        public byte[] GetReceiveData() {
            lock (syncRoot) {
                return rateInfo.Data;
            }
        }
        public void SetReceiveData(byte[] value) {
            lock (syncRoot) {
                rateInfo.Data = value;
                if (processingEnabled) {
                    RequestProcessing();
                }
            }
        }
        public int GetMaxBufferSize() {
            lock (syncRoot) {
                return pendingCount;
            }
        }
        public void SetMaxBufferSize(int value) {
            lock (syncRoot) {
                // Keeps the chunk limit below the ring size so a full chunk can always fit without
                // writePosition catching up to readPosition.
                if (value >= receiveBuffer.Length) {
                    value = receiveBuffer.Length - 1;
                }
                pendingCount = value;
                if (processingEnabled) {
                    RequestProcessing();
                }
            }
        }
        public int GetMaxLength() {
            lock (syncRoot) {
                return rateInfo.Count;
            }
        }
        public void SetMaxLength(int value) {
            lock (syncRoot) {
                rateInfo.Count = value;
                if (processingEnabled) {
                    RequestProcessing();
                }
            }
        }
        public bool GetIsPersistent() {
            return isPersistent;
        }
        public void SetIsPersistent(bool value) {
            // Changing persistence drops any close that was deferred until the buffer drained.
            pendingClose = false;
            isPersistent = value;
        }
        public bool GetIsSuspended() {
            return isSuspended;
        }
        public void SetIsSuspended(bool value) {
            isSuspended = value;
        }
        public int GetChunkSize() {
            return chunkSize;
        }
        public bool GetIsAborted() {
            return isAborted;
        }
        public void SetIsAborted(bool value) {
            isAborted = value;
        }
        public long GetStamp() {
            return startTicks;
        }
        public void SetStamp(long value) {
            startTicks = value;
        }
        public bool GetIsEnabled() {
            return isEnabled;
        }
        public void SetIsEnabled(bool value) {
            isEnabled = value;
        }
        public void RequestProcessing() {
            ProcessIncoming(true);
        }
        /// <summary>
        /// graceful with waitForClose blocks until connectionState becomes 1. It fails with 1120 if
        /// the socket goes away first. If that wait fails, OnDisconnected fires only when the
        /// remote side had closed (state 2) with data still buffered, and the exception is
        /// rethrown. The non-graceful path notifies at once, but only while a socket is connected.
        /// </summary>
        public void Disconnect(bool graceful, bool waitForClose) {
            if (graceful) {
                disconnectMode = waitForClose ? 0 : 1;
                wouldBlock = false;
                try {
                    OnDisconnecting();
                    if (disconnectMode == 0) {
                        while (!GetCodePageFlag()) {
                            if (connectedSocket == null) {
                                throw new HttpOpsException(1120, "Connection dropped by remote host.");
                            }
                            Host.WaitRemaining();
                        }
                    }
                }
                catch (HttpOpsException) {
                    bool notify = connectionState == 2 && HasBufferedData();
                    ClearHandler();
                    if (notify) {
                        OnDisconnected(lastError2);
                    }
                    throw;
                }
            }
            else if (connectedSocket != null) {
                ClearHandler();
                OnDisconnected(lastError2);
            }
        }
        public void SendBytes(byte[] buffer) {
            SendChecked(buffer, 0, buffer.Length);
        }
        public void SendChecked(byte[] buffer, int offset, int count) {
            lock (syncRoot) {
                if (connectedSocket == null) {
                    throw new HttpOpsException(1117, "Action impossible while not connected.");
                }
            }
            SendInternal(buffer, offset, count, 1, blockingMode);
        }
        public void SendPart(byte[] buffer, int offset, int count, int flags) {
            SendInternal(buffer, offset, count, flags, true);
        }
        public void SendInternal(byte[] buffer, int offset, int count, int flags, bool blocking) {
            lock (syncRoot) {
                // A non-blocking send is refused unless wouldBlock was set beforehand. The flag is
                // consumed here, so each set permits only one non-blocking send.
                if (!wouldBlock && !blocking) {
                    OnWouldBlock();
                    throw new HttpOpsException(135, "Operation would block.");
                }
                wouldBlock = false;
            }
            // The host sees outgoing bytes before they reach the handler or the socket.
            Host.SendBytes(0, buffer, offset, count);
            if (activeHandler != null) {
                activeHandler.Send(buffer, offset, count, flags);
            }
            else {
                SendImpl(buffer, offset, count, flags, blocking);
            }
        }
        /// <summary>
        /// Copies count bytes starting at readPosition into target from index 0. When the span
        /// crosses the end of the array it takes the tail first, then the head. Example: Length
        /// 65537, readPosition 65530, count 10 copies 7 bytes from the end and 3 from index 0.
        /// </summary>
        protected void CopyFromBuffer(byte[] target, int count) {
            if (writePosition > readPosition || readPosition + count <= receiveBuffer.Length) {
                Array.Copy(receiveBuffer, readPosition, target, 0, count);
            }
            else {
                int firstPart = receiveBuffer.Length - readPosition;
                Array.Copy(receiveBuffer, readPosition, target, 0, firstPart);
                Array.Copy(receiveBuffer, 0, target, firstPart, count - firstPart);
            }
        }
        /// <summary>
        /// Returns the bytes before the first occurrence of pattern, with the pattern itself
        /// excluded. scanPosition then points past the pattern and found is set true. If limit
        /// bytes pile up without a match, exactly limit bytes come back and found stays untouched.
        /// Returns null when neither happens, and scanning resumes from scanPosition on the next
        /// call.
        /// </summary>
        protected byte[] ReadUntilPattern(byte[] pattern, ref bool found) {
            int next;
            int step = 0;
            int patternLength = pattern.Length;
            byte[] result = null;
            int limit = GetMaxBufferSize();
            if (GetMaxLength() > 0) {
                limit = Math.Min(GetMaxLength(), limit);
            }
            // step is 0 on the first pass so the byte at scanPosition is checked. Later passes
            // advance one byte. A candidate needs patternLength bytes available before it is
            // compared.
            while ((next = FindMatchIndex(scanPosition, step, patternLength)) != -1) {
                scanPosition = next;
                // Distance from readPosition to scanPosition, wrapped. Example: readPosition 65530
                // and scanPosition 4 give 11.
                if (limit > 0 && WrapIndex(scanPosition, -readPosition) == limit) {
                    result = new byte[limit];
                    CopyFromBuffer(result, limit);
                    break;
                }
                int index = scanPosition;
                int matched = 0;
                while (matched < patternLength && receiveBuffer[index] == pattern[matched]) {
                    index = WrapIndex(index, 1);
                    matched++;
                }
                if (matched == patternLength) {
                    // index is already past the pattern, so the pattern length is subtracted to
                    // get the record alone.
                    int length = WrapIndex(index, -readPosition) - patternLength;
                    result = new byte[length];
                    CopyFromBuffer(result, length);
                    scanPosition = index;
                    found = true;
                    break;
                }
                step = 1;
            }
            return result;
        }
        /// <summary>
        /// Returns start+offset, wrapped, only if at least needed unread bytes lie between it and
        /// writePosition; otherwise -1. With needed 0 it always returns the index.
        /// </summary>
        protected int FindMatchIndex(int start, int offset, int needed) {
            int index = WrapIndex(start, offset);
            return WrapIndex(writePosition, -index) >= needed ? index : -1;
        }
        /// <summary>
        /// Correct only for offsets within one buffer length either way, since it wraps once.
        /// </summary>
        protected int WrapIndex(int position, int offset) {
            int index = position + offset;
            if (index < 0) {
                index += receiveBuffer.Length;
            }
            else if (index >= receiveBuffer.Length) {
                index -= receiveBuffer.Length;
            }
            return index;
        }
        /// <summary>
        /// Either CR (13) or LF (10) ends a line, and the terminator is not part of the result. The
        /// terminator is remembered so ProcessIncoming can drop the LF of a CR LF pair before the
        /// next record.
        /// </summary>
        protected byte[] ReadLine() {
            int next;
            int step = 0;
            byte[] line = null;
            while ((next = FindMatchIndex(scanPosition, step, 1)) != -1) {
                scanPosition = next;
                int value = receiveBuffer[scanPosition];
                if (value == 10 || value == 13) {
                    scanPosition = WrapIndex(scanPosition, 1);
                    int length = WrapIndex(scanPosition, -readPosition) - 1;
                    line = new byte[length];
                    CopyFromBuffer(line, length);
                    lastLineTerminator = value;
                    break;
                }
                step = 1;
            }
            return line;
        }
        /// <summary>
        /// With a delimiter set, data is released only once the size limit is reached. With an
        /// empty delimiter, everything buffered is returned at once.
        /// </summary>
        protected byte[] ReadAvailable() {
            byte[] chunk;
            int size = GetMaxBufferSize();
            if (GetMaxLength() > 0) {
                size = Math.Min(GetMaxLength(), size);
            }
            if (WrapIndex(writePosition, -readPosition) >= size) {
                chunk = new byte[size];
                CopyFromBuffer(chunk, size);
                scanPosition = WrapIndex(readPosition, size);
                return chunk;
            }
            if (rateInfo.Data.Length == 0) {
                int available = WrapIndex(writePosition, -readPosition);
                chunk = new byte[available];
                CopyFromBuffer(chunk, available);
                scanPosition = writePosition;
                return chunk;
            }
            return null;
        }
        /// <summary>
        /// Returns contiguous free space only, up to the array end, not the total free space. One
        /// slot is held back so writePosition never lands on readPosition.
        /// </summary>
        protected int GetFreeSpace() {
            int free;
            if (writePosition < readPosition) {
                free = readPosition - writePosition - 1;
            }
            else {
                free = receiveBuffer.Length - writePosition;
                if (readPosition == 0) {
                    free--;
                }
            }
            return free;
        }
        protected bool HasBufferedData() {
            return readPosition != writePosition;
        }
        protected bool GetCodePageFlag() {
            lock (syncRoot) {
                return connectionState == 1;
            }
        }
        /// <summary>
        /// The handler is released only in states other than 0 and 2; in those two states it is
        /// just dropped.
        /// </summary>
        protected void ClearHandler() {
            lock (syncRoot) {
                if (activeHandler != null) {
                    if (connectionState != 0 && connectionState != 2) {
                        activeHandler.Release();
                    }
                    activeHandler = null;
                    overflowBuffer = null;
                    overflowPending = useDirectBuffer = false;
                }
                OnHandlerCleared();
            }
        }
        protected void FinishDisconnect() {
            if (disconnectMode == 0) {
                NetworkHelpers.EnsureNotNull(syncRoot);
            }
            Host.UpdateTimeout(0);
            OnErrorSet(null);
            if (connectedSocket != null) {
                OnClosed();
            }
        }
        protected void HandleError(HttpOpsException error) {
            // Only the first error during a waiting disconnect is recorded on the host.
            if (disconnectMode == 0 && ((ConfigurableBase) Host).lastError == null) {
                ((ConfigurableBase) Host).lastError = error;
            }
            OnErrorSet(error);
            NetworkHelpers.EnsureNotNull(syncRoot);
        }
        /// <summary>
        /// Throttle: waits on the host while the measured rate exceeds startTicks. A rate of -1
        /// means no limit is set.
        /// </summary>
        protected void GetEncodingName() {
            long rate = GetCurrentRate();
            if (rate >= 0) {
                while (rate > startTicks) {
                    Host.WaitRemaining();
                    rate = GetCurrentRate();
                }
            }
        }
        /// <summary>
        /// Incoming bytes go to an attached handler instead of the ring; count is zeroed so
        /// writePosition does not move. When the handler was detached with overflowPending,
        /// buffered overflow bytes are copied into the ring. A zero count on an open connection
        /// marks state 2, the remote side closed. Exceptions are swallowed so a failing handler or
        /// host does not break the receive path.
        /// </summary>
        protected void CommitWrite(int count) {
            try {
                if (count > 0) {
                    if (activeHandler != null) {
                        if (useDirectBuffer) {
                            activeHandler.Write(receiveBuffer, readPosition, count);
                            useDirectBuffer = false;
                        }
                        else {
                            activeHandler.Write(overflowBuffer, 0, count);
                        }
                        count = 0;
                    }
                    if (overflowPending) {
                        if (overflowBuffer != null) {
                            Array.Copy(overflowBuffer, 0, receiveBuffer, writePosition, count);
                        }
                        else {
                            count = 0;
                        }
                        overflowPending = false;
                        activeHandler = null;
                        overflowBuffer = null;
                    }
                    if (activeHandler == null) {
                        Host.SendBytes(1, receiveBuffer, writePosition, count);
                    }
                    writePosition = WrapIndex(writePosition, count);
                    hasPendingWrite = true;
                }
                else if (connectionState != 0) {
                    connectionState = 2;
                }
                RequestProcessing();
            }
            catch {
            }
        }
        /// <summary>
        /// Drains complete records from the ring to OnDataReceived. It is not reentrant, and it
        /// runs only on the host's master thread when one is set. The loop stops if connectedSocket
        /// is replaced while the callback runs.
        /// </summary>
        private void ProcessIncoming(bool process) {
            if (process && connectionState == 0) {
                return;
            }
            if (isProcessing || (Host.masterThread != null && (object) CultureNameProvider.Lookup(99, '"') != (object) Host.masterThread)) {
                NetworkHelpers.EnsureNotNull(syncRoot);
                return;
            }
            isProcessing = true;
            try {
                object socket = connectedSocket;
                while (socket == (object) connectedSocket) {
                    if (lastLineTerminator != -1) {
                        if (!HasBufferedData()) {
                            break;
                        }
                        // After a CR terminator, a directly following LF is skipped so CR LF
                        // yields a single line.
                        if (lastLineTerminator == 13 && receiveBuffer[scanPosition] == 10) {
                            readPosition = scanPosition = FindMatchIndex(scanPosition, 1, 0);
                        }
                        lastLineTerminator = -1;
                    }
                    if (!processingEnabled) {
                        break;
                    }
                    byte[] data = null;
                    bool complete = false;
                    if (HasBufferedData()) {
                        // Record type precedence is a line when GetKeepAlive is on, then the
                        // delimiter, then fixed-size or all available data.
                        if (GetKeepAlive()) {
                            data = ReadLine();
                            complete = data != null;
                        }
                        if (data == null && rateInfo.Data.Length != 0) {
                            data = ReadUntilPattern(rateInfo.Data, ref complete);
                        }
                        if (data == null) {
                            data = ReadAvailable();
                        }
                    }
                    if (data == null) {
                        // Once the remote side has closed, leftover partial data is discarded so
                        // the disconnect can complete.
                        if (process && connectionState == 2) {
                            readPosition = scanPosition = writePosition;
                        }
                        break;
                    }
                    // Consumes the record along with its terminator, because scanPosition already
                    // sits past it.
                    readPosition = scanPosition;
                    Host.UpdateTimeout(data.Length);
                    OnDataReceived(data, complete);
                }
            }
            finally {
                isProcessing = false;
                // A persistent connection with a pending close is closed only once everything
                // buffered has been handed out.
                if (isPersistent && pendingClose && !HasBufferedData()) {
                    pendingClose = false;
                    Disconnect(false, false);
                }
            }
            if (process && connectionState == 2 && !HasBufferedData()) {
                ClearHandler();
                OnDisconnected(lastError2);
                lastError2 = null;
            }
            if (process && connectionState == 1) {
                OnStartReceive();
            }
        }
        /// <summary>
        /// Average bytes per second since the window start, with the window reset after 60 s.
        /// Example: 30000 bytes over 1500 ms gives 20000. Returns -1 when startTicks is not
        /// positive, and 0 when no time has passed.
        /// </summary>
        private long GetCurrentRate() {
            lock (syncRoot) {
                long now = DateTimeUtility.GetUnixTimeMilliseconds();
                if (now - rateWindowStart > 60000) {
                    rateInfo.Timestamp = now;
                    rateWindowStart = now;
                    bytesPerSecond = 0;
                }
                if (startTicks <= 0) {
                    return -1;
                }
                if (now - rateInfo.Timestamp <= 0) {
                    return 0;
                }
                if (bytesPerSecond < 0) {
                    bytesPerSecond = 0;
                }
                return (long) (bytesPerSecond / ((now - rateInfo.Timestamp) / 1000.0));
            }
        }
        protected virtual bool TryReadChunk() {
            throw new System.NotSupportedException();
        }
        protected virtual void OnDisconnecting() {
            throw new System.NotSupportedException();
        }
        protected virtual void OnHandlerCleared() {
            throw new System.NotSupportedException();
        }
        public virtual void OnStartReceive() {
            throw new System.NotSupportedException();
        }
        public virtual void SendImpl(byte[] buffer, int offset, int count, int flags, bool blocking) {
            throw new System.NotSupportedException();
        }
        public virtual void OnErrorSet(HttpOpsException error) {
        }
        public virtual void OnDisconnected(HttpOpsException error) {
        }
        public virtual void OnDataReceived(byte[] data, bool complete) {
        }
        public virtual void OnFailure(HttpOpsException error) {
        }
        public virtual void OnClosed() {
        }
        public virtual void OnWouldBlock() {
        }
        public virtual void OnSendReady(int size, byte[] data) {
        }
        /// <summary>
        /// Copies only as much as fits contiguously and returns that count. The caller must resend
        /// the rest.
        /// </summary>
        public int ReadInto(byte[] buffer, int offset, int length) {
            int count = Math.Min(length, GetFreeSpace());
            Array.Copy(buffer, offset, receiveBuffer, writePosition, count);
            Host.SendBytes(1, buffer, offset, count);
            writePosition = WrapIndex(writePosition, count);
            RequestProcessing();
            return count;
        }
        public void SendWithSize(byte[] buffer, int offset, int count, int flags, int size) {
            SendImpl(buffer, offset, count, flags, true);
            chunkSize = size;
        }
        public void SendWithChunkSize(byte[] data) {
            OnSendReady(chunkSize, data);
        }
        public void OnErrorRaised(HttpOpsException error) {
        }
        public void Reset() {
        }
        public void DetachHandler(bool closeConnection) {
            lock (syncRoot) {
                overflowPending = true;
                useDirectBuffer = false;
                activeHandler = null;
                NetworkHelpers.EnsureNotNull(syncRoot);
            }
            if (closeConnection && isClosing) {
                connectionState = 2;
            }
        }
        public void FlushHost() {
            Host.WaitRemaining();
        }
        public IChannelHandler GetHandler() {
            return activeHandler;
        }
        public void SetIsClosing(bool value) {
            isClosing = value;
        }
        public bool GetIsClosing() {
            return isClosing;
        }
        public void SetIsBlocked(bool value) {
            isBlocked = value;
        }
        public bool GetIsBlocked() {
            return isBlocked;
        }
        /// <summary>
        /// Switches the socket to blocking and routes received data to handler. Data can go
        /// straight from the ring only when nothing has been written yet. Otherwise the 20480-byte
        /// overflowBuffer is used and receiving restarts.
        /// </summary>
        public void AttachHandler(IChannelHandler handler) {
            TripleDesCipher.SetSocketBlocking<Socket>(connectedSocket, true, 271, 295);
            overflowBuffer = new byte[20480];
            useDirectBuffer = !hasPendingWrite;
            overflowPending = false;
            activeHandler = handler;
            activeHandler.Bind(this);
            if (hasPendingWrite) {
                isProcessing = false;
                OnStartReceive();
            }
        }
        /// <summary>
        /// Holds the lock while waiting for a blocked handler to release itself, then restores the
        /// configured blocking mode.
        /// </summary>
        public void ClearAndRestoreBlocking() {
            lock (syncRoot) {
                if (activeHandler != null) {
                    if (isBlocked) {
                        activeHandler.Release();
                    }
                    else {
                        activeHandler = null;
                        overflowPending = true;
                        useDirectBuffer = false;
                    }
                }
                while (activeHandler != null) {
                    Host.WaitRemaining();
                }
            }
            if (connectedSocket != null) {
                connectedSocket.Blocking = blockingMode;
            }
        }
        public bool GetHasPendingWrite() {
            return hasPendingWrite;
        }
        public void SetHasPendingWrite(bool value) {
            hasPendingWrite = value;
        }
        protected TimedSession Host;
        protected Socket connectedSocket;
        protected Socket baseSocket;
        protected bool wouldBlock;
        protected bool blockingMode;
        protected int chunkSize;
        protected bool processingEnabled;
        protected byte[] receiveBuffer;
        protected int readPosition;
        protected int scanPosition;
        protected int writePosition;
        protected int connectionState;
        protected bool hasPendingWrite;
        protected bool isShutdown;
        protected System.Threading.Thread workerThread;
        protected HttpOpsException lastError2;
        protected bool isPersistent;
        protected bool pendingClose;
        protected bool isSuspended;
        protected bool isEnabled;
        private int disconnectMode;
        private bool isPaused;
        private bool isDrained;
        private bool isAborted;
        private int lastLineTerminator;
        protected long bytesPerSecond;
        protected long rateWindowStart;
        private bool isProcessing;
        private bool isClosing;
        private bool isBlocked;
        protected bool useDirectBuffer;
        protected bool overflowPending;
        protected IChannelHandler activeHandler;
        protected byte[] overflowBuffer;
        internal static char[] SeparatorChars;
        private DateTimeUtility.TimestampBuffer rateInfo;
        internal bool isDetached;
        internal int retryCount;
        internal int connectTimeout;
        internal bool isAsync;
        internal System.AsyncCallback completionCallback;
    }
}
