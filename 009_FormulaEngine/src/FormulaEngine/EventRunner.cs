using System;
using System.Threading;
using System.Xml.Serialization;

namespace FormulaEngine
{
	/// <summary> This class is used to run the processing thread that executes all the
	/// events that as sent to the event processor.
	/// </summary>
    internal sealed class EventRunner
    {
        /// <summary>
        /// Stores the queue which holds the events
        /// </summary>
		private ObjectList3 queue = null;
		/// <summary>
		/// The provider which invokes the server scripts.
		/// </summary>
		private FeedProvider provider;
		/// <summary>
		/// Set to true when the processing thread needs to stop.
		/// </summary>
		public bool stopRequested = false;
		/// <summary>
		/// Stores the path of the script that logs errors.
		/// </summary>
		private string logScriptPath = null;
		
		/// <summary> Creates a new instance of the event runner.
		/// 
		/// </summary>
		/// <param name="provider">The provider on which the events are run.
		/// </param>
		/// <param name="queue">The queue from which the events are taken.
		/// </param>
		/// <param name="logScriptPath">The path of the script that logs errors.
		/// </param>
		public EventRunner(FeedProvider provider, ObjectList3 queue, string logScriptPath)
		{
			this.provider = provider;
			this.queue = queue;
			this.logScriptPath = logScriptPath;
		}
		
		/// <summary> Executes the processing thread. </summary>
		public void Run()
		{
			ObjectList3 response = null;
			int idleCount = 0;
			// The thread exits on a stop request or after 20 idle waits in a row; QueueScript
			// starts a new one when needed.
			while (!this.stopRequested && idleCount < 20)
			{
				QueuedEvent queuedEvent = null;
				// With no cache source the loop sleeps 500 ms, and those waits do not count as
				// idle.
				bool noCacheSource = (this.provider.GetCacheSource() == null);
				if (noCacheSource)
				{
					try
					{
                        System.Threading.Thread.Sleep(500);
					}
					catch (System.Exception)
					{
						// An exception during the sleep ends the thread.
						return ;
					}
				}
				else
				{
					lock (queue)
					{
						bool hasEvents = (queue.CountItems() > 0);
						if (!hasEvents)
						{
							// Each empty wait of up to 100 ms counts as idle; a processed event
							// resets the count.
							idleCount++;
							SystemUtil.WaitMonitor(queue, 100);
							if (queue.CountItems() > 0)
								idleCount = 0;
						}
						else
						{
							// Events are taken from the front of the queue, so they run in order.
							queuedEvent = (QueuedEvent) queue.GetItem(0);
							queue.RemoveAtIndex(0);
						}
						SystemUtil.PulseAll(queue);
					}
					bool isEmpty = (queuedEvent == null);
					if (!isEmpty)
					{
						idleCount = 0;
						try
						{
							// Output is collected, not written, and passed to the callback.
							FormatDispatcher dispatcher = new FormatDispatcher(null);
							dispatcher.SetCollecting(true);
							MelmeTro.RSBContext context = this.provider.CreateContext(dispatcher, null, null);
                            ((ScriptContext)context).GetHost().OutputOptions.IsEvent = true;
                            this.provider.ApplyItem(context, new FeedItem2(queuedEvent.data));
                            context.Call(queuedEvent.scriptPath);
							response = dispatcher.GetCollectedItems();
							bool hasCallback = (queuedEvent.callback != null);
							if (hasCallback)
							{
								queuedEvent.callback.HandleResponse(response);
							}
						}
						catch (System.Exception ex)
						{
							// The callback gets null on failure so a waiter still receives a
							// reply.
							bool hasCallback = (queuedEvent.callback != null);
							if (hasCallback)
							{
								queuedEvent.callback.HandleResponse(null);
							}
							// Failures of "log" events are not logged again, which prevents a
							// logging loop.
							bool shouldLog = (!(queuedEvent.eventName.ToLower().Equals("log")) && logScriptPath != null && !logScriptPath.Equals(""));
							if (shouldLog)
							{
								AttributeItem logItem = new AttributeItem();
								logItem.ReplaceAttr("message", "Exception caused when trying to execute the event " + queuedEvent.scriptPath + ".\n" + CodedException.GetExceptionMessage(ex));
								logItem.ReplaceAttr("type", "error");
								logItem.ReplaceAttr("timestamp", ErrorLogger.GetTimestamp());
								QueuedEvent logEvent = new QueuedEvent(logScriptPath, "log", logItem, null);
                                lock (queue)
                                {
                                    // The log event goes to the back of the same queue and runs on
                                    // this thread later.
                                    queue.Add(logEvent);
                                    SystemUtil.PulseAll(queue);
                                }
                            }
						}
					}
				}
			}
		}
	}
}
