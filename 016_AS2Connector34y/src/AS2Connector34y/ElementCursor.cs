/*
 * Represents one element of an EDI segment that can repeat. Each repeat pairs a plain text value
 * in repeats.lengthField with a component list in parts at the same index. The current repeat is
 * held in maxParts, and the getters, setters and Write act only on that repeat. The optional
 * schema in encodingSettings decides whether the element is composite, gives each component its
 * schema and limits the repeat count. Validation and ApplyToFields step through every repeat and
 * call SetRepeatIndex(0) at the end, so callers find repeat 0 selected when these return.
 */
using System;
using nsoftware.Sys.Internal.Public;
using System.Collections;

#pragma warning disable 1591 

namespace AS2Connector34y
{
	internal sealed class ElementCursor : EdiEncodedPart
	{
		/// <summary>
		/// lengthValue is the repeat count, starting at 1. AddRepetition grows it together with
		/// lengthField and parts, so index r refers to the same repeat in all three.
		/// </summary>
		private HeaderSequence.LengthInfo repeats;

		/// <summary>
		/// Starts with one repeat and no schema: one empty component list in parts, paired with
		/// value index 0 in lengthField.
		/// </summary>
		public ElementCursor()
		{
			headerValues = new HeaderEntry();
			repeats.lengthField = new ContentSource();
			parts = new SegmentArrayList();
			encodingSettings = null;
			partCount = 0;
			repeats.lengthValue = 1;
			maxParts = 0;
			EdiSegmentList first = new EdiSegmentList();
			AdapterInfo.w<object, ArrayList>(parts, first, 681, 730);
			repeats.lengthField.H("");
		}

		public void Load(SchemaNode3 schema)
		{
			Initialize(schema, "");
		}

		/// <summary>
		/// Resets to a single repeat at index 0 with component position 0. The name is taken from
		/// the schema when one is given, and defaultValue becomes the value of that single repeat.
		/// </summary>
		public void Initialize(SchemaNode3 schema, string defaultValue)
		{
			partCount = 0;
			repeats.lengthValue = 1;
			maxParts = 0;
			encodingSettings = schema;
			bool flag = encodingSettings != null;
			if (flag)
			{
				headerValues.L(encodingSettings.GetName());
			}
			else
			{
				headerValues.A();
			}
			EdiSegmentList first = new EdiSegmentList();
			repeats.lengthField.V();
			XmlNode.ClearList<ArrayList>(parts, 35, 119);
			AdapterInfo.w<object, ArrayList>(parts, first, 862, 813);
			repeats.lengthField.H(defaultValue);
		}

		public string GetText()
		{
			string result = headerValues.b();
			return result;
		}

		public void SetText(string val)
		{
			headerValues.L(val);
		}

		public EdiSegmentList GetRoot()
		{
			// Uses the current repeat index in maxParts, so after SetRepeatIndex(2) this returns
			// the third repeat's components.
			object result = parts.Get(GetRepeatIndex());
			return (EdiSegmentList) result;
		}

		public string GetValue()
		{
			string result = repeats.lengthField.A(GetRepeatIndex());
			return result;
		}

		public void SetValue(string value)
		{
			// Null is stored as an empty string, so GetValue never returns null for a value set
			// here.
			bool flag = value == (null);
			if (flag)
			{
				value = "";
			}
			repeats.lengthField.V(GetRepeatIndex(), value);
		}

		public char GetFirstChar()
		{
			HeaderEntry newData = new HeaderEntry();
			newData.L(GetValue());
			char result;
			bool flag = newData.n() <= 0;
			if (!flag)
			{
				result = newData.cE(0);
			}
			else
			{
				result = '\0';
			}
			return result;
		}

		public int GetIntValue()
		{
			int result = EdiUtility.ParseInt(GetValue());
			return result;
		}

		public string GetCharsAsString()
		{
			string result = GetValue();
			return result;
		}

		/// <summary>
		/// The index must be below the schema's child count, or 999999999 when there is no schema.
		/// The component at that index, created if absent, gets value as its name.
		/// </summary>
		public void SetRepetition(int index, string value)
		{
			bool flag = ((index >= 0) && (index < GetMaxRepetitions()));
			if (!flag)
			{
				throw EdiUtility.CreateMissingComponent(GetText(), index);
			}
			EdiSegmentState item = GetOrCreateRepetition(index);
			item.SetName(value);
		}

		public SchemaNode3 GetSource()
		{
			SchemaNode3 result = encodingSettings;
			return result;
		}

		public void SetSource(SchemaNode3 schema)
		{
			encodingSettings = schema;
			bool flag = encodingSettings != null;
			if (flag)
			{
				headerValues.L(encodingSettings.GetName());
			}
		}

		public int GetRepeatCount()
		{
			int result = repeats.lengthValue;
			return result;
		}

		public int GetRepeatIndex()
		{
			int result = maxParts;
			return result;
		}

		/// <summary>
		/// Accepts 0 through lengthValue inclusive. It also resets the component position partCount
		/// to 0, so a position chosen with SetPosition does not carry over to another repeat.
		/// </summary>
		public void SetRepeatIndex(int r)
		{
			bool flag = ((r >= 0) && (r <= repeats.lengthValue));
			if (!flag)
			{
				throw new ConnectorException2(1022, "Invalid repeat index value.");
			}
			maxParts = r;
			partCount = 0;
		}

		/// <summary>
		/// With a schema, IsComplex decides, even before any component exists. Without one, any
		/// component in the current repeat makes the element count as composite.
		/// </summary>
		public bool HasRepetitions()
		{
			bool result;
			bool flag = encodingSettings != null;
			if (flag){
				result = encodingSettings.IsComplex();
			}
			else{
				result = GetRepetitionCount() > 0;
			}
			return result;
		}

		/// <summary>
		/// An index past the end, or a stored item that is not an EdiSegmentState, gives null
		/// rather than an exception.
		/// </summary>
		public EdiSegmentState GetRepetition(int i)
		{
			EdiSegmentList ec = GetRoot();
			object temp;
			bool flag = ec.GetCount() > i;
			if (!flag){
				temp = null;
			}
			else{
				temp = ec.GetSegment(i);
			}
			return (temp as EdiSegmentState);
		}

		public int GetRepetitionCount()
		{
			EdiSegmentList ec = GetRoot();
			int result = ec.GetCount();
			return result;
		}

		public bool IsSchemaOptional()
		{
			bool result = encodingSettings == null || encodingSettings.IsOptional();
			return result;
		}

		public bool IsValueEmpty()
		{
			bool result = EdiUtility.IsNullOrEmpty(GetValue());
			return result;
		}

		/// <summary>
		/// The position must name an existing component of the current repeat.
		/// </summary>
		public void SetPosition(int i)
		{
			bool flag = ((i >= 0) && (i < GetRepetitionCount()));
			if (!flag)
			{
				throw EdiUtility.CreateMissingComponent(headerValues.b(), partCount);
			}
			partCount = i;
		}

		public string GetCurrentText()
		{
			bool flag = HasRepetitions() && GetRepetition(partCount) != null;
			if (flag)
			{
				EdiSegmentState temp = GetRepetition(partCount);
				return temp.GetValue();
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Unlike GetCurrentText, a simple element or a missing component falls back to the
		/// element's value rather than an empty string.
		/// </summary>
		public string GetCurrentValue()
		{
			bool flag = HasRepetitions() && GetRepetition(partCount) != null;
			if (flag)
			{
				EdiSegmentState temp = GetRepetition(partCount);
				return temp.GetName();
			}
			else
			{
				return GetValue();
			}
		}

		/// <summary>
		/// Scans only the current repeat. The first component whose value matches under IsSameText
		/// decides: the result is the inverse of its GetDnName flag. No match gives false.
		/// </summary>
		public override bool IsSupported(string value)
		{
			for (int i = 0; i < GetRepetitionCount(); i++)
			{
				EdiSegmentState ev = GetRepetition(i);
				bool flag = EdiUtility.IsSameText(value, ev.GetValue());
				if (flag)
				{
					return !ev.GetDnName();
				}
			}
			return false;
		}

		/// <summary>
		/// Adds a new empty value and component list together, so the two stay the same length. The
		/// new repeat becomes the current one.
		/// </summary>
		public void AddRepetition()
		{
			EdiSegmentList statement = new EdiSegmentList();
			AdapterInfo.w<object, ArrayList>(parts, statement, 788, 871);
			repeats.lengthField.H("");
			repeats.lengthValue += 1;
			maxParts = repeats.lengthValue - 1;
		}

		/// <summary>
		/// A component without its own schema gets the schema child at its position; for example,
		/// the third component appended (index 2) gets GetChild(2). If the schema is simple, error
		/// 1099 is thrown. With no schema, the component is added as it is.
		/// </summary>
		public void Append(EdiSegmentState ev)
		{
			EdiSegmentList ec = GetRoot();
			int index = ec.GetCount();
			bool flag = ev.GetSource() != null || encodingSettings == null;
			if (!flag){
				flag = !encodingSettings.IsComplex();
				if (!flag){
					SequenceNode tpl = (SequenceNode) encodingSettings;
					ev.SetSource(tpl.GetChild(index));
				}
				else{
					HeaderEntry buffer = new HeaderEntry();
					buffer.L("Schema says element ");
					buffer.F(GetText());
					buffer.F(" is simple, but document contains composites.");
					throw new ConnectorException2(1099, buffer.b());
				}
			}
			ec.Add(ev);
		}

		/// <summary>
		/// Simple elements are skipped when optional and empty. For composites, the current
		/// repeat's components are written with the GetDecimalSeparator character between them, so
		/// three components give two separators and none trails.
		/// </summary>
		public void Write(SyntaxCharacters w, HeaderEntry a)
		{
			bool flag = HasRepetitions();
			if (!flag){
				flag = IsSchemaOptional() && IsValueEmpty();
				if (!flag){
					EdifactSyntaxBase.WriteFormattedElement((ElementNode) encodingSettings, GetValue(), w, a);
				}
			}
			else{
				for(int i = 0; i < GetRepetitionCount(); i++){
					EdiSegmentState ev = GetRepetition(i);
					ev.Write(w, a);
					flag = i >= GetRepetitionCount() - 1;
					if (!flag){
						a.V(w.GetDecimalSeparator());
					}
				}
			}
		}

		/// <summary>
		/// Reports code 32 when the repeat count exceeds the schema's GetCharsetName limit, but
		/// still validates every repeat. Selecting each repeat in turn also resets the component
		/// position.
		/// </summary>
		public void ValidateFields(EdiSegment writer, int i, IFormatWriter a)
		{
			bool flag = encodingSettings != null && a != null;
			if (!flag)
			{
				return;
			}
			flag = GetRepeatCount() <= encodingSettings.GetCharsetName();
			if (!flag)
			{
				HeaderEntry mess = new HeaderEntry();
				mess.L("Field ");
				mess.F(GetText());
				mess.F(" has ");
				mess.n(GetRepeatCount());
				mess.F(" repetitions, but schema only allows ");
				mess.n(encodingSettings.GetCharsetName());
				mess.F(".");
				a.WriteFormatted(32, mess.b(), writer.GetLevel(), writer.GetContent(), "000", "8", "12", i);
			}
			for( int k = 0; k < GetRepeatCount(); k++){
				SetRepeatIndex(k);
				flag = HasRepetitions();
				if (flag)
				{
					ValidateComposite(writer, i, a);
				}
				else
				{
					EdiSegment.ValidateComponentValue(writer, a, (ElementNode) encodingSettings, GetValue(), i, 0);
				}

			}
			SetRepeatIndex(0);
		}

		/// <summary>
		/// Works like ValidateFields, but against schema c. Composites are checked through
		/// GetFilledRepetitions, so a value held only as plain text is turned into one component
		/// first.
		/// </summary>
		public void ValidateRepetitions(SchemaNode3 c, int i, EdiSegment writer, IFormatWriter a)
		{
			int k;
			bool flag = c != null && a != null;
			if (!flag)
			{
				return;
			}
			flag = GetRepeatCount() <= c.GetCharsetName();
			if (!flag)
			{
				HeaderEntry mess = new HeaderEntry();
				mess.L("Field ");
				mess.F(GetText());
				mess.F(" has ");
				mess.n(GetRepeatCount());
				mess.F(" repetitions, but schema only allows ");
				mess.n(c.GetCharsetName());
				mess.F(".");
				a.WriteFormatted(32, mess.b(), writer.GetLevel(), writer.GetContent(), "000", "8", "12", i);
			}
			for(k = 0; k < GetRepeatCount(); k++){
				SetRepeatIndex(k);
				flag = c.IsComplex();
				if (flag)
				{
					EdiSegment.ValidateComponents(writer, a, (SequenceNode) c, i, GetFilledRepetitions());
				}
				else
				{
					EdiSegment.ValidateComponentValue(writer, a, (ElementNode) c, GetValue(), i, 0);
				}

			}
			SetRepeatIndex(0);
		}

		/// <summary>
		/// Only composite elements with a schema are serialized: once per repeat, with that repeat
		/// selected while tf.Serialize runs.
		/// </summary>
		public void ApplyToFields(int primaryIndex, string secondaryIndex, int type, IFormatWriter a)
		{
			bool flag = encodingSettings != null && a != null && HasRepetitions();
			if (!flag)
			{
				return;
			}
			SequenceNode tf = (SequenceNode) encodingSettings;
			int k;
			for(k = 0; k < GetRepeatCount(); k++){
				SetRepeatIndex(k);
				tf.Serialize(this, primaryIndex, secondaryIndex, type, a);
			}
			SetRepeatIndex(0);
		}

		/// <summary>
		/// Returns the existing component or creates one. Past the end, filler components, each
		/// with its schema child, pad the list; for example, with a count of 1 and index 3, fillers
		/// go in at 1 and 2 and the new component at 3. A slot holding a non-EdiSegmentState gets
		/// the new component inserted before it.
		/// </summary>
		private EdiSegmentState GetOrCreateRepetition(int index)
		{
			EdiSegmentList ec = GetRoot();
			SequenceNode tpl = (SequenceNode) encodingSettings;
			int num = ec.GetCount();
			EdiSegmentState s = null;
			bool flag = index >= num;
			if (!flag)
			{
				s = ec.GetSegment(index) as EdiSegmentState;
			}
			flag = s != null;
			if (!flag)
			{
				EdiSegmentState cev = new EdiSegmentState();
				AttachComponentSchema(cev, tpl, index);
				flag = index >= num;
				if (!flag)
				{
					ec.Insert(cev, index);
				}
				else
				{
					for (int k = num; k < index; k++)
					{
						EdiSegmentState filler = new EdiSegmentState();
						AttachComponentSchema(filler, tpl, k);
						ec.Add(filler);
					}
					ec.Add(cev);
				}
				s = ec.GetSegment(index) as EdiSegmentState;
			}
			return s;
		}

		/// <summary>
		/// Without a schema, the limit is large enough to act as no limit.
		/// </summary>
		private int GetMaxRepetitions()
		{
			int result;
			bool flag = encodingSettings != null;
			if (!flag)
			{
				result = 999999999;
			}
			else
			{
				SequenceNode c = (SequenceNode) encodingSettings;
				result = c.GetChildCount();
			}
			return result;
		}

		private void AttachComponentSchema(EdiSegmentState ev, SequenceNode tpl, int index)
		{
			bool flag = tpl != null;
			if (!flag)
			{
				return;
			}
			ElementNode c = tpl.GetChild(index);
			ev.Attach(c);
		}

		/// <summary>
		/// First builds components from plain values. For an optional element, a repeat with no
		/// components, or whose first component has GetDnName set, is not checked. Each component
		/// with a schema is validated at its 1-based position j + 1. Only the first schema child
		/// after the last present component is checked for being required (code 13).
		/// </summary>
		private void ValidateComposite(EdiSegment writer, int i, IFormatWriter a)
		{
			FillRepetitionsFromValues();
			EdiSegmentState Cn;
			int j;
			bool flag = a != null;
			if (!flag)
			{
				return;
			}
			Cn = null;
			flag = !IsSchemaOptional();
			if (!flag)
			{
				flag = GetRepetitionCount() > 0;
				if (!flag)
				{
					return;
				}
				Cn = GetRepetition(0);
				flag = Cn.GetDnName();
				if (flag)
				{
					return;
				}
			}
			for (j = 0; j < GetRepetitionCount(); j++){
				Cn = GetRepetition(j);
				flag = Cn.GetSource() == null;
				if (!flag)
				{
					ValidateComponent(writer, a, Cn.GetSource(), Cn.GetName(), i, j + 1);
				}
			}
			flag = encodingSettings != null;
			if (!flag)
			{
				return;
			}
			SequenceNode def = (SequenceNode) encodingSettings;
			if (def.GetChildCount() > GetRepetitionCount())
			{
				ElementNode Cm = def.GetChild(GetRepetitionCount());
				flag = Cm.IsOptional();
				if (!flag){
					HeaderEntry mess = new HeaderEntry();
					mess.L("Component ");
					mess.F(Cm.GetName());
					mess.F(" is required, but it's missing.");
					ReportError(a, 13, mess.b(), writer, "1", i);
				}
			}
		}

		private void ReportError(IFormatWriter a, int j, string aString, EdiSegment sw, string type, int f)
		{
			a.WriteFormatted(j, aString, sw.GetLevel(), sw.GetContent(), "000", "8", type, f);
		}

		private void ValidateComponent(EdiSegment writer, IFormatWriter a, ElementNode c, string val, int i, int pos)
		{
			EdiSegment.ValidateComponentValue(writer, a, c, val, i, pos);
		}

		/// <summary>
		/// If the current repeat has no components but a non-empty value, adds one component named
		/// with that value so composite validation sees it. The added component stays in the list
		/// afterwards.
		/// </summary>
		private EdiSegmentList GetFilledRepetitions()
		{
			EdiSegmentList d = null;
			try
			{
				d = GetRoot();
			}
			catch (Exception)
			{
			}
			bool flag = d.GetCount() > 0 || EdiUtility.IsNullOrEmpty(GetValue());
			if (!flag)
			{
				EdiSegmentState ev1 = new EdiSegmentState();
				ev1.SetName(GetValue());
				d.Add(ev1);
			}
			return d;
		}

		/// <summary>
		/// For each index up to lengthField.P(), grows parts to match. Where a repeat has a
		/// non-empty value but no components, it adds a component holding that value, with schema
		/// child 0 as its source.
		/// </summary>
		private void FillRepetitionsFromValues()
		{
			int i;
			bool flag = HasRepetitions();
			if (!flag)
			{
				return;
			}
			SequenceNode Cm = (SequenceNode) GetSource();
			ElementNode c = Cm.GetChild(0);
			for(i = 0; i < repeats.lengthField.P(); i++){
				while (parts.CountItems() <= i)
				{
					EdiSegmentList added = new EdiSegmentList();
					AdapterInfo.w<object, ArrayList>(parts, added, 208, 163);
				}
				EdiSegmentList list = (EdiSegmentList) parts.Get(i);
				flag = list.GetCount() > 0 || EdiUtility.IsNullOrEmpty(repeats.lengthField.A(i));
				if (!flag)
				{
					EdiSegmentState ev = new EdiSegmentState();
					ev.SetName(repeats.lengthField.A(i));
					ev.SetSource(c);
					list.Add(ev);
				}
			}
		}

		/// <summary>
		/// Copies the schema and name. For a composite, only the current repeat's components are
		/// appended, into the clone's repeat 0, and Append may set a schema source on those
		/// components when they lack one. A simple element copies only its current value.
		/// </summary>
		public override object Clone()
		{
			ElementCursor e = new ElementCursor();
			e.encodingSettings = encodingSettings;
			e.headerValues.cc(headerValues);
				int i;
				bool flag = this.HasRepetitions();
				if (flag){
					for(i = 0; i < GetRepetitionCount(); i++){
						e.Append(GetRepetition(i));
					}
				}
				else{
					e.SetValue(GetValue());
				}
			return e;
		}
	}
}
