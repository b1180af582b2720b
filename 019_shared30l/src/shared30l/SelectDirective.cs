/*
 * Evaluates a single value, either directly from value or by looking up an attribute named by
 * attr, and tests it against each child case. Every case whose Matches returns true is processed,
 * not only the first one. The default directive, which Dispatch removes from the child list, runs
 * only when no case ran. That includes the situation where the value is null.
 */
using System;
using System.Web;

using nsoftware.Sys;
using nsoftware.Sys.Internal.Public;
using MelmeTro;
using MelmeTro.FeedOps;

namespace shared30l
{
	/// <summary>
	///		This class matches things to cases.
	/// </summary>
	internal sealed class SelectDirective : IProcessor, IDispatcher
	{
		// The default case.
		DefaultDirective defaultCase;
		// The parent
		XPathNode element;
		// only one will be initialized.
		FormatString valueFormat = null;
		/// <summary>
		/// The constructor requires exactly one of valueFormat and attrFormat to be set.
		/// </summary>
		FormatString attrFormat = null;

		public SelectDirective(XPathNode m)
		{
			this.element = m;
			int i = 0;
			for(AttributeEnumerator iter = this.element.Attributes.nt(); iter.nl(); i++) {
				PrefixedEntry md = (PrefixedEntry) iter.nU();
				string name = md.GetName();
				string val = md.GetValue();
				// Attribute names ignore case, and any name other than value or attr is rejected.
				if(name.ToLower().Equals("value"))
				{
					this.valueFormat = new FormatString(val, this.element);
				}
				else
					if(name.ToLower().Equals("attr"))
				{
					this.attrFormat = new FormatString(val, this.element);
				}
				else
				{
					throw new RssScriptException("rsb:select", "Unknown attribute " + name + ".", this.element);
				}
			}
			if(this.valueFormat == null && this.attrFormat == null)
			{
				throw new RssScriptException("rsb:select", "The parameter value OR attr must be specified for rsb:select.", this.element);
			}
			if(this.valueFormat != null && this.attrFormat != null)
			{
				throw new RssScriptException("rsb:select", "Both value OR attr cannot be specified for rsb:select.", this.element);
			}
		}

		public void Process(QuerySession m)
		{
			bool executed = false;
			m.InvokeErrorHandler();
			m.SetDepth(this.element.Depth);
			// Determine what attribute of an expression this is equating to
			string val = null;
			if(this.valueFormat != null)
			{
				val = this.valueFormat.EvaluateAtRuntime(m);
			}
			else
			{
				// Can be like this item.blah.attr
				string iattr = this.attrFormat.EvaluateAtRuntime(m);
				// A dotted name such as "row.title" reads attribute "title" from item "row",
				// creating the item if needed.
				int ix = iattr.IndexOf(".");
				if(ix != -1)
				{
					// Likely to be a item attr
					ItemAttributes item = m.GetOrCreateItem(iattr.Substring(0, ix));
					val = item.GetAttr(iattr.Substring(ix + 1));
				}
				else
				{
					// Likely to be a internal one
					ItemAttributes item = m.PeekItem();
					// Here ix is -1, so Substring(0) is the whole name, and it is read from the
					// current item.
					val = item.GetAttr(iattr.Substring(ix + 1));
				}
			}
			if(val != null)
			{
				StringList cases = this.element.ToList();
				for(AttributeEnumerator iter = cases.nt(); iter.nl(); ) {
					XPathNode e = (XPathNode) iter.nU();
					// Children that are not case directives are skipped, and a null value skips
					// all cases.
					if(e.Tag is CaseDirective)
					{
						CaseDirective caseo = (CaseDirective) e.Tag;
						if(caseo != null && caseo.Matches(val, m) == true)
						{
							caseo.Process(m);
							executed = true;
						}
					}
				}
			}
			// Default runs only when no case ran, including when the value was null.
			if(executed == false)
			{
				// Apply the default case if any
				if(this.defaultCase != null)
				{
					this.defaultCase.Process(m);
				}
			}
		}
		public void Dispatch(XPathNode m)
		{
			if(m.Tag is DefaultDirective)
			{
				// Removing the default from the child list means it is never treated as a case,
				// and it appears in the process name only as the default(...) suffix.
				this.element.RemoveChild(m);
				this.defaultCase = (DefaultDirective) m.Tag;
			}
		}
		/// <summary>
		///		Friendly name.
		/// </summary>
		public string GetProcessName()
		{
			string res = "";

			StringList children = this.element.ToList();
			for(AttributeEnumerator iter = children.nt(); iter.nl(); ) {
				XPathNode e = (XPathNode) iter.nU();
				IProcessor ae = (IProcessor) e.Tag;
				if(ae != null)
				{
					res += ae.GetProcessName();
				}
			}
			if(this.defaultCase != null)
			{
				res += "default(" + this.defaultCase.GetProcessName() + ")";
			}
			return res;
		}
	}
}
