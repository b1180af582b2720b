/*
 * Holds one feed call that may run on a worker thread: callers set Feed and OriginalContext, the
 * worker fills ContextUsed and LastException, and DoneEvent signals completion. Invoke calls the
 * feed with this object as its callback.
 */
using System;
using System.Threading;
using MelmeTro;
using EltaFen;

namespace MelmeTro.FeedOps 
{
  public abstract class AsyncState : RSBCallback
  {
    //Return exceptions from thread back to main thread
    public Exception LastException = null;
    public RSBContext OriginalContext = null;
    public RSBContext ContextUsed = null;
    public string Feed = null;
    public ManualResetEvent DoneEvent = new ManualResetEvent(false);
    public abstract void FireItem(RSBItem item);
    public virtual void Invoke()
    {
      FeedOp.ProcessFeedAuthParamInput(ContextUsed);
      HttpProxySettings httpProxySettings = FeedOp.ProcessProxyParamInput(ContextUsed);
      try
      {
        ((OperationContext)ContextUsed).Call(this.Feed, ContextUsed.CreateItem(), this, ContextUsed.GetOutputItem(), ContextUsed.CreateItem());
      }
      finally
      {
        // Runs even when Call throws, so the session's proxy options are put back; a null snapshot
        // means nothing was changed.
        FeedOp.RestoreProxySettings(ContextUsed,httpProxySettings);
      }
    }
  }
}
