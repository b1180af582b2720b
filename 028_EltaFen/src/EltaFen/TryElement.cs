using System;

using MelmeTro;

namespace EltaFen {
  /// <summary>
  /// Handler for rsb:try. Catch and finally children are taken out of the child list as they are
  /// added, so Generate only runs the body statements.
  /// </summary>
  internal sealed class TryElement : ExecutableNode, IExecutable {
    private ObjectList m_CatchArray = new ObjectList();
    private FinallyElement m_FinallyNode = null;
    private ValueStack.ContextHolder m_nOld = new ValueStack.ContextHolder();

    public TryElement(ConfigNode node)
    {
      m_nOld.Node = node;
      if (node.bindings != null && node.bindings.Size() != 0)
      {
        throw new LocatedRsbException("rsb:try", "rsb:try should not have any attributes.", m_nOld.Node);
      }

    }
    //the statement enclosed by try statement
    public void Generate(BusContext context)
    {
      // The finally node runs even when no catch accepts the error and it is rethrown.
      context.NotifyListener();
      context.SetLevel(m_nOld.Node.lineNumber);
      try
      {
        try
        {
          ListCursor enumerator = ((ObjectList)m_nOld.Node.ListChildren()).GetCursor();
          while (enumerator.HasNext())
          {
            ConfigNode child = (ConfigNode)enumerator.Next();
            ExecutableNode node = child.tag as ExecutableNode;
            if (node != null)
              node.Generate(context);
          }
        }
        catch (RSBException ex)
        {
          HandleException(ex, context);
        }
        catch (Exception ex)
        {
          RSBException exr = new RSBException("system", ArchiveException.GetExceptionMessage(ex));
          HandleException(exr, context);
        }
      }
      finally {
        if (m_FinallyNode != null)
          m_FinallyNode.Execute(context);
      }
    }

    /// <summary>
    /// Catch blocks are tried in the order they were added, and the first one that reports the
    /// error as caught stops the search. If none catches it, the error is rethrown unchanged.
    /// </summary>
    private void HandleException(RSBException exr, BusContext context)
    {
      bool caughtEx = false;

      for (int i = 0; i < m_CatchArray.Size(); ++i)
      {
        CatchKeyWord catchNode = (CatchKeyWord)m_CatchArray.ItemAt(i);
        catchNode.SetError(exr);
        catchNode.Execute(context);
        if ((caughtEx = catchNode.IsCaught()))
          break;
      }

      if (!caughtEx)
        throw exr;
    }

    public void AddChild(ConfigNode nd)
    {
      //if the node is catch node
      if (nd.tag is CatchKeyWord)
      {
        // Removing the catch node keeps the body loop from running it as an ordinary statement.
        m_nOld.Node.RemoveChild(nd);
        m_CatchArray.Append(nd.tag);
      }
      else if (nd.tag is FinallyElement)
      {
        // Only one finally is allowed. A second one fails even though the message names
        // rsb:script.
        if (m_FinallyNode == null)
        {
          m_FinallyNode = (FinallyElement)nd.tag;
        }
        else
        {
          throw new LocatedRsbException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", m_nOld.Node);
        }
        m_nOld.Node.RemoveChild(nd);
      }  
    }

    public void WriteCode(CodeWriter wtr)
    {
      wtr.WriteComment("rsb:try").NewLine();
      wtr.Write("try {").NewLine().Indent();
      ListCursor enumerator = ((ObjectList)m_nOld.Node.ListChildren()).GetCursor();
      while(enumerator.HasNext())
      {
        ConfigNode node = (ConfigNode)enumerator.Next();
        ExecutableNode obj = node.tag as ExecutableNode;
        if (obj != null)
        {
          obj.WriteCode(wtr);
        }
      }
      wtr.Outdent().Write("} catch(Exception ex) {").NewLine().Indent();
      wtr.Write("RSBException exr = null").EndStatement();
      wtr.Write("if (ex instanceof RSBException) exr = (RSBException) ex").EndStatement();
      // The emitted code mirrors Generate: every exception is normalised to an RSBException, then
      // each catch's emitted code gets a chance to set caughtEx.
      wtr.Write("else exr = new RSBException(\"system\",CoreException.getExceptionMessage(ex))").EndStatement().NewLine();
      wtr.Write("boolean caughtEx = false").EndStatement();
      if (m_CatchArray.Size() > 0)
      {
        for (int i = 0;i < m_CatchArray.Size();++i)
        {
          CatchKeyWord catchNode = (CatchKeyWord)m_CatchArray.ItemAt(i);
          catchNode.Emit(wtr);
        }
      }
      wtr.Write("if(!caughtEx) throw exr").EndStatement();
      wtr.Outdent().Write("} finally {").NewLine().Indent();
      if (m_FinallyNode != null)
      {
        m_FinallyNode.WriteXml(wtr);
      }
      wtr.Outdent().Write("}").NewLine();
    }
  }
}
