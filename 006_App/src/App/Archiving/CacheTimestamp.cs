/*
 * Records when a cache entry was created, treating ArrayUtil.mp() as a millisecond clock, since
 * both checks scale seconds by 1000. Example: a lifetime of 60 reports expired once more than
 * 60000 have elapsed.
 */
namespace App.Archiving
{
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal class CacheTimestamp
	{
		private long created;

		private int lifetime;

		public CacheTimestamp(int lifetime)
		{
			this.created = ArrayUtil.mp();
			this.lifetime = lifetime;
		}

		public bool IsExpired()
		{
			long now = ArrayUtil.mp();
			bool expired = now - this.created > lifetime * 1000;
			return expired;
		}

		public bool IsOlderThan(int seconds)
		{
			long now = ArrayUtil.mp();
			bool older = now - this.created > seconds * 1000;
			return older;
		}
	}
}
