/*
 * Sets up an EDI parser for X12 envelopes. It defines element schemas for ISA, GS, GE and IEA,
 * parses a raw ISA with a tree builder to learn the delimiters, and checks or fills control
 * numbers, dates, times and versions. A version string is kept in the base buffer text: CreateNode
 * stores ISA12 there and ResetNode stores GS08, then AlwaysValid compares it with 402 and
 * FinishNode writes it into GS08. Strict mode decides whether ISA11 is read as a delimiter.
 */
using System;

namespace QuadeRix {
	///<summary>
	/// Handles the X12 envelope segments (ISA, GS, GE, IEA).
	///</summary>
	/// <exclude/>
	internal sealed class X12Processor : EdiParserBase {
		/// <summary>Parses an integer; false when the text is none. The last two arguments are not used.</summary>
		internal static bool TryParseInt<T0>(T0 text, ref int value, int key1, int key2) where T0 : class
		{
			// The cast through object throws InvalidCastException for any non-null argument that
			// is not a string.
			return int.TryParse((string)(object)text, out value);
		}

		
		/// <summary>
		/// This is the zero-based index of ISA13 in the ISA schema order below. DefineSegment also
		/// passes it as GS08's fourth size argument, so changing it changes that schema as well.
		/// </summary>
		private const int IsaControlNumberIndex=12;
		
		private const int GsControlNumberIndex=5;
		
		private const int FirstElementIndex=0;
		
		private const int TrailerControlNumberIndex=1;
		
		private SegmentRef isaSchema;
		
		private SegmentRef gsSchema;
		
		private SegmentRef geSchema;
		
		/// <summary>
		/// This is a field, not a property, so writes such as adjustment.IsSet = strict update the
		/// stored struct in place.
		/// </summary>
		private BuilderState adjustment;
		
		/// <summary>The tree builder that reads the ISA, and whether strict mode is on.</summary>
		private struct BuilderState {
			internal TreeBuilder Details;
			internal bool IsSet;
		}
		
		public X12Processor() {
			EdiNodeBase builder;
			
			builder = new TreeBuilder();
			adjustment.Details = (TreeBuilder)builder; 
			
			isaSchema = new SegmentRef();
			gsSchema = new SegmentRef();
			geSchema = new SegmentRef();
			pendingSegment = new SegmentRef();
			
			bool strict = false;
			adjustment.IsSet = strict; 
			
			RegisterSegmentTokens();
			// This call runs after the schema objects are created, because DefineSegment calls
			// methods on them and would throw NullReferenceException on a null one.
			DefineSchemas();
		}
		
		public X12Processor(bool strict) {
			EdiNodeBase builder;
			
			builder = new TreeBuilder();
			adjustment.Details = builder as TreeBuilder; 
			
			isaSchema = new SegmentRef();
			gsSchema = new SegmentRef();
			geSchema = new SegmentRef();
			pendingSegment = new SegmentRef();
			
			adjustment.IsSet = strict; 
			
			RegisterSegmentTokens();
			DefineSchemas();
		}
		
		/// <summary>
		/// Unlike ResetState, this does not reset the builder itself; it only detaches the visitor.
		/// It also sets strict mode to the given value instead of turning it off.
		/// </summary>
		public void Reset(bool strict) {
			base.ResetParser();
			adjustment.Details.SetVisitor((IPacketVisitor)null);
			adjustment.IsSet = strict; 
		}
		
		public bool IsStrictMode() {
			bool strict;
			
			strict = adjustment.IsSet;
			
			return strict;
		}
		
		public void SetStrictMode(bool strict) {
			adjustment.IsSet = strict; 
		}
		
		public override int GetTypeId() {
			int typeId;
			
			typeId = 0;
			
			return typeId; 
		}
		
		/// <summary>
		/// Each call overwrites all five delimiters of the given object with fixed constants,
		/// including '\0' for the repetition separator.
		/// </summary>
		public override void LoadDelimiters(EdiDelimiters delimiters) {
			delimiters.SetComponentSeparator('*');
			delimiters.SetReleaseChar('~');
			delimiters.SetElementSeparator('>');
			delimiters.SetSegmentTerminator('^');
			delimiters.SetRepetitionSeparator('\0');
		}
		
		/// <summary>
		/// Strict mode always ends up off here, so a caller that wants strict parsing must call
		/// SetStrictMode again afterwards.
		/// </summary>
		public override void ResetState() {
			base.ResetState();
			adjustment.Details.Reset();
			
			bool strict = false;
			adjustment.IsSet = strict;
		}
		
		/// <summary>
		/// The four Process methods each copy one field by zero-based index: 12 here (ISA13), 5 for
		/// GS06, 1 for GE02 or IEA02, and 0 for the first element.
		/// </summary>
		public override void ProcessElement(Segment segment, TextBuffer2 value) {
			segment.GetFieldValue(IsaControlNumberIndex, value);
		}
		
		public override void ProcessComponent(Segment segment, TextBuffer2 value) {
			segment.GetFieldValue(GsControlNumberIndex, value);
		}
		
		public override void ProcessSubComponent(Segment segment, TextBuffer2 value) {
			segment.GetFieldValue(TrailerControlNumberIndex, value);
		}
		
		public override void ProcessHeader(Segment segment, TextBuffer2 value) {
			segment.GetFieldValue(FirstElementIndex, value);
		}
		
		public override void ResetNode(Segment segment) {
			NodeBase versionField, field;
			TextBuffer2 value;
			
			if (EdiHelpers.AreEqual(segment.GetTextBuffer(), "GS")) {
				// Only GS and ISA are checked, and other tags pass through. GS needs more than 7
				// fields so that index 7 (GS08) exists, and its value becomes the version text.
				if (segment.GetFieldCount() <= 7) {
					throw new ConnectionException(1101, "Invalid segment: Missing elements in GS. Can not parse version value.");
				}
				versionField = segment.GetField(7);
				SetBufferText(((RecordCursor)versionField).GetCurrentValue());// Version (GS08)
				}
			else if (EdiHelpers.AreEqual(segment.GetTextBuffer(), "ISA")) {
				// ISA needs all 16 elements, after which only the date and time are checked; no
				// version text is stored here.
				if (segment.GetFieldCount() < 16) {
					throw new ConnectionException(1102, "Invalid segment: Missing elements in ISA.");
				}
				field = segment.GetField(8);
				value = new TextBuffer2();
				value.Set(((RecordCursor)field).GetCurrentValue());// Interchange Date (ISA09)
				// ISA09 at index 8 must be exactly six digits: 123456 passes, while 12345 or
				// 12A456 throws 1103.
				if (value.GetLength() != 6 || !EdiHelpers.IsAllDigits(value)) {// Ensure numeric of correct length
					throw new ConnectionException(1103, "ISA09 contains invalid date. TBD.");
				}
				
				field = segment.GetField(9);
				value.Set(((RecordCursor)field).GetCurrentValue());// Interchange Time (ISA10)
				// ISA10 at index 9 must be four digits: 1234 passes, while 12:3 throws 1104.
				if (value.GetLength() != 4 || !EdiHelpers.IsAllDigits(value)) {// Ensure numeric of correct length
					throw new ConnectionException(1104, "ISA10 contains invalid time. TBD.");
				}
				}
		}
		
		public override bool AlwaysValid() {
			object version;
			int number;
			bool result;
			
			version = GetBufferText();
			// A null or empty version gives false; otherwise the number must be at least 402, so a
			// value converting to 401 gives false and 501 gives true. Unlike CreateNode, this does
			// not catch an exception from ToInt.
			if (EdiHelpers.IsNullOrEmpty(version as string)) {
				result = false;
				}
			else  {
				number = EdiHelpers.ToInt((string)version);
				result = number >= 402;
				}
			
			return result; 
		}
		
		/// <summary>
		/// Parses the raw ISA segment and takes the delimiters and the version from it.
		/// </summary>
		public override Segment CreateNode(TextBuffer2 data) {
			char elementSeparator;
			EdiDelimiters delimiters;
			char terminator;
			SegmentRef schema;
			Segment isa;
			NodeBase field;
			TextBuffer2 componentSeparator;
			int version;
			
			// Input that fails the dE test against ISA throws 1003 before any delimiter or builder
			// state changes.
			if (!data.dE("ISA")) {
				throw new ConnectionException(1003, "Did not find ISA segment");
				}
			// The character right after the tag, at index 3, is stored with SetComponentSeparator:
			// for ISA*00*… it is '*'.
			elementSeparator = data.CharAt(3);
			delimiters = new EdiDelimiters();
			terminator = data.CharAt(data.GetLength() - 1);
			// A trailing carriage return or line feed is stored as '\0' instead, so the release
			// char is set only by a visible final character.
			if (terminator == '\r' || terminator == '\n') {
				terminator = '\0';
				}
			// This starts from the parser's current delimiters and then overrides four of them.
			// The element separator and segment terminator stay '\0' until ISA16 and, in strict
			// mode, ISA11 are read.
			CopyDelimitersTo(delimiters);
			delimiters.SetComponentSeparator(elementSeparator);
			delimiters.SetReleaseChar(terminator);
			delimiters.SetElementSeparator('\0');
			delimiters.SetSegmentTerminator('\0');
			
			schema = FindSegment("ISA");
			// The builder is cleared and given the delimiters and ISA schema before AddData, and
			// EndInput comes before GetResult, so the segment is read with the values just set.
			adjustment.Details.DropSegment();
			adjustment.Details.SetDelimiters(delimiters);
			adjustment.Details.SetSchema(schema);
			adjustment.Details.AddData(data);
			adjustment.Details.EndInput();
			isa = (Segment)adjustment.Details.GetResult();
			
			// With fewer than 16 fields, the segment is only tagged ISA and the parser's
			// delimiters are left unchanged.
			if (isa.GetFieldCount() >= 16) {
				// This takes the last field, which is ISA16 when there are exactly 16; its first
				// character becomes the element separator.
				field = isa.GetField(isa.GetFieldCount() - 1);// ISA16
				componentSeparator = new TextBuffer2();
				componentSeparator.Set(((RecordCursor)field).GetCurrentValue());
				delimiters.SetElementSeparator(componentSeparator.CharAt(0));
				field = isa.GetField(11);// ISA12 (Interchange Version)
				SetBufferText(((RecordCursor)field).GetCurrentValue());
				// 401 is kept whenever ToInt throws on ISA12, and it is below 404, so the ISA11
				// step is skipped.
				version = 401;
				try {
					version = EdiHelpers.ToInt(GetBufferText());
				}
				catch (Exception) {
					// keep the default version when the value is not numeric
				}
		
				// For example, version 501 in strict mode takes ISA11 at index 10 as the segment
				// terminator, while 401 or non-strict mode leaves it '\0'.
				if (version >= 404 && adjustment.IsSet) {
					field = isa.GetField(10);// ISA11 (Repetition Separator)
					delimiters.SetSegmentTerminator(((RecordCursor)field).GetCurrentChar());
					}
				// Copies the new set back into the parser, so later reads use the separators found
				// in this ISA.
				CopyDelimitersFrom(delimiters);
				}
			else  {
				isa.SetTextBuffer("ISA");
				}
			
			return isa; 
		}
		
		/// <summary>
		/// Returns the shared schema object itself, and IEA maps to pendingSegment. Any other name,
		/// including ST and SE, gives null.
		/// </summary>
		public override SegmentRef FindSegment(string name) {
			TextBuffer2 buffer;
			SegmentRef schema;
			
			buffer = new TextBuffer2();
			buffer.Set(name);
			if (buffer.dn("ISA")) {
				schema = isaSchema;
				}
			else if (buffer.dn("GS")) {
				schema = gsSchema;
				}
			else if (buffer.dn("GE")) {
				schema = geSchema;
				}
			else if (buffer.dn("IEA")) {
				schema = pendingSegment;
				}
			else  {
				schema = null;
				}
			return schema;
		}
		
		public override void AppendBuffer(TextBuffer2 data) {
			data.Reset();
		}
		
		/// <summary>
		/// Writes ISA16 (index 15) from the parser's current element separator, the same delimiter
		/// that CreateNode reads from ISA16, and always sets ISA11 (index 10) to U.
		/// </summary>
		public override void ValidateNode(Segment segment) {
			EdiDelimiters delimiters;
			
			delimiters = new EdiDelimiters();
			segment.Load(FindSegment("ISA"));
			CopyDelimitersTo(delimiters);
			
			segment.SetFieldText(15, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)delimiters.GetElementSeparator(), 124, 113));// ISA16
			segment.SetFieldText(10, "U");// ISA11
		}
		
		public override void FinishNode(Segment segment) {
			segment.Load(FindSegment("GS"));
			// The stored version comes from whichever of CreateNode (ISA12) or ResetNode (GS08)
			// stored it last.
			segment.SetFieldText(7, GetBufferText());// GS08 contains version
		}
		
		public override void ApplyRule(EdiWriter2 definition, string controlNumber, Segment segment) {
			// A null definition gives a bare ST tag with no schema loaded; in both cases the
			// control number goes into field 0.
			if (definition != null) {
				segment.Load(definition.GetFirstSegment(0));
				}
			else  {
				segment.SetTextBuffer("ST");
				}
			segment.SetFieldText(0, controlNumber);
		}
		
		public override void ClosePending(Segment segment) {
			// Each branch requires one control-number field, by index 12, 5 or 1. A segment that
			// matches none of the three tests is not checked.
			if (MatchFirstField(segment.GetTextBuffer())) {
				if (!segment.IsFieldPresent(IsaControlNumberIndex)) {
					throw EdiHelpers.MissingFieldValue(segment.GetDisplayText(), "Control Number");
				}
				}
			else if (MatchSecondField(segment.GetTextBuffer())) {
				if (!segment.IsFieldPresent(GsControlNumberIndex)) {
					throw EdiHelpers.MissingFieldValue(segment.GetDisplayText(), "Control Number");
				}
				}
			else if (MatchThirdField(segment.GetTextBuffer())) {
				if (!segment.IsFieldPresent(TrailerControlNumberIndex)) {
					throw EdiHelpers.MissingFieldValue(segment.GetDisplayText(), "Control Number");
				}
				}
		}
		
		/// <summary>
		/// Defines the elements of the ISA, GS, GE or IEA segment.
		/// </summary>
		private void DefineSegment(string name, SegmentRef schema) {
			// Name and tag are both set to the given name, and any name other than the four
			// envelope names gets no elements.
			schema.SetName(name);
			schema.SetTag(name);
			if (EdiHelpers.AreEqual(name, "ISA")) {
				// Each ISA element passes equal third and fourth numbers (2 and 2 for ISA01),
				// whereas GS, GE and IEA elements give ranges such as 1 to 9.
				schema.AddSimpleElement("ISA01", 1, 2, 2, false, "Authorization Information Qualifier");
				schema.AddSimpleElement("ISA02", 3, 10, 10, false, "Authorization Information");
				schema.AddSimpleElement("ISA03", 1, 2, 2, false, "Security Information Qualifer");
				schema.AddSimpleElement("ISA04", 3, 10, 10, false, "Security Information");
				schema.AddSimpleElement("ISA05", 1, 2, 2, false, "Interchange ID Qualifier");
				schema.AddSimpleElement("ISA06", 1, 15, 15, false, "Interchange Sender ID");
				schema.AddSimpleElement("ISA07", 1, 2, 2, false, "Interchange ID Qualifier");
				schema.AddSimpleElement("ISA08", 1, 15, 15, false, "Interchange Receiver ID");
				schema.AddSimpleElement("ISA09", 5, 6, 6, false, "Interchange Date");
				schema.AddSimpleElement("ISA10", 6, 4, 4, false, "Interchange Time");
				schema.AddSimpleElement("ISA11", 1, 1, 1, false, "Interchange Control Standards Identifier");
				schema.AddSimpleElement("ISA12", 1, 5, 5, false, "Interchange Control Version Number Code");
				schema.AddSimpleElement("ISA13", 4, 9, 9, false, "Inter Control Number");
				schema.AddSimpleElement("ISA14", 1, 1, 1, false, "Acknowlegment Requested Code");
				schema.AddSimpleElement("ISA15", 1, 1, 1, false, "Interchange Usage Indicator Code");
				schema.AddSimpleElement("ISA16", 1, 1, 1, false, "Component Element Separator");
				}
			else if (EdiHelpers.AreEqual(name, "GS")) {
				schema.AddSimpleElement("GS01", 1, 2, 2, false, "Functional Identifier Code");
				schema.AddSimpleElement("GS02", 1, 2, 15, false, "Application Sender's Code");
				schema.AddSimpleElement("GS03", 1, 2, 15, false, "Application Receiver's Code");
				schema.AddSimpleElement("GS04", 5, 8, 8, false, "Date");
				schema.AddSimpleElement("GS05", 6, 4, 8, false, "Time");
				schema.AddSimpleElement("GS06", 4, 1, 9, false, "Group Control Number");
				schema.AddSimpleElement("GS07", 1, 1, 2, false, "Responsible Agency Code");
				schema.AddSimpleElement("GS08", 1, 1, IsaControlNumberIndex, false, "Version / Release / Industry Identifier Code");
				}
			else if (EdiHelpers.AreEqual(name, "GE")) {
				schema.AddSimpleElement("GE01", 4, 1, 6, false, "Number of Transaction Sets Included");
				schema.AddSimpleElement("GE02", 4, 1, 9, false, "Group Control Number");
				}
			else if (EdiHelpers.AreEqual(name, "IEA")) {
				schema.AddSimpleElement("IEA01", 4, 1, 5, false, "Number of Included Functional Groups");
				schema.AddSimpleElement("IEA02", 4, 1, 9, false, "Interchange Control Number");
				}
		}
		
		/// <summary>
		/// Registers the envelope segment names.
		/// </summary>
		private void RegisterSegmentTokens() {
			// ST and SE are passed here as well, though FindSegment has no schema for them.
			tokens.q("ISA");
			tokens.q("GS");
			tokens.q("ST");
			tokens.q("SE");
			tokens.q("GE");
			tokens.q("IEA");
		}
		
		/// <summary>
		/// Defines the elements of the ISA, GS, GE and IEA segments.
		/// </summary>
		private void DefineSchemas() {
			DefineSegment("ISA", isaSchema);
			DefineSegment("GS", gsSchema);
			DefineSegment("GE", geSchema);
			// The IEA definition goes into the inherited pendingSegment, the object that
			// FindSegment returns for IEA.
			DefineSegment("IEA", pendingSegment);
		}
		}
			}
