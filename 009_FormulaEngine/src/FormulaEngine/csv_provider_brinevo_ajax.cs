/*
 * Holds a growable byte buffer and the pieces of an in-memory XML tree: attributes, element nodes
 * and namespace declarations. Each XmlNode keeps its children as a doubly linked sibling chain
 * with a running count, and stores its attributes (XmlAttribute2) and namespace declarations
 * (NamespaceDeclaration3) in ObjectList3 lists. SelectNode takes a tokenized path one step per
 * call and hands the remaining tokens to the node it picked. Along the way it resolves prefixes up
 * the parent chain with ResolveNamespace and filters by attribute with HasAttribute. ByteBuffer
 * stands apart and collects bytes for a single ToArray copy at the end.
 */
namespace FormulaEngine {
    internal sealed class ByteBuffer
    {
        /// <summary>
        /// Backing storage; only the first length bytes hold data and the rest is spare capacity.
        /// </summary>
        private byte[] buffer;
        private int length;
        private int position;
        private string charset = TextConverter.GetEnvironmentNewLine().WebName;
        private bool collectOnGrow = false;
        internal ByteBuffer()
        {
            // Starts with 256 bytes of capacity; EnsureCapacity enlarges it on demand.
            this.buffer = new byte[0x100];
            this.position = -1;
        }

        /// <summary>
        /// Appends the whole array and returns this buffer so calls can be chained.
        /// </summary>
        internal ByteBuffer Append(byte[] data)
        {
            ByteBuffer result = this.Write(data, 0, data.Length);
            return result;
        }

        /// <summary>
        /// The end index is exclusive, so end - start bytes are copied; a null array adds nothing
        /// but still returns this buffer.
        /// </summary>
        internal ByteBuffer Write(byte[] data, int start, int end)
        {
            if (data != null)
            {
                int count = end - start;
                // Grows the storage before copying so the copy at offset length always fits.
                this.EnsureCapacity(count);
                TimeUtility.CopyArray(data, start, this.buffer, this.length, count);
                this.length += count;
            }
            return this;
        }

        internal ByteBuffer WriteValue(int value)
        {
            // Appends whatever bytes TextConverter.IntToMinimalBytes produces for the value.
            ByteBuffer result = this.Append(TextConverter.IntToMinimalBytes(value));
            return result;
        }

        /// <summary>
        /// Grows to the required size plus a quarter, e.g. length 250 and extra 10 give required
        /// 260 and a new array of 325 bytes; the existing bytes are copied over.
        /// </summary>
        private void EnsureCapacity(int extra)
        {
            int required = this.length + extra;
            if (this.buffer.Length < required)
            {
                byte[] grown = new byte[required + (required / 4)];
                TimeUtility.CopyArray(this.buffer, 0, grown, 0, this.length);
                this.buffer = grown;
                if (this.collectOnGrow)
                {
                    System.GC.Collect();
                }
            }
        }

        /// <summary>
        /// Returns a new array of exactly length bytes, so the spare capacity is left out.
        /// </summary>
        internal byte[] ToArray()
        {
            byte[] result = new byte[this.length];
            TimeUtility.CopyArray(this.buffer, 0, result, 0, this.length);
            return result;
        }
    }

    internal sealed class XmlAttribute2 : CloneableBase
    {
        internal string localName;
        internal string namespaceUri;
        internal string prefix;
        internal string value;
        public XmlAttribute2(string localName, string namespaceUri, string prefix, string value)
        {
            this.localName = localName;
            this.namespaceUri = namespaceUri;
            this.prefix = prefix;
            this.value = value;
        }

        public XmlAttribute2()
        {
            this.localName = "";
            this.namespaceUri = "";
            this.prefix = "";
            this.value = "";
        }

        public string GetLocalName()
        {
            string result = this.localName;
            return result;
        }

        public string GetPrefix()
        {
            string result = this.prefix;
            return result;
        }

        public string GetValue()
        {
            string result = this.value;
            return result;
        }

        /// <summary>
        /// With a colon past the first character the name is compared with prefix:localName, e.g.
        /// "x:id" matches prefix "x" and local name "id"; otherwise only the local name counts, so
        /// "id" matches whatever the prefix is.
        /// </summary>
        public bool MatchesQualifiedName(string name)
        {
            bool result;
            if (name.IndexOf(":") > 0)
            {
                result = name.Equals(this.prefix + ":" + this.localName);
            }
            else
            {
                result = name.Equals(this.localName);
            }
            return result;
        }

        /// <summary>
        /// A string is matched by qualified name; another attribute is equal when namespace URI and
        /// local name agree, with prefix and value ignored; anything else falls back to the base
        /// comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            XmlAttribute2 other;
            bool result;
            if (obj is string)
            {
                result = this.MatchesQualifiedName((string)obj);
            }
            else if (obj is XmlAttribute2)
            {
                other = (XmlAttribute2)obj;
                result = this.namespaceUri.Equals(other.namespaceUri) && this.localName.Equals(other.localName);
            }else
            {
                result = base.Equals(obj);
            }
            return result;
        }

        public override int GetHashCode()
        {
            int result = base.GetHashCode();
            return result;
        }

        /// <summary>
        /// Writes the attribute as optional prefix:, then name=value in quotes; single quotes are
        /// chosen when the value holds a double quote, so value a"b yields name='a"b'.
        /// </summary>
        public override string ToString()
        {
            TextBuilder builder = new TextBuilder();
            char quote;
            string result;
            if (this.prefix.Length > 0)
            {
                builder.Append(this.prefix + ":");
            }
            quote = (this.value.IndexOf("\"") >= 0) ? '\'' : '"';
            builder.Append(this.localName + "=" + quote + this.value + quote);
            result = builder.Text();
            return result;
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy; the four string fields are shared with the
        /// original.
        /// </summary>
        public override object Clone()
        {
            object result = this.MemberwiseClone();
            return result;
        }

    }

    /// <summary>
    /// Element node in a tree whose children form a doubly linked chain from firstChild to
    /// lastChild through the sibling fields.
    /// </summary>
    internal sealed class XmlNode : CloneableBase
    {
        private XmlNode parent;
        private XmlNode previousSibling;
        private XmlNode nextSibling;
        private XmlNode firstChild;
        private XmlNode lastChild;
        internal ObjectList3 namespaces;
        internal ObjectList3 attributes;
        /// <summary>
        /// Children that RemoveChild was asked to drop while they were not yet linked in;
        /// InsertAfter refuses to link any node listed here.
        /// </summary>
        internal ObjectList3 pendingRemovals = new ObjectList3();
        internal TextBuilder textBuffer = new TextBuilder(0x10);
        internal int lineNumber;
        internal int reservedA;
        internal int columnNumber;
        internal int reservedB;
        internal int ordinal;
        internal object userData = null;
        internal MarkupParser document = null;
        /// <summary>
        /// Number of linked children, kept in step by InsertAfter and RemoveChild and used by
        /// SelectNode's numeric bounds check.
        /// </summary>
        private int childCount;
        /// <summary>
        /// True when the name object was created by this node's constructor, false when a caller
        /// supplied it.
        /// </summary>
        private bool ownsName;
        private UrlPattern name;
        public XmlNode()
        {
            namespaces = new ObjectList3();
            attributes = new ObjectList3();
            name = new UrlPattern();
            ownsName = true;
        }

        /// <summary>
        /// Sets the parent reference but does not link this node into the parent's child chain;
        /// AppendChild does that.
        /// </summary>
        public XmlNode(XmlNode parent, string uri, string prefix, string localName, string qualifiedName, ObjectList3 attributes, ObjectList3 namespaces, int lineNumber, int columnNumber, MarkupParser document, int ordinal)
        {
            this.parent = parent;
            this.name = new UrlPattern(localName, qualifiedName, uri, prefix);
            this.ownsName = true;
            this.attributes = attributes;
            this.namespaces = namespaces;
            this.lineNumber = lineNumber;
            this.columnNumber = columnNumber;
            this.document = document;
            this.ordinal = ordinal;
        }

        internal XmlNode(XmlNode parent, UrlPattern name, ObjectList3 attributes, ObjectList3 namespaces, int lineNumber, int columnNumber, MarkupParser document, int ordinal)
        {
            this.parent = parent;
            this.name = name;
            this.ownsName = false;
            this.attributes = attributes;
            this.namespaces = namespaces;
            this.lineNumber = lineNumber;
            this.columnNumber = columnNumber;
            this.ordinal = ordinal;
            this.document = document;
        }

        /// <summary>
        /// Linear walk over the direct children only, comparing by reference.
        /// </summary>
        public bool ContainsChild(XmlNode child)
        {
            XmlNode current;
            for (current = this.firstChild; current != null; current = current.nextSibling)
            {
                if (child == current)
                {
                    return true;
                }
            }
            return false;
        }

        public string GetName()
        {
            string result = this.name.Origin;
            return result;
        }

        public string GetNamespacePrefix()
        {
            string result = this.name.BaseUrl;
            return result;
        }

        public string GetNamespaceUri()
        {
            string result = this.name.Path;
            return result;
        }

        /// <summary>
        /// Recurses up to the root, so a root named a with a child b gives "/a/b" for the child.
        /// </summary>
        public string GetPath()
        {
            string parentPath = "";
            string result;
            if (this.parent != null)
            {
                parentPath = this.parent.GetPath();
            }
            result = parentPath + "/" + this.GetName();
            return result;
        }

        public XmlNode GetParent()
        {
            XmlNode result = this.parent;
            return result;
        }

        public void SetParent(XmlNode parent)
        {
            this.parent = parent;
        }

        public int GetChildCount()
        {
            int result = this.childCount;
            return result;
        }

        /// <summary>
        /// Builds a new list of the direct children in sibling order, sized to childCount.
        /// </summary>
        public ObjectList3 GetChildren()
        {
            ObjectList3 children = new ObjectList3(this.childCount);
            for (XmlNode current = this.firstChild; current != null; current = current.nextSibling)
            {
                children.Add(current);
            }
            return children;
        }

        /// <summary>
        /// Checks this node's declarations for a matching prefix or URI and returns the first
        /// match's URI. If none matches, it asks the parent, so a prefix declared on a grandparent
        /// is found after two steps up. The result is "" when no ancestor declares it.
        /// </summary>
        public string ResolveNamespace(string prefix)
        {
            int i;
            NamespaceDeclaration3 declaration;
            string result;

            for (i=0; i< this.namespaces.CountItems(); i++)
            {
                declaration = (NamespaceDeclaration3)this.namespaces.GetItem(i);
                if (declaration.GetPrefix().Equals(prefix) || declaration.GetUri().Equals(prefix))
                {
                    result= declaration.GetUri();
                    return result;
                }
            }

            result = this.parent != null ? this.parent.ResolveNamespace(prefix) : "";
            return result;
        }

        /* Path evaluation and restrictions */

        /* param: forAppend -> 
         *  true, for append some node to this node
         *  false, for getch some node from actual node
         */ 
        public XmlNode SelectNode(StringTokenizer tokens, bool forAppend)
        {
            // Each call consumes one token: "." keeps this node, ".." moves to the parent, and any
            // other token is a name with an optional bracketed restriction.
            XmlNode node = null;

	        string path = tokens.NextToken();
	        if (path.Equals("."))
            {
                 node = this;		
	        } else if (path.Equals("..")) {
                 node = this.parent;		
	        } else {
		        int pos = 0;
                int pos2 = 0;
                string index = "";

                //has restriction ?
		        if ((pos = path.IndexOf("[")) > -1) {
			        pos2 = path.IndexOf("]", pos);
			        index = TextHelper.Slice(path,pos+1,pos2).Trim();
			        path = TextHelper.Slice(path,0,pos).Trim();
		        }

		        //Has namespace ref ?
		        if ((pos =path.IndexOf(":")) > -1) {
			        string nsuri = this.ResolveNamespace(TextHelper.Slice(path,0,pos).Trim());
			        if (nsuri.Length ==0) {
				        return null; //Error - namespace descriptor not found
			        }
			        if (!nsuri.EndsWith("/")) {
				        nsuri += "/";
			        }
			        path = nsuri + TextHelper.Tail(path,pos+1).Trim();
		        }

		        // In append mode the token is checked against this node itself, not its children.
		        if (path.Length >0 && forAppend && !this.IsMatch(path)) {
			        return null; //Error - node name does not match
		        }

		        //Has additional node restrictions ?
		        if (index.Length > 0 && this.firstChild != null) {
			        // Numeric index, 1-based and limited to 1..childCount. For item[2] over
			        // children a, item, item, the count drops to 1 at the second child and to 0 at
			        // the third, which is returned. If too few children match, the walk runs off
			        // the end and node is null. In append mode only index 1 is accepted.
			        if (XmlNode.IsNumber(index)) { //Node index ?
				        pos = XmlNode.ParseNumber(index); //Node Index
				        if ((pos <1) || (pos > this.childCount)) {
					        return null;
				        }
				        if (!forAppend) {
					        node = this.firstChild;
                            do
                            {
                                if (node.IsMatch(path))
                                {
                                    pos--;
                                }
                                if (pos == 0)
                                {
                                    break;
                                }

                                node = node.nextSibling;
                            } while (node != null);
				        } else if (pos!=1) {
					        return null;
				        }
			        } else if (index.StartsWith("@")) { //Attribute ?
				        string atTag = "";
				        string atVal ="";
				
				        if ((pos=index.IndexOf("=", 1)) > 1) {
					        atTag = TextHelper.Slice(index,1,pos).Trim();
					        pos ++;
					        pos2 = index.Length -1;
					        char xc = index[pos2];
					        if ((xc == '"') || (xc == '\'')) {
						        for ( ; index[pos] == xc; pos++);
					        }
					        xc = index[pos2];
					        if ((xc == '"') || (xc == '\'')) {
						        for ( ; index[pos2] == xc; pos2--);
					        }
					        atVal = TextHelper.Slice(index, pos, pos2+1).Trim();					
				        } else {				
					        atTag = TextHelper.Tail(index,1).Trim();					
				        }
				
				        // Fetch mode returns the first child that matches both the name and the
				        // attribute, or null; append mode requires this node itself to carry the
				        // attribute.
				        if (!forAppend) {
					        node = this.firstChild;
					        do {
						        if (node.IsMatch(path) && node.HasAttribute(atTag,atVal)) {
							        break;
						        }

						        node = node.nextSibling;
					        } while (node != null);
				        } else {
					        if (!this.HasAttribute(atTag, atVal)) {
						        return null;
					        }
				        }
			        } else if (index.StartsWith("last()")) {
				        pos2 = 0;
				        string xc;
				        if ((pos = index.IndexOf("-")) > -1) {
					        xc = (TextHelper.Tail(index,pos+1)).Trim();
					        if (XmlNode.IsNumber(xc)) {
						        pos2 = XmlNode.ParseNumber(xc);
					        } else {
						        return null;
					        }
				        }
				        node = this.lastChild;
				        while (node!=null) {
					        if (node.IsMatch(path)) {
						        if (pos2 == 0)
						        {
						            break;
						        }
						        pos2--;
					        }

					        node = node.previousSibling;
				        }
			        } else {
				        return null;
			        }
		        }
		        else
		        {
		            // No usable restriction: fetch mode takes the first child whose name matches.
		            if (!forAppend)
		            {
		                node = this.firstChild;
		                while (node != null)
		                {
		                    if (node.IsMatch(path))
		                    {
		                        break;
		                    }

		                    node = node.nextSibling;
		                }
		            }
		        }
	        }

	        // In append mode the result at this level is always this node, and every remaining
	        // token is resolved in fetch mode.
	        if (forAppend) { 
		        node = this;			
	        }
	        // Remaining tokens continue from the selected node; a null result stops the descent
	        // and is returned.
	        if (tokens.HasMoreTokens() && node != null) {
		        node = node.SelectNode(tokens,false);
	        }

	        return node;
        }
        /// <summary>
        /// An empty path or "*" matches any node; anything else is decided by the name object.
        /// </summary>
        public bool IsMatch(string path)
        {
            if (path.Length == 0 || path.Equals("*"))
            {
                return true;
            }
            return this.name.Matches(path);
        }

        /// <summary>
        /// True when every character is a digit; SelectNode only calls it on non-empty text.
        /// </summary>
        private static bool IsNumber(string text)
        {
            int i;
            for (i = 0; i < text.Length; i++)
            {
                if (!char.IsDigit(text[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accumulates decimal digits from left to right, e.g. "12" gives 1 and then 12.
        /// </summary>
        private static int ParseNumber(string text)
        {
            int result = 0;
            int i;
            for (i = 0; i < text.Length; i++)
            {
                result = (result * 10) + (text[i] - 48);
            }
            return result;
        }

        /// <summary>
        /// A name of the form p:name limits the match to attributes with prefix p; without a prefix
        /// any prefix is accepted. Both local name and value must be exactly equal.
        /// </summary>
        public bool HasAttribute(string name, string value)
        {
            string prefix = "";
            int pos = name.IndexOf(":");
            int i;
            XmlAttribute2 attribute;

            if (pos >= 0)
            {
                prefix = TextHelper.Slice(name, 0, pos);
                name = TextHelper.Tail(name, pos + 1);
            }
            for (i = 0; i < attributes.CountItems(); i++)
            {
                attribute = (XmlAttribute2)attributes.GetObject(i);
                if ((prefix.Length > 0) && (!attribute.GetPrefix().Equals(prefix)))
                {
                    continue;
                }
                if (attribute.GetLocalName().Equals(name) && attribute.GetValue().Equals(value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the parent before linking, so the parent reference is set even when InsertAfter
        /// skips a node listed in pendingRemovals.
        /// </summary>
        public void AppendChild(XmlNode child)
        {
            child.parent = this;
            this.InsertAfter(this.lastChild, child);
        }

        /// <summary>
        /// When the chain is non-empty and after is given, node is spliced in behind after and
        /// becomes lastChild if after was last. Otherwise it goes to the front through InsertFirst.
        /// The count rises only when the node is actually linked.
        /// </summary>
        private void InsertAfter(XmlNode after, XmlNode node)
        {
            if (this.pendingRemovals.IndexOf(node) != -1)
            {
            }else {
                this.childCount++;
                if (this.firstChild != null && this.lastChild != null && after != null)
                {
                    XmlNode next = after.nextSibling;
                    after.nextSibling = node;
                    node.previousSibling = after;
                    node.nextSibling = next;
                    if (next == null)
                    {
                        this.lastChild = node;
                    }
                }else
                {
                this.InsertFirst(node);
                }
            }
        }

        /// <summary>
        /// An empty chain makes node both first and last with cleared sibling links; otherwise node
        /// is put in front of the current first child.
        /// </summary>
        private void InsertFirst(XmlNode node)
        {
            XmlNode first = this.firstChild;
            if (first == null)
            {
            this.firstChild = this.lastChild = node;
            node.nextSibling = null;
            node.previousSibling = null;
            }else
            {
            node.nextSibling = this.firstChild;
            this.firstChild.previousSibling = node;
            this.firstChild = node;
            }
        }

        /// <summary>
        /// Nothing happens when this node is not the child's parent. A child that names this node
        /// as parent but is not in the chain is recorded in pendingRemovals, which blocks a later
        /// insert. Otherwise the child is unlinked, firstChild and lastChild are moved as needed,
        /// and the count drops. The removed child keeps its own parent and sibling references.
        /// </summary>
        public void RemoveChild(XmlNode child)
        {
            if (child.parent != this)
            {
            }else if (!this.ContainsChild(child))
            {
            this.pendingRemovals.Add(child);
            }else {
             this.childCount--;
            XmlNode previous = child.previousSibling;
            XmlNode next = child.nextSibling;
            if (previous == null)
            {
            this.firstChild = next;
            }else
            {
            previous.nextSibling = next;
            }

            if (next == null)
            {
            this.lastChild = previous;
            }else
            {
            next.previousSibling = previous;
            }
            }
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy that shares the parent, sibling and child links and
        /// the list objects with the original.
        /// </summary>
        public override object Clone()
        {
            object result = this.MemberwiseClone();
            return result;
        }

    }

    /// <summary>
    /// A namespace URI paired with the prefix bound to it; ResolveNamespace matches against either
    /// one.
    /// </summary>
    internal sealed class NamespaceDeclaration3 : CloneableBase
    {
        private string uri;
        private string prefix;

        public NamespaceDeclaration3() : this("", "")
        {

        }

        public NamespaceDeclaration3(string uri, string prefix)
        {
            this.uri = uri;
            this.prefix = prefix;
        }

        public string GetUri()
        {
            string result = this.uri;
            return result;
        }

        public string GetPrefix()
        {
            string result = this.prefix;
            return result;
        }



        /// <summary>
        /// For a string, both branches end up comparing the text with the URI, since adding the
        /// same prefix to both sides changes nothing; other objects use the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            string text;
            bool result;
            if (obj is string)
            {
                text = (string)obj;
                if (text.IndexOf(":") > 0)
                {
                    result = (this.prefix + ":" + text).Equals(this.prefix + ":" + this.uri);
                }
                else
                {
                    result = text.Equals(this.uri);
                }
            }
            else
            {
                result = base.Equals(obj);
            }
            return result;
        }

        public override int GetHashCode()
        {
            int result = base.GetHashCode();
            return result;
        }

        /// <summary>
        /// A prefix of "xmlns" gives the default form xmlns="uri"; any other prefix gives
        /// xmlns:prefix="uri", e.g. xmlns:x="urn:a".
        /// </summary>
        public override string ToString()
        {
            TextBuilder builder = new TextBuilder();
            builder.Append("xmlns");
            if (!this.prefix.Equals("xmlns"))
            {
                builder.Append(":" + this.prefix);
            }
            builder.Append("=\"" + this.uri + "\"");
            string result = builder.Text();
            return result;
        }

        public override object Clone()
        {
            object result = this.MemberwiseClone();
            return result;
        }
    }
}
