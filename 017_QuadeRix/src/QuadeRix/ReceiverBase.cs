namespace QuadeRix
{
    internal class ReceiverBase
    {
        /// <summary>
        /// Holds the GISB request handler a BusConnection6 forwards to (null after Dispose).
        /// </summary>
        internal sealed class RenderState
        {
            internal GisbRequestHandler State;
        }
    }
}
