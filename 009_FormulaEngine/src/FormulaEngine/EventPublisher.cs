/*
 * Forwards event requests to svcMgr.CacheConfig, first unwrapping the incoming item to its
 * AttributeItem through FeedItem2. The synchronous path returns the result list as an array, or
 * null. The asynchronous path stores the callback and passes this object to t, and NotifyCallback
 * hands results on to that callback. Only one callback field exists, so a second FireEventAsync
 * replaces the first.
 */
using MelmeTro;

namespace FormulaEngine
{

    internal sealed class EventPublisher : RSBEventService, IEventHandler
    {

        private FeedContext svcMgr;
        private RSBEventCallback callback;

        public EventPublisher(FeedContext svcMgr)
        {
            this.svcMgr = svcMgr;
        }

        public void FireEventAsync(string eventName, RSBItem compIn, RSBEventCallback callback)
        {
            AttributeItem context = ((FeedItem2)compIn).GetItemData();
            this.callback = callback;
            svcMgr.CacheConfig.t(eventName, context, this);
        }

        public RSBItem[] FireEventSync(string eventName, RSBItem compIn)
        {
            AttributeItem context = ((FeedItem2)compIn).GetItemData();

            ObjectList3 res = svcMgr.CacheConfig.Mx(eventName, context);

            RSBItem[] resArray = (res == null) ? null : (RSBItem[])res.ToArray(typeof(RSBItem));

            return resArray;
        }

        /// <summary>
        /// Nothing happens when no callback was stored or the result list is null.
        /// </summary>
        public void NotifyCallback(ObjectList3 res)
        {
            if ((callback != null) && (res != null))
            {
                callback.OnComplete((RSBItem[])res.ToArray(typeof(RSBItem)));
            }
        }

    }
}
