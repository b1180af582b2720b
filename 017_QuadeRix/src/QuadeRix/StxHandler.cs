namespace QuadeRix
{
	/// <summary>
	/// The TRADACOMS syntax (format type 3): a transmission STX ... END holds optional batches
	/// BAT ... EOB, which hold messages MHD ... MTR. Segments are "TAG=element+element'", with
	/// ':' between components and '?' as the release character. The trailers carry only counts.
	/// </summary>
	internal sealed class StxHandler : EdiParserBase
	{
		private const int ReferenceIndex = 4;
		private TreeBuilder envelope;
		private SegmentRef stx;
		private SegmentRef bat;
		private SegmentRef eob;
		private SegmentRef end;

		public StxHandler()
		{
			envelope = new TreeBuilder();
			stx = new SegmentRef();
			bat = new SegmentRef();
			eob = new SegmentRef();
			end = new SegmentRef();
			envelope.SetVisitor((IPacketVisitor)null);
			tokens.q("STX");
			tokens.q("BAT");
			tokens.q("MHD");
			tokens.q("MTR");
			tokens.q("EOB");
			tokens.q("END");
			DefineSegments();
		}

		public override void ResetParser()
		{
			base.ResetParser();
			envelope.SetVisitor((IPacketVisitor)null);
		}

		public override void ResetState()
		{
			base.ResetState();
			envelope.Reset();
		}

		public override int GetTypeId()
		{
			return 3;
		}

		/// <summary>
		/// Under EdiDelimiters' names: '+' between elements, ':' between components, '\'' ends a
		/// segment, '?' releases, no repetition, and '=' after the tag.
		/// </summary>
		public override void LoadDelimiters(EdiDelimiters format)
		{
			format.SetComponentSeparator('+');
			format.SetElementSeparator(':');
			format.SetReleaseChar('\'');
			format.SetRepetitionSeparator('?');
			format.SetSegmentTerminator('\0');
			format.SetSubSeparator('=');
		}

		// The transmission reference (STX5).
		public override void ProcessElement(Segment segment, TextBuffer2 output)
		{
			segment.GetFieldValue(ReferenceIndex, output);
		}

		// The batch reference (BAT1).
		public override void ProcessComponent(Segment segment, TextBuffer2 output)
		{
			segment.GetFieldValue(0, output);
		}

		// The message reference (MHD1).
		public override void ProcessSubComponent(Segment segment, TextBuffer2 output)
		{
			segment.GetFieldValue(0, output);
		}

		// The message type (first component of MHD2).
		public override void ProcessHeader(Segment segment, TextBuffer2 output)
		{
			RecordCursor field = (RecordCursor)segment.GetField(1);
			if (field.GetElementCount() > 0)
			{
				output.Append(((ValueCursor)field.GetFieldAt(0)).GetValue());
			}
			else
			{
				output.Append(field.GetCurrentAsString());
			}
		}

		/// <summary>The trailers hold no reference, so the end events report none.</summary>
		public override string GetNodeText(Segment segment)
		{
			return "";
		}

		// Keeps the message type version (second component of MHD2) for a message written later.
		public override void ResetNode(Segment segment)
		{
			if (!EdiHelpers.AreEqual(segment.GetTextBuffer(), "MHD"))
			{
				return;
			}
			RecordCursor field = (RecordCursor)segment.GetField(1);
			if (field.GetElementCount() >= 2)
			{
				SetBufferText(((ValueCursor)field.GetFieldAt(1)).GetValue());
			}
		}

		public override SegmentRef FindSegment(string name)
		{
			if (EdiHelpers.AreEqual(name, "STX"))
			{
				return stx;
			}
			if (EdiHelpers.AreEqual(name, "BAT"))
			{
				return bat;
			}
			if (EdiHelpers.AreEqual(name, "EOB"))
			{
				return eob;
			}
			if (EdiHelpers.AreEqual(name, "END"))
			{
				return end;
			}
			return null;
		}

		public override Segment CreateNode(TextBuffer2 reader)
		{
			if (!reader.dE("STX"))
			{
				throw new ConnectionException(1099, "Could not locate STX segment. Make sure the Encoding set matches the document encoding.");
			}
			envelope.DropSegment();
			EdiDelimiters delimiters = new EdiDelimiters();
			CopyDelimitersTo(delimiters);
			envelope.SetDelimiters(delimiters);
			envelope.SetSchema(FindSegment("STX"));
			envelope.AddData(reader);
			envelope.EndInput();
			return envelope.GetResult() as Segment;
		}

		/// <summary>TRADACOMS has no service string advice, so nothing goes before STX.</summary>
		public override void AppendBuffer(TextBuffer2 format)
		{
			format.Reset();
		}

		public override void ValidateNode(Segment segment)
		{
			segment.Load(FindSegment("STX"));
		}

		public override void FinishNode(Segment segment)
		{
			segment.Load(FindSegment("BAT"));
		}

		public override void ApplyRule(EdiWriter2 rule, string messageType, Segment segment)
		{
			if (rule != null)
			{
				segment.Load((SegmentRef)rule.GetFirstSegment(0));
			}
			else
			{
				segment.SetTextBuffer("MHD");
			}
			segment.SetComponentText(1, 0, messageType);
			if (GetBufferText().Length > 0)
			{
				segment.SetComponentText(1, 1, GetBufferText());
			}
		}

		// END, EOB and MTR take only their count, which the writer sets.
		public override void AssignElement(Segment source, Segment target)
		{
			target.Load(FindSegment("END"));
		}

		public override void AssignComponent(Segment source, Segment target)
		{
			target.Load(FindSegment("EOB"));
		}

		public override void ResolveRule(EdiWriter2 rule, Segment source, Segment target)
		{
			SegmentRef usage = rule == null ? null : (SegmentRef)rule.y("MTR");
			if (usage != null)
			{
				target.Load(usage);
			}
			else
			{
				target.SetTextBuffer("MTR");
			}
		}

		public override void ClosePending(Segment segment)
		{
			int index;
			if (MatchFirstField(segment.GetTextBuffer()))
			{
				index = ReferenceIndex;
			}
			else if (MatchSecondField(segment.GetTextBuffer()) || MatchThirdField(segment.GetTextBuffer()))
			{
				index = 0;
			}
			else
			{
				return;
			}
			if (!segment.IsFieldPresent(index))
			{
				throw EdiHelpers.MissingFieldValue(segment.GetDisplayText(), "Reference");
			}
		}

		private void DefineSegments()
		{
			SequenceElement composite;
			stx.SetName("STX");
			stx.SetTag("STX");
			stx.AddComposite("STX1", false, "SYNTAX RULES IDENTIFIER");
			composite = (SequenceElement)stx.GetElement(0);
			composite.AddNamedElement(1, 1, 4, false, "Syntax rules identifier");
			composite.AddNamedElement(4, 1, 1, false, "Syntax rules version");
			stx.AddComposite("STX2", false, "TRANSMISSION SENDER");
			composite = (SequenceElement)stx.GetElement(1);
			composite.AddNamedElement(3, 1, 14, true, "Transmission sender code");
			composite.AddNamedElement(3, 1, 35, true, "Transmission sender name");
			stx.AddComposite("STX3", false, "TRANSMISSION RECIPIENT");
			composite = (SequenceElement)stx.GetElement(2);
			composite.AddNamedElement(3, 1, 14, true, "Transmission recipient code");
			composite.AddNamedElement(3, 1, 35, true, "Transmission recipient name");
			stx.AddComposite("STX4", false, "DATE AND TIME OF TRANSMISSION");
			composite = (SequenceElement)stx.GetElement(3);
			composite.AddNamedElement(5, 6, 6, false, "Date");
			composite.AddNamedElement(6, 6, 6, true, "Time");
			stx.AddSimpleElement("STX5", 3, 1, 14, false, "Sender's transmission reference");
			stx.AddSimpleElement("STX6", 3, 1, 14, true, "Recipient's transmission reference");
			stx.AddSimpleElement("STX7", 3, 1, 14, true, "Application reference");
			stx.AddSimpleElement("STX8", 1, 1, 1, true, "Transmission priority code");
			bat.SetName("BAT");
			bat.SetTag("BAT");
			bat.AddSimpleElement("BAT1", 3, 1, 14, false, "Batch reference");
			eob.SetName("EOB");
			eob.SetTag("EOB");
			eob.AddSimpleElement("EOB1", 4, 1, 5, false, "Number of messages in batch");
			end.SetName("END");
			end.SetTag("END");
			end.AddSimpleElement("END1", 4, 1, 5, false, "Number of messages in transmission");
		}
	}
}
