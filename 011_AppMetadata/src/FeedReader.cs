/*
 * Turns RSS or Atom XML into flat attribute items for the request pipeline. ParseFeed drives a
 * DefinitionParser that is given this object as its handler. HandleFeedStart fixes the feed type
 * from the first recognised root element. HandleElement flattens each item element into the
 * context's output item through AddNode, passes it to context.ProcessItem and then empties it for
 * the next item. Parse failures, ecode and emessage elements, and RSBExceptions from processing
 * land in errorCode and errorMessage, which the caller reads afterwards; ParseItem flattens one
 * item's text without using the context.
 */
namespace App.Metadata
{
	using System;
	using MelmeTro;
	using System.Runtime.InteropServices;

	internal sealed class FeedReader : OperationBase
	{
		/// <summary>
		/// CDATA text recorded by StoreAttribute, keyed by the current node's GetNamespaceUri
		/// value; emptied after every item.
		/// </summary>
		private DatePartMap cdataValues = new DatePartMap();
		/// <summary>
		/// Set when the item script breaks out of the loop; once true, no further items are
		/// accepted.
		/// </summary>
		private bool stopped = false;
		private string errorCode = null;
		private string errorMessage = null;
		private string containerName;
		private RequestContext context;
		/// <summary>
		/// Prepended to top-level element names in AddNode and switched to "atom:" for Atom, so the
		/// same element becomes rss:title in a channel and atom:title in a feed.
		/// </summary>
		public string namespacePrefix = "rss:";
		/// <summary>
		/// -1 until the root is recognised, 1 for an RSS channel, 2 for an Atom feed or lone entry.
		/// </summary>
		private int feedType = -1;
		private string itemName;
		private long itemCount = 0;
		/// <summary>
		/// -1 means no item limit; otherwise items stop being accepted once itemCount reaches this
		/// value.
		/// </summary>
		private long maxItems = -1;
		/// <summary>
		/// Prefixes already declared on the current item, so each prefix is declared once per item;
		/// HandleElement replaces the map at every new item.
		/// </summary>
		private DatePartMap declaredPrefixes = new DatePartMap();
		private DefinitionParser parser;
		public bool shouldFilter = true;
		private XmlNamespaceDeclaration namespaceDeclaration = new XmlNamespaceDeclaration();

        /// <summary>
        /// Leaves context null; HandleElement reads the context, so feeds parsed through ParseFeed
        /// need the other constructor.
        /// </summary>
        internal FeedReader()
		{
			context = null;
			parser = new DefinitionParser(this, this);
			parser.SetNamespaceAware(true);
		}

		internal FeedReader(RequestContext context)
		{
			this.context = context;
			parser = new DefinitionParser(this, this);
			parser.SetNamespaceAware(true);
		}

		public void ParseFeed(string text)
		{
			try
			{
                // After the item limit is reached, an error is recorded or processing was stopped,
                // further text is ignored.
                bool accepting = (maxItems == -1 || itemCount < maxItems) && errorCode == null && !stopped;
				if (!accepting)
				{
					return;
				}

				parser.Parse(text);
			}
			catch (ExceptionFormatter ex)
			{
				// Parse failures are recorded rather than thrown, and the message carries the
				// parser's current line number.
				errorCode = "rsb:parse";
				errorMessage = "Could not parse the incoming feed, error on line :" + parser.LineNumber + " Error: " + ExceptionFormatter.FormatMessage(ex);
			}
		}

		public void ProcessItems(RsbItem item, XmlNode node)
		{
			ObjectList children = node.GetChildren();
			int index = 0;
			for (index = 0; index < children.GetCount(); index++)
			{
				XmlNode child = (XmlNode)children.GetAt(index);
				AddNode("", item, child);
			}
		}

		/// <summary>
		/// Parses one item's XML on its own parser and flattens the root's children into item. A
		/// root named entry first switches this reader to Atom naming, so the children become
		/// atom:... attributes. Any failure, including malformed text, is rethrown as an
		/// rsb:feed_parser RSBException.
		/// </summary>
		public void ParseItem(RsbItem item, string text)
		{
			try
			{
				DefinitionParser itemParser = new DefinitionParser(null, new System.Object());
				itemParser.SetNamespaceAware(true);
				itemParser.Parse(text);
				XmlNode root = itemParser.SelectNode("/");
                bool isEntry = root.GetLocalName().Equals("entry");
                if (isEntry == true)
                {
                    feedType = 2;
                    itemName = "entry";
                    containerName = "";
                    namespacePrefix = "atom:";
                }

				ProcessItems(item, root);
			}
			catch (System.Exception )
			{
				throw new RSBException("rsb:feed_parser", "MelmeTro feed parser could not parse an item in the feed.");
			}
		}

		/// <summary>
		/// Flattens one node and its subtree into attributes of item. A top-level node is named
		/// namespacePrefix plus its GetNamespaceUri value, a nested node is named its parent's name
		/// plus "_" plus that value, and attributes become name@attr. Under "rss:", an enclosure
		/// element with a url attribute gives rss:enclosure@url and rss:enclosure for its text, and
		/// its child author gives rss:enclosure_author.
		/// </summary>
		private void AddNode(string prefix, RsbItem item, XmlNode node)
		{
			try
			{
				bool addText = true;
				string childPrefix = "";
				bool addAttributes = true;
				bool addChildren = true;
				string name = "";
				int colon = node.GetLocalName().IndexOf(":");

                bool matches = prefix.Equals("");
                if (matches == true)
                {
                    matches = colon == -1;
                    if (matches == true)
                    {
                        name = namespacePrefix + node.GetNamespaceUri();
                    }
                    else
                    {
                        // A local name that already carries a prefix, such as dc:creator, is kept
                        // as it is and its prefix is registered on the item; the prefix
                        // declaration is added only the first time for each item.
                        name = node.GetLocalName();
                        string nodePrefix = StringHelper.Substring(name, 0, colon);
                        item.AddNamespace(nodePrefix, node.GetPrefix());

                        matches = declaredPrefixes.Get(nodePrefix) == null;
                        if (matches == true)
                        {
                            item.AddNamespacePrefix(nodePrefix);
                            declaredPrefixes.Put(nodePrefix, "");
                        }
                    }
                }
                else
                {
                    name = prefix + node.GetNamespaceUri();
                }

                string text = node.TextBuffer.GetText();
                childPrefix = name + "_";

                // Atom content_properties is transparent: its own text and attributes are dropped
                // and its children are named as top-level elements.
                matches = feedType == 2 && name.Equals("atom:content_properties");
                if (matches == true)
                {
                    addText = false;
                    addAttributes = false;
                    childPrefix = "";
                }

                // An Atom content element typed application/xml holds markup, so only its children
                // are flattened. All attributes are checked before any is added, so the
                // attribute's position does not matter.
                int index = 0;
                for (index = 0; index < node.Attributes.GetCount(); index++)
                {
                    XmlAttribute attribute = (XmlAttribute)node.Attributes.GetItem(index);
                    string attributeName = attribute.LocalName;
                    string attributeValue = attribute.Value;

                    matches = feedType == 2
                           && name.Equals("atom:content")
                           && attributeName.Equals("type")
                           && attributeValue.Equals("application/xml");
                    if (matches == true)
                    {
                        addText = false;
                        addAttributes = false;
                    }
                }
                // Attributes with a null name or value are skipped.
                for (index = 0; addAttributes == true && index < node.Attributes.GetCount(); index++)
                {
                    XmlAttribute attribute = (XmlAttribute)node.Attributes.GetItem(index);
                    string attributeName = attribute.LocalName;
                    string attributeValue = attribute.Value;
                    matches = attributeName != null;
                    matches &= attributeValue != null;
                    if (matches == true)
                    {
                        item.AppendAttribute(name + "@" + attributeName, attributeValue);
                    }
                }

                ObjectList children = node.GetChildren();
                matches = children.GetCount() > 0;
                matches &= addChildren == true;
                if (matches == true)
                {
                    int childIndex = 0;
                    for (childIndex = 0; childIndex < children.GetCount(); childIndex++)
                    {
                        XmlNode child = (XmlNode)children.GetAt(childIndex);
                        AddNode(childPrefix, item, child);
                    }
                }

                // The node's own text is appended after the attributes of its children.
                matches = addText == true;
                if (matches == true)
                {
                    item.AppendAttribute(name, text);
                }

			}
			catch (RSBException )
			{
			}
		}

		public void ReceiveBytes(byte[] data)
		{
		}

		public void ReceiveText(string text)
		{
		}

		/// <summary>
		/// Handles the parser's current node. An item element becomes one processed output item.
		/// ecode and emessage under EngineHost.NamespaceRoot set the error fields. A direct child
		/// of the container is added to context.PeekItem, with an info child going through
		/// AddOperationInfo.
		/// </summary>
		public void HandleElement(string name, string localName, string qualifiedName, bool empty)
		{
			XmlNode current = parser.CurrentNode;
			RsbItem output = context.PeekOutput();
			string elementName = current.GetNamespaceUri();
			string elementNamespace = current.GetPrefix();

            bool matches = feedType == 2;
            if (matches == true)
            {
                try
                {
                    // For Atom, the atom namespace is declared on the output item, and any
                    // RSBException from the declaration is ignored.
                    output.AddNamespace("atom", "http://www.w3.org/2005/Atom");
                }
                catch (RSBException)
                {
                }
            }
			matches = elementName.Equals(itemName);
			if (matches == true)
			{
				// Prefix declarations are tracked per item, so a new item starts with none.
				declaredPrefixes = new DatePartMap();
				// Beyond the limit, after an error or after a stop, the item is skipped without
				// being counted.
				matches = (maxItems == -1 || itemCount < maxItems) && errorCode == null && !stopped;
				if (!matches)
				{
					return;
				}

				itemCount++;
				ObjectList children = current.GetChildren();
				for (int index = 0; index < children.GetCount(); index++)
				{
					XmlNode child = (XmlNode)children.GetAt(index);
					AddNode("", output, child);
				}

				cdataValues.Clear();
				try
				{
					// BreakOutsideLoopException from the item script stops later items. An
					// RSBException records its code and message, which also blocks later items.
					context.ProcessItem(output);
				}
				catch (BreakOutsideLoopException)
				{
					stopped = true;
				}
				catch (RSBException ex)
				{
					errorCode = ex.GetCode();
					errorMessage = ex.GetMessage();
				}
				try
				{
					// The same output item is reused for every item, so all its attributes are
					// removed before the next one is filled.
					output.RemoveAttributes("*");
				}
				catch (RSBException)
				{
				}
			}
			else
			{
				matches = StringHelper.AreEqual(elementName, "ecode");
                matches &= StringHelper.AreEqual(elementNamespace, EngineHost.NamespaceRoot);
				if (matches == true)
				{
					errorCode = current.TextBuffer.GetText();
				}
				else
				{
					matches = StringHelper.AreEqual(elementName, "emessage");
                    matches &= StringHelper.AreEqual(elementNamespace, EngineHost.NamespaceRoot);
					if (matches == true)
					{
						errorMessage = current.TextBuffer.GetText();
					}
					else
					{
						// Elements directly under the container (channel or feed) describe the
						// feed itself, so they go to the context's feed item rather than the
						// output item.
						matches = current.GetParent() != null && current.GetParent().GetNamespaceUri().Equals(containerName);
						if (matches == true)
						{
							RsbItem feedItem = context.PeekItem();
							matches = current.GetLocalName().Equals("info");
							if (matches == true)
							{
								AddOperationInfo(feedItem, current);
							}
							else
							{
								AddNode("", feedItem, current);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Stores each attribute of an info element as info:operation@name, replacing any earlier
		/// value. Each input, output or attr child adds five attributes under info:&lt;kind&gt;.
		/// name, description and default fall back to "", xs:type to "string" and key to "false".
		/// For example, an input with name id adds info:input@name = id and info:input@xs:type =
		/// string.
		/// </summary>
		private void AddOperationInfo(RsbItem item, XmlNode node)
		{
            for (int index = 0; index < node.Attributes.GetCount(); index++)
            {
                XmlAttribute attribute = (XmlAttribute)node.Attributes.GetItem(index);
                string attributeName = attribute.LocalName;
                string attributeValue = attribute.Value;
                item.ReplaceAttribute("info:operation@" + attributeName, attributeValue);
            }

			ObjectList children = node.GetChildren();
            for (int childIndex = 0; childIndex < children.GetCount(); childIndex++)
            {
                XmlNode child = (XmlNode)children.GetAt(childIndex);
                bool isParameter = child.GetNamespaceUri().Equals("input") == true
                        || child.GetNamespaceUri().Equals("output") == true
                        || child.GetNamespaceUri().Equals("attr") == true;
                if (isParameter == true)
                {
                    DatePartMap values = new DatePartMap();
                    string baseName = "info:" + child.GetNamespaceUri();
                    CopyAttribute("name", child.Attributes, "", values, baseName);
                    CopyAttribute("description", child.Attributes, "", values, baseName);
                    CopyAttribute("default", child.Attributes, "", values, baseName);
                    CopyAttribute("xs:type", child.Attributes, "string", values, baseName);
                    CopyAttribute("key", child.Attributes, "false", values, baseName);
                    ObjectEnumerator keys = values.CreateEnumerator();
                    while (keys.HasNext() == true)
                    {
                        string key = (string)keys.NextItem();
                        string value = (string)values.Get(key);
                        item.AddAttribute(key, value);
                    }
                }
            }
		}

		/// <summary>
		/// Stores baseName@attributeName from the first attribute whose local name matches. When
		/// the loop finishes without a match, index equals the count and the default is stored
		/// instead.
		/// </summary>
		private void CopyAttribute(string attributeName, ObjectList attributes, string defaultValue, DatePartMap values, string baseName)
		{
			int index = 0;
			for (index = 0; index < attributes.GetCount(); index++)
			{
				XmlAttribute attribute = (XmlAttribute)attributes.GetAt(index);
				bool found = attribute.GetLocalName().Equals(attributeName);
				if (found == true)
				{
					values.Put(baseName + "@" + attributeName, attribute.GetValue());
					break;
				}
			}

			bool missing = index >= attributes.GetCount();
			if (missing == true)
			{
				values.Put(baseName + "@" + attributeName, defaultValue);
			}
		}

		public void ReceiveComment(string text)
		{
		}

		public void ReceiveError(int code, string message)
		{
		}

		public void ReceiveProcessingInstruction(string target, string[] data)
		{
		}

		public void ReceiveEntity(string name)
		{
		}

		public void ReceiveDocType(string text)
		{
		}

		public void ReceiveWhitespace(string text)
		{
		}

		/// <summary>
		/// Keeps only text of type CDATA, keyed by the current node's GetNamespaceUri value.
		/// </summary>
		public void StoreAttribute(string type, string text)
		{
            bool isCData = type.Equals("CDATA");
			if (isCData == true)
			{
				cdataValues.Put(parser.CurrentNode.GetNamespaceUri(), text);
			}
		}

		/// <summary>
		/// Decides the feed type once, from the first element named channel, feed or entry; other
		/// elements are ignored while feedType is -1. channel sets RSS items named item. feed and
		/// entry set Atom items named entry, with feed as the container for the first and no
		/// container for a lone entry.
		/// </summary>
		public void HandleFeedStart(string name, string localName, string qualifiedName, bool empty)
		{
            bool matches = feedType == -1;
			if (matches == true)
			{
                matches = localName.Equals("channel");
				if (matches == true)
				{
					feedType = 1;
					itemName = "item";
					containerName = "channel";
				}
				else
				{
                    matches = localName.Equals("feed");
					if (matches == true)
					{
						feedType = 2;
						itemName = "entry";
						containerName = "feed";
						namespacePrefix = "atom:";
					}
					else
					{
                        matches = localName.Equals("entry");
						if (matches == true)
						{
							feedType = 2;
							itemName = "entry";
							containerName = "";
							namespacePrefix = "atom:";
						}
					}
				}
			}
		}

		public void ReceiveProcessing(string target, string data)
		{
		}

		/// <summary>
		/// Null unless a parse failure, an ecode element or an RSBException from item processing
		/// has set it.
		/// </summary>
		public string GetErrorCode()
		{
			return errorCode;
		}

		public string GetErrorMessage()
		{
			return errorMessage;
		}
	}
}
