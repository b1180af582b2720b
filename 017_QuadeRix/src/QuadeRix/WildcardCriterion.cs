/*
 * Matches text cells against a criteria pattern where ? and * are wildcards and ~ escapes them.
 * For Blank, Equal and NotEqual a pattern holding a wildcard becomes a regex; otherwise, and for
 * every ordering operator, the cell is compared to the pattern with string.CompareTo and the
 * operator tests the sign. IndexOf uses the same pattern to find a position in text.
 */
using System;
using System.Text.RegularExpressions;

namespace QuadeRix
{
	internal sealed class WildcardCriterion : IEqualityChecker
	{
		private string pattern;

		private MessageVerifier.MatchInfo match;

		public WildcardCriterion(CriteriaOperator a, string b, bool c, bool d)
		{
			// With c set, the pattern goes through EncodeValue here and cell text goes through it
			// in Matches and IndexOf, so both sides get the same transform; d adds a leading ^ to
			// the regex.
			this.match.Context = a;
			this.match.IsFlagged = c;
			bool flag = c;
			if (flag)
			{
				b = TransferEventsBase.EncodeValue<string>(b, 'ŵ', 366);

			}
			this.pattern = b;
			this.match.IsMatch = d;
			int num = a.GetKind();
			switch (num)
			{
			case 0:
			case 1:
			case 2:
				this.match.Pattern = this.BuildRegex();
				break;
			default:
				return;
			}
		}

		private Regex BuildRegex()
		{
			TextBuffer3 builder = new TextBuffer3();
			bool flag = this.match.IsMatch;
			if (flag)
			{
				builder.AppendString("^");
			}
			bool flag2 = false;
			int i = 0;
			while (i < EncodeStream.GetStringLength<string>(this.pattern, 806, 785))
			{
				char c = DotStuffedReader.CharAt<string>(this.pattern, i, 'ŧ', 375);
				switch (c)
				{
				case '?':
					flag2 = true;
					builder.AppendChar('.');
					break;
				case '*':
					flag2 = true;
					builder.AppendString(".*");
					break;
				// A tilde escapes only a following * or ?, which becomes \* or \? and is skipped;
				// "x~*" gives "^x\*" when anchored. A tilde before anything else stays literal.
				case '~':
					flag = (i + 1 < EncodeStream.GetStringLength<string>(this.pattern, 463, 504));
					if (flag)
					{
						c = DotStuffedReader.CharAt<string>(this.pattern, i + 1, 'Í', 221);
						if (c == '*' || c == '?')
						{
							flag2 = true;
							builder.AppendString("\\").AppendChar(c);
							i++;
							break;
						}
					}
					builder.AppendString("~");
					break;
				// Regex metacharacters are escaped so they match themselves.
				case '$':
				case '(':
				case ')':
				case '+':
				case '.':
				case '/':
				case '[':
				case '\\':
				case ']':
				case '^':
				case '{':
				case '|':
				case '}':
					builder.AppendString("\\").AppendChar(c);
					break;
				default:
					builder.AppendChar(c);
					break;
				}
				i++;
			}
			// The regex is kept only when a wildcard was seen. Otherwise the field stays null and
			// Matches falls back to plain string comparison.
			flag = flag2;
			object result;
			if (flag)
			{
				// Singleline lets . and .* also match newlines.
				result = new Regex(builder.ToText(), RegexOptions.Singleline);
			}
			else
			{
				result = null;
			}
			return result as Regex;
		}

		public bool Matches(object a)
		{
			object obj;
			bool flag = a == null;
			bool result;
			// An empty cell matches Blank or Equal only when the pattern is empty; other operators
			// give false.
			if (flag)
			{
				int num = this.match.Context.GetKind();
				switch (num)
				{
				case 0:
				case 1:
					result = (EncodeStream.GetStringLength<string>(this.pattern, 640, 695) == 0);
					return result;
				default:
					result = false;
					return result;
				}
			}
			else
			{
				flag = !(a is string);
				if (flag)
				{
					result = false;
				}
				else
				{
					obj = (string)a;
					flag = this.match.IsFlagged;
					if (flag)
					{
						obj = TransferEventsBase.EncodeValue<string>((string)obj, '͜', 839);

					}
					flag = (EncodeStream.GetStringLength<string>(obj as string, 280, 303) == 0 && EncodeStream.GetStringLength<string>(this.pattern, 1013, 962) == 0);
					// With cell and pattern both empty, Blank and NotEqual give true, Equal and
					// the ordering operators false.
					if (flag)
					{
						int num2 = this.match.Context.GetKind();
						switch (num2)
						{
						case 0:
							result = true;
							return result;
						case 1:
							result = false;
							return result;
						case 2:
							result = true;
							return result;
						default:
							result = false;
							return result;
						}
					}
					else
					{
						flag = (this.match.Pattern != null);
						if (flag)
						{
							result = this.match.Context.MatchesBoolean(RegexMatcher.q<string, Regex>(this.match.Pattern, (string)obj, 911, 'τ'));
						}
						else
						{
							// With LessThan, cell "apple" against pattern "banana" gives a
							// negative CompareTo and so true.
							result = this.match.Context.MatchesNumber((double)((string)obj).CompareTo(this.pattern));
						}
					}
				}
			}
			return result;
		}

		public int IndexOf(string a, int b)
		{
			// Gives -1 for blank text or a start outside the text; otherwise the first plain
			// occurrence from b, or the index of the first regex match from b.
			bool flag = !CellValueConverter.IsBlankText(a) && b >= 0 && b < EncodeStream.GetStringLength<string>(a, 374, 321);
			int result;
			if (flag)
			{
				flag = this.match.IsFlagged;
				if (flag)
				{
					a = TransferEventsBase.EncodeValue<string>(a, 'ʦ', 701);

				}
				flag = (this.match.Pattern == null);
				if (flag)
				{
					result = EventSinkBase6.FindIndexOf<string, string>(a, this.pattern, b, 553, 'ɑ');
				}
				else
				{
					object obj = MelmeTro.IdocportOps.WebStart.MatchRegex<Regex, string>(this.match.Pattern, a, b, 99, 55);
					flag = (SshClient2.CountMatches<MatchCollection>(obj as MatchCollection, 'ƴ', 'ư') > 0);
					if (flag)
					{
						result = (obj as MatchCollection)[0].Index;
					}
					else
					{
						result = -1;
					}
				}
			}
			else
			{
				result = -1;
			}
			return result;
		}
	}
}
