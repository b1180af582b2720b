/*
 * Builds a tree of XML elements linked through parent, sibling and first/last child references,
 * each element carrying attribute and namespace lists. Select resolves a path one step at a time
 * and calls itself on the found node, passing matchSelf false, so each later step searches that
 * node's children. A step can be ".", "..", a name with a namespace prefix resolved up the parent
 * chain by LookupNamespace, or a name followed by a bracket filter: a one-based position, an
 * @attribute test with an optional value, or last() with an optional minus offset. AppendChild
 * keeps childCount and the sibling links in step.
 */
using System;

namespace App.Metadata
{
    internal sealed class
    XmlElement : XmlNodeBase
    {
        /// <summary>
        /// The children form a doubly linked list: Select walks it forward from firstChild, and
        /// backward from lastChild for last() filters.
        /// </summary>
        private XmlElement      parent;

        private XmlElement      previousSibling;

        private XmlElement      nextSibling;

        private XmlElement      firstChild;

        private XmlElement      lastChild;

        internal EntryList      namespaces;

        internal EntryList      Attributes;

        internal int            StartPosition;

        internal int            Depth;

        internal int            EndPosition;

        internal int            Index;

        internal CharBuffer     TextBuffer = new CharBuffer(16);

        /// <summary>
        /// Counts every appended child, whatever its name; a numeric filter is checked against this
        /// total, not against the number of same-named children.
        /// </summary>
        private int             childCount;

        private bool            isStandalone;

        /// <summary>
        /// GetKey and MatchesName both rely on this object.
        /// </summary>
        private ElementInfo     info;

        public
        XmlElement()
        {
            this.namespaces = new EntryList();
            this.Attributes = new EntryList();
            this.info = new ElementInfo();
            this.isStandalone = true;
        }

        internal
        XmlElement(XmlElement parent, ElementInfo info, EntryList attributes, EntryList namespaces, int start, int end)
        {
            this.parent = parent;
            this.info = info;
            this.isStandalone = false;
            this.Attributes = attributes;
            this.namespaces = namespaces;
            this.StartPosition = start;
            this.EndPosition = end;
        }

        public string
        GetKey()
        {
            return info.c;
        }

        /// <summary>
        /// Built recursively from the root down: a root keyed "a" with a child keyed "b" gives
        /// "/a/b".
        /// </summary>
        public string
        GetPath()
        {
            string path = "";
            if (this.parent != null)
            {
                path = this.parent.GetPath();
            }

            return path + '/' + GetKey();
        }

        public XmlElement
        GetParent()
        {
            return parent;
        }

        public string
        LookupNamespace(string prefix)
        {
            // An entry matches if either its prefix or its URI equals the argument; this element's
            // own list is searched first, then each ancestor's, and "" comes back if nothing
            // matches at the root.
            for (int i = 0; i < namespaces.cc(); i++)
            {
                XmlNamespace ns = (XmlNamespace)(namespaces.cq(i));
                if (ns.GetPrefix().Equals(prefix) || ns.GetKey().Equals(prefix))
                {
                    return ns.GetKey();
                }
            }

            return ((this.parent != null) ? this.parent.LookupNamespace(prefix) : "");
        }

        private static bool
        IsNumeric(string text)
        {
            // An empty string passes this test; ParseNumber then yields 0 for it.
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsDigit(text[i]))
                    return false;
            }

            return true;
        }

        private static int
        ParseNumber(string text)
        {
            int value = 0, i = 0;
            while (i < text.Length)
            {
                // Each digit shifts the total one decimal place: "12" gives 1 * 10 + 2 = 12.
                value = (value * 10) + (text[i] - '0');
                i++;
            }

            return value;
        }

        public XmlElement
        Select(PathTokenizer path, bool matchSelf)
        {
            XmlElement result = null;
            string name = path.ca();

            if (name.Equals("."))
            {
                result = this;
            }
            else if (name.Equals(".."))
            {
                result = this.parent;
            }
            else
            {
                int index = 0, end = 0;
                string filter = "";

                /* Does the name hold a filter directive? */
                if ((index = name.IndexOf('[')) > -1)
                {
                    end = name.IndexOf(']', index);

                    filter = PathUtility.I(name, index + 1, end).Trim();
                    name = PathUtility.I(name, 0, index).Trim();
                }

                /* Does the name hold a namespace directive? */
                if ((index = name.IndexOf(':')) != -1)
                {
                    string namespaceUri = LookupNamespace(PathUtility.I(name, 0, index).Trim());
                    if (namespaceUri.Length == 0)
                    {
                        // An unbound prefix ends the whole search with null.
                        return null;
                    }

                    if (!namespaceUri.EndsWith("/"))
                        namespaceUri += '/';

                    name = namespaceUri + PathUtility.NW(name, index + 1).Trim();
                }

                /* Is the name a "tag name"? */
                if (name.Length > 0 && matchSelf && !MatchesName(name))
                {
                    /* The tag names differ, so stop here (don't go any further). */
                    return null;
                }

                /* Based on the directive do further filtering. */
                if (filter.Length > 0 && this.firstChild != null)
                {
                    if (IsNumeric(filter))
                    {
                        /* The filter is a number */
                        index = ParseNumber(filter);
                        // The index is one-based: "[0]" fails, and "[5]" fails when there are only
                        // 3 children.
                        if (index < 1 || index > childCount)
                        {
                            /* Users uses a one based index. */
                            return null;
                        }

                        if (!matchSelf)
                        {
                            // Each child with a matching name lowers the index, so "b[2]" over
                            // children a, b, a, b stops at the fourth child; too few matches run
                            // the walk to the end and leave null.
                            result = this.firstChild;
                            while (result != null)
                            {
                                if (result.MatchesName(name))
                                    index--;

                                if (index == 0)
                                    break;

                                result = result.nextSibling;
                            }
                        }
                        else if (index != 1)
                        {
                            /* The tag names are the same, but the filter criteria isn't */
                            return null;
                        }
                    }
                    else if (filter.StartsWith("@"))
                    {
                        /* The filter is an attribute reference */
                        string attributeName = "", attributeValue = "";

                        /* Does the attribute value have a attribute value comparison? */
                        if ((index = filter.IndexOf('=', 1)) > 1)
                        {
                            // For @id="7" the name is "id" and the value is 7; repeated quotes are
                            // stripped from both ends, but only when the filter ends in a quote
                            // character.
                            attributeName = PathUtility.I(filter, 1, index).Trim();
                            index++;
                            end = filter.Length - 1;

                            char quote;
                            if ((quote = filter[end]) == '"' || quote == '\'')
                            {
                                while (filter[index] == quote) index++;
                            }

                            if ((quote = filter[end]) == '"' || quote == '\'')
                            {
                                end--;
                                while (filter[end] == quote) end--;
                            }

                            attributeValue = PathUtility.I(filter, index, end + 1).Trim();
                        }
                        else
                        {
                            /* No value comparison */
                            attributeName = PathUtility.NW(filter, 1).Trim();
                        }

                        /* match the attribute name and attribute value (if any) */
                        if (!matchSelf)
                        {
                            result = this.firstChild;
                            while (result != null)
                            {
                                if (result.MatchesName(name) && result.HasAttribute(attributeName, attributeValue))
                                    break;

                                result = result.nextSibling;
                            }
                        }
                        else if (!HasAttribute(attributeName, attributeValue))
                        {
                            /* The filter criteria (but not necessarily the tag name) aren't the same */
                            return null;
                        }
                    }
                    else if (filter.StartsWith("last()"))
                    {
                        /* The filter is some index backwards from the last element */
                        int offset = 0;
                        // The offset counts back over same-named children only: "b[last()-1]" over
                        // a, b, b, a, b picks the second-to-last b, and "last()-" with nothing
                        // after the minus acts as offset 0.
                        if ((index = filter.IndexOf('-')) > -1)
                        {
                            string number = PathUtility.NW(filter, index + 1).Trim();
                            if (IsNumeric(number))
                            {
                                offset = ParseNumber(number);
                            }
                            else
                            {
                                /* only number permitted at moment */
                                return null;
                            }
                        }

                        result = this.lastChild;
                        while (result != null)
                        {
                            if (result.MatchesName(name))
                            {
                                if (offset == 0)
                                    break;

                                offset--;
                            }

                            result = result.previousSibling;
                        }
                    }
                    else
                    {
                        /* Filter not understood */
                        return null;
                    }
                }
                else
                {
                    /* No filtering required */
                    if (!matchSelf)
                    {
                        /* This is a typical path as the callers wants to search for elements with "this" tag name */
                        result = this.firstChild;
                        // Without a filter the first child with a matching name wins.
                        while (result != null)
                        {
                            if (result.MatchesName(name))
                                break;

                            result = result.nextSibling;
                        }
                    }
                }
            }

            // Every path that gets this far with matchSelf set ends with this element, even after
            // "." or "..", so such a step filters in place and does not move.
            if (matchSelf)
            {
                result = this;
            }

            // Later steps are resolved from the found node with matchSelf false, so they search
            // that node's children rather than the node itself.
            if (path.ck() && result != null)
                result = result.Select(path, false);

            return result;
        }

        public bool
        MatchesName(string name)
        {
            // An empty name or "*" matches any element.
            if (name.Length == 0 || name.Equals("*"))
            {
                return true;
            }

            return info.NS(name);
        }

        public bool
        HasAttribute(string name, string value)
        {
            string prefix = "";
            int colon = name.IndexOf(':');
            // "p:name" checks only attributes whose prefix is "p"; a name without a colon matches
            // any prefix.
            if (colon >= 0)
            {
                prefix = PathUtility.I(name, 0, colon);
                name = PathUtility.NW(name, colon + 1);
            }

            for (int i = 0; i < Attributes.cc(); i++)
            {
                XmlAttribute2 attribute = (XmlAttribute2)Attributes.NZ(i);
                if (prefix.Length > 0 && !attribute.GetPrefix().Equals(prefix))
                    continue;

                // Both the name and the value must be exactly equal, with case counted.
                if (attribute.GetKey().Equals(name) && attribute.GetValue().Equals(value))
                    return true;
            }

            return false;
        }

        /* Add a child to the end of the list */
        public void
        AppendChild(XmlElement child)
        {
            // The parent is set first, then the child goes after the current lastChild, so
            // children keep the order in which they were added.
            child.parent = this;
            InsertChildAfter(lastChild, child);
        }

        private void
        InsertChildAfter(XmlElement after, XmlElement child)
        {
            // The count goes up on both branches below.
            childCount++;

            // An empty list, or no node to insert after, puts the child at the front.
            if (firstChild == null || lastChild == null || after == null)
            {
                /* An empty list or no element to insert after */
                InsertChildFirst(child);
            }
            else
            {
                // When called from AppendChild, after is the tail, so next is null and the child
                // becomes the new lastChild.
                XmlElement next = after.nextSibling;
                after.nextSibling = child;
                child.previousSibling = after;
                child.nextSibling = next;
                if (next == null)
                    this.lastChild = child;
            }
        }

        private void
        InsertChildFirst(XmlElement child)
        {
            XmlElement first = this.firstChild;
            // The first child becomes both ends of the list; on a non-empty list only firstChild
            // moves and lastChild is left alone.
            if (first == null)
            {
                this.firstChild = this.lastChild = child;
                child.previousSibling = child.nextSibling = null;
            }
            else
            {
                child.nextSibling = this.firstChild;
                this.firstChild.previousSibling = child;
                this.firstChild = child;
            }
        }

        public override object
        Clone()
        {
            // The copy is shallow: it shares the parent, sibling and child links, both entry lists
            // and TextBuffer with the original.
            return MemberwiseClone();
        }
    }
}
