/*
 * Runs named event scripts from an events folder, either at once on the caller's thread or queued
 * for a background worker. EventHub resolves the folder, checks that the script file exists and
 * then runs it or queues it. It shares its queue with an EventRunner, and both sides lock that
 * queue object before touching it or the runner's Stopped flag. When an event fails, the hub
 * builds an error record and raises the "log" event with it, unless the failing event is itself
 * "log".
 */
using System;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Web;
using shared30l;
using MelmeTro;

namespace shared30l
{
	internal sealed class EventHub
	{
		/// <summary>
		/// Folder name joined onto the request root, the cache root or "." to form eventsPath.
		/// </summary>
		public static string EventsFolderName = "events";

		private string eventsPath;

		public RssRequestProcessor Engine = null;

		private EventRunner runner = null;

		private StringList queue = null;

		private System.Threading.Thread worker = null;

		/// <summary>
		/// The folder is chosen in this order: the request context's "~/events" when a context
		/// exists, then the engine's cache root plus "events", then "./events". The runner is given
		/// the same queue and eventsPath/log.rsb as its log script.
		/// </summary>
		public EventHub(RssRequestProcessor engine)
		{
			IFeedNode requestContext = RequestContextFactory.CreateRequestContext();
			if (requestContext != null)
			{
				eventsPath = requestContext.GetAttribute("~/" + EventsFolderName);
			}
			else if (engine.GetCacheRoot() != null)
			{
				eventsPath = WebUtils.ResolveUrlBase(engine.GetCacheRoot(), EventsFolderName);
			}
			else
			{
				eventsPath = WebUtils.ResolveUrlBase(".", EventsFolderName);
			}
			Engine = engine;
			queue = new StringList();
			string logScript = WebUtils.ResolveUrlBase(eventsPath, "log.rsb");
			runner = new EventRunner(engine, queue, logScript);
		}

		/// <summary>
		/// Sets the flag under the queue lock, so the worker sees it on its next pass; a request it
		/// is already running still finishes.
		/// </summary>
		public void Stop()
		{
			StringList lockTarget;
			StreamHelpers.LockObject(lockTarget = queue, 695, 694);
			try
			{
				runner.Stopped = true;
			}
			finally
			{
				LockReleaser.r(lockTarget, 701, 698);
			}
		}

		/// <summary>
		/// Runs the script on the calling thread and returns the items its output collected. It
		/// returns null for an invalid name, a missing engine, a missing script file or a failure.
		/// </summary>
		public StringList Invoke(string eventName, ItemAttributes data)
		{
			try
			{
				bool valid = eventName != null && StringChecks.e(eventName, 348, 319) >= 1 && Engine != null;
				if (!valid)
				{
					return null;
				}
				FeedOutputHandler output = new FeedOutputHandler(null);
				output.SetCollecting(true);
				RSBContext context = Engine.CreateContext(output, (ByteStream)null, (ByteStream)null);
				QuerySession session = ((RssScriptContext)context).GetContext();
				// A name without the .rsb ending gets one; for example "saved" resolves to
				// eventsPath/saved.rsb.
				string scriptPath = WebUtils.ResolvePath(session, eventsPath, eventName);
				if (!StringChecks.p(scriptPath, ".rsb", 652, 744))
				{
					scriptPath = CryptoParameters.ConcatStrings(scriptPath, ".rsb", 710, 729);
				}
				if (RecordList.FileExists(scriptPath, 75, 42))
				{
					session.settings.cdr = true;
					Engine.ApplyItem(context, new RssItemWrapper(data));
					context.Call(scriptPath);
					return output.GetItems();
				}
			}
			catch (Exception ex)
			{
				// Failures of the "log" event are not logged again, which keeps a failing log
				// script from recursing without end.
				bool isLogEvent = StringChecks.p(EncodedSettingsSequence.TransformText(eventName, 1, 117), "log", 1002, 905);
				if (!isLogEvent)
				{
					ItemAttributes logData = new ItemAttributes();
					logData.SetValue("message", "Exception caused when trying to execute the event " + eventName + ".\n" + ServiceException.DescribeException(ex) + "");
					logData.SetValue("type", "error");
					logData.SetValue("timestamp", WebUtils.UtcTimestamp());
					return Invoke("log", logData);
				}
			}
			return null;
		}

		/// <summary>
		/// Queues the event for the background worker and later reports its items, or null, through
		/// the callback. Nothing is queued and the callback is not called when
		/// WebUtils.GetDefaultFlag() is true or the script file is absent.
		/// </summary>
		public void Enqueue(string eventName, ItemAttributes data, IItemWriter callback)
		{
			if (WebUtils.GetDefaultFlag())
			{
				return;
			}
			try
			{
				bool valid = eventName != null && StringChecks.e(eventName, 262, 357) >= 1 && Engine != null;
				if (!valid)
				{
					callback.WriteItem(null);
					return;
				}
				FeedOutputHandler output = new FeedOutputHandler(null);
				RSBContext context = Engine.CreateContext(output, (ByteStream)null, (ByteStream)null);
				QuerySession session = ((RssScriptContext)context).GetContext();
				string scriptPath = WebUtils.ResolvePath(session, eventsPath, eventName);
				if (!StringChecks.p(scriptPath, ".rsb", 870, 770))
				{
					scriptPath = CryptoParameters.ConcatStrings(scriptPath, ".rsb", 525, 530);
				}
				if (RecordList.FileExists(scriptPath, 170, 203))
				{
					// The resolved script path goes in as EventName and the event name as Channel;
					// the runner calls the path and checks Channel for "log".
					EventRequest request = new EventRequest(scriptPath, eventName, data, callback);
					StringList lockTarget;
					StreamHelpers.LockObject(lockTarget = queue, 420, 421);
					try
					{
						Asn1Object.AddOrIndexOf(queue, request, 906, 902);
						// A new worker starts only when none exists or Attribute.j reports false
						// for the current one. This covers a worker that quit after finding the
						// queue idle.
						bool running = worker != null && Attribute.j(worker, 868, 809);
						if (!running)
						{
							worker = new System.Threading.Thread(new System.Threading.ThreadStart(runner.ProcessQueue));
							HttpRequestWrapper.StartThread(worker, 909, 1001);
						}
						NetworkHelper.DisposeObject(queue);
					}
					finally
					{
						LockReleaser.r(lockTarget, 490, 493);
					}
				}
			}
			catch (Exception ex)
			{
				bool isLogEvent = StringChecks.p(EncodedSettingsSequence.TransformText(eventName, 623, 539), "log", 471, 436);
				if (!isLogEvent)
				{
					ItemAttributes logData = new ItemAttributes();
					logData.SetValue("message", "Exception caused when trying to execute the event " + eventName + ".\n" + ServiceException.DescribeException(ex) + "");
					logData.SetValue("type", "error");
					logData.SetValue("timestamp", WebUtils.UtcTimestamp());
					// The error is queued as a "log" event with the same callback, so the caller
					// may receive a second reply for it.
					Enqueue("log", logData, callback);
				}
			}
		}
	}
}
