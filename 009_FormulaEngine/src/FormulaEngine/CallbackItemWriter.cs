/*
 * Passes each produced item to a callback, wrapped as a writable FeedItem2. With a null callback,
 * items are dropped.
 */
namespace FormulaEngine
{
	internal sealed class CallbackItemWriter : IFeedHost
	{

		private MelmeTro.RSBCallback callback = null;

		public CallbackItemWriter(MelmeTro.RSBCallback callback)
		{
			this.callback = callback;
		}

		public void WriteItem(FeedContext context, AttributeItem item)
		{
			if (this.callback != null)
			{
				FeedItem2 dataRow = new FeedItem2(item);
				dataRow.SetWritable(true);
				this.callback.FireItem(dataRow);
			}
		}
	}
}
