/*
 * Runs an operation on a background thread and hands its output items to a caller through a
 * bounded queue. Run executes the operation, by name or as an RSBOperation, in a cloned script
 * context that is given this object as its reporter; AddItem copies and queues each record it
 * receives. Callers take items through WaitForItem, GetNextItem or SendNextItem, and each of these
 * starts the worker on first use. Shared fields are guarded by locking worker.Payload.
 * worker.Retries holds the run state set through SetState: 1 running, 2 stopping, 3 finished, with
 * 0 before start. Operation errors are queued in line with items, and a read timeout fires when
 * the reader stops taking items.
 */
using System.Collections;
using System.Threading;
using MelmeTro;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	internal sealed class RssOperationIterator : IItemReporter
	{
		/// <summary>
		/// Payload is the lock object, Step is the read timeout in ms, and ElapsedTicks is the time
		/// of the last read in ms, where 0 disables the check. Retries is the run state, Error is
		/// the exception that stops the operation, and WorkerThread runs Run.
		/// </summary>
		private SmimeMessageProcessor.WorkerState worker;
		private const int DefaultQueueSize = 5000;

		private const int StopWaitMilliseconds = 2000;

		private const int DefaultTimeout = 120000;

		private const int OverflowDiscard = 0;

		private const int OverflowBlock = 1;

		private const int StateIdle = 0;

		private const int StateRunning = 1;

		private const int StateStopping = 2;

		private const int StateFinished = 3;

		public const int Unlimited = -1;

		public const int Immediate = 0;

		private Queue queue;

		private string operationName;

		private RSBOperation operation;

		private RSBItem input;

		private bool byName;

		/// <summary>
		/// Limit on queued items, separate from the Queue's initial capacity.
		/// </summary>
		private int queueSize;

		/// <summary>
		/// 0 drops an item when the queue is full; 1 makes the producer wait for room.
		/// </summary>
		private int overflowPolicy;

		/// <summary>
		/// Sets the defaults (120000 ms is 120 s) and executes the operation by name.
		/// </summary>
		public RssOperationIterator(OperationContext context, string name, RSBItem item)
		{
			worker = new SmimeMessageProcessor.WorkerState();
			queue = new Queue(5000);
			worker.WorkerThread = null;
			worker.Payload = new object();
			worker.Retries = 0;
			worker.Error = null;
			worker.ElapsedTicks = 0L;
			worker.Context = null;
			operationName = null;
			operation = null;
			input = null;
			byName = true;
			queueSize = 5000;
			overflowPolicy = 0;
			worker.Step = 120000;
			worker.Context = (ScriptContext)context.GetServerContext();
			byName = true;
			operationName = name;
			input = item;
		}

		/// <summary>
		/// Same defaults as the other constructor, but executes the given RSBOperation object.
		/// </summary>
		public RssOperationIterator(OperationContext context, RSBOperation op, RSBItem item)
		{
			worker = new SmimeMessageProcessor.WorkerState();
			queue = new Queue(5000);
			worker.WorkerThread = null;
			worker.Payload = new object();
			worker.Retries = 0;
			worker.Error = null;
			worker.ElapsedTicks = 0L;
			worker.Context = null;
			operationName = null;
			operation = null;
			input = null;
			byName = true;
			queueSize = 5000;
			overflowPolicy = 0;
			worker.Step = 120000;
			worker.Context = (ScriptContext)context.GetServerContext();
			byName = false;
			operation = op;
			input = item;
		}

		public int GetQueueSize()
		{
			object lockObject;
			Monitor.Enter(lockObject = worker.Payload);
			int result;
			try
			{
				result = queueSize;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			return result;
		}

		/// <summary>
		/// Rejects zero or negative sizes. The Release call on the lock object follows this change,
		/// as it follows the other changes that waiting loops recheck.
		/// </summary>
		public void SetQueueSize(int size)
		{
			if (size <= 0)
			{
				throw new RSBException("rsb:iterator", "Invalid queue size.");
			}
			if (queueSize != size)
			{
				object lockObject;
				Monitor.Enter(lockObject = worker.Payload);
				try
				{
					queueSize = size;
					NetworkHelpers.Release(worker.Payload);
				}
				finally
				{
					Monitor.Exit(lockObject);
				}
			}
		}

		public int GetOverflowPolicy()
		{
			object lockObject;
			Monitor.Enter(lockObject = worker.Payload);
			int result;
			try
			{
				result = overflowPolicy;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			return result;
		}

		/// <summary>
		/// Only 0 (discard) and 1 (block) are accepted.
		/// </summary>
		public void SetOverflowPolicy(int policy)
		{
			if (policy < 0 || policy > 1)
			{
				throw new RSBException("rsb:iterator", "Unknown overflow policy.");
			}
			if (overflowPolicy != policy)
			{
				object lockObject;
				Monitor.Enter(lockObject = worker.Payload);
				try
				{
					overflowPolicy = policy;
					NetworkHelpers.Release(worker.Payload);
				}
				finally
				{
					Monitor.Exit(lockObject);
				}
			}
		}

		/// <summary>
		/// Integer division, so 2500 ms reads as 2.
		/// </summary>
		public int GetTimeoutSeconds()
		{
			object lockObject;
			Monitor.Enter(lockObject = worker.Payload);
			int result;
			try
			{
				result = worker.Step / 1000;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			return result;
		}

		/// <summary>
		/// Stores seconds*1000, so 30 becomes 30000. A value of 0 or less switches the read timeout
		/// off, because UpdateLastReadTime then records 0 and CheckTimeout requires Step &gt; 0.
		/// </summary>
		public void SetTimeoutSeconds(int seconds)
		{
			if (worker.Step != seconds)
			{
				object lockObject;
				Monitor.Enter(lockObject = worker.Payload);
				try
				{
					int timeout = seconds * 1000;
					worker.Step = timeout;
				}
				finally
				{
					Monitor.Exit(lockObject);
				}
			}
		}

		/// <summary>
		/// True only when the worker is finished and the queue is empty, so items and errors
		/// already queued can still be read after the thread ends.
		/// </summary>
		public bool IsFinished()
		{
			bool result = worker.Retries == 3 && IoHelper.CountQueue<Queue>(queue, 933, 987) <= 0;
			return result;
		}

		/// <summary>
		/// Every field is written as text. The state is the raw number, and the timeout and last
		/// read time are in milliseconds.
		/// </summary>
		public RSBItem BuildStatusItem()
		{
			ChannelInfo status = (ChannelInfo)worker.Context.CreateBlankItem();
			status.SetValue("state", Profile.ToStringOf<object, object>("", worker.Retries, 439, 442));
			status.SetValue("isrunning", (worker.Retries == 1) ? "True" : "False");
			status.SetValue("isfinished", IsFinished() ? "True" : "False");
			status.SetValue("timeout", Profile.ToStringOf<object, object>("", worker.Step, 141, 128));
			status.SetValue("overflowpolicy", Profile.ToStringOf<object, object>("", overflowPolicy, 825, 820));
			status.SetValue("sizeofqueue", Profile.ToStringOf<object, object>("", queueSize, 89, 84));
			status.SetValue("lastreadtime", Profile.ToStringOf<object, object>("", worker.ElapsedTicks, 117, 120));
			status.SetValue("countofqueue", Profile.ToStringOf<object, object>("", IoHelper.CountQueue<Queue>(queue, 72, 54), 923, 918));
			status.SetValue("operation", byName ? operationName : operation.ToString());
			ItemWrapper item = new ItemWrapper(status);
			return item;
		}

		/// <summary>
		/// A value of 0 means no wait, a negative value waits with no deadline, and a positive
		/// value waits up to that many ms. It reports whether an item is queued without removing
		/// it.
		/// </summary>
		public bool WaitForItem(int milliseconds)
		{
			CheckTimeout();
			StartWorker(milliseconds);
			bool result = IoHelper.CountQueue<Queue>(queue, 466, 428) > 0;
			return result;
		}

		public RSBItem GetNextItem()
		{
			ItemWrapper item = new ItemWrapper(TakeNextRecord());
			item.SetWritable(true);
			return item;
		}

		/// <summary>
		/// Waits with no deadline, then hands the record to the server context through
		/// NotifyBaseService.
		/// </summary>
		public void SendNextItem(RSBContext context)
		{
			if (context == null)
			{
				throw new RSBException("rsb:iterator", "The rsbContext must be set.");
			}
			StartWorker(-1);
			((OperationContext)context).GetServerContext().NotifyBaseService(TakeNextRecord());
		}

		/// <summary>
		/// Acts only while running. It records the error and sets the state to stopping, then polls
		/// in 20 ms steps. If the worker has not reached state 3 within 2000 ms, it aborts the
		/// thread and sets state 3 itself.
		/// </summary>
		public void HandleFailure(RSBException error)
		{
			if (worker.Retries != 1)
			{
				return;
			}
			SetError(error);
			SetState(2);
			object lockObject;
			Monitor.Enter(lockObject = worker.Payload);
			try
			{
				long start = ArrayUtil.CurrentMilliseconds();
				while (worker.Retries != 3)
				{
					NetworkHelpers.Reserve(worker.Payload, 20);
					if (ArrayUtil.CurrentMilliseconds() - start > 2000L)
					{
						worker.WorkerThread.Abort();
						worker.WorkerThread = null;
						SetState(3);
						break;
					}
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		/// <summary>
		/// Queues a copy of the record first. While stopping, it then throws the stored error, or a
		/// new BreakOutsideLoopException stored as that error, back into the operation.
		/// </summary>
		public void AddItem(ScriptContext context, ChannelInfo record)
		{
			Enqueue(ChannelInfo.Copy(record, false));
			if (worker.Retries == 2)
			{
				if (worker.Error == null)
				{
					RSBException error = new BreakOutsideLoopException(null);
					worker.Error = error;
				}
				throw worker.Error;
			}
		}

		/// <summary>
		/// Records the current time in ms, or 0 when the timeout is off, which disables
		/// CheckTimeout.
		/// </summary>
		private void UpdateLastReadTime()
		{
			object lockObject;
			Monitor.Enter(lockObject = worker.Payload);
			try
			{
				long lastRead = (worker.Step > 0) ? ArrayUtil.CurrentMilliseconds() : 0L;
				worker.ElapsedTicks = lastRead;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		/// <summary>
		/// With the last read at 1000, Step at 120000 and now at 121001, 120001 &gt; 120000, so it
		/// throws.
		/// </summary>
		private void CheckTimeout()
		{
			if (worker.ElapsedTicks > 0L && worker.Step > 0 && ArrayUtil.CurrentMilliseconds() - worker.ElapsedTicks > worker.Step)
			{
				throw new RSBException("rsb:iterator", "Timeout.");
			}
		}

		/// <summary>
		/// Checks the timeout, waits with no deadline, then dequeues under the lock and resets the
		/// read time. A queued RSBException is rethrown here, so errors reach the reader in queue
		/// order.
		/// </summary>
		private ChannelInfo TakeNextRecord()
		{
			CheckTimeout();
			StartWorker(-1);
			object next = null;
			object lockObject;
			Monitor.Enter(lockObject = worker.Payload);
			try
			{
				if (IoHelper.CountQueue<Queue>(queue, 482, 412) <= 0)
				{
					throw new RSBException("rsb:iterator", "No available item.");
				}
				next = queue.Dequeue();
				UpdateLastReadTime();
				NetworkHelpers.Release(worker.Payload);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			if (next == null)
			{
				throw new RSBException("rsb:iterator", "Null item.  Should not happen.");
			}
			if (next is RSBException)
			{
				throw (RSBException)next;
			}
			return (ChannelInfo)next;
		}

		private void Enqueue(object item)
		{
			try
			{
				CheckTimeout();
				object lockObject;
				Monitor.Enter(lockObject = worker.Payload);
				try
				{
					// Exceptions bypass the size limit and are always queued.
					if (!(IoHelper.CountQueue<Queue>(queue, 591, 561) >= queueSize && !(item is RSBException)))
					{
						queue.Enqueue(item);
						NetworkHelpers.Release(worker.Payload);
					}
					else
					{
						int policy = overflowPolicy;
						// Under policy 0 a full queue drops the item silently. Under policy 1 the
						// producer polls in 20 ms steps until there is room or stopping begins,
						// then enqueues even if the queue is still full.
						if (policy == 1)
						{
							while (IoHelper.CountQueue<Queue>(queue, 106, 20) >= queueSize && worker.Retries != 2)
							{
								NetworkHelpers.Reserve(worker.Payload, 20);
								CheckTimeout();
							}
							queue.Enqueue(item);
							NetworkHelpers.Release(worker.Payload);
						}
						else if (policy != 0)
						{
							throw new RSBException("rsb:iterator", "Unknown overflow policy.");
						}
					}
				}
				finally
				{
					Monitor.Exit(lockObject);
				}
			}
			catch (RSBException ex)
			{
				// Any RSBException here, including a timeout from CheckTimeout, stops the worker
				// through HandleFailure.
				HandleFailure(ex);
			}
		}

		/// <summary>
		/// Returns at once when items are already queued. The thread is created only when there is
		/// none and the state is still 0, so the worker runs at most once.
		/// </summary>
		private void StartWorker(int milliseconds)
		{
			if (IoHelper.CountQueue<Queue>(queue, 469, 427) > 0)
			{
				return;
			}
			object lockObject;
			Monitor.Enter(lockObject = worker.Payload);
			try
			{
				if (worker.WorkerThread == null && worker.Retries == 0)
				{
					worker.WorkerThread = new Thread(new ThreadStart(Run));
					worker.WorkerThread.IsBackground = true;
					SetState(1);
					UpdateLastReadTime();
					CleanFunction.StartThread<Thread>(worker.WorkerThread, 489, 'Ǵ');
				}
				if (milliseconds != 0)
				{
					// A value of 0 means no deadline, which is what a negative argument produces.
					// The loop also ends when an item arrives or the worker finishes.
					long deadline = (milliseconds > 0) ? (ArrayUtil.CurrentMilliseconds() + (long)milliseconds) : 0L;
					while (IoHelper.CountQueue<Queue>(queue, 162, 220) <= 0 && worker.Retries != 3 && (deadline == 0L || deadline > ArrayUtil.CurrentMilliseconds()))
					{
						CheckTimeout();
						NetworkHelpers.Reserve(worker.Payload, 20);
					}
				}
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		private void SetError(RSBException error)
		{
			object lockObject;
			Monitor.Enter(lockObject = worker.Payload);
			try
			{
				worker.Error = error;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		private void SetState(int state)
		{
			object lockObject;
			Monitor.Enter(lockObject = worker.Payload);
			try
			{
				worker.Retries = state;
				NetworkHelpers.Release(worker.Payload);
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
		}

		/// <summary>
		/// Names the thread, clones the context with this object as reporter, and copies Format and
		/// closed. State 2 is checked again after setup so that a stop requested meanwhile skips
		/// execution, and finally always sets state 3.
		/// </summary>
		private void Run()
		{
			try
			{
				ThreadNamer.SetName<Thread, string>(NetworkHelpers.GetCurrentThread(), "MelmeTro op iterator caller", 118, 104);
				if (worker.Retries != 2)
				{
					object child = worker.Context.Clone(this, worker.Context.configSource, worker.Context.config);
					((ScriptContext)child).Format = worker.Context.Format;
					((ScriptContext)child).closed = worker.Context.closed;
					object record = null;
					if (input != null)
					{
						record = ((ItemWrapper)input).GetRecord();
					}
					if (worker.Retries == 2)
					{
						return;
					}
					if (byName)
					{
						((ScriptContext)child).Execute(operationName, (ChannelInfo)record, null, null, null);
					}
					else
					{
						((ScriptContext)child).ExecuteOperation(operation, (ChannelInfo)record, null, null, null);
					}
				}
			}
			catch (RSBException ex)
			{
				// An exception matching worker.Error, as AddItem throws while stopping, is not
				// queued. Any other exception is queued for the reader.
				if (!ConnectionFacade5.ValuesEqual<object, object>(ex, worker.Error, 192, 153))
				{
					Enqueue(ex);
				}
			}
			finally
			{
				SetState(3);
			}
		}

		internal static object LookupValue<T0, T1>(T1 table, T0 key, int key1, int key2) where T1 : System.Collections.IDictionary
		{
			return table[key];
		}

		/// <summary>
		/// The cast to T0 throws when the stored value is not of that type.
		/// </summary>
		internal static T0 LookupValue<T0, T1>(T1 table, object key, int key1, int key2) where T1 : System.Collections.IDictionary
		{
			return (T0)table[key];
		}
	}
}
