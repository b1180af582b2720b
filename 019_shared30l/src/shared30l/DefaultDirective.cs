/*
 * Holds the fallback branch of a select: the constructor rejects any parent other than rsb:select,
 * and Process runs the child processors in order. The select stores this object and calls it only
 * when no case matched. GetProcessName returns an empty string, so the select shows it as
 * "default()".
 */
using System;
using MelmeTro;

namespace shared30l
{
	internal sealed class DefaultDirective : IProcessor 
	{
		XPathNode element;

		public DefaultDirective(XPathNode m)
		{
			this.element = m;
			TagParserFactory.CreateTag(this.element.GetParent());
			// The parent check ignores case, and it runs after the parent's tag has been created.
			if(!this.element.GetParent().GetLocalName().Equals("rsb:select", StringComparison.OrdinalIgnoreCase))
			{
				throw new RssScriptException("rsb:default", "rsb:default cannot be a child of " + this.element.GetParent().GetLocalName() + ".", this.element);
			}
		}

		public void Process(QuerySession m)
		{
			m.InvokeErrorHandler();
			m.SetDepth(this.element.Depth);
			StringList children = this.element.ToList();
			for(AttributeEnumerator iter = children.nt(); iter.nl(); ) {
				XPathNode e = (XPathNode) iter.nU();
				IProcessor ae = (IProcessor) e.Tag;
				if(ae != null)
				{
					ae.Process(m);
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
