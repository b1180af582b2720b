/*
 * Adds timeout, wait-mode, GUI and culture settings on top of DisposableSync, with a string
 * configuration entry point. ApplyConfig routes each setting name to the accessors here and hands
 * unknown names to SyncBase.ApplyConfig. SetWaitMode, Interrupt and ApplyGuiSetting change shared
 * state under SyncRoot's monitor: WaitMode, the stored error and the GUI flag. WaitAndPump reads
 * that state under the same lock and rethrows stored errors before and after its call on SyncRoot.
 * Dispose reaches Interrupt through DisposeCore, so the next WaitAndPump can rethrow an
 * interruption error. Several accessors hide same-named SyncBase members and return this class's
 * own settings instead.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using App.Archiving;

namespace App.Archiving
{
    /// <summary>
    /// Base class adding configuration, timeout and waiting support.
    /// </summary>
    internal class TimedSync : DisposableSync
    {
        protected internal WaitEvent ActiveWaiter = null;
        /// <summary>
        /// When it is set to 0, no start time is recorded.
        /// </summary>
        protected internal int WaitMode = 0;
        /// <summary>
        /// Recorded start time
        /// </summary>
        protected internal long StartTicks = 0;
        /// <summary>
        /// Whether to use the infinite timeout.
        /// </summary>
        protected internal bool AbsoluteTimeout = false;
        /// <summary>
        /// Maximum milliseconds to wait
        /// </summary>
        protected internal int TimeoutMilliseconds = 1000;

        protected internal System.Threading.Thread MasterThread = null;

        private LockToken lockToken = new LockToken();

        /// <summary>
        /// Whether to use synchronized event callback subsystem
        /// </summary>
        protected internal bool SynchronizeEvents = false;

        /// <summary>
        /// Read back by GetCodePageFlag and set by SetUseMasterThread or the UseMasterThread
        /// setting.
        /// </summary>
        private bool useMasterThread = true;
        private bool guiAvailable = false;
        private bool useCustomEventQueue = true;
        /// <summary>
        /// Holds the RecordToFile setting exactly as given and starts as the empty string.
        /// </summary>
        private String recordFile = SyncBase.EmptyString;
        private EventRecorder eventRecorder = null;
        /// <summary>
        /// Culture names are kept as plain strings: threadCulture is read through GetValue and
        /// threadUICulture through ThrowPending, and ApplyConfig queries can reach both.
        /// </summary>
        private String threadCulture = SyncBase.EmptyString;
        private String threadUICulture = SyncBase.EmptyString;
        /// <summary>
        /// Every constructor call passes this to ApplyGuiSetting, so GUI use starts enabled unless
        /// an HttpContext is found.
        /// </summary>
        private static bool DefaultGuiAvailable = true;
        /// <summary>
        /// Strings describing log transactions
        /// </summary>
        internal static String[] Roles = { "CLIENT", "SERVER", "INFO" };

        /// <summary>
        /// The SyncBase constructor has already set SyncRoot, so ApplyGuiSetting can lock it here;
        /// a ProviderException from it is ignored so construction still completes.
        /// </summary>
        internal TimedSync(System.Object syncRoot) : base(syncRoot)
        {
            try
            {
                ApplyGuiSetting(TimedSync.DefaultGuiAvailable);
            }
            catch (ProviderException)
            {
            }
        }

        protected internal void SetUseMasterThread(bool value)
        {
            useMasterThread = value;
        }
        /// <summary>
        /// Hides SyncBase.GetCodePageFlag rather than overriding it, so the SyncBase constructor
        /// still uses the code-page version; only calls through a TimedSync-typed reference return
        /// the master-thread flag.
        /// </summary>
        protected internal bool GetCodePageFlag()
        {
            return (useMasterThread);
        }
        protected internal void SetSynchronizeEvents(bool value)
        {
            SynchronizeEvents = value;
        }
        /// <summary>
        /// Returns the SynchronizeEvents flag. Like GetValue, SetValue and ThrowPending below, it
        /// hides the SyncBase member of the same name, and SyncBase code, including its charset
        /// settings, keeps using its own version.
        /// </summary>
        protected internal bool GetCount()
        {
            return (SynchronizeEvents);
        }
        public String GetValue()
        {
            return (threadCulture);
        }
        public void SetValue(String value)
        {
            threadCulture = value;
        }
        /// <summary>
        /// Returns the UI culture string and rethrows nothing; WaitAndPump reaches the
        /// error-rethrowing SyncBase.ThrowPending through base.
        /// </summary>
        public String ThrowPending()
        {
            return (threadUICulture);
        }
        public void SetThreadUICulture(String value)
        {
            threadUICulture = value;
        }

        /// <summary>
        /// This method is used to configure the class with parameters as specified in <see cref="SyncBase.ApplyConfigString(String)"/>.
        /// Unknown parameters are passed to the base class.
        /// </summary>
        /// <param name="config">Parameter</param>
        /// <returns>Current value when the setting is queried, otherwise an empty string.</returns>
        protected internal override String ApplyConfig(ConfigReader config)
        {
            // Each branch tests config.jD with one setting name. When config.Kj() is true, the
            // current value is returned as text; otherwise the value read from config is stored
            // and the method returns the empty string at the end.
            if (config.jD("AbsoluteTimeout"))
            {
                if (config.Kj())
                {
                    // Concatenating a bool to the empty string produces "True" or "False".
                    return SyncBase.EmptyString + GetAbsoluteTimeout();
                }
                SetAbsoluteTimeout(config.KA());
            }
            else
            {
                if (config.jD("UseMasterThread"))
                {
                    if (config.Kj())
                    {
                        return SyncBase.EmptyString + GetCodePageFlag();
                    }
                    SetUseMasterThread(config.KA());
                }
                else
                {
                    if (config.jD("SynchronizeEvents"))
                    {
                        if (config.Kj())
                        {
                            return SyncBase.EmptyString + GetCount();
                        }
                        SetSynchronizeEvents(config.KA());
                    }
                    else
                    {
                        if (config.jD("TimeoutInMilliseconds"))
                        {
                            if (config.Kj())
                            {
                                // Only two timeouts are stored. Setting true stores 1 ms and a
                                // later query returns "True"; setting false stores 1000 ms and a
                                // query returns "False".
                                return SyncBase.EmptyString + (TimeoutMilliseconds == 1);
                            }
                            TimeoutMilliseconds = (config.KA()) ? (1) : (1000);
                        }
                        else
                        {
                            if (config.jD("GuiAvailable"))
                            {
                                if (config.Kj())
                                {
                                    return SyncBase.EmptyString + GetGuiAvailable();
                                }
                                // Goes through ApplyGuiSetting, so a true value can still end up
                                // false when an HttpContext exists.
                                ApplyGuiSetting(config.KA());
                            }
                            else
                            {
                                if (config.jD("RecordToFile"))
                                {
                                    if (config.Kj())
                                    {
                                        return GetRecordFile();
                                    }
                                    SetRecordFile(config.KT());
                                }
                                else
                                {
                                    if (config.jD("UseCustomAWTEventQueue"))
                                    {
                                        if (config.Kj())
                                        {
                                            return GetUseCustomEventQueue().ToString();
                                        }
                                        SetUseCustomEventQueue(config.KA());
                                    }
                                    else
                                    {
                                        if (config.jD("ThreadCulture"))
                                        {
                                            if (config.Kj())
                                            {
                                                return GetValue();
                                            }
                                            SetValue(config.KT());
                                        }
                                        else
                                        {
                                            if (config.jD("ThreadUICulture"))
                                            {
                                                if (config.Kj())
                                                {
                                                    return ThrowPending();
                                                }
                                                SetThreadUICulture(config.KT());
                                            }
                                            else
                                            {
                                                // Names not handled here go to SyncBase, which
                                                // handles the security, crypto and charset names and
                                                // throws ProviderException 202 for anything else.
                                                return base.ApplyConfig(config);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return SyncBase.EmptyString;
        }

        /// <summary>
        /// Sets whether to use the infinite timeout
        /// </summary>
        /// <param name="value">Whether to use infinite wait</param>
        public virtual void SetAbsoluteTimeout(bool value)
        {
            AbsoluteTimeout = value;
        }

        public virtual bool GetAbsoluteTimeout()
        {
            return (AbsoluteTimeout);
        }

        public void SetRecordFile(String value)
        {
            recordFile = value;
        }
        public String GetRecordFile()
        {
            return (recordFile);
        }

        /// <summary>
        /// Sets the wait mode and signals the synchronization object.
        /// </summary>
        /// <param name="value">Wait mode to set</param>
        public virtual void SetWaitMode(int value)
        {
            bool lockTaken = false;
            System.Object lockObject = null;
            try
            {
                lockObject = SyncRoot;
                // The lock is held while WaitMode is written and MonitorHelper.jD is called, so
                // code that locks SyncRoot, such as WaitAndPump, sees both as one step.
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                WaitMode = value;
                MonitorHelper.jD(SyncRoot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public bool GetUseCustomEventQueue()
        {
            return (useCustomEventQueue);
        }
        public void SetUseCustomEventQueue(bool value)
        {
            useCustomEventQueue = value;
        }

        /// <summary>
        /// Updates the recorded start time.
        /// </summary>
        internal virtual void UpdateStartTicks()
        {
            // Zero doubles as "no start time": with WaitMode 0 the start is cleared, and otherwise
            // it is taken from Clock.KK().
            StartTicks = (WaitMode == 0) ? (0) : (Clock.KK());
        }

        public virtual void Abort()
        {
            Interrupt();
        }

        /// <summary>
        /// Records an interruption error and signals the synchronization object.
        /// </summary>
        internal virtual void Interrupt()
        {
            bool lockTaken = false;
            System.Object lockObject = null;
            try
            {
                lockObject = SyncRoot;
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                // RecordException locks SyncRoot again, which Monitor allows on the same thread.
                // It keeps only the first stored error, so an error already stored takes
                // precedence over this code 301 interruption.
                RecordException(new ProviderException(301, "Interrupted."));
                MonitorHelper.jD(SyncRoot);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        /// <summary>
        /// Returns the current HttpContext when System.Web is available.
        /// </summary>
        /// <returns>HttpContext or null if unsuccesfull.</returns>
        private System.Object GetHttpContext()
        {
            System.Version version = System.Environment.Version;
            // Builds an assembly-qualified name from the running runtime's major and minor
            // version; for example, runtime 4.0.30319 gives Version=4.0.0.0. Type.GetType returns
            // null when that type can't be found.
            String typeName = "System.Web.HttpContext, System.Web, Version=" + version.Major + "." + version.Minor + ".0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
            System.Type contextType = System.Type.GetType(typeName);
            if (contextType != null)
            {
                System.Reflection.PropertyInfo currentProperty = contextType.GetProperty("Current");
                if(currentProperty != null)
                {
                    // Current is a static property, so it is read with a null target.
                    return currentProperty.GetValue(null,null);
                }
            }
            return null;
        }

        private System.Object TryGetHttpContext()
        {
            try
            {
                return GetHttpContext();
            }
            catch
            {
                // Any reflection or loading failure is treated as no HttpContext.
                return null;
            }
        }
        public override void DisposeCore(bool disposing)
        {
            // DisposableSync passes true only on the first Dispose and sets IsDisposed afterwards,
            // so disposal interrupts only once; a waiter's next ThrowPending then picks up the
            // recorded error.
            if (disposing && !IsDisposed)
            {
                Interrupt();
            }
        }

        /// <summary>
        /// This method is used to allow the thread synchronization via the GUI.
        /// When set to <c>true</c>, GUI is treated as available only when there is no current HttpContext.
        /// </summary>
        /// <param name="value">Whether GUI is available</param>
        public override void ApplyGuiSetting(bool value)
        {
            bool lockTaken = false;
            System.Object lockObject = null;
            try
            {
                lockObject = SyncRoot;
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                guiAvailable = value;
                // False is stored as given. True is kept only when no HttpContext is found, so
                // under a current HttpContext WaitAndPump doesn't call DoEvents.
                if (value)
                {
                    guiAvailable = (TryGetHttpContext() == null);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public bool GetGuiAvailable()
        {
            return (guiAvailable);
        }

        /// <summary>
        /// This method re-updates the start time if timeouts are not infinite.
        /// </summary>
        public virtual void RefreshStartTicks(int value)
        {
            // Restarts timing only when timeouts are finite and a start time was recorded; a
            // StartTicks value of 0 means no timing, so it stays 0.
            if (!(AbsoluteTimeout || StartTicks == 0))
            {
                UpdateStartTicks();
            }
        }

        /// <summary>
        /// Waits for the given time while rethrowing pending errors.
        /// </summary>
        /// <param name="timeout">Milliseconds to wait</param>
        internal virtual void WaitAndPump(int timeout)
        {
            bool lockTaken = false;
            System.Object lockObject = null;
            try
            {
                lockObject = SyncRoot;
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);
                // A negative timeout is reported as ProviderException 201 instead of leading to a
                // wait.
                if (timeout < 0)
                {
                    throw new ProviderException(201, "Timeout.");
                }
                // Rethrows and clears a stored error first, then a pending callback error. The
                // base prefix is required because this class's ThrowPending only returns a string.
                base.ThrowPending();
                if (guiAvailable)
                {
                    // DoEvents runs only while a message loop is active on this thread, so GUI
                    // messages are processed between waits.
                    if (System.Windows.Forms.Application.MessageLoop)
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
                if (timeout > 0)
                {
                    // Passes at most 20 to MonitorHelper.jK: a timeout of 500 passes 20, a timeout
                    // of 7 passes 7, and 0 skips the call.
                    MonitorHelper.jK(SyncRoot, (timeout > 20) ? (20) : (timeout));
                }
                // The check is repeated after the call above, so an error stored in the meantime
                // is thrown before returning.
                base.ThrowPending();
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        }
    }
}
