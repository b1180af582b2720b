/*
 * Forwards every item reported during a script run to an RSBCallback, wrapped in a writable
 * ItemWrapper; with a null callback items are dropped.
 */
namespace QuadeRix
{
    using MelmeTro;

    internal sealed class CallbackItemHandler : IItemReporter
    {
        private RSBCallback callback = null;

        public CallbackItemHandler(RSBCallback a)
        {
            callback = a;
        }

        public void AddItem(ScriptContext a, ChannelInfo b)
        {
            if (callback != null)
            {
                ItemWrapper item = new ItemWrapper(b);

                item.SetWritable(true);
                callback.FireItem(item);
            }
        }

        internal sealed class CachedPayload
        {
            internal byte[] Bytes;
            internal string Text;
        }
    }
}
