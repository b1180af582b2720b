/*
 * Hands each item to an RSBCallback through FireItem, wrapped in an ItemWrapper marked writable;
 * with a null callback, items are silently ignored.
 */
using MelmeTro;

namespace App.Metadata {
    internal sealed class CallbackItemWriter: IItemWriter {
        private MelmeTro.RSBCallback callback = null;

        public CallbackItemWriter(MelmeTro.RSBCallback callback) {
            this.callback = callback;
        }

        public void WriteItem(RequestContext context, RsbItem item) {
            bool noCallback = this.callback == null;
            if (!noCallback) {
                ItemWrapper wrapper = new ItemWrapper (item);
                wrapper.SetWritable (true);
                this.callback.FireItem (wrapper);
            }
        }
    }
}
