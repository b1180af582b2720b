/*
 * Runs named event scripts from an events folder, either at once on the calling thread or queued
 * for a background worker. The constructor fixes the folder and builds one queue that it shares
 * with an EventQueueWorker. Schedule adds a PendingEvent to that queue and starts a worker thread
 * when none is running. ExecuteNow runs the script directly and returns what the request holds
 * afterwards. Every access to the queue, here and in the worker, locks on the queue object itself.
 */
using System;
using MelmeTro;
using System.Threading;

namespace App.Archiving
{
  internal sealed class EventManager
  {

    private string eventsPath;
    public ContextFactory Host = null;

    public static string EventsFolder = "events";

    private EventQueueWorker worker = null;
    private ColumnDefinitions queue = null;     private System.Threading.Thread workerThread = null;

    /// <summary>
    /// The events folder comes from the first source that applies: a session option when
    /// AppHost.jm() returns a session, then the factory's base path plus "events", then "./events".
    /// </summary>
    public EventManager(ContextFactory factory)
    {
      ISession session = AppHost.jm();
      if (session != null)
      {
        this.eventsPath = session.GetOption("~/" + EventManager.EventsFolder);
      }
      else
      {
        if (factory.GetBasePath() != null)
        {
          this.eventsPath = UrlHelpers.ResolveRelativeUrl(factory.GetBasePath(), EventManager.EventsFolder);
        }
        else
        {
          this.eventsPath = UrlHelpers.ResolveRelativeUrl(".", EventManager.EventsFolder);
        }

      }

      Host = factory;
      // This queue instance is handed to the worker, so both sides lock on and modify the same
      // object.
      queue = new ColumnDefinitions();
      // The worker queues error entries against this fixed log.rsb path, so they are not looked up
      // by name again.
      string logScriptPath = UrlHelpers.ResolveRelativeUrl(this.eventsPath, "log.rsb");
      worker = new EventQueueWorker(factory, queue, logScriptPath);
    }


    /// <summary>
    /// Sets the flag under the queue lock, so a worker holding the lock finishes its current step
    /// first. The worker reads the flag only at the end of each pass, so an event already taken
    /// still runs to the end.
    /// </summary>
    public void Stop()
    {
      bool lockTaken = false;
      ColumnDefinitions locked = null;
      try {
        System.Threading.Monitor.Enter(locked = this.queue, ref lockTaken);
        worker.IsStopped = true;
      }
      finally {
        if (lockTaken)
          System.Threading.Monitor.Exit(locked);
      }

    }


    /// <summary>
    /// Returns true when the resolved script file exists. ".rsb" is appended unless the name
    /// already ends with it, so "backup" and "backup.rsb" both resolve to the same file.
    /// </summary>
    public bool IsMissing(string name)
    {
      string path = UrlHelpers.ResolveRelativeUrl(this.eventsPath, name);
      if (!path.EndsWith(".rsb"))
      {
        path += ".rsb";
      }

      if (System.IO.File.Exists(path))
      {
        return true;
      }
      else
      {
        return false;
      }

    }


    /// <summary>
    /// Returns null for an empty name, a missing Host, a script file that does not exist, or any
    /// failure. Otherwise it returns request.mp() after the script has run.
    /// </summary>
    public ColumnDefinitions ExecuteNow(string name, AttributeCollection payload)
    {
      try {
        if (name == null || name.Length < 1 || Host == null)
        {
          return null;
        }

        var request = new ScriptRequest(null);
        request.mA(true);
        RSBContext context = Host.CreateContext(request, null, null);
        RequestProcessor processor = ((ContextAdapter)context).mh();
        // Here the path is resolved through the request's processor, while IsMissing resolves it
        // without one.
        string path = UrlHelpers.ResolveUrlPath(processor, this.eventsPath, name);
        if (!path.EndsWith(".rsb"))
        {
          path += ".rsb";
        }

        if (System.IO.File.Exists(path))
        {
          processor.Response.ahn = true;
          // The payload is applied to the context before the call, so the script can read it.
          Host.ApplyItem(context, new ItemWrapper(payload));
          context.Call(path);
          return request.mp();
        }

      }
      catch (Exception exception) {
        // A failure is reported by running the "log" event with a message, type and timestamp.
        // Failures of "log" itself are not reported, which stops the method from calling itself
        // without end.
        string eventName = name;
        if (!eventName.ToLower().Equals("log"))
        {
          var entry = new AttributeCollection();
          entry.mY("message", "Exception caused when trying to execute the event " + name + ".\n" + ExceptionFormatter.ml(exception));
          entry.mY("type", "error");
          entry.mY("timestamp", Clock.ms());
          this.ExecuteNow("log", entry);
        }

      }

      return null;
    }

    /// <summary>
    /// Does nothing while UrlHelpers.IsDisabled() is true, and then the callback is never called.
    /// An empty name or a missing Host answers the callback with null at once.
    /// </summary>
    public void Schedule(string name, AttributeCollection payload, ISink callback)
    {
      if (!UrlHelpers.IsDisabled())
      {
        try {
          if (name == null || name.Length < 1 || Host == null)
          {
            callback.Accept(null);
            return;
          }

          var request = new ScriptRequest(null);
          RSBContext context = Host.CreateContext(request, null, null);
          RequestProcessor processor = ((ContextAdapter)context).mh();
          string path = UrlHelpers.ResolveUrlPath(processor, this.eventsPath, name);
          if (!path.EndsWith(".rsb"))
          {
            path += ".rsb";
          }

          // When the script file does not exist, nothing is queued and the callback is not called.
          if (System.IO.File.Exists(path))
          {
            var pending = new PendingEvent(path, name, payload, callback);
            bool lockTaken = false;
            try {
              System.Threading.Monitor.Enter(queue, ref lockTaken);
              this.queue.Add(pending);
              // The worker thread exits after about twenty idle passes, so a new thread is started
              // whenever the last one has ended. This check runs under the lock, so two callers
              // cannot both start a thread.
              if (this.workerThread == null || !workerThread.IsAlive)
              {
                this.workerThread = new Thread(new ThreadStart(this.worker.Run));
                this.workerThread.Start();
              }

              Xc.ml(this.queue);
            }
            finally {
              if (lockTaken)
                System.Threading.Monitor.Exit(queue);
            }

          }

        }
        catch (Exception exception) {
          // Errors are reported by scheduling the "log" event with the same callback. The name
          // check keeps a failing "log" from scheduling itself again.
          string eventName = name;
          if (!eventName.ToLower().Equals("log"))
          {
            var entry = new AttributeCollection();
            entry.mY("message", "Exception caused when trying to execute the event " + name + ".\n" + ExceptionFormatter.ml(exception));
            entry.mY("type", "error");
            entry.mY("timestamp", Clock.ms());
            this.Schedule("log", entry, callback);
          }

        }
      }

    }

  }
}
