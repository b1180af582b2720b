/*
 * Gives the notifier callbacks empty virtual bodies so that a subclass overrides only the events
 * it cares about.
 */
namespace QuadeRix {
    /// <summary>
    /// No member is abstract, so a subclass compiles with no overrides, and any event it does not
    /// override is silently ignored.
    /// </summary>
    internal abstract class MelmeTroEventListener : IPublicEventNotifier {
        
        public virtual void OnStatusChanged(string name, string status) {
        }
        
        public virtual void OnNotificationReceived(string name, string notification) {
        }
        
        public virtual void OnFlagsUpdated(string name, string value, bool[] flags) {
        }
        
        public virtual void OnErrorReported(int code, string message) {
        }
        
        public virtual void OnTopicPublished(string topic, string name, string value) {
        }
        
        public virtual void OnMessageReceived(string name, string message) {
        }
        
        public virtual void OnPayloadReceived(byte[] payload, string name, string contentType, string source, bool[] flags) {
        }
        
        /// <summary>
        /// An override that releases resources here is only notified, because the default body does
        /// nothing.
        /// </summary>
        public virtual void OnDisconnected(string reason) {
        }
    }
}
