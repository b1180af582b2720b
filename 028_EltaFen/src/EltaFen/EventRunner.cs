using System;
using System.Threading;

using MelmeTro;

namespace EltaFen {
  /// <summary>
  /// Background worker that runs queued script events one at a time. It exits when stopped, or
  /// after 20 idle polls in a row, about 2 seconds at 100 ms each.
  /// </summary>
  internal sealed class EventRunner {
    private SolviTiaor m_connector;
    private ObjectList m_queue = null;
    public bool stopped = false;

    public EventRunner(SolviTiaor connector, ObjectList queue) {
      m_connector = connector;
      m_queue = queue;
    }

    public void Run() {
      int idleCount = 0;
      while (!stopped && idleCount < 20) {
        ScriptEvent ev = null;
        // Until a request handler exists it only sleeps, and these sleeps do not add to the idle
        // count.
        if (m_connector.GetRequestHandler() == null) {
          try {
            Thread.Sleep(500);
          } catch (Exception) {
            return;
          }
          continue;
        }
        lock (m_queue) {
          if (m_queue.Size() > 0) {
            ev = (ScriptEvent)m_queue.GetItem(0);
            m_queue.RemoveItem(0);
          } else {
            idleCount++;
            FileHelper.WaitFor(m_queue, 100);
            if (m_queue.Size() > 0) {
              idleCount = 0;
            }
          }
          // Signalling while still holding the lock wakes any other waiters on the queue.
          FileHelper.Signal(m_queue);
        }
        if (ev == null) {
          continue;
        }
        // Any event that is dequeued resets the idle budget.
        idleCount = 0;
        try {
          RSBContext context = m_connector.CreateContext(null, null, null);
          context.Call(ev.scriptName,
            ev.data == null ? null : new RssBusItem(ev.data),
            ev.callback,
            ev.meta == null ? null : new RssBusItem(ev.meta),
            ev.options == null ? null : new RssBusItem(ev.options));
        } catch (Exception ex) {
          // A failed event queues an error event for the log operation, but only if one is
          // configured. A failure inside the log script itself is never requeued, which would
          // otherwise loop.
          if (!(LogSettings.IsEmpty(SolviTiaor.LogOperation) || ev.scriptName.ToLower() == SolviTiaor.LogOperation.ToLower())) {
            FeedData item = new FeedData();
            item.SetAttr("message", "Exception caused when trying to execute the event " + ev.scriptName + ".\n" + ArchiveException.GetExceptionMessage(ex));
            item.SetAttr("script", ev.scriptName);
            item.SetAttr("type", "error");
            item.SetAttr("timestamp", Logger.GetTimestamp());
            ScriptEvent logEvent = new ScriptEvent(SolviTiaor.LogOperation, item, null, null, null);
            lock (m_queue) {
              m_queue.Add(logEvent);
              FileHelper.Signal(m_queue);
            }
          }
        }
      }
    }
  }
}
