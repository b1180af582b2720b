/*
 * Packet buffer that differs from its base only in encoding integers through a CommandAdapter
 * codec, which the base constructor's call to CreateCodec creates before any data is set.
 */
using System;

namespace QuadeRix
{
    /// <summary>
    /// Represents a packet.
    /// </summary>
    /// <invariant>this.Buffer != null</invariant>
    /// <invariant>this.Length >= 0</invariant>
    /// <invariant>this.Position >= 0</invariant>
    internal sealed class ExtendedPacketBuffer : PacketBuffer3
    {
        #region Constructors

        internal ExtendedPacketBuffer() : base()
        {
        }

        internal ExtendedPacketBuffer(byte[] buffer, int offset, int count) : this()
        {
            // When offset is 0 and count spans the whole array, the caller's array itself becomes
            // the packet's storage.
            this.SetSegment(buffer, offset, count);
        }

        internal ExtendedPacketBuffer(byte[] buffer) : this(buffer, 0, buffer.Length)
        {
        }

        /// <summary>
        /// Length stays at size here, whereas the base constructor taking a size resets it to 0.
        /// </summary>
        internal ExtendedPacketBuffer(int size) : this(new byte[size])
        {
        }

        #endregion Constructors

        #region Protected methods

        protected internal override StreamAdapterBase CreateCodec()
        {
            return new CommandAdapter() as StreamAdapterBase;
        }

        #endregion Protected methods
    }
}
