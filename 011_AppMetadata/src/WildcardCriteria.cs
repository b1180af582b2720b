/*
 * Matches text against a criterion pattern in which ? and * are wildcards and ~ escapes them. For
 * Empty, Equal and NotEqual a regular expression is built, but only if the pattern holds a
 * wildcard or escape; otherwise, and for ordering operators, Matches compares strings with
 * CompareTo. With ignoreCase the pattern and each input are lower-cased. IndexOf finds the first
 * match at or after a start position.
 */
using System;
using System.Text.RegularExpressions;

namespace App.Metadata
{
	internal sealed class WildcardCriteria : Criteria
	{
		private CriteriaOperator op;

		private string pattern;
		private bool ignoreCase;
		private System.Text.RegularExpressions.Regex regex;
		private bool anchored;

		public WildcardCriteria(CriteriaOperator op, string pattern, bool ignoreCase, bool anchored)
		{
			this.op = op;
			this.ignoreCase = ignoreCase;
			if (ignoreCase)
			{
				pattern = pattern.ToLower();
			}
			this.pattern = pattern;
			this.anchored = anchored;
			switch (op.GetCode())
			{
				case 0:
				case 1:
				case 2:
					regex = this.BuildRegex();
					break;
			}
		}

		/// <summary>
		/// ? becomes ., * becomes .*, ~* and ~? become escaped literals, a lone ~ stays, and regex
		/// special characters are escaped; anchoring wraps the result in ^ and \z, so a*b? gives
		/// ^a.*b.\z. Singleline lets . match newlines. Returns null when no wildcard or escape was
		/// seen.
		/// </summary>
		private System.Text.RegularExpressions.Regex BuildRegex()
		{
			TextBuilder builder = new TextBuilder();
			if (anchored)
			{
				builder.uk("^");
			}
			bool flag = false;
			for (int i = 0; (i < pattern.Length); i++)
			{
				char ch = pattern[i];
				switch (ch)
				{
					case '?':
						flag = true;
						builder.uk('.');
						continue;

					case '*':
						flag = true;
						builder.uk(".*");
						continue;

					case '~':
						if (((i + 1) < pattern.Length))
						{
							ch = pattern[(i + 1)];
							switch (ch)
							{
								case '*':
								case '?':
									flag = true;
									builder.uk("\\").uk(ch);
									i++;
									continue;
							}
						}
						builder.uk("~");
						continue;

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
						builder.uk("\\").uk(ch);
						continue;
				}
				builder.uk(ch);
			}
			if (anchored)
			{
				builder.uk("\\z");
			}
			System.Text.RegularExpressions.Regex regex1;
			if (flag)
			{
				regex1 = new System.Text.RegularExpressions.Regex(builder.Nq(), RegexOptions.Singleline);
			}
			else {
				regex1 = null;
			}
			return regex1;
		}

		/// <summary>
		/// null matches only under Empty or Equal with an empty pattern, and non-string values
		/// never match. An empty string with an empty pattern is accepted under Empty and NotEqual
		/// only. E.g. with Greater and pattern "b", "c" matches because "c".CompareTo("b") is
		/// positive.
		/// </summary>
		public bool Matches(object value)
		{
			string str;
			bool flag3;
			if ((value == null))
			{
				int num = this.op.GetCode();
				switch (num)
				{
					case 0:
					case 1:
						flag3 = (pattern.Length == 0);
						break;

					default:
						flag3 = false;
						break;
				}
			}
			else {
				if ((value is string))
				{
					str = (string)value;
					if (ignoreCase)
					{
						str = str.ToLower();
					}
					if (((str.Length == 0) && (pattern.Length == 0)))
					{
						int num = this.op.GetCode();
						switch (num)
						{
							case 0:
								return true;

							case 1:
								return false;

							case 2:
								return true;
						}
						return false;
					}
					if ((regex != null))
					{
						flag3 = this.op.MatchesBool(regex.IsMatch(str));
					}
					else {
						flag3 = this.op.MatchesNumber(str.CompareTo(pattern));
					}
				}
				else {
					flag3 = false;
				}
			}
			return flag3;
		}

		/// <summary>
		/// Returns -1 when StringUtil.Nq is true for text or start lies outside it; without a regex
		/// this is a plain substring search from start.
		/// </summary>
		public int IndexOf(string text, int start)
		{
			int num3;
			if ((StringUtil.Nq(text) || ((start < 0) || (start >= text.Length))))
			{
				num3 = -1;
				return -1;
			}
			else {
				if (this.ignoreCase)
				{
					text = text.ToLower();
				}
				if ((regex == null))
				{
					return text.IndexOf(pattern, start);
				}
				System.Text.RegularExpressions.MatchCollection matches = regex.Matches(text, start);
				if (matches.Count <= 0)
				{
					num3 = -1;
				}
				else {
					num3 = matches[0].Index;
				}
			}
			return num3;
		}
	}
}
