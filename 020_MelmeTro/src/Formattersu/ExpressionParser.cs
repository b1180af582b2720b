/*
 * Splits an expression string into tokens, one per Tokenize call, keeping the cursor and the kind
 * of the last token in a shared state object. Callers call Tokenize repeatedly and read
 * CurrentState after each call. A state of 1 means an operator, 2 a number, name or keyword value,
 * 3 a quoted string, and -1 that no kind was set before the text ran out. CurrentPosition gives
 * the cursor, which points just past the consumed characters. Bit 1 of the options value enables
 * quoted strings.
 */
namespace Formattersu
{
	sealed class ExpressionParser
	{
		private int options = 0;
		MelmeTro.Formatters.contains.ContainsState state = new MelmeTro.Formatters.contains.ContainsState();

		public ExpressionParser(string s, int l)
		{
			this.state.Text = s;
			this.state.Start = 0;
			this.state.Limit = -1;
			options = l;
		}

		public string Tokenize()
		{
			TextBuilder buffer = new TextBuilder();
			// Quote mode: 0 is outside quotes, 1 inside single quotes, 2 inside double quotes, and
			// 3 or 4 just after a backslash inside single or double quotes.
			int inStringChar = 0;

			if(FormatterUtil.IsNullOrEmpty(this.state.Text))
			{
				return this.state.Text;
			}

			// The kind is reset on every call, so it describes only the token this call returns.
			state.Limit = -1;

			while (state.Start < state.Text.Length)
			{
				char c = MelmeTro.Formatters.CharAccessor.r<string>(state.Text, state.Start, '\u0151', 350);

				if ((options & 1) != 0)
				{
					if (inStringChar == 0)
					{
						if(c == '\'')
						{
							inStringChar = 1;
						}
						else if(c == '\"')
						{
							inStringChar = 2;
						}

						if(inStringChar!=0)
						{
							++state.Start;
							continue;
						}
					}
					else
					{
						// The backslash itself is dropped and the next character is kept
						// literally, so 'it\'s' yields it's and a doubled backslash yields a
						// single backslash.
						if (c == '\\' && inStringChar!=3 && inStringChar!=4)
						{
							inStringChar = (inStringChar == 1 ? 3 : 4);
						}
						else if((inStringChar == 1 && c=='\'') || (inStringChar == 2 && c=='\"'))
						{
							// The closing quote is consumed but not kept.
							state.Start++;
							if (state.Limit == -1)
							{
								state.Limit = 3;
							}

							inStringChar = 0;
							return buffer.ToString();
						}
						else
						{
							if(inStringChar == 3)
							{
								inStringChar = 1;
							}
							if(inStringChar == 4)
							{
								inStringChar = 2;
							}

							buffer.AppendChar(c);
						}

						++state.Start;
						continue;
					}
				}

				// Characters accepted by IsLowerOrSpace are skipped without ending the current
				// token.
				if (MelmeTro.ItemFormatters.toxml.IsLowerOrSpace(c, 644, '\u02BE'))
				{
					++state.Start;
					continue;
				}

				if (MelmeTro.Formatters.OrFormatter.IsDigitChar(c, '\u001A', 89) || c == '.' || c == '@')
				{
					if (state.Limit == -1)
					{
						state.Limit = 2;
					}

					if (state.Limit == 2)
					{
						// A leading dot gets a zero in front, so .5 comes back as 0.5.
						if (c == '.' && buffer.GetLength() == 0)
						{
							buffer.AppendChar('0');
						}

						buffer.AppendChar(c);
					}
					else if (state.Limit == 1)
					{
						return buffer.ToString(); // value ends
					}
				}
				else
				{
					if (MelmeTro.Formatters.readablesize.IsLetterChar(c, 203, '\u00C5'))
					{
						if (state.Limit == -1)
						{
							state.Limit = 2;
						}

						if (buffer.GetLength() > 0)
						{
							buffer.AppendChar(c);
						}
						else
						{
							// Keywords are tried only at the start of a token and match as a
							// prefix, so truex returns "1" and leaves the cursor at x.
							if (this.MatchKeyword("true"))
							{
								return "1";
							}

							if (this.MatchKeyword("false"))
							{
								return "0";
							}

							buffer.AppendChar(c);
						}
					}
					else
					{
						// Any other character starts an operator token of one or two characters,
						// which is returned at once with the cursor past it.
						if (state.Limit == -1)
						{
							state.Limit = 1;
						}

						if (state.Limit == 1)
						{
							buffer.AppendChar(c);

							switch (c)
							{
								case '*':
									this.AppendIfNext(buffer, '*');
									break;
								case '<':
									this.AppendIfNext(buffer, '=');
									break;
								case '>':
									this.AppendIfNext(buffer, '=');
									break;
								case '=':
									// A lone = is rejected and only ==, =~ and =# are accepted.
									// The || stops at the first match, so at most one character is
									// added. The reported error position is the 1-based index of
									// the =.
									if (!(this.AppendIfNext(buffer, '=') || this.AppendIfNext(buffer, '~') || this.AppendIfNext(buffer, '#')))
									{
										throw new ExpressionException(state.Start + 1, "Unknown operator.");
									}
									break;
								case '!':
									this.AppendIfNext(buffer, '=');
									break;
								case '&':
									this.AppendIfNext(buffer, '&');
									break;
								case '|':
									this.AppendIfNext(buffer, '|');
									break;
							}

							state.Start++;

							return buffer.ToString();
						}
						else if (state.Limit == 2)
						{
							// A non-value character ends a value token without being consumed, so
							// the next call reads it as an operator.
							return buffer.ToString(); // value ends
						}
					}
				}

				++state.Start;
			}

			// At the end of the text the collected characters are returned. An unclosed quote also
			// ends here, with the kind never set to 3.
			return buffer.ToString();
		}

		public int CurrentPosition()
		{
			return state.Start;
		}

		public int CurrentState()
		{
			return state.Limit;
		}

		/// <summary>
		/// Compares as many characters as GetStringLength reports for s, with both sides passed
		/// through ToLowerText. On success it moves the cursor past them; it fails if too few
		/// characters remain.
		/// </summary>
		private bool MatchKeyword(string s)
		{
			int i = MelmeTro.Formatters.highlight.GetStringLength<string>(s, 454, 477);

			if (MelmeTro.Formatters.highlight.GetStringLength<string>(state.Text, 930, 953) >= state.Start + i)
			{
				if (MelmeTro.Formatters.base64decode.AreEqual<string, string>(MelmeTro.Formatters.arraymedian.ToLowerText<string>(EncodingHelper.Substring(state.Text, state.Start, state.Start + i), '\u00F6', '\u009B'), MelmeTro.Formatters.arraymedian.ToLowerText<string>(s, '\u0195', '\u01F8'), 29, 111))
				{
					state.Start += i;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Peeks one character past the cursor; on a match it appends that character and moves the
		/// cursor onto it. The caller's final increment then steps past it, so for &lt;= the cursor
		/// ends just after the =.
		/// </summary>
		private bool AppendIfNext(TextBuilder buffer,char c)
		{
			if (state.Start + 1 < MelmeTro.Formatters.highlight.GetStringLength<string>(state.Text, 927, 900) && MelmeTro.Formatters.CharAccessor.r<string>(state.Text, state.Start + 1, 'G', 72) == c)
			{
				buffer.AppendChar(c);
				state.Start++;

				return true;
			}

			return false;
		}

		internal static string ToStringValue<T0>(T0 value, char key, char check)
		{
			return value.ToString();
		}
	}
}
