/*
 * Supplies a do-nothing base for IMetricsSink, so a subclass overrides only the callbacks it needs
 * and inherits empty handlers for the rest.
 */
namespace QuadeRix
{
    /// <summary>
    /// Marked abstract only to block direct instances, since every member here is an empty virtual
    /// method rather than an abstract one.
    /// </summary>
    internal abstract class ConnectionListener : IMetricsSink
    {
        public virtual void OnNotify(int code, string message)
        {
        }

        public virtual void OnData(byte[] data)
        {
        }

        public virtual void OnRecord(byte[] data, string name, string value, string type, bool[] flags)
        {
        }

        public virtual void OnWarning(string message)
        {
        }

        public virtual void OnInfo(string message)
        {
        }

        public virtual void OnProgress(int current, string message, int total)
        {
        }
    }
}
