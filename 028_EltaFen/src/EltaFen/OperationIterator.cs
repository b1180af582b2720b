/*
 * Runs an operation on a background thread and hands its output items to a reader through a
 * bounded queue. The worker calls the operation through a child BusContext with this object as the
 * feed, so each item it produces arrives at SubmitItem and is queued. Readers use TryWaitForItem,
 * ReadNextItem or SendNextItem, which start the worker on first use and wait for an item. Shared
 * state is guarded by syncRoot, and each change to the queue or the state pulses it so waiters
 * polling every 20 ms recheck. Errors raised by the operation are queued like items and rethrown
 * to the reader in order.
 */
using System;
using System.Collections;
using System.Threading;
using MelmeTro;

namespace EltaFen
{
	internal sealed class OperationIterator : FeedBase
	{
		// Fields
		private const int DefaultQueueSize = 5000;
		private const int DefaultTimeoutMillis = 120000;
		private const int StopWaitMillis = 2000;
		/// <summary>
		/// Policies for a full queue: discard drops the new item, and block waits for the reader to
		/// make room.
		/// </summary>
		private const int OverflowDiscard = 0;
		private const int OverflowBlock = 1;
		/// <summary>
		/// Lifecycle: idle until the worker starts, running, stopping after a worker error, and
		/// finished when Run exits or the stop wait gives up.
		/// </summary>
		private const int StateIdle = 0;
		private const int StateRunning = 1;
		private const int StateStopping = 2;
		private const int StateFinished = 3;
		public const int NoWait = -1;
		public const int Unbounded = 0;
		private Thread workerThread;
		private readonly object syncRoot;
		private int state;
		/// <summary>
		/// Time of the last read in ms, or 0 when no timeout is set; 0 disables CheckTimeout.
		/// </summary>
		private long lastReadTime;
		private RSBItem inputItem;
		private int overflowPolicy;
		/// <summary>
		/// Shared read context: Pending is the queue, Position its capacity, Limit the read timeout
		/// in ms, Error the stopping error, and Finished chooses invoking by Name (true) or by
		/// Operation (false).
		/// </summary>
		private FeedBuilder.ReadContext context;

		// Methods
		public int GetQueueSize()
		{
			lock (syncRoot)
			{
				return this.context.Position;
			}
		}

		/// <summary>
		/// Pulsing lets a producer blocked on a full queue recheck against the new capacity.
		/// </summary>
		public void SetQueueSize(int size)
		{
			if (size <= 0)
			{
				throw new RSBException("rsb:iterator", "Invalid queue size.");
			}
			if (this.context.Position != size)
			{
				lock (syncRoot)
				{
					this.context.Position = size;
					Monitor.PulseAll(syncRoot);
				}
			}
		}

		public int GetOverflowPolicy()
		{
			lock (syncRoot)
			{
				return overflowPolicy;
			}
		}

		public void SetOverflowPolicy(int policy)
		{
			if (policy != OverflowDiscard && policy != OverflowBlock)
			{
				throw new RSBException("rsb:iterator", "Unknown overflow policy.");
			}
			if (overflowPolicy != policy)
			{
				lock (syncRoot)
				{
					overflowPolicy = policy;
					Monitor.PulseAll(syncRoot);
				}
			}
		}

		/// <summary>
		/// Limit is kept in milliseconds, e.g. 120000 reads as 120.
		/// </summary>
		public int GetTimeoutSeconds()
		{
			lock (syncRoot)
			{
				return this.context.Limit / 1000;
			}
		}

		public void SetTimeoutSeconds(int seconds)
		{
			if (this.context.Limit != seconds)
			{
				lock (syncRoot)
				{
					this.context.Limit = seconds * 1000;
				}
			}
		}

		/// <summary>
		/// True only once the worker has finished and the reader has drained every queued item.
		/// </summary>
		public bool IsFinished()
		{
			return state == StateFinished && !(this.context.Pending.Count > 0);
		}

		/// <summary>
		/// Builds a snapshot item of the settings and counters; the operation entry shows the name
		/// or the operation object, depending on Finished.
		/// </summary>
		public RSBItem GetStatus()
		{
			FeedData status = this.context.Connection.CreateItem();
			status.SetAttribute("state", state.ToString());
			status.SetAttribute("isrunning", state == StateRunning ? "True" : "False");
			status.SetAttribute("isfinished", this.IsFinished() ? "True" : "False");
			status.SetAttribute("timeout", this.context.Limit.ToString());
			status.SetAttribute("overflowpolicy", overflowPolicy.ToString());
			status.SetAttribute("sizeofqueue", this.context.Position.ToString());
			status.SetAttribute("lastreadtime", lastReadTime.ToString());
			status.SetAttribute("countofqueue", this.context.Pending.Count.ToString());
			status.SetAttribute("operation", this.context.Finished ? this.context.Name : this.context.Operation.ToString());
			return new RssBusItem(status);
		}

		/// <summary>
		/// Starts the worker if needed and waits up to millis, where 0 means no wait; the result
		/// tells whether an item is ready now, not whether more will come.
		/// </summary>
		public bool TryWaitForItem(int millis)
		{
			this.CheckTimeout();
			StartAndWait(millis);
			return this.context.Pending.Count > 0;
		}

		/// <summary>
		/// Blocks until an item or an error arrives, and returns the item as a writable item.
		/// </summary>
		public RSBItem ReadNextItem()
		{
			RssBusItem item = new RssBusItem(DequeueNext());
			item.SetWritable(true);
			return item;
		}

		public void SendNextItem(RSBContext rsbContext)
		{
			if (rsbContext == null)
			{
				throw new RSBException("rsb:iterator", "The rsbContext must be set.");
			}
			// Waits with no deadline, then hands the next item to the session's current responder.
			StartAndWait(-1);
			((OperationContext)rsbContext).GetSession().NotifyCurrentResponder(DequeueNext());
		}

		/// <summary>
		/// Moves a running iterator to stopping and waits up to StopWaitMillis for the worker to
		/// reach finished; past that it aborts the thread and marks the iterator finished itself.
		/// In any other state the call does nothing.
		/// </summary>
		public void HandleWorkerError(RSBException error)
		{
			if (state == StateRunning)
			{
				this.SetError(error);
				SetState(StateStopping);
				lock (syncRoot)
				{
					long start = ArrayCopier.CurrentTimeMillis();
					while (state != StateFinished)
					{
						Monitor.Wait(syncRoot, 20);
						if (ArrayCopier.CurrentTimeMillis() - start > StopWaitMillis)
						{
							workerThread.Abort();
							workerThread = null;
							SetState(StateFinished);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Called with each item the operation produces: a copy is queued first, and then, while
		/// stopping, the stored error or a new BreakException2 is thrown so it propagates out of
		/// the operation.
		/// </summary>
		public void SubmitItem(BusContext busContext, FeedData item)
		{
			Enqueue(FeedData.Copy(item, false));
			if (state == StateStopping)
			{
				if (this.context.Error == null)
				{
					this.context.Error = new BreakException2(null);
				}
				throw this.context.Error;
			}
		}

		private void UpdateLastReadTime()
		{
			lock (syncRoot)
			{
				lastReadTime = this.context.Limit > 0 ? ArrayCopier.CurrentTimeMillis() : 0L;
			}
		}

		/// <summary>
		/// Throws once more than Limit ms have passed since the last read, e.g. with 120000, a
		/// reader that last took an item 121 s ago gets a timeout.
		/// </summary>
		private void CheckTimeout()
		{
			if (lastReadTime > 0L && this.context.Limit > 0 && ArrayCopier.CurrentTimeMillis() - lastReadTime > this.context.Limit)
			{
				throw new RSBException("rsb:iterator", "Timeout.");
			}
		}

		/// <summary>
		/// Dequeueing refreshes lastReadTime and pulses, which wakes a producer blocked by
		/// OverflowBlock; a queued RSBException is rethrown here instead of returned.
		/// </summary>
		private FeedData DequeueNext()
		{
			this.CheckTimeout();
			StartAndWait(-1);
			object item = null;
			lock (syncRoot)
			{
				if (this.context.Pending.Count <= 0)
				{
					throw new RSBException("rsb:iterator", "No available item.");
				}
				item = this.context.Pending.Dequeue();
				UpdateLastReadTime();
				Monitor.PulseAll(syncRoot);
			}
			if (item == null)
			{
				throw new RSBException("rsb:iterator", "Null item.  Should not happen.");
			}
			if (item is RSBException)
			{
				throw (RSBException)item;
			}
			return (FeedData)item;
		}

		/// <summary>
		/// Errors skip the capacity check, so they always reach the queue. A timeout or
		/// unknown-policy error raised here is caught and turned into a stop through
		/// HandleWorkerError.
		/// </summary>
		private void Enqueue(object item)
		{
			try
			{
				this.CheckTimeout();
				lock (syncRoot)
				{
					if (this.context.Pending.Count >= this.context.Position && !(item is RSBException))
					{
						switch (overflowPolicy)
						{
						// Under discard, a full queue drops the item with no signal to either
						// side.
						case OverflowDiscard:
							break;
						case OverflowBlock:
							// Waits until there is room or the iterator is stopping; in the
							// stopping case the item is queued past capacity.
							while (this.context.Pending.Count >= this.context.Position && state != StateStopping)
							{
								Monitor.Wait(syncRoot, 20);
								this.CheckTimeout();
							}
							this.context.Pending.Enqueue(item);
							Monitor.PulseAll(syncRoot);
							break;
						default:
							throw new RSBException("rsb:iterator", "Unknown overflow policy.");
						}
					}
					else
					{
						this.context.Pending.Enqueue(item);
						Monitor.PulseAll(syncRoot);
					}
				}
			}
			catch (RSBException ex)
			{
				HandleWorkerError(ex);
			}
		}

		private void StartAndWait(int millis)
		{
			// The worker starts lazily on the first read that finds the queue empty; it is never
			// restarted, because it starts only from the idle state.
			if (this.context.Pending.Count <= 0)
			{
				lock (syncRoot)
				{
					if (workerThread == null && state == StateIdle)
					{
						workerThread = new Thread(new ThreadStart(Run));
						workerThread.IsBackground = true;
						SetState(StateRunning);
						UpdateLastReadTime();
						workerThread.Start();
					}
					if (millis == 0)
					{
						return;
					}
					// A positive millis sets a deadline; a negative one leaves the deadline at 0,
					// so the loop waits until an item arrives or the worker finishes.
					long deadline = millis > 0 ? ArrayCopier.CurrentTimeMillis() + millis : 0L;
					while (this.context.Pending.Count <= 0 && state != StateFinished && (deadline == 0L || deadline > ArrayCopier.CurrentTimeMillis()))
					{
						this.CheckTimeout();
						Monitor.Wait(syncRoot, 20);
					}
				}
			}
		}

		private void SetError(RSBException error)
		{
			lock (syncRoot)
			{
				this.context.Error = error;
			}
		}

		private void SetState(int newState)
		{
			lock (syncRoot)
			{
				state = newState;
				Monitor.PulseAll(syncRoot);
			}
		}

		/// <summary>
		/// Worker body: checks for stopping before and after building the child context, invokes
		/// the operation, and always ends in finished, so waiting readers and HandleWorkerError
		/// stop waiting.
		/// </summary>
		private void Run()
		{
			try
			{
				try
				{
					Thread.CurrentThread.Name = "Contoso op iterator caller";
					if (state == StateStopping)
					{
						return;
					}
					BusContext child = this.context.Connection.CreateChild(this, this.context.Connection.Source, this.context.Connection.Scope);
					child.Options = this.context.Connection.Options;
					child.IsActive = this.context.Connection.IsActive;
					FeedData input = null;
					if (inputItem != null)
					{
						input = ((RssBusItem)inputItem).GetItem();
					}
					if (state == StateStopping)
					{
						return;
					}
					if (this.context.Finished)
					{
						child.InvokeNamed(this.context.Name, input, null, null, null);
					}
					else
					{
						child.InvokeOperation(this.context.Operation, input, null, null, null);
					}
				}
				catch (RSBException ex)
				{
					// The error SubmitItem threw to stop the run is the stored one and is not
					// queued again; any other error is passed on to the reader.
					if (!object.Equals(ex, this.context.Error))
					{
						Enqueue(ex);
					}
				}
			}
			finally
			{
				SetState(StateFinished);
			}
		}

		// Constructors and Destructors
		public OperationIterator(OperationContext operationContext, string name, RSBItem input)
		{
			this.context = new FeedBuilder.ReadContext();
			this.context.Pending = new Queue(DefaultQueueSize);
			workerThread = null;
			syncRoot = new object();
			state = StateIdle;
			this.context.Error = null;
			lastReadTime = 0L;
			this.context.Name = null;
			this.context.Operation = null;
			inputItem = null;
			this.context.Position = DefaultQueueSize;
			overflowPolicy = OverflowDiscard;
			this.context.Limit = DefaultTimeoutMillis;
			this.context.Connection = operationContext.GetSession();
			this.context.Finished = true;
			this.context.Name = name;
			inputItem = input;
		}

		/// <summary>
		/// Same defaults as the name-based constructor, but the given RSBOperation object is
		/// invoked instead.
		/// </summary>
		public OperationIterator(OperationContext operationContext, RSBOperation operation, RSBItem input)
		{
			this.context = new FeedBuilder.ReadContext();
			this.context.Pending = new Queue(DefaultQueueSize);
			workerThread = null;
			syncRoot = new object();
			state = StateIdle;
			this.context.Error = null;
			lastReadTime = 0L;
			this.context.Name = null;
			this.context.Operation = null;
			inputItem = null;
			this.context.Position = DefaultQueueSize;
			overflowPolicy = OverflowDiscard;
			this.context.Limit = DefaultTimeoutMillis;
			this.context.Connection = operationContext.GetSession();
			this.context.Finished = false;
			this.context.Operation = operation;
			inputItem = input;
		}
	}
}
