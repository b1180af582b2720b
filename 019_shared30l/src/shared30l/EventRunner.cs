/*
 * Drains the shared event queue on a worker thread. It takes one request at a time under the queue
 * lock and runs it outside the lock with a collecting output. It sends the items, or null on
 * failure, to the request's callback. Failures are turned into "log" requests put back on the same
 * queue. The loop ends when Stopped is set or after 20 idle passes in a row.
 */
using System;
using System.Text;
using System.Threading;
using shared30l;
using MelmeTro;

namespace shared30l
{
	internal sealed class EventRunner
	{
		private RssRequestProcessor processor;

		private StringList queue = null;

		private string logScript = null;

		/// <summary>
		/// Set by EventHub.Stop under the queue lock and read at the top of each loop pass.
		/// </summary>
		public bool Stopped = false;

		public EventRunner(RssRequestProcessor processor, StringList queue, string logScript)
		{
			this.processor = processor;
			this.queue = queue;
			this.logScript = logScript;
		}

		public void ProcessQueue()
		{
			StringList items = null;
			int idleCount = 0;
			// Example: with the queue empty, each pass adds one to idleCount after waiting in
			// ProcessCount(queue, 100). The twentieth empty pass ends the thread, and EventHub
			// then starts a fresh one on the next Enqueue.
			while (!Stopped && idleCount < 20)
			{
				EventRequest request = null;
				// Until the processor has a meta writer, the loop only sleeps via
				// ChainedFilter.s.K(500, ...) and retries without counting idle passes. If that
				// call throws, the thread ends.
				if (processor.GetMetaWriter() == null)
				{
					try
					{
						ChainedFilter.s.K(500, 348, 267);
					}
					catch (Exception)
					{
						return;
					}
					continue;
				}
				StringList lockTarget;
				StreamHelpers.LockObject(lockTarget = queue, 652, 653);
				try
				{
					if (queue.nU() > 0)
					{
						request = (EventRequest)queue.N(0);
						queue.C(0);
					}
					else
					{
						idleCount++;
						NetworkHelper.ProcessCount(queue, 100);
						// Work that arrived during the wait resets the idle count, so the thread
						// stays alive.
						if (queue.nU() > 0)
						{
							idleCount = 0;
						}
					}
					NetworkHelper.DisposeObject(queue);
				}
				finally
				{
					LockReleaser.r(lockTarget, 710, 705);
				}
				if (request == null)
				{
					continue;
				}
				idleCount = 0;
				try
				{
					FeedOutputHandler output = new FeedOutputHandler(null);
					output.SetCollecting(true);
					RSBContext context = processor.CreateContext(output, (ByteStream)null, (ByteStream)null);
					((RssScriptContext)context).GetContext().settings.cdr = true;
					processor.ApplyItem(context, new RssItemWrapper(request.Data));
					// EventName holds the full script path set by EventHub, or the log script path
					// for error requests.
					context.Call(request.EventName);
					items = output.GetItems();
					if (request.Callback != null)
					{
						request.Callback.WriteItem(items);
					}
				}
				catch (Exception ex)
				{
					if (request.Callback != null)
					{
						request.Callback.WriteItem(null);
					}
					// Error logging is skipped when the failed request's Channel matches "log", or
					// when no log script path exists. This keeps a failing log script from queuing
					// endless log requests.
					bool skipLog = StringChecks.p(EncodedSettingsSequence.TransformText(request.Channel, 75, 63), "log", 1, 98) || logScript == null || StringChecks.p(logScript, "", 1002, 905);
					if (!skipLog)
					{
						ItemAttributes logData = new ItemAttributes();
						logData.SetValue("message", "Exception caused when trying to execute the event " + request.EventName + ".\n" + ServiceException.DescribeException(ex) + "");
						logData.SetValue("type", "error");
						logData.SetValue("timestamp", WebUtils.UtcTimestamp());
						// Its Channel is "log" and it has no callback, so a failure of this
						// request produces no further log entry and no reply.
						EventRequest logRequest = new EventRequest(logScript, "log", logData, null);
						StreamHelpers.LockObject(lockTarget = queue, 262, 263);
						try
						{
							Asn1Object.AddOrIndexOf(queue, logRequest, 870, 874);
							NetworkHelper.DisposeObject(queue);
						}
						finally
						{
							Monitor.Exit(lockTarget);
						}
					}
				}
			}
		}

		/// <summary>
		/// Passes straight to Encoding.Convert; x and y are not used.
		/// </summary>
		internal static byte[] ConvertBytes(Encoding source, Encoding target, byte[] bytes, int index, int count, int x, int y)
		{
			return Encoding.Convert(source, target, bytes, index, count);
		}
	}
}
