/*
 * Represents one node of a tree whose children form a doubly linked list through firstChild,
 * lastChild, previous and next, with childCount kept beside the links. Each node carries a
 * ResourcePath name, attribute and namespace lists, and a text buffer. SelectNode splits a
 * "/"-separated path into steps and ResolvePath consumes them one at a time, recursing into the
 * matched child for each remaining step. A step can be ".", "..", a prefixed name resolved through
 * LookupNamespace up the ancestor chain, or a name with a bracketed position, @attribute or last()
 * predicate. Name setters pass through EnsureOwnInfo so that a name shared through the internal
 * constructor is replaced before it is written.
 */
using System;
using System.IO;

namespace shared30l {

internal sealed class XPathNode : CertificateBase {

    /// <summary>
    /// Set by the constructors, by AppendChild and InsertAt, and by SetParent; RemoveChild checks
    /// it by reference before unlinking.
    /// </summary>
    private XPathNode parent;
    private XPathNode previous;
    private XPathNode next;
    /// <summary>
    /// firstChild and lastChild are null together for a node with no linked children, and both ends
    /// are updated by InsertAfter, InsertFirst and RemoveChild.
    /// </summary>
    private XPathNode firstChild;
    private XPathNode lastChild;
    internal StringList Namespaces;
    internal StringList Attributes;

    internal int StartOffset;
    internal int EndOffset2;
    internal int EndOffset;
    internal int Flags;
    internal int Depth;
    /// <summary>
    /// Raised by InsertAfter and lowered by RemoveChild only when a node is actually unlinked, so
    /// it matches the length of the sibling chain.
    /// </summary>
    private int childCount;

    /// <summary>
    /// False only after the internal constructor, which stores the caller's qname as is;
    /// EnsureOwnInfo replaces the name before any setter writes to it.
    /// </summary>
    private bool ownsName;
    private ResourcePath nodeName;
    /// <summary>
    /// InsertAfter refuses any node already in this list, and RemoveChild adds to it a node whose
    /// parent is this node but which is not in the sibling chain.
    /// </summary>
    internal StringList ChildNodes = new StringList();
    internal OutputBuffer TextValue = new OutputBuffer(16);
    internal object Tag = null;
    internal Archive Context = null;

    public XPathNode() {
        Namespaces = new StringList();
        Attributes = new StringList();
        nodeName = new ResourcePath();
        ownsName = true;
    }

    public XPathNode(XPathNode parent, string local, string uri, string prefix,
        string content, StringList attrs, StringList nss, int np, int pos,
        Archive writer, int offset) {

        this.parent = parent;
        nodeName = new ResourcePath(prefix, content, local, uri);
        ownsName = true;
        Attributes = attrs;
        Namespaces = nss;
        StartOffset = np;
        EndOffset = pos;
        Context = writer;
        Depth = offset;
    }

    /// <summary>
    /// Unlike the public constructor, takes an existing name object and leaves ownsName false, so
    /// several nodes can hold the same instance until one of them changes its name.
    /// </summary>
    internal XPathNode(XPathNode parent, ResourcePath qname,
        StringList attrs, StringList nss, int np, int pos, Archive writer, int offset) {
        this.parent = parent;
        nodeName = qname;
        ownsName = false;
        Attributes = attrs;
        Namespaces = nss;
        StartOffset = np;
        EndOffset = pos;
        Depth = offset;
        Context = writer;
    }

    /// <summary>
    /// Linear walk of the sibling chain by reference, used by RemoveChild to confirm a node is
    /// linked before it is unlinked.
    /// </summary>
    public bool ContainsChild(XPathNode node) {
        XPathNode mu = firstChild;
        while (mu != null) {
            if (node == mu) {
                return true;
            }
            mu = mu.next;
        }
        return false;
    }

    public string GetLocalName() {
        string n = nodeName.Target;
        return n;
    }

    public string GetNamespaceUri() {
        string M = nodeName.Prefix;
        return M;
    }

    public void SetNamespaceUri(string name) {
        EnsureOwnInfo().Prefix = name;
    }

    public string GetPrefix() {
        string Y = nodeName.Path;
        return Y;
    }

    public void SetValue(string content) {
        EnsureOwnInfo().Resolve(content);
    }

    public string GetValue() {
        string lstr = nodeName.ComposeUrl();
        return lstr;
    }

    public string GetBaseUri() {
        string ostr = nodeName.Host;
        return ostr;
    }

    public void SetLocalName(string prefix) {
        EnsureOwnInfo().SetHost(prefix);
    }

    /// <summary>
    /// Builds the path recursively from the root down, prefixing each local name with "/"; a root
    /// named "a" with a child "b" gives "/a/b" for the child.
    /// </summary>
    public string GetPath() {
        string ratherAbsolutePath = "";
        if (parent != null) {
            ratherAbsolutePath = parent.GetPath();
        }
        string str;
        str = ratherAbsolutePath + "/" + GetLocalName ();
        return str;
    }

    public int GetChildCount() {
        int childrenCount = childCount;
        return childrenCount;
    }

    public XPathNode GetFirstChild() {
        XPathNode first = firstChild;
        return first;
    }

    public XPathNode GetLastChild() {
        XPathNode last = lastChild;
        return last;
    }

    public XPathNode GetNextSibling() {
        XPathNode nextNode = next;
        return nextNode;
    }

    public XPathNode GetPreviousSibling() {
        XPathNode prev = previous;
        return prev;
    }

    public XPathNode GetParent() {
        XPathNode parentNode = parent;
        return parentNode;
    }

    public void SetParent(XPathNode value) {
        parent = value;
    }

    /// <summary>
    /// When the name is null or not owned, builds a new ResourcePath from the current one and marks
    /// it owned, so later setters never write into the instance handed to the internal constructor.
    /// </summary>
    internal ResourcePath EnsureOwnInfo() {
        if (nodeName == null || !ownsName)  {
            nodeName = new ResourcePath(nodeName);
            ownsName = true;
        }

        ResourcePath newQname;
        newQname = nodeName;
        return newQname;
    }

    public void Reset(string prefix, string content, string local) {
        nodeName = new ResourcePath(prefix, content, local);
        ownsName = true;
    }

    public int GetChildNodeCount() {
        return childCount;
    }

    /// <summary>
    /// The list is sized from childCount and filled in sibling order from firstChild.
    /// </summary>
    public StringList ToList() {
        StringList nodes = new StringList(childCount);

        XPathNode node = firstChild;
        while (node != null) {
            nodes.Add(node);
            node = node.next;
        }

        return nodes;
    }

    ///
    /// <summary>Gets the number of children of the parent node</summary>
    /// <param name="prefix">not used</param>
    /// <returns>the parent's child count, or 0 without a parent</returns>
    ///
    public int GetParentChildCount(string prefix)  {
        int value;
        if (parent != null) {
            value = parent.childCount;
        } else {
            value = 0;
        }

        return value;
    }

    ///
    /// <summary>Gets the Namespace value for the given prefix</summary>
    /// <param name="prefix">the prefix of the namespace</param>
    /// <returns>the namespace value, or an empty string</returns>
    ///
    public string LookupNamespace(string prefix) {
        // Checks this node's declarations in order, returning the URI when either the prefix or
        // the URI equals the argument, then defers to the parent; a root with no match returns the
        // empty string.
        int i = 0;
        while (i < Namespaces.nU())
        {
            // Every entry in Namespaces is cast to NamespaceDeclaration2, so the list must hold
            // only that type.
            NamespaceDeclaration2 ns = (NamespaceDeclaration2) Namespaces.N(i);
            if (ns.GetPrefix() == prefix)
            {
                return ns.GetValue();
            }
            else if (ns.GetValue() == prefix)
            {
                return ns.GetValue();
            }
            i++;
        }
        return (parent != null) ? parent.LookupNamespace(prefix) : "";
    }

    ///
    /// <summary>Finds a child of the current node matching the
    /// given XPath expression argument.</summary>
    /// <param name="xpath">the XPath expression argument that represents the node</param>
    /// <returns>the XPath result or null</returns>
    ///
    public XPathNode SelectNode(string xpath)  {
        return SelectNodeFromPath(new StringTokenizer(xpath, "/"));
    }

    ///
    /// <summary>Finds a matching child of the current node based on the
    /// remaining steps of the given XPath expression.</summary>
    /// <param name="xpath">the XPath expression argument that represents the node</param>
    /// <returns>the XPath result or null</returns>
    ///
    public XPathNode SelectNodeFromPath(StringTokenizer xpath) {
        return ResolvePath(xpath, false);
    }

    ///
    /// <summary>Finds the matching child of the current node with given XPath</summary>
    /// <param name="xpath">the XPath expression argument that represents the node</param>
    /// <param name="checkRoot">to match the first step against the current node itself</param>
    /// <returns>the XPath result or null</returns>
    ///
    public XPathNode ResolvePath(StringTokenizer xpath, bool checkRoot) {
        // Consumes one step from the tokenizer per call; with checkRoot true the step is tested
        // against this node itself rather than its children.
        XPathNode node = null;
        string name = xpath.NextToken();

        if (name == ".") {
            node = this;
        } else if (name == "..") {
            node = parent;
        } else {
            int pos = 0, np = 0;
            string attr = "";

            // Splits a bracketed predicate off the step, leaving the element name in name and the
            // bracket content in attr.
            if ((pos = name.IndexOf("[")) > -1) {
                np = name.IndexOf("]", pos);
                attr = AttributeNameMatcher.o(name, pos + 1, np).Trim();
                name = AttributeNameMatcher.o(name, 0, pos).Trim();
            }

            // A prefix is replaced by its namespace URI plus "/", so "p:item" with p bound to
            // "urn:x" becomes "urn:x/item"; an unbound prefix ends the search with null.
            if ((pos = name.IndexOf(":")) != -1) {
                string uri = LookupNamespace(AttributeNameMatcher.o(name, 0, pos).Trim());

                if (uri.Length == 0) {
                    return null;
                }

                if (uri != "/") {
                    uri += "/";
                }

                name = uri + AttributeNameMatcher.rm(name, pos + 1).Trim();
            }

            // An empty name skips this check, because MatchesName treats it as matching anything.
            if (name.Length > 0 && checkRoot && !MatchesName(name)) {
                return null;
            }

            if (attr.Length > 0 && firstChild != null) {
                // IsNumber is true for an empty string and ToNumber then yields 0, which the range
                // check below rejects.
                if (IsNumber(attr)) {
                    int pos2 = ToNumber(attr);
                    // The bound uses the total child count, not the count of children with this
                    // name, so an index can pass here and still find no match.
                    if (pos2 < 1 || pos2 > childCount) {
                        return null;
                    }
                    if (!checkRoot)
                    {
                        // Counts down once for each child with a matching name: for "x[2]" over
                        // children x, y, x the count drops to 1 at the first x and to 0 at the
                        // third child, which is returned.
                        node = firstChild;
                        while (node != null)
                        {
                            if (node.MatchesName(name))
                                pos2--;
                            if (pos2 == 0)
                                break;
                            node = node.next;
                        }
                    }
                    else
                    {
                        // Against the node itself only position 1 can match, since there is just
                        // one candidate.
                        if (pos2 != 1)
                        {
                            return null;
                        }
                    }
                } else if (attr.StartsWith("@")) {
                    string key = "";
                    string val = "";

                    // The '=' must come after the name, since it is searched from index 1 and must
                    // lie beyond it; "@id" alone leaves val empty.
                    if ((pos = attr.IndexOf("=", 1)) > 1) {
                        key = AttributeNameMatcher.o(attr, 1, pos).Trim();
                        pos++;

                        np = attr.Length - 1;
                        char ch = attr[np];
                        // Moves pos forward past a run of the closing quote character and np back
                        // past it at the end; for @id="x" (length 7) pos goes from 4 to 5 and np
                        // from 6 to 5, so only the x lies between them.
                        if (ch == '"' || ch == '\'') {
                            while (attr[pos] == ch) pos++;
                        }
                        ch = attr[np];
                        if (ch == '"' || ch == '\'') {
                            while (attr[np] == ch) np--;
                        }
                        val = AttributeNameMatcher.o(attr, pos, np + 1).Trim();
                    } else {
                        key = AttributeNameMatcher.rm(attr, 1).Trim();
                    }

                    if (checkRoot)
                    {
                        if (!HasAttribute(key, val))
                        {
                            return null;
                        }
                    }
                    else
                    {
                        node = firstChild;
                        while (node != null)
                        {
                            if (node.MatchesName(name) && node.HasAttribute(key, val)) break;
                            node = node.next;
                        }
                    }
                } else if (attr.StartsWith("last()")) {
                    // "last()" alone keeps remove at 0 and picks the last matching child;
                    // "last()-1" skips one matching child walking back from lastChild and stops at
                    // the next; a non-numeric offset yields null.
                    int remove = 0;
                    if ((pos = attr.IndexOf("-")) > -1) {
                        string num = AttributeNameMatcher.rm(attr, pos + 1).Trim();
                        if (IsNumber(num)) {
                            remove = ToNumber(num);
                        } else {
                            return null;
                        }
                    }
                    node = lastChild;
                    while (node != null) {
                        if (node.MatchesName(name)) {
                            if (remove == 0) break;
                            remove--;
                        }
                        node = node.previous;
                    }
                } else {
                    // Any other predicate form makes the whole step fail.
                    return null;
                }
            } else if (!checkRoot) {
                node = firstChild;
                while (node != null)
                {
                    if (node.MatchesName(name))
                    {
                        break;
                    }
                    node = node.next;
                }
            }
        }

        // After a root check succeeds the search resumes from this node, so the next step is
        // matched among its children.
        if (checkRoot) {
            node = this;
        }
        // Recursion stops when tokens run out or a step finds nothing, so a failed step anywhere
        // yields null for the whole path.
        if (xpath.HasMoreTokens() && node != null) {
            node = node.ResolvePath(xpath, false);
        } else {
            return node;
        }

        return node;
    }

    ///
    /// <summary>Checks if the node's fully qualified name is equal to
    /// the given name argument.</summary>
    /// <remarks>
    /// <p class="MsoBodyText">An empty name or an '*' (asterisk) in the name argument will cause this method
    /// to return true, since asterisk means that any node is selected.</p>
    /// </remarks>
    /// <param name="name">a fully qualified name to test</param>
    /// <returns>true if the node has this qualified name, false otherwise</returns>
    ///
    public bool MatchesName(string name) {
        if (name.Length == 0 || name == "*") {
            return true;
        } else {
            return nodeName.Matches(name);
        }
    }

    /// <summary>
    /// Returns true for an empty string because the loop body never runs.
    /// </summary>
    private static bool IsNumber(string num) {
       int i = 0;
       while (i < num.Length) {
           if (char.IsDigit(num[i]) == false)
                return false;
           i++;
       }
       return true;
    }

    /// <summary>
    /// Accumulates decimal digits left to right: "42" gives 0*10+4 = 4, then 4*10+2 = 42; callers
    /// run IsNumber first so only digits reach here.
    /// </summary>
    private static int ToNumber(string num) {
       int ret = 0,i=0;
       while (i < num.Length) {
            ret = (ret * 10) + (num[i] - '0');
           i++;
       }
       return ret;
    }

    ///
    /// <summary>Checks if the node has an attribute with the given name (as key)
    /// and value</summary>
    /// <param name="key">the attribute name</param>
    /// <param name="val">the attribute value</param>
    /// <returns>true if the node has an attribute by that name, false otherwise</returns>
    ///
    public bool HasAttribute(string key, string val) {
        // A "p:name" key limits matches to attributes with prefix p; without a prefix every
        // attribute is considered.
        string ns = "";
        int pos = 0;

        if ((pos = key.IndexOf(":")) >= 0) {
            ns = AttributeNameMatcher.o(key, 0, pos);
            key = AttributeNameMatcher.rm(key, pos + 1);
        }

        for (int i=0; i<Attributes.nU(); i++) {
            PrefixedEntry attr = (PrefixedEntry) Attributes.y(i);

            if (ns.Length > 0 && attr.GetPrefix() != ns)
                continue;
            // Compares with string equality, so a key given without a value matches only an
            // attribute whose value equals the empty string.
            if (attr.GetName() == key &&
                attr.GetValue() == val)
                        return true;
        }
        return false;
    }

    public void AppendChild(XPathNode node) {
        node.parent = this;
        // With no children, lastChild is null and the node goes through InsertFirst as the sole
        // child.
        InsertAfter(lastChild, node);
    }

    private void InsertAfter(XPathNode after, XPathNode node) {
        XPathNode temp;

        if (ChildNodes.IndexOf(node) != -1) {
                return;
        }

        // The count rises before linking, once for every node that passes the ChildNodes check.
        childCount++;

        // Any null end or a null anchor sends the node to the front of the list rather than after
        // a sibling.
        if (firstChild == null  ||  lastChild == null  ||  after == null) {
            InsertFirst(node);
        } else {
            temp = after.next;
            after.next = node;
            node.previous = after;
            node.next = temp;
            // Inserting after the current last child makes the new node the tail.
            if (temp == null) {
                lastChild = node;
            } else {
                temp.previous = node;
            }
        }
    }

    private void InsertFirst(XPathNode node) {
        XPathNode first = firstChild;
        if (first == null) {
            firstChild = lastChild = node;
            node.next = null;
            node.previous = null;
        } else {
            node.next = firstChild;
            firstChild.previous = node;
            firstChild = node;
        }
    }

    public void RemoveByPath(string xpath) {
        XPathNode node = SelectNode(xpath);
        if (node != null) {
            RemoveChild(node);
        }
    }

    public void RemoveChild(XPathNode node) {
        // Compared by reference, so only a child whose parent field points at this very node is
        // removed.
        if ((object) node.parent != (object) this) {
            return;
        }

        if (ContainsChild(node) == false) {
            ChildNodes.Add(node);
            return;
        }

        childCount--;

        XPathNode prev = node.previous;
        XPathNode nextNode = node.next;
        // Unlinking at either end moves firstChild or lastChild to the neighbour; removing the
        // only child leaves both null.
        if (prev == null) {
            firstChild = nextNode;
        } else {
            prev.next = nextNode;
        }
        if (nextNode == null) {
            lastChild = prev;
        } else {
            nextNode.previous = prev;
        }
    }

    public void RemoveAt(int pos) {
        XPathNode node = GetChildAt(pos);

        if (node != null) {
            RemoveChild(node);
        }
    }

    public XPathNode FindChild(string value) {
        XPathNode node = firstChild;

        while(node != null) {

            if (node.MatchesName(value)) {
                return node;
            }

            node = node.next;
        }

        return null;
    }

    /// <summary>
    /// Steps pos times along the chain: 0 gives firstChild, a negative index also gives firstChild,
    /// and an index at or beyond the count gives null.
    /// </summary>
    public XPathNode GetChildAt(int pos) {
        ///
        /// <summary>Gets the child node at the given index</summary>
        /// <param name="pos">the index where the node is</param>
        /// <returns>the node or null</returns>
        ///

        XPathNode node = firstChild;

        while (pos-- > 0 && node != null) {
            node = node.next;
        }

        return node;
    }

    public void InsertAt(XPathNode node, int pos) {
        node.parent = this;
        // The new node goes after the child at pos, so pos 0 places it second; when GetChildAt
        // returns null, InsertAfter puts it first.
        XPathNode prev = GetChildAt(pos);
        InsertAfter(prev, node);
    }

    public void Insert(XPathNode node, int pos) {
        InsertAt(node, pos);
    }

    public string GetText() {
        string contentstr = TextValue.h();
        return contentstr;
    }

    public void SetText(string cstr) {
        TextValue.h(0);
        TextValue.nq(cstr);
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares parent, sibling links, lists, name and text
    /// buffer with the original.
    /// </summary>
    public override object Clone() {
        object obj = MemberwiseClone();
        return obj;
    }

    /// <summary>
    /// Forwards to Stream.Seek and returns the stream's new position.
    /// </summary>
    internal static long SeekStream(Stream stream, long offset, SeekOrigin origin, int reserved1, int reserved2) {
        return stream.Seek(offset, origin);
    }
}
}
