/*
 * Parses a comma- or semicolon-separated header of entries such as "Bob" <bob@x> into NamedAddress
 * items, and turns a list of them back into text. SplitHeader removes every list entry that has
 * the given flags and then appends one entry per token that TryParseNext yields. JoinValues does
 * the reverse for one flags value, joining the formatted entries with ", ". The parser keeps its
 * cursor and mode between calls, so TryParseNext resumes where the last token ended.
 */
using System;
using System.Collections;
namespace SFTPConnector10U
{
	internal sealed class TokenParser
	{
		private int length;

		private string name;

		private string value;

		/// <summary>
		/// Across calls this code keeps the read position in state.i, the parse mode in state.R and
		/// the characters in state.E.
		/// </summary>
		private EC.q state;

		public static void SplitHeader(ObjectList list, string header, int flags)
		{
			// The loop walks backwards so that removing an entry does not shift the indices it has
			// still to visit.
			for (int index = list.GetCount() - 1; index >= 0; index--)
			{
				if (((NamedAddress)list.GetElementAt(index)).GetFlags() == flags)
				{
					list.RemoveItemAt(index);
				}
			}
			TokenParser parser = new TokenParser(header);
			while (parser.TryParseNext())
			{
				CipherDecryptor.AppendItem<System.Collections.ArrayList, object>(list, new NamedAddress(parser.GetValue(), parser.GetName(), "", flags), 'Ɉ', 'ɶ');
			}
		}

		public static string JoinValues(ObjectList list, int flags)
		{
			TextBuffer buffer = new TextBuffer();
			for (int index = 0; index < list.GetCount(); index++)
			{
				NamedAddress item = (NamedAddress)list.GetItemAt(index);
				if (item.GetFlags() == flags)
				{
					// The separator goes in only after the buffer already holds text, so there is
					// no leading comma.
					if (buffer.GetCapacity() != 0)
					{
						buffer.Append(", ");
					}
					buffer.Append(item.FormatAddress());
				}
			}
			return (object)buffer.ToText() as string;
		}

		internal TokenParser(string text)
		{
			this.state = new EC.q();
			this.state.R = 0;
			this.state.i = 0;
			this.length = 0;
			this.state.E = null;
			this.name = "";
			this.value = "";
			Array chars = FileStreamBase.ConvertToCharArray<string>(text, '«', 145);
			this.state.E = (char[])chars;
			this.length = this.state.E.Length;
		}

		public bool TryParseNext()
		{
			int start;
			int end;
			bool inQuotes;
			char current;
			// Once the cursor reaches the end, every later call returns false and leaves the last
			// name and value unchanged.
			if (this.state.i == this.length)
			{
				return false;
			}
			this.name = (this.value = "");
			start = this.state.i;
			end = this.state.i;
			inQuotes = false;
			while (this.state.i < this.length)
			{
				// Blank characters are skipped before any test, and end moves only past non-blank
				// ones, so trailing spaces never reach a token.
				current = this.state.E[this.state.i++];
				if (ItemEnumerator.IsBlank(current, 'Ʀ', 501))
				{
					continue;
				}
				int mode = this.state.R;
				if (mode == 0)
				{
					// Mode 0 skips separators between entries and switches to mode 1 at the first
					// real character.
					if (current == ',' || current == ';')
					{
						continue;
					}
					start = this.state.i - 1;
					this.state.R = 1;
					mode = 1;
				}
				if (mode == 1)
				{
					// A '<' outside quotes ends the display text, so for "Bob" <bob@x> the value
					// becomes Bob with its quotes removed and reading goes on in mode 2.
					if (current == '<' && end > start && !inQuotes)
					{
						if (this.state.E[start] == '"')
						{
							start++;
						}
						if (this.state.E[end - 1] == '"')
						{
							end--;
						}
						this.value = new string(this.state.E, start, end - start);
						start = this.state.i - 1;
						this.state.R = 2;
					}
					else if (!ItemEnumerator.IsBlank(current, ',', 127))
					{
						if (current == '"')
						{
							inQuotes = !inQuotes;
						}
						// A comma outside quotes or any semicolon ends an entry that had no '<'
						// part, and the whole span up to it, without angle brackets, becomes the
						// name.
						if ((!inQuotes && current == ',') || current == ';')
						{
							if (this.state.E[start] == '<')
							{
								start++;
							}
							if (this.state.E[end - 1] == '>')
							{
								end--;
							}
							this.name = new string(this.state.E, start, end - start);
							this.state.R = 0;
							return true;
						}
						// Inside quotes a backslash makes the next character be skipped, so an
						// escaped quote or comma does not change the quote state.
						if (current == '\\' && inQuotes && this.state.i < this.length)
						{
							this.state.i++;
						}
					}
					end = this.state.i;
				}
				else if (mode == 2)
				{
					// In mode 2 a comma or semicolon ends the address, and for <bob@x> the
					// brackets are removed to give the name bob@x.
					if (!ItemEnumerator.IsBlank(current, '"', 113) && (current == ',' || current == ';'))
					{
						if (this.state.E[start] == '<')
						{
							start++;
						}
						if (this.state.E[end - 1] == '>')
						{
							end--;
						}
						this.name = new string(this.state.E, start, end - start);
						this.state.R = 0;
						return true;
					}
					end = this.state.i;
				}
			}
			// At the end of the input the remaining span becomes the name, and the call reports
			// success only if that span is non-empty.
			if (start != end)
			{
				if (this.state.E[start] == '<')
				{
					start++;
				}
				if (this.state.E[end - 1] == '>')
				{
					end--;
				}
				this.name = new string(this.state.E, start, end - start);
			}
			return start != end;
		}

		public string GetName()
		{
			return this.name;
		}

		public string GetValue()
		{
			return this.value;
		}
	}
}
