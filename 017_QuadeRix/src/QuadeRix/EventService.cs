using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// The "event.service" of a script context (the role of the older engine's EventBridge and
	/// EventHub.Invoke, 019_shared30l/src/shared30l): runs an event script, a path such as
	/// "~/app/events/AfterUpload.rsb" (".rsb" is added when missing), on a fresh context of the same
	/// host with the given item as input, and gives the items it pushes. A missing script or a
	/// failure gives null; a failure is queued for the logging script, as the event runner does.
	/// </summary>
	internal sealed class EventService : RSBEventService
	{
		private readonly RsbConnection2 host;

		public EventService(RsbConnection2 host)
		{
			this.host = host;
		}

		public RSBItem[] FireEventSync(string eventName, RSBItem item)
		{
			if (eventName == null || eventName.Length == 0 || host == null)
			{
				return null;
			}
			try
			{
				RSBContext context = host.CreateContext(null, null, null);
				string path = context.MapPath(eventName);
				if (!path.EndsWith(".rsb", StringComparison.OrdinalIgnoreCase))
				{
					path += ".rsb";
				}
				if (!File.Exists(path))
				{
					return null;
				}
				Collector collector = new Collector(context);
				context.Call(path, item, collector);
				return collector.Items.ToArray();
			}
			catch (Exception ex)
			{
				if (!FileUtils.IsNullOrEmpty(RsbConnection2.LogOperation))
				{
					ChannelInfo info = new ChannelInfo();
					info.SetAttribute("message", "Exception caused when trying to execute the event " + eventName + ".\n" + ex.Message);
					info.SetAttribute("script", eventName);
					info.SetAttribute("type", "error");
					info.SetAttribute("timestamp", Logger.Timestamp());
					host.GetSession().Trigger(RsbConnection2.LogOperation, info, null);
				}
				return null;
			}
		}

		public void FireEventAsync(string eventName, RSBItem item, RSBEventCallback callback)
		{
			ThreadPool.QueueUserWorkItem(delegate
			{
				RSBItem[] results = FireEventSync(eventName, item);
				if (callback != null && results != null)
				{
					callback.OnComplete(results);
				}
			});
		}

		// The pushed item is reused by the engine, so each one is copied.
		private sealed class Collector : RSBCallback
		{
			private readonly RSBContext context;
			public readonly List<RSBItem> Items = new List<RSBItem>();

			public Collector(RSBContext context)
			{
				this.context = context;
			}

			public void FireItem(RSBItem item)
			{
				RSBItem copy = context.CreateItem();
				copy.CopyFrom(item);
				Items.Add(copy);
			}
		}
	}
}
