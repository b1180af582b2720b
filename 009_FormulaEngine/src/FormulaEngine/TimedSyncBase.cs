using System;
using System.Threading;
using System.Windows.Forms;

namespace FormulaEngine
{
  #region class TimedSyncBase

  /// <summary>
  ///  <para>Synchronized base class with timed waits, interruption and
  ///  GUI message pumping.</para>
  /// </summary>
  /// 
  internal class TimedSyncBase : SyncBase
  {
    #region constructors

    /// <summary>
    ///  <para>
    ///  Constructs a TimedSyncBase object.
    ///  </para>
    /// </summary>
    internal TimedSyncBase(Object synobj)
      : base(synobj)
    {
      // The virtual call runs after the base constructor has set SyncRoot, which SetGuiAvailable
      // locks on. A CodedException here is ignored so construction still completes.
      try
      {
        SetGuiAvailable(TimedSyncBase.DefaultGuiAvailable);
      }
      catch (CodedException)
      {
      }
    }

    #endregion

    #region static variables

    private static bool DefaultGuiAvailable = true;

    /// <summary>
    ///  Log level names.
    /// </summary>
    /// 
    internal static String[] LogLevelNames = { "CLIENT", "SERVER", "INFO" };
    #endregion

    #region protected variables

    /// <summary>
    ///  <para>
    ///  Worker handle.
    ///  </para>
    /// </summary>
    /// 
    protected internal WorkerHandle Worker = null;

    /// <summary>
    ///  <para>
    ///  Timer mode.
    ///  </para>
    /// </summary>
    /// 
    protected internal int TimerMode = 0;

    /// <summary>
    ///  <para>
    ///  Time at which wait started.
    ///  </para>
    /// </summary>
    /// 
    protected internal long StartTicks = 0;

    /// <summary>
    ///  <para>
    ///  Absolute timeout flag.
    ///  </para>
    /// </summary>
    /// 
    protected internal bool AbsoluteTimeout = false;

    /// <summary>
    ///  <para>
    ///  Maximum idle time before waking up.
    ///  </para>
    /// </summary>
    /// 
    protected internal int TimeoutInMilliseconds = 1000; // One second

    /// <summary>
    ///  <para>
    ///  Worker thread.
    ///  </para>
    /// </summary>
    /// 
    protected internal Thread WorkerThread = null;

    /// <summary>
    ///  <para>
    ///  Object list for blocking wait.
    ///  </para>
    /// </summary>
    /// 
    private ObjectList3 m_blockingwait = new ObjectList3();

    /// <summary>
    ///  <para>
    ///  Event synchronisation flag.
    ///  </para>
    /// </summary>
    /// 
    protected internal bool SynchronizeEvents = false;

    /// <summary>
    ///  Use master thread flag.
    /// </summary>
    private bool m_useMasterThread = true;

    /// <summary>
    ///  GUI available.
    /// </summary>
    private bool m_GUIAvailable = false;

    /// <summary>
    ///  Set custom queue flag.
    /// </summary>
    private bool m_customQueue = true;

    /// <summary>
    ///  Record file name.
    /// </summary>
    private string m_dumpfile = SyncBase.EmptyString;

    /// <summary>
    ///  Record stream.
    /// </summary>
    private FileByteStream m_recordStream = null;
    #endregion

    #region public methods

    /// <summary>
    ///  <para>
    ///  Enable/disable usage of the master thread.
    ///  </para>
    /// </summary>
    /// 
    /// <param name="enable">
    ///   True to enable usage of the master thread.
    /// </param>
    /// 
    protected internal void SetUseMasterThread(bool enable)
    {
      m_useMasterThread = enable;
    }

    /// <summary>
    ///  <para>
    ///  Checks if usage of the master thread is enabled.
    ///  </para>
    /// </summary>
    /// 
    /// <returns>
    ///  True if usage of the master thread is enabled.
    /// </returns>
    /// 
    protected internal new bool GetEncodingWidth()
    {
      // This hides the base method with "new" rather than overriding it. The base constructor
      // therefore still calls the int version, and only calls made through this type reach this
      // one.
      return m_useMasterThread;
    }

    /// <summary>
    ///  <para>
    ///  Enable/disable event synchronization.
    ///  </para>
    /// </summary>
    /// 
    /// <param name="enable">
    ///   True to enable event synchronization.
    /// </param>
    /// 
    protected internal void SetSynchronizeEvents(bool enable)
    {
      SynchronizeEvents = enable;
    }

    /// <summary>
    ///  <para>
    ///  Is event synchronization enabled?
    ///  </para>
    /// </summary>
    /// 
    /// <returns>
    ///  True if event synchronization is enabled, false otherwise.
    /// </returns>
    /// 
    protected internal new bool GetBufferSize()
    {
      // This hides the base GetBufferSize. Through this type it returns the event synchronization
      // flag, not the charset mode.
      return SynchronizeEvents;
    }

    /// <summary>
    ///  <para>
    ///  Applies or reads one configuration property.
    ///  </para>
    /// </summary>
    /// 
    /// <param name="p1">
    ///   Configuration entry.
    /// </param>
    /// 
    /// <returns> The value of the property when it is queried, otherwise empty.
    /// </returns>
    /// 
    protected internal override string ApplyConfigProperty(ConfigEntry p1)
    {
      string ret = SyncBase.EmptyString;

      if (p1.MatchesKey("AbsoluteTimeout"))
      {
        if (p1.IsKeyOnly())
        {
          // GetCharset resolves to the hidden bool version here, so the query returns "True" or
          // "False" for absolute timeout.
          ret = SyncBase.EmptyString + GetCharset();
        }
        else
        {
          SetAbsoluteTimeout(p1.GetBool());
        }
      }
      else if (p1.MatchesKey("UseMasterThread"))
      {
        if (p1.IsKeyOnly())
        {
          ret = SyncBase.EmptyString + GetEncodingWidth();
        }
        else
        {
          SetUseMasterThread(p1.GetBool());
        }
      }
      else if (p1.MatchesKey("SynchronizeEvents"))
      {
        if (p1.IsKeyOnly())
        {
          ret = SyncBase.EmptyString + GetBufferSize();
        }
        else
        {
          SetSynchronizeEvents(p1.GetBool());
        }
      }
      else if (p1.MatchesKey("TimeoutInMilliseconds"))
      {
        if (p1.IsKeyOnly())
        {
          // This setting is exposed as a bool. True means 1 ms and false means 1000 ms, so a query
          // reports whether the value is exactly 1.
          ret = SyncBase.EmptyString + (TimeoutInMilliseconds == 1);
        }
        else
        {
          TimeoutInMilliseconds = p1.GetBool() ? 1 : 1000;
        }
      }
      else if (p1.MatchesKey("GuiAvailable"))
      {
        if (p1.IsKeyOnly())
        {
          ret = SyncBase.EmptyString + IsGuiAvailable();
        }
        else
        {
          SetGuiAvailable(p1.GetBool());
        }
      }
      else if (p1.MatchesKey("RecordToFile"))
      {
        if (p1.IsKeyOnly())
        {
          // This call resolves to the hidden string-returning method. It returns the record file
          // path and does not throw.
          ret = ThrowPendingException();
        }
        else
        {
          SetRecordFilePath(p1.GetStringValue());
        }
      }
      else if (p1.MatchesKey("UseCustomAWTEventQueue"))
      {
        if (p1.IsKeyOnly())
        {
          ret = SyncBase.EmptyString + GetUseCustomEventQueue();
        }
        else
        {
          SetUseCustomEventQueue(p1.GetBool());
        }

      }
      else
      {
        // Keys not handled here go to SyncBase. Unknown keys throw there with code 202.
        ret = base.ApplyConfigProperty(p1);
      }

      return ret;
    }

    /// <summary>
    ///  <para>Enable/disable use of absolute timeout instead of duration.</para>
    /// </summary>
    /// 
    /// <param name="enable">
    ///   True to enable absolute timeout.
    /// </param>
    /// 
    public virtual void SetAbsoluteTimeout(bool enable)
    {
      AbsoluteTimeout = enable;
    }

    /// <summary>
    ///  <para>Is use of absolute timeout enabled?</para>
    /// </summary>
    /// 
    /// <returns> True if absolute timeout is used, false if duration timeout is used.
    /// </returns>
    /// 
    public new virtual bool GetCharset()
    {
      return AbsoluteTimeout;
    }

    /// <summary>
    ///  <para>Sets record file name (for debugging).</para>
    /// </summary>
    /// 
    /// <param name="dumpfile">
    ///   File name where records are written.
    /// </param>
    /// 
    public void SetRecordFilePath(string dumpfile)
    {
      m_dumpfile = dumpfile;
    }

    /// <summary>
    ///  <para>Gets record file name (for debugging).</para>
    /// </summary>
    /// 
    /// <returns> A string. 
    /// </returns>
    /// 
    public new string ThrowPendingException()
    {
      return m_dumpfile;
    }

    /// <summary>
    ///  Sets the timer mode and wakes up waiting threads.
    /// </summary>
    /// 
    /// <param name="eventstatus">
    ///   Timer mode.
    /// </param>
    /// 
    public virtual void SetTimerMode(int eventstatus)
    {
      Object l = SyncRoot;
      // PulseAll requires the caller to own the monitor, so the mode change and the wake-up happen
      // under the same lock.
      Monitor.Enter(l);
      try
      {
        TimerMode = eventstatus;
        SystemUtil.PulseAll(SyncRoot);
      }
      finally
      {
        Monitor.Exit(l);
      }
    }

    /// <summary>
    ///  Gets the custom event queue flag.
    /// </summary>
    /// 
    /// <returns> True if the custom event queue is used.
    /// </returns>
    /// 
    public bool GetUseCustomEventQueue()
    {
      return m_customQueue;
    }

    /// <summary>
    ///  Sets the custom event queue flag.
    /// </summary>
    /// 
    /// <param name="enable">
    ///   True to use the custom event queue.
    /// </param>
    /// 
    public void SetUseCustomEventQueue(bool enable)
    {
      m_customQueue = enable;
    }

    /// <summary>
    ///  Records the time at which the wait started.
    /// </summary>
    /// 
    internal virtual void RecordStartTime()
    {
      // A timer mode of 0 leaves StartTicks at 0, which StartTimerIfNeeded reads as "no wait
      // started".
      StartTicks = TimerMode == 0 ? 0 : TimeUtility.CurrentUnixMillis();
    }

    /// <summary>
    ///  Interrupts the waiting thread.
    /// </summary>
    /// 
    public virtual void Interrupt()
    {
      SignalInterrupt();
    }


    /// <summary>
    ///  <para>Sets the status of operation to "Interrupted." and wakes up
    ///  waiting threads.</para>
    /// </summary>
    /// 
    internal virtual void SignalInterrupt()
    {
      Object l = SyncRoot;
      Monitor.Enter(l);
      try
      {
        // SetPendingException keeps an earlier error, so an interrupt does not replace an
        // exception that is already pending.
        SetPendingException(new CodedException(301,
            "Interrupted."));
        // Waiters in WaitForTimeout wake up and rethrow the pending exception after their wait.
        SystemUtil.PulseAll(SyncRoot);
      }
      finally
      {
        Monitor.Exit(l);
      }
    }

    private Object GetHttpContext()
    {
      System.Version jdkVer = System.Environment.Version;
      string tmpName = "System.Web.HttpContext, System.Web, Version=" +
          jdkVer.Major + "." + jdkVer.Minor + ".0.0, Culture=neutral, " +
          "PublicKeyToken=b03f5f7f11d50a3a";
      System.Type clazz = System.Type.GetType(tmpName);
      if (clazz != null)
      {
        System.Reflection.PropertyInfo method = clazz.GetProperty("Current");
        if (method != null)
        {
          // A static property is read with a null target. The result is null outside a web
          // request.
          return method.GetValue(null, null);
        }
      }
      return null;
    }

    private Object GetHttpContext2()
    {
      try
      {
        // Any reflection failure is treated as "no web context", which leaves the GUI flag
        // enabled.
        return GetHttpContext();
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    ///  <para>Interrupts waiting threads when the object is released.
    ///  </para>
    /// </summary>
    /// 
    public override void DisposeCore(bool disposing)
    {
      // Only the first dispose interrupts waiters. The finalizer path passes false and does
      // nothing.
      if (disposing && !IsDisposed)
      {
        SignalInterrupt();
      }
    }


    /// <summary>
    ///  <para>Set GuiAvailable flag.</para>
    ///  <para>The flag stays false when running inside a web request.</para>
    /// </summary>
    /// 
    /// <param name="GUIAvailable">
    ///   True if GUI is available, false otherwise.
    /// </param>
    /// 
    public override void SetGuiAvailable(bool GUIAvailable)
    {
      Object l = SyncRoot;
      Monitor.Enter(l);
      try
      {
        m_GUIAvailable = GUIAvailable;
        if (GUIAvailable == true)
        {
          // A request for true stands only when there is no web context. False is stored as given.
          m_GUIAvailable = GetHttpContext2() == null;
        }
      }
      finally
      {
        Monitor.Exit(l);
      }
    }


    /// <summary>
    ///  <para>Checks if GUI is available.</para>
    /// </summary>
    /// 
    /// <returns> True if GUI is available, false otherwise.
    /// </returns>
    /// 
    public bool IsGuiAvailable()
    {
      return m_GUIAvailable;
    }

    /// <summary>
    ///  Records the start time unless absolute timeout is used or no wait started.
    /// </summary>
    /// 
    /// <param name="ms">
    ///   Time to wait.
    /// </param>
    /// 
    public virtual void StartTimerIfNeeded(int ms)
    {
      // Restarts timing only for relative timeouts, and only when a start time was already
      // recorded.
      if (!AbsoluteTimeout && StartTicks != 0)
      {
        RecordStartTime();
      }
    }

    /// <summary>
    ///  Waits for an event.
    /// </summary>
    /// 
    /// <param name="ms">
    ///   Time to wait.
    /// </param>
    /// 
    /// <exception cref="CodedException">
    ///   If the time is negative or the wait has been interrupted.
    /// </exception>
    /// 
    internal virtual void WaitForTimeout(int ms)
    {
      Object l = SyncRoot;
      Monitor.Enter(l);
      try
      {
        // A negative time is rejected with code 201 before any wait.
        if (ms < 0)
        {
          throw new CodedException(201, "Timeout.");
        }

        // The base call is named explicitly because this class hides ThrowPendingException with a
        // string getter.
        base.ThrowPendingException();
        if (m_GUIAvailable)
        {
          // DoEvents runs only when a message loop is active on this thread. It runs while the
          // lock is held.
          if (System.Windows.Forms.Application.MessageLoop)
          {
            System.Windows.Forms.Application.DoEvents();
          }
        }

        if (ms > 0)
        {
          // Each wait is capped at 20 ms so that callers looping on this method pump messages
          // often. For example, ms = 500 waits at most 20 ms. With ms = 0 the method only checks
          // and pumps.
          SystemUtil.WaitMonitor(SyncRoot, ms > 20 ? 20 : ms);
        }
        // Checked again so an interrupt signalled during the wait is thrown at once.
        base.ThrowPendingException();
      }
      finally
      {
        Monitor.Exit(l);
      }
    }
    #endregion
  }
  #endregion
}
