/*
 * Converts between vCard text and the attributes of the current RSBContext. Write emits one
 * BEGIN/END block from the input item's attributes. Names in the static m_tags set come first, as
 * they are. Other attributes follow with an X-CUSTOM- prefix unless cardpropertyonly is set.
 * Attributes named params:... only supply parameters, which BuildPropList attaches to matching
 * properties. Read loads the whole stream and hands it to a RecordReader built on this formatter;
 * ParseLine maps one property to numbered output attributes, and SetIndexedOutput adds a parameter
 * to the property ParseLine saw last, so it must follow that call.
 */
using System;
using System.IO;

using MelmeTro;

namespace EltaFen
{
  sealed class VCardFormatter : ItemFormat, IVCardFormat
  {
		/// <summary>
		/// vCard lines end with CR LF; every line Write emits ends with this.
		/// </summary>
		const string CRLF = "\r\n";

		/// <summary>
		/// Set by ParseLine, setattrib, SetIndexedOutput and Write's catch, so it holds the latest
		/// error. Read and Write throw it only after their work finishes; Init clears it at each
		/// BEGIN.
		/// </summary>
		private RSBException m_internalerror = null;

		/// <summary>
		/// Only membership is tested, through Contains on the upper-cased attribute name; every
		/// entry shares the same placeholder object.
		/// </summary>
		static readonly ArgumentTable m_tags;
		static Object m_tagscontext = new object();

		/// <summary>
		/// Its contents, built up by setattrib and by FN, are passed to PushItem when END is
		/// parsed.
		/// </summary>
		CookiesProvider.CookieRecord m_cur_vcard = new CookiesProvider.CookieRecord();
		
		/// <summary>
		/// Write stores here, under the text after params:, the list of that attribute's numbered
		/// values; BuildPropList finds entries by key prefix.
		/// </summary>
		ArgumentTable m_vcards = new ArgumentTable();
		/// <summary>
		/// One OccurrenceCounter per lowercase tag seen by ParseLine. Init clears it, so numbering
		/// restarts with each card.
		/// </summary>
		ArgumentTable m_clientmapping = new ArgumentTable();

    /// <summary>
    /// Initialize CARD object
    /// </summary>
	  public override void
		Init()
    {
      // Called by ParseLine on BEGIN, so each card starts with fresh buffers, counters and error.
      // The name stays unnamed until an FN line sets it.
      m_cur_vcard.r = new TextBuffer();
      m_vcards.Clear();
      m_clientmapping.Clear();
      m_internalerror = null;
      base.tag = "";
      m_cardpropertyonly = false;
      m_cur_vcard.d = "unnamed";
    }

		static
		VCardFormatter()
		{
			m_tags = new ArgumentTable();
		  Object context = m_tagscontext;
			m_tags.p("BEGIN", context);
			m_tags.p("END", context);
			m_tags.p("SOURCE", context);
			m_tags.p("KIND", context);
			m_tags.p("BDAY", context);
			m_tags.p("ANNIVERSARY", context);
			m_tags.p("PRODID", context);
			m_tags.p("REV", context);
			m_tags.p("UID", context);
			m_tags.p("VERSION", context);
			m_tags.p("TITLE", context);
			m_tags.p("ROLE", context);
			m_tags.p("LANG", context);
			m_tags.p("TZ", context);
			m_tags.p("EMAIL", context);
			m_tags.p("XML", context);
			m_tags.p("NICKNAME", context);
			m_tags.p("ORG", context);
			m_tags.p("MEMBER", context);
			m_tags.p("RELATED", context);
			m_tags.p("CATEGORIES", context);
			m_tags.p("NOTE", context);
			m_tags.p("URL", context);
			m_tags.p("FBURL", context);
			m_tags.p("CALADRURI", context);
			m_tags.p("CALURI", context);
			m_tags.p("FN", context);
			m_tags.p("N", context);
			m_tags.p("PHOTO", context);
			m_tags.p("LOGO", context);
			m_tags.p("SOUND", context);
			m_tags.p("KEY", context);
			m_tags.p("GENDER", context);
			m_tags.p("ADR", context);
			m_tags.p("TEL", context);
			m_tags.p("IMPP", context);
			m_tags.p("GEO", context);
			m_tags.p("CLIENTPIDMAP", context);
		}


		/// <summary>
		/// Read sets this from the cardpropertyonly input; when true, ParseLine drops properties it
		/// has no mapping for. Write uses its own local copy.
		/// </summary>
		bool m_cardpropertyonly;

    /// <summary>
    /// Write from input list to VCARD writer, output is a file
    /// </summary>
    /// <param name="writer">Output VCARD writer</param>
		public override void
		Write(StreamWriter writer)
		{
			CheckContext();

			RSBContext ctxt = GetContext();
			// When cpo is true, attributes that are not standard are left out, but params:
			// attributes are still collected.
			bool cpo = BeldeVio.ListFormatters.TryGetBool(ctxt.GetInput("cardpropertyonly"), 147, 'Ó');

			// Any exception here becomes an RSBException carrying only the message; it is thrown
			// after the catch.
			try
			{
				writer.Write("BEGIN:VCARD" + CRLF);

				string prefix = ctxt.GetInput("prefix");
				// A blank prefix input falls back to * before the attributes are listed.
				if ( TextHelper.IsBlank( prefix ) )
				{
					prefix = "*";
				}
				string[] props = (string[])ctxt.GetInputItem().ListAttrs(prefix);
				
				// standard properties go first ...
				ObjectList fnlist = new ObjectList();

				ObjectList outlist = new ObjectList();

				for (int idx = 0; idx < props.Length; idx++)
				{
					string attr = props[idx];
					if (TextHelper.IsBlank(attr))
					{
						continue;
					}

					string atag = "";
					string avalue = "";

					avalue = props[idx];
					// Splits at the first colon: params:tel:type gives atag params and avalue
					// tel:type. With no colon, avalue is the whole name.
					int colon = props[idx].IndexOf(':');
					if (colon > -1)
					{
						atag = props[idx].Substring(0, colon).ToLower();
						avalue = props[idx].Substring(colon + 1);
					}

					// The whole name is tested, so fn matches FN but any name containing a colon
					// never does.
					if (m_tags.Contains(attr.ToUpper()))
					{
						fnlist.Add(attr);
					}
					else
					{
						// For params:tel:type with two inputs, the values of params:tel:type#1 and
						// #2 are stored under tel:type. A blank avalue stores an empty list.
						if (atag == "params")
						{
							// OK, we can handle the multi-values ...
							int num = ctxt.GetInputCount(attr);
							ObjectList strings = new ObjectList(num);

							if (!TextHelper.IsBlank(avalue))
							{
								for (int mult = 0; mult < num; mult++)
								{
									// push parameters into <prop>:<param>#<num>
									strings.Add(ctxt.GetInput(attr + "#" + (mult + 1)));
								}
							}

							// add to the hashtable ...
							m_vcards.p(avalue, strings);
						}
						else if (!cpo)
						{
							outlist.Add(attr);
						}
					}
				}

				// Standard properties are written first, with makecustom true so their names stay
				// unprefixed.
				for (int idx = 0; idx < fnlist.t(); idx++)
				{
					writeprop(writer, (string)fnlist.G(idx), true);
				}

				if( !cpo )
				{
					for (int idx = 0; idx < outlist.t(); idx++)
					{
						writeprop(writer, (string)outlist.G(idx), false);
					}
				}

				writer.Write("END:VCARD" + CRLF);
			}
			catch (Exception ex)
			{
			  m_internalerror = new RSBException("rsb:write", ex.Message);
      }
      if( m_internalerror != null )
      {
        throw m_internalerror;
      }
		}

		//
		// output the list of tags ...
		//
		void
		writeprop(StreamWriter writer, string s, bool makecustom)
		{
			RSBContext ctxt = GetContext();
			// With more than one value, each value becomes its own line, indexes 0 upward; a count
			// of 0 or 1 writes a single line with index 0.
			int vcount = ctxt.GetInputCount(s);

			if (vcount > 1)
			{
				for (int vnum = 0; vnum < vcount; vnum++)
				{
					writesingleprop(writer, s, vnum, makecustom);
				}
			}
			else
			{
				writesingleprop(writer, s, 0, makecustom);
			}
		}

		//
		// Output a single tag and the related parameters ...
		//
		void
		writesingleprop(StreamWriter writer, string s, int vnum, bool makecustom)
		{
			RSBContext ctxt = GetContext();
			string inputname = s;
			string prefixname = s.ToUpper();

			//
			// If we can, lets pass through the variable name without the prefix
			//
			int colon = prefixname.IndexOf(':');
			if (colon > -1)
			{
				prefixname = prefixname.Substring(colon + 1);
			}

			// Index 0 reads the plain name and index 1 reads name#2, so the first value is never
			// suffixed.
			if (vnum > 0)
			{
				inputname = s + "#" + (vnum+1);
			}

			// The X- test is on the original, case-sensitive name: nickname2 becomes
			// X-CUSTOM-NICKNAME2.
			if(!makecustom)
			{
				// add in the prefix so that we are compliant with the "standard extensions"
				if(!s.StartsWith("X-"))
				{
					prefixname = "X-CUSTOM-" + prefixname;
				}
			}
			
			ObjectList declist = new ObjectList();
			BuildPropList(s, vnum, declist);
			string strvalue = ctxt.GetInput(inputname);

			// Produces NAME;KEY=value...:value, with each parameter value passed through Quote.
			writer.Write(prefixname);
			if (declist.t() > 0)
			{
				for (int lstnum = 0; lstnum < declist.t(); lstnum++ )
				{
					KeyValue2 pair = (KeyValue2)declist.G(lstnum);

					writer.Write(";" );
					writer.Write(pair.Key);
					writer.Write("=" );
					writer.Write(pair.Quote());
				}
			}
			writer.Write(":" + strvalue + CRLF);
		}

		//
		// Lets build the list of parameters for the hashtable
		//
		void
		BuildPropList(string tag, int index, ObjectList dl)
		{
			// For tag tel and key tel:type, the parameter name is the upper-cased text after
			// tag.Length+1 characters, TYPE. Its value is entry index of that key's list.
			ListCursor ide = (ListCursor)m_vcards.i();

			while (ide.HasNext())
      {
        string key = ( string )ide.Next();

				if (key.StartsWith( tag ))
				{
					ObjectList declist = (ObjectList)m_vcards.X(key);

					// An index past the list's end adds nothing, so a parameter reaches only the
					// values it was supplied for.
					if (index < declist.t())
					{
						// Keys no more than one character longer than the tag leave no parameter
						// name and are skipped.
						if ((tag.Length + 1) < key.Length)
						{
							KeyValue2 pair = new KeyValue2();
							pair.Key = key.Substring( tag.Length + 1 ).ToUpper();
							pair.Value = (string)declist.G(index);
							dl.Add(pair);
						}
					}
				}
			}
		}

		/// <summary>
		/// Read from input VCARD reader
		/// </summary>
		/// <param name="reader">Input VCARD reader</param>
		public override void 
		Read(StreamReader reader)
		{
			CheckContext();
			m_cardpropertyonly = BeldeVio.ListFormatters.TryGetBool(GetContext().GetInput("cardpropertyonly"), 19, 'S');

			RecordReader state = new RecordReader(this);

			// The whole stream is read in 1024-character blocks before parsing starts. Any read
			// failure is replaced by a fixed RSBException.
			char[] buf = new char[1024];
			TextBuffer strbuf = new TextBuffer();
			int numread = 0;
			try
			{
				while ((numread = reader.ReadBlock(buf, 0, 1024)) > 0)
				{
					strbuf.AppendChars(buf, 0, numread);
				}
			}
			catch (Exception)
			{
				throw new RSBException("rsb:read", "Unable to read from the file.");
			}
			state.ParseLines(strbuf.ToString());

			// Errors stored during parsing are thrown only after all lines have been processed.
			if (m_internalerror != null)
			{
				throw m_internalerror;
			}
		}

    /// <summary>
    /// Handle a single card property
    /// </summary>
    /// <param name="tag">Property name, e.g. N</param>
    /// <param name="data">Property data</param>
		public void 
		ParseLine(string tag, string data)
		{
			// The lowercase form names the output attributes and is what SetIndexedOutput later
			// uses; the upper-case copy drives the dispatch below.
			base.tag = tag.ToLower();
			tag = tag.ToUpper();

			// control attribute name appearance with this
			OccurrenceCounter idxobj;
			// The first occurrence gets index 1 and each repeat advances it, so the third EMAIL
			// becomes email#3. This runs before the null-context check.
			if (!m_clientmapping.Contains(base.tag))
			{
				idxobj = new OccurrenceCounter();
				m_clientmapping.p(base.tag, idxobj);
			}
			else
			{
				idxobj = (OccurrenceCounter)m_clientmapping.X(base.tag);
				idxobj.Advance();
			}

			RSBContext ctxt = GetContext();

			Tokenizer new_tag = new Tokenizer();

			if (ctxt == null)
			{
				return;
			}

			try
			{
				// BEGIN resets state and clears output attributes. END pushes the collected text
				// under the FN value, or unnamed.
				if (tag == "BEGIN")
				{
					Init ();
					m_cur_vcard.r.Append("<table>");
					ctxt.GetOutputItem().ClearAttrs("*");
				}
				else if (tag == "END")
				{
					m_cur_vcard.r.Append("</table>");
					ctxt.PushItem(m_cur_vcard.d, m_cur_vcard.r.ToString());
				}
				else if (tag == "SOURCE" || tag == "KIND" || tag == "BDAY" || tag == "ANNIVERSARY" ||
					tag == "PRODID" || tag == "REV" || tag == "UID" || tag == "VERSION" ||
					tag == "TITLE" || tag == "ROLE" || tag == "LANG" || tag == "TZ" ||
					tag == "EMAIL" || tag == "XML" || tag == "NICKNAME" || tag == "ORG" ||
					tag == "MEMBER" || tag == "RELATED" || tag == "CATEGORIES" || tag == "NOTE" ||
					tag == "URL" || tag == "FBURL" || tag == "CALADRURI" || tag == "CALURI")
				{
					// This maps exactly
					setattrib(ctxt, base.tag + "#" + idxobj.Index, data);
				}
				else if (tag == "FN")
				{
					// This maps exactly
					m_cur_vcard.d = data;
					// FN also becomes the name of the pushed card.
					setattrib(ctxt, base.tag + "#" + idxobj.Index, data);
				}
				else if (tag == "N")
				{
					// Need to map N: > N: [Family];[Given];[MiddleName];[Prefix];[Suffix]
					ObjectList names = new ObjectList(5);

					// Fields map by position and are not numbered, so a later N overwrites an
					// earlier one. For A;B;;C, additionalnames is blank and skipped.
					new_tag.SetDelimiter(';');
					new_tag.SetInput(data);

					while (new_tag.HasNext())
					{
						names.Add(new_tag.ReadField());
					}

					int count = names.t();
					if (count > 0)
					{
						setattrib(ctxt,  "familyname" , TextHelper.ToText(names.G(0)) );
						if (count > 1)
						{
							setattrib(ctxt, "givenname" , TextHelper.ToText(names.G(1)) );
							if (count > 2)
							{
								setattrib(ctxt, "additionalnames" , TextHelper.ToText(names.G(2)) );
								if (count > 3)
								{
									setattrib(ctxt, "honorificprefixes" , TextHelper.ToText(names.G(3)) );
									if (count > 4)
									{
										setattrib(ctxt, "honorificsuffixes" , TextHelper.ToText(names.G(4)) );
									}
								}
							}
						}
					}
				}
				else if (tag == "PHOTO" || tag == "LOGO" || tag == "SOUND" || tag == "KEY")
				{
					// Binary handling: the data may be given as a URI, or
					//                  embedded as data:<type>;<encoding>,<content>

					new_tag.SetDelimiter(':');
					// For the data form, the field after data: goes to _type, the field before a
					// comma to _encoding, and the rest to the plain attribute. Anything else is
					// stored whole with type URI.
					new_tag.SetInput(data);

					if (new_tag.HasNext() && (new_tag.ReadField().ToLower() == "data"))
					{
						new_tag.SetDelimiter(';');
						if (new_tag.HasNext())
						{
							setattrib(ctxt, base.tag + "_type#" + idxobj.Index, new_tag.ReadField());
						}

						if (new_tag.ReadRest().IndexOf(',') > -1)
						{
							new_tag.SetDelimiter(',');
							if (new_tag.HasNext())
							{
								setattrib(ctxt, base.tag + "_encoding#" + idxobj.Index, new_tag.ReadField());
							}
						}
						// Finally, the attachment itself ...
						setattrib(ctxt, base.tag + "#" + idxobj.Index, new_tag.ReadRest());
					}
					else
					{
						// Must be a URI
						setattrib(ctxt, base.tag + "_type#" + idxobj.Index, "URI");
						setattrib(ctxt, base.tag + "#" + idxobj.Index, data);
					}
				}
				else if (tag == "GENDER") 
				{
					// This maps nicely to Gender: male/female, etc.
					string gender = "unknown";

					if ( TextHelper.IsBlank( data ) == false ) 
					{
						// Only the first character counts, case-insensitively; blank or
						// unrecognised input gives unknown. The result is never numbered.
						switch (data.ToUpper()[0])
						{
							case 'M': gender = "male";
								break;
							case 'F': gender = "female";
								break;
							case 'O': gender = "other";
								break;
							case 'N': gender = "none";
								break;
							case 'U': gender = "unknown";
								break;
							default: gender = "unknown";
								break;
						}
					}
					setattrib(ctxt, "gender", gender);
				}
				else if (tag == "ADR")
				{
					// Positions map to pobox, ext, street, locality, region, code and country. For
					// ;;1 Main St;Town only adr_street#1 and adr_locality#1 are set, because blank
					// fields are skipped.
					ObjectList al = new ObjectList(5);
					new_tag.SetDelimiter(';');
					new_tag.SetInput(data);

					while (new_tag.HasNext())
					{
						al.Add(new_tag.ReadField());
					}

					if (0 < al.t())
					{
						setattrib(ctxt, "adr_pobox#" + idxobj.Index, TextHelper.ToText(al.G(0)));

						if (1 < al.t())
						{
							setattrib(ctxt, "adr_ext#" + idxobj.Index, TextHelper.ToText(al.G(1)));

							if (2 < al.t())
							{
								setattrib(ctxt, "adr_street#" + idxobj.Index, TextHelper.ToText(al.G(2)));

								if (3 < al.t())
								{
									setattrib(ctxt, "adr_locality#" + idxobj.Index, TextHelper.ToText(al.G(3)));

									if (4 < al.t())
									{
										setattrib(ctxt, "adr_region#" + idxobj.Index, TextHelper.ToText(al.G(4)));

										if (5 < al.t())
										{
											setattrib(ctxt, "adr_code#" + idxobj.Index, TextHelper.ToText(al.G(5)));

											if (6 < al.t())
											{
												setattrib(ctxt, "adr_country#" + idxobj.Index, TextHelper.ToText(al.G(6)));
											}
										}
									}
								}
							}
						}
					}
				}
				else if (tag == "TEL")
				{
					// A scheme before the first colon is dropped. If the rest contains ext, the
					// part before ; becomes the number and the text after = becomes ext#n.
					new_tag.SetInput(data);
					new_tag.SetDelimiter(':');
					if (data.IndexOf(':') > -1)
						new_tag.ReadField();
					string telvalue = TextHelper.ToText(new_tag.ReadRest());

					if (telvalue.IndexOf("ext") > -1)
					{
						new_tag.SetDelimiter(';');
						telvalue = new_tag.ReadField();
						new_tag.SetDelimiter('=');
						new_tag.ReadField();
						setattrib(ctxt, "ext#" + idxobj.Index, TextHelper.ToText(new_tag.ReadRest()));
					}

					setattrib(ctxt, "tel#" + idxobj.Index, telvalue);
				}
				else if (tag.Equals("IMPP"))
				{
					new_tag.SetDelimiter(':');
					new_tag.SetInput(data);
					// The field before the colon is the protocol and the next field is the
					// address.
					setattrib (ctxt, "impp_protocol#" + idxobj.Index, TextHelper.ToText( new_tag.ReadField()));
					setattrib (ctxt, "impp#" + idxobj.Index, TextHelper.ToText( new_tag.ReadField()));
				}
				else if (tag.Equals("GEO"))
				{
					new_tag.SetDelimiter(':');
					new_tag.SetInput(data);
					// For geo:1.5,2.5 the scheme is dropped and geo#1 gets 1.5,2.5.
					if (data.IndexOf(':') > -1)
						new_tag.ReadField();
					setattrib(ctxt, "geo#" + idxobj.Index, TextHelper.ToText( new_tag.ReadRest()));
				}
				else if (tag.Equals("CLIENTPIDMAP"))
				{
					new_tag.SetDelimiter(';');
					new_tag.SetInput(data);
					// The first field becomes part of the attribute name, clientpidmap_<id>, and
					// the second field its value; the counter is not used.
					setattrib(ctxt, base.tag + "_" + TextHelper.ToText(new_tag.ReadField()), TextHelper.ToText(new_tag.ReadField()));
				}
				else if ( m_cardpropertyonly == false )
				{
					// Unmapped tags keep their upper-case name here, unlike the lowercase names
					// above.
					setattrib(ctxt, tag + "#" + idxobj.Index, data);
				}
			}
			catch (RSBException ex)
			{
				// Only RSBException is caught; it is stored so that Read throws after parsing
				// ends.
				m_internalerror = ex;
			}
		}

		void
		setattrib(RSBContext ctxt, string n, string v)
		{
			try
			{
				// Blank values are skipped entirely, so they reach neither the card text nor the
				// outputs.
				if ( TextHelper.IsBlank( v ) == false )
				{
					m_cur_vcard.r.Append( "" );
					m_cur_vcard.r.Append( n );
					m_cur_vcard.r.Append( "" );
					m_cur_vcard.r.Append( v );
					m_cur_vcard.r.Append( "" );
					ctxt.SetOutput(n, v);
				}
			}
			catch (RSBException ex)
			{
				m_internalerror = ex;
			}

		}

    /// <summary>
    /// Set an output attribute for a parameter of the current property
    /// </summary>
    /// <param name="tag">Parameter name</param>
    /// <param name="data">Parameter value</param>
		public void
		SetIndexedOutput(string tag, string data)
		{
			RSBContext ctxt = GetContext();
			if (ctxt != null)
			{
				// Uses the counter of the tag ParseLine saw last. A type parameter on the second
				// TEL becomes tel_type#2. The value is not added to the card text.
				OccurrenceCounter idxobj = (OccurrenceCounter)m_clientmapping.X(base.tag);
				try
				{
					ctxt.SetOutput(base.tag + "_" + tag + "#" + idxobj.Index, data);
				}
				catch (RSBException ex)
				{
					m_internalerror = ex;
				}
			}
		}
	}

  /// <summary>
  /// Starts at 1 and is advanced once for each repeat of a tag within a card.
  /// </summary>
  sealed class OccurrenceCounter
  {
    public int Index = 1;

    public void Advance()
    {
      Index++;
    }
  }
}
