/*
 * Adds interruptible, short timed waits and GUI message pumping on top of SyncBase2, coordinated
 * through the SyncRoot lock. Interrupt stores error 301 as the pending exception and calls
 * MonitorHelper.ml on SyncRoot; WaitWithTimeout raises pending errors before and after its wait,
 * so a caller waiting in it sees the interrupt. ApplyConfigProperty adds its own settings and
 * hands other names to the base version. GUI use is switched off whenever an HttpContext can be
 * found by reflection.
 */
using System;
using System.Threading;

namespace App.Archiving
{
	internal class TimedSyncBase : SyncBase2
	{
		protected internal EventSink EventSink = null;

		protected internal int Interval = 0;

		protected internal long Timestamp = 0L;

		protected internal bool AbsoluteTimeout = false;

		protected internal int PollDelay = 1000;

		protected internal Thread MasterThread = null;

		private AttributeDictionary properties = new AttributeDictionary();

		protected internal bool SynchronizeEvents = false;

		private bool useMasterThread = true;

		private bool guiAvailable = false;

		private bool useCustomEventQueue = true;

		private string recordFile = SyncBase2.EmptyString;

		private WaitQueue waitQueue = null;

		internal TimedSyncBase(object syncRoot) : base(syncRoot)
		{
			try
			{
				this.SetGuiAvailable(TimedSyncBase.DefaultGuiAvailable);
			}
			catch (ExceptionFormatter)
			{
			}
		}

		protected internal void SetUseMasterThread(bool value)
		{
			this.useMasterThread = value;
		}

		protected internal bool IsShiftJis()
		{
			bool b = this.useMasterThread;
			return b;
		}

		protected internal void SetSynchronizeEvents(bool value)
		{
			this.SynchronizeEvents = value;
		}

		/// <summary>
		/// Like the bool IsShiftJis above and the bool GetConfigString and string ThrowPending
		/// below, this hides the base member of the same name, so calls through a SyncBase2
		/// reference reach the base version instead.
		/// </summary>
		protected internal bool GetConfigInt()
		{
			bool b = this.SynchronizeEvents;
			return b;
		}

		/// <summary>
		/// Uses the base query-or-set pattern for AbsoluteTimeout, UseMasterThread,
		/// SynchronizeEvents, TimeoutInMilliseconds, GuiAvailable, RecordToFile and
		/// UseCustomAWTEventQueue; other names go to base.ApplyConfigProperty.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConnectionConfig property)
		{
			bool e = property.ml("AbsoluteTimeout");
			if (e)
			{
				e = property.mv();
				if (e)
				{
					return string.Concat(SyncBase2.EmptyString, this.GetConfigString());
				}
				this.SetAbsoluteTimeout(property.jj());
			}
			else
			{
				e = property.ml("UseMasterThread");
				if (e)
				{
					e = property.mv();
					if (e)
					{
						return string.Concat(SyncBase2.EmptyString, this.IsShiftJis());
					}
					this.SetUseMasterThread(property.jj());
				}
				else
				{
					e = property.ml("SynchronizeEvents");
					if (e)
					{
						e = property.mv();
						if (e)
						{
							return string.Concat(SyncBase2.EmptyString, this.GetConfigInt());
						}
						this.SetSynchronizeEvents(property.jj());
					}
					else
					{
						e = property.ml("TimeoutInMilliseconds");
						if (e)
						{
							e = property.mv();
							if (e)
							{
								return string.Concat(SyncBase2.EmptyString, PollDelay == 1);
							}
							// Stored as PollDelay: true gives 1 and false gives 1000, and the
							// query reports true only while PollDelay is 1.
							PollDelay = property.jj() ? 1 : 1000;
						}
						else
						{
							e = property.ml("GuiAvailable");
							if (e)
							{
								e = property.mv();
								if (e)
								{
									return string.Concat(SyncBase2.EmptyString, this.GetGuiAvailable());
								}
								this.SetGuiAvailable(property.jj());
							}
							else
							{
								e = property.ml("RecordToFile");
								if (e)
								{
									e = property.mv();
									if (e)
									{
										return this.ThrowPending();
									}
									this.SetRecordFile(property.jm());
								}
								else
								{
									e = property.ml("UseCustomAWTEventQueue");
									if (!e)
									{
										return base.ApplyConfigProperty(property);
									}
									e = property.mv();
									if (e)
									{
										return string.Concat(this.GetUseCustomEventQueue());
									}
									this.SetUseCustomEventQueue(property.jj());
								}
							}
						}
					}
				}
			}
			return SyncBase2.EmptyString;
		}

		public virtual void SetAbsoluteTimeout(bool value)
		{
			this.AbsoluteTimeout = value;
		}

		public virtual bool GetConfigString()
		{
			bool b = this.AbsoluteTimeout;
			return b;
		}

		public void SetRecordFile(string path)
		{
			recordFile = path;
		}

		public string ThrowPending()
		{
			string b = recordFile;
			return b;
		}

		public virtual void SetInterval(int interval)
		{
			lock (SyncRoot)
			{
				Interval = interval;
				MonitorHelper.ml(SyncRoot);
			}
		}

		public bool GetUseCustomEventQueue()
		{
			bool b = this.useCustomEventQueue;
			return b;
		}

		public void SetUseCustomEventQueue(bool value)
		{
			this.useCustomEventQueue = value;
		}

		internal virtual void RecordTimestamp()
		{
			// With Interval 0 the timestamp stays 0, which RecordTimestampIfNeeded treats as
			// nothing to refresh.
			Timestamp = Interval == 0 ? 0L : ArrayUtil.mp();
		}

		public virtual void Interrupt()
		{
			this.SignalInterrupt();
		}

		internal virtual void SignalInterrupt()
		{
			lock (SyncRoot)
			{
				this.SetPendingException(new ExceptionFormatter(301, "Interrupted."));
				MonitorHelper.ml(SyncRoot);
			}
		}

		private object GetHttpContext()
		{
			Version version = Environment.Version;
			string text = "System.Web.HttpContext, System.Web, Version=" + version.Major + "." + version.Minor + ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
			Type type = Type.GetType(text);
			bool flag = type != null;
			object result;
			if (flag)
			{
				System.Reflection.PropertyInfo property = type.GetProperty("Current");
				flag = (property != null);
				if (flag)
				{
					result = property.GetValue(null, null);
					return result;
				}
			}
			result = null;
			return result;
		}

		private object TryGetHttpContext()
		{
			object result;
			try
			{
				result = this.GetHttpContext();
			}
			catch
			{
				result = null;
			}
			return result;
		}

		public override void Release(bool disposing)
		{
			// Interrupts only on a disposing call made before IsDisposed is set, which Dispose
			// supplies on its first call.
			bool flag = !disposing || IsDisposed;
			if (!flag)
			{
				this.SignalInterrupt();
			}
		}

		public override void SetGuiAvailable(bool available)
		{
			lock (SyncRoot)
			{
				// A request for true holds only when no HttpContext is found; false is stored as
				// given.
				this.guiAvailable = available;
				bool flag2 = !available;
				if (!flag2)
				{
					this.guiAvailable = (this.TryGetHttpContext() == null);
				}
			}
		}

		public bool GetGuiAvailable()
		{
			bool b = this.guiAvailable;
			return b;
		}

		public virtual void RecordTimestampIfNeeded(int elapsed)
		{
			bool b = this.AbsoluteTimeout || Timestamp == 0L;
			if (!b)
			{
				this.RecordTimestamp();
			}
		}

		internal virtual void WaitWithTimeout(int timeout)
		{
			lock (SyncRoot)
			{
				// A negative timeout throws error 201; 0 skips the wait but still checks pending
				// errors.
				bool flag = timeout < 0;
				if (flag)
				{
					throw new ExceptionFormatter(201, "Timeout.");
				}
				base.ThrowPending();
				flag = this.guiAvailable;
				// Application.MessageLoop is per thread, so DoEvents runs only when this thread
				// has a running message loop.
				if (flag)
				{
					flag = System.Windows.Forms.Application.MessageLoop;
					if (flag)
					{
						System.Windows.Forms.Application.DoEvents();
					}
				}
				flag = (timeout > 0);
				if (flag)
				{
					// Each wait is capped at 20 ms: 500 passes 20 and 7 passes 7.
					MonitorHelper.mD(SyncRoot, (timeout > 20) ? 20 : timeout);
				}
				base.ThrowPending();
			}
		}

		private static bool DefaultGuiAvailable = true;

		internal static string[] RoleNames = new string[]{ "CLIENT", "SERVER", "INFO" };
	}
}
