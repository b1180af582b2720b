/*
 * A packet buffer that keeps all of PacketBuffer's reading, writing and bounds checks but encodes
 * numbers with SecondaryDataChannel, because the base constructor calls the overridden
 * CreateCodec. It also nests a plain holder for connection settings and a per-packet status
 * struct.
 */
using MelmeTro;

namespace AS2Connector34y
{
    internal sealed class StringPacketBuffer : PacketBuffer

    {
        internal StringPacketBuffer()
        {
        }

        /// <summary>
        /// Chains through the parameterless constructor so the codec exists before SetSegment runs.
        /// A range covering the whole array is used without copying; any other range is copied.
        /// </summary>
        internal StringPacketBuffer(byte[] data, int offset, int length) : this()
        {
            SetSegment(data, offset, length);
        }


        internal StringPacketBuffer(byte[] data) : this(data, 0, data.Length)
        {
        }

        protected internal override DataChannelBase CreateCodec()
        {
            object codec = new SecondaryDataChannel();
            return (DataChannelBase)codec;
        }

        internal static string JoinStrings(string[] values, char first, int second)
        {
            // Joins the values with no separator; a null entry adds nothing.
            return string.Concat(values);
        }

       internal sealed class ConnectionSettings
        {
            internal string Host;
            internal string Login;
            internal string Secret;
            internal string Subject;
            internal string Label;

            internal ConnectionSettings()
            {
            }
        }

       [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
       internal struct PacketState
        {
            internal bool IsSigned;
            internal bool IsEncrypted;
            internal bool IsCompressed;
            internal string Reason;
            internal InputStream Info;
        }
    }
}
