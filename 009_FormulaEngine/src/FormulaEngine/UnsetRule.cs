using System;
using System.Xml;

namespace FormulaEngine
{
	/// <summary> implements the rsb:unset tag. </summary>
    internal sealed class UnsetRule : ElementHandlerBase
    {
        /// <summary>
        /// stores the name of the item
        /// </summary>
		private FormatParser itemFormat;
		/// <summary>
		/// stores the name of the attribute
		/// </summary>
		private FormatParser attrFormat;
		/// <summary>
		/// stores the namespace declaration
		/// </summary>
		private FormatParser namespaceFormat;
		/// <summary>
		/// Stores the node for which the rsb:unset is constructed.
		/// </summary>
		private XmlNode node;
		
		/// <summary>
		/// stores the item from which the attribute is removed
		/// </summary>
		internal AttributeItem target = null;
		/// <summary>
		/// Stores the name of the attribute to unset.
		/// </summary>
		internal string attrName;
		
		/// <summary> Creates a new instance of the rsb:unset node with the specified node. </summary>
		public UnsetRule(XmlNode node)
		{
			this.node = node;
			ArrayListCursor cursor = this.node.attributes.CreateCursor();
			while (cursor.IsAtEnd())
			{
				XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
				string name = attribute.GetLocalName();
				string value = attribute.GetValue();
				// Attribute names are compared case-insensitively.
				bool isItem = (TextHelper.EqualsIgnoreCase(name, "item"));
				if (isItem)
				{
					this.itemFormat = new FormatParser(value, this.node);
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
						bool isNamespace = (TextHelper.EqualsIgnoreCase(name, "ns"));
						if (isNamespace)
						{
							this.namespaceFormat = new FormatParser(value, this.node);
						}
						else
						{
							throw new LocatedScriptException("rsb:unset", "Unknown attribute \"" + name + "\".", this.node);
						}
					}
				}
			}
		}
		
		/// <summary> Removes the attribute, namespace mapping or item.
		/// 
		/// </summary>
		/// <param name="context">The document context that stores all the script data.
		/// </param>
		public void Execute(FeedContext context)
		{
			context.ExecuteDeferred();
			context.SetPosition(node.ordinal);
			bool hasItem = (this.itemFormat != null);
			if (hasItem)
			{
				// FindItem may return null; then nothing is cleared or removed.
				target = context.FindItem(this.itemFormat.Evaluate(context));
			}
			else
			{
				target = context.CurrentOutput();
			}
			bool hasAttr = (this.attrFormat != null);
			if (hasAttr)
			{
				attrName = this.attrFormat.Evaluate(context);
				int dot = 0;
				// An attr like "row.name" redirects the target to item "row" and clears attribute
				// "name".
				bool hasItemName = ((dot = attrName.IndexOf('.')) != - 1);
				if (hasItemName)
				{
					target = context.FindItem(TextHelper.Slice(attrName, 0, dot));
					attrName = TextHelper.Tail(attrName, dot + 1);
				}
			}
			bool hasNamespace = (this.namespaceFormat != null);
			if (hasNamespace)
			{
				NamespaceDeclaration declaration = new NamespaceDeclaration(this.namespaceFormat.Evaluate(context));
				bool isValid = (declaration != null);
				if (isValid)
				{
					// A namespace is removed before the target is checked; a missing target
					// leaves nothing to remove.
					if (target != null)
					{
						target.RemoveNamespaceMapping(declaration.Prefix, declaration.Uri);
					}
				}
				else
				{
					throw new LocatedScriptException("rsb:unset", "Invalid namespace declaration: " + this.namespaceFormat.Evaluate(context), node);
				}
			}

			bool hasTarget = (target != null);
			if (hasTarget)
			{
				// With an attr name only that attribute is cleared; otherwise the named item
				// itself is removed.
				bool hasAttrName = (attrName != null);
				if (hasAttrName)
				{
					target.ClearAttr(attrName);
				}
				else
				{
					bool hasItemFormat = (this.itemFormat != null);
					if (hasItemFormat)
					{
						// Items whose names start with "_" cannot be removed.
						bool isReserved = (this.itemFormat.Evaluate(context).StartsWith("_"));
						if (isReserved)
						{
							throw new LocatedScriptException("rsb:unset", "You cannot delete an item whose name start with _ :" + this.itemFormat.Evaluate(context), node);
						}
						context.RemoveItem(this.itemFormat.Evaluate(context));
					}
				}
			}
		}
		
		public string ToScript()
		{
			string script = "";
            return script;
        }
    }
}
