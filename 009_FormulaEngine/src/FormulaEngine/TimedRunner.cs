/*
 * Holds the settings and wait logic of a runner that waits on a shared lock object. ProcessOption
 * reads or writes each setting by name and hands unknown names to the base runner. SetPhase,
 * Cancel and HandleCancellation change state under SyncRoot and pulse it, so a thread blocked in
 * WaitWithMessagePump wakes and rechecks. The GUI flag decides whether waiting also pumps Windows
 * Forms messages, and it is turned off when an ASP.NET request context is found.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;

namespace FormulaEngine {
    internal class TimedRunner : RunnerBase {
        protected internal Listener Listener = null;
        protected internal int Phase = 0;
        protected internal long StartTicks = 0L;
        protected internal bool UseAbsoluteTimeout = false;
        /// <summary>
        /// ProcessOption only ever stores 1 or 1000 here.
        /// </summary>
        protected internal int TimeoutMilliseconds = 1000;
        protected internal System.Threading.Thread MasterThread = null;
        private ObjectList2 pendingItems = new ObjectList2();
        protected internal bool SynchronizeEvents = false;
        private bool useMasterThread = true;
        private bool guiAvailable = false;
        private bool useCustomAWTEventQueue = true;
        private string recordFile = RunnerConstants.Empty;
        private FileWriteStream recordStream = null;
        private string threadCulture = RunnerConstants.Empty;
        private string threadUICulture = RunnerConstants.Empty;

        /// <summary>
        /// The constructor passes this to SetGuiAvailable, so a new runner turns the GUI flag on
        /// only when no web request context is present.
        /// </summary>
        private static bool DefaultGuiAvailable = true;
        internal static string[] ModeNames = new string[] {
            "CLIENT", "SERVER", "INFO"
        };

        internal TimedRunner(object owner)
            : base(owner) {
            // A ProcessingException from SetGuiAvailable is swallowed, which leaves guiAvailable
            // at its field default of false.
            try {
                SetGuiAvailable(TimedRunner.DefaultGuiAvailable);
            } catch (ProcessingException) {
            }
        }

        protected internal void SetUseMasterThread(bool value) {
            useMasterThread = value;
        }

        protected internal bool GetUseMasterThread() {
            bool result = useMasterThread;
            return result;
        }

        protected internal void SetSynchronizeEvents(bool value) {
            SynchronizeEvents = value;
        }

        protected internal bool GetSynchronizeEvents() {
            bool result = SynchronizeEvents;
            return result;
        }

        public string GetThreadCulture() {
            string result = threadCulture;
            return result;
        }

        public void SetThreadCulture(string value) {
            threadCulture = value;
        }

        public string GetThreadUICulture() {
            string result = threadUICulture;
            return result;
        }

        public void SetThreadUICulture(string value) {
            threadUICulture = value;
        }

        /// <summary>
        /// For each known name, a flag-form option returns the current value as a string and
        /// changes nothing. A valued option stores the new value and returns an empty string. For
        /// example, a flag-form query of AbsoluteTimeout returns "False" by default.
        /// </summary>
        protected internal override string ProcessOption(KeyValueSetting option) {
            if (option.MatchesName("AbsoluteTimeout")) {
                if (option.IsFlag()) {
                    return RunnerConstants.Empty + GetAbsoluteTimeout();
                }

                this.SetAbsoluteTimeout(option.AsBool());
            } else if (option.MatchesName("UseMasterThread")) {
                if (option.IsFlag()) {
                    return RunnerConstants.Empty + GetUseMasterThread();
                }

                SetUseMasterThread(option.AsBool());
            } else if (option.MatchesName("SynchronizeEvents")) {
                if (option.IsFlag()) {
                    return RunnerConstants.Empty + GetSynchronizeEvents();
                }

                SetSynchronizeEvents(option.AsBool());
            } else if (option.MatchesName("TimeoutInMilliseconds")) {
                if (option.IsFlag()) {
                    // Reports whether the 1 ms setting is active: after
                    // TimeoutInMilliseconds=true, TimeoutMilliseconds is 1 and this returns
                    // "True".
                    return RunnerConstants.Empty + (TimeoutMilliseconds == 1);
                }

                TimeoutMilliseconds = option.AsBool() ? 1 : 1000;
            } else if (option.MatchesName("GuiAvailable")) {
                if (option.IsFlag()) {
                    return RunnerConstants.Empty + GetGuiAvailable();
                }

                SetGuiAvailable(option.AsBool());
            } else if (option.MatchesName("RecordToFile")) {
                if (option.IsFlag()) {
                    return GetRecordFile();
                }

                SetRecordFile(option.GetRawValue());
            } else if (option.MatchesName("UseCustomAWTEventQueue")) {
                if (option.IsFlag()) {
                    return RunnerConstants.Empty + GetUseCustomAWTEventQueue();
                }

                this.SetUseCustomAWTEventQueue(option.AsBool());
            } else if (option.MatchesName("ThreadCulture")) {
                if (option.IsFlag()) {
                    return GetThreadCulture();
                }

                this.SetThreadCulture(option.GetRawValue());
            } else if (option.MatchesName("ThreadUICulture")) {
                if (option.IsFlag()) {
                    return GetThreadUICulture();
                }

                this.SetThreadUICulture(option.GetRawValue());
            } else {
                return base.ProcessOption(option);
            }

            return RunnerConstants.Empty;
        }

        public virtual void SetAbsoluteTimeout(bool value) {
            UseAbsoluteTimeout = value;
        }

        public virtual bool GetAbsoluteTimeout() {
            bool result = UseAbsoluteTimeout;
            return result;
        }

        public void SetRecordFile(string value) {
            recordFile = value;
        }

        public string GetRecordFile() {
            string result = recordFile;
            return result;
        }

        /// <summary>
        /// The phase is written and SyncRoot pulsed inside one lock, so a waiter cannot miss the
        /// change between its check and its wait.
        /// </summary>
        public virtual void SetPhase(int value) {
            lock (SyncRoot) {
                Phase = value;
                CollectionHelpers.PulseAll(SyncRoot);
            }
        }

        public bool GetUseCustomAWTEventQueue() {
            bool result = useCustomAWTEventQueue;
            return result;
        }

        public void SetUseCustomAWTEventQueue(bool value) {
            useCustomAWTEventQueue = value;
        }

        internal virtual void RecordStartTicks() {
            // Phase 0 stores 0, which marks the clock as not started. Any other phase stores the
            // current Unix time in milliseconds.
            StartTicks = (Phase == 0) ? 0L : SystemHelper.UnixMillisNow();
        }

        public virtual void Cancel() {
            this.SignalInterrupted();
        }

        internal virtual void SignalInterrupted() {
            lock (SyncRoot) {
                // Recording the error before pulsing lets a woken waiter's ThrowIfFailed call
                // surface code 301.
                SetError(new ProcessingException(301, "Interrupted."));
                CollectionHelpers.PulseAll(SyncRoot);
            }
        }

        private object GetHttpContext() {
            var version = System.Environment.Version;
            var typeValue = "System.Web.HttpContext, System.Web, Version=" + version.Major + "." + version.Minor +
                            ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

            var type = Type.GetType(typeValue);
            if (type != null) {
                var prop = type.GetProperty("Current");
                if (prop != null) {
                    object val = prop.GetValue(null, null);
                    return val;
                }
            }

            return null;
        }

        private object TryGetHttpContext() {
            try {
                return this.GetHttpContext();
            } catch {}
            return null;
        }

        public override void HandleCancellation(bool cancelled) {
            // A cancellation that arrives after completion is ignored, so a finished run keeps its
            // result instead of gaining error 301.
            if (cancelled && !IsCompleted) {
                this.SignalInterrupted();
            }
        }

        public override void SetGuiAvailable(bool value) {
            lock (SyncRoot) {
                guiAvailable = value;
                if (value) {
                    // A request to enable the GUI is kept only outside a web request. Inside one,
                    // SetGuiAvailable(true) still leaves the flag false.
                    guiAvailable = (this.TryGetHttpContext() == null);
                }
            }
        }

        public bool GetGuiAvailable() {
            bool result = guiAvailable;
            return result;
        }

        public virtual void RefreshStartTicks(int value) {
            // Restarts the clock only for relative timeouts that have already started. An absolute
            // timeout keeps its first start time, and StartTicks 0 stays unstarted.
            if (!UseAbsoluteTimeout && StartTicks != 0L) {
                this.RecordStartTicks();
            }
        }

        internal virtual void WaitWithMessagePump(int milliseconds) {
            lock (SyncRoot) {
                // A negative remaining time means the deadline has passed, so this throws error
                // 201 instead of waiting.
                if (milliseconds < 0) {
                    throw new ProcessingException(201, "Timeout.");
                }

                base.ThrowIfFailed();
                // Messages are pumped only when the GUI flag is on and a Windows Forms message
                // loop runs on this thread. This happens while SyncRoot is still held.
                if (guiAvailable && Application.MessageLoop) {
                    Application.DoEvents();
                }

                if (milliseconds > 0) {
                    // Each wait is capped at a 20 ms slice so callers loop and pump messages
                    // again. For example, 500 waits 20, 5 waits 5, and 0 skips waiting.
                    CollectionHelpers.WaitFor(SyncRoot, (milliseconds > 20) ? 20 : milliseconds);
                }

                // Checked again after waking so that an interrupt signalled during the wait is
                // raised at once.
                base.ThrowIfFailed();
            }
        }
    }
}
