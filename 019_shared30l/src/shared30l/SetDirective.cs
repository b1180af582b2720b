/*
 * Sets an attribute on an item, or adds a namespace or copies another item into it, during script
 * processing. Process first picks the target, which is either a named item (created if missing) or
 * the current output item. When no value attribute is given, the attribute value is whatever the
 * child processors write while the scope is redirected to a memory buffer. The constructor
 * requires attr or item, and it rejects copyfrom combined with attr.
 */
using System;
using System.Web;
using System.IO.Compression;

using nsoftware.Sys;
using MelmeTro;

namespace shared30l
{
	internal sealed class SetDirective : IProcessor 
	{
		/// <summary>
		///		Parameters for set
		/// </summary>
		private FormatString attrFormat;//attr
		/// <summary>
		/// The attribute name as evaluated in the last Process call.
		/// </summary>
		internal string resolvedAttr = null;
		//value for the attr
		private FormatString itemFormat;//item
		internal ItemAttributes pendingItem = null;
		FormatString namespaceFormat;//NameSpace		
		FormatString valueFormat;//Value
		/// <summary>
		/// The item that the last Process call wrote to.
		/// </summary>
		internal ItemAttributes targetItem = null;
		FormatString copyFromFormat;//CopyItem
		private XPathNode element;
		public SetDirective(XPathNode m)
		{
			element = m;
			int i = 0;
			for(AttributeEnumerator iter = element.Attributes.nt(); iter.nl(); i++) {
				PrefixedEntry md = (PrefixedEntry) iter.nU();
				string name = md.GetName();
				string val = md.GetValue();
				if(name.ToLower().Equals("item"))
				{
					itemFormat = new FormatString(val, element);
				}
				else
					if(name.ToLower().Equals("attr"))
				{
					attrFormat = new FormatString(val, element);
				}
				else
					if(name.ToLower().Equals("value"))
				{
					valueFormat = new FormatString(val, element);
				}
				else
					if(name.ToLower().Equals("ns"))
				{
					namespaceFormat = new FormatString(val, element);
				}
				else
					if(name.ToLower().Equals("copyfrom"))
				{
					copyFromFormat = new FormatString(val, element);
				}
				else
				{
					throw new RssScriptException("rsb:set", "Unknown attribute \"" + name + "\".", element);
				}
			}
			// A set with neither attr nor item has nothing to target.
			if(this.attrFormat == null && this.itemFormat == null)
			{
				throw new RssScriptException("rsb:set", "The 'attr' or the 'item' parameter  must be specified.", element);
			}
			if(this.copyFromFormat != null && this.attrFormat != null)
			{
				throw new RssScriptException("rsb:set", "You cannot copy an item into an attribute.", element);
			}
		}
		public void Process(QuerySession m)
		{
			m.InvokeErrorHandler();
			m.SetDepth(element.Depth);
			if(this.itemFormat != null)
			{
				targetItem = m.GetOrCreateItem(this.itemFormat.EvaluateAtRuntime(m));
			}
			else
			{
				// When no item is named, the current output item is used.
				targetItem = m.PeekOutput();
			}

			if(this.attrFormat != null)
			{
				resolvedAttr = this.attrFormat.EvaluateAtRuntime(m);
			}
			// Without an attr, this call only adds a namespace or copies an item.
			if(resolvedAttr != null)
			{
				string tmp = "";
				if(valueFormat == null)
				{
					ByteStream previousStream = null;
					try 
					{
						// The children's output is captured in memory, and the finally block
						// restores the previous scope even when a child throws.
						MemoryBuffer cs = new MemoryBuffer();
						previousStream = m.GetCurrentScope();
						m.SetCurrentScope(cs);
						StringList children = element.ToList();
						for(AttributeEnumerator iter = children.nt(); iter.nl(); ) {
							XPathNode e = (XPathNode) iter.nU();
							IProcessor ae = (IProcessor) e.Tag;
							if(ae != null)
							{
								ae.Process(m);
							}
						}
						tmp = ArraySlicer.rT(cs.nt());
					}
					finally 
					{
						m.SetCurrentScope(previousStream);
					}
				}
				else
				{
					tmp = valueFormat.EvaluateAtRuntime(m);
				}
				int dot = this.resolvedAttr.IndexOf(".");

				// Error case
				if(this.itemFormat != null && dot != -1)
				{
					throw new RssScriptException("rsb:set","You can either specify an item name using the item parameter or "
						+ "as part of the attr not both. Item parameter specified is "
						+ this.itemFormat.EvaluateAtRuntime(m) + " and attr parameter specified is " + this.resolvedAttr + "." ,this.element);
				}
				// A dotted attr splits at the first dot, so "row.title" sets "title" on item
				// "row", created if absent.
				if(dot != -1)
				{
					ItemAttributes rl = m.GetOrCreateItem(this.resolvedAttr.Substring(0,dot));
					rl.SetAttr(this.resolvedAttr.Substring(dot + 1),tmp);
				}
				else
				{
					this.targetItem.SetAttr(this.resolvedAttr, tmp);
				}
			}
			if(namespaceFormat != null)
			{
				// The ns value is parsed into a prefix and URI, which are added to the target
				// item.
				NamespaceDeclaration xx = new NamespaceDeclaration(namespaceFormat.EvaluateAtRuntime(m));
				targetItem.AddNamespace(xx.Prefix, xx.Uri);
			}
			if(copyFromFormat != null)
			{
				// The source item must already exist, since GetItem is used and nothing is
				// created; a missing item fails with its evaluated name.
				ItemAttributes i = m.GetItem(copyFromFormat.EvaluateAtRuntime(m));
				if(i == null)
				{
					throw new RssScriptException("rsb:set", "The item " + copyFromFormat.EvaluateAtRuntime(m) + " does not exist.", element);
				}
				else
				{
					targetItem.CopyFrom(i, true);
				}
			}
		}

		public string GetProcessName()
		{
			string res = "";

			return res;
		}
	}
}
