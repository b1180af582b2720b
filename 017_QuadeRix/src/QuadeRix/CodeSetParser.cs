namespace QuadeRix
{
	/// <summary>
	/// Reads the lines of a SEF file's sections into SefDocument's nodes: .SETS (SectionNode),
	/// .SEGS (FieldNode), .COMS (ResourceNode), .ELMS (KeyValueEntry), .CODES (ValueHolder) and
	/// .TEXT (DiffEntry).
	/// </summary>
	internal static class CodeSetParser
	{
		/// <summary>"id=table layout": SectionNode keeps the set id.</summary>
		public static SectionNode ParseSetDefinition(LineInfo line)
		{
			string name = line.Next();
			line.Require(name, "Set Name");
			line.Expect(line.Next(), "=");
			return new SectionNode(name);
		}

		/// <summary>"id=element list": FieldNode keeps the segment id.</summary>
		public static FieldNode ParseCompositeSet(LineInfo line)
		{
			string name = line.Next();
			line.Require(name, "Segment Id");
			line.Expect(line.Next(), "=");
			return new FieldNode(name);
		}

		/// <summary>
		/// "number=[item]...{n [item]...}" then optional "+" syntax terms and a "," list of values.
		/// A group "{n ...}" adds its items n times.
		/// </summary>
		public static ResourceNode ParseCompositeNumber(LineInfo line)
		{
			string number = line.Next();
			line.Require(number, "Composite Number");
			ResourceNode composite = new ResourceNode(number);
			line.Expect(line.Next(), "=");
			string token = ParseItems(line, composite.GetChildNodes(), new int[1]);
			if (token == "+")
			{
				for (CompositeTerm term = ParseTerm(line); term != null; term = ParseTerm(line))
				{
					composite.AddChild(term);
				}
				token = line.Next();
			}
			if (token == ",")
			{
				for (string value = line.ReadTo(','); value.Length > 0 || !line.AtEnd(); value = line.ReadTo(','))
				{
					composite.AddValue(value);
				}
			}
			return composite;
		}

		/// <summary>"number=type,min,max".</summary>
		public static KeyValueEntry ParseElement(LineInfo line)
		{
			string number = line.ReadTo('=');
			line.Require(number, "Element number");
			string type = line.Next();
			line.Require(type, "Element data type");
			line.Expect(line.Next(), ",");
			string min = line.Next();
			line.Require(min, "Element min length");
			line.Expect(line.Next(), ",");
			string max = line.Next();
			line.Require(max, "Element max length");
			return new KeyValueEntry(number, type, ToInt(min), ToInt(max));
		}

		/// <summary>
		/// "number=ref,ref:n,...%" then code sets "[(n) codes]". Code sets without "(n)" are
		/// numbered on from the last one: none, (5), none gives 1, 5, 6.
		/// </summary>
		public static ValueHolder ParseCodeSetList(LineInfo line)
		{
			string number = line.Next();
			line.Require(number, "Element number");
			line.Expect(line.Next(), "=");
			ValueHolder holder = new ValueHolder(number);
			while (true)
			{
				string token = line.Next();
				if (token.Length == 0 || token == "%")
				{
					break;
				}
				string next = line.Next();
				if (next.Length == 0 || next == "%")
				{
					holder.AddValue(token);
					break;
				}
				if (next == ":")
				{
					holder.AddValue(token + ":" + line.Next());
					next = line.Next();
					if (next.Length == 0 || next == "%")
					{
						break;
					}
				}
				else
				{
					holder.AddValue(token);
				}
			}
			int following = 1;
			string current = line.Next();
			while (current.Length > 0)
			{
				ItemNode codes = ParseCodes(line, ref current);
				if (codes.GetDotNetLabelText() == 0)
				{
					codes.SetKind(following++);
				}
				else
				{
					following = codes.GetDotNetLabelText() + 1;
				}
				holder.AddChild(codes);
			}
			return holder;
		}

		/// <summary>
		/// "where,what,text": what is a number; "\r" and "\n" in text become line breaks; where is
		/// split on "~" (empty parts dropped) and read by the block kind (0 SETS, 1 SEGS, 2 COMS,
		/// 3 ELMS): the block's ids, then an optional number, a name and two more numbers.
		/// </summary>
		public static DiffEntry ParseTextFilter(LineInfo line, int kind)
		{
			string where = line.ReadTo(',');
			line.Require(where, "WHERE the text is");
			string what = line.ReadTo(',');
			line.Require(what, "WHAT the text is");
			if (!IsInteger(what))
			{
				line.Fail(what + " can not be parsed as integer");
			}
			DiffEntry entry = new DiffEntry();
			entry.SetIndex(kind);
			entry.SetText(line.ReadTo('\0').Replace("\\r", "\r").Replace("\\n", "\n"));
			entry.SetKindCode(ToInt(what));
			string[] parts = where.Split(new char[] { '~' }, System.StringSplitOptions.RemoveEmptyEntries);
			int at;
			if (parts.Length == 0)
			{
				return entry;
			}
			switch (kind)
			{
				case 0:
					entry.SetTitle(parts[0]);
					if (parts.Length > 1) entry.SetRow(ToInt(parts[1]));
					if (parts.Length > 2) entry.SetColumn(ToInt(parts[2]));
					at = 3;
					break;
				case 1:
					entry.SetName(parts[0]);
					if (parts.Length > 1) entry.SetColumn(ToInt(parts[1]));
					at = 2;
					break;
				case 2:
					entry.SetKind(parts[0]);
					at = 1;
					break;
				case 3:
					entry.SetTag(parts[0]);
					at = 1;
					break;
				default:
					return entry;
			}
			if (parts.Length > at && IsInteger(parts[at]))
			{
				entry.SetFlags(ToInt(parts[at++]));
			}
			if (parts.Length > at) entry.SetValue(parts[at]);
			if (parts.Length > at + 1) entry.SetOffset(ToInt(parts[at + 1]));
			if (parts.Length > at + 2) entry.SetLevel(ToInt(parts[at + 2]));
			return entry;
		}

		/// <summary>Reads "[" items and "{n ...}" groups; returns the token that ends them.</summary>
		private static string ParseItems(LineInfo line, ElementList items, int[] ordinal)
		{
			while (true)
			{
				string token = line.Next();
				if (token == "[")
				{
					TranslationSettings item = ParseItem(line, ordinal);
					if (item != null)
					{
						items.Add(item);
					}
				}
				else if (token == "{")
				{
					ElementList group = new ElementList();
					int count = ToInt(line.Next());
					ParseItems(line, group, ordinal);
					for (int i = 0; i < count; i++)
					{
						items.AddRange(group);
					}
				}
				else
				{
					return token;
				}
			}
		}

		/// <summary>
		/// "[prefix id @ordinal ;min :max ,requirement ,repeat]"; without "@" the item takes the
		/// next ordinal. Null when "]" is missing.
		/// </summary>
		private static TranslationSettings ParseItem(LineInfo line, int[] ordinal)
		{
			TranslationSettings item = new TranslationSettings();
			string token = line.Next();
			if (token.Length == 0)
			{
				return null;
			}
			if (LineInfo.IsPunctuation(token))
			{
				item.SetDelimiter(token[0]);
				token = line.Next();
				line.Require(token, "ID");
			}
			item.SetText(token);
			token = line.Next();
			bool hasRequirement = false;
			bool hasOrdinal = false;
			while (token != "]" && token.Length > 0)
			{
				if (token == "@")
				{
					token = line.Next();
					line.Require(token, "Ordinal");
					ordinal[0] = ToInt(token);
					item.SetCount(ordinal[0]);
					hasOrdinal = true;
				}
				else if (token == ";" || token == ":" || token == ",")
				{
					string mark = token;
					token = line.Next();
					if (LineInfo.IsPunctuation(token))
					{
						hasRequirement |= mark == ",";
						continue;
					}
					if (mark == ";")
					{
						item.SetPosition(ToInt(token));
					}
					else if (mark == ":")
					{
						item.SetLimit(ToInt(token));
					}
					else if (!hasRequirement)
					{
						item.SetQuote(token[0]);
						hasRequirement = true;
					}
					else
					{
						item.SetMode(ToInt(token));
					}
				}
				token = line.Next();
			}
			if (token != "]")
			{
				return null;
			}
			if (!hasOrdinal)
			{
				item.SetCount(++ordinal[0]);
			}
			return item;
		}

		/// <summary>A "+" term: "D(text)", or a kind letter and its text; null at "," or the end.</summary>
		private static CompositeTerm ParseTerm(LineInfo line)
		{
			if (line.PeekChar() == '+')
			{
				line.NextChar();
			}
			char kind = line.PeekChar();
			if (kind == '\0' || kind == ',')
			{
				return null;
			}
			line.NextChar();
			CompositeTerm term = new CompositeTerm();
			if (kind == 'D')
			{
				term.Name = line.Next();
				term.Value = line.ReadTo(')');
			}
			else
			{
				term.Name = kind.ToString();
				term.Value = line.ReadTerm();
			}
			return term;
		}

		/// <summary>
		/// "[(n) codes]" with "{ }" around codes of the second list, "a-b" and "a:b" ranges, "*"
		/// (all codes of the element), "#n" (the codes of set n), "-" (the codes after it are
		/// excluded), then "+" usage places. token holds "[" on entry and the token after the set on return.
		/// </summary>
		private static ItemNode ParseCodes(LineInfo line, ref string token)
		{
			ItemNode codes = new ItemNode();
			line.Expect(token, "[");
			token = line.Next();
			if (token == "(")
			{
				codes.SetKind(ToInt(line.Next()));
				line.Expect(line.Next(), ")");
				token = line.Next();
			}
			bool inBraces = false;
			bool excluded = false;
			while (token.Length > 0 && token != "]")
			{
				if (token == "{" || token == "}")
				{
					inBraces = token == "{";
				}
				else if (token == "*")
				{
					codes.SetNillable(true);
					if (LineInfo.IsValue(line.Peek()))
					{
						line.Fail("Failed to parse CodeSet.");
					}
				}
				else if (token == "-")
				{
					excluded = true;
					if (!LineInfo.IsValue(line.Peek()))
					{
						line.Fail("Failed to parse CodeSet.");
					}
				}
				else if (token == "#")
				{
					codes.SetOccurrence(ToInt(line.Next()));
				}
				else if (token == "|")
				{
					line.Fail("Failed to parse CodeSet.'|' is not supported.");
				}
				else if (token != ",")
				{
					string mark = line.Peek();
					if (mark == "-" || mark == ":")
					{
						line.Next();
						string end = line.Next();
						if (!LineInfo.IsValue(end))
						{
							line.Fail("Failed to parse CodeSet.");
						}
						token = token + mark + end;
					}
					if (excluded)
					{
						codes.AddTextValue(token);
					}
					else
					{
						codes.AddText(token, inBraces);
					}
				}
				token = line.Next();
			}
			token = line.Next();
			while (token == "+")
			{
				codes.AddItemInfo(ParseUsage(line, ref token));
			}
			return codes;
		}

		/// <summary>
		/// "+/ /element / / n [- m]" (by element) or "+segment / position / / / n [- m]" (by
		/// segment and position). token holds "+" on entry and the following token on return.
		/// </summary>
		private static ItemInfo ParseUsage(LineInfo line, ref string token)
		{
			ItemInfo usage = new ItemInfo();
			line.Expect(token, "+");
			token = line.Next();
			bool byElement = token == "/";
			if (byElement)
			{
				usage.isAttribute = 1;
				line.Expect(line.Next(), "/");
				token = line.Next();
			}
			if (!LineInfo.IsValue(token))
			{
				line.Fail("Failed to parse CodeSetUsedPlace.");
			}
			if (byElement)
			{
				usage.valueText.Set(token);
			}
			else
			{
				usage.nameText.Set(token);
				line.Expect(line.Next(), "/");
				usage.minValue = ToInt(line.Next());
				line.Expect(line.Next(), "/");
			}
			line.Expect(line.Next(), "/");
			line.Expect(line.Next(), "/");
			usage.maxValue = ToInt(line.Next());
			token = line.Next();
			if (token == "-")
			{
				usage.kindCode = ToInt(line.Next());
				token = line.Next();
			}
			return usage;
		}

		private static bool IsInteger(string text)
		{
			int value;
			return int.TryParse(text.Trim(), out value);
		}

		private static int ToInt(string text)
		{
			int value;
			return int.TryParse(text.Trim(), out value) ? value : 0;
		}
	}
}
