/*
 * Adds disposal to SyncBase objects: Dispose, called directly or by the finalizer, passes true to
 * the overridable DisposeCore the first time, then marks the object disposed.
 */
using App.Archiving;

namespace App.Archiving
{
    internal class DisposableSync : SyncBase, System.IDisposable
    {
        protected internal DisposableSync(object syncRoot) : base(syncRoot)
        {
        }
        ~DisposableSync()
        {
            try
            {
                Dispose();
            }
            catch
            {
            }
        }
        public void Dispose()
        {
            try
            {
                // Later calls pass false because IsDisposed is set in the finally block, even when
                // DisposeCore throws.
                DisposeCore(!IsDisposed);
            }
            finally
            {
                IsDisposed = true;
                System.GC.SuppressFinalize(this);
            }
        }
        public virtual void DisposeCore(bool disposing)
        {
        }
    }

}
