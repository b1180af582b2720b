/*
 * Relays script events to the request's store loader. FireEventSync returns the loader's results
 * as an RSBItem array, or null when there are none. FireEventAsync registers this object as the
 * loader's callback and forwards the results through NotifyComplete. Only the latest async
 * callback is kept, and items must be ItemWrapper instances.
 */
namespace App.Metadata
{
	using MelmeTro;

	internal sealed class EventDispatcher : RSBEventService, ResultCallback
	{
		private RequestContext context;
		private RSBEventCallback callback = null;
		
		public EventDispatcher(RequestContext context)
		{
			this.context = context;
		}

		public void FireEventAsync(string eventName, RSBItem item, RSBEventCallback callback)
		{
			RsbItem data = ((ItemWrapper)item).GetItemData();
			this.callback = callback;
			context.storeLoader.RaiseAsync(eventName, data, this);
		}

		public RSBItem[] FireEventSync(string eventName, RSBItem item)
		{
			RsbItem data = ((ItemWrapper)item).GetItemData();
			ObjectList results = context.storeLoader.RaiseSync(eventName, data);
			return results == null ? null : (RSBItem[])results.ToArray(typeof(RSBItem));
		}

		public void NotifyComplete(ObjectList items)
		{
			if (callback != null && items != null)
			{
				callback.OnComplete((RSBItem[])items.ToArray(typeof(RSBItem)));
			}
		}
	}
}
