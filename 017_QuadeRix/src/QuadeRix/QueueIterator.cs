using System;
using System.Collections.Generic;
using System.Collections;
using MelmeTro;
namespace QuadeRix
{
	/// <summary>
	/// Internal use RSS Connect RSBIterator implementation.
	/// 
	/// This class wraps an operation iterator for streaming item use.
	/// </summary>
	/// 
	internal sealed class QueueIterator : RSBIterator, IEnumerable<RSBItem>, IEnumerable
	{
		private RssOperationIterator queue = null;

		#region Builders
		/// <summary>
		/// Create an iterator for an operation given by name.
		/// </summary>
		/// <param name="owner">Owning operation context.</param>
		/// <param name="action">Name of the operation.</param>
		/// <param name="item">Input item of the operation.</param>
		/// 
		public QueueIterator(OperationContext owner,string action,RSBItem item)
		{
			this.queue = new RssOperationIterator(owner,action,item);
		}

		/// <summary>
		/// Create an iterator for an operation.
		/// </summary>
		/// <param name="owner">Owning operation context.</param>
		/// <param name="action">Operation to run.</param>
		/// <param name="item">Input item of the operation.</param>
		/// 
		public QueueIterator(OperationContext owner,RSBOperation action,RSBItem item)
		{
			this.queue = new RssOperationIterator(owner,action,item);
		}
		#endregion

		#region Queue Control
		/// <summary>
		/// Fetch the amount of allowable items to be contained in the 
		/// send queue.
		/// </summary>
		/// <returns>Number of items that may be in the queue before
		/// a policy decision is made.</returns>
		/// 
		public int GetQueueSize()
		{
			int queueSize = this.queue.GetQueueSize();
			return queueSize;
		}

		/// <summary>
		/// Set the queue size for the iterator.
		/// </summary>
		/// <param name="queueSize">New queue size for the iterator.</param>
		/// 
		public void SetQueueSize(int queueSize)
		{
			this.queue.SetQueueSize(queueSize);
		}

		/// <summary>
		/// Retrieve the overflow policy for the queue.
		/// </summary>
		/// <returns>Value of the overflow policy.</returns>
		/// 
		public int GetOverflowPolicy()
		{
			int policy = this.queue.GetOverflowPolicy();
			return policy;
		}

		/// <summary>
		/// Set the overflow policy for the queue.
		/// </summary>
		/// <param name="policy">Value to adjust the overflow poilicy.</param>
		/// 
		public void SetOverflowPolicy(int policy)
		{
			this.queue.SetOverflowPolicy(policy);
		}

		/// <summary>
		/// Retrieve the maximum amount of time to wait until the overflow policy 
		/// is applied.
		/// </summary>
		/// <returns>Number of seconds to wait.</returns>
		/// 
		public int GetTimeout()
		{
			int timeout = this.queue.GetTimeoutSeconds();
			return timeout;
		}

		/// <summary>
		/// Change the timeout that data will wait before the overflow policy 
		/// is applied.
		/// </summary>
		/// <param name="sec">Value to represent the overflow timeout.</param>
		/// 
		public void SetTimeout(int sec)
		{
			this.queue.SetTimeoutSeconds(sec);
		}
		#endregion

		#region Accessors
		/// <summary>
		/// Retrieve the underlying operation iterator.
		/// </summary>
		/// <returns>Underlying operation iterator.</returns>
		/// 
		public RssOperationIterator GetQueue()
		{
			return this.queue;
		}
		#endregion

		#region Enumeration API
		/// <summary>
		/// Determine if the iterator is ready to send the next value.
		/// </summary>
		/// <returns>True if the next call to Next is safe; else false.</returns>
		/// 
		public bool HasNext()
		{
			bool ready = this.queue.WaitForItem(-1);
			return ready;
		}

		/// <summary>
		/// Determine if the iterator is ready to send the next value.
		/// </summary>
		/// <param name="useconds">Value in milliseconds, in system time (not guaranteed amount).</param>
		/// <returns>True if the next call to Next is safe; else false.</returns>
		/// 
		public bool HasNext(int useconds)
		{
			bool ready = this.queue.WaitForItem(useconds);
			return ready;
		}

		/// <summary>
		/// Retrieve the next item in the queue.
		/// </summary>
		/// <returns>Next item in the queue.</returns>
		/// 
		public RSBItem Next()
		{
			object item = this.queue.GetNextItem();
			this.current = item as RSBItem;
			return this.current;
		}

		/// <summary>
		/// The item the last call to Next returned (null before the first).
		/// </summary>
		public RSBItem Current()
		{
			return this.current;
		}
		private RSBItem current;

		/// <summary>
		/// Push the next item of a request on the queue.
		/// </summary>
		/// <param name="Request">Request holding the next item to send.</param>
		/// 
		public void Push(RSBContext Request)
		{
			this.queue.SendNextItem(Request);
		}

		/// <summary>
		/// Send the finish node on the queue and close the queue
		/// with no exception.
		/// </summary>
		/// 
		public void End()
		{
			this.queue.HandleFailure(null);
		}

		/// <summary>
		/// Send the finish node on the queue and close the queue with the given exception.
		/// </summary>
		public void End(RSBException exc)
		{
			this.queue.HandleFailure(exc);
		}

		/// <summary>
		/// Retrieve the status item of the queue.
		/// </summary>
		/// <returns>Status item of the current connection.</returns>
		/// 
		public RSBItem GetStatus()
		{
			object status = this.queue.BuildStatusItem();
			return status as RSBItem;
		}

		/// <summary>
		/// Determine the state of the iterator.
		/// </summary>
		/// <returns>True if the queue is finished; else false.</returns>
		/// 
		public bool IsFinished()
		{
			bool finished = this.queue.IsFinished();
			return finished;
		}

		/// <summary>
		/// Internal use IEnumerator&lt;RSBItem&gt;
		/// </summary>
		/// <returns>IEnumerator that serves up RSBItem items.</returns>
		/// 
		public IEnumerator<RSBItem> GetEnumerator()
		{
			return new QueueIterator.QueueEnumerator(this.queue);
		}

		/// <summary>
		/// Internal use System.Collections.IEnumerator
		/// </summary>
		/// <returns>IEnumerator that serves up RSBItem items.</returns>
		/// 
		IEnumerator IEnumerable.GetEnumerator()
		{
			object enumerator = this.GetEnumerator();
			return enumerator as IEnumerator;
		}

		/// <summary>
		/// Enumerator over the items of an operation iterator.
		/// </summary>
		/// 
		public sealed class QueueEnumerator : IEnumerator<RSBItem>, IDisposable, IEnumerator
		{
			private RssOperationIterator iterator;
			private ParseState.ResultItem current;
			#region Builders

			/// <summary>
			/// Internal use.
			/// 
			/// Create an enumerator from an operation iterator.
			/// </summary>
			/// <param name="stream">Iterator to serve up items on demand.</param>
			/// 
			public QueueEnumerator(RssOperationIterator stream)
			{
				this.iterator = null;
				this.current.Item = null;
				this.iterator = stream;
			}
			#endregion

			#region Enumeration Methods
			/// <summary>
			/// Dispose of the iterator by attempting to finalize the stream.
			/// </summary>
			/// 
			public void Dispose() 
			{
				try 
				{
					this.iterator.HandleFailure(null);
				} 
				catch (RSBException) 
				{
				}
			}

			/// <summary>
			/// Fetch the next node from the queue.  This method will block until the next item is available.
			/// </summary>
			/// <returns>True of a call to Current is safe, else false.</returns>
			/// 
			public bool MoveNext()
			{
				if (this.iterator.WaitForItem(-1))
				{
					object next = this.iterator.GetNextItem();
					this.current.Item = (RSBItem)next;
					return true;
				}

				this.current.Item = null;
				return false;
			}

			/// <summary>
			/// This method is not supported.
			/// </summary>
			public void Reset()
			{
				throw new RSBException(
				 "rsb:iterator", 
				 "Reset is not supported."
				);
			}

			/// <summary>
			/// Serve up the current object in the queue.
			/// </summary>
			/// <returns>Current Item.</returns>
			/// 
			public RSBItem CurrentItem
			{
				get
				{
					return (RSBItem)this.current.Item;
				}
			}

			RSBItem IEnumerator<RSBItem>.Current
			{
				get
				{
					return this.CurrentItem;
				}
			}

			object IEnumerator.Current
			{
				get
				{
					object item = this.current.Item;
					return item;
				}
			}
			#endregion
		}
		#endregion
	}
}
