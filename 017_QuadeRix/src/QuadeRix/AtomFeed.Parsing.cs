/*
 * Loads feed content into this AtomFeed from raw bytes, a file or an HTTP GET, and reads or writes
 * feed properties by path. ParseBytes drops any leading ByteOrderMark bytes, decodes the rest and
 * passes the text to ParseText. ParseText builds the reader's DOM, stores the namespace
 * declarations in context.Left, and fills entries either from a lone entry root or from the
 * children of a feed root. ResolveProperty navigates the same reader and returns it to "/" after a
 * successful lookup. Each load path starts with Load, so content from an earlier load is discarded
 * first.
 */
using System;

namespace QuadeRix
{
    internal partial class AtomFeed
    {
        /// <summary>
        /// Parses a feed from its raw bytes.
        /// </summary>
        protected internal void ParseBytes(byte[] bytes)
        {
            // Load resets data to empty, so the raw bytes are stored only after it; GetBytes
            // returns these bytes unchanged while nothing is marked modified.
            Load();
            data = bytes;
            if (ByteBuffer5.StartsWith(bytes, ByteOrderMark))
            {
                ParseText(timeoutWaiter.SliceBytes(bytes, ByteOrderMark.Length, bytes.Length - ByteOrderMark.Length));
            }
            else
            {
                ParseText(timeoutWaiter.DecodeBytes(bytes));
            }
        }

        private void ParseText(string text)
        {
            // Change flags are cleared here and again at the end, so the entries added below do
            // not count as changes and GetBytes keeps returning the parsed bytes instead of
            // rendering.
            SetModified(false);
            reader.AppendXPath(text);
            reader.ValidateXPath("/");
            context.Left = (ElementList)reader.GetNamespaces();

            // A document whose root is an entry becomes a one-entry list, and context.Right stays
            // the empty document created by Load.
            if (TextHelper2.Matches<string, string>(reader.GetNodeLocalName(), EntryElement, 563, 516))
            {
                reader.ValidateXPath("/entry");
                entries = new EntryList(reader.rootNode);
                // AddRaw is used because the node already belongs to the tree; Add would append it
                // to the source node a second time.
                entries.AddRaw(new AtomEntry2(reader.rootNode, reader.rootNode, 0, ""));
            }
            else
            {
                // Any failure to reach the feed element is reported as one ConnectionException
                // with a fixed message.
                try
                {
                    reader.ValidateXPath("/feed");
                }
                catch (Exception)
                {
                    throw new ConnectionException("Invalid feed: feed element not found.");
                }
                context.Right.SetFeed(reader.rootNode);
                entries = new EntryList(reader.rootNode);

                // index counts every child of the feed element, not only entries, so each entry
                // records its position among all siblings.
                int index = 0;
                for (XmlNode node = reader.rootNode.GetOsMajorVersion(); node != null; node = node.GetNextSibling())
                {
                    if (EncodingHelper.EqualsIgnoreCaseText(EntryElement, node.GetPrefix()))
                    {
                        // context.Count holds the MaxEntries setting, and -1 means no limit. With
                        // a limit of 2 and children title, entry, entry, entry, the entries at
                        // indices 1 and 2 are kept and the third is skipped, while index still
                        // advances.
                        if (context.Count == -1 || entries.GetCount() < context.Count)
                        {
                            entries.AddRaw(new AtomEntry2(node, reader.rootNode, index, ""));
                        }
                    }
                    index++;
                }
            }

            SetModified(false);
        }

        /// <summary>
        /// Loads a feed from a file.
        /// </summary>
        public void ImportFeed(string fileName)
        {
            // This uses the same traversal as ParseText but reads a file and has no byte-order
            // check or lone-entry case. A missing feed element surfaces whatever ValidateXPath
            // throws, and data stays empty after Load.
            Load();
            SetModified(false);
            reader.ReadFile(fileName);
            reader.ValidateXPath("/");
            context.Left = (ElementList)reader.GetNamespaces();
            reader.ValidateXPath("/feed");
            context.Right.SetFeed(reader.rootNode);
            entries = new EntryList(reader.rootNode);

            int index = 0;
            for (XmlNode node = reader.rootNode.GetOsMajorVersion(); node != null; node = node.GetNextSibling())
            {
                if (EncodingHelper.EqualsIgnoreCaseText(EntryElement, node.GetPrefix()))
                {
                    if (context.Count == -1 || entries.GetCount() < context.Count)
                    {
                        entries.AddRaw(new AtomEntry2(node, reader.rootNode, index, ""));
                    }
                }
                index++;
            }
            SetModified(false);
        }

        /// <summary>
        /// Requests the given url and parses the returned feed.
        /// </summary>
        public void SetContentFromText(string url)
        {
            // Extra headers are rebuilt before the request, and the received body then goes
            // through the same path as SetBytes.
            ApplySlugHeader();
            Qd(context.Source);
            DoGet(url);
            data = GetReceivedBytes();
            ParseBytes(data);
        }

        /// <summary>
        /// Gets the value of a property given by its path, optionally ending in an attribute.
        /// </summary>
        public string ResolveProperty(string path)
        {
            // When no document has been parsed, navigation starts from the feed node of
            // context.Right.
            if (reader.rootNode == null)
            {
                reader.rootNode = context.Right.GetFeed();
            }

            // A path that passes the "/" check must also pass the "/feed/" or "/entry/" check; any
            // other path is handed to ValidateXPath as it is.
            if (TextHelper2.Matches<string, string>(path, "/", 848, 872))
            {
                if (!(TextHelper2.Matches<string, string>(path, "/feed/", 3, 59) || TextHelper2.Matches<string, string>(path, "/entry/", 59, 3)))
                {
                    throw new ConnectionException(ErrorCode, "Invalid property name");
                }
            }

            string attribute = "";
            // A trailing attribute is split off the path at an "@". When the first "@" follows
            // "[", it belongs to a predicate, so the split moves to the next "@" if there is one.
            // For example, "/feed/link[@rel='self']@href" gives attribute "href", and
            // "/feed/link@href" splits at its only "@".
            if (ConnectionHandlerBase2.FindTextIndex<string, string>(path, "@", 313, 337) > 0)
            {
                int at = ConnectionHandlerBase2.FindTextIndex<string, string>(path, "@", 190, 214);
                if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(EncodingHelper.Substring(path, at - 1, at), "[", '̆', '̻'))
                {
                    if (EventSinkBase6.FindIndexOf<string, string>(path, "@", at + 1, 632, 'Ȁ') > at)
                    {
                        at = EventSinkBase6.FindIndexOf<string, string>(path, "@", at + 1, 232, '\u0090');
                        attribute = EncodingHelper.SubstringFrom(path, at + 1);
                        path = EncodingHelper.Substring(path, 0, at);
                    }
                }
                else
                {
                    attribute = EncodingHelper.SubstringFrom(path, at + 1);
                    path = EncodingHelper.Substring(path, 0, at);
                }
            }

            try
            {
                // A path that cannot be navigated is reported with ErrorCode instead of the
                // parser's own exception.
                reader.ValidateXPath(path);
            }
            catch (Exception)
            {
                throw new ConnectionException(ErrorCode, "Invalid property name");
            }

            string value;
            // A non-empty attribute name is looked up among the attributes of the reached node;
            // otherwise the node's cached text is the result.
            if (EncodeStream.GetStringLength<string>(attribute, 402, 421) > 0)
            {
                PropertyEntry entry = FindProperty(reader.attributes, attribute);
                if (entry == null)
                {
                    throw new ConnectionException(ErrorCode, "Invalid property name");
                }
                value = entry.GetContent();
            }
            else
            {
                value = reader.GetNodeTextCache();
            }
            // The reader goes back to the document root so the next lookup starts from a known
            // position.
            reader.ValidateXPath("/");
            return value;
        }

        private PropertyEntry FindProperty(ElementList properties, string key)
        {
            // A linear search returns the first entry whose key matches, or null so the caller can
            // raise its invalid-name error.
            for (int i = 0; i < properties.GetCount(); i++)
            {
                if (TextHelper2.Matches<string, string>(((PropertyEntry)properties.GetAt(i)).GetKey(), key, 75, 124))
                {
                    return (PropertyEntry)properties.GetAt(i);
                }
            }
            return null;
        }

        /// <summary>
        /// Sets a feed property given by its path.
        /// </summary>
        public void SetProperty(string path, string value)
        {
            // A path under "/feed/" loses that prefix before it reaches the document, so
            // "/feed/title" is set as "title". Other rooted paths are rejected, and unrooted paths
            // pass through unchanged.
            if (TextHelper2.Matches<string, string>(path, "/", 948, 908))
            {
                if (!TextHelper2.Matches<string, string>(path, "/feed/", 781, 821))
                {
                    throw new ConnectionException(ErrorCode, "Invalid property name");
                }
                path = EncodingHelper.SubstringFrom(path, EncodeStream.GetStringLength<string>("/feed/", 680, 671));
            }
            context.Right.SetValue(path, value);
        }
    }
}
