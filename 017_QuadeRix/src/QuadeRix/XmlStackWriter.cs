/*
 * Extends the pass-through writer with a stack of per-element scopes and a list of path profiles
 * that decide which nodes are written. On each element start, a scope holding the element's
 * namespace declarations and other attributes is pushed and every profile is advanced with it. The
 * first profile that matches records its path in stackState.State until that element ends.
 * IsFiltered combines that match state with mode to drop nodes outside or inside the matched
 * element. The scope stack also answers namespace prefix lookups from the innermost element
 * outward.
 */
using System.Collections;

namespace QuadeRix
{
    internal class XmlStackWriter : XmlOutputWriter
    {
        /// <summary>
        /// ReadHandle is the stack of StringPairMap scopes, one per open element; WriteHandle holds
        /// the ProfileResolver list; State holds the path of the active match and is empty when
        /// there is none.
        /// </summary>
        private EventSinkBase5.SessionState2 stackState;
        internal int pendingCount;
        internal bool isRoot;
        internal bool hasContent;
        internal bool isSaved;
        internal int nestingLevel;
        internal ElementList elementStack;
        internal TextBuffer2 nameBuffer;
        internal CryptoSettings attributeList;
        internal ElementList childList;
        internal int lineNumber;
        internal int columnNumber;
        internal bool isFirst;
        internal StringList pathSegments;
        internal bool isClosed;
        internal XmlOutputWriter parentWriter;
        internal SignatureBuilder namespaceScope;
        internal CertificateRecord outputSettings;
        internal ByteBuffer encodingState;
        internal bool hasPendingNewline;
        internal bool isRunning;

        public XmlStackWriter(object owner, object context) : base(owner, context)
        {
            stackState.ReadHandle = new ElementList();
            stackState.WriteHandle = new ElementList();
            stackState.State = new TextBuffer2();
            // The base constructor already ran the ResetParser override, before these lists
            // existed. This call repeats the reset once they are built.
            try
            {
                ResetParser();
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Joins the paths of all profiles with commas in the shared outputBuffer. For example,
        /// profiles for a and b/c give "a,b/c"; with no profiles the result is empty.
        /// </summary>
        public string GetTimeoutValue()
        {
            outputBuffer.Reset();
            for (int index = 0; index < stackState.WriteHandle.GetCount(); index++)
            {
                ProfileResolver resolver = (ProfileResolver)stackState.WriteHandle.GetItem(index);
                if (outputBuffer.GetLength() > 0)
                {
                    outputBuffer.Append(",");
                }
                outputBuffer.Append(resolver.GetPath());
            }
            return outputBuffer.GetText();
        }

        /// <summary>
        /// Returns the path of the currently matched profile, or an empty string outside any match.
        /// </summary>
        public string GenerateKeyParameters()
        {
            return stackState.State.GetText();
        }

        /// <summary>
        /// Returns mode, the filter setting.
        /// </summary>
        public int GetCharCount()
        {
            return mode;
        }

        /// <summary>
        /// Replaces all profiles. The text is split at commas by CopyTokensUntilEnd, the old list
        /// is cleared, and one ProfileResolver is resolved from each piece, so "a,b/c" gives two
        /// profiles.
        /// </summary>
        public void ReadFile(string paths)
        {
            StringList tokens = new StringList();
            this.CopyTokensUntilEnd(paths, ",", tokens);
            ListClearer.ClearList<ArrayList>(stackState.WriteHandle, 'ϴ', 'Χ');
            for (int index = 0; index < tokens.S(); index++)
            {
                ProfileResolver resolver = new ProfileResolver();
                resolver.Resolve(tokens.G(index));
                SessionHandler.CollectState<ArrayList, object>(stackState.WriteHandle, resolver, 353, 260);
            }
        }

        public void SetMode(int value)
        {
            mode = value;
        }

        /// <summary>
        /// Returns the depth of the scope stack, i.e. the number of open elements.
        /// </summary>
        public int GetFirstBuffer()
        {
            return stackState.ReadHandle.GetCount();
        }

        /// <summary>
        /// Reverse lookup in the innermost scope. Returns what TryGetReverse writes for prefix, or
        /// an empty string when no element is open.
        /// </summary>
        public string AddSignedElementId(string prefix)
        {
            outputBuffer.Reset();
            if (stackState.ReadHandle.GetCount() > 0)
            {
                StringPairMap current = PeekElement();
                current.TryGetReverse(prefix, outputBuffer);
            }
            return outputBuffer.GetText();
        }

        /// <summary>
        /// Looks prefix up from the innermost scope outward and returns the first value found, or
        /// an empty string. With includeCurrent false the search starts at the parent: with three
        /// open elements it covers indexes 1 and 0 instead of 2, 1 and 0. With one open element,
        /// start is -1 and the result is empty.
        /// </summary>
        public string GetAttributeValueNs(string prefix, bool includeCurrent)
        {
            outputBuffer.Reset();
            int start = includeCurrent ? stackState.ReadHandle.GetCount() - 1 : stackState.ReadHandle.GetCount() - 2;
            for (int index = start; index >= 0; index--)
            {
                StringPairMap scope = (StringPairMap)stackState.ReadHandle.GetItem(index);
                if (scope.TryGetValue(prefix, outputBuffer))
                {
                    return outputBuffer.GetText();
                }
            }
            return outputBuffer.GetText();
        }

        /// <summary>
        /// Same search, starting at stack index level, where 0 is the outermost element.
        /// </summary>
        public string FindPrefixAt(string prefix, int level)
        {
            outputBuffer.Reset();
            for (int index = level; index >= 0; index--)
            {
                StringPairMap scope = (StringPairMap)stackState.ReadHandle.GetItem(index);
                if (scope.TryGetValue(prefix, outputBuffer))
                {
                    return outputBuffer.GetText();
                }
            }
            return outputBuffer.GetText();
        }

        /// <summary>
        /// Copies the entries of every enclosing scope into target, the parent first and the
        /// outermost last; the innermost scope is left out.
        /// </summary>
        public void ApplyAttributes(StringList target)
        {
            for (int index = stackState.ReadHandle.GetCount() - 2; index >= 0; index--)
            {
                StringPairMap scope = (StringPairMap)stackState.ReadHandle.GetItem(index);
                scope.CopyItems(target, true);
            }
        }

        public StringPairMap PeekElement()
        {
            if (stackState.ReadHandle.GetCount() == 0)
            {
                return null;
            }
            return (StringPairMap)stackState.ReadHandle.GetLast();
        }

        /// <summary>
        /// Returns the scope at a stack index, 0 being the outermost; it returns null only when the
        /// stack is empty.
        /// </summary>
        public StringPairMap NotifyLevel(int index)
        {
            if (stackState.ReadHandle.GetCount() == 0)
            {
                return null;
            }
            return (StringPairMap)stackState.ReadHandle.GetItem(index);
        }

        /// <summary>
        /// Splits qualifiedName into prefix and local part and resolves the prefix (empty for an
        /// unprefixed name) through the scope chain, including the current element. Both the
        /// local-part test against localName and ContainsAnyText of the resolved value with
        /// namespaceUri must pass.
        /// </summary>
        public bool CheckNamespace(string qualifiedName, string localName, string namespaceUri)
        {
            TextBuffer2 lookup = new TextBuffer2();
            TextBuffer2 local = new TextBuffer2();
            TextBuffer2 prefix = new TextBuffer2();
            SplitPrefixedName(qualifiedName, prefix, local);
            if (prefix.GetLength() > 0)
            {
                lookup.Set("");
                lookup.Append(prefix.GetText());
            }
            else
            {
                lookup.Set("");
            }
            return local.dn(localName) && ContainsAnyText(GetAttributeValueNs(lookup.GetText(), true), namespaceUri);
        }

        /// <summary>
        /// The base constructor also runs this override before stackState is filled in, so it must
        /// not touch stackState.
        /// </summary>
        public override void ResetParser()
        {
            base.ResetParser();
            mode = 0;
        }

        /// <summary>
        /// Builds each attribute's qualified name from the parser's attribute list: prefix "xs"
        /// with key "id" gives "xs:id", and an empty prefix gives just the key. The values go into
        /// matching positions of the second list.
        /// </summary>
        private void CollectAttributes(StringList names, StringList values)
        {
            int count = attributes.GetCount();
            for (int index = 0; index < count; index++)
            {
                TextBuffer2 name = new TextBuffer2();
                PropertyEntry entry = (PropertyEntry)attributes.GetItem(index);
                string prefix = entry.GetPrefix();
                string key = (string)entry.GetKey();
                string content = entry.GetContent();
                name.Set(prefix);
                if (name.GetLength() > 0)
                {
                    name.Append(":");
                }
                name.Append(key);
                names.q(name.GetText());
                values.q(content);
            }
        }

        /// <summary>
        /// Stores text on the scope. Names that MatchesPattern accepts against "xmlns" are filed as
        /// declarations through AddEntry; all other attributes go through AddSecondEntry.
        /// </summary>
        private void FillScope(StringPairMap scope, string text)
        {
            StringList names = new StringList();
            StringList values = new StringList();
            scope.SetText(text);
            CollectAttributes(names, values);
            for (int index = 0; index < names.S(); index++)
            {
                string name = names.G(index);
                string value = values.G(index);
                if (MatchesPattern(name, "xmlns"))
                {
                    scope.AddEntry(name, value);
                }
                else
                {
                    scope.AddSecondEntry(name, value);
                }
            }
        }

        /// <summary>
        /// Every profile is first advanced with the parent scope (null at the root) and the new
        /// scope, so each profile sees every element, even while a match is active. A new match is
        /// sought only when State is empty, so nested matches are not recorded. The first profile
        /// whose Evaluate accepts the scope wins and its path goes into State.
        /// </summary>
        private bool MatchProfiles(StringPairMap scope)
        {
            for (int index = 0; index < stackState.WriteHandle.GetCount(); index++)
            {
                StringPairMap parent = stackState.ReadHandle.GetCount() < 2 ? null : (StringPairMap)stackState.ReadHandle.GetItem(stackState.ReadHandle.GetCount() - 2);
                ProfileResolver resolver = (ProfileResolver)stackState.WriteHandle.GetItem(index);
                resolver.Process(parent, scope);
            }
            if (stackState.State.GetLength() > 0)
            {
                return false;
            }
            for (int index = 0; index < stackState.WriteHandle.GetCount(); index++)
            {
                ProfileResolver resolver = (ProfileResolver)stackState.WriteHandle.GetItem(index);
                if (resolver.Evaluate(scope))
                {
                    stackState.State.Set(resolver.GetPath());
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decides whether the current node is dropped. Without profiles nothing is dropped. Mode 2
        /// keeps everything, mode 1 drops nodes inside a match, mode 0 drops nodes outside one, and
        /// any other mode keeps everything.
        /// </summary>
        private bool IsFiltered()
        {
            if (stackState.WriteHandle.GetCount() > 0)
            {
                switch (mode)
                {
                    case 2:
                        return false;
                    case 1:
                        return stackState.State.GetLength() > 0;
                    case 0:
                        return stackState.State.GetLength() == 0;
                }
            }
            return false;
        }

        protected internal override void DispatchNode(int kind, string text, string name, string value, string extra)
        {
            // An element start pushes and fills a scope and runs matching before the filter check,
            // so in mode 0 the matching element's own start tag is written, while in mode 1 it is
            // dropped.
            if (kind == 1)
            {
                StringPairMap scope = new StringPairMap();
                SessionHandler.CollectState<ArrayList, object>(stackState.ReadHandle, scope, 680, 717);
                StringPairMap current = PeekElement();
                FillScope(current, value);
                if (MatchProfiles(current))
                {
                    // The flag marks this scope as the one whose end clears the active match.
                    current.SetFlag(true);
                }
                if (!IsFiltered())
                {
                    HandleNode(kind, text, name, value, extra);
                }
            }
            else if (kind == 2)
            {
                // The filter check comes before State is cleared, so the matched element's end tag
                // follows the same rule as its start tag; the scope is then popped.
                if (!IsFiltered())
                {
                    HandleNode(kind, text, name, value, extra);
                }
                StringPairMap current = PeekElement();
                if (current.GetFlag())
                {
                    stackState.State.Reset();
                }
                stackState.ReadHandle.RemoveAtIndex(stackState.ReadHandle.GetCount() - 1);
            }
            else
            {
                if (!IsFiltered())
                {
                    HandleNode(kind, text, name, value, extra);
                }
            }
        }
    }
}
