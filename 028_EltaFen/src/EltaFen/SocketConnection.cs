/*
 * Wraps a TCP socket with connect, send and receive logic driven by thread-pool work items and
 * asynchronous receives, delivering incoming bytes through a 65537-byte ring buffer. Host names
 * are resolved on the pool while the setter waits, with a token object so that superseded lookups
 * are ignored. BeginConnect queues OnConnectAttempt, whose CompleteConnect applies the stored
 * socket options and starts the receive loop. Each completed receive lands in ReceiveBuffer, and
 * PumpReceiveCore cuts it into lines, delimiter-terminated pieces or chunks passed to
 * OnDataReceived, then posts the next receive through ContinueReceive. Sends go through SendCore
 * and SendInternal, gated by m_tx_ready, with WaitWritable polling for writability after a
 * would-block, and most state changes happen under SyncRoot.
 */
namespace EltaFen
{
  using System;
  using System.Net;
  using System.Net.Sockets;
  using System.Threading;

  /// <summary>
  /// Keeps a connection state in TimeoutMilliseconds: 0 before a connection, 1 once connected, and
  /// 2 after the remote side closed or ClearHandlers asked for a close once drained; IsConnected2
  /// tests for 1.
  /// </summary>
  internal class SocketConnection : ConnectionBase, ISocketConnection
  {
    /// <summary>
    /// Error codes passed to ArchiveException; 100, 101, 106 and 1119 are thrown when a remote or
    /// local address or port setting is changed while ActiveSocket is non-null.
    /// </summary>
    public const int ErrorSetPortBusy = 100;
    public const int ErrorSetHostBusy = 101;
    public const int ErrorRemoteHostInvalid = 102;
    /// <summary>
    /// Connect throws this when a socket exists and reports Connected; while the socket is still
    /// connecting it throws 1105 instead.
    /// </summary>
    public const int ErrorAlreadyConnected = 104;
    public const int ErrorLocalPortBusy = 106;
    /// <summary>
    /// Thrown by SendCore when an earlier send has not released m_tx_ready, and by SendInternal
    /// after a non-blocking send hits WSAEWOULDBLOCK.
    /// </summary>
    public const int ErrorOperationWouldBlock = 135;
    public const int ErrorGeneralFailure = 5001;
    public const int ErrorGeneralFailureAlt = 5002;
    internal const int SelectTimeoutMs = 1000;

    public const int ErrorConnecting = 1105;
    /// <summary>
    /// Thrown by SendRange and SendInternal when there is no socket or it was replaced during the
    /// send.
    /// </summary>
    public const int ErrorNotConnected = 1117;

    public const int ErrorLocalHostBusy = 1119;
    /// <summary>
    /// Thrown by ConnectInternal when a connect it waits for ends with ActiveSocket cleared.
    /// </summary>
    public const int ErrorDroppedByRemote = 1120;

    public const int DefaultTimeout = 15;

    /// <summary>
    /// Null whenever there is no connection or connect attempt; the address and port setters refuse
    /// changes while it is set, and the async callbacks compare their state object against it to
    /// drop results meant for an earlier socket.
    /// </summary>
    protected internal Socket ActiveSocket;

    /// <summary>
    /// Socket supplied by the constructor or SwapSocket; BeginConnect uses it instead of creating a
    /// new one and then clears it.
    /// </summary>
    private Socket m_pending_socket;

    // sync objects
    private object m_sync_context;
    /// <summary>
    /// Configured remote host text, empty when none; GetRemoteAddress returns it when there is no
    /// connected endpoint.
    /// </summary>
    private string m_host;
    private IPAddress m_local_addr;
    private bool m_use_ipv6;
    /// <summary>
    /// Delimiter for ReadUntilTerminator; an empty array disables delimiter splitting, and only
    /// then does ReadAvailableBytes hand out a partial buffer.
    /// </summary>
    private byte[] m_terminator;
    /// <summary>
    /// Largest piece handed to OnDataReceived; zero or less disables the size cut, and a positive
    /// BytesPending lowers it further.
    /// </summary>
    private int m_chunk_size;

    // receive state
    private int m_last_term;
    /// <summary>
    /// Ring write index; ErrorCode is the first unconsumed byte and m_state.Depth the scan
    /// position, so ErrorCode equal to m_rx_end means empty. m_last_term above holds 10 or 13 after
    /// ReadLine ends a line on that byte, else -1.
    /// </summary>
    private int m_rx_end;

    // send state
    private bool m_tx_ready;
    /// <summary>
    /// True when no BeginReceive is outstanding, so ContinueReceive may post one; it is cleared
    /// while a receive is in flight and set again when it completes.
    /// </summary>
    internal bool ReadPending;

    /// <summary>
    /// Set while OnConnectAttempt works on the socket outside the lock; CloseSocket waits for it to
    /// clear before shutting the socket down.
    /// </summary>
    private bool m_connecting;
    /// <summary>
    /// When true, OnReceiveComplete drops network-reset, connection-aborted and connection-reset
    /// errors unless a send is in progress, so the close is reported without an error.
    /// </summary>
    private bool m_report_errors;
    /// <summary>
    /// True when the receive in flight at the moment a handler was attached was posted into
    /// ReceiveBuffer, so ProcessReceived passes its bytes from there rather than from
    /// m_handler_buffer.
    /// </summary>
    internal bool ReadToCallerBuffer;
    /// <summary>
    /// Receive target, 20480 bytes allocated by BeginReceive, for reads posted while a handler is
    /// attached.
    /// </summary>
    private byte[] m_handler_buffer;
    /// <summary>
    /// When set, ClearHandlers with closing true moves the state to 2 so the connection closes once
    /// the buffer drains.
    /// </summary>
    private bool m_close_on_empty;

    /// <summary>
    /// Pool callbacks bound in the constructor: m_resolve_local_callback runs ResolveConnectHost
    /// and m_send_wait_callback runs WaitWritable.
    /// </summary>
    private WaitCallback m_resolve_local_callback;
    private WaitCallback m_send_wait_callback;

    internal bool IsDisposedFlag;

    /// <summary>
    /// Holds further settings and scan state: Start and End are the stored receive and send buffer
    /// sizes, Text the local host, IsQuoted line mode, IsEscaped auto-read, Depth the scan index,
    /// IsDone the TCP debug flag, IsValid a detached-handler marker, Owner the local-resolve token
    /// and Context the session used for waits and errors.
    /// </summary>
    private NameValuePair2.ParseState m_state;

    /// <summary>
    /// Starts unconnected with auto-read and blocking mode on; the given socket is kept pending
    /// until BeginConnect.
    /// </summary>
    internal SocketConnection(ExpectSession session, Socket socket, object context)
      : base(context)
    {
      m_state = new NameValuePair2.ParseState();
      ActiveSocket = null;
      m_pending_socket = null;

      m_sync_context = null;

      RemoteAddress = null;
      m_host = "";
      ReceiveCount = 0;

      m_state.Owner = null;
      m_local_addr = null;
      m_use_ipv6 = false;
      m_state.Text = "";
      SendCount = 0;

      IsConnected = false;
      // With these defaults ApplySocketOptions applies the sizes only when
      // ProtocolConstants2.GetOsMajorVersion() is below 6.
      m_state.Start = 65536;
      m_state.End = 65536;
      IsSecure = false;
      m_state.IsQuoted = false;

      // An empty delimiter and a 2048-byte chunk mean received data is delivered in pieces of at
      // most 2048 bytes until a delimiter or line mode is set.
      m_terminator = TextProcessorBase.EmptyBytes;
      m_chunk_size = 2048;

      BytesPending = 0;
      // -1 means no line terminator is waiting for its possible partner byte.
      m_last_term = -1;
      // Auto-read is on by default, so received data is delivered as soon as the pump runs.
      m_state.IsEscaped = true;
      IsClosed = true;
      m_state.IsDone = false;
      IsReading = false;
      IsWriting = true;

      ReceiveBuffer = null;
      ErrorCode = 0;
      m_state.Depth = 0;
      m_rx_end = 0;
      m_state.Index = 0;

      m_tx_ready = false;
      IsAborted = false;
      FlushCount = 0;
      ReadPending = false;
      IsBlocking = false;
      m_connecting = false;
      TimeoutMilliseconds = 0;
      m_report_errors = true;
      ReadToCallerBuffer = false;
      m_state.IsValid = false;

      SocketHandle = null;
      m_handler_buffer = null;
      m_close_on_empty = false;
      m_state.IsOpen = false;

      ReceiveCallback = null;
      ConnectCallback = null;
      m_resolve_local_callback = null;
      m_send_wait_callback = null;
      CloseCallback = null;
      LastError = null;

      m_state.Context = session;
      m_pending_socket = socket;

      // One byte larger than 65536 because GetWriteCapacity always keeps one slot free to tell a
      // full ring from an empty one, leaving 65536 usable bytes.
      ReceiveBuffer = new byte[65537];
      // ReceiveCallback handles every BeginReceive completion; ConnectCallback runs
      // ResolveRemoteHost for SetRemoteHost, and CloseCallback runs OnConnectAttempt for
      // BeginConnect.
      ReceiveCallback = new AsyncCallback(OnReceiveComplete);
      m_resolve_local_callback = new WaitCallback(ResolveConnectHost);
      ConnectCallback = new WaitCallback(ResolveRemoteHost);
      m_send_wait_callback = new WaitCallback(WaitWritable);
      CloseCallback = new WaitCallback(OnConnectAttempt);
    }

    internal bool IsSocketClosed()
    {
      return ActiveSocket == null;
    }

    // assign new socket for peer
    internal void SwapSocket(Socket new_sock)
    {
      // Closes the current connection first, which raises OnClosed, so the new socket starts with
      // an empty ring and state 0 when BeginConnect picks it up.
      ConnectInternal(false, false);
      ActiveSocket = null;
      m_pending_socket = new_sock;
    }

    internal void SetPendingSocket(Socket new_sock)
    {
      ActiveSocket = new_sock;
    }

    internal Socket GetSocket()
    {
      return ActiveSocket as Socket;
    }

    internal IDataHandler GetDataHandler()
    {
      return SocketHandle as IDataHandler;
    }

    /// <summary>
    /// Reports the connected peer's address when the socket has an endpoint, otherwise the
    /// configured host text, which may be a name rather than an address.
    /// </summary>
    public string GetRemoteAddress()
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null)
        {
          try
          {
            return ((IPEndPoint)ActiveSocket.RemoteEndPoint).Address.ToString();
          }
          catch (Exception ex)
          {
            throw new ArchiveException(ex);
          }
        }

        return m_host;
      }
    }

    /// <summary>
    /// A literal IP is stored at once; a name is resolved on the thread pool while this call waits
    /// for RemoteAddress to be filled.
    /// </summary>
    internal void SetRemoteHost(string value)
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null)
        {
          throw new ArchiveException(ErrorSetHostBusy, "Cannot change the RemoteHost at this time. A connection is in progress.");
        }
        // Null becomes empty, and an empty host leaves RemoteAddress null so BeginConnect throws
        // 102.
        m_host = value == null ? "" : value;

        RemoteAddress = null;
        if (m_host.Length == 0)
        {
          return;
        }
        if (IPAddress.TryParse(m_host, out RemoteAddress))
        {
          return;
        }
        // A fresh token per request: ResolveRemoteHost acts only if its token is still current,
        // and the finally block clears it so a lookup that outlives this call is ignored.
        m_sync_context = new object();
        try
        {
          m_state.Context.ResetSession();
          ThreadPool.QueueUserWorkItem(ConnectCallback, m_sync_context);
          while (RemoteAddress == null)
          {
            m_state.Context.WaitRemaining();
          }
        }
        finally
        {
          m_sync_context = null;
        }
      }
    }

    /// <summary>
    /// Takes the first DNS address, then prefers the first one of the family chosen by SetIPv6; for
    /// example, with an IPv6 then an IPv4 entry and IPv6 off, the IPv4 entry wins. A lookup failure
    /// becomes the session's PrimaryError.
    /// </summary>
    internal void ResolveRemoteHost(object ctx)
    {
      lock (SyncRoot)
      {
        // ignore results of a request that has been superseded
        if (ctx != m_sync_context)
        {
          return;
        }

        try
        {
          IPHostEntry he = Dns.GetHostEntry(m_host);
          RemoteAddress = he.AddressList[0];

          for (int loop = 0; loop < he.AddressList.Length; loop++)
          {
            if (he.AddressList[loop].AddressFamily == (m_use_ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
            {
              RemoteAddress = he.AddressList[loop];
              break;
            }
          }
        }
        catch (Exception e)
        {
          m_state.Context.PrimaryError = new ArchiveException(e);
        }

        // Wakes the thread waiting in SetRemoteHost whether or not the lookup succeeded.
        SignalWaiters();
      }
    }

    /// <summary>
    /// Falls back to ReceiveCount, where SetRemotePort stores the configured remote port.
    /// </summary>
    internal int GetRemotePort()
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null && ActiveSocket.RemoteEndPoint != null)
        {
          try
          {
            return ((IPEndPoint)ActiveSocket.RemoteEndPoint).Port;
          }
          catch (Exception ex)
          {
            throw new ArchiveException(ex);
          }
        }

        return ReceiveCount;
      }
    }

    /// <summary>
    /// Allowed only while no socket exists; OnConnectAttempt uses the value as the target port.
    /// </summary>
    internal void SetRemotePort(int value)
    {
      lock (SyncRoot)
      {
        if (ActiveSocket == null)
        {
          ReceiveCount = value;
        }
        else
        {
          throw new ArchiveException(ErrorSetPortBusy, "Cannot change the RemotePort at this time. A connection is in progress.");
        }
      }
    }

    /// <summary>
    /// Returns the bound local address when connected, else the configured local host text, else
    /// this machine's name from Dns.GetHostName.
    /// </summary>
    internal string GetStoredString()
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null && ActiveSocket.LocalEndPoint != null)
        {
          try
          {
            return ((IPEndPoint)ActiveSocket.LocalEndPoint).Address.ToString();
          }
          catch (Exception ex)
          {
            throw new ArchiveException(ex);
          }
        }
        else if (m_state.Text.Length > 0)
        {
          return m_state.Text;
        }

        return Dns.GetHostName();
      }
    }

    /// <summary>
    /// Only later lookups see this; an address resolved earlier keeps its family.
    /// </summary>
    internal void SetIPv6(bool value)
    {
      m_use_ipv6 = value;
    }

    internal bool GetIPv6()
    {
      return m_use_ipv6;
    }

    internal bool IsErrorReporting()
    {
      return m_report_errors;
    }

    internal void SetErrorReporting(bool value)
    {
      m_report_errors = value;
    }

    internal bool GetConnectionFlag()
    {
      return IsSecure;
    }

    internal void SetConnectionFlag(bool value)
    {
      IsSecure = value;
    }

    /// <summary>
    /// Follows the SetRemoteHost pattern with m_state.Owner as the request token, and also stops
    /// waiting once the session records a PrimaryError.
    /// </summary>
    internal void SetLocalHost(string value)
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null)
        {
          throw new ArchiveException(ErrorLocalHostBusy, "Cannot change the LocalHost at this time. A connection is in progress.");
        }

        if (value == null)
        {
          value = "";
        }

        m_state.Text = value;

        // Leaving the address null lets BeginConnect default it to the any-address of the remote
        // family.
        m_local_addr = null;
        if (m_state.Text.Length == 0)
        {
          return;
        }
        if (IPAddress.TryParse(m_state.Text, out m_local_addr))
        {
          return;
        }
        m_state.Owner = new object();
        try
        {
          m_state.Context.ResetSession();
          ThreadPool.QueueUserWorkItem(m_resolve_local_callback, m_state.Owner);
          while (m_local_addr == null && m_state.Context.PrimaryError == null)
          {
            m_state.Context.WaitRemaining();
          }
        }
        finally
        {
          m_state.Owner = null;
        }
      }
    }

    /// <summary>
    /// Same address choice as ResolveRemoteHost, applied to the local host text; the token is
    /// cleared afterwards so a second completion carrying it is ignored.
    /// </summary>
    internal void ResolveConnectHost(object ctx)
    {
      lock (SyncRoot)
      {
        // ignore results of a request that has been superseded
        if (ctx != m_state.Owner)
        {
          return;
        }

        try
        {
          IPHostEntry he = Dns.GetHostEntry(m_state.Text);
          m_local_addr = he.AddressList[0];

          for (int loop = 0; loop < he.AddressList.Length; loop++)
          {
            if (he.AddressList[loop].AddressFamily == (m_use_ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
            {
              m_local_addr = he.AddressList[loop];
              break;
            }
          }
        }
        catch (Exception e)
        {
          m_state.Context.PrimaryError = new ArchiveException(e);
        }

        m_state.Owner = null;
        SignalWaiters();
      }
    }

    // get local port number
    internal int GetLocalPort()
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null && ActiveSocket.LocalEndPoint != null)
        {
          try
          {
            return ((IPEndPoint)ActiveSocket.LocalEndPoint).Port;
          }
          catch (Exception ex)
          {
            throw new ArchiveException(ex);
          }
        }

        // Not connected: returns the configured bind port, kept in SendCount.
        return SendCount;
      }
    }

    /// <summary>
    /// The reuse-address choice is stored in IsConnected; BeginConnect sets ReuseAddress before
    /// binding only when it is true.
    /// </summary>
    internal bool GetReuseAddress()
    {
      return IsConnected;
    }

    internal void SetReuseAddress(bool value)
    {
      IsConnected = value;
    }

    // set local binding port number
    internal void SetLocalPort(int value)
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null)
        {
          throw new ArchiveException(ErrorLocalPortBusy, "Cannot change the LocalPort at this time. A connection is in progress.");
        }
        SendCount = value;
      }
    }

    // STREAM settings ------------------------------------------------------

    // delivery chunk size
    protected internal void SetReadChunkSize(int value)
    {
      lock (SyncRoot)
      {
        if (value >= ReceiveBuffer.Length)
        {
          value = ReceiveBuffer.Length - 1;
        }
        m_chunk_size = value;

        if (m_state.IsEscaped)
        {
          PumpReceive();
        }
      }
    }

    /// <summary>
    /// A positive BytesPending caps each delivered piece at the smaller of it and the chunk size;
    /// for example 100 with chunk 2048 gives 100-byte pieces.
    /// </summary>
    protected internal void SetPendingCount(int value)
    {
      lock (SyncRoot)
      {
        BytesPending = value;

        if (m_state.IsEscaped)
        {
          PumpReceive();
        }
      }
    }

    protected internal int GetPendingCount()
    {
      int rc;

      lock (SyncRoot)
      {
        rc = BytesPending;
      }
      return rc;
    }

    /// <summary>
    /// Returns m_chunk_size read under the lock.
    /// </summary>
    protected internal int GetSyncRoot()
    {
      int rc;

      lock (SyncRoot)
      {
        rc = m_chunk_size;
      }
      return rc;
    }

    // transmission chunk size
    protected internal void SetReceiveBufferSize(int value)
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null && ActiveSocket.Connected)
        {
          try
          {
            if (value > 2048
                  && (value != 65536 || ProtocolConstants2.GetOsMajorVersion() < 6))
            {
              ActiveSocket.SetSocketOption(SocketOptionLevel.Socket,
                                           SocketOptionName.ReceiveBuffer,
                                           value);
            }
          }
          catch
          {
          }
        }
        m_state.Start = value;
      }
    }

    protected internal int GetReceiveBufferSize()
    {
      int rc;

      lock (SyncRoot)
      {
        rc = m_state.Start;
      }
      return rc;
    }

    /// <summary>
    /// Same rules as SetReceiveBufferSize, for the send buffer, stored in m_state.End.
    /// </summary>
    protected internal void SetSendBufferSize(int value)
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null && ActiveSocket.Connected)
        {
          try
          {
            if (value > 2048
                  && (value != 65536 || ProtocolConstants2.GetOsMajorVersion() < 6))
            {
              ActiveSocket.SetSocketOption(SocketOptionLevel.Socket,
                                           SocketOptionName.SendBuffer,
                                           value);
            }
          }
          catch
          {
          }
        }
        m_state.End = value;
      }
    }

    protected internal int GetSendBufferSize()
    {
      int rc;

      lock (SyncRoot)
      {
        rc = m_state.End;
      }
      return rc;
    }

    /// <summary>
    /// Line mode makes the pump split on CR or LF before any delimiter or chunk rule is tried.
    /// </summary>
    internal void SetLineMode(bool value)
    {
      lock (SyncRoot)
      {
        m_state.IsQuoted = value;

        if (m_state.IsEscaped)
        {
          PumpReceive();
        }
      }
    }

    internal bool IsLineMode()
    {
      return m_state.IsQuoted;
    }

    /// <summary>
    /// Re-runs the pump when auto-read is on so data already buffered is searched for the new
    /// delimiter.
    /// </summary>
    protected internal void SetDelimiter(byte[] value)
    {
      lock (SyncRoot)
      {
        m_terminator = value;

        if (m_state.IsEscaped)
        {
          PumpReceive();
        }
      }
    }

    protected internal byte[] GetDelimiter()
    {
      object rc;

      lock (SyncRoot)
      {
        rc = m_terminator;
      }
      return rc as byte[];
    }

    /// <summary>
    /// Sets delimiter, chunk size and auto-read together without taking the lock or running the
    /// pump, so the new rules take effect at the next pump.
    /// </summary>
    internal void SetReadDelimiter(byte[] value, int len, bool autoRead)
    {
      m_terminator = value;
      m_chunk_size = len;
      m_state.IsEscaped = autoRead;
    }

    // OutOfBand mode
    public void SetOutOfBandInline(bool value)
    {
      lock (SyncRoot)
      {
        if (IsConnected2())
        {
          try
          {
            ActiveSocket.SetSocketOption(
              SocketOptionLevel.Socket,
                SocketOptionName.OutOfBandInline,
                value ? 1 : 0);
          }
          catch (Exception ex)
          {
            throw new ArchiveException(202, "Could not set OutOfBand: " + ex.Message);
          }
        }
      }
    }

    public bool IsOutOfBandInline()
    {
      lock (SyncRoot)
      {
        if (IsConnected2())
        {
          // Any nonzero option value counts as enabled.
          return !((int)ActiveSocket.GetSocketOption(SocketOptionLevel.Socket,
                SocketOptionName.OutOfBandInline)
              == 0);
        }
        return false;
      }
    }

    /// <summary>
    /// Enabling uses a zero linger timeout; the flag is kept in IsClosed for ApplySocketOptions.
    /// </summary>
    internal void SetLingerEnabled(bool value)
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null && ActiveSocket.Connected)
        {
          try
          {
            object opt = new LingerOption(value, 0);
            ActiveSocket.SetSocketOption(
              SocketOptionLevel.Socket,
                SocketOptionName.Linger, opt as LingerOption);
          }
          catch { }
        }

        IsClosed = value;
      }
    }

    internal bool GetLingerEnabled()
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null && ActiveSocket.Connected)
        {
          try
          {
            LingerOption opt = (LingerOption)ActiveSocket.GetSocketOption(
                SocketOptionLevel.Socket,
                SocketOptionName.Linger);

            // Refreshes the stored flag from the live socket so the getter reports the option
            // actually in effect.
            IsClosed = opt.Enabled;
          }
          catch { }
        }

        return IsClosed;
      }
    }

    /// <summary>
    /// Stored in IsReading and applied again by ApplySocketOptions after each connect.
    /// </summary>
    internal void SetKeepAlive(bool value)
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null && ActiveSocket.Connected)
        {
          try
          {
            ActiveSocket.SetSocketOption(
                SocketOptionLevel.Socket,
                SocketOptionName.KeepAlive,
                value ? 1 : 0);
          }
          catch { }
        }

        IsReading = value;
      }
    }

    internal bool GetKeepAlive()
    {
      bool rc;

      lock (SyncRoot)
      {
        rc = IsReading;
      }
      return rc;
    }

    /// <summary>
    /// Stored in m_state.IsDone and applied again at connect.
    /// </summary>
    internal void SetDebugMode(bool value)
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null && ActiveSocket.Connected)
        {
          try
          {
            ActiveSocket.SetSocketOption(
              SocketOptionLevel.Tcp, SocketOptionName.Debug,
              value);
          }
          catch { }
        }

        m_state.IsDone = value;
      }
    }

    internal bool GetDebugMode()
    {
      bool rc;

      lock (SyncRoot)
      {
        rc = m_state.IsDone;
      }
      return rc;
    }

    // STREAM METHODS -------------------------------------------------------

    internal bool GetAutoRead()
    {
      bool rc;

      lock (SyncRoot)
      {
        rc = m_state.IsEscaped;
      }
      return rc;
    }

    /// <summary>
    /// Turning auto-read on runs the pump so data that arrived while it was off is delivered;
    /// turning it off makes the pump stop before delivering anything.
    /// </summary>
    internal void SetAutoRead(bool value)
    {
      lock (SyncRoot)
      {
        m_state.IsEscaped = value;

        if (value)
        {
          PumpReceive();
        }
      }
    }

    /// <summary>
    /// True only in state 1, after CompleteConnect saw a connected socket and before a close or a
    /// remote end of stream.
    /// </summary>
    internal bool IsConnected2()
    {
      bool rc;

      lock (SyncRoot)
      {
        rc = TimeoutMilliseconds == 1;
      }
      return rc;
    }

    internal bool IsNotConnected()
    {
      return !IsConnected2();
    }

    /// <summary>
    /// True starts a connection, waiting for it when the session's Timeout is nonzero; false closes
    /// any current connection.
    /// </summary>
    internal void Connect(bool value)
    {
      lock (SyncRoot)
      {
        if (value && ActiveSocket != null)
        {
          if (ActiveSocket.Connected)
          {
            throw new ArchiveException(ErrorAlreadyConnected, "Already connected. If you want to reconnect, close the current connection first.");
          }
          throw new ArchiveException(ErrorConnecting, "Already connecting. If you want to reconnect, close the current connection first.");
        }

        ConnectInternal(value, m_state.Context.Timeout != 0);
      }
    }

    /// <summary>
    /// LocalPort records whether the caller waits (0) or not (1); FinishConnect and FailConnect
    /// check it to wake the waiter and to set PrimaryError.
    /// </summary>
    internal void ConnectInternal(bool connect, bool wait)
    {
      if (connect)
      {
        LocalPort = wait ? 0 : 1;
        // Blocks sends with error 135 until CompleteConnect marks the socket usable.
        m_tx_ready = false;
        try
        {
          BeginConnect();
          if (LocalPort == 0)
          {
            while (!IsConnected2())
            {
              // A failed attempt closes and clears the socket in CompleteConnect, so a null socket
              // here means the connect will not succeed.
              if (ActiveSocket == null)
              {
                throw new ArchiveException(ErrorDroppedByRemote, "Connection dropped by remote host.");
              }
              m_state.Context.WaitRemaining();
            }
          }
        }
        catch (ArchiveException)
        {
          // A failure in BeginConnect or in the wait releases the socket before the error reaches
          // the caller.
          CloseHandler();
          throw;
        }
      }
      else if (ActiveSocket != null)
      {
        CloseHandler();
        // LastError carries a receive or connect error, if any, into the close notification.
        OnClosed(LastError);
      }
    }

    /// <summary>
    /// Resets the ring indices, error and state, takes the pending socket or creates one, and
    /// queues OnConnectAttempt with the socket as token; it does not wait for the connection.
    /// </summary>
    internal void BeginConnect()
    {
      m_state.Context.PrimaryError = null;
      m_rx_end = 0;
      m_state.Depth = 0;
      ErrorCode = 0;
      TimeoutMilliseconds = 0;

      if (RemoteAddress == null)
      {
        throw new ArchiveException(ErrorRemoteHostInvalid, "The RemoteHost address is invalid.");
      }

      if (m_local_addr == null)
      {
        // With no local host, binding uses the any-address of the remote address's family, e.g.
        // IPv6Any for an IPv6 peer.
        m_local_addr = RemoteAddress.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
      }

      if (m_pending_socket != null)
      {
        ActiveSocket = m_pending_socket;
        m_pending_socket = null;
      }
      else
      {
        ActiveSocket = new Socket(RemoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

        // A fresh socket is bound only when a local port or local host was configured; otherwise
        // the endpoint is chosen during Connect.
        if (SendCount != 0 || m_state.Text.Length > 0)
        {
          try
          {
            if (IsConnected)
            {
              ActiveSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            }
            ActiveSocket.Bind(new IPEndPoint(m_local_addr, SendCount));
          }
          catch (Exception ex)
          {
            throw new ArchiveException(ex);
          }
        }
      }

      // The socket itself is the token; OnConnectAttempt ignores it if ActiveSocket has changed by
      // then.
      ThreadPool.QueueUserWorkItem(CloseCallback, ActiveSocket);
    }

    /// <summary>
    /// Applied to the socket only while connected; IsWriting holds the value that
    /// ApplySocketOptions and StopReceive restore.
    /// </summary>
    internal void SetBlocking(bool value)
    {
      lock (SyncRoot)
      {
        if (IsConnected2())
        {
          ActiveSocket.Blocking = value;
        }
        IsWriting = value;
      }
    }

    internal bool IsBlocking2()
    {
      lock (SyncRoot)
      {
        if (ActiveSocket != null)
        {
          return ActiveSocket.Blocking;
        }
        return IsWriting;
      }
    }

    /// <summary>
    /// Runs on the pool: marks m_connecting under the lock, then makes a blocking Connect outside
    /// it so other callers are not held up, and finishes through CompleteConnect.
    /// </summary>
    internal void OnConnectAttempt(object ctx)
    {
      lock (SyncRoot)
      {
        if (ctx != ActiveSocket)
        {
          return;
        }
        m_connecting = true;
      }

      try
      {
        // A pending socket may already be connected, in which case no Connect call is made.
        if (!ActiveSocket.Connected)
        {
          if (LastError == null)
          {
            try
            {
              ActiveSocket.Connect(new IPEndPoint(RemoteAddress, ReceiveCount));
            }
            catch (Exception e)
            {
              // The failure is kept in LastError; CompleteConnect then sees the socket unconnected
              // and reports it through FailConnect.
              LastError = new ArchiveException(e, 700, "Connection failed: " + e.Message);
            }
          }
        }

        CompleteConnect(ActiveSocket);
      }
      catch
      {
      }
    }

    /// <summary>
    /// On success sets state 1, opens both the send and receive gates, raises the connect
    /// notifications and starts receiving; on failure closes, passes LastError to FailConnect and
    /// clears it.
    /// </summary>
    private void CompleteConnect(object o)
    {
      try
      {
        lock (SyncRoot)
        {
          m_connecting = false;
          if (ActiveSocket != null && ActiveSocket.Connected)
          {
            ApplySocketOptions();
            TimeoutMilliseconds = 1;
            m_tx_ready = ReadPending = true;
            FinishConnect();
            // The notifications run overridable code that may close or replace the connection, so
            // the pump starts only for the socket that just connected.
            if (o != ActiveSocket)
            {
              return;
            }
            PumpReceive();
          }
          else
          {
            CloseHandler();
            FailConnect(LastError);
            LastError = null;
          }
          SignalWaiters();
        }
      }
      catch
      {
      }
    }

    // position after offset if at least count bytes are buffered there, else -1
    private int AdvanceIfAvailable(int pos, int offset, int count)
    {
      // For example with m_rx_end 10, pos 7, offset 1 and count 2: next is 8 and two bytes lie
      // between 8 and 10, so 8 is returned; with count 3 it returns -1.
      int next = WrapIndex(pos, offset);
      return WrapIndex(m_rx_end, -next) >= count ? next : -1;
    }

    /// <summary>
    /// Copies top bytes starting at ErrorCode, in two parts when they wrap; e.g. with length 65537,
    /// ErrorCode 65535 and top 5, two bytes come from the end and three from index 0.
    /// </summary>
    internal void CopyFromBuffer(byte[] buflin, int top)
    {
      if (m_rx_end > ErrorCode)
      {
        Array.Copy(ReceiveBuffer, ErrorCode, buflin, 0, top);
      }
      else if (ErrorCode + top <= ReceiveBuffer.Length)
      {
        Array.Copy(ReceiveBuffer, ErrorCode, buflin, 0, top);
      }
      else
      {
        Array.Copy(ReceiveBuffer, ErrorCode, buflin, 0, ReceiveBuffer.Length - ErrorCode);

        int left = top - (ReceiveBuffer.Length - ErrorCode);
        Array.Copy(ReceiveBuffer, 0, buflin, ReceiveBuffer.Length - ErrorCode, left);
      }
    }

    // receive buffer position arithmetic with wraparound
    internal int WrapIndex(int start, int count)
    {
      // Assumes the sum stays within one buffer length of the range; with 65537 bytes,
      // WrapIndex(65535, 5) gives 3 and WrapIndex(2, -5) gives 65534.
      int sum = start + count;

      if (sum < 0)
      {
        sum += ReceiveBuffer.Length;
      }
      else if (sum >= ReceiveBuffer.Length)
      {
        sum -= ReceiveBuffer.Length;
      }
      return sum;
    }

    /// <summary>
    /// Resumes at m_state.Depth, so bytes checked in an earlier call are not rescanned. The first
    /// pass tests Depth itself, later ones step by one, and a pass runs only when a whole
    /// terminator's worth of bytes is buffered from that position.
    /// </summary>
    private byte[] ReadUntilTerminator(byte[] terminator, ref bool found)
    {
      int pos = m_state.Depth;
      int start = 0;
      int len = terminator.Length;
      byte[] line = null;
      int limit = m_chunk_size;

      if (BytesPending > 0)
      {
        limit = Math.Min(BytesPending, limit);
      }

      while ((pos = AdvanceIfAvailable(m_state.Depth, start, len)) != -1)
      {
        m_state.Depth = pos;
        // Once the scan position sits limit bytes past ErrorCode without a match, a full chunk is
        // returned with found left false.
        if (limit > 0 && WrapIndex(m_state.Depth, -ErrorCode) == limit)
        {
          line = new byte[limit];
          CopyFromBuffer(line, limit);
          break;
        }

        int scan = m_state.Depth;
        int matched = 0;
        while (matched < len && ReceiveBuffer[scan] == terminator[matched])
        {
          scan = WrapIndex(scan, 1);
          matched++;
        }

        if (matched == len)
        {
          // The piece excludes the terminator: with bytes a, b, CR, LF from ErrorCode 0 and
          // terminator CR LF, scan ends at 4 and size is 4 minus 2, i.e. 2.
          int size = WrapIndex(scan, -ErrorCode) - len;
          line = new byte[size];
          CopyFromBuffer(line, size);
          // Depth moves past the terminator; the pump then sets ErrorCode to it, so the terminator
          // is consumed as well.
          m_state.Depth = scan;
          found = true;
          break;
        }
        start = 1;
      }

      return line;
    }

    /// <summary>
    /// Ends a line at the first CR (13) or LF (10), returns the bytes before it and records that
    /// byte in m_last_term so the pump can drop a matching partner byte.
    /// </summary>
    private byte[] ReadLine()
    {
      int pos = m_state.Depth;
      int start = 0;
      byte[] line = null;

      while ((pos = AdvanceIfAvailable(m_state.Depth, start, 1)) != -1)
      {
        m_state.Depth = pos;
        int br = ReceiveBuffer[m_state.Depth];
        if (br == 10 || br == 13)
        {
          m_state.Depth = WrapIndex(m_state.Depth, 1);
          // Depth is already past the terminator, hence the minus one that leaves it out of the
          // line.
          int size = WrapIndex(m_state.Depth, -ErrorCode) - 1;
          line = new byte[size];
          CopyFromBuffer(line, size);
          m_last_term = br;
          break;
        }
        start = 1;
      }

      return line;
    }

    /// <summary>
    /// Fallback after line and delimiter rules: returns a full chunk if one is buffered, or
    /// everything buffered when no delimiter is set; with a delimiter and less than a chunk
    /// buffered it returns null to wait for more.
    /// </summary>
    internal byte[] ReadAvailableBytes()
    {
      int top = m_chunk_size;
      byte[] buf;

      if (BytesPending > 0)
      {
        top = Math.Min(BytesPending, top);
      }

      if (top > 0 && WrapIndex(m_rx_end, -ErrorCode) >= top)
      {
        buf = new byte[top];
        CopyFromBuffer(buf, top);
        m_state.Depth = WrapIndex(ErrorCode, top);
      }
      else if (m_terminator.Length == 0)
      {
        int count = WrapIndex(m_rx_end, -ErrorCode);
        buf = new byte[count];
        CopyFromBuffer(buf, count);
        m_state.Depth = m_rx_end;
      }
      else
      {
        buf = null;
      }

      return buf;
    }

    /// <summary>
    /// Reports the contiguous free space computed by GetWriteCapacity.
    /// </summary>
    public int GetAvailableBytes()
    {
      int rc = GetWriteCapacity();
      return rc;
    }

    /// <summary>
    /// Feeds bytes into the ring as if received, copying at most the contiguous free space, so the
    /// return can be smaller than top and the caller keeps the rest. It pumps without restart, so
    /// no receive is posted and no close is handled.
    /// </summary>
    public int EnqueueBytes(byte[] buffer, int start, int top)
    {
      int data_size = Math.Min(top, GetWriteCapacity());
      Array.Copy(buffer, start, ReceiveBuffer, m_rx_end, data_size);

      m_state.Context.RecordData(1, buffer, start, data_size);

      m_rx_end = WrapIndex(m_rx_end, data_size);
      PumpReceiveOnce();

      return data_size;
    }

    public void PumpReceiveOnce()
    {
      PumpReceiveCore(false);
    }

    internal void PumpReceive()
    {
      PumpReceiveCore(true);
    }

    /// <summary>
    /// Delivers every complete piece in the ring to OnDataReceived, moving ErrorCode past each one.
    /// With restart false it only delivers; with restart true it does nothing before a connection,
    /// handles end of stream and posts the next receive.
    /// </summary>
    internal void PumpReceiveCore(bool restart)
    {
      if (restart && TimeoutMilliseconds == 0)
      {
        return;
      }

      // IsBlocking guards against re-entry from OnDataReceived; a call made during a pump, or from
      // a thread other than the session's MasterThread when one is set, only wakes waiters.
      if (IsBlocking
          || (m_state.Context.MasterThread != null && Thread.CurrentThread != m_state.Context.MasterThread))
      {
        SignalWaiters();
        return;
      }

      IsBlocking = true;
      try
      {
        Socket socket = ActiveSocket;
        // Stops if delivery closed or replaced the socket.
        while (socket == ActiveSocket)
        {
          // skip the second byte of a CR LF or LF CR pair
          if (m_last_term != -1)
          {
            // The pair check needs the next byte; with none buffered, the pump stops and keeps
            // m_last_term for a later pass.
            if (m_state.Depth == m_rx_end)
            {
              break;
            }
            // m_last_term is 10 or 13, so the sum is 23 only when the next byte is the other one
            // of the pair; that byte is then consumed.
            if (m_last_term + ReceiveBuffer[m_state.Depth] == 23)
            {
              ErrorCode = m_state.Depth = AdvanceIfAvailable(m_state.Depth, 1, 0);
            }
            m_last_term = -1;
          }

          // With auto-read off nothing is delivered and nothing is discarded, even after a remote
          // close.
          if (!m_state.IsEscaped)
          {
            break;
          }

          if (ErrorCode != m_rx_end)
          {
            byte[] data;

            // Rule order: line mode first, then the delimiter, then chunk or whole-buffer
            // delivery; each success loops to look for another piece.
            if (m_state.IsQuoted)
            {
              data = ReadLine();
              if (data != null)
              {
                ErrorCode = m_state.Depth;
                m_state.Context.SetStoredInt(data.Length);
                OnDataReceived(data, true);
                continue;
              }
            }

            if (m_terminator.Length != 0)
            {
              bool found = false;
              data = ReadUntilTerminator(m_terminator, ref found);
              if (data != null)
              {
                ErrorCode = m_state.Depth;
                m_state.Context.SetStoredInt(data.Length);
                OnDataReceived(data, found);
                continue;
              }
            }

            data = ReadAvailableBytes();
            if (data != null)
            {
              ErrorCode = m_state.Depth;
              m_state.Context.SetStoredInt(data.Length);
              OnDataReceived(data, false);
              continue;
            }
          }

          // After a remote close, whatever no rule can deliver is dropped so the close below can
          // proceed.
          if (restart && TimeoutMilliseconds == 2)
          {
            ErrorCode = m_state.Depth = m_rx_end;
          }
          break;
        }
      }
      finally
      {
        IsBlocking = false;
      }

      // The close is raised only once every byte has been consumed, and LastError is cleared after
      // being reported.
      if (restart && TimeoutMilliseconds == 2 && ErrorCode == m_rx_end)
      {
        CloseHandler();
        OnClosed(LastError);
        LastError = null;
      }

      // While connected, each pump ends by posting the next receive if none is outstanding.
      if (restart && TimeoutMilliseconds == 1)
      {
        ContinueReceive();
      }
    }

    // free space in the receive buffer without wrapping
    internal int GetWriteCapacity()
    {
      int rc;

      // Keeps one slot free so m_rx_end never reaches ErrorCode from behind. With length 65537:
      // ErrorCode 0 and m_rx_end 100 give 65436; ErrorCode 10 and m_rx_end 65530 give 7; ErrorCode
      // 500 and m_rx_end 100 give 399.
      if (m_rx_end >= ErrorCode)
      {
        rc = ReceiveBuffer.Length - m_rx_end;
        if (ErrorCode == 0)
        {
          rc--;
        }
      }
      else
      {
        rc = ErrorCode - m_rx_end - 1;
      }

      return rc;
    }

    public void SetCloseOnEmpty(bool value)
    {
      m_close_on_empty = value;
    }

    public bool GetCloseOnEmpty()
    {
      return m_close_on_empty;
    }

    /// <summary>
    /// Stored in m_state.IsOpen; StopReceive reads it to choose between calling ye on the handler
    /// and detaching it directly.
    /// </summary>
    public void SetReadToCallerBuffer(bool value)
    {
      m_state.IsOpen = value;
    }

    public bool GetReadToCallerBuffer()
    {
      return m_state.IsOpen;
    }

    /// <summary>
    /// Attaches a handler so later receives go into m_handler_buffer and are passed to it instead
    /// of the ring. If a receive is already outstanding it was posted into ReceiveBuffer, which
    /// ReadToCallerBuffer records; otherwise one is posted at once.
    /// </summary>
    internal void BeginReceive(IDataHandler handler)
    {
      ActiveSocket.Blocking = true;
      m_handler_buffer = new byte[20480];
      ReadToCallerBuffer = !ReadPending;
      m_state.IsValid = false;
      SocketHandle = handler;
      SocketHandle.yO(this);

      if (ReadPending)
      {
        // Clears the pump's re-entry flag before posting the first receive.
        IsBlocking = false;
        ContinueReceive();
      }
    }

    /// <summary>
    /// Detaches the handler and waits until SocketHandle is null, which ClearHandlers or the direct
    /// detach below provides, then restores the blocking mode stored by SetBlocking.
    /// </summary>
    internal void StopReceive()
    {
      lock (SyncRoot)
      {
        if (SocketHandle != null)
        {
          if (m_state.IsOpen)
          {
            SocketHandle.ye();
          }
          else
          {
            SocketHandle = null;
            // Marks the detach so ProcessReceived moves the bytes of the receive still in flight
            // from m_handler_buffer into the ring.
            m_state.IsValid = true;
            ReadToCallerBuffer = false;
          }
        }

        while (SocketHandle != null)
        {
          m_state.Context.WaitRemaining();
        }
      }

      ActiveSocket.Blocking = IsWriting;
    }

    /// <summary>
    /// Posts at most one receive at a time: ReadPending must be true and the ring must have
    /// contiguous room, otherwise a later pump tries again.
    /// </summary>
    internal void ContinueReceive()
    {
      if (!ReadPending)
      {
        return;
      }

      int count = GetWriteCapacity();
      if (count <= 0)
      {
        return;
      }

      ReadPending = false;
      byte[] buffer = ReceiveBuffer;
      int offset = m_rx_end;

      if (SocketHandle != null)
      {
        // When the handler's yr returns true, N is called with the ring position and free space,
        // its result is taken as the byte count, and the pump runs at once without a socket
        // receive.
        if (SocketHandle.yr())
        {
          int read = SocketHandle.N(buffer, offset, count);
          m_state.Context.RecordData(1, buffer, offset, read);
          m_rx_end = WrapIndex(m_rx_end, read);
          ReadPending = true;
          PumpReceive();
          return;
        }

        buffer = m_handler_buffer;
        offset = 0;
        count = m_handler_buffer.Length;
      }

      try
      {
        // The socket is passed as state so OnReceiveComplete can ignore completions from a
        // replaced socket.
        ActiveSocket.BeginReceive(buffer, offset, count, SocketFlags.None, ReceiveCallback, ActiveSocket);
      }
      catch (Exception ex)
      {
        // A failed post is reported and the connection closed; errors from the close itself are
        // ignored.
        OnError(new ArchiveException(ex));
        try
        {
          ConnectInternal(false, false);
        }
        catch { }
      }
    }

    /// <summary>
    /// Turns the completion into a byte count, zero on error, and hands it to ProcessReceived under
    /// the lock.
    /// </summary>
    internal void OnReceiveComplete(IAsyncResult ar)
    {
      lock (SyncRoot)
      {
        if (ar.AsyncState != ActiveSocket)
        {
          return;
        }

        int count = 0;

        try
        {
          count = ActiveSocket.EndReceive(ar);
        }
        catch (Exception e)
        {
          Exception ex = e;
          if (m_report_errors && ex is SocketException)
          {
            switch (((SocketException)ex).ErrorCode)
            {
            // With error reporting on and no send in progress (IsAborted false), these resets
            // count as an ordinary close and no LastError is kept.
            case 10052: // WSAENETRESET
            case 10053: // WSAECONNABORTED
            case 10054: // WSAECONNRESET
              if (!IsAborted)
              {
                ex = null;
              }
              break;
            default:
              break;
            }
          }

          if (ex != null)
          {
            LastError = new ArchiveException(ex);
          }
        }

        // A count of zero, from end of stream or a failed EndReceive, is treated as a remote
        // close.
        ProcessReceived(count);
      }
    }

    /// <summary>
    /// Routes the bytes to the handler while one is attached, into the ring otherwise, then
    /// advances m_rx_end, reopens the receive gate and pumps. Zero bytes sets state 2 so the pump
    /// can close once the ring drains.
    /// </summary>
    private void ProcessReceived(int count)
    {
      try
      {
        if (count > 0)
        {
          if (SocketHandle != null)
          {
            // The first receive after a handler is attached went straight into ReceiveBuffer at
            // m_rx_end. Later ones use m_handler_buffer.
            if (ReadToCallerBuffer)
            {
              SocketHandle.M(ReceiveBuffer, m_rx_end, count);
              ReadToCallerBuffer = false;
            }
            else
            {
              SocketHandle.M(m_handler_buffer, 0, count);
            }

            // Bytes passed to the handler do not enter the ring, so the write index stays where it
            // is.
            count = 0;
          }

          // A handler detached while this receive was in flight: the bytes are copied from
          // m_handler_buffer into the ring at m_rx_end, or dropped if that buffer is gone.
          if (m_state.IsValid)
          {
            if (m_handler_buffer != null)
            {
              Array.Copy(m_handler_buffer, 0, ReceiveBuffer, m_rx_end, count);
            }
            else
            {
              count = 0;
            }
            m_state.IsValid = false;
            SocketHandle = null;
            m_handler_buffer = null;
          }

          if (SocketHandle == null)
          {
            // Received data is recorded here only when no handler took it.
            m_state.Context.RecordData(1, ReceiveBuffer, m_rx_end, count);
          }

          m_rx_end = WrapIndex(m_rx_end, count);
          ReadPending = true;
        }
        else
        {
          TimeoutMilliseconds = 2;
        }

        PumpReceive();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Calls ye on the handler only while the state is neither 0 nor 2, then detaches it and closes
    /// the socket.
    /// </summary>
    private void CloseHandler()
    {
      lock (SyncRoot)
      {
        if (SocketHandle != null)
        {
          if (TimeoutMilliseconds != 0 && TimeoutMilliseconds != 2)
          {
            SocketHandle.ye();
          }
          SocketHandle = null;
          m_handler_buffer = null;
          ReadToCallerBuffer = false;
          m_state.IsValid = false;
        }

        CloseSocket();
      }
    }

    // close connection
    private void CloseSocket()
    {
      // Stops delivery and receive posting before the socket goes away.
      m_state.IsEscaped = ReadPending = false;

      if (ActiveSocket != null)
      {
        // OnConnectAttempt uses the socket outside the lock, so the shutdown waits for it to
        // finish.
        while (m_connecting)
        {
          m_state.Context.WaitRemaining();
        }

        try
        {
          ActiveSocket.Shutdown(SocketShutdown.Receive);
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
          OnError(new ArchiveException(ex));
        }

        // IsAborted is true while SendInternal is sending; the send side is shut only after that
        // ends.
        while (IsAborted)
        {
          m_state.Context.WaitRemaining();
        }

        try
        {
          ActiveSocket.Shutdown(SocketShutdown.Send);
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
          OnError(new ArchiveException(ex));
        }

        try
        {
          ActiveSocket.Close();
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
          OnError(new ArchiveException(ex));
        }

        ActiveSocket = null;
      }

      // Resets the ring to empty and the state to 0 so a later connect starts clean.
      m_rx_end = m_state.Depth = ErrorCode = 0;
      TimeoutMilliseconds = 0;
    }

    /// <summary>
    /// Returns FlushCount, set by SendInternal or SendBytesWithCount.
    /// </summary>
    internal int GetReadAvailable()
    {
      return FlushCount;
    }

    // send byte(s) with OOB flag
    internal void SendUrgentData(byte[] bytes)
    {
      // Does nothing unless connected and given at least one byte; this path bypasses m_tx_ready
      // and the writability wait.
      if (bytes != null && bytes.Length > 0 && IsConnected2())
      {
        try
        {
          ActiveSocket.Send(bytes, 0, bytes.Length, SocketFlags.OutOfBand);
        }
        catch (Exception ex)
        {
          string msg = "Error sending TCP urgent data: " + ex.Message;
          throw new ArchiveException(0, msg);
        }
      }
    }

    internal void SendBytes(byte[] data)
    {
      SendRange(data, 0, data.Length);
    }

    /// <summary>
    /// Checks for a socket, then sends in the mode stored by SetBlocking with flags 1, which
    /// suppresses OnDataSent.
    /// </summary>
    internal void SendRange(byte[] data, int offset, int count)
    {
      lock (SyncRoot)
      {
        if (ActiveSocket == null)
        {
          throw new ArchiveException(ErrorNotConnected, "Action impossible while not connected.");
        }
      }

      SendCore(data, offset, count, 1, IsWriting);
    }

    /// <summary>
    /// Always waits for the whole range, passing the caller's flags.
    /// </summary>
    internal void SendBytesAsync(byte[] data, int offset, int count, int flags)
    {
      SendCore(data, offset, count, flags, true);
    }

    /// <summary>
    /// m_tx_ready admits one send at a time: it is taken here and given back when SendInternal
    /// finishes, and a second send meanwhile fails with 135.
    /// </summary>
    internal void SendCore(byte[] data, int offset, int count, int flags, bool block)
    {
      lock (SyncRoot)
      {
        if (m_tx_ready == false)
        {
          throw new ArchiveException(ErrorOperationWouldBlock, "Operation would block.");
        }
        m_tx_ready = false;
      }

      // Direction 0 records outgoing data; received data is recorded with 1.
      m_state.Context.RecordData(0, data, offset, count);

      if (SocketHandle != null)
      {
        // With a handler attached, the bytes go to its T method instead of the socket.
        SocketHandle.T(data, offset, count, flags);
      }
      else
      {
        SendInternal(data, offset, count, flags, block);
      }
    }

    // wait until the socket becomes writable again
    private void WaitWritable(object o)
    {
      // Runs on the pool after a would-block and exits quietly if the socket was closed or
      // replaced.
      WriteRequest request = (WriteRequest)o;
      object s = request.Target;

      lock (SyncRoot)
      {
        while (!m_tx_ready)
        {
          if (ActiveSocket == null || s != ActiveSocket)
          {
            return;
          }

          try
          {
            // Poll waits up to 1000 microseconds; Monitor.Wait then releases SyncRoot for up to 10
            // ms so the sender and other callers can run.
            m_tx_ready = ActiveSocket.Poll(1000, SelectMode.SelectWrite);
            Monitor.Wait(SyncRoot, 10);

            if (!request.Blocking)
            {
              m_state.Context.WaitFor(1);
            }
          }
          catch
          {
          }
        }

        if (s != ActiveSocket)
        {
          return;
        }

        m_tx_ready = true;

        // A non-blocking caller was told the send would block, so OnReadyToSend tells it to try
        // again; a blocking caller is woken by the pulse.
        if (!request.Blocking)
        {
          OnReadyToSend();
        }

        SignalWaiters();
      }
    }

    /// <summary>
    /// Pushes each stored option onto the newly connected socket; when setting one fails, the
    /// socket's current value is read back into the stored field so the getters report what is in
    /// effect.
    /// </summary>
    internal void ApplySocketOptions()
    {
      ActiveSocket.Blocking = IsWriting;

      object obj;

      try
      {
        ActiveSocket.SetSocketOption(SocketOptionLevel.Tcp,
            SocketOptionName.Debug, m_state.IsDone ? 1 : 0);
      }
      catch
      {
        try
        {
          m_state.IsDone = (int)ActiveSocket.GetSocketOption(SocketOptionLevel.Tcp,
              SocketOptionName.Debug) == 1;
        }
        catch { }
      }

      try
      {
        ActiveSocket.SetSocketOption(
            SocketOptionLevel.Socket,
            SocketOptionName.KeepAlive,
            IsReading ? 1 : 0);
      }
      catch
      {
        try
        {
          IsReading = (int)ActiveSocket.GetSocketOption(
              SocketOptionLevel.Socket,
              SocketOptionName.KeepAlive) == 1;
        }
        catch { }
      }

      try
      {
        // Same size rule as SetReceiveBufferSize.
        if (m_state.Start > 2048
                && (m_state.Start != 65536 || ProtocolConstants2.GetOsMajorVersion() < 6))
        {
          ActiveSocket.SetSocketOption(SocketOptionLevel.Socket,
                                       SocketOptionName.ReceiveBuffer,
                                       m_state.Start);
        }
      }
      catch
      {
        try
        {
          m_state.Start = (int)ActiveSocket.GetSocketOption(
            SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
        }
        catch { }
      }

      try
      {
        if (m_state.End > 2048
                && (m_state.End != 65536 || ProtocolConstants2.GetOsMajorVersion() < 6))
        {
          ActiveSocket.SetSocketOption(SocketOptionLevel.Socket,
                                       SocketOptionName.SendBuffer,
                                       m_state.End);
        }
      }
      catch
      {
        try
        {
          m_state.End = (int)ActiveSocket.GetSocketOption(
            SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
        }
        catch { }
      }

      obj = null;
      try
      {
        obj = new LingerOption(IsClosed, 0);
        ActiveSocket.SetSocketOption(
            SocketOptionLevel.Socket,
            SocketOptionName.Linger, (LingerOption)obj);
      }
      catch
      {
        try
        {
          obj = (LingerOption)ActiveSocket.GetSocketOption(SocketOptionLevel.Socket,
              SocketOptionName.Linger);
          IsClosed = ((LingerOption)obj).Enabled;
        }
        catch { }
      }
    }

    /// <summary>
    /// Wakes a waiting connect, clears the stored count and raises OnConnectionFailed with null to
    /// mark success, then OnReadyToSend if the socket survived that callback.
    /// </summary>
    internal void FinishConnect()
    {
      if (LocalPort == 0)
      {
        SignalWaiters();
      }

      m_state.Context.SetStoredInt(0);
      OnConnectionFailed(null);

      if (ActiveSocket != null)
      {
        OnReadyToSend();
      }
    }

    /// <summary>
    /// For a waited connect, keeps the first error as the session's PrimaryError before notifying
    /// and waking waiters.
    /// </summary>
    internal void FailConnect(ArchiveException error)
    {
      if (LocalPort == 0 && m_state.Context.PrimaryError == null)
      {
        m_state.Context.PrimaryError = error;
      }

      OnConnectionFailed(error);
      SignalWaiters();
    }

    private void SignalWaiters()
    {
      // Taking the lock here lets callers pulse whether or not they already hold SyncRoot, since
      // PulseAll requires it.
      lock (SyncRoot)
      {
        Monitor.PulseAll(SyncRoot);
      }
    }

    /// <summary>
    /// Notification hooks with empty bodies, for overriding; OnConnectionFailed is also raised with
    /// null after a successful connect.
    /// </summary>
    public virtual void OnConnectionFailed(ArchiveException error)
    {
    }

    public virtual void OnClosed(ArchiveException error)
    {
    }

    public virtual void OnDataReceived(byte[] data, bool complete)
    {
    }

    public virtual void OnError(ArchiveException error)
    {
    }

    public virtual void OnReadyToSend()
    {
    }

    public virtual void OnDataSent(int count, byte[] data)
    {
    }

    /// <summary>
    /// Sends until count reaches zero when block is true, or makes one Send when false, adding each
    /// sent amount to FlushCount. IsAborted stays true for the whole call so CloseSocket waits and
    /// receive resets are reported as errors.
    /// </summary>
    public void SendInternal(byte[] bytes, int start, int count, int flags, bool block)
    {
      FlushCount = 0;
      try
      {
        IsAborted = true;
        Socket socket = ActiveSocket;

        while (count > 0)
        {
          lock (SyncRoot)
          {
            // In blocking mode, waits until Poll reports the socket writable, unless an error or
            // socket change intervenes.
            while (LastError == null && block && ActiveSocket != null && socket == ActiveSocket)
            {
              if (ActiveSocket.Poll(1000, SelectMode.SelectWrite))
              {
                break;
              }
              m_state.Context.WaitRemaining();
            }

            if (LastError != null)
            {
              // A receive error recorded in LastError aborts the send.
              throw LastError;
            }

            if (!(socket == ActiveSocket && ActiveSocket != null))
            {
              throw new ArchiveException(ErrorNotConnected, "Action impossible while not connected.");
            }
          }

          try
          {
            int ss = ActiveSocket.Send(bytes, start, count, SocketFlags.None);
            m_state.Context.SetStoredInt(ss);

            if (flags != 1)
            {
              // Flags other than 1 report the sent bytes: the whole array when ss is at least its
              // length, otherwise the range from CertificateCodec.CopyBytesRange.
              byte[] sent = ss >= bytes.Length ? bytes : CertificateCodec.CopyBytesRange(bytes, start, ss);
              OnDataSent(ss, sent);
            }

            FlushCount += ss;
            start += ss;
            count -= ss;

            // Non-blocking mode returns after one Send even if only part was taken; FlushCount
            // tells how much went out.
            if (!block)
            {
              break;
            }
          }
          catch (Exception ex)
          {
            // Any error other than WSAEWOULDBLOCK closes the socket, raises OnClosed with it and
            // is rethrown.
            if (!(ex is SocketException && ((SocketException)ex).ErrorCode == 10035)) // WSAEWOULDBLOCK
            {
              ArchiveException rex = new ArchiveException(ex);
              lock (SyncRoot)
              {
                IsAborted = false;
                if (ActiveSocket != null && ActiveSocket.Connected)
                {
                  CloseSocket();
                  OnClosed(rex);
                }
              }
              throw rex;
            }

            lock (SyncRoot)
            {
              // WaitWritable is queued to watch for writability; a non-blocking caller gets 135 at
              // once and m_tx_ready stays false until WaitWritable restores it.
              WriteRequest request = new WriteRequest(ActiveSocket, block);
              ThreadPool.QueueUserWorkItem(m_send_wait_callback, request);

              if (!block)
              {
                throw new ArchiveException(ErrorOperationWouldBlock, "Operation would block.");
              }

              while (!m_tx_ready)
              {
                try
                {
                  m_state.Context.WaitRemaining();
                }
                catch
                {
                  // If the wait is interrupted, the request turns non-blocking so WaitWritable
                  // raises OnReadyToSend instead of only pulsing.
                  request.Blocking = false;
                  throw;
                }
              }
              // Takes the gate back while the loop continues; it is released after the last byte.
              m_tx_ready = false;
            }
          }
        }

        m_tx_ready = true;
      }
      finally
      {
        IsAborted = false;
      }
    }

    /// <summary>
    /// Same as EnqueueBytes but pumps with restart, so it also handles end of stream and posts the
    /// next receive.
    /// </summary>
    public int EnqueueBytesAndPump(byte[] buffer, int start, int top)
    {
      int data_size = Math.Min(top, GetWriteCapacity());
      Array.Copy(buffer, start, ReceiveBuffer, m_rx_end, data_size);

      m_state.Context.RecordData(1, buffer, start, data_size);

      m_rx_end = WrapIndex(m_rx_end, data_size);
      PumpReceive();

      return data_size;
    }

    /// <summary>
    /// Sends the whole range blocking, then replaces FlushCount with the caller's count.
    /// </summary>
    public void SendBytesWithCount(byte[] bytes, int start, int count, int flags, int sent)
    {
      SendInternal(bytes, start, count, flags, true);
      FlushCount = sent;
    }

    public void GetSentBytes(byte[] bytes)
    {
      OnDataSent(FlushCount, bytes);
    }

    public void OnDisconnect(ArchiveException error)
    {
    }

    public void OnShutdown()
    {
    }

    /// <summary>
    /// Detaches the handler, marks the detach for ProcessReceived and wakes StopReceive; with
    /// closing and close-on-empty set, state 2 makes the next restarting pump close once the ring
    /// is empty.
    /// </summary>
    public void ClearHandlers(bool closing)
    {
      lock (SyncRoot)
      {
        m_state.IsValid = true;
        ReadToCallerBuffer = false;
        SocketHandle = null;
        SignalWaiters();
      }

      if (closing && m_close_on_empty)
      {
        TimeoutMilliseconds = 2;
      }
    }

    public void WaitForEvent()
    {
      m_state.Context.WaitRemaining();
    }

    /// <summary>
    /// Shared by a sender and WaitWritable: Target is the socket the wait belongs to, Blocking
    /// whether the sender is still waiting.
    /// </summary>
    private sealed class WriteRequest
    {
      public object Target = null;
      public bool Blocking = false;

      public WriteRequest(object target, bool blocking)
      {
        Target = target;
        Blocking = blocking;
      }
    }

    /// <summary>
    /// Holder of a node, formatter, item list, name and value; LayoutKind.Auto lets the runtime
    /// order the fields.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
    internal struct SocketContext
    {
      internal ConfigNode Node;
      internal Formatter Formatter;
      internal ObjectList Items;
      internal string Name;
      internal string Value;
    }
  }
}
