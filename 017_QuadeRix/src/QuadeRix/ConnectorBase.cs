/*
 * Implements IEventRouteSink with empty virtual handlers, so a subclass overrides only the
 * notifications it needs and all other callbacks do nothing.
 */
namespace QuadeRix
{
    internal abstract class ConnectorBase : IEventRouteSink
    {
        public virtual void NotifyStatus(int code, string message)
        {
        }

        /// <summary>
        /// Because the base body is empty, the array and every argument go unused here; a subclass
        /// that handles binary data must override this.
        /// </summary>
        public virtual void NotifyBinaryPayload(byte[] data, string name, string contentType, string target, bool[] flags)
        {
        }

        public virtual void NotifyMessage(string message)
        {
        }

        public virtual void NotifyRecordUpdate(string table, string key, string field, string value, int index)
        {
        }

        public virtual void NotifyWarning(string message)
        {
        }
    }
}
