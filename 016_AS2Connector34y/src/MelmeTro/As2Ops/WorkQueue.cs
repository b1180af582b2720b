/*
 * Runs queued work items on a fixed number of threads that all drain one shared queue. Execute
 * enqueues an item under the queue lock and wakes waiting workers. Finish posts one NO_MORE_WORK
 * marker per thread, and IsDone reports whether every thread has exited, posting extra markers
 * while threads remain.
 */
using System;
using System.Collections;
using System.Threading;
using MelmeTro;

namespace MelmeTro.As2Ops {
public class WorkQueue
{
    public static object NO_MORE_WORK = new object();

    private int nThreads;
    private Thread[] threads;
    /// <summary>
    /// Static so PoolWorker reaches it without a WorkQueue reference; every constructor assigns a
    /// new Queue.
    /// </summary>
    private static Queue queue;
	
    public WorkQueue(int nThreads)
    {
		this.nThreads					= nThreads;
        queue							= new Queue();
        threads							= new Thread[nThreads];

        for (int i=0; i<nThreads; i++) {
            PoolWorker worker			= new PoolWorker();
			threads[i]					= new Thread(new ThreadStart(worker.Run));
			threads[i].Start();
        }
    }

	public void Execute(Object r)
	{
		lock (queue) {
			queue.Enqueue(r);
			CPlatform.NotifyAll(queue);
		}
	}

	public void Finish()
	{
		for (int i=0; i<threads.Length; i++) {
			Execute(NO_MORE_WORK);
		}
	}

	public Boolean IsDone() {
		for (int i=0; i<threads.Length; i++) {
			if (threads[i].IsAlive) {
				// A worker that has taken a marker only breaks on its next pass, after waiting for
				// a non-empty queue, so an empty queue gets another marker.
				if (queue.Count == 0) {
					Execute(NO_MORE_WORK);
				}
				return false;
			}
		}
		return true;
	}

    private sealed class PoolWorker
    {
        public void Run()
        {
			Object r					= null;
			while (true) {
				lock (WorkQueue.queue) {
					while (WorkQueue.queue.Count == 0) {
						try {
							// The 100 ms timeout makes the worker recheck the count, so a missed
							// pulse only delays it.
							CPlatform.Wait(WorkQueue.queue, 100);
						} catch (Exception) {
						}
					}
					// The test applies to the item taken on the previous pass, so a worker runs
					// nothing after taking the marker.
					if (r == NO_MORE_WORK) {
						break;
					}
					r					= WorkQueue.queue.Dequeue();
				}
				try {
					if ( r is Runnable ) {
						((Runnable) r).Run();
					}
				} catch (Exception) {
					//do nothing
				}
			}
        }
    }
}
}
