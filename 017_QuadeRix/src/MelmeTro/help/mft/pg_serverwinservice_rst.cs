namespace MelmeTro.help.mft {
    /// <summary>The Windows service help page; Hash256Algorithm keeps its running state in the holder below.</summary>
    internal sealed partial class pg_serverwinservice_rst {
        /// <summary>
        /// H is the number of buffered bytes, y the block buffer, d and Q the low and high 32 bits
        /// of the bit length, and B is set once that length overflows.
        /// </summary>
        internal sealed class HashContext {
            internal int H;
            internal byte[] y;
            internal uint d;
            internal uint Q;
            internal bool B;
        }
    }
}
