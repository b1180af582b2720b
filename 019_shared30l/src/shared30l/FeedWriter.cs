/*
 * Turns one set of prefixed source values into the XML of a single feed element: an RSS item, an
 * Atom entry, or, when SourceIsAtom, the child elements with no wrapper. Render starts a new
 * buffer and runs WriteBody, which goes through the source names. In that pass rss names become
 * RSS elements unless UseRss is set. With UseRss, MapRssToAtom first folds the RSS values into
 * atomValues and WriteAtomElement writes Atom elements from them. Names under other prefixes are
 * written as extension elements, collected into namespace declarations and logged as rows of an
 * HTML summary table. Flags such as IdWritten and ContentWritten are set during the pass and
 * decide afterwards whether a description, a hashed guid or id, an updated time or summary content
 * is added. Render then writes the opening tag with the collected declarations, the body and the
 * closing tag.
 */
using System;
using System.Security.Cryptography;
using System.Text;
namespace shared30l
{
	internal sealed class FeedWriter
	{
		/// <summary>
		/// Atom-side values keyed like "atom:title" or "atom:link@href"; MapRssToAtom rebuilds it,
		/// and the Atom writers (links, persons, categories, text elements) read only from it.
		/// </summary>
		private ItemAttributes atomValues = null;
		private ItemAttributes sourceValues = null; //Original feed information table
		/// <summary>
		/// Starts with the header row. AppendSummaryRow adds rows, and "&lt;/table&gt;" is appended
		/// only where the table is written out, so the text hashed for an id may or may not end
		/// with it.
		/// </summary>
		private string summaryTable = "<table><tr><th>Name</th><th>Value</th></tr>";
		/// <summary>
		/// Prefix-to-declaration map of declarations that already exist; an extension prefix whose
		/// declaration equals the stored one is not declared again on the item.
		/// </summary>
		private AttributeMap knownNamespaces = null;
		/// <summary>
		/// These flags are set while elements are written and read after the name loop in WriteBody
		/// to choose default elements; Render does not clear them.
		/// </summary>
		public bool ContentWritten = false;
		public bool IdWritten = false;
		public bool TitleWritten = false;
		public bool UpdatedWritten = false;
		public bool WriteDescription = true;
		public bool GenerateIds = true;
		/// <summary>
		/// Prefix-to-declaration map filled by WriteBody and written as attributes on the opening
		/// item or entry tag.
		/// </summary>
		private AttributeMap namespaces = new AttributeMap();
		/// <summary>
		/// When set, the output is an Atom entry built from atomValues, and rss names in the source
		/// are not written directly.
		/// </summary>
		public bool UseRss = false;
		public bool SourceIsAtom = false;
		private NamespaceDeclaration namespaceDeclaration = new NamespaceDeclaration();
		private OutputBuffer buffer = new OutputBuffer(); //The XML string builder
		/// <summary>
		/// When set, extension values are wrapped in an application/xml content element with
		/// m:properties, and extension prefixes are declared with the data services namespace.
		/// </summary>
		public bool SkipContent = false;
		public bool IncludeExtraNamespaces = false;
		/// <summary>
		/// Declaration for the "x" prefix, which WriteBody gives to names that have no colon.
		/// </summary>
		public static string XNamespaceAttribute = "xmlns:x=\"" + RssRequestProcessor.AnonymousUser + "\"";
		/// <summary>
		/// sourceIsAtom switches WriteRssElement and WriteAtomElement between their two sets of
		/// names and drops the item/entry wrapper in Render; atomValues stays empty until
		/// MapRssToAtom runs.
		/// </summary>
		internal FeedWriter(AttributeMap knownNamespaces, bool sourceIsAtom, ItemAttributes source)
		{
			this.knownNamespaces = knownNamespaces;
			this.SourceIsAtom = sourceIsAtom;
			this.sourceValues = source;
			this.atomValues = new ItemAttributes();
		}
		/// <summary>
		/// Existing atom values are copied first, and each RSS mapping below only fills an Atom key
		/// that is still empty, so Atom data always wins over RSS data.
		/// </summary>
		private void MapRssToAtom()
		{
			StringList names = this.sourceValues.ListAttrNames("atom:*", false);
			this.atomValues = new ItemAttributes();
			for (int i = 0; i < names.nU(); i++)
			{
				string name = (string)names.y(i);
				this.atomValues.SetValues(name, this.sourceValues.GetValues(name, false));
			}
			// Each rss name is mapped inside its own try block, so a failure on one name only
			// skips that name's mapping.
			names = this.sourceValues.ListAttrNames("rss:*", false);
			for (int i = 0; i < names.nU(); i++)
			{
				try
				{
					string name = (string)names.y(i);
					StringList values = this.sourceValues.GetValues(name, false);
					string localName = AttributeNameMatcher.rm(name, StringChecks.e("rss:", 45, 78));
					if (StringChecks.p(localName, "title", 695, 724))
					{
						if (this.atomValues.GetValues("atom:title", false) == null)
						{
							this.atomValues.SetValues("atom:title", values);
						}
					}
					else
					{
						// The description becomes the subtitle for Atom sources and the content
						// otherwise, matching which of the two WriteAtomElement writes in each
						// mode.
						if (StringChecks.p(localName, "description", 701, 734))
						{
							if (this.SourceIsAtom)
							{
								if (this.atomValues.GetValues("atom:subtitle", false) == null)
								{
									this.atomValues.SetValues("atom:subtitle", values);
								}
							}
							else
							{
								if (this.atomValues.GetValues("atom:content", false) == null)
								{
									this.atomValues.SetValues("atom:content", values);
								}
							}
						}
						else
						{
							if (StringChecks.p(localName, "guid", 348, 319))
							{
								if (this.atomValues.GetValues("atom:id", false) == null)
								{
									this.atomValues.SetValues("atom:id", values);
								}
							}
							else
							{
								if (StringChecks.p(localName, "pubdate", 652, 751))
								{
									if (this.atomValues.GetValues("atom:updated", false) == null)
									{
										// Only the first pubdate value is used; ToAtomDate
										// converts it when it parses as a date.
										this.atomValues.SetAttr("atom:updated", ToAtomDate((string)values.y(0)));
									}
								}
								else
								{
									if (StringChecks.p(localName, "link", 710, 677))
									{
										// Enclosures are mapped only inside this branch, so they
										// become Atom links only when the source has an rss link
										// and atomValues has no link href yet.
										if (this.atomValues.GetValues("atom:link@href", false) == null)
										{
											for (int j = 0; j < values.nU(); j++)
											{
												string href = (string)values.y(j);
												this.atomValues.AppendAttr("atom:link@href", href);
												// Each href is given its rel right away, which keeps
												// the rel list aligned by index with the href list
												// that WriteLinks reads.
												this.atomValues.AppendAttr("atom:link@rel", "alternate");
											}
											values = this.sourceValues.GetValues("rss:enclosure@url", false);
											if (values != null)
											{
												for (int k = 0; k < values.nU(); k++)
												{
													string href = (string)values.y(k);
													this.atomValues.AppendAttr("atom:link@href", href);
													this.atomValues.AppendAttr("atom:link@rel", "enclosure");
													// Example: one rss link and two enclosures bring the
													// href count to 2 and then 3, so the two lengths
													// land at positions 2 and 3, next to their enclosure
													// links, and position 1 gets none.
													string value = this.sourceValues.GetAttrAt("rss:enclosure@length", k + 1);
													// The length is set at its link's 1-based position in
													// the "atom:link@length" list that WriteLinks reads.
													this.atomValues.SetAttr("atom:link@length#" + this.atomValues.GetValues("atom:link@href", false).nU(), value);
												}
											}
										}
									}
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
		/// Adds one row per value of the named source entry, with both name and value HTML-encoded
		/// so the rows can be embedded as markup.
		/// </summary>
		private void AppendSummaryRow(string name)
		{
			StringList values = this.sourceValues.GetValues(name, false);
			for (int i = 0; i < values.nU(); i++)
			{
				string text = (string)values.y(i);
				this.summaryTable = this.summaryTable + "<tr><td>" + WebUtils.HtmlEncode(name) + "</td><td>" + WebUtils.HtmlEncode(text) + "</td></tr>";
			}
		}
		/// <summary>
		/// Writes one element per value of atom:&lt;element&gt;, taking term, scheme and label from
		/// the lists at the same index. Term falls back to "undefined" because Atom requires it; a
		/// missing scheme or label is simply left out.
		/// </summary>
		private void WriteCategories(string element)
		{
			string key = "atom:" + element;
			StringList values = this.atomValues.GetValues(key, false);
			StringList terms = this.atomValues.GetValues(key + "@term", false);
			StringList schemes = this.atomValues.GetValues(key + "@scheme", false);
			StringList labels = this.atomValues.GetValues(key + "@label", false);
			for (int i = 0; i < values.nU(); i++)
			{
				string term = "undefined";
				string text = WebUtils.HtmlEncode((string)values.y(i));
				if (terms != null && terms.nU() > i)
				{
					if (terms.y(i) != null)
					{
						term = (string)terms.y(i);
					}
				}
				this.buffer.nq("<" + element + " term=\"" + WebUtils.HtmlEncode(term) + "\" ");
				if (schemes != null && schemes.nU() > i)
				{
					if (schemes.y(i) != null)
					{
						this.buffer.nq(" scheme=\"" + WebUtils.HtmlEncode((string)schemes.y(i)) + "\" ");
					}
				}
				if (labels != null && labels.nU() > i)
				{
					if (labels.y(i) != null)
					{
						this.buffer.nq(" label=\"" + WebUtils.HtmlEncode((string)labels.y(i)) + "\" ");
					}
				}
				this.buffer.nq(">");
				this.buffer.nq(text);
				this.buffer.nq("</" + element + ">");
			}
		}
		/// <summary>
		/// Writes the Atom element for one atomValues name such as "title" or "link@href".
		/// Companion names like "link@rel" or "author_uri" reach no branch and write nothing, since
		/// WriteLinks and WritePersons emit them together with their group.
		/// </summary>
		private void WriteAtomElement(string name)
		{
			string key = "atom:" + name;
			StringList values = this.atomValues.GetValues(key, false);
			if (values == null)
			{
				return;
			}
			string value = (string)values.y(0);
			// Content is written only for non-Atom sources and subtitle only for Atom sources; in
			// the other mode that name writes nothing.
			if (StringChecks.p(name, "content", 983, 948))
			{
				if (!this.SourceIsAtom)
				{
					this.WriteTextElement("content");
					this.ContentWritten = true;
					return;
				}
			}
			else
			{
				if (StringChecks.p(name, "subtitle", 150, 245))
				{
					if (this.SourceIsAtom)
					{
						this.WriteTextElement("subtitle");
						this.ContentWritten = true;
						return;
					}
				}
				else
				{
					if (StringChecks.p(name, "id", 616, 523))
					{
						if (!this.SourceIsAtom)
						{
							if (!value.StartsWith("http://"))
							{
								value = "http://www.feedhost.example/" + value;
							}
							this.WriteValue("id", value, null, null);
							this.IdWritten = true;
							return;
						}
					}
					else
					{
						if (StringChecks.p(name, "author_name", 796, 895))
						{
							this.WritePersons("author");
							return;
						}
						if (StringChecks.p(name, "title", 805, 838))
						{
							this.WriteTextElement("title");
							this.TitleWritten = true;
							return;
						}
						if (StringChecks.p(name, "category", 909, 1006))
						{
							this.WriteCategories("category");
							return;
						}
						if (StringChecks.p(name, "contributor_name", 490, 393))
						{
							this.WritePersons("contributor");
							return;
						}
						if (StringChecks.p(name, "link@href", 623, 524))
						{
							this.WriteLinks("link");
							return;
						}
						// Unlike the other branches, this one uses a plain, case-sensitive Equals.
						if (name.Equals("updated"))
						{
							this.WriteValue("updated", value, null, null);
							this.UpdatedWritten = true;
							return;
						}
					}
				}
			}
		}
		/// <summary>
		/// An RSS date (RFC 822) read as a date is given in the RFC 3339 form Atom requires; other
		/// text is kept as it is.
		/// </summary>
		private static string ToAtomDate(string value)
		{
			System.DateTimeOffset parsed;
			// Text without an offset is taken as UTC, and every parsed value is converted to UTC
			// and written with a literal Z.
			if (System.DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out parsed))
			{
				return parsed.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
			}
			return value;
		}
		/// <summary>
		/// Writes one self-closed link per href. The rel, type, hreflang, title and length lists
		/// are matched by index, and an attribute is written only where its list has a non-null
		/// entry at that index.
		/// </summary>
		private void WriteLinks(string element)
		{
			string key = "atom:" + element;
			StringList hrefs = this.atomValues.GetValues(key + "@href", false);
			StringList rels = this.atomValues.GetValues(key + "@rel", false);
			StringList types = this.atomValues.GetValues(key + "@type", false);
			StringList hreflangs = this.atomValues.GetValues(key + "@hreflang", false);
			StringList titles = this.atomValues.GetValues(key + "@title", false);
			StringList lengths = this.atomValues.GetValues(key + "@length", false);
			for (int i = 0; i < hrefs.nU(); i++)
			{
				this.buffer.nq("<" + element + " href=\"" + WebUtils.HtmlEncode((string)hrefs.y(i)) + "\" ");
				if (rels != null)
				{
					if (rels.nU() > i)
					{
						if (rels.y(i) != null)
						{
							this.buffer.nq(" rel=\"" + WebUtils.HtmlEncode((string)rels.y(i)) + "\" ");
						}
					}
				}
				if (types != null)
				{
					if (types.nU() > i)
					{
						if (types.y(i) != null)
						{
							this.buffer.nq(" type=\"" + WebUtils.HtmlEncode((string)types.y(i)) + "\" ");
						}
					}
				}
				if (hreflangs != null)
				{
					if (hreflangs.nU() > i)
					{
						if (hreflangs.y(i) != null)
						{
							this.buffer.nq(" hreflang=\"" + WebUtils.HtmlEncode((string)hreflangs.y(i)) + "\" ");
						}
					}
				}
				if (titles != null)
				{
					if (titles.nU() > i)
					{
						if (titles.y(i) != null)
						{
							this.buffer.nq(" title=\"" + WebUtils.HtmlEncode((string)titles.y(i)) + "\" ");
						}
					}
				}
				if (lengths != null)
				{
					if (lengths.nU() > i)
					{
						// An empty length is skipped as well as a null one.
						if (lengths.y(i) != null && !"".Equals(lengths.y(i)))
						{
							this.buffer.nq(" length=\"" + WebUtils.HtmlEncode((string)lengths.y(i)) + "\" ");
						}
					}
				}
				this.buffer.nq("/>");
			}
		}
		/// <summary>
		/// The _name list decides how many person elements are written; uri and email are matched
		/// by index and are left out when absent.
		/// </summary>
		private void WritePersons(string element)
		{
			string key = "atom:" + element;
			StringList names = this.atomValues.GetValues(key + "_name", false);
			StringList uris = this.atomValues.GetValues(key + "_uri", false);
			StringList emails = this.atomValues.GetValues(key + "_email", false);
			for (int i = 0; i < names.nU(); i++)
			{
				this.buffer.nq("<" + element + ">");
				this.buffer.nq("<name>" + WebUtils.HtmlEncode((string)names.y(i)) + "</name>");
				if (uris != null)
				{
					if (uris.nU() > i)
					{
						if (uris.y(i) != null)
						{
							this.buffer.nq("<uri>" + WebUtils.HtmlEncode((string)uris.y(i)) + "</uri>");
						}
					}
				}
				if (emails != null)
				{
					if (emails.nU() > i)
					{
						if (emails.y(i) != null)
						{
							this.buffer.nq("<email>" + WebUtils.HtmlEncode((string)emails.y(i)) + "</email>");
						}
					}
				}
				this.buffer.nq("</" + element + ">");
			}
		}
		private void WriteTextElement(string element)
		{
			string key = "atom:" + element;
			string text = this.atomValues.GetFirstValue(key, false);
			string type = this.atomValues.GetFirstValue(key + "@type", false);
			if (type == null)
			{
				// A missing type defaults to html.
				type = "html";
			}
			// Outside the xhtml branch the text is HTML-encoded; for xhtml it is written raw so
			// that its markup stays markup.
			if (!StringChecks.p(type, "xhtml", 776, 875))
			{
				text = WebUtils.HtmlEncode(text);
			}
			this.buffer.nq("<" + element + " type=\"" + WebUtils.HtmlEncode(type) + "\">");
			this.buffer.nq(text);
			this.buffer.nq("</" + element + ">");
		}
		private void WriteBody()
		{
			StringList names = this.sourceValues.ListAttrNames(null, false);
			if (this.UseRss)
			{
				// In Atom-entry mode every Atom element is written before any extension element.
				this.MapRssToAtom();
				StringList atomNames = this.atomValues.ListAttrNames(null, false);
				for (int i = 0; i < atomNames.nU(); i++)
				{
					string text = ((string)atomNames.N(i)).Substring(StringChecks.e("atom:", 857, 826));
					this.WriteAtomElement(text);
				}
			}
			bool hasExtensions = false;
			if (names != null)
			{
				MelmeTro.FeedOps.Random.SortList(names, 745, 704);
				if (this.SkipContent)
				{
					this.buffer.nq("<content type=\"application/xml\">\n");
					this.buffer.nq("\t\t<m:properties>\n");
				}
				for (int i = 0; i < names.nU(); i++)
				{
					string name = (string)names.y(i);
					string prefix = null;
					string localName = null;
					// A name without a colon gets prefix "x" and keeps the whole name as its local
					// name, e.g. "foo" is written as x:foo.
					int num = name.IndexOf(':');
					if (num != -1)
					{
						prefix = AttributeNameMatcher.o(name, 0, num);
						localName = AttributeNameMatcher.rm(name, num + 1);
					}
					else
					{
						prefix = "x";
						localName = name;
					}
					if (prefix != null)
					{
						if (StringChecks.p(prefix, "rss", 186, 217))
						{
							if (!this.UseRss)
							{
								this.WriteRssElement(localName);
							}
						}
						else
						{
							// Names that take neither the rss branch nor the atom branch count as
							// extensions. Atom names are skipped here because they are written
							// only through MapRssToAtom in Atom-entry mode.
							if (!StringChecks.p(prefix, "atom", 272, 371))
							{
								hasExtensions = true;
								string declaration = "";
								// With SkipContent, every extension prefix is bound to the data
								// services namespace instead of the URI the source records for it.
								if (this.SkipContent)
								{
									declaration = this.namespaceDeclaration.CreateDeclaration(prefix, AtomFeedWriter.DataServicesNamespace);
								}
								else
								{
									declaration = this.namespaceDeclaration.CreateDeclaration(prefix, this.sourceValues.GetNamespaceUri(prefix));
								}
								this.AppendSummaryRow(name);
								// The declaration goes on the item unless knownNamespaces already
								// holds the same declaration for this prefix. A null declaration
								// falls back to a placeholder URI.
								if (this.knownNamespaces == null || this.knownNamespaces.nq((object)prefix) == null || !StringChecks.p((string)this.knownNamespaces.nq((object)prefix), declaration, 913, 1010))
								{
									if (declaration != null)
									{
										this.namespaces.MK(prefix, declaration);
									}
									else
									{
										this.namespaces.MK(prefix, "xmlns:" + prefix + "=\"" + RssRequestProcessor.AnonymousUser + "\"");
									}
								}
								// Attribute entries such as "ns:thing@attr" are logged and
								// declared but produce no element of their own.
								if (name.IndexOf('@') == -1)
								{
									StringList values = this.sourceValues.GetValues(name, false);
									for (int j = 0; j < values.nU(); j++)
									{
										string value = (string)values.y(j);
										this.WriteValue(prefix + ":" + localName, value, null, null);
									}
								}
							}
						}
					}
				}
				if (this.SkipContent)
				{
					this.buffer.nq("\t\t</m:properties>\n");
					this.buffer.nq("</content>\n");
				}
			}
			// The summary table becomes the RSS description only for RSS items that have no
			// description yet, have at least one extension, and have WriteDescription on; it is
			// encoded, not placed in CDATA.
			if (!this.ContentWritten && !this.SourceIsAtom && !this.UseRss && hasExtensions && this.WriteDescription)
			{
				this.summaryTable = this.summaryTable + "</table>";
				this.WriteElement("description", this.summaryTable, true, null, null);
			}
			// An item without a guid gets one hashed from the summary table, so it depends only on
			// that text; isPermaLink is false because the Base64 value is not a URL.
			if (!this.IdWritten && this.GenerateIds && hasExtensions && !this.UseRss)
			{
				HashAlgorithm hasher = new Sha1Hasher();
				byte[] bytes = hasher.ComputeHash(MelmeTro.FeedOps.Union.TextComparer.Y(Encoding.UTF8, this.summaryTable, 56, 63));
				this.WriteValue("guid", Convert.ToBase64String(bytes), new string[]
				{
					"isPermaLink"
				}, new string[]
				{
					"false"
				});
			}
			// An Atom entry needs an id, an updated time and content, so each one that has not
			// been written yet is filled here.
			if (this.UseRss)
			{
				if (!hasExtensions)
				{
					// Without extensions the table would be only its header row, so a generator
					// note replaces it; this text is both hashed for the id and shown as the
					// content.
					this.summaryTable = "ATOM Feed generated by <i>" + RssFeedWriter2.GeneratorName + "</i>";
				}
				if (!this.IdWritten && this.GenerateIds)
				{
					HashAlgorithm hasher = new Sha1Hasher();
					byte[] bytes = hasher.ComputeHash(MelmeTro.FeedOps.Union.TextComparer.Y(Encoding.UTF8, this.summaryTable, 74, 77));
					this.WriteValue("id", "http://www.feedhost.example/" + Convert.ToBase64String(bytes), null, null);
				}
				if (!this.UpdatedWritten)
				{
					string value = WebUtils.UtcTimestamp();
					this.WriteValue("updated", value, null, null);
				}
				if (!this.ContentWritten && !this.SkipContent)
				{
					this.buffer.nq("<content type='xhtml'>");
					// The closing tag is added here only when there is a table, because in this
					// mode the description step above never ran to close it.
					this.buffer.nq("<div xmlns=\"http://www.w3.org/1999/xhtml\">" + this.summaryTable + (hasExtensions ? "</table>" : "") + "</div>");
					this.buffer.nq("</content>");
				}
			}
		}
		/// <summary>
		/// Writes the RSS element for one rss name. With SourceIsAtom it handles channel-level
		/// names and writes them in camel case (managingeditor becomes managingEditor). Otherwise
		/// it handles item-level names and sets TitleWritten, ContentWritten and IdWritten for
		/// WriteBody. Names neither mode handles fall through to the shared category and image
		/// handling at the end.
		/// </summary>
		private void WriteRssElement(string name)
		{
			string key = "rss:" + name;
			StringList values = this.sourceValues.GetValues(key, false);
			// Only the first value is used, except for enclosures, categories and images, which
			// loop over every value.
			string value = (string)values.y(0);
			bool handled = true;
			if (this.SourceIsAtom)
			{
				if (StringChecks.p(name, "title", 861, 830) || StringChecks.p(name, "link", 589, 558) || StringChecks.p(name, "generator", 102, 5) || StringChecks.p(name, "language", 894, 797) || StringChecks.p(name, "copyright", 55, 84) || StringChecks.p(name, "ttl", 770, 865))
				{
					this.WriteValue(name, value, null, null);
				}
				else
				{
					if (StringChecks.p(name, "description", 816, 851))
					{
						// The description is HTML-encoded unless a _cdata_description entry
						// exists, in which case WriteElement places it raw in a CDATA section.
						this.WriteElement("description", value, this.sourceValues.GetValues("_cdata_description", true) == null, null, null);
					}
					else
					{
						if (StringChecks.p(name, "managingeditor", 435, 464))
						{
							this.WriteValue("managingEditor", value, null, null);
						}
						else
						{
							if (StringChecks.p(name, "webmaster", 589, 558))
							{
								this.WriteValue("webMaster", value, null, null);
							}
							else
							{
								if (StringChecks.p(name, "pubdate", 748, 655))
								{
									this.WriteValue("pubDate", value, null, null);
								}
								else
								{
									if (StringChecks.p(name, "lastbuilddate", 223, 188))
									{
										this.WriteValue("lastBuildDate", value, null, null);
									}
									else
									{
										if (StringChecks.p(name, "textinput", 483, 384))
										{
											this.WriteValue("textInput", value, null, null);
										}
										else
										{
											if (StringChecks.p(name, "skiphours", 1020, 927))
											{
												this.WriteValue("skipHours", value, null, null);
											}
											else
											{
												if (StringChecks.p(name, "skipdays", 236, 143))
												{
													this.WriteValue("skipDays", value, null, null);
												}
												else
												{
													if (StringChecks.p(name, "docs", 143, 236))
													{
														// The source value is ignored and a fixed
														// specification URL is written instead.
														this.WriteValue("docs", "http://blogs.law.harvard.edu/tech/rss", null, null);
													}
													else
													{
														// Only cloud@port produces the cloud element, so the
														// five cloud attributes yield a single element;
														// other cloud@ names stay unhandled and write
														// nothing.
														if (StringChecks.p(name, "cloud@port", 355, 256))
														{
															string[] attrNames = new string[]
															{
																"domain",
																"port",
																"path",
																"registerProcedure",
																"protocol"
															};
															string[] attrValues = new string[]
															{
																this.sourceValues.GetFirstValue("rss:cloud@domain", false),
																this.sourceValues.GetFirstValue("rss:cloud@port", false),
																this.sourceValues.GetFirstValue("rss:cloud@path", false),
																this.sourceValues.GetFirstValue("rss:cloud@registerprocedure", false),
																this.sourceValues.GetFirstValue("rss:cloud@protocol", false)
															};
															this.WriteValue("cloud", "", attrNames, attrValues);
														}
														else
														{
															handled = false;
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else
			{
				if (StringChecks.p(name, "link", 374, 277) || StringChecks.p(name, "comments", 387, 480) || StringChecks.p(name, "author", 15, 108))
				{
					this.WriteValue(name, value, null, null);
				}
				else
				{
					if (StringChecks.p(name, "title", 154, 249))
					{
						this.WriteValue(name, value, null, null);
						this.TitleWritten = true;
					}
					else
					{
						if (StringChecks.p(name, "description", 567, 596))
						{
							this.WriteElement("description", value, this.sourceValues.GetValues("_cdata_description", true) == null, null, null);
							this.ContentWritten = true;
						}
						else
						{
							if (StringChecks.p(name, "source", 539, 632))
							{
								string[] attrNames = new string[]
								{
									"url"
								};
								string[] attrValues = new string[]
								{
									this.sourceValues.GetFirstValue("rss:source@url", false)
								};
								// A source element with no url attribute is not written.
								if (attrValues[0] != null)
								{
									this.WriteValue(name, value, attrNames, attrValues);
								}
							}
							else
							{
								if (StringChecks.p(name, "enclosure@url", 703, 732))
								{
									string[] attrNames = new string[]
									{
										"length",
										"type",
										"url"
									};
									string[] attrValues = new string[3];
									StringList lengths = this.sourceValues.GetValues("rss:enclosure@length", false);
									StringList types = this.sourceValues.GetValues("rss:enclosure@type", false);
									StringList urls = this.sourceValues.GetValues("rss:enclosure@url", false);
									// One enclosure per value, with length, type and url taken at
									// the same index; the element value is empty, so each
									// enclosure closes itself.
									for (int i = 0; i < values.nU(); i++)
									{
										attrValues[0] = ((lengths != null && lengths.nU() > i) ? ((string)lengths.y(i)) : null);
										attrValues[1] = ((types != null && types.nU() > i) ? ((string)types.y(i)) : null);
										attrValues[2] = ((urls != null && urls.nU() > i) ? ((string)urls.y(i)) : null);
										this.WriteValue("enclosure", "", attrNames, attrValues);
									}
								}
								else
								{
									if (StringChecks.p(name, "guid", 929, 962))
									{
										string[] attrNames = new string[]
										{
											"isPermaLink"
										};
										string[] attrValues = new string[]
										{
											this.sourceValues.GetFirstValue("rss:guid@ispermalink", false)
										};
										// isPermaLink defaults to "false" when the source does not
										// give it.
										if (attrValues[0] == null)
										{
											attrValues[0] = "false";
										}
										this.WriteValue(name, value, attrNames, attrValues);
										this.IdWritten = true;
									}
									else
									{
										if (StringChecks.p(name, "pubdate", 240, 147))
										{
											this.WriteValue("pubDate", value, null, null);
										}
										else
										{
											handled = false;
										}
									}
								}
							}
						}
					}
				}
			}
			// Category and image are handled the same way for channels and items.
			if (!handled)
			{
				if (name.Equals("category"))
				{
					string[] attrNames = new string[]
					{
						"domain"
					};
					string[] attrValues = new string[1];
					StringList domains = this.sourceValues.GetValues("rss:category@domain", false);
					for (int i = 0; i < values.nU(); i++)
					{
						string text = (string)values.y(i);
						// Each category takes the domain at its own index; a missing or blank
						// domain is left out by WriteElement.
						attrValues[0] = ((domains != null && domains.nU() > i) ? ((string)domains.y(i)) : null);
						this.WriteValue("category", text, attrNames, attrValues);
					}
				}
				else
				{
					// StartsWith is used here rather than an exact match. Each image URL gets an
					// image block whose optional children come from the rss:image_* lists at the
					// same index and are omitted when absent.
					if (name.StartsWith("image@url"))
					{
						string[] attrNames = new string[]
						{
							"url",
							"title",
							"link",
							"width",
							"height",
							"description"
						};
						StringList titles = this.sourceValues.GetValues("rss:image_title", false);
						StringList links = this.sourceValues.GetValues("rss:image_link", false);
						StringList widths = this.sourceValues.GetValues("rss:image_width", false);
						StringList heights = this.sourceValues.GetValues("rss:image_height", false);
						StringList descriptions = this.sourceValues.GetValues("rss:image_description", false);
						for (int i = 0; i < values.nU(); i++)
						{
							string url = (string)values.y(i);
							string title = (titles != null && titles.nU() > i) ? ((string)titles.y(i)) : null;
							string link = (links != null && links.nU() > i) ? ((string)links.y(i)) : null;
							string width = (widths != null && widths.nU() > i) ? ((string)widths.y(i)) : null;
							string height = (heights != null && heights.nU() > i) ? ((string)heights.y(i)) : null;
							string description = (descriptions != null && descriptions.nU() > i) ? ((string)descriptions.y(i)) : null;
							this.buffer.nq("<image>");
							this.WriteValue("url", url, null, null);
							if (title != null)
							{
								this.WriteValue("title", title, null, null);
							}
							if (link != null)
							{
								this.WriteValue("link", link, null, null);
							}
							if (width != null)
							{
								this.WriteValue("width", width, null, null);
							}
							if (height != null)
							{
								this.WriteValue("height", height, null, null);
							}
							if (description != null)
							{
								this.WriteValue("description", description, null, null);
							}
							this.buffer.nq("</image>");
						}
					}
				}
			}
		}
		/// <summary>
		/// With encode, the value is HTML-encoded and written as text; without it, the value is
		/// written raw in a CDATA section. attrValues must be at least as long as attrNames, and a
		/// blank value drops its attribute. Example: guid, "abc", isPermaLink "false" gives
		/// &lt;guid isPermaLink="false"&gt;abc&lt;/guid&gt; followed by a newline.
		/// </summary>
		private void WriteElement(string element, string value, bool encode, string[] attrNames, string[] attrValues)
		{
			if (encode)
			{
				value = WebUtils.HtmlEncode(value);
			}
			string text = "<" + element;
			if (attrNames != null)
			{
				for (int i = 0; i < attrNames.Length; i++)
				{
					if (WebUtils.IsNotBlank(attrValues[i]))
					{
						text = text + " " + attrNames[i] + "=\"" + WebUtils.HtmlEncode(attrValues[i]) + "\"";
					}
				}
			}
			// In the branch for an empty value the element closes itself, with no newline after
			// it.
			if (StringChecks.p(value, "", 358, 261))
			{
				text = text + "/>";
			}
			else
			{
				text = text + ">";
				if (encode)
				{
					text = text + value;
				}
				else
				{
					text = text + "<![CDATA[\n" + value + "\n]]>\n";
				}
				text = text + "</" + element + ">\n";
			}
			this.buffer.nq(text);
		}
		/// <summary>
		/// Shorthand for WriteElement that always HTML-encodes.
		/// </summary>
		private void WriteValue(string element, string value, string[] attrNames, string[] attrValues)
		{
			this.WriteElement(element, value, true, attrNames, attrValues);
		}
		public string Render()
		{
			// Each call starts a new body buffer but keeps summaryTable, namespaces and the flags
			// left by earlier calls.
			this.buffer = new OutputBuffer();
			OutputBuffer output = new OutputBuffer();
			// The body is written before the opening tag because the namespace declarations on
			// that tag are only known after WriteBody.
			this.WriteBody();
			// Atom sources get no wrapper, so their collected namespaces are not written here.
			if (!this.SourceIsAtom)
			{
				if (this.UseRss)
				{
					output.nq("<entry");
				}
				else
				{
					output.nq("<item");
				}
				AttributeEnumerator enumerator = this.namespaces.nB();
				while (enumerator.nl())
				{
					string value = (string)this.namespaces.nq((object)(string)enumerator.nU());
					output.nq(" " + value);
				}
				// The m prefix and the default Atom namespace are added only when both SkipContent
				// and IncludeExtraNamespaces are set.
				if (this.SkipContent && this.IncludeExtraNamespaces)
				{
					output.nq(" xmlns:m=\"" + AtomFeedWriter.MetadataNamespace + "\"");
					output.nq(" xmlns=\"" + AtomFeedWriter.AtomNamespace + "\"");
				}
				output.nq(">\n");
			}
			output.nq(this.buffer);
			if (!this.SourceIsAtom)
			{
				if (this.UseRss)
				{
					output.nq("</entry>");
				}
				else
				{
					output.nq("</item>");
				}
			}
			string result = output.h();
			return result;
		}
	}
}
