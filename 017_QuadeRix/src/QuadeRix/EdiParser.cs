using System;
using System.Collections;
using System.IO;
using System.Text;

namespace QuadeRix
{
	/// <summary>
	/// Reads a SEF (Standard Exchange Format) implementation guide into one schema document per
	/// transaction set or message of its .SETS section: the sets' segments and loops from .SETS,
	/// each segment's elements and composites from .SEGS and .COMS, element types and lengths
	/// from .ELMS. The version comes from .INI; a document is keyed "version(5)-set", e.g.
	/// "00401-850".
	/// </summary>
	internal sealed class EdiParser
	{
		private const int Unbounded = 99999;

		private readonly Hashtable segs = new Hashtable();
		private readonly Hashtable coms = new Hashtable();
		private readonly Hashtable elms = new Hashtable();
		private readonly Hashtable sequenceKeys = new Hashtable();

		public EdiWriter2[] q(string path)
		{
			return Read(File.ReadAllText(path, Encoding.GetEncoding("ISO-8859-1")));
		}

		public EdiWriter2[] U(StreamWrapper stream)
		{
			MemoryStream data = new MemoryStream();
			byte[] chunk = new byte[8192];
			int read;
			while ((read = stream.ReadBlock(chunk, 0, chunk.Length)) > 0)
			{
				data.Write(chunk, 0, read);
			}
			return Read(Encoding.GetEncoding("ISO-8859-1").GetString(data.ToArray()));
		}

		private EdiWriter2[] Read(string text)
		{
			ArrayList sets = new ArrayList();
			string section = "", version = "", standard = "";
			foreach (string raw in text.Split('\n'))
			{
				string line = raw.TrimEnd('\r');
				if (line.StartsWith("."))
				{
					int space = line.IndexOf(' ');
					section = (space > 0 ? line.Substring(0, space) : line).ToUpperInvariant();
					continue;
				}
				if (line.Length == 0 || line.StartsWith("*"))
					continue;
				if (section == ".INI")
				{
					// name^version^agency^standard^title
					string[] fields = line.Split('^');
					version = fields.Length > 1 ? fields[1].Replace(" ", "") : "";
					standard = fields.Length > 2 && fields[2].Trim() == "UN" ? "EFACT" : "X12";
					continue;
				}
				int eq = line.IndexOf('=');
				if (eq <= 0)
					continue;
				string id = line.Substring(0, eq).Trim(), body = line.Substring(eq + 1);
				if (section == ".SETS")
					sets.Add(new string[] { id, body });
				else if (section == ".SEGS")
					segs[id] = body;
				else if (section == ".COMS")
					coms[id] = body;
				else if (section == ".ELMS")
					elms[id] = body.Split(',');
			}
			EdiWriter2[] documents = new EdiWriter2[sets.Count];
			for (int i = 0; i < sets.Count; i++)
			{
				string[] set = (string[])sets[i];
				EdiWriter2 document = new EdiWriter2();
				document.SetName(set[0]);
				document.G(standard);
				document.F(version);
				document.n((version.Length > 5 ? version.Substring(0, 5) : version) + "-" + set[0]);
				int pos = 0;
				AddNodes(document, set[1], ref pos);
				documents[i] = document;
			}
			return documents;
		}

		/// <summary>
		/// Reads [segment,requirement,max use] references and {loop:repeat ...} groups up to the end
		/// of the text or the group's closing brace; ^ (table marks) and +n (ordinal steps) are
		/// skipped.
		/// </summary>
		private void AddNodes(ValidationSegment parent, string text, ref int pos)
		{
			while (pos < text.Length)
			{
				char c = text[pos];
				if (c == '[')
				{
					int end = text.IndexOf(']', pos);
					parent.AddChild(Segment(text.Substring(pos + 1, end - pos - 1)));
					pos = end + 1;
				}
				else if (c == '{')
				{
					int start = ++pos;
					while (pos < text.Length && text[pos] != '[' && text[pos] != '{')
						pos++;
					string[] head = text.Substring(start, pos - start).Split(':');
					ChildElementDefinition loop = new ChildElementDefinition();
					string loopId = Id(head[0]);
					AddNodes(loop, text, ref pos);
					if (loopId.Length == 0 && loop.GetChildCount() > 0)
						loopId = ((ValidationSegment)loop.GetChild(0)).GetTag();
					loop.SetName(EdiHelpers.NextSequenceKey(sequenceKeys, loopId + "Loop", true));
					loop.SetMaxOccurs(head.Length > 1 ? MaxUse(head[1]) : 1);
					// A loop is required when its first segment is.
					loop.SetMinOccurs(loop.GetChildCount() > 0 && ((ValidationSegment)loop.GetChild(0)).GetMinOccurs() > 0 ? 1 : 0);
					parent.AddChild(loop);
				}
				else if (c == '}')
				{
					pos++;
					return;
				}
				else
				{
					pos++;
				}
			}
		}

		private SegmentRef Segment(string reference)
		{
			string[] parts = reference.Split(',');
			string id = Id(parts[0]);
			SegmentRef segment = new SegmentRef();
			segment.SetTag(id);
			segment.SetName(EdiHelpers.NextSequenceKey(sequenceKeys, id, false));
			segment.SetMinOccurs(parts.Length > 1 && parts[1].Trim() == "M" ? 1 : 0);
			segment.SetMaxOccurs(parts.Length > 2 ? MaxUse(parts[2]) : 1);
			string body = segs[id] as string;
			if (body != null)
			{
				int index = 0;
				foreach (string element in References(body))
				{
					string[] fields = element.Split(',');
					string elementId = Id(fields[0]);
					index++;
					string name = Name(id, index);
					string composite = coms[elementId] as string;
					if (composite == null)
					{
						segment.AddElement(Simple(name, elementId, fields));
						continue;
					}
					SequenceElement group = new SequenceElement();
					group.SetName(name);
					group.SetMinOccurs(fields.Length > 1 && fields[1].Trim() == "M" ? 1 : 0);
					group.SetMaxOccurs(fields.Length > 2 ? MaxUse(fields[2]) : 1);
					int part = 0;
					foreach (string child in References(composite))
					{
						string[] childFields = child.Split(',');
						group.AddChild(Simple(Name(name, ++part), Id(childFields[0]), childFields));
					}
					segment.AddElement(group);
				}
			}
			return segment;
		}

		private SchemaFacet Simple(string name, string id, string[] fields)
		{
			SchemaFacet element = new SchemaFacet();
			element.SetName(name);
			((ElementBase)element).SetMinOccurs(fields.Length > 1 && fields[1].Trim() == "M" ? 1 : 0);
			element.SetMaxOccurs(fields.Length > 2 ? MaxUse(fields[2]) : 1);
			// type,min,max
			string[] definition = elms[id] as string[];
			if (definition != null && definition.Length > 2)
			{
				string type = definition[0].Trim();
				element.SetItemCount(ToInt(definition[1], 0));
				// SchemaFacet's own SetMinOccurs takes the maximum length, as the other schema readers call it.
				element.SetMinOccurs(ToInt(definition[2], 0));
				element.SetBaseIndex(type == "R" || (type.StartsWith("N") && type.Length <= 2) ? 4 : type == "DT" ? 5 : type == "TM" ? 6 : 3);
			}
			return element;
		}

		/// <summary>The [..] references of a .SEGS or .COMS entry, up to its +rules.</summary>
		private static ArrayList References(string body)
		{
			ArrayList references = new ArrayList();
			int pos = 0;
			while (pos < body.Length && body[pos] != '+')
			{
				int open = body.IndexOfAny(new char[] { '[', '{' }, pos);
				if (open < 0)
					break;
				int close = body.IndexOfAny(new char[] { ']', '}' }, open);
				references.Add(body.Substring(open + 1, close - open - 1));
				pos = close + 1;
			}
			return references;
		}

		/// <summary>The identifier without the marks (!, $, -, &amp;, .) before it and the @ordinal or *mask after it.</summary>
		private static string Id(string text)
		{
			text = text.Trim().TrimStart('!', '$', '-', '&', '.', '~');
			int end = 0;
			while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
				end++;
			return text.Substring(0, end);
		}

		private static string Name(string prefix, int index)
		{
			TextBuffer2 buffer = new TextBuffer2();
			EdiHelpers.AppendZeroPadded2(prefix, index, buffer);
			return buffer.GetText();
		}

		/// <summary>A max use: a number, or ">1" for any number.</summary>
		private static int MaxUse(string text)
		{
			text = text.Trim();
			return text.StartsWith(">") ? Unbounded : ToInt(text, 1);
		}

		private static int ToInt(string text, int fallback)
		{
			int value;
			return int.TryParse(text.Trim(), out value) ? value : fallback;
		}
	}
}
