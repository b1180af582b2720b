/*
 * Holds the execution options of a settings object: flags for timeouts, master-thread use, event
 * synchronization, GUI availability and a custom event queue, plus strings for a record file and
 * thread cultures. ReadSetting looks these up by option name, either returning the current value
 * as text or setting a new one, and passes unknown names to the base class. WaitFor, SetWaitCount
 * and SignalInterrupt all run under the shared dkx lock, so a wait and its signals are serialized.
 * GUI availability is turned off when a web request context is found through reflection.
 */
namespace App.Metadata
{
    #region class ExecutionSettings
    internal class ExecutionSettings : SettingsBase
    {
        /// <summary>
        /// Result handler for this execution, unset until assigned elsewhere.
        /// </summary>
        protected internal ResultHandler
             Handler = null;
        protected internal int
             WaitCount = 0;
        /// <summary>
        /// Zero means no stamp is held; CheckTimeout refreshes it only while it is non-zero.
        /// </summary>
        protected internal long
             LastStamp = 0L;
        protected internal bool
             AbsoluteTimeout = false;
        /// <summary>
        /// Through ReadSetting this only ever takes 1 or 1000.
        /// </summary>
        protected internal int
             TimeoutInMilliseconds = 1000;
        protected internal System.Threading.Thread
             MasterThread = null;
        private EntryList
             entries = new EntryList();
        protected internal bool
             SyncEvents = false;
        private bool useMasterThread = true;
        private bool guiAvailable = false;
        private bool useCustomEventQueue = true;
        private string
             recordToFile = Defaults.dkk;
        private ConfigSource
             configSource = null;
        private string 
             threadCulture = Defaults.dkk, threadUICulture = Defaults.dkk;
        /// <summary>
        /// A failure to set the default GUI availability is ignored, so construction still
        /// completes.
        /// </summary>
        internal ExecutionSettings(object owner) : base(owner)
        {
            try
            {
                SetGuiAvailable(defaultGuiAvailable);
            }
            catch (ArchiveException)
            {
            }
        }
        protected internal void SetUseMasterThread(bool value)
        {
            useMasterThread = value;
        }
        protected internal bool GetUseMasterThread()
        {
            bool a; a = useMasterThread;
            return a;
        }
        protected internal void SetSyncEvents(bool value)
        {
            SyncEvents = value;
        }
        protected internal bool GetSyncEvents()
        {
            bool a; a = SyncEvents;
            return a;
        }
        public string GetThreadCulture()
        {
            string a; a = threadCulture;
            return a;
        }
        public void SetThreadCulture(string value)
        {
            threadCulture = value;
        }
        public string GetThreadUICulture()
        {
            string a; a = threadUICulture;
            return a;
        }
        public void SetThreadUICulture(string value)
        {
            threadUICulture = value;
        }
        /// <summary>
        /// Each known option either returns its current value when option.cN() holds, or stores a
        /// new value and returns Defaults.dkk. Unrecognized names go to the base class.
        /// </summary>
        protected internal override string ReadSetting(OptionReader option)
        {
            if (option.NS("AbsoluteTimeout"))
            {
                if (option.cN()) {
                    return Defaults.dkk + GetAbsoluteTimeout();
                }
                SetAbsoluteTimeout(option.ck());
            }
            else if (option.NS("UseMasterThread")) {
                if (option.cN()) {
                    return Defaults.dkk + GetUseMasterThread();
                }
                SetUseMasterThread(option.ck());
            }
            else if (option.NS("SynchronizeEvents")) {
                if (option.cN()) {
                    return Defaults.dkk + GetSyncEvents();
                }
                SetSyncEvents(option.ck());
            }
            else if (option.NS("TimeoutInMilliseconds")) {
                if (option.cN()) {
                    // Reports true only when the timeout is exactly 1. A value of 500 set directly
                    // on the field would be reported as false.
                    return Defaults.dkk + (TimeoutInMilliseconds == 1);
                }
                // The option acts as a switch that selects the 1 ms value when true and the 1000
                // ms default when false.
                TimeoutInMilliseconds =
                 option.ck() ? 1 : 1000;
            }
            else if (option.NS("GuiAvailable")) {
                if (option.cN()) {
                    return Defaults.dkk + GetGuiAvailable();
                }
                SetGuiAvailable(option.ck());
            }
            else if (option.NS("RecordToFile")) {
                if (option.cN()) {
                    return GetRecordToFile();
                }
                SetRecordToFile(option.cJ());
            }
            else if (option.NS("UseCustomAWTEventQueue")) {
                if (option.cN()) {
                    // This option is rendered with ToString rather than the Defaults.dkk
                    // concatenation used by the other flags.
                    return GetUseCustomEventQueue().ToString();
                }
                SetUseCustomEventQueue(option.ck());
            }
            else if (option.NS("ThreadCulture")) {
                if (option.cN())
                {
                    return GetThreadCulture();
                }
                SetThreadCulture(option.cJ());
            }
            else if (option.NS("ThreadUICulture"))
            {
                if (option.cN()) {
                    return GetThreadUICulture();
                }
                SetThreadUICulture(option.cJ());
            }
            else {
                return base.ReadSetting(option);
            }
            return Defaults.dkk;
        }
        public virtual void SetAbsoluteTimeout(bool value)
        {
            AbsoluteTimeout = value;
        }
        public virtual bool GetAbsoluteTimeout()
        {
            bool a; a = AbsoluteTimeout; return a;
        }
        public void SetRecordToFile(string value)
        {
            recordToFile = value;
        }
        public string GetRecordToFile()
        {
            string a; a = recordToFile;
            return a;
        }
        public virtual void SetWaitCount(int value)
        {
            // Uses the same lock that WaitFor and SignalInterrupt hold, so the new count and its
            // signal are not interleaved with a wait.
            lock (dkx)
            {
                WaitCount = value;
                EventSignal.NS(dkx);
            }
        }
        public bool GetUseCustomEventQueue()
        {
            bool a; a = useCustomEventQueue; return a;
        }
        public void SetUseCustomEventQueue(bool value)
        {
            useCustomEventQueue = value;
        }
        internal virtual void UpdateLastStamp()
        {
            // When WaitCount is zero the stamp is cleared to 0, which disables later refreshes in
            // CheckTimeout.
            LastStamp = (WaitCount == 0) ? 0L : ArrayUtility.cc();
        }
        public virtual void Interrupt()
        {
            SignalInterrupt();
        }
        internal virtual void SignalInterrupt()
        {
            lock (dkx)
            {
                // Error 301 marks an interruption, unlike error 201 that WaitFor raises for a
                // negative timeout.
                NS(new ArchiveException(
                 301,
                 "Interrupted."));
                EventSignal.NS(dkx);
            }
        }
        private object GetHttpContext()
        {
            // The assembly version follows the running runtime's major and minor numbers.
            System.Version a; a = System.Environment.Version;
            string d;
            System.Type m;
            System.Reflection.PropertyInfo n;
            // System.Web is located by name through reflection, so the class does not need a
            // compile-time reference to it. Type.GetType returns null when the type cannot be
            // loaded.
            d = "System.Web.HttpContext, System.Web, Version=" + a.Major + "."
             + a.Minor + ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
            m = System.Type.GetType(d);
            if (null != m)
            {
                n = m.GetProperty("Current");
                if (null != n)
                {
                    // Reads the static Current property, which is null outside a web request.
                    return
                     n.GetValue(null, null);
                }
            }
            return null;
        }
        private object TryGetHttpContext()
        {
            try
            {
                return GetHttpContext();
            }
            catch
            {
                return null;
            }
        }
        public override void UpdateInterrupt(bool value)
        {
            // Signals only when an interrupt is requested and dkw is false.
            if (value && !dkw)
            {
                SignalInterrupt();
            }
        }
        public override void SetGuiAvailable(bool value)
        {
            lock (dkx)
            {
                guiAvailable = value;
                if (value)
                {
                    // A request for a GUI is turned down when an HttpContext is present. If none
                    // is found, or the lookup fails, the value stays true.
                    guiAvailable = (null == TryGetHttpContext());
                }
            }
        }
        public bool GetGuiAvailable()
        {
            bool a; a = guiAvailable;
            return a;
        }
        public virtual void CheckTimeout(int elapsed)
        {
            // The elapsed argument does not affect the result. The stamp is refreshed only for
            // relative timeouts that already hold a stamp.
            if (!AbsoluteTimeout
             && 0L != LastStamp)
            {
                UpdateLastStamp();
            }
        }
        internal virtual void WaitFor(int milliseconds)
        {
            lock (dkx)
            {
                // Negative timeouts are rejected before any waiting takes place.
                if (milliseconds < 0)
                {
                    throw new ArchiveException(
                     201,
                     "Timeout.");
                }
                base.NZ();
                // Windows Forms messages are pumped only when the GUI is available and the current
                // thread runs a message loop.
                if (guiAvailable && System.Windows.Forms.Application.MessageLoop)
                {
                    System
                     .Windows
                     .Forms
                     .Application.DoEvents();
                }
                if (milliseconds > 0)
                {
                    // Each call waits at most 20 ms. For example, 50 gives a 20 ms wait, 7 gives 7
                    // ms, and 0 skips the wait.
                    EventSignal.Nc(dkx, (milliseconds > 20) ? 20 : milliseconds);
                }
                base.NZ();
            }
        }
        /// <summary>
        /// The initial GUI setting used by every new instance.
        /// </summary>
        private static bool defaultGuiAvailable = true;
        /// <summary>
        /// Three mode names in the order CLIENT, SERVER, INFO.
        /// </summary>
        internal static string[] ModeNames = new string[]{
         "CLIENT", "SERVER", "INFO"};
    }
    #endregion
}
