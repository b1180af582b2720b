/*
 * Wraps a ReaderWriterLock in paired acquire and release calls for read and write access. Each
 * acquire waits up to 1000 ms and throws ApplicationException on timeout.
 */
using System.Threading;
namespace QuadeRix {
	internal class SyncLock {
		private ReaderWriterLock rwLock=new ReaderWriterLock();
		public SyncLock(){
			rwLock=new ReaderWriterLock();
		}
		public void AcquireReadLock(){
			rwLock.AcquireReaderLock(1000);
		}
		public void ReleaseReadLock(){
			rwLock.ReleaseReaderLock();
		}
		public void AcquireWriteLock(){
			rwLock.AcquireWriterLock(1000);
		}
		public void ReleaseWriteLock(){
			rwLock.ReleaseWriterLock();
		}
	}
}
