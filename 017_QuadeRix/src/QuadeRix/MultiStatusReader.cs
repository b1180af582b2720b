/*
 * Turns a streamed WebDAV multistatus XML body into calls on a DavConnection, driven by parser
 * callbacks rather than a built tree. OnElementStart and OnElementEnd walk a small state machine
 * (multistatus, response, href/propstat, status, prop) kept in processedCount, while state.Flags
 * counts nesting depth so skipped subtrees and captured text elements unwind correctly. Text goes
 * into whichever buffer state.Extra points at. For a PROPFIND request five known properties are
 * gathered per propstat and passed to AddResource; otherwise each property's raw XML is rebuilt
 * through AppendChar and stored as a DavProperty, and the whole response is handed to OnProperty.
 * Namespace callbacks maintain the in-scope prefix lists used to rebuild that XML.
 */
using System;
using System.Collections;

namespace QuadeRix
{

    internal sealed class MultiStatusReader : XmlParser
    {

        /// <summary>
        /// Values stored in processedCount; each names the element the machine expects next, and an
        /// end tag seen at depth zero steps back one state.
        /// </summary>
        private const int WEBDAV_LOOKING_FOR_MULTI = 0;
        private const int WEBDAV_LOOKING_FOR_RESPONSE = 1;
        private const int WEBDAV_LOOKING_FOR_HREF_PROPSTAT = 2;
        private const int WEBDAV_LOOKING_FOR_STATUS = 3;
        private const int WEBDAV_LOOKING_FOR_PROP = 4;

        /// <summary>
        /// Receives the text of the current DAV:href; a new buffer is made for each response and
        /// dropped when the response ends.
        /// </summary>
        private TextBuffer3 href;
        /// <summary>
        /// Collects DAV:responsedescription text, which at the end of a propstat is passed into the
        /// reason phrase of a non-200 status.
        /// </summary>
        private TextBuffer3 statusBuf;
        /// <summary>
        /// Holds DAV:getcontentlength text for the current propstat in PROPFIND mode and is renewed
        /// after each propstat.
        /// </summary>
        private TextBuffer3 contentLength;
        /// <summary>
        /// Property count of the connection when the current propstat opened, so its status can be
        /// applied to the properties added since; -1 means no propstat is open.
        /// </summary>
        private int propNum;
        /// <summary>
        /// Rebuilt XML of the current response: the start tag is written here and AppendChar then
        /// feeds every parsed character in until the response closes.
        /// </summary>
        private ByteBuffer5 response;
        /// <summary>
        /// Attributes of the last element passed to buildXMLns, read back when a property element
        /// closes to form its value string.
        /// </summary>
        private ElementList unknownProps;
        private SegmentBuilder.MessageState state;

        /// <summary>
        /// Builds only events (no DOM) and starts every capture buffer empty so ToText calls at the
        /// end of a propstat succeed even when an element never appeared.
        /// </summary>
        internal MultiStatusReader(DavConnection connection, object context) : base(null, context)
        {
            href = new TextBuffer3();
            state.Primary = new TextBuffer3();
            statusBuf = new TextBuffer3();
            state.Secondary = new TextBuffer3();
            state.Tertiary = new TextBuffer3();
            contentLength = new TextBuffer3();
            scratchBuffer = new TextBuffer3();
            state.Quaternary = new TextBuffer3();
            processedCount = WEBDAV_LOOKING_FOR_MULTI;
            propNum = -1;
            state.Extras = new ElementList();
            state.Overflow = new ElementList();
            unknownProps = new ElementList();
            state.Options = connection;
            SetBuildDom(false);
            SetValidateElements(true);
        }

        /// <summary>
        /// Feeds each parsed character into the open property capture and the open response capture
        /// before normal handling, which is how raw XML of properties and responses is reproduced.
        /// </summary>
        protected internal override void AppendChar(char da)
        {
            if (state.Extended != null)
                state.Extended.AppendChar(da);

            if (response != null)
                response.AppendInt32(da);

            base.AppendChar(da);
        }

        /// <summary>
        /// Returns the in-scope namespace declarations followed by the current element's attributes
        /// as one string for a rebuilt start tag, and keeps a copy of those attributes in
        /// unknownProps as a side effect.
        /// </summary>
        private string buildXMLns()
        {

            TextBuffer3 attns = new TextBuffer3();

            // Extras and Overflow are read as parallel lists, prefix at index i pairing with uri
            // at index i; a failure on one pair only skips that pair.
            for (int i = 0; i < state.Extras.GetCount(); i++)
            {
                try
                {
                    attns.AppendString(" ").AppendString((string)state.Extras.GetAt(i)).AppendString("=\"").AppendString((string)state.Overflow.GetAt(i)).AppendString("\"");
                } catch (Exception)
                {

                }
            }
            for (int i = 0; i < attributes.GetCount(); i++)
            {
                PropertyEntry curAtt = (PropertyEntry)attributes.GetAt(i);
                try
                {
                    attns.AppendString(curAtt.GetKey()).AppendString("=\"").AppendString(curAtt.GetContent()).AppendString("\"");
                }
                catch (ConnectionException ex)
                {
                    this.ReportResult(ex);
                }
            }

            // unknownProps is replaced on every call, so at a property's end it holds the
            // attributes of that property element, since deeper elements never reach this method.
            unknownProps = (ElementList)CollectionFactory.CloneList<ArrayList>(attributes, 110, 'U');

            return attns.ToText();
        }

        public override void OnElementStart(string uri, string localname, string raw_name, bool atts)
        {
            // Text capture stops at every new start tag; only the branches below that open a text
            // element set a target again.
            state.Extra = null;

            // Inside a skipped or captured element, deeper start tags only raise the depth so the
            // matching end tags can be counted back down; the prop state tracks its own depth
            // below.
            if (state.Flags > 0 && processedCount != WEBDAV_LOOKING_FOR_PROP)
            {
                state.Flags++;
                return;
            }

            string name = PathAndCryptoSupport.JoinPaths<string, string>(uri, localname, 753, 726);

            switch (this.processedCount)
            {

                // Any root other than DAV:multistatus is skipped as a whole subtree.
                case WEBDAV_LOOKING_FOR_MULTI:
                    if (TextHelper2.Matches<string, string>(name, "DAV:multistatus", 102, 81))
                        this.processedCount = WEBDAV_LOOKING_FOR_RESPONSE;
                    else
                        state.Flags++;

                    break;

                case WEBDAV_LOOKING_FOR_RESPONSE:

                    if (TextHelper2.Matches<string, string>(name, "DAV:response", 371, 324))
                    {
                        this.processedCount = WEBDAV_LOOKING_FOR_HREF_PROPSTAT;
                        // Each response starts with an empty property list on the connection and a
                        // fresh href and response capture.
                        state.Options.ClearProperties();
                        response = new ByteBuffer5();
                        href = new TextBuffer3();
                        response.AppendText("<").AppendText(raw_name).AppendText(buildXMLns()).AppendText(">");
                    }
                    else
                        state.Flags++;

                    break;
                case WEBDAV_LOOKING_FOR_HREF_PROPSTAT:
                    // The href element is entered at depth one with its buffer as the text target,
                    // and its end tag only lowers the depth again.
                    if (TextHelper2.Matches<string, string>(name, "DAV:href", 244, 195))
                    {
                        state.Extra = href;
                        state.Flags++;
                    }
                    else if (TextHelper2.Matches<string, string>(name, "DAV:propstat", 781, 826))
                    {
                        this.processedCount = WEBDAV_LOOKING_FOR_STATUS;
                        // Remembers where this propstat's properties will begin, e.g. a count of 3
                        // means indices 3 onward belong to this propstat.
                        propNum = state.Options.GetPropertyCount();

                        state.Primary = new TextBuffer3();
                    }
                    else
                        state.Flags++;

                    break;
                case WEBDAV_LOOKING_FOR_STATUS:
                    // Status and responsedescription text are captured like href; DAV:prop
                    // switches to property mode without raising the depth.
                    if (TextHelper2.Matches<string, string>(name, "DAV:status", 192, 247))
                    {
                        state.Extra = state.Primary;
                        state.Flags++;
                    }
                    else if (TextHelper2.Matches<string, string>(name, "DAV:prop", 928, 919))
                        this.processedCount = WEBDAV_LOOKING_FOR_PROP;
                    else if (TextHelper2.Matches<string, string>(name, "DAV:responsedescription", 483, 468))
                    {
                        state.Extra = this.statusBuf;
                        state.Flags++;
                    }
                    else
                        state.Flags++;

                    break;
                case WEBDAV_LOOKING_FOR_PROP:
                    // Depth zero inside DAV:prop means this element is a property itself; deeper
                    // elements only raise the depth.
                    if (state.Flags == 0)
                    {
                        // PROPFIND mode captures text only for the five known properties; any
                        // other property gets no text target and is ignored.
                        if (state.Options.IsPropFindRequest)
                        {
                            if (TextHelper2.Matches<string, string>(name, "DAV:displayname", 200, 255))
                                state.Extra = new TextBuffer3(); // Display name
                            else if (TextHelper2.Matches<string, string>(name, "DAV:getcontentlanguage", 565, 514))
                                state.Extra = new TextBuffer3(); // Content-Language
                            else if (TextHelper2.Matches<string, string>(name, "DAV:getcontentlength", 770, 821))
                                state.Extra = new TextBuffer3(); // File size
                            else if (TextHelper2.Matches<string, string>(name, "DAV:getcontenttype", 710, 753))
                                state.Extra = new TextBuffer3(); // Content-Type
                            else if (TextHelper2.Matches<string, string>(name, "DAV:getlastmodified", 127, 72))
                                state.Extra = new TextBuffer3(); // Date/Time last modified
                        }
                        else
                        {
                            // Other modes start a raw-XML capture with the rebuilt start tag; when
                            // atts is true the tag is written self-closing.
                            state.Extended = new TextBuffer3();
                            state.Extended.AppendString("<").AppendString(raw_name).AppendString(buildXMLns()).AppendString(atts ? "/>" : ">");
                        }
                    }
                    state.Flags++;

                    break;
            }


            return;
        }

        public override void OnElementEnd(string uri, string localname, string raw_name, bool atts)
        {
            // Mirrors OnElementStart: end tags inside a skipped or text-captured element only
            // lower the depth.
            if (state.Flags > 0 && processedCount != WEBDAV_LOOKING_FOR_PROP)
            {
                state.Flags--;
                return;
            }

            switch (this.processedCount)
            {

                // Reached on the end tag of multistatus itself, returning the machine to its first
                // state.
                case WEBDAV_LOOKING_FOR_RESPONSE:
                    processedCount = WEBDAV_LOOKING_FOR_MULTI;
                    break;

                // The response has closed: outside PROPFIND mode the href and rebuilt response XML
                // are handed over together.
                case WEBDAV_LOOKING_FOR_HREF_PROPSTAT:
                    this.processedCount = WEBDAV_LOOKING_FOR_RESPONSE;

                    if (!state.Options.IsPropFindRequest)
                        state.Options.OnProperty(href.ToText(), response.ToText());

                    href = null;
                    response = null;

                    break;
                // The propstat has closed, so its gathered values or status are applied before all
                // per-propstat buffers are renewed.
                case WEBDAV_LOOKING_FOR_STATUS:
                    processedCount = WEBDAV_LOOKING_FOR_HREF_PROPSTAT;

                    // Called once per propstat, so a response with several propstats reports the
                    // same href several times.
                    if (state.Options.IsPropFindRequest)
                        state.Options.AddResource(href.ToText(), state.Secondary.ToText(), state.Tertiary.ToText(), contentLength.ToText(), scratchBuffer.ToText(), state.Quaternary.ToText());
                    else
                    {
                        try
                        {
                            // A status line such as "HTTP/1.1 404 Not Found" gives code "404" and
                            // reason "Not Found".
                            string code = ParseStatusCode(state.Primary.ToText());
                            string msg = ParseReasonPhrase(state.Primary.ToText());

                            if (!TextHelper2.Matches<string, string>(code, "200", 741, 722) && statusBuf.Capacity > 0)
                                msg = TransferPump.ReplaceText<string, string, string>(msg, ": ", statusBuf.ToText(), 'ȥ', 'Ȯ');

                            // Sets the reason phrase as category on each property this propstat
                            // added, e.g. propNum 3 with a count of 5 updates indices 3 and 4.
                            if (propNum > -1 && state.Primary.Capacity > 0)
                            {
                                for (int k = propNum; k < state.Options.GetPropertyCount(); k++)
                                {
                                    state.Options.GetDavProperty(k).SetCategory(msg);
                                }
                            }


                        }
                        catch (ConnectionException)
                        {
                        }
                    }

                    // Fresh buffers make sure values from one propstat never leak into the next.
                    state.Secondary = new TextBuffer3();
                    state.Tertiary = new TextBuffer3();
                    contentLength = new TextBuffer3();
                    scratchBuffer = new TextBuffer3();
                    state.Quaternary = new TextBuffer3();
                    propNum = -1;
                    state.Primary = new TextBuffer3();

                    break;
                case WEBDAV_LOOKING_FOR_PROP:
                    // Depth zero here is the end of DAV:prop itself, so the machine returns to the
                    // status state.
                    if (state.Flags == 0)
                    {
                        this.processedCount = WEBDAV_LOOKING_FOR_STATUS;
                    }
                    else
                    {
                        state.Flags--;
                        // Back at depth zero means the property element itself has just closed.
                        if (state.Flags == 0)
                        {
                            string name = PathAndCryptoSupport.JoinPaths<string, string>(uri, localname, 885, 850);
                            try
                            {
                                if (state.Options.IsPropFindRequest)
                                {
                                    // The buffer captured at the property's start is kept in the
                                    // slot for that property name.
                                    if (TextHelper2.Matches<string, string>(name, "DAV:displayname", 130, 181))
                                        state.Secondary = state.Extra;
                                    else if (TextHelper2.Matches<string, string>(name, "DAV:getcontentlanguage", 640, 695))
                                        state.Tertiary = state.Extra;
                                    else if (TextHelper2.Matches<string, string>(name, "DAV:getcontentlength", 850, 869))
                                        this.contentLength = state.Extra;
                                    else if (TextHelper2.Matches<string, string>(name, "DAV:getcontenttype", 882, 837))
                                        this.scratchBuffer = state.Extra;
                                    else if (TextHelper2.Matches<string, string>(name, "DAV:getlastmodified", 692, 643))
                                        state.Quaternary = state.Extra;
                                }
                                else
                                {
                                    // Grows the property list by one and fills the new last entry.
                                    int num = state.Options.GetPropertyCount();
                                    state.Options.SetPropertyCount(num + 1);

                                    DavProperty data = state.Options.GetDavProperty(num);

                                    string prefix = "";

                                    // Joins the property element's attributes as
                                    // prefix:key="value" pairs separated by spaces, then empties
                                    // the list.
                                    for (int k = 0; k < unknownProps.GetCount(); k++)
                                    {
                                        if (k > 0)
                                            prefix = PathAndCryptoSupport.JoinPaths<string, string>(prefix, " ", 892, 859);

                                        PropertyEntry att = (PropertyEntry)unknownProps.GetItem(k);
                                        prefix = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { prefix, att.GetPrefix(), ":", att.GetKey(), "=\"", att.GetContent(), "\"" }, 516, 571);
                                    }

                                    ListClearer.ClearList<ArrayList>(unknownProps, '\t', 'Z'); // clear

                                    // Namespace prefix is the part of the qualified name before
                                    // the first colon, e.g. "D" for "D:getetag", or empty when
                                    // there is no colon.
                                    string nsPrefix = ConnectionHandlerBase2.FindTextIndex<string, string>(raw_name, ":", 947, 987) >= 0 ? EncodingHelper.Substring(raw_name, 0, ConnectionHandlerBase2.FindTextIndex<string, string>(raw_name, ":", 376, 272)) : "";

                                    // Add name
                                    data.SetValue(prefix);
                                    data.SetName(localname);
                                    data.SetNamespace(getAtt(nsPrefix));

                                    //put in the actual XML - now strip off the outer element
                                    string xml = state.Extended.ToText();
                                    // Detail is the text between the first '>' and the last '<';
                                    // for a self-closing "<a/>" the last '<' is at 0, so no detail
                                    // is set.
                                    int startElement = ConnectionHandlerBase2.FindTextIndex<string, string>(xml, ">", 276, 380) + 1;
                                    int endElement = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(xml, "<", 385, 'Ǻ');
                                    if ((startElement > 0) && (endElement > startElement))
                                    {
                                        data.SetDetail(EncodingHelper.Substring(xml, startElement, endElement));
                                    }

                                    // Ends the raw capture so later characters no longer go into
                                    // this property.
                                    state.Extended = null;

                                }
                            } catch (ConnectionException)
                            {
                            }
                        }
                    }
                    break;
            }

            return;
        }

        /// <summary>
        /// Resolves an entity reference into r: the five predefined XML entities and a numeric
        /// form; anything left unresolved is written back as "&amp;name;".
        /// </summary>
        public override void OnPiData(string entity, TextBuffer3 r)
        {

            r.SetCapacity(0);

            if (TextHelper2.Matches<string, string>(entity, "lt", 21, 34))
                r.AppendString("<");
            else if (TextHelper2.Matches<string, string>(entity, "gt", 686, 665))
                r.AppendString(">");
            else if (TextHelper2.Matches<string, string>(entity, "amp", 725, 738))
                r.AppendString("&");
            else if (TextHelper2.Matches<string, string>(entity, "apos", 349, 362))
                r.AppendString("\'");
            else if (TextHelper2.Matches<string, string>(entity, "quot", 821, 770))
                r.AppendString("\"");
            else if (TextHelper2.Matches<string, string>(entity, "#", 374, 334))
            {
                try
                {
                    // Parses the text after the first character as a number and appends it as one
                    // character; a parse failure leaves r empty.
                    char c = (char)NumberParser.ParseIntValue<string>(EncodingHelper.SubstringFrom(entity, 1), 6, 87);
                    r.AppendChar(c);
                }
                catch (Exception)
                {
                }
            }
            // Capacity stands for the length here, since r was reset to zero at the start; e.g.
            // entity "foo" comes back as "&foo;".
            if (r.Capacity == 0)
                r.AppendString("&" + entity + ";");
        }

        /// <summary>
        /// Finds the namespace URI stored for a prefix in the connection's namespace list, or an
        /// empty string when the prefix is unknown.
        /// </summary>
        private string getAtt(string prefix)
        {
            for (int k = 0; k < state.Options.GetNamespaceList().GetCount(); k++)
            {
                XmlAttribute att = (XmlAttribute)state.Options.GetNamespaceList().GetItem(k);
                if (TextHelper2.Matches<string, string>(att.GetName(), prefix, 458, 509))
                    return att.GetValue();
            }

            return "";
        }

        /// <summary>
        /// Returns the second whitespace-separated token of a status line, falling back to "200" if
        /// tokenizing throws.
        /// </summary>
        protected internal string ParseStatusCode(string s)
        {
            StringTokenizer2 tokenizer = new StringTokenizer2(s);
            string result;

            try
            {
                tokenizer.NextToken();
                result = tokenizer.NextToken();
            }
            catch (Exception)
            {
                result = "200";
            }

            return result;
        }

        /// <summary>
        /// Returns the text that follows the status code, e.g. "HTTP/1.1 404 Not Found": "404" is
        /// found at 9, plus length 3 plus one gives 13, "Not Found"; if tokenizing throws, "OK" is
        /// returned.
        /// </summary>
        protected internal string ParseReasonPhrase(string s)
        {
            StringTokenizer2 tokenizer = new StringTokenizer2(s);
            string result;

            try
            {
                tokenizer.NextToken();
                string code = tokenizer.NextToken();
                result = EncodingHelper.SubstringFrom(s, ConnectionHandlerBase2.FindTextIndex<string, string>(s, code, 240, 152) + EncodeStream.GetStringLength<string>(code, 134, 177) + 1);
            }
            catch (Exception)
            {
                result = "OK";
            }

            return result;
        }


        /// <summary>
        /// Records a namespace declaration twice: once in the connection's list, kept unique by
        /// URI, and once in the in-scope prefix lists that buildXMLns writes out.
        /// </summary>
        public override void OnNamespace(string prefix, string uri)
        {
            ElementList innerTable = state.Options.GetNamespaceList();
            bool found = false;
            for (int t = 0; t < innerTable.GetCount(); t++)
            {
                if (TextHelper2.Matches<string, string>(((XmlAttribute)innerTable.GetItem(t)).GetValue(), uri, 929, 918))
                    found = true;
            }
            if (!found)
                SessionHandler.CollectState<ArrayList, object>(state.Options.GetNamespaceList(), new XmlAttribute(uri, prefix), 126, 27);

            int re2 = ListIndexer.IndexOf<object, ArrayList>(state.Extras, prefix, 252, '¢');
            if (re2 < 0)
            {
                state.Extras.AddItem(prefix);
                state.Overflow.AddItem(uri);
            }
            else
            {
                state.Overflow.InsertBefore(uri, re2);
            }
        }

        /// <summary>
        /// Removes the prefix and the URI at the same index so both lists stay paired once the
        /// prefix goes out of scope.
        /// </summary>
        public override void OnPrefixEnd(string prefix)
        {
            int index = ListIndexer.IndexOf<object, ArrayList>(state.Extras, prefix, 64, '\u001E');
            if (index > -1)
            {
                state.Extras.RemoveAtIndex(index);
                state.Overflow.RemoveAtIndex(index);
            }
        }

        /// <summary>
        /// Text outside any captured element is dropped because state.Extra is null there.
        /// </summary>
        public override void OnCharacterData(string content)
        {
            if (state.Extra != null)
                state.Extra.AppendString(content);
        }

        /// <summary>
        /// CDATA content is handed in through this callback and goes to the same capture target as
        /// plain text.
        /// </summary>
        public override void OnDocType(string name, string value)
        {
            if (state.Extra != null && TextHelper2.Matches<string, string>(name, "CDATA", 32, 23))
                state.Extra.AppendString(value);
        }
    }

}
