/*
 * Runs IP multicast over a UDP connection. Loopback, group address and local interface are kept in
 * an options struct that every accessor touches under the session's syncObject lock, except the
 * time-to-live pair. When a socket exists, setters push values onto it and getters refresh the
 * cache from it. Values set earlier are only stored; the interface is reapplied in
 * ApplySocketOptions. WriteString joins or leaves a group on an active socket, and received data
 * and results go to the listener when it implements IChunkWriter3.
 */
using MelmeTro.api;
using MelmeTro.help.mft;
using MelmeTro.includes;
using MelmeTro.PortOps;
using System;
using System.Net;
using System.Net.Sockets;

namespace QuadeRix
{
    internal sealed class MulticastSocket : UdpConnection
    {
        /// <summary>
        /// Null when the listener passed to the constructor is not an IChunkWriter3; OnDataReceived
        /// and OnResult then discard everything.
        /// </summary>
        private IChunkWriter3 chunkWriter = null;
        /// <summary>
        /// Cached multicast settings, holding the last value set or read from the socket; getters
        /// fall back to them when no socket exists or a socket read fails.
        /// </summary>
        private PacketWriterBase.MulticastOptions options;
        internal MulticastSocket(object listener, object owner) : base(owner)
        {
            this.options.Loopback = false;
            this.options.GroupAddress = "";
            this.options.LocalAddress = "";
            // Holds the group text of the last successful membership change, without its sign;
            // GetRemainder returns it.
            this.lastNote = "";
            this.chunkWriter = null;
            if (listener is IChunkWriter3)
            {
                this.chunkWriter = (IChunkWriter3)listener;
            }
            this.SetTimeout(10);
        }
        /// <summary>
        /// Returns the loopback flag. With a socket, the cache is first refreshed from the socket's
        /// MulticastLoopback option; if that read throws, the previous cached value is returned
        /// without error.
        /// </summary>
        internal bool GetTimeoutValue()
        {
            bool loopback;
            lock (((SessionBase)this).syncObject)
            {
                if (this.socket != null)
                {
                    try
                    {
                        this.options.Loopback = (bool)pg_startoftpprofile_rst.ReadSocketOption(this.socket, SocketOptionLevel.Socket, SocketOptionName.MulticastLoopback, '˃', 691);
                    }
                    catch
                    {
                    }
                }
                loopback = this.options.Loopback;
            }
            return loopback;
        }
        /// <summary>
        /// Loopback is stored before the socket call, so the value is kept even with no socket or a
        /// failing call. Failures are rethrown as ConnectionException with CodeProtocol; the option
        /// level follows useIPv6.
        /// </summary>
        internal void SetPrintEnabled(bool enabled)
        {
            lock (((SessionBase)this).syncObject)
            {
                this.options.Loopback = enabled;
                if (this.socket != null)
                {
                    try
                    {
                        x12PortAdvancedForm_rst.ConfigureSocketOption(this.socket, this.useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.MulticastLoopback, enabled, 169, 217);
                    }
                    catch (Exception ex)
                    {
                        string message = "Could not set Loopback: " + ConnectionException.GetExceptionText(ex);
                        throw new ConnectionException(SessionBase.CodeProtocol, message);
                    }
                }
            }
        }
        /// <summary>
        /// Errors from applying the stored local interface are swallowed, so an unresolvable
        /// LocalAddress does not stop the base options from being applied.
        /// </summary>
        protected override void ApplySocketOptions()
        {
            try
            {
                this.SetSendInterface(this.options.LocalAddress);
            }
            catch
            {
            }
            base.ApplySocketOptions();
        }
        /// <summary>
        /// Only stores the value; WriteString later resolves it to choose a local address of the
        /// right family.
        /// </summary>
        internal void SetGroupAddress(string address)
        {
            lock (((SessionBase)this).syncObject)
            {
                this.options.GroupAddress = address;
            }
        }
        internal string GetDontRoute()
        {
            string address;
            lock (((SessionBase)this).syncObject)
            {
                address = this.options.GroupAddress;
            }
            return address;
        }
        /// <summary>
        /// Stores the address, then with a socket resolves it and sets its bytes as the
        /// MulticastInterface option. Any failure, including an empty resolution result indexed at
        /// [0], is wrapped in a ConnectionException.
        /// </summary>
        internal void SetSendInterface(string address)
        {
            lock (((SessionBase)this).syncObject)
            {
                this.options.LocalAddress = address;
                if (this.socket != null)
                {
                    try
                    {
                        if (this.useIPv6)
                        {
                            // Under IPv6 an empty address becomes "0" before resolution; under
                            // IPv4 it is passed on unchanged.
                            address = ((address.Length != 0) ? address : "0");
                        }
                        byte[] interfaceBytes = EltaFen.DnsResolver.GetAddressBytes(OlapCubeCommand.GetHostAddresses(ElseElement.ResolveHost(address, 761, 685), '˺', 'ʍ')[0]);
                        RfcStructMarshaller.i(this.socket, this.useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.MulticastInterface, interfaceBytes, 's', 16);
                    }
                    catch (Exception ex)
                    {
                        string message = "Could not set SendInterface: " + ConnectionException.GetExceptionText(ex);
                        throw new ConnectionException(SessionBase.CodeProtocol, message);
                    }
                }
            }
        }
        /// <summary>
        /// Refreshes LocalAddress from the socket's MulticastInterface option when a socket exists;
        /// if that read fails, the cached string is returned.
        /// </summary>
        internal string GetSendInterface()
        {
            string sendInterface;
            lock (((SessionBase)this).syncObject)
            {
                if (this.socket != null)
                {
                    try
                    {
                        this.options.LocalAddress = (string)pg_startoftpprofile_rst.ReadSocketOption(this.socket, this.useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.MulticastInterface, '̙', 873);
                    }
                    catch
                    {
                    }
                }
                sendInterface = this.options.LocalAddress;
            }
            return sendInterface;
        }
        internal void WriteString(string membership)
        {
            lock (((SessionBase)this).syncObject)
            {
                IPAddress localAddress = null;
                if (membership == null || membership.Length == 0)
                {
                    this.lastNote = "";
                    return;
                }
                if (this.socket == null)
                {
                    throw new ConnectionException(109, "Control must be Active for this operation.");
                }
                int offset = 0;
                SocketOptionName optionName = SocketOptionName.AddMembership;
                if (membership[0] == '+')
                {
                    offset = 1;
                }
                else if (membership[0] == '-')
                {
                    offset = 1;
                    optionName = SocketOptionName.DropMembership;
                }
                object multicastOption = null;
                // The stored GroupAddress, not the membership text, is resolved here; the first
                // result matching the socket's address family becomes the local interface for the
                // option.
                IPAddress[] localAddresses = OlapCubeCommand.GetHostAddresses(ElseElement.ResolveHost(this.options.GroupAddress, 83, 7), 'ŝ', 'Ī');
                IPAddress groupAddress = ProperFunction.ParseAddress(OpmlReader.SliceFrom(membership, offset, 499, 509), 862, 851) as IPAddress;
                SocketOptionLevel optionLevel;
                if (this.useIPv6)
                {
                    optionLevel = SocketOptionLevel.IPv6;
                    for (int i = 0; i < localAddresses.Length; i++)
                    {
                        if (importProfiles_rsb.GetAddressFamily(localAddresses[i], '͉', '̊') == AddressFamily.InterNetworkV6)
                        {
                            localAddress = localAddresses[i];
                            break;
                        }
                    }
                    multicastOption = new IPv6MulticastOption(groupAddress);
                    if (localAddress != null)
                    {
                        // The interface index comes from the scope id of the chosen IPv6 address;
                        // with no IPv6 match, the option keeps only the group.
                        MulticastInterfaceList.SetInterfaceIndex((IPv6MulticastOption)multicastOption, SetFiles.ReadScopeId(localAddress, 763, 'ʖ'), 715, 'ʊ');
                    }
                }
                else
                {
                    optionLevel = SocketOptionLevel.IP;
                    for (int i = 0; i < localAddresses.Length; i++)
                    {
                        if (importProfiles_rsb.GetAddressFamily(localAddresses[i], 'ɔ', 'ȗ') == AddressFamily.InterNetwork)
                        {
                            localAddress = localAddresses[i];
                            break;
                        }
                    }
                    multicastOption = new MulticastOption(groupAddress);
                    if (localAddress != null)
                    {
                        pg_oftpintro_rst.BindLocalAddress((MulticastOption)multicastOption, localAddress, 412, 446);
                    }
                }
                // If applying the option fails, it is retried without a local interface: IPv6
                // builds a fresh option, IPv4 sets the same option's address to null. After a
                // successful fallback join, GroupAddress is cleared. A failing retry is wrapped
                // with CodeProtocol.
                try
                {
                    try
                    {
                        SocketSupport.ApplySocketOption<object, Socket>(this.socket, optionLevel, optionName, multicastOption, 253, 'â');
                    }
                    catch
                    {
                        if (this.useIPv6)
                        {
                            multicastOption = new IPv6MulticastOption(groupAddress);
                        }
                        else
                        {
                            pg_oftpintro_rst.BindLocalAddress<MulticastOption, IPAddress>((MulticastOption)multicastOption, null, 325, 359);
                        }
                        SocketSupport.ApplySocketOption<object, Socket>(this.socket, optionLevel, optionName, multicastOption, 986, 'υ');
                        if (optionName == SocketOptionName.AddMembership)
                        {
                            this.options.GroupAddress = "";
                        }
                    }
                }
                catch (Exception ex)
                {
                    string message = "Could not not modify Membership socket option: " + ConnectionException.GetExceptionText(ex);
                    throw new ConnectionException(SessionBase.CodeProtocol, message);
                }
                this.lastNote = membership.Substring(offset);
            }
        }
        internal string GetRemainder()
        {
            return this.lastNote;
        }
        /// <summary>
        /// Refreshes timeToLive from the socket's MulticastTimeToLive option when possible; on a
        /// failed read or with no socket, the cached value is returned.
        /// </summary>
        internal override int GetTimeToLive()
        {
            if (this.socket != null)
            {
                try
                {
                    this.timeToLive = (int)pg_startoftpprofile_rst.ReadSocketOption(this.socket, this.useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, '˃', 691);
                }
                catch
                {
                }
            }
            return this.timeToLive;
        }
        /// <summary>
        /// A negative value caches 255 but leaves the socket untouched; for example,
        /// SetTimeToLive(-1) sets timeToLive to 255 and sends nothing. Non-negative values are
        /// applied to an open socket, and failures are wrapped.
        /// </summary>
        internal override void SetTimeToLive(int value)
        {
            this.timeToLive = ((value < 0) ? 255 : value);
            if (this.socket != null && value >= 0)
            {
                try
                {
                    TrustList.ConfigureSocket(this.socket, this.useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, value, 873, 778);
                }
                catch (Exception ex)
                {
                    string message = "Could not set TimeToLive: " + ConnectionException.GetExceptionText(ex);
                    throw new ConnectionException(SessionBase.CodeProtocol, message);
                }
            }
        }
        /// <summary>
        /// QoS is set up only when a traffic type or extra flags are non-zero. EnsureRemoteEndPoint
        /// runs first because the QoS call receives remoteEndPoint.
        /// </summary>
        protected override void Bind()
        {
            base.Bind();
            if (this.qosTrafficType != 0 || this.extraFlags != 0)
            {
                this.EnsureRemoteEndPoint();
                FormulaEngine.QosNativeInterop.ApplySocketQosWithDscp(null, this.socket, this.remoteEndPoint, ref this.nativeHandle, this.qosTrafficType, ref this.pendingBytes, this.extraFlags);
            }
        }
        /// <summary>
        /// QoS is reset to default before the base close, while this.socket is still available.
        /// </summary>
        protected override void CloseSocket()
        {
            FormulaEngine.QosNativeInterop.ApplySocketQosDefault(this.socket, null, ref this.nativeHandle, this.qosTrafficType, ref this.pendingBytes);
            base.CloseSocket();
        }
        /// <summary>
        /// Forwards each datagram with its source and port to the chunk writer.
        /// </summary>
        public override void OnDataReceived(byte[] data, string source, int port)
        {
            if (this.chunkWriter != null)
            {
                this.chunkWriter.WriteChunk(data, source, port);
            }
        }
        /// <summary>
        /// Forwards result codes and descriptions as headers to the chunk writer.
        /// </summary>
        public override void OnResult(int code, string description)
        {
            if (this.chunkWriter != null)
            {
                this.chunkWriter.WriteHeader(code, description);
            }
        }
    }
}
