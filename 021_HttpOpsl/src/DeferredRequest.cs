/*
 * Holds at most one pending callback for a ProxyConnection and runs it later. Each Queue method
 * stores an operation code in record.Flags along with its arguments. Dispatch then takes the
 * owner's lock, reads the code, resets it to zero and calls the matching connection method.
 */
using System.Threading;

namespace HttpOpsl
{
    internal sealed class DeferredRequest
    {
        private ProxyConnection connection;
        private object syncRoot;
        private HttpOpsException error;
        private object state;
        private string target;
        private string message;
        private bool[] flags;
        /// <summary>
        /// Only Flags in this record acts as the pending code, and zero means idle. With a single
        /// record, queuing again before Dispatch replaces the earlier code, and fields the new call
        /// does not set keep their old values.
        /// </summary>
        private CertCipherNameResolver.CipherRecord record = new CertCipherNameResolver.CipherRecord();
        /// <summary>
        /// Locking on the owner's object makes Dispatch run one at a time with the connection's own
        /// locked work.
        /// </summary>
        internal DeferredRequest(ProxyConnection owner) { connection = owner; syncRoot = owner.syncRoot; }
        internal void QueueCancel(HttpOpsException failure) { record.Flags = 4; error = failure; }
        internal void QueueNotify(string text, HttpOpsException failure) { record.Flags = 7; record.Name = text; error = failure; }
        internal void QueueDrain(HttpOpsException failure) { record.Flags = 5; error = failure; }
        internal void QueueSend(byte[] data, string destination, string label, string text, bool[] options) { record.Flags = 3; record.Data = data; target = destination; record.Label = label; message = text; flags = options; }
        internal void QueueMessage(string text) { record.Flags = 2; message = text; }
        /// <summary>
        /// Besides setting code 8, which Dispatch routes to OnSslHandshakeResult, this clears state
        /// and Tag.
        /// </summary>
        internal void QueueRelease(HttpOpsException failure) { record.Flags = 8; error = failure; state = null; record.Tag = null; }
        internal void Dispatch()
        {
            int operation;
            Monitor.Enter(syncRoot);
            try
            {
                operation = this.record.Flags;
                // Clearing before the callback lets the callback queue a new operation, since the
                // monitor is reentrant on this thread, without it being wiped. An unknown code is
                // simply dropped.
                this.record.Flags = 0;
                switch (operation)
                {
                    case 2:
                        connection.SendStatusMessage(message);
                        break;
                    case 3:
                        connection.QueueReceive(this.record.Data, target, this.record.Label, message, flags);
                        break;
                    case 6:
                        connection.OnSslFailed(error, state, this.record.Tag);
                        break;
                    case 8:
                        connection.OnSslHandshakeResult(error);
                        break;
                    case 4:
                        connection.CompleteOperation(error);
                        break;
                    case 7:
                        connection.NotifyStatus(this.record.Name, error);
                        break;
                    case 5:
                        connection.OnDisconnect(error);
                        break;
                }
                NetworkHelpers.EnsureNotNull(syncRoot);
            }
            finally
            {
                Monitor.Exit(syncRoot);
            }
        }
        /// <summary>
        /// Reads the code without taking syncRoot.
        /// </summary>
        internal bool IsIdle()
        {
            bool idle = this.record.Flags == 0;
            return idle;
        }
    }
}
