/*
 * Wraps one TCP Socket as a connection that resolves host names and connects on thread-pool
 * threads, receives asynchronously into a 65537-byte ring buffer, and hands buffered bytes to
 * virtual hooks as CR/LF lines, delimiter-ended records or raw chunks. Incoming data moves in this
 * order: BeginReceive, OnReceiveComplete, ProcessReceived, which advances writePosition, then
 * ScheduleFlush and ProcessPending, which cut records at readPosition and call OnDataReceived.
 * Sends go through WriteOrQueue and SendInternal, and the readyToSend flag lets only one sender
 * through at a time. An optional IStreamSession can sit between socket and ring: it takes raw
 * socket bytes and its plaintext is written back into the ring. Shared fields are guarded by
 * syncRoot, and a connection needs the remote host and port set before Connect(true).
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace QuadeRix {
/// <summary>
/// Connection, data, error and send events reach subclasses only through the empty virtual hooks
/// near the end. An attached stream handler receives this object through StartHandshake.
/// </summary>
internal class SocketConnection3 : CipherRunner, IBufferStream {
    // Error codes
    public const int    ErrorRemotePortChanged = 100;
    /// <summary>
    /// Numeric codes passed to the ProtocolException instances thrown by the methods below.
    /// </summary>
    public const int    ErrorRemoteHostChanged = 101;
    public const int    ErrorInvalidRemoteHost = 102;
    public const int    ErrorAlreadyConnected = 104;
    public const int    ErrorLocalPortChanged = 106;
    public const int    ErrorWouldBlock = 135;
    public const int    ErrorSendFailed = 5001;
    public const int    ErrorReceiveFailed = 5002;
    /// <summary>
    /// Socket.Poll takes microseconds, so each writability check in SendInternal and
    /// WaitForWritable waits at most 1 ms before the owner's events are pumped again.
    /// </summary>
    internal const int  SelectTimeout = 1000;
    public const int    ErrorAlreadyConnecting = 1105;
    public const int    ErrorNotConnected = 1117;
    public const int    ErrorLocalHostChanged = 1119;
    public const int    ErrorConnectionDropped = 1120;

    // Constants
    private const int   ModeBlocking = 0;
    /// <summary>
    /// connectMode values: in blocking mode SetConnectionState pumps events until the pool-thread
    /// connect finishes; in non-blocking mode it returns at once and the result arrives only
    /// through OnConnectionChanged.
    /// </summary>
    private const int   ModeNonBlocking = 1;
    public const int    DefaultTimeout = 15;
    /// <summary>
    /// connectionState is Idle before a connect and after CloseSocket, and Connected once
    /// CompleteConnect succeeds. It becomes Closed when a receive yields no bytes, and Closed lets
    /// ProcessPending deliver what is still buffered before it tears the connection down.
    /// </summary>
    private const int   StateIdle = 0;
    private const int   StateConnected = 1;
    private const int   StateClosed = 2;

    // Variables
    protected internal Socket       ActiveSocket;
    /// <summary>
    /// A fresh object is created for each SetRemoteHost lookup and cleared when the setter returns,
    /// so OnHostResolved ignores any callback that no longer matches and a late lookup changes
    /// nothing.
    /// </summary>
    private object                  remoteDnsToken;
    private IPAddress               localAddress;
    /// <summary>
    /// When true, ProcessPending first tries to cut buffered data into lines ending in CR or LF,
    /// before it tries the delimiter or raw chunks.
    /// </summary>
    private bool                    readPaused;
    /// <summary>
    /// A positive value caps each delivered chunk together with settings.Retries, and the smaller
    /// of the two wins; zero leaves only settings.Retries.
    /// </summary>
    private int                     readLimit;
    /// <summary>
    /// Ring index where the next received byte is stored; ProcessReceived, Write, ReceiveData and
    /// BeginReceive advance it.
    /// </summary>
    private int                     writePosition;
    /// <summary>
    /// True when no receive is outstanding and BeginReceive may start one. BeginReceive clears it
    /// and ProcessReceived sets it again, so at most one receive is in flight.
    /// </summary>
    internal bool                   pendingSend;
    private bool                    reportErrors;
    /// <summary>
    /// Set by AttachStreamHandler when a receive into inputBuffer was already outstanding, so that
    /// ProcessReceived forwards those bytes to the handler from inputBuffer rather than from
    /// readBuffer.
    /// </summary>
    internal bool                   usingReadBuffer;
    /// <summary>
    /// Receive target while a stream handler is attached: raw socket bytes land here and go to the
    /// handler, not into the ring.
    /// </summary>
    private byte[]                  readBuffer;
    /// <summary>
    /// Error held until OnDisconnected or OnConnectFailed reports it, or until SendInternal throws
    /// it; each of these reporting paths clears it afterwards.
    /// </summary>
    private ProtocolException       pendingError;
    internal bool                   isClosing;
    /// <summary>
    /// Record whose members serve here as: Address the remote IP, IsEnabled the IPv6 preference,
    /// IsCancelled reuse-address, Timeout the send buffer size, Retries the largest delivered
    /// chunk, IsPaused linger, IsClosed a connect in flight, IsReady a send in flight, IsComplete a
    /// detached handler, Callback/OnStart/OnFinish the pool callbacks, and Owner the codec.
    /// </summary>
    private ExcelTemplate.AsyncOperationState settings;
    /// <summary>
    /// Socket handed in from outside, by the constructor or by ReplaceSocket. CreateSocket adopts
    /// it instead of opening a new one and then clears it, so it is used only once.
    /// </summary>
    private Socket                  acceptedSocket;
    private object                  localDnsToken;
    private int                     receiveBufferSize;
    /// <summary>
    /// Record delimiter. When it is empty, ProcessPending delivers whatever is buffered instead of
    /// waiting for a delimiter.
    /// </summary>
    private byte[]                  eolBytes;
    /// <summary>
    /// CR or LF that ended the last line from ReadLine, or -1. ProcessPending uses it to swallow
    /// the partner byte of a CRLF or LFCR pair.
    /// </summary>
    private int                     lastEolChar;
    /// <summary>
    /// When false, ProcessPending leaves received data in the ring and delivers nothing.
    /// CloseSocket clears it, and SetBlocking(true) or Configure turn delivery back on.
    /// </summary>
    private bool                    blocking;
    private bool                    debug;
    /// <summary>
    /// Requested Socket.Blocking mode. It is applied when the connection comes up, restored after a
    /// stream handler detaches, and also decides whether SendData waits for the socket to become
    /// writable.
    /// </summary>
    private bool                    socketBlocking;
    /// <summary>
    /// Circular receive buffer. Live data runs from readPosition forward to writePosition, wrapping
    /// past the end, and scanPosition always lies within that span.
    /// </summary>
    private byte[]                  inputBuffer;
    /// <summary>
    /// Ring index of the first byte not yet delivered; after each delivery it jumps to
    /// scanPosition.
    /// </summary>
    private int                     readPosition;
    /// <summary>
    /// Ring index up to which delimiter or line scanning has already looked. It is kept between
    /// calls so that a partial search resumes where it stopped instead of rescanning from
    /// readPosition.
    /// </summary>
    private int                     scanPosition;
    /// <summary>
    /// Send gate. WriteOrQueue throws ErrorWouldBlock when it is false and clears it while a send
    /// runs; CompleteConnect, WaitForWritable and a successful SendInternal set it again.
    /// </summary>
    private bool                    readyToSend;
    /// <summary>
    /// Bytes written by the latest SendInternal, or the total given by the caller after
    /// SendWithCount.
    /// </summary>
    private int                     lastWriteCount;
    /// <summary>
    /// Reentrancy guard for ProcessPending, because OnDataReceived may call back into methods that
    /// flush.
    /// </summary>
    private bool                    processing;
    private int                     connectionState;
    private int                     connectMode;
    /// <summary>
    /// While set, raw received bytes go to this handler instead of the ring, and WriteOrQueue hands
    /// outgoing data to it instead of the socket.
    /// </summary>
    private IStreamSession          streamHandler;
    /// <summary>
    /// Read by CloseHandler: when both this and its closeConnection argument are set, closing the
    /// handler marks the connection Closed.
    /// </summary>
    private bool                    persistent;
    /// <summary>
    /// Chooses how DetachStreamHandler lets go of the handler: when true it asks the handler to
    /// Close and waits for CloseHandler to clear it; when false it drops the handler at once.
    /// </summary>
    private bool                    suspended;
    private WaitCallback            resolveRemoteCallback;
    private WaitCallback            resolveLocalCallback;

    // Constructor.
    internal SocketConnection3(CodecBase2 owner, Socket socket, object createdFor) : base(createdFor) {

        // Every field is reset before the arguments are stored. settings.Retries starts at 2048,
        // so delivered chunks are capped at 2048 bytes until SetBufferSize or Configure change it.
        ActiveSocket = null;
        acceptedSocket = null;
        remoteDnsToken = null;
        settings.Address = null;
        remoteHost = "";
        remotePort = 0;
        localDnsToken = null;
        localAddress = null;
        settings.IsEnabled = false;
        localHost = "";
        localPort = 0;
        noDelay = false;
        receiveBufferSize = ProviderBase.MaxBufferSize;
        settings.Timeout = ProviderBase.MaxBufferSize;
        settings.IsCancelled = false;
        readPaused = false;
        eolBytes = ProviderBase.EmptyBytes;
        settings.Retries = 2048;
        readLimit = 0;
        lastEolChar = -1;
        blocking = true;
        // Linger starts enabled, and ApplySocketOptions pushes it to each new socket with a
        // zero-second timeout.
        settings.IsPaused = true;
        debug = false;
        keepAlive = false;
        socketBlocking = true;
        inputBuffer = null;
        readPosition = 0;
        scanPosition = 0;
        writePosition = 0;
        settings.Limit = 0;
        readyToSend = false;
        settings.IsReady = false;
        lastWriteCount = 0;
        pendingSend = false;
        processing = false;
        settings.IsClosed = false;
        connectionState = StateIdle;
        reportErrors = true;
        usingReadBuffer = false;
        settings.IsComplete = false;
        streamHandler = null;
        readBuffer = null;
        persistent = false;
        suspended = false;
        settings.Callback = null;
        resolveRemoteCallback = null;
        resolveLocalCallback = null;
        settings.OnStart = null;
        settings.OnFinish = null;
        settings.Owner = null;
        pendingError = null;

        // Nearly every path uses the owner for event pumping, tracing and its error slot. A
        // non-null socket is adopted by the first CreateSocket, and if it is already connected
        // OnConnected skips the Connect call.
        settings.Owner = owner;
        acceptedSocket = socket;

        // One slot is always left empty (see ComputeFreeSpace), so the ring holds at most 65536
        // bytes and readPosition == writePosition always means empty.
        inputBuffer = new byte[65537];

        // The delegates are built once and reused. Each queued call carries the socket or token it
        // was queued with, so the callback can drop work meant for a socket that has since been
        // replaced.
        settings.Callback = new AsyncCallback(OnReceiveComplete);
        resolveLocalCallback = new WaitCallback(OnLocalHostResolved);
        resolveRemoteCallback = new WaitCallback(OnHostResolved);
        settings.OnStart = new WaitCallback(WaitForWritable);
        settings.OnFinish = new WaitCallback(OnConnected);

    }// End of constructor

    /// <summary>
    /// Checks only that a socket object exists, so a socket that is still connecting counts as not
    /// closed; IsDisconnected follows connectionState instead.
    /// </summary>
    internal bool IsClosed() {

        bool result = ActiveSocket == null;

        return result;

    }// End of IsClosed

    /// <summary>
    /// Tears down any current connection, raising OnDisconnected, then keeps the new socket for the
    /// next CreateSocket to adopt.
    /// </summary>
    internal void ReplaceSocket(Socket socket) {

        SetConnectionState(false, false);
        ActiveSocket = null;
        acceptedSocket = socket;

    }// End of ReplaceSocket

    internal void SetActiveSocket(Socket socket) {

        ActiveSocket = socket;

    }// End of SetActiveSocket

    internal Socket GetActiveSocket() {

        return ActiveSocket;

    }// End of GetActiveSocket

    internal IStreamSession GetStreamHandler() {

        return streamHandler;

    }// End of GetStreamHandler

    /// <summary>
    /// Returns the live peer address when a socket has one, and otherwise the configured host
    /// string, which may be a name rather than an address. Endpoint failures are wrapped in
    /// ProtocolException.
    /// </summary>
    public string GetRemoteAddress() {

        lock(syncRoot) {

            if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null) {

                try {

                    return ((IPEndPoint) ActiveSocket.RemoteEndPoint).Address.ToString();

                }	catch (Exception exc) {

                    throw new ProtocolException(exc);

                }// End of try

            }// End of if

            return remoteHost;

        }// End of lock

    }// End of GetRemoteAddress

    /// <summary>
    /// Allowed only while no socket exists. A null or empty host clears the address, and an IP
    /// literal is parsed in place. Any other name is resolved by OnHostResolved on a pool thread
    /// while this thread pumps owner events until settings.Address is filled.
    /// </summary>
    internal void SetRemoteHost(string hostname) {

        lock(syncRoot) {

            if (ActiveSocket != null)
                throw new ProtocolException(ErrorRemoteHostChanged, "Cannot change the RemoteHost at this time. A connection is in progress.");

            remoteHost = hostname != null ? hostname : "";
            settings.Address = null;

            if (remoteHost.Length == 0)
                return;

            if (IPAddress.TryParse(remoteHost, out settings.Address))
                return;

            // A new token identifies this lookup; clearing it in finally turns any later callback
            // for the same lookup into a no-op.
            remoteDnsToken = new object();
            try {

                settings.Owner.GetCompressionLevel();

                ThreadPool.QueueUserWorkItem(resolveRemoteCallback, remoteDnsToken);

                while(settings.Address == null)
                    settings.Owner.WaitForEvents();

            }// End of try

            finally {
                remoteDnsToken = null;
            }// End of finally

        }// End of lock

    }// End of SetRemoteHost

    /// <summary>
    /// Pool-thread half of SetRemoteHost. It takes the first address, then prefers the first one
    /// whose family matches the IPv6 setting, so the list [IPv6, IPv4] with IPv6 off yields the
    /// IPv4 entry. Lookup errors, including an empty list failing on index 0, are stored in the
    /// owner's error slot.
    /// </summary>
    internal void OnHostResolved(object token) {

        lock(syncRoot) {

            if (token != remoteDnsToken)
                return;

            try {

                IPHostEntry hostEntry = Dns.GetHostEntry(remoteHost);

                settings.Address = hostEntry.AddressList[0];

                for (int i = 0; i < hostEntry.AddressList.Length; i++) {

                    if (hostEntry.AddressList[i].AddressFamily == (settings.IsEnabled ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {

                        settings.Address = hostEntry.AddressList[i];

                        break;
                    }// End of if

                }// End of for

            }// End of try

            catch (Exception exc) {

                settings.Owner.lastError4 = new ProtocolException(exc);

            }// End of catch

            NetworkHelpers.Release(syncRoot);

        }// End of lock

    }// End of OnHostResolved

    /// <summary>
    /// Returns the live peer port when connected, and otherwise the configured port.
    /// </summary>
    internal int GetRemotePort() {

        lock(syncRoot) {

            if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null) {

                try {

                    return ((IPEndPoint) ActiveSocket.RemoteEndPoint).Port;

                }	catch (Exception exc) {

                    throw new ProtocolException(exc);

                }// End of catch

            }// End of if

            return remotePort;

        }// End of lock

    }// End of GetRemotePort

    internal void SetRemotePort(int remoteport) {

        lock(syncRoot) {

            if (ActiveSocket != null)
                throw new ProtocolException(ErrorRemotePortChanged, "Cannot change the RemotePort at this time. A connection is in progress.");

            remotePort = remoteport;

        }// End of lock

    }// End of SetRemotePort

    /// <summary>
    /// Tries the live local endpoint first, then the configured local host, and finally the
    /// machine's own host name from Dns.
    /// </summary>
    internal string GetLocalAddress() {

        lock(syncRoot) {

            if (ActiveSocket != null && ActiveSocket.LocalEndPoint != null) {

                try {

                    return ((IPEndPoint) ActiveSocket.LocalEndPoint).Address.ToString();

                }	catch (Exception exc) {

                    throw new ProtocolException(exc);

                }// End of catch

            }// End of if

            if (localHost.Length > 0)
                return localHost;

            return Dns.GetHostName();

        }// End of lock

    }// End of GetLocalAddress

    internal void SetUseIPv6(bool useipv6) {

        settings.IsEnabled = useipv6;

    }// End of SetUseIPv6

    internal bool GetUseIPv6() {

        return settings.IsEnabled;

    }// End of GetUseIPv6

    internal bool GetReportErrors() {

        return reportErrors;

    }// End of GetReportErrors

    internal void SetReportErrors(bool report) {

        reportErrors = report;

    }// End of SetReportErrors

    internal bool GetReuseAddress() {

        return settings.IsCancelled;

    }// End of GetReuseAddress

    /// <summary>
    /// Stores the reuse-address flag that GetReuseAddress returns and that CreateSocket applies
    /// before Bind.
    /// </summary>
    internal void BoolToString(bool reuseAddress) {

        settings.IsCancelled = reuseAddress;

    }// End of BoolToString

    /// <summary>
    /// Follows the same pattern as SetRemoteHost, but the wait also ends when the owner records an
    /// error, so a failed lookup returns with localAddress still null.
    /// </summary>
    internal void SetLocalHost(string hostname) {

        lock(syncRoot) {

            if (ActiveSocket != null)
                throw new ProtocolException(ErrorLocalHostChanged, "Cannot change the LocalHost at this time. A connection is in progress.");

            if (hostname == null)
                hostname = "";

            localHost = hostname;
            localAddress = null;

            if (localHost.Length == 0)
                return;

            if (IPAddress.TryParse(localHost, out localAddress))
                return;

            localDnsToken = new object();
            try {

                settings.Owner.GetCompressionLevel();

                ThreadPool.QueueUserWorkItem(resolveLocalCallback, localDnsToken);

                while(localAddress == null && settings.Owner.lastError4 == null)
                    settings.Owner.WaitForEvents();

            }// End of try

            finally {

                localDnsToken = null;

            }// End of finally

        }// End of lock

    }// End of SetLocalHost

    /// <summary>
    /// Uses the same address choice as OnHostResolved and also clears the token itself once the
    /// lookup is done.
    /// </summary>
    internal void OnLocalHostResolved(object token) {

        lock(syncRoot) {

            if (token != localDnsToken)
                return;

            try {

                IPHostEntry hostEntry = Dns.GetHostEntry(localHost);

                localAddress = hostEntry.AddressList[0];

                for (int i = 0; i < hostEntry.AddressList.Length; i++) {

                    if (hostEntry.AddressList[i].AddressFamily == (settings.IsEnabled ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)) {

                        localAddress = hostEntry.AddressList[i];

                        break;
                    }// End of if

                }// End of for

            }// End of try

            catch (Exception exc) {

                settings.Owner.lastError4 = new ProtocolException(exc);

            }// End of catch

            localDnsToken = null;

            NetworkHelpers.Release(syncRoot);
        }// End of lock

    }// End of OnLocalHostResolved

    internal int GetLocalPort() {

        lock(syncRoot) {

            if (ActiveSocket != null && ActiveSocket.LocalEndPoint != null) {

                try {

                    return ((IPEndPoint) ActiveSocket.LocalEndPoint).Port;

                }	catch (Exception exc) {

                    throw new ProtocolException(exc);

                }// End of catch

            }// End of if

            return localPort;

        }// End of lock

    }// End of GetLocalPort

    internal bool GetNoDelayFlag() {

        return noDelay;

    }// End of GetNoDelayFlag

    internal void SetNoDelayFlag(bool value) {

        noDelay = value;

    }// End of SetNoDelayFlag

    internal void SetLocalPort(int localport) {

        lock(syncRoot) {

            if (ActiveSocket != null)
                throw new ProtocolException(ErrorLocalPortChanged, "Cannot change the LocalPort at this time. A connection is in progress.");

            localPort = localport;

        }// End of lock

    }// End of SetLocalPort

    /// <summary>
    /// Clamps the cap to inputBuffer.Length - 1, so SetBufferSize(100000) stores 65536, the most
    /// the ring can hold. When delivery is on, it flushes at once so that data already buffered is
    /// cut with the new size.
    /// </summary>
    protected internal void SetBufferSize(int size) {

        lock(syncRoot) {

            if (size >= inputBuffer.Length)
                size = inputBuffer.Length - 1;

            settings.Retries = size;

            if (blocking)
                ScheduleFlush();

        }// End of lock

    }// End of SetBufferSize

    /// <summary>
    /// A new limit flushes immediately when delivery is on, so buffered data that now reaches the
    /// smaller cap is delivered without waiting for the next receive.
    /// </summary>
    protected internal void SetReadLimit(int limit) {

        lock(syncRoot) {

            readLimit = limit;

            if (blocking)
                ScheduleFlush();

        }// End of lock

    }// End of SetReadLimit

    protected internal int GetReadLimit() {

        int value = 0;

        lock(syncRoot) {

            value = readLimit;

        }// End of lock

        return value;

    }// End of GetReadLimit

    protected internal int GetBufferSize() {

        int value = 0;

        lock(syncRoot) {

            value = settings.Retries;

        }// End of lock

        return value;

    }// End of GetBufferSize

    /// <summary>
    /// Applies the size to a connected socket only when it is above 2048 and the further condition
    /// holds; errors are ignored. The stored value is always updated and ApplySocketOptions uses it
    /// for the next connection.
    /// </summary>
    protected internal void SetReceiveBufferSize(int size) {

        lock(syncRoot) {

            if (ActiveSocket != null && ActiveSocket.Connected) {

                try {
                    if (size > 2048 && (size != ProviderBase.MaxBufferSize || CodecBase.GetProxyServer() < 6))
                        ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, size);
                }	catch {}

            }// End of if

            receiveBufferSize = size;
        }// End of lock

    }// End of SetReceiveBufferSize

    protected internal int GetReceiveBufferSize() {

        int value = 0;

        lock(syncRoot) {

            value = receiveBufferSize;

        }// End of lock

        return value;

    }// End of GetReceiveBufferSize

    /// <summary>
    /// Works like SetReceiveBufferSize, but the value is kept in settings.Timeout.
    /// </summary>
    protected internal void SetSendBufferSize(int size) {

        lock(syncRoot) {

            if (ActiveSocket != null && ActiveSocket.Connected) {

                try {
                    if (size > 2048 && (size != ProviderBase.MaxBufferSize || CodecBase.GetProxyServer() < 6))
                        ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, size);
                }	catch {}

            }// End of if

            settings.Timeout = size;
        }// End of lock

    }// End of SetSendBufferSize

    protected internal int GetSendBufferSize() {

        int value = 0;

        lock(syncRoot) {

            value = settings.Timeout;

        }// End of lock

        return value;

    }// End of GetSendBufferSize

    /// <summary>
    /// Flushes when delivery is on, so buffered data is split according to the new line mode.
    /// </summary>
    internal void SetReadPaused(bool paused) {

        lock(syncRoot) {

            readPaused = paused;

            if (blocking)
                ScheduleFlush();

        }// End of lock

    }// End of SetReadPaused

    internal bool GetReadPaused() {

        return readPaused;

    }// End of GetReadPaused

    /// <summary>
    /// Sets the record delimiter; an empty array switches ProcessPending to delivering raw chunks.
    /// </summary>
    protected internal void SetOutputData(byte[] data) {

        lock(syncRoot) {

            eolBytes = data;

            if (blocking)
                ScheduleFlush();

        }// End of lock

    }// End of SetOutputData

    protected internal byte[] GetOutputData() {

        byte[] value;

        lock(syncRoot) {

            value = eolBytes;

        }// End of lock

        return value;

    }// End of GetOutputData

    /// <summary>
    /// Sets the delimiter, chunk cap and delivery flag together without taking the lock or
    /// flushing, unlike the individual setters.
    /// </summary>
    internal void Configure(byte[] data, int size, bool enabled) {

        eolBytes = data;
        settings.Retries = size;
        blocking = enabled;

    }// End of Configure

    /// <summary>
    /// Takes effect only on a connected socket and is not stored, so ApplySocketOptions never
    /// reapplies it. A failure throws code 202.
    /// </summary>
    public void SetOutOfBandInline(bool oobInline) {

        lock(syncRoot) {

            if (IsConnected()) {

                try {

                    ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, oobInline ? 1 : 0);

                }	catch (Exception exc) {

                    string errorMessage = "Could not set OutOfBand: " + exc.Message;
                    throw new ProtocolException(202, errorMessage);

                }// End of catch

            }// End of if

        }// End of lock

    }// End of SetOutOfBandInline

    /// <summary>
    /// Reads the live option, and returns false whenever the connection is not up.
    /// </summary>
    public bool GetOutOfBandInline() {

        lock(syncRoot) {

            if (IsConnected())
                return (int) ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;

            return false;

        }// End of lock

    }// End of GetOutOfBandInline

    /// <summary>
    /// The linger option uses a zero-second timeout. Errors on the live socket are ignored, and the
    /// flag is stored for ApplySocketOptions either way.
    /// </summary>
    internal void SetLingerOnClose(bool shouldLinger) {

        lock(syncRoot) {

            if (ActiveSocket != null && ActiveSocket.Connected)
                try {

                    LingerOption option = new LingerOption(shouldLinger, 0);
                    ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, option);

                }	catch {}

            settings.IsPaused = shouldLinger;

        }// End of lock

    }// End of SetLingerOnClose

    /// <summary>
    /// Refreshes the stored flag from the live socket when connected, so it reports what the OS
    /// actually has set.
    /// </summary>
    internal bool GetLingerOnClose() {

        lock(syncRoot) {

            if (ActiveSocket != null && ActiveSocket.Connected) {

                try {

                    LingerOption option = (LingerOption) ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger);

                    settings.IsPaused = option.Enabled;

                }	catch {}

            }// End of if

            return settings.IsPaused;

        }// End of lock

    }// End of GetLingerOnClose

    /// <summary>
    /// Sets the option on a live socket, ignoring errors, and always stores the flag for
    /// ApplySocketOptions; SetDebug follows the same pattern.
    /// </summary>
    internal void SetKeepAlive(bool enabled) {

        lock(syncRoot) {

            if (ActiveSocket != null && ActiveSocket.Connected)
                try {

                    ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, enabled ? 1 : 0);

                }	catch {}

            keepAlive = enabled;

        }// End of lock

    }// End of SetKeepAlive

    internal bool GetKeepAlive() {

        lock(syncRoot) {

            return keepAlive;

        }// End of lock

    }// End of GetKeepAlive

    internal void SetDebug(bool enabled) {

        lock(syncRoot) {

            if (ActiveSocket != null && ActiveSocket.Connected)
                try {

                    ActiveSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, enabled);

                }	catch {}

            debug = enabled;

        }// End of lock

    }// End of SetDebug

    internal bool GetDebug() {

        lock(syncRoot) {

            return debug;

        }// End of lock

    }// End of GetDebug

    internal bool GetBlocking() {

        lock(syncRoot) {

            return blocking;

        }// End of lock

    }// End of GetBlocking

    /// <summary>
    /// Turning delivery on flushes at once, so data held while it was off reaches OnDataReceived;
    /// turning it off only stops later deliveries.
    /// </summary>
    internal void SetBlocking(bool blockon) {

        lock(syncRoot) {

            blocking = blockon;

            if (blockon)
                ScheduleFlush();

        }// End of lock

    }// End of SetBlocking

    /// <summary>
    /// True only from a successful CompleteConnect until CloseSocket or a peer close changes the
    /// state.
    /// </summary>
    internal bool IsConnected() {

        lock(syncRoot) {

            return connectionState == StateConnected;

        }// End of lock

    }// End of IsConnected

    internal bool IsDisconnected() {

        bool result = !IsConnected();

        return result;

    }// End of IsDisconnected

    /// <summary>
    /// Rejects a second connect while any socket exists, and tells an established socket apart from
    /// one that is still connecting. Connect(false) disconnects. Whether a connect waits depends on
    /// the owner's uq being non-zero.
    /// </summary>
    internal void Connect(bool shouldConnect) {

        lock(syncRoot) {

            if (shouldConnect && ActiveSocket != null) {

                if (ActiveSocket.Connected)
                    throw new ProtocolException(ErrorAlreadyConnected, "Already connected. If you want to reconnect, close the current connection first.");

                throw new ProtocolException(ErrorAlreadyConnecting, "Already connecting. If you want to reconnect, close the current connection first.");

            }// End of if

            SetConnectionState(shouldConnect, settings.Owner.uq != 0);

        }// End of lock

    }// End of Connect

    /// <summary>
    /// With doConnect set, it creates the socket and queues the connect, then in blocking mode
    /// waits for the outcome. Otherwise it tears down an existing socket and reports
    /// OnDisconnected.
    /// </summary>
    internal void SetConnectionState(bool doConnect, bool waitForConnection) {

        if (doConnect) {

            connectMode = waitForConnection ? ModeBlocking : ModeNonBlocking;

            // Sends are refused until CompleteConnect sets this again.
            readyToSend = false;

            try {

                CreateSocket();

                if (connectMode == ModeBlocking) {

                    // Pumps owner events until CompleteConnect changes the state. A failed attempt
                    // has already run ShutdownConnection, which nulls ActiveSocket, so the loop
                    // ends with ErrorConnectionDropped.
                    while(!IsConnected()) {

                        if (ActiveSocket == null)
                            throw new ProtocolException(ErrorConnectionDropped, "Connection dropped by remote host.");

                        settings.Owner.WaitForEvents();

                    }// End of while

                }// End of if

            }// End of try

            catch (ProtocolException exc) {

                // Any ProtocolException, from CreateSocket or from the wait, closes the socket
                // before the exception propagates.
                ShutdownConnection();
                throw exc;

            }// End of catch

        }// End of if

        else {

            // Disconnecting with no socket does nothing and raises no event.
            if (ActiveSocket == null)
                return;

            // OnDisconnected gets whatever error was held, and the slot is then cleared so the
            // same error is not reported twice.
            ShutdownConnection();
            OnDisconnected(pendingError);
            pendingError = null;

        }// End of if

    }// End of SetConnectionState

    /// <summary>
    /// Fails with ErrorInvalidRemoteHost unless SetRemoteHost stored an address. It then adopts the
    /// handed-in socket or opens and optionally binds a new TCP socket, and queues OnConnected.
    /// </summary>
    internal void CreateSocket() {

        settings.Owner.lastError4 = null;

        // Starts from an empty ring and the Idle state, so nothing left over from an earlier
        // connection is delivered.
        readPosition = scanPosition = writePosition = 0;
        connectionState = StateIdle;

        if (settings.Address == null)
            throw new ProtocolException(ErrorInvalidRemoteHost, "The RemoteHost address is invalid.");

        // With no local host given, the wildcard address of the remote family is used, so the
        // local and remote address families match.
        if (localAddress == null)
            localAddress = settings.Address.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;

        if (acceptedSocket != null) {

            ActiveSocket = acceptedSocket;
            acceptedSocket = null;

        }// End of if

        else {

            ActiveSocket = new Socket(settings.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            // Bind happens only when a local port or host was requested; otherwise the OS chooses
            // during Connect.
            if (localPort != 0 || localHost.Length > 0) {

                try {

                    if (settings.IsCancelled)
                        ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                    ActiveSocket.Bind(new IPEndPoint(localAddress, localPort));

                }	catch (Exception exc) {

                    throw new ProtocolException(exc);

                }// End of catch

            }// End of if

        }// End of if

        // The connect runs on a pool thread. Passing ActiveSocket as the token lets OnConnected
        // detect whether this socket was replaced in the meantime.
        ThreadPool.QueueUserWorkItem(settings.OnFinish, ActiveSocket);
    }// End of CreateSocket

    /// <summary>
    /// Applied to the live socket only when connected; the stored value is used by
    /// ApplySocketOptions and DetachStreamHandler.
    /// </summary>
    internal void SetSocketBlocking(bool value) {

        lock(syncRoot) {

            if (IsConnected())
                ActiveSocket.Blocking = value;

            socketBlocking = value;

        }// End of lock

    }// End of SetSocketBlocking

    internal bool GetSocketBlocking() {

        lock(syncRoot) {

            if (ActiveSocket != null)
                return ActiveSocket.Blocking;

            return socketBlocking;

        }// End of lock

    }// End of GetSocketBlocking

    /// <summary>
    /// Pool-thread connect step. It ignores tokens for replaced sockets, performs a synchronous
    /// Connect if needed, and then always hands off to CompleteConnect.
    /// </summary>
    internal void OnConnected(object token) {

        lock(syncRoot) {

            if (token != ActiveSocket)
                return;

            // Marks a connect in flight; CloseSocket waits on this flag so the socket is not
            // closed underneath Connect.
            settings.IsClosed = true;

        }// End of lock

        try {

            if (!ActiveSocket.Connected) {

                // When an error is already pending, the attempt is skipped and CompleteConnect
                // takes the failure path.
                if (pendingError == null) {

                    try {

                        ActiveSocket.Connect(new IPEndPoint(settings.Address, remotePort));

                    }	catch (Exception exc) {

                        // The failure is kept in pendingError and reported later by
                        // CompleteConnect through OnConnectFailed.
                        pendingError = new ProtocolException(exc, ProviderBase.ErrorDataTruncated, "Connection failed: " + exc.Message);

                    }// End of catch

                }// End of if

            }// End of if

            CompleteConnect(ActiveSocket);

        }// End of try

        catch {}

    }// End of OnConnected

    /// <summary>
    /// Finishes the connect on the pool thread. On success it applies options, marks the connection
    /// Connected and starts receiving; on failure it shuts down and reports through
    /// OnConnectFailed.
    /// </summary>
    private void CompleteConnect(object token) {

        try {

            lock(syncRoot) {

                settings.IsClosed = false;

                if (ActiveSocket != null && ActiveSocket.Connected) {

                    ApplySocketOptions();

                    connectionState = StateConnected;

                    // Opens both directions: readyToSend lets the first send through, and
                    // pendingSend lets ScheduleFlush start the first receive.
                    readyToSend = pendingSend = true;

                    OnConnectionEstablished();

                    // OnConnectionEstablished runs user hooks. If they replaced the socket, this
                    // stale completion must not start a receive on the new one.
                    if (token != ActiveSocket)
                        return;

                    ScheduleFlush();

                }// End of if

                else {

                    // Either Connect failed or the socket is gone. Shutting down first means
                    // ActiveSocket is null when the blocking wait in SetConnectionState checks it.
                    ShutdownConnection();

                    OnConnectFailed(pendingError);

                    pendingError = null;
                }// End of if

                NetworkHelpers.Release(syncRoot);

            }// End of lock

        }	catch {}

    }// End of CompleteConnect

    /// <summary>
    /// Returns start+offset wrapped, or -1 when fewer than required bytes lie between that index
    /// and writePosition. For example, with writePosition 4, NextIndex(1, 1, 2) gives 2 because two
    /// bytes remain, while NextIndex(3, 1, 1) gives -1. A required value of 0 always returns the
    /// index.
    /// </summary>
    private int NextIndex(int start, int offset, int required) {

        int index = WrapIndex(start, offset);

        int value = WrapIndex(writePosition, -index) >= required ? index : -1;

        return value;

    }// End of NextIndex

    /// <summary>
    /// Copies length bytes starting at readPosition, in two pieces when they run past the array
    /// end. With 65537 slots, readPosition 65530 and length 10, it copies 7 bytes from the tail and
    /// then 3 from index 0.
    /// </summary>
    internal void CopyFromBuffer(byte[] target, int length) {

        int rest;

        if (writePosition > readPosition) {

            Array.Copy(inputBuffer, readPosition, target, 0, length);

        }// End of if

        else if (readPosition + length <= inputBuffer.Length)

            Array.Copy(inputBuffer, readPosition, target, 0, length);

        else {

            Array.Copy(inputBuffer, readPosition, target, 0, inputBuffer.Length - readPosition);

            rest = length - (inputBuffer.Length - readPosition);

            Array.Copy(inputBuffer, 0, target, inputBuffer.Length - readPosition, rest);
        }// End of If
    }// End of CopyFromBuffer

    /// <summary>
    /// Adds offset and wraps by at most one array length, so the size of offset must not exceed
    /// inputBuffer.Length. For a 65537-byte ring, WrapIndex(65536, 3) is 2 and WrapIndex(5, -10) is
    /// 65532. WrapIndex(a, -b) is therefore the forward distance from b to a.
    /// </summary>
    internal int WrapIndex(int relative, int offset) {

        int index = relative + offset;

        if (index < 0)

            index += inputBuffer.Length;

        else if (index >= inputBuffer.Length)
            index -= inputBuffer.Length;

        return index;

    }// End of WrapIndex

    /// <summary>
    /// Looks for delimiter in the unconsumed data and returns the bytes before it, with found set.
    /// It returns a capped chunk with found unset when the cap is reached first, and null when
    /// neither has happened yet. It moves scanPosition but leaves readPosition for the caller to
    /// advance.
    /// </summary>
    private byte[] FindDelimited(byte[] delimiter, ref bool found) {

        int next = scanPosition;
        int offset = 0;
        int length = delimiter.Length;

        byte[] result = null;

        // With the default settings.Retries of 2048 and readLimit 500, the cap is 500; a cap of 0
        // disables the check.
        int maxBytes = settings.Retries;

        if (readLimit > 0)
            maxBytes = Math.Min(readLimit, maxBytes);

        // The first pass uses offset 0 to recheck scanPosition, where the previous call stopped.
        // NextIndex returns -1 once fewer than delimiter.Length bytes lie ahead, so a delimiter
        // split across two receives is found on a later call.
        while((next = NextIndex(scanPosition, offset, length)) != -1) {

            scanPosition = next;

            // Once the scanned span reaches the cap without a delimiter, that many bytes are
            // returned as an incomplete record with found left false.
            if (maxBytes > 0 && WrapIndex(scanPosition, -readPosition) == maxBytes) {

                result = new byte[maxBytes];

                CopyFromBuffer(result, maxBytes);

                break;

            }// End of if

            int index = scanPosition;

            int matched = 0;

            while (matched < length && inputBuffer[index] == delimiter[matched]) {

                index = WrapIndex(index, 1);

                matched++;

            }// End of while

            // For delimiter CR LF and data "ab\r\n" from index 0, the match starts at 2 and index
            // ends at 4, so resultLength is 4 - 0 - 2 = 2 ("ab") and scanPosition moves past the
            // delimiter to 4.
            if (matched == length) {

                int resultLength = WrapIndex(index, -readPosition) - length;

                result = new byte[resultLength];

                CopyFromBuffer(result, resultLength);

                scanPosition = index;
                found = true;

                break;

            }// End of If

            offset = 1;

        }// End of while

        return result;

    }// End of FindDelimited

    /// <summary>
    /// Returns the bytes before the first CR or LF at or after scanPosition, or null if none has
    /// arrived. For "hi\r\n" from index 0, the CR at 2 moves scanPosition to 3, the length is 3 - 0
    /// - 1 = 2 ("hi"), and the LF is left for ProcessPending to swallow.
    /// </summary>
    private byte[] ReadLine() {

        int next = scanPosition;

        int offset = 0;

        byte[] result = null;

        while ((next = NextIndex(scanPosition, offset, 1)) != -1) {

            scanPosition = next;

            int fc = inputBuffer[scanPosition];

            if (fc == (int) '\n' || fc == (int) '\r') {

                scanPosition = WrapIndex(scanPosition, 1);

                int length = WrapIndex(scanPosition, -readPosition) - 1;

                result = new byte[length];

                CopyFromBuffer(result, length);

                lastEolChar = fc;

                break;

            }// End of if

            offset = 1;
        }// End of while

        return result;
    }// End of ReadLine

    /// <summary>
    /// Used when neither a line nor a delimiter record is ready. It returns exactly the cap when at
    /// least that much is buffered, returns everything when no delimiter is set, and otherwise
    /// returns null to keep waiting for the delimiter.
    /// </summary>
    internal byte[] ReadAvailable() {

        byte[] result;

        int maxBytes = settings.Retries;

        if (readLimit > 0)
            maxBytes = Math.Min(readLimit, maxBytes);

        // With a cap of 2048 and 5000 bytes buffered, it returns 2048 bytes and sets scanPosition
        // to readPosition+2048; the caller then moves readPosition there.
        if (maxBytes > 0 && WrapIndex(writePosition, -readPosition) >= maxBytes) {

            result = new byte[maxBytes];

            CopyFromBuffer(result, maxBytes);

            scanPosition = WrapIndex(readPosition, maxBytes);

        }// End of if

        else if (eolBytes.Length == 0) {

            int length = WrapIndex(writePosition, -readPosition);

            result = new byte[length];

            CopyFromBuffer(result, length);

            scanPosition = writePosition;

        }// End of if

        else

            result = null;

        return result;

    }// End of ReadAvailable

    /// <summary>
    /// Contiguous free bytes at writePosition, which is the most a single Write or ReceiveData call
    /// will accept.
    /// </summary>
    public int GetFreeSpace() {

        int value = ComputeFreeSpace();

        return value;

    }// End of GetFreeSpace

    /// <summary>
    /// Stores up to maximum bytes at writePosition, but never more than the contiguous free space,
    /// so a wrap point or a full ring gives a short count and the caller must pass the rest again.
    /// Flush delivers without the state check and never starts a receive.
    /// </summary>
    public int Write(byte[] input, int offset, int maximum) {

        int copysize = Math.Min(maximum, ComputeFreeSpace());

        Array.Copy(input, offset, inputBuffer, writePosition, copysize);
        settings.Owner.TraceData(1, input, offset, copysize);

        writePosition = WrapIndex(writePosition, copysize);

        Flush();

        return copysize;

    }// End of Write

    public void Flush() {

        ProcessPending(false);

    }// End of Flush

    internal void ScheduleFlush() {

        ProcessPending(true);

    }// End of ScheduleFlush

    /// <summary>
    /// Delivers every complete unit in the ring through OnDataReceived. Afterwards it either
    /// finishes a peer-closed connection once the ring is drained or re-arms the receive.
    /// checkState is true for ScheduleFlush and false for Flush.
    /// </summary>
    internal void ProcessPending(bool checkState) {

        // ScheduleFlush does nothing before a connection exists or after one was torn down; Flush
        // skips this check.
        if (checkState && connectionState == StateIdle)
            return;

        // A nested call from inside a delivery, or a call from a thread other than the owner's
        // master thread, does no delivery work here.
        if (processing || (settings.Owner.masterThread != null && Thread.CurrentThread != settings.Owner.masterThread)) {

            NetworkHelpers.Release(syncRoot);
            return;

        }// End of if

        processing = true;

        try {

            Socket socket = ActiveSocket;

            // The loop stops as soon as a hook closes or replaces the socket.
            while (socket == ActiveSocket) {

                if (lastEolChar != -1) {

                    // The partner byte has not arrived yet, so lastEolChar is kept and the loop
                    // waits for more data.
                    if (scanPosition == writePosition)
                        break;

                    // '\r' + '\n' is 23, and lastEolChar is only CR (13) or LF (10), so this
                    // matches CR followed by LF or LF followed by CR and steps readPosition past
                    // the second byte.
                    if (lastEolChar + inputBuffer[scanPosition] == '\r' + '\n')
                        readPosition = scanPosition = NextIndex(scanPosition, 1, 0);

                    lastEolChar = -1;

                }// End of If

                // With delivery off, buffered data stays in the ring.
                if (!blocking)
                    break;

                // Tried in order: a CR/LF line when readPaused is set, then a delimiter record,
                // then a raw or capped chunk. After each delivery the loop starts over at the new
                // readPosition.
                if (readPosition != writePosition) {

                    if (readPaused) {

                        byte[] line = ReadLine();

                        if (line != null) {

                            readPosition = scanPosition;

                            settings.Owner.NotifyTransfer(line.Length);
                            OnDataReceived(line, true);

                            continue;

                        }// End of if

                    }// End of if

                    if (eolBytes.Length != 0) {

                        bool found = false;

                        byte[] bytes = FindDelimited(eolBytes, ref found);

                        if (bytes != null) {

                            readPosition = scanPosition;

                            settings.Owner.NotifyTransfer(bytes.Length);
                            OnDataReceived(bytes, found);

                            continue;

                        }// End of if

                    }// End of if

                    byte[] chunk = ReadAvailable();

                    if (chunk != null) {

                        readPosition = scanPosition;

                        settings.Owner.NotifyTransfer(chunk.Length);
                        OnDataReceived(chunk, false);

                        continue;

                    }// End of if

                }// End of if

                // After the peer has closed, leftover bytes that match nothing, such as a record
                // missing its delimiter, are discarded so the teardown below can run.
                if (checkState && connectionState == StateClosed)
                    readPosition = scanPosition = writePosition;

                break;

            }// End of while

        }// End of try

        finally {processing = false;}// End of finally

        // Teardown happens only when the peer has closed and everything buffered has been
        // delivered or discarded.
        if (checkState && connectionState == StateClosed && readPosition == writePosition) {

            ShutdownConnection();

            OnDisconnected(pendingError);

            pendingError = null;

        }// End of if

        // Only a live connection re-arms the receive; BeginReceive itself returns if a receive is
        // already outstanding or the ring is full.
        if (checkState && connectionState == StateConnected)
            BeginReceive();

    }// End of ProcessPending

    /// <summary>
    /// Returns the contiguous free run that starts at writePosition. With 65537 slots: read 0 and
    /// write 0 gives 65536; read 100 and write 65000 gives 537 (to the array end); read 100 and
    /// write 50 gives 49.
    /// </summary>
    internal int ComputeFreeSpace() {

        int length;

        if (writePosition >= readPosition) {

            length = inputBuffer.Length - writePosition;

            // Filling to the array end while readPosition is 0 would wrap writePosition onto
            // readPosition, which would look empty, so one byte is held back.
            if (readPosition == 0)
                length--;

        }// End of if

        else {

            length = readPosition - writePosition - 1;
        }// End of if

        return length;

    }// End of ComputeFreeSpace

    public void SetPersistent(bool value) {

        persistent = value;

    }// End of SetPersistent

    public bool GetPersistent() {

        return persistent;

    }// End of GetPersistent

    public void SetSuspended(bool value) {

        suspended = value;

    }// End of SetSuspended

    public bool GetSuspended() {

        return suspended;

    }// End of GetSuspended

    /// <summary>
    /// Switches the socket to blocking mode, allocates readBuffer and starts the handler's
    /// handshake on this object. If no receive is outstanding, it starts one into readBuffer.
    /// </summary>
    internal void AttachStreamHandler(IStreamSession handler) {

        ActiveSocket.Blocking = true;

        readBuffer = new byte[20480];

        // A receive already in flight targets inputBuffer, so its bytes must be forwarded to the
        // handler from there.
        usingReadBuffer = !pendingSend;

        settings.IsComplete = false;

        streamHandler = handler;

        streamHandler.StartHandshake(this);

        if (pendingSend) {

            // Clears the reentrancy guard so that flushes made from here on are not turned away by
            // ProcessPending.
            processing = false;

            BeginReceive();

        }// End of if

    }// End of AttachStreamHandler

    /// <summary>
    /// Removes the stream handler and restores the socket's blocking mode. IsComplete tells
    /// ProcessReceived to copy any receive still landing in readBuffer into the ring.
    /// </summary>
    internal void DetachStreamHandler() {

        lock(syncRoot) {

            if (streamHandler != null) {

                if (suspended) {

                    streamHandler.Close();

                }// End of if

                else {

                    streamHandler = null;
                    settings.IsComplete = true;
                    usingReadBuffer = false;

                }// End of if

            }// End of if

            // In the suspended case, this waits until the handler's close reaches CloseHandler,
            // which clears streamHandler.
            while (streamHandler != null)
                settings.Owner.WaitForEvents();

        }// End of lock

        ActiveSocket.Blocking = socketBlocking;

    }// End of DetachStreamHandler

    /// <summary>
    /// Starts one asynchronous receive, but only when none is outstanding and the ring has
    /// contiguous free space. Bytes go straight into the ring at writePosition, or into readBuffer
    /// when a handler is attached.
    /// </summary>
    internal void BeginReceive() {

        if (!pendingSend)
            return;

        int count = ComputeFreeSpace();

        if (count <= 0)
            return;

        pendingSend = false;

        byte[] buffer = inputBuffer;
        int offset = writePosition;

        if (streamHandler != null) {

            // Plaintext the handler already holds is copied into the ring without touching the
            // socket, and delivery runs. The receive flag stays set, so the next flush comes back
            // here.
            if (streamHandler.HasPendingPlaintext()) {

                int read = streamHandler.ReadPending(buffer, offset, count);

                settings.Owner.TraceData(1, buffer, offset, read);

                writePosition = WrapIndex(writePosition, read);

                pendingSend = true;

                ScheduleFlush();

                return;

            }// End of if

            // Otherwise raw bytes are read into the whole of readBuffer for the handler, whatever
            // space the ring has.
            buffer = readBuffer;
            offset = 0;
            count = readBuffer.Length;

        }// End of if

        try {

            ActiveSocket.BeginReceive(buffer, offset, count, SocketFlags.None, settings.Callback, ActiveSocket);

        }	catch (Exception exc) {

            // A failed BeginReceive is reported and the connection is dropped, and any further
            // error during that teardown is ignored.
            OnError(new ProtocolException(exc));

            try {

                SetConnectionState(false, false);

            }	catch {}

        }// End of catch

    }// End of BeginReceive

    /// <summary>
    /// Completion of BeginReceive. It ignores results for a socket that has since been replaced,
    /// turns errors into pendingError, and passes the byte count to ProcessReceived.
    /// </summary>
    internal void OnReceiveComplete(IAsyncResult result) {

        lock(syncRoot) {

            if (result.AsyncState != ActiveSocket)
                return;

            int received = 0;

            try {

                received = ActiveSocket.EndReceive(result);

            }	catch (Exception exc) {

                Exception error = exc;

                // The Windows Sockets network-reset, connection-aborted and connection-reset codes
                // are treated as a quiet close when no send is in flight. While SendInternal runs,
                // settings.IsReady is set and the error is kept.
                if (reportErrors && error is SocketException) {

                    switch (((SocketException) error).ErrorCode) {

                        case 10052:
                        case 10053:
                        case 10054:

                            if (!settings.IsReady)
                                error = null;

                            break;

                    }// End of switch

                }// End of if

                if (error != null)
                    pendingError = new ProtocolException(error);

            }// End of catch

            // received stays 0 after a failure, so ProcessReceived marks the connection Closed and
            // the flush tears it down once buffered data is delivered.
            ProcessReceived(received);

        }// End of lock

    }// End of OnReceiveComplete

    /// <summary>
    /// Accounts for one completed receive: it forwards the bytes to the handler or adds them to the
    /// ring, marks Closed on zero bytes, then flushes, which also re-arms the receive.
    /// </summary>
    private void ProcessReceived(int count) {

        try {

            if (count > 0) {

                if (streamHandler != null) {

                    if (usingReadBuffer) {

                        streamHandler.WriteData(inputBuffer, writePosition, count);
                        usingReadBuffer = false;

                    }// End of if

                    else {

                        streamHandler.WriteData(readBuffer, 0, count);

                    }// End of if

                    // The handler owns these bytes; its plaintext reaches the ring later through
                    // ReadPending in BeginReceive, so nothing is added here.
                    count = 0;

                }// End of if

                // The handler was detached while this receive was outstanding, so bytes that
                // landed in readBuffer are moved into the ring and the handler state is cleared.
                if (settings.IsComplete) {

                    if (readBuffer != null)
                        Array.Copy(readBuffer, 0, inputBuffer, writePosition, count);
                    else
                        count = 0;

                    settings.IsComplete = false;
                    streamHandler = null;
                    readBuffer = null;

                }// End of if

                if (streamHandler == null)
                    settings.Owner.TraceData(1, inputBuffer, writePosition, count);

                writePosition = WrapIndex(writePosition, count);

                pendingSend = true;

            }// End of if

            else {

                // Zero bytes means the peer closed or the receive failed. The Closed state lets
                // the flush deliver what is left before teardown.
                connectionState = StateClosed;

            }// End of if

            ScheduleFlush();

        }	catch {}

    }// End of ProcessReceived

    /// <summary>
    /// Closes an attached handler only while the connection is live, drops all handler state, then
    /// closes the socket.
    /// </summary>
    private void ShutdownConnection() {

        lock(syncRoot) {

            if (streamHandler != null) {

                if (connectionState != StateIdle && connectionState != StateClosed)
                    streamHandler.Close();

                streamHandler = null;
                readBuffer = null;

                usingReadBuffer = settings.IsComplete = false;

            }// End of if

            CloseSocket();

        }// End of lock

    }// End of ShutdownConnection

    /// <summary>
    /// Closes the socket in stages, then resets the ring and the state to Idle. Errors other than
    /// ObjectDisposedException go to OnError without stopping the close.
    /// </summary>
    private void CloseSocket() {

        // Cleared first, so no data is delivered and no new receive starts while the socket goes
        // away.
        pendingSend = blocking = false;

        if (ActiveSocket != null) {

            // Waits for an in-flight connect on the pool thread to finish before closing the
            // socket under it.
            while (settings.IsClosed)
                settings.Owner.WaitForEvents();

            try {

                ActiveSocket.Shutdown(SocketShutdown.Receive);

            }	catch (ObjectDisposedException) {
            }	catch (Exception exc) {

                OnError(new ProtocolException(exc));

            }// End of catch

            // Waits for an in-flight SendInternal to finish before the send side is shut down.
            while (settings.IsReady)
                settings.Owner.WaitForEvents();

            try {

                ActiveSocket.Shutdown(SocketShutdown.Send);

            }	catch (ObjectDisposedException) {
            }	catch (Exception exc) {

                OnError(new ProtocolException(exc));

            }// End of catch

            try {

                ActiveSocket.Close();

            }	catch (ObjectDisposedException) {
            }	catch (Exception exc) {

                OnError(new ProtocolException(exc));

            }// End of catch

            ActiveSocket = null;

        }// End of if

        // Resetting the ring discards any undelivered data.
        readPosition = scanPosition = writePosition = 0;
        connectionState = StateIdle;

    }// End of CloseSocket

    internal int GetLastWriteCount() {

        return lastWriteCount;

    }// End of GetLastWriteCount

    /// <summary>
    /// Silently ignores empty data and a connection that is not up; a send failure throws with code
    /// 0.
    /// </summary>
    internal void SendOutOfBand(byte[] data) {

        if (data == null || data.Length <= 0 || !IsConnected())
            return;

        try {

            ActiveSocket.Send(data, 0, data.Length, SocketFlags.OutOfBand);

        }	catch (Exception exc) {

            throw new ProtocolException(0, "Error sending TCP urgent data: " + exc.Message);

        }// End of catch

    }// End of SendOutOfBand

    internal void SendBytes(byte[] data) {

        SendData(data, 0, data.Length);

    }// End of SendBytes

    /// <summary>
    /// Fails with ErrorNotConnected when no socket exists; otherwise it waits for writability only
    /// if socketBlocking is set.
    /// </summary>
    internal void SendData(byte[] data, int offset, int length) {

        lock(syncRoot) {

            if (ActiveSocket == null)
                throw new ProtocolException(ErrorNotConnected, "Action impossible while not connected.");

        }// End of lock

        WriteOrQueue(data, offset, length, 1, socketBlocking);

    }// End of SendData

    /// <summary>
    /// Always waits for the socket to become writable.
    /// </summary>
    internal void QueueSend(byte[] data, int offset, int length, int notify) {

        WriteOrQueue(data, offset, length, notify, true);

    }// End of QueueSend

    /// <summary>
    /// Claims the send gate, which throws ErrorWouldBlock if it is closed, traces the outgoing
    /// data, then hands the data to the stream handler or to SendInternal.
    /// </summary>
    internal void WriteOrQueue(byte[] data, int offset, int length, int notify, bool wait) {

        lock(syncRoot) {

            if (!readyToSend)
                throw new ProtocolException(ErrorWouldBlock, "Operation would block.");

            readyToSend = false;

        }// End of lock

        settings.Owner.TraceData(0, data, offset, length);

        if (streamHandler != null)
            streamHandler.ReadDecryptedData(data, offset, length, notify);
        else
            SendInternal(data, offset, length, notify, wait);

    }// End of WriteOrQueue

    /// <summary>
    /// Pool-thread wait started by SendInternal after a would-block error. It polls until the
    /// socket is writable or the target socket is gone or replaced, then reopens the send gate. For
    /// a non-waiting send it also raises timeouts and OnSendReady.
    /// </summary>
    private void WaitForWritable(object arg) {

        SendState sendState = (SendState) arg;
        object target = sendState.Target;

        lock(syncRoot) {

            while (!readyToSend) {

                if (ActiveSocket == null || target != ActiveSocket)
                    return;

                try {

                    // A failed Poll leaves readyToSend false, so the loop keeps polling until the
                    // socket is writable or replaced.
                    readyToSend = ActiveSocket.Poll(SelectTimeout, SelectMode.SelectWrite);

                    NetworkHelpers.Reserve(syncRoot, 10);

                    if (!sendState.IsBlocking)
                        settings.Owner.OnSocketTimeout(1);

                } catch (Exception) { }

            }// End of while

            if (target != ActiveSocket)
                return;

            readyToSend = true;

            if (!sendState.IsBlocking)
                OnSendReady();

            NetworkHelpers.Release(syncRoot);

        }// End of lock

    }// End of WaitForWritable

    /// <summary>
    /// Pushes the stored options onto a newly connected socket. When setting an option fails, the
    /// OS value is read back into the field so the getters report what the socket really uses.
    /// </summary>
    internal void ApplySocketOptions() {

        ActiveSocket.Blocking = socketBlocking;

        try {

            ActiveSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, debug ? 1 : 0);

        }
        catch {

            try {

                debug = (int) ActiveSocket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug) == 1;

            }	catch {}
        }

        try {

            ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, keepAlive ? 1 : 0);

        }
        catch {

            try {

                keepAlive = (int) ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1;

            }	catch {}
        }

        try {
            // Maybe set the receive BufferSize
            if (receiveBufferSize > 2048 && (receiveBufferSize != ProviderBase.MaxBufferSize || CodecBase.GetProxyServer() < 6))
                ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);

        }

        catch {

            try {

                // If we failed, use the OS's default
                receiveBufferSize = (int) ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);

            }	catch {}
        }

        try {

            // Maybe set the send BufferSize
            if (settings.Timeout > 2048 && (settings.Timeout != ProviderBase.MaxBufferSize || CodecBase.GetProxyServer() < 6))
                ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, settings.Timeout);
        }

        catch {

            try {

                settings.Timeout = (int) ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);

            }	catch {}
        }

        // Linger uses the stored flag with a zero-second timeout; if that fails, the OS setting is
        // read back.
        LingerOption o = null;

        try {

            o = new LingerOption(settings.IsPaused, 0);

            ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, o);

        }
        catch {	// If we failed, use the OS's default

            try {

                o = (LingerOption) ActiveSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger);

                settings.IsPaused = o.Enabled;

            }	catch {}
        }
    }// End of ApplySocketOptions

    /// <summary>
    /// In blocking mode this releases the waiter, then reports success through
    /// OnConnectionChanged(null) and offers the first send through OnSendReady if a hook has not
    /// closed the socket.
    /// </summary>
    internal void OnConnectionEstablished() {

        if (connectMode == ModeBlocking)
            NetworkHelpers.Release(syncRoot);

        settings.Owner.NotifyTransfer(0);

        OnConnectionChanged(null);

        if (ActiveSocket != null)
            OnSendReady();

    }// End of OnConnectionEstablished

    /// <summary>
    /// In blocking mode the first error is kept in the owner's error slot, and an error recorded
    /// earlier is not overwritten.
    /// </summary>
    internal void OnConnectFailed(ProtocolException exception) {

        if (connectMode == ModeBlocking)
            if (settings.Owner.lastError4 == null)
                settings.Owner.lastError4 = exception;

        OnConnectionChanged(exception);

        NetworkHelpers.Release(syncRoot);

    }// End of OnConnectFailed

    /// <summary>
    /// Empty defaults that subclasses override to receive connection, data, error and send events.
    /// </summary>
    public virtual void OnConnectionChanged(ProtocolException exception) {}

    public virtual void OnDisconnected(ProtocolException exception) {}

    public virtual void OnDataReceived(byte[] buffer, bool complete) {}

    public virtual void OnError(ProtocolException exception) {}

    public virtual void OnSendReady() {}

    public virtual void OnDataSent(int bytesSent, byte[] buffer) {}

    /// <summary>
    /// Sends length bytes from start. When wait is set, it polls for writability and loops over
    /// partial sends until all bytes are sent. When wait is clear, it makes a single send attempt.
    /// A would-block error hands off to WaitForWritable; other errors close the connection.
    /// </summary>
    public void SendInternal(byte[] buffer, int start, int length, int notify, bool wait) {

        lastWriteCount = 0;

        try {

            // Marks a send in flight for CloseSocket and OnReceiveComplete; the finally block
            // clears it.
            settings.IsReady = true;

            Socket socket = ActiveSocket;

            while (length > 0) {

                lock(syncRoot) {

                    // Each poll waits up to 1 ms and then pumps owner events. The wait ends early
                    // on a pending receive error or when the socket is replaced.
                    while (pendingError == null && wait && ActiveSocket != null && socket == ActiveSocket) {

                        if (ActiveSocket.Poll(SelectTimeout, SelectMode.SelectWrite))
                            break;

                        settings.Owner.WaitForEvents();

                    }// End of while

                    if (pendingError != null)
                        throw pendingError;

                    if (socket != ActiveSocket || ActiveSocket == null)
                        throw new ProtocolException(ErrorNotConnected, "Action impossible while not connected.");

                }// End of lock

                try {

                    int sent = ActiveSocket.Send(buffer, start, length, SocketFlags.None);

                    settings.Owner.NotifyTransfer(sent);

                    // When notify is not 1, OnDataSent gets the bytes actually sent: a slice when
                    // fewer than buffer.Length were sent, otherwise the whole array.
                    if (notify != 1) {

                        byte[] sentData;

                        if (sent < buffer.Length)
                            sentData = DataCodec.SliceBytes(buffer, start, sent);
                        else
                            sentData = buffer;

                        OnDataSent(sent, sentData);

                    }// End of if

                    lastWriteCount += sent;
                    start += sent;
                    length -= sent;

                    // A non-waiting send returns after one partial write. For example, sending
                    // 10000 bytes with a first write of 4000 stops with lastWriteCount 4000,
                    // whereas a waiting send loops again with start 4000 and length 6000.
                    if (!wait)
                        break;

                }// End of try

                catch (Exception exc) {

                    // Any error other than 10035, the Windows Sockets would-block code, closes a
                    // still-connected socket, reports OnDisconnected and rethrows.
                    if (!(exc is SocketException && ((SocketException) exc).ErrorCode == 10035)) {

                        ProtocolException socketExc = new ProtocolException(exc);

                        lock(syncRoot) {

                            settings.IsReady = false;

                            if (ActiveSocket != null && ActiveSocket.Connected) {

                                CloseSocket();

                                OnDisconnected(socketExc);

                            }// End of if

                        }// End of lock

                        throw socketExc;

                    }// End of if

                    // On would-block, WaitForWritable is queued. A non-waiting send throws
                    // ErrorWouldBlock, and the gate reopens only when WaitForWritable finds the
                    // socket writable and raises OnSendReady.
                    lock(syncRoot) {

                        SendState sendState = new SendState(ActiveSocket, wait);

                        ThreadPool.QueueUserWorkItem(settings.OnStart, sendState);

                        if (!wait)
                            throw new ProtocolException(ErrorWouldBlock, "Operation would block.");

                        // A waiting send pumps events until WaitForWritable opens the gate, then
                        // closes it again and retries the write.
                        while (!readyToSend) {

                            try {

                                settings.Owner.WaitForEvents();

                            } catch (Exception rt) {

                                // If pumping fails, the queued waiter is switched to non-waiting
                                // behaviour so it raises OnSendReady itself once the socket is
                                // writable.
                                sendState.IsBlocking = false;

                                throw rt;

                            }// End of catch

                        }// End of while

                        readyToSend = false;

                    }// End of lock

                }// End of catch

            }// End of while

            // Reopens the send gate only after every byte has been sent.
            readyToSend = true;

        }// End of try

        finally {

            settings.IsReady = false;

        }// End of finally

    }// End of SendInternal

    /// <summary>
    /// Writes data back into the ring, such as plaintext from an attached handler. Like Write, it
    /// accepts at most the contiguous free space, but it uses ScheduleFlush, so it checks the state
    /// and can re-arm the receive.
    /// </summary>
    public int ReceiveData(byte[] input, int offset, int maximum) {

        int copysize = Math.Min(maximum, ComputeFreeSpace());

        Array.Copy(input, offset, inputBuffer, writePosition, copysize);
        settings.Owner.TraceData(1, input, offset, copysize);

        writePosition = WrapIndex(writePosition, copysize);

        ScheduleFlush();

        return copysize;

    }// End of ReceiveData

    /// <summary>
    /// Overwrites lastWriteCount with total after the send, so a later OnSent reports the caller's
    /// count rather than the bytes that actually went out.
    /// </summary>
    public void SendWithCount(byte[] buffer, int start, int length, int notify, int total) {

        SendInternal(buffer, start, length, notify, true);
        lastWriteCount = total;

    }// End of SendWithCount

    public void OnSent(byte[] buffer) {

        OnDataSent(lastWriteCount, buffer);

    }// End of OnSent

    public void OnSocketError(ProtocolException exception) {
    }// End of OnSocketError

    public void OnClosed() {
    }// End of OnClosed

    /// <summary>
    /// Clears the handler state and marks it complete, so an outstanding receive into readBuffer is
    /// copied into the ring. With closeConnection and persistent both set, the connection becomes
    /// Closed, and the next ScheduleFlush drains the ring and disconnects.
    /// </summary>
    public void CloseHandler(bool closeConnection) {

        lock(syncRoot) {

            settings.IsComplete = true;
            usingReadBuffer = false;
            streamHandler = null;

            NetworkHelpers.Release(syncRoot);

        }// End of lock

        if (closeConnection && persistent)
            connectionState = StateClosed;

    }// End of CloseHandler

    public void ProcessCallbacks() {

        settings.Owner.WaitForEvents();

    }// End of ProcessCallbacks

    /// <summary>
    /// Carries the socket a would-block wait belongs to, and whether the sender is waiting for it,
    /// from SendInternal to WaitForWritable.
    /// </summary>
    private sealed class SendState {

        public object Target = null;
        public bool IsBlocking = false;

        public SendState(object target, bool isBlocking) {

            Target = target;
            IsBlocking = isBlocking;

        }// End of constructor

    }// End of SendState
	internal static string ReadEntryField<T0>(T0 entry, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY { return entry.szAreaCode; }
}// End of SocketConnection3

}// End of QuadeRix
