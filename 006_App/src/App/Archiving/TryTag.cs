/*
 * Implements rsb:try, which runs its children and hands any failure to the catch blocks gathered
 * by Visit, in order, until one reports it handled. Failures that are not RSBExceptions are
 * wrapped as RSBException with code "system". An optional single finally block runs after the
 * children and after any catch handling, including when the failure is thrown again.
 */
using MelmeTro;

namespace App.Archiving
{
  internal sealed class TryTag : IItemHandler, IItemVisitor    {
    private ColumnDefinitions catchBlocks;
    private ElementNode node;
    private FinallyBlock finallyBlock = null;

    public TryTag(ElementNode node)
    {
      this.node = node;
      catchBlocks = new ColumnDefinitions();

      // Any attribute at all is rejected, and a null attribute list counts as none.
      if (!(node.cmg == null || node.cmg.mp() == 0))
      {
        throw new ScriptException("rsb:try", "rsb:try should not have any attributes.", this.node);
      }

    }

    public void Handle(RequestProcessor processor)
    {

      processor.NotifyListener();
      processor.SetDepth(node.cmn);

      try
      {
        EntryEnumerator enumerator;
        for (enumerator = node.jA().mz(); enumerator.mn();
        )
        {
          var child = (ElementNode)enumerator.mp();
          var handler = (IItemHandler)child.cmq;
          if (handler != null)
          {
            handler.Handle(processor);
          }

        }

      }
      catch (RSBException exception)
      {
        this.HandleException(exception, processor);
      }
      catch (System.Exception exception)
      {
        var scriptException = new RSBException("system", ExceptionFormatter.ml(exception));
        this.HandleException(scriptException, processor);
      }
      finally
      {
        var hasFinally = !(finallyBlock == null);
        if (hasFinally)
        {
          finallyBlock.Handle(processor);
        }

      }

    }

    /// <summary>
    /// Each catch block in turn receives the exception through z, then runs, and mh on it says
    /// whether it handled the exception. The first that reports handled stops the search. If none
    /// does, the same exception is thrown again after the finally block has run.
    /// </summary>
    private void HandleException(RSBException exception, RequestProcessor processor)
    {

      bool handled = false;

      var index = 0;

      for (; index < catchBlocks.mp(); ++index)
      {
        var catchBlock = (CatchBlock)catchBlocks.mB(index);
        catchBlock.z(exception);
        catchBlock.Handle(processor);
        handled = catchBlock.mh();
        if (handled)
        {
          break;
        }

      }

      if (!handled)
      {
        throw exception;
      }

    }

    /// <summary>
    /// Catch blocks are kept in the order they are visited. A second finally block is rejected.
    /// </summary>
    public void Visit(ElementNode child)
    {
      if (child.cmq is CatchBlock)
      {
        node.mh(child);
        catchBlocks.mw(child.cmq);
      }
      else
      {
        if (child.cmq is FinallyBlock)
        {
          var hasFinally = null != finallyBlock;
          if (!hasFinally)
          {
            finallyBlock = (FinallyBlock)child.cmq;
          }
          else
          {
            throw new ScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", node);
          }

          node.mh(child);
        }

      }

    }



    public string GetName()
    {
      var text = "";

      var children = node.jA();
      EntryEnumerator enumerator;
      for (enumerator = children.mz(); enumerator.mn();
      )
      {
        var child = (ElementNode)enumerator.mp();
        var handler = (IItemHandler)child.cmq;
        if (handler != null)
        {
          text = text + handler.GetName();
        }

      }

      string result;
      result = text;

      return result;
    }
  }
}
