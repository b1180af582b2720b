/*
 * Turns one feed item's stored values into an RSS `<item>`, an Atom `<entry>`, or, when
 * useSubtitle is set, bare channel-level elements with no wrapper. ToXml is the entry point: it
 * clears the body buffer, runs WriteElements, then wraps the body in a start tag that carries
 * every namespace declaration gathered during that run. For Atom, WriteElements first copies rss:
 * values into an atom: table held in state.Source. For RSS, it writes rss: values directly. Any
 * other prefix is written as a custom element and also added as a name/value row to an HTML table
 * kept in state.Label. The *Written flags record which key elements were emitted, so fallbacks at
 * the end (summary description, hashed guid or id, updated, xhtml content) fill only the gaps;
 * ToXml never resets these flags, state.Label or state.Owner, so a second call on one instance
 * carries them forward.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

namespace QuadeRix
{
    /// <summary>
    /// Converts the values of a single feed item into RSS or Atom XML.
    /// </summary>
    internal sealed class FeedEntryConverter
    {
        /// <summary>
        /// Declaration text for the x prefix; WriteElements gives that prefix to any name with no
        /// colon, and builds the same namespace form per prefix when a prefix has no known
        /// declaration.
        /// </summary>
        public const string AnonymousXmlnsDecl = "xmlns:x=\"http://www.feedhost.example/ns?ops/v2/anonymous/\"";

        /// <summary>
        /// Source table for the item, queried by patterns such as "atom:*" and "rss:*", with
        /// attributes addressed as element@attribute.
        /// </summary>
        private ChannelInfo item;
        /// <summary>
        /// Declarations already in scope per prefix; a prefix whose known declaration matches the
        /// newly built one is not redeclared on this element.
        /// </summary>
        private ObjectTable knownNamespaces;
        /// <summary>
        /// Set when a description, content or subtitle has been written; together with idWritten,
        /// titleWritten and updatedWritten it controls which fallbacks WriteElements adds at its
        /// end.
        /// </summary>
        public bool contentWritten;
        public bool idWritten;
        public bool titleWritten;
        public bool updatedWritten;
        /// <summary>
        /// When false, an RSS item with custom elements gets no generated description built from
        /// the summary table.
        /// </summary>
        public bool summaryEnabled = true;
        /// <summary>
        /// When false, no SHA-1-based guid (RSS) or id (Atom) is generated for an item that lacks
        /// one.
        /// </summary>
        public bool generateIds = true;
        /// <summary>
        /// True selects Atom output (an `&lt;entry&gt;` built from atom: values); false selects an
        /// RSS `&lt;item&gt;`.
        /// </summary>
        public bool outputAsItem;
        /// <summary>
        /// Channel mode: no wrapper element is written, description maps to subtitle instead of
        /// content, and WriteRssElement uses the channel element names.
        /// </summary>
        public bool useSubtitle;
        /// <summary>
        /// Builds the xmlns declaration text for a prefix and namespace URI.
        /// </summary>
        private NamespaceDeclaration namespaceBuilder;
        /// <summary>
        /// Body buffer that every Write method appends to; ToXml replaces it on each call.
        /// </summary>
        private TextBuilder output;
        /// <summary>
        /// Wraps custom elements in `&lt;content type="application/xml"&gt;&lt;m:properties&gt;`
        /// and binds every custom prefix to the data-services namespace.
        /// </summary>
        public bool emitDataServices;
        /// <summary>
        /// Has effect only together with emitDataServices, adding the m and default Atom
        /// declarations to the start tag.
        /// </summary>
        public bool includeMetadata;
        /// <summary>
        /// Shared working state: Label accumulates the HTML summary table, Owner maps each prefix
        /// to its declaration, and Source holds the atom: values used for Atom output.
        /// </summary>
        private EdiSink.SinkState state;

        internal FeedEntryConverter(ObjectTable namespaces, bool useSubtitle, ChannelInfo item)
        {
            // The table starts with its header row; AppendSummaryRow adds rows, and `</table>` is
            // added later only where the table is actually written out.
            state.Label = "<table><tr><th>Name</th><th>Value</th></tr>";
            state.Owner = new ObjectTable();
            namespaceBuilder = new NamespaceDeclaration();
            output = new TextBuilder();
            knownNamespaces = namespaces;
            this.useSubtitle = useSubtitle;
            this.item = item;
            // Stays empty until MapRssToAtom replaces it, so WriteAtomElement finds nothing in RSS
            // mode.
            state.Source = new ChannelInfo();
        }

        /// <summary>
        /// Builds state.Source by copying every atom: value first and then filling still-empty atom
        /// names from rss: values. Because of that order, an explicit atom value always wins over
        /// the rss one. Each rss name is handled inside a try block whose catch swallows any
        /// exception, so a bad value skips only that name.
        /// </summary>
        private void MapRssToAtom()
        {
            UntypedList names = item.FindChildren("atom:*", false) as UntypedList;
            state.Source = new ChannelInfo();
            for (int index = 0; index < names.CountItems(); index++)
            {
                string name = (string)names.GetAt(index);
                state.Source.SetAttributeValues(name, item.FindValues(name, false) as UntypedList);
            }

            names = item.FindChildren("rss:*", false) as UntypedList;
            for (int index = 0; index < names.CountItems(); index++)
            {
                try
                {
                    string name = (string)names.GetAt(index);
                    UntypedList values = item.FindValues(name, false) as UntypedList;
                    // Drops the leading rss: so the rest can be compared with bare RSS element
                    // names such as title or guid.
                    string localName = TextCodec.TailOfString(name, EncodeStream.GetStringLength<string>("rss:", 870, 849));
                    if (TextHelper2.Matches<string, string>(localName, "title", 522, 573))
                    {
                        if (state.Source.FindValues("atom:title", false) == null)
                            state.Source.SetAttributeValues("atom:title", values);
                    }
                    else if (TextHelper2.Matches<string, string>(localName, "description", 898, 949))
                    {
                        // An item's description becomes Atom content; in channel mode it becomes
                        // the subtitle instead.
                        if (!useSubtitle)
                        {
                            if (state.Source.FindValues("atom:content", false) == null)
                                state.Source.SetAttributeValues("atom:content", values);
                        }
                        else
                        {
                            if (state.Source.FindValues("atom:subtitle", false) == null)
                                state.Source.SetAttributeValues("atom:subtitle", values);
                        }
                    }
                    else if (TextHelper2.Matches<string, string>(localName, "guid", 808, 799))
                    {
                        if (state.Source.FindValues("atom:id", false) == null)
                            state.Source.SetAttributeValues("atom:id", values);
                    }
                    else if (TextHelper2.Matches<string, string>(localName, "pubdate", 290, 277))
                    {
                        // Only the first pubdate value is used, converted by ToAtomDate to the
                        // date form Atom needs.
                        if (state.Source.FindValues("atom:updated", false) == null)
                            state.Source.AddAttribute("atom:updated", ToAtomDate((string)values.GetAt(0)));
                    }
                    else if (TextHelper2.Matches<string, string>(localName, "link", 994, 981))
                    {
                        // Links are mapped only when the item has no atom link href of its own.
                        // Each rss link becomes an alternate link, and each enclosure url is
                        // appended to the same href/rel lists, so an index in those lists refers
                        // to the same link in WriteLinks.
                        if (state.Source.FindValues("atom:link@href", false) == null)
                        {
                            for (int link = 0; link < values.CountItems(); link++)
                            {
                                string href = (string)values.GetAt(link);
                                state.Source.SetAttribute("atom:link@href", href);
                                state.Source.SetAttribute("atom:link@rel", "alternate");
                            }

                            UntypedList enclosures = item.FindValues("rss:enclosure@url", false) as UntypedList;
                            if (enclosures != null)
                            {
                                for (int enclosure = 0; enclosure < enclosures.CountItems(); enclosure++)
                                {
                                    string href = (string)enclosures.GetAt(enclosure);
                                    state.Source.SetAttribute("atom:link@href", href);
                                    state.Source.SetAttribute("atom:link@rel", "enclosure");
                                    // Lengths are read by 1-based position, so the first enclosure
                                    // uses position 1.
                                    string length = (string)item.GetValueAt("rss:enclosure@length", enclosure + 1);
                                    // The length key is built from "atom:link@length#" and the
                                    // href count just after appending, tying the length to this
                                    // link's position; with one alternate link and one enclosure,
                                    // the count is 2.
                                    state.Source.AddAttribute(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("atom:link@length#", (object)(state.Source.FindValues("atom:link@href", false) as UntypedList).CountItems(), 863, 850), length);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Adds one table row per value of the named field to state.Label, escaping both name and
        /// value. The finished table serves as the generated description or xhtml content, and it
        /// is also the input hashed for generated ids.
        /// </summary>
        private void AppendSummaryRow(string name)
        {
            UntypedList values = item.FindValues(name, false) as UntypedList;
            for (int index = 0; index < values.CountItems(); index++)
            {
                string value = (string)values.GetAt(index);
                state.Label = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { state.Label, "<tr><td>", RsbUtilities.EscapeXml(name), "</td><td>", RsbUtilities.EscapeXml(value), "</td></tr>" }, 235, 212);
            }
        }

        /// <summary>
        /// Writes one category element per value. Term, scheme and label are parallel lists matched
        /// by position, so the nth term belongs to the nth category. A missing term becomes
        /// "undefined", while scheme and label are written only when a value exists at that index.
        /// </summary>
        private void WriteCategories(string name)
        {
            string element = PathAndCryptoSupport.JoinPaths<string, string>("atom:", name, 433, 406);
            UntypedList values = state.Source.FindValues(element, false) as UntypedList;
            UntypedList terms = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "@term", 688, 663), false) as UntypedList;
            UntypedList schemes = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "@scheme", 509, 474), false) as UntypedList;
            UntypedList labels = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "@label", 788, 819), false) as UntypedList;
            for (int index = 0; index < values.CountItems(); index++)
            {
                string term = "undefined";
                // The element text is escaped before any attribute is written.
                string text = RsbUtilities.EscapeXml((string)values.GetAt(index));
                if (!(terms == null || terms.CountItems() <= index || terms.GetAt(index) == null))
                    term = (string)terms.GetAt(index);
                output.Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "<", name, " term=\"", RsbUtilities.EscapeXml(term), "\" " }, 741, 730));
                if (!(schemes == null || schemes.CountItems() <= index || schemes.GetAt(index) == null))
                    output.Append(TransferPump.ReplaceText<string, string, string>(" scheme=\"", RsbUtilities.EscapeXml((string)schemes.GetAt(index)), "\" ", 'Ű', 'Ż'));
                if (!(labels == null || labels.CountItems() <= index || labels.GetAt(index) == null))
                    output.Append(TransferPump.ReplaceText<string, string, string>(" label=\"", RsbUtilities.EscapeXml((string)labels.GetAt(index)), "\" ", '\u008A', '\u0081'));
                output.Append(">");
                output.Append(text);
                output.Append("</" + name + ">");
            }
        }

        /// <summary>
        /// Writes one atom: value as Atom XML, chosen by its local name, and sets the matching
        /// flag. For id and updated only the first value is read; a name with no stored values
        /// writes nothing.
        /// </summary>
        private void WriteAtomElement(string name)
        {
            UntypedList values = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>("atom:", name, 208, 247), false) as UntypedList;
            if (values == null)
                return;

            string value = (string)values.GetAt(0);
            // Content and subtitle depend on useSubtitle, so at most one of them is written for a
            // given mode.
            if (TextHelper2.Matches<string, string>(name, "content", 357, 338) && !useSubtitle)
            {
                WriteTextConstruct("content");
                contentWritten = true;
            }
            else if (TextHelper2.Matches<string, string>(name, "subtitle", 455, 496) && useSubtitle)
            {
                WriteTextConstruct("subtitle");
                contentWritten = true;
            }
            else if (TextHelper2.Matches<string, string>(name, "id", 663, 672) && !useSubtitle)
            {
                if (!TextHelper2.Matches<string, string>(value, "http://", 935, 927))
                    value = PathAndCryptoSupport.JoinPaths<string, string>("http://www.feedhost.example/", value, 26, 61);
                WriteEscapedElement("id", value, null, null);
                idWritten = true;
            }
            else if (TextHelper2.Matches<string, string>(name, "author_name", 299, 284))
            {
                // The author_name key triggers all author output; uri and email values are picked
                // up inside WritePersons rather than through their own keys.
                WritePersons("author");
            }
            else if (TextHelper2.Matches<string, string>(name, "title", 42, 29))
            {
                WriteTextConstruct("title");
                titleWritten = true;
            }
            else if (TextHelper2.Matches<string, string>(name, "category", 982, 993))
            {
                WriteCategories("category");
            }
            else if (TextHelper2.Matches<string, string>(name, "contributor_name", 227, 212))
            {
                WritePersons("contributor");
            }
            else if (TextHelper2.Matches<string, string>(name, "link@href", 232, 223))
            {
                // Only the link@href key writes links, so rel, type and other link attributes
                // reach the output through WriteLinks, never on their own.
                WriteLinks("link");
            }
            else if (name.Equals("updated"))
            {
                WriteEscapedElement("updated", value, null, null);
                updatedWritten = true;
            }
        }

        // An RSS date (RFC 822) read as a date is written in the RFC 3339 form Atom requires;
        // other text is kept as it is.
        private static string ToAtomDate(string value)
        {
            DateTimeOffset parsed;
            // Text with no offset is read as UTC; a parsed date is shifted to UTC before
            // formatting, so the result always ends in Z.
            if (DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out parsed))
                return parsed.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>
        /// Writes one empty link element per href. Rel, type, hreflang, title and length are
        /// parallel lists read at the same index, and each is written only when present; length is
        /// also skipped when its value is empty text.
        /// </summary>
        private void WriteLinks(string name)
        {
            string element = PathAndCryptoSupport.JoinPaths<string, string>("atom:", name, 965, 994);
            UntypedList hrefs = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "@href", 439, 400), false) as UntypedList;
            UntypedList rels = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "@rel", 759, 720), false) as UntypedList;
            UntypedList types = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "@type", 235, 204), false) as UntypedList;
            UntypedList hreflangs = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "@hreflang", 1020, 987), false) as UntypedList;
            UntypedList titles = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "@title", 847, 872), false) as UntypedList;
            UntypedList lengths = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "@length", 942, 905), false) as UntypedList;
            for (int index = 0; index < hrefs.CountItems(); index++)
            {
                output.Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "<", name, " href=\"", RsbUtilities.EscapeXml((string)hrefs.GetAt(index)), "\" " }, 537, 550));
                if (!(rels == null || rels.CountItems() <= index || rels.GetAt(index) == null))
                    output.Append(TransferPump.ReplaceText<string, string, string>(" rel=\"", RsbUtilities.EscapeXml((string)rels.GetAt(index)), "\" ", 'Ǯ', 'ǥ'));
                if (!(types == null || types.CountItems() <= index || types.GetAt(index) == null))
                    output.Append(TransferPump.ReplaceText<string, string, string>(" type=\"", RsbUtilities.EscapeXml((string)types.GetAt(index)), "\" ", 'đ', 'Ě'));
                if (!(hreflangs == null || hreflangs.CountItems() <= index || hreflangs.GetAt(index) == null))
                    output.Append(TransferPump.ReplaceText<string, string, string>(" hreflang=\"", RsbUtilities.EscapeXml((string)hreflangs.GetAt(index)), "\" ", 'ǟ', 'ǔ'));
                if (!(titles == null || titles.CountItems() <= index || titles.GetAt(index) == null))
                    output.Append(TransferPump.ReplaceText<string, string, string>(" title=\"", RsbUtilities.EscapeXml((string)titles.GetAt(index)), "\" ", '®', '¥'));
                if (!(lengths == null || lengths.CountItems() <= index || lengths.GetAt(index) == null || "".Equals(lengths.GetAt(index))))
                    output.Append(" length=\"" + RsbUtilities.EscapeXml((string)lengths.GetAt(index)) + "\" ");
                output.Append("/>");
            }
        }

        /// <summary>
        /// Writes one person element per name value, with uri and email nested inside when a value
        /// exists at the same index.
        /// </summary>
        private void WritePersons(string name)
        {
            string element = PathAndCryptoSupport.JoinPaths<string, string>("atom:", name, 774, 801);
            UntypedList names = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "_name", 41, 14), false) as UntypedList;
            UntypedList uris = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "_uri", 385, 422), false) as UntypedList;
            UntypedList emails = state.Source.FindValues(PathAndCryptoSupport.JoinPaths<string, string>(element, "_email", 60, 27), false) as UntypedList;
            for (int index = 0; index < names.CountItems(); index++)
            {
                output.Append(TransferPump.ReplaceText<string, string, string>("<", name, ">", 'ī', 'Ġ'));
                output.Append(TransferPump.ReplaceText<string, string, string>("<name>", RsbUtilities.EscapeXml((string)names.GetAt(index)), "</name>", '¿', '´'));
                if (!(uris == null || uris.CountItems() <= index || uris.GetAt(index) == null))
                    output.Append(TransferPump.ReplaceText<string, string, string>("<uri>", RsbUtilities.EscapeXml((string)uris.GetAt(index)), "</uri>", 'ƃ', 'ƈ'));
                if (!(emails == null || emails.CountItems() <= index || emails.GetAt(index) == null))
                    output.Append(TransferPump.ReplaceText<string, string, string>("<email>", RsbUtilities.EscapeXml((string)emails.GetAt(index)), "</email>", '͉', '͂'));
                output.Append("</" + name + ">");
            }
        }

        /// <summary>
        /// Writes a text construct from the first value, addressed by the "#1" suffix. The type
        /// defaults to html, and the text is escaped unless the type matches xhtml, in which case
        /// the markup is inserted as is.
        /// </summary>
        private void WriteTextConstruct(string name)
        {
            string element = PathAndCryptoSupport.JoinPaths<string, string>("atom:", name, 356, 323);
            string text = state.Source.ResolveAttribute(element + "#1", false);
            string type = state.Source.ResolveAttribute(PathAndCryptoSupport.JoinPaths<string, string>(element, "@type", 290, 261), false);
            if (type == null)
                type = "html";
            if (!TextHelper2.Matches<string, string>(type, "xhtml", 354, 341))
                text = RsbUtilities.EscapeXml(text);
            output.Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "<", name, " type=\"", RsbUtilities.EscapeXml(type), "\">" }, 568, 519));
            output.Append(text);
            output.Append("</" + name + ">");
        }

        /// <summary>
        /// Builds the item body in a fixed order: Atom values (Atom mode only), then rss: and
        /// custom values from the item, then the fallbacks. The fallback checks depend on the flags
        /// and state.Label set by the earlier steps.
        /// </summary>
        private void WriteElements()
        {
            // Names come from the item itself, not from state.Source, so rss: names still appear
            // here even in Atom mode.
            UntypedList names = item.FindChildren(null, false) as UntypedList;
            if (outputAsItem)
            {
                MapRssToAtom();
                UntypedList atomNames = state.Source.FindChildren(null, false) as UntypedList;
                for (int index = 0; index < atomNames.CountItems(); index++)
                {
                    // Strips the atom: prefix so WriteAtomElement can dispatch on the bare name.
                    string localName = OpmlReader.SliceFrom<string>((string)atomNames.PeekAt(index), EncodeStream.GetStringLength<string>("atom:", 676, 659), 267, 261);
                    WriteAtomElement(localName);
                }
            }

            bool hasCustomElements = false;
            if (names != null)
            {
                // Sorting fixes the element order and the order of rows in the summary table, so
                // the same values always give the same table and therefore the same hash.
                BlockWriter.SortList<ArrayList>(names, 26, 46);
                if (emitDataServices)
                {
                    output.Append("<content type=\"application/xml\">\n");
                    output.Append("\t\t<m:properties>\n");
                }
                for (int index = 0; index < names.CountItems(); index++)
                {
                    string fullName = (string)names.GetAt(index);
                    string prefix = null;
                    string localName = null;
                    // Splits at the first colon; a name with no colon is treated as belonging to
                    // the x prefix.
                    int colon = SocketSupport.IndexOfChar<string>(fullName, ':', 532, 594);
                    if (colon != -1)
                    {
                        prefix = TextCodec.Substring(fullName, 0, colon);
                        localName = TextCodec.TailOfString(fullName, colon + 1);
                    }
                    else
                    {
                        prefix = "x";
                        localName = fullName;
                    }

                    if (prefix == null)
                        continue;

                    // In RSS mode rss: values are written directly; in Atom mode they were already
                    // mapped by MapRssToAtom, so they are skipped here.
                    if (TextHelper2.Matches<string, string>(prefix, "rss", 65, 118))
                    {
                        if (!outputAsItem)
                            WriteRssElement(localName);
                        continue;
                    }

                    // atom: names are written only through state.Source; here they are always
                    // skipped.
                    if (TextHelper2.Matches<string, string>(prefix, "atom", 570, 525))
                        continue;

                    hasCustomElements = true;
                    string declaration = "";
                    // With data services enabled, every custom prefix is bound to the
                    // data-services namespace instead of the item's own namespace for that prefix.
                    if (emitDataServices)
                        declaration = namespaceBuilder.BuildDeclaration(prefix, "http://schemas.microsoft.com/ado/2007/08/dataservices");
                    else
                        declaration = namespaceBuilder.BuildDeclaration(prefix, item.GetCustomAttribute(prefix));
                    // The summary row is added before the @ check, so attribute-form names also
                    // appear in the table.
                    AppendSummaryRow(fullName);
                    // The declaration is stored unless the known table already holds an identical
                    // one for this prefix. Owner is keyed by prefix, so a repeated prefix
                    // overwrites its earlier entry. When no declaration could be built, a fallback
                    // declaration for the prefix is used.
                    if (!(knownNamespaces != null && knownNamespaces.Get(prefix) != null && TextHelper2.Matches<string, string>((string)knownNamespaces.Get(prefix), declaration, 479, 488)))
                    {
                        if (declaration != null)
                            state.Owner.Set(prefix, declaration);
                        else
                            state.Owner.Set(prefix, TransferPump.ReplaceText<string, string, string>("xmlns:", prefix, "=\"http://www.feedhost.example/ns?ops/v2/anonymous/\"", 'ά', 'Χ'));
                    }
                    // Names containing @ are attributes: they add a summary row and a namespace
                    // but no element of their own.
                    if (SocketSupport.IndexOfChar<string>(fullName, '@', 581, 515) == -1)
                    {
                        UntypedList values = item.FindValues(fullName, false) as UntypedList;
                        for (int valueIndex = 0; valueIndex < values.CountItems(); valueIndex++)
                        {
                            string value = (string)values.GetAt(valueIndex);
                            // One element is written per value, named prefix:localName.
                            WriteEscapedElement(TransferPump.ReplaceText<string, string, string>(prefix, ":", localName, '9', '2'), value, null, null);
                        }
                    }
                }
                if (emitDataServices)
                {
                    output.Append("\t\t</m:properties>\n");
                    output.Append("</content>\n");
                }
            }

            // A summary description is written only for an RSS item with custom elements, no
            // description of its own and summaries enabled. Closing the table here also changes
            // state.Label, which feeds the guid hash below.
            if (!(contentWritten || useSubtitle || outputAsItem || !hasCustomElements || !summaryEnabled))
            {
                state.Label = PathAndCryptoSupport.JoinPaths<string, string>(state.Label, "</table>", 29, 58);
                // The HTML table is escaped, so it is stored as text inside the description.
                WriteElement("description", state.Label, true, null, null);
            }

            // A generated guid is written only for an RSS item that has custom elements and no
            // guid. It is the encoded SHA-1 of state.Label, so identical values give an identical
            // guid; isPermaLink is false because it is not a URL.
            if (!(idWritten || !generateIds || !hasCustomElements || outputAsItem))
            {
                byte[] hash = HashComputer.C<HashAlgorithm>(new Sha1HashAlgorithm(), PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(RsaKeyBase2.GetEncoding(488, 'ƚ'), state.Label, 477, 'Ƙ'), 198, 147) as byte[];
                WriteEscapedElement("guid", MelmeTro.OftpportOps.SendEndResponse.EncodeData(hash, 'ˀ', 684), new string[] { "isPermaLink" }, new string[] { "false" });
            }

            if (outputAsItem)
            {
                // An Atom entry without custom elements gets fixed text in place of the empty
                // table; that text is what gets hashed for the id and shown as content.
                if (!hasCustomElements)
                    state.Label = "ATOM Feed generated by <i>MelmeTro - http://www.feedhost.example</i>";

                // Unlike the RSS guid, an Atom id is generated even without custom elements,
                // formed from the base URL plus the encoded hash.
                if (!(idWritten || !generateIds))
                {
                    byte[] hash = HashComputer.C<HashAlgorithm>(new Sha1HashAlgorithm(), PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(RsaKeyBase2.GetEncoding(540, 'ɮ'), state.Label, 550, 'ɣ'), 990, 907) as byte[];
                    WriteEscapedElement("id", "http://www.feedhost.example/" + MelmeTro.OftpportOps.SendEndResponse.EncodeData(hash, 'Ͽ', 915), null, null);
                }

                // The updated element falls back to the current timestamp.
                if (!updatedWritten)
                    WriteEscapedElement("updated", RsbUtilities.GetCurrentTimestamp() as string, null, null);

                // In Atom mode the table is never closed at the description step, so `</table>` is
                // appended here only when custom elements opened rows in it.
                if (!(contentWritten || emitDataServices))
                {
                    output.Append("<content type='xhtml'>");
                    output.Append("<div xmlns=\"http://www.w3.org/1999/xhtml\">" + state.Label + (hasCustomElements ? "</table>" : "") + "</div>");
                    output.Append("</content>");
                }
            }
        }

        /// <summary>
        /// Writes one rss: value as RSS XML. Channel mode and item mode each recognise their own
        /// element names; anything neither branch handles falls through to the shared category and
        /// image handling, and all other names are dropped. Most elements use only the first value.
        /// </summary>
        private void WriteRssElement(string name)
        {
            UntypedList values = item.FindValues(PathAndCryptoSupport.JoinPaths<string, string>("rss:", name, 875, 844), false) as UntypedList;
            string value = (string)values.GetAt(0);
            bool handled = true;
            string[] attributeNames;
            string[] attributeValues;

            if (useSubtitle)
            {
                if (TextHelper2.Matches<string, string>(name, "title", 594, 613) || TextHelper2.Matches<string, string>(name, "link", 409, 430) || TextHelper2.Matches<string, string>(name, "generator", 900, 947) || TextHelper2.Matches<string, string>(name, "language", 674, 661) || TextHelper2.Matches<string, string>(name, "copyright", 85, 98) || TextHelper2.Matches<string, string>(name, "ttl", 240, 199))
                {
                    WriteEscapedElement(name, value, null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "description", 582, 625))
                {
                    // If the item has a _cdata_description entry, the description is written
                    // unescaped inside CDATA instead of being escaped.
                    bool escape = item.FindValues("_cdata_description", true) == null;
                    WriteElement("description", value, escape, null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "managingeditor", 758, 705))
                {
                    WriteEscapedElement("managingEditor", value, null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "webmaster", 821, 770))
                {
                    WriteEscapedElement("webMaster", value, null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "pubdate", 409, 430))
                {
                    WriteEscapedElement("pubDate", value, null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "lastbuilddate", 484, 467))
                {
                    WriteEscapedElement("lastBuildDate", value, null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "textinput", 947, 900))
                {
                    WriteEscapedElement("textInput", value, null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "skiphours", 818, 773))
                {
                    WriteEscapedElement("skipHours", value, null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "skipdays", 563, 516))
                {
                    WriteEscapedElement("skipDays", value, null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "docs", 616, 607))
                {
                    // The docs element always gets a fixed URL, whatever the stored value.
                    WriteEscapedElement("docs", "http://blogs.law.harvard.edu/tech/rss", null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "cloud@port", 716, 763))
                {
                    // The cloud@port key writes the whole cloud element. Its five attributes are
                    // read from separate keys, and any with no value are left out by WriteElement;
                    // the empty body makes the element self-closing.
                    attributeNames = new string[] { "domain", "port", "path", "registerProcedure", "protocol" };
                    attributeValues = new string[5];
                    attributeValues[0] = item.ResolveAttribute("rss:cloud@domain", false);
                    attributeValues[1] = item.ResolveAttribute("rss:cloud@port", false);
                    attributeValues[2] = item.ResolveAttribute("rss:cloud@path", false);
                    attributeValues[3] = item.ResolveAttribute("rss:cloud@registerprocedure", false);
                    attributeValues[4] = item.ResolveAttribute("rss:cloud@protocol", false);
                    WriteEscapedElement("cloud", "", attributeNames, attributeValues);
                }
                else
                {
                    handled = false;
                }
            }
            else
            {
                if (TextHelper2.Matches<string, string>(name, "link", 11, 60) || TextHelper2.Matches<string, string>(name, "comments", 998, 977) || TextHelper2.Matches<string, string>(name, "author", 606, 617))
                {
                    WriteEscapedElement(name, value, null, null);
                }
                else if (TextHelper2.Matches<string, string>(name, "title", 101, 82))
                {
                    WriteEscapedElement(name, value, null, null);
                    titleWritten = true;
                }
                else if (TextHelper2.Matches<string, string>(name, "description", 522, 573))
                {
                    bool escape = item.FindValues("_cdata_description", true) == null;
                    WriteElement("description", value, escape, null, null);
                    contentWritten = true;
                }
                else if (TextHelper2.Matches<string, string>(name, "source", 725, 738))
                {
                    attributeNames = new string[] { "url" };
                    attributeValues = new string[1];
                    attributeValues[0] = item.ResolveAttribute("rss:source@url", false);
                    // A source element is written only when its url attribute exists.
                    if (attributeValues[0] != null)
                        WriteEscapedElement(name, value, attributeNames, attributeValues);
                }
                else if (TextHelper2.Matches<string, string>(name, "enclosure@url", 995, 980))
                {
                    attributeNames = new string[] { "length", "type", "url" };
                    attributeValues = new string[3];
                    UntypedList lengths = item.FindValues("rss:enclosure@length", false) as UntypedList;
                    UntypedList types = item.FindValues("rss:enclosure@type", false) as UntypedList;
                    UntypedList urls = item.FindValues("rss:enclosure@url", false) as UntypedList;
                    // Writes one enclosure per value. Length, type and url are matched by index,
                    // and a missing one is null and so omitted.
                    for (int index = 0; index < values.CountItems(); index++)
                    {
                        attributeValues[0] = lengths != null && lengths.CountItems() > index ? (string)lengths.GetAt(index) : null;
                        attributeValues[1] = types != null && types.CountItems() > index ? (string)types.GetAt(index) : null;
                        attributeValues[2] = urls != null && urls.CountItems() > index ? (string)urls.GetAt(index) : null;
                        WriteEscapedElement("enclosure", "", attributeNames, attributeValues);
                    }
                }
                else if (TextHelper2.Matches<string, string>(name, "guid", 175, 152))
                {
                    attributeNames = new string[] { "isPermaLink" };
                    attributeValues = new string[1];
                    attributeValues[0] = item.ResolveAttribute("rss:guid@ispermalink", false);
                    // isPermaLink defaults to "false" when the item gives none.
                    if (attributeValues[0] == null)
                        attributeValues[0] = "false";
                    WriteEscapedElement(name, value, attributeNames, attributeValues);
                    idWritten = true;
                }
                else if (TextHelper2.Matches<string, string>(name, "pubdate", 417, 406))
                {
                    WriteEscapedElement("pubDate", value, null, null);
                }
                else
                {
                    handled = false;
                }
            }

            if (!handled)
            {
                if (TextHelper2.Matches<string, string>(name, "category", 489, 465))
                {
                    attributeNames = new string[] { "domain" };
                    attributeValues = new string[1];
                    UntypedList domains = item.FindValues("rss:category@domain", false) as UntypedList;
                    // Writes one category element per value, with the domain at the same index
                    // when one exists.
                    for (int index = 0; index < values.CountItems(); index++)
                    {
                        string category = (string)values.GetAt(index);
                        attributeValues[0] = domains != null && domains.CountItems() > index ? (string)domains.GetAt(index) : null;
                        WriteEscapedElement("category", category, attributeNames, attributeValues);
                    }
                }
                else if (TextHelper2.Matches<string, string>(name, "image@url", 790, 814))
                {
                    UntypedList titles = item.FindValues("rss:image_title", false) as UntypedList;
                    UntypedList links = item.FindValues("rss:image_link", false) as UntypedList;
                    UntypedList widths = item.FindValues("rss:image_width", false) as UntypedList;
                    UntypedList heights = item.FindValues("rss:image_height", false) as UntypedList;
                    UntypedList descriptions = item.FindValues("rss:image_description", false) as UntypedList;
                    for (int index = 0; index < values.CountItems(); index++)
                    {
                        string url = (string)values.GetAt(index);
                        string title = titles != null && titles.CountItems() > index ? (string)titles.GetAt(index) : null;
                        string link = links != null && links.CountItems() > index ? (string)links.GetAt(index) : null;
                        string width = widths != null && widths.CountItems() > index ? (string)widths.GetAt(index) : null;
                        string height = heights != null && heights.CountItems() > index ? (string)heights.GetAt(index) : null;
                        string description = descriptions != null && descriptions.CountItems() > index ? (string)descriptions.GetAt(index) : null;
                        output.Append("<image>");
                        WriteEscapedElement("url", url, null, null);
                        if (title != null)
                            WriteEscapedElement("title", title, null, null);
                        if (link != null)
                            WriteEscapedElement("link", link, null, null);
                        if (width != null)
                            WriteEscapedElement("width", width, null, null);
                        if (height != null)
                            WriteEscapedElement("height", height, null, null);
                        if (description != null)
                            WriteEscapedElement("description", description, null, null);
                        output.Append("</image>");
                    }
                }
            }
        }

        /// <summary>
        /// Builds one element as a string and appends it to the body. Attribute values are always
        /// escaped, and attributes whose value fails HasValue are left out. Empty text gives a
        /// self-closing tag. Otherwise the text is written either escaped or raw inside a CDATA
        /// section, depending on escape.
        /// </summary>
        private void WriteElement(string name, string value, bool escape, string[] attributeNames, string[] attributeValues)
        {
            if (escape)
                value = RsbUtilities.EscapeXml(value);

            string element = PathAndCryptoSupport.JoinPaths<string, string>("<", name, 493, 458);
            if (attributeNames != null)
            {
                for (int index = 0; index < attributeNames.Length; index++)
                {
                    if (RsbUtilities.HasValue(attributeValues[index]))
                        element = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { element, " ", attributeNames[index], "=\"", RsbUtilities.EscapeXml(attributeValues[index]), "\"" }, 634, 581);
                }
            }

            if (TextHelper2.Matches<string, string>(value, "", 427, 412))
            {
                element = PathAndCryptoSupport.JoinPaths<string, string>(element, "/>", 1006, 969);
            }
            else
            {
                element = PathAndCryptoSupport.JoinPaths<string, string>(element, ">", 99, 68);
                if (escape)
                    element = PathAndCryptoSupport.JoinPaths<string, string>(element, value, 571, 540);
                else
                    element = element + "<![CDATA[\n" + value + "\n]]>\n";
                // Elements built here end with a newline; elements appended directly by other
                // methods do not.
                element = element + "</" + name + ">\n";
            }
            output.Append(element);
        }

        /// <summary>
        /// The usual path for plain values: escaped text and escaped attributes.
        /// </summary>
        private void WriteEscapedElement(string name, string value, string[] attributeNames, string[] attributeValues)
        {
            WriteElement(name, value, true, attributeNames, attributeValues);
        }

        /// <summary>
        /// Produces the final XML. The body is written first because writing it fills state.Owner
        /// with the declarations the start tag needs. In channel mode the body is returned with no
        /// wrapper and no declarations.
        /// </summary>
        public string ToXml()
        {
            output = new TextBuilder();
            TextBuilder result = new TextBuilder();
            WriteElements();
            if (!useSubtitle)
            {
                if (outputAsItem)
                    result.Append("<entry");
                else
                    result.Append("<item");

                // Every collected prefix declaration is placed on the start tag, so custom
                // elements inside the body are in scope.
                ListCursor prefixes = (ListCursor)state.Owner.KeyList();
                while (prefixes.HasNext())
                {
                    string declaration = (string)state.Owner.Get((string)prefixes.Next());
                    result.Append(PathAndCryptoSupport.JoinPaths<string, string>(" ", declaration, 627, 596));
                }

                if (emitDataServices && includeMetadata)
                {
                    result.Append(" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\"");
                    result.Append(" xmlns=\"http://www.w3.org/2005/Atom\"");
                }
                result.Append(">\n");
            }

            result.Append(output);

            if (!useSubtitle)
            {
                if (outputAsItem)
                    result.Append("</entry>");
                else
                    result.Append("</item>");
            }
            // The assembled builder is returned as a string.
            return EdiHelpers.FormatAsString<object>(result, 'ř', 287);
        }
    }
}
