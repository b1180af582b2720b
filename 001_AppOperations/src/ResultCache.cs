/*
 * Groups six string-keyed lookups of RSBItem values with their creation time, so callers can test
 * whether the cached contents have aged out.
 */
namespace App.Operations
{
	internal sealed class ResultCache
	{
		public Lookup<string, ItemList<MelmeTro.RSBItem>> RowsByTable = new Lookup<string, ItemList<MelmeTro.RSBItem>>();

		public Lookup<string, ItemList<MelmeTro.RSBItem>> RowsByAlias = new Lookup<string, ItemList<MelmeTro.RSBItem>>();

		public Lookup<string, MelmeTro.RSBItem> ItemsByTable = new Lookup<string, MelmeTro.RSBItem>();

		public Lookup<string, MelmeTro.RSBItem> ItemsByAlias = new Lookup<string, MelmeTro.RSBItem>();

		public Lookup<string, MelmeTro.RSBItem> ItemsByKey = new Lookup<string, MelmeTro.RSBItem>();

		public Lookup<string, MelmeTro.RSBItem> ItemsByName = new Lookup<string, MelmeTro.RSBItem>();

		private long createdAt = Clock.CurrentUnixMillis();

		/// <summary>
		/// The comparison is strict: with seconds = 30, 30000 ms elapsed is not expired but 30001
		/// ms is. The long casts stop seconds * 1000 from overflowing int.
		/// </summary>
		public bool IsExpired(int seconds)
		{
			long num = Clock.CurrentUnixMillis() - this.createdAt;
			return num > (long)seconds * (long)1000;
		}
	}
}
