/*
 * Drains the shared event queue on its own thread, one PendingEvent at a time. Each event's script
 * runs in a fresh context that carries its payload, and the result goes to the event's callback.
 * Items are removed under the queue lock, and the lock is released before a script runs. A failing
 * event gives its callback null and queues a "log" event with the error. The loop ends when
 * IsStopped is set or after twenty idle passes in a row.
 */
using System;
using System.Threading;
using MelmeTro;


namespace App.Archiving
{
  internal sealed class EventQueueWorker
  {

    public EventQueueWorker(ContextFactory factory, ColumnDefinitions queue, string logScriptPath)
    {
      this.factory = factory;
      this.queue = queue;
      this.logScriptPath = logScriptPath;
    }

    private ContextFactory factory;
    private ColumnDefinitions queue = null;
    private string logScriptPath = null;
    /// <summary>
    /// Written by EventManager.Stop under the queue lock and read at the end of each pass of Run.
    /// </summary>
    public bool IsStopped = false;

    /// <summary>
    /// Until the factory has an engine, it polls every 500 ms, and these passes do not count as
    /// idle. If that sleep is interrupted, Run returns.
    /// </summary>
    public void Run()
    {

      ColumnDefinitions result = null;
      int idleCount = 0;

      do
      {
        PendingEvent pending = null;

        if (this.factory.GetEngine() == null)
        {
          try {
            System.Threading.Thread.Sleep(500);
          } catch (Exception) {
            return;
          }
        }
        else
        {
          bool lockTaken = false;
          try {
            System.Threading.Monitor.Enter(this.queue, ref lockTaken);
            // The first element is always taken and removed, so events run in the order they were
            // added.
            if (this.queue.mp() > 0)
            {
              pending = (PendingEvent)this.queue.ml(0);
              this.queue.mY(0);
            }
            else
            {
              // Each pass that finds the queue empty adds one to idleCount. The queue is checked
              // again after Xc.mD, so an event added in between is still picked up.
              ++idleCount;
              Xc.mD(this.queue, 100);
              if (this.queue.mp() > 0)
              {
                pending = (PendingEvent)this.queue.ml(0);
                this.queue.mY(0);
              }
            }

            Xc.ml(this.queue);
          }
          finally {
            if (lockTaken)
              System.Threading.Monitor.Exit(this.queue);
          }

          if (pending == null)
          {
            // In a do-while loop, continue still evaluates the loop condition, so twenty empty
            // passes in a row end the thread.
            continue;
          }

          // Any event resets the idle count, so the thread ends only after twenty empty passes
          // with no event between them.
          idleCount = 0;

          try {

            var request = new ScriptRequest(null);
            request.mA(true);
            RSBContext context = this.factory.CreateContext(request, null, null);
            ((ContextAdapter)context).mh().Response.ahn = true;
            this.factory.ApplyItem(context, new ItemWrapper(pending.Payload));
            context.Call(pending.FilePath);
            result = request.mp();
            if (pending.Callback != null)
            {
              pending.Callback.Accept(result);
            }

          }
          catch (Exception exception) {
            if (pending.Callback != null)
            {
              pending.Callback.Accept(null);
            }

            // No entry is queued for a failing "log" event or when no log path is set, so a broken
            // log script does not keep queuing itself. The entry goes back on this same queue, and
            // this loop runs it later.
            if (!pending.EventName.ToLower().Equals("log") && this.logScriptPath != null && !this.logScriptPath.Equals(""))
            {
              var entry = new AttributeCollection();
              entry.mY("message", "Exception caused when trying to execute the event " + pending.FilePath + ".\n" + ExceptionFormatter.ml(exception));
              entry.mY("type", "error");
              entry.mY("timestamp", Clock.ms());
              var logEvent = new PendingEvent(this.logScriptPath, "log", entry, null);
              bool logLockTaken = false;
              try {
                System.Threading.Monitor.Enter(this.queue, ref logLockTaken);
                this.queue.Add(logEvent);
                Xc.ml(this.queue);
              }
              finally {
                if (logLockTaken)
                  System.Threading.Monitor.Exit(this.queue);
              }

            }

          }
        }

      } while (!this.IsStopped && idleCount < 20);

    }

  }
}
