using System;
using System.Xml;

namespace FormulaEngine
{
	/// <summary> implements the rsb:set tag. </summary>
    internal sealed class SetRule : ElementHandlerBase
    {
        /// <summary>
        /// Stores the name of the item to copy from.
        /// </summary>
		private FormatParser copyFromFormat;
		/// <summary>
		/// stores the name of the attribute
		/// </summary>
		private FormatParser attrFormat;
		/// <summary>
		/// stores the name of the item
		/// </summary>
		private FormatParser itemFormat;
		/// <summary>
		/// stores the namespace declaration
		/// </summary>
		private FormatParser namespaceFormat;
		/// <summary>
		/// stores the value for the attribute
		/// </summary>
		private FormatParser valueFormat;
		/// <summary>
		/// Stores the node for which the rsb:set was constructed.
		/// </summary>
		private XmlNode node;
		/// <summary>
		/// Stores the name of the attribute to set.
		/// </summary>
		internal string attrName;

		/// <summary> Stores a pending item. </summary>
		internal AttributeItem pendingItem = null;
		/// <summary> Stores the item to which a value should be assigned. </summary>
		internal AttributeItem target = null;
		
		/// <summary> Creates a new instance of the node with the specified node. </summary>
		public SetRule(XmlNode node)
		{
			this.node = node;

			ArrayListCursor cursor = this.node.attributes.CreateCursor();
			while (cursor.IsAtEnd())
			{
				XmlAttribute2 attribute = (XmlAttribute2)cursor.NextItem();
				string name = attribute.GetLocalName();
				string value = attribute.GetValue();
				// Attribute names are compared case-sensitively here.
				bool isItem = (name.Equals("item"));
				if (isItem)
				{
					this.itemFormat = new FormatParser(value, this.node);
				}
				else
				{
					bool isAttr = (name.Equals("attr"));
					if (isAttr)
					{
						this.attrFormat = new FormatParser(value, this.node);
					}
					else
					{
						bool isValue = (name.Equals("value"));
						if (isValue)
						{
							this.valueFormat = new FormatParser(value, this.node);
						}
						else
						{
							bool isNamespace = (name.Equals("ns"));
							if (isNamespace)
							{
								this.namespaceFormat = new FormatParser(value, this.node);
							}
							else
							{
								bool isCopyFrom = (name.Equals("copyfrom"));
								if (isCopyFrom)
								{
									this.copyFromFormat = new FormatParser(value, this.node);
								}
								else
								{
									throw new LocatedScriptException("rsb:set", "Unknown attribute \"" + name + "\".", this.node);
								}
							}
						}
					}
				}
			}


			// At least one of attr or item is required.
			bool neitherGiven = (this.attrFormat == null && this.itemFormat == null);
			
			if (neitherGiven)
			{
				throw new LocatedScriptException("rsb:set", "The 'attr' or the 'item' parameter  must be specified.", this.node);
			}
			
			// copyfrom copies a whole item, so it cannot be combined with attr.
			bool copyIntoAttr = (this.copyFromFormat != null && this.attrFormat != null);

			if (copyIntoAttr)
			{
				throw new LocatedScriptException("rsb:set", "You cannot copy an item into an attribute.", this.node);
			}
		}
		
		/// <summary> Sets the attribute value, namespace or copied item on the target item.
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
				// The item attribute picks the target, creating it if missing; otherwise the
				// current output item is the target.
				target = context.GetOrCreateItem(this.itemFormat.Evaluate(context));
			}
			else
			{
				target = context.CurrentOutput();
			}
			bool hasAttr = (this.attrFormat != null);
			if (hasAttr)
			{
				attrName = this.attrFormat.Evaluate(context);
			}

			// attrName is a field, so a value from an earlier run stays when no attr is given.
			bool hasAttrName = (attrName != null);
			if (hasAttrName)
			{
                string value;
				bool noValue = (this.valueFormat == null);
				if (!noValue)
				{
					value = this.valueFormat.Evaluate(context);
				}
				else
				{
					// With no value attribute, the children's output is captured and used as the
					// value.
					StreamWrapper3 previousWriter = null;
					try
					{
						StreamContentReader reader = new StreamContentReader();
						previousWriter = context.GetParentWriter();
						// The parent writer is swapped to capture child output and restored in
						// finally even if a child throws.
						context.SetParentWriter(reader);
						ObjectList3 children = node.GetChildren();
						ArrayListCursor cursor = children.CreateCursor();
						while (cursor.IsAtEnd())
						{
							XmlNode child = (XmlNode)cursor.NextItem();
							ElementHandlerBase handler = (ElementHandlerBase) child.userData;
							bool isEmpty = (handler == null);
							if (!isEmpty)
							{
								handler.Execute(context);
							}
						}
						// The captured bytes are read as UTF-8 and trimmed.
						value = TextConverter.BytesToUtf8Trimmed(reader.ReadBytes());
					}
					finally
					{
						context.SetParentWriter(previousWriter);
					}
				}

				// An attr like "row.name" names its own item, which conflicts with the item
				// attribute.
				int dot = attrName.IndexOf('.');
				bool itemGivenTwice = (this.itemFormat != null && dot != - 1);
				if (itemGivenTwice)
				{
					throw new LocatedScriptException("rsb:set", "You can either specify an item name using the item parameter or as part of the attr not both. Item parameter specified is " + this.itemFormat.Evaluate(context) + " and attr parameter specified is " + attrName + ".", node);
				}
				
				bool hasItemName = (dot != - 1);

				if (hasItemName)
				{
					// For "row.name", item "row" is fetched or created and its "name" attribute is
					// set.
					AttributeItem item = context.GetOrCreateItem(TextHelper.Slice(attrName, 0, dot));
					item.SetAttr(TextHelper.Tail(attrName, dot + 1), value);
				}
				else
				{
					target.SetAttr(attrName, value);
				}
			}
			bool hasNamespace = (namespaceFormat != null);

			if (hasNamespace)
			{
				NamespaceDeclaration declaration = new NamespaceDeclaration(namespaceFormat.Evaluate(context));
				bool isValid = (declaration != null);

				if (isValid)
				{
					target.AddNamespace(declaration.Prefix, declaration.Uri);
				}
				else
				{
					throw new LocatedScriptException("rsb:set", "Invalid namespace: " + namespaceFormat.Evaluate(context), node);
				}
			}
			// Copying runs after attr and namespace, into the same target.
			bool hasCopyFrom = (this.copyFromFormat != null);
			if (hasCopyFrom)
			{
				// The source must already exist; GetItem does not create it.
				AttributeItem source = context.GetItem(this.copyFromFormat.Evaluate(context));
				bool sourceMissing = (source == null);

				if (sourceMissing)
				{
					throw new LocatedScriptException("rsb:set", "The item " + this.copyFromFormat.Evaluate(context) + " does not exist.", node);
				}
				
				target.CopyFrom(source, true);
			}
		}
		
		public string ToScript()
		{
			string script = "";
            return script;
        }
    }
}
