/*
 * A growable byte buffer and a small in-memory XML node model with a path-style lookup. ByteWriter
 * appends raw bytes, single bytes or integer encodings into one array that grows on demand, then
 * hands the written range back as a copy or as decoded text. XmlElement nodes form a tree through
 * parent links and a doubly linked sibling list, and Select walks that tree one tokenizer step at
 * a time. Each step can carry a bracketed predicate that picks a child by position, by attribute
 * or counted back from the last child. Namespace prefixes are resolved by searching declarations
 * upward through the parent chain.
 */
using System;

namespace FormulaEngine
{
    /// <summary>
    /// Append methods return the same instance so calls can be chained; written data is the first
    /// length bytes of buffer, and anything past that is spare capacity.
    /// </summary>
    internal sealed class ByteWriter
    {
        /// <summary>
        /// Backing array; it is replaced by a larger one on growth, so references to an old array
        /// do not see later writes.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Number of valid bytes in buffer and also the index of the next write.
        /// </summary>
        private int length;
        /// <summary>
        /// Size Reset restores the buffer to; -1 means Reset keeps whatever array is current.
        /// </summary>
        private int initialCapacity;
        /// <summary>
        /// Holds the WebName of the object EncodingHelpers.GetNewLine returns.
        /// </summary>
        private string encodingName = EncodingHelpers.GetNewLine().WebName;
        /// <summary>
        /// When true, every growth of buffer is followed by a forced garbage collection.
        /// </summary>
        private bool collectAfterGrow = false;

        /// <summary>
        /// Starts with a 256-byte array, so the first 256 bytes written cause no reallocation.
        /// </summary>
        internal ByteWriter()
        {
            this.buffer = new byte[256];
            this.initialCapacity = -1;
        }

        /// <summary>
        /// Rewinds to empty without clearing old bytes; they are overwritten by later writes and
        /// ignored until then.
        /// </summary>
        internal void Reset()
        {
            length = 0;
            // The array is kept when no reset size is set (-1) or when it already has that size;
            // otherwise a fresh array of initialCapacity bytes replaces it, discarding any growth.
            bool keepBuffer = (this.initialCapacity == -1) || (this.buffer.Length == this.initialCapacity);
            if (!keepBuffer)
            {
                this.buffer = new byte[this.initialCapacity];
            }
        }

        internal ByteWriter WriteBytes(byte[] data)
        {
            ByteWriter result = this.WriteSegment(data, 0, data.Length);
            return result;
        }

        /// <summary>
        /// end is exclusive, so count is end minus start; for example start 2 and end 5 copies
        /// data[2], data[3] and data[4]. A null array is skipped and the writer is returned
        /// unchanged.
        /// </summary>
        internal ByteWriter WriteSegment(byte[] data, int start, int end)
        {
            if (data != null)
            {
                int count = end - start;
                // Capacity must be ensured before the copy because the copy writes at offset
                // length.
                this.EnsureCapacity(count);
                SystemHelper.CopyIfAny(data, start, this.buffer, length, count);
                length += count;
            }
            return this;
        }

        internal ByteWriter WriteInt(int value)
        {
            // Appends whatever byte form EncodingHelpers.ToMinimalBytes produces for the value;
            // its length depends on that helper.
            ByteWriter result = this.WriteBytes(EncodingHelpers.ToMinimalBytes(value));
            return result;
        }

        internal ByteWriter WriteByte(byte value)
        {
            this.EnsureCapacity(1);
            byte[] target = this.buffer;
            int index;
            // Stores the old length as the write index and advances length by one in a single
            // step, so the byte lands at the former end.
            length = (index = length) + 1;
            target[index] = value;
            return this;
        }

        /// <summary>
        /// Growth targets 25% above the needed size to spread out reallocations; for example length
        /// 250 plus count 10 needs 260, so the new array holds 325 bytes.
        /// </summary>
        private void EnsureCapacity(int count)
        {
            int required = length + count;
            if (this.buffer.Length < required)
            {
                byte[] grown = new byte[required + required / 4];
                // Only the first length bytes are carried over, since the rest of the old array
                // holds nothing valid.
                SystemHelper.CopyIfAny(this.buffer, 0, grown, 0, length);
                this.buffer = grown;
                if (collectAfterGrow)
                {
                    System.GC.Collect();
                }
            }
        }

        /// <summary>
        /// Returns an exact-size copy, so later writes or a Reset do not change the returned array.
        /// </summary>
        internal byte[] ToArray()
        {
            byte[] result = new byte[length];
            SystemHelper.CopyIfAny(this.buffer, 0, result, 0, length);
            return result;
        }

        internal int GetLength()
        {
            return length;
        }

        public string GetText()
        {
            // Decodes only the valid range, not the spare capacity after length.
            string text = EncodingHelpers.DecodeDefaultRange(this.buffer, 0, length);
            return text;
        }
    }

    /// <summary>
    /// Shared base for XML nodes; Clone uses MemberwiseClone, so copies are shallow and share any
    /// referenced objects with the original.
    /// </summary>
    internal abstract class XmlNodeBase : CommonConstants, System.ICloneable
    {
        public virtual object Clone()
        {
            object copy = MemberwiseClone();
            return copy;
        }

        public override bool Equals(object other)
        {
            bool result = base.Equals(other);
            return result;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Default name is null; subclasses declare their own GetDisplayName without override, so a
        /// call through an XmlNodeBase reference still returns null.
        /// </summary>
        public virtual string GetDisplayName()
        {
            string name = null;
            return name;
        }

        protected XmlNodeBase()
        {
        }
    }

    /// <summary>
    /// Name, namespace URI, prefix and value are plain fields that callers may set directly.
    /// </summary>
    internal sealed class XmlAttribute : XmlNodeBase
    {
        internal string LocalName;
        internal string NamespaceUri;
        internal string Prefix;
        internal string Value;

        public XmlAttribute(string localName, string namespaceUri, string prefix, string value)
        {
            this.LocalName = localName;
            this.NamespaceUri = namespaceUri;
            this.Prefix = prefix;
            this.Value = value;
        }

        /// <summary>
        /// Starts every field as an empty string so string methods on them do not fail on a
        /// default-built attribute.
        /// </summary>
        public XmlAttribute()
        {
            this.LocalName = "";
            this.NamespaceUri = "";
            this.Prefix = "";
            Value = "";
        }

        public string GetDisplayName()
        {
            return this.LocalName;
        }

        public string GetPrefix()
        {
            return this.Prefix;
        }

        public string GetValue()
        {
            return Value;
        }

        /// <summary>
        /// A colon after the first character means a qualified name, compared against prefix and
        /// local name joined by a colon; for example "x:id" matches Prefix "x" with LocalName "id".
        /// Anything else, including a leading colon, is compared with the local name alone.
        /// </summary>
        public bool MatchesName(string name)
        {
            bool result;
            if (name.IndexOf(":") > 0)
            {
                result = name.Equals(this.Prefix + ":" + this.LocalName);
            }
            else
            {
                result = name.Equals(this.LocalName);
            }
            return result;
        }

        /// <summary>
        /// A string argument goes through MatchesName; another attribute is equal when namespace
        /// URI and local name agree, with prefix and value ignored.
        /// </summary>
        public override bool Equals(object other)
        {
            bool result;
            if (other is string)
            {
                result = MatchesName((string)other);
            }
            else if (other is XmlAttribute)
            {
                XmlAttribute attribute = (XmlAttribute)other;
                result = this.NamespaceUri.Equals(attribute.NamespaceUri) && this.LocalName.Equals(attribute.LocalName);
            }
            else
            {
                result = base.Equals(other);
            }
            return result;
        }

        /// <summary>
        /// The hash comes from the base class and does not use the fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            TextBuilder2 builder = new TextBuilder2();
            if (this.Prefix.Length > 0)
            {
                builder.AppendText(this.Prefix + ":");
            }
            // Single quotes are chosen when the value contains a double quote, so Value a"b with
            // LocalName id renders as id='a"b'. The value itself is written without escaping.
            char quote = Value.IndexOf("\"") >= 0 ? '\'' : '"';
            object[] parts = new object[5];
            parts[0] = this.LocalName;
            parts[1] = "=";
            parts[2] = quote;
            parts[3] = Value;
            parts[4] = quote;
            builder.AppendText(string.Concat(parts));
            string text = builder.ToText();
            return text;
        }

        public override object Clone()
        {
            object copy = MemberwiseClone();
            return copy;
        }
    }

    /// <summary>
    /// Children are kept as a doubly linked list through previousSibling and nextSibling, anchored
    /// by firstChild and lastChild; childCount counts every inserted child whatever its name.
    /// </summary>
    internal sealed class XmlElement : XmlNodeBase
    {
        private XmlElement parent;
        private XmlElement previousSibling;
        private XmlElement nextSibling;
        private XmlElement firstChild;
        private XmlElement lastChild;
        /// <summary>
        /// As read by LookupNamespace, this list holds NamespaceDeclaration2 entries; the cast
        /// there fails on any other item type.
        /// </summary>
        internal ObjectList2 Attributes;
        /// <summary>
        /// As read by HasAttribute, this list holds XmlAttribute entries.
        /// </summary>
        internal ObjectList2 Namespaces;
        internal TextBuilder2 TextBuffer = new TextBuilder2(16);
        internal int StartLine;
        internal int EndLine;
        internal int StartColumn;
        internal int EndColumn;
        private int childCount;
        private bool isRoot;
        private PathEntry entry;

        public XmlElement()
        {
            Attributes = new ObjectList2();
            Namespaces = new ObjectList2();
            entry = new PathEntry();
            isRoot = true;
        }

        /// <summary>
        /// Stores the passed lists by reference, so changes made through the caller's lists are
        /// seen by this element.
        /// </summary>
        internal XmlElement(XmlElement parent, PathEntry entry, ObjectList2 namespaces, ObjectList2 attributes, int startLine, int startColumn)
        {
            this.parent = parent;
            this.entry = entry;
            isRoot = false;
            Namespaces = namespaces;
            Attributes = attributes;
            StartLine = startLine;
            StartColumn = startColumn;
        }

        public string GetDisplayName()
        {
            return entry.Label;
        }

        /// <summary>
        /// Builds the path recursively from the root down; with a root labelled a and a child
        /// labelled b the child returns "/a/b".
        /// </summary>
        public string GetPath()
        {
            string parentPath = "";
            if (this.parent != null)
            {
                parentPath = this.parent.GetPath();
            }
            return parentPath + "/" + this.GetDisplayName();
        }

        public XmlElement GetParent()
        {
            return this.parent;
        }

        /// <summary>
        /// A declaration matches when either its prefix or its URI equals the argument, and its URI
        /// is returned. The search continues through the parent chain and yields an empty string
        /// once the root has no match.
        /// </summary>
        public string LookupNamespace(string prefix)
        {
            for (int i = 0; i < Attributes.ItemCount(); i++)
            {
                NamespaceDeclaration2 declaration = (NamespaceDeclaration2)Attributes.ItemAt(i);
                if (declaration.GetPrefix().Equals(prefix) || declaration.GetDisplayName().Equals(prefix))
                {
                    return declaration.GetDisplayName();
                }
            }
            return this.parent != null ? this.parent.LookupNamespace(prefix) : "";
        }

        /// <summary>
        /// Consumes one tokenizer step per call and recurses with matchSelf false until tokens run
        /// out or a step finds nothing. matchSelf makes the step test this element itself rather
        /// than its children, which suits the first step of a path.
        /// </summary>
        public XmlElement Select(Tokenizer tokenizer, bool matchSelf)
        {
            XmlElement result = null;
            string name = tokenizer.NextToken();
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
                // A step like item[2] is split into name "item" and predicate "2"; the predicate
                // is the text between the first '[' and the next ']'.
                string predicate = "";
                int bracket = name.IndexOf("[");
                if (bracket > -1)
                {
                    int closing = name.IndexOf("]", bracket);
                    predicate = EncodingHelpers.SubstringRange(name, bracket + 1, closing).Trim();
                    name = EncodingHelpers.SubstringRange(name, 0, bracket).Trim();
                }
                // A prefixed name is rewritten to the resolved URI plus a slash plus the local
                // name, so x:item with x bound to urn:a becomes urn:a/item. An unbound prefix ends
                // the lookup with null.
                int colon = name.IndexOf(":");
                if (colon != -1)
                {
                    string namespaceUri = this.LookupNamespace(EncodingHelpers.SubstringRange(name, 0, colon).Trim());
                    if (namespaceUri.Length == 0)
                    {
                        return null;
                    }
                    if (!namespaceUri.EndsWith("/"))
                    {
                        namespaceUri += "/";
                    }
                    name = namespaceUri + EncodingHelpers.SubstringFrom(name, colon + 1).Trim();
                }
                if (name.Length > 0 && matchSelf && !this.MatchesName(name))
                {
                    return null;
                }
                // Predicates are only evaluated when there are children; without children and
                // without matchSelf the plain child search below runs on an empty list and yields
                // null.
                if (predicate.Length > 0 && firstChild != null)
                {
                    if (IsNumeric(predicate))
                    {
                        int position = ParseNumber(predicate);
                        // The position is range-checked against the count of all children, but the
                        // loop below counts only children whose name matches; [2] returns the
                        // second matching child, or null if fewer match.
                        if (position < 1 || position > childCount)
                        {
                            return null;
                        }
                        // In self mode the element counts as the only candidate, so only position
                        // 1 is accepted.
                        if (!matchSelf)
                        {
                            for (result = firstChild; result != null; result = result.nextSibling)
                            {
                                if (result.MatchesName(name))
                                {
                                    position--;
                                }
                                if (position == 0)
                                {
                                    break;
                                }
                            }
                        }
                        else if (position != 1)
                        {
                            return null;
                        }
                    }
                    else if (predicate.StartsWith("@"))
                    {
                        string attributeName;
                        string attributeValue = "";
                        // With '=' the name and a quoted value are split, e.g. @id='7' gives name
                        // id and value 7; without '=' the value stays empty, so HasAttribute looks
                        // for an attribute whose value is the empty string.
                        int equals = predicate.IndexOf("=", 1);
                        if (equals > 1)
                        {
                            attributeName = EncodingHelpers.SubstringRange(predicate, 1, equals).Trim();
                            int valueStart = equals + 1;
                            int valueEnd = predicate.Length - 1;
                            char quote = predicate[valueEnd];
                            // Quote stripping only happens when the last character is a quote, and
                            // it removes every repeated quote character at both ends.
                            if (quote == '"' || quote == '\'')
                            {
                                while (predicate[valueStart] == quote)
                                {
                                    valueStart++;
                                }
                                while (predicate[valueEnd] == quote)
                                {
                                    valueEnd--;
                                }
                            }
                            attributeValue = EncodingHelpers.SubstringRange(predicate, valueStart, valueEnd + 1).Trim();
                        }
                        else
                        {
                            attributeName = EncodingHelpers.SubstringFrom(predicate, 1).Trim();
                        }
                        if (!matchSelf)
                        {
                            for (result = firstChild; result != null; result = result.nextSibling)
                            {
                                if (result.MatchesName(name) && result.HasAttribute(attributeName, attributeValue))
                                {
                                    break;
                                }
                            }
                        }
                        else if (!this.HasAttribute(attributeName, attributeValue))
                        {
                            return null;
                        }
                    }
                    else if (predicate.StartsWith("last()"))
                    {
                        // last() alone picks the final matching child; last()-1 skips one matching
                        // child counting backward. An empty offset after the minus counts as 0,
                        // since IsNumeric accepts an empty string.
                        int offset = 0;
                        int minus = predicate.IndexOf("-");
                        if (minus > -1)
                        {
                            string offsetText = EncodingHelpers.SubstringFrom(predicate, minus + 1).Trim();
                            if (!IsNumeric(offsetText))
                            {
                                return null;
                            }
                            offset = ParseNumber(offsetText);
                        }
                        for (result = lastChild; result != null; result = result.previousSibling)
                        {
                            if (result.MatchesName(name))
                            {
                                if (offset == 0)
                                {
                                    break;
                                }
                                offset--;
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (!matchSelf)
                {
                    for (result = firstChild; result != null; result = result.nextSibling)
                    {
                        if (result.MatchesName(name))
                        {
                            break;
                        }
                    }
                }
            }
            // In self mode the step's result is always this element; the checks above can only
            // reject it, and ".", ".." and predicates do not change it.
            if (matchSelf)
            {
                result = this;
            }
            if (!tokenizer.HasMoreTokens() || result == null)
            {
                return result;
            }
            return result.Select(tokenizer, false);
        }

        /// <summary>
        /// An empty name or "*" matches any element; other names go to PathEntry.Matches.
        /// </summary>
        public bool MatchesName(string name)
        {
            if (name.Length == 0 || name.Equals("*"))
            {
                return true;
            }
            return entry.Matches(name);
        }

        /// <summary>
        /// Returns true for an empty string, so callers must rule out empty text themselves when
        /// that matters.
        /// </summary>
        private static bool IsNumeric(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsDigit(text[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accumulates decimal digits left to right, for example "12" gives 1 and then 12; there is
        /// no check for a value too large for int.
        /// </summary>
        private static int ParseNumber(string text)
        {
            int value = 0;
            for (int i = 0; i < text.Length; i++)
            {
                value = value * 10 + (text[i] - '0');
            }
            return value;
        }

        /// <summary>
        /// An optional prefix is split off; with no prefix any attribute prefix is accepted, and
        /// both the local name and the exact value must match.
        /// </summary>
        public bool HasAttribute(string name, string value)
        {
            string prefix = "";
            int colon = name.IndexOf(":");
            if (colon >= 0)
            {
                prefix = EncodingHelpers.SubstringRange(name, 0, colon);
                name = EncodingHelpers.SubstringFrom(name, colon + 1);
            }
            for (int i = 0; i < Namespaces.ItemCount(); i++)
            {
                XmlAttribute attribute = (XmlAttribute)Namespaces.GetAt(i);
                if (prefix.Length <= 0 || attribute.GetPrefix().Equals(prefix))
                {
                    if (attribute.GetDisplayName().Equals(name) && attribute.GetValue().Equals(value))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reparents the child and appends it after the current last child; on an empty list
        /// InsertAfter falls back to InsertFirst.
        /// </summary>
        public void AppendChild(XmlElement child)
        {
            child.parent = this;
            this.InsertAfter(lastChild, child);
        }

        /// <summary>
        /// childCount is raised before linking, on both the linking path and the InsertFirst path.
        /// </summary>
        private void InsertAfter(XmlElement previous, XmlElement child)
        {
            childCount++;
            if (firstChild != null && lastChild != null && previous != null)
            {
                XmlElement next = previous.nextSibling;
                previous.nextSibling = child;
                child.previousSibling = previous;
                child.nextSibling = next;
                // Inserting after the old last child makes the new child the last one.
                if (next == null)
                {
                    lastChild = child;
                }
            }
            else
            {
                this.InsertFirst(child);
            }
        }

        /// <summary>
        /// On an empty list the child becomes both first and last with cleared links; otherwise it
        /// is placed ahead of the current first child.
        /// </summary>
        private void InsertFirst(XmlElement child)
        {
            if (firstChild == null)
            {
                firstChild = lastChild = child;
                child.nextSibling = null;
                child.previousSibling = null;
            }
            else
            {
                child.nextSibling = firstChild;
                firstChild.previousSibling = child;
                firstChild = child;
            }
        }

        /// <summary>
        /// The copy shares parent, sibling links, child links and attribute lists with the
        /// original, so changing one list changes both.
        /// </summary>
        public override object Clone()
        {
            object copy = MemberwiseClone();
            return copy;
        }
    }

    /// <summary>
    /// Holds a namespace URI with its prefix; GetDisplayName returns the URI.
    /// </summary>
    internal sealed class NamespaceDeclaration2 : XmlNodeBase
    {
        private string namespaceUri;
        private string prefix;

        public NamespaceDeclaration2() : this("", "")
        {
        }

        public NamespaceDeclaration2(string namespaceUri, string prefix)
        {
            this.namespaceUri = namespaceUri;
            this.prefix = prefix;
        }

        public string GetDisplayName()
        {
            return this.namespaceUri;
        }

        public string GetPrefix()
        {
            return this.prefix;
        }

        /// <summary>
        /// Both string branches compare the text with the URI, since the same prefix is prepended
        /// to each side of the first comparison.
        /// </summary>
        public override bool Equals(object other)
        {
            bool result;
            if (other is string)
            {
                string text = (string)other;
                if (text.IndexOf(":") > 0)
                {
                    result = (this.prefix + ":" + text).Equals(this.prefix + ":" + this.namespaceUri);
                }
                else
                {
                    result = text.Equals(this.namespaceUri);
                }
            }
            else
            {
                result = base.Equals(other);
            }
            return result;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Renders a declaration attribute, e.g. prefix x and URI urn:a give xmlns:x="urn:a"; the
        /// prefix "xmlns" is treated as the default namespace and gives xmlns="urn:a".
        /// </summary>
        public override string ToString()
        {
            TextBuilder2 builder = new TextBuilder2();
            builder.AppendText("xmlns");
            if (!this.prefix.Equals("xmlns"))
            {
                builder.AppendText(":" + this.prefix);
            }
            builder.AppendText("=\"" + this.namespaceUri + "\"");
            string text = builder.ToText();
            return text;
        }

        public override object Clone()
        {
            object copy = MemberwiseClone();
            return copy;
        }
    }
}
