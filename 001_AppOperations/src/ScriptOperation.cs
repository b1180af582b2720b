/*
 * Runs one named node from a script file as an operation. The constructor finds the node.
 * ExecuteWithContext records the caller's context and handler, then runs the node in a child
 * context that uses this object as its handler. ForwardResult passes each result back to the
 * recorded handler, so ExecuteWithContext must run before any ForwardResult.
 */
using System;
using System.Web;
using MelmeTro;
namespace App.Operations
{
	internal sealed class ScriptOperation : RSBOperation, IOperationHandler
	{
		private IOperationHandler handler = null;
		private RequestContext parentContext = null;
		private InfoElement input = null;
		private InfoElement defaultItem = null;
		private InfoElement resultItem = null;
		private ScriptNode node = null;
		public ScriptOperation()
		{
		}
		public ScriptOperation(string fileName, string operationName)
		{
			SourceParser parser = new SourceParser(fileName);
			parser.ResolveIncludes = false;
			parser.Parse();
			if (parser.Root is ScriptElement)
			{
				for (int i = 0; i < parser.Root.Children.ItemCount(); i++)
				{
					ScriptNode candidate = (ScriptNode)parser.Root.Children.GetAt(i);
					if (candidate.Name.Equals(operationName))
					{
						OperationService service = candidate.GetService();
						string text = service.OperationName;
						// The service name keeps the part before its last dot and takes the node
						// name after it, so feeds.list with node get becomes feeds.get, and feeds
						// with no dot also becomes feeds.get.
						int dot = text.LastIndexOf('.');
						if (dot != -1)
						{
							text = StringHelper.Slice(text, 0, dot);
						}
						service.OperationName = text + "." + candidate.Name;
						this.node = candidate;
						return;
					}
				}
			}
			// Reached only when no root child has exactly this name.
			if (this.node == null)
			{
				throw new RSBException("rsb:script_operation_not_found", "Operation '" + operationName + "' could not be found in " + fileName + ".");
			}
		}
		/// <summary>
		/// Does nothing without a node and throws with one; nodes are run through
		/// ExecuteWithContext.
		/// </summary>
		public void Exec(RSBContext context)
		{
			if (this.node == null)
			{
				return;
			}
			throw new RSBException("rsb:script_operation_execution", "Unable to execute a script based operation. Please report this to support@feedhost.example.");
		}
		public void ExecuteWithContext(RequestContext context, bool flag)
		{
			this.resultItem = context.GetCurrentItem();
			this.input = context.GetInput();
			this.handler = context.GetHandler();
			this.defaultItem = context.GetDefaultItem();
			this.parentContext = context;
			// The child shares the parent's script and session and receives the format variable,
			// each script parameter, the log text so far and a copy of the input.
			RequestContext child = this.parentContext.CreateChild(this, null, null);
			child.Script = this.parentContext.Script;
			child.Variables.Put(RequestContext.FormatKey, this.parentContext.Variables.Get(RequestContext.FormatKey));
			for (int i = 0; i < child.Script.ParameterNames.ItemCount(); i++)
			{
				string name = (string)this.parentContext.Script.ParameterNames.ItemAt(i);
				child.Variables.Put(name, this.parentContext.Variables.Get(name));
			}
			if (this.node.Name != null)
			{
				child.Script.OperationName = this.node.Name;
			}
			child.Session = this.parentContext.Session;
			child.Log.Append(this.parentContext.Log.GetText());
			InfoElement item = child.GetItem(RequestContext.InputKey);
			item.CopyFrom(this.input);
			this.node.Execute(child);
		}
		public void ForwardResult(RequestContext context, InfoElement item)
		{
			// The recorded result item is cleared before merging, so each forwarded result
			// replaces the previous one.
			this.resultItem.RemoveAll(null);
			this.resultItem.Merge(item, false);
			this.handler.ForwardResult(this.parentContext, this.resultItem);
		}
		public string Info()
		{
			// Returns empty text when no node was loaded.
			if (this.node != null)
			{
				return this.node.GetService().BuildInfoXml();
			}
			return "";
		}
	}
}
