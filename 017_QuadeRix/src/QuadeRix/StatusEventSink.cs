/*
 * Provides an IPayloadSink with twelve virtual handlers that all have empty bodies. A concrete
 * subclass overrides just the callbacks it cares about and inherits a no-op for the rest.
 */
namespace QuadeRix {
    internal abstract class StatusEventSink : IPayloadSink {
        public virtual void OnFileData(byte[] data) {
        }

        public virtual void OnCodeChanged(int code, string text) {
        }

        public virtual void OnItemAdded(string name, int index, string value) {
        }

        public virtual void OnResultSet(int code, string text) {
        }

        public virtual void OnPathChanged(string path) {
        }

        public virtual void OnErrorRaised(int code, string text) {
        }

        public virtual void OnNamedValueSet(string name, string value) {
        }

        public virtual void OnLabelChanged(string label) {
        }

        public virtual void OnFlagsUpdated(string name, bool[] flags) {
        }

        /// <summary>
        /// Takes five strings and a flag in a single call; the base body ignores all of them.
        /// </summary>
        public virtual void OnSessionUpdated(string first, string second, string third, string fourth, string fifth, bool flag) {
        }

        public virtual void OnOpened(string name) {
        }

        public virtual void OnItemRemoved(string name, int index, string value) {
        }

        /// <summary>
        /// Protected, and the class is abstract, so instances exist only as subclasses.
        /// </summary>
        protected StatusEventSink() {
        }
    }
}
