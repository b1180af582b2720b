/*
 * Handles EDIFACT interchange envelopes. It builds schema specs for UNB, UNG, UNE and UNZ in two
 * variants, one for syntax versions below 4 and one for version 4 and later, and picks one variant
 * by the syntax version held in _encodingValue. ReadInterchangeHeader sets that version from the
 * incoming UNB segment, SetEncodingLevel sets it directly, and ResetParser and ResetState put it
 * back to 1. FindSegment reads it, and ValidateNode, FinishNode and header parsing all go through
 * FindSegment. The handler also reads and writes the UNA delimiter string, reads control numbers
 * from envelope segments, and passes the UNH message version from ResetNode to ApplyRule through
 * the base class buffer text.
 */
namespace QuadeRix
{
	/// <summary>
	/// Handler which understands how to 
	/// interact with EDIFACT interchange envelopes
	/// </summary>
	internal sealed class EdifactInterchangeHandler : EdiParserBase
	{
		/// <summary>
		/// FindSegment compares the current syntax version against this threshold: 3 or less
		/// selects the legacy specs, 4 or more the version 4 specs.
		/// </summary>
		private const int SYNTAX_VERSION_4 = 4;
		/// <summary>
		/// Starting syntax version before any UNB has been read; it selects the legacy specs.
		/// </summary>
		private const int DEFAULT_SYNTAX_VERSION = 1;

		/// <summary>
		/// Element positions
		/// </summary>
		protected internal const int FirstIndex = 1;
		protected internal const int ThirdIndex = 3;
		protected internal const int FourthIndex = 4;

		/// <summary>
		/// Instance variables
		/// </summary>
		private int _encodingValue;
		/// <summary>
		/// Parses the UNB header in ReadInterchangeHeader; the instance is reused for each
		/// interchange and is cleared by ResetState.
		/// </summary>
		private TreeBuilder _envelope;
		private SegmentRef _unbHandler;
		private SegmentRef _ungHandler;
		private SegmentRef _uneHandler;
		private SegmentRef _unbV4Handler;
		/// <summary>
		/// Holds four of the eight envelope specs: Primary is the legacy UNZ, while Secondary,
		/// Tertiary and Quaternary are the version 4 UNG, UNE and UNZ.
		/// </summary>
		private ArchiveComponent2.ArchiveFieldGroup _segments;

		/// <summary>
		/// Constructor
		/// </summary>
		public EdifactInterchangeHandler()
		{
			_segments = new ArchiveComponent2.ArchiveFieldGroup();
			_envelope = new TreeBuilder();
			_unbHandler = new SegmentRef();
			_ungHandler = new SegmentRef();
			_uneHandler = new SegmentRef();
			_segments.Primary = new SegmentRef();
			_unbV4Handler = new SegmentRef();
			_segments.Secondary = new SegmentRef();
			_segments.Tertiary = new SegmentRef();
			_segments.Quaternary = new SegmentRef();

			_encodingValue = DEFAULT_SYNTAX_VERSION;
			_envelope.SetVisitor((IPacketVisitor)null);

			tokens.q("UNB");
			tokens.q("UNG");
			tokens.q("UNH");
			tokens.q("UNT");
			tokens.q("UNE");
			tokens.q("UNZ");

			// Each legacy spec gets the common elements from DefineSegment, and UNB also gets the
			// routing address elements.
			DefineLegacySegment("UNB", _unbHandler);
			DefineLegacySegment("UNG", _ungHandler);
			DefineLegacySegment("UNE", _uneHandler);
			DefineLegacySegment("UNZ", _segments.Primary);

			// The version 4 specs are built on separate SegmentRef objects, so both variants stay
			// available and FindSegment can switch between them without rebuilding.
			DefineVersion4Segment("UNB", _unbV4Handler);
			DefineVersion4Segment("UNG", _segments.Secondary);
			DefineVersion4Segment("UNE", _segments.Tertiary);
			DefineVersion4Segment("UNZ", _segments.Quaternary);
		}

		#region Override methods
		/// <summary>
		/// Reset the parser state.
		/// </summary>
		public override void ResetParser()
		{
			// Going back to version 1 makes FindSegment return legacy specs until the next UNB
			// header sets a new version.
			_encodingValue = DEFAULT_SYNTAX_VERSION;
			base.ResetParser();
			_envelope.SetVisitor((IPacketVisitor)null);
		}

		/// <summary>
		/// Get the type id.
		/// </summary>
		/// <returns>int</returns>
		public override int GetTypeId()
		{
			int i = 1;
			return i;
		}

		/// <summary>
		/// Get the syntax version number
		/// </summary>
		/// <returns></returns>
		public int GetLookupText()
		{
			int i = _encodingValue;
			return i;
		}

		/// <summary>
		/// Set the syntax version number
		/// </summary>
		/// <param name="i"></param>
		public void SetEncodingLevel(int i)
		{
			// Values of 4 or more switch FindSegment, and so ValidateNode, FinishNode and header
			// parsing, to the version 4 specs.
			_encodingValue = i;
		}

		/// <summary>
		/// Load the default EDIFACT delimiters
		/// </summary>
		/// <param name="format"></param>
		public override void LoadDelimiters(EdiDelimiters format)
		{
			format.SetComponentSeparator('+');
			format.SetReleaseChar('\'');
			format.SetElementSeparator(':');
			format.SetSegmentTerminator('*');
			format.SetRepetitionSeparator('?');
		}

		/// <summary>
		/// Write the UNB control number
		/// </summary>
		/// <param name="handler"></param>
		/// <param name="ci"></param>
		public override void ProcessElement(Segment handler, TextBuffer2 ci)
		{
			// Index 4 is where DefineSegment adds UNB5, the interchange control reference;
			// ClosePending requires the same index for its first match.
			handler.GetFieldValue(FourthIndex, ci);
		}

		/// <summary>
		/// Write the UNG control number
		/// </summary>
		/// <param name="handler"></param>
		/// <param name="ci"></param>
		public override void ProcessComponent(Segment handler, TextBuffer2 ci)
		{
			// Index 4 is where DefineSegment adds UNG5, the group reference number.
			handler.GetFieldValue(FourthIndex, ci);
		}

		/// <summary>
		/// Write the UNH control number
		/// </summary>
		/// <param name="handler"></param>
		/// <param name="ci"></param>
		public override void ProcessSubComponent(Segment handler, TextBuffer2 ci)
		{
			// Field 0 is the first field of the UNH segment; ClosePending checks this same index
			// for its third match.
			handler.GetFieldValue(0, ci);
		}

		/// <summary>
		/// Write the message type
		/// </summary>
		/// <param name="handler"></param>
		/// <param name="ci"></param>
		public override void ProcessHeader(Segment handler, TextBuffer2 ci)
		{
			RecordCursor field = (RecordCursor)handler.GetField(FirstIndex);

			// A composite field yields only its first element's value; a field with no elements
			// yields its whole text instead.
			if (field.GetElementCount() > 0)
			{
				ci.Append(((ValueCursor)field.GetFieldAt(0)).GetValue());
			}
			else
			{
				ci.Append(field.GetCurrentAsString());
			}
		}

		/// <summary>
		/// Reset the state
		/// </summary>
		public override void ResetState()
		{
			_encodingValue = DEFAULT_SYNTAX_VERSION;
			base.ResetState();
			_envelope.Reset();
		}

		/// <summary>
		/// Remember the message version of an UNH segment
		/// </summary>
		/// <param name="trans"></param>
		public override void ResetNode(Segment trans)
		{
			// Segments other than UNH leave the stored message version unchanged.
			if (!EdiHelpers.AreEqual(trans.GetTextBuffer(), "UNH"))
			{
				return;
			}
			RecordCursor field = (RecordCursor)trans.GetField(1);

			// Elements 1 and 2 are both needed, so a field with fewer than 3 elements leaves the
			// stored text unchanged.
			if (field.GetElementCount() < 3)
			{
				return;
			}
			// The two values are joined with no separator; for example, "D" and "96A" become
			// "D96A". ApplyRule later reads this text back through GetBufferText.
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Set(((ValueCursor)field.GetFieldAt(1)).GetValue());
			buffer.Append(((ValueCursor)field.GetFieldAt(2)).GetValue());
			SetBufferText(buffer.GetText());
		}

		/// <summary>
		/// Get the segment specification for the current syntax version
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override SegmentRef FindSegment(string name)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Set(name);
			SegmentRef des;

			// An unknown name returns null, so callers that load the result get no spec; for
			// example, with a version of 3, "UNB" gives _unbHandler, and with 4 it gives
			// _unbV4Handler.
			if (buffer.dn("UNB"))
			{
				des = _encodingValue < SYNTAX_VERSION_4 ? _unbHandler : _unbV4Handler;
			}
			else if (buffer.dn("UNG"))
			{
				des = _encodingValue < SYNTAX_VERSION_4 ? _ungHandler : _segments.Secondary;
			}
			else if (buffer.dn("UNE"))
			{
				des = _encodingValue < SYNTAX_VERSION_4 ? _uneHandler : _segments.Tertiary;
			}
			else if (buffer.dn("UNZ"))
			{
				des = _encodingValue < SYNTAX_VERSION_4 ? _segments.Primary : _segments.Quaternary;
			}
			else
			{
				des = null;
			}
			return des;
		}

		/// <summary>
		/// Read the envelope (UNA or UNB segment)
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		public override Segment CreateNode(TextBuffer2 reader)
		{
			Segment segment;

			// In the UNA branch the delimiters are updated and null is returned, so the caller
			// receives no segment for that input.
			if (reader.dE("UNA"))
			{
				segment = ReadServiceStringAdvice(reader);
			}
			else
			{
				segment = ReadInterchangeHeader(reader);
			}
			return segment;
		}

		/// <summary>
		/// Write the UNA segment
		/// </summary>
		/// <param name="format"></param>
		public override void AppendBuffer(TextBuffer2 format)
		{
			// Writes the characters in the same positions that ReadSeparators reads: element
			// separator, component separator, '.', repetition separator, terminator, then one
			// optional trailing character.
			EdiDelimiters delimiters = new EdiDelimiters();
			CopyDelimitersTo(delimiters);
			format.Set("UNA");
			format.Append(delimiters.GetElementSeparator());
			format.Append(delimiters.GetComponentSeparator());
			format.Append('.');
			format.Append(delimiters.GetRepetitionSeparator());
			// A zero terminator is written as a space, which ReadSeparators turns back into '\0'
			// when the string is read again.
			format.Append(delimiters.GetSegmentTerminator() == 0 ? ' ' : delimiters.GetSegmentTerminator());
			char last = delimiters.GetLookupText();

			// The trailing character is written only when it is set, so the string is one
			// character shorter when it is '\0'.
			if (last != '\0')
			{
				format.Append(last);
			}
		}

		/// <summary>
		/// Load the UNB specification into the segment
		/// </summary>
		/// <param name="segment"></param>
		public override void ValidateNode(Segment segment)
		{
			// The spec loaded depends on the syntax version at the moment of the call, so the same
			// segment gets different layouts before and after a version 4 header.
			segment.Load(FindSegment("UNB"));
		}

		/// <summary>
		/// Load the UNG specification into the segment
		/// </summary>
		/// <param name="segment"></param>
		public override void FinishNode(Segment segment)
		{
			segment.Load(FindSegment("UNG"));
		}

		/// <summary>
		/// Build the UNH segment
		/// </summary>
		/// <param name="trans"></param>
		/// <param name="messageType"></param>
		/// <param name="segment"></param>
		public override void ApplyRule(EdiWriter2 trans, string messageType, Segment segment)
		{
			TextBuffer2 buffer = new TextBuffer2();

			// With a writer, the spec comes from its first segment; without one, only the UNH tag
			// is set before the components are filled in.
			if (trans != null)
			{
				segment.Load((SegmentRef)trans.GetFirstSegment(0));
			}
			else
			{
				segment.SetTextBuffer("UNH");
			}
			// The components of field 1 are filled in order: 0 is the message type, 1 and 2 come
			// from the version text stored by ResetNode, and 3 is the fixed "UN".
			segment.SetComponentText(1, 0, messageType);
			buffer.Set(GetBufferText());

			// Each step sets the buffer again from GetBufferText. Component 1 needs at least 1
			// character of stored text and component 2 needs at least 4; shorter text leaves that
			// component unset.
			if (buffer.GetLength() >= 1)
			{
				buffer.H(0, 1);
				segment.SetComponentText(1, 1, buffer.GetText());
			}
			buffer.Set(GetBufferText());

			if (buffer.GetLength() >= 4)
			{
				buffer.H(1, 4);
				segment.SetComponentText(1, 2, buffer.GetText());
			}
			segment.SetComponentText(1, 3, "UN");
		}

		/// <summary>
		/// Check that the control number is present
		/// </summary>
		/// <param name="segment"></param>
		public override void ClosePending(Segment segment)
		{
			// The indexes checked mirror the Process methods: field 4 for the first two matches
			// and field 0 for the third. A segment that matches none of the three is not checked.
			if (MatchFirstField(segment.GetTextBuffer()))
			{
				if (!segment.IsFieldPresent(FourthIndex))
				{
					throw EdiHelpers.MissingFieldValue(segment.GetDisplayText(), "Control Number");
				}
			}
			else if (MatchSecondField(segment.GetTextBuffer()))
			{
				if (!segment.IsFieldPresent(FourthIndex))
				{
					throw EdiHelpers.MissingFieldValue(segment.GetDisplayText(), "Control Number");
				}
			}
			else if (MatchThirdField(segment.GetTextBuffer()))
			{
				if (!segment.IsFieldPresent(0))
				{
					throw EdiHelpers.MissingFieldValue(segment.GetDisplayText(), "Control Number");
				}
			}
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Read the delimiters from the UNA segment
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private Segment ReadServiceStringAdvice(TextBuffer2 reader)
		{
			EdiDelimiters delimiters = new EdiDelimiters();
			CopyDelimitersTo(delimiters);
			// The delimiters already in effect are copied first, so the UNA string overwrites them
			// on a copy, and the result is then copied back into the handler.
			ReadSeparators(reader, delimiters);
			CopyDelimitersFrom(delimiters);
			Segment segment = null;
			return segment;
		}

		/// <summary>
		/// Read the UNB segment
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private Segment ReadInterchangeHeader(TextBuffer2 reader)
		{
			// Input that is neither UNA nor UNB ends here with error 1099.
			if (!reader.dE("UNB"))
			{
				throw new ConnectionException(1099, "Could not locate UNB segment. Make sure the Encoding set matches the document encoding.");
			}
			// The digit after the first ':' is converted with EdiHelpers.ToInt into the syntax
			// version. This must happen before FindSegment("UNB") below, or the header would be
			// parsed with the previous version's layout.
			int index = reader.dj(':');
			TextBuffer2 ediNumber = new TextBuffer2();
			ediNumber.k(reader.bv(index + 1), 1);
			_encodingValue = EdiHelpers.ToInt(ediNumber.GetText());
			// The previous header is dropped and the current delimiters are applied before the new
			// data is parsed.
			_envelope.DropSegment();
			EdiDelimiters delimiters = new EdiDelimiters();
			CopyDelimitersTo(delimiters);
			_envelope.SetDelimiters(delimiters);
			_envelope.SetSchema(FindSegment("UNB"));
			_envelope.AddData(reader);
			_envelope.EndInput();
			// The result is cast with 'as', so a result that is not a Segment comes back as null
			// rather than throwing.
			return _envelope.GetResult() as Segment;
		}

		/// <summary>
		/// Define a segment for syntax version 4 and later
		/// </summary>
		/// <param name="name"></param>
		/// <param name="spec"></param>
		private void DefineVersion4Segment(string name, SegmentRef spec)
		{
			// The common layout is built first, because the additions below look up composites by
			// the positions DefineSegment creates.
			DefineSegment(name, spec);
			SequenceElement composite;
			SchemaFacet element;

			if (EdiHelpers.AreEqual(name, "UNB"))
			{
				// Composite 0 (UNB1) gains the service code list directory version and the
				// character encoding. Composites 1 and 2 (UNB2 and UNB3) each gain an internal
				// identification pair.
				composite = (SequenceElement)spec.GetElement(0);
				composite.AddNamedElement(1, 1, 6, true, "Service code list directory version number");
				composite.AddNamedElement(3, 1, 3, true, "Character encoding, coded");
				composite = (SequenceElement)spec.GetElement(1);
				composite.AddNamedElement(3, 1, 35, true, "Interchange sender internal identification");
				composite.AddNamedElement(3, 1, 35, true, "Interchange sender internal sub-identification");
				composite = (SequenceElement)spec.GetElement(2);
				composite.AddNamedElement(3, 1, 35, true, "Interchange recipient internal identification");
				composite.AddNamedElement(3, 1, 35, true, "Interchange recipient internal sub-identification");
				composite = (SequenceElement)spec.GetElement(3);
				// This is the Date element, which DefineSegment adds with 6 and 6; here both
				// values on it are set to 8.
				element = (SchemaFacet)composite.GetChild(0);
				element.SetMinOccurs(8);
				element.SetItemCount(8);
			}
			else if (EdiHelpers.AreEqual(name, "UNG"))
			{
				// For UNG, only the Date element in UNG4 changes, in the same way as in UNB4; UNE
				// and UNZ keep the common layout unchanged.
				composite = (SequenceElement)spec.GetElement(3);
				element = (SchemaFacet)composite.GetChild(0);
				element.SetMinOccurs(8);
				element.SetItemCount(8);
			}
		}

		/// <summary>
		/// Define a segment for syntax versions before 4
		/// </summary>
		/// <param name="name"></param>
		/// <param name="spec"></param>
		private void DefineLegacySegment(string name, SegmentRef spec)
		{
			DefineSegment(name, spec);
			SequenceElement composite;

			if (EdiHelpers.AreEqual(name, "UNB"))
			{
				// In the legacy layout, the sender (UNB2) and recipient (UNB3) composites each
				// gain a third element of up to 14 characters.
				composite = (SequenceElement)spec.GetElement(1);
				composite.AddNamedElement(3, 1, 14, true, "Address for reverse routing");
				composite = (SequenceElement)spec.GetElement(2);
				composite.AddNamedElement(3, 1, 14, true, "Routing address");
			}
		}

		/// <summary>
		/// Define the elements common to all syntax versions
		/// </summary>
		/// <param name="name"></param>
		/// <param name="spec"></param>
		private void DefineSegment(string name, SegmentRef spec)
		{
			spec.SetName(name);
			spec.SetTag(name);
			SequenceElement composite;

			if (EdiHelpers.AreEqual(name, "UNB"))
			{
				// The composite indexes passed to GetElement follow the order of the AddComposite and AddSimpleElement calls. For
				// example, GetElement(5) is UNB6 because UNB5 is a simple element at position 4. Inserting
				// an element shifts every later index.
				spec.AddComposite("UNB1", false, "SYNTAX IDENTIFIER");
				composite = (SequenceElement)spec.GetElement(0);
				composite.AddNamedElement(1, 4, 4, false, "Syntax identifier");
				composite.AddNamedElement(3, 1, 1, false, "Syntax version number");
				spec.AddComposite("UNB2", false, "INTERCHANGE SENDER");
				composite = (SequenceElement)spec.GetElement(1);
				composite.AddNamedElement(3, 1, 35, false, "Interchange sender identification");
				composite.AddNamedElement(3, 1, 4, true, "Identification code qualifier");
				spec.AddComposite("UNB3", false, "INTERCHANGE RECIPIENT");
				composite = (SequenceElement)spec.GetElement(2);
				composite.AddNamedElement(3, 1, 35, false, "Interchange recipient identification");
				composite.AddNamedElement(3, 1, 4, true, "Identification code qualifier");
				spec.AddComposite("UNB4", false, "DATE AND TIME OF PREPARATION");
				composite = (SequenceElement)spec.GetElement(3);
				composite.AddNamedElement(5, 6, 6, false, "Date");
				composite.AddNamedElement(6, 4, 4, false, "Time");
				spec.AddSimpleElement("UNB5", 3, 1, 35, false, "Interchange control reference");
				spec.AddComposite("UNB6", true, "RECIPIENT'S REFERENCE/PASSWORD DETAILS");
				composite = (SequenceElement)spec.GetElement(5);
				composite.AddNamedElement(3, 1, 14, true, "Recipient reference/password");
				composite.AddNamedElement(3, 2, 2, true, "Recipient reference/password qualifier");
				spec.AddSimpleElement("UNB7", 3, 1, 14, true, "Application reference");
				spec.AddSimpleElement("UNB8", 3, 0, 1, true, "Processing priority code");
				spec.AddSimpleElement("UNB9", 4, 0, 1, true, "Acknowledgement request");
				spec.AddSimpleElement("UNB10", 3, 0, 35, true, "Interchange agreement identifier");
				spec.AddSimpleElement("UNB11", 4, 0, 1, true, "Test indicator");
			}
			else if (EdiHelpers.AreEqual(name, "UNG"))
			{
				// UNG starts with a simple element, so the composites here are also found by their
				// order of addition: GetElement(6) below is UNG7, because UNG5 and UNG6 are simple
				// elements at positions 4 and 5.
				spec.AddSimpleElement("UNG1", 3, 1, 6, false, "Message group identification");
				spec.AddComposite("UNG2", false, "APPLICATION SENDER IDENTIFICATION");
				composite = (SequenceElement)spec.GetElement(1);
				composite.AddNamedElement(3, 1, 35, false, "Application sender identification");
				composite.AddNamedElement(3, 1, 4, true, "Identification code qualifier");
				spec.AddComposite("UNG3", false, "APPLICATION RECIPIENT IDENTIFICATION");
				composite = (SequenceElement)spec.GetElement(2);
				composite.AddNamedElement(3, 1, 35, false, "Application recipient identification");
				composite.AddNamedElement(3, 1, 4, true, "Identification code qualifier");
				spec.AddComposite("UNG4", false, "DATE AND TIME OF PREPARATION");
				composite = (SequenceElement)spec.GetElement(3);
				composite.AddNamedElement(5, 6, 6, false, "Date");
				composite.AddNamedElement(6, 4, 4, false, "Time");
				spec.AddSimpleElement("UNG5", 3, 1, 14, false, "Group reference number");
				spec.AddSimpleElement("UNG6", 3, 1, 3, true, "Controlling agency, coded");
				spec.AddComposite("UNG7", true, "MESSAGE VERSION");
				composite = (SequenceElement)spec.GetElement(6);
				composite.AddNamedElement(3, 1, 3, false, "Message version number");
				composite.AddNamedElement(3, 1, 3, false, "Message release number");
				composite.AddNamedElement(3, 1, 6, true, "Association assigned code");
				spec.AddSimpleElement("UNG8", 3, 1, 14, true, "Application password");
			}
			else if (EdiHelpers.AreEqual(name, "UNE"))
			{
				// UNE and UNZ have only simple elements, so no composite lookups are needed.
				spec.AddSimpleElement("UNE1", 4, 1, 6, false, "Group control count");
				spec.AddSimpleElement("UNE2", 3, 1, 14, false, "Group reference number");
			}
			else if (EdiHelpers.AreEqual(name, "UNZ"))
			{
				spec.AddSimpleElement("UNZ1", 4, 1, 6, false, "Interchange control count");
				spec.AddSimpleElement("UNZ2", 3, 1, 14, false, "Interchange control reference");
			}
		}
		#endregion

		/// <summary>
		/// Read the separators from a UNA segment
		/// </summary>
		/// <param name="element"></param>
		/// <param name="elements"></param>
		public static void ReadSeparators(TextBuffer2 element, EdiDelimiters elements)
		{
			// Index 3 is the first character after the three-letter tag. Positions 3, 4, 6 and 7
			// give the element separator, component separator, repetition separator and
			// terminator, and position 5 is skipped.
			int index = 3;
			elements.SetElementSeparator(element.CharAt(index++));
			elements.SetComponentSeparator(element.CharAt(index++));
			index++;
			elements.SetRepetitionSeparator(element.CharAt(index++));
			char c = element.CharAt(index++);
			char ch1;
			// A space in the terminator position is stored as '\0', matching the space
			// AppendBuffer writes for a zero terminator.
			if (c != ' ')
			{
				elements.SetSegmentTerminator(c);
			}
			else
			{
				elements.SetSegmentTerminator('\0');
			}
			ch1 = '\0';
			// The character at position 8 becomes the release character only if the string is long
			// enough and that character is not CR or LF. Otherwise '\0' is stored; for example, a
			// 9-character UNA string with a line feed at position 8 gives '\0'.
			if (element.GetLength() > index)
			{
				ch1 = element.CharAt(index);
				if (ch1 == '\r' || ch1 == '\n')
				{
					ch1 = '\0';
				}
			}
			elements.SetReleaseChar(ch1);
		}
	}
}
