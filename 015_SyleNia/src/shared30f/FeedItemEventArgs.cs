/*
 * Carries a FeedItem that FeedControl has just created to ItemCreated handlers.
 */
namespace shared30f
{
	internal class FeedItemEventArgs : System.EventArgs
	{
		private FeedItem item;

		public FeedItem Item
		{
			get
			{
				return item;
			}
		}

		public FeedItemEventArgs(FeedItem a)
		{
			item = a;
		}
	}
}
