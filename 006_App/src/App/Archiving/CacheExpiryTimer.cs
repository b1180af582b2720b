/*
 * Periodically sweeps a QueryCacheManager's cached tables and invalidates those whose lifetime has
 * passed. Start creates a System.Threading.Timer that fires on a thread-pool thread at once and
 * then every 15 seconds. Stop disposes the timer, so a later Start creates a fresh one.
 */
namespace App.Archiving
{
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Threading;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal class CacheExpiryTimer
	{
		private QueryCacheManager manager;

		private System.Threading.Timer timer = null;

		public CacheExpiryTimer(QueryCacheManager manager)
		{
			this.manager = manager;
		}

		public void Start()
		{
			// A second Start while a timer exists does nothing, so repeated registrations keep a
			// single sweep schedule.
			bool running = this.timer != null;
			if (!running)
			{
				this.timer = new System.Threading.Timer(OnTick, null, 0, 15000);
			}
		}

		private void CheckExpired()
		{
			string[] names = manager.GetCachedNames();
			for (int i = 0; i < names.Length; i++)
			{
				string name = names[i];
				// The name list is a copy taken before the loop, so a name dropped in between
				// returns null and is skipped.
				CacheTimestamp entry = manager.GetEntry(name);
				if (entry == null)
				{
					continue;
				}
				bool expired = entry.IsExpired();
				if (expired)
				{
					manager.Invalidate(name);
				}
			}
		}

		public void Stop()
		{
			bool running = this.timer != null;
			if (running)
			{
				this.timer.Dispose();
			}
			this.timer = null;
		}

		private void OnTick(object state)
		{
			CheckExpired();
		}
	}
}
