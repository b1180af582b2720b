/*
 * Supplies an IBlobSink whose six handlers all have empty bodies, so a subclass overrides only the
 * events it needs. FtpSession takes an IBlobSink as its listener and forwards each Notify call to
 * the handler with the matching name.
 */
namespace QuadeRix {
    internal abstract class ConnectionEventSink : IBlobSink {
        public virtual void OnItemSet(string name, int index, string value) {
        }

        public virtual void OnFlagsChanged(string name, int index, bool[] flags) {
        }

        public virtual void OnBlobStored(string name, byte[] data, bool last) {
        }

        public virtual void OnValueChanged(string name, int index, string value) {
        }

        public virtual void OnNameChanged(string name, int index, string value) {
        }

        public virtual void OnClosed(string name) {
        }

        protected ConnectionEventSink() {
        }

        internal sealed class HandlerState {
            internal BitBuffer target;

            internal HandlerState() {
            }
        }
    }
}
