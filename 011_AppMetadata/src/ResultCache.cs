/*
 * Holds row lists and first rows keyed by table, alias and key, and records its creation time so
 * that callers can test its age with IsExpired.
 */
using MelmeTro;

namespace App.Metadata
{
	sealed class ResultCache
	{
		public ItemMap<string, ItemList<RSBItem>> tableRows = new ItemMap<string, ItemList<RSBItem>>();
		public ItemMap<string, ItemList<RSBItem>> aliasRows = new ItemMap<string, ItemList<RSBItem>>();
		public ItemMap<string, RSBItem> tableFirstRow = new ItemMap<string, RSBItem>();
		public ItemMap<string, RSBItem> aliasFirstRow = new ItemMap<string, RSBItem>();
		public ItemMap<string, RSBItem> keyRows = new ItemMap<string, RSBItem>();
		public ItemMap<string, RSBItem> keyFirstRow = new ItemMap<string, RSBItem>();

		public bool IsExpired(int seconds)
		{
			long elapsed = TimeUtil2.GetUnixMilliseconds() - createdAt;

			// Example: IsExpired(60) becomes true once more than 60000 ms have passed since
			// construction; at exactly 60000 ms it is still false.
			bool expired = ((elapsed) > (seconds * 1000));

			return expired;
		}

		private long createdAt = TimeUtil2.GetUnixMilliseconds();
	}

}
