/*
 * Holds one field of a parsed record, which may repeat and may be split into components, and can
 * write it back out or check it against a schema. Each repeat has two parallel entries: a simple
 * text value in state.RequestInfo and a list of component cursors in state.Connection.
 * state.Length picks the active repeat, state.StartIndex counts the repeats, and state.Settings
 * holds the schema. Most getters and setters work only on the active repeat, so the validation
 * loops step through the repeats with SetRepeatIndex and reset it to 0 when they finish.
 */
using System;
using System.Collections;
using MelmeTro.AppOps;

namespace QuadeRix
{
	internal sealed class RecordCursor : NodeBase
	{
		/// <summary>
		/// Position of the current component within the active repeat; SetPosition and the
		/// per-field getters use it, and SetRepeatIndex resets it to 0.
		/// </summary>
		private int currentIndex;
		private CreateAllowedIP.AllowedIpState state;

		public RecordCursor() : base()
		{
			// Starts with one repeat holding an empty value: StartIndex (the repeat count) is 1
			// and Length (the active repeat) is 0.
			state = new CreateAllowedIP.AllowedIpState();
			base.children = new TextBuffer2();
			state.RequestInfo = new StringList();
			state.Connection = new ElementList();
			state.Settings = null;
			currentIndex = 0;
			state.StartIndex = 1;
			state.Length = 0;
			RecordList firstRepeat = new RecordList();
			SessionHandler.CollectState<ArrayList, object>(state.Connection, firstRepeat, 885, 784);
			state.RequestInfo.Add("");
		}

		public void Validate(ElementBase schema)
		{
			ValidateAgainst(schema, "");
		}

		public void ValidateAgainst(ElementBase schema, string value)
		{
			// Resets the cursor to a single repeat whose value is the given text, and names the
			// buffer after the schema, or clears it when there is no schema.
			currentIndex = 0;
			state.StartIndex = 1;
			state.Length = 0;
			state.Settings = schema;
			if (state.Settings != null)
			{
				base.children.SetText(state.Settings.GetName());
			}
			else
			{
				base.children.Clear();
			}
			RecordList firstRepeat = new RecordList();
			state.RequestInfo.Clear();
			ListClearer.ClearList<ArrayList>(state.Connection, '\u0335', '\u0366');
			SessionHandler.CollectState<ArrayList, object>(state.Connection, firstRepeat, 245, 144);
			state.RequestInfo.Add(value);
		}

		public string GetBuffer()
		{
			return base.children.GetText();
		}

		public void SetBuffer(string value)
		{
			base.children.SetText(value);
		}

		public RecordList GetNodes()
		{
			// Returns the component list of the active repeat, so every component accessor follows
			// the current SetRepeatIndex choice.
			return (RecordList)state.Connection.GetItem(GetRepeatIndex());
		}

		public string GetCurrentValue()
		{
			return state.RequestInfo.Get(GetRepeatIndex());
		}

		public void SetCurrentValue(string value)
		{
			if (value == null)
			{
				value = "";
			}
			state.RequestInfo.SetAt(GetRepeatIndex(), value);
		}

		public char GetCurrentChar()
		{
			// Reads the first character of the active repeat's value, or '\0' when the value is
			// empty.
			TextBuffer2 text = new TextBuffer2();
			text.SetText(GetCurrentValue());
			char retval;
			if (text.GetLength() > 0)
			{
				retval = text.CharAt(0);
			}
			else
			{
				retval = '\0';
			}
			return retval;
		}

		public int GetCurrentInt()
		{
			return EdiHelpers.ToInt(GetCurrentValue());
		}

		public string GetCurrentAsString()
		{
			return GetCurrentValue();
		}

		public string GetValueAt(int index)
		{
			// Only an upper bound is checked here; GetFieldAt returns null for indexes past the
			// end of the list.
			if (index >= GetElementCount())
			{
				throw EdiHelpers.MissingComponent(GetBuffer(), index);
			}
			ValueCursor field = GetFieldAt(index);
			return field.GetValue();
		}

		public void SetValueAt(int index, string value)
		{
			// With no schema the limit from GetMaxFieldCount is effectively unbounded; with a
			// schema it is the schema's child count.
			if ((index < 0) || (index >= GetMaxFieldCount()))
			{
				throw EdiHelpers.MissingComponent(GetBuffer(), index);
			}
			// Writing past the current end creates the missing components first, so the list never
			// has gaps.
			GetOrCreateField(index).SetValue(value);
		}

		public void SetValueByName(string name, string value)
		{
			int index = FindFieldIndex(name);
			if ((index < 0) || (index >= GetMaxFieldCount()))
			{
				throw EdiHelpers.MissingComponent(GetBuffer(), currentIndex);
			}
			SetValueAt(index, value);
		}

		public ElementBase GetSchema()
		{
			return state.Settings;
		}

		public void SetSchema(ElementBase schema)
		{
			state.Settings = schema;
			if (state.Settings != null)
			{
				base.children.SetText(state.Settings.GetName());
			}
		}

		public int GetFrameworkLabel()
		{
			return state.StartIndex;
		}

		public int GetRepeatIndex()
		{
			return state.Length;
		}

		public void SetRepeatIndex(int index)
		{
			// Accepts any value from 0 up to and including the repeat count.
			if ((index < 0) || (index > state.StartIndex))
			{
				throw new ConnectionException(1022, "Invalid repeat index value.");
			}
			state.Length = index;
			// Changing the repeat also resets the component position.
			currentIndex = 0;
		}

		public bool HasContent()
		{
			bool retval;
			if (state.Settings != null)
			{
				// With a schema, content is decided by its GetOsMajorVersion flag, which is the
				// same test that lets the schema be cast to SequenceElement elsewhere. Without a
				// schema, content means the active repeat already has components.
				retval = state.Settings.GetOsMajorVersion();
			}
			else
			{
				retval = GetElementCount() > 0;
			}
			return retval;
		}

		public ValueCursor GetFieldAt(int index)
		{
			RecordList nodes = GetNodes();
			ValueCursor retval = null;
			if (nodes.GetCount() > index)
			{
				retval = nodes.GetAt(index) as ValueCursor;
			}
			return retval;
		}

		public int GetElementCount()
		{
			return GetNodes().GetCount();
		}

		public bool IsLeaf()
		{
			return (state.Settings == null) || state.Settings.IsEmpty();
		}

		public bool IsEmptyValue()
		{
			return EdiHelpers.IsNullOrEmpty(GetCurrentValue());
		}

		public string GetTypeName()
		{
			return EdiHelpers.CodeToSegmentName(GetTypeCode());
		}

		public int GetTypeCode()
		{
			int retVal;
			// Picks code 0 when there is no schema, 9 when the field has components, and otherwise
			// the base index of the simple schema facet.
			if (state.Settings == null)
			{
				retVal = 0;
			}
			else if (HasContent())
			{
				retVal = 9;
			}
			else
			{
				SchemaFacet facet = (SchemaFacet)state.Settings;
				retVal = facet.GetBaseIndex();
			}
			return retVal;
		}

		public int GetCurrentPosition()
		{
			return currentIndex;
		}

		public void SetPosition(int index)
		{
			if ((index < 0) || (index >= GetElementCount()))
			{
				throw EdiHelpers.MissingComponent(base.children.GetText(), currentIndex);
			}
			currentIndex = index;
		}

		public string GetFieldText()
		{
			string retVal = "";
			if (HasContent())
			{
				ValueCursor field = GetFieldAt(currentIndex);
				retVal = field.GetSerializedText();
			}
			return retVal;
		}

		public string GetFieldLengthText()
		{
			// Stays 0 when there is no content, so the name comes from CodeToSegmentName(0).
			int count = 0;
			if (HasContent())
			{
				ValueCursor field = GetFieldAt(currentIndex);
				count = field.GetChildCount();
			}
			return EdiHelpers.CodeToSegmentName(count);
		}

		public string GetFieldName()
		{
			string retVal;
			if (HasContent())
			{
				ValueCursor field = GetFieldAt(currentIndex);
				retVal = field.GetValue();
			}
			else
			{
				retVal = GetCurrentValue();
			}
			return retVal;
		}

		public override bool IsSupported(string value)
		{
			// Returns the inverse of GetLookupText for the first component whose serialized text
			// matches the value, and false when no component matches.
			for (int i = 0; i < GetElementCount(); i++)
			{
				ValueCursor field = GetFieldAt(i);
				if (EdiHelpers.AreEquivalent(value, field.GetSerializedText()))
				{
					return !field.GetLookupText();
				}
			}
			return false;
		}

		public void AddEmptyRepeat()
		{
			// Appends a repeat with an empty value and makes it active. For example, a count of 1
			// becomes 2 and Length becomes 1.
			RecordList newRepeat = new RecordList();
			SessionHandler.CollectState<ArrayList, object>(state.Connection, newRepeat, 452, 417);
			state.RequestInfo.Add("");
			state.StartIndex += 1;
			state.Length = state.StartIndex - 1;
		}

		public void AppendField(ValueCursor field)
		{
			RecordList nodes = GetNodes();
			int count = nodes.GetCount();
			// A component with no node of its own is bound to the schema child at its position:
			// the third appended component gets child 2. A simple schema refuses components
			// outright.
			if ((field.GetNode() == null) && (state.Settings != null))
			{
				if (state.Settings.GetOsMajorVersion())
				{
					SequenceElement sequence = (SequenceElement)state.Settings;
					field.SetNode(sequence.GetChild(count));
				}
				else
				{
					TextBuffer2 message = new TextBuffer2();
					message.SetText("Schema says element ");
					message.Append(GetBuffer());
					message.Append(" is simple, but document contains composites.");
					throw new ConnectionException(1099, message.GetText());
				}
			}
			nodes.Add(field);
		}

		public void WriteTo(EdiDelimiters delimiters, TextBuffer2 output)
		{
			// A simple field is written through its schema facet, unless the field is a leaf and
			// its value is empty, in which case nothing is written.
			if (!HasContent())
			{
				if (!(IsLeaf() && IsEmptyValue()))
				{
					EdiParserBase.WriteField((SchemaFacet)state.Settings, GetCurrentValue(), delimiters, output);
				}
			}
			else
			{
				for (int i = 0; i < GetElementCount(); i++)
				{
					ValueCursor field = GetFieldAt(i);
					field.Write(delimiters, output);
					// Separators go only between components, so 3 components produce 2 separators.
					if (i < GetElementCount() - 1)
					{
						output.Append(delimiters.GetElementSeparator());
					}
				}
			}
		}

		public void WriteFields(Segment segment, int position, IDetailSink sink)
		{
			if ((state.Settings == null) || (sink == null))
			{
				return;
			}
			// Too many repeats are reported with code 32, but every repeat is still validated.
			if (GetFrameworkLabel() > state.Settings.GetFrameworkLabel())
			{
				TextBuffer2 message = new TextBuffer2();
				message.SetText("Field ");
				message.Append(GetBuffer());
				message.Append(" has ");
				message.Append(GetFrameworkLabel());
				message.Append(" repetitions, but schema only allows ");
				message.Append(state.Settings.GetFrameworkLabel());
				message.Append(".");
				sink.ReportError(32, message.GetText(), segment.GetPosition(), segment.GetTextBuffer(), "000", "8", "12", position);
			}
			for (int i = 0; i < GetFrameworkLabel(); i++)
			{
				SetRepeatIndex(i);
				if (HasContent())
				{
					ValidateComponents(segment, position, sink);
				}
				else
				{
					// A simple repeat is validated as component 0.
					Segment.ValidateElement(segment, sink, (SchemaFacet)state.Settings, GetCurrentValue(), position, 0);
				}
			}
			// Leaves the cursor on the first repeat, with position 0.
			SetRepeatIndex(0);
		}

		public void WriteFieldsWithSchema(ElementBase schema, int position, Segment segment, IDetailSink sink)
		{
			if ((schema == null) || (sink == null))
			{
				return;
			}
			if (GetFrameworkLabel() > schema.GetFrameworkLabel())
			{
				TextBuffer2 message = new TextBuffer2();
				message.SetText("Field ");
				message.Append(GetBuffer());
				message.Append(" has ");
				message.Append(GetFrameworkLabel());
				message.Append(" repetitions, but schema only allows ");
				message.Append(schema.GetFrameworkLabel());
				message.Append(".");
				sink.ReportError(32, message.GetText(), segment.GetPosition(), segment.GetTextBuffer(), "000", "8", "12", position);
			}
			for (int i = 0; i < GetFrameworkLabel(); i++)
			{
				SetRepeatIndex(i);
				// Unlike WriteFields, this picks between composite and simple validation from the
				// schema passed in, not from the stored one.
				if (schema.GetOsMajorVersion())
				{
					Segment.ValidateComposite(segment, sink, (SequenceElement)schema, position, GetNodesForValidation());
				}
				else
				{
					Segment.ValidateElement(segment, sink, (SchemaFacet)schema, GetCurrentValue(), position, 0);
				}
			}
			SetRepeatIndex(0);
		}

		public void ValidateRepeats(int index, string name, int position, IDetailSink sink)
		{
			if ((state.Settings != null) && (sink != null) && HasContent())
			{
				SequenceElement sequence = (SequenceElement)state.Settings;
				for (int i = 0; i < GetFrameworkLabel(); i++)
				{
					SetRepeatIndex(i);
					// Each repeat is handed to the sequence schema in turn while it is the active
					// one.
					sequence.RenderAttributes(this, index, name, position, sink);
				}
				SetRepeatIndex(0);
			}
		}

		private ValueCursor GetOrCreateField(int index)
		{
			RecordList nodes = GetNodes();
			ElementBase childSchema = (SequenceElement)state.Settings;
			int currCountOfFields = nodes.GetCount();
			ValueCursor retrievedElement = null;
			// An existing slot that does not hold a ValueCursor is treated as empty and replaced.
			if (index < currCountOfFields)
			{
				retrievedElement = nodes.GetAt(index) as ValueCursor;
			}
			if (retrievedElement == null)
			{
				ValueCursor repEl = new ValueCursor();
				BindChildSchema(repEl, childSchema as SequenceElement, index);
				if (index < currCountOfFields)
				{
					nodes.SetAt(repEl, index);
				}
				else
				{
					// Fills any gap with components bound to their schema children. For example,
					// with 1 component and index 3, fillers go in at 1 and 2, then the new one at
					// 3.
					for (int i = currCountOfFields; i < index; i++)
					{
						ValueCursor filler = new ValueCursor();
						BindChildSchema(filler, (SequenceElement)childSchema, i);
						nodes.Add(filler);
					}
					nodes.Add(repEl);
				}
				retrievedElement = nodes.GetAt(index) as ValueCursor;
			}
			return retrievedElement;
		}

		private int FindFieldIndex(string name)
		{
			if (state.Settings != null)
			{
				SequenceElement childSchema = (SequenceElement)state.Settings;
				// Returns the position of the first schema child whose name matches, or -1 when
				// none matches or there is no schema.
				for (int i = 0; i < childSchema.GetChildCount(); i++)
				{
					ElementBase child = childSchema.GetChild(i);
					if (EdiHelpers.AreEqual(name, child.GetName()))
					{
						return i;
					}
				}
			}
			return -1;
		}

		private int GetMaxFieldCount()
		{
			int maxCount;
			if (state.Settings == null)
			{
				maxCount = 999999999;
			}
			else
			{
				SequenceElement childSchema = (SequenceElement)state.Settings;
				maxCount = childSchema.GetChildCount();
			}
			return maxCount;
		}

		private void BindChildSchema(ValueCursor field, SequenceElement childSchema, int index)
		{
			if (childSchema != null)
			{
				// Binds the field to the schema child at the same index; with no schema the field
				// stays unbound.
				ElementBase child = childSchema.GetChild(index);
				field.Attach(child as SchemaFacet);
			}
		}

		private void ValidateComponents(Segment segment, int position, IDetailSink sink)
		{
			// Repeats that hold only a simple value are turned into components first, so the loops
			// below see them.
			NormalizeRepeats();
			if (sink == null)
			{
				return;
			}
			// A leaf with no components, or whose first component's GetLookupText returns true,
			// needs no component checks.
			if (IsLeaf())
			{
				if (GetElementCount() <= 0)
				{
					return;
				}
				ValueCursor first = GetFieldAt(0);
				if (first.GetLookupText())
				{
					return;
				}
			}
			for (int i = 0; i < GetElementCount(); i++)
			{
				ValueCursor field = GetFieldAt(i);
				if (field.GetNode() != null)
				{
					// Component indexes in reports start at 1; unbound components are skipped.
					ValidateComponent(segment, sink, field.GetNode(), field.GetValue(), position, i + 1);
				}
			}
			if (state.Settings != null)
			{
				SequenceElement sequence = (SequenceElement)state.Settings;
				// Only the first missing schema child is checked. For example, with 4 children and
				// 2 components, child 2 is reported with code 13 unless its IsEmpty returns true.
				if (sequence.GetChildCount() > GetElementCount())
				{
					SchemaFacet next = sequence.GetChild(GetElementCount());
					if (!next.IsEmpty())
					{
						TextBuffer2 message = new TextBuffer2();
						message.SetText("Component ");
						message.Append(((ElementBase)next).GetName());
						message.Append(" is required, but it's missing.");
						ReportComponentError(sink, 13, message.GetText(), segment, "1", position);
					}
				}
			}
		}

		private void ReportComponentError(IDetailSink sink, int code, string message, Segment segment, string errorType, int position)
		{
			sink.ReportError(code, message, segment.GetPosition(), segment.GetTextBuffer(), "000", "8", errorType, position);
		}

		private void ValidateComponent(Segment segment, IDetailSink sink, SchemaFacet facet, string value, int position, int componentIndex)
		{
			Segment.ValidateElement(segment, sink, facet, value, position, componentIndex);
		}

		private RecordList GetNodesForValidation()
		{
			RecordList nodes = null;
			try
			{
				nodes = GetNodes();
			}
			catch (Exception)
			{
			}
			// A simple value with no components is wrapped as a single unbound component so that
			// composite validation can see it.
			if (!((nodes.GetCount() > 0) || EdiHelpers.IsNullOrEmpty(GetCurrentValue())))
			{
				ValueCursor field = new ValueCursor();
				field.SetValue(GetCurrentValue());
				nodes.Add(field);
			}
			return nodes;
		}

		private void NormalizeRepeats()
		{
			if (!HasContent())
			{
				return;
			}
			SequenceElement sequence = (SequenceElement)GetSchema();
			SchemaFacet firstChild = sequence.GetChild(0);
			// Walks every repeat value. A non-empty value whose component list is empty becomes
			// one component bound to the first schema child; for example, "ABC" with no components
			// becomes component 0 holding "ABC".
			for (int i = 0; i < state.RequestInfo.GetCount(); i++)
			{
				while (state.Connection.GetCount() <= i)
				{
					RecordList newRepeat = new RecordList();
					SessionHandler.CollectState<ArrayList, object>(state.Connection, newRepeat, 529, 628);
				}
				RecordList nodes = (RecordList)state.Connection.GetItem(i);
				if (!((nodes.GetCount() > 0) || EdiHelpers.IsNullOrEmpty(state.RequestInfo.Get(i))))
				{
					ValueCursor field = new ValueCursor();
					field.SetValue(state.RequestInfo.Get(i));
					field.SetNode(firstChild);
					nodes.Add(field);
				}
			}
		}

		public override object Clone()
		{
			// Copies only the active repeat, into the clone's single repeat. The schema reference
			// is shared, and the component objects are passed to AppendField as they are.
			RecordCursor theClonedObject = new RecordCursor();
			theClonedObject.state.Settings = state.Settings;
			theClonedObject.children.CopyFrom(base.children);
			if (HasContent())
			{
				for (int i = 0; i < GetElementCount(); i++)
				{
					theClonedObject.AppendField(GetFieldAt(i));
				}
			}
			else
			{
				theClonedObject.SetCurrentValue(GetCurrentValue());
			}
			return theClonedObject;
		}
	}
}
