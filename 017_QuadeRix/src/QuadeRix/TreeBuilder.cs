using System.Text;

namespace QuadeRix
{
	/// <summary>
	/// Builds segments from the characters of an EDI body. The delimiters come from SetDelimiters: IsRecordEnd
	/// ends a segment, GetComponentSeparator separates the data elements (GetSubSeparator the tag
	/// from the first one), GetElementSeparator the components, GetSegmentTerminator the repeats,
	/// and GetRepetitionSeparator is the release character that takes the next character as it is.
	/// Once a tag is read, the visitor is asked for its schema (LookupSegment, answered through SetSchema)
	/// and places it (ProcessPending); each finished segment goes to ReadSegment. Without a visitor
	/// the schema is the one given to SetSchema, and the last segment is kept for GetResult.
	/// </summary>
	internal sealed class TreeBuilder : EdiNodeBase
	{
		private IPacketVisitor visitor;
		private EdiDelimiters delimiters = new EdiDelimiters();
		private SegmentRef schema;
		private Segment current;
		private Segment result;
		private RecordCursor field;
		private StringBuilder text = new StringBuilder();
		private bool released;
		private bool composite;
		private StringBuilder xml = new StringBuilder();
		private int xmlDepth;
		private bool xmlHeader;

		public void SetVisitor(IPacketVisitor value)
		{
			visitor = value;
		}

		/// <summary>The last segment built.</summary>
		public Segment GetResult()
		{
			return result;
		}

		/// <summary>Starts over: no delimiters, schema, pending characters or result.</summary>
		public void Reset()
		{
			DropSegment();
			delimiters = new EdiDelimiters();
			xml.Length = 0;
			xmlDepth = 0;
			xmlHeader = false;
		}

		/// <summary>The schema of the segment being read (null: none).</summary>
		public void SetSchema(SegmentRef value)
		{
			schema = value;
			if (current != null && value != null)
			{
				current.SetSource(value);
			}
		}

		/// <summary>Drops a segment half read and the last result.</summary>
		public void DropSegment()
		{
			current = null;
			result = null;
			field = null;
			text.Length = 0;
			released = false;
			composite = false;
		}

		public void SetDelimiters(EdiDelimiters value)
		{
			delimiters = value;
		}

		public void AddData(TextBuffer2 data)
		{
			for (int i = 0; i < data.GetLength(); i++)
			{
				AddChar(data.CharAt(i));
			}
		}

		/// <summary>Ends the input: a segment without its terminator is finished as it is.</summary>
		public void EndInput()
		{
			if (current != null || text.Length > 0)
			{
				EndSegment();
			}
		}

		public void AddChar(char c)
		{
			if (released)
			{
				released = false;
				text.Append(c);
				return;
			}
			if (current == null && text.Length == 0 && (delimiters.IsRecordEnd(c) || c == '\r' || c == '\n'))
			{
				// Line breaks and empty segments between segments.
				return;
			}
			if (c != '\0' && c == delimiters.GetRepetitionSeparator())
			{
				released = true;
			}
			else if (delimiters.IsRecordEnd(c))
			{
				EndSegment();
			}
			else if (current == null)
			{
				if (c != '\0' && (c == delimiters.GetComponentSeparator() || c == delimiters.GetSubSeparator()))
				{
					BeginSegment();
					NewField();
				}
				else
				{
					text.Append(c);
				}
			}
			else if (c != '\0' && c == delimiters.GetComponentSeparator())
			{
				EndElement();
			}
			else if (c != '\0' && c == delimiters.GetElementSeparator())
			{
				EndComponent();
			}
			else if (c != '\0' && c == delimiters.GetSegmentTerminator())
			{
				EndValue();
				field.AddEmptyRepeat();
			}
			else
			{
				text.Append(c);
			}
		}

		private void BeginSegment()
		{
			current = new Segment();
			current.SetTextBuffer(text.ToString().Trim());
			text.Length = 0;
			if (visitor != null)
			{
				schema = null;
				visitor.LookupSegment(current.GetTextBuffer());
				visitor.ProcessPending(current);
			}
			else if (schema != null)
			{
				current.SetSource(schema);
			}
		}

		private void NewField()
		{
			field = new RecordCursor();
			field.Validate(current.GetElement(current.GetFieldCount()));
			current.AddField(field);
			composite = false;
		}

		private void EndComponent()
		{
			ValueCursor value = new ValueCursor();
			value.SetValue(text.ToString());
			text.Length = 0;
			field.AppendField(value);
			composite = true;
		}

		/// <summary>Ends the value of the current repeat: the last component, or the simple value.</summary>
		private void EndValue()
		{
			// A lone value of an element the schema gives as composite is its first component.
			if (composite || (text.Length > 0 && field.GetSchema() != null && field.GetSchema().GetOsMajorVersion()))
			{
				EndComponent();
			}
			else
			{
				field.SetCurrentValue(text.ToString());
				text.Length = 0;
			}
			composite = false;
		}

		private void EndElement()
		{
			EndValue();
			NewField();
		}

		private void EndSegment()
		{
			if (current == null)
			{
				// A segment of a tag alone.
				BeginSegment();
			}
			else
			{
				EndValue();
			}
			Segment segment = current;
			current = null;
			field = null;
			released = false;
			result = segment;
			if (visitor != null)
			{
				visitor.ReadSegment(segment);
			}
		}

		/// <summary>
		/// Reads an XML body: the characters are gathered until a unit is complete (an element, the
		/// start of an interchange, group or transaction set up to its Meta element, a loop's start
		/// tag, or an end tag left open), which the converter turns into a segment.
		/// </summary>
		public void AddXmlChar(char c, EdiXmlConverter converter)
		{
			if (xml.Length == 0 && c != '<')
			{
				return;
			}
			xml.Append(c);
			if (c != '>')
			{
				return;
			}
			string unit = xml.ToString();
			int start = unit.LastIndexOf('<');
			string tag = unit.Substring(start);
			if (tag.StartsWith("<?") || tag.StartsWith("<!"))
			{
				if (xmlDepth == 0 && start == 0)
				{
					xml.Length = 0;
				}
				return;
			}
			bool done = false;
			if (tag.StartsWith("</"))
			{
				xmlDepth--;
				done = xmlDepth < 0 || xmlDepth == 0 || (xmlHeader && xmlDepth == 1 && tag.StartsWith("</Meta"));
			}
			else if (!tag.EndsWith("/>"))
			{
				xmlDepth++;
				if (xmlDepth == 1)
				{
					xmlHeader = tag.StartsWith("<Interchange") || tag.StartsWith("<FunctionalGroup") || tag.Contains("TransactionSet");
					done = tag.Contains("\"Loop\"");
				}
			}
			else
			{
				done = xmlDepth == 0;
			}
			if (!done)
			{
				return;
			}
			xml.Length = 0;
			xmlDepth = 0;
			xmlHeader = false;
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Set(unit);
			Segment segment = converter.ParseNode(buffer, new TextBuffer2());
			if (segment == null)
			{
				return;
			}
			current = segment;
			if (visitor != null)
			{
				visitor.LookupSegment(segment.GetTextBuffer());
				visitor.ProcessPending(segment);
			}
			current = null;
			result = segment;
			if (visitor != null)
			{
				visitor.ReadSegment(segment);
			}
		}
	}
}
