/*
 * Runs one named operation from a script file as a child of an existing feed context. The path
 * constructor parses the file, picks the ScriptElement whose AllowedHost equals the operation name
 * and renames its operation; it throws RSBException when none matches. RunWithContext captures the
 * parent's output item, input item, handler and context. It then builds a child context carrying
 * the parent's options, profile entry, selected store entries, lock state and root stack, and
 * executes the script in it. Finish replaces the captured output item with the given item and
 * passes it to the captured handler, so it depends on RunWithContext having run first.
 */
using System;
using System.Windows.Forms;
using MelmeTro;

namespace FormulaEngine
{
	internal sealed class ScriptOperation : RSBOperation, IFeedHost
	{
		private IFeedHost host = null;

		private FeedContext context = null;

		private AttributeItem inputItem = null;

		private AttributeItem currentItem = null;

		private AttributeItem outputItem = null;

		private ScriptElement script = null;

		public ScriptOperation()
		{
		}
		public ScriptOperation(string path, string operation)
		{
			ScriptParser parser = new ScriptParser(path);
			parser.WrapInScript = false;
			parser.ParseFile();
			if (parser.Script is ConnectorElement)
			{
				for (int i = 0; i < parser.Script.Scripts.CountItems(); i++)
				{
					ScriptElement element = (ScriptElement)parser.Script.Scripts.GetObject(i);
					if (element.AllowedHost.Equals(operation))
					{
						OperationInfo info = element.GetOperation();
						string text = info.OperationName;
						// The text after the last dot is replaced by AllowedHost: "a.b.c" with
						// host "run" becomes "a.b.run", and "calc" becomes "calc.run".
						int num = text.LastIndexOf('.');
						if (num != -1)
						{
							text = TextHelper.Slice(text, 0, num);
						}
						info.OperationName = text + "." + element.AllowedHost;
						this.script = element;
						break;
					}
				}
			}
			if (this.script == null)
			{
				throw new RSBException("rsb:script_operation_not_found", "Operation '" + operation + "' could not be found in " + path + ".");
			}
		}
		public void Exec(RSBContext context)
		{
			if (this.script == null)
			{
				return;
			}
			throw new RSBException("rsb:script_operation_execution", "Unable to execute a script based operation. Please report this to support@feedhost.example.");
		}
		public void RunWithContext(FeedContext parent, bool option)
		{
			this.outputItem = parent.CurrentOutput();
			this.inputItem = parent.GetInputItem();
			this.host = parent.GetHandler();
			this.currentItem = parent.CurrentItem();
			this.context = parent;
			FeedContext child = this.context.CreateChildContext(this, null, null);
			child.OutputOptions = this.context.OutputOptions;
			child.ItemStore.Exchange(FeedContext.ProfilePrefix, this.context.ItemStore.Lookup(FeedContext.ProfilePrefix));
			// Besides the profile entry, each store key listed in OutputOptions.akp is copied from
			// the parent's store.
			for (int i = 0; i < this.context.OutputOptions.akp.CountItems(); i++)
			{
				string text = (string)this.context.OutputOptions.akp.GetItem(i);
				child.ItemStore.Exchange(text, this.context.ItemStore.Lookup(text));
			}
			if (this.script.AllowedHost != null)
			{
				child.OutputOptions.M = this.script.AllowedHost;
			}
			child.IsLocked = this.context.IsLocked;
			child.rootStack.Append(this.context.rootStack.Text());
			// The parent's input item is added as a child of the child context's input item before
			// the script runs.
			AttributeItem input = child.GetOrAddItem(FeedContext.InputPrefix);
			input.AddChild(this.inputItem);
			this.script.Execute(child);
		}
		public void Finish(FeedContext caller, AttributeItem item)
		{
			// Clearing first makes the output a copy of the given item rather than a merge with
			// its earlier attributes.
			this.outputItem.ClearAttr(null);
			this.outputItem.CopyFrom(item, false);
			this.host.Finish(this.context, this.outputItem);
		}
		public string Info()
		{
			string result;
			if (this.script == null)
			{
				result = "";
			}
			else
			{
				result = this.script.GetOperation().BuildInfoXml();
			}
			return result;
		}
	}
}
