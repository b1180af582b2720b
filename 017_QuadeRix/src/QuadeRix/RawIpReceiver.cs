/*
 * Captures raw IP traffic on a Raw socket with ProtocolType.IP and decodes IPv4 headers for a
 * listener that implements IBinaryEncoder. The receive-all mode is kept under the session lock,
 * sent through a socket control call when a socket exists, and exposed as the ReceiveAllMode
 * config property. Each datagram from OnDataReceived sits in packet.t only while ParsePacket runs,
 * then is replaced by the empty array. ProcessAddressList reports each locally resolved address to
 * the same listener as text.
 */
using MelmeTro.help.mft;
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;

namespace QuadeRix
{
    internal sealed class RawIpReceiver : UdpConnection
    {
        /// <summary>
        /// Error code used for every malformed-packet exception thrown by ReadAddress and
        /// ParsePacket.
        /// </summary>
        private const int PacketErrorCode = 650;
        /// <summary>
        /// Starts at 1 and is pushed to the socket in ApplySocketOptions; changed only after a
        /// successful socket call.
        /// </summary>
        private int receiveAllMode;
        /// <summary>
        /// packet.t holds the current datagram during parsing and the shared empty array otherwise,
        /// which is what CanBind returns between packets.
        /// </summary>
        private Buffers.PacketBuffer packet = new Buffers.PacketBuffer();
        public RawIpReceiver(object listener, object owner) : base(owner)
        {
            this.packet.t = (byte[])SessionBase.emptyBytes;
            this.receiveAllMode = 1;
            this.connectionMonitor = null;
            if (listener is IBinaryEncoder)
            {
                this.connectionMonitor = (IBinaryEncoder)listener;
            }
            this.SetTimeout(1000);
        }
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            string result;
            // Only ReceiveAllMode is handled here. When IsValueRequest() is true, the current mode is returned
            // as text; otherwise the mode is set from AsInt(). All other options go to the base class.
            if (option.Is("ReceiveAllMode"))
            {
                if (option.IsValueRequest())
                {
                    result = this.GetSigningCertificate().ToString();
                    return result;
                }
                this.SetQosFlags(option.AsInt());
            }
            else
            {
                return base.ApplyConfigProperty(option);
            }
            // A successful set returns the empty string; a value request returned the mode above.
            result = "";
            return result;
        }
        internal byte[] CanBind()
        {
            return this.packet.t;
        }
        internal int GetSigningCertificate()
        {
            int mode;
            lock (((SessionBase)this).syncObject)
            {
                mode = this.receiveAllMode;
            }
            return mode;
        }
        /// <summary>
        /// The control call runs before the mode is stored, so a failure leaves receiveAllMode
        /// unchanged and throws code 202. With no socket, the mode is only stored and applied later
        /// by ApplySocketOptions.
        /// </summary>
        internal void SetQosFlags(int mode)
        {
            lock (((SessionBase)this).syncObject)
            {
                try
                {
                    if (this.socket != null)
                    {
                        HttpConnectionFacade.PerformSocketControl(this.socket, -1744830463, pg_serveriis7dot5_rst.IntToBytes(mode, 481, 509), (byte[])SessionBase.emptyBytes, 'β', 'Τ');
                    }
                    this.receiveAllMode = mode;
                }
                catch (Exception ex)
                {
                    string message = "Could not set ReceiveAllMode: " + ConnectionException.GetExceptionText(ex);
                    throw new ConnectionException(202, message);
                }
            }
        }
        /// <summary>
        /// Reports each resolved address in order; ReportAddress stops writing once lastError is
        /// set, and ThrowPendingErrors runs after the loop.
        /// </summary>
        public void ProcessAddressList()
        {
            ArrayList addresses = (ArrayList)AddressResolver2.ResolveAddresses(this.useIPv6);
            for (int i = 0; i < addresses.Count; i++)
            {
                this.ReportAddress(addresses[i].ToString());
            }
            ((SessionBase)this).ThrowPendingErrors();
        }

        protected override SocketType GetSocketType()
        {
            return SocketType.Raw;
        }
        protected override ProtocolType GetProtocolType()
        {
            return ProtocolType.IP;
        }
        protected override bool ShouldUseAnyIPv6()
        {
            return true;
        }
        /// <summary>
        /// Applies the stored receive-all mode, then enables Broadcast; errors from these
        /// propagate, while a failure setting the input buffer size is ignored.
        /// </summary>
        protected override void ApplySocketOptions()
        {
            this.SetQosFlags(this.receiveAllMode);
            TrustList.ConfigureSocket(this.socket, SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1, 485, 390);
            try
            {
                this.SetInBufferSize(this.GetHashAlgorithm());
            }
            catch
            {
            }
        }
        public override void OnDataReceived(byte[] data, string source, int port)
        {
            this.packet.t = data;
            this.ParsePacket();
            this.packet.t = (byte[])SessionBase.emptyBytes;
        }
        /// <summary>
        /// Formats the 4 bytes at offset as a dotted IPv4 address; for example, offset 16 requires
        /// a packet of at least 20 bytes.
        /// </summary>
        private string ReadAddress(int offset)
        {
            if (offset + 4 > this.packet.t.Length)
            {
                throw new ConnectionException(PacketErrorCode, "Can't read packet.");
            }
            return new IPAddress(EncodingHelper.SliceBytes(this.packet.t, offset, 4)).ToString();
        }
        private void ReportAddress(string address)
        {
            if (this.connectionMonitor != null && ((SessionBase)this).lastError == null)
            {
                this.connectionMonitor.WriteText(address);
            }
        }
        /// <summary>
        /// Runs only with a listener and no recorded lastError. Packets whose version is not 4 are
        /// skipped without error.
        /// </summary>
        private void ParsePacket()
        {
            if (this.connectionMonitor != null && ((SessionBase)this).lastError == null)
            {
                int i = 0;
                if (this.packet.t.Length < 1)
                {
                    throw new ConnectionException(PacketErrorCode, "Can't read packet.");
                }
                // The version is the high nibble of the first byte; 0x45 gives version 4, and its
                // low nibble 5 gives a 5 × 4 = 20-byte header below.
                int version = (int)this.packet.t[i] >> 4 & 15;
                if (version == 4)
                {
                    // Twenty bytes cover the fixed header, so the field reads and both address
                    // reads stay in range.
                    if (this.packet.t.Length < 20)
                    {
                        throw new ConnectionException(PacketErrorCode, "Can't read packet.");
                    }
                    int headerLength = (int)(this.packet.t[i++] & 15) * 4;
                    int typeOfService = (int)this.packet.t[i++];
                    int totalLength = ((int)this.packet.t[i++] << 8) + (int)this.packet.t[i++];
                    int identification = ((int)this.packet.t[i++] << 8) + (int)this.packet.t[i++];
                    // Flags are the top 3 bits of byte 6; the fragment offset is the low 13 bits
                    // of bytes 6–7 (mask 8191). For example, bytes 0x40 0x00 give flags 2 and
                    // offset 0.
                    int flags = (int)(this.packet.t[i] >> 5);
                    int fragmentOffset = (((int)this.packet.t[i++] << 8) + (int)this.packet.t[i++] & 8191);
                    int ttl = (int)this.packet.t[i++];
                    int protocol = (int)this.packet.t[i++];
                    int checksum = ((int)this.packet.t[i++] << 8) + (int)this.packet.t[i++];
                    // i is 12 here, so the source address is bytes 12–15 and the destination is
                    // bytes 16–19.
                    string sourceAddress = this.ReadAddress(i);
                    string destinationAddress = this.ReadAddress(i + 4);
                    // Lengths are checked only after the fixed fields are read. The header must
                    // lie between 20 bytes and the packet size, and totalLength must lie between
                    // the header length and the packet size; bytes past totalLength are ignored.
                    if (headerLength < 20 || headerLength > this.packet.t.Length || totalLength < headerLength || totalLength > this.packet.t.Length)
                    {
                        throw new ConnectionException(PacketErrorCode, "Can't read packet.");
                    }
                    i = headerLength;
                    int sourcePort = 0;
                    int destinationPort = 0;
                    // For protocols 6 (TCP) and 17 (UDP), the first 4 bytes after the IP header
                    // are the 16-bit source and destination ports; other protocols report both
                    // ports as 0.
                    if (protocol == 6 || protocol == 17)
                    {
                        if (headerLength + 4 > this.packet.t.Length)
                        {
                            throw new ConnectionException(PacketErrorCode, "Can't read packet.");
                        }
                        sourcePort = ((int)this.packet.t[i++] << 8) + (int)this.packet.t[i++];
                        destinationPort = ((int)this.packet.t[i++] << 8) + (int)this.packet.t[i++];
                    }
                    // The payload runs from the end of the IP header to totalLength and includes
                    // any transport header; for example, total 60 with header 20 yields 40 bytes.
                    byte[] payload = new byte[totalLength - headerLength];
                    ArrayCopier.o(this.packet.t, headerLength, payload, 0, payload.Length, 652, '˩');
                    this.connectionMonitor.WriteRecord(sourceAddress, sourcePort, destinationAddress, destinationPort, version, typeOfService, identification, flags, fragmentOffset, ttl, checksum, protocol, payload);
                }
            }
        }
        public override void OnResult(int code, string description)
        {
            if (this.connectionMonitor != null)
            {
                // Result codes and descriptions are forwarded to the listener as fields.
                this.connectionMonitor.WriteField(code, description);
            }
        }
    }
}
