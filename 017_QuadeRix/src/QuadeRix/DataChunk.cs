/*
 * Holds one recorded piece of socket traffic: its bytes and a kind code, 1 for received data and 2
 * for sent data, as ChunkReader assigns them.
 */
using System.Runtime.InteropServices;

namespace QuadeRix {
    internal sealed class DataChunk {
        internal const int KindEndReceive = 1;
        internal const int KindEndSend = 2;
        internal int Kind;
        internal byte[] Data;
        internal DataChunk(int a, byte[] b) {
            Kind = a;
            Data = b;
        }
        
        [StructLayout(LayoutKind.Auto)]
        internal struct Slot {
            internal MimeMessage Value;
        }
    }
}
