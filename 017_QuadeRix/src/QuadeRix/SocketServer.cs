/*
 * Runs a TCP listening server on a background-capable thread and hands each accepted client to a
 * subclass. Start picks the local address (wildcard, a DNS lookup or a fallback resolver), creates
 * the socket, sets its exclusive/reuse options, binds it to the configured port or to the first
 * free port in a port-list text, then starts ListenLoop and waits until it sets Listening.
 * ListenLoop accepts clients and, under the shared syncObject lock, either rejects them when
 * HasFreeSlot is false or passes them to HandleConnection. Stop clears Listening and closes the
 * socket to break the blocking Accept, then waits for ListenLoop to null ListenerThread as its
 * last step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace QuadeRix
{
    /// <summary>
    /// Subclasses supply slot accounting and connection handling; both are called from the listener
    /// thread while syncObject is held.
    /// </summary>
    internal abstract class SocketServer : ProxyClient
    {
        /// <summary>
        /// Applied at Start: true sets ExclusiveAddressUse to 1 and ReuseAddress to 0, false does
        /// the opposite.
        /// </summary>
        protected internal bool ExclusiveAddress = true;
        /// <summary>
        /// Zero means Listen is called with 50; SetBacklog clamps negative input to zero.
        /// </summary>
        protected internal int Backlog;
        /// <summary>
        /// Set true only by ListenLoop once the thread runs; Start spins until it sees that, and
        /// StopCore clears it to end the loop.
        /// </summary>
        protected internal bool Listening;
        /// <summary>
        /// When no local host text is set, GetLocalHost returns GetDefaultHost() instead of an
        /// empty string.
        /// </summary>
        protected internal bool UseDefaultHost;
        /// <summary>
        /// Allows a second socket-creation attempt through the local-host resolver, but only when
        /// no host was given.
        /// </summary>
        protected internal bool FallbackEnabled;
        /// <summary>
        /// ListenLoop sets this to null as its final step, which is what a joining StopCore waits
        /// for.
        /// </summary>
        public Thread ListenerThread = null;
        private Socket serverSocket = null;
        /// <summary>
        /// Text holds the comma-separated port list such as "8000-8002,9000"; IsActive decides
        /// whether the listener thread is a background thread.
        /// </summary>
        private MelmeTro.src.importPGPKey_rsb.PgpKeyState portState;
        /// <summary>
        /// -1 means no port from the list has been chosen yet; after a successful bind it keeps the
        /// bound port so a later Start reuses it.
        /// </summary>
        private int boundPort;

        internal int MaxConnections;

        internal int RetryLimit;

        internal FtpClient2 Options;

        internal int State;

        internal DeflateCodec Status;

        /// <summary>
        /// False makes ListenLoop report "Out of connection slots." and close the new client
        /// without calling HandleConnection.
        /// </summary>
        protected internal abstract bool HasFreeSlot();

        /// <summary>
        /// Returning false makes ListenLoop shut down and close the client; throwing closes it,
        /// reports the error and stores it with SetError.
        /// </summary>
        protected internal abstract bool HandleConnection(Socket client);

        /// <summary>
        /// Everything starts idle: no socket or thread, exclusive binding on, backlog 0, no port
        /// list, foreground listener thread.
        /// </summary>
        internal SocketServer(object owner, object settings) : base(owner, settings)
        {
            portState = new MelmeTro.src.importPGPKey_rsb.PgpKeyState();
            this.ListenerThread = null;
            serverSocket = null;
            ExclusiveAddress = true;
            Backlog = 0;
            Listening = false;
            UseDefaultHost = false;
            this.FallbackEnabled = false;
            portState.Text = "";
            boundPort = -1;
            portState.IsActive = false;
        }

        internal SocketServer(object settings) : this((object)null, settings)
        {
        }

        /// <summary>
        /// Handles three option names here and passes all others to the base; a value request
        /// returns text, anything else stores the option's boolean.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            if (option.Is("BindExclusively"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetAttachments(), 302, 291);
                }

                SetExclusiveAddress(option.AsBool());
                return "";
            }

            // Read-only: a set request for this name falls through to the base class; with no
            // socket or a zero handle the value is "".
            if (option.Is("ServerSocketHandle") && option.IsValueRequest())
            {
                return serverSocket != null && LookupEntry.IsDifferent(serverSocket.Handle, IntPtr.Zero, '5', 36) ? serverSocket.Handle.ToString() : "";
            }

            if (option.Is("UseBackgroundThread"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", portState.IsActive, 670, 659);
                }

                portState.IsActive = option.AsBool();
                return "";
            }

            return base.ApplyConfigProperty(option);
        }

        /// <summary>
        /// The port is locked while listening because the bound socket would no longer match the
        /// stored value.
        /// </summary>
        public override void SetLocalPort(int port)
        {
            object obj = syncObject;
            Monitor.Enter(obj);
            try
            {
                if (Listening)
                {
                    throw new ConnectionException(106, "Cannot change LocalPort when Listening is true.");
                }

                base.SetLocalPort(port);
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// Updates both the stored localHost and the socket wrapper so they stay in step; rejected
        /// with code 107 while listening.
        /// </summary>
        public override void SetLocalHost(string value)
        {
            object obj = syncObject;
            Monitor.Enter(obj);
            try
            {
                if (Listening)
                {
                    throw new ConnectionException(107, "Cannot change LocalHost when Listening is true.");
                }

                localHost = value;
                socketWrapper.SetLocalHost(EncodingHelper.NullToEmptyString(value));
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// While listening, this reports the port actually bound, which differs from the configured
        /// one when a port list chose it.
        /// </summary>
        public override int GetLocalPort()
        {
            int result;
            object obj = syncObject;
            Monitor.Enter(obj);
            try
            {
                result = Listening ? NetworkHelper.GetSocketPort(serverSocket) : base.GetLocalPort();
            }
            finally
            {
                Monitor.Exit(obj);
            }
            return result;
        }

        /// <summary>
        /// Precedence: the bound socket's address while listening, then a non-empty localHost, then
        /// the default host if UseDefaultHost, else "".
        /// </summary>
        public override string GetLocalHost()
        {
            IEnumerable<char> result;
            object obj = syncObject;
            Monitor.Enter(obj);
            try
            {
                if (Listening)
                {
                    result = NetworkHelper.GetSocketAddressText(serverSocket);
                }
                else if (localHost != null && EncodeStream.GetStringLength(localHost, 326, 177) > 0)
                {
                    result = localHost;
                }
                else if (UseDefaultHost)
                {
                    result = GetDefaultHost();
                }
                else
                {
                    result = "";
                }
            }
            finally
            {
                Monitor.Exit(obj);
            }
            return (string)result;
        }

        protected internal new virtual string GetDefaultHost()
        {
            IComparable<string> result = NetworkHelper.ReadStatusText();
            return (string)result;
        }

        /// <summary>
        /// Example: SetBacklog(-5) stores 0, and Start then calls Listen(50).
        /// </summary>
        public void SetBacklog(int n)
        {
            Backlog = n > 0 ? n : 0;
        }

        /// <summary>
        /// Returns Backlog, not a timeout.
        /// </summary>
        public int GetTimeoutValue()
        {
            int result = Backlog;
            return result;
        }

        public void SetExclusiveAddress(bool exclusive)
        {
            ExclusiveAddress = exclusive;
        }

        /// <summary>
        /// Returns ExclusiveAddress; ApplyConfigProperty uses it to answer a BindExclusively value
        /// request.
        /// </summary>
        public bool GetAttachments()
        {
            bool result = ExclusiveAddress;
            return result;
        }

        /// <summary>
        /// Returns the port-list text held in portState.
        /// </summary>
        public string GetSyncObject()
        {
            IEnumerable<char> result = portState.Text;
            return (string)result;
        }

        /// <summary>
        /// Setting a new port list resets boundPort so the next Start searches the list from its
        /// first entry; null is stored as "".
        /// </summary>
        public void SetHost(string index)
        {
            boundPort = -1;
            portState.Text = index != null ? index : "";
        }

        public bool GetSigningCertificate2()
        {
            bool result = Listening;
            return result;
        }

        /// <summary>
        /// Start(true) restarts a running server; Start(false) only stops it when listening.
        /// </summary>
        public virtual void Start(bool listening)
        {
            if (listening)
            {
                if (Listening)
                {
                    Stop();
                }

                UpdateState();
                // When hasListener is set and GetStartMode() is 1, a certificate from GetSslClientCertificate() is required
                // before any socket is created.
                if (hasListener && this.GetStartMode() == 1 && GetSslClientCertificate() == null)
                {
                    IEnumerable<char> obj = "A valid certificate is required before the server can be activated.";
                    throw new ConnectionException(282, (string)obj);
                }

                IPAddress localip = null;
                IEnumerable<char> localhost = GetLocalHost();
                int localport = GetLocalPort();
                Exception internalerr = null;
                try
                {
                    // The wildcard address is the default; its family follows the base
                    // GetDefaultHost() flag (true gives IPv6).
                    localip = base.GetDefaultHost() ? IPAddress.IPv6Any : IPAddress.Any;
                    if (EncodeStream.GetStringLength((string)localhost, 34, 59) > 0)
                    {
                        // "localhost" in any case keeps the wildcard instead of being resolved.
                        if (!EncodingHelper.EqualsIgnoreCaseText((string)localhost, "localhost"))
                        {
                            IPHostEntry entry = System.Net.Dns.GetHostEntry((string)localhost);
                            if (OlapCubeCommand.GetHostAddresses(entry, 'Z', '-').Length > 0)
                            {
                                // Takes the first resolved address whose family matches the wanted
                                // one; if none matches, the loop ends with localip on the last
                                // address.
                                for (int i = 0; i < OlapCubeCommand.GetHostAddresses(entry, '\u01D2', '\u01A5').Length; i++)
                                {
                                    localip = OlapCubeCommand.GetHostAddresses(entry, '\u0300', '\u0377')[i];
                                    if (MelmeTro.api.importProfiles_rsb.GetAddressFamily(OlapCubeCommand.GetHostAddresses(entry, '\u033D', '\u034A')[i], '\u0194', '\u01D7') == (base.GetDefaultHost() ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // The socket family follows the chosen address, so a resolved IPv4 host gets
                    // an IPv4 socket even when IPv6 is preferred.
                    serverSocket = new Socket(MelmeTro.api.importProfiles_rsb.GetAddressFamily(localip, '\u02FF', '\u02BC'), SocketType.Stream, ProtocolType.Tcp);
                }
                catch (Exception internalError)
                {
                    // The error is kept so the final message and error code can describe the first
                    // failure if the fallback does not help.
                    Exception internalError2 = internalError;
                    serverSocket = null;
                    internalerr = internalError2;
                }

                try
                {
                    // The fallback runs only when the first attempt failed, no host was given and
                    // FallbackEnabled is true.
                    if (serverSocket == null && (localhost == null || EncodeStream.GetStringLength((string)localhost, 772, 705) == 0) && FallbackEnabled)
                    {
                        localip = EltaFen.DnsResolver.ResolveLocalHost();
                        serverSocket = new Socket(MelmeTro.api.importProfiles_rsb.GetAddressFamily(localip, '5', 'v'), SocketType.Stream, ProtocolType.Tcp);
                    }
                }
                catch (Exception internalError)
                {
                    Exception internalError2 = internalError;
                    serverSocket = null;
                    internalerr = internalError2;
                }

                if (serverSocket == null)
                {
                    IEnumerable<char> obj = "Could not create server socket";
                    if (internalerr != null)
                    {
                        // With a captured error the message becomes "Could not create server
                        // socket: <error text>", otherwise it ends in a period.
                        obj = TransferPump.ReplaceText((string)obj, ": ", ConnectionException.GetExceptionText(internalerr), '\u00A3', '\u00A8');
                    }
                    else
                    {
                        obj = PathAndCryptoSupport.JoinPaths((string)obj, ".", 784, 906);
                    }
                    // The error code comes from a SocketException; any other error type gives 0.
                    throw new ConnectionException(internalerr is SocketException e ? SocketErrorCode.q(e, '\u03A9', 940) : 0, (string)obj);
                }

                try
                {
                    // ExclusiveAddressUse is set only when the Mono.Runtime type cannot be found,
                    // i.e. not on the Mono runtime.
                    if (System.Type.GetType("Mono.Runtime", false) == null)
                    {
                        TrustList.ConfigureSocket(serverSocket, SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, ExclusiveAddress ? 1 : 0, 831, 878);
                    }

                    // exclusive is true when ReuseAddress is not 1; the option is written only
                    // when it disagrees with ExclusiveAddress.
                    bool exclusive = (int)MelmeTro.help.mft.pg_startoftpprofile_rst.ReadSocketOption(serverSocket, SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, '\u02E1', 657) != 1;
                    if (exclusive != ExclusiveAddress)
                    {
                        TrustList.ConfigureSocket(serverSocket, SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, ExclusiveAddress ? 0 : 1, 795, 670);
                    }
                }
                catch (Exception ie)
                {
                    Exception internalError = ie;
                    serverSocket = null;
                    IEnumerable<char> obj = PathAndCryptoSupport.JoinPaths("Could not configure server socket: ", ConnectionException.GetExceptionText(internalError), 675, 751);
                    throw new ConnectionException(internalError is SocketException exception ? SocketErrorCode.q(exception, '\u0241', 580) : 0, (string)obj);
                }

                // A non-empty port list replaces the configured port. Example: with
                // "8000-8002,9000" and boundPort -1, FindNextPort returns 8000.
                if (portState.Text != null && EncodeStream.GetStringLength(portState.Text, 452, 591) > 0)
                {
                    if (boundPort == -1)
                    {
                        boundPort = FindNextPort(portState.Text, boundPort);
                    }

                    localport = boundPort;
                }

                // On each bind failure the next port from the list is tried and the failure is
                // reported through OnResult. Trace for "8000-8002,9000": 8000, 8001, 8002, 9000;
                // then FindNextPort gives -1, which also resets boundPort, and the bind error is
                // thrown.
                while (true)
                {
                    try
                    {
                        MimeMessageWriter.K(serverSocket, new IPEndPoint(localip, localport), 195, 123);
                        // A zero backlog maps to 50 pending connections.
                        serverSocket.Listen(Backlog == 0 ? 50 : Backlog);
                        boundPort = localport;
                    }
                    catch (Exception ie)
                    {
                        Exception internalError = ie;
                        int intError = ConnectionException.GetErrorCode(internalError);
                        IEnumerable<char> obj = PathAndCryptoSupport.JoinPaths("Could not bind server socket: ", ConnectionException.GetExceptionText(internalError), 647, 612);
                        if (portState.Text != null && EncodeStream.GetStringLength(portState.Text, 689, 561) != 0 && (boundPort = FindNextPort(portState.Text, boundPort)) != -1)
                        {
                            localport = boundPort;
                            OnResult(intError, (string)obj);
                            continue;
                        }

                        serverSocket = null;
                        throw new ConnectionException(intError, (string)obj);
                    }

                    break;
                }

                try
                {
                    // IsBackground follows UseBackgroundThread; a foreground thread keeps the
                    // process alive while it runs.
                    ListenerThread = new Thread(ListenLoop);
                    ListenerThread.IsBackground = portState.IsActive;
                    ListenerThread.Start();
                    // Start returns only after ListenLoop has set Listening, so callers see
                    // Listening true on return.
                    while (!Listening)
                    {
                        WaitRemaining();
                    }
                }
                catch (ConnectionException ie)
                {
                    ConnectionException internalError = ie;
                    // Any partly started listener is torn down before the error reaches the
                    // caller.
                    Stop();
                    throw internalError;
                }
            }
            else if (Listening)
            {
                Stop();
            }
        }

        /// <summary>
        /// Returns the next port after actualPort, scanning entries in order; entries are
        /// "low-high" or a single "port". Unparsable entries are skipped by the empty catch, and -1
        /// means the list is exhausted.
        /// </summary>
        private static int FindNextPort(string ports, int actualPort)
        {
            Array classParts = EncodingHelper.SplitTextSimple(ports, ",", true);
            for (int j = 0; j < ((string[])classParts).Length; j++)
            {
                if (EncodeStream.GetStringLength(((string[])classParts)[j], 665, 210) == 0)
                {
                    continue;
                }

                Array portParts = EncodingHelper.SplitTextSimple(((string[])classParts)[j], "-", true);
                int lowPort = 0, highPort = 0;
                try
                {
                    if (((string[])portParts).Length > 0)
                    {
                        lowPort = NumberParser.ParseIntValue(((string[])portParts)[0], 745, 818);
                        // An entry whose start lies above actualPort starts there. Example:
                        // actualPort 8002 with entry "9000" gives 9000.
                        if (lowPort > actualPort)
                        {
                            return lowPort;
                        }
                    }

                    if (((string[])portParts).Length > 1)
                    {
                        highPort = NumberParser.ParseIntValue(((string[])portParts)[1], 668, 630);
                        // Inside a range the next port is actualPort+1. Example: "8000-8002" with
                        // 8000 gives 8001; with 8002 it falls through to later entries.
                        if (actualPort < highPort)
                        {
                            return actualPort + 1;
                        }
                    }
                    else if (lowPort == actualPort)
                    {
                        continue;
                    }
                }
                catch (Exception)
                {
                }
            }

            return -1;
        }

        /// <summary>
        /// Stops and waits for the listener thread to finish.
        /// </summary>
        protected internal void Stop()
        {
            StopCore(true);
        }

        protected internal virtual void StopCore(bool join)
        {
            Monitor.Enter(syncObject);
            try
            {
                // Returns early when the server is already fully stopped, so repeated calls do
                // nothing.
                if (!Listening && this.ListenerThread == null)
                {
                    return;
                }

                // Clearing the flag first makes ListenLoop leave its loop when the closed socket
                // breaks its blocking Accept.
                Listening = false;
                if (serverSocket != null)
                {
                    try
                    {
                        // Shutdown and close failures are swallowed so the flag change and the
                        // wait below still happen.
                        ValueFunction.q(serverSocket, SocketShutdown.Receive, 825, 614);
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        SqliteConnector.CloseSocket(serverSocket, 337, '\u025E');
                    }
                    catch (IOException)
                    {
                    }
                }

                NetworkHelper.ReleaseObject(syncObject);
                if (join)
                {
                    // ListenerThread becomes null only at the very end of ListenLoop, so this loop
                    // ends after the thread has cleared serverSocket.
                    while (this.ListenerThread != null)
                    {
                        WaitRemaining();
                    }
                }
            }
            finally
            {
                Monitor.Exit(syncObject);
            }
        }

        /// <summary>
        /// Runs on ListenerThread. Setting Listening here is the signal Start is waiting for.
        /// </summary>
        protected internal virtual void ListenLoop()
        {
            Listening = true;
            while (Listening)
            {
                // Re-checked under the lock so a Stop issued between iterations ends the loop
                // before another blocking Accept.
                lock (syncObject)
                {
                    if (!Listening)
                    {
                        break;
                    }
                }

                try
                {
                    object client = serverSocket.Accept();
                    // Slot checking and handing off happen under the lock, so they are serialized
                    // with StopCore and the locked setters.
                    lock (syncObject)
                    {
                        if (!HasFreeSlot())
                        {
                            // Rejected clients are reported with code 0 and closed; errors from
                            // shutdown or close are ignored.
                            OnResult(0, "Out of connection slots.");
                            try
                            {
                                ValueFunction.q((Socket)client, SocketShutdown.Both, 982, 914);
                            }
                            catch (Exception)
                            {
                            }

                            try
                            {
                                SqliteConnector.CloseSocket(client as Socket, 857, '\u0334');
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            try
                            {
                                if (!this.HandleConnection((Socket)client))
                                {
                                    try
                                    {
                                        ValueFunction.q((Socket)client, SocketShutdown.Both, 712, 903);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    try
                                    {
                                        SqliteConnector.CloseSocket(client as Socket, 695, '\u02DA');
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A handler failure closes the client, is reported as "Listening
                                // error: ..." and is stored with SetError; the loop keeps
                                // accepting.
                                Exception internalError = e;
                                try
                                {
                                    ValueFunction.q(client as Socket, SocketShutdown.Both, 851, 1003);
                                }
                                catch (Exception)
                                {
                                }

                                try
                                {
                                    SqliteConnector.CloseSocket((Socket)client, 151, '\u00FA');
                                }
                                catch (Exception)
                                {
                                }

                                IEnumerable<char> obj = PathAndCryptoSupport.JoinPaths("Listening error: ", ConnectionException.GetExceptionText(internalError), 861, 763);
                                OnResult(0, (string)obj);
                                SetError(internalError);
                            }
                        }
                    }
                }
                catch (SocketException)
                {
                }
                catch (IOException)
                {
                }
                catch (Exception e)
                {
                    // Other failures are reported, and the loop continues while Listening is still
                    // true.
                    Exception internalError = e;
                    OnResult(0, ConnectionException.GetExceptionText(internalError));
                }
            }

            // The socket reference is dropped under the lock before ListenerThread is cleared,
            // which is the last step a joining StopCore waits for.
            lock (syncObject)
            {
                serverSocket = null;
                NetworkHelper.ReleaseObject(syncObject);
            }

            this.ListenerThread = null;
        }
    }
}
