/*
 * Session-level configuration on top of ConfigurableBase. It adds timeout state, GUI detection,
 * culture strings, a record file path and worker flags, and handles its own configuration keys
 * before passing the rest to the base. Interrupt and disposal record a ZipException through
 * RecordException. WaitWithTimeout throws any pending exception under SyncRoot before and after
 * each short wait, so a blocked caller learns of the interrupt there. GUI availability is forced
 * off whenever a current System.Web HttpContext is found.
 */
using System;

namespace ZipOpsc {
    internal class SessionConfiguration : ConfigurableBase {
		internal static string[] ModeNames = new String[] {
			"CLIENT",
			"SERVER",
			"INFO"
		};
		private static bool DefaultGuiAvailable = true;
		protected internal WorkerTask CurrentTask = null;
		protected internal int TimeoutValue=0;
		protected internal long TimeoutTicks=0;
		protected internal bool AbsoluteTimeoutEnabled=false;
		/// <summary>
		/// Unit multiplier for timeouts: 1000 by default, and 1 after TimeoutInMilliseconds is set
		/// to true.
		/// </summary>
		protected internal int TimeoutMilliseconds=1000;
		protected internal System.Threading.Thread WorkerThread = null;
		protected internal bool SynchronizeEvents=false;
		private bool guiAvailable=false;
		private bool customAwtEventQueue = true;
		private String threadCulture = "";
		private ThreadHelpers.x useMasterThread = new ThreadHelpers.x();
		internal int RetryLimit;
		internal bool IsRecording=false;
		internal bool IsLocked=false;
		internal byte[] Buffer=null;
		internal string CurrentLine="";
		internal ReadStream CurrentStream=null;
		internal ReadStream NextStream=null;
		internal bool IsOpen=false;
		internal bool IsRunning=false;
		internal bool IsCancelled=false;
		internal bool IsSuspended=false;
		internal bool IsFinished=false;
		internal IIndexedSetter WorkQueueHandle;

		/// <summary>
		/// The base constructor has already set SyncRoot, which SetGuiAvailable locks on. If the
		/// resource lookup throws, the static default of true is used, and SetGuiAvailable still
		/// lowers it to false inside a web request.
		/// </summary>
		internal SessionConfiguration(Object synch)
		: base(synch) {
			Gate = new ObjectList();
			useMasterThread.A = true;
			guiAvailable = false;
			customAwtEventQueue = true;
			RecordFilePath = "";
			Owner = null;
			threadCulture = "";
			ThreadUICulture = "";
			try {
				try {
					this.SetGuiAvailable(ResourceLookup.F(724, 'ʎ') != null);
				} catch (Exception) {
					SetGuiAvailable(DefaultGuiAvailable);
				}
			} catch (ZipException) {
			}
		}

		protected internal void SetUseMasterThread(bool v) {
			useMasterThread.A = v;
		}

		protected internal bool GetUseMasterThread() {
			return useMasterThread.A;
		}

		protected internal void SetSynchronizeEvents(bool v) {
			SynchronizeEvents = v;
		}

		protected internal bool IsSynchronizeEvents() {
			return SynchronizeEvents;
		}


		public String GetThreadCulture() {
			return this.threadCulture;
		}

		/// <summary>
		/// This hides the base SetStringSetting rather than overriding it, so the ThreadCulture key
		/// lands here while the base "charset" key still reaches the setting store.
		/// </summary>
		public void SetStringSetting(String c) {
			threadCulture=c;
		}

		public String GetThreadUICulture() {
			return this.ThreadUICulture;
		}

		public void SetThreadUICulture(String a) {
			this.ThreadUICulture=a;
		}

		/// <summary>
		/// Session keys follow the same query-or-set rule as the base, and all other names go to
		/// base.ApplyConfigProperty.
		/// </summary>
		protected internal override string ApplyConfigProperty(ConfigPropertyReader config) {
			if (config.MatchesName("AbsoluteTimeout")) {
				if (config.IsFlag()) {
					return "" + IsAbsoluteTimeout();
				}
				this.SetAbsoluteTimeout(config.AsBool());
			} else if (config.MatchesName("UseMasterThread")) {
				if (config.IsFlag()) {
					return "" + GetUseMasterThread();
				}
				SetUseMasterThread(config.AsBool());
			} else if (config.MatchesName("SynchronizeEvents")) {
				if (config.IsFlag()) {
					return "" + IsSynchronizeEvents();
				}
				SetSynchronizeEvents(config.AsBool());
			} else if (config.MatchesName("TimeoutInMilliseconds")) {
				if (config.IsFlag()) {
					// Reports True only while the multiplier is 1, meaning milliseconds were
					// chosen.
					return "" + (TimeoutMilliseconds==1);
				}
				TimeoutMilliseconds=config.AsBool() ? 1 : 1000;
			} else if (config.MatchesName("GuiAvailable")) {
				if (config.IsFlag()) {
					return "" + this.IsGuiAvailable();
				}
				this.SetGuiAvailable(config.AsBool());
			} else if(config.MatchesName("RecordToFile")) {
				if(config.IsFlag()) {
					// This resolves to this class's string GetDefaultEncodingFlag, so the query
					// returns the record file path rather than the base encoding flag.
					return GetDefaultEncodingFlag();
				}
				this.SetRecordFile(config.Value());
			} else if (config.MatchesName("UseCustomAWTEventQueue")) {
				if (config.IsFlag()) {
					return "" + IsCustomAwtEventQueue();
				}
				this.SetCustomAwtEventQueue(config.AsBool());
			} else if (config.MatchesName("ThreadCulture")) {
				if (config.IsFlag()) {
					return GetThreadCulture();
				}
				this.SetStringSetting(config.Value());
			} else if (config.MatchesName("ThreadUICulture")) {
				if (config.IsFlag()) {
					return GetThreadUICulture();
				}
				this.SetThreadUICulture(config.Value());
			} else {
				return base.ApplyConfigProperty(config);
			}
			return "";
		}

		public virtual void SetAbsoluteTimeout(bool value) {
			AbsoluteTimeoutEnabled = value;
		}

		public virtual bool IsAbsoluteTimeout() {
			return AbsoluteTimeoutEnabled;
		}

		public void SetRecordFile(String value) {
			RecordFilePath = value;
		}

		/// <summary>
		/// This hides the base int method of the same name; the base constructor's call still runs
		/// the base version, because it is not overridden.
		/// </summary>
		public String GetDefaultEncodingFlag() {
			return RecordFilePath;
		}

		public virtual void SetTimeoutValue(int to) {
			lock (SyncRoot) {
				TimeoutValue=to;
				ArrayHelper.Discard(SyncRoot);
			}
		}


		public bool IsCustomAwtEventQueue() {
			return customAwtEventQueue;
		}

		public void SetCustomAwtEventQueue(bool value) {
			customAwtEventQueue=value;
		}

		internal virtual void ComputeTimeoutTicks() {
			// Zero means no timeout; otherwise the current Unix time in milliseconds marks the
			// start.
			TimeoutTicks = TimeoutValue == 0 ? 0 : ZipUtilities.GetUnixTimeMilliseconds();
		}

		public virtual void Interrupt() {
			InterruptWork();
		}

		/// <summary>
		/// The interrupt is not recorded if another exception is already pending; in either case
		/// WaitWithTimeout throws whichever exception is pending.
		/// </summary>
		internal virtual void InterruptWork() {
			lock (SyncRoot) {
				RecordException(new ZipException(301, "Interrupted."));
				ArrayHelper.Discard(SyncRoot);
			}
		}

		private Object GetHttpContext() {
			// The assembly-qualified name is built from the running runtime's major and minor
			// version, and the static Current property is read by reflection; the method returns
			// null when the type or property is not found.
			Type HttpCtx = Type.GetType("System.Web.HttpContext, System.Web, Version=" + Environment.Version.Major + "." + Environment.Version.Minor + ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");

			if (HttpCtx != null) {
				System.Reflection.PropertyInfo Prop = HttpCtx.GetProperty("Current");
				if (Prop != null) {
					return Prop.GetValue(null, null);
				}
			}

			return null;
		}

		private Object TryGetHttpContext() {
			try {
				return GetHttpContext();
			}
			catch {
				// Any reflection failure is treated as having no web context.
				return null;
			}
		}

		public override void DisposeCore(bool throwException) {
			// Dispose passes true only on its first call, so the interrupt is recorded at most
			// once through disposal.
			if (throwException && !IsDisposed) {
				InterruptWork();
			}
		}

		public override void SetGuiAvailable(bool value) {
			lock (SyncRoot) {
				guiAvailable = value;
				if (value) {
					// Inside a web request, where a current HttpContext exists, the GUI is
					// reported unavailable even when it is requested.
					guiAvailable = this.TryGetHttpContext() == null;
				}
			}
		}

		public override bool IsGuiAvailable() {
			return guiAvailable;
		}

		public virtual void UpdateTimeout(int remainingTime) {
			// Only a running sliding timeout has its start time reset; an absolute timeout keeps
			// its first start.
			if (!AbsoluteTimeoutEnabled && TimeoutTicks != 0) {
				this.ComputeTimeoutTicks();
			}
		}

		internal virtual void WaitWithTimeout(int value) {
			lock (SyncRoot) {
				// A negative remaining time means the deadline has already passed.
				if (value < 0) {
					throw new ZipException(201, "Timeout.");
				}

				// Errors are checked before the wait and again after it, so an interrupt recorded
				// during the wait is thrown on return.
				ThrowPendingErrors();

				if (guiAvailable && MemoryStreamReader.IsMessageLoopRunning(534, 'ȃ')) {
					TraceWriter.v('ł', 'ė');
				}

				if (value > 0) {
					// Each wait is capped at 20: a value of 50 becomes 20, and zero skips the wait
					// and only checks for errors.
					ArrayHelper.CheckIndex(SyncRoot, value > 20 ? 20 : value);
				}
				ThrowPendingErrors();
			}
		}
	}
}
