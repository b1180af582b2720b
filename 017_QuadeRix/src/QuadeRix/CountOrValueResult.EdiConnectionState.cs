namespace QuadeRix
{
    internal sealed partial class CountOrValueResult
    {
        /// <summary>
        /// An EdiConnection2's state: the connector it wraps and the listener its events go
        /// to. A value type, so the connection's field needs no allocation.
        /// </summary>
        internal struct EdiConnectionState
        {
            internal EdiConnector Connector;
            internal IRequestWriter Listener;
        }
    }
}
