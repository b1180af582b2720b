using System;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// A segment of an IDoc: its schema (type, definition, description, level, occurrences,
	/// length, parent type and fields) and, for a document, its number, field values and child
	/// segments. The data of a segment is its field values laid out at their offsets.
	/// </summary>
	internal sealed class IdocSegment
	{
		/// <summary>The flags of a socket connection (secure, retained, status).</summary>
		internal sealed class SocketFlags2
		{
			internal bool Secure;
			internal bool Retained;
			internal bool Status;
		}

		private sealed class Field : IFieldAccessor
		{
			private string name = "";
			private string value = "";
			private int length;
			private string typeName = "";
			private int offset;
			private string description = "";

			public string GetName() { return name; }
			public void SetName(string text) { name = text; }
			public string GetValue() { return value; }
			public void SetValue(string text) { value = text ?? ""; }
			public int GetLength() { return length; }
			public void SetLength(int count) { length = count; }
			public string GetTypeName() { return typeName; }
			public void SetTypeName(string text) { typeName = text; }
			public int GetOffset() { return offset; }
			public void SetOffset(int position) { offset = position; }
			public string GetDescription() { return description; }
			public void SetDescription(string text) { description = text; }
		}

		private int number;
		private string numberText = "";
		private string segmentType = "";
		private string definition = "";
		private string description = "";
		private int level;
		private int maxOccurs;
		private int minOccurs;
		private int length;
		private string parentName = "";
		private string line = "";
		private ElementList fields = new ElementList();
		private ElementList children = new ElementList();

		/// <summary>Appends value as a number of the given width, padded with leading zeros.</summary>
		public static void AppendPadded(int value, int width, TextBuffer2 output)
		{
			output.Set(value.ToString().PadLeft(width, '0'));
		}

		public void SetNumber(int value) { number = value; }
		public int GetNumber() { return number; }
		public void SetNumberText(string value) { numberText = value; }
		/// <summary>The segment number as it stands in the document ("000001").</summary>
		public string GetNumberText() { return numberText; }
		public void SetSegmentType(string value) { segmentType = value; }
		public string GetSegmentType() { return segmentType; }
		public void SetDefinition(string value) { definition = value; }
		public string GetDefinition() { return definition; }
		public void SetDescription(string value) { description = value; }
		public string GetDescription() { return description; }
		public void SetLine(string value) { line = value; }
		public void SetLevel(int value) { level = value; }
		public int GetLevel() { return level; }
		public void SetMaxOccurs(int value) { maxOccurs = value; }
		public int GetMaxOccurs() { return maxOccurs; }
		public void SetMinOccurs(int value) { minOccurs = value; }
		public int GetMinOccurs() { return minOccurs; }
		public void SetLength(int value) { length = value; }
		public int GetLength() { return length; }
		public void SetParentName(string value) { parentName = value; }
		public string GetParentName() { return parentName; }

		public ElementList GetFields() { return fields; }

		/// <summary>Adds a field to the segment's schema.</summary>
		public void AddField(string name, string fieldDescription, string dataType, int fieldLength, int offset)
		{
			Field field = new Field();
			field.SetName(name);
			field.SetDescription(fieldDescription);
			field.SetTypeName(dataType);
			field.SetLength(fieldLength);
			field.SetOffset(offset);
			fields.AddItem(field);
		}

		/// <summary>Sets the value of the named field; an unknown name is ignored.</summary>
		public void SetFieldValue(string name, string value)
		{
			for (int i = 0; i < fields.GetCount(); i++)
			{
				IFieldAccessor field = (IFieldAccessor)fields[i];
				if (field.GetName() == name)
				{
					field.SetValue(value);
					return;
				}
			}
		}

		/// <summary>The data of the segment: each field value at its offset, padded to its length.</summary>
		public void WriteData(TextBuffer2 data)
		{
			char[] text = new char[0];
			for (int i = 0; i < fields.GetCount(); i++)
			{
				IFieldAccessor field = (IFieldAccessor)fields[i];
				int end = field.GetOffset() + field.GetLength();
				if (end > text.Length)
				{
					char[] grown = new char[end];
					for (int j = 0; j < grown.Length; j++)
					{
						grown[j] = j < text.Length ? text[j] : ' ';
					}
					text = grown;
				}
				string value = field.GetValue();
				for (int j = 0; j < field.GetLength() && j < value.Length; j++)
				{
					text[field.GetOffset() + j] = value[j];
				}
			}
			data.Set(new string(text));
		}

		/// <summary>The data text of the segment.</summary>
		public string GetDataText()
		{
			TextBuffer2 data = new TextBuffer2();
			WriteData(data);
			return data.GetText();
		}

		/// <summary>Reads the field values from segment data laid out by offset and length.</summary>
		public void ReadData(TextBuffer2 data)
		{
			string text = data.GetText();
			for (int i = 0; i < fields.GetCount(); i++)
			{
				IFieldAccessor field = (IFieldAccessor)fields[i];
				if (field.GetOffset() >= text.Length)
				{
					field.SetValue("");
					continue;
				}
				int count = Math.Min(field.GetLength(), text.Length - field.GetOffset());
				field.SetValue(text.Substring(field.GetOffset(), count).TrimEnd());
			}
		}

		/// <summary>Gives target this segment's schema, with empty field values.</summary>
		public void CopySchemaTo(IdocSegment target)
		{
			target.segmentType = segmentType;
			target.definition = definition;
			target.description = description;
			target.level = level;
			target.maxOccurs = maxOccurs;
			target.minOccurs = minOccurs;
			target.length = length;
			target.parentName = parentName;
			target.fields = new ElementList();
			for (int i = 0; i < fields.GetCount(); i++)
			{
				IFieldAccessor field = (IFieldAccessor)fields[i];
				target.AddField(field.GetName(), field.GetDescription(), field.GetTypeName(), field.GetLength(), field.GetOffset());
			}
		}

		/// <summary>
		/// One step of a segment path: the next name is this segment itself (for an absolute path,
		/// whose first name is "root") or one of its children; null when none matches.
		/// </summary>
		public IdocSegment FindStep(QueryTokenizer path, bool absolute)
		{
			string name = path.r();
			if (absolute && name == segmentType)
			{
				return this;
			}
			for (int i = 0; i < children.GetCount(); i++)
			{
				IdocSegment child = (IdocSegment)children[i];
				if (child.segmentType == name)
				{
					return child;
				}
			}
			return null;
		}

		public int GetChildCount() { return children.GetCount(); }

		public object GetChild(int index) { return children[index]; }

		public void AddChild(IdocSegment child) { children.AddItem(child); }

		public void ClearChildren() { children = new ElementList(); }

		/// <summary>Writes the segment as IDoc XML: an element with SEGMENT="1", its non-empty fields and its children.</summary>
		public void WriteXml(TextBuffer2 xml)
		{
			xml.Append("<");
			xml.Append(segmentType);
			xml.Append(" SEGMENT=\"1\">");
			for (int i = 0; i < fields.GetCount(); i++)
			{
				IFieldAccessor field = (IFieldAccessor)fields[i];
				if (field.GetValue().Length == 0)
				{
					continue;
				}
				xml.Append("<");
				xml.Append(field.GetName());
				xml.Append(">");
				xml.Append(System.Security.SecurityElement.Escape(field.GetValue()));
				xml.Append("</");
				xml.Append(field.GetName());
				xml.Append(">");
			}
			for (int i = 0; i < children.GetCount(); i++)
			{
				((IdocSegment)children[i]).WriteXml(xml);
			}
			xml.Append("</");
			xml.Append(segmentType);
			xml.Append(">");
		}
	}
}
