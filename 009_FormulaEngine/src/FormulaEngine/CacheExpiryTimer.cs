/*
 * Runs a thread-pool timer that, once started, wakes at once and then every 15000 ms to ask the
 * owning registry to invalidate each table whose cache entry has outlived its own timeout. The
 * registry starts the timer whenever it adds an entry and stops it when it resets. Start does
 * nothing while a timer exists, and Stop clears the field so a later Start creates a new timer.
 */
using System.Threading;

namespace FormulaEngine
{
    /// <summary>
    /// Periodically drops expired tables from a cache registry.
    /// </summary>
    internal class CacheExpiryTimer
    {
        private CacheRegistry registry;
        private Timer timer = null;

        public CacheExpiryTimer(CacheRegistry registry)
        {
            this.registry = registry;
        }

        public void Start()
        {
            if (this.timer == null)
                this.timer = new Timer(new TimerCallback(this.OnTick), null, 0, 15000);
        }

        private void RemoveExpired()
        {
            // GetKeys builds a new array, so Invalidate can remove entries while this loop runs
            // without changing what it walks over.
            string[] keys = registry.GetKeys();
            foreach (string key in keys)
            {
                CacheEntry entry = registry.GetEntry(key);
                if (entry != null && entry.IsExpired())
                    registry.Invalidate(key);
            }
        }

        public void Stop()
        {
            if (this.timer != null)
                this.timer.Dispose();
            this.timer = null;
        }

        private void OnTick(object state)
        {
            this.RemoveExpired();
        }
    }
}
