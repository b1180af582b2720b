/*
 * Turns a stream of characters into EDI segments and passes them on to a downstream
 * IPacketVisitor. Characters arrive through FeedString or FeedChar. While parseState is 0,
 * HandleChar collects header text in context.Text using an end rule chosen by the format's type
 * id. Once a header segment is finished, every later character goes to a TreeBuilder, which has
 * this parser as its visitor. ProcessSegment sorts each finished segment with the format's Match
 * methods and keeps three counters and three control-number buffers for the nested envelope
 * levels. It checks them against the trailer segments and reports mismatches to the IDetailSink.
 * SetState must supply the format before any character is fed.
 */
using System;
using MelmeTro;
namespace QuadeRix
{
	/// <summary>Tokenizer for EDI messages.</summary>
	internal sealed class EdiDocumentParser : IPacketVisitor
	{
		/// <summary>
		/// All buffers and the three-slot counter array are created here and never replaced, since
		/// ResetState only empties them. Format and error handler start null, so SetState has to be
		/// called before feeding characters.
		/// </summary>
		public EdiDocumentParser(IPacketVisitor handler)
		{
			this.context = new EbmsMessageHandler.ParserContext();
			this.context.Text = new TextBuffer2();
			this.segmentText = new TextBuffer2();
			this.context.Indexes = new int[3];
			this.interchangeControl = new TextBuffer2();
			this.groupControl = new TextBuffer2();
			this.context.Buffer = new TextBuffer2();
			this.treeBuilder = new TreeBuilder();
			this.handler = null;
			this.context.Factory = new CursorFactory();
			this.handler = handler;
			// The tree builder gets this parser as its visitor, not handler; the Notify methods
			// below then forward to handler.
			this.treeBuilder.SetVisitor(this);
			this.format = null;
			this.errorHandler = null;
			this.context.Definition = null;
			this.parseState = 0;
			this.segmentCount = 0;
			this.context.Enabled = false;
			this.strict = false;
			this.context.Flag = false;
			this.context.Cursor = null;
			this.ResetCounter(0);
			this.ResetCounter(1);
			this.ResetCounter(2);
		}

		/// <summary>
		/// Besides running ResetState, this also drops the format and error handler, so SetState
		/// and SetErrorHandler must be called again after switching handler. The strict and newline
		/// settings are cleared by ResetState as well.
		/// </summary>
		public void SetHandler(IPacketVisitor handler)
		{
			this.ResetState();
			this.treeBuilder.SetVisitor(this);
			this.format = null;
			this.errorHandler = null;
			this.handler = handler;
		}

		/// <summary>
		/// context.Enabled steers the type-1 header path in HandleChar: while false it waits for
		/// the nine-character prefix, and once true it completes segments on record-end characters.
		/// The '&gt;' path sets it from the converter's GetSixthItem.
		/// </summary>
		public bool IsUnaSeen()
		{
			return this.context.Enabled;
		}

		public void SetUnaSeen(bool value)
		{
			this.context.Enabled = value;
		}

		public void SetState(EdiParserBase format)
		{
			this.format = format;
		}

		public EdiWriter2 GetCurrentSchema()
		{
			return this.context.Definition;
		}

		public void SetCurrentSchema(EdiWriter2 schema)
		{
			this.context.Definition = (schema as EdiWriter2);
		}

		public void SetErrorHandler(IDetailSink errorHandler)
		{
			this.errorHandler = errorHandler;
		}

		public bool IsStrict()
		{
			return this.strict;
		}

		public void SetStrict(bool value)
		{
			this.strict = value;
		}

		/// <summary>
		/// Only the type-0 path in HandleChar reads this flag, to end a header at CR or LF.
		/// </summary>
		public bool IsNewlineAllowed()
		{
			return this.context.Flag;
		}

		public void SetNewlineAllowed(bool value)
		{
			this.context.Flag = value;
		}

		/// <summary>
		/// Holds every character fed since ProcessSegment last finished a segment, in header and
		/// body state alike; an empty buffer gives an empty string.
		/// </summary>
		public string GetSegmentText()
		{
			checked
			{
				string result;
				if (this.segmentText.GetLength() > 0)
				{
					result = this.segmentText.GetText();
				}
				else
				{
					result = "";
				}
				return result;
			}
		}

		/// <summary>
		/// Returns the parser to header state with zeroed counters and empty buffers, and also
		/// clears the strict, newline and UNA flags, the schema and the cursor. Format, handler,
		/// error handler and cursor factory are kept.
		/// </summary>
		public void ResetState()
		{
			this.context.Definition = null;
			this.parseState = 0;
			this.segmentCount = 0;
			this.context.Enabled = false;
			this.strict = false;
			this.context.Flag = false;
			this.context.Cursor = null;
			this.context.Text.Reset();
			this.treeBuilder.Reset();
			this.segmentText.Reset();
			this.ResetCounter(0);
			this.ResetCounter(1);
			this.ResetCounter(2);
			this.interchangeControl.Reset();
			this.groupControl.Reset();
			this.context.Buffer.Reset();
		}

		/// <summary>
		/// Only the tree builder is told the input ended; header text still waiting in context.Text
		/// is not emitted.
		/// </summary>
		public void Finish()
		{
			this.treeBuilder.EndInput();
		}

		public void FeedString(string text)
		{
			int first = 0;
			checked
			{
				int last = text.Length - 1;
				int index = first;
				while (index <= last)
				{
					this.FeedChar(text[index]);
					index++;
				}
			}
		}

		/// <summary>
		/// Each character goes into segmentText first. In state 0 it goes to HandleChar, and a true
		/// result moves the parser to state 1. In state 1 it goes to the tree builder, as XML text
		/// when the format's type id is 2. ProcessSegment sets the state back to 0 after a
		/// sixth-field segment, so a following envelope is detected afresh. Any other state value
		/// drops the character.
		/// </summary>
		public void FeedChar(char c)
		{
			this.segmentText.Append(c);
			checked
			{
				bool handled = false;
				int state = this.parseState;
				switch (state)
				{
					case 0:
						handled = this.HandleChar(c);
						if (handled)
						{
							this.parseState = 1;
						}
						return;
					case 1:
						if (this.format.GetTypeId() == 2)
						{
							this.treeBuilder.AddXmlChar(c, (EdiXmlConverter)this.format);
							return;
						}
						this.treeBuilder.AddChar(c);
						return;
					default:
						return;
				}
			}
		}

		/// <summary>
		/// Accumulates header characters and returns true once a header segment has been built and
		/// processed. The end rule depends on format.GetTypeId(): 0 uses a fixed length or a line
		/// break, 1 an optional nine-character prefix and then a record-end delimiter, 3 a
		/// record-end delimiter, and any other id a '&gt;' character.
		/// </summary>
		public bool HandleChar(char c)
		{
			TextBuffer2 buffer;
			checked
			{
				// Until a first character has been kept, the byte order mark and characters
				// accepted by SignerInfoParser.IsDelimiter with these arguments are skipped; after
				// that every character is appended.
				if (this.context.Text.GetLength() != 0 || (!SignerInfoParser.IsDelimiter(c, 'p', '\u001d') && c != '\ufeff'))
				{
					this.context.Text.Append(c);
					if (this.format.GetTypeId() == 0)
					{
						// The header is emitted as soon as 106 characters have collected, whatever
						// they are.
						if (this.context.Text.GetLength() >= 106)
						{
							this.EmitPendingSegment();
							this.context.Text.Reset();
							return true;
						}
						if (this.IsNewlineAllowed() && (c == '\r' || c == '\n'))
						{
							// With line breaks allowed, the CR or LF that ended the header sits at
							// the last index, which is passed to bt before the text is emitted.
							this.context.Text.bt(this.context.Text.GetLength() - 1);
							this.EmitPendingSegment();
							this.context.Text.Reset();
							return true;
						}
					}
					else if (this.format.GetTypeId() == 1)
					{
						if (this.context.Enabled)
						{
							// A fresh delimiter set is read from the format for every character,
							// so delimiters the format took from an earlier node apply at once.
							EdiDelimiters delimiters = new EdiDelimiters();
							this.format.CopyDelimitersTo(delimiters);
							if (delimiters.IsRecordEnd(c))
							{
								buffer = new TextBuffer2();
								buffer.bo(this.context.Text);
								object node = this.format.CreateNode(buffer);
								this.ProcessSegment(node as Segment);
								// Delimiters are read again after CreateNode and ProcessSegment,
								// so the tree builder receives whatever the format holds after
								// handling this header.
								this.format.CopyDelimitersTo(delimiters);
								this.treeBuilder.SetDelimiters(delimiters);
								this.context.Text.Reset();
								return true;
							}
						}
						else if (this.context.Text.GetLength() == 9)
						{
							// On the ninth character the text is tested. If it passes dE with
							// "UNA", the format gets a node from it and the text is cleared;
							// otherwise the nine characters stay as the start of the header.
							// Either way the flag is set and false keeps the parser in header
							// state.
							buffer = new TextBuffer2();
							buffer.bo(this.context.Text);
							if (buffer.dE("UNA"))
							{
								this.format.CreateNode(buffer);
								this.context.Text.Reset();
							}
							this.context.Enabled = true;
							return false;
						}
					}
					else if (this.format.GetTypeId() == 3)
					{
						char previous = (this.context.Text.GetLength() == 0) ? '\0' : this.context.Text.CharAt(this.context.Text.GetLength() - 1);
						EdiDelimiters delimiters = new EdiDelimiters();
						this.format.CopyDelimitersTo(delimiters);
						// Because c has already been appended, previous holds c itself here, so
						// the header ends on a record-end character that IsRepetition does not
						// also accept.
						if (delimiters.IsRecordEnd(c) && previous != '\0' && !delimiters.IsRepetition(previous))
						{
							buffer = new TextBuffer2();
							buffer.bo(this.context.Text);
							object node = this.format.CreateNode(buffer);
							this.ProcessSegment(node as Segment);
							this.format.CopyDelimitersTo(delimiters);
							this.treeBuilder.SetDelimiters(delimiters);
							this.context.Text.Reset();
							return true;
						}
						return false;
					}
					else if (c == '>')
					{
						// The text so far, including the '>', becomes a node. Only a Segment
						// result makes the format be treated as an EdiXmlConverter whose
						// GetSixthItem sets the UNA flag. A non-segment result leaves the text in
						// place and the parser in header state.
						buffer = new TextBuffer2();
						buffer.bo(this.context.Text);
						object node = this.format.CreateNode(buffer);
						if (node as Segment != null)
						{
							EdiXmlConverter converter = (EdiXmlConverter)this.format;
							this.SetUnaSeen(converter.GetSixthItem());
							this.ProcessSegment(node as Segment);
							this.context.Text.Reset();
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Shared by both type-0 end rules: build a node from the collected text, process it, then
		/// pass the format's current delimiters to the tree builder. The caller clears context.Text
		/// afterwards.
		/// </summary>
		private void EmitPendingSegment()
		{
			TextBuffer2 buffer = new TextBuffer2();
			EdiDelimiters delimiters = new EdiDelimiters();
			buffer.bo(this.context.Text);
			object node = this.format.CreateNode(buffer);
			this.ProcessSegment(node as Segment);
			this.format.CopyDelimitersTo(delimiters);
			this.treeBuilder.SetDelimiters(delimiters);
		}

		/// <summary>
		/// Definition is cleared, the format writes a value from the header segment into a buffer,
		/// and that value goes to the handler through NotifySchemaValue. A cursor is created only
		/// if Definition is non-null afterwards, for example because SetCurrentSchema was called
		/// during that notification. Otherwise Cursor stays null and the schema steps in
		/// AdvanceCursor and ProcessSegment are skipped for this transaction.
		/// </summary>
		private void BeginTransaction(Segment segment)
		{
			this.context.Definition = null;
			TextBuffer2 buffer = new TextBuffer2();
			this.format.ProcessHeader(segment, buffer);
			this.NotifySchemaValue(this.format, buffer.GetText());
			this.context.Cursor = null;
			if (this.context.Definition != null)
			{
				object cursor = this.context.Factory.CreateCursor(null, this.context.Definition, 0);
				this.context.Cursor = cursor as NodeCursor;
			}
		}

		/// <summary>
		/// Each failed match calls ApplyOrSkip at position segmentCount + 1, then tries the next
		/// sibling. With no sibling the cursor climbs to its parent, first notifying end of
		/// document if it is a sequence type. Running out of parents leaves the cursor null and the
		/// segment without a source. A matched node whose CurrentFlag is set reports its name as
		/// transaction id, applies its value and descends, so the segment's source comes from the
		/// child.
		/// </summary>
		private void AdvanceCursor(Segment segment)
		{
			if (this.context.Cursor == null)
			{
				return;
			}
			while (!this.context.Cursor.FindMatch(segment))
			{
				checked
				{
					this.context.Cursor.ApplyOrSkip(this.errorHandler, this.segmentCount + 1, segment);
				}
				if (!this.context.Cursor.MoveToNextSibling())
				{
					if (this.context.Cursor.IsSequenceType())
					{
						this.NotifyEndOfDocument();
					}
					object parent = this.context.Cursor.GetParent();
					this.context.Cursor = parent as NodeCursor;
					if (this.context.Cursor == null)
					{
						return;
					}
				}
			}
			if (this.context.Cursor.CurrentFlag())
			{
				this.NotifyTransactionId(this.context.Cursor.CurrentName());
				this.context.Cursor.IncrementCount();
				checked
				{
					this.context.Cursor.ApplyValue(this.errorHandler, this.segmentCount + 1, this.context.Cursor.CurrentText());
				}
				object child = this.context.Cursor.Descend();
				this.context.Cursor = (NodeCursor)child;
			}
			segment.SetSource(this.context.Cursor.CurrentElement());
			this.context.Cursor.IncrementCount();
		}

		/// <summary>
		/// Handles one finished segment, whether it came from the header path or back through
		/// ReadSegment. After ResetNode the segment is numbered, then its tag is tested against the
		/// Match methods in a fixed order (first, sixth, second, fifth, third, fourth). Only the
		/// first matching branch runs, and a tag matching none is a body segment. Field validation
		/// runs for every segment, with ValidateWith added in strict mode.
		/// </summary>
		private void ProcessSegment(Segment segment)
		{
			if (segment == null)
			{
				return;
			}
			try
			{
				// ResetNode errors 1101, 1103 and 1104 are reported and processing continues, but
				// only while an error handler is set; without one they are rethrown like any other
				// code.
				this.format.ResetNode(segment);
			}
			catch (ConnectionException ex)
			{
				checked
				{
					if ((ex.ReadErrorCode() == 1101) && this.errorHandler != null)
					{
						this.errorHandler.ReportError(10, ConnectionException.GetExceptionText(ex), segment.GetPosition(), segment.GetTextBuffer(), "024", "8", "1", segment.GetFieldCount() + 1);
					}
					else if ((ex.ReadErrorCode() == 1103) && this.errorHandler != null)
					{
						this.errorHandler.ReportError(12, ConnectionException.GetExceptionText(ex), segment.GetPosition(), segment.GetTextBuffer(), "014", "8", "8", segment.GetFieldCount() + 1);
					}
					else if ((ex.ReadErrorCode() == 1104) && this.errorHandler != null)
					{
						this.errorHandler.ReportError(12, ConnectionException.GetExceptionText(ex), segment.GetPosition(), segment.GetTextBuffer(), "015", "8", "9", segment.GetFieldCount() + 1);
					}
					else
					{
						// Code 1102 is reported and the segment is still announced to the handler,
						// but the exception is rethrown afterwards. Any failure inside this
						// reporting is swallowed, so the original exception is the one that
						// escapes.
						if (ex.ReadErrorCode() == 1102)
						{
							try
							{
								if (this.errorHandler != null)
								{
									this.errorHandler.ReportError(10, ConnectionException.GetExceptionText(ex), segment.GetPosition(), segment.GetTextBuffer(), "022", "8", "1", segment.GetFieldCount() + 1);
								}
								this.NotifySegmentStart(segment);
							}
							catch (Exception)
							{
							}
						}
						throw ex;
					}
				}
			}
			// Positions are 1-based, so the first segment counted gets 1. Segments whose exception
			// was rethrown above are not counted and leave segmentText uncleared.
			this.segmentCount = checked(this.segmentCount + 1);
			segment.SetPosition(this.segmentCount);
			object tag = segment.GetTextBuffer();
			// A first-field segment opens the outer level: counter 2 is cleared and the format
			// writes its control number into interchangeControl for the later sixth-field check.
			if (this.format.MatchFirstField((string)tag))
			{
				this.NotifySegmentStart(segment);
				this.ResetCounter(2);
				this.interchangeControl.Reset();
				this.format.ProcessElement(segment, this.interchangeControl);
			}
			else if (this.format.MatchSixthField((string)tag))
			{
				// A sixth-field segment closes the outer level. Its field 0 must equal counter 2
				// (second-field segments seen since the first-field one) and its field 1 the
				// stored control number, reported at levels 3 and 4. The buffers are cleared and
				// parseState returns to 0, so the next characters are read as a new header.
				this.NotifyGroupStart(segment);
				this.CheckCount(3, segment, 2);
				this.CheckControlNumber(4, segment, this.interchangeControl.GetText());
				this.interchangeControl.Reset();
				this.groupControl.Reset();
				this.context.Buffer.Reset();
				this.parseState = 0;
			}
			else if (this.format.MatchSecondField((string)tag))
			{
				// Counter 1 restarts and counter 2 counts this segment, whose control number goes
				// into groupControl. When an error handler is set, a 1011 error from
				// ProcessComponent is reported with code "024" instead of ending the parse.
				this.NotifyTransactionStart(segment);
				this.ResetCounter(1);
				this.IncrementCounter(2);
				this.groupControl.Reset();
				try
				{
					this.format.ProcessComponent(segment, this.groupControl);
				}
				catch (ConnectionException ex)
				{
					if (ex.ReadErrorCode() == 1011 && this.errorHandler != null)
					{
						this.errorHandler.ReportError(10, ConnectionException.GetExceptionText(ex), segment.GetPosition(), segment.GetTextBuffer(), "024", "8", "1", checked(segment.GetFieldCount() + 1));
					}
					else
					{
						throw ex;
					}
				}
			}
			else if (this.format.MatchFifthField((string)tag))
			{
				// A fifth-field segment closes the middle level: field 0 is checked against
				// counter 1 (third-field segments since the last second-field one) and field 1
				// against groupControl.
				this.NotifyDetailStart(segment);
				this.CheckCount(2, segment, 1);
				this.CheckControlNumber(5, segment, this.groupControl.GetText());
			}
			else if (this.format.MatchThirdField((string)tag))
			{
				// A third-field segment starts a transaction: schema selection runs, counter 0
				// restarts and counts this header, and the format's control number is kept in
				// context.Buffer. When no second-field segment came before, counter 2 is raised
				// from 0 to 1.
				this.BeginTransaction(segment);
				if (this.context.Cursor != null)
				{
					// Giving the segment a source here makes ProcessPending skip AdvanceCursor for
					// it.
					segment.SetSource(this.context.Cursor.CurrentElement());
					this.context.Cursor.GetFrameworkLabel();
				}
				this.NotifyElementStart(segment);
				this.ResetCounter(0);
				this.IncrementCounter(1);
				this.IncrementCounter(0);
				this.context.Buffer.Reset();
				this.format.ProcessSubComponent(segment, this.context.Buffer);
				if (this.GetCounter(2) == 0)
				{
					this.IncrementCounter(2);
				}
			}
			else if (this.format.MatchFourthField((string)tag))
			{
				// Counter 0 includes both the header and this trailer: a header, three body
				// segments and the trailer give 5, which must equal field 0.
				this.NotifyElementEnd(segment);
				this.IncrementCounter(0);
				this.CheckCount(1, segment, 0);
				this.CheckControlNumber(6, segment, this.context.Buffer.GetText());
			}
			else
			{
				// A body segment is counted, forwarded to the handler's ReadSegment, and its text
				// is applied to the schema cursor when one exists.
				this.IncrementCounter(0);
				this.NotifyElement(segment);
				if (this.context.Cursor != null)
				{
					this.context.Cursor.ApplyValue(this.errorHandler, segment.GetPosition(), segment.GetTextBuffer());
				}
			}
			segment.ValidateFields(this.errorHandler);
			if (this.strict)
			{
				segment.ValidateWith(this.errorHandler);
			}
			this.segmentText.Reset();
		}

		/// <summary>
		/// context.Indexes holds three counters. Slot 0 counts segments of the current transaction,
		/// slot 1 third-field segments within the current second-field level, and slot 2
		/// second-field segments within the current first-field level.
		/// </summary>
		private void IncrementCounter(int index)
		{
			this.context.Indexes[index] = checked(this.context.Indexes[index] + 1);
		}

		private void ResetCounter(int index)
		{
			this.context.Indexes[index] = 0;
		}

		private int GetCounter(int index)
		{
			return this.context.Indexes[index];
		}

		/// <summary>
		/// Reads field 0 of the trailer as an integer. When it differs from the chosen counter, an
		/// error is reported at the given level with codes "000", "8", "7"; nothing is reported
		/// without an error handler.
		/// </summary>
		private void CheckCount(int level, Segment segment, int counter)
		{
			object field = segment.GetField(0);
			checked
			{
				int count = ((RecordCursor)field).GetCurrentInt();
				if (count != this.GetCounter(counter))
				{
					TextBuffer2 message = new TextBuffer2();
					message.Append(((RecordCursor)field).GetBuffer());
					message.Append(" has an invalid total count number. Actual count was ");
					message.v(this.GetCounter(counter));
					this.ReportSegmentError(level, segment, message.GetText(), "000", "8", "7");
				}
			}
		}

		/// <summary>
		/// Compares field 1 of the trailer with the control number stored from the matching opening
		/// segment. The check is skipped for type id 3 and for a type-2 converter whose inner
		/// handler has type id 3. Level 4 reports code "001", the others "000".
		/// </summary>
		private void CheckControlNumber(int level, Segment segment, string expected)
		{
			if (this.format.GetTypeId() == 3)
			{
				return;
			}
			if (this.format.GetTypeId() == 2)
			{
				EdiParserBase format = this.format;
				object inner = ((EdiXmlConverter)format).GetHandler();
				if (inner != null && ((EdiParserBase)inner).GetTypeId() == 3)
				{
					return;
				}
			}
			object field = segment.GetField(1);
			object value = ((RecordCursor)field).GetCurrentValue();
			// AreEqual treats a null expected value as matching only a null field value.
			if (!EdiHelpers.AreEqual(expected, value as string))
			{
				TextBuffer2 message = new TextBuffer2();
				message.Append(((RecordCursor)field).GetBuffer());
				message.Append(" has an invalid control number. Expected value was: ");
				message.Append(expected);
				this.ReportSegmentError(level, segment, message.GetText(), (level == 4) ? "001" : "000", "8", "7");
			}
		}

		private void ReportSegmentError(int level, Segment segment, string message, string code, string kind, string detail)
		{
			if (this.errorHandler != null)
			{
				this.errorHandler.ReportError(level, message, segment.GetPosition(), segment.GetTextBuffer(), code, kind, detail, 0);
			}
		}

		/// <summary>
		/// Each Notify method forwards to handler and does nothing while it is null.
		/// </summary>
		public void NotifySegmentStart(Segment segment)
		{
			if (this.handler != null)
			{
				this.handler.NotifySegmentStart(segment);
			}
		}

		public void NotifyGroupStart(Segment segment)
		{
			if (this.handler != null)
			{
				this.handler.NotifyGroupStart(segment);
			}
		}

		public void NotifyTransactionStart(Segment segment)
		{
			if (this.handler != null)
			{
				this.handler.NotifyTransactionStart(segment);
			}
		}

		public void NotifyDetailStart(Segment segment)
		{
			if (this.handler != null)
			{
				this.handler.NotifyDetailStart(segment);
			}
		}

		public void NotifyElementStart(Segment segment)
		{
			if (this.handler != null)
			{
				this.handler.NotifyElementStart(segment);
			}
		}

		public void NotifyElementEnd(Segment segment)
		{
			if (this.handler != null)
			{
				this.handler.NotifyElementEnd(segment);
			}
		}

		public void NotifyTransactionId(string id)
		{
			if (this.handler != null)
			{
				this.handler.NotifyTransactionId(id);
			}
		}

		public void NotifyEndOfDocument()
		{
			if (this.handler != null)
			{
				this.handler.NotifyEndOfDocument();
			}
		}

		public void NotifyElement(Segment segment)
		{
			if (this.handler != null)
			{
				this.handler.ReadSegment(segment);
			}
		}

		/// <summary>
		/// Segments delivered to this visitor method take the full ProcessSegment path, while
		/// NotifyElement forwards outward to the handler's ReadSegment.
		/// </summary>
		public void ReadSegment(Segment segment)
		{
			this.ProcessSegment(segment);
		}

		public void NotifySchemaValue(EdiParserBase format, string value)
		{
			if (this.handler != null)
			{
				this.handler.NotifySchemaValue(format, value);
			}
		}

		/// <summary>
		/// Anything the format returns that is not a SegmentRef, including nothing, gives the tree
		/// builder a null schema.
		/// </summary>
		public void LookupSegment(string name)
		{
			object node = this.format.FindSegment(name);
			if (node as SegmentRef != null)
			{
				this.treeBuilder.SetSchema((SegmentRef)node);
				return;
			}
			this.treeBuilder.SetSchema((SegmentRef)null);
		}

		/// <summary>
		/// Only segments without a source move the schema cursor; third-field segments with a
		/// cursor already got their source in ProcessSegment.
		/// </summary>
		public void ProcessPending(Segment segment)
		{
			if (segment.GetSource() == null)
			{
				this.AdvanceCursor(segment);
			}
		}
		/// <summary>
		/// parseState values: 0 collects header characters in HandleChar, and 1 passes characters
		/// to the tree builder.
		/// </summary>
		private const int StateHeader = 0;

		private const int StateBody = 1;

		private const char ByteOrderMark = '\ufeff';

		private const int CounterSegments = 0;

		private const int CounterTransactions = 1;

		private const int CounterGroups = 2;

		private TextBuffer2 segmentText;

		private int parseState;

		/// <summary>
		/// Number of segments ProcessSegment has counted since the last reset; each counted segment
		/// takes the new value as its position.
		/// </summary>
		private int segmentCount;

		/// <summary>
		/// Control number from the first-field segment, compared by the sixth-field trailer.
		/// </summary>
		private TextBuffer2 interchangeControl;

		/// <summary>
		/// Control number from the second-field segment, compared by the fifth-field trailer.
		/// </summary>
		private TextBuffer2 groupControl;

		private bool strict;

		private EdiParserBase format;

		private TreeBuilder treeBuilder;

		private IDetailSink errorHandler;

		private IPacketVisitor handler;

		/// <summary>
		/// Shared holder for header text, counters, schema definition, cursor, cursor factory, the
		/// trailer control-number buffer and the UNA and newline flags.
		/// </summary>
		private EbmsMessageHandler.ParserContext context;
	}
}
