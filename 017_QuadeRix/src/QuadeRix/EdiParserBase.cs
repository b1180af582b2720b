/*
 * Shared state and helpers for parser classes that work on Segment objects. Each parser owns one
 * EdiDelimiters object, filled by the abstract LoadDelimiters at construction and on each reset,
 * and a StringList of tokens whose first six entries back the Get and Match methods.
 * AssignElement, AssignComponent and ResolveRule each pick a target definition from a token, then
 * let an abstract Process method write the source's text into field 1 of the target. The static
 * WriteField renders a value against a SchemaFacet, escaping delimiters or padding with spaces or
 * zeros according to the facet's kind.
 */
using System.Security;
using System.Reflection;
using MelmeTro;


namespace QuadeRix {
	internal abstract class EdiParserBase : EdiNodeBase {

		private const int KindNone = 0;
		private const int KindPlain = 1;
		private const int KindComposite = 2;
		private const int KindEscaped = 3;
		private const int KindNumeric = 4;
		private const int KindOther = 5;

		internal EdiParserBase parent;

		internal int depth;

		internal Segment currentNode;

		internal Segment rootNode;

		internal Segment nextNode;

		internal TextBuffer2 currentBuffer;

		internal TextBuffer2 tempBuffer;

		internal bool isStarted;

		internal bool isFinished;

		internal SegmentRef currentSegment;

		internal SegmentRef previousSegment;

		internal SegmentRef pendingSegment;

		public abstract int GetTypeId();
		public abstract void LoadDelimiters(EdiDelimiters delimiters);
		public abstract void ProcessHeader(Segment segment, TextBuffer2 output);
		public abstract void ProcessElement(Segment segment, TextBuffer2 output);
		public abstract void ProcessComponent(Segment segment, TextBuffer2 output);
		public abstract void ProcessSubComponent(Segment segment, TextBuffer2 output);
		public abstract void ResetNode(Segment segment);
		public abstract Segment CreateNode(TextBuffer2 text);
		public abstract SegmentRef FindSegment(string name);
		public abstract void AppendBuffer(TextBuffer2 text);
		public abstract void ValidateNode(Segment segment);
		public abstract void FinishNode(Segment segment);
		public abstract void ApplyRule(EdiWriter2 rule, string name, Segment segment);
		public abstract void ClosePending(Segment segment);

		/// <summary>
		/// The six getters below read indexes 0 to 5 through G; indexes 3, 4 and 5 also choose the
		/// targets in ResolveRule, AssignComponent and AssignElement.
		/// </summary>
		protected internal StringList tokens = new StringList();
		/// <summary>
		/// Kept for the parser's lifetime; CopyDelimitersTo and CopyDelimitersFrom copy values in
		/// and out rather than sharing this object.
		/// </summary>
		private EdiDelimiters delimiters = new EdiDelimiters();
		private TextBuffer2 nameBuffer = new TextBuffer2();

		/// <summary>
		/// LoadDelimiters is an override called from the base constructor, so it runs before the
		/// derived constructor body and can rely only on fields set by initializers.
		/// </summary>
		public EdiParserBase() {
			this.LoadDelimiters(this.delimiters);
		}

		/// <summary>
		/// Same steps as ResetState: the delimiters are refilled in place without Reset first, so
		/// any slot the override leaves alone keeps its earlier value, and the name buffer is
		/// cleared.
		/// </summary>
		public virtual void ResetParser() {
			this.LoadDelimiters(this.delimiters);
			nameBuffer.Reset();
		}

		public virtual string GetBufferText() {
			return nameBuffer.GetText();
		}

		protected internal virtual void SetBufferText(string value) {
			nameBuffer.Set(value);
		}

		public void CopyDelimitersTo(EdiDelimiters target) {
			target.CopyFrom(this.delimiters);
		}

		protected internal void CopyDelimitersFrom(EdiDelimiters source) {
			this.delimiters.CopyFrom(source);
		}

		/// <summary>
		/// Each Match method compares one token with value through EdiHelpers.AreEqual; they differ
		/// only in the index, 0 to 5.
		/// </summary>
		public bool MatchFirstField(string value) {
			return EdiHelpers.AreEqual(this.GetLookupText(), value);
		}

		public bool MatchSecondField(string value) {
			return EdiHelpers.AreEqual(this.GetDotNetLabelText(), value);
		}

		public bool MatchThirdField(string value) {
			return EdiHelpers.AreEqual(this.GetFrameworkLabel(), value);
		}

		public bool MatchFourthField(string value) {
			return EdiHelpers.AreEqual(this.GetOsMajorVersion(), value);
		}

		public bool MatchFifthField(string value) {
			return EdiHelpers.AreEqual(this.GetFifthItem(), value);
		}

		public bool MatchSixthField(string value) {
			return EdiHelpers.AreEqual(GetSixthItem(), value);
		}

		public string GetLookupText() {
			return this.tokens.G(0);
		}

		public string GetDotNetLabelText() {
			return this.tokens.G(1);
		}

		public string GetFrameworkLabel() {
			return this.tokens.G(2);
		}

		public string GetOsMajorVersion() {
			return this.tokens.G(3);
		}

		public string GetFifthItem() {
			return this.tokens.G(4);
		}

		public string GetSixthItem() {
			return this.tokens.G(5);
		}

		public virtual void ResetState() {
			this.LoadDelimiters(this.delimiters);
			nameBuffer.Reset();
		}

		/// <summary>
		/// Field 1 must hold a RecordCursor; any other object makes the as-cast give null and the
		/// call throw NullReferenceException.
		/// </summary>
		public virtual string GetNodeText(Segment segment) {
			object field = segment.GetField(1);
			return (field as RecordCursor).GetCurrentAsString();
		}

		public virtual bool AlwaysValid() {
			return true;
		}

		/// <summary>
		/// Token 5 picks the definition through FindSegment, and target is loaded from it before
		/// field 1 is set to the text ProcessElement wrote for source.
		/// </summary>
		public virtual void AssignElement(Segment source, Segment target) {
			SegmentRef segment = this.FindSegment(this.tokens.G(5));
			TextBuffer2 text = new TextBuffer2();
			target.Load(segment);
			this.ProcessElement(source, text);
			target.SetFieldText(1, text.GetText());
		}

		/// <summary>
		/// Same steps as AssignElement, but with token 4 and ProcessComponent.
		/// </summary>
		public virtual void AssignComponent(Segment source, Segment target) {
			SegmentRef segment = this.FindSegment(this.tokens.G(4));
			TextBuffer2 text = new TextBuffer2();
			target.Load(segment);
			this.ProcessComponent(source, text);
			target.SetFieldText(1, text.GetText());
		}

		/// <summary>
		/// Token 3 is looked up through rule.y; when rule is null or the lookup gives null, token 3
		/// is stored as text through SetTextBuffer instead. Either way ProcessSubComponent then
		/// fills field 1, and a non-null lookup result that is not a SegmentRef makes the cast
		/// throw InvalidCastException.
		/// </summary>
		public virtual void ResolveRule(EdiWriter2 rule, Segment source, Segment target) {
			bool found = false;
			TextBuffer2 text = new TextBuffer2();
			if (rule != null) {
				SegmentRef usage = (SegmentRef)rule.y(this.tokens.G(3));
				if (usage != null) {
					target.Load(usage);
					found = true;
				}
			}
			if (!found) {
				target.SetTextBuffer(this.tokens.G(3));
			}
			this.ProcessSubComponent(source, text);
			target.SetFieldText(1, text.GetText());
		}

		/// <summary>
		/// Pad count is the facet's item count minus the value's length, e.g. 6 and "ABC" give 3; a
		/// longer value gives a negative count, which AppendRepeated treats as zero.
		/// </summary>
		public static int ComputeWidth(SchemaFacet facet, string value) {
			return facet.GetItemCount() - EncodeStream.GetStringLength<string>(value, 703, 648);
		}

		/// <summary>
		/// A null facet only marks delimiters through ParseString and adds no padding.
		/// </summary>
		public static void WriteField(SchemaFacet facet, string value, EdiDelimiters delimiters, TextBuffer2 output) {
			if (facet == null) {
				delimiters.ParseString(value, output);
			} else {
				TextBuffer2 buffer = new TextBuffer2();
				buffer.Set(value);
				// Only kinds 1, 3 and 4 pad; KindNone, KindComposite, KindOther and any other
				// index go to default and are written as is.
				switch (facet.GetBaseIndex()) {
					// Marked output can be longer than value, but the pad count comes from the
					// unmarked value, so the markers do not reduce the padding.
					case EdiParserBase.KindEscaped:
						delimiters.ParseString(buffer.GetText(), output);
						EdiParserBase.AppendRepeated(ComputeWidth(facet, value), ' ', output);
						break;
					case EdiParserBase.KindPlain:
						// Unlike KindEscaped, ParseString is not called here, so delimiters in the
						// text get no marker.
						output.b(buffer.GetText(), buffer.GetLength());
						EdiParserBase.AppendRepeated(ComputeWidth(facet, value), ' ', output);
						break;
					case EdiParserBase.KindNumeric:
						// When buffer.dE("-") holds, '-' is written first, bg(1) is applied to
						// buffer, and ComputeWidth + 1 zeros follow, the width still measured on
						// the original value with its sign; otherwise the zeros go before the
						// text.
						if (buffer.dE("-")) {
							output.Append('-');
							buffer.bg(1);
							EdiParserBase.AppendRepeated(ComputeWidth(facet, value) + 1, '0', output);
							output.b(buffer.GetText(), buffer.GetLength());
						} else {
							EdiParserBase.AppendRepeated(ComputeWidth(facet, value), '0', output);
							output.b(buffer.GetText(), buffer.GetLength());
						}
						break;
					default:
						output.b(buffer.GetText(), buffer.GetLength());
						break;
				}
			}
		}

		/// <summary>
		/// The post-decrement test writes three chars for a count of 3 and none for 0 or less.
		/// </summary>
		private static void AppendRepeated(int count, char value, TextBuffer2 output) {
			while (count-- > 0) {
				output.Append(value);
			}
		}
	}// class.EdiParserBase

} // namespace.QuadeRix
