/*
 * Represents one parsed segment: a tag text, an ordered list of RecordCursor fields and an
 * optional SegmentRef schema, held in owner, that supplies element definitions by position. Fields
 * are reached by 0-based index, while validation messages and error reports use 1-based field
 * numbers. The setters go through GetOrCreateField, which pads the list with empty fields bound to
 * the schema so that any index can be written. Format serializes the tag and fields using an
 * EdiDelimiters set. The Validate methods walk the fields against the schema and send numbered
 * errors to an IDetailSink.
 */
namespace QuadeRix
{
    internal sealed class Segment : NodeBase
	{
		/// <summary>
		/// Segment tag text; Format writes it first, and GetDisplayText falls back to it.
		/// </summary>
		private TextBuffer2 text;
		/// <summary>
		/// Position passed with every validation error; Load resets it to 0.
		/// </summary>
		private int position;
		public Segment() : base()
		{
			text = new TextBuffer2();
			items = new ElementList();
			buffer = new TextBuffer2();
			owner = null;
			position = 0;
		}

		/// <summary>
		/// Rebinds the segment to a new schema reference and clears all fields and the alternate
		/// buffer; the tag comes from source.GetTag(), or is reset when source is null.
		/// </summary>
		public void Load(SegmentRef source)
		{
			owner = source;
			position = 0;
			if (owner != null)
			{
				text.Set(owner.GetTag());
			}
			else
			{
				text.Reset();
			}
			items.Clear();
			buffer.Reset();
		}

		public ElementList GetLookupText()
		{
			return items;
		}
		public int GetPosition()
		{
			return position;
		}

		public void SetPosition(int value)
		{
			position = value;
		}
		public SegmentRef GetSource()
		{
			return owner;
		}
		/// <summary>
		/// Unlike Load, keeps the existing fields and passes each one the schema element at its
		/// index; a null source just detaches the schema and leaves the fields as they are.
		/// </summary>
		public void SetSource(SegmentRef source)
		{
			owner = source;
			if (owner == null)
			{
				return;
			}
			if (GetFieldCount() > 0)
			{
                int index;
                // Stops at the shorter of the two lists: with 5 fields and 3 schema elements, only
                // fields 0 to 2 are given a new schema.
                for (index = 0; index < GetFieldCount() && index < owner.GetElementCount(); index += 1)
				{
					((RecordCursor) GetField(index)).SetSchema(owner.FindElement(index));
				}
			}
		}

		/// <summary>
		/// Returns the parent's name only when the schema's parent exists and has kind 2; in every
		/// other case, including no schema, it returns an empty string.
		/// </summary>
		public string GetSegmentName()
		{
			if (owner != null)
			{
				ValidationSegment segment = (ValidationSegment) owner.GetParent();
				if (segment != null && segment.GetKind() == 2)
				{
					return segment.GetName();
				}
				return "";
			}
			return "";
		}
		/// <summary>
		/// Prefers the schema name so that messages name the element by its definition; without a
		/// schema the raw tag text is used.
		/// </summary>
		public string GetDisplayText()
		{
			if (owner != null)
			{
				return owner.GetName();
			}
			return GetTextBuffer();
		}

		public string GetTextBuffer()
		{
			return text.GetText();
		}

		public void SetTextBuffer(string value)
		{
			text.Set(value);
		}

		public string GetAltText()
		{
			return buffer.GetText();
		}

		public void SetAltText(string value)
		{
			buffer.Set(value);
		}

		/// <summary>
		/// Linear search by field name using EdiHelpers.AreEquivalent; returns the first match, or
		/// null if none matches.
		/// </summary>
		public RecordCursor FindField(string name)
		{
			int index;
			for (index = 0; index < items.GetCount(); index += 1)
			{
				RecordCursor field = (RecordCursor) items.GetItem(index);
				if (EdiHelpers.AreEquivalent(name, field.GetBuffer()))
				{
					return field;
				}
			}
			return null;
		}
		public RecordCursor GetField(int index)
		{
			return (RecordCursor) items.GetItem(index);
		}

		public int GetFieldCount()
		{
			return items.GetCount();
		}
		public RecordCursor GetLastField()
		{
			if (items.GetCount() > 0)
			{
				return (RecordCursor) items.GetItem(items.GetCount() - 1);
			}
			return null;
		}

		/// <summary>
		/// An out-of-range index counts as absent instead of throwing, and so does a field whose
		/// current value is null or empty.
		/// </summary>
		public bool IsFieldPresent(int index)
		{
			if (index >= 0 && index < GetFieldCount())
			{
				RecordCursor field = (RecordCursor) GetField(index);
				return !EdiHelpers.IsNullOrEmpty(field.GetCurrentAsString());
			}
			return false;
		}
		/// <summary>
		/// Appends to output instead of replacing its contents; an index outside the list throws
		/// the missing-element error.
		/// </summary>
		public void GetFieldValue(int index, TextBuffer2 output)
		{
			if (index >= 0 && index < GetFieldCount())
			{
				RecordCursor field = (RecordCursor) GetField(index);
				output.Append(field.GetCurrentAsString());
			}
			else
			{
				throw EdiHelpers.MissingElementError(GetDisplayText(), index);
			}
		}
		/// <summary>
		/// Converts the number to text through a TextBuffer2 and stores it like any other text, so
		/// it goes through the same checks as SetFieldText.
		/// </summary>
		public void SetFieldNumber(int index, int number)
		{
			TextBuffer2 value = new TextBuffer2();
			value.v(number);
			SetFieldText(index, value.GetText());
		}
		/// <summary>
		/// Creates the field if needed, padding earlier positions, then sets its current value;
		/// when HasContent is true for the field, the composite-element error is raised instead.
		/// </summary>
		public void SetFieldText(int index, string value)
		{
			RecordCursor field = GetOrCreateField(index);
			if (!(field == null))
			{

				if (!field.HasContent())
				{
					field.SetCurrentValue(value);
				}
				else
				{
					throw EdiHelpers.CompositeElementError(GetDisplayText(), index);
				}
			}
			else
			{
				throw EdiHelpers.MissingElementError(GetDisplayText(), index);
			}
		}
		/// <summary>
		/// Resolves the name against the schema's element list, so a schema must be bound; a name
		/// with no match gives index -1.
		/// </summary>
		public void SetFieldByName(string name, string value)
		{
			int index = FindFieldIndex(name);
			SetFieldText(index, value);
		}
		public void GetComponentValue(int index, int componentIndex, TextBuffer2 output)
		{
			if (index >= 0 && index < GetFieldCount())
			{
				RecordCursor field = GetField(index);
				output.Append(field.GetValueAt(componentIndex));
			}
			else
			{
				throw EdiHelpers.MissingElementError(GetDisplayText(), index);
			}
		}
		/// <summary>
		/// The reverse of SetFieldText's check: a field that has a schema but for which HasContent
		/// is false raises the simple-element error, while a field with no schema skips this check.
		/// </summary>
		public void SetComponentText(int index, int componentIndex, string value)
		{
			RecordCursor field = GetOrCreateField(index);
			if (field != null)
			{
				if (field.GetSchema() != null && !field.HasContent())
				{
					throw EdiHelpers.SimpleElementError(GetDisplayText(), index);
				}
				field.SetValueAt(componentIndex, value);
			}
			else
			{
				throw EdiHelpers.MissingElementError(GetDisplayText(), index);
			}
		}
		/// <summary>
		/// Unlike SetComponentText, this does not run the simple-element check before setting the
		/// component by name.
		/// </summary>
		public void SetComponentByName(string name, string componentName, string value)
		{
			int index = FindFieldIndex(name);
			RecordCursor field = GetOrCreateField(index);
			if (field != null)
			{
				field.SetValueByName(componentName, value);
			}
			else
			{
				throw EdiHelpers.MissingElementError(GetDisplayText(), index);
			}
		}
		/// <summary>
		/// Returns the schema element for the 0-based index, or null when no schema is bound.
		/// </summary>
		public ElementBase GetElement(int index)
		{
			if (owner == null)
			{
				return null;
			}
			return owner.FindElement(index);
		}

		/// <summary>
		/// A field with no name gets one from EdiHelpers.AppendTwoDigitField, built from the
		/// segment tag and the field's 1-based position before it is added; with two fields already
		/// present, the new one is numbered 3.
		/// </summary>
		public void AddField(RecordCursor field)
		{
			if (EdiHelpers.IsNullOrEmpty(field.GetBuffer()))
			{
                TextBuffer2 name;
                name = new TextBuffer2();
				EdiHelpers.AppendTwoDigitField(GetTextBuffer(), GetFieldCount() + 1, name);
				field.SetBuffer(name.GetText());
			}
			items.Add(field);
		}
		/// <summary>
		/// Adds the value to the last field and does nothing when the list is empty; ClearLastField
		/// and FormatLastField follow the same rule.
		/// </summary>
		public void AddToLastField(ValueCursor value)
		{
			if (items.GetCount() > 0)
			{
				RecordCursor field = (RecordCursor) items.GetItem(items.GetCount() - 1);
				field.AppendField(value);
			}
		}

		public void ClearLastField()
		{
			if (items.GetCount() > 0)
			{
				RecordCursor field = (RecordCursor) items.GetItem(items.GetCount() - 1);
				field.AddEmptyRepeat();
			}
		}
		/// <summary>
		/// Serializes the last field with the delimiters and stores that text back as the field's
		/// own current value.
		/// </summary>
		public void FormatLastField(EdiDelimiters delimiters)
		{
            RecordCursor field;
            TextBuffer2 output;
            if (items.GetCount() > 0)
			{
				field = (RecordCursor) items.GetItem(items.GetCount() - 1);
				output = new TextBuffer2();
				field.WriteTo(delimiters, output);
				field.SetCurrentValue(output.GetText());
			}
		}
		/// <summary>
		/// Format moves each field's repeat index while writing; this puts every field back to
		/// repeat 0.
		/// </summary>
		public void ResetFields()
		{
			int index;
			for (index = 0; index < GetFieldCount(); index += 1)
			{
				RecordCursor field = GetField(index);
				field.SetRepeatIndex(0);
			}
		}

		/// <summary>
		/// Forces the field at index to exist, padding earlier positions, and throws only when
		/// creation yields no field.
		/// </summary>
		public void RequireField(int index)
		{
			if (GetOrCreateField(index) == null)
			{
				throw EdiHelpers.MissingElementError(GetDisplayText(), index);
			}
		}
		/// <summary>
		/// A name counts as supported only when a field with that name exists and its value is not
		/// empty; the first field with a matching name decides.
		/// </summary>
		public override bool IsSupported(string name)
		{
			int index;
			for (index = 0; index < items.GetCount(); index += 1)
			{
				RecordCursor field = (RecordCursor) items.GetItem(index);
				if (EdiHelpers.AreEquivalent(name, field.GetBuffer()))
				{
					return !field.IsEmptyValue();
				}
			}
			return false;
		}
		public override string ToString()
		{
			return GetDisplayText();
		}

		/// <summary>
		/// Output is the tag, then each field preceded by a separator, with its repeats joined by
		/// the segment terminator character, and finally the terminator from GetLookupText when
		/// that is non-zero.
		/// </summary>
		public void Format(EdiDelimiters delimiters, TextBuffer2 output)
		{
			RecordCursor field;
			output.Append(GetTextBuffer());
			int index;
			for (index = 0; index < GetFieldCount(); index += 1)
			{
				// The first field uses the sub separator when one is set (non-zero); every other
				// field, and the first one when no sub separator is set, uses the component
				// separator.
				if (index != 0 || delimiters.GetSubSeparator() == 0)
				{
					output.Append(delimiters.GetComponentSeparator());
				}
				else
				{
					output.Append(delimiters.GetSubSeparator());
				}
				field = GetField(index);
				if (field != null)
				{
					int repeat;
					// Each repeat is selected with SetRepeatIndex before WriteTo, so the field
					// ends on its last repeat; three repeats write R0, separator, R1, separator,
					// R2, with none after the last.
					for (repeat = 0; repeat < field.GetFrameworkLabel(); repeat += 1)
					{
						field.SetRepeatIndex(repeat);
						field.WriteTo(delimiters, output);
						if (repeat < field.GetFrameworkLabel() - 1)
						{
							output.Append(delimiters.GetSegmentTerminator());
						}
					}
				}
			}
            char terminator = delimiters.GetLookupText();
            if (terminator != 0)
            {
                output.Append(terminator);
            }
		}

		/// <summary>
		/// Uses the bound schema; with no schema or no sink nothing is reported. Each field
		/// validates itself under its 1-based number, and then at most one missing element is
		/// checked: the schema element just past the last field.
		/// </summary>
		public void ValidateFields(IDetailSink sink)
		{
        
            RecordCursor field;
            ElementBase element;
            TextBuffer2 message;
			if (owner == null || sink == null)
			{
				return;
			}
			int index;
			for (index = 0; index < GetFieldCount(); index += 1)
			{
				field = GetField(index);
				field.WriteFields(this, index + 1, sink);
			}
			// Example: 3 fields and 5 schema elements check only element index 3 and report it as
			// field 4; element index 4 is not checked here.
			if (owner.GetElementCount() > GetFieldCount())
			{
				element = owner.FindElement(GetFieldCount());
				// An element for which IsEmpty is false is reported as required and missing, with
				// error 10.
				if (!element.IsEmpty())
				{
					message = new TextBuffer2();
					message.Set("Data Element ");
					message.Append(element.GetName());
					message.Append(" is required, but it's missing.");
					sink.ReportError(10, message.GetText(), GetPosition(), GetTextBuffer(), "000", "8", "1", GetFieldCount() + 1);
				}
			}

		}
		/// <summary>
		/// Same checks as ValidateFields, but against the given source instead of the bound schema;
		/// each field is paired with the source element at its index.
		/// </summary>
		public void ValidateAgainst(SegmentRef source, IDetailSink sink)
		{
			int index;
			if (source == null || sink == null)
			{
				return;
			}
			for (index = 0; index < GetFieldCount(); index += 1)
			{
				RecordCursor field = GetField(index);
				field.WriteFieldsWithSchema(source.FindElement(index), index + 1, this, sink);
			}
			if (source.GetElementCount() > GetFieldCount())
			{
				ElementBase element = source.FindElement(GetFieldCount());
				if (!element.IsEmpty())
				{
					TextBuffer2 message = new TextBuffer2();
					message.Set("Data Element ");
					message.Append(element.GetName());
					message.Append(" is required, but it's missing.");
					sink.ReportError(10, message.GetText(), GetPosition(), GetTextBuffer(), "000", "8", "1", GetFieldCount() + 1);
				}
			}
		}
		/// <summary>
		/// Runs the schema's own rules on the whole segment first, then checks each field's repeats
		/// under its 1-based number.
		/// </summary>
		public void ValidateWith(IDetailSink sink)
		{
			if (owner == null || sink == null)
			{
				return;
			}
			owner.ValidateRules(this, GetPosition(), GetTextBuffer(), 0, sink);
			int index;
			for (index = 0; index < GetFieldCount(); index += 1)
			{
				RecordCursor field = GetField(index);
				field.ValidateRepeats(GetPosition(), GetTextBuffer(), index + 1, sink);
			}
		}
		/// <summary>
		/// Checks the components of one composite field; nothing happens when any input is null or
		/// the composite's GetOsMajorVersion is false. Each value is checked against the child at
		/// the same index, and extra values are reported with error 0. Only the first child without
		/// a value is checked for being required.
		/// </summary>
		public static void ValidateComposite(Segment segment, IDetailSink sink, SequenceElement composite, int fieldNumber, RecordList values)
		{
			ValueCursor value = null;
            TextBuffer2 message;
            SchemaFacet component;
			if (composite == null || sink == null || values == null || !composite.GetOsMajorVersion())
			{
				return;
			}
            // An IsEmpty composite is skipped when it has no values, or when the first value's
            // GetLookupText is true; otherwise its components are still checked.
            if (composite.IsEmpty())
            {
                if (values.GetCount() > 0)
                {
                    value = values.GetAt(0);
                    if (value.GetLookupText())
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            message = new TextBuffer2();
			int index;
			for (index = 0; index < values.GetCount(); index += 1)
			{
				value = values.GetAt(index);
				component = (SchemaFacet) composite.GetChild(index);
				if (component != null)
				{
					ValidateElement(segment, sink, component, value.GetValue(), fieldNumber, index + 1);
				}
				else
				{
					message.Reset();
					message.Set("Component at");
					// The index written into this message is 0-based, while fieldNumber stays the
					// 1-based field position.
					message.v(index);
					message.Append(" is not required, but is present.");
					sink.ReportError(0, message.GetText(), segment.GetPosition(), segment.GetTextBuffer(), "000", "8", "13", fieldNumber);
				}
			}
			// Example: a composite with 4 children and 2 values checks only child index 2; the
			// children after it are not reported.
			if (composite.GetChildCount() > values.GetCount())
			{
				component = (SchemaFacet) composite.GetChild(values.GetCount());
				if (!component.IsEmpty())
				{
					message.Reset();
					message.Set("Component");
					message.Append(component.GetName());
					message.Append(" is required, but it's missing.");
					sink.ReportError(13, message.GetText(), segment.GetPosition(), segment.GetTextBuffer(), "000", "8", "1", fieldNumber);
				}
			}
		}
		/// <summary>
		/// Runs two independent checks that can both report: length against the facet's range, then
		/// membership through ContainsItem.
		/// </summary>
		public static void ValidateElement(Segment segment, IDetailSink sink, SchemaFacet facet, string value, int fieldNumber, int componentNumber)
		{
			TextBuffer2 message, valueBuffer;
			if (sink == null || facet == null)
			{
				return;
			}
			message = new TextBuffer2();
			valueBuffer = new TextBuffer2();
			valueBuffer.Set(value);
			if (!IsLengthInRange(valueBuffer, facet.GetItemCount(), facet.GetFlagIndex(), facet.IsEmpty()))
			{
				message.Set("Value for field ");
				message.Append(facet.GetName());
				message.Append(" has length (");
				message.v(valueBuffer.GetLength());
				message.Append(") outside of range [");
				message.v(facet.GetItemCount());
				message.Append(",");
				message.v(facet.GetFlagIndex());
				message.Append("].");
				// The last code tells a value that is too short ("4") from one that is too long
				// ("5"), by comparing the length with the minimum from GetItemCount.
				sink.ReportError(11, message.GetText(), segment.GetPosition(), segment.GetTextBuffer(), "000", "8", valueBuffer.GetLength() < facet.GetItemCount() ? "4" : "5", fieldNumber);
			}
			if (!facet.ContainsItem(value))
			{
				message.Reset();
				message.Set("Value for field ");
				message.Append(facet.GetName());
				message.Append(" has value (");
				message.Append(value);
				message.Append(") not included in enumeration.");
				sink.ReportError(12, message.GetText(), segment.GetPosition(), segment.GetTextBuffer(), "000", "8", "7", fieldNumber);
			}
		}
		/// <summary>
		/// Empty optional values always pass, and a maxLength of 0 or less means no upper limit.
		/// With min 2 and max 5: "ABC" passes, "A" fails, "ABCDEF" fails, and "" fails unless
		/// optional.
		/// </summary>
		private static bool IsLengthInRange(TextBuffer2 value, int minLength, int maxLength, bool optional)
		{
			if (value.GetLength() <= 0 && optional)
			{
				return true;
			}
			if (value.GetLength() < minLength)
			{
				return false;
			}
			if (maxLength > 0 && value.GetLength() > maxLength)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Searches the schema elements by exact name through EdiHelpers.AreEqual and returns -1
		/// when none matches; owner must be non-null.
		/// </summary>
		private int FindFieldIndex(string name)
		{
			int index;
			for (index = 0; index < owner.GetElementCount(); index += 1)
			{
				ElementBase element = owner.FindElement(index);
				if (EdiHelpers.AreEqual(element.GetName(), name))
				{
					return index;
				}
			}
			return -1;
		}
		/// <summary>
		/// Returns the field at index, creating it when it is missing. Past the end, every gap is
		/// filled with an empty field given its schema element: with 2 fields and index 4, fillers
		/// go to 2 and 3 and the new field to 4. A null slot inside the list gets the new field
		/// inserted before it.
		/// </summary>
		private RecordCursor GetOrCreateField(int index)
		{
			int count = items.GetCount();
			RecordCursor field = null;
			if (index < count)
			{
				field = (RecordCursor) items.GetItem(index);
			}
			if (field == null)
			{
				RecordCursor created = new RecordCursor();
				ApplySchema(index, created);
				if (index < count)
				{
					items.InsertBefore(created, index);
				}
				else
				{
					if (index >= count)
					{
						int fill;
						for (fill = count; fill < index; fill += 1)
						{
							RecordCursor filler = new RecordCursor();
							ApplySchema(fill, filler);
							items.Add(filler);
						}
						items.Add(created);
					}
				}
				// Reads back from the list so that the returned field is the one now at index.
				field = (RecordCursor) items.GetItem(index);
			}
			return field;
		}
		/// <summary>
		/// Passes the schema element at the same index to the field's Validate; with no schema,
		/// nothing is passed.
		/// </summary>
		private void ApplySchema(int index, RecordCursor field)
		{
			ElementBase element;
			if (owner != null)
			{
				element = owner.FindElement(index);
				field.Validate(element);
			}
		}

	}
}
