namespace QuadeRix {
    /// <summary>
    /// Holds the state record of an OpenPGP packet.
    /// </summary>
    internal class ConnectBase {
        /// <summary>
        /// A packet's tag (Position), its mode (Limit: 0 idle, 1 to be rebuilt, 2 to be parsed),
        /// whether it is a signature subpacket (IsReady) and whether that subpacket is critical
        /// (IsOpen).
        /// </summary>
        internal sealed class ConnectionState2 {
            internal int Position;
            internal int Limit;
            internal bool IsReady;
            internal bool IsOpen;
        }
    }
}
