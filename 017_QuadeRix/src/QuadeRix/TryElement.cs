using System;
using System.Collections;
using MelmeTro;


namespace QuadeRix
{

	/// <summary>
	/// The try keyword: it runs the child nodes, routes failures to the catch blocks in order, and
	/// always runs at most one finally block.
	/// </summary>
	internal sealed class TryElement : ISyntaxVisitor, INodeVisitor
	{
		internal sealed class TryState {
			internal bool TryFlagA, TryFlagB;
		}
		private UntypedList catchBlocks;
		private XPathNode rootTag;
		private MelmeTro.help.mft.pg_RSBvalidate_rst.ValidatePageState finallyState;

		public TryElement(XPathNode rootTag)
		{
			finallyState = new MelmeTro.help.mft.pg_RSBvalidate_rst.ValidatePageState();
			finallyState.Owner = null;
			this.rootTag = rootTag;
			catchBlocks = new UntypedList();
			// rsb:try takes no attributes; a missing or empty attribute list are both accepted.
			if (!(rootTag.Namespaces == null || rootTag.Namespaces.CountItems() == 0))
			{
				throw new RsbScriptException("rsb:try", "rsb:try should not have any attributes.",
											 this.rootTag);
			}
		}
		public void WriteTo(ScriptContext pg)
		{
			pg.Finish();
			pg.SetLevel(rootTag.Position);

			try
			{
				try
				{
					UntypedList children = (UntypedList) rootTag.CollectNodes();
					ListCursor iterator = (ListCursor) children.GetIterator();
					while (iterator.HasNext())
					{
						XPathNode item = (XPathNode) iterator.Next();
						ISyntaxVisitor interpreter = (ISyntaxVisitor) item.pendingValue;
						if (interpreter != null)
						{
							interpreter.WriteTo(pg);
						}
					}
				}
				catch (RSBException ex)
				{
					haveCatch(ex, pg);
				}
				catch (Exception ex)
				{
					// Non-script exceptions are wrapped with code "system" so catch blocks only
					// ever see one exception type.
					RSBException rerex2 = new RSBException("system", ProtocolException.GetMessage(ex));
					haveCatch(rerex2, pg);
				}
			}
			finally
			{
				if (finallyState.Owner != null)
				{
					finallyState.Owner.WriteTo(pg);
				}
			}
		}
		/// <summary>
		/// Each handler decides for itself whether it matches; the first that reports a catch stops
		/// the search, and if none does, the original exception is rethrown.
		/// </summary>
		private void haveCatch(RSBException ex, ScriptContext pg)
		{
			bool caught = false;
			for (int i = 0; i < catchBlocks.CountItems(); i++)
			{
				CatchStatement handler = (CatchStatement) catchBlocks.GetAt(i);
				handler.SetException(ex);
				handler.WriteTo(pg);

				if (caught = handler.HasCaught())
				{
					break;
				}
			}

			if (!caught)
			{
				throw ex;
			}
		}
		public void AttachChild(XPathNode x)
		{
			// Catch and finally children are detached from the tree so the body loop in WriteTo
			// and Compile does not run them as ordinary statements.
			if (x.pendingValue is CatchStatement)
			{
				rootTag.RemoveChild(x);
				catchBlocks.Push(x.pendingValue);
			}
			else
			{
				if (x.pendingValue is FinallyElement)
				{
					if (finallyState.Owner == null)
					{
						finallyState.Owner = (FinallyElement) x.pendingValue;
					}
					else
					{
						// A second finally is a parse error.
						throw new RsbScriptException("rsb:script",
													 "rsb:finally can not be repeated within a rsb:script section.",
													 rootTag);
					}

					rootTag.RemoveChild(x);
				}
			}
		}
		public void Compile(CodeWriter sb)
		{
			sb.WriteLine("rsb:try").NewLine();
			sb.Write("try {").NewLine().Indent();

			ArrayList children = rootTag.CollectNodes();
			ListCursor iterator = (ListCursor) ((UntypedList) children).GetIterator();

			while (iterator.HasNext())
			{
				XPathNode item = (XPathNode) iterator.Next();

				ISyntaxVisitor interpreter = (ISyntaxVisitor) item.pendingValue;
				if (interpreter != null)
				{
					interpreter.Compile(sb);
				}
			}
			// The emitted catch mirrors WriteTo: wrap non-script exceptions, let each compiled
			// handler set caughtEx, and rethrow if none did.
			sb.Outdent().Write("} catch(Exception ex) {").NewLine().Indent();

			sb.Write("RSBException exr = null").EndStatement();

			sb.Write("if (ex instanceof RSBException) exr = (RSBException) ex").EndStatement();

			sb.Write(
				 "else exr = new RSBException(\"system\",CoreException.getExceptionMessage(ex))")
				.EndStatement().NewLine();

			sb.Write("boolean caughtEx = false").EndStatement();

			for (int index = 0; index < catchBlocks.CountItems(); index++)
			{
				CatchStatement handler = (CatchStatement) catchBlocks.GetAt(index);
				handler.Compile(sb);
			}

			sb.Write("if(!caughtEx) throw exr").EndStatement();

			sb.Outdent().Write("} finally {").NewLine().Indent();

			if (finallyState.Owner != null)
			{
				finallyState.Owner.Compile(sb);
			}

			sb.Outdent().Write("}").NewLine();
		}
	}
}
