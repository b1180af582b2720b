/*
 * Keeps per-channel counters for a channel over an SshTransport: window start and size, a count
 * stored in the inherited Status, bytes remaining, flags, and a statusInfo struct with the handle
 * label, a numeric code and an ended flag. SendEof and SendClose each build a message with
 * CreateMessage, append the code, and send it only while the transport reports connected.
 * SendClose also detaches the transport, after which SendData and SendEof no longer send anything.
 */
namespace SFTPConnector10U
{
    using System;
    using System.Collections;

    internal sealed class SftpChannel : SessionBase
    {
        /// <summary>
        /// Set to null by SendClose; SendData, SendEof and SendClose check for null before using
        /// it.
        /// </summary>
        private SshTransport transport;
        private string channelType;
        private int windowStart;
        private int windowSize;
        private long bytesRemaining;
        private int channelFlags;
        private bool eofSent;
        /// <summary>
        /// Label holds the handle, Code is the value written into the EOF and close messages, and
        /// IsValid marks the channel as ended.
        /// </summary>
        private AesTransform.StatusInfo statusInfo;

        /// <summary>
        /// Signature starts as SftpConnectionBase.EmptyBytes, and the window and byte counters
        /// start at zero until SetWindow and ConfigureBuffer fill them.
        /// </summary>
        internal SftpChannel(SshTransport transport, string channelType, string handle)
        {
            this.transport = null;
            this.channelType = null;
            this.statusInfo.Label = "";
            this.windowStart = 0;
            this.windowSize = 0;
            this.Status = 0;
            this.statusInfo.Code = 0;
            this.bytesRemaining = 0L;
            this.channelFlags = 0;
            this.eofSent = false;
            this.statusInfo.IsValid = false;
            this.Signature = SftpConnectionBase.EmptyBytes;
            this.transport = transport;
            this.channelType = channelType;
            this.statusInfo.Label = handle;
        }

        public void ConfigureBuffer(int code, long remaining, int flags)
        {
            this.statusInfo.Code = code;
            this.channelFlags = flags;
            this.bytesRemaining = remaining;
        }

        /// <summary>
        /// count goes into the inherited Status, which GetWindowCount reads back.
        /// </summary>
        public void SetWindow(int start, int size, int count)
        {
            this.windowStart = start;
            this.Status = count;
            this.windowSize = size;
        }

        public void Send(PacketBuffer packet)
        {
            this.transport.SendPacket(packet);
        }

        public string GetProductTag()
        {
            IEquatable<string> equatable = this.channelType;
            return (string) equatable;
        }

        /// <summary>
        /// There is no lower bound: a windowSize of 100 minus 150 gives -50.
        /// </summary>
        public void ConsumeWindow(int count)
        {
            this.windowSize -= count;
        }

        /// <summary>
        /// AddBytes and ConsumeBytes move bytesRemaining in opposite directions with no bounds
        /// checks.
        /// </summary>
        public void AddBytes(int count)
        {
            this.bytesRemaining += count;
        }

        public void ExtendWindow(int count)
        {
            this.windowSize += count;
        }

        /// <summary>
        /// A no-op once SendClose has detached the transport.
        /// </summary>
        public void SendData(byte[] data, int offset, int count)
        {
            if (this.transport != null)
            {
                this.transport.SendChannelData(this, data, offset, count);
            }
        }

        public int GetWindowSize()
        {
            int num = this.windowSize;
            return num;
        }

        public int GetWindowCount()
        {
            int num = this.Status;
            return num;
        }

        public long GetBytesRemaining()
        {
            long num = this.bytesRemaining;
            return num;
        }

        public void ConsumeBytes(int count)
        {
            this.bytesRemaining -= count;
        }

        public string GetHandle()
        {
            IEnumerable enumerable = this.statusInfo.Label;
            return (enumerable as string);
        }

        public int GetWindowStart()
        {
            int num = this.windowStart;
            return num;
        }

        public bool IsEnded()
        {
            bool flag = this.statusInfo.IsValid;
            return flag;
        }

        /// <summary>
        /// Takes effect once: the transport is detached and IsValid is set before sending, so a
        /// second call does nothing. If the transport is disconnected, the message is dropped but
        /// the channel still counts as ended.
        /// </summary>
        public void SendClose()
        {
            if (!this.statusInfo.IsValid && (this.transport != null))
            {
                SshTransport pz = this.transport;
                this.transport = null;
                this.statusInfo.IsValid = true;
                // The channel code is the only field appended to this message.
                object obj2 = SshTransport.CreateMessage(0x61);
                ((PacketBuffer) obj2).WriteUInt32(this.statusInfo.Code);
                if (pz.IsConnected())
                {
                    pz.SendPacket((PacketBuffer) obj2);
                }
            }
        }

        /// <summary>
        /// eofSent is set even when nothing was sent (no transport, or not connected), so EOF is
        /// never tried again.
        /// </summary>
        public void SendEof()
        {
            if (!this.eofSent && (this.transport != null))
            {
                object obj2 = SshTransport.CreateMessage(0x60);
                ((PacketBuffer) obj2).WriteUInt32(this.statusInfo.Code);
                if (this.transport.IsConnected())
                {
                    this.transport.SendPacket((PacketBuffer) obj2);
                }
            }
            this.eofSent = true;
        }

        public int GetStatusCode()
        {
            int num = this.statusInfo.Code;
            return num;
        }

        public int GetChannelFlags()
        {
            int num = this.channelFlags;
            return num;
        }
    }
}
