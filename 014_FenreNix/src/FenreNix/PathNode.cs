/*
 * Represents an element in an in-memory tree, keeps its children as a doubly linked list and
 * resolves slash-separated paths against it. Each node reaches its first child, last child and
 * next sibling through the links pair and its previous sibling through a field; InsertAfter raises
 * childCount and RemoveChild lowers it. Resolve handles one path step per call: '.', '..',
 * namespace prefixes and bracket predicates. It then recurses into the chosen node for the
 * remaining steps. The name lives in a QualifiedName, which comes from the caller when isRoot is
 * false and is replaced by GetWritableInfo before any setter changes it.
 */
using System.Collections;

namespace FenreNix
{
    internal sealed class PathNode : NodeBase
    {
        /// <summary>
        /// Back link to the preceding child of the same parent, null for the first child; kept in
        /// step with links.Local by InsertAfter, Prepend and RemoveChild so that last() predicates
        /// can walk backwards.
        /// </summary>
        private PathNode previousSibling;
        /// <summary>
        /// Namespace declarations as XmlAttribute objects, each with a prefix as name and a URI as
        /// value, searched by LookupAttributeValue; StreamLoader passes one list that every node of
        /// a load shares.
        /// </summary>
        internal TrackedArrayList Attributes;
        internal TrackedArrayList Entries;
        /// <summary>
        /// Nodes that InsertAfter refuses to link; RemoveChild adds a node here when its parent is
        /// this node but it is not in the child chain.
        /// </summary>
        internal TrackedArrayList Children = new TrackedArrayList();
        internal int StartOffset;
        internal int ContentOffset;
        internal int EndOffset;
        private int childCount;
        /// <summary>
        /// Remote is the first child, Peer the last child and Local this node's next sibling in its
        /// parent's chain.
        /// </summary>
        private ProfileCodec.EndpointPair links;
        internal int Ordinal;
        internal int Level;
        /// <summary>
        /// Element text; SetTextContent replaces it and StreamLoader appends the text read from the
        /// file.
        /// </summary>
        internal TextBuilder TextBuffer = new TextBuilder(16);
        internal object UserData = null;
        internal ParseContext Context = null;

        public PathNode()
        {
            // Creates a parentless node with its own empty lists and a fresh QualifiedName; isRoot
            // true marks that name as owned, so GetWritableInfo keeps it.
            Attributes = new TrackedArrayList();
            Entries = new TrackedArrayList();
            base.owner = new QualifiedName();
            base.isRoot = true;
        }

        public PathNode(PathNode parent, string localName, string prefix, string namespaceUri, string fullName, TrackedArrayList entries, TrackedArrayList attributes, int startOffset, int endOffset, ParseContext context, int level)
        {
            // The name is built here from the string parts, so it is owned (isRoot true); the two
            // lists are stored as the references passed in.
            base.nodeList = parent;
            base.owner = new QualifiedName(namespaceUri, fullName, localName, prefix);
            base.isRoot = true;
            Entries = entries;
            Attributes = attributes;
            StartOffset = startOffset;
            EndOffset = endOffset;
            Context = context;
            Level = level;
        }

        internal PathNode(PathNode parent, QualifiedName name, TrackedArrayList entries, TrackedArrayList attributes, int startOffset, int endOffset, ParseContext context, int level)
        {
            // Stores the caller's QualifiedName instance and marks it not owned, so the first
            // setter swaps in a new instance through GetWritableInfo instead of changing this one.
            base.nodeList = parent;
            base.owner = name;
            base.isRoot = false;
            Entries = entries;
            Attributes = attributes;
            StartOffset = startOffset;
            EndOffset = endOffset;
            Level = level;
            Context = context;
        }

        /**
          * Check if a node has a particular node as a child.
          * @param node child to search for.
          */
        public bool HasChild(PathNode node)
        {
            // Walks the sibling chain from the first child, so the cost grows with childCount;
            // nodes held only in Children are never found.
            PathNode child = links.Remote;
            while (child != null)
            {
                if (node == child)
                    return true;
                child = child.links.Local;
            }

            return false;
        }

        /**
          * @return the name of this xml element.
          */
        public string GetPrefix()
        {
            // FullName is also the segment GetPath writes for this node.
            return base.owner.FullName;
        }

        public string GetLocalName()
        {
            return base.owner.NamespaceUri;
        }

        public void SetLocalName(string value)
        {
            // Going through GetWritableInfo makes the change land in a QualifiedName owned by this
            // node, not in an instance passed to the constructor.
            GetWritableInfo().NamespaceUri = value;
        }

        public string GetNamespaceUri()
        {
            return base.owner.Prefix;
        }

        public void SetNamespaceUri(string value)
        {
            GetWritableInfo().SetPrefix(value);
        }

        public string GetText()
        {
            return base.owner.BuildPath();
        }

        public string GetRawText()
        {
            return base.owner.LocalName;
        }

        public void SetRawText(string value)
        {
            GetWritableInfo().SetLocalName(value);
        }

        public string GetPath()
        {
            // A node without a parent contributes an empty prefix, so every path starts with a
            // slash, e.g. root a with child b gives /a/b; the recursion makes one call per
            // ancestor.
            string path = "";
            if (base.nodeList != null)
            {
                path = base.nodeList.GetPath();
            }

            return RsaRawKey.ConcatStrings<string, string, string>(
                path,
                "/",
                GetPrefix(),
                'Ȳ', 553);
        }

        /**
         * Number of child nodes this element has.
         */
        public int GetChildCount()
        {
            return childCount;
        }

        /**
         * Gets first child node of this element.
         */
        public PathNode GetFrameworkName()
        {
            return links.Remote;
        }

        /**
         * Gets last child node of this element.
         */
        public PathNode GetClrLabel()
        {
            return links.Peer;
        }

        /**
         * Gets next sibling of this element.
         */
        public PathNode GetNextSibling()
        {
            return links.Local;
        }

        /**
         * Gets previous sibling of this element.
         */
        public PathNode GetPreviousSibling()
        {
            return previousSibling;
        }

        /**
         * Gets the node in which this node lives in. Or <code>null</code> if this is a root node.
         */
        public PathNode GetOwnerNode()
        {
            return base.nodeList;
        }

        /**
          * Sets the parent node of this xml element.
          */
        public void SetOwner(PathNode node)
        {
            base.nodeList = node;
        }

        internal QualifiedName GetWritableInfo()
        {
            // Replaces a missing or not-owned name with a new QualifiedName built from the current
            // one and marks it owned; later calls return that same instance.
            if (base.owner == null || !base.isRoot)
            {
                base.owner = new QualifiedName(base.owner);
                base.isRoot = true;
            }

            return base.owner;
        }

        /**
          * Sets the name of this xml element.
          */
        public void SetInfo(string namespaceUri, string prefix, string localName)
        {
            // Always installs a fresh owned name and leaves any shared instance untouched.
            base.owner = new QualifiedName(namespaceUri, prefix, localName);
            base.isRoot = true;
        }

        public int GetSize()
        {
            return childCount;
        }

        /**
         * Gets full list of child nodes of this element.
         */
        public TrackedArrayList GetChildren()
        {
            // Builds a new list in sibling order, so changing the list does not change the tree;
            // nodes held only in Children are not included.
            TrackedArrayList children = new TrackedArrayList(childCount);
            PathNode child = links.Remote;
            while (child != null)
            {
                CollectionHelper.K<ArrayList, object>(children, child, 674, 721);
                child = child.links.Local;
            }

            return children;
        }

        public int GetSiblingCount(string name)
        {
            // Returns the parent's childCount, which counts this node and every other child
            // whatever its name; a node without a parent gets 0.
            int count = 0;
            if (base.nodeList != null)
            {
                count = base.nodeList.childCount;
            }

            return count;
        }

        public string LookupAttributeValue(string name)
        {
            // Maps a prefix to a namespace URI. An entry matches when its name or its value equals
            // the argument, and its value is returned. Unmatched lookups climb to the parent and
            // end with an empty string at the root; Resolve treats that empty result as an unknown
            // prefix.
            int i = 0;
            while (i < Attributes.CountItems())
            {
                XmlAttribute attribute = (XmlAttribute)Attributes.ValueAt(i);
                if (StringMatcher.StringEquals<string, string>(attribute.GetFrameworkName(), name, 'π', 'ϔ'))
                {
                    return attribute.GetValue();
                }

                if (StringMatcher.StringEquals<string, string>(attribute.GetValue(), name, 'Ɔ', 'ƒ'))
                {
                    return attribute.GetValue();
                }

                i++;
            }

            if (base.nodeList != null)
            {
                return base.nodeList.LookupAttributeValue(name);
            }

            return "";
        }

        internal sealed class ListenerState
        {
            internal System.Net.HttpListener listener;
            internal int Port;

            internal string Host;
            internal string Prefix;
            internal string Path;

            internal bool Secure;
            internal bool Active;
            internal bool Ready;
        }

        internal sealed class NodeBucket
        {
            internal ArrayList Items;
        }

        public PathNode SelectSingle(string path)
        {
            return SelectNode(new CharTableA(path, "/"));
        }

        /**
          * Retrieves a node given the specified path.
          * <br><br>
          * The method returns null if the node cannot be found.
          *
          * @return The node
          *
          */
        public PathNode SelectNode(CharTableA path)
        {
            return Resolve(path, false);
        }

        /**
          * Retrieves a node given the specified path.
          * <br><br>
          * The method returns null if the node cannot be found.
          *
          * @return The node
          *
          */
        public PathNode Resolve(CharTableA path, bool fromRoot)
        {
            PathNode node = null;
            // The current step comes from path.N(); path.P() below decides whether further steps
            // follow.
            string name = path.N();

            if (StringMatcher.StringEquals<string, string>(name, ".", 'ĥ', 'ı'))
            {
                node = this;
            }
            else if (StringMatcher.StringEquals<string, string>(name, "..", '\u0002', '\u0016'))
            {
                // '..' yields the parent, or null at a parentless node, which ends the resolution
                // with null.
                node = base.nodeList;
            }
            else
            {
                int start = 0;
                int end = 0;
                string predicate = "";

                // Splits name[predicate] into the step name and the text between '[' and the next
                // ']', e.g. item[2] gives name item and predicate 2.
                if ((start = CertificateStore4.FindCharIndex<string>(name, '[', 'ˑ', '˙')) > -1)
                {
                    end = BracketFinder.v<string>(name, ']', start, 341, 'Ķ');
                    predicate = SignerInfoHandler.NormalizeText<string>(TextConverter.Substring(name, start + 1, end), 3, 88);
                    name = SignerInfoHandler.NormalizeText<string>(TextConverter.Substring(name, 0, start), 752, 683);
                }

                // A prefix becomes its namespace URI plus a slash, joined to the local part, so
                // with p bound to urn:x the step p:item is matched as urn:x/item; an unbound
                // prefix makes the whole lookup return null.
                if ((start = CertificateStore4.FindCharIndex<string>(name, ':', 'ʝ', 'ʕ')) != -1)
                {
                    string uri = LookupAttributeValue(SignerInfoHandler.NormalizeText<string>(TextConverter.Substring(name, 0, start), 164, 255));
                    if (ConfigurationRecord.GetHeaderIndex<string>(uri, 347, 337) == 0)
                    {
                        return null;
                    }

                    if (!SetOfAttributeValues.ValueEndsWith<string, string>(uri, "/", 675, 'ʚ'))
                    {
                        uri = MessageFormat.x<string, string>(uri, "/", 'ō', 'ř');
                    }

                    name = MessageFormat.x<string, string>(uri,
                        SignerInfoHandler.NormalizeText<string>(TextConverter.TailOf(name, start + 1), 61, 102), '͒', '͆');
                }

                // With fromRoot the step names this node itself, so a non-empty name that does not
                // match fails at once.
                if (ConfigurationRecord.GetHeaderIndex<string>(name, 379, 369) > 0 && fromRoot && !MatchesName(name))
                {
                    return null;
                }

                // When the node has no children the predicate is skipped and control goes to the
                // plain search below.
                if (ConfigurationRecord.GetHeaderIndex<string>(predicate, 532, 542) > 0 && links.Remote != null)
                {
                    if (IsNumeric(predicate))
                    {
                        // Positions are 1-based and are checked against the count of all children;
                        // item[2] counts down on each child named item and stops at the second,
                        // leaving node null when fewer match.
                        start = ParseNumber(predicate);
                        if (start < 1 || start > childCount)
                        {
                            return null;
                        }

                        if (!fromRoot)
                        {
                            for (node = links.Remote; node != null; node = node.links.Local)
                            {
                                if (node.MatchesName(name))
                                {
                                    start--;
                                }

                                if (start == 0)
                                {
                                    break;
                                }
                            }
                        }
                        else if (start != 1)
                        {
                            return null;
                        }
                    }
                    else if (AsyncResultBase.MatchPrefix<string, string>(predicate, "@", '̷', 818))
                    {
                        string attributeName = "";
                        string attributeValue = "";
                        // For @id='7', '=' is at 3, so the name is id; the value runs from after
                        // '=' to the last character. Repeated quotes of the kind found at the last
                        // character are stripped from both ends, giving 7. Without '=' only the
                        // name after @ is taken and the value stays empty.
                        if ((start = BracketFinder.v<string>(predicate, '=', 1, 909, 'Ϯ')) > 1)
                        {
                            attributeName = SignerInfoHandler.NormalizeText<string>(TextConverter.Substring(predicate, 1, start), 541, 582);
                            start++;
                            end = ConfigurationRecord.GetHeaderIndex<string>(predicate, 278, 284) - 1;
                            char quote = ByteSink.D<string>(predicate, end, 695, 'ʼ');
                            if (quote == '\"' || quote == '\'')
                            {
                                while (ByteSink.D<string>(predicate, start, 1021, '϶') == quote)
                                {
                                    start++;
                                }
                            }

                            quote = ByteSink.D<string>(predicate, end, 617, 'ɢ');
                            if (quote == '\"' || quote == '\'')
                            {
                                while (ByteSink.D<string>(predicate, end, 605, 'ɖ') == quote)
                                {
                                    end--;
                                }
                            }

                            attributeValue = SignerInfoHandler.NormalizeText<string>(TextConverter.Substring(predicate, start, end + 1), 579, 536);
                        }
                        else
                        {
                            attributeName = SignerInfoHandler.NormalizeText<string>(TextConverter.TailOf(predicate, 1), 131, 216);
                        }

                        if (!fromRoot)
                        {
                            // Picks the first child with a matching name that HasAttribute
                            // accepts; from the root the test applies to this node instead.
                            for (node = links.Remote; node != null; node = node.links.Local)
                            {
                                if (node.MatchesName(name) && node.HasAttribute(attributeName, attributeValue))
                                {
                                    break;
                                }
                            }
                        }
                        else if (!HasAttribute(attributeName, attributeValue))
                        {
                            return null;
                        }
                    }
                    else if (AsyncResultBase.MatchPrefix<string, string>(predicate, "last()", '\u0086', 131))
                    {
                        // last() picks the last matching child and last()-n the n-th match before
                        // it, walking back through previousSibling, e.g. last()-1 skips one match;
                        // a non-digit offset returns null.
                        end = 0;
                        if ((start = CertificateStore4.FindCharIndex<string>(predicate, '-', '÷', 'ÿ')) > -1)
                        {
                            string offset = SignerInfoHandler.NormalizeText<string>(TextConverter.TailOf(predicate, start + 1), 214, 141);
                            if (!IsNumeric(offset))
                            {
                                return null;
                            }

                            end = ParseNumber(offset);
                        }

                        for (node = links.Peer; node != null; node = node.previousSibling)
                        {
                            if (node.MatchesName(name))
                            {
                                if (end == 0)
                                {
                                    break;
                                }

                                end--;
                            }
                        }
                    }
                    else
                    {
                        // Any other predicate form yields null.
                        return null;
                    }
                }
                else if (!fromRoot)
                {
                    // Without a predicate the first child with a matching name is chosen.
                    for (node = links.Remote; node != null; node = node.links.Local)
                    {
                        if (node.MatchesName(name))
                        {
                            break;
                        }
                    }
                }
            }

            // From the root the result is this node whatever the step selected, once the checks
            // above have passed.
            if (fromRoot)
            {
                node = this;
            }

            // Each remaining step is resolved from the chosen node with fromRoot false, one
            // recursion level per step.
            if (path.P() && node != null)
            {
                return node.Resolve(path, false);
            }

            return node;
        }

        public bool MatchesName(string name)
        {
            // An empty name or * matches any node; other names go to QualifiedName.Matches,
            // already expanded to URI/local form when they come from Resolve.
            if (ConfigurationRecord.GetHeaderIndex<string>(name, 797, 791) == 0 ||
                StringMatcher.StringEquals<string, string>(name, "*", 'è', 'ü'))
            {
                return true;
            }

            return base.owner.Matches(name);
        }

        private static bool IsNumeric(string text)
        {
            // An empty string returns true because the loop never runs.
            int i = 0;
            while (i < ConfigurationRecord.GetHeaderIndex<string>(text, 764, 758))
            {
                if (!PrimitiveElement.IsDigitChar(ByteSink.D<string>(text, i, 114, 'y'), 892, 790))
                {
                    return false;
                }

                i++;
            }

            return true;
        }

        private static int ParseNumber(string text)
        {
            // Adds one decimal digit per character by subtracting the code of '0' (48), e.g. 42
            // gives 4, then 4*10+2 = 42; long inputs overflow int without error under C#'s default
            // unchecked arithmetic.
            int number = 0;
            int i = 0;
            while (i < ConfigurationRecord.GetHeaderIndex<string>(text, 772, 782))
            {
                number = number * 10 + (ByteSink.D<string>(text, i, 452, 'Ǐ') - 48);
                i++;
            }

            return number;
        }

        public bool HasAttribute(string name, string value)
        {
            // A prefix before the first colon must equal the entry's domain and an empty prefix
            // skips that test; the name must equal the entry's name and the value its path.
            string prefix = "";
            int colon = CertificateStore4.FindCharIndex<string>(name, ':', '\u008C', '\u0084');
            if (colon >= 0)
            {
                prefix = TextConverter.Substring(name, 0, colon);
                name = TextConverter.TailOf(name, colon + 1);
            }

            int i = 0;
            while (i < Entries.CountItems())
            {
                Cookie entry = (Cookie)Entries.ItemAt(i);
                if ((ConfigurationRecord.GetHeaderIndex<string>(prefix, 586, 576) <= 0 ||
                     StringMatcher.StringEquals<string, string>(entry.GetDomain(), prefix, 'ǟ', 'ǋ')) &&
                    StringMatcher.StringEquals<string, string>(entry.GetName(), name, 'ˋ', '˟') &&
                    StringMatcher.StringEquals<string, string>(entry.GetPath(), value, 'Β', 'Ά'))
                {
                    return true;
                }

                i++;
            }

            return false;
        }

        public void AppendChild(PathNode node)
        {
            // Sets the parent first, then links the node after the current last child; on an empty
            // chain InsertAfter falls back to Prepend, so the node becomes both first and last.
            node.nodeList = this;
            InsertAfter(links.Peer, node);
        }

        private void InsertAfter(PathNode previous, PathNode node)
        {
            PathNode next;
            // Nodes recorded in Children are skipped entirely, and childCount stays unchanged.
            if (PacketBuffer.IndexOfItem<ArrayList, object>(Children, node, 214, 249) != -1)
            {
                return;
            }

            childCount++;
            // A null previous, or an empty chain, puts the node at the front.
            if (links.Remote == null || links.Peer == null || previous == null)
            {
                Prepend(node);
                return;
            }

            next = previous.links.Local;
            previous.links.Local = node;
            node.previousSibling = previous;
            node.links.Local = next;
            // When previous was the last child, the new node becomes the last.
            if (next == null)
            {
                links.Peer = node;
                return;
            }

            next.previousSibling = node;
        }

        private void Prepend(PathNode node)
        {
            PathNode first = links.Remote;

            // In an empty chain the node becomes both first and last, with its own sibling links
            // cleared.
            if (first == null)
            {
                links.Peer = node;
                links.Remote = node;

                node.links.Local = null;
                node.previousSibling = null;
            }
            else
            {
                node.links.Local = first;
                links.Remote.previousSibling = node;

                links.Remote = node;
            }
        }

        public void RemoveByPath(string path)
        {
            // The path is resolved from this node and can name a grandchild, but RemoveChild then
            // does nothing unless the found node's parent is this node.
            PathNode node = SelectSingle(path);
            if (node == null)
            {
                return;
            }

            RemoveChild(node);
        }

        public void RemoveChild(PathNode node)
        {
            PathNode previous;

            // A node whose parent field is not this node is ignored.
            if ((object)node.nodeList != (object)this)
            {
                return;
            }

            // A node with this parent that is missing from the chain is recorded in Children, and
            // later InsertAfter calls then skip it.
            if (!HasChild(node))
            {
                CollectionHelper.K<ArrayList, object>(Children, node, 654, 765);
                return;
            }

            // Unlinks the node by joining its neighbours and updating first or last; the removed
            // node keeps its parent and sibling fields.
            childCount--;
            previous = node.previousSibling;
            PathNode next = node.links.Local;
            if (previous == null)
            {
                links.Remote = next;
            }
            else
            {
                previous.links.Local = next;
            }

            if (next == null)
            {
                links.Peer = previous;
            }
            else
            {
                next.previousSibling = previous;
            }
        }

        public void RemoveAt(int index)
        {
            // Uses the same 0-based position as GetChildAt.
            PathNode node = GetChildAt(index);
            if (node == null)
            {
                return;
            }

            RemoveChild(node);
        }

        public PathNode FindChild(string name)
        {
            // Returns the first matching child; the name is not prefix-expanded as it is in
            // Resolve.
            PathNode child = links.Remote;
            while (child != null)
            {
                if (child.MatchesName(name))
                {
                    return child;
                }

                child = child.links.Local;
            }

            return null;
        }

        public PathNode GetChildAt(int index)
        {
            // Walks 0-based; a negative index returns the first child and an index at or past
            // childCount returns null.
            PathNode child = links.Remote;
            while (index-- > 0 && child != null)
            {
                child = child.links.Local;
            }

            return child;
        }

        public void InsertAt(PathNode node, int index)
        {
            // The node is linked after the child at index, so with children A, B, C, InsertAt(X,
            // 0) gives A, X, B, C; an index past the end gives null and puts X at the front.
            node.nodeList = this;
            PathNode previous = GetChildAt(index);
            InsertAfter(previous, node);
        }

        public void InsertChildAt(PathNode node, int index)
        {
            InsertAt(node, index);
        }

        public string GetTextContent()
        {
            return DeflaterEngine.E<object>(TextBuffer, 'κ', 986) as string;
        }

        public void SetTextContent(string value)
        {
            // Clearing first makes the new text replace the old content instead of extending it.
            TextBuffer.SetLength(0);
            TextBuffer.Append(value);
        }

        public override object Clone()
        {
            // MemberwiseClone is shallow: the copy shares the lists, the name, the text buffer and
            // the child and sibling links with the original.
            return MemberwiseClone();
        }

        internal static Microsoft.Win32.RegistryKey w<T0, T1>(T1 key, T0 name, int key1, int key2) where T0 : class where T1 : class {
        	// Casts key to RegistryKey and name to string, so other argument types throw
        	// InvalidCastException; OpenSubKey returns null when the subkey does not exist.
        	return ((Microsoft.Win32.RegistryKey) (object) key).OpenSubKey((string) (object) name);
        }
    }
}
