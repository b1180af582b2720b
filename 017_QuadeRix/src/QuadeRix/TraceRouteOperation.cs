/*
 * Traces the route to a host by sending ICMP echo requests whose time-to-live grows by one per
 * hop, then matching each ICMP reply to the hop that caused it. RunTraceRoute drives the loop on
 * the calling thread: per hop it appends a HopRecord to IpOptions, sends the probe, and waits on
 * syncObject until RaiseDataReceived sets that hop's hopStatus entry or the per-hop timeout
 * passes. ProbeHop reports each hop to the listener, and when IsReceiving2 is true it starts a
 * reverse DNS lookup that OnHostResolved completes. waitState.index counts hops whose lookup
 * finished or was skipped, and busy is cleared only after that wait.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace QuadeRix {

    internal sealed class TraceRouteOperation : IcmpConnection {
        /// <summary>
        /// These error codes are passed to OnResult and stored in a hop through SetAttempts;
        /// ErrorBusy is thrown when a trace is already running.
        /// </summary>
        internal const int ErrorBase = 17000;
        internal const int ErrorBusy = 17312;
        internal const int ErrorTimeout = 17302;
        internal const int ErrorUnreachable = 17303;
        /// <summary>
        /// Per-hop states kept in hopStatus. RaiseDataReceived moves a hop out of StatusPending,
        /// and the send loop's timeout check sets StatusTimedOut.
        /// </summary>
        internal const int StatusPending = 0;
        internal const int StatusReceived = 1;
        internal const int StatusUnreachable = 2;
        internal const int StatusReplied = 3;
        internal const int StatusTimedOut = 4;
        /// <summary>
        /// This is the size of hopStatus and waitState.results, so hop indexes must stay below 256;
        /// with maxHops set to 0, a trace runs up to 255 hops.
        /// </summary>
        const int MaxHopLimit = 256;
        const int PacketSize = 20;
        private int maxHops;
        private int probeTimeout;
        private int sequenceId;
        private int[] hopStatus;
        private bool busy;
        /// <summary>
        /// Performance counter ticks per millisecond once the constructor has divided by 1000. A
        /// value of 0 makes CurrentMilliseconds use its fallback.
        /// </summary>
        private long counterFrequency;
        IProgressListener listener;
        /// <summary>
        /// stage converts probeTimeout into milliseconds (1000 when it is in seconds, 1 when it is
        /// in milliseconds). results holds each hop's pending DNS lookup, and index counts hops
        /// whose lookup finished or was skipped.
        /// </summary>
        TemplateRenderer.AsyncWaitState waitState;

        internal TraceRouteOperation(object owner, object settings): base(null, settings) {
            maxHops = 64;
            Mode = 0;
            probeTimeout = 10;
            waitState.stage = 1000;
            sequenceId = 0;
            hopStatus = new int[MaxHopLimit];
            IsReceiving2 = false;
            waitState.callback = null;
            waitState.results = new IAsyncResult[MaxHopLimit];
            waitState.index = 0;
            IpOptions = new ElementList();
            busy = false;
            counterFrequency = 0;
            listener = null;
            if (owner is IProgressListener) {
                listener = (IProgressListener)owner;
            }
            #pragma warning disable 0618
             SetTimeout(60);
            #pragma warning restore 0618
            ((ExpectSession)this).SetColumnStrIncluded(true);
            waitState.callback = new System.AsyncCallback(this.OnHostResolved);
            if (!MelmeTro.help.mft.pg_RSBrestrict_rst.TryGetPerformanceFrequency(ref counterFrequency, 320, 258))
            {
                counterFrequency = 0;
            }
            // Turns ticks per second into ticks per millisecond; for example, 10,000,000 becomes
            // 10,000.
            counterFrequency /= 1000;
            if (Environment.OSVersion.Version.Major > 5) 
            {
                SetShareLocalPort(true);
            }
        }

        private long CurrentMilliseconds() {
            long counter = 0;
            // Dividing the counter by ticks per millisecond gives milliseconds: a counter of
            // 50,000,000 at 10,000 ticks per ms is 5000 ms. The result is compared with SentTicks
            // and also seeds sequenceId.
            if (counterFrequency != 0 && MelmeTro.help.mft.pg_RSBrestrict_rst.ReadPerformanceCounter(ref counter, 198, 158)) {
                return counter / counterFrequency;
            } else {
                return MelmeTro.help.mft.pg_as4startpartner_rst.MixValue(184, 176);
            }
        }

        internal protected override string ApplyConfigProperty(OptionSet option) {
            // A value request returns "True" when the per-hop timeout is in milliseconds and
            // "False" when it is in seconds. Setting the option switches waitState.stage between 1
            // and 1000. All other options go to the base class.
            if (option.Is("HopTimeoutInMilliseconds")) 
            {
                if (option.IsValueRequest()) 
                {
                    return "" + (waitState.stage == 1);
                } 
                else 
                {
                    waitState.stage = option.AsBool()? 1 : 1000;
                }
            } else {
                return base.ApplyConfigProperty(option);
            }

            return "";
        }

        /// <summary>
        /// Zeroing hopStatus puts every hop back to StatusPending, and clearing IpOptions keeps its
        /// indexes in step with Mode for the new run.
        /// </summary>
        void ResetHops() {
            Mode = 0;
            for (int index = 0; index < MaxHopLimit; index++) {
                hopStatus[index] = 0;
            }

            IpOptions.Clear();
        }

        bool IsValidHop(int hop) {
            return (hop > 0 || hop <= Mode);
        }

        public ElementList FindLinkLocalAddress() {
            return IpOptions;
        }

        public int GetHopCount() {
            return Mode;
        }

        public int GetAttachments() {
            return maxHops;
        }

        internal void SetMaxHops(int value) {
            maxHops = value < 0 ? 0 : value;
        }

        internal int GetProbeTimeout() {
            return probeTimeout;
        }

        internal void SetProbeTimeout(int value) {
            probeTimeout = value;
        }

        void SetBusy(bool value) {

            if (busy == value) {
                return;
            }

            busy = value;
            ((UdpConnection)this).BoolToString(value);
        }

        bool IsBusy() {
            return busy;
        }

        public bool GetSigningCertificate() {
            return !busy;
        }

        protected override int GetMaxBufferSize() {
            // Takes the milliseconds left in the overall session timeout and combines them through
            // MathHelper.ComputeMinimum with the per-hop timeout in milliseconds. When the result
            // is not positive, the base value is used instead.
            int remaining = (int)(((ExpectSession)this).startTicks + GetTimeoutSeconds() * base.timeoutMilliseconds - UtilityHelpers.CurrentUnixMillis());

            remaining = MathHelper.ComputeMinimum(remaining, GetProbeTimeout() * waitState.stage, 166, 160);

            return (remaining > 0)? remaining : base.GetMaxBufferSize();
        }

        protected override bool ShouldUseAnyIPv6() {
            bool result = false;
            return result;
        }

        internal void RunTraceRoute(string host) {

            // A null or empty host starts nothing and only calls BoolToString(false).
            if (!(host != null && host.Length != 0))
            {
                ((UdpConnection)this).BoolToString(false);
            }
            else if (IsBusy())
            {
                throw new ConnectionException(ErrorBusy, "Busy performing current action.");
            }
            else
            {
                // Marking the operation busy before the hops are reset means a second call during
                // the run throws ErrorBusy.
                this.CloseSession();
                this.SetBusy(true);
                ResetHops();
                
                base.SetRemoteHost(host);

                // 128 and 8 are the ICMPv6 and ICMPv4 echo request types, chosen by the address
                // family in use.
                if (useIPv6 || (remoteAddress != null && remoteAddress.AddressFamily == AddressFamily.InterNetworkV6))
                {
                    this.SetTypeOfService(128);
                }
                else
                {
                    this.SetTypeOfService(8);
                }

                SetIcmpCode(0);
                

                /* Build the ICMP header */

                sequenceId = (int)(CurrentMilliseconds() & 16777215);

                // Probe layout: byte 0 holds the hop index, bytes 1..3 hold the 24-bit sequenceId
                // low byte first (0x123456 gives 56 34 12), bytes 4..19 are filled with 42 and
                // byte 20 stays 0. RaiseDataReceived reads these bytes back to match replies.
                byte[] packet = new byte[21]; 
                packet[1] = (byte)sequenceId;
                packet[2] = (byte)(sequenceId >> 8);
                packet[3] = (byte)(sequenceId >> 16);

                for (int position = 4; position < PacketSize; position++)
                {
                    packet[position] = (byte)42;
                }

                Object syncRoot; bool retry;

                try
                {
                    this.waitState.index = 0;

                    HopRecord hop = null;

                    // Mode is both the current hop index and, after the loop, the number of hops
                    // sent. The limit is maxHops, or 255 when maxHops is 0, and the loop also
                    // stops once GetSigningCertificate2 returns false.
                    for (Mode = 0; Mode < ((this.maxHops == 0)? MaxHopLimit - 1 : this.maxHops) && base.GetSigningCertificate2(); Mode++)
                    {
                        /* store send time and origin */
                        hop = new HopRecord();
                        // Adding one record per pass keeps each IpOptions index equal to its Mode.
                        // RaiseDataReceived and OnHostResolved rely on this when they call
                        // GetAt(hop).
                        IpOptions.AddItem(hop);

                        // Clearing the slot lets ProbeHop start a lookup for this hop, and a late
                        // callback from an earlier lookup in this slot then fails OnHostResolved's
                        // match.
                        waitState.results[Mode] = null;

                        packet[0] = (byte)Mode;

                        // The TTL is one more than the index, so hop index 0 is probed with TTL 1.
                        this.SetTimeToLive(Mode + 1);

                        hop.SentTicks = CurrentMilliseconds();

                        //catch it if we have a network error
                        for (; ;)
                        {
                            try
                            {
                                this.SendMessage(packet, 0, packet.Length);
                                break;
                            }
                            catch (ConnectionException error)
                            {
                                // Error codes 135 and 201 are tolerated, and the loop waits under
                                // syncObject before acting on them. After that wait, 135 retries
                                // the send, while 201 moves on to waiting for a reply without
                                // resending. Any other error propagates.
                                retry = (error.ReadErrorCode() == 135 || error.ReadErrorCode() == 201);
                                if (!retry)
                                {
                                    throw error;
                                }

                                syncRoot = ((SessionBase)this).syncObject; Monitor.Enter(syncRoot);
                                try
                                {
                                    this.WaitRemaining();
                                }
                                finally
                                {
                                    Monitor.Exit(syncRoot); 
                                }
                                //otherwise continue
                                if (error.ReadErrorCode() == 201)
                                {
                                    break;
                                }
                            }
                        }

                        syncRoot = ((SessionBase)this).syncObject; Monitor.Enter(syncRoot);
                        try
                        {

                            //wait until hop timeout or gets response
                            while (hopStatus[Mode] == StatusPending && base.GetSigningCertificate2())
                            {
                                if (this.CurrentMilliseconds() > (hop.SentTicks + this.probeTimeout * this.waitState.stage))
                                {
                                    // Clearing the address stops ProbeHop from starting a lookup
                                    // for a hop that did not answer.
                                    hop.SetAddressText("");
                                    hopStatus[Mode] = TraceRouteOperation.StatusTimedOut;

                                    break;
                                }
                                this.WaitRemaining();
                            }

                            string message = "Hop " + Mode;
                            if (hopStatus[Mode] == TraceRouteOperation.StatusTimedOut)
                            {
                                hop.SetRoundTrip(-1);
                                message += " timed out.";
                                hop.SetAttempts(TraceRouteOperation.ErrorTimeout);
                                hop.SetStatus(message);
                                OnResult(TraceRouteOperation.ErrorTimeout, message);
                                // No lookup will run for this hop, so it is counted as done here.
                                // Without this, the final wait for waitState.index to reach Mode
                                // could not complete.
                                this.waitState.index++;
                            }
                            else if (hopStatus[Mode] == TraceRouteOperation.StatusUnreachable)
                            {
                                message += " destination unreachable.";
                                hop.SetAttempts(ErrorUnreachable);
                                hop.SetStatus(message);
                                OnResult(ErrorUnreachable, message);
                            }

                            // Every hop is reported, including timed-out ones, which carry an
                            // empty address and a round trip of -1.
                            ProbeHop(Mode, hop.GetAddressText(), hop.GetRoundTrip());
                        }
                        finally
                        {
                            Monitor.Exit(syncRoot);
                        }
                        
                    }
                }
                finally
                {
                    try
                    {
                        // When lookups are enabled, this waits until each sent hop's lookup has
                        // completed or been skipped. SetBusy(false) runs afterwards even if the
                        // send loop threw.
                        if (IsReceiving2)
                        {
                            syncRoot = ((SessionBase)this).syncObject; Monitor.Enter(syncRoot);
                            try
                            {
                                while (this.waitState.index < Mode && IsBusy())
                                {
                                    this.WaitRemaining();
                                }
                            }
                            finally
                            {
                                Monitor.Exit(syncRoot); 
                            }

                        }
                    }
                    finally
                    {
                        this.SetBusy(false);
                    }
                }
            }
                
        }

        internal bool GetTimeoutValue() {
            return IsReceiving2;
        }

        internal void SetSuspended(bool value) {
            IsReceiving2 = value;
        }

        internal void StartTraceRoute(string host) {
            this.RunTraceRoute(host);
        }

        /// <summary>
        /// Starts at most one reverse DNS lookup per hop, passing the hop index as the async state,
        /// and reports hops to the listener numbered from 1.
        /// </summary>
        internal void ProbeHop(int hop, string address, int time) {

            if (IsReceiving2 && (address?.Length ?? 0) > 0 && waitState.results[hop] == null)
            {
                waitState.results[hop] = Dns.BeginGetHostEntry(address, waitState.callback, hop);
            }
            
            NotifyHopResult(hop + 1, address, time);
        }

        void OnHostResolved(IAsyncResult result) {
            int hop = (int)result.AsyncState;
            // Only the lookup currently stored for the hop updates its record. The counter below
            // is incremented either way, under the same lock that RunTraceRoute's final wait uses.
            if (waitState.results[hop] == result)
            {
                HopRecord record = (HopRecord)IpOptions.GetAt(hop);
                try
                {
                    record.SetHostName(Dns.EndGetHostEntry(result).HostName);
                }
                catch (Exception error)
                {
                    // A failed lookup is reported as text in the host name rather than rethrown
                    // from the callback thread.
                    record.SetHostName("Address could not be resolved. " + error.Message);
                }

                NotifyHopAddress(hop + 1, 0, record.GetHostName());
            }
            lock (((SessionBase)this).syncObject)
            {
                waitState.index++;
            }
        }

        /// <summary>
        /// Maps an incoming ICMP message to a hop. Types 0 and 129 are the IPv4 and IPv6 echo
        /// replies; for IPv4, 3 and 11 are unreachable and time exceeded, while for IPv6 they are 1
        /// and 3. When neither GetAttachments nor GetSigningCertificate2 is true, the sequence
        /// bytes must match sequenceId, and the hop index is read from the echoed probe.
        /// </summary>
        public override void RaiseDataReceived(int type, int code, byte[] data, bool truncated, String source) {
            int hop = 0;
            int sequence = 0;
            switch (type)
            {
                case 8:
                    // An echo request (type 8) is processed only when either base flag is true,
                    // and it is then recorded against hop 0.
                    if (!(base.GetAttachments() || base.GetSigningCertificate2()))
                        return;
                    break;
                case 0:
                case 129:
                    {
                        if (!(base.GetAttachments() || base.GetSigningCertificate2()))
                        {
                            if (data.Length < 4)
                                return;
                            // Rebuilds the 24-bit value from bytes 1..3, low byte first, which
                            // reverses the probe layout.
                            sequence = (((int)data[1]) | (((int)data[2]) << 8) | (((int)data[3]) << 16));
                            if (sequence != sequenceId)
                                return;
                        }
                        hop = data[0];
                        hopStatus[hop] = TraceRouteOperation.StatusReceived;
                    }
                    break;
                case 1:
                case 3:
                case 11:
                    {
                        if (!(base.GetAttachments() || base.GetSigningCertificate2()))
                        {
                            if (data.Length < 32)
                                return;
                            // The hop byte sits just before the three sequence bytes, and the
                            // offset moves 20 bytes further for IPv6.
                            int offset = 29 + ((useIPv6) ? TraceRouteOperation.PacketSize : 0);
                            // + binds tighter than | here, but the three bytes do not overlap, so
                            // the value is the same as with | throughout.
                            sequence = data[offset] | (data[offset + 1] << 8) + (data[offset + 2] << 16);
                            if (sequence != sequenceId)
                                return;
                            hop = data[offset - 1];
                        }
                        else
                            hop = Mode;
                        // The same type number means different things per family: 3 is unreachable
                        // for IPv4 but time exceeded for IPv6.
                        if (useIPv6) hopStatus[hop] = (type == 1) ? TraceRouteOperation.StatusUnreachable : TraceRouteOperation.StatusReplied;
                        else hopStatus[hop] = (type == 3) ? TraceRouteOperation.StatusUnreachable : TraceRouteOperation.StatusReplied;
                        break;
                    }
                default: return;
            }

            {
                HopRecord record = (HopRecord)IpOptions.GetAt(hop);

                int elapsed = (int)(CurrentMilliseconds() - record.SentTicks);

                // A reply that arrives after the per-hop timeout only marks the hop as timed out
                // and records neither its address nor its time.
                if (elapsed < this.probeTimeout * waitState.stage)
                {
                    record.SetAddressText(source);
                    record.SetRoundTrip(elapsed);
                }
                else
                    hopStatus[hop] = StatusTimedOut;

                // StatusReceived comes only from an echo reply, meaning the target itself
                // answered, and only that case calls BoolToString(false).
                if (hopStatus[hop] == TraceRouteOperation.StatusReceived)
                    ((UdpConnection)this).BoolToString(false);
            }
            NetworkHelper.ReleaseObject(((SessionBase)this).syncObject);
        }

        public override void OnResult(int code, string message) {
            if (listener != null) {
                listener.OnProgress(code, message);
            }
        }

        public void NotifyHopResult(int hop, string address, int time) {
            // Hop and address notices are dropped once lastError is set.
            if (listener != null && ((SessionBase)this).lastError == null) {
                listener.OnProgressDetail(hop, address, time);
            }
        }

        public void NotifyHopAddress(int hop, int code, string hostName) {
            if (listener != null && ((SessionBase)this).lastError == null) {
                listener.OnProgressRange(hop, code, hostName);
            }
        }

        internal sealed class TraceRouteState {
            internal TextBuffer2 SourceRef;
            internal int CurrentHop;
            internal int LastHop;
            internal TextBuffer2 TargetRef;
            internal int Attempts;
            internal TextBuffer2 ProxyRef;
            internal bool Completed;
            internal int Result;

            internal TraceRouteState() {
            }
        }

    }
}
