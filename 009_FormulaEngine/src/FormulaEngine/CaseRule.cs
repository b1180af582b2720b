/*
 * Implements one case branch of a select block. The constructor runs only under an rsb:select
 * parent, reads the value and match attributes, and rejects unknown attributes or a missing value.
 * It compiles the regex up front when the pattern is static. IsMatch tests a candidate string in
 * the chosen mode: exact, glob or regex. Execute runs the child nodes' handlers in order, and
 * ToScript joins their script text.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace FormulaEngine
{
	/// <summary> implements the rsb:case tag. </summary>
    internal sealed class CaseRule : ElementHandlerBase
    {
        /// <summary>
        /// Specifies the matching type: exact = 0, glob = 1, regex = 2
        /// </summary>
		private int matchType;
		
		/// <summary>
		/// Stores the value to compare against.
		/// </summary>
		private FormatParser matchValue;
		/// <summary>
		/// Stores the node for which the rsb:case was constructed.
		/// </summary>
		private XmlNode node;
		/// <summary> Regex to be used for regex matching. </summary>
		private System.Text.RegularExpressions.Regex regex;
	
		/// <summary> Creates a new instance of rsb:case with the specified node. </summary>
		public CaseRule(XmlNode node)
        {
            this.node = node;
            // A case with no match attribute keeps 0, so it compares by exact equality.
            matchType = 0;
            KeywordFactory.CreateHandler(this.node.GetParent());
            // The parent name is compared case-sensitively, so only a parent named exactly
            // rsb:select is accepted.
            bool isInSelect = (this.node.GetParent().GetName().Equals("rsb:select"));
			if (!isInSelect)
			{
				throw new LocatedScriptException("rsb:case", "rsb:case cannot be within " + this.node.GetParent().GetName() + ".", this.node);
			}
			
            ArrayListCursor cursor = this.node.attributes.CreateCursor();
            while (cursor.IsAtEnd())
            {
                XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
                string name = attribute.GetLocalName();
                string value = attribute.GetValue();
                // Attribute names are compared case-sensitively, and a repeated value or match
                // attribute overwrites the earlier one.
                bool isValue = (name.Equals("value"));
                if (isValue)
                {
                    matchValue = new FormatParser(value, this.node);
                }
                else
                {
                    bool isMatch = (name.Equals("match"));
                    if (isMatch)
                    {
                        // Match values are also case-sensitive, so match="Glob" falls through to
                        // the exception below.
                        bool isExact = (value.Equals("exact"));
                        if (isExact)
                        {
                            matchType = 0;
                        }
                        else
                        {
                            bool isGlob = (value.Equals("glob"));
                            if (isGlob)
                            {
                                matchType = 1;
                            }
                            else
                            {
                                bool isRegex = (value.Equals("regex"));
                                if (isRegex)
                                {
                                    matchType = 2;
                                }
                                else
                                {
                                    throw new LocatedScriptException("rsb:case", "The attribute match can only take the values exact, glob and regex.", this.node);
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new LocatedScriptException("rsb:case", "Unknown attribute " + name + ".", this.node);
                    }
                }

            }

			// The value attribute is required even when match is given.
			bool valueMissing = (matchValue == null);

			if (valueMissing)
			{
				throw new LocatedScriptException("rsb:case", "Attribute value must be specified.", this.node);
			}
			
			// Only regex mode with a pattern that has no formatters counts as static. For example,
			// value="^ab" with match="regex" is compiled once here, while a pattern containing
			// formatters is compiled in IsMatch.
			bool isDynamic = (matchType != 2 || matchValue.HasFormatters());

			if (!isDynamic)
			{
				try
				{
					// No context is passed because a static pattern has no formatters to resolve.
					// Only an RSBException raised by Evaluate is rewrapped below.
					this.regex = new System.Text.RegularExpressions.Regex(matchValue.Evaluate(null));
				}
				catch (MelmeTro.RSBException error)
				{
					// The error is rethrown with this node attached so its location is reported.
					throw new LocatedScriptException("rsb:case", error.GetMessage(), this.node);
				}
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
			// Pending deferred work is flushed and the context position is moved to this node
			// before any child runs.
			context.SetPosition(node.ordinal);
			ObjectList3 children = node.GetChildren();
			ArrayListCursor cursor = children.CreateCursor();
            while (cursor.IsAtEnd())
            {
                XmlNode child = (XmlNode)cursor.NextItem();
                // Children whose userData holds no handler are skipped.
                ElementHandlerBase handler = (ElementHandlerBase)child.userData;
                bool isEmpty = handler == null;
                if (!isEmpty)
                {
                    handler.Execute(context);
                }
            }

        }
		
		/// <summary> Checks if this case matches the given value.
		/// 
		/// </summary>
		/// <param name="value">The value to be used for matching.
		/// </param>
		
		public bool IsMatch(string value, FeedContext context)
		{
			System.Text.RegularExpressions.Match match;
			bool result;
			int type = matchType;
			bool differs;
			switch (type) 
			{
				case 0: 
					// The evaluated value is compared with string Equals, so the comparison is
					// case-sensitive.
					differs = !value.Equals(matchValue.Evaluate(context));
					if (!differs)
					{
						result = true;
					}
					else
					{
						result = false;
					}
					break;
				
				case 1: 
					result = WildcardMatcher2.IsMatch(value, matchValue.Evaluate(context));
					break;
				
				case 2: 
					// The cached regex is reused only for a static pattern that was compiled in
					// the constructor. A dynamic pattern is rebuilt on every call and overwrites
					// the cached field.
					bool isCompiled = (!matchValue.HasFormatters() && this.regex != null);
					if (!isCompiled)
					{
						this.regex = new System.Text.RegularExpressions.Regex(matchValue.Evaluate(context));
					}
					match = this.regex.Match(value);
					// Success means the pattern was found anywhere in the value, so "b" matches
					// "abc" unless the pattern is anchored.
					result = match.Success;
					break;
				
				default: 
					// The constructor only sets 0, 1 or 2, so this branch simply reports no match.
					result = false;
					break;
				
			}
			return result;
		}
		
		public string ToScript()
		{
			// The script text of the children with handlers is joined in order, giving an empty
			// string when there are none.
			string script = "";
			ObjectList3 children = node.GetChildren();
			ArrayListCursor cursor = children.CreateCursor();
			while (cursor.IsAtEnd())
			{
				XmlNode child = (XmlNode)cursor.NextItem();
				ElementHandlerBase handler = (ElementHandlerBase) child.userData;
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
