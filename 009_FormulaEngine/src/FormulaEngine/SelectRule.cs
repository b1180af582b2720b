using System;
using System.Data;
using System.Xml;
using System.Xml.Serialization;

namespace FormulaEngine
{
	/// <summary> implements the rsb:select tag. </summary>
    internal sealed class SelectRule : ElementHandlerBase, IConditional
    {
        /// <summary>
        /// Stores the value used for matching while executing.
        /// </summary>
		private FormatParser valueFormat;
		/// <summary>
		/// Stores the attribute whose value is used for matching while executing.
		/// </summary>
		private FormatParser attrFormat;
		/// <summary> Stores the node for which the rsb:select was constructed. </summary>
		private XmlNode node;
		/// <summary> Stores the code that has to be executed if no case matches. </summary>
		private DefaultRule defaultRule;
		
		/// <summary> Creates a new instance of the rsb:select with the specified node. </summary>
		public SelectRule(XmlNode node)
		{
			this.node = node;
			ArrayListCursor cursor = this.node.attributes.CreateCursor();
			while (cursor.IsAtEnd())
			{
				XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
				string name = attribute.GetLocalName();
				string value = attribute.GetValue();
				// Attribute names are compared case-insensitively here, unlike in rsb:case.
				bool isValue = (TextHelper.EqualsIgnoreCase(name, "value"));
                if (isValue)
				{
					valueFormat = new FormatParser(value, this.node);
				}
				else
				{
					bool isAttr = (TextHelper.EqualsIgnoreCase(name, "attr"));
					if (isAttr)
					{
						this.attrFormat = new FormatParser(value, this.node);
					}
					else
					{
						throw new LocatedScriptException("rsb:select", "Unknown attribute " + name + ".", this.node);
					}
				}

            }

			// Exactly one of value or attr is required; none or both fail at parse time.
			bool neitherGiven = (valueFormat == null && this.attrFormat == null);
			
			if (neitherGiven)
			{
				throw new LocatedScriptException("rsb:select", "The parameter value OR attr must be specified for rsb:select.", this.node);
			}
			
			bool bothGiven = (valueFormat != null && this.attrFormat != null);

			if (bothGiven)
			{
				throw new LocatedScriptException("rsb:select", "Both value OR attr cannot be specified for rsb:select.", this.node);
			}
		}
		
		/// <summary> Executes the first matching cases, or the default if none matches.
		/// 
		/// </summary>
		/// <param name="context">The document context that stores all the script data.
		/// </param>
		public void Execute(FeedContext context)
		{
			// Every matching case runs, not just the first, and any match suppresses the default.
			bool matched = false;
			context.ExecuteDeferred();
			context.SetPosition(node.ordinal);
			string value = null;
			bool hasValue = (valueFormat != null);
			if (hasValue)
			{
				value = valueFormat.Evaluate(context);
			}
			else
			{
				string attr = this.attrFormat.Evaluate(context);
				// An attr such as "row.name" reads attribute "name" of item "row"; a bare name
				// reads the input item.
				int dot = attr.IndexOf('.');
				bool hasItemName = (dot != - 1);
				if (hasItemName)
				{
					AttributeItem item = context.GetOrCreateItem(TextHelper.Slice(attr, 0, dot));
					value = item.GetValue(TextHelper.Tail(attr, dot + 1));
				}
				else
				{
					AttributeItem inputItem = context.GetInputItem();
					// With no dot, dot + 1 is 0, so the whole attr string is the attribute name.
					value = inputItem.GetValue(TextHelper.Tail(attr, dot + 1));
				}
			}
			// A null value skips all cases, so only the default can run.
			bool hasMatchValue = (value != null);
			if (hasMatchValue)
			{
				ObjectList3 children = node.GetChildren();
				ArrayListCursor cursor = children.CreateCursor();
				while (cursor.IsAtEnd())
				{
					XmlNode child = (XmlNode)cursor.NextItem();
					// Only CaseRule children are tested; other children under the select are
					// ignored.
					bool isCase = (child.userData is CaseRule);
					if (isCase)
					{
						CaseRule caseRule = (CaseRule) child.userData;
						bool caseMatches = (caseRule != null && caseRule.IsMatch(value, context));
						if (caseMatches)
						{
							caseRule.Execute(context);
							matched = true;
						}
					}
				}
			}

			if (!matched)
			{
				bool hasDefault = (this.defaultRule != null);
				if (hasDefault)
				{
					this.defaultRule.Execute(context);
				}
			}
		}
		
		public void SetChild(XmlNode child)
		{
			// The default is detached from the child list so it never runs with the cases and runs
			// only when none match.
			bool isDefault = (child.userData is DefaultRule);
			if (isDefault)
			{
				node.RemoveChild(child);
				this.defaultRule = (DefaultRule) child.userData;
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
				ElementHandlerBase handler = (ElementHandlerBase) child.userData;
				bool isEmpty = (handler == null);
				if (!isEmpty)
				{
					script += handler.ToScript();
				}
			}
            bool hasDefault = (this.defaultRule != null);
            if (hasDefault)
            {
                // The default's script is appended last, wrapped as default(...).
                script = script + "default(" + this.defaultRule.ToScript() + ")";
            }
            return script;
        }
    }
}
