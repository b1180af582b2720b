/*
 * Buffers incoming socket bytes in a circular array and cuts them into pieces that are handed to
 * OnDataReceived, either as CR/LF lines when the Secure flag is set, at the bytes held in
 * pendingData, or at a size cap. Incoming bytes enter through ReadBuffered, ReadChunk or
 * ConfirmRead, which advance writeIndex; ProcessBuffer then consumes from markerStart, with
 * scanIndex as the search cursor kept between passes. The field stage drives the connection life
 * cycle (0 idle, 1 reached by the subclass, 2 after a read of zero or fewer bytes), through
 * ConnectCore, ResetState, OnStart and OnDisconnected. Outgoing bytes go through Transmit, either
 * to the subclass hook OnSend or to an attached IBinaryStream handler. Many accessors take the
 * lock on syncObject from SessionBase.
 */
using MelmeTro;
using MelmeTro.includes;
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace QuadeRix
{
    /// <summary>
    /// Base for socket sessions. Subclasses must override OnBeginConnect, OnReset, OnStart and
    /// OnSend wherever those paths run, because the base versions throw NotSupportedException. The
    /// remaining hooks do nothing by default.
    /// </summary>
    internal abstract class SocketConnectionBase : SessionBase, IBufferProcessor
    {
        /// <summary>
        /// Status and error codes. Those thrown in this class are passed as the code of a
        /// ConnectionException.
        /// </summary>
        public const int StateClosed = 100;

        public const int StateConnecting = 101;
        public const int StateConnected = 102;
        public const int ErrorAlreadyConnected = 104;
        public const int ErrorSendFailed = 106;
        public const int ErrorWouldBlock = 135;
        public const int ProgressStarted = 5001;
        public const int ProgressFinished = 5002;
        private const int BaseErrorCode = 1000;
        public const int ErrorAlreadyConnecting = 1105;

        public const int ErrorNotConnected = 1117;
        public const int ErrorActionRejected = 1119;
        public const int ErrorRemoteDropped = 1120;

        public const int DefaultPollInterval = 15;

        public const long IdleTimeoutMs = 60000L;

        protected const int StepRead = 0;

        protected const int StepWrite = 1;

        protected const int PhaseZero = 0;

        protected const int PhaseOne = 1;

        protected const int PhaseTwo = 2;

        /// <summary>
        /// Session that receives the traffic log (RecordData), piece-size notices (CheckTimeout)
        /// and wait calls (WaitRemaining). It also supplies timeoutSeconds, masterThread and
        /// lastError.
        /// </summary>
        protected ExpectSession protocol;

        protected Socket socket;

        /// <summary>
        /// Socket handed in by the constructor or ReplaceSocket. It is kept apart from socket,
        /// which SetSocket assigns.
        /// </summary>
        protected Socket pendingSocket;

        /// <summary>
        /// Grants one non-forced Transmit. Transmit clears it again, and ConnectCore clears it at
        /// the start of a connect.
        /// </summary>
        protected bool operationAllowed;

        /// <summary>
        /// Passed as the force argument by SendWithCheck. Cancel also writes it back to
        /// socket.Blocking.
        /// </summary>
        protected bool isBlocking;

        protected int savedArgument;

        /// <summary>
        /// When false, ProcessBuffer stops before delivering any piece. The bytes stay buffered
        /// until the flag is set again.
        /// </summary>
        protected bool receiveEnabled;

        /// <summary>
        /// Circular receive buffer. One slot is always left free, so writeIndex == markerStart
        /// means the buffer is empty.
        /// </summary>
        protected byte[] buffer;

        /// <summary>
        /// Start of the bytes not yet delivered. Each delivered piece moves it to scanIndex.
        /// </summary>
        protected int markerStart;

        /// <summary>
        /// Search cursor between markerStart and writeIndex. It stays put after a failed search, so
        /// the next pass resumes there instead of rescanning.
        /// </summary>
        protected int scanIndex;

        /// <summary>
        /// Position where the next received byte is stored.
        /// </summary>
        protected int writeIndex;

        /// <summary>
        /// 0 means no connection. ConnectCore waits for the subclass to set 1. ConfirmRead sets 2
        /// when a read returns zero or fewer bytes; once the buffer drains, ProcessBuffer then
        /// resets and reports the disconnect.
        /// </summary>
        protected int stage;

        /// <summary>
        /// Set by ConfirmRead once a read is recorded. AttachHandler uses it to choose the
        /// handler's first data source.
        /// </summary>
        protected bool hasConnected;

        protected bool canSend;

        protected Thread workerThread;

        /// <summary>
        /// Error passed to OnDisconnected. ProcessBuffer clears it after reporting a remote drop.
        /// </summary>
        protected ConnectionException lastError3;

        protected bool reconnectRequested;

        protected bool reconnectPending;

        protected bool keepAlive;

        protected bool isActive;

        private bool closeOnError;

        private bool keepOpen;

        /// <summary>
        /// Largest piece ProcessBuffer delivers without a delimiter. SetReceiveLimit clamps it
        /// below buffer.Length.
        /// </summary>
        private int receiveLimit;

        protected long idleStart;

        /// <summary>
        /// Compared against GetTransferRate in DrainIdle. A value of zero or less makes
        /// GetTransferRate return -1, which disables the waiting.
        /// </summary>
        private long expectedTimeout;

        private long rateStart;

        protected long sampleStart;

        /// <summary>
        /// Re-entrancy guard. Callbacks from OnDataReceived may call setters that call ProcessAll,
        /// and this flag makes those nested calls return instead of starting a second loop.
        /// </summary>
        private bool processing;

        /// <summary>
        /// Delimiter used by MatchDelimiter. An empty array turns delimiter splitting off, and
        /// ReadAvailable then delivers whatever is buffered.
        /// </summary>
        private byte[] pendingData;

        private bool stopRequested;

        /// <summary>
        /// True when the next ConfirmRead should pass the handler the bytes already in buffer at
        /// markerStart rather than handlerBuffer.
        /// </summary>
        protected bool wantsSend;

        /// <summary>
        /// Set when a handler is detached mid-transfer. The next ConfirmRead then copies
        /// handlerBuffer into the main buffer and clears the handler fields.
        /// </summary>
        protected bool transferring;

        protected IBinaryStream currentHandler;

        protected byte[] handlerBuffer;

        /// <summary>
        /// The Secure bit switches ProcessBuffer to CR/LF line splitting. The Retained bit lets
        /// ResetTransfer(true) move stage to 2.
        /// </summary>
        private IdocSegment.SocketFlags2 flags;

        internal int clientId;

        internal int lastStatus;

        internal bool debugEnabled;

        /// <summary>
        /// When positive, MatchDelimiter and ReadAvailable use the smaller of this and receiveLimit
        /// as the piece cap.
        /// </summary>
        internal int Pl;

        /// <summary>
        /// Terminator (13 or 10) of the last line delivered, or -1. ProcessBuffer uses it to skip
        /// the LF of a CRLF pair that arrives in a later chunk.
        /// </summary>
        internal int lineTerminator;

        /// <summary>
        /// The new socket is stored only as pendingSocket. socket stays null until SetSocket is
        /// called, so HasNoSocket is true right after construction.
        /// </summary>
        public SocketConnectionBase(ExpectSession session, Socket newSocket, object state) : base(state)
        {
            flags = new IdocSegment.SocketFlags2();
            protocol = null;
            socket = null;
            pendingSocket = null;
            operationAllowed = false;
            isBlocking = true;
            savedArgument = 0;
            receiveEnabled = true;
            buffer = null;
            markerStart = 0;
            scanIndex = 0;
            writeIndex = 0;
            stage = 0;
            hasConnected = false;
            canSend = false;
            workerThread = null;
            lastError3 = null;
            reconnectRequested = false;
            reconnectPending = false;
            keepAlive = false;
            isActive = true;
            closeOnError = false;
            keepOpen = false;
            bool secure = false;
            flags.Secure = secure;
            // Default piece cap of 2048 bytes when no delimiter matches earlier.
            receiveLimit = 2048;
            this.Pl = 0;
            this.lineTerminator = -1;
            idleStart = 0L;
            expectedTimeout = 0L;
            rateStart = 0L;
            sampleStart = 0L;
            processing = false;
            pendingData = SessionBase.emptyBytes;
            bool retain = false;
            flags.Retained = retain;
            stopRequested = false;
            wantsSend = false;
            transferring = false;
            currentHandler = null;
            handlerBuffer = null;
            protocol = session;
            pendingSocket = newSocket;
            // 65537 slots with one kept free gives at most 65536 unconsumed bytes. That is why
            // SetReceiveLimit clamps to buffer.Length - 1.
            buffer = new byte[65537];
        }

        /// <summary>
        /// Closes the current connection through ConnectCore(false, false) before swapping sockets,
        /// so ResetState and OnDisconnected run against the old one.
        /// </summary>
        public void ReplaceSocket(object newSocket)
        {
            ConnectCore(false, false);
            socket = null;
            pendingSocket = (Socket)newSocket;
        }

        public void SetSocket(object value)
        {
            socket = (Socket)value;
        }
        public object GetSocket()
        {
            object result = socket;
            return result;
        }

        public bool HasNoSocket()
        {
            bool result = socket == null;
            return result;
        }
        public bool IsReceiveEnabled()
        {
            bool result;
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                result = receiveEnabled;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }
        /// <summary>
        /// Turning reception back on immediately processes whatever piled up while it was off.
        /// </summary>
        public void SetReceiveEnabled(bool value)
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                receiveEnabled = value;
                bool check = !value;
                if (!check)
                {
                    this.ProcessAll();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }
        public bool GetCloseOnError()
        {
            bool result = closeOnError;
            return result;
        }

        public void SetCloseOnError(bool value)
        {
            closeOnError = value;
        }

        public bool GetKeepOpen()
        {
            bool result = keepOpen;
            return result;
        }

        public void SetKeepOpen(bool value)
        {
            keepOpen = value;
        }

        public bool GetSecureFlag()
        {
            bool result = flags.Secure;
            return result;
        }

        /// <summary>
        /// Changing the splitting mode reprocesses the buffered bytes under the new rule while
        /// reception is enabled. The setters for pendingData, receiveLimit and Pl below do the
        /// same.
        /// </summary>
        public void SetSecureFlag(bool value)
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                bool secure = value;
                flags.Secure = secure;
                bool check = !receiveEnabled;
                if (!check)
                {
                    this.ProcessAll();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }
        public byte[] GetPendingData()
        {
            Array result;
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                result = pendingData;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return (byte[])result;
        }
        public void SetPendingData(byte[] value)
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                pendingData = value;
                bool check = !receiveEnabled;
                if (!check)
                {
                    this.ProcessAll();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }
        public int GetReceiveLimit()
        {
            int result;
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                result = receiveLimit;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        public void SetReceiveLimit(int value)
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                // Example: with the 65537-byte buffer, a request for 70000 becomes 65536. A larger
                // cap could never be reached, because the buffer cannot hold more.
                bool check = value < buffer.Length;
                if (!check)
                {
                    value = buffer.Length - 1;
                }
                receiveLimit = value;
                check = !receiveEnabled;
                if (!check)
                {
                    this.ProcessAll();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }
        public int GetPosition()
        {
            int result;
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                result = this.Pl;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }
        public void SetPosition(int value)
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                this.Pl = value;
                bool check = !receiveEnabled;
                if (!check)
                {
                    this.ProcessAll();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }
        public bool IsReconnectRequested()
        {
            bool result = reconnectRequested;
            return result;
        }

        /// <summary>
        /// Clears reconnectPending so that a request only takes effect once the pending flag is set
        /// again.
        /// </summary>
        public void RequestReconnect(bool value)
        {
            reconnectPending = false;
            reconnectRequested = value;
        }

        public void SetKeepAlive(bool value)
        {
            keepAlive = value;
        }

        public int GetSavedArgument()
        {
            int result = savedArgument;
            return result;
        }

        public bool GetStatusFlag()
        {
            bool result = flags.Status;
            return result;
        }

        public void SetStatusFlag(bool value)
        {
            bool status = value;
            flags.Status = status;
        }

        public long GetExpectedTimeout()
        {
            long result = expectedTimeout;
            return result;
        }

        public void SetExpectedTimeout(long value)
        {
            expectedTimeout = value;
        }

        public bool IsActive()
        {
            bool result = isActive;
            return result;
        }

        public void SetActive(bool value)
        {
            isActive = value;
        }
        /// <summary>
        /// Sets the three splitting parameters together, without the lock and without reprocessing
        /// the buffer.
        /// </summary>
        public void SetBufferState(byte[] delimiter, int limit, bool enabled)
        {
            pendingData = delimiter;
            receiveLimit = limit;
            receiveEnabled = enabled;
        }

        /// <summary>
        /// Copies at most GetFreeSpace bytes, which only counts the contiguous free run, and
        /// returns how many bytes were taken. The caller must offer the rest again.
        /// </summary>
        public int ReadBuffered(byte[] data, int offset, int count)
        {
            int copied = Math.Min(count, GetFreeSpace());
            Array.Copy(data, offset, buffer, writeIndex, copied);
            // Tag 1 is used for incoming bytes throughout this class, and Transmit uses 0 for
            // outgoing ones.
            protocol.RecordData(1, data, offset, copied);
            writeIndex = WrapIndex(writeIndex, copied);
            // Runs ProcessBuffer without notify, so stage changes are not acted on here. ReadChunk
            // differs only in using ProcessAll.
            ProcessPending();
            int result = copied;
            return result;
        }

        public void ProcessPending()
        {
            this.ProcessBuffer(false);
        }

        public void ProcessAll()
        {
            this.ProcessBuffer(true);
        }
        /// <summary>
        /// A connect request is refused while socket is set. The code is 104 if the socket reports
        /// Connected, otherwise 1105 because an attempt is still in progress.
        /// </summary>
        public void Connect(bool connect)
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                bool check = !connect || socket == null;
                if (!check)
                {
                    check = !socket.Connected;
                    if (!check)
                    {
                        throw new ConnectionException(104, "Already connected. If you want to reconnect, close the current connection first.");
                    }
                    throw new ConnectionException(ErrorAlreadyConnecting, "Already connecting. If you want to reconnect, close the current connection first.");
                }
                // A nonzero protocol.timeoutSeconds selects blocking mode, where ConnectCore waits
                // for the connection to come up.
                ConnectCore(connect, !(protocol.timeoutSeconds == 0));
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// With connect true, starts the subclass connect and, in blocking mode, waits until stage
        /// reaches 1. With connect false, it tears down an existing socket and reports the
        /// disconnect.
        /// </summary>
        public void ConnectCore(bool connect, bool blocking)
        {
            bool check = !connect;
            if (!check)
            {
                // blockingMode 0 is blocking and 1 is non-blocking. Disconnect and HandleError
                // test for 0.
                base.blockingMode = blocking ? 0 : 1;
                operationAllowed = false;
                try
                {
                    this.OnBeginConnect();
                    check = !(base.blockingMode == 0);
                    if (!check)
                    {
                        // Waits until the subclass sets stage to 1. If socket becomes null
                        // meanwhile, the remote side dropped the attempt and the wait ends with
                        // code 1120.
                        while (!GetSignatureAlgorithm())
                        {
                            check = !(socket == null);
                            if (!check)
                            {
                                throw new ConnectionException(ErrorRemoteDropped, "Connection dropped by remote host.");
                            }
                            protocol.WaitRemaining();
                        }
                    }
                }
                catch (ConnectionException ex)
                {
                    ConnectionException error = ex;
                    int currentStage = stage;
                    // Read before ResetState, because OnReset may clear the buffer indices.
                    // OnDisconnected is reported only if the remote had already closed (stage 2)
                    // while unread bytes remained.
                    bool hadData = currentStage == 2 && GetSyncObject();
                    ResetState();
                    check = !hadData;
                    if (!check)
                    {
                        OnDisconnected(lastError3);
                    }
                    throw error;
                }
            }
            else
            {
                // Closing without a socket does nothing, so repeated closes call OnDisconnected
                // only once per socket.
                check = socket != null;
                if (check)
                {
                    ResetState();
                    OnDisconnected(lastError3);
                }
            }
        }

        public void Send(byte[] data)
        {
            SendWithCheck(data, 0, data.Length);
        }

        /// <summary>
        /// Checks for a socket under the lock but sends outside it. Passing isBlocking as force
        /// means a blocking session never hits the would-block check.
        /// </summary>
        public void SendWithCheck(byte[] data, int offset, int count)
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                bool check = !(socket == null);
                if (!check)
                {
                    throw new ConnectionException(ErrorNotConnected, "Action impossible while not connected.");
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            Transmit(data, offset, count, 1, isBlocking);
        }

        public void SendRaw(byte[] data, int offset, int count, int mode)
        {
            Transmit(data, offset, count, mode, true);
        }
        /// <summary>
        /// Unless forced, a send needs operationAllowed. Consuming it lets exactly one non-forced
        /// send through per grant, and any further one throws code 135.
        /// </summary>
        public void Transmit(byte[] data, int offset, int count, int mode, bool force)
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            bool check;
            try
            {
                check = operationAllowed || force;
                if (!check)
                {
                    throw new ConnectionException(SocketConnectionBase.ErrorWouldBlock, "Operation would block.");
                }
                operationAllowed = false;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            // Logged before dispatch, so the bytes are recorded even if OnSend or the handler then
            // throws.
            protocol.RecordData(0, data, offset, count);
            // An attached handler takes over the outgoing stream. OnSend is used only when none is
            // set.
            check = currentHandler != null;
            if (!check)
            {
                OnSend(data, offset, count, mode, force);
            }
            else
            {
                currentHandler.WriteData(data, offset, count, mode);
            }
        }

        /// <summary>
        /// Copies length bytes starting at markerStart, splitting the copy at the end of the array
        /// when needed. Example: array length 65537, markerStart 65530, length 10 gives 7 bytes
        /// from the end and then 3 from index 0.
        /// </summary>
        protected void CopyFromBuffer(byte[] target, int length)
        {
            bool check = writeIndex <= markerStart;
            if (!check)
            {
                Array.Copy(buffer, markerStart, target, 0, length);
            }
            else
            {
                // Reaching this branch means the data may wrap. A single copy is enough only if
                // the piece ends before the array end.
                check = markerStart + length > buffer.Length;
                if (!check)
                {
                    Array.Copy(buffer, markerStart, target, 0, length);
                }
                else
                {
                    Array.Copy(buffer, markerStart, target, 0, buffer.Length - markerStart);
                    int rest = length - (buffer.Length - markerStart);
                    Array.Copy(buffer, 0, target, buffer.Length - markerStart, rest);
                }
            }
        }

        /// <summary>
        /// Searches from scanIndex for the delimiter or the size cap. It returns the bytes before
        /// the delimiter (found set to true), exactly cap bytes (found left false), or null when
        /// neither is available yet. Example: buffer "ab\r\n", markerStart 0, delimiter "\r\n":
        /// positions 0 and 1 fail, position 2 matches, index ends at 4, and length 4 - 0 - 2 = 2
        /// yields "ab" with scanIndex at 4.
        /// </summary>
        protected byte[] MatchDelimiter(byte[] delimiter, ref bool found)
        {
            int next = scanIndex;
            int step = 0;
            int delimiterLength = delimiter.Length;
            object result = null;
            int limit = this.GetReceiveLimit();
            // Pl caps the piece only when positive, and then only if it is smaller than
            // receiveLimit.
            bool check = GetPosition() <= 0;
            if (!check)
            {
                limit = Math.Min(GetPosition(), limit);
            }
            // The first step is 0, so the position left by the previous search is tested again. A
            // candidate is tested only when at least delimiter.Length bytes follow it.
            while ((next = AdvanceIndex(scanIndex, step, delimiterLength)) != -1)
            {
                scanIndex = next;
                // Once the cursor is exactly limit bytes past markerStart without a match, those
                // bytes are cut off undelimited. This check runs before the delimiter test at that
                // position.
                check = limit <= 0 || WrapIndex(scanIndex, -markerStart) != limit;
                if (!check)
                {
                    result = new byte[limit];
                    CopyFromBuffer((byte[])result, limit);
                    break;
                }
                int index = scanIndex;
                int matched;
                // Compares with wrap-around so a delimiter that straddles the array end still
                // matches.
                for (matched = 0; matched < delimiterLength && buffer[index] == delimiter[matched]; matched++)
                {
                    index = WrapIndex(index, 1);
                }
                check = matched != delimiterLength;
                if (!check)
                {
                    // index points just past the delimiter. Its distance from markerStart minus
                    // the delimiter length leaves the delimiter out of the piece, and
                    // ProcessBuffer then drops it by moving markerStart to scanIndex.
                    int length = WrapIndex(index, -markerStart) - delimiterLength;
                    result = new byte[length];
                    CopyFromBuffer((byte[])result, length);
                    scanIndex = index;
                    found = true;
                    break;
                }
                step = 1;
            }
            return (byte[])result;
        }

        /// <summary>
        /// Returns index + step, wrapped, if at least required bytes lie between it and writeIndex,
        /// and -1 otherwise. With required 0 it always returns the next position.
        /// </summary>
        protected int AdvanceIndex(int index, int step, int required)
        {
            int next = WrapIndex(index, step);
            int result = WrapIndex(writeIndex, -next) >= required ? next : -1;
            return result;
        }

        /// <summary>
        /// Handles a single wrap only, so delta must be within one array length. Example with 65537
        /// slots: WrapIndex(65530, 10) = 3 and WrapIndex(5, -10) = 65532. WrapIndex(writeIndex,
        /// -markerStart) is the count of unconsumed bytes.
        /// </summary>
        protected int WrapIndex(int index, int delta)
        {
            int value = index + delta;
            bool check = value >= 0;
            if (!check)
            {
                value += buffer.Length;
            }
            else
            {
                check = value < buffer.Length;
                if (!check)
                {
                    value -= buffer.Length;
                }
            }
            int result = value;
            return result;
        }

        /// <summary>
        /// Returns the bytes before the first CR or LF, leaves scanIndex just past that byte and
        /// records which one ended the line. It returns null if neither byte is buffered yet. No
        /// size cap applies in this mode.
        /// </summary>
        protected byte[] GenerateKeyParameters()
        {
            int next = scanIndex;
            int step = 0;
            Array line = null;
            while ((next = AdvanceIndex(scanIndex, step, 1)) != -1)
            {
                scanIndex = next;
                int current = buffer[scanIndex];
                bool check = current != 10 && current != 13;
                if (!check)
                {
                    scanIndex = WrapIndex(scanIndex, 1);
                    // Example: "hi\n" at markerStart 0 finds 10 at index 2, moves scanIndex to 3
                    // and gives length 3 - 0 - 1 = 2.
                    int length = WrapIndex(scanIndex, -markerStart) - 1;
                    line = new byte[length];
                    CopyFromBuffer((byte[])line, length);
                    this.lineTerminator = current;
                    break;
                }
                step = 1;
            }
            return (byte[])line;
        }

        /// <summary>
        /// Fallback when no delimiter or line split applies. It returns exactly cap bytes if that
        /// many are buffered; without a delimiter it returns everything buffered; otherwise it
        /// returns null and waits for more data.
        /// </summary>
        protected byte[] ReadAvailable()
        {
            byte[] data;
            int limit = this.GetReceiveLimit();
            bool check = GetPosition() <= 0;
            if (!check)
            {
                limit = Math.Min(GetPosition(), limit);
            }
            // Same cap rule as MatchDelimiter: receiveLimit, reduced to Pl when Pl is positive and
            // smaller.
            check = WrapIndex(writeIndex, -markerStart) < limit;
            if (!check)
            {
                data = new byte[limit];
                CopyFromBuffer(data, limit);
                scanIndex = WrapIndex(markerStart, limit);
            }
            else
            {
                // A delimiter is set but has not arrived, so the partial data is held back instead
                // of being delivered early.
                check = !(pendingData.Length == 0);
                if (!check)
                {
                    int available = WrapIndex(writeIndex, -markerStart);
                    data = new byte[available];
                    CopyFromBuffer(data, available);
                    scanIndex = writeIndex;
                }
                else
                {
                    data = null;
                }
            }
            return data;
        }

        /// <summary>
        /// Free contiguous space at writeIndex, so one Array.Copy can fill it. Example: markerStart
        /// 100 and writeIndex 65000 gives 537 up to the array end; markerStart 100 and writeIndex
        /// 50 gives 49.
        /// </summary>
        protected int GetFreeSpace()
        {
            int space;
            bool check = writeIndex < markerStart;
            if (!check)
            {
                space = buffer.Length - writeIndex;
                check = markerStart != 0;
                if (!check)
                {
                    // When markerStart is 0, filling to the end would wrap writeIndex onto
                    // markerStart and make a full buffer look empty.
                    space--;
                }
            }
            else
            {
                space = markerStart - writeIndex - 1;
            }
            int result = space;
            return result;
        }

        /// <summary>
        /// True when unconsumed bytes remain between markerStart and writeIndex.
        /// </summary>
        protected bool GetSyncObject()
        {
            int end = writeIndex;
            int start = markerStart;
            bool result = end != start;
            return result;
        }
        /// <summary>
        /// True once the subclass has moved stage to 1. ConnectCore polls this while waiting to
        /// connect.
        /// </summary>
        protected bool GetSignatureAlgorithm()
        {
            bool result;
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                result = stage == 1;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }
        /// <summary>
        /// Detaches any handler and then lets the subclass reset through OnReset, all under the
        /// lock.
        /// </summary>
        protected void ResetState()
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                bool check = currentHandler == null;
                if (!check)
                {
                    // The handler is closed only in stage 1. At stage 0 or 2 it is just dropped.
                    check = stage == 0 || stage == 2;
                    if (!check)
                    {
                        this.currentHandler.CloseConnection();
                    }
                    this.currentHandler = null;
                    this.handlerBuffer = null;
                    transferring = (wantsSend = false);
                }
                OnReset();
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }
        /// <summary>
        /// In blocking mode, calls NetworkHelper.ReleaseObject(syncObject) before reporting a zero
        /// piece size and clearing the error. OnClose runs only when a socket exists.
        /// </summary>
        protected void Disconnect()
        {
            bool check = !(base.blockingMode == 0);
            if (!check)
            {
                NetworkHelper.ReleaseObject(syncObject);
            }
            protocol.CheckTimeout(0);
            this.OnErrorSet(null);
            check = socket != null;
            if (!check)
            {
                return;
            }
            this.OnClose();
        }

        /// <summary>
        /// In blocking mode, only the first error is kept in protocol.lastError, and later ones do
        /// not overwrite it. The subclass hook and NetworkHelper.ReleaseObject(syncObject) run in
        /// every case.
        /// </summary>
        protected void HandleError(ConnectionException error)
        {
            bool check = !(base.blockingMode == 0);
            if (!check)
            {
                check = !(((SessionBase)protocol).lastError == null);
                if (!check)
                {
                    ((SessionBase)protocol).lastError = error;
                }
            }
            this.OnErrorSet(error);
            NetworkHelper.ReleaseObject(syncObject);
        }

        /// <summary>
        /// Calls protocol.WaitRemaining repeatedly while GetTransferRate exceeds expectedTimeout.
        /// It returns at once when the rate is -1, which happens whenever expectedTimeout is zero
        /// or less.
        /// </summary>
        protected void DrainIdle()
        {
            long rate = this.GetTransferRate();
            bool check = rate >= 0L;
            if (!check)
            {
                return;
            }
            while (rate > expectedTimeout)
            {
                protocol.WaitRemaining();
                rate = GetTransferRate();
            }
        }

        /// <summary>
        /// Accounts for count bytes from the last read, then runs ProcessAll. A count of zero or
        /// less marks the remote close by moving stage to 2, unless stage is 0.
        /// </summary>
        protected void ConfirmRead(int count)
        {
            try
            {
                bool check = count <= 0;
                if (!check)
                {
                    check = currentHandler == null;
                    if (!check)
                    {
                        // On the handler's first read, the bytes already sit in buffer at
                        // markerStart. Later reads come from handlerBuffer. Either way the handler
                        // consumes them, and count becomes 0 so nothing is added to the main
                        // buffer.
                        check = !wantsSend;
                        if (!check)
                        {
                            currentHandler.SendApplicationData(buffer, markerStart, count);
                            wantsSend = false;
                        }
                        else
                        {
                            currentHandler.SendApplicationData(handlerBuffer, 0, count);
                        }
                        count = 0;
                    }
                    // After a handler is detached, its last bytes in handlerBuffer are copied into
                    // the main buffer and the handler state is cleared. With no handlerBuffer,
                    // nothing is added.
                    check = !transferring;
                    if (!check)
                    {
                        check = handlerBuffer == null;
                        if (!check)
                        {
                            Array.Copy(handlerBuffer, 0, buffer, writeIndex, count);
                        }
                        else
                        {
                            count = 0;
                        }
                        this.transferring = false;
                        this.currentHandler = null;
                        this.handlerBuffer = null;
                    }
                    check = !(currentHandler == null);
                    if (!check)
                    {
                        protocol.RecordData(1, buffer, writeIndex, count);
                    }
                    // Published only after logging, so ProcessAll sees the new bytes.
                    writeIndex = WrapIndex(writeIndex, count);
                    hasConnected = true;
                }
                else
                {
                    // A zero-byte read at stage 0 is ignored, because there is no connection to
                    // mark as closed.
                    check = stage == 0;
                    if (!check)
                    {
                        stage = 2;
                    }
                }
                ProcessAll();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Delivers every complete piece in the buffer, then acts on stage when notify is true.
        /// With notify true, stage 2 and an empty buffer, it resets and reports the disconnect;
        /// with notify true and stage 1, it calls OnStart.
        /// </summary>
        private void ProcessBuffer(bool notify)
        {
            object currentSocket;
            byte[] data;
            // With notify at stage 0 there is nothing to process or report.
            bool check = !notify || stage != 0;
            if (!check)
            {
                return;
            }
            // While keepAlive and canSend are both set, the delivery loop is skipped and only the
            // stage checks below run.
            check = keepAlive && canSend;
            if (!check)
            {
                // Runs only when no pass is active and either protocol.masterThread is null or it
                // is the same object as EdiWriter2.a(598, 585). Otherwise it calls
                // NetworkHelper.ReleaseObject(syncObject) and leaves the bytes for a later pass.
                check = !processing && (protocol.masterThread == null || (object)EdiWriter2.a(598, 585) == (object)protocol.masterThread);
                if (!check)
                {
                    NetworkHelper.ReleaseObject(syncObject);
                    return;
                }
                processing = true;
                try
                {
                    currentSocket = socket;
                    // Stops if a callback replaces or clears socket, so bytes from an old
                    // connection are not delivered as if they were new.
                    while (currentSocket == (object)socket)
                    {
                        check = lineTerminator == -1;
                        if (!check)
                        {
                            check = GetSyncObject();
                            if (!check)
                            {
                                break;
                            }
                            // A CR ended the previous line and the next byte is LF, so that LF is
                            // skipped and CRLF counts as one terminator. With no byte buffered
                            // yet, the loop exits and keeps lineTerminator for the next pass.
                            check = lineTerminator != 13 || buffer[scanIndex] != 10;
                            if (!check)
                            {
                                markerStart = (scanIndex = AdvanceIndex(scanIndex, 1, 0));
                            }
                            lineTerminator = -1;
                        }
                        check = receiveEnabled;
                        if (!check)
                        {
                            break;
                        }
                        check = !GetSyncObject();
                        if (!check)
                        {
                            // Line mode takes priority. If no full line is buffered, the delimiter
                            // and size rules below still get a chance to cut a piece.
                            check = !GetSecureFlag();
                            if (!check)
                            {
                                data = GenerateKeyParameters();
                                check = data == null;
                                if (!check)
                                {
                                    markerStart = scanIndex;
                                    protocol.CheckTimeout(data.Length);
                                    OnDataReceived(data, true);
                                    continue;
                                }
                            }
                            // Delimiter mode. OnDataReceived's second argument tells whether the
                            // piece ended at the delimiter or was cut at the cap.
                            check = pendingData.Length == 0;
                            if (!check)
                            {
                                bool delimiterFound = false;
                                data = MatchDelimiter(pendingData, ref delimiterFound);
                                check = data == null;
                                if (!check)
                                {
                                    markerStart = scanIndex;
                                    protocol.CheckTimeout(data.Length);
                                    OnDataReceived(data, delimiterFound);
                                    continue;
                                }
                            }
                            // Size or flush mode, always delivered with complete set to false.
                            data = ReadAvailable();
                            check = data == null;
                            if (!check)
                            {
                                markerStart = scanIndex;
                                protocol.CheckTimeout(data.Length);
                                OnDataReceived(data, false);
                                continue;
                            }
                        }
                        // Nothing more can be cut. After the remote close (stage 2 with notify),
                        // the partial remainder is discarded so the disconnect below can be
                        // reported.
                        check = !notify || stage != 2;
                        if (!check)
                        {
                            markerStart = (scanIndex = writeIndex);
                        }
                        break;
                    }
                }
                finally
                {
                    processing = false;
                    // Closes only when both reconnect flags are set and the buffer has been fully
                    // drained, so no received data is lost.
                    check = !reconnectRequested || !reconnectPending || GetSyncObject();
                    if (!check)
                    {
                        this.reconnectPending = false;
                        ConnectCore(false, false);
                    }
                }
            }
            // Reports the remote drop once, after the buffered data has been delivered or
            // discarded, and then clears lastError3.
            check = !notify || stage != 2 || GetSyncObject();
            if (!check)
            {
                this.ResetState();
                this.OnDisconnected(lastError3);
                lastError3 = null;
            }
            check = !notify || stage != 1;
            if (!check)
            {
                this.OnStart();
            }
        }

        /// <summary>
        /// Returns -1 when expectedTimeout is zero or less, 0 when no time has passed since
        /// rateStart, and otherwise idleStart per elapsed second. Example: idleStart 30000 over 10
        /// seconds gives 3000.
        /// </summary>
        private long GetTransferRate()
        {
            long now;
            long rate;
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                now = UtilityHelpers.CurrentUnixMillis();
                // Once more than 60000 ms pass since sampleStart, the window restarts at now and
                // the accumulated idleStart is zeroed.
                bool check = now - sampleStart <= 60000L;
                if (!check)
                {
                    sampleStart = (rateStart = now);
                    idleStart = 0L;
                }
                check = expectedTimeout > 0L;
                if (!check)
                {
                    rate = -1L;
                }
                else
                {
                    check = now - rateStart > 0L;
                    if (!check)
                    {
                        rate = 0L;
                    }
                    else
                    {
                        check = idleStart >= 0L;
                        if (!check)
                        {
                            idleStart = 0L;
                        }
                        // Dividing by milliseconds / 1000.0 gives a per-second value, and a
                        // negative idleStart has already been treated as 0.
                        rate = (long)(idleStart / ((now - rateStart) / 1000.0));
                    }
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return rate;
        }

        /// <summary>
        /// Required hooks follow. Each throws unless a subclass overrides it.
        /// </summary>
        protected virtual bool CheckSupported()
        {
            throw new NotSupportedException();
        }

        protected virtual void OnBeginConnect()
        {
            throw new NotSupportedException();
        }

        protected virtual void OnReset()
        {
            throw new NotSupportedException();
        }

        public virtual void OnStart()
        {
            throw new NotSupportedException();
        }

        public virtual void OnSend(byte[] data, int offset, int count, int mode, bool force)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Optional notification hooks, which do nothing by default.
        /// </summary>
        public virtual void OnErrorSet(ConnectionException error)
        {
        }

        public virtual void OnDisconnected(ConnectionException error)
        {
        }

        public virtual void OnDataReceived(byte[] data, bool complete)
        {
        }

        public virtual void OnError(ConnectionException error)
        {
        }

        public virtual void OnClose()
        {
        }

        public virtual void OnPacket(int argument, byte[] data)
        {
        }
        /// <summary>
        /// Same as ReadBuffered, but it processes with notify, so stage changes are acted on after
        /// the copy.
        /// </summary>
        public int ReadChunk(byte[] data, int offset, int count)
        {
            int copied = Math.Min(count, GetFreeSpace());
            Array.Copy(data, offset, buffer, writeIndex, copied);
            protocol.RecordData(1, data, offset, copied);
            writeIndex = WrapIndex(writeIndex, copied);
            this.ProcessAll();
            int result = copied;
            return result;
        }

        /// <summary>
        /// Sends straight through OnSend, bypassing RecordData, the handler and the would-block
        /// check. The argument is kept for ResendSaved.
        /// </summary>
        public void SendWithBookmark(byte[] data, int offset, int count, int mode, int argument)
        {
            OnSend(data, offset, count, mode, true);
            savedArgument = argument;
        }

        /// <summary>
        /// Hands the argument from the last SendWithBookmark to OnPacket together with the new
        /// data.
        /// </summary>
        public void ResendSaved(byte[] data)
        {
            OnPacket(savedArgument, data);
        }

        public void OnFailure(ConnectionException error)
        {
        }

        public void OnIdle()
        {
        }

        /// <summary>
        /// Detaches the handler under the lock and marks the transfer so the next ConfirmRead moves
        /// handlerBuffer bytes into the main buffer. With finish and the Retained flag set, stage
        /// becomes 2.
        /// </summary>
        public void ResetTransfer(bool finish)
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            try
            {
                transferring = true;
                wantsSend = false;
                currentHandler = null;
                NetworkHelper.ReleaseObject(syncObject);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            bool check = !finish || !flags.Retained;
            if (!check)
            {
                stage = 2;
            }
        }

        public void Tick()
        {
            protocol.WaitRemaining();
        }

        public IBinaryStream GetHandler()
        {
            object handler = currentHandler;
            return (IBinaryStream)handler;
        }

        public void SetRetainFlag(bool value)
        {
            bool retain = value;
            flags.Retained = retain;
        }

        public bool GetRetainFlag()
        {
            bool result = flags.Retained;
            return result;
        }

        public void SetStopRequested(bool value)
        {
            stopRequested = value;
        }

        public bool IsStopRequested()
        {
            bool result = stopRequested;
            return result;
        }

        /// <summary>
        /// Attaches a stream handler that takes over reads and writes, then starts its handshake.
        /// </summary>
        public void AttachHandler(IBinaryStream handler)
        {
            // The handler is driven on a blocking socket. Cancel restores the previous mode from
            // isBlocking.
            socket.Blocking = true;
            handlerBuffer = new byte[20480];
            // If nothing was received yet, the first ConfirmRead forwards the bytes in the main
            // buffer instead of handlerBuffer.
            this.wantsSend = !hasConnected;
            this.transferring = false;
            this.currentHandler = handler;
            this.currentHandler.BeginHandshake(this);
            // For a session that has already received data, the processing guard is cleared and
            // OnStart is called again.
            bool check = !hasConnected;
            if (!check)
            {
                processing = false;
                OnStart();
            }
        }
        /// <summary>
        /// Detaches the handler, either by asking it to close when stopRequested is set or by
        /// dropping it directly. It then waits, still holding the lock, until currentHandler is
        /// null, and finally restores the socket's blocking mode.
        /// </summary>
        public void Cancel()
        {
            object lockObject;
            Monitor.Enter(lockObject = syncObject);
            bool check;
            try
            {
                check = currentHandler == null;
                if (!check)
                {
                    // With stopRequested set, the handler is closed and currentHandler is expected
                    // to be cleared by another call such as ResetTransfer while the loop below
                    // waits.
                    check = !stopRequested;
                    if (!check)
                    {
                        currentHandler.CloseConnection();
                    }
                    else
                    {
                        currentHandler = null;
                        this.transferring = true;
                        wantsSend = false;
                    }
                }
                while (this.currentHandler != null)
                {
                    protocol.WaitRemaining();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            // The socket may have been closed during the wait, so its mode is restored only if it
            // still exists.
            check = socket == null;
            if (!check)
            {
                socket.Blocking = isBlocking;
            }
        }

        public bool HasConnected()
        {
            bool result = hasConnected;
            return result;
        }

        public void SetConnected(bool value)
        {
            hasConnected = value;
        }
        internal sealed class SessionState2
        {
            internal int ReadOffset;
            internal int WriteOffset;
            internal XmlNode Decoder;
        }

        /// <summary>
        /// Assigns keyBytes as the key. The key length must be valid for the algorithm, or the Key
        /// setter throws CryptographicException.
        /// </summary>
        internal static void InitializeCipher<T0>(T0 algorithm, byte[] keyBytes, short seed, char marker) where T0 : SymmetricAlgorithm
        {
            algorithm.Key = keyBytes;
        }
        /// <summary>
        /// name is cast to string, so a non-string argument other than null throws
        /// InvalidCastException. The result is whatever HashAlgorithm.Create returns for that name.
        /// </summary>
        internal static HashAlgorithm CreateHashAlgorithm<T0>(T0 name, short seed, char marker) where T0 : class
        {
            HashAlgorithm algorithm = HashAlgorithm.Create((string)(object)name);
            return algorithm;
        }
    }
}
