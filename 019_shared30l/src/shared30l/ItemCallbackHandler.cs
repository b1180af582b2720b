/*
 * Forwards each item the session applies to an RSBCallback, wrapped in an RssItemWrapper that is
 * marked active; when the callback is null, items are ignored.
 */
using MelmeTro;

namespace shared30l
{
    internal sealed class ItemCallbackHandler : IApplier
    {
        private RSBCallback callback = null;
        public ItemCallbackHandler(RSBCallback callback)
        {
            this.callback = callback;
        }
        public void Apply(QuerySession session, ItemAttributes item)
        {
            RssItemWrapper a;
            bool b = (object)this.callback == null;
            if (!b)
            {
                a = new RssItemWrapper(item);
                a.SetActive(true);
                this.callback.FireItem((RSBItem)a);
            }
        }
    }
}
