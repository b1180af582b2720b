/*
 * Wraps one TCP socket as a client connection. Host names are resolved on pool threads, the
 * connect runs on a pool thread, and received bytes go into a 65537-byte ring that is cut into
 * chunks and passed to OnDataReceived. Bytes enter the ring at writeIndex from BeginReceive
 * completions, from an attached IStreamWriter handler, or from WriteToBuffer and ReadBlock;
 * state.ReadIndex marks the first unconsumed byte and state.ScanIndex is the cursor the line,
 * delimiter and size splitters scan with. ProcessPending drains the ring and, while connected,
 * issues the next receive; sendPending2 keeps at most one receive outstanding. SendCore claims
 * base.keepAlive as a one-writer token before writing through the handler or ReceiveCore, and
 * waits on a pool-thread Poll in WaitWritable when a send reports error code 10035. Most state is
 * guarded by syncRoot, and each asynchronous callback compares its token or socket with the
 * current one so that work for a replaced socket is dropped.
 */
using System;

namespace FenreNix {

/// <summary>
/// AttachHandler passes this object to the handler through SetSink, so the handler can call back
/// into the public buffer and send methods below.
/// </summary>
internal class TcpConnection : FenreNix.SocketConnection, FenreNix.IByteSink {
  public const int RemotePortChangeError = 100;
  public const int RemoteHostChangeError = 101;
  public const int InvalidRemoteHostError = 102;
  public const int AlreadyConnectedError = 104;
  public const int LocalPortChangeError = 106;
  /// <summary>
  /// Raised by SendCore when another send already holds the write token, and by ReceiveCore when a
  /// non-blocking send cannot proceed.
  /// </summary>
  public const int WouldBlockError = 135;
  public const int ReadTimeoutCode = 5001;
  public const int WriteTimeoutCode = 5002;
  /// <summary>
  /// Poll timeout used by WaitWritable and by the blocking wait in ReceiveCore.
  /// </summary>
  internal const int SelectTimeoutMs = 1000;
  public const int AlreadyConnectingError = 1105;
  public const int NotConnectedError = 1117;
  public const int LocalHostChangeError = 1119;
  public const int RemoteDroppedError = 1120;
  /// <summary>
  /// Direction tags passed to session.WriteRecordRange. TraceReceived is also used for bytes that a
  /// handler or a sink caller injects into the ring.
  /// </summary>
  private const int TraceSent = 0;
  private const int TraceReceived = 1;
  public const int DefaultTimeoutSeconds = 15;
  /// <summary>
  /// Values of state.ConnectionState. PrepareSocket and ShutdownSocket reset it to 0,
  /// CompleteConnect sets 1, and HandleReceived or SetPaused set 2.
  /// </summary>
  private const int StateDisconnected = 0;
  private const int StateConnected = 1;
  private const int StateRemoteClosed = 2;
  /// <summary>
  /// The live socket. It is non-null from PrepareSocket (or AttachSocket) until ShutdownSocket.
  /// base.socket holds an accepted or replacement socket that the next PrepareSocket adopts.
  /// </summary>
  protected internal System.Net.Sockets.Socket socket2;
  private string remoteHost;
  private int remotePort;
  private bool preferIPv6;
  private int localPort;
  private bool pendingFlush;
  /// <summary>
  /// When true, ProcessPending first tries to split buffered data at CR or LF before it tries the
  /// delimiter or size rules.
  /// </summary>
  private bool asyncMode;
  /// <summary>
  /// Chunk size cap for delivered data. SetReceiveLimit keeps it below the ring length.
  /// </summary>
  private int receiveLimit;
  /// <summary>
  /// The CR or LF byte that ended the last line, or -1. ProcessPending uses it to skip the second
  /// byte of a two-byte line ending.
  /// </summary>
  private int lastTerminator;
  private bool keepAliveOption;
  /// <summary>
  /// Ring write position. The ring is empty exactly when it equals state.ReadIndex.
  /// </summary>
  private int writeIndex;
  /// <summary>
  /// True when no receive is outstanding and StartReceive may issue one. CompleteConnect sets it,
  /// each completed receive sets it again, and StartReceive clears it.
  /// </summary>
  internal bool sendPending2;
  private bool interactive;
  /// <summary>
  /// True when a receive issued into the ring was still outstanding at AttachHandler time, so its
  /// bytes must be handed to the handler from the ring at writeIndex.
  /// </summary>
  internal bool usingOwnBuffer;
  private FenreNix.ExpectSession session;
  internal bool closing;
  /// <summary>
  /// Queued to WaitWritable. Handle is the socket at queue time, and IsBlocking decides whether
  /// OnWritable is raised once the socket is writable.
  /// </summary>
  private sealed class PendingWrite {
    public object Handle = null;
    public bool IsBlocking = false;
    public PendingWrite(object handle, bool isBlocking) {
      Handle = handle;
      IsBlocking = isBlocking;
    }
  }
  private MemoryInput.SocketState state;
  /// <summary>
  /// The delegates are created once here, so their identity stays the same for every
  /// QueueUserWorkItem and BeginReceive call.
  /// </summary>
  internal TcpConnection(FenreNix.ExpectSession expectSession, System.Net.Sockets.Socket acceptedSocket, object owner)
    :base(owner) {
    state = new MemoryInput.SocketState();
    socket2 = null;
    base.socket = null;
    state.HostLookupToken = null;
    base.localAddress = null;
    remoteHost = "";
    remotePort = 0;
    state.LocalLookupToken = null;
    base.remoteAddress = null;
    preferIPv6 = false;
    base.hostName = "";
    localPort = 0;
    base.connected = false;
    state.ReceiveBufferSize = 65536;
    state.SendBufferSize = 65536;
    pendingFlush = false;
    asyncMode = false;
    receiveBuffer = FenreNix.ConnectionBase.emptyBytes;
    receiveLimit = 2048;
    bytesReceived = 0;
    lastTerminator = -1;
    // base.isClosing acts as the delivery flag: ProcessPending hands data to OnDataReceived only
    // while it is true.
    base.isClosing = true;
    // base.isListening holds the linger setting. It is applied with a zero timeout by
    // SetLingerEnabled and ApplySocketOptions.
    base.isListening = true;
    state.Debug = false;
    keepAliveOption = false;
    // isAsync holds the blocking mode that ApplySocketOptions and DetachHandler apply to the
    // socket.
    isAsync = true;
    state.Ring = null;
    state.ReadIndex = 0;
    state.ScanIndex = 0;
    writeIndex = 0;
    lookaheadLength = 0;
    base.keepAlive = false;
    base.reuseAddress = false;
    state.BytesSent = 0;
    sendPending2 = false;
    base.noDelay = false;
    base.sendPending = false;
    state.ConnectionState = 0;
    this.interactive = true;
    usingOwnBuffer = false;
    state.HandlerDetached = false;
    base.handler = null;
    state.SideBuffer = null;
    state.h = false;
    closeRequested = false;
    callback = null;
    state.HostResolvedCallback = null;
    waitCallback = null;
    state.WaitWritableCallback = null;
    state.ConnectedCallback = null;
    session = null;
    lastFailure = null;
    session = expectSession;
    // An accepted socket waits in base.socket until PrepareSocket moves it into socket2.
    base.socket = acceptedSocket;
    // 65536 usable bytes plus the one slot that GetFreeSpace always leaves empty.
    state.Ring = new byte[65537];
    callback = new System.AsyncCallback(this.OnReceiveComplete);
    waitCallback = new System.Threading.WaitCallback(this.OnLocalHostResolved);
    state.HostResolvedCallback = new System.Threading.WaitCallback(this.OnHostResolved);
    state.WaitWritableCallback = new System.Threading.WaitCallback(this.WaitWritable);
    state.ConnectedCallback = new System.Threading.WaitCallback(this.OnConnected);
  }
  internal bool HasNoSocket() {
    bool result = socket2 == null;
    return result;
  }
  /// <summary>
  /// ConnectInternal(false, false) closes any live socket and raises OnDisconnected. The new socket
  /// is then adopted by the next PrepareSocket.
  /// </summary>
  internal void ReplaceSocket(System.Net.Sockets.Socket newSocket) {
    this.ConnectInternal(false, false);
    socket2 = null;
    base.socket = newSocket;
  }
  /// <summary>
  /// Sets the live socket directly. No options are applied and the ring is not reset.
  /// </summary>
  internal void AttachSocket(System.Net.Sockets.Socket newSocket) {
    socket2 = newSocket;
  }
  internal System.Net.Sockets.Socket GetText() {
    System.Net.Sockets.Socket result = socket2;
    return result;
  }
  internal FenreNix.IStreamWriter GetAttachedOwner() {
    FenreNix.IStreamWriter result = base.handler;
    return result;
  }
  /// <summary>
  /// Returns the address of the live socket's remote end point when there is one, otherwise the
  /// configured remoteHost text. Socket errors are wrapped in CodecException.
  /// </summary>
  public string GetSyncRoot() {
    lock (syncRoot) {
      if (socket2 != null && socket2.RemoteEndPoint != null) {
        try {
          return ((System.Net.IPEndPoint)socket2.RemoteEndPoint).Address.ToString();
        }
        catch (System.Exception ex) {
          throw new FenreNix.CodecException(ex);
        }
      }
      return remoteHost;
    }
  }
  /// <summary>
  /// base.localAddress receives the resolved remote address that PrepareSocket and OnConnected use.
  /// An empty value leaves it null, and an IP literal is parsed without DNS. Any other name is
  /// looked up on a pool thread while this thread loops on session.WaitRemaining until either an
  /// address or session.lastError appears.
  /// </summary>
  internal void SetRemoteHostName(string value) {
    lock (syncRoot) {
      if (socket2 != null) {
        throw new FenreNix.CodecException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
      }
      remoteHost = value != null ? value : "";
      // Cleared first so the wait loop below can only end on this lookup's result.
      base.localAddress = null;
      if (remoteHost.Length == 0) {
        return;
      }
      if (System.Net.IPAddress.TryParse(remoteHost, out localAddress)) {
        return;
      }
      // A fresh token makes OnHostResolved accept only this lookup. The finally block clears it,
      // so a result that arrives late is ignored.
      state.HostLookupToken = new object();
      try {
        session.Close();
        System.Threading.ThreadPool.QueueUserWorkItem(state.HostResolvedCallback, state.HostLookupToken);
        while (base.localAddress == null && session.lastError == null) {
          session.WaitRemaining();
        }
      }
      finally {
        state.HostLookupToken = null;
      }
    }
  }
  /// <summary>
  /// Runs on a pool thread. request must match the token in state.HostLookupToken, so results of a superseded
  /// lookup are dropped. The first address of the preferred family is chosen, otherwise the first
  /// address.
  /// </summary>
  internal void OnHostResolved(object request) {
    lock (syncRoot) {
      if (request != state.HostLookupToken) {
        return ;
      }
      try {
        System.Net.IPHostEntry entry = System.Net.Dns.GetHostEntry(remoteHost);
        // The first address is the fallback when none matches the preferred family. An empty
        // AddressList throws and ends up in session.lastError.
        base.localAddress = entry.AddressList[0];
        for (int i = 0; (i < entry.AddressList.Length); i++) {
          if (entry.AddressList[i].AddressFamily == (preferIPv6 ? System.Net.Sockets.AddressFamily.InterNetworkV6 : System.Net.Sockets.AddressFamily.InterNetwork)) {
            base.localAddress = entry.AddressList[i];
            break;
          }
        }
      }
      catch (System.Exception ex) {
        // Setting session.lastError is what ends the setter's wait loop when the lookup fails.
        session.lastError = new FenreNix.CodecException(ex);
      }
      NetUtil.Release(syncRoot);
    }
  }
  /// <summary>
  /// Prefers the live socket's remote port and falls back to the configured one.
  /// </summary>
  internal int GetRemotePort() {
    lock (syncRoot) {
      if (socket2 != null && socket2.RemoteEndPoint != null) {
        try {
          return ((System.Net.IPEndPoint)socket2.RemoteEndPoint).Port;
        }
        catch (System.Exception ex) {
          throw new FenreNix.CodecException(ex);
        }
      }
      return remotePort;
    }
  }
  internal void SetRemotePort(int value) {
    lock (syncRoot) {
      if (socket2 == null) {
        remotePort = value;
      }
      else {
        throw new FenreNix.CodecException(FenreNix.TcpConnection.RemotePortChangeError, "Cannot change the RemotePort at this time. A connection is in progress.");
      }
    }
  }
  /// <summary>
  /// The live socket's local address comes first, then the configured local host, then the
  /// machine's DNS host name.
  /// </summary>
  internal string GetLocalHostName() {
    lock (syncRoot) {
      if (socket2 != null && socket2.LocalEndPoint != null) {
        try {
          return ((System.Net.IPEndPoint)socket2.LocalEndPoint).Address.ToString();
        }
        catch (System.Exception ex) {
          throw new FenreNix.CodecException(ex);
        }
      }
      if (base.hostName != null && base.hostName.Length > 0) {
        return base.hostName;
      }
      return System.Net.Dns.GetHostName();
    }
  }
  internal void SetPreferIPv6(bool value) {
    preferIPv6 = value;
  }
  internal bool GetPreferIPv6() {
    bool result = preferIPv6;
    return result;
  }
  internal bool IsInteractive() {
    bool result = this.interactive;
    return result;
  }
  internal void SetInteractive(bool value) {
    this.interactive = value;
  }
  internal bool GetPendingFlush() {
    bool result = pendingFlush;
    return result;
  }
  internal void SetPendingFlush(bool value) {
    pendingFlush = value;
  }
  /// <summary>
  /// base.remoteAddress receives the local bind address that PrepareSocket passes to Bind.
  /// Resolution follows the same token-and-wait pattern as SetRemoteHostName, using
  /// state.LocalLookupToken and waitCallback.
  /// </summary>
  internal void SetLocalHostName(string value) {
    lock (syncRoot) {
      if (socket2 != null) {
        throw new FenreNix.CodecException(FenreNix.TcpConnection.LocalHostChangeError, "Cannot change the LocalHost at this time. A connection is in progress.");
      }
      if (value == null) {
        value = "";
      }
      base.hostName = value;
      base.remoteAddress = null;
      if (base.hostName.Length == 0) {
        return;
      }
      if (System.Net.IPAddress.TryParse(base.hostName, out remoteAddress)) {
        return;
      }
      state.LocalLookupToken = new object();
      try {
        session.Close();
        System.Threading.ThreadPool.QueueUserWorkItem(waitCallback, state.LocalLookupToken);
        while (base.remoteAddress == null && session.lastError == null) {
          session.WaitRemaining();
        }
      }
      finally {
        state.LocalLookupToken = null;
      }
    }
  }
  /// <summary>
  /// Mirrors OnHostResolved for the local bind address, and also clears the token itself once it
  /// has a result.
  /// </summary>
  internal void OnLocalHostResolved(object request) {
    lock (syncRoot) {
      if (request != state.LocalLookupToken) {
        return ;
      }
      try {
        System.Net.IPHostEntry entry = System.Net.Dns.GetHostEntry(base.hostName);
        base.remoteAddress = entry.AddressList[0];
        for (int i = 0; (i < entry.AddressList.Length); i++) {
          if (entry.AddressList[i].AddressFamily == (preferIPv6 ? System.Net.Sockets.AddressFamily.InterNetworkV6 : System.Net.Sockets.AddressFamily.InterNetwork)) {
            base.remoteAddress = entry.AddressList[i];
            break;
          }
        }
      }
      catch (System.Exception ex) {
        session.lastError = new FenreNix.CodecException(ex);
      }
      state.LocalLookupToken = null;
      NetUtil.Release(syncRoot);
    }
  }
  internal int GetLocalPort() {
    lock (syncRoot) {
      if (socket2 != null && socket2.LocalEndPoint != null) {
        try {
          return ((System.Net.IPEndPoint)socket2.LocalEndPoint).Port;
        }
        catch (System.Exception ex) {
          throw new FenreNix.CodecException(ex);
        }
      }
      return localPort;
    }
  }
  internal bool GetClosedFlag() {
    bool result = base.connected;
    return result;
  }
  internal void SetClosedFlag(bool value) {
    base.connected = value;
  }
  /// <summary>
  /// A nonzero local port makes PrepareSocket bind a newly created socket before connecting.
  /// </summary>
  internal void SetLocalPort(int value) {
    lock (syncRoot) {
      if (socket2 != null) {
        throw new FenreNix.CodecException(FenreNix.TcpConnection.LocalPortChangeError, "Cannot change the LocalPort at this time. A connection is in progress.");
      }
      localPort = value;
    }
  }
  /// <summary>
  /// The ring holds at most Ring.Length - 1 = 65536 unread bytes, so a larger limit could never be
  /// reached. If delivery is active, buffered data is split again under the new limit.
  /// </summary>
  protected internal void SetReceiveLimit(int value) {
    lock (syncRoot) {
      if (value >= state.Ring.Length) {
        value = state.Ring.Length - 1;
      }
      receiveLimit = value;
      if (base.isClosing) {
        ProcessQueue();
      }
    }
  }
  /// <summary>
  /// bytesReceived acts as a second cap. When it is positive the effective limit is
  /// min(bytesReceived, receiveLimit); for example, 512 and 2048 give 512-byte chunks.
  /// </summary>
  protected internal void SetMaxChunk(int value) {
    lock (syncRoot) {
      bytesReceived = value;
      if (base.isClosing) {
        ProcessQueue();
      }
    }
  }
  protected internal int GetMaxChunk() {
    lock (syncRoot) {
      return bytesReceived;
    }
  }
  protected internal int GetReceiveLimit() {
    lock (syncRoot) {
      return receiveLimit;
    }
  }
  /// <summary>
  /// The size is applied to a connected socket only when it exceeds 2048 and is not 65536 on an OS
  /// whose major version is 6 or higher. Failures are ignored. The value is always stored, and
  /// ApplySocketOptions applies it again on connect.
  /// </summary>
  protected internal void SetReceiveBufferSize(int value) {
    lock (syncRoot) {
      if (socket2 != null && socket2.Connected) {
        try {
          if (value > 2048 && !(value == 65536 && FenreNix.EnvironmentInfo.GetOsMajorVersion() >= 6)) {
            socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveBuffer, value);
          }
        }
        catch {
        }
      }
      state.ReceiveBufferSize = value;
    }
  }
  protected internal int GetReceiveBufferSize() {
    int result;
    lock (syncRoot) {
      result = state.ReceiveBufferSize;
    }
    return result;
  }
  /// <summary>
  /// Uses the same rule as SetReceiveBufferSize, for the send buffer.
  /// </summary>
  protected internal void SetSendBufferSize(int value) {
    lock (syncRoot) {
      if (socket2 != null && socket2.Connected) {
        try {
          if (value > 2048 && !(value == 65536 && FenreNix.EnvironmentInfo.GetOsMajorVersion() >= 6)) {
            socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendBuffer, value);
          }
        }
        catch {
        }
      }
      state.SendBufferSize = value;
    }
  }
  protected internal int GetSendBufferSize() {
    int result;
    lock (syncRoot) {
      result = state.SendBufferSize;
    }
    return result;
  }
  internal void SetAsyncMode(bool value) {
    lock (syncRoot) {
      asyncMode = value;
      if (base.isClosing) {
        ProcessQueue();
      }
    }
  }
  internal bool GetAsyncMode() {
    bool result = asyncMode;
    return result;
  }
  /// <summary>
  /// receiveBuffer is the delimiter that ReadUntilDelimiter searches for. An empty array means no
  /// delimiter, and ReadAvailable then hands over everything buffered.
  /// </summary>
  protected internal void SetBuffer(byte[] value) {
    lock (syncRoot) {
      receiveBuffer = value;
      if (base.isClosing) {
        ProcessQueue();
      }
    }
  }
  protected internal byte[] GetBuffer() {
    lock (syncRoot) {
      return receiveBuffer;
    }
  }
  /// <summary>
  /// Sets the delimiter, limit and delivery flag without locking or redelivering.
  /// </summary>
  internal void SetBufferState(byte[] buffer, int limit, bool active) {
    receiveBuffer = buffer;
    receiveLimit = limit;
    base.isClosing = active;
  }
  /// <summary>
  /// The value is applied only while connected and is not stored, so a call made while disconnected
  /// has no lasting effect.
  /// </summary>
  public void SetOutOfBandInline(bool value) {
    lock (syncRoot) {
      if (IsConnected()) {
        try {
          socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.OutOfBandInline, (value ? 1 : 0));
        }
        catch (System.Exception ex) {
          string message = "Could not set OutOfBand: " + ex.Message;
          throw new FenreNix.CodecException(202, message);
        }
      }
    }
  }
  public bool GetOutOfBandInline() {
    lock (syncRoot) {
      if (IsConnected()) {
        return ((int) (socket2.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.OutOfBandInline))) != 0;
      }
      return false;
    }
  }
  internal void SetLingerEnabled(bool value) {
    lock (syncRoot) {
      if (socket2 != null && socket2.Connected) {
        try {
          System.Net.Sockets.LingerOption linger = new System.Net.Sockets.LingerOption(value, 0);
          socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Linger, linger);
        }
        catch {
        }
      }
      base.isListening = value;
    }
  }
  /// <summary>
  /// While connected, the stored flag is refreshed from the socket's actual linger option before it
  /// is returned.
  /// </summary>
  internal bool GetLingerEnabled() {
    lock (syncRoot) {
      if (socket2 != null && socket2.Connected) {
        try {
          System.Net.Sockets.LingerOption linger = (System.Net.Sockets.LingerOption) socket2.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Linger);
          base.isListening = linger.Enabled;
        }
        catch {
        }
      }
      return base.isListening;
    }
  }
  /// <summary>
  /// keepAliveOption is the TCP keep-alive socket option. The separate base.keepAlive flag is the
  /// send token used by SendCore.
  /// </summary>
  internal void SetKeepAlive(bool value) {
    lock (syncRoot) {
      if (socket2 != null && socket2.Connected) {
        try {
          socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.KeepAlive, (value ? 1 : 0));
        }
        catch {
        }
      }
      keepAliveOption = value;
    }
  }
  internal bool GetKeepAlive() {
    lock (syncRoot) {
      return keepAliveOption;
    }
  }
  internal void SetDebug(bool value) {
    lock (syncRoot) {
      if (socket2 != null && socket2.Connected) {
        try {
          socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.Debug, value);
        }
        catch {
        }
      }
      state.Debug = value;
    }
  }
  internal bool GetDebug() {
    bool result;
    lock (syncRoot) {
      result = state.Debug;
    }
    return result;
  }
  internal bool GetActiveFlag() {
    lock (syncRoot) {
      return base.isClosing;
    }
  }
  /// <summary>
  /// While the flag is false, data stays in the ring. Setting it to true drains whatever is already
  /// buffered. ShutdownSocket clears it.
  /// </summary>
  internal void SetActiveFlag(bool value) {
    lock (syncRoot) {
      base.isClosing = value;
      if (value) {
        ProcessQueue();
      }
    }
  }
  /// <summary>
  /// Only state 1 counts as connected. A remote close (state 2) reports false even while buffered
  /// data is still being delivered.
  /// </summary>
  internal bool IsConnected() {
    lock (syncRoot) {
      return state.ConnectionState == TcpConnection.StateConnected;
    }
  }
  internal bool IsNotConnected() {
    bool result = !IsConnected();
    return result;
  }
  /// <summary>
  /// Connect(true) is refused while any socket is live, with a different error depending on whether
  /// that socket has finished connecting. A nonzero session.pollCount makes ConnectInternal wait
  /// for the connection before returning.
  /// </summary>
  internal void Connect(bool value) {
    lock (syncRoot) {
      if (value && socket2 != null) {
        if (socket2.Connected) {
          throw new FenreNix.CodecException(TcpConnection.AlreadyConnectedError, "Already connected. If you want to reconnect, close the current connection first.");
        }
        throw new FenreNix.CodecException(TcpConnection.AlreadyConnectingError, "Already connecting. If you want to reconnect, close the current connection first.");
      }
      this.ConnectInternal(value, session.pollCount != 0);
    }
  }
  /// <summary>
  /// port records the mode: 0 means wait here, 1 means return at once. OnConnectComplete and
  /// OnConnectFailed read it. base.keepAlive stays false so no send can start until CompleteConnect
  /// sets it.
  /// </summary>
  internal void ConnectInternal(bool connect, bool waitForConnection) {
    if (connect) {
      port = waitForConnection ? 0 : 1;
      base.keepAlive = false;
      try {
        PrepareSocket();
        if (port == 0) {
          while (!IsConnected()) {
            // CompleteConnect closes the socket on failure, which is how a failed connect ends
            // this wait.
            if (socket2 == null) {
              throw new FenreNix.CodecException(TcpConnection.RemoteDroppedError, "Connection dropped by remote host.");
            }
            session.WaitRemaining();
          }
        }
      }
      catch (FenreNix.CodecException ex) {
        CloseConnection();
        throw ex;
      }
    }
    else {
      // Disconnecting with no live socket does nothing, so OnDisconnected is not raised twice.
      if (socket2 != null) {
        CloseConnection();
        this.OnDisconnected(lastFailure);
      }
    }
  }
  /// <summary>
  /// Resets the ring and the connection state, and requires a resolved remote address. The local
  /// bind address defaults to Any of the preferred family. The connect itself happens in
  /// OnConnected, which receives socket2 as its token.
  /// </summary>
  internal void PrepareSocket() {
    session.lastError = null;
    state.ScanIndex = state.ReadIndex = writeIndex = 0;
    state.ConnectionState = 0;
    if (base.localAddress == null) {
      throw new FenreNix.CodecException(TcpConnection.InvalidRemoteHostError, "The RemoteHost address is invalid.");
    }
    if (base.remoteAddress == null) {
      base.remoteAddress = preferIPv6 ? System.Net.IPAddress.IPv6Any : System.Net.IPAddress.Any;
    }
    if (base.socket != null) {
      socket2 = base.socket;
      base.socket = null;
    }
    else {
      socket2 = new System.Net.Sockets.Socket(base.localAddress.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
      // A new socket is bound only when a local port or local host has been set; otherwise the
      // system picks them during Connect.
      if (localPort != 0 || base.hostName.Length > 0) {
        try {
          socket2.Bind(new System.Net.IPEndPoint(base.remoteAddress, localPort));
        }
        catch (System.Exception ex) {
          throw new FenreNix.CodecException(ex);
        }
      }
    }
    System.Threading.ThreadPool.QueueUserWorkItem(state.ConnectedCallback, (object)socket2);
  }
  /// <summary>
  /// The value is applied now only if connected. Otherwise it is kept in isAsync for
  /// ApplySocketOptions.
  /// </summary>
  internal void SetBlocking3(bool value) {
    lock (syncRoot) {
      if (IsConnected()) {
        socket2.Blocking = value;
      }
      isAsync = value;
    }
  }
  internal bool GetBlocking() {
    lock (syncRoot) {
      if (socket2 != null) {
        return socket2.Blocking;
      }
      return isAsync;
    }
  }
  /// <summary>
  /// Runs on a pool thread. base.sendPending marks the connect as in progress; ShutdownSocket waits
  /// while it is set, and CompleteConnect clears it. Connect runs outside the lock and is skipped
  /// for an accepted socket that is already connected or when lastFailure is already set. A failure
  /// is stored in lastFailure, and CompleteConnect then reports it through OnConnectFailed.
  /// </summary>
  internal void OnConnected(object target) {
    lock (syncRoot) {
      if (target != (System.Object) socket2) {
        return ;
      }
      base.sendPending = true;
    }
    try {
      if (!socket2.Connected) {
        if (lastFailure == null) {
          try {
            socket2.Connect(new System.Net.IPEndPoint(base.localAddress, remotePort));
          }
          catch (System.Exception ex) {
            lastFailure = new FenreNix.CodecException(ex, FenreNix.ConnectionBase.ErrorCode700, "Connection failed: " + ex.Message);
          }
        }
      }
      CompleteConnect(socket2);
    }
    catch {
    }
  }
  /// <summary>
  /// On success it applies options, enters state 1, and opens both receive (sendPending2) and send
  /// (base.keepAlive) before raising the callbacks. ProcessQueue then issues the first receive, but
  /// only if the callbacks left the same socket in place. On failure it closes, reports lastFailure
  /// and clears it for the next attempt.
  /// </summary>
  private void CompleteConnect(System.Object target) {
    try {
      lock (syncRoot) {
        base.sendPending = false;
        if (socket2 != null && socket2.Connected) {
          ApplySocketOptions();
          state.ConnectionState = StateConnected;
          sendPending2 = base.keepAlive = true;
          OnConnectComplete();
          if (target != (System.Object) socket2) {
            return ;
          }
          ProcessQueue();
        }
        else {
          CloseConnection();
          OnConnectFailed(lastFailure);
          lastFailure = null;
        }
        NetUtil.Release(syncRoot);
      }
    }
    catch {
    }
  }
  /// <summary>
  /// Returns start+step, wrapped, if at least `needed` unread bytes lie from there up to
  /// writeIndex, else -1. Example: length 65537, writeIndex 5, start 65536, step 1 gives index 0,
  /// and 5 &gt;= 2 so 0 is returned for needed 2. With needed 0 it always returns the index.
  /// </summary>
  private int NextIndex(int start, int step, int needed) {
    int index = WrapIndex(start, step);
    int result = WrapIndex(writeIndex, -index) >= needed ? index : -1;
    return result;
  }
  /// <summary>
  /// Copies `count` bytes starting at state.ReadIndex into target. If the unread region wraps past the end
  /// of the array, the copy is split in two at the array end.
  /// </summary>
  internal void CopyFromRing(byte[] target, int count) {
    if (writeIndex > state.ReadIndex) {
      System.Array.Copy((System.Array) state.Ring, state.ReadIndex, (System.Array) target, 0, count);
      return ;
    }
    if (state.ReadIndex + count <= state.Ring.Length) {
      System.Array.Copy((System.Array) state.Ring, state.ReadIndex, (System.Array) target, 0, count);
      return ;
    }
    // First part runs from state.ReadIndex to the array end. The remainder comes from index 0.
    System.Array.Copy((System.Array) state.Ring, state.ReadIndex, (System.Array) target, 0, state.Ring.Length - state.ReadIndex);
    int rest = count - (state.Ring.Length - state.ReadIndex);
    System.Array.Copy((System.Array) state.Ring, 0, (System.Array) target, state.Ring.Length - state.ReadIndex, rest);
  }
  /// <summary>
  /// Corrects by one ring length at most, so offsets must stay within plus or minus state.Ring.Length.
  /// Example: index 65536 plus 1 gives 65537, which wraps to 0.
  /// </summary>
  internal int WrapIndex(int index, int offset) {
    int result = index + offset;
    if (result < 0) {
      result += state.Ring.Length;
    }
    else if (result >= state.Ring.Length) {
      result -= state.Ring.Length;
    }
    return result;
  }
  /// <summary>
  /// Scans forward from state.ScanIndex for the delimiter bytes. It returns the bytes before the delimiter
  /// (the delimiter itself is excluded) and sets found. If the chunk limit is reached first, it
  /// returns exactly `limit` bytes with found left false. It returns null when neither has happened
  /// yet; state.ScanIndex keeps its scan position so the next call resumes there instead of rescanning.
  /// </summary>
  private byte[] ReadUntilDelimiter(byte[] delimiter, ref bool found) {
    int next = state.ScanIndex;
    int step = 0;
    int length = delimiter.Length;
    byte[] result = null;
    // Example: receiveLimit 2048 and bytesReceived 100 give chunks of at most 100 bytes.
    int limit = receiveLimit;
    if (bytesReceived > 0) {
      limit = System.Math.Min(bytesReceived, limit);
    }
    // The first pass uses step 0 so the byte at state.ScanIndex itself is tested. Each later pass advances
    // by one, and only while `length` bytes remain to compare.
    while (((next = NextIndex(state.ScanIndex, step, length))) != -1) {
      state.ScanIndex = next;
      // The size check comes before the delimiter test. Example: limit 4 and state.ReadIndex 10;
      // when the cursor reaches 14, bytes 10 to 13 are returned without a delimiter.
      if (limit > 0 && WrapIndex(state.ScanIndex, -state.ReadIndex) == limit) {
        result = new byte[limit];
        CopyFromRing(result, limit);
        break;
      }
      else {
        int position = state.ScanIndex;
        int matched = 0;
        // position wraps with WrapIndex, so a delimiter that straddles the array end still
        // matches. NextIndex has already made sure `length` bytes are present.
        while (matched < length && state.Ring[position] == delimiter[matched]) {
          position = WrapIndex(position, 1);
          ++matched;
        }
        if (matched == length) {
          // Bytes from state.ReadIndex up to just past the delimiter, minus the delimiter length. Example:
          // F 10, delimiter of 2 bytes ending before position 20 gives 20-10-2 = 8 bytes of data.
          int count = WrapIndex(position, -state.ReadIndex) - length;
          result = new byte[count];
          CopyFromRing(result, count);
          // The cursor moves past the delimiter, so the caller's state.ReadIndex = state.ScanIndex drops it from
          // the ring.
          state.ScanIndex = position;
          found = true;
          break;
        }
      }
      step = 1;
    }
    return result;
  }
  /// <summary>
  /// Splits at the first CR or LF and returns the bytes before it. When no terminator has arrived
  /// yet it returns null and leaves state.ScanIndex on the last byte checked, so the next call
  /// resumes from there.
  /// </summary>
  private byte[] ReadLine() {
    int next = state.ScanIndex;
    int step = 0;
    byte[] result = null;
    while (((next = NextIndex(state.ScanIndex, step, 1))) != -1) {
      state.ScanIndex = next;
      int current = state.Ring[state.ScanIndex];
      if (((current == 10 || current == 13))) {
        state.ScanIndex = WrapIndex(state.ScanIndex, 1);
        // state.ScanIndex is already one past the terminator, hence the -1.
        int count = WrapIndex(state.ScanIndex, -state.ReadIndex) - 1;
        result = new byte[count];
        CopyFromRing(result, count);
        // Recording the terminator lets ProcessPending drop the partner byte of a CR LF or LF CR
        // pair instead of delivering an empty line.
        lastTerminator = current;
        break;
      }
      step = 1;
    }
    return result;
  }
  /// <summary>
  /// Returns exactly `limit` bytes when at least that many are buffered. With no delimiter set it
  /// returns everything buffered, and in delimiter mode it returns null. Example: limit 2048 and
  /// 5000 bytes buffered, with no delimiter, yield 2048, 2048, then 904 over three loop passes.
  /// </summary>
  internal byte[] ReadAvailable() {
    byte[] result;
    int limit = receiveLimit;
    if (bytesReceived > 0) {
      limit = System.Math.Min(bytesReceived, limit);
    }
    if (limit > 0 && WrapIndex(writeIndex, -state.ReadIndex) >= limit) {
      result = new byte[limit];
      CopyFromRing(result, limit);
      // The split point goes into state.ScanIndex because the caller commits it with
      // state.ReadIndex = state.ScanIndex.
      state.ScanIndex = WrapIndex(state.ReadIndex, limit);
      return result;
    }
    if (receiveBuffer.Length == 0) {
      int count = WrapIndex(writeIndex, -state.ReadIndex);
      result = new byte[count];
      CopyFromRing(result, count);
      state.ScanIndex = writeIndex;
      return result;
    }
    return null;
  }
  /// <summary>
  /// Returns contiguous free space in the ring, not the count of buffered bytes.
  /// </summary>
  public int GetAvailableBytes() {
    int result = GetFreeSpace();
    return result;
  }
  /// <summary>
  /// Copies at most the contiguous free space at writeIndex, so it may accept fewer than count
  /// bytes. The caller must resend the rest, using the returned count.
  /// </summary>
  public int WriteToBuffer(byte[] buffer, int offset, int count) {
    int copied = System.Math.Min(count, GetFreeSpace());
    System.Array.Copy((System.Array) buffer, offset, (System.Array) state.Ring, writeIndex, copied);
    session.WriteRecordRange(TcpConnection.TraceReceived, buffer, offset, copied);
    writeIndex = WrapIndex(writeIndex, copied);
    Flush();
    int result = copied;
    return result;
  }
  /// <summary>
  /// Unlike ProcessQueue it also runs while disconnected, and it skips the close-on-remote-close
  /// and receive-restart steps.
  /// </summary>
  public void Flush() {
    ProcessPending(false);
  }
  internal void ProcessQueue() {
    ProcessPending(true);
  }
  /// <summary>
  /// base.noDelay guards against reentrancy. A nested call, or a call from a thread other than
  /// session.masterThread when one is set, only calls NetUtil.Release and leaves the drain to the
  /// running pass. The loop stops if a callback replaces or closes socket2.
  /// </summary>
  internal void ProcessPending(bool fromReceive) {
    if (fromReceive && state.ConnectionState == TcpConnection.StateDisconnected) {
      return ;
    }
    if (base.noDelay || session.masterThread != null && System.Threading.Thread.CurrentThread != session.masterThread) {
      NetUtil.Release(syncRoot);
    }
    else {
      base.noDelay = true;
      try {
        System.Net.Sockets.Socket current = socket2;
        while (current == socket2) {
          // After a line ending, the next byte is checked. lastTerminator is only ever 10 or 13,
          // so a sum of 23 means the other one of the pair follows, and it is skipped. If that
          // byte has not arrived yet, the loop stops and keeps lastTerminator for the next pass.
          if (lastTerminator != -1) {
            if (state.ScanIndex == writeIndex) {
              break;
            }
            if ((lastTerminator + state.Ring[state.ScanIndex] == 23)) {
              // NextIndex with needed 0 always succeeds, so this simply advances both cursors by
              // one with wrap.
              state.ScanIndex = state.ReadIndex = NextIndex(state.ScanIndex, 1, 0);
            }
            lastTerminator = -1;
          }
          // With delivery off, the data stays in the ring until SetActiveFlag(true) or a setter
          // drains it again.
          if (!base.isClosing) {
            break;
          }
          if (state.ReadIndex != writeIndex) {
            byte[] data;
            // Splitters are tried in a fixed order: line mode, then the delimiter, then size or
            // all-available.
            if (asyncMode) {
              data = ReadLine();
              if (data != null) {
                // Commits the consumed bytes. Until this line runs, state.ScanIndex is only a scan cursor
                // and the bytes are still owned by the ring.
                state.ReadIndex = state.ScanIndex;
                session.WaitForTick(data.Length);
                this.OnDataReceived(data, true);
                // Loops to deliver any further chunks already buffered.
                continue;
              }
            }
            if (receiveBuffer.Length != 0) {
              bool found = false;
              data = ReadUntilDelimiter(receiveBuffer, ref found);
              if (data != null) {
                state.ReadIndex = state.ScanIndex;
                session.WaitForTick(data.Length);
                this.OnDataReceived(data, found);
                continue;
              }
            }
            data = ReadAvailable();
            if (data != null) {
              state.ReadIndex = state.ScanIndex;
              session.WaitForTick(data.Length);
              this.OnDataReceived(data, false);
              continue;
            }
          }
          // After a remote close, leftover bytes that form no complete chunk can never complete,
          // so they are dropped here.
          if (fromReceive && state.ConnectionState == TcpConnection.StateRemoteClosed) {
            state.ScanIndex = state.ReadIndex = writeIndex;
          }
          break;
        }
      }
      finally {
        base.noDelay = false;
      }
      // Closes only once the ring is empty. ShutdownSocket resets the state to 0, so later calls
      // return early and OnDisconnected fires once.
      if (fromReceive && state.ConnectionState == TcpConnection.StateRemoteClosed && state.ReadIndex == writeIndex) {
        CloseConnection();
        this.OnDisconnected(lastFailure);
        lastFailure = null;
      }
      // The next receive is issued only while still connected, and only after the drain.
      if (fromReceive && state.ConnectionState == TcpConnection.StateConnected) {
        StartReceive();
      }
    }
  }
  /// <summary>
  /// Returns contiguous free space only, from writeIndex up to the end of the array or up to
  /// state.ReadIndex. One slot always stays empty so that state.ReadIndex == writeIndex can only mean "empty",
  /// never "full". Example: length 65537, F 100, writeIndex 50 gives 100-50-1 = 49. With F 0 and
  /// writeIndex 65530 it gives 65537-65530-1 = 6.
  /// </summary>
  internal int GetFreeSpace() {
    int free;
    if (writeIndex >= state.ReadIndex) {
      free = state.Ring.Length - writeIndex;
      // When state.ReadIndex is 0 the last slot must stay empty, because filling it would wrap
      // writeIndex to 0 and make a full ring look empty.
      if (state.ReadIndex == 0) {
        --free;
      }
    }
    else {
      free = state.ReadIndex - writeIndex - 1;
    }
    int result = free;
    return result;
  }
  /// <summary>
  /// Only stores state.h. In this class, GetNoDelay and SetPaused read it.
  /// </summary>
  public void SetNoDelay(bool value) {
    state.h = value;
  }
  public bool GetNoDelay() {
    bool result = state.h;
    return result;
  }
  /// <summary>
  /// closeRequested chooses how DetachHandler removes the handler.
  /// </summary>
  public void SetAutoDetach(bool value) {
    closeRequested = value;
  }
  public bool GetAutoDetach() {
    bool result = closeRequested;
    return result;
  }
  /// <summary>
  /// Switches the socket to blocking and allocates a 20480-byte side buffer for raw bytes bound for
  /// the handler. If no receive is outstanding, one is started now; the reentrancy guard is cleared
  /// first so the ProcessQueue it may trigger can run.
  /// </summary>
  internal void AttachHandler(FenreNix.IStreamWriter writer) {
    socket2.Blocking = true;
    state.SideBuffer = new byte[20480];
    usingOwnBuffer = !sendPending2;
    state.HandlerDetached = false;
    base.handler = writer;
    base.handler.SetSink(this);
    if (sendPending2) {
      base.noDelay = false;
      StartReceive();
    }
  }
  /// <summary>
  /// With auto-detach the handler is told to clear, and the wait continues until something else
  /// releases it. Otherwise it is detached at once, and any outstanding receive into state.SideBuffer is
  /// moved into the ring later. Blocking mode is restored afterwards.
  /// </summary>
  internal void DetachHandler() {
    lock (syncRoot) {
      if (base.handler != null) {
        if (closeRequested) {
          base.handler.Clear();
        }
        else {
          base.handler = null;
          state.HandlerDetached = true;
          usingOwnBuffer = false;
        }
      }
      // With auto-detach, the handler reference is cleared elsewhere, for example by SetPaused.
      while (base.handler != null) {
        session.WaitRemaining();
      }
    }
    socket2.Blocking = isAsync;
  }
  /// <summary>
  /// Does nothing while a receive is outstanding. With no contiguous free space it returns with
  /// sendPending2 still true, so a later ProcessQueue retries once data has been consumed. Receives
  /// into the ring are limited to contiguous space, so they never cross the array end.
  /// </summary>
  internal void StartReceive() {
    if (!sendPending2) {
      return ;
    }
    int count = GetFreeSpace();
    if (count > 0) {
      sendPending2 = false;
      {
        byte[] buffer = state.Ring;
        int offset = writeIndex;
        // With a stream handler attached, decoded bytes come from the handler when it has some
        // ready. Otherwise raw socket bytes go into the side buffer state.SideBuffer, for the handler to
        // consume.
        if (base.handler != null) {
          // A ready handler fills the ring synchronously. sendPending2 is set again and
          // ProcessQueue delivers the bytes, then calls StartReceive again while connected.
          if (base.handler.IsReady()) {
            int read = base.handler.ReadChunk(buffer, offset, count);
            session.WriteRecordRange(TcpConnection.TraceReceived, buffer, offset, read);
            writeIndex = WrapIndex(writeIndex, read);
            sendPending2 = true;
            ProcessQueue();
            return ;
          }
          else {
            buffer = state.SideBuffer;
            offset = 0;
            count = state.SideBuffer.Length;
          }
        }
        try {
          // socket2 is passed as the async state so OnReceiveComplete can ignore completions that
          // belong to an older socket.
          socket2.BeginReceive(buffer, offset, count, System.Net.Sockets.SocketFlags.None, callback, socket2);
        }
        catch (System.Exception ex) {
          // The fault is reported first. Errors raised while closing are then ignored.
          this.OnFault(new FenreNix.CodecException(ex));
          try {
            this.ConnectInternal(false, false);
          }
          catch {
          }
        }
      }
    }
  }
  internal void OnReceiveComplete(System.IAsyncResult result) {
    lock (syncRoot) {
      if (result.AsyncState != (System.Object) socket2) {
        return ;
      }
      int received;
      {
        received = 0;
        try {
          received = socket2.EndReceive(result);
        }
        catch (System.Exception ex) {
          System.Exception error = ex;
          // In interactive mode, socket error codes 10052 to 10054 are treated as a plain close
          // unless a send is in progress (base.reuseAddress). In that case they are kept as
          // lastFailure.
          if (this.interactive) {
            if (error is System.Net.Sockets.SocketException) {
              switch (((System.Net.Sockets.SocketException)(error)).ErrorCode) {
                case 10052:
                case 10053:
                case 10054:
                  if (!base.reuseAddress) {
                    error = null;
                  }
                  break;
              }
            }
          }
          if (error != null) {
            lastFailure = new FenreNix.CodecException(error);
          }
        }
        // received stays 0 after any exception, so HandleReceived treats a failed receive as a
        // remote close.
        HandleReceived(received);
      }
    }
  }
  /// <summary>
  /// A positive count goes to the handler when one is attached, and count is then zeroed because
  /// the decoded bytes come back through StartReceive. A count of 0 enters state 2, and
  /// ProcessQueue drains the ring and closes.
  /// </summary>
  private void HandleReceived(int count) {
    try {
      if (count > 0) {
        if (base.handler != null) {
          // usingOwnBuffer means the first receive went straight into the ring at writeIndex, not
          // into state.SideBuffer.
          if (usingOwnBuffer) {
            base.handler.WriteChunk(state.Ring, writeIndex, count);
            usingOwnBuffer = false;
          }
          else {
            base.handler.WriteChunk(state.SideBuffer, 0, count);
          }
          count = 0;
        }
        // The handler was detached while a receive into state.SideBuffer was outstanding. Those raw bytes
        // are moved into the ring so they are not lost.
        if (state.HandlerDetached) {
          if (state.SideBuffer != null) {
            System.Array.Copy((System.Array) state.SideBuffer, 0, (System.Array) state.Ring, writeIndex, count);
          }
          else {
            count = 0;
          }
          state.HandlerDetached = false;
          base.handler = null;
          state.SideBuffer = null;
        }
        // Only raw bytes that land directly in the ring are traced here. Bytes from the handler
        // are traced in StartReceive.
        if (base.handler == null) {
          session.WriteRecordRange(TcpConnection.TraceReceived, state.Ring, writeIndex, count);
        }
        writeIndex = WrapIndex(writeIndex, count);
        // Allows StartReceive to issue the next receive.
        sendPending2 = true;
      }
      else {
        state.ConnectionState = TcpConnection.StateRemoteClosed;
      }
      ProcessQueue();
    }
    catch {
    }
  }
  /// <summary>
  /// The handler is told to clear only if the connection was up (state 1). All handler state is
  /// then reset before the socket is shut down.
  /// </summary>
  private void CloseConnection() {
    lock (syncRoot) {
      if (base.handler != null) {
        if (!(state.ConnectionState == TcpConnection.StateDisconnected || state.ConnectionState == TcpConnection.StateRemoteClosed)) {
          base.handler.Clear();
        }
        base.handler = null;
        state.SideBuffer = null;
        bool cleared;
        usingOwnBuffer = cleared = false;
        state.HandlerDetached = cleared;
      }
      ShutdownSocket();
    }
  }
  /// <summary>
  /// Delivery and receiving are stopped first. The wait for an in-progress connect comes before the
  /// receive side is shut down, and the wait for an in-progress send comes before the send side is
  /// shut down. ObjectDisposedException is ignored, and other errors are reported through OnFault
  /// without stopping the close.
  /// </summary>
  private void ShutdownSocket() {
    sendPending2 = base.isClosing = false;
    if (socket2 != null) {
      while (base.sendPending) {
        session.WaitRemaining();
      }
      try {
        socket2.Shutdown(System.Net.Sockets.SocketShutdown.Receive);
      }
      catch (System.ObjectDisposedException) {
      }
      catch (System.Exception ex) {
        this.OnFault(new FenreNix.CodecException(ex));
      }
      while (base.reuseAddress) {
        session.WaitRemaining();
      }
      try {
        socket2.Shutdown(System.Net.Sockets.SocketShutdown.Send);
      }
      catch (System.ObjectDisposedException) {
      }
      catch (System.Exception ex) {
        this.OnFault(new FenreNix.CodecException(ex));
      }
      try {
        socket2.Close();
      }
      catch (System.ObjectDisposedException) {
      }
      catch (System.Exception ex) {
        this.OnFault(new FenreNix.CodecException(ex));
      }
      socket2 = null;
    }
    state.ScanIndex = state.ReadIndex = writeIndex = 0;
    state.ConnectionState = 0;
  }
  /// <summary>
  /// Returns the bytes written by the last ReceiveCore call, or the total that WriteRegion stored.
  /// </summary>
  internal int GetReadTotal() {
    int result = state.BytesSent;
    return result;
  }
  /// <summary>
  /// Sends out-of-band data only while connected. Null or empty data is ignored, and failures are
  /// raised with code 0.
  /// </summary>
  internal void SendUrgentData(byte[] data) {
    if (data != null && data.Length > 0 && IsConnected()) {
      try {
        socket2.Send(data, 0, data.Length, System.Net.Sockets.SocketFlags.OutOfBand);
      }
      catch (System.Exception ex) {
        string message = "Error sending TCP urgent data: " + ex.Message;
        throw new FenreNix.CodecException(0, message);
      }
    }
  }
  internal void Send(byte[] data) {
    SendSegment(data, 0, data.Length);
  }
  /// <summary>
  /// Flags 1 suppresses the OnBytesSent events. Blocking follows the isAsync setting.
  /// </summary>
  internal void SendSegment(byte[] data, int offset, int count) {
    lock (syncRoot) {
      if (socket2 == null) {
        throw new FenreNix.CodecException(TcpConnection.NotConnectedError, "Action impossible while not connected.");
      }
    }
    SendCore(data, offset, count, 1, isAsync);
  }
  /// <summary>
  /// Always blocking, and it skips the not-connected check that SendSegment makes.
  /// </summary>
  internal void SendWithFlags(byte[] data, int offset, int count, int flags) {
    SendCore(data, offset, count, flags, true);
  }
  /// <summary>
  /// base.keepAlive is the write token: it is cleared on entry, so a second send arriving meanwhile
  /// gets WouldBlockError. ReceiveCore or WaitWritable sets it again. Data is traced before it is
  /// handed to the handler or the socket.
  /// </summary>
  internal void SendCore(byte[] data, int offset, int count, int flags, bool blocking) {
    lock (syncRoot) {
      if (!base.keepAlive) {
        throw new FenreNix.CodecException(TcpConnection.WouldBlockError, "Operation would block.");
      }
      base.keepAlive = false;
    }
    session.WriteRecordRange(TraceSent, data, offset, count);
    if (base.handler != null) {
      base.handler.WriteFrame(data, offset, count, flags);
      return ;
    }
    this.ReceiveCore(data, offset, count, flags, blocking);
  }
  /// <summary>
  /// Runs on a pool thread. It polls for writability until base.keepAlive becomes true, and gives
  /// up if the socket is closed or replaced. For a non-blocking writer it raises OnWritable so the
  /// caller knows to retry.
  /// </summary>
  private void WaitWritable(object request) {
    FenreNix.TcpConnection.PendingWrite pending = (FenreNix.TcpConnection.PendingWrite) request;
    System.Object target = pending.Handle;
    lock (syncRoot) {
      while (!base.keepAlive) {
        if (socket2 == null || target != (System.Object) socket2) {
          return ;
        }
        try {
          base.keepAlive = socket2.Poll(TcpConnection.SelectTimeoutMs, System.Net.Sockets.SelectMode.SelectWrite);
          NetUtil.ProcessItem(syncRoot, 10);
          if (!pending.IsBlocking) {
            session.WaitTimeout(1);
          }
        }
        catch (System.Exception) {
        }
      }
      if (target != (System.Object) socket2) {
        return ;
      }
      base.keepAlive = true;
      if (!pending.IsBlocking) {
        this.OnWritable();
      }
      NetUtil.Release(syncRoot);
    }
  }
  /// <summary>
  /// Each option is applied on its own. If applying one fails, its stored value is read back from
  /// the socket so the getters report the real setting.
  /// </summary>
  internal void ApplySocketOptions() {
    socket2.Blocking = isAsync;
    try {
      socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.Debug, (state.Debug ? 1 : 0));
    }
    catch {
      try {
        state.Debug = ((int)socket2.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.Debug)) == 1;
      }
      catch {
      }
    }
    try {
      socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.KeepAlive, (keepAliveOption ? 1 : 0));
    }
    catch {
      try {
        keepAliveOption = ((int)socket2.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.KeepAlive)) == 1;
      }
      catch {
      }
    }
    try {
      // Uses the same size rule as SetReceiveBufferSize.
      if (state.ReceiveBufferSize > 2048 && !(state.ReceiveBufferSize == 65536 && FenreNix.EnvironmentInfo.GetOsMajorVersion() >= 6)) {
        socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveBuffer, state.ReceiveBufferSize);
      }
    }
    catch {
      try {
        state.ReceiveBufferSize = (int)socket2.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveBuffer);
      }
      catch {
      }
    }
    try {
      if (state.SendBufferSize > 2048 && !(state.SendBufferSize == 65536 && FenreNix.EnvironmentInfo.GetOsMajorVersion() >= 6)) {
        socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendBuffer, state.SendBufferSize);
      }
    }
    catch {
      try {
        state.SendBufferSize = (int)socket2.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.SendBuffer);
      }
      catch {
      }
    }
    object linger = null;
    try {
      linger = new System.Net.Sockets.LingerOption(base.isListening, 0);
      socket2.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Linger, (System.Net.Sockets.LingerOption)linger);
    }
    catch {
      try {
        linger = (System.Net.Sockets.LingerOption)socket2.GetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Linger);
        base.isListening = ((System.Net.Sockets.LingerOption)linger).Enabled;
      }
      catch {
      }
    }
  }
  /// <summary>
  /// In wait mode it releases the thread waiting in ConnectInternal. OnClosed(null) reports
  /// success, and OnWritable follows if the socket is still live.
  /// </summary>
  internal void OnConnectComplete() {
    if (port == 0) {
      NetUtil.Release(syncRoot);
    }
    session.WaitForTick(0);
    this.OnClosed(null);
    if (socket2 != null) {
      this.OnWritable();
    }
  }
  /// <summary>
  /// In wait mode only the first error is stored in session.lastError for the waiting caller.
  /// </summary>
  internal void OnConnectFailed(FenreNix.CodecException error) {
    if (port == 0) {
      if (session.lastError == null) {
        session.lastError = error;
      }
    }
    this.OnClosed(error);
    NetUtil.Release(syncRoot);
  }
  /// <summary>
  /// These hooks do nothing here. They are the points where derived classes receive the events.
  /// </summary>
  public virtual void OnClosed(FenreNix.CodecException error) {
  }
  public virtual void OnDisconnected(FenreNix.CodecException error) {
  }
  public virtual void OnDataReceived(byte[] data, bool complete) {
  }
  public virtual void OnFault(FenreNix.CodecException error) {
  }
  public virtual void OnWritable() {
  }
  public virtual void OnBytesSent(int count, byte[] data) {
  }
  /// <summary>
  /// Writes data to the socket. In blocking mode it loops until everything is sent. In non-blocking
  /// mode it returns after one partial Send, and state.BytesSent holds the bytes written.
  /// </summary>
  public void ReceiveCore(byte[] data, int offset, int count, int flags, bool blocking) {
    state.BytesSent = 0;
    try {
      // base.reuseAddress marks a send in progress. ShutdownSocket waits for it, and the finally
      // block clears it.
      base.reuseAddress = true;
      System.Net.Sockets.Socket current = socket2;
      while (count > 0) {
        lock (syncRoot) {
          // A blocking send first polls for writability. A non-blocking send goes straight to
          // Send.
          while (lastFailure == null && blocking && socket2 != null && current == socket2) {
            if (socket2.Poll(TcpConnection.SelectTimeoutMs, System.Net.Sockets.SelectMode.SelectWrite)) {
              break;
            }
            session.WaitRemaining();
          }
          // A failure recorded by the receive side aborts the send.
          if (lastFailure != null) {
            throw lastFailure;
          }
          if (!(current == socket2 && socket2 != null)) {
            throw new FenreNix.CodecException(FenreNix.TcpConnection.NotConnectedError, "Action impossible while not connected.");
          }
        }
        try {
          int sent = socket2.Send(data, offset, count, System.Net.Sockets.SocketFlags.None);
          session.WaitForTick(sent);
          // Any flags value other than 1 raises OnBytesSent with just the bytes written. Example:
          // a 100-byte array of which Send writes 60 gives a 60-byte copy starting at offset.
          if (flags != 1) {
            byte[] chunk = (sent < data.Length) ? FenreNix.PemConverter.SafeSubArray(data, offset, sent) : data;
            OnBytesSent(sent, chunk);
          }
          state.BytesSent += sent;
          offset += sent;
          count = count - sent;
          if (!blocking) {
            break;
          }
        }
        catch (System.Exception ex) {
          // Any error other than socket error 10035 is fatal. The send flag is cleared before
          // ShutdownSocket so its wait loop cannot stall, and OnDisconnected is raised before the
          // error is rethrown.
          if (!((ex is System.Net.Sockets.SocketException) && ((System.Net.Sockets.SocketException)ex).ErrorCode == 10035)) {
            FenreNix.CodecException failure = new FenreNix.CodecException(ex);
            lock (syncRoot) {
              base.reuseAddress = false;
              if (socket2 != null && socket2.Connected) {
                ShutdownSocket();
                this.OnDisconnected(failure);
              }
            }
            throw failure;
          }
          // For error 10035, WaitWritable is queued. A non-blocking call throws WouldBlockError
          // and later gets OnWritable. A blocking call waits until WaitWritable sets the token,
          // then takes it again and retries.
          lock (syncRoot) {
            TcpConnection.PendingWrite pending = new FenreNix.TcpConnection.PendingWrite(socket2, blocking);
            System.Threading.ThreadPool.QueueUserWorkItem(state.WaitWritableCallback, pending);
            if (!blocking) {
              throw new FenreNix.CodecException(TcpConnection.WouldBlockError, "Operation would block.");
            }
            while (!base.keepAlive) {
              try {
                session.WaitRemaining();
              }
              catch (System.Exception waitError) {
                // Clearing IsBlocking makes WaitWritable raise OnWritable, since no thread is
                // waiting any more.
                pending.IsBlocking = false;
                throw waitError;
              }
            }
            base.keepAlive = false;
          }
        }
      }
      // The token is released once the loop ends, whether everything was sent or a non-blocking
      // call stopped after one Send.
      base.keepAlive = true;
    }
    finally {
      base.reuseAddress = false;
    }
  }
  /// <summary>
  /// Same as WriteToBuffer, but it drains through ProcessQueue, so a remote close is finished and
  /// the next receive is issued.
  /// </summary>
  public int ReadBlock(byte[] buffer, int offset, int count) {
    int copied = System.Math.Min(count, GetFreeSpace());
    System.Array.Copy((System.Array) buffer, offset, (System.Array) state.Ring, writeIndex, copied);
    session.WriteRecordRange(TcpConnection.TraceReceived, buffer, offset, copied);
    writeIndex = WrapIndex(writeIndex, copied);
    ProcessQueue();
    return copied;
  }
  /// <summary>
  /// Sends all of count, blocking, then replaces state.BytesSent with the caller's total.
  /// </summary>
  public void WriteRegion(byte[] data, int offset, int count, int flags, int total) {
    this.ReceiveCore(data, offset, count, flags, true);
    state.BytesSent = total;
  }
  /// <summary>
  /// Reports the byte count of the last send along with the caller's data.
  /// </summary>
  public void Consume(byte[] data) {
    OnBytesSent(state.BytesSent, data);
  }
  public void Attach(FenreNix.CodecException error) {
  }
  public void Pause() {
  }
  /// <summary>
  /// Detaches the handler at once, with HandlerDetached set so that an outstanding side-buffer
  /// receive is moved into the ring. With value and state.h both true, the connection is marked
  /// remotely closed, and the next ProcessQueue drains the ring and closes.
  /// </summary>
  public void SetPaused(bool value) {
    lock (syncRoot) {
      state.HandlerDetached = true;
      usingOwnBuffer = false;
      base.handler = null;
      NetUtil.Release(syncRoot);
    }
    if (value && state.h) {
      state.ConnectionState = TcpConnection.StateRemoteClosed;
    }
  }
  public void Resume() {
    session.WaitRemaining();
  }
  /// <summary>
  /// A plain field holder with no behavior of its own.
  /// </summary>
  internal sealed class ConnectionDescriptor {
    internal char Delimiter;
    internal FenreNix.TextBuilder Primary;
    internal FenreNix.TextBuilder Secondary;
    internal FenreNix.TextBuilder Fallback;
    internal string Prefix;
    internal string Suffix;
    internal bool IsEnabled;
    internal bool IsHidden;
    internal bool IsRequired;
    internal bool IsFlagged;
    internal int Priority;
    internal string Label;
    internal ConnectionDescriptor() {
    }
  }
}
}
