/*
 * Encodes and decodes a two-part element made of AlgorithmWriter followed by OptionsWriter. Encode
 * puts both parts into a fresh BerReader, sets its length from th and appends the chunk to the
 * caller's writer. Decode reads the parts in the same order and returns early with the current
 * offset when a part's a flag is false. A gated helper sets an integer socket option, and two
 * nested holders carry connection fields and a byte array with its length.
 */
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace HttpOpsl
{
    internal sealed class SocketOptionsCodec : AsnElement
    {
        internal Asn1Container AlgorithmWriter = new Asn1Container();
        internal AsnVersion OptionsWriter = new AsnVersion();

        public SocketOptionsCodec()
        {
            this.th = 48;
        }

        public override void Encode(BerReader obj)
        {
            BerReader biVar = new BerReader();
            this.AlgorithmWriter.Encode(biVar);
            this.OptionsWriter.Encode(biVar);
            biVar.SetLength(this.th);
            obj.WriteEncodedChunk(biVar.EncodeChunk());
        }

        protected internal override int Decode(byte[] buffer, int offset)
        {
            offset = this.AlgorithmWriter.x(buffer, offset);
            if (!this.AlgorithmWriter.a)
                return offset;
            offset = this.OptionsWriter.x(buffer, offset);
            if (!this.OptionsWriter.a)
                return offset;
            offset = this.j(buffer, offset);
            return offset;
        }

        internal static void ApplySocketOption<T0>(
          T0 s,
          SocketOptionLevel l,
          SocketOptionName o,
          int value,
          char a,
          int b) where T0 : Socket
        {
            // The option is applied only when b XOR a is 98. Otherwise the call does nothing, and
            // the socket keeps its current setting.
            if ((b ^ a) - 98 == 0)
                s.SetSocketOption(l, o, value);
        }

        internal sealed class ConnectionState
        {
            internal int RetryCount;
            internal bool IsClosed;
            internal bool IsSecure;
            internal string HostName;
            internal string Path;
            internal StreamAdapter LocalEndpoint;
            internal StreamAdapter RemoteEndpoint;
            internal bool IsConnected;
            internal bool IsReading;
            internal long ByteCount;
            internal int Port;
            internal bool IsWriting;
            internal bool HasError;
            internal gc Owner;
            internal bool IsReady;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct SizedBuffer
        {
            internal byte[] Data;
            internal int Length;
        }
    }
}
