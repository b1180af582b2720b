using System;
using System.Xml;
using System.Xml.Serialization;

namespace FormulaEngine
{
	/// <summary> implements the rsb:try tag. </summary>
    internal sealed class TryRule : ElementHandlerBase, IConditional
    {
        /// <summary>
        /// Stores the catch blocks to be executed if an exception occurs.
        /// </summary>
		private ObjectList3 catchElements;
		/// <summary>
		/// Stores the code to be executed after the try block.
		/// </summary>
		private FinallyElement finallyElement = null;
		/// <summary>
		/// Stores the node for which the rsb:try was constructed.
		/// </summary>
		private XmlNode node;
		
		/// <summary> Creates a new instance of rsb:try with the specified node. </summary>
		public TryRule(XmlNode node)
		{
			this.node = node;
			this.catchElements = new ObjectList3();
			// rsb:try takes no attributes; a null collection counts as none.
			bool noAttributes = (node.attributes == null || node.attributes.CountItems() == 0);
			if (!noAttributes)
			{
				throw new LocatedScriptException("rsb:try", "rsb:try should not have any attributes.", this.node);
			}
		}
		
		/// <summary> Executes the node.
		/// 
		/// </summary>
		/// <param name="context">The document context that stores all the script data.
		/// </param>
		
		public void Execute(FeedContext context)
		{
			context.ExecuteDeferred();
			context.SetPosition(node.ordinal);
			// Child handlers run in order; the first exception stops the rest.
			try
			{
				ObjectList3 children = node.GetChildren();
				ArrayListCursor cursor = children.CreateCursor();
                while (cursor.IsAtEnd())
                {
                    XmlNode child = (XmlNode)cursor.NextItem();
                    ElementHandlerBase handler = (ElementHandlerBase)child.userData;
                    bool isEmpty = handler == null;
                    if (!isEmpty)
                    {
                        handler.Execute(context);
                    }
                }
            }
			catch (MelmeTro.RSBException error)
			{
				this.HandleException(error, context);
                // The return inside catch still runs the finally block, so the finally element
                // runs on every path.
                return;
			}
			catch (System.Exception ex)
			{
				// Non-script exceptions are wrapped with code "system" so catch elements see one
				// type.
				MelmeTro.RSBException error = new MelmeTro.RSBException("system", CodedException.GetExceptionMessage(ex));
                this.HandleException(error, context);
                return;
            }
            finally
			{
				bool hasFinally = (this.finallyElement != null);
				if (hasFinally)
				{
					finallyElement.Execute(context);
				}
			}
		}

		/// <summary> Executes when exceptions occur. </summary>

		private void HandleException(MelmeTro.RSBException error, FeedContext context)
		{
			bool handled = false;
            // Catch elements run in the order they were attached until one reports it handled the
            // error.
            for (int index = 0; index < this.catchElements.CountItems(); index++)
			{
				CatchElement catchElement = (CatchElement) this.catchElements.GetObject(index);
				catchElement.SetError(error);
				catchElement.Execute(context);
				bool stop = (handled = catchElement.IsHandled());
				if (stop)
					break;
			}
			if (!handled)
			{
				// An error no catch handles is rethrown after the finally element has run.
				throw error;
			}
		}
		
		public void SetChild(XmlNode child)
		{
			// Catch and finally children are detached so they do not run as part of the try body.
			bool isCatch = (child.userData is CatchElement);
			if (isCatch)
			{
				node.RemoveChild(child);
				this.catchElements.AppendItem(child.userData);
			}
			else
			{
				bool isFinally = (child.userData is FinallyElement);
				if (isFinally)
				{
					bool noFinally = (this.finallyElement == null);
					if (noFinally)
					{
						this.finallyElement = (FinallyElement) child.userData;
					}
					else
					{
						// A second rsb:finally under the same try fails at parse time.
						throw new LocatedScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", node);
					}
					node.RemoveChild(child);
				}
			}
		}
		
		public string ToScript()
		{
			string script = "";
			ObjectList3 children = node.GetChildren();
			ArrayListCursor cursor = children.CreateCursor();
            while (cursor.IsAtEnd())
            {
                XmlNode child = (XmlNode)cursor.NextItem();
                ElementHandlerBase handler = (ElementHandlerBase)child.userData;
                bool isEmpty = (handler == null);
                if (!isEmpty)
                {
                    script += handler.ToScript();
                }
            }
            return script;
        }
    }
}
