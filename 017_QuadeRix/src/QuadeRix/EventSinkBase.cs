#pragma warning disable 1591

namespace QuadeRix
{
    internal abstract class EventSinkBase:IRecordBatchReader
{
        /// <summary>
        /// Auto layout lets the runtime reorder these fields, so this struct must not be handed to
        /// native code that expects a fixed field order.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct ConnectionState2 {
            internal bool IsActive;
            internal ElementList Session;
            internal PgpClient Status;
            internal bool IsSecure;
        }
        /// <summary>
        /// Protected, so only derived sinks construct it.
        /// </summary>
        protected EventSinkBase() {
        }
        public virtual void OnRecordReceived(string record, int index, string value) {  }
        public virtual void OnStatusCodeChanged(int statusCode) {
        }
        public virtual void OnErrorReported(int code, string message) {
        }
        public virtual void OnListUpdated(string name, string value, string[] items) {
        }
        public virtual void OnSessionAssigned(int sessionId, string sessionName) {
        }
        public virtual void OnTimeoutElapsed(long elapsed, int timeout) {
        }
        public virtual void OnPayloadReceived(byte[] data, string name, string type, string encoding, bool[] flags) {  }
        public virtual void OnNameResolved(string name) {
        }
        public virtual void OnRetryScheduled(int attempt) {
        }
        public virtual void OnWarningRaised(string message) {
        }
        /// <summary>
        /// Like every handler here, the body is empty, so overrides need not call the base method.
        /// </summary>
        public virtual void OnProgressChanged(int direction, long bytesTransferred, int percentDone) {  }
}
}

#pragma warning restore 1591
