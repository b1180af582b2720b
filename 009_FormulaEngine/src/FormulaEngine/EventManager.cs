using System;
using System.IO;
using System.Threading;
using System.Security.Principal;
using System.Management;

namespace FormulaEngine
{
	/// <summary> This class is used to manage the events thrown on the server.
	/// It supports listening to server events and raising them.
	/// </summary>
	internal sealed class EventManager
	{
		/// <summary>
		/// Stores the base path where all the events and their rsb scripts are stored.
		/// </summary>
		private string eventsPath;
		/// <summary>
		/// The provider instance on which the events are thrown.
		/// </summary>
		public FeedProvider host = null;
		/// <summary>
		/// The runner that executes the queued events.
		/// </summary>
		private EventRunner runner = null;
		/// <summary>
		/// The event queue where events as enqueued.
		/// </summary>
		private ObjectList3 queue = null;
		/// <summary>
		/// The event processor thread.
		/// </summary>
		private System.Threading.Thread workerThread = null;
		
		/// <summary> The folder of all events. </summary>
		public static string EventsFolder = "events";
		
		/// <summary> Creates a new instance of the event manager with the specified provider.
		/// 
		/// </summary>
		/// <param name="provider">The provider where the events are being thrown.
		/// </param>
		public EventManager(FeedProvider provider)
		{
			HttpContextInfo httpContext = AppInfo.GetCurrentContext();
			if (httpContext != null)
			{
				// Inside a web request the events folder maps under the app root; otherwise the
				// provider base path or "." is used.
				this.eventsPath = httpContext.MapPath("~/" + EventManager.EventsFolder);
			}
			else
			{
				bool hasBasePath = (provider.GetBasePath() != null);
				if (hasBasePath)
				{
					this.eventsPath = RequestHelpers.CombinePath(provider.GetBasePath(), EventManager.EventsFolder);
				}
				else
				{
					this.eventsPath = RequestHelpers.CombinePath(".", EventManager.EventsFolder);
				}
			}
			host = provider;
			queue = new ObjectList3();
			// Failures of queued events are logged by running log.rsb from the events folder.
			string logScriptPath = RequestHelpers.CombinePath(this.eventsPath, "log.rsb");
			runner = new EventRunner(provider, queue, logScriptPath);
		}

		/// <summary>
		/// Checks if there is a script associated with the event.
		/// </summary>
		public bool ScriptExists(string name)
		{
			string path = RequestHelpers.CombinePath(this.eventsPath, name);
			bool exists;
			// The .rsb extension is added when missing, so "x" and "x.rsb" find the same file.
			bool hasExtension = path.EndsWith(".rsb");
			if (!hasExtension)
			{
				path += ".rsb";
			}
			bool fileFound = (System.IO.File.Exists(path));
			if (fileFound)
			{
				exists = true;
			}
			else
			{
				exists = false;
			}
			return exists;
		}
		
		/// <summary> Executes an event script with an item as parameter and returns its response.
		/// 
		/// </summary>
		/// <param name="name">The name of the event that needs to be executed. 
		/// The event should be a .rsb file that is stored in the events directory.
		/// </param>
		/// <param name="item">The parameter that needs to be passed to the event.
		/// </param>
		/// <returns> Returns the response from the event script.
		/// </returns>
		public ObjectList3 InvokeScript(string name, AttributeItem item)
		{
			try
			{
				// An empty name or no host returns null without logging.
				bool invalid = (name == null || name.Length < 1 || host == null);
				if (invalid)
				{
					return null;
				}
				FormatDispatcher dispatcher = new FormatDispatcher(null);
                dispatcher.SetCollecting(true);
                MelmeTro.RSBContext context = this.host.CreateContext(dispatcher, null, null);
                FeedContext feedContext = ((ScriptContext)context).GetHost();
                string path = RequestHelpers.ResolveRelativePath(feedContext, this.eventsPath, name);
				bool hasExtension = (path.EndsWith(".rsb"));
				if (!hasExtension)
				{
					path += ".rsb";
				}
				bool fileFound = (System.IO.File.Exists(path));
				if (fileFound)
				{
                    feedContext.OutputOptions.IsEvent = true;
                    this.host.ApplyItem(context, new FeedItem2(item));
                    // The script runs synchronously on the caller's thread and its collected
                    // output is returned.
                    context.Call(path);
					return dispatcher.GetCollectedItems();
				}
			}
			catch (System.Exception ex)
			{
				// A failing "log" event is not logged again, so logging cannot recurse without
				// end.
				bool isLogEvent = (name.ToLower().Equals("log"));
				if (!isLogEvent)
				{
					AttributeItem logItem = new AttributeItem();
					logItem.ReplaceAttr("message", "Exception caused when trying to execute the event " + name + ".\n" + CodedException.GetExceptionMessage(ex));
					logItem.ReplaceAttr("type", "error");
					logItem.ReplaceAttr("timestamp", ErrorLogger.GetTimestamp());
					this.InvokeScript("log", logItem);
				}
			}
			// Returns null when the file is missing or the script fails.
			return null;
		}
		
		/// <summary> Raises an event on the server by queueing the script bound to it.
		/// 
		/// </summary>
		/// <param name="name">The name of the event that needs to be triggered.
		/// </param>
		/// <param name="item">The item that needs to be passed as parameter to
		/// the event script.
		/// </param>
		/// <param name="listener">The listener that listens on the completion of the response.
		/// </param>
		public void QueueScript(string name, AttributeItem item, IEventHandler listener)
		{
			// When the flag is set, nothing is queued and the listener is not called.
			bool disabled = (RequestHelpers.GetDefaultFlag());
			if (disabled) return ;
			try
			{
				bool invalid = (name == null || name.Length < 1 || host == null);
				if (invalid)
				{
					// listener is called without a null check here.
					listener.HandleResponse(null);
					return;
				}
				FormatDispatcher dispatcher = new FormatDispatcher(null);
                MelmeTro.RSBContext context = this.host.CreateContext(dispatcher, null, null);
                FeedContext feedContext = ((ScriptContext)context).GetHost();
                string path = RequestHelpers.ResolveRelativePath(feedContext, this.eventsPath, name);
				bool hasExtension = (path.EndsWith(".rsb"));
				if (!hasExtension)
				{
					path += ".rsb";
				}

				bool fileFound = (System.IO.File.Exists(path));

				if (fileFound)
				{
					QueuedEvent queuedEvent = new QueuedEvent(path, name, item, listener);
                    lock (queue)
                    {
                        queue.Add(queuedEvent);
                        // A worker is started under the lock only if none is alive, so at most one
                        // runs per manager.
                        bool isRunning = (workerThread != null && workerThread.IsAlive);
                        if (!isRunning)
                        {
                            workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(runner.Run));
                            workerThread.Start();
                        }
                        // Wakes a worker waiting on the queue.
                        SystemUtil.PulseAll(queue);
                    }
				}
			}
			catch (System.Exception ex)
			{
				// A failure while queueing "log" is not queued again, which stops recursion.
				bool isLogEvent = (name.ToLower().Equals("log"));
				if (!isLogEvent)
				{
					AttributeItem logItem = new AttributeItem();
					logItem.ReplaceAttr("message", "Exception caused when trying to execute the event " + name + ".\n" + CodedException.GetExceptionMessage(ex));
					logItem.ReplaceAttr("type", "error");
					logItem.ReplaceAttr("timestamp", ErrorLogger.GetTimestamp());
					this.QueueScript("log", logItem, listener);
				}
			}
		}
		/// <summary>
		/// Signals the processing thread that it needs to stop execution on server shutdown.
		/// </summary>
		public void StopWorker()
		{
			// The flag is set under the queue lock; the worker sees it at its next loop check and
			// does not stop mid-event.
			lock (queue)
			{
				runner.stopRequested = true;
			}
		}
	}
}
