/*
 * Provides a base class of callback methods, each an empty virtual method, so a subclass overrides
 * only the callbacks it needs and every other call does nothing.
 */
namespace QuadeRix
{

    /// <summary>
    /// Because the class is abstract, it must be subclassed before use; a subclass that overrides
    /// nothing still compiles and simply discards every call.
    /// </summary>
    internal abstract class BusMessageHandler4 : IStatementWriter
    {
        public virtual void OnSessionMessage(int code, string message)
        {
        }

        public virtual void OnRequestReceived(string name, int id, string data)
        {
        }

        public virtual void OnStatusUpdate(int code, string status)
        {
        }

        public virtual void OnCodeReceived(int code)
        {
        }

        public virtual void OnErrorReceived(int code, string message)
        {
        }

        public virtual void OnDocumentPublished(string first, string second, string third, string fourth)
        {
        }

        public virtual void OnSubscribed(string first, string second)
        {
        }

        public virtual void OnUnsubscribed(string first, string second)
        {
        }

        public virtual void OnFlagsUpdated(string name, bool[] flags)
        {
        }

        public virtual void OnRecordChanged(string first, string second, string third, string fourth, string fifth, bool flag)
        {
        }

        public virtual void OnCountChanged(int count)
        {
        }

        public virtual void OnItemAdded(string name, int id, string data)
        {
        }

        /// <summary>
        /// The base method does nothing with the block, so an override that needs the bytes must
        /// handle them itself.
        /// </summary>
        public virtual void OnBlockReceived(int id, long offset, int length, byte[] data)
        {
        }
    }
}
