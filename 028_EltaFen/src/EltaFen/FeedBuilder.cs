/*
 * Turns one row of feed data into an XML fragment: an RSS item, RSS channel content, or an Atom
 * entry when isRss is set. The row stores prefixed names, each with a list of values. ToXmlString
 * drives the work. It resets the output buffer, runs Parse, then wraps the result in an item or
 * entry tag that carries the collected namespace declarations. Parse either maps RSS names to Atom
 * names through LoadAtomRow and writes them with importelement and its Import helpers, or hands
 * each rss: name to ParseItems; names with other prefixes become extension elements and rows of an
 * HTML description table. All writers append to the shared state.Output, and the written flags
 * they set decide which fallback id, guid, updated, content or description Parse adds at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using MelmeTro;

namespace EltaFen
{
    /// <summary>
    /// Provides "RSS to ATOM" formatting for RSS columns. The RSS in the column is translated to ATOM.
    /// </summary>
    sealed class FeedBuilder
    {
        /// <summary>
        /// Same declaration text that Parse builds as a fallback for a prefix with no known URI,
        /// here for prefix x, which is the prefix Parse gives to names without a colon.
        /// </summary>
        public const string RssNamespaceDeclaration = "xmlns:x=\"http://www.feedhost.example/ns?BeldeVio/v2/anonymous/\"";

        // Keep track of information on each content row and how it was created.
        private FeedData m_atom = null;
        /// <summary>
        /// Source row read by every step; names carry prefixes such as rss:title or
        /// rss:enclosure@url, and each name maps to a list of values.
        /// </summary>
        private FeedData m_rss = null;
        /// <summary>
        /// Namespace table of the caller; a prefix it already maps to the same declaration is not
        /// repeated on this element's tag.
        /// </summary>
        private ArgumentTable m_parentNamespaces;

        /// <summary>
        /// Set once a content, subtitle or item description is written, so Parse skips its fallback
        /// description table or xhtml content.
        /// </summary>
        public bool contentWritten;
        /// <summary>
        /// Set once an id or guid is written; otherwise Parse may add one hashed from the
        /// description text.
        /// </summary>
        public bool idWritten;
        public bool titleWritten;
        /// <summary>
        /// Set once an Atom updated element is written; otherwise Atom mode adds the current
        /// timestamp.
        /// </summary>
        public bool updatedWritten;
        /// <summary>
        /// When false, the fallback HTML description table is not written for RSS items.
        /// </summary>
        public bool includeSummary;
        /// <summary>
        /// When false, no hashed guid or id is added for rows that lack one.
        /// </summary>
        public bool emitGuid;
        /// <summary>
        /// Also switches Parse from ParseItems to the RSS to Atom mapping, and makes ToXmlString
        /// wrap the output in an entry tag.
        /// </summary>
        public bool isRss; //generate ATOM entries instead of RSS items
        /// <summary>
        /// True for channel-level output: no item or entry wrapper is written, ParseItems uses the
        /// channel tag set, and an RSS description maps to Atom subtitle instead of content.
        /// </summary>
        public bool isChannelLevel;
        /// <summary>
        /// Wraps extension columns in a content/properties block, resolves their prefixes against
        /// the fixed data services URI, and suppresses the xhtml fallback content in Atom mode.
        /// </summary>
        public bool useMetadata;
        /// <summary>
        /// Only together with useMetadata, adds the metadata and default Atom namespace
        /// declarations to the entry or item tag.
        /// </summary>
        public bool includeXmlns;

        /// <summary>
        /// Shared buffers: Description accumulates the HTML table, Namespaces the declarations for
        /// the wrapper tag, Declarations resolves prefixes to declarations, and Output collects the
        /// element text.
        /// </summary>
        private BufferedWriter.WriterState state;

        /// <summary>
        /// Defaults are set first and then overridden by the arguments; the description table
        /// starts with its header row and is only closed when Parse writes it.
        /// </summary>
        internal FeedBuilder(ArgumentTable caller, bool isdescription, FeedData row)
        {
            m_atom = null;
            this.m_rss = null;
            this.state.Description = "<table><tr><th>Name</th><th>Value</th></tr>";
            this.m_parentNamespaces = null;
            this.contentWritten = false;
            this.idWritten = false;
            this.titleWritten = false;
            this.updatedWritten = false;
            this.includeSummary = true;
            this.emitGuid = true;
            this.state.Namespaces = new ArgumentTable();
            this.isRss = false;
            this.isChannelLevel = false;
            this.state.Declarations = new NamespaceDeclaration();
            this.state.Output = new TextBuffer();
            this.useMetadata = false;
            this.includeXmlns = false;
            this.m_parentNamespaces = caller;
            this.isChannelLevel = isdescription;
            this.m_rss = row;
            // Empty Atom row; in Atom mode LoadAtomRow replaces it with the mapped copy before
            // anything reads it.
            this.m_atom = new FeedData();
        }

        /// <summary>
        /// This function is called when the driver is in ATOM mode. It performs
        /// an RSS to ATOM mapping, so that an RSS item can be represented
        /// as an ATOM entry.
        /// </summary>
        private void LoadAtomRow()
        {
            // First pass copies every name and value list unchanged, so Atom names already present
            // in the source row win over the mapped values below, which are only set when the
            // target is still absent.
            ObjectList urns = m_rss.GetNames("", false);
            m_atom = new FeedData();
            int urnidx;
            for (urnidx = 0; urnidx < urns.Size(); urnidx++)
            {
                string urn = (string) urns.ItemAt(urnidx);
                m_atom.SetValues(urn, m_rss.GetValues(urn, false));
            }

            // Second pass maps RSS names; cutting the first four characters assumes the rss:
            // prefix, and names with other prefixes match no branch and are left as copied.
            urns = m_rss.GetNames("", false);
            for (urnidx = 0; urnidx < urns.Size(); urnidx++)
            {
                // An exception while mapping one name is swallowed, and the loop goes on with the
                // next name.
                try
                {
                    string urn = (string) urns.ItemAt(urnidx);
                    ObjectList m = m_rss.GetValues(urn, false);

                    string a = ByteConverter.SubstringFrom(urn, "rss:".Length);
                    {
                        if  (a.Equals("title"))
                        {
                            if (this.m_atom.GetValues("atom:title", false) == null)
                                this.m_atom.SetValues("atom:title", m);
                        }
                        else if (a.Equals("description"))
                        {
                            // An item description becomes content and a channel description
                            // becomes subtitle, matching the level checks in importelement.
                            if (!isChannelLevel)
                            {
                                if (this.m_atom.GetValues("atom:content", false) == null)
                                    this.m_atom.SetValues("atom:content", m);
                            }
                            else
                            {
                                if (this.m_atom.GetValues("atom:subtitle", false) == null)
                                    this.m_atom.SetValues("atom:subtitle", m);
                            }
                        }
                        else if (a.Equals("guid"))
                        {
                            if (this.m_atom.GetValues("atom:id", false) == null)
                                this.m_atom.SetValues("atom:id", m);
                        }
                        else if (a.Equals("pubdate"))
                        {
                            // Only the first pubdate value is used, converted by ToAtomDate.
                            if (this.m_atom.GetValues("atom:updated", false) == null)
                                this.m_atom.SetValue("atom:updated", ToAtomDate((string) m.ItemAt(0)));
                        }
                        else if (a.Equals("link"))
                        {
                            // Each RSS link becomes an alternate link, and enclosure URLs are
                            // appended to the same href list with rel enclosure, so href and rel
                            // stay paired by index for ImportLink.
                            if (this.m_atom.GetValues("atom:link@href", false) == null)
                            {
                                for (int i = 0; i < m.Size(); i++)
                                {
                                    string l = (string) m.ItemAt(i);
                                    this.m_atom.AddValue("atom:link@href", l);
                                    this.m_atom.AddValue("atom:link@rel", "alternate");
                                }

                                m = m_rss.GetValues("rss:enclosure@url", false);
                                if (m != null) // This is an enclosure tag.
                                {
                                    for (int i = 0; i < m.Size(); i++)
                                    {
                                        string l = (string) m.ItemAt(i);
                                        this.m_atom.AddValue("atom:link@href", l);
                                        this.m_atom.AddValue("atom:link@rel", "enclosure");

                                        // The length is read at position i + 1 while the loop
                                        // index itself is zero-based.
                                        object length = m_rss.GetValueAt("rss:enclosure@length", i + 1);

                                        // The key suffix is the href count after this enclosure
                                        // was added, which is its 1-based position; with one
                                        // alternate link, the first enclosure's length goes under
                                        // atom:link@length#2.
                                        this.m_atom.SetValue("atom:link@length#" + this.m_atom.GetValues("atom:link@href", false).Size(), (string) length);
                                    }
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
        /// This function adds a row of data to the description value.
        /// </summary>
        void importrow(string a)
        {
            // Appends one table row per value of the named column, escaping both the name and the
            // value; a column x:size holding 12 and 14 adds two rows.
            ObjectList value = m_rss.GetValues(a, false);
            for (int i = 0; i < value.Size(); i++)
            {
                string v = (string) value.ItemAt(i);
                state.Description = String.Concat(state.Description, "<tr><td>", ValueConverter.EscapeXml(a), "</td><td>", ValueConverter.EscapeXml(v), "</td></tr>");
            }
        }

        /// <summary>
        /// This function imports a single element of data for an ATOM entry.
        /// </summary>
        private void ImportElement(string el)
        {
            // Terms, schemes and labels are parallel lists matched to the values by index; a
            // missing term is written as the text undefined, and a missing scheme or label is left
            // out.
            String element = "atom:"+el;
            ObjectList v = m_atom.GetValues(element, false);
            ObjectList v1 = m_atom.GetValues(String.Concat(element, "@term"), false);
            ObjectList schemes = m_atom.GetValues(String.Concat(element, "@scheme"), false);
            ObjectList labels = m_atom.GetValues(String.Concat(element, "@label"), false);

            for (int i = 0; i < v.Size(); i++)
            {
                String s = "undefined";
                String name = ValueConverter.EscapeXml((String) v.ItemAt(i));

                if (v1 != null && v1.Size() > i && v1.ItemAt(i) != null)
                {
                    s = (String)v1.ItemAt(i);
                }
                state.Output.Append(String.Concat("<", el, " term=\"", ValueConverter.EscapeXml(s), "\" "));
                if (schemes is ObjectList && schemes.Size() > i && schemes.ItemAt(i) != null)
                {
                    state.Output.Append(String.Concat(" scheme=\"", ValueConverter.EscapeXml((string) schemes.ItemAt(i)), "\" "));
                }

                if (labels is ObjectList && labels.Size() > i && labels.ItemAt(i) != null)
                {
                    state.Output.Append(String.Concat(" label=\"", ValueConverter.EscapeXml((string) labels.ItemAt(i)), "\" "));
                }
                state.Output.Append(">");
                state.Output.Append(name);
                state.Output.Append("</" + el + ">");
            }
        }

        /// <summary>
        /// This function imports element data from RSS to ATOM.
        /// </summary>
        private void importelement(string a)
        {
            // Called once per Atom name; names without a branch here, such as link@rel or
            // author_uri, are written by the helper that handles their base name, so each element
            // is produced once.
            ObjectList value = m_atom.GetValues("atom:"+a, false);
            if (value == null)
                return;

            // Only the first value feeds the id and updated branches; the helpers read full lists
            // themselves.
            string s = (string) value.ItemAt(0);
            
            // Content is written only for items and subtitle only for channels; either one counts
            // as content written.
            if (a.Equals("content") && !this.isChannelLevel)
            {
                this.ImportBlock("content");
                this.contentWritten = true;
            }
            else if (a.Equals("subtitle") && this.isChannelLevel)
            {
                this.ImportBlock("subtitle");
                this.contentWritten = true;
            }
            else if (a.Equals("id") && !this.isChannelLevel)
            {
                if (!s.StartsWith("http://"))
                {
                    s = "http://www.feedhost.example/" + s;
                }
                WriteXML("id", s, null, null);
                this.idWritten = true;
            }
            
            else if (a.Equals("author_name")) 
                this.ImportPerson("author");
            else if (a.Equals("title")) 
            {
                this.ImportBlock("title");
                this.titleWritten = true;
            }
            else if (a.Equals("category")) 
                this.ImportElement("category");
            else if (a.Equals("contributor_name")) 
                this.ImportPerson("contributor");
            else if (a.Equals("link@href")) 
                this.ImportLink("link");
            else if (a.Equals("updated"))
            {
                WriteXML("updated", s, null, null);
                this.updatedWritten = true;
            }
        }

        /// <summary>
        /// An RSS date (RFC 822) read as a date is given in the RFC 3339 form Atom requires; other
        /// text is kept as it is.
        /// </summary>
        private static string ToAtomDate(string value)
        {
            DateTimeOffset parsed;
            // Text without an offset is taken as UTC, and a parsed value is shifted to UTC, so
            // 06:00 at offset +02:00 is written as 04:00 with a trailing Z.
            if (DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out parsed))
                return parsed.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>
        /// This function imports a link data version from RSS to ATOM.
        /// </summary>
        private void ImportLink(string el)
        {
            String element = "atom:"+el;
            // All link attributes are parallel lists indexed like href; a missing or shorter list
            // leaves that attribute off for the affected links.
            ObjectList v = m_atom.GetValues(String.Concat(element, "@href"), false);
            ObjectList v1 = m_atom.GetValues(String.Concat(element, "@rel"), false);
            ObjectList v2 = m_atom.GetValues(String.Concat(element, "@type"), false);
            ObjectList v4 = m_atom.GetValues(String.Concat(element, "@hreflang"), false);
            ObjectList v3 = m_atom.GetValues(String.Concat(element, "@title"), false);
            ObjectList v5 = m_atom.GetValues(String.Concat(element, "@length"), false);

            for (int i = 0; i < v.Size(); i++)
            {

                state.Output.Append(String.Concat("<", el, " href=\"", ValueConverter.EscapeXml((string) v.ItemAt(i)), "\" "));
                if ( v1 != null && v1.Size() > i && v1.ItemAt(i) != null)
                {
                    state.Output.Append(String.Concat(" rel=\"", ValueConverter.EscapeXml((String)v1.ItemAt(i)), "\" "));
                }

                if ( v2 is ObjectList && v2.Size() > i && v2.ItemAt(i) != null)
                {
                    state.Output.Append(String.Concat(" type=\"", ValueConverter.EscapeXml((String)v2.ItemAt(i)), "\" "));
                }
                if (v4 != null && v4.Size() > i && v4.ItemAt(i) != null)
                {
                    state.Output.Append(String.Concat(" hreflang=\"", ValueConverter.EscapeXml((String)v4.ItemAt(i)), "\" "));
                }
                if (v3 is ObjectList && v3.Size() > i && v3.ItemAt(i) != null)
                {
                    state.Output.Append(String.Concat(" title=\"", ValueConverter.EscapeXml((String)v3.ItemAt(i)), "\" "));
                }

                // A length is skipped when it is empty as well as when it is null.
                if (v5 is ObjectList && v5.Size() > i && v5.ItemAt(i) != null && !"".Equals(v5.ItemAt(i)))
                {
                    state.Output.Append(" length=\"" + ValueConverter.EscapeXml((String)v5.ItemAt(i)) + "\" ");
                }
                state.Output.Append("/>");
            }
        }

        /// <summary>
        /// This function imports RSS into a ATOM person schema object.
        /// </summary>
        private void ImportPerson(String el)
        {
            String element = "atom:"+el;
            // One person element is written per name value; uri and email are matched to the name
            // by index and are optional.
            ObjectList v = m_atom.GetValues(String.Concat(element, "_name"), false);
            ObjectList v1 = m_atom.GetValues(String.Concat(element, "_uri"), false);
            ObjectList v2 = m_atom.GetValues(String.Concat(element, "_email"), false);
            for (int i = 0; i < v.Size(); i++)
            {
                state.Output.Append(String.Concat("<", el, ">"));
                state.Output.Append(String.Concat("<name>", ValueConverter.EscapeXml((String) v.ItemAt(i)), "</name>"));
                if (v1 is ObjectList && v1.Size() > i && v1.ItemAt(i) != null)
                {
                    state.Output.Append(String.Concat("<uri>", ValueConverter.EscapeXml((String) v1.ItemAt(i)), "</uri>"));
                }

                if (v2 != null && v2.Size() > i && v2.ItemAt(i) != null)
                {
                    state.Output.Append(String.Concat("<email>", ValueConverter.EscapeXml((String) v2.ItemAt(i)), "</email>"));
                }
                state.Output.Append("</" + el + ">");
            }
        }

        /// <summary>
        /// This function imports a block of data from RSS to ATOM.
        /// </summary>
        private void ImportBlock(String a)
        {
            string ael = "atom:"+a;
            // Only a single string is read for the block; when no type is stored, html is assumed.
            Object value = m_atom.GetString(ael, false);
            String ctype = m_atom.GetString(String.Concat(ael, "@type"), false);

            if (ctype == null)
                ctype = "html";

            // Non-xhtml text is escaped, while xhtml is inserted as raw markup and must already be
            // well formed XML.
            if (!ctype.Equals("xhtml"))
                value = ValueConverter.EscapeXml((String) value);

            state.Output.Append(String.Concat("<", a, " type=\"", ValueConverter.EscapeXml(ctype), "\">"));
            state.Output.Append((string)value);
            state.Output.Append("</" + a + ">");
        }

        private void Parse()
        {
            // Names come from the source row before any mapping; in Atom mode the loop below skips
            // rss: and atom: names, so only extension columns are processed there.
            ObjectList names = m_rss.GetNames(null, false); // Get the list of all the fields
            ObjectList elements;
            int i;

            if (this.isRss)
            {
                LoadAtomRow();
                // The mapped row also holds copied non-Atom names; these lose their first five
                // characters and match no branch in importelement.
                elements = m_atom.GetNames(null, false);
                for (i = 0; i < elements.Size(); i++)
                {
                    string v = (String) elements.StringAt(i);
                    string k = v.Substring("atom:".Length);
                    //ATOM output from RSS elements
                    importelement(k);
                }
            }

            bool foundAddedRows = false;
            if (names != null)
            {
                // Sorting fixes the order of extension columns in both the description table and
                // the element output, which also keeps the hashed guid stable.
                names.Sort();
                if (this.useMetadata)
                {
                    state.Output.Append("<content type=\"application/xml\">\n");
                    state.Output.Append("\t\t<m:properties>\n");
                }

                for (i = 0; i < names.Size(); i++)
                {
                    string name = (String) names.ItemAt(i);
                    string key2 = null;
                    string key = null;
                    // Split at the first colon: dc:creator gives prefix dc and local name creator,
                    // while a name with no colon, such as size, gets prefix x.
                    int p = name.IndexOf(':');
                    if (p != -1) //element has :
                    {
                        key2 = ByteConverter.SubstringRange(name, 0, p);
                        key = ByteConverter.SubstringFrom(name, p + 1);
                    }
                    else
                    {
                        key2 = "x";
                        key = name;
                    }

                    if (key2 != null)
                    {
                        if (key2.Equals("rss"))
                        {
                            if (!isRss) //parse the importable RSS columns
                            {
                                // rss: names are written by ParseItems only in RSS mode; in Atom
                                // mode they were already handled through the mapped row.
                                this.ParseItems(key);
                            }
                        }
                        else if (key2.Equals("atom"))
                        {
                            continue;
                        }
                        else
                        {
                            // Any other prefix marks an extension column, which enables the
                            // description, guid and content fallbacks below.
                            foundAddedRows = true;
                            string uri = "";
                            if (this.useMetadata)
                            {
                                // In metadata mode every extension prefix is resolved against the
                                // fixed data services URI instead of the row's own namespace URI.
                                uri = state.Declarations.GetDeclaration(key2, "http://schemas.microsoft.com/ado/2007/08/dataservices");
                            }
                            else
                            {
                                uri = state.Declarations.GetDeclaration(key2, m_rss.GetNamespaceUri(key2));
                            }
                            this.importrow(name);

                            // The stored value is written verbatim into the opening tag, so it
                            // must be a complete xmlns declaration, as the fallback builds;
                            // nothing is stored when the parent already maps the prefix to the
                            // same value.
                            if (!(m_parentNamespaces != null && m_parentNamespaces.GetValue(key2) != null && ((String)m_parentNamespaces.GetValue(key2)).Equals(uri)))
                            {
                                if (uri != null)
                                    this.state.Namespaces.SetValue(key2, uri);
                                else
                                    this.state.Namespaces.SetValue(key2, String.Concat("xmlns:", key2, "=\"http://www.feedhost.example/ns?BeldeVio/v2/anonymous/\""));
                            }

                            // Attribute names such as x:img@src still add rows to the description
                            // table but are not written as elements.
                            if (name.IndexOf('@') == -1) //if it's not an attribute, write its values.
                            {
                                ObjectList othernamespaces = m_rss.GetValues(name, false);
                                for (int k = 0; k < othernamespaces.Size(); k++)
                                {
                                    string othernamespace = (String) othernamespaces.ItemAt(k);
                                    WriteXML(String.Concat(key2, ":",key), othernamespace, null, null);
                                }
                            }
                        }
                    }
                }

                if (this.useMetadata)
                {
                    state.Output.Append("\t\t</m:properties>\n");
                    state.Output.Append("</content>\n");
                }
            }

            // The table is closed only here, so an item description gets a complete table; it is
            // written escaped, not as CDATA.
            if (!contentWritten && !isChannelLevel && !isRss && foundAddedRows && includeSummary)
            {
                this.state.Description = String.Concat(this.state.Description, "</table>");
                WriteXML("description", this.state.Description, true, null, null);
            }
            
            // The guid is a Base64 SHA-1 of the description text, so rows with the same extension
            // columns and values get the same guid; the hashed text includes the closing tag only
            // if the summary above was written.
            if (!idWritten && emitGuid && foundAddedRows && !isRss)
            {
                // The encoding fixes which bytes are hashed, so changing it changes every
                // generated guid.
                Encoding encoding = WildcardMatcher.GetEncoding(458, 437);
                HashAlgorithm hash = new Sha1Algorithm();
                byte[] data = hash.ComputeHash(encoding.GetBytes(this.state.Description));
                String sdata = Convert.ToBase64String(data);
                WriteXML("guid", sdata, new string[]{"isPermaLink"}, new string[]{"false"});
            }

            //add atom elements
            if (isRss)
            {
                // With no extension columns, the table header is replaced by fixed generator text,
                // which then feeds both the id hash and the xhtml content.
                if (!foundAddedRows)
                {
                    this.state.Description = "ATOM Feed generated by <i>FeedHost - http://www.feedhost.example</i>";
                }

                // Atom id from the same hash scheme, prefixed with a fixed base URL; the table is
                // still unclosed here because the closing step above runs only outside Atom mode.
                if (!idWritten && emitGuid)
                {
                    Encoding encoding = WildcardMatcher.GetEncoding(744, 663);
                    HashAlgorithm hash = new Sha1Algorithm();
                    byte[] data = hash.ComputeHash(encoding.GetBytes(this.state.Description));
                    WriteXML("id", "http://www.feedhost.example/" + Convert.ToBase64String(data), null, null);
                }

                if (!updatedWritten)
                {
                    // The fallback updated value is the current timestamp, so output for the same
                    // row differs between calls.
                    String timestamp = ValueConverter.GetTimestamp();
                    
                    WriteXML("updated", timestamp, null, null);
                }

                // The table is still open at this point, so its closing tag is appended inside the
                // div only when extension rows were found.
                if (!contentWritten && !useMetadata)
                {
                    state.Output.Append("<content type='xhtml'>");
                    state.Output.Append("<div xmlns=\"http://www.w3.org/1999/xhtml\">" + state.Description + (foundAddedRows ? "</table>" : "") + "</div>");
                    state.Output.Append("</content>");
                }
            }
        }

        void ParseItems(String name)
        {
            // items holds all values of the rss name and itemvalues its first value; most tags
            // write only the first one, while enclosure, category and image loop over every value.
            ObjectList items = m_rss.GetValues("rss:" + name, false);
            String itemvalues = (String) items.ItemAt(0);
            bool imported = true;

            // Channel names arrive lowercased and are written with RSS tag casing, such as
            // managingeditor becoming managingEditor.
            if (isChannelLevel)
            {
                if (name.Equals("title") || name.Equals("link")
                    || name.Equals("generator") || name.Equals("language") || name.Equals("copyright") || name.Equals("ttl"))
                {
                    WriteXML(name, itemvalues, null, null);
                }
                else if (name.Equals("description"))
                {
                    // When a _cdata_description value exists, the description is written raw
                    // inside CDATA; otherwise it is escaped.
                    bool cdatadescription = m_rss.GetValues("_cdata_description", true)!=null;
                    this.WriteXML("description", itemvalues, !cdatadescription, null, null);    
                }
                else if (name.Equals("managingeditor")) 
                    WriteXML("managingEditor", itemvalues, null, null);
                else if (name.Equals("webmaster")) 
                    WriteXML("webMaster", itemvalues, null, null);
                else if (name.Equals("pubdate")) 
                    WriteXML("pubDate", itemvalues, null, null);
                else if (name.Equals("lastbuilddate")) 
                    WriteXML("lastBuildDate", itemvalues, null, null);
                else if (name.Equals("textinput")) 
                    WriteXML("textInput", itemvalues, null, null);
                else if (name.Equals("skiphours")) 
                    WriteXML("skipHours", itemvalues, null, null);
                else if (name.Equals("skipdays")) 
                    WriteXML("skipDays", itemvalues, null, null);
                else if (name.Equals("docs")) 
                    WriteXML("docs", "http://blogs.law.harvard.edu/tech/rss", null, null);
                else if (name.Equals("cloud@port"))
                {
                    // Only the cloud@port name triggers this, so one cloud element is written with
                    // all five attributes read from the row; empty attributes are dropped and the
                    // empty value makes the tag self-closing, while other cloud@ names write
                    // nothing.
                    WriteXML("cloud", "", new string[] {"domain", "port", "path", "registerProcedure", "protocol"}, new string[] {m_rss.GetString("rss:cloud@domain", false),
                                                                                                                             m_rss.GetString("rss:cloud@port", false),
                                                                                                                             m_rss.GetString("rss:cloud@path", false),
                                                                                                                             m_rss.GetString("rss:cloud@registerprocedure", false),
                                                                                                                             m_rss.GetString("rss:cloud@protocol", false) });
                }
                else
                    imported = false;
            }
            else
            {
                // Item level: link, comments and author are copied with their first value only.
                if (name.Equals("link") || name.Equals("comments") || name.Equals("author"))
                    WriteXML(name, itemvalues, null, null);
                else if (name.Equals("title"))
                {
                    WriteXML(name, itemvalues, null, null);
                    this.titleWritten = true;
                }
                else if (name.Equals("description"))
                {
                    bool cdatadescription = m_rss.GetValues("_cdata_description", true)!=null;
                    this.WriteXML("description", itemvalues, !cdatadescription, null, null);
                    this.contentWritten = true;
                }
                else if (name.Equals("source"))
                {
                    // A source element is written only when the row has a source url attribute.
                    String v = m_rss.GetString("rss:source@url", false);
                    if (v!=null)
                    WriteXML(name, itemvalues, new string[] {"url"}, new String[] {v});
                }
                else if (name.Equals("enclosure@url"))
                {
                    // Enclosures are triggered by the url name; each takes the length, type and
                    // url at the same index, missing ones become null and are omitted by WriteXML,
                    // and the arrays are reused on every pass.
                    String[] attr = new String[] {"length", "type", "url"};
                    String[] values = new String[3];
                    ObjectList lengths = m_rss.GetValues("rss:enclosure@length", false);
                    ObjectList types = m_rss.GetValues("rss:enclosure@type", false);
                    ObjectList urls = m_rss.GetValues("rss:enclosure@url", false);

                    for (int i = 0; i < items.Size(); i++)
                    {
                        values[0] = (lengths is ObjectList && lengths.Size() > i)?(String) lengths.ItemAt(i):null;
                        values[1] = (types!=null && types.Size() > i)?(String) types.ItemAt(i):null;
                        values[2] = (urls is ObjectList && urls.Size() > i)?(String) urls.ItemAt(i):null;

                        WriteXML("enclosure", "", attr, values);
                    }
                }

                else if (name.Equals("guid"))
                {
                    // isPermaLink is taken from the row and defaults to false when absent.
                    String[] attr = new String[] {"isPermaLink"};
                    String[] values = new String[] {
                        m_rss.GetString("rss:guid@ispermalink", false)
                    };
                    if (values[0] == null)
                    {
                        values[0] = "false";
                    }
                    WriteXML(name, itemvalues, attr, values);
                    this.idWritten = true;
                }
                else if (name.Equals("pubdate"))
                {
                    this.WriteXML("pubDate", itemvalues, null, null);
                }
                else
                    imported = false;
            }

            // Category and image are handled at both levels, but only when no tag above matched.
            if (!imported)
            {
                if (name.Equals("category"))
                {
                    String[] attr = new String[]{"domain"};
                    String[] values = new String[1];
                    ObjectList domains = m_rss.GetValues("rss:category@domain", false);

                    for (int i=0; i < items.Size();i++)
                    {
                        String category = (String) items.ItemAt(i);

                        // Each category takes the domain at its own index; without one, the domain
                        // attribute is omitted.
                        values[0] = (domains is ObjectList && domains.Size() > i) ? (String) domains.ItemAt(i) : null;
                        WriteXML("category", category, attr, values);
                    }

                } // process images.
                else if (name.StartsWith("image@url"))
                {
                    // Image parts are stored under separate image_ names and are paired with each
                    // url by index.
                    ObjectList title = m_rss.GetValues("rss:image_title", false);
                    ObjectList link = m_rss.GetValues("rss:image_link", false);
                    ObjectList width = m_rss.GetValues("rss:image_width", false);
                    ObjectList height = m_rss.GetValues("rss:image_height", false);
                    ObjectList desc = m_rss.GetValues("rss:image_description", false);

                    for (int i=0; i < items.Size();i++)
                    {
                        String image = (String) items.ItemAt(i);

                        String t = (title != null && title.Size() > i)? (String) title.ItemAt(i):null;
                        String l = (link != null && link.Size() > i) ? (String) link.ItemAt(i):null;
                        String w = (width != null && width.Size() > i) ? (String) width.ItemAt(i):null;
                        String h = (height is ObjectList && height.Size() > i) ? (String) height.ItemAt(i):null;
                        String d = (desc is ObjectList && desc.Size() > i) ? (String) desc.ItemAt(i):null;

                        // The image wrapper is appended directly, and each nested element is
                        // written only when a value exists.
                        state.Output.Append("<image>");
                        this.WriteXML("url", image, null, null);
                        if (t != null)
                            this.WriteXML("title", t, null, null);
                        if (l != null)
                            this.WriteXML("link", l, null, null);
                        if (w != null)
                            this.WriteXML("width", w, null, null);
                        if (h != null)
                            this.WriteXML("height", h, null, null);
                        if (d != null)
                            this.WriteXML("description", d, null, null);
                        state.Output.Append("</image>");
                    }
                }
            }
        }



        /// <summary>
        /// This function writes ATOM XML output from a tag/value, and optionally,
        /// an array of attributes and values.
        /// </summary>
        /// <param name="tag">ATOM tag</param>
        /// <param name="value">the value of the tag (element data)</param>
        /// <param name="convert">whether or not the element data should be converted into XML safe output; otherwise it is written as CDATA</param>
        private void WriteXML(String tag, String value, bool convert, String[] attributes, String[] attrivalues)
        {
            // With convert set the value is escaped and written inline; otherwise it goes into
            // CDATA unchanged.
            if (convert)
            {
                value = ValueConverter.EscapeXml(value);
            }

            Object e = "<" + tag;

            if (attributes != null)
                for (int i = 0; i < attributes.Length; i++)
                {
                    // Attributes without a value are left out entirely rather than written empty.
                    if (ValueConverter.HasValue(attrivalues[i]))
                    {
                        e = (String) e + " " + attributes[i] + "=\"" + ValueConverter.EscapeXml(attrivalues[i]) + "\"";
                    }
                }

            // An empty value gives a self-closing tag, so an enclosure with only url u becomes
            // <enclosure url="u"/>.
            if (String.Equals(value, ""))
            {
                e = (String) e + "/>";
            }
            else
            {
                e = (String) e + ">";
                if (convert)
                {
                    e = (String) e + value;
                }
                else
                {
                    // Unconverted text is placed in a CDATA section on lines of its own.
                    e = (String) e + "<![CDATA[\n" + value + "\n]]>\n";
                }

                e = (String) e + "</" + tag + ">\n";
            }
            state.Output.Append((String) e);
        }

        private void WriteXML(String tag, String value, String[] attributes, String[] attrivalues)
        {
            // Default form: the value is always escaped.
            WriteXML(tag, value, true, attributes, attrivalues);
        }

        /// <summary>
        /// Translate RSS to ATOM.
        /// </summary>
        public String ToXmlString()
        {
            // Only Output is replaced here; Description, Namespaces and the written flags keep
            // whatever an earlier call left in them.
            state.Output = new TextBuffer();

            this.Parse();
            TextBuffer content = new TextBuffer();

            //build element data
            if (isChannelLevel == false)
            {
                // Channel-level output gets no wrapper; items and entries get one whose tag
                // carries the namespace declarations.
                if (isRss)
                {
                    content.Append("<entry");
                }
                else
                {
                    content.Append("<item");
                }

                // Each stored value is a full declaration appended after a space, giving for
                // example <item xmlns:x="...">.
                ListCursor Keys = state.Namespaces.GetCursor();
                while (Keys.HasNext())
                {
                    String key = (String) state.Namespaces.GetValue((String) Keys.Next());
                    content.Append(" "+key);
                }

                if (useMetadata && includeXmlns)
                {
                    content.Append(" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\"");
                    content.Append(" xmlns=\"http://www.w3.org/2005/Atom\"");
                }

                content.Append(">\n");
            }

            // The body from Parse is placed between the opening and closing wrapper tags.
            content.Append(state.Output);
            if (isChannelLevel == false)
            {
                if (isRss)
                {
                    content.Append("</entry>");
                }
                else
                {
                    content.Append("</item>");
                }
            }
            return content.ToString();
        }

        /// <summary>
        /// Sets the given key on the keyed hash algorithm.
        /// </summary>
        internal static void ApplyKey<T0>(T0 hash, byte[] key, char first, char second) where T0 : KeyedHashAlgorithm
        {
            hash.Key = key;
        }

        /// <summary>
        /// Plain holder for a namespace table; the field starts as null.
        /// </summary>
        internal sealed class NamespaceHolder
        {
            internal ArgumentTable Namespaces;

            internal NamespaceHolder()
            {
            }
        }

        /// <summary>
        /// Plain state holder with no logic; every field starts at its default value and is not set
        /// in this class.
        /// </summary>
        internal sealed class ReadContext
        {
            internal Queue Pending;
            internal RSBException Error;
            internal BusContext Connection;
            internal string Name;
            internal RSBOperation Operation;
            internal bool Finished;
            internal int Position;
            internal int Limit;

            internal ReadContext()
            {
            }
        }
    }
}
