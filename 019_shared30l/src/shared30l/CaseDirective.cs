/*
 * Handles one case inside a select block: the constructor checks that the parent element is
 * rsb:select and reads the value and match attributes. The select directive then calls Matches
 * with its computed value and this session, and calls Process only when Matches returns true.
 * Process runs each child processor in document order. GetProcessName joins the names of those
 * children so the parent select can build its own name.
 */
using System;
using System.Text.RegularExpressions;
using MelmeTro;

namespace shared30l
{
	/// <summary>
	///		This class does the actual case matching.
	/// </summary>
	internal sealed class CaseDirective : IProcessor 
	{
		/// <summary>
		/// Set in the constructor only in regex mode when the value has no formatter, so it is
		/// compiled once; otherwise Matches builds it at match time.
		/// </summary>
		private Regex pattern = null;
		private FormatString valueFormat = null;
		/// <summary>
		/// 0 is exact, 1 is glob and 2 is regex; exact is kept when no match attribute is given.
		/// </summary>
		private int matchMode = 0;
		private XPathNode element;
		
		public CaseDirective(XPathNode m)
		{
			this.element = m;
			this.matchMode = 0;
			TagParserFactory.CreateTag(this.element.GetParent());
			// The parent's local name must be rsb:select, compared ignoring case; otherwise
			// construction fails.
			if(!this.element.GetParent().GetLocalName().Equals("rsb:select", StringComparison.OrdinalIgnoreCase))
			{
				throw new RssScriptException("rsb:case", "rsb:case cannot be within " + this.element.GetParent().GetLocalName() + ".", this.element);
			}
			// XML Parse the case
			AttributeEnumerator iter = this.element.Attributes.nt();
			for(int i = 0; iter.nl(); i++)
			{
				PrefixedEntry md = (PrefixedEntry) iter.nU();
				string name = md.GetName();
				string val = md.GetValue();
				// Attribute names are lowercased before comparison, so Value and VALUE are both
				// accepted, and a repeated attribute replaces the earlier one.
				if((name.ToLower().Equals("value")))
				{
					this.valueFormat = new FormatString(val, this.element);
				}
				else
					if(name.ToLower().Equals("match"))
				{
					if(val.ToLower().Equals("exact"))
					{
						this.matchMode = 0;
					}
					else if(val.ToLower().Equals("glob"))
					{
						this.matchMode = 1;
					}
					else if(val.ToLower().Equals("regex"))
					{
						this.matchMode = 2;
					}
					else
					{
						throw new RssScriptException("rsb:case", "The attribute match can only take the values exact, glob and regex.", this.element);
					}
				}
				else
				{
					throw new RssScriptException("rsb:case", "Unknown attribute " + name + ".", this.element);
				}
			}
			// A case with no value attribute is rejected, since every match mode compares against
			// that value.
			if(this.valueFormat == null)
			{
				throw new RssScriptException("rsb:case", "Attribute value must be specified.", this.element);
			}
			// A value without formatters is constant, so it is evaluated with a null session and
			// the regex is compiled once here; an evaluation error becomes a script error tied to
			// this element.
			if(((this.matchMode == 2) && (this.valueFormat.HasFormatter()) == false))
			{
				try 
				{
					this.pattern = new Regex(this.valueFormat.EvaluateAtRuntime(null));
				}
				catch(RSBException e)
				{
					throw new RssScriptException("rsb:case", e.GetMessage(), this.element);
				}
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
		/// <summary>
		///		Try to match a case.
		/// </summary>
		public bool Matches(string m, QuerySession r)
		{
			Match ma;
			bool res;
			switch(this.matchMode)
			{
				case 0:
					// Exact mode ignores case, so an input of "Red" matches a value of "red".
					if(m.Equals(this.valueFormat.EvaluateAtRuntime(r), StringComparison.OrdinalIgnoreCase))
					{
						res = true;
					}
					else
					{
						res = false;
					}
					break;
				case 1:
					res = ErrorMatcher.MK(m, this.valueFormat.EvaluateAtRuntime(r));
					break;
				case 2:
					// A value with formatters can change per session, so the pattern is rebuilt on
					// every call; .NET Regex matching is case-sensitive by default and matches
					// anywhere in the input.
					if(this.valueFormat.HasFormatter() || this.pattern == null)
					{
						this.pattern = new Regex(this.valueFormat.EvaluateAtRuntime(r));
					}
					ma = this.pattern.Match(m);
					res = ma.Success;
					break;
				default:
					res = false;
					break;
			}
			return res;
		}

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
			return res;
		}
	}
}
