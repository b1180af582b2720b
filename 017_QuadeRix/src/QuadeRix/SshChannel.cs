namespace QuadeRix
{
    using System;

    /// <summary>
    /// One channel of an SSH session: its local and remote ids, the local window and packet size
    /// that were announced, and the remote window that bounds what may still be sent.
    /// </summary>
    internal sealed class SshChannel : SessionBase
    {
        private SshTransport transport;
        private string channelType;
        private string idString;
        private int localId;
        private int windowSize;
        private int maxPacketSize;
        private int remoteId;
        private long remoteWindow;
        private int remoteMaxPacket;
        private bool closed;
        private bool eofSent;
        private bool receiving;
        private int recordLength;

        internal SshChannel(SshTransport transport, string channelType, string idString) : base(transport)
        {
            this.transport = transport;
            this.channelType = channelType;
            this.idString = idString;
            this.localId = 0;
            this.windowSize = 0;
            this.maxPacketSize = 0;
            this.remoteId = 0;
            this.remoteWindow = 0L;
            this.remoteMaxPacket = 0;
            this.closed = false;
            this.eofSent = false;
            this.receiving = true;
        }

        public void ConfigureBuffer(int remoteId, long remoteWindow, int remoteMaxPacket)
        {
            this.remoteId = remoteId;
            this.remoteMaxPacket = remoteMaxPacket;
            this.remoteWindow = remoteWindow;
        }

        public void SetWindow(int localId, int windowSize, int maxPacketSize)
        {
            this.localId = localId;
            this.maxPacketSize = maxPacketSize;
            this.windowSize = windowSize;
        }

        public void Send(PacketBuffer2 packet)
        {
            this.transport.SendPacket(packet);
        }

        public string GetProductTag()
        {
            return this.channelType;
        }

        public void ConsumeWindow(int count)
        {
            this.windowSize -= count;
        }

        public void AddBytes(int count)
        {
            this.remoteWindow += count;
        }

        public void ExtendWindow(int count)
        {
            this.windowSize += count;
        }

        public void SendData(byte[] data, int offset, int count)
        {
            if (this.transport != null)
            {
                this.transport.SendChannelData(this, data, offset, count);
            }
        }

        public int GetWindowSize()
        {
            return this.windowSize;
        }

        public int GetWindowCount()
        {
            return this.maxPacketSize;
        }

        public long GetBytesRemaining()
        {
            return this.remoteWindow;
        }

        public void ConsumeBytes(int count)
        {
            this.remoteWindow -= count;
        }

        public void SendData(byte[] data)
        {
            SendData(data, 0, data.Length);
        }

        public string y()
        {
            return GetIdString();
        }

        /// <summary>Whether the channel takes more data: while it is paused no window adjust is
        /// sent, so the other side stops once the window is used up.</summary>
        public bool IsReceiving()
        {
            return this.receiving;
        }

        public void SetReceiving(bool receiving)
        {
            this.receiving = receiving;
            if (receiving && this.windowSize <= 0 && this.transport != null)
            {
                this.transport.SendWindowAdjust(this);
            }
        }

        public string GetIdString()
        {
            return this.idString;
        }

        public int GetLocalId()
        {
            return this.localId;
        }

        public bool IsClosed()
        {
            return this.closed;
        }

        public void Close()
        {
            if (!this.closed && this.transport != null)
            {
                SshTransport session = this.transport;
                this.transport = null;
                this.closed = true;
                PacketBuffer2 packet = SshTransport.CreatePacket(97);
                packet.WriteInt32(this.remoteId);
                if (session.IsConnected())
                {
                    session.SendPacket(packet);
                }
            }
        }

        public void SendEof()
        {
            if (!this.eofSent && this.transport != null)
            {
                PacketBuffer2 packet = SshTransport.CreatePacket(96);
                packet.WriteInt32(this.remoteId);
                if (this.transport.IsConnected())
                {
                    this.transport.SendPacket(packet);
                }
            }
            this.eofSent = true;
        }

        /// <summary>The record length the session's ChangeRecordLength (T) set; 0 when none.</summary>
        public int GetRecordLength()
        {
            return this.recordLength;
        }

        internal void SetRecordLength(int value)
        {
            this.recordLength = value;
        }

        public int GetRemoteId()
        {
            return this.remoteId;
        }

        public int GetChannelFlags()
        {
            return this.remoteMaxPacket;
        }
    }
}
