/*
 * Adapts feed items to a callback: each item reaching OnItem is wrapped as a writable RssBusItem
 * and passed to FireItem, unless no callback was given.
 */
using System.Web;
using System.Web.Caching;
using MelmeTro;

namespace EltaFen
{
  internal sealed class FeedItemHandler : FeedBase
  {
    NodeCursor.CallbackHolder holder;

    public FeedItemHandler(RSBCallback b) {
      holder = new NodeCursor.CallbackHolder();
      holder.Callback = null;
      holder.Callback = b;
    }
    public void OnItem(BusContext b, FeedData d)
    {
      if (holder.Callback != null)
      {
        RssBusItem item = new RssBusItem(d);
        item.SetWritable(true);
        holder.Callback.FireItem(item);
      }
    }

  }
}
