/*
 * Builds a StringIndexer from a SEF text source read line by line. Lines passing the "." prefix
 * test switch the current section through GetSectionType. Other lines with nonzero normalized
 * length go to ParseLine, which sends them to the SpecParser method for that section and adds each
 * result to holder.Owner. Failures other than ConnectorException2 are rethrown with code 1000 and
 * the line number.
 */
namespace AS2Connector34y
{
	internal sealed class SefParser : EdiNodeBase
	{
		/// <summary>
		/// Parse puts a fresh StringIndexer in holder.Owner and returns it, so one instance handles
		/// one parse at a time.
		/// </summary>
		private ObjectList.ItemHolder holder = new ObjectList.ItemHolder();

		/// <summary>
		/// Set only by TEXT headers (0 to 3) and passed to ParseElementSpec; Parse does not reset
		/// it.
		/// </summary>
		private int textSection;

		private int section;

		public SefParser()
		{
			textSection = -1;
			section = -1;
		}

		public StringIndexer ParseFile(string path)
		{
			System.IO.TextReader reader = new System.IO.StreamReader(new FileBackedStream(path));
			// True here: this method opened the stream, so the reader is closed when parsing ends.
			return Parse(reader, true) as StringIndexer;
		}

		public StringIndexer ParseStream(EdiStream stream)
		{
			System.IO.TextReader reader = new System.IO.StreamReader(stream);
			// False: closing the StreamReader would also close the caller's stream.
			return Parse(reader, false) as StringIndexer;
		}

		private StringIndexer Parse(System.IO.TextReader reader, bool closeReader)
		{
			int lineNumber = 0;
			try
			{
				try
				{
					string text = null;
					section = -1;
					holder.Owner = new StringIndexer();
					while ((text = TextLineEncoder.ReadTextLine<System.IO.TextReader>(reader, 384, 502)) != null)
					{
						// Headers and skipped lines are counted too, so errors report the 1-based
						// source line.
						lineNumber++;
						if (FlaggedEnvelope.StartsWithText<string, string>(text, ".", 128, 'þ'))
						{
							section = GetSectionType(text);
						}
						else if (HashDeriveBytes.GetStringLength<string>(EdiElementNode2.NormalizeDirectory<string>(text, 932, 945), 'ʞ', 'ʍ') > 0)
						{
							ParseLine(text, lineNumber);
						}
					}
				}
				catch (ConnectorException2)
				{
					// Existing connector errors pass through unchanged rather than being wrapped
					// twice.
					throw;
				}
				catch (System.Exception ex)
				{
					int code = 1000;
					object[] parts = new object[4];
					parts[0] = "Error while parsing SEF file at line ";
					parts[1] = lineNumber;
					parts[2] = ": ";
					parts[3] = ConnectorException2.GetMessage(ex);
					throw new ConnectorException2(code, BlobHolder.JoinStrings(parts, 583, 'ɗ'));
				}
			}
			finally
			{
				if (reader != null && closeReader)
				{
					reader.Close();
				}
			}
			return holder.Owner as StringIndexer;
		}

		private int GetSectionType(string line)
		{
			// The header word is the text from index 1 up to the space position, or up to the line
			// length when no space is found.
			int end = EdiElementNode2.IndexOfChar<string>(line, ' ', 86, 67);
			if (end < 0)
			{
				end = HashDeriveBytes.GetStringLength<string>(line, 'ʹ', 'ͧ');
			}
			TextBuffer buffer = new TextBuffer();
			buffer.L(CertificateCodec.SliceString(line, 1, end));
			buffer.G();
			int result;
			if (buffer.b("INI"))
			{
				result = 0;
			}
			else if (buffer.b("SETS"))
			{
				result = 1;
			}
			else if (buffer.b("SEGS"))
			{
				result = 2;
			}
			else if (buffer.b("COMS"))
			{
				result = 3;
			}
			else if (buffer.b("ELMS"))
			{
				result = 4;
			}
			else if (buffer.b("CODES"))
			{
				result = 5;
			}
			else if (buffer.G("TEXT"))
			{
				if (buffer.y("SETS"))
				{
					textSection = 0;
				}
				else if (buffer.y("SEGS"))
				{
					textSection = 1;
				}
				else if (buffer.y("COMS"))
				{
					textSection = 2;
				}
				else if (buffer.y("ELMS"))
				{
					textSection = 3;
				}
				else
				{
					return 7;
				}
				result = 6;
			}
			else
			{
				result = 7;
			}
			return result;
		}

		private void ParseLine(string line, int lineNumber)
		{
			Lexer lexer = new Lexer(line, lineNumber);
			// Sections -1 and 7 have no branch, so lines before any header or under an unknown one
			// are dropped.
			if (section == 0)
			{
				ParseIni(line);
			}
			else if (section == 1)
			{
				holder.Owner.P(SpecParser.ParseElementSet(lexer));
			}
			else if (section == 2)
			{
				holder.Owner.x(SpecParser.ParseCompositeList(lexer));
			}
			else if (section == 3)
			{
				holder.Owner.W(SpecParser.ParseComposite(lexer));
			}
			else if (section == 4)
			{
				holder.Owner.U(SpecParser.ParseElement(lexer));
			}
			else if (section == 5)
			{
				holder.Owner.jj(SpecParser.ParseSegment(lexer));
			}
			else if (section == 6)
			{
				holder.Owner.js(SpecParser.ParseElementSpec(lexer, textSection));
			}
		}

		private void ParseIni(string line)
		{
			// Fields 0, 3 and 2 are read, so a line with fewer than four fields throws and is
			// reported as an error at that line.
			object obj = CertificateCodec.SplitValues(line, ",", true, true);
			holder.Owner.j(EdiElementNode2.NormalizeDirectory<string>((obj as string[])[0], 936, 957));
			holder.Owner.s(EdiElementNode2.NormalizeDirectory<string>((obj as string[])[3], 721, 708));
			holder.Owner.D(((string[])obj)[2].Trim());
		}

		internal static System.Reflection.MethodInfo GetMethodInfo<T0, T1>(T0 type, T1 name, System.Type[] types, short seed, int key) where T0 : System.Type where T1 : class
		{
			return type.GetMethod(name as string, types);
		}
	}
}
