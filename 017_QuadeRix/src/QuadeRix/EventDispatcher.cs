using System;
using System.Collections;
using System.Threading;
using MelmeTro;


namespace QuadeRix
{

	/// <summary>
	/// Owns the event queue and starts a runner thread on demand.
	/// </summary>
	internal sealed class EventDispatcher
	{
		public RsbConnection2 owner;
		private Thread worker;
		private XmlElementRecord.ElementHolder runnerHolder;

		public EventDispatcher(RsbConnection2 rst)
		{
			runnerHolder = new XmlElementRecord.ElementHolder();
			worker = null;
			owner = rst;
			runnerHolder.Queue = new UntypedList();
			runnerHolder.key = new EventRunner(rst, runnerHolder.Queue);
		}
		public void Stop()
		{
			UntypedList queue = runnerHolder.Queue;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(queue, '̖', 831);
			try
			{
				// Stop only flags the runner; the thread leaves its loop at the next check rather
				// than at once.
				runnerHolder.key.Running = true;
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(queue, 'R', 85);
			}
		}
		public void Trigger(string eventName, ChannelInfo eventValue, RSBCallback eventCallback)
		{
			this.Trigger(eventName, eventValue, eventCallback, null, null);
		}
		public void Trigger(string eventName, ChannelInfo eventValue, RSBCallback eventCallback,
							ChannelInfo task, ChannelInfo error)
		{
			if (RsbUtilities.IsDisabled())
			{
				return;
			}

			try
			{
				// Null or empty event names, or no owner, are dropped silently.
				if (!(eventName != null && EncodeStream.GetStringLength<string>(eventName, 19, 36) >= 1 && owner != null))
				{
					return;
				}

				ScriptEvent el = new ScriptEvent(eventName, eventValue, eventCallback, task, error);
				UntypedList queue = runnerHolder.Queue;
				MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(queue, 'Ϳ', 854);
				try
				{
					SessionHandler.CollectState<ArrayList, object>(runnerHolder.Queue, el, 278, 371);
					// A new thread is started when none exists or the previous one has ended, for
					// example after its idle limit of empty polls.
					if (!(worker != null && MelmeTro.help.mft.pg_op_filedelete_rst.IsThreadAlive<Thread>(worker, 'N', 'U')))
					{
						worker = new Thread(new ThreadStart(runnerHolder.key.Run));
						CleanFunction.StartThread<Thread>(worker, 277, 'Ĉ');
					}

					NetworkHelpers.Release(runnerHolder.Queue);
				}
				finally
				{
					ResponseWrapper.ReleaseLock<object>(queue, 'g', 96);
				}
			}
			catch (Exception ex)
			{
				// Enqueue failures are reported to the logging script, except for the logging
				// event itself to avoid endless recursion.
				if (!(FileUtils.IsNullOrEmpty(RsbConnection2.LogOperation) ||
					  TextHelper2.Matches<string, string>(
						  (string) TransferEventsBase.EncodeValue<string>(eventName, 'Þ', 197),
						  (string) TransferEventsBase.EncodeValue<string>(RsbConnection2.LogOperation, '\u0019', 2),
						  699, 652)))
				{
					ChannelInfo info = new ChannelInfo();
					info.SetAttribute("message",
									  MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(
										  "Exception caused when trying to execute the event ", eventName, ".\n",
										  ProtocolException.GetMessage(ex), 'ʺ', 670));
					info.SetAttribute("script", eventName);
					info.SetAttribute("type", "error");
					info.SetAttribute("timestamp", Logger.Timestamp());
					this.Trigger(RsbConnection2.LogOperation, info, eventCallback);
				}
			}
		}
	}
}
