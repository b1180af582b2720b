using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace QuadeRix
{
	/// <summary>
	/// Reads a Bots grammar (a Python module: structure = [{ID:..., MIN:..., MAX:..., LEVEL:[...]}],
	/// recorddefs = {'TAG': [[field, 'M'/'C', length, format], [composite, 'M'/'C', [...]]]}) into
	/// a schema document (A). Record definitions imported from another grammar
	/// (from .records004010 import recorddefs) are read from that file beside it.
	/// It also holds the number-format helper.
	/// </summary>
	internal sealed class BotsParser
	{
		private readonly Hashtable sequenceKeys = new Hashtable();
		private string text;
		private int pos;

		internal static string FormatValue<T0>(ref int value, T0 format, char key1, int key2) where T0 : class
		{
			return value.ToString(format as string);
		}

		public EdiWriter2 A(string path)
		{
			Hashtable grammar = ReadModule(path);
			ArrayList structure = grammar["structure"] as ArrayList;
			Hashtable records = grammar["recorddefs"] as Hashtable;
			if (structure == null || structure.Count == 0 || records == null)
			{
				throw new ConnectionException(1044, "Invalid Bots grammar: structure or recorddefs missing.");
			}
			EdiWriter2 document = new EdiWriter2();
			string name = Path.GetFileNameWithoutExtension(path);
			document.SetName(name);
			Hashtable root = (Hashtable)structure[0];
			string rootId = (string)root["ID"];
			document.G(rootId == "UNH" ? "EFACT" : rootId == "ST" ? "X12" : "");
			// X12 grammars are named by transaction set and version, e.g. 850004010.
			if (rootId == "ST" && name.Length == 9 && IsDigits(name))
			{
				document.F(name.Substring(3));
				document.n(name.Substring(3, 5) + "-" + name.Substring(0, 3));
			}
			// The message's own header record opens the document, with its records beside it.
			document.AddChild(Segment(root, records));
			AddRecords(document, root["LEVEL"] as ArrayList, records);
			for (int i = 1; i < structure.Count; i++)
			{
				AddRecord(document, (Hashtable)structure[i], records);
			}
			return document;
		}

		private void AddRecords(ValidationSegment parent, ArrayList level, Hashtable records)
		{
			if (level == null)
				return;
			foreach (Hashtable record in level)
			{
				AddRecord(parent, record, records);
			}
		}

		/// <summary>A record with a LEVEL opens a loop that it heads; any other is a segment.</summary>
		private void AddRecord(ValidationSegment parent, Hashtable record, Hashtable records)
		{
			ArrayList level = record["LEVEL"] as ArrayList;
			if (level == null)
			{
				parent.AddChild(Segment(record, records));
				return;
			}
			ChildElementDefinition loop = new ChildElementDefinition();
			loop.SetName(EdiHelpers.NextSequenceKey(sequenceKeys, (string)record["ID"] + "Loop", true));
			loop.SetMinOccurs(Number(record["MIN"], 0));
			loop.SetMaxOccurs(Number(record["MAX"], 1));
			SegmentRef head = Segment(record, records);
			head.SetMinOccurs(1);
			head.SetMaxOccurs(1);
			loop.AddChild(head);
			AddRecords(loop, level, records);
			parent.AddChild(loop);
		}

		private SegmentRef Segment(Hashtable record, Hashtable records)
		{
			string id = (string)record["ID"];
			SegmentRef segment = new SegmentRef();
			segment.SetTag(id);
			segment.SetName(EdiHelpers.NextSequenceKey(sequenceKeys, id, false));
			segment.SetMinOccurs(Number(record["MIN"], 0));
			segment.SetMaxOccurs(Number(record["MAX"], 1));
			ArrayList fields = records[id] as ArrayList;
			if (fields != null)
			{
				foreach (ArrayList field in fields)
				{
					string fieldId = (string)field[0];
					if (fieldId.StartsWith("BOTSID", StringComparison.Ordinal))
						continue;
					// A composite's third item lists its fields; a simple field's may be a (min, max) length.
					ArrayList parts = field.Count > 2 ? field[2] as ArrayList : null;
					bool composite = parts != null && parts.Count > 0 && parts[0] is ArrayList;
					segment.AddElement(composite ? (ElementBase)Composite(field, parts) : Simple(field));
				}
			}
			return segment;
		}

		private SequenceElement Composite(ArrayList field, ArrayList parts)
		{
			SequenceElement composite = new SequenceElement();
			composite.SetName((string)field[0]);
			composite.SetMinOccurs(IsMandatory(field[1]) ? 1 : 0);
			composite.SetMaxOccurs(Repeats(field[1]));
			foreach (ArrayList part in parts)
			{
				composite.AddChild(Simple(part));
			}
			return composite;
		}

		/// <summary>[id, 'M'/'C' or ('C', repeats), length or (min, max), format].</summary>
		private SchemaFacet Simple(ArrayList field)
		{
			SchemaFacet element = new SchemaFacet();
			element.SetName((string)field[0]);
			((ElementBase)element).SetMinOccurs(IsMandatory(field[1]) ? 1 : 0);
			element.SetMaxOccurs(Repeats(field[1]));
			ArrayList range = field.Count > 2 ? field[2] as ArrayList : null;
			int maxLength = range != null ? Number(range[range.Count - 1], 0) : field.Count > 2 ? Number(field[2], 0) : 0;
			element.SetItemCount(range != null ? Number(range[0], 0) : 0);
			// SchemaFacet's own SetMinOccurs takes the maximum length, as the other schema readers call it.
			element.SetMinOccurs(maxLength);
			string format = field.Count > 3 ? (field[3] as string ?? "") : "";
			element.SetBaseIndex(format.StartsWith("N") || format == "R" ? 4 : format == "DT" || format == "D" ? 5 : format == "TM" ? 6 : 3);
			return element;
		}

		private static bool IsMandatory(object status)
		{
			ArrayList tuple = status as ArrayList;
			return (tuple != null ? tuple[0] as string : status as string) == "M";
		}

		private static int Repeats(object status)
		{
			ArrayList tuple = status as ArrayList;
			return tuple != null && tuple.Count > 1 ? Number(tuple[1], 1) : 1;
		}

		private static int Number(object value, int fallback)
		{
			double number;
			return value is string && double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (int)number : fallback;
		}

		private static bool IsDigits(string value)
		{
			foreach (char c in value)
			{
				if (c < '0' || c > '9')
					return false;
			}
			return true;
		}

		// ----- the Python literals of a grammar module -----

		/// <summary>The module's top-level assignments; recorddefs may come from an imported module.</summary>
		private Hashtable ReadModule(string path)
		{
			Hashtable names = new Hashtable();
			string importFrom = null;
			text = File.ReadAllText(path);
			pos = 0;
			while (true)
			{
				SkipSpace(true);
				if (pos >= text.Length)
					break;
				string word = Word();
				SkipSpace(false);
				if (word == "from")
				{
					string module = Line().Trim();
					int import = module.IndexOf(" import ", StringComparison.Ordinal);
					if (import > 0 && module.Substring(import).Contains("recorddefs"))
						importFrom = module.Substring(0, import).Trim().TrimStart('.');
				}
				else if (word.Length > 0 && pos < text.Length && text[pos] == '=' && (pos + 1 >= text.Length || text[pos + 1] != '='))
				{
					pos++;
					names[word] = Value();
				}
				else
				{
					Line();
				}
			}
			if (!names.ContainsKey("recorddefs") && importFrom != null)
			{
				string imported = Path.Combine(Path.GetDirectoryName(path), importFrom.Replace('.', Path.DirectorySeparatorChar) + ".py");
				if (File.Exists(imported))
				{
					names["recorddefs"] = new BotsParser().ReadModule(imported)["recorddefs"];
				}
			}
			return names;
		}

		private object Value()
		{
			SkipSpace(true);
			char c = text[pos];
			if (c == '{' || c == '[' || c == '(')
			{
				char close = c == '{' ? '}' : c == '[' ? ']' : ')';
				pos++;
				Hashtable dict = c == '{' ? new Hashtable() : null;
				ArrayList list = c == '{' ? null : new ArrayList();
				while (true)
				{
					SkipSpace(true);
					if (text[pos] == close)
					{
						pos++;
						return dict != null ? (object)dict : list;
					}
					object item = Value();
					SkipSpace(true);
					if (dict != null && text[pos] == ':')
					{
						pos++;
						dict[Convert.ToString(item, CultureInfo.InvariantCulture)] = Value();
						SkipSpace(true);
					}
					else if (list != null)
					{
						list.Add(item);
					}
					if (text[pos] == ',')
						pos++;
				}
			}
			if (c == '\'' || c == '"')
			{
				StringBuilder value = new StringBuilder();
				for (pos++; text[pos] != c; pos++)
				{
					if (text[pos] == '\\')
						pos++;
					value.Append(text[pos]);
				}
				pos++;
				return value.ToString();
			}
			// Numbers and names (ID, MIN, True ...) are kept as their text.
			return Word();
		}

		private string Word()
		{
			int start = pos;
			while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '.' || (text[pos] == '-' && pos == start)))
				pos++;
			if (pos == start)
				pos++;
			return text.Substring(start, pos - start);
		}

		private string Line()
		{
			int end = text.IndexOf('\n', pos);
			string line = text.Substring(pos, (end < 0 ? text.Length : end) - pos);
			pos = end < 0 ? text.Length : end + 1;
			return line;
		}

		/// <summary>Skips blanks and comments; line ends only when lines is set.</summary>
		private void SkipSpace(bool lines)
		{
			while (pos < text.Length)
			{
				char c = text[pos];
				if (c == '#')
				{
					while (pos < text.Length && text[pos] != '\n')
						pos++;
				}
				else if (c == ' ' || c == '\t' || c == '\r' || (lines && c == '\n') || c == '\\')
				{
					pos++;
				}
				else
				{
					break;
				}
			}
		}
	}
}
