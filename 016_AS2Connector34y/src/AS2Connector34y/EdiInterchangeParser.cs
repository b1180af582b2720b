/*
 * Converts between an XML rendering of an EDI interchange and EdiSegment objects, in both
 * directions, on top of a format handler kept in ParentSyntax. ParseNextSegment takes one XML
 * fragment at a time: an Interchange, FunctionalGroup or TX- TransactionSet start element, a
 * Segment element, or a lone end tag. It returns the matching header, body or trailer segment, and
 * Interchange headers pick the X12, EDIFACT or TRADACOMS handler from their first header tag.
 * WriteSegment goes the other way, opening structure elements and a Meta block, or writing a
 * Segment element with one child per element repetition. Counters for segments, transactions and
 * groups run across calls and fill the trailer counts, so fragments must arrive in document order
 * starting with the Interchange.
 */
namespace AS2Connector34y
{
	/*
	 *  Interchange XML <-> segment conversion class.
	 */
	internal sealed class EdiInterchangeParser : EdifactSyntaxBase
	{

		#region Private declarations

		// Number of segments read in the current transaction
		private int _segmentCount;

		// Number of transactions read in the current group
		private int _transactionCount;

		// Header segment of the current transaction
		private EdiSegment _transactionHeader;

		// Stored meta of the transaction level
		private HeaderEntry _transactionBuffer;

		// First: open transaction tag, Second: stored interchange meta, IsSet: delimiters were given
		private Md5Sha1Hash.Slot _state;

		#endregion

		#region Constructor block

		/// <summary>
		/// Internal constructor.
		/// </summary>
		public EdiInterchangeParser()
		{
			// Both constructors do the same setup and differ only in the initial IsInitialized
			// value, which SelectHandler later passes to X12Interchange.
			_state = new Md5Sha1Hash.Slot();
			_state.First = new HeaderEntry();
			_state.Second = new HeaderEntry();
			this.TextBuffer = new HeaderEntry();
			_transactionBuffer = new HeaderEntry();
			AddStructureNames();
			_segmentCount = 0;
			_transactionCount = 0;
			this.Mode = 0;
			_state.IsSet = false;
			IsInitialized = true;
			IsStrict = false;
		}

		/// <summary>
		/// Internal constructor that sets the validation flag.
		/// </summary>
		/// <param name="validating"></param>
		public EdiInterchangeParser(bool validating)
		{
			// Same setup as the parameterless constructor, but IsInitialized comes from the caller
			// instead of being true.
			_state = new Md5Sha1Hash.Slot();
			_state.First = new HeaderEntry();
			_state.Second = new HeaderEntry();
			this.TextBuffer = new HeaderEntry();
			_transactionBuffer = new HeaderEntry();
			AddStructureNames();
			_segmentCount = 0;
			_transactionCount = 0;
			this.Mode = 0;
			_state.IsSet = false;
			IsInitialized = validating;
			IsStrict = false;
		}

		#endregion

		#region Getters/Setters block

		/// <summary>
		/// Takes effect only for handlers created afterwards, because SelectHandler reads
		/// IsInitialized when it builds an X12Interchange.
		/// </summary>
		public void SetValidating(bool value)
		{
			IsInitialized = value;
		}

		/// <summary>
		/// IsStrict decides how schema descriptions are written: as XML comments when true, as desc
		/// attributes when false.
		/// </summary>
		public void SetEmitMetadata(bool value)
		{
			IsStrict = value;
		}

		/// <summary>
		/// Stores meta for the Interchange node (level 0)
		/// </summary>
		/// <param name="value"></param>
		public void AppendToStagingBuffer(string value)
		{
			// Text stored here is parsed in place of the Interchange node's own first child when
			// the next Interchange fragment arrives.
			_state.Second.L(value);
		}

		/// <summary>
		/// Stores meta for the FunctionalGroup node (level 1)
		/// </summary>
		/// <param name="value"></param>
		public void AppendToGroupBuffer(string value)
		{
			this.TextBuffer.L(value);
		}

		/// <summary>
		/// Stores meta for the TransactionSet node (level 2)
		/// </summary>
		/// <param name="value"></param>
		public void AppendToTransactionBuffer(string value)
		{
			_transactionBuffer.L(value);
		}

		/// <summary>
		/// Were delimiters given on the interchange?
		/// </summary>
		/// <returns>bool</returns>
		public new bool GetRecipient()
		{
			// Hides the base GetRecipient; WriteMessageHeader calls base.GetRecipient() explicitly
			// so it still gets the base value rather than this flag.
			bool value = _state.IsSet;
			return value;
		}

		/// <summary>
		/// Sets the syntax version in the handler
		/// </summary>
		/// <param name="value"></param>
		public void SetCurrentValue(int value)
		{
			// The cast relies on a handler that reports syntax version 1 being an EdifactSyntax;
			// with any other handler, or none, the value is dropped.
			if (ParentSyntax != null && ParentSyntax.GetSyntaxVersion() == 1)
			{
				((EdifactSyntax)ParentSyntax).SetVersion(value);
			}
		}

		/// <summary>
		/// Returns the syntax version of the handler
		/// </summary>
		/// <returns></returns>
		public int GetCurrentValue()
		{
			int value;
			// Falls back to 1 when no handler is selected or the handler is not the version-1
			// (EdifactSyntax) kind.
			if (ParentSyntax != null && ParentSyntax.GetSyntaxVersion() == 1)
			{
				value = ((EdifactSyntax)ParentSyntax).GetDnName();
			}
			else
			{
				value = 1;
			}
			return value;
		}

		public EdifactSyntaxBase GetCurrentHandler()
		{
			EdifactSyntaxBase value = ParentSyntax;
			return value;
		}

		#endregion

		#region Abstract property overrides

		/// <summary>
		/// The syntax type this processor handles.
		/// </summary>
		public override int GetSyntaxVersion()
		{
			// This class reports 2, which is distinct from the 0 and 1 checked on ParentSyntax
			// elsewhere in the class.
			int value = 2;
			return value;
		}

		#endregion

		#region Syntax override methods

		/// <summary>
		/// Delimiters initializer override.
		/// </summary>
		/// <param name="syntax"></param>
		public override void ApplyDefaultSyntax(SyntaxCharacters syntax)
		{
			// Every delimiter starts out as '\0'. Real delimiters come only from a Delimiters
			// attribute read in ParseNextSegment.
			syntax.SetDataSeparator('\0');
			syntax.SetReleaseCharacter('\0');
			syntax.SetDecimalSeparator('\0');
			syntax.SetComponentSeparator('\0');
			syntax.SetSegmentTerminator('\0');
		}

		public override void WriteDataElement(EdiSegment segment, HeaderEntry output)
		{
			// This override and the ones below forward to the selected handler when there is one;
			// otherwise they do nothing or fall back to the base or null.
			if (ParentSyntax != null)
				ParentSyntax.WriteDataElement(segment, output);
		}

		public override void WriteOptionalElement(EdiSegment segment, HeaderEntry output)
		{
			if (ParentSyntax != null)
				ParentSyntax.WriteOptionalElement(segment, output);
		}

		public override void WriteRawElement(EdiSegment segment, HeaderEntry output)
		{
			if (ParentSyntax != null)
				ParentSyntax.WriteRawElement(segment, output);
		}

		public override void ReadElement(EdiSegment segment, HeaderEntry output)
		{
			if (ParentSyntax != null)
				ParentSyntax.ReadElement(segment, output);
		}

		public override string GetCurrentReference()
		{
			// Without a handler the base class supplies the reference.
			if (ParentSyntax != null)
				return ParentSyntax.GetCurrentReference();
			return base.GetCurrentReference();
		}

		protected internal override void SetMessageReference(string reference)
		{
			// The reference is recorded both in the handler and in this object, so either one can
			// later return it.
			if (ParentSyntax != null)
				ParentSyntax.SetMessageReference(reference);
			base.SetMessageReference(reference);
		}

		public override CertRef GetSegmentTable(string name)
		{
			if (ParentSyntax != null)
				return ParentSyntax.GetSegmentTable(name);
			return null;
		}

		public override string GetElementText(EdiSegment segment)
		{
			if (ParentSyntax != null)
				return ParentSyntax.GetElementText(segment);
			return base.GetElementText(segment);
		}

		public override void ParseMessageHeader(EdiSegment segment)
		{
			if (ParentSyntax != null)
				ParentSyntax.ParseMessageHeader(segment);
		}

		public override EdiSegment ParseInterchange(HeaderEntry data)
		{
			// Passes a fresh loop buffer, so any loop name recorded during this call is discarded.
			return ParseNextSegment(data, new HeaderEntry());
		}

		public override void WriteSyntaxDeclaration(HeaderEntry output)
		{
			// The syntax declaration is not written by the handler; output.A() is called instead.
			output.A();
		}

		public override void WriteInterchangeHeader(EdiSegment segment)
		{
			// The handler fills the segment first; its content is then overwritten with this
			// class's own tag, so the segment's tag is this class's.
			if (ParentSyntax != null)
				ParentSyntax.WriteInterchangeHeader(segment);
			segment.SetContent(GetTag());
		}

		public override void WriteGroupHeader(EdiSegment segment)
		{
			if (ParentSyntax != null)
				ParentSyntax.WriteGroupHeader(segment);
			segment.SetContent(GetOsMajorVersion());
		}

		public override void WriteMessageHeader(EdiDocumentInfo document, string name, EdiSegment segment)
		{
			if (ParentSyntax != null)
				ParentSyntax.WriteMessageHeader(document, name, segment);
			// base.GetRecipient() is used on purpose, because the GetRecipient declared in this
			// class returns the delimiters flag instead.
			segment.SetContent(base.GetRecipient());
		}

		public override void ValidateControlNumber(EdiSegment segment)
		{
		}

		public override void WriteTrailer(EdiSegment header, EdiSegment trailer)
		{
			// The trailer writers below do not forward to the handler; they only set the trailer's
			// tag, and ParseNextSegment then fills in the count.
			trailer.SetContent(GetReference());
		}

		public override void WriteHeaderSegment(EdiSegment header, EdiSegment trailer)
		{
			trailer.SetContent(GetVersion());
		}

		public override void WriteMessageSegment(EdiDocumentInfo document, EdiSegment header, EdiSegment trailer)
		{
			trailer.SetContent(GetDateTime());
		}

		public override void ResetInterchange()
		{
			// Clears every buffer and counter and resets IsInitialized and IsStrict to their
			// defaults, undoing SetValidating and SetEmitMetadata. ParentSyntax itself is left in
			// place.
			base.ResetInterchange();
			_state.First.A();
			_state.Second.A();
			_transactionBuffer.A();
			this.TextBuffer.A();
			_segmentCount = 0;
			_transactionCount = 0;
			this.Mode = 0;
			_state.IsSet = false;
			IsInitialized = true;
			IsStrict = false;
		}

		#endregion

		#region Operational methods

		/// <summary>
		/// Selects the handler for the interchange format
		/// </summary>
		/// <param name="format">0: X12, 1: EDIFACT, 3: TRADACOMS</param>
		public void SelectHandler(int format)
		{
			// The format codes are 0, 1 and 3; any other value, including the -1 used for unknown
			// headers, clears the handler.
			if (format == 0)
			{
				ParentSyntax = new X12Interchange(IsInitialized);
			}
			else if (format == 1)
			{
				ParentSyntax = new EdifactSyntax();
			}
			else if (format == 3)
			{
				ParentSyntax = new TradacomsHandler();
			}
			else
			{
				ParentSyntax = null;
			}
		}

		/// <summary>
		/// XML -> segment conversion routine
		/// </summary>
		public EdiSegment ParseNextSegment(HeaderEntry data, HeaderEntry loopBuffer)
		{
			// The parser is created per call; the same instance is reused below for stored meta
			// text.
			XmlParser parser = new XmlParser(null, new object());
			try
			{
				parser.SetDomMode(true);
				parser.Write(data.b());
				// "/[1]" addresses the root element of the fragment; if there is none, nothing is
				// produced.
				XmlNode2 root = parser.FindNode("/[1]") as XmlNode2;
				if (root == null)
				{
					return null;
				}

				// Interchange start. The delimiters flag is reset on every interchange so a
				// previous interchange's setting does not carry over.
				if (ConnectorBase.AreEqual<string, string>(root.GetKey(), "Interchange", 838, 'Ϳ'))
				{
					_state.IsSet = false;
					// Delimiters are taken only when Delimiters is the root's single Children2
					// entry. Its value is unescaped, prefixed with "UNA" and read as an EDIFACT
					// syntax declaration into a copy of the current syntax, which is then copied
					// back.
					if (root.Children2.Q() == 1 && ConnectorBase.AreEqual<string, string>(((HeaderParameter2)root.Children2.D(0)).GetName(), "Delimiters", 139, '²'))
					{
						HeaderEntry una = new HeaderEntry();
						una.L("UNA");
						una.F(Unescape(((HeaderParameter2)root.Children2.D(0)).GetDnName()));
						SyntaxCharacters delimiters = new SyntaxCharacters();
						CopySyntaxTo(delimiters);
						EdifactSyntax.ReadSyntaxDeclaration(una, delimiters);
						CopySyntaxFrom(delimiters);
						_state.IsSet = true;
					}

					XmlNode2 meta;
					// When meta text was staged for this level, that text is parsed in place of
					// the node's first child.
					if (_state.Second.n() > 0)
					{
						parser.GetException();
						parser.Write(_state.Second.b());
						meta = parser.FindNode("/[1]") as XmlNode2;
					}
					else
					{
						meta = root.GetChildAt(0) as XmlNode2;
					}

					if (meta != null && meta.Level > meta.Column && ConnectorBase.AreEqual<string, string>(meta.GetKey(), "Meta", 34, '\u001B'))
					{
						string content = parser.GetContentSlice(meta.Flags, meta.Index);
						XmlNode2 header = meta.GetChildAt(0) as XmlNode2;
						if (header == null)
						{
							return null;
						}

						// The first header tag picks the handler: ISA gives X12, UNB gives EDIFACT
						// and STX gives TRADACOMS. The handler's Values replace this object's own.
						if (FlaggedEnvelope.StartsWithText<string, string>(header.GetKey(), "ISA", 16, 'n'))
						{
							SelectHandler(0);
							Values = ParentSyntax.Values;
							// For X12 with given delimiters, the segment terminator read from the
							// UNA text is set back to '\0'.
							if (_state.IsSet)
							{
								SyntaxCharacters syntax = new SyntaxCharacters();
								CopySyntaxTo(syntax);
								syntax.SetSegmentTerminator('\0');
								CopySyntaxFrom(syntax);
							}
						}
						else if (FlaggedEnvelope.StartsWithText<string, string>(header.GetKey(), "UNB", 977, 'ί'))
						{
							SelectHandler(1);
							Values = ParentSyntax.Values;
						}
						else if (FlaggedEnvelope.StartsWithText<string, string>(header.GetKey(), "STX", 491, 'ƕ'))
						{
							SelectHandler(3);
							Values = ParentSyntax.Values;
						}
						else
						{
							SelectHandler(-1);
						}

						// A segment is built only if the header tag also starts with the new
						// handler's tag. With no handler (unknown header), the call falls through
						// and returns null.
						if (ParentSyntax != null && FlaggedEnvelope.StartsWithText<string, string>(header.GetKey(), ParentSyntax.GetTag(), 764, 'ʂ'))
						{
							// The strings passed in order are "<", the handler tag, ">", the Meta
							// content, "</", the tag and ">", wrapping the Meta body for
							// ParseSegmentXml.
							HeaderEntry xml = new HeaderEntry();
							xml.L("<");
							xml.F(ParentSyntax.GetTag());
							xml.F(">");
							xml.F(content);
							xml.F("</");
							xml.F(ParentSyntax.GetTag());
							xml.F(">");
							CurrentSegment = ParseSegmentXml(xml);
							// For EDIFACT, the name of repetition 1 of element 0, when present, is
							// parsed as an integer and passed to SetVersion.
							if (ParentSyntax is EdifactSyntax)
							{
								ElementCursor element = CurrentSegment.GetElementAt(0) as ElementCursor;
								if (element != null && element.HasRepetitions())
								{
									string version = ((EdiSegmentState)element.GetRepetition(1)).GetName();
									if (!CertificateCodec.IsNullOrEmpty(version))
									{
										((EdifactSyntax)ParentSyntax).SetVersion(EdiUtility.ParseInt(version));
									}
								}
							}
							// All counters restart at each interchange header.
							_segmentCount = 0;
							_transactionCount = 0;
							this.Mode = 0;
							return CurrentSegment;
						}
					}
				}
				else if (ConnectorBase.AreEqual<string, string>(root.GetKey(), "FunctionalGroup", 787, '̪'))
				{
					XmlNode2 meta;
					// Group start. This branch works like the Interchange one but uses the group
					// buffer and the handler's GetOsMajorVersion tag, and it never changes the
					// handler.
					if (this.TextBuffer.n() > 0)
					{
						parser.GetException();
						parser.Write(this.TextBuffer.b());
						meta = parser.FindNode("/[1]") as XmlNode2;
					}
					else
					{
						meta = root.GetChildAt(0) as XmlNode2;
					}

					if (meta != null && meta.Level > meta.Column && ConnectorBase.AreEqual<string, string>(meta.GetKey(), "Meta", 215, 'î'))
					{
						string content = parser.GetContentSlice(meta.Flags, meta.Index);
						XmlNode2 header = meta.GetChildAt(0) as XmlNode2;
						if (header == null)
						{
							return null;
						}

						if (ParentSyntax != null && FlaggedEnvelope.StartsWithText<string, string>(header.GetKey(), ParentSyntax.GetOsMajorVersion(), 352, 'Ğ'))
						{
							HeaderEntry xml = new HeaderEntry();
							xml.L("<");
							xml.F(ParentSyntax.GetOsMajorVersion());
							xml.F(">");
							xml.F(content);
							xml.F("</");
							xml.F(ParentSyntax.GetOsMajorVersion());
							xml.F(">");
							PendingSegment = ParseSegmentXml(xml);
							// Mode counts the groups seen in this interchange. The interchange
							// trailer uses it in place of the transaction count once it is
							// non-zero.
							this.Mode++;
							_segmentCount = 0;
							// The transaction count restarts per group, so the group trailer
							// counts only this group's transactions.
							_transactionCount = 0;
							return PendingSegment;
						}
					}
				}
				else if (FlaggedEnvelope.StartsWithText<string, string>(root.GetKey(), "TX-", 879, '̑') && ConnectorBase.AreEqual<string, string>(GetAttribute(root, "type"), "TransactionSet", 262, 'Ŀ'))
				{
					XmlNode2 meta;
					// TransactionSet start is recognised by a TX- prefix plus
					// type="TransactionSet", matching what WriteSegment emits.
					if (_transactionBuffer.n() > 0)
					{
						parser.GetException();
						parser.Write(_transactionBuffer.b());
						meta = parser.FindNode("/[1]") as XmlNode2;
					}
					else
					{
						meta = root.GetChildAt(0) as XmlNode2;
					}

					if (meta != null && meta.Level > meta.Column && ConnectorBase.AreEqual<string, string>(meta.GetKey(), "Meta", 98, '['))
					{
						string content = parser.GetContentSlice(meta.Flags, meta.Index);
						// The transaction header is built only when a handler was chosen by an
						// earlier Interchange fragment.
						if (ParentSyntax != null)
						{
							HeaderEntry xml = new HeaderEntry();
							xml.L("<");
							xml.F(ParentSyntax.GetRecipient());
							xml.F(">");
							xml.F(content);
							xml.F("</");
							xml.F(ParentSyntax.GetRecipient());
							xml.F(">");
							_transactionHeader = ParseSegmentXml(xml);
							// The header is kept so the TransactionSet trailer can be built from
							// it later. The segment count restarts for the new transaction.
							_transactionCount++;
							_segmentCount = 0;
							return _transactionHeader;
						}
					}
				}
				else
				{
					// Assuming looping segment xml header:
					if (ConnectorBase.AreEqual<string, string>(GetAttribute(root, "type"), "Loop", 468, 'ǭ'))
					{
						// A Loop start element produces no segment; its name is recorded in the
						// caller's loop buffer instead.
						loopBuffer.L(root.GetKey());
						return null;
					}
					// Only type="Segment" elements count toward the transaction's segment total,
					// which the TransactionSet trailer uses.
					if (root.Level > root.Column && ConnectorBase.AreEqual<string, string>(GetAttribute(root, "type"), "Segment", 318, 'ć'))
					{
						EdiSegment segment = ParseSegmentXml(data);
						_segmentCount++;
						return segment;
					}
				}
			}
			catch (ConnectorException2 ex)
			{
				// An end tag on its own cannot be parsed: build the matching trailer
				if (ex.GetCode() == 201 && ParentSyntax != null)
				{
					// An end tag on its own makes the XML parser throw with code 201. The tag name
					// is cut out from between "</" and ">", and if those are missing or out of
					// order, null is returned.
					int start = data.j("</");
					int end = data.j(">");
					if (!(start >= 0 && end > start))
					{
						return null;
					}
					HeaderEntry tagName = new HeaderEntry();
					tagName.y(data.cn(start + 2), end - start - 2);
					tagName.O();

					HeaderEntry closingTag = new HeaderEntry();
					closingTag.L("/");
					closingTag.F(tagName.b());
					// The closing names match the "/..." entries that AddStructureNames registers.
					if (closingTag.b("/Interchange"))
					{
						EdiSegment trailer = new EdiSegment();
						ParentSyntax.WriteTrailer(CurrentSegment, trailer);
						// With no groups (Mode 0) the count is the number of transactions;
						// otherwise it is the number of groups. For example, two groups give 2,
						// whatever their transaction counts.
						trailer.SetNumericValue(0, this.Mode == 0 ? _transactionCount : this.Mode);
						return trailer;
					}
					if (closingTag.b("/FunctionalGroup"))
					{
						EdiSegment trailer = new EdiSegment();
						// The group trailer count is the number of transactions since the last
						// group header.
						ParentSyntax.WriteHeaderSegment(PendingSegment, trailer);
						trailer.SetNumericValue(0, _transactionCount);
						return trailer;
					}
					if (closingTag.b("/TransactionSet"))
					{
						EdiSegment trailer = new EdiSegment();
						ParentSyntax.WriteMessageSegment(null, _transactionHeader, trailer);
						// The count adds 2 to the body segments, covering the transaction header
						// and this trailer. For example, 5 Segment elements give 7.
						trailer.SetNumericValue(0, _segmentCount + 2);
						return trailer;
					}
					// A closing Loop tag is handed to the loop buffer and, like the opening one,
					// yields no segment.
					if (tagName.ct("Loop"))
					{
						loopBuffer.cc(tagName);
						return null;
					}
				}
			}
			// Anything not recognised above, and any other exception code, yields null.
			return null;
		}

		/// <summary>
		/// Segment -> XML conversion routine
		/// </summary>
		public void WriteSegment(EdiSegment segment, string newLine, HeaderEntry output)
		{
			HeaderEntry xml = new HeaderEntry();
			bool inMeta = false;
			string tag = segment.GetContent();

			// Tags accepted by these two checks are written alone as "<" tag ">", with no
			// elements. A tag beginning with "/" therefore comes out as an end tag.
			if (MatchesReference(tag) || MatchesVersion(tag))
			{
				xml.F("<");
				xml.F(tag);
				xml.F(">");
				output.cc(xml);
				return;
			}

			// The transaction element opened for the previous header is closed here, before this
			// tag is written, so the elements nest correctly.
			if (MatchesDateTime(tag))
			{
				if (_state.First.n() > 0)
				{
					xml.F("</");
					xml.F(_state.First.b());
					xml.F(">");
					xml.F(newLine);
				}
				_state.First.A();
				xml.F("<");
				xml.F(tag);
				xml.F(">");
				output.cc(xml);
				return;
			}

			// Interchange level: the start tag carries the Delimiters attribute and is followed by
			// an opened Meta block.
			if (MatchesTag(tag))
			{
				xml.F("<");
				xml.F(tag);
				WriteDelimitersAttribute(xml);
				xml.F("");
				xml.F("http://www.edi-vendor.example");
				xml.F("\">");
				xml.F(newLine);
				xml.F("<");
				xml.F("Meta");
				xml.F(">");
				xml.F(newLine);
				inMeta = true;
			}
			else if (MatchesSender(tag))
			{
				xml.F("<");
				xml.F(tag);
				xml.F(">");
				xml.F(newLine);
				xml.F("<");
				xml.F("Meta");
				xml.F(">");
				xml.F(newLine);
				inMeta = true;
			}
			else if (MatchesRecipient(tag))
			{
				// Transaction level: after the tag, a TX- element named from the segment's
				// document node is opened with type="TransactionSet". Its name is kept in
				// _state.First so a later segment can close it.
				xml.F("<");
				xml.F(tag);
				xml.F(">");
				xml.F(newLine);
				_state.First.A();
				WriteTransactionTypeName(segment.GetCharsetName(), _state.First);
				if (_state.First.n() > 0)
				{
					xml.F("<");
					xml.F(_state.First.b());
					xml.F(" ");
					xml.F("type");
					xml.F("=\"");
					xml.F("TransactionSet");
					xml.F("\">");
					xml.F(newLine);
				}
				xml.F("<");
				xml.F("Meta");
				xml.F(">");
				xml.F(newLine);
				inMeta = true;
			}
			else
			{
				// Ordinary segment: the description goes in a comment before the element when
				// IsStrict is set, or in a desc attribute when it is not.
				CertRef complex = segment.GetCharsetName() as CertRef;
				if (complex != null && IsStrict)
				{
					WriteDescriptionComment(complex.H(), newLine, xml);
				}
				xml.F("<");
				xml.F(tag);
				xml.F(" ");
				xml.F("type");
				xml.F("=\"");
				xml.F("Segment");
				xml.F("\"");
				// SegmentName carries the raw value so ParseSegmentXml can restore it as the
				// segment's content.
				HeaderEntry segmentName = new HeaderEntry();
				segmentName.L(segment.GetRawValue());
				if (segmentName.n() > 0)
				{
					xml.F(" ");
					xml.F("SegmentName");
					xml.F("=\"");
					xml.P(segmentName.b(), segmentName.n());
					xml.F("\"");
				}
				if (complex != null && !IsStrict)
				{
					WriteDescriptionAttribute(complex.H(), xml);
				}
				xml.F(">");
				xml.F(newLine);
			}

			// Each element repetition becomes its own child element. ParseSegmentXml merges
			// consecutive children with the same name and kind back into one element.
			for (int index = 0; index < segment.GetElementCount(); index++)
			{
				ElementCursor element = (ElementCursor)segment.GetElementAt(index);
				if (element.HasRepetitions())
				{
					if (element.GetRepeatCount() > 1)
					{
						for (int repetition = 0; repetition < element.GetRepeatCount(); repetition++)
						{
							WriteCompositeElement(xml, element, repetition, newLine);
						}
					}
					else
					{
						// -1 tells the writer not to call SetRepeatIndex and to use the element's
						// current state.
						WriteCompositeElement(xml, element, -1, newLine);
					}
				}
				else
				{
					if (element.GetRepeatCount() > 1)
					{
						for (int repetition = 0; repetition < element.GetRepeatCount(); repetition++)
						{
							WriteSimpleElement(xml, element, repetition, newLine);
						}
					}
					else
					{
						WriteSimpleElement(xml, element, -1, newLine);
					}
				}
			}

			// For structure headers only Meta is closed here; the structure element stays open
			// until its end-tag segment is written.
			if (inMeta)
			{
				xml.F("</");
				xml.F("Meta");
				xml.F(">");
			}
			else
			{
				xml.F("</");
				xml.F(tag);
				xml.F(">");
			}
			output.cc(xml);
		}

		private void AddStructureNames()
		{
			// The six opening and closing structure names go into Values once per construction;
			// ResetInterchange does not add them again.
			Values.H("Interchange");
			Values.H("FunctionalGroup");
			Values.H("TransactionSet");
			Values.H("/TransactionSet");
			Values.H("/FunctionalGroup");
			Values.H("/Interchange");
		}

		/// <summary>
		/// Writes a description as an XML comment
		/// </summary>
		private void WriteDescriptionComment(string description, string newLine, HeaderEntry output)
		{
			// Nothing is written for a null or empty description.
			if (description != null && HashDeriveBytes.GetStringLength<string>(description, '%', '6') > 0)
			{
				output.F("<!--");
				AppendEscaped(description, output);
				output.F("-->");
				output.F(newLine);
			}
		}

		/// <summary>
		/// Writes a description as a 'desc' attribute
		/// </summary>
		private void WriteDescriptionAttribute(string description, HeaderEntry output)
		{
			if (description != null && HashDeriveBytes.GetStringLength<string>(description, 'ǵ', 'Ǧ') > 0)
			{
				output.F(" ");
				output.F("desc");
				output.F("=\"");
				AppendEscaped(description, output);
				output.F("\"");
			}
		}

		private string GetAttribute(XmlNode2 node, string name)
		{
			// Attributes are searched in order and the first with the given name wins. A missing
			// attribute yields an empty string, which fails every type comparison in
			// ParseNextSegment.
			for (int index = 0; index < node.Children2.Q(); index++)
			{
				HeaderParameter2 attribute = (HeaderParameter2)node.Children2.W(index);
				if (ConnectorBase.AreEqual<string, string>(attribute.GetName(), name, 395, 'Ʋ'))
				{
					return attribute.GetDnName();
				}
			}
			// Returning an empty string rather than null keeps the AreEqual comparisons in
			// ParseNextSegment free of null arguments.
			return "";
		}

		/// <summary>
		/// Builds a segment from its XML fragment
		/// </summary>
		private EdiSegment ParseSegmentXml(HeaderEntry xml)
		{
			EdiSegment segment = new EdiSegment();
			XmlParser parser = new XmlParser(null, new object());
			// The segment's content starts as the root element's local name and is replaced by a
			// non-empty SegmentName attribute.
			string rootPath = "/[1]";
			parser.SetDomMode(true);
			parser.Write(xml.b());
			parser.ValidateXPath(rootPath);
			segment.SetContent(parser.GetCurrentLocalName());
			string segmentName = parser.GetAttributeValue("SegmentName");
			if (!EdiUtility.IsNullOrEmpty(segmentName))
			{
				segment.SetContent(segmentName);
			}

			// The number of root children is taken from GetCurrentNodeType, and children are then
			// addressed by their 1-based XPath position.
			int childCount = parser.GetCurrentNodeType();
			ElementCursor lastElement = null;
			HeaderEntry lastName = new HeaderEntry();
			bool lastComposite = false;
			for (int index = 1; index <= childCount; index++)
			{
				XmlNode2 child = (XmlNode2)parser.FindNode(BlobHolder.JoinStrings(new object[] { rootPath, "/[", index, "]" }, 291, 'ĳ'));
				string name = child.GetKey();
				bool composite = child.HasAttribute("type", "Composite");
				bool isNew = true;
				ElementCursor element;

				// Repeated elements of the same name are stored as repetitions
				if (lastElement != null && lastName.b(name) && lastComposite == composite)
				{
					// Only adjacent children merge. For example, E1, E1, E2 gives two elements, E1
					// with one added repetition; E1, E2, E1 gives three elements.
					element = lastElement;
					element.AddRepetition();
					isNew = false;
				}
				else
				{
					element = new ElementCursor();
					element.SetText(name);
					lastElement = element;
					lastName.L(name);
					lastComposite = composite;
				}

				// For composites, each child node becomes a component whose value is the node key
				// and whose name is the node text.
				if (composite)
				{
					for (int componentIndex = 0; componentIndex < child.GetChildCount(); componentIndex++)
					{
						XmlNode2 component = (XmlNode2)child.GetChildAt(componentIndex);
						EdiSegmentState state = new EdiSegmentState();
						state.SetValue(component.GetKey());
						state.SetName(component.GetText());
						element.Append(state);
					}
				}
				else
				{
					element.SetValue(child.GetText());
				}

				// A merged repetition is already in the segment, so it is not added a second time.
				if (isNew)
				{
					segment.AddElement(element);
				}
			}
			return segment;
		}

		private void WriteCompositeElement(HeaderEntry output, ElementCursor element, int repetition, string newLine)
		{
			// The element name is made XML-safe first; the description placement follows IsStrict,
			// as in WriteSegment.
			SchemaNode3 schema = element.GetSource() as SchemaNode3;
			HeaderEntry elementName = new HeaderEntry();
			AppendXmlName(element.GetText(), elementName);
			if (schema != null && IsStrict)
			{
				WriteDescriptionComment(schema.GetValue(), newLine, output);
			}
			output.F("<");
			output.F(elementName.b());
			output.F(" ");
			output.F(" ");
			output.F("type");
			output.F("=\"");
			output.F("Composite");
			output.F("\"");
			if (schema != null && !IsStrict)
			{
				WriteDescriptionAttribute(schema.GetValue(), output);
			}
			output.F(">");
			// SetRepeatIndex selects which repetition the component loop below reads.
			if (repetition != -1)
			{
				element.SetRepeatIndex(repetition);
			}

			// A root that is not an EdiSegmentList writes an empty composite element.
			EdiSegmentList components = element.GetRoot() as EdiSegmentList;
			for (int index = 0; components != null && index < components.GetCount(); index++)
			{
				EdiSegmentState component = (EdiSegmentState)element.GetRepetition(index);
				HeaderEntry componentName = new HeaderEntry();
				AppendXmlName(component.GetValue(), componentName);
				// A component with no usable name falls back to a name built from the element
				// name, "." and index + 1.
				if (componentName.n() <= 0)
				{
					componentName.F(elementName.b());
					componentName.F(".");
					componentName.n(index + 1);
				}
				output.F("<");
				output.P(componentName.b(), componentName.n());
				output.F(">");
				AppendEscaped(component.GetName(), output);
				output.F("</");
				output.P(componentName.b(), componentName.n());
				output.F(">");
			}
			output.F("</");
			output.F(elementName.b());
			output.F(">");
			output.F(newLine);
		}

		private void WriteSimpleElement(HeaderEntry output, ElementCursor element, int repetition, string newLine)
		{
			// Selecting the repetition first makes GetSource and GetCharsAsString refer to that
			// repetition.
			if (repetition != -1)
			{
				element.SetRepeatIndex(repetition);
			}
			SchemaNode3 schema = element.GetSource() as SchemaNode3;
			if (schema != null && IsStrict)
			{
				WriteDescriptionComment(schema.GetValue(), newLine, output);
			}
			HeaderEntry elementName = new HeaderEntry();
			AppendXmlName(element.GetText(), elementName);
			output.F("<");
			output.F(elementName.b());
			if (schema != null && !IsStrict)
			{
				WriteDescriptionAttribute(schema.GetValue(), output);
			}

			HeaderEntry value = new HeaderEntry();
			AppendEscaped(element.GetCharsAsString(), value);
			// An empty escaped value is written as a self-closing element.
			if (value.n() <= 0)
			{
				output.F("/>");
			}
			else
			{
				output.F(">");
				// In strict mode a simple schema node's comment for the value, from Q, is written
				// inside the element before the value.
				if (schema != null && IsStrict && !schema.IsComplex())
				{
					string comment = ((ElementNode)schema).Q(element.GetCharsAsString());
					if (!EdiUtility.IsNullOrEmpty(comment))
					{
						output.F("<!--");
						output.F(comment);
						output.F("-->");
					}
				}
				output.F(value.b());
				output.F("</");
				output.F(elementName.b());
				output.F(">");
			}
			output.F(newLine);
		}

		/// <summary>
		/// Writes the interchange delimiters as a 'Delimiters' attribute
		/// </summary>
		private void WriteDelimitersAttribute(HeaderEntry output)
		{
			SyntaxCharacters syntax = new SyntaxCharacters();
			CopySyntaxTo(syntax);
			// The attribute is left out entirely when the syntax characters are unset.
			if (!syntax.IsUnset())
			{
				HeaderEntry componentSeparator = new HeaderEntry();
				HeaderEntry segmentTerminator = new HeaderEntry();
				HeaderEntry delimiters = new HeaderEntry();
				// A '\0' component separator, and the segment terminator when the handler reports
				// syntax version 0, are written as a space, so every position is filled.
				if (syntax.GetComponentSeparator() == '\0')
				{
					componentSeparator.F(" ");
				}
				else
				{
					componentSeparator.V(syntax.GetComponentSeparator());
				}
				if (ParentSyntax.GetSyntaxVersion() == 0)
				{
					segmentTerminator.F(" ");
				}
				else
				{
					segmentTerminator.V(syntax.GetSegmentTerminator());
				}
				// The order written is decimal separator, data separator, '.', segment terminator,
				// component separator and release character. ParseNextSegment prefixes this value
				// with "UNA" to read it back.
				delimiters.V(syntax.GetDecimalSeparator());
				delimiters.V(syntax.GetDataSeparator());
				delimiters.V('.');
				delimiters.P(segmentTerminator.b(), segmentTerminator.n());
				delimiters.P(componentSeparator.b(), componentSeparator.n());
				delimiters.V(syntax.GetReleaseCharacter());
				output.F(" ");
				output.F("Delimiters");
				output.F("=\"");
				AppendEscaped(delimiters.b(), output);
				output.F("\"");
			}
		}

		/// <summary>
		/// Writes the transaction tag name of the nearest document node
		/// </summary>
		private void WriteTransactionTypeName(EdiNode node, HeaderEntry output)
		{
			// The chain is followed through s() until a node whose P() is 0, which is used as the
			// document. If no such node exists, the fallback name is TX-NoSchema.
			while (node != null)
			{
				if (node.P() == 0)
				{
					WriteTransactionName((EdiDocumentInfo)node, output);
					return;
				}
				node = node.s();
			}
			output.F("TX-NoSchema");
		}

		/// <summary>
		/// Appends text with the XML special characters escaped
		/// </summary>
		private static void AppendEscaped(string text, HeaderEntry output)
		{
			// Plain runs between special characters are written in one piece, and each special
			// character is replaced by its entity. For example, "a<b" is written as "a", "&lt;"
			// and "b".
			int last = 0;
			int index;
			for (index = 0; index < HashDeriveBytes.GetStringLength<string>(text, 'ŗ', 'ń'); index++)
			{
				char c = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, index, '¡', 149);
				string entity;
				switch (c)
				{
					case '<':
						entity = "&lt;";
						break;
					case '>':
						entity = "&gt;";
						break;
					case '&':
						entity = "&amp;";
						break;
					case '\'':
						entity = "&apos;";
						break;
					case '"':
						entity = "&quot;";
						break;
					default:
						entity = null;
						break;
				}
				if (entity != null)
				{
					if (index > last)
					{
						output.F(CertificateCodec.SliceString(text, last, index));
					}
					output.F(entity);
					last = index + 1;
				}
			}

			// last is still 0 only when no character needed escaping, so the whole text is written
			// once.
			if (last == 0)
			{
				output.F(text);
			}
			else if (index > last)
			{
				output.F(CertificateCodec.SliceString(text, last, index));
			}
		}

		/// <summary>
		/// Replaces the XML entities in text by their characters
		/// </summary>
		private static string Unescape(string text)
		{
			// Only the five entities that AppendEscaped produces are decoded; any other entity,
			// such as a numeric one, is kept as written.
			TextBuffer result = new TextBuffer();
			int last = 0;
			int index;
			for (index = 0; index < HashDeriveBytes.GetStringLength<string>(text, '˳', 'ˠ'); index++)
			{
				char c = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text, index, '\u008A', 190);
				if (c != '&')
				{
					continue;
				}
				// An '&' with no ';' after it is left untouched.
				int end = SspiNative.IndexOfText<string, string>(text, ";", index, 'Ȉ', 551);
				if (end <= index)
				{
					continue;
				}

				// The slice runs from the '&' through the ';'.
				string entity = CertificateCodec.SliceString(text, index, end + 1);
				string replacement;
				if (ConnectorBase.AreEqual<string, string>(entity, "&lt;", 883, '͊'))
				{
					replacement = "<";
				}
				else if (ConnectorBase.AreEqual<string, string>(entity, "&gt;", 838, 'Ϳ'))
				{
					replacement = ">";
				}
				else if (ConnectorBase.AreEqual<string, string>(entity, "&amp;", 202, 'ó'))
				{
					replacement = "&";
				}
				else if (ConnectorBase.AreEqual<string, string>(entity, "&apos;", 171, '\u0092'))
				{
					replacement = "'";
				}
				else if (ConnectorBase.AreEqual<string, string>(entity, "&quot;", 373, 'Ō'))
				{
					replacement = "\"";
				}
				else
				{
					replacement = null;
				}

				if (replacement != null)
				{
					if (index > last)
					{
						result.AppendText(CertificateCodec.SliceString(text, last, index));
					}
					result.AppendText(replacement);
					// The loop jumps past the entity so its characters are not scanned again. For
					// example, "a&lt;b" becomes "a", "<" and "b".
					index = end;
					last = end + 1;
				}
			}

			// When nothing was replaced, the original string is returned as it is.
			if (last == 0)
			{
				return text;
			}
			if (index > last)
			{
				result.AppendText(CertificateCodec.SliceString(text, last, index));
			}
			return result.ToText();
		}

		/// <summary>
		/// Appends name as a valid XML name
		/// </summary>
		private static void AppendXmlName(string name, HeaderEntry output)
		{
			// A null or empty name writes nothing, which makes WriteCompositeElement fall back to
			// a numbered component name.
			if (EdiUtility.IsNullOrEmpty(name))
			{
				return;
			}
			char c = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(name, 0, 'Ŏ', 378);
			// A first character that is neither '_' nor accepted by IsExtendedCharacter is kept
			// but preceded by '_'.
			if (c != '_' && !EdiUtility.IsExtendedCharacter(c))
			{
				output.V('_');
			}
			output.V(c);
			for (int index = 1; index < HashDeriveBytes.GetStringLength<string>(name, 'Ɍ', 'ɟ'); index++)
			{
				c = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(name, index, '͂', 886);
				// Later characters outside the allowed set are replaced by '_', so the output is
				// as long as the input plus at most one character.
				if (EdiUtility.IsExtendedCharacter(c) || EdiUtility.IsSeparatorCharacter(c) || c == '-' || c == '_' || c == '.')
				{
					output.V(c);
				}
				else
				{
					output.V('_');
				}
			}
		}

		public static void WriteTransactionName(EdiDocumentInfo document, HeaderEntry output)
		{
			// The result is "TX-" followed by the document's parts. ParseNextSegment recognises
			// transaction elements by this prefix.
			HeaderEntry parts = new HeaderEntry();
			document.AppendParts(parts);
			output.F("TX-");
			output.P(parts.b(), parts.n());
		}

		#endregion

	}
}
