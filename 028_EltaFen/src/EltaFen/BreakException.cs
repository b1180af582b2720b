/*
 * Defines the exception raised when rsb:break appears outside a loop or call. It is tagged
 * "rsb:break" and located at the offending config node. The file also holds a generic accessor for
 * the encoded bytes of an ASN.1 value and a nested mutable record of decoding position, dimensions
 * and tables.
 */
using System;
using System.Security.Cryptography;

namespace EltaFen {
  internal sealed class BreakException : LocatedRsbException {
    internal BreakException(ConfigNode node) : base("rsb:break", "rsb:break can only be used within a loop or call.", node) {
    }
    /// <summary>
    /// The type parameter accepts any AsnEncodedData subtype, so callers read RawData without first
    /// casting to the base type.
    /// </summary>
    internal static byte[] GetRawData<T0>(T0 data, short check1, int check2) where T0 : AsnEncodedData {
      return data.RawData;
    }
    internal sealed class DecodeState {
      internal int Depth;
      internal long Offset;
      internal Ly Source;
      internal int Count;
      internal int Flags;
      internal int Index;
      internal short Width;
      internal short Height;
      internal short Kind;
      internal SocketIoHelper Table;
      internal OutputSink.Segment[,] Segments;
      internal int[,] Indices;
      internal LN Parent;
      internal int Version;
      internal DecodeState() {
      }
    }
  }

}
