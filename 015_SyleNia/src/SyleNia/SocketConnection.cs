/*
 * Manages one TCP client connection. It resolves the configured hosts, connects on a thread-pool
 * worker, receives into a circular byte buffer, and cuts what arrives into lines,
 * delimiter-terminated records or fixed-size chunks; it also sends, with optional would-block
 * handling. Connect and Open create or adopt a socket and queue OnConnectCompleted, and
 * CompleteConnect applies the stored options and calls NotifyDataReady, whose ProcessPending
 * delivers buffered data through OnDataReceived and lets FlushSend post the next BeginReceive.
 * OnReceiveCompleted and ProcessReceived advance the write position and loop back into
 * ProcessPending, so receiving repeats while the ring has room, until the peer closes or an error
 * ends it. An attached IStreamProcessor takes raw received bytes and outgoing data and hands
 * decoded bytes back through FlushSend. Shared state is guarded by SyncObject, and callbacks
 * compare a captured socket with the live one to recognise work from an older connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SyleNia
{
    /// <summary>
    /// Keeps its settings in shared base members whose names do not match their roles here:
    /// IsConnected holds the IPv6 preference, BytesSent the local port, IsDisposed the blocking
    /// flag, IsAuthenticated keep-alive, IsSecure TCP debug, IsWriting line mode and PortNumber the
    /// connect mode. ReceiveLength, ReceiveOffset and SendOffset are the read, scan and write
    /// positions of the circular ReceiveBuffer.
    /// </summary>
    internal class SocketConnection : SocketSession, ITransformWriter
    {
        /// <summary>
        /// Error codes passed to SslChainException; 100, 101 and 106 are raised when a setting is
        /// changed while a socket exists, and 104 when a connect is requested on a connected
        /// socket.
        /// </summary>
        public const int ErrorChangeRemotePort = 100;
        public const int ErrorChangeRemoteHost = 101;
        public const int ErrorInvalidRemoteHost = 102;
        public const int ErrorAlreadyConnected = 104;
        public const int ErrorChangeLocalPort = 106;
        /// <summary>
        /// Raised when SendInternal finds the send permission taken, and by WriteData when a
        /// non-waiting send would block.
        /// </summary>
        public const int ErrorWouldBlock = 135;
        public const int ErrorSocketClosed = 5001;
        public const int ErrorSocketAborted = 5002;

        /// <summary>
        /// Used as the Socket.Poll timeout in WriteData and WaitWritable; Poll takes microseconds,
        /// so each poll waits at most 1 ms.
        /// </summary>
        internal const int SelectTimeoutMs = 1000;
        public const int ErrorAlreadyConnecting = 1105;
        public const int ErrorNotConnected = 1117;
        public const int ErrorChangeLocalHost = 1119;
        public const int ErrorConnectionDropped = 1120;

        /// <summary>
        /// Connect modes stored in PortNumber: ModeSync makes Open wait for the connect to finish,
        /// ModeAsync returns once the connect worker is queued.
        /// </summary>
        private const int ModeSync = 0;
        private const int ModeAsync = 1;
        public const int DefaultTimeout = 15;
        /// <summary>
        /// Values of options.Flags. Disconnected holds until a connect completes and Connected
        /// while data flows. Closing follows the peer ending the stream or a handler asking to
        /// close, and lasts until the buffered data has been delivered.
        /// </summary>
        private const int StateDisconnected = 0;
        private const int StateConnected = 1;
        private const int StateClosing = 2;

        /// <summary>
        /// The live socket; null when no connection exists or is being made. Callbacks compare
        /// their captured socket with this field and quit when it has changed.
        /// </summary>
        protected internal Socket socket;
        /// <summary>
        /// Configured remote port, used by OnConnectCompleted and reported by GetRemotePort until a
        /// connected socket has an endpoint.
        /// </summary>
        private int remotePort;
        /// <summary>
        /// Address to bind. SetLocalHost or ResolveLocalHost fills it; otherwise CreateSocket sets
        /// it to the IPv4 or IPv6 wildcard.
        /// </summary>
        private IPAddress localAddress;
        /// <summary>
        /// Requested OS receive buffer size, applied in ApplySocketOptions and replaced by the
        /// socket's own value when setting it fails.
        /// </summary>
        private int receiveBufferSize;
        private bool reuseAddress;
        private int reservedOffset;
        /// <summary>
        /// True when no BeginReceive is outstanding and FlushSend may post one. It is set after a
        /// connect and after each completed receive, and cleared when a receive is posted or the
        /// socket is released.
        /// </summary>
        internal bool sendPending;
        /// <summary>
        /// When true, OnReceiveCompleted treats a network reset, abort or connection reset as an
        /// ordinary end of stream, unless a send is in progress.
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// True when a handler was attached while a receive into ReceiveBuffer was already
        /// outstanding. ProcessReceived must then give the handler the bytes at SendOffset in
        /// ReceiveBuffer instead of WriteBuffer.
        /// </summary>
        internal bool usingTempBuffer;
        /// <summary>
        /// Checked by OnHandlerClosed: when set and the handler asks to close, the connection moves
        /// to Closing.
        /// </summary>
        private bool sendQueued;
        /// <summary>
        /// Delegate for ResolveLocalHost, run asynchronously through BeginInvoke by SetLocalHost.
        /// </summary>
        private WaitCallback localResolveCallback;
        /// <summary>
        /// Error from the last connect, receive or send. It is handed to OnConnectError or
        /// OnSendFailed when the connection ends and then cleared; it stays null on a clean close.
        /// </summary>
        private SslChainException pendingError;
        internal bool autoFlush;
        /// <summary>
        /// Settings record. Label is the remote host text, Text the local host text and Length the
        /// send buffer size. Data is the record delimiter, Offset the chunk size and Count a
        /// pending line terminator. IsPrimary is auto-flush, IsOptional linger and Flags the
        /// connection state. IsEnabled is the send permission, IsValid the copy-after-detach flag
        /// and IsReadOnly the persist-handler flag.
        /// </summary>
        private DsaKeyCodec.KeyRecord options;

        /// <summary>
        /// Passed to WaitWritable. socket lets it stop once the connection has been replaced.
        /// isSync says whether a writer is waiting itself or OnWritable must be raised once the
        /// socket is writable. WriteData sets isSync to false when its own wait throws.
        /// </summary>
        private sealed class AsyncWriteState
        {
            public object socket = null;
            public bool isSync = false;

            public AsyncWriteState(object socket, bool isSync)
            {
                this.socket = socket;
                this.isSync = isSync;
            }
        }

        /// <summary>
        /// Sets the defaults: 2048-byte chunks, 64 KiB OS buffer sizes, auto-flush, linger and
        /// blocking mode on, no delimiter, state Disconnected. It also wires the callbacks for DNS
        /// lookups, connect completion, receives and writability waits. An accepted socket, if
        /// given, is parked in Socket so the next CreateSocket adopts it.
        /// </summary>
        internal SocketConnection(RecordingSession session, Socket acceptedSocket, object syncObject)
            : base(syncObject)
        {
            socket = null;
            Socket = null;
            ConnectState = null;
            RemoteAddress = null;
            options.Label = "";
            remotePort = 0;
            ReceiveState = null;
            localAddress = null;
            IsConnected = false;
            options.Text = "";
            BytesSent = 0;
            IsReading = false;
            receiveBufferSize = 65536;
            options.Length = 65536;
            reuseAddress = false;
            IsWriting = false;
            options.Data = SessionBase.EmptyBytes;
            options.Offset = 2048;
            BytesReceived = 0;
            // -1 means no line terminator is waiting to be paired with the byte that follows it;
            // see ProcessPending.
            options.Count = -1;
            options.IsPrimary = true;
            options.IsOptional = true;
            IsSecure = false;
            IsAuthenticated = false;
            // IsDisposed holds the blocking flag; true makes sockets blocking and makes Send wait
            // until every byte is written.
            IsDisposed = true;
            ReceiveBuffer = null;
            ReceiveLength = 0;
            ReceiveOffset = 0;
            SendOffset = 0;
            reservedOffset = 0;
            options.IsEnabled = false;
            IsSending = false;
            SendLength = 0;
            sendPending = false;
            IsFlushing = false;
            IsRunning = false;
            options.Flags = StateDisconnected;
            isOpen = true;
            usingTempBuffer = false;
            options.IsValid = false;
            ReadCallbackState = null;
            WriteBuffer = null;
            sendQueued = false;
            options.IsReadOnly = false;
            pendingError = null;
            // CloseCallback is the connect worker queued by CreateSocket and SendCallback the
            // writability waiter started by WriteData.
            ReadCallback = new AsyncCallback(OnReceiveCompleted);
            localResolveCallback = ResolveLocalHost;
            ConnectCallback = ResolveRemoteHost;
            SendCallback = WaitWritable;
            CloseCallback = OnConnectCompleted;

            WorkerState = session;
            Socket = acceptedSocket;
            // 65537 bytes: ComputeFreeSpace keeps one slot empty so a full ring can be told from
            // an empty one, leaving 65536 usable bytes.
            ReceiveBuffer = new byte[65537];
        }

        /// <summary>
        /// Returns true when no socket exists, that is when the connection is neither open nor
        /// being opened.
        /// </summary>
        internal bool RethrowPending()
        {
            bool result = socket == null;
            return result;
        }

        /// <summary>
        /// Closes any current connection, raising OnSendFailed if one existed, then parks newSocket
        /// in Socket for CreateSocket to adopt on the next connect.
        /// </summary>
        internal void Attach(Socket newSocket)
        {
            Open(false, false);
            socket = null;
            Socket = newSocket;
        }

        /// <summary>
        /// Replaces the live socket directly, without closing the old one or touching the buffer
        /// positions.
        /// </summary>
        internal void SetSocket(Socket newSocket)
        {
            socket = newSocket;
        }

        internal Socket GetSyncObject()
        {
            Socket result = socket;
            return result;
        }

        /// <summary>
        /// Returns the attached stream processor kept in ReadCallbackState, or null when none is
        /// attached.
        /// </summary>
        internal IStreamProcessor GetStringValue()
        {
            IStreamProcessor result = (IStreamProcessor)ReadCallbackState;
            return result;
        }

        /// <summary>
        /// Reports the peer address of the connected socket. Before a connection, or when no
        /// endpoint is available, it returns the configured host text. Endpoint errors are wrapped
        /// in SslChainException.
        /// </summary>
        public String GetRemoteHostAddress()
        {
            string result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null && socket.RemoteEndPoint != null)
                {
                    try
                    {
                        result = ((IPEndPoint)socket.RemoteEndPoint).Address.ToString();
                    }
                    catch (Exception ex)
                    {
                        throw new SslChainException(ex);
                    }
                }
                else
                {
                    result = options.Label;
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// Stores the host text and works out RemoteAddress. Empty text leaves it null, so a later
        /// CreateSocket fails with ErrorInvalidRemoteHost, and a literal address is parsed without
        /// a lookup. Any other name is looked up on a worker while this thread calls
        /// ComputeRemaining until an address or error appears.
        /// </summary>
        internal void SetRemoteHost(String host)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null)
                {
                    // Refused while a socket exists, including during a connect.
                    throw new SslChainException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
                }
                options.Label = host ?? String.Empty;
                RemoteAddress = null;
                if (options.Label.Length == 0)
                {
                    return;
                }
                if (IPAddress.TryParse(options.Label, out RemoteAddress))
                {
                    return;
                }
                // A fresh token: ResolveRemoteHost writes only while ConnectState still holds it,
                // and the finally clears it, so a lookup finishing after this call returns is
                // ignored.
                ConnectState = new object();
                try
                {
                    WorkerState.ReleaseSession();
                    ConnectCallback.BeginInvoke(ConnectState, null, null);
                    // As in SetLocalHost, this loop also stops when the lookup sets PendingError.
                    while (RemoteAddress == null && WorkerState.PendingError == null)
                    {
                        WorkerState.ComputeRemaining();
                    }
                }
                finally
                {
                    ConnectState = null;
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Runs the DNS lookup for SetRemoteHost. It takes the first address, then the first one of
        /// the preferred family, IPv6 when IsConnected is true and IPv4 otherwise; with IPv4
        /// preferred and the list v6, v4a, v4b it picks v4a. Lookup errors are stored in
        /// WorkerState.PendingError rather than thrown on the worker.
        /// </summary>
        internal void ResolveRemoteHost(object state)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                // A stale call from an earlier SetRemoteHost carries another token and leaves
                // RemoteAddress alone.
                if (state != ConnectState)
                {
                    return;
                }

                try
                {
                    var entry = Dns.Resolve(options.Label);
                    RemoteAddress = entry.AddressList[0];
                    for (int i = 0; i < entry.AddressList.Length; i++)
                    {
                        if (entry.AddressList[i].AddressFamily == (IsConnected ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                        {
                            RemoteAddress = entry.AddressList[i];
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WorkerState.PendingError = new SslChainException(ex);
                }

                SystemHelpers2.ValidateObject(SyncObject);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Returns the connected endpoint's port, or the configured remotePort before a connection.
        /// </summary>
        internal int GetRemotePort()
        {
            int result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null && socket.RemoteEndPoint != null)
                {
                    try
                    {
                        result = ((IPEndPoint)socket.RemoteEndPoint).Port;
                    }
                    catch (Exception ex)
                    {
                        throw new SslChainException(ex);
                    }
                }
                else
                {
                    result = remotePort;
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        internal void SetRemotePort(int port)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null)
                {
                    throw new SslChainException(100, "Cannot change the RemotePort at this time. A connection is in progress.");
                }
                remotePort = port;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Falls back in three steps: the bound local endpoint address, then the configured local
        /// host text, then the machine's own host name.
        /// </summary>
        internal String GetLocalHost()
        {
            string result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null && socket.LocalEndPoint != null)
                {
                    try
                    {
                        result = ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
                    }
                    catch (Exception ex)
                    {
                        throw new SslChainException(ex);
                    }
                }
                else if (options.Text.Length > 0)
                {
                    result = options.Text;
                }
                else
                {
                    result = Dns.GetHostName();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// The IPv6 preference lives in IsConnected. It chooses the family preferred by the DNS
        /// lookups and the wildcard bind address in CreateSocket.
        /// </summary>
        internal void SetUseIPv6(bool value)
        {
            IsConnected = value;
        }

        internal bool GetUseIPv6()
        {
            bool result = IsConnected;
            return result;
        }

        internal bool GetIsOpen()
        {
            bool result = isOpen;
            return result;
        }

        internal void SetIsOpen(bool value)
        {
            isOpen = value;
        }

        internal bool GetReuseAddress()
        {
            bool result = reuseAddress;
            return result;
        }

        internal void SetReuseAddress(bool value)
        {
            reuseAddress = value;
        }

        /// <summary>
        /// Same steps as SetRemoteHost for the bind address, with ReceiveState as the lookup token;
        /// empty text leaves localAddress null, so CreateSocket uses the wildcard address.
        /// </summary>
        internal void SetLocalHost(String host)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null)
                {
                    throw new SslChainException(ErrorChangeLocalHost, "Cannot change the LocalHost at this time. A connection is in progress.");
                }
                if (host == null)
                {
                    host = "";
                }
                options.Text = host;
                localAddress = null;
                if (options.Text.Length == 0)
                {
                    return;
                }
                if (IPAddress.TryParse(options.Text, out localAddress))
                {
                    return;
                }
                ReceiveState = new object();
                try
                {
                    WorkerState.ReleaseSession();
                    localResolveCallback.BeginInvoke(ReceiveState, null, null);
                    while (localAddress == null && WorkerState.PendingError == null)
                    {
                        WorkerState.ComputeRemaining();
                    }
                }
                finally
                {
                    ReceiveState = null;
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Lookup for SetLocalHost with the same family preference as ResolveRemoteHost. It also
        /// clears ReceiveState once done, so another call with the same token does nothing.
        /// </summary>
        internal void ResolveLocalHost(object state)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (state != ReceiveState)
                {
                    return;
                }
                try
                {
                    var entry = Dns.Resolve(options.Text);
                    localAddress = entry.AddressList[0];
                    for (int i = 0; i < entry.AddressList.Length; i++)
                    {
                        if (entry.AddressList[i].AddressFamily == (IsConnected ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                        {
                            localAddress = entry.AddressList[i];
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    WorkerState.PendingError = new SslChainException(ex);
                }
                ReceiveState = null;
                SystemHelpers2.ValidateObject(SyncObject);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Before a connection it returns the configured local port kept in BytesSent; 0 means no
        /// fixed port.
        /// </summary>
        internal int GetLocalPort()
        {
            int result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null && socket.LocalEndPoint != null)
                {
                    try
                    {
                        result = ((IPEndPoint)socket.LocalEndPoint).Port;
                    }
                    catch (Exception ex)
                    {
                        throw new SslChainException(ex);
                    }
                }
                else
                {
                    result = BytesSent;
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        internal bool GetNoDelay()
        {
            bool result = IsReading;
            return result;
        }

        internal void SetNoDelay(bool value)
        {
            IsReading = value;
        }

        /// <summary>
        /// Stored in BytesSent; a nonzero port makes CreateSocket bind before connecting.
        /// </summary>
        internal void SetLocalPort(int port)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null)
                {
                    throw new SslChainException(SocketConnection.ErrorChangeLocalPort, "Cannot change the LocalPort at this time. A connection is in progress.");
                }
                BytesSent = port;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Sets the maximum chunk and record length, clamped because the ring holds at most
        /// ReceiveBuffer.Length - 1 bytes; for example 100000 becomes 65536. With auto-flush on,
        /// NotifyDataReady re-runs delivery so data already buffered is cut to the new size.
        /// </summary>
        protected internal void SetBufferSize(int size)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (size >= ReceiveBuffer.Length)
                {
                    size = ReceiveBuffer.Length - 1;
                }
                options.Offset = size;
                if (options.IsPrimary)
                {
                    this.NotifyDataReady();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Stores BytesReceived. When it is positive, ReadAvailable and ReadUntilDelimiter use the
        /// smaller of it and the SetBufferSize value; 512 and 2048 give 512-byte pieces.
        /// </summary>
        protected internal void SetMinimumReceive(int size)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                BytesReceived = size;
                if (options.IsPrimary)
                {
                    this.NotifyDataReady();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        protected internal int GetMinimumReceive()
        {
            int result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                result = BytesReceived;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        protected internal int GetBufferSize()
        {
            int result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                result = options.Offset;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// Applies the size to a connected socket only when it exceeds 2048 and is not 65536 on a
        /// platform whose major version is 6 or higher; failures are ignored. The value is stored
        /// either way, and ApplySocketOptions applies it by the same rule on the next connect.
        /// </summary>
        protected internal void SetReceiveBufferSize(int size)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        if (size > 2048 && !(size == 65536 && PlatformInfo.GetMajorVersion() >= 6))
                        {
                            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, size);
                        }
                    }
                    catch { }
                }
                receiveBufferSize = size;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        protected internal int GetReceiveBufferSize()
        {
            int result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                result = receiveBufferSize;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// Same rule as SetReceiveBufferSize, with the value kept in options.Length.
        /// </summary>
        protected internal void SetSendBufferSize(int size)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        if (size > 2048 && !(size == 65536 && PlatformInfo.GetMajorVersion() >= 6))
                        {
                            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, size);
                        }
                    }
                    catch { }
                }
                options.Length = size;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        protected internal int GetSendBufferSize()
        {
            int result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                result = options.Length;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// The flag lives in IsWriting and puts ProcessPending into line mode, where ReadLine
        /// splits at carriage return or line feed before any delimiter or chunk rule is tried.
        /// </summary>
        internal void SetUseDirectBuffers(bool value)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                IsWriting = value;
                if (options.IsPrimary)
                {
                    this.NotifyDataReady();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        internal bool GetUseDirectBuffers()
        {
            bool result = IsWriting;
            return result;
        }

        /// <summary>
        /// Sets options.Data, the record delimiter used by ReadUntilDelimiter. An empty array turns
        /// delimiter mode off and lets ReadAvailable return whatever is buffered.
        /// </summary>
        protected internal void SetSendBuffer(byte[] delimiter)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                options.Data = delimiter;
                if (options.IsPrimary)
                {
                    this.NotifyDataReady();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        protected internal byte[] GetSendBuffer()
        {
            byte[] result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                result = options.Data;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// Sets delimiter, chunk size and auto-flush together without taking SyncObject or
        /// re-running delivery; buffered data is cut by the new values on the next NotifyDataReady.
        /// </summary>
        internal void SetBuffer(byte[] delimiter, int size, bool flush)
        {
            options.Data = delimiter;
            options.Offset = size;
            options.IsPrimary = flush;
        }

        /// <summary>
        /// Acts only while connected; before that the call is ignored and the value is not kept for
        /// later. Failures raise code 202.
        /// </summary>
        public void SetOutOfBandInline(bool value)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (this.IsStateReady())
                {
                    try
                    {
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, value ? 1 : 0);
                    }
                    catch (Exception ex)
                    {
                        throw new SslChainException(202, "Could not set OutOfBand: " + ex.Message);
                    }
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Reads the live socket option; false whenever not connected.
        /// </summary>
        public bool GetOutOfBandInline()
        {
            bool result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (this.IsStateReady())
                {
                    result = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;
                }
                else
                {
                    result = false;
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// Enabled linger uses a zero timeout, which makes Close drop unsent data and reset the
        /// connection instead of shutting down gracefully. The choice is kept in options.IsOptional
        /// and reapplied by ApplySocketOptions.
        /// </summary>
        internal void SetLingerEnabled(bool value)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        object lingerOption = new LingerOption(value, 0);
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
                    }
                    catch { }
                }
                options.IsOptional = value;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Refreshes the stored flag from the socket when connected, so it shows what the OS holds.
        /// </summary>
        internal bool GetLingerEnabled()
        {
            bool result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        LingerOption lingerOption = (LingerOption)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger);
                        options.IsOptional = lingerOption.Enabled;
                    }
                    catch { }
                }
                result = options.IsOptional;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// Kept in IsAuthenticated and reapplied by ApplySocketOptions; errors setting it on a live
        /// socket are ignored.
        /// </summary>
        internal void SetKeepAlive(bool value)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value ? 1 : 0);
                    }
                    catch { }
                }
                IsAuthenticated = value;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        internal bool GetKeepAlive()
        {
            bool result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                result = IsAuthenticated;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// Kept in IsSecure and applied at the Tcp option level, like ApplySocketOptions does.
        /// </summary>
        internal void SetDebug(bool value)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null && socket.Connected)
                {
                    try
                    {
                        socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, value);
                    }
                    catch { }
                }
                IsSecure = value;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        internal bool GetDebug()
        {
            bool result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                result = IsSecure;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        internal bool GetAutoFlush()
        {
            bool result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                result = options.IsPrimary;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// While options.IsPrimary is false, ProcessPending keeps data buffered without delivering
        /// it; turning it on delivers what has piled up. ReleaseSocket clears it on each close.
        /// </summary>
        internal void SetAutoFlush(bool value)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                options.IsPrimary = value;
                if (value)
                {
                    this.NotifyDataReady();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// True only in the Connected state; Closing counts as not ready.
        /// </summary>
        internal bool IsStateReady()
        {
            bool result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                result = options.Flags == StateConnected;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        internal bool IsStateNotReady()
        {
            bool result = !this.IsStateReady();
            return result;
        }

        /// <summary>
        /// With connect true it starts a connect, refusing if a socket exists: code 104 if it is
        /// connected, 1105 if a connect is still running. A nonzero WorkerState.TimeoutCount
        /// selects sync mode. Passing false closes the connection.
        /// </summary>
        internal void Connect(bool connect)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (connect && socket != null)
                {
                    if (socket.Connected)
                    {
                        throw new SslChainException(104, "Already connected. If you want to reconnect, close the current connection first.");
                    }
                    throw new SslChainException(ErrorAlreadyConnecting, "Already connecting. If you want to reconnect, close the current connection first.");
                }
                Open(connect, WorkerState.TimeoutCount != 0);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// With connect true it closes the send permission, creates the socket and, in sync mode,
        /// waits until CompleteConnect reports Connected. A failed connect closes the socket, so
        /// the wait sees null and throws ErrorConnectionDropped, and any SslChainException closes
        /// before being rethrown. With connect false it closes an existing connection and reports
        /// pendingError through OnSendFailed.
        /// </summary>
        internal void Open(bool connect, bool wait)
        {
            if (connect)
            {
                PortNumber = wait ? ModeSync : ModeAsync;
                // Sends are refused with ErrorWouldBlock until CompleteConnect opens the
                // permission.
                options.IsEnabled = false;
                try
                {
                    this.CreateSocket();
                    if (PortNumber == ModeSync)
                    {
                        while (!this.IsStateReady())
                        {
                            if (socket == null)
                            {
                                throw new SslChainException(SocketConnection.ErrorConnectionDropped, "Connection dropped by remote host.");
                            }
                            WorkerState.ComputeRemaining();
                        }
                    }
                }
                catch (SslChainException ex)
                {
                    CloseConnection();
                    throw ex;
                }
            }
            else
            {
                if (socket != null)
                {
                    CloseConnection();
                    OnSendFailed(pendingError);
                    pendingError = null;
                }
            }
        }

        /// <summary>
        /// Resets the ring and state and requires a RemoteAddress. It adopts the socket parked in
        /// Socket, or creates a TCP socket of the remote address family, binding first when a local
        /// port or host was set. The connect runs on the thread pool in OnConnectCompleted, with
        /// the socket as the state identifying this attempt.
        /// </summary>
        internal void CreateSocket()
        {
            WorkerState.PendingError = null;
            ReceiveLength = ReceiveOffset = SendOffset = 0;
            options.Flags = StateDisconnected;
            if (RemoteAddress == null)
            {
                throw new SslChainException(ErrorInvalidRemoteHost, "The RemoteHost address is invalid.");
            }
            if (localAddress == null)
            {
                localAddress = IsConnected ? IPAddress.IPv6Any : IPAddress.Any;
            }
            if (Socket != null)
            {
                socket = Socket;
                Socket = null;
            }
            else
            {
                socket = new Socket(RemoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Without a local port or host the OS chooses the local endpoint when connecting.
                if (BytesSent != 0 || options.Text.Length > 0)
                {
                    try
                    {
                        if (reuseAddress)
                        {
                            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        }
                        socket.Bind(new IPEndPoint(localAddress, BytesSent));
                    }
                    catch (Exception ex)
                    {
                        throw new SslChainException(ex);
                    }
                }
            }
            ThreadPool.QueueUserWorkItem(CloseCallback, socket);
        }

        /// <summary>
        /// Applied to the live socket only while connected. The choice is kept in IsDisposed, which
        /// ApplySocketOptions and DetachHandler reapply and SendRange uses as its wait flag.
        /// </summary>
        internal void SetBlocking(bool value)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (this.IsStateReady())
                {
                    socket.Blocking = value;
                }
                IsDisposed = value;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        internal bool IsBlocking()
        {
            bool result;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket != null)
                {
                    result = socket.Blocking;
                }
                else
                {
                    result = IsDisposed;
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            return result;
        }

        /// <summary>
        /// Runs on the thread pool and returns if its state is no longer the live socket. IsRunning
        /// is set under the lock, so ReleaseSocket waits for this worker, and the blocking Connect
        /// then runs outside the lock. An adopted socket that is already connected, or an error
        /// already pending, skips the connect.
        /// </summary>
        internal void OnConnectCompleted(object state)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (state != (object)socket)
                {
                    return;
                }
                IsRunning = true;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            try
            {
                if (!socket.Connected)
                {
                    if (pendingError == null)
                    {
                        try
                        {
                            socket.Connect(new IPEndPoint(RemoteAddress, remotePort));
                        }
                        catch (Exception ex)
                        {
                            // Kept for CompleteConnect, which hands it to OnConnectError.
                            pendingError = new SslChainException(ex, SessionBase.Code700, "Connection failed: " + ex.Message);
                        }
                    }
                }
                CompleteConnect(socket);
            }
            catch { }
        }

        /// <summary>
        /// On success it applies the stored options, enters Connected, sets sendPending, opens the
        /// send permission and raises the success hooks. It stops there if those hooks replaced the
        /// socket; otherwise NotifyDataReady ends in FlushSend posting the first BeginReceive. On
        /// failure it closes and reports the error.
        /// </summary>
        private void CompleteConnect(object state)
        {
            try
            {
                object lockObject;
                Monitor.Enter(lockObject = SyncObject);
                try
                {
                    IsRunning = false;
                    if (socket != null && socket.Connected)
                    {
                        ApplySocketOptions();
                        options.Flags = StateConnected;
                        sendPending = true;
                        options.IsEnabled = true;
                        OnConnectSuccess();
                        if (state != (object)socket)
                        {
                            return;
                        }
                        this.NotifyDataReady();
                    }
                    else
                    {
                        CloseConnection();
                        OnConnectError(pendingError);
                        pendingError = null;
                    }
                    SystemHelpers2.ValidateObject(SyncObject);
                }
                finally
                {
                    Monitor.Exit(lockObject);
                }
            }
            catch { }
        }

        /// <summary>
        /// Moves start by step around the ring and returns the new index if at least required bytes
        /// lie between it and SendOffset, otherwise -1. With a 65537-byte ring, start 65536, step
        /// 1, SendOffset 3 and required 2 give index 0 with 3 bytes left, so 0. With required 0 it
        /// always returns the index.
        /// </summary>
        private int FindNext(int start, int step, int required)
        {
            int index = WrapIndex(start, step);
            int result = WrapIndex(SendOffset, -index) >= required ? index : -1;
            return result;
        }

        /// <summary>
        /// Copies count bytes from the read position ReceiveLength, in two pieces when they wrap
        /// past the array end; ReceiveLength 65530 and count 10 copy 7 bytes from 65530 and 3 from
        /// 0. count must not exceed the bytes buffered.
        /// </summary>
        internal void CopyFromBuffer(byte[] target, int count)
        {
            // A write position ahead of the read position means the buffered data is contiguous.
            if (SendOffset > ReceiveLength)
            {
                Array.Copy(ReceiveBuffer, ReceiveLength, target, 0, count);
                return;
            }
            if (ReceiveLength + count <= ReceiveBuffer.Length)
            {
                Array.Copy(ReceiveBuffer, ReceiveLength, target, 0, count);
                return;
            }
            Array.Copy(ReceiveBuffer, ReceiveLength, target, 0, ReceiveBuffer.Length - ReceiveLength);
            int remaining = count - (ReceiveBuffer.Length - ReceiveLength);
            Array.Copy(ReceiveBuffer, 0, target, ReceiveBuffer.Length - ReceiveLength, remaining);
        }

        /// <summary>
        /// Adds delta and wraps once into 0..ReceiveBuffer.Length-1, so the size of delta must not
        /// exceed the array length; (65536, 1) gives 0 and (5, -10) gives 65532. With a negative
        /// delta it measures distance: WrapIndex(SendOffset, -ReceiveLength) is the number of bytes
        /// buffered.
        /// </summary>
        internal int WrapIndex(int index, int delta)
        {
            int wrapped = index + delta;
            if (wrapped < 0)
            {
                wrapped += ReceiveBuffer.Length;
            }
            else
            {
                if (wrapped >= ReceiveBuffer.Length)
                {
                    wrapped -= ReceiveBuffer.Length;
                }
            }
            int result = wrapped;
            return result;
        }

        /// <summary>
        /// Scans from ReceiveOffset for the delimiter, comparing only where at least
        /// delimiter.Length bytes are buffered. It returns the bytes before the delimiter with
        /// found set and ReceiveOffset past it, or the capped length with found false. With too
        /// little data it returns null and ReceiveOffset stays at the last position checked for the
        /// next call.
        /// </summary>
        private byte[] ReadUntilDelimiter(byte[] delimiter, ref bool found)
        {
            int next = ReceiveOffset;
            int step = 0;
            int delimiterLength = delimiter.Length;
            byte[] data = null;
            int maxLength = options.Offset;
            if (BytesReceived > 0)
            {
                maxLength = Math.Min(BytesReceived, maxLength);
            }
            // The first pass uses step 0 so the position left by an earlier call is checked again;
            // later passes move one byte.
            while ((next = this.FindNext(ReceiveOffset, step, delimiterLength)) != -1)
            {
                ReceiveOffset = next;
                // The length cap is checked before the delimiter, so a record reaching maxLength
                // is cut there even if the delimiter starts at that position.
                if (maxLength > 0 && WrapIndex(ReceiveOffset, -ReceiveLength) == maxLength)
                {
                    data = new byte[maxLength];
                    CopyFromBuffer(data, maxLength);
                    break;
                }
                int position = ReceiveOffset;
                int matched = 0;
                while (matched < delimiterLength && ReceiveBuffer[position] == delimiter[matched])
                {
                    position = WrapIndex(position, 1);
                    ++matched;
                }
                if (matched == delimiterLength)
                {
                    // Example: "AB" then CR LF, delimiter CR LF, ReceiveLength 0; the match at 2
                    // leaves position 4, so length is 4 - 0 - 2 = 2.
                    int length = WrapIndex(position, -ReceiveLength) - delimiterLength;
                    data = new byte[length];
                    CopyFromBuffer(data, length);
                    ReceiveOffset = position;
                    found = true;
                    break;
                }
                step = 1;
            }
            byte[] result = data;
            return result;
        }

        /// <summary>
        /// Finds the next carriage return (13) or line feed (10), returns the bytes before it and
        /// leaves ReceiveOffset past it. The terminator is kept in options.Count so ProcessPending
        /// can swallow the other half of a CR LF or LF CR pair. It returns null when no terminator
        /// is buffered yet.
        /// </summary>
        private byte[] ReadLine()
        {
            int next = ReceiveOffset;
            int step = 0;
            byte[] line = null;
            while ((next = this.FindNext(ReceiveOffset, step, 1)) != -1)
            {
                ReceiveOffset = next;
                int current = ReceiveBuffer[ReceiveOffset];
                if (current == 10 || current == 13)
                {
                    ReceiveOffset = WrapIndex(ReceiveOffset, 1);
                    // Example: "HI" then CR at positions 0..2 with ReceiveLength 0; ReceiveOffset
                    // becomes 3 and the length is 3 - 0 - 1 = 2.
                    int length = WrapIndex(ReceiveOffset, -ReceiveLength) - 1;
                    line = new byte[length];
                    CopyFromBuffer(line, length);
                    options.Count = current;
                    break;
                }
                step = 1;
            }
            return line;
        }

        /// <summary>
        /// Returns a fixed chunk when that many bytes are buffered. Otherwise, with no delimiter
        /// set, it returns everything buffered; with a delimiter set it returns null and waits for
        /// more. Size 2048 with 5000 bytes buffered gives 2048, then 2048, then 904.
        /// </summary>
        internal byte[] ReadAvailable()
        {
            int size = options.Offset;
            byte[] data = null;
            if (BytesReceived > 0)
            {
                size = Math.Min(BytesReceived, size);
            }
            if (size > 0 && WrapIndex(SendOffset, -ReceiveLength) >= size)
            {
                data = new byte[size];
                CopyFromBuffer(data, size);
                ReceiveOffset = WrapIndex(ReceiveLength, size);
            }
            else
            {
                if (options.Data.Length == 0)
                {
                    int length = WrapIndex(SendOffset, -ReceiveLength);
                    data = new byte[length];
                    CopyFromBuffer(data, length);
                    ReceiveOffset = SendOffset;
                }
            }
            return data;
        }

        public int GetFreeSpace()
        {
            int result = ComputeFreeSpace();
            return result;
        }

        /// <summary>
        /// Stores caller-supplied bytes into the ring at the write position, up to the contiguous
        /// free space, and returns how many it took; 500 offered with 99 free stores 99. Delivery
        /// goes through ProcessPending(false), which runs even while Disconnected and neither posts
        /// a receive nor finishes a close.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            int copied = Math.Min(count, ComputeFreeSpace());
            Array.Copy(buffer, offset, ReceiveBuffer, SendOffset, copied);
            WorkerState.RecordSendRange(1, buffer, offset, copied);
            SendOffset = WrapIndex(SendOffset, copied);
            NotifyDataReceived();
            int result = copied;
            return result;
        }

        public void NotifyDataReceived()
        {
            ProcessPending(false);
        }

        internal void NotifyDataReady()
        {
            ProcessPending(true);
        }

        /// <summary>
        /// Delivers buffered data to OnDataReceived, trying lines when IsWriting is set, then
        /// records when a delimiter is set, then chunks from ReadAvailable, until nothing more can
        /// be cut. A nested call, seen through IsFlushing, returns without delivering. So does a
        /// call from a thread other than WorkerState.MasterThread when that thread is set.
        /// </summary>
        internal void ProcessPending(bool fromSocket)
        {
            if (fromSocket && options.Flags == StateDisconnected)
            {
                return;
            }
            if (IsFlushing || (WorkerState.MasterThread != null && Thread.CurrentThread != WorkerState.MasterThread))
            {
                SystemHelpers2.ValidateObject(SyncObject);
                return;
            }
            IsFlushing = true;
            try
            {
                Socket current = socket;
                // The loop stops when the socket changes, which OnDataReceived can cause by
                // closing or reconnecting.
                while (current == socket)
                {
                    // After a line ended in CR or LF, a next byte of the other kind (13 + 10 = 23)
                    // is skipped, so CR LF counts as one terminator; two LFs sum to 20 and yield
                    // an empty line. If the next byte has not arrived, the loop stops and the
                    // check waits.
                    if (options.Count != -1)
                    {
                        if (ReceiveOffset == SendOffset)
                        {
                            break;
                        }
                        if (options.Count + ReceiveBuffer[ReceiveOffset] == 23)
                        {
                            // FindNext with required 0 just steps one byte, consuming the second
                            // half of the pair.
                            ReceiveLength = ReceiveOffset = this.FindNext(ReceiveOffset, 1, 0);
                        }
                        options.Count = -1;
                    }
                    if (!options.IsPrimary)
                    {
                        break;
                    }
                    if (ReceiveLength != SendOffset)
                    {
                        if (IsWriting)
                        {
                            byte[] line = this.ReadLine();

                            if (line != null)
                            {
                                // Moving the read position to the scan position consumes the
                                // delivered bytes before the callback runs.
                                ReceiveLength = ReceiveOffset;
                                WorkerState.OnTimeoutChanged(line.Length);
                                OnDataReceived(line, true);
                                continue;
                            }
                        }
                        if (options.Data.Length != 0)
                        {
                            bool found = false;
                            byte[] record = this.ReadUntilDelimiter(options.Data, ref found);

                            if (record != null)
                            {
                                ReceiveLength = ReceiveOffset;
                                WorkerState.OnTimeoutChanged(record.Length);
                                OnDataReceived(record, found);
                                continue;
                            }
                        }
                        byte[] chunk = this.ReadAvailable();
                        if (chunk != null)
                        {
                            ReceiveLength = ReceiveOffset;
                            WorkerState.OnTimeoutChanged(chunk.Length);
                            OnDataReceived(chunk, false);
                            continue;
                        }
                    }
                    // Once the peer has closed and nothing else can be cut, leftover bytes
                    // matching no rule are dropped so the close can go ahead.
                    if (fromSocket && options.Flags == StateClosing)
                    {
                        ReceiveLength = ReceiveOffset = SendOffset;
                    }
                    break;
                }
            }
            finally
            {
                IsFlushing = false;
            }
            // The close completes only when every buffered byte has been consumed; with auto-flush
            // off the data stays and the close waits.
            if ((fromSocket && options.Flags == StateClosing) && ReceiveLength == SendOffset)
            {
                CloseConnection();
                OnSendFailed(pendingError);
                pendingError = null;
            }
            // Only a connected session posts the next receive; FlushSend itself also checks
            // sendPending and free space.
            if (fromSocket && options.Flags == StateConnected)
            {
                FlushSend();
            }
        }

        /// <summary>
        /// Returns the contiguous free bytes at the write position, excluding the slot kept empty.
        /// With 65537 bytes: read 0 and write 0 give 65536; read 100 and write 65000 give 537;
        /// after wrapping, read 100 and write 0 give 99.
        /// </summary>
        internal int ComputeFreeSpace()
        {
            int free, result;
            if (SendOffset >= ReceiveLength)
            {
                free = ReceiveBuffer.Length - SendOffset;
                if (ReceiveLength == 0)
                {
                    // With the read position at 0, filling to the end would wrap the write
                    // position onto it and make a full ring look empty.
                    --free;
                }
            }
            else
            {
                free = ReceiveLength - SendOffset - 1;
            }
            result = free;
            return result;
        }

        public void SetSendQueued(bool value)
        {
            sendQueued = value;
        }

        public bool IsSendQueued()
        {
            bool result = sendQueued;
            return result;
        }

        /// <summary>
        /// When set, DetachHandler asks the handler to finish through TryContinueHandshake and
        /// waits for it to clear itself instead of dropping it at once.
        /// </summary>
        public void SetPersistHandler(bool value)
        {
            options.IsReadOnly = value;
        }

        public bool GetPersistHandler()
        {
            bool result = options.IsReadOnly;
            return result;
        }

        /// <summary>
        /// Puts a stream processor between socket and ring. Raw receives go into the 20480-byte
        /// WriteBuffer and to the handler, and its decoded bytes reach the ring through FlushSend.
        /// If a receive into ReceiveBuffer is already outstanding, usingTempBuffer marks its bytes
        /// for the handler; if none is outstanding, one is posted at once.
        /// </summary>
        internal void AttachHandler(IStreamProcessor handler)
        {
            socket.Blocking = true;
            WriteBuffer = new Byte[20480];
            usingTempBuffer = !sendPending;
            options.IsValid = false;
            ReadCallbackState = handler;
            ReadCallbackState.Connect(this);
            if (sendPending)
            {
                // IsFlushing is cleared so the NotifyDataReady inside FlushSend is not turned away
                // as a nested call.
                IsFlushing = false;
                FlushSend();
            }
        }

        /// <summary>
        /// Without persist it clears the handler at once and sets options.IsValid, so a receive
        /// still outstanding into WriteBuffer is copied into the ring on completion. With persist
        /// it calls ComputeRemaining until the handler is cleared, for example by OnHandlerClosed.
        /// Blocking mode is then restored from IsDisposed.
        /// </summary>
        internal void DetachHandler()
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (ReadCallbackState != null)
                {
                    if (options.IsReadOnly)
                    {
                        ReadCallbackState.TryContinueHandshake();
                    }
                    else
                    {
                        ReadCallbackState = null;
                        options.IsValid = true;
                        usingTempBuffer = false;
                    }
                }
                while (ReadCallbackState != null)
                {
                    WorkerState.ComputeRemaining();
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            socket.Blocking = IsDisposed;
        }

        /// <summary>
        /// Posts one BeginReceive when none is outstanding and the ring has contiguous free space;
        /// a full ring posts nothing until delivery frees space and ProcessPending calls here
        /// again. With a handler, decoded bytes it holds are copied into the ring first and
        /// delivered through NotifyDataReady, which comes back here.
        /// </summary>
        internal void FlushSend()
        {
            if (!sendPending)
            {
                return;
            }
            int count = ComputeFreeSpace();
            if (count <= 0)
            {
                return;
            }
            // Cleared before posting so a later call cannot post a second receive; ProcessReceived
            // sets it again when this one completes.
            sendPending = false;
            byte[] buffer = ReceiveBuffer;
            int offset = SendOffset;
            if (ReadCallbackState != null)
            {
                if (ReadCallbackState.HasBufferedData())
                {
                    int read = ReadCallbackState.ReadDecrypted(buffer, offset, count);
                    WorkerState.RecordSendRange(1, buffer, offset, read);
                    SendOffset = WrapIndex(SendOffset, read);
                    sendPending = true;
                    NotifyDataReady();
                    return;
                }
                buffer = WriteBuffer;
                offset = 0;
                count = WriteBuffer.Length;
            }
            try
            {
                // The socket is the async state so OnReceiveCompleted can drop completions
                // belonging to an older socket.
                socket.BeginReceive(buffer, offset, count, SocketFlags.None, ReadCallback, socket);
            }
            catch (Exception ex)
            {
                // A failed post is reported and the connection closed; errors from the close are
                // ignored.
                OnSocketError(new SslChainException(ex));
                try
                {
                    Open(false, false);
                }
                catch { }
            }
        }

        /// <summary>
        /// Finishes a receive under the lock, ignoring completions for a replaced socket. A failed
        /// receive counts as zero bytes and so as end of stream.
        /// </summary>
        internal void OnReceiveCompleted(IAsyncResult asyncResult)
        {
            int received;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (asyncResult.AsyncState != (object)socket)
                {
                    return;
                }
                received = 0;
                try
                {
                    received = socket.EndReceive(asyncResult);
                }
                catch (Exception ex)
                {
                    if (isOpen)
                    {
                        if (ex is SocketException)
                        {
                            // Winsock network reset (10052), connection aborted (10053) and
                            // connection reset (10054) become a plain close, with no error kept,
                            // when isOpen is set and no send is running.
                            switch (((SocketException)ex).ErrorCode)
                            {
                            case 10052:
                            case 10053:
                            case 10054:
                                if (!IsSending)
                                {
                                    ex = null;
                                }
                                break;
                            }
                        }
                    }
                    if (ex != null)
                    {
                        pendingError = new SslChainException(ex);
                    }
                }
                ProcessReceived(received);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// With a handler, raw bytes go to it and the ring is not advanced. If IsValid marks a
        /// handler detached during this receive, the bytes are in WriteBuffer and are copied into
        /// the ring in two parts around the array end. Otherwise the receive wrote straight into
        /// the ring at SendOffset. Zero bytes sets Closing, and NotifyDataReady then delivers and
        /// posts the next receive.
        /// </summary>
        private void ProcessReceived(int received)
        {
            try
            {
                if (received > 0)
                {
                    if (ReadCallbackState != null)
                    {
                        if (usingTempBuffer)
                        {
                            ReadCallbackState.EnqueueReceived(ReceiveBuffer, SendOffset, received);
                            usingTempBuffer = false;
                        }
                        else
                        {
                            ReadCallbackState.EnqueueReceived(WriteBuffer, 0, received);
                        }
                        received = 0;
                    }
                    if (options.IsValid)
                    {
                        if (WriteBuffer != null)
                        {
                            // Example: SendOffset 65530 and 20 bytes: 7 go to the end of the array
                            // and 13 to the start.
                            int first = Math.Min(received, ReceiveBuffer.Length - SendOffset);
                            Buffer.BlockCopy(WriteBuffer, 0, ReceiveBuffer, SendOffset, first);
                            Buffer.BlockCopy(WriteBuffer, first, ReceiveBuffer, 0, received - first);
                            WorkerState.RecordSendRange(1, WriteBuffer, 0, received);
                        }
                        else
                        {
                            received = 0;
                        }
                        options.IsValid = false;
                        ReadCallbackState = null;
                        WriteBuffer = null;
                    }
                    else if (ReadCallbackState == null)
                    {
                        WorkerState.RecordSendRange(1, ReceiveBuffer, SendOffset, received);
                    }
                    // WrapIndex also covers bytes from WriteBuffer that wrapped to the start of
                    // the array. FlushSend passes ComputeFreeSpace, which never crosses the end.
                    SendOffset = WrapIndex(SendOffset, received);
                    sendPending = true;
                }
                else
                {
                    options.Flags = StateClosing;
                }
                NotifyDataReady();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets a still-connected handler run TryContinueHandshake, drops the handler and its
        /// buffer, then releases the socket.
        /// </summary>
        private void CloseConnection()
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (ReadCallbackState != null)
                {
                    if (options.Flags != StateDisconnected && options.Flags != StateClosing)
                    {
                        ReadCallbackState.TryContinueHandshake();
                    }
                    ReadCallbackState = null;
                    WriteBuffer = null;
                    options.IsValid = usingTempBuffer = false;
                }
                ReleaseSocket();
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Turns auto-flush and receiving off and waits for a running connect worker. It shuts down
        /// receiving, waits for any WriteData in progress, shuts down sending and closes the
        /// socket, then resets the ring and state. ObjectDisposedException is ignored at each step;
        /// other errors go to OnSocketError without stopping the rest.
        /// </summary>
        private void ReleaseSocket()
        {
            options.IsPrimary = sendPending = false;
            if (socket != null)
            {
                while (IsRunning)
                {
                    WorkerState.ComputeRemaining();
                }
                try
                {
                    socket.Shutdown(SocketShutdown.Receive);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    OnSocketError(new SslChainException(ex));
                }
                while (IsSending)
                {
                    WorkerState.ComputeRemaining();
                }
                try
                {
                    socket.Shutdown(SocketShutdown.Send);
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    OnSocketError(new SslChainException(ex));
                }
                try
                {
                    socket.Close();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception ex)
                {
                    OnSocketError(new SslChainException(ex));
                }
                socket = null;
            }
            SendOffset = ReceiveOffset = ReceiveLength = 0;
            options.Flags = StateDisconnected;
        }

        /// <summary>
        /// Bytes counted by the last WriteData, or the value SendBufferedEx put there.
        /// </summary>
        internal int GetTransferredCount()
        {
            int result = SendLength;
            return result;
        }

        /// <summary>
        /// Sends out-of-band data only while connected; null or empty data and a closed connection
        /// make it do nothing. Errors are raised with code 0.
        /// </summary>
        internal void SendUrgent(byte[] data)
        {
            if ((data != null && data.Length > 0 && this.IsStateReady()))
            {
                try
                {
                    socket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
                }
                catch (Exception ex)
                {
                    String message = "Error sending TCP urgent data: " + ex.Message;
                    throw new SslChainException(0, message);
                }
            }
        }

        internal void Send(byte[] data)
        {
            SendRange(data, 0, data.Length);
        }

        /// <summary>
        /// Requires a socket, then sends with waiting on only in blocking mode, as kept in
        /// IsDisposed.
        /// </summary>
        internal void SendRange(byte[] data, int offset, int count)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (socket == null)
                {
                    throw new SslChainException(1117, "Action impossible while not connected.");
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            SendInternal(data, offset, count, 1, IsDisposed);
        }

        /// <summary>
        /// Always waits for the whole range; flags other than 1 make WriteData raise OnDataSent.
        /// </summary>
        internal void SendWithFlags(byte[] data, int offset, int count, int flags)
        {
            SendInternal(data, offset, count, flags, true);
        }

        /// <summary>
        /// options.IsEnabled is the send permission, false while another send runs, before a
        /// connect completes and while waiting for writability. It is taken here, so a concurrent
        /// send fails with ErrorWouldBlock; WriteData or WaitWritable sets it back.
        /// </summary>
        internal void SendInternal(byte[] data, int offset, int count, int flags, bool wait)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                if (!options.IsEnabled)
                {
                    throw new SslChainException(SocketConnection.ErrorWouldBlock, "Operation would block.");
                }
                options.IsEnabled = false;
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            // Outgoing ranges are recorded with 0 before the handler or socket sees them; received
            // data is recorded with 1.
            WorkerState.RecordSendRange(0, data, offset, count);
            if (ReadCallbackState != null)
            {
                ReadCallbackState.SendEncrypted(data, offset, count, flags);
            }
            else
            {
                WriteData(data, offset, count, flags, wait);
            }
        }

        /// <summary>
        /// Runs on the thread pool after a send would block. Under the lock it polls until the
        /// socket is writable or changes, then restores the send permission and, for a non-waiting
        /// writer, raises OnWritable so the caller can retry. Poll errors are ignored and the loop
        /// continues.
        /// </summary>
        private void WaitWritable(object state)
        {
            AsyncWriteState writeState = (AsyncWriteState)state;
            object target = writeState.socket;
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                while (options.IsEnabled == false)
                {
                    if (socket == null || target != (object)socket)
                    {
                        return;
                    }
                    try
                    {
                        bool writable = socket.Poll(SelectTimeoutMs, SelectMode.SelectWrite);

                        options.IsEnabled = writable;
                        SystemHelpers2.CheckValue(SyncObject, 10);
                        if (!writeState.isSync)
                        {
                            WorkerState.WaitFor(1);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                if (target != (object)socket)
                {
                    return;
                }
                options.IsEnabled = true;
                if (!writeState.isSync)
                {
                    OnWritable();
                }
                SystemHelpers2.ValidateObject(SyncObject);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Copies the stored settings onto a newly connected socket: blocking, TCP debug,
        /// keep-alive, buffer sizes and linger. When the socket refuses a setting, the stored value
        /// is replaced by what the socket reports, so the getters show the real state.
        /// </summary>
        internal void ApplySocketOptions()
        {
            socket.Blocking = IsDisposed;
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, IsSecure ? 1 : 0);
            }
            catch
            {
                try
                {
                    // The option is read back as 1 or 0.
                    IsSecure = (int)socket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug) == 1;
                }
                catch
                {
                }
            }
            try
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, IsAuthenticated ? 1 : 0);
            }
            catch
            {
                try
                {
                    IsAuthenticated = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1;
                }
                catch
                {
                }
            }
            try
            {
                if (receiveBufferSize > 2048 && !(receiveBufferSize == 65536 && PlatformInfo.GetMajorVersion() >= 6))
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
                }
            }
            catch
            {
                try
                {
                    receiveBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
                }
                catch { }
            }
            try
            {
                if (options.Length > 2048 && !(options.Length == 65536 && PlatformInfo.GetMajorVersion() >= 6))
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, options.Length);
                }
            }
            catch
            {
                try
                {
                    options.Length = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
                }
                catch { }
            }
            object lingerOption = null;
            try
            {
                lingerOption = new LingerOption(options.IsOptional, 0);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
            }
            catch
            {
                try
                {
                    lingerOption = (LingerOption)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger);
                    options.IsOptional = ((LingerOption)lingerOption).Enabled;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Raises OnConnectFailed with null to report success, then OnWritable while the socket is
        /// still there.
        /// </summary>
        internal void OnConnectSuccess()
        {
            if (PortNumber == ModeSync)
            {
                SystemHelpers2.ValidateObject(SyncObject);
            }
            WorkerState.OnTimeoutChanged(0);
            OnConnectFailed(null);
            if (socket != null)
            {
                OnWritable();
            }
        }

        /// <summary>
        /// In sync mode the error is also placed in WorkerState.PendingError, but an error already
        /// there is kept.
        /// </summary>
        internal void OnConnectError(SslChainException error)
        {
            if ((PortNumber == ModeSync && WorkerState.PendingError == null))
            {
                WorkerState.PendingError = error;
            }
            OnConnectFailed(error);
            SystemHelpers2.ValidateObject(SyncObject);
        }

        /// <summary>
        /// Overridable hooks, empty here; OnConnectFailed receives null after a successful connect.
        /// </summary>
        public virtual void OnConnectFailed(SslChainException error)
        {
        }

        /// <summary>
        /// Raised when a connection ends, with the pending error or null for a clean close, and
        /// when a send fails.
        /// </summary>
        public virtual void OnSendFailed(SslChainException error)
        {
        }

        /// <summary>
        /// complete is true for a delimiter-terminated record or a line from line mode; chunks and
        /// length-capped records pass false.
        /// </summary>
        public virtual void OnDataReceived(byte[] data, bool complete)
        {
        }

        public virtual void OnSocketError(SslChainException error)
        {
        }

        public virtual void OnWritable()
        {
        }

        public virtual void OnDataSent(int count, byte[] data)
        {
        }

        /// <summary>
        /// Sends count bytes, adding each Send result to SendLength. With wait set it polls for
        /// writability before each Send, calling ComputeRemaining between polls, and loops until
        /// all bytes are out; without it, one Send is made and the rest is left to the caller.
        /// IsSending makes ReleaseSocket wait and keeps resets from counting as clean closes.
        /// </summary>
        public void WriteData(byte[] data, int offset, int count, int flags, bool wait)
        {
            SendLength = 0;
            try
            {
                IsSending = true;
                object current = socket;
                object lockObject;
                while (count > 0)
                {
                    Monitor.Enter(lockObject = SyncObject);
                    try
                    {
                        // The poll runs only while the same socket is live and no error is
                        // pending.
                        while (pendingError == null && wait != false && socket != null && current == (object)socket)
                        {
                            bool writable = socket.Poll(SocketConnection.SelectTimeoutMs, SelectMode.SelectWrite);
                            if (writable)
                            {
                                break;
                            }
                            else
                            {
                                WorkerState.ComputeRemaining();
                            }
                        }
                        if (pendingError != null)
                        {
                            throw pendingError;
                        }
                        if (current != (object)socket || socket == null)
                        {
                            throw new SslChainException(1117, "Action impossible while not connected.");
                        }
                    }
                    finally
                    {
                        Monitor.Exit(lockObject);
                    }
                    try
                    {
                        int sent = socket.Send(data, offset, count, SocketFlags.None);
                        WorkerState.OnTimeoutChanged(sent);
                        // Flag 1 suppresses OnDataSent; other values report the count of each
                        // Send.
                        if (flags != 1)
                        {
                            byte[] sentData;
                            if (sent < data.Length)
                            {
                                sentData = ByteArrayHelper.y(data, offset, sent);
                            }
                            else
                            {
                                sentData = data;
                            }
                            OnDataSent(sent, sentData);
                        }
                        SendLength += sent;
                        offset += sent;
                        count -= sent;
                        if (!wait)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // 10035 is Winsock would-block; any other error closes a still-connected
                        // socket, raises OnSendFailed and is thrown.
                        if (!(ex is SocketException) || ((SocketException)ex).ErrorCode != 10035)
                        {
                            SslChainException error = new SslChainException(ex);
                            Monitor.Enter(lockObject = SyncObject);
                            try
                            {
                                IsSending = false;
                                if (socket != null && socket.Connected)
                                {
                                    ReleaseSocket();
                                    OnSendFailed(error);
                                }
                            }
                            finally
                            {
                                Monitor.Exit(lockObject);
                            }
                            throw error;
                        }
                        Monitor.Enter(lockObject = SyncObject);
                        try
                        {
                            // WaitWritable is started to restore the permission. A non-waiting
                            // caller gets ErrorWouldBlock and later OnWritable; a waiting caller
                            // spins on ComputeRemaining until the permission returns, takes it and
                            // retries.
                            AsyncWriteState writeState = new AsyncWriteState(socket, wait);
                            SendCallback.BeginInvoke(writeState, null, null);
                            if (!wait)
                            {
                                throw new SslChainException(SocketConnection.ErrorWouldBlock, "Operation would block.");
                            }
                            while (!options.IsEnabled)
                            {
                                try
                                {
                                    WorkerState.ComputeRemaining();
                                }
                                catch (Exception waitError)
                                {
                                    // The waiting caller is leaving, so WaitWritable must raise
                                    // OnWritable itself.
                                    writeState.isSync = false;
                                    throw waitError;
                                }
                            }
                            options.IsEnabled = false;
                        }
                        finally
                        {
                            Monitor.Exit(lockObject);
                        }
                    }
                }
                // Reached only when the send loop ends without an exception.
                options.IsEnabled = true;
            }
            finally
            {
                IsSending = false;
            }
        }

        /// <summary>
        /// Same as Read, but delivery goes through ProcessPending(true), so it does nothing while
        /// Disconnected and may finish a pending close or post the next receive.
        /// </summary>
        public int ReadBuffered(byte[] buffer, int offset, int count)
        {
            int copied = Math.Min(count, ComputeFreeSpace());
            Array.Copy(buffer, offset, ReceiveBuffer, SendOffset, copied);
            WorkerState.RecordSendRange(1, buffer, offset, copied);
            SendOffset = WrapIndex(SendOffset, copied);
            NotifyDataReady();
            int result = copied;
            return result;
        }

        /// <summary>
        /// Sends with waiting, then overwrites SendLength with transferred, so GetTransferredCount
        /// reports the caller's count.
        /// </summary>
        public void SendBufferedEx(byte[] data, int offset, int count, int flags, int transferred)
        {
            WriteData(data, offset, count, flags, true);
            SendLength = transferred;
        }

        /// <summary>
        /// Raises OnDataSent with the count left by the last send.
        /// </summary>
        public void SendBuffered(byte[] data)
        {
            OnDataSent(SendLength, data);
        }

        public void OnSendError(SslChainException error)
        {
        }

        public void OnDisconnected()
        {
        }

        /// <summary>
        /// Clears the handler and sets IsValid so an outstanding receive into WriteBuffer is copied
        /// into the ring. With closeConnection and sendQueued both set, the state moves to Closing
        /// and the connection closes once the buffered data has been delivered.
        /// </summary>
        public void OnHandlerClosed(bool closeConnection)
        {
            object lockObject;
            Monitor.Enter(lockObject = SyncObject);
            try
            {
                options.IsValid = true;
                usingTempBuffer = false;
                ReadCallbackState = null;
                SystemHelpers2.ValidateObject(SyncObject);
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
            if ((closeConnection && sendQueued))
            {
                options.Flags = StateClosing;
            }
        }

        public void CheckPending()
        {
            WorkerState.ComputeRemaining();
        }
    }
}
