/*
 * Turns one InfoElement of named values into a feed fragment: either an RSS item or, when
 * isRssSource is set, an Atom entry whose values are first mapped from rss:* names to atom:*
 * names. BuildOutput drives the process. It calls WriteBody, which sends each name, by its prefix,
 * to the Write* methods that append markup to the shared output buffer, and then wraps that buffer
 * in an entry or item tag carrying the namespace declarations gathered along the way. Names
 * outside the rss and atom prefixes are written as custom elements and also collected into an HTML
 * table, which later serves as the description, the content or the text hashed into a generated
 * id. The *Written flags record what the body already holds, so WriteBody adds fallback elements
 * only when they are missing.
 */
using System;
using MelmeTro;
using System.Text;
using System.Security.Cryptography;
namespace App.Operations
{
	/// <summary>
	/// One instance rewrites one item. Its public flags are read when BuildOutput runs, and the
	/// *Written flags are also set by the write methods during that run.
	/// </summary>
	internal sealed class FeedRewriter
	{
		/// <summary>
		/// Atom view of the item, filled by MapRssToAtom and read by every atom writer. The
		/// constructor's empty instance is replaced each time mapping runs.
		/// </summary>
		private InfoElement atomValues = null;
		private InfoElement source = null;
		/// <summary>
		/// Table of custom values, with only its header row at first. AppendTableRow adds rows, and
		/// WriteBody closes the table only where it is emitted, so the exact text hashed for a
		/// generated id depends on whether the closing tag was added first.
		/// </summary>
		private string tableHtml = "<table><tr><th>Name</th><th>Value</th></tr>";
		/// <summary>
		/// Declarations already in scope around this item. A prefix whose declaration matches the
		/// one here is not declared again. May be null.
		/// </summary>
		private AttributeCollection inheritedNamespaces = null;
		/// <summary>
		/// Set while writing when content, description or subtitle, id, title or updated was
		/// emitted. WriteBody checks contentWritten, idWritten and updatedWritten to skip its
		/// fallback description, guid, id, updated and content.
		/// </summary>
		public bool contentWritten = false;
		public bool idWritten = false;
		public bool titleWritten = false;
		public bool updatedWritten = false;
		/// <summary>
		/// Allows the fallback table description on an RSS item.
		/// </summary>
		public bool emitTableDescription = true;
		/// <summary>
		/// Allows a generated guid or id when the item has none of its own.
		/// </summary>
		public bool generateIds = true;
		/// <summary>
		/// Maps each prefix to a full xmlns declaration. WriteBody fills it and BuildOutput writes
		/// it onto the opening item or entry tag.
		/// </summary>
		private AttributeCollection namespaceDeclarations = new AttributeCollection();
		/// <summary>
		/// When true, the output is an Atom entry built from atom:* values and mapped rss:* values,
		/// and rss:* names are not written as RSS elements.
		/// </summary>
		public bool isRssSource = false;
		/// <summary>
		/// Fragment mode writes only the body with no wrapping tag, maps RSS description to
		/// subtitle instead of content, and selects the channel-level branch of WriteRssElement.
		/// </summary>
		public bool isFragmentMode = false;
		private NamespaceDeclaration namespaceFormatter = new NamespaceDeclaration();
		private OutputBuilder output = new OutputBuilder();
		/// <summary>
		/// Puts the custom elements inside content and m:properties, and binds their prefixes to
		/// the data services namespace.
		/// </summary>
		public bool wrapInContent = false;
		/// <summary>
		/// Only together with wrapInContent, adds the m and default Atom namespace declarations to
		/// the wrapping tag.
		/// </summary>
		public bool declareNamespaces = false;
		internal FeedRewriter(AttributeCollection namespaces, bool fragmentMode, InfoElement item)
		{
			inheritedNamespaces = namespaces;
			isFragmentMode = fragmentMode;
			this.source = item;
			atomValues = new InfoElement();
		}
		/// <summary>
		/// Rebuilds atomValues. Existing atom:* values are copied first, so they take precedence,
		/// and each rss:* field fills its Atom counterpart only while that counterpart is still
		/// empty. Each name is handled inside its own try, so an exception on one field drops only
		/// that field. Local names are compared in lower case, such as pubdate.
		/// </summary>
		private void MapRssToAtom()
		{
			ObjectList names = this.source.GetNames("atom:*", false);
			atomValues = new InfoElement();
			for (int index = 0; index < names.ItemCount(); index++)
			{
				string name = (string)names.GetAt(index);
				atomValues.SetValues(name, this.source.GetValues(name, false));
			}
			names = this.source.GetNames("rss:*", false);
			for (int index = 0; index < names.ItemCount(); index++)
			{
				try
				{
					string name = (string)names.GetAt(index);
					ObjectList values = this.source.GetValues(name, false);
					string localName = StringHelper.SubstringFrom(name, "rss:".Length);
					if (localName.Equals("title"))
					{
						if (atomValues.GetValues("atom:title", false) == null)
						{
							atomValues.SetValues("atom:title", values);
						}
					}
					else
					{
						// RSS description becomes the content, or the subtitle in fragment mode,
						// matching which of the two WriteAtomElement writes in each mode.
						if (localName.Equals("description"))
						{
							if (!isFragmentMode)
							{
								if (atomValues.GetValues("atom:content", false) == null)
								{
									atomValues.SetValues("atom:content", values);
								}
							}
							else
							{
								if (atomValues.GetValues("atom:subtitle", false) == null)
								{
									atomValues.SetValues("atom:subtitle", values);
								}
							}
						}
						else
						{
							if (localName.Equals("guid"))
							{
								if (atomValues.GetValues("atom:id", false) == null)
								{
									atomValues.SetValues("atom:id", values);
								}
							}
							else
							{
								if (localName.Equals("pubdate"))
								{
									if (atomValues.GetValues("atom:updated", false) == null)
									{
										// Only the first pubdate value is used, converted by
										// ToAtomDate.
										atomValues.SetValue("atom:updated", ToAtomDate((string)values.GetAt(0)));
									}
								}
								else
								{
									if (localName.Equals("link"))
									{
										// Links are mapped only when no atom link exists, and
										// enclosures are mapped inside the same branch, so an
										// existing atom:link also suppresses enclosure links.
										if (atomValues.GetValues("atom:link@href", false) == null)
										{
											for (int k = 0; k < values.ItemCount(); k++)
											{
												string href = (string)values.GetAt(k);
												atomValues.AddValue("atom:link@href", href);
												// href and rel grow together, which keeps the two
												// lists index-aligned for WriteLinks.
												atomValues.AddValue("atom:link@rel", "alternate");
											}
											values = this.source.GetValues("rss:enclosure@url", false);
											if (values != null)
											{
												for (int k = 0; k < values.ItemCount(); k++)
												{
													string href = (string)values.GetAt(k);
													atomValues.AddValue("atom:link@href", href);
													atomValues.AddValue("atom:link@rel", "enclosure");
													// Example: with two rss links and one enclosure,
													// href becomes link1, link2, enclosure and rel
													// becomes alternate, alternate, enclosure. The
													// enclosure's length is read at its own position k+1
													// = 1 and stored at position 3.
													string length = this.source.GetValueAt("rss:enclosure@length", k + 1);
													// The length is set at its link's 1-based position
													// in "atom:link@length", the list WriteLinks reads.
													atomValues.SetValue("atom:link@length#" + atomValues.GetValues("atom:link@href", false).ItemCount(), length);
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
		/// Adds one row per value of the name. The name is inserted as is and only the value is
		/// XML-encoded. The name must have values.
		/// </summary>
		private void AppendTableRow(string name)
		{
			ObjectList values = this.source.GetValues(name, false);
			for (int index = 0; index < values.ItemCount(); index++)
			{
				string value = (string)values.GetAt(index);
				tableHtml = tableHtml + "<tr><td>" + name + "</td><td>" + WebHelpers.XmlEncode(value) + "</td></tr>";
			}
		}
		private void WriteCategories(string name)
		{
			string key = "atom:" + name;
			ObjectList categories = atomValues.GetValues(key, false);
			ObjectList terms = atomValues.GetValues(key + "@term", false);
			ObjectList schemes = atomValues.GetValues(key + "@scheme", false);
			ObjectList labels = atomValues.GetValues(key + "@label", false);
			for (int k = 0; k < categories.ItemCount(); k++)
			{
				string term = "undefined";
				string text = WebHelpers.XmlEncode((string)categories.GetAt(k));
				if (terms != null && terms.ItemCount() > k && terms.GetAt(k) != null)
				{
					term = (string)terms.GetAt(k);
				}
				output.Append(string.Concat(new string[]
				{
					"<",
					name,
					" term=\"",
					WebHelpers.XmlEncode(term),
					"\" "
				}));
				if (schemes != null && schemes.ItemCount() > k && schemes.GetAt(k) != null)
				{
					output.Append(" scheme=\"" + WebHelpers.XmlEncode((string)schemes.GetAt(k)) + "\" ");
				}
				if (labels != null && labels.ItemCount() > k && labels.GetAt(k) != null)
				{
					output.Append(" label=\"" + WebHelpers.XmlEncode((string)labels.GetAt(k)) + "\" ");
				}
				output.Append(">");
				output.Append(text);
				output.Append("</" + name + ">");
			}
		}
		/// <summary>
		/// Sends one atom local name to its writer, using the first value for simple elements.
		/// Names with no branch, such as link@rel, author_uri or category@term, write nothing here
		/// because the list writers read them alongside their driving key. Content and id are
		/// skipped in fragment mode, and subtitle is skipped outside it.
		/// </summary>
		private void WriteAtomElement(string name)
		{
			ObjectList values = atomValues.GetValues("atom:" + name, false);
			if (values == null)
			{
				return;
			}
			string value = (string)values.GetAt(0);
			if (name.Equals("content") && !isFragmentMode)
			{
				this.WriteTextConstruct("content");
				contentWritten = true;
			}
			else
			{
				if (name.Equals("subtitle") && isFragmentMode)
				{
					this.WriteTextConstruct("subtitle");
					contentWritten = true;
				}
				else
				{
					if (name.Equals("id") && !isFragmentMode)
					{
						if (!value.StartsWith("http://"))
						{
							value = "http://www.feedhost.example/" + value;
						}
						this.WriteEncodedElement("id", value, null, null);
						idWritten = true;
					}
					else
					{
						// author_name drives WritePersons, which also reads author_uri and
						// author_email.
						if (name.Equals("author_name"))
						{
							this.WritePersons("author");
						}
						else
						{
							if (name.Equals("title"))
							{
								this.WriteTextConstruct("title");
								this.titleWritten = true;
							}
							else
							{
								if (name.Equals("category"))
								{
									this.WriteCategories("category");
								}
								else
								{
									if (name.Equals("contributor_name"))
									{
										this.WritePersons("contributor");
									}
									else
									{
										// link@href drives WriteLinks, which reads all the other
										// link attribute lists.
										if (name.Equals("link@href"))
										{
											this.WriteLinks("link");
										}
										else
										{
											if (name.Equals("updated"))
											{
												this.WriteEncodedElement("updated", value, null, null);
												this.updatedWritten = true;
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
		// An RSS date (RFC 822) read as a date is given in the RFC 3339 form Atom requires; other
		// text is kept as it is.
		private static string ToAtomDate(string value)
		{
			System.DateTimeOffset parsed;
			// AssumeUniversal reads text without an offset as UTC. Text with an offset is shifted
			// to UTC, so 14:00 at +02:00 becomes 12:00 followed by Z.
			if (System.DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out parsed))
			{
				return parsed.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
			}
			return value;
		}
		/// <summary>
		/// Writes one self-closing link per href, taking rel, type, hreflang, title and length from
		/// lists at the same index. A list that is absent or shorter, or holds null at that index,
		/// leaves the attribute out, and an empty length is also left out.
		/// </summary>
		private void WriteLinks(string name)
		{
			string key = "atom:" + name;
			ObjectList hrefs = atomValues.GetValues(key + "@href", false);
			ObjectList rels = atomValues.GetValues(key + "@rel", false);
			ObjectList types = atomValues.GetValues(key + "@type", false);
			ObjectList languages = atomValues.GetValues(key + "@hreflang", false);
			ObjectList titles = atomValues.GetValues(key + "@title", false);
			ObjectList lengths = atomValues.GetValues(key + "@length", false);
			for (int k = 0; k < hrefs.ItemCount(); k++)
			{
				output.Append(string.Concat(new string[]
				{
					"<",
					name,
					" href=\"",
					WebHelpers.XmlEncode((string)hrefs.GetAt(k)),
					"\" "
				}));
				if (rels != null && rels.ItemCount() > k && rels.GetAt(k) != null)
				{
					output.Append(" rel=\"" + WebHelpers.XmlEncode((string)rels.GetAt(k)) + "\" ");
				}
				if (types != null && types.ItemCount() > k && types.GetAt(k) != null)
				{
					output.Append(" type=\"" + WebHelpers.XmlEncode((string)types.GetAt(k)) + "\" ");
				}
				if (languages != null && languages.ItemCount() > k && languages.GetAt(k) != null)
				{
					output.Append(" hreflang=\"" + WebHelpers.XmlEncode((string)languages.GetAt(k)) + "\" ");
				}
				if (titles != null && titles.ItemCount() > k && titles.GetAt(k) != null)
				{
					output.Append(" title=\"" + WebHelpers.XmlEncode((string)titles.GetAt(k)) + "\" ");
				}
				if (lengths != null && lengths.ItemCount() > k && lengths.GetAt(k) != null && !"".Equals(lengths.GetAt(k)))
				{
					output.Append(" length=\"" + WebHelpers.XmlEncode((string)lengths.GetAt(k)) + "\" ");
				}
				output.Append("/>");
			}
		}
		/// <summary>
		/// Writes one person element per {name}_name value, with uri and email taken from the same
		/// index when present. A uri or email with no name at its index is not written.
		/// </summary>
		private void WritePersons(string name)
		{
			string key = "atom:" + name;
			ObjectList personNames = atomValues.GetValues(key + "_name", false);
			ObjectList uris = atomValues.GetValues(key + "_uri", false);
			ObjectList emails = atomValues.GetValues(key + "_email", false);
			for (int k = 0; k < personNames.ItemCount(); k++)
			{
				output.Append("<" + name + ">");
				output.Append("<name>" + WebHelpers.XmlEncode((string)personNames.GetAt(k)) + "</name>");
				if (uris != null && uris.ItemCount() > k && uris.GetAt(k) != null)
				{
					output.Append("<uri>" + WebHelpers.XmlEncode((string)uris.GetAt(k)) + "</uri>");
				}
				if (emails != null && emails.ItemCount() > k && emails.GetAt(k) != null)
				{
					output.Append("<email>" + WebHelpers.XmlEncode((string)emails.GetAt(k)) + "</email>");
				}
				output.Append("</" + name + ">");
			}
		}
		private void WriteTextConstruct(string name)
		{
			string key = "atom:" + name;
			string text = atomValues.GetValue(key, false);
			string type = atomValues.GetValue(key + "@type", false);
			if (type == null)
			{
				type = "html";
			}
			if (!type.Equals("xhtml"))
			{
				text = WebHelpers.XmlEncode(text);
			}
			output.Append(string.Concat(new string[]
			{
				"<",
				name,
				" type=\"",
				WebHelpers.XmlEncode(type),
				"\">"
			}));
			output.Append(text);
			output.Append("</" + name + ">");
		}
		/// <summary>
		/// Produces the body in three stages. For an Atom target it first writes the mapped atom
		/// values. Next it writes every source name in sorted order, split into prefix and local
		/// name. Last it adds fallback elements chosen from the flags and from whether any custom
		/// values were seen.
		/// </summary>
		private void WriteBody()
		{
			// Names are read from the source before mapping, so the sorted pass below sees rss:*
			// and atom:* names as stored, not the mapped atom values.
			ObjectList names = this.source.GetNames(null, false);
			if (isRssSource)
			{
				this.MapRssToAtom();
				ObjectList atomNames = atomValues.GetNames(null, false);
				for (int index = 0; index < atomNames.ItemCount(); index++)
				{
					string localName = ((string)atomNames.ItemAt(index)).Substring("atom:".Length);
					this.WriteAtomElement(localName);
				}
			}
			bool hasCustomValues = false;
			if (names != null)
			{
				names.Sort();
				if (this.wrapInContent)
				{
					output.Append("<content type=\"application/xml\">\n");
					output.Append("\t\t<m:properties>\n");
				}
				for (int index = 0; index < names.ItemCount(); index++)
				{
					string qualifiedName = (string)names.GetAt(index);
					string prefix = null;
					string localName = null;
					int colon = qualifiedName.IndexOf(':');
					if (colon != -1)
					{
						prefix = StringHelper.Slice(qualifiedName, 0, colon);
						localName = StringHelper.SubstringFrom(qualifiedName, colon + 1);
					}
					else
					{
						// A name without a colon is treated as prefix x, the prefix
						// xmlnsDeclaration declares.
						prefix = "x";
						localName = qualifiedName;
					}
					if (prefix != null)
					{
						// rss:* names become RSS elements only for an RSS item, since for an Atom
						// target they were already consumed by MapRssToAtom. atom:* names are
						// never written in this loop.
						if (prefix.Equals("rss"))
						{
							if (!isRssSource)
							{
								this.WriteRssElement(localName);
							}
						}
						else
						{
							if (!prefix.Equals("atom"))
							{
								hasCustomValues = true;
								string declaration = "";
								if (this.wrapInContent)
								{
									// Inside m:properties every custom prefix is bound to the data
									// services namespace. Otherwise it is bound to the namespace
									// the source records for it.
									declaration = namespaceFormatter.Format(prefix, FeedConstants.DataServicesNamespace);
								}
								else
								{
									declaration = namespaceFormatter.Format(prefix, this.source.GetNamespace(prefix));
								}
								this.AppendTableRow(qualifiedName);
								// The declaration is recorded unless the inherited set already
								// binds the prefix to exactly this declaration. With no
								// declaration available, the prefix falls back to the default
								// namespace.
								if (inheritedNamespaces == null || inheritedNamespaces.Get(prefix) == null || !((string)inheritedNamespaces.Get(prefix)).Equals(declaration))
								{
									if (declaration != null)
									{
										namespaceDeclarations.Put(prefix, declaration);
									}
									else
									{
										namespaceDeclarations.Put(prefix, "xmlns:" + prefix + "=\"" + Constants.DefaultNamespace + "\"");
									}
								}
								// Keys containing @ are attributes. They get a table row and a
								// namespace declaration but no element of their own.
								if (qualifiedName.IndexOf('@') == -1)
								{
									ObjectList values = this.source.GetValues(qualifiedName, false);
									for (int k = 0; k < values.ItemCount(); k++)
									{
										string value = (string)values.GetAt(k);
										this.WriteEncodedElement(prefix + ":" + localName, value, null, null);
									}
								}
							}
						}
					}
				}
				if (this.wrapInContent)
				{
					output.Append("\t\t</m:properties>\n");
					output.Append("</content>\n");
				}
			}
			// The table becomes a CDATA description only for a non-fragment RSS item that has
			// custom values and no description yet. The closing tag is appended here, which
			// changes the text hashed below.
			if (!(contentWritten || isFragmentMode || isRssSource || !hasCustomValues || !emitTableDescription))
			{
				tableHtml += "</table>";
				this.WriteElement("description", tableHtml, true, null, null);
			}
			// For an RSS item with custom values and no guid, the guid is the Base64 SHA-1 of the
			// table HTML, marked isPermaLink false, so items with identical custom values get the
			// same guid.
			if (!(idWritten || !generateIds || !hasCustomValues || isRssSource))
			{
				SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
				byte[] hash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(tableHtml));
				string[] guidAttributes = new string[]
				{
					"isPermaLink"
				};
				string[] guidValues = new string[]
				{
					"false"
				};
				this.WriteEncodedElement("guid", System.Convert.ToBase64String(hash), guidAttributes, guidValues);
			}
			// An Atom entry needs an id and an updated element, so both are generated here when
			// mapping did not supply them.
			if (isRssSource)
			{
				if (!hasCustomValues)
				{
					// Without custom values, the generator line replaces the table, both as the
					// hashed id input and as the fallback content.
					tableHtml = "ATOM Feed generated by <i>" + AtomFeedWriter.Generator + "</i>";
				}
				if (!(idWritten || !generateIds))
				{
					SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
					byte[] hash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(tableHtml));
					// The hash gets the same fixed base prefix that WriteAtomElement uses for ids.
					this.WriteEncodedElement("id", "http://www.feedhost.example/" + System.Convert.ToBase64String(hash), null, null);
				}
				if (!updatedWritten)
				{
					string timestamp = WebHelpers.GetTimestamp();
					this.WriteEncodedElement("updated", timestamp, null, null);
				}
				// The fallback xhtml content holds the table when custom rows were added, closed
				// here because the description branch did not run for Atom, or the generator line
				// otherwise.
				if (!(contentWritten || this.wrapInContent))
				{
					output.Append("<content type='xhtml'>");
					output.Append("<div xmlns=\"http://www.w3.org/1999/xhtml\">" + tableHtml + (hasCustomValues ? "</table>" : "") + "</div>");
					output.Append("</content>");
					return;
				}
			}
		}
		/// <summary>
		/// Writes the RSS element for one rss:* field, restoring camelCase names. The first branch
		/// handles channel-level fields (in fragment mode) and the second handles item
		/// fields; names that neither branch recognises fall through to the category and image
		/// handling.
		/// </summary>
		private void WriteRssElement(string name)
		{
			// Simple elements use only the first value, while enclosure, category and image loop
			// over all values.
			ObjectList values = this.source.GetValues("rss:" + name, false);
			string first = (string)values.GetAt(0);
			bool handled = true;
			if (isFragmentMode)
			{
				if (name.Equals("title") || name.Equals("link") || name.Equals("generator") || name.Equals("language") || name.Equals("copyright") || name.Equals("ttl"))
				{
					this.WriteEncodedElement(name, first, null, null);
				}
				else
				{
					if (name.Equals("description"))
					{
						// The presence of a _cdata_description value selects unencoded CDATA
						// output; otherwise the text is XML-encoded.
						bool encode = (this.source.GetValues("_cdata_description", true) == null) ? true : false;
						this.WriteElement("description", first, encode, null, null);
					}
					else
					{
						if (name.Equals("managingeditor"))
						{
							this.WriteEncodedElement("managingEditor", first, null, null);
						}
						else
						{
							if (name.Equals("webmaster"))
							{
								this.WriteEncodedElement("webMaster", first, null, null);
							}
							else
							{
								if (name.Equals("pubdate"))
								{
									this.WriteEncodedElement("pubDate", first, null, null);
								}
								else
								{
									if (name.Equals("lastbuilddate"))
									{
										this.WriteEncodedElement("lastBuildDate", first, null, null);
									}
									else
									{
										if (name.Equals("textinput"))
										{
											this.WriteEncodedElement("textInput", first, null, null);
										}
										else
										{
											if (name.Equals("skiphours"))
											{
												this.WriteEncodedElement("skipHours", first, null, null);
											}
											else
											{
												if (name.Equals("skipdays"))
												{
													this.WriteEncodedElement("skipDays", first, null, null);
												}
												else
												{
													if (name.Equals("docs"))
													{
														// docs always gets a fixed URL, whatever value the
														// source held.
														this.WriteEncodedElement("docs", "http://blogs.law.harvard.edu/tech/rss", null, null);
													}
													else
													{
														// cloud is written when the cloud@port key is
														// reached, gathering all five attributes at once.
														// The other cloud@ keys fall through and write
														// nothing, and attributes without a value are
														// dropped by WriteElement.
														if (name.Equals("cloud@port"))
														{
															string[] attributeNames = new string[]
															{
																"domain",
																"port",
																"path",
																"registerProcedure",
																"protocol"
															};
															string[] attributeValues = new string[]
															{
																this.source.GetValue("rss:cloud@domain", false),
																this.source.GetValue("rss:cloud@port", false),
																this.source.GetValue("rss:cloud@path", false),
																this.source.GetValue("rss:cloud@registerprocedure", false),
																this.source.GetValue("rss:cloud@protocol", false)
															};
															this.WriteEncodedElement("cloud", "", attributeNames, attributeValues);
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
				if (name.Equals("link") || name.Equals("comments") || name.Equals("author"))
				{
					this.WriteEncodedElement(name, first, null, null);
				}
				else
				{
					if (name.Equals("title"))
					{
						this.WriteEncodedElement(name, first, null, null);
						this.titleWritten = true;
					}
					else
					{
						if (name.Equals("description"))
						{
							bool encode = (this.source.GetValues("_cdata_description", true) == null) ? true : false;
							this.WriteElement("description", first, encode, null, null);
							// Setting contentWritten stops WriteBody from adding the table as a
							// second description.
							contentWritten = true;
						}
						else
						{
							if (name.Equals("source"))
							{
								string[] attributeNames = new string[]
								{
									"url"
								};
								string[] attributeValues = new string[]
								{
									this.source.GetValue("rss:source@url", false)
								};
								// A source element is written only when its url attribute exists.
								if (attributeValues[0] != null)
								{
									this.WriteEncodedElement(name, first, attributeNames, attributeValues);
								}
							}
							else
							{
								// Enclosures are written once, on the enclosure@url key, one per
								// URL, with length and type taken from the same index. The length
								// and type keys fall through and write nothing.
								if (name.Equals("enclosure@url"))
								{
									string[] attributeNames = new string[]
									{
										"length",
										"type",
										"url"
									};
									string[] attributeValues = new string[3];
									ObjectList lengths = this.source.GetValues("rss:enclosure@length", false);
									ObjectList types = this.source.GetValues("rss:enclosure@type", false);
									ObjectList urls = this.source.GetValues("rss:enclosure@url", false);
									for (int k = 0; k < values.ItemCount(); k++)
									{
										string current = (string)values.GetAt(k);
										attributeValues[0] = ((lengths != null && lengths.ItemCount() > k) ? ((string)lengths.GetAt(k)) : null);
										attributeValues[1] = ((types != null && types.ItemCount() > k) ? ((string)types.GetAt(k)) : null);
										attributeValues[2] = ((urls != null && urls.ItemCount() > k) ? ((string)urls.GetAt(k)) : null);
										this.WriteEncodedElement("enclosure", "", attributeNames, attributeValues);
									}
								}
								else
								{
									if (name.Equals("guid"))
									{
										string[] attributeNames = new string[]
										{
											"isPermaLink"
										};
										string[] attributeValues = new string[]
										{
											this.source.GetValue("rss:guid@ispermalink", false)
										};
										// isPermaLink defaults to false when the source gives
										// none. idWritten stops WriteBody from generating a second
										// guid.
										if (attributeValues[0] == null)
										{
											attributeValues[0] = "false";
										}
										this.WriteEncodedElement(name, first, attributeNames, attributeValues);
										idWritten = true;
									}
									else
									{
										if (name.Equals("pubdate"))
										{
											this.WriteEncodedElement("pubDate", first, null, null);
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
			if (!handled)
			{
				// Categories are written once, on the "category" key; "category@domain" keys
				// write nothing by themselves.
				if (name.Equals("category"))
				{
					string[] attributeNames = new string[]
					{
						"domain"
					};
					string[] attributeValues = new string[1];
					ObjectList domains = this.source.GetValues("rss:category@domain", false);
					for (int k = 0; k < values.ItemCount(); k++)
					{
						string category = (string)values.GetAt(k);
						attributeValues[0] = ((domains != null && domains.ItemCount() > k) ? ((string)domains.GetAt(k)) : null);
						this.WriteEncodedElement("category", category, attributeNames, attributeValues);
					}
				}
				else
				{
					// Images are driven by image@url, with the child fields read by index from the
					// image_* lists. Each field present becomes a child element.
					if (name.StartsWith("image@url"))
					{
						string[] attributeNames = new string[]
						{
							"url",
							"title",
							"link",
							"width",
							"height",
							"description"
						};
						ObjectList titles = this.source.GetValues("rss:image_title", false);
						ObjectList links = this.source.GetValues("rss:image_link", false);
						ObjectList widths = this.source.GetValues("rss:image_width", false);
						ObjectList heights = this.source.GetValues("rss:image_height", false);
						ObjectList descriptions = this.source.GetValues("rss:image_description", false);
						for (int k = 0; k < values.ItemCount(); k++)
						{
							string url = (string)values.GetAt(k);
							string title = (titles != null && titles.ItemCount() > k) ? ((string)titles.GetAt(k)) : null;
							string link = (links != null && links.ItemCount() > k) ? ((string)links.GetAt(k)) : null;
							string width = (widths != null && widths.ItemCount() > k) ? ((string)widths.GetAt(k)) : null;
							string height = (heights != null && heights.ItemCount() > k) ? ((string)heights.GetAt(k)) : null;
							string description = (descriptions != null && descriptions.ItemCount() > k) ? ((string)descriptions.GetAt(k)) : null;
							output.Append("<image>");
							this.WriteEncodedElement("url", url, null, null);
							if (title != null)
							{
								this.WriteEncodedElement("title", title, null, null);
							}
							if (link != null)
							{
								this.WriteEncodedElement("link", link, null, null);
							}
							if (width != null)
							{
								this.WriteEncodedElement("width", width, null, null);
							}
							if (height != null)
							{
								this.WriteEncodedElement("height", height, null, null);
							}
							if (description != null)
							{
								this.WriteEncodedElement("description", description, null, null);
							}
							output.Append("</image>");
						}
					}
				}
			}
		}
		/// <summary>
		/// Builds one element as text and appends it. Attributes are written only where HasValue
		/// accepts the value, and attributeValues must be at least as long as attributeNames. An
		/// empty value gives a self-closing tag. Otherwise the value is placed inline when encode
		/// is true or wrapped in a CDATA section when false, followed by a newline. For example,
		/// name guid with value abc and isPermaLink false gives a guid element with
		/// isPermaLink="false" around abc.
		/// </summary>
		private void WriteElement(string name, string value, bool encode, string[] attributeNames, string[] attributeValues)
		{
			if (encode)
			{
				value = WebHelpers.XmlEncode(value);
			}
			string text = "<" + name;
			if (attributeNames != null)
			{
				for (int index = 0; index < attributeNames.Length; index++)
				{
					if (WebHelpers.HasValue(attributeValues[index]))
					{
						string head = text;
						text = string.Concat(new string[]
						{
							head,
							" ",
							attributeNames[index],
							"=\"",
							WebHelpers.XmlEncode(attributeValues[index]),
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
				if (encode)
				{
					text += value;
				}
				else
				{
					text = text + "<![CDATA[\n" + value + "\n]]>\n";
				}
				text = text + "</" + name + ">\n";
			}
			output.Append(text);
		}
		/// <summary>
		/// Shorthand for WriteElement with encoding on, used for every element except the CDATA
		/// descriptions.
		/// </summary>
		private void WriteEncodedElement(string name, string value, string[] attributeNames, string[] attributeValues)
		{
			this.WriteElement(name, value, true, attributeNames, attributeValues);
		}
		/// <summary>
		/// Clears the output buffer and writes the body into it, then builds the wrapper: entry for
		/// an Atom target, item otherwise, carrying each collected namespace declaration. The body
		/// must be written before the opening tag because WriteBody fills namespaceDeclarations. In
		/// fragment mode only the body is returned.
		/// </summary>
		public string BuildOutput()
		{
			output = new OutputBuilder();
			OutputBuilder builder = new OutputBuilder();
			this.WriteBody();
			if (!isFragmentMode)
			{
				if (isRssSource)
				{
					builder.Append("<entry");
				}
				else
				{
					builder.Append("<item");
				}
				ObjectEnumerator keys = namespaceDeclarations.GetKeyEnumerator();
				while (keys.HasNext())
				{
					string declaration = (string)namespaceDeclarations.Get((string)keys.Next());
					builder.Append(" " + declaration);
				}
				if (this.wrapInContent && this.declareNamespaces)
				{
					builder.Append(" xmlns:m=\"" + FeedConstants.MetadataNamespace + "\"");
					builder.Append(" xmlns=\"" + FeedConstants.AtomNamespace + "\"");
				}
				builder.Append(">\n");
			}
			builder.Append(output);
			if (!isFragmentMode)
			{
				if (isRssSource)
				{
					builder.Append("</entry>");
				}
				else
				{
					builder.Append("</item>");
				}
			}
			string result = builder.GetText();
			return result;
		}
        /// <summary>
        /// Declaration for the x prefix that WriteBody gives to names without a colon.
        /// </summary>
        public static string xmlnsDeclaration = "xmlns:x=\"" + Constants.DefaultNamespace + "\"";
    }
}
