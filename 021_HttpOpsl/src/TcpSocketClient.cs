/*
 * Runs one outgoing TCP connection over a System.Net socket: it stores address, port and
 * socket-option settings while idle, resolves host names and connects on thread-pool workers, and
 * feeds received bytes into the base class's buffers. Setters resolve names by queuing
 * ResolveRemoteHost or ResolveLocalHost with a fresh token object and then waiting until the
 * worker fills in the address. OnDisconnecting prepares the socket and hands it to ConnectWorker,
 * which binds, connects and calls CompleteConnect; that method applies the stored options through
 * ApplySocketOptions and starts processing. Sends go through SendImpl, receives through
 * OnStartReceive and ReceiveCallback, and teardown through OnHandlerCleared. All shared state is
 * guarded by the base class's syncRoot lock.
 */
using System;
using System.Text;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MelmeTro;
using System.Collections.Generic;

namespace HttpOpsl
{
  internal class TcpSocketClient : SocketConnectionBase, ITransport
  {
    /// <summary>
    /// Resolved remote address. It stays null until SetRemoteHost parses or resolves a name, and
    /// OnDisconnecting refuses to connect while it is null.
    /// </summary>
    private System.Net.IPAddress remoteAddress;
    /// <summary>
    /// Identity token for the local-name resolution in flight. ResolveLocalHost acts only when it
    /// is handed this same object.
    /// </summary>
    private object localResolveToken;
    /// <summary>
    /// Address to bind before connecting. Null here means OnDisconnecting picks the wildcard
    /// address of the remote address's family.
    /// </summary>
    private System.Net.IPAddress localAddress;
    private string remoteHost;
    private bool preferIPv6;
    /// <summary>
    /// 0, 1 or 2, as accepted by SetIPVersion. With 2, preferIPv6 is recomputed from the family of
    /// each resolved remote address.
    /// </summary>
    private int ipVersion;
    private int receiveBufferSize;
    private bool lingerEnabled;
    /// <summary>
    /// Delegate bound once to WaitForWritable. SendImpl queues it after a send fails with the
    /// would-block code.
    /// </summary>
    private WaitCallback writableCallback;
    /// <summary>
    /// Shared work record whose fields are reused as settings: Pending is the remote port, Tail the
    /// local port, Name the local host, Generation the send buffer size, Retries the linger time,
    /// IsDone the debug flag and State the remote-resolve token. Its three WaitCallbacks point at
    /// the resolvers and the connect worker.
    /// </summary>
    private EncryptedKeyReader.AsyncWorkState work;

    /// <summary>
    /// Starts every setting at its idle default and binds the worker delegates once, so the same
    /// delegate instances are queued on every use. Buffer sizes depend on the OS major version:
    /// below 6 both are 65536; otherwise the receive buffer is 1048576 and the send buffer 262144.
    /// Linger starts enabled with a time of 0, which ApplySocketOptions turns into linger off.
    /// </summary>
    internal TcpSocketClient(TimedSession host, Socket socket, object context)
      : base(host, socket, context)
    {
      this.work.State = null;
      this.remoteAddress = (IPAddress) null;
      this.localResolveToken = (object) null;
      this.localAddress = (IPAddress) null;
      this.remoteHost = "";
      this.work.Pending = 0;
      this.preferIPv6 = false;
      this.ipVersion = 0;
      this.work.Name = "";
      this.work.Tail = 0;
      this.receiveBufferSize = CodecBase.GetOsMajorVersion() < 6 ? 65536 : 1048576;
      this.work.Generation = CodecBase.GetOsMajorVersion() < 6 ? 65536 : 262144;
      this.lingerEnabled = true;
      this.work.Retries = 0;
      this.work.IsDone = false;
      this.isDetached = false;
      this.retryCount = 0;
      this.connectTimeout = 0;
      this.work.IsCanceled = false;
      this.isAsync = false;
      this.completionCallback = (AsyncCallback) null;
      this.work.OnCompleted = (WaitCallback) null;
      this.work.OnError = (WaitCallback) null;
      this.writableCallback = (WaitCallback) null;
      this.work.OnStop = (WaitCallback) null;
      this.completionCallback = new AsyncCallback(this.ReceiveCallback);
      this.work.OnError = new WaitCallback(this.ResolveLocalHost);
      this.work.OnCompleted = new WaitCallback(this.ResolveRemoteHost);
      this.writableCallback = new WaitCallback(this.WaitForWritable);
      this.work.OnStop = new WaitCallback(this.ConnectWorker);
    }

    /// <summary>
    /// Reads from the live socket's remote endpoint while one exists, so the numeric address
    /// actually connected is reported. When no socket exists it falls back to the host text last
    /// given to SetRemoteHost.
    /// </summary>
    public string GetRemoteHost()
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null && this.connectedSocket.RemoteEndPoint != null)
        {
          try
          {
            return ((IPEndPoint) this.connectedSocket.RemoteEndPoint).Address.ToString();
          }
          catch (Exception ex)
          {
            throw new HttpOpsException(ex);
          }
        }
        return this.remoteHost;
      }
    }

    /// <summary>
    /// Must be called while no socket exists. An IP literal is parsed straight into remoteAddress.
    /// Any other name is resolved on a pool thread by ResolveRemoteHost, and this call blocks in
    /// Host.WaitRemaining until remoteAddress is non-null. Null or empty input clears both the host
    /// and the address.
    /// </summary>
    public void SetRemoteHost(string value)
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null)
          throw new HttpOpsException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
        this.remoteHost = value != null ? value : "";
        this.remoteAddress = (IPAddress) null;
        if (this.remoteHost.Length == 0)
          return;
        if (!IPAddress.TryParse(this.remoteHost, out this.remoteAddress))
        {
          this.remoteAddress = (IPAddress) null;
          // A new token object per call lets ResolveRemoteHost recognise a stale queued item.
          // Clearing the token in the finally block makes any late callback return without
          // touching state.
          this.work.State = new object();
          try
          {
            this.Host.Finish();
            ThreadPool.QueueUserWorkItem(this.work.OnCompleted, this.work.State);
            while (this.remoteAddress == null)
              this.Host.WaitRemaining();
            return;
          }
          finally
          {
            this.work.State = (object) null;
          }
        }
        // In mode 2 the preference follows the remote family. A local address of the other family
        // is dropped so OnDisconnecting falls back to a matching wildcard address, and the bind
        // cannot mix IPv4 and IPv6.
        if (this.ipVersion == 2)
        {
          this.preferIPv6 = this.remoteAddress.AddressFamily == AddressFamily.InterNetworkV6;
          if (this.localAddress != null && this.localAddress.AddressFamily != this.remoteAddress.AddressFamily)
            this.localAddress = (IPAddress) null;
        }
      }
    }

    /// <summary>
    /// Reports the live remote port when connected, otherwise the port stored by SetRemotePort.
    /// </summary>
    public int GetRemotePort()
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null && this.connectedSocket.RemoteEndPoint != null)
        {
          try
          {
            return ((IPEndPoint) this.connectedSocket.RemoteEndPoint).Port;
          }
          catch (Exception ex)
          {
            throw new HttpOpsException(ex);
          }
        }
        else
          return this.work.Pending;
      }
    }

    /// <summary>
    /// Resolution order is the live socket's local address, then the name stored by SetLocalHost,
    /// then the machine's own host name.
    /// </summary>
    public string GetLocalHost()
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null && this.connectedSocket.LocalEndPoint != null)
        {
          try
          {
            return ((IPEndPoint) this.connectedSocket.LocalEndPoint).Address.ToString();
          }
          catch (Exception ex)
          {
            throw new HttpOpsException(ex);
          }
        }
        else if (this.work.Name.Length > 0)
          return this.work.Name;
        else
          return Dns.GetHostName();
      }
    }

    /// <summary>
    /// Mirrors SetRemoteHost for the bind address. The wait loop also ends when ResolveLocalHost
    /// records an error in Host.lastError; in that case localAddress stays null and the connect
    /// binds to the wildcard address.
    /// </summary>
    public void SetLocalHost(string value)
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null)
          throw new HttpOpsException(1119, "Cannot change the LocalHost at this time. A connection is in progress.");
        if (value == null)
          value = "";
        this.work.Name = value;
        this.localAddress = (IPAddress) null;
        if (this.work.Name.Length == 0)
          return;
        if (!IPAddress.TryParse(this.work.Name, out this.localAddress))
        {
          this.localAddress = (IPAddress) null;
          this.localResolveToken = new object();
          try
          {
            this.Host.Finish();
            ThreadPool.QueueUserWorkItem(this.work.OnError, this.localResolveToken);
            while (this.localAddress == null && ((ConfigurableBase) this.Host).lastError == null)
              this.Host.WaitRemaining();
          }
          finally
          {
            this.localResolveToken = (object) null;
          }
        }
      }
    }

    /// <summary>
    /// Reports the live local port when connected, otherwise the port stored by SetLocalPort. A
    /// stored 0 lets ConnectWorker choose the port.
    /// </summary>
    public int GetLocalPort()
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null && this.connectedSocket.LocalEndPoint != null)
        {
          try
          {
            return ((IPEndPoint) this.connectedSocket.LocalEndPoint).Port;
          }
          catch (Exception ex)
          {
            throw new HttpOpsException(ex);
          }
        }
        else
          return this.work.Tail;
      }
    }

    public void SetRemotePort(int value)
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null)
          throw new HttpOpsException(100, "Cannot change the RemotePort at this time. A connection is in progress.");
        else
          this.work.Pending = value;
      }
    }

    public void SetLocalPort(int value)
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null)
          throw new HttpOpsException(106, "Cannot change the LocalPort at this time. A connection is in progress.");
        this.work.Tail = value;
      }
    }

    /// <summary>
    /// Maps the boolean onto ipVersion as 1 or 0, so calling it always leaves mode 2 behind.
    /// </summary>
    public void SetPreferIPv6(bool value)
    {
      this.preferIPv6 = value;
      this.ipVersion = value ? 1 : 0;
    }

    public bool GetPreferIPv6()
    {
      return this.preferIPv6;
    }

    /// <summary>
    /// Mode 2 starts by preferring IPv6, and each remote resolution then corrects the preference to
    /// the family it found.
    /// </summary>
    public void SetIPVersion(int value)
    {
      if (value != 0 && value != 1 && value != 2)
        throw new Exception("Invalid IPVersion value.");
      this.ipVersion = value;
      this.preferIPv6 = value == 1 || value == 2;
    }

    public int GetIPVersion()
    {
      return this.ipVersion;
    }

    /// <summary>
    /// Returns the length of the current receive buffer, read under the lock.
    /// </summary>
    public int GetLastError()
    {
      lock (this.syncRoot)
        return this.receiveBuffer.Length;
    }

    /// <summary>
    /// Refused only while the socket is connected. A created but unconnected socket gets the new OS
    /// buffer size at once. Both managed buffers are replaced with fresh arrays, so any bytes they
    /// held are dropped.
    /// </summary>
    public void ResizeReceiveBuffers(int value)
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null && this.connectedSocket.Connected)
          throw new HttpOpsException(0, "Cannot change the RecvBufferSize at this time. A connection is in progress.");
        if (this.connectedSocket != null)
          this.connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
        this.receiveBufferSize = value;
        this.receiveBuffer = new byte[value];
        this.overflowBuffer = new byte[value];
      }
    }

    /// <summary>
    /// The size is always stored. It is pushed to a connected socket only when it exceeds 2048, and
    /// failures there are ignored. ApplySocketOptions applies the same threshold at connect time.
    /// </summary>
    public void SetReceiveBufferSize(int value)
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null && this.connectedSocket.Connected)
        {
          try
          {
            if (value > 2048)
              this.connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
          }
          catch
          {
          }
        }
        this.receiveBufferSize = value;
      }
    }

    public int GetReceiveBufferSize()
    {
      lock (this.syncRoot)
        return this.receiveBufferSize;
    }

    /// <summary>
    /// Same rules as SetReceiveBufferSize, for the send side; the value is kept in work.Generation.
    /// </summary>
    public void SetSendBufferSize(int value)
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null && this.connectedSocket.Connected)
        {
          try
          {
            if (value > 2048)
              this.connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
          }
          catch
          {
          }
        }
        this.work.Generation = value;
      }
    }

    public int GetSendBufferSize()
    {
      lock (this.syncRoot)
        return this.work.Generation;
    }

    /// <summary>
    /// Acts only when GetCodePageFlag() is true; otherwise the call does nothing. Unlike the buffer
    /// setters, nothing is stored for later, and failures surface as error 202.
    /// </summary>
    public void SetOutOfBandInline(bool value)
    {
      lock (this.syncRoot)
      {
        if (this.GetCodePageFlag())
        {
          try
          {
            this.connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline, value ? 1 : 0);
          }
          catch (Exception ex)
          {
            string message = "Could not set OutOfBand: " + ex.Message;
            throw new HttpOpsException(202, message);
          }
        }
      }
    }

    /// <summary>
    /// Returns false whenever GetCodePageFlag() is false.
    /// </summary>
    public bool GetOutOfBandInline()
    {
      lock (this.syncRoot)
      {
        if (this.GetCodePageFlag())
          return (int) this.connectedSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline) != 0;
        else
          return false;
      }
    }

    /// <summary>
    /// Mapping from the settings: enabled with a linger time of 0 means linger off; enabled with
    /// time n means linger for n; disabled means linger on with a zero timeout, which under socket
    /// semantics resets the connection on close. The flag is always stored, and ApplySocketOptions
    /// repeats the same mapping on connect.
    /// </summary>
    public void SetLinger(bool value)
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null && this.connectedSocket.Connected)
        {
          try
          {
            object obj;
            if (value)
            {
              if (this.work.Retries == 0)
                obj = (object) new LingerOption(false, 0);
              else
                obj = (object) new LingerOption(true, this.work.Retries);
            }
            else
              obj = (object) new LingerOption(true, 0);
            this.connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, (LingerOption) obj);
          }
          catch
          {
          }
        }
        this.lingerEnabled = value;
      }
    }

    public bool GetLingerEnabled()
    {
      lock (this.syncRoot)
        return this.lingerEnabled;
    }

    /// <summary>
    /// Stores the time and then re-applies the current linger flag, so a change reaches a connected
    /// socket straight away.
    /// </summary>
    public void SetLingerTime(int value)
    {
      this.work.Retries = value;
      this.SetLinger(this.lingerEnabled);
    }

    public int GetLingerTime()
    {
      lock (this.syncRoot)
        return this.work.Retries;
    }

    /// <summary>
    /// isDetached holds the keep-alive flag, retryCount the idle time and connectTimeout the probe
    /// interval. If keep-alive is on and either value is set, the 12-byte tcp_keepalive block (on
    /// flag, time, interval, each a uint) is sent through IOControl, and a zero field falls back to
    /// 7200000 or 1000. Example: time 30000 and interval 0 give the fields 1, 30000, 1000.
    /// Otherwise only the plain KeepAlive option is set.
    /// </summary>
    public void SetKeepAlive2(bool value)
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null && this.connectedSocket.Connected)
        {
          try
          {
            if (value && (this.retryCount > 0 || this.connectTimeout > 0))
            {
              byte[] numArray = new byte[12];
              BitConverter.GetBytes((uint) (value ? 1 : 0)).CopyTo(numArray, 0);
              BitConverter.GetBytes(this.retryCount > 0 ? (uint) this.retryCount : 7200000U).CopyTo(numArray, 4);
              BitConverter.GetBytes(this.connectTimeout > 0 ? (uint) this.connectTimeout : 1000U).CopyTo(numArray, 8);
              this.connectedSocket.IOControl(IOControlCode.KeepAliveValues, numArray, (byte[]) null);
            }
            else
              this.connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value ? 1 : 0);
          }
          catch
          {
          }
        }
        this.isDetached = value;
      }
    }

    public bool GetKeepAlive2()
    {
      lock (this.syncRoot)
        return this.isDetached;
    }

    /// <summary>
    /// Setting a nonzero time also switches keep-alive on. A time of 0 leaves it on only if an
    /// interval is set or it was already enabled.
    /// </summary>
    public void SetKeepAliveTime(int value)
    {
      lock (this.syncRoot)
      {
        this.retryCount = value;
        this.SetKeepAlive2(value > 0 || this.connectTimeout > 0 || this.isDetached);
      }
    }

    public int GetKeepAliveTime()
    {
      lock (this.syncRoot)
        return this.retryCount;
    }

    public void SetKeepAliveInterval(int value)
    {
      lock (this.syncRoot)
      {
        this.connectTimeout = value;
        this.SetKeepAlive2(this.retryCount > 0 || value > 0 || this.isDetached);
      }
    }

    public int GetKeepAliveInterval()
    {
      lock (this.syncRoot)
        return this.connectTimeout;
    }

    /// <summary>
    /// Stored in work.IsDone and applied to a connected socket at the TCP level. Errors are ignored
    /// here, and ApplySocketOptions reads back the real value if its own set fails.
    /// </summary>
    public void SetDebug(bool value)
    {
      lock (this.syncRoot)
      {
        if (this.connectedSocket != null && this.connectedSocket.Connected)
        {
          try
          {
            this.connectedSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, value);
          }
          catch
          {
          }
        }
        this.work.IsDone = value;
      }
    }

    public bool GetDebug()
    {
      lock (this.syncRoot)
        return this.work.IsDone;
    }

    /// <summary>
    /// The flag is kept in blockingMode, which ApplySocketOptions reapplies on connect. GetNoDelay
    /// reads it back from the socket while one exists.
    /// </summary>
    public void SetNoDelay(bool value)
    {
      lock (this.syncRoot)
      {
        if (this.GetCodePageFlag())
          TripleDesCipher.SetSocketBlocking<Socket>(this.connectedSocket, value, 23, 63);
        this.blockingMode = value;
      }
    }

    public bool GetNoDelay()
    {
      lock (this.syncRoot)
        return this.connectedSocket == null ? this.blockingMode : TextBuilder.IsSocketBlocking<Socket>(this.connectedSocket, 25, 35);
    }

    public bool IsActive()
    {
      return this.HasBufferedData();
    }

    /// <summary>
    /// Posts at most one receive at a time: hasPendingWrite acts as the permission and is cleared
    /// before posting, then set again by the receive path. Data lands at writePosition in
    /// receiveBuffer, limited to GetFreeSpace().
    /// </summary>
    public override void OnStartReceive()
    {
      if (!this.hasPendingWrite)
        return;
      int size = this.GetFreeSpace();
      if (size <= 0)
        return;
      this.hasPendingWrite = false;
      byte[] array = this.receiveBuffer;
      int offset = this.writePosition;
      if (this.activeHandler != null)
      {
        // When activeHandler.Ib() is true, no socket read is posted. The count returned by K() is
        // passed to Host.SendBytes, writePosition wraps forward by that count, and processing is
        // requested. Otherwise the socket read targets the whole overflowBuffer instead of the
        // ring.
        if (this.activeHandler.Ib())
        {
          int bytesRead = this.activeHandler.K(array, offset, size);
          this.Host.SendBytes(1, array, offset, bytesRead);
          this.writePosition = this.WrapIndex(this.writePosition, bytesRead);
          this.hasPendingWrite = true;
          this.RequestProcessing();
          return;
        }
        array = this.overflowBuffer;
        offset = 0;
        size = this.overflowBuffer.Length;
      }
      try
      {
        this.connectedSocket.BeginReceive(array, offset, size, SocketFlags.None, this.completionCallback, this.connectedSocket);
      }
      catch (Exception ex)
      {
        this.OnFailure(new HttpOpsException(ex));
        try
        {
          // A persistent connection that still holds buffered data is only marked pendingClose, so
          // that data can be consumed before disconnecting.
          if (this.isPersistent && this.IsActive())
            this.pendingClose = true;
          else
            this.Disconnect(false, false);
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Null or empty data, or a false GetCodePageFlag(), makes this a no-op. Otherwise the bytes go
    /// out with the OutOfBand flag and any failure surfaces as error 0.
    /// </summary>
    public void SendUrgentData(byte[] data)
    {
      if (data != null && data.Length > 0 && this.GetCodePageFlag())
      {
        try
        {
          this.connectedSocket.Send(data, 0, data.Length, SocketFlags.OutOfBand);
        }
        catch (Exception ex)
        {
          string message = "Error sending TCP urgent data: " + ex.Message;
          throw new HttpOpsException(0, message);
        }
      }
    }

    /// <summary>
    /// isShutdown and workerThread mark a send in progress for OnHandlerCleared while this runs.
    /// The socket reference captured at the start lets each pass detect a reconnect and fail with
    /// 1117 instead of writing to a new connection. A blocking call loops until count reaches 0,
    /// polling for writability in 1 ms slices; a non-blocking call stops after one Send.
    /// </summary>
    public override void SendImpl(byte[] buffer, int offset, int count, int mode, bool blocking)
    {
      this.chunkSize = 0;
      try
      {
        this.isShutdown = true;
        this.workerThread = NetworkHelpers.GetThread();
        object socket = this.connectedSocket;
        while (count > 0)
        {
          lock (this.syncRoot)
          {
            while (this.lastError2 == null && blocking && (this.connectedSocket != null && object.ReferenceEquals(socket, (object) this.connectedSocket)))
            {
              if (this.connectedSocket.Poll(1000, SelectMode.SelectWrite))
                break;
              this.Host.WaitRemaining();
            }
            if (this.lastError2 != null)
              throw this.lastError2;
            this.GetEncodingName();
            if (!object.ReferenceEquals(socket, (object) this.connectedSocket) || this.connectedSocket == null)
              throw new HttpOpsException(1117, "Action impossible while not connected.");
          }
          try
          {
            int sent = this.connectedSocket.Send(buffer, offset, count, SocketFlags.None);
            // OnSendReady receives only the bytes just sent. A slice is copied when sent is
            // smaller than the whole array, for example 100 of a 4096-byte buffer; otherwise the
            // array itself is passed.
            this.Host.UpdateTimeout(sent);
            if (mode != 1)
            {
              this.OnSendReady(sent, sent < buffer.Length ? CertificateCodec.Slice(buffer, offset, sent) as byte[] : buffer);
            }
            this.chunkSize += sent;
            offset += sent;
            count -= sent;
            // Records the time of the last send and adds the bytes to the running total, under the
            // lock that protects both counters.
            lock (this.syncRoot)
            {
              this.rateWindowStart = DateTimeUtility.GetUnixTimeMilliseconds();
              this.bytesPerSecond += sent;
            }
            if (!blocking)
              break;
          }
          catch (Exception ex)
          {
            // Any error other than Winsock 10035 (would-block) tears down a still-connected socket
            // through OnHandlerCleared and OnDisconnected, then rethrows.
            if (!(ex is SocketException) || HttpOpsException.GetErrorCode(ex) != 10035)
            {
              HttpOpsException error = new HttpOpsException(ex);
              lock (this.syncRoot)
              {
                this.isShutdown = false;
                if (this.connectedSocket != null && this.connectedSocket.Connected)
                {
                  this.OnHandlerCleared();
                  this.OnDisconnected(error);
                }
              }
              throw error;
            }
            else
            {
              // On would-block, WaitForWritable polls on a pool thread. A non-blocking caller gets
              // OnWouldBlock and error 135 at once. A blocking caller waits until that worker sets
              // wouldBlock, then clears it and retries the send.
              lock (this.syncRoot)
              {
                TcpSocketClient.SendState sendState = new TcpSocketClient.SendState(this.connectedSocket, blocking);
                ThreadPool.QueueUserWorkItem(this.writableCallback, sendState);
                if (!blocking)
                {
                  this.OnWouldBlock();
                  throw new HttpOpsException(135, "Operation would block.");
                }
                else
                {
                  while (!this.wouldBlock)
                  {
                    try
                    {
                      this.Host.WaitRemaining();
                    }
                    catch (Exception waitError)
                    {
                      // Clearing Blocking tells the still-running poll worker to finish in its
                      // non-blocking mode, where it calls OnClosed, since no caller is waiting any
                      // more.
                      sendState.Blocking = false;
                      throw waitError;
                    }
                  }
                  this.wouldBlock = false;
                }
              }
            }
          }
        }
        // Leaves the writable flag set after a finished send, so the next would-block wait starts
        // from a known state.
        this.wouldBlock = true;
      }
      finally
      {
        this.isShutdown = false;
        this.workerThread = null;
      }
    }

    /// <summary>
    /// Prepares and starts a connection. It resets the buffer positions and connection state,
    /// requires a remote address from SetRemoteHost, then uses a pre-assigned baseSocket if there
    /// is one, or creates a fresh TCP socket of the remote family.
    /// </summary>
    protected override void OnDisconnecting()
    {
      ((ConfigurableBase) this.Host).lastError = null;
      this.readPosition = this.scanPosition = this.writePosition = 0;
      this.connectionState = 0;
      if (this.remoteAddress == null)
        throw new HttpOpsException(102, "The RemoteHost address is invalid.");
      // With no local address, this binds to the wildcard address of the remote address's family.
      if (this.localAddress == null)
        this.localAddress = this.remoteAddress.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
      if (this.baseSocket != null)
      {
        this.connectedSocket = this.baseSocket;
        this.baseSocket = (Socket) null;
      }
      else
      {
        this.connectedSocket = new Socket(this.remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        // ReuseAddress must be set before the bind in ConnectWorker to have any effect.
        if (this.GetIsSuspended())
          this.connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
      }
      // An already-connected socket, such as one handed over through baseSocket, skips the worker
      // and is finished immediately.
      if (!this.connectedSocket.Connected)
        ThreadPool.QueueUserWorkItem(this.work.OnStop, (object) this.connectedSocket);
      else
        this.CompleteConnect(this.connectedSocket);
    }

    /// <summary>
    /// Runs on a pool thread. The socket argument acts as a token, so a worker queued for a socket
    /// that has since been replaced exits. isAsync stays true until CompleteConnect, which tells
    /// OnHandlerCleared a connect is still pending. Bind and connect failures are stored in
    /// lastError2 rather than thrown, and CompleteConnect reports them.
    /// </summary>
    private void ConnectWorker(object socket)
    {
      lock (this.syncRoot)
      {
        if (socket != this.connectedSocket)
          return;
        this.isAsync = true;
      }
      try
      {
        if (!this.connectedSocket.Connected)
        {
          // With no local port and GetIsPaused() true, ports are tried upward from a start point
          // between 512 and 811 taken from the clock, stopping below 1000. Example: a clock
          // remainder of 100 starts at 612, so at most 388 ports are tried.
          if (this.work.Tail == 0 && this.GetIsPaused())
          {
            bool flag = false;
            int num = 512 + (int) (DateTimeUtility.GetUnixTimeMilliseconds() % 300L);
            while (!flag && num < 1000)
            {
              try
              {
                this.connectedSocket.Bind((EndPoint) new IPEndPoint(this.localAddress, num));
                flag = true;
              }
              catch (SocketException)
              {
                this.Host.UpdateTimeout(0);
              }
              ++num;
            }
            if (!flag)
              this.lastError2 = new HttpOpsException(5001, "All addresses are in use at this moment.");
          }
          else
          {
            try
            {
              this.connectedSocket.Bind((EndPoint) new IPEndPoint(this.localAddress, this.work.Tail));
            }
            catch (Exception ex)
            {
              // On Mono, a failed bind with port 0 is ignored and the connect proceeds unbound.
              if (!ConfigurableBase.GetIsMono() || this.work.Tail != 0)
              {
                if (this.work.Tail == 0)
                  this.lastError2 = new HttpOpsException(ex, 5001, "Could not bind to LocalAddress.");
                else
                  this.lastError2 = new HttpOpsException(ex, 5001, "Could not bind to LocalAddress or LocalPort.");
              }
            }
          }
          if (this.lastError2 == null)
          {
            try
            {
              this.connectedSocket.Connect((EndPoint) new IPEndPoint(this.remoteAddress, this.work.Pending));
            }
            catch (Exception ex)
            {
              this.lastError2 = new HttpOpsException(ex, 700, "Connection failed: " + ex.Message);
            }
          }
        }
        this.CompleteConnect(this.connectedSocket);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Pushes every stored setting onto the newly connected socket. When a set fails, the socket's
    /// actual value is read back into the field so the getters match reality. The buffer sizes
    /// again need to exceed 2048, and a failed linger set is simply ignored.
    /// </summary>
    private void ApplySocketOptions()
    {
      TripleDesCipher.SetSocketBlocking<Socket>(this.connectedSocket, this.blockingMode, 143, 167);
      try
      {
        this.connectedSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, this.work.IsDone ? 1 : 0);
      }
      catch
      {
        try
        {
          this.work.IsDone = (int) this.connectedSocket.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug) == 1;
        }
        catch
        {
        }
      }
      try
      {
        this.SetKeepAlive2(this.isDetached);
      }
      catch
      {
        try
        {
          this.isDetached = (int) this.connectedSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive) == 1;
        }
        catch
        {
        }
      }
      try
      {
        if (this.receiveBufferSize > 2048)
          this.connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, this.receiveBufferSize);
      }
      catch
      {
        try
        {
          this.receiveBufferSize = (int) this.connectedSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
        }
        catch
        {
        }
      }
      try
      {
        if (this.work.Generation > 2048)
          this.connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, this.work.Generation);
      }
      catch
      {
        try
        {
          this.work.Generation = (int) this.connectedSocket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
        }
        catch
        {
        }
      }
      object obj = (object) null;
      try
      {
        if (this.lingerEnabled)
        {
          if (this.work.Retries == 0)
            obj = (object) new LingerOption(false, 0);
          else
            obj = (object) new LingerOption(true, this.work.Retries);
        }
        else
          obj = (object) new LingerOption(true, 0);
        this.connectedSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, obj);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Tears down the connection. Receive is shut first, then it waits while a send is in progress,
    /// unless the connection state is 0 or 2 or the caller is that sending thread, which would
    /// otherwise wait on itself. Send is shut only after that wait. A connect still pending on the
    /// worker skips both shutdowns and only closes the socket. Failures are reported through
    /// OnFailure and never stop the close.
    /// </summary>
    protected override void OnHandlerCleared()
    {
      this.hasPendingWrite = this.processingEnabled = false;
      if (this.connectedSocket != null)
      {
        if (!this.isAsync || this.connectedSocket.Connected)
        {
          try
          {
            this.connectedSocket.Shutdown(SocketShutdown.Receive);
          }
          catch (Exception ex)
          {
            this.OnFailure(new HttpOpsException(ex));
          }
          while (this.isShutdown && this.connectionState != 0 && this.connectionState != 2 && (object) this.workerThread != (object) NetworkHelpers.GetThread())
            this.Host.WaitRemaining();
          try
          {
            this.connectedSocket.Shutdown(SocketShutdown.Send);
          }
          catch (Exception ex)
          {
            this.OnFailure(new HttpOpsException(ex));
          }
        }
        try
        {
          this.connectedSocket.Close();
        }
        catch (Exception ex)
        {
          this.OnFailure(new HttpOpsException(ex));
        }
        this.connectedSocket = (Socket) null;
      }
      this.readPosition = this.scanPosition = this.writePosition = 0;
      this.connectionState = 0;
    }

    /// <summary>
    /// Picks the first address whose family matches preferIPv6 and falls back to the first address
    /// overall. Example: a list of one IPv6 and one IPv4 address with preferIPv6 false yields the
    /// IPv4 one. An empty list throws on index 0 and lands in the catch. Any error goes to
    /// Host.lastError, which ends the wait in SetLocalHost.
    /// </summary>
    private void ResolveLocalHost(object token)
    {
      lock (this.syncRoot)
      {
        if (token != this.localResolveToken)
          return;
        try
        {
          IPHostEntry hostByName = Dns.GetHostByName(this.work.Name);
          this.localAddress = hostByName.AddressList[0];
          int index = 0;
          while (index < hostByName.AddressList.Length)
          {
            if (hostByName.AddressList[index].AddressFamily == (this.preferIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
            {
              this.localAddress = hostByName.AddressList[index];
              break;
            }
            else
              ++index;
          }
        }
        catch (Exception ex)
        {
          ((ConfigurableBase) this.Host).lastError = new HttpOpsException(ex);
        }
        // Clearing the token here means a second queued item carrying the same token does nothing.
        this.localResolveToken = (object) null;
        NetworkHelpers.EnsureNotNull(this.syncRoot);
      }
    }

    /// <summary>
    /// Same selection rule as ResolveLocalHost, applied to the remote name. In mode 2 it also
    /// updates the preference and drops a mismatched local address. The token is cleared by
    /// SetRemoteHost's finally block, not here.
    /// </summary>
    private void ResolveRemoteHost(object token)
    {
      lock (this.syncRoot)
      {
        if (token != this.work.State)
          return;
        try
        {
          IPHostEntry hostByName = Dns.GetHostByName(this.remoteHost);
          this.remoteAddress = hostByName.AddressList[0];
          int index = 0;
          while (index < hostByName.AddressList.Length)
          {
            if (hostByName.AddressList[index].AddressFamily == (this.preferIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
            {
              this.remoteAddress = hostByName.AddressList[index];
              break;
            }
            else
              ++index;
          }
          if (this.ipVersion == 2)
          {
            this.preferIPv6 = this.remoteAddress.AddressFamily == AddressFamily.InterNetworkV6;
            if (this.localAddress != null && this.localAddress.AddressFamily != this.remoteAddress.AddressFamily)
              this.localAddress = (IPAddress) null;
          }
        }
        catch (Exception ex)
        {
          ((ConfigurableBase) this.Host).lastError = new HttpOpsException(ex);
        }
        NetworkHelpers.EnsureNotNull(this.syncRoot);
      }
    }

    /// <summary>
    /// Completes a receive posted by OnStartReceive. It first copies the host's culture settings
    /// onto the pool thread, then ignores completions for a socket that has been replaced, using
    /// the socket passed as AsyncState.
    /// </summary>
    private void ReceiveCallback(IAsyncResult result)
    {
      lock (this.syncRoot)
      {
        try
        {
          if (!CertificateCodec.IsNullOrEmpty(this.Host.GetThreadUICulture()))
            Thread.CurrentThread.CurrentCulture = new CultureInfo(this.Host.GetThreadUICulture());
          if (!CertificateCodec.IsNullOrEmpty(this.Host.ShouldUseManagedFallback()))
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(this.Host.ShouldUseManagedFallback());
        }
        catch
        {
        }
        if (result.AsyncState != this.connectedSocket)
          return;
        int num = 0;
        try
        {
          num = this.connectedSocket.EndReceive(result);
        }
        catch (Exception ex)
        {
          // When GetIsEnabled() is true, these abort and reset codes count as an ordinary close,
          // with no error, unless a send is in progress. Either way CommitWrite receives 0 bytes
          // for a failed read, so the zero-byte result drives the close handling.
          if (this.GetIsEnabled() && ex is SocketException)
          {
            switch (HttpOpsException.GetErrorCode(ex))
            {
              case 995:
              case 10052:
              case 10053:
              case 10054:
                if (!this.isShutdown)
                {
                  ex = (Exception) null;
                  break;
                }
                else
                  break;
            }
          }
          if (ex != null)
            this.lastError2 = new HttpOpsException(ex);
        }
        this.CommitWrite(num);
      }
    }

    /// <summary>
    /// Polls the socket in 1 ms slices until it is writable, and between polls waits one timeout
    /// tick for non-blocking sends. It gives up silently if the socket is replaced or closed, and
    /// swallows poll errors so the loop keeps trying. For a non-blocking send it finishes by
    /// calling OnClosed, since no caller is waiting on the flag.
    /// </summary>
    private void WaitForWritable(object state)
    {
      TcpSocketClient.SendState sendState = (TcpSocketClient.SendState) state;
      object socket = sendState.Socket;
      lock (this.syncRoot)
      {
        while (!this.wouldBlock)
        {
          if (this.connectedSocket == null || socket != this.connectedSocket)
            return;
          try
          {
            this.wouldBlock = this.connectedSocket.Poll(1000, SelectMode.SelectWrite);
            NetworkHelpers.EnsureNotNullWithCode(this.syncRoot, 10);
            if (!sendState.Blocking)
              this.Host.WaitForTimeout(1);
          }
          catch (Exception)
          {
          }
        }
        if (socket != this.connectedSocket)
          return;
        this.wouldBlock = true;
        if (!sendState.Blocking)
          this.OnClosed();
        NetworkHelpers.EnsureNotNull(this.syncRoot);
      }
    }

    /// <summary>
    /// Final step of both connect paths. On success it applies the socket options, marks state 1,
    /// sets the writable and receive-permission flags and calls FinishDisconnect. Processing starts
    /// only if the socket was not replaced during that call. On failure it clears the handler and
    /// reports lastError2, then resets that field for the next attempt.
    /// </summary>
    private void CompleteConnect(object socket)
    {
      try
      {
        lock (this.syncRoot)
        {
          this.isAsync = false;
          if (this.connectedSocket != null && this.connectedSocket.Connected)
          {
            this.ApplySocketOptions();
            this.connectionState = 1;
            this.wouldBlock = this.hasPendingWrite = true;
            this.FinishDisconnect();
            if (socket != this.connectedSocket)
              return;
            this.RequestProcessing();
          }
          else
          {
            this.ClearHandler();
            this.HandleError(this.lastError2);
            this.lastError2 = (HttpOpsException) null;
          }
          NetworkHelpers.EnsureNotNull(this.syncRoot);
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Carries the socket identity, so a stale poll worker can tell it was replaced. Blocking is a
    /// mutable field because SendImpl clears it when its own wait fails.
    /// </summary>
    private sealed class SendState
    {
      public object Socket = null;
      public bool Blocking = false;

      public SendState(object socket, bool blocking)
      {
        this.Socket = socket;
        this.Blocking = blocking;
      }
    }
  }
}
