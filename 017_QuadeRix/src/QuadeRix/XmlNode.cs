/*
 * Builds and queries an in-memory tree of nodes whose children form a doubly linked chain. Each
 * parent keeps its first child, last child and child count in its own links object, and each child
 * keeps its next sibling in its links and its previous sibling in a field. AppendChild and
 * InsertChildAt set the parent and splice through InsertAfter and InsertFirst, and RemoveChild
 * unsplices. SelectNodeByPath cuts a slash-separated path into tokens, and SelectNodeCore uses one
 * token per level, handling ".", "..", name prefixes resolved up the parent chain and bracket
 * predicates before recursing into the chosen child. XmlAttribute holds a name and value pair, and
 * NodeName keeps four strings that GetPath, SetNamespaceUri and MatchesAnyName combine for name
 * matching.
 */
using System;
using System.Data;

namespace QuadeRix
    {
    /// <summary>
    /// A tree node: the child chain lives in the links object, while the attributes and children
    /// lists are separate lists scanned by FindAttributeValue and HasAttribute.
    /// </summary>
    internal sealed class XmlNode : EdiNodeBase
        {
        #region vars
        
        /// <summary>
        /// Set by the constructors, AppendChild and InsertChildAt. RemoveChild checks it before
        /// unlinking, and BuildPath and FindAttributeValue walk upward through it.
        /// </summary>
        private XmlNode parent;
        
        /// <summary>
        /// Backward half of the sibling chain. It pairs with links.primary, which holds the forward
        /// half, and the last() predicate walks it starting from the parent's last child.
        /// </summary>
        private XmlNode previousSibling;
        
        /// <summary>
        /// Read by FindAttributeValue, which casts each item to XmlAttribute.
        /// </summary>
        internal ElementList attributes;
        
        /// <summary>
        /// Read by HasAttribute, which casts each item to PropertyEntry. Nodes added with
        /// AppendChild do not go into this list; they go into the linked chain.
        /// </summary>
        internal ElementList children;
        
        /// <summary>
        /// Filled from the constructors' pDiskSize argument, while endOffset takes pMemorySize.
        /// </summary>
        internal int startOffset;
        internal int position, endOffset, version;
        /// <summary>
        /// Backs GetTextContent and SetTextContent.
        /// </summary>
        internal TextBuffer3 text = new TextBuffer3( 16 ); // capacity of 16

        /// <summary>
        /// False while nodeName is shared with a caller. GetEditableName then copies it before any
        /// setter writes, so the other holders never see the change.
        /// </summary>
        private bool ownsName;
        
        // A node's xml namespace/name
        private NodeName nodeName;
        
        // holds the header (first) and end (last) nodes of the Children property
        private XmlEncryptor.EncryptionState links = new XmlEncryptor.EncryptionState();
        #endregion
        #region constructors
        /// <summary>
        /// The default constructor
        /// </summary>
        public XmlNode()
            {
            // The default node starts with empty lists, no links and an empty name that it owns.
            attributes = new ElementList();
            children = new ElementList();

            nodeName = new NodeName();
            ownsName = true;
            }
        
        /// <summary>
        /// Constructor to create a defined node
        /// </summary>
        public XmlNode( XmlNode pOwner, string prefix, string name, string namespaceuri,
            string path, ElementList pAttributes, ElementList pChildren, int pDiskSize, int pMemorySize )
            {
            parent = pOwner;
            nodeName = new NodeName( namespaceuri, path, prefix, name );
            // The name was built here, so setters may edit it in place.
            ownsName = true;
            children = pAttributes;
            attributes = pChildren;
            startOffset = pDiskSize;
            endOffset = pMemorySize;
            }

        /// <summary>
        /// Constructor for undefined node
        /// </summary>
        internal XmlNode( XmlNode parent, NodeName pName, ElementList pAttributes, ElementList pChildren, int pDiskSize, int pMemorySize )
            {
            this.parent = parent;
            nodeName = pName;
            // The NodeName came from the caller and may be shared, so the first setter call goes
            // through GetEditableName and works on a copy.
            ownsName = false;
            children = pAttributes;
            attributes = pChildren;
            startOffset = pDiskSize;
            endOffset = pMemorySize;
            }

        #endregion

        #region properties
        /// <summary>
        /// Returns the name's fullName field, which BuildPath uses as each path segment.
        /// </summary>
        public string GetPrefix()
            {
            return (string)nodeName.fullName;
            }
        public string GetNamespace()
            {
            return (string)nodeName.localName;
            }
        public void SetNamespace(string pValue)
            {
            // Writes through GetEditableName, so a shared name is copied before it changes.
            GetEditableName().localName = pValue;
            }
        
        public string GetLookupText()
            {
            return (string)nodeName.namespaceUri;
            }
        public void SetLocalName(string pValue)
            {
            // SetNamespaceUri also rebuilds fullName from the new value and the current prefix
            // field.
            GetEditableName().SetNamespaceUri(pValue);
            }

        public string GetFullName()
            {
            // NodeName.GetPath joins localName and prefix with a slash.
            return (string)nodeName.GetPath();
            }

        public string GetValueText()
            {
            return (string)nodeName.prefix;
            }
        public void SetValueText(string pValue)
            {
            // SetPrefix recomputes fullName, so GetPrefix reflects the change.
            GetEditableName().SetPrefix(pValue);
            }

        /// <summary>
        /// Recurses to the root first and then adds "/" plus this node's fullName at each level.
        /// For example, a root named "a" with a child named "b" gives "/a/b" for the child.
        /// </summary>
        public string BuildPath()
            {
            string option = "";
            if (parent != null)
                {
                option = parent.BuildPath();
                }
            return option + "/" + GetPrefix();
            }

        /// <summary>
        /// Returns the child count, the same value as GetChildTotal.
        /// </summary>
        public int GetDotNetLabelText()
            {
            return (int)links.index;
            }
        /// <summary>
        /// Returns the first child, or null when there are no children.
        /// </summary>
        public XmlNode GetOsMajorVersion()
            {
            return (XmlNode)links.secondary;
            }
        /// <summary>
        /// Returns the last child, which is where AppendChild inserts after.
        /// </summary>
        public XmlNode GetFrameworkLabel()
            {
            return (XmlNode)links.tertiary;
            }
        /// <summary>
        /// Returns the next sibling, read from this node's own links rather than its parent's.
        /// </summary>
        public XmlNode GetNextSibling()
            {
            return (XmlNode)links.primary;
            }
        public XmlNode GetPreviousSibling()
            {
            return previousSibling;
            }
        public XmlNode GetParent()
            {
            return (XmlNode)parent;
            }
        
        /// <summary>
        /// Copy-on-write: a name not owned by this node is cloned and marked owned, so edits made
        /// through the result never reach other nodes sharing the original.
        /// </summary>
        internal NodeName GetEditableName()
            {
            if (nodeName == null || !ownsName)
                {
                nodeName = new NodeName( nodeName );
                ownsName = true;
                }
            return (NodeName)nodeName;
            }

        #endregion

        #region methods
        /// <summary>
        /// Replaces the name outright instead of editing it, so a previously shared NodeName stays
        /// untouched.
        /// </summary>
        public void SetName(string pPrefix, string pNamespace, string pName)
            {
            nodeName = new NodeName( pPrefix, pNamespace, pName );
            ownsName = true;
            }

        public int GetChildTotal()
            {
            return (int)links.index;
            }

        /// <summary>
        /// Builds a new list sized by the count and fills it by walking from the first child along
        /// the next-sibling links, so later splices do not change the returned list.
        /// </summary>
        public ElementList GetChildren()
            {
            ElementList list = new ElementList((int)links.index);
            XmlNode enumNext = (XmlNode)links.secondary;
            while (enumNext != null)
                {
                list.Add((XmlNode)enumNext);
                enumNext = (XmlNode)enumNext.links.primary;
                }
            return (ElementList)list;
            }
        
        /// <summary>
        /// Returns the parent's total child count, or zero for a root; pURI is not consulted.
        /// </summary>
        public int CountSiblingsBefore(string pURI)
            {
            int cnt = 0;
            if (parent != null)
                {
                cnt = (int)parent.links.index;
                }
            return (int)cnt;
            }

        /// <summary>
        /// Returns the value of the first attribute whose name or value matches pName, otherwise
        /// asks the parent, and at the root returns an empty string. SelectNodeCore treats that
        /// empty result as an unresolved prefix.
        /// </summary>
        public string FindAttributeValue(string pName)
            {
            for (int i = 0; i < attributes.GetCount(); i++)
                {
                XmlAttribute ns = (XmlAttribute)attributes.GetItem(i);
                if (TextHelper2.Matches<string, string>(ns.GetName(), pName, 399, 440) ||
                    TextHelper2.Matches<string, string>(ns.GetValue(), pName, 102, 81))
                    return (string)ns.GetValue();
                }
            return (string)(parent != null ? parent.FindAttributeValue(pName) : "");
            }
        
        /// <summary>
        /// Each "/"-separated token becomes one level of descent in SelectNodeCore.
        /// </summary>
        public XmlNode SelectNodeByPath(string pXPath)
            {
            return (XmlNode)SelectNode(new StringTokenizer2(pXPath, "/"));
            }

        public XmlNode SelectNode(StringTokenizer2 xxpath)
            {
            return (XmlNode)SelectNodeCore(xxpath, false);
            }

        /// <summary>
        /// Resolves the next token against this node's children, or against this node itself when
        /// pIncludeBranch is true, then recurses with the remaining tokens into the node it found.
        /// It returns null as soon as any level fails.
        /// </summary>
        public XmlNode SelectNodeCore(StringTokenizer2 Command, bool pIncludeBranch)
            {
            XmlNode n = null;

            // Only one token is taken here; the rest stay in the tokenizer for the recursive call.
            string xpath = (string)Command.NextToken();
            if (TextHelper2.Matches<string, string>(xpath, ".", 734, 745))
                {
                n = this;
                }
            else if (TextHelper2.Matches<string, string>(xpath, "..", 46, 25))
                {
                // At the root this is null, which ends the walk with a null result.
                n = parent;
                }
            else
                {
                int brackpos = 0, brackend = 0;
                string predicate = "";
                // The bracketed part is split off into predicate, and xpath keeps only the name in
                // front of it.
                if ((brackpos = xpath.IndexOf("[")) > -1)
                    {
                    brackend = xpath.IndexOf("]", brackpos);
                    predicate = EncodingHelper.Substring(xpath, brackpos + 1, brackend).Trim();
                    xpath = EncodingHelper.Substring(xpath, 0, brackpos).Trim();
                    }

                // examine the xpath to see if there are any instances of nodes with a name: prefix 
                // and try to convert them into namespaces
                if ((brackpos = xpath.IndexOf(":")) != -1)
                    {
                    // The text before ':' is looked up as an attribute value on this node or its
                    // ancestors. For "x:item", where the lookup finds "urn:a", xpath becomes
                    // "urn:a/item", which NodeName.GetPath can match for a node whose localName is
                    // "urn:a" and prefix is "item".
                    string prefix = (string)FindAttributeValue(EncodingHelper.Substring(xpath, 0, brackpos).Trim());
                    if (prefix.Length == 0)
                        {
                        return (XmlNode)null;
                        }
                    else if (!prefix.EndsWith("/"))
                        {
                        prefix = prefix + "/";
                        }
                    xpath = prefix + EncodingHelper.SubstringFrom(xpath, brackpos + 1).Trim();
                    }
                
                // In branch mode this node's own name must match. SelectNode and the recursive
                // call both pass false, so here the children are searched instead.
                if (xpath.Length > 0 && pIncludeBranch && !MatchesName(xpath))
                    {
                    return (XmlNode)null;
                    }                    
                
                else if (predicate.Length > 0 && (links.secondary != null || pIncludeBranch))
                    {
                    if (IsAllDigits(predicate))
                        {
                        // Position is 1-based and counts only children whose name matches. For
                        // "item[2]", the loop skips non-matching children and stops at the second
                        // matching one, or ends at null if there are fewer.
                        int nth = ParseDigits(predicate);
                        // The upper bound is the total child count, not the number of matching
                        // children.
                        if (nth < 1 || nth > links.index && !pIncludeBranch)
                            return (XmlNode)null;

                        if (!pIncludeBranch)
                            {
                            n = (XmlNode)links.secondary;
                            while (n != null)
                                {
                                if (n.MatchesName(xpath))
                                    nth--;
                                if (nth == 0)
                                    break;
                                n = (XmlNode)n.links.primary;
                                }
                            }
                        else if (nth != 1)
                            return (XmlNode)null;
                        }
                    else if (TextHelper2.Matches<string, string>(predicate, "@", 1003, 979))
                        {
                        string Name = "";
                        string Value = "";
                        // A start index of 1 and the "> 1" test require at least one character of
                        // name between '@' and '='.
                        if ((brackpos = predicate.IndexOf("=", 1)) > 1)
                            {
                            Name = EncodingHelper.Substring(predicate, 1, brackpos).Trim();
                            brackpos++;
                            brackend = predicate.Length - 1;
                            // The leading quotes are skipped only when the last character is a
                            // quote, and only runs of that same character are skipped.
                            char marker = predicate[brackend];
                            if (marker == '"' || marker == '\'')
                                {
                                while (predicate[brackpos] == marker)
                                    {
                                    brackpos++;
                                    }
                                }
                            marker = predicate[brackend];
                            if (marker == '"' || marker == '\'')
                                {
                                while (predicate[brackend] == marker)
                                    {
                                    brackend--;
                                    }
                                }
                            Value = EncodingHelper.Substring(predicate, brackpos, brackend + 1).Trim();
                            }
                        else
                            {
                            Name = EncodingHelper.SubstringFrom(predicate, 1).Trim();
                            }
                        if (!pIncludeBranch)
                            {
                            // Picks the first child that matches both the name and the attribute
                            // test.
                            n = (XmlNode)links.secondary;
                            while (n != null)
                                {
                                if (n.MatchesName(xpath) && n.HasAttribute(Name, Value))
                                    {
                                    break;
                                    }
                                n = (XmlNode)n.links.primary;
                                }
                            }
                        else if (HasAttribute(Name, Value) == false)
                            return (XmlNode)null;
                        }
                    else if (TextHelper2.Matches<string, string>(predicate, "last()", 86, 110))
                        {
                        int nth = 0;
                        if ((brackpos = predicate.IndexOf("-")) > -1)
                            {
                            string val = EncodingHelper.SubstringFrom(predicate, brackpos + 1).Trim();

                            // Text after '-' that is not all digits fails the whole lookup. An
                            // empty remainder counts as digits and gives 0.
                            if (IsAllDigits(val))
                                nth = ParseDigits(val);
                            else
                                return (XmlNode)null;
                            }

                        n = (XmlNode)links.tertiary;
                        while (n != null)
                            {
                            if (n.MatchesName(xpath))
                                {
                                if (nth == 0)
                                    break;
                                nth--;
                                }
                            n = n.previousSibling;
                            }
                        }
                    else
                        {
                        // Any other predicate form makes the lookup fail.
                        return (XmlNode)null;
                        }
                    }
                else
                    {
                    // Without a predicate this takes the first child whose name matches. An empty
                    // name or "*" matches the first child of all.
                    if (!pIncludeBranch)
                        {
                        n = (XmlNode)links.secondary;
                        while (n != null)
                            {
                            if (n.MatchesName(xpath))
                                {
                                break;
                                }
                            n = n.links.primary;
                            }
                        }
                    }
                }
            // Once the branch-mode checks have passed, the result is this node itself.
            if (pIncludeBranch)
                n = this;
            // Recursion always uses non-branch mode, so the following tokens are looked up among
            // the children of the node just found.
            if (Command.HasMoreTokens() && n != null)
                return (XmlNode)n.SelectNodeCore(Command, false);
            else
                return (XmlNode)n;
            }

        /// <summary>
        /// An empty name or "*" acts as a wildcard. Any other name is compared against fullName,
        /// prefix and GetPath.
        /// </summary>
        public bool MatchesName(string pName)
            {
            if (pName.Length == 0 || TextHelper2.Matches<string, string>(pName, "*", 376, 335))
                {
                return (bool)true;
                }
            return (bool)nodeName.MatchesAnyName( pName );
            }

        /// <summary>
        /// An empty string returns true.
        /// </summary>
        static bool IsAllDigits(string val)
            {
            for (int i = 0; i < val.Length; i++)
                {
                if (!char.IsDigit(val[i]))
                    {
                    return (bool)false;
                    }
                }
            return (bool)true;
            }

        /// <summary>
        /// Builds the number from left to right. For example, "12" gives 1, then 1*10+2 = 12.
        /// </summary>
        static int ParseDigits(string val)
            {
            int nNew = (int)0;
            for (int i = 0; i < val.Length; i++)
                {
                nNew = (int)(nNew*10 + (val[i] - 48));
                }
            return (int)nNew;
            }

        /// <summary>
        /// A "p:name" argument is split into a prefix and a local part, and the prefix must then
        /// match too. Each entry in the children list is checked for a matching key and content.
        /// </summary>
        public bool HasAttribute(string Name, string Value)
            {
            string qName = "";
            int nPos = (int)Name.IndexOf(":");
            if (nPos >= 0)
                {
                qName = EncodingHelper.Substring(Name, 0, nPos);
                Name = EncodingHelper.SubstringFrom(Name, nPos + 1);
                }

            for (int i = (int)0; i < children.GetCount(); i++)
                {
                PropertyEntry enumAttr = (PropertyEntry)children.GetAt(i);

                if (qName.Length > 0 && !TextHelper2.Matches<string, string>(enumAttr.GetPrefix(), qName, 865, 854))
                    continue;

                if (TextHelper2.Matches<string, string>(enumAttr.GetKey(), Name, 745, 734) &&
                    TextHelper2.Matches<string, string>(enumAttr.GetContent(), Value, 100, 83))
                    {
                    return (bool)true;
                    }
                }

            return (bool)false;
            }

        /// <summary>
        /// Sets the parent first, then splices after the current last child. With no children,
        /// InsertAfter falls through to InsertFirst.
        /// </summary>
        public void AppendChild(XmlNode pInsert)
            {
            pInsert.parent = this;
            InsertAfter((XmlNode)links.tertiary, (XmlNode)pInsert);
            }

        /// <summary>
        /// The count goes up before the splice on every path. A null anchor or an empty chain sends
        /// the node to the front through InsertFirst.
        /// </summary>
        private void InsertAfter(XmlNode after, XmlNode insert)
            {
            links.index++;
            XmlNode tmpSibling;
            if (links.secondary == null || links.tertiary == null || after == null)
                {
                InsertFirst(insert);
                }
            else
                {
                tmpSibling = (XmlNode)after.links.primary;
                after.links.primary = (XmlNode)insert;
                insert.previousSibling = after;
                insert.links.primary = (XmlNode)tmpSibling;
                // Inserting after the last child makes the new node the last child.
                if (tmpSibling == null)
                    links.tertiary = (XmlNode)insert;
                else
                    tmpSibling.previousSibling = insert;
                }
            }

        /// <summary>
        /// In an empty chain the node becomes both first and last child. Otherwise it is linked in
        /// front of the current first child.
        /// </summary>
        private void InsertFirst(XmlNode pInsert)
            {
            if (links.secondary == null)
                {
                links.secondary = pInsert;
                links.tertiary = pInsert;
                pInsert.links.primary = null;
                pInsert.previousSibling = null;
                }
            else
                {
                pInsert.links.primary = (XmlNode)links.secondary;
                links.secondary.previousSibling = pInsert;
                links.secondary = pInsert;
                }
            }

        /// <summary>
        /// The path is resolved from this node, so it can select a deeper descendant. RemoveChild
        /// then leaves it alone because its parent is not this node.
        /// </summary>
        public void RemoveChildByName(string pXPath)
            {
            XmlNode del = (XmlNode)SelectNodeByPath( pXPath );
            if (del != null)
                {
                RemoveChild((XmlNode)del);
                }
            }

        /// <summary>
        /// A node whose parent is some other node is ignored. Otherwise the neighbours are relinked
        /// around it, and the end pointers move when it was first or last; its own parent and
        /// sibling fields are left as they were.
        /// </summary>
        public void RemoveChild(XmlNode delete)
            {
            if (delete.parent != this )
                return;
            links.index--;
            XmlNode prevSibling = delete.previousSibling;
            XmlNode tmpNode = delete.links.primary;
            if (prevSibling == null)
                links.secondary = (XmlNode)tmpNode;
            else
                prevSibling.links.primary = (XmlNode)tmpNode;
            if (tmpNode == null)
                links.tertiary = (XmlNode)prevSibling;
            else
                tmpNode.previousSibling = (XmlNode)prevSibling;
            }

        /// <summary>
        /// Uses the zero-based position from GetChildAt; an index past the end removes nothing.
        /// </summary>
        public void RemoveChildAt(int pIndex)
            {
            XmlNode del = (XmlNode)GetChildAt(pIndex);
            if (del != null)
                {
                RemoveChild((XmlNode)del);
                }
            }

        public XmlNode FindChild(string pURI)
            {
            for (XmlNode node = (XmlNode)links.secondary; node != null; node = (XmlNode)node.links.primary)
                {
                if (node.MatchesName((string)pURI) == true)
                    {
                    return (XmlNode)node;
                    }
                }
            return (XmlNode)null;
            }

        /// <summary>
        /// Steps forward index times. Index 2 returns the third child, an index past the end
        /// returns null, and zero or a negative index returns the first child.
        /// </summary>
        public XmlNode GetChildAt(int index)
            {
            XmlNode n;
            for (n = (XmlNode)links.secondary; index-- > 0 && n != null; n = (XmlNode)n.links.primary);
            return (XmlNode)n;
            }

        /// <summary>
        /// Inserts after the child at index, so index 0 places the node second. An index past the
        /// end makes GetChildAt return null, and the node then goes to the front.
        /// </summary>
        public void InsertChildAt(XmlNode node, int index)
            {
            node.parent = this;
            InsertAfter((XmlNode)GetChildAt(index), node);
            }

        public void InsertChild(XmlNode node, int index)
            {
            InsertChildAt(node, index);
            }

        /// <summary>
        /// Reads the buffer that SetTextContent fills.
        /// </summary>
        public string GetTextContent()
            {
            return (string)text.ToText();
            }

        public void SetTextContent(string pName)
            {
            text.SetCapacity(0);
            text.AppendString(pName);
            }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone is shallow. The clone shares the links object, both lists, the name and
        /// the text buffer with the original, so changes to the child chain made through either one
        /// affect both.
        /// </summary>
        public override object Clone()
            {
            return (object)MemberwiseClone();
            }

        #endregion

        } // end of xml node 

    /// <summary>
    /// Represents the attributes on an XML node
    /// </summary>
    internal sealed class XmlAttribute : EdiNodeBase
        {
        /// <summary>
        /// Chains to the main constructor with an empty value and an empty name.
        /// </summary>
        public XmlAttribute() : this("", "")
            {
            }
        /// <summary>
        /// Holds the attribute's value, which GetValue, SetValue, Equals, ToString and HasValue2
        /// all read or write.
        /// </summary>
        private CDataMySqlProvider.ProviderInfo valueHolder = new CDataMySqlProvider.ProviderInfo();
        private string name;

        /// <summary>
        /// pText becomes the value and pName becomes the name.
        /// </summary>
        public XmlAttribute(string pText, string pName)
            {
            valueHolder.Value = pText;
            name = pName;
            }

        /// <summary>
        /// Changed only through SetDefault and read only through IsDefault.
        /// </summary>
        private bool isDefault;

        public string GetValue()
            {
            return (string)valueHolder.Value;
            }
        public string GetName()
            {
            return (string)name;
            }
        public bool IsDefault()
            {
            return (bool)isDefault;
            }
        public void SetValue(string pPrefix)
            {
            valueHolder.Value = pPrefix;
            }
        public void SetName(string pName)
            {
            name = pName;
            }
        public void SetDefault(bool pValue)
            {
            isDefault = pValue;
            }

        /// <summary>
        /// A string containing ':' after its first character is compared as name + ":" + string
        /// against name + ":" + value. Any other string must equal the value exactly, and
        /// non-strings fall back to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
            {
            if (obj is string)
                {
                String val = (string)obj;
                if (val.IndexOf(":") > 0)
                    return (bool)TextHelper2.Matches<string, string>(name + ":" + val, name + ":" + valueHolder.Value, 642, 693);
                else
                    return (bool)val.Equals(valueHolder.Value);
                }
            return (bool)base.Equals(obj);
            }

        /// <summary>
        /// Defers to the base hash, which matches the base Equals used for non-string arguments.
        /// </summary>
        public override int GetHashCode()
            {
            return (int)base.GetHashCode();
            }

        /// <summary>
        /// Writes a namespace declaration. A name matching "xmlns" gives xmlns="v", and another
        /// name such as p gives xmlns:p="v".
        /// </summary>
        public override string ToString()
            {
            TextBuffer3 str = new TextBuffer3();
            str.AppendString("xmlns");
            if (!TextHelper2.Matches<string, string>(name, "xmlns", 13, 58))
                str.AppendString(":" + name);
            str.AppendString("=\"" + valueHolder.Value + "\"");
            return (string)(object)str.ToText();

            }

        public override object Clone()
            {
            return (object)MemberwiseClone();
            }

        /// <summary>
        /// Compares the stored value with pPrefix through EncodingHelper.EqualsIgnoreCaseText.
        /// </summary>
        public bool HasValue2(string pPrefix)
            {
            return (bool)EncodingHelper.EqualsIgnoreCaseText(valueHolder.Value, pPrefix);
            }
        } // end of attribute

    /// <summary>
    /// Internal class to keep track of a node and whether or not it has been created
    /// </summary>
    internal sealed class NodeName
        {
        #region vars
        /// <summary>
        /// GetPath places this after localName and a slash, and SetNamespaceUri places it after
        /// namespaceUri and ':' to form fullName.
        /// </summary>
        public string prefix;

        public string namespaceUri;

        public string localName;

        /// <summary>
        /// Derived by SetNamespaceUri in the three-argument constructor and in SetPrefix. The
        /// four-argument constructor assigns it directly.
        /// </summary>
        public string fullName;

        private string extra;
        #endregion

        #region constructors
        /// <summary>
        /// Every part is empty, so GetPath and fullName are both empty strings.
        /// </summary>
        public NodeName()
            {
            prefix = "";
            namespaceUri = "";
            localName = "";
            fullName = "";
            }

        /// <summary>
        /// The single name fills both prefix and fullName.
        /// </summary>
        public NodeName(string pName)
            {
            prefix = pName;
            namespaceUri = "";
            localName = "";
            fullName = pName;
            }

        /// <summary>
        /// The arguments are stored crosswise. NodeName("ns","el","x") sets prefix "el", localName
        /// "x" and namespaceUri "ns", and SetNamespaceUri then gives fullName "ns:el".
        /// </summary>
        public NodeName(string pPrefix, string pURI, string pName)
            {
            prefix = pURI;
            localName = pName;
            SetNamespaceUri(pPrefix);
            }

        /// <summary>
        /// All four fields are assigned as given, with no derivation.
        /// </summary>
        public NodeName(string pPrefix, string pURI, string pName, string pPath)
            {
            prefix = pURI;
            namespaceUri = pPrefix;
            localName = pName;
            fullName = pPath;
            }

        /// <summary>
        /// Copies the four name fields; GetEditableName relies on this to detach a shared name.
        /// </summary>
        public NodeName(NodeName qn)
            {
            prefix = qn.prefix;
            namespaceUri = qn.namespaceUri;
            localName = qn.localName;
            fullName = qn.fullName;
            }
        #endregion

        #region methods
        /// <summary>
        /// Joins localName and prefix with a slash unless localName is empty or already ends in
        /// '/'. For example, "urn:a" and "item" give "urn:a/item", and an empty localName gives
        /// just "item".
        /// </summary>
        public string GetPath()
            {
            object prefix = (string)this.prefix;

            if (localName.Length > 0 && !localName.EndsWith("/"))
                {
                prefix = (string)("/" + (string)prefix);
                }
            return (string)(localName + (string)prefix);
            }

        /// <summary>
        /// fullName becomes namespaceUri + ":" + prefix, or just prefix when namespaceUri is empty.
        /// </summary>
        public void SetNamespaceUri(string pPrefix)
            {
            namespaceUri = pPrefix;
            if (namespaceUri.Length > 0)
                {
                fullName = (string)(namespaceUri + ":" + prefix);
                }
            else
                {
                fullName = (string)prefix;
                }
            }

        /// <summary>
        /// Re-runs SetNamespaceUri with the current namespaceUri, so fullName picks up the new
        /// prefix.
        /// </summary>
        public void SetPrefix(string pValue)
            {
            prefix = pValue;
            SetNamespaceUri(namespaceUri);
            }

        /// <summary>
        /// True when the argument equals fullName, prefix or the GetPath result, each compared
        /// through EqualsIgnoreCaseText.
        /// </summary>
        public bool MatchesAnyName(string pLocalPart)
            {
            return (bool)(EncodingHelper.EqualsIgnoreCaseText((string)fullName, pLocalPart) || EncodingHelper.EqualsIgnoreCaseText((string)prefix, pLocalPart) ||
                EncodingHelper.EqualsIgnoreCaseText(pLocalPart, (string)GetPath()));
            }
        #endregion

        } // end of Qualified node
}
