/*
 * Script try block that runs its child elements and sends any failure to its catch handlers in
 * order, then always runs an optional finally element. Dispatch takes the catch and finally
 * children out of the node as they are added. Process therefore runs only the body, and handlers
 * and finally run only through HandleError and the finally block.
 */
using System;
using System.Collections;
using System.Web;
using shared30l;
using MelmeTro;

namespace shared30l
{
	internal sealed class TryElement : IProcessor, IDispatcher
	{
		private StringList handlers;

		private XPathNode node;

		private FinallyNode finallyNode = null;

		/// <summary>
		/// The element must have no attributes.
		/// </summary>
		public TryElement(XPathNode node)
		{
			this.node = node;
			this.handlers = new StringList();
			bool noAttributes = node.Attributes == null || node.Attributes.nU() == 0;
			if (!noAttributes)
			{
				throw new RssScriptException("rsb:try", "rsb:try should not have any attributes.", this.node);
			}
		}

		public void Process(QuerySession session)
		{
			session.InvokeErrorHandler();
			session.SetDepth(node.Depth);
			try
			{
				try
				{
					StringList children = node.ToList();
					AttributeEnumerator enumerator = children.nt();
					while (enumerator.nl())
					{
						XPathNode child = (XPathNode)enumerator.nU();
						IProcessor processor = (IProcessor)child.Tag;
						if (processor != null)
						{
							processor.Process(session);
						}
					}
				}
				catch (RSBException ex)
				{
					HandleError(ex, session);
				}
				catch (Exception ex)
				{
					RSBException error = new RSBException("system", ServiceException.DescribeException(ex));
					HandleError(error, session);
				}
			}
			finally
			{
				if (finallyNode != null)
				{
					// Runs after a handled error, after an unhandled one that HandleError
					// rethrows, and after normal completion alike.
					finallyNode.Process(session);
				}
			}
		}

		/// <summary>
		/// Each handler in turn gets the error and runs; the first one that reports it handled
		/// stops the loop. If none does, the same error is thrown on to the caller.
		/// </summary>
		private void HandleError(RSBException error, QuerySession session)
		{
			bool handled = false;
			for (int i = 0; i < handlers.nU(); i++)
			{
				RsbCatchHandler handler = (RsbCatchHandler)handlers.y(i);
				handler.SetError(error);
				handler.Process(session);
				if (handled = handler.IsHandled())
				{
					break;
				}
			}
			if (!handled)
			{
				throw error;
			}
		}

		/// <summary>
		/// Removing the child from the node keeps the body loop in Process from running catch or
		/// finally elements as ordinary steps. A second finally element is rejected.
		/// </summary>
		public void Dispatch(XPathNode child)
		{
			if (child.Tag is RsbCatchHandler)
			{
				node.RemoveChild(child);
				handlers.r(child.Tag);
			}
			else if (child.Tag is FinallyNode)
			{
				if (finallyNode == null)
				{
					finallyNode = (FinallyNode)child.Tag;
				}
				else
				{
					throw new RssScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", node);
				}
				node.RemoveChild(child);
			}
		}

		/// <summary>
		/// Joins the process names of all remaining body children in order.
		/// </summary>
		public string GetProcessName()
		{
			string result = "";
			StringList children = node.ToList();
			AttributeEnumerator enumerator = children.nt();
			while (enumerator.nl())
			{
				XPathNode child = (XPathNode)enumerator.nU();
				IProcessor processor = (IProcessor)child.Tag;
				if (processor != null)
				{
					result = CryptoParameters.ConcatStrings(result, processor.GetProcessName(), 45, 50);
				}
			}
			return result;
		}

		internal static int CountItems(ArrayList list, int b, int h)
		{
			return list.Count;
		}

		internal static void SetStatusCode(HttpResponse response, int statusCode, int h, int o)
		{
			response.StatusCode = statusCode;
		}
	}
}
