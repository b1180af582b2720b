using System;
using System.Collections;
using System.Threading;
using MelmeTro;


namespace QuadeRix
{

	/// <summary>
	/// Drains the shared queue on a background thread, running each event as a script call on a
	/// fresh context.
	/// </summary>
	internal sealed class EventRunner
	{
		private RsbConnection2 connection;
		public bool Running;
		private LiteralDataPacket.EventQueueHolder queueHolder;

		public EventRunner(RsbConnection2 connection, UntypedList queue)
		{
			queueHolder = new LiteralDataPacket.EventQueueHolder();
			Running = false;
			this.connection = connection;
			queueHolder.l = queue;
		}
		public void Run()
		{
			int idleCount = 0;
			// The loop stops when Running is set, which marks a stop request rather than a live
			// thread, or after 20 consecutive empty polls.
			while (!Running && idleCount < 20)
			{
				ScriptEvent evt = null;
				// Until the connection has a runtime, events stay queued and the thread sleeps and
				// retries; an interrupted sleep ends the thread.
				if (connection.GetFolderNavigator() == null)
				{
					try
					{
						CsvLineParser.Delay(500, 438, 'ǫ');
					}
					catch (Exception)
					{
						return;
					}

					continue;
				}

				UntypedList queue = queueHolder.l;
				MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(queue, '˵', 732);
				try
				{
					if (queueHolder.l.CountItems() > 0)
					{
						// Events are taken oldest first, one at a time, and the lock is released
						// before the script runs so triggers are not blocked by it.
						evt = (ScriptEvent) queueHolder.l.PeekAt(0);
						queueHolder.l.RemoveIndex(0);
					}
					else
					{
						idleCount++;
						NetworkHelpers.Reserve(queueHolder.l, 100);
						if (queueHolder.l.CountItems() > 0)
						{
							idleCount = 0;
						}
					}

					NetworkHelpers.Release(queueHolder.l);
				}
				finally
				{
					ResponseWrapper.ReleaseLock<object>(queue, '̾', 825);
				}

				if (evt == null)
				{
					continue;
				}

				// Any handled event resets the idle count, so the thread lives on while work keeps
				// arriving.
				idleCount = 0;
				try
				{
					RSBContext context = (RSBContext) connection.CreateContext(null, null, null);
					context.Call(evt.scriptName,
								 (RSBItem) (evt.variables == null ? null : new ItemWrapper(evt.variables)),
								 evt.callback,
								 (RSBItem) (evt.parameters == null ? null : new ItemWrapper(evt.parameters)),
								 (RSBItem) (evt.options == null ? null : new ItemWrapper(evt.options)));
				}
				catch (Exception ex)
				{
					// Failures are reported by queueing an error event for the logging script,
					// except when the failing script is the logging script itself, which would
					// loop.
					if (!(FileUtils.IsNullOrEmpty(RsbConnection2.LogOperation) ||
						  TextHelper2.Matches<string, string>(
							  (string) TransferEventsBase.EncodeValue<string>(evt.scriptName, 'ɂ', 601),
							  (string) TransferEventsBase.EncodeValue<string>(RsbConnection2.LogOperation, 'ğ', 260),
							  852, 867)))
					{
						ChannelInfo info = new ChannelInfo();
						info.SetAttribute("message",
										  MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(
											  "Exception caused when trying to execute the event ", evt.scriptName, ".\n",
											  ProtocolException.GetMessage(ex), 'È', 236));
						info.SetAttribute("script", evt.scriptName);
						info.SetAttribute("type", "error");
						info.SetAttribute("timestamp", Logger.Timestamp());
						ScriptEvent errorEvent = new ScriptEvent(RsbConnection2.LogOperation, info, null, null, null);

						UntypedList errorQueue = queueHolder.l;
						MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(errorQueue, 'ϧ', 974);
						try
						{
							SessionHandler.CollectState<ArrayList, object>(queueHolder.l, errorEvent, 938, 975);
							NetworkHelpers.Release(queueHolder.l);
						}
						finally
						{
							Monitor.Exit(errorQueue);
						}
					}
				}
			}
		}
	}
}
