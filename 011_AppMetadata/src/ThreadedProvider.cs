/*
 * Adds timeout, threading, event, GUI and recording settings to ProviderBase, all reachable by
 * name through ApplyConfig. It coordinates waiting and interruption on syncRoot: SignalInterrupted
 * stores error 301, and WaitWithMessagePump rethrows stored errors before and after each bounded
 * wait. Several getters reuse base method names with new, such as GetCharset returning
 * absoluteTimeout and ThrowPendingErrors returning recordFile. Because these hide rather than
 * override, calls through a ProviderBase reference reach the base versions, so WaitWithMessagePump
 * calls base.ThrowPendingErrors explicitly.
 */
using System;
using System.Threading;
using System.Windows.Forms;


namespace App.Metadata
{
    /// <summary>
    /// Provides timer-functionality.
    /// </summary>
    internal class ThreadedProvider : ProviderBase
    {
        protected internal PendingRequest activeRequest = null;
        protected internal int waitState = 0;
        protected internal long startTicks = 0L;
        protected internal bool absoluteTimeout = false;
        /// <summary>
        /// Holds either 1 or the default 1000; the "TimeoutInMilliseconds" setting switches between
        /// the two.
        /// </summary>
        protected internal int timeoutMilliseconds = 1000;
        protected internal Thread masterThread = null;
        internal static string[] ModeNames = {"CLIENT", "SERVER", "INFO"};
        private ObjectList items = new ObjectList();
        protected internal bool synchronizeEvents = false;
        private bool useMasterThread = true;
        private bool guiAvailable = false;
        private bool customEventQueue = true;
        private string recordFile = ProviderBase.emptyString;            // RecordToFile, Filename
        private EventRecorder eventRecorder = null;
        private static bool defaultGuiAvailable = true;

        /// <summary>
        /// The base constructor has already set syncRoot, which SetGuiAvailable locks on. An
        /// ExceptionFormatter thrown here is swallowed, leaving guiAvailable false.
        /// </summary>
        internal ThreadedProvider(Object q) : base( q )
        {
			try{SetGuiAvailable(defaultGuiAvailable); } catch(ExceptionFormatter ){ }
		}

        /// <summary>
        /// Setzt die Eigenschaft useMasterThread.
        /// </summary>
        /// <param name="q">Neuer Wert der Eigenschaft useMasterThread.</param>
        protected internal void SetUseMasterThread(bool q)
        {
            useMasterThread = q;
        }

        /// <summary>
        /// Liefert den Wert der Eigenschaft useMasterThread.
        /// </summary>
        /// <returns>Der Wert der Eigenschaft useMasterThread.</returns>
        protected internal new bool GetCodePageFlag()
        {
            return useMasterThread;
        }

        /// <summary>
        /// Setzt die Eigenschaft synchronizeEvents.
        /// </summary>
        /// <param name="q">Neuer Wert der Eigenschaft synchronizeEvents.</param>
        protected internal void SetSynchronizeEvents(bool q)
        {
            synchronizeEvents = q;
        }

        /// <summary>
        /// Liefert den Wert der Eigenschaft synchronizeEvents.
        /// </summary>
        /// <returns>Der Wert der Eigenschaft synchronizeEvents.</returns>
        protected internal new bool GetCharsetMode()
        {
            return synchronizeEvents;
        }

        /// <summary>
        /// Names not handled here fall through to ProviderBase.ApplyConfig, which throws for
        /// unknown names. Reads go through the hiding getters of this class.
        /// </summary>
        protected internal override string ApplyConfig(ConfigReader q)
        {
            if( q.uL( "AbsoluteTimeout" ) )
			{
				if( q.ux() )
				{
					return (emptyString + GetCharset());
				}
				SetAbsoluteTimeout(q.NN());
				return emptyString;
			}
            else if( q.uL( "UseMasterThread" ) )
			{
				if( q.ux() )
				{
					return (emptyString + GetCodePageFlag());
				}
				SetUseMasterThread(q.NN());
				return emptyString;
			}
			else if( q.uL( "SynchronizeEvents" ) )
			{
				if( q.ux() )
				{
					return (emptyString + GetCharsetMode());
				}
				SetSynchronizeEvents(q.NN());
				return emptyString;
			}
			else if( q.uL( "TimeoutInMilliseconds" ) )
			{
				if( q.ux() )
				{
					// Reports the flag stored below. Setting true yields timeoutMilliseconds 1,
					// which reads back as "True"; setting false yields 1000, which reads back as
					// "False".
					return( emptyString + (timeoutMilliseconds == 1) );
				}
				timeoutMilliseconds = q.NN() ? 1 : 1000;
				return emptyString;
			}
			else if( q.uL( "GuiAvailable" ) )
			{
				if( q.ux() )
				{
					return( emptyString + GetGuiAvailable() );
				}
				SetGuiAvailable(q.NN());
				return emptyString;
			}
			else if( q.uL( "RecordToFile" ) )
			{
				if( q.ux() )
				{
					// This ThrowPendingErrors is the hiding version, which only returns
					// recordFile.
					return ThrowPendingErrors();
				}
				SetRecordFile(q.Nu());
				return emptyString;
			}
			else if( q.uL( "UseCustomAWTEventQueue" ) )
			{
				if( q.ux() )
				{
					return( emptyString + GetCustomEventQueue() );
				}
				SetCustomEventQueue(q.NN());
				return emptyString;
			}
            return base.ApplyConfig(q);
        }

        /// <summary>
        /// Setzt die Eigenschaft AbsoluteTimeout.
        /// </summary>
        /// <param name="q">Neuer Wert der Eigenschaft AbsoluteTimeout.</param>
        public virtual void SetAbsoluteTimeout( bool q )
        {
			absoluteTimeout = q;
        }

        /// <summary>
        /// Liefert den Wert der Eigenschaft AbsoluteTimeout.
        /// </summary>
        /// <returns>Der Wert der Eigenschaft AbsoluteTimeout.</returns>
        public new virtual bool GetCharset()
        {
			return absoluteTimeout;
        }

        public void SetRecordFile(string q)
        {
            recordFile = q;
        }

        public new string ThrowPendingErrors()
        {
            return recordFile;
        }

        public virtual void SetWaitState( int q )
        {
            lock(syncRoot)
			{
                waitState = q;
                MonitorHelper.uL(syncRoot);
			}
        }

        /// <summary>
        /// Liefert die Eigenschaft UseCustomAWTEventQueue.
        /// </summary>
        public bool GetCustomEventQueue()
        {
            return customEventQueue;
        }

        /// <summary>
        /// Setzt die Eigenschaft UseCustomAWTEventQueue.
        /// </summary>
        public void SetCustomEventQueue(bool q)
        {
            customEventQueue = q;
        }

        internal virtual void CaptureStartTicks()
		{
			// startTicks stays 0 while waitState is 0; otherwise it takes the value from
			// TimeUtil2.GetUnixMilliseconds.
			startTicks = waitState == 0L ? 0 : TimeUtil2.GetUnixMilliseconds();
		}

        public virtual void Interrupt()
        {
            SignalInterrupted();
        }

        internal virtual void SignalInterrupted()
        {
            lock(syncRoot)
			{
                // The error goes through SetError, so it is kept only if no other error is already
                // pending.
                this.SetError(new ExceptionFormatter(301, "Interrupted."));
                MonitorHelper.uL( syncRoot );
			}
		}

        private Object GetHttpContext()
        {
            System.Version version = Environment.Version;
            string typeName = "System.Web.HttpContext, System.Web, Version=" + version.Major + "." + version.Minor + ".0.0, " + "Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
            Type t = Type.GetType(typeName);
            if(t != null)
            {
                System.Reflection.PropertyInfo pi = t.GetProperty("Current");
                if(pi != null)
                {
					// Current is static, so it is read with a null target.
					return pi.GetValue(null, null);
                }
            }
            return null;
        }

        private Object TryGetHttpContext()
        {
            try
            {
                return GetHttpContext();
            }
            catch
            {
				// Any failure counts as having no web context, so the GUI stays marked available.
				return null;
            }
        }

		public override void ReleaseResources(bool q)
        {
			// Dispose passes true only on its first call, so the interrupt error is signalled
			// once.
			if( q && !disposed )
			{
				SignalInterrupted();
			}
        }

		public override void SetGuiAvailable(bool q)
        {
			lock(syncRoot)
			{
                this.guiAvailable = q;
				if( q ){
					// A true request takes effect only when no web context is found.
					this.guiAvailable = (TryGetHttpContext() == null);	// no Web
                }
			}
        }

		public bool GetGuiAvailable()
        {
			return guiAvailable;
        }

		public virtual void CaptureStartTicksIfNeeded(int q)
        {
			// Start ticks are captured only when absoluteTimeout is off and startTicks is already
			// nonzero.
			if( !( absoluteTimeout || startTicks == 0L ) )
			{
				CaptureStartTicks();
			}
		}

		/// <summary>
		/// Wartet höchstens 20 ms und prüft davor und danach auf anstehende Fehler.
		/// </summary>
		/// <param name="q">Verbleibende Wartezeit in Millisekunden.</param>
		internal virtual void WaitWithMessagePump(int q)
        {
			lock(syncRoot)
			{
				// A negative remaining time throws code 201 before any pending error is examined.
				if( q < 0 )
				{
                    throw new ExceptionFormatter(201, "Timeout.");
				}
				base.ThrowPendingErrors();
				if( guiAvailable && Application.MessageLoop )
					Application.DoEvents();
				if( q > 0 )
					MonitorHelper.K( syncRoot, q > 20 ? 20 : q );
				base.ThrowPendingErrors();
			}
        }
	} // *** Final of Class ThreadedProvider ***
}
