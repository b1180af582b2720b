/*
 * Gives IRecordSink an empty default for each of the seven callbacks here, so a subclass overrides
 * only the events it needs and the rest are ignored. The constructor is protected, so only
 * subclasses can create instances.
 */
namespace QuadeRix
{
    internal abstract class EventSinkBase4 : IRecordSink
    {
        public virtual void OnMessageSent(string name, int code, string text)
        {
        }

        public virtual void OnStatusChanged(int status)
        {
        }

        public virtual void OnErrorReceived(int code, string description)
        {
        }

        public virtual void OnLoginFailed(string reason)
        {
        }

        public virtual void OnResponseReceived(int code, string text)
        {
        }

        public virtual void OnTimeout(int seconds)
        {
        }

        public virtual void OnDataReceived(int direction, long position, int count)
        {
        }

        protected EventSinkBase4()
        {
        }
    }
}
