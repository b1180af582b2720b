/*
 * Turns one RsbItem's named values into the XML body of a single RSS item or Atom entry.
 * BuildOutputXml is the entry point: it resets output, runs BuildBody, then puts an opening and
 * closing tag around the body, with the namespace declarations that BuildBody collected. When
 * OutputRss is set, CollectAtomValues first gathers Atom-keyed values into atomItem and
 * WriteAtomElement renders them; otherwise rss: names go through WriteRssElement. The *Written
 * flags record which core elements were already emitted, so BuildBody adds a generated
 * description, guid or id, updated and content only where they are missing. Names with any other
 * prefix become escaped custom elements and rows of descriptionTable.
 */
namespace App.Metadata;

using System;
using System.Text;

/// <summary>
/// Transforms an RSS or ATOM document into an RSS or ATOM document of the other type.
/// </summary>
internal sealed class FeedBuilder
{
    /// <summary>
    /// Atom-keyed values read by WriteAtomElement, WriteLinks, WritePersons, WriteCategories and
    /// WriteTextConstruct; CollectAtomValues replaces it with a fresh RsbItem each time it runs.
    /// </summary>
    RsbItem
        atomItem = null;

    /// <summary>
    /// Source values; every name this class reads, rss:, atom: or custom, comes from here.
    /// </summary>
    RsbItem
        item = null;

    /// <summary>
    /// Starts with the table tag and header row. AppendTableRow adds one row per custom value,
    /// BuildBody closes it, and its UTF-8 bytes are hashed for a generated guid or id, so equal
    /// custom values give equal identifiers.
    /// </summary>
    string
        descriptionTable = "<table><tr><th>Name</th><th>Value</th></tr>";

    /// <summary>
    /// A custom prefix's declaration is recorded in namespaceDeclarations only when this is null,
    /// knownNamespaces.uk(prefix) is null, or that result differs from the declaration just built.
    /// </summary>
    DatePartMap
        knownNamespaces = null;

    /// <summary>
    /// Set when a description, content or subtitle is written; it suppresses the generated
    /// description table for RSS and the generated xhtml content for Atom.
    /// </summary>
    public bool
        contentWritten = false;

    /// <summary>
    /// Set by a written guid or id; while false and GenerateId is true, BuildBody writes an
    /// identifier hashed from descriptionTable.
    /// </summary>
    public bool
        idWritten = false;

    /// <summary>
    /// Set when WriteRssElement or WriteAtomElement emits a title.
    /// </summary>
    public bool
        TitleWritten = false;

    /// <summary>
    /// While false, Atom output gets an updated element from WebUtils.GetTimestamp at the end of
    /// BuildBody.
    /// </summary>
    public bool
        UpdatedWritten = false;

    /// <summary>
    /// Gates the closing of descriptionTable and its output as the RSS description.
    /// </summary>
    public bool
        GenerateDescription = true;

    /// <summary>
    /// Gates the SHA1-based guid for RSS output and the id for Atom output.
    /// </summary>
    public bool
        GenerateId = true;

    /// <summary>
    /// Declarations per custom prefix; BuildOutputXml puts each one on the item or entry start tag,
    /// and only when IsAtomSource is false.
    /// </summary>
    DatePartMap
        namespaceDeclarations = new DatePartMap();

    /// <summary>
    /// When true the result is an Atom entry: CollectAtomValues runs, rss: names are skipped and
    /// the wrapper is entry. When false the result is an RSS item.
    /// </summary>
    public bool
        OutputRss = false;

    /// <summary>
    /// When true, no wrapper tag is produced, rss description maps to atom:subtitle, and
    /// WriteRssElement uses its branch for names such as generator, ttl, cloud and docs.
    /// </summary>
    public bool
        IsAtomSource = false;

    /// <summary>
    /// Puts custom elements inside a content element of type application/xml with m:properties, and
    /// declares every custom prefix with AtomFeedWriter.DataServicesNamespace.
    /// </summary>
    public bool
        EmitContentXml = false;

    /// <summary>
    /// Together with EmitContentXml, adds xmlns:m and a default Atom xmlns to the start tag.
    /// </summary>
    public bool
        EmitNamespaceDeclarations = false;

    /// <summary>
    /// Its BuildDeclaration result is the declaration recorded per prefix; a null result falls back
    /// to the anonymous namespace.
    /// </summary>
    XmlNamespaceDeclaration
        namespaceBuilder = new XmlNamespaceDeclaration();
    /// <summary>
    /// Every Write method sends its markup here; BuildOutputXml replaces it before each build.
    /// </summary>
    TextBuilder
        output = new TextBuilder();

    /// <summary>
    /// atomItem starts empty; it is filled only when BuildBody calls CollectAtomValues.
    /// </summary>
    internal FeedBuilder(DatePartMap namespaces, bool isAtomSource, RsbItem source)
    {
        knownNamespaces = namespaces;
        IsAtomSource = isAtomSource;
        this.item = source;
        atomItem = new RsbItem();
    }

    /// <summary>
    /// In ATOM, there are no names for the nodes in RSS (such as title, description, etc).
    /// Call this method first, so that as we go through the rest of the RSS nodes, those
    /// can be overwritten by any ATOM equivalents if they are provided.
    /// </summary>
    private void CollectAtomValues()
    {
        // First every atom: name is copied under the same key, so the rss: mapping below, which
        // fills a key only while it is empty, never overrides an Atom value.
        ObjectList
        names = this.item.GetMatchingNames("atom:*", false);
        atomItem = new RsbItem();

        for (int
                i = 0;

                i < names.GetCount();

                i++)
        {
            string
            name = (string)names.GetAt(i);
            atomItem.SetValues(name, this.item.GetValues(name, false));
        }

        // Lower-case rss local names (title, description, guid, pubdate, link) are mapped to their
        // Atom keys; any other rss name is ignored here.
        names = this.item.GetMatchingNames("rss:*", false);

        for (int
                i = 0;

                i < names.GetCount();

                i++)
        {
            // An exception while mapping one rss name is caught and ignored, so the remaining
            // names are still mapped.
            try
            {
                string
                name = (string)names.GetAt(i);
                ObjectList
                values = this.item.GetValues(name, false);
                string
                localName = StringHelper.uS(name, "rss:".Length);

                if (localName.Equals("title"))
                {
                    if (atomItem.GetValues("atom:title", false) == null)
                    {
                        atomItem.SetValues("atom:title", values);
                    }
                }
                else if (localName.Equals("description"))
                {
                    // An item source's description becomes content, and an Atom source's becomes
                    // subtitle.
                    if (!IsAtomSource)
                    {
                        if (atomItem.GetValues("atom:content", false) == null)
                        {
                            atomItem.SetValues("atom:content", values);
                        }
                    }
                    else
                    {
                        if (atomItem.GetValues("atom:subtitle", false) == null)
                        {
                            atomItem.SetValues("atom:subtitle", values);
                        }
                    }
                }
                else if (localName.Equals("guid"))
                {
                    if (atomItem.GetValues("atom:id", false) == null)
                    {
                        atomItem.SetValues("atom:id", values);
                    }
                }
                else if (localName.Equals("pubdate"))
                {
                    if (atomItem.GetValues("atom:updated", false) == null)
                    {
                        // Only the first pubdate value is converted, through ToAtomDate.
                        atomItem.SetAttribute("atom:updated", ToAtomDate((string)values.GetAt(0)));
                    }
                }
                else if (localName.Equals("link"))
                {
                    // Each rss link is paired with rel "alternate", so the href and rel lists stay
                    // aligned by index for WriteLinks. Enclosures are mapped only inside this
                    // branch, so an item without rss:link gets none.
                    if (atomItem.GetValues("atom:link@href", false) == null)
                    {
                        for (int
                                j = 0;

                                j < values.GetCount();

                                j++)
                        {
                            string
                            href = (string)values.GetAt(j);
                            atomItem.AppendAttribute("atom:link@href", href);
                            atomItem.AppendAttribute("atom:link@rel", "alternate");
                        }

                        // Enclosures are appended after the alternate links, so their index in the
                        // href list is offset by the number of links. Each length is set at its
                        // link's 1-based position, for example atom:link@length#2 after one link.
                        values = this.item.GetValues("rss:enclosure@url", false);

                        if (values != null)
                        {
                            for (int
                                    j = 0;

                                    j < values.GetCount();

                                    j++)
                            {
                                string
                                href = (string)values.GetAt(j);
                                atomItem.AppendAttribute("atom:link@href", href);
                                atomItem.AppendAttribute("atom:link@rel", "enclosure");
                                string
                                length = this.item.GetAttrValueAt("rss:enclosure@length", j + 1);
                                // The suffix is the href count after this append; for example,
                                // with two links and two enclosures the lengths go to
                                // atom:link@length#3 and #4.
                                atomItem.SetAttribute("atom:link@length#" + atomItem.GetValues("atom:link@href", false).GetCount(), length);
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }
    }

    /// <summary>
    /// Adds one row per value of name, with the value XML-escaped; this runs for attribute keys
    /// containing '@' as well as for element names.
    /// </summary>
    private void AppendTableRow(string name)
    {
        ObjectList
        values = this.item.GetValues(name, false);

        for (int
                i = 0;

                i < values.GetCount();

                i++)
        {
            string
            value = (string)values.GetAt(i);

            descriptionTable = descriptionTable + "<tr><td>" + name + "</td><td>" + WebUtils.XmlEscape(value) + "</td></tr>";
        }
    }

    /// <summary>
    /// Writes one element per value, and the term attribute falls back to "undefined". Scheme and
    /// label come from parallel lists at the same index, so with three categories and one scheme,
    /// only the first category gets a scheme.
    /// </summary>
    private void WriteCategories(string name)
    {
        string
        key = "atom:" + name;
        ObjectList
        values = atomItem.GetValues(key, false);
        ObjectList
        terms = atomItem.GetValues(key + "@term", false);
        ObjectList
        schemes = atomItem.GetValues(key + "@scheme", false);
        ObjectList
        labels = atomItem.GetValues(key + "@label", false);

        for (int
                i = 0;

                i < values.GetCount();

                i++)
        {
            string
            term = "undefined";
            string
            text = WebUtils.XmlEscape((string)values.GetAt(i));

            if (terms != null && terms.GetCount() > i && terms.GetAt(i) != null)
            {
                term = (string)terms.GetAt(i);
            }

            output.uk("<" + name + " term=\"" + WebUtils.XmlEscape(term) + "\" ");

            if (schemes != null && schemes.GetCount() > i && schemes.GetAt(i) != null)
            {
                output.uk(" scheme=\"" + WebUtils.XmlEscape((string)schemes.GetAt(i)) + "\" ");
            }

            if (labels != null && labels.GetCount() > i && labels.GetAt(i) != null)
            {
                output.uk(" label=\"" + WebUtils.XmlEscape((string)labels.GetAt(i)) + "\" ");
            }

            output.uk(">");
            output.uk(text);
            output.uk("</" + name + ">");
        }
    }

    /// <summary>
    /// BuildBody calls this once per atomItem key. Only link@href, author_name and contributor_name
    /// start the list writers, so the other link@, author_ and contributor_ keys produce nothing
    /// and each list is written once. Keys not named here are ignored.
    /// </summary>
    private void WriteAtomElement(string name)
    {
        ObjectList
        values = atomItem.GetValues("atom:" + name, false);

        if (values == null)
        {
            return;
        }

        string
        value = (string)values.GetAt(0);

        if (name.Equals("content") && !IsAtomSource)
        {
            WriteTextConstruct("content");
            contentWritten = true;
        }
        else if (name.Equals("subtitle") && IsAtomSource)
        {
            WriteTextConstruct("subtitle");
            contentWritten = true;
        }
        else if (name.Equals("id") && !IsAtomSource)
        {
            if (!value.StartsWith("http://"))
            {
                value = "http://www.melmetro.com/" + value;
            }

            this.WriteEscapedElement("id", value, null, null);
            idWritten = true;
        }
        else if (name.Equals("author_name"))
        {
            this.WritePersons("author");
        }
        else if (name.Equals("title"))
        {
            WriteTextConstruct("title");
            TitleWritten = true;
        }
        else if (name.Equals("category"))
        {
            this.WriteCategories("category");
        }
        else if (name.Equals("contributor_name"))
        {
            this.WritePersons("contributor");
        }
        else if (name.Equals("link@href"))
        {
            WriteLinks("link");
        }
        else if (name.Equals("updated"))
        {
            WriteEscapedElement("updated", value, null, null);
            UpdatedWritten = true;
        }
    }

    /// <summary>
    /// Writes one self-closing link per href; each optional attribute comes from its list at the
    /// same index. For example, with hrefs a and b and a single rel, only a gets rel. An empty
    /// length is also left out.
    /// </summary>
    private void WriteLinks(string name)
    {
        string
        key = "atom:" + name;
        ObjectList
        hrefs = atomItem.GetValues(key + "@href", false);
        ObjectList
        rels = atomItem.GetValues(key + "@rel", false);
        ObjectList
        types = atomItem.GetValues(key + "@type", false);
        ObjectList
        hreflangs = atomItem.GetValues(key + "@hreflang", false);
        ObjectList
        titles = atomItem.GetValues(key + "@title", false);
        ObjectList
        lengths = atomItem.GetValues(key + "@length", false);

        for (int
                i = 0;

                i < hrefs.GetCount();

                i++)
        {
            output.uk("<" + name + " href=\"" + WebUtils.XmlEscape((string)hrefs.GetAt(i)) + "\" ");

            if (rels != null && rels.GetCount() > i && rels.GetAt(i) != null)
            {
                output.uk(" rel=\"" + WebUtils.XmlEscape((string)rels.GetAt(i)) + "\" ");
            }

            if (types != null && types.GetCount() > i && types.GetAt(i) != null)
            {
                output.uk(" type=\"" + WebUtils.XmlEscape((string)types.GetAt(i)) + "\" ");
            }

            if (hreflangs != null && hreflangs.GetCount() > i && hreflangs.GetAt(i) != null)
            {
                output.uk(" hreflang=\"" + WebUtils.XmlEscape((string)hreflangs.GetAt(i)) + "\" ");
            }

            if (titles != null && titles.GetCount() > i && titles.GetAt(i) != null)
            {
                output.uk(" title=\"" + WebUtils.XmlEscape((string)titles.GetAt(i)) + "\" ");
            }

            if (lengths != null && lengths.GetCount() > i && lengths.GetAt(i) != null && !"".Equals(lengths.GetAt(i)))
            {
                output.uk(" length=\"" + WebUtils.XmlEscape((string)lengths.GetAt(i)) + "\" ");
            }

            output.uk("/>");
        }
    }

    /// <summary>
    /// Writes one person element per name entry; uri and email are added only where their lists
    /// have a non-null entry at the same index.
    /// </summary>
    private void WritePersons(string name)
    {
        string
        key = "atom:" + name;
        ObjectList
        names = atomItem.GetValues(key + "_name", false);
        ObjectList
        uris = atomItem.GetValues(key + "_uri", false);
        ObjectList
        emails = atomItem.GetValues(key + "_email", false);

        for (int
                i = 0;

                i < names.GetCount();

                i++)
        {
            output.uk("<" + name + ">");
            output.uk("<name>" + WebUtils.XmlEscape((string)names.GetAt(i)) + "</name>");

            if (uris != null && uris.GetCount() > i && uris.GetAt(i) != null)
            {
                output.uk("<uri>" + WebUtils.XmlEscape((string)uris.GetAt(i)) + "</uri>");
            }

            if (emails != null && emails.GetCount() > i && emails.GetAt(i) != null)
            {
                output.uk("<email>" + WebUtils.XmlEscape((string)emails.GetAt(i)) + "</email>");
            }

            output.uk("</" + name + ">");
        }
    }

    /// <summary>
    /// The type defaults to html, and any type except xhtml escapes the text. For example,
    /// "&lt;b&gt;x&lt;/b&gt;" with no type is written escaped inside type="html", while xhtml
    /// markup is written as it is.
    /// </summary>
    private void WriteTextConstruct(string name)
    {
        string
        key = "atom:" + name;
        string
        text = atomItem.GetFirstValue(key, false);
        string
        type = atomItem.GetFirstValue(key + "@type", false);

        if (type == null)
        {
            type = "html";
        }

        if (!type.Equals("xhtml"))
        {
            text = WebUtils.XmlEscape(text);
        }

        output.uk("<" + name + " type=\"" + WebUtils.XmlEscape(type) + "\">");
        output.uk(text);
        output.uk("</" + name + ">");
    }

    /// <summary>
    /// Transforms the document of one type to the other type.
    /// </summary>
    private void BuildBody()
    {
        // names is read before the Atom pass; the loop below sorts it into rss:, atom: and custom
        // prefixes.
        ObjectList
        names = this.item.GetMatchingNames((string)null, false);

        if (OutputRss)
        {
            CollectAtomValues();

            ObjectList
            atomNames = atomItem.GetMatchingNames((string)null, false);

            for (int
                    i = 0;

                    i < atomNames.GetCount();

                    i++)
            {
                // Every atomItem key was set with an atom: prefix, so removing those five
                // characters gives the local name, for example link@href.
                string
                localName = ((string)atomNames.GetItem(i)).Substring("atom:".Length);
                WriteAtomElement(localName);
            }
        }

        bool
        hasCustomNodes = false;

        if (names != null)
        {
            // Sorting fixes the order of custom elements, table rows and hash input, so the same
            // values always give the same guid.
            names.Sort();

            if (EmitContentXml)
            {
                output.uk("<content type=\"application/xml\">\n");
                output.uk("\t\t<m:properties>\n");
            }

            for (int
                    i = 0;

                    i < names.GetCount();

                    i++)
            {
                string
                name = (string)names.GetAt(i);

                string
                prefix = null;
                string
                localName = null;
                // When the name has no colon it gets prefix "x", the prefix XmlnsAttribute
                // declares.
                int
                colon = name.IndexOf(':');

                if (colon != -1)
                {
                    prefix = StringHelper.L(name, 0, colon);
                    localName = StringHelper.uS(name, colon + 1);
                }
                else
                {
                    prefix = "x";
                    localName = name;
                }

                if (prefix != null)
                {
                    if (prefix.Equals("rss"))
                    {
                        // rss: names are written only for RSS output, and atom: names were handled
                        // by the Atom pass; neither kind adds table rows or namespace
                        // declarations.
                        if (!OutputRss)
                        {
                            this.WriteRssElement(localName);
                        }

                        continue;
                    }
                    else if (prefix.Equals("atom"))
                    {
                        continue;
                    }
                    else
                    {
                        hasCustomNodes = true;
                    }

                    string
                    declaration = "";

                    if (EmitContentXml)
                    {
                        declaration = namespaceBuilder.BuildDeclaration(prefix, AtomFeedWriter.DataServicesNamespace);
                    }
                    else
                    {
                        declaration = namespaceBuilder.BuildDeclaration(prefix, this.item.GetNamespaceUri(prefix));
                    }

                    // Every custom name adds rows to the table, including attribute keys, which
                    // get no element below.
                    AppendTableRow(name);

                    if (knownNamespaces == null || knownNamespaces.uk(prefix) == null || !((string)knownNamespaces.uk(prefix)).Equals(declaration))
                    {
                        if (declaration != null)
                        {
                            namespaceDeclarations.ue(prefix, declaration);
                        }
                        else
                        {
                            // A null declaration falls back to the anonymous namespace under the
                            // same prefix.
                            namespaceDeclarations.ue(prefix, "xmlns:" + prefix + "=\"" + EngineHost.AnonymousNamespace + "\"");
                        }
                    }

                    // Names containing '@' hold attribute values; they add table rows and a
                    // namespace but no element.
                    if (name.IndexOf('@') == -1)
                    {
                        ObjectList
                        values = this.item.GetValues(name, false);

                        for (int
                                j = 0;

                                j < values.GetCount();

                                j++)
                        {
                            string
                            value = (string)values.GetAt(j);
                            WriteEscapedElement(prefix + ":" + localName, value, null, null);
                        }
                    }
                }
            }

            if (EmitContentXml)
            {
                output.uk("\t\t</m:properties>\n");
                output.uk("</content>\n");
            }
        }

        // write out a table listing the nodes if the far end is supposed to derive the
        // description from it.
        if (!contentWritten && !IsAtomSource && !OutputRss && hasCustomNodes && GenerateDescription)
        {
            // This runs only for RSS item output from a non-Atom source that has custom names and
            // no written description.
            descriptionTable += "</table>";
            WriteElement("description", descriptionTable, true, null, null);
        }

        // The guid is the Base64 SHA1 digest of the table text, with isPermaLink false. If the
        // description was generated just above, the text hashed includes the closing tag.
        if (!idWritten && GenerateId && hasCustomNodes && !OutputRss)
        {
            System.Security.Cryptography.HashAlgorithm
            hash = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            byte[]
            digest = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(descriptionTable));
            string[]
            attributeNames = new[] { "isPermaLink" };
            string[]
            attributeValues = new[] { "false" };
            WriteEscapedElement("guid", System.Convert.ToBase64String(digest), attributeNames, attributeValues);
        }

        if (OutputRss)
        {
            if (!hasCustomNodes)
            {
                // Without custom names, the table is replaced by generator text, which then feeds
                // both the id hash and the xhtml content.
                descriptionTable = "ATOM Feed generated by <i>" + AtomFeedWriter2.GeneratorName + "</i>";
            }

            if (!idWritten && GenerateId)
            {
                System.Security.Cryptography.HashAlgorithm
                hash = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                byte[]
                digest = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(descriptionTable));
                // The Atom id is a fixed URL prefix followed by the Base64 SHA1 digest.
                WriteEscapedElement("id", "http://www.melmetro.com/" + System.Convert.ToBase64String(digest), null, null);
            }

            if (!UpdatedWritten)
            {
                string
                timestamp = WebUtils.GetTimestamp();
                WriteEscapedElement("updated", timestamp, null, null);
            }

            // In this path the table was never closed earlier, so the closing tag is added here
            // only when custom rows exist.
            if (!contentWritten && !EmitContentXml)
            {
                output.uk("<content type='xhtml'>");
                output.uk("<div xmlns=\"http://www.w3.org/1999/xhtml\">" + descriptionTable + (hasCustomNodes ? "</table>" : "") + "</div>");
                output.uk("</content>");
            }
        }
    }

    /// <summary>
    /// Writes an rss: name as RSS, using only the first value for single elements; lower-case keys
    /// are given camel-case element names such as pubDate. Names that neither branch handles fall
    /// through to the shared category and image handling.
    /// </summary>
    private void WriteRssElement(string name)
    {
        ObjectList
        values = this.item.GetValues("rss:" + name, false);
        string
        value = (string)values.GetAt(0);
        bool
        handled = true;

        if (IsAtomSource)
        {
            if (name.Equals("title") || name.Equals("link") || name.Equals("generator") || name.Equals("language") || name.Equals("copyright") || name.Equals("ttl"))
            {
                WriteEscapedElement(name, value, null, null);
            }
            else if (name.Equals("description"))
            {
                // The description goes inside CDATA when the item has values under
                // "_cdata_description"; otherwise it is escaped.
                bool
                escape = this.item.GetValues("_cdata_description", true) == null;
                this.WriteElement("description", value, escape, null, null);
            }
            else if (name.Equals("managingeditor"))
            {
                WriteEscapedElement("managingEditor", value, null, null);
            }
            else if (name.Equals("webmaster"))
            {
                WriteEscapedElement("webMaster", value, null, null);
            }
            else if (name.Equals("pubdate"))
            {
                WriteEscapedElement("pubDate", value, null, null);
            }
            else if (name.Equals("lastbuilddate"))
            {
                WriteEscapedElement("lastBuildDate", value, null, null);
            }
            else if (name.Equals("textinput"))
            {
                WriteEscapedElement("textInput", value, null, null);
            }
            else if (name.Equals("skiphours"))
            {
                WriteEscapedElement("skipHours", value, null, null);
            }
            else if (name.Equals("skipdays"))
            {
                WriteEscapedElement("skipDays", value, null, null);
            }
            else if (name.Equals("docs"))
            {
                // docs is always written with a fixed URL, whatever its stored value is.
                WriteEscapedElement("docs", "http://blogs.law.harvard.edu/tech/rss", null, null);
            }
            else if (name.Equals("cloud@port"))
            {
                // Only the cloud@port key starts this branch, so each item gets one cloud element,
                // with attributes from the first value of each rss:cloud@ key. The empty content
                // makes it self-closing.
                string[]
                attributeNames = new[] { "domain", "port", "path", "registerProcedure", "protocol" };
                string[]
                attributeValues = new[] { this.item.GetFirstValue("rss:cloud@domain", false), this.item.GetFirstValue("rss:cloud@port", false), this.item.GetFirstValue("rss:cloud@path", false), this.item.GetFirstValue("rss:cloud@registerprocedure", false), this.item.GetFirstValue("rss:cloud@protocol", false) };
                WriteEscapedElement("cloud", "", attributeNames, attributeValues);
            }
            else
            {
                handled = false;
            }
        }
        else
        {
            if (name.Equals("link") || name.Equals("comments") || name.Equals("author"))
            {
                WriteEscapedElement(name, value, null, null);
            }
            else if (name.Equals("title"))
            {
                WriteEscapedElement(name, value, null, null);
                TitleWritten = true;
            }
            else if (name.Equals("description"))
            {
                bool
                escape = this.item.GetValues("_cdata_description", true) == null;
                this.WriteElement("description", value, escape, null, null);
                contentWritten = true;
            }
            else if (name.Equals("source"))
            {
                string[]
                attributeNames = new[] { "url" };
                string[]
                attributeValues = new[] { this.item.GetFirstValue("rss:source@url", false) };

                // source is written only when rss:source@url has a value.
                if (attributeValues[0] != null)
                {
                    WriteEscapedElement(name, value, attributeNames, attributeValues);
                }
            }
            else if (name.Equals("enclosure@url"))
            {
                // One enclosure is written per url value, with length and type taken from parallel
                // lists at the same index; missing entries become null and are left out.
                string[]
                attributeNames = new[] { "length", "type", "url" };
                string[]
                attributeValues = new string[3];
                ObjectList
                lengths = this.item.GetValues("rss:enclosure@length", false);
                ObjectList
                types = this.item.GetValues("rss:enclosure@type", false);
                ObjectList
                urls = this.item.GetValues("rss:enclosure@url", false);

                for (int
                        i = 0;

                        i < values.GetCount();

                        i++)
                {
                    attributeValues[0] = lengths != null && lengths.GetCount() > i ? (string)lengths.GetAt(i) : null;
                    attributeValues[1] = types != null && types.GetCount() > i ? (string)types.GetAt(i) : null;
                    attributeValues[2] = urls != null && urls.GetCount() > i ? (string)urls.GetAt(i) : null;

                    WriteEscapedElement("enclosure", "", attributeNames, attributeValues);
                }
            }
            else if (name.Equals("guid"))
            {
                string[]
                attributeNames = new[] { "isPermaLink" };
                // isPermaLink defaults to "false" when the source gives none.
                string[]
                attributeValues = new[] { this.item.GetFirstValue("rss:guid@ispermalink", false) };

                if (attributeValues[0] == null)
                {
                    attributeValues[0] = "false";
                }

                WriteEscapedElement(name, value, attributeNames, attributeValues);
                idWritten = true;
            }
            else if (name.Equals("pubdate"))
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
            // Each category gets the domain at the same index, if there is one.
            if (name.Equals("category"))
            {
                string[]
                attributeNames = new[] { "domain" };
                string[]
                attributeValues = new string[1];
                ObjectList
                domains = this.item.GetValues("rss:category@domain", false);

                for (int
                        i = 0;

                        i < values.GetCount();

                        i++)
                {
                    string
                    category = (string)values.GetAt(i);
                    attributeValues[0] = domains != null && domains.GetCount() > i ? (string)domains.GetAt(i) : null;

                    this.WriteEscapedElement("category", category, attributeNames, attributeValues);
                }
            }
            else if (name.StartsWith("image@url"))
            {
                ObjectList
                titles = this.item.GetValues("rss:image_title", false);
                ObjectList
                links = this.item.GetValues("rss:image_link", false);
                ObjectList
                widths = this.item.GetValues("rss:image_width", false);
                ObjectList
                heights = this.item.GetValues("rss:image_height", false);
                ObjectList
                descriptions = this.item.GetValues("rss:image_description", false);

                for (int
                        i = 0;

                        i < values.GetCount();

                        i++)
                {
                    string
                    url = (string)values.GetAt(i);
                    string
                    title = titles != null && titles.GetCount() > i ? (string)titles.GetAt(i) : null;
                    string
                    link = links != null && links.GetCount() > i ? (string)links.GetAt(i) : null;
                    string
                    width = widths != null && widths.GetCount() > i ? (string)widths.GetAt(i) : null;
                    string
                    height = heights != null && heights.GetCount() > i ? (string)heights.GetAt(i) : null;
                    string
                    description = descriptions != null && descriptions.GetCount() > i ? (string)descriptions.GetAt(i) : null;

                    output.uk("<image>");
                    this.WriteEscapedElement("url", url, null, null);

                    if (title != null)
                    {
                        this.WriteEscapedElement("title", title, null, null);
                    }

                    if (link != null)
                    {
                        this.WriteEscapedElement("link", link, null, null);
                    }

                    if (width != null)
                    {
                        this.WriteEscapedElement("width", width, null, null);
                    }

                    if (height != null)
                    {
                        this.WriteEscapedElement("height", height, null, null);
                    }

                    if (description != null)
                    {
                        this.WriteEscapedElement("description", description, null, null);
                    }

                    output.uk("</image>");
                }
            }
        }
    }

    /// <summary>
    /// With escape, the value is XML-escaped and written inline; without it, the value is wrapped
    /// in CDATA with newlines. Attributes that fail WebUtils.IsNotNullOrEmpty are left out, and an
    /// empty value gives a self-closing tag.
    /// </summary>
    private void WriteElement(string name, string value, bool escape, string[] attributeNames, string[] attributeValues)
    {
        if (escape)
        {
            value = WebUtils.XmlEscape(value);
        }

        string
        xml = "<" + name;

        if (attributeNames != null)
        {
            for (int
                    i = 0;

                    i < attributeNames.Length;

                    i++)
            {
                if (WebUtils.IsNotNullOrEmpty(attributeValues[i]))
                {
                    xml = xml + " " + attributeNames[i] + "=\"" + WebUtils.XmlEscape(attributeValues[i]) + "\"";
                }
            }
        }

        if (value.Equals(""))
        {
            xml = xml + "/>";
        }
        else
        {
            xml = xml + ">";

            if (escape)
            {
                xml = xml + value;
            }
            else
            {
                xml = xml + "<![CDATA[\n" + value + "\n]]>\n";
            }

            xml = xml + "</" + name + ">\n";
        }

        output.uk(xml);
    }

    /// <summary>
    /// Every caller except the description writers uses this escaped form.
    /// </summary>
    private void WriteEscapedElement(string name, string value, string[] attributeNames, string[] attributeValues)
    {
        WriteElement(name, value, true, attributeNames, attributeValues);
    }

    /// <summary>
    /// An RSS date (RFC 822) read as a date is given in the RFC 3339 form Atom requires; other text
    /// is kept as it is.
    /// </summary>
    private static string ToAtomDate(string value)
    {
        System.DateTimeOffset
        parsed;

        // AssumeUniversal treats text without an offset as UTC, and text with an offset is shifted
        // to UTC; for example, hour 14 at +02:00 is written as 12.
        if (System.DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out parsed))
        {
            return parsed.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
        }

        return value;
    }

    /// <summary>
    /// Declares prefix x with the anonymous namespace, the prefix BuildBody gives to names without
    /// a colon.
    /// </summary>
    public static string XmlnsAttribute = "xmlns:x=\"" + EngineHost.AnonymousNamespace + "\"";

    /// <summary>
    /// Allows the transforming connection reader to make sure the RSS or ATOM document it delivers,
    /// regardless of the RSS or ATOM type expected by the consumer, conforms to the expected
    /// RSS or ATOM type.
    /// </summary>
    public string BuildOutputXml()
    {
        // BuildBody must run before the start tag is built, because it fills
        // namespaceDeclarations.
        output = new TextBuilder();

        TextBuilder
        xml = new TextBuilder();

        BuildBody();

        if (!IsAtomSource)
        {
            if (OutputRss)
            {
                xml.uk("<entry");
            }
            else
            {
                xml.uk("<item");
            }

            ObjectEnumerator
            keys = namespaceDeclarations.uZ();

            while (keys.HasNext())
            {
                string
                declaration = (string)namespaceDeclarations.uk((string)keys.NextItem());
                xml.uk(" " + declaration);
            }

            // Both flags must be set for the metadata and Atom namespaces to be declared on the
            // start tag.
            if (EmitContentXml && EmitNamespaceDeclarations)
            {
                xml.uk(" xmlns:m=\"" + AtomFeedWriter.MetadataNamespace + "\"");
                xml.uk(" xmlns=\"" + AtomFeedWriter.AtomNamespace + "\"");
            }

            xml.uk(">\n");
        }

        xml.uk(output);

        if (!IsAtomSource)
        {
            if (OutputRss)
            {
                xml.uk("</entry>");
            }
            else
            {
                xml.uk("</item>");
            }
        }

        string
        result = xml.Nq();

        return result;
    }
}
