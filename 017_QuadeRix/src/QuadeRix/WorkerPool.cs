using System;
using System.Collections;
using System.Threading;

namespace QuadeRix
{
	public class WorkerPool
	{
		private sealed class Worker
		{
			private Queue queue;

			public Worker(Queue source)
			{
				this.queue = source;
			}

			public void Run()
			{
				object item = null;
				while (true)
				{
					lock (this.queue)
					{
						while (this.queue.Count == 0)
						{
							try
							{
								QueueHelper.CloseWithTimeout(this.queue, 100);
							}
							catch (Exception)
							{}
						}

						if (item == WorkerPool.StopSignal)
						{
							return;
						}
						if (this.queue.Count > 0)
						{
							item = this.queue.Dequeue();
						}
					}

					try
					{
						if (null != item && item is IDisposableSink)
							((IDisposableSink)item).Send();
					} 
					catch (Exception) {}
				}
			}
		}

		private int size;

		private Queue queue;

		private SessionHeader.ThreadHolder threads;

		public static object StopSignal = new object();

		public WorkerPool(int count)
		{
			this.size = count;

			this.queue = new Queue();

			this.threads.Threads = new Thread[count];

			for (int i = 0; i < count; i++)
			{
				Worker part = new Worker(this.queue);

				this.threads.Threads[i] = new Thread(new ThreadStart(part.Run));

				this.threads.Threads[i].Start();
			}
		}

		public void Enqueue(object item)
		{
			Queue queue = this.queue;
			lock (queue)
			{

				this.queue.Enqueue(item);

				QueueHelper.Close(this.queue);
			}
		}

		public void StopAll()
		{
			for (int i = 0; i < this.threads.Threads.Length; i++)
			{
				this.Enqueue(StopSignal);
			}
		}

		public bool IsIdle() 
		{
			for (int i = 0; i < this.threads.Threads.Length; i++)
			{
				if(this.threads.Threads[i].IsAlive) 
				{
					if(queue.Count == 0)
					{
						Enqueue(StopSignal);
					}
					return false;
				}
			}
			return true;
		}
	}
}
