/*
 * Serialises one attribute item as feed XML text. Attribute names carry prefixes: "atom:" and
 * "rss:" names map to feed elements, and any other prefix becomes a namespaced extension element
 * that is also listed in an HTML description table. GetXml resets the output buffer, runs
 * WriteBody and, unless the writer is a fragment, wraps the result in <entry> or <item>. It uses
 * <entry> when isRss is set, after MapRssToAtom has turned the RSS input into Atom, and declares
 * the namespaces collected along the way. The public option fields must be set before GetXml runs.
 * The *Written flags are set as elements are emitted and decide which fallback description, id,
 * guid, updated and content elements WriteBody adds.
 */
using System;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using MelmeTro;

namespace FormulaEngine
{
	internal sealed class FeedWriter
	{
		/// <summary>
		/// Atom-named copy of the source attributes. MapRssToAtom rebuilds it, and the Atom Write*
		/// helpers read from it.
		/// </summary>
		private AttributeItem atomItem = null;

		private AttributeItem sourceItem = null;

		/// <summary>
		/// Grows by one row per value of each extension attribute. WriteBody closes it and uses it
		/// as the description, as the xhtml content, or as the text hashed into a generated guid or
		/// id.
		/// </summary>
		private string descriptionTable = "<table><tr><th>Name</th><th>Value</th></tr>";

		/// <summary>
		/// The caller's table of prefix to declaration. A prefix whose entry equals the declaration
		/// computed here is not declared again on the wrapper element.
		/// </summary>
		private ObjectTable declaredNamespaces = null;

		/// <summary>
		/// Each of these flags is set when its element is written, and WriteBody checks them
		/// afterwards to skip the matching fallback.
		/// </summary>
		public bool contentWritten = false;

		public bool idWritten = false;

		public bool titleWritten = false;

		public bool updatedWritten = false;

		/// <summary>
		/// includeDescription and generateIds turn off the fallback description and the generated
		/// guid or id.
		/// </summary>
		public bool includeDescription = true;

		public bool generateIds = true;

		/// <summary>
		/// Maps a prefix to full declaration text, which GetXml writes as attributes of the
		/// wrapper. Exchange keeps one entry per prefix.
		/// </summary>
		private ObjectTable namespaces = new ObjectTable();

		/// <summary>
		/// When set, rss: attributes are mapped to Atom and the output is wrapped in &lt;entry&gt;.
		/// Otherwise rss: attributes are written as RSS elements inside &lt;item&gt;.
		/// </summary>
		public bool isRss = false;

		/// <summary>
		/// A fragment gets no wrapper element and uses subtitle in place of content for the
		/// description.
		/// </summary>
		public bool isFragment = false;

		private NamespaceDeclaration namespaceDeclaration = new NamespaceDeclaration();

		private TextBuilder output = new TextBuilder();

		/// <summary>
		/// useProperties wraps extension attributes in a content/m:properties block and declares
		/// their prefixes against ODataWriterBase.DataServicesNamespace. writeNamespaces adds the m
		/// and default namespaces to the wrapper.
		/// </summary>
		public bool useProperties = false;

		public bool writeNamespaces = false;

		public static string XmlnsX = "xmlns:x=\"" + FeedProvider.AnonymousNamespace + "\"";

	
		internal FeedWriter(ObjectTable declared, bool fragment, AttributeItem item)
		{
			this.declaredNamespaces = declared;
			this.isFragment = fragment;
			this.sourceItem = item;
			this.atomItem = new AttributeItem();
		}
		/// <summary>
		/// Starts a fresh atomItem holding every atom:* attribute. It then fills in an Atom
		/// counterpart for each rss:* attribute only where no atom value exists yet, so explicit
		/// Atom values take priority. An exception from one rss attribute is swallowed so the
		/// others are still mapped.
		/// </summary>
		private void MapRssToAtom()
		{
			ObjectList3 names = this.sourceItem.ListAttributeNames("atom:*", false);
			this.atomItem = new AttributeItem();
			for (int i = 0; i < names.CountItems(); i++)
			{
				string name = (string)names.GetObject(i);
				this.atomItem.ReplaceAttrValues(name, this.sourceItem.FindValues(name, false));
			}
			names = this.sourceItem.ListAttributeNames("rss:*", false);
			for (int i = 0; i < names.CountItems(); i++)
			{
				try
				{
					string name = (string)names.GetObject(i);
					ObjectList3 values = this.sourceItem.FindValues(name, false);
					// Strips the four-character "rss:" prefix, so "rss:pubdate" becomes "pubdate".
					// The comparisons below expect lower-case names.
					string text = TextHelper.Tail(name, "rss:".Length);
					if (text.Equals("title"))
					{
						if (this.atomItem.FindValues("atom:title", false) == null)
						{
							this.atomItem.ReplaceAttrValues("atom:title", values);
						}
					}
					else
					{
						if (text.Equals("description"))
						{
							// The description becomes content for a whole item but subtitle for a
							// fragment, which matches what WriteAtomElement emits in each mode.
							if (!this.isFragment)
							{
								if (this.atomItem.FindValues("atom:content", false) == null)
								{
									this.atomItem.ReplaceAttrValues("atom:content", values);
								}
							}
							else
							{
								if (this.atomItem.FindValues("atom:subtitle", false) == null)
								{
									this.atomItem.ReplaceAttrValues("atom:subtitle", values);
								}
							}
						}
						else
						{
							if (text.Equals("guid"))
							{
								if (this.atomItem.FindValues("atom:id", false) == null)
								{
									this.atomItem.ReplaceAttrValues("atom:id", values);
								}
							}
							else
							{
								if (text.Equals("pubdate"))
								{
									if (this.atomItem.FindValues("atom:updated", false) == null)
									{
										// Only the first pubdate value is converted, into the Atom
										// date form.
										this.atomItem.SetAttr("atom:updated", ToAtomDate((string)values.GetObject(0)));
									}
								}
								else
								{
									if (text.Equals("link"))
									{
										if (this.atomItem.FindValues("atom:link@href", false) == null)
										{
											// Every rss link becomes an alternate link. Enclosures
											// are added after them and only inside this branch, so
											// they follow the link hrefs in the same parallel
											// lists.
											for (int j = 0; j < values.CountItems(); j++)
											{
												string text2 = (string)values.GetObject(j);
												this.atomItem.AppendAttr("atom:link@href", text2);
												this.atomItem.AppendAttr("atom:link@rel", "alternate");
											}
											values = this.sourceItem.FindValues("rss:enclosure@url", false);
											if (values != null)
											{
												for (int j = 0; j < values.CountItems(); j++)
												{
													string text2 = (string)values.GetObject(j);
													this.atomItem.AppendAttr("atom:link@href", text2);
													this.atomItem.AppendAttr("atom:link@rel", "enclosure");
													// The j-th enclosure's length is read 1-based. For
													// example, after two alternate links the first
													// enclosure raises the href count to 3, so its
													// length is stored at position 3.
													string text3 = this.sourceItem.GetNthValue("rss:enclosure@length", j + 1);
													// Length is set at its link's 1-based position in
													// the length list, which lines up with the hrefs.
													this.atomItem.SetAttr("atom:link@length#" + this.atomItem.FindValues("atom:link@href", false).CountItems(), text3);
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
		/// Adds one table row per value of the attribute, holding the attribute name as given and
		/// the XML-escaped value.
		/// </summary>
		private void AppendTableRow(string name)
		{
			ObjectList3 values = this.sourceItem.FindValues(name, false);
			for (int i = 0; i < values.CountItems(); i++)
			{
				string str = (string)values.GetObject(i);
				this.descriptionTable = string.Concat(new string[]
				{
					this.descriptionTable,
					"<tr><td>",
					name,
					"</td><td>",
					RequestHelpers.EscapeXmlText(str),
					"</td></tr>"
				});
			}
		}
		/// <summary>
		/// Writes one element per category value. term, scheme and label are parallel lists read by
		/// index: a missing term becomes "undefined", and a missing scheme or label is left out.
		/// For example, values [a, b] with terms [t] give term="t" and then term="undefined".
		/// </summary>
		private void WriteCategories(string name)
		{
			string key = "atom:" + name;
			ObjectList3 values = this.atomItem.FindValues(key, false);
			ObjectList3 terms = this.atomItem.FindValues(key + "@term", false);
			ObjectList3 schemes = this.atomItem.FindValues(key + "@scheme", false);
			ObjectList3 labels = this.atomItem.FindValues(key + "@label", false);
			for (int i = 0; i < values.CountItems(); i++)
			{
				string text = "undefined";
				string str = RequestHelpers.EscapeXmlText((string)values.GetObject(i));
				if (terms != null && terms.CountItems() > i && terms.GetObject(i) != null)
				{
					text = (string)terms.GetObject(i);
				}
				this.output.Append(string.Concat(new string[]
				{
					"<",
					name,
					" term=\"",
					RequestHelpers.EscapeXmlText(text),
					"\" "
				}));
				if (schemes != null && schemes.CountItems() > i && schemes.GetObject(i) != null)
				{
					this.output.Append(" scheme=\"" + RequestHelpers.EscapeXmlText((string)schemes.GetObject(i)) + "\" ");
				}
				if (labels != null && labels.CountItems() > i && labels.GetObject(i) != null)
				{
					this.output.Append(" label=\"" + RequestHelpers.EscapeXmlText((string)labels.GetObject(i)) + "\" ");
				}
				this.output.Append(">");
				this.output.Append(str);
				this.output.Append("</" + name + ">");
			}
		}
		/// <summary>
		/// Called with every Atom attribute name minus its prefix. Only the key name of each group
		/// (author_name, contributor_name, link@href, category) writes anything, and its helper
		/// emits the whole group. Names such as link@rel or author_uri therefore fall through
		/// without output.
		/// </summary>
		private void WriteAtomElement(string name)
		{
			ObjectList3 values = this.atomItem.FindValues("atom:" + name, false);
			if (values == null)
			{
				return;
			}
			string text = (string)values.GetObject(0);
			// content is written only for a whole item and subtitle only for a fragment. In the
			// other mode each of these names writes nothing, and both set contentWritten.
			if (name.Equals("content") && !this.isFragment)
			{
				this.WriteTextConstruct("content");
				this.contentWritten = true;
				return;
			}
			if (name.Equals("subtitle") && this.isFragment)
			{
				this.WriteTextConstruct("subtitle");
				this.contentWritten = true;
				return;
			}
			if (name.Equals("id") && !this.isFragment)
			{
				if (!text.StartsWith("http://"))
				{
					text = "http://www.feedhost.example/" + text;
				}
				this.WriteEscapedElement("id", text, null, null);
				this.idWritten = true;
				return;
			}
			if (name.Equals("author_name"))
			{
				this.WritePerson("author");
				return;
			}
			if (name.Equals("title"))
			{
				this.WriteTextConstruct("title");
				this.titleWritten = true;
				return;
			}
			if (name.Equals("category"))
			{
				this.WriteCategories("category");
				return;
			}
			if (name.Equals("contributor_name"))
			{
				this.WritePerson("contributor");
				return;
			}
			if (name.Equals("link@href"))
			{
				this.WriteLinks("link");
				return;
			}
			if (name.Equals("updated"))
			{
				// Like id, updated uses only the first value.
				this.WriteEscapedElement("updated", text, null, null);
				this.updatedWritten = true;
			}
		}
		/// <summary>
		/// An RSS date (RFC 822) read as a date is given in the RFC 3339 form Atom requires; other
		/// text is kept as it is.
		/// </summary>
		private static string ToAtomDate(string value)
		{
			System.DateTimeOffset parsed;
			// AssumeUniversal reads text without an offset as UTC. Text with an offset is shifted,
			// so 10:00 at +02:00 becomes 08:00Z.
			if (System.DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out parsed))
			{
				return parsed.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
			}
			return value;
		}
		/// <summary>
		/// Writes one self-closing element per href. rel, type, hreflang, title and length are
		/// parallel lists read by index, and each is left out when absent; length is also left out
		/// when empty.
		/// </summary>
		private void WriteLinks(string name)
		{
			string key = "atom:" + name;
			ObjectList3 hrefs = this.atomItem.FindValues(key + "@href", false);
			ObjectList3 rels = this.atomItem.FindValues(key + "@rel", false);
			ObjectList3 types = this.atomItem.FindValues(key + "@type", false);
			ObjectList3 hreflangs = this.atomItem.FindValues(key + "@hreflang", false);
			ObjectList3 titles = this.atomItem.FindValues(key + "@title", false);
			ObjectList3 lengths = this.atomItem.FindValues(key + "@length", false);
			for (int i = 0; i < hrefs.CountItems(); i++)
			{
				this.output.Append(string.Concat(new string[]
				{
					"<",
					name,
					" href=\"",
					RequestHelpers.EscapeXmlText((string)hrefs.GetObject(i)),
					"\" "
				}));
				if (rels != null && rels.CountItems() > i && rels.GetObject(i) != null)
				{
					this.output.Append(" rel=\"" + RequestHelpers.EscapeXmlText((string)rels.GetObject(i)) + "\" ");
				}
				if (types != null && types.CountItems() > i && types.GetObject(i) != null)
				{
					this.output.Append(" type=\"" + RequestHelpers.EscapeXmlText((string)types.GetObject(i)) + "\" ");
				}
				if (hreflangs != null && hreflangs.CountItems() > i && hreflangs.GetObject(i) != null)
				{
					this.output.Append(" hreflang=\"" + RequestHelpers.EscapeXmlText((string)hreflangs.GetObject(i)) + "\" ");
				}
				if (titles != null && titles.CountItems() > i && titles.GetObject(i) != null)
				{
					this.output.Append(" title=\"" + RequestHelpers.EscapeXmlText((string)titles.GetObject(i)) + "\" ");
				}
				if (lengths != null && lengths.CountItems() > i && lengths.GetObject(i) != null && !"".Equals(lengths.GetObject(i)))
				{
					this.output.Append(" length=\"" + RequestHelpers.EscapeXmlText((string)lengths.GetObject(i)) + "\" ");
				}
				this.output.Append("/>");
			}
		}
		/// <summary>
		/// The _name list drives the loop, so a uri or email with no name at the same index is not
		/// written.
		/// </summary>
		private void WritePerson(string name)
		{
			string key = "atom:" + name;
			ObjectList3 names = this.atomItem.FindValues(key + "_name", false);
			ObjectList3 uris = this.atomItem.FindValues(key + "_uri", false);
			ObjectList3 emails = this.atomItem.FindValues(key + "_email", false);
			for (int i = 0; i < names.CountItems(); i++)
			{
				this.output.Append("<" + name + ">");
				this.output.Append("<name>" + RequestHelpers.EscapeXmlText((string)names.GetObject(i)) + "</name>");
				if (uris != null && uris.CountItems() > i && uris.GetObject(i) != null)
				{
					this.output.Append("<uri>" + RequestHelpers.EscapeXmlText((string)uris.GetObject(i)) + "</uri>");
				}
				if (emails != null && emails.CountItems() > i && emails.GetObject(i) != null)
				{
					this.output.Append("<email>" + RequestHelpers.EscapeXmlText((string)emails.GetObject(i)) + "</email>");
				}
				this.output.Append("</" + name + ">");
			}
		}
		/// <summary>
		/// The type defaults to html. Any type but xhtml has its text escaped, while xhtml text is
		/// inserted as it stands and so must already be markup that fits inside the element.
		/// </summary>
		private void WriteTextConstruct(string name)
		{
			string text = "atom:" + name;
			string text2 = this.atomItem.FindFirstValue(text, false);
			string text3 = this.atomItem.FindFirstValue(text + "@type", false);
			if (text3 == null)
			{
				text3 = "html";
			}
			if (!text3.Equals("xhtml"))
			{
				text2 = RequestHelpers.EscapeXmlText(text2);
			}
			this.output.Append(string.Concat(new string[]
			{
				"<",
				name,
				" type=\"",
				RequestHelpers.EscapeXmlText(text3),
				"\">"
			}));
			this.output.Append(text2);
			this.output.Append("</" + name + ">");
		}
		/// <summary>
		/// Writes the item's elements into output and sets the flags. Later steps read those flags,
		/// which is why the Atom mapping runs first and the fallbacks run last.
		/// </summary>
		private void WriteBody()
		{
			// The source names are read here, before mapping, and they drive the extension loop
			// below.
			ObjectList3 names = this.sourceItem.ListAttributeNames(null, false);
			bool flag = false;
			if (this.isRss)
			{
				this.MapRssToAtom();
				ObjectList3 atomNames = this.atomItem.ListAttributeNames(null, false);
				for (int i = 0; i < atomNames.CountItems(); i++)
				{
					// Removes the five-character "atom:" prefix before dispatching.
					string text = ((string)atomNames.GetItem(i)).Substring("atom:".Length);
					this.WriteAtomElement(text);
				}
			}
			if (names != null)
			{
				// Sorting fixes the element order by full attribute name. It also fixes the table
				// text that feeds the generated id hash.
				names.Sort();
				if (this.useProperties)
				{
					this.output.Append("<content type=\"application/xml\">\n");
					this.output.Append("\t\t<m:properties>\n");
				}
				for (int i = 0; i < names.CountItems(); i++)
				{
					string text = (string)names.GetObject(i);
					string prefix = null;
					string localName = null;
					// Splits at the first colon, so "dc:creator" gives prefix dc and local name
					// creator. A name without a colon is treated as having prefix x.
					int num = text.IndexOf(':');
					if (num != -1)
					{
						prefix = TextHelper.Slice(text, 0, num);
						localName = TextHelper.Tail(text, num + 1);
					}
					else
					{
						prefix = "x";
						localName = text;
					}
					if (prefix != null)
					{
						// rss attributes are written directly only for RSS output; for Atom output
						// they were already mapped. atom attributes are not written here in either
						// mode.
						if (prefix.Equals("rss"))
						{
							if (!this.isRss)
							{
								this.WriteRssElement(localName);
							}
						}
						else
						{
							if (!prefix.Equals("atom"))
							{
								// flag records that at least one extension attribute exists. It
								// gates the fallback description, the guid and the generator text
								// below.
								flag = true;
								string text2 = "";
								if (this.useProperties)
								{
									text2 = this.namespaceDeclaration.Declare(prefix, ODataWriterBase.DataServicesNamespace);
								}
								else
								{
									text2 = this.namespaceDeclaration.Declare(prefix, this.sourceItem.GetNamespaceUri(prefix));
								}
								this.AppendTableRow(text);
								// The declaration goes on the wrapper unless the caller's table
								// already holds exactly this declaration for the prefix. A null
								// declaration falls back to the anonymous namespace.
								if (this.declaredNamespaces == null || this.declaredNamespaces.Lookup(prefix) == null || !((string)this.declaredNamespaces.Lookup(prefix)).Equals(text2))
								{
									if (text2 != null)
									{
										this.namespaces.Exchange(prefix, text2);
									}
									else
									{
										this.namespaces.Exchange(prefix, string.Concat(new string[]
										{
											"xmlns:",
											prefix,
											"=\"",
											FeedProvider.AnonymousNamespace,
											"\""
										}));
									}
								}
								// Names containing '@' describe attributes, so they add table rows
								// but no element. Each value of a plain name becomes one escaped
								// element named prefix:local.
								if (text.IndexOf('@') == -1)
								{
									ObjectList3 values = this.sourceItem.FindValues(text, false);
									for (int j = 0; j < values.CountItems(); j++)
									{
										string value = (string)values.GetObject(j);
										this.WriteEscapedElement(prefix + ":" + localName, value, null, null);
									}
								}
							}
						}
					}
				}
				if (this.useProperties)
				{
					this.output.Append("\t\t</m:properties>\n");
					this.output.Append("</content>\n");
				}
			}
			// The description table is written only when nothing else filled content, the output
			// is a whole item, at least one extension attribute exists and includeDescription is
			// on.
			if (!this.contentWritten && !(this.isFragment || !flag || !this.includeDescription))
			{
				this.descriptionTable += "</table>";
				this.WriteElement("description", this.descriptionTable, true, null, null);
			}
			// RSS output with no guid gets one hashed from the table text: SHA-1 gives 20 bytes,
			// which become 28 Base64 characters, marked isPermaLink=false. Identical tables give
			// identical guids.
			if (!this.idWritten && this.generateIds && flag && !this.isRss)
			{
				HashAlgorithm hashAlgorithm = new SHA1CryptoServiceProvider();
				byte[] value = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(this.descriptionTable));
				this.WriteEscapedElement("guid", Convert.ToBase64String(value), new string[]
				{
					"isPermaLink"
				}, new string[]
				{
					"false"
				});
			}
			if (this.isRss)
			{
				if (!flag)
				{
					// With no extension attributes the table is replaced by a generator line,
					// which then feeds the id hash and the xhtml content.
					this.descriptionTable = "ATOM Feed generated by <i>" + AtomFeedWriter.GeneratorName + "</i>";
				}
				if (!this.idWritten && this.generateIds)
				{
					HashAlgorithm hashAlgorithm = new SHA1CryptoServiceProvider();
					byte[] value = hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(this.descriptionTable));
					// The Atom id is the fixed base URL followed by the Base64 hash.
					this.WriteEscapedElement("id", "http://www.feedhost.example/" + Convert.ToBase64String(value), null, null);
				}
				if (!this.updatedWritten)
				{
					string text3 = RequestHelpers.GetTimestamp();
					this.WriteEscapedElement("updated", text3, null, null);
				}
				// With useProperties the properties block has already served as content, so no
				// xhtml fallback is added.
				if (!this.contentWritten && !this.useProperties)
				{
					this.output.Append("<content type='xhtml'>");
					this.output.Append("<div xmlns=\"http://www.w3.org/1999/xhtml\">" + this.descriptionTable + "</div>");
					this.output.Append("</content>");
				}
			}
		}
		/// <summary>
		/// Writes an rss: attribute as an RSS element using its first value, mapping lower-case
		/// names to RSS element names (managingeditor becomes managingEditor). Whole items and
		/// fragments accept different sets of names. A name accepted by neither reaches the
		/// category and image handling at the end, and anything else is dropped.
		/// </summary>
		private void WriteRssElement(string name)
		{
			ObjectList3 values = this.sourceItem.FindValues("rss:" + name, false);
			string text = (string)values.GetObject(0);
			bool flag = true;
			if (!this.isFragment)
			{
				if (name.Equals("title") || name.Equals("link") || name.Equals("generator") || name.Equals("language") || name.Equals("copyright") || name.Equals("ttl"))
				{
					this.WriteEscapedElement(name, text, null, null);
				}
				else
				{
					if (name.Equals("description"))
					{
						// The text is written unescaped inside CDATA when a _cdata_description
						// attribute exists, and escaped otherwise.
						bool escape = this.sourceItem.FindValues("_cdata_description", true) == null;
						this.WriteElement("description", text, escape, null, null);
					}
					else
					{
						if (name.Equals("managingeditor"))
						{
							this.WriteEscapedElement("managingEditor", text, null, null);
						}
						else
						{
							if (name.Equals("webmaster"))
							{
								this.WriteEscapedElement("webMaster", text, null, null);
							}
							else
							{
								if (name.Equals("pubdate"))
								{
									this.WriteEscapedElement("pubDate", text, null, null);
								}
								else
								{
									if (name.Equals("lastbuilddate"))
									{
										this.WriteEscapedElement("lastBuildDate", text, null, null);
									}
									else
									{
										if (name.Equals("textinput"))
										{
											this.WriteEscapedElement("textInput", text, null, null);
										}
										else
										{
											if (name.Equals("skiphours"))
											{
												this.WriteEscapedElement("skipHours", text, null, null);
											}
											else
											{
												if (name.Equals("skipdays"))
												{
													this.WriteEscapedElement("skipDays", text, null, null);
												}
												else
												{
													if (name.Equals("docs"))
													{
														// docs always gets a fixed URL, and the attribute's
														// own value is not used.
														this.WriteEscapedElement("docs", "http://blogs.law.harvard.edu/tech/rss", null, null);
													}
													else
													{
														// Only cloud@port triggers the cloud element, which
														// is built from all five cloud attributes. The other
														// cloud@ names write nothing, so the element appears
														// once.
														if (name.Equals("cloud@port"))
														{
															string[] array = new string[]
															{
																"domain",
																"port",
																"path",
																"registerProcedure",
																"protocol"
															};
															string[] array2 = new string[]
															{
																this.sourceItem.FindFirstValue("rss:cloud@domain", false),
																this.sourceItem.FindFirstValue("rss:cloud@port", false),
																this.sourceItem.FindFirstValue("rss:cloud@path", false),
																this.sourceItem.FindFirstValue("rss:cloud@registerprocedure", false),
																this.sourceItem.FindFirstValue("rss:cloud@protocol", false)
															};
															this.WriteEscapedElement("cloud", "", array, array2);
														}
														else
														{
															flag = false;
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
				if (name.Equals("link") || name.Equals("comments") || name.Equals("author"))
				{
					this.WriteEscapedElement(name, text, null, null);
				}
				else
				{
					if (name.Equals("title"))
					{
						this.WriteEscapedElement(name, text, null, null);
						this.titleWritten = true;
					}
					else
					{
						if (name.Equals("description"))
						{
							bool escape = this.sourceItem.FindValues("_cdata_description", true) == null;
							this.WriteElement("description", text, escape, null, null);
							this.contentWritten = true;
						}
						else
						{
							if (name.Equals("source"))
							{
								string[] array3 = new string[]
								{
									"url"
								};
								string[] array4 = new string[]
								{
									this.sourceItem.FindFirstValue("rss:source@url", false)
								};
								// source is written only when it has a url.
								if (array4[0] != null)
								{
									this.WriteEscapedElement(name, text, array3, array4);
								}
							}
							else
							{
								if (name.Equals("enclosure@url"))
								{
									string[] array5 = new string[]
									{
										"length",
										"type",
										"url"
									};
									string[] array6 = new string[3];
									ObjectList3 lengths = this.sourceItem.FindValues("rss:enclosure@length", false);
									ObjectList3 types = this.sourceItem.FindValues("rss:enclosure@type", false);
									ObjectList3 urls = this.sourceItem.FindValues("rss:enclosure@url", false);
									// Writes one enclosure per url value, taking length and type
									// by index. WriteElement drops any attribute that has no
									// value.
									for (int i = 0; i < values.CountItems(); i++)
									{
										array6[0] = ((lengths != null && lengths.CountItems() > i) ? ((string)lengths.GetObject(i)) : null);
										array6[1] = ((types != null && types.CountItems() > i) ? ((string)types.GetObject(i)) : null);
										array6[2] = ((urls != null && urls.CountItems() > i) ? ((string)urls.GetObject(i)) : null);
										this.WriteEscapedElement("enclosure", "", array5, array6);
									}
								}
								else
								{
									if (name.Equals("guid"))
									{
										string[] array7 = new string[]
										{
											"isPermaLink"
										};
										string[] array8 = new string[]
										{
											this.sourceItem.FindFirstValue("rss:guid@ispermalink", false)
										};
										// isPermaLink defaults to false when the source gives
										// none.
										if (array8[0] == null)
										{
											array8[0] = "false";
										}
										this.WriteEscapedElement(name, text, array7, array8);
										this.idWritten = true;
									}
									else
									{
										if (name.Equals("pubdate"))
										{
											this.WriteEscapedElement("pubDate", text, null, null);
										}
										else
										{
											flag = false;
										}
									}
								}
							}
						}
					}
				}
			}
			if (!flag)
			{
				// Each category value takes its domain from the same index, when one exists.
				if (name.Equals("category"))
				{
					string[] array9 = new string[]
					{
						"domain"
					};
					string[] array10 = new string[1];
					ObjectList3 domains = this.sourceItem.FindValues("rss:category@domain", false);
					for (int j = 0; j < values.CountItems(); j++)
					{
						string value = (string)values.GetObject(j);
						array10[0] = ((domains != null && domains.CountItems() > j) ? ((string)domains.GetObject(j)) : null);
						this.WriteEscapedElement("category", value, array9, array10);
					}
					return;
				}
				// Writes one image block per image@url value. The image_* lists are read by index,
				// and only values that are present become child elements.
				if (name.StartsWith("image@url"))
				{
					string[] array11 = new string[]
					{
						"url",
						"title",
						"link",
						"width",
						"height",
						"description"
					};
					ObjectList3 titles = this.sourceItem.FindValues("rss:image_title", false);
					ObjectList3 links = this.sourceItem.FindValues("rss:image_link", false);
					ObjectList3 widths = this.sourceItem.FindValues("rss:image_width", false);
					ObjectList3 heights = this.sourceItem.FindValues("rss:image_height", false);
					ObjectList3 descriptions = this.sourceItem.FindValues("rss:image_description", false);
					for (int j = 0; j < values.CountItems(); j++)
					{
						string value2 = (string)values.GetObject(j);
						string value3 = (titles != null && titles.CountItems() > j) ? ((string)titles.GetObject(j)) : null;
						string value4 = (links != null && links.CountItems() > j) ? ((string)links.GetObject(j)) : null;
						string value5 = (widths != null && widths.CountItems() > j) ? ((string)widths.GetObject(j)) : null;
						string value6 = (heights != null && heights.CountItems() > j) ? ((string)heights.GetObject(j)) : null;
						string value7 = (descriptions != null && descriptions.CountItems() > j) ? ((string)descriptions.GetObject(j)) : null;
						this.output.Append("<image>");
						this.WriteEscapedElement("url", value2, null, null);
						if (value3 != null)
						{
							this.WriteEscapedElement("title", value3, null, null);
						}
						if (value4 != null)
						{
							this.WriteEscapedElement("link", value4, null, null);
						}
						if (value5 != null)
						{
							this.WriteEscapedElement("width", value5, null, null);
						}
						if (value6 != null)
						{
							this.WriteEscapedElement("height", value6, null, null);
						}
						if (value7 != null)
						{
							this.WriteEscapedElement("description", value7, null, null);
						}
						this.output.Append("</image>");
					}
				}
			}
		}
		/// <summary>
		/// Escaped text goes between the tags, while unescaped text is wrapped in CDATA with
		/// newlines around it. Attributes with no value are skipped, and an empty value gives a
		/// self-closing tag. For example, ("guid", "abc", true, [isPermaLink], [false]) writes
		/// &lt;guid isPermaLink="false"&gt;abc&lt;/guid&gt; followed by a newline.
		/// </summary>
		private void WriteElement(string name, string value, bool escape, string[] attributeNames, string[] attributeValues)
		{
			if (escape)
			{
				value = RequestHelpers.EscapeXmlText(value);
			}
			string text = "<" + name;
			if (attributeNames != null)
			{
				for (int i = 0; i < attributeNames.Length; i++)
				{
					if (RequestHelpers.HasValue(attributeValues[i]))
					{
						text = string.Concat(new string[]
						{
							text,
							" ",
							attributeNames[i],
							"=\"",
							RequestHelpers.EscapeXmlText(attributeValues[i]),
							"\""
						});
					}
				}
			}
			if (value.Equals(""))
			{
				text += "/>";
			}
			else
			{
				text += ">";
				if (escape)
				{
					text += value;
				}
				else
				{
					text = text + "<![CDATA[\n" + value + "\n]]>\n";
				}
				text = text + "</" + name + ">\n";
			}
			this.output.Append(text);
		}
		private void WriteEscapedElement(string name, string value, string[] attributeNames, string[] attributeValues)
		{
			this.WriteElement(name, value, true, attributeNames, attributeValues);
		}
		/// <summary>
		/// The wrapper's opening tag is built after WriteBody because the namespace declarations
		/// are known only once the body has been written.
		/// </summary>
		public string GetXml()
		{
			this.output = new TextBuilder();
			TextBuilder result = new TextBuilder();
			this.WriteBody();
			if (!this.isFragment)
			{
				if (this.isRss)
				{
					result.Append("<entry");
				}
				else
				{
					result.Append("<item");
				}
				for (ArrayListCursor cursor = this.namespaces.KeyList(); cursor.IsAtEnd(); )
				{
					string value = (string)this.namespaces.Lookup((string)cursor.NextItem());
					result.Append(" " + value);
				}
				// The m and default namespaces are added only when both useProperties and
				// writeNamespaces are set.
				if (this.useProperties && this.writeNamespaces)
				{
					result.Append(" xmlns:m=\"" + ODataWriterBase.MetadataNamespace + "\"");
					result.Append(" xmlns=\"" + ODataWriterBase.AtomNamespace + "\"");
				}
				result.Append(">\n");
			}
			result.Append(this.output);
			if (!this.isFragment)
			{
				if (this.isRss)
				{
					result.Append("</entry>");
				}
				else
				{
					result.Append("</item>");
				}
			}
			return result.Text();
		}
	}
}
